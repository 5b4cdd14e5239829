/*
 * At random intervals within time_range, asks the AudioManager on this object to play the
 * atmosphere sound.
 */
using UnityEngine;

public class RandomClip : MonoBehaviour 
{
	private float time;
	public Vector2 time_range = Vector2.zero;
	private AudioSource audio_source;
	private AudioManager audio_manager;

	void Awake()
	{
		audio_source = GetComponent<AudioSource> ();
		audio_manager = GetComponent<AudioManager>();
		// The first attempt comes after the longest interval, time_range.y.
		time = time_range.y;
	}

	void Update () 
	{
		time -= GameManager.delta;

		if(time <= 0)
		{
			time = Random.Range(time_range.x,time_range.y);

			// If the source is still playing, this turn is skipped, but the timer has already been
			// reset.
			if (!audio_source.isPlaying)
				audio_manager.PlaySound (Soundbank.atmosphere_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false, false);
					
		}
	}
}
