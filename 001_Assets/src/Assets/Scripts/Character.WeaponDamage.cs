/*
 * Resolves what fights do to a character's body, weapon and life: timed and ground ejections with
 * a short tumble, the dash tackle that hands off to ground punches, picking up, swapping, breaking
 * and throwing weapons, and the special shot. IsEnemy decides hostility from tags and global
 * modes. CanTakeDamage decides whether a hit may land, and Damage applies it and returns a code
 * for the layer or fatality reached. Many steps set shared flags such as pick, throwing, dash,
 * tackling and ejected and lock controls, expecting EndPick, EndThrowWeapon, EndTackle or
 * EndEjected to undo them later.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Rewired;

public partial class Character : MonoBehaviour, HasAudioManager {
	/// <summary>
	/// Turns the body upside down for upward pushes or when no grounded catcher holds it, then
	/// freezes with the pending velocity kept in last_speed. After the same delay it ejects and
	/// damages, so the hit lands after the freeze and the Damage result is discarded.
	/// </summary>
	protected IEnumerator EjectionFreeze(Vector2 force, float time, float damage) {
		bool catcher_grounded = catcher_script != null && catcher_script.grounded;

		if (force.y > 0 || !catcher_grounded) {
			Vector3 current_rotation = this.transform.rotation.eulerAngles;
			// Facing left gives -180; eulerAngles reports that as 180, the value EndEjected tests.
			current_rotation.z = 180 * dir_x;
			this.transform.rotation = Quaternion.Euler(current_rotation);
		}

		this.last_speed = force;
		this.Freeze(time);

		yield return new WaitForSeconds(time);

		this.Ejection(force);

		this.Damage(damage);
	}

	public void EjectionGround(Vector2 force) {

		// Armored or unfallable characters are not knocked down: they get a hit sound plus a hurt
		// or a body shake, and the method returns before any ejection.
		if (this.has_helmet_armor || !this.can_fall) {
			this.ManagePunchSound(this, true);

			if(this.IsCRS()) {
				this.Hurt(force, true);

				if (this.enemy_script != null) {
					// The side passed is opposite to the push, e.g. force.x = 6 gives -1, the side
					// the hit came from.
					this.enemy_script.CheckBlocking(-(int)Mathf.Sign(force.x));
					this.enemy_script.CheckHelmetArmor(-(int)Mathf.Sign(force.x));
				}
			} else {
				this.VibrateBody();
			}

			this.hard_punched = false;

			return;
		}

		this.DropWeapon();
		this.CheckHelmet();
		this.anim.Play("Ejected", -1, 0);

		Ejection(force);

		this.ejected = true;

		Vector2 pos = (Vector2)this.ground_box.transform.position;
		// The body is lifted 1 unit for small characters and 1.5 for others, and transform and
		// ground box move to the same point so they start the flight together.
		pos.y += this.little_char ? 1f : 1.5f;

		this.transform.position = this.ground_box.transform.position = pos;

		// Mathf.Sign returns 1 for zero, so a push with force.x = 0 turns a left-facing character
		// right.
		if (this.dir_x != Mathf.Sign(force.x)) {
			this.DoFlip();
		}

		// The handle keeps at most one tumble running; small characters never tumble.
		if (!this.little_char && this.coroutine_ejection_ground_rotation == null) {
			this.coroutine_ejection_ground_rotation = StartCoroutine(this.DoEjectionGroundRotation());
		}
	}

	/// <summary>
	/// Tumbles in 0.15 second steps, z = 0, then 270 * dir_x, then 180 * dir_x, stopping early once
	/// landed or no longer punched. Each exit clears the handle so a later ejection can start
	/// another tumble.
	/// </summary>
	private IEnumerator DoEjectionGroundRotation() {
		Vector3 current_rotation = this.transform.rotation.eulerAngles;

		current_rotation.z = 0;
		this.transform.rotation = Quaternion.Euler(current_rotation);
		this.ejected = true;

		yield return new WaitForSeconds(0.15f);

		if(this.grounded || this.punched == false) {
			this.coroutine_ejection_ground_rotation = null;
			yield break;
		}

		current_rotation.z = 270 * dir_x;
		this.transform.rotation = Quaternion.Euler(current_rotation);
		this.ejected = true;

		yield return new WaitForSeconds(0.15f);

		if(this.grounded || this.punched == false) {
			this.coroutine_ejection_ground_rotation = null;
			yield break;
		}

		current_rotation.z = 180 * dir_x;
		this.transform.rotation = Quaternion.Euler(current_rotation);
		this.ejected = true;
		this.coroutine_ejection_ground_rotation = null;
	}

	public void ForceEjected() {
		// Disabling the joint while clearing grounded frees the body; ejected and punched both let
		// CanTakeDamage treat it as a launched body.
		joint.enabled = this.grounded = false;

		this.anim.Play("Ejected");

		this.ejected = punched = true;
	}

	/// <summary>
	/// A pending next_pos teleport is applied once and cleared, a body left upside down is flipped,
	/// and z is set back to 0 last.
	/// </summary>
	protected void EndEjected() {
		this.ejected = false;

		if (this.punched) {
			this.punch = this.combo = 0;
		}

		if (this.next_pos != Vector2.zero) {
			this.transform.position = this.next_pos;
			this.next_pos = Vector2.zero;
		}

		if (this.transform.rotation.eulerAngles.z == 180f) {
			this.DoFlip();
		}

		Vector3 new_rotation = this.transform.rotation.eulerAngles;
		if (new_rotation.z == 180f) {
			this.DoFlip();
		}

		new_rotation.z = 0;
		this.transform.rotation = Quaternion.Euler(new_rotation);
	}

	protected void LaunchTackle() {
		// Needs can_tackle, no hit stun or focus, and an active dash or a run; a refusal clears
		// dash and grab so no half state remains.
		if (!this.can_tackle || this.punched || this.focus || (this.dash != 1 && !this.run)) {
			this.dash = 0;
			this.grab = false;
			return;
		}

		this.current_dash = new Vector2(dash_speed.x * dir_x, 0);
		this.dash = 1;

		StartCoroutine(this.CancelRun(0.1f));
		this.move = Vector2.zero;
		this.grab = true;
		this.PlaySound(Soundbank.grab_sound, Soundbank.Category.CHARACTER);
	}

	protected void TackleHit() {
		Vector2 from = (Vector2)this.ground_box.transform.position;
		// Casts forward from the feet by punch_range against ground hitboxes only.
		RaycastHit2D[] hits = Physics2D.LinecastAll(from, new Vector2(from.x + this.dir_x * this.punch_range, from.y),  1 << LayerMask.NameToLayer("GroundHitbox"));

		foreach(RaycastHit2D hit in hits) {
			Collider2D collider = hit.collider;
			if (collider == null || !this.IsEnemy(collider.gameObject, true) || collider.gameObject.GetInstanceID() == ground_box.GetInstanceID()) {
				continue;
			}

			// Reaches the target's Character through the sibling named Body under the hit's
			// parent.
			GameObject child = collider.gameObject.transform.parent.FindChild("Body").gameObject;
			Character char_script = child.GetComponent<Character>();
			if (char_script != null && char_script.CanTakeDamage(this) && !char_script.ejected) {
				// Targets qualify when grounded or when their body is within 2 units of their
				// ground box, i.e. only slightly airborne.
				if (char_script.grounded || Vector2.Distance((Vector2)char_script.ground_box.transform.position, (Vector2)char_script.transform.position) < 2) {
					if (char_script.can_fall) {
						// StartCoroutine runs Tackle up to its first yield at once, so tackling is
						// set and the score counted before the lines below clear tackling and call
						// EndTackle.
						StartCoroutine(this.Tackle(char_script));
						char_script.sprite_renderer.sortingOrder = this.sprite_renderer.sortingOrder + 1;

						Vector2 tackle_force = this.ejection_tackle_force;
						tackle_force.x *= this.dir_x;
						if (char_script.grounded) {
							char_script.Eject(new Vector2(10 * this.dir_x, 1), true);
						}

						// Slide speed grows with distance: a target 1.5 units away gives 8 + 4.5 =
						// 12.5, signed by facing, and EndTackle keeps it because it is non-zero.
						this.slash_speed = this.dir_x * (8 + Vector2.Distance((Vector2)char_script.ground_box.transform.position, from) * 3);
						this.Vibrate(Vibration.Type.TACKLE);
					}

					// Runs for any qualifying target, even one that cannot fall, so the first
					// match always ends the tackle and the loop.
					this.StopCoroutine("Tackle");

					if (this.enemy_script != null) {
						this.enemy_script.PreparePunchGround();
					}

					this.tackling = false;
					this.EndTackle();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Scores the tackle, ends the dash after 0.08 seconds and starts a first ground punch. One
	/// frame later it releases the tackle and either ends the ground punch, if the target is gone
	/// or dead, or starts the follow-up with the target drawn above.
	/// </summary>
	protected IEnumerator Tackle(Character enemy_ground) {
		this.tackling = true;

		this.ManageScore(PlayerScore.ScoreType.TACKLE);

		yield return new WaitForSeconds(0.08f);

		this.grab = false;
		this.EndDash();

		this.LaunchPunchGround(enemy_ground, false, false);

		if (this.IsDog()) {
			this.PlaySound(Soundbank.charge_sound, this.audio_manager.category, this.char_name, true);
			if (Random.Range(0f, 1f) > 0.3f) {
				this.PlaySound(Soundbank.vx_charge_sound, this.audio_manager.category, this.char_name, true);
			}
		}

		yield return new WaitForEndOfFrame();

		this.tackling = false;
		this.EndTackle();

		if (enemy_ground == null || enemy_ground.GetLife() == 0) {
			this.StartCoroutine(this.EndPunchGround(0f));
			yield break;
		}

		enemy_ground.sprite_renderer.sortingOrder = this.sprite_renderer.sortingOrder + 1;

		this.LaunchPunchGround(enemy_ground, false, true);
	}

	protected void EndTackle() {
		// Does nothing while Tackle holds tackling, so the tackle is not cut short.
		if (this.tackling) {
			return;
		}

		if (this.slash_speed == 0) {
			// With no slide set one is derived from velocity: dash_speed.x 20, speed.x 1 and
			// leftward motion give -1 * 20 * 1 * 0.25 = -5; zero velocity counts as rightward.
			this.slash_speed = Mathf.Sign(this.ground_box_rigidbody2D.velocity.x) * this.dash_speed.x * this.speed.x * 0.25f;
		}

		this.dash = 0;
		this.grab = false;

		this.Move(0, 0, 1);

		this.ReleaseControls();
	}

	public Weapon PickWeapon(bool do_sync = true) {
		if (this.punched || this.hited) {
			return null;
		}

		Vector2 from = (Vector2)this.ground_box.transform.position;
		// An overlap test at the feet (distance 0) with a box of full ground width and half height
		// on the Collectible layer; the count is capped by the weapon_hit buffer.
		int hit_count = Physics2D.BoxCastNonAlloc(from, new Vector2(Global.ground_box_collider_size.x, Global.ground_box_collider_size.y * 0.5f), 0f, Vector2.right, weapon_hit, 0, 1 << LayerMask.NameToLayer("Collectible"));

		if (hit_count > 0) {
			for (int i = 0; i < hit_count; i++) {
				Weapon w = weapon_hit[i].collider.transform.parent.GetComponentInChildren<Weapon>();

				// The first free weapon decides: an enemy that cannot take its type, or a bot
				// meeting an indestructible one, gets null without later hits being tried.
				if (w != null && w.IsFree(this)) {
					if (this.enemy_script != null) {
						if (!this.enemy_script.CanTakeWeapon(w.type)) {
							return null;
						}
					}

					if (this.player_script != null) {
						if (this.player_script.is_bot && w.indestructible) {
							return null;
						}
					}

					// SetTaker only reserves the weapon; TakeWeapon finishes with SetOwner, while
					// pick and locked controls hold the character until EndPick or a failed
					// TakeWeapon release them.
					w.SetTaker(this);
					this.pick = true;
					this.EndSpecial();
					this.LockControls();
					w.ChangeShadowType(this.shadow_maker.shadow_reflection);

					return w;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Enters the pick state without reserving anything, so TakeWeapon finds the held weapon owned
	/// here and puts it down.
	/// </summary>
	public void PutWeaponDown() {
		this.pick = true;
		this.EndSpecial();
		this.LockControls();
	}

	/// <summary>
	/// An owned weapon is put down; a missing or taken one drops this character's reservation and
	/// ends the pick; otherwise ownership is claimed.
	/// </summary>
	protected void TakeWeapon() {
		if (this.weapon != null && this.weapon.GetOwner() == this) {
			this.weapon.PutDown();
			this.weapon = null;
			this.AnimateWeapon();
			return;
		}

		if (this.weapon == null ||
			!this.weapon.IsFree(this)) {
			if (this.weapon != null && this.weapon.GetTaker() == this) {
				this.weapon.SetTaker(null);
			}

			this.weapon = null;

			this.pick = false;
			this.AnimateWeapon();
			this.ReleaseControls();
            return;
        }

		this.weapon.SetOwner(this);
	}

	protected void EndPick() {
		this.pick = false;
		this.CheckWeapon();
		this.ReleaseControls();
	}

	/// <summary>
	/// ForceReleaseWeapon switches to this weapon.
	/// </summary>
	public void PrepareTakeWeapon(Weapon w) {
		this.prepared_weapon = w;
	}

	protected void ForceTakeWeapon(Weapon w) {
		// Focus and combo are cancelled only when no slide is running.
		if (this.slash_speed == 0) {
			this.focus = false;
			if (this.combo > 0) {
				this.combo = 0;
			}
		}
		if (this.player_script != null) {
			// WeaponBreak runs on every call, also when w is null.
			player_script.WeaponBreak();
		}
		this.weapon = w;
		if (this.shadow_maker != null && this.weapon != null) {
			this.weapon.ChangeShadowType(this.shadow_maker.shadow_reflection);
		}
		this.AnimateWeapon();
		// Losing the weapon mid armed ground punch restarts the unarmed one from its first frame.
		if (w == null && this.anim_info.IsName("PunchGroundWeapon")) {
			this.anim.Play("PunchGround", -1, 0);
		}
	}

	protected void ReleaseWeapon() {
		if (this.weapon != null) {
			this.weapon.Release(true);
			this.weapon = null;
			this.AnimateWeapon();
		}
	}

	protected void CheckWeapon() {
		if (this.weapon != null && this.weapon.GetLife() <= 0) {
			this.ForceReleaseWeapon();
		} else {
			AnimateWeapon();
		}
	}

	/// <summary>
	/// Swaps in the prepared weapon, or null, and clears it. With punch at 0 or above the combo
	/// resets; otherwise a ground-punch victim at zero life is finished and the ground punch ended,
	/// while a living one gets the next ground punch.
	/// </summary>
	protected void ForceReleaseWeapon() {
		if (this.weapon != null) {
			this.weapon.Release(true);
		}

		this.ForceTakeWeapon(this.prepared_weapon);
		this.prepared_weapon = null;
		AnimateWeapon();

		if (this.punch >= 0) {
			this.punch = this.combo = 0;
		} else if (this.ground_punch_char != null) {
			if (this.ground_punch_char.GetLife() <= 0) {
				this.ground_punch_char.struck = false;
				if (this.ground_punch_char.IsEnemyTag()) {
					this.ground_punch_char.body_vibration_time = 0;
					this.ground_punch_char.DoDeath(false);
				}

				this.StartCoroutine(this.EndPunchGround(0));
			} else {
				this.LaunchPunchGround(this.ground_punch_char, false, true);
			}
		}

		this.ReleaseControls();
	}

	public void LaunchThrowWeapon() {
		if (this.weapon == null || punched || this.throwing != 0 || this.pick) {
			return;
		}

		this.LockControls();

		// -2 marks an upward throw: vertical past joystick_cap with horizontal inside the dead
		// zone, e.g. cap 0.5, vertical 0.8, horizontal 0.1; anything else, or no player_script,
		// gives -1.
		if (this.player_script != null && this.player_script.vertical > Global.joystick_cap && this.player_script.horizontal < Global.joystick_cap && this.player_script.horizontal > -Global.joystick_cap) {
			this.throwing = -2;
		} else {
			this.throwing = -1;
		}
	}

	/// <summary>
	/// Waits to the frame end and stops if the weapon is gone by then.
	/// </summary>
	protected IEnumerator ThrowWeapon() {
		yield return new WaitForEndOfFrame();

		if (this.weapon == null) {
			yield break;
		}

		this.weapon_thrown = this.weapon;
		DamageLeech(this.throw_damage);

		if (this.throwing == -2) {
			// Upward throws drift 1.5 sideways for big weapons and big guns, 0.5 otherwise, with
			// 14 upward; weapon_thrown is not kept for them.
			this.weapon.ThrowUp(dir_x, new Vector2(dir_x * (this.weapon.IsBig() || this.weapon.IsBigGun() ? 1.5f : 0.5f), 14f));
			this.weapon_thrown = null;
		} else if (this.enemy_script != null && this.enemy_script.ai_type == AI.Type.CRS) {
			// CRS throws use random force: in Level 6-2 always leftward whatever the facing,
			// elsewhere 16 to 20 along the facing on a low 2 to 3 arc.
			if (GameManager.current_scene == "Level 6-2") {
				this.weapon.ThrowWithForce(new Vector2(Random.Range(-16f, -12f), Random.Range(12f, 14f)));
			} else {
				this.weapon.ThrowWithForce(new Vector2(Random.Range(16 * this.dir_x, 20 * this.dir_x), Random.Range(2f, 3f)));
			}
		} else {
			this.weapon.Throw(this.dir_x);
		}

		// The throw sound plays only for weapons with an audio category.
		if (this.weapon.audio_manager.category != Soundbank.Category.NONE) {
			this.weapon.PlaySound(Soundbank.throw_sound, Soundbank.Category.CHARACTER, this.char_name);
		}

		this.weapon = null;
		this.ManageScore(PlayerScore.ScoreType.THROW_WEAPON);
	}

	protected void EndThrowWeapon() {
		this.throwing = 0;
		this.AnimateWeapon();
		this.ResetCombo();
		this.ReleaseControls();
	}

	public void EndSampled() {
		this.sampled = false;
		this.struck = false;
		this.hited = false;

		// Controls return only to a character that is alive and not knocked down.
		if (!this.punched && this.current_life > 0) {
			this.ReleaseControls();
		}
	}

	protected void CheckShoot() {
		this.EndSpecial();

		if (GameManager.IsPlayerWaiting() || GameManager.IsPlayingFatality() || GameManager.boss_death) {
			return;
		}

		Vector3 viewport = Camera.main.WorldToViewportPoint(this.ground_box.transform.position);

		// Within 5% of either screen edge the Special animation jumps to 95% and no shot fires.
		if (viewport.x < 0.05 || viewport.x > 0.95) {
			this.anim.Play("Special", -1, 0.95f);
			return;
		}

		this.LockControls();

		Vector2 from = new Vector2(this.ground_box.transform.position.x + this.dir_x, this.ground_box.transform.position.y);
		// Scans 20 units forward, starting one unit ahead of the feet, on ground hitboxes.
		RaycastHit2D[] hits = Physics2D.LinecastAll(from, new Vector2(from.x + this.dir_x * 20, from.y),  1 << LayerMask.NameToLayer("GroundHitbox"));

		// This local hides the enemy_script field within this method.
		Character enemy_script = null;
		bool found_enemy = false;

		foreach(RaycastHit2D hit in hits) {
			Collider2D collider = hit.collider;
			if (collider == null || collider.gameObject.GetInstanceID() == ground_box.GetInstanceID()) {
				continue;
			}

			Character char_script = collider.transform.parent.GetComponentInChildren<Character>();
			// Bosses, dead, airborne, knocked-down and mid-special characters cannot be shot.
			if (char_script == null || char_script.char_name == Character.Name.BOSS || char_script.GetLife() == 0 || !char_script.grounded || char_script.punched || char_script.special != 0) {
				continue;
			}

			// The first eligible character is kept as target even if not hostile; the shot fires
			// at it once any eligible character on the line passes IsEnemy.
			if (enemy_script == null) {
				enemy_script = char_script;
			}

			if (this.IsEnemy(collider.gameObject)) {
				found_enemy = true;
				break;
			}
		}

		if (found_enemy) {
			this.Shoot(enemy_script);
		}
	}

	protected void Shoot(Character char_script) {
		this.LockControls();

		if (this.special_fx != null) {
			GameObject special_object = (GameObject)Instantiate(special_fx, action_point.transform.position, Quaternion.Euler(Vector3.zero));
			special_object.GetComponent<SpriteRenderer>().sortingOrder = sprite_renderer.sortingOrder + 1;
			if (dir_x == -1) {
				special_object.transform.localScale = new Vector3(-1f, 1f, 1f);
                    }
		}
		// A target facing the same way is hit in the back, so its helmet armor is removed first
		// and cannot zero the Damage below.
		if (this.dir_x == char_script.dir_x) {
			char_script.has_helmet_armor = false;
		}
		char_script.LaunchEmitBlood(BloodEmitter.EmissionType.WEAPON_BIG);
		char_script.HurtBig(new Vector2(this.ejection_focus_force.x * dir_x, this.ejection_focus_force.y));
		char_script.Damage(this.focus_damage);
		this.PlaySound(Soundbank.shot_sound, Soundbank.Category.REVOLVER);
		// Berserk shooters use the heavier shake.
		this.Shake(this.berserk ? CameraShake.ShakeType.BOSS_REVOLVER : CameraShake.ShakeType.PUNCH_WEAK);

		this.focus = true;
		this.EndSpecial();
	}

	public void EndSpecial() {
		this.special = 0;
	}

	protected IEnumerator ResetAnimatorSpeed() {
		yield return new WaitForSeconds(2f);
		this.anim.speed = 1f;
	}

	public bool IsPlayer() {
		return this.char_name == Character.Name.SERGEI || this.char_name == Character.Name.IVAN || this.char_name == Character.Name.NATASHA || this.char_name == Character.Name.BORIS;
	}

	public bool IsEnemyTag() {
		return this.char_name == Character.Name.IA_DEFAULT || this.char_name == Character.Name.IA_LIGHT || this.char_name == Character.Name.IA_STRONG;
	}

	protected bool IsEnemy(GameObject go, bool ignore = false) {
		// A character named BOSS treats every object as hostile.
		if (char_name == Character.Name.BOSS) {
			return true;
		}

		string go_tag = go.tag;

		// Same tag is friendly unless berserk or neutral, or friendly fire or versus is on; e.g.
		// two enemies with both modes off are never hostile.
		if (type == go.tag && type != Global.Tags.berserk && type != Global.Tags.neutral && !Toolbox.friendly_fire && !GameManager.versus) {
			return false;
		}

		if ((type == Global.Tags.player && go_tag == Global.Tags.ally) ||
		    (type == Global.Tags.ally && go_tag == Global.Tags.player)) {
			if (!Toolbox.friendly_fire) {
				return false;
			}
		}

		if (type == Global.Tags.player) {
			if (GameManager.versus) {
				return true;
			}

			if (Toolbox.friendly_fire) {
				return true;
			}

			return go_tag == Global.Tags.enemy || go_tag == Global.Tags.berserk || go_tag == Global.Tags.neutral || go_tag == Global.Tags.passive;
		} else if (type == Global.Tags.ally) {
			if (Toolbox.friendly_fire) {
				return true;
			}

			return go_tag == Global.Tags.enemy || go_tag == Global.Tags.neutral || go_tag == Global.Tags.berserk;
		} else if (type == Global.Tags.enemy) {
			if (go_tag == Global.Tags.berserk) {
				// Enemies fight berserks only under a parent with a different name.
				return this.transform.parent.name != go.transform.parent.name;
			}

			return go_tag == Global.Tags.player || go_tag == Global.Tags.ally || go_tag == Global.Tags.neutral || go_tag == Global.Tags.berserk;
		} else if (type == Global.Tags.neutral) {
			return go_tag == Global.Tags.player || go_tag == Global.Tags.ally || go_tag == Global.Tags.enemy || go_tag == Global.Tags.berserk || go_tag == Global.Tags.neutral;
		} else if (type == Global.Tags.berserk) {
			// Berserks spare same-named parents unless berserk_attack_friends is set; otherwise
			// only their own object is spared.
			if (this.enemy_script != null) {
				if (!this.enemy_script.berserk_attack_friends) {
					return this.transform.parent.name != go.transform.parent.name;
				}
			}

			return this.gameObject.GetInstanceID() != go.GetInstanceID();
		} else if (type == Global.Tags.passive) {
			// Passive characters are hostile only to players; unknown tags are never hostile.
			return go_tag == Global.Tags.player;
		}

		return false;
	}

	public bool IsDog() {
		return this.enemy_script != null && this.enemy_script.ai_type == AI.Type.DOG;
	}

	public bool IsCRS() {
		return this.enemy_script != null && this.enemy_script.ai_type == AI.Type.CRS;
	}

	public bool IsZombie() {
		return this.enemy_script != null && this.enemy_script.ai != null && this.enemy_script.ai.GetState() == AI.BehaviorState.ZOMBIE;
	}

	public bool IsCamp() {
		return this.enemy_script != null && this.enemy_script.ai != null && this.enemy_script.ai.GetState() == AI.BehaviorState.CAMP;
	}

	public bool IsBoss() {
		// Also covers IsBoss6, whose name is an ordinary enemy name rather than BOSS.
		return this.char_name == Character.Name.BOSS || this.IsBoss6();
	}

	public bool IsBoss1() {
		return this.char_name == Character.Name.BOSS && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.BOSS1;
	}

	public bool IsBoss2() {
		return this.char_name == Character.Name.BOSS && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.BOSS2;
	}

	public bool IsBoss3() {
		return this.char_name == Character.Name.BOSS && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.BOSS3;
	}

	public bool IsBoss4() {
		return this.char_name == Character.Name.BOSS && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.BOSS4;
	}

	public bool IsBoss5() {
		return this.char_name == Character.Name.BOSS && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.BOSS5;
	}

	public bool IsBoss6() {
		return this.IsEnemyTag() && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.BOSS6;
	}

	public bool IsBoss7() {
		return this.char_name == Character.Name.BOSS && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.BOSS7;
	}

	public bool IsBoss8() {
		return this.char_name == Character.Name.BOSS && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.BOSS8;
	}

	public bool IsNekro() {
		return this.char_name == Character.Name.BOSS && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.BOSS_FINAL;
	}

	/// <summary>
	/// With an Enemy script only spawn_waiting counts; otherwise a full-size character with a
	/// passive ground box counts as waiting.
	/// </summary>
	public bool IsEnemyWaiting() {
		if (this.enemy_script != null) {
			return this.enemy_script.spawn_waiting;
		}

		return 
			this.ground_box.tag == Global.Tags.passive &&
			!this.little_char &&
			(this.enemy_script == null || !this.enemy_script.force_vomit);
	}

	protected virtual bool CanMove() {
		// Needs controls_activated plus a listed state, except Grinding, which the parentheses let
		// pass without controls; Jump counts only while jump is false.
		if(this.controls_activated && (this.anim_info.IsName("Idle") || this.anim_info.IsName("IdleHurt") || this.anim_info.IsName("Waiting") || this.anim_info.IsName("Walk") || this.anim_info.IsName("Run") || (!jump && this.anim_info.IsName("Jump")) || this.anim_info.IsName("AirCombo")
			|| this.anim_info.IsName("Fall") || this.anim_info.IsName("FocusCharged") || this.anim_info.IsName("FocusChargedWeapon") || this.anim_info.IsName("FocusWalk") || this.anim_info.IsName("FocusWalkWeapon")) || this.anim_info.IsName("Grinding")) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Stages: hard refusals, a base answer by state and tag, the pick-and-grab exception, then
	/// overrides for invincibility, death, dogs and small characters.
	/// </summary>
	public virtual bool CanTakeDamage(Character fighter = null, bool light = false, bool ignore_ground = false, Weapon collider = null, bool ground_attack = false) {
		bool ret = false;

		if(!this.is_visible || this.boss_leg_attacker != null) {
			return false;
		}

		if (this.anim_info.IsName("CatchedEjected") || this.anim_info.IsName("DeadStab")) {
			ret = false;
		} else {
			if (!this.grounded && (grab || (catched && !catched_up && !land))) {
				ret = false;
			} else if (this.punched) {
				// Knocked-down bodies are hit only when ejected or hard-punched, and light hits
				// also need an ejected, big or gun weapon.
				ret = ((!light || (collider != null && (collider.ejected || collider.IsBig() || collider.IsGun()))) && (this.ejected || this.hard_punched));
			} else if (type == Global.Tags.player) {
				// Players are hit only when not throwing or dashing, grounded with no attack
				// freeze cooldown unless ignore_ground, out of freeze cooldown or vibrating, and
				// not slashing on combo step 2.
				ret = this.throwing == 0 && this.dash == 0 && (ignore_ground || (this.grounded && this.attack_freeze_cooldown == 0)) && ((this.freeze_cooldown == 0 || this.body_vibration_time > 0) && (!this.slashing || this.combo != 2));
				if (ret && this.catched_back && fighter != null) {
					ret = fighter.type != Global.Tags.player;
				}
			} else {
				// Others are hit mid-dash only by an ejected non-boss fighter, a ground attack, a
				// boss, or an ejected, big or gun weapon.
				ret = (this.dash == 0 || ((fighter != null && fighter.char_name != Character.Name.BOSS && fighter.ejected) || (ground_attack || (fighter != null && fighter.char_name == Character.Name.BOSS) || (collider != null && (collider.ejected || collider.IsBig() || collider.IsGun()))))) && (ignore_ground || this.grounded);
				if (ret && this.type == Global.Tags.ally && fighter != null && fighter.IsPlayer()) {
					// Returns at once, skipping the later overrides.
					return Toolbox.friendly_fire;
				}
			}
		}

		if (!ret && pick && grab && throwing == 0) {
			ret = true;
		}

		// These override every answer above.
		if(this.invincible || this.special <= -3 || this.anim_info.IsName("Dead")) {
			ret = false;
		} else {
			if (this.little_char && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.DOG) {
				if (!this.grounded || (ground_attack && (!this.punched || this.bounce))) {
					// This early return skips the small-character rule below.
					return true;
				}
			}

			// Other small characters take non-ground hits only from big weapons or guns.
			if (this.little_char && !ground_attack) {
				if (collider != null) {
					if (!collider.IsBig() && !collider.IsGun()) {
						ret = false;
					}
				} else {
					ret = false;
				}
			}
		}

		return ret;
	}

	public virtual int Damage(float damage) {
		return Damage(new Vector2(damage, 0f));
	}

	public virtual int DamageByLeech(float damage) {
		if (IsPlayer()) {
			GameAchievements.player_bited = true;
		}

		// During a fatality leech hits do no damage and report the current layer.
		if (this.fatality_on) {
			return this.damage_layer;
		}

		return Damage(new Vector2(damage, 0f));
	}

	/// <summary>
	/// damage.x is the amount and damage.y a kind code: y &gt;= 2 breaks blocking and skips armor,
	/// and y &lt; 0 passes helmet armor. Returns 0 for no change, 1 or 2 when the layer moves, and
	/// 2 to 6 when a y &gt; 1 hit kills.
	/// </summary>
	public virtual int Damage(Vector2 damage) {
		if (damage.y >= 2) {
			this.blocking = false;
		}

		this.seeker.Clear();

		if (this.blocking) {
			this.CheckHelmet();
			return 0;
		}
		
		if(this.has_helmet_armor && damage.y >= 0) {
			return 0;
		}

		bool was_dead = this.current_life == 0;

		// CRAMP enemies in Level 5-3 take zero damage, but death and layer checks still run.
		if (GameManager.current_scene == "Level 5-3" && this.enemy_script != null && this.enemy_script.ai_type == AI.Type.CRAMP) {
			damage.x = 0f;
		}
		
		// reduced damage on ground attack
		if (anim_info.IsName ("BlockGroundPunch")) {
			// Airborne targets take air_damage_boost times more instead.
			damage.x *= 0.5f;
		} else if (!this.grounded) {
			damage.x *= Global.air_damage_boost;
		}

		// Armor takes the whole hit with no spill into life: armor 3 and a 5 point hit leaves
		// armor 0 and life unchanged.
		if (this.armor > 0 && damage.y < 2) {
			this.armor -= damage.x;
			if (this.armor < 0) {
				this.armor = 0;
			}
		} else {
			if (!IsPlayer() || !Cheats.invincible) {
				this.current_life -= damage.x;
			}
		}

		if (this.current_life < 0) {
			this.current_life = 0f;
		}

		if (this.current_life == 0) {
			this.EndFire();
			this.DropWeapon(false);
		}

		this.CheckHelmet();

		// While struck by an attacker holding a holdable weapon, death is left to that hold.
		if (struck && attackers.Count > 0 && attackers[0].weapon != null && attackers[0].weapon.CanBeHold()) { // attacker is in "holding" behavior, character don't die here

		} else if (this.current_life <= 0f) {
			// was_dead tells DoDeath whether life was already 0 before this hit.
			this.DoDeath(was_dead);
		} else if (this.enemy_script != null) {
			this.enemy_script.Alert(true);
		}

		// A killing y = 3 hit reports 0 and never reaches the fatality codes.
		if(damage.y == 3 && this.current_life <= 0f) {
			return 0;
		}

		// A killing y > 1 hit returns 2 without fatality; otherwise 4, 5 or 6 for those codes and
		// 3 for the rest. y 4 always sets layer 3, the fallback only when unlocked.
		if (this.current_life == 0 && damage.y > 1) {
			if (this.can_take_fatility) {
				if (damage.y == 4) {
					this.damage_layer = 3;
					return 4; // fatality_big
                }

				if (damage.y == 5) {
					return 5; // fatality death by big gun
				}

				if (damage.y == 6) {
					return 6; // fatality roll over roll
				}

				if (!this.damage_layer_locked) {
					this.damage_layer = 3;
				}

				return 3; // fatality_small
			} else {
				return 2;
			}
		}

		// Layer -1 is the armored state; once armor is gone it becomes 0, the armor drops and 0 is
		// returned.
		if(this.damage_layer == -1 && this.armor <= 0) {
			this.damage_layer = 0;
			this.DropArmor();
			return 0;
		}

		// Thresholds at two thirds and one third of life: with life 90, dropping to 55 moves 0 to
		// 1 and returns 1, dropping to 25 moves 0 or 1 to 2 and returns 2.
		if (this.damage_layer == 0 && this.current_life <= 2 * this.life / 3 && this.current_life > this.life / 3) {
			this.damage_layer = 1;
			return 1;
		}

		if (this.damage_layer == 0 || this.damage_layer == 1) {
			if (this.current_life <= this.life / 3) {
				this.damage_layer = 2;
				return 2;
			}
		}

		return 0;
	}

	public void SetTempThrowDamage(float damage) {
		this.temp_throw_damage = damage;
	}

	/// <summary>
	/// x grows only by a larger amount: 2 then 3 gives 5, 2 then 1 stays 2. y keeps the largest
	/// tick, and z resets to 1.
	/// </summary>
	public virtual void DamagePoison(Vector2 poison_stats) {
		if (current_poison.x == 0) {
			this.PlaySound(Soundbank.poisoned_sound, Soundbank.Category.CHARACTER, char_name, true);
		}

		if (poison_stats.x > current_poison.x) {
			current_poison.x += poison_stats.x;
		}

		if (poison_stats.y > current_poison.y) {
			this.current_poison.y = poison_stats.y;
		}

		this.current_poison.z = 1f;

		// Players are damaged only while life exceeds the tick, except in Level 0-1; kind code -1
		// passes helmet armor.
		if (!IsPlayer() || current_life > current_poison.y || GameManager.current_scene == "Level 0-1") {
			this.Damage(new Vector2(this.current_poison.y, -1f));
		}

		this.sprite_renderer.color = Global.poison_color;

		if (this.player_script != null) {
			this.player_script.player_gui.SetPoison(true);
		}

		if (poison_emitter != null) {
			poison_emitter.Play();
		}
	}
}
