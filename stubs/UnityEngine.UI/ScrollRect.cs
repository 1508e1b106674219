// Stand-in for Unity's UI (UnityEngine.UI.ScrollRect): a vertical drag moves the normalized position over the content's extra height.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private float m_VerticalNormalizedPosition = 1f;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }

		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		/// <summary>
		/// 0 at the bottom of the content, 1 at the top; a change fires onValueChanged.
		/// </summary>
		public float verticalNormalizedPosition
		{
			get { return m_VerticalNormalizedPosition; }
			set
			{
				if (value == m_VerticalNormalizedPosition)
					return;
				m_VerticalNormalizedPosition = value;
				m_OnValueChanged.Invoke(new Vector2(0f, value));
			}
		}

		public virtual void OnBeginDrag(PointerEventData eventData) { }

		public virtual void OnDrag(PointerEventData eventData)
		{
			RectTransform view = transform as RectTransform;
			if (m_Content == null || view == null)
				return;
			float scrollable = m_Content.rect.height - view.rect.height;
			if (scrollable <= 0)
				return;
			// Dragging up moves the content up, towards its bottom end.
			verticalNormalizedPosition = Mathf.Clamp01(m_VerticalNormalizedPosition - eventData.delta.y / scrollable);
		}

		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
