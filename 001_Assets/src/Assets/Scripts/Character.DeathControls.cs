/*
 * Manages how a character stops burning or being poisoned, how it dies and how it explodes into
 * body parts. It also resets combo, grab and control state, deflects falling weapons, emits blood
 * and flips facing. DamageFire builds up fire state and feeds Damage. DoDeath zeroes life, then
 * either plays a burning death pose or ejects the body, and can call Die, which ends poison and
 * restores the material. ResetCombo is the central reset: it clears attack flags, calls ResetGrab,
 * EndPunchCooldown and CheckWeapon, and releases catch state unless the character is still held.
 * LockControls and ReleaseControls toggle controls_activated, and hard_lock blocks release until
 * ReleaseControlsHard clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class Character : MonoBehaviour, HasAudioManager {
	#region Poison
	/// <summary>
	/// Clears poison and restores the tint unless the character is crushed, or is dead while still
	/// burning. A dead enemy in a death or fatality animation with no catcher is dimmed to mid-gray
	/// instead of white.
	/// </summary>
	protected void EndPoison() {
		sprite_renderer = GetComponent<SpriteRenderer>();
		current_poison = Vector3.zero;
		// With current_life 0 and current_fire.x 3 the tint block is skipped, which keeps the dark
		// burn colour set in DoDeath.
		if (!crushed && (current_life > 0 || current_fire.x == 0)) {
			if (sprite_renderer.color != Color.white) {
				if (IsEnemyTag() && current_life == 0 && catcher_script == null && (anim_info.IsName("Dead") || anim_info.IsName("DeadStab") || anim_info.IsName("DeadSlice") || anim_info.IsName("TakeFatalityHead") || anim_info.IsName("TakeFatalityThroat") || anim_info.IsName("TakeFatalityThrow"))) {
					sprite_renderer.color = new Color(0.5f, 0.5f, 0.5f, 1);
				} else {
					sprite_renderer.color = Color.white;
				}
			}
		}
		if (player_script != null && player_script.player_gui != null) {
			player_script.player_gui.SetPoison(false);
		}
		if (poison_emitter != null) {
			poison_emitter.Stop();
		}
	}
	#endregion

	#region Fire
	/// <summary>
	/// Fire accumulates: x is summed, y keeps the largest value seen, and z is set to 1. For
	/// example, state (2,5,0) hit with (3,4) becomes (5,5,1) and then calls Damage((5,-2)).
	/// </summary>
	public void DamageFire(Vector2 fire_stats) {
		// The loop sound starts only when no fire was active, so repeated hits do not stack loops.
		if (current_fire.x == 0) {
			audio_manager.FadeInLoop(Soundbank.on_fire_sound, 0.3f, Soundbank.Category.CHARACTER, char_name);
		}
		current_fire.x += fire_stats.x;
		if (fire_stats.y > current_fire.y) {
			current_fire.y = fire_stats.y;
		}
		current_fire.z = 1;
		Damage(new Vector2(current_fire.y, -2));
	}

	protected void EndFire() {
		// Zeroing x here is what lets the next DamageFire start the fire loop sound again.
		current_fire = Vector3.zero;
		if (particle_emitter_loop != null) {
			particle_emitter_loop.Stop();			
		}
		if (audio_manager != null) {
			audio_manager.FadeOutLoop(Soundbank.on_fire_sound, 0.5f);	
		}
	}
	#endregion

	#region Death
	/// <summary>
	/// already_dead marks a repeat call: camera effects, ejection and Die are skipped, but life,
	/// material and animation are still reset.
	/// </summary>
	public void DoDeath(bool already_dead) {
		// While the body vibrates, death waits unless special is -3 or lower or the character is
		// electrocuted.
		if (body_vibration_time > 0 && special > -3 && !electrocuted) {
			return;
		}

		// Those two cases cancel the vibration and freeze now, and electrocution is turned into
		// special -3.
		if (special <= -3 || electrocuted) {
			body_vibration_time = 0;
			EndFreeze();
			if (electrocuted) {
				special = -3;
				electrocuted = false;
			}
		}
		current_life = 0;
		invulnerability = false;
		if (!RiotManager.gray_material) {
			ResetMaterial();
		}

		if (!already_dead && IsPlayer()) {
			Shake(CameraShake.ShakeType.PLAYER_DEATH);
			if (GameManager.current_scene != "Level 0-1") {
				GameManager.ActivatePlayerDeath();
				GameManager.camera_zoom.ActivatePlayerDeath(this);
			}
		}

		// Only a first, non-boss death that was not a punch and has special of -1 or more reaches
		// the pose or ejection logic. A grounded, burning, full-size enemy with no pending
		// ejection is locked in DeadStab with a dark tint.
		if (!already_dead && char_name != Name.BOSS && !punched && special >= -1) {
			if (IsEnemyTag() && type != Global.Tags.ally && 
				!little_char && grounded && 
				current_fire.x > 0 &&
				!ejected && 
				store_ejection_force == Vector2.zero) {

				LockControls();
				anim.Play("DeadStab", 0, 0);

				sprite_renderer.color = new Color(0.2f, 0.2f, 0.2f, 1);

			} else if (store_ejection_force == Vector2.zero) {
				Vector2 ej = Global.enemy_death_ejection_force;
				if (char_name == Name.BOSS) {
					ej = Global.boss_death_ejection_force;
				}
				// The push points opposite the facing: with dir_x 1, ej.x becomes negative.
				ej.x *= -dir_x;
				Eject(ej);
			}
		} else if (char_name == Name.BOSS) {
			// DontRequireReceiver avoids an error when no component handles LaunchCinematic.
			SendMessage("LaunchCinematic", SendMessageOptions.DontRequireReceiver);
		}

		// Die runs here only when grounded, not caught and not frozen.
		if (!already_dead && grounded && !catched && freeze_cooldown == 0) {
			Die();
		}

		Animate();
	}

	public void Kill(float damage) {
		Kill(new Vector2(damage, 0));
	}

	/// <summary>
	/// Non-player, non-boss targets always take their full life as damage. Players and bosses take
	/// full life only when damage.x is at least current_life. For example, with life 10 and damage
	/// 4 they take 4, and with damage 12 they take full life.
	/// </summary>
	public void Kill(Vector2 damage) {
		if (enemy_script != null) {
			enemy_script.Alert(true);
		}

		if ((type != Global.Tags.player && !IsBoss()) || current_life <= damage.x) {
			Damage(new Vector2(life, damage.y));
		} else {
			Damage(damage);
		}
	}
    #endregion

	#region Leeches
	/// <summary>
	/// The first pass damages every attached leech. The second pass removes null or dead ones.
	/// </summary>
	protected void DamageLeech(float damage) {
		foreach (Leech leech in leech_list) {
			if (leech == null) {
				continue;
			}
			leech.Damage(damage);
		}

		for (int i = 0; i < leech_list.Count; i++) {
			Leech leech = leech_list[i];
			if (leech == null || leech.dead) {
				leech_list.Remove(leech);
				// Stepping back keeps the element that shifted into slot i after Remove from being
				// skipped.
				i--;
			}
		}
	}
	#endregion

	#region Life
	/// <summary>
	/// Rounds up before adding, so 2.1 adds 3. Only the upper bound of life is enforced.
	/// </summary>
	public virtual void AddLife(float quantity) {
		current_life += Mathf.CeilToInt(quantity);
		if (current_life > life) {
			current_life = life;
		}
	}

	public float GetLife() {
		return current_life;
	}

	public bool CanSlideBack() {
		return char_name == Name.BOSS || enemy_script != null && enemy_script.ai_type == AI.Type.CRS;
	}
    #endregion

	/// <summary>
	/// A dead character discards the incoming system. Otherwise any existing loop emitter is
	/// stopped and destroyed, and the new one is parented at the character's origin, blackened in
	/// gray mode, then stored and played.
	/// </summary>
	public void AffectParticleSystem(GameObject ps) {
		if (current_life == 0) {
			Destroy(ps);
			return;
		}
		if (particle_emitter_loop != null) {
			particle_emitter_loop.Stop();
			Destroy(particle_emitter_loop.gameObject);
		}
		ps.transform.SetParent(transform);
		ps.transform.localPosition = Vector3.zero;
		if (RiotManager.gray_material != null) {
			ps.GetComponent<ParticleSystem>().startColor = new Color(0, 0, 0, 1);
		}
		particle_emitter_loop = ps.GetComponent<ParticleSystem>();
		particle_emitter_loop.Play();
	}

	#region Body

	#region Explosions
	public virtual void ExplodeHead(Character attacker) {
		// Head fatalities apply only to grounded enemies that are not the player, an ally or the
		// boss, and that allow fatalities.
		if (!grounded || IsPlayer() || type == Global.Tags.ally || char_name == Name.BOSS || !can_take_fatility) {
			return;
		}

		if (catcher_script != null) {
			catcher_script.ResetGrab();
		}
		ResetCombo();
		// DropWeapon resets the combo again by default.
		DropWeapon();

		last_attacker = attacker;

		LockControls();
		special = -11;
		current_life = 0;
		// Starts the animation 18% in. special -11 and the locked damage layer keep this state
		// from being overridden.
		anim.Play("TakeFatalityHead", -1, 0.18f);
		damage_layer_locked = true;
	}

	public void Explode(int dir) {
		ExplodeWithWeapon(dir, false);
	}

	/// <summary>
	/// Clears life and weapon, launches a blood explosion, optionally spawns body parts, then
	/// destroys the character through a coroutine.
	/// </summary>
	public void ExplodeWithWeapon(int dir, bool create_weapons = true, bool hard = false) {
		ResetCombo();
		current_life = 0;
		dead = true;

		if (weapon != null) {
			weapon.ForceDestroy();
			weapon = null;
		}

		Vector3 pos = ground_box != null ? ground_box.transform.position : transform.position;
		if (blood_emitter == null) {
			blood_emitter = GameObject.Find("BloodEmitter").GetComponent<BloodEmitter>();
		}
		blood_emitter.LaunchExplosion(
			pos,
			grounded ? new Vector3(pos.x, pos.y + 1.8f, 0) : action_point_blood.transform.position,
			dir,
			sprite_renderer.sortingOrder
		);

		if (create_weapons) {
			if (!IsCRS()) {
				CreateHeadWeapon(hard);
			}

			// The flesh cap is checked again before each of the five parts. Left-side parts are
			// mirrored with scale -1 and dir_x -1.
			if (GameManager.flesh_generated <= Global.max_flesh_on_screen) {
				GameObject hand_right = Instantiate(Resources.Load("Bodies/HandPrefab", typeof(GameObject)) as GameObject, new Vector3(pos.x + 0.5f, pos.y, 0), Quaternion.Euler(new Vector3(0, 0, 90))) as GameObject;
				Weapon weapon_script = hand_right.GetComponentInChildren<Weapon>();
				weapon_script.SpawnEjectHard(new Vector3(pos.x + 0.5f, pos.y + 1.2f, 0), true);
				// In hard mode the horizontal drop speed is multiplied by the character's facing,
				// not the part's, so every part flies the same way. The factor is 4 for hands, 2
				// for legs and 3 for the body.
				if (hard) {
					weapon_script.ForceEjection(new Vector2(weapon_script.drop_speed.x * dir_x * 4, weapon_script.drop_speed.y));
				}
			}

			if (GameManager.flesh_generated <= Global.max_flesh_on_screen) {
				GameObject hand_left = Instantiate(Resources.Load("Bodies/HandPrefab", typeof(GameObject)) as GameObject, new Vector3(pos.x - 0.5f, pos.y, 0), Quaternion.Euler(new Vector3(0, 0, 90))) as GameObject;
				hand_left.transform.localScale = new Vector3(-1, 1, 1);
				Weapon weapon_script = hand_left.GetComponentInChildren<Weapon>();
				weapon_script.dir_x = -1;
				weapon_script.SpawnEjectHard(new Vector3(pos.x - 0.5f, pos.y + 1.2f, 0), true);
				if (hard) {
					weapon_script.ForceEjection(new Vector2(weapon_script.drop_speed.x * dir_x * 4, weapon_script.drop_speed.y));
				}
			}

			if (GameManager.flesh_generated <= Global.max_flesh_on_screen) {
				GameObject leg_right = Instantiate(Resources.Load("Bodies/LegPrefab", typeof(GameObject)) as GameObject, new Vector3(pos.x + 0.5f, pos.y, 0), Quaternion.Euler(new Vector3(0, 0, 90))) as GameObject;
				Weapon weapon_script = leg_right.GetComponentInChildren<Weapon>();
				weapon_script.SpawnEjectHard(new Vector3(pos.x + 0.5f, pos.y + 0.5f, 0), true);
				if (hard) {
					weapon_script.ForceEjection(new Vector2(weapon_script.drop_speed.x * dir_x * 2, weapon_script.drop_speed.y));
				}
			}

			if (GameManager.flesh_generated <= Global.max_flesh_on_screen) {
				GameObject leg_left = Instantiate(Resources.Load("Bodies/LegPrefab", typeof(GameObject)) as GameObject, new Vector3(pos.x - 0.5f, pos.y, 0), Quaternion.Euler(new Vector3(0, 0, 90))) as GameObject;
				leg_left.transform.localScale = new Vector3(-1, 1, 1);
				Weapon weapon_script = leg_left.GetComponentInChildren<Weapon>();
				weapon_script.dir_x = -1;
				weapon_script.SpawnEjectHard(new Vector3(pos.x - 0.5f, pos.y + 0.5f, 0), true);
				if (hard) {
					weapon_script.ForceEjection(new Vector2(weapon_script.drop_speed.x * dir_x * 2, weapon_script.drop_speed.y));
				}
			}

			if (GameManager.flesh_generated <= Global.max_flesh_on_screen) {
				GameObject body = Instantiate(Resources.Load("Bodies/BodyPrefab", typeof(GameObject)) as GameObject, pos, Quaternion.Euler(new Vector3(0, 0, 90))) as GameObject;
				Weapon weapon_script = body.GetComponentInChildren<Weapon>();
				weapon_script.SpawnEjectHard(new Vector3(pos.x, pos.y + 1, 0), true);
				if (hard) {
					weapon_script.ForceEjection(new Vector2(weapon_script.drop_speed.x * dir_x * 3, weapon_script.drop_speed.y));
				}
			}
		}

		if (shadow_maker != null) {
			shadow_maker.Deactivate();
		}

		PlaySound(Soundbank.body_explosion_sound, Soundbank.Category.CHARACTER, Name.NONE);
		// Stopping coroutines first keeps pending work such as EmitBlood from running while the
		// object is being destroyed.
		StopAllCoroutines();
		StartCoroutine(DestroyParent());
	}
    #endregion

	/// <summary>
	/// Clears poison, restores the material and clears the seeker. The tint goes back to white only
	/// if the character is neither crushed nor burning.
	/// </summary>
	protected virtual void Die() {
		EndPoison();
		ResetMaterial();
		seeker.Clear();
		if (!crushed && current_fire.x == 0) {
			sprite_renderer.color = Color.white;
		}
	}

	#region Helmet
	/// <summary>
	/// The helmet gun is an inactive template, so it is switched on briefly so that the Instantiate
	/// copy is active, then switched off again. The copy is detached and dropped from the helmet
	/// facing the same way, and cannot be picked up. Clearing the flag and hiding the visuals makes
	/// this run once.
	/// </summary>
	protected void CheckHelmet() {
		if (helmet_point != null && helmet_point_active) {
			// Passing true lets the search find the inactive weapon.
			GameObject gun = helmet_point.transform.GetComponentInChildren<Weapon>(true).transform.parent.gameObject;
			gun.SetActive(true);
			GameObject gun_object = Instantiate(gun);
			gun.SetActive(false);
			gun_object.transform.SetParent(null);
			Weapon gun_weapon = gun_object.GetComponentInChildren<Weapon>();
			gun_weapon.ground_box.transform.position = ground_box.transform.position;
			gun_weapon.dir_x = dir_x;
			gun_weapon.Release(true);
			gun_weapon.transform.position = helmet_point.transform.position;
			gun_weapon.can_be_taken = false;
			helmet_point_active = false;
			helmet_point.GetComponent<SpriteRenderer>().enabled = false;
			if (helmet_point_reflection != null) {
				helmet_point_reflection.enabled = false;
			}
			if (helmet_point_emitter != null) {
				helmet_point_emitter.Stop();
			}
		}
	}
	#endregion

	#region Armor
	/// <summary>
	/// Runs only on the armored layer (-1) with armor left. It switches the animator blend from
	/// armor to default and drops the armor object.
	/// </summary>
	private void EjectArmor() {
		if (damage_layer == -1 && armor > 0) {
			damage_layer = 0;
			anim.SetFloat("StateArmor", 0);
			anim.SetFloat("StateDefault", 1);
			DropArmor();
		}
	}

	private void DropArmor() {
		if (armor_object == null) {
			return;
        }

		// Spawned at the ground x on locked_y, then moved.
		GameObject object_armor = Instantiate(armor_object, new Vector2(ground_box.transform.position.x, locked_y), Quaternion.Euler(Vector3.zero)) as GameObject;
		Weapon armor_script = object_armor.GetComponentInChildren<Weapon>();
		armor_script.dir_x = dir_x;
		armor_script.Release(true);
		armor_script.transform.localScale = new Vector3(dir_x, 1, 1);
		armor_script.can_be_taken = false;
		if (char_name == Name.BOSS) {
            armor_script.transform.position = new Vector2(ground_box.transform.position.x, locked_y + 2);
		} else {
			Vector2 pos = action_point_blood.transform.position;
			// A blood point below locked_y is mirrored above it: with y 3 and locked_y 5 the armor
			// lands at 7.
			if (pos.y < locked_y) {
				pos.y += (locked_y - pos.y) * 2;
			}
			armor_script.transform.position = pos;
		}
	}
	#endregion

	#region Material
	/// <summary>
	/// Storing default_mat is what lets ResetMaterial return to this material later.
	/// </summary>
	public void SetMaterial(Material mat) {
		sprite_renderer.material = mat;
		default_mat = mat;
	}

	public void ResetMaterial() {
		// In gray mode the current material is kept.
		if (!RiotManager.gray_material) {
			sprite_renderer.material = default_mat;
		}
	}
	#endregion

	/// <summary>
	/// The boss also counts dash, charge and special as attacking. Other characters never count as
	/// attacking while hit.
	/// </summary>
	public bool IsAttacking() {
		if (char_name == Name.BOSS) {
			return punch_lock_cooldown > 0 || focus || punch != 0 || slashing || air_combo > 0 || dash != 0 || charge != 0 || special != 0;
		} else {
			return !hited && (punch_lock_cooldown > 0 || focus || punch != 0 || slashing || air_combo > 0);
		}
	}

	/// <summary>
	/// Does nothing when no cooldown is active. The stab end sound plays only if fading or stopping
	/// the stab loop reports success.
	/// </summary>
	protected virtual void EndPunchCooldown() {
		if (punch_lock_cooldown == 0) {
			return;
		}
		punch_lock_cooldown = 0;
		if (weapon != null && weapon.CanBeHold()) {
			if (weapon.audio_manager.FadeOutLoop(Soundbank.stab_sound, 0.3f)) {
				weapon.PlaySound(Soundbank.stab_end_sound, Soundbank.Category.CHARACTER, Name.SERGEI);
			} else if (weapon.audio_manager.StopSound(Soundbank.stab_sound)) {
				weapon.PlaySound(Soundbank.stab_end_sound, Soundbank.Category.CHARACTER, Name.SERGEI);
			}
		}
	}

	/// <summary>
	/// Blocking and helmet armor make this a no-op; ResetComboForce clears them first.
	/// </summary>
	public virtual void ResetCombo() {
		// Block CRS player
		if (blocking || has_helmet_armor) {
			return;
		}

		// A used small weapon caught mid ground punch finishes the ground punch before the state
		// is wiped.
		if (punch == -1 && combo == -1 && weapon != null && weapon.IsSmall() && weapon.used) {
			PunchGround(true, true, true);
		}
		charge = 0;
		slashing = false;
		combo = 0;
		combo_cooldown = 0;
		combo_done = false;
		air_combo = 0;
		punch = 0;
		// CRS enemies keep their punch cooldown.
		if (enemy_script == null || enemy_script.ai_type != AI.Type.CRS) {
			EndPunchCooldown();
		}
		punch_given = 0;
		focus_charged = false;
		focus = false;

		jump = false;
		land = false;

		ResetGrab(true);
		throw_started = false;
		throwing = 0;
		throw_charged = false;
		if (hard_punched) {
			catched = false;
			catched_back = false;
		}

		// Catch state is released when the character is free or grounded, or dead. It is kept
		// while stunned or feared, or while the first attacker is still the catcher.
		if ((!catched || punched || ejected) && 
			!catched_back &&
			(!catched || grounded) || 
			current_life <= 0) {

			if (!stunned && !feared) {

				if (attackers.Count <= 0 || catcher_script == null || attackers[0] != catcher_script) {
					if (catcher_script != null && catcher_script.grab) {
						catcher_script.EndGrab();
					}
					catcher_script = null;
					catched = false;
					catched_back = false;
				}
			}
		}
		ejected = false;

		if (holding) {
			holding = false;
			ReleaseControls();
		}

		pick = false;

		enemy_ground_pos = Vector2.zero;
		if (ground_punch_char != null) {
			ground_punch_char.attackers.Clear();
			ground_punch_char.struck = false;
		}
		ground_punch_char = null;

		collision_dir = 0;

		stunned = false;
		feared = false;

		slash_speed = 0;
		slash_speed_y = 0;

		hited_balls = false;

		tackling = false;

		// Cancelling vibration also restores the material that the vibration changed.
		if (body_vibration_time > 0) {
			body_vibration_time = 0;
			ResetMaterial();
		}

		end_punch_ground = false;
		if (coroutine_ejection_ground_rotation != null) {
			StopCoroutine(coroutine_ejection_ground_rotation);
			coroutine_ejection_ground_rotation = null;
		}

		CheckWeapon();
		if (action_point != null && action_point.GetComponentInChildren<ParticleSystem>() != null) {
			action_point.GetComponentInChildren<ParticleSystem>().Stop();
		}
	}

	// Does not work on CRS player
	protected void ResetComboForce() {
		blocking = false;
		has_helmet_armor = false;
		ResetCombo();
	}

	/// <summary>
	/// A held character is thrown if a throw is in progress, otherwise it is released. Throw type 4
	/// uses this character's facing; the others push opposite to the victim's facing. Punch and
	/// focus are always cleared.
	/// </summary>
	public void ResetGrab(bool check_grab_char = true) {
		grab = false;
		pick = false;
		if (check_grab_char && grab_char_script != null) {
			if (grab_char_script != null) {
				if (throwing != 0) {
					grab_char_script.Ejection(new Vector2(throwing == 4 ? dir_x : -grab_char_script.dir_x, 1));
				} else {
					grab_char_script.EndCatched();
				}
				grab_char_script.land = false;
				// When grounded, the released character's punch and focus are also cancelled.
				if (grounded) {
					grab_char_script.punch = 0;
					grab_char_script.EndFocus();
				}
			}
			ReleaseControls();
		}
		grab_char_script = null;
		grab_cooldown = 0;

		punch = 0;
		focus = false;
	}

	/// <summary>
	/// The owner releases the weapon, while a non-owner only clears itself as the weapon's taker.
	/// The prepared weapon is always released.
	/// </summary>
	public void DropWeapon(bool reset_combo = true) {
		if (weapon != null) {
			if (weapon.GetOwner() == this) {
				weapon.Release();
				weapon = null;
			} else {
				weapon.SetTaker(null);
				weapon = null;
			}
		}

		if (prepared_weapon != null) {
			prepared_weapon.Release();
			prepared_weapon = null;
		}
		if (reset_combo) {
			ResetCombo();
		}
	}

	public void LockControls() {
		LockControls(true);
	}

	/// <summary>
	/// Has no effect once an ejection has launched. Velocities are zeroed only when stop is set and
	/// the character is not frozen.
	/// </summary>
	protected virtual void LockControls(bool stop) {
        if (ejection_launched) {
			return;
		}

		move = Vector2.zero;
		slide_speed = 0;

        if (stop && freeze_cooldown == 0) {
			if (body_rigidbody2D != null) {
				// Body velocity is kept when airborne and rising at 1 or more, so upward motion
				// continues.
				if (grounded || body_rigidbody2D.velocity.y < 1) {
					body_rigidbody2D.velocity = Vector2.zero;
				}
			}
			if (ground_box != null) {
				ground_box_rigidbody2D.velocity = Vector2.zero;
			}
			current_dash = Vector2.zero;
			dash = 0;
			slash_speed = 0;
			slash_speed_y = 0;
			run = false;
		}
		controls_activated = false;
	}

	protected void LockControlsHard(bool stop) {
		hard_lock = true;
		LockControls(stop);
	}

	public void ReleaseControls() {
		// Release is refused under a hard lock, or when controls are already active and the
		// character was punched.
		if (controls_activated && punched || hard_lock) {
			return;
		}
		controls_activated = true;
	}

	/// <summary>
	/// Ignored while throwing. Otherwise it clears hard_lock before the normal release, which would
	/// refuse while the lock is set.
	/// </summary>
	protected void ReleaseControlsHard() {
		if (throwing != 0) {
			return;
        }
		CheckWeapon();
		hard_lock = false;
		ReleaseControls();
	}
	#endregion

	#region Raycast
	/// <summary>
	/// Fans nb_raycast/2 lines each way around the end point, spaced by decal_y. With 3 rays and
	/// decal_y 0.5, the end y offsets are -0.5, 0 and 0.5; an even count such as 4 casts 5 lines.
	/// Only the first hit per collider is kept, in cast order.
	/// </summary>
	protected List<RaycastHit2D> ThrowRaycast(Vector2 start_position, Vector2 end_position, int layers, int nb_raycast = 1, float decal_y = 0) {
		int raycasts = (int)Mathf.Floor(nb_raycast / 2);

		List<RaycastHit2D> hits = new List<RaycastHit2D>();
		List<Collider2D> retrieved_colliders = new List<Collider2D>();
		for (int i = -raycasts; i <= raycasts; i++) {
			RaycastHit2D[] raycasts_result = Physics2D.LinecastAll(
				start_position,
				new Vector2(end_position.x, end_position.y + i * decal_y),
				layers
			);
			if (raycasts_result != null && raycasts_result.Length > 0) {
				foreach (RaycastHit2D raycast in raycasts_result) {
					if (!retrieved_colliders.Contains(raycast.collider)) {
						retrieved_colliders.Add(raycast.collider);
						hits.Add(raycast);
					}
				}
			}
		}

		return hits;
	}
	#endregion

	#region Weapon
	protected void CheckWeaponTouched(Weapon weapon_touched) {
		// Only falling, airborne, unowned weapons that are not held or already touched, and that
		// lie between -1 and 1.2 vertically from the action point, react.
		if (weapon_touched != null && weapon_touched != weapon && !weapon_touched.grounded && !touched_weapons.Contains(weapon_touched) && weapon_touched.GetOwner() == null) {
			if (weapon_touched.GetVelocity().y < 0) {
				float dist = weapon_touched.transform.position.y - action_point.transform.position.y;
				if (dist > -1 && dist < 1.2f) {
					if (weapon != null) {
						// A big weapon reverses the touched one, charging it when berserk or
						// focused. A gun hitting a breakable weapon with no last owner or an enemy
						// last owner, or a BIG_CUT weapon, drops and damages it.
						if (weapon.type == Weapon.Type.BIG) {
							if (berserk || focus) {
								weapon_touched.Charge();
							}
							weapon_touched.Reverse(this);
						} else if (weapon.IsGun() && weapon_touched.IsBreakable() && (weapon_touched.GetLastOwner() == null || IsEnemy(weapon_touched.GetLastOwner().ground_box, false)) || weapon.type == Weapon.Type.BIG_CUT) {
							weapon_touched.dir_x = dir_x;
							weapon_touched.Release(true);
							weapon_touched.TakeDamage();
						}
					} else if (punch == 2 || focus && !slashing) {
						if (berserk || focus) {
							weapon_touched.Charge();
						}
						weapon_touched.Reverse(this);
					} else if (air_combo == 1 || combo >= nb_combos || slashing) {
						if (!slashing) {
							weapon_touched.Flip();
						}
						weapon_touched.Release(true);
						if (!weapon_touched.IsSmall()) {
							weapon_touched.TakeDamage();
						}
					}
				}
			}
		}
	}
	#endregion

	#region Blood
	public void LaunchEmitBlood(BloodEmitter.EmissionType emission_type) {
		StartCoroutine(EmitBlood(emission_type));
	}

	protected IEnumerator EmitBlood(BloodEmitter.EmissionType emission_type) {
		// Skipped when blood is off, or when armor, blocking or a helmet protects the character,
		// except for HEAD_GUN_EXPLOSION and WEAPON_BIG_HOLD.
		if (!emit_blood || 
			emission_type != BloodEmitter.EmissionType.HEAD_GUN_EXPLOSION && 
			emission_type != BloodEmitter.EmissionType.WEAPON_BIG_HOLD && (armor > 0 || blocking || has_helmet_armor)) {
			yield break;
		}

		if (blood_emitter == null) {
			blood_emitter = GameObject.Find("BloodEmitter").GetComponent<BloodEmitter>();
		}

		// Waits two frame ends, or three for head explosions and small weapons, before emitting.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if (emission_type == BloodEmitter.EmissionType.HEAD_EXPLOSION || emission_type == BloodEmitter.EmissionType.WEAPON_SMALL) {
			yield return new WaitForEndOfFrame();
		}

		if (emission_type == BloodEmitter.EmissionType.WEAPON_BIG_GROUND && anim_info.IsName("BlockGroundPunch")) {
			emission_type = BloodEmitter.EmissionType.PUNCH_GROUND;
		}

		if (action_point_blood != null && ground_box != null) {
			// A nonzero stab position overrides the blood point. The spray goes opposite the
			// facing, except for a berserk player using the GREYHOUND syringe.
			blood_emitter.EmitBlood(
				stab_blood_position != Vector3.zero ? stab_blood_position : action_point_blood.transform.position,
				ground_box.transform.position,
				berserk && player_script != null && player_script.syringue.type == Syringue.Type.GREYHOUND ? dir_x : -dir_x,
				emission_type,
				berserk,
				damage_layer,
				sprite_renderer.sortingOrder
			);
		}
	}

	public void EmitGobOfSpit() {
		// The emitter is looked up by object name once and cached.
		if (blood_emitter == null) {
			blood_emitter = GameObject.Find("BloodEmitter").GetComponent<BloodEmitter>();
		}
		blood_emitter.EmitGobOfSpit(action_point_blood.transform.position, dir_x);
	}

	public void EmitVomit() {
		if (blood_emitter == null) {
			blood_emitter = GameObject.Find("BloodEmitter").GetComponent<BloodEmitter>();
		}
		blood_emitter.EmitVomit(action_point_blood.transform.position);
	}

	public void EmitVomitBlood() {
		if (blood_emitter == null) {
			blood_emitter = GameObject.Find("BloodEmitter").GetComponent<BloodEmitter>();
		}
		blood_emitter.EmitVomitBlood(action_point_blood.transform.position);
	}
	#endregion

	/// <summary>
	/// Speeds the animator and applies a pink tint; EndBerserk undoes both, keeping the tint when
	/// crushed or burning.
	/// </summary>
	public virtual void ActivateBerserk() {
		berserk = true;
		anim.speed = berserk_speed_coeff;
		sprite_renderer.color = new Color(1, 0.8f, 0.8f, 1);
	}

	public virtual void EndBerserk() {
		light_berserk = false;
		berserk_time = 0;
		speed_bonus = 1;
		leech_life = 0;
		can_take_damage = true;
		punch_tp = false;
		anim.speed = 1;
		if (!crushed && current_fire.x == 0) {
			sprite_renderer.color = Color.white;
		}
		berserk = false;
	}

	public float GetBerserkTime() {
		return berserk_time;
	}

	#region Flip
	/// <summary>
	/// Flips only when facing equals dir, so if movement is allowed facing ends at -dir.
	/// </summary>
	protected void Look(int dir) {
		if (dir_x == dir) {
			Flip();
		}
	}

	/// <summary>
	/// do_flip is cleared even when CanMove blocks the flip; ForceFlip skips that check.
	/// </summary>
	public virtual void Flip() {
		do_flip = false;
		if (!CanMove()) {
			return;
		}
		DoFlip();
	}

	public void ForceFlip() {
		DoFlip();
	}

	/// <summary>
	/// Scale x follows dir_x, and helmet effects are mirrored. Each flip damages attached leeches:
	/// punch_damage for enemies, 0.2 otherwise.
	/// </summary>
	public virtual void DoFlip() {
		do_flip = false;
		dir_x = -dir_x;
		Vector3 theScale = transform.localScale;
		theScale.x = dir_x;
		transform.localScale = theScale;
		if (helmet_point_reflection != null) {
			helmet_point_reflection.transform.localPosition = new Vector3(-dir_x * 0.5f, 0.5f, 0);
		}
		if (helmet_point_emitter != null) {
			helmet_point_emitter.transform.rotation = Quaternion.Euler(dir_x == 1 ? 0 : 180, 90, 0);
		}
		DamageLeech(enemy_script != null ? punch_damage : 0.2f);
	}
	#endregion

	/// <summary>
	/// Replaces any previous footprint object with a fresh copy of the scene template, unrotated,
	/// and initialises it.
	/// </summary>
	protected void CheckFootprints() {
		if (footprints_object != null) {
			Destroy(footprints_object);
		}
		if (GameManager.Footprints() != null) {
			footprints_object = Instantiate(GameManager.Footprints());
			footprints_object.transform.SetParent(transform);
			footprints_object.transform.rotation = Quaternion.Euler(Vector3.zero);

			footprints = footprints_object.GetComponent<Footprint>();
			footprints.Init();
		}
	}

	/// <summary>
	/// Replaces any previous breath effect with a fresh copy attached at the blood point.
	/// </summary>
	protected void CheckBreath() {
		if (breath_object != null) {
			Destroy(breath_object);
		}
		if (GameManager.Breath() != null) {
			breath_object = Instantiate(GameManager.Breath());
			breath_object.transform.parent = action_point_blood.transform;
			breath_object.transform.localPosition = Vector3.zero;
		}
	}
}
