/*
 * Runs a door animation on AnimatedSprite that stays idle until launch_at_start or a trigger
 * contact launches it with the open sound, once any scene transition is over. When the forward
 * pass ends and its pause has run out, it plays the close sound and reverses. Reaching time zero
 * on the way back reverses again and clears started, so the next contact reopens it. A contact
 * while the door is paused open restarts the pause.
 */
using UnityEngine;
using System.Collections;

// BEWARE : this class inherits from AnimatedSprite
public class AnimatedDoorSprite : AnimatedSprite {
	public bool launch_at_start;
	public AudioClip sound_open;
	public AudioClip sound_close;
	public float time_before_close = 1f;

	private AudioSource audio_source;

	protected override void Awake () {
		base.Awake ();

		started = false;
		audio_source = GetComponent<AudioSource>();
	}

	protected override void Start() {
		base.Start();

		if (launch_at_start) {
			StartCoroutine (DoLaunch ());
		}
	}

    protected override void Update()
    {
        if (GameManager.scene_transition)
            return;

        // Check if current animation
        base.Update();
        if (GameManager.scene_transition)
            return;

        if (current_time >= animation_time && dir == 1) {
			if (current_pause <= 0) {
				audio_source.clip = sound_close;
				audio_source.Play();
				Reverse();         
			}
		}
        else if (current_time == 0f && dir == -1)
        {
            Reverse();
            started = false;
        }
	}

    protected IEnumerator DoLaunch () {
        while (GameManager.scene_transition)
            yield return new WaitForEndOfFrame();

        audio_source.clip = sound_open;
        audio_source.Play();
        Launch ();
	}

	private void OnTriggerEnter2D(Collider2D other) {
		if (!started)
			StartCoroutine(DoLaunch());
		else if (current_pause > 0)
			current_pause = pause_time;
	}
}
