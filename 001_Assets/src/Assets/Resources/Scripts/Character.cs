/*
 * Resolves one attack by this character as a coroutine, covering punches, kicks, numbered special
 * strikes and held-weapon hits or shots. It waits for the end of the frame, gives up if the
 * attacker is disabled or has no attack queued, then derives damage, reach and ray count from the
 * shared fields punch, combo, nb_combos, weapon and the berserk or boost state. Rays cast forward
 * from the ground box or the grab point yield colliders. These are turned into weapon pickups,
 * interactions, a destructible target or hurt reactions, damage, score, shake and vibration on
 * other characters. After the scan it runs hit, destructible or miss bookkeeping, then clears
 * punch and, for finishers, combo, so the next call needs a fresh punch value.
 */
using UnityEngine;
using System.Collections;

public partial class Character : MonoBehaviour, HasAudioManager {

    protected IEnumerator Punch()
    {
        // Waiting for the end of the frame means the checks below read the state left after this
        // frame's updates rather than the state at the moment the coroutine was started.
        yield return new WaitForEndOfFrame();
        // Since && binds tighter than ||, punch == 0 always aborts, while being struck, punched,
        // grabbed or in freeze cooldown aborts only when the character is not invulnerable.
        if ((struck || punched || catched || freeze_cooldown > 0) && !invulnerability || punch == 0) {
            yield break;
        }

        // Rays start from the ground hitbox, or from the grab action point while this character is
        // grabbing and holding someone.
        Vector2 position = (Vector2)ground_box.transform.position;
        if (grab && pick) {
            position = (Vector2)action_point_grab.transform.position;
        }

        // A finisher is either a combo counter past nb_combos or a special punch index above 1.
        // With nb_combos 3, combo 4 counts, and punch 2 counts whatever combo is.
        bool last_combo = combo > nb_combos || punch > 1;
        float damage = punch_damage;
        Vector2 poison_stats = Vector2.zero;
        Vector2 decal = Vector2.zero;

        // Finishers take their damage from the kick value matching the punch index, with
        // kick_damage as the fallback for index 0 or 1.
        if (last_combo) {
            if (punch == 2) {
                damage = kick2_damage;
            } else if (punch == 3) {
                damage = kick3_damage;

                // For punch 3 the ray origin moves half a unit behind the character, so targets
                // overlapping its back are caught too.
                decal.x = -dir_x * 0.5f;
            } else if (punch == 4) {
                damage = kick4_damage;
            } else {
                damage = kick_damage;
            }
        }
        // Weapon damage and poison apply only to non-finisher hits, so kicks ignore the held
        // weapon. Guns use damage_shot, melee weapons use damage.
        if (!last_combo && weapon != null) {
            if (!weapon.IsGun()) {
                damage = weapon.damage;
            } else {
                damage = weapon.damage_shot;
            }
            poison_stats = new Vector2(weapon.poison_duration, weapon.damage_poison);
        }

        // Berserk and the permanent boost are exclusive multipliers, with berserk taking
        // precedence. For example, 10 damage with a coefficient of 2 becomes 20.
        if (berserk) {
            damage *= berserk_damage_coeff;
        } else if (HasPermaBoost()) {
            damage *= Global.low_berserk_damage_coeff;
        }

        // The comparison here is >=, unlike the > used for last_combo, so the last regular combo
        // step already gets kick_range before the overrides below.
        range = combo >= nb_combos ? kick_range : punch_range;
        // With a weapon on a non-finisher, reach is punch_range plus the weapon's melee or shot
        // range, e.g. 1.5 plus 1 gives 2.5. Otherwise the punch index may replace the range with a
        // combo-specific value.
        if ((combo < nb_combos || nb_combos == -1) && weapon != null) {
            range = punch_range;
            if (!weapon.IsGun()) {
                range += weapon.range;
            } else {
                range += weapon.shoot_range;
            }
        } else {
            if (punch == 2) {
                range = combo2_range;
            } else if (punch == 3) {
                range = combo3_range;
            } else if (punch == 4) {
                range = combo4_range;
            }
        }

        bool enemy_touched = false;
        Destructible destructible = null;
        Weapon.Type weapon_used = Weapon.Type.NONE;
        bool weapon_break = false;
        // nb_cast is the number of parallel rays passed to ThrowRaycast, and decal_y is the
        // vertical offset handed along with it.
        int nb_cast = 1;

        float decal_y = 0;
        if (weapon != null) {
            nb_cast = weapon.nb_cast;
            if (weapon.type == Weapon.Type.BIG || weapon.type == Weapon.Type.BIG_CUT) {
                decal_y = Global.two_handed_decal_y;
            } else if (weapon.type == Weapon.Type.GUN_BIG) {
                decal_y = Global.shot_decal_y;
            }
        }
        // Unarmed or single-ray weapons in berserk cast three rays at the berserk offset, widening
        // the vertical coverage of the strike.
        if(nb_cast == 1 && berserk) {
            decal_y = Global.berserk_decal_y;
            nb_cast = 3;
        }

        // The ray ends at full range when grounded or on punch 3, and at air_punch_range
        // otherwise. Only ground hitboxes, destructibles, collectibles and interactibles are hit.
        foreach (RaycastHit2D hit in ThrowRaycast(new Vector2(position.x + decal.x, position.y + decal.y), new Vector2(position.x + dir_x * (grounded || punch == 3 ? range : air_punch_range), position.y), (1 << LayerMask.NameToLayer("GroundHitbox")) | (1 << LayerMask.NameToLayer("Destructible")) | (1 << LayerMask.NameToLayer("Collectible")) | (1 << LayerMask.NameToLayer("Interactible")), nb_cast, decal_y)) {
            Collider2D collider = hit.collider;
            // Hits with no collider, hits on this character's own ground box and the collider
            // named Machine are ignored.
            if (collider == null || collider.gameObject.GetInstanceID() == ground_box.GetInstanceID() || collider.name == "Machine") {
                continue;
            }
            if (collider.tag == "Destructible") {
                // A DEALER AI holding a GUN_BIG_HOLD skips destructibles, so its shots carry on to
                // characters beyond them.
                if (enemy_script != null && enemy_script.ai_type == AI.Type.DEALER && weapon != null && weapon.type == Weapon.Type.GUN_BIG_HOLD) {
                    continue;
                }

                // Only a breakable destructible becomes the target. When several qualify, the one
                // closer to this character's ground box wins.
                Destructible current_destructible = collider.GetComponent<Destructible>();
                if (current_destructible != null && current_destructible.IsBreakable()) {
                    if (destructible == null || (destructible != null && Vector2.Distance((Vector2)ground_box.transform.position, (Vector2)current_destructible.transform.position) < Vector2.Distance((Vector2)ground_box.transform.position, (Vector2)destructible.transform.position))) {
                        destructible = current_destructible;
                    }
                }
                // The first destructible-tagged hit ends the scan, so nothing behind it is
                // processed.
                break;
            }
            // Weapon and interactible hits are handled and then skipped over, so the attack keeps
            // scanning past them.
            if (collider.gameObject.tag == Global.Tags.weapon) {
                CheckWeaponTouched(collider.transform.parent.GetComponentInChildren<Weapon>());
                continue;
            }
            if (collider.gameObject.tag == Global.Tags.interactible) {
                collider.SendMessage("DoCollision", SendMessageOptions.DontRequireReceiver);
                continue;
            }

            // Non-hostile targets are skipped unless this character is a boss, or an enemy-tagged
            // or BOSS character holding a gun. Hostile colliders need a parent because the
            // Character lookup below goes through it.
            if (!IsEnemy(collider.gameObject, false) && !IsBoss()) {
                if (!((IsEnemyTag() || char_name == Name.BOSS) && weapon != null && weapon.IsGun())) {
                    continue;
                }
            } else if (collider.transform.parent == null) {
                continue;
            }

            Character char_script = collider.transform.parent.GetComponentInChildren<Character>();
            if (char_script != null) {
                // Vertical separation between the two characters is eased by 3 for an ejected
                // target or an attacker that can hit air. A 4.5 gap with an ejected target becomes
                // 1.5 and passes the melee limit of 3.
                float distance = Mathf.Abs(transform.position.y - char_script.transform.position.y);
                if (char_script.ejected) {
                    distance -= 3f;
                }
                if (can_hit_air) {
                    distance -= 3f;
                }

                // Knockback starts from the finisher force or zero. Special punch indices then
                // replace it, and a weapon used at combo -1 uses its own eject_punch.
                Vector2 ejection_force = last_combo ? ejection_combo_force : Vector2.zero;
                int damage_type = (int)DamageType.DEFAULT;

                if (punch == 2) {
                    ejection_force = ejection_combo2_force;
                } else if (punch == 3) {
                    ejection_force = ejection_combo3_force;
                } else if (punch == 4) {
                    ejection_force = ejection_punch_force;
                }

                if (weapon != null && combo == -1) {
                    ejection_force = weapon.eject_punch;
                }

                if (berserk) {
                    ejection_force.x *= berserk_ejection_coeff;
                } else if (HasPermaBoost()) {
                    ejection_force.x *= Global.low_berserk_ejection_coeff;
                }

                // Forces are defined facing right and are mirrored by dir_x here, so every later
                // override must multiply by dir_x again.
                ejection_force.x *= dir_x;
                // A hit lands if CanTakeDamage accepts it, with a zero force flagging a light hit
                // and guns or can_hit_air allowing air hits. A holdable weapon also lands on a
                // target that is not already punched.
                if (char_script.CanTakeDamage(this, ejection_force == Vector2.zero, can_hit_air || (weapon != null && weapon.IsGun()), weapon, false) || weapon != null && weapon.CanBeHold() && !char_script.punched) {
                    // Airborne attackers only connect with finishers. The vertical tolerance is 3
                    // for melee and 20 for guns.
                    if (grounded || last_combo) {
                        if (distance < (weapon == null || !weapon.IsGun() ? 3f : 20f)) {
                            enemy_touched = true;

                            //Focus?
                            if (berserk || HasPermaBoost()) {
                                // A berserk or boosted non-enemy attacker with empty hands
                                // switches to the Focus move when an unarmored target's life is
                                // within focus_damage, ending this coroutine at once.
                                if (!IsEnemyTag() && char_script.GetLife() <= focus_damage && char_script.armor == 0 && weapon == null) {
                                    if (HasPermaBoost()) {
                                        anim.Play("ComboBerserk", -1, 0f);
                                    }
                                    focus = true;
                                    focus_charged = true;
                                    Focus();
                                    yield break;
                                }
                            }

                            // Lethality is judged with the damage computed so far, before any
                            // reaction below changes it.
                            bool enemy_killed = (char_script.GetLife() - damage <= 0);

                            if ((combo < nb_combos || nb_combos == -1) && weapon != null) {
                                weapon_used = weapon.type;

                                if (char_script.IsBoss4()) {
                                    char_script.GetComponent<Boss4>().HurtAirFallFlash();
                                }

                                // An airborne or hard-punched target gets the weapon's reception
                                // force instead, which keeps juggles going, and the attacker
                                // freezes for the weapon's freeze_duration.
                                if (char_script.ejected || char_script.hard_punched) {
                                    ejection_force = weapon.eject_punch_reception;

                                    if (berserk) {
                                        ejection_force.x *= berserk_ejection_coeff;
                                    } else if (HasPermaBoost()) {
                                        ejection_force.x *= Global.low_berserk_ejection_coeff;
                                    }

                                    ejection_force.x *= dir_x;
                                    FreezeAttack(weapon.freeze_duration);
                                } else if (weapon.IsBreakable()) {
                                    if (!weapon.IsGun()) {
                                        ejection_force = weapon.eject_break;

                                        if (berserk) {
                                            ejection_force.x *= berserk_ejection_coeff;
                                        } else if (HasPermaBoost()) {
                                            ejection_force.x *= Global.low_berserk_ejection_coeff;
                                        }

                                        ejection_force.x *= dir_x;
                                    }
                                    FreezeAttack(weapon.freeze_duration);
                                    weapon_break = true;
                                } else if (weapon.eject_punch != Vector2.zero) {
                                    ejection_force = weapon.eject_punch;

                                    if (berserk) {
                                        ejection_force.x *= berserk_ejection_coeff;
                                    } else if (HasPermaBoost()) {
                                        ejection_force.x *= Global.low_berserk_ejection_coeff;
                                    }

                                    ejection_force.x *= dir_x;
                                    FreezeAttack(weapon.freeze_duration);
                                } else if (weapon.type == Weapon.Type.SMALL_HOLD) {
                                    FreezeAttack(Global.punch_freeze_cooldown_max);
                                }

                                BloodEmitter.EmissionType emission = Weapon.IsBig(weapon.type) ? BloodEmitter.EmissionType.WEAPON_BIG : BloodEmitter.EmissionType.WEAPON_SMALL;
                                // A small non-poison blade shows a real stab against ordinary
                                // non-player characters or when the hit is lethal. Players and
                                // bosses that survive get the fake variant.
                                if (weapon.type == Weapon.Type.SMALL && poison_stats == Vector2.zero && (char_script.type != Global.Tags.player && !char_script.IsBoss() || char_script.current_life <= weapon.damage)) {
                                    if (char_name == Name.NATASHA || char_name == Name.BORIS) {
                                        emission = BloodEmitter.EmissionType.WEAPON_SMALL_UP;
                                    } else {
                                        char_script.SetBloodEmitterPosition(weapon.transform.position);
                                        emission = BloodEmitter.EmissionType.WEAPON_SMALL;
                                    }
                                } else if (weapon.type == Weapon.Type.SMALL && poison_stats == Vector2.zero) {
                                    emission = BloodEmitter.EmissionType.WEAPON_SMALL_FAKE;
                                } else if (weapon.type == Weapon.Type.SMALL_HOLD) {
                                    emission = BloodEmitter.EmissionType.NONE;
                                } else if (weapon.type == Weapon.Type.BIG) {
                                    damage_type = (int)DamageType.BIG_WEAPON;
                                } else if (weapon.IsGun() && char_script.char_name != Name.BOSS && !char_script.little_char && char_script.grounded && !char_script.IsCRS()) {
                                    damage_type = (int)DamageType.GUN;
                                    emission = BloodEmitter.EmissionType.HEAD_GUN_EXPLOSION;
                                } else if (weapon.type == Weapon.Type.BIG_CUT) {
                                    damage_type = (int)DamageType.SLICE_WEAPON;
                                } else if (weapon.type == Weapon.Type.BIG_HOLD) {
                                    emission = BloodEmitter.EmissionType.WEAPON_BIG_HOLD;
                                }

                                char_script.LaunchEmitBlood(emission);
                                ManageWeaponSound(char_script, enemy_killed, false);
                                // GUN_BIG effects and wear are applied once after the loop
                                // instead, so a shot passing through several targets costs one
                                // use.
                                if (weapon.type != Weapon.Type.GUN_BIG) {
                                    weapon.LaunchEffect();
                                    weapon.TakeDamage();
                                }
                            } else {
                                // Unarmed hits pick their sound by case. Slicing kicks use the
                                // slice sound, bosses use the bear claw or hard punch sound, and
                                // everything else goes through ManagePunchSound.
                                char_script.LaunchEmitBlood(last_combo ? BloodEmitter.EmissionType.COMBO : BloodEmitter.EmissionType.PUNCH);
                                if(punch == 2 && char_script.type != Global.Tags.player && kick2_type == DamageType.SLICE) {
                                    char_script.PlaySound(Soundbank.slice_sound, Soundbank.Category.CHARACTER, Name.NONE, false);
                                } else if(char_name == Name.BOSS) {
                                    if(IsBoss7()) {
                                        char_script.PlaySound(Soundbank.bear_claw_sound, Soundbank.Category.CHARACTER, Name.NONE, false);
                                    } else {
                                        char_script.PlaySound(Soundbank.punch_hard_sound, Soundbank.Category.CHARACTER, char_script.char_name, true);
                                    }
                                } else {
                                    ManagePunchSound(char_script, last_combo, enemy_killed);
                                }
                                if (last_combo) {
                                    if(punch == 3) {
                                        // After punch 3 the stored speed keeps only its vertical
                                        // part.
                                        last_speed = new Vector2(0f, body_rigidbody2D.velocity.y);
                                    }

                                    float freeze_time = Global.combo_freeze_cooldown_max;
                                    // Example: with combo_freeze_cooldown_max 0.5, an airborne
                                    // ALMA1 in Combo5-3 freezes for 0.2 instead.
                                    if(!grounded && char_name == Name.ALMA1 && anim_info.IsName("Combo5-3")) {
                                        freeze_time *= 0.4f;
                                    }
                                    FreezeAttack(freeze_time);
                                } else if(!berserk) {
                                    FreezeAttack(Global.punch_freeze_cooldown_max);
                                }
                            }

                            // Only one reaction is applied per target. The order is stab,
                            // electrocution, head explosion, light hit, hard or special finisher,
                            // and finally the generic force-based reactions.
                            if(weapon_used == Weapon.Type.SMALL && poison_stats == Vector2.zero) {
                                char_script.DoStab(dir_x);
                            } else if((weapon_used == Weapon.Type.SMALL_HOLD || weapon_used == Weapon.Type.BIG_HOLD) && !char_script.has_helmet_armor && !char_script.little_char) {
                                char_script.DoElectrocute(dir_x);
                                if (weapon != null && weapon.damage_material != null) {
                                    char_script.ChangeMaterial(weapon.damage_material);
                                }
                            } else if (damage_type == (int)DamageType.GUN && weapon_used != Weapon.Type.GUN_BIG && char_script.grounded && char_script.armor == 0 && !char_script.IsPlayer() && (char_script.type != Global.Tags.ally || GameManager.current_scene != "Level 2-1") && (char_script.current_life <= damage || Mathf.Abs(action_point.transform.position.x - char_script.transform.position.x) < Global.gun_max_distance_head_explosion)) {
                                char_script.ExplodeHead(this);
                            } else if (ejection_force == Vector2.zero) {
                                if (char_script.grounded && enemy_script != null && enemy_script.ai_type == AI.Type.SPECIAL_FORCE) {
                                    char_script.HurtBalls(false);
                                } else {
                                    Vector2 new_force = ejection_punch_force;
                                    new_force.x *= dir_x;
                                    char_script.HurtLight(berserk ? Vector2.zero : new_force);
                                }
                            } else if (berserk && weapon != null && weapon.type == Weapon.Type.BIG || (punch == 2 || punch == 3 || punch == 4)) {
                                char_script.hard_punched = true;

                                if (!char_script.can_fall && !char_script.IsBoss3()) {
                                    // Targets that cannot fall take 70% of the knockback, except
                                    // boss 3.
                                    ejection_force = new Vector2(ejection_force.x * 0.7f, ejection_force.y * 0.7f);
                                }

                                if (punch == 2) {
                                    if (char_script.type != Global.Tags.player && kick2_type == DamageType.SLICE) {
                                        // A slicing kick 2 on a non-player sets damage to 999 for
                                        // the later damage and kill checks.
                                        damage = 999;
                                        char_script.Slice(ejection_force);
                                    } else {
                                        char_script.HurtHard(ejection_force);
                                    }
                                } else {
                                    if (punch == 3 && (!char_script.can_fall || char_script.IsBoss())) {
                                        // Punch 3 against a target that cannot fall, or a boss,
                                        // turns the upward launch into a half-strength horizontal
                                        // shove. A y of 10 facing left becomes x -5, y 0.
                                        ejection_force.x = ejection_force.y * dir_x * 0.5f;
                                        ejection_force.y = 0f;
                                        char_script.HurtReal(ejection_force);
                                    } else if (punch == 4) {
                                        // Kick 4 knocks a target down if it would kill. It gives
                                        // bosses a light push at half the kick force, with the
                                        // boost multipliers reapplied, and stuns anyone else.
                                        if (char_script.GetLife() <= damage) {
                                            char_script.HurtBig(ejection_force);
                                        } else if (char_script.IsBoss()) {
                                            ejection_force.x = ejection_kick_force.x * dir_x * 0.5f;
                                            if (berserk) {
                                                ejection_force.x *= berserk_ejection_coeff;
                                            } else if (HasPermaBoost()) {
                                                ejection_force.x *= Global.low_berserk_ejection_coeff;
                                            }
                                            ejection_force.y = 0f;
                                            char_script.HurtLight(ejection_force);
                                        } else {
                                            char_script.HurtStun(ejection_force);
                                        }
                                    } else {
                                        char_script.HurtHard(ejection_force);
                                    }
                                }

                                // The target's fall detection zone is told that this character
                                // launched it.
                                FallDetectionZone fall_detection_zone = char_script.ground_box.transform.GetComponentInChildren<FallDetectionZone>();
                                if (fall_detection_zone != null) {
                                    fall_detection_zone.SetLauncher(this);
                                }
                            } else {
                                // A finisher on an already airborne target uses the reception
                                // force. Its boost scales y for punch 3 and x otherwise.
                                if (last_combo && (char_script.ejected || char_script.hard_punched)) {
                                    ejection_force = ejection_kick_reception_force;
                                    if (berserk) {
                                        if (punch == 3) {
                                            ejection_force.y *= berserk_ejection_coeff;
                                        } else {
                                            ejection_force.x *= berserk_ejection_coeff;
                                        }
                                    } else if (HasPermaBoost()) {
                                        if (punch == 3) {
                                            ejection_force.y *= Global.low_berserk_ejection_coeff;
                                        } else {
                                            ejection_force.x *= Global.low_berserk_ejection_coeff;
                                        }
                                    }
                                    ejection_force.x *= dir_x;
                                    char_script.HurtBig(ejection_force);
                                } else if (!char_script.grounded && can_hit_air) {
                                    char_script.HurtForce(ejection_force);
                                } else if (!char_script.can_fall && weapon_used == Weapon.Type.BIG) {
                                    // Big weapons on targets that cannot fall push at 70%, or at
                                    // 120% horizontally and 50% vertically for boss 3.
                                    Vector2 new_force = new Vector2(ejection_force.x * 0.7f, ejection_force.y * 0.7f);
                                    if (char_script.IsBoss3()) {
                                        new_force = new Vector2(ejection_force.x * 1.2f, ejection_force.y * 0.5f);
                                    }
                                    char_script.HurtForce(new_force);
                                } else if (damage_type == (int)DamageType.DEFAULT && !char_script.can_fall && last_combo && char_script.CanSlideBack()) {
                                    char_script.HurtLight(ejection_force);
                                } else if (damage_type == (int)DamageType.BIG_WEAPON || last_combo) {
                                    char_script.HurtBig(ejection_force);
                                } else {
                                    char_script.HurtReal(ejection_force);
                                }
                            }

                            // With no horizontal push, Look is called with the attacker's
                            // direction unless the target is grabbed and survives the hit.
                            if (ejection_force.x == 0) {
                                if (!char_script.catched || char_script.GetLife() <= damage) {
                                    char_script.Look(dir_x);
                                }
                            }

                            if (weapon_used == Weapon.Type.SMALL && poison_stats == Vector2.zero) {
                                // A BOSS1 target stabbed by a small blade loses its special move
                                // and grab and takes normal damage. Other stab targets go through
                                // Kill.
                                if (char_script.enemy_script != null && char_script.enemy_script.ai_type == AI.Type.BOSS1) {
                                    char_script.EndSpecial();
                                    char_script.pick = false;
                                    char_script.Damage(damage);
                                    char_script.ResetGrab(true);
                                } else {
                                    char_script.Kill(new Vector2(damage, 3));
                                }
                            } else if (punch == 2 && char_script.type != Global.Tags.player && char_script.type != Global.Tags.enemy && kick2_type == DamageType.SLICE) {
                                char_script.Damage(new Vector2(char_script.life, damage_type));
                            } else {
                                char_script.Damage(new Vector2(damage, damage_type));
                            }
                            // Poison is stored as (duration, damage per tick) and is applied on
                            // top of the direct damage.
                            if (poison_stats != Vector2.zero) {
                                char_script.DamagePoison(poison_stats);
                            }

                            if (weapon_used != Weapon.Type.NONE) {
                                // Hold weapons score at most once per big_hold_score_lock_time,
                                // since score_lock_timer must have run down to zero before the
                                // next award.
                                if (weapon_used == Weapon.Type.SMALL_HOLD || weapon_used == Weapon.Type.BIG_HOLD || weapon_used == Weapon.Type.GUN_BIG_HOLD) {
                                    if (score_lock_timer <= 0) {
                                        score_lock_timer = Global.big_hold_score_lock_time;
                                        ManageScore(PlayerScore.ScoreType.WEAPON, char_script);
                                    }
                                } else {
                                    ManageScore(PlayerScore.ScoreType.WEAPON, char_script);
                                }
                            } else if (last_combo) {
                                if (punch == 2) {
                                    ManageScore(PlayerScore.ScoreType.KICK_2, char_script);
                                } else if (punch == 3) {
                                    ManageScore(PlayerScore.ScoreType.KICK_3, char_script);
                                } else if (punch == 4) {
                                    ManageScore(PlayerScore.ScoreType.KICK_4, char_script);
                                } else {
                                    ManageScore(PlayerScore.ScoreType.KICK, char_script);
                                }
                            } else {
                                ManageScore(PlayerScore.ScoreType.PUNCH, char_script);
                            }

                            if (Weapon.IsGun(weapon_used)) {
                                if (weapon_used == Weapon.Type.GUN_BIG_HOLD) {
                                    ShakeAndVibrate(CameraShake.ShakeType.WEAPON_GUN_BIG_HOLD, Vibration.Type.GUN);
                                } else if (weapon_used == Weapon.Type.GUN_BIG) {
                                    ShakeAndVibrate(CameraShake.ShakeType.WEAPON_GUN_BIG, Vibration.Type.GUN);
                                } else {
                                    ShakeAndVibrate(CameraShake.ShakeType.WEAPON_GUN, Vibration.Type.GUN);
                                }
                                // GUN and GUN_BIG_HOLD shots stop at the first character hit,
                                // while GUN_BIG keeps going through further targets.
                                if (weapon_used == Weapon.Type.GUN || weapon_used == Weapon.Type.GUN_BIG_HOLD) {
                                    break;
                                }
                            } else if (Weapon.IsBig(weapon_used)) {
                                ShakeAndVibrate((berserk ? CameraShake.ShakeType.WEAPON_BIG_BERSERK : CameraShake.ShakeType.WEAPON_BIG), Vibration.Type.WEAPON_BIG);
                            } else if (Weapon.IsSmall(weapon_used)) {
                                ShakeAndVibrate((berserk ? CameraShake.ShakeType.BERSERK_PUNCH : CameraShake.ShakeType.PUNCH), Vibration.Type.WEAPON_SMALL);
                            } else if (enemy_killed) {
                                ShakeAndVibrate((berserk ? CameraShake.ShakeType.KILL_BERSERK : CameraShake.ShakeType.KILL), Vibration.Type.KILL);
                            } else {
                                if (last_combo) {
                                    ShakeAndVibrate((berserk ? CameraShake.ShakeType.BERSERK_KICK : CameraShake.ShakeType.KICK), Vibration.Type.KICK);
                                } else {
                                    ShakeAndVibrate((berserk ? CameraShake.ShakeType.BERSERK_PUNCH : CameraShake.ShakeType.PUNCH), Vibration.Type.PUNCH);
                                }
                            }

                            // For a player, a small weapon breaks after one hit, as does a
                            // breakable melee weapon, and the scan ends there.
                            if (player_script != null && ((Weapon.IsSmall(weapon_used)) || weapon_break && !Weapon.IsGun(weapon_used))) {
                                player_script.WeaponBreak();
                                break;
                            }

                            if (weapon_used == Weapon.Type.GUN || weapon_used == Weapon.Type.GUN_BIG_HOLD) {
                                break;
                            }
                        }
                    }
                }
            } else {
                // A hostile collider whose parent has no Character component still produces punch
                // shake and vibration.
                ShakeAndVibrate((berserk ? CameraShake.ShakeType.BERSERK_PUNCH : CameraShake.ShakeType.PUNCH), Vibration.Type.PUNCH);

                Vector2 new_force = ejection_combo_force;
                new_force.x *= dir_x;
                if (char_script != null) {
                    char_script.HurtReal(last_combo ? new_force : Vector2.zero);
                }
            }
        }

        if (enemy_touched) {
            if (weapon != null) {
                if (weapon.CanBeHold()) {
                    weapon.LaunchPunchEffect();
                    // Holdable weapons lock further punches for 30% of lock_time, e.g. 1 second
                    // gives 0.3.
                    punch_lock_cooldown = (weapon.lock_time * 0.3f);
                }
                if (weapon.type == Weapon.Type.GUN_BIG) {
                    weapon.LaunchEffect();
                    weapon.TakeDamage();

                    if (weapon_break && player_script != null) {
                        player_script.WeaponBreak();
                    }
                }
            }

            // punch_given counts consecutive bare regular hits and restarts on finishers or weapon
            // hits.
            if (combo > nb_combos || weapon_used != Weapon.Type.NONE) {
                punch_given = 0;
            } else {
                punch_given++;
            }

            // For SPECIAL_FORCE AI, focus is set after any successful hit.
            if (enemy_script != null && enemy_script.ai_type == AI.Type.SPECIAL_FORCE) {
                focus = true;
            }

            if (leech_life > 0f) {
                AddLife(leech_life);
            }
        } else {
            // Reached only when no character was hit. Guns damage the destructible only if it
            // accepts bullet hits, while melee and empty hands always do.
            if (destructible != null && (destructible.bullet_hit || weapon == null || !weapon.IsGun())) {
                if (weapon != null) {
                    if (weapon.CanBeHold()) {
                        weapon.LaunchPunchEffect();
                    }
                    if (weapon.IsGun()) {
                        weapon.LaunchEffect();
                        Vibrate(Vibration.Type.GUN);
                    } else {
                        if(!weapon.IsSmall()) {
                            weapon.PlaySound(Soundbank.punch_sound, Soundbank.Category.CHARACTER, Name.SERGEI, false);
                        }
                        Vibrate(Vibration.Type.WEAPON);
                    }
                    ManageWeaponSound(this, false, false);
                    Shake((berserk ? CameraShake.ShakeType.BERSERK_KICK : CameraShake.ShakeType.KICK));

                    weapon.TakeDamage();
                } else {
                    ManagePunchSound(this, last_combo, false);
                    if (destructible.GetAudioManagerCategory() == Soundbank.Category.FLESH_WALL) {
                        PlaySound(Soundbank.blood_d2_sound, Soundbank.Category.GLOBAL, char_name, true);
                    }
                    Shake((berserk ? CameraShake.ShakeType.BERSERK_KICK : CameraShake.ShakeType.KICK));
                    Vibrate(last_combo ? Vibration.Type.KICK : Vibration.Type.PUNCH);
                }
                destructible.SetDir(dir_x);
                // The destructible receives the fully boosted damage and this character's facing.
                destructible.TakeDamage(damage, weapon != null, false);
            } else {
                if (weapon != null) {
                    // With nothing hit, the weapon is flagged as having missed. Guns still fire,
                    // play the shot sound, shake and lose durability on a non-finisher miss.
                    weapon.has_missed = true;
                    if (weapon.IsGun() || last_combo || !weapon.CanBeHold()) {
                        if (combo < nb_combos || nb_combos == -1) {
                            if (weapon.IsGun()) {
                                weapon.PlaySound(Soundbank.shot_sound, Soundbank.Category.CHARACTER, Name.SERGEI, false);
                                if (weapon.type == Weapon.Type.GUN_BIG_HOLD) {
                                    ShakeAndVibrate(CameraShake.ShakeType.WEAPON_GUN_BIG_HOLD, Vibration.Type.GUN);
                                } else if (weapon.type == Weapon.Type.GUN_BIG) {
                                    ShakeAndVibrate(CameraShake.ShakeType.WEAPON_GUN_BIG, Vibration.Type.GUN);
                                } else {
                                    ShakeAndVibrate(CameraShake.ShakeType.WEAPON_GUN, Vibration.Type.GUN);
                                }

                                weapon.LaunchEffect();
                                weapon.TakeDamage();

                                if (weapon_break && player_script) {
                                    player_script.WeaponBreak();
                                }
                            }
                        }
                    } else {
                        weapon.LaunchPunchEffect();
                    }
                }
                // combo_wait is compared before it is incremented. With combo_wait_max 2 and combo
                // 1, the first three misses reset combo to 0; the fourth resets combo_wait instead
                // and keeps combo.
                if (combo_wait++ <= combo_wait_max || combo > 1) {
                    combo = 0;
                } else {
                    combo_wait = 0;
                }
            }
        }
        // Clearing punch makes any later run of this coroutine stop at the entry check until a new
        // attack is queued.
        punch = 0;
        // Finishers and the -1 weapon state restart the combo chain from zero.
        if (last_combo || combo == -1) {
            combo = 0;
        }

        enemy_ground_pos = Vector2.zero;
    }
}
