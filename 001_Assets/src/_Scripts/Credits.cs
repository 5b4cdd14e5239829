/*
 * Runs a timed credits sequence of fourteen pages on a Canvas, using an Animator and an
 * AudioSource. Reset starts a run: it clears the page, rewinds the Animator to its Start state and
 * fades the music in. Update counts down a per-screen timer and fires the Animator's Hide trigger
 * when it runs out, and the player can cut a screen short. DisplayTexts fills the title and three
 * text groups from localized keys for the next page, and after the last page it clears them and
 * fades the music out. Stop halts everything and fades the music out.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class Credits : MonoBehaviour {

	public bool fade_at_end = true;
	public bool fade_at_start;

	public Text text_title;
	public GameObject[] groups;

	/// <summary>
	/// Set by End; Reset clears it.
	/// </summary>
	[HideInInspector]
	public bool has_ended;

	private int current_index;
	/// <summary>
	/// Number of pages; page keys run from CREDITS_PAGE1 to CREDITS_PAGE14.
	/// </summary>
	private int nb_screens = 14;
	private float screen_duration = 3;
	private float next_screen_timer;
	private Animator anim;
	private AudioSource audio_source;
	private CanvasGroup cg;

	private void Awake () {
		anim = GetComponent<Animator> ();
		audio_source = GetComponent<AudioSource> ();
		cg = GetComponent<CanvasGroup> ();
		GetComponent<Canvas> ().worldCamera = Camera.main;
	}

	private void Start () {
		anim.enabled = false;
		audio_source.volume = 0;
		// Update does nothing until Reset enables the Animator, and Reset sets this same 5 second
		// first-screen delay again.
		next_screen_timer = screen_duration + 2;
	}

	protected void DisplayTexts () {
		// current_index goes up before it is used, so the first call after Reset shows page 1. The
		// call that reaches 15 clears the groups and fades the music instead of reading keys.
		if (++current_index > nb_screens) {
			ClearGroups ();
			StartCoroutine (StopMusic ());
			return;
		}
		text_title.text = Toolbox.language.GetData ("CREDITS_PAGE" + current_index + "_TITLE");
		for (int i = 1; i <= 3; i++) {
			GameObject group = groups [i - 1];
			// Keys look like CREDITS_PAGE3_2, and a '|' in the localized text becomes a line
			// break. An empty result hides the entry.
			string text = Toolbox.language.GetData ("CREDITS_PAGE" + current_index + "_" + i).Replace ('|', '\n');
			if (text != string.Empty) {
				if (!group.activeSelf) {
					group.SetActive (true);
				}
				group.transform.FindChild ("Main").gameObject.SetActive (true);
				group.transform.FindChild ("Main").GetComponent<Text> ().text = text;
			} else {
				// Group 1 stays active with no main text, so its description lines can still show;
				// only groups 2 and 3 are hidden whole.
				if (i > 1) {
					group.SetActive (false);
				}
				group.transform.FindChild ("Main").gameObject.SetActive (false);
			}
			// Each group has up to two description lines, keyed like CREDITS_PAGE3_2_DESC1, and
			// each is shown or hidden on its own.
			for (int j = 1; j <= 2; j++) {
				string text2 = Toolbox.language.GetData ("CREDITS_PAGE" + current_index + "_" + i + "_DESC" + j).Replace ('|', '\n');
				if (text2 != string.Empty) {
					group.transform.FindChild ("Desc").gameObject.SetActive (true);
					group.transform.FindChild ("Desc").FindChild ("Text" + j).gameObject.SetActive (true);
					group.transform.FindChild ("Desc").FindChild ("Text" + j).GetComponent<Text> ().text = text2;
				} else if (j == 0) {
					group.transform.FindChild ("Desc").gameObject.SetActive (false);
				} else if (j > 0) {
					group.transform.FindChild ("Desc").FindChild ("Text" + j).gameObject.SetActive (false);
				}
			}
		}
	}

	private void Update () {
		if (!anim.enabled) {
			return;
		}

		// Skipping works only after half a second of the current screen has passed. It sets the
		// timer just above zero, so the timer runs out in this same frame's countdown.
		if (GameManager.IsNextPressed () || GameManager.IsStartPressed () ||
		    Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return)) {
			if (next_screen_timer < screen_duration - 0.5f) {
				next_screen_timer = 0.001f;
			}
		}
		
		if (next_screen_timer > 0) {
			// Time runs at half speed once current_index reaches 12, so the last screens stay up
			// twice as long: a 3 second screen lasts 6 seconds.
			next_screen_timer -= Time.deltaTime * (current_index >= nb_screens - 2 ? 0.5f : 1f);
			if (next_screen_timer <= 0) {
				// After the last page the Playing flag is dropped, and when fade_at_end is off the
				// Stay flag is set as well. Otherwise the timer restarts for the next screen.
				if (current_index >= nb_screens) {
					anim.SetBool ("Playing", false);
					if (!fade_at_end) {
						anim.SetBool ("Stay", true);
					}
				} else {
					next_screen_timer = screen_duration;
				}
				anim.SetTrigger ("Hide");
			}
		}
	}

	private void ClearGroups () {
		text_title.text = string.Empty;
		for (int i = 1; i <= 3; i++) {
			GameObject group = groups [i - 1];
			group.SetActive (false);
		}
	}

	public void Reset () {
		StopAllCoroutines ();
		ClearGroups ();
		text_title.text = string.Empty;
		anim.enabled = true;
		current_index = 0;
		next_screen_timer = screen_duration + 2;
		anim.SetBool ("Playing", true);
		anim.Play ("Start", -1, 0);
		has_ended = false;
		StartCoroutine (LaunchMusic ());
		if (fade_at_start) {
			StartCoroutine (LaunchDisplay ());
		}
	}

	/// <summary>
	/// Raises the group's alpha by the frame time on each frame, a fade-in of about one second,
	/// then pins it at 1.
	/// </summary>
	private IEnumerator LaunchDisplay () {
		while (cg.alpha < 1) {
			yield return new WaitForEndOfFrame ();
			cg.alpha += Time.deltaTime;
		}
		cg.alpha = 1;
	}


	private IEnumerator LaunchMusic () {
		// Returns at once if the music is already playing or partly faded in, so repeated calls
		// from Reset and Activate do not restart it.
		if (audio_source.isPlaying || audio_source.volume > 0) {
			yield break;
		}
		audio_source.Play ();
		while (audio_source.volume < 1) {
			yield return new WaitForEndOfFrame ();
			audio_source.volume += Time.deltaTime;
		}
		audio_source.volume = 1;
	}

	/// <summary>
	/// Fades the volume out over about one second before stopping the clip.
	/// </summary>
	private IEnumerator StopMusic () {
		while (audio_source.volume > 0) {
			yield return new WaitForEndOfFrame ();
			audio_source.volume -= Time.deltaTime;
		}
		audio_source.Stop ();
		audio_source.volume = 0;
	}

	public void Stop () {
		// Disabling the Animator makes Update return early, which freezes the screen timer.
		StopAllCoroutines ();
		anim.enabled = false;
		StartCoroutine (StopMusic ());
	}

	protected void End () {
		has_ended = true;
	}

	protected void Activate () {
		StartCoroutine (LaunchMusic ());
	}
}
