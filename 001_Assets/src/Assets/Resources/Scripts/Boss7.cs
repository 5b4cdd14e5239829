/*
 * A multi-phase boss enemy whose own Update, once active, runs an AI step, decays dash velocity
 * and stops a charge slash on wall contact. On first enable it scales its life by player count,
 * then waits one second before doing anything. ManageAI only picks an action when the boss is
 * idle: close range starts a combo, otherwise a periodic scan looks for a corpse to throw. The
 * remaining action methods are not called from this class; they hand off through the shared punch,
 * charge, combo, special and slashing fields that ManageAI and DoFlip check. Damage taken from
 * behind adds to a hit counter, and reaching a random threshold makes the boss invulnerable and
 * forces a roar.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class Boss7 : Enemy
{
    public Vector3 choice_coeff = Vector3.zero;
    /// <summary>
    /// Per-axis speed multipliers applied to the normalized direction toward the target in
    /// ChargeSlash.
    /// </summary>
    public Vector2 charge_speed = Vector2.zero;
    /// <summary>
    /// Range (x minimum, y maximum) for the accumulated hit damage that forces a roar; a new
    /// threshold is drawn on every hit.
    /// </summary>
    public Vector2 max_hits = new Vector2(4f, 6f);
    /// <summary>
    /// Target for the debug gizmo line; while null, OnDrawGizmos draws nothing.
    /// </summary>
    Character player_locked;

    /// <summary>
    /// Normalized direction toward the target, captured by the first LaunchDashPunch; zero means no
    /// direction is captured yet, and EndDashPunch resets it.
    /// </summary>
    Vector2 new_dash = Vector2.zero;
    /// <summary>
    /// One-slot buffer, so each corpse linecast keeps only its first hit.
    /// </summary>
    RaycastHit2D[] corpse_hit = new RaycastHit2D[1];
    /// <summary>
    /// Counts down by delta in ManageAI; the corpse scan runs only at or below zero. It is reset to
    /// 2 only when a corpse is found, so while none is found the scan repeats every idle frame.
    /// </summary>
    float corpse_detection_timer = 1f;
    protected RaycastHit2D[] boss_hits = new RaycastHit2D[Global.nb_raycast];

    /// <summary>
    /// Sum of damage.x from unarmored hits taken while special is 0, cleared when a roar is forced.
    /// </summary>
    float nb_hits;
    public float damage_cooldown_max;
    float damage_cooldown;
    Corpse corpse;

    public GameObject end_cinematic;

    /// <summary>
    /// Set by DoActivate one second after the first enable; until then Update returns before the
    /// base update.
    /// </summary>
    bool activated;
    /// <summary>
    /// Makes OnEnable scale life and start activation only once, even if the object is disabled and
    /// enabled again.
    /// </summary>
    bool life_changed;

    List<Player> player_list = new List<Player>();
    public float mid_pos = 10f;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
        Init(1, life);
        ai.SetState(AI.BehaviorState.OFFENSIVE);
        invulnerability = false;
        can_fall = can_focus = can_jump = can_mock = can_punchground_weapon = can_tackle = can_take_weapon = can_grab = false;
        can_reverse = can_dash = can_hit_air = true;
        nb_combos = 0;
        has_helmet_armor = true;
        // This overrides the earlier false, so the boss starts invulnerable until EndRoar or Die
        // clears it.
        invulnerability = true;
    }

    void OnEnable()
    {
        if (life_changed)
            return;
        
        player_list = new List<Player>(GameManager.GetAvailablePlayers());
        // Extra life is a share of the base life for each player beyond the first, rounded up.
        // With life 100, three players and a coefficient of 0.5: 100 + ceil(2 * 100 * 0.5) = 200.
        // With one player nothing is added.
        life += (int)Mathf.Ceil((player_list.Count - 1) * life * Global.boss_life_coeff_per_player);
        current_life = life;
        StartCoroutine(DoActivate());
        life_changed = true;
    }

    IEnumerator DoActivate()
    {
        yield return new WaitForSeconds(1f);
        activated = true;
    }

    protected override void Update()
    {
        // Once life is gone and the body rigidbody has been made kinematic, Update returns without
        // doing anything.
        if (current_life <= 0f && body_rigidbody2D.isKinematic)
            return;

        // Refills the player list if it is empty while a target exists.
        if (target_script != null && player_list.Count == 0)
            player_list = new List<Player>(GameManager.GetAvailablePlayers());

        //disable default character update cause boss is already enabled
        if (!activated)
            return;

        //WARNING : call FIRST cause gfx directions are updated with sprite directions
        base.Update();

        float delta = GameManager.delta;
        // While punched, the base update still runs, but the AI step and the dash decay are
        // skipped.
        if (punched)
            return;

        if (target_script != null && !target_script.punched)
            ManageAI(delta);

        //manage slow down and stop movements
        if (dash != 0 && !slashing)
        {
            // Each dash axis decays toward zero without crossing it, horizontally by delta *
            // friction * 0.5 and vertically by 0.6. For example, x = 1.0 with a step of 0.3 goes
            // 0.7, 0.4, 0.1, then clamps to 0.
            float mult = delta * Global.ground_friction * 0.5f;
            //horizontal dash movements stop
            if (current_dash.x > 0f)
            {
                current_dash.x -= mult;
                if (current_dash.x < 0f)
                    current_dash.x = 0f;
            }
            else if (current_dash.x < 0f)
            {
                current_dash.x += mult;
                if (current_dash.x > 0f)
                    current_dash.x = 0f;
            }

            mult = delta * Global.ground_friction * 0.6f;
            //vertical dash movements stop
            if (current_dash.y > 0f)
            {
                current_dash.y -= mult;
                if (current_dash.y < 0f)
                    current_dash.y = 0f;
            }
            else if (current_dash.y < 0f)
            {
                current_dash.y += mult;
                if (current_dash.y > 0f)
                    current_dash.y = 0f;
            }
        }

        // The dash state ends only when both axes have reached zero.
        if (dash != 0 && current_dash == Vector2.zero)
            dash = 0;
    }

    protected override void CheckWalls()
    {
        // Casts a segment one unit long from the ground box along the dash direction against both
        // wall layers. With a zero dash the segment has no length.
        Vector3 direction = current_dash.normalized;
        Vector2 from = ground_box.transform.position;

        int hit_count = Physics2D.LinecastNonAlloc(from, new Vector2(from.x + direction.x, from.y + direction.y), global_hits, 1 << LayerMask.NameToLayer("WallTop") | 1 << LayerMask.NameToLayer("WallBottom"));
        for (int i = 0; i < hit_count; i++)
        {
            RaycastHit2D hit = global_hits[i];
            if (hit.collider == null)
                continue;

            // A wall hit during a slash ends it and locks controls with special set to 1; EndHit
            // later clears special and releases controls.
            if (slashing)
            {
                Vibrate(Vibration.Type.FOCUS);
                PlaySound(Soundbank.hit_sound, Soundbank.Category.STONE_WALL);
                focus = false;
                slashing = false;
                special = 1;
                punch = 0;
                EndFreeze();
                LockControls();
            }
        }
    }

    void ManageAI(float delta)
    {
        // The AI decides only when controls are active and no punch, charge, slash or special is
        // in progress.
        if (controls_activated && punch == 0 && charge == 0 && !slashing && special == 0)
        {
            //check region
            float distance = Vector2.Distance(ground_box.transform.position, target_script.ground_box.transform.position);
            // Inside check_range the boss starts combo 1 and locks controls.
            if (distance < check_range)
            {
                combo = 1;
                LockControls();
            }
            else
            {
                if (corpse_detection_timer <= 0f)
                {
                    //First test, alert detection small decal on ground
                    int size = 2;
                    List<RaycastHit2D> corpse_list = new List<RaycastHit2D>();
                    // Five linecasts, for i from -2 to 2, reach kick_range ahead and are spread
                    // vertically in steps of half shot_decal_y.
                    for (int i = -size; i <= size; i++)
                    {
                        int corpse_hit_nb = Physics2D.LinecastNonAlloc(transform.position, new Vector2(transform.position.x + dir_x * kick_range, transform.position.y + i * Global.shot_decal_y * 0.5f), corpse_hit, 1 << LayerMask.NameToLayer("Corpse"));
                        if (corpse_hit_nb > 0)
                            corpse_list.Add(corpse_hit[0]);
                    }

                    if (corpse_list.Count > 0)
                    {
                        // Picks the middle hit; with three hits the index is floor(1.5) = 1.
                        RaycastHit2D corpse_to_punch = corpse_list[(int)Mathf.Floor(corpse_list.Count / 2f)];
                        corpse = corpse_to_punch.collider.transform.parent.GetComponentInChildren<Corpse>();
                        LockControls();
                        // punch 2 with STAY marks the corpse throw, which ThrowCorpse and
                        // EndThrowCorpse complete.
                        punch = 2;
                        ai.SetAction(AI.Action.STAY);
                        corpse_detection_timer = 2f;
                    }
                }
                else
                    corpse_detection_timer -= delta;
            }
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
    }

    void ThrowCorpse()
    {
        if (corpse == null)
            return;

        PlaySound(Soundbank.punch_sound, Soundbank.Category.CHARACTER);
        PlaySound(Soundbank.blood_d1_sound, Soundbank.Category.GLOBAL);
        PlaySound(Soundbank.blood_d2_sound, Soundbank.Category.GLOBAL);
        PlaySound(Soundbank.blood_death_sound, Soundbank.Category.GLOBAL);

        corpse.Eject(this);
        // Clearing the reference makes a repeated call return early instead of ejecting the same
        // corpse again.
        corpse = null;
    }

    void EndThrowCorpse()
    {
        punch = 0;
        ReleaseControls();
    }

    void LaunchDashPunch()
    {
        //capture new dash on first punch
        if (new_dash == Vector2.zero)
        {
            // The direction is taken only once, so later dash punches follow the same line even if
            // the target moves.
            Vector2 start_point = ground_box.transform.position;
            Vector2 end_point = target_script.ground_box.transform.position;
            new_dash = new Vector2(end_point.x - start_point.x, end_point.y - start_point.y).normalized;
        }

        //dash speed can be half if target is near
        if (Vector2.Distance(target_script.ground_box.transform.position, ground_box.transform.position) < punch_range)
            Dash(new Vector2(new_dash.x * dash_speed.x * 0.5f, new_dash.y * dash_speed.y * 0.5f));
        else
            Dash(new Vector2(new_dash.x * dash_speed.x, new_dash.y * dash_speed.y));

        punch = 1;
    }

    void DashPunch()
    {
        combo = punch = 1;
        StartCoroutine(Punch());
    }

    void EndDashPunch()
    {
        //reset capture for next one
        new_dash = Vector2.zero;
        // Clearing new_dash lets the next LaunchDashPunch aim again.
        punch = 0;
        combo = 0;
        EndDash();
    }

    void ForceRoar()
    {
        // Called from Damage when the hit threshold is reached.
        Charge();
    }

    void Roar()
    {
        combo = punch = 0;
        Stun();
        PlaySound(Soundbank.roar_sound, Soundbank.Category.CHARACTER);
    }

    void EndRoar()
    {
        // Chooses the follow-up. punch is 1 if the target is stunned or feared, closer than twice
        // punch_range and less than 0.5 apart vertically; otherwise it is 2. With no target, the
        // boss returns to idle.
        EndCharge();
        UpdateTargets();
        if (target_script != null)
        {
            //set cooldown
            if ((target_script.stunned || target_script.feared) && Vector2.Distance(target_script.ground_box.transform.position, ground_box.transform.position) < punch_range * 2f &&
                Mathf.Abs(target_script.ground_box.transform.position.y - ground_box.transform.position.y) < 0.5f)
                punch = 1;
            else
                punch = 2;
        }
        else
        {
            punch = 0;
            ReleaseControls();
        }
        // Ends the invulnerability window that Damage opened before forcing the roar.
        invulnerability = false;
    }

    void ChargeSlash()
    {
        charge = 0;
        // Aims from the boss's current position at the target's, then sets slashing and focus so
        // CheckWalls can stop the dash at a wall.
        Vector2 start_point = ground_box.transform.position;
        Vector2 end_point = target_script.ground_box.transform.position;
        Vector2 direction = new Vector2(end_point.x - start_point.x, end_point.y - start_point.y);
        Vector2 normalized = direction.normalized;
        Dash(new Vector2(normalized.x * charge_speed.x, normalized.y * charge_speed.y));
        PlaySound(Soundbank.wiff_focus_sound, Soundbank.Category.CHARACTER);
        slashing = focus = true;
    }

    void EndChargeSlash()
    {
        punch = 0;
        slashing = focus = false;
        EndDash();
        LockControls();
    }

    protected override void Eject(Vector2 force, bool normal = true, bool cancel_freeze = false)
    {
        // Always passes false for cancel_freeze, whatever the caller asks.
        base.Eject(force, normal, false);
    }

    //update to end combo if air combo
    protected void EndHit()
    {
        // When dead, this returns early, so punched and special stay set and Update keeps
        // returning early.
        if (GetLife() <= 0f)
            return;

        special = 0;
        punched = false;
        ReleaseControls();
    }

    /// <summary>
    /// Left empty so the base combo reset has no effect on the boss.
    /// </summary>
    public override void ResetCombo()
    {
        //negate it
    }

    protected override void LockControls(bool stop = true)
    {
        base.LockControls(stop);
    }

    public override void Flip()
    {
        if (ground_box_rigidbody2D != null)
        {
            //aggressive flip, for charge or marching
            if (ground_box_rigidbody2D.velocity.x != 0f && Mathf.Sign(ground_box_rigidbody2D.velocity.x) != dir_x)
            {
                dir_x = -dir_x;
                Vector3 scale = transform.localScale;
                scale.x *= -1f;
                transform.localScale = scale;
            }
            else
                base.Flip();
        }
        else
            base.Flip();
    }

    public override void DoFlip()
    {
        // Turning is blocked during dashes, punches, charges, the Special animation, and Combo1
        // after 20 percent of its progress.
        if (dash != 0 || punch > 0 || charge > 0 || anim_info.IsName("Special") || (anim_info.IsName("Combo1") && anim_info.normalizedTime > 0.2f)) //careful, alert 1 is too fast and change direction while boss is getting ready to dash
        {
            do_flip = false;
            return;
        }

        base.DoFlip();
    }

    public override void HurtAirFall(Vector2 force)
    {
        //don't multiply
    }

    public override bool CanTakeDamage(Character fighter, bool light = false, bool ignore_ground = false, Weapon collider = null, bool ground_attack = false)
    {
        bool take = base.CanTakeDamage(fighter, light, ignore_ground, collider, ground_attack);
        //can take special dmg if in combo1
        if (!take && anim_info.IsName("Combo1"))
            take = true;

        if (take && fighter != null)
        {
            // The helmet armor is on when the attacker faces the other way from the boss, that is,
            // a frontal hit. The fighter takes precedence over the weapon collider.
            if (fighter.dir_x != dir_x)
                has_helmet_armor = true;
            else
                has_helmet_armor = false;
        }
        else if (take && collider != null)
        {
            if (collider.dir_x != dir_x)
                has_helmet_armor = true;
            else
                has_helmet_armor = false;
        }

        return take;
    }

    public override int Damage(float damage)
    {
        return base.Damage(damage);
    }

    //track enemy hits and punches for triggering charge
    public override int Damage(Vector2 damage)
    {
        // Armored hits play a helmet effect, with the first bool argument true when damage.x is at
        // most 1.5, and return 0. They deal no damage and add nothing to nb_hits.
        if (has_helmet_armor)
        {
            if (blood_emitter == null)
                blood_emitter = GameObject.Find("BloodEmitter").GetComponent<BloodEmitter>();

            blood_emitter.LaunchHelmetEffect(action_point_blood.transform.position, damage.x <= 1.5f, dir_x, sprite_renderer.sortingOrder);
            return 0;
        }

        //reset special counter anyway
        damage_cooldown_max = damage_cooldown;

        if (special == 0)
        {
            nb_hits += damage.x;
            //reset on punch
            if (nb_hits >= UnityEngine.Random.Range(max_hits.x, max_hits.y) && !hard_punched && grounded)
            {
                nb_hits = 0f;
                invulnerability = true;
                ForceRoar();
            }
        }

        return base.Damage(damage);
    }

    protected override void Die()
    {
        invulnerability = false;
        // Makes the ground box rigidbody kinematic before the base death handling runs.
        ground_box_rigidbody2D.isKinematic = true;
        base.Die();
    }

    IEnumerator LaunchCinematic()
    {
        PlaySound(Soundbank.focus_sound, Soundbank.Category.CHARACTER);

        // In survival mode only the sound plays.
        if (!GameManager.survival)
        {
            if (!GameManager.boss_rush)
            {
                //stats
                int best_time = Toolbox.GetStat(GameStats.StatType.BOSS_7_DEAD_TIME);
                int new_time = Mathf.CeilToInt(GameManager.scene_time);
                // A stored time of 0 is treated as no record yet.
                if (best_time == 0 || best_time > new_time)
                    Toolbox.SetStat(GameStats.StatType.BOSS_7_DEAD_TIME, new_time);
            }

            //check achievements
            Toolbox.CheckEndLevelAchievements(7);

            //focus inverse
            float slow_motion = Global.boss_slow_motion_time;

            //restore gravity to avoid visual glitch and velocity in observation
            initial_gravity = 10f;
            body_rigidbody2D.gravityScale *= 10f;

            GameManager.ActiveBossDeath(this);

            //slow down
            while (slow_motion > 0f)
            {
                // The countdown subtracts delta divided by timeScale, and the slow timeScale is
                // set again each frame until the countdown runs out.
                slow_motion -= GameManager.delta / Time.timeScale;
                Time.timeScale = Global.boss_slow_motion_value;
                yield return new WaitForEndOfFrame();
            }

            GameManager.EndBossDeath();

            Time.timeScale = 1f;

            //kill all enemies
            List<Enemy> enemies = GameManager.GetEnemies();
            // Every listed enemy is removed before the end cinematic starts.
            foreach (Enemy e in enemies)
                e.Disappear();
            body_rigidbody2D.isKinematic = true;

            if (end_cinematic != null)
            {
                end_cinematic.SetActive(true);
                // DontRequireReceiver avoids an error if nothing on the cinematic handles Launch.
                end_cinematic.SendMessage("Launch", end_cinematic.transform.position, SendMessageOptions.DontRequireReceiver);
            }

            GameManager.EndBossLevel(new Vector2(mid_pos,0f));
        }
    }

    void OnDrawGizmos()
    {
        // Draws a line of length check_range toward player_locked, the same distance ManageAI uses
        // for its close-range check.
        if (player_locked == null)
            return;
        Vector2 start_point = ground_box.transform.position;
        Vector2 end_point = player_locked.ground_box.transform.position;
        Vector2 distance_raw = new Vector2(end_point.x - start_point.x, end_point.y - start_point.y);
        Vector2 distance_norm = distance_raw.normalized * check_range;
        Vector2 end_line = start_point + distance_norm;

        Gizmos.DrawLine(start_point, end_line);
    }
}
