/*
 * Drives a hostile, neutral or allied non-player fighter built on Character. Start creates an AI
 * object and applies per-type setup, and Init scales stats by local and global difficulty. Each
 * frame, Update runs death, fade, timer and scene gates, then hands control to UpdateHuman when a
 * Rewired controller is bound, or to UpdateAI otherwise. UpdateAI refreshes targets through
 * FindTargets and UpdateTargets. ManageAI picks an AI.Action on check ticks and turns it into
 * movement on action-change ticks. Dying runs Damage, Die, LaunchVomit or Deactivate, then
 * DoDeath, DestroyEverything and DoDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Enemy controller: AI behaviour, targeting, attacks and death handling.
/// </summary>
public class Enemy : Character {
	
	/// <summary>
	/// Seconds the enemy may keep walking toward seek_weapon. UpdateAI lowers it only while a
	/// weapon is being sought, and drops that weapon as a goal once the value reaches zero.
	/// </summary>
	private float seek_weapon_timer = 5f;

	/// <summary>
	/// World point to walk or dash to; Vector2.zero means no destination, so every check compares
	/// against zero. ManageAI, FollowPlayer and the waiting branch of Update clear it back to zero
	/// on arrival, and ResetCombo and CancelRun clear it as well.
	/// </summary>
	[HideInInspector]
	public Vector2 target_destination = Vector2.zero;

	/// <summary>
	/// Set when a charge reaches target_destination, when charge_timer expires, or when DashTarget
	/// meets a wall. The CRAZY_KNIFE branch of ManageAI reads it to end the charge and roll a new
	/// special_time.
	/// </summary>
	[HideInInspector]
	public bool target_reached;

	[HideInInspector]
	public Weapon seek_weapon;

	/// <summary>
	/// Built in Start and rebuilt by ChangeAI, by Damage on a passive enemy, and by Activate. Each
	/// rebuild is followed by SetActionCooldown(reaction_time_coeff), which is how the coefficient
	/// from Init is carried over to the new object.
	/// </summary>
	[HideInInspector]
	public AI ai;
	new public AI.Type ai_type;
	/// <summary>
	/// Base behavior restored after REPULSE and used when Activate rebuilds the AI. Damage switches
	/// to ai_behavior_type1 or ai_behavior_type2 when the base Damage returns 1 or 2, and type2 is
	/// also applied when a temporary ally conversion ends.
	/// </summary>
	public AI.BehaviorState ai_behavior_type;
	public AI.BehaviorState ai_behavior_type1;
	public AI.BehaviorState ai_behavior_type2;

	public int difficulty;
	
	/// <summary>
	/// Engagement radius used by ManageAI. DetectTarget scans twice this far ahead, targets inside
	/// it count as target_front, and FLEE stops moving horizontally beyond check_range + 1. With 3,
	/// the forward scan covers 6 units and fleeing halts past 4.
	/// </summary>
	public float check_range = 3f;
	/// <summary>
	/// Distance an ally keeps from its player in FollowPlayer. It is doubled while the player
	/// stands still, so 3 becomes 6.
	/// </summary>
	public float max_distance_player = 3f;
	/// <summary>
	/// When false, FindTargets and UpdateTargets drop candidates whose parent object has the same
	/// name as this one's parent. FindTargets also drops candidates with the same ai_type.
	/// </summary>
	public bool berserk_attack_friends = true;

	/// <summary>
	/// While true, Update stops right after base.Update, throwing random punches only when
	/// spawn_waiting_punch is set. Any Damage call clears it.
	/// </summary>
	public bool spawn_waiting;
	public bool spawn_waiting_punch;
	/// <summary>
	/// Enemy whose death releases this one: Init puts the AI in REPULSE while it is set, and Update
	/// restores ai_behavior_type once it is null or its life is 0. OnEnable also uses it to decide
	/// whether nb_players_needed applies.
	/// </summary>
	public Enemy wait_enemy_death;
	/// <summary>
	/// Compared with Toolbox.difficulty in OnEnable; a higher requirement destroys the enemy as
	/// soon as it is enabled.
	/// </summary>
	public int min_game_difficulty_needed;
	public int nb_players_needed = 1;
	/// <summary>
	/// Controller index used to build the Rewired player name, and passed to
	/// GameManager.ClearEnemyPlayer in CheckPlayer.
	/// </summary>
	public int input_controller = 1;
	
	private float waiting_time;

	/// <summary>
	/// Counted down in Update; once it drops below zero, target_reached is set, which ManageAI
	/// treats as the end of a CRAZY_KNIFE charge. ChargeTarget gives that type 2 seconds.
	/// </summary>
	private float charge_timer = 0f;
	/// <summary>
	/// Set by Activate for PETUKHI. While a player is waiting or the camera is locked, the flag
	/// makes the enemy drift left instead of standing.
	/// </summary>
	private bool flying;

	/// <summary>
	/// First available player found by FindTargets(true). FollowPlayer and ManageAI read its
	/// position, move and enemies_detected.
	/// </summary>
	new protected Player player_target_script;

	/// <summary>
	/// players holds the root objects of available players and is rebuilt only when FindTargets
	/// runs with init. targets holds the root objects of current candidates, with players added
	/// first.
	/// </summary>
	private List<GameObject> players = new List<GameObject>();
	protected List<GameObject> targets = new List<GameObject>();
	
	/// <summary>
	/// Index in targets of the current target. UpdateTargets reassigns target_script only when the
	/// nearest index differs from it or there is a single target.
	/// </summary>
	private int target_index = 0;
	/// <summary>
	/// target_body, target_ground and target_script describe the same character and are assigned
	/// together by FindTargets, UpdateTargets and SetForcedTarget. target_ground is the ground
	/// hitbox used for distances and tag matching.
	/// </summary>
	new protected GameObject target_body;
	new protected GameObject target_ground;
	new protected Character target_script;
	/// <summary>
	/// Set by SetForcedTarget so UpdateAI keeps that target instead of reselecting the nearest one.
	/// Cleared when the target is gone or at zero life, when this enemy is damaged (unless it is a
	/// COP), and by EndBerserk.
	/// </summary>
	private bool target_forced;
	
	/// <summary>
	/// Speed factor passed to Move after the action switch in ManageAI. Each action sets its own
	/// range: SEEK rolls 0.6 to 1, and STAY sets 0.
	/// </summary>
	private float speed_percent = 1f;
	/// <summary>
	/// One-slot buffer for the NonAlloc casts in DashTarget and CheckDestructibles, so only the
	/// first hit of each cast is read.
	/// </summary>
	private RaycastHit2D[] move_hit = new RaycastHit2D[1];

	/// <summary>
	/// Anchor a PIG wanders around, taken from its ground box in Start. Zero means no anchor: Start
	/// runs the first FindTargets only when it is zero, and Alert zeroes it when the pig turns
	/// berserk.
	/// </summary>
	private Vector2 center_pos = Vector2.zero;
	/// <summary>
	/// Set from outside through SetHoldingPosition and SetHoldingSpeed. Update uses them only for a
	/// CRS in ZOMBIE state, which marches while both are non-zero.
	/// </summary>
	private Vector2 holding_position = Vector2.zero;
	private float holding_speed = 0f;
	
	/// <summary>
	/// Delay between deciding to attack and attacking. ManageAI sets it to punch_cooldown_max,
	/// UpdateAI counts it down and calls ActivatePunch at zero, and ActivatePunch reloads it after
	/// striking. Grabs and throws clear it so two attacks do not overlap.
	/// </summary>
	new protected float punch_cooldown = 0f;
	public float punch_cooldown_max = 0.5f;
	/// <summary>
	/// Delay before each hit on a lying target. PreparePunchGround and ActivatePunchGround reload
	/// it with punch_ground_cooldown_max, and UpdateAI calls ActivatePunchGround when it runs out.
	/// </summary>
	private float punch_ground_cooldown = 0f;
	private float punch_ground_cooldown_max = 0.3f;

	/// <summary>
	/// Period of squad detection in UpdateAI. Start fills it, so the first check comes
	/// detection_cooldown_max seconds after spawning.
	/// </summary>
	private float detection_cooldown = 0f;
	protected float detection_cooldown_max = 0.5f;
	/// <summary>
	/// Stun time, set by Shock to shocked_cooldown_max or by HurtLock to 0.5 s. While it is
	/// positive, UpdateAI keeps controls locked, and the forced AI state is cancelled when it ends.
	/// </summary>
	private float shocked_cooldown = 0f;
	public float shocked_cooldown_max = 1f;

	/// <summary>
	/// Remaining block time: Update ends the block when it runs out, and CheckBlocking refills it
	/// to block_time_max on each frontal hit. block_random is the chance ManageAI uses to block an
	/// attacking target, and dash_random is the threshold a SOLDIER's roll must beat to dash.
	/// </summary>
	private float block_time = 0f;
	public float block_time_max = 1f;
	public float block_random = 0.5f;
	private float dash_random = 0.5f;

	/// <summary>
	/// Passed to AI.SetActionCooldown on every AI rebuild. Init overwrites it from its last
	/// argument.
	/// </summary>
	private float reaction_time_coeff = 1f;

	/// <summary>
	/// Viewport margin for knocked-back enemies. With 1.15, UpdateAI stops horizontal motion once
	/// the ground box passes viewport x 1.15 or x -0.15.
	/// </summary>
	private float screen_limit = 1.15f;
	/// <summary>
	/// focus_cooldown delays a BRATVA's focus after its final combo hit. follow_timer skips
	/// FollowPlayer calls while it is positive.
	/// </summary>
	private float focus_cooldown = 0f;
	private float follow_timer = 0f;
	
	public bool cinematic_only;
	public bool flip_start = false;
	public bool can_flip = true;
	public bool can_take_weapon = false;
	public bool can_take_default_weapon = true;
	public bool can_take_big_weapon = true;
	public bool can_take_big_cut_weapon = true;
	public bool can_take_big_hold_weapon = true;
	public bool can_take_gun_weapon = true;
	public bool can_take_gun_big_weapon = true;
	public bool can_take_gun_big_hold_weapon = true;
	public bool can_take_small_weapon = true;
	public bool can_take_small_hold_weapon = true;
	public bool can_block = false;
	private bool player_front;

	protected bool target_front_close;
	protected bool target_front;
	protected bool target_front_far;
	protected bool target_near = false;

	/// <summary>
	/// Time until UpdateAI revalidates the target. It is reloaded with target_check_cooldown_max
	/// plus a random 0 to 0.5 s, so enemies do not all retarget on the same frame.
	/// </summary>
	protected float target_check_cooldown = 0f;
	public float target_check_cooldown_max = 1f;
	[HideInInspector]
	public bool can_vomit = true;

	/// <summary>
	/// Distance from this transform to the target's ground box. ManageAI refreshes it; MakeSquad
	/// and the decision code read it. FollowPlayer uses a local of the same name for the distance
	/// to the player.
	/// </summary>
	private float target_distance;
	
	/// <summary>
	/// Seconds a dead body stays before Deactivate. Start replaces this value with
	/// Global.sample_time, LaunchVomit scales it when force_vomit is set, and Update pauses the
	/// countdown while a player is waiting.
	/// </summary>
	private float sample_time = 10f;
	
	[HideInInspector]
	private Destructible destructible_near;

	/// <summary>
	/// Makes LaunchVomit skip the off-screen and dead-count checks and stretch sample_time. Start
	/// sets it for DEAD_BODY, and ForceDeath uses it to play Removing instead of deactivating.
	/// </summary>
	public bool force_vomit = false;
	
	/// <summary>
	/// Ground hits allowed per knockdown; 0 turns ground punching off. nb_punch_ground counts the
	/// hits, and ActivatePunchGround starts StopPunchGround when the count reaches this maximum.
	/// </summary>
	public int nb_punch_ground_max = 3;
	private int nb_punch_ground = 0;

	/// <summary>
	/// PunchHold replays the weapon punch while the incremented counter stays below this value, so
	/// 3 allows two replays per attack. ActivatePunch resets the counter.
	/// </summary>
	protected int nb_punch_hold_max = 3;
	private int nb_punch_hold = 0;

	/// <summary>
	/// Prefab spawned by CreateWeapon (unless next_weapon_object is set), by StartGiveOrder, and by
	/// Activate for THUG; a dying CRS also drops a copy. weapon_temp holds the inactive order
	/// weapon between StartGiveOrder and EndGiveOrder or ResetCombo.
	/// </summary>
	public GameObject weapon_object;
	public GameObject next_weapon_object;
	private GameObject weapon_temp;

	/// <summary>
	/// x and y are the lower and upper bounds of the random cooldown rolled into special_time after
	/// each special. Specials and charges wait while special_time is above zero.
	/// </summary>
	public Vector2 special_time_max = new Vector2(3f, 3f);
	private float special_time = 0f;
	
	private float mock_cooldown = 0f;

	/// <summary>
	/// Set to 1 s by ReceiveOrder. When it runs out during the ReceiveOrder animation, Update frees
	/// controls and activates berserk.
	/// </summary>
	private float receive_order_timer = 0f;

	/// <summary>
	/// Countdown started by StartExplosionTimer. Update detonates at zero, and LateUpdate tints the
	/// sprite meanwhile, using explosion_tint_timer and explosion_tint_dir as a 0 to 1 ping-pong.
	/// </summary>
	[HideInInspector]
	public float explosion_timer = 0f;
	private float explosion_tint_timer = 0f;
	private int explosion_tint_dir = 1;
	
	public GameObject head_explosion;
	public GameObject head_gun_explosion;
	/// <summary>
	/// Child created by ActiveBerserkTrail. While it exists, LateUpdate copies a delayed sprite
	/// snapshot into trail_sprite every frame.
	/// </summary>
	private GameObject trail_object;
	private SpriteRenderer trail_sprite;

	public GameObject corpse_prefab;
	
	/// <summary>
	/// Set when the head is destroyed. DoDestroy passes it to the corpse so that a headless sprite
	/// is chosen.
	/// </summary>
	private bool no_head;

	public Material berserk_material;
	[HideInInspector]
	public PlayerHint player_hint;

	/// <summary>
	/// reflect_shadow is applied to the shadow maker in Start. turn_ally_tag keeps the tag to
	/// restore when the conversion started by TurnIntoAlly ends, after turn_ally_timer seconds.
	/// </summary>
	public bool reflect_shadow = false;
	public string turn_ally_tag = string.Empty;
	public float turn_ally_timer = 0f;
	
	/// <summary>
	/// Grace time once a dead enemy lands; Update counts it only while grounded. light_death marks
	/// ForceLightDeath, after which the body is left as it is. out_of_screen_time accumulates time
	/// spent idle off screen.
	/// </summary>
	private float dead_time = 0f;
	private bool light_death = false;
	private float out_of_screen_time = 0f;

	/// <summary>
	/// Count of weapon-hold repeats within one attack. CheckPunch allows repeats while it stays
	/// below Global.nb_weapon_hold.
	/// </summary>
	private int nb_weapon_hold = 0;
	
	/// <summary>
	/// Set by Init, so Start does not apply the inspector difficulty a second time on top of a
	/// spawner's Init call.
	/// </summary>
	private bool init_done = false;

	/// <summary>
	/// death_activated makes DoDeath run once. disappear makes Update fade alpha instead of using
	/// the grey fade. death_send ensures the survival death count happens once, whether Die or
	/// Deactivate reports it.
	/// </summary>
	private bool death_activated = false;
	private bool disappear = false;
	private bool death_send = false;

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Order matters here. The DOG override of ai_behavior_type must come before the AI is built,
	/// and the AI must exist before Init so Init can apply the reaction cooldown and the REPULSE
	/// state. Init runs here only for an inspector-set difficulty when no spawner has already
	/// called it.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		
		if(ai_type == AI.Type.DOG)
		{
			ai_behavior_type = AI.BehaviorState.BERSERK;
		}
		
		ai = new AI(ai_type, ai_behavior_type);
		ai.SetActionCooldown(reaction_time_coeff);
		
		// Changes start parameters for usual enemy types
		if(ai_type == AI.Type.PIG)
		{
			center_pos = ground_box.transform.position;
			waiting_time = 2f;
		}
		else if(ai_type == AI.Type.BRATVA_BIG)
		{
			can_fall = false;
			detect_air_punch = false;
		}

		detection_cooldown = detection_cooldown_max;
		sample_time = Global.sample_time;

		// Find the first target
		if(center_pos == Vector2.zero)
		{
			FindTargets();
			DetectTarget();
		}
		
		if(flip_start)
		{
			DoFlip();
		}

		if(shadow_maker != null)
		{
			ChangeShadowType(reflect_shadow);
		}
		
		player_hint = GetComponent<PlayerHint>();

		if(difficulty > 0 && !init_done)
		{
			Init(difficulty, life);
		}
		
		// Apply postures
		if(ground_box.tag == Global.Tags.passive)
		{
			// Trapped, passive-tagged enemies idle in the Waiting animation until Damage turns
			// them into regular enemies.
			anim.Play("Waiting");
		}

		if(ai_type == AI.Type.CRS)
		{
			has_helmet_armor = true;
			can_fall = false;
			can_vomit = false;
		}
		else if(ai_type == AI.Type.DEAD_BODY)
		{
			// A DEAD_BODY is killed on its first frame. force_vomit is set so that LaunchVomit
			// keeps it as a sample body for a long sample_time.
			force_vomit = true;
			anim.Play("LayDown");
			punched = true;
			Kill(life);
		}
	}

	/// <summary>
	/// Scales stats in place from their current values. Per-enemy difficulty picks the multiplier:
	/// 2 and 3 use Global values, and any other value uses difficulty_coeff. So Init(1, 100, 1.5f)
	/// multiplies speed and damage by 1.5, while Init(2, 100, 1.5f) ignores the 1.5. Low
	/// difficulties also trim combos or grab punches, then Toolbox.difficulty applies the easy or
	/// hard scaling. Finally the AI gets the reaction coefficient and current_life is reset to the
	/// scaled life.
	/// </summary>
	public void Init(int difficulty, int spawn_life, float difficulty_coeff = 1, float reaction_time_coeff = 1)
	{
		this.life = spawn_life;
		this.difficulty = difficulty;
		
		float difficulty_multiplier = difficulty_coeff;

		if(difficulty == 2)
		{
			difficulty_multiplier = Global.enemy_difficulty_two;
		}
		else if(difficulty == 3)
		{
			difficulty_multiplier = Global.enemy_difficulty_three;
		}

		if(difficulty_multiplier != 1)
		{
			speed = new Vector2(speed.x * difficulty_multiplier, speed.y * difficulty_multiplier);
			punch_damage = punch_damage * difficulty_multiplier;
			kick_damage = kick_damage * difficulty_multiplier;
			throw_damage = throw_damage * difficulty_multiplier;
			slash_punch_damage = slash_punch_damage * difficulty_multiplier;
			slash_kick_damage = slash_kick_damage * difficulty_multiplier;
			focus_damage = focus_damage * difficulty_multiplier;
		}

		// HENCHMAN, COP and BRATVA lose combo steps at low difficulty: nb_combos 3 becomes 1 at
		// difficulty 1 and 2 at difficulty 2. THUG loses grab punches the same way.
		if(ai_type == AI.Type.HENCHMAN || ai_type == AI.Type.COP || ai_type == AI.Type.BRATVA)
		{
			if(difficulty == 1)
			{
				nb_combos -= 2;
			}
			else if(difficulty == 2)
			{
				nb_combos -= 1;
			}
		}
		else if(ai_type == AI.Type.THUG)
		{
			if(difficulty == 1)
			{
				grab_punch_max -= 2;
			}
			else if(difficulty == 2)
			{
				grab_punch_max -= 1;
			}
		}
		
		// Only Toolbox.difficulty 1 and 3 change stats. The default case sits between them and
		// leaves everything unchanged.
		switch(Toolbox.difficulty)
		{
		case 1:
			if(ai_behavior_type != AI.BehaviorState.ZOMBIE)
			{
				// Life is multiplied by the coefficient rounded to an int, so a coefficient of 1.4
				// leaves life unchanged and 2.6 triples it. Enemies with ZOMBIE behavior keep
				// their life.
				life *= char_name == Character.Name.BOSS ? Mathf.RoundToInt(Global.difficulty_easy_boss_life_coeff) : Mathf.RoundToInt(Global.difficulty_easy_life_coeff);
			}

			float d1 = char_name == Character.Name.BOSS ? Global.difficulty_easy_boss_damage_coeff : Global.difficulty_easy_damage_coeff;

			punch_damage = punch_damage * d1;
			kick_damage = kick_damage * d1;
			kick2_damage = kick2_damage * d1;
			focus_damage = focus_damage * d1;
			throw_damage = throw_damage * d1;
			slash_punch_damage = slash_punch_damage * d1;
			grab_punch_damage = grab_punch_damage * d1;
			smash_damage = smash_damage * d1;
			stun_damage = stun_damage * d1;

			speed = new Vector2(speed.x * Global.difficulty_easy_move_coeff, speed.y * Global.difficulty_easy_move_coeff);
			// On easy, the middle combo cooldown gets a flat 0.2 s added, while the other two are
			// scaled.
			combo_cooldowns = new Vector3(combo_cooldowns.x * Global.difficulty_easy_cooldown_coeff, combo_cooldowns.y + 0.2f, combo_cooldowns.z * Global.difficulty_easy_cooldown_coeff);
			break;
		
		default:
			break;

		case 3:
			if(ai_behavior_type != AI.BehaviorState.ZOMBIE)
			{
				life *= char_name == Character.Name.BOSS ? Mathf.RoundToInt(Global.difficulty_hard_boss_life_coeff) : Mathf.RoundToInt(Global.difficulty_hard_life_coeff);
			}

			float d3 = char_name == Character.Name.BOSS ? Global.difficulty_hard_damage_coeff : Global.difficulty_hard_damage_coeff;

			punch_damage = punch_damage * d3;
			kick_damage = kick_damage * d3;
			kick2_damage = kick2_damage * d3;
			focus_damage = focus_damage * d3;
			throw_damage = throw_damage * d3;
			slash_punch_damage = slash_punch_damage * d3;
			grab_punch_damage = grab_punch_damage * d3;
			smash_damage = smash_damage * d3;
			stun_damage = stun_damage * d3;

			speed = new Vector2(speed.x * Global.difficulty_hard_move_coeff, speed.y * Global.difficulty_hard_move_coeff);
			combo_cooldowns = new Vector3(combo_cooldowns.x * Global.difficulty_hard_cooldown_coeff, combo_cooldowns.y * Global.difficulty_hard_cooldown_coeff, combo_cooldowns.z * Global.difficulty_hard_cooldown_coeff);
			break;
		}

		this.reaction_time_coeff = reaction_time_coeff;

		if(ai != null)
		{
			ai.SetActionCooldown(reaction_time_coeff);
		}

		current_life = life;
		controls_activated = true;

		// An enemy waiting for another's death starts in REPULSE. Update returns it to
		// ai_behavior_type once that enemy dies.
		if(wait_enemy_death != null && ai != null)
		{
			ai.SetState(AI.BehaviorState.REPULSE);
		}
		
		init_done = true;
	}
	
	/// <summary>
	/// Rebuilds the AI from scratch, so any forced state or current action held by the previous AI
	/// object is lost.
	/// </summary>
	public void ChangeAI(AI.Type type, AI.BehaviorState behavior)
	{
		ai_type = type;
		ai_behavior_type = behavior;
		ai = new AI(ai_type, ai_behavior_type);
		ai.SetActionCooldown(reaction_time_coeff);
	}

	/// <summary>
	/// When set, Update runs UpdateHuman instead of UpdateAI. last_input and last_input_dir buffer
	/// a press made near the end of punch_lock_cooldown.
	/// </summary>
	private bool is_player = false;
	private Rewired.Player rewired_player;
	private int last_input_dir = 0;
	private string last_input = string.Empty;
	
	/// <summary>
	/// Binds the Rewired player named "Player" plus the index. DeactivatePlayerControls and
	/// CheckPlayer clear is_player, and CheckPlayer also notifies the GameManager.
	/// </summary>
	public void ActivatePlayerControls(int controller)
	{
		input_controller = controller;
		rewired_player = Rewired.ReInput.players.GetPlayer("Player" + controller);
		is_player = true;
	}
	
	public void DeactivatePlayerControls()
	{
		is_player = false;
	}

	/// <summary>
	/// Gates run in this order: dead bodies only finish their death animation, and out-of-battle or
	/// cinematic enemies only animate. Then the fade, dead_time, corpse handling and the boss-death
	/// retreat may each end the frame before base.Update. After it come the waiting and spawn
	/// gates, the per-frame timers and the explosion, and finally UpdateHuman or UpdateAI.
	/// </summary>
	protected override void Update()
	{
		// Automatic deactivation when dead
		if(dead)
		{
			// DoDeath fires only after a death animation has played to its end and the body has
			// stopped sliding. death_activated keeps later frames from running it twice.
			if(anim_info.IsName("Dead") || anim_info.IsName("DeadStab") || anim_info.IsName("DeadSlice") || anim_info.IsName("TakeFatalityHead") || anim_info.IsName("TakeFatalityThroat") || anim_info.IsName("TakeFatalityThrow"))
			{
				if(anim_info.normalizedTime >= 1f && slide_speed == 0f)
				{
					DoDeath();
				}
			}
			return;
		}
		else if(GameManager.scene_time < 0.01f || GameManager.scene_transition) // Out of battle
		{
			// Animation
			ground_box_rigidbody2D.velocity = Vector2.zero;
			
			// Out of battle (the scene has just started or is in transition), the enemy is held
			// still and only animated.
			Animate();

			return;
		}
		else if(cinematic_only)
		{
			// Cinematic-only enemies are removed as soon as the camera is free and the first
			// player is no longer waiting.
			if(!CameraFollowing.locked && !GameManager.GetFirstPlayer().IsWaiting(false))
			{
				ForceDestroy();
				return;
			}

			Animate();

			return;
		}
		else if(current_life <= 0f && ((freeze_cooldown > 0f) || (struck && attackers.Count > 0 && !invincible)) || !sprite_renderer.enabled)
		{
			// The condition reads as (dying and (frozen, or struck with attackers while not
			// invincible)) or sprite hidden. So a hidden enemy skips all logic whatever its life.
			return;
		}
		
		float delta = GameManager.delta;

		// Alpha drops by GameManager.delta each frame, so a fully opaque sprite vanishes after
		// about one second of game time, and the object is then destroyed.
		if(disappear)
		{
			Color c = sprite_renderer.color;

			if(c.a - delta <= 0f)
			{
				ForceDestroy();
				return;
			}

			sprite_renderer.color = new Color(c.r, c.g, c.b, c.a - delta);
		}
		
		// Bosses never use this timer. On expiry, a body still sampled or in Dying gets two more
		// seconds. Otherwise dead is cleared and Deactivate runs, retrying in 0.1 s steps until a
		// slice or fatality animation reaches its end.
		if(dead_time > 0f && grounded && char_name != Character.Name.BOSS)
		{
			dead_time -= delta;

			if(dead_time <= 0f)
			{
				if(sampled || anim_info.IsName("Dying"))
				{
					// Waits before dying
					dead_time = 2f;
				}
				else
				{
					dead = false;

					if(anim_info.IsName("DeadSlice") || anim_info.IsName("TakeFatalityHead") || anim_info.IsName("TakeFatalityThroat") || anim_info.IsName("TakeFatalityThrow"))
					{
						if(anim_info.normalizedTime >= 1f)
						{
							Deactivate();
						}
						else // Waits for the end of the animation
						{
							dead_time = 0.1f;
						}
					}
					else if(!anim_info.IsName("DeadStab"))
					{
						// Quick forced animation to avoid seeing the "breathing" part
						anim.Play("Dead", -1, 0f);
						// Forcing Dead from frame 0 and updating the animator at once applies the
						// pose before Deactivate, so the breathing part of the animation is never
						// shown.
						anim.Update(delta);

						Deactivate();
					}

					return;
				}
			}
		}

		if(current_life <= 0f)
		{
			// The corpse timer pauses while a player is waiting; at zero the body is deactivated.
			if(sample_time > 0f && !GameManager.IsPlayerWaiting())
			{
				sample_time -= delta;

				if(sample_time <= 0f)
				{
					sample_time = 0f;
					Deactivate();
					return;
				}
			}

			// Light deaths and crushed bodies get no further corpse handling.
			if(light_death || crushed)
			{
				return;
			}

			// Destruction if 20m away from the left side of the screen
			if(!GameManager.survival && GameManager.current_scene != "Level 7-3" && type != Global.Tags.ally && transform.position.x < Camera.main.transform.position.x - (GameManager.IsLevelUnzoomed() ? 30f : 20f))
			{
				// Bodies left 20 units behind the camera (30 when the level is unzoomed) are
				// destroyed, unless a left camera limit lies beyond them. Survival, the scene
				// named Level 7-3 and allies are exempt.
				if(CameraFollowing.limit_min == 0f || CameraFollowing.limit_min <= transform.position.x)
				{
					ForceDestroy();
					return;
				}
			}

			if(invincible)
			{
				if(anim_info.IsName("TakeFatalityHead") || anim_info.IsName("TakeFatalityThroat") || anim_info.IsName("TakeFatalityThrow"))
				{
					if(GameManager.IsPlayingFatality())
					{
						// During a fatality the animator runs at 1/timeScale, so the victim moves
						// at normal speed in slow motion: timeScale 0.25 gives speed 4. When delta
						// divided by timeScale would exceed 1, the speed stays at 1.
						if((delta * 1f / Time.timeScale) <= 1f)
						{
							anim.speed = 1f / Time.timeScale;
						}
						else
						{
							anim.speed = 1f;
						}
					}
					else
					{
						anim.speed = 1f;
					}
				}
			}

			// Set up death time
			if(dead_time == 0f && type != Global.Tags.ally && grounded && ai_type != AI.Type.DEAD_BODY)
			{
				// Starts the two-second grace period once, for grounded non-ally bodies other than
				// DEAD_BODY.
				dead_time = 2f;
			}

			if(catched)
			{
				LockControls();
				
				Animate();

				return;
			}
			else if(body_rigidbody2D.isKinematic)
			{
				// A kinematic body not yet in a death pose jumps to the last frame of Dead, or of
				// DeadStab when special is -3, and is then held still.
				if(!anim_info.IsName("Dead") && !anim_info.IsName("DeadStab") && !anim_info.IsName("DeadSlice") && !anim_info.IsName("TakeFatalityHead") && !anim_info.IsName("TakeFatalityThroat") && !anim_info.IsName("TakeFatalityThrow"))
				{
					if(special == -3) 
					{
						anim.Play("DeadStab", -1, 1f);
					}
					else
					{
						anim.Play("Dead", -1, 1f);
					}

					Animate();
				}

				body_rigidbody2D.velocity = Vector2.zero;

				return;
			}
		}
		else if(current_life > 0f && GameManager.boss_death && ai_behavior_type != AI.BehaviorState.CAMP)
		{
			// After a boss dies, every living enemy except CAMP ones drops its combo and
			// straightens up. When a level end point is set, it moves along x away from that point
			// (left when left of it), closes to within 0.5 of its y, and passes 2 as Move's speed
			// argument.
			ResetCombo();

			if(transform.rotation.eulerAngles.z != 0f)
			{
				transform.rotation = Quaternion.Euler(Vector3.zero);
			}

			if(GameManager.level_ended != Vector2.zero)
			{
				float vertical_direction = 0f;
				
				if(ground_box.transform.position.y < GameManager.level_ended.y - 0.5f)
				{
					vertical_direction = 1f;
				}
				else if(ground_box.transform.position.y > GameManager.level_ended.y + 0.5f)
				{
					vertical_direction = -1f;
				}
				
				Move(ground_box.transform.position.x < GameManager.level_ended.x ? -1 : 1, vertical_direction, 2f);
				
				Animate();
			}

			return;
		}
		
		// Necessary call
		base.Update();

		// While a player waits (except in the scene named Level 2-2) or the camera is locked,
		// unhurt enemies walk straight to target_destination, facing their movement, and clear it
		// within 0.1 units. Otherwise they stand, or drift left when flying.
		if((GameManager.IsPlayerWaiting() && GameManager.current_scene != "Level 2-2") || CameraFollowing.locked)
		{
			if(freeze_cooldown != 0f || punched || hited || struck || current_life <= 0f)
			{
				return;
			}

			if(target_destination != Vector2.zero)
			{
				Vector2 pos = ground_box.transform.position;
				Vector2 orientation = new Vector2(target_destination.x - pos.x, target_destination.y - pos.y);
				Vector2 new_move = orientation.normalized;

				Move(new_move.x, new_move.y);

				if(new_move.x != 0f && Mathf.Sign(new_move.x) != dir_x)
				{
					Flip();
				}

				if(Vector2.Distance(pos, target_destination) < 0.1f)
				{
					target_destination = Vector2.zero;
				}
			}
			else
			{
				if(flying)
				{
					Move(-1f, 0f);
				}
				else
				{
					Move(0f, 0f);
				}
			}

			return;
		}
		else if(spawn_waiting)
		{
			// Spawn-waiting punchers swing whenever they are not locked. 80 percent of the time
			// they punch with a combo drawn from 1 to nb_combos + 1 (the int Random.Range excludes
			// its upper bound); otherwise they lock for combo_cooldowns.z.
			if(spawn_waiting_punch && punch_lock_cooldown == 0f)
			{
				if(Random.Range(0f, 1f) > 0.2f)
				{
					punch = 1;
					LaunchPunch(dir_x, false);
					combo = Random.Range(1, nb_combos + 2);
				}
				else
				{
					punch_lock_cooldown = combo_cooldowns.z;
				}
				
			}
			
			return;
		}
		else if(ai.GetState() == AI.BehaviorState.REPULSE)
		{
			// Leaves REPULSE once the awaited enemy is gone or dead.
			if(wait_enemy_death == null || wait_enemy_death.GetLife() == 0f)
			{
				wait_enemy_death = null;
				ai.SetState(ai_behavior_type);
			}
		}

		// A CRS in ZOMBIE state marches at holding_speed (divided by speed.x because Move scales
		// by speed). On each AI check it kicks any hostile character within kick_range ahead. The
		// branch always returns, so no other AI runs.
		if(ai_type == AI.Type.CRS && ai.GetState() == AI.BehaviorState.ZOMBIE)
		{
			if(holding_position != Vector2.zero)
			{
				// Toward the end of the level
				if(holding_speed != 0f)
				{
					Move(holding_speed / speed.x, 0f);

					ai.Update(delta, 0f);

					if(ai.IsChecking() || ai.IsActionChanging())
					{
						List<RaycastHit2D> hit = ThrowRaycast(transform.position, new Vector2(transform.position.x + dir_x * kick_range, transform.position.y), 1 << LayerMask.NameToLayer("GroundHitbox"));
						foreach(RaycastHit2D r in hit)
						{
							Collider2D c = r.collider;

							if(c == null || c.gameObject.GetInstanceID() == ground_box.GetInstanceID())
							{
								continue;
							}

							if(!IsEnemy(c.gameObject))
							{
								continue;
							}

							// The hit collider's parent must have a child named Body that carries
							// the Character.
							GameObject enemy_body = c.gameObject.transform.parent.FindChild("Body").gameObject;
							Character enemy_script = enemy_body.GetComponent<Character>();

							if(enemy_script != null)
							{
								// Characters in the air and still rising are skipped; only
								// grounded or falling ones are kicked.
								if(!enemy_script.grounded && enemy_script.GetComponent<Rigidbody2D>().velocity.y >= 0f)
								{
									continue;
								}
								
								if(enemy_script.GetLife() > 0f || enemy_script.IsPlayer())
								{
									anim.Play("Combo1", -1, 0.1f);
									enemy_script.hard_punched = true;
									enemy_script.HurtHard(new Vector2(ejection_kick_force.x * dir_x, ejection_kick_force.y));
									enemy_script.Damage(kick_damage);
								}
							}
						}
					}
				}
			}
			return;
		}
		
		// An invincible living COP, as during an order, animates at real speed despite slow
		// motion.
		if(invincible && ai_type == AI.Type.COP && current_life > 0f)
		{
			anim.speed = 1f / Time.timeScale;
		}

		if(receive_order_timer > 0f)
		{
			receive_order_timer -= GameManager.delta;

			if(receive_order_timer <= 0f && anim_info.IsName("ReceiveOrder"))
			{
				ReleaseControls();
				ActivateBerserk();
				anim.Play("Idle");
			}
		}

		// When block_time expires, the block ends and controls are freed. CheckBlocking refills it
		// on each frontal hit.
		if(block_time > 0f)
		{
			block_time -= delta;
			
			if(block_time <= 0f)
			{
				EndBlock();
				ReleaseControls();
			}
		}
		
		if(charge_timer > 0f)
		{
			charge_timer -= delta;

			if(charge_timer < 0f)
			{
				target_reached = true;
			}
		}

		// When the ally conversion ends, the enemy stops any ground punch, clears its punch timers
		// and takes ai_behavior_type2. It also restores its original tag and retargets with a
		// fresh player list.
		if(turn_ally_timer > 0f)
		{
			turn_ally_timer -= delta;

			if(turn_ally_timer <= 0f)
			{
				if(ground_punch_char != null)
				{
					StartCoroutine(EndPunchGround(0f));
				}

				punch_cooldown = punch_ground_cooldown = 0f;
				light_berserk = false;
				turn_ally_timer = 0f;
				ai.SetState(ai_behavior_type2);
				ground_box.tag = type = turn_ally_tag;
				FindTargets(true);
				DeactiveBerserkTrail();
			}
		}

		// Timer before the explosion.
		if(explosion_timer > 0f)
		{
			explosion_timer -= delta;

			if(explosion_timer <= 0f)
			{
				// Collects ground hitboxes and collectibles inside Global.drug_explosion_radius
				// around the ground box.
				Collider2D[] detection = Physics2D.OverlapCircleAll(ground_box.transform.position, Global.drug_explosion_radius, 1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Collectible"));

				foreach(Collider2D c in detection)
				{
					Character character = c.transform.parent.GetComponentInChildren<Character>();
					Weapon weapon = c.transform.parent.GetComponentInChildren<Weapon>();

					if(character != null)
					{
						float distance_explosion = Vector2.Distance(ground_box.transform.position, character.ground_box.transform.position);
						// Damage falls off with distance beyond one unit. With
						// drug_explosion_damage 30, a character 3 units away takes 10, and
						// anything within 1 unit takes the full 30.
						float d = Global.drug_explosion_damage / (distance_explosion > 1f ? distance_explosion : 1f);

						// Non-player characters within body_explosion_radius are blown apart
						// instead of hurt, except allies in the scene named Level 2-1. dir_char
						// points from the character toward this enemy.
						if(distance_explosion < Global.body_explosion_radius && !character.IsPlayer() && (character.type != Global.Tags.ally || GameManager.current_scene != "Level 2-1"))
						{
							int dir_char = (int)Mathf.Sign(ground_box.transform.position.x - character.ground_box.transform.position.x);

							// Apply body or dismember
							character.ExplodeWithWeapon(dir_char);
						}
						else
						{
							character.HurtExplosion(ground_box.transform.position, Global.drug_explosion_ejection);
							character.Damage(d);
						}
					}
					else if(weapon != null && weapon != this && weapon.GetLife() > 0f)
					{
						// Weapons in range that are not explosives are destroyed outright.
						if(weapon.type != Weapon.Type.EXPLOSIVE)
						{
							weapon.TakeFullDamage();
						}
					}
				}

				transform.rotation = Quaternion.Euler(Vector3.zero);
				Shake(CameraShake.ShakeType.EXPLOSION);
				GameManager.camera_zoom.Pulse(null);

				// The exploding enemy itself is blown apart last, facing the opposite way to its
				// current direction.
				ExplodeWithWeapon(-dir_x);
			}
		}

		if(is_player)
		{
			UpdateHuman();
		}
		else
		{
			UpdateAI();
		}
	}
	
	/// <summary>
	/// Runs after Character.LateUpdate. It keeps the hint canvas two orders below the sprite,
	/// spawns the trail snapshot, and tints the sprite while the explosion countdown runs.
	/// </summary>
	protected override void LateUpdate()
	{
		base.LateUpdate();

		if(player_hint != null)
		{
			player_hint.canvas_parent.sortingOrder = sprite_renderer.sortingOrder - 2;
		}
		
		// Fire effect
		if(trail_object != null && trail_sprite != null)
		{
			// A coroutine starts every frame, and each applies its snapshot 0.03 s later, so the
			// trail shows where the sprite was a few frames earlier.
			StartCoroutine(DoTrailEffect());
		}

		// Tinting
		if(explosion_timer > 0f)
		{
			if(explosion_tint_timer > 1f)
			{
				explosion_tint_timer = 1f;
				explosion_tint_dir = -1;
			}
			else if(explosion_tint_timer < 0f)
			{
				explosion_tint_timer = 0f;
				explosion_tint_dir = 1;
			}
			else
			{
				// The tint oscillates between 0 and 1 and speeds up as the countdown falls. The
				// rate is multiplied by wait_before_explosion / explosion_timer, so at half the
				// time left it pulses twice as fast. Green and blue drop with the tint, reddening
				// the sprite.
				explosion_tint_timer += GameManager.delta * explosion_tint_dir * (Global.wait_before_explosion / explosion_timer);
			}

			Color c = sprite_renderer.color;
			sprite_renderer.color = new Color(1f, 1f - explosion_tint_timer, 1f - explosion_tint_timer, c.a);
		}
	}

	/// <summary>
	/// Captures position, sprite and sorting order before waiting, so the trail copies an older
	/// frame. It stops if the trail was destroyed during the wait.
	/// </summary>
	private IEnumerator DoTrailEffect()
	{
		Vector2 pos = transform.position;
		Sprite s = sprite_renderer.sprite;
		int sorting_order = GetComponent<Renderer>().sortingOrder - 1;

		yield return new WaitForSeconds(0.03f);

		if(trail_object == null || trail_sprite == null)
		{
			yield break;
		}

		trail_object.transform.position = pos;
		trail_object.transform.localScale = Vector3.one;
		trail_sprite.sprite = s;
		trail_object.GetComponent<Renderer>().sortingOrder = sorting_order;
	}

	/// <summary>
	/// Reads the bound controller. Stick axes, or the direction buttons when the stick is idle,
	/// become digital -1, 0 or 1, and a press near the end of the attack lock is buffered. Punch,
	/// Kick and Grab then map to type-specific moves before the enemy moves.
	/// </summary>
	private void UpdateHuman()
	{
		// Can't Update the human
		if(!IsInputAvailable()) return;
		
		// This enemy is going to be a player drone
		Vector2 new_move = new Vector2(rewired_player.GetAxis("Horizontal"), rewired_player.GetAxis("Vertical"));

		// Fallback on the buttons when the joystick is idle
		if(new_move == Vector2.zero)
		{
			// Opposite buttons cancel each other: Left and Right together give 0.
			new_move = new Vector2((rewired_player.GetButton("Left") ? -1 : 0) + (rewired_player.GetButton("Right") ? 1 : 0), (rewired_player.GetButton("Down") ? -1 : 0) + (rewired_player.GetButton("Up") ? 1 : 0));
		}

		// === HORIZONTAL ===

		float value_horizontal = new_move.x;

		// Values inside the calibration dead zone are cleared. Anything not beyond joystick_cap
		// also becomes 0, so movement is fully on or off.
		if(value_horizontal > 0f && value_horizontal < Global.calibration || value_horizontal < 0f && value_horizontal > -Global.calibration)
		{
			value_horizontal = 0f;
		}

		if(value_horizontal > Global.joystick_cap)
		{
			horizontal = 1f;
		}
		else if(value_horizontal < -Global.joystick_cap)
		{
			horizontal = -1f;
		}
		else
		{
			horizontal = 0f;
		}
		
		// === VERTICAL ===

		float value_vertical = new_move.y;
		
		if(value_vertical > 0f && value_vertical < Global.calibration || value_vertical < 0f && value_vertical > -Global.calibration)
		{
			value_vertical = 0f;
		}
		
		if(value_vertical > Global.joystick_cap)
		{
			vertical = 1f;
		}
		else if(value_vertical < -Global.joystick_cap)
		{
			vertical = -1f;
		}
		else
		{
			vertical = 0f;
		}
			
		// Stored input
		int new_dir_x = Mathf.FloorToInt(horizontal);

		// During the last Global.input_comfort seconds of punch_lock_cooldown, the latest button
		// press and direction are remembered.
		if(punch_lock_cooldown > 0f && punch_lock_cooldown < Global.input_comfort)
		{
			if(rewired_player.GetButtonDown("Punch"))
			{
				last_input = "Punch";
			}
			else if(rewired_player.GetButtonDown("Kick"))
			{
				last_input = "Kick";
			}
			else if(rewired_player.GetButtonDown("Grab"))
			{
				last_input = "Grab";
			}
		}

		if(punch_lock_cooldown > 0f && punch_lock_cooldown < Global.input_comfort && new_dir_x != 0)
		{
			last_input_dir = new_dir_x;
		}

		// Check input from storage
		if(punch_lock_cooldown == 0f)
		{
			// When the lock ends, the buffered direction flips the enemy (unless punch is
			// negative). A buffered Punch is performed before the buffer is cleared.
			if(last_input_dir != 0)
			{
				if(dir_x != last_input_dir && punch >= 0)
				{
					Flip();
				}

				last_input_dir = 0;
			}

			if(last_input == "Punch")
			{
				DoPunch(new_dir_x);
			}

			last_input = string.Empty;
		}

		// Button detection
		if(rewired_player.GetButtonDown("Punch") && !focus)
		{
			DoPunch(new_dir_x);
		}
		else if(rewired_player.GetButtonDown("Kick") && punch == 0 && weapon == null)
		{
			// Kick works only when not punching and unarmed, and triggers each type's own action.
			// That is a special for bag and distraction types, a charge for rushers, gas, a jump,
			// or a forward dash for SOLDIER.
			if(ai_type == AI.Type.WAITER || ai_type == AI.Type.CHEMIST || ai_type == AI.Type.RIOT_GIRL || ai_type == AI.Type.SOLDIER_FEMALE || ai_type == AI.Type.JUNKIE)
			{
				DoSpecial();
			}
			else if(ai_type == AI.Type.FREAK || ai_type == AI.Type.THUG || ai_type == AI.Type.CRS || ai_type == AI.Type.DEALER || ai_type == AI.Type.TRAMP || ai_type == AI.Type.SPECIAL_FORCE)
			{
				Charge();
			}
			else if(ai_type == AI.Type.CONDUCTOR)
			{
				LaunchGas();
			}
			else if(ai_type == AI.Type.GYPSY)
			{
				LaunchJump();
			}
			else if(ai_type == AI.Type.SOLDIER && punch == 0)
			{
				Dash(new Vector2(dash_speed.x * dir_x, 0f));
			}
		}
		else if(rewired_player.GetButtonDown("Grab"))
		{
			// Grab throws a held character first. Otherwise a weapon-capable enemy tries to pick a
			// weapon up, then grabs if still unarmed, or throws the weapon as a JUNKIE. Blocking
			// is also tried when the enemy is grounded and free.
			if(grab_char_script != null)
			{
				StartCoroutine(LaunchThrow());
			}
			else if(can_take_weapon)
			{
				if(weapon == null)
				{
					Weapon w = PickWeapon(true);
					if(w != null)
					{
						weapon = w;
						AnimateWeapon();
					}
				}
				
				if(weapon == null && can_grab)
				{
					last_control = new Vector2(dir_x, 0f);
					
					LaunchGrab();
				}
				else if(weapon != null && ai_type == AI.Type.JUNKIE)
				{
					LaunchThrowWeapon();
				}
			}
			
			if(can_block && grab_char_script == null && throwing == 0 && weapon == null && grounded)
			{
				if(IsInputAvailable() || blocking)
				{
					Block();
					
					block_time = block_time_max;
				}
			}
		}
		
		Move((int)horizontal, (int)vertical);
	}

	/// <summary>
	/// Picks the punch variant in priority order: punch the held character, punch the lying one,
	/// continue the combo, BRATVA's focus or kick, or a final kick. With no combos and no weapon,
	/// only a ground punch is possible.
	/// </summary>
	private void DoPunch(int new_dir_x)
	{
		if(nb_combos >= 0 || weapon != null || (grab_char_script != null && grab_punch_max > 0))
		{
			// Grounded PUNCH
			if(grab_char_script != null)
			{
				LaunchPunchGrab();
			}
			else if(ground_punch_char != null)
			{
				LaunchPunchGround(ground_punch_char, true);
			}
			else if(combo < nb_combos)
			{
				LaunchPunch(new_dir_x);
			}
			else if(berserk && ai_type == AI.Type.BRATVA)
			{
				focus = true;
				focus_charged = true;
			}
			else if(ai_type == AI.Type.BRATVA)
			{
				combo = 0;
				punch = 2;
			}
			else
			{
				LaunchKick(new_dir_x, 1);
			}
		}
		else if(ground_punch_char != null && nb_punch_ground_max > 0)
		{
			LaunchPunchGround(ground_punch_char, true);
		}
	}

	/// <summary>
	/// BRATVA's kick is encoded as combo 0 with punch 2; other types launch their first kick.
	/// </summary>
	private void DoKick(int new_dir_x)
	{
		if(ai_type == AI.Type.BRATVA)
		{
			combo = 0;
			punch = 2;
		}
		else
		{
			LaunchKick(new_dir_x, 1);
		}
	}

	/// <summary>
	/// Runs the AI side each frame. It revalidates targets on a timer, walks to a sought weapon,
	/// and handles allies and pigs. ManageAI runs when the enemy is grounded with a target. The
	/// shared timers for punches, focus, specials, detection, shock and mocking follow, then
	/// off-screen recovery.
	/// </summary>
	private void UpdateAI()
	{
		float delta = GameManager.delta;

		target_check_cooldown -= delta;

		if(target_check_cooldown <= 0f)
		{
			// A target is replaced when missing, dead, or knocked down and not forced. Losing a
			// forced target ends the forced berserk, except for BRATVA, whose EndBerserk kills it.
			if(target_script == null || target_script.GetLife() == 0f || (target_script.punched && !target_forced))
			{
				if(target_forced && ai_type != AI.Type.BRATVA)
				{
					EndBerserk();
					target_forced = false;
				}
				
                // Bias, but allows companions to react properly
				UpdateTargets(nb_punch_ground_max > 0 && punch >= 0);
			}
			
		   	target_check_cooldown = target_check_cooldown_max + Random.Range(0f, 0.5f);

			// AI
			if(controls_activated && target_destination == Vector2.zero && ai_type != AI.Type.PIG)
			{
				// With no candidates, the list is rebuilt without re-reading players. Otherwise
				// the nearest valid target is reselected, unless one is forced.
				if(targets.Count == 0)
				{
					FindTargets(false);
				}
				else
				{
					if(!target_forced)
					{
						UpdateTargets(nb_punch_ground_max > 0 && punch >= 0);
					}
				}
			}
		}
		
		// Find a weapon on the ground
		if(seek_weapon != null)
		{
			// The search is abandoned when the weapon is destroyed, held by an enemy-tagged owner,
			// out of time, or within 0.3 units.
			if(seek_weapon.GetLife() == 0f)
			{
				seek_weapon = null;
			}
			else if(seek_weapon.GetOwner() != null && seek_weapon.GetOwner().IsEnemyTag())
			{
				seek_weapon = null;
			}
			else
			{
				seek_weapon_timer -= delta;

				if(seek_weapon_timer <= 0f)
				{
					seek_weapon = null;
				}
				else
				{
					Vector2 pos = ground_box.transform.position;
					Vector2 weapon_pos = seek_weapon.ground_box.transform.position;

					// Go to the weapon location
					if(Vector2.Distance(pos, weapon_pos) < .3f)
					{
						seek_weapon = null;
					}
					else
					{
						Vector2 new_move = new Vector2(weapon_pos.x - pos.x, weapon_pos.y - pos.y);

						// Each axis steers proportionally under one unit and at full input beyond
						// it, with dead zones of 0.2 horizontally and 0.05 vertically. A weapon
						// 0.5 to the right and 2 up gives Move(0.5, 1). The return below skips all
						// other AI while seeking.
						Move(Mathf.Abs(pos.x - weapon_pos.x) > .2f ? (Mathf.Abs(new_move.x) < 1f ? new_move.x : Mathf.Sign(new_move.x)) : 0f, Mathf.Abs(pos.y - weapon_pos.y) > .05f ? (Mathf.Abs(new_move.y) < 1f ? new_move.y : Mathf.Sign(new_move.y)) : 0f);
					}
				}
			}

			return;
		}
		// Lets the target finding work
		else if(controls_activated && !punched && !ejected)
		{
			// Waking up allies
			if(type == Global.Tags.ally && !RiotManager.ally_fly)
			{
				// Check allies follow player
				if(targets.Count == 0 || (target_script != null && Vector2.Distance(target_script.ground_box.transform.position, ground_box.transform.position) > 3f))
				{
					// Allies with no target, or a target more than 3 units away, follow the
					// player. ZOMBIE allies only turn to face the player when not punching.
					if(ai.GetState() != AI.BehaviorState.ZOMBIE)
					{
						FollowPlayer();
					}
					else if(can_flip && player_target_script != null)
					{
						float distance_x = player_target_script.ground_box.transform.position.x - transform.position.x;

						if(punch == 0 && Mathf.Sign(dir_x) != Mathf.Sign(distance_x))
						{
							Look((int)-Mathf.Sign(distance_x));
						}
					}
				}
			}
			// Renegade pigs start wandering in the area they were spawned and running after people
			else if(type == Global.Tags.neutral && ai_type == AI.Type.PIG && center_pos != Vector2.zero && punch == 0)
			{
				// Neutral pigs cycle around center_pos. FLEE walks forward at half speed for 3 s,
				// then SEEK walks back for up to 5 s. Reaching within 0.5 of the anchor turns SEEK
				// into STAY until the next flee.
				Vector2 pos = ground_box.transform.position;

				// Classic follow mode when attacking, even without detection
				if(ai.GetAction() == AI.Action.SEEK &&  Vector2.Distance(pos, center_pos) < .5f)
				{
					ai.SetAction(AI.Action.STAY);
				}

				// Waiting time between two actions
				waiting_time -= delta;

				if(waiting_time <= 0f)
				{
					if(ai.GetAction() == AI.Action.FLEE)
					{
						waiting_time = 5f;
						ai.SetAction(AI.Action.SEEK);
					}
					else if(ai.GetAction() == AI.Action.STAY || ai.GetAction() == AI.Action.SEEK)
					{
						waiting_time = 3f;
						ai.SetAction(AI.Action.FLEE);
					}
				}
				
				// Charging
				if(ai.GetAction() == AI.Action.SEEK)
				{
					// Moves at full input toward the anchor on each axis, stopping that axis
					// within 0.2 units.
					float h = Mathf.Abs(center_pos.x - pos.x) < .2f ? 0f : Mathf.Sign(center_pos.x - pos.x);
					float v = Mathf.Abs(center_pos.y - pos.y) < .2f ? 0f : Mathf.Sign(center_pos.y - pos.y);

					Move(h, v);
				}
				// Fleeing or doing nothing
				else if(ai.GetAction() == AI.Action.FLEE)
				{
					Move(dir_x, 0f, 0.5f);
				}
				else
				{
					Move(0f, 0f);
				}
			}
		}
		// Check allies follow player
		else if(type == Global.Tags.ally && ai.GetState() != AI.BehaviorState.ZOMBIE && !is_visible)
		{
			// Off-screen allies that are hurt or locked still try to rejoin the player.
			FollowPlayer();
		}

		if(GameManager.boss_death)
		{
			return;
		}

		// Check for destruction purposes
		Vector3 camera = Camera.main.WorldToViewportPoint(ground_box.transform.position);

		// Enemies sent above the top of the view by a hard punch are removed once invisible.
		if(camera.y > 1f && !is_visible && hard_punched)
		{
			ForceDestroy();
			return;
		}

		bool ai_handled = false;

		if(GetLife() > 0f)
		{
			// The AI runs only for a living enemy that has controls, is a CRAZY_KNIFE, or is
			// holding a grabbed character it can still punch. It must also be grounded and
			// standing.
			if(controls_activated || ai_type == AI.Type.CRAZY_KNIFE || ((grab_punch_max > 0) && throwing == 0 && grab_char_script != null))
			{
				if(grounded && !punched)
				{
					if(target_ground != null)
					{
						ManageAI();
					}
					else
					{
						// Prevent losing a target
						if(!is_visible && !IsBoss() && !spawn_waiting && !spawn_waiting_punch && wait_enemy_death == null && type != Global.Tags.passive && type != Global.Tags.ally && type != Global.Tags.neutral && ai_behavior_type != AI.BehaviorState.PASSIVE && ai_behavior_type != AI.BehaviorState.ZOMBIE)
						{
							// Wrong way
							if((transform.position.x < Camera.main.transform.position.x && dir_x == -1) || (transform.position.x > Camera.main.transform.position.x && dir_x == 1))
							{
								// Without a ground target, an invisible hostile enemy walks toward
								// the camera centre and rebuilds its targets when facing away from
								// it. Passive, neutral, zombie, boss and waiting enemies just
								// stand; allies are left to FollowPlayer.
								FindTargets();
							}

							Move(transform.position.x < Camera.main.transform.position.x ? 1 : -1, 0f);
						}
						else if(type != Global.Tags.ally)
						{
							Move(0f, 0f);
						}
						
						UpdateTargets();
					}

					ai_handled = true;
				}
			}
		}

		// Knocked-back enemies beyond screen_limit lose horizontal speed, so they stop just
		// outside the view. Bosses are exempt.
		if(!ai_handled && punched && (camera.x > screen_limit || camera.x < (1f - screen_limit)) && !IsBoss())
		{
			ground_box_rigidbody2D.velocity = new Vector2(0f, ground_box_rigidbody2D.velocity.y);
			body_rigidbody2D.velocity = new Vector2(0f, body_rigidbody2D.velocity.y);

			ai_handled = true;
		}

		if(!ai_handled)
		{
			// A SOLDIER_FEMALE in her special ends it early, jumping to its last frames once the
			// target is within kick_range. Other unhandled enemies are set to STAY, except passive
			// pigs.
			if(ai_type == AI.Type.SOLDIER_FEMALE && special == 1 && !focus && anim_info.IsName("Special") && target_ground != null)
			{
				target_distance = Vector2.Distance(transform.position, target_ground.transform.position);

				if(target_distance < kick_range)
				{
					EndSpecial();
					anim.Play("Special", -1, 0.95f);
				}
			}
			else if(ai.GetAction() != AI.Action.STAY)
			{
				if(ai_type != AI.Type.PIG || ai.GetState() != AI.BehaviorState.PASSIVE)
				{
					ai.SetAction(AI.Action.STAY);
					ai.IsActionChanging();
				}
			}
		}

		// Prevent turning when attacking
		if(can_flip && controls_activated && grounded && !punched && punch == 0 && slide_speed == 0f && !focus && punch_lock_cooldown == 0f)
		{
			// Enemies turn to face the target only when idle, with no punch, slide, focus or lock.
			// Passive and zombie enemies instead face their movement.
			if(target_script != null && target_ground != null && ai.GetState() != AI.BehaviorState.PASSIVE && ai.GetState() != AI.BehaviorState.ZOMBIE)
			{
				float posx = target_ground.transform.position.x - transform.position.x;

				if(Mathf.Sign(dir_x) != Mathf.Sign(posx))
				{
					Look((int)-Mathf.Sign(posx));
				}
			}
			else if(ai.GetState() == AI.BehaviorState.PASSIVE || ai.GetState() == AI.BehaviorState.ZOMBIE)
			{
				if(move.x != 0f && Mathf.Sign(move.x) != dir_x)
				{
					Look((int)Mathf.Sign(dir_x));
				}
			}
		}

		// Delay to give the final hit to send the target
		if(punch_cooldown > 0f)
		{
			// The pending attack is dropped while mocking or while the target vomits. Otherwise
			// ActivatePunch fires at zero if the attack lock is free. A BRATVA that has just
			// reached its last combo step schedules focus after combo_cooldowns.x plus
			// kick1_cooldown.
			if(anim_info.IsName("Mock") || (target_script != null && target_script.anim_info.IsName("Vomit")))
			{
				punch_cooldown = 0f;
			}
			else
			{
				punch_cooldown -= delta;
				
				if(punch_cooldown <= 0f)
				{
					punch_cooldown = 0f;

					if(punch_lock_cooldown == 0f)
					{
						ActivatePunch();

						if(ai_type == AI.Type.BRATVA && combo == nb_combos)
						{
							focus_cooldown = combo_cooldowns.x + kick1_cooldown;
						}
					}
				}
			}
		}
		
		// Delay to give the last hit to focus
		if(focus_cooldown > 0f)
		{
			focus_cooldown -= delta;

			if(focus_cooldown <= 0f)
			{
				focus_cooldown = 0f;
				focus = true;
				focus_charged = true;
			}
		}

		if(ai_type == AI.Type.BRATVA)
		{
			// Drugs!
			if(current_life > 0f && !berserk && special_time > 0f)
			{
				// BRATVA uses special_time as a repeating injection timer while not berserk. On
				// expiry it drops any weapon and starts its special if free, then rolls a new
				// interval between special_time_max.x and y.
				special_time -= delta;
				
				if(special_time <= 0f)
				{
					if(controls_activated && grounded && punch_lock_cooldown == 0f)
					{
						if(weapon != null)
						{
							weapon.Release();
							weapon = null;
							AnimateWeapon();
						}
						
						DoSpecial();
					}

					special_time = Random.Range(special_time_max.x, special_time_max.y);
				}
			}
		}
		else if(special_time > 0f)
		{
			// For other types, special_time only counts down to zero as a cooldown.
			special_time -= delta;
			
			if(special_time <= 0f)
			{
				special_time = 0f;
			}
		}

		// Small delay before punching on the ground, otherwise nobody can dodge it
		if(punch_ground_cooldown > 0f)
		{
			punch_ground_cooldown -= delta;
			if(punch_ground_cooldown <= 0f)
			{
				// Preserve enemy activity to avoid combo loss
				if(punch_lock_cooldown <= 0f)
				{
					punch_ground_cooldown = 0f;
					
					ActivatePunchGround();
				}
				else
				{
					// A ground punch that falls due during an attack lock is retried on the next
					// frame.
					punch_ground_cooldown = 0.001f;
				}
			}
		}
		
		// Detection of other squad enemies
		if(controls_activated && detection_cooldown > 0f)
		{
			detection_cooldown -= delta;

			if(detection_cooldown <= 0f)
			{
				detection_cooldown = detection_cooldown_max;
				
				// Add squad effect
				if(ai_type == AI.Type.GUARD)
				{
					// GUARDs spread their own action to nearby squad members. Other types hold
					// back when a nearby teammate is busy.
					AI.Action action = ai.GetAction();

					if(action != AI.Action.STAY)
					{
						DetectSquad(action);
					}
				}
				else
				{
					// Follow the first enemy you see
					DetectCloseEnemies();
				}
			}
		}

		// Shocked
		if(shocked_cooldown > 0f)
		{
			shocked_cooldown -= delta;
			
			// While shocked and alive, the enemy stays locked; if it can take damage, it replays
			// the end of Hit and is released. At expiry the forced ZOMBIE state is cancelled, and
			// controls return if the enemy is grounded, standing and not frozen.
			if(current_life > 0f)
			{
				LockControls();
				
				if(CanTakeDamage(this, true))
				{
					anim.Play("Hit", -1, .75f);
	
					ReleaseControls();
				}

				if(shocked_cooldown <= 0f)
				{
					ai.CancelStateForced();
					
					if(grounded && !punched && freeze_cooldown == 0f)
					{
						struck = false;
						ReleaseControls();
					}
				}
			}
		}
		
		if(controls_activated && mock_cooldown > 0f)
		{
			mock_cooldown -= delta;

			if(mock_cooldown <= 0f)
			{
				mock_cooldown = 0f;
			}
		}
		
		// Holding is recomputed every frame. A hold that continues while the enemy is off screen
		// releases the grabbed character.
		holding = (grab_char_script != null && !focus && throwing == 0);

		if(holding && !is_visible)
		{
			holding = false;
			
			ResetGrab(true);
		}
		
		// Bring back enemies stuck out of the screen
		if(type != Global.Tags.neutral && ai.GetState() != AI.BehaviorState.REPULSE && !IsBoss() && !spawn_waiting)
		{
			if(ai_behavior_type != AI.BehaviorState.ZOMBIE && ai.GetState() != AI.BehaviorState.REPULSE && !punched)
			{
				// After 2 s off screen in Idle or Walk, a non-boss hostile is pushed back toward
				// the view. Resetting to 1 makes the next push come one second later, and the
				// return skips the reset below while the enemy stays off screen.
				if(camera.x < 0f || camera.x > 1f)
				{
					if(anim_info.IsName("Idle") || anim_info.IsName("Walk"))
					{
						if(ai_type != AI.Type.CRAZY_KNIFE)
						{
							out_of_screen_time += delta;

							if(out_of_screen_time >= 2f)
							{
								ReleaseControls();
								Move(camera.x < 0f ? 1 : -1, 0f);

								out_of_screen_time = 1f;
							}

							return;
						}
					}
				}
			}

			if(out_of_screen_time > 0f)
			{
				out_of_screen_time = 0f;
			}
		}
	}

	/// <summary>
	/// Parameterless wrapper around DoFlip, keeping the CRS guard of the override.
	/// </summary>
	private void DoFlipEnemy()
	{
		DoFlip();
	}

	/// <summary>
	/// A CRS cannot turn while hurt, locked, sliding or blocking.
	/// </summary>
	public override void DoFlip()
	{
		if(ai_type == AI.Type.CRS)
		{
			if(hited || struck || punch_lock_cooldown > 0f || sliding || blocking)
			{
				return;
			}
		}
		
		base.DoFlip();
	}

	/// <summary>
	/// A CRS wearing its helmet turns every hit into a block; without the helmet, the block ends. A
	/// DOG hit hard out of a run drops its run, grab, charge and jump.
	/// </summary>
	public override void Hurt(Vector2 ejection_force, bool real, bool light = false, bool force = false)
	{
		base.Hurt(ejection_force, real, light, force);

		// CRS keeps blocking while its helmet holds
		if(ai_type == AI.Type.CRS)
		{
			focus = false;
			
			if(has_helmet_armor)
			{
				hited = struck = false;
				
				blocking = true;
			}
			else
			{
				blocking = false;
			}
		}
		else if(ai_type == AI.Type.DOG && ejection_force != Vector2.zero && !light)
		{
			CancelRun();
			grab = false;
			charge = 0;
			jump = false;
		}
	}

	public override void HurtAirFall(Vector2 force)
	{
		// A marching CRS in ZOMBIE state ignores air falls.
		if(ai_type == AI.Type.CRS && ai.GetState() == AI.BehaviorState.ZOMBIE)
		{
			return;
		}

		base.HurtAirFall(force);
	}

	/// <summary>
	/// Convenience overload; it still requires a valid target that can take damage.
	/// </summary>
	public void ActivatePunch()
	{
		ActivatePunch(false);
	}

	// Punch activation
	public void ActivatePunch(bool force)
	{
		// Unless forced, the strike needs controls, visibility and a target that can take damage.
		// A line cast from the ground box covers the reach: kick_range on the last combo step,
		// punch_range otherwise, plus the weapon's range or shoot_range, signed by facing. Facing
		// left with punch_range 1 and weapon range 0.5 gives -1.5. Only the first collider with
		// the target's tag that is an enemy triggers the attack.
		if(!force)
		{
			if(!controls_activated || !is_visible || target_script == null || !target_script.CanTakeDamage(this))
			{
				return;
			}
		}
		
		nb_punch_hold = 0;
		nb_weapon_hold = 0;

		Vector2 pos = ground_box.transform.position;

		range = dir_x * ((combo == nb_combos ? kick_range : punch_range) + (weapon != null ? (weapon.IsGun() ? weapon.shoot_range : weapon.range) : 0f));

		RaycastHit2D[] ray = Physics2D.LinecastAll(pos, new Vector2(pos.x + range, pos.y), 1 << LayerMask.NameToLayer("GroundHitbox"));
		foreach(RaycastHit2D r in ray)
		{
			if(r.collider == null || r.collider.gameObject.tag != target_ground.tag || !IsEnemy(r.collider.gameObject))
			{
				continue;
			}

			// We got one!
			ai.SetAction(AI.Action.STAY);

			// Random extra combo step
			if(ai_type == AI.Type.HENCHMAN || ai_type == AI.Type.COP)
			{
				// HENCHMAN and COP skip a combo step 20 percent of the time.
				if(combo < nb_combos && Random.Range(0f, 1f) > 0.8f)
				{
					combo++;
				}
			}
			
			// REPULSE enemies and zombie PORTERs only kick, and a berserk BRATVA focuses. An
			// unarmed enemy at the end of its combo kicks, with BRATVA using its second kick.
			if((ai_type == AI.Type.PORTER && ai.GetState() == AI.BehaviorState.ZOMBIE) || ai.GetState() == AI.BehaviorState.REPULSE)
			{
				LaunchKick(dir_x);
			}
			else if(berserk && ai_type == AI.Type.BRATVA)
			{
				focus = true;
				focus_charged = true;
			}
			else if(combo >= nb_combos && weapon == null)
			{
				if(combo == nb_combos && ai_type == AI.Type.BRATVA)
				{
					LaunchKick(dir_x, 2);
				}
				else
				{
					LaunchKick(dir_x);
				}
			}
			else
			{
				// Skips the previous combos if attacking with a weapon
				if(combo == nb_combos || nb_combos == -1)
				{
					// An armed enemy at its last combo step, or one without combos, restarts at
					// combo -1, so LaunchPunch begins the weapon chain again. A BOSS2 close to its
					// target instead keeps the final step and leaves without reloading
					// punch_cooldown.
					if(weapon != null)
					{
						if(ai_type == AI.Type.BOSS2 && target_front_close)
						{
							punch = 1;
							combo = nb_combos;
							
							break;
						}

						combo = -1;
					}
				}

				LaunchPunch(dir_x);
			}

			punch_cooldown = punch_cooldown_max;

			break;
		}
	}

	// Double punch with weapon hold
	protected void PunchHold()
	{
		// The counter is incremented before the test. With nb_punch_hold_max 3, the first two
		// calls replay the weapon punch 0.2 of normalized time earlier, and the third does
		// nothing.
		if(++nb_punch_hold < nb_punch_hold_max)
		{
			punch = 1;
			anim.Play("PunchWeapon", 0, anim_info.normalizedTime - 0.2f);
		}
	}

	/// <summary>
	/// Called when ManageAI decides to punch a lying target. The hit comes after
	/// punch_ground_cooldown_max seconds.
	/// </summary>
	public void PreparePunchGround()
	{
		punch_ground_cooldown = punch_ground_cooldown_max;
	}

	public void ActivatePunchGround()
	{
		// Aborts through StopPunchGround when the target is invisible, dead, airborne, not in a
		// hit state, claimed by another attacker, or more than 3 units away. Otherwise it lands a
		// hit and queues the next one. With a maximum of 3, the third hit starts the stop with a 2
		// s pause.
		if(nb_punch_ground_max == 0)
		{
			return;
		}

		if(!is_visible || target_script == null || target_script.GetLife() == 0f || !target_script.grounded || !target_script.hited || (target_script.attackers.Count > 0 && target_script.attackers[0] != this) || (ground_box != null && target_script.ground_box != null && Vector2.Distance(target_script.ground_box.transform.position, ground_box.transform.position) > 3f))
		{
			StartCoroutine(StopPunchGround(0f));
			
			return;
		}

		LaunchPunchGround(target_script, true);
		
		punch_ground_cooldown = punch_ground_cooldown_max;
		
		if(++nb_punch_ground == nb_punch_ground_max)
		{
			StartCoroutine(StopPunchGround(2f));
		}
	}

	private IEnumerator StopPunchGround(float wait)
	{
		// Clears the victim's attacker list so others may punch it, and ends the animation after
		// 0.2 s. After 0.2 s plus wait, it switches to FLEE, reselects a target and resets the
		// counters.
		punch_ground_cooldown = 0f;

		if(ground_punch_char != null)
		{
			ground_punch_char.attackers.Clear();
		}

		StartCoroutine(EndPunchGround(.2f));

		yield return new WaitForSeconds(.2f + wait);
		
		ai.SetAction(AI.Action.FLEE);
		
		UpdateTargets(false);

		nb_punch_ground = 0;
		combo = punch = 0;
	}

	/// <summary>
	/// Extends the base reset with every AI timer and charge flag of this class. Bag throwers drop
	/// a weapon they were not spawned with and end a running special, and dashing types stop their
	/// dash. A stun is cancelled, and an unfinished order releases its temporary weapon at the
	/// action point.
	/// </summary>
	public override void ResetCombo() {
		base.ResetCombo();

		target_destination = Vector2.zero;
		charge_timer = 0f;
		target_reached = false;
		seek_weapon = null;

		punch_cooldown = 0f;
		punch_ground_cooldown = 0f;
		nb_punch_ground = 0;
		focus_cooldown = 0f;
		
		charge = 0;
		focus = false;
		focus_charged = false;

		if(ai_type == AI.Type.WAITER || ai_type == AI.Type.CHEMIST || ai_type == AI.Type.RIOT_GIRL)
		{
			if(!spawn_attack && weapon != null)
			{
				DropWeapon(true);
			}
			
			if(special > -3 && current_life > 0f)
			{
				EndSpecial();
			}
		}
		else if(ai_type == AI.Type.CRAZY_KNIFE && dash != 0)
		{
			dash = 0;
			current_dash = Vector2.zero;
			EndSlash();
		}
		else if(ai_type == AI.Type.FREAK || ai_type == AI.Type.DEALER)
		{
			if(dash != 0)
			{
				dash = 0;
				current_dash = Vector2.zero;
			}
		}
		
		if(shocked_cooldown > 0f)
		{
			shocked_cooldown = 0f;
			ai.CancelStateForced();
		}
		if(weapon_temp != null)
		{
			weapon_temp.SetActive(true);
			weapon_temp.GetComponentInChildren<Weapon>().Release();
			weapon_temp.transform.FindChild("Body").position = action_point.transform.position;

			weapon_temp = null;
		}
	}

	protected void ChargeTarget()
	{
		// Sets up a slash charge at the target. The destination overshoots the target's y by 0.3
		// to 0.5 units and stops 0.5 to 1 unit short in x: with the enemy at x 4 facing right and
		// the target at x 10, it lies between 9 and 9.5. CRAZY_KNIFE gets a 2 s limit.
		if(target_script != null && target_script.ground_box != null)
		{
			target_destination = target_script.ground_box.transform.position;

			if(Mathf.Sign(target_destination.x - ground_box.transform.position.x) != dir_x)
			{
				DoFlip();
			}

			if(ground_box.transform.position.y < target_destination.y)
			{
				target_destination.y += Random.Range(0.3f, 0.5f);
			}
			else if(ground_box.transform.position.y > target_destination.y)
			{
				target_destination.y -= Random.Range(0.3f, 0.5f);
			}
			
			target_destination.x -= dir_x * Random.Range(0.5f, 1f);
			
			dash = 1;
			StartSlash();
			range = slash_range;
			combo = 1;
			focus = true;
			
			if(ai_type == AI.Type.CRAZY_KNIFE)
			{
				charge_timer = 2f;
			}
		}
	}

	protected void DashTarget()
	{
		PlaySound(Soundbank.wiff_sound, Soundbank.Category.KNIFE, Character.Name.NONE, false);

		// A visible CRAZY_KNIFE whose path meets a wall within 2 units along its movement ends the
		// charge.
		if(ai_type == AI.Type.CRAZY_KNIFE && is_visible)
		{
			Vector2 pos = ground_box.transform.position;
			Vector2 full_move = move.normalized;
			int hit_count = Physics2D.LinecastNonAlloc(pos, new Vector2(pos.x + full_move.x * 2f, pos.y + full_move.y * 2f), move_hit, 1 << LayerMask.NameToLayer("WallBottom") | 1 << LayerMask.NameToLayer("WallTop"));

			if(hit_count > 0)
			{
				target_destination = Vector2.zero;
				target_reached = true;
			}
		}
	}

	public override void CancelRun()
	{
		// Cancelling a run also drops any destination, so the charge does not resume.
		base.CancelRun();
		
		target_destination = Vector2.zero;
		target_reached = false;
	}

	private void ManageAI()
	{
		// Runs for a grounded enemy that has a ground target. On IsChecking ticks it reads
		// DetectTarget and picks an AI.Action from distance, facing and the target's state,
		// sometimes attacking directly. On IsActionChanging ticks it adjusts that action, handles
		// grabs, and turns it into horizontal, vertical and speed_percent for Move. A pending
		// target_destination, or a CRAZY_KNIFE or DOG charge, takes over first.
		Vector2 pos = ground_box.transform.position;
		Vector2 target_pos_ground = target_ground.transform.position;

		if(target_script == null)
		{
			if(!is_visible && ai_behavior_type != AI.BehaviorState.ZOMBIE && !spawn_waiting)
			{
				Move(transform.position.x < Camera.main.transform.position.x ? 1 : -1, 0f);
			}
			else if(type != Global.Tags.ally)
			{
				Move(0f, 0f);
			}

			UpdateTargets();

			return;
		}
		else
		{
			// Punch object info if needed in this function
			target_pos_ground.x += target_script.dir_x * punch_range;
		}

		// target_pos_ground was moved punch_range in front of the target (a target facing left at
		// x 5 with punch_range 1 gives x 4), while target_pos keeps the real position.
		Vector2 target_pos = target_ground.transform.position;

		horizontal = 0f;
		vertical = 0f;

		target_distance = Vector2.Distance(transform.position, target_pos);
		
		// The AI clock advances only without a destination, so new decisions do not interrupt a
		// running charge.
		if(target_destination == Vector2.zero)
		{
			ai.Update(GameManager.delta, target_distance);
		}

		// ACTION CHECK:
		if(ai.GetState() == AI.BehaviorState.PASSIVE)
		{
			// PASSIVE enemies do nothing here, and ZOMBIE and REPULSE stand. CAMP walks back to
			// its first position when more than 0.6 units away, stopping each axis within 0.2.
			return;
		}
		else if(ai.GetState() == AI.BehaviorState.ZOMBIE || ai.GetState() == AI.BehaviorState.REPULSE)
		{
			Move(0f, 0f);
		}
		else if(ai.GetState() == AI.BehaviorState.CAMP)
		{
			if(Vector2.Distance(first_pos, pos) > .6f)
			{
				float h = Mathf.Abs(first_pos.x - pos.x) < .2f ? 0f : Mathf.Sign(first_pos.x - pos.x);
				float v = Mathf.Abs(first_pos.y - pos.y) < .2f ? 0f : Mathf.Sign(first_pos.y - pos.y);

				Move(h, v);
			}
			else
			{
				Move(0f, 0f);
			}
		}

		// MOVE APART
		if(target_destination != Vector2.zero)
		{
			// A destination set by a charge steers the dash or the walk, and arriving within 0.5
			// sets target_reached.
			if(charge == 0)
			{
				Vector2 orientation = new Vector2(target_destination.x - pos.x, target_destination.y - pos.y);
				Vector2 new_move = orientation.normalized;

				if(dash == 1)
				{
					current_dash = new_move;
				}
				else
				{
					Move(new_move.x, new_move.y);
				}

				if(Vector2.Distance(pos, target_destination) < 0.5f)
				{
					target_destination = Vector2.zero;
					target_reached = true;
				}
			}
		}
		else if(ai_type == AI.Type.CRAZY_KNIFE)
		{
			// CRAZY_KNIFE ends a finished charge by resetting every attack flag and rolling a
			// cooldown. It starts a new charge once the cooldown is over and the target is
			// standing.
			if(target_reached)
			{
				special_time = Random.Range(special_time_max.x, special_time_max.y);
				target_reached = false;
				LockControls();
				ReleaseControls();
				charge = 0;
				punch = 0;
				combo = 0;
				dash = 0;
				focus = false;
				EndSlash();
			}
			else if(special_time == 0 && charge == 0 && target_destination == Vector2.zero && !target_script.punched)
			{
				Charge();
			}
		}
		else if(ai_type == AI.Type.DOG && run && target_front)
		{
			// A running DOG facing its target boosts forward and leaps; a successful jump becomes
			// a grabbing dash.
			CancelRun();

			// Boost
			ground_box_rigidbody2D.velocity = new Vector2(speed.x * speed_run_factor.x * dir_x, 0f);
	
			LaunchJump();

			if(jump)
			{
				dash = 1;
				grab = true;
			}
			else
			{
				grab = false;
			}
		}
		// Classic actions
		else if(ai.IsChecking())
		{
			// Decision tick: priorities run from top to bottom and the first match wins.
			// new_action stays NULL when a branch acts directly, which leaves the current action.
			DetectTarget();

			AI.Action new_action = AI.Action.NULL;
			// One roll is shared by many branches below, so their chances are not independent.
			float random = Random.Range(0f, 1f);
			
			// Priority: Walk back into the camera view
			if(!is_visible && (anim_info.IsName("Idle") || anim_info.IsName("Walk")))
			{
				// Off-screen idle enemies first walk back into view.
				controls_activated = true;
				new_action = AI.Action.HARD_SEEK;
			}
			// Priority: Keeps distance with knocked down targets
			else if(target_script.punched && (nb_punch_ground_max == 0 || nb_punch_ground == nb_punch_ground_max || (target_script.attackers.Count > 0 && target_script.attackers[0] != this)) && target_distance < 3f)
			{
				// Near a lying target it will not ground-punch (no ground punches, all used, or
				// target claimed by another attacker), the enemy backs off. A KOZLI may mock a
				// lying target in front of it.
				new_action = AI.Action.FLEE;

				if(ai_type == AI.Type.KOZLI && can_mock && target_front_close && target_script.grounded && target_script.hited)
				{
					LockControls();

					anim.Play("Mock");
					mock_cooldown = Global.mock_cooldown_max;
				}
			}
			// Priority: Zombie walk
			else if(ai.GetState() == AI.BehaviorState.PASSIVE)
			{
				new_action = AI.Action.WALK;
			}
			// Priority: Boss waiting
			else if(ai_type == AI.Type.BOSS1)
			{
				new_action = AI.Action.STAY;
			}
			else if(target_distance < check_range)
			{
				// Within check_range, any forced state is dropped.
				ai.CancelStateForced();

				// In close target range
				if(target_front_close)
				{
					// Offensive without combo - flee
					if(nb_combos == -1 && ai_type != AI.Type.BOSS1 && ai_type != AI.Type.THUG)
					{
						// Close enemies without combos back off, but on 90 percent of rolls they
						// try to charge instead and stay put if the charge starts.
						new_action = AI.Action.FLEE;

						if(random > 0.1f)
						{
							if(CanCharge())
							{
								new_action = AI.Action.STAY;
							}
						}
					}
					else
					{
						// Punch a lying target
						if(punch == 0 && punch_lock_cooldown == 0f && target_script.punched && !target_script.catched)
						{
							new_action = AI.Action.WALK;
							
							// A lying, hit target in reach is ground-punched when this enemy still
							// has hits left. The punch is armed only while the cooldown is idle.
							if(can_punchground && nb_punch_ground_max > 0 && nb_punch_ground < nb_punch_ground_max && target_script.grounded && target_script.hited)
							{
								if(punch_ground_cooldown == 0f)
								{
									nb_punch_ground = 0;
									PreparePunchGround();
								}
								
								new_action = AI.Action.STAY;
							}
						}
						// Counter a dash
						else if(ai_type == AI.Type.SOLDIER && punch == 0 && target_script.IsAttacking() && !target_script.grab && dir_x != target_script.dir_x && random > dash_random)
						{
							// A SOLDIER facing an attacker dashes backward when the roll beats
							// dash_random.
							Dash(new Vector2(dash_speed.x * -dir_x, 0f));
						}
						// Counter an attack
						else if(can_block && target_script.IsAttacking() && dir_x != target_script.dir_x && random < block_random)
						{
							// An enemy able to block blocks an attacker facing it with probability
							// block_random.
							Block();
							
							block_time = block_time_max;
						}
						else
						{
							// Priority: Grab in range and depending on some specific AI random factor
							if(can_grab && is_visible && weapon == null && (((ai_type == AI.Type.KOZLI || ai_type == AI.Type.COP) && (target_script.dir_x == dir_x && GameManager.enemies.Count > 1 && Random.Range(0f, 1f) > 0.2f)) || (ai_type == AI.Type.THUG && Random.Range(0f, 1f) > 0.5f)) && !target_script.catched && !target_script.punched && target_script.throwing == 0 && target_distance <= grab_range)
							{
								// Prevent attack conflict
								punch_cooldown = 0f;

								// KOZLI and COP grab from behind (target facing the same way) when
								// other enemies are present and the roll passes 0.2; THUG grabs
								// half the time. The target must be standing, free and within
								// grab_range.
								last_control = new Vector2(dir_x, 0f);

								new_action = AI.Action.STAY;

								combo_wait = 0;
								
								LaunchGrab();
							}
							// Priority: Grounded AI attack waiting
							else
							{
								if(nb_combos >= 0 || weapon != null)
								{
									new_action = AI.Action.STAY;

									// Fighters with combos or a weapon stand still. They either
									// tackle (when able and the roll passes 0.5) or arm
									// punch_cooldown so UpdateAI attacks after the delay.
									if(can_dash && can_tackle && is_visible && weapon == null && random > 0.5f && special_time == 0f)
									{
										DoCharge(random);
									}
									else if(punch_cooldown == 0f)
									{
										// Delay to prevent mass instant attacks
										new_action = AI.Action.STAY;

										punch_cooldown = punch_cooldown_max;
									}
								}
								else
								{
									new_action = AI.Action.FLEE;
								}
							}
						}
					}
				}
				// In close side range
				else if(target_front)
				{
					// Walk around a knocked down target
					if(target_script.punched)
					{
						// Within check_range ahead but out of close range, the enemy walks around
						// a lying target and a DOG charges. Otherwise it chooses between jumping
						// at airborne targets, protecting, immobilizing, grabbing, tackling,
						// dashing, gassing and aiming a gun.
						new_action = AI.Action.WALK;
					}
					// Charge toward player
					else if(ai_type == AI.Type.DOG && is_visible)
					{
						if(grounded && charge == 0 && !run && !land)
						{
							PlaySound(Soundbank.vx_seek_sound, Soundbank.Category.DOG, Character.Name.NONE, false);
							LockControls();
							Charge();
						}
					}
					else
					{
						// Priority: Jump on airborne targets
						if(can_jump && (weapon == null || !weapon.IsGun()) && (!target_script.grounded || target_script.jump || target_script.IsSlashingGround()) && (int)Mathf.Sign(target_script.GetSpeed().x) == -dir_x)
						{
							// Only GYPSY jumps at targets that are airborne, jumping or slashing
							// the ground while moving toward it.
							if(controls_activated && grounded && punch_lock_cooldown == 0f && ai_type == AI.Type.GYPSY)
							{
								LaunchJump();
							}
						}
						// Protect
						else if(target_script.IsAttacking() && !target_script.grab && dir_x != target_script.dir_x)
						{
							if(ai_type == AI.Type.SOLDIER && punch == 0 && controls_activated && dash == 0 && random > dash_random)
							{
								Dash();
							}
							else
							{
								new_action = AI.Action.BYPASS;
							}
						}
						// Immobilize
						else if(nb_combos == -1 && ai_type != AI.Type.BOSS1 && weapon == null)
						{
							// Unarmed enemies without combos charge on 90 percent of rolls when
							// they can. Otherwise they back off and may use their special.
							if(random > 0.1f && CanCharge())
							{
								new_action = AI.Action.STAY;
							}
							else
							{
								new_action = AI.Action.FLEE;
								LaunchSpecial();
							}
						}
						else if(can_grab && is_visible && weapon == null && ai_type == AI.Type.PORTER && !target_script.catched && !target_script.punched && target_script.throwing == 0 && Random.Range(0f, 1f) > .2f && target_distance < grab_range && target_distance > punch_range && ai.GetState() != AI.BehaviorState.ZOMBIE)
						{
							// Prevent attack conflict
							punch_cooldown = 0f;
							// A PORTER grabs from between punch and grab range with an 80 percent
							// chance, unless it is a zombie.
							last_control = new Vector2(dir_x, 0f);
							new_action = AI.Action.STAY;
							
							LaunchGrab();
						}
						// Priority: Tackle the player
						else if(can_dash && can_tackle && is_visible && weapon == null && special_time == 0f)
						{
							DoCharge(random);
						}
						// Priority: DASH
						else if(can_dash && is_visible && random > .2f && CanCharge())
						{
							new_action = AI.Action.STAY;
						}
						else if(ai_type == AI.Type.CRS && random > 0.5f && CanCharge())
						{
							new_action = AI.Action.STAY;
						}
						else if(weapon == null && punch == 0 && gas_duration != 0f && random > .8f && !target_script.punched)
						{
							// An idle, unarmed gas user releases gas on 20 percent of rolls.
							LaunchGas();
						}
						else if(weapon != null && weapon.IsGun() && punch_cooldown == 0f)
						{
							// Gun holders arm punch_cooldown, so the shot fires after the delay.
							new_action = AI.Action.STAY;

							punch_cooldown = punch_cooldown_max;
						}
					}
				}
				// In mid range
				else if(nb_combos == -1 && ai_type != AI.Type.BOSS1 && weapon == null)
				{
					// At mid range, unarmed enemies without combos keep away. Otherwise they go
					// around a target that is attacking toward them or a player whose
					// enemies_detected.x exceeds 1, or seek, except PETUKHI.
					new_action = AI.Action.FLEE;
				}
				// Bypass attacking targets
				else if(target_script.IsAttacking() && dir_x != target_script.dir_x)
				{
					new_action = AI.Action.BYPASS;
				}
				else if(player_target_script != null && player_target_script.enemies_detected.x > 1f)
				{
					new_action = AI.Action.BYPASS;
				}
				else if(ai_type != AI.Type.PETUKHI)
				{
					new_action = AI.Action.SEEK;
				}
			}
			else if(target_front_far && is_visible)
			{
				// Seeing a target far ahead ends a REPULSE base behavior, except for PORTER.
				if(ai_behavior_type == AI.BehaviorState.REPULSE && ai_type != AI.Type.PORTER)
				{
					ai.SetState(AI.BehaviorState.NORMAL);
				}

				// Charge toward the far player and poison
				if(ai_type == AI.Type.DEALER && !target_front_close && target_distance > check_range && charge == 0 && dash == 0  && !target_script.punched && (weapon == null || !weapon.IsGun()))
				{
					// Start Charge
					new_action = AI.Action.SEEK;
					// DEALER charges toward a far target to poison it.
					LockControls();
					Charge();
				}
				// Tames the air enemies
				else if(!target_script.grounded && dir_x != target_script.dir_x && (!target_script.grounded || target_script.jump || target_script.IsSlashingGround()) && (int)Mathf.Sign(target_script.GetSpeed().x) == -dir_x && Mathf.Abs(target_script.GetSpeed().x) > 2f)
				{
					// GYPSY leaps at a fast airborne target flying toward it.
					if(controls_activated && grounded && punch_lock_cooldown == 0f && ai_type == AI.Type.GYPSY)
					{
						ground_box_rigidbody2D.velocity = new Vector2(speed.x * dir_x, 0f);
						LaunchJump();
					}
				}
				else
				{
					if(ai_type == AI.Type.DOG && is_visible)
					{
						if(grounded && charge == 0 && !run && !land)
						{
							PlaySound(Soundbank.vx_seek_sound, Soundbank.Category.DOG, Character.Name.NONE, false);
							LockControls();
							Charge();
						}
					}
					else if(nb_combos == -1 && weapon == null)
					{
						new_action = AI.Action.WALK;
					}
				}
				
				// Far ahead, unarmed enemies try their special, a JUNKIE throws its weapon, and
				// gun holders arm their shot.
				if(weapon == null)
				{
					LaunchSpecial();
				}
				else if(weapon != null && ai_type == AI.Type.JUNKIE && !target_script.punched)
				{
					LaunchThrowWeapon();
				}

				if(weapon != null && weapon.IsGun() && punch_cooldown == 0f)
				{
					punch_cooldown = punch_cooldown_max;
				}
			}
			else
			{
				// Far charge the player
				if(is_visible && Mathf.Abs(target_script.ground_box.transform.position.y - pos.y) < .3f)
				{
					// Off the forward line, a DOG level with the target within 0.3 units turns and
					// charges. A JUNKIE may start its special on 70 percent of rolls.
					if(ai_type == AI.Type.DOG && grounded && charge == 0 && !run && !land)
					{
						float visual_orientation = target_script.ground_box.transform.position.x - transform.position.x;
						if(Mathf.Sign((float)dir_x) != Mathf.Sign(visual_orientation))
						{
							Look((int)(-Mathf.Sign(visual_orientation)));
						}
						
						PlaySound(Soundbank.vx_seek_sound, Soundbank.Category.DOG, Character.Name.NONE, false);
						LockControls();
						Charge();
					}
				}
				// Cut the Wait
				else if(is_visible && ai_type == AI.Type.JUNKIE && weapon == null && special == 0 && special_time == 0f && random > 0.3f)
				{
					DoSpecial();
					special_time = Random.Range(special_time_max.x, special_time_max.y);
				}
			}
				
			// Set new action
			if(ai.GetState() != AI.BehaviorState.ZOMBIE && ai.GetState() != AI.BehaviorState.REPULSE && new_action != AI.Action.NULL)
			{
				// ZOMBIE and REPULSE keep their action, and NULL keeps the previous one.
				ai.SetAction(new_action);
			}
		}
		else if(ai.IsActionChanging())
		{
			// Movement tick: starts from the AI's current action, adapts it, then maps it to
			// input.
			DetectTarget();

			// Relies on player_target_script having been set by FindTargets.
			Vector2 player_detection = player_target_script.enemies_detected;

			// High chances to reset vertical move for more random combats
			float random = Random.Range(0f, 1f);
			float random_side = Random.Range(-1f, 1f);
			
			// Transfers the check to the new action
			AI.Action new_action = ai.GetAction();

			// Checks to adapt the current action
			if(dir_x == target_script.dir_x)
			{
				// When both face the same way, STAY usually becomes SEEK.
				if(new_action == AI.Action.STAY && random > .2f)
				{
					new_action = AI.Action.SEEK;
				}
				else if(new_action == AI.Action.STAY && random > .5f)
				{
					new_action = AI.Action.SEEK;
				}
			}

			// This enemy's own viewport position, used for the throw direction and the border
			// checks.
			Vector2 pos_target = Camera.main.WorldToViewportPoint(pos);
			
			// Release the grab if the target is gone
			if(grab_char_script != null)
			{
				// A grabbed character that escaped is released. Otherwise, once the grab cooldown
				// is over, the enemy throws when combo_wait + 1 reaches a random value from
				// grab_punch_max - 2 to grab_punch_max; if not, it punches again. With
				// grab_punch_max 4, the threshold is 2, 3 or 4.
				if(!grab_char_script.catched && !grab_char_script.ejected)
				{
					ResetGrab(true);
					punch = 0;
				}
				// Throws the grabbed target
				else if(combo_cooldown == 0f && throwing == 0)
				{
					if((combo_wait + 1) >= Random.Range(grab_punch_max - 2, grab_punch_max + 1))
					{
						combo_wait = 0;
						
						StartCoroutine(LaunchThrow());
						
						// throwing is 1 in the left half facing left or the right half facing
						// right, that is when facing the nearer screen edge, and 2 otherwise.
						throwing = pos_target.x < .5f ? (dir_x == -1 ? 1 : 2) : (dir_x == 1 ? 1 : 2);
						punch_cooldown = 0f;
					}
					// Punch the grabbed target
					else
					{
						combo_cooldown = grab_punch_cooldown;
						punch = 1;
					}
				}
				else if(throw_charged && !grab_char_script.land)
				{
					// A charged throw puts the held character into a knocked-down, ejected and
					// landing state.
					grab_char_script.punched = true;
					grab_char_script.ejected = true;
					grab_char_script.land = true;
				}
			}
			// Walk toward target not in camera
			else if(!is_visible)
			{
				// Off screen, a defensive GUARD whose target is to its left raises the alarm.
				// Others go around a target within 3 units, or hard-seek a farther one.
				if(ai_type == AI.Type.GUARD && ai.GetState() == AI.BehaviorState.DEFENSIVE && target_pos.x < pos.x)
				{
					Alert(true);
				}
				else if(target_distance < 3f)
				{
					new_action = AI.Action.BYPASS;
				}
				else
				{
					new_action = AI.Action.HARD_SEEK;
				}
			}
			else if(GameManager.current_scene == "Level 8-5")
			{
				// In the scene named Level 8-5, enemies facing the suction direction go around and
				// the others push against it. Without suction they simply seek.
				if(BossMouth.suction_characters_speed != 0f)
				{
					if(BossMouth.suction_dir == dir_x)
					{
						new_action = AI.Action.BYPASS;
					}
					else
					{
						new_action = AI.Action.HARD_SEEK;
					}
				}
				else
				{
					new_action = AI.Action.SEEK;
				}
			}
			else if(ai.GetState() == AI.BehaviorState.ZOMBIE || ai.GetState() == AI.BehaviorState.REPULSE)
			{
				new_action = AI.Action.STAY;
			}
			else if(ai_type == AI.Type.BOSS1)
			{
				new_action = AI.Action.STAY;
			}
			else if(ai_type == AI.Type.BOSS2 && target_script.punched)
			{
				new_action = AI.Action.FLEE;
			}
			// Execute the check considering the posture
			else if((berserk || current_fire.x > 0f) && !target_script.punched)
			{
				// Berserk or burning enemies press a standing target.
				new_action = AI.Action.HARD_SEEK;
			}
			// Always avoids if blocking
			else if(blocking)
			{
				new_action = AI.Action.STAY;
			}
			// Exceptions
			else
			{
				// Avoid staying close to the screen borders
				if(ai_type == AI.Type.PETUKHI && new_action == AI.Action.FLEE && (pos_target.x > .85f || pos_target.x < .15f))
				{
					// A PETUKHI fleeing near a screen border (outside 15 to 85 percent of the
					// view) goes around instead. This sets the AI action directly, while
					// new_action stays FLEE for this tick.
					ai.SetAction(AI.Action.BYPASS);
				}
				else if(type == Global.Tags.ally && RiotManager.ally_fly && pos_target.x > .4f)
				{
					// Allies in the flying phase keep out of the right 60 percent of the view.
					new_action = AI.Action.FLEE;
				}
				// Avoid fighting a knocked down target
				else if(target_script.punched && (nb_punch_ground_max == 0 || nb_punch_ground == nb_punch_ground_max) && target_distance < 3f && ai_type != AI.Type.KOZLI && ai_type != AI.Type.HENCHMAN && ai_type != AI.Type.COP)
				{
					// Most types back away from a lying target they cannot ground-punch.
					new_action = AI.Action.FLEE;
				}
				// Target special hold
				else if(type != Global.Tags.neutral && ai_behavior_type != AI.BehaviorState.PASSIVE && (target_script.punch == -1 || target_script.grab || target_script.special > 0 || (nb_punch_ground_max > 0 && target_script.punched && target_script.hited && target_script.attackers.Count == 0)))
				{
					// A target busy with a hold, a grab or a special, or lying unclaimed when
					// ground punches are enabled, is pressed. DEFENSIVE and NORMAL enemies seek,
					// and other states hard-seek.
					if(ai.GetState() == AI.BehaviorState.DEFENSIVE || ai.GetState() == AI.BehaviorState.NORMAL)
					{
						new_action = AI.Action.SEEK;
					}
					else
					{
						new_action = AI.Action.HARD_SEEK;
					}
				}
				// Special approach
				else if(target_ground.tag == Global.Tags.player && player_detection.x > 1f && random > 0.2f)
				{
					// When the player's enemies_detected.x exceeds 1, 80 percent of rolls approach
					// indirectly. The enemy goes around when y is at most 1 and the roll passes
					// 0.3, and walks otherwise.
					if(player_detection.y <= 1f && random > 0.3f)
					{
						new_action = AI.Action.BYPASS;
					}
					else
					{
						new_action = AI.Action.WALK;
					}
				}
				else if(ai_type == AI.Type.BERSERK || ai.GetState() == AI.BehaviorState.BERSERK)
				{
					new_action = AI.Action.HARD_SEEK;
				}
				else if(turn_ally_timer > 0f)
				{
					new_action = AI.Action.HARD_SEEK;
				}
				else
				{
					// Backstep players
					if((ai_type == AI.Type.KOZLI || ai_type == AI.Type.COP) && new_action == AI.Action.SEEK && target_script.dir_x == dir_x && weapon == null)
					{
						// KOZLI and COP rush players who turn their back.
						new_action = AI.Action.HARD_SEEK;
					}
	                else if(ai_type == AI.Type.KOZLI && (target_script.focus_charged || target_script.catched_back) && target_front && target_script.dir_x == -dir_x)
	                {
                        // KOZLI flees a charged focus, mocking from more than twice the focus
                        // range, and rushes a player caught from behind, sometimes mocking.
                        if(target_script.focus_charged)
                        {
                            new_action = AI.Action.FLEE;

                            // Mock
                            if(can_mock && mock_cooldown == 0f && target_front_far && target_distance > target_script.focus_range * 2f && !anim_info.IsName("Mock"))
                            {
                                LockControls();
                                anim.Play("Mock");
                                mock_cooldown = Global.mock_cooldown_max;
                            }
                        }
                        else
                        {
                            new_action = AI.Action.HARD_SEEK;

                            // Mock
                            if(random > .5f && can_mock && mock_cooldown == 0f && target_front && !anim_info.IsName("Mock"))
                            {
                                LockControls();
                                anim.Play("Mock");
                                mock_cooldown = Global.mock_cooldown_max;
                            }
                        }
	                }
					// Close the combat when a player is grabbed
					else if(ai_type == AI.Type.COP && target_script.catched_back)
	                {
	                    new_action = AI.Action.SEEK;
	                }
	                // Mock
					else if(ai_type == AI.Type.HENCHMAN && can_mock && helmet_point != null && !helmet_point_active && mock_cooldown == 0f && target_script.punched && target_distance < 6f && weapon == null && punch == 0 && !struck && !hited)
	                {
	                    // A HENCHMAN with an unlit helmet point mocks a lying target within 6
	                    // units. Mock then lights the point, so this happens only once.
	                    LockControls();
	                    anim.Play("Mock");
	                    mock_cooldown = Global.mock_cooldown_max;
	                }
				}
			}

			// EXECUTES THE ACTION
			if(!CanMove() || focus || ai.GetState() == AI.BehaviorState.REPULSE)
			{
				// Enemies that cannot move, are focusing or are in REPULSE are stopped outright.
				ground_box_rigidbody2D.velocity = move = Vector2.zero;
				return;
			}
			
			switch(new_action)
			{
			case AI.Action.FLEE:
				// FLEE steps back without turning while within check_range + 1, and stands still
				// beyond it. Vertically, rolls above 0.8 drift away from the target's row by a
				// random fraction, rolls from 0.3 to 0.8 step fully away, and lower rolls stay
				// level. Speed is 40 to 80 percent, or full for flying allies.
				if(target_distance > check_range + 1f)
				{
					horizontal = 0f;
				}
				else
				{
					horizontal = -dir_x;
				}

				if(random > 0.3f)
				{
					if(random > 0.8f)
					{
						vertical = Mathf.Abs(random_side) * -Mathf.Sign(target_pos_ground.y - pos.y);
					}
					else if(random > 0.2f)
					{
						vertical = -(int)Mathf.Sign(target_pos_ground.y - pos.y);
					}
					else
					{
						vertical = 0f;
					}
				}
				else
				{
					vertical = 0f;
				}

				if(type == Global.Tags.ally && RiotManager.ally_fly)
				{
					speed_percent = 1f;
				}
				else
				{
					speed_percent = Random.Range(0.4f, 0.8f);
				}
				break;
			case AI.Action.STAY:
				horizontal = vertical = speed_percent = 0f;
				break;
			case AI.Action.WALK:
				// Big chances to avoid conflict
				if(random > (ai.GetState() == AI.BehaviorState.PASSIVE ? .03f : .5f))
				{
					// WALK goes forward on rolls above 0.5, or above 0.03 when passive. Passive
					// walkers usually keep their vertical speed, those behind the target mostly
					// step toward its row, and the rest drift randomly at half strength or hold
					// their row. Speed is 20 to 30 percent.
					horizontal = dir_x;
				}
				else
				{
					horizontal = -dir_x;
				}
				
				// Walk besides target
				if(move.y != 0f && ai.GetState() == AI.BehaviorState.PASSIVE && random > .1f)
				{
					vertical = move.y / speed.y;
				}
				else if(random > .3f && dir_x == target_script.dir_x)
				{
					if(vertical > 0.8f)
					{
						vertical = random_side;
					}
					else
					{
						vertical = (int)Mathf.Sign(target_pos_ground.y - pos.y);
					}
				}
				else if(random > .8f)
				{
					vertical = 0f;
				}
				else
				{
					vertical = random_side * .5f;
				}
				
				speed_percent = Random.Range(0.2f, 0.3f);
				break;
			case AI.Action.SEEK:
				// SEEK walks toward the spot in front of the target when already facing it, and
				// creeps at 0.2 to 0.5 within punch_range of that spot.
				if(pos.x > target_pos_ground.x && dir_x == -1)
				{
					horizontal = -1f;
				}
				else if(pos.x < target_pos_ground.x && dir_x == 1)
				{
					horizontal = 1f;
				}
				else if(Mathf.Abs(pos.x - target_pos_ground.x) < punch_range)
				{
					horizontal = Random.Range(0.2f, 0.5f);
				}
				else
				{
					horizontal = dir_x;
				}
				
				if(dir_x == target_script.dir_x)
				{
					if(target_front)
					{
						vertical = 0f;
					}
					else
					{
						// Backside player
						if(Mathf.Abs(pos.x - target_pos.x) < punch_range)
						{
							// Behind the target and closer than punch_range, the enemy backs off
							// by the missing distance. With punch_range 1 and a gap of 0.4, it
							// moves at -0.6 times its facing.
							horizontal = -dir_x * (punch_range - Mathf.Abs(pos.x - target_pos.x));
						}
						else if(target_distance < punch_range * 2f)
						{
							horizontal *= .5f;
						}
						
						vertical = Mathf.Sign(target_pos_ground.y - pos.y);

						if(random > .7f)
						{
							vertical = 0f;
						}
					}
				}
				else
				{
					// When the two face each other, the enemy closes in vertically, except on 20
					// percent of rolls when the target is not right ahead.
					vertical = Mathf.Sign(target_pos_ground.y - pos.y);
					
					// Adapt, go in the way
					if(random > .8f && dir_x != target_script.dir_x && !target_front)
					{
						vertical = 0f;
					}
				}
				
				speed_percent = Random.Range(0.6f, 1f);
				break;
			case AI.Action.HARD_SEEK:
				if(ai_type == AI.Type.DOG)
				{
					// The dog tends to run after people while not biting them
					if(!run && is_visible)
					{
						// A DOG that is not running circles its target. It backs off when close or
						// within 1.5 check_range, advances beyond twice check_range when the
						// target is not ahead, and otherwise stands. Vertical input is the row gap
						// clamped to -1..1.
						if(target_front_close || target_distance < check_range * 1.5f)
						{
							horizontal = -dir_x;
						}
						else if(!target_front && target_distance > check_range * 2f)
						{
							horizontal = dir_x;
						}
						else
						{
							horizontal = 0f;
						}
					}
					else
					{
						horizontal = dir_x;
					}
					
					if(Mathf.Abs(target_pos_ground.y - pos.y) > .1f)
					{
						vertical = (target_pos_ground.y - pos.y);

						if(vertical > 1f)
						{
							vertical = 1f;
						}
						else if(vertical < -1f)
						{
							vertical = -1f;
						}
					}
					else
					{
						vertical = 0f;
					}
					
					speed_percent = 1f;
				}
				else
				{
					// Go front
					horizontal = dir_x;

					// Go back from target
					if(nb_combos == -1 && weapon == null)
					{
						// Unarmed enemies without combos keep a step of distance. The sign of the
						// x gap minus facing picks the direction, reversed beyond check_range.
						horizontal = Mathf.Sign((pos.x - target_pos_ground.x) - dir_x);

						if(target_distance > check_range)
						{
							horizontal *= -1f;
						}
					}
					
					// Away from close range, hard-seek closes the row gap, clamped to -1..1, at
					// full speed. In close range, armed or combo fighters stop to keep fighting.
					if(!target_front_close)
					{
						if(Mathf.Abs(target_pos_ground.y - pos.y) > .1f)
						{
							vertical = (target_pos_ground.y - pos.y);

							if(vertical > 1f)
							{
								vertical = 1f;
							}
							else if(vertical < -1f)
							{
								vertical = -1f;
							}
						}
						else
						{
							vertical = 0f;
						}
						
						speed_percent = 1f;
					}
					else if(nb_combos >= 0 || weapon != null)
					{
						// Keeps fighting just in case there is a bad back hit
						horizontal = 0f;
					}
				}
				break;
			case AI.Action.BYPASS:
				if(ai_type == AI.Type.PETUKHI)
				{
					// PETUKHI goes around by moving toward the player in x and away from the
					// target's row, picking a random side when level.
					horizontal = Mathf.Sign(player_target_script.ground_box.transform.position.x - pos.x);
					if(horizontal == 0f)
					{
						horizontal = (random > 0.5 ? 1 : -1);
					}
					
					vertical = -Mathf.Sign(target_pos_ground.y - pos.y);
					if(vertical == 0f)
					{
						vertical = (random > 0.5 ? 1 : -1);
					}
				}
				else
				{
					horizontal = dir_x;
					
					// Select the appropriate target location
					if(dir_x == target_script.dir_x)
					{
						// Backside player
						target_pos_ground.x -= target_script.dir_x * punch_range * 2f;

						// Behind the target, other types aim at a point two punch ranges behind
						// it. They hold the row when the target is right ahead and otherwise close
						// it, halving or dropping vertical input when another hostile lies along
						// their movement.
						if(target_front)
						{
							vertical = 0f;
						}
						else
						{
							// Backside player
							if(is_visible)
							{
								if(Mathf.Abs(pos.x - target_pos.x) < punch_range)
								{
									horizontal = -dir_x * (punch_range - Mathf.Abs(pos.x - target_pos.x));
								}
								else if(target_distance < punch_range * 2f)
								{
									horizontal *= .5f;
								}
							}
							
							vertical = Mathf.Sign(target_pos_ground.y - pos.y);

							// Pass over near target
							if(target_near)
							{
								if(random < .3f)
								{
									vertical *= .5f;
								}
								else
								{
									vertical = 0f;
								}
							}
						}
					}
					// Face its enemy
					else
					{
						// Facing the target, they move off its row, or keep the row on 30 percent
						// of rolls when the target is not right ahead.
						if(random < .3f && !target_front)
						{
							vertical = 0f;
						}
						else
						{
							vertical = -Mathf.Sign(target_pos_ground.y - pos.y);
						}
					}
				}
				
				speed_percent = Random.Range(0.8f, 1f);
				break;
			}

			// Pre-cancel movement
			if(ai.GetState() == AI.BehaviorState.PASSIVE && !is_visible)
			{
				// Invisible passive enemies turn back by reversing horizontal input.
				if(dir_x == 1)
				{
					horizontal = -1f;
				}
				else if(dir_x == -1)
				{
					horizontal = 1f;
				}
			}

			// SEEK, HARD_SEEK and BYPASS first try CheckDestructibles, which moves on its own when
			// an obstacle is in the way.
			if((new_action == AI.Action.FLEE || new_action == AI.Action.WALK || new_action == AI.Action.STAY || !CheckDestructibles()))
			{
				destructible_near = null;
				Move(horizontal, vertical, speed_percent);
			}
		}
	}
	
	/// <summary>
	/// Steers around a destructible in the movement path and moves, returning true, or returns
	/// false so the caller moves normally. Box-shaped obstacles are rounded by the corner nearest
	/// the target; polygon ones are passed by moving toward the target's row.
	/// </summary>
	public bool CheckDestructibles()
	{
		bool move_flag = false;
		
		Vector2 pos = ground_box.transform.position;
		Vector2 target_pos_ground = target_ground.transform.position;

		if(move != Vector2.zero)
		{
			Vector2 direction = move.normalized;

			int hit_count = Physics2D.LinecastNonAlloc(pos, new Vector2(pos.x + direction.x * 2f, pos.y + direction.y * 2f), move_hit, 1 << LayerMask.NameToLayer("Destructible"));
			
			if(hit_count == 0)
			{
				// Check object in close contact
				hit_count = Physics2D.BoxCastNonAlloc(pos, Global.ground_box_collider_size, 0f, direction, move_hit, 2f, 1 << LayerMask.NameToLayer("Destructible"));
			}
			
			if(hit_count > 0)
			{
				// If already in contact with the obstacle, don't bother
				if(destructible_near != null)
				{
					// Once an obstacle has been picked, the enemy keeps its current direction
					// until ManageAI clears destructible_near.
					horizontal = direction.x;
					vertical = direction.y;
					move_flag = true;
				}
				else
				{
					RaycastHit2D hit = move_hit[0];
					Destructible destructible_script = hit.collider.GetComponent<Destructible>();

					if(destructible_script != null)
					{
						destructible_near = destructible_script;
						
						Vector2 hit_point = hit.point;
						
						bool is_close = Vector2.Distance(pos, hit_point) < Global.ground_box_collider_size.x * 2f;

						// Square detection collider
						if(destructible_script.GetComponent<BoxCollider2D>() != null)
						{
							BoxCollider2D box = destructible_script.GetComponent<BoxCollider2D>();
							
							Vector2 destructible_pos = destructible_script.transform.position;
							Vector2 destructible_box_pos = new Vector2(destructible_pos.x + box.offset.x, destructible_pos.y + box.offset.y);
							Vector2 destructible_size = box.size;

							// vertical_clear means the enemy is already beside the box in x, and
							// horizontal_clear means it is above or below it in y, counting both
							// half sizes.
							bool vertical_clear = Mathf.Abs(destructible_box_pos.x - pos.x) >= destructible_size.x * .5f + Global.ground_box_collider_size.x * .5f;
							bool horizontal_clear = Mathf.Abs(destructible_box_pos.y - pos.y) >= destructible_size.y * .5f + Global.ground_box_collider_size.y * .5f;
							
							List<KeyValuePair<string, float>> points_browse = new List<KeyValuePair<string,float>>();
							
							// Corners are pushed out by half the ground box. A box centred at (0,
							// 0) with size (2, 1) and a ground box of (0.4, 0.2) gives corners at
							// (±1.2, ±0.6).
							Vector2 point_up_left = new Vector2(destructible_box_pos.x - destructible_size.x * .5f - Global.ground_box_collider_size.x * .5f, destructible_box_pos.y + destructible_size.y * .5f + Global.ground_box_collider_size.y * .5f);
							Vector2 point_up_right = new Vector2(destructible_box_pos.x + destructible_size.x * .5f + Global.ground_box_collider_size.x * .5f, destructible_box_pos.y + destructible_size.y * .5f + Global.ground_box_collider_size.y * .5f);
							Vector2 point_down_right = new Vector2(destructible_box_pos.x + destructible_size.x * .5f + Global.ground_box_collider_size.x * .5f, destructible_box_pos.y - destructible_size.y * .5f - Global.ground_box_collider_size.y * .5f);
							Vector2 point_down_left = new Vector2(destructible_box_pos.x - destructible_size.x * .5f - Global.ground_box_collider_size.x * .5f, destructible_box_pos.y - destructible_size.y * .5f - Global.ground_box_collider_size.y * .5f);
							
							points_browse.Add(new KeyValuePair<string, float>("ul", Vector2.Distance(target_pos_ground, point_up_left)));
							points_browse.Add(new KeyValuePair<string, float>("ur", Vector2.Distance(target_pos_ground, point_up_right)));
							points_browse.Add(new KeyValuePair<string, float>("dr", Vector2.Distance(target_pos_ground, point_down_right)));
							points_browse.Add(new KeyValuePair<string, float>("dl", Vector2.Distance(target_pos_ground, point_down_left)));
							
							// Sorting by distance to the target's front point puts the corner
							// closest to it first.
							points_browse.Sort(delegate(KeyValuePair<string, float> firstPair, KeyValuePair<string, float> nextPair)
							                {
								return firstPair.Value.CompareTo(nextPair.Value);
							});
							
							Vector2 going_point = Vector2.zero;
							switch(points_browse[0].Key)
							{
							case "ul":
								going_point = point_up_left;
								break;
							case "ur":
								going_point = point_up_right;
								break;
							case "dr":
								going_point = point_down_right;
								break;
							case "dl":
								going_point = point_down_left;
								break;
							}
							
							Vector2 final_orientation = new Vector2(going_point.x - pos.x, going_point.y - pos.y).normalized;
							
							if(is_close)
							{
								// Close to the obstacle, the component along an axis that is
								// already clear is weighted five times, so the enemy slides past
								// instead of into the box.
								final_orientation = new Vector2(final_orientation.x * (horizontal_clear ? 5f : 1f), final_orientation.y * (vertical_clear ? 5f : 1f)).normalized;
							}
							
							horizontal = final_orientation.x;
							vertical = final_orientation.y;
							
							move_flag = true;
						}
						// Hole detection collider
						else if(destructible_script.GetComponent<PolygonCollider2D>() != null)
						{
							// Within 0.4 units of the target's row the enemy stops moving
							// vertically, which also zeroes horizontal input below. Between 0.4
							// and 0.8, it moves at half speed.
							float vertical_diff = Mathf.Abs(target_pos_ground.y - pos.y);
							float vertical_sign = Mathf.Sign(target_pos_ground.y - pos.y);
							
                            // Horizontal target
                            if(vertical_diff <= .4f)
                            {
                                vertical = 0f;
                            }
                            else
							{
								vertical = vertical_sign;
								
								if(vertical_diff <= .8f)
								{
									speed_percent = .5f;
								}
							}
							
							// Horizontal input follows the vertical one: vertical 1 while facing
							// right gives 0.4.
							horizontal = vertical * dir_x * .4f;
							
							move_flag = true;
						}
					}
				}
			}
		}

		if(move_flag)
		{
			Move(horizontal, vertical);
			return true;
		}

		return false;
	}

	public void ForceMove(float h, float v)
	{
		Move(h, v);
	}

	public void ForceAction()
	{
		ai.ForceAction();
	}

	/// <summary>
	/// A visible COP of difficulty 2 or more plays Order when at least two living, standing enemies
	/// of its type with difficulty 1 or lower exist. special_time then serves as the cooldown, and
	/// the static order_given blocks this while an order is running.
	/// </summary>
	public void CheckOrder()
	{
		if(special_time > 0f || !is_visible || difficulty < 2 || GameManager.enemies.Count < 2 || is_player || order_given)
		{
			return;
		}

		List<Enemy> enemies = GameManager.GetEnemies();
		
		int nb_cops = 0;

		foreach(Enemy e in enemies)
		{
			if(e == null || e.GetLife() == 0f || e.difficulty > 1 || e.punched || e.ai_type != ai_type)
			{
				continue;
			}
			
			nb_cops += 1;
		}

		// More than 1 cop alive
		if(nb_cops > 1)
		{
			LockControls();
			anim.Play("Order", -1, 0f);
			special_time = Random.Range(special_time_max.x, special_time_max.y);
		}
	}

	/// <summary>
	/// Ends a running slash, then the dash; a CRS gets its controls locked afterwards.
	/// </summary>
	protected void EndDashEnemy() {
		if(slashing) EndSlash();
		EndDash ();

		if(ai_type == AI.Type.CRS) {
			LockControls(false);
		}
	}
	
	/// <summary>
	/// Rebuilds targets from tags. With init, it first reloads players and makes the first one
	/// player_target_script. Enemies, berserkers and neutrals list players first, then add
	/// characters by tag: enemies add berserk and ally, allies add berserk and enemy, and
	/// berserkers add every group. The first remaining entry becomes the target; failures start one
	/// retry 0.1 s later.
	/// </summary>
	public void FindTargets(bool init = true)
	{
		// Set player target and player array
		if(init)
		{
			players.Clear();

			Player[] potential_target = GameManager.GetAvailablePlayers();

			// Prevent wrong initiation
			if(potential_target.Length == 0)
			{
				// No players are available yet, so it retries later instead of targeting nothing.
				if(find_target_coroutine == null)
				{
					find_target_coroutine = StartCoroutine(WaitAndFindTargets());
				}
				return;
			}
			else
			{
				foreach(Player p in potential_target)
				{
					if(p != null && p.transform.parent != null)
					{
						players.Add(p.transform.parent.gameObject);
					}
				}

				player_target_script = potential_target[0];
			}
		}

		// Reset targets
		targets.Clear();

		// Player targeting
		if(type != Global.Tags.ally)
		{
			if(type == Global.Tags.enemy || type == Global.Tags.berserk || type == Global.Tags.neutral)
			{
				foreach(GameObject go in players)
				{
					targets.Add(go);
				}
			}
		}

		// Enemy targeting
		GameObject[] possible_targets;
		if(type == Global.Tags.enemy && char_name != Character.Name.BOSS)
		{
			GameObject[] t0 = GameObject.FindGameObjectsWithTag(Global.Tags.berserk);
			GameObject[] t1 = GameObject.FindGameObjectsWithTag(Global.Tags.ally);

			possible_targets = new GameObject[t0.Length + t1.Length];
			t0.CopyTo(possible_targets, 0);
			t1.CopyTo(possible_targets, t0.Length);
		}
		else if(type == Global.Tags.ally)
		{
			GameObject[] t0 = GameObject.FindGameObjectsWithTag(Global.Tags.berserk);
			GameObject[] t1 = GameObject.FindGameObjectsWithTag(Global.Tags.enemy);

			if(t1.Length == 0)
			{
				t1 = GameObject.FindGameObjectsWithTag(Global.Tags.enemy);
			}
			possible_targets = new GameObject[t0.Length + t1.Length];
			t0.CopyTo(possible_targets, 0);
			t1.CopyTo(possible_targets, t0.Length);
		}
		else if(type == Global.Tags.berserk)
		{
			GameObject[] t0 = GameObject.FindGameObjectsWithTag(Global.Tags.berserk);
			GameObject[] t1 = GameObject.FindGameObjectsWithTag(Global.Tags.ally);
			GameObject[] t2 = GameManager.enemies.ToArray();

			// Fallback on the tagged enemies when the list is empty
			if(t2.Length == 0)
			{
				t2 = GameObject.FindGameObjectsWithTag(Global.Tags.enemy);
			}

			GameObject[] t3 = GameObject.FindGameObjectsWithTag(Global.Tags.neutral);

			possible_targets = new GameObject[t0.Length + t1.Length + t2.Length + t3.Length];

			// A berserk PIG leaves the berserk slots empty; the null entries are skipped below.
			if(ai_type != AI.Type.PIG)
			{
				t0.CopyTo(possible_targets, 0);
			}

			t1.CopyTo(possible_targets, t0.Length);
			t2.CopyTo(possible_targets, t0.Length + t1.Length);
			t3.CopyTo(possible_targets, t0.Length + t1.Length + t2.Length);
		}
		else if(type == Global.Tags.passive)
		{
			// Passive enemies keep an empty target list.
			return;
		}
		else
		{
			possible_targets = new GameObject[0];
		}

		// There is a surprise check if no target is found
		if(targets.Count == 0 && possible_targets.Length == 0 && type != Global.Tags.passive && type != Global.Tags.neutral)
		{
			if(find_target_coroutine == null)
			{
				find_target_coroutine = StartCoroutine(WaitAndFindTargets());
			}
			return;
		}

		// Add enemy targets if enemy or ally
		foreach(GameObject go in possible_targets)
		{
			if(go == null || go.transform.parent == null)
			{
				continue;
			}

			Enemy enemy_script = go.transform.parent.GetComponentInChildren<Enemy>();

			// Skipped: this enemy itself; zombie non-CRS enemies when this is an ally; and
			// same-named or same-type enemies for non-allies when berserk_attack_friends is off.
			if(enemy_script != null && (enemy_script == this || ((type == Global.Tags.ally && enemy_script.IsZombie() && !enemy_script.IsCRS()) || (!berserk_attack_friends && type != Global.Tags.ally && (go.transform.parent.name == transform.parent.name || ai_type == enemy_script.ai_type)))))
			{
				continue;
			}
			
			targets.Add(go.transform.parent.gameObject);
		}

		// Targets someone
		if(targets.Count > 0 && targets[0] != null)
		{
			// When players were added, the first entry is a player, and the nearest choice is left
			// to UpdateTargets.
			target_script = targets[0].GetComponentInChildren<Character>();

			if(target_script != null && target_script.ground_box != null)
			{
				target_body = target_script.gameObject;
				target_ground = target_script.ground_box;
				UpdateTargets();
			}
			else
			{
				target_script = null;

				if(find_target_coroutine == null)
				{
					find_target_coroutine = StartCoroutine(WaitAndFindTargets());
				}
			}
		}
		//  or loops until it finds a target to focus
		else
		{
			if(find_target_coroutine == null)
			{
				find_target_coroutine = StartCoroutine(WaitAndFindTargets());
			}
		}
	}

	/// <summary>
	/// Handle of the pending retry. Every start site checks it, so at most one WaitAndFindTargets
	/// runs at a time.
	/// </summary>
	private Coroutine find_target_coroutine;
	
	private IEnumerator WaitAndFindTargets()
	{
		// Waits 0.1 s, rebuilds everything, then frees the handle.
		yield return new WaitForSeconds(.1f);

		FindTargets();
		find_target_coroutine = null;
	}

	protected void UpdateTargets()
	{
		UpdateTargets(false);
	}

	protected void UpdateTargets(bool check_punched)
	{
		// Prunes invalid targets, applies the crowd rule, then selects the nearest remaining
		// target. With check_punched, targets this enemy cannot damage are skipped in the nearest
		// search.
		if(ground_box == null)
		{
			return;
		}

		Vector2 pos = ground_box.transform.position;
		bool has_player_alive = false;
		// The crowd rule applies only to visible non-boss enemies in DEFENSIVE, NORMAL or
		// OFFENSIVE state that are not hard-seeking.
		bool can_check = is_visible && char_name != Character.Name.BOSS && ai.GetAction() != AI.Action.HARD_SEEK && (ai.GetState() == AI.BehaviorState.DEFENSIVE || ai.GetState() == AI.BehaviorState.NORMAL || ai.GetState() == AI.BehaviorState.OFFENSIVE);

		for(int i = 0; i < targets.Count; i++)
		{
			// A destroyed entry schedules a rebuild, and nothing else changes this time.
			if(targets[i] == null)
			{
				if(find_target_coroutine == null)
				{
					find_target_coroutine = StartCoroutine(WaitAndFindTargets());
				}

				return;
			}

			Character c = targets[i].transform.GetComponentInChildren<Character>();

			// Dead, invisible, negative-special and excluded friendly characters are removed. The
			// i-- after RemoveAt keeps the loop on the element that moved into the slot.
			if
			(
				c == null || c == this 
					|| c.GetLife() == 0f 
					|| c.special < 0 
					|| !c.is_visible 
					|| (!berserk_attack_friends && c.transform.parent.name == transform.parent.name) 
					|| (type == Global.Tags.ally && c.IsZombie() && !c.IsCRS())
			)
			{
				targets.RemoveAt(i--);
			}
			else
			{
				if(c.IsPlayer())
				{
					has_player_alive = true;
				}

				if(can_check)
				{
					Player p = targets[i].transform.GetComponentInChildren<Player>();
					
					if(p != null)
					{
						// A player whose enemies_detected components sum to more than 1 (more than
						// 2 while punching) is dropped when this enemy is farther than
						// check_range. For example, enemies_detected (1, 1) sums to 2 and drops
						// it.
						bool condition_enemy_gap = p.enemies_detected.x + p.enemies_detected.y > (p.punch > 0 ? 2 : 1);
						bool condition_enemy_distance = false;

						if(condition_enemy_gap)
						{
							if(Vector2.Distance(pos, p.ground_box.transform.position) > check_range)
							{
								condition_enemy_distance = true;
							}

							if(condition_enemy_distance)
							{
								targets.RemoveAt(i--);
							}
						}
					}
				}
			}
		}
		
		// Hostile enemies need a living player in the list; without one they retry later.
		if(!has_player_alive && type != Global.Tags.ally && type != Global.Tags.berserk)
		{
			if(find_target_coroutine == null)
			{
				find_target_coroutine = StartCoroutine(WaitAndFindTargets());
			}

			return;
		}

		int new_target_index = 0;
		int total_targets = targets.Count;
		bool first_validation = false;

		if(total_targets == 0)
		{
			target_ground = null;
			target_body = null;
			target_script = null;

			// With nothing left, the target is cleared and the enemy walks or stands with equal
			// odds.
			if(can_check)
			{
				if(Random.Range(0f, 1f) > 0.5f)
				{
					ai.SetAction(AI.Action.WALK);
				}
				else
				{
					ai.SetAction(AI.Action.STAY);
				}
			}

			return;
		}
		else if(total_targets > 1) // Setting up near target
		{
			// Index 0 is the default, and the loop compares only later entries against the current
			// best. So the first entry stays selected unless a closer valid one is found.
			for(int i = 1; i < total_targets; i++)
			{
				if(i == new_target_index)
				{
					continue;
				}

				// Skip targets that can't be hit
				if(check_punched)
				{
					if(!targets[i].GetComponentInChildren<Character>().CanTakeDamage(this))
					{
						continue;
					}
				}

				Character c = targets[i].GetComponentInChildren<Character>();

				if(c.IsReviving() || c.GetLife() == 0f || !c.is_visible)
				{
					continue;
				}

				// Select the nearest target
				if(Vector2.Distance(pos, targets[i].transform.FindChild("GroundHitbox").position) < Vector2.Distance(pos, targets[new_target_index].transform.FindChild("GroundHitbox").position))
				{
					// Distances are measured to each target's child named GroundHitbox.
					new_target_index = i;
				}
			}
		}
		else
		{
			first_validation = true;
		}

		// Do not unecessary retarget to save performances
		if(target_index != new_target_index || first_validation)
		{
			// The target is reassigned only when the index changes or there is a single target.
			if(new_target_index < targets.Count)
			{
				target_script = targets[new_target_index].GetComponentInChildren<Character>();

				if(target_script != null && target_script.ground_box != null)
				{
				    target_body = target_script.gameObject;
				    target_ground = target_script.ground_box;
					target_index = new_target_index;
				}
				else
				{
					target_script = null;
				}
			}
		}
		
		// Add ally resource
		if(type == Global.Tags.ally && current_life > 0f && seeker.Count < 2 && target_script != null && target_ground != null && target_ground.tag == Global.Tags.enemy)
		{
			// Allies register on the seeker list of up to two hostile targets, and force those
			// enemies to target them back.
			seeker.Add(target_script);
			target_script.SendMessage("SetForcedTarget", this, SendMessageOptions.DontRequireReceiver);
		}
		
		if(current_life > 0f && ground_box != null)
		{
			// Out of level view detection
			if(!GameManager.survival && GameManager.current_scene != "Level 5-5" && GameManager.current_scene != "Level 7-3" && char_name != Character.Name.BOSS)
			{
				// Living non-boss enemies left 30 units behind the camera (20 with forced
				// scrolling) are destroyed, except in survival and in the scenes named Level 5-5
				// and Level 7-3.
				if(ground_box.transform.position.x < Camera.main.transform.position.x - (CameraFollowing.HasForcedScrolling() ? 20f : 30f))
				{
					ForceDestroy();
				}
			}
		}
	}

	/// <summary>
	/// Refreshes the three front flags from a line cast twice check_range ahead, and target_near
	/// from a cast along the movement. It also punches a flagged destructible within punch range
	/// when no character is ahead, and picks up a floor weapon when it can, switching to BERSERK.
	/// </summary>
	public void DetectTarget()
	{
		Vector2 pos = ground_box.transform.position;
		
		target_front = false;
		target_front_close = false;
		target_front_far = false;

		if(targets.Count == 0)
		{
			return;
		}

		bool front_player = false;
		bool front_destructible = false;
		Destructible destructible_script = null;
		
		// Only the first hostile ground hitbox ahead counts, and dead players are ignored. Any
		// distance sets far, under check_range sets front, and under punch_range sets close.
		RaycastHit2D[] ray = Physics2D.LinecastAll(pos, new Vector2(pos.x + dir_x * check_range * 2f, pos.y), 1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Destructible"));
		foreach(RaycastHit2D r in ray)
		{
			Collider2D c = r.collider;

			if(c == null)
			{
				continue;
			}
			// Detect destructibles
			else if(c.tag == "Destructible")
			{
				// A destructible counts only if it is met before any character; enemies holding a
				// GUN_BIG_HOLD ignore it.
				if(!front_player && destructible_script == null)
				{
					// Exclude heavy punching with weapons
					if(weapon == null || weapon.type != Weapon.Type.GUN_BIG_HOLD)
					{
						destructible_script = c.GetComponent<Destructible>();
						
						if(destructible_script != null && destructible_script.GetLife() > 0f)
						{
							float dist_dest = Vector2.Distance(r.point, pos);

							if(dist_dest < punch_range)
							{
								front_destructible = true;
							}
						}
					}
				}
			}
			else
			{
				if(IsEnemy(c.gameObject) && c.gameObject.GetInstanceID() != ground_box.GetInstanceID())
				{
					Player player = c.transform.parent.GetComponentInChildren<Player>();

					if(player != null && player.IsDead())
					{
						continue;
					}

					front_player = true;
					target_front_far = true;
					float dist = Vector2.Distance(c.transform.position, pos);
					
					if(dist < check_range)
					{
						target_front = true;
						
						if(dist < punch_range)
						{
							target_front_close = true;
						}
					}

					break;
				}
			}
		}
		
		// Check target near
		if(move.x != 0f)
		{
			// target_near is refreshed only while moving horizontally, and otherwise keeps its
			// last value.
			target_near = false;

			Vector3 move_sign = move.normalized;

			ray = Physics2D.LinecastAll(pos, new Vector2(pos.x + move_sign.x * check_range, pos.y + move_sign.y * check_range), 1 << LayerMask.NameToLayer("GroundHitbox"));
			foreach(RaycastHit2D r in ray)
			{
				Collider2D c = r.collider;

				if(c != null && IsEnemy(c.gameObject) && c.gameObject.GetInstanceID() != ground_box.GetInstanceID())
				{
					Player player = c.transform.parent.GetComponentInChildren<Player>();
					
					if(player != null && player.IsDead())
					{
						continue;
					}

					target_near = true;
					
					break;
				}
			}
		}
		
		// Punch the destructible in front
		if(front_destructible)
		{
			if(!front_player)
			{
				if(destructible_script.detected_by_enemies && punch == 0)
				{
					// Punching the destructible clears the front flags, so ManageAI does not also
					// attack a character behind it.
					if(nb_combos > -1)
					{
						target_front = false;
						target_front_far = false;
						punch = 1;
						combo = 1;
						LaunchPunch(dir_x);
						
						return;
					}
				}
			}
		}
		
		// Take new weapon on the floor
		if(controls_activated && IsInputAvailable(true) && !grab && !pick && punch == 0 && punch_cooldown == 0f && can_take_weapon && weapon == null)
		{
			Weapon w = PickWeapon(true);
			
			if(w != null)
			{
				weapon = w;
				AnimateWeapon();
				
				ai.SetState(AI.BehaviorState.BERSERK);
			}
		}
	}

	public Character GetTarget()
	{
		return target_script;
	}

	/// <summary>
	/// Forces c as the target until it dies or this enemy is damaged (COPs excepted). Allies reach
	/// it through SendMessage and GiveOrder calls it directly; c must not be null.
	/// </summary>
	public void SetForcedTarget(Character c)
	{
		target_script = c;
		target_ground = c.ground_box;
		target_body = c.gameObject;
		target_forced = true;
		ai.SetStateForced(AI.BehaviorState.BERSERK);
	}

	/// <summary>
	/// Dropping the target also turns the enemy neutral by tag.
	/// </summary>
	public void ResetTarget()
	{
		target_script = null;
		ground_box.tag = Global.Tags.neutral;
	}

	private void DetectCloseEnemies()
	{
		Vector2 pos = transform.position;
		// Looks in a 4 by 2.4 box around the enemy for a teammate with the same tag. The first one
		// busy with anything but STAY or WALK makes this enemy walk (on rolls above 0.7) or stand,
		// so they do not all rush at once.
		Collider2D[] square = Physics2D.OverlapAreaAll(new Vector2(pos.x - 2f, pos.y - 1.2f), new Vector2(pos.x + 2f, pos.y + 1.2f), 1 << LayerMask.NameToLayer("GroundHitbox"));
		
		foreach(Collider2D c in square)
		{
			if(c.gameObject.GetInstanceID() == ground_box.GetInstanceID() || c.gameObject.tag != ground_box.tag)
			{
				continue;
			}

			Enemy enemy_script = c.gameObject.transform.parent.GetComponentInChildren<Enemy>();

			if(enemy_script == null)
			{
				continue;
			}
			
			float random = Random.Range(0f, 1f);
			AI.Action action = enemy_script.ai.GetAction();
			
			// Ease up enemies working together
			if(action != AI.Action.STAY && action != AI.Action.WALK)
			{
				if(random > .7f)
				{
					ai.SetAction(AI.Action.WALK);
				}
				else
				{
					ai.SetAction(AI.Action.STAY);
				}
				
				break;
			}
		}
	}
	
	/// <summary>
	/// Countdown between ally wander choices in FollowPlayer; 0 means a new choice is due.
	/// </summary>
	private float follow_waiting = 0f;
    /// <summary>
    /// Keeps an ally near player_target_script. While follow_timer is positive, calls are skipped
    /// until it runs out, then it reloads and continues. Too far or off screen, the ally catches
    /// up; otherwise it stands, facing the player's direction, or reacts to its own target when
    /// allow_action is set. Allies within 5 units also wander at random.
    /// </summary>
    private void FollowPlayer(bool allow_action = false)
    {
        // Delay between two follow checks
		if(follow_timer > 0f)
		{
			follow_timer -= GameManager.delta;
			
			if(follow_timer <= 0f)
			{
				follow_timer = Global.follow_timer_max;
			}
			else
			{
				return;
			}
		}

        if(player_target_script == null || !controls_activated || GameManager.IsPlayerWaiting())
        {
            return;
        }
        
        // Distance info
        Vector2 pos_enemy = ground_box.transform.position;
        Vector2 pos_player = player_target_script.ground_box.transform.position;
        float target_distance = Vector2.Distance(pos_enemy, pos_player);

        // The player counts as close within max_distance_player, doubled when the player stands
        // still.
        player_front = target_distance < max_distance_player * (player_target_script.move == Vector2.zero ? 2f : 1f);
        Vector2 orientation = new Vector2(pos_player.x - pos_enemy.x, pos_player.y - pos_enemy.y);

        // Follower too far, gets back on track
        if(!player_front || !is_visible || (targets.Count == 0 && ai_type != AI.Type.RIOT_GIRL))
        {
            // Catch-up on each axis is proportional under 1 unit and full beyond, with dead zones
            // of 3 units in x and 0.8 in y. Horizontal speed is then capped at the player's own
            // move.x, so the ally does not overtake.
            Move(Mathf.Abs(pos_enemy.x - pos_player.x) > 3f ? (Mathf.Abs(orientation.x) < 1f ? orientation.x : Mathf.Sign(orientation.x)) : 0f, Mathf.Abs(pos_enemy.y - pos_player.y) > .8f ? (Mathf.Abs(orientation.y) < 1f ? orientation.y : Mathf.Sign(orientation.y)) : 0f);

            if(player_target_script.move.x != 0f)
            {
                if(Mathf.Abs(ground_box_rigidbody2D.velocity.x) > Mathf.Abs(player_target_script.move.x))
                {
                    ground_box_rigidbody2D.velocity = new Vector2(player_target_script.move.x, ground_box_rigidbody2D.velocity.y);
                }
            }
        }
		// Maintain a distance with the player
		else if(!allow_action)
		{
			ai.SetAction(AI.Action.STAY);
			Look(player_target_script.dir_x);
			Move(0f, 0f);
		}
        // Check an enemy nearby
		else if(target_script != null && target_script.ground_box != null && !target_script.punched && target_script.GetLife() > 0f)
        {
            // With allow_action, the ally compares its target's distance with the player's. If the
            // target is farther, it stays (inside 3 units) or walks toward the player; if nearer,
            // it goes around; if equal, it stands.
            float target_distance_to_player = Vector2.Distance(pos_enemy, target_script.ground_box.transform.position);

            if(target_distance_to_player > target_distance)
            {
                // Player gets too close from the partner
                if(target_distance < 3f)
                {
                    ai.SetAction(AI.Action.STAY);
                }
                // Follows the player
				else
				{
					Move(Mathf.Abs(pos_enemy.x - pos_player.x) > .5f ? Mathf.Sign(orientation.x) : 0f, Mathf.Abs(pos_enemy.y - pos_player.y) > .5f ? Mathf.Sign(orientation.y) : 0f);
				}
			}
            else if(target_distance_to_player < target_distance)
            {
                ai.SetAction(AI.Action.BYPASS);
            }
            else
            {
                ai.SetAction(AI.Action.STAY);
				Move(0f, 0f);
            }
        }
            
		// Look toward the player
        if(!allow_action || targets.Count == 0)
        {
			if(can_flip && grounded && !punched)
			{
				if(punch == 0 && Mathf.Sign(dir_x) != Mathf.Sign(orientation.x))
				{
					Look((int)-Mathf.Sign(orientation.x));
				}
			}
		}

		// Keep the ally inside the camera view
		if(ai_type == AI.Type.PETUKHI && GameManager.current_scene == "Level 2-1" && !GameManager.IsStartAnimation() && controls_activated && !is_visible && !GameManager.IsPlayingFatality())
		{
			pos_enemy = ground_box.transform.position;
			
			float camera_orientation = Camera.main.WorldToViewportPoint(pos_enemy).x;
			
			if(camera_orientation < 0f)
			{
				// In the scene named Level 2-1, a PETUKHI leaving the view is placed back at 6 or
				// 94 percent of the view width.
				pos_enemy.x = Camera.main.ViewportToWorldPoint(new Vector3(0.06f, 0f, 0f)).x;
				ground_box.transform.position = transform.position = pos_enemy;
			}
			else if(camera_orientation > 1f)
			{
				pos_enemy.x = Camera.main.ViewportToWorldPoint(new Vector3(0.94f, 0f, 0f)).x;
				ground_box.transform.position = transform.position = pos_enemy;
			}
		}

		if(type == Global.Tags.ally)
		{
			// Wander around the player when close enough
			if(target_distance <= 5f)
			{
				// Each wander cycle has a 50 percent chance of picking a random point within 3
				// units in x and 0.8 in y, kept only if at least 1 unit away. The cycle then waits
				// 3 s, or 2 s without a point. Moving there flips the ally toward its motion and
				// stops within 0.3 units.
				if(follow_waiting == 0f)
				{
					follow_waiting = 3f;

					// Chance to move around the player
					if(Random.Range(0f, 1f) > .5f)
					{
						Vector2 destination = new Vector2(ground_box.transform.position.x + Random.Range(-3f, 3f), ground_box.transform.position.y + Random.Range(-.8f, .8f));
						
						if(Vector2.Distance(pos_enemy, destination) > 1f)
						{
							target_destination = destination;
						}
					}
					else
					{
						follow_waiting = 2f;
					}
				}
				else
				{
					if(target_destination != Vector2.zero)
					{
						Vector2 pos = ground_box.transform.position;
						Vector2 new_move = new Vector2(target_destination.x - pos.x, target_destination.y - pos.y).normalized;
						
						if(new_move.x < .2f && new_move.x > -.2f)
						{
							new_move.x = 0f;
						}
						
						if(new_move.y < .2f && new_move.y > -.2f)
						{
							new_move.y = 0f;
						}
						
						Move(new_move.x, new_move.y);

						if(new_move.x != 0f && Mathf.Sign(new_move.x) != dir_x)
						{
							Flip();
						}
						
						if(Vector2.Distance(pos, target_destination) < 0.3f)
						{
							target_destination = Vector2.zero;
						}
					}
					else if(target_script == null)
					{
						ai.SetAction(AI.Action.STAY);
					}

					follow_waiting -= GameManager.delta;
					
					if(follow_waiting < 0f)
					{
						follow_waiting = 0f;
					}
				}
			}
			else
			{
				follow_waiting = 0f;
				target_destination = Vector2.zero;
			}
		}
    }
    
	// Prepares the weapon used while giving an order
	protected void StartGiveOrder()
	{
		// The order weapon is created inactive. EndGiveOrder destroys it, and ResetCombo releases
		// it as a real weapon if the order is interrupted.
		weapon_temp = Instantiate(weapon_object, ground_box.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
		weapon_temp.SetActive(false);
	}

	/// <summary>
	/// Shared by every Enemy, so only one order runs at a time. GiveOrder and CheckOrder refuse to
	/// start another until EndGiveOrder clears it.
	/// </summary>
	public static bool order_given = false;
	protected void GiveOrder()
	{
		// The enemy is invincible while giving the order. If a last attacker is known, every
		// living non-ally enemy of difficulty 1 or less whose input is free is forced onto that
		// attacker, and idle or walking COPs also play ReceiveOrder. The game and camera event is
		// then triggered.
		if(!is_visible || order_given)
		{
			return;
		}
		
		invincible = true;
		order_given = true;
		
		List<Enemy> enemies = GameManager.GetEnemies();

		foreach(Enemy e in enemies)
		{
			if(e == null || e.GetLife() == 0f || e.difficulty > 1 || force_vomit || !e.IsInputAvailable() || e.type == Global.Tags.ally)
			{
				continue;
			}
			
            // Only when an attacker is known
			if(last_attacker != null)
			{
				if(e.ai_type == AI.Type.COP)
				{
					if(e.anim_info.IsName("Idle") || e.anim_info.IsName("Walk"))
					{
						e.ReceiveOrder();
					}
				}
				e.SetForcedTarget(last_attacker);
			}
		}
		
		GameManager.ActivateEvent();
		GameManager.camera_zoom.ActivateEvent(this);
	}

	public void ReceiveOrder()
	{
		// The animation lasts until receive_order_timer runs out in Update, which then sends the
		// enemy berserk.
		LockControls();

		receive_order_timer = 1f;

		anim.Play("ReceiveOrder", -1, 0f);
	}

	protected void EndGiveOrder()
	{
		// Reverses GiveOrder: normal animation speed, order slot freed, temporary weapon
		// destroyed, vulnerability and controls restored.
		anim.speed = 1f;
		order_given = false;
		
		Destroy(weapon_temp);
		weapon_temp = null;

		invincible = false;
		
		ReleaseControls();
	}

	private void DetectSquad(AI.Action action)
	{
		Vector2 pos = transform.position;
		// Every same-tag member in a 3 by 2 box, this enemy included, copies the action through
		// MakeSquad.
		Collider2D[] square = Physics2D.OverlapAreaAll(new Vector2(pos.x - 1.5f, pos.y - 1f), new Vector2(pos.x + 1.5f, pos.y + 1f), 1 << LayerMask.NameToLayer("GroundHitbox"));
		
		foreach(Collider2D c in square)
		{
			// Check the same enemies to copy the actions
			if(c.gameObject.tag != ground_box.tag)
			{
				continue;
			}

			Enemy e = c.gameObject.transform.parent.GetComponentInChildren<Enemy>();
			
			if(e != null)
			{
				e.MakeSquad(action);
			}
		}
	}

	private void MakeSquad(AI.Action action)
	{
		// A squad member farther from its target than the AI's maximum player distance stands
		// instead of fleeing.
		if(target_distance > ai.GetMaxPlayerDistance() && action == AI.Action.FLEE)
		{
			action = AI.Action.STAY;
		}

		ai.SetAction(action);
	}

	public void Detect(Character c)
	{
		// Turns toward c and kicks, unless the enemy is attacking, slashing or without controls,
		// or the boss is dead.
		if(!controls_activated || punch != 0 || slash_speed != 0f || GameManager.boss_death)
		{
			return;
		}

		Look((int)-Mathf.Sign(c.ground_box.transform.position.x - ground_box.transform.position.x));
		
		LaunchKick(dir_x);
	}

	public void Alert(bool expand)
	{
		// Alerting always re-enables turning. The expanding pass calls Alert(false) on the others,
		// so propagation goes only one level deep.
		if(!can_flip)
		{
			can_flip = true;
		}

		// Porter alert
		if(ai.GetState() == AI.BehaviorState.ZOMBIE && ai_type == AI.Type.PORTER && is_visible)
		{
			// A visible zombie PORTER wakes into DEFENSIVE.
			ai.SetState(AI.BehaviorState.DEFENSIVE);

			if(expand)
			{
				List<Enemy> enemies = GameManager.GetEnemies();
				
				foreach(Enemy e in enemies)
				{
					e.Alert(false);
				}
			}
		}

		// Guard alert
		if(ai_type == AI.Type.GUARD && difficulty > 1)
		{
			if(ai.GetState() == AI.BehaviorState.DEFENSIVE)
			{
				// A GUARD above difficulty 1 goes from DEFENSIVE to OFFENSIVE.
				ai.SetState(AI.BehaviorState.OFFENSIVE);
				
				if(expand)
				{
					List<Enemy> enemies = GameManager.GetEnemies();

					foreach(Enemy e in enemies)
					{
						e.Alert(false);
					}
				}
			}
		}
		// Pig alert
		else if(ai_type == AI.Type.PIG && is_visible)
		{
			if(current_life > 0f && targets.Count == 0)
			{
				// A visible, living PIG with no targets drops its anchor, becomes berserk and
				// hard-seeks. With expand, each neutral-tagged object's parent must carry an Enemy
				// to alert.
				center_pos = Vector2.zero;
				ground_box.tag = Global.Tags.berserk;
				type = Global.Tags.berserk;
				FindTargets();
				UpdateTargets();
				ai.SetState(AI.BehaviorState.BERSERK);
				ai.SetAction(AI.Action.HARD_SEEK);
			}

			if(expand)
			{
				GameObject[] natives = GameObject.FindGameObjectsWithTag(Global.Tags.neutral);
	
				foreach(GameObject go in natives)
				{
					go.transform.parent.GetComponentInChildren<Enemy>().Alert(false);
				}
			}
		}
	}

	public void Shock(bool expand)
	{
		// Stun all the gang at the same time when a fellow gets hit
		if(expand && target_body != null)
		{
			// With expand, every enemy sharing this enemy's target body is shocked without further
			// expansion; spawn-waiting and death-waiting enemies are excepted. Each entry in
			// GameManager.enemies must have an Enemy under its parent.
			GameObject[] arr = GameManager.enemies.ToArray ();

			foreach(GameObject go in arr)
			{
				if(go == null)
				{
					continue;
				}

				Enemy e = go.transform.parent.GetComponentInChildren<Enemy>();
				
				if(e.target_body != null && e.target_body.GetInstanceID() == target_body.GetInstanceID() && !e.spawn_waiting && e.wait_enemy_death == null)
				{
					e.Shock(false);
				}
			}
		}
		
		// Dead, airborne, grabbed, small and passive-tagged enemies are not shocked.
		if(current_life == 0f || !grounded || catched || little_char || (ground_box != null && ground_box.tag == Global.Tags.passive))
		{
			return;
		}

		// Bosses are not shocked
		if(char_name != Character.Name.BOSS && ai.GetState() != AI.BehaviorState.ZOMBIE && ai.GetState() != AI.BehaviorState.CAMP && is_visible)
		{
			// The stun forces ZOMBIE for shocked_cooldown_max seconds. The underlying state is set
			// to DEFENSIVE and takes over once UpdateAI cancels the forced one.
			if(controls_activated)
			{
				LockControls();
				ResetCombo();
				anim.Play("Hit", -1, .75f);
				struck = true;
				hited = true;
				punched = false;
			}
			
			ai.SetStateForced(AI.BehaviorState.ZOMBIE);
			shocked_cooldown = shocked_cooldown_max;

			ai.SetState(AI.BehaviorState.DEFENSIVE);
		}
	}

	public void HurtLock()
	{
		// Bosses are not locked
		if(char_name != Character.Name.BOSS && ai.GetState() != AI.BehaviorState.ZOMBIE && !blocking)
		{
			// A half-second forced ZOMBIE lock for non-boss enemies that are not blocking.
			// Controls are locked only when the enemy is grounded and standing.
			if(controls_activated && grounded && !punched)
			{
				LockControls();
			}
			
			ai.SetStateForced(AI.BehaviorState.ZOMBIE);
			struck = true;
			shocked_cooldown = .5f;
		}
	}

	protected override void EndDash()
	{
		base.EndDash();

		// A player-controlled SOLDIER turns around when its dash ends.
		if(ai_type == AI.Type.SOLDIER && is_player)
		{
			Flip();
		}
	}

	private void LaunchSpecial()
	{
		// Needs a grounded target that this enemy can damage (RIOT_GIRL skips the damage check),
		// and visibility. Bag throwers and SOLDIER_FEMALE start their special on rolls above 0.3
		// once the cooldown is over and they stand between 5 and 95 percent of the view width.
		// They then roll a new cooldown.
		if(target_script != null)
		{
			if(!target_script.grounded || (ai_type != AI.Type.RIOT_GIRL && !target_script.CanTakeDamage(this)))
			{
				return;
			}
		}
		
		if(!is_visible)
		{
			return;
		}

		// Bag launch attack
		if(ai_type == AI.Type.WAITER || ai_type == AI.Type.CHEMIST || ai_type == AI.Type.RIOT_GIRL)
		{
			float random = Random.Range(0f, 1f);

			if(weapon == null && throwing == 0 && special_time == 0f && !target_script.punched && random > .3f)
			{
				// In the scene named Level 8-5, bags are thrown only against an active suction.
				if(GameManager.current_scene == "Level 8-5" && (BossMouth.suction_characters_speed == 0f || BossMouth.suction_dir == dir_x))
				{
					return;
				}

				Vector3 pos = Camera.main.WorldToViewportPoint(ground_box.transform.position);

				if(pos.x > .05f && pos.x < .95f)
				{
					DoSpecial();
					special_time = Random.Range(special_time_max.x, special_time_max.y);
				}
			}
		}
		// Distract launch attack
		else if(ai_type == AI.Type.SOLDIER_FEMALE)
		{
			float random = Random.Range(0f, 1f);

			if(special_time == 0f && random > .3f)
			{
				Vector3 pos = Camera.main.WorldToViewportPoint(ground_box.transform.position);

				if(pos.x > .05f && pos.x < .95f)
				{
					DoSpecial();
					special_time = Random.Range(special_time_max.x, special_time_max.y);
				}
			}
		}
	}

	protected void LaunchSpecialFX()
	{
		// The effect is drawn above the enemy and mirrored when facing left.
		GameObject pinata = Instantiate(special_fx, action_point.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
		
		pinata.GetComponent<SpriteRenderer>().sortingOrder = sprite_renderer.sortingOrder + 1;
		
		if(dir_x == -1)
		{
			pinata.transform.localScale = new Vector3(-1f, 1f, 1f);
		}
	}

	public void DoSpecial()
	{
		// Locks controls and flags the special; the animation carries it out from there.
		LockControls();
		
		special = 1;
	}

	public void SpawnWeapon(GameObject w)
	{
		// Spawns w at the enemy and adopts it as the held weapon with a matching shadow, setting
		// this enemy as owner.
		GameObject new_weapon = UnityEngine.Object.Instantiate<GameObject>(w);
		new_weapon.transform.position = transform.position;
		weapon = new_weapon.GetComponentInChildren<Weapon>();

		if(shadow_maker != null)
		{
			weapon.ChangeShadowType(shadow_maker.shadow_reflection);
		}

		AnimateWeapon();
		weapon.SetOwner(this);
	}

	public void CreateWeapon()
	{
		// Does nothing without a prefab, when already armed, or while knocked down;
		// next_weapon_object takes precedence over weapon_object.
		if(weapon_object == null || weapon != null)
		{
			return;
		}

		// Weapon thrown while knockedout
		if(punched)
		{
			return;
		}
		
		GameObject new_weapon_object = UnityEngine.Object.Instantiate<GameObject>(next_weapon_object != null ? next_weapon_object : weapon_object);

		OnCreateWeapon(new_weapon_object);
	}

	private void OnCreateWeapon(GameObject new_weapon_object)
	{
		// Uses ForceOwner rather than SetOwner. Bag throwers and THUG throw the weapon at once, a
		// JUNKIE regains control, and the special always ends.
		new_weapon_object.transform.position = transform.position;
		weapon = new_weapon_object.GetComponentInChildren<Weapon>();
		
		if(shadow_maker != null)
		{
			weapon.ChangeShadowType(shadow_maker.shadow_reflection);
		}

		AnimateWeapon();
		weapon.ForceOwner(this);

		if(ai_type == AI.Type.WAITER || ai_type == AI.Type.CHEMIST || ai_type == AI.Type.THUG || ai_type == AI.Type.RIOT_GIRL)
		{
			LaunchThrowWeapon();
		}
		else if(ai_type == AI.Type.JUNKIE)
		{
			ReleaseControls();
		}

		EndSpecial();
	}

	public void LaunchFloorAttack(Vector3 pos)
	{
		// Drops the enemy from 11 units above pos, with locked_y set to pos.y. The fall detection
		// zone launches it forward and up.
		grounded = false;
		joint.enabled = false;
		spawn_attack = true;
		locked_y = pos.y;
		
		transform.position = new Vector2(pos.x, pos.y + 11f);
		body_rigidbody2D.velocity = Vector2.zero;
		
		if(fall_detection_zone != null)
		{
			fall_detection_zone.SetLauncher(this);
			fall_detection_zone.Ejection(new Vector2(dir_x, 1f));
		}
		
		PlaySound(Soundbank.rope_slide_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false);
	}

	protected void EnemySlash()
	{
		// LaunchSlash takes 1 for the slash and 2 for the slash kick.
		StartCoroutine(LaunchSlash(1));
	}

	protected void EnemySlashKick()
	{
		StartCoroutine(LaunchSlash(2));
	}

	/// <summary>
	/// Starts berserk with the injection sound; EndInject then closes the special and frees
	/// controls.
	/// </summary>
	private void Inject()
	{
		ActivateBerserk();
		PlaySound(Soundbank.inject_self_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false);
	}

	private void EndInject()
	{
		EndSpecial();
		ReleaseControls();
	}

	public override void ActivateBerserk()
	{
		base.ActivateBerserk();

		// Enemies use the shared enemy berserk duration and their optional material, plus the
		// afterimage trail.
		berserk_time = Global.enemy_berserk_time;

		if(berserk_material != null)
		{
			sprite_renderer.material = berserk_material;
		}

		ActiveBerserkTrail();
	}

	private void ActiveBerserkTrail()
	{
		// Creates the trail child once; later activations reuse it.
		if(trail_object == null)
		{
			GameObject new_object = new GameObject("Trail");
			new_object.transform.SetParent(transform);
			new_object.transform.localPosition = Vector3.zero;
			trail_sprite = new_object.AddComponent<SpriteRenderer>();
			trail_sprite.sortingLayerName = "Characters";
			trail_sprite.material = new Material(default_mat);
			trail_sprite.color = new Color(1f, 1f, 1f, .2f);

			trail_object = new_object;
		}
	}

	/// <summary>
	/// Destroying the trail makes LateUpdate's null checks stop the effect.
	/// </summary>
	private void DeactiveBerserkTrail()
	{
		if(trail_object != null)
		{
			Destroy(trail_object);
		}
	}

	public override void EndBerserk()
	{
		// Besides ending berserk, this drops the forced target and forced AI state. A BRATVA dies
		// when berserk ends: it drops its weapon, settles grounded at zero life, and uses the
		// DeadStab pose (special -3) when not already knocked down.
		base.EndBerserk();
		target_forced = false;

		ai.CancelStateForced();

		if(berserk_material != null)
		{
			CancelTempMaterial();
		}

		// Dies after berserk
		if(ai_type == AI.Type.BRATVA)
		{
			LockControls();
			ResetCombo();
			DropWeapon(true);

			CheckHelmet();
			
			joint.enabled = grounded = hited = struck = true;

			current_life = 0f;
			
			if(!punched)
			{
				special = -3;
			}

			can_vomit = false;
		}
	}

	protected void Mock()
	{
		// KOZLI spits. A HENCHMAN lights its helmet point, which ManageAI checks so that the mock
		// happens only once.
		if(ai_type == AI.Type.KOZLI)
		{
			EmitGobOfSpit();
		}
		else if (ai_type == AI.Type.HENCHMAN && helmet_point != null)
		{
			helmet_point_active = true;
			helmet_point.GetComponent<SpriteRenderer>().enabled = true;

			if(helmet_point_emitter != null)
			{
				helmet_point_emitter.Play();
			}
		}
	}

	protected void CheckPunch()
	{
		// Weapon hold
		if(weapon != null && weapon.took_hit && weapon.GetLife() > 0f)
		{
			// When the held weapon absorbed a hit and still has life, the attack replays up to
			// Global.nb_weapon_hold - 1 times. Hold weapons rewind the animation by a recovery
			// amount that depends on type, and GUN_BIG_HOLD restarts from the beginning.
			if(++nb_weapon_hold < Global.nb_weapon_hold)
			{
				weapon.took_hit = false;
				punch = 1;

				if(weapon.type == Weapon.Type.SMALL_HOLD)
				{
					StartCoroutine(Punch());
					anim.Play("PunchWeapon", 0, anim_info.normalizedTime - Global.animation_recovery_small_hold);
				}
				if(weapon.type == Weapon.Type.BIG_HOLD)
				{
					StartCoroutine(Punch());
					anim.Play("PunchWeapon", 0, anim_info.normalizedTime - Global.animation_recovery_big_hold);
				}
				else if(weapon.type == Weapon.Type.GUN_BIG_HOLD)
				{
					anim.Play("PunchWeapon", 0, 0f);
				}
			}
		}
	}

	private bool IsInputAvailable()
	{
		return IsInputAvailable(true);
	}

	public override bool IsInputAvailable(bool with_grounded)
	{
		// Also blocks input while charging or during BRATVA's punch 2 move.
		return base.IsInputAvailable(with_grounded) && charge == 0 && punch != 2;
	}

	protected bool CanCharge()
	{
		// Besides checking, this starts the charge when allowed. Only the listed types with their
		// dash flags qualify, and the enemy must be visible and neither charging nor dashing. The
		// target must be damageable, free and standing.
		if(charge == 0 && is_visible && dash == 0)
		{
			if((ai_type == AI.Type.FREAK && can_dash && can_tackle) || (ai_type == AI.Type.CRAZY_KNIFE && can_dash) || (ai_type == AI.Type.THUG && can_dash && weapon == null) || (ai_type == AI.Type.CRS && can_dash) || (ai_type == AI.Type.SPECIAL_FORCE && can_dash) || (ai_type == AI.Type.CRAMP && can_dash))
			{
				if(target_script.CanTakeDamage(this) && !target_script.catched && !target_script.punched)
				{
					LockControls();
					Charge();
					
					return true;
				}
			}
		}

		return false;
	}

	protected void DoCharge(float random)
	{
		// Charges on rolls above 0.2 for allies or 0.4 for others. CRAMP dashes forward with a
		// grab, and TRAMP rolls a special cooldown before charging.
		if(charge == 0 && dash == 0 && punch == 0 && !grab && charge == 0 && is_visible)
		{
			if(random > (type == Global.Tags.ally ? 0.2f : 0.4f))
			{
				LockControls();
				
				nb_punch_ground = 0;
				
				if(ai_type == AI.Type.CRAMP && !target_script.catched)
				{
					Dash(new Vector2(dash_speed.x * dir_x, 0f));
					grab = true;
				}
				else
				{
					if(ai_type == AI.Type.TRAMP)
					{
						special_time = Random.Range(special_time_max.x, special_time_max.y);
					}
					
					Charge();
				}
			}
		}
	}

	public bool CanTakeWeapon(Weapon.Type type)
	{
		// Maps each weapon type to its inspector flag; any other type is refused.
		if(type == Weapon.Type.DEFAULT && can_take_default_weapon)
		{
			return true;
		}
		else if(type == Weapon.Type.BIG && can_take_big_weapon)
		{
			return true;
		}
		else if(type == Weapon.Type.BIG_CUT && can_take_big_cut_weapon)
		{
			return true;
		}
		else if(type == Weapon.Type.BIG_HOLD && can_take_big_hold_weapon)
		{
			return true;
		}
		else if(type == Weapon.Type.GUN && can_take_gun_weapon)
		{
			return true;
		}
		else if(type == Weapon.Type.GUN_BIG && can_take_gun_big_weapon)
		{
			return true;
		}
		else if(type == Weapon.Type.GUN_BIG_HOLD && can_take_gun_big_hold_weapon)
		{
			return true;
		}
		else if(type == Weapon.Type.SMALL && can_take_small_weapon)
		{
			return true;
		}
		else if(type == Weapon.Type.SMALL_HOLD && can_take_small_hold_weapon)
		{
			return true;
		}

		return false;
	}

	public void CheckBlocking(int dir)
	{
		// Frontal hit blocked
		if(dir != dir_x)
		{
			// A hit from an attacker facing the other way is frontal and refreshes the block. One
			// facing the same way comes from behind and breaks it.
			block_time = block_time_max;
		}
		// Hits from behind break the block
		else
		{
			blocking = false;
		}
	}
	
	public void CheckHelmetArmor(int dir)
	{
		// Same rule for the CRS helmet: frontal hits keep it, and hits from behind remove it.
		if(dir != dir_x)
		{
			has_helmet_armor = true;
		}
		else
		{
			has_helmet_armor = false;
		}
	}

	public override bool CanTakeDamage(Character fighter, bool light = false, bool ignore_ground = false, Weapon collider = null, bool ground_attack = false)
	{
		// A dashing DEALER is always hittable. A dashing CRAZY_KNIFE is hittable by grounded users
		// of big or gun weapons, and otherwise goes through the normal checks. A marching zombie
		// CRS takes only weapon-collider hits. Blocking and helmet state are updated from the
		// attacker's facing before and after the base check.
		if(ai_type == AI.Type.DEALER && dash != 0)
		{
			return true;
		}
		else if(ai_type == AI.Type.CRAZY_KNIFE && dash != 0)
		{
			if(fighter != null && fighter.grounded && fighter.weapon != null)
			{
				if(fighter.weapon.IsBig() || fighter.weapon.IsGun())
				{
					return true;
				}
			}
		}
		else if(ai_type == AI.Type.CRS && ai.GetState() == AI.BehaviorState.ZOMBIE && collider == null)
		{
			return false;
		}

		if(blocking)
		{
			// Block
			if(fighter != null)
			{
				CheckBlocking(fighter.dir_x);
			}
			// Block with weapons
			else if(collider != null)
			{
				CheckBlocking(collider.dir_x);
			}
		}

		// Checks if the enemy can take damage
		bool return_true = base.CanTakeDamage(fighter, light, ignore_ground, collider, ground_attack);

		// The helmet protects only from the front
		if(ai_type == AI.Type.CRS)
		{
			if(return_true)
			{
				if(fighter != null)
				{
					CheckHelmetArmor(fighter.dir_x);
				}
				else if(collider != null)
				{
					CheckHelmetArmor(collider.dir_x);
				}
			}
		}

		return return_true;
	}

	public override int Damage(float damage)
	{
		// Wraps a scalar as (damage, 0). The y component works as a flag below, where 2 triggers
		// the gun head explosion.
		return Damage(new Vector2(damage, 0f));
	}
	
	public override int Damage(Vector2 damage)
	{
		// Runs base damage, then reacts to its return code: 1 and 2 switch behavior, 4 bursts the
		// head, 5 may start a fatality and 6 forces one. Each call also cancels spawn waiting,
		// releases a trapped or repulsing enemy, and drops a forced target except for COP. Callers
		// always get 0 back.
		if(GameManager.current_scene == "Tutorial" && invulnerability)
		{
			return 0;
		}

		// Achievements tracking
		if(type == Global.Tags.ally)
		{
			GameAchievements.ally_hited = true;
		}
		else if(ai_type == AI.Type.PIG && last_attacker != null && last_attacker.IsPlayer())
		{
			GameAchievements.pig_hited = true;
		}

		int return_value = base.Damage(damage);

		// Small character sounds
		if(little_char)
		{
			// Play hurt or death
			if(current_life == 0f && return_value != 4)
			{
				// Small characters voice a death unless the head burst (code 4), and play a hurt
				// sound on 80 percent of non-lethal hits.
				PlaySound(Soundbank.vx_death_sound, Soundbank.Category.CHARACTER);
			}
			else if(current_life > 0f && Random.Range(0f, 1f) > .2f)
			{
				PlaySound(Soundbank.vx_hurt_sound, Soundbank.Category.CHARACTER);
			}
		}

		// Cancel spawn waiting
		spawn_waiting = false;

		if(target_forced && ai_type != AI.Type.COP)
		{
			ai.CancelStateForced();
			target_forced = false;
			FindTargets();
		}

		// Change the behavior based on damage return
		if(return_value == 1)
		{
			ai.SetState(ai_behavior_type1);
		}
		else if(return_value == 2)
		{
			ai.SetState(ai_behavior_type2);
		}
		// This enemy's head blew up
		else if(return_value == 4)
		{
			if(head_explosion != null && current_life == 0f)
			{
				GameObject pinata = Instantiate(head_explosion, action_point_blood.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
				Vector3 ps = Vector3.one;
				ps.x *= -dir_x;
				pinata.transform.localScale = ps;
				can_vomit = false;
				no_head = true;
			}
		}
		// Fatality taken
		else if(return_value == 5 && !punched)
		{
			float random5 = Random.Range(0f, 1f);

			// Code 5: rolls above 0.3 start a fatality. Above 0.7 it is the head version, which
			// also creates a head weapon; otherwise it is the throat one. Rolls of 0.8, 0.5 and
			// 0.2 give head, throat and none.
			if(random5 > .3f)
			{
				store_ejection_force = Vector2.zero;
				LockControls();
				bounce = false;
				ejected = false;
				punched = false;
				joint.enabled = true;
				grounded = true;
				invincible = true;
				current_life = 0f;
				special = -10;
				
				if(random5 > .7f)
				{
					anim.Play("TakeFatalityHead", -1, .18f);
					special = -11;
					struck = hited = false;
					CreateHeadWeapon();
					can_vomit = false;
					no_head = true;
				}
				else
				{
					anim.Play("TakeFatalityThroat", -1, .18f);
					special = -12;
					struck = hited = false;
					can_vomit = false;
				}

				Animate(); // Play fatality
			}
		}
		// Forced fatality
		else if(return_value == 6 && !punched)
		{
			// Code 6 always takes the throat fatality, unless the character is small, in which
			// case only the hurt state is reset.
			store_ejection_force = Vector2.zero;
			LockControls();
			bounce = false;
			ejected = false;
			punched = false;
			joint.enabled = true;
			grounded = true;

			if(!little_char)
			{
				invincible = true;
				current_life = 0f;
				special = -10;
				catched = true;

				anim.Play("TakeFatalityThroat", -1, .18f);
				special = -12;
			}
			struck = hited = false;
			can_vomit = false;

			Animate();
		}

		if(damage.y == 2f && head_gun_explosion != null && current_life == 0f)
		{
			DoExplodeHead();
		}
		
		// Enemy trapped initially
		if(ground_box != null && ground_box.tag == Global.Tags.passive)
		{
			// The first hit wakes a trapped passive enemy into a regular enemy with a new
			// OFFENSIVE AI.
			ground_box.tag = type = Global.Tags.enemy;
			ai = new AI(ai_type, AI.BehaviorState.OFFENSIVE);
			ai.SetActionCooldown(reaction_time_coeff);
			FindTargets();
		}
		else if(ai.GetState() == AI.BehaviorState.REPULSE)
		{
			ai.SetState(ai_behavior_type);
		}

		// CRS drops its weapon at death
		if(current_life == 0f && ai_type == AI.Type.CRS)
		{
			// A dead CRS drops a copy of weapon_object just below its ground box. The copy is
			// ejected, destroyed at once and rotated 90 or 270 degrees by facing.
			GameObject go = Instantiate(weapon_object, new Vector2(ground_box.transform.position.x, ground_box.transform.position.y - .01f), Quaternion.Euler(Vector3.zero)) as GameObject;
			go.GetComponentInChildren<Weapon>().dir_x = dir_x;
			go.GetComponentInChildren<Weapon>().SpawnEject(action_point.transform.position);
			go.GetComponentInChildren<Weapon>().TakeFullDamage();
			go.GetComponentInChildren<Weapon>().transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, dir_x == 1 ? 90 : 270));
		}
		else
		{
			// Stats: ally is dead
			if(current_life == 0f && type == Global.Tags.ally)
			{
				GameAchievements.gimp_dead = true;
			}
		}
		
		return 0;
	}

	// CRS doesn't suffer from poison
	public override void DamagePoison(Vector2 poison_stats)
	{
		// CRS ignores poison.
		if(ai_type == AI.Type.CRS)
		{
			return;
		}

		base.DamagePoison(poison_stats);
	}

	public override void ExplodeHead(Character attacker)
	{
		// Airborne enemies and bosses keep their heads.
		if(!grounded || char_name == Character.Name.BOSS)
		{
			return;
		}

		base.ExplodeHead(attacker);

		if(head_gun_explosion != null)
		{
			DoExplodeHead();
		}
	}

	private void DoExplodeHead()
	{
		// The burst is drawn above the enemy and mirrored by the last attacker's facing, or
		// opposite to the enemy's own facing. Freezing ends, and when damage_layer is -1 the
		// helmet is checked and the layer reset to 0.
		GameObject go = Instantiate(head_gun_explosion, action_point_blood.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
		go.GetComponent<SpriteRenderer>().sortingOrder = sprite_renderer.sortingOrder + 1;
		Vector3 ps = Vector3.one;
		if(last_attacker != null)
		{
			ps.x *= last_attacker.dir_x;
		}
		else
		{
			ps.x *= -dir_x;
		}

		go.transform.localScale = ps;

		EndFreeze();
		
		if(damage_layer == -1)
		{
			CheckHelmet();
			damage_layer = 0;
		}

		can_vomit = false;
		no_head = true;
	}

	protected override void Die()
	{
		// Frees any player binding and counts the kill, then branches. Bosses and allies get
		// special -1, and special -3 or lower stops here. Regular enemies lock, start LaunchVomit,
		// count a survival death once and end their special, or deactivate when damage_layer is 3.
		base.Die();

		// Release player controls
		CheckPlayer();

		// Can't fight back when dying
		punched = true;
		
		// Stats: Kills
		Toolbox.AddStat(GameStats.StatType.ENEMY_DEAD);
		if(type != Global.Tags.ally && last_attacker != null && last_attacker.IsPlayer())
		{
			((Player)last_attacker).AddKill();
		}
		
		// Check a boss and a pre-defined death
		if(IsBoss())
		{
			special = -1;
			Animate();
		}
		else if(special <= -3)
		{
			return;
		}
		else if(type == Global.Tags.ally)
		{
			catched = false;
			special = -1;
			Animate();

			// Tutorial hint
			if(ai_type == AI.Type.PETUKHI && player_hint != null)
			{
				player_hint.Activate(ground_box, false);
			}
		}
		else
		{
			// Normal Dead behavior
			LockControls(false);
			
			Animate();

			StartCoroutine(LaunchVomit());
			
			if(!death_send && GameManager.survival)
			{
				death_send = true;
				Survival.AddEnemyDeath();
			}
			
			if(damage_layer != 3)
			{
				EndSpecial();
			}
			else
			{
				Deactivate();
			}
		}
	}

	protected void DoDeath()
	{
		// Runs once. A material named with Ghost or Delirium fades out through disappear, and
		// anything else goes through DestroyEverything; an allied CRAMP never goes through it.
		if(death_activated || (type == Global.Tags.ally && ai_type == AI.Type.CRAMP))
		{
			return;
		}

		death_activated = true;
		transform.tag = Global.Tags.dead_body;
		
		if(sprite_renderer != null && sprite_renderer.material != null && (sprite_renderer.material.name.Contains("Ghost") || sprite_renderer.material.name.Contains("Delirium")))
		{
			dead = false;
			disappear = true;
		}
		else
		{
			StartCoroutine(DestroyEverything());
		}
	}

	protected IEnumerator DestroyEverything()
	{
		if(player_hint != null)
		{
			player_hint.Deactivate();
		}

		// Waits for the catcher to apply fatalities
		if(catcher_script != null || (!anim_info.IsName("Dead") && !anim_info.IsName("DeadStab") && !anim_info.IsName("DeadSlice") && !anim_info.IsName("TakeFatalityHead") && !anim_info.IsName("TakeFatalityThroat") && !anim_info.IsName("TakeFatalityThrow")))
		{
			// Bodies with a catcher, or not in a death pose, wait 1 s so a fatality can finish;
			// bodies in a stab, slice or fatality pose wait 2 s.
			anim.Update(GameManager.delta);
			yield return new WaitForSeconds(1f);
		}
		else if(anim_info.IsName("DeadStab") || anim_info.IsName("DeadSlice") || anim_info.IsName("TakeFatalityHead") || anim_info.IsName("TakeFatalityThroat") || anim_info.IsName("TakeFatalityThrow"))
		{
			anim.Update(GameManager.delta);

			yield return new WaitForSeconds(2f);
		}

		// Fades Out the body
		float opacity = 1f;

		// The fade greys the sprite from 1 to 0.5 over about half a second of game time, while the
		// shadow alpha falls from 0.5 to 0.
		while(opacity > .5f)
		{
			opacity -= GameManager.delta;
			
			sprite_renderer.color = new Color(opacity, opacity, opacity, 1f);
			
			if(shadow_maker != null)
			{
				shadow_maker.SetAlpha(opacity - 0.5f, true);
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		DoDestroy();
	}

	public void DoDestroy()
	{
		// Generate corpse during level 7-3
		if(special > -3 && special < 2 && GameManager.current_scene == "Level 7-3" && corpse_prefab != null && ++GameManager.corpse_generated < 15)
		{
			// In the scene named Level 7-3, bodies with special between -3 and 2 become corpse
			// prefabs facing the same way, headless when needed. The counter is incremented before
			// the < 15 test, so at most 14 are made.
			GameObject new_corpse = Instantiate(corpse_prefab, ground_box != null ? ground_box.transform.position : transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
			new_corpse.transform.FindChild("Body").localScale = new Vector3(dir_x, 1f, 1f);
			new_corpse.transform.FindChild("GroundHitbox").localScale = new Vector3(dir_x, 1f, 1f);
			new_corpse.transform.FindChild("Body").GetComponent<SpriteRenderer>().material = sprite_renderer.material;

			Corpse c = new_corpse.GetComponentInChildren<Corpse>();
			c.CheckSprite(no_head || damage_layer == 3);
			
			ForceDestroy();
			return;
		}

		// Otherwise the body is stripped down to its sprite: components, hitbox and action points
		// are removed, and the audio source only when silent. The object is kept at the front of
		// GameManager.dead_bodies, and this script removes itself.
		EndPoison();
		EndFire();

		sprite_renderer.color = new Color(0.5f, 0.5f, 0.5f, 1f);

		if(ground_box != null)
		{
			Destroy(ground_box);
		}

		Destroy(anim);
		Destroy(body_rigidbody2D);
		
		if(!GetComponent<AudioSource>().isPlaying)
		{
			Destroy(GetComponent<AudioSource>());
		}

		Destroy(audio_manager);
		Destroy(GetComponent<BoxCollider2D>());
		Destroy(action_point);
		Destroy(action_point_blood);
		Destroy(action_point_grab);
		
		if(helmet_point != null)
		{
			Destroy(helmet_point);
		}

		StopAllCoroutines();

		GameManager.dead_bodies.Insert(0, transform.parent.gameObject);
		Destroy(this);
	}

	protected void ForceDeath()
	{
		// Kills the enemy at once. Allies die normally; others become corpses and either play
		// Removing with a vomit when force_vomit is set, or deactivate.
		CheckPlayer();

		current_life = 0f;
		catched = false;
		LockControls();
		Animate();
		EndPoison();
		EndFire();
		
		if(type == Global.Tags.ally)
		{
			special = -1;
			Die();
		}
		else
		{
			if(ground_box != null)
			{
				ground_box.transform.tag = Global.Tags.corpse;
			}
			
			if(force_vomit)
			{
				EndSpecial();
				anim.Play("Removing", -1, 0f);
				
				StartCoroutine(LaunchVomit());
			}
			else
			{
				Deactivate();
			}
		}
	}

	protected IEnumerator ForceLightDeath()
	{
		// Release player controls
		CheckPlayer();

		// The first call waits a frame, pins locked_y, zeroes life, knocks the enemy down and tags
		// a non-ally body as a corpse. A later call on a non-ally makes it vomit and ends its
		// special.
		if(!light_death)
		{
			light_death = true;

			yield return new WaitForEndOfFrame();

			locked_y = ground_box.transform.position.y;
			current_life = 0f;

			if(grounded)
			{
				special = -1;
			}

			punched = true;
			catched = false;
			LockControls();
			Animate();

			if(type == Global.Tags.ally)
			{
				yield break;
			}
			
			ground_box.transform.tag = Global.Tags.corpse;
		}
		else if(type != Global.Tags.ally)
		{
			EmitVomit();
			EndSpecial();
			Animate();
		}
	}

	private IEnumerator LaunchVomit()
	{
		// Nothing happens when vomiting is disabled. force_vomit stretches sample_time 10 times,
		// or 100 times for DEAD_BODY.
		if(!can_vomit)
		{
			yield break;
		}

		if(force_vomit)
		{
			sample_time = Global.sample_time * (ai_type == AI.Type.DEAD_BODY ? 100f : 10f);
		}

		// Prevent wrong position
		yield return new WaitForEndOfFrame();

		// Waits for landing so the position is settled before checking the view.
		while(!grounded)
		{
			yield return new WaitForEndOfFrame();
		}

		yield return new WaitForEndOfFrame();

		if(ground_box != null)
		{
			Vector2 camera_position = Camera.main.WorldToViewportPoint(ground_box.transform.position);
			// Out of screen means within 5 percent of the left, right or bottom edges, or above
			// the top.
			bool out_of_screen = camera_position.x < 0.05f || camera_position.x > 0.95f || camera_position.y < 0.05f || camera_position.y > 1f;

			// Unless force_vomit is set, bodies with damage_layer 3, bodies refused by
			// GameManager.AddDead, and off-screen bodies wait until hidden, in Dying or dead, then
			// deactivate. Otherwise the body becomes a corpse holding drug_quantity equal to its
			// life, and vomits.
			if(!force_vomit && (damage_layer == 3 || !GameManager.AddDead() || out_of_screen))
			{
				while(is_visible && !anim_info.IsName("Dying") && !dead)
				{
					yield return new WaitForEndOfFrame();
				}
				
				Deactivate();
			}
			else
			{
				if(special == -1)
				{
					yield break;
				}

				if(can_vomit && !anim_info.IsName("DeadStab"))
				{
					ground_box.transform.tag = Global.Tags.corpse;
					drug_quantity = life;
					
					PlaySound(Soundbank.convulsion_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false);
					
					EmitVomit();
				}
			}
		}
		else
		{
			Deactivate();
		}
	}

	protected void CheckDeath()
	{
		// A landed, still body ends once drug_quantity or sample_time is used up. In the scene
		// named Level 1-1, the hint shows while any living player's syringe is not full.
		if(grounded && slide_speed == 0f)
		{
			if(drug_quantity <= 0f || sample_time <= 0f)
			{
				special = -1;
				dead = true;
			}
			// In tutorial, help the player to launch the special move
			// if there is at least one target that can be hit
			else if(player_hint != null && GameManager.current_scene == "Level 1-1")
			{
				bool activate = false;

				List<Player> players = GameManager.GetAlivePlayers();

				foreach(Player p in players)
				{
					if(p.syringue != null && !p.syringue.IsFull())
					{
						activate = true;
						break;
					}
				}
				
				if(activate && !player_hint.IsActivated())
				{
					player_hint.left_animation = string.Empty;
					player_hint.right_animation = "Up";
					player_hint.Activate(ground_box);
				}
				else if(!activate && player_hint.IsActivated())
				{
					player_hint.Deactivate();
				}
			}
		}
	}

	public void Lock()
	{
		// Forces ZOMBIE as the state, and locks controls if they were active.
		ai.SetState(AI.BehaviorState.ZOMBIE);

		if(controls_activated)
		{
			LockControls();
		}
	}

	// Erase dead status
	public override void AddLife(float quantity)
	{
		// Reviving clears dead, ends any special, and removes the PETUKHI hint in the scene named
		// Level 2-1.
		base.AddLife(quantity);
		
		dead = false;
		
		EndSpecial();

		// Remove tutorial hints
		if(ai_type == AI.Type.PETUKHI && GameManager.current_scene == "Level 2-1" && player_hint != null)
		{
			player_hint.Deactivate();
		}
	}

	public void TurnIntoAlly(float duration)
	{
		// Converts the enemy into a temporary ally. The current tag is saved in turn_ally_tag, the
		// AI goes BERSERK and targets are rebuilt; Update reverts the change after duration
		// seconds.
		light_berserk = true;
		ai.SetState(AI.BehaviorState.BERSERK);
		turn_ally_timer = duration;

		turn_ally_tag = type;
		ground_box.tag = type = Global.Tags.ally;
		target_script = null;
		FindTargets();

		ActiveBerserkTrail();
	}

	public void StartExplosionTimer()
	{
		// Starts the full Global.wait_before_explosion countdown, which also sets the tint pace.
		explosion_timer = Global.wait_before_explosion;
	}

	public void SetHoldingSpeed(float speed) {
		holding_speed = speed;
	}

	public void SetHoldingPosition(Vector2 position) {
		holding_position = position;
	}

	public virtual void Activate()
	{
		// Wakes an enemy placed as ZOMBIE: a CRS gets 10 life and its type1 behavior, a DEALER
		// moves to the Characters sorting layer, and the AI is rebuilt in NORMAL. A PETUKHI starts
		// flying instead. A THUG spawns throwing its weapon, and the CRS of the scene named Level
		// 0-1 gets 9999 life and a random animation speed.
		if(ai_behavior_type == AI.BehaviorState.ZOMBIE)
		{
			if(ai_type == AI.Type.CRS)
			{
				life = 10;
				current_life = 10f;
				ai_behavior_type = ai_behavior_type1;
			}
			else if(ai_type == AI.Type.DEALER)
			{
				sprite_renderer.sortingLayerName = "Characters";
			}

			ResetCombo();
			ReleaseControls();

			ai = new AI(ai_type, ai_behavior_type);
			ai.SetActionCooldown(reaction_time_coeff);
			ai.SetState(AI.BehaviorState.NORMAL);
		}
		else if(ai_type == AI.Type.PETUKHI)
		{
			flying = true;
		}

		if(type == Global.Tags.ally)
		{
			damage_layer = 0;
		}
		
		if(sprite_renderer != null && !sprite_renderer.enabled)
		{
			sprite_renderer.enabled = true;
		}

		// Thug spawns with a weapon to throw
		if(ai_type == AI.Type.THUG && weapon_object != null)
		{
			LockControls();
			anim.Play("ThrowWeapon", -1, 0f);
			SpawnWeapon(weapon_object);
		}

		// CRS on the intro level
		if(ai_type == AI.Type.CRS && GameManager.current_scene == "Level 0-1")
		{
			life = 9999;
			current_life = 9999f;
			ai_behavior_type = ai_behavior_type1;
			ai = new AI(ai_type, ai_behavior_type);
			ai.SetActionCooldown(reaction_time_coeff);
			
			if(weapon_object != null)
			{
				LockControls();
				special = 1;
				anim.speed = Random.Range(0.8f, 1.2f);
				StartCoroutine(ResetAnimatorSpeed());
			}
		}
		
		if(ai_behavior_type == AI.BehaviorState.REPULSE)
		{
			ai.SetState(AI.BehaviorState.NORMAL);
		}
	}

	void OnEnable()
	{
		// Check enemy requirements
		if(min_game_difficulty_needed > Toolbox.difficulty)
		{
			// Removed on enable when the game difficulty is below its requirement, or when it
			// waits for another enemy's death and fewer than nb_players_needed players are
			// present.
			ForceDestroy();
		}
		else if(wait_enemy_death != null && GameManager.GetNbPlayers() < nb_players_needed)
		{
			ForceDestroy();
		}
	}

	protected void Deactivate()
	{
		// Always frees player control and ends fire; allies stop there. An already dead body runs
		// CheckDeath. Otherwise a sampled body is reported and light deaths stop; the rest are
		// marked dead, counted once in survival, and frozen without gravity for regular specials
		// or CRS.
		CheckPlayer();

		EndFire();

		if(particle_emitter_loop != null)
		{
			particle_emitter_loop.Stop();
		}

		if(type == Global.Tags.ally)
		{
			return;
		}

		if(dead)
		{
			CheckDeath();
		}
		else
		{
			if(sampled)
			{
				GameManager.AddSample();
			}

			if(light_death)
			{
				return;
			}
			
			dead = true;
			
			if(!death_send && GameManager.survival)
			{
				death_send = true;
				Survival.AddEnemyDeath();
			}
			
			if((special > -3 && special < 2) || IsCRS())
			{
				special = -1;
				body_rigidbody2D.gravityScale = 0f;
			}
			
			Animate();
		}
	}

	public void Disappear()
	{
		// Starts the alpha fade in Update and hides the shadow.
		disappear = true;

		if(shadow_maker != null)
		{
			shadow_maker.Deactivate();
		}
	}

	// Release player controls if controlled
	private void CheckPlayer()
	{
		// Hands the controller back through the GameManager on the object named _Game.
		if(is_player)
		{
			is_player = false;
			GameObject.Find("_Game").GetComponent<GameManager>().ClearEnemyPlayer(input_controller);
		}
	}

	public bool SampleActivated()
	{
		// A sample can be taken from a landed, dead, non-kinematic body that still holds drug.
		return grounded && current_life == 0f && !body_rigidbody2D.isKinematic && drug_quantity > 0f;
	}

	// Debug mode mapping
	void OnDrawGizmos()
	{
		// In the editor, draws the target-near scan along the current movement.
		if(ground_box == null)
		{
			return;
		}

		Vector2 pos = ground_box.transform.position;
		Vector3 move_sign = move.normalized;
		
		// Target detection
		Gizmos.DrawLine(pos, new Vector2(pos.x + move_sign.x * check_range, pos.y + move_sign.y * check_range));
	}
}
