/*
 * Moves a character through each physics step and tidies its state at the end of each frame.
 * FixedUpdate first calls UpdateBoxes, which keeps the visible body and its separate ground box
 * lined up. It then calls CheckFreeze, which stops animation and physics during hit pauses. After
 * that it decays slide, slash and knock-back speeds by friction, applies wind, suction and
 * force-field pushes, and keeps characters from crossing wall layers. LateUpdate handles
 * particles, the fire timer, facing, grab sorting, the crushed fade-out and debug keys, then calls
 * Animate. IsInputAvailable folds the many action flags into one gate. Fields such as locked_y,
 * the freeze timers and the speed values carry over between these methods and frames, so the order
 * of the calls matters.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class Character : MonoBehaviour, HasAudioManager {

	// called at a fixed time
	protected virtual void FixedUpdate() {
		// Almost every step below reads or moves ground_box, so nothing runs without it.
		if (ground_box == null) {
			return;
		}
		// Read once so that every friction step in this call uses the same step length.
		float delta= Time.fixedDeltaTime;

		// update position of the boxes
		UpdateBoxes();

		// Check if freeze
		CheckFreeze(delta);

		// Speed clamp for grounded, controllable, non-neutral, non-boss enemies that are not
		// slashing.
		if (controls_activated && grounded && IsEnemyTag() && type != Global.Tags.neutral && !IsBoss() && !slashing) {
			// The limit is speed.x scaled by the run and berserk factors, with 0.1 of slack. For
			// example, speed.x 3 with run factor 2 and no berserk gives a limit of 6, so a
			// velocity of 6.2 exceeds it.
			if (ground_box_rigidbody2D.velocity.x - 0.1f > speed.x * (run ? speed_run_factor.x : 1.0f) * (berserk ? berserk_speed_coeff : 1.0f) || ground_box_rigidbody2D.velocity.x + 0.1f < -speed.x * (run ? speed_run_factor.x : 1.0f) * (berserk ? berserk_speed_coeff : 1.0f)) {
				Vector3 viewport_position= Camera.main.WorldToViewportPoint(ground_box.transform.position);
				// The reset happens only while a left-facing enemy is at or left of viewport x
				// 1.1, or a right-facing one is at or right of -0.1.
				if ((dir_x == -1 && viewport_position.x <= 1.1f) || (dir_x == 1 && viewport_position.x >= -0.1f)) {
					// Drops back to the unscaled walk speed in the facing direction and keeps the
					// vertical speed.
					ground_box_rigidbody2D.velocity= new Vector2(speed.x * dir_x, ground_box_rigidbody2D.velocity.y);
				}
			}
		}

		// Adding force
		if (grounded && slide_speed != 0.0f) {
			// Ground friction for this step pulls slide_speed toward zero and clamps it there
			// instead of letting it cross. For example, 0.3 with a force of 0.5 becomes 0, not
			// -0.2.
			float force= delta * Global.ground_friction;
			if (slide_speed > 0.0f) {
				slide_speed -= force;
				if (slide_speed < 0.0f) {
					slide_speed= 0.0f;
				}
			} else if (slide_speed < 0.0f) {
				slide_speed += force;
				if (slide_speed > 0.0f) {
					slide_speed= 0.0f;
				}
			}
			// Slides drive the body rigidbody, not the ground box.
			body_rigidbody2D.velocity= new Vector2(slide_speed, body_rigidbody2D.velocity.y);
		} else if (!grounded) {
			// wind area forces
			if (GameManager.current_scene == "Level 4-3" || GameManager.current_scene == "Level 8-5" || GameManager.current_scene == "Survival 4") {
				if (controls_activated) {
					if (GameManager.current_scene == "Level 4-3" || GameManager.current_scene == "Survival 4") {
						// A character with controls has its ground box pushed by the full wind
						// each step.
						ground_box_rigidbody2D.velocity= new Vector2(ground_box_rigidbody2D.velocity.x - Twilight.wind_force * Time.fixedDeltaTime, ground_box_rigidbody2D.velocity.y);
					} else if (GameManager.current_scene == "Level 8-5") {
						ground_box_rigidbody2D.velocity= new Vector2(ground_box_rigidbody2D.velocity.x - BossMouth.suction_dir * BossMouth.suction_characters_speed * Time.fixedDeltaTime, ground_box_rigidbody2D.velocity.y);
					}
				} else {
					// Without controls, only bouncing bodies are pushed, at half strength.
					if (bounce) {
						if (GameManager.current_scene == "Level 4-3" || GameManager.current_scene == "Survival 4") {
							body_rigidbody2D.velocity= new Vector2(body_rigidbody2D.velocity.x - Twilight.wind_force * Time.fixedDeltaTime * 0.5f, body_rigidbody2D.velocity.y);
						} else if (GameManager.current_scene == "Level 8-5") {
							body_rigidbody2D.velocity= new Vector2(body_rigidbody2D.velocity.x - BossMouth.suction_dir * BossMouth.suction_characters_speed * Time.fixedDeltaTime * 0.5f, body_rigidbody2D.velocity.y);
						}
					}
				}
			}
		}
		// Slash motion is held while attack_freeze_cooldown is nonzero, so a hit pause keeps the
		// slash in place.
		if (slash_speed != 0.0f && attack_freeze_cooldown == 0f) {
			// The counter force grows with the body mass times six and with slash_friction over
			// the step.
			float counter_force= delta * (6.0f * body_rigidbody2D.mass) * slash_friction;
			Vector3 cam_point= Camera.main.WorldToViewportPoint(ground_box.transform.position);
			// Enemies and the boss stop slashing once they reach 5% or 95% of the viewport in
			// their facing direction.
			if (IsEnemyTag() || char_name == Name.BOSS) {
				if ((dir_x == -1 && cam_point.x < 0.05) || (dir_x == 1 && cam_point.x > 0.95)) {
					slash_speed= 0.0f;
					// Controls come back only if no balls were hit and nothing is being thrown.
					if (!hited_balls && throwing == 0) {
						ReleaseControls();
					}
				}
			}
			if (slash_speed != 0.0f) {
				// The speed decays toward zero and is zeroed when its sign would flip. For
				// example, -2 with a force of 0.5 becomes -1.5, and -0.3 would reach 0.2, so it is
				// set to 0.
				float sign_speed= Mathf.Sign(slash_speed);
				slash_speed += -sign_speed * counter_force;
				if ((sign_speed == -1.0f && slash_speed >= 0.0f) || (sign_speed == 1.0f && slash_speed <= 0.0f)) {
					slash_speed= 0.0f;
					if (!hited_balls && throwing == 0) {
						ReleaseControls();
					}
				}
			}
			// The vertical slash speed decays the same way but never releases controls.
			if (slash_speed_y != 0.0f) {
				float sign_speed= Mathf.Sign(slash_speed_y);
				slash_speed_y += -sign_speed * counter_force;
				if ((sign_speed == -1.0f && slash_speed_y >= 0.0f) || (sign_speed == 1.0f && slash_speed_y <= 0.0f)) {
					slash_speed_y= 0.0f;
				}
			}
			// This replaces the whole ground box velocity, overriding the walk clamp and wind set
			// above.
			ground_box_rigidbody2D.velocity= new Vector2(slash_speed, slash_speed_y);
		}
		// Knock-back uses the same friction as a slash.
		if (slide_back != 0.0f) {
			float counter_force= delta * (6.0f * body_rigidbody2D.mass) * slash_friction;
			Vector3 cam_point= Camera.main.WorldToViewportPoint(ground_box.transform.position);
			// Unlike the slash, this edge stop applies to every character.
			if ((dir_x == -1 && cam_point.x < 0.05) || (dir_x == 1 && cam_point.x > 0.95)) {
				slide_back= 0.0f;
			} else if (slide_back != 0.0f) {
				float sign_speed= Mathf.Sign(slide_back);
				slide_back += -sign_speed * counter_force;
				if ((sign_speed == -1.0f && slide_back >= 0.0f) || (sign_speed == 1.0f && slide_back <= 0.0f)) {
					slide_back= 0.0f;
				}
			}
			// Vertical velocity is forced to zero during knock-back.
			ground_box_rigidbody2D.velocity= new Vector2(slide_back, 0.0f);
			// When knock-back ends, the hit flags are cleared, the fall detection zone is reset
			// and landed, attackers are forgotten, and controls return.
			if (slide_back == 0.0f) {
				sliding= false;
				hited= struck= false;
				hard_punched= false;
				if (ground_box != null && fall_detection_zone != null) {
					fall_detection_zone.ResetLauncher();
					fall_detection_zone.Land();
				}
				attackers.Clear();
				ReleaseControls();
			}
		} else if (slide_back == 0.0f && sliding) {
			// These characters can keep sliding set without any knock-back, so the flag is cleared
			// here.
			if (IsBoss5() || (enemy_script != null && enemy_script.ai_type == AI.Type.CRS)) {
				attackers.Clear();
				sliding= false;
			}
		}
		// Runs after all velocities for this step are set.
		CheckBottom();
		CheckWalls();

		// Air impact
		if (transform.FindChild("Impact1") != null && transform.FindChild("Impact1").gameObject.activeSelf) {
			// The impact sprites trail opposite the facing direction, up to 4 and 8 units,
			// following the Hit animation's normalized time. Outside Hit they sit at full offset
			// with zero alpha.
			transform.FindChild("Impact1").transform.position= Vector2.Lerp(transform.position, new Vector2(transform.position.x - dir_x * 4, transform.position.y), anim_info.IsName("Hit") ? anim_info.normalizedTime : 1.0f);
			// Alpha fades from 1 to 0 for Impact1. Impact2 starts at 0.5 and fades at half the
			// rate.
			transform.FindChild("Impact1").GetComponent<SpriteRenderer>().color= new Color(1.0f, 1.0f, 1.0f, 1 - (anim_info.IsName("Hit") ? anim_info.normalizedTime : 1.0f));
			transform.FindChild("Impact2").transform.position= Vector2.Lerp(transform.position, new Vector2(transform.position.x - dir_x * 8, transform.position.y), anim_info.IsName("Hit") ? anim_info.normalizedTime : 1.0f);
			transform.FindChild("Impact2").GetComponent<SpriteRenderer>().color= new Color(1.0f, 1.0f, 1.0f, 0.5f - (anim_info.IsName("Hit") ? anim_info.normalizedTime * 0.5f : 0.5f));
		}

		// Wind area
		if (freeze_cooldown == 0) {
			if (BossMouth.suction_characters_speed > 0) {
				// Suction moves both the body and the box directly, at suction speed divided by
				// ground friction.
				float transformation= -BossMouth.suction_dir * (BossMouth.suction_characters_speed / BossMouth.suction_characters_ground_friction) * Time.fixedDeltaTime;
				transform.Translate(new Vector3(transformation, 0, 0));
				ground_box.transform.Translate(new Vector3(transformation, 0, 0));
			} else if (BossNekro.force_field_current_wind_force > 0 && char_name != Name.BOSS) {
				// The force field pushes away from its centre, and the push falls off linearly to
				// zero at 12 units horizontally. For example, at 4 units with a wind force of 2
				// and a step of 0.02, the move is 0.5 × 8 × 2 × 0.02 = 0.16.
				float difference_x= transform.position.x - BossNekro.force_field_position.x;
				float difference_y= transform.position.y - BossNekro.force_field_position.y;
				float transformation_x= Mathf.Sign(difference_x) * 0.5f * (12.0f - (Mathf.Abs(difference_x) < 12 ? Mathf.Abs(difference_x) : 12)) * BossNekro.force_field_current_wind_force * Time.fixedDeltaTime;
				// The vertical push falls off to zero at 6 units and applies only while grounded.
				float transformation_y= !grounded ? 0.0f : Mathf.Sign(difference_y) * 0.25f * (6.0f - (Mathf.Abs(difference_y) < 6 ? Mathf.Abs(difference_y) : 6)) * BossNekro.force_field_current_wind_force * Time.fixedDeltaTime;
				transform.Translate(new Vector3(transformation_x, transformation_y, 0));
				ground_box.transform.Translate(new Vector3(transformation_x, transformation_y, 0));
			}
		}

		// Check to not climbing walls
		if (controls_activated && !spawn_attack && GameManager.scene_time > 1 && !GameManager.IsPlayingFatality()) {
			if (enemy_script == null || enemy_script.ai.GetState() != AI.BehaviorState.ZOMBIE) {
				if (!IsBoss6() && !IsBoss8()) {
					if (!IsBoss3() || !invincible) {
						Vector2 bottom_zone= ground_box.transform.position;
						bottom_zone.y -= Global.ground_box_collider_size.y;
						// Casts 5 units down from the bottom of the ground box against WallTop. A
						// hit sets the limit to the wall's y minus its height.
						int iter_obstacles= Physics2D.LinecastNonAlloc(bottom_zone, new Vector2(bottom_zone.x, bottom_zone.y - 5), security_hits, 1 << LayerMask.NameToLayer("WallTop"));
						float y_pos_limit= 0.0f;
						if (iter_obstacles > 0) {
							y_pos_limit= security_hits[0].collider.transform.position.y - security_hits[0].collider.bounds.size.y;
						} else {
							// Otherwise it casts 5 units up from the top of the box against
							// WallBottom.
							bottom_zone.y += Global.ground_box_collider_size.y * 2.0f;
							iter_obstacles= Physics2D.LinecastNonAlloc(bottom_zone, new Vector2(bottom_zone.x, bottom_zone.y + 5), security_hits, 1 << LayerMask.NameToLayer("WallBottom"));
							y_pos_limit= 0.0f;
							if (iter_obstacles > 0) {
								y_pos_limit= security_hits[0].collider.transform.position.y + security_hits[0].collider.bounds.size.y;
							}
						}
						// A nonzero limit snaps the body and the box onto it. Storing the limit in
						// locked_y lets UpdateBoxes keep them there in later steps.
						if (y_pos_limit != 0.0f) {
							transform.position= ground_box.transform.position= new Vector2(bottom_zone.x, y_pos_limit);
							locked_y= y_pos_limit;
							Debug.Log("rustine wall");
						}
					}
				}
			}
		}
	}

	// called at the end of the curent frame
	protected virtual void LateUpdate() {

		// position on the head
		if (particle_emitter_loop != null) {
			// The loop emitter keeps a fixed rotation and draws just above the character sprite.
			particle_emitter_loop.transform.rotation= Quaternion.Euler(new Vector3(270.0f, 90.0f, 0.0f));
			particle_emitter_loop.GetComponent<Renderer>().sortingOrder = sprite_renderer.sortingOrder + 1;

			// While the character is being punched, its head particles jitter over ±1 instead of
			// ±0.1.
			bool override_range= ((grounded && punched && hited) || (!grounded && punched && !ejected));
			particle_emitter_loop.transform.localPosition= new Vector3(Random.Range(override_range ? -1.0f : -0.1f, override_range ? 1.0f : 0.1f), 1.0f, 0.0f);
		}

		// check current fire
		if (current_life <= 0 && current_fire.x > 0) {
			current_fire.x -= GameManager.delta;
			if (current_fire.x <= 0) {
				EndFire();
			}
		}

		// rotation pistol
		if (char_name != Name.ALMA) {
			// In the Idle, Jump and Fall animations, a gun is held at a fixed 115° for every
			// character except ALMA.
			if (anim_info.IsName("Idle") || anim_info.IsName("Jump") || anim_info.IsName("Fall")) {
				if (weapon != null) {
					if (weapon.type == Weapon.Type.GUN) {
						weapon.transform.rotation= Quaternion.Euler(new Vector3(0.0f, 0.0f, 115.0f));
					}
				}
			}
		}

		// direction
		if (transform.localScale.x != dir_x) {
			transform.localScale= new Vector3(dir_x * start_scale.x, start_scale.y, start_scale.z);
		}

		// Manage the grab state
		if (grab_char_script == null && char_fatality != null) {
			grab_char_script= char_fatality;
		}
		if (grab_char_script != null) {
			// Once the grabbed character is dead and the current animation has finished, the grab
			// ends. The early return skips the rest of LateUpdate, including the pixel snap.
			if (grab_char_script.GetLife() == 0 && anim_info.normalizedTime >= 1) {
				grab= false;
				punch= 0;
				focus= false;
				Animate();
				return;
			}
			// A BRATVA_BIG holds its victim behind it. Otherwise, when not throwing or throwing
			// downward, a victim caught from behind is drawn in front and any other victim behind.
			// During other throws the victim is drawn in front.
			if (enemy_script != null && enemy_script.ai_type == AI.Type.BRATVA_BIG) {
				grab_char_script.sprite_renderer.sortingOrder= sprite_renderer.sortingOrder - 1;
			} else if (throwing == 0 || ejection_throw_force.y < 0) {
				if (grab_char_script.catched_back) {
					grab_char_script.sprite_renderer.sortingOrder= sprite_renderer.sortingOrder + 1;
				} else {
					grab_char_script.sprite_renderer.sortingOrder= sprite_renderer.sortingOrder - 1;
				}
			} else {
				grab_char_script.sprite_renderer.sortingOrder= sprite_renderer.sortingOrder + 1;
			}
			// The grabber's controls stay locked every frame while it holds someone.
			LockControls(false);
			// An off-screen grab is dropped outside fatalities. Otherwise the victim's controls
			// are locked only when PositionGrabChar returns true.
			if (!is_visible && !GameManager.IsPlayingFatality()) {
				ResetGrab(true);
			} else {
				if (PositionGrabChar()) {
					grab_char_script.LockControls();
				}
			}
		} else if (grab) {
			// A grab flag without a target is cleared once a hold animation plays.
			if (anim_info.IsName("GrabHold") || anim_info.IsName("GrabChargeFocus") || anim_info.IsName("GrabChargedFocus")) {
				grab= false;
				punch= 0;
				focus= false;
			}
		}

		// check if crushed by a falling object and destroy the character
		if (crushed) {
			// A crushed character spins at 2960°/s and loses 2 alpha per second, so an opaque
			// sprite fades in 0.5s. At zero, an enemy destroys its parent object and a living
			// player dies.
			transform.rotation= Quaternion.Euler(new Vector3(0.0f, 0.0f, transform.rotation.eulerAngles.z - GameManager.delta * 2960.0f));
			Color color= sprite_renderer.color;
			float al= color.a - GameManager.delta * 2.0f;
			if (al <= 0) {
				al= 0;
				if (IsEnemyTag()) {
					GameObject.Destroy(transform.parent.gameObject);
				} else if (IsPlayer() && !IsDead()) {
					Die();
				}
			}
			sprite_renderer.color= new Color(color.r, color.g, color.b, al);
		} else if (transform.rotation.eulerAngles.z == 180.0f) {
			if (!ejected || anim_info.IsName("Idle") || anim_info.IsName("FallUp") || anim_info.IsName("FallDown") || anim_info.IsName("Catched")) {
				transform.rotation= Quaternion.Euler(Vector3.zero);
				ejected= false;
			}
		}

		// Debug Game
		if (Toolbox.debug) {
			if (Input.GetKeyDown(KeyCode.C)) {
				if (IsEnemyTag()) {
					has_helmet_armor= false;
					invulnerability= false;
					Damage(life);
				}
			} else if (Input.GetKey(KeyCode.V)) {
				grounded= true;
				if (joint != null) {
					joint.enabled= true;
				}
				ResetCombo();
				punched= hited= true;
				if (char_name != Name.BOSS) {
					anim.Play("LayDown");
				}
				Animate();
			} else if (Input.GetKeyDown(KeyCode.X)) {
				if (ground_box != null) {
					ground_box.transform.position= Camera.main.ViewportToWorldPoint(new Vector3(0.5f + Random.Range(-0.1f, 0.1f), 0.2f + Random.Range(-0.05f, 0.05f), 0.0f));
					transform.position= ground_box.transform.position;
				}
				if (GetLife() > 0) {
					ResetCombo();
					punched= hited= struck= false;
					ReleaseControls();
				} else {
					anim.Play("Dead", -1, 0.0f);
				}
				Animate();
			} else if (Input.GetKeyDown(KeyCode.F9) && IsBoss()) {
				invincible= false;
				Damage(life);
			} else if (Input.GetKeyDown(KeyCode.F10)) {
				if (!Input.GetKey(KeyCode.LeftControl)) {
					if (IsEnemyTag()) {
						HurtHard(new Vector2(-dir_x * 4, 12));
					}
				}
			}
		}

		// receive control
		Animate();

		// In Idle, the body and the box are snapped to the pixel grid.
		if (anim_info.IsName("Idle")) {
			if (ground_box != null) {
				ground_box.transform.position= Toolbox.AdaptToPixelPerfect(ground_box.transform.position);
			}
			transform.position= Toolbox.AdaptToPixelPerfect(transform.position);
		}

		// Cleared at the end of every frame, so only code that runs earlier in the same frame sees
		// it set.
		ejection_launched= false;
	}

	/*
		Update current relative positions of the character to the box containing it
	 */
	protected void UpdateBoxes() {
		// These snapshots are used by every later step, even after the box has moved.
		Vector2 char_pos= (Vector2)transform.position;
		Vector2 box_pos= (Vector2)ground_box.transform.position;

		// update locked_y variable
		if (grounded) {
			// While grounded, locked_y follows the box. In the air it is kept at least 0.1 above
			// the bottom edge of the camera view.
			locked_y= box_pos.y;
		} else if (!GameManager.IsPlayingFatality() && Camera.main != null && !IsBoss6()) {
			Vector3 ground_position= Camera.main.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f));
			if (locked_y < ground_position.y + 0.1f) {
				locked_y= ground_position.y + 0.1f;
			}
		}

		// Attempt fall reset
		if (!joint.enabled && char_pos.y < locked_y && Mathf.Abs(locked_y) - Mathf.Abs(char_pos.y) < -6) {
			Debug.Log("rustine fall");
			ground_box.transform.position= new Vector2(box_pos.x, locked_y);
			// The body is placed above the box by the joint distance plus 0.1 before the joint is
			// re-enabled.
			transform.position= new Vector2(box_pos.x, locked_y + joint.distance + 0.1f);
			body_rigidbody2D.velocity= Vector2.zero;
			joint.enabled= true;
			ResetCombo();
			ReleaseControls();
		}

		// Adjust character position on enemy ground position pos
		Vector2 enemy_sim = new Vector2(enemy_ground_pos.x, enemy_ground_pos.y + 0.02f);
		// A zero vector means there is no target.
		if (enemy_ground_pos != Vector2.zero) {
			Vector3 enemy_ground= Camera.main.WorldToViewportPoint(enemy_ground_pos);
			// Keeps the target between 5% and 95% of the viewport width.
			if (enemy_ground.x < 0.05f || enemy_ground.x > 0.95f) {
				enemy_ground_pos.x= Camera.main.ViewportToWorldPoint(new Vector3(enemy_ground.x < 0.05f ? 0.05f : 0.95f, 0, 0)).x;
			}
			// Within 3 units the box eases toward the target, at rate 5 for throwing step 4 or
			// NATASHA's focused grab and 50 otherwise. Within 0.15 it snaps and the target is
			// cleared.
			if (Vector2.Distance(box_pos, enemy_sim) < 3f) {
				if (Vector2.Distance(box_pos, enemy_sim) > 0.15f) {
					if (throwing == 4 || (char_name == Name.NATASHA && grab && focus)) {
						ground_box.transform.position= Vector2.Lerp(box_pos, enemy_sim, GameManager.delta * 5f);
					} else {
						ground_box.transform.position= Vector2.Lerp(box_pos, enemy_sim, GameManager.delta * 50f);
					}
				} else {
					ground_box.transform.position= enemy_ground_pos;
					enemy_ground_pos= Vector2.zero;
				}
			} else {
				// A target more than 3 units away is abandoned, and a negative punch ends its
				// ground punch.
				if (punch < 0) {
					StartCoroutine(EndPunchGround(0f));
				}
				enemy_ground_pos= Vector2.zero;
			}
		}

		// Adjust character position on destination_position pos
		enemy_sim= destination_position;
		// The destination is eased toward only when it lies between 0.1 and 2 units away.
		// Otherwise it is cleared, and a helmeted character that had one gets its controls back.
		if (destination_position != Vector2.zero && Vector2.Distance(box_pos, enemy_sim) > 0.1f && Vector2.Distance(box_pos, enemy_sim) < 2f) {
			ground_box.transform.position= Vector2.Lerp(box_pos, enemy_sim, GameManager.delta * 30f);
		} else {
			if (destination_position != Vector2.zero && has_helmet_armor) {
				ReleaseControls();
			}
			destination_position= Vector2.zero;
		}
		// In the air the box stays pinned at locked_y under the body.
		if (!grounded) {
			ground_box.transform.position= new Vector2(box_pos.x, locked_y);
		} else {
			// friction on ground
			if (current_life == 0) {
				// A dead, grounded body slows by slash_friction times 3 per second until it is
				// within ±0.2, then stops. Its vertical speed is zeroed.
				if (body_rigidbody2D.velocity.x > 0.2f) {
					body_rigidbody2D.velocity= new Vector2(body_rigidbody2D.velocity.x - slash_friction * Time.fixedDeltaTime * 3.0f, 0.0f);
				} else if (body_rigidbody2D.velocity.x < -0.2f) {
					body_rigidbody2D.velocity= new Vector2(body_rigidbody2D.velocity.x + slash_friction * Time.fixedDeltaTime * 3.0f, 0.0f);
				} else {
					body_rigidbody2D.velocity= Vector2.zero;
				}
			}
		}

		// Adjust character position on box position
		if (punched || (struck && !grounded) || (!can_fall && !grounded)) {
			if (grounded && !bounce && current_life > 0 && slide_speed == 0.0f) {
				body_rigidbody2D.velocity= Vector2.zero;
			}
			ground_box.transform.position= new Vector2(char_pos.x, locked_y);
		} else if (catcher_script != null) {
			// A caught character's box takes the catcher's box height.
			ground_box.transform.position= new Vector2(char_pos.x, catcher_script.ground_box.transform.position.y);
		} else {
			// Otherwise the body follows the box horizontally.
			transform.position= new Vector2(ground_box.transform.position.x, char_pos.y);
		}

		// shock effect - shake character body
		if (body_vibration_time > 0) {
			// When the shake ends, the offset and the default material are restored. Dead enemies
			// then move on from Hit, or from their grounded animations via EndHitedGround.
			body_vibration_time -= GameManager.delta;
			if (body_vibration_time <= 0) {
				temp_position= Vector2.zero;
				SetMaterial(default_mat);
				if (IsEnemyTag() && current_life <= 0) {
					if (anim_info.IsName("Hit")) {
						special= -3;
					} else if (anim_info.IsName("HitGrounded") || anim_info.IsName("LayDown") || anim_info.IsName("Dying")) {
						EndHitedGround();
					}
				}
			}
		}

		// While grabbing, the grab point is snapped to 180° when within a degree of it. Otherwise
		// it is reset to 0°.
		if (grab && action_point_grab.transform.rotation.eulerAngles.z > 179 && action_point_grab.transform.rotation.eulerAngles.z < 181) {
			action_point_grab.transform.rotation= Quaternion.Euler(new Vector3(0.0f, 0.0f, 180.0f));
		} else {
			action_point_grab.transform.rotation= Quaternion.Euler(Vector3.zero);
		}
	}

	/*
		Freeze during hit pause
	 */
	protected void CheckFreeze(float delta) {
		// Either timer freezes the character.
		if (freeze_cooldown > 0 || attack_freeze_cooldown > 0) {
			anim.speed= 0.0f;
			if (freeze_horizontal) {
				Vector2 box_pos= (Vector2)ground_box.transform.position;
				// Eases the body to one unit above the box. Dividing by timeScale keeps the ease
				// rate independent of slow motion.
				transform.position= Vector2.Lerp(transform.position, new Vector2(box_pos.x, box_pos.y + 1), GameManager.delta * 10.0f / Time.timeScale);
			}
			body_rigidbody2D.isKinematic= true;
			ground_box_rigidbody2D.velocity= Vector2.zero;
			if (!crushed && !freeze_horizontal) {
				if (struck || punched) {
					if (freeze_position != Vector2.zero) {
						// A struck character shakes around freeze_position by up to 0.2, or 0.1
						// while a body vibration runs.
						Vector2 pos_vibr= new Vector2(freeze_position.x + Random.Range(-dir_x * (body_vibration_time > 0 ? 0.1f : 0.2f), dir_x * (body_vibration_time > 0 ? 0.1f : 0.2f)), freeze_position.y);
						ground_box.transform.position= new Vector2(pos_vibr.x, ground_box.transform.position.y);
						transform.position= pos_vibr;
					}
				}
			}
			// A caught character in the air stays frozen for as long as its airborne, non-throwing
			// catcher stays in an attack freeze, so both resume together.
			if (!grounded && catched && catcher_script != null && catcher_script.attack_freeze_cooldown > 0 && !catcher_script.grounded && catcher_script.throwing == 0) {
				// Do nothing
			} else {
				// Each timer counts down separately, and its end handler runs once when it crosses
				// zero.
				if (freeze_cooldown > 0) {
					freeze_cooldown -= delta;
					if (freeze_cooldown <= 0) {
						EndFreeze();
					}
				}
				if (attack_freeze_cooldown > 0) {
					attack_freeze_cooldown -= delta;
					if (attack_freeze_cooldown <= 0) {
						EndFreezeAttack();
					}
				}
			}
		}
	}

	/**
	 * Check if the current char can receive some inputs from the player
	 */
	public virtual bool IsInputAvailable(bool with_grounded) {
		// Input is available only when every action flag is idle. A grab counts as idle only while
		// it holds a target.
		bool available= (
			!punched && !run && !catched && (!grab || grab_char_script != null) && (
				throwing == 0 &&
				!throw_started &&
				dash == 0 &&
				slash_speed == 0.0f &&
				!slashing &&
				punch_lock_cooldown == 0.0f &&
				!land && !jump &&
				special == 0 &&
				!focus_charged &&
				!stunned && !feared &&
				freeze_cooldown == 0.0f &&
				!blocking &&
				!fatality_on
			) &&
			(char_fatality == null)
			);
		// When with_grounded is set, the character must also be grounded.
		if (available && with_grounded) {
			available= grounded;
		}
		return available;
	}
}
