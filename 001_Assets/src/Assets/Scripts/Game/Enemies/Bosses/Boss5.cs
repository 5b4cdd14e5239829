/*
 * Drives a boss that keeps itself facing inward from the screen edges and throws a hook across the
 * screen to drag one character back, stun it and then punch or kick. Update runs once per frame.
 * It moves the visible hook along a lerp between action_point and hook_dest, catches the first
 * valid character in its path and reels that character in. When a target is set, it then calls
 * ManageAI, which scans ahead and either queues a melee attack or aims the hook. LaunchHook only
 * aims, ThrowHook shows the hook, BringHook starts its return, and ResetHook hides it and clears
 * the hook state they all share (hook_time, hook_return, grab, grab_char_script, special). Damage
 * counts incoming hits and, past a random threshold, sets invulnerability and forces a
 * counterattack.
 */
using UnityEngine;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;

public class Boss5 : Enemy
{
	/// <summary>
	/// Countdown to the next forward scan in ManageAI. Update holds it at its max while the hook is
	/// visible, so no new action starts during a throw.
	/// </summary>
	private float check_cooldown;
	public float check_cooldown_max = 3f;
	public float hook_speed = 3f;
	public float hook_speed_empty = 2f;
	public float hook_speed_return = 1f;
	private Vector2 hook_dest = Vector2.zero;
	/// <summary>
	/// Lower (x) and upper (y) bound of the random hit threshold drawn in Damage, not a position.
	/// </summary>
	public Vector2 max_hits = new Vector2(4f, 6f);
	/// <summary>
	/// Probability used when choosing between punch 1 and punch 2. ManageAI and ForcePunch apply it
	/// to opposite choices.
	/// </summary>
	private float punch_coeff = 0.7f;

	public float hook_damage;
	public GameObject hook_object;
	public Texture2D rope_sprite;
	private GameObject boss_weapon_object;
	private Renderer boss_weapon_renderer;
	/// <summary>
	/// Lerp fraction of the hook between action_point (0) and hook_dest (1). Vector2.Lerp clamps
	/// it, so values above 1 keep the hook at hook_dest and only act as a timer.
	/// </summary>
	private float hook_time;
	private LineRenderer line_renderer;
	private Renderer line_renderer_renderer;
	private bool hook_return;
	/// <summary>
	/// Hit damage summed in Damage since the last pause in hits. It is cleared when damage_cooldown
	/// runs out.
	/// </summary>
	private float nb_hits;
	public float damage_cooldown_max;
	private float damage_cooldown;
	private float hook_return_cooldown_max = 0.5f;
	/// <summary>
	/// Pause after a catch before the reel-in starts.
	/// </summary>
	private float hook_return_cooldown;
	private List<Player> player_list = new List<Player>();
	/// <summary>
	/// Shared buffer for both linecasts, so a cast reports at most Global.nb_raycast hits.
	/// </summary>
	protected RaycastHit2D[] global_weapon_hits = new RaycastHit2D[Global.nb_raycast];

	private bool activated = true;
	public float mid_pos = 10f;
	public GameObject end_cinematic;
	/// <summary>
	/// Keeps the per-player life scaling in OnEnable from running again when the object is
	/// re-enabled.
	/// </summary>
	private bool life_changed = false;

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();

		// The rope is a LineRenderer on the hand point, drawn on the Characters sorting layer.
		line_renderer = action_point.GetComponent<LineRenderer>();
		line_renderer_renderer = line_renderer.GetComponent<Renderer>();
		line_renderer_renderer.sortingLayerName = "Characters";

		Init(1, life, 1f, 1f);
		Flip();
		check_cooldown = check_cooldown_max;

		// One hook instance is created per boss and reused, hidden rather than destroyed between
		// throws.
		boss_weapon_object = Instantiate(hook_object) as GameObject;
		boss_weapon_renderer = boss_weapon_object.GetComponent<Renderer>();
		boss_weapon_renderer.GetComponent<Renderer>().enabled = false;
		line_renderer_renderer.enabled = false;

		ai.SetState(AI.BehaviorState.NORMAL);

		can_fall = can_dash = can_focus = can_jump = can_grab = can_mock = can_punchground_weapon = can_tackle = can_take_weapon = false;
		can_reverse = can_hit_air = true;
		invulnerability = false;
	}

	void OnEnable()
	{
		if (life_changed)
			return;

		player_list = new List<Player>(GameManager.GetAvailablePlayers());
		// Adds life for each player beyond the first. With life 100, three players and a
		// coefficient of 0.5, ceil(2 * 100 * 0.5) = 100, giving 200. A single player adds nothing.
		life += (int)Mathf.Ceil((player_list.Count - 1) * life * Global.boss_life_coeff_per_player);
		current_life = life;
		life_changed = true;
	}

	protected override void Update()
	{
		if (current_life <= 0f && body_rigidbody2D.isKinematic)
			return;

		// Refills the player list if it was empty when OnEnable ran.
		if (target_script != null && player_list.Count == 0)
			player_list = new List<Player>(GameManager.GetAvailablePlayers());

		if (!activated)
			return;

		base.Update();
		float delta = GameManager.delta;
		Vector2 pos = ground_box.transform.position;

		// Viewport x runs from 0 at the left screen edge to 1 at the right. Near an edge the boss
		// turns to face the centre and cancels any hook. In the 0.3 to 0.7 band it returns to
		// NORMAL. In the bands between (0.2 to 0.3 and 0.7 to 0.8) it turns offensive only when
		// more than 8 units from mid_pos.
		if (grounded && controls_activated && !punched)
		{
			Vector2 screen_pos = Camera.main.WorldToViewportPoint(pos);
			if (screen_pos.x < .2f)
			{
				ai.SetState(AI.BehaviorState.OFFENSIVE);

				if (dir_x == -1)
				{
					Flip();
					ResetHook();
				}
			}
			else if (screen_pos.x > .8f)
			{
				ai.SetState(AI.BehaviorState.OFFENSIVE);

				if (dir_x == 1)
				{
					Flip();
					ResetHook();
				}
			}
			else if (screen_pos.x > .3f && screen_pos.x < .7f)
			{
				ai.SetState(AI.BehaviorState.NORMAL);
			}
			else if (pos.x < mid_pos - 8f || pos.x > mid_pos + 8f)
			{
				ai.SetState(AI.BehaviorState.OFFENSIVE);
			}
		}

		// A caught character that is punched during the throw or pull animation breaks the hook.
		if (grab_char_script != null && grab_char_script.punched && (anim_info.IsName("ThrowHook") || anim_info.IsName("BringHook")))
		{
			ResetHook();
			EndGrab();
		}
		else if (grab_char_script == null || !grab_char_script.catched)
		{
			// Ends a pull animation with no caught character once hook_time is back at 0 or below
			// and no attack is queued.
			if (anim_info.IsName("BringHook") && hook_time <= 0f && punch == 0)
			{
				ResetHook();
				EndGrab();
			}
		}

		if (punched)
			return;

		// Any recorded attacker triggers a counterattack. The list is cleared so each hit is
		// answered once.
		if (controls_activated && !punched && attackers.Count > 0)
		{
			Look(attackers[0].dir_x);
			attackers.Clear();
			ReleaseControls();
			ForcePunch();
		}

		// An Idle animation while a character is still linked means the hook cycle ended without a
		// reset, so the reset happens here.
		if (anim_info.IsName("Idle") && grab_char_script != null && punch == 0)
			ResetHook();
		else if (grounded && !punched
		         && (anim_info.IsName("LaunchPunch")
		         || anim_info.IsName("LaunchStun")
		         || anim_info.IsName("Punch")
		         || anim_info.IsName("Stun")))
		{
			LockControls();
			ReleaseControls();
		}
		else if (anim_info.IsName("Idle") && anim_info.normalizedTime > .1f)
			hited = struck = false;

		if (boss_weapon_object != null)
		{
			// While the hook is visible the boss stands still, and its queued attacks and
			// cooldowns are cleared.
			if (boss_weapon_renderer.enabled)
			{
				LockControls();
				ReleaseControls();
				ground_box_rigidbody2D.velocity = Vector2.zero;
				punch = combo = 0;
				punch_cooldown = 0f;
				check_cooldown = check_cooldown_max;

				if (!hook_return)
				{
					// With hook_speed 3, the hook reaches hook_dest (hook_time 1) after about 0.33
					// s. It is recalled at 1.5, about 0.5 s after the throw, or earlier once it
					// stops being visible.
					if (hook_time > 1.5f || !boss_weapon_renderer.isVisible)
						BringHook();
				}

				// bring back picked char
				if (grab && grab_char_script != null)
				{
					// After a catch the boss waits 0.5 s. When that pause ends, pick is set and
					// the pull sound starts.
					if (hook_return_cooldown > 0f)
					{
						hook_return_cooldown -= delta;
						if (hook_return_cooldown <= 0f)
						{
							pick = true;
							PlaySound(Soundbank.pull_hook_sound);
						}
					}
					else
					{
						hook_time -= delta * hook_speed_return;

						// Once the character is within stun_range, it is placed exactly stun_range
						// in front of the boss, released and stunned for 1 s. A follow-up is then
						// queued: punch 1 with probability punch_coeff, otherwise punch 2.
						if (Vector2.Distance(grab_char_script.ground_box.transform.position, pos) < stun_range)
						{
							// Kept because ResetHook sets grab_char_script to null.
							Character grab_char_save = grab_char_script;

							grab_char_script.transform.position = new Vector2(pos.x + dir_x * stun_range, pos.y);
							ResetHook(false);
							grab_char_save.DoStunned(1f);

							if (UnityEngine.Random.Range(0f, 1f) < punch_coeff)
								punch = 1;
							else
								punch = 2;

							// Skips the rest of Update for this frame, including the damage
							// cooldown and ManageAI.
							return;
						}
					}

					// The caught character follows the hook's x but keeps the boss's ground y.
					boss_weapon_object.transform.position = Vector2.Lerp(action_point.transform.position, hook_dest, hook_time);
					grab_char_script.transform.position = new Vector2(boss_weapon_object.transform.position.x, pos.y);
				}
				// hook returning
				else if (hook_return)
				{
					// An empty hook returns at hook_speed_empty. From 1.5 at speed 2, it takes
					// about 0.73 s to fall below 0.05, and it only starts moving once hook_time
					// drops under 1.
					hook_time -= delta * hook_speed_empty;
					if (hook_time < 0.05f)
					{
						ResetHook();
						return;
					}

					boss_weapon_object.transform.position = Vector2.Lerp(action_point.transform.position, hook_dest, hook_time);
				}
				// throwing hook
				else
				{
					hook_time += delta * hook_speed;
					boss_weapon_object.transform.position = Vector2.Lerp(action_point.transform.position, hook_dest, hook_time);

					Vector2 obj_weapon_pos = boss_weapon_object.transform.position;
					Vector3 obj_screen_pos = Camera.main.WorldToViewportPoint(obj_weapon_pos);
					// The hook turns back as soon as it passes the screen edge it was thrown
					// toward. Unlike BringHook, this plays no pull sound.
					if (dir_x == 1 && obj_screen_pos.x > 1f)
					{
						grab = true;
						pick = true;
						hook_return = true;
					}
					else if (dir_x == -1 && obj_screen_pos.x < 0f)
					{
						grab = true;
						pick = true;
						hook_return = true;
					}
					else
					{
						// Tests a 3-unit horizontal segment centred on the hook at the boss's
						// ground height, so characters are caught by their ground hitboxes or
						// stopped by walls.
						int hits_size = Physics2D.LinecastNonAlloc(
							new Vector2(obj_weapon_pos.x - (float)dir_x * 1.5f, pos.y),
							new Vector2(obj_weapon_pos.x + (float)dir_x * 1.5f, pos.y),
							global_weapon_hits,
							1 << LayerMask.NameToLayer("GroundHitbox")
						                           | 1 << LayerMask.NameToLayer("WallTop")
						                           | 1 << LayerMask.NameToLayer("WallBottom"));

						if (hits_size > 0)
						{
							for (int i = 0; i < hits_size; ++i)
							{
								RaycastHit2D hit = global_weapon_hits[i];
								Collider2D collider = hit.collider;

								if (collider == null || collider.gameObject.GetInstanceID() == ground_box.GetInstanceID())
									continue;

								// A collider tagged Diagonal recalls the hook instead of catching
								// anything.
								if (collider.tag == "Diagonal")
								{
									BringHook();
									break;
								}

								// Expects each hitbox's parent to have a child named Body that
								// carries the Character.
								Character char_script = collider.gameObject.transform.parent.FindChild("Body").GetComponent<Character>();
								if (!char_script.CanTakeDamage(this, false, can_hit_air))
									continue ;

								// hit_character and hook joint
								if (char_script.hard_punched || char_script.ejected)
								{
									ResetHook();
									break;
								}

								char_script.attackers.Add(this);
								char_script.Catched(this, true);
								char_script.PlaySound(Soundbank.hook_sound);

								grab_char_script = char_script;
								// Pins the caught character to the boss's ground y and enables its
								// joint. It is flipped when it faces the same way as the boss, so
								// it ends up facing the boss.
								grab_char_script.locked_y = pos.y;
								grab_char_script.joint.enabled = true;
								grab_char_script.grounded = true;

								if (grab_char_script.dir_x == dir_x)
									grab_char_script.DoFlip();

								grab = true;
								hook_return = true;
								hook_return_cooldown = hook_return_cooldown_max;
								hook_time += 0.05f;
								grab_char_script.LaunchEmitBlood(BloodEmitter.EmissionType.PUNCH);
								grab_char_script.Damage(hook_damage);

								if (grab_char_script.IsPlayer())
									GameAchievements.player_hooked = true;

								// Only the first valid character is caught in a frame.
								break ;
							}
						}
					}
				}

				// The rope runs from the hand to the hook and is sorted two orders behind the boss
				// sprite. ThrowHook puts the hook one order behind.
				line_renderer.SetPosition(0, action_point.transform.position);
				line_renderer.SetPosition(1, boss_weapon_object.transform.position);
				line_renderer_renderer.sortingOrder = sprite_renderer.sortingOrder - 2;

				if (boss_weapon_renderer.enabled && !line_renderer_renderer.enabled)
					line_renderer_renderer.enabled = true;
			}
			else
				boss_weapon_object.transform.position = action_point.transform.position;
		}

		// The hit count decays: if no hit lands for damage_cooldown_max seconds, nb_hits restarts
		// from zero.
		if (damage_cooldown > 0f)
		{
			damage_cooldown -= GameManager.delta;
			if (damage_cooldown <= 0f)
				nb_hits = 0f;
		}

		if (target_script != null)
			ManageAI(delta);
	}

	void ManageAI(float delta)
	{
		Vector2 pos = ground_box.transform.position;
		float distance = Vector2.Distance(pos, target_script.ground_box.transform.position);

		if (check_cooldown > 0f)
		{
			check_cooldown -= delta;
			if (check_cooldown <= 0f)
			{
				// After expiring, the scan repeats every fifth of check_cooldown_max (0.6 s with
				// the default 3) until a player is found, which restores the full delay.
				check_cooldown = check_cooldown_max / 5f;

				// No scan while the hook is out, special is negative, Hit is playing or the boss
				// is punched. The shortened cooldown still applies.
				if (boss_weapon_renderer.enabled || special < 0 || anim_info.IsName("Hit") || punched)
					return;

				int hits_size = Physics2D.LinecastNonAlloc(
					pos, new Vector2(pos.x + (float)dir_x * 10, pos.y),
					global_weapon_hits,
					1 << LayerMask.NameToLayer("GroundHitbox"));

				if (hits_size > 0)
				{
					for (int i = 0; i < hits_size; ++i)
					{
						RaycastHit2D hit = global_weapon_hits[i];
						Collider2D collider = hit.collider;

						if (collider == null || collider.gameObject.GetInstanceID() == ground_box.GetInstanceID())
							continue;

						Character char_script = collider.transform.parent.GetComponentInChildren<Character>();
						if (char_script == null || collider.tag != Global.Tags.player || !char_script.CanTakeDamage(this, false, can_hit_air))
							continue;

						check_cooldown = check_cooldown_max;

						// Within kick_range a melee attack is queued, otherwise the hook is aimed.
						// The loop does not break, but LaunchHook returns early once special or
						// punch is set, so a second player in line cannot start a second throw.
						if (distance <= kick_range)
						{
							if (UnityEngine.Random.Range(0f, 1f) < punch_coeff)
								punch = 2;
							else
								punch = 1;
						}
						else
							LaunchHook(dir_x);
					}
				}
			}
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
	}

	void LaunchHook(int dir)
	{
		// Requires active controls, ground contact and no pending special or punch. It leaves the
		// hook hidden, and ThrowHook is what shows it.
		if (!controls_activated || !grounded || special != 0 || punch != 0)
			return;

		LockControls();
		special = 4;

		// Viewport x 1.2 or -0.2 puts hook_dest 20% of a screen width past the edge the boss
		// faces, at hand height. A hook that catches nothing therefore leaves the view and turns
		// back.
		Vector3 obj_spawn = Vector3.zero;
		if (dir_x == 1)
			obj_spawn.x = 1.2f;
		else
			obj_spawn.x = -.2f;

		hook_dest = Camera.main.ViewportToWorldPoint(obj_spawn);
		hook_dest.y = action_point.transform.position.y;
	}

	protected void ThrowHook()
	{
		if (punched)
			return;

		LockControls();
		// hook animation done.. ready to throw
		boss_weapon_renderer.enabled = true;
		boss_weapon_renderer.sortingOrder = sprite_renderer.sortingOrder - 1;

		// Mirrors the hook sprite to match the boss's facing.
		if (dir_x != boss_weapon_object.transform.localScale.x)
		{
			Vector3 scale = new Vector3(dir_x, 1, 1);
			boss_weapon_object.transform.localScale = scale;
		}

		hook_time = 0f;
		PlaySound(Soundbank.throw_hook_sound);
	}

	protected void BringHook()
	{
		if (punched)
			return;

		// grab is set even when nothing is caught. Update's pull branch also needs
		// grab_char_script, so an empty hook takes the plain return branch.
		grab = true;
		pick = true;
		hook_return = true;
		PlaySound(Soundbank.pull_hook_sound);
	}

	protected void CheckHook()
	{
		ResetHook();
	}

	/// <summary>
	/// With complete = true, ResetCombo runs, which calls ResetHook(false) to release the grab
	/// unless invulnerability is set. With false, a character still being reeled in gets stunned
	/// for 1 s and ForcePunch is called; otherwise EndGrab runs.
	/// </summary>
	void ResetHook(bool complete = true)
	{
		hook_time = 0f;
		special = 0;
		hook_return_cooldown = 0f;
		pick = false;

		if (complete)
			ResetCombo();
		else if (controls_activated && grab_char_script != null && grab_char_script.catched && hook_return)
		{
			// ForcePunch returns at once, only clearing invulnerability, while the hook renderer
			// is still enabled. It stays enabled until the lines below.
			grab_char_script.EndCatched();
			grab_char_script.DoStunned(1f);
			ForcePunch();
		}
		else
			EndGrab();

		// Every path ends here: shared hook state is cleared, and the hook and rope are hidden.
		grab_char_script = null;
		grab = false;
		boss_weapon_renderer.enabled = false;
		line_renderer_renderer.enabled = false;
		hook_return = false;
		ReleaseControls();
		audio_manager.StopSound(Soundbank.pull_hook_sound);
	}

	void ForcePunch()
	{
		if (boss_weapon_renderer.enabled)
		{
			invulnerability = false;
			return;
		}

		// When the boss cannot normally act (no controls, hook away from the hand, airborne, hit
		// while down, or life exactly zero), the attack still proceeds if Damage set
		// invulnerability.
		if (!controls_activated || hook_time > 0.05f || !grounded ||
		    (grounded && punched && hited) || current_life == 0f)
		{
			if (!invulnerability)
				return;
		}

		hited = struck = false;

		// Turns toward the target only when no attack is queued, so a queued follow-up keeps the
		// current facing.
		if (target_script != null && punch == 0)
		{
			int dir = (int)Mathf.Sign(target_script.transform.position.x - ground_box.transform.position.x);
			if (dir != dir_x)
				DoFlip();
		}

		LockControls();
		ResetHook(false);
		punch_cooldown = 0f;
		punch_lock_cooldown = 0f;

		// A queued attack (1 or 2) is kept. Otherwise punch 1 is chosen with probability
		// punch_coeff, else punch 2.
		combo = 1;
		if (punch == 0)
		{
			if (UnityEngine.Random.Range(0f, 1f) < punch_coeff)
				punch = 1;
			else
				punch = 2;
		}

		if (punch == 1)
			LaunchPunch(dir_x);
		else if (punch == 2)
			LaunchKick(dir_x, punch);
	}

	public override void HurtAirFall(Vector2 force)
	{
		punch_cooldown = 0f;
		punch_lock_cooldown = 0f;
		StopInvulnerability();
		ResetGrab();
		ResetHook();

		// If the boss is not yet punched or frozen, the fall becomes an ejection with an upward
		// force of at least 1. Otherwise the normal hurt path runs.
		if (!punched && freeze_cooldown == 0f)
		{
			if (force.y < 1f)
				force.y = 1f;

			StoreEjectionForce(force);
			EjectEnd();
		}
		else
			HurtReal(force);
	}

	public override void HurtReal(Vector2 ejection_force)
	{
		base.HurtReal(ejection_force);
	}

	public override void Hurt(Vector2 ejection_force, bool real, bool light = false, bool force = false)
	{
		// A forced hit drops any grab and hook first.
		if (force)
		{
			ResetGrab();
			ResetHook();
		}

		base.Hurt(ejection_force, real, light, force);
	}

	public override void ResetCombo()
	{
		// While invulnerability is set, nothing is reset, including the grab release in
		// ResetHook(false).
		if (invulnerability)
			return;

		special = 0;
		// ground_block_given survives the base reset, so blocked ground hits keep counting toward
		// the threshold in Damage.
		int block_given = ground_block_given;
		base.ResetCombo();
		ground_block_given = block_given;
		ResetHook(false);
	}

	protected void ResetStats()
	{
		invulnerability = false;
		nb_hits = 0f;
		punch = combo = special = 0;
		punch_cooldown = 0f;
		punch_lock_cooldown = 0f;
	}

	public override bool CanTakeDamage(Character fighter, bool light = false, bool ignore_ground = false, Weapon collider = null, bool ground_attack = false)
	{
		bool result = base.CanTakeDamage(fighter, light, ignore_ground, collider, ground_attack);
		return result;
	}

	public override int Damage(float damage)
	{
		return base.Damage(damage);
	}

	public override int Damage(Vector2 damage)
	{
		// Each hit taken while down adds ceil(x + 0.5), so a 1-damage hit adds 2. The threshold is
		// redrawn from 4 to 6 on every hit, so three such hits (6) always reach it and two reach
		// it only on a draw of exactly 4. Reaching it queues punch 2 and sets invulnerability.
		if (grounded && punched && hited)
		{
			ground_block_given += Mathf.CeilToInt(damage.x + 0.5f);
			if (ground_block_given >= UnityEngine.Random.Range(max_hits.x, max_hits.y))
			{
				ground_block_given = 0;
				punch = 2;
				invulnerability = true;
			}
		}
		else if (!punched && !invulnerability)
		{
			damage_cooldown = damage_cooldown_max;
			nb_hits += damage.x;
			if (nb_hits >= UnityEngine.Random.Range(max_hits.x, max_hits.y) && !hard_punched && grounded)
			{
				nb_hits = 0f;
				invulnerability = true;
				ForcePunch();
			}
		}

		return base.Damage(damage);
	}

	public void StopInvulnerability()
	{
		invulnerability = false;
		punch = combo = 0;
	}

	public override void Flip()
	{
		// Turning is refused, and a pending do_flip cleared, during any hook phase, queued attack,
		// special, or Punch or Stun animation.
		if (grab || hook_time > 0f || punch > 0 || special > 0 || anim_info.IsName("Punch") || anim_info.IsName("Stun"))
		{
			do_flip = false;
			return;
		}

		base.Flip();
	}

	protected override void LockControls(bool stop = false)
	{
		base.LockControls(stop);
	}

	protected override void Die()
	{
		LockControls();
		ground_box_rigidbody2D.isKinematic = true;

		boss_weapon_renderer.enabled = false;
		line_renderer_renderer.enabled = false;

		base.Die();
	}

	IEnumerator LaunchCinematic()
	{
		PlaySound(Soundbank.focus_sound);

		// In survival mode only the sound plays: no slow motion, cinematic or level end.
		if (GameManager.survival)
			yield break ;

		Toolbox.CheckEndLevelAchievements(5);

		LockControls();
		float slow_motion = Global.boss_slow_motion_time;
		initial_gravity = 10f;
		body_rigidbody2D.gravityScale = 10f;
		GameManager.ActiveBossDeath(this);

		// Holds Time.timeScale at the slow-motion value until Global.boss_slow_motion_time is used
		// up, subtracting GameManager.delta divided by the current time scale each frame.
		while (slow_motion > 0f)
		{
			slow_motion -= GameManager.delta / Time.timeScale;
			Time.timeScale = Global.boss_slow_motion_value;
			yield return new WaitForEndOfFrame();
		}

		GameManager.EndBossDeath();
		Time.timeScale = 1f;

		if (end_cinematic != null)
		{
			// Places the cinematic 4 units above the boss, with x clamped to 0..19 and y kept
			// non-negative. It is mirrored when the target stands to the boss's right, and Launch
			// gets a point 1.5 units to the target's side.
			Vector2 cinematic_pos = new Vector2(transform.position.x, transform.position.y + 4f);
			if (cinematic_pos.x < 0f)
				cinematic_pos.x = 0f;
			else if (cinematic_pos.x > 19f)
				cinematic_pos.x = 19f;

			if (cinematic_pos.y < 0f)
				cinematic_pos.y = 0f;

			end_cinematic.transform.position = cinematic_pos;

			if (target_script.ground_box.transform.position.x < transform.position.x)
			{
				end_cinematic.SetActive(true);
				end_cinematic.SendMessage("Launch", new Vector3(transform.position.x - 1.5f, cinematic_pos.y), SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				end_cinematic.transform.localScale = new Vector3(-1f, 1f, 1f);
				end_cinematic.SetActive(true);
				end_cinematic.SendMessage("Launch", new Vector3(transform.position.x + 1.5f, cinematic_pos.y), SendMessageOptions.DontRequireReceiver);
			}
		}

		// The end point is x -10 when the boss is left of x 10, otherwise x 30.
		GameManager.EndBossLevel(new Vector2(transform.position.x < 10 ? -10 : 30, -2f));
	}
}
