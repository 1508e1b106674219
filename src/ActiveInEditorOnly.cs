using UnityEngine;

public class ActiveInEditorOnly : MonoBehaviour {

	// Use this for initialization
	void Awake () {
        // Hides itself as soon as it loads at runtime; it stays visible while editing.
        gameObject.SetActive(false);
	}
	
}
