/*
 * Boss helicopter that rises into place, then repeatedly picks one of several ground detectors,
 * flies over it, charges and fires on the characters standing in it, and rests before choosing
 * again. FixedUpdate handles the rise, horizontal flight, tilting and the final climb away, while
 * Update runs the choose, shoot and rest cycle. Both read the shared target, checking and waiting
 * flags. Update does nothing until FixedUpdate finishes the spawn climb and sets activated.
 * Nothing in this class calls Shoot or Activate.
 */
using UnityEngine;

public class Helicopter : MonoBehaviour {

	public GameObject first_point;
	public float speed;
	public float damage;
	public float shoot_time;
	public float shoot_duration;
	public HelicopterDetector[] shoot_points;
	public float rotation_speed;
	/// <summary>
	/// Height above first_point at which the spawn climb stops and the helicopter settles.
	/// </summary>
	public float decal_y = 1.6f;
	public Vector2 shoot_ejection = Vector2.zero;
	public GameObject fx_left;
	public GameObject fx_right;
	public GameObject shot_impact;
	public FadingClip loop_clip;
	public bool random_selection;

	bool activated;
	bool ended;
	/// <summary>
	/// True while choosing a target; false during the shot (shooting true) and the rest after it
	/// (shooting false).
	/// </summary>
	bool checking = true;
	/// <summary>
	/// Counts down shoot_duration while shooting, then shoot_time during the rest.
	/// </summary>
	float shoot_time_left;
	bool shooting;
	HelicopterDetector target;
	Vector3 target_rotation = Vector3.zero;
	/// <summary>
	/// Set when no detector holds an eligible player; movement is then slow (force x1, speed capped
	/// at 2) and the body levels out.
	/// </summary>
	bool waiting;
	/// <summary>
	/// Random mode only: set once a new target has been drawn, so firing starts on the next
	/// checking frame.
	/// </summary>
	bool target_locked;

	Animator animator;
	AudioManager audio_manager;
	Rigidbody2D body;
	CameraShake camera_shake;

	void Start () {
		animator = GetComponent<Animator>();
		audio_manager = GetComponent<AudioManager>();
		body = GetComponent<Rigidbody2D>();
		shoot_time_left = shoot_time;
	}

	void Update () {
		if (!activated || ended) return;

		if (GameManager.scene_transition) {
			if (loop_clip != null)
				loop_clip.FadeOut();
		}

		float delta = GameManager.delta;

		if (checking) {
			if (random_selection) {
				if (!target_locked) {
					// A draw equal to the current target is ignored and retried next frame, so the
					// same detector is never picked twice in a row.
					HelicopterDetector t = shoot_points[Random.Range(0, shoot_points.Length)];
					if (target != t) {
						target = t;
						target_locked = true;
					}
				}
				else {
					target_locked = false;
					checking = false;
					shoot_time_left = shoot_duration;
					shooting = true;
					animator.Play("LaunchShoot");
					audio_manager.PlaySound(Soundbank.charge_sound, Soundbank.Category.CHARACTER);
				}
			}
			else {
				// Keeps the detector with the most eligible players. The strict comparison lets
				// the earliest in the array win ties, and with nobody present target keeps its
				// previous value.
				int nb_players_max = 0;
				foreach (HelicopterDetector p in shoot_points) {
					int nb_players = p.GetNbPlayers();
					if (nb_players > nb_players_max) {
						nb_players_max = nb_players;
						target = p;
					}
				}

				if (target != null) {
					float dist_x = Mathf.Abs(target.transform.position.x-transform.position.x);
					
					// Fires only once roughly above the target (within 0.2 units), which is the
					// same stop zone FixedUpdate uses.
					if (dist_x < 0.2f) {
						if (nb_players_max > 0) {
							checking = false;
							shoot_time_left = shoot_duration;
							shooting = true;
							animator.Play("LaunchShoot");
							audio_manager.PlaySound(Soundbank.charge_sound, Soundbank.Category.CHARACTER);
						}
						else {
							waiting = true;
							// With no players the helicopter patrols, swapping its target between
							// the first and last detectors each time it reaches one.
							if (target == shoot_points[0])
								target = shoot_points[shoot_points.Length-1];
							else if (target == shoot_points[shoot_points.Length-1])
								target = shoot_points[0];
						}
					}
					else {
						waiting = (nb_players_max == 0);
					}
				}
			}			
		}
		else {
			// Two phases share this timer. When the shot ends, the rest of shoot_time begins and
			// the muzzle effects are hidden. When the rest ends, target selection resumes.
			shoot_time_left -= delta;
			if (shoot_time_left <= 0) {
				if (shooting) {
					shoot_time_left = shoot_time;
					shooting = false;
					fx_left.SetActive(false);
					fx_right.SetActive(false);
				}
				else {
					checking = true;
				}
				animator.Play("Idle");
			}
		}
	}

	void FixedUpdate() {
		float delta = Time.fixedDeltaTime;

		// Déplacement vers le début
		if (!activated) {
			// On monte vers la position Y (pos of owner + offset)
			body.velocity = new Vector2(0, 5);

			// Si atteint, on quitte le mode spawn
			if (transform.position.y >= first_point.transform.position.y + decal_y) {
				body.velocity = Vector2.zero;
				transform.position = new Vector2(
					first_point.transform.position.x,
					first_point.transform.position.y + decal_y
				);
				activated = true;
			}
			return;
		}
		// Déplacement vers la fin
		else if (ended) {
			ResetRotation(delta);

			// On monte
			body.velocity = new Vector2(0, 5);

			// On destroy une fois la position atteinte
			if (transform.position.y > 20) {
				Destroy(gameObject);
			}
			return;
		}

		// Déplacement horizontal
		// Avance vers la where_to
		if (target != null) {

			Vector2 pos = transform.position;
			float dir_x = Mathf.Sign(target.transform.position.x-pos.x);
			float dist_x = Mathf.Abs(target.transform.position.x-pos.x);

			// Force scales by state: x1 while waiting and x5 between shots. While choosing it is
			// x3 if the body is outside the span from the first to the last detector and heading
			// back into it, otherwise x1.
			if (dist_x > 0.2f) {
				if (waiting)
					body.AddForce(new Vector2(dir_x * speed, 0));
				// Nothing to check
				else if (!checking) {
					body.AddForce(new Vector2(dir_x * speed * 5, 0));
				}
				else {
					// Extra accelleration
					if (dir_x == 1 && pos.x < this.shoot_points[0].transform.position.x)
						body.AddForce(new Vector2(dir_x * speed * 3, 0));
					else if (dir_x == -1 && pos.x > this.shoot_points[this.shoot_points.Length-1].transform.position.x)
						body.AddForce(new Vector2(dir_x * speed * 3, 0));
					// Normal speed
					else
						body.AddForce(new Vector2(dir_x * speed, 0));
				}		
			}
			else {
				// Stop 
				if (Mathf.Abs(body.velocity.x) > 2)
					body.velocity = new Vector2(body.velocity.x - body.velocity.x*6*delta, 0);
			}

			// Max speed
			if (body.velocity.x > (waiting ? 2 : 10))
				body.velocity = new Vector2(waiting ? 2 : 10, 0);
			else if (body.velocity.x < (waiting ? -2 : -10))
				body.velocity = new Vector2(waiting ? -2 : -10, 0);

			if (waiting) {
				ResetRotation(delta);
			}
			else if (checking) {
				// Rotate forward
				if (dir_x == 1 && target_rotation.z > -30) {
					target_rotation.z -= dir_x * rotation_speed * delta;
					if (target_rotation.z < -30)
						target_rotation.z = -30;
				}
				// Rotate backward
				else if (dir_x == -1 && target_rotation.z < 30) {
					target_rotation.z -= dir_x * rotation_speed * delta;
					if (target_rotation.z > 30)
						target_rotation.z = 30;
				}
				transform.rotation = Quaternion.Euler(target_rotation);
			}
		}
		else {
			// Without a target it holds still and levels out.
			body.velocity = Vector2.zero;
			ResetRotation(delta);
			return;
		}

		// Retour à 0 durant shoot et activation
		if (!waiting && !checking) {
			ResetRotation(delta);
		}

	}

	/// <summary>
	/// Brings the z tilt back to zero three times faster than it builds. For example,
	/// rotation_speed 50 at delta 0.02 removes 3 degrees per step. Angles outside ±30 are left
	/// unchanged.
	/// </summary>
	void ResetRotation(float delta) {
		if (target_rotation.z != 0) {
			if (target_rotation.z > 0 && target_rotation.z <= 30) {
				target_rotation.z -= rotation_speed * delta * 3;
				if (target_rotation.z < 0)
					target_rotation.z = 0;
			}
			else if (target_rotation.z < 0 && target_rotation.z >= -30) {
				target_rotation.z += rotation_speed * delta * 3;
				if (target_rotation.z > 0)
					target_rotation.z = 0;
			}
			transform.rotation = Quaternion.Euler(target_rotation);
		}
	}

	void Shoot() {
		// Only fires during the shooting phase, when target has been set.
		if (!shooting) return;

		// Create shot impact
		BoxCollider2D collider = target.GetComponent<BoxCollider2D>();
		Vector2 t_pos = collider.transform.position;
		Vector2 t_off = collider.offset;
		Vector2 t_size = collider.size;

		// One impact lands in the left half of the target's box and one in the right half, each at
		// a random height inside it. The collider offset is added unscaled.
		Vector2 rand_pos = new Vector2(
			t_pos.x + t_off.x + Random.Range(-t_size.x*0.5f, 0),
			t_pos.y + t_off.y + Random.Range(-t_size.y*0.5f, t_size.y*0.5f)
		);

		GameObject shot_float = Instantiate(
			shot_impact,
			rand_pos,
			Quaternion.Euler(Vector2.zero)
		) as GameObject;

		rand_pos = new Vector2(
			t_pos.x + t_off.x + Random.Range(0, t_size.x*0.5f),
			t_pos.y + t_off.y + Random.Range(-t_size.y*0.5f, t_size.y*0.5f)
		);

		GameObject shot_float2 = Instantiate(
			shot_impact,
			rand_pos,
			Quaternion.Euler(Vector2.zero)
		) as GameObject;

		// Sound effects
		audio_manager.PlaySound(Soundbank.shot_sound, Soundbank.Category.CHARACTER);

		// Shot fx
		if (!fx_left.activeSelf) {
			fx_left.SetActive(true);
			fx_right.SetActive(true);
		}

		// Check sprite breaking
		target.CheckSprite();

		// Detection
		foreach (Character c in target.characters) {
				if (c.IsPlayer()) {
					Player pc = (Player)c;
					if (pc != null && pc.is_bot) {
						if (target.transform.position.x < Camera.main.transform.position.x - 2) {
							pc.Dash(new Vector2(pc.dash_speed.x, 0));
							pc.LaunchJump();
						}
						else if (target.transform.position.x > Camera.main.transform.position.x + 2) {
							pc.Dash(new Vector2(-pc.dash_speed.x, 0));
							pc.LaunchJump();
						}
						else {
							pc.Dash(new Vector2(pc.dir_x, 0));
							pc.LaunchJump();
						}
					}
				}
				// Ony if not dashing/dying, and can take damage
				if (c.grounded && !c.IsDashing() && !c.jump) {
					if ((c.CanTakeDamage() && !c.punched) || !c.IsPlayer()) {
						if (c.IsPlayer())
							GameAchievements.player_hited_by_chopper = true;

						if (!c.punched)
							c.HurtForce(new Vector2(-c.dir_x*shoot_ejection.x, shoot_ejection.y));
						c.ChangeShadowType(false);
						c.Damage(damage);
					}
				}
		}

		Shake();
	}

	void Shake() {
		// The CameraShake on the main camera is looked up once and cached.
		if (camera_shake == null) {
			camera_shake = Camera.main.GetComponent<CameraShake>();
		}
		camera_shake.Shake(CameraShake.ShakeType.HELICOPTER_SHOOT);
	}

	void Activate() {
		// Reset animation
		ended = true;
		shooting = false;
		animator.Play("Idle");
		fx_left.SetActive(false);
		fx_right.SetActive(false);

		loop_clip.FadeOut();

		// Achievement
		if (GameManager.current_scene == "Level 8-2") {
			Toolbox.CheckAchievement(GameAchievements.AchievementType.THE_ONE);
		}
	}
}
