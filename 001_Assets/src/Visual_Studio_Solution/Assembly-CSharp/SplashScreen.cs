/*
 * Plays a sequence of movies on a RawImage with their audio, fading each one out, then fades the
 * background and sets the static done flag. Start shows the first movie and launches DisplayVideo,
 * which restarts itself once per movie by advancing index. fades and transition_speed are read at
 * the same index, so they need at least as many entries as movies.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class SplashScreen : MonoBehaviour
{
	public static bool done = false;

	public MovieTexture[] movies;
	public float[] fades;
	public float[] transition_speed;
	public CanvasGroup background_cg;
	public float end_speed;
	
	private RawImage ri;
	private AudioSource audio_source;
	private CanvasGroup cg;
	
	private int index;

	void Awake()
	{
		ri = GetComponent<RawImage>();
		audio_source = GetComponent<AudioSource>();
		cg = GetComponent<CanvasGroup>();
	}

	void Start()
	{
		if(movies.Length == 0 || movies[0] == null)
		{
			background_cg.alpha = 0;
			done = true;
			return;
		}

		try
		{
			ri.enabled = true;
			ri.texture = movies[0];
			ri.SetNativeSize();
			audio_source.clip = movies[0].audioClip;

			movies[0].Play();
			audio_source.Play();

			StartCoroutine(DisplayVideo());
		}
		catch(Exception e)
		{
			Debug.Log("Splashscreen error " + e.Message);
			background_cg.alpha = 0;
			done = true;
		}
	}

	private IEnumerator DisplayVideo()
	{
		yield return new WaitForEndOfFrame();

		cg.alpha = 1;

		// Waits so the fade ends with the movie: duration 5, fades 1 and speed 2 wait 4.5 s, then
		// alpha drops from 1 at 2 per second over 0.5 s.
		yield return new WaitForSeconds(movies[index].duration - (fades[index]/transition_speed[index]));

		if(fades[index] > 0)
		{
			while(cg.alpha > 0)
			{
				yield return new WaitForEndOfFrame();
				
				cg.alpha -= Time.deltaTime * transition_speed[index];
			}
			cg.alpha = 0;
		}
		
		if(++index < movies.Length)
		{
			ri.texture = movies[index];
			ri.SetNativeSize();
			audio_source.clip = movies[index].audioClip;

			movies[index].Play();
			audio_source.Play();

			StartCoroutine(DisplayVideo());
		}
		else
		{
			cg.alpha = 0;

			while(background_cg.alpha > 0)
			{
				yield return new WaitForEndOfFrame();
				
				background_cg.alpha -= Time.deltaTime * end_speed;
			}
			background_cg.alpha = 0;

			done = true;
		}
	}
}
