/*
 * Resolves what happens to a fighting character when it finishes an opponent, is finished, or gets
 * hit, and then launches it away. A finisher sets up the victim first: TakeFatality runs on the
 * victim, Fatality runs on the performer, and EndFatality later undoes the shared state. The Hurt
 * wrappers and the air, ground, hard and explosion variants all sort a hit into a stagger, a slide
 * or an ejection. An ejection takes two steps: StoreEjectionForce keeps the strongest force on
 * each axis in store_ejection_force, then EjectEnd turns it into rigidbody velocity and clears it.
 * Most hit paths lock controls and set the punched, hited and struck flags, which later calls to
 * EndHited, EndStruck, EndPunched or EndHurtBalls clear again.
 */
using UnityEngine;
using Rewired;
using System.Collections;
using System.Collections.Generic;

public partial class Character : MonoBehaviour, HasAudioManager
{
	protected void Fatality()
	{
		// char_fatality is the victim here, so its helmet is checked before any head blood or head
		// weapon is spawned.
		char_fatality.CheckHelmet();

		if (char_name == Name.SERGEI)
			char_fatality.CreateHeadWeapon();

		ShakeAndVibrate(CameraShake.ShakeType.FATALITY, Vibration.Type.FATALITY);

		// The blood emission type depends on the performing character; any other name emits no
		// finisher blood.
		if (char_name == Name.SERGEI)
			char_fatality.LaunchEmitBlood(BloodEmitter.EmissionType.FATALITY_HEAD);
		else if (char_name == Name.IVAN)
			char_fatality.LaunchEmitBlood(BloodEmitter.EmissionType.FATALITY_HEAD_SMASH);
		else if (char_name == Name.NATASHA)
			char_fatality.LaunchEmitBlood(BloodEmitter.EmissionType.FATALITY_THROAT);
		else if (char_name == Name.BORIS)
			char_fatality.LaunchEmitBlood(BloodEmitter.EmissionType.FATALITY_THROW);

		// leech_life only works as an on/off switch here; the amount healed is the fixed Global
		// value, not scaled by leech_life.
		if (leech_life > 0f)
		{
			AddLife(Global.drug_leech_life_fatality);
		}

		// This if has no braces, so its body is the nested if below. The same syringe check in
		// EndFatality keeps the fatality camera running while this pulse is used.
		if (player_script != null && player_script.syringue != null)

			if (player_script.syringue.type == Syringue.Type.MOSCOW_MULE)
				GameManager.camera_zoom.Pulse(player_script, true);

		ManageScore(PlayerScore.ScoreType.FATALITY, char_fatality);
	}

	protected void TakeFatality(Character c)
	{
		// attackers is reduced to just the performer, so checks on attackers[0] in EndHited refer
		// to it.
		attackers.Clear();
		attackers.Add(c);
		ResetComboForce();
		slashing = false;
		Catched(c, true);
		// The performer keeps a link back to this victim, and EndFatality uses it to call
		// EndCatchedLight.
		c.grab_char_script = this;
		LockControls();
		// Draws the victim one layer behind the performer.
		sprite_renderer.sortingOrder = c.sprite_renderer.sortingOrder - 1;

		// Players and allies are not killed outright; they take Global.fatality_damage and replay
		// Hit from the start.
		if (type == Global.Tags.player || type == Global.Tags.ally)
		{
			anim.Play("Hit", -1, 0f);
			Damage(Global.fatality_damage);
		}
		else
		{
			// An enemy victim is pinned with life 0 and made invincible. Because every special
			// value set here is -10 or lower, Eject returns early, so no later hit can launch the
			// body mid-finisher.
			bounce = false;
			ejected = false;
			joint.enabled = true;
			invincible = true;
			current_life = 0f;
			special = -10;

			if (c.char_name == Name.SERGEI || c.char_name == Name.IVAN)
				special = -11;
			else if (c.char_name == Name.NATASHA)
				special = -12;
			else if (c.char_name == Name.BORIS)
				special = -13;

			if (enemy_script != null)
				enemy_script.Alert(true);
		}
	}

	protected void CreateHeadWeapon(bool hard = false)
	{
		// Does nothing when the character has no head weapon prefab.
		if (head_weapon == null)
			return;

		Vector3 position = ground_box != null ? ground_box.transform.position : transform.position;
		GameObject hweapon = Instantiate(head_weapon, position, Quaternion.Euler(Vector3.zero)) as GameObject;
		Weapon head_weapon_script = hweapon.GetComponentInChildren<Weapon>();

		// Mirrors the spawned object when facing left so the weapon faces the same way.
		if (dir_x == -1)
		{
			hweapon.transform.localScale = new Vector3(-1, 1, 1);
			head_weapon_script.dir_x = -1;
		}

		// Each child renderer gets its own copy of the character's current material, so changing
		// one later leaves the character and the other renderers as they are.
		foreach (Renderer r in head_weapon_script.transform.parent.GetComponentsInChildren<Renderer>())
			r.material = new Material(sprite_renderer.material);

		head_weapon_script.SpawnEjectHard(new Vector3(action_point_blood.transform.position.x, action_point_blood.transform.position.y + 0.2f, 0f), false);

		// A hard spawn launches the weapon at five times its horizontal drop speed in the facing
		// direction. For example, drop_speed.x 2 and dir_x -1 give -10.
		if (hard)
			head_weapon_script.ForceEjection(new Vector2(head_weapon_script.drop_speed.x * dir_x * 5f, head_weapon_script.drop_speed.y));
	}

	/// <summary>
	/// Runs on the performer and undoes what TakeFatality and Fatality set up.
	/// </summary>
	protected void EndFatality()
	{
		invincible = false;

		if (berserk)
		{
			// Berserk pays a time cost per finisher. If time remains, the trail stays on;
			// otherwise berserk_time is set to CameraZoom.zoom_timescale.
			berserk_time -= Global.fatality_berserk_cost;

			if (berserk_time > 0f)
			{
				if (player_script != null)
					player_script.trail_effect.ActiveTrail();
			}
			else
				berserk_time = CameraZoom.zoom_timescale;
		}

		// The global fatality camera and game state end only when no Moscow Mule syringe is
		// active, matching the zoom pulse in Fatality.
		if (player_script == null || player_script.syringue == null || player_script.syringue.type != Syringue.Type.MOSCOW_MULE)
		{
			GameManager.camera_zoom.EndFatality();
			GameManager.EndFatality();
		}

		if (grab_char_script != null)
			grab_char_script.EndCatchedLight();

		EndGrab();
		EndThrow();
		anim.speed = 1f;
		fatality_on = false;
		char_fatality = null;
		ReleaseControls();
	}

	/// <summary>
	/// Every public Hurt variant passes real as true; only HurtAirFall uses a non-real hit.
	/// </summary>
	public virtual void HurtReal(Vector2 ejection_force)
	{
		Hurt(ejection_force, true);
	}

	public void HurtLight(Vector2 ejection_force)
	{
		Hurt(ejection_force, true, true);
	}

	public void HurtBig(Vector2 ejection_force)
	{
		// hard_punched has to be set before Hurt so that Hurt releases a catcher holding this
		// character.
		hard_punched = true;
		Hurt(ejection_force, true);
	}

	public void HurtForce(Vector2 ejection_force)
	{
		// Clearing the caught flags keeps Hurt out of its caught-light branches, and force skips
		// the CanTakeDamage check.
		catched_back = false;
		catched_up = false;
		Hurt(ejection_force, true, false, true);
	}

	public void HurtForceEnd(Vector2 ejection_force)
	{
		catched_back = false;
		catched_up = false;
		Hurt(ejection_force, true, false, true);
		EjectEnd();
	}

	/// <summary>
	/// Central hit handler. Light or zero-force hits on the ground become an in-place stagger.
	/// Other hits, when the character is not already punched or is in an air, held or forced state,
	/// become an ejection or a reduced push.
	/// </summary>
	public virtual void Hurt(Vector2 ejection_force, bool real, bool light = false, bool force = false)
	{
		// A hard hit on a held character ends the catcher's throw if already ejected, or its grab
		// if not.
		if (hard_punched && catched && catcher_script != null)
		{
			if (ejected)
				catcher_script.EndThrow();
			else
				catcher_script.EndGrab();

			catcher_script = null;
		}

		// Little characters ignore zero-force and light hits, except dogs, which take light hits
		// as normal ones.
		if (little_char)
		{
			if (ejection_force == Vector2.zero || light)
			{
				if (IsDog() && light)
					light = false;
				else
					return;
			}
		}

		if (grounded && (!light || !berserk))
		{
			LockControls();
			jump = land = false;
		}

		// A rejected hit also clears hard_punched, so the next hit does not inherit it.
		if (!CanTakeDamage(null, light) && !force && !little_char)
		{
			hard_punched = false;
			return;
		}

		jump = false;

		// Blocking always absorbs the hit. A helmet absorbs it too, unless this is a CRS enemy
		// taking a hit that is not light.
		if (blocking || (has_helmet_armor && (enemy_script == null || enemy_script.ai_type != AI.Type.CRS || light)))
		{
			VibrateBody();
			hard_punched = false;
			return;
		}

		EndPunchCooldown();

		if (little_char)
		{
			// Little characters other than dogs keep 20% of the force, so (5, 3) becomes (1, 0.6).
			if (enemy_script == null || enemy_script.ai_type != AI.Type.DOG)
				ejection_force *= 0.2f;
		}

		Vibrate(ejection_force == Vector2.zero ? Vibration.Type.HIT_LIGHT : Vibration.Type.HIT_MEDIUM);
		destination_position = Vector2.zero;

		// Grounded or caught-up staggers always return here; airborne light hits fall through to
		// the ejection logic below.
		if (ejection_force == Vector2.zero || light)
		{
			if (grounded || catched_up)
			{
				if (!berserk)
				{
					// While a catcher is grabbing and picking this character up, a hit only sets
					// the flags and does not eject.
					if (catched && catcher_script != null && catcher_script.grab && catcher_script.pick)
					{
						struck = true;
						hited = true;
					}
					else
					{
						if (!catched_back || !light)
							Eject(ejection_force, false);

						if (!catched && !catched_back && !catched_up)
						{
							if (!punched)
							{
								if (catcher_script != null && catcher_script.char_name == Name.NATASHA)
									struck = false;
								else
									struck = true;
							}

							hited = true;

							if (anim_info.IsName("Hit") && current_life > 0f)
								anim.Play("Hit", -1, 0.0f);
						}
					}

					if (ejection_force == Vector2.zero || light)
						VibrateBody();
				}
				else
					ReleaseControls();

				return;
			}
		}

		// Goes ahead when not yet punched, or for a nonzero force from an ejected, hard or forced
		// hit while airborne, held, unable to fall or forced.
		if (!punched || ((ejected || hard_punched || force) && (!grounded || catched || !can_fall || force) && ejection_force != Vector2.zero))
		{
			if (ejected && !catched)
			{
				next_pos = action_point.transform.position;
				EndEjected();
			}

			struck = false;

			if (can_fall || char_name == Name.BOSS || (hard_punched && !grounded) || catched || !real || force)
			{
				if (current_life > 0f || !grounded)
				{
					if (can_fall)
					{
						if (light)
						{
							struck = true;
							hited = true;
						}
						else
							Eject(ejection_force == Vector2.zero ? new Vector2(ejection_combo_force.x * -dir_x, ejection_combo_force.y) : ejection_force, real, false);
					}
					else
					{
						// Characters that cannot fall keep 60% of the horizontal force and get
						// half the combo force.
						ejection_force.x *= 0.6f;
						Eject(ejection_force == Vector2.zero ? new Vector2(ejection_combo_force.x * -dir_x * 0.5f, ejection_combo_force.y) : ejection_force, real, false);
					}
				}
				else
					ReleaseControls();
			}
			else
				ReleaseControls();
		}
	}

	/// <summary>
	/// Knocks the body back 0.2 from where it faces and aims destination_position 0.06 ahead of the
	/// old spot. For example, x 10 with dir_x 1 moves to 9.8 with destination 10.06.
	/// </summary>
	private void VibrateBody()
	{
		Vector2 position = ground_box.transform.position;
		position.x -= dir_x * 0.2f;
		destination_position = ground_box.transform.position;
		destination_position.x += dir_x * 0.06f;
		ground_box.transform.position = position;
		transform.position = position;
	}

	protected void HurtGround()
	{
		// Controls stay locked even when the checks below return early.
		LockControls();

		if (!grounded || (punched && !hited))
			return;

		Vector2 position = ground_box.transform.position;
		destination_position = new Vector2(position.x, position.y);
		position.x -= dir_x * 0.06f;
		destination_position.x += dir_x * 0.05f;
		ground_box.transform.position = position;
		ResetCombo();
		hited = struck = true;

		if (anim_info.IsName("HitGrounded"))
			anim.Play("HitGrounded", -1, 0f);
	}

	protected void HurtAir(Vector2 ejection_force)
	{
		// A character already punched but neither ejected nor hard punched ignores air hits.
		if (punched && !ejected && !hard_punched)
			return;

		combo = air_combo = 0;
		LockControls();

		if (ejected && !land)
		{
			next_pos = action_point.transform.position;
			EndEjected();
		}

		if (CanSlideBack())
		{
			ejection_force.x *= 0.6f;
			ejection_force.y *= 0.6f;
		}

		// Boss5 and CRS enemies slide along the ground with doubled horizontal force instead of
		// being launched.
		if (IsBoss5() || (enemy_script != null && enemy_script.ai_type == AI.Type.CRS))
		{
			slide_back = ejection_force.x * 2;
			sliding = true;
		}
		else if (can_fall)
			Eject(ejection_force);
		else if (enemy_script == null || enemy_script.ai_type == AI.Type.BOSS_FINAL)
		{
			slide_back = ejection_force.x;
			sliding = true;
		}

		ejected = false;

		if (char_name != Name.BOSS)
			hard_punched = true;
	}

	public void HurtHard(Vector2 ejection_force)
	{
		if ((punched && !ejected && !hard_punched) || blocking || has_helmet_armor)
			return;

		combo = 0;
		LockControls();

		if (ejected)
		{
			next_pos = action_point.transform.position;
			EndEjected();
		}

		ejected = false;
		struck = true;
		hited = true;

		// Characters that can fall are launched. Others go through Hurt, as a light hit for
		// non-bosses, and then get their flags forced to a hard-punched stagger.
		if (can_fall)
		{
			Eject(ejection_force);
			hard_punched = true;

			if (fall_detection_zone != null)
				fall_detection_zone.HurtHard(ejection_force);
		}
		else
		{
			ResetCombo();
			Hurt(ejection_force, true, char_name != Name.BOSS);
			struck = true;
			hited = true;
			punched = false;
			hard_punched = true;

			if (fall_detection_zone != null)
				fall_detection_zone.HurtHard(ejection_force);
		}
	}

	protected void HurtFocus(Vector2 ejection_force)
	{
		// The guard is dropped first, so the hit gets past blocking.
		blocking = false;

		if (!can_fall)
			HurtForce(ejection_force);
		else
			HurtHard(ejection_force);
	}

	public virtual void HurtAirFall(Vector2 force)
	{
		if (punched || (!can_fall && invulnerability))
		{
			// A bouncing ejected body hit again is relaunched with only a unit horizontal push in
			// the force's direction.
			if (ejected && bounce && punched)
			{
				LockControls();
				hard_punched = false;
				StoreEjectionForce(new Vector2(force.x != 0f ? Mathf.Sign(force.x) : 0f, 0f));
				EjectEnd();
				ejected = true;
				PlaySound(Soundbank.punch_sound, Soundbank.Category.CHARACTER, char_name, true);
			}
		}
		else if (punched || freeze_cooldown != 0f)
			Hurt(force, false);
		else if (IsBoss3())
		{
			// Boss3 gets a small push against its facing when the force has no horizontal part,
			// then 1.5 times that: dir_x 1 gives -0.1, then -0.15.
			if (force.x == 0f)
				force.x = -dir_x * 0.1f;

			force.x *= 1.5f;
			Hurt(force, true);
		}
		else
		{
			StoreEjectionForce(force);
			EjectEnd();
		}
	}

	public virtual void HurtAirFallWeapon(Vector2 force)
	{
		// Bosses and characters that cannot fall take a real hit at half horizontal force instead
		// of an air fall.
		if (char_name == Name.BOSS || !can_fall)
		{
			force.x *= 0.5f;
			HurtReal(force);
		}
		else
			HurtAirFall(force);
	}

	public void HurtExplosion(Vector2 position, Vector2 force)
	{
		Vector2 char_pos = ground_box.transform.position;

		// Turns the horizontal force so it points away from the explosion centre.
		if ((char_pos.x < position.x && force.x > 0f) || (char_pos.x > position.x && force.x < 0f))
			force.x *= -1f;

		float distance = Vector2.Distance(position, char_pos);

		// Beyond one unit, the horizontal force falls off with distance: 6 at distance 3 becomes
		// 2. The vertical force stays the same.
		if (distance > 1f)
			force.x /= distance;

		HurtBig(force);

		if (IsPlayer())
			GameAchievements.player_hited_by_grenade = true;
	}

	public void HurtBalls(bool slide)
	{
		if (char_name == Name.BOSS || IsCRS() || little_char)
			return;

		blocking = false;

		// The slide form only pushes the character 18 units opposite its facing, with no other
		// state change.
		if (slide)
			slash_speed = -dir_x * 18f;
		else
		{
			EndCatched();
			ResetCombo();
			LockControls();
			hited_balls = true;
			// Lifts the ground box by 0.1 and resets the hit and fall state for a standing
			// stagger.
			ground_box.transform.position = new Vector2(ground_box.transform.position.x, ground_box.transform.position.y + 0.1f);
			enemy_ground_pos = Vector2.zero;
			destination_position = Vector2.zero;
			struck = hited = punched = false;
			grounded = true;
			joint.enabled = true;
			bounce = false;
			hard_punched = false;

			if (!little_char && !IsCRS())
				anim.Play("HitBalls", -1, 0f);
		}
	}

	protected void HurtStun(Vector2 force)
	{
		if (char_name == Name.BOSS)
			return;

		blocking = false;
		EndCatched();
		DropWeapon(true);
		LockControls();
		// The slide follows the force's direction, or goes opposite the facing when the force has
		// no horizontal part.
		slash_speed = (force.x != 0f ? Mathf.Sign(force.x) : -dir_x) * 10f;
		hited_balls = true;
		ground_box.transform.position = new Vector2(ground_box.transform.position.x, ground_box.transform.position.y + 0.1f);
		enemy_ground_pos = Vector2.zero;
		destination_position = Vector2.zero;
		struck = hited = punched = false;
		grounded = true;
		joint.enabled = true;
		bounce = false;
		hard_punched = false;

		if (!IsBoss() && !IsCRS() && !little_char)
			anim.Play("HitBalls", -1, 0f);
	}

	protected void EndHurtBalls()
	{
		hited_balls = false;
		struck = hited = false;
		ReleaseControls();
	}

	protected void HurtVomit(int dir)
	{
		// Flips when facing the same way as dir, so the character ends up facing against it.
		if (dir == dir_x)
			DoFlip();

		if (type == Global.Tags.player)
		{
			DropWeapon(true);
			LockControls();
			anim.Play("Vomit", -1, 0f);
			hited_balls = true;
		}
		else
			HurtBalls(false);

		slash_speed = dir * 10f;
	}

	public void PutOnGround(BossLeg bl)
	{
		// punch and ground_block_given are saved and restored around the resets, so whatever those
		// calls do to them is undone.
		int temp_punch = punch, temp_ground_block_given = ground_block_given;
		DropWeapon(false);
		ForceEndDash();
		ResetComboForce();
		punch = temp_punch;
		ground_block_given = temp_ground_block_given;
		boss_leg_attacker = bl;
		grounded = true;
		joint.enabled = true;
		punched = true;
		hited = true;

		// LayDown restarts only after a quarter of it has played and while no punch is active.
		if (punch == 0 && anim_info.IsName("LayDown") && anim_info.normalizedTime > 0.25f)
			anim.Play("LayDown", -1, 0f);

		LockControls();
	}

	public void BossLegRelease()
	{
		boss_leg_attacker = null;
	}

	public void SetBloodEmitterPosition(Vector2 pos)
	{
		stab_blood_position = pos;
	}

	public void DoStab(int dir)
	{
		StartCoroutine(Stab(dir));
	}

	protected IEnumerator Stab(int dir)
	{
		// Controls stay locked even when the damage check below stops the stab.
		if (!punched)
			LockControls();

		if (!CanTakeDamage(this, true))
			yield break;

		Vibrate(Vibration.Type.HURT);
		DropWeapon(true);

		if (dir == dir_x)
			DoFlip();

		grounded = joint.enabled = true;
		hited = struck = true;

		if (char_name != Name.BOSS)
		{
			punched = false;
			special = -3;
		}

		// Waits two end-of-frame points before ending the special, and only if the character is
		// still alive.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		if (current_life > 0)
		{
			struck = true;
			EndSpecial();
		}
	}

	public void DoElectrocute(int dir)
	{
		if (char_name == Name.BOSS)
			return;

		StartCoroutine(Electrocute(dir));
	}

	protected IEnumerator Electrocute(int dir)
	{
		blocking = false;
		LockControls();

		// A character that is already vibrating is electrocuted again even when it cannot take
		// damage.
		if (!CanTakeDamage(this, true) && body_vibration_time == 0f)
			yield break;

		Vibrate(Vibration.Type.HURT);

		// Only the first position is stored, so repeated shocks do not shift the reference point.
		if (temp_position == Vector2.zero)
			temp_position = ground_box.transform.position;

		ResetCombo();
		DropWeapon(false);

		if (dir == dir_x && !has_helmet_armor)
			DoFlip();

		grounded = joint.enabled = true;
		hited = struck = true;
		body_vibration_time = 0.2f;
		anim.Play("Hit", 0, 0.9f);
		Freeze(0.2f, true);
		electrocuted = true;

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		ResetMaterial();
		electrocuted = false;
	}

	protected void DoElectrocuteGround()
	{
		// The electrocuted flag stops overlapping ground shocks; each one lasts 0.2 seconds.
		if (!electrocuted)
			StartCoroutine(ElectrocuteGround());
	}

	protected IEnumerator ElectrocuteGround()
	{
		electrocuted = true;
		yield return new WaitForSeconds(0.2f);
		ResetMaterial();
		electrocuted = false;
	}

	protected void ChangeMaterial(Material mat)
	{
		// Toggles between two materials. Unity gives the renderer's material a copied name, so the
		// default is found by name containment. From the default it switches to mat and starts the
		// timer; otherwise it goes back to the default.
		if (sprite_renderer.material.name.Contains(default_mat.name))
		{
			material_change_time = Global.material_change_time;
			sprite_renderer.material = mat;
		}
		else
			sprite_renderer.material = default_mat;
	}

	public void SetTempMaterial(Material mat, bool smooth = false)
	{
		if (smooth)
			temp_material_smooth = true;

		sprite_renderer.material = mat;

		// Without smoothing, the material's Tint is forced to full opacity, using mat's RGB.
		if (!smooth)
			sprite_renderer.material.SetColor("Tint", new Color(mat.color.r, mat.color.g, mat.color.b, 1f));

		if (weapon != null)
			weapon.SetTempMaterial(mat, smooth);
	}

	public void CancelTempMaterial()
	{
		temp_material_smooth = false;
		sprite_renderer.material = default_mat;
	}

	public void Crush(float timer, Vector2 pos)
	{
		LockControls();

		// Bosses are only frozen in place.
		if (char_name == Name.BOSS)
		{
			slide_back = 0f;
			sliding = false;
			Freeze(timer, true);
		}
		else
		{
			ejected = true;
			anim.Play("Ejected");
			anim.speed = 0f;

			if (grounded)
			{
				grounded = false;
				joint.enabled = false;
				body_rigidbody2D.gravityScale = initial_gravity;
			}

			pos.x += 1.5f;
			pos.y += 1f;
			transform.position = pos;
			ground_box.transform.position = pos;
			crushed = true;
			FreezeHorizontal(timer);

			// For enemies the animator is stepped once to apply the frozen Ejected pose, then the
			// animator and the ground box are destroyed.
			if (IsEnemyTag())
			{
				anim.Update(GameManager.delta);
				Destroy(anim);
				Destroy(ground_box);
			}

			// A kinematic body keeps this velocity without gravity, so the crushed character
			// drifts left at 3 units per second.
			body_rigidbody2D.velocity = new Vector2(-3f, 0f);
			body_rigidbody2D.isKinematic = true;

			if (player_script != null && player_script.player_hint != null)
				player_script.player_hint.Deactivate();

			if (shadow_maker != null)
				shadow_maker.Deactivate();
		}
	}

	public void Flatten()
	{
		if (weapon != null)
		{
			weapon.ForceDestroy();
			weapon = null;
		}

		flattened = true;
		LockControls();
	}

	public void EndFlatten()
	{
		flattened = false;
	}

	protected void EndStab()
	{
		EndSpecial();
	}

	protected void Slice(Vector2 force)
	{
		LockControls();

		if (!CanTakeDamage(this, true))
			return;

		special = -4;
	}

	protected virtual void Eject(Vector2 force, bool normal = true, bool cancel_freeze = false)
	{
		// A dead grounded character is not ejected by a non-normal hit unless it is in Idle,
		// Catched or CatchedBack.
		if (grounded && current_life <= 0f && !normal && (!anim_info.IsName("Idle") && !anim_info.IsName("Catched") && !anim_info.IsName("CatchedBack")))
			return;

		// Finisher victims have special set to -10 or lower and are never ejected.
		if (special <= -10)
			return;

		if (current_life <= 0f || !normal)
			if (char_name == Name.BOSS)
				return;

		if (coroutine_ejection_ground_rotation != null)
			StopCoroutine(coroutine_ejection_ground_rotation);
		// Stops any running ground rotation so it cannot fight the new ejection.
		coroutine_ejection_ground_rotation = null;

		transform.rotation = Quaternion.Euler(Vector3.zero);
		ResetCombo();
		temp_throw_damage = 0f;

		if (normal)
		{
			if (!punched)
			{
				struck = true;
				hited = true;
			}

			if (!cancel_freeze)
			{
				if (grounded)
				{
					struck = true;
					hited = true;
				}

				Freeze(Global.combo_freeze_cooldown_max);
			}

			if (char_name == Name.BOSS)
				sliding = true;

			// Flips when the force points the way the character faces, so the character ends up
			// facing where the hit came from.
			if (force.x != 0f && (int)Mathf.Sign(force.x) == dir_x)
				DoFlip();
		}
		else if (freeze_cooldown == 0f && store_ejection_force == Vector2.zero)
		{
			StoreEjectionForce(force);
			EjectEnd(false);

			return;
		}

		StoreEjectionForce(force);

		if (cancel_freeze)
			EndFreeze();
	}

	public void DoEject(Vector2 force)
	{
		StoreEjectionForce(force);
		EjectEnd();
	}

	public void SlowEjection()
	{
		Vector2 speed = body_rigidbody2D.velocity;
		speed.x *= 0.8f;
		last_speed = speed;
		Freeze(Global.air_fall_freeze_cooldown_max);
	}

	/// <summary>
	/// Keeps the larger magnitude on each axis, with its sign, separately. For example, stored (3,
	/// -1) with new (-2, 4) becomes (3, 4).
	/// </summary>
	protected void StoreEjectionForce(Vector2 force)
	{
		float temp_force_x = Mathf.Abs(force.x);
		float temp_force_y = Mathf.Abs(force.y);
		float temp_store_force_x = Mathf.Abs(store_ejection_force.x);
		float temp_store_force_y = Mathf.Abs(store_ejection_force.y);

		if (temp_force_x > temp_store_force_x)
			store_ejection_force.x = force.x;

		if (temp_force_y > temp_store_force_y)
			store_ejection_force.y = force.y;
	}

	protected void EjectEnd(bool normal = true)
	{
		LockControls();
		catched_back = catched_up = false;
		ResetCombo();
		blocking = false;
		CheckHelmet();

		// Only normal ejections make the character drop its weapon.
		if (normal && char_name != Name.BOSS)
			DropWeapon(true);

		hited = true;
		catched = struck = false;
		catcher_script = null;

		if (store_ejection_force.x != 0f && (int)Mathf.Sign(store_ejection_force.x) == dir_x)
			DoFlip();	

		// Everything except CRS enemies and bosses other than Boss5 and Boss8 is launched by
		// velocity. A non-normal launch leaves the character struck with no bounce.
		if ((enemy_script == null || enemy_script.ai_type != AI.Type.CRS) && ((char_name != Name.BOSS || IsBoss5() || IsBoss8())))
		{
			punched = normal;
			joint.enabled = false;
			grounded = false;
			bounce = normal;
			struck = !normal;
			body_rigidbody2D.velocity = store_ejection_force;
			// Records a height just above the current ground as the reference for the flight.
			locked_y = ground_box.transform.position.y + 0.01f;
			body_rigidbody2D.gravityScale = initial_gravity;
		}
		else if (normal && ((enemy_script == null || enemy_script.ai_type != AI.Type.BOSS_FINAL)))
			slide_back = store_ejection_force.x * 2;

		hited_balls = false;

		if (anim_info.IsName("CatchedEjected"))
			transform.position = new Vector2(transform.position.x, transform.position.y - 1f);

		// Clearing the stored force here lets the next StoreEjectionForce start from zero.
		store_ejection_force = Vector2.zero;
		ejection_launched = true;
	}

	protected void EndHited()
	{
		// && binds tighter than ||. The reset happens while grounded when there is no attacker,
		// the first attacker is not ground punching (punch 0 or more), or its animation has
		// finished with no cooldown left. It also happens whenever Hit is playing.
		if (grounded && (attackers.Count == 0 || (attackers.Count > 0 && attackers[0].punch >= 0) || attackers[0].anim_info.normalizedTime >= 1f && attackers[0].punch_lock_cooldown <= 0f) || anim_info.IsName("Hit"))
		{
			jump = land = false;
			hited = false;
			EndFlatten();
			ground_block_given = grab_block_given = 0;

			// A living victim ends the attacker's ground punch itself.
			if (current_life > 0f && attackers.Count > 0 && attackers[0].punch < 0)
				attackers[0].DoEndPunchGround();
		}
	}

	protected void EndHitedGround()
	{
		struck = false;

		if (current_life <= 0f)
		{
			if (attackers.Count > 0)
				attackers[0].DoEndPunchGround();

			if (IsEnemyTag())
				body_vibration_time = 0f;
		}
	}

	protected void EndStruck()
	{
		// Airborne characters that cannot fall keep struck until they are grounded.
		if (!can_fall && !grounded)
			return;

		struck = false;

		if (IsCRS())
			hited = false;

		jump = land = false;

		if (char_name == Name.BOSS)
			blocking = false;

		// A held character stays locked until it is released.
		if (!catched)
			ReleaseControls();
	}

	protected void EndPunched()
	{
		collision_dir = 0;
		punched = hited = struck = catched = catched_up = catched_back = false;
		ReleaseControls();

		// A non-ally cop has its AI actions restarted after recovering.
		if (IsEnemyTag() && enemy_script != null && enemy_script.ai_type == AI.Type.COP && type != Global.Tags.ally)
		{
			enemy_script.ForceAction();
			enemy_script.CheckOrder();
		}
	}

	public void LaunchGrab()
	{
		if (throwing > 0 || !can_grab || land)
			return;

		// Pressing grab while punched, already grabbing or ground punching cancels the grab
		// instead of starting one.
		if (punched || grab || ground_punch_char != null)
		{
			EndGrab();
			return;
		}

		ResetCombo();
		LockControls();
		grab = true;
		PlaySound(Soundbank.wiff_grab_sound, Soundbank.Category.CHARACTER);
	}
}
