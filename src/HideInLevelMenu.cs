/*
 * Shows this object's mesh only while a level is loaded. The mesh is hidden in Start and on
 * unload, and shown on each level-loaded notification.
 */
using Zalvivo;
using Messenger = SollaVik.Messenger;
using UnityEngine;

 public class HideInLevelMenu : MonoBehaviour {
	private MeshRenderer meshRenderer;

	private void Start() {
		meshRenderer = GetComponent<MeshRenderer>();

		Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
		Messenger.AddListener<CUnloadLevel>(OnLevelUnloaded);

		meshRenderer.enabled = false;
	}

	private void OnLevelLoaded(NLevelLoaded msg) {
		meshRenderer.enabled = true;
	}

	private void OnLevelUnloaded(CUnloadLevel msg) {
		meshRenderer.enabled = false;
	}
}
