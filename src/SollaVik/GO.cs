/*
 * Static helpers that gather things under a Transform: components of type T on direct children,
 * every descendant (depth-first, each parent before its children) that passes an optional
 * predicate, and direct children whose name matches exactly. Each call walks the live hierarchy
 * again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SollaVik {
	public static class GO {
		public static T[] FindInChildren<T> (Transform parent) {
			List<T> found = new List<T> ();

			foreach( Transform child in parent ) {
				T comp = child.GetComponent<T> ();
				// The editor hands back a placeholder for a missing component that only equals null.
				if( comp == null || comp.Equals( null ) ) {
					continue;
				}
				found.Add( comp );
			}

			return found.ToArray ();
		}

		/// <summary>
		/// Appends to the caller's list without clearing it, so results add up across calls; a null
		/// validator accepts every descendant.
		/// </summary>
		public static void FindAllChildren(Transform parent, ref List<Transform> children, Predicate<Transform> validator = null) {
			foreach(Transform t in parent) {
				if(validator == null || validator(t)) {
					children.Add(t);

				}

				if(t.childCount > 0) {
					GO.FindAllChildren(t, ref children, validator);
				}
			}
		}

		public static GameObject[] FindChildren (Transform parent, string objectName) {
			List<GameObject> foundObjects = new List<GameObject> ();
			for( int i = 0, count = parent.childCount; i < count; i++ ) {
				var child = parent.GetChild (i);
				if (child == null) {
					continue;
				}
				if (child.name == objectName) {
					foundObjects.Add (child.gameObject);
				}
			}
			return foundObjects.ToArray ();
		}
	}
}
