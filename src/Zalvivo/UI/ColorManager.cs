/*
 * A single scene object, through MonoSingleton, whose public colour fields hold the UI palette;
 * the values below are only defaults until the Inspector stores others.
 */
using SollaVik;
using UnityEngine;

namespace Zalvivo.UI
{
	/// <summary>
	/// The game's UI colours, set on the scene object.
	/// </summary>
	public class ColorManager : MonoSingleton<ColorManager>
	{
		public Color red = new Color(0.85f, 0.2f, 0.2f, 1f);
		public Color redFlash = new Color(1f, 0f, 0f, 1f);
		public Color green = new Color(0.3f, 0.75f, 0.3f, 1f);
		public Color blue = new Color(0.2f, 0.45f, 0.85f, 1f);
		public Color black = new Color(0f, 0f, 0f, 1f);
		/// <summary>
		/// The four hz colours run from a deep blue for hzMaxUnder, through a light blue and an
		/// orange, to a red for hzMaxOver.
		/// </summary>
		public Color hzMaxUnder = new Color(0.2f, 0.3f, 0.9f, 1f);
		public Color hzMinUnder = new Color(0.45f, 0.7f, 0.95f, 1f);
		public Color hzMinOver = new Color(0.95f, 0.75f, 0.3f, 1f);
		public Color hzMaxOver = new Color(0.9f, 0.25f, 0.2f, 1f);
	}
}
