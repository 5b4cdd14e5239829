/*
 * Plays a set of looping audio clips and changes which ones sound only at fixed loop boundaries,
 * so layers stay in step. Trigger colliders send messages that mark sample indexes on or off and
 * queue objects to show or hide. Update applies all pending changes each time the accumulated game
 * time reaches sample_loop_time, then clears both queues.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioTriggerEvent : MonoBehaviour {
	public float sample_loop_time = 4f;
	public AudioClip[] samples;
	public int[] start_sample_activate;

	private AudioSource[] sources;
	private float current_time;
	private bool[] sample_activate;
	private List<GameObject> objects_to_activate = new List<GameObject>();
	private List<GameObject> objects_to_deactivate = new List<GameObject>();

	void Start () {
		sample_activate = new bool[samples.Length];
		sources = new AudioSource[samples.Length];

		if (start_sample_activate != null) {
			foreach (int i in start_sample_activate) {
				// Each index must lie within samples; an out-of-range index throws here and in the
				// Active and Deactive handlers.
				sample_activate[i] = true;
			}
		}
		
		for (int i = 0; i < samples.Length; i++) {
			// One AudioSource is added per clip, so sources[i] pairs with samples[i] and
			// sample_activate[i].
			AudioSource source = gameObject.AddComponent<AudioSource>();
			source.clip = samples[i];
			source.loop = true;
			source.playOnAwake = false;
			if (sample_activate[i]) {
				source.Play();
			}
			sources[i] = source;
		}
	}

	void Update () {
		float delta = GameManager.delta;
		current_time += delta;
		if (current_time >= sample_loop_time) {
			// Resetting to zero drops any overshoot: with a 4 s loop and 4.03 s accumulated, the
			// next boundary comes 4 s after this frame.
			current_time = 0f;

			for (int i = 0; i < samples.Length; i++) {
				AudioSource source = sources[i];
				if (sample_activate[i] && !source.isPlaying) {
					source.Play();
				} else if (!sample_activate[i] && source.isPlaying) {
					source.Stop();
				}
			}

			foreach (GameObject o in objects_to_activate) {
				if (o.tag == "Checkpoint") {
					SpawnCheckpoint script = o.GetComponent<SpawnCheckpoint>();
					if (script != null) {
						script.Trigger();
					}
				}

				o.SetActive(true);
			}

			objects_to_activate.Clear();

			foreach (GameObject o in objects_to_deactivate) {
				o.SetActive(false);
			}

			objects_to_deactivate.Clear();
		}
	}

	private void ActiveSamples (int[] indexes) {
		if (indexes == null) {
			return;
		}

		foreach (int i in indexes) {
			sample_activate[i] = true;
		}
	}

	private void DeactiveSamples (int[] indexes) {
		if (indexes == null) {
			return;
		}
		
		foreach (int i in indexes) {
			sample_activate[i] = false;
		}
	}

	private void ActiveObjects (GameObject[] objects) {
		if (objects == null) {
			return;
		}
		
		foreach (GameObject o in objects) {
			objects_to_activate.Add(o);
		}
	}

	private void DeactiveObjects (GameObject[] objects) {
		if (objects == null) {
			return;
		}
		
		foreach (GameObject o in objects) {
			objects_to_deactivate.Add(o);
		}
	}
}
