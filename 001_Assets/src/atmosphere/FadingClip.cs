/*
 * Fades an AudioSource up to max_volume while active and down to zero once deactivated. It does
 * nothing while the game is paused or a scene transition is running.
 */
using UnityEngine;

public class FadingClip : MonoBehaviour 
{
	private AudioSource audio_source;
	public bool do_start_fade = true;				
	public float fade_speed_start = 1.0f;			
	public float max_volume = 1.0f;					
	public float fade_speed_end = 1.0f;				
	public bool reverse_activation = true;			
	private bool activated = true;					

	void Start () 
	{
		audio_source = GetComponent<AudioSource> ();
	}

	void Update () 
	{
		if (GameManager.IsPaused () || GameManager.scene_transition)
			return;

		// With do_start_fade off, an active clip is left at whatever volume it already has.
		if (activated && do_start_fade) {
			
			if (audio_source.volume < max_volume) {
				// fade_speed_start is in volume units per second, so a speed of 0.5 takes two
				// seconds to go from 0 to 1.
				audio_source.volume += GameManager.delta * fade_speed_start;
				if (audio_source.volume > max_volume)
					audio_source.volume = max_volume;
			}
		} else if(!activated && audio_source.volume > 0.0f){
			
			audio_source.volume -= GameManager.delta * fade_speed_end;
			if (audio_source.volume < 0.0f)
				audio_source.volume = 0.0f;
		}
	}

	public void FadeOut()
	{
		activated = false;
	}

	public void Activate()
	{
		// Deactivation, and so the fade-out, happens only when reverse_activation is set;
		// otherwise Activate has no effect.
		if(reverse_activation)
			activated = false;
	}

}
