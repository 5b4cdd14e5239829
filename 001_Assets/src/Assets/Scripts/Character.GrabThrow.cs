/*
 * Lets one character grab another character or a loose weapon, hold the victim and then throw,
 * slam or release it. Grab and GrabAir cast a line ahead of the ground box. On an enemy hit they
 * store the victim in grab_char_script, and the victim's Catched stores the grabber in
 * catcher_script. While the grab lasts, PositionGrabChar pins the victim to action_point_grab and
 * drops the grab once those two links no longer match. LaunchThrow picks a throw mode (1 forward,
 * 2 back, 3 up, 4 down) and grab_dir from the stick. Throw, ThrowDown, SmashDown or SmashAirDown
 * then apply that mode, and EndThrow or EndGrab clear the shared flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public partial class Character : MonoBehaviour, HasAudioManager
{
	/// <summary>
	/// Returns true only when a character is caught; picking up a weapon still returns false. Any
	/// current hit, airborne, held or landing state refuses the grab and routes through EndGrab
	/// instead.
	/// </summary>
	protected bool Grab()
	{
		if (grab_char_script != null || struck || hited || punched ||
		    jump || !grounded || catched || land)
		{
			EndGrab ();
			return false;
		}

		// Set before the scan, so a grab that finds nothing still starts the cooldown. EndGrab
		// keeps a live grab while this is above zero.
		grab_cooldown = Global.grab_cooldown_max;

		Vector2 pos = ground_box.transform.position;
		// Casts from 0.2 units behind the ground box to grab_range ahead in the facing direction;
		// a boss aims at ray_target instead. Only colliders on the GroundHitbox and Collectible
		// layers are returned.
		RaycastHit2D[] hit = Physics2D.LinecastAll ( 
			new Vector2 (pos.x - 0.2f * dir_x, pos.y),
			char_name != Name.BOSS ? new Vector2 (pos.x + dir_x * grab_range, pos.y) : ray_target,
			(1 << LayerMask.NameToLayer("GroundHitbox") ) | (1 << LayerMask.NameToLayer("Collectible")));

		grab_char_script = null;
		Weapon weapon = null;

		// The first enemy that passes every check ends the method at once. Each weapon collider
		// reassigns weapon, so the last weapon seen in the loop is the one that counts.
		foreach (RaycastHit2D t in hit)
		{
			Collider2D col = t.collider;

			if (col == null)
				continue;

			// Skips the grabber's own ground hitbox, which lies on the cast line.
			if (col.gameObject.GetInstanceID() == ground_box.GetInstanceID())
				continue;

			if (col.tag == Global.Tags.weapon && col.transform.parent != null)
			{
				// Weapon
				weapon = col.transform.parent.GetComponentInChildren<Weapon> ();

				if (weapon == null)
					continue;

				if (weapon == weapon_thrown || !weapon.IsFreeAir(this))
				{
					weapon = null;
				} else
				{
					// Vertical window relative to the action point: a weapon 1.5 above gives h =
					// 1.5 > 1.4 and is rejected, while one 1.0 below is accepted.
					float h = weapon.transform.position.y - action_point.transform.position.y;
					if (h < -1.2f || h > 1.4f)
						weapon = null;
				}
			} else if (IsEnemy (col.gameObject))
			{
				// Player
				GameObject hitbox = col.transform.parent.Find ("Body").gameObject;
				Character char_script = hitbox.GetComponent<Character> ();

				// Only a living, grounded target that nobody holds yet can be grabbed on the
				// ground.
				if (char_script != null && char_script.GetLife () > 0 &&
				    char_script.grounded && !char_script.catched)
				{
					// The third argument is true when a boss or a BRATVA_BIG enemy grabs. Bosses
					// and IsCRS targets are never taken.
					if (char_script.CanTakeDamage(this, true, char_name == Name.BOSS ||
						(enemy_script != null && enemy_script.ai_type == AI.Type.BRATVA_BIG)) &&
					    char_script.char_name != Name.BOSS && !char_script.IsCRS ()) {
						grab_char_script = char_script;

						// An equal dir_x means both face the same way, so the victim is turned to
						// face the grabber.
						if (grab_char_script.dir_x == dir_x)
						{
							grab_char_script.DoFlip ();
						}

						PlaySound (Soundbank.grab_sound, Soundbank.Category.CHARACTER, Name.NONE);

						// The victim is kept in a local and written back after the old catcher's
						// ResetGrab, so this grabber keeps its target whatever that call changes.
						Character temp_char = grab_char_script;
						if (grab_char_script.catcher_script != null)
						{
							grab_char_script.catcher_script.ResetGrab (true);
						}
						grab_char_script = temp_char;

						grab_char_script.Catched(this);

						// IVAN and the boss lift the victim (catched_up) and lock its controls. A
						// BRATVA_BIG grab marks the victim punched and ejected straight away.
						if (char_name == Name.IVAN || char_name == Name.BOSS)
						{
							grab_char_script.catched_up = true;
							grab_char_script.LockControls ();
						} else if (enemy_script != null && enemy_script.ai_type == AI.Type.BRATVA_BIG)
						{
							grab_char_script.punched = true;
							grab_char_script.ejected = true;
						}

						grab = true;
						pick = true;


						if (!grounded && player_script != null)
						{
							player_script.ChargeGrab ();
						}

						// A fatality starts only for a berserk player against a living, non-boss
						// enemy that allows one, and never against players or allies.
						if (IsPlayer () && berserk && grab_char_script.GetLife () > 0 &&
							grab_char_script.can_take_fatility && grab_char_script.special >= 0 && !GameManager.boss_death &&
							grab_char_script.char_name != Name.BOSS && grab_char_script.type != Global.Tags.player &&
							grab_char_script.type != Global.Tags.ally
							
						)
						{
							StartCoroutine (LaunchFatality ());
						} else if (enemy_script != null)
						{
							// KOZLI and COP grab from behind, which PositionGrabChar honours by
							// keeping the victim facing the same way.
							if (enemy_script.ai_type == AI.Type.KOZLI || enemy_script.ai_type == AI.Type.COP)
							{
								grab_char_script.catched_back = true;
							}
						}

						return true;
					}
				}
			}
		}

		// If weapon 
		if (grab_char_script == null && weapon != null && player_script != null)
		{
			// Reached only when no character was caught and the grabber is a player.
			Vibrate (Vibration.Type.PUNCH);
			// The catch bonus is skipped when this character was the weapon's last owner.
			if (weapon.GetLastOwner() != this)
			{
				ManageBonus (PlayerScore.BonusType.CATCH_WEAPON);
			}
			weapon.Catched (this);
			ForceTakeWeapon (weapon);
		}

		return false;
	}

	/// <summary>
	/// Airborne counterpart of Grab. Targets must themselves be in the air, bosses qualify only as
	/// Boss8, and the hitbox must lie within twice grab_range of the grabber.
	/// </summary>
	protected void GrabAir()
	{
		if (catched)
			return;

		Vector2 pos = ground_box.transform.position;
		RaycastHit2D[] hit = Physics2D.LinecastAll (
			new Vector2 (pos.x - 0.5f * dir_x, pos.y),
			new Vector2 (pos.x + dir_x * grab_range, pos.y),
			(1 << LayerMask.NameToLayer("GroundHitbox") ) | (1 << LayerMask.NameToLayer("Collectible")));

		grab_char_script = null;
		Weapon weapon = null;

		foreach (RaycastHit2D t in hit)
		{
			Collider2D col = t.collider;

			if (col == null)
				continue;

			// Skips the grabber's own ground hitbox on the cast line.
			if (col.gameObject.GetInstanceID () == ground_box.GetInstanceID ()) {
				continue;
			}

			if (col.tag == Global.Tags.weapon && col.transform.parent != null)
			{
				// Weapon
				weapon = col.transform.parent.GetComponentInChildren<Weapon> ();

				if (weapon == null)
					continue;

				if (weapon == weapon_thrown || !weapon.IsFreeAir(this))
				{
					weapon = null;
				} else
				{
					float h = weapon.transform.position.y - action_point.transform.position.y;
					// Wider window than the ground grab: h = 1.8 passes here but fails in Grab.
					if (h < -1.5f || h > 2f)
						weapon = null;
				}
			} else if (IsEnemy (col.gameObject))
			{
				// Player
				GameObject hitbox = col.transform.parent.Find ("Body").gameObject;
				Character char_script = hitbox.GetComponent<Character> ();

				if (char_script != null && char_script.GetLife () > 0 &&
				    char_script.CanTakeDamage (this, false) &&
				    !char_script.grounded &&
				    !char_script.catched &&
				    (char_script.char_name != Name.BOSS || char_script.IsBoss8 ()) &&
				    Vector2.Distance (hitbox.transform.position, transform.position) < grab_range * 2)
				{
					// DoGrabAir sets grab_char_script, so a weapon found earlier in the loop is
					// ignored by the check below.
					DoGrabAir (char_script);
					break;
				}
			}
		}

		// If weapon
		if (grab_char_script == null && weapon != null && player_script != null)
		{
			Vibrate (Vibration.Type.PUNCH);
			if (weapon.GetLastOwner() != this)
			{
				ManageBonus (PlayerScore.BonusType.CATCH_WEAPON);
			}

			weapon.Catched (this);
			ForceTakeWeapon (weapon);
		}

		// A whiff by a player starts grab_air_time; a successful catch does not.
		if (grab_char_script == null && weapon == null && player_script != null)
		{
			grab_air_time = Global.grab_air_time;
		}
	}

	/// <summary>
	/// Takes the victim away from any previous catcher and turns it to face the grabber. Passing
	/// false to Catched keeps the victim's combo state. The victim is forced into the Ejected
	/// animation and briefly frozen.
	/// </summary>
	protected void DoGrabAir(Character char_script)
	{
		if (char_script.catcher_script != null)
		{
			char_script.catcher_script.ResetGrab (true);
		}

		grab_char_script = char_script;

		if (grab_char_script.dir_x == dir_x)
		{
			grab_char_script.DoFlip();
		}

		PlaySound (Soundbank.grab_sound, Soundbank.Category.CHARACTER, Name.NONE);

		if (grab_char_script.air_combo > 0)
		{
			grab_char_script.EndPunchAir ();
		}

		grab_char_script.hard_punched = false;
		grab_char_script.Catched (this, false);
		grab_char_script.ejected = true;
		grab_char_script.anim.Play ("Ejected");
		grab = true;
		pick = true;
		grab_cooldown = Global.air_grab_time;

		float force = body_rigidbody2D.velocity.y + Global.air_throw_help_force;

		// Sets the grabber's vertical launch speed. Below 12 it is 12 + 0.1 × vy, so vy = 5 gives
		// 12.5 and vy = -10 gives 11. At 12 or more, vy + help is never below help, so the value
		// is always air_throw_help_force.
		last_speed = new Vector2(ground_box_rigidbody2D.velocity.x, body_rigidbody2D.velocity.y < 12 ? 12 + body_rigidbody2D.velocity.y * 0.1f : (force < Global.air_throw_help_force ? force : Global.air_throw_help_force));
		FreezeAttack (0.01f);

		// The victim's stored speed is cleared before its freeze.
		grab_char_script.last_speed = Vector2.zero;
		grab_char_script.Freeze (0.01f, true);
	}

	/// <summary>
	/// Releases the current grab. While the grab cooldown runs and a victim is held, it does
	/// nothing except end a dash.
	/// </summary>
	protected void EndGrab()
	{
		if (dash != 0)
		{
			EndDash ();
		}

		if (grab_cooldown > 0 && grab_char_script != null)
			return;

		grab_cooldown = 0;
		// Keeps the victim after grab_char_script is cleared, for the mid-throw ejection below.
		Character temp_char = grab_char_script;

		pick = false;
		grab = false;

		if (grab_char_script != null)
		{
			// Clears the victim's held flags but not its catcher_script.
			grab_char_script.catched = false;
			grab_char_script.catched_back = false;
			grab_char_script.catched_up = false;

			// When an invincible grabber is still the catcher, the victim is set back on the
			// ground with its joint re-enabled.
			if (invincible && grab_char_script.catcher_script == this)
			{
				grab_char_script.grounded = true;
				grab_char_script.bounce = false;
				if (grab_char_script.joint != null)
				{
					grab_char_script.joint.enabled = true;
				}
			}

			grab_char_script = null;
		}

		ground_punch_char = null;

		// Controls come back only when this character is neither hit nor held and is not throwing.
		if (!punched && !catched && throwing == 0)
		{
			ReleaseControls ();
		} else if (throwing > 0)
		{
			// The grabber was hit in the middle of a throw: the held victim is set upright and
			// ejected forward and up, then the throw is ended.
			if (hited || struck || punched || catched)
			{
				if (temp_char != null)
				{
					temp_char.transform.rotation = Quaternion.Euler(Vector3.zero);
					temp_char.Eject(new Vector2((float)dir_x, 1.0f));
				}

				EndThrow ();
			}
		}
	}

	/// <summary>
	/// Drops the victim through EndCatchedLight without moving it and resets this character's combo
	/// counters. Controls stay locked while GrabFocus plays.
	/// </summary>
	protected void EndGrabLight()
	{
		if (grab_char_script != null)
		{
			grab_char_script.EndCatchedLight ();
		}

		grab_char_script = null;
		grab = false;
		pick = false;
		punch = 0;
		combo = 0;
		combo_wait = 0;
		grab_cooldown = 0;
		focus = false;

		if (!anim_info.IsName ("GrabFocus"))
		{
			ReleaseControls ();
		}
	}

	/// <summary>
	/// Runs on the victim when it is caught. It drops any weapon, records the catcher's ground
	/// height in locked_y and locks controls.
	/// </summary>
	public void Catched(Character catcher, bool reset = true)
	{
		if (weapon != null)
		{
			DropWeapon (true);
		}

		CheckHelmet ();

		// EndCatched later uses locked_y to rebuild the victim's standing height.
		locked_y = catcher.ground_box.transform.position.y;

		if (reset)
		{
			ResetCombo ();
		}

		LockControls ();

		blocking = false;
		struck = false;
		catched = true;
		ejected = false;

		// The joint stays off while the victim is held; EndCatched and EndGrab switch it back on.
		joint.enabled = false;
		punch = 0;

		// Holding by a new catcher first makes the old catcher run EndGrab, so a victim has only
		// one catcher.
		if (catcher_script != null && catcher_script != catcher)
		{
			catcher_script.EndGrab ();
		}

		catcher_script = catcher;

		// The struck state from a grab punch is skipped only when the catcher is both invincible
		// and in its Fatality animation.
		if (!catcher.invincible || !catcher.anim_info.IsName("Fatality"))
		{
			if (catcher.grab_punch_max > 0 && catcher.grab_up)
			{
				struck = true;
			}
		}

		if (IsBoss8 ())
		{
			EndSpecial ();
		}
	}

	/// <summary>
	/// When the victim is airborne, only catched is cleared, so it keeps falling. On the ground it
	/// is fully released and snapped upright above its ground box. Example: locked_y = -2 and
	/// joint.distance = 1.5 give y = -0.4.
	/// </summary>
	public void EndCatched()
	{
		if (!grounded)
		{
			catched = false;
			return;
		}

		struck = false;
		hited = false;

		EndCatchedLight ();

		if (joint != null)
		{
			joint.enabled = true;
		}

		if (ground_box != null)
		{
			transform.position = new Vector2 (ground_box.transform.position.x, locked_y + joint.distance + 0.1f);
		}

		transform.rotation = Quaternion.Euler (Vector3.zero);
		ReleaseControls ();
	}

	/// <summary>
	/// Clears only the held state flags; position, rotation and joint are left untouched.
	/// </summary>
	public void EndCatchedLight()
	{
		catched = false;
		catched_back = false;
		catched_up = false;
		catch_cooldown = 0;
		catcher_script = null;
		ejected = false;
		land = false;
	}

	/// <summary>
	/// Coroutine that chooses the throw mode. throw_started blocks a second start, and the
	/// coroutine waits for any punch or punch lock to finish. If the victim was lost or the grabber
	/// was hit, it aborts and resets the combo.
	/// </summary>
	public IEnumerator LaunchThrow()
	{
		if (throw_started || fatality_on || char_fatality != null)
			yield break;

		throw_started = true;

		while (punch > 0 || punch_lock_cooldown > 0)
		{
			yield return new WaitForEndOfFrame ();
		}

		if (grab_char_script == null || punched || struck || hited)
		{
			ResetCombo ();

			if (!punched)
			{
				ReleaseControls ();
			}

			yield break;
		}

		if (ejection_throw_force.y > 0)
		{
			grab_char_script.ejected = true;
		}
		grab_cooldown = 0;

		// An airborne player holding grab always throws straight down.
		Vector2 dir = last_control;

		if (!grounded && player_script != null && player_script.holding_grab)
		{
			dir = new Vector2(0, -1);
		}

		// Angle measured from straight up. For example, (0,-1) gives 180, which falls in the down
		// band.
		float angle = Vector2.Angle(new Vector2(0, 1), dir);

		if ((angle < (throw_angle_max) || angle > (360 - throw_angle_max)) && grounded)
		{
			throwing = 3;
			grab_dir = new Vector2 (0, 1.5f);
		} else if (dir.x != 0 && Mathf.Sign(dir.x) == -1 * dir_x)
		{
			throwing = 2;
			grab_dir = new Vector2(Mathf.Sign(dir.x), 1);

			if (!grounded)
			{
				DoFlip ();
			}
		} else if (angle > 180 - throw_angle_max && angle < 180 + throw_angle_max)
		{
			throwing = 4;
			grab_dir = new Vector2 (0, -1);
			if (grounded)
			{
				if (char_name == Name.IVAN)
				{
					Vector2 pos = ground_box.transform.position;
					enemy_ground_pos = new Vector2 (pos.x + 2 * dir_x, pos.y + 0.1f);
				} else if (char_name == Name.BORIS)
				{
					focus = true;
					grab_char_script.DoFlip ();
					grab_char_script.land = true;
					grab_char_script.anim.Play ("Ejected");
				}
			}

			grab_char_script.ejected = true;
		} else
		{
			// A forward throw with no horizontal input uses the facing direction.
			if (dir.x == 0)
			{
				dir.x = dir_x;
			}

			throwing = 1;
			grab_dir = new Vector2(Mathf.Sign(dir.x), 1);

			if (ejection_throw_force.y > 0)
			{
				grab_char_script.DoFlip ();
			}
		}

		LockControls (grounded);
		// After one frame, a victim that is still held and ejected becomes punched and shows
		// Ejected unless it is landing.
		yield return new WaitForEndOfFrame ();

		if (grab_char_script != null && grab_char_script.catched && grab_char_script.ejected)
		{
			grab_char_script.punched = true;

			if (!grab_char_script.land)
			{
				grab_char_script.anim.Play ("Ejected");
			}
		}

		if (throwing == 4)
		{
			PlaySound (Soundbank.wiff_throw_hard_sound, Soundbank.Category.CHARACTER, Name.NONE);
		}
	}

	/// <summary>
	/// Returns false when the grab has ended and cleans up: ResetGrab if the victim died, otherwise
	/// EndGrabLight unless a punch is in progress without the grab flag. A victim in a fatality
	/// animation is still positioned. Returns true without moving the victim when its animation is
	/// not a held one and it is not being thrown.
	/// </summary>
	protected bool PositionGrabChar()
	{	
		if (grab_char_script == null)
			return false;

		AnimatorStateInfo grab_anim_info = grab_char_script.anim.GetCurrentAnimatorStateInfo (0);
		
		if (((struck || hited || punched) && grounded) ||
		    grab_char_script.GetLife () == 0 ||
		    !grab_char_script.catched ||
		    grab_char_script.catcher_script != this)
		{
			if (!grab_anim_info.IsName ("TakeFatalityHead") &&
			    !grab_anim_info.IsName ("TakeFatalityThroat") &&
			    !grab_anim_info.IsName ("TakeFatalityThrow"))
			{
				if (grab_char_script.GetLife () == 0)
				{
					ResetGrab (true);
				} else if (punch == 0 || grab)
				{
					EndGrabLight ();
				}

				return false;
			}
		}

		if (!(grab_anim_info.IsName ("Catched") ||
		    grab_anim_info.IsName ("CatchedBack") ||
		    grab_anim_info.IsName ("BlockCatchedBack") ||
		    grab_anim_info.IsName ("Ejected") ||
		    grab_anim_info.IsName ("HitCatched") ||
		    grab_anim_info.IsName ("CatchedUp") ||
		    grab_anim_info.IsName ("Hit") ||
		    grab_anim_info.IsName ("BlockCatched") ||
		    grab_anim_info.IsName ("EscapeCatched") ||
		    grab_anim_info.IsName ("TakeFatalityHead") ||
		    grab_anim_info.IsName ("TakeFatalityThroat") ||
			grab_anim_info.IsName ("TakeFatalityThrow")
		    ) &&
		    !(grab_char_script.catched && throwing > 0))
		{
			return true;
		}

		if (IsBoss5 ())
		{
			return false;
		}

		Vector2 pos = action_point_grab.transform.position;

		// During IVAN's fatality the victim is offset by its collider height. A height of 1.3
		// shifts it 1.0 × dir_x sideways and 2.0 up.
		if (invincible && char_name == Name.IVAN && anim_info.IsName ("Fatality"))
		{
			pos.x += (3.3f - grab_char_script.body_collider_size.y) / 2f * dir_x;
			pos.y += (3.3f - grab_char_script.body_collider_size.y);
		}

		Vector3 rotation = action_point_grab.transform.rotation.eulerAngles;

		// Held poses stay upright. A victim more than 1 unit above the ground box with the grab
		// point near 180° is snapped to exactly 180.
		if (grab_char_script.anim_info.IsName ("Catched") ||
			grab_char_script.anim_info.IsName ("CatchedBack") ||
			grab_char_script.anim_info.IsName ("BlockCatchedBack"))
		{
			rotation.z = 0;
		} else if (grab_char_script.transform.position.y > ground_box.transform.position.y + 1f && rotation.z > 179 && rotation.z < 181)
		{
			rotation.z = 180;
		}

		if (throwing == 4 && grounded)
		{
			if (!grab_char_script.ejected)
			{
				grab_char_script.ejected = true;
			}

			if (throw_charged && !grab_char_script.land)
			{
				grab_char_script.land = true;
			}
		}

		grab_char_script.transform.position = pos;
		// The victim's ground box and locked_y follow the grabber's ground height, so the victim
		// lands level with it.
		grab_char_script.ground_box.transform.position = new Vector2 (grab_char_script.ground_box.transform.position.x, ground_box.transform.position.y);
		grab_char_script.locked_y = ground_box.transform.position.y;
		grab_char_script.transform.rotation = Quaternion.Euler (rotation);
		grab_char_script.catched = true;

		// KOZLI and COP hold the victim facing away. Other grabbers turn the victim to face them,
		// except during a grounded down throw by anyone but IVAN.
		if (enemy_script != null && (enemy_script.ai_type == AI.Type.KOZLI || enemy_script.ai_type == AI.Type.COP))
		{
			if (grab_char_script.dir_x != dir_x)
			{
				grab_char_script.DoFlip ();
			}
		} else
		{
			if (grab_char_script.dir_x == dir_x)
			{
				if (throwing != 4 || char_name == Name.IVAN)
				{
					if (enemy_script == null || (enemy_script.ai_type != AI.Type.KOZLI && enemy_script.ai_type != AI.Type.COP))
					{
						grab_char_script.DoFlip();
					}
				}
			}
		}

		if (grab_char_script != null && grab_anim_info.IsName ("TakeFatalityThrow"))
		{
			// Draws the victim of a fatality throw in front of the grabber.
			grab_char_script.sprite_renderer.sortingOrder = sprite_renderer.sortingOrder + 1;
		}

		if (!grounded)
		{
			grab_char_script.LockControls ();
		}

		return true;
	}

	public bool IsHolding()
	{
		return grab_char_script != null && holding;
	}

	protected void ChargeThrow()
	{
		throw_charged = true;

		if (grab_char_script != null)
		{
			grab_char_script.ejected = true;
		}
	}

	/// <summary>
	/// Coroutine that applies the mode chosen by LaunchThrow. It positions the victim once, waits a
	/// frame and checks again; any failure ends through EndThrow.
	/// </summary>
	protected IEnumerator Throw()
	{
		PositionGrabChar ();

		yield return new WaitForEndOfFrame ();

		if (invincible && anim_info.IsName ("Fatality"))
		{
			EndThrow ();
			yield break;
		}

		if (grab_char_script == null || !grab_char_script.catched || grab_char_script.catcher_script != this)
		{
			EndThrow ();
			yield break;
		}

		if (!PositionGrabChar ())
		{
			EndThrow ();
			yield break;
		}

		Character temp_char_script = grab_char_script;

		// Base force is grab_dir scaled per axis by the ground or air force. For example, grab_dir
		// (1,1) with ground force (10,6) gives (10,6).
		Vector2 force = new Vector2 (grab_dir.x * (grounded ? ejection_throw_force.x : ejection_air_throw_force.x),
			grab_dir.y * (grounded ? ejection_throw_force.y : ejection_air_throw_force.y));

		if (throwing == 3 && grounded)
		{
			force = new Vector2 (grab_dir.x * ejection_throw_up_force.x,
				grab_dir.y * ejection_throw_up_force.y);
		} else if (throwing == 4 && grounded)
		{
			temp_char_script.land = false;
		} else if (throwing == 4 && !grounded)
		{
			force = ejection_air_throw_down_force;
		}

		// A downward force on the ground is a slam, so it triggers blood, a hit sound, a camera
		// shake and vibration for a player victim.
		if (force.y < 0 && grounded)
		{
			temp_char_script.LaunchEmitBlood (BloodEmitter.EmissionType.COMBO);
			ManagePunchSound (temp_char_script, true);

			if (temp_char_script.type == Global.Tags.player)
			{
				temp_char_script.Vibrate (Vibration.Type.KICK);
			}

			Shake (berserk ?  CameraShake.ShakeType.PUNCH_HARD_BERSERK : CameraShake.ShakeType.PUNCH_HARD);
		}

		if (throwing == 1 && force.y > 0)
		{
			temp_char_script.Look (-dir_x);
		}

		// Berserk scales the vertical axis for up throws and the horizontal axis otherwise. The
		// perma boost uses the lower coefficient, and berserk takes priority when both apply.
		if (berserk)
		{
			if (throwing == 3)
			{
				force.y *= berserk_ejection_coeff;
			} else
			{
				force.x *= berserk_ejection_coeff;
			}
		} else if (HasPermaBoost ())
		{
			if (throwing == 3)
			{
				force.y *= Global.low_berserk_ejection_coeff;
			} else
			{
				force.x *= Global.low_berserk_ejection_coeff;
			}
		}
			
		temp_char_script.PlaySound (Soundbank.throw_sound, Soundbank.Category.CHARACTER, Name.NONE);
		temp_char_script.Ejection (force);

		// After a ground slam the victim counts as hard punched rather than flying.
		if (force.y < 0 && grounded)
		{
			temp_char_script.ejected = false;
			temp_char_script.struck = false;
			temp_char_script.hard_punched = true;
		}

		FallDetectionZone fall_detection_zone = temp_char_script.fall_detection_zone;

		if (fall_detection_zone != null)
		{
			fall_detection_zone.SetLauncher (this);
			fall_detection_zone.Ejection (force);
		}

		// Damage is stored on the victim through SetTempThrowDamage instead of being applied here.
		float damage = grounded ? throw_damage : throw_air_damage;

		if (berserk)
		{
			damage *= berserk_damage_coeff;
		} else if (HasPermaBoost ())
		{
			damage *= Global.low_berserk_damage_coeff;
		}

		// Grounded down throws score nothing here.
		if (!grounded)
		{
			ManageScore (PlayerScore.ScoreType.THROW_AIR, temp_char_script);
		} else if (throwing != 4)
		{
			ManageScore (PlayerScore.ScoreType.THROW, temp_char_script);
		}

		temp_char_script.SetTempThrowDamage (damage);
		// Only the victim link is cleared here; throwing and grab stay set.
		grab_char_script = null;
		catched_back = false;
		catched_up = false;
		DamageLeech (throw_damage);

		if (!grounded)
		{
			ManageVXSound (true);
		}
	}

	/// <summary>
	/// Coroutine for the grounded down throw. If PositionGrabChar fails, it exits without EndThrow.
	/// throw_started is cleared first so that EndThrow resets at once instead of waiting a frame.
	/// </summary>
	protected IEnumerator ThrowDown()
	{
		yield return new WaitForEndOfFrame ();

		if (grab_char_script == null)
		{
			EndThrow ();
			yield break;
		}

		if (!PositionGrabChar ())
		{
			yield break;
		}

		Character temp_char = grab_char_script;

		grab_char_script.PlaySound (Soundbank.fall_hard_sound, audio_ground_category, char_name);

		throw_started = false;
		EndThrow ();

		temp_char.PutDown ();
		temp_char.EndCatched ();
		temp_char.anim.Play ("LayDown", -1, 0);

		ManageScore (PlayerScore.ScoreType.SPECIAL, temp_char);

		// smash_damage is applied unscaled. A survivor takes a follow-up ground punch one frame
		// later.
		temp_char.Damage (smash_damage);
		Shake (CameraShake.ShakeType.THROW_DOWN);

		if (temp_char.GetLife () > 0)
		{
			temp_char.hited = true;

			if (char_name == Name.NATASHA)
			{
				// NATASHA pushes the survivor 1 unit back on both its body and its ground box so
				// they stay aligned.
				temp_char.transform.position = new Vector2(temp_char.transform.position.x - dir_x * 1f, temp_char.transform.position.y);
				temp_char.ground_box.transform.position = new Vector2(temp_char.ground_box.transform.position.x - dir_x * 1f, temp_char.ground_box.transform.position.y);
			}

			yield return new WaitForEndOfFrame ();
			LaunchPunchGround (temp_char, false);

			grab_char_script = null;
		} else
		{
			enemy_ground_pos = Vector2.zero;
			EndGrab ();
		}

		ReleaseControls ();
	}

	/// <summary>
	/// Synchronous slam. Damage is scaled by berserk or perma boost and then by the focus charge.
	/// The force is (8,8) pointing behind for IVAN, so IVAN facing right gives (-8, 8).
	/// </summary>
	protected void SmashDown()
	{	
		if (grab_char_script == null)
		{
			EndThrow ();
			return;
		}

		if (!PositionGrabChar ())
		{
			return;
		}

		Character temp_char = grab_char_script;
		float damage = smash_damage;

		if (berserk)
		{
			damage *= berserk_damage_coeff;
		} else if (HasPermaBoost ())
		{
			damage *= Global.low_berserk_damage_coeff;
		}

		Vector2 force = new Vector2 (8.0f * (char_name == Name.IVAN ? -dir_x : dir_x), 8.0f);

		if (focus_charged)
		{
			damage *= Global.grab_charged_damage_coeff;

			// The fall zone receives the force before the berserk scaling further down.
			FallDetectionZone fall_detection_zone = temp_char.transform.parent.GetComponentInChildren<FallDetectionZone> ();

			if (fall_detection_zone != null)
			{
				fall_detection_zone.SetLauncher (this);
				fall_detection_zone.Ejection (force);
			}

			Shake (CameraShake.ShakeType.FOCUS_SMASH_DOWN);

			if (temp_char.type == Global.Tags.player)
			{
				temp_char.Vibrate (Vibration.Type.FOCUS_SMASH_DOWN);
			}
		} else 
		{
			Shake (CameraShake.ShakeType.SMASH_DOWN);

			if (temp_char.type == Global.Tags.player)
			{
				temp_char.Vibrate (Vibration.Type.SMASH_DOWN);
			}
		}

		temp_char.PlaySound (char_name == Name.IVAN || focus_charged ? Soundbank.fall_extra_hard_sound : Soundbank.fall_hard_sound, audio_ground_category, char_name);

		if (berserk)
		{
			force.x *= berserk_ejection_coeff;
		} else if (HasPermaBoost ())
		{
			force.x *= Global.low_berserk_ejection_coeff;
		}

		// Puts the victim's ground box 0.2 below the grabber's and its body 1 above that, at the
		// grab point.
		temp_char.locked_y = ground_box.transform.position.y - 0.2f;
		temp_char.ground_box.transform.position = new Vector2 (temp_char.ground_box.transform.position.x, temp_char.locked_y);
		temp_char.transform.position = new Vector2 (action_point_grab.transform.position.x, temp_char.locked_y + 1);

		// The freeze lasts the full smash_freeze_cooldown_max for IVAN and half of it for others.
		temp_char.DoEjectionFreeze (force, char_name == Name.IVAN ? Global.smash_freeze_cooldown_max : Global.smash_freeze_cooldown_max * 0.5f, damage);

		throwing = 4;
		grab_dir = new Vector2(0, -1);

		if (char_name == Name.BORIS && temp_char.dir_x == -dir_x)
		{
			temp_char.DoFlip ();
		}

		temp_char.pre_fall = true;

		ManageScore (PlayerScore.ScoreType.SPECIAL, temp_char);
		ShakeAndVibrate (CameraShake.ShakeType.SMASH_DOWN, Vibration.Type.SMASH_DOWN);
		Instantiate(Resources.Load("GroundImpact"), temp_char.ground_box.transform.position, Quaternion.Euler(Vector3.zero));

		grab_char_script = null;
	}

	/// <summary>
	/// Expects a held victim, which is used without a null check. It puts the victim down the same
	/// way PutDown does and damages it with smash_air_damage. A survivor that is not Boss8 is
	/// ground punched immediately.
	/// </summary>
	protected void SmashAirDown()
	{	
		Character temp_char = grab_char_script;
		temp_char.PlaySound (Soundbank.fall_extra_hard_sound, audio_ground_category, char_name);
		throw_started = false;
		EndThrow ();

		temp_char.ejected = false;
		temp_char.punched = true;
		temp_char.struck = false;
		temp_char.bounce = false;
		temp_char.hited = true;
		temp_char.grounded = true;

		temp_char.EndCatched ();
		temp_char.anim.Play ("LayDown", -1, 0);

		ManageScore (PlayerScore.ScoreType.SPECIAL, temp_char);

		Instantiate(Resources.Load("GroundImpact"), temp_char.ground_box.transform.position, Quaternion.Euler(Vector3.zero));

		temp_char.Damage (smash_air_damage);
		Shake (CameraShake.ShakeType.THROW_DOWN);

		if (temp_char.GetLife () > 0 && !temp_char.IsBoss8 ())
		{
			temp_char.hited = true;
			LaunchPunchGround (temp_char, false);

			grab_char_script = null;
		} else
		{
			enemy_ground_pos = Vector2.zero;
			EndGrab ();
		}

		ReleaseControls ();
	}

	/// <summary>
	/// Marks this character as knocked down on the ground.
	/// </summary>
	public void PutDown()
	{
		ejected = false;
		punched = true;
		struck = false;
		bounce = false;
		hited = true;
		grounded = true;
	}

	/// <summary>
	/// While throw_started is set, the reset is deferred one frame. EndThrowWithWaiting clears the
	/// flag and calls back in, and that second call does the reset.
	/// </summary>
	protected void EndThrow()
	{
		if (throw_started)
		{
			StartCoroutine (EndThrowWithWaiting ());
			return;
		}

		if (dash != 0)
		{
			EndDash ();
		}

		combo = punch = 0;
		focus_charged = false;
		throw_charged = false;

		pick = false;
		throw_started = false;
		throwing = 0;
		grab = false;
		grab_char_script = null;
		
		// A landing character keeps its controls locked.
		if (!land)
		{
			ReleaseControls ();
		}
	}

	protected IEnumerator EndThrowWithWaiting()
	{
		yield return new WaitForEndOfFrame ();

		throw_started = false;
		EndThrow ();
	}

	/// <summary>
	/// Runs on the victim. wall is true when its catcher stands on the ground.
	/// </summary>
	protected void Ejection(Vector2 force)
	{
		bool wall = catcher_script != null && catcher_script.grounded;

		ResetCombo ();
		LockControls ();

		punched = true;
		bounce = true;
		hited = true;
		hard_punched = true;
		land = false;

		// Upward forces or an airborne catcher eject the victim and flip it to 180 × dir_x. A
		// downward ground slam instead mirrors y, so (10, -5) becomes (10, 5).
		if (force.y > 0 || !wall)
		{
			ejected = true;
		}

		joint.enabled = false;
		grounded = false;
		catched = false;
		catcher_script = null;
		attackers.Clear ();

		if (force.y > 0 || !wall)
		{
			Vector3 angles = transform.rotation.eulerAngles;
			angles.z = 180 * dir_x;
			transform.rotation = Quaternion.Euler(angles);
		} else if (wall)
		{
			force.y *= -1;
		}

		if (weapon != null)
		{
			DropWeapon (true);
		}

		body_rigidbody2D.velocity = new Vector2(force.x, force.y);
		// Multiplies the current width, so each ejection narrows or widens the ground box again by
		// the coefficient.
		ground_box_collider.size = new Vector2 (ground_box_collider.size.x * Global.box_collider_air_coeff, ground_box_collider.size.y);
		body_rigidbody2D.gravityScale = initial_gravity;
		ejection_launched = true;
	}

	/// <summary>
	/// Starts EjectionFreeze on this character, so the coroutine belongs to the victim rather than
	/// to the grabber.
	/// </summary>
	public void DoEjectionFreeze(Vector2 force, float time, float damage)
	{
		StartCoroutine (EjectionFreeze (force, time, damage));
	}
}
