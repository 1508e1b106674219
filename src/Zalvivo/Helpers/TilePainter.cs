/*
 * Creates a hidden child object named Excludes in Awake and exposes its transform.
 */
using SollaVik;
using Zalvivo.Managers;
using UnityEngine;

namespace Zalvivo.Helpers {
	public class TilePainter : MonoBehaviour {
		private Transform excludesParent;

		private void Awake() {
			excludesParent = GOAssembler.Create().SetParent(transform, true).SetName("Excludes").HideInHierarchy(true).transform;
		}

		public Transform ExcludesParent { get { return excludesParent; } }
	}
}
