/*
 * Moves the object along x in start_dir, with its speed falling by deceleration per unit of
 * GameManager.delta but never below min_speed. Once it passes end_x it stops for good and plays
 * the second audio source.
 */
using UnityEngine;

public class TrainSlowDown : MonoBehaviour {
	public float start_speed;
	public float deceleration;
	public float deceleration_start_x;
	public float min_speed;
	public float end_x;

	public float start_dir = 1f;
	private float current_speed;
	private bool ended;

	private AudioSource[] audio_sources;

	private void Start() {
		current_speed = start_speed;
		audio_sources = GetComponents<AudioSource>();
	}

	private void Update() {
		if (ended) {
			return;
		}

		if (current_speed > min_speed) {
			// A deceleration_start_x of 0 means slow down from the beginning; otherwise slowing
			// starts only after passing that x in the direction of travel.
			if (deceleration_start_x == 0 || (start_dir == 1f && transform.position.x >= deceleration_start_x || start_dir == -1f && transform.position.x <= deceleration_start_x)) {
				current_speed -= GameManager.delta * deceleration;
				
				if (current_speed < min_speed) {
					current_speed = min_speed;
				}
			}
		}
		else {
			current_speed = min_speed;
		}

		transform.Translate(new Vector3(start_dir * current_speed * GameManager.delta, 0f, 0f));

		// Only a start_dir of exactly 1 or -1 can satisfy this end test.
		if (start_dir == 1f && transform.position.x >= end_x || start_dir == -1f && transform.position.x <= end_x) {
			ended = true;

			if (audio_sources.Length > 1) {
				audio_sources[1].Play();
			}
		}
	}
}
