/*
 * Fades a Light's intensity up to max_intensity or down to zero at speed per second; Activate
 * starts a stopped fade or flips its direction.
 */
using UnityEngine;

public class SpawnLight : MonoBehaviour {

	public bool activated = true;
	public float speed = 1f;
	public int dir = 1;
	public float max_intensity = 1;
	private float intensity;
	public bool end_reverse;
	private bool ended;

	// Use this for initialization
	void Awake () {
		intensity = GetComponent<Light>().intensity;
	}
	
	// Update is called once per frame
	void Update () {

		if (!activated) return;

		if (dir == -1) {
			intensity -= GameManager.delta * speed;
			if(intensity<=0){
				intensity=0;
				ended = true;
			}
		}
		else {
			intensity += GameManager.delta * speed;
			if(intensity>=max_intensity){
				// With end_reverse the light turns at the peak and fades back out to zero.
				if(end_reverse){
					dir = -1;
				}else{
					intensity=max_intensity;
					ended = true;
				}
			}
		}

		GetComponent<Light>().intensity = intensity;
	}

	void Activate () {
		if (!activated) {
			activated = true;
			// A finished fade runs the other way when activated again.
			if (ended == true) {
				dir *= -1;
				ended = false;
			}
		} else {
			dir *= -1;
		}
	}
}
