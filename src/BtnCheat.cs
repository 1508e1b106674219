/*
 * Debug-build button that, when clicked, dispatches a won game-over message with three stars,
 * ending the level at once.
 */
using Zalvivo.Data;
using UnityEngine;
using UnityEngine.UI;
using Messenger = SollaVik.Messenger;

[RequireComponent(typeof(Button))]
public class BtnCheat : MonoBehaviour {
	private void Start() {
		// Always false, so only debug builds keep the button active.
		bool cheat = false;
		if (Debug.isDebugBuild || cheat) {
			GetComponent<Button>().onClick.AddListener(OnClick);
		} else {
			gameObject.SetActive(false);
		}
	}

	private void OnClick() {
		Messenger.Dispatch(new Zalvivo.NGameOver {
			stars = 3,
			score = 100,
			time = 817,
			status = GenericStatus.WON
		});
	}
}
