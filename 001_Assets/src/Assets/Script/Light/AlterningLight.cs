/*
 * Swaps which of two objects is active every switching_time seconds of GameManager.delta; with no
 * second object, it switches the first one on once and then removes this component.
 */
using UnityEngine;

public class AlterningLight : MonoBehaviour {

	public GameObject light1;
	public GameObject light2;

	private float time;

	public float switching_time = 1f;

	// Use this for initialization
	void Start () {
		time = switching_time;
	}
	
	// Update is called once per frame
	void Update () {
		float delta = GameManager.delta;
		time -= delta;
		if (time <= 0) {
			if (light2 == null) {
				light1.SetActive(true);
				Destroy (this);
			}
			else {
				light1.SetActive(!light1.activeSelf);
				light2.SetActive(!light2.activeSelf);
				time = switching_time;
			}
		}
	}
}
