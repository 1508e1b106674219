// Stand-in for Unity's UI event system (UnityEngine.EventSystems): raycasters; PhysicsRaycaster casts Physics.Raycast from its camera.
using UnityEngine;

namespace UnityEngine.EventSystems
{
	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract int Raycast(PointerEventData eventData, RaycastResult[] resultAppendList);
	}

	public class PhysicsRaycaster : BaseRaycaster
	{
		public LayerMask eventMask = -1;

		private int m_RaycastLimit = 1;
		private RaycastHit m_Hit;

		public int raycastLimit { get { return m_RaycastLimit; } }

		/// <summary>
		/// The nearest hit of the last raycast (default when it hit nothing).
		/// </summary>
		public RaycastHit CurrentRaycastHit { get { return m_Hit; } }

		public Camera eventCamera { get { return GetComponent<Camera>(); } }

		public void SetRaycastLimit(int limit)
		{
			m_RaycastLimit = limit;
		}

		/// <summary>
		/// Casts a ray from the camera through the screen point against the colliders on eventMask;
		/// the nearest hit goes into results[0]. Returns the number of results written.
		/// </summary>
		public override int Raycast(PointerEventData eventData, RaycastResult[] resultAppendList)
		{
			m_Hit = new RaycastHit();
			Camera cam = eventCamera;
			if (cam == null || resultAppendList.Length == 0)
				return 0;
			Ray ray = cam.ScreenPointToRay(new Vector3(eventData.position.x, eventData.position.y, 0));
			RaycastHit hit;
			if (!Physics.Raycast(ray, out hit, float.PositiveInfinity, eventMask))
				return 0;
			m_Hit = hit;
			resultAppendList[0] = new RaycastResult { gameObject = hit.collider.gameObject, worldPosition = hit.point, distance = hit.distance };
			return 1;
		}
	}
}
