// Stand-in for Unity's UI event system (UnityEngine.EventSystems): the event data passed to handlers and the raycast result.
using UnityEngine;

namespace UnityEngine.EventSystems
{
	public abstract class AbstractEventData
	{
		protected bool m_Used;

		public virtual void Use()
		{
			m_Used = true;
		}
	}

	public class BaseEventData : AbstractEventData
	{
		private readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public Vector2 delta;
		public RaycastResult pointerCurrentRaycast;

		// Kept by the EventSystem between press and release.
		internal Vector2 pressPosition;
		internal GameObject pointerPress;
		internal GameObject pointerDrag;
		internal GameObject pointerEnter;
		internal bool dragging;
		internal bool eligibleForClick;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public Vector3 worldPosition;
		public float distance;
	}
}
