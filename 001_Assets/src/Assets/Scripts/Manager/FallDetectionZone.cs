/*
 * A trigger zone that turns a thrown character, weapon or corpse into a projectile that hurts
 * whatever it overlaps. Awake reads the parent's tag to decide which one of the three scripts this
 * zone serves. HurtHard, Ejection or ForceEjection arm the zone and store a force, SetLauncher
 * records who threw it, and OnTriggerStay2D then filters overlapping hitboxes by team rules and
 * vertical distance before applying character, weapon or corpse impact effects. Land disarms the
 * zone and saves the NPC hit count to the stats when it beats the stored value.
 */
using UnityEngine;

public class FallDetectionZone : MonoBehaviour
{
	[HideInInspector] public Weapon weapon_script;

	private bool can_hurt;
	private bool force_detection;
	private Vector2 ejection_force = Vector2.zero;

	private Transform body_transform;
	private Character char_script;
	private Corpse corpse_script;
	private Character launcher;
	private CameraShake camera_shake;
	private int npc_fall;

	private void Awake ()
	{
		// The body sits under the grandparent as "Body"; only one of char_script, weapon_script or
		// corpse_script is set, chosen by the parent's tag, and the others stay null, which the
		// trigger logic uses to tell the cases apart.
		body_transform = transform.parent.parent.Find ("Body");
		if (transform.parent.tag == Global.Tags.player || transform.parent.tag == Global.Tags.enemy || transform.parent.tag == Global.Tags.berserk || transform.parent.tag == Global.Tags.ally || transform.parent.tag == Global.Tags.neutral) {
			char_script = body_transform.GetComponent<Character> ();
		} else if (transform.parent.tag == Global.Tags.weapon) {
			weapon_script = body_transform.GetComponent<Weapon> ();
		} else if (transform.parent.tag == Global.Tags.corpse) {
			corpse_script = body_transform.GetComponent<Corpse> ();
		}
		camera_shake = Camera.main.GetComponent<CameraShake> ();
	}

	/// <summary>
	/// Same effect as Ejection: arms the zone and stores the force used for character-on-character
	/// hits and corpse hits.
	/// </summary>
	public void HurtHard (Vector2 current_ejection_force)
	{
		can_hurt = true;
		ejection_force = current_ejection_force;
	}

	public void Ejection (Vector2 current_ejection_force)
	{
		can_hurt = true;
		ejection_force = current_ejection_force;
	}

	/// <summary>
	/// force_detection skips the launcher and team filters in OnTriggerStay2D and in the weapon
	/// branch, so a forced ejection hits regardless of who threw it.
	/// </summary>
	public void ForceEjection (Vector2 current_ejection_force)
	{
		force_detection = true;
		Ejection (current_ejection_force);
	}

	public void Land ()
	{
		can_hurt = false;
		force_detection = false;
		// npc_fall is never reset here, so it acts as a running count compared with the saved
		// stat; for example a count of 3 against a stored 2 stores 3 and checks the STRIKE
		// achievement.
		if (npc_fall > Toolbox.GetStat (GameStats.StatType.NPC_FALL)) {
			Toolbox.SetStat (GameStats.StatType.NPC_FALL, npc_fall);
			Toolbox.CheckAchievement (GameAchievements.AchievementType.STRIKE);
		}
	}

	public void SetLauncher (Character char_script)
	{
		launcher = char_script;
	}

	public void ResetLauncher ()
	{
		launcher = null;
	}

	/// <summary>
	/// A zone armed without a launcher still reports inactive, even though forced or corpse hits
	/// can still land.
	/// </summary>
	public bool IsActive ()
	{
		return can_hurt && launcher != null;
	}

	private void OnTriggerStay2D (Collider2D other)
	{
		// Nothing happens unless the zone is armed, and in addition it needs a corpse, a launcher
		// or a forced ejection.
		if (!can_hurt || (corpse_script == null && launcher == null && !force_detection)) {
			return;
		}

		// The overlapping collider must have a parent tagged "Character" or be tagged "Weapon"
		// itself; these are literal strings, not the Global.Tags values used elsewhere.
		if (body_transform == null || other.transform.parent == null || (other.transform.parent.tag != "Character" && other.transform.tag != "Weapon")) {
			return;
		}

		// Without force_detection, at least one of these must hold: a corpse not launched by this
		// zone's own character, a weapon meeting a weapon, a launcher whose ground box is enemy,
		// berserk or neutral, or a non-enemy launcher with friendly fire on, a target tagged
		// enemy, berserk or neutral, or a weapon-owned zone.
		if (!force_detection && !(corpse_script != null && (launcher == null || launcher != char_script) ||
		                         weapon_script != null && other.transform.tag == "Weapon" ||
		                         launcher != null && launcher.ground_box != null && (launcher.ground_box.tag == Global.Tags.enemy || launcher.ground_box.tag == Global.Tags.berserk || launcher.ground_box.tag == Global.Tags.neutral) ||
		                         launcher != null && launcher.ground_box != null && launcher.ground_box.tag != Global.Tags.enemy && (GameManager.friendly_fire ||
		    other.tag == Global.Tags.enemy ||
		    other.tag == Global.Tags.berserk ||
		    other.tag == Global.Tags.neutral||
		    weapon_script != null))) {
			return;
		}

		// Vertical gap between this body and the target, later required to fall strictly between
		// 0.1 and 3.5.
		float hit_distance_from_floor = Mathf.Abs (body_transform.position.y - other.transform.position.y);

		if (char_script != null) {
			if (char_script.transform.rotation.eulerAngles.z == 180) {
				// A character rotated 180 degrees around z gets its gap reduced by 2.5 before the
				// range test.
				hit_distance_from_floor -= 2.5f;
			}
		}

		if (char_script != null && char_script.land) {
			hit_distance_from_floor++;
		}

		if (char_script != null && char_script.spawn_attack) {
			hit_distance_from_floor++;
		}

		Character el_other = other.transform.parent.GetComponentInChildren<Character> ();

		// Bosses get 2 subtracted, and a negative result is lifted to 0.2 so it still passes the
		// 0.1 floor; a gap of 1.5 becomes -0.5, then 0.2.
		if (char_script != null && el_other != null && el_other.char_name == Character.Name.BOSS) {
			hit_distance_from_floor -= 2;
			if (hit_distance_from_floor < 0) {
				hit_distance_from_floor = 0.2f;
			}
		}
			
		if (hit_distance_from_floor > 0.1f && hit_distance_from_floor < 3.5f) {
			Weapon ya_weapon = other.transform.parent.GetComponentInChildren<Weapon>();

			// When the target is missing, refuses damage, shares the launcher's type or was
			// already hit by this character, the empty branches list the exceptions that still go
			// on to the hit code; anything else returns.
			if (!force_detection) {
				if (el_other == null || !el_other.CanTakeDamage (char_script, false, true, weapon_script) ||
				    (launcher != null && el_other.GetCharType () == launcher.GetCharType ()) ||
				    (char_script != null && el_other.attackers.Contains (char_script))) {
					if (el_other != null && !el_other.CanTakeDamage (char_script, false, true, weapon_script) && el_other.little_char && hit_distance_from_floor < 2) {
					} else if (el_other != null && launcher != null && el_other != launcher && el_other.CanTakeDamage (char_script, false, false) && launcher.IsEnemyTag () && el_other.GetCharType () == launcher.GetCharType () && hit_distance_from_floor < 2) {
					} else if (weapon_script != null && el_other != null && el_other.CanTakeDamage (char_script, false, true, weapon_script) && el_other.GetCharType () == launcher.GetCharType () && GameManager.friendly_fire && launcher != el_other) {
					} else if (weapon_script != null && ya_weapon != null && weapon_script.ejected && ya_weapon.ejected) {
					} else if (corpse_script != null && el_other != null && launcher != el_other && el_other.CanTakeDamage (char_script, false, true, weapon_script)) {
					} else {
						return;
					}
				}
			}

			Vector2 current_speed = Vector2.zero;
			Vector2 other_speed = Vector2.zero;

			if (char_script != null) {
				current_speed = char_script.GetComponent<Rigidbody2D> ().velocity;
			}
			if (el_other != null) {
				other_speed = el_other.GetComponent<Rigidbody2D> ().velocity;
				// For a target that is not punched, its horizontal speed is read from its ground
				// box body instead.
				if (!el_other.punched) {
					other_speed.x = el_other.ground_box.GetComponent<Rigidbody2D> ().velocity.x;
				}
			}

			if (char_script != null && el_other != null && el_other.GetLife () > 0) {
				// One side must be airborne while the other is grounded; when this character is
				// the grounded one, horizontal speeds must be zero or opposite in sign, so 2
				// against -1 passes but 2 against 1 does not.
				if ((!char_script.grounded && el_other.grounded && !el_other.punched) || (!el_other.grounded && char_script.grounded && !char_script.punched && (current_speed.x == 0 || other_speed.x == 0 || Mathf.Sign (current_speed.x) != Mathf.Sign (other_speed.x)))) {
					// && binds tighter than ||: an ejected or spawn-attacking character only hits
					// while its vertical speed is below 1, and a hard-punched one always hits.
					if (char_script.ejected && current_speed.y < 1 || char_script.spawn_attack && current_speed.y < 1 || char_script.hard_punched) {
						// Half of the stored force is passed on; with no horizontal part the
						// target is pushed down at -2 instead.
						Vector2 reduced_eject = ejection_force / 2;
						if (reduced_eject.x == 0) {
							reduced_eject.y = -2;
						}

						if (el_other.CanTakeDamage (char_script, true)) {
							char_script.SlowEjection ();
						}
						el_other.HurtAirFall (reduced_eject);
						// Recording the attacker makes the attackers check earlier in this method
						// reject repeated hits by this character.
						el_other.attackers.Add (char_script);


						if (launcher != null && launcher.ground_box.tag == Global.Tags.player) {
							launcher.ManageScore (PlayerScore.ScoreType.FALL_COLLISION);
						}

						el_other.Damage (char_script.collision_damage);
						if (el_other.IsEnemyTag () && launcher != null && launcher.IsPlayer ()) {
							// Only enemies hit after a player launch raise the count saved by
							// Land.
							npc_fall++;
						}
							
						// An invulnerable thrown character disarms after its first hit.
						if(char_script.invulnerability){
							ResetLauncher ();
							Land ();
						}
						return;
					} 
				}
			}

			if (weapon_script != null && weapon_script.ejected && el_other != null && el_other.GetLife () > 0) {
				if (force_detection || (el_other.ground_box.tag != Global.Tags.player || (launcher != null && launcher.IsEnemyTag () || GameManager.friendly_fire))) {
					if (!force_detection) {
						// For CRS or RIOT_GIRL launchers, molotovs, explosives, flashbangs and
						// smoke pass through characters of the launcher's own type.
						Enemy el_other_enemy = launcher.GetComponent<Enemy> ();
						if (el_other_enemy != null) {
							if (el_other_enemy.ai_type == AI.Type.CRS || el_other_enemy.ai_type == AI.Type.RIOT_GIRL) {
								if (el_other.GetCharType () == launcher.GetCharType ()) {
									if (weapon_script.type == Weapon.Type.MOLOTOV || weapon_script.type == Weapon.Type.EXPLOSIVE || weapon_script.type == Weapon.Type.FLASHBANG || weapon_script.type == Weapon.Type.SMOKE) {
										return;
									}
								}
							}
						}

						// Throws between an ally and a player never land.
						if ((launcher != null && launcher.type == Global.Tags.ally && el_other.IsPlayer ()) || (launcher != null && launcher.IsPlayer () && el_other.type == Global.Tags.ally)) {
							return;
						}
					}

					if (weapon_script.ejected) {
						weapon_script.ResetEjection ();
					}

					// A weapon hitting another ejected weapon releases and damages the other
					// weapon instead of hurting the character.
					if (ya_weapon != null && ya_weapon.ejected) {
						ya_weapon.PlaySound (Soundbank.punch_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
						ya_weapon.Release (true);
						ya_weapon.TakeDamage ();
					
					} else if (weapon_script.eject_collision != Vector2.zero) {
						Vector2 eject_collision = weapon_script.eject_collision;
						// Multiplying by the parent's x scale mirrors the push to the side the
						// thrower faces.
						eject_collision.x *= transform.parent.localScale.x;

						if (el_other.berserk) {
							eject_collision = Vector2.zero;
						}
						el_other.HurtAirFallWeapon (eject_collision);

					} else {
						Vector2 eject_break = Vector2.zero;
						if (weapon_script.IsBreakable ()) {
							eject_break = weapon_script.eject_break;
							eject_break.x *= transform.parent.localScale.x;
						}

						if (el_other.berserk) {
							eject_break = Vector2.zero;
						}

						// Small weapons stab only grounded targets; otherwise a zero break vector,
						// as for non-breakable weapons or berserk targets, gives a light hurt and
						// any other a full hurt.
						if (weapon_script.type == Weapon.Type.SMALL) {
							if (el_other.grounded) {
								el_other.DoStab ((int)transform.parent.localScale.x);
							}
						} else if (eject_break == Vector2.zero) {
							el_other.HurtLight (eject_break);
						} else {
							el_other.HurtReal (eject_break);
						}
						if(weapon_script.type == Weapon.Type.FLASHBANG){
							Boss4 ya_boss4 = el_other.GetComponent<Boss4>();
							if(ya_boss4!=null){
								ya_boss4.HurtAirFallFlash();
							}
						}
					}

					if (launcher != null && launcher.ground_box.tag == Global.Tags.player) {
						if (weapon_script.charged) {
							launcher.ManageScore (PlayerScore.ScoreType.WEAPON_REVERSE);
						} else {
							launcher.ManageScore (PlayerScore.ScoreType.WEAPON_COLLISION);
						}
					}

					if (weapon_script.IsBreakable () && weapon_script.type == Weapon.Type.SMALL) {
						weapon_script.PlaySound (Soundbank.stab_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
					} else if (weapon_script.type != Weapon.Type.GUN){
						weapon_script.PlaySound (Soundbank.punch_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
					} else {
						if (el_other != null) {
							el_other.PlaySound (Soundbank.punch_sound, Soundbank.Category.CHARACTER, Character.Name.NONE);
						}
					}

					if (weapon_script.GetThrowDamage () > 0) {
						camera_shake.Shake (CameraShake.ShakeType.PUNCH);
					}

					if (el_other != null) {
						// A small weapon without poison kills outright any target that is neither
						// a boss nor a player.
						if (weapon_script.type == Weapon.Type.SMALL && weapon_script.poison_duration == 0 && el_other.char_name != Character.Name.BOSS && !el_other.IsPlayer ()) {
							el_other.Kill (new Vector2 (99, 3));
						} else {
							el_other.Damage (weapon_script.GetThrowDamage ());
							// Smoke never poisons; poison takes priority, so fire is applied only
							// when the poison vector is zero.
							Vector2 poison = weapon_script.type == Weapon.Type.SMOKE ? Vector2.zero : new Vector2 (
								                 weapon_script.poison_duration,
								                 weapon_script.damage_poison
							                 );
							Vector2 fire = new Vector2 (
								               weapon_script.fire_duration,
								               weapon_script.damage_fire
							               );
							if (poison != Vector2.zero) {
								el_other.DamagePoison (poison);
							} else if (fire != Vector2.zero) {
								el_other.DamageFire (fire);
							}

						}
						
						if (weapon_script.affect_particle_system != null) {
							GameObject particle = Instantiate (weapon_script.affect_particle_system) as GameObject;
							el_other.AffectParticleSystem (particle);
						}

						if (weapon_script.type != Weapon.Type.SMALL && weapon_script.GetThrowDamage () > 0) {
							el_other.LaunchEmitBlood (el_other.little_char?BloodEmitter.EmissionType.WEAPON_SMALL:BloodEmitter.EmissionType.WEAPON_BIG);
						}
					}

					// Smoke weapons are released without taking damage.
					weapon_script.Release (true);	
					if (weapon_script.type != Weapon.Type.SMOKE) {
						weapon_script.TakeDamage ();
					}

					return;
				}
			}

			// A corpse hit reuses the full stored force and the corpse's throw damage.
			if (corpse_script != null && corpse_script.ejected && el_other != null && el_other.GetLife () > 0) {
				el_other.HurtAirFall (ejection_force);
				camera_shake.Shake (CameraShake.ShakeType.PUNCH);
				el_other.Damage (corpse_script.throw_damage);
			}
		}
	}
}
