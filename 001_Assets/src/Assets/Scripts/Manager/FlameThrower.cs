/*
 * Runs a flame hazard through a repeating idle, charge and fire cycle once activated, each phase's
 * length picked from a Vector3 by the damage layer (0 uses x, 1 uses y, anything else z). While
 * firing, it casts lines every fire_check_time and sets burning on characters they cross. End
 * zeroes every timer, which halts the cycle, and IsDangerous reports charging or firing.
 */
using UnityEngine;

public class FlameThrower : MonoBehaviour
{
	public float fire_check_time;

	public float fire_duration;
	public float fire_damage;

	public GameObject charge_sprite;
	public GameObject fire_sprite;
	public GameObject end_sprite;

	public GameObject fire_particle_to_affect;
	public Light flame_light;

	public Vector3 idle_delays = Vector3.zero;
	public Vector3 charge_delays = Vector3.zero;
	public Vector3 fire_delays = Vector3.zero;

	public Vector2 flame_range = Vector2.zero;

	private int damaged;

	private float idle_timer;
	private float charge_timer;
	private float fire_timer;
	private float fire_check_timer;

	private AnimatedSprite animated_end_sprite;

	private bool activated;

	private AudioManager audio_manager;

	/// <summary>
	/// The buffer caps each linecast at ten hits; any further hits are dropped.
	/// </summary>
	private RaycastHit2D[] weapon_hits = new RaycastHit2D[10];

	private void Awake ()
	{
		audio_manager = GetComponent<AudioManager> ();
		animated_end_sprite = end_sprite.GetComponent<AnimatedSprite> ();
	}

	private void Start ()
	{
		idle_timer = 0;
		charge_timer = 0;
		fire_timer = 0;
	}

	private void Update ()
	{
		if (!activated) {
			return;
		}

		float delta_t = GameManager.delta;
	
		// The branches are exclusive and checked fire first, so only one timer runs per frame, and
		// each phase starts the next once its timer drops below zero; with layer 1, an ended
		// charge sets fire_timer to fire_delays.y.
		if (fire_timer > 0) {
			fire_check_timer -= delta_t;
			if (fire_check_timer <= 0) {
				fire_check_timer = fire_check_time;
				ThrowRaycast (transform.position.y + flame_range.y / 2);
				// The middle line is cast only when a ground hitbox is shorter than the flame
				// height, since such a box could otherwise slip between the top and bottom lines.
				if (Global.ground_box_collider_size.y < flame_range.y) {
					ThrowRaycast (transform.position.y);
				}
				ThrowRaycast (transform.position.y - flame_range.y / 2);
			}

			fire_timer -= delta_t;
			if (fire_timer < 0) {
				if (damaged == 0) {
					idle_timer = idle_delays.x;
				} else if (damaged == 1) {
					idle_timer = idle_delays.y;
				} else {
					idle_timer = idle_delays.z;
				}
				fire_sprite.SetActive (false);
				flame_light.enabled = false;
				end_sprite.GetComponent<AnimatedSprite> ().Reset ();
				end_sprite.SetActive (true);
			}
		} else if (charge_timer > 0) {
			charge_timer -= delta_t;
			if (charge_timer < 0) {
				if (damaged == 0) {
					fire_timer = fire_delays.x;
				} else if (damaged == 1) {
					fire_timer = fire_delays.y;
				} else {
					fire_timer = fire_delays.z;
				}
				charge_sprite.SetActive (false);
				fire_sprite.SetActive (true);
				fire_check_timer = fire_check_time;
				flame_light.enabled = true;
				if (audio_manager != null) {
					audio_manager.PlaySound (Soundbank.throw_sound, Soundbank.Category.CHARACTER, Character.Name.NONE);
				}
			}
		} else if (idle_timer > 0) {
			idle_timer -= delta_t;
			if (idle_timer < 0) {
				if (damaged == 0) {
					charge_timer = charge_delays.x;
				} else if (damaged == 1) {
					charge_timer = charge_delays.y;
				} else {
					charge_timer = charge_delays.z;
				}
				charge_sprite.SetActive (true);
				if (audio_manager != null) {
					audio_manager.PlaySound (Soundbank.charge_sound, Soundbank.Category.CHARACTER, Character.Name.NONE);
				}
			}
		}

		if (end_sprite.gameObject.activeSelf && animated_end_sprite.ended) {
			end_sprite.SetActive (false);
		}
	}

	protected void ThrowRaycast (float pos_y)
	{
		Vector2 point1 = transform.position;
		// Lines run leftward by flame_range.x from the thrower to the given height, hitting only
		// the GroundHitbox layer.
		int n_hits = Physics2D.LinecastNonAlloc (point1, new Vector2 (point1.x - flame_range.x, pos_y), weapon_hits, 1 << LayerMask.NameToLayer ("GroundHitbox"));

		if (n_hits > 0) {
			for (int i = 0; i < n_hits; i++) {
				RaycastHit2D hit2d = weapon_hits [i];
				if (hit2d.collider.transform.parent == null) {
					continue;
				}

				Character char_script = hit2d.collider.transform.parent.GetComponentInChildren<Character> ();
				if (char_script == null) {
					continue;
				}

				if (char_script != null && char_script.GetLife () > 0) {

					char_script.DamageFire (new Vector2 (fire_duration, fire_damage));

					if (char_script.GetLife () > 0) {					
						// A fire particle is added only to targets still alive and not already
						// playing a looping emitter, so effects do not stack.
						if (char_script.particle_emitter_loop == null || !char_script.particle_emitter_loop.isPlaying) {
							GameObject particle = Instantiate (fire_particle_to_affect) as GameObject;
							char_script.AffectParticleSystem (particle);
						}
					}
				}
			}
		}
	}

	public void SetDamageLayer(int damage_layer)
	{
		damaged = damage_layer;
	}

	public void End ()
	{
		fire_timer = 0;
		charge_timer = 0;
		idle_timer = 0;
		fire_check_timer = 0;
		if (fire_sprite.activeSelf) {
			fire_sprite.SetActive (false);	
			end_sprite.GetComponent<AnimatedSprite> ().Reset ();
			end_sprite.SetActive (true);
		} else {
			charge_sprite.SetActive (false);	
		}
	}

	/// <summary>
	/// Charging always starts with charge_delays.x, whatever the damage layer.
	/// </summary>
	void Activate ()
	{
		activated = true;

		charge_sprite.SetActive (true);
		charge_timer = charge_delays.x;
		if (audio_manager != null) {
			audio_manager.PlaySound (Soundbank.charge_sound, Soundbank.Category.CHARACTER, Character.Name.NONE);
		}
	}

	void Deactivate ()
	{
		activated = false;
	}

	public bool IsDangerous()
	{
		return charge_timer > 0 || fire_timer > 0;
	}
}
