/*
 * Drives one playable fighter from either a Rewired controller or a built-in bot, on top of the
 * combat state it inherits from Character. Update handles pause, frames where the player is dead
 * or has no GUI, idle animations, off-screen clamping and shared timers, then hands the frame to
 * UpdateHuman or UpdateAI. Both of those first let CheckStarted and CheckWaiting run the scripted
 * walk-in and the cinematic movement. Human presses either act at once or, while an attack locks
 * input, are buffered in last_input and replayed when the lock ends. Sampling and injection pass
 * state through pick, special, sample and the sample_*_script fields across LaunchSample, Sample,
 * SampleUp, CheckSample, LaunchInject, Inject and EndSample. StartLevel is the coroutine that
 * places the player, hides it, binds its UI and reveals it when a level starts.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;

/// <summary>
/// Much of the state used here (punch, combo, grab, pick, dash, controls_activated, special,
/// anim_info and so on) is inherited from Character, so changes to those meanings affect both
/// classes.
/// </summary>
public class Player : Character {
	/// <summary>
	/// Scene object named "Player" + slot + "UI"; the GUI, score, syringe, taunt and input
	/// components are all read from it, so most of them stay null until SetController or StartLevel
	/// finds it.
	/// </summary>
	private GameObject player_ui;
	/// <summary>
	/// Player slot number, used in UI object names, PlayerPrefs keys, the Rewired player name
	/// "Player" + controller, and as a stagger multiplier in DoEndDeliriumBad.
	/// </summary>
	public int controller = 1;
	/// <summary>
	/// Input slot passed to GameManager.Pause; set from the num_controller argument of
	/// SetController, which may differ from controller.
	/// </summary>
	public int input_controller = 1;
	/// <summary>
	/// Defaults to the first declared value of the Syringue.Type enum, taken from Enum.GetValues.
	/// </summary>
	public Syringue.Type syringue_type = ((Syringue.Type[]) System.Enum.GetValues(typeof(Syringue.Type)))[0];
	[HideInInspector] public PlayerGUI player_gui;
	/// <summary>
	/// Displayed-life markers: both are snapped to current_life on heal and on damage, and
	/// UpdateHuman lowers temp_life_down toward current_life at Global.player_temp_life_speed per
	/// unit of delta.
	/// </summary>
	[HideInInspector] public float temp_life_up = 0f;
	[HideInInspector] public float temp_life_down = 0f;
	/// <summary>
	/// Per-axis count of taps since the last CancelRun; x is horizontal, y is vertical. A count
	/// above 1 while run_cooldown on that axis is still positive triggers a run or a vertical dash.
	/// </summary>
	private Vector2 nb_button_down = new Vector2(0, 0);
	/// <summary>
	/// True while the stick is inside the dead zone on that axis, so GetHorizontal and GetVertical
	/// count a tap only on the frame the stick leaves the zone.
	/// </summary>
	private bool axis_x_up = true;
	private bool axis_y_up = true;
	[HideInInspector] public Syringue syringue;
	[HideInInspector] public PlayerScore player_score;
	[HideInInspector] public PlayerHint player_hint;
	[HideInInspector] public PlayerTaunt player_taunt;
	[HideInInspector] public PlayerInput player_input;
	protected Player player_target_script;
	/// <summary>
	/// Rewired player for this slot; UpdateHuman returns early while it is null, and EndVibration
	/// does nothing while it is null.
	/// </summary>
	private Rewired.Player rewired_player;
	/// <summary>
	/// Set while the last active controller is a keyboard; StartVibration then stops any rumble
	/// instead of starting one.
	/// </summary>
	private bool sleep_mode = false;
	/// <summary>
	/// Buffered action name and stick direction captured during an input lock, replayed by
	/// UpdateHuman once punch_lock_cooldown and slash_speed are both zero.
	/// </summary>
	private int last_input_dir = 0;
	private string last_input = string.Empty;
	/// <summary>
	/// Remaining rumble time in seconds; zero means no rumble is running.
	/// </summary>
	private float vibration_time = 0f;
	public int team;
	/// <summary>
	/// When set, the next UpdateHuman pass clears it and ignores all input; it is set on pause,
	/// after a wait ends and when switching from bot to human.
	/// </summary>
	[HideInInspector] public bool lock_next_input = false;
	public int punch_min_counter = 3;
	[HideInInspector] public bool started = false;
	/// <summary>
	/// True while StartLevel runs, so that Start does not launch a second copy of it.
	/// </summary>
	private bool starting = false;
	/// <summary>
	/// Cinematic wait: CheckWaiting walks the player to waiting_point, then faces waiting_dir once,
	/// and blocks normal input until DoEndWait clears it.
	/// </summary>
	private bool waiting = false;
	private Vector2 waiting_point = Vector2.zero;
	private int waiting_dir = 0;
	/// <summary>
	/// World point the player turns toward while waiting; Vector2.zero means none.
	/// </summary>
	private Vector2 target_to_look = Vector2.zero;
	private bool ended = false;
	private bool can_inject = true;
	private bool can_berserk = true;
	/// <summary>
	/// Length of the window, in seconds, within which a second tap in the same direction starts a
	/// run or a vertical dash.
	/// </summary>
	public float run_cooldown_detection = 0.125f;
	/// <summary>
	/// Per-axis time left in the double-tap window; ManageRun counts it down and cancels the run
	/// when it expires.
	/// </summary>
	private Vector2 run_cooldown = new Vector2(0, 0);
	/// <summary>
	/// Direction of the first tap on each axis, compared with the current direction to recognise a
	/// double tap.
	/// </summary>
	private Vector2 last_dir = new Vector2(0, 0);
	/// <summary>
	/// Seconds Punch must be held before LaunchFocus fires; scaled by
	/// Global.berserk_focus_charge_coeff while berserk.
	/// </summary>
	public float focus_charge_time = 1f;
	/// <summary>
	/// Focus countdown; zero means no charge is in progress, and a positive value is decremented
	/// while Punch is held.
	/// </summary>
	private float focus_load_time = 0f;
	/// <summary>
	/// Seconds Grab must be held after a grab starts before ChargeGrab sets grab_charged; a release
	/// after that throws.
	/// </summary>
	private float grab_charge_time = 0.5f;
	private float grab_load_time = 0f;
	private bool grab_charged = false;
	[HideInInspector] public bool holding_grab = false;
	public bool can_sample = true;
	/// <summary>
	/// Corpse or downed character the bot walks to in order to sample it; cleared when it becomes
	/// invalid or when live targets appear.
	/// </summary>
	protected Character target_vomiting;
	/// <summary>
	/// The current sampling partner, one field for each kind of target; EndSample, LaunchInject and
	/// ResetCombo clear whichever are set.
	/// </summary>
	private Enemy sample_enemy_script;
	private Player sample_player_script;
	private Enemy sample_ally_script;
	/// <summary>
	/// Drug drawn from the current corpse so far; reset to zero on every start and end of a sample.
	/// </summary>
	private float sample_quantity = 0f;
	[HideInInspector] public bool sample = false;
	/// <summary>
	/// Either "life" or "berserk"; chosen before LaunchInject and read again by Inject to decide
	/// what the self-injection does.
	/// </summary>
	private string injection_type = string.Empty;
	/// <summary>
	/// Seconds between two injections; LaunchInject refuses while inject_cooldown is positive.
	/// </summary>
	public float inject_cooldown_max;
	private float inject_cooldown = 0;
	/// <summary>
	/// Blocks a second injection while the button stays down; cleared by EndInject, EndSample, or a
	/// frame in which no handled button is pressed.
	/// </summary>
	private bool injected = false;
	/// <summary>
	/// The player's own hit collider and ground collider objects, toggled together by
	/// ActivateColliders and Unlock.
	/// </summary>
	private List<GameObject> boxes = new List<GameObject>();
	private bool boxes_activated = true;
	/// <summary>
	/// Makes the next EndSample play the Vomit animation and lock controls; set when self-draining
	/// ends in CheckSample.
	/// </summary>
	private bool launch_vomit = false;
	public GameObject taunt_object;
	/// <summary>
	/// Weapon kept alive across a scene load by Save, so that DestroyOldWeapon can remove it later
	/// if nobody picked it up.
	/// </summary>
	private Weapon dont_destroy_weapon;
	/// <summary>
	/// Detection counts pushed in through UpdateDetection; the bot uses x + y to avoid healing or
	/// sampling when two or more enemies are around.
	/// </summary>
	[HideInInspector] public Vector2 enemies_detected = Vector2.zero;
	/// <summary>
	/// Weapon the bot is walking toward; chosen in CheckWeaponGround and dropped in UpdateAI when
	/// it stops being reachable.
	/// </summary>
	private Weapon seek_weapon;
	/// <summary>
	/// Idle timer for the Waiting animation; it goes negative after each play, which spaces the
	/// repeats out.
	/// </summary>
	private float waiting_time = 0f;
	private float waiting_time_max = 3f;
	/// <summary>
	/// Blocks CheckEnemyCollision while positive, so one dash-through freeze is not re-triggered on
	/// the following frames.
	/// </summary>
	private float freeze_cooldown_lock = 0;
	public bool is_bot = false;
	/// <summary>
	/// Parent objects of the other available players; the bot scans this list for a dead player to
	/// revive.
	/// </summary>
	private List<GameObject> players = new List<GameObject>();
	/// <summary>
	/// Parent objects of the bot's hostile candidates, pruned and sorted by UpdateTargets;
	/// target_script, target_body and target_ground describe the selected entry.
	/// </summary>
	protected List<GameObject> targets = new List<GameObject>();
	protected Character target_script;
	protected GameObject target_body;
	protected GameObject target_ground;
	protected Enemy ally_script;
	private AI ai;
	/// <summary>
	/// Index in targets of the current selection; UpdateTargets re-reads the target only when the
	/// closest index differs from it.
	/// </summary>
	private int target_index = 0;
	/// <summary>
	/// Distance that counts as a nearby target for the bot; DetectTarget scans twice this far
	/// ahead.
	/// </summary>
	private float check_range = 3;
	/// <summary>
	/// Bot attack timers: when one reaches zero UpdateAI fires the matching punch, ground punch or
	/// grab punch, and only the first positive one is counted down each frame.
	/// </summary>
	protected float punch_cooldown = 0;
	private float punch_ground_cooldown = 0;
	private float punch_grab_cooldown = 0;
	/// <summary>
	/// Preallocated buffers for non-allocating casts; their lengths cap the number of hits read (1
	/// for moves and weapons, 5 for the AI scans).
	/// </summary>
	private RaycastHit2D[] move_hit = new RaycastHit2D[1];
	private float detection_cooldown = 0;
	protected float detection_cooldown_max = 0.3f;
	protected bool multiple_targets_front = false;
	protected bool target_front_punch = false;
	protected bool target_front_grab = false;
	protected bool target_front = false;
	protected bool target_front_far = false;
	/// <summary>
	/// Random threshold above which the bot dodges an incoming attack with a dash.
	/// </summary>
	private float dash_random = 0.5f;
	protected bool target_near = false;
	protected float target_check_cooldown;
	protected float target_check_cooldown_max = 0.5f;
	private float target_distance = 0f;
	private Destructible destructible_near = null;
	private RaycastHit2D[] weapon_hit = new RaycastHit2D[1];
	private RaycastHit2D[] ai_hit = new RaycastHit2D[5];
	/// <summary>
	/// Ensures the dash-through strike in CheckEnemyCollision lands only once per dash; ResetCombo
	/// clears it.
	/// </summary>
	private bool dash_ninja_done = false;
	public TrailEffect trail_effect;
	/// <summary>
	/// Afterimage sprites left by teleport punches, faded out and destroyed in LateUpdate.
	/// </summary>
	private List<SpriteRenderer> tp_trail_sprites = new List<SpriteRenderer>();
	private Light action_light;
	/// <summary>
	/// Handle of the pending WaitAndFindTargets coroutine, used so that most retry paths start only
	/// one at a time.
	/// </summary>
	private Coroutine find_target_coroutine;
	/// <summary>
	/// Collects the two collider children once; ActivateColliders and Unlock rely on this list.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		if (boxes.Count == 0) {
			boxes.Add(transform.FindChild("Collider").gameObject);
			boxes.Add(ground_box.transform.FindChild("Collider").gameObject);
		}
		// The trail is toggled for GODMOTHER syringes and for berserk, and the light colours the
		// syringe action.
		trail_effect = GetComponent<TrailEffect>();
		action_light = action_point.GetComponentInChildren<Light>();
	}

	// Use this for initialization
	protected override void Start() {
		// Picks starting life: full life in the Tutorial and Level 0-1, one below
		// Global.life_player_is_hurt in Level 1-1 before checkpoint 9, and otherwise the value
		// stored under Global.string_life + controller, defaulting to life.
		base.Start();
		if (GameManager.current_scene == "Tutorial"
			|| GameManager.current_scene == "Level 0-1" ) {
			current_life = life;
		} else if (GameManager.current_scene == "Level 1-1" && GameManager.current_checkpoint < 9) {
			current_life = Global.life_player_is_hurt - 1;
		} else {
			current_life = PlayerPrefs.GetFloat(Global.string_life + controller, life);
		}
		// Both displayed-life markers start equal to the real life so the bar shows no pending
		// change.
		temp_life_up = temp_life_down = current_life;
		type_bis = controller + "";
		// Instances that IsNotOwner reports stop here and never run StartLevel.
		if (IsNotOwner()) {
			return;
		}
		// The sprite stays hidden until StartLevel reveals it; the starting flag prevents a second
		// StartLevel when ForceStart calls Start again.
		if (!starting) {
			sprite_renderer.enabled = false;
			StartCoroutine(StartLevel());
		}
    }

	/// <summary>
	/// Re-runs Start, which recomputes life and starts StartLevel only when it is not already
	/// running.
	/// </summary>
	public void ForceStart() {
		Start();
    }

	/// <summary>
	/// The pair key is used both as the input slot and as the player slot.
	/// </summary>
	public void InitController(KeyValuePair<int, Syringue.Type> pair) {
		StartCoroutine(SetController(pair.Key, pair));
    }

	/// <summary>
	/// Binds the UI components before yielding, then after one frame assigns the slot, fetches the
	/// Rewired player and initialises the GUI, syringe, score and versus team.
	/// </summary>
	public IEnumerator SetController(int num_controller, KeyValuePair<int, Syringue.Type> pair) {
		int c = pair.Key;
		Syringue.Type st = pair.Value;
		input_controller = num_controller;
		player_ui = GameObject.Find("Player" + c + "UI");
		player_gui = player_ui.GetComponent<PlayerGUI>();
		player_score = player_ui.GetComponent<PlayerScore>();
		syringue = player_ui.GetComponent<Syringue>();
		player_hint = GetComponent<PlayerHint>();
		player_taunt = player_ui.GetComponent<PlayerTaunt>();
		player_input = player_ui.GetComponent<PlayerInput>();
		yield return new WaitForEndOfFrame();
		controller = c;
		// UpdateHuman returns early until this lookup succeeds, so input starts only after the end
		// of the first frame.
		rewired_player = ReInput.players.GetPlayer("Player" + controller);
		type_bis = controller + "";
		syringue_type = st;
		player_gui.Init(char_name, c);
		syringue.InitSyringue(c, st);
		// GODMOTHER shows a trail for its whole duration, not only during berserk.
		if (st == Syringue.Type.GODMOTHER) {
			trail_effect.ActiveTrail();
		}
		player_score.InitStats();
		if (GameManager.versus) {
			// In versus, the team number comes from PlayerPrefs under Global.string_player_team +
			// controller.
			team = PlayerPrefs.GetInt(Global.string_player_team + controller);
		}
		// Clears any rumble left on this slot's joysticks.
		EndVibration();
    }

	/// <summary>
	/// Switches the player to bot control: creates an offensive AI, fills the target lists, picks a
	/// first target, arms the close-player check and hands control back.
	/// </summary>
	public void InitAI() {
		ai = new AI(AI.Type.PLAYER, AI.BehaviorState.OFFENSIVE);
		FindTargets();
		DetectTarget();
		detection_cooldown = detection_cooldown_max;
		ReleaseControls();
	}

	// Update is called once per frame
	protected override void Update () {
		// When Toolbox.debug is set, single keys toggle bot mode, invincibility, damage, death,
		// syringe type and similar test actions; the else-if chain handles at most one of these
		// per frame.
		if (Toolbox.debug) {
			if (Input.GetKeyDown(KeyCode.Keypad0) && controller > 1) {
				is_bot = !is_bot;
				if (is_bot) {
					InitAI();
				}
			} else if (Input.GetKeyDown(KeyCode.F1)) {
				Cheats.invincible = !Cheats.invincible;
			} else if (Input.GetKeyDown(KeyCode.F4)) {
				Damage((float) life);
			} else if (Input.GetKeyDown(KeyCode.F5) && controller > 1) {
				DoStab(dir_x);
				Damage((float) life);
			} else if (Input.GetKeyDown(KeyCode.F6)) {
				current_life = 0.01f;
			} else if (Input.GetKeyDown(KeyCode.F7)) {
				Hurt(new Vector2(-3, 1), true, true, false);
			} else if (Input.GetKeyDown(KeyCode.F8)) {
				FinalDeath();
            } else if (Input.GetKeyDown(KeyCode.F10)) {
				Damage(3);
            } else if (Input.GetKeyDown(KeyCode.LeftShift)) {
				HurtHard(new Vector2(0, 16));
            } else if (Input.GetKeyDown(KeyCode.RightShift)) {
				// Cycles the syringe type by its enum index and wraps after 10 back to 0, for
				// example 10 goes to 11 and then to 0.
				int nb_type = (int) syringue.type;
				nb_type++;
				if (nb_type == 11) {
					nb_type = 0;
				}
				syringue.InitSyringue(controller, (Syringue.Type) nb_type);
				if (syringue.type == Syringue.Type.GODMOTHER) {
					trail_effect.ActiveTrail();
				} else {
					trail_effect.DeactiveTrail();
				}
			}
		}
		// Start opens the pause menu only for a started, active human outside fatalities, boss
		// death and delirium animations; lock_next_input makes the next input frame be skipped.
		if (!is_bot && started && !waiting && !ended && !CameraFollowing.locked && !lock_next_input && !GameManager.IsPlayingFatality() && !GameManager.boss_death && !fatality_on && !GameManager.IsPaused()
			&& rewired_player != null && rewired_player.GetButtonDown("Start")
			&& !anim_info.IsName("Delirium")
			&& !anim_info.IsName("DeliriumLoop")
			&& !anim_info.IsName("VomitDelirium")) {
			lock_next_input = true;
			GameManager.Pause(input_controller);
		}
		// The GUI gets the current and maximum life every frame, even while the player is dead.
		if (player_gui != null) {
			player_gui.Refresh(current_life, life);
		}
		// Dead or GUI-less players only animate, stop rumbling and skip base.Update and all input.
		if (dead || player_gui == null) {
			Animate();
			if (vibration_time > 0) {
				EndVibration();
            }
			// During forced scrolling, a grounded body within the left 5% of the viewport is
			// ejected forward; for example a viewport x of 0.03 triggers DoEject(12, 4).
			if (started && GameManager.camera_following.forced_scrolling_speed != 0 && grounded && freeze_cooldown == 0 && !ended && Camera.main != null) {
				Vector2 _gb_pos = ground_box.transform.position;
				float _ratio = Camera.main.WorldToViewportPoint(_gb_pos).x;
				if (_ratio <= 0.05f) {
					DoEject(new Vector2(12, 4));
				}
			}
			// Cleared here because UpdateHuman, which normally consumes it, does not run on this
			// path.
			lock_next_input = false;
			return;
        }
		// base.Update runs before the input handlers, so they see this frame's inherited state.
		base.Update();
		if (is_bot) {
			UpdateAI();
		} else {
			UpdateHuman();
		}
		float delta = GameManager.delta;
		// Dash lock counts down with the game delta and is clamped at zero, which is the value the
		// dash checks test for.
		if (dash_lock > 0) {
			dash_lock -= delta;
			if (dash_lock <= 0) {
				dash_lock = 0;
			}
		}
		if (inject_cooldown > 0) {
			inject_cooldown -= GameManager.delta;
			if (inject_cooldown <= 0) {
				inject_cooldown = 0;
			}
		}
		// Idle timer: after 3 seconds in Idle the Waiting animation plays and the timer is set to
		// -1.8, so the next play needs 4.8 more seconds of standing still.
		if (started && controls_activated && current_life > 0 && !hited && !struck && move == Vector2.zero && weapon == null && IsInputAvailable() && current_life >= Global.life_player_is_hurt) {
			waiting_time += delta;
			if (waiting_time >= waiting_time_max && anim_info.IsName("Idle")) {
				waiting_time = -waiting_time_max * 0.6f;
				anim.Play("Waiting", -1, 0f);
            }
        } else {
			// Interruptions reset only a positive timer; a negative value left by a recent Waiting
			// play is kept.
			if (waiting_time > 0) {
				waiting_time = 0;
            }
        }
		// Only a plain dash (no combo, grab, pick or slide, no freeze) checks for bodies to pass
		// through.
		if (dash != 0 && combo == 0 && !grab && !pick && !slashing && freeze_cooldown == 0 && freeze_cooldown_lock == 0) {
			CheckEnemyCollision();
		}
		if (freeze_cooldown_lock > 0) {
			freeze_cooldown_lock -= delta;
			if (freeze_cooldown_lock < 0) {
				freeze_cooldown_lock = 0;
			}
		}
		// A waiting player standing in Idle switches to IdleSpeak.
		if (waiting && !ended && !run && move == Vector2.zero && anim_info.IsName("Idle")) {
            anim.Play("IdleSpeak");
        }
		// GODMOTHER drains Global.drug_poison_damage_per_second each second, but only while life
		// is above that amount, so the drain alone cannot empty the bar.
		if (started && !waiting && !ended && syringue != null && syringue.type == Syringue.Type.GODMOTHER && current_life > Global.drug_poison_damage_per_second) {
			Damage(Global.drug_poison_damage_per_second * GameManager.delta);
        }
		// A visible sprite that the camera does not see is snapped back to 6% or 94% of the
		// viewport width. && binds tighter than ||, so the boss-death-and-punched case applies on
		// its own.
		if (sprite_renderer.enabled && !is_visible && !GameManager.IsPlayingFatality()) {
			if (boxes_activated && started && !ended && !GameManager.IsStartAnimation() && controls_activated || GameManager.boss_death && punched) {
				Vector2 _gb_pos = ground_box.transform.position;
				float _ratio = Camera.main.WorldToViewportPoint(_gb_pos).x;
				if (_ratio < 0) {
					Debug.Log("rustine camera");
					_gb_pos.x = Camera.main.ViewportToWorldPoint(new Vector3(0.06f, 0, 0)).x;
					ground_box.transform.position = _gb_pos;
					transform.position = _gb_pos;
                } else if (_ratio > 1) {
					Debug.Log("rustine camera");
					_gb_pos.x = Camera.main.ViewportToWorldPoint(new Vector3(0.94f, 0, 0)).x;
					ground_box.transform.position = _gb_pos;
					transform.position = _gb_pos;
				}
            }
        }
		// After the boss dies, a player at zero life is given 1 life back.
		if (GameManager.boss_death && current_life <= 0) {
            AddLife(1);
        }
	}

    /// <summary>
    /// Keeps the hint canvas two steps behind the player sprite and fades the teleport afterimages.
    /// </summary>
    protected override void LateUpdate() {
        base.LateUpdate();
		if (player_hint != null) {
			player_hint.canvas_parent.sortingOrder = sprite_renderer.sortingOrder - 2;
        }
		if (tp_trail_sprites.Count > 0) {
			// Alpha drops by the game delta per frame, so a fresh afterimage at alpha 1 lasts one
			// second of game time; t-- keeps the loop from skipping the entry after a removal.
			for (int t = 0; t < tp_trail_sprites.Count; t++) {
				SpriteRenderer _sr = tp_trail_sprites[t];
				float _alpha = _sr.color.a - GameManager.delta;
				if (_alpha <= 0) {
					Destroy(_sr.gameObject);
					tp_trail_sprites.RemoveAt(t--);
                } else {
					_sr.color = new Color(1, 1, 1, _alpha);
                }
            }
        }
    }

	/// <summary>
	/// Human input for one frame. It either replays a buffered action and returns, or handles
	/// movement, running, one button press, charges, vibration and flipping.
	/// </summary>
	private void UpdateHuman() {
		float delta = GameManager.delta;
		// Falls back to Time.deltaTime when the game delta is zero or negative, so rumble still
		// times out while game time is stopped.
		if (vibration_time > 0) {
			vibration_time -= (delta > 0 ? delta : Time.deltaTime);
			if (vibration_time <= 0 || waiting) {
				EndVibration();
			}
		}
		// Intro walk-in and cinematic waits own the frame when they are active.
		if (CheckStarted()) {
			return;
		}
		if (CheckWaiting()) {
			return;
		}
		// Input is ignored for the first second of a scene (0.01 s in versus), while the camera is
		// locked, and until a Rewired player exists.
		if (GameManager.scene_time < (GameManager.versus ? 0.01f : 1) || CameraFollowing.locked || rewired_player == null) {
			return;
		}
		if (GameManager.IsPaused() || !started || waiting || ended) {
			if (vibration_time > 0) {
				EndVibration();
            }
			return;
		}
		// Consumes the one-frame input lock set by pause, wait end or bot switch.
		if (lock_next_input) {
			lock_next_input = false;
			return;
        }
		// While this player is being sampled, its Hit animation is held on its first frame at
		// speed 0; the speed returns to 1 once that ends and no freeze remains.
		if (sample) {
			CheckSample();
        } else if (sampled) {
			anim.Play("Hit", -1, 0f);
			anim.speed = 0;
        } else if (!sampled && anim_info.IsName("Hit") && anim.speed == 0 && freeze_cooldown == 0) {
			anim.speed = 1;
        }
		if (temp_life_down > current_life) {
			temp_life_down -= delta * Global.player_temp_life_speed;
        }

		// Remembers whether the last active controller was a keyboard, which StartVibration checks
		// through sleep_mode.
		if (rewired_player != null && rewired_player.controllers != null && rewired_player.controllers.GetLastActiveController() != null) {
			if (!sleep_mode && rewired_player.controllers.GetLastActiveController().type == ControllerType.Keyboard) {
				sleep_mode = true;
			} else if (sleep_mode && rewired_player.controllers.GetLastActiveController().type == ControllerType.Joystick) {
				sleep_mode = false;
			}
        }

		// On mappe les positions du joystick aux axes
		Vector2 inputs = new Vector2(rewired_player.GetAxis("Horizontal"), rewired_player.GetAxis("Vertical"));
		// With the analog stick at rest, the four direction buttons build the input instead;
		// opposite buttons cancel out to 0.
		if (inputs == Vector2.zero) {
			inputs = new Vector2((rewired_player.GetButton("Left") ? -1 : 0) + (rewired_player.GetButton("Right") ? 1 : 0), (rewired_player.GetButton("Down") ? -1 : 0) + (rewired_player.GetButton("Up") ? 1 : 0));
		}
		float local_horizontal = inputs.x;
		// Values strictly between 0 and Global.calibration in either sign count as 0.
		if (local_horizontal > 0 && local_horizontal < Global.calibration || local_horizontal < 0 && local_horizontal > -Global.calibration) {
			local_horizontal = 0;
        }
		// GetHorizontal and GetVertical turn the filtered values into -1, 0 or 1 and count taps
		// for the double-tap run and dash.
		horizontal = GetHorizontal(local_horizontal);
		float local_vertical = inputs.y;
		if (local_vertical > 0 && local_vertical < Global.calibration || local_vertical < 0 && local_vertical > -Global.calibration) {
			local_vertical = 0;
        }
		vertical = GetVertical(local_vertical);
		// old_input keeps the previous frame's direction, used for release detection and for the
		// run inertia in CancelRun.
		old_input = new Vector2(last_control.x, last_control.y);
		last_control = new Vector2(horizontal, vertical);
		int dir = (int) horizontal;
		int up = (int) vertical;
		if (!fatality_on) {
			// Input buffer window: near the end of a punch lock (below Global.input_comfort),
			// during a dash with a pending input, while sliding, or while throwing. Presses are
			// stored rather than executed, checked in the order Punch, Kick, Grab, then held Life
			// and Berserk.
			if (punch_lock_cooldown > 0 && punch_lock_cooldown < Global.input_comfort || dash == 1 && last_input != string.Empty || controls_activated && dash == 0 && slash_speed != 0 || throwing != 0) {
				if (rewired_player.GetButtonDown("Punch")) {
					last_input = "Punch";
				} else if (rewired_player.GetButtonDown("Kick")) {
					last_input = "Kick";
				} else if (rewired_player.GetButtonDown("Grab")) {
					last_input = "Grab";
				} else if (rewired_player.GetButton("Life")) {
					last_input = "Life";
				} else if (rewired_player.GetButton("Berserk")) {
					last_input = "Berserk";
				}
				// The direction held with a buffered press is kept so the player can turn before
				// the action replays.
				if (last_input != string.Empty && dir != 0) {
					last_input_dir = dir;
                }
            }
        }
		// combo cycles back to 0 after the last step of the chain.
		if (combo == nb_combos) {
			combo = 0;
        }
		// Replays the buffered action once the punch lock and slide are over, after first turning
		// toward the buffered direction unless grabbing or throwing.
		if (last_input != string.Empty && punch_lock_cooldown == 0 && slash_speed == 0) {
			if (last_input_dir != 0) {
				if (dir_x != last_input_dir && punch >= 0 && !grab && throwing == 0) {
					DoFlip();
				}
				last_input_dir = 0;
            }
			// While waiting or after the level ends, the buffered action is dropped.
			if (waiting || ended) {
            } else if (last_input == "Punch") {
				if (dash == 1) {
					StartCoroutine(LaunchSlash(1));
                } else if (grounded && grab_punch_max > 0 && throwing == 0 
					&& grab && pick && punch == 0) {
					focus_load_time = (berserk ? Global.berserk_focus_charge_coeff : 1) * focus_charge_time;
					punch_lock_cooldown = grab_punch_lock_cooldown;
					LaunchPunchGrab();
                } else if (!grab && !pick && punch != 2 && punch != 3 && punch != 4 && !anim_info.IsName("FocusPunch")
					&& !anim_info.IsName("FocusGroundPunch")
					&& !anim_info.IsName("FocusPunchWeapon")
					&& !anim_info.IsName("FocusGroundPunchWeapon")) {
					focus_load_time = 0;
					LaunchPunch(dir);
                }
				// If Punch is no longer held on the ground the focus charge is cancelled;
				// otherwise it restarts, unless the weapon cannot be charged.
				if (grounded && !rewired_player.GetButton("Punch")) {
					focus_load_time = 0;
				} else if (weapon == null || weapon.CanBeCharged()) {
					focus_load_time = (berserk ? Global.berserk_focus_charge_coeff : 1) * focus_charge_time;
				}
			} else if (last_input == "Kick") {
				if (dash == 1) {
					StartCoroutine(LaunchSlash(2));
				} else if (grounded && punch <= 1) {
					int type = 1;
					if (punch_given >= punch_min_counter) {
						if (local_horizontal > Global.joystick_cap || local_horizontal < -Global.joystick_cap) {
							type = 2;
                        } else if (local_vertical > Global.joystick_cap) {
							type = 3;
                        } else {
							type = 4;
                        }
                    }
					LaunchKick(dir, type);
                } else {
					combo = 0;
					LaunchPunch(dir);
                }
			} else if (last_input == "Grab") {
				// A buffered grab during a forward dash or run becomes a tackle.
				if (dash == 1 && (anim_info.IsName("DashForward") || anim_info.IsName("Run"))) {
					LaunchTackle();
				} else if (throwing == 0 && grab && pick) {
					StartCoroutine(LaunchThrow());
				} else if (throwing == 4 && focus) {
					focus = false;
					if (local_horizontal != 0 && Mathf.Sign(local_horizontal) != dir_x) {
						DoFlip();
                    }
				} else if (weapon == null && throwing == 0 && slash_speed == 0 && !pick) {
					LaunchGrab();
                } else if (weapon != null && throwing == 0 && !pick) {
					// Holding the stick down with little horizontal tilt puts the weapon down; any
					// other grab input throws it.
					if (vertical < -Global.joystick_cap && horizontal < Global.joystick_cap && horizontal > -Global.joystick_cap) {
						PutWeaponDown();
                    } else {
						LaunchThrowWeapon();
					}
                }
			} else if (last_input == "Life") {
				// A heal needs a full syringe slot, healing allowed by the syringe, no attack in
				// progress and missing life.
				if (!injected && can_inject && syringue.can_heal && controls_activated && punch == 0 && special == 0 && syringue.drug_quantity >= syringue.slot_quantity && current_life < life) {
					if (run) {
						CancelRun();
					}
					if (IsInputAvailable()) {
						injection_type = "life";
						if (LaunchInject()) {
							injected = true;
						}
                    }
                }
			} else if (last_input == "Berserk") {
				if (!injected && can_berserk && syringue.can_berserk && controls_activated && punch == 0 && special == 0 && syringue.drug_quantity >= syringue.slot_quantity) {
					if (run) {
						CancelRun();
					}
					if (IsInputAvailable()) {
						injection_type = "berserk";
						if (LaunchInject()) {
							injected = true;
						}
					}
				}
			}
			// The buffer is emptied and the frame ends here, so movement and new presses wait for
			// the next frame.
			last_input = string.Empty;
			return;
		} else {
			// ----- RUN ------ Plusieurs appuis rapides sur la même direction = run
			if (controls_activated && CanMove()) {
				if (nb_button_down.x > 1 && run_cooldown.x > 0 && horizontal != 0 && horizontal == last_dir.x && !focus) {
					LaunchRun();
				} else if (dash_lock == 0 && !run && !catched && grounded && nb_button_down.y > 1 && run_cooldown.y > 0 && vertical != 0 && vertical == last_dir.y && punch_lock_cooldown <= Global.input_lock_security) {
					// Dash Up and Down
					Dash(new Vector2(0, dash_speed.y * vertical));
				}
				// Movement is applied every frame controls allow; otherwise the player is held
				// still unless a dash is carrying it.
				Move(dir, up);
            } else {
				if (dash == 0) {
                    Move(0, 0);
                }
            }
			// Runs even without stick input so the run window timers keep counting down.
			ManageRun(delta, horizontal, local_horizontal, vertical, local_vertical); // La vitesse de course s'actualise même si le joystick ne renvoie plus de valeurs
			// OTHER KEYS
			if (run && horizontal == 0 && vertical == 0 && run_cooldown.x == 0 && run_cooldown.y == 0) {
				CancelRun();
			}
			// Dash eligibility: grounded, not frozen, stunned, injected, throwing or vomiting, and
			// either holding a grab, lying down, hit, or free to act.
			bool already_button = false; // Pour que l'action ne soit faite qu'une fois
			bool dash_checked = false;
			if (grounded && freeze_cooldown == 0 && !stunned && !feared && !hited_balls && !injected && throwing == 0 
				&& !invincible && !fatality_on && char_fatality == null && !launch_vomit && !anim_info.IsName("Vomit")
				&& (anim_info.IsName("GrabHold") 
				|| anim_info.IsName("GrabChargeFocus") 
				|| anim_info.IsName("GrabChargedFocus") 
				|| anim_info.IsName("LayDown") && !hited 
				|| anim_info.IsName("Hit") 
				|| controls_activated && (run || focus_charged || (!punched && !hited && !catched)) && !anim_info.IsName("Delirium") && !anim_info.IsName("DeliriumLoop"))) {
				if (dash_lock == 0 && punch_lock_cooldown <= Global.input_lock_security) {
					dash_checked = true;
					// Dashing interrupts everything: it ends the punch cooldown, any sample, and
					// every coroutine on this component, such as pending slashes and throws.
					if (rewired_player.GetButtonDown("Dash")) {
						if (!anim_info.IsName("DashForward") && !anim_info.IsName("DashBackward")) {
							// DASH (joystick, bouton ou autre)
							already_button = true;
							EndPunchCooldown();
							punch = 0;
							if (sample) {
								EndSample(true);
							}
							StopAllCoroutines();
							// Dash direction priority is horizontal stick, then vertical stick,
							// then the facing direction.
							if (dir != 0) {
								Dash(new Vector2((float) dash_speed.x * dir, 0));
							} else if (up != 0) {
								Dash(new Vector2(0, up * dash_speed.y));
							} else {
								Dash(new Vector2((float) dash_speed.x * dir_x, 0));
							}
						}
					}
				}
			}
			// A Dash press while not eligible counts as an attempt to break free.
			if (!dash_checked && rewired_player.GetButtonDown("Dash")) {
				already_button = true;
				CheckRelease();
            }
			// Only one button is handled per frame; the else-if order gives Jump priority over
			// Punch, Kick, Grab, Sample, Life, Berserk and Select.
			if (already_button) {
				if (!controls_activated) {
					CheckRelease();
				}
			} else if (rewired_player.GetButtonDown("Jump")) {
				// A jump is allowed with controls, while holding a grab, or from a dash that was
				// not interrupted by a hit.
				if ((controls_activated || anim_info.IsName("GrabHold") || dash == 1 && !hited && !struck && !punched) && grounded && special == 0) {
					LaunchJump();
                } else if (!controls_activated) {
					CheckRelease();
                }
			} else if (rewired_player.GetButtonDown("Punch")) {
				if (controls_activated && slash_speed == 0 
					&& !anim_info.IsName("FocusPunch") && !anim_info.IsName("FocusGroundPunch")
					&& !anim_info.IsName("FocusPunchWeapon") && !anim_info.IsName("FocusGroundPunchWeapon")
					&& punch != 2) {
					CancelRun();
					LaunchPunch(dir);
					// A new punch starts the focus countdown if none is running, and a press while
					// one is running cancels it.
					if (focus_load_time == 0 && (weapon == null || weapon.CanBeCharged())) {
						focus_load_time = (berserk ? Global.berserk_focus_charge_coeff : 1) * focus_charge_time;
					} else {
						focus_load_time = 0;
					}
                } else if (dash == 1) {
					StartCoroutine(LaunchSlash(1));
				} else {
					// With controls locked during an empty grab the press only starts a focus
					// charge; with a held character it starts a grab punch; otherwise it counts
					// toward breaking free.
					if (grounded && grab && grab_char_script == null && (weapon == null || weapon.CanBeCharged())) {
						focus_load_time = (berserk ? Global.berserk_focus_charge_coeff : 1) * focus_charge_time;
					} else if (grounded && grab_punch_max > 0 && throwing == 0 && grab && pick && punch == 0
						&& punch_lock_cooldown == 0) {
						focus_load_time = (berserk ? Global.berserk_focus_charge_coeff : 1) * focus_charge_time;
						punch_lock_cooldown = grab_punch_lock_cooldown;
						LaunchPunchGrab();
					} else if (!controls_activated) {
						CheckRelease();
					}
                }
			} else if (rewired_player.GetButtonDown("Kick")) {
				if (controls_activated && !focus && slash_speed == 0) {
					CancelRun();
					if (grounded) {
						int type = 1;
						if (punch_given >= punch_min_counter) {
							if (local_horizontal > Global.joystick_cap || local_horizontal < -Global.joystick_cap) {
								type = 2;
							} else if (local_vertical > Global.joystick_cap) {
								type = 3;
							} else {
								type = 4;
							}
						}
						LaunchKick(dir, type);
					} else {
						combo = 0;
						LaunchPunch(dir);
					}
				} else if (dash == 1) {
					StartCoroutine(LaunchSlash(2));
                } else if (!controls_activated) {
					CheckRelease();
                }
			} else if (rewired_player.GetButtonDown("Grab")) {
				// With a weapon, Grab throws it or puts it down. Otherwise a character in grab
				// reach takes priority over picking up a nearby weapon.
				if (controls_activated && IsInputAvailable()) {
					if (weapon != null && throwing == 0 && !pick) {
						if (vertical < -Global.joystick_cap && horizontal < Global.joystick_cap && horizontal > -Global.joystick_cap) {
							PutWeaponDown();
						} else {
							LaunchThrowWeapon();
						}
					} else if (punch > -1 && !pick && !focus) {
						Vector2 _pos = ground_box.transform.position;
						bool _hit_character = false;
						// Ground hitboxes up to grab_range ahead are checked; the player's own
						// box, non-enemies, bosses and characters that cannot take damage from
						// this player are ignored.
						RaycastHit2D[] _hits = Physics2D.LinecastAll(_pos, new Vector2(_pos.x + dir_x * grab_range, _pos.y), 1 << LayerMask.NameToLayer("GroundHitbox"));
						foreach (RaycastHit2D _hit in _hits) {
							Collider2D _col_hit = _hit.collider;
							if (_col_hit == null || !IsEnemy(_col_hit.gameObject, false) || _col_hit.gameObject.GetInstanceID() == ground_box.GetInstanceID()) {
								continue;
							}
							Character _colliding_character = _col_hit.transform.parent.GetComponentInChildren<Character>();
							if (_colliding_character != null && !_colliding_character.IsBoss() && _colliding_character.CanTakeDamage(this)) {
								_hit_character = true;
								break;
							}
						}
						if (!_hit_character) {
							Weapon _weapon_collect = PickWeapon(true);
							if (_weapon_collect != null) {
								weapon = _weapon_collect;
								CheckWeapon();
								GameAchievements.weapon_picked = true;
							} else {
								// Grabs start the grab charge timer so that holding Grab can lead
								// to a charged throw.
								grab_load_time = grab_charge_time;
								LaunchGrab();
							}
						} else {
							grab_load_time = grab_charge_time;
							LaunchGrab();
						}
					}
				} else if (controls_activated && !grounded && !punched && weapon == null && throwing == 0) {
					// An air grab needs the body to be higher above the ground box than
					// Global.grab_min_ground_distance.
					if (Vector2.Distance(ground_box.transform.position, transform.position) > Global.grab_min_ground_distance) {
						LaunchGrabAir();
					}
                } else if (throwing == 0 && grab && pick) {
					StartCoroutine(LaunchThrow());
				} else if (throwing == 4 && focus) {
					focus = false;
					if (local_horizontal != 0 && Mathf.Sign(local_horizontal) != dir_x) {
						DoFlip();
					}
				} else if (dash == 1 || run) {
					LaunchTackle();
				} else if (!controls_activated && !fatality_on) {
					CheckRelease();
				}
			} else if (rewired_player.GetButtonDown("Sample")) {
				if (controls_activated ) {
					if (run) {
						CancelRun();
					}
					if (IsInputAvailable()) {
						LaunchSample();
                    }
				} else if (!controls_activated) {
					CheckRelease();
				}
			} else if (!injected && rewired_player.GetButtonDown("Life")) {
				if (can_inject && syringue.can_heal && controls_activated && punch == 0 && syringue.drug_quantity >= syringue.slot_quantity && current_life < life) {
					if (run) {
						CancelRun();
					}
					if (IsInputAvailable() || slash_speed != 0) {
						injection_type = "life";
						if (LaunchInject()) {
							injected = true;
						}
					}
				}
			} else if (!injected && rewired_player.GetButtonDown("Berserk")) {
				if (can_berserk && syringue.can_berserk && controls_activated && punch == 0 && syringue.drug_quantity >= syringue.slot_quantity) {
					if (run) {
						CancelRun();
					}
					if (IsInputAvailable() || slash_speed != 0) {
						injection_type = "berserk";
						if (LaunchInject()) {
							injected = true;
						}
					}
				}
			} else if (rewired_player.GetButtonDown("Select")) {
				if (controls_activated && grounded && IsInputAvailable()) {
					if (anim_info.IsName("Idle") || anim_info.IsName("Walk") || anim_info.IsName("Waiting")) {
						Taunt();
						return;
                    }
                }
			} else {
				// A frame without any handled press re-enables injection, and a change in stick
				// direction counts as a struggle to break free.
				injected = false;
				if (old_input != last_control) {
					// Controles relâchés
					CheckRelease();
				}
			}
			// FOCUS CHARGE
			if (controls_activated && grounded && !focus && !run && dash == 0 && !jump && special == 0 && !land && !end_punch_ground) {
				if (rewired_player.GetButton("Punch")) {
					slide_speed = 0;
                    if (focus_load_time == 0 && punch_lock_cooldown == 0 && !focus_charged && !focus && (weapon == null || weapon.CanBeCharged())) {
						focus_load_time = (berserk ? Global.berserk_focus_charge_coeff : 1) * focus_charge_time;
                    } else if (focus_load_time > 0) {
						focus_load_time -= delta;
                        if (focus_load_time <= 0) {
							if (!anim_info.IsName("FocusPunch") && !anim_info.IsName("FocusGroundPunch")
								&& !anim_info.IsName("FocusPunchWeapon")
								&& punch <= 0) {
								focus_load_time = 0;
								LaunchFocus();
                            } else {
								focus_load_time += delta;
                            }
                        }
                    }
				}
			} else if (!controls_activated && grounded && !punched && grab && grab_punch_max > 0 && !land) {
				if (rewired_player.GetButton("Punch")) {
                    if (focus_load_time == 0 && punch_lock_cooldown == 0 && !focus_charged && !focus) {
						focus_load_time = (berserk ? Global.berserk_focus_charge_coeff : 1) * focus_charge_time;
                    } else if (focus_load_time > 0) {
						focus_load_time -= delta;
						if (focus_load_time <= 0) {
							if (!anim_info.IsName("FocusPunch") && !anim_info.IsName("FocusGroundPunch")
								&& !anim_info.IsName("FocusPunchWeapon")) {
								focus_load_time = 0;
								LaunchFocus();
							} else {
								focus_load_time += delta;
							}
                        }
					}
                }
            }
			// GRAB CHARGE
			if (rewired_player.GetButton("Grab")) {
				holding_grab = true;
				if (grab_load_time > 0 && grab) {
                    grab_load_time -= delta;
                    if (grab_load_time <= 0) {
						grab_load_time = 0;
						ChargeGrab();
                    }
                }
            } else if (rewired_player.GetButtonUp("Grab")) {
				holding_grab = false;
				if (throwing == 4 && focus && local_horizontal != 0 && Mathf.Sign(local_horizontal) != dir_x) {
					DoFlip();
                }
				if (grab_charged) {
					grab_charged = false;
					if (throwing == 0 && grab && pick) {
                        StartCoroutine(LaunchThrow());
                    } else if (char_name == Character.Name.BORIS && grounded && grab && throwing == 4) {
						EndGrabUp();
					}
				} else if (char_name == Character.Name.BORIS && throwing == 4) {
					EndGrabUp();
				}
			} else if (char_name == Character.Name.BORIS && throwing == 4) {
				if (rewired_player.GetButtonUp("Down") || vertical == 0) {
                    holding_grab = false;
					if (focus && local_horizontal != 0 && Mathf.Sign(local_horizontal) != dir_x) {
						DoFlip();
					}
					EndGrabUp();
                }
            }
			// Vibration Focus
			if (focus && vibration_time == 0 && ((anim_info.IsName("FocusCharged") || anim_info.IsName("FocusChargedWeapon") || anim_info.IsName("FocusGroundCharged") || anim_info.IsName("FocusGroundChargedWeapon") || anim_info.IsName("GrabChargedFocus") || anim_info.IsName("FocusWalk") || anim_info.IsName("FocusWalkWeapon")) && rewired_player.GetButton("Punch"))
				|| anim_info.IsName("GrabCharged")) {
				StartVibration(Vibration.Type.FOCUS_CHARGED);
			}
			// Charge vers le bas
			holding = grab_char_script != null && throwing == 0;
			// BORIS starts a downward throw charge by pushing the stick fully down while holding a
			// character.
			if (char_name == Character.Name.BORIS && holding 
				&& focus_load_time == 0 && vertical == -1 && punch == 0 
				&& grab_char_script != null && !fatality_on && char_fatality == null) {
				ChargeThrowDown();
            }
			// Bouton pour relâcher
			if (char_name == Character.Name.BORIS && grounded && grab && throwing == 4 && throw_charged && grab_char_script != null && rewired_player.GetButtonDown("Grab")) {
				EndGrabUp();
			}
		}
		// Releasing Punch during any focus charge animation validates the focus if the player may
		// attack, otherwise it resets the punch.
		if (anim_info.IsName("FocusCharge") || anim_info.IsName("FocusCharged") || anim_info.IsName("FocusWalk")
			|| anim_info.IsName("FocusChargeWeapon") || anim_info.IsName("FocusChargedWeapon") || anim_info.IsName("FocusWalkWeapon") 
			|| anim_info.IsName("FocusGroundCharge") || anim_info.IsName("FocusGroundCharged") || anim_info.IsName("FocusGroundChargeWeapon") || anim_info.IsName("FocusGroundChargedWeapon") 
			|| anim_info.IsName("GrabChargeFocus") || anim_info.IsName("GrabChargedFocus")
			) {
			if (!rewired_player.GetButton("Punch")) {
				if (controls_activated || (grab_punch_max > 0 && grounded && !punched && grab)) {
					ValidateFocus();
                } else {
					ResetPunch();
				}
				focus_load_time = 0;
            }
        }
		// Releasing a button always clears its charge timer, whichever branch ran above.
		if (rewired_player.GetButtonUp("Punch")) {
			focus_load_time = 0;
        }
		if (rewired_player.GetButtonUp("Grab")) {
			grab_load_time = 0;
        }
		// DIR FLIP
		if (controls_activated && punch_lock_cooldown == 0 && (punch == 0 || focus_charged && punch >= 0)
			&& inputs.x != 0 && throwing == 0 && horizontal != 0 && Mathf.Sign(horizontal) != dir_x) {
			do_flip = true;
        } else if (anim_info.IsName("GrabCharged") && local_horizontal != 0 && Mathf.Sign(local_horizontal) != dir_x) {
			do_flip = true;
		}
	}

	/// <summary>
	/// Bot decisions for one frame: periodic close-player checks and target refreshes, then one
	/// top-level behaviour chosen by priority, then the attack timers.
	/// </summary>
	private void UpdateAI() {
		if (CheckStarted()) {
			return;
		}
		if (CheckWaiting()) {
			return;
		}
		if (GameManager.scene_time < 1) {
			return;
        }
		float delta = GameManager.delta;
		// Every detection_cooldown_max seconds (0.3 by default) the bot checks for players
		// standing on top of it.
		if (controls_activated && detection_cooldown > 0) {
			detection_cooldown -= delta;
            if (detection_cooldown <= 0) {
				detection_cooldown = detection_cooldown_max;
				DetectClosePlayers();
			}
		}
		// Targets are refreshed every 0.5 s plus a random 0 to 0.5 s, so between 0.5 and 1 s
		// apart.
		if ((controls_activated || grab_char_script != null || punch < 0) && target_check_cooldown <= 0) {
			if (targets.Count == 0) {
				FindTargets(false);
			} else {
				UpdateTargets(can_punchground && punch >= 0);
			}
			target_check_cooldown = target_check_cooldown_max + UnityEngine.Random.Range(0f, 0.5f);
		} else {
			target_check_cooldown -= delta;
		}
		if (GetLife() > 0) {
			if (focus_charged) {
				// Against IsBoss3 a charged focus is fired facing left.
				if (target_script != null && target_script.IsBoss3() && dir_x == 1) {
					DoFlip();
				}
				ValidateFocus();
			} else if (sample) {
				// Sampling is abandoned when two or more enemies are detected nearby.
				if (enemies_detected.x + enemies_detected.y > 1) {
					EndSample(true);
					target_vomiting = null;
                } else {
					CheckSample();
                }
			} else if (controls_activated && grounded && !punched) {
				// Explosive, molotov and smoke weapons are thrown at once to the right.
				if (weapon != null && (weapon.type == Weapon.Type.EXPLOSIVE || weapon.type == Weapon.Type.MOLOTOV || weapon.type == Weapon.Type.SMOKE)
					&& !pick && throwing == 0) {
					if (dir_x == -1) {
						Flip();
                    }
					LaunchThrowWeapon();
				} else if (weapon != null && GameManager.current_scene == "Level 8-5" && !pick && !grab && throwing == 0) {
					float _x = ground_box.transform.position.x;
					Vector2 _cam_pos = Camera.main.transform.position;
					if ((_x < _cam_pos.x && dir_x == 1) || (_x > _cam_pos.x && dir_x == -1)) {
						Flip();
                    }
					LaunchThrowWeapon();
				} else {
					// Heal when a slot is full and fewer than two enemies are near, and life is
					// below two thirds (not in Level 8-5) or at most a quarter. With life 9 that
					// means below 6, or at most 2.25 in Level 8-5.
					if (can_inject && !injected && syringue.can_heal && syringue.drug_quantity >= syringue.slot_quantity
					&& (GameManager.current_scene != "Level 8-5" && current_life < 2f * life / 3f || current_life <= life / 4f) 
					&& enemies_detected.x + enemies_detected.y < 2) {
						injection_type = "life";
						if (LaunchInject()) {
							injected = true;
						}
					} else if (seek_weapon != null) {
						if (weapon != null || pick || special != 0 || !seek_weapon.is_visible || seek_weapon.GetLife() == 0 || seek_weapon.GetTaker() != null || seek_weapon.GetOwner() != null) {
							seek_weapon = null;
						} else {
							Vector3 _ratio = Camera.main.WorldToViewportPoint(seek_weapon.ground_box.transform.position);
							if (_ratio.x <= 0.05f || _ratio.x >= 0.95f) {
								seek_weapon = null;
							} else {
								Vector2 _pos = ground_box.transform.position;
								Vector2 _weapon_pos = seek_weapon.ground_box.transform.position;
								if (Vector2.Distance(_pos, _weapon_pos) < 0.8f) {
									seek_weapon = null;
								} else {
									Vector2 _seek = new Vector2(_weapon_pos.x - _pos.x, _weapon_pos.y - _pos.y);
									// Each axis moves by the offset itself when under 1, otherwise
									// by its sign, with dead zones of 0.2 in x and 0.05 in y; an
									// offset of (0.5, 3) gives Move(0.5, 1).
									Move(Mathf.Abs(_pos.x - _weapon_pos.x) > 0.2f ? (Mathf.Abs(_seek.x) < 1 ? _seek.x : Mathf.Sign(_seek.x)) : 0,
										Mathf.Abs(_pos.y - _weapon_pos.y) > 0.05f ? (Mathf.Abs(_seek.y) < 1 ? _seek.y : Mathf.Sign(_seek.y)) : 0);
								}
							}
						}
					} else if ((targets.Count == 0 || player_target_script != null && player_target_script.GetLife() == 0) && (target_vomiting == null || syringue.IsFull()) && ally_script == null) {
						if (player_target_script != null) {
							if (!run && Vector2.Distance(player_target_script.ground_box.transform.position, ground_box.transform.position) > 5) {
								LaunchRun();
							} else if (run && Vector2.Distance(player_target_script.ground_box.transform.position, ground_box.transform.position) < 4) {
								CancelRun();
							}
						}
						FollowPlayer();
						DetectTarget();
					} else if (target_vomiting != null && !syringue.IsFull() && target_vomiting.grounded && !sample && !pick && special == 0 && (enemies_detected.x + enemies_detected.y < 2 || targets.Count == 0)) {
						if (!target_vomiting.is_visible || target_vomiting.special == -1 || target_vomiting.drug_quantity <= 0 
							|| target_vomiting.ground_box == null || !target_vomiting.is_visible || sample_player_script != null) {
							target_vomiting = null;
                        } else {
							Vector2 _pos = ground_box.transform.position;
							Vector2 _enemy_pos = target_vomiting.ground_box.transform.position;
							float _dist = Vector2.Distance(_pos, _enemy_pos);
							Vector2 _seek = new Vector2(_enemy_pos.x - _pos.x, _enemy_pos.y - _pos.y);
							Move(Mathf.Abs(_pos.x - _enemy_pos.x) > 0.08f ? (Mathf.Abs(_seek.x) < 1 ? _seek.x : Mathf.Sign(_seek.x)) : 0,
								Mathf.Abs(_pos.y - _enemy_pos.y) > 0.04f ? (Mathf.Abs(_seek.y) < 1 ? _seek.y : Mathf.Sign(_seek.y)) : 0);
							if (_dist < 0.3f) {
								LaunchSample();
							}
						}
                    } else if (targets.Count == 0 && ally_script != null) {
						// An ally is only approached while its life is zero; a living ally is
						// dropped as a sampling target.
						if (!ally_script.grounded || sample || pick || special != 0 || ally_script.GetLife() > 0) {
							ally_script = null;
						} else {
							Vector2 _pos = ground_box.transform.position;
							Vector2 _ally_pos = ally_script.ground_box.transform.position;
							float _dist = Vector2.Distance(_pos, _ally_pos);
							Vector2 _seek = new Vector2(_ally_pos.x - _pos.x, _ally_pos.y - _pos.y);
							Move(Mathf.Abs(_pos.x - _ally_pos.x) > 0.08f ? (Mathf.Abs(_seek.x) < 1 ? _seek.x : Mathf.Sign(_seek.x)) : 0,
								Mathf.Abs(_pos.y - _ally_pos.y) > 0.04f ? (Mathf.Abs(_seek.y) < 1 ? _seek.y : Mathf.Sign(_seek.y)) : 0);
							if (_dist < 0.3f) {
								LaunchSample();
							}
						}
					} else if (target_ground != null) {
						target_vomiting = null;
						if (run) {
							CancelRun();
						}
						if (dash == 0 && slash_speed == 0 && !anim_info.IsName("DashForward") && !anim_info.IsName("DashBackward")) {
							ManageAI();
						}
					}
				}
			} else if (punch == 0 && ((catched && catcher_script != null && catcher_script.IsHolding() || grounded && punched && hited && attackers.Count > 0) && UnityEngine.Random.Range(0f, 1f) > 0.8f) || boss_leg_attacker != null) {
				CheckRelease();
			}
			// Only the first positive timer of punch, ground punch and grab punch is counted down
			// in a frame.
			if (punch_cooldown > 0) {
				punch_cooldown -= delta;
				if (punch_cooldown <= 0) {
					punch_cooldown = 0;
					// A punch timer that ends in the air sets combo 1 instead of punching.
					if (!grounded) {
						combo = 1;
					} else if (punch_lock_cooldown == 0) {
						ActivatePunch();
					}
				}
			} else if (punch_ground_cooldown > 0) {
				punch_ground_cooldown -= delta;
				if (punch_ground_cooldown <= 0) {
					// A ground punch waiting on a punch lock is retried next frame by leaving a
					// tiny timer.
					if (punch_lock_cooldown <= 0) {
						punch_ground_cooldown = 0;
						ActivatePunchGround();
					} else {
						punch_ground_cooldown = 0.001f;
					}
				}
			} else if (punch_grab_cooldown > 0) {
				punch_grab_cooldown -= delta;
                if (punch_grab_cooldown <= 0) {
					ActivatePunchGrab();
				}
			}
			// Security
			if (punch_grab_cooldown == 0 && grab && grab_char_script != null && grab_char_script.catched) {
				ActivatePunchGrab();
			}
			// Leaves the charged grab state, which a bot would not release by itself.
			if (focus && grab && pick && throwing == 4 && anim_info.IsName("GrabCharged")) {
				EndFocus();
				LockControls();
			}
		}
	}
	
	/// <summary>
	/// Returns true when it took over the frame: versus and challenge start at once; otherwise,
	/// before the start, the player walks in from the left with controls and colliders off.
	/// </summary>
	private bool CheckStarted () {
		if (!started && (GameManager.versus || GameManager.challenge)) {
			StartPlayer();
			return true;
		}
		// Animation de démarrage du niveau
		if (!started && (GameManager.current_scene != "Level 1-1" && GameManager.current_scene != "Level 7-4" || GameManager.current_checkpoint >= 0 || Camera.main.transform.position.x >= 3)) {
			controls_activated = false;
			if (boxes_activated) {
				ActivateColliders(false);
			}
			// Le joueur arrive par la gauche
			if (grounded && !CameraFollowing.locked && !GameManager.IsStartAnimation()) {
				// The walk-in always faces right; only the four named characters are moved.
				if (transform.localScale.x == -1) {
					dir_x = 1;
					transform.localScale = Vector3.one;
				}
				run = true;
				switch (char_name) {
				case Character.Name.SERGEI:
					Move(1, 0);
					break;
				case Character.Name.IVAN:
					Move(1, 0);
					break;
				case Character.Name.NATASHA:
					Move(1, 0);
					break;
				case Character.Name.BORIS:
					Move(1, 0);
					break;
				}
				// The run stops once the player is past camera x - 2 and either no spawn x is set
				// (0) or the spawn x is passed. With camera 10, position 8.5 and spawn 7, it
				// stops.
				float _spawn_x = GameManager.GetSpawnX();
				float _pos_x = ground_box.transform.position.x;
				// Si le spawn est entre les deux, on stop la course
				if (_pos_x > Camera.main.transform.position.x - 2) {
					if (_spawn_x == 0 || _pos_x > _spawn_x) {
						run = false;
					}
				}
			} else {
				Move(0, 0);
			}
			// When the walk-in is over and no intro is shown, the player starts and gets its
			// controls.
			if (!run && !GameManager.IsIntroDisplayed()) {
				StartPlayer();
				ReleaseControls();
			}
			return true;
		}
		return false;
    }
	
	/// <summary>
	/// Returns true while the player is in a cinematic wait or the level has ended, moving it
	/// toward its waiting point and facing.
	/// </summary>
	private bool CheckWaiting() {
		if (waiting) { // jusquà fin de cinématique dans Level1 par exemple
			controls_activated = false;
			EndVibration();
			Vector2 _pos = ground_box.transform.position;
			Vector3 _ratio = Camera.main.WorldToViewportPoint(_pos);
			if (move == Vector2.zero && CameraFollowing.forced_position != Vector2.zero) {
				if (_ratio.x < 0.25f) {
					// A player left in the left quarter of the screen is sent between 3.5 and 4.5
					// units left of the forced camera position; the y cases pull it back from the
					// bottom 5% or the top 20%.
					waiting_point = new Vector2(CameraFollowing.forced_position.x - 5 + UnityEngine.Random.Range(0.5f, 1.5f), _pos.y);
				}
				if (_ratio.y < 0.05f) {
					waiting_point = new Vector2(waiting_point.x != 0 ? waiting_point.x : (_pos.x), CameraFollowing.forced_position.y - 3.4f + UnityEngine.Random.Range(0, 0.5f));
				} else if (_ratio.y > 0.8f) {
					waiting_point = new Vector2(waiting_point.x != 0 ? waiting_point.x : (_pos.x), CameraFollowing.forced_position.y + 2 - UnityEngine.Random.Range(0, 0.5f));
				}
			}
			if (grounded && !punched && !anim_info.IsName("VomitDelirium")) {
				// Arrival radius is 0.5, or 2 after a boss death, times 1.5 when the level is
				// unzoomed; for example a boss death in an unzoomed level gives 3.
				if (boxes_activated && waiting_point != Vector2.zero && Vector2.Distance(_pos, waiting_point) > (GameManager.boss_death ? 2 : 0.5f) * (GameManager.IsLevelUnzoomed() ? 1.5f : 1)) {
					// Outside Level 8-5 the player runs when more than 3 away or after the level
					// ends.
					if (GameManager.current_scene != "Level 8-5" && (Vector2.Distance(_pos, waiting_point) > 3 || ended)) {
						run = true;
                    }
					// Each axis steps by its sign with a 0.2 dead zone, so the player moves at
					// full speed until nearly aligned.
					Move(Mathf.Abs(waiting_point.x - _pos.x) > 0.2f ? Mathf.Sign(waiting_point.x - _pos.x) : 0, 
							Mathf.Abs(waiting_point.y - _pos.y) > 0.2f ? Mathf.Sign(waiting_point.y - _pos.y) : 0);
						// Faces the movement direction, and faces right when moving only
						// vertically.
						if (move.x != 0 && dir_x != Mathf.Sign(move.x) || dir_x == -1 && move.x == 0) {
							Flip();
						}
                } else if (move != Vector2.zero) {
					// On arrival the player faces the waiting point and stops; the Tutorial then
					// turns it right.
					if (waiting_point.x < ground_box.transform.position.x && dir_x == 1 || waiting_point.x > ground_box.transform.position.x && dir_x == -1) {
						Flip();
					}
					run = false;
					Move(0, 0);
					if (GameManager.current_scene == "Tutorial" && dir_x == -1) {
						Flip();
                    }
				} else if (waiting_point != Vector2.zero) {
					// The next frame clears the point and applies the requested facing once.
					waiting_point = Vector2.zero;
					run = false;
					if (waiting_dir != 0) {
						if (dir_x != waiting_dir) {
							DoFlip();
                        }
						waiting_dir = 0;
                    }
				} else if (target_to_look != Vector2.zero && target_to_look.x != _pos.x) {
					// With nothing to walk to, the player turns toward the look target, if one is
					// set.
					if (dir_x != (int) Mathf.Sign(target_to_look.x - _pos.x)) {
						DoFlip();
                    }
				} else {
					run = false;
				}
			}
			return true;
		} else if (ended) {
			// After the end of the level, the player faces its movement, or right when standing;
			// && binds tighter than ||, so the second case also applies at zero life.
			if (current_life > 0 && !anim_info.IsName("DeadFinal") && !anim_info.IsName("DeadFinalLight") && move.x != 0 && dir_x != Mathf.Sign(move.x) || dir_x == -1 && move.x == 0) {
				Flip();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Rumble is skipped for keyboard users, while paused or with rumble disabled, and stopped for
	/// bots or outside play. A type whose time is 0 starts nothing.
	/// </summary>
	public void StartVibration(Vibration.Type vibration_type) {
		if (sleep_mode || GameManager.IsPaused() || !Toolbox.rumble) {
			if (vibration_time > 0) {
				EndVibration();
            }
			return;
		}
		if (!started || ended || is_bot) {
			EndVibration();
			return;
		}
		vibration_time = Vibration.GetTime(vibration_type);
		if (vibration_time == 0) {
            return;
        }
		float value = Vibration.GetValue(vibration_type);
        foreach (Rewired.Joystick j in rewired_player.controllers.Joysticks) {
			if (!j.supportsVibration) {
				continue;
			}
			// Both motors get the same strength when the joystick has them.
			if (j.vibrationMotorCount > 0) {
				j.SetVibration(0, value);
            }
			if (j.vibrationMotorCount > 1) {
				j.SetVibration(1, value);
			}
        }
    }

	/// <summary>
	/// Resets the timer even without a Rewired player, then stops every vibrating joystick of this
	/// slot.
	/// </summary>
	protected void EndVibration() {
		vibration_time = 0;
		if (rewired_player == null) {
            return;
        }
		foreach (Rewired.Joystick j in rewired_player.controllers.Joysticks) {
			if (!j.supportsVibration) {
				continue;
			}
			j.StopVibration();
		}
    }

	/// <summary>
	/// Converts the axis to -1, 0 or 1 past Global.joystick_cap and counts taps. The first tap
	/// records its direction and opens the run window, and a tap in the other direction restarts
	/// the count at 1. Two right taps within run_cooldown_detection (0.125 s by default) give a
	/// count of 2, which starts a run.
	/// </summary>
	protected float GetHorizontal(float horizontal) {
		if (horizontal >= Global.joystick_cap) {
			horizontal = 1;
			if (axis_x_up && !run) {
				float _n_cd = nb_button_down.x;
				// Le bouton a été appuyé une 1ère fois avant si le nb renvoyé est différent de 0
				nb_button_down.x++;
				if (_n_cd == 0) {
					last_dir.x = horizontal;
					run_cooldown.x = run_cooldown_detection;
				} else if (last_dir.x != horizontal) {
					// A direction change counts as a new first tap and restarts the run window.
					nb_button_down.x = 1;
					last_dir.x = horizontal;
					run_cooldown.x = run_cooldown_detection;
				}
			}
			axis_x_up = false;
		} else if (horizontal <= -Global.joystick_cap) {
			horizontal = -1;
			if (axis_x_up && !run) {
				float _n_cd = nb_button_down.x;
				nb_button_down.x++;
				if (_n_cd == 0) {
					last_dir.x = horizontal;
					run_cooldown.x = run_cooldown_detection;
				} else if (last_dir.x != horizontal) {
					nb_button_down.x = 1;
					last_dir.x = horizontal;
					run_cooldown.x = run_cooldown_detection;
				}
			}
			axis_x_up = false;
		} else {
			horizontal = 0;
			axis_x_up = true;
		}
		return horizontal;
    }

	/// <summary>
	/// Counts vertical taps as GetHorizontal does, except that a tap in the other direction does
	/// not restart the count; last_dir.y keeps the first direction, so the vertical dash needs the
	/// same direction twice.
	/// </summary>
	protected float GetVertical(float vertical) {
		if (vertical >= Global.joystick_cap) {
			vertical = 1;
			if (axis_y_up && !run) {
                float _n_cd = nb_button_down.y;
                nb_button_down.y++;
				if (_n_cd == 0) {
					last_dir.y = vertical;
					run_cooldown.y = run_cooldown_detection;
				}
			}
			axis_y_up = false;
		} else if (vertical <= -Global.joystick_cap) {
			vertical = -1;
			if (axis_y_up && !run) {
				float _n_cd = nb_button_down.y;
				nb_button_down.y++;
				if (_n_cd == 0) {
					last_dir.y = vertical;
					run_cooldown.y = run_cooldown_detection;
				}
			}
			axis_y_up = false;
		} else {
			vertical = 0;
			axis_y_up = true;
		}
		return vertical;
	}

	/// <summary>
	/// Lets a running player slash with Punch or Kick, and ends the run when the direction changes
	/// with a weak stick (combined magnitude under 0.75) or when a tap window expires.
	/// </summary>
	protected void ManageRun(float delta, float horizontal, float horizontal_input, float vertical, float vertical_input) {
		if (run && controls_activated) {
			if (rewired_player.GetButtonDown("Punch")) {
				StartCoroutine(LaunchSlash(1));
			} else if (rewired_player.GetButtonDown("Kick")) {
				StartCoroutine(LaunchSlash(2));
			}
		}
		if (run && run_dir.x != horizontal && Mathf.Abs(horizontal_input) + Mathf.Abs(vertical_input) < 0.75f) {
			CancelRun();
		}
		// Moving on one axis clears the remembered tap on the other, so a double tap needs the
		// same axis twice in a row.
		if (horizontal != 0) {
			last_dir.y = 0;
		} else if (vertical != 0) {
			last_dir.x = 0;
		}
		// When the window expires, CancelRun also clears nb_button_down, so a single tap that is
		// not followed up starts the count over.
		if (run_cooldown.x > 0) {
			run_cooldown.x -= delta;
			if (run_cooldown.x <= 0) {
				CancelRun();
			}
		}
		if (run_cooldown.y > 0) {
			run_cooldown.y -= delta;
			if (run_cooldown.y <= 0) {
				CancelRun();
			}
		}
	}

	/// <summary>
	/// Clearing the windows keeps ManageRun from cancelling the run it has just started.
	/// </summary>
	public void LaunchRun () {
		run = true;
		run_dir.x = horizontal;
		run_cooldown = Vector2.zero;
		last_dir = Vector2.zero;
	}
	
	/// <summary>
	/// Stopping a run while steering leaves a slide at half run speed; with speed.x 2 and
	/// speed_run_factor.x 2 the slide speed is 2 in the old input direction.
	/// </summary>
	public override void CancelRun() {
		if (run && controls_activated && old_input.x != 0) {
			// Inertie quand on arrête le run
			slash_speed = Mathf.Sign(old_input.x) * speed.x * speed_run_factor.x * 0.5f;
		}
		base.CancelRun();
		run_dir = Vector2.zero;
		run_cooldown = Vector2.zero;
		nb_button_down = Vector2.zero;
		last_dir = Vector2.zero;
	}

	/// <summary>
	/// An air grab charges ten times faster (0.05 s with the default 0.5 s) and adds 2 to upward
	/// velocity.
	/// </summary>
	public void LaunchGrabAir() {
		grab_load_time = grab_charge_time * 0.1f;
		grab = true;
		body_rigidbody2D.velocity = new Vector2(body_rigidbody2D.velocity.x, body_rigidbody2D.velocity.y + 2);
		LockControls(false);
    }

	public void ChargeGrab() {
		grab_charged = true;
    }

	/// <summary>
	/// With a held character it is thrown (ejected and landed) with a sound; with nothing held the
	/// grab simply ends.
	/// </summary>
	public void EndGrabUp() {
		focus = false;
		slashing = false;
		if (grab_char_script != null) {
			punch = 1;
			grab_char_script.ejected = true;
			grab_char_script.land = true;
			PlaySound(Soundbank.wiff_throw_hard_sound, Soundbank.Category.CHARACTER);
		} else {
			grab = false;
			punch = 0;
		}
	}

	/// <summary>
	/// Puts the held character into the ejected state for the downward throw charge, which
	/// EndGrabUp later releases.
	/// </summary>
	public void ChargeThrowDown() {
		throwing = 4;
		focus = true;
		grab_char_script.punched = true;
		grab_char_script.ejected = true;
    }

	/// <summary>
	/// A Punch still held when a focus ends starts the next charge at half the usual time, for
	/// example 0.5 s instead of 1 s.
	/// </summary>
	protected override void DoEndFocus() {
		base.DoEndFocus();
		if (rewired_player.GetButton("Punch")) {
			focus_load_time = (berserk ? Global.berserk_focus_charge_coeff : 1) * focus_charge_time / 2;
		}
    }

	/// <summary>
	/// Starts a sample or a transfer on whatever is directly ahead: the target is chosen, positions
	/// and flags are set, and controls are locked until Sample, SampleUp and CheckSample continue
	/// the sequence.
	/// </summary>
	public void LaunchSample() {
		if (!can_sample || !grounded || sample || !controls_activated || ground_punch_char != null) {
			sample = false;
			DeactiveSyringeLight();
			return;
		}
		Player p_player = null;
		Player p_player_sync = null;
		Enemy p_ally_sync = null;
		Enemy p_enemy_drug = null;
		Enemy p_enemy_corpse = null;
		Enemy p_ally = null;
		Vector2 _pos = ground_box.transform.position;
		// The cast starts 0.2 behind the player so a target overlapping it is still found.
		Vector2 _pos_corner = new Vector2(_pos.x - 0.2f * dir_x, _pos.y);
		RaycastHit2D[] _hits = Physics2D.LinecastAll(_pos_corner, new Vector2(_pos.x + dir_x * punch_range, _pos.y), 1 << LayerMask.NameToLayer("SampleHitbox"));
		foreach (RaycastHit2D _hit in _hits) {
			// On cible l'objet qui sera touché
			Collider2D _col_hit = _hit.collider;
			// Si pas une box ou c'est vous-même, on ignore
			if (_col_hit == null || _col_hit.transform.parent == null || _col_hit.transform.parent.gameObject.GetInstanceID() == ground_box.GetInstanceID()) {
				continue;
			}
			// On stocke le body
			GameObject _collision = _col_hit.transform.parent.parent.FindChild("Body").gameObject;
			// Enemy ou Player ?
			if (_col_hit.transform.parent.tag != Global.Tags.player) {
				// Enemy
				Enemy _e = _col_hit.transform.parent.gameObject.transform.parent.GetComponentInChildren<Enemy>();
				// A valid corpse ends the search at once; a bot with a full syringe leaves it for
				// the later candidates.
				if (_e != null) {
					if (_col_hit.transform.parent.tag == Global.Tags.corpse && _e.SampleActivated()) {
						if (!is_bot || !syringue.IsFull()) {
							p_enemy_corpse = _e;
							break;
						}
					}
					// A dead ally on the ground can be revived; a living ally below full life can
					// be topped up. Other living targets qualify only for ROSE_KENNEDY or
					// BLOODY_MARY, and only when they are not small, not bosses and tagged enemy,
					// berserk or neutral.
					if (_col_hit.transform.parent.tag == Global.Tags.ally && _e.GetLife() == 0 && _e.grounded) {
						p_ally = _e;
					} else if (_e.GetLife() > 0 && _e.CanTakeDamage(null, true)) {
						if (_e.GetLife() < _e.life && _col_hit.transform.parent.tag == Global.Tags.ally) {
							p_ally_sync = _e;
						} else if (!_e.little_char && !_e.IsBoss()) {
							if (syringue.type == Syringue.Type.ROSE_KENNEDY || syringue.type == Syringue.Type.BLOODY_MARY) {
								if (_col_hit.transform.parent.tag == Global.Tags.enemy 
									|| _col_hit.transform.parent.tag == Global.Tags.berserk
									|| _col_hit.transform.parent.tag == Global.Tags.neutral) {
									p_enemy_drug = _e;
								}
							}
						}
					}
				}
			} else {
				// Player
				Player _p = _collision.GetComponent<Player>();
				// A downed teammate is a revive candidate; a hurt teammate qualifies only while
				// this player may inject and the syringe can heal.
				if (_p != null && _p.grounded && _p.GetLife() == 0) {
					p_player = _p;
				}
				if (_p != null && _p.GetLife() < _p.life && _p.CanTakeDamage(null, true) 
					&& can_inject
					&& syringue.can_heal) {
					p_player_sync = _p;
				}
			}
		}
		// Priority after the scan: corpse, downed teammate, hurt teammate, drug target, dead ally,
		// hurt ally.
		if (p_enemy_corpse != null) {
			if (!syringue.IsFull()) {
				// The stand position is taken from the corpse only while it is on screen (5% to
				// 95% of the width).
				Vector3 _ratio = Camera.main.WorldToViewportPoint(p_enemy_corpse.transform.position);
				if (_ratio.x > 0.05 && _ratio.x < 0.95) {
					if (p_enemy_corpse.ground_box != null) {
						enemy_ground_pos = p_enemy_corpse.ground_box.transform.position;
					} else {
						enemy_ground_pos = p_enemy_corpse.transform.position;
					}
				}
				sample_enemy_script = p_enemy_corpse;
				sample_quantity = 0;
				pick = true;
				// special 1 with pick set is the state that the Sample step acts on.
				special = 1;
				ActiveSyringeLight();
				ReleaseWeapon();
				LockControls();
			} else {
				// A full syringe cannot take more, so the player only gets the full feedback:
				// animation, sound and rumble.
				syringue.AnimateFull();
				DeactiveSyringeLight();
				PlaySound(Soundbank.drain_locked_sound, Soundbank.Category.CHARACTER);
				StartVibration(Vibration.Type.SAMPLE);
			}
		} else if (p_player != null) {
			// With a full slot the downed teammate is revived directly (special 1). Otherwise
			// special 2 with pick cleared makes CheckSample drain the sampler's own life first.
			if (syringue.drug_quantity >= syringue.slot_quantity) {
				enemy_ground_pos = p_player.ground_box.transform.position;
				sample_player_script = p_player;
				pick = true;
				special = 1;
				LockControls();
			} else {
				pick = false;
				special = 2;
				sample_player_script = p_player;
				LockControls();
			}
			ActiveSyringeLight();
			ReleaseWeapon();
		} else if (p_player_sync != null) {
			if (syringue.drug_quantity >= syringue.slot_quantity) {
				// Si la cible n'est pas sur l'écran, on ne bouge pas trop sinon on la cale un peu
				Vector3 _ratio = Camera.main.WorldToViewportPoint(ground_box.transform.position);
				// The stand point is one unit behind the target, or 1.2 behind and 0.1 lower when
				// the sampler is on screen.
				enemy_ground_pos = new Vector2(p_player_sync.ground_box.transform.position.x - dir_x,
					p_player_sync.ground_box.transform.position.y);
				if (_ratio.x > 0.05f && _ratio.x < 0.95f) {
					enemy_ground_pos.x = p_player_sync.ground_box.transform.position.x - (dir_x * 1.2f);
					enemy_ground_pos.y -= 0.1f;
				}
				sample_player_script = p_player_sync;
				pick = true;
				special = 2;
				ActiveSyringeLight();
				ReleaseWeapon();
				LockControls();
				// Both sides are locked for the transfer.
				sample_player_script.LockControls();
			} else {
				syringue.AnimateFull();
				DeactiveSyringeLight();
				PlaySound(Soundbank.drain_locked_sound, Soundbank.Category.CHARACTER);
				StartVibration(Vibration.Type.SAMPLE);
			}
		} else if (p_enemy_drug) {
			// Needs one full slot to apply the ROSE_KENNEDY or BLOODY_MARY effect.
			if (syringue.drug_quantity >= syringue.slot_quantity) {
				sample_enemy_script = p_enemy_drug;
				pick = true;
				special = 2;
				ActiveSyringeLight();
				ReleaseWeapon();
				LockControls();
				sample_enemy_script.LockControls();
			} else {
				syringue.AnimateFull();
				DeactiveSyringeLight();
				PlaySound(Soundbank.drain_locked_sound, Soundbank.Category.CHARACTER);
				StartVibration(Vibration.Type.SAMPLE);
			}
		} else if (p_ally != null) {
			if (syringue.drug_quantity >= syringue.slot_quantity) {
				enemy_ground_pos = p_ally.ground_box.transform.position;
				sample_ally_script = p_ally;
				pick = true;
				special = 1;
				LockControls();
			} else {
				pick = false;
				special = 2;
				sample_ally_script = p_ally;
				LockControls();
			}
			ActiveSyringeLight();
			ReleaseWeapon();
		} else if (p_ally_sync != null) {
			if (syringue.drug_quantity >= syringue.slot_quantity) {
				// Si la cible n'est pas sur l'écran, on ne bouge pas trop sinon on la cale un peu
				Vector3 _ratio = Camera.main.WorldToViewportPoint(ground_box.transform.position);
				enemy_ground_pos = new Vector2(p_ally_sync.ground_box.transform.position.x - dir_x, p_ally_sync.ground_box.transform.position.y);
				if (_ratio.x > 0.05f && _ratio.x < 0.95f) {
					enemy_ground_pos.x = p_ally_sync.ground_box.transform.position.x - (dir_x * 1.2f);
					enemy_ground_pos.y -= 0.1f;
				}
				sample_ally_script = p_ally_sync;
				pick = true;
				special = 2;
				ActiveSyringeLight();
				ReleaseWeapon();
				LockControls();
				sample_ally_script.LockControls();
			} else {
				syringue.AnimateFull();
				DeactiveSyringeLight();
				PlaySound(Soundbank.drain_locked_sound, Soundbank.Category.CHARACTER);
				StartVibration(Vibration.Type.SAMPLE);
			}
		}
	}

	/// <summary>
	/// Continues a special 1 sample: a corpse starts draining, a teammate or ally receives drug as
	/// life, and anything else ends the sample.
	/// </summary>
	protected void Sample() {
		if (!pick || special != 1) {
			return;
		}
		sample = true;
		if (sample_enemy_script != null) {
			sample_enemy_script.sampled = true;
			sample_enemy_script.special = -2;
			if (syringue.type == Syringue.Type.PURPLE_RAIN) {
				GameManager.camera_zoom.Pulse(this);
            }
			PlaySound(Soundbank.drain_start_sound, Soundbank.Category.CHARACTER);
		} else if (sample_player_script != null) {
			// Costs one slot and gives that many life points, doubled for BLUE_LAGOON. With less
			// than a slot left, everything remaining is spent and at least 1 life is given; 0.4
			// left gives 1, or 2 with BLUE_LAGOON.
			if (syringue.drug_quantity >= syringue.slot_quantity) {
				syringue.drug_quantity -= syringue.slot_quantity;
				sample_player_script.LockControls();
				sample_player_script.AddLife(syringue.slot_quantity * (syringue.type == Syringue.Type.BLUE_LAGOON ? 2 : 1));
				if (syringue.type == Syringue.Type.BLUE_LAGOON) {
					GameManager.camera_zoom.Pulse(this);
                }
				// On doit attendre le retour de la vie du joueur si on ne veut pas que la lettre clignote toute seule
				StartCoroutine(EndSampleWait(0.5f));
			} else {
				float _lost = syringue.drug_quantity > 1 ? syringue.drug_quantity : 1;
				syringue.drug_quantity = 0;
				sample_player_script.LockControls();
				sample_player_script.AddLife(_lost * (syringue.type == Syringue.Type.BLUE_LAGOON ? 2 : 1));
				if (syringue.type == Syringue.Type.BLUE_LAGOON) {
					GameManager.camera_zoom.Pulse(this);
				}
				// On doit attendre le retour de la vie du joueur si on ne veut pas que la lettre clignote toute seule
				StartCoroutine(EndSampleWait(0.5f));
			}
			PlaySound(Soundbank.inject_other_sound, Soundbank.Category.CHARACTER);
		} else if (sample_ally_script != null) {
			if (syringue.drug_quantity >= syringue.slot_quantity) {
				syringue.drug_quantity -= syringue.slot_quantity;
				// Allies receive twice as much as players: one slot of 1 gives 2, or 4 with
				// BLUE_LAGOON.
				sample_ally_script.AddLife(syringue.slot_quantity * (syringue.type == Syringue.Type.BLUE_LAGOON ? 2 : 1) * 2);
				if (syringue.type == Syringue.Type.BLUE_LAGOON) {
					GameManager.camera_zoom.Pulse(this);
                }
				// On doit attendre le retour de la vie du joueur si on ne veut pas que la lettre clignote toute seule
				StartCoroutine(EndSampleWait(0.5f));
			} else {
				float _lost = syringue.drug_quantity > 1 ? syringue.drug_quantity : 1;
				syringue.drug_quantity = 0;
				sample_ally_script.AddLife(_lost * (syringue.type == Syringue.Type.BLUE_LAGOON ? 2 : 1) * 2);
				if (syringue.type == Syringue.Type.BLUE_LAGOON) {
					GameManager.camera_zoom.Pulse(this);
                }
				// On doit attendre le retour de la vie du joueur si on ne veut pas que la lettre clignote toute seule
				StartCoroutine(EndSampleWait(0.5f));
			}
			PlaySound(Soundbank.inject_other_sound, Soundbank.Category.CHARACTER);
		} else {
			EndSample(false);
		}
	}

	protected void SampleUp() {
		// Continues a special 2 transfer: the target is frozen and marked sampled, special becomes
		// 3 and the syringe fill starts; a target that cannot be affected ends the sample.
		if (!pick || special != 2) {
			// Pour éviter le pb du déclenchement du second coroutine juste après le premier (sample false au départ)
			return;
		}
		if (sample_player_script != null && sample_player_script.CanTakeDamage(null, true)) {
			sample = true;
			special = 3;
			sample_player_script.CancelRun();
			sample_player_script.ResetCombo();
			sample_player_script.sampled = true;
			// A teammate being drained also loses its run and combo and is frozen for the big
			// freeze time.
			sample_player_script.Freeze(Global.big_freeze_cooldown_max, true);
		} else if (sample_enemy_script != null && sample_enemy_script.CanTakeDamage(null, true)) {
			sample = true;
			special = 3;
			sample_enemy_script.ResetCombo();
			sample_enemy_script.sampled = true;
		} else if (sample_ally_script != null && sample_ally_script.CanTakeDamage(null, true)) {
			sample = true;
			special = 3;
			sample_ally_script.ResetCombo();
			sample_ally_script.sampled = true;
		} else {
			EndSample(false);
			return;
		}
		syringue.Fill();
		PlaySound(Soundbank.inject_other_sound, Soundbank.Category.CHARACTER);
	}

	/// <summary>
	/// Per-frame sampling work, branching on the target kind and on whether it is alive or dead.
	/// </summary>
	private void CheckSample() {
		float delta = GameManager.delta;
		if (sample_enemy_script != null) {
			if (sample_enemy_script.GetLife() > 0 && sample_enemy_script.CanTakeDamage(null, true)) {
				if (syringue.drug_quantity >= syringue.slot_quantity) {
					// On a living enemy, one slot applies the drug effect: ROSE_KENNEDY turns a
					// non-Ally into an ally for Global.turn_ally_duration, and BLOODY_MARY starts
					// an explosion timer if none is running.
					if ((syringue.type == Syringue.Type.ROSE_KENNEDY && sample_enemy_script.tag != "Ally") || (syringue.type == Syringue.Type.BLOODY_MARY && sample_enemy_script.explosion_timer == 0)) {
						syringue.drug_quantity -= syringue.slot_quantity;
						sample_enemy_script.hited = true;
						sample_enemy_script.struck = true;
						if (syringue.type == Syringue.Type.ROSE_KENNEDY) {
							sample_enemy_script.TurnIntoAlly(Global.turn_ally_duration);
                        } else if (syringue.type == Syringue.Type.BLOODY_MARY) {
							sample_enemy_script.StartExplosionTimer();
						}
						// Zoom
						GameManager.camera_zoom.Pulse(this);
						StartCoroutine(EndSampleWait(0.1f));
						sample = false;
					}
				} else {
					// Without a full slot, this feedback repeats on every frame while the sample
					// lasts.
					syringue.AnimateFull();
					DeactiveSyringeLight();
					PlaySound(Soundbank.drain_locked_sound, Soundbank.Category.CHARACTER);
					StartVibration(Vibration.Type.SAMPLE);
				}
			} else {
				// On passe devant le personnage pour mieux le voir et éviter les pbs de superpositions
				sprite_renderer.sortingOrder = sample_enemy_script.sprite_renderer.sortingOrder - 1;
				// Drains delta × sample_speed from the corpse into the syringe, capped at
				// drug_max_quantity; the corpse is deactivated when empty.
				float _d_lost = delta * syringue.sample_speed;
				sample_enemy_script.drug_quantity -= _d_lost;
				if (sample_enemy_script.drug_quantity <= 0) {
					// Le cadavre disparait
					sample_enemy_script.SendMessage("Deactivate", SendMessageOptions.DontRequireReceiver);
				}
				sample_quantity += _d_lost;
				syringue.drug_quantity += _d_lost;
				if (syringue.drug_quantity > syringue.drug_max_quantity) {
					syringue.drug_quantity = syringue.drug_max_quantity;
				}
				// Ends when a human releases Sample, the syringe is full, the corpse is spent or
				// gone, or it is farther than punch_range.
				if ((!rewired_player.GetButton("Sample") && !is_bot) || (syringue.IsFull() || sample_enemy_script.special == -1 
					|| sample_enemy_script.drug_quantity <= 0 
					|| Vector2.Distance(sample_enemy_script.transform.position, transform.position) > punch_range)) {
					// On termine le sample si le joueur ne continue pas ou que la barre est pleine
					if (syringue.drug_quantity % syringue.slot_quantity > syringue.slot_quantity * Global.drug_force_up_coeff) {
						// A partial slot beyond the Global.drug_force_up_coeff fraction is rounded
						// up to a full slot. With slot 10 and coefficient 0.8, a quantity of 28.5
						// leaves 8.5 > 8 and becomes 30.
						syringue.drug_quantity += syringue.slot_quantity - (syringue.drug_quantity % syringue.slot_quantity);
                    }
					EndSample(true);
				}
			}
		} else if (sample_player_script != null) {
			// Reviving a downed teammate without a full slot: while Sample is held, the sampler
			// converts its own life into drug at Global.sample_self_speed. It stops at a full slot
			// or when life would fall below 1 (clamped to 1), then switches to special 1 and flags
			// the vomit.
			if (sample_player_script.grounded && sample_player_script.GetLife() == 0) {
				// On passe devant le personnage pour mieux le voir et éviter les pbs de superpositions
				sprite_renderer.sortingOrder = sample_player_script.sprite_renderer.sortingOrder - 1;
				// A full slot needs no work here; the revive itself happens in Sample.
				if (syringue.drug_quantity >= syringue.slot_quantity) {
				} else if (syringue.drug_quantity < syringue.slot_quantity && current_life > 0) {
					if (special == 2) {
						if (rewired_player.GetButton("Sample") || is_bot) {
							float _d_lost = delta * Global.sample_self_speed;
							current_life -= _d_lost;
							syringue.drug_quantity += _d_lost;
							sample_player_script.LockControls();
							if (syringue.drug_quantity >= syringue.slot_quantity) {
								special = 1;
								launch_vomit = true;
							}
							if (current_life < 1) {
								current_life = 1;
								special = 1;
								launch_vomit = true;
							}
                        } else {
							special = 1;
							launch_vomit = true;
						}
					} else {
						special = 1;
						launch_vomit = true;
                    }
				} else { // Si la syringue est vide, on arrête tout
					EndSample(false);
				}
			} else if (sample_player_script.GetLife() > 0 && sample_player_script.GetLife() < sample_player_script.life && sample_player_script.CanTakeDamage(null, true)) { // Sauf si c'est un autre joueur qu'on soigne
				// A hurt teammate receives one slot of life, doubled for BLUE_LAGOON, and the
				// sample ends after the big freeze time; BLUE_LAGOON pulses the zoom twice.
				if (syringue.drug_quantity >= syringue.slot_quantity) {
					syringue.drug_quantity -= syringue.slot_quantity;
					sample_player_script.hited = true;
					sample_player_script.struck = true;
					sample_player_script.AddLife(syringue.slot_quantity * (syringue.type == Syringue.Type.BLUE_LAGOON ? 2 : 1));
					// Zoom
					if (syringue.type == Syringue.Type.BLUE_LAGOON) {
						GameManager.camera_zoom.Pulse(this);
					}
					GameManager.camera_zoom.Pulse(this);
					StartCoroutine(EndSampleWait(Global.big_freeze_cooldown_max));
					sample = false;
				} else {
					syringue.AnimateFull();
					DeactiveSyringeLight();
					PlaySound(Soundbank.drain_locked_sound, Soundbank.Category.CHARACTER);
					StartVibration(Vibration.Type.SAMPLE);
					EndSample(false);
				}
			}
		} else if (sample_ally_script != null) {
			// Same self-drain as for a teammate, but it also requires at least 1 life before
			// starting.
			if (sample_ally_script.grounded && sample_ally_script.GetLife() == 0) {
				// On passe devant le personnage pour mieux le voir et éviter les pbs de superpositions
				sprite_renderer.sortingOrder = sample_ally_script.sprite_renderer.sortingOrder - 1;
				if (syringue.drug_quantity >= syringue.slot_quantity) {
				} else if (syringue.drug_quantity < syringue.slot_quantity && current_life >= 1) {
					if (special == 2) {
						if (rewired_player.GetButton("Sample") || is_bot) {
							float _d_lost = delta * Global.sample_self_speed;
							current_life -= _d_lost;
							syringue.drug_quantity += _d_lost;
							if (syringue.drug_quantity >= syringue.slot_quantity) {
								special = 1;
								launch_vomit = true;
							}
							if (current_life < 1) {
								current_life = 1;
								special = 1;
								launch_vomit = true;
							}
						} else {
							special = 1;
							launch_vomit = true;
						}
					} else {
						special = 1;
						launch_vomit = true;
                    }
				} else { // Si la syringue est vide ou que le joueur a moins de 1 HP, on arrête tout
					EndSample(false);
				}
			} else if (sample_ally_script.GetLife() > 0 && sample_ally_script.GetLife() < sample_ally_script.life && sample_ally_script.CanTakeDamage(null, true)) {
				// A hurt ally receives twice the teammate amount, and the sample ends after 0.1 s.
				if (syringue.drug_quantity >= syringue.slot_quantity) {
					syringue.drug_quantity -= syringue.slot_quantity;
					sample_ally_script.hited = true;
					sample_ally_script.struck = true;
					sample_ally_script.AddLife(syringue.slot_quantity * (syringue.type == Syringue.Type.BLUE_LAGOON ? 2 : 1) * 2);
					// Zoom
					if (syringue.type == Syringue.Type.BLUE_LAGOON) {
						GameManager.camera_zoom.Pulse(this);
					}
					GameManager.camera_zoom.Pulse(this);
					StartCoroutine(EndSampleWait(0.1f));
					sample = false;
				} else {
					syringue.AnimateFull();
					DeactiveSyringeLight();
					PlaySound(Soundbank.drain_locked_sound, Soundbank.Category.CHARACTER);
					StartVibration(Vibration.Type.SAMPLE);
				}
			}
		} else {
			// No target at all: the sample ends and controls are returned.
			EndSample(false);
			ReleaseControls();
		}
	}
	
	/// <summary>
	/// Ends a human sample when Sample is released, and a bot sample when no target is set.
	/// </summary>
	protected void CheckEndSample() {
		// Si la touche est relâchée pendant un sample, on arrête
		if (!is_bot && !rewired_player.GetButton("Sample")) {
			EndSample(false);
		} else if (is_bot && sample_player_script == null && sample_enemy_script == null && sample_ally_script == null) {
			EndSample(false);
		}
	}

	/// <summary>
	/// Releases every sampling partner, stops the syringe fill and the special state, and returns
	/// controls only when the player is grounded, unhurt, unfrozen and not caught.
	/// </summary>
	protected void EndSample (bool add_life) {
		if (sample_enemy_script != null) {
			sample_enemy_script.sampled = false;
			sample_enemy_script.EndSpecial();
			sample_enemy_script = null;
			enemy_ground_pos = Vector2.zero;
		}
		if (sample_player_script != null) {
			if (sample_player_script.sampled) {
				sample_player_script.EndSampled();
			}
			enemy_ground_pos = new Vector2(ground_box.transform.position.x, sample_player_script.ground_box.transform.position.y - 0.02f);
			sample_player_script = null;
		}
		if (sample_ally_script != null) {
			if (sample_ally_script.sampled) {
				sample_ally_script.EndSampled();
			}
			enemy_ground_pos = new Vector2(ground_box.transform.position.x, sample_ally_script.ground_box.transform.position.y - 0.02f);
			sample_ally_script = null;
		}
		// The ground position is cleared after the partner-specific values, so the player keeps no
		// stand point.
		enemy_ground_pos = Vector2.zero;
		syringue.EndFill();
		EndSpecial();
		sample_quantity = 0;
		sample = false;
		pick = false;
		injected = false;
		if (!punched && grounded && freeze_cooldown == 0 && !catched) {
			ReleaseControls();
		}
		DeactiveSyringeLight();
		StopSound(Soundbank.drain_start_sound);
		PlaySound(Soundbank.drain_end_sound, Soundbank.Category.CHARACTER);
		// A pending vomit plays after the sample, with controls locked again.
		if (launch_vomit) {
			launch_vomit = false;
			anim.Play("Vomit", -1, 0f);
			LockControls();
		}
	}
	
	private void LaunchVomit () {
		ShakeAndVibrate(CameraShake.ShakeType.VOMIT, Vibration.Type.VOMIT);
		EmitVomit();
		PlaySound(Soundbank.vomit_sound, Soundbank.Category.CHARACTER);
	}

	private void LaunchVomitBlood() {
		ShakeAndVibrate(CameraShake.ShakeType.VOMIT, Vibration.Type.VOMIT);
		EmitVomitBlood();
		PlaySound(Soundbank.vomit_sound, Soundbank.Category.CHARACTER);
	}

	/// <summary>
	/// Keeps controls locked while the transfer effect plays, then ends the sample after the given
	/// delay.
	/// </summary>
	IEnumerator EndSampleWait(float time, bool add_life = false) {
		LockControls();
		yield return new WaitForSeconds(time);
		EndSample(add_life);
	}
	
	/// <summary>
	/// Returns false and clears the request when on cooldown, not allowed, busy picking, already at
	/// full life for a heal, or in a positive special. Otherwise it drops any sampling partner and
	/// starts the injection as special 2.
	/// </summary>
	public bool LaunchInject(){
		if (inject_cooldown > 0 || !can_inject || pick 
			|| (injection_type == "life" && current_life == life)
			|| special > 0) {
			injection_type = string.Empty;
			injected = false;
			return false;
		}
		if (sample_enemy_script != null) {
			sample_enemy_script.EndSpecial();
			sample_enemy_script = null;
		}
		if (sample_player_script != null) {
			sample_player_script.EndSampled();
			sample_player_script = null;
		}
		if (sample_ally_script != null) {
			sample_ally_script.EndSampled();
			sample_ally_script = null;
		}
		// The player is invincible and locked from here until EndInject.
		inject_cooldown = inject_cooldown_max;
		LockControls();
		ResetCombo();
		invincible = true;
		pick = false;
		special = 2;
		if (weapon != null) {
			ReleaseWeapon();
		}
		ActiveSyringeLight();
		if (!is_bot) {
			GameAchievements.syringe_used = true;
		}
		return true;
	}

	private void ActiveSyringeLight () {
		// Tints the action light in the syringe colour; a type not listed keeps the previous
		// colour.
		if (action_light == null) {
			return;
		}
		action_light.enabled = true;
		switch (syringue.type) {
			case Syringue.Type.KREMLIN_COLONEL:
				action_light.color = Global.color_kremlin_kolonel;
				break;
			case Syringue.Type.ROSE_KENNEDY:
				action_light.color = Global.color_rose_kennedy;
				break;
			case Syringue.Type.PURPLE_RAIN:
				action_light.color = Global.color_purple_rain;
				break;
			case Syringue.Type.BLUE_LAGOON:
				action_light.color = Global.color_blue_lagoon;
				break;
			case Syringue.Type.WHITE_RUSSIAN:
				action_light.color = Global.color_white_russian;
				break;
			case Syringue.Type.BLOODY_MARY:
				action_light.color = Global.color_bloody_mary;
				break;
			case Syringue.Type.ORANGE_TUNDRA:
				action_light.color = Global.color_orange_tundra;
				break;
			case Syringue.Type.GREYHOUND:
				action_light.color = Global.color_greyhound;
				break;
			case Syringue.Type.BLACK_WIDOW:
				action_light.color = Global.color_black_widow;
				break;
			case Syringue.Type.MOSCOW_MULE:
				action_light.color = Global.color_moscow_mule;
				break;
			case Syringue.Type.GODMOTHER:
				action_light.color = Global.color_godmother;
				break;
		}
	}

	/// <summary>
	/// Applies an injection. With a teammate or ally selected it becomes a transfer to them;
	/// otherwise one slot is spent on life_gain or on berserk.
	/// </summary>
	protected void Inject() {
		// Any injection clears GameManager.good_ending.
		GameManager.good_ending = false;
		if (sample_player_script != null || sample_ally_script != null) { // Si on sample un autre joueur ou un OCP neutre
			sample = true;
			PlaySound(Soundbank.inject_other_sound, Soundbank.Category.CHARACTER);
			pick = true;
			syringue.Fill();
		} else {
			// On se fait une piqûre à nous-même
			PlaySound(Soundbank.inject_self_sound, Soundbank.Category.CHARACTER);
			if (GameManager.current_scene == "Level 8-5") {
				ManageVXSound(false);
			}
			if (injection_type == "life") {
				syringue.drug_quantity -= syringue.slot_quantity;
				AddLife(syringue.life_gain);
				// Ajout point de score
				ManageScore(PlayerScore.ScoreType.INJECT_LIFE);
			} else if (injection_type == "berserk") {
				syringue.drug_quantity -= syringue.slot_quantity;
				ActivateBerserk();
				// GODMOTHER berserk sets can_take_damage to false, which makes Damage zero the
				// amount.
				if (syringue.type == Syringue.Type.GODMOTHER) {
					can_take_damage = false;
                }
			}
			// Zoom
			GameManager.camera_zoom.Pulse(this);
			if (player_hint != null) {
				player_hint.Deactivate();
			}
		}
	}

	/// <summary>
	/// Closes an injection: clears pick, special, invincibility and the injected flag, and returns
	/// controls.
	/// </summary>
	protected void EndInject() {
		pick = false;
		EndSpecial();
		invincible = false;
		injected = false;
		DeactiveSyringeLight();
		ReleaseControls();
    }

	private void DeactiveSyringeLight () {
		if (action_light != null) {
			action_light.enabled = false;
		}
	}

	/// <summary>
	/// Berserk lasts syringe.berserk_time and shows the trail; ORANGE_TUNDRA enables teleport
	/// punches, WHITE_RUSSIAN a speed bonus and GREYHOUND life leech.
	/// </summary>
	public override void ActivateBerserk() {
		base.ActivateBerserk();
		berserk_time = syringue.berserk_time;
		trail_effect.ActiveTrail();
		StartCoroutine(player_gui.SetBerserk(true));
		GameManager.ActiveBerserk(this);
		ManageScore(PlayerScore.ScoreType.INJECT_BERSERK);
		switch (syringue.type) {
			case Syringue.Type.ORANGE_TUNDRA:
				punch_tp = true;
				break;
			case Syringue.Type.WHITE_RUSSIAN:
				speed_bonus = Global.drug_speed_bonus;
				break;
			case Syringue.Type.GREYHOUND:
				leech_life = Global.drug_leech_life;
				break;
		}
		Soundbank.Instance.ChangeMixerSnapshot(char_name, false);
	}

	protected override bool CheckPunchTP() {
		// Each teleport punch leaves an afterimage.
		if (base.CheckPunchTP()) {
			StartCoroutine(AddTPTrailSprite());
			return true;
		}
		return false;
	}

	/// <summary>
	/// Waits two frames so the sprite shown is the one at the new position, then copies it one step
	/// behind the player; LateUpdate fades it.
	/// </summary>
	IEnumerator AddTPTrailSprite() {
		// On s'assure de la création du personnage à sa nouvelle position
		yield return new WaitForEndOfFrame();
		// On attend la mise à jour du sprite renderer
		yield return new WaitForEndOfFrame();
		GameObject _new_trail_sprite = new GameObject("TPTrailSprite");
		_new_trail_sprite.transform.position = transform.position;
		_new_trail_sprite.transform.localScale = transform.localScale;
		SpriteRenderer _new_trail_sprite_renderer = _new_trail_sprite.AddComponent<SpriteRenderer>();
		_new_trail_sprite_renderer.sprite = sprite_renderer.sprite;
		_new_trail_sprite_renderer.sortingLayerName = "Characters";
		_new_trail_sprite_renderer.sortingOrder = sprite_renderer.sortingOrder - 1;
		tp_trail_sprites.Add(_new_trail_sprite_renderer);
	}

	/// <summary>
	/// The trail is removed even for GODMOTHER, whose trail SetController had enabled.
	/// </summary>
	public override void EndBerserk() {
		base.EndBerserk();
		trail_effect.DeactiveTrail();
		if (player_gui != null) {
			StartCoroutine(player_gui.SetBerserk(false));
		}
		GameManager.EndBerserk();
		Soundbank.Instance.ChangeMixerSnapshot(char_name, true);
	}

	/// <summary>
	/// Chains weapon strikes: after a weapon hit that leaves it intact, a held Punch (human) or a
	/// living target (bot) restarts the strike. The animation resumes earlier by the recovery
	/// offset for small and big weapons, and from the start for guns.
	/// </summary>
	protected void CheckPunch() {
		if (GameManager.boss_death || waiting || ended) {
			return;
        }
		if (weapon != null && weapon.took_hit && weapon.GetLife() > 0) {
			if (!is_bot && rewired_player.GetButton("Punch")
				|| is_bot && target_script != null && target_script.GetLife() > 0) {
				// The player can turn toward the stick between strikes unless it is hitting
				// someone on the ground.
				if (horizontal != 0 && Mathf.Sign(horizontal) != dir_x && ground_punch_char == null) {
					DoFlip();
				}
				weapon.took_hit = false;
				// -1 marks a strike on a grounded character, 1 a standing strike.
				punch = ground_punch_char != null ? -1 : 1;
				// The next strike is locked for 30% of the weapon's lock time.
				punch_lock_cooldown = weapon.lock_time * 0.3f;
				if (combo == -1 && ground_punch_char != null) {
					// Punch ground weapon
					Vector2 _pos = ground_punch_char.action_point_grab.transform.position;
					_pos.y += 0.2f;
					enemy_ground_pos = _pos;
				}
				if (weapon.type == Weapon.Type.SMALL_HOLD) {
					// Little Weapons
					if (punch == 1) {
						StartCoroutine(Punch());
						anim.Play("PunchWeapon", 0, anim_info.normalizedTime - Global.animation_recovery_small_hold);
                    } else {
						PunchGround();
						anim.Play("PunchGroundWeapon", 0, anim_info.normalizedTime - Global.animation_recovery_small_hold);
					}
				} else if (weapon.type == Weapon.Type.BIG_HOLD) {
					// Big Weapons
					if (punch == 1) {
						StartCoroutine(Punch());
						anim.Play("PunchWeapon", 0, anim_info.normalizedTime - Global.animation_recovery_big_hold);
					} else {
						PunchGround();
						anim.Play("PunchGroundWeapon", 0, anim_info.normalizedTime - Global.animation_recovery_big_hold);
					}
				} else if (weapon.type == Weapon.Type.GUN_BIG_HOLD) {
					// Guns
					anim.Play("PunchWeapon", 0, 0);
				}
			}
		}
	}

	public void CheckRelease() {
		// Struggle input does nothing at zero life or in the air, except when caught from above.
		if (current_life <= 0 || !grounded && !catched_up) {
			return;
		}
		// Pinned on the ground while being hit, struggling counts toward a ground release;
		// otherwise it counts toward escaping a grab by an enemy that still holds the player,
		// except for IsBoss5.
		if ((attackers.Count > 0 || boss_leg_attacker != null) && hited) {
			CheckReleaseGround();
		} else if (catched && catcher_script != null && throwing == 0) {
			// Ennemi qui maintient encore le joueur
			if (catcher_script.IsHolding() || catcher_script.IsEnemyTag()) {
				if (!catcher_script.IsBoss5()) {
					if (anim_info.IsName("Catched") || anim_info.IsName("BlockCatched")
						|| anim_info.IsName("CatchedUp") || anim_info.IsName("BlockCatchedUp")
						|| anim_info.IsName("CatchedBack") || anim_info.IsName("BlockCatchedBack")
						|| anim_info.IsName("Hit") || anim_info.IsName("HitCatched")) {
						CheckReleaseGrab();
                    }
                }
			}
		}
	}

	/// <summary>
	/// Every Global.punch_ground_release_count struggles frees the player (punch 2) and clears a
	/// boss leg attacker; earlier struggles only replay the block animation. With a count of 5, the
	/// fifth call frees.
	/// </summary>
	private void CheckReleaseGround() {
		// Relachement ciblé
		if (++ground_block_given >= Global.punch_ground_release_count) {
			boss_leg_attacker = null;
			ground_block_given = 0;
			punch = 2;
		} else if (punch != 2) {
			punch = 1;
			if (anim_info.IsName("BlockGroundPunch")) {
				anim.Play("BlockGroundPunch", -1, 0f);
			}
		}
	}

	/// <summary>
	/// Every Global.grab_release_count struggles breaks a grab. Grabbed from behind, the player
	/// throws the catcher toward the stick beyond Global.input_comfort, or forward. Otherwise it is
	/// freed, and earlier struggles only cause a flinch with controls locked.
	/// </summary>
	private void CheckReleaseGrab() {
		if (++grab_block_given >= Global.grab_release_count) {
			grab_block_given = 0;
			if (catcher_script != null) {
				if (catched_back) {
					// Si c'est un ennemi, on le jette
					throwing = 1;
					// For example, a horizontal input of -0.6 past the comfort threshold throws
					// the catcher with grab_dir (-1, 1).
					if (horizontal < -Global.input_comfort) {
						grab_dir = new Vector2(-1, 1);
                    } else if (horizontal > Global.input_comfort) {
						grab_dir = new Vector2(1, 1);
                    } else {
						grab_dir = new Vector2(dir_x, 1);
                    }
					if (grab_dir.x != dir_x) {
						DoFlip();
                    }
					// The catcher becomes the thrown character.
					grab_char_script = catcher_script;
					grab_char_script.Catched(this, true);
					grab_char_script.ejected = true;
					grab_char_script.punched = true;
				} else if (catched_up) {
					ReleaseCatchedUp();
					// Si c'est un ennemi, on ne peut plus le bouger mais on peut se retourner
					punch = 2;
				} else if (catched) {
					// punch 2 marks the player as freed from the hold.
					punch = 2;
				} else {
					EndCatched();
				}
			} else {
				EndCatched();
			}
		} else {
			hited = false;
			punch = 1;
			LockControls();
		}
	}

	/// <summary>
	/// During a plain dash, checks bodies within 0.2 on both sides: contact with a grounded, unhit,
	/// living character rumbles. In BLACK_WIDOW berserk it also fells a non-boss once per dash.
	/// </summary>
	private void CheckEnemyCollision () {
		Vector2 _pos = ground_box.transform.position;
		RaycastHit2D[] _hits = Physics2D.LinecastAll(new Vector2(_pos.x - 0.2f * dir_x, _pos.y), new Vector2(_pos.x + dir_x * 0.2f, _pos.y), 1 << LayerMask.NameToLayer("GroundHitbox"));
		foreach (RaycastHit2D _hit in _hits) {
			Collider2D _col_hit = _hit.collider;
			if (_col_hit == null || _col_hit.gameObject.GetInstanceID() == ground_box.GetInstanceID()
				|| !IsEnemy(_col_hit.gameObject, false)) {
				continue;
			}
			Character _colliding_character = _col_hit.transform.parent.GetComponentInChildren<Character>();
			// Dash ennemis simples et cadavres uniquement
			if (!_colliding_character.grounded || _colliding_character.punched || _colliding_character.GetLife() == 0) {
				continue;
			}
			StartVibration(Vibration.Type.DASH);
			// The strike freezes both characters, locks the check for the same time, and deals 999
			// times Global.dash_damage; armoured targets take an extra hit first.
			if (!dash_ninja_done && !_colliding_character.IsBoss() && _colliding_character.CanTakeDamage(this, true, false, null, true) 
				&& berserk && syringue.type == Syringue.Type.BLACK_WIDOW) {
				// Ajout de la segmentation
				freeze_cooldown = Global.punch_freeze_cooldown_max;
				freeze_cooldown_lock = freeze_cooldown;
				last_dash = new Vector2(current_dash.x, current_dash.y);
				_colliding_character.Freeze(Global.punch_freeze_cooldown_max, true);
				if (blood_emitter == null) {
					blood_emitter = GameObject.Find("BloodEmitter").GetComponent<BloodEmitter>();
				}
				blood_emitter.LaunchDashNinjaEffect(new Vector2(_colliding_character.transform.position.x, _colliding_character.transform.position.y + 2), dir_x, _colliding_character.sprite_renderer.sortingOrder);
				_colliding_character.PlaySound(Soundbank.stab_sound, Soundbank.Category.KNIFE, _colliding_character.char_name, true);
				if (_colliding_character.armor > 0) {
					_colliding_character.Damage(new Vector2(Global.dash_damage * 999, 0));
				}
				_colliding_character.Damage(new Vector2(Global.dash_damage * 999, 6));
				dash_ninja_done = true;
			}
		}
	}

	/// <summary>
	/// Healing also ends poison. A dead player is revived into a locked, knocked-down state with
	/// death UI cleared; a living one refreshes the Level 1-1 life hint.
	/// </summary>
	public override void AddLife (float quantity) {
		base.AddLife(quantity);
		EndPoison();
		if (dead) {
			dead = false;
			ResetComboForce();
			LockControls();
			EndSpecial();
			punched = true;
			hited = true;
			flattened = false;
			electrocuted = false;
			// Advancing the animator immediately lets the revived state apply on this frame.
			anim.Update(GameManager.delta);
			player_hint.Deactivate();
			player_gui.SetDeath(false);
			player_score.SetDeath(false);
        } else {
			CheckLifeHint(false, false);
        }
		// Both displayed-life markers jump to the new life.
		temp_life_up = current_life;
		temp_life_down = current_life;
	}

	protected void Revive() {
		ResetComboForce();
	}

	/// <summary>
	/// Taunting drops the weapon, locks controls and plays a voice line for the four named
	/// characters.
	/// </summary>
	private void Taunt () {
		DropWeapon(true);
		LockControls();
		anim.Play("Taunt", -1, 0f);
		switch (char_name) {
			case Character.Name.SERGEI:
				PlaySound(Soundbank.taunt_sergei_sound, Soundbank.Category.CHARACTER);
				break;
			case Character.Name.IVAN:
				PlaySound(Soundbank.taunt_ivan_sound, Soundbank.Category.CHARACTER);
				break;
			case Character.Name.NATASHA:
				PlaySound(Soundbank.taunt_natasha_sound, Soundbank.Category.CHARACTER);
				break;
			case Character.Name.BORIS:
				PlaySound(Soundbank.taunt_boris_sound, Soundbank.Category.CHARACTER);
				break;
		}
	}
	
	/// <summary>
	/// Creates taunt_object as a weapon held at the action point and throws it immediately.
	/// </summary>
	protected void CreateWeapon () {
		GameObject _new_w_object = Instantiate(taunt_object) as GameObject;
		OnCreateWeapon(_new_w_object);
	}

	private void OnCreateWeapon(GameObject new_weapon_object) {
		// Placed at the action point's x and the player's own y, then moved to the action point
		// once owned.
		new_weapon_object.transform.position = new Vector2(action_point.transform.position.x, transform.position.y);
		weapon = new_weapon_object.GetComponentInChildren<Weapon>();
		weapon.ChangeShadowType(shadow_maker.shadow_reflection);
		AnimateWeapon();
		weapon.ForceOwner(this);
		// On a besoin de téléporter manuellement l'arme
		weapon.transform.position = action_point.transform.position;
		StartCoroutine(ThrowWeapon());
	}

	protected void EndTaunt () {
		EndThrowWeapon();
	}

	/// <summary>
	/// Ends the taunt throw and hands control back.
	/// </summary>
	protected void EndTauntAnimation () {
		EndTaunt();
		ReleaseControls();
	}

	public void UpdateDetection (Vector2 characters) {
		enemies_detected = characters;
	}

	/// <summary>
	/// Besides the base reset, it clears the slide, ends any sample or injection and resets grab
	/// punch timing and the dash strike. Charge timers are cleared only while controls are locked.
	/// </summary>
	public override void ResetCombo () {
		base.ResetCombo();
		if (!controls_activated) {
			focus_load_time = 0;
			grab_load_time = 0;
		}
		slash_speed = 0;
		temp_life_up = current_life;
		if (sample) {
			if (sample_enemy_script != null) {
				sample_enemy_script.EndSpecial();
				sample_enemy_script = null;
			}
			if (sample_player_script != null) {
				sample_player_script.EndSampled();
				sample_player_script = null;
			}
			if (sample_ally_script != null) {
				sample_ally_script.EndSampled();
				sample_ally_script = null;
			}
			EndSample(true);
		} else {
			DeactiveSyringeLight();
		}
		EndSpecial();
		if (injected) {
			EndInject();
		}
		launch_vomit = false;
		punch_grab_cooldown = 0;
		dash_ninja_done = false;
    }

	public void WeaponBreak() {
		focus_load_time = 0;
	}

	/// <summary>
	/// Movement is also allowed during the intro walk-in, while walking to a waiting point and
	/// after the level ends, which the scripted movement relies on.
	/// </summary>
	protected override bool CanMove() {
		return base.CanMove() || !started || waiting && waiting_point != Vector2.zero || ended;
    }

	/// <summary>
	/// A waiting player cannot be damaged; damage from another player sets the friend_hurt
	/// achievement flag.
	/// </summary>
	public override bool CanTakeDamage(Character fighter = null, bool light = false, bool ignore_ground = false, Weapon collider = null, bool ground_attack = false) {
		bool _can_take_damage = base.CanTakeDamage(fighter, light, ignore_ground, collider, ground_attack);
		if (_can_take_damage) {
			_can_take_damage = !waiting;
        }
        if (_can_take_damage && fighter != null && fighter.IsPlayer()) {
			GameAchievements.friend_hurt = true;
		}
		return _can_take_damage;
    }

	private bool IsInputAvailable() {
		return IsInputAvailable(true);
    }

    /// <summary>
    /// Input also waits for an injection to finish and for a transfer to a teammate to end.
    /// </summary>
    public override bool IsInputAvailable(bool with_grounded) {
        return base.IsInputAvailable(with_grounded) && !injected && (!sample || sample_player_script == null);
    }

	/// <summary>
	/// Float damage is treated as a hit with no second component.
	/// </summary>
	public override int Damage (float damage) {
		return Damage(new Vector2(damage, 0));
    }

	/// <summary>
	/// Filters damage before base.Damage and always returns 0. Waiting and ended players are
	/// ignored, and difficulty scales only hits smaller than life, so one-shot amounts stay exact.
	/// </summary>
	public override int Damage(Vector2 damage) {
		if (waiting || ended) {
			return 0;
        }
		if (!can_take_damage) {
			damage.x = 0;
		}
		if (damage.x < life) {
			if (Toolbox.difficulty == 1) {
				damage.x *= Global.difficulty_easy_weapon_damage_coeff;
            } else if (Toolbox.difficulty == 3) {
				damage.x *= Global.difficulty_hard_weapon_damage_coeff;
            }
        }
		// No damage in the Tutorial or early Level 0-1 (camera x below 55) outside versus and
		// survival.
		if ((GameManager.current_scene == "Tutorial" || GameManager.current_scene == "Level 0-1" && Camera.main.transform.position.x < 55)
			&& !GameManager.versus && !GameManager.survival && GameManager.current_scene != "Test") {
			damage.x = 0;
		} else if (GameManager.boss_death && damage.x >= current_life) {
			// After the boss dies, a hit cannot finish the player: with 3 life and 5 damage,
			// damage becomes 2 and 1 life remains.
			damage.x = current_life - 1;
		}
		base.Damage(damage);
		temp_life_up = current_life;
		if (current_life == 0) {
			EndPoison();
            EndFire();
		}
		// Below the hurt threshold, the Level 1-1 heal hint may appear.
		if (can_inject && current_life > 0 && current_life < Global.life_player_is_hurt) {
			CheckLifeHint(false, true);
		}
		if (damage.x > 0) {
			GameAchievements.player_solo_hurt = true;
			if (GameManager.GetNbPlayers() > 1) {
				GameAchievements.player_coop_hurt = true;
			}
		}
		return 0;
	}

	/// <summary>
	/// Manages the Level 1-1 tutorial hints for injecting, and only when the syringe can heal.
	/// </summary>
	private void CheckLifeHint(bool activate_inject, bool activate_bubble = true) {
		if (GameManager.current_scene != "Level 1-1" || !syringue.can_heal) {
			return;
        }
		if (current_life <= 0) {
			player_hint.Deactivate();
		} else if (activate_inject) {
			// Before any checkpoint, once the camera passes x 3 the player may inject but not go
			// berserk, and humans with a full slot get a Life hint.
			if (GameManager.current_checkpoint <= 0) {
				if (Camera.main.transform.position.x >= 3) {
					can_inject = true;
					can_berserk = false;
					if (!is_bot && player_hint != null && syringue.drug_quantity >= syringue.slot_quantity) {
						player_hint.SetInput("Life");
						player_hint.left_animation = "Down";
						player_hint.right_animation = string.Empty;
						player_hint.Activate(gameObject, false);
					}
				}
			}
		} else if (player_hint != null && !is_bot) {
			if (!activate_bubble) {
				player_hint.Deactivate();
			} else if (player_hint.input_string != "Berserk" || !player_hint.IsActivated()) {
				if (!is_bot && syringue.drug_quantity >= syringue.slot_quantity && GameManager.current_checkpoint <= 0) {
					if (Camera.main.transform.position.x >= 3) {
						player_hint.SetInput("Life");
						player_hint.left_animation = "Down";
						player_hint.right_animation = string.Empty;
						player_hint.Activate(gameObject, false);
					}
				}
			}
		}
    }

	/// <summary>
	/// Before a scene change, a held weapon is detached, moved to the origin and kept alive across
	/// the load, except in the listed scenes, where it is released instead.
	/// </summary>
	public void Save () {
		if (weapon != null) {
			if (GameManager.current_scene != "Level 3-3" && GameManager.current_scene != "Level 4-2" 
				&& GameManager.current_scene != "Level 7-3" && GameManager.current_scene != "Level 8-3"
				&& GameManager.current_scene != "Test") {
				weapon.ground_box.transform.parent.SetParent(null);
				weapon.transform.parent.position = Vector3.zero;
				DontDestroyOnLoad(weapon.ground_box.transform.parent.gameObject);
				dont_destroy_weapon = weapon;
			} else {
				ResetWeapon();
            }
		}
    }
	
	public void ResetWeapon () {
		if (weapon != null) {
			weapon.Release(true);
			weapon = null;
			AnimateWeapon();
		}
    }
	
	/// <summary>
	/// Destroys the weapon kept by Save when it was not re-equipped and has no owner.
	/// </summary>
	public void DestroyOldWeapon () {
		if (dont_destroy_weapon != null && dont_destroy_weapon != weapon) {
			if (dont_destroy_weapon.GetOwner() == null) {
				Destroy(dont_destroy_weapon.ground_box.transform.parent.gameObject);
            }
			dont_destroy_weapon = null;
		}
    }
	
	protected void LaunchDelirium () {
		StartCoroutine(DoLaunchDelirium());
		CheckLifeHint(false, false);
	}
	
	/// <summary>
	/// Waits until the player is grounded, not hit and not in a fatality before the delirium
	/// animation plays, with controls locked and the weapon dropped.
	/// </summary>
	protected IEnumerator DoLaunchDelirium () {
		while (!grounded || punched || fatality_on || char_fatality != null) {
			yield return new WaitForEndOfFrame();
		}
		LockControls();
		DropWeapon(true);
		anim.Play("Delirium", -1, 0f);
	}

	protected void LaunchTempDelirium() {
		StartCoroutine(DoLaunchTempDelirium());
    }

	/// <summary>
	/// A two-second-and-a-half delirium that returns to Idle and gives controls back.
	/// </summary>
	protected IEnumerator DoLaunchTempDelirium () {
		while (!grounded || punched || fatality_on || char_fatality != null) {
			yield return new WaitForEndOfFrame();
		}
		LockControls();
		DropWeapon(true);
		anim.Play("Delirium", -1, 0f);
		yield return new WaitForSeconds(2.5f);
		anim.Play("Idle", -1, 0f);
		ReleaseControls();
	}

	public void EndDelirium() {
		StartCoroutine(DoEndDelirium());
    }
	
	protected IEnumerator DoEndDelirium () {
		while (!grounded || punched || fatality_on || char_fatality != null) {
			yield return new WaitForEndOfFrame();
		}
		DropWeapon(true);
		LockControls();
		anim.Play("VomitDelirium", -1, 0f);
	}
	
	public void EndDeliriumBad() {
		StartCoroutine(DoEndDeliriumBad());
    }

	/// <summary>
	/// Players vomit in turn, 0.2 s apart per slot number; slot 3 starts after 0.6 s.
	/// </summary>
	protected IEnumerator DoEndDeliriumBad() {
		while (!grounded || punched) {
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForSeconds(0.2f * controller);
		DropWeapon(true);
		LockControls();
		anim.Play("VomitDeliriumBlood", -1, 0f);
	}

	/// <summary>
	/// Clears attack timers, berserk and rumble and marks the UI as dead. In co-op outside Level
	/// 0-1, unless crushed, a Sample hint shows the others how to revive.
	/// </summary>
	protected override void Die() {
		base.Die();
		punch_ground_cooldown = punch_cooldown = punch_grab_cooldown = 0;
		boss_leg_attacker = null;
		EndBerserk();
		EndVibration();
		player_gui.SetDeath(true);
		player_score.SetDeath(true);
		if (!GameManager.versus && GameManager.GetAvailablePlayers().Length > 0 && GameManager.current_scene != "Level 0-1" && !crushed) {
			player_hint.Deactivate();
			player_hint.SetInput("Sample");
			player_hint.left_animation = string.Empty;
			player_hint.right_animation = string.Empty;
			player_hint.Activate(gameObject, true);
		}
		dead = true;
		GameAchievements.player_dead = true;
	}
	
	/// <summary>
	/// Kills the player at once, without going through Damage.
	/// </summary>
	protected void ForceDeath() {
		current_life = 0;
		catched = false;
		EndSpecial();
		LockControls();
		Animate();
		EndVibration();
		Die();
	}
	
	/// <summary>
	/// Resets stats and turns the ground collider off so the spawning body does not push others.
	/// The in-air spawn drops the body from 9 units above its ground box at camera y - 3.
	/// </summary>
	public void Spawn (bool spawn_in_air = false) {
		ground_box_rigidbody2D.isKinematic = false;
		// Position auto dans la cinématique
		locked_y = Camera.main.transform.position.y - 3;
		// On désactive la box car sinon ça pousse les autres persos
		ground_box.GetComponent<Collider2D>().enabled = false;
		dead = false;
		ResetStats();
		if (spawn_in_air) {
			locked_y = Camera.main.transform.position.y - 3;
			ground_box.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y - 3, ground_box.transform.position.z);
			transform.position = new Vector2(Camera.main.transform.position.x, Camera.main.transform.position.y + 6);
			LockControls();
			// Le joueur tombe
			body_rigidbody2D.velocity = new Vector2(0, jump_force / 2);
			joint.enabled = false;
			grounded = false;
			hited = false;
			punched = false;
			struck = false;
			ejected = false;
			anim.Play("Fall", -1, 0f);
		}
	}
	
	/// <summary>
	/// Flushes the running score count before saving it under this slot.
	/// </summary>
	public void SaveStats () {
		player_score.ForceCount();
		player_score.SaveStats(controller);
	}
	
	/// <summary>
	/// Full reset: ends timed effects, drops the weapon, refills life and syringe and clears the
	/// started, waiting and ended flags.
	/// </summary>
	public void ResetStats () {
		EndBerserk();
		EndPoison();
		EndFire();
		if (weapon != null) {
			DropWeapon(true);
		}
		dead = false;
		AddLife(life);
		started = waiting = ended = false;
		if (syringue != null) {
			syringue.drug_quantity = syringue.drug_max_quantity;
		}
		if (player_score != null) {
			player_score.ForceCount();
		}
		if (player_hint != null) {
			player_hint.Deactivate();
		}
	}

	public void AddMalus () {
		if (player_score != null) {
			player_score.AddMalus(controller);
		}
	}

	/// <summary>
	/// Level start: resets physics and pose, picks a spawn style, waits for any start animation,
	/// binds the UI if needed, loads or resets stats, and reveals the player a few frames later.
	/// </summary>
	IEnumerator StartLevel() {
		starting = true;
		Color _col = sprite_renderer.color;
		sprite_renderer.material.color = new Color(_col.r, _col.g, _col.b, 1f);
		crushed = false;
		ground_box_rigidbody2D.isKinematic = false;
		body_rigidbody2D.isKinematic = false;
		// The player snaps to its parent's origin with colliders off and controls locked.
		transform.localPosition = Vector3.zero;
		ground_box.transform.localPosition = Vector3.zero;
		transform.rotation = Quaternion.Euler(Vector3.zero);
		ResetCombo();
		LockControls();
		anim.Play("Idle");
		ActivateColliders(false);
		// Two frames pass before the spawn marker is looked up.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		GameObject _spawn = null;
		// The named spawn marker is used only in the Level 1-1 intro and in Level 7-4.
		if (GameManager.current_scene == "Level 1-1" && GameManager.current_checkpoint <= 0 && Camera.main.transform.position.x < 3 || GameManager.current_scene == "Level 7-4") {
			_spawn = GameObject.Find("Player" + char_name.ToString() + "Spawn");
		}
		// Start animation spawn (versus ou challenge)
		bool scene_spawn = false;
		// Versus, challenge, Level 7-4 and a saved Level 8-5 end position spawn in place; the last
		// two start in delirium.
		if (GameManager.versus || GameManager.challenge || GameManager.current_scene == "Level 7-4" || (GameManager.current_scene == "Level 8-5" && GameManager.saved_end_pos[0] != Vector2.zero)) {
			scene_spawn = true;
			grounded = true;
			joint.enabled = true;
			started = true;
			run = false;
			body_rigidbody2D.velocity = Vector2.zero;
			sprite_renderer.enabled = true;
			if (GameManager.current_scene == "Level 7-4") {
				Destroy(_spawn);
				LaunchDelirium();
				DoFlip();
			} else if (GameManager.current_scene == "Level 8-5" && GameManager.saved_end_pos[0] != Vector2.zero) {
				LaunchDelirium();
			}
		} else {
			if (_spawn != null) {
				Vector3 _ratio = Camera.main.WorldToViewportPoint(_spawn.transform.position);
				// An on-screen marker is used only while the camera is left of x 3. Level 1-1 at
				// scene start stays hidden with low life until GetSpawnTime has passed; other
				// levels start lying down.
				if (_ratio.x > 0) {
					Vector3 _camera = Camera.main.transform.position;
					if (_camera.x < 3) { // Start charge
						scene_spawn = true;
						transform.parent.position = _spawn.transform.position;
						if (GameManager.current_scene == "Level 1-1" && GameManager.scene_time < 1) { // Level 1-1
							started = false;
							sprite_renderer.enabled = false;
							current_life = Global.life_player_is_hurt - 1;
							yield return new WaitForSeconds(GameManager.GetSpawnTime());
							Destroy(_spawn);
						} else { // Autres niveaux
							started = true;
							punched = true;
							hited = true;
							anim.Play("LayDown", -1, 0);
							anim.Update(Time.deltaTime);
							yield return new WaitForEndOfFrame();
							Destroy(_spawn);
						}
						// On envoie le joueur au sol pour avoir l'animation qui va avec
						grounded = true;
						joint.enabled = true;
						run = false;
						body_rigidbody2D.velocity = Vector2.zero;
						sprite_renderer.enabled = true;
					}
				}
			}
			// Without a scene spawn, the player will walk in from the left through CheckStarted,
			// with its ground collider off.
			if (!scene_spawn) {
				// Le joueur arrive par la gauche
				punched = false;
				hited = false;
				run = true;
				started = false;
				ground_box.GetComponent<Collider2D>().enabled = false;
			}
		}
		EndSpecial();
		catched = false;
		catched_back = false;
		catcher_script = null;
		waiting_point = Vector2.zero;
		CheckFootprints();
		CheckBreath();
		// Repositionne les box
		body_rigidbody2D.gravityScale = initial_gravity;
		// Both bodies lose all velocity and spin before play.
		ground_box_rigidbody2D.velocity = body_rigidbody2D.velocity = Vector2.zero;
		ground_box_rigidbody2D.angularVelocity = body_rigidbody2D.angularVelocity = 0f;
		struck = ejected = false;
		Vector3 _pos = transform.position;
		// Anything lower than 3 above the camera centre counts as grounded.
		if (_pos.y < Camera.main.transform.position.y + 3) {
			grounded = true;
			joint.enabled = true;
		}
		// Level 1-1 and Level 7-4 with a marker keep their wait state; elsewhere it is cleared.
		if ((GameManager.current_scene != "Level 1-1" && GameManager.current_scene != "Level 7-4") || _spawn == null) {
			waiting_time = 0;
			waiting = false;
			waiting_point = Vector2.zero;
		}
		ended = false;
		// On retourne le perso dans le bon sens
		if (GameManager.versus) {
			// In versus, players right of the camera centre turn to face left.
			if (transform.position.x > Camera.main.transform.position.x) {
				DoFlip();
			} else if (dir_x == -1 && !scene_spawn) {
				DoFlip();
			}
		} else if (dir_x == -1 && !scene_spawn) {
			DoFlip();
		}
		// On cache le joueur pendant l'animation
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		// Walk-in players stay hidden until they appear through CheckStarted.
		if (!scene_spawn) {
			sprite_renderer.enabled = false;
			if (shadow_maker != null) {
				shadow_maker.Deactivate();
			}
		}
		// Outside versus, nothing continues while the level's start animation plays.
		while (GameManager.IsStartAnimation() && !GameManager.versus) {
			yield return new WaitForEndOfFrame();
		}
		// Binds the UI here when SetController never ran.
		if (player_ui == null) {
			player_ui = GameObject.Find("Player" + controller + "UI");
			if (player_ui != null) {
				player_gui = player_ui.GetComponent<PlayerGUI>();
				player_score = player_ui.GetComponent<PlayerScore>();
				player_score.InitStats();
				syringue = player_ui.GetComponent<Syringue>();
				player_hint = GetComponent<PlayerHint>();
				player_taunt = player_ui.GetComponent<PlayerTaunt>();
				player_input = player_ui.GetComponent<PlayerInput>();
				player_gui.Init(char_name, controller);
				syringue.InitSyringue(controller, syringue_type);
				if (syringue_type == Syringue.Type.GODMOTHER) {
					trail_effect.ActiveTrail();
				}
			}
		}
		if (player_ui != null) {
			// The UI is invisible in Level 7-4 and Level 8-6.
			player_ui.GetComponent<CanvasGroup>().alpha = (GameManager.current_scene == "Level 7-4" || GameManager.current_scene == "Level 8-6") ? 0 : 1;
			player_ui.transform.FindChild("Background").gameObject.SetActive(true);
			player_hint.Init();
			// Start charge si premier niveau (sauf si checkpoint)
			if (GameManager.IsFirstSceneLevel() && (GameManager.current_checkpoint <= 0)) {
				// The first scene of a level without checkpoint resets stats; Level 1-1 also
				// starts hurt with exactly one slot of drug.
				player_score.ResetStats(controller);
				if (GameManager.current_scene == "Level 1-1") {
					current_life = Global.life_player_is_hurt - 1;
					syringue.drug_quantity = syringue.slot_quantity;
				}
			} else {
				// Later scenes continue from the saved stats.
				player_score.LoadLastStats(controller);
			}
		}
		// Fin start charge
		if (scene_spawn) {
			// Sorting follows depth, for example a ground y of -2.4 gives order 240.
			sprite_renderer.sortingLayerName = "Characters";
			sprite_renderer.sortingOrder = (int) (-ground_box.transform.position.y * 100);
			ground_box.GetComponent<Collider2D>().enabled = true;
			ActivateColliders(true);
			if ((GameManager.current_scene == "Level 1-1" && Camera.main.transform.position.x < 3) || GameManager.current_scene == "Level 7-4") {
				started = true;
			}
			ReleaseControls();
		} else if (GameManager.versus || GameManager.challenge) {
			anim.Play("Idle");
			started = true;
			sprite_renderer.sortingLayerName = "Characters";
			sprite_renderer.sortingOrder = (int) (-ground_box.transform.position.y * 100);
			ground_box.GetComponent<Collider2D>().enabled = true;
			LockControls();
			ActivateColliders(true);
			ReleaseControls();
		}
		// On active le potentiel inject au niveau 1
		if (GameManager.current_scene == "Tutorial" || GameManager.current_scene == "Level 0-1") {
			// Injection is unlocked by progress: off in the Tutorial and Level 0-1; in Level 1-1
			// before checkpoint 9 it needs camera x 3, and berserk needs x 70.
			can_sample = can_inject = false;
		} else if (GameManager.current_scene == "Level 1-1") {
			if (GameManager.current_checkpoint < 9) {
				can_inject = Camera.main.transform.position.x >= 3;
				can_berserk = Camera.main.transform.position.x >= 70;
			} else {
				can_inject = can_berserk = true;
			}
		} else {
			can_inject = can_berserk = true;
		}
		if (grounded) {
			ground_box.transform.localPosition = Vector2.zero;
		}
		ground_box.transform.localPosition = Vector2.zero;
		transform.localScale = Vector3.one;
		starting = false;
		if (shadow_maker != null) {
			shadow_maker.Activate();
		}
		player_score.ResetScore();
		AnimateWeapon();
		// On affiche le perso à nouveau
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		// Shown again three frames later.
		sprite_renderer.enabled = true;
		// A slot saved as a bot under Global.string_bot becomes AI-driven.
		if (PlayerPrefs.GetInt(Global.string_bot + controller) == 1) {
			is_bot = true;
			InitAI();
		}
		if (GameManager.current_scene == "Level 7-4") {
			waiting = true;
		}
	}

	/// <summary>
	/// Ends the walk-in: sets started, enables colliders and depth sorting. Outside versus, a
	/// player still off screen is moved 13 units left of the camera and StartLevel runs again.
	/// </summary>
	private void StartPlayer() {
		started = true;
		run = false;
		body_rigidbody2D.velocity = Vector2.zero;
		sprite_renderer.sortingLayerName = "Characters";
		sprite_renderer.sortingOrder = (int)(-ground_box.transform.position.y * 100);
		ground_box.GetComponent<Collider2D>().enabled = true;
		if (grounded) {
			LockControls();
		}
		ActivateColliders(true);
		if (!is_visible && !GameManager.versus) {
			Vector2 _pos = new Vector2(Camera.main.transform.position.x - 13, Camera.main.transform.position.y - 2.4f);
			transform.position = _pos;
			ground_box.transform.position = _pos;
			transform.position = _pos;
			StartCoroutine(StartLevel());
		}
    }

	public bool HasStarted () {
		return started;
    }

	/// <summary>
	/// Puts the player into a cinematic wait: effects are cleared, a dead player is given 1 life,
	/// and CheckWaiting will walk it to position and face dir.
	/// </summary>
	public void Wait (Vector3 position, int dir = 0) {
		ResetCombo();
		EndPoison();
		EndFire();
		if (current_life == 0) {
			AddLife(1);
		}
		Move(0, 0);
		run = false;
		waiting = true;
		waiting_point = position;
		waiting_dir = dir;
		if (Mathf.Sign(position.x - ground_box.transform.position.x) != dir_x) {
			DoFlip();
        }
		EndVibration();
		// Controls are locked only if grounded.
		LockControls(grounded);
		if (player_hint != null) {
			player_hint.Deactivate();
		}
    }
	
	public void LookAtTarget(Vector2 pos) {
		target_to_look = pos;
	}

	public bool IsWaiting (bool only_cinematic = false) {
		// True before the start, during a wait and after the level ends.
		bool _is_waiting = !started || waiting || ended;
		return _is_waiting;
	}

	public void EndWait () {
		StartCoroutine(DoEndWait());
    }
	
	/// <summary>
	/// One frame later, the wait is cleared and control returned; the next input frame is ignored,
	/// and a bot refreshes its targets after 0.1 s.
	/// </summary>
	IEnumerator DoEndWait () {
		yield return new WaitForEndOfFrame();
		if (anim_info.IsName("IdleSpeak")) {
			anim.Play("Idle");
		}
		waiting = false;
		waiting_point = Vector2.zero;
		run = false;
		Move(0, 0);
		ActivateColliders(true);
		ReleaseControls();
		lock_next_input = true;
		target_to_look = Vector2.zero;
		EndVibration();
		// On met à jour les targets pour le bot
		if (is_bot) {
			find_target_coroutine = StartCoroutine(WaitAndFindTargets());
		} else if (player_hint != null) {
			CheckLifeHint(false, true);
		}
	}

	/// <summary>
	/// boxes_activated also gates the off-screen clamp and the waiting walk.
	/// </summary>
	public void ActivateColliders (bool activate) {
		boxes_activated = activate;
		foreach (GameObject _box in boxes) {
			_box.SetActive(activate);
		}
	}

	/// <summary>
	/// Turns the colliders off without touching boxes_activated.
	/// </summary>
	protected void Unlock () {
		foreach (GameObject _box in boxes) {
			_box.SetActive(false);
		}
	}

	public void DoEndCinematic(bool check_hint = false) {
		// In Level 1-1, past camera x 50 berserk is unlocked and a human with a full slot gets a
		// Berserk hint; earlier, the inject hint is refreshed.
		if (check_hint && GameManager.current_scene == "Level 1-1") {
			if (Camera.main.transform.position.x > 50) {
				can_berserk = true;
				if (!is_bot && syringue.can_berserk && player_hint != null && syringue.drug_quantity >= syringue.slot_quantity) {
					player_hint.SetInput("Berserk");
					player_hint.left_animation = string.Empty;
					player_hint.right_animation = "Down";
					player_hint.Activate(gameObject, false);
				}
			} else {
				CheckLifeHint(true, true);
			}
        }
		target_to_look = Vector2.zero;
		StartCoroutine(EndCinematic());
	}

	/// <summary>
	/// Waits until grounded, then gives 1 life to a dead player, except in Level 8-5, where a dead
	/// player after the boss death gets special -4 instead.
	/// </summary>
	public IEnumerator EndCinematic() {
		while (!grounded) {
			yield return new WaitForEndOfFrame();
		}
		if (current_life <= 0 && !GameManager.current_game_manager.force_next_level) {
			if (GameManager.current_scene != "Level 8-5") {
				AddLife(1);
			} else if (GameManager.boss_death) {
				special = -4;
				ResetUI();
            }
        }
		StopTalk();
		Move(0, 0);
		EndVibration();
		last_input = string.Empty;
	}

	public void ResetUI() {
		if (player_hint != null) {
			player_hint.Deactivate();
		}
	}

	/// <summary>
	/// Ends leech, berserk, poison and fire and locks the player; unless this is the last call, the
	/// wait is cleared, the player faces right and is revived at 1 life.
	/// </summary>
	public void EndLevel(bool last) {
		DamageLeech(999);
		EndBerserk();
		EndPoison();
		EndFire();
		if (!last) {
			EndWait();
		}
		ended = true;
		last_input = string.Empty;
		ActivateColliders(false);
		ResetGrab(true);
		ResetCombo();
		enemy_ground_pos = Vector2.zero;
		LockControls();
		if (!last) {
			if (dir_x == -1 && !anim_info.IsName("DeliriumLoop")) {
				DoFlip();
			}
			if (current_life <= 0) {
				AddLife(1);
			}
		}
    }

	public void AddScore (PlayerScore.ScoreType type) {
		player_score.AddScore(type);
    }

	public void AddBonus (PlayerScore.BonusType type) {
		player_score.AddBonus(type);
	}

	/// <summary>
	/// Stops the joystick rumble when the application quits.
	/// </summary>
	void OnApplicationQuit () {
		EndVibration();
	}

	#region BOT
	/// <summary>
	/// With init, rebuilds the list of other players and picks one to follow: the first available,
	/// then preferably a living human. It then gathers berserks, enemies and neutrals as targets,
	/// unless a drug corpse should be sampled first.
	/// </summary>
	protected void FindTargets(bool init = true) {
		if (init) {
			players.Clear();
			Player[] _players = GameManager.GetAvailablePlayers();
			// With no available player yet, the search is retried later.
			if (_players.Length == 0) {
				if (find_target_coroutine == null) {
					find_target_coroutine = StartCoroutine(WaitAndFindTargets());
				}
				return;
			}
			foreach (Player ps in _players) {
				if (ps != null && ps.transform.parent != null && ps != this) {
					players.Add(ps.transform.parent.gameObject);
				}
			}
			// On remet à jour la cible de poursuite du joueur
			if (player_target_script == null || player_target_script.GetLife() > 0) {
				// The follow target is replaced unless it is set and already dead.
				player_target_script = _players[0];
				// On priorise les joueurs non-bot comme cible à suivre
				foreach (Player ps in _players) {
					if (ps != null && !ps.is_bot && ps.GetLife() > 0) {
						player_target_script = ps;
						break;
					}
				}
			}
		}
		targets.Clear();
		GameObject[] _berserks = GameObject.FindGameObjectsWithTag(Global.Tags.berserk);
		// Falls back to GameManager.GetEnemiesObject when the enemy list is empty.
		GameObject[] _enemies = GameManager.enemies.ToArray();
		GameObject[] _neutrals = GameObject.FindGameObjectsWithTag(Global.Tags.neutral);
		if (_enemies.Length == 0) {
			_enemies = GameManager.GetEnemiesObject().ToArray();
		}
		GameObject[] _hostiles = new GameObject[_berserks.Length + _enemies.Length + _neutrals.Length];
		_berserks.CopyTo(_hostiles, 0);
		_enemies.CopyTo(_hostiles, _berserks.Length);
		// In Level 5-5 neutrals are left out, leaving null slots that the loop below skips.
		if (GameManager.current_scene != "Level 5-5") {
			_neutrals.CopyTo(_hostiles, _berserks.Length + _enemies.Length);
		}
		GameObject _ally = GameObject.FindGameObjectWithTag(Global.Tags.ally);
		if (_ally != null && _ally.transform.parent != null) {
			ally_script = _ally.transform.parent.GetComponentInChildren<Enemy>();
		}
		// With no hostiles or fewer than two enemies detected, a visible corpse that still has
		// drug and a syringe that is not full take priority, and the method returns.
		if (_hostiles.Length == 0 || enemies_detected.x + enemies_detected.y < 2) {
			if (target_vomiting == null && !syringue.IsFull()) {
				GameObject[] _corpses = GameObject.FindGameObjectsWithTag(Global.Tags.corpse);
				if (_corpses.Length > 0) {
					foreach (GameObject _corpse in _corpses) {
						Enemy _object_enemy_script = _corpse.transform.parent.GetComponentInChildren<Enemy>();
						if (_object_enemy_script != null) {
							if (_object_enemy_script.GetLife() == 0 && _object_enemy_script.special == 0 && _object_enemy_script.drug_quantity > 0 && _object_enemy_script.is_visible) {
								target_vomiting = _object_enemy_script;
								return;
							}
						}
					}
				}
			}
			// With nothing hostile the search retries later.
			if (_hostiles.Length == 0) {
				if (find_target_coroutine == null) {
					StartCoroutine(WaitAndFindTargets());
				}
				return;
			}
		}
		foreach (GameObject _object in _hostiles) {
			if (_object == null || _object.transform.parent == null) {
				continue;
			}
			targets.Add(_object.transform.parent.gameObject);
		}
		// On priorise les berserks, puis tous les autres, puis les OCP neutres
		if (targets.Count > 0) {
			// The first entry, a berserk if any exist, becomes the target before UpdateTargets
			// picks the closest.
			if (targets[0] != null) {
				target_script = targets[0].GetComponentInChildren<Character>();
				if (target_script != null && target_script.ground_box != null) {
					target_body = target_script.gameObject;
					target_ground = target_script.ground_box;
					UpdateTargets();
				} else {
					target_script = null;
				}
			}
		}
	}

	IEnumerator WaitAndFindTargets() {
		yield return new WaitForSeconds(0.1f);
		FindTargets();
		find_target_coroutine = null;
    }

	protected void UpdateTargets() {
		UpdateTargets(false);
	}

	/// <summary>
	/// Drops invalid targets, then selects the closest remaining one; with check_punched, targets
	/// that cannot currently be hit are skipped.
	/// </summary>
	protected void UpdateTargets(bool check_punched) {
		if (ground_box == null || ai == null) {
			return;
        }
		if (ally_script != null && ally_script.GetLife() > 0) {
			ally_script = null;
        }
		// Without friendly fire, an idle bot may wander once the list empties.
		bool _go_to_walk = ai.GetAction() != AI.Action.HARD_SEEK && grab_char_script == null 
				&& ground_punch_char == null && Toolbox.friendly_fire;
		for (int t = 0; t < targets.Count; t++) {
			// A destroyed entry aborts the update and schedules a full search.
			if (targets[t] == null) {
				if (find_target_coroutine == null) {
					find_target_coroutine = StartCoroutine(WaitAndFindTargets());
                }
				return;
            }
			Character _tc_s = targets[t].transform.GetComponentInChildren<Character>();
			// Au cas où une des targets viendrait à être supprimée
			if (_tc_s == null || _tc_s == this
				|| !_tc_s.is_visible || _tc_s.IsEnemyWaiting() || (_tc_s.ground_punch_char != null && _tc_s.ground_punch_char != this)) {
				// Removed: missing, self, invisible, waiting, or being ground-punched by someone
				// else.
				targets.RemoveAt(t--);
			} else if (_tc_s.GetLife() <= 0 || _tc_s.special < 0) {
				// Dead targets that still carry drug are remembered for sampling.
				if (_tc_s.special == 0 && _tc_s.drug_quantity > 0) { // Pour détecter facilement les zombies et les condamner au vomi
					target_vomiting = _tc_s;
				}
				targets.RemoveAt(t--);
			} else if (_tc_s.IsCRS() && _tc_s.IsZombie()) {
				targets.RemoveAt(t--);
            } else if (_tc_s.IsBoss8()) {
				targets.RemoveAt(t--);
			} else {
				Vector3 _ratio = Camera.main.WorldToViewportPoint(_tc_s.ground_box.transform.position);
				// Near the screen edges (5% and 95%), zombies, struck targets when wandering,
				// campers and some Level 6-2 targets are dropped.
				if (_ratio.x <= 0.05f || _ratio.x >= 0.95f) {
					Enemy _e = targets[t].transform.GetComponentInChildren<Enemy>();
					if (_e.IsZombie() && !_e.IsBoss() || _go_to_walk && _e.struck
						|| _e.ai_behavior_type == AI.BehaviorState.CAMP
						|| (GameManager.current_scene == "Level 6-2" && GameManager.camera_following.forced_scrolling_speed < 0 && _ratio.x >= 0.5f)) { // CRS en dehors de l'écran ou Zombie qui avance à sa rencontre
						targets.RemoveAt(t--);
					}
				}
			}
		}
		int _ind_closest = 0; // Soit le premier, soit le le plus proche des cibles restantes
		int _nb_targets = targets.Count;
		bool _has_changed_target = false;
		// An empty list clears the target and makes the bot walk or stay with even odds.
		if (_nb_targets == 0) { // Plus de cible, le bot s'arrête
			target_ground = null;
			target_body = null;
			target_script = null;
			if (_go_to_walk) {
                if (UnityEngine.Random.Range(0f, 1f) > 0.5f) {
					ai.SetAction(AI.Action.WALK);
                } else {
					ai.SetAction(AI.Action.STAY);
				}
            }
			return;
		}
		target_vomiting = null;
		if (_nb_targets > 1) {
			Vector2 _pos = ground_box.transform.position;
			// Entry 0 is the default; each later valid entry replaces it when its GroundHitbox is
			// closer.
			for (int t = 1; t < _nb_targets; t++) {
				if (t == _ind_closest) {
					continue;
				}
				if (check_punched && !targets[t].GetComponentInChildren<Character>().CanTakeDamage(this)) {
					continue;
				}
				Character _t_c = targets[t].GetComponentInChildren<Character>();
				if (_t_c.IsReviving() || _t_c.GetLife() == 0 || !_t_c.is_visible) {
					continue;
				}
				if (Vector2.Distance(_pos, targets[t].transform.FindChild("GroundHitbox").position) < Vector2.Distance(_pos, targets[_ind_closest].transform.FindChild("GroundHitbox").position)) {
					_ind_closest = t;
				}
			}
		} else {
			// A single target is always re-read so the selection cannot point at a removed entry.
			_has_changed_target = true;
        }
		if (target_index != _ind_closest || _has_changed_target) {
			if (_ind_closest < targets.Count) {
				target_script = targets[_ind_closest].GetComponentInChildren<Character>();
				if (target_script != null && target_script.ground_box != null) {
					target_body = target_script.gameObject;
					target_ground = target_script.ground_box;
					target_index = _ind_closest;
				} else {
					target_script = null;
				}
			}
		}
    }

	/// <summary>
	/// Sets the front-target flags from a cast ahead; it also reacts to destructibles, moving
	/// motorbikes, leeches, the train and boss legs, then looks for a weapon.
	/// </summary>
	public void DetectTarget () {
		// While leeched the bot dashes away.
		if (leech_list.Count > 0 && IsInputAvailable()) { // On fuit à tout prix !
			Dash();
			return;
		} else if (GameManager.current_scene == "Level 8-5"
			&& punch == 0 && punch_lock_cooldown == 0 && punch_cooldown == 0) {
			CheckBossLegs();
		}
		Vector2 _pos = ground_box.transform.position;
		multiple_targets_front = false;
		target_front_punch = false;
		target_front_grab = false;
		target_front = false;
		target_front_far = false;
		bool _near_enemy = false;
		bool _can_kick = false;
		bool _can_punch = false;
		Destructible _new_destruct = null;
		Moto _moto = null;
		// The scan covers 2 × check_range ahead (6 units by default) over ground hitboxes,
		// destructibles and interactibles.
		RaycastHit2D[] _hits = Physics2D.LinecastAll(_pos, new Vector2(_pos.x + dir_x * check_range * 2, _pos.y), 1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Destructible") | 1 << LayerMask.NameToLayer("Interactible"));
		foreach (RaycastHit2D _hit in _hits) {
			Collider2D _col_hit = _hit.collider;
			// Si pas de coordonnées, on ignore
			if (_col_hit == null) {
				continue;
			}
			if (_col_hit.tag == "Destructible") {
				// A destructible matters only before any enemy is seen and when the bot has no big
				// gun.
				if (!_near_enemy && _new_destruct == null && (weapon == null || weapon.type != Weapon.Type.GUN_BIG_HOLD)) {
					_new_destruct = _col_hit.GetComponent<Destructible>();
					if (_new_destruct != null && _new_destruct.GetLife() > 0) {
						float _dist = Vector2.Distance(_hit.point, _pos);
						if (_dist <= kick_range) {
							_can_kick = true;
							if (_dist <= punch_range) {
								_can_punch = true;
							}
						}
					}
				}
			} else if (_col_hit.tag == "Interactible") {
				if (!_near_enemy && _moto == null) {
					_moto = _col_hit.GetComponent<Moto>();
				}
			} else {
				// Sinon, on récupère la coordonnée des collisions
				if (!IsEnemy(_col_hit.gameObject, false) || _col_hit.gameObject.GetInstanceID() == ground_box.GetInstanceID()) {
					continue;
				}
				// Bots ignore hits on players.
				if (is_bot && _col_hit.tag == Global.Tags.player) {
					continue;
				}
				Enemy _enemy = _col_hit.transform.parent.GetComponentInChildren<Enemy>();
				if (_enemy == null || _enemy.IsDead()) {
					continue;
				}
				// The first living enemy sets the distance flags: front below check_range, punch
				// below punch_range, grab below grab_range. Any later damageable enemy marks
				// multiple targets in front.
				if (!target_front_far) {
					_near_enemy = true;
					target_front_far = true;
					float _dist_tf = Vector2.Distance(_col_hit.transform.position, _pos);
					if (_dist_tf < check_range) {
						target_front = true;
						if (_dist_tf < punch_range) {
							target_front_punch = true;
							if (!_enemy.little_char && _dist_tf < grab_range) {
								// Grabbing is considered only with a single target or with 2 s or
								// less of berserk left.
								if (targets.Count == 1 || (berserk && berserk_time <= 2)) {
									if (_enemy.char_name != Character.Name.BOSS && _enemy.grounded && !_enemy.punched && !_enemy.hited) {
										target_front_grab = true;
									}
								}
							}
						}
					}
				} else if (_enemy.CanTakeDamage(this, true)) {
					multiple_targets_front = true;
				}
			}
		}
		// While moving, target_near records whether a living player stands within check_range
		// along the path.
		if (move.x != 0) {
			target_near = false;
			Vector3 _dir = move.normalized;
			_hits = Physics2D.LinecastAll(_pos, new Vector2(_pos.x + _dir.x * check_range, _pos.y + _dir.y * check_range), 1 << LayerMask.NameToLayer("GroundHitbox"));
			foreach (RaycastHit2D _hit in _hits) {
				Collider2D _col_hit = _hit.collider;
				if (_col_hit == null || !IsEnemy(_col_hit.gameObject, false) || _col_hit.gameObject.GetInstanceID() == ground_box.GetInstanceID()) {
					continue;
				}
				Player _player = _col_hit.transform.parent.GetComponentInChildren<Player>();
				if (_player == null || _player.IsDead()) {
					continue;
				}
				target_near = true;
				break;
			}
		}
		if (GameManager.current_scene == "Level 4-4") {
			if (CheckTrain()) {
				return;
			}
		} else if (GameManager.current_scene == "Level 8-1" 
			&& GameManager.delirium_playing 
			&& punch == 0 && combo == 0 && punch_lock_cooldown == 0 
			&& !target_front) {
            Move(1, 0.5f);
		}
		// A destructible that enemies notice is struck: a punch if within punch_range, otherwise a
		// kick.
		if (_can_kick && !_near_enemy && _new_destruct.detected_by_enemies && punch_lock_cooldown == 0) {
			// On arrête de courir
			CancelRun();
			target_front = target_front_far = false;
			punch = combo = 1;
			if (_can_punch) {
				LaunchPunch(dir_x);
			} else {
				LaunchKick(dir_x, 1);
			}
			return;
		} else if (_moto != null && _moto.moving) { // On saute par dessus la moto
			// A moving motorbike within 3 × check_range is jumped over.
			if (Mathf.Abs(ground_box.transform.position.x - _moto.transform.position.x) < check_range * 3) {
				LaunchJump();
				if (jump) {
					punch_cooldown = 0.15f; // Sinon il arrête de sauter et lance directement le coup
				}
				return;
			}
		}
		CheckWeaponGround();
	}

	/// <summary>
	/// Picks up an adjacent weapon, or, by chance, marks a visible, free, on-screen weapon to walk
	/// to; explosives and smoke are excluded.
	/// </summary>
	private void CheckWeaponGround () {
		if (controls_activated && weapon == null && seek_weapon == null && !pick && IsInputAvailable()) {
			Weapon _weapon_collect = PickWeapon(true);
			if (_weapon_collect != null) {
				weapon = _weapon_collect;
				AnimateWeapon();
			} else if (UnityEngine.Random.Range(0f, 1f) > (GameManager.current_scene == "Level 2-3" ? 0 : 0.8f)) {
				GameObject[] _weapons = GameObject.FindGameObjectsWithTag("Weapon");
				foreach (GameObject _weapon_object in _weapons) {
					if (_weapon_object.transform.parent != null) {
						Weapon _new_weapon = _weapon_object.transform.parent.GetComponentInChildren<Weapon>();
						if (_new_weapon != null && _new_weapon.type != Weapon.Type.EXPLOSIVE && _new_weapon.type != Weapon.Type.SMOKE
							&& _new_weapon.is_visible && _new_weapon.IsFree(this)) {
							Vector3 _ratio = Camera.main.WorldToViewportPoint(_new_weapon.ground_box.transform.position);
							if (_ratio.x > 0.05f && _ratio.x < 0.95f) {
								seek_weapon = _new_weapon;
								break;
							}
						}
					}
				}
			}
		}
		if (pick || weapon != null) {
			seek_weapon = null;
        }
	}

	/// <summary>
	/// Looks for other boxes with the same tag in a 4 × 2.4 area; each one found sets the action to
	/// walk (30%) or stay (70%).
	/// </summary>
	private void DetectClosePlayers () {
		Vector2 _pos = transform.position;
		Collider2D[] _cols = Physics2D.OverlapAreaAll(new Vector2(_pos.x - 2, _pos.y - 1.2f), new Vector2(_pos.x + 2, _pos.y + 1.2f), 1 << LayerMask.NameToLayer("GroundHitbox"));
		foreach (Collider2D _col in _cols) {
			if (_col.gameObject.GetInstanceID() == ground_box.GetInstanceID() || _col.gameObject.tag != ground_box.tag) {
				continue;
			}
			float _ratio = UnityEngine.Random.Range(0f, 1f);
			if (_ratio > 0.7f) {
				ai.SetAction(AI.Action.WALK);
			} else {
				ai.SetAction(AI.Action.STAY);
			}
		}
	}
	
	/// <summary>
	/// Bot fight logic. When the AI asks for a new decision it scans for hazards, bosses and
	/// weapons and then chooses an action; while an action runs it turns that action into stick
	/// values.
	/// </summary>
	private void ManageAI () {
		Vector2 _pos = ground_box.transform.position;
		Vector2 _t_g_pos = target_ground.transform.position;
		if (target_script != null && !target_script.little_char) {
			// The aim point is punch_range in front of the target's facing, not its centre.
			_t_g_pos.x += target_script.dir_x * punch_range;
		}
		int _dir = (int) Mathf.Sign(_t_g_pos.x - _pos.x);
		Vector2 _tg_pos = target_ground.transform.position;
		horizontal = vertical = 0;
		target_distance = Vector2.Distance(transform.position, _tg_pos);
		// The AI timers advance with the distance to the target's ground box.
		ai.Update(GameManager.delta, target_distance);
		if (ai.IsChecking()) { // Action terminée, on recalcule une décision
			float _ratio = UnityEngine.Random.Range(0f, 1f);
			// With eight or more targets and a full slot, there is a 10% chance per decision to
			// inject berserk, unless berserk is already playing.
			if (can_berserk && !injected && syringue.can_berserk && targets.Count >= 8
				&& !berserk && syringue.drug_quantity >= syringue.slot_quantity
				&& _ratio > 0.9f && !GameManager.berserk_playing) {
				injection_type = "berserk";
				if (LaunchInject()) {
					injected = true;
				}
			}
			if (GameManager.current_scene == "Level 4-4") {
				if (CheckTrain()) {
					return;
                }
			}
			// Rightward scan (up to 20 units, 5 hits) for strikers, Boss6 and attacking bosses;
			// any handler returning true ends the decision.
			int _num = Physics2D.LinecastNonAlloc(_pos, new Vector2(_pos.x + 20, _pos.y), ai_hit, 1 << LayerMask.NameToLayer("Interactible") | 1 << LayerMask.NameToLayer("Obstacle") | 1 << LayerMask.NameToLayer("Destructible") | 1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Trigger"));
			for (int i = 0; i < _num; i++) {
				RaycastHit2D _ground_raycast = ai_hit[i];
				if (GameManager.current_scene == "Level 4-3" || GameManager.current_scene == "Survival 4") {
					StrikerDecor _sd = _ground_raycast.collider.GetComponent<StrikerDecor>();
					if (CheckStriker(_sd)) {
						return;
                    }
				} else if (GameManager.current_scene == "Level 6-3") {
					Boss6 _boss6 = _ground_raycast.collider.GetComponent<Boss6>();
					if (CheckBoss6(_boss6)) {
						return;
					}
				}
				if (_ground_raycast.collider.transform.parent != null) {
					Enemy _target_enemy = _ground_raycast.collider.transform.parent.GetComponentInChildren<Enemy>();
					if (CheckBoss(_target_enemy)) {
						return;
					}
				}
			}
			// Leftward scan for machines and attacking bosses.
			int _action = Physics2D.LinecastNonAlloc(_pos, new Vector2(_pos.x - 20, _pos.y), ai_hit, 1 << LayerMask.NameToLayer("Interactible") | 1 << LayerMask.NameToLayer("Obstacle") | 1 << LayerMask.NameToLayer("GroundHitbox"));
			for (int i = 0; i < _action; i++) {
				RaycastHit2D _ground_raycast = ai_hit[i];
				if (GameManager.current_scene == "Level 3-4") {
					Machine _machine = _ground_raycast.collider.GetComponent<Machine>();
					if (CheckMachine(_machine, _ground_raycast.point)) {
						return;
					}
				}
				if (_ground_raycast.collider.transform.parent != null) {
					Enemy _target_enemy = _ground_raycast.collider.transform.parent.GetComponentInChildren<Enemy>();
					if (CheckBoss(_target_enemy)) {
						return;
					}
				}
			}
			// Si on trouve une arme
			int _range_hit = Physics2D.LinecastNonAlloc(_pos, new Vector2(_pos.x + dir_x * punch_range, _pos.y), weapon_hit, 1 << LayerMask.NameToLayer("Collectible") | 1 << LayerMask.NameToLayer("Destructible"));
			if (_range_hit > 0) {
				RaycastHit2D _weapon_hit = weapon_hit[0];
				if (_weapon_hit.collider.tag == "Weapon") {
					Weapon _target_weapon = _weapon_hit.collider.transform.parent.GetComponentInChildren<Weapon>();
					// C'est une arme lancée dans notre direction
					if (_target_weapon != null && _target_weapon.ejected && _target_weapon.dir_x == -dir_x) {
						// A weapon thrown toward the bot is caught when unarmed with a 10% chance,
						// otherwise dodged with a dash.
						if (weapon == null && _ratio > 0.9f) {
							LockControls();
							LaunchGrab();
						} else {
							Dash();
						}
						return;
					}
				} else if (_weapon_hit.collider.tag == "Destructible") {
					Destructible _destructible = _weapon_hit.collider.GetComponent<Destructible>();
					if (_destructible != null && _destructible.GetLife() > 0 && !_destructible.damaged_by_weapon_only) {
						LaunchKick(dir_x, 1);
						return;
					}
				}
			}
			// Maintenant qu'on a déterminé si le dash est possible, on lance la logique
			DetectTarget(); // Un raycast qui sonde l'environnement du IA pour décider d'une action à terme
			AI.Action _new_enemy_action = AI.Action.NULL;
			// A target already under attack by someone else close by makes the bot back off.
			if (target_script != null && target_script.punched && target_script.attackers.Count > 0
				&& target_script.attackers[0] != this && target_distance < 3f) {
				_new_enemy_action = AI.Action.FLEE;
			} else if (ai.GetState() == AI.BehaviorState.PASSIVE) {
				_new_enemy_action = AI.Action.WALK;
			} else if (target_distance < check_range) {
				ai.CancelStateForced();
				// An IsBoss3 target ahead and to the right is bypassed.
				if ((target_script.IsBoss3() && _pos.x <= _tg_pos.x)) {
					_new_enemy_action = AI.Action.BYPASS;
				} else if (target_front_punch) {
					// Against a knocked-down target the bot walks, or stays and queues a ground
					// punch when it can hit grounded targets.
					if (punch == 0 && punch_lock_cooldown == 0 && target_script.punched && !target_script.catched) {
						_new_enemy_action = AI.Action.WALK;
						if (can_punchground && target_script.grounded && target_script.hited) {
							if (punch_ground_cooldown == 0) {
								punch_ground_cooldown = combo_ground_cooldown;
							}
							_new_enemy_action = AI.Action.STAY;
						}
					} else if (target_script.IsAttacking() && !target_script.grab && dir_x != target_script.dir_x
						&& _ratio > dash_random) {
						// Dodges an attacker facing it: vertically against an armed target, right
						// against IsBoss3, otherwise backward.
						if (target_script.weapon != null) { // Entrée en collision avec une arme
							Dash(new Vector2(0, dash_speed.y * (_ratio > 0.5f ? 1 : -1)));
						} else if (target_script.IsBoss3()) {
							Dash(new Vector2(dash_speed.x, 0));
						} else {
							Dash(new Vector2(dash_speed.x * - dir_x, 0));
						}
					} else if (target_script.little_char && punch_ground_cooldown == 0 && punch == 0) {
						ActivatePunchGround();
						_new_enemy_action = AI.Action.STAY;
                    } else if (nb_combos >= 0) { // On ignore les boss
						// A negative nb_combos skips this branch; otherwise the bot stays and
						// punches when the punch timer is idle.
						_new_enemy_action = AI.Action.STAY;
						if (punch_cooldown == 0) {
							if (target_script.IsBoss3() && dir_x == -1) {
								LaunchFocus();
                            } else {
								ActivatePunch();
							}
                        }
                    }
				} else if (target_front) {
					if (target_script.IsBoss3() && dir_x == -1) {
						LaunchFocus();
					} else if (target_script.punched) {
						_new_enemy_action = AI.Action.WALK;
					} else if (target_script.IsAttacking() && !target_script.grab && dir_x != target_script.dir_x) {
						// Esquive
						if (controls_activated && dash == 0 && _ratio > dash_random) {
							Dash();
						} else {
							_new_enemy_action = AI.Action.BYPASS;
						}
					} else if (multiple_targets_front) {
						// Several enemies ahead: 30% dash-slash with punch, 30% with kick, then an
						// air attack within air_punch_range or a backward dash.
						if (_ratio > 0.7f) {
							Dash();
							StartCoroutine(LaunchSlash(1));
						} else if (_ratio > 0.4f) {
							Dash();
							StartCoroutine(LaunchSlash(2));
						} else if (target_distance <= air_punch_range) {
							punch = combo = 0;
							LaunchJump();
							punch_cooldown = 0.15f; // Sinon il arrête de sauter et lance directement le coup
						} else {
							Dash(new Vector2(dash_speed.x * - dir_x, 0));
						}
					}
				} else if (weapon != null && weapon.IsGun() && target_front_far && target_script.CanTakeDamage(this)) {
					// On détecte une autre cible à tirer plus loin
					if (punch_cooldown == 0) {
						// With a gun and a more distant target, shooting is scheduled after
						// combo_cooldowns.z.
						punch_cooldown = combo_cooldowns.z;
					}
				} else if (target_script.IsAttacking() && dir_x != target_script.dir_x) {
					_new_enemy_action = AI.Action.BYPASS;
				} else {
					_new_enemy_action = AI.Action.SEEK;
				}
			} else if (target_front_far) {
				// Out of range, the bot seeks unless charging, dashing, armed with a gun or facing
				// a downed grounded target.
				if (!target_front_punch && target_distance > check_range && charge == 0 && dash == 0 && (!target_script.punched || !target_script.grounded) && (weapon == null || !weapon.IsGun())) {
					_new_enemy_action = AI.Action.SEEK;
				}
				if (weapon != null && weapon.IsGun() && target_script.CanTakeDamage(this)
					&& punch_cooldown == 0) {
					// On détecte une autre cible à tirer plus loin
					punch_cooldown = combo_cooldowns.z;
				}
			}
			// The zombie state keeps its own action.
			if (ai.GetState() != AI.BehaviorState.ZOMBIE && _new_enemy_action != AI.Action.NULL){
				ai.SetAction(_new_enemy_action);
			}
		} else if (ai.IsActionChanging()) {
			// While an action runs it may be overridden: berserk forces hard seek, and facing
			// targets of the named kinds cause a bypass.
			DetectTarget();
			// On MAJ l'action, sauf si berserk ou cible chelou (vomi, blesssé, en l'air)
			float _ratio = UnityEngine.Random.Range(0, 1f);
			// A vertical jitter in -1 to 1.
			float _ratio_y = UnityEngine.Random.Range(-1f, 1f);
			AI.Action _enemy_action = ai.GetAction();
			if (berserk) {
				_enemy_action = AI.Action.HARD_SEEK;
			} else if (target_script != null && target_script.IsCRS() && target_script.dir_x != dir_x) {
				_enemy_action = AI.Action.BYPASS;
			} else if (target_script != null && target_script.IsBoss7() && target_script.dir_x != dir_x) {
				_enemy_action = AI.Action.BYPASS;
			} else if (target_script != null && (target_script.punch == -1 || target_script.grab || target_script.special > 0 || can_punchground && target_script.punched && target_script.hited && target_script.attackers.Count == 0)) {
				// Sample, se fait attraper, se fait frapper au sol
				if (ai.GetState() == AI.BehaviorState.DEFENSIVE || ai.GetState() == AI.BehaviorState.NORMAL) {
					// A target that is busy, grabbed or downed with no attacker is pressed, harder
					// unless the AI is defensive or normal.
					_enemy_action = AI.Action.SEEK;
                } else {
					_enemy_action = AI.Action.HARD_SEEK;
				}
			} else if (target_script != null && _ratio > 0.8f) {
				if (target_script.IsAttacking() && _ratio > 0.3f) {
					_enemy_action = AI.Action.BYPASS;
                } else {
					_enemy_action = AI.Action.WALK;
                }
			}
			// Nothing moves while the character cannot move.
			if (!CanMove()) {
				return;
			}
			switch (_enemy_action) {
				case AI.Action.FLEE:
					horizontal = -_dir;
					// Flee: always away horizontally; the vertical escape is partial above 0.8,
					// full from 0.3 to 0.8 and absent below 0.3.
					if (_ratio > 0.3f) {
						if (_ratio > 0.8f) {
							vertical = Mathf.Abs(_ratio_y) * - Mathf.Sign(_t_g_pos.y - _pos.y);
                        } else if(_ratio > 0.2f) {
							vertical = -(int) Mathf.Sign(_t_g_pos.y - _pos.y);
                        } else {
                            vertical = 0;
                        }
					} else {
						vertical = 0;
					}
					break;
				case AI.Action.STAY:
					break;
				case AI.Action.WALK:
					// Walk goes toward the aim point half the time, or 97% of the time when
					// passive.
					if (_ratio > (ai.GetState() == AI.BehaviorState.PASSIVE ? 0.03f : 0.5f)) {
						// On se rapproche jamais du personnage, juste de la position
						horizontal = _dir;
					} else {
						horizontal = -_dir;
					}
					if (move.y != 0 && ai.GetState() == AI.BehaviorState.PASSIVE && _ratio > 0.1f) { // Evitement des piques, par exemple
						// A passive bot keeps its vertical movement, scaled by speed.y.
						vertical = move.y / speed.y;
					} else if (_ratio > 0.3f && dir_x == target_script.dir_x) {
						if (vertical > 0.8f) {
							vertical = _ratio_y;
						} else {
							vertical = (int) Mathf.Sign(_t_g_pos.y - _pos.y);
						}
					} else if (_ratio > 0.8f) {
						vertical = 0;
					} else {
						vertical = _ratio_y * 0.5f;
					}
					break;
				case AI.Action.SEEK:
					// Seek moves toward the aim point, and within punch_range it drifts by a
					// random 0.2 to 0.5.
					if (_pos.x > _t_g_pos.x && _dir == -1) {
						horizontal = -1;
					} else if (_pos.x < _t_g_pos.x && _dir == 1) {
						horizontal = 1;
					} else if (Mathf.Abs(_pos.x - _t_g_pos.x) < punch_range) {
						horizontal = UnityEngine.Random.Range(0.2f, 0.5f);
					} else {
						horizontal = _dir;
					}
					if (target_front) { // Pas assez proche pour taper au sol
						vertical = 0;
					} else if (dir_x == target_script.dir_x) {
						if (Mathf.Abs(_pos.x - _tg_pos.x) < punch_range) {
							// Behind a target facing away within punch_range, the bot backs off by
							// the missing distance: 0.3 away with punch_range 1 gives -dir_x ×
							// 0.7.
							horizontal = -dir_x * (punch_range - Mathf.Abs(_pos.x - _tg_pos.x));
						} else if (target_distance < punch_range * 2) {
							horizontal *= 0.5f;
                        }
						vertical = Mathf.Sign(_t_g_pos.y - _pos.y);
						if (_ratio > 0.7f) { // On continue la course
							vertical = 0;
						}
					} else {
						vertical = Mathf.Sign(_t_g_pos.y - _pos.y);
						if (target_distance < 1) {
							vertical *= 0.5f; // Ralenti avant le coup au sol
						}
						if (_ratio > 0.8f && !target_front) {
							vertical = 0;
						}
					}
					break;
				case AI.Action.HARD_SEEK:
					// Hard seek heads straight in; against bosses (nb_combos -1) the sign is
					// recomputed and reversed beyond check_range.
					horizontal = _dir;
					if (nb_combos == -1) { // Contre un boss
						horizontal = Mathf.Sign(_pos.x - _t_g_pos.x - _dir);
						if (target_distance > check_range) {
							horizontal *= -1;
                        }
					}
					if (!target_front_punch) {
						// On sécurise l'action
						if (Mathf.Abs(_t_g_pos.y - _pos.y) > 0.1f) {
							// Vertical follows the offset clamped to -1..1: 0.5 stays 0.5 and 2
							// becomes 1.
							vertical = _t_g_pos.y - _pos.y;
							if (vertical > 1) {
								vertical = 1;
							} else if (vertical < -1) {
								vertical = -1;
							}
						} else {
							vertical = 0;
						}
					} else if (nb_combos >= 0) { // On ignore les boss
						horizontal = 0;
					}
					break;
				case AI.Action.BYPASS:
					horizontal = _dir;
					if (dir_x == target_script.dir_x) {
						// Bypass aims 2 × punch_range further along the target's facing when both
						// face the same way.
						_t_g_pos.x -= target_script.dir_x * punch_range * 2; // Le point de l'enemy est plus loin devant soit (pour s'écarter d'autant)
						if (target_front) { // Pas assez proche pour taper au sol
							vertical = 0;
						} else {
							if (Mathf.Abs(_pos.x - _tg_pos.x) < punch_range) {
								horizontal = -dir_x * (punch_range - Mathf.Abs(_pos.x - _tg_pos.x));
							} else if (target_distance < punch_range * 2) {
								horizontal *= 0.5f;
							}
							vertical = Mathf.Sign(_t_g_pos.y - _pos.y);
							if (target_near) { // L'autre ennemi est trop proche derrière
								if (_ratio < 0.3f) {
									vertical *= 0.5f; // On accélère le contournement
								} else {
									vertical = 0;
								}
							}
						}
					} else if (_ratio < 0.3f && !target_front){
						// On le laisse finir son coup de poing sur le joueur
						vertical = 0;
					} else {
						// Otherwise the bot moves vertically away from the target's line.
						vertical = -Mathf.Sign(_t_g_pos.y - _pos.y);
					}
					break;
			}
			// Flee and walk move directly; other actions move only when no destructible had to be
			// walked around.
			if ((_enemy_action == AI.Action.FLEE || _enemy_action == AI.Action.WALK || !CheckDestructibles())) {
				destructible_near = null;
				Move(horizontal, vertical);
			}
		}
	}

	public void ResetTarget() {
		target_script = null;
    }
	
	/// <summary>
	/// Moves the bot near its followed player, or to a downed teammate it should revive, and
	/// samples when within 0.2.
	/// </summary>
	private void FollowPlayer () {
		// On appelle le joueur s'il y en a un qui n'a plus de vie
		if (player_target_script == null || !controls_activated || GameManager.IsPlayerWaiting()) {
			return;
		}
		bool _player_found = false;
		foreach (GameObject _player in players) {
			Player _player_script = _player.GetComponentInChildren<Player>();
			// A grounded, settled downed teammate is preferred when the current follow target is
			// not already being revived.
			if (_player_script.IsDead() && _player_script.grounded && _player_script.freeze_cooldown == 0 && _player_script.slide_speed == 0
				&& !player_target_script.sampled && player_target_script.sample_player_script == null) {
				player_target_script = _player_script;
				_player_found = true;
				break;
			}
		}
		Vector2 _pos = ground_box.transform.position;
		Vector2 _player_pos = player_target_script.ground_box.transform.position;
		float _dist = Vector2.Distance(_pos, _player_pos);
		Vector2 _seek = new Vector2(_player_pos.x - _pos.x, _player_pos.y - _pos.y);
		// A revive target is approached closely. Otherwise the bot moves only beyond 6 (standing)
		// or 3 (moving), with dead zones of 3 in x and 0.8 in y.
		if (_player_found) {
			Move(Mathf.Abs(_pos.x - _player_pos.x) > 0.08f ? (Mathf.Abs(_seek.x) < 1 ? _seek.x : Mathf.Sign(_seek.x)) : 0,
					Mathf.Abs(_pos.y - _player_pos.y) > 0.04f ? (Mathf.Abs(_seek.y) < 1 ? _seek.y : Mathf.Sign(_seek.y)) : 0);
		} else if (_dist > (move == Vector2.zero ? 6 : 3)) {
			Move(Mathf.Abs(_pos.x - _player_pos.x) > 3 ? (Mathf.Abs(_seek.x) < 1 ? _seek.x : Mathf.Sign(_seek.x)) : 0,
					Mathf.Abs(_pos.y - _player_pos.y) > 0.8f ? (Mathf.Abs(_seek.y) < 1 ? _seek.y : Mathf.Sign(_seek.y)) : 0);
		} else {
			Move(0, 0);
		}
		if (_player_found) {
			if (_dist < 0.2f && !sample && !pick && special == 0 && sample_player_script == null && sample_enemy_script == null) {
				LaunchSample();
			}
        }
	}
	
	/// <summary>
	/// Attacks the current target if a ground hitbox with its tag lies within weapon-extended punch
	/// range, and sets the delay before the next attack.
	/// </summary>
	public void ActivatePunch () {
		if (!controls_activated || target_script == null    
			|| (!target_script.CanTakeDamage(this, false, false, null, target_script.little_char))
			|| target_script.GetLife() == 0) {
			return;
		}
		Vector2 _pos = ground_box.transform.position;
		// Reach is punch_range plus the weapon range, or the shoot range for guns.
		float _weapon_n_gun = weapon != null ? (weapon.IsGun() ? weapon.shoot_range : weapon.range) : 0;
		range = dir_x * (punch_range + _weapon_n_gun);
		RaycastHit2D[] _hits = Physics2D.LinecastAll(_pos, new Vector2(_pos.x + range, _pos.y), 1 << LayerMask.NameToLayer("GroundHitbox"));
		foreach (RaycastHit2D _hit in _hits) {
			if (_hit.collider == null || _hit.collider.gameObject.tag != target_ground.tag) {
				continue;
			}
			ai.SetAction(AI.Action.STAY);
			if (combo > nb_combos) {
				combo = 0;
			}
			if (target_script != null && target_script.little_char) {
				ActivatePunchGround();
				return;
			}
			if (target_script != null && ground_punch_char == target_script) {
				ActivatePunchGround();
				return;
			}
			// The final combo step is a kick when unarmed.
			if (combo == nb_combos && weapon == null) {
				LaunchKick(dir_x, 1);
				punch_cooldown = kick1_cooldown * 0.5f + combo_cooldowns.z;
				if (berserk) {
					punch_cooldown /= berserk_speed_coeff;
                } else if (HasPermaBoost()) { // On bride les BOTs
					punch_cooldown /= Global.low_berserk_damage_coeff;
				}
            } else {
				LaunchPunch(dir_x);
				// Delay is half the first combo cooldown plus combo_cooldowns.z; with 0.4 and 0.2
				// that is 0.4, or 0.4 / 1.9 ≈ 0.21 with a berserk coefficient of 2.
				punch_cooldown = combo_cooldowns.x * 0.5f + combo_cooldowns.z; // Temps avant le déclenchement du coup suivant
				if (berserk) {
					punch_cooldown /= berserk_speed_coeff - 0.1f;
				} else if (HasPermaBoost()) { // On bride les BOTs
					punch_cooldown /= Global.low_berserk_speed_coeff - 0.1f;
				}
			}
			break;
		}
    }
	
	public void ActivatePunchGround () {
		FindTargets(false);
		// A ground punch is cancelled if the target is gone, standing, attacked by someone else,
		// farther than 3, or if several enemies crowd in outside berserk.
		if (target_script == null || target_script.ground_box == null || !target_script.grounded
			|| (!target_script.little_char && !target_script.hited)
			|| (target_script.attackers.Count > 0 && target_script.attackers[0] != this)
			|| Vector2.Distance(target_script.ground_box.transform.position, ground_box.transform.position) > 3
			|| targets.Count > 1 && !berserk && enemies_detected.x + enemies_detected.y > 2) {
			StartCoroutine(StopPunchGround(0));
		} else {
			// Targets near the screen edges are not ground-punched, and an ongoing one stops.
			Vector3 _ratio = Camera.main.WorldToViewportPoint(target_script.ground_box.transform.position);
			if (_ratio.x <= 0.05f || _ratio.x >= 0.95f) {
				if (ground_punch_char != null) {
					StartCoroutine(StopPunchGround(0));
				}
            } else {
				LaunchPunchGround(target_script, true, true);
			}
        }	
	}
	
	/// <summary>
	/// Dashing needs ground, no ejection, fatality or throw, and ends any sample first.
	/// </summary>
	public override void Dash (Vector2 new_dash_speed) {
		if (!can_dash || !grounded || ejected || char_fatality != null || fatality_on || throwing != 0) {
			return;
		}
		if (sample) {
			EndSample(true);
        }
		base.Dash(new_dash_speed);
	}

	/// <summary>
	/// A bot keeps ground-punching a living target after each cooldown.
	/// </summary>
	protected override void EndPunchCooldown () {
		base.EndPunchCooldown();
		// Le Bot ne s'arrête plus de punch ground en permanence
		if (is_bot && ground_punch_char != null && ground_punch_char.GetLife() > 0) {
			LaunchPunchGround(ground_punch_char, true, true);
        }
	}

	/// <summary>
	/// Continues a bot grab: invalid holds are released. With several targets the held character is
	/// thrown away from the nearest other enemy, or the bot crouches. Otherwise it punches,
	/// finishing with a focus once the grabbed character is low enough.
	/// </summary>
	public void ActivatePunchGrab () {
		FindTargets(false);
		if (grab_char_script == null || !grab_char_script.catched || grab_char_script.IsPlayer() || grab_char_script.ground_box.tag == Global.Tags.ally) {
			ResetGrab(true);
			EndGrab();
			EndFocus(); // On ne se laisse pas charger
			punch_grab_cooldown = 0;
		} else if (targets.Count > 1 && punch == 0 && !focus) {
			// S'il y a plusieurs cibles, les Bot s'accroupissent pour taper au lieu de lancer
			punch_grab_cooldown = 0; // Pas de cooldown acroupi
			Vector2 _pos = ground_box.transform.position;
			// An enemy within 8 ahead (or behind) decides the throw direction.
			int _num = Physics2D.LinecastNonAlloc(_pos, new Vector2(_pos.x + dir_x * 8, _pos.y), ai_hit, 1 << LayerMask.NameToLayer("GroundHitbox"));
			if (_num > 0) {
				Enemy _enemy = ai_hit[0].collider.transform.parent.GetComponentInChildren<Enemy>();
				if (_enemy != null) {
					last_control = new Vector2(dir_x, 0); // On ignore le coup acroupi
				} else {
					last_control = new Vector2(0, -1);
					if (char_name == Character.Name.SERGEI) {
						punch_ground_cooldown = 0.8f; // On laisse un peu à un autre BOT le temps de "préparer"
                    } else if (char_name == Character.Name.NATASHA) {
						punch_ground_cooldown = 0.4f;
                    }
				}
			} else {
				_num = Physics2D.LinecastNonAlloc(_pos, new Vector2(_pos.x - dir_x * 8, _pos.y), ai_hit, 1 << LayerMask.NameToLayer("GroundHitbox"));
				if (_num > 0) {
					Enemy _enemy = ai_hit[0].collider.transform.parent.GetComponentInChildren<Enemy>();
					if (_enemy != null) {
						last_control = new Vector2(-dir_x, 0); // On ignore le coup acroupi
					} else {
						last_control = new Vector2(0, -1);
						if (char_name == Character.Name.SERGEI) {
							punch_ground_cooldown = 0.8f; // On laisse un peu à un autre BOT le temps de "préparer"
						} else if (char_name == Character.Name.NATASHA) {
							punch_ground_cooldown = 0.4f;
						}
					}
				} else { // Pas de cible au plus proche, reste accroupi
					// With nothing near, the bot crouches, and Sergei and Natasha wait a little
					// before their ground punch.
					last_control = new Vector2(0, -1);
					if (char_name == Character.Name.SERGEI) {
						punch_ground_cooldown = 1;
					} else if (char_name == Character.Name.NATASHA) {
						punch_ground_cooldown = 0.5f;
					}
				}
			}
			StartCoroutine(LaunchThrow());
		} else {
			// Bot
			LaunchPunchGrab();
			// Si on doit de toutes les façons l'achever
			if (grab_char_script.GetLife() <= grab_focus_damage) {
				// Ennemi à la dernière patate (focus charge)
				if (focus_charged) { // On le poignarde
					punch = 2;
				} else {
					// Ennemi encore en vie (focus charge)
					punch = 0;
					focus = true;
					punch_grab_cooldown = grab_punch_cooldown + 0.01f;
				}
            } else {
				punch_grab_cooldown = grab_punch_cooldown + 0.01f;
			}
		}
	}

	/// <summary>
	/// Stops ground punching, waits, then flees and re-targets.
	/// </summary>
	IEnumerator StopPunchGround (float wait) {
		punch_ground_cooldown = 0;
		if (ground_punch_char != null) {
			ground_punch_char.attackers.Clear();
		}
		DoEndPunchGround();
		yield return new WaitForSeconds(wait);
		ai.SetAction(AI.Action.FLEE);
		UpdateTargets();
	}
	
	/// <summary>
	/// A machine closer than 3 on the left makes the bot step right, keeping its vertical
	/// direction.
	/// </summary>
	private bool CheckMachine (Machine m, Vector2 hit_pos) {
		if (m == null || !CanMove()) {
			return false;
        }
		if (ground_box.transform.position.x - hit_pos.x < 3) {
			Move(1, move.normalized.y);
			return true;
        }
		return false;
    }
	
	/// <summary>
	/// A striker within 10 ahead is avoided with a forward dash and a jump.
	/// </summary>
	private bool CheckStriker (StrikerDecor sd) {
		if (sd == null) {
			return false;
        }
		if (IsInputAvailable() && dash == 0 && grounded) {
			if (sd.transform.position.x - ground_box.transform.position.x < 10) {
				Dash(new Vector2(dash_speed.x, 0));
				LaunchJump();
				return true;
			}
		}
		return false;
    }
	
	/// <summary>
	/// In the last 0.2 s before a train, the bot steps off the lit rail within 2.8, and with 0.1 s
	/// left and within 1.4 it dashes off. Returns true to claim the frame.
	/// </summary>
	private bool CheckTrain () {
		Train _train = Train.Instance;
		if (_train == null) {
			return false;
        }
		if (_train.GetVibratingRail() != null) { // Un rail lumineux actif
			Vector2 _pos = ground_box.transform.position;
			float _rail_y = _train.transform.position.y;
			if (_train.GetTimeLeft() <= 0.2f) {
				float _dist = Mathf.Abs(_rail_y - _pos.y);
				float _vy_limit = 2.8f;
				if (_rail_y > _pos.y) { // rail supérieur
					if (_train.IsLastRail()) { // attention
						vertical = _dist > _vy_limit ? 0 : 1;
					} else {
						vertical = _dist > _vy_limit ? -0 : -1;
					}
				} else { // rail inférieur
					if (_train.IsFirstRail()) { // attention
						vertical = _dist > _vy_limit ? 0 : -1;
					} else {
						vertical = _dist > _vy_limit ? 0 : 1;
					}
				}
				if (_train.moving && dash == 0 && _train.GetTimeLeft() <= 0.1f && Mathf.Abs(_rail_y - _pos.y) < 1.4f) {
					if (_rail_y > _pos.y) {
						if (_train.IsLastRail()) {
							Dash(new Vector2(0, dash_speed.y));
						} else {
							Dash(new Vector2(0, -dash_speed.y));
						}
					} else {
						if (_train.IsFirstRail()) {
							Dash(new Vector2(0, -dash_speed.y));
						} else {
							Dash(new Vector2(0, dash_speed.y));
						}
					}
				} else {
					Move(horizontal, vertical);
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Any Boss6 claims the frame; a bot within 10 of an active flamethrower dashes left.
	/// </summary>
	private bool CheckBoss6 (Boss6 b) {
		if (b == null) {
			return false;
		}
		if (b.IsFlamethrowerActive()) {
			if (ground_box.transform.position.x > b.transform.position.x - 10) {
				Dash(new Vector2(-dash_speed.x, 0));
			}
		}
		return true;
    }

	/// <summary>
	/// Boxcasts 8 × 3 ahead for grounded boss legs and walks to punch_range beside the closest one.
	/// </summary>
	private void CheckBossLegs() {
		Vector2 _pos = ground_box.transform.position;
		RaycastHit2D[] _boss_left_hits = Physics2D.BoxCastAll(_pos, new Vector2(8, 3), 0, new Vector2(dir_x, 0), 8, 1 << LayerMask.NameToLayer("Destructible"));
		if (_boss_left_hits.Length == 0) {
			return;
        }
		BossLeg _closest_leg = null;
		float _closest = 999;
		foreach (RaycastHit2D _boss_left_hit in _boss_left_hits) {
			Collider2D _c_h = _boss_left_hit.collider;
			if (_c_h == null) {
				continue;
            }
			BossLeg _leg_destructible = _c_h.GetComponent<BossLeg>();
			float _d_leg = Vector2.Distance(_pos, _leg_destructible.transform.position);
			if (_leg_destructible.grounded && _d_leg < _closest) {
				_closest_leg = _leg_destructible;
				_closest = _d_leg;
            }
        }
		if (_closest_leg != null) {
			Vector2 _pos_leg = _closest_leg.transform.position;
			// The offset follows the sign of the leg's world x.
			_pos_leg.x += _pos_leg.x < 0 ? -punch_range : punch_range;
			Vector2 _new_pos = new Vector2(_pos_leg.x - _pos.x, _pos_leg.y - _pos.y);
			Move(Mathf.Abs(_pos.x - _pos_leg.x) > 0.08f ? (Mathf.Abs(_new_pos.x) < 1 ? _new_pos.x : Mathf.Sign(_new_pos.x)) : 0,
				Mathf.Abs(_pos.y - _pos_leg.y) > 0.04f ? (Mathf.Abs(_new_pos.y) < 1 ? _new_pos.y : Mathf.Sign(_new_pos.y)) : 0);
        }
    }

	/// <summary>
	/// Dodges an attacking boss in a way that depends on its type; returns true once handled.
	/// </summary>
	private bool CheckBoss(Enemy e) {
		if (e == null || e.char_name != Character.Name.BOSS) {
			return false;
		}
		if (e.punch > 0 || e.IsSlashing()) { // Attaque en cours
			if (!e.grab) {
				if (e.ai_type == AI.Type.BOSS1 || e.ai_type == AI.Type.BOSS4) {
					Dash(new Vector2(dash_speed.x * -dir_x, 0));
				} else if (e.ai_type == AI.Type.BOSS2) {
					if (e.special == 0) { // Pas en train d'uncloak
						if (Mathf.Abs(ground_box.transform.position.x - e.ground_box.transform.position.x) > 5 || weapon == null) {
							if (UnityEngine.Random.Range(0f, 1f) > 0.5f) {
								Dash(new Vector2(0, -dash_speed.y));
							} else {
								Dash(new Vector2(0, dash_speed.y));
							}
						} else if (e.ground_box.transform.position.x > ground_box.transform.position.x) {
							Dash(new Vector2(-dash_speed.x, 0));
						} else {
							Dash(new Vector2(dash_speed.x, 0));
						}
					} else {
						return false;
					}
				} else if (e.ai_type == AI.Type.BOSS7 || e.ai_type == AI.Type.BOSS_FINAL) {
					if (UnityEngine.Random.Range(0f, 1f) > 0.5f) {
						Dash(new Vector2(0, -dash_speed.y));
					} else {
						Dash(new Vector2(0, dash_speed.y));
					}
                } else if (e.ai_type == AI.Type.BOSS3 && !focus) { // Tornade de balles
					Dash(new Vector2(dash_speed.x, 0));
				} else if (e.ai_type == AI.Type.BOSS5 && !e.anim_info.IsName("LaunchPunch") && !e.anim_info.IsName("LaunchStun")) {
					Dash(new Vector2(dash_speed.x * dir_x, 0));
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Steers around a destructible in the movement path: the bot heads for the enclosing-box
	/// corner closest to the target and returns true when it applied that move.
	/// </summary>
	public bool CheckDestructibles() {
		bool _destructible_detected = false;
		Vector2 _pos = ground_box.transform.position;
		Vector2 _tg_pos = target_ground.transform.position;
		if (move != Vector2.zero) {
			Vector3 _dir = move.normalized;
			// A thin cast of 2 units is tried first, then a box cast the size of the ground box.
			int _num = Physics2D.LinecastNonAlloc(_pos, new Vector2(_pos.x + _dir.x * 2f, _pos.y + _dir.y * 2f), move_hit, 1 << LayerMask.NameToLayer("Destructible"));
			if (_num == 0) {
				_num = Physics2D.BoxCastNonAlloc(_pos, Global.ground_box_collider_size, 0, _dir, move_hit, 2f, 1 << LayerMask.NameToLayer("Destructible"));
			}
			if (_num == 0) {
				return false;
            }
			if (destructible_near != null) {
				horizontal = _dir.x;
				vertical = _dir.y;
				_destructible_detected = true;
			} else {
				RaycastHit2D _destructible_hit = move_hit[0];
				Destructible _new_destruct = _destructible_hit.collider.GetComponent<Destructible>();
				if (_new_destruct != null) {
					destructible_near = _new_destruct;
					Vector2 _point = _destructible_hit.point;
					// Contact means the hit point is within two box widths.
					bool _collide = Vector2.Distance(_pos, _point) < Global.ground_box_collider_size.x * 2;
					if (_new_destruct.GetComponent<BoxCollider2D>() != null) {
						BoxCollider2D _boxcoll = _new_destruct.GetComponent<BoxCollider2D>();
						Vector2 _new_destruct_tpos = _new_destruct.transform.position;
						Vector2 _new_pos = new Vector2(_new_destruct_tpos.x + _boxcoll.offset.x, _new_destruct_tpos.y + _boxcoll.offset.y);
						Vector2 _new_destruct_size = _boxcoll.size;
						// The corners are the obstacle's box grown by half the player's box on
						// each side.
						bool _collide_x = Mathf.Abs(_new_pos.x - _pos.x) >= _new_destruct_size.x * 0.5f + Global.ground_box_collider_size.x * 0.5f;
						bool _collide_y = Mathf.Abs(_new_pos.y - _pos.y) >= _new_destruct_size.y * 0.5f + Global.ground_box_collider_size.y * 0.5f;
						// Collision with the corner, bypass the object
						List<KeyValuePair<string, float>> _shortests = new List<KeyValuePair<string, float>>();
						Vector2 _up_left_corner = new Vector2(_new_pos.x - _new_destruct_size.x * 0.5f - Global.ground_box_collider_size.x * 0.5f, _new_pos.y + _new_destruct_size.y * 0.5f + Global.ground_box_collider_size.y * 0.5f);
						Vector2 _up_right_corner = new Vector2(_new_pos.x + _new_destruct_size.x * 0.5f + Global.ground_box_collider_size.x * 0.5f, _new_pos.y + _new_destruct_size.y * 0.5f + Global.ground_box_collider_size.y * 0.5f);
						Vector2 _down_right_corner = new Vector2(_new_pos.x + _new_destruct_size.x * 0.5f + Global.ground_box_collider_size.x * 0.5f, _new_pos.y - _new_destruct_size.y * 0.5f - Global.ground_box_collider_size.y * 0.5f);
						Vector2 _down_left_corner = new Vector2(_new_pos.x - _new_destruct_size.x * 0.5f - Global.ground_box_collider_size.x * 0.5f, _new_pos.y - _new_destruct_size.y * 0.5f - Global.ground_box_collider_size.y * 0.5f);
						_shortests.Add (new KeyValuePair<string, float>("ul", Vector2.Distance(_tg_pos, _up_left_corner)));
						_shortests.Add (new KeyValuePair<string, float>("ur", Vector2.Distance(_tg_pos, _up_right_corner)));
						_shortests.Add (new KeyValuePair<string, float>("dr", Vector2.Distance(_tg_pos, _down_right_corner)));
						_shortests.Add (new KeyValuePair<string, float>("dl", Vector2.Distance(_tg_pos, _down_left_corner)));
						// Sorted ascending, so entry 0 is the corner nearest the target.
						_shortests.Sort (delegate(KeyValuePair<string, float> firstPair, KeyValuePair<string, float> nextPair) {
							return firstPair.Value.CompareTo (nextPair.Value);
						});
						Vector2 _new_temp_corner = Vector2.zero;
						switch (_shortests[0].Key) {
							case "ul":
								_new_temp_corner = _up_left_corner;
								break;
							case "ur":
								_new_temp_corner = _up_right_corner;
								break;
							case "dr":
								_new_temp_corner = _down_right_corner;
								break;
							case "dl":
								_new_temp_corner = _down_left_corner;
								break;
						}
						Vector2 _seek = new Vector2(_new_temp_corner.x - _pos.x, _new_temp_corner.y - _pos.y).normalized;
						// When in contact, the cross axis is weighted fivefold so the bot slides
						// along the obstacle.
						if (_collide) { // On accentue la collision avec le corner le plus proche
							_seek = new Vector2(_seek.x * (_collide_y ? 5 : 1), _seek.y * (_collide_x ? 5 : 1)).normalized;
                        }
						horizontal = _seek.x;
						vertical = _seek.y;
						_destructible_detected = true;
					}
				}
			}
		}
		if (_destructible_detected) {
			Move(horizontal, vertical);
			return true;
        }
		return false;
	}

	/// <summary>
	/// Gives the slot back to human control, skipping the next input frame.
	/// </summary>
	public void SwitchToPlayer () {
		is_bot = false;
		lock_next_input = true;
	}

	public void AddKill() {
		player_score.AddKill();
	}

	/// <summary>
	/// Plays the character's death cry and the DeadFinal animation.
	/// </summary>
	public void FinalDeath() {
		switch (char_name) {
			case Character.Name.SERGEI:
				PlaySound(Soundbank.death_sergei_sound, Soundbank.Category.CHARACTER, char_name, true);
				break;
			case Character.Name.IVAN:
				PlaySound(Soundbank.death_ivan_sound, Soundbank.Category.CHARACTER, char_name, true);
				break;
			case Character.Name.NATASHA:
				PlaySound(Soundbank.death_natasha_sound, Soundbank.Category.CHARACTER, char_name, true);
				break;
			case Character.Name.BORIS:
				PlaySound(Soundbank.death_boris_sound, Soundbank.Category.CHARACTER, char_name, true);
				break;
		}
		anim.Play("DeadFinal", -1, 0);
	}

	public void FinalDeathLight() {
		special = -2;
	}

	public void EndFinalDeath() {
		GameManager.camera_zoom.EndFinalDeath();
		ActivateColliders(false);
	}

	/// <summary>
	/// Frees a held weapon and destroys its object along with the player.
	/// </summary>
	private void OnDestroy() {
		if (weapon != null) {
			weapon.SetOwner(null, true);
			if (weapon.transform.parent != null) {
				Destroy(weapon.transform.parent.gameObject);
			}
		}
	}
	#endregion
}
