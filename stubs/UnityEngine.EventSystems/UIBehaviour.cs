// Stand-in for Unity's UI event system (UnityEngine.EventSystems): UIBehaviour and the input module components (the EventSystem does the processing).
using UnityEngine;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }

		protected virtual void OnEnable() { }
	}

	public abstract class BaseInputModule : UIBehaviour { }

	public abstract class PointerInputModule : BaseInputModule { }

	public class StandaloneInputModule : PointerInputModule { }

	public class TouchInputModule : PointerInputModule { }
}
