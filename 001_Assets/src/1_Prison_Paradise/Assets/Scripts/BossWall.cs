/*
 * Drives a boss wall that advances horizontally in direction dir, spawns enemies in front of
 * itself, and loses life when airborne characters or weapons hit it. Update runs a velocity state
 * machine in priority order: decaying knockback (reverse_speed), then a stop pause, then a ramp
 * back up to speed, then the post-death exit (end_speed), and otherwise normal advance. A
 * countdown starts the CheckSpawn coroutine, which picks a random living player and drops a
 * GhostSpawn holding a matching enemy. An optional partner wall (other_wall) shares life,
 * knockback and stop state when affect_other_wall is set, and LateUpdate raises the music pitch as
 * combined life falls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BossWall : MonoBehaviour {

	public float life;
	public float life_add_per_player;
	public int dir;
	public float speed;
	public float speed_coeff;
	public float end_speed_coeff;
	public float damage;
	public float damage_taken_by_fall;
	public float reverse_force_by_fall;
	public float damage_taken_by_ejection;
	public float reverse_force_by_ejection;
	public Vector2 ejection_force = Vector2.zero;
	public float stop_time;
	public float wait_before_spawn;
	public float wait_between_spawn;
	public bool spawn_random_x;
	public bool spawn_random_y;
	public bool npc_damage = true;
	public bool weapon_damage = true;
	public float start_spawn_timer = 1.0f;
	public int nb_spawns = 1;
	public Vector2 spawn_y_range = Vector2.zero;
	public float spawn_decal_from_wall = 1.0f;
	public float spawn_x_decal = 0.5f;
	public GameObject sergei_spawn;
	public GameObject ivan_spawn;
	public GameObject natasha_spawn;
	public GameObject boris_spawn;
	public GameObject sergei_prefab;
	public GameObject ivan_prefab;
	public GameObject natasha_prefab;
	public GameObject boris_prefab;
	public float spawn_delay_player_1;
	public float spawn_delay_player_2;
	public float spawn_delay_player_3;
	public float spawn_delay_player_4;
	public bool manage_pitch_music;
	public float pitch_coeff = 1.0f;
	public float end_pitch_speed = 1.0f;
	AnimatedSprite[] animated_sprites;
	public float animation_speed_coeff;
	public BossWall other_wall;
	public bool affect_other_wall;
	public CameraCheckpoint camera_checkpoint;
	public GameObject end_checkpoint;

	/// <summary>
	/// Remaining life, built from two additions that both land before the first Update: each
	/// OnEnable adds life_add_per_player per extra player, and Start adds life; e.g. life 10, bonus
	/// 3, three players gives 3*2 + 10 = 16.
	/// </summary>
	float current_life;
	float current_speed;
	/// <summary>
	/// Knockback speed pushing the wall opposite to dir; while above zero it overrides every other
	/// movement branch in Update.
	/// </summary>
	float reverse_speed;
	float stop_timer;
	/// <summary>
	/// Zero while alive; TakeDamage sets it on death, which switches Update to the exit branch and
	/// stops the spawn countdown.
	/// </summary>
	float end_speed;
	float spawn_timer;

	Rigidbody2D body;
	AudioManager audio_manager;
	AudioSource audio_source;
	public AudioSource walk_source;
	BloodEmitter blood_emitter;

	void Awake() {
		body = GetComponent <Rigidbody2D> ();
		audio_manager = GetComponent <AudioManager> ();
	}

	void Start () {
		current_life += life;
		current_speed = speed;
		animated_sprites = GetComponentsInChildren <AnimatedSprite> ();
		spawn_timer = start_spawn_timer;
	}

	void Update () {
		// Debug key deals one ejection hit per whole unit up to life, e.g. 10 calls for life 10.
		if (Toolbox.debug) if (Input.GetKeyDown (KeyCode.F9)) for (int i = 0; i < life; i ++) TakeDamage (true);
		if (audio_source == null) audio_source = GameManager.GetMusicSource ();
		if (GameManager.scene_transition) return;
		float delta = GameManager.delta;
		// A dead wall keeps moving on end_speed until it is past x = 15 or x = -15; only then does
		// it open the end checkpoint (if no living partner remains), kill every enemy and destroy
		// itself.
		if (current_life <= 0) {
			if (transform.position.x < -15f || transform.position.x > 15f) {
				if (other_wall == null || other_wall.current_life <= 0) {
					end_checkpoint.SetActive (true);
				}
				List <Enemy> enemies = GameManager.GetEnemies ();
				foreach (Enemy enemy_script in enemies) enemy_script.Kill (enemy_script.life);
				Destroy (gameObject);
			}
		}
		if (reverse_speed > 0) {
			// Decays by a fraction delta of itself per frame, e.g. 20 at delta 0.02 becomes 19.6;
			// once at or below 1 it snaps to zero and starts the stop pause.
			reverse_speed -= reverse_speed * delta;
			if (reverse_speed <= 1) {
				reverse_speed = 0;
				stop_timer = stop_time;
			}
			body.velocity = new Vector2 (reverse_speed * - dir, 0);
		} else if (stop_timer > 0) {
			stop_timer -= delta;
			if (stop_timer <= 0) {
				stop_timer = 0;
				// Zeroing current_speed after the pause makes the next branch ramp up from rest.
				current_speed = 0;
			}
			body.velocity = Vector2.zero;
		} else if (current_speed < speed) {
			// Ramp takes about one second, since speed*delta is added per frame; this branch does
			// not write velocity, so the body keeps its previous velocity (zero after a stop)
			// until the ramp ends.
			current_speed += speed * delta;
			if (current_speed >= speed) {
				current_speed = speed;
			}
		} else if (end_speed > 0) {
			body.velocity = new Vector2 (end_speed * - dir, 0);
		} else {
			float current_speed_dir = current_speed * dir;
			// A wall without a living partner advances at speed scaled by speed_coeff.
			if (other_wall == null || other_wall.current_life <= 0) current_speed_dir *= speed_coeff;
			body.velocity = new Vector2 (current_speed_dir, 0);
		}
		if (end_speed == 0) {
			spawn_timer -= delta;
			// CheckSpawn resets spawn_timer as soon as it starts, so one coroutine is started per
			// expiry.
			if (spawn_timer <= 0) StartCoroutine (CheckSpawn (nb_spawns));
		}
	}

	void LateUpdate () {
		float delta = GameManager.delta;
		if (manage_pitch_music) {
			if (current_life > 0) {
				if (other_wall != null && other_wall.current_life > 0) {
					// Pitch grows with the fraction of combined life lost; e.g. life 10, this wall
					// 6, partner 4: (20 - 10) / 20 = 0.5, so pitch = 1 + 0.5 * pitch_coeff.
					audio_source.pitch = 1 + ((2 * life - current_life - other_wall.current_life) / (2 * life)) * pitch_coeff;
				} else audio_source.pitch = 1 + ((life - current_life) / life) * pitch_coeff;
				if (GameManager.berserk_playing) {
					audio_source.pitch *= Global.max_pitch;
				} else if (GameManager.fatality_playing) audio_source.pitch *= Global.min_pitch;
			} else if (other_wall == null || other_wall.current_life <= 0) {
				if (audio_source.pitch < 1) {
					audio_source.pitch += delta * end_pitch_speed;
					if (audio_source.pitch > 1) {
						audio_source.pitch = 1;
					}
				} else if (audio_source.pitch > 1) {
					audio_source.pitch -= delta * end_pitch_speed;
					if (audio_source.pitch < 1) {
						audio_source.pitch = 1;
					}
				}
				if (walk_source != null && walk_source.volume > 0)  {
					walk_source.volume -= delta * 0.5f;
					if (walk_source.volume < 0) walk_source.volume = 0;
				}
			}
		}
	}

	/// <summary>
	/// The parameter shadows the field, so the count is fixed when the coroutine starts;
	/// spawn_timer is reset first from the player count, with four or more players using the fourth
	/// delay.
	/// </summary>
	IEnumerator CheckSpawn (int nb_spawns = 0) {
		int nb_players = GameManager.GetNbPlayers ();
		if (nb_players == 1) {
			spawn_timer = spawn_delay_player_1;
		} else if (nb_players == 2) {
			spawn_timer = spawn_delay_player_2;
		} else if (nb_players == 3) {
			spawn_timer = spawn_delay_player_3;
		} else spawn_timer = spawn_delay_player_4;
		yield return new WaitForSeconds (wait_before_spawn);
		// After the wait, spawning is abandoned if this wall died or the two walls are closer than
		// twice spawn_x_decal.
		if (current_life <= 0) yield break;
		if (other_wall != null) {
			if (Mathf.Abs (transform.position.x - other_wall.transform.position.x) < spawn_x_decal * 2) yield break;
		}
		for (int i = 0; i < nb_spawns; i ++) {
			GameObject spawn = null;
			GameObject new_char = null;
			// Living players are fetched on every iteration, so deaths during the waits are seen,
			// and an empty list ends spawning.
			List <Player> players = GameManager.GetAlivePlayers ();
			if (players.Count == 0) yield break;
			Player random_player = players [Random.Range (0, players.Count)];
			switch (random_player.char_name) {
			case Character.Name.SERGEI:
				spawn = sergei_spawn;
				new_char = sergei_prefab;
				break;
			case Character.Name.IVAN:
				spawn = ivan_spawn;
				new_char = ivan_prefab;
				break;
			case Character.Name.NATASHA:
				spawn = natasha_spawn;
				new_char = natasha_prefab;
				break;
			case Character.Name.BORIS:
				spawn = boris_spawn;
				new_char = boris_prefab;
				break;
			}
			float spawn_x = 0;
			float spawn_y = spawn_random_y ? Random.Range (spawn_y_range.x, spawn_y_range.y) : spawn_y_range.x;
			// Random x lies between this wall and its living partner, kept spawn_decal_from_wall
			// away from each, or between the wall and x = 10 or -10 when alone.
			if (spawn_random_x) {
				if (other_wall != null && other_wall.current_life > 0) {
					if (dir == 1) {
						spawn_x = Random.Range (transform.position.x + spawn_decal_from_wall, other_wall.transform.position.x - spawn_decal_from_wall);
					} else spawn_x = Random.Range (other_wall.transform.position.x + spawn_decal_from_wall, transform.position.x - spawn_decal_from_wall);
				} else if (dir == 1) {
					spawn_x = Random.Range (transform.position.x + spawn_decal_from_wall, 10f);
				} else spawn_x = Random.Range (- 10f, transform.position.x - spawn_decal_from_wall);
				new_char = Instantiate (new_char, new Vector2 (spawn_x, spawn_y), Quaternion.Euler (Vector3.zero)) as GameObject;
			} else {
				// Fixed x is the midpoint between the walls, or 10 or -10 when alone, then offset
				// by +spawn_x_decal if wait_before_spawn is zero and -spawn_x_decal otherwise.
				if (other_wall != null && other_wall.current_life > 0) {
					spawn_x = (transform.position.x + other_wall.transform.position.x) / 2;
				} else spawn_x = dir == 1 ? 10 : - 10;
				new_char = Instantiate (new_char, new Vector2 (spawn_x + (wait_before_spawn == 0 ? spawn_x_decal : - spawn_x_decal), spawn_y), Quaternion.Euler (Vector3.zero)) as GameObject;
			}
			// The enemy is activated just long enough to initialise, face the chosen player, arm
			// its weapon and lose vomiting, then deactivated and handed to a GhostSpawn at its
			// position as enemy_prefab.
			new_char.SetActive (true);
			Enemy enemy_script = new_char.GetComponentInChildren <Enemy> ();
			enemy_script.Init (enemy_script.difficulty, enemy_script.life, 1);
			if (enemy_script.transform.position.x > random_player.transform.position.x) enemy_script.DoFlip ();
			if (enemy_script.weapon_object != null) enemy_script.SpawnWeapon (enemy_script.weapon_object);
			enemy_script.can_vomit = false;
			new_char.SetActive (false);
			spawn = Instantiate (spawn, new_char.transform.position, Quaternion.Euler (Vector3.zero)) as GameObject;
			GhostSpawn gs = spawn.GetComponent <GhostSpawn> ();
			gs.enemy_prefab = new_char;
			spawn.SetActive (true);
			yield return new WaitForSeconds (wait_between_spawn);
			if (current_life <= 0) yield break;
		}
	}

	void TakeDamage (bool ejected) {
		if (current_life <= 0) return;
		// ejected selects ejection damage and knockback; otherwise the fall values are used.
		float damage = ejected ? damage_taken_by_ejection : damage_taken_by_fall;
		current_life -= damage;
		// On death, life is clamped, knockback is cancelled and end_speed = speed *
		// end_speed_coeff. A living partner is either killed with the same exit speed and given
		// pitch control (affect_other_wall) or inherits this wall's spawn count. Then the camera
		// checkpoint is removed and all enemies are killed.
		if (current_life <= 0) {
			current_life = 0;
			reverse_speed = 0;
			end_speed = speed * end_speed_coeff;
			if (other_wall != null && other_wall.current_life > 0) {
				if (affect_other_wall) {
					other_wall.current_life = 0;
					other_wall.reverse_speed = 0;
					other_wall.end_speed = end_speed;
					other_wall.manage_pitch_music = true;
				} else other_wall.nb_spawns += nb_spawns;
			}
			if (camera_checkpoint != null) Destroy (camera_checkpoint.gameObject);
			List <Enemy> enemies = GameManager.GetEnemies ();
			foreach (Enemy enemy_script in enemies) enemy_script.Kill (enemy_script.life);
			audio_manager.PlaySound (Soundbank.break_sound, Soundbank.Category.CHARACTER, Character.Name.NONE);
			GameManager.camera_shake.Shake (CameraShake.ShakeType.BOSS_WALL_DESTROY);
		} else {
			// On survival, knockback starts and animations speed up; a linked partner copies this
			// wall's life, knockback and animation change so both stay in step.
			reverse_speed = ejected ? reverse_force_by_ejection : reverse_force_by_fall;
			ChangeAnimations (damage);
			if (affect_other_wall) {
				other_wall.current_life = current_life;
				other_wall.reverse_speed = reverse_speed;
				other_wall.ChangeAnimations (damage);
			}
			audio_manager.PlaySound (Soundbank.hit_sound, Soundbank.Category.CHARACTER, Character.Name.NONE);
			GameManager.camera_shake.Shake (CameraShake.ShakeType.BOSS_WALL_HURT);
		}
	}

	/// <summary>
	/// Shortens each child sprite's animation_time by animation_speed_coeff * damage, only when the
	/// result stays positive; e.g. 0.2 with coeff 0.05 and damage 2 becomes 0.1, while 0.1 would
	/// stay unchanged.
	/// </summary>
	void ChangeAnimations (float damage) {
		foreach (AnimatedSprite animated_sprite in animated_sprites) {
			float animation_time = animation_speed_coeff * damage;
			if (animated_sprite.animation_time > animation_time) {
				animated_sprite.animation_time -= animation_speed_coeff * damage;
			}
		}
	}

	void OnCollisionEnter2D (Collision2D coll) {
		// Components are looked up on the collider's parent, so hits from colliders without a
		// parent are ignored.
		if (current_life <= 0 || coll.collider.transform.parent == null) return;
		Character char_script = coll.collider.transform.parent.GetComponentInChildren <Character> ();
		Weapon weapon_script = coll.collider.transform.parent.GetComponentInChildren <Weapon> ();
		if (char_script != null) {
			// Only airborne characters damage the wall; a grounded one, or any one when npc_damage
			// is off, just stops the wall with fall knockback. Ejected or hard-punched characters
			// count as ejection hits.
			if (npc_damage && !char_script.grounded) {
				TakeDamage (char_script.ejected || char_script.hard_punched);
			} else {
				stop_timer = stop_time;
				reverse_speed = reverse_force_by_fall;
				if (affect_other_wall) {
					other_wall.stop_timer = stop_timer;
					other_wall.reverse_speed = reverse_speed;
				}
			}
			// freeze_hurt is captured before HurtForce; damage applies only to living characters
			// without freeze cooldown, and enemies take their whole life while players take
			// damage.
			bool freeze_hurt = char_script.current_life > 0 && char_script.freeze_cooldown == 0;
			if (char_script.current_life > 0) char_script.HurtForce (ejection_force);
			if (freeze_hurt) char_script.Damage (char_script.IsEnemyTag () ? char_script.life : damage);
			char_script.PlaySound (Soundbank.punch_sound, Soundbank.Category.BOSS_WALL, Character.Name.NONE, false);
		} else if (weapon_script != null && weapon_script.current_life > 0) {
			// An airborne weapon damages the wall and emits blood, sorted by y * -100 + 1; a
			// grounded one only stops the wall. Either way the weapon then takes full damage.
			if (weapon_damage && !weapon_script.grounded) {
				if (blood_emitter == null) blood_emitter = GameObject.Find ("BloodEmitter").GetComponent <BloodEmitter> ();
				Vector2 emit_position = new Vector2 (weapon_script.transform.position.x - dir, weapon_script.transform.position.y);
				blood_emitter.EmitBlood (emit_position, weapon_script.ground_box.transform.position, - dir, BloodEmitter.EmissionType.BOSS_WALL, false, 1, (int) (weapon_script.transform.position.y * - 100 + 1));
				TakeDamage (weapon_script.ejected);
			} else {
				stop_timer = stop_time;
				if (affect_other_wall) {
					other_wall.stop_timer = stop_timer;
				}
			}
			weapon_script.TakeFullDamage ();
		}
	}

	void OnEnable () {
		// Runs on every enable, so re-enabling the wall adds the per-player bonus again.
		current_life += life_add_per_player * (GameManager.GetNbPlayers () - 1);
	}
}
