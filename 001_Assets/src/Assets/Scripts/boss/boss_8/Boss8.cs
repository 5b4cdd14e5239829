/*
 * Drives a boss that sits at a table and is beaten by reaching him on an escape ladder. After
 * Activate, Update steps through timers and the moving and special fields in priority order. The
 * boss waits at the table and opens the dialog matching the hits taken so far, then drops a ladder
 * to one side. He climbs down to table_front_position and moves to the ladder. StartMove,
 * HoldLadder and StartCrawl advance states that Update only waits on. An airborne fighter hitting
 * him at the ladder costs one life and makes him crawl back. If he holds the ladder too long, a
 * helicopter arrives and shoots every living player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Boss8 : Enemy
{
    // Gameplay

    private float call_timer;

    /// <summary>
    /// 1 climbing down from the table, 2 walking to the ladder, 3 crawling back, 4 climbing up to
    /// the table, 0 none.
    /// </summary>
    private int moving;
    public Vector2 table_position = Vector2.zero;
    public Vector2 table_front_position = Vector2.zero;

    public Vector2 wait_before_call = Vector2.zero;

    public float time_before_escape;

    private float move_timer;

    public Vector2 wait_before_move = Vector2.zero;
    private Vector2 move_to_position = Vector2.zero;

    private float escape_timer;
    private float helicopter_timer;

    public Vector2 wait_before_ladder = Vector2.zero;
    public AnimatedSprite ladder_sprite;
    public float ladder_height;
    public float ladder_min_x;
    public float ladder_max_x;
    private Vector2 ladder_position = Vector2.zero;
    /// <summary>
    /// Foot of the ladder at its starting spot; each drop is offset sideways from this x.
    /// </summary>
    private Vector2 start_ladder_position = Vector2.zero;

    /// <summary>
    /// Horizontal world x where the level ends once the boss is beaten.
    /// </summary>
    public float mid_pos = 10.0f;
    private float ladder_timer;
    public float ladder_down_speed;
    private bool ladder_ready;
    public float ladder_up_speed;
    private bool move_ladder;

    public AnimatedSprite helicopter;
    public AnimatedSprite helicopter_fx_left;
    public AnimatedSprite helicopter_fx_right;
    public GameObject shot_fx;
    /// <summary>
    /// Set when the helicopter has been called. The inactive branch of Update then brings it down.
    /// </summary>
    private bool helicopter_mode;

    public GameObject window_to_destroy;
    public GameObject rain_to_destroy;

    private AudioManager helicopter_audio_manager;

    public CinematicDialog[] dialogs;

    public GameObject end_cinematic;

    // Script

    private bool activated;

    private BoxCollider2D ground_collider;

    protected override void Awake ()
    {
        base.Awake();
        ground_collider = ground_box.GetComponent<BoxCollider2D>();
        ground_collider.enabled = false;
        controls_activated = false;
        // The ladder's foot lies ladder_height below its sprite position, matching how
        // ladder_position is used.
        start_ladder_position = new Vector2(ladder_sprite.transform.position.x, ladder_sprite.transform.position.y - ladder_height);

        helicopter_audio_manager = helicopter.GetComponent<AudioManager>();
    }

    protected override void Start ()
    {
        // Each dialog costs one hit, plus one more life. With 3 dialogs, life is 4: dialogs 0, 1
        // and 2 play at lives 4, 3 and 2, and reaching life 1 triggers the ending instead of a
        // call.
        life = dialogs.Length + 1;

        flip_start = true;

        base.Start();

        can_fall = true;
    }

    protected override void Update ()
    {
        // While caught or ejected, the base enemy logic runs alone and this state machine pauses.
        if (catched || ejected)
        {
            base.Update();
            return;
        }

        float delta = GameManager.delta;

        if (!activated)
        {
            // Before activation, and after the helicopter is called, only the helicopter's descent
            // runs. It moves down 5 units per second to local height 6, then starts firing.
            if (helicopter_mode)
            {
                if (helicopter.transform.localPosition.y > 6.0f)
                {
                    helicopter.transform.Translate(new Vector3(0.0f, -5.0f * delta, 0.0f));
                    if (helicopter.transform.localPosition.y <= 6.0f)
                    {
                        helicopter.transform.localPosition = new Vector2(helicopter.transform.localPosition.x, 6.0f);
                        DoHelicopterShoot();
                    }
                }
            }
            return;
        }

        if (call_timer > 0.0f)
        {
            // The boss is held at the table while the call countdown runs.
            transform.position = table_position;

            call_timer -= delta;
            if (call_timer <= 0.0f)
            {
                CinematicDialog dialog = null;
                // life - current_life counts the hits taken so far, so each hit advances to the
                // next dialog.
                dialog = dialogs[(int)(life - current_life)];
                dialog.gameObject.SetActive(true);
                dialog.world_position = action_point.transform.position;
                dialog.use_world_position = true;
                dialog.DoLaunch(transform.position);

                ladder_timer = Random.Range(wait_before_ladder.x, wait_before_ladder.y);
            }
        }
        else if (ladder_timer > 0.0f)
        {
            ladder_timer -= delta;
            if (ladder_timer <= 0.0f)
            {
                // The ladder side is picked with even odds. With a start x of 0, min 2 and max 5,
                // the foot lands somewhere in [-5, -2] or [2, 5].
                if (Random.Range(0.0f, 1.0f) < 0.5f)
                {
                    ladder_position = new Vector2(start_ladder_position.x + Random.Range(-ladder_max_x, -ladder_min_x), start_ladder_position.y);
                }
                else
                {
                    ladder_position = new Vector2(start_ladder_position.x + Random.Range(ladder_min_x, ladder_max_x), start_ladder_position.y);
                }
                ladder_sprite.gameObject.SetActive(true);
                // The ladder appears one ladder_height above its resting spot and slides down in
                // the move_timer branch.
                ladder_sprite.transform.position = new Vector2(ladder_position.x, ladder_position.y + ladder_height * 2.0f);
                ladder_sprite.Reset();

                // The ladder is drawn one step behind anything standing at its foot depth.
                ladder_sprite.sprite_renderer.sortingOrder = (int)(-ladder_position.y * 100.0f) - 1;
                ladder_ready = false;

                move_timer = Random.Range(wait_before_move.x, wait_before_move.y);
            }
        }
        else if (move_timer > 0.0f)
        {
            // The move countdown only starts once the ladder has come to rest.
            if (!ladder_ready)
            {
                ladder_sprite.transform.Translate(new Vector3(0.0f, -ladder_down_speed * delta, 0.0f));
                if (ladder_sprite.transform.position.y < ladder_position.y + ladder_height)
                {
                    ladder_sprite.transform.position = new Vector2(ladder_position.x, ladder_position.y + ladder_height);
                    ladder_ready = true;
                }
            }
            else
            {
                move_timer -= delta;
                if (move_timer <= 0.0f)
                {
                    // Turns the boss to face the ladder before he climbs down.
                    if (ladder_position.x < transform.position.x && dir_x == 1 || ladder_position.x > transform.position.x && dir_x == -1)
                    {
                        DoFlip();
                    }
                    ground_collider.enabled = false;
                    moving = 1;
                    move_to_position = table_front_position;
                    // The boss can be damaged from here until Damage sets invincible again.
                    invincible = false;
                }
            }
        }
        else if (moving == 1)
        {
            transform.Translate(new Vector3(0.0f, -speed.y * delta, 0.0f));
            ground_box.transform.Translate(new Vector3(0.0f, -speed.y * delta, 0.0f));
            if (transform.position.y <= move_to_position.y)
            {
                transform.position = move_to_position;
                moving = 0;
                // special 2 marks him crouched in front of the table. StartMove later turns this
                // into the walk.
                special = 2;
                shadow_maker.Activate();
            }
        }
        else if (moving == 2)
        {
            transform.Translate(new Vector3(speed.x * dir_x * delta, 0.0f, 0.0f));
            ground_box.transform.Translate(new Vector3(speed.x * dir_x * delta, 0.0f, 0.0f));
            // The walk stops within 2 units of the ladder, then he is placed one unit short on his
            // approach side. Facing right toward x 5, he stops at x 3 or beyond and is put at 4.
            if ((dir_x == -1 && transform.position.x <= move_to_position.x + 2.0f) || (dir_x == 1 && transform.position.x >= move_to_position.x - 2.0f))
            {
                transform.position = new Vector2(move_to_position.x - dir_x, move_to_position.y);
                moving = 0;
                ground_collider.enabled = true;
                grounded = false;
                // With the joint off and gravity at zero, the body hangs where it is placed, and
                // special 4 waits for HoldLadder.
                joint.enabled = false;
                body_rigidbody2D.gravityScale = 0.0f;
                special = 4;
            }
        }
        else if (special == 4)
        {
        }
        else if (special == 5)
        {
            // While he holds the ladder, the boss and his ground box are pinned to it each frame,
            // even as the retracting ladder moves ladder_position.
            ground_box.transform.position = ladder_position;
            transform.position = new Vector2(ladder_position.x, ladder_position.y + 1.0f);

            escape_timer -= delta;
            // The check on helicopter_timer makes the escape fire once. The ladder then retracts
            // with the boss on it, and he cannot be hurt.
            if (escape_timer <= 0.0f && helicopter_timer == 0.0f)
            {
                ground_box.GetComponent<BoxCollider2D>().enabled = false;
                invincible = invulnerability = true;
                move_ladder = true;
                helicopter_timer = 3.0f;
            }
        }
        else if (helicopter_timer > 0.0f)
        {
            // This countdown only runs after the ladder leaves the screen and special returns to
            // 0. While special is 5, the branch above takes priority.
            helicopter_timer -= delta;
            if (helicopter_timer <= 0.0f)
            {
                activated = false;
                helicopter_mode = true;
                helicopter.gameObject.SetActive(true);
            }
        }
        else if (moving == 3)
        {
            Vector2 new_direction = new Vector2(table_front_position.x - transform.position.x, table_front_position.y - transform.position.y).normalized;
            // He flips only when the horizontal direction changes sign. A purely vertical path
            // keeps his facing.
            if (new_direction.x != 0.0f && Mathf.Sign(new_direction.x) != dir_x)
            {
                DoFlip();
            }
            transform.Translate(new Vector3(new_direction.x * speed.x * delta, new_direction.y * speed.y * delta, 0.0f));
            ground_box.transform.Translate(new Vector3(new_direction.x * speed.x * delta, new_direction.y * speed.y * delta, 0.0f));

            // Within 0.1 units of the front of the table, he switches to climbing straight up.
            if (Vector2.Distance(transform.position, table_front_position) < 0.1f)
            {
                move_to_position = table_position;
                moving = 4;
            }
        }
        else if (moving == 4)
        {
            transform.Translate(new Vector3(0.0f, speed.y * delta, 0.0f));
            ground_box.transform.Translate(new Vector3(0.0f, speed.y * delta, 0.0f));

            if (transform.position.y >= move_to_position.y)
            {
                transform.position = move_to_position;
                moving = 0;
                special = 1;

                StartCoroutine(WaitAndFlip());
                shadow_maker.Deactivate();

                joint.enabled = false;
                body_rigidbody2D.gravityScale = 0.0f;

                // Above the last life he starts another call. At the last life he is moved to the
                // Corpse layer and the end cinematic is launched.
                if (current_life > 1.0f)
                {
                    call_timer = Random.Range(wait_before_call.x, wait_before_call.y);
                }
                else
                {
                    sprite_renderer.sortingLayerName = "Corpse";
                    end_cinematic.SetActive(true);
                    end_cinematic.SendMessage("Launch", end_cinematic.transform.position, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // This runs outside the state chain. It pulls the ladder up and keeps ladder_position on
        // its foot, then clears special once the ladder passes height 30.
        if (move_ladder)
        {
            ladder_sprite.transform.Translate(new Vector3(0.0f, ladder_up_speed * delta, 0.0f));
            ladder_position = new Vector2(ladder_sprite.transform.position.x, ladder_sprite.transform.position.y - ladder_height);
            if (ladder_sprite.transform.position.y > 30.0f)
            {
                move_ladder = false;
                special = 0;
            }
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // On the Corpse layer the order is fixed. Near the ladder (special 4 or above), he is
        // drawn one step in front of it.
        if (sprite_renderer.sortingLayerName == "Corpse")
        {
            sprite_renderer.sortingOrder = 10;
        }
        else if (special >= 4)
        {
            sprite_renderer.sortingOrder = ladder_sprite.sprite_renderer.sortingOrder + 1;
        }
     }

    public override void Talk (Vector2 talk_position, int talk_dir = 1, Character.Humor humor = Character.Humor.NORMAL)
    {
        // A non-zero position defers the animation to the end of the frame through TalkAtPosition.
        // Both paths pick the clip the same way.
        if (talk_position != Vector2.zero)
        {
            StartCoroutine(TalkAtPosition(talk_position, talk_dir, humor));
        }
        else
        {
            switch (humor)
            {
                case Humor.HAPPY:
                    anim.Play("TalkHappy", -1, 0.0f);
                    break;
                case Humor.NERVOUS:
                    // At the last life the nervous talk uses its looping clip.
                    if (current_life == 1.0f)
                    {
                        anim.Play("TalkNervousLoop", -1, 0.0f);
                    }
                    else
                    {
                        anim.Play("TalkNervous", -1, 0.0f);
                    }
                    break;
                case Humor.EXCITED:
                    // An excited talk already playing is not restarted.
                    if (!anim_info.IsName("TalkExcited") && !anim_info.IsName("TalkExcitedLoop"))
                    {
                        anim.Play("TalkExcited", -1, 0.0f);
                    }
                    break;
                default:
                    anim.Play("Talk", -1, 0.0f);
                    break;
            }
        }
    }

    protected override IEnumerator TalkAtPosition (Vector2 talk_position, int talk_dir, Humor humor)
    {
        yield return new WaitForEndOfFrame();

        switch (humor)
        {
            case Humor.HAPPY:
                anim.Play("TalkHappy", -1, 0.0f);
                break;
            case Humor.NERVOUS:
                if (current_life == 1.0f)
                {
                    anim.Play("TalkNervousLoop", -1, 0.0f);
                }
                else
                {
                    anim.Play("TalkNervous", -1, 0.0f);
                }
                break;
            case Humor.EXCITED:
                if (!anim_info.IsName("TalkExcited") && !anim_info.IsName("TalkExcitedLoop"))
                {
                    anim.Play("TalkExcited", -1, 0.0f);
                }
                break;
            default:
                anim.Play("Talk", -1, 0.0f);
                break;
        }
    }

    public override void StopTalk ()
    {
        // Idle is used only before the first hit with special still 0. At the last life, the
        // ending clip depends on whether the nervous loop is playing.
        if (special == 0 && current_life == life)
        {
            anim.Play("Idle");
        }
        else
        {
            if (current_life == 1.0f)
            {
                if (anim_info.IsName("TalkNervousLoop"))
                {
                    anim.Play("Waiting");
                }
                else
                {
                    anim.Play("TalkExcitedEnd");
                }
            }
            else
            {
                anim.Play("TalkNervousEnd");
            }
        }
    }

    /// <summary>
    /// Returns to the table state and schedules the next dialog call.
    /// </summary>
    protected void EndCrouch ()
    {
        special = 1;
        shadow_maker.Deactivate();
        call_timer = Random.Range(wait_before_call.x, wait_before_call.y);
    }

    /// <summary>
    /// Starts the walk to the ladder, keeping the current height.
    /// </summary>
    protected void StartMove ()
    {
        special = 3;
        move_to_position = new Vector2(ladder_position.x, transform.position.y);
        moving = 2;
    }

    protected void StartCrawl ()
    {
        // Clears the hit flags so Update's state chain can run again, then crawls back toward the
        // table.
        struck = hited = punched = ejected = false;
        move_to_position = table_position;
        moving = 3;
        sliding = false;
        slide_back = 0.0f;
    }

    protected void DoJump ()
    {
        shadow_maker.Deactivate();
    }

    protected void HoldLadder ()
    {
        // The boss's height is locked to the ladder foot while he holds on; Update keeps him one
        // unit above it.
        locked_y = ladder_position.y;
        special = 5;
        escape_timer = time_before_escape;
        ground_box.transform.position = ladder_position;
        transform.position = new Vector2(ladder_position.x, ladder_position.y + 1.0f);
    }

    private IEnumerator WaitAndFlip ()
    {
        yield return new WaitForEndOfFrame();

        DoFlip();
    }

    public override bool CanTakeDamage(Character fighter, bool light = false, bool ignore_ground = false, Weapon collider = null, bool ground_attack = false)
    {
        // Only an airborne fighter can hurt him, and only while he is at or on the ladder.
        if (special == 4 || special == 5)
        {
            if (fighter != null && !fighter.grounded)
            {
                return true;
            }
        }

        return false;
    }

    public override int Damage (Vector2 damage)
    {
        // Every hit costs exactly one life; the damage vector is ignored and 0 is always returned.
        // Invincibility blocks repeats until he returns to the foot of the table.
        if (invincible)
        {
            return 0;
        }

        // Being hit also pulls the ladder away and clears special.
        move_ladder = true;
        special = 0;
        punched = true;
        current_life--;
        invincible = true;
        ground_collider.enabled = false;

        shadow_maker.Activate();

        // At one life left the boss is beaten, and the slow-motion ending starts.
        if (current_life == 1.0f)
        {
            StartCoroutine(LaunchCinematic());
        }

        return 0;
    }

    protected override void Die ()
    {
        LockControls();
        ground_box_rigidbody2D.isKinematic = true;
        base.Die();
    }

    private IEnumerator LaunchCinematic ()
    {
        PlaySound(Soundbank.focus_sound, Soundbank.Category.CHARACTER);

        // In survival mode only the sound plays; there is no cinematic and the level does not end
        // here.
        if (GameManager.survival)
        {
            yield break;
        }

        Toolbox.CheckEndLevelAchievements(8);

        LockControls();

        float slow_motion = Global.boss_slow_motion_time;

        // A light gravity is set for the boss's body during the slow-motion fall.
        initial_gravity = 0.5f;
        body_rigidbody2D.gravityScale = 0.5f;

        GameManager.ActiveBossDeath(this);

        while (slow_motion > 0.0f)
        {
            // Time scale is forced to the slow-motion value each frame until the countdown ends.
            // It is then restored to 1 before the level ends at (mid_pos, -2).
            slow_motion -= GameManager.delta / Time.timeScale;
            Time.timeScale = Global.boss_slow_motion_value;
            yield return new WaitForEndOfFrame();
        }

        GameManager.EndBossDeath();

        Time.timeScale = 1.0f;

        GameManager.EndBossLevel(new Vector2(mid_pos, -2.0f));
    }

    private void DoHelicopterShoot ()
    {
        StartCoroutine(HelicopterShoot());
    }

    private IEnumerator HelicopterShoot ()
    {
        // One round: a half-second charge, then the window and rain sprites are hidden and the
        // window's sound plays.
        helicopter_audio_manager.PlaySound(Soundbank.charge_sound, Soundbank.Category.CHARACTER);

        yield return new WaitForSeconds(0.5f);

        window_to_destroy.GetComponent<SpriteRenderer>().enabled = false;
        window_to_destroy.GetComponent<AudioSource>().Play();
        rain_to_destroy.GetComponent<SpriteRenderer>().enabled = false;

        List<Player> players = GameManager.GetAlivePlayers();
        foreach (Player p in players)
        {
            // Each living player loses invincibility and gets ten impacts 0.05 s apart, scattered
            // ±1 horizontally and ±0.5 vertically around their ground box.
            if (p == null || p.GetLife() == 0.0f)
            {
                continue;
            }
            p.invincible = false;
            for (int i = 0; i < 10; ++i)
            {
                Vector2 pos = p.ground_box.transform.position;
                GameObject impact = Instantiate(shot_fx, new Vector3(pos.x + Random.Range(-1.0f, 1.0f), pos.y + Random.Range(-0.5f, 0.5f), 0.0f), Quaternion.Euler(Vector3.zero)) as GameObject;
                impact.GetComponent<SpriteRenderer>().sortingOrder = (int)(-impact.transform.position.y * 100.0f);
                helicopter_audio_manager.PlaySound(Soundbank.shot_sound, Soundbank.Category.CHARACTER);
                if (i == 5)
                {
                    // The sixth impact deals the player's full life as damage.
                    p.Damage(p.life);
                }
                yield return new WaitForSeconds(0.05f);
            }
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(1.0f);

        // After a one-second pause the next round starts, with a fresh list of living players.
        DoHelicopterShoot();
    }

    public override void Activate ()
    {
        // Only the first call has an effect; special -1 marks the boss as started.
        if (!activated)
        {
            activated = true;
            joint.enabled = false;
            special = -1;
        }
    }
}
