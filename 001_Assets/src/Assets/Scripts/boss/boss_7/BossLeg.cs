/*
 * Runs one falling boss leg through a fixed cycle. LaunchSmashDown places the leg at height 8
 * above a landing point and shows a target marker; after a delay, Update drops it. On landing,
 * SmashDown stuns, pins or breaks whatever is in two areas around the leg. The leg then stays down
 * for stay_time, hurting the pinned player every half second, and MoveUp raises it back to height
 * 8. The fields move_dir, timer and player_target select Update's branch. Hits while it is down
 * make it shake or, once life runs out, break it so it rises slowly and calls LaunchDestroy at the
 * top.
 */
using UnityEngine;
using System.Collections;

public class BossLeg : Destructible
{
    [HideInInspector]
    public bool grounded;

    /// <summary>
    /// Seconds left on the ground; while positive (and not falling), Update runs the grounded
    /// branch instead of the rising one.
    /// </summary>
    private float timer;

    public Vector2 smash_collider = Vector2.zero;
    public Vector2 smash_stun_collider = Vector2.zero;
    public float fall_speed;
    public float smash_damage;
    public float smash_stun_duration;
    public float wait_before_smash_time;

    private Vector2 fall_position = Vector2.zero;

    /// <summary>
    /// -1 while falling, 1 while rising, 0 while waiting above or sitting on the ground.
    /// </summary>
    private int move_dir = 0;

    public float stay_time;

    public float stay_damage_per_half_second;
    /// <summary>
    /// Countdown to the next half-second damage tick on the pinned player.
    /// </summary>
    private float damage_timer;

    /// <summary>
    /// At most one player is pinned at a time; it is released by MoveUp or at the start of the
    /// rising branch.
    /// </summary>
    private Player player_target;
    public float up_speed;

    private BoxCollider2D coll;
    private Animator anim;
    private ParticleSystem death_particle_system;

    public AnimatedSprite target_animation;

    protected override void Awake ()
    {
        base.Awake();
        coll = GetComponent<BoxCollider2D>();
        anim = GetComponent<Animator>();
        death_particle_system = GetComponentInChildren<ParticleSystem>();
    }

    protected override void Start ()
    {
        base.Start();
        current_life = life;
        // The landing marker stays hidden until LaunchSmashDown shows it.
        target_animation.sprite_renderer.enabled = false;

        detected_by_enemies = true;
    }

    protected override void Update ()
    {
        // Debug shortcut: F9 deals 100 damage to the leg.
        if (Toolbox.debug && Input.GetKeyDown(KeyCode.F9))
        {
            TakeDamage(100.0f);
        }

        // During a scene transition the leg freezes, and none of its timers advance.
        if (GameManager.scene_transition)
        {
            return;
        }

        // Falling is checked first, so neither the grounded nor the rising branch runs until the
        // leg has landed.
        if (move_dir == -1)
        {
            transform.Translate(new Vector3(0.0f, move_dir * fall_speed * GameManager.delta, 0.0f));
            target_animation.transform.localPosition = Vector3.zero;
            target_animation.transform.position = fall_position;
            // The fall can overshoot in one frame, so the leg is clamped to the landing point
            // before the smash is resolved.
            if (transform.position.y <= fall_position.y)
            {
                transform.position = fall_position;
                target_animation.transform.localPosition = Vector3.zero;
                target_animation.transform.position = fall_position;
                coll.enabled = true;
                SmashDown();
            }
        }
        else if (timer > 0.0f)
        {
            // The pinned player is held each frame. Damage comes every half second after the
            // initial smash_damage: with stay_time 2, about four ticks of
            // stay_damage_per_half_second.
            if (player_target != null)
            {
                player_target.PutOnGround(this);
                damage_timer -= GameManager.delta;
                if (damage_timer <= 0.0f)
                {
                    // Adding 0.5 instead of resetting keeps the overshoot, so -0.02 becomes 0.48
                    // and the ticks don't drift.
                    damage_timer += 0.5f;
                    player_target.Damage(stay_damage_per_half_second);
                }
            }
            timer -= GameManager.delta;
            if (timer <= 0.0f)
            {
                MoveUp(false);
            }
            else if (shake > 0.0f)
            {
                // A hit with life left sets shake. The leg jitters horizontally by up to
                // shake_decal around the landing point until shake runs out, then returns to the
                // exact point. Further hits are ignored meanwhile.
                shake -= GameManager.delta;

                Vector2 decal = fall_position;
                if (shake > 0.0f)
                {
                    decal.x += Random.Range(-shake_decal, shake_decal);
                }
                else
                {
                    shake = 0.0f;
                }
                transform.position = decal;
            }
        }
        else if (move_dir == 1)
        {
            if (player_target != null)
            {
                player_target.BossLegRelease();
            }
            player_target = null;

            // Rising reuses fall_speed, at a quarter of it once life is gone: a fall_speed of 20
            // gives 5 units per second for a broken leg.
            transform.Translate(new Vector3(0.0f, move_dir * fall_speed * GameManager.delta * (current_life > 0.0f ? 1.0f : 0.25f), 0.0f));
            // Height 8 matches the spawn height in LaunchSmashDown, so a broken leg is only
            // destroyed once it is back off the top.
            if (transform.position.y > 8.0f)
            {
                move_dir = 0;

                if (current_life <= 0.0f)
                {
                    LaunchDestroy();
                }
            }
        }
    }

    /// <summary>
    /// Coroutine: it must be run with StartCoroutine for the wait and the fall to happen. Sorting
    /// follows depth, so a landing y of -3 gives order 300, with the marker at 299, drawn just
    /// behind the leg.
    /// </summary>
    public IEnumerator LaunchSmashDown (Vector2 position)
    {
        transform.position = new Vector2(position.x, 8.0f);
        sprite_renderer.sortingOrder = (int)(-position.y * 100.0f);
        fall_position = position;

        target_animation.transform.position = position;
        target_animation.Reset();
        target_animation.sprite_renderer.enabled = true;
        target_animation.sprite_renderer.sortingOrder = sprite_renderer.sortingOrder - 1;

        PlaySound(Soundbank.charge_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);

        yield return new WaitForSeconds(wait_before_smash_time);

        // After the delay, control passes to Update's falling branch.
        move_dir = -1;

        anim.SetTrigger("Fall");

        PlaySound(Soundbank.fall_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
    }

    /// <summary>
    /// Resolves a landing in two passes. A wider stun area is checked first, then the smash area,
    /// where the first eligible player is pinned and damaged.
    /// </summary>
    protected void SmashDown ()
    {
        grounded = true;
        move_dir = 0;
        timer = stay_time;

        GameManager.camera_shake.Shake(CameraShake.ShakeType.BOSS_LEG_SMASH);

        // The layer mask is the OR of three layer bits, so one query finds ground hitboxes,
        // collectibles and leeches.
        Collider2D[] hits = Physics2D.OverlapAreaAll(new Vector2(transform.position.x - smash_stun_collider.x * 0.5f, transform.position.y - smash_stun_collider.y * 0.5f),
                                                     new Vector2(transform.position.x + smash_stun_collider.x * 0.5f, transform.position.y + smash_stun_collider.y * 0.5f),
                                                     1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Collectible") | 1 << LayerMask.NameToLayer("Leech"));
        foreach (Collider2D touch in hits)
        {
            // Players are found through the collider's parent. Only living, grounded, non-dashing
            // players are affected, so jumping or dashing avoids the smash.
            Player f = touch.transform.parent != null ? touch.transform.parent.GetComponentInChildren<Player>() : null;
            Leech l = touch.GetComponent<Leech>();
            if (f != null && f.GetLife() > 0.0f && f.grounded && !f.IsDashing())
            {
                f.DoStunned(smash_stun_duration);
            }
            else if (l != null)
            {
                l.Kill();
            }
        }

        hits = Physics2D.OverlapAreaAll(new Vector2(transform.position.x - smash_collider.x * 0.5f, transform.position.y - smash_collider.y * 0.5f),
                                        new Vector2(transform.position.x + smash_collider.x * 0.5f, transform.position.y + smash_collider.y * 0.5f),
                                        1 << LayerMask.NameToLayer("GroundHitbox") | 1 << LayerMask.NameToLayer("Collectible") | 1 << LayerMask.NameToLayer("Leech"));
        foreach (Collider2D touch in hits)
        {
            Player f = touch.transform.parent != null ? touch.transform.parent.GetComponentInChildren<Player>() : null;
            Weapon w = touch.transform.parent != null ? touch.transform.parent.GetComponentInChildren<Weapon>() : null;
            Leech l = touch.GetComponent<Leech>();
            if (f != null && f.GetLife() > 0.0f && f.grounded && !f.IsDashing())
            {
                // Only one player can be pinned. Any other eligible player in the smash area is
                // stunned instead.
                if (player_target == null)
                {
                    f.PutOnGround(this);
                    f.ClearLeechList();
                    f.Damage(smash_damage);
                    player_target = f;
                    damage_timer = 0.5f;
                    PlaySound(Soundbank.punch_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
                }
                else
                {
                    f.DoStunned(smash_stun_duration);
                }
            }
            else if (w != null && w != this && w.GetLife() > 0.0f && w.type != Weapon.Type.EXPLOSIVE)
            {
                w.TakeFullDamage();
            }
            else if (l != null)
            {
                l.Kill();
            }
        }
    }

    public void MoveUp (bool hurt)
    {
        grounded = false;
        target_animation.sprite_renderer.enabled = false;
        shake = 0.0f;
        // Snapping back to the landing point cancels any shake offset before the leg starts
        // rising.
        transform.position = fall_position;
        if (player_target != null)
        {
            player_target.BossLegRelease();
        }
        player_target = null;
        timer = 0.0f;
        move_dir = 1;
        // The collider stays off while the leg is in the air. SmashDown's fall branch turns it
        // back on at landing.
        coll.enabled = false;

        ClearLeechList();
    }

    /// <summary>
    /// Hits are ignored while the leg is shaking, which gives a cooldown of shake_time between
    /// hits. DoDamage skips this check.
    /// </summary>
    public override void TakeDamage(float damage, bool with_weapon = false, bool by_ejection = false)
    {
        if (shake > 0.0f)
        {
            return;
        }
        DoDamage(damage);
    }

    /// <summary>
    /// Subtracts damage from current_life. At or below zero it plays the break effects and sends
    /// the leg up; otherwise it starts the shake.
    /// </summary>
    public void DoDamage (float damage)
    {
        current_life -= damage;

        if (current_life <= 0.0f)
        {
            death_particle_system.Play();
            PlaySound(Soundbank.break_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
            MoveUp(true);
        }
        else
        {
            shake = shake_time;
            PlaySound(Soundbank.hit_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
        }
    }

    protected void LaunchDestroy ()
    {
        // Notifies this object and its parents through DestroyLeg, with no error if none handles
        // it. Destroy(this) removes only this component, so the GameObject remains with its sprite
        // hidden.
        SendMessageUpwards("DestroyLeg", SendMessageOptions.DontRequireReceiver);
        sprite_renderer.enabled = false;
        Destroy(this);
    }
}
