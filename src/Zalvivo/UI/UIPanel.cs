using UnityEngine;

namespace Zalvivo.UI
{
	/// <summary>
	/// A screen panel. Show and Hide switch its canvas on and off; the object stays active.
	/// </summary>
	[RequireComponent(typeof(Canvas))]
	public class UIPanel : MonoBehaviour
	{
		public UIPanelType type;

		private Canvas _canvas;

		public Canvas canvas
		{
			get
			{
				if (_canvas == null) _canvas = GetComponent<Canvas>();
				return _canvas;
			}
		}

		public bool Visible
		{
			get { return canvas.enabled; }
		}

		public virtual void Init()
		{
		}

		public virtual void Show()
		{
			canvas.enabled = true;
		}

		public virtual void Hide()
		{
			canvas.enabled = false;
		}

		public virtual void Focus()
		{
		}
	}
}
