using System.Collections;

namespace Zalvivo.Helpers
{
	public static class Run
	{
		/// <summary>
		/// Runs the coroutine on CoroutineHelper, for code that is not a MonoBehaviour.
		/// </summary>
		public static void Coroutine(IEnumerator routine)
		{
			CoroutineHelper.instance.StartCoroutine(routine);
		}
	}
}
