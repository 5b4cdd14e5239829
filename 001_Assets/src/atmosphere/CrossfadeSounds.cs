/*
 * Plays a sequence of clips on two AudioSources on this object and fades between them. ForceClip
 * starts a clip on the first source at full volume. The Activate coroutine waits for the next
 * clip's delay, loads that clip on the muted source and starts the crossfade that Update drives.
 * Once the fade is done, the two source roles swap. Update also fades in the playing source when
 * start_fade is set, and fades it out during a scene transition.
 */
using UnityEngine;
using System.Collections;

public class CrossfadeSounds : MonoBehaviour 
{
	public AudioClip[] clips;						
	public float[] fade_speeds;						
	public float[] delays;							
	public bool start_fade;							

	private AudioSource [] audio_sources;
	private int index_source_played = 0;				
	private int index_source_muted = 1;					
	private int index_music = 0;

	private float timer = 0.0f;
	private bool activated = false;

	void Awake()
	{
		// At least two AudioSources are needed, because index 1 is used as the muted source.
		audio_sources = GetComponents<AudioSource> ();
	}

	void Update()
	{
		if (GameManager.scene_transition && GameManager.scene_time > 0.0f) {
			if (audio_sources [index_source_played].volume > 0.0f) {
				// Drops one volume unit per second, so a source at full volume is silent about one
				// second into the transition.
				float volume = audio_sources [index_source_played].volume - GameManager.delta;
				audio_sources [index_source_played].volume = volume <= 0.0f ? 0.0f : volume;
				audio_sources [index_source_muted].volume = 0.0f;
			}
			return;
		}

		if (!activated) 
		{
			if(!GameManager.scene_transition && start_fade)
			{
				timer += GameManager.delta;

				if (timer > 1.0f) 
				{
					timer = 1.0f;
					start_fade = false;
				}

				// The fade-in takes one second, from 0 to 1. timer stays at 1 afterwards until
				// Activate resets it.
				audio_sources [index_source_played].volume = timer;
			}
			return;
		}
		
		timer += fade_speeds [index_music] * GameManager.delta;
		
		if (timer > 1.0f)
			timer = 1.0f;
		
		audio_sources [index_source_played].volume = 1.0f - timer;
		audio_sources [index_source_muted].volume = timer;
		
		if (timer == 1.0f)
		{
			audio_sources [index_source_played].Stop ();
			
			// The source that just faded in becomes the played one, so the next Activate loads its
			// clip into the source that was just stopped.
			int tmp = index_source_played;
			index_source_played = index_source_muted;
			index_source_muted = tmp;
			
			activated = false;
		}
	}

	public void ForceClip(int index)
	{
		// Always uses the first source, and records index so the next Activate moves on to clip
		// index + 1.
		audio_sources [0].clip = clips [index];
		audio_sources [0].volume = 1.0f;
		audio_sources [0].Play ();
		index_music = index;
	}

	protected IEnumerator Activate()
	{
		// The pre-increment means delays and fade_speeds are indexed by the clip being faded to.
		// After ForceClip(0), the first Activate waits delays[1] and plays clips[1].
		yield return new WaitForSeconds (delays [++index_music]);
		timer = 0.0f;
		activated = true;
		audio_sources [index_source_muted].clip = clips [index_music];
		audio_sources [index_source_muted].volume = 0.0f;
		audio_sources [index_source_muted].Play ();
	}

}
