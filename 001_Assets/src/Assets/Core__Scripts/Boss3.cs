/*
 * Controls a boss that guards a machine, with life scaled by player count on first enable and
 * ManageAI choosing seek, bypass, flee or stay from its distances to the machine and the target.
 * Ordinary hits deal no damage and only count toward a counter-punch; a hit above 50 crushes it,
 * applying real damage and forcing two seconds of hard seeking. When the machine reports waiting,
 * the boss turns untouchable, walks beside the machine and plays an escape; after Escape it rises
 * on a rope until it ends the machine and destroys its parent. A dead boss fades out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss3 : Enemy
{
    public GameObject machine;
    private Machine machine_script;
    /// <summary>
    /// Seconds left of the forced seek after a crushing hit. While positive, Update returns before
    /// the machine and distance checks.
    /// </summary>
    private float force_move;
    public GameObject end_cinematic;
    public GameObject rope;
    private bool waiting;
    private bool escaping;
    /// <summary>
    /// Counts light hits toward the counter-punch in Damage; it is reset when the punch fires.
    /// </summary>
    private float nb_hits;
    public float player_distance_security = 2f;
    public float machine_distance_security = 3f;
    public float mass_add_per_player = 0.5f;
    public Vector2 max_hits = new Vector2(4f, 6f);

    private bool life_changed;
    private List<Player> player_list = new List<Player>();

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        Init(1, life, 1f, 1f);
        Flip();

        can_fall = can_focus = can_grab = can_jump = can_mock = can_punchground = can_punchground_weapon = can_tackle = can_take_weapon = invulnerability = false;
        can_dash = can_reverse = can_hit_air = true;
        emit_blood = false;

        machine_script = machine.GetComponent<Machine>();
    }

    private void OnEnable()
    {
        if (life_changed)
            return;
        player_list = new List<Player>(GameManager.GetAvailablePlayers());
        // Adds the coefficient's share of life per extra player, rounded up; a single player adds
        // nothing.
        life += (int)Mathf.Ceil((player_list.Count - 1) * life * Global.boss_life_coeff_per_player);
        current_life = life;
        life_changed = true;
    }

    // Update is called once per frame
    protected override void Update()
    {
        float delta = GameManager.delta;

        // Dead and kinematic: alpha fades at 2 per second, so full opacity is gone in half a
        // second, while the body is pushed left.
        if (current_life <= 0f && body_rigidbody2D.isKinematic)
        {
            Color c = sprite_renderer.color;
            if (c.a > 0f)
            {
                body_rigidbody2D.velocity = new Vector2(-delta * 120f, 0f);
                c.a -= delta * 2f;
                if (c.a < 0f)
                    c.a = 0f;
            }
            sprite_renderer.color = c;
            return;
        }

        if (target_script != null && player_list.Count == 0)
            player_list = new List<Player>(GameManager.GetAvailablePlayers());

        base.Update();

        // During the forced seek, the AI is held on HARD_SEEK, punched and ejected are cleared
        // once freeze_cooldown is zero, and invulnerability drops when the timer runs out.
        if (force_move > 0f)
        {
            force_move -= delta;
            if (freeze_cooldown == 0f)
                punched = ejected = false;
            if (ai.GetAction() != AI.Action.HARD_SEEK)
                ai.SetAction(AI.Action.HARD_SEEK);
            if (force_move <= 0f)
                invulnerability = false;
            return;
        }

        // While the machine waits, the boss is made untouchable and driven from here; the checks
        // below are skipped.
        if (machine_script.waiting)
        {
            invulnerability = true;
            invincible = true;
            controls_activated = true;

            if (!escaping)
            {
                Vector2 pos = ground_box.transform.position;
                Vector2 dest = new Vector2(machine.transform.position.x + 9f, machine.transform.position.y - .2f);
                Vector2 dist = new Vector2(dest.x - pos.x, dest.y - pos.y);

                // On each axis the input is zero inside a dead zone (0.2 on x, 0.1 on y), the raw
                // offset within one unit, and its sign beyond that. An x offset of 0.5 gives 0.5,
                // and one of -3 gives -1.
                if (Vector2.Distance(pos, dest) > 0.4f)
                    Move(Mathf.Abs(pos.x - dest.x) > 0.2f ? Mathf.Abs(dist.x) < 1f ? dist.x : Mathf.Sign(dist.x) : 0f, Mathf.Abs(pos.y - dest.y) > 0.1f ? Mathf.Abs(dist.y) < 1f ? dist.y : Mathf.Sign(dist.y) : 0f, 2f);
                else
                {
                    // Once within 0.4 of the spot, the boss faces right, stops, plays Escape and
                    // hangs the rope 7 units above the action point.
                    if (dir_x == -1)
                        DoFlip();

                    Move(0f, 0f, 1f);
                    waiting = true;
                    anim.Play("Escape");
                    anim.Update(Time.deltaTime);
                    rope.transform.position = new Vector2(action_point.transform.position.x, action_point.transform.position.y + 7f);
                    rope.SetActive(true);
                }
            }
            else
            {
                // The boss holds still until Escape clears waiting. Then the ground box climbs 10
                // units per second with the body and rope following, and above y 3 the machine
                // ends and the whole parent object is destroyed.
                if (waiting)
                    Move(0f, 0f, 1f);
                else
                {
                    ground_box.transform.Translate(new Vector2(0f, 10f * delta));
                    transform.position = ground_box.transform.position;
                    rope.transform.position = new Vector2(action_point.transform.position.x, action_point.transform.position.y + 7f);

                    if (ground_box.transform.position.y > 3f || transform.position.y > 3f)
                    {
                        machine_script.End();
                        Destroy(transform.parent.gameObject);
                    }
                }
            }

            return;
        }

        if (invincible)
            return;

        if (controls_activated)
        {
            // Reverses leftward motion whenever the ground box is within machine_distance_security
            // of the machine on x.
            float dist_x = Mathf.Abs(ground_box.transform.position.x - machine.transform.position.x);
            if (ground_box_rigidbody2D.velocity.x < 0f && dist_x < machine_distance_security)
                ground_box_rigidbody2D.velocity = new Vector2(ground_box_rigidbody2D.velocity.x * -1f, ground_box_rigidbody2D.velocity.y);
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // While alive, with controls active and no dash, the boss holds still through punches, the
        // punch lock, charges and slides.
        if (current_life > 0f && controls_activated && dash == 0)
        {
            if (punch > 0 || punch_lock_cooldown > 0f || charge > 0 ||
                slide_speed != 0f || sliding)
                Move(0f, 0f, 1f);
        }
    }

    private void ManageAI(float delta)
    {
        if (punch > 0 || charge > 0 || slashing || sliding || anim_info.IsName("Punch"))
            return;

        Vector2 pos = ground_box.transform.position;
        Vector2 pos_p = target_script.ground_box.transform.position;

        // Height counts against the x gap: 4 units from the machine at y 0.5 gives 3.
        float dist_x = Mathf.Abs(pos.x - machine.transform.position.x) - pos.y * 2f;
        float dist = Vector2.Distance(target_script.ground_box.transform.position, pos);
        Vector3 pt = Camera.main.WorldToViewportPoint(pos);

        // Off screen or past 0.95 of the viewport width, it seeks. Near the machine, it bypasses
        // or hard-seeks at even odds when not right of the target, and flees otherwise. Near the
        // target it flees, and when far from the machine, grounded and idle it stays.
        if (!is_visible || pt.x > 0.95f)
            ai.SetAction(AI.Action.SEEK);
        else if (dist_x < machine_distance_security)
        {
            if (pos.x <= pos_p.x)
            {
                if (Random.Range(0f, 1f) > 0.5f)
                    ai.SetAction(AI.Action.BYPASS);
                else
                    ai.SetAction(AI.Action.HARD_SEEK);
            }
            else
                ai.SetAction(AI.Action.FLEE);
        }
        else if (dist < player_distance_security && ai.GetAction() != AI.Action.FLEE)
            ai.SetAction(AI.Action.FLEE);
        else if (dist_x > machine_distance_security && grounded && 
                 dash == 0 && punch == 0 && ai.GetAction() != AI.Action.STAY)
            ai.SetAction(AI.Action.STAY);

        // Punches forward whenever the target is close in front and not already punched.
        if (!target_script.punched &&
            target_front_close)
            LaunchPunch(dir_x, false);
    }

    protected void AnnounceCharge()
    {
        // Slides back with special set until DashPunch clears both.
        sliding = true;
        slide_back = 8f;
        special = 1;
    }

    protected void DashPunch()
    {
        sliding = false;
        slide_back = 0f;
        EndCharge();
        special = 0;
        if (dir_x == -1)
            DoFlip();
        if (target_script != null && target_script.ground_box != null)
        {
            // Dashes toward the target but never leftward: a direction of (-0.6, 0.8) gives full
            // dash_speed.x to the right and 0.8 of dash_speed.y.
            Vector2 dir = (target_script.ground_box.transform.position - ground_box.transform.position).normalized;
            Dash(new Vector2((dir.x > 0 ? dir.x : 1f) * dash_speed.x, dir.y * dash_speed.y));
        }
        else
            Dash(new Vector2(dash_speed.x, 0));
    }

    protected void HardSlash()
    {
        range = slash_range;
        StartSlash();
        // Focus also blocks Flip, and clearing invincible lets Update get past its early return.
        focus = true;
        invincible = false;
    }

    protected void Escape()
    {
        if (shadow_maker != null)
            shadow_maker.Deactivate();
        waiting = false;
        escaping = true;
        // With both bodies kinematic, Update moves the ground box by translation alone.
        body_rigidbody2D.isKinematic = true;
        ground_box_rigidbody2D.isKinematic = true;
    }

    protected void EndPunch()
    {
        invulnerability = false;
        punch = 0;
        ReleaseControlsHard();
    }

    public override void Flip()
    {
        if (punch > 0 || charge > 0 || dash != 0 || focus)
        {
            // A blocked flip is dropped rather than kept for later.
            do_flip = false;
            return;
        }
        base.Flip();
    }

    /// <summary>
    /// Empty override, so the base combo reset never runs for this boss.
    /// </summary>
    public override void ResetCombo()
    {
    }

    protected override void LockControls(bool stop = false)
    {
        base.LockControls(stop);
    }

    public override int Damage(Vector2 damage)
    {
        // A hit above 50 crushes the boss: attacks are cancelled, it is made untouchable, charged
        // and turned right, and force_move gives two seconds of hard seeking.
        if (damage.x > 50f)
        {
            ResetComboForce();
            dash = 0;
            punch_cooldown = 0f;
            slide_speed = 0f;
            slashing = false;
            invulnerability = true;
            invincible = true;
            force_move = 2f;
            Charge();
            if (dir_x == -1)
                DoFlip();
            anim.Play("Crush");
            anim.Update(Time.deltaTime);
            return base.Damage(damage);
        }

        // Lighter hits return 0 damage. The threshold is redrawn on each hit from max_hits: with
        // (4, 6) it lies between 4 and 7, so hit 5 fires the counter-punch about a third of the
        // time and hit 7 almost surely does.
        if (++nb_hits >= Random.Range(max_hits.x, max_hits.y + 1f))
        {
            invulnerability = true;
            punch = 1;
            nb_hits = 0f;
        }

        return 0;
    }

    protected override void Die()
    {
        invulnerability = false;
        base.Die();
    }

    private IEnumerator LaunchCinematic()
    {
        if (GameManager.survival)
            yield break;

        Toolbox.CheckEndLevelAchievements(3);

        body_rigidbody2D.isKinematic = true;
        Destroy(ground_box);

        GameManager.ActiveBossDeath(this);

        yield return new WaitForEndOfFrame();

        GameManager.EndBossDeath();
        Time.timeScale = 1f;

        if (end_cinematic != null)
        {
            // Placed 1 unit right of the machine and 1 unit above the camera, then launched from
            // that point; the level end lies 10 units left of the boss.
            end_cinematic.transform.position = new Vector2(machine.transform.position.x + 1f, Camera.main.transform.position.y + 1f);
            end_cinematic.SetActive(true);
            end_cinematic.SendMessage("Launch", end_cinematic.transform.position, SendMessageOptions.DontRequireReceiver);
        }

        GameManager.EndBossLevel(new Vector2(transform.position.x - 10f, transform.position.y));
    }

}
