/*
 * Makes a Light flicker in two alternating phases, each lasting a random time from its own
 * interval: while on it holds the top of both intervals, while off it picks a new random intensity
 * and range every frame.
 */
using UnityEngine;

public class BlinkingLight : MonoBehaviour {

	private float time_cooldown;

	private float current_intensity;
	private float current_range;

	public Vector2 intensity_interval = Vector2.zero;
	public Vector2 range_interval = Vector2.zero;
	public Vector2 time_on_interval = Vector2.zero;
	public Vector2 time_off_interval = Vector2.zero;

	private bool light_on = true;

	// Use this for initialization
	void Start () {
		// The first on-phase lasts exactly the upper bound of time_on_interval rather than a
		// random pick.
		time_cooldown = time_on_interval.y;
	}
	
	// Update is called once per frame
	void Update () {
		float delta = GameManager.delta;
		if (light_on) {
			current_intensity = intensity_interval.y;
			current_range = range_interval.y;
		} else {
			current_intensity = Random.Range(intensity_interval.x, intensity_interval.y);
			current_range = Random.Range(range_interval.x, range_interval.y);
		}
		time_cooldown -= delta;
		if (time_cooldown < 0) {
			if (light_on) {
				// Leaving the on-phase, the wait is drawn from the off interval; light_on flips
				// just below.
				time_cooldown = Random.Range(time_off_interval.x, time_off_interval.y);
			} else {
				time_cooldown = Random.Range(time_on_interval.x, time_on_interval.y);
			}
			light_on = !light_on;
		}
		GetComponent<Light>().intensity = current_intensity;
		GetComponent<Light>().range = current_range;
	}
}
