using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Acorns.Widgets
{
	/// <summary>
	/// Hands the clicks and drags on its UI element to callbacks: a click (not ending a drag) with
	/// its pointer data, and each drag step with its screen delta.
	/// </summary>
	public class PointerHandler : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler
	{
		private Action<PointerEventData> onClick;
		private Action<Vector2> onPan;
		private bool dragged;

		public PointerHandler OnClick(Action<PointerEventData> callback)
		{
			onClick = callback;
			return this;
		}

		public PointerHandler OnPan(Action<Vector2> callback)
		{
			onPan = callback;
			return this;
		}

		public void OnPointerDown(PointerEventData data)
		{
			dragged = false;
		}

		public void OnPointerClick(PointerEventData data)
		{
			if (!dragged && onClick != null)
				onClick(data);
		}

		public void OnBeginDrag(PointerEventData data)
		{
			dragged = true;
		}

		public void OnDrag(PointerEventData data)
		{
			if (onPan != null)
				onPan(data.delta);
		}
	}
}
