using UnityEngine;

public class RotatingLight : MonoBehaviour {

	// Update is called once per frame
	void Update () {

		// One full turn around Z per second of game time.
		this.transform.Rotate (Vector3.forward * 360 * GameManager.delta);

	}
}
