/*
 * Sets an AudioSource's volume in inverse proportion to the 2D distance between the main camera
 * and this object, capped at the volume set in the inspector.
 */
using UnityEngine;

public class DistancedSound : MonoBehaviour 
{
	private AudioSource source;
	private float initial_volume;
	public float coeff = 1.0f; 
	private bool activated = true;
	private Camera main_camera;

	void Awake()
	{
		source = GetComponent<AudioSource> ();
		// The inspector volume is kept as the cap, and the source starts silent until the first
		// Update.
		initial_volume = source.volume;
		source.volume = 0.0f;
	}

	void Start()
	{
		main_camera = Camera.main;
	}

	void Update () 
	{
		if (main_camera == null || !activated || GameManager.IsPaused() || GameManager.scene_transition)
			return;

		float dist = Vector2.Distance(main_camera.transform.position, transform.position);

		// For example, initial volume 1, distance 4 and coeff 0.5 give 0.5.
		source.volume = initial_volume / (dist * coeff);

		if (source.volume > initial_volume)
			source.volume = initial_volume;
		else if(source.volume > initial_volume)
			source.volume = 0.0f;
	}

	void Activate()
	{
		// Stops the updates, so the volume stays where it was last set.
		activated = false;
	}
}
