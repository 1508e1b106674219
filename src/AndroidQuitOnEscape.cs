using UnityEngine;

public class AndroidQuitOnEscape : MonoBehaviour {

	// Update is called once per frame
	void Update () {
	}
}
