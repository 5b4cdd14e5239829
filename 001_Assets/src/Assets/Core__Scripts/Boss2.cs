/*
 * Drives a boss built on Enemy. On first enable its life is scaled by the number of available
 * players. Start strips most moves and makes it invulnerable. Activate spawns snipers aimed at the
 * players, and InitBoss hands control to the AI after one second. While alive, ResetCombo and
 * LockControls return early, and UseBullet counts shots down to a special move; on death the
 * snipers are destroyed, time is slowed for a set span, and the end cinematic and level end are
 * triggered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss2 : Enemy
{
    /// <summary>
    /// Shots left before UseBullet refills it from nb_bullets and sets special.
    /// </summary>
    private int nb_bullets_left;

    public int nb_bullets = 3;
    public GameObject bullets_falling_prefab;
    public GameObject sniper_prefab;
    public GameObject end_cinematic;

    /// <summary>
    /// Filled by Activate; LaunchCinematic destroys the objects and clears the list.
    /// </summary>
    private List<GameObject> snipers = new List<GameObject>();

    /// <summary>
    /// Guards the life scaling in OnEnable so that re-enabling the object does not compound it.
    /// </summary>
    private bool life_changed;
    private List<Player> player_list = new List<Player>();

    protected RaycastHit2D[] boss_hits = new RaycastHit2D[Global.nb_raycast];

    public float mid_pos = 10f; // for load top/bot level transition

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
        invulnerability = true;
        StartCoroutine("SpawnWeapon", weapon_object);

        can_dash = can_focus = can_grab = can_jump = can_mock = can_punchground = can_punchground_weapon = can_tackle = can_take_weapon = false;
        can_reverse = can_hit_air = invulnerability = true;
        nb_bullets_left = nb_bullets;
    }

    private void OnEnable()
    {
        if (life_changed)
            return;
        player_list = new List<Player>(GameManager.GetAvailablePlayers());
        // Adds the coefficient's share of life for each player beyond the first, rounded up: with
        // life 100, three players and a coefficient of 0.5, it adds ceil(2*100*0.5)=100, giving
        // 200. A single player adds nothing.
        life += (int)Mathf.Ceil((player_list.Count - 1) * life * Global.boss_life_coeff_per_player);
        current_life = life;
        life_changed = true;
    }

    // Update is called once per frame
    protected override void Update()
    {
        if (current_life <= 0f && body_rigidbody2D.isKinematic)
            return;

        // Fills the list if it was empty at enable time, so Activate has players to assign snipers
        // to.
        if (target_script != null && player_list.Count == 0)
            player_list = new List<Player>(GameManager.GetAvailablePlayers());

        base.Update();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
    }

    private IEnumerator PunchSides()
    {
        // While the boss is alive, LockControls returns early. The boss punches forward, reverses
        // dir_x for one frame to punch the other side, then reverses it back so its facing ends
        // unchanged.
        LockControls();
        PlaySound(Soundbank.wiff_kick_sound);
        combo = nb_combos + 1;
        StartCoroutine("Punch");
        yield return new WaitForEndOfFrame();

        dir_x *= -1;
        punch = 1;
        combo = nb_combos + 1;
        StartCoroutine("Punch");
        yield return new WaitForEndOfFrame();

        dir_x *= -1;
    }

    protected void UseBullet()
    {
        int nb = nb_bullets_left;

        // With nb_bullets 3, the first two calls leave 2 and 1; the third refills to 3, sets
        // special and clears combo and punch. An nb_bullets of 0 or less sends every call down
        // this branch.
        if (--nb <= 0)
        {
            nb_bullets_left = nb_bullets;
            special = 1;
            combo = punch = 0;
        }
        else
            nb_bullets_left = nb;
    }

    protected void EmitBullets()
    {
        GameObject go = Instantiate(bullets_falling_prefab, ground_box.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;

        // Mirrored when facing left, and drawn one sorting step above the boss so it shows in
        // front.
        if (dir_x == -1)
            go.transform.localScale = new Vector3(-1f, 1f, 1f);
        go.GetComponent<SpriteRenderer>().sortingOrder = sprite_renderer.sortingOrder + 1;
    }

    protected void BulletsFall()
    {

    }

    public override void ResetCombo()
    {
        // Only a dead boss clears its combo.
        if (current_life > 0f) return;
        base.ResetCombo();
    }

    protected override void LockControls(bool stop = false)
    {
        if (current_life > 0f)
            return;

        base.LockControls(stop);
    }

    public override void DoFlip()
    {
        if (punch > 0 || special > 0)
            return;

        base.DoFlip();
    }

    protected override void Die()
    {
        LockControls();
        if (weapon != null)
            weapon.ForceDestroy();
        invulnerability = false;
        ground_box_rigidbody2D.isKinematic = true;
        ResetCombo();
        anim.Play("Dead", -1, 0f);

        base.Die();
    }

    private IEnumerator LaunchCinematic()
    {
        PlaySound(Soundbank.focus_sound);

        // In survival mode only the sound plays; the sniper cleanup, slow motion and level end are
        // skipped.
        if (GameManager.survival)
            yield break;
        Toolbox.CheckEndLevelAchievements(2);

        foreach (GameObject go in snipers)
            Destroy(go);
        snipers.Clear();

        float slow_motion = Global.boss_slow_motion_time;

        initial_gravity = 10f;
        body_rigidbody2D.gravityScale *= 10f;

        GameManager.ActiveBossDeath(this);

        while (slow_motion > 0f)
        {
            // Dividing by the time scale scales the step back up: a delta of 0.02 at scale 0.25
            // removes 0.08 from the countdown.
            slow_motion -= GameManager.delta / Time.timeScale;
            Time.timeScale = Global.boss_slow_motion_value;
            yield return new WaitForEndOfFrame();
        }
        GameManager.EndBossDeath();
        Time.timeScale = 1f;

        if (end_cinematic != null)
        {
            end_cinematic.transform.position = new Vector2(base.transform.position.x + dir_x * 1.5f, base.transform.position.y + 4f);
            // Mirrored only when the target is not left of the boss. Launch gets a point 1.5 units
            // toward that same side and 4 units up.
            if (target_script.ground_box.transform.position.x < transform.position.x)
            {
                end_cinematic.SetActive(true);
                end_cinematic.SendMessage("Launch", new Vector3(transform.position.x - 1.5f, transform.position.y + 4f), SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                end_cinematic.transform.localScale = new Vector3(-1f, 1f, 1f);
                end_cinematic.SetActive(true);
                end_cinematic.SendMessage("Launch", new Vector3(transform.position.x + 1.5f, transform.position.y + 4f), SendMessageOptions.DontRequireReceiver);
            }
        }

        GameManager.EndBossLevel(new Vector2(mid_pos, -3f));
    }

    public override void Activate()
    {
        StartCoroutine(InitBoss());

        // Spawns only if no snipers exist yet: one per non-null player, 2 units above the ground
        // box, with even indices on one side and odd indices on the other.
        if (snipers.Count == 0)
        {
            for (int a = 0; a < player_list.Count; ++a)
            {
                if (player_list[a] == null)
                    continue;
                GameObject go = Instantiate(sniper_prefab, ground_box.transform.position + Vector3.up * 2f, Quaternion.Euler(Vector3.zero)) as GameObject;
                go.GetComponent<Sniper>().SetTarget(player_list[a]);
                go.GetComponent<Sniper>().SetSide((a % 2) == 0);
                snipers.Add(go);
            }
        }
    }

    private IEnumerator InitBoss()
    {
        // ResetCombo does nothing here while the boss is alive.
        yield return new WaitForSeconds(1f);
        ResetCombo();
        ReleaseControls();
        ai.SetState(AI.BehaviorState.DEFENSIVE);
    }
}
