/*
 * Attack behaviour for a character: grabs, escaping from ground holds and catches, area stun and
 * fear, a gas cone, a kick that also breaks destructibles, focus strikes, ground punches and the
 * fatality sequence. Most hits follow one pattern: cast against the GroundHitbox layer from the
 * ground box, skip its own ground box, keep enemies, reach the Character through the parent's
 * "Body" child, then play sound, score, shake and apply damage. The methods share state through
 * fields such as punch, combo, focus, focus_charged, ground_punch_char, attackers and
 * enemy_ground_pos. The focus flow relies on LaunchFocus setting focus before ChargeFocus marks it
 * charged, and on DoEndFocus clearing both flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.UI;

/**
	This is a part of la Character class that handles attacks.
*/
public partial class Character : MonoBehaviour, HasAudioManager {

	////////////////////////////////////// GRAB //////////////////////////////////////

	
	protected void FocusGrab() {
		// For NATASHA the grab point is set half a unit ahead in the facing direction, at ground
		// box height; other names keep the current enemy_ground_pos.
		if(char_name == Name.NATASHA) {
			enemy_ground_pos = new Vector2(ground_box.transform.position.x + dir_x*0.5f, ground_box.transform.position.y);
		}
		LockControls();
		EndPunchCooldown();
		// punch 2 is also the value ResetPunch leaves untouched while airborne.
		punch = 2;
		StartCoroutine(PunchGrab());
	}
	
	////////////////////////////////////// RELEASE GROUND //////////////////////////////////////

	protected void TryReleaseGround() {
		// punch is cleared before the early return, so no attack stays pending either way.
		punch = 0;
		if(!punched || !hited) return;
		// Gets up only when nothing holds it down (no attackers and no boss leg) or EscapeGround
		// is already playing. LayDown starts partway through: 0.85 normalized time for BOSS, 0.7
		// otherwise.
		if((attackers.Count==0 && boss_leg_attacker==null) || anim_info.IsName("EscapeGround")) {
			EndEjected();
			EndHited();
			struck = false;
			anim.Play("LayDown", -1, char_name==Name.BOSS?0.85f:0.7f);
			// Clearing here stops a later ReleaseGround from kicking an attacker that is no longer
			// holding.
			attackers.Clear();
		}
	}

	/// <summary>
	/// If not lying after a punch, or nobody holds it, it stands up just like TryReleaseGround.
	/// Otherwise it kicks the first attacker away or pushes the boss leg up.
	/// </summary>
	protected void ReleaseGround() {
		punch = 0;
		if(!punched || !hited || (attackers.Count==0 && boss_leg_attacker==null)) {
			EndEjected();
			EndHited();
			struck = false;
			anim.Play("LayDown", -1, char_name==Name.BOSS?0.85f:0.7f);
		} else {
			if(attackers.Count > 0) {
				Character c = attackers[0];
				ManagePunchSound(c);
				// Kick-back is 80% of ejection_combo_force with x turned to face dir_x; for
				// example (10, 5) facing left (dir_x -1) gives (-8, 4).
				Vector2 ej_force = ejection_combo_force*0.8f;
				ej_force.x *= dir_x;
				ManageScore(PlayerScore.ScoreType.KICK, c);

				c.HurtForce(ej_force);
				
				// The four named playable characters are pushed but take no ground_escape_damage.
				if(c.char_name!=Name.SERGEI && c.char_name!=Name.IVAN && c.char_name!=Name.NATASHA && c.char_name!=Name.BORIS) {
					c.Damage(ground_escape_damage);
				}
				// Only attackers[0] is kicked, but the whole list is emptied.
				attackers.Clear();
			} else if(boss_leg_attacker!=null) {
				PlaySound(Soundbank.kick_sound, Soundbank.Category.CHARACTER);
				ManageScore(PlayerScore.ScoreType.KICK);
				boss_leg_attacker.MoveUp(true);
				// Dropping the reference sends later releases to the stand-up branch.
				boss_leg_attacker = null;
			}
			// These two flags are cleared only on the kick branch; the stand-up branch relies on
			// EndEjected and EndHited.
			invulnerability = false;
			struck = false;
		}
	}

	protected void ReleaseCatched() {
		// Kept in a local because catcher_script is nulled further down while the catcher is still
		// being hurt.
		Character catcher = catcher_script;
		punch = 0;
		if(!catched) {
			EndCatched();
		} else {
			// Reception
			catcher.ResetGrab(false); // his hold (and a throw he started) let go before he is hurt
			ManagePunchSound(catcher);
			// Same 80% force, oriented by dir_x, as in ReleaseGround.
			Vector2 ej_force = ejection_combo_force*0.8f;
			ej_force.x *= dir_x;
			
			ManageScore(PlayerScore.ScoreType.KICK, catcher);
			catcher.HurtForce(ej_force);

			// As in ReleaseGround, the four named characters are pushed but not damaged.
			if(catcher.char_name!=Name.SERGEI && catcher.char_name!=Name.IVAN && catcher.char_name!=Name.NATASHA && catcher.char_name!=Name.BORIS) {
				catcher.Damage(ground_escape_damage);
			}
			// Launch

			catcher_script = null;
			// Caught ?
			catched = false;
			invulnerability = false;
			//Hurting ?
			struck = false;
			punched = ejected = false; // nor thrown
			// Ground ?
			hited = false;
			// Controls stay locked; EndReleaseCatched releases them once CanTakeDamage(null, true)
			// allows it.
			LockControls();
		}
	}

	/// <summary>
	/// Escape while held aloft: detaches from the catcher, lifts half a unit, sends the body upward
	/// at 6 and the ground box sideways at 3 in dir_x, and restores the initial gravity.
	/// catcher_script must be set.
	/// </summary>
	protected void ReleaseCatchedUp() {
		Vector2 pos = transform.position;

		catcher_script.ResetGrab(false);

		// The joint is disabled before the position change so the body is no longer tied to the
		// catcher when moved.
		joint.enabled = false;
		grounded = false;
		pos.y = transform.position.y+0.5f;

		transform.position = pos;

		body_rigidbody2D.velocity = new Vector2(0, 6);
		ground_box_rigidbody2D.velocity = new Vector2(dir_x*3, 0);
		body_rigidbody2D.gravityScale = initial_gravity;

		catcher_script = null;
		// Caught ?
		catched = false;
		invulnerability = false;
		//Hurting ?
		struck = false;
		// Ground ?
		hited = false;
	}

	protected void EndReleaseCatched() {
		if(CanTakeDamage(null, true)) ReleaseControls();
	}

	////////////////////////////////////// BLACK BELT 3RD PART GAS //////////////////////////////////////

	protected void LaunchStun() {
		if(punched || catched || hited || struck) return;
	}
	
	/// <summary>
	/// Damage scaling is exclusive: berserk uses berserk_damage_coeff, otherwise a perma-boost uses
	/// the low coefficient; for example stun_damage 10 with a coefficient of 1.5 gives 15.
	/// </summary>
	protected void Stun() {
		if(punched) return;
		// Controls are locked only on the ground.
		if(grounded) LockControls();

		float damage = stun_damage;
		if(berserk) {
			damage *= berserk_damage_coeff;
		} else if(HasPermaBoost()) {
			damage *= Global.low_berserk_damage_coeff;
		}

		// range is a shared field that Focus also overwrites.
		range = stun_range;
		MakeStun(range, damage, stun_time);

		// IsBoss7 swaps the stun for fear, with a roar sound and shake.
		if(IsBoss7()){
			Shake(CameraShake.ShakeType.ROAR);
			PlaySound(Soundbank.roar_sound, Soundbank.Category.CHARACTER);
		} else {
			Shake(CameraShake.ShakeType.STUN);
			PlaySound(Soundbank.stun_sound, Soundbank.Category.CHARACTER);
		}
	}

	/// <summary>
	/// Every enemy whose ground hitbox is inside the circle and that passes CanTakeDamage is
	/// stunned, or feared when IsBoss7, then scored and damaged. Focus also calls this with damage
	/// 0, so only the status effect applies.
	/// </summary>
	private void MakeStun(float range, float damage, float stun_time) {
		Vector2 pos = ground_box.transform.position;
		
		// 1 << layer builds a mask that selects just that layer.
		Collider2D[] cols = Physics2D.OverlapCircleAll(pos, range, 1 << LayerMask.NameToLayer("GroundHitbox"));
		
		Character c;

		foreach(Collider2D other in cols) {		
			if(other.gameObject.GetInstanceID() == ground_box.GetInstanceID()) continue;
			// Avoid to hit self
			if(!IsEnemy(other.gameObject)) continue;
			
			// The hitbox sits on a child object; the Character lives on the sibling named "Body".
			GameObject o = other.transform.parent.Find("Body").gameObject;
			c = o.GetComponent<Character>();

			if(c.CanTakeDamage(this, true)) {
				if(IsBoss7()){
					c.DoFeared(stun_time);
				} else {
					c.DoStunned(stun_time);
				}
				// Vibration and score are applied once per affected target.
				Vibrate(Vibration.Type.FOCUS);
				ManageScore(PlayerScore.ScoreType.STUN, c);
				c.Damage(damage);
			}
		}
	}
	
	////////////////////////////////////// BLACK BELT 1ST PART GAS //////////////////////////////////////

	protected void LaunchGas() {
		// Only prepares the attack; the poison is applied by Gas.
		LockControls();
		punch = 2;
	}

	protected void Gas() {
		if(punched || catched || hited || struck) return;

		LockControls();
		
		Vector2 pos = ground_box.transform.position;
		
		// Raycasting
		RaycastHit2D[] ray = Physics2D.BoxCastAll(pos, gas_range, 0, new Vector2(dir_x, 0), gas_range.x, 1 << LayerMask.NameToLayer("GroundHitbox"));

		// Avoid empty raycast
		if(ray.Length==0) return;

		foreach(RaycastHit2D hit in ray) {
			Collider2D col = hit.collider;

			// Avoid empty collider
			if(col==null) continue;
			
			if(col.gameObject.GetInstanceID() == ground_box.GetInstanceID()) continue;
			// Avoid to hit self

			Character char_script = col.transform.parent.GetComponentInChildren<Character>();
			char_script.DamagePoison(Global.conductor_poison_stats);
		}
		PlaySound(Soundbank.gas_sound, Soundbank.Category.CHARACTER);
		
		if(action_point.GetComponentInChildren<ParticleSystem>()!=null) {
			// The particle child is rotated 180 on x when facing left, and drawn one sorting order
			// above this sprite.
			action_point.transform.GetChild(0).localRotation = Quaternion.Euler(new Vector3(dir_x==1?0:180, 1, 1));
			action_point.GetComponentInChildren<ParticleSystem>().GetComponent<Renderer>().sortingOrder = sprite_renderer.sortingOrder+1;
			action_point.GetComponentInChildren<ParticleSystem>().Play();
		}
	}

	/// <summary>
	/// Ends the gas state: stops particles, clears punch and gives control back.
	/// </summary>
	protected void EndGas() {
		if(action_point.GetComponentInChildren<ParticleSystem>()!=null) {
			action_point.GetComponentInChildren<ParticleSystem>().Stop();
		}
		punch = 0;
		ReleaseControls();
	}

	////////////////////////////////////// STUN //////////////////////////////////////

	public void DoStunned(float delay) {
        // The coroutine runs on the stunned character, not the attacker.
        StartCoroutine(Stunned(delay));
    }

    public virtual IEnumerator Stunned(float delay) {
		// Bosses, airborne or caught characters, and those that cannot take damage ignore the
		// stun; otherwise the Hit pose from 0.75 is held for delay seconds.
		if(!CanTakeDamage(null, false) || !grounded || IsBoss() || catched) yield break;

    	stunned = true;
    	ResetCombo();
    	stunned = true;
    	LockControls();
    	anim.Play("Hit", -1, 0.75f);
        yield return new WaitForSeconds(delay);
    	EndStun();
    }
    

    ////////////////////////////////////// FEAR //////////////////////////////////////

	public void DoFeared(float delay) {
        StartCoroutine(Feared(delay));
    }

    /// <summary>
    /// Unlike Stunned there is no boss or catch check, and the weapon is dropped; players show
    /// Delirium, others Hit.
    /// </summary>
    protected IEnumerator Feared(float delay) {
		if(!CanTakeDamage(null, false) || !grounded) yield break;
		
    	feared = true;
    	ResetCombo();
		DropWeapon(true);
    	feared = true;
    	LockControls();
		if(IsPlayer()) {
    		anim.Play("Delirium", -1, 0.75f);
		} else {
    		anim.Play("Hit", -1, 0.75f);
		}
        yield return new WaitForSeconds(delay);
    	EndStun();
    }

    protected void EndStun() {
    	// Living bosses always return to Idle; players only when still in Delirium.
    	if(IsBoss() && current_life > 0) {
    		anim.Play("Idle", -1, 0f);
		} else if(IsPlayer() && anim_info.IsName("Delirium") && current_life > 0) {
    		anim.Play("Idle", -1, 0f);
    	}

    	// Controls are released only if a stun or fear is active. Both flags are cleared together,
    	// so the first of two overlapping coroutines to finish ends both.
    	if(!stunned && !feared) return;
    	
    	stunned = false;
    	feared = false;
    	ReleaseControls();
    }

    ////////////////////////////////////// CUT WEAPON //////////////////////////////////////

	protected void PunchVomit() {
		// Kick along a line from half a unit behind to kick_range ahead, against enemies and
		// destructibles; punch_lock_cooldown takes kick1_cooldown.
		LockControls();
		punch_lock_cooldown = kick1_cooldown;
		Vector2 pos = ground_box.transform.position;
		
		// Raycasting
		RaycastHit2D[] ray = Physics2D.LinecastAll(new Vector2(pos.x-dir_x*0.5f, pos.y), new Vector2(pos.x+dir_x*kick_range, pos.y), 1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Destructible"));

		Character target = null;
		Destructible destructible = null;

		foreach(RaycastHit2D hit in ray) {
			Collider2D col = hit.collider;

			// Avoid empty collider
			if(col==null) continue;
			
			if(col.gameObject.GetInstanceID() == ground_box.GetInstanceID()) continue;
			
			// Avoid to hit self
			if(col.tag == "Destructible") {	
				Destructible destr_script = col.GetComponent<Destructible>();
				if(destr_script.IsBreakable()) {
					if(destructible==null || (destructible!=null && (Vector2.Distance(ground_box.transform.position, destr_script.transform.position) < Vector2.Distance(ground_box.transform.position, destructible.transform.position)))) {
						destructible = destr_script;
					}
				}
				break;
			}
			
			if(!IsEnemy(col.gameObject)) continue;
			
			GameObject o = hit.collider.transform.parent.Find("Body").gameObject;
			// target is set before the CanTakeDamage check, so special becomes 1 whenever an enemy
			// was on the line.
			target = o.GetComponent<Character>();
			
			if(target.CanTakeDamage(this, true)) {
				target.HurtVomit(dir_x);
				Vibrate(Vibration.Type.KICK);
				target.PlaySound(Soundbank.kick_sound, Soundbank.Category.CHARACTER);

				ManageScore(PlayerScore.ScoreType.KICK, target);
				
				Shake(berserk?CameraShake.ShakeType.STRONG:CameraShake.ShakeType.NORMAL);
				target.Damage(kick_damage);
			}
		}
		// The whiff sound plays only when nothing was found.
		if(destructible==null && target==null) {
			PlaySound(Soundbank.wiff_kick_sound, Soundbank.Category.CHARACTER);
		} else if(destructible!=null) {
			ShakeAndVibrate(berserk?CameraShake.ShakeType.STRONG:CameraShake.ShakeType.NORMAL, Vibration.Type.KICK);
			destructible.PlaySound(Soundbank.hit_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
			destructible.SetDir(dir_x);
			destructible.TakeDamage(kick_damage, weapon!=null);
		}
		if(target !=null) {
			special = 1;
		}
		combo = punch = 0;
	}

	public void ResetPunch() {
		// A punch value of 2 survives while airborne.
		if(!grounded && punch==2) return;
		punch = 0;
	}

	////////////////////////////////////// FOCUS //////////////////////////////////////

	public bool LaunchFocus() {
    	// Refused when airborne, hit without invulnerability, dashing, slashing, jumping, already
    	// focusing, or when can_focus is off.
    	if(!grounded || ((hited || struck || punched) && !invulnerability) || dash!=0 || slash_speed!=0 || jump || focus || !can_focus) return false;
    	
    	LockControls();
		ReleaseControls();
    	// combo becomes -1 with a weapon that is neither a gun nor small, 0 otherwise.
    	combo = weapon!=null && !weapon.IsGun() && !weapon.IsSmall()?-1:0;
    	
		// A pending punch is cancelled; with none pending and a dead ground_punch_char, the ground
		// punch ends and focus does not start.
		if(punch > 0) {
    		punch = 0;
    	} else if(ground_punch_char != null && ground_punch_char.GetLife() == 0) {
			StartCoroutine(EndPunchGround(0));
			return false;			
		}
    	focus = true;

		return true;
    }

    protected void ChargeFocus() {
    	if(focus) {
			// punch -1 marks a ground punch (set by FocusGround and EndFocusGround) and becomes -2
			// when charged; any other value becomes 1.
			if(punch != -1) {
				punch = 1;
			} else {
				if(ground_punch_char != null && ground_punch_char.GetLife() == 0) {
					StartCoroutine(EndPunchGround(0));
					return;
				}
				punch = -2;
			}
    		focus_charged = true;
    	}
    }

    protected void Focus() {
    	if(dash!=0) return;
    	
    	// Leech uses focus_damage whatever the charge or weapon.
    	DamageLeech(focus_damage);
		LockControls();
		
		// Base damage is focus_damage when charged, else kick2_damage; pole and big weapons use
		// their damage_charge or damage instead, then the berserk or boost coefficient applies.
		float damage = (focus_charged?focus_damage:kick2_damage);
		if(weapon!=null && (weapon.type == Weapon.Type.POLE || weapon.IsBig())) {
			damage = (focus_charged?weapon.damage_charge:weapon.damage);
		}

		if(berserk) {
			damage *= berserk_damage_coeff;
		} else if(HasPermaBoost()) {
			damage *= Global.low_berserk_damage_coeff;
		}

    	// Reach is focus_range plus the weapon's range.
    	range = focus_range;
    	
    	if(weapon!=null) {
    		range += weapon.range;
    	}
    	
		Vector2 pos = ground_box.transform.position;

		// Cast count and vertical offset default to 3 and focus_decal_y; weapons supply their own
		// count and two-handed or big-gun offsets.
		int nb_cast = 3;
		float decal_y = Global.focus_decal_y;
		if(weapon != null) {
			nb_cast = weapon.nb_cast;

			if(weapon.type == Weapon.Type.BIG || weapon.type == Weapon.Type.BIG_CUT) {
				decal_y = Global.two_handed_decal_y;
			} else if(weapon.type == Weapon.Type.GUN_BIG) {
				decal_y = Global.shot_decal_y;
			}
		}
		
		// Raycasting
		List<RaycastHit2D> ray = ThrowRaycast(new Vector2(pos.x-dir_x*0.5f, pos.y), new Vector2(pos.x+dir_x*range, pos.y), 1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Destructible") | 1 << LayerMask.NameToLayer("Collectible"), nb_cast, decal_y);
		
		Character target = null;
		Destructible destructible = null;

		foreach(RaycastHit2D hit in ray) {
			Collider2D col = hit.collider;

			// Avoid empty collider
			if(col==null) continue;
			
			if(col.gameObject.GetInstanceID() == ground_box.GetInstanceID()) continue;

			// Avoid hit self
			if(col.tag == "Destructible") {
				Destructible destr_script = col.GetComponent<Destructible>();
				if(destr_script.IsBreakable()) {
					if(destructible==null || (destructible!=null && (Vector2.Distance(ground_box.transform.position, destr_script.transform.position) < Vector2.Distance(ground_box.transform.position, destructible.transform.position)))) {
						destructible = destr_script;
					}
				}
				break;
			}
			
			if(col.gameObject.tag == "Weapon") {
				CheckWeaponTouched(col.transform.parent.GetComponentInChildren<Weapon>());
				continue;
			}
			
			if(!IsEnemy(col.gameObject)) continue;
			
			GameObject o = hit.collider.transform.parent.Find("Body").gameObject;
			target = o.GetComponent<Character>();
			
			float distance_y = Mathf.Abs(transform.position.y-o.transform.position.y);
			float distance = Vector2.Distance(target.action_point.transform.position, transform.position);

			// Targets already punched are skipped unless bouncing or hard-punched.
			if(target.punched && !target.bounce && !target.hard_punched) continue;
			
			// Dashing targets are skipped unless small and airborne, or enemy-tagged while this
			// character holds a big weapon.
			if(target.dash!=0 && !(target.little_char && !target.grounded) && (!(target.IsEnemyTag() && weapon!=null && weapon.IsBig()))) continue;
			
			if(target.invincible) continue;
			// Needs a vertical gap of at most 3, or the target's action point within twice
			// punch_range.
			if(!(distance_y <= 3 || distance <= punch_range*2))	continue;

			// Ejection
			Vector2 ej_force = (target.grounded?ejection_focus_force:ejection_focus_air_force);
			
			// A BIG weapon against an ejected or hard-punched target uses its reception force;
			// other weapons use eject_focus, with x raised 20% on Boss3.
			if(weapon!=null && weapon.type == Weapon.Type.BIG && (target.ejected || target.hard_punched)) {
				ej_force = weapon.eject_focus_reception;
			} else if(weapon!=null) {
				ej_force = weapon.eject_focus;
				if(target.IsBoss3()) {
					ej_force.x *= 1.2f;
				}
			}
			
			if(berserk) {
				// With punch_tp set, berserk doubles x instead of using berserk_ejection_coeff.
				ej_force.x *= punch_tp?2:berserk_ejection_coeff;
			} else if(HasPermaBoost()) {
				ej_force.x *= Global.low_berserk_ejection_coeff;
			}
			
			// Uncharged hits keep 80%: (10, 6) becomes (8, 4.8) before dir_x orients x.
			if(!focus_charged) {
				ej_force.x *= 0.8f;
				ej_force.y *= 0.8f;
			}

			ej_force.x *= dir_x;

			// Falling
			FallDetectionZone fall = target.ground_box.transform.GetComponentInChildren<FallDetectionZone>();
			// The fall zone under the target records this character as the launcher.
			if(fall!=null) fall.SetLauncher(this);
			if(focus_charged) {
				target.LaunchEmitBlood(BloodEmitter.EmissionType.FOCUS);
				Vibrate(Vibration.Type.FOCUS);
				if(weapon!=null) {
					// The last argument tells the sound routine whether this already scaled damage
					// is lethal.
					ManageFocusWeaponSound(target, target.current_life <= damage);
					ManageScore(PlayerScore.ScoreType.FOCUS_WEAPON, target);
					if(weapon.type == Weapon.Type.BIG && !target.grounded) {
						ManageBonus(PlayerScore.BonusType.HOMERUN);
					}
					Shake(berserk?CameraShake.ShakeType.FOCUS_WEAPON_BERSERK:CameraShake.ShakeType.FOCUS_WEAPON);
				} else {
					ManageFocusSound(target, target.current_life <= damage);
					ManageScore(PlayerScore.ScoreType.FOCUS, target);		
					Shake(berserk?CameraShake.ShakeType.FOCUS_BERSERK:CameraShake.ShakeType.FOCUS);
				}
			} else {
				target.LaunchEmitBlood(BloodEmitter.EmissionType.WEAPON_BIG);
				Vibrate(Vibration.Type.KICK);
				if(weapon!=null) {
					ManageWeaponSound(target, target.current_life <= damage);
					ManageScore(PlayerScore.ScoreType.WEAPON, target);
					Shake(berserk?CameraShake.ShakeType.WEAPON_BIG_BERSERK:CameraShake.ShakeType.WEAPON_BIG);
				} else {
					ManagePunchSound(target, true, target.current_life <= damage);
					ManageScore(PlayerScore.ScoreType.KICK_2, target);
					Shake(berserk?CameraShake.ShakeType.STRONG:CameraShake.ShakeType.NORMAL);
				}
			}
			
			// While berserk with the WHITE_RUSSIAN syringe, a charged hit that would kill a
			// non-boss, non-player, non-ally target stuns everything nearby with zero damage and
			// explodes the target instead of hurting it.
			if(focus_charged && !target.IsBoss() && !target.IsPlayer() && (target.GetLife() <= damage && (berserk && target.type!=Global.Tags.ally) && player_script!=null && player_script.syringue.type == Syringue.Type.WHITE_RUSSIAN)) {
				MakeStun(Global.explosion_stun_range, 0, Global.explosion_stun_time);
				target.ExplodeWithWeapon(dir_x, true, true);
			} else {
				if(focus_charged) {
					target.HurtFocus(ej_force);
				} else {
					target.HurtHard(ej_force);
				}
				target.Damage(damage);
			}
			
			// Weapon wear is applied once per target hit.
			if(weapon!=null) {
				if(focus_charged) {
					weapon.TakeFocusDamage();
				} else {
					weapon.TakeDamage();
				}
			}
			if(leech_life > 0) {
				AddLife(leech_life);
			}
		}
		if(destructible == null && target==null) {
			PlaySound(Soundbank.wiff_focus_sound, Soundbank.Category.CHARACTER, char_name);
		} else if(destructible!=null) {
			// Destructibles always take focus_damage, charged or not.
			if(weapon!=null) {
				weapon.PlaySound(Soundbank.focus_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
				weapon.TakeDamage();
			}
			ShakeAndVibrate(berserk?CameraShake.ShakeType.FOCUS_BERSERK:CameraShake.ShakeType.FOCUS, Vibration.Type.FOCUS);
			destructible.PlaySound(Soundbank.hit_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
			destructible.SetDir(dir_x);
			destructible.TakeDamage(focus_damage, weapon!=null);
		}
	}

	protected void FocusGround() {
		if(struck || punched || catched || dash!=0) {
			StartCoroutine(EndPunchGround(0));
			return;
		}
		
		if(dash!=0) return;
		// punch -1 marks the ground punch in progress for ChargeFocus and DoEndFocus.
		punch = -1;

		Vector2 pos = ground_box.transform.position;

		Vector2 start_pos = new Vector2(pos.x-0.5f*dir_x, pos.y);
		
		RaycastHit2D[] ray = Physics2D.LinecastAll(start_pos, new Vector2(pos.x+dir_x*punch_range, pos.y), 1 << LayerMask.NameToLayer("GroundHitbox"));

		Collider2D col = null;
		GameObject o = null;
		Character target = null;

		foreach(RaycastHit2D hit in ray) {
			col = hit.collider;
			
			// Avoid empty collider
			if(col == null || !IsEnemy(col.gameObject, true) || col.gameObject.GetInstanceID() == ground_box.GetInstanceID()) continue;
			// Avoid hit self
			
			o = col.gameObject.transform.parent.FindChild("Body").gameObject;
			target = o.GetComponent<Character>();
			
			// Stops on the current ground_punch_char; otherwise target is the last enemy seen on
			// the line.
			if(ground_punch_char!=null && target.GetInstanceID() == ground_punch_char.GetInstanceID()) break;
		}
		
		if(o==null) {
			PlaySound(Soundbank.wiff_punch_sound, Soundbank.Category.CHARACTER);
			StartCoroutine(EndPunchGround(0));
			return;
		}
		
		// Only a target lying down after a punch and still alive can be hit.
		if(!target.grounded || !target.punched || !target.hited || target.GetLife() <= 0) {
			StartCoroutine(EndPunchGround(0));
			return;
		}
		
		Vector2 target_pos = target.ground_box.transform.position;

		// In lying or blocking animations the grab action point is used instead of the ground box,
		// then raised 0.2.
		if(target.anim_info.IsName("LayDown") || target.anim_info.IsName("HitGrounded") || target.anim_info.IsName("BlockGroundPunch")) {
			target_pos = target.action_point_grab.transform.position;
		}
		target_pos.y += 0.2f;

		enemy_ground_pos = target_pos;
		Vector3 screenPos = Camera.main.WorldToViewportPoint(target.transform.position);
		// Within 5% of either screen edge, the x of this character is kept, so the stored point
		// does not move toward the border.
		if(screenPos.x < 0.05 || screenPos.x > 0.95) {
			enemy_ground_pos.x = ground_box.transform.position.x;
		}
		target.HurtGround();

		if(focus_charged) {
			ShakeAndVibrate(berserk?CameraShake.ShakeType.FOCUS_GROUND_BERSERK:CameraShake.ShakeType.FOCUS_GROUND, Vibration.Type.FOCUS);
		} else {
			ShakeAndVibrate(berserk?CameraShake.ShakeType.PUNCH_GROUND_BERSERK:CameraShake.ShakeType.PUNCH_GROUND, Vibration.Type.KICK);
		}
		

		// Uncharged damage averages focus and ground punch damage, e.g. 20 and 10 give 15; pole
		// and big weapons use damage_charge when charged, else the mean of damage and
		// damage_charge.
		float damage = focus_charged?focus_damage:(focus_damage+punch_ground_damage)/2;
		if(focus_charged) {
			if(weapon!=null && (weapon.type == Weapon.Type.POLE || weapon.IsBig())) {
				damage = weapon.damage_charge;
				ManageFocusWeaponSound(target, target.current_life <= damage);
				weapon.TakeDamage();
				ManageScore(PlayerScore.ScoreType.FOCUS_WEAPON, target);
			} else {
				ManageFocusSound(target, target.current_life <= damage);
				if(target.GetLife() <= damage) {
					target.PlaySound(Soundbank.blood_focus_ground_sound, Soundbank.Category.GLOBAL);
				}
				ManageScore(PlayerScore.ScoreType.FOCUS_GROUND, target);
			}
			target.LaunchEmitBlood(BloodEmitter.EmissionType.FOCUS_GROUND);
		} else {
			if(weapon!=null && (weapon.type == Weapon.Type.POLE || weapon.IsBig())) {
				damage = (weapon.damage+weapon.damage_charge)/2;
				ManageWeaponSound(target, target.current_life <= damage);
				weapon.TakeDamage();
				ManageScore(PlayerScore.ScoreType.WEAPON, target);
			} else {
				ManagePunchSound(target, true, target.current_life <= damage);
				ManageScore(PlayerScore.ScoreType.PUNCH_GROUND, target);
			}
			target.LaunchEmitBlood(BloodEmitter.EmissionType.PUNCH_GROUND);
		}
		
		// The lethality check uses damage before berserk scaling; a killing blow ends the ground
		// punch after 0.2 seconds.
		if(target.current_life > 0 && target.current_life-damage <=0) {
			StartCoroutine(EndPunchGround(0.2f));
		}
		
		if(berserk) {
			damage *= berserk_damage_coeff;
		} else if(HasPermaBoost()) {
			damage *= Global.low_berserk_damage_coeff;
		}
		
		target.Damage(new Vector2 (damage, focus_charged?4:0));
		if(leech_life > 0) {
			AddLife(leech_life);
		}
	}

	public void ValidateFocus() {
		// Confirms the focus with punch 2 and a whiff sound from the weapon or the character.
		punch = 2;
		if(weapon!=null) {
			weapon.PlaySound(Soundbank.wiff_focus_sound, Soundbank.Category.CHARACTER, char_name);
		} else {
			PlaySound(Soundbank.wiff_punch_sound, Soundbank.Category.CHARACTER);
		}
	}

	public void EndFocus() {
		DoEndFocus();
	}

	public void EndFocusGround() {
		DoEndFocus();
		// Overrides what DoEndFocus set: punch -1, and combo -1 with a weapon or 1 without.
		punch = -1;
		combo = weapon!=null?-1:1;
	}

	protected virtual void DoEndFocus() {
		EndFocusCharged();
		CheckWeapon();
		
		// A negative punch with a ground target chains into another ground punch; otherwise state
		// is reset and the target's attackers list is cleared.
		if(punch <0 && ground_punch_char!=null) {
			LaunchPunchGround(ground_punch_char, false, true);
		} else {
			combo = 0;
			punch = 0;			
			if(ground_punch_char!=null) {
				ground_punch_char.attackers.Clear();
				ground_punch_char = null;
			}
		}
		
		// Reset to zero whichever branch ran.
		enemy_ground_pos = Vector2.zero;
		ReleaseControls();
	}

	public void EndFocusCharged() {
		focus = false;
		focus_charged = false;
		slashing = false;
	}
    
    ////////////////////////////////////// FATALITY //////////////////////////////////////
   
    protected IEnumerator LaunchFatality() {
    	// Without a grabbed character the grab ends; an active fatality stops a second one.
    	if(grab_char_script == null) {
    		EndGrab();
    		yield break;
    	}
    	if(fatality_on) yield break;

    	invincible = true;
    	char_fatality = grab_char_script;
    	
    	LockControls();
    	char_fatality.LockControls();

    	// While another fatality plays, this one freezes in GrabHold at speed 0 and waits until
    	// none is playing.
    	if(GameManager.IsPlayingFatality()) {
    		anim.Play("GrabHold", -1, 0f);
    		anim.speed = 0f;
    	}

    	yield return new WaitForEndOfFrame();
    	
    	char_fatality.EjectArmor();
    	
    	while(GameManager.IsPlayingFatality() || fatality_on) {
    		yield return new WaitForEndOfFrame();
    	}

    	// The flag is set only after the wait, so the wait loop above ends before it.
    	fatality_on = true;
    	anim.speed = 1f;
    	
    	if(player_script!=null) player_script.trail_effect.DeactiveTrail();

    	anim.Play("Fatality", -1, 0f);

    	Transform target = char_fatality.ground_box.transform;
    	
    	Vector3 pos = action_point_grab.transform.position;

    	// Both the victim's body and its ground box are moved onto the grab point.
    	char_fatality.transform.position = pos;
    	target.position = pos;

    	char_fatality.TakeFatality(this);
    	// With the MOSCOW_MULE syringe the fatality camera and global activation are skipped, and
    	// berserk_time grows by fatality_drug_bonus instead.
    	if(player_script==null || player_script.syringue==null || player_script.syringue.type != Syringue.Type.MOSCOW_MULE) {
    		GameManager.camera_zoom.ActiveFatality(this);
			GameManager.ActiveFatality();
		}

    	// Only the four named characters get a fatality sound.
    	if(char_name == Character.Name.SERGEI) {
    		char_fatality.PlaySound(Soundbank.fatality_sergei_sound, Soundbank.Category.CHARACTER);
    	} else if(char_name == Character.Name.IVAN) {
    		char_fatality.PlaySound(Soundbank.fatality_ivan_sound, Soundbank.Category.CHARACTER);
    	} else if(char_name == Character.Name.NATASHA) {
    		char_fatality.PlaySound(Soundbank.fatality_natasha_sound, Soundbank.Category.CHARACTER);
    	} else if(char_name == Character.Name.BORIS) {
    		char_fatality.PlaySound(Soundbank.fatality_boris_sound, Soundbank.Category.CHARACTER);
    	}

    	if(player_script!=null && player_script.syringue!=null && player_script.syringue.type == Syringue.Type.MOSCOW_MULE) {
    		player_script.berserk_time += Global.fatality_drug_bonus;
    	}
    }
    
}
