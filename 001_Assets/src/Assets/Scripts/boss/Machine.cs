/*
 * Grinder for the Boss3 fight that drives right along x, crushing or ejecting characters in its
 * trigger and shredding weapons near its saws. Boss3 leaving the trigger starts it after a delay.
 * Launch then turns on the collider and spinning sprites, and Update moves it until max_x, where
 * it pauses with waiting set. Hitting the boss stops it briefly, or for good with ChangeHelix and
 * the end shout when the hit is lethal. Hurting a player pauses movement for one second. End
 * restarts it at four times the speed and a hundredfold damage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Machine : MonoBehaviour {

	/// <summary>
	/// Set when the machine reaches max_x; Update does nothing while it is true, and End clears it.
	/// </summary>
	[HideInInspector]
	public bool waiting;
	public float max_x = 100;
	public Vector2 ejection_force = new Vector2(20, 0);
	public float damage = 20;
	public float boss_damage = 20;
	public float freeze_time = 0.5f;
	public float speed = 1;

	public RotatingSprite[] helix_list;
	public Sprite helix_end_sprite;

	public AudioSource engine_source;
	public float engine_hard_pitch = 0.5f;
	public float engine_boost_pitch = 1.2f;

	public float saw_grinding_pitch = 0.5f;
	public float saw_breaking_pitch = 0.1f;
	public GameObject blood_air;
	public GameObject blood_ground;
	public GameObject smoke_group;

	public GameObject camera_point;

	List<GameObject> blood_air_objects = new List<GameObject>();
	List<GameObject> blood_ground_objects = new List<GameObject>();	
	bool end;
	bool activated;
	/// <summary>
	/// True from the start of a launch until activation. The final Deactivate leaves it true, which
	/// stops OnTriggerExit2D from relaunching.
	/// </summary>
	bool activation;
	/// <summary>
	/// While true, Update skips movement.
	/// </summary>
	bool restarting;

	PolygonCollider2D coll;
	RotatingSprite[] rotating_sprites;
	Animator anim;

	void Awake() {
		coll = GetComponent<PolygonCollider2D>();
		anim = GetComponent<Animator>();
	}

	void Start () {
		if (engine_source != null) {
			engine_source.Play();
		}

		rotating_sprites = GetComponentsInChildren<RotatingSprite>();

		foreach (RotatingSprite r in helix_list) {
			if (r == null) continue;
			SpriteRenderer sr = r.GetComponent<SpriteRenderer>();
			if (sr != null) {
				// Lower helices get a higher sorting order so they draw in front; for example, y =
				// -2.5 gives 250.
				sr.sortingOrder = (int)(-r.transform.position.y * 100);
			}
		}
	}

	IEnumerator Launch(float timer) {
		activation = true;
		yield return new WaitForSeconds(timer);
		coll.enabled = true;
		activated = true;
		activation = false;
		if (engine_source != null) {
			engine_source.pitch = 1;
		}
		foreach (RotatingSprite rs in rotating_sprites) {
			rs.enabled = true;
		}
	}

	void Activate() {
		StartCoroutine(Launch(1));
	}

	IEnumerator Deactivate(bool end) {
		activated = false;
		// A final stop leaves activation true; a short stop leaves it false.
		activation = end;
		anim.SetTrigger(end ? "ShoutEnd" : "Shout");
		if (engine_source != null) {
			engine_source.pitch = engine_hard_pitch;
		}
		// A short stop halts the sprites after 0.5 s. The final stop waits 2 s, then shows the
		// smoke and silences the engine.
		yield return new WaitForSeconds(end ? 2 : 0.5f);
		if (end) {
			smoke_group.SetActive(true);
			if (engine_source != null) {
				engine_source.Stop();
			}
		}
		foreach (RotatingSprite rs in rotating_sprites) {
			rs.enabled = false;
		}
	}

	IEnumerator Restarting() {
		if (engine_source != null) {
			engine_source.pitch = engine_hard_pitch;
		}
		restarting = true;
		yield return new WaitForSeconds(1);
		restarting = false;
		if (engine_source != null) {
			engine_source.pitch = 1;
		}
	}	

	void Update () {
		// Nothing moves while a player wait is in progress, before launch, or while paused at
		// max_x.
		if (GameManager.IsPlayerWaiting() || !activated || waiting)
			return;

		if (!end) {
			// Waiting players
			if (transform.position.x >= max_x) {
				waiting = true;
				StartCoroutine(Deactivate(false));
			}
		}

		if (!restarting) {
			// Movement uses Time.deltaTime, not GameManager.delta.
			transform.Translate(new Vector2(speed * Time.deltaTime, 0));
		}
	}

	void FixedUpdate() {
		if (activated && !end) {
			if (transform.position.x < max_x) {
				// Lets the camera scroll back to the machine's position while it is short of
				// max_x.
				GameManager.camera_following.EnableBackward(transform.position.x);
			}
		}
	}

	void LaunchEffect(Vector2 pos_air, Vector2 pos_ground) {
		// Air
		int last_empty = -1;
		foreach (GameObject g in blood_air_objects) {
			if (g.GetComponent<ParticleSystem>().isPlaying) {
				++last_empty;
				continue;
			}
			++last_empty;
			break;
		}
		if (last_empty == -1 || last_empty == blood_air_objects.Count) {
			GameObject new_blood = Instantiate(blood_air,pos_air,Quaternion.Euler(new Vector3(0,90,0))) as GameObject;
			new_blood.GetComponent<ParticleSystem>().Play();
			blood_air_objects.Add(new_blood);
		}
		else {
			GameObject c = blood_air_objects[last_empty];
			c.transform.position = pos_air;
			c.GetComponent<ParticleSystem>().Play();
		}

		// Ground
		last_empty = -1;
		foreach (GameObject g in blood_ground_objects) {
			if (g.GetComponent<ParticleSystem>().isPlaying) {
				++last_empty;
				continue;
			}
			++last_empty;
			break;
		}
		if (last_empty == -1 || last_empty == blood_ground_objects.Count) {
			GameObject new_blood = Instantiate(blood_ground,pos_ground,Quaternion.Euler(new Vector3(0,90,0))) as GameObject;
			new_blood.GetComponent<ParticleSystem>().Play();
			blood_ground_objects.Add(new_blood);
		}
		else {
			GameObject c = blood_ground_objects[last_empty];
			c.transform.position = pos_ground;
			c.GetComponent<ParticleSystem>().Play();
		}
	}

	private
	void OnTriggerStay2D(Collider2D other) {
		if (!activated)	return;

		Transform t = other.transform.parent;
		if (t == null)
			return;
			
		Character c = t.GetComponentInChildren<Character>();
		Weapon w = t.GetComponentInChildren<Weapon>();

		if (c != null) {
			// Living characters are handled, as are dead non-boss characters not yet crushed.
			if (c.GetLife() > 0 || (c.char_name != Character.Name.BOSS && !c.crushed)) {
				if (c.freeze_cooldown == 0) {
					// Acts only when the character is moving left or standing still, or is
					// grounded with its ground box not moving right. Characters already carried
					// forward are skipped.
					if (c.GetComponent<Rigidbody2D>().velocity.x <= 0 || 
						(c.grounded && c.ground_box.GetComponent<Rigidbody2D>().velocity.x <= 0)) {									

						// Go forward
						c.ResetCombo();
						c.ejected = true;
						c.punched = true;
						c.PlaySound(Soundbank.grind_sound, Soundbank.Category.CHARACTER);

						// boss
						if (c.char_name == Character.Name.BOSS) {
							// If the hit takes the boss's life to zero or below, it changes the
							// nearby saws and ends the run with the final stop. Otherwise the
							// machine pauses briefly.
							if (c.GetLife() <= boss_damage) {
								Vector2 pos = c.ground_box.transform.position;

								ChangeHelix(pos);

								StartCoroutine(Deactivate(true));
							}
							else {
								StartCoroutine(Deactivate(false));
							}

							c.Crush(freeze_time, GetClosestHelix(c.ground_box.transform.position));
							c.Damage(boss_damage);
						}
						// ennemies
						else if (c.IsEnemyTag()) {
							c.Crush(freeze_time, GetClosestHelix(c.ground_box.transform.position));
							// Enemies lose their whole life in one hit.
							c.Damage(c.life);
						}
						// player not invincible
						else if (!c.invincible) {
							// Normal
							if (!end) {
								if (c.IsPlayer())
									GameAchievements.player_crushed = true;
								c.punched = true;
								c.ejected = true;
								c.FreezeHorizontal(freeze_time);
								c.ForceEjected();
								c.HurtHard(ejection_force);
							}
							// End game
							else {
								c.Crush(freeze_time, GetClosestHelix(c.ground_box.transform.position));
							}
							// Take damage in all case
							c.Damage(damage);
							StartCoroutine(Restarting());
						}
						// Blood air
						LaunchEffect(new Vector2(
							c.ground_box.transform.position.x,
							c.ground_box.transform.position.y+2
						), c.ground_box.transform.position);
						// Returning here skips the weapon check for the same parent.
						return;
					}
				}
			}
		}
		if (w != null) {
			// Weapons lose all their life when within 1.5 units of the nearest saw.
			if (w.GetLife() > 0 && Vector2.Distance(w.transform.position, GetClosestHelix(w.transform.position)) < 1.5f)
				w.TakeFullDamage();
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		// Only a Boss3 leaving the trigger before any launch starts the machine, two seconds
		// later.
		if (activation || activated) return;

		Transform t = other.transform.parent;
		if (t == null)
			return;
			
		Boss3 c = t.GetComponentInChildren<Boss3>();
		if (c == null)
			return;

		// Launch machine
		StartCoroutine(Launch(2));
	}

	/// <summary>
	/// Compares only y distance, and the first helix with the smallest gap wins. If the list is
	/// empty or no helix is within 99 units, pos itself is returned.
	/// </summary>
	Vector2 GetClosestHelix(Vector2 pos) {
		float dist = 99;
		Vector2 closest = pos;
		foreach (RotatingSprite rs in helix_list) {
			float test_dist = Mathf.Abs(rs.transform.position.y-pos.y);
			if (test_dist < dist) {
				dist = test_dist;
				closest = rs.transform.position;
			}
		}
		return closest;
	}

	void ChangeHelix(Vector2 pos) {
		// Helices within 0.8 units vertically of the point one unit above pos get the end sprite
		// and a random spin change.
		pos.y += 1; // Decal, use center point of sprite
		foreach (RotatingSprite rs in helix_list) {
			// Check if inside the list to change
			if (Mathf.Abs(rs.transform.position.y-pos.y) < 0.8f) {
				// Change sprite
				rs.GetComponent<SpriteRenderer>().sprite = helix_end_sprite;
				// Change rotation speed
				rs.AddRandom();
			}
		}

		end = true;
	}

	/// <summary>
	/// Final run: pending stops, pauses and launches are cancelled, then it launches with no delay.
	/// Speed and damage multiply again on each call.
	/// </summary>
	public void End() {
		StopAllCoroutines();
		waiting = false;
		end = true;
		StartCoroutine(Launch(0));
		speed *= 4;
		damage *= 100;
		if (engine_source != null) {
			engine_source.pitch = engine_boost_pitch;
		}
		Destroy(camera_point);
	}
}
