// Stand-in for Unity's UI (UnityEngine.UI): Selectable and the controls src uses (Button, Slider, InputField).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private Graphic m_TargetGraphic;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		public Image image
		{
			// Falls back to the object's own Graphic when no target is set; Unity's getter only
			// casts the target graphic.
			get { return (m_TargetGraphic != null ? m_TargetGraphic : GetComponent<Graphic>()) as Image; }
			set { m_TargetGraphic = value; }
		}

		/// <summary>
		/// Interactable, and no parent CanvasGroup turns interaction off.
		/// </summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
				return false;
			// Walks every parent; Unity's walk stops at a CanvasGroup with ignoreParentGroups set.
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g != null && !g.interactable)
					return false;
			}
			return true;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Any pointer button clicks here; Unity's Button ignores all but the left one.
			if (!isActiveAndEnabled || !IsInteractable())
				return;
			m_OnClick.Invoke();
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		public float minValue = 0f;
		public float maxValue = 1f;
		[SerializeField] protected float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		/// <summary>
		/// Clamped to minValue..maxValue; a change fires onValueChanged.
		/// </summary>
		public virtual float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == m_Value)
					return;
				m_Value = v;
				m_OnValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected string m_Text = "";
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		/// <summary>
		/// Setting other text fires onValueChanged, as typing does.
		/// </summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (v == m_Text)
					return;
				m_Text = v;
				m_OnValueChanged.Invoke(m_Text);
			}
		}
	}
}
