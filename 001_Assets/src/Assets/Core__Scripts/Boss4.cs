/*
 * Controls a boss fought on a train's rails, with life scaled by player count on first enable.
 * While a rail vibrates and the train's time left is low, Move steers it vertically away and
 * ManageAI dashes it clear. It may counter-dash away from an attacking target. Stuns accumulate
 * time that Update counts down before EndStun, and being flattened cancels the stun. While alive
 * and neither flattened nor stunned, ResetCombo and LockControls return early; LaunchCinematic
 * slows time after death and starts the end cinematic and level end.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class Boss4 : Enemy
{
    public Train train;
    public float stun_duration = 5f;
    public float light_stun_duration;
    /// <summary>
    /// Seconds of stun left. Stunned and HurtAirFallFlash add to it, and Update counts it down.
    /// </summary>
    private float stunned_time;
    private bool life_changed;
    private List<Player> player_list = new List<Player>();
    public Vector2 security_range = new Vector2(1.4f, 1.8f);
    public float check_dash_timer = 1f;
    public float check_move_timer = 2f;
    public GameObject end_cinematic;
    public float mid_pos = 10f; // for load top/bot level transition

    protected override void Start()
    {
        base.Start();
        Init(1, life, 1f, 1f);
        Flip();

        can_fall = can_focus = can_grab = can_jump = can_mock = can_punchground = can_punchground_weapon = can_tackle = can_take_weapon = invulnerability = false;
        can_dash = can_reverse = can_hit_air = true;
        emit_blood = false;
    }

    private void OnEnable()
    {
        if (life_changed)
            return;
        player_list = new List<Player>(GameManager.GetAvailablePlayers());
        // Same per-player life scaling as the other bosses, rounded up and applied once.
        life += (int)Mathf.Ceil((player_list.Count - 1) * life * Global.boss_life_coeff_per_player);
        current_life = life;
        life_changed = true;
    }

    // Update is called once per frame
    protected override void Update()
    {
        if (target_script != null && player_list.Count == 0)
            player_list = new List<Player>(GameManager.GetAvailablePlayers());

        base.Update();

        // Flattened overrides a stun: movement stops and the stun time is cleared.
        if (flattened)
        {
            Move(0f, 0f, 1f);
            stunned = false;
            stunned_time = 0f;
            return;
        }

        if (stunned)
        {
            Move(0f, 0f, 1f);
            stunned_time -= GameManager.delta;
            // EndStun runs once the accumulated stun time reaches zero.
            if (stunned_time <= 0f)
            {
                emit_blood = false;
                stunned_time = 0f;
                EndStun();
            }

            return;
        }

        // Counter-dash: when the target attacks while facing the other way and stands close in
        // front, each such frame has a 20% chance to dash backward.
        if (punch_lock_cooldown == 0f && dash == 0 && slash_speed == 0f && target_script != null &&
            target_script.IsAttacking() && dir_x != target_script.dir_x && target_front_close
            && Random.Range(0f, 1f) > 0.8f)
        {
            target_front_close = false; // Avoid multiple dash
            Dash(new Vector2(dash_speed.x * -dir_x, 0));
        }
    }

    public override void Move(float horizontal, float vertical, float percent = 1f)
    {
        // No movement while stunned, punched or flattened.
        if (stunned || punched || flattened)
        {
            base.Move(0, 0, 1f);
            return;
        }

        // Applies only when not dashing, when a rail vibrates and when the train's time left is at
        // most check_move_timer.
        if (dash == 0 && train.GetVibratingRail() != null && train.GetTimeLeft() <= check_move_timer)
        {
            Vector2 pos = ground_box.transform.position;
            float train_y = train.transform.position.y;
            float dist = Mathf.Abs(train_y - pos.y);

            // Within security_range.y of the train vertically, the vertical input is replaced:
            // half speed beyond security_range.x, full speed closer. With (1.4, 1.8), a gap of 1.6
            // gives 0.5, a gap of 1.0 gives 1, and a gap of 2.0 keeps the input. With the train
            // above it heads down, or up on the last rail; with the train below it heads up, or
            // down on the first rail.
            if (dist < security_range.y)
            {
                if (train_y > pos.y)
                {
                    if (train.IsLastRail())
                        vertical = dist > security_range.x ? 0.5f : 1f;
                    else
                        vertical = dist > security_range.x ? -0.5f : -1f;
                }
                else
                {
                    if (train.IsFirstRail())
                        vertical = dist > security_range.x ? -0.5f : -1f;
                    else
                        vertical = dist > security_range.x ? 0.5f : 1f;
                }
            }
        }

		base.Move(horizontal, vertical, percent);
    }

    private void ManageAI(float delta)
    {
        if (train.GetVibratingRail() != null && train.GetTimeLeft() <= check_dash_timer)
        {
            Vector2 pos = ground_box.transform.position;
            float train_y = train.transform.position.y;
            // Closer than security_range.x - 0.2 (1.2 for the default) it dashes vertically, using
            // the same direction rules as Move.
            if (Mathf.Abs(train_y - pos.y) < (security_range.x - .2f))
            {
                if (train_y > pos.y)
                {
                    if (train.IsLastRail())
                        Dash(new Vector2(0, dash_speed.y));
                    else
                        Dash(new Vector2(0, -dash_speed.y));
                }
                else
                {
                    if (train.IsFirstRail())
                        Dash(new Vector2(0, -dash_speed.y));
                    else
                        Dash(new Vector2(0, dash_speed.y));
                }
            }
        }
    }

    protected void EndCombo()
    {
        punch = 0;
        combo = 0;
        punch_lock_cooldown = 0f;
        combo_cooldown = 0f;
    }

    protected void CheckRail()
    {
        Transform vr = train.GetVibratingRail();
        if (vr != null)
        {
            float dist = Mathf.Abs(train.transform.position.y - ground_box.transform.position.y);
            // Within 1.2 of a vibrating rail, it clears combo and sets punch to 2.
            if (dist < 1.2f)
            {
                combo = 0;
                punch = 2;
            }
        }
    }

    protected void PunchBalls()
    {
        // LockControls returns early unless the boss is dead, flattened or stunned.
        LockControls();
        punch_lock_cooldown = kick1_cooldown;

        Vector2 pos = ground_box.transform.position;
        // Linecast along the facing direction for kick_range, against the GroundHitbox layer only.
        RaycastHit2D[] hits = Physics2D.LinecastAll(new Vector2(pos.x, pos.y), new Vector2(pos.x + dir_x * kick_range, pos.y), 1 << LayerMask.NameToLayer("GroundHitbox"));
        Character ch = null;

        foreach (RaycastHit2D hit in hits)
        {
            Collider2D col = hit.collider;
            if (col == null || col.gameObject.GetInstanceID() == ground_box.GetInstanceID())
                continue;

            if (!IsEnemy(col.gameObject))
                continue;

            // The hit collider's parent must hold a child named Body that carries the Character.
            GameObject opponent = hit.collider.transform.parent.Find("Body").gameObject;
            ch = opponent.GetComponent<Character>();
            if (ch.CanTakeDamage(this))
            {
                ch.HurtBalls(false);
                ch.HurtBalls(true);
                Vibrate(Vibration.Type.KICK);
                ch.PlaySound(Soundbank.kick_sound);
                Shake(berserk ? CameraShake.ShakeType.STRONG : CameraShake.ShakeType.NORMAL);
                ch.Damage(kick_damage);
            }
        }
        combo = punch = 0;
    }

    public override void ResetCombo()
    {
        // Only a dead or flattened boss clears its combo.
        if (current_life > 0 && !flattened)
            return;
        base.ResetCombo();
    }

    protected override void LockControls(bool stop = false)
    {
        if (current_life > 0f && !flattened && !stunned)
            return;

        base.LockControls(stop);

        // Flattened: it lies down, drops the stun, clears the combo timers and calls StopCoroutine
        // on "Stunned".
        if (flattened)
        {
            anim.Play("LayDown", -1, 0f);
            stunned = false;
            combo = punch = 0;
            combo_cooldown = punch_lock_cooldown = 0f;
            StopCoroutine("Stunned");
        }
    }

    public override int Damage(float damage)
    {
        int d = base.Damage(damage);

        // On death the stun time clears; a flattened boss clears special, otherwise Dead plays.
        if (current_life <= 0)
        {
            stunned_time = 0f;
            if (flattened)
                special = 0;
            else
                anim.Play("Dead", -1, 0f);
        }

        return d;
    }

    public void HurtAirFallFlash()
    {
        StartCoroutine(Stunned());
        // Stunned never yields, so StartCoroutine runs it to the end first and adds
        // light_stun_duration. This line tops the total up to stun_duration: with 5 and 2 that is
        // +2 then +3. When flattened, only this line adds time.
        stunned_time += stun_duration - light_stun_duration;
    }

    public override IEnumerator Stunned(float delay = 0f)
    {
        if (flattened)
            yield break;

        EndDash();
        combo = punch = 0;
        combo_cooldown = punch_lock_cooldown = 0f;

        // stunned is set before LockControls so the lock takes effect on a live boss. Stun time
        // adds up across repeated stuns.
        stunned = true;
        emit_blood = true;
        LockControls();
        anim.Play("Stunned", -1, 0f);
        stunned_time += light_stun_duration;
    }

    private IEnumerator LaunchCinematic()
    {
        PlaySound(Soundbank.focus_sound);

        if (GameManager.survival)
            yield break;
        Toolbox.CheckEndLevelAchievements(4);
        LockControls();

        float slow_motion = Global.boss_slow_motion_time;
        initial_gravity = 10f;
        // Gravity is set to 10 for the fall, then time is held at the slow-motion value until the
        // countdown ends.
        body_rigidbody2D.gravityScale = 10f;

        GameManager.ActiveBossDeath(this);

        while (slow_motion > 0f)
        {
            slow_motion -= GameManager.delta / Time.timeScale;
            Time.timeScale = Global.boss_slow_motion_value;
            yield return new WaitForEndOfFrame();
        }
        GameManager.EndBossDeath();
        Time.timeScale = 1f;

        if (end_cinematic != null)
        {
            end_cinematic.SetActive(true);
            // Launched from wherever the cinematic already stands; the level end uses mid_pos and
            // y -2.
            end_cinematic.SendMessage("Launch", end_cinematic.transform.position);
        }

        GameManager.EndBossLevel(new Vector2(mid_pos, -2f));
    }
}
