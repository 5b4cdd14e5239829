/*
 * Scrolls a train journey's background. Every frame, Update moves the children of each parallax
 * layer left at their own random speeds and moves them back ahead of the main camera once they
 * leave the screen, while tunnel tiles and poles loop past during the tunnel part. Each call to
 * Activate advances the day, tunnel, stop, restart, exit and end flags by one step, Update flips
 * to night when the exit tile passes, and Start can jump straight into the tunnel or night state
 * from a Level 4-3 checkpoint. Countdown timers shared by Update and Activate scale the static
 * wind_force and the tunnel speed, and they pause camera shakes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Twilight : MonoBehaviour {

	/// <summary>
	/// Speed ranges are Vector2 pairs read as x = minimum and y = maximum for Random.Range. Each
	/// child draws its own speed from its layer's range at init and again on respawn.
	/// </summary>
	public Vector2 layer_paralax_speed = Vector2.zero;
	/// <summary>
	/// Chance that a respawned paralax child is shown. A roll above this value hides its sprite and
	/// stops its sounds, so 1.0 keeps every respawn visible and 0.25 shows about a quarter of them.
	/// </summary>
	public float layer_paralax_spawn_random = 1.0f;
	/// <summary>
	/// Multiplier range applied to how far the child has fallen behind the camera when it is moved
	/// ahead. Day values are used while phase_day holds, and the night_ pair is used afterwards.
	/// </summary>
	public Vector2 layer_paralax_spawn_delay = Vector2.zero;
	public float layer_paralax_night_spawn_random = 1.0f;
	public Vector2 layer_paralax_night_spawn_delay = Vector2.zero;
	public Vector2 layer1_speed = Vector2.zero;
	public float layer1_spawn_random = 1.0f;
	public Vector2 layer1_spawn_delay = Vector2.zero;
	public float layer1_night_spawn_random = 1.0f;
	/// <summary>
	/// For layer1 and layer2 the night range is shifted by 1 before the roll, so a night pair of
	/// (0, 0.5) gives factors between 1 and 1.5.
	/// </summary>
	public Vector2 layer1_night_spawn_delay = Vector2.zero;
	public Vector2 layer2_speed = Vector2.zero;
	public float layer2_spawn_random = 1.0f;
	public Vector2 layer2_spawn_delay = Vector2.zero;
	public float layer2_night_spawn_random = 1.0f;
	public Vector2 layer2_night_spawn_delay = Vector2.zero;
	public Vector2 layer3_speed = Vector2.zero;
	public Vector2 layer4_speed = Vector2.zero;
	public Vector2 layer5_speed = Vector2.zero;

	public Transform layer_paralax;
	public Transform layer1;
	public Transform layer2;
	public Transform layer3;
	public Transform layer4;
	public Transform layer5;
	public Transform sky;

	public Transform layer_paralax_night;
	public Transform layer1_night;
	public Transform layer2_night;
	public Transform layer3_night;
	public Transform layer4_night;
	public Transform layer5_night;
	public Transform sky_night;

	public Transform tunnel_layer1;
	public Transform pole;
	public Transform tunnel_exit;

	public Transform follow_camera;

	/// <summary>
	/// Per-second drop applied to paralax, layer1 and layer2 speeds once the tunnel starts, until
	/// each reaches its floor derived from tunnel_layer1_speed.
	/// </summary>
	public float tunnel_entrance_deceleration;
	public float tunnel_layer1_speed;
	public float pole_speed;

	/// <summary>
	/// Nonzero deceleration_time means the train is braking to the stop, and nonzero
	/// acceleration_time means it is pulling away. Update counts both down and clamps them at 0.
	/// </summary>
	private float deceleration_time = 0.0f;
	private float acceleration_time = 0.0f;
	public float deceleration_duration = 2.0f;
	public float acceleration_duration = 3.0f;

	/// <summary>
	/// Countdown started by the end phase; when it runs out, end_cinematic is enabled.
	/// </summary>
	private float deceleration_end_time = 0.0f;
	public float deceleration_end_duration = 2.0f;
	/// <summary>
	/// Per-second braking rate for the layers during the end phase. Several layers scale it by
	/// their own minimum speed.
	/// </summary>
	public float speed_end_deceleration;
	public GameObject end_cinematic;

	public Light background_light_day;
	public Light default_light_day;

	public Light background_light_tunnel;
	public Light default_light_tunnel;

	public Light background_light_night;
	public Light default_light_night;

	public CrossfadeSounds train_ambiances;
	public CrossfadeReverbs train_reverbs;

	public Vector2 shake_delay = Vector2.zero;
	[HideInInspector]
	public bool do_shake = true;
	private float shake_time = 0.0f;

	public GameObject first_background_train;
	public GameObject second_background_train;

	public float max_x;

	/// <summary>
	/// Children of each layer, cached by InitLayers, with a speed array that matches each index.
	/// The night layers' children replace them at the restart.
	/// </summary>
	private Transform[] layer_paralax_transforms;
	private Transform[] layer1_transforms;
	private Transform[] layer2_transforms;
	private Transform[] layer3_transforms;
	private Transform[] layer4_transforms;
	private Transform[] layer5_transforms;
	private Transform[] tunnel_layer1_transforms;
	private Transform[] pole_transforms;

	private float[] speed_paralax;
	private float[] speed1;
	private float[] speed2;
	private float[] speed3;
	private float[] speed4;
	private float[] speed5;

	/// <summary>
	/// Activate advances these flags, and Update clears phase_day when the tunnel exit leaves the
	/// screen; phase_day false means night.
	/// </summary>
	private bool phase_day = true;
	private bool phase_tunnel = false;
	private bool phase_stop = false;
	private bool phase_restart = false;
	private bool phase_exit = false;

	private bool phase_end = false;

	private Transform cam;
	private CameraShake camera_shake;

	/// <summary>
	/// Static, so it can be read without an instance. It follows Global.wind_force, scaled down
	/// while braking and ramped up while accelerating.
	/// </summary>
	public static float wind_force = 0;

	// Use this for initialization
	void Start () {
		// Reset on each start because a static field outlives the scene.
		wind_force = Global.wind_force;

		InitLayers(layer_paralax, layer1, layer2, layer3, layer4, layer5);

		if(tunnel_layer1 != null) {
			// init all tiles
			tunnel_layer1_transforms = new Transform[tunnel_layer1.childCount];
			for(int i = 0; i < tunnel_layer1_transforms.Length; i++) {
				tunnel_layer1_transforms[i] = tunnel_layer1.GetChild(i);
			}
		}

		if(pole != null) {
			// init all poles
			pole_transforms = new Transform[pole.childCount];
			for(int i = 0; i < pole_transforms.Length; i++) {
				pole_transforms[i] = pole.GetChild(i);
			}
		}

		// The first shake fires after a random delay within shake_delay.
		shake_time = Random.Range(shake_delay.x, shake_delay.y);

		cam = Camera.main.transform;

		// Restoring a Level 4-3 checkpoint sets the flags Activate would have reached: below 5 the
		// train stays in day, 5 is the stopped tunnel, and above 5 is night after the exit.
		if(GameManager.current_checkpoint > 0 && GameManager.current_scene == "Level 4-3") {
			if(GameManager.current_checkpoint < 5) {
				// night
				first_background_train.SetActive(true);
			} else if(GameManager.current_checkpoint == 5) {
				// Same flags as after the second Activate, but deceleration_time stays 0. Update
				// therefore scales the tunnel speed to 0 and the tiles stand still. The next
				// Activate starts the restart.
				phase_tunnel = true;
				phase_day = true;
				phase_stop = true;
				tunnel_layer1.gameObject.SetActive(true);
				Destroy(pole.gameObject);
				train_ambiances.ForceClip(2);
				train_reverbs.ForceZone(1);

				phase_stop = true;
				do_shake = false;
				Destroy(layer_paralax.gameObject);
				Destroy(layer1.gameObject);
				Destroy(layer2.gameObject);
				Destroy(layer3.gameObject);
				Destroy(layer4.gameObject);
				Destroy(layer5.gameObject);
				Destroy(sky.gameObject);

				tunnel_layer1.position = new Vector2(tunnel_layer1.position.x - 40 , tunnel_layer1.position.y);

				background_light_day.gameObject.SetActive(false);
				default_light_day.gameObject.SetActive(false);

				background_light_tunnel.gameObject.SetActive(true);
				default_light_tunnel.gameObject.SetActive(true);
			} else if(GameManager.current_checkpoint > 5) {
				// With phase_day false, phase_exit true and phase_restart false, the next Activate
				// falls through to the last branch and starts the end phase.
				phase_day = false;
				phase_exit = true;
				phase_restart = false;
				second_background_train.SetActive(true);
				tunnel_layer1.gameObject.SetActive(false);
				Destroy(pole.gameObject);
				train_ambiances.ForceClip(4);

				// Destroyed objects stay in the cached arrays, but a destroyed Unity object
				// compares equal to null, so Update's null checks skip them until InitLayers
				// replaces the arrays.
				Destroy(layer_paralax.gameObject);
				Destroy(layer1.gameObject);
				Destroy(layer2.gameObject);
				Destroy(layer3.gameObject);
				Destroy(layer4.gameObject);
				Destroy(layer5.gameObject);
				Destroy(sky.gameObject);

				layer_paralax_night.gameObject.SetActive(true);
				layer1_night.gameObject.SetActive(true);
				layer2_night.gameObject.SetActive(true);
				layer3_night.gameObject.SetActive(true);
				layer4_night.gameObject.SetActive(true);
				layer5_night.gameObject.SetActive(true);
				sky_night.gameObject.SetActive(true);

				InitLayers(layer_paralax_night, layer1_night, layer2_night, layer3_night, layer4_night, layer5_night);

				background_light_day.gameObject.SetActive(false);
				default_light_day.gameObject.SetActive(false);

				background_light_night.gameObject.SetActive(true);
				default_light_night.gameObject.SetActive(true);
			}
		} else if(GameManager.current_scene == "Survival 4") {
			wind_force = Global.wind_force;
		}
	}

	/// <summary>
	/// Caches each non-null layer's direct children and rolls a starting speed for each child. A
	/// null layer leaves its earlier arrays in place, so a call only overwrites the layers it is
	/// given.
	/// </summary>
	void InitLayers(Transform layer_paralax, Transform layer1, Transform layer2, Transform layer3, Transform layer4, Transform layer5) {
		if(layer_paralax != null) {
			// init all paralax
			layer_paralax_transforms = new Transform[layer_paralax.childCount];
			speed_paralax = new float[layer_paralax_transforms.Length];
			for(int i = 0; i < layer_paralax_transforms.Length; i++) {
				layer_paralax_transforms[i] = layer_paralax.GetChild(i);
				speed_paralax[i] = Random.Range(layer_paralax_speed.x, layer_paralax_speed.y);
			}
		}

		if(layer1 != null) {
			// init all lvl1
			layer1_transforms = new Transform[layer1.childCount];
			speed1 = new float[layer1_transforms.Length];
			for(int i = 0; i < layer1_transforms.Length; i++) {
				layer1_transforms[i] = layer1.GetChild(i);
				speed1[i] = Random.Range(layer1_speed.x, layer1_speed.y);
			}
		}

		if(layer2 != null) {
			// init all lvl2
			layer2_transforms = new Transform[layer2.childCount];
			speed2 = new float[layer2_transforms.Length];
			for(int i = 0; i < layer2_transforms.Length; i++) {
				layer2_transforms[i] = layer2.GetChild(i);
				speed2[i] = Random.Range(layer2_speed.x, layer2_speed.y);
			}
		}

		if(layer3 != null) {
			// init all lvl3
			layer3_transforms = new Transform[layer3.childCount];
			speed3 = new float[layer3_transforms.Length];
			for(int i = 0; i < layer3_transforms.Length; i++) {
				layer3_transforms[i] = layer3.GetChild(i);
				speed3[i] = Random.Range(layer3_speed.x, layer3_speed.y);
			}
		}

		if(layer4 != null) {
			// init all lvl4
			layer4_transforms = new Transform[layer4.childCount];
			speed4 = new float[layer4_transforms.Length];
			for(int i = 0; i < layer4_transforms.Length; i++) {
				layer4_transforms[i] = layer4.GetChild(i);
				speed4[i] = Random.Range(layer4_speed.x, layer4_speed.y);
			}
		}

		if(layer5 != null) {
			// init all lvl5
			layer5_transforms = new Transform[layer5.childCount];
			speed5 = new float[layer5_transforms.Length];
			for(int i = 0; i < layer5_transforms.Length; i++) {
				layer5_transforms[i] = layer5.GetChild(i);
				speed5[i] = Random.Range(layer5_speed.x, layer5_speed.y);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		float d = GameManager.delta;

		// shaking
		if(!phase_stop && deceleration_time == 0 && acceleration_time == 0 && deceleration_end_time == 0) {
			shake_time -= d;
			if(shake_time <= 0) {
				shake_time = Random.Range(shake_delay.x, shake_delay.y);
				if(camera_shake == null) {
					camera_shake = Camera.main.GetComponent<CameraShake>();
				}
				camera_shake.Shake(CameraShake.ShakeType.TRAIN);
			}
		} else {
			shake_time = shake_delay.x;
		}

		// wind_force progressively equals to the train's speed
		if(deceleration_time > 0) {
			deceleration_time -= d;
			if(deceleration_time < 0) {
				deceleration_time = 0;
			}
			wind_force = Global.wind_force * (deceleration_time / deceleration_duration);
		} else if(acceleration_time > 0) {
			acceleration_time -= d;
			if(acceleration_time < 0) {
				acceleration_time = 0;
				do_shake = true;
			}
			wind_force = Global.wind_force * ((acceleration_duration - acceleration_time) / acceleration_duration);
		} else if(deceleration_end_time > 0) {
			deceleration_end_time -= d;
			if(deceleration_end_time < 0) {
				deceleration_end_time = 0;
				if(end_cinematic != null) {
					end_cinematic.SetActive(true);
				}
			}
		}

		// All respawn thresholds below are measured from this camera x, read once per frame.
		Vector2 cam_pos = cam.position;

		// paralax images
		if(layer_paralax_transforms != null) {
			for(int i = 0; i < layer_paralax_transforms.Length; i++) {
				Transform t = layer_paralax_transforms[i];
				if(t == null) {
					continue;
				}

				// After the tunnel starts, paralax speeds fall at tunnel_entrance_deceleration per
				// second down to twice tunnel_layer1_speed. Once phase_restart is set, this branch
				// stops and the speed is left where it was.
				if(phase_tunnel && !phase_restart && speed_paralax[i] > tunnel_layer1_speed * 2) {
					speed_paralax[i] -= tunnel_entrance_deceleration * d;
					if(speed_paralax[i] < tunnel_layer1_speed * 2) {
						speed_paralax[i] = tunnel_layer1_speed * 2;
					}
				} else if(phase_end) {
					// End braking is clamped at 0, and a stopped child is neither moved nor
					// respawned.
					speed_paralax[i] -= speed_end_deceleration * d * layer_paralax_speed.x;
					if(speed_paralax[i] < 0) {
						speed_paralax[i] = 0;
						continue;
					}
				}
				t.Translate(new Vector3(-speed_paralax[i] * d, 0, 0));

				SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
				// A respawn needs the child to be 18 units left of the camera and not rendered by
				// any camera. It never happens once phase_tunnel is set, so children that leave
				// then stay gone.
				if(t.position.x < cam_pos.x - 18f && !sr.isVisible && !phase_tunnel) {
					// out of screen on the left -> respawn on the right
					t.position = new Vector2(cam_pos.x + (cam_pos.x - t.position.x) * (phase_day ? Random.Range(layer_paralax_spawn_delay.x, layer_paralax_spawn_delay.y) : Random.Range(layer_paralax_night_spawn_delay.x, layer_paralax_night_spawn_delay.y)), t.position.y);
					// During the end phase the braked speed is kept instead of being rerolled.
					if(!phase_end) {
						speed_paralax[i] = Random.Range(layer_paralax_speed.x, layer_paralax_speed.y);
					}
					// A hidden child still travels and gets a new roll at its next respawn.
					if(Random.Range(0.0f, 1.0f) > (phase_day ? layer_paralax_spawn_random : layer_paralax_night_spawn_random)) {
						sr.enabled = false;
						if(t.GetComponentInChildren<AudioManager>() != null) {
							t.GetComponentInChildren<AudioManager>().StopAllSounds();
						}
					} else {
						sr.enabled = true;
						if(t.GetComponentInChildren<AudioManager>() != null) {
							t.GetComponentInChildren<AudioManager>().LoopSound(Soundbank.whoosh_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false);
						}
					}
				}
			}
		}

		// level 1 images
		if(layer1_transforms != null) {
			for(int i = 0; i < layer1_transforms.Length; i++) {
				Transform t = layer1_transforms[i];
				if(t == null) {
					continue;
				}

				// Same as paralax, but the braking is scaled by layer1_speed.x and the floor is
				// tunnel_layer1_speed itself.
				if(phase_tunnel && !phase_restart && speed1[i] > tunnel_layer1_speed) {
					speed1[i] -= tunnel_entrance_deceleration * d * layer1_speed.x;
					if(speed1[i] < tunnel_layer1_speed) {
						speed1[i] = tunnel_layer1_speed;
					}
				} else if(phase_end) {
					speed1[i] -= speed_end_deceleration * d * layer1_speed.x;
					if(speed1[i] < 0) {
						speed1[i] = 0;
						continue;
					}
				}
				t.Translate(new Vector3(-speed1[i] * d, 0, 0));

				SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
				if(t.position.x < cam_pos.x - 18f && !sr.isVisible && !phase_tunnel) {
					// out of screen on the left -> respawn on the right
					t.position = new Vector2(cam_pos.x + (cam_pos.x - t.position.x) * (phase_day ? Random.Range(layer1_spawn_delay.x, layer1_spawn_delay.y) : Random.Range(1+layer1_night_spawn_delay.x, 1+layer1_night_spawn_delay.y)), t.position.y);
					if(!phase_end) {
						speed1[i] = Random.Range(layer1_speed.x, layer1_speed.y);
					}
					if(Random.Range(0.0f, 1.0f) > (phase_day ? layer1_spawn_random : layer1_night_spawn_random)) {
						sr.enabled = false;
						if(t.GetComponentInChildren<AudioManager>() != null) {
							t.GetComponentInChildren<AudioManager>().StopAllSounds();
						}
					} else {
						sr.enabled = true;
						if(t.GetComponentInChildren<AudioManager>() != null) {
							t.GetComponentInChildren<AudioManager>().LoopSound(Soundbank.whoosh_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false);
						}
					}
				}
			}
		}

		// level 2 images
		if(layer2_transforms != null) {
			for(int i = 0; i < layer2_transforms.Length; i++) {
				Transform t = layer2_transforms[i];
				if(t == null) {
					continue;
				}

				// Layer2 brakes to a thirtieth of tunnel_layer1_speed, e.g. 0.5 for a tunnel speed
				// of 15. Unlike paralax and layer1, it keeps respawning inside the tunnel.
				if(phase_tunnel && !phase_restart && speed2[i] > tunnel_layer1_speed / 30f) {
					speed2[i] -= tunnel_entrance_deceleration * d;
					if(speed2[i] < tunnel_layer1_speed / 30f) {
						speed2[i] = tunnel_layer1_speed / 30f;
					}
				} else if(phase_end) {
					// This end braking is not clamped: once negative, the speed keeps falling
					// while the child stays put.
					speed2[i] -= d * layer2_speed.x * speed_end_deceleration;
					if(speed2[i] < 0) {
						continue;
					}
				}
				t.Translate(new Vector3(-speed2[i] * d, 0, 0));

				SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
				// Children whose name starts with '_' follow their own rules. A shown one is
				// destroyed when it leaves, and a hidden one comes back with a 1% chance per
				// frame. Other children always respawn.
				if(t.position.x < cam_pos.x - 9f && !sr.isVisible) {
					// out of screen on the left -> respawn on the right
					if(sr.enabled && t.gameObject.name[0] == '_') {
						// destroy snow flocks when they are out of screen
						Destroy(t.gameObject);
					} else if(t.gameObject.name[0] != '_' || Random.Range(0.0f, 1.0f) < 0.01f) {
						// spawn snow flocks from time to time instead of at random intervals

						t.position = new Vector2(cam_pos.x + (cam_pos.x - t.position.x) * (phase_day ? Random.Range(layer2_spawn_delay.x, layer2_spawn_delay.y) : Random.Range(1+layer2_night_spawn_delay.x, 1+layer2_night_spawn_delay.y)), t.position.y);
						if(!phase_end) {
							speed2[i] = Random.Range(layer2_speed.x, layer2_speed.y);
						}
						if(Random.Range(0.0f, 1.0f) > (phase_day ? layer2_spawn_random : layer2_night_spawn_random)) {
							sr.enabled = false;
						} else {
							sr.enabled = true;
						}
					}
				}
			}
		}

		// level 3 images
		if(layer3_transforms != null) {
			for(int i = 0; i < layer3_transforms.Length; i++) {
				Transform t = layer3_transforms[i];
				if(t == null) {
					continue;
				}

				// Layer3 has no tunnel braking and keeps its speed through the tunnel.
				if(phase_end) {
					speed3[i] -= speed_end_deceleration * d * layer3_speed.x;
					if(speed3[i] < 0) {
						continue;
					}
				}
				t.Translate(new Vector3(-speed3[i] * d, 0, 0));

				SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
				if(t.position.x < cam_pos.x - 9f && !sr.isVisible) {
					// out of screen on the left -> respawn on the right
					t.position = new Vector2(t.position.x + sr.bounds.size.x * 4, t.position.y);
					if(!phase_end) {
						speed3[i] = Random.Range(layer3_speed.x, layer3_speed.y);
					}
				}
			}
		}

		// level 4 images
		if(layer4_transforms != null) {
			for(int i = 0; i < layer4_transforms.Length; i++) {
				Transform t = layer4_transforms[i];
				if(t == null) {
					continue;
				}

				if(phase_end) {
					// Layer4's end braking is not scaled by its minimum speed, and its respawn
					// rerolls the speed even during the end phase.
					speed4[i] -= speed_end_deceleration * d;
					if(speed4[i] < 0) {
						continue;
					}
				}
				t.Translate(new Vector3(-speed4[i] * d, 0, 0));

				SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
				if(t.position.x < cam_pos.x - 9f && !sr.isVisible) {
					// out of screen on the left -> respawn on the right
					t.position = new Vector2(t.position.x + sr.bounds.size.x * 4, t.position.y);
					speed4[i] = Random.Range(layer4_speed.x, layer4_speed.y);
				}
			}
		}

		// level 5 images
		if(layer5_transforms != null) {
			for(int i = 0; i < layer5_transforms.Length; i++) {
				Transform t = layer5_transforms[i];
				if(t == null) {
					continue;
				}

				if(phase_end) {
					speed5[i] -= speed_end_deceleration * d;
					if(speed5[i] < 0) {
						continue;
					}
				}
				t.Translate(new Vector3(-speed5[i] * d, 0, 0));

				SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
				if(t.position.x < cam_pos.x - 9f && !sr.isVisible) {
					// out of screen on the left -> respawn on the right
					t.position = new Vector2(cam_pos.x + (cam_pos.x - t.position.x), t.position.y);
					speed5[i] = Random.Range(layer5_speed.x, layer5_speed.y);
				}
			}
		}

		// tunnel
		if(phase_tunnel || phase_stop || !phase_day) {
			for(int i = 0; i < tunnel_layer1_transforms.Length; i++) {
				Transform t = tunnel_layer1_transforms[i];
				if(t == null) {
					continue;
				}

				// At night, every remaining tunnel tile is switched on.
				if(!phase_day && !t.gameObject.activeSelf) {
					t.gameObject.SetActive(true);
				}

				// While stopped, the tunnel speed is scaled by the remaining brake time and
				// reaches 0 when the timer runs out. During the restart it ramps toward
				// layer1_speed.x by acceleration progress and holds there while phase_restart is
				// set.
				float speed = -tunnel_layer1_speed;
				if(phase_stop) {
					speed *= deceleration_time / deceleration_duration;
				} else if(!phase_stop && phase_restart) {
					speed = -layer1_speed.x * (acceleration_duration - acceleration_time) / acceleration_duration;
				}
				t.Translate(new Vector3(speed * d, 0, 0));

				SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
				// At night, active tiles on the Background sorting layer that are right of a point
				// 10 units before the exit tile are destroyed.
				if(!phase_day && t != tunnel_exit) {
					if(t.position.x > tunnel_exit.position.x - 10f && t.gameObject.activeSelf && sr.sortingLayerName == "Background") {
						Destroy(t.gameObject);
					}
				}
				if(t.position.x < cam_pos.x - 19.100f && !sr.isVisible) {
					// out of screen on the left -> respawn on the right
					if(phase_day) {
						// The day-to-night switch happens here: once phase_exit is set, phase_day
						// turns false when the exit tile itself scrolls off the left.
						if(phase_exit && t == tunnel_exit) {
							phase_day = false;
						}
						// The jump uses integer division: 10 tiles give (10-4)/2 = 3 steps of
						// 19.1, or 57.3 units, while 9 tiles drop the remainder and give 2 steps,
						// or 38.2.
						t.position = new Vector2(t.position.x + (tunnel_layer1_transforms.Length - 4) / 2 * 19.100f, t.position.y);
					} else {
						// At night, tiles that leave are destroyed rather than recycled.
						Destroy(t.gameObject);
					}
				}
			}

			for(int i = 0; i < pole_transforms.Length; i++) {
				Transform t = pole_transforms[i];
				if(t == null) {
					continue;
				}

				SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
				// While stopped, only poles still on screen keep moving, so they slide away while
				// hidden poles wait.
				if(sr.isVisible || !phase_stop) {
					t.Translate(new Vector3(-pole_speed * d, 0, 0));
				}
				// Poles are recycled 150 units to the right after falling 62 behind the camera,
				// but only in day and while not stopped, and they restart their whoosh loop.
				if(t.position.x < cam_pos.x - 62f && phase_day && !phase_stop) {
					// out of screen on the left -> respawn on the right
					t.position = new Vector2(t.position.x + 150f, t.position.y);
					if(t.GetComponentInChildren<AudioManager>() != null) {
						t.GetComponentInChildren<AudioManager>().LoopSound(Soundbank.whoosh_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false);
					}
				}
			}
		}
	}

	void LateUpdate() {
		if(follow_camera != null) {
			// Runs after every Update and pins follow_camera at x 0.01 in its parent's space,
			// overriding any movement made to it during the frame.
			follow_camera.localPosition = new Vector3(0.01f, 0, 0);
		}
	}

	/// <summary>
	/// Each call advances one step. In Level 4-2 it goes straight to the end phase. Elsewhere the
	/// order is: enter the tunnel, stop with day layers destroyed, restart with night layers, flag
	/// the exit, leave the tunnel once Update has turned night, then start the end phase.
	/// </summary>
	void Activate () {		
		if(GameManager.current_scene == "Level 4-2") {
			phase_end = true;
			deceleration_end_time = deceleration_end_duration;
			do_shake = false;

			// Clearing the array makes Update skip layer1 from now on.
			layer1_transforms = null;
			Destroy(layer1.gameObject);
		} else {
			if(phase_day && !phase_tunnel) {
				phase_tunnel = true;
				tunnel_layer1.gameObject.SetActive(true);
			} else if(phase_day && phase_tunnel && !phase_stop && !phase_restart) {
				// Starting this timer brakes the tunnel tiles and fades wind_force in Update.
				phase_stop = true;
				deceleration_time = deceleration_duration;

				do_shake = false;
				Destroy(layer_paralax.gameObject);
				Destroy(layer1.gameObject);
				Destroy(layer2.gameObject);
				Destroy(layer3.gameObject);
				Destroy(layer4.gameObject);
				Destroy(layer5.gameObject);
				Destroy(sky.gameObject);
			} else if(phase_day && phase_tunnel && phase_stop) {
				phase_stop = false;
				phase_restart = true;
				acceleration_time = acceleration_duration;

				layer_paralax_night.gameObject.SetActive(true);
				layer1_night.gameObject.SetActive(true);
				layer2_night.gameObject.SetActive(true);
				layer3_night.gameObject.SetActive(true);
				layer4_night.gameObject.SetActive(true);
				layer5_night.gameObject.SetActive(true);
				sky_night.gameObject.SetActive(true);

				// Swaps the cached arrays for the night layers' children, using the same speed
				// ranges as the day layers.
				InitLayers(layer_paralax_night, layer1_night, layer2_night, layer3_night, layer4_night, layer5_night);
			} else if(phase_day && phase_restart) {
				phase_exit = true;
			} else if(phase_exit && phase_restart) {
				phase_restart = false;
				phase_tunnel = false;
			} else if(phase_exit) {
				phase_end = true;
				deceleration_end_time = deceleration_end_duration;
				do_shake = false;
			}
		}
	}
}
