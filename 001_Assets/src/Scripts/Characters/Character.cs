// Character class manages animations and properties of all the characters.
// Every controllable character and every enemy refers to this script.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class Character : MonoBehaviour, HasAudioManager {

	////// Variables

	// identity
	[HideInInspector]
	public string type = string.Empty;		// "Player" or "Ennemy"
	protected string type_bis = string.Empty;	// "Player" or "Ennemy"
	[HideInInspector]
	public List< Character > seeker = new List< Character >();	// List of characters highlited by this one
	protected int damage_layer;				// Layer on wich the damages are chacked : 11 for player and 12 for enemy.
	protected bool damage_layer_locked = false;
	[HideInInspector]
	public int dir_x = 1;					// key left or right (flip)
	[HideInInspector]
	public SpriteRenderer sprite_renderer;	// Sprite renderer of the object
	protected Material default_mat;
	private float material_change_time = 0f;
	private bool temp_material_smooth = false;
	public Name char_name;					// Name of the character

	// controls
	protected Vector2 last_control = Vector2.zero;		// vecteur de la dernière action de controle
	[HideInInspector]
	public int special = 0;					// special action in progress on any character ; -1 : controls taken from player ; 1 : playing anim ; 2 : moving ; 3 : end anim
	protected Vector2 old_input = Vector2.zero;

	// defense
	public int life = 10;					// Maximum life at start
	[HideInInspector]
	public float current_life = 10;			// Current life
	[HideInInspector]
	public bool dead = false;				// Dead
	protected bool light_berserk = false;
	[HideInInspector]
	public bool berserk = false;			// Berserk mode
	protected float berserk_time = 0;		// Berserk mode length time
	protected bool fatality_on = false;		// Fatality mode
	public bool little_char = false;		// light shadow on this char for footprint
	protected float initial_gravity = 0;	// Gravity value at start
	[HideInInspector]
	public bool invulnerability = false;	// invulnerable : true after first hit until hit recovery time
	[HideInInspector]
	public bool invincible = false;		// Invincible (for boss when appearing) until hit recovery time
	public float armor = 0;					// remaining time of use of armor
	public GameObject armor_object;
	public bool has_helmet_armor = false;
	[HideInInspector]
	public float drug_quantity = 0;			// quantity of drug (red team), applied to damages
	private float temp_throw_damage = 0;
	
	// Moving
	public bool can_fall = true;			// can fall
	/// <summary>
	/// Poison timing is packed in one vector: x is the remaining duration, y the damage per tick, z
	/// the countdown to the next tick in seconds.
	/// </summary>
	protected Vector3 current_poison = Vector3.zero;		// actual poision time
	/// <summary>
	/// Same layout as current_poison: x is the remaining duration, y the damage per tick, z the
	/// countdown to the next tick.
	/// </summary>
	protected Vector3 current_fire = Vector3.zero;				// actual fire time
	public Vector2 speed = new Vector2(4.5f, 3.5f);		// Walking max speed x and y
	public float air_speed_factor = 0.57f;		// quantity of air speed decrease
	protected Vector2 last_speed = Vector2.zero;			// last moving speed
	protected Vector2 last_dash = Vector2.zero;				// last dash value
	[HideInInspector]
	public Vector2 move = Vector2.zero;					// moving values (1,0) for right, etc
	protected float horizontal = 0;					// 0.1 for left, 0.9 for right
	protected float vertical = 0;						// 0.1 for top, 0.9 for bottom
	protected Soundbank.Category audio_ground_category = Soundbank.Category.GROUND_DIRTY_STONE;	// Audio type on the ground material
	private float speed_x_saved = 0;
	[HideInInspector]
	public float slide_speed = 0;			// speed value with which character is sliding
	[HideInInspector]
	public int collision_dir = 0;
	protected int charge = 0;					// current dash charge
	protected Vector2 run_dir = Vector2.zero;				// x = 0 => left, 1 = > right
	public Vector2 speed_run_factor = new Vector2(2, 1.5f); // run multiplier
	[HideInInspector]
	public bool blocking = false;
	public Vector2 dash_speed = new Vector2(1.5f, 1.5f);		// speed multiplier while dash
	protected float x_limit = 0;			// x limit taken in account while back sliding
	protected Vector2 current_dash = Vector2.zero;			// current dash value on dash
	public float dash_lock_time = 1.0f;		// time of lock of any action after dash
	protected int dash = 0;					// dash in progress
	protected float dash_lock = 0.0f;			// current value of dash_lock_time
	protected bool sliding = false;			// sliding in progress
	protected float slide_back = 0;			// back value of character sliding
	protected bool tackling = false;			// tackling in progress
	[HideInInspector]
	public bool run = false;			// key x or + pressed maintened for more than 1/4 second
	[HideInInspector]
	public bool grounded = true;		// character on ground and in wait one the pitch
	[HideInInspector]
	public bool jump = false;					// Jump in progress
	public float jump_force = 700;						// jump input
	[HideInInspector]
	public float locked_y = -3;			// y on which to lock character while shadow is climbing
	public float jump_mass = 1;					// Jump mass
	[HideInInspector]
	public bool land = false;						// Landing in progress
	[HideInInspector]
	public bool pre_fall = false;				// preparation to jump down during land or pre land step
	
	// Attack : combo
	public int nb_combos = 5;				// max depth of combo
	protected int combo = 0;					// Combo in progress
	protected int combo_wait = 0;		// window to make next combo
	private int combo_wait_max = 4;
	private bool combo_done = false;					// flag during int attack to determine if we can start next or not :
		// true : on start of any combo we set the flag to true. During combostep 0, we set the flag to false.
		// During this step, if combostep is equal to attack we start next combat step.
	protected float combo_cooldown = 0;	// break combo if no key pressed
	public Vector3 combo_cooldowns = Vector3.zero;		// time between each key pressed to keep combo
	public List< Vector3 > combo_air_cooldowns = new List< Vector3 > ();		// time between each key pressed to keep combo in the air
	[HideInInspector]
	public int air_combo = 0;				// N combo in air in progress
	public float combo_ground_cooldown = 0.25f;		// time for which punchground is lauynched on touch
	public float kick1_cooldown = 0;				// Time of lock while kick1
	public float kick2_cooldown = 0;				// Time of lock while kick2
	public float kick3_cooldown = 0;				// Time of lock while kick3
	public float kick4_cooldown = 0;				// Time of lock while kick4
	// Cooldowns happen after each action (switch to true) only if next one comes before end of the cooldown (switch to false and renew it)
	protected float punch_lock_cooldown = 0;					// can't move while attack cooldown > 0
	public float punch_range = 1.4f;				// can't punch for this range value
	public float kick_range = 1.6f;				// can't kick for this range value
	public float combo2_range = 1.6f;				// can't kick2 for this range value
	public float combo3_range = 1.6f;				// can't kick3 for this range value
	public float combo4_range = 1.6f;				// can't kick4 for this range value
	public float air_punch_range = 1.5f;			// can't punch air for this range value
	public float slash_range = 1.6f;				// can't punch for this range value
	public float slash_kick_range = 1.6f;				// can't punch for this range value
	public float focus_range = 1.5f;				// can't punch for this range value
	protected int punch_given = 0;
	protected int ground_block_given = 0;
	protected int grab_block_given = 0;
	[HideInInspector]
	public float freeze_cooldown = 0;					// time in well during freeze (retreive previous anim momentum)
	[HideInInspector]
	public float attack_freeze_cooldown = 0;				// time in well during attack freeze (retreive previous anim momentum)
	protected bool freeze_horizontal = false;
	
	public float punch_damage = 1;			// force of punch damage (can block with up)
	public float kick_damage = 2;			// force of kick2 damage (can't block with up)
	public float kick2_damage = 2;			// force of kick2 damage (can't block with up)
	public DamageType kick2_type;
	public float kick3_damage = 2;			// force of kick3 damage (can't block with up)
	public float kick4_damage = 2;			// force of kick4 damage (can't block with up)
	public float focus_damage = 5;			// force of focus charged damage (catched back)
	public float ground_escape_damage = 1;			// force of ground escape damage
	public float punch_ground_damage = 1;			// force of punch ground damage (can break defense on shield)
	public float focus_ground_damage = 5;			// force of punch ground damage (can break defense on shield)
	[HideInInspector]
	public int punch = 0;					// (0 - nb_combo : Punch normal) (nb_combo + 1 : Slide) (100 : Focus initialised) (101 : Focus charged)
	protected bool focus = false;					// Focus in progress
	[HideInInspector]
	public bool focus_charged = false;				// Focus achieved
	[HideInInspector]
	public List< Character > attackers = new List< Character >();	// list the characters attacking this one
	private List< Character > targets_hited = new List< Character >();	// list the characters hit by this one
	[HideInInspector]
	public Character last_attacker = null;				// Character which attacked this one at last
	[HideInInspector]
	public Character ground_punch_char = null;				// Character attacked by punchg
	protected bool end_punch_ground = false;
	public bool can_punchground = false;		// can attack a ground hitbox (break defense)
	public bool can_punchground_weapon = true;		// can attack a ground hitbox (break defense)
	public bool can_hit_air = false;				// can hit a ground hitbox during rising or falling phase (air combo)
	public float stun_damage = 0;			// stun damage impact force (char already stunned)
	public float stun_time = 1f;			// time of the stun applied on this char
	public float stun_range = 1f;			// vertical distance to apply stun (for boss only)
	public float gas_duration = 0;			// time of poison gas
	public Vector2 gas_range = Vector2.zero;			// x and y distance of poison gas
	public GameObject special_fx;			// special fx object (ex : boss vompire : bullets)
	public bool spawn_attack = false;		// spawn attack : set ground black to punchground
	public bool detect_air_punch = true;		// detects if char is attacked in air
	[HideInInspector]
	public BossLeg boss_leg_attacker = null;			// last boss leg attacking this character
	protected bool slashing = false;			// Slash in progress
	protected float slash_speed = 0;					// current value of speed during slash
	protected float slash_speed_y = 0;
	protected float slash_friction = 6f;			// reduce the speed
	public float slash_punch_damage = 2;	// quantity of punch hit damage(can block with up)
	public float slash_kick_damage = 2;	// quantity of punch hit damage(can block with up)
	[HideInInspector]
	public float ground_hits = 0;			// quantity of ground hits needed to fall
	public float ground_hit_max = 3;			// reset value of ground_hits to max
	[HideInInspector]
	public bool controls_activated = true;	// controls activated when required
	public bool can_focus = true;			// can use focus
	public bool can_jump = true;			// can use jump
	public bool can_grab = true;			// can use grab
	public bool can_dash = true;			// can use dash
	public bool can_tackle = true;			// can use tackle
	public bool can_reverse = true;
	protected bool throw_charged;					// Throw special activated
	private bool ejection_launched = false;
	protected Vector2 store_ejection_force = Vector2.zero;
	public Vector2 ejection_punch_force = new Vector2(3, 1);		// punch reception impact force (punch and kick1)
	public Vector2 ejection_combo_force = new Vector2(7, 10);		// combo reception impact force
	public Vector2 ejection_combo2_force = new Vector2(7, 10);	// combo2 reception impact force
	public Vector2 ejection_combo3_force = new Vector2(7, 10);	// combo3 reception impact force
	// combo 4 has impact force of throw / smash ejection value
	public Vector2 ejection_combo_air_force = new Vector2(8, 8);	// combo air reception impact force
	public Vector2 ejection_kick_force = new Vector2(7, 10);		// kick reception impact force
	public Vector2 ejection_kick_air_force = new Vector2(7, 10);	// kick air reception impact force
	public Vector2 ejection_kick_reception_force = new Vector2(6, 3);		// kick reception impact force (vertical depend on vic)
	public Vector2 ejection_focus_force = new Vector2(12, 8);	// punch focus reception impact force (no air one)
	public Vector2 ejection_focus_air_force = new Vector2(12, 8);	// punch focus re-ception impact force (no air one)
	public Vector2 ejection_throw_force = new Vector2(12, 8);	// throw reception impact force (horizontal)
	public Vector2 ejection_throw_up_force = new Vector2(12, 8);	// throw up reception impact force
	public Vector2 ejection_air_throw_force = new Vector2(8, -1f);	// air throw reception impact force
	public Vector2 ejection_air_throw_down_force = new Vector2(0, -8f);	// air late down throw reception impact force
	public Vector2 ejection_slash_punch_force = new Vector2(7, 10);// slash punch reception impact force
	public Vector2 ejection_slash_punch_reception_force = new Vector2(7, 10);// slash punch reception impact force
	public Vector2 ejection_slash_kick_force = new Vector2(-7, 10);// slash kick reception impact force
	public Vector2 ejection_slash_kick_reception_force = new Vector2(-7, 10);// slash kick reception impact force
	private Vector2 ejection_tackle_force = new Vector2(8, 1);	// tackle reception impact force
	public float throw_damage = 3;			// throw ennemy damage
	public float throw_air_damage = 3;		// throw air ennemy damage
	public float smash_damage = 3;			// smash ennemy damage
	public float smash_air_damage = 5;		// smash air ennemy damage
	public float collision_damage = 2;		// collision damage caused by one char to another in early impact
	[HideInInspector]
	public bool hited = false;				// got hit
	[HideInInspector]
	public bool struck = false;			// Struck by any attack (after ejected) (for update value until standing)
	[HideInInspector]
	public bool punched = false;			// got punched (used for ejection sample limiter)
	[HideInInspector]
	public bool hard_punched = false;	// got punched by force
	[HideInInspector]
	public bool ejected = false;			// used for iter clection animation and ejection impact limiter
	[HideInInspector]
	public bool bounce = false;				// launche on the wall after eclection
	/// <summary>
	/// Set by StartEjected and read in Start.
	/// </summary>
	private int start_ejected = 0;				// Vector2.x flip : 1 = right, -1 = left, 0 = normal start
	private Coroutine coroutine_ejection_ground_rotation;
	public bool stunned = false;			// Has got stun attack (for update value until standing)
	public bool feared = false;			// Has got resurrection attack (for update value until standing)
	protected bool hited_balls = false;			// Has got resurrection attack (for update value until standing)
	[HideInInspector]
	public bool crushed = false;			// will play the flat end animatiuon once catcher is dead
	[HideInInspector]
	public bool flattened = false;			// flat character
	protected bool electrocuted = false;	// electrocuted character
	[HideInInspector]
	public bool grab = false;				// catched by grab attack
	private float grab_cooldown = 0;					// lock between start grab to real catch
	public float grab_range = 1.25f;
	protected Character grab_char_script;			// target of the grab
	protected Character catcher_script;			// catcher
	protected Vector2 grab_dir = Vector2.zero;					// direction of the grab : x = 0 => left, 1 = > right
	protected bool throw_started = false;
	[HideInInspector]
	public int throwing = 0;						// Being thrown from a grab attack ; 1: character prepared thrown : target of Grab ; 2 : character thrown : ready to hit stuff
	protected bool holding = false;						// character is catched (target of grab)
	public float grab_punch_cooldown = 0;				// cooldown of grab punch
	public float grab_punch_lock_cooldown = 0;				// cooldown of grab punch
	public int grab_punch_max = 0;					// quantity of punch one can do while thrown
	public float grab_punch_damage = 2;				// damage caused on grab punch
	public float grab_focus_damage = 5;				// damage caused on grab focus
	private float grab_air_time = 0f;					// time counter of grab before catch during jump (phase1+2)
	[HideInInspector]
	public bool catched = false;						// char is being catched
	[HideInInspector]
	public bool catched_back = false;					// char is being catched from back
	[HideInInspector]
	public bool catched_up = false;					// char is being catched on falling
	public bool grab_up = false;					// char grabs things under him
	private float catch_cooldown = 0;					// cooldown of catch
	protected Character char_fatality;					// fatality character attacker
	public int throw_angle_max = 60;				// Max angle of up character relation when throw
	[HideInInspector]
	public bool sampled = false;
	
	// weapons and items
	[HideInInspector]
	public Weapon weapon;			// current weapon
	[HideInInspector]
	public Weapon weapon_thrown;	// thrown weapon
	protected bool pick = false;
	protected Weapon prepared_weapon = null;		// throw special activated
	
	// leech
	protected float score_lock_timer = 0;
	protected float leech_life = 0;
	protected bool can_take_damage = true;
	public bool can_take_fatility = true;
	protected List<Leech> leech_list = new List<Leech>();
	
	// stab
	protected bool punch_tp = false;
	private bool hard_lock = false;
	public bool can_mock = false;
	private Vector3 stab_blood_position = Vector3.zero;		// position to spawn the blood
	
	
	// Components
	[HideInInspector]
	public GameObject ground_box;				// box which collides with floor
	protected Rigidbody2D body_rigidbody2D;		// rigidbody of Character
	protected Rigidbody2D ground_box_rigidbody2D;	// rigidbody of caps behind
	private BoxCollider2D ground_box_collider;			// collider of caps behind
	private BoxCollider2D body_collider;				// collider of Character
	[HideInInspector]
	public Vector2 body_collider_size = Vector2.zero;
	private Vector2 ground_box_collider_size = Vector2.zero;
	[HideInInspector]
	public GameObject action_point;			// hitbox point from which damages detection starts
	[HideInInspector]
	public GameObject action_point_blood;			// hitbox point from which blood particle spawns
	private ParticleSystem poison_emitter;	// particles emitter which comes from action_point_blood
	[HideInInspector]
	public GameObject action_point_grab;			// hitbox point from which blood particle spawns
	protected RaycastHit2D[] security_hits = new RaycastHit2D[1];
	protected Vector2 first_pos = Vector2.zero;				// for revive handling

	[HideInInspector]
	public GameObject helmet_point;
	protected bool helmet_point_active;
	private SpriteRenderer helmet_point_reflection;
	protected ParticleSystem helmet_point_emitter;

	[HideInInspector]
	public SpringJoint2D joint;				// joint to keep under the caps on jump
	protected Animator anim;				// animator of character
	[HideInInspector]
	public AnimatorStateInfo anim_info;		// animation of character
	protected bool do_flip = false;			// bool for character to disable flip for crush example
	protected ShadowMaker shadow_maker;
	protected BloodEmitter blood_emitter;
	protected GameObject footprints_object;
	private Footprint footprints;
	protected GameObject breath_object;
	[HideInInspector]
	public ParticleSystem particle_emitter_loop;
	protected RaycastHit2D[] global_hits = new RaycastHit2D[Global.nb_raycast];
	protected Vector2 ray_target = Vector2.zero;
	public GameObject head_weapon;
	protected AudioManager audio_manager;
	private Vector2 next_pos = Vector2.zero;
	[HideInInspector]
	public bool is_visible;
	protected Vector2 enemy_ground_pos = Vector2.zero;
	protected Vector2 destination_position = Vector2.zero;				// for revive handling
	private float visible_timer = 0;						// for revive handling
	private Player player_script;
	protected Enemy enemy_script;
	public bool emit_blood = true;
	// core
	private Vector2 freeze_position = Vector2.zero;		// store the position when freeze activated
	private Vector3 start_scale = Vector3.one;		// scale of the character at start
	protected float range;						// stock the distance between characters
	protected float body_vibration_time = 0;
	protected FallDetectionZone fall_detection_zone;
	private Vector2 temp_position = Vector2.zero;

	private RaycastHit2D[] weapon_hit = new RaycastHit2D[2];
	private List< Weapon > touched_weapons = new List< Weapon >();

	public float berserk_speed_coeff = 1.4f;
	public float berserk_lock_coeff = 0.8f;
	public float berserk_damage_coeff = 1.5f;
	public float berserk_ejection_coeff = 1.2f;

	/// <summary>
	/// Used as a rate on the punch lock countdown, where 0 is treated as 1.
	/// </summary>
	protected float speed_bonus = 1;


	////// Methods

	// Check if network is ON and Update is needed
	protected bool IsNetworkOn() {
		// Networking is fixed off. This check and the ownership checks below return constants, so
		// the local instance acts as owner and server.
		return false;
	}

	// Check if Update is needed even if not online for authority reason
	protected bool IsOwner() {
		return true;
	}
	
	// Check if Update is needed even if not online for authority reason
	protected bool IsNotOwner() {
		return false;
	}
	
	// Check if Update is needed even if not online for authority reason
	protected bool IsServer() {
		return true;
	}
	
	// Check if Update is needed even if not online for authority reason
	protected bool IsNotServer() {
		return false;
	}
	
	protected virtual void Awake() {
		// Get box behind
		ground_box = transform.parent.FindChild( "GroundHitbox" ).gameObject;
		ground_box_collider = ground_box.GetComponent< BoxCollider2D >();
		// Width doubles for BOSS, and height scales by Global.camera_unzommed_resize_coeff on
		// unzoomed levels. A global size of (1, 0.5) gives a boss (2, 0.5) on a normal level.
		ground_box_collider.size = new Vector2(Global.ground_box_collider_size.x * ( char_name == Name.BOSS ? 2 : 1 ), Global.ground_box_collider_size.y * ( GameManager.IsLevelUnzoomed() ? Global.camera_unzommed_resize_coeff : 1 ));
		// Kept so the fall detection zone gets the same adjusted size.
		ground_box_collider_size = ground_box_collider.size;
		ground_box_rigidbody2D = ground_box.GetComponent< Rigidbody2D >();
		// Get collider of caracters
		body_collider = GetComponent< BoxCollider2D >();
		body_collider_size = body_collider.size;
		body_rigidbody2D = GetComponent< Rigidbody2D >();
		// Get action points
		action_point = transform.FindChild( "ActionPoint" ).gameObject;
		action_point_blood = transform.FindChild( "ActionPointBlood" ).gameObject;
		if(action_point_blood.transform.FindChild( "PoisonEmitter" ) != null) {
			poison_emitter = action_point_blood.transform.FindChild( "PoisonEmitter" ).GetComponent< ParticleSystem >();
		}
		action_point_grab = transform.FindChild( "ActionPointGrab" ).gameObject;

		helmet_point = transform.FindChild( "HelmetPoint" ) != null ? transform.FindChild( "HelmetPoint" ).gameObject : null;
		if(helmet_point != null) {
			helmet_point.SetActive(true);
			// Read after SetActive(true), so it reflects the renderer's own enabled flag. When
			// that flag is off, the emitter below is stopped.
			helmet_point_active = helmet_point.GetComponent< SpriteRenderer >().enabled;
			if(helmet_point.transform.FindChild( "Reflection" ) != null) {
				// The reflection sprite is fetched and shown only in these two scenes. Elsewhere
				// helmet_point_reflection stays null.
				if(GameManager.current_scene == "Level 8-1" || GameManager.current_scene == "Level 8-2") {
					helmet_point_reflection = helmet_point.transform.FindChild( "Reflection" ).GetComponent< SpriteRenderer >();
					helmet_point_reflection.enabled = true;
				}
			}
			if(helmet_point.transform.FindChild( "Emitter" ) != null) {
				helmet_point_emitter = helmet_point.transform.FindChild( "Emitter" ).GetComponent< ParticleSystem >();
				if(!helmet_point_active) {
					helmet_point_emitter.Stop();
				}
			}
			// HelmetPoint must hold a Weapon somewhere below it, inactive objects included; that
			// weapon's parent object is hidden at startup. Without one, this line throws.
			helmet_point.GetComponentInChildren< Weapon >( true ).transform.parent.gameObject.SetActive( false );
		}

		// Get character parameters
		joint = ground_box.GetComponent< SpringJoint2D >();
		anim = GetComponent< Animator >();
		sprite_renderer = GetComponent< SpriteRenderer >();
		if(
			char_name == Name.BORIS ||
			char_name == Name.IVAN ||
			char_name == Name.NATASHA ||
			char_name == 0
			) {
			player_script = GetComponent< Player > ();
		}
		else if(IsEnemyTag() || char_name == Name.BOSS) {
			enemy_script = GetComponent< Enemy > ();
		}
		shadow_maker = ground_box.GetComponentInChildren< ShadowMaker > ();
		audio_manager	= GetComponent<AudioManager> ();
		// Filled only when still null, so a material already assigned before this point is kept as
		// the default.
		if(default_mat == null) {
			default_mat = sprite_renderer.material;
		}
		// Setup default
		fall_detection_zone = ground_box.transform.GetComponentInChildren< FallDetectionZone > ();
		if(fall_detection_zone != null) {
			fall_detection_zone.GetComponent< BoxCollider2D > ().size = ground_box_collider_size;
		}
	}
	
	protected virtual void Start() {

		// variables init
		type = ground_box.tag;
		current_life = life;
		// A nonzero rigidbody gravity is stored the first time. Once stored, the value is written
		// back rather than reread, which undoes any gravity change made since. A gravity of 0 is
		// never stored and is reread each time.
		if(initial_gravity == 0){
			initial_gravity = body_rigidbody2D.gravityScale;
		}
		else{
			body_rigidbody2D.gravityScale = initial_gravity;
		}
		dead = false;
		body_rigidbody2D.isKinematic = false;
		// Rebind resets the animator before any state is played below.
		anim.Rebind ();
		
		if(start_ejected == 0) {
			// default start
			if(!spawn_attack && (enemy_script == null || enemy_script.ai_type != AI.Type.BOSS6)) {
				joint.enabled = true;
				grounded = true;
				anim.Play ("Idle");
				controls_activated = false;
			} else if(enemy_script == null || enemy_script.ai_type != AI.Type.BOSS6) {
				anim.Play ("Fall");
				// Sorting follows ground height. A y of -1.5 gives 150 + 2 = 152, so characters
				// lower on screen draw in front. The cast truncates toward zero.
				sprite_renderer.sortingOrder = (int)( -ground_box.transform.position.y * 100 ) + 2;
			}

			ejected = false;
			punched = false;
			hited = false;
			struck = false;
			flattened = false;
			electrocuted = false;
			crushed = false;
			ReleaseControls ();
		}
		else {
			// ejected start
			anim.Play ("FallUp");
			// Forces the animator to evaluate FallUp now, so the pose is set before the sprite is
			// shown again.
			anim.Update (Time.deltaTime);
			punched = true;
			hited = true;
			struck = true;
			grounded = false;
			joint.enabled = false;
			// StartEjected hid the sprite. It comes back two end-of-frame waits later, after the
			// first FallUp frames.
			StartCoroutine( ActivateSpriteRenderer() );
		}
		if( armor > 0 ) {
			damage_layer = -1;
		}
		// Setup default
		first_pos = ground_box.transform.position;
		start_scale = transform.localScale;
		// Update ShadowType
		// Shadow Type
		if(shadow_maker != null) {
			shadow_maker.Init (ShadowMaker.ShadowType.CHARACTER);
			if( GameManager.current_scene == "Level 7-1" || GameManager.current_scene == "Level 8-3" ) {
				ChangeShadowType (true);
			}
			else if( player_script != null) {
				ChangeShadowType (false);
			}
		}
		if(RiotManager.gray_material != null) {
			SetTempMaterial( RiotManager.gray_material , false ); 
		}
		else {
			CancelTempMaterial();
		}
		CheckFootprints();
		CheckBreath();
		is_visible = sprite_renderer.isVisible;
		AnimateWeapon();
		// Stop poison VFX and FX
		EndPoison();
		EndFire();
		// Footsteps
		if(little_char && !IsDog() && audio_ground_category == Soundbank.Category.GROUND_DIRTY_STONE) {
			audio_ground_category = Soundbank.Category.GROUND_DIRTY_STONE_SLIMY;
		}
	}
	
	/// <summary>
	/// start_ejected is read only in Start, so this must run before Start for the ejected start to
	/// apply. A dir of 1 or -1 selects the side; 0 means a normal start.
	/// </summary>
	public void StartEjected(int dir, Vector2 ejection_force) {
		start_ejected = dir;
		// Locks y 0.01 above the ground box so the body starts just above its ground.
		locked_y = ground_box.transform.position.y + 0.01f;
		sprite_renderer.enabled = false;
		HurtForce(ejection_force);
		// for throw back
		transform.localPosition = new Vector2(0, 0.5f);
		freeze_position = transform.position;
	}
	
	private IEnumerator ActivateSpriteRenderer() {

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		sprite_renderer.enabled = true;
	}
	
	protected virtual void Update() {

		float delta = GameManager.delta;
		// A dead character that is not held gets punched set every frame. Controls are locked only
		// while they are still active.
		if(current_life <= 0 && !catched) {
			punched = true;
			if(controls_activated) {
				LockControls( false );
			}
		}
		// update combo cooldown
		if(combo_cooldown > 0 ) {
			combo_cooldown -= delta;
			if( combo_cooldown <= 0 ) {
				combo_cooldown = 0;
				combo = 0;
				// punch is left as is while grab or pick is set; combo and punch_given are still
				// reset.
				if(!grab && !pick) {
					punch = 0;
				}
				punch_given = 0;
			}
		}
		// The lock does not drain while either freeze cooldown is nonzero, so a freeze pauses it
		// instead of consuming it.
		if(punch_lock_cooldown > 0 && freeze_cooldown == 0 && attack_freeze_cooldown == 0) {
			// The lock drains speed_bonus times faster than real time, e.g. 1.4 × delta per frame.
			// A speed_bonus of 0 falls back to plain delta so the lock can still expire.
			punch_lock_cooldown -= speed_bonus != 0 ? speed_bonus * delta : delta;
			if(punch_lock_cooldown <= 0 ) {
				EndPunchCooldown();
				CheckWeapon();
				// Controls stay locked when the lock ends during GrabFocus.
				if(!anim_info.IsName( "GrabFocus" )) {
					ReleaseControls();
				}
			}
		}
		if(grab_cooldown > 0) {
			grab_cooldown -= delta;
			if(grab_cooldown <= 0) {
				grab_cooldown = 0;
				// When the grab cooldown ends, an airborne grabber with a target starts the throw,
				// and an enemy grabber with a target resets the grab. An airborne enemy does both
				// in the same frame.
				if(!grounded && grab && grab_char_script != null) {
					StartCoroutine( LaunchThrow() );
				}
				if(IsEnemyTag() && grab && grab_char_script != null) {
					ResetGrab( true );
				}
			}
		}
		// update catch cooldown
		if(catch_cooldown > 0 ) {
			catch_cooldown -= delta;
			if( catch_cooldown <= 0 ) {
				catch_cooldown = 0;
			}
		}
		// update berserk timer
		if(berserk_time > 0) {
			// Berserk time runs on unscaled time: GameManager.delta divided by Time.timeScale. At
			// timeScale 0.5, a delta of 0.01 removes 0.02. Frames whose unscaled delta exceeds
			// GameManager.max_delta remove nothing, and neither do frames while the player is
			// waiting. At timeScale 0 the quotient is infinite or NaN, so the comparison fails and
			// the timer holds.
			if(!GameManager.IsPlayerWaiting() && GameManager.delta / Time.timeScale <= GameManager.max_delta) {
				berserk_time -= GameManager.delta / Time.timeScale;
			}
			if(berserk_time <= 0) {
				// During a fatality, berserk does not end. Its timer is refilled with
				// CameraZoom.zoom_timescale each time it runs out.
				if(fatality_on) {
					berserk_time = CameraZoom.zoom_timescale;
				} else {
					EndBerserk();
				}
			}
		}
		// Actions for these variables
		if(dash != 0) {
			LockControls( false );
			Move( current_dash.x, current_dash.y, 1 );
		}
		if(slashing) {
			if(focus) {
				Slash ();
			}
			else {
				EndSlash ();
			}
		}
		if( air_combo == 1 ) {
			if(grounded) {
				EndPunchAir();
			} else {
				PunchAir();
			}
		}
		else if(dash == 1 && grab) {
			TackleHit ();
		}
		
		if(current_life > 0) {
			// update sprite animation while stunned or feared
			if(stunned && char_name != Name.BOSS) {
				// Replaying Hit at 75% every frame holds one pose for the whole stun or fear.
				// Bosses keep their own animation.
				anim.Play( "Hit", -1, 0.75f );
			}
			else if(feared && char_name != Name.BOSS) {
				anim.Play( IsPlayer() ? "Delirium" : "Hit", -1, 0.75f );
			}
			// update time of damage by poison
			if(current_poison.x > 0) {
				if(current_poison.z > 0) {
					current_poison.z -= delta;
					if(current_poison.z <= 0) {
						// Poison damage applies only while current life exceeds the per-tick
						// amount in y, so poison alone cannot kill. With 3 life and y = 2, one
						// tick leaves 1 life and later ticks are skipped.
						if(current_life > current_poison.y) {
							Damage( new Vector2( current_poison.y, -1 ) );
						}
						// Adding 1 instead of setting it to 1 carries the overshoot. A z of -0.02
						// becomes 0.98, so ticks stay one second apart on average. Fire below
						// works the same way.
						current_poison.z ++;
					}
				}
				// update timer
				current_poison.x -= delta;
				// deactivate poison effects
				if(current_poison.x <= 0) {
					EndPoison();
				}
				// play poison FXs if allowed
				else if(  poison_emitter != null ) {
					// poison is on FX
					if( poison_emitter.IsAlive() ) {
						// deactivate poison FX if actions allowed and current poison time on
						if(punched || hited || struck || !grounded || dash != 0 || slashing ) {
							poison_emitter.Stop();
						}
					}
					// poison FX is off
					else {
						// activate Poison FX if actions not allowed and current poison time on
						if(controls_activated && grounded && !struck && !hited && !punched && dash == 0 && !slashing ) {
							poison_emitter.Play();
						}
					}
				}
			}
			// update time of damage by fire
			if(current_fire.x > 0) {
				// make an hp burn on each current_fire.z
				if(current_fire.z > 0) {
					current_fire.z -= delta;
					if(current_fire.z <= 0) {
						// Unlike poison, fire ticks have no life check and can bring current_life
						// to zero. The -2 in y marks fire, where poison passes -1.
						Damage( new Vector2( current_fire.y, -2 ) );
						current_fire.z ++;
					}
				}
				// remove on each update the amount of time by movements
				current_fire.x -= delta * ( ( ground_box_rigidbody2D != null ? Mathf.Abs( ground_box_rigidbody2D.velocity.x ) + Mathf.Abs( ground_box_rigidbody2D.velocity.y ) : 0 ) + Mathf.Abs( body_rigidbody2D.velocity.x ) + Mathf.Abs( body_rigidbody2D.velocity.y ) ) * Global.fire_move_decrease_coeff;
				if(current_fire.x <= 0) {
					EndFire();
				}
			}
						
			// The temporary material timer counts only while alive.
			if(material_change_time > 0) {
				material_change_time -= GameManager.delta;
				if(material_change_time <= 0) {
					ResetMaterial();
				}
			}
		}
		// Outside Tutorial, hited and struck are cleared under invulnerability when airborne or
		// not punched. Boss 5 clears them when neither punching nor punched. Others clear them
		// once not hited, or when back in Idle after a hit.
		if(invulnerability && ( GameManager.current_scene != "Tutorial" ) && ( !grounded || !punched ) ) {
			// special behaviour for boss 5
			if( IsBoss5() && punch == 0 && !punched ) {
				hited = struck = false;
			}
			else if( !hited || ( anim_info.IsName( "Idle" ) && hited && struck ) ) {
				hited = struck = false;
			}
		} else if(CanSlideBack() && !sliding && IsAttacking()) {
			if(!punched || !IsBoss5()) {
				hited = struck = false;
			}
		}
		if(grab_air_time > 0) {
			grab_air_time -= delta;
			if(grab_air_time < 0) {
				grab_air_time = 0;
			}
		}
		if( score_lock_timer > 0 ) {
			score_lock_timer -= GameManager.delta;
		}

		// REVIVES ERROR MANAGEMENT
		if(punched && current_life > 0 && !hited && !struck && !bounce && !catched && grounded && freeze_cooldown == 0 && anim_info.IsName( "Idle" ) ) {
			if(char_name != Name.BOSS) {
				Debug.Log( "rustine 1" );
			}
			hard_punched = false;
			punched = false;
			ReleaseControls();
		}
		// Dead, grounded and still in Ejected: the body snaps back onto the ground box.
		if(current_life == 0 && grounded && punched && ejected && anim_info.IsName( "Ejected" ) ) {
			ejected = false;
			transform.position = ground_box.transform.position;
			Debug.Log( "rustine 2" );
		}
		// Outside a pick, the reference to a living weapon with no owner is cleared and the weapon
		// animation updated.
		if(weapon != null && !pick && weapon.GetLife() > 0 && weapon.GetOwner() == null && weapon.GetOwner() != this && freeze_cooldown == 0 && !anim_info.IsName( "Pick" ) && !anim.IsInTransition(0) ) {
			weapon = null;
			AnimateWeapon();
			Debug.Log( "rustine 3" );
		}
		if(grounded && !pick && !grab && special == 0) {
			if(anim_info.IsName( "Idle" ) || anim_info.IsName( "Walk" ) ) {
				if(!anim.IsInTransition(0) && controls_activated && punch_lock_cooldown == 0) {
					// Back in Idle or Walk with controls while throwing is still set: any weapon
					// is dropped and the throw is ended.
					if(throwing != 0) {
						Debug.Log( "rustine 4 : " + throwing );
						if(weapon != null) {
							DropWeapon( true );
						}
						EndThrow();
					}
					else if(catched_back) {
						Debug.Log( "rustine 5" );
						EndCatched();
					}
				}
			}
		}
		if(grounded && !punched && !catched && ejected ) {
			if(anim_info.IsName( "Idle" ) || anim_info.IsName( "Walk" ) ) {
				if(!anim.IsInTransition(0) ) {
					ejected = false;
					Debug.Log( "rustine 6" );
				}
			}
		}
		// A ground punch (punch -1) whose animation has played through ends here, unless its
		// target is still both hited and punched.
		if(punch == -1 && anim_info.normalizedTime >= 1 ) {
			if(ground_punch_char == null || !ground_punch_char.hited || !ground_punch_char.punched) {
				DoEndPunchGround();
				Debug.Log( "rustine 7" );
			}
		}
		// Lying still in Ejected on the ground without punched: bounce is cleared and the hit
		// flags are restored.
		if(grounded && !punched && body_rigidbody2D.velocity == Vector2.zero && anim_info.IsName( "Ejected" ) && !anim.IsInTransition(0) ) {
			bounce = false;
			punched = true;
			hited = true;
			Debug.Log( "rustine 8" );
		}
		
		// A non-player character sitting in Idle with controls off gets them back once input is
		// available. The 10% of the Idle clip gives the animator time to settle first.
		if(current_life > 0 && grounded && !controls_activated && !IsPlayer() && !pick && !grab && IsInputAvailable( true ) && anim_info.IsName( "Idle" ) && anim_info.normalizedTime >= 0.1f && !anim.IsInTransition(0) ) {
			ReleaseControlsHard();
			Debug.Log( "rustine 10" );
		}

		// A positive visible_timer destroys the character when it runs out; a timer at 0 is
		// ignored.
		if(visible_timer > 0 ) {
			visible_timer -= GameManager.delta;
			if(visible_timer <= 0) {
				ForceDestroy();
			}
		}
	}
}
