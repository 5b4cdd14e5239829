/*
 * Runs a boss mouth that keeps sliding in from one side of the screen, sucks characters toward
 * itself for a set time, then slides back out. Update steps through a fixed order of states: pause
 * timer, appear, suction timer, disappear. OnBecameInvisible closes the loop by restarting the
 * pause or, at zero life, killing all enemies. Each appearance flips the side and spawns NPC
 * copies of living players' characters on the far side. The suction speed and friction are static,
 * so any code can read them without a reference to the mouth.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BossMouth : Destructible {

	public float suction_center_distance_stop;
	public float suction_appearance_speed;
	public float suction_disappearance_speed;
	public float suction_time;
	public float suction_pause_time;
	public float characters_max_speed;
	public float characters_ground_friction;
	public float characters_acceleration_speed;
	public float characters_deceleration_speed;
	public Vector2 suction_player_ejection_force = Vector2.zero;
	public float suction_player_damage;
	public float suction_character_freeze_time;
	public float suction_min_ground_distance;
	public int nb_npc_per_player;
	public GameObject npc_sergei_prefab;
	public GameObject npc_ivan_prefab;
	public GameObject npc_natasha_prefab;
	public GameObject npc_boris_prefab;
	public GameObject weapon_prefab;
	public float npc_ejected_damage;
	public float weapon_ejected_damage;

	[HideInInspector]
	public static int suction_dir = 1;
	private bool appear;
	private bool disappear;
	private float suction_timer;
	private float suction_pause_timer;
	[HideInInspector]
	public static float suction_characters_speed;
	public static float suction_characters_ground_friction;
	private Animator anim;
	private PolygonCollider2D coll;

	
	protected override void Awake () {
		base.Awake ();
		anim = GetComponent<Animator> ();
		coll = GetComponent<PolygonCollider2D> ();
	}

	protected override void Start () {
		base.Start ();
		// The shared speed is reset here because static values outlive the scene; friction is
		// copied from this instance's field.
		suction_characters_speed = 0;
		suction_characters_ground_friction = characters_ground_friction;
	}

	protected override void Update () {
		// Jitters x around init_pos while shake is positive, then puts the mouth back on init_pos.
		if (shake > 0) {
			shake -= GameManager.delta;
			Vector2 newPos = init_pos;
			if (shake > 0) {
				newPos.x += Random.Range (-shake_decal, shake_decal);
			}	
			else {
				shake = 0;
			}
			transform.localPosition = (Vector3)newPos;
		}	
		// The shadow follows the reflection sprite whenever that renderer is enabled.
		if (cast_shadow && shadow_maker != null) {
			Sprite s = sprite_renderer.sprite;
			if (reflection_animation != null && reflection_animation.GetComponent<SpriteRenderer> ().enabled) {
				s = reflection_animation.GetComponent<SpriteRenderer> ().sprite;
			}
			shadow_maker.Animate (s, 0f, 1, transform.rotation, Vector3.one);
		}
		float delta = GameManager.delta;
		// suction_pause_timer starts at 0, so the first frame enters this branch and the timer
		// expires at once, launching the first appearance.
		if (suction_pause_timer >= 0) {
			suction_pause_timer -= delta;
			if (suction_pause_timer < 0) {
				// suction_dir starts at 1, so the first appearance uses -1: the mouth is placed at
				// x = 20 with x scale -1 and slides left.
				suction_dir *= -1;
				appear = true;
				transform.position = new Vector2 (-suction_dir * 20, -5.4f);
				transform.localScale = new Vector3 (suction_dir, 1, 1);
				Player[] l_players = GameManager.GetAvailablePlayers ();
				foreach (Player p in l_players) {
					if (p == null || p.GetLife () == 0) {
						continue;
					}
					// Spawns nb_npc_per_player copies for each living player, using the prefab
					// that matches the player's character.
					for (int i = 0; i < nb_npc_per_player; i++) {
						GameObject npc = null;
						switch (p.char_name) {
						case Character.Name.SERGEI:
							npc = npc_sergei_prefab;
							break;
						case Character.Name.IVAN:
							npc = npc_ivan_prefab;
							break;
						case Character.Name.NATASHA:
							npc = npc_natasha_prefab;
							break;
						case Character.Name.BORIS:
							npc = npc_boris_prefab;
							break;
						}
						// NPCs appear at x = 15 * dir, opposite the mouth's start at -20 * dir,
						// one unit higher for each copy.
						GameObject o = Instantiate (npc, new Vector3 (suction_dir * 15, -4 + i, 0), Quaternion.Euler (Vector3.zero)) as GameObject;
						Enemy enemy = o.GetComponentInChildren<Enemy> ();
						enemy.CreateWeapon ();
					}
				}
				
			}
		}
		else if (appear) {
			transform.Translate (new Vector2 (suction_dir * suction_appearance_speed * delta, 0));
			// Stops once the mouth passes the stop distance on its own side and snaps it there;
			// for example, with dir -1 and distance 6 it stops at x = 6. The collider and the
			// Attack trigger come on only at this point.
			if (suction_dir == 1 && transform.position.x > -suction_center_distance_stop || suction_dir == -1 && transform.position.x < suction_center_distance_stop) {
				transform.position = new Vector2 (-suction_dir * suction_center_distance_stop, -5.4f);
				appear = false;
				suction_timer = suction_time;
				coll.enabled = true;
				anim.SetTrigger ("Attack");
			}
		}
		else if (suction_timer > 0) {
			if (suction_characters_speed < characters_max_speed) {
				// Adds delta * acceleration * max each frame, so the speed climbs from zero to the
				// cap in 1 / acceleration seconds; an acceleration of 2 takes 0.5 s.
				suction_characters_speed += delta * characters_acceleration_speed * characters_max_speed;
				if (suction_characters_speed > characters_max_speed) {
					suction_characters_speed = characters_max_speed;
				}
			}
			suction_timer -= delta;
			if (suction_timer < 0) {
				Disappear ();
			}
		}
		else if (disappear) {
			transform.Translate (new Vector2 (-suction_dir * suction_disappearance_speed * delta, 0));
		}
		// Deceleration runs whenever suction is off, so the pull fades over up to 1 / deceleration
		// seconds while the mouth retreats and pauses.
		if (suction_timer <= 0 && suction_characters_speed > 0) {
			suction_characters_speed -= delta * characters_deceleration_speed * characters_max_speed;
			if (suction_characters_speed < 0) {
				suction_characters_speed = 0;
			}
		}
	}

	void Disappear () {
		suction_timer = 0;
		coll.enabled = false;
		anim.SetTrigger ("Disappear");
		disappear = true;
	}

	public override void TakeDamage (float damage, bool with_weapon = false, bool by_ejection = false) {
		// Damage that does not come from an ejection is ignored.
		if (!by_ejection || suction_time <= 0) {
			return;
		}
		// Any accepted hit makes the mouth retreat at once; life is clamped at zero, and the Die
		// trigger plays only on reaching it.
		Disappear ();
		current_life -= damage;
		if (current_life < 0) {
			current_life = 0;
		}
		if (current_life == 0) {
			PlaySound (Soundbank.break_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI, false);
			anim.SetTrigger ("Die");
		}
		else {
			PlaySound (Soundbank.hit_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI, false);
		}
	}

	void OnCollisionEnter2D (Collision2D coll) {
		if (coll.collider.transform.parent == null) {
			return;
		}
		Character c = coll.collider.transform.parent.GetComponentInChildren<Character> ();
		if (c != null && (c.GetLife () > 0 || !c.crushed)) {
			c.LockControls ();
			c.ResetCombo ();
			c.ejected = true;
			c.punched = true;
			c.PlaySound (Soundbank.grind_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false);
			if (c.IsEnemyTag ()) {
				// A pulled-in enemy counts as a hit on the mouth only when it is at least
				// suction_min_ground_distance away from its ground box.
				if (c.punched && Vector2.Distance(c.ground_box.transform.position, c.transform.position) >= suction_min_ground_distance) {
					TakeDamage (npc_ejected_damage, false, true);
				}
				// Enemies are crushed at the mouth's x and take damage equal to their whole life.
				c.Crush (suction_character_freeze_time, new Vector2(transform.position.x, c.transform.position.y));
				c.Damage ((float)c.life);
			}
			else {
				c.punched = true;
				c.ejected = true;
				c.FreezeHorizontal (suction_character_freeze_time);
				c.ForceEjected ();
				// Players are thrown away from the mouth, with the x force signed by suction_dir,
				// and take a fixed amount of damage.
				c.HurtHard (new Vector2 (suction_dir * suction_player_ejection_force.x, suction_player_ejection_force.y));
				c.Damage (suction_player_damage);
			}
			return;
		}
		Weapon w = coll.collider.transform.parent.GetComponentInChildren<Weapon>();
		if (w != null && w.GetLife () > 0) {
			// An ejected weapon far enough from its ground box hurts the mouth, and any live
			// weapon touching the mouth is destroyed through TakeFullDamage.
			if (w.ejected && Vector2.Distance (w.ground_box.transform.position, w.transform.position) >= suction_min_ground_distance) {
				TakeDamage (weapon_ejected_damage, false, true);
			}
			w.TakeFullDamage ();
		}
	}

	void OnBecameInvisible () {
		if (disappear) {
			disappear = false;
			// This runs when the retreating mouth leaves view: a living mouth restarts the pause,
			// which leads to the next appearance; at zero life every enemy is killed instead.
			if (current_life > 0) {
				suction_pause_timer = suction_pause_time;
			}
			else {
				List<Enemy> enemies = GameManager.GetEnemies();
				foreach (Enemy e in enemies) {
					e.Kill ((float)e.life);
				}
			}
		}
	}

}
