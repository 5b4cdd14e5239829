/*
 * Once Activate has run, crossfades two paired sets of lights by how far this object lies to the
 * right of the main camera. Start records every light's intensity and darkens the right set. As
 * the camera approaches this object's x, left lights fade to zero and right lights rise to their
 * recorded values.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrossfadeLights : MonoBehaviour {

	public Light[] left_lights;
	public Light[] right_lights;
	private List<float> left_intensities = new List<float>();
	private List<float> right_intensities = new List<float>();
	public bool destroy_when_max;
	public float distance_attenuation = 1;

	private bool activated;

	// Use this for initialization
	void Start () {

		foreach (Light l in left_lights)
			left_intensities.Add(l.intensity);

		foreach (Light l in right_lights) {
			right_intensities.Add(l.intensity);
			l.intensity = 0;
		}

	}
	
	// Update is called once per frame
	void Update () {

		if (!activated)
			return;

		bool should_destroy = false;

		// right_lights is read with the same index, so it needs at least as many entries as
		// left_lights.
		for (int i = 0; i < left_lights.Length; i++) {

			// With distance_attenuation 4 and the camera 2 units left of this object, t = 0.5 and
			// each light sits halfway.
			float t = (transform.position.x - Camera.main.transform.position.x) / distance_attenuation;
			if (t < 0) {
				t = 0;
			} else if (t > 1) {
				t = 1;
			}

			left_lights [i].intensity = Mathf.Lerp (0f, left_intensities [i], t);
			right_lights [i].intensity = Mathf.Lerp (right_intensities [i], 0f, t);

			// Once the camera is level with or past this object, left lights are removed and then
			// this object too.
			if (t == 0 && destroy_when_max) {
				Destroy (left_lights [i].gameObject);
				should_destroy = true;
				continue;
			}

		}

		if (should_destroy) {
			Destroy (this.gameObject);
		}

	}

	private void Activate () {
		activated = true;
	}
}
