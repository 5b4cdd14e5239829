/*
 * Handles this character's melee attacks: standing punches and kicks, air kicks and air grabs,
 * repeated punches on a downed enemy, and punches on an enemy already held in a grab. Each attack
 * casts a horizontal Physics2D line from ground_box, finds the hit collider's sibling "Body"
 * Character, and applies damage scaled by berserk or permanent boost. It also applies ejection
 * force, freeze, camera shake, vibration, blood, sound and score. The fields punch, combo,
 * air_combo, targets_hited, attackers, ground_punch_char and enemy_ground_pos carry state between
 * calls. LaunchPunchGround selects and positions the target that PunchGround prefers, and the end
 * methods (EndPunchAir, DoEndPunchGround, EndGrab paths) reset that state so the next attack
 * starts clean.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class Character : MonoBehaviour, HasAudioManager {
    /// <summary>
    /// Resolves a standing punch or kick against everything on a line cast in the -dir_x direction;
    /// does nothing while this character is being hit or held, or when punch is 0.
    /// </summary>
    protected void PunchBack(){
		if (struck || punched || catched)
			return;

		if (punch == 0)
			return;

		Vector2 ground_box_pos = ground_box.transform.position;
		// The cast origin is shifted 0.4 units toward -dir_x from the ground box before the range
		// is added.
		ground_box_pos.x -= dir_x * 0.4f;

		// A hit counts as final once combo passes nb_combos; it then uses kick_damage and ignores
		// the weapon, which otherwise overrides punch damage.
		bool final = combo > nb_combos;
		float damage = final ? kick_damage : punch_damage;
		if (!final && weapon != null){
			damage = weapon.damage;
		}

		if (berserk){
			damage *= berserk_damage_coeff;
		}
		else if (HasPermaBoost()){
			damage *= Global.low_berserk_damage_coeff;
		}

		// Non-boss attackers deal half damage; for example punch_damage 10 with
		// berserk_damage_coeff 2 gives 10 * 2 * 0.5 = 10.
		if (char_name != Name.BOSS)
			damage *= 0.5f;

		// The end point lies range (or air_punch_range when airborne) further along -dir_x,
		// shortened to 60% for non-bosses; with dir_x 1, range 2 and origin x 5.6, the line runs
		// to x 4.4.
		Vector2 direction = new Vector2 (ground_box_pos.x - dir_x * (grounded ? range : air_punch_range) * (char_name != Name.BOSS ? 0.6f : 1f), ground_box_pos.y);
		// The layer mask ORs the bits of the three named layers; << binds tighter than |, so each
		// shift is done first.
		RaycastHit2D[] hits = Physics2D.LinecastAll (ground_box_pos, direction, 1 << LayerMask.NameToLayer ("GroundHitbox") | 1 << LayerMask.NameToLayer ("Destructible") | 1 << LayerMask.NameToLayer ("Collectible"));

		Destructible nearest_destructible = null;
		Weapon.Type type_weapon = Weapon.Type.NONE;
		foreach (RaycastHit2D hit in hits) {
			Collider2D col = hit.collider;
			// Skips this character's own ground hitbox, which the line starts inside.
			if (col == null || col.gameObject.GetInstanceID() == ground_box.GetInstanceID())
				continue;

			if (col.tag == "Destructible"){
				Destructible destructible = col.GetComponent<Destructible>();
				if (destructible.IsBreakable () && (nearest_destructible == null || (nearest_destructible != null && Vector2.Distance ((Vector2)ground_box.transform.position, destructible.transform.position) < Vector2.Distance ((Vector2)ground_box.transform.position, nearest_destructible.transform.position)))) {
					nearest_destructible = destructible;
				}

				// The loop stops at the first Destructible-tagged collider, so hits later in the
				// array are not processed.
				break;
			}
		
			else if (col.gameObject.tag == "Weapon"){
				CheckWeaponTouched (col.transform.parent.GetComponentInChildren<Weapon> ());
			}
			
			else if (IsEnemy (col.gameObject)){
				// Hitboxes sit under a parent that also holds a "Body" child carrying the
				// Character component.
				GameObject enemy_body = col.gameObject.transform.parent.FindChild ("Body").gameObject;
				Character enemy_script = enemy_body.GetComponent<Character> ();
				
				if (enemy_script != null) {
					float height = Mathf.Abs (transform.position.y - enemy_body.transform.position.y);
				
					// Ejected enemies get 3 subtracted from the height gap, so an ejected enemy 5
					// units off still passes the height < 3 check below.
					if (enemy_script.ejected)
						height-= 3f;

					// Lethality is predicted before Damage is applied, so shake and sound can pick
					// kill variants.
					bool killed = enemy_script.GetLife () - damage <= 0f;

					// Non-final hits have zero ejection unless punch is 2 or 3, which always use
					// their combo forces; zero ejection selects the light-hurt path below.
					Vector2 ejection = final ? ejection_combo_force : Vector2.zero;
					int sprite_type = 0;
					if (punch == 2){
						ejection = ejection_combo2_force;
					}
					else if (punch == 3){
						ejection = ejection_combo3_force;
					}

					ejection.x *= -dir_x;
					
					// A big weapon replaces any ejection with half its eject_punch, sign-corrected
					// for direction.
					if (weapon != null && weapon.IsBig()){
						ejection = weapon.eject_punch * 0.5f;
						ejection.x *= -dir_x;
					}					
					
					// The second argument tells the target whether this is a light hit with no
					// ejection.
					if (enemy_script.CanTakeDamage (this, ejection == Vector2.zero, can_hit_air)) {
						if (grounded || final) {
							if (height < 3) {
								// Mid-combo weapon hits take half the weapon's ejection and record
								// its type for the shake choice below; bare or final hits emit
								// blood instead.
								if ((combo < nb_combos || nb_combos == -1) && weapon != null) {
									type_weapon = weapon.type;
									ejection = weapon.eject_punch / 2;
									ejection.x *= -dir_x;
								}
								else {
									// A final punch-1 hit on an airborne enemy drops its ejection,
									// so it is treated as a light hit.
									if (!enemy_script.grounded && final && punch == 1)
										ejection = Vector2.zero;

									enemy_script.LaunchEmitBlood (final ? BloodEmitter.EmissionType.COMBO : BloodEmitter.EmissionType.PUNCH);
								}

								// Without a weapon, the attacker freezes for half of
								// Global.big_freeze_cooldown_max.
								FreezeAttack ((weapon != null ? weapon.freeze_duration : Global.big_freeze_cooldown_max) * 0.5f);

								// Light hits push by ejection_punch_force along dir_x; in berserk
								// the enemy is not pushed at all.
								if (ejection == Vector2.zero) {
									Vector2 ejection_light = ejection_punch_force;
									ejection_light.x *= dir_x;
									enemy_script.HurtLight(berserk ? Vector2.zero : ejection_light);
								}
								else if (punch == 2 || punch == 3) {
									// Combo 2 and 3 hits register this character as launcher on
									// the enemy's FallDetectionZone, when the enemy's ground box
									// has one.
									enemy_script.hard_punched = true;
									enemy_script.HurtHard (ejection);

									FallDetectionZone fall_detection_zone = enemy_script.ground_box.transform.GetComponentInChildren<FallDetectionZone> ();
									if (fall_detection_zone != null) {
										fall_detection_zone.SetLauncher (this);
									}
								} else {
									enemy_script.HurtReal (ejection);
								}

								// With no horizontal push the enemy is turned to face -dir_x.
								if (ejection.x == 0)
									enemy_script.Look (-dir_x);

								// For gun hits the loop ends here, before the sound, score and
								// damage calls below, and no further hits in this cast are
								// processed.
								if (Weapon.IsGun (type_weapon)) {
									ShakeAndVibrate (type_weapon == Weapon.Type.GUN_BIG ? CameraShake.ShakeType.WEAPON_GUN_BIG : CameraShake.ShakeType.WEAPON_GUN, Vibration.Type.GUN);
									break;
								} else if (Weapon.IsBig (type_weapon)) {
									ShakeAndVibrate ((berserk ? CameraShake.ShakeType.WEAPON_BIG_BERSERK : CameraShake.ShakeType.WEAPON_BIG), Vibration.Type.WEAPON_BIG);
								} else if (Weapon.IsSmall (type_weapon)) {
									ShakeAndVibrate ((berserk ? CameraShake.ShakeType.BERSERK_PUNCH : CameraShake.ShakeType.PUNCH), Vibration.Type.WEAPON_SMALL);
								} else if (killed) {
									ShakeAndVibrate ((berserk ? CameraShake.ShakeType.KILL_BERSERK : CameraShake.ShakeType.KILL), Vibration.Type.KILL);
								} else if (final) {
									ShakeAndVibrate ((berserk ? CameraShake.ShakeType.BERSERK_KICK : CameraShake.ShakeType.KICK), Vibration.Type.KICK);
								} else {
									ShakeAndVibrate ((berserk ? CameraShake.ShakeType.BERSERK_PUNCH : CameraShake.ShakeType.PUNCH), Vibration.Type.PUNCH);
								}

								if (weapon != null)
									ManageWeaponSound (enemy_script, killed, false);
								else
									ManagePunchSound (enemy_script, final, killed);
								
								ManageScore (PlayerScore.ScoreType.WEAPON, enemy_script);

								// sprite_type is always 0 in this method; the damage amount
								// travels in x.
								enemy_script.Damage(new Vector2(damage, sprite_type));
							}
						}
					}	
				} else {
					// Reached when the Body has no Character component; only the shake and
					// vibration take effect.
					ShakeAndVibrate((berserk ? CameraShake.ShakeType.BERSERK_PUNCH : CameraShake.ShakeType.PUNCH), Vibration.Type.PUNCH);

					Vector2 ejection = ejection_combo_force;
					ejection.x *= dir_x;
					if (enemy_script != null)
						enemy_script.HurtReal(final ? ejection : Vector2.zero);
				}
			}
		}
	}

	/// <summary>
	/// Starts an air kick by setting air_combo to 1, which PunchAir later accepts as a hit
	/// condition on enemies even when CanTakeDamage refuses.
	/// </summary>
	protected void StartPunchAir(){
		if (catched)
			return;

		air_combo = 1;

		PlaySound(Soundbank.wiff_kick_sound, Soundbank.Category.CHARACTER, Name.NONE, false);
	}

	/// <summary>
	/// Resolves an air kick along +dir_x for air_punch_range. It can pick up a grounded enemy, be
	/// countered by an enemy's air grab, damage each enemy at most once per kick, or hit a
	/// destructible.
	/// </summary>
	protected void PunchAir(){
		// Air kicks always use kick_damage and, unlike PunchBack, are not halved for non-bosses.
		float damage = kick_damage;
		if (berserk){
			damage *= berserk_damage_coeff;
		}
		else if (HasPermaBoost()){
			damage *= Global.low_berserk_damage_coeff;
		}
			
		Vector2 ground_box_pos = ground_box.transform.position;
		Vector2 direction = new Vector2 (ground_box_pos.x + dir_x * air_punch_range, ground_box_pos.y);
		RaycastHit2D[] hits = Physics2D.LinecastAll (ground_box_pos, direction, 1 << LayerMask.NameToLayer ("GroundHitbox") | 1 << LayerMask.NameToLayer ("Destructible") | 1 << LayerMask.NameToLayer ("Collectible"));
		
		Destructible nearest_destructible = null;
		foreach (RaycastHit2D hit in hits) {
			Collider2D col = hit.collider;
			if (col == null || col.gameObject.GetInstanceID() == ground_box.GetInstanceID())
				continue;

			if (col.tag == "Destructible"){
				Destructible destructible = col.GetComponent<Destructible>();
				if (destructible.IsBreakable () && (nearest_destructible == null || (nearest_destructible != null && Vector2.Distance ((Vector2)ground_box.transform.position, destructible.transform.position) < Vector2.Distance ((Vector2)ground_box.transform.position, nearest_destructible.transform.position)))) {
					nearest_destructible = destructible;
				}

				break;
			}

			if (col.gameObject.tag == "Weapon"){
				Weapon weapon_script = col.transform.parent.GetComponentInChildren<Weapon> ();
				CheckWeaponTouched(weapon_script);
				// Weapons touched during the kick are collected until EndPunchAir clears the list.
				touched_weapons.Add(weapon_script);
			}
			
			else if (IsEnemy (col.gameObject)){
				GameObject enemy_body = col.gameObject.transform.parent.FindChild ("Body").gameObject;
				
				Character enemy_script = enemy_body.GetComponent<Character> ();
				
				if (enemy_script != null) {
					float height = Mathf.Abs (transform.position.y - enemy_body.transform.position.y);

					if (enemy_script.ejected)
						height--;

					// PICK
					if (!enemy_script.detect_air_punch && enemy_script.controls_activated && enemy_script.grounded && !enemy_script.punched){
						// Grab is called on the enemy and reports whether the pick succeeded; only
						// then are both characters locked and the kick ended.
						if (enemy_script.Grab()){
							enemy_script.LockControls();
							
							EndPunchAir();
							LockControls (); // lock le joueur sur la position actuelle pendant l'action
							
							last_control = new Vector2 ((float)dir_x, 0f); // lock la direction du joueur
						}
					}

					else {
						// An airborne enemy mid air-grab with no catcher grabs this character
						// instead; the return skips all remaining hits and the destructible step.
						if (!enemy_script.grounded && enemy_script.grab_air_time > 0f && (enemy_script.grab || enemy_script.anim_info.IsName("AirGrab")) && !enemy_script.pick && enemy_script.catcher_script == null){
							EndPunchAir();
							
							enemy_script.DoGrabAir (this);

							return;
						}

						if (enemy_script.CanTakeDamage (this, false, true) || enemy_script.air_combo == 1) {
							// targets_hited keeps one kick from damaging the same enemy twice;
							// EndPunchAir empties it.
							if (height < 3 && enemy_script.detect_air_punch && !targets_hited.Contains(enemy_script)) {
								Vector2 ejection;

								bool killed = enemy_script.GetLife () - damage <= 0;

								if (!targets_hited.Contains (enemy_script)) {
									targets_hited.Add (enemy_script);

									// Grounded and airborne targets use different kick forces, and
									// berserk or boost scales only the horizontal part.
									ejection = enemy_script.grounded ? ejection_kick_force : ejection_kick_air_force;
									if (berserk) {
										ejection.x *= berserk_ejection_coeff;
									} else if (HasPermaBoost()) {
										ejection.x *= Global.low_berserk_ejection_coeff;
									}
								
									ejection.x *= dir_x;

									if (enemy_script.can_fall) {
										// Enemies that can fall record this character in their
										// attackers list.
										enemy_script.attackers.Add (this);
									}

									enemy_script.HurtAir (ejection);

									FreezeAttack (Global.big_freeze_cooldown_max);

									if (body_rigidbody2D.velocity.x != 0 || body_rigidbody2D.velocity.y != 0){
										// When this body is moving, last_speed keeps the ground
										// box's horizontal and body's vertical velocity, or zero
										// if the enemy cannot fall.
										last_speed = (((enemy_script.can_fall) ? new Vector2 (ground_box_rigidbody2D.velocity.x, body_rigidbody2D.velocity.y) : Vector2.zero));
									}

									if (killed) {
										ShakeAndVibrate ((berserk ? CameraShake.ShakeType.KILL_BERSERK : CameraShake.ShakeType.KILL), Vibration.Type.KILL);
									} else {
										ShakeAndVibrate ((berserk ? CameraShake.ShakeType.BERSERK_PUNCH : CameraShake.ShakeType.PUNCH), Vibration.Type.KICK_AIR);
									}
								
									enemy_script.LaunchEmitBlood (BloodEmitter.EmissionType.COMBO);
									ManagePunchSound (enemy_script, true, killed);
									ManageScore (PlayerScore.ScoreType.KICK_AIR, enemy_script);

									enemy_script.Damage (damage);

									// An enemy that cannot fall ends the kick at its first hit.
									if (!enemy_script.can_fall) {
										EndPunchAir ();
										break;
									}
								}
							}
						}
					}
				}
			}
		}

		// Because the loop stops at the first Destructible collider, this is that collider's
		// Destructible when it is breakable, otherwise null.
		if (nearest_destructible != null) {
			ShakeAndVibrate ((berserk ? CameraShake.ShakeType.BERSERK_PUNCH : CameraShake.ShakeType.PUNCH), Vibration.Type.KICK);
			
			nearest_destructible.SetDir(dir_x);
			nearest_destructible.TakeDamage(damage, false, false);
			EndPunchAir ();
		}
	}
	
	/// <summary>
	/// Resets all air-attack state, including this character's own attackers list, so the next air
	/// kick can hit the same targets again.
	/// </summary>
	protected void EndPunchAir(){
		grab_air_time = 0f;
		touched_weapons.Clear();
		air_combo = 0;
		combo = 0;
		
		targets_hited.Clear ();
		attackers.Clear();
	}
	
	/// <summary>
	/// Starts or repeats a ground punch on enemy_ground. With attack false it only snaps the punch
	/// animation to its end. positionning false leaves enemy_ground_pos unchanged.
	/// </summary>
	protected void LaunchPunchGround(Character enemy_ground, bool attack, bool positionning = true){
		// A character that is itself punched and hit ends the ground punch at once.
		if (punched && hited){
			DoEndPunchGround();
			return;
		}

		if (enemy_script != null && enemy_script.ai_type == AI.Type.DOG){
			grounded = true;
			joint.enabled = true;
		}

		// Airborne or caught characters cannot ground-punch; an already running ground punch
		// (punch below 0) is ended.
		if (!grounded || catched){
			if (punch < 0)
				StartCoroutine(EndPunchGround(0f));
			return;
		}

		// Aborts when the target is dead, when it is neither hit nor little, or when other
		// characters already attack it without this one.
		if (enemy_ground.GetLife() <= 0f || (!enemy_ground.hited && !enemy_ground.little_char || (enemy_ground.attackers.Count > 0 && !enemy_ground.attackers.Contains(this)))){
			StartCoroutine(EndPunchGround(0f));
			return;
		}

		jump = false;
		land = false;
		
		// The first target is kept for the whole sequence; PunchGround prefers it among several
		// enemies.
		if (ground_punch_char == null)
			ground_punch_char = enemy_ground;
		
		CheckWeapon ();
		// punch -1 marks the ground-punch state; combo is 1 bare-handed and -1 when a weapon may
		// be used on the ground.
		punch = -1;
		
		if (weapon == null || (weapon != null && !can_punchground_weapon)){
			combo = 1;
		}
		else {
			combo = -1;
		}
		
		combo_cooldown = 0f;
		
		// A running punch clip restarts from 0, except with a small weapon, where it restarts only
		// once finished (normalizedTime at least 1).
		if (anim_info.IsName ("PunchGround") || anim_info.IsName ("PunchGroundWeapon")) {
			if (weapon == null || !weapon.IsSmall() || anim_info.normalizedTime >= 1)
				anim.Play (anim_info.fullPathHash, -1, 0f);
		}
		
		if (enemy_ground.anim_info.IsName ("HitGrounded") || enemy_ground.little_char) {
			if (enemy_ground.little_char && !enemy_ground.punched)
				enemy_ground.PutDown();
			enemy_ground.anim.Play ("HitGrounded", -1, 0);
		}
		
		if (enemy_ground.anim_info.IsName ("LayDown")) {
			enemy_ground.anim.Play ("LayDown", -1, 0);
		}
		
		// When both face the same way, a little enemy is flipped, otherwise this character flips,
		// so they face each other.
		if (enemy_ground.dir_x == dir_x) {
			if (enemy_ground.little_char)
				enemy_ground.DoFlip ();
			else 
				DoFlip ();
		}
		
		if (positionning) {
			Vector2 ground_box_pos = enemy_ground.ground_box.transform.position;
			// Lying or blocking enemies are approached at their action_point_grab instead of their
			// ground box, 0.2 units higher.
			if (enemy_ground.anim_info.IsName ("LayDown") || enemy_ground.anim_info.IsName ("HitGrounded") || enemy_ground.anim_info.IsName ("BlockGroundPunch"))
				ground_box_pos = enemy_ground.action_point_grab.transform.position;
			ground_box_pos.y += 0.2f;
		
			enemy_ground_pos = ground_box_pos;
		}
		
		if (!enemy_ground.attackers.Contains (this))
			enemy_ground.attackers.Add (this);
		
		enemy_ground.catcher_script = null;
		enemy_ground.hited = true;

		// slide_speed is read before LockControls and written back after it, so the earlier value
		// is what remains.
		float slide_speed = enemy_ground.slide_speed;
		enemy_ground.LockControls ();
		enemy_ground.slide_speed = slide_speed;
		// Draws the enemy one sorting order above this character.
		enemy_ground.sprite_renderer.sortingOrder = sprite_renderer.sortingOrder + 1;

		if (attack) {
			enemy_ground.hited = true;

			// The lock time is the weapon's lock_time, raised to at least combo_ground_cooldown,
			// then scaled; lock_time 0.2, cooldown 0.5 and coeff 0.5 give 0.25.
			punch_lock_cooldown = weapon != null ? weapon.lock_time : combo_ground_cooldown;

			if (punch_lock_cooldown < combo_ground_cooldown)
				punch_lock_cooldown = combo_ground_cooldown;

			if (berserk){
				punch_lock_cooldown *= berserk_lock_coeff;
			}
			else if (HasPermaBoost()){
				punch_lock_cooldown *= Global.low_berserk_lock_coeff;
			}

			if (weapon != null && weapon.CanBeHold()) {
				weapon.PlaySound (Soundbank.stab_start_sound, Soundbank.Category.CHARACTER, char_name, false);
			}

			if (!little_char) {
				PlaySound (Soundbank.wiff_punch_sound, Soundbank.Category.CHARACTER, Name.NONE, false);
			}
		} else if (weapon == null) {
			anim.Play ("PunchGround", -1, 1);
		} else {
			anim.Play("PunchGroundWeapon", -1, 1);
		}
	}
	
	/// <summary>
	/// Animation-facing entry points: a real hit, a hit without damage or score, and a real final
	/// hit.
	/// </summary>
	protected void PunchGround(){
		PunchGround(true, false);
	}

	protected void PunchGroundFake(){
		PunchGround(false, false);
	}

	protected void PunchGroundFinal(){
		PunchGround(true, true);
	}

	/// <summary>
	/// Applies one ground punch to the grounded enemy in front; force skips the check that this
	/// character is free to attack.
	/// </summary>
	protected void PunchGround(bool real, bool final, bool force = false){
		if (!force) {
			if (struck || hited || punched || catched || dash != 0) {
				StartCoroutine (EndPunchGround (0f));
				return;
			}
		}
		
		Vector2 ground_box_pos = ground_box.transform.position; //posisiton le raycast a l'endroit ou est la main du player
		// The line runs from 0.5 behind to punch_range + 0.5 ahead; with x 0, dir_x -1 and range 1
		// it spans x 0.5 to x -1.5.
		Vector2 ground_box_posdir = new Vector2 (ground_box_pos.x - 0.5f * dir_x, ground_box_pos.y);
		RaycastHit2D[] hits = Physics2D.LinecastAll (ground_box_posdir, new Vector2 (ground_box_pos.x + dir_x * punch_range + 0.5f * dir_x, ground_box_pos.y), 1 << LayerMask.NameToLayer ("GroundHitbox")); //creait un layonplein de collider qui recupere les box de sol.
		
		Collider2D col = null;
		GameObject enemy_body = null;
		Character enemy_script = null;
		// Without a match for ground_punch_char, the last enemy in the hit array is used.
		foreach (RaycastHit2D hit in hits) {
			col = hit.collider;
			if (col == null || !IsEnemy (col.gameObject, true) || col.gameObject.GetInstanceID() == ground_box.GetInstanceID())
				continue;			
			
			enemy_body = col.gameObject.transform.parent.FindChild ("Body").gameObject;
			enemy_script = enemy_body.GetComponent<Character> ();

			// GROUP COMBO
			if (ground_punch_char != null && enemy_script != null && enemy_script.GetInstanceID () == ground_punch_char.GetInstanceID ()) {
				break;
			}
		}
		
		if (enemy_body == null) {
			PlaySound(Soundbank.wiff_punch_sound, Soundbank.Category.CHARACTER, Name.NONE, false);
			StartCoroutine (EndPunchGround (0f));
		} else {
			// Only grounded enemies that are punched or little and still alive can be hit;
			// anything else ends the punch.
			if (enemy_script.grounded && (enemy_script.punched || enemy_script.little_char) && enemy_script.GetLife () > 0) {
				// A boosted player facing an enemy at or below Global.berserk_finish_life switches
				// to the focus finisher with punch 2, and this call deals no damage.
				if ((berserk || HasPermaBoost()) && IsPlayer() && enemy_script.GetLife() <= Global.berserk_finish_life) {
					if (weapon != null && !weapon.IsGun() && !weapon.IsSmall() && can_punchground_weapon)
						anim.Play ("FocusGroundPunchWeapon", -1, 0);
					else
						anim.Play ("FocusGroundPunch", -1, 0);

					focus = true;
					focus_charged = true;
					punch = 2;
					return;
				}
					
				enemy_script.HurtGround ();
				
				// Holdable weapons hold the enemy in HitGrounded briefly and, with a
				// damage_material, electrocute it.
				if (weapon != null && weapon.CanBeHold() && can_punchground_weapon) {
					enemy_script.anim.Play ("HitGrounded", -1, 0.5f);
					enemy_script.Freeze(0.2f, true);

					if (weapon.damage_material != null){
						enemy_script.DoElectrocuteGround ();
						enemy_script.ChangeMaterial (weapon.damage_material);
					}
				}
				
				if (!final){
					Vibrate(Vibration.Type.PUNCH_GROUND);
				}

				if (!final) {
					if (weapon != null && weapon.IsGun() && can_punchground_weapon){
						ShakeAndVibrate(weapon.type == Weapon.Type.GUN_BIG ? CameraShake.ShakeType.WEAPON_GUN_BIG : CameraShake.ShakeType.WEAPON_GUN, Vibration.Type.GUN);
					}
					else {
						Shake ((berserk ? CameraShake.ShakeType.PUNCH_GROUND_BERSERK : CameraShake.ShakeType.PUNCH_GROUND));
					}
				}

				// Weapon damage_ground replaces the base damage, except GUN type uses damage_shot;
				// poison packs duration in x and damage in y.
				float damage = punch_ground_damage;
				Vector2 poison = Vector2.zero;
				
				if (weapon != null && can_punchground_weapon) {
					damage = weapon.damage_ground;
					if (weapon.type == Weapon.Type.GUN){
						damage = weapon.damage_shot;
					}

					poison = new Vector2(weapon.poison_duration, weapon.damage_poison);
				}

				// Boost scaling applies to real hits only.
				if (real) {
					if (berserk){
						damage *= berserk_damage_coeff;
					}
					else if (HasPermaBoost()){
						damage *= Global.low_berserk_damage_coeff;
					}
				}

				bool killed = enemy_script.GetLife () - damage <= 0;
				
				if (weapon != null && can_punchground_weapon) {
					if (weapon.IsSmall())
					{
						if (weapon.type == Weapon.Type.SMALL && !real)
							weapon.PlaySound(Soundbank.stab_sound, Soundbank.Category.CHARACTER, char_name, false);
						else if (weapon.type == Weapon.Type.SMALL_HOLD)
							weapon.audio_manager.FadeInLoop(Soundbank.stab_sound, 0.3f, Soundbank.Category.CHARACTER, char_name);
					}
					else {
						if (weapon.type == Weapon.Type.BIG_HOLD){
							weapon.audio_manager.FadeInLoop(Soundbank.stab_sound, 0.3f, Soundbank.Category.CHARACTER, char_name);
						}
						else if (weapon.type == Weapon.Type.BIG_CUT){
							weapon.PlaySound(Soundbank.punch_sound, Soundbank.Category.BATON, char_name, false);
						}
						else if (weapon.IsGun())
						{
							weapon.LaunchVerticalEffect();
							weapon.PlaySound(Soundbank.shot_sound, Soundbank.Category.CHARACTER, Name.SERGEI, false);
						}
						else
							ManageWeaponSound(enemy_script, killed, false);
					}
				}
				else {
					ManagePunchSound(enemy_script, false, killed);
				}
				
				if (weapon != null && can_punchground_weapon) {
					if (!final) {
						// Small weapons bleed and mark the weapon used only against non-player
						// non-bosses or enemies the weapon's damage would finish.
						if (weapon.IsSmall() && ((enemy_script.type != Global.Tags.player && !enemy_script.IsBoss()) || enemy_script.current_life <= weapon.damage)) {
							if (weapon.type != Weapon.Type.SMALL_HOLD && poison == Vector2.zero){
								enemy_script.LaunchEmitBlood(BloodEmitter.EmissionType.WEAPON_SMALL_GROUND);
							}
							
							weapon.used = true;
						}
						else {
							if (weapon.IsGun()){
								enemy_script.LaunchEmitBlood (BloodEmitter.EmissionType.WEAPON_GUN_GROUND);
							}
							else {
								enemy_script.LaunchEmitBlood (weapon.IsBig () ? BloodEmitter.EmissionType.WEAPON_BIG_GROUND : BloodEmitter.EmissionType.WEAPON_GROUND);
							}
						}
					}

					if (weapon.IsSmall() && final && real) {
						StartCoroutine (EndPunchGround (0f));
					}
				}
				else if (!final) {
					enemy_script.LaunchEmitBlood (BloodEmitter.EmissionType.PUNCH_GROUND);
				}

				// Lethal hits and one-shot weapons (unpoisoned SMALL or guns) end the sequence
				// after 0.2 seconds, unless a holdable weapon is in hand.
				if (enemy_script.GetLife () - damage <= 0 || (weapon != null && can_punchground_weapon && ((weapon.type == Weapon.Type.SMALL && poison == Vector2.zero) || weapon.IsGun()))) {
					if (real) {
						if (weapon == null || (!weapon.CanBeHold() && can_punchground_weapon))
							StartCoroutine (EndPunchGround (0.2f));
					}
				}

				if (real) {
					if (weapon != null && can_punchground_weapon){
						if (weapon.type == Weapon.Type.SMALL_HOLD || weapon.type == Weapon.Type.BIG_HOLD){
							// Held weapons score only when score_lock_timer is at or below zero,
							// then set it, limiting score from continuous damage.
							if (score_lock_timer <= 0){
								score_lock_timer = Global.big_hold_score_lock_time;
								
								ManageScore (PlayerScore.ScoreType.WEAPON, enemy_script);
							}
						}
						else {
							ManageScore (PlayerScore.ScoreType.WEAPON, enemy_script);
						}
					}
					else {
						ManageScore (PlayerScore.ScoreType.PUNCH_GROUND, enemy_script);
					}

					// Guns and unpoisoned SMALL weapons kill non-bosses outright instead of
					// applying damage.
					if (weapon != null && can_punchground_weapon && weapon.IsGun() && enemy_script.char_name != Name.BOSS)
						enemy_script.Kill (new Vector2(damage, 4f));
					else if (weapon != null && can_punchground_weapon && weapon.type == Weapon.Type.SMALL && poison == Vector2.zero && enemy_script.char_name != Name.BOSS)
						enemy_script.Kill (new Vector2(damage, 3f));
					else {
						enemy_script.Damage (damage);

						if (poison != Vector2.zero)
							enemy_script.DamagePoison(poison);
					}
					
					if (leech_life > 0){
						AddLife (leech_life);
					}
					
					if (weapon != null && can_punchground_weapon)
						weapon.TakeDamage ();
				}
			} else {
				StartCoroutine (EndPunchGround (0));
			}
		}
	}	
	
	/// <summary>
	/// Sets end_punch_ground immediately so it is visible during the delay, then resets after the
	/// given seconds.
	/// </summary>
	protected IEnumerator EndPunchGround(float delay){
		end_punch_ground = true;
		
		yield return new WaitForSeconds (delay);
		
		DoEndPunchGround ();
	}
	
	/// <summary>
	/// Clears the ground punch: releases the target's attackers and struck flag, forgets the target
	/// and its position, and clears end_punch_ground last.
	/// </summary>
	protected void DoEndPunchGround(){
		punch = 0;
		combo = 0;

		focus = false;
		focus_charged = false;

		slashing = false;

		if (ground_punch_char != null) {
			ground_punch_char.attackers.Clear ();

			ground_punch_char.struck = false;
		}

		ground_punch_char = null;		
		enemy_ground_pos = Vector2.zero;

		EndPunchCooldown ();

		end_punch_ground = false;
	}

	/// <summary>
	/// Requests a grab punch; PunchGrab reads punch 1 as a normal punch and 2 as a focus hit.
	/// </summary>
	public void LaunchPunchGrab(){
		punch = 1;
	}

	/// <summary>
	/// Hits the held enemy once and ends the grab after a finishing hit; it needs grab set and a
	/// held Character, otherwise it ends the grab at once.
	/// </summary>
	protected IEnumerator PunchGrab(){
		if (!grab || grab_char_script == null){
			EndGrab();
			yield break;
		}

		// Focus hits use grab_focus_damage when charged, else kick2_damage; normal grab punches
		// use grab_punch_damage.
		float damage = punch == 2 ? (focus_charged ? grab_focus_damage : kick2_damage) : grab_punch_damage;
		if (berserk){
			damage *= berserk_damage_coeff;
		}
		else if (HasPermaBoost()){
			damage *= Global.low_berserk_damage_coeff;
		}

		bool enemy_killed = grab_char_script.GetLife() - damage <= 0f;
		bool final = false;
		// Short-circuit: a lethal hit skips the increment; otherwise the grab_punch_max-th punch
		// is final, e.g. the third with a max of 3.
		if (enemy_killed || ++combo_wait >= grab_punch_max){
			combo_wait = 0;
			final = true;
		}

		grab_cooldown = Global.grab_cooldown_max;

		if (punch == 1){
			grab_char_script.LaunchEmitBlood(BloodEmitter.EmissionType.COMBO);

			if (char_name == Name.NATASHA){
				grab_char_script.PlaySound(Soundbank.bite_sound, Soundbank.Category.CHARACTER, Name.NONE, false);

				if (enemy_killed){
	                grab_char_script.PlaySound(Soundbank.blood_death_sound, Soundbank.Category.GLOBAL, Name.NONE, false);
				}
			}
			else if (char_name == Name.BOSS) {
				grab_char_script.PlaySound(Soundbank.punch_hard_sound, Soundbank.Category.CHARACTER, grab_char_script.char_name, false);
			}
			else {
				ManagePunchSound(grab_char_script, false, enemy_killed);
			}

			// Only the final punch ejects; earlier punches hurt lightly in place.
			if (final){
				Vector2 ejection = ejection_kick_force;
				ejection.x *= dir_x;
				grab_char_script.HurtReal(ejection);
			}
			else {
				grab_char_script.HurtLight(Vector2.zero);
			}
			ManageScore(PlayerScore.ScoreType.PUNCH_GRAB, grab_char_script);

			grab_char_script.struck = true;
			grab_char_script.hited = true;
			grab_char_script.punch = 0;
			grab_char_script.Damage(damage);

			FreezeAttack(Global.punch_freeze_cooldown_max);

			if (enemy_killed) {
				ShakeAndVibrate ((berserk ? CameraShake.ShakeType.KILL_BERSERK : CameraShake.ShakeType.KILL), Vibration.Type.KILL);
			} else {
				ShakeAndVibrate ((berserk ? CameraShake.ShakeType.BERSERK_PUNCH : CameraShake.ShakeType.PUNCH), Vibration.Type.PUNCH);
			}
		}
		else if (punch == 2){
			Vector2 ejection = focus_charged ? ejection_kick_force : ejection_punch_force;
			ejection.x *= dir_x;

			// This branch runs only when the hit is not lethal and ends the grab right away,
			// without ejecting the enemy.
			if (char_name == Name.NATASHA && grab_char_script.GetLife () > damage){
				ManagePunchSound(grab_char_script, true, enemy_killed);
				
				if (enemy_killed) {
					Shake ((berserk ? CameraShake.ShakeType.KILL_BERSERK : CameraShake.ShakeType.KILL));
				} else {
					Shake ((berserk ? CameraShake.ShakeType.BERSERK_PUNCH : CameraShake.ShakeType.PUNCH));
				}
				
				grab_char_script.HurtBalls(false);
				grab_char_script.HurtBalls (true);
				
				EndGrab ();
			}
			else {
				// The focus hit ejects through the enemy's FallDetectionZone, with this character
				// as launcher.
				FallDetectionZone fall_detection_zone = grab_char_script.transform.parent.GetComponentInChildren<FallDetectionZone> ();
				if (fall_detection_zone != null) {
					fall_detection_zone.SetLauncher(this);
					fall_detection_zone.Ejection(ejection);
				}

				grab_char_script.PlaySound(Soundbank.focus_sound, Soundbank.Category.CHARACTER, char_name, true);
				if (enemy_killed) {
					Shake ((berserk ? CameraShake.ShakeType.KILL_BERSERK : CameraShake.ShakeType.KILL));
				} else {
					Shake ((berserk ? CameraShake.ShakeType.FOCUS_BERSERK : CameraShake.ShakeType.FOCUS));
				}

				grab_char_script.LaunchEmitBlood(BloodEmitter.EmissionType.FOCUS);

				grab_char_script.HurtBig (ejection);
			}
			ManageVXSound(true);
			ManageScore (PlayerScore.ScoreType.FOCUS_GRAB, grab_char_script);

			grab_char_script.Damage (damage);

			FreezeAttack(Global.big_freeze_cooldown_max);

			if (enemy_killed) {
				Vibrate (Vibration.Type.KILL);
			} else {
				Vibrate (Vibration.Type.KICK);
			}
		}

		// The 0.1 second wait before EndGrab runs after the hit effects above.
		if (final){
			yield return new WaitForSeconds(0.1f);
			
			EndGrab();
		}
	}

	/// <summary>
	/// Clears punch and ends the grab when the held character is gone or its life is exactly 0.
	/// </summary>
	protected void EndPunchGrab(){
		punch = 0;
		if (grab && (grab_char_script == null || grab_char_script.GetLife () == 0)) {
			EndGrab();
		}
	}
}
