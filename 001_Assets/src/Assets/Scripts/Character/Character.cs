/*
 * Turns input into movement for a character and runs its dash, slide, slash, jump and fall
 * actions. Move scales the input axes by speed and then applies leech and weapon penalties, boost
 * multipliers and freeze rules before it writes the ground-box velocity. Ground moves set that
 * velocity directly, while air moves add to the current horizontal velocity up to a cap. Dash,
 * DoLaunchSlash and LaunchJump set shared flags (dash, combo, focus, run, jump, slash_speed,
 * speed_x_saved) that EndDash, Slash and Jump read later. Slash casts a ray ahead of the character
 * and damages each enemy once until EndSlash clears targets_hited.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;

public partial class Character : MonoBehaviour, HasAudioManager {
	/// <summary>
	/// The first two exits zero both move and the ground-box velocity, so a kinematic ground box,
	/// or a grounded character that can't move and isn't dashing, stops at once. percent scales
	/// only the final grounded velocity.
	/// </summary>
	public virtual void Move(float horizontal, float vertical, float percent = 1f) {
		if (ground_box != null && ground_box_rigidbody2D.isKinematic) {
			move = Vector2.zero;
			ground_box_rigidbody2D.velocity = move;
			return;
		}
		
		if (grounded && dash == 0 && !CanMove()) {
			ground_box_rigidbody2D.velocity = Vector2.zero;
			move = Vector2.zero;
			return;
		}
		
		move.x = horizontal * speed.x;
		move.y = vertical * speed.y;
		
		// The leech penalty is scaled by the boss coefficient only when the scene name matches
		// exactly. In every other scene the coefficient is 1.
		float boss_leech_coeff = (GameManager.current_scene == "Level 8-5" ? Global.leech_malus_boss_coeff : 1f);
		float leech_malus_on_movement = Global.leech_malus_movement * boss_leech_coeff;

		// A speed above min_move loses leech_list.Count × penalty plus weapon weight but never
		// drops below min_move. Example: speed.x 5, input 1, 2 leeches at 0.5 and weight 0.3 gives
		// 5 − 1.3 = 3.7; with min_move.x 4 it is clamped to 4. Values already between −min_move
		// and min_move are left as they are.
		if (move.x > Global.min_move.x) {
			move.x -= leech_list.Count * leech_malus_on_movement + (weapon != null ? weapon.weight_malus : 0f);
			if (move.x < Global.min_move.x) {
				move.x = Global.min_move.x;
			}
		} else if (move.x < -Global.min_move.x) {
			move.x += leech_list.Count * leech_malus_on_movement + (weapon != null ? weapon.weight_malus : 0f);
			if (move.x > -Global.min_move.x) {
				move.x = -Global.min_move.x;
			}
		}

		// The same penalty and clamp apply on the vertical axis against min_move.y.
		if (move.y > Global.min_move.y) {
			move.y -= leech_list.Count * leech_malus_on_movement + (weapon != null ? weapon.weight_malus : 0f);
			if (move.y < Global.min_move.y) {
				move.y = Global.min_move.y;
			}
		} else if (move.y < -Global.min_move.y) {
			move.y += leech_list.Count * leech_malus_on_movement + (weapon != null ? weapon.weight_malus : 0f);
			if (move.y > -Global.min_move.y) {
				move.y = -Global.min_move.y;
			}
		}

		// Berserk and the permanent boost don't stack: berserk wins and the low coefficient
		// applies only without it.
		if (berserk) {
			move.x *= berserk_speed_coeff;
			move.y *= berserk_speed_coeff;
		} else if (HasPermaBoost()) {
			move.x *= Global.low_berserk_speed_coeff;
			move.y *= Global.low_berserk_speed_coeff;
		}
		
		if (run) {
			move.x *= speed_run_factor.x;
			move.y *= speed_run_factor.y;
		}
		
		// A non-neutral enemy standing more than 10% past the right edge of the viewport while
		// facing left, or past the left edge while facing right, moves five times faster
		// horizontally. The named scene is excluded.
		if (IsEnemyTag() && type != Global.Tags.neutral) {
			if (move.x != 0f) {
				Vector3 pos = Camera.main.WorldToViewportPoint(ground_box.transform.position);
				
				if (GameManager.current_scene != "Level 7-3") {
					if (dir_x == -1 && pos.x > 1.1f || dir_x == 1 && pos.x < -0.1f) {
						move.x *= 5f;
					}
				}
			}
		}
		
		if (focus && punch == 1) {
			move.x *= 0.6f;
			move.y *= 0.6f;
		}
		
		if (IsEnemyTag()) {
			if (damage_layer == 1) {
				move.x *= Global.damaged1_speed_coeff;
				move.y *= Global.damaged1_speed_coeff;
			} else if (damage_layer == 2) {
				move.x *= Global.damaged2_speed_coeff;
				move.y *= Global.damaged2_speed_coeff;
			}
			
			// For enemies, a nonzero speed below speed × min_speed_coeff is snapped. If it is
			// below min_move it is raised to ±min_move; otherwise it is set to zero. Example:
			// threshold 1.2 and min_move.x 1 give move.x 0.5 → 1 and move.x 1.1 → 0.
			if (Mathf.Abs(move.x) > 0f && Mathf.Abs(move.x) < speed.x * Global.min_speed_coeff) {
				if (move.x > 0f && move.x < Global.min_move.x) {
					move.x = Global.min_move.x;
				} else if (move.x < 0f && move.x > -Global.min_move.x) {
					move.x = -Global.min_move.x;
				} else {
					move.x = 0f;
				}
			}
			if (Mathf.Abs(move.y) > 0f && Mathf.Abs(move.y) < speed.y * Global.min_speed_coeff) {
				if (move.y > 0f && move.y < Global.min_move.y) {
					move.y = Global.min_move.y;
				} else if (move.y < 0f && move.y > -Global.min_move.y) {
					move.y = -Global.min_move.y;
				} else {
					move.y = 0f;
				}
			}
		}

		// A punch-lock cooldown freezes movement. So does a fatality in progress while the
		// character is off screen and not invincible.
		if (punch_lock_cooldown > 0f || (!invincible && GameManager.IsPlayingFatality() && !is_visible)) {
			move = Vector2.zero;
		}
		
		if (IsPlayer() && !is_visible && Time.timeScale < 1f) {
			move = Vector2.zero;
		}
		
		// On the ground the velocity is set outright, and the sprite flips when the sign of move.x
		// disagrees with dir_x. Zero horizontal input keeps the current facing.
		if (grounded) {
			ground_box_rigidbody2D.velocity = new Vector2(move.x * percent, move.y * percent);

			if (move.x != 0f) {
				float current_dir_x = Mathf.Sign(move.x);
				
				if (current_dir_x != dir_x) {
					Flip();
				}
			}
			
		} else {
			// In the air the input adds acceleration to the existing horizontal velocity, scaled
			// by air_speed_factor, speed.x and GameManager.delta. Vertical ground-box velocity is
			// forced to 0, because Jump drives vertical motion through body_rigidbody2D.
			float velocity_x = ground_box_rigidbody2D.velocity.x + move.x * air_speed_factor * speed.x * GameManager.delta;
			// The air cap is the larger of |speed_x_saved| and speed.x. Example: speed.x 4 and
			// speed_x_saved −6 give a cap of 6, so a running jump keeps its speed.
			float max_velocity_x = (Mathf.Abs(speed_x_saved) > speed.x ? Mathf.Abs(speed_x_saved) : speed.x);
			
			if (berserk) {
				max_velocity_x *= berserk_speed_coeff;
			} else if (HasPermaBoost()) {
				max_velocity_x *= Global.low_berserk_speed_coeff;
			}
			
			if (velocity_x > max_velocity_x) {
				velocity_x = max_velocity_x;
			} else if (velocity_x < -max_velocity_x) {
				velocity_x = -max_velocity_x;
			}
			
			ground_box_rigidbody2D.velocity = new Vector2(velocity_x, 0f);
		}
    }

	/// <summary>
	/// Footstep sounds are skipped while a fatality plays.
	/// </summary>
	protected void DoFootstep() {
		if (GameManager.IsPlayingFatality()) {
			return;
		}

		PlaySound(Soundbank.walk_sound, audio_ground_category);
	}
	
	/// <summary>
	/// Stores the sound category that footstep, jump and kick sounds use from then on.
	/// </summary>
	public void ChangeFootstep(Soundbank.Category new_category) {
		audio_ground_category = new_category;
	}

	/// <summary>
	/// Sets a horizontal slide speed in the facing direction. The whiff sound plays only for a
	/// small non-dog character.
	/// </summary>
	protected void Slide() {
		slash_speed = dash_speed.x * dir_x;
		
		if (little_char && !IsDog()) {
			PlaySound(Soundbank.wiff_focus_sound, Soundbank.Category.CHARACTER);
		}
    }

    /// <summary>
    /// Aims the slide along the current velocity direction. With zero velocity the normalized
    /// vector is zero, so both slide speeds become 0.
    /// </summary>
    protected void SlideSpace() {
        Vector2 normalized = ground_box_rigidbody2D.velocity.normalized;
        slash_speed = normalized.x * dash_speed.x;
        slash_speed_y = normalized.y * dash_speed.y;
    }
	
	protected void Charge() {
		charge = 1;
    }
	
	protected void EndCharge() {
		charge = 0;
    }

	/// <summary>
	/// Clearing hited and struck before setting blocking leaves the character in a plain blocking
	/// state.
	/// </summary>
	protected void Block() {
		LockControls();
		
		hited = struck = false;
		
		blocking = true;
	}

	protected void EndBlock() {
		blocking = false;
	}
	
	/// <summary>
	/// Plain ground dash in the facing direction with no vertical component.
	/// </summary>
	protected void Dash() {
		Dash(new Vector2(dash_speed.x * dir_x, 0f));
    }
	
	/// <summary>
	/// Refused when dashing is disabled, when airborne, ejected, in or under a fatality, or while
	/// throwing. The other state is reset only after these checks pass.
	/// </summary>
	public virtual void Dash(Vector2 new_dash_speed) {
		if (!can_dash || !grounded || ejected || char_fatality != null || fatality_on || throwing != 0) {
			return;
		}
		
		struck = hited = false;
		
		enemy_ground_pos = Vector2.zero;
		destination_position = Vector2.zero;
		
		EndFreeze();

		EndSlash();
		
		// Turns the character to face the dash when the horizontal component points the other way.
		if (new_dash_speed.x != 0f && Mathf.Sign(new_dash_speed.x) != dir_x) {
			DoFlip();
		}

		DamageLeech(focus_damage);

		CancelRun();
		
		if (struck) {
			EndStruck();
		}
		
		if (punched) {
			EndPunched();
		}
		
		ResetCombo();

		LockControls();
		
		// dash is −1 for a dash with any vertical component and 1 for a purely horizontal one.
		// EndDash and LaunchSlash treat only 1 as a ground dash.
		dash = (new_dash_speed.y != 0f ? -1 : 1);
		
		current_dash = new_dash_speed;
		
		// The lock time is shortened or lengthened by the berserk coefficient only while berserk.
		dash_lock = dash_lock_time * (berserk ? Global.berserk_dash_lock_coeff : 1f);
		
		PlaySound(Soundbank.wiff_dash_sound, Soundbank.Category.CHARACTER);

		ManageScore(PlayerScore.ScoreType.DASH);
	}
	
	/// <summary>
	/// After a ground dash a residual slide of a quarter of dash_speed.x × speed.x remains in the
	/// direction of the current velocity. Mathf.Sign(0) is 1, so zero velocity slides to the right.
	/// Move(0,0) then stops the ground box.
	/// </summary>
	protected virtual void EndDash() {
		CheckWeapon();
		
		if (dash == 1) { // Ground dash
			slash_speed = Mathf.Sign(ground_box_rigidbody2D.velocity.x) * dash_speed.x * speed.x * 0.25f;
		}

		dash = 0;
		
		Move(0f, 0f);
        // Enemies and grabbing characters keep their controls locked here.
        if (!grab && !IsEnemyTag()) {
            ReleaseControls();
        }
	}
	
	protected void DoEndDash() {
		EndDash();
    }
	
	/// <summary>
	/// Unlike EndDash, this leaves no residual slide, clears focus and current_dash, and releases
	/// controls unconditionally.
	/// </summary>
	protected void ForceEndDash() {
		focus = false;
		dash = 0;
		current_dash = Vector2.zero;
		Move(0f, 0f);
        ReleaseControls();
    }
	
	/// <summary>
	/// Ends charging and releases controls so Move can apply the run factor. Enemies also re-target
	/// shortly afterwards.
	/// </summary>
	protected void StartRun() {
		EndCharge();
		
		run = true;
		ReleaseControls();

		if (enemy_script != null) {
			StartCoroutine(StartEnemyRun());
		}
	}
	
	/// <summary>
	/// Waits two end-of-frame yields before the AI re-detects its target and forces an action.
	/// </summary>
	protected IEnumerator StartEnemyRun() {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		enemy_script.DetectTarget();
		enemy_script.ai.ForceAction();
    }
	
	public virtual void CancelRun() {
		if (!run) {
			return;
		}

		run = false;
	}
	
	/// <summary>
	/// Coroutine form that cancels the run after delay seconds.
	/// </summary>
	protected IEnumerator CancelRun(float delay) {
		yield return new WaitForSeconds(delay);
		
		CancelRun();
	}
	
	/// <summary>
	/// Keeps waiting while running without the Run animation, or while ground-dashing (dash == 1)
	/// without the Slash or DashForward animation. Because &amp;&amp; binds tighter than ||, these
	/// are two separate conditions.
	/// </summary>
	public IEnumerator LaunchSlash(int slash_type) {
		while (run && !anim_info.IsName("Run") || (dash == 1 && (!anim_info.IsName("Slash") && !anim_info.IsName("DashForward")))) {
			yield return new WaitForEndOfFrame();
		}
		
		DoLaunchSlash(slash_type);
	}

	/// <summary>
	/// Unless forced, the slash is abandoned when the character has no horizontal velocity or the
	/// animator isn't in Run, DashForward or Slash. In that case the run is cancelled and any dash
	/// is ended.
	/// </summary>
	protected void DoLaunchSlash(int slash_type, bool force = false) {
		bool is_valid = anim_info.IsName("Run") || anim_info.IsName("DashForward") || anim_info.IsName("Slash");
		
		if (!force) {
			if (ground_box_rigidbody2D.velocity.x == 0f || !is_valid) {
				CancelRun();
				
				if (dash != 0) {
					EndDash();
				}
				
				return;
			}
		}
		
		if (slash_type == 1) {
			range = slash_range; // Punch range
		} else {
			range = slash_kick_range; // Kick range
		}
		
		LockControls(false);

		dash = 0;
		focus = true;
		
		// A punch-type slash with a weapon sets combo to −1 and adds the weapon range. IsSlashing
		// requires combo > 0, so it reports false for this case.
		if (slash_type == 1 && weapon != null) {
			combo = -1; // Weapon LIGHT combo
			range += weapon.range;
		} else {
			combo = slash_type; // Basic LIGHT combo
		}
		
		// The slide follows the sign of the current horizontal velocity, falling back to the
		// facing direction when it is 0. Vertical slide applies only when |velocity.y| exceeds
		// 0.1.
		float direction = (ground_box_rigidbody2D.velocity.x != 0f ? Mathf.Sign(ground_box_rigidbody2D.velocity.x) : dir_x);
		slash_speed = direction * dash_speed.x * speed.x;

		slash_speed_y = Mathf.Abs(ground_box_rigidbody2D.velocity.y) > 0.1f ? (Mathf.Sign(ground_box_rigidbody2D.velocity.y) * dash_speed.y * speed.y) : 0f;

		CancelRun();
		
		// A kick (type 2) plays the kick sound in the ground category; anything else plays the
		// punch whiff in the character's own category.
		PlaySound((slash_type == 2 ? Soundbank.slash_kick_sound : Soundbank.wiff_punch_sound), (slash_type == 2 ? audio_ground_category : audio_manager.category));
	}
	
	/// <summary>
	/// Applies the leech damage for a kick and switches from running to slashing. Weapon whooshes
	/// play except on combo 2.
	/// </summary>
	protected void StartSlash() {
		LockControls(false);
		
		DamageLeech(kick_damage);
		
		run = false;
		slashing = true;
		
		if (weapon != null && combo != 2) {
			weapon.PlaySound(Soundbank.wiff_sound, Soundbank.Category.CHARACTER, char_name, false);
		}
	}

	/// <summary>
	/// Damage starts from slash_punch_damage. The boss uses kick damage on punch 2, and a held
	/// weapon overrides it unless combo is 2 (kick). Berserk or the permanent boost then multiplies
	/// it. Example: weapon damage 10 with berserk coefficient 1.5 gives 15.
	/// </summary>
	protected void Slash() {
        Vector2 ground_pos = (Vector2)ground_box.transform.position;

        // SLASH PUNCH DAMAGE:
		Destructible target_destructible = null;
		bool weapon_destroyed = false;
		float damage = slash_punch_damage;
		Vector2 poison = Vector2.zero;
		
		if (char_name == Name.BOSS && punch == 2) {
			damage = slash_kick_damage;
		}
		
		Weapon.Type current_weapon_type = Weapon.Type.NONE;
		if (weapon != null && combo != 2) {
			damage = weapon.damage;
			current_weapon_type = weapon.type;
			poison = new Vector2(weapon.poison_duration, weapon.damage_poison);
		}
		if (berserk) {
			damage *= berserk_damage_coeff;
		} else if (HasPermaBoost()) {
			damage *= Global.low_berserk_damage_coeff;
		}
		
		// decal is 3 with a y offset for the boss and for the listed two-handed weapon types, and
		// 1 otherwise. Both are passed straight to ThrowRaycast.
		int decal = 1;
		float decal_y = 0f;
		
		if (char_name == Name.BOSS) {
			decal = 3;
			decal_y = Global.boss1_slash_decal_y;
		} else if (weapon != null) {
			if (weapon.type == Weapon.Type.BIG || weapon.type == Weapon.Type.BIG_CUT || weapon.type == Weapon.Type.GUN_BIG || weapon.type == Weapon.Type.GUN_BIG_HOLD) {
				decal = 3;
				decal_y = Global.two_handed_decal_y;
			}
		}
		
		// The ray starts 0.2 behind the ground box and reaches kick or slash range ahead. The
		// weapon range added to range is used only in the distance check below.
		Vector2 raycast_start = new Vector2(ground_pos.x - 0.2f * dir_x, ground_pos.y);
		Vector2 raycast_end = new Vector2(ground_pos.x + dir_x * (combo == 2 ? slash_kick_range : slash_range), ground_pos.y);
		int raycast_mask = 1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Destructible") | 1 << LayerMask.NameToLayer("Collectible");
		
		List<RaycastHit2D> raycast_hits = ThrowRaycast(raycast_start, raycast_end, raycast_mask, decal, decal_y);
		
		foreach (RaycastHit2D raycast_hit in raycast_hits) {
			Collider2D collider = raycast_hit.collider;
			// Skips empty hits and the character's own ground box.
			if (collider == null || collider.gameObject.GetInstanceID() == ground_box.GetInstanceID()) {
				continue;
			}

			// Remembers the first breakable destructible and stops scanning, so colliders after it
			// get no hits. It is damaged after the loop.
			if (collider.tag == "Destructible") {
				Destructible current_destructible = collider.GetComponent<Destructible>();
                if (current_destructible.IsBreakable() && (target_destructible == null || (target_destructible != null && Vector2.Distance(ground_box.transform.position, current_destructible.transform.position) < Vector2.Distance(ground_box.transform.position, target_destructible.transform.position)))) {
					target_destructible = current_destructible;
				}

				break;
			} else if (collider.gameObject.tag == "Weapon") {
				Weapon target_weapon = collider.transform.parent.GetComponentInChildren<Weapon>();
				
				CheckWeaponTouched(target_weapon);

				touched_weapons.Add(target_weapon);
				
				continue;
			
			} else if (!IsEnemy(collider.gameObject)) {
				continue;
			}
			
			GameObject enemy_body = collider.transform.parent.Find("Body").gameObject;

			Character character = enemy_body.GetComponent<Character>();
			// A boss never hits another boss.
			if (char_name == Name.BOSS && character != null && character.char_name == Name.BOSS) {
				continue;
			}
			
			float distance = Vector2.Distance(enemy_body.transform.position, transform.position);
			
			if (character != null && character.CanTakeDamage(this, false, can_hit_air, weapon, combo == 2)) {
				// The target's body must lie within range, plus 2 when the attacker can hit
				// airborne targets.
				if (distance <= range + (can_hit_air ? 2f : 0f)) {
					// An ejected target can be hit again only once it is falling (negative y
					// velocity).
					if (!character.ejected || character.body_rigidbody2D.velocity.y < 0f) { // Enemy not already hited in before the jump
						// targets_hited limits each character to one hit per slash until EndSlash
						// clears it.
						if (!targets_hited.Contains(character)) {
							// On the ground the ejection is the kick force for combo 2, otherwise
							// the weapon's eject_slash, otherwise the punch force. Airborne
							// targets end up with ejection_combo_air_force. Berserk scales x, and
							// x is then flipped to the facing direction.
							Vector2 ejection_force = (combo == 2 ? ejection_slash_kick_force : weapon != null ? weapon.eject_slash : ejection_slash_punch_force);
												
							if (!character.grounded) {
								ejection_force = (combo == 2 ? ejection_slash_kick_reception_force : weapon != null ? new Vector2(weapon.eject_slash.x * (ejection_slash_punch_reception_force.x / ejection_slash_punch_force.x), weapon.eject_slash.y * (ejection_slash_punch_reception_force.y / ejection_slash_punch_force.y)) : ejection_slash_punch_reception_force);
							}
							
							ejection_force = (character.grounded ? ejection_force : ejection_combo_air_force);
							
							if (berserk) {
								ejection_force.x *= berserk_ejection_coeff;
							} else if (HasPermaBoost()) {
								ejection_force.x *= Global.low_berserk_ejection_coeff;
							}
							
							ejection_force.x *= dir_x;
							
							if (!targets_hited.Contains(character)) {
								targets_hited.Add(character);
							}
							
							if (character.can_fall) {
								character.attackers.Add(this);
							}
							
							// Death is predicted before damage is applied so the right sound and
							// shake can be chosen.
							bool will_be_dead = (character.GetLife() - damage <= 0f);
							
							if (weapon != null && combo != 2) {
								if (weapon.CanBeHold()) {
									weapon.PlaySound(Soundbank.punch_sound, Soundbank.Category.CHARACTER, char_name, false);
								} else {
									ManageWeaponSound(character, will_be_dead, true);
								}
							} else {
								if (char_name == Name.BOSS) {
									if (IsNekro()) {
										character.PlaySound(Soundbank.punch_hard_sound, Soundbank.Category.NEKRO, character.char_name, true);
									} else {
										character.PlaySound(Soundbank.punch_hard_sound, Soundbank.Category.CHARACTER, character.char_name, true);
									}
								} else {
									ManagePunchSound(character, (combo == 2), will_be_dead);
								}
							}

							if (weapon != null && combo != 2) {
								character.LaunchEmitBlood((Weapon.IsBig(current_weapon_type) ? BloodEmitter.EmissionType.WEAPON_BIG : BloodEmitter.EmissionType.WEAPON_SMALL));
								if (character.IsBoss4()) {
									character.GetComponent<Boss4>().HurtAirFallFlash();
								}

								// A breakable weapon ends the whole slash after this target (see
								// weapon_destroyed below).
								if (weapon.IsBreakable()) {
									weapon_destroyed = true;
								}

								weapon.TakeDamage();


								if (berserk) {
									character.hard_punched = true;
									FallDetectionZone fall_detection_zone = character.ground_box.transform.GetComponentInChildren<FallDetectionZone>();
									if (fall_detection_zone != null) {
										fall_detection_zone.SetLauncher(this);
										fall_detection_zone.Ejection(ejection_force);
									}

									ShakeAndVibrate(CameraShake.ShakeType.WEAPON_BIG_BERSERK, Vibration.Type.WEAPON_BIG);
								} else {
									ShakeAndVibrate(CameraShake.ShakeType.WEAPON_BIG, Vibration.Type.WEAPON_BIG);
								}
							} else {
								if (berserk) {
									character.LaunchEmitBlood(BloodEmitter.EmissionType.COMBO);
									character.hard_punched = true;
									FallDetectionZone fall_detection_zone = character.ground_box.transform.GetComponentInChildren<FallDetectionZone>();
									if (fall_detection_zone != null) {
										fall_detection_zone.SetLauncher(this);
										fall_detection_zone.Ejection(ejection_force);
									}

									if (will_be_dead) {
										ShakeAndVibrate(CameraShake.ShakeType.KILL_BERSERK, Vibration.Type.KILL);
									} else {
										ShakeAndVibrate((combo == 2 ? CameraShake.ShakeType.LIGHT : CameraShake.ShakeType.MEDIUM), (combo == 2 ? Vibration.Type.LIGHT : Vibration.Type.MEDIUM));
									}
								} else {
									if (character.can_fall && Mathf.Sign(ejection_force.x) != dir_x) {
									} else {
										character.LaunchEmitBlood(BloodEmitter.EmissionType.COMBO);
									}

									if (will_be_dead) {
										ShakeAndVibrate(CameraShake.ShakeType.KILL, Vibration.Type.KILL);
									} else {
										ShakeAndVibrate((combo == 2 ? CameraShake.ShakeType.LIGHT : CameraShake.ShakeType.MEDIUM), (combo == 2 ? Vibration.Type.LIGHT : Vibration.Type.MEDIUM));
									}
								}
							}
							
							if (combo == 2) {
								ManageScore(PlayerScore.ScoreType.SLASH_KICK, character);
							} else {
								ManageScore(PlayerScore.ScoreType.SLASH_PUNCH, character);
							}
							
							// Targets that can fall, or are airborne, are handled here. A combo 1
							// hit with a small weapon and no poison kills outright with
							// Kill(damage, 3). Otherwise a backward kick ejects through the fall
							// zone or HurtBig ejects the target, followed by damage and any
							// poison.
							if (character.can_fall || !character.grounded) {
								if (combo == 1 && Weapon.IsSmall(current_weapon_type) && poison == Vector2.zero) {
									character.HurtReal(ejection_force);
									character.Kill(new Vector2(damage, 3f));
								} else {
									if (combo == 2 && Mathf.Sign(ejection_force.x) != dir_x) {
										character.EjectionGround(ejection_force);
										
										FallDetectionZone fall_detection_zone = character.ground_box.transform.GetComponentInChildren<FallDetectionZone>();
										if (fall_detection_zone != null) {
											fall_detection_zone.SetLauncher(this);
											fall_detection_zone.Ejection(ejection_force);
										}
									} else {
										character.HurtBig(ejection_force);
									}
									
									character.Damage(damage);
									if (poison != Vector2.zero) {
										character.DamagePoison(poison);
									}
								}
							} else if (character.enemy_script != null &&  character.enemy_script.ai_type == AI.Type.BOSS1) { // B1 can't be hurt in the air
								character.EndSpecial();
								character.pick = false;
								character.Damage(damage);
								character.ResetGrab(true);
							} else {
								if (character.char_name == Name.BOSS && combo == 2) {
									character.HurtLight(ejection_force);
								} else if (character.IsBoss3()) {
									character.HurtReal(ejection_force);
								} else if (!character.can_fall && character.grounded && !IsBoss7()) {
									if (!character.IsBoss1() && !character.IsBoss2() && !character.IsBoss4() && !character.IsBoss5() && !character.IsBoss7() && !character.IsNekro()) {
										character.anim.Play("Hit", -1, 0);
									}

									character.slash_speed = ejection_force.x;
								} else {
									character.HurtAir(ejection_force);
								}
								
								character.Damage(damage);
							}
							
							// Each landed hit applies the maximum big freeze cooldown to the
							// attacker.
							FreezeAttack(Global.big_freeze_cooldown_max);
							
							// A target that can't fall stops the slash at once with a near-zero
							// slide speed, so later hits in the ray are skipped.
							if (!character.can_fall) {
								// Wall sliding
								slashing = false;
								slash_speed = 0.01f;
								break;
							}
						}
					}
				}
			}
			
			if (weapon_destroyed) {
				slashing = false;
				
				FreezeAttack(Global.big_freeze_cooldown_max);
				
				break;
			}
		}
		
		// The destructible is damaged once after the loop, with weapon damage counting only
		// outside combo 2. The slash then ends between a lock and a release of controls.
		if (target_destructible != null) {
			Vibrate(combo == 2 ? Vibration.Type.HIT_LIGHT : Vibration.Type.HIT_MEDIUM);
			
			target_destructible.TakeDamage(damage, weapon != null && combo != 2, false);
			
			LockControls();
			
			EndSlash();
			
			ReleaseControls();
		}
	}
	
	public bool IsDashing() {
		return (dash != 0);
	}
	
	public bool IsSlashing() {
		return (slashing && combo > 0);
	}

	public bool IsSlashingGround() {
		return (slashing && combo == 2);
	}
	
	/// <summary>
	/// Clears touched weapons, hit targets and attackers so the next slash can hit again. Thug AIs
	/// keep their slash_speed here.
	/// </summary>
	protected void EndSlash() {
		touched_weapons.Clear();

		slashing = false;
		
		if (enemy_script != null && enemy_script.ai_type == AI.Type.THUG) {
			// Prevent punching acceleration
		} else {
			slash_speed = 0f;
		}
		
		slash_speed_y = 0f;
		
		combo = 0;
		
		targets_hited.Clear();
		attackers.Clear();

		CheckWeapon();
	}
	
	/// <summary>
	/// Jumping is refused while airborne, punched, landing, tackling, hit or struck, and any dash
	/// is dropped. From GrabHold it only resets the combo and releases controls without jumping. A
	/// negative punch ends the ground punch instead.
	/// </summary>
	public void LaunchJump() {
		if (!grounded || punched || land || tackling || hited || struck) {
			if (dash != 0) {
				dash = 0;
				current_dash = Vector2.zero;
			}
			
			return;
		}
		
		if (anim_info.IsName("GrabHold")) {
			ResetCombo();
			
			ReleaseControls();
			
		} else if (punch < 0) {
			StartCoroutine(EndPunchGround(0f));
			return;
		} else if (punch == 0 && can_jump) {
			// speed_x_saved becomes the horizontal jump speed and the air cap in Move. While
			// dashing it is full run speed in the velocity direction. Example: speed.x 4, run
			// factor 1.5 and velocity −2 give −6.
			float current_run_speed_x = ground_box_rigidbody2D.velocity.x;
			if (dash != 0) {
				speed_x_saved = (current_run_speed_x != 0f ? Mathf.Sign(current_run_speed_x) : dir_x) * speed.x * speed_run_factor.x;
			} else {
				speed_x_saved = current_run_speed_x;
			}
			
			// Passes true to LockControls only when neither running nor dashing.
			LockControls(!run && dash == 0);
			
			run = false;

			dash = 0;
			
			ResetCombo();
			
			jump = true;
		}
	}
	
	/// <summary>
	/// Does nothing unless LaunchJump set jump and the character is still grounded and unhurt. Any
	/// failure clears jump.
	/// </summary>
	protected void Jump() {
		if (!grounded || punched || hited || struck || !jump) {
			jump = false;
			
			return;
		}
		
		DamageLeech(kick_damage);
		
		body_rigidbody2D.gravityScale = initial_gravity * jump_mass;
		
		jump = false;
		
		joint.enabled = false;
		
		grounded = false;
		
		// Lifts the ground box 0.01 and records locked_y slightly above it.
		ground_box.transform.position = new Vector2(ground_box.transform.position.x, ground_box.transform.position.y + 0.01f);
		
		locked_y = ground_box.transform.position.y + 0.01f;
		
		// Jump force loses 1 × leech_malus_jump per leech plus weapon weight, floored at 1.
		// Example: force 10, 3 leeches at 1 and weight 0.5 give 6.5.
		float jump_force_final = jump_force - leech_list.Count * Global.leech_malus_jump - (weapon != null ? weapon.weight_malus : 0f);
		
		if (jump_force_final < 1f) {
			jump_force_final = 1f;
		}
		
		body_rigidbody2D.velocity = new Vector2(0f, jump_force_final);
		
		ground_box_rigidbody2D.velocity = new Vector2(speed_x_saved, 0f);

		PlaySound(Soundbank.jump_sound, audio_ground_category);

		if (footprints != null) {
			footprints.Pause();
		}
		
		ReleaseControls();
	}
	
	/// <summary>
	/// Uses double gravity and 80% of the leech-reduced force, without the weapon penalty. It
	/// zeroes speed_x_saved, so Move's air cap falls back to speed.x.
	/// </summary>
	protected void ComboJump() {
		body_rigidbody2D.gravityScale = initial_gravity * 2f;
		
		jump = false;
		
		joint.enabled = false;
		
		grounded = false;
		
		float jump_force_final = jump_force - leech_list.Count * Global.leech_malus_jump;
		
		if (jump_force_final < 1f) {
			jump_force_final = 1f;
		}
		
		body_rigidbody2D.velocity = new Vector2(0f, jump_force_final * 0.8f);
		
		ground_box_rigidbody2D.velocity = Vector2.zero;

		speed_x_saved = 0f;
		
		PlaySound(Soundbank.jump_sound, audio_ground_category);
		
		if (footprints != null) {
			footprints.Pause();
		}
		
		ReleaseControls();
	}
	
	/// <summary>
	/// Hurt characters don't start a fall. Otherwise locked_y keeps the ground-box height, the body
	/// is raised 5 units, and normal gravity is restored so it drops from there.
	/// </summary>
	protected void Fall() {
		if (punched || hited || struck) {
			return;
		}
		
		joint.enabled = false;
		
		grounded = false;
		
		locked_y = ground_box.transform.position.y;

		Vector2 pos = transform.position;
		transform.position = new Vector2(pos.x, pos.y + 5f);
		
		body_rigidbody2D.gravityScale = initial_gravity;
    }
}
