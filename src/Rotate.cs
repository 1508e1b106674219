using UnityEngine;

public class Rotate : MonoBehaviour {

    Vector3 angle;

	// Use this for initialization
	void Start () {
        angle = transform.eulerAngles;
	}
	
	// Update is called once per frame
	void Update () {
        // Spins about Y at 100 degrees per second, whatever the frame rate.
        angle.y += Time.deltaTime * 100;
        transform.eulerAngles = angle;
	}
}
