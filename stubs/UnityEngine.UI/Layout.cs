// Stand-in for Unity's UI (UnityEngine.UI): CanvasScaler and the layout components; their values are kept, no layout is computed.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour
	{
		/// <summary>
		/// Canvas units per screen pixel divisor; the start sets it (1 = one unit per pixel).
		/// </summary>
		public float scaleFactor = 1f;
	}

	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout;
		public float minWidth = -1f;
		public float preferredWidth = -1f;
		public float preferredHeight = -1f;
	}

	public abstract class LayoutGroup : UIBehaviour { }

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
