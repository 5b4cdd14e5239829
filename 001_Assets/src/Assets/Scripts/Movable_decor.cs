/*
 * Moves a decor object between path points made of its own start position followed by each child's
 * position, skipping children named Shadow or Reflection. Start builds that list and can begin the
 * first leg at once. Each StartMovement call picks one leg through GetNextCheckpoint, plays a
 * direction sound and switches the sorting layer. Update then interpolates along the leg and, once
 * idle, starts further legs only in the backward direction: first after the automatic wait at the
 * last point, then every move_pause. Activate restarts forward from the first point.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovableDecor : MonoBehaviour {
	public int type		= 1;

	public bool move_at_start;
	public float speed		= 3f;
	public bool manage_flip	= true;
	public float end_deceleration;

	// Pause
	public float move_pause;
	public float move_automatic_time;

	// Layer
	public string layer_when_move	= string.Empty;
	public string layer_when_done	= string.Empty;

	private bool moving;
	private float move_done;
	/// <summary>
	/// Index 0 is the object's own start position; the children follow in hierarchy order. The list
	/// is filled once in Start.
	/// </summary>
	private List<Vector2> destinations	= new List<Vector2>();
	private int current_point;
	private Vector2 last				= Vector2.zero;
	private Vector2 destination			= Vector2.zero;
	/// <summary>
	/// Fraction of the current leg covered per unit of GameManager.delta, set in GetNextCheckpoint.
	/// </summary>
	private float rate;
	/// <summary>
	/// Direction along destinations: 1 means forward and -1 means back.
	/// </summary>
	private int movement				= 1;

	// Pause
	private float current_pause;
	private float current_move_autimatic_pause;

	protected Animator anim;
	private SpriteRenderer sprite_renderer;
	private AudioSource[] audio_sources;
	
	private void Awake() {
		anim = GetComponent<Animator>();
		sprite_renderer		= GetComponent<SpriteRenderer>();
		audio_sources		= GetComponents<AudioSource>();
	}
	
	private void Start() {
		// Destiny list
		destinations.Add(transform.position);

		foreach (Transform child in transform) {
			// Exception if is shadow
			if (child.name == "Shadow" || child.name == "Reflection") {
				continue;
			}

			destinations.Add(child.position);
		}

		if (move_at_start) {
			moving = true;

			if (layer_when_move != string.Empty && sprite_renderer != null) {
				sprite_renderer.sortingLayerName = layer_when_move;
			}

			// current_point is still 0 here, so this first leg heads for the first child.
			GetNextCheckpoint();
		}

		current_pause = move_pause;

		if (anim != null) {
			anim.SetInteger("Type", type);
			anim.SetTrigger("Active");
		}
	}
	
	private void Update() {
		if (moving) {
			move_done += GameManager.delta * rate;
			// Past 95% of the leg, progress is pulled back in proportion to how far past 0.95 it
			// is. For example, with rate 0.5, move_done 0.97 and end_deceleration 10, the net gain
			// is 0.5 - 0.2 = 0.3 per unit of delta.
			if (end_deceleration != 0f && move_done > 0.95f) {
				move_done -= GameManager.delta * (move_done - 0.95f) * end_deceleration;
			}

			if (move_done < 1f) {
				transform.position = Vector2.Lerp(last, destination, move_done);
			}
			else {
				transform.position = destination;
				moving = false;
				move_done = 0f;

				if (layer_when_move != string.Empty && sprite_renderer != null) {
					sprite_renderer.sortingLayerName = layer_when_done;
				}
			}
			
			if (manage_flip) {
				// Flip
				Vector3 scale	= transform.localScale;
				// This overwrites x scale with exactly 1 or -1, so any other x magnitude is lost.
				scale.x = destination.x >= last.x ? 1 : -1;

				if (scale.x != transform.localScale.x) {
					transform.localScale = scale;
				}
			}
		}
		else if (current_move_autimatic_pause > 0f) {
			current_move_autimatic_pause -= GameManager.delta;
			if (current_move_autimatic_pause <= 0f) {
				current_move_autimatic_pause = 0f;
				movement = -1;
				StartMovement();
			}
		}
		// If has to move again...
		else if (move_pause != 0f && movement == -1) {
			current_pause -= GameManager.delta;
			if (current_pause <= 0f) {
				current_pause = move_pause;
				StartMovement();
			}
		}
	}

	/// <summary>
	/// This runs after Update, so the Move flag already reflects an arrival that happened this
	/// frame.
	/// </summary>
	private void LateUpdate() {
		if (anim != null) {
			anim.SetBool("Move", moving);
		}
	}

	// Find the next checkpoint
	private void GetNextCheckpoint() {
		// Each leg starts from the actual position, not from the stored point.
		Vector2 current = transform.position;

		// If I'm going to other part of the way
		if (movement == 1 && current_point < destinations.Count - 1) {
			last			= current;
			destination		= destinations[current_point += 1];
			// Dividing by distance keeps world speed constant. For example, speed 3 over a leg of
			// 6 gives rate 0.5, so the leg takes 2 units of delta.
			rate			= speed / Vector2.Distance(current, destination);

			// Reaching the last point flips the direction and arms the automatic return wait.
			if (current_point == destinations.Count - 1) {
				movement = -1;
				current_move_autimatic_pause = move_automatic_time;
			}
		}
		// If I'm going back
		else if (movement == -1 && current_point > 0) {
			last			= current;
			destination		= destinations[current_point -= 1];
			rate			= speed / Vector2.Distance(current, destination);

			if (current_point == 0) {
				movement = 1;
			}
		}
	}

	// Starts moving to the next checkpoint
	private void StartMovement() {
		GetNextCheckpoint();
		moving = true;

		// Audio source 0 plays for forward legs and source 1 for backward legs; each is played
		// only if it exists.
		if (movement == 1) {
			if (audio_sources.Length > 0) {
				audio_sources[0].Play();
			}
		}
		else if (audio_sources.Length > 1) {
			audio_sources[1].Play();
		}

		if (layer_when_move != string.Empty && sprite_renderer != null) {
			sprite_renderer.sortingLayerName = layer_when_move;
		}
	}
	
	private void OnDrawGizmosSelected() {
		Vector2 last = transform.position;
		
		// This uses the same child filter as Start, so the drawn path matches the real one.
		foreach (Transform child in transform) {
			// Exception if is shadow
			if (child.name == "Shadow" || child.name == "Reflection") {
				continue;
			}

			Gizmos.color = Color.cyan;
			Gizmos.DrawCube(child.position, new Vector3(0.5f, 0.5f, 0f));
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(last, child.position);
				
			last = child.position;
		}
	}

	// When reset, sets the movement back to the start point
	private void Reset() {
		// Restarts toward point 1 from wherever the object is now; the transform is not snapped
		// back to point 0.
		movement				= 1;
		current_point			= 0;
		current_pause			= 0f;
		current_move_autimatic_pause	= 0f;

		StartMovement();
	}
	
	protected void Activate() {
		Reset();
	}
}
