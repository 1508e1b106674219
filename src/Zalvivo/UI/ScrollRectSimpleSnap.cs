using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zalvivo.UI
{
	/// <summary>
	/// On the scroll rect of a dial: when a drag ends, the vertical position snaps to the nearest
	/// of snapSteps equal steps. A snapSteps below 1 leaves it free.
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollRectSimpleSnap : MonoBehaviour, IEndDragHandler
	{
		public int snapSteps = -1;

		public void OnEndDrag(PointerEventData data)
		{
			if (snapSteps < 1)
				return;

			ScrollRect scrollRect = GetComponent<ScrollRect>();
			scrollRect.verticalNormalizedPosition = Mathf.Round(Mathf.Clamp01(scrollRect.verticalNormalizedPosition) * snapSteps) / snapSteps;
		}
	}
}
