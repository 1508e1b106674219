// Stand-in for Unity Log Viewer (Reporter): the in-game log window; it keeps the lines logged through Debug.Log* and draws the last few as GUI labels.
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour {
	const int shownLines = 3;
	readonly List<string> logs = new List<string>();

	void Awake() {
		Application.logMessageReceived += OnLog;
	}

	void OnLog(string condition, string stackTrace, LogType type) {
		logs.Add(type + ": " + condition);
		if (logs.Count > shownLines) logs.RemoveAt(0);
	}

	public void OnGUIDraw() {
		for (int i = 0; i < logs.Count; i++)
			GUI.Label(new Rect(0, i * 20, Screen.width, 20), "Reporter " + logs[i]);
	}
}
