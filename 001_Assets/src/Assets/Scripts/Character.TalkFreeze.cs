/*
 * Runs a character's talk sequences, leech tracking, per-frame animation and draw-order syncing,
 * freeze timers and sound calls. Talk starts one of two coroutines: with a non-zero position the
 * character walks its ground box there first, otherwise it waits until grounded and not punched.
 * Both end by playing a humor-based talk clip and making the ground rigidbody kinematic, which
 * StopTalk reverses after stopping the stored coroutine. Animate sets sorting orders from the
 * ground box's y, feeds state into Animator parameters and picks the Animator speed, pausing it
 * while the cooldowns set by Freeze or FreezeAttack are above zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public partial class Character : MonoBehaviour, HasAudioManager {
	/// <summary>
	/// Holds the coroutine Talk started most recently so StopTalk can stop it by handle; StopTalk
	/// resets it to null.
	/// </summary>
	private Coroutine talk_coroutine;
	/// <summary>
	/// Poison and fire effects are ended before talking begins, whichever coroutine is chosen.
	/// </summary>
	public virtual void Talk(Vector2 talk_position, int talk_dir = 1, Humor humor = Humor.NORMAL) {
        EndPoison();
        EndFire();
		// Vector2.zero is the "talk in place" marker, so a target lying exactly at the world
		// origin is handled as talking in place, without walking.
		if(talk_position != Vector2.zero) {
			talk_coroutine = StartCoroutine(TalkAtPosition(talk_position, talk_dir, humor));
		}
		else {
			talk_coroutine = StartCoroutine(DoTalk(talk_position, talk_dir, humor));
		}
	}
	/// <summary>
	/// Waits frame by frame until the character is grounded and not punched, then one more frame,
	/// so a non-boss never starts the talk pose mid-air or mid-hit. Bosses skip the landing wait.
	/// </summary>
	IEnumerator DoTalk(Vector2 talk_position, int talk_dir = 1, Humor humor = Humor.NORMAL) {
		// The Animator is fetched here if it has not been cached yet, since talking can be
		// triggered before it is assigned elsewhere.
		if(anim == null) {
			anim = GetComponent<Animator>();
		}
		EndSpecial();
		// Example: a non-boss that is still falling after a jump loops here until grounded becomes
		// true.
		while(!IsBoss() && (!grounded || punched)) {
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForEndOfFrame();
        // A player whose life is below Global.life_player_is_hurt always gets the hurt clip,
        // whatever the humor. Otherwise humor picks the clip, and NORMAL or any unlisted value
        // falls back to "Talk". Play(name, -1, 0) restarts the state from time 0.
        if (IsPlayer() && current_life < Global.life_player_is_hurt)
        {
            anim.Play("TalkHurt", -1, 0);
        }
        else
        {
            switch (humor)
            {
                case Humor.HAPPY:
                    anim.Play("TalkHappy", -1, 0);
                    break;
                case Humor.NERVOUS:
                    anim.Play("TalkNervous", -1, 0);
                    break;
                case Humor.EXCITED:
                    anim.Play("TalkExcited", -1, 0);
                    break;
                default:
                    anim.Play("Talk", -1, 0);
                    break;
            }
        }
		// A kinematic ground body is not moved by physics, so nothing pushes the character during
		// the conversation; StopTalk sets it back to non-kinematic.
		if(ground_box != null) {
			ground_box_rigidbody2D.isKinematic = true;
		}
		// A talk_dir of 0 keeps the current facing. Otherwise it is compared with dir_x, so a
		// character facing -1 with talk_dir 1 flips once.
		if(talk_dir != 0 && dir_x != talk_dir) { // Si une direction de discussion est donnée et qu'elle est différente de la direction d'origine
			DoFlip();
		}
	}
	protected virtual IEnumerator TalkAtPosition(Vector2 talk_position, int talk_dir, Humor humor) { // Coroutine pour marcher vers un point avant de s'arrêter pour parler
        EndPoison();
        EndFire();
        // Leftover input and ground velocity are cleared first, so momentum does not carry the
        // character past the target.
        move = Vector2.zero;
		if(ground_box != null) {
			ground_box_rigidbody2D.velocity = Vector2.zero;
		}
		// Non-bosses keep looping while farther than 0.1 units from the target. Every character,
		// bosses included, also keeps looping while airborne or punched, so bosses never walk here
		// and only wait to land.
		while((!IsBoss() && Vector2.Distance(ground_box.transform.position, talk_position) > 0.1f) || (!grounded || punched)) { // Si on est loin de la position de discussion donnée, que l'on soit sur le sol ou touché
			if(grounded && !punched) { // Si l'on est sur le sol et pas touché
				Vector2 ground_position = ground_box.transform.position; // On sauvegarde la position du sol
				// The offset is normalized so Move always gets a unit direction at full factor.
				// Example: ground at (1, 4) and target (4, 0) gives (0.6, -0.8).
				Vector2 target_move = new Vector2(talk_position.x - ground_position.x, talk_position.y - ground_position.y).normalized; // Déplacement à partir du sol
				Move(target_move.x, target_move.y, 1.0f);
				// Mathf.Sign returns 1 for zero, so when the target shares the ground x, a
				// character facing left turns right.
				if(dir_x != Mathf.Sign(talk_position.x - ground_position.x)) { // Si on regarde dans la direction opposée au point de discussion
					DoFlip();
				}
			}
			yield return new WaitForEndOfFrame();
		}
        yield return new WaitForEndOfFrame();
        // Clearing move after arrival lets Animate report a speed of zero, which ends the walk
        // animation.
        move = Vector2.zero;
        // The requested facing is applied only after walking, because the walk loop may have
        // turned the character toward the target.
        if (talk_dir != 0 && dir_x != talk_dir) { // Si une direction de discussion est donnée et qu'elle est différente de la direction d'origine
            DoFlip();
        }
        if (IsPlayer() && current_life < Global.life_player_is_hurt)
        {
            anim.Play("TalkHurt", -1, 0);
        }
        else
        {
            switch (humor)
            {
                case Humor.HAPPY:
                    anim.Play("TalkHappy", -1, 0);
                    break;
                case Humor.NERVOUS:
                    anim.Play("TalkNervous", -1, 0);
                    break;
                case Humor.EXCITED:
                    anim.Play("TalkExcited", -1, 0);
                    break;
                default:
                    anim.Play("Talk", -1, 0);
                    break;
            }
        }
		// Unlike DoTalk, velocity is zeroed here as well, because the walk leaves the ground body
		// moving.
		if(ground_box != null) {
			ground_box_rigidbody2D.velocity = Vector2.zero;
			ground_box_rigidbody2D.isKinematic = true;
		}
	}
	/// <summary>
	/// Stops the tracked talk coroutine and, if the Animator is initialized and the character is a
	/// boss or standing unhit, plays a resting pose. Move is always cleared and the ground body
	/// made non-kinematic again, even when no pose is played.
	/// </summary>
	public virtual void StopTalk() {
		StopCoroutine("DoTalk");
		if(talk_coroutine != null) {
			StopCoroutine(talk_coroutine);
			talk_coroutine = null;
		}
		if(anim != null) {
			anim = GetComponent<Animator>();
		}
		if(anim != null && anim.isInitialized) {
			if(IsBoss() || (grounded && !punched)) {
				if(GetLife() > 0) {
					if(anim == null) {
						anim = GetComponent<Animator>();
					}
					// Pose choice: players get "IdleSpeak", IsBoss6 characters "Begging", and
					// everyone else "Idle".
					if(IsPlayer()) {
						anim.Play("IdleSpeak", -1, 0);
					}
					else if(IsBoss6()) {
						anim.Play("Begging");
					}
					else {
						anim.Play("Idle", -1, 0);
					}
				}
				else {
					// A normalized time of 1 jumps straight to the last frame of "Dead" instead of
					// replaying the death.
					anim.Play("Dead", -1, 1);
				}
			}
		}
		move = Vector2.zero;
		if(ground_box != null) {
			ground_box_rigidbody2D.isKinematic = false;
		}
	}
    /// <summary>
    /// For the player, a leech count above the stored LEECH_COUNT stat becomes the new record and
    /// triggers an achievement check. Example: stat 3, a fourth leech arrives, the stat becomes 4.
    /// </summary>
    public void AddLeech(Leech l)
    {
        leech_list.Add(l);
        if(IsPlayer() && leech_list.Count > Toolbox.GetStat(GameStats.StatType.LEECH_COUNT))
        {
            Toolbox.SetStat(GameStats.StatType.LEECH_COUNT, leech_list.Count);
            Toolbox.CheckAchievement(GameAchievements.AchievementType.RATTENKONIG);
        }
    }
    /// <summary>
    /// Each leech is killed first and the list is emptied only after the loop, since changing a
    /// List during foreach throws.
    /// </summary>
    public void ClearLeechList()
    {
        foreach(Leech l in leech_list)
        {
            l.Kill();
        }
        leech_list.Clear();
    }
    /// <summary>
    /// Skips all work while the sprite renderer or ground box is missing, or while crushed.
    /// </summary>
    protected void Animate()
	{
		if(sprite_renderer == null || ground_box == null || crushed) {
			return;
		}
        // Fades the alpha of the "Tint" colour on the last material up by GameManager.delta per
        // call and stops at 1. Example: a delta of 0.02 from alpha 0 takes 50 calls.
        if(temp_material_smooth) {
            Color c = sprite_renderer.materials[sprite_renderer.materials.Length - 1].GetColor("Tint");
            c.a += GameManager.delta;
            if(c.a > 1.0f) {
                c.a = 1.0f;
                temp_material_smooth = false;
            }
            sprite_renderer.materials[sprite_renderer.materials.Length - 1].SetColor("Tint", c);
        }
        // Depth sorting uses -(int)(y * 100), so a lower ground y draws in front. Example: y =
        // -2.345 gives -234.5, the cast truncates it to -234, and the order is 234. While this
        // character is the first attacker of ground_punch_char, it is drawn one order behind that
        // target instead. Sorting is skipped while a catcher holds it.
        if(grounded && catcher_script == null) {
			if(ground_punch_char != null && ground_punch_char.attackers.Count > 0 && ground_punch_char.attackers[0] == this) {
				sprite_renderer.sortingOrder = ground_punch_char.sprite_renderer.sortingOrder - 1;
			}
			else {
				sprite_renderer.sortingOrder = -(int)(ground_box.transform.position.y * 100);
			}
		}
		// The weapon is placed one sorting order in front of or behind the body. This depends on
		// the name, the weapon class and anim_info, which still holds the previous call's state
		// because it is refreshed further down.
		if(weapon != null) {
            // NONE and NATASHA share one rule set. IVAN tests PunchGroundWeapon before the idle
            // rule and puts default or gun weapons in front during SlashKick. BORIS has no
            // PunchGroundWeapon rule.
            if (char_name == Character.Name.NONE || char_name == Character.Name.NATASHA)
            {
				// Hurt talking, or Idle with layer 1 fully weighted (the hurt layer chosen further
				// down), keeps the weapon behind.
				if(anim_info.IsName("TalkHurt") || (anim_info.IsName("Idle") && anim.GetLayerWeight(1) == 1)) {
					weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
				}
				else if((weapon.IsSmall() || weapon.IsDefault() || weapon.IsGun()) 
                    && (anim_info.IsName("Idle") || anim_info.IsName("Jump") || anim_info.IsName("Fall")  || anim_info.IsName("Land" ))) {
					weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                }
                else if (weapon.IsGun() && anim_info.IsName("PunchGroundWeapon"))
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                }
                else if ((weapon.IsBig() || weapon.IsBigGun()) && (anim_info.IsName("IdleSpeak") || anim_info.IsName("Talk") || anim_info.IsName("TalkHappy") || anim_info.IsName("TalkNervous") || anim_info.IsName("TalkExcited"))) {
					weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
				}
				else {
					// A big weapon, GUN_BIG or GUN_BIG_HOLD goes in front only when none of the
					// listed states blocks it. FocusCharge, SlashWeapon and FocusChargeWeapon
					// allow it before 0.4 of their time, FocusPunchWeapon before 0.2, and
					// PunchWeapon blocks only non-gun big weapons. Example: SlashWeapon at 0.3
					// puts it in front, at 0.5 behind. Every other weapon type ends up behind.
					bool weapon_in_front = false;
					if(weapon.IsBig() || weapon.type == Weapon.Type.GUN_BIG || weapon.type == Weapon.Type.GUN_BIG_HOLD) {
						if(!anim_info.IsName("FocusCharge") || anim_info.normalizedTime < 0.4f) {
							if(!anim_info.IsName("Walk") && !anim_info.IsName("Run") && !anim_info.IsName("SlashKick")) {
								if(!anim_info.IsName("SlashWeapon") || anim_info.normalizedTime < 0.4f) {
									if(!anim_info.IsName("FocusPunch")) {
										if(!anim_info.IsName("FocusPunchWeapon") || anim_info.normalizedTime < 0.2f) {
											if(!anim_info.IsName("FocusChargeWeapon") || anim_info.normalizedTime < 0.4f) {
												if(!anim_info.IsName("FocusChargedWeapon") && !anim_info.IsName("FocusWalkWeapon")) {
													if(!anim_info.IsName("PunchWeapon") || weapon.type == Weapon.Type.GUN_BIG || weapon.type == Weapon.Type.GUN_BIG_HOLD) {
														if(!anim_info.IsName("Combo5-1") && !anim_info.IsName("Combo5-2") && !anim_info.IsName("Combo5-3") && !anim_info.IsName("Combo5-4")) {
															weapon_in_front = true;
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
					if(weapon_in_front) {
						weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
					}
					else {
						weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
					}
				}
            }
            else if (char_name == Character.Name.IVAN)
            {
                if (anim_info.IsName("TalkHurt") || (anim_info.IsName("Idle") && anim.GetLayerWeight(1) == 1))
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
                }
                else if (weapon.IsGun() && anim_info.IsName("PunchGroundWeapon"))
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                }
                else if ((weapon.IsSmall() || weapon.IsDefault() || weapon.IsGun())
                     && (anim_info.IsName("Idle") || anim_info.IsName("Jump") || anim_info.IsName("Fall") || anim_info.IsName("Land")))
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                }
                else if (weapon.IsDefault() && anim_info.IsName("SlashKick"))
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                }
                else if (weapon.IsGun() && anim_info.IsName("SlashKick"))
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                }
                else if ((weapon.IsBig() || weapon.IsBigGun()) && (anim_info.IsName("IdleSpeak") || anim_info.IsName("Talk") || anim_info.IsName("TalkHappy") || anim_info.IsName("TalkNervous") || anim_info.IsName("TalkExcited")))
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
                }
                else
                {
                    bool weapon_in_front = false;
                    if (weapon.IsBig() || weapon.type == Weapon.Type.GUN_BIG || weapon.type == Weapon.Type.GUN_BIG_HOLD)
                    {
                        if (!anim_info.IsName("FocusCharge") || anim_info.normalizedTime < 0.4f)
                        {
                            if (!anim_info.IsName("Walk") && !anim_info.IsName("Run"))
                            {
                                if (!anim_info.IsName("SlashWeapon") || anim_info.normalizedTime < 0.4f)
                                {
                                    if (!anim_info.IsName("FocusPunch"))
                                    {
                                        if (!anim_info.IsName("FocusPunchWeapon") || anim_info.normalizedTime < 0.2f)
                                        {
                                            if (!anim_info.IsName("FocusChargeWeapon") || anim_info.normalizedTime < 0.4f)
                                            {
                                                if (!anim_info.IsName("FocusChargedWeapon") && !anim_info.IsName("FocusWalkWeapon"))
                                                {
                                                    if (!anim_info.IsName("PunchWeapon") || weapon.type == Weapon.Type.GUN_BIG || weapon.type == Weapon.Type.GUN_BIG_HOLD)
                                                    {
                                                        if (!anim_info.IsName("Combo5-1") && !anim_info.IsName("Combo5-2") && !anim_info.IsName("Combo5-3") && !anim_info.IsName("Combo5-4"))
                                                        {
                                                            weapon_in_front = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (weapon_in_front)
                    {
                        weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                    }
                    else
                    {
                        weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
                    }
                }
            }
            else if (char_name == Character.Name.BORIS)
            {
                if (anim_info.IsName("TalkHurt") || (anim_info.IsName("Idle") && anim.GetLayerWeight(1) == 1))
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
                }
                else if ((weapon.IsDefault() || weapon.IsSmall() || weapon.IsGun())  && (anim_info.IsName("Idle") || anim_info.IsName("Jump") || anim_info.IsName("Fall") || anim_info.IsName("Land")))
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                }
                else if ((weapon.IsBig() || weapon.IsBigGun())  && (anim_info.IsName("IdleSpeak") || anim_info.IsName("Talk") || anim_info.IsName("TalkHappy") || anim_info.IsName("TalkNervous") || anim_info.IsName("TalkExcited")))
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
                }
                else
                {
                    bool weapon_in_front = false;
                    if (weapon.IsBig() || weapon.type == Weapon.Type.GUN_BIG || weapon.type == Weapon.Type.GUN_BIG_HOLD)
                    {
                        if (!anim_info.IsName("FocusCharge") || anim_info.normalizedTime < 0.4f)
                        {
                            if (!anim_info.IsName("Walk") && !anim_info.IsName("Run") && !anim_info.IsName("SlashKick"))
                            {
                                if (!anim_info.IsName("SlashWeapon") || anim_info.normalizedTime < 0.4f)
                                {
                                    if (!anim_info.IsName("FocusPunch"))
                                    {
                                        if (!anim_info.IsName("FocusPunchWeapon") || anim_info.normalizedTime < 0.2f)
                                        {
                                            if (!anim_info.IsName("FocusChargeWeapon") || anim_info.normalizedTime < 0.4f)
                                            {
                                                if (!anim_info.IsName("FocusChargedWeapon") && !anim_info.IsName("FocusWalkWeapon"))
                                                {
                                                    if (!anim_info.IsName("PunchWeapon") || weapon.type == Weapon.Type.GUN_BIG || weapon.type == Weapon.Type.GUN_BIG_HOLD)
                                                    {
                                                        if (!anim_info.IsName("Combo5-1") && !anim_info.IsName("Combo5-2") && !anim_info.IsName("Combo5-3") && !anim_info.IsName("Combo5-4"))
                                                        {
                                                            weapon_in_front = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (weapon_in_front)
                    {
                        weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                    }
                    else
                    {
                        weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
                    }
                }
            }
            else if (anim_info.IsName("PunchGround") && !can_punchground_weapon)
            {
                weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
            }
            else if (enemy_script != null)
            {
                // Chemists and soldiers always hold the weapon in front. Henchmen do so only with
                // a big weapon after 0.3 of PunchWeapon.
                if (enemy_script.ai_type == AI.Type.CHEMIST || enemy_script.ai_type == AI.Type.SOLDIER)
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                }
                else if (enemy_script.ai_type == AI.Type.HENCHMAN && weapon.IsBig() && anim_info.IsName("PunchWeapon") && anim_info.normalizedTime > 0.3f)
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
                }
                else
                {
                    weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
                }
            }
            else if (anim_info.IsName("PunchWeapon") && anim_info.normalizedTime > 0.5f)
            {
                weapon.SetSortingOrder(sprite_renderer.sortingOrder + 1);
            }
            else
            {
                weapon.SetSortingOrder(sprite_renderer.sortingOrder - 1);
            }
        }
        // The helmet sits one order above the body and its emitter two above, so the effect stays
        // over the helmet.
        if(helmet_point != null && helmet_point_active) {
			helmet_point.GetComponent<Renderer>().sortingOrder = sprite_renderer.sortingOrder + 1;
			if(helmet_point_emitter != null) {
				helmet_point_emitter.GetComponent<Renderer>().sortingOrder = sprite_renderer.sortingOrder + 2;
			}
		}
		// A fullPathHash of 0 means the Animator has no valid state yet, so no parameters, speed
		// or shadow updates are applied this call.
		anim_info = anim.GetCurrentAnimatorStateInfo(0);
        if(anim_info.fullPathHash == 0) { // Vérifie que l'animation soit bien initialisée
            return;
        }
        // While playing a fatality-victim state, only the shadow is updated. Parameters, speed,
        // flip and breath are all left untouched.
        if(anim_info.IsName("TakeFatalityHead") || anim_info.IsName("TakeFatalityThroat") || anim_info.IsName("TakeFatalityThrow"))
        {
            // The shadow receives the body's height above its ground box, or 0 when there is no
            // ground box.
            shadow_maker.Animate(sprite_renderer.sprite, ground_box != null ? this.transform.position.y - ground_box.transform.position.y : 0.0f, dir_x, this.transform.rotation, ground_box ? ground_box.transform.localScale : Vector3.one);
            return;
        }
        // Speed adds |x| and |y| of move, so full diagonal input (1, 1) gives 2, and airborne
        // characters always get 0. "Run" is forced false in the "Level 8-6" scene.
        anim.SetBool("Grounded", grounded);
		anim.SetFloat("Speed", grounded ? Mathf.Abs(move.x) + Mathf.Abs(move.y) : 0.0f);
		anim.SetInteger("Combo", combo);
		anim.SetInteger("Punch", punch);
		anim.SetBool("Jump", jump);
		anim.SetBool("Land", land);
		anim.SetBool("Hited", hited);
		anim.SetBool("Struck", struck);
        anim.SetBool("Punched", punched);
		anim.SetBool("Ejected", ejected);
        anim.SetBool("Bounce", bounce);
        anim.SetFloat("Velocity vertical", body_rigidbody2D.velocity.y);
		anim.SetBool("Focus", focus);
		anim.SetBool("Grab", grab);
        anim.SetBool("Catched", catched);
        anim.SetBool("CatchedBack", catched_back);
        anim.SetBool("CatchedUp", catched_up);
        anim.SetInteger("Throw", throwing);
		anim.SetBool("Run", GameManager.current_scene == "Level 8-6" ? false : run);
		anim.SetInteger("Dash", dash);
		anim.SetBool("Pick", pick);
		anim.SetBool("Block", blocking);
		anim.SetInteger("Special", special);
		anim.SetBool("Berserk", berserk);
		anim.SetBool("Invulnerability", invulnerability);
		anim.SetInteger("Charge", charge);
        // Life is rounded up, so 0.2 still reads 1 and the parameter reaches 0 only when life is
        // fully gone.
        anim.SetInteger("Life", Mathf.CeilToInt(current_life));
        // "Slide" is written only when CanSlideBack allows it; otherwise it keeps its last value.
        if(CanSlideBack())
        {
            anim.SetBool("Slide", sliding);
        }
        // These playable names always use the default state blend and treat layers 0 and 1 as a
        // normal/hurt switch. The GODMOTHER syringe forces the hurt layer; otherwise the switch
        // follows the life threshold.
        if ((char_name == Character.Name.NONE || char_name == Character.Name.IVAN || char_name == Character.Name.NATASHA || char_name == Character.Name.BORIS) )
        {
            anim.SetFloat("StateArmor", 0);
            anim.SetFloat("StateDefault", 1);
            anim.SetFloat("StateDamaged1", 0);
            anim.SetFloat("StateDamaged2", 0);
            anim.SetFloat("StateDamaged3", 0);
            if (player_script != null && player_script.syringue != null && player_script.syringue.type == Syringue.Type.GODMOTHER)
            {
                anim.SetLayerWeight(0, 0);
                anim.SetLayerWeight(1, 1);
            }
            else
            {
                bool is_hurt = current_life < Global.life_player_is_hurt;
                anim.SetLayerWeight(0, (is_hurt ? 0 : 1));
                anim.SetLayerWeight(1, (is_hurt ? 1 : 0));
            }
            
        } 
        else
        {
            // damage_layer is turned into one-hot floats for -1 to 3. Any other value leaves all
            // five at 0.
            anim.SetFloat("StateArmor", damage_layer == -1 ? 1 : 0);
            anim.SetFloat("StateDefault", damage_layer == 0 ? 1 : 0);
            anim.SetFloat("StateDamaged1", damage_layer == 1 ? 1 : 0);
            anim.SetFloat("StateDamaged2", damage_layer == 2 ? 1 : 0);
            anim.SetFloat("StateDamaged3", damage_layer == 3 ? 1 : 0);
        }
        
		// Speed priority is fatality while invincible, then freeze, berserk, perma boost, and
		// normal. In the fatality case, 1 / timeScale cancels slow motion: a timeScale of 0.25
		// gives speed 4, so the animation plays at real-time pace.
		if(invincible && anim_info.IsName("Fatality")) {
			if(Time.timeScale < 1) {
				anim.speed = 1 / Time.timeScale;
			}
			else {
				anim.speed = 1;
			}
		}
		else if(freeze_cooldown > 0 || attack_freeze_cooldown > 0) {
			if(anim.speed != 0) {
				anim.speed = 0;
			}
		}
		else if(berserk && !invincible && !HasPermaBoost()) {
			// Berserk speed is the berserk coefficient, multiplied by speed_bonus when that is
			// positive.
			if(anim.speed != berserk_speed_coeff)
            {
                anim.speed = berserk_speed_coeff;
                if(speed_bonus > 0)
                {
                    anim.speed *= speed_bonus;
                }
            }
		}
		else if(HasPermaBoost() && !invincible) {
			if(anim.speed != Global.low_berserk_speed_coeff) {
				anim.speed = Global.low_berserk_speed_coeff;
			}
		}
		else {
			if(anim.speed != 1) {
				anim.speed = 1;
			}
		}
		if(shadow_maker != null) {
            shadow_maker.Animate(sprite_renderer.sprite, ground_box != null ? this.transform.position.y - ground_box.transform.position.y : 0.0f, dir_x, this.transform.rotation, ground_box ? ground_box.transform.localScale : Vector3.one);
		}
		// The pending flip is applied after the shadow update in the same call.
		if(do_flip) {
			Flip();
		}
		// The breath effect shows only during Idle. Reset restarts its AnimatedSprite whenever it
		// is reactivated, so it begins from the first frame.
		if(breath_object != null) {
			if(anim_info.IsName("Idle")) {
				if(!breath_object.activeSelf) {
					breath_object.SetActive(true);
					breath_object.GetComponent<Renderer>().GetComponent<AnimatedSprite>().Reset();
				}
			}
			else {
				if(breath_object.activeSelf) {
					breath_object.SetActive(false);
				}
			}
		}
	}
    /// <summary>
    /// Feeds one-hot Animator floats describing the held weapon. A weapon with no life left counts
    /// as none, and the BOSS name skips this entirely.
    /// </summary>
    protected void AnimateWeapon()
	{
        if(char_name == Character.Name.BOSS)
        {
            return;
        }
        if(weapon != null && weapon.GetLife() > 0) {
			anim.SetFloat("WeaponNone", 0);
			anim.SetFloat("WeaponDefault", weapon.IsDefault() ? 1 : 0);
			anim.SetFloat("WeaponBig", weapon.type == Weapon.Type.BIG ? 1 : 0);
			anim.SetFloat("WeaponSharpBig", weapon.type == Weapon.Type.BIG_CUT ? 1 : 0);
			anim.SetFloat("WeaponHoldBig", weapon.type == Weapon.Type.BIG_HOLD ? 1 : 0);
			anim.SetFloat("WeaponGun", weapon.type == Weapon.Type.GUN ? 1 : 0);
			anim.SetFloat("WeaponGunBig", weapon.type == Weapon.Type.GUN_BIG ? 1 : 0);
			anim.SetFloat("WeaponHoldGunBig", weapon.type == Weapon.Type.GUN_BIG_HOLD ? 1 : 0);
			anim.SetFloat("WeaponSharp", weapon.type == Weapon.Type.SMALL ? 1 : 0);
			anim.SetFloat("WeaponHoldSharp", weapon.type == Weapon.Type.SMALL_HOLD ? 1 : 0);
		}
		else {
			anim.SetFloat("WeaponNone", 1);
			anim.SetFloat("WeaponDefault", 0);
			anim.SetFloat("WeaponBig", 0);
			anim.SetFloat("WeaponSharpBig", 0);
			anim.SetFloat("WeaponHoldBig", 0);
			anim.SetFloat("WeaponGun", 0);
			anim.SetFloat("WeaponGunBig", 0);
			anim.SetFloat("WeaponHoldGunBig", 0);
			anim.SetFloat("WeaponSharp", 0);
			anim.SetFloat("WeaponHoldSharp", 0);
		}
	}
	/// <summary>
	/// With reflection on, the shadow gets the sprite material; with it off, null. The mirror
	/// material is updated either way, the helmet reflection gets a fresh copy of the sprite
	/// material on each call, and the setting is passed on to the weapon.
	/// </summary>
	public void ChangeShadowType(bool reflection) {
		if(shadow_maker == null) {
			return;
		}
		shadow_maker.ChangeReflection(reflection, reflection ? sprite_renderer.material : null);
		shadow_maker.SetMirrorMaterial(sprite_renderer.material);
		if(helmet_point_reflection != null) {
			helmet_point_reflection.material = new Material(sprite_renderer.material);
			helmet_point_reflection.enabled = reflection;
		}
		if(weapon != null) {
			weapon.ChangeShadowType(reflection);
		}
	}
	public void ActivateMirror(bool activate) {
		if(shadow_maker != null) {
			shadow_maker.ActivateMirror(activate);
		}
		if(helmet_point_reflection != null) {
			helmet_point_reflection.enabled = activate;
		}
	}
	/// <summary>
	/// On the ground, movement is carried by the ground box body; in the air, by the main body.
	/// </summary>
	public Vector2 GetSpeed() {
		return grounded && ground_box != null ? ground_box_rigidbody2D.velocity : body_rigidbody2D.velocity;
	}
	public string GetCharType() {
		return type + type_bis;
	}
	/// <summary>
	/// Also counts as reviving while the ground box collider is disabled, even outside the
	/// "Reviving" state.
	/// </summary>
	public bool IsReviving() {
		return anim_info.IsName("Reviving") || !ground_box.GetComponent<Collider2D>().enabled;
	}
	/// <summary>
	/// Non-players count as dead as soon as the dead flag is set. Players also need the "Dead"
	/// state or to be crushed, so a player whose death clip has not started yet is not reported
	/// dead.
	/// </summary>
	public bool IsDead() {
        return dead && (IsPlayer() ? anim_info.IsName("Dead") || crushed : true);
    }
	/// <summary>
	/// Berserk halves the duration unless check_berserk is false. The timer only grows: with 0.3
	/// left, Freeze(0.2) does nothing. The freeze position is saved only when the timer grows.
	/// </summary>
	public void Freeze(float t, bool check_berserk = true) {
		if(check_berserk && berserk) {
			t *= 0.5f;
		}
		if(freeze_cooldown < t) {
			freeze_position = transform.position;
			freeze_cooldown = t;
		}
	}
	/// <summary>
	/// The flag makes EndFreeze snap a grounded character back to the saved freeze position. It is
	/// set even when Freeze ignores a shorter duration.
	/// </summary>
	public void FreezeHorizontal(float t) {
		freeze_horizontal = true;
		Freeze(t);			
	}
	/// <summary>
	/// Berserk halves the duration; otherwise a perma boost scales it by 0.75 (0.4 becomes 0.2 or
	/// 0.3). This uses its own timer with the same grow-only rule, and saves no position.
	/// </summary>
	public void FreezeAttack(float t) {
		if(berserk) {
			t *= 0.5f;
		}
		else if(HasPermaBoost()) {
			t *= 0.75f;
		}
		if(attack_freeze_cooldown < t) {
			attack_freeze_cooldown = t;
		}
	}
	/// <summary>
	/// Ends a freeze. It snaps back if horizontal freezing was requested and restores Animator
	/// speed and body physics. Then it either finishes a stored ejection or restores last_speed: on
	/// the ground the horizontal part goes to the ground box and the vertical part to the body.
	/// last_speed is zeroed afterwards so old values are not reused.
	/// </summary>
	protected void EndFreeze() {
		freeze_cooldown = 0;
		if(freeze_horizontal) {
			if(grounded) {
				Transform t = ground_box.transform;
				// Both transforms are moved so body and ground box stay aligned at the saved
				// point.
				transform.position = t.position = freeze_position;
			}
			freeze_horizontal = false;
		}
		freeze_position = Vector2.zero;
		anim.speed = berserk ? berserk_speed_coeff : 1;
		body_rigidbody2D.isKinematic = false;
		if(store_ejection_force != Vector2.zero) {
			EjectEnd(true);
		}
		else if(grounded) {
			ground_box_rigidbody2D.velocity = new Vector2(last_speed.x, 0);
			body_rigidbody2D.velocity = new Vector2(0, last_speed.y);
		}
		else {
			ground_box_rigidbody2D.velocity = new Vector2(last_speed.x, 0);
			body_rigidbody2D.velocity = last_speed;
		}
		last_speed = Vector2.zero;
	}
	/// <summary>
	/// Same restore as EndFreeze, without the snap-back or ejection. When airborne and holding a
	/// grab that is not being thrown, the grabbed character is unfrozen too, so both resume
	/// together.
	/// </summary>
	void EndFreezeAttack() { 
		attack_freeze_cooldown = 0;
		freeze_position = Vector2.zero;
		anim.speed = berserk ? berserk_speed_coeff : 1;
		body_rigidbody2D.isKinematic = false;
		if(grounded) {
			ground_box_rigidbody2D.velocity = new Vector2(last_speed.x, 0);
			body_rigidbody2D.velocity = new Vector2(0, last_speed.y);
		}
		else {
			ground_box_rigidbody2D.velocity = new Vector2(last_speed.x, 0);
			body_rigidbody2D.velocity = last_speed;
			if(grab && throwing == 0 && grab_char_script != null) {
				grab_char_script.EndFreeze();
			}
		}
		last_speed = Vector2.zero;
	}
	protected void Shake(CameraShake.ShakeType shake_type) {
		GameManager.camera_shake.Shake(shake_type);
	}
	/// <summary>
	/// Vibration applies only to characters that have a player script.
	/// </summary>
	public void Vibrate(Vibration.Type vibration_type) {
		if(player_script != null) {
			player_script.StartVibration(vibration_type);
		}
	}
	protected void ShakeAndVibrate(CameraShake.ShakeType shake_type, Vibration.Type vibration_type) {
		Shake(shake_type);
		Vibrate(vibration_type);
	}
	/// <summary>
	/// During "Taunt", all current sounds are stopped before the new one plays. Passing Name.NONE
	/// makes the sound use this character's own name.
	/// </summary>
	public void PlaySound(string sound_name, Soundbank.Category forced_category = Soundbank.Category.CHARACTER, Name character_name = Name.NONE, bool hit_group = false) {
		if(anim_info.IsName("Taunt")) {
			audio_manager.StopAllSounds();
		}
        audio_manager.PlaySound(sound_name, forced_category, (character_name == Name.NONE ? char_name : character_name), hit_group);
	}
	/// <summary>
	/// Uses the same name fallback as PlaySound, but does not cut sounds during "Taunt".
	/// </summary>
	public void LoopSound(string sound_name, Soundbank.Category forced_category = Soundbank.Category.CHARACTER, Name character_name = Name.NONE, bool hit_group = false) {
		audio_manager.LoopSound(sound_name, forced_category, (character_name == Name.NONE ? char_name : character_name), hit_group);
	}
	public void StopSound(string sound_name) {
		audio_manager.StopSound(sound_name);
	}
}
