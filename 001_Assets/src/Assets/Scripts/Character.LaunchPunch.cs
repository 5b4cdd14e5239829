/*
 * Handles a character's ground contact, wall hits and the start of ground and air strikes. Each
 * frame-style check reads body_rigidbody2D velocity and ground_box position. CheckBottom either
 * settles a falling body (gravity off, joint on, combo reset, controls restored) or makes it
 * bounce with reduced speed. CheckWalls reflects punched bodies off Diagonal colliders or damages
 * Destructible ones. LaunchPunch picks a range, scans for targets and may hand off to
 * LaunchPunchGround, otherwise setting punch_lock_cooldown, combo and punch. LaunchKick forces the
 * finisher path and then calls LaunchPunch, so both share combo, punch, range, enemy_ground_pos
 * and the global_hits buffer.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class Character : MonoBehaviour, HasAudioManager
{
	protected void CheckBottom()
	{
		// Nothing is checked while frozen, caught, with special above 3, or while moving upward.
		if(freeze_cooldown > 0 || catched || special > 3)
			return;
		
		Vector3 speed_tmp = body_rigidbody2D.velocity;
		if(speed_tmp.y > 0)
			return;

		// A grounded body with its joint on either lifts off because a bounce is pending, or is
		// treated as resting when the joint distance is 0.02 or less.
		if(grounded && joint.enabled)
		{
			if(bounce)
			{
				grounded = false;
				joint.enabled = false;
			}
			else if(joint.distance <= 0.02f)
				return;
		}

		// A falling body whose gravity was raised gets three quarters of jump_mass instead, e.g.
		// jump_mass 4 gives gravityScale 3.
		if(speed_tmp.y < 0 && body_rigidbody2D.gravityScale > initial_gravity)
			body_rigidbody2D.gravityScale = jump_mass * 0.75f;

		// Ejected characters are measured from action_point, and an upside-down body (z rotation
		// 180) probes 0.5 lower.
		Vector2 position = ejected ? action_point.transform.position : transform.position;
		if(transform.rotation.eulerAngles.z == 180)
			position.y -= 0.5f;

		// While airborne with the camera locked, a 0.5-unit downward linecast against CameraBorder
		// that meets BorderBottom sets locked_y to the current height. The landing test then
		// succeeds at the screen edge.
		if(!grounded && !spawn_attack && CameraFollowing.locked && !IsBoss6())
		{
			int cpt = Physics2D.LinecastNonAlloc(position, new Vector2(position.x, position.y - 0.5f), global_hits, 1 << LayerMask.NameToLayer("CameraBorder"));
			if(cpt > 0 && global_hits[0].transform.name == "BorderBottom")
				locked_y = position.y;
		}

		// Landing happens at or below locked_y, or within 0.005 above the ground box.
		if(position.y <= locked_y || position.y <= ground_box.transform.position.y + 0.005f)
		{
			if(!bounce)
			{
				// With gravity zero and the joint re-enabled, the body stays pinned to the ground
				// box, while horizontal speed carries on through velocity and slide_speed.
				body_rigidbody2D.gravityScale = 0;
				DamageLeech(kick_damage);
				slide_speed = speed_tmp.x;
				grounded = true;
				joint.enabled = true;
				transform.rotation = Quaternion.Euler(Vector3.zero);
				body_rigidbody2D.velocity = new Vector2(speed_tmp.x, 0);
				ground_box_rigidbody2D.velocity = Vector2.zero;
				last_speed = Vector2.zero;
				speed_x_saved = 0;
				store_ejection_force = Vector2.zero;

				// A player holding a grabbed character ends in SmashAirDown and returns before the
				// shared landing cleanup below.
				if(IsPlayer() && grab_char_script != null)
				{
					grab_char_script.transform.rotation = Quaternion.Euler(Vector3.zero);
					SmashAirDown();
					return;
				}
				else
				{
					if(air_combo == 1)
						EndPunchAir();
					ResetCombo();
					if(spawn_attack)
					{
						PlaySound(Soundbank.land_sound, audio_ground_category, Name.NONE);
						if(enemy_script != null)
							enemy_script.ActivatePunchGround();
					}
					else if(hited_balls && current_life > 0)
						hited_balls = false;
					else if(controls_activated || (!punched && dash != 0))
					{
						// The Land animation plays only on a real downward speed (below -0.1) with
						// no hit in progress. Controls stay locked until EndLand releases them.
						if(!hited && !struck && speed_tmp.y < -0.1f && !IsBoss8() && can_fall && can_jump)
						{
							land = true;
							anim.Play("Land", -1, 0f);
							LockControls();
							PlaySound(Soundbank.land_sound, audio_ground_category, Name.NONE);
						}
					}
				}

				if(fall_detection_zone != null)
				{
					fall_detection_zone.ResetLauncher();
					fall_detection_zone.Land();
				}

				ejected = false;
				hard_punched = false;

				ground_box_collider.size = ground_box_collider_size;

				attackers.Clear();

				// Zero life dies first. A struck body that cannot fall ends its hit states.
				// ReleaseControls is skipped while land is set, because EndLand does it.
				if(current_life == 0)
					Die();
				else if(!can_fall && struck)
				{
					EndHited();
					EndStruck();
				}
				else if(!punched && !land)
					ReleaseControls();
			}
			else
			{
				// Stored throw damage is dealt once on impact and then cleared.
				if(temp_throw_damage > 0)
				{
					Damage(temp_throw_damage);
					temp_throw_damage = 0;
				}

				// Bounce speed divides x by 1.9 and reverses y divided by 2.8, so (3.8, -14)
				// becomes (2, 5).
				body_rigidbody2D.velocity = new Vector2(speed_tmp.x / 1.9f, -speed_tmp.y / 2.8f);
				struck = false;

				if(punched)
				{
					// An ejected character is snapped to its ground box, laid down and set
					// upright.
					if(ejected)
					{
						next_pos = position;
						ejected = false;
						EndEjected();
						anim.Play("LayDown", -1, 0f);
						transform.position = ground_box.transform.position;
						transform.rotation = Quaternion.Euler(Vector3.zero);
						if(little_char)
							DoFlip();
					}
					hard_punched = false;

					// Effects run only when visible or right of the camera x minus 20. A fall
					// faster than -25 counts as a hard impact, with shake, heavy sound, a
					// GroundImpact instance and hard_punched set.
					if(is_visible || transform.position.x > Camera.main.transform.position.x - 20)
					{
						if(speed_tmp.y < -25f)
						{
							ShakeAndVibrate(CameraShake.ShakeType.FOCUS_SMASH_DOWN, Vibration.Type.FOCUS_SMASH_DOWN);
							PlaySound(Soundbank.fall_extra_hard_sound, audio_ground_category, char_name);
							Instantiate(Resources.Load("GroundImpact"), ground_box.transform.position, Quaternion.Euler(Vector3.zero));
							hard_punched = true;
						}
						else
						{
							PlaySound(Soundbank.fall_sound, audio_ground_category, char_name);
							Shake(CameraShake.ShakeType.FALL);
						
							if(fall_detection_zone != null)
							{
								fall_detection_zone.ResetLauncher();
								fall_detection_zone.Land();
							}
						}
					}
					else if(fall_detection_zone != null)
					{
						fall_detection_zone.ResetLauncher();
						fall_detection_zone.Land();
					}
				}
				else
					hited = false;
				// Clearing bounce makes the next ground contact take the settling branch.
				bounce = false;
				attackers.Clear();

				if(pre_fall)
				{
					ejected = false;
					anim.Play("LayDown", -1, 0f);
					transform.rotation = Quaternion.Euler(Vector3.zero);
					pre_fall = false;
				}
				LockControls(false);
			}
			if(footprints != null)
				footprints.Resume();
		}
	}

	protected virtual void CheckWalls()
	{
		// The x sign of the velocity chooses the cast direction. The cast is one unit wide,
		// centred on the ground box and shifted 0.5 toward the sign of move.y. It checks the
		// WallTop, WallBottom and Destructible layers.
		if(IsBoss6())
			return;

		Vector3 vertical_speed = body_rigidbody2D.velocity;
		if(vertical_speed.x == 0)
			return;
		
		Vector2 position = ground_box.transform.position;
		int cpt = Physics2D.LinecastNonAlloc(new Vector2(position.x - Mathf.Sign(vertical_speed.x) * 0.5f, position.y + (move.y != 0 ? Mathf.Sign(move.y) * 0.5f : 0)), new Vector2(position.x + Mathf.Sign(vertical_speed.x) * 0.5f, position.y + (move.y != 0 ? Mathf.Sign(move.y) * 0.5f : 0)), global_hits, 1 << LayerMask.NameToLayer("WallTop") | 1 << LayerMask.NameToLayer("WallBottom") | 1 << LayerMask.NameToLayer("Destructible"));
		
		for(int i = 0; i < cpt; i++)
		{
			RaycastHit2D hit = global_hits[i];
			if(hit.collider == null)
				continue;

			// Every hit cancels pending movement targets, including those of enemy_script.
			enemy_ground_pos = Vector2.zero;
			destination_position = Vector2.zero;

			if(enemy_script != null)
			{
				enemy_script.target_destination = Vector2.zero;
				enemy_script.target_reached = true;
			}

			// Only punched characters, or airborne ones that cannot fall, react to walls.
			if(punched || (!grounded && !can_fall))
			{
				Diagonal diagonal = hit.collider.gameObject.GetComponent<Diagonal>();
				// A Diagonal reflects x scaled by collision_factor, adds 0.5 upward and halves and
				// reverses slide_speed. collision_dir then takes the sign of the old x speed, and
				// while it stays non-zero, later hits skip this reflection.
				if(diagonal != null && collision_dir == 0)
				{
					Vector2 position_tmp = ground_box.transform.position;
					position_tmp.x -= collision_dir * 0.1f;
					ground_box.transform.position = position_tmp;
					collision_dir = (int)Mathf.Sign(vertical_speed.x);
					vertical_speed.x *= -1 * diagonal.collision_factor;
					vertical_speed.y += 0.5f;
					body_rigidbody2D.velocity = vertical_speed;
					slide_speed *= -0.5f;
					DoFlip();
				}
				else
				{
					Destructible wall = hit.collider.gameObject.GetComponent<Destructible>();
					// A Destructible with life left is damaged by throw_damage only from an
					// airborne punched character that is not frozen.
					if(wall != null && wall.GetLife() > 0 && !grounded && punched && freeze_cooldown == 0)
					{
						wall.SetDir(dir_x);
						wall.TakeDamage(throw_damage);
					}
				}
			}
		}
	}

	protected void EndLand()
	{
		// Closes the landing lock started in CheckBottom and clears the air combo count.
		land = false;
		air_combo = 0;
		ReleaseControls();
	}

	public void LaunchPunch(int horizontal, bool force_ground = false)
	{
		// Punches are refused while hurt (unless invulnerable), jumping, dashing, caught,
		// throwing, focused, preparing a weapon or holding a broken one.
		if(((hited || struck || punched) && !invulnerability) || jump || dash != 0 || catched || throwing != 0 || (weapon != null && weapon.GetLife() == 0) || prepared_weapon != null || focus)
			return;

		if(punch_lock_cooldown > 0)
			return;

		DamageLeech(punch_damage);

		if(grounded)
		{
			Vector2 position = ground_box.transform.position;

			if(punch_tp)
				CheckPunchTP();

			CheckWeapon();

			// Past nb_combos, punch 2, 3 or 4 selects its finisher range and any other value
			// selects kick_range. Before that, punch_range is used, plus the weapon's range or
			// shoot_range; nb_combos -1 always takes the weapon path.
			range = combo >= nb_combos ? (punch == 2 ? combo2_range : punch == 3 ? combo3_range : punch == 4 ? combo4_range : kick_range) : punch_range;
			if(combo < nb_combos || nb_combos == -1)
			{
				if(weapon != null)
				{
					range = punch_range;
					if(!weapon.IsGun())
						range += weapon.range;
					else
						range += weapon.shoot_range;
				}
			}

			// The cast starts 0.5 behind the ground box and reaches range ahead along dir_x.
			List<RaycastHit2D> hits = ThrowRaycast(new Vector2(position.x - dir_x * 0.5f, position.y), new Vector2(position.x + dir_x * range, position.y), 1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Destructible"), 1);

			bool hit = false;
			Character target = null;
			Character enemy = null;
			Character nearest_enemy = null;
			// hit marks a standing enemy that can take damage, or any collider without a
			// Character. target is a downed or small grounded enemy within punch_range (1.5 times
			// that if it is already ground_punch_char) that nobody else is attacking.
			foreach(RaycastHit2D new_hit in hits)
			{
				Collider2D sprite = new_hit.collider;
				if(sprite == null || sprite.gameObject.GetInstanceID() == ground_box.GetInstanceID())
					continue;

				if(sprite.tag == "Destructible")
					continue;

				if(!IsEnemy(sprite.gameObject))
					continue;

				GameObject tmp = sprite.gameObject.transform.parent.FindChild("Body").gameObject;
				enemy = tmp.GetComponent<Character>();

				if(nearest_enemy == null && enemy != null && enemy.CanTakeDamage(this, false, can_hit_air, weapon))
					nearest_enemy = enemy;

				if(enemy != null)
				{
					if(punch >= 0 && enemy.CanTakeDamage(this, false, can_hit_air))
						hit = true;
					else if(enemy.little_char || (enemy.punched && !enemy.bounce && enemy.hited))
					{
						if(enemy.grounded && enemy.current_life > 0)
						{
							if(enemy.attackers.Count == 0 || ground_punch_char == enemy)
							{
								if(Vector2.Distance(position, enemy.ground_box.transform.position) < punch_range || (ground_punch_char == enemy && Vector2.Distance(position, enemy.ground_box.transform.position) < punch_range * 1.5f))
								{
									if(ground_punch_char != null && ground_punch_char.GetInstanceID() == enemy.GetInstanceID())
										target = enemy;
									else if(ground_punch_char == null)
										target = enemy;
								}
							}
						}
					}

					// Without a weapon, an enemy whose punch is negative turns the strike into
					// kick 1 by pushing combo past nb_combos.
					if(weapon == null && enemy.punch < 0)
					{
						punch = 1;
						combo = nb_combos + 1;
					}
				}
				else
					hit = true;
			}

			if(can_punchground && combo <= nb_combos)
			{
				// A ground punch wins when a target exists and no standing enemy was hit, or when
				// force_ground is set.
				if(target != null && (!hit || force_ground))
				{
					if(IsEnemy(target.ground_box, true))
					{
						LaunchPunchGround(target, true, true);
						return;
					}
				}
			}

			if(combo < nb_combos || nb_combos == -1)
			{
				if(weapon != null)
				{
					// Weapon strikes take their lock from weapon.lock_time, scaled by the berserk
					// or perma-boost coefficient, and return before any combo counting.
					punch_lock_cooldown = weapon.lock_time;
					if(berserk)
						punch_lock_cooldown *= berserk_lock_coeff;
					else if(HasPermaBoost())
						punch_lock_cooldown *= Global.low_berserk_lock_coeff;

					combo = -1;
					punch = 1;

					if(horizontal != 0)
						Look(-horizontal);

					// For small weapons a player gets a stop point 1.8 units short of the nearest
					// enemy along dir_x. Its x is clamped to 5–95% of the viewport width.
					if(nearest_enemy != null && nearest_enemy.CanTakeDamage(this, true, can_hit_air) && weapon.IsSmall() && type == Global.Tags.player)
					{
						enemy_ground_pos = nearest_enemy.ground_box.transform.position;
						enemy_ground_pos.x -= dir_x * 1.8f;
						enemy_ground_pos.y -= 0.1f;
						Vector3 view_position = Camera.main.WorldToViewportPoint(enemy_ground_pos);
						if(view_position.x < 0.05f)
							enemy_ground_pos.x = Camera.main.ViewportToWorldPoint(new Vector3(0.05f, view_position.y, view_position.z)).x;
						else if(view_position.x > 0.95f)
							enemy_ground_pos.x = Camera.main.ViewportToWorldPoint(new Vector3(0.95f, view_position.y, view_position.z)).x;
					}

					if(weapon.CanBeHold())
						weapon.PlaySound(Soundbank.stab_start_sound, Soundbank.Category.CHARACTER, char_name);
					else if(!weapon.IsGun())
						weapon.PlaySound(Soundbank.wiff_sound, Soundbank.Category.CHARACTER, char_name);
					return;
				}
			}

			if(combo < nb_combos)
			{
				punch_lock_cooldown = combo_cooldowns.z;
				if(berserk)
					punch_lock_cooldown *= berserk_lock_coeff;
				else if(HasPermaBoost())
					punch_lock_cooldown *= Global.low_berserk_lock_coeff;
				
				// The combo advances only when combo_cooldowns.y minus combo_cooldown is at least
				// combo_cooldowns.x. With y 0.5 and x 0.2, combo_cooldown must be 0.3 or less.
				if(combo_cooldowns.y - combo_cooldown >= combo_cooldowns.x)
				{
					if(horizontal != 0)
						Look(-horizontal);
					combo_cooldown = combo_cooldowns.y;
					if(berserk)
						combo_cooldown *= berserk_lock_coeff;
					else if(HasPermaBoost())
						combo_cooldown *= Global.low_berserk_lock_coeff;

					combo++;
					punch = 1;
				}
				PlaySound(Soundbank.wiff_punch_sound, Soundbank.Category.CHARACTER, Name.NONE);
			}
			else if(combo >= nb_combos)
			{
				// Each finisher sets its own lock time. Kick 3 aims combo3_range minus 1 short of
				// the nearest enemy, moves 0.05 further from its own height and clamps to the
				// viewport. With no such enemy it aims straight ahead.
				if(punch == 1)
					punch_lock_cooldown = kick1_cooldown;
				else if(punch == 2)
					punch_lock_cooldown = kick2_cooldown;
				else if(punch == 3)
				{
					punch_lock_cooldown = kick3_cooldown;
					if(nearest_enemy != null && nearest_enemy.CanTakeDamage(this, false, can_hit_air))
					{
						enemy_ground_pos = nearest_enemy.ground_box.transform.position;
						enemy_ground_pos.x -= dir_x * (combo3_range - 1);
						if(enemy_ground_pos.y < position.y)
							enemy_ground_pos.y -= 0.05f;
						else
							enemy_ground_pos.y += 0.05f;
						Vector3 view_position = Camera.main.WorldToViewportPoint(enemy_ground_pos);
						if(view_position.x < 0.05f)
							enemy_ground_pos.x = Camera.main.ViewportToWorldPoint(new Vector3(0.05f, view_position.y, view_position.z)).x;
						else if(view_position.x > 0.95f)
							enemy_ground_pos.x = Camera.main.ViewportToWorldPoint(new Vector3(0.95f, view_position.y, view_position.z)).x;
					}
					else
						enemy_ground_pos = new Vector2(position.x + dir_x * (combo3_range - 1), position.y);
				}
				else if(punch == 4)
				{
					punch_lock_cooldown = kick4_cooldown;
					if(char_name != Name.IVAN)
						slash_speed = speed.x * dir_x;
				}
				if(berserk)
					punch_lock_cooldown *= berserk_lock_coeff;
				else if(HasPermaBoost())
					punch_lock_cooldown *= Global.low_berserk_lock_coeff;

				if(little_char)
				{
					// Small characters play the seek sound on about 80% of swings.
					if(UnityEngine.Random.Range(0.0f, 1.0f) > 0.2f)
						PlaySound(Soundbank.vx_seek_sound, Soundbank.Category.CHARACTER, Name.NONE);
				}
				else
					PlaySound(Soundbank.wiff_kick_sound, Soundbank.Category.CHARACTER, Name.NONE);
			}
		}
		else if(combo < combo_air_cooldowns.Count - 1 && combo_done == false)
		{
			if(combo_air_cooldowns[combo].y - combo_cooldown >= combo_air_cooldowns[combo].x)
			{
				punch = 1;
				combo_cooldown = combo_air_cooldowns[combo].y;
				combo++;
				combo_done = true;
				PlaySound(Soundbank.wiff_kick_sound, Soundbank.Category.CHARACTER, Name.NONE);
			}
		}
	}

	protected virtual bool CheckPunchTP()
	{
		// Picks the nearest eligible enemy whose ground box lies within 5–95% of the viewport.
		// distance_min starts at 999.
		Vector2 position = ground_box.transform.position;
		Vector2 destination = Vector2.zero;
		int direction = 0;
		float distance_min = 999;
		List<Character> characters = GameManager.GetCharacters();
		foreach (Character character in characters)
		{
			if(!character.is_visible || character == this || !IsEnemy(character.ground_box) || character.GetLife() == 0 || character.special <= -3 || !character.grounded || character.ground_punch_char != null)
				continue;

			// Same-type characters are allies unless versus mode is on.
			if (type == character.type && !GameManager.versus)
				continue;

			Vector2 new_destination = character.ground_box.transform.position;

			Vector3 view_position = Camera.main.WorldToViewportPoint(new_destination);
			if(view_position.x < 0.05 || view_position.x > 0.95)
				continue;

			float distance_tmp;
			int direction_tmp = 0;
			// Downed or small enemies get a spot 0.1 from them on the camera-centre side, standing
			// ones a spot punch_range minus 0.5 away, and others their own position. direction
			// records which side was used.
			if((character.punched && character.hited) || character.little_char)
			{
				float x_view_position = new_destination.x;
				Vector3 v = Camera.main.transform.position;
				if(x_view_position > v.x)
				{
					direction_tmp = 1;
					new_destination.x -= 0.1f;
				}
				else
				{
					direction_tmp = -1;
					new_destination.x += 0.1f;
				}
			}
			else if(!character.punched)
			{
				float x_view_position = new_destination.x;
				Vector3 v = Camera.main.transform.position;
				if(x_view_position > v.x)
				{
					direction_tmp = 1;
					new_destination.x += (punch_range - 0.5f) * -1;
				}
				else
				{
					direction_tmp = -1;
					new_destination.x += punch_range - 0.5f;
				}
			}

			distance_tmp = Vector2.Distance(new_destination, position);
			if(distance_tmp < distance_min)
			{
				destination = new_destination;
				distance_min = distance_tmp;
				direction = direction_tmp;
			}
		}

		// A zero destination means no candidate. Otherwise both the ground box and the body jump
		// there, and the body flips to face the enemy.
		if(destination != Vector2.zero)
		{
			Transform t = ground_box.transform;
			t.position = position = destination;
			transform.position = position;
			if(direction != dir_x)
				DoFlip();
			return true;
		}

		return false;
	}

	public void LaunchKick(int horizontal, int punch_value = 1)
	{
		if(((hited || struck || punched) && !invulnerability) || jump || dash != 0 || catched)
			return;

		// Berserk characters ignore the lock before their last combo steps.
		if(berserk && combo < nb_combos - 1)
		{}
		else if(punch_lock_cooldown > 0)
			return;
		
		if(punch == -1 || ground_punch_char != null)
			DoEndPunchGround();

		// Kicks leech kick_damage here and punch_damage again inside LaunchPunch.
		DamageLeech(kick_damage);

		if(punch_value == 1)
			range = kick_range;
		else if(punch_value == 2)
			range = combo2_range;
		else if(punch_value == 3)
			range = combo3_range;
		else if(punch_value == 4)
			range = combo4_range;

		// Pushing combo past nb_combos with combo_cooldown zero sends LaunchPunch to its finisher
		// branch, where range is chosen again from punch.
		combo = nb_combos + 1;
		combo_cooldown = 0;
		punch = punch_value;
		LaunchPunch(horizontal, false);
		punch_given = 0;
	}
}
