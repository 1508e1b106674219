/*
 * Returns the object's existing component of type T, and adds one only if none exists.
 */
using UnityEngine;

namespace Zalvivo.Managers {
	public static class FactoryHelper {
		public static T AddSingleComponent<T>(GameObject instance) where T : Component {
			T component = instance.GetComponent<T>();
			return component != null ? component : instance.AddComponent<T>();
		}
	}
}
