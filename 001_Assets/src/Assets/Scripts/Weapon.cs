/*
 * Runs a weapon pickup through its whole life: lying on the floor, held at a Character's action
 * point, thrown or dropped through the air, bouncing, breaking and finally being removed. Each
 * weapon has a sibling ground hitbox. While that hitbox's SpringJoint2D is enabled, the weapon
 * counts as grounded. FixedUpdate keeps the item and its hitbox aligned, detects floor contact in
 * CheckBottom and detects wall or diagonal contact in CheckWalls. SetOwner handles every change of
 * holder by reparenting and toggling kinematic physics, and throws only set velocity and state
 * flags before CheckBottom lands them. When current_life reaches zero, DoBreak spawns a broken
 * replacement or plays the type's explosion, flash, smoke or poison effect, and a coroutine
 * removes the objects later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Weapon : MonoBehaviour, HasAudioManager {
	/// <summary>
	/// POLE has no explicit value, so it takes the next integer after NONE, which is 101. The
	/// grouping helpers near the end of the class test these members directly rather than comparing
	/// numeric ranges.
	/// </summary>
	public enum Type { DEFAULT = 0, BIG = 10, BIG_CUT = 11, BIG_HOLD = 12, GUN = 20, GUN_BIG = 21, GUN_BIG_HOLD = 22, SMALL = 30, SMALL_HOLD = 40, EXPLOSIVE = 50, FLASHBANG = 53, SMOKE = 55, MOLOTOV = 60, ARMOR = 80, NONE = 100, POLE };

	[HideInInspector]
	public int dir_x = 1;
	public Type type;
	public float range = 1.0f;
	public float shoot_range = 1.0f;
	public float damage = 2f;
	public float damage_ground = 2f;
	/// <summary>
	/// Read only through GetThrowDamage, which doubles it once when the weapon is charged.
	/// </summary>
	public float damage_trow = 2f;
	public float damage_charge = 5f;
	public float damage_shot = 10f;
	public bool is_hat;
	/// <summary>
	/// Base durability. Start adds the truncated integer part of a random value in life_random, so
	/// life 3 with life_random (0, 2) and a roll of 1.7 gives 3 + 1 = 4. Any result of zero or
	/// below is raised to 1.
	/// </summary>
	public float life = 1f;
	public Vector2 life_random = Vector2.zero;
	public int nb_cast = 1;
	/// <summary>
	/// Launch velocity used by Throw and Reverse. The x component is multiplied by the throw
	/// direction and doubled while charged, and the y component is used as is.
	/// </summary>
	public Vector2 throw_speed = Vector2.zero;
	/// <summary>
	/// Velocity given on Release. Its x is multiplied by the facing sign and its y is divided by
	/// the rigidbody mass.
	/// </summary>
	public Vector2 drop_speed = Vector2.zero;
	public float weight_malus = 0f;
	public Vector2 eject_punch = Vector2.zero;
	public Vector2 eject_focus = Vector2.zero;
	public Vector2 eject_slash = Vector2.zero;
	public Vector2 eject_break = Vector2.zero;
	public Vector2 eject_collision = Vector2.zero;
	public Vector2 eject_punch_reception = Vector2.zero;
	public Vector2 eject_focus_reception = Vector2.zero;
	public float damage_poison = 0f;
	public float poison_duration = 0f;
    public float damage_fire = 0f;
	public float fire_duration = 0f;
	public float lock_time = 1.0f;
	public float freeze_duration = 0.15f;
	/// <summary>
	/// Prefab that DoBreak instantiates to replace this weapon. When it is null, the weapon runs
	/// its own break effects instead.
	/// </summary>
	public GameObject broken_weapon = null;
	/// <summary>
	/// Makes TakeDamage return at once. TakeBreakDamage and TakeFullDamage clear it before breaking
	/// the weapon.
	/// </summary>
	public bool indestructible = false;
	public int particle_quantity = 5;
	/// <summary>
	/// Size of the box cast for poison gas, whose x also serves as the cast distance. Start scales
	/// both components by 1.5 in Level 0-1.
	/// </summary>
	public Vector2 gas_range = Vector2.zero;
	/// <summary>
	/// CheckPlayers destroys the weapon when fewer players than this are counted.
	/// </summary>
	public int min_players = 1;
	public bool can_be_taken = true;
	public Sprite default_sprite;
	public Sprite taken_sprite;
	public Sprite broken_sprite;
	public Sprite broken_taken_sprite;
	public ParticleSystem particle_system;
	public GameObject shot_effect;
	public GameObject shot_vertical_effect;
	public GameObject explosion_effect;
	public GameObject explosion_ground_effect;
	public GameObject explosion_ground_stay_effect;
	public ParticleSystem damage_particle_system;
	public GameObject affect_particle_system;
	public Material damage_material;
	[HideInInspector]
	public bool grounded = true;
	public bool throw_look_dir = false; //Change direction by following velocity
	[HideInInspector]
	public float current_life = 1f;
	/// <summary>
	/// A non-unique small weapon ignores damage from hitting the floor, and SpawnEject arms
	/// ignore_next_collision only for non-unique weapons.
	/// </summary>
	public bool unique = false;
	/// <summary>
	/// When set, DoBreak makes the sprite fully transparent and hides the shadow at once instead of
	/// letting Update fade it.
	/// </summary>
	public bool destroy_immediate = false;
	public bool freeze_rotation = false;
	/// <summary>
	/// When set, Update keeps an airborne, unowned weapon inside the horizontal viewport by
	/// bouncing it off the screen edges.
	/// </summary>
	public bool stay_on_screen = false;
	/// <summary>
	/// A very big weapon does not spin in flight, eases back to its rest rotation more slowly, and
	/// is put down with no forward offset.
	/// </summary>
	public bool very_big_weapon = false;

	private Character owner;
	/// <summary>
	/// Character that last threw or deflected the weapon. It feeds the launcher of the fall
	/// detection zone, the knife-pass stat and the flashbang opacity, and Release and
	/// ThrowWithForce clear it.
	/// </summary>
	private Character last_owner;
	/// <summary>
	/// One-shot flag set by SpawnEjectHard. The next Release consumes it and multiplies the
	/// vertical drop speed by 1.5.
	/// </summary>
	private bool drop_hard = false;
	[HideInInspector]
	public bool used = false;
	/// <summary>
	/// Floor height the item falls back to. UpdateBoxes sets it to the ground box's y while
	/// grounded and to the owner's ground box y while held, and it stays frozen while the item is
	/// loose in the air.
	/// </summary>
	float locked_y;
	/// <summary>
	/// Start stores this scale with a positive x, so facing comes only from dir_x and the ground
	/// box scale.
	/// </summary>
	Vector3 initial_scale = Vector3.one;	// VECTOR_ONE
	Quaternion initial_rotation = Quaternion.Euler(Vector3.zero);	// VECTOR_ZERO
	[HideInInspector]
	public bool is_visible = true;
	/// <summary>
	/// Hit buffer for the wall linecast. The NonAlloc call fills at most Global.nb_raycast entries
	/// and reports how many it filled.
	/// </summary>
	RaycastHit2D[] global_hits = new RaycastHit2D[Global.nb_raycast];
	/// <summary>
	/// Single-slot buffer, so the safety linecasts only ever see the first hit.
	/// </summary>
	protected RaycastHit2D[] security_hits = new RaycastHit2D[1];
	[HideInInspector]
	public bool ejected = false;
	/// <summary>
	/// Marks a loose airborne weapon whose next floor contact makes it bounce once rather than
	/// settle. SetOwner(null) sets it, and the bounce in CheckBottom clears it, so the second floor
	/// contact settles the weapon.
	/// </summary>
	bool bounce = false;
	protected float slide_speed = 0f;
	[HideInInspector]
	public int collision_dir = 0;
	[HideInInspector]
	public bool charged = false;
	[HideInInspector]
	public bool took_hit = false;
	/// <summary>
	/// When set, the next bounce in CheckBottom skips TakeDamage and clears the flag.
	/// </summary>
	bool ignore_next_collision = false;
	/// <summary>
	/// While true, LateUpdate raises the Tint alpha of the last material toward 1.
	/// </summary>
	private bool temp_material_smooth = false;
	private Material default_mat;
	/// <summary>
	/// Countdown to the next poison tick, restarted from Global.teargas_tick.
	/// </summary>
	private float gas_timer = 0f;
	/// <summary>
	/// Set by SpawnEjectHard and never cleared here, so from then on every drop gets randomized
	/// speed.
	/// </summary>
	private bool random_ejection = false;

	private SpriteRenderer sprite_renderer;
	private Rigidbody2D body_rigidbody2D;
	private Rigidbody2D ground_box_rigidbody2D;
	[HideInInspector]
	public GameObject ground_box;
	private BoxCollider2D ground_box_collider;
	/// <summary>
	/// Collider size cached in Awake. The throw methods widen x by Global.box_collider_air_coeff,
	/// and landing or PutDown restore this size.
	/// </summary>
	private Vector2 ground_box_collider_size;
	private GameObject action_point;
	/// <summary>
	/// Enabled means the weapon rests on the ground. A null joint means the ground box has been
	/// destroyed, which Update and FixedUpdate treat as the signal to tear down.
	/// </summary>
	private SpringJoint2D joint;
	private FallDetectionZone fall_detection_zone = null;
	/// <summary>
	/// Stays false until CheckPlayers approves the weapon. Update does nothing else until then.
	/// </summary>
	bool spawn_checked = false;
	/// <summary>
	/// Character currently reserving the pickup. IsFree and IsFreeAir accept only that character
	/// while it is set, and SetOwner clears it.
	/// </summary>
	private Character taking = null;
	private BloodEmitter blood_emitter;
	bool destroyed = false;
	private CameraShake camera_shake = null;
	private CameraZoom camera_zoom = null;
	/// <summary>
	/// Handle for the smoke emission sound, kept so Update can fade its volume during scene
	/// transitions.
	/// </summary>
	private AudioSource emitter_audio_source = null;
	private AnimatedSprite grounded_animation;
	private AnimatedSprite taken_animation;
	private AnimatedSprite punch_animation;
	private AnimatedSprite explosion_animation;
	private GameObject explosion_particles;
	[HideInInspector]
	public AudioManager audio_manager;
	Light weapon_light;
	Vector3 weapon_light_rotation;
	Vector3 particle_system_rotation;
	PlayerHint player_hint;
	[HideInInspector]
	public bool has_missed = false;
	protected ShadowMaker shadow_maker;
	protected Reflection reflection;

	protected bool IsServer() {
		return true;
	}

	protected bool IsOwner() {
		return true;
	}	
   
    /// <summary>
    /// Caches components and child objects. It expects the parent to have a "GroundHitbox" child
    /// and a "Body/ActionPoint" path; those lookups are dereferenced without checks and throw if
    /// either is missing. A grounded animation replaces the main sprite while it is present. The
    /// taken and explosion animations start hidden. default_mat is captured here before any
    /// SetTempMaterial call, so that CancelTempMaterial can restore it.
    /// </summary>
    void Awake() {
		sprite_renderer = GetComponent<Renderer>() as SpriteRenderer;
		body_rigidbody2D = GetComponent<Rigidbody2D>();
		ground_box = transform.parent.FindChild("GroundHitbox").gameObject;
		ground_box_rigidbody2D = ground_box.GetComponent<Rigidbody2D>();
		ground_box_collider = ground_box.GetComponent<BoxCollider2D>();
		ground_box_collider_size = ground_box_collider.size;
		action_point = transform.parent.FindChild("Body/ActionPoint").gameObject;
		joint = ground_box.GetComponent<SpringJoint2D>();
		player_hint = GetComponent<PlayerHint>();
		if (player_hint != null) {
			player_hint.Init();
		}
		Transform fall_detection_temp = ground_box.transform.FindChild("FallDetectionZone");
		if (fall_detection_temp != null) {
			fall_detection_zone = fall_detection_temp.GetComponent<FallDetectionZone>();
		}
		weapon_light = GetComponentInChildren<Light>();
		if (weapon_light != null) {
			weapon_light_rotation = weapon_light.transform.localRotation.eulerAngles;
		}
		if (particle_system != null && type == Type.SMOKE) {
			particle_system_rotation = particle_system.transform.localRotation.eulerAngles;
		}
		audio_manager = GetComponent<AudioManager>();
		shadow_maker = ground_box.GetComponentInChildren<ShadowMaker>();

		Transform grounded_anim_temp = transform.FindChild("GroundedAnimation");
		if (grounded_anim_temp != null) {
			grounded_animation = grounded_anim_temp.GetComponent<AnimatedSprite>();
			grounded_animation.gameObject.SetActive(true);
			grounded_animation.GetComponent<Renderer>().enabled = true;
			sprite_renderer.enabled = false;
		}
		Transform taken_anim_temp = transform.FindChild("TakenAnimation");
		if (taken_anim_temp != null) {
			taken_animation = taken_anim_temp.GetComponent<AnimatedSprite>();
			taken_animation.GetComponent<Renderer>().enabled = true;
			taken_animation.gameObject.SetActive(false);
		}
		Transform ex_anim_temp = transform.FindChild("ExplosionAnimation");
		if (ex_anim_temp != null) {
			explosion_animation = ex_anim_temp.GetComponent<AnimatedSprite>();
			explosion_animation.GetComponent<Renderer>().enabled = true;
			explosion_animation.gameObject.SetActive(false);

			// Explosion particles are looked up only when an explosion animation exists, because
			// LaunchDestroy releases them only from that branch.
			Transform ex_particles_temp = transform.FindChild("Explosion");
			if (ex_particles_temp != null) {
				explosion_particles = ex_particles_temp.gameObject;
				explosion_particles.gameObject.SetActive(false);
			}
		}
		punch_animation = GetComponent<AnimatedSprite>();

		if (default_mat == null) {
			default_mat = sprite_renderer.material;
		}
		camera_zoom = Camera.main.GetComponent<CameraZoom>();
    }

	/// <summary>
	/// Rolls current_life, records the starting floor height and sets the initial sorting. Guns and
	/// velocity-facing items rest rotated 90 degrees about z. Sorting order is the negated floor y
	/// times 100, so y 2.35 gives -235 and items lower on screen draw in front. The rest of Start
	/// applies scene-specific shadows, the gray material and a larger gas range, then counts the
	/// object in flesh_generated.
	/// </summary>
	void Start () {
		current_life = life + (int)Random.Range(life_random.x, life_random.y);
		if (current_life <= 0f) {
			current_life = 1;
		}
		locked_y = ground_box.transform.position.y;

		if (type == Type.GUN || throw_look_dir) {
			//Fait pivoter le gun de 90? vers le bas
			initial_rotation = Quaternion.Euler(new Vector3(0, 0, 90));
			transform.rotation = initial_rotation;
		}

		if (GetComponent<TrailRenderer>() != null) {
			GetComponent<TrailRenderer>().sortingLayerName = "Particles";
		}
		SetSortingOrder(-(int)(ground_box.transform.position.y * 100));

		// Storing a positive x here lets SetOwner and Throw rebuild the scale as dir times
		// initial_scale.x without doubling an existing flip.
		initial_scale = transform.localScale;
		if (initial_scale.x < 0) {
			initial_scale.x *= -1;
		}
		ground_box.transform.localScale = transform.localScale;

		if (sprite_renderer.sprite != null) {
			ground_box.GetComponent<BoxCollider2D> ().size = sprite_renderer.sprite.bounds.size;
		}
		if (shadow_maker != null) {
			shadow_maker.Init(ShadowMaker.ShadowType.WEAPON);
			if (GameManager.current_scene == "Level 7-1" || GameManager.current_scene == "Level 8-1" || GameManager.current_scene == "Level 8-2") {
				ChangeShadowType(true);
			}
		}
		if (RiotManager.gray_material != null) {
			SetTempMaterial(RiotManager.gray_material);
		}
		// Teargas buff
		if (GameManager.current_scene == "Level 0-1") {
			gas_range.x *= 1.5f;
			gas_range.y *= 1.5f;
		}
		GameManager.flesh_generated++;
	}

	/// <summary>
	/// When GameManager reports no players, it counts PlayerPrefs slots 0 to 4 whose stored value
	/// is not -1. In survival mode the check happens at once. Otherwise it waits until the camera
	/// is within 14 units of the weapon. For example, with the weapon at x 30, the check runs once
	/// the camera passes x 16, and then the weapon is destroyed if too few players are counted.
	/// </summary>
	void CheckPlayers() {
		int nb_players = GameManager.GetNbPlayers();
		if (nb_players == 0) {
			for (int i = 0; i <= 4; ++i) {
				if (PlayerPrefs.GetInt(Global.string_player + i, -1) != -1) {
					++nb_players;
				}
			}
		}
		if (GameManager.survival) {
			spawn_checked = true;
			if (nb_players < min_players) {
				DoDestroy();
			}
		} else if (ground_box != null && Camera.main.transform.position.x + 14 > ground_box.transform.position.x) {
			if (nb_players < min_players) {
				DoDestroy();
			} else {
				spawn_checked = true;
			}
		}
	}

	/// <summary>
	/// Runs the per-frame work: the spawn check, off-screen cleanup, teardown when the joint is
	/// gone, rotation in flight, explosion animation completion, poison ticks, screen-edge bouncing
	/// and the fade-out of broken grounded weapons.
	/// </summary>
	void Update () {
		if (!spawn_checked) {
			CheckPlayers();
			return;
		}
		// An unowned weapon is removed once it is more than 15 units behind the followed camera
		// target and also more than 15 units left of CameraFollowing.limit_min, but only after 2
		// seconds of scene time.
		if (owner == null && GameManager.camera_following != null) {
			if (transform.position.x < GameManager.camera_following.transform.position.x - 15) {
				if (CameraFollowing.limit_min - 15 > transform.position.x && GameManager.scene_time > 2) {
					DoDestroy();
					return;
				}
			}
		}
		float delta = GameManager.delta;
		if (emitter_audio_source != null && GameManager.scene_transition) {
			// Lowers the volume by delta each frame, so a full-volume loop goes silent after about
			// one second of transition time.
			emitter_audio_source.volume -= delta;
			if (emitter_audio_source.volume < 0) {
				emitter_audio_source.volume = 0;
			}
		}
		// A missing joint means the ground box is gone. The weapon destroys the parent if it still
		// exists and starts its own delayed removal, then skips the rest of the frame.
		if (joint == null) {
			if (ground_box != null) {
				GameManager.flesh_generated--;
				Destroy(ground_box.transform.parent.gameObject);
			}
			if (sprite_renderer.enabled) {
				StartCoroutine(LaunchDestroy());
			}
			return;
		}

		grounded = joint.enabled;
		//If weapon holded things to do
		if (owner != null && transform.parent.parent != null) {
			ground_box.transform.localScale = new Vector3(owner.dir_x, 1, 1);
		} else if (!grounded) {
			if (bounce && !very_big_weapon) {
				if (throw_look_dir) {
                    if (body_rigidbody2D.velocity != Vector2.zero) {
                        // LookRotation of a 2D velocity gives Euler angles from which a z angle is
                        // rebuilt. The sign of the x term depends on facing and on whether the
                        // item was ejected, so the tip points along its path.
                        Vector3 rotation = Quaternion.LookRotation(body_rigidbody2D.velocity).eulerAngles;
						transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotation.y - (dir_x == -1 ? rotation.x : 360-rotation.x) * (ejected ? -1 : 1)));
                    }
				} else {
					// Spins around the action point at 720 degrees per second, or 1800 for SMALL.
					// The spin runs the other way when ejected.
					transform.RotateAround(action_point.transform.position, Vector3.forward * dir_x, (type == Type.SMALL ? 1800 : 720) * (ejected ? -1 : 1) * delta);
				}
			} else {
				// Without a bounce pending, the item eases back to its rest rotation at a rate of
				// 10, or 4 for very big weapons, scaled by delta.
				transform.rotation = Quaternion.Lerp(transform.rotation, initial_rotation, (very_big_weapon ? 4 : 10) * delta);
			}
		}

		// When an armed explosion animation finishes, a smoke grenade shows its sprite again and
		// starts emitting, and every other type breaks.
		if (explosion_animation != null && explosion_animation.gameObject.activeSelf && explosion_animation.ended) {
			if (type == Type.SMOKE) {
				sprite_renderer.enabled = true;
				Destroy(explosion_animation.gameObject);
				StartCoroutine(StartEmission());
			} else {
				DoBreak(false, false);
			}
		}

		if (particle_system != null && particle_system.isPlaying && poison_duration > 0) {
			CheckParticlePoison();
		}

		//Check weapon is on screen
		if (!grounded && owner == null && stay_on_screen) {
			Vector3 position = Camera.main.WorldToViewportPoint(transform.position);
			Vector2 old_speed = body_rigidbody2D.velocity;

			// Near the left edge (viewport x below 0.03) the item is moved back to 0.04 and sent
			// right. Release(true) gives it a fresh drop velocity, which is then replaced by the
			// old velocity with a positive x, so (-3, 2) becomes (3, 2). The right edge works the
			// same way mirrored.
			if (position.x < 0.03f) {
				position.x = 0.04f;
				transform.position = Camera.main.ViewportToWorldPoint(position);
				ground_box.transform.localScale = new Vector3(-1, 1, 1);
				Release(true);
				body_rigidbody2D.velocity = new Vector2(Mathf.Abs(old_speed.x), old_speed.y);
			} else if (position.x > 0.97f) {
				position.x = 0.96f;
				transform.position = Camera.main.ViewportToWorldPoint(position);
				ground_box.transform.localScale = new Vector3(1, 1, 1);
				Release(true);
				body_rigidbody2D.velocity = new Vector2(Mathf.Abs(old_speed.x) * -1, old_speed.y);
			}
		}

		// A broken weapon on the ground loses delta alpha per frame, fading out in about one
		// second. A smoke grenade fades only after being marked destroyed.
		if (grounded && current_life <= 0 && (destroyed || type != Type.SMOKE)) {
			Color color = sprite_renderer.material.color;
			color.a -= delta;
			sprite_renderer.material.color = color;
            if (shadow_maker != null) {
                shadow_maker.SetAlpha(color.a, true);
            }
		}
	}
	/// <summary>
	/// UpdateBoxes runs before CheckBottom so that the landing test compares against a current
	/// locked_y. CheckWalls runs only for a loose airborne weapon that has not already hit a
	/// diagonal.
	/// </summary>
	void FixedUpdate() {
		if (joint == null) {
			  return;
		}
		UpdateBoxes();
		CheckBottom();
		if (!grounded && collision_dir == 0 && owner == null) {
			CheckWalls();
		}
        if (owner == null && BossMouth.suction_characters_speed > 0) {
            // Boss suction moves the item and its ground box by the same amount so they stay
            // aligned. With suction_dir 1, speed 4, friction 2 and a 0.02 step, both move -0.04
            // each physics step.
            float speed = -BossMouth.suction_dir * (BossMouth.suction_characters_speed / BossMouth.suction_characters_ground_friction) * Time.fixedDeltaTime;
            transform.Translate (new Vector3 (speed, 0, 0));
            ground_box.transform.Translate(new Vector3 (speed, 0, 0));
        }

		// Safety check: keep the ground box out of walls
		if (grounded && !bounce && GameManager.scene_time > 1 && !GameManager.IsPlayingFatality()) {
			Vector2 from = ground_box.transform.position;
			from.y -= Global.ground_box_collider_size.y;
			// Casts 5 units down from just below the ground box against WallTop. On a hit, the
			// correction is the hit collider's y minus its height. Otherwise it casts 5 units up
			// from just above the box against WallBottom and uses that collider's y plus its
			// height.
			int nb_hits = Physics2D.LinecastNonAlloc(from, new Vector2(from.x, from.y - 5), security_hits, 1 << LayerMask.NameToLayer("WallTop"));
			float correction = 0f;
			if (nb_hits > 0) {
				correction = security_hits[0].collider.transform.position.y - security_hits[0].collider.bounds.size.y;
			} else {
				from.y += Global.ground_box_collider_size.y * 2;
				nb_hits = Physics2D.LinecastNonAlloc(from, new Vector2(from.x, from.y + 5), security_hits, 1 << LayerMask.NameToLayer("WallBottom"));
				correction = 0f;
				if (nb_hits > 0) {
					correction = security_hits[0].collider.transform.position.y + security_hits[0].collider.bounds.size.y;
				}
			}
			// Snaps the item, its ground box and locked_y to the corrected height, so the next
			// landing test uses the new floor.
			if (correction != 0f) {
				Transform grdb = ground_box.transform;
				Vector3 new_pos = new Vector2(from.x, correction);
				transform.position = new_pos;
				grdb.position = new_pos;
				locked_y = correction;
				Debug.Log("rustine weapon wall");
			}
		}
	}

	/// <summary>
	/// Runs after movement so the shadow, light, particle rotation, tint fade and hint layer follow
	/// this frame's final pose.
	/// </summary>
	void LateUpdate() {
		dir_x = (int)Mathf.Sign(ground_box.transform.localScale.x);

		if (shadow_maker != null) {
			// Uses the grounded animation's current sprite while it is shown. The height passed is
			// the item's y above its ground box.
			shadow_maker.Animate(grounded && grounded_animation != null && grounded_animation.gameObject.activeSelf ? grounded_animation.sprite_renderer.sprite : sprite_renderer.sprite, ground_box != null ? transform.position.y - ground_box.transform.position.y : 0f, dir_x, transform.rotation, ground_box != null ? ground_box.transform.localScale : Vector3.one);
		}
		if (weapon_light != null) {
			Vector3 weapon_rotation = transform.parent.localRotation.eulerAngles;
			// For a left-facing weapon, the light is mirrored by negating its y rotation and
			// tilting x by twice the weapon's z angle, which keeps the beam pointing the way the
			// weapon does.
			weapon_light.transform.localRotation = Quaternion.Euler (new Vector3(dir_x == -1 ?  360 - weapon_rotation.z * 2 : 0, (weapon_rotation.y + weapon_light_rotation.y) * dir_x, weapon_light_rotation.z));
		}
		if (type == Type.SMOKE && particle_system != null && particle_system.gameObject.activeSelf) {
			if (owner != null) {
				particle_system.transform.localRotation = Quaternion.Euler(Vector3.zero);
			} else {
				particle_system.transform.localRotation = Quaternion.Euler(particle_system_rotation);
			}
		}
		if (temp_material_smooth) {
			// Reads the Tint color of the last material on the renderer and adds delta to its
			// alpha, clearing the flag once it reaches 1.
			Color opacy = sprite_renderer.materials[sprite_renderer.materials.Length - 1].GetColor("Tint");
			opacy.a += GameManager.delta;
			if (opacy.a > 1) {
				opacy.a = 1;
				temp_material_smooth = false;
			}
			sprite_renderer.materials[sprite_renderer.materials.Length - 1].SetColor("Tint", opacy);
		}

		if (player_hint != null) {
			if (player_hint.IsActivated()) {
				if (GameManager.delirium_playing) {
					player_hint.Deactivate();
				}
			}
			player_hint.canvas_parent.sortingOrder = sprite_renderer.sortingOrder + 1;
		}
	}

	/// <summary>
	/// Keeps the item and its ground box consistent for the current state. On the ground the item
	/// follows the box's x, and while held the box sits under the item at the owner's floor height.
	/// In the air the box tracks the item's x at locked_y, and two scenes add a wind or suction
	/// drift to the velocity.
	/// </summary>
	void UpdateBoxes () {
		Vector2 item_pos = transform.position;
		Vector2 ground_pos = ground_box.transform.position;
		if (grounded) {
			locked_y = ground_box.transform.position.y;
		} else if (owner != null && owner.ground_box != null) {
			locked_y = owner.ground_box.transform.position.y;
		}

		// Destroys a loose item that has dropped far below its floor. With locked_y -1 and y -7.5,
		// the absolute-value difference is 1 - 7.5 = -6.5, which is below -6, so the item is
		// removed. At y -7 the difference is exactly -6 and the item stays.
		if (!joint.enabled && item_pos.y < locked_y && Mathf.Abs(locked_y) - Mathf.Abs(item_pos.y) < -6) {
			DoDestroy();
			return;
		}
		if (owner != null && owner.ground_box != null) {
			// The snap applies only while the weapon is parented directly to the action point, so
			// it resets its local offset and rotation there.
			if (transform.parent.name == "ActionPoint") {
				ground_box.transform.position = new Vector2(transform.position.x, owner.ground_box.transform.position.y);
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.Euler(Vector3.zero);
			}
		} else if (!grounded) {
			ground_box.transform.position = new Vector2(item_pos.x, locked_y);
			if (GameManager.current_scene == "Level 4-3") { // Wind
				body_rigidbody2D.velocity = new Vector2(body_rigidbody2D.velocity.x - Twilight.wind_force * (type == Type.EXPLOSIVE ? 0.2f : 1f) * Time.fixedDeltaTime, body_rigidbody2D.velocity.y);
			} else if (GameManager.current_scene == "Level 8-5") { // The Big Bang
				body_rigidbody2D.velocity = new Vector2(body_rigidbody2D.velocity.x - BossMouth.suction_dir * BossMouth.suction_characters_speed * Time.fixedDeltaTime, body_rigidbody2D.velocity.y);
			}
		} else {
			transform.position = new Vector2(ground_pos.x, item_pos.y);
		}
	}

	/// <summary>
	/// Decides when a falling item touches its floor. A held or rising item leaves the ground box
	/// still. A grounded item with a bounce pending is detached so it can fly. The floor is reached
	/// at or below locked_y, or within 0.005 of the ground box's y. The first contact after a
	/// release bounces the item, and the next contact settles it.
	/// </summary>
	protected void CheckBottom() {
		Vector3 velocity = GetComponent<Rigidbody2D>().velocity;
		if (owner != null || velocity.y > 0) {
			ground_box_rigidbody2D.velocity = Vector2.zero;
			return;
		}

		if (grounded) {
			if (joint.enabled) {
				if (bounce) {
					grounded = false;
					joint.enabled = false;
				} else {
					// A joint that has pulled the box within 0.02 counts as at rest, so the box is
					// held still and the landing logic is skipped.
					if (joint.distance <= 0.02f) {
						ground_box_rigidbody2D.velocity = Vector2.zero;
						return;
					}
				}
			}
		}
		Vector2 current_pos = transform.position;
		if (current_pos.y <= locked_y || current_pos.y <= ground_box.transform.position.y + 0.005f) {
			grounded = true;
			// Settling: the item turns kinematic, keeps its horizontal speed, resets rotation and
			// collider size, and updates its sprite. An item with exactly zero life and no broken
			// prefab, other than smoke, starts its delayed removal.
			if (!bounce) {
				slide_speed = velocity.x / 2;
				joint.enabled = true;
				body_rigidbody2D.velocity = new Vector2(velocity.x, 0);
				ground_box_rigidbody2D.velocity = Vector2.zero;
				ejected = false;
				body_rigidbody2D.isKinematic = true;
				transform.rotation = initial_rotation;
				collision_dir = 0;
				ground_box_collider.size = ground_box_collider_size;
				if (current_life == 0 && broken_weapon == null && type != Type.SMOKE) {
					StartCoroutine(Disappear());
				}
				CheckSprite();
			} else {
				// Bounce velocity: x is divided by 1.9 and y is reversed and divided by 2.8, so
				// (3.8, -5.6) becomes (2, 2). Clearing bounce makes the next contact settle.
				body_rigidbody2D.velocity = new Vector2(velocity.x / 1.9f, -velocity.y / 2.8f);
				bounce = false;
				ejected = false;
				owner = null;
				SetTaker(null);
				if (current_life > 0 || type != Type.SMALL) {
					PlaySound(Soundbank.fall_sound);
				}
				if (fall_detection_zone != null) {
					fall_detection_zone.Land();
				}
				if (!throw_look_dir) {
					// Euler z is in the range 0 to 360. Both branches map z to 360 - z, so a
					// right-facing item at 270 becomes 90 and a left-facing item at 45 becomes
					// 315. This mirrors the spin so the item lands upright for its facing.
					Vector3 new_rotation = transform.rotation.eulerAngles;
					if (new_rotation.z >= 180 && transform.localScale.x > 0) {
						new_rotation.z = 360 - new_rotation.z;
					} else if (new_rotation.z <= 180 && transform.localScale.x < 0) {
						new_rotation.z += (180 - new_rotation.z) * 2;
					}
					transform.rotation = Quaternion.Euler (new_rotation);
				}
				if (ignore_next_collision) {
					// Don't take damage on non-unique normal throw on floor
					ignore_next_collision = false;
				} else {
					StartCoroutine (TakeDamage(true));
				}
			}
		}
	}

	/// <summary>
	/// Casts horizontally along the ground box's row, from 1 unit behind to 0.5 ahead in the
	/// direction of the x velocity. A zero velocity counts as moving right, because Mathf.Sign
	/// returns 1 for 0. Every hit on WallTop, WallBottom or Destructible is examined.
	/// </summary>
	void CheckWalls() {
		Vector2 velocity;
		velocity = body_rigidbody2D.velocity;
		Vector2 from = ground_box.transform.position;
		int layer_mask = 1 << LayerMask.NameToLayer("WallTop") | 1 << LayerMask.NameToLayer("WallBottom") | 1 << LayerMask.NameToLayer("Destructible");
		int nb_hits = Physics2D.LinecastNonAlloc(new Vector2(from.x-Mathf.Sign(velocity.x), from.y), new Vector2(from.x+Mathf.Sign(velocity.x)*0.5f,from.y),global_hits,layer_mask);
		for (int i = 0; i < nb_hits; ++i)
		{
            RaycastHit2D hit = global_hits[i];
			if (hit.collider == null)
                continue;
			Destructible destructible = hit.collider.gameObject.GetComponent<Destructible>();
			Diagonal diagonal = hit.collider.gameObject.GetComponent<Diagonal>();

			//If there is a breakable obstacle on the road
			if (destructible != null && destructible.IsBreakable() && ejected && collision_dir == 0)
			{
				destructible.TakeDamageAtPosition(damage, true, true, transform.position, ground_box.transform.position);
				TakeDamage();
			}
			// A diagonal reverses the x velocity and scales it by the diagonal's factor, so 4 with
			// factor 0.5 becomes -2. It then flips the facing and records collision_dir, which
			// blocks further wall checks until landing.
			if (diagonal != null && collision_dir == 0) {
				collision_dir = (int)Mathf.Sign(velocity.x);
				velocity.x *= -1 * diagonal.collision_factor;
				body_rigidbody2D.velocity = velocity;
				Flip();
			}
		}
	}

	/// <summary>
	/// Applies one sorting order to the sprite and to every animation renderer, so swapping between
	/// them never changes the draw order.
	/// </summary>
	public void SetSortingOrder(int order) {
		sprite_renderer.sortingOrder = order;
		if (grounded_animation != null) {
			grounded_animation.GetComponent<Renderer>().sortingOrder = order;
		}
		if (explosion_animation != null) {
			explosion_animation.GetComponent<Renderer>().sortingOrder = order;
		}
		if (taken_animation != null) {
			taken_animation.GetComponent<Renderer>().sortingOrder = order;
		}
	}

	/// <summary>
	/// Pickup test for a weapon resting on the floor. IsFreeAir below is the catch test for one in
	/// mid-bounce. Both require an unowned weapon with life left that is either unreserved or
	/// reserved by the asking character.
	/// </summary>
	public bool IsFree(Character c) {
		return can_be_taken && owner == null && grounded && !bounce && current_life > 0 && (taking == null || taking == c);
	}
	public bool IsFreeAir(Character c) {
		return can_be_taken && owner == null && !grounded && bounce && current_life > 0 && (taking == null || taking == c);
	}

    /// <summary>
    /// Armor drops at once, and every other type drops after t seconds.
    /// </summary>
    IEnumerator ReleaseDestroyed(float t) {
		if (type != Type.ARMOR) {
			yield return new WaitForSeconds(t);
		}
		Release(true);
	}

	/// <summary>
	/// Detaches the weapon from its owner. With drop set, it launches the weapon using drop_speed,
	/// and without drop it marks the weapon grounded. The owner's action-point rotation is read
	/// before SetOwner unparents the weapon, and SMALL weapons keep a zero angle. For example,
	/// drop_speed (2, 6) at mass 2 facing left gives (-2, 3) before the random factors of 0.5 to
	/// 1.5 and the hard-drop factor of 1.5 on y.
	/// </summary>
	public void Release(bool drop = true) {
		Vector3 old_rotation = Vector3.zero;
		if (owner != null && drop && type != Type.SMALL) {
			old_rotation = owner.action_point.transform.rotation.eulerAngles;
		}

		last_owner = null;
		SetOwner(null);
		transform.rotation = Quaternion.Euler(new Vector3(0, 0, dir_x == 1 ? old_rotation.z : 360 - old_rotation.z));

		ejected = false;
		if (drop) {
			Vector2 speed = drop_speed;
			speed.x *= dir_x;
			speed.y /= body_rigidbody2D.mass;
			if (random_ejection) {
				speed.x *= Random.Range(0.5f, 1.5f);
				speed.y *= Random.Range(0.5f, 1.5f);
			}
			if (drop_hard) {
				drop_hard = false;
				speed.y *= 1.5f;
			}
			body_rigidbody2D.velocity = speed;
		} else {
			grounded = true;
		}

		// A left-facing gun gets its scale reset and, when dropped, its velocity replaced by
		// drop_speed with x negated. This replaces the speed computed above, including the mass
		// division and the random factors.
		if (type == Type.GUN && dir_x == -1) {
			transform.localScale = initial_scale;
			if (drop) {
				Vector2 speed = drop_speed;
				speed.x *= -1;
				body_rigidbody2D.velocity = speed;
			}
		}
		CheckSprite();
	}

	/// <summary>
	/// Sets the held weapon down in place rather than dropping it. It reads the owner's facing
	/// first, so an owner must be set. The item is placed 40 percent of its sprite width ahead of
	/// the ground box, so a width of 1.5 facing left moves it by -0.6. Re-enabling the joint and
	/// clearing bounce makes it settle at once.
	/// </summary>
	public void PutDown() {
		int owner_dir = owner.dir_x;
		Release(false);
		grounded = true;
		joint.enabled = true;
		bounce = false;
		if (ground_box != null) {
			Transform ground_transform = ground_box.transform;
			float x = ground_box.transform.position.x + (very_big_weapon ? 0f : (owner_dir * sprite_renderer.sprite.bounds.size.x) * 0.4f);
			Vector2 ground_pos = new Vector2(x, ground_box.transform.position.y);
			transform.position = ground_pos;
			ground_transform.position = ground_pos;
			ground_box_collider.size = ground_box_collider_size;
		}
		transform.rotation = initial_rotation;
		body_rigidbody2D.isKinematic = true;
		CheckSprite();
	}

	/// <summary>
	/// Places a weapon freshly spawned from something with full life and launches it. A non-unique
	/// weapon skips damage on its first bounce. In Level 8-3, big weapons are released without a
	/// drop. Big weapons start upright and the others at 90 degrees, and the grounded animation is
	/// hidden so the plain sprite shows in flight.
	/// </summary>
	public void SpawnEject(Vector3 position) {
		ignore_next_collision = !unique;
		current_life = life;
		Release(GameManager.current_scene != "Level 8-3" || !IsBig());
		transform.position = position;
		transform.rotation = Quaternion.Euler(new Vector3(0, 0, IsBig() ? 0 : 90));
		CheckSprite();
		if (grounded_animation != null) {
			grounded_animation.gameObject.SetActive(false);
			sprite_renderer.enabled = true;
		}
	}

	public void SpawnEjectHard(Vector3 position, bool add_random_ejection = false) {
		drop_hard = true;
		if (add_random_ejection) {
			random_ejection = true;
		}
		SpawnEject(position);
	}

	/// <summary>
	/// Flips when the sign of the ejection's x is not equal to -dir_x, so the weapon always ends up
	/// facing opposite to its flight. For example, dir_x 1 with ejection (5, 2) flips to dir_x -1.
	/// </summary>
	public void ForceEjection(Vector2 ejection) {
		if (Mathf.Sign(ejection.x) != -dir_x) {
			Flip();
		}
		body_rigidbody2D.velocity = ejection;
	}

	/// <summary>
	/// Also marks the weapon as thrown and bouncing and reveals the explosion animation, which arms
	/// a grenade-style weapon.
	/// </summary>
	public void ForceEjectionWithActivation(Vector2 ejection) {
		ForceEjection(ejection);
		PlaySound(Soundbank.throw_sound);
		ejected = true;
		bounce = true;
		if (explosion_animation != null) {
			explosion_animation.gameObject.SetActive(true);
			sprite_renderer.enabled = false;
		}
	}

	public Character GetTaker() {
		return taking;
	}

	public void SetTaker(Character c) {
		taking = c;
	}

	/// <summary>
	/// Central ownership switch. It clears any reservation and disables the joint, because a held
	/// or airborne weapon is never grounded. Releasing, or passing a weapon with no life left,
	/// restores the default visuals, reparents the weapon beside its ground box while keeping its
	/// world position, sets the scale from dir_x, and makes it dynamic with a bounce pending.
	/// Taking the weapon snaps it to the owner's action point, makes it kinematic and attaches it
	/// via MakeJoin.
	/// </summary>
	public void SetOwner(Character character, bool do_sync = true) {
		taking = null;
		owner = character;
		if (joint != null) {
			joint.enabled = false;
		}
		if (owner == null || current_life <= 0) {
			if (CanBeHold()) {
				audio_manager.StopSound(Soundbank.stab_sound);
			}
			if (current_life > 0) {
				if (explosion_animation == null || !explosion_animation.gameObject.activeSelf) {
					if (taken_animation != null) {
						taken_animation.gameObject.SetActive(false);
						sprite_renderer.enabled = true;
					} else {
						sprite_renderer.sprite = default_sprite;
					}
				}
			}
			if (ground_box != null) {
				sprite_renderer.sortingOrder = -(int)(ground_box.transform.position.y*100);
				transform.SetParent(ground_box.transform.parent, true);
				Transform ground_temp1 = ground_box.transform;
				Vector3 scale_temp = new Vector3 (dir_x * initial_scale.x, initial_scale.y, 1);
				transform.localScale = scale_temp;
				ground_temp1.localScale = scale_temp;
			}
			transform.rotation = Quaternion.Euler(Vector3.zero);
			bounce = true;
			body_rigidbody2D.isKinematic = false;
		} else {
			ignore_next_collision = false;
			transform.position = owner.action_point.transform.position;
			ground_box.transform.position = owner.action_point.transform.position;
			bounce = false;
			body_rigidbody2D.isKinematic = true;
			if (player_hint != null) {
				player_hint.Deactivate();
			}
			MakeJoin();
		}
	}

	/// <summary>
	/// Attaches the weapon to the character without clearing a reservation or restoring visuals for
	/// a release.
	/// </summary>
	public void ForceOwner(Character character) {
		owner = character;
		joint.enabled = false;
		bounce = false;
		body_rigidbody2D.isKinematic = true;
		MakeJoin();
	}

	/// <summary>
	/// Switches to the held visuals and parents the weapon to the owner's action point with zero
	/// offset. The scale is reset to the positive initial scale, so the owner's own flip orients
	/// the weapon.
	/// </summary>
	private void MakeJoin() {
		if (grounded_animation != null) {
			grounded_animation.gameObject.SetActive(false);
		}
		if (taken_animation != null) {
			taken_animation.gameObject.SetActive(true);
			sprite_renderer.enabled = false;
		} else {
			sprite_renderer.sprite = taken_sprite;
			if (explosion_animation == null || !explosion_animation.gameObject.activeSelf) {
				sprite_renderer.enabled = true;
			}
		}
		transform.SetParent(owner.action_point.transform, true);
		transform.localPosition = Vector3.zero;
		transform.localScale = initial_scale;
	}

	/// <summary>
	/// Hands a broken replacement to the owner through PrepareTakeWeapon, or drops it when there is
	/// no owner.
	/// </summary>
	private void AffectNewWeapon(Weapon new_weapon) {
		if (owner != null) {
			owner.PrepareTakeWeapon(new_weapon);
		} else {
			new_weapon.Release(true);
		}
	}

	/// <summary>
	/// Throws in direction dir (+1 or -1). throw_speed (6, 3) thrown left while charged gives (-12,
	/// 3). SetOwner(null) leaves a bounce pending, and the ground collider is widened by the air
	/// coefficient until landing. ActiveEjection informs the fall detection zone one frame later. A
	/// grenade-style weapon is armed by showing its explosion animation.
	/// </summary>
	public void Throw(int dir) {
		last_owner = owner;
		SetOwner(null);
		ground_box.transform.localScale = new Vector3(dir * initial_scale.x, initial_scale.y, initial_scale.z);
		Vector2 speed = throw_speed;
		speed.x *= dir * (charged ? 2f : 1f);
		body_rigidbody2D.velocity = speed;
		ejected = true;
		PlaySound(Soundbank.throw_sound);
		if (fall_detection_zone != null && last_owner != null) {
			fall_detection_zone.SetLauncher(last_owner);
		}
		CheckSprite();
		ground_box_collider.size = new Vector2(ground_box_collider.size.x * Global.box_collider_air_coeff, ground_box_collider.size.y);
		StartCoroutine(ActiveEjection());
		if (explosion_animation != null) {
			explosion_animation.gameObject.SetActive(true);
			sprite_renderer.enabled = false;
		} else if (type == Type.FLASHBANG) {
			current_life = 1f; // for the level flashbang explosion
		}
	}

	/// <summary>
	/// Keeps the weapon's current rotation across SetOwner, which would otherwise zero it, and uses
	/// the given force instead of throw_speed.
	/// </summary>
	public void ThrowUp(int dir, Vector2 force) {
		last_owner = owner;
		Quaternion rotation = transform.rotation;
		SetOwner(null);
		transform.rotation = rotation;
		ground_box.transform.localScale = new Vector3(dir * initial_scale.x, initial_scale.y, initial_scale.z);
		body_rigidbody2D.velocity = force;
		ejected = true;
		PlaySound(Soundbank.throw_sound);
		if (fall_detection_zone != null && last_owner != null) {
			fall_detection_zone.SetLauncher(last_owner);
		}
		CheckSprite();
		ground_box_collider.size = new Vector2(ground_box_collider.size.x * Global.box_collider_air_coeff, ground_box_collider.size.y);
		StartCoroutine(ActiveEjection());
		if (explosion_animation != null) {
			explosion_animation.gameObject.SetActive(true);
			sprite_renderer.enabled = false;
		} else if (type == Type.FLASHBANG) {
			current_life = 1f; // for the level flashbang explosion
		}
	}

	/// <summary>
	/// Launch without a thrower, so no launcher is recorded. The facing follows the sign of
	/// force.x, and zero counts as right. The airborne flags are set directly, so the call also
	/// works on a weapon that is not held.
	/// </summary>
	public void ThrowWithForce(Vector2 force) {
		last_owner = null;
		SetOwner(null);
		ground_box.transform.localScale = new Vector3((force.x != 0 ? Mathf.Sign(force.x) : 1) * initial_scale.x, initial_scale.y, initial_scale.z);
		body_rigidbody2D.velocity = force;
		grounded = false;
		joint.enabled = false;
		bounce = true;
		ejected = true;
		PlaySound(Soundbank.throw_sound);
		CheckSprite();
		ground_box_collider.size = new Vector2(ground_box_collider.size.x * Global.box_collider_air_coeff, ground_box_collider.size.y);
		StartCoroutine(ActiveEjection());
		if (explosion_animation != null) {
			explosion_animation.gameObject.SetActive(true);
			sprite_renderer.enabled = false;
		} else if (type == Type.FLASHBANG) {
			current_life = 1f; // for the level flashbang explosion
		}
	}

	IEnumerator ActiveEjection() {
		yield return new WaitForEndOfFrame();
		// On laisse le temps de changer de frame avant le contact de l'ejection pour laisser le temps ? l'anim de jeter l'item
		if (fall_detection_zone != null) {
			fall_detection_zone.Ejection(Vector2.zero);
		}
	}

	/// <summary>
	/// Marks the weapon as thrown and bouncing without changing its velocity.
	/// </summary>
	public void ForceEjection() {
		ejected = true;
		bounce = true;
		if (fall_detection_zone != null) {
			fall_detection_zone.ForceEjection(Vector2.zero);
		}
	}

	public void ForceActivation() {
		// Force l'anim d'explosion m?me si le joueur n'a pas vis? sur le sprite
		if (explosion_animation != null) {
			explosion_animation.gameObject.SetActive(true);
			sprite_renderer.enabled = false;
		}
	}

    /// <summary>
    /// Turning the joint back on ends the airborne state. When the caller attaches the weapon right
    /// after, SetOwner disables the joint again.
    /// </summary>
    private void EndEjected()
    {
        ejected = false;
        joint.enabled = true;
        if (fall_detection_zone != null)
        {
            fall_detection_zone.Land();
            fall_detection_zone.ResetLauncher();
        }
    }

	/// <summary>
	/// Passing a SMALL weapon between two different players counts toward the knife-pass stat
	/// before the catcher takes it.
	/// </summary>
	public void Catched(Character catcher) {
		bounce = false;
		EndEjected();

		if (type == Type.SMALL && last_owner != null && catcher != null && last_owner != catcher && last_owner.IsPlayer() && catcher.IsPlayer()) {
			Toolbox.AddStat(GameStats.StatType.PLAYER_KNIFE_PASS);
			Toolbox.CheckAchievement(GameAchievements.AchievementType.DONT_PLAY_WITH_KNIVES);
		}
		SetOwner(catcher);
		Toolbox.AddStat(GameStats.StatType.WEAPON_CATCHED);
	}

    public bool CanBeCharged() {
		return type == Type.DEFAULT || type == Type.BIG || type == Type.BIG_CUT;
    }

    public void Charge() {
        charged = true;
    }

    /// <summary>
    /// Clears the weapon_thrown reference on the last thrower, if any.
    /// </summary>
    public void ResetEjection() {
        if (last_owner != null)
            last_owner.weapon_thrown = null;
    }

    public void TakeDamage() {
        StartCoroutine (TakeDamage(false));
    }

    public void TakeFocusDamage() {
		StartCoroutine (TakeDamage(false, true));
    }
	
	/// <summary>
	/// Removes one life per hit and breaks the weapon at zero. The call returns at once when life
	/// is exactly zero or the weapon is indestructible. A non-unique small weapon ignores floor
	/// hits. A held-type weapon in the air waits 0.2 seconds first. Floor hits set has_missed,
	/// which blocks the sniper achievement for guns. Any hit on a smoke grenade starts its smoke.
	/// </summary>
	public IEnumerator TakeDamage(bool damaged_grounded, bool on_focus = false) {
		if (current_life == 0 || indestructible) {
			yield break;
		}
		charged = false;
		collision_dir = 0;
		if (damaged_grounded && !unique && IsSmall()) {
			yield break;
		}
		took_hit = true;

		if (CanBeHold() && !grounded) {
			yield return new WaitForSeconds(0.2f);
		}
		if (owner != null && damage_particle_system != null && !damaged_grounded) {
			damage_particle_system.Play();
		}
		if (damaged_grounded) {
			has_missed = true;
		}
        current_life--;

		if (type == Type.SMOKE) {
			if (explosion_animation != null) {
				explosion_animation.gameObject.SetActive(true);
				sprite_renderer.enabled = false;
			} else {
				StartCoroutine(StartEmission());
			}
		}
		if (current_life <= 0f) {
            if (IsGun() && !has_missed && owner != null && owner.IsPlayer()) {
				Toolbox.AddStat (GameStats.StatType.NO_WEAPON_MISS);
				Toolbox.CheckAchievement(GameAchievements.AchievementType.SNIPER);
			}
			DoBreak(damaged_grounded, on_focus);
		}
	}
	
	/// <summary>
	/// Sets life to 1, so IsBreakable becomes true and the next hit breaks the weapon.
	/// </summary>
	public void TakeBreakDamage() {
        indestructible = false;
        current_life = 1;
    }

    /// <summary>
    /// Breaks the weapon at once. It stops its motion and zeroes its life. Weapons with a life of
    /// 999 or more are never affected.
    /// </summary>
    public void TakeFullDamage() {
		if (life >= 999) {
			return;
		} // Dont break weapon in armory
		indestructible = false;
        body_rigidbody2D.velocity = Vector2.zero;
        current_life = 0;
		CheckSprite();
        DoBreak(grounded, false);
        StartCoroutine(Disappear());
    }

	/// <summary>
	/// Handles breaking. The break sound depends on the audio category and on whether the weapon is
	/// a poison or fire bottle, and is skipped for hats, SMALL weapons, guns and focus hits. With a
	/// broken prefab, the weapon is replaced and removed after 5 seconds. Without one, the weapon
	/// plays particles or stops its smoke, plays a ground or air explosion, and applies its type's
	/// effect.
	/// </summary>
	public void DoBreak(bool damaged_grounded, bool on_focus) {
		//Handle Sfx
		if (!is_hat && type != Type.SMALL && !IsGun() && !on_focus) {
			if (audio_manager.category == Soundbank.Category.CHEMIST_BOTTLE) {
				if (poison_duration > 0) {
					PlaySound(Soundbank.break_poison_sound);
				} else if (fire_duration > 0) {
					PlaySound(Soundbank.break_fire_sound);
				} else {
					PlaySound(Soundbank.break_sound);
				}
			} else if (audio_manager.category != Soundbank.Category.CAN && audio_manager.category != Soundbank.Category.TURD && audio_manager.category != Soundbank.Category.SUNGLASSES) {
				PlaySound(Soundbank.break_sound);
			}
		}
		if (broken_weapon != null) {
			GameObject new_parent = Instantiate(broken_weapon);
			Weapon new_weapon = new_parent.transform.GetComponentInChildren<Weapon>();
			// A held weapon's replacement goes straight to the same owner. A loose one copies this
			// weapon's pose: a bouncing weapon's replacement is dropped with a life of 1, and
			// otherwise the replacement keeps this weapon's velocity and falls without bouncing.
			if (owner != null) {
				new_weapon.SetOwner(owner);
				AffectNewWeapon(new_weapon);
				new_weapon.sprite_renderer.sortingOrder = sprite_renderer.sortingOrder;
			} else {
				new_weapon.ground_box.transform.position = ground_box.transform.position;
				new_weapon.transform.position = transform.position;
				new_weapon.transform.rotation = transform.rotation;
				new_weapon.transform.localScale = transform.localScale;
				if (bounce) {
					new_weapon.Release(true);
					new_weapon.life = 1f;
					new_weapon.current_life = 1f;
				} else {
					new_weapon.GetComponent<Rigidbody2D>().velocity = body_rigidbody2D.velocity;
					new_weapon.GetComponent<Rigidbody2D>().isKinematic = false;
					new_weapon.joint.enabled = false;
					new_weapon.bounce = false;
					new_weapon.grounded = false;
				}
			}
			EmitParticles();
			StartCoroutine(LaunchDestroy());
		} else {
			current_life = 0;
			CheckSprite();
			if (type == Type.SMOKE && particle_system != null) {
				StopEmission();
			} else {
				EmitParticles();
			}
			if (grounded) {
				LaunchGroundExplosion();
			} else {
				LaunchExplosion();
			}
			
			if (type == Type.SMALL) {
				if (damaged_grounded) {
					StartCoroutine(Disappear());
				} else {
					StartCoroutine(LaunchDestroy());
				}
			} else if (type == Type.EXPLOSIVE) {
				// Blast over shoot_range. Each character takes damage_charge divided by its
				// distance, with the distance floored at 1: damage_charge 5 at distance 2.5 gives
				// 2, and at 0.4 it gives 5. Non-players inside Global.body_explosion_radius are
				// blown apart instead. Other live weapons, except explosives and smoke grenades,
				// break outright.
				Collider2D[] overlaps = Physics2D.OverlapCircleAll(ground_box.transform.position, shoot_range, 1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Collectible"));
				
				foreach (Collider2D overlap in overlaps) {
					Character char_script = overlap.transform.parent.GetComponentInChildren<Character>();
					Weapon weapon_script = overlap.transform.parent.GetComponentInChildren<Weapon>();
					if (char_script != null) {
						float distance = Vector2.Distance(ground_box.transform.position, char_script.ground_box.transform.position);
						float coeff = damage_charge / (distance > 1.0f ? distance : 1.0f);
						if (distance < Global.body_explosion_radius && !char_script.IsPlayer()) {
							char_script.ExplodeWithWeapon((int)Mathf.Sign(ground_box.transform.position.x - char_script.ground_box.transform.position.x), true, false);
						} else {
							char_script.HurtExplosion(ground_box.transform.position, eject_break);
							char_script.Damage(coeff);
						}
					} else if (weapon_script != null) {
						if (weapon_script != this && weapon_script.GetLife() > 0 && weapon_script.type != Type.EXPLOSIVE && weapon_script.type != Type.SMOKE) {
							weapon_script.TakeFullDamage();
						}
					}
				}
				GameManager.CheckDeadBodies(ground_box.transform.position);
				transform.rotation = Quaternion.Euler(Vector3.zero);

				Shake(CameraShake.ShakeType.EXPLOSION);
				camera_zoom.Pulse();
				current_life = 0;
				StartCoroutine(LaunchDestroy());
			} else if (type == Type.FLASHBANG) {
				// The flash is stronger or weaker depending on whether a player threw the
				// flashbang. Every grounded, unpunched enemy that is not of AI type CRS is
				// stunned.
				camera_zoom.ActivateFlash(last_owner != null && last_owner.IsPlayer() ? Global.flash_player_opacity : Global.flash_enemy_opacity);
				List<Enemy> enemies = GameManager.GetEnemies();
				if (enemies.Count > 0) {
					foreach (Enemy enemy in enemies) {
						if (enemy.ai_type != AI.Type.CRS && !enemy.punched && enemy.grounded) {
							enemy.DoStunned(Global.flashbang_stun_duration);
						}
					}
				}
				Soundbank.Instance.ChangeSnapshot(Soundbank.SnapshotType.FLASHBANG);
			}
			if (destroy_immediate) {
				Color color = sprite_renderer.material.color;
				color.a = 0f;
				sprite_renderer.material.color = color;
				shadow_maker.Deactivate();
			}
			// A punched owner lets go of the broken weapon.
			if (owner != null && owner.punched) {
				Release(true);
			}
		}
		Toolbox.AddStat (GameStats.StatType.WEAPON_BREAK);
	}

	/// <summary>
	/// Picks the visible sprite or animation for the current life, ownership and ground state. It
	/// does nothing once the weapon is marked destroyed or while an armed explosion animation is
	/// showing. A broken weapon shows its broken sprites, and the held variant is used while it is
	/// owned. An intact weapon resting on the floor shows the grounded animation one layer above
	/// the sprite, and the hint appears only in Level 1-1.
	/// </summary>
	void CheckSprite () {
		if (destroyed || (explosion_animation != null && explosion_animation.gameObject.activeSelf)) {
			return;
		}
		sprite_renderer.sortingOrder = -(int)(ground_box.transform.position.y*100);
		if (current_life <= 0f && broken_sprite != null) {
			if (grounded && grounded_animation != null) {
				sprite_renderer.enabled = true;
				grounded_animation.gameObject.SetActive(false);
			}
			if (owner != null && broken_taken_sprite != null) {
				sprite_renderer.sprite = broken_taken_sprite;
			} else if (broken_sprite != null) {
                sprite_renderer.sprite = broken_sprite;
			}
			if (player_hint != null) {
				player_hint.Deactivate();
			}
		} else {
			if (punch_animation != null) {
				punch_animation.ForceEnd();
				punch_animation.enabled = false;
			}
			if (taken_animation != null) {
				taken_animation.gameObject.SetActive(false);
			}
			if (grounded && !bounce && grounded_animation != null) {
				sprite_renderer.enabled = false;
				grounded_animation.gameObject.SetActive(true);
				grounded_animation.GetComponent<Renderer>().sortingOrder = sprite_renderer.sortingOrder + 1;
				if (player_hint != null && GameManager.current_scene == "Level 1-1") {
					player_hint.Activate(gameObject);
				}
			} else {
				sprite_renderer.sprite = default_sprite;
				sprite_renderer.enabled = true;
				if (player_hint != null) {
					player_hint.Deactivate();
				}
			}
		}
	}

    /// <summary>
    /// The CameraShake lookup is done on first use and cached.
    /// </summary>
    protected void Shake(CameraShake.ShakeType shake_type) {
		if (camera_shake == null) {
			camera_shake = Camera.main.GetComponent<CameraShake>();
		}
		camera_shake.Shake(shake_type);
	}
	
	public void ChangeShadowType(bool reflection) {
        if (shadow_maker != null) {
            shadow_maker.ChangeReflection(reflection, reflection ? sprite_renderer.material : null);
			shadow_maker.SetMirrorMaterial(sprite_renderer.material);
        }
    }

	/// <summary>
	/// Places the particles on the weapon and makes the sign of their start speed match the facing,
	/// so 4 becomes -4 when facing left. The particles draw at the weapon's order on the Characters
	/// layer. A poison weapon restarts its tick timer, so its first gas check comes a full tick
	/// later.
	/// </summary>
	private void EmitParticles() {
        if(particle_system == null) {
            return;
        }
		particle_system.transform.position = transform.position;
		if (Mathf.Sign(particle_system.startSpeed) != dir_x) {
			particle_system.startSpeed *= dir_x;
		}
		particle_system.GetComponent<Renderer>().sortingLayerName = "Characters";
		particle_system.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder;
		particle_system.Emit(particle_quantity);
		if (poison_duration > 0) {
			gas_timer = Global.teargas_tick;
		}
	}

    //Version For Smoke Grenade
    private IEnumerator StartEmission() {
		particle_system.transform.position = transform.position;
		if (Mathf.Sign(particle_system.startSpeed) != dir_x) {
			particle_system.startSpeed *= dir_x;
		}
        particle_system.GetComponent<Renderer>().sortingOrder = sprite_renderer.sortingOrder + 1;
		particle_system.Play();
		if (type == Type.SMOKE) {
			emitter_audio_source = audio_manager.PlaySound(Soundbank.emit_sound, audio_manager.category, Character.Name.NONE, false, false);
		}
        yield return new WaitForSeconds(particle_system.duration);
        particle_system.Stop();
		if (owner != null) {
			Release(true);
			can_be_taken = false;
			ignore_next_collision = true; // dont break weapon on ground
		}
		yield return new WaitForSeconds(particle_system.startLifetime);
		
		//Destroy the weapon
		current_life = 0;
		if (explosion_animation != null) {
			sprite_renderer.enabled = true;
			Destroy(explosion_animation.gameObject);
		}
        StartCoroutine(Disappear());
	}

	/// <summary>
	/// Stops the smoke early and schedules removal, restoring the plain sprite if an explosion
	/// animation remained.
	/// </summary>
	public void StopEmission() {
		if (particle_system != null) {
			particle_system.Stop();
		}
		if (explosion_animation != null) {
			sprite_renderer.enabled = true;
			Destroy(explosion_animation.gameObject);
		}
		StopCoroutine("StartEmission");
		StartCoroutine(Disappear());
	}

	/// <summary>
	/// Only fires while the weapon is held. Guns emit a bullet from the BloodEmitter object, which
	/// is found by name once and cached. The shot effect spawns 0.5 units ahead of the action
	/// point, mirrored to the owner's facing.
	/// </summary>
	public void LaunchEffect () {
		if (owner == null) {
			return;
		}
		if (IsGun()) {
			if (blood_emitter == null) {
				blood_emitter = GameObject.Find("BloodEmitter").GetComponent<BloodEmitter>();
			}
			blood_emitter.EmitBullet(transform.position, owner.dir_x);
		}
		if (shot_effect == null) {
			return;
		}
		GameObject new_parent = Instantiate(shot_effect);
		Vector2 new_pos = owner.action_point.transform.position;
		new_pos.x += owner.dir_x*0.5f;
		new_parent.transform.position = new_pos;
		Vector3 scale = Vector3.one;
		scale.x = owner.dir_x;
		new_parent.transform.localScale = scale;
	}

	public void LaunchVerticalEffect () {
		if (shot_vertical_effect == null || owner == null) {
			return;
		}
		GameObject new_parent = Instantiate(shot_vertical_effect);
		new_parent.transform.position = owner.action_point.transform.position;
		Vector3 scale = Vector3.one;
		scale.x = owner.dir_x;
		new_parent.transform.localScale = scale;
	}

	/// <summary>
	/// Restarts the punch animation only after its previous run has ended, showing the main sprite
	/// in place of the held animation.
	/// </summary>
	public void LaunchPunchEffect() {
		if (punch_animation != null) {
			punch_animation.enabled = true;
			if (punch_animation.ended) {
				if (taken_animation != null) {
					taken_animation.gameObject.SetActive(false);
				}
				sprite_renderer.enabled = true;
				punch_animation.Reset();
			}
		}
	}

	/// <summary>
	/// Spawns the air explosion mirrored to the facing and sorted by floor y. When the riot gray
	/// material exists, the explosion is tinted black.
	/// </summary>
	void LaunchExplosion () {
		if (explosion_effect == null) {
			return;
		}
		GameObject new_parent = Instantiate(explosion_effect);
		new_parent.transform.position = transform.position;
		Vector3 scale = Vector3.one;
		scale.x = dir_x;
		new_parent.transform.localScale = scale;
		if (new_parent.GetComponent<SpriteRenderer>() != null) {
			if (RiotManager.gray_material != null) {
				new_parent.GetComponent<SpriteRenderer>().material.color = new Color(0, 0, 0, 1);
			}
			new_parent.GetComponent<SpriteRenderer>().sortingOrder = (int)(ground_box.transform.position.y*-100);
		}
	}

	/// <summary>
	/// The lingering ground effect spawns only once, because the field is nulled after use.
	/// </summary>
	void LaunchGroundExplosion () {
		if (explosion_ground_stay_effect != null) {
			GameObject new_parent_bis = Instantiate(explosion_ground_stay_effect);
			new_parent_bis.transform.position = transform.position;
			explosion_ground_stay_effect = null;
		}
		if (explosion_ground_effect == null) {
			return;
		}
		GameObject new_parent = Instantiate(explosion_ground_effect);
		new_parent.transform.position = transform.position;
		Vector3 scale = Vector3.one;
		scale.x = dir_x;
		new_parent.transform.localScale = scale;
		if (new_parent.GetComponent<SpriteRenderer>() != null) {
			if (RiotManager.gray_material != null) {
				new_parent.GetComponent<SpriteRenderer>().material.color = new Color(0, 0, 0, 1);
			}
			new_parent.GetComponent<SpriteRenderer>().sortingOrder = (int)(ground_box.transform.position.y*-100);
		}
	}
	
    /// <summary>
    /// Deflection by a character. The weapon is relaunched in that character's facing and that
    /// character becomes the last owner. The speed doubles only if the weapon was already charged,
    /// because Charge() runs afterwards. That call makes the next throw damage doubled. A unique
    /// DEFAULT weapon shows its broken sprite and sheds particles.
    /// </summary>
    public void Reverse(Character char_script) {
        last_owner = char_script;
		Vector2 speed = throw_speed;
		speed.x *= char_script.dir_x * (charged ? 2f : 1f);
		body_rigidbody2D.velocity = speed;
        ejected = true;
		ground_box.transform.localScale = new Vector3(char_script.dir_x, 1, 1);
        Charge();
        if(unique && type == Type.DEFAULT) {
            if (broken_sprite != null) {
                sprite_renderer.sprite = broken_sprite;
            }
            EmitParticles();
        }
        if (fall_detection_zone != null) {
			fall_detection_zone.SetLauncher(last_owner);
		}
		StartCoroutine(ActiveEjection());
    }

    /// <summary>
    /// Flipping the ground box scale is what LateUpdate later reads back into dir_x.
    /// </summary>
    public void Flip() {
        dir_x *= -1;
        ground_box.transform.localScale = new Vector3(dir_x, 1, 1);
    }

    /// <summary>
    /// Every Global.teargas_tick seconds, it box-casts gas_range along the facing for a distance of
    /// gas_range.x. The cast starts just above the ground box while held, or 3 units ahead when
    /// loose. Every living character hit, apart from this weapon's own ground box, is poisoned with
    /// (poison_duration, damage_poison).
    /// </summary>
    private void CheckParticlePoison() {
        gas_timer -= GameManager.delta;
        if (gas_timer <= 0) {
			gas_timer = Global.teargas_tick;

            Vector2 pos = ground_box.transform.position;
			RaycastHit2D[] hits = Physics2D.BoxCastAll(owner != null ? pos + new Vector2(0, 0.1f) : new Vector2(pos.x + dir_x * 3, pos.y), gas_range, 0f, new Vector2(dir_x, 0), gas_range.x, 1 << LayerMask.NameToLayer("GroundHitbox"));
            if (hits.Length == 0) {
                return;
            }
            foreach (RaycastHit2D hit in hits) {
                Collider2D collider = hit.collider;
                if (collider == null || collider.gameObject.GetInstanceID() == ground_box.GetInstanceID()) {
                    continue;
                }
                Character char_script = collider.transform.parent.GetComponentInChildren<Character>();
                if (char_script != null && char_script.GetLife() > 0) {
                    char_script.DamagePoison(new Vector2(poison_duration, damage_poison));
				}
            }
        }
    }

	/// <summary>
	/// Using the charge consumes it: damage_trow 2 gives 4 once, and 2 on the next call.
	/// </summary>
	public float GetThrowDamage() {
		float dmg = damage_trow;
		if (charged) {
			charged = false;
			dmg *= 2;
		}
		return dmg;
	}

    /// <summary>
    /// True only when exactly one life remains, which TakeBreakDamage guarantees.
    /// </summary>
    public bool IsBreakable() {
        return current_life == 1;
    }

    /// <summary>
    /// Returns 0 when the weapon has no owner.
    /// </summary>
    public int GetOwnerHash() {
        return owner != null ? owner.gameObject.GetInstanceID() : 0;
    }

    public Character GetOwner() {
        return owner;
    }

    public float GetLife() {
        return current_life;
    }

    protected void SetLife(float new_life) {
        life = current_life = new_life;
    }

    /// <summary>
    /// Assigns mat to the sprite and every animation renderer. Without smooth, the Tint alpha is
    /// forced to 1 at once. With smooth, the alpha is left as it is, and LateUpdate raises it to 1
    /// over about a second.
    /// </summary>
    public void SetTempMaterial(Material mat, bool smooth = false) {
		if (smooth) {
            temp_material_smooth = true;
		} else {
			mat.SetColor("Tint", new Color(mat.color.r, mat.color.g, mat.color.b, 1f));
		}
        sprite_renderer.material = mat;
        if (taken_animation != null) {
            taken_animation.GetComponent<SpriteRenderer>().material = mat;
        }
        if (grounded_animation != null) {
            grounded_animation.GetComponent<SpriteRenderer>().material = mat;
        }
        if (explosion_animation != null) {
            explosion_animation.GetComponent<SpriteRenderer>().material = mat;
        }
    }

    /// <summary>
    /// Restores the material cached in Awake on the sprite and every animation renderer.
    /// </summary>
    public void CancelTempMaterial() {
        sprite_renderer.material = default_mat;
        if (taken_animation != null) {
            taken_animation.GetComponent<SpriteRenderer>().material = default_mat;
        }
        if (grounded_animation != null) {
            grounded_animation.GetComponent<SpriteRenderer>().material = default_mat;
        }
        if (explosion_animation != null) {
            explosion_animation.GetComponent<SpriteRenderer>().material = default_mat;
        }
    }

    private void Activate() {
        TakeFullDamage();
    }

    /// <summary>
    /// Smoke stops emitting. An explosive held by an enemy-tagged owner is destroyed. Otherwise, an
    /// armed explosive is disarmed and its sprite restored; this path reads explosion_animation
    /// directly, so it must exist.
    /// </summary>
    public void Deactivate() {
        if (type == Type.SMOKE) {
            StopEmission();
        } else if (type == Type.EXPLOSIVE) {
			if (owner != null && owner.IsEnemyTag()) {
				ForceDestroy();
			} else if (explosion_animation.gameObject.activeSelf) {
				explosion_animation.Reset();
				explosion_animation.gameObject.SetActive(false);
				CheckSprite();
			}
		}
    }

	/// <summary>
	/// Hides the weapon at once and marks it destroyed. Explosion particles are unparented so they
	/// survive when this object is destroyed. After 5 seconds the parent and this object are
	/// destroyed and the count is decremented.
	/// </summary>
	private IEnumerator LaunchDestroy() {
		destroyed = true;
		sprite_renderer.enabled = false;
        if (shadow_maker != null) {
            shadow_maker.Deactivate();
        }
		if (fall_detection_zone != null) {
			fall_detection_zone.gameObject.SetActive(false);
		}
		if (explosion_animation != null) {
			explosion_animation.gameObject.SetActive(false);
			if (explosion_particles != null) {
				explosion_particles.SetActive(true);
				explosion_particles.GetComponent<SpriteRenderer>().sortingOrder = sprite_renderer.sortingOrder + 1;
                explosion_particles.transform.SetParent(null);
            }
			if (shadow_maker != null) {
				shadow_maker.Deactivate();
			}
		}
		yield return new WaitForSeconds(5);

		GameManager.flesh_generated--;
        if (ground_box != null) {
		    Destroy(ground_box.transform.parent.gameObject);
        }
		Destroy(gameObject);
	}

	/// <summary>
	/// Marks the weapon destroyed so CheckSprite stops changing it, while Update fades it out.
	/// After 5 seconds it destroys the objects.
	/// </summary>
	private IEnumerator Disappear() {
		destroyed = true;
		yield return new WaitForSeconds(5);

		GameManager.flesh_generated--;
		Destroy(ground_box.transform.parent.gameObject);
		Destroy(gameObject);
	}

	public void ForceDestroy() {
		SetOwner(null);
		DoDestroy();
	}

	public void PlaySound(string sound_name, Soundbank.Category forced_category = Soundbank.Category.CHARACTER, Character.Name char_name = Character.Name.SERGEI, bool hit_group = false) {
		audio_manager.PlaySound(sound_name, forced_category, char_name, hit_group);
	}

	public void LoopSound(string sound_name, Soundbank.Category forced_category = Soundbank.Category.CHARACTER, Character.Name char_name = Character.Name.SERGEI, bool hit_group = false) {
		audio_manager.LoopSound(sound_name, forced_category, char_name, hit_group);
	}

    public bool IsDefault() {
        return (type == Type.DEFAULT || type == Type.EXPLOSIVE || type == Type.MOLOTOV || type == Type.FLASHBANG || type == Type.SMOKE);
    }
    public bool IsSmall() {
		return type == Type.SMALL || type == Type.SMALL_HOLD;
    }
    public static bool IsSmall(Type t) {
		return t == Type.SMALL || t == Type.SMALL_HOLD;
    }
    public bool IsBig() {
        return (type == Type.BIG || type == Type.BIG_CUT || type == Type.BIG_HOLD);
    }
	public static bool IsBig(Type t) {
		return (t == Type.BIG || t == Type.BIG_CUT || t == Type.BIG_HOLD);
	}
    public bool IsGun() {
        return (type == Type.GUN || type == Type.GUN_BIG || type == Type.GUN_BIG_HOLD);
    }
	public static bool IsGun(Type t) {
		return (t == Type.GUN || t == Type.GUN_BIG || t == Type.GUN_BIG_HOLD);
	}
    public bool IsBigGun() {
		return (type == Type.GUN_BIG || type == Type.GUN_BIG_HOLD);
    }
    public bool CanBeHold() {
		return (type == Type.SMALL_HOLD || type == Type.BIG_HOLD);
    }

	public Character GetLastOwner() {
		return last_owner;
	}

    public Vector2 GetVelocity() {
        return body_rigidbody2D != null ? body_rigidbody2D.velocity : Vector2.zero;
    }

    /// <summary>
    /// Destroys the whole parent, including this weapon and its ground box, in the same frame.
    /// </summary>
    private void DoDestroy() {
		GameManager.flesh_generated--;
		Destroy(transform.parent.gameObject);
	}

	/// <summary>
	/// Called when any camera starts or stops rendering this renderer.
	/// </summary>
	void OnBecameVisible() {
		is_visible = true;
	}

	void OnBecameInvisible() {
		is_visible = false;
	}
}
