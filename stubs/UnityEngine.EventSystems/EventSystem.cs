// Stand-in for Unity's UI event system (UnityEngine.EventSystems.EventSystem): routes pointer presses, releases, clicks and drags at a screen point; the start calls the entry points.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// An event goes to the UI object under the point (topmost Graphic with raycastTarget whose
	/// screen rect holds it, under enabled canvases), else to the nearest hit of the enabled
	/// PhysicsRaycasters of on-screen cameras, and bubbles up to the first object that handles
	/// it, as in Unity. Handlers on the EventSystem's own object (the game's InputModes) get every
	/// pointer event as well, whatever was hit.
	/// Entry points for the start: PointerDown (at a point or on an object), PointerMove, PointerUp, Tap, ClickObject.
	/// </summary>
	public class EventSystem : UIBehaviour
	{
		private static EventSystem s_Current;

		/// <summary>
		/// Pixels the pointer must move from the press before a drag begins.
		/// </summary>
		public int pixelDragThreshold = 10;

		private GameObject m_CurrentSelected;
		private PointerEventData m_Pointer;

		public static EventSystem current
		{
			get
			{
				if (s_Current == null || !s_Current.isActiveAndEnabled)
					s_Current = Object.FindObjectOfType<EventSystem>();
				return s_Current;
			}
		}

		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selected == m_CurrentSelected)
				return;
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
		}

		/// <summary>
		/// What a pointer at this screen point is over: a UI object, else a physics hit.
		/// </summary>
		public RaycastResult PointerRaycast(Vector2 screenPosition)
		{
			GameObject ui = UIHit(screenPosition);
			if (ui != null)
				return new RaycastResult { gameObject = ui };

			RaycastResult best = new RaycastResult();
			RaycastResult[] one = new RaycastResult[1];
			PointerEventData probe = new PointerEventData(this) { position = screenPosition };
			foreach (PhysicsRaycaster r in Object.FindObjectsOfType<PhysicsRaycaster>())
			{
				Camera cam = r.eventCamera;
				if (!r.isActiveAndEnabled || cam == null || !cam.isActiveAndEnabled || cam.targetTexture != null)
					continue;
				if (r.Raycast(probe, one) > 0 && (best.gameObject == null || one[0].distance < best.distance))
					best = one[0];
			}
			return best;
		}

		/// <summary>
		/// Unity's RaycastAll: what a pointer is over, topmost first (here the one hit PointerRaycast finds).
		/// </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			RaycastResult hit = PointerRaycast(eventData.position);
			if (hit.gameObject != null)
				raycastResults.Add(hit);
		}

		/// <summary>
		/// Presses the pointer at a screen point (finger down).
		/// </summary>
		public void PointerDown(Vector2 screenPosition)
		{
			if (m_Pointer != null)
				PointerUp(m_Pointer.position);
			PointerEventData p = new PointerEventData(this);
			p.position = screenPosition;
			p.pressPosition = screenPosition;
			p.pointerCurrentRaycast = PointerRaycast(screenPosition);
			m_Pointer = p;
			Press(p, p.pointerCurrentRaycast.gameObject);
		}

		/// <summary>
		/// A finger pressed on this object whatever its position (the centre of its screen rect if
		/// it has one); PointerMove and PointerUp go on from there.
		/// </summary>
		public void PointerDown(GameObject go)
		{
			if (m_Pointer != null)
				PointerUp(m_Pointer.position);
			PointerEventData p = new PointerEventData(this);
			Rect r;
			if (ScreenRect(go, out r))
				p.position = r.center;
			p.pressPosition = p.position;
			p.pointerCurrentRaycast = new RaycastResult { gameObject = go };
			m_Pointer = p;
			Press(p, go);
		}

		/// <summary>
		/// Moves the pressed pointer; past pixelDragThreshold from the press this drags.
		/// </summary>
		public void PointerMove(Vector2 screenPosition)
		{
			PointerEventData p = m_Pointer;
			if (p == null)
				return;
			p.delta = screenPosition - p.position;
			p.position = screenPosition;
			p.pointerCurrentRaycast = PointerRaycast(screenPosition);
			EnterExit(p, p.pointerCurrentRaycast.gameObject);

			if (!p.dragging && (p.position - p.pressPosition).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold)
			{
				p.dragging = true;
				if (p.pointerDrag != null)
					ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.beginDragHandler);
				ExecuteOwn(p, ExecuteEvents.beginDragHandler);
				// A drag taken by another object than the pressed one cancels the press and its click.
				if (p.pointerDrag != null && p.pointerPress != p.pointerDrag)
				{
					ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
					p.eligibleForClick = false;
					p.pointerPress = null;
				}
			}
			if (p.dragging)
			{
				if (p.pointerDrag != null)
					ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.dragHandler);
				ExecuteOwn(p, ExecuteEvents.dragHandler);
			}
		}

		/// <summary>
		/// Releases the pointer at a screen point (finger up): up, then click (same object as
		/// pressed, no drag taken elsewhere) or drop, then end of drag, then exit.
		/// </summary>
		public void PointerUp(Vector2 screenPosition)
		{
			PointerEventData p = m_Pointer;
			if (p == null)
				return;
			if (screenPosition != p.position)
				PointerMove(screenPosition);
			m_Pointer = null;
			p.delta = Vector2.zero;
			p.pointerCurrentRaycast = PointerRaycast(screenPosition);
			GameObject over = p.pointerCurrentRaycast.gameObject;

			ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
			ExecuteOwn(p, ExecuteEvents.pointerUpHandler);

			GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			if (p.pointerPress != null && p.pointerPress == clickHandler && p.eligibleForClick)
				ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerClickHandler);
			else if (p.dragging && p.pointerDrag != null)
				ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.dropHandler);
			// The own object took both press and drag, so it gets the click even after a drag.
			ExecuteOwn(p, ExecuteEvents.pointerClickHandler);

			if (p.dragging)
			{
				if (p.pointerDrag != null)
					ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.endDragHandler);
				ExecuteOwn(p, ExecuteEvents.endDragHandler);
			}
			EnterExit(p, null);
			ExecuteOwn(p, ExecuteEvents.pointerExitHandler);
		}

		/// <summary>
		/// Press and release at a screen point, clicking what is there.
		/// </summary>
		public void Tap(Vector2 screenPosition)
		{
			PointerDown(screenPosition);
			PointerUp(screenPosition);
		}

		/// <summary>
		/// A finger on this object whatever its position: press, release and click go to it (and to
		/// the EventSystem's own handlers). The position is the centre of its screen rect if it has
		/// one. False when nothing on or above it takes the click.
		/// </summary>
		public bool ClickObject(GameObject go)
		{
			PointerDown(go);
			PointerEventData p = m_Pointer;
			m_Pointer = null;
			ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
			ExecuteOwn(p, ExecuteEvents.pointerUpHandler);
			bool clicked = p.pointerPress != null && p.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			if (clicked)
				ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerClickHandler);
			ExecuteOwn(p, ExecuteEvents.pointerClickHandler);
			EnterExit(p, null);
			ExecuteOwn(p, ExecuteEvents.pointerExitHandler);
			return clicked;
		}

		private void Press(PointerEventData p, GameObject over)
		{
			p.eligibleForClick = true;
			EnterExit(p, over);
			// Unity clears the selection when the press lands on another selectable.
			if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != m_CurrentSelected)
				SetSelectedGameObject(null, p);
			GameObject press = ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.pointerDownHandler);
			if (press == null)
				press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			p.pointerPress = press;
			p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
			ExecuteOwn(p, ExecuteEvents.pointerDownHandler);
		}

		// The EventSystem's own object gets every pointer event unless it already took it.
		private void ExecuteOwn<T>(PointerEventData p, ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (p.pointerPress == gameObject || p.pointerDrag == gameObject)
				return;
			ExecuteEvents.Execute(gameObject, p, functor);
		}

		// Exit to the objects the pointer left, enter to those it came over, up to their common parent.
		private void EnterExit(PointerEventData p, GameObject over)
		{
			if (p.pointerEnter == over)
				return;
			Transform common = null;
			for (Transform a = p.pointerEnter != null ? p.pointerEnter.transform : null; a != null && common == null; a = a.parent)
			{
				for (Transform b = over != null ? over.transform : null; b != null; b = b.parent)
				{
					if (a == b)
					{
						common = a;
						break;
					}
				}
			}
			for (Transform a = p.pointerEnter != null ? p.pointerEnter.transform : null; a != null && a != common; a = a.parent)
				ExecuteEvents.Execute(a.gameObject, p, ExecuteEvents.pointerExitHandler);
			p.pointerEnter = over;
			for (Transform b = over != null ? over.transform : null; b != null && b != common; b = b.parent)
				ExecuteEvents.Execute(b.gameObject, p, ExecuteEvents.pointerEnterHandler);
		}

		private GameObject UIHit(Vector2 point)
		{
			GameObject best = null;
			int bestOrder = int.MinValue;
			List<Transform> roots = new List<Transform>();
			foreach (Graphic g in Object.FindObjectsOfType<Graphic>())
			{
				if (!roots.Contains(g.transform.root))
					roots.Add(g.transform.root);
			}
			// Only graphics under a canvas. Later in hierarchy order is drawn on top; a higher canvas sortingOrder is above that.
			foreach (Transform root in roots)
				Visit(root, point, int.MinValue, false, ref best, ref bestOrder);
			return best;
		}

		private void Visit(Transform t, Vector2 point, int order, bool inCanvas, ref GameObject best, ref int bestOrder)
		{
			GameObject go = t.gameObject;
			if (!go.activeSelf)
				return;
			Canvas canvas = go.GetComponent<Canvas>();
			if (canvas != null)
			{
				if (!canvas.enabled)
					return;
				order = System.Math.Max(order, canvas.sortingOrder);
				inCanvas = true;
			}
			CanvasGroup group = go.GetComponent<CanvasGroup>();
			if (group != null && !group.blocksRaycasts)
				return;
			Graphic g = go.GetComponent<Graphic>();
			Rect r;
			if (inCanvas && g != null && g.enabled && g.raycastTarget && order >= bestOrder && ScreenRect(go, out r) && r.Contains(point))
			{
				best = go;
				bestOrder = order;
			}
			for (int i = 0; i < t.childCount; i++)
				Visit(t.GetChild(i), point, order, inCanvas, ref best, ref bestOrder);
		}

		/// <summary>
		/// The screen rect of a RectTransform: its world corners, which are screen pixels under a
		/// root canvas (an overlay canvas sized to the screen).
		/// </summary>
		public static bool ScreenRect(GameObject go, out Rect rect)
		{
			rect = new Rect();
			RectTransform rt = go.transform as RectTransform;
			if (rt == null)
				return false;
			Vector3[] c = new Vector3[4];
			rt.GetWorldCorners(c);
			float xMin = Mathf.Min(c[0].x, c[2].x), yMin = Mathf.Min(c[0].y, c[2].y);
			rect = new Rect(xMin, yMin, Mathf.Max(c[0].x, c[2].x) - xMin, Mathf.Max(c[0].y, c[2].y) - yMin);
			return rect.width > 0 && rect.height > 0;
		}
	}
}
