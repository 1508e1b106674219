using UnityEngine;

namespace Zalvivo.Helpers
{
	/// <summary>
	/// Common base of the project's camera behaviours; it adds nothing to MonoBehaviour.
	/// </summary>
	public class MonoBehaviourWrapped : MonoBehaviour
	{
	}
}
