using UnityEngine;

public class Tornado : MonoBehaviour
{
    public Vector3 axis = new Vector3(0f, 0f, 1f);
    public float speed = 1000f;

	void Start ()
    {
	}

	// Update is called once per frame
	void Update ()
    {
        // Spins in place about its own position. Speed is in degrees per second, so 1000 is about
        // 2.8 turns per second.
        transform.RotateAround(transform.position, axis, speed * Time.deltaTime);
	}
}
