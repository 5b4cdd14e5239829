/*
 * Sets a Light's intensity from the main camera's x, mapping min_distance..max_distance linearly
 * onto min_value..max_value, or the reverse when inverse is set; outside that span the end value
 * is held.
 */
using UnityEngine;

public class DistanceLight : MonoBehaviour {

	public float min_value;
	public float max_value;
	public float min_distance;
	public float max_distance;
	public bool inverse;
	private GameObject camera_object;
	private Light current_light;

	// Use this for initialization
	void Start () {
		camera_object = Camera.main.gameObject;
		current_light = GetComponent<Light>();
	}
	
	// Update is called once per frame
	void Update () {

		Vector3 player_pos = camera_object.transform.position;

		if (!inverse) {
			if (player_pos.x <= min_distance) {
				current_light.intensity = min_value;
			}
			else if (player_pos.x >= max_distance) {
				current_light.intensity = max_value;
			}
			else {
				// With distances 0..10, values 1..3 and camera x 5, intensity is 1 + 0.5 * 2 = 2.
				current_light.intensity = min_value + (((player_pos.x - min_distance) / (max_distance - min_distance)) * (max_value - min_value));
			}
		} else {
			if (player_pos.x <= min_distance) {
				current_light.intensity = max_value;
			}
			else if (player_pos.x >= max_distance) {
				current_light.intensity = min_value;
			}
			else {
				// Measured from max_distance, so intensity falls from max_value to min_value as x
				// grows.
				current_light.intensity = min_value + (((max_distance - player_pos.x)/(max_distance - min_distance)) * (max_value - min_value));
			}
		}
	}
}
