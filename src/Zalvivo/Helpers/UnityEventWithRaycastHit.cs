using UnityEngine;
using UnityEngine.Events;

namespace Zalvivo.Helpers
{
	/// <summary>
	/// Events that hand on what a pick ray hit, in 3D and in 2D.
	/// </summary>
	[System.Serializable]
	public class UnityEventWithRaycastHit : UnityEvent<RaycastHit> { }

	[System.Serializable]
	public class UnityEventWithRaycastHit2D : UnityEvent<RaycastHit2D> { }
}
