// Stand-in for Unity Log Viewer (Reporter): the in-game log window, drawn as one GUI label.
using UnityEngine;

public class Reporter : MonoBehaviour {
	public void OnGUIDraw() {
		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "Reporter: log window");
	}
}
