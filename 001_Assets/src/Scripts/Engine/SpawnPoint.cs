/*
 * Spawns one configured enemy, possibly after a delay or an entry animation, then destroys itself.
 * LaunchSpawn starts the delay countdown in Update. Spawn either instantiates the prefab at once
 * or, when a non-Shadow child exists, first shows that child and animates it in, and the end of
 * the animation calls Spawn(true). Contact from a player, a punched airborne character or an
 * ejected weapon also forces the spawn. OnEnemySpawn copies the settings onto the new Enemy, and
 * spawn_done keeps it to one spawn.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour {
	public int wave;
	public int difficulty = 1;
	public int life = 1;
	public int delay;
	public GameObject enemy_prefab;
	public Material material;
	public bool reflect_shadow;
	public AI.Type ai_type;
	public AI.BehaviorState ai_behavior;
	public int life_random;
	public Vector2 scale = new Vector2(1f, 1f);
	public bool do_flip;
	public GameObject weapon_object;
	public bool can_take_weapon;
	public bool focus_weapon;
	public bool force_vomit;
	public bool floor_appear;
	public GameObject parent_object;
	public bool spawn_waiting;
	public bool spawn_waiting_punch;
	public bool spawn_wait_punch_detection;
	public bool put_background;
	public bool can_vomit = true;
	public int min_players = 1;
	public int min_difficulty = 1;
	public bool invulnerability;
	public float transition_speed = 8f;
	public GameObject object_to_activate;
	[HideInInspector]
	public bool activated;
	
	private float current_delay;
	private bool spawn_done = false;
	private GameObject animated_spawn;
	private float transition_time;
	private Vector2 start_position = Vector2.zero;
	private SpriteRenderer sprite_renderer;
	
	void Awake () {
		// The first child not named Shadow becomes the entry animation; it is hidden here, and its
		// start position is kept for the slide.
		if (transform.childCount > 0) {
			foreach (Transform t in transform) {
				if (t.name != "Shadow") {
					animated_spawn = t.gameObject;
					break;
				}
			}
			if (animated_spawn != null) {
				start_position = animated_spawn.transform.position;

				animated_spawn.SetActive(false);
			}
		}

		sprite_renderer = GetComponent<SpriteRenderer>();
	}

	void Start () {
		current_delay = delay;
	}
	
	void Update () {
		if (!activated || GameManager.IsPaused()) {
			return;
		}

		float delta = GameManager.delta;
		current_delay -= delta;
		
		// After the delay, Spawn runs every frame; with an animation the first call shows it, and
		// later calls do nothing until the animation forces the spawn.
		if (current_delay < 0f) {
			current_delay = 0f;
			Spawn();
		}
		
		if (animated_spawn != null && animated_spawn.activeSelf) {
			if (floor_appear) {
				// Scale y grows from 0 to 1 at transition_speed per second, and Lerp clamps at 1,
				// so the equality is reached: a speed of 8 takes about 0.125 s. The animation is
				// unparented so it survives this object's destruction.
				animated_spawn.transform.localScale = Vector3.Lerp(new Vector3(1f, 0f, 1f), new Vector3(1f, 1f, 1f), transition_time);
				transition_time += delta * transition_speed;
				if (animated_spawn.transform.localScale.y == 1f) {
					animated_spawn.transform.SetParent(null, true);
					Spawn(true);
				}
			} else if (transition_speed > 0f) {
				animated_spawn.transform.position = Vector2.Lerp(start_position, transform.position, transition_time);
				// Dividing by the distance turns transition_speed into units per second: a 4-unit
				// slide at speed 8 takes 0.5 s.
				transition_time += delta * transition_speed / Vector2.Distance(start_position, transform.position);
				if (Vector2.Distance(animated_spawn.transform.position, transform.position) < 0.05f) {
					Spawn(true);	
				}
			} else if (animated_spawn != null) {
				// With no slide or rise, the spawn waits until the animation object has no
				// AnimatedSprite component.
				if (animated_spawn.GetComponent<AnimatedSprite>() == null) {
					Spawn(true);
				}
			} else {
				Spawn(true);
			}
		}
	}

	public void LaunchSpawn () {
		activated = true;
	}

	public void CheckSpawn () {
		if (GameManager.GetNbPlayers() < min_players) {
			Destroy(gameObject);
		} else if (Toolbox.difficulty < min_difficulty) {
			Destroy(gameObject);
		}
	}

	public virtual void Spawn (bool force = false) {
		if (spawn_done) {
			return;
		}

		// Destroy is deferred to the end of the frame, so the checks below still run.
		if (GameManager.GetNbPlayers() < min_players) {
			Destroy(gameObject);
		}
		
		if (animated_spawn == null || force) {
			if (GameManager.GetNbPlayers() >= min_players) {
				GameObject enemy = Instantiate(enemy_prefab, transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
				OnEnemySpawn(enemy);
			} else {
				spawn_done = true;
				Destroy(gameObject);
			}
		} else if (!animated_spawn.activeSelf) {
			if (sprite_renderer != null) {
				// The placeholder sprite and its Shadow are hidden while the entry animation
				// plays.
				sprite_renderer.enabled = false;
				if (transform.childCount > 0 && transform.FindChild("Shadow") != null) {
					transform.FindChild("Shadow").GetComponent<SpriteRenderer>().enabled = false;
				}
			}
			CheckObjects();
			animated_spawn.SetActive(true);
			if (floor_appear) {
				AudioManager source = animated_spawn.AddComponent<AudioManager>();
				source.PlaySound(Soundbank.rope_throw_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false, false);
			}
		}
	}

	private void OnEnemySpawn (GameObject enemy) {
		enemy.transform.position = transform.position;

		Enemy script = enemy.GetComponentInChildren<Enemy>();
		// The enemy root is placed here, and its sprite and ground box are zeroed relative to it.
		Transform sprite = script.transform;
		script.ground_box.transform.localPosition = Vector3.zero;
		sprite.localPosition = new Vector3(0f, 0f, 0f);

		if (parent_object != null) {
			enemy.transform.SetParent(parent_object.transform, true);
			script.can_vomit = false;
		}

		if (material != null) {
			script.SetMaterial(material);
		}

		Vector3 viewport_position = Camera.main.WorldToViewportPoint(script.ground_box.transform.position);
		// Enemies that appear right of screen centre are flipped.
		if (viewport_position.x > 0.5f) {
			script.Flip();
		}

		script.ChangeAI(ai_type, ai_behavior);

		// Life varies by up to life_random either way: life 5 with life_random 2 gives 3 to 7,
		// since the int upper bound of Random.Range is exclusive.
		script.Init(difficulty, life + Random.Range(-life_random, life_random+1), 1f, 1f);
		script.ChangeShadowType(reflect_shadow);

		if (force_vomit) {
			script.force_vomit = true;
		}

		if (weapon_object != null) {
			script.SpawnWeapon(weapon_object);
		}

		script.can_take_weapon = can_take_weapon;

		if (focus_weapon) {
			// Picks the first visible, ownerless weapon with life left that this enemy can take.
			GameObject[] gos = GameObject.FindGameObjectsWithTag("Weapon");
			foreach (GameObject go in gos) {
				if (go.transform.parent != null) {
					Weapon weapon = go.transform.parent.GetComponentInChildren<Weapon>();
					if (weapon != null && weapon.GetLife() > 0f && weapon.is_visible && weapon.GetOwner() == null && script.CanTakeWeapon(weapon.type)) {
						script.seek_weapon = weapon;
						break;
					}
				}
			}
		}

		script.spawn_waiting = spawn_waiting;
		script.spawn_waiting_punch = spawn_waiting_punch;
		script.can_vomit = can_vomit;
		script.invulnerability = invulnerability;

		if (do_flip) {
			script.DoFlip();
		}

		Vector3 scale = new Vector3(1f, 1f, 1f);
		scale.x = this.scale.x;
		scale.y = this.scale.y;	
		enemy.transform.localScale = scale;
		
		if (put_background) {
			script.sprite_renderer.sortingLayerName = "Corpse";
		}

		if (floor_appear) {
			script.LaunchFloorAttack(transform.position);
		}

		spawn_done = true;

		Destroy(gameObject);
	}

	private void CheckObjects () {
		if (object_to_activate != null) {
			object_to_activate.SetActive(true);
			object_to_activate.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnTriggerStay2D(Collider2D other) {
		Character character = null;
		Weapon weapon = null;
		if (other.transform.parent != null) {
			character = other.transform.parent.GetComponentInChildren<Character>();
			weapon = other.transform.parent.GetComponentInChildren<Weapon>();
		}
		
		if (character == null && weapon == null) {
			return;
		}
		
		if (character != null) {
			// Spawns on contact with a player (who must be attacking when
			// spawn_wait_punch_detection is set) or with any character knocked airborne by a
			// punch.
			if (character.IsPlayer() && (!spawn_wait_punch_detection || character.IsAttacking()) || character.grounded == false && character.punched == true) {
				Spawn(true);
				return;
			}
		}
		
		if (weapon != null && weapon.ejected == true) {
			Spawn(true);
		}
	}
	
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.cyan;
		Gizmos.DrawCube(transform.position, new Vector3(0.5f, 0.5f, 0f));

		if (transform.parent != null) {
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(transform.position, transform.parent.position);
		}
	}
}
