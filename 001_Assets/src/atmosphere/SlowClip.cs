/*
 * Ramps an AudioSource's pitch between 0 and 1 at speed units per second, starting downward
 * because dir begins at -1. Each Activate reverses the direction, or restarts a finished ramp the
 * other way.
 */
using UnityEngine;

public class SlowClip : MonoBehaviour 
{
	private AudioSource source;				
	public bool activated = true;			
	public float speed = 1.0f;				
	private int dir = -1;					
	private float start_volume = 1.0f;		
	private bool ended = false;				

	void Awake()
	{
		source = GetComponent<AudioSource> ();
		start_volume = source.volume;
	}

	void Update () 
	{
		if (GameManager.scene_transition)
			return;
		
		// Runs before the pause and active checks, so the volume is restored every frame outside
		// transitions.
		source.volume = start_volume;

		if (!activated || GameManager.IsPaused ())
			return;

		float pitch = source.pitch + GameManager.delta * speed * dir;

		// Reaching either bound ends the ramp and marks it ended, so the next Activate can send it
		// back the other way.
		if (pitch <= 0.0f) 
		{
			source.pitch = 0.0f;
			ended = true;
			activated = false;
		}
		else if(pitch >= 1.0f)
		{
			source.pitch = 1.0f;
			ended = true;
			activated = false;
		}
		else
			source.pitch = pitch;
	}

	void Activate()
	{
		if (!activated) {
			activated = true;
			if (ended) {
				// For example, after the pitch slows to 0, dir becomes +1 and the pitch climbs
				// back to 1.
				dir *= -1;
				ended = false;
			}
		} else {
			dir *= -1;
		}
	}

}
