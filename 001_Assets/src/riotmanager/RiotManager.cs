/*
 * Runs a scripted riot sequence in stages, each advanced by one call to Activate: a two-row wall
 * of enemies pushed along by forced camera scrolling, a stop in which smoke turns the scene gray,
 * an ally charge, the smoke fading out, and a last forced scroll that opens the army checkpoints.
 * Update reads the stage flags each frame to refill the wall, throw weapons, spawn allies and fade
 * the smoke background. The front and back rows are parallel lists, so slot e of each row, and of
 * its saved holding positions, belong to the same lane. The static gray_material and ally_fly are
 * set here for other code to read, and are cleared on Awake, Start and quit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static AI;

public class RiotManager : MonoBehaviour
{
    public float crs_wall_speed;
    public float crs_min_x;
    public int crs_to_kill;
    /// <summary>
    /// Chance in 0..1 that a timed weapon comes from an enemy in the back row rather than from
    /// off-screen; 0.5 gives an even split.
    /// </summary>
    public float crs_random_throw = 0.5f;
    /// <summary>
    /// Thresholds tested from x down to z against one random roll to pick grenade, tear gas,
    /// flashbang or molotov.
    /// </summary>
    public Vector3 weapon_probabilities = new Vector3(0.75f, 0.25f, 0.1f);

    public float second_forced_scrolling_speed;
    public float second_forced_scrolling_max_x;

    public float weapon_throw_delay;
    public GameObject ally_prefab;
    public Material[] ally_materials;

    public GameObject crs_prefab;
    public GameObject molotov_prefab;
    public GameObject flashbang_prefab;
    public GameObject teargas_prefab;
    public GameObject grenade_prefab;

    public GameObject smoke_prefab;
    public float weapon_throw_security;
    public GameObject smoke_effect;
    public SpriteRenderer smoke_background;
    public Material gray_character_material;
    /// <summary>
    /// Shared gray material while the smoke is up, null otherwise.
    /// </summary>
    public static Material gray_material;
    public Material default_mat;

    public GameObject first_column_start;
    public GameObject second_column_start;

    public static bool ally_fly = false;

    /// <summary>
    /// Screen-relative x of each row, measured from the camera when the wall is activated.
    /// </summary>
    private float first_column_x;
    private float second_column_x;

    public CameraFollowing camera_following;
    public GameObject camera_checkpoint_end_crs_wall;
    public GameObject camera_checkpoint_end_crs_charge;
    public Transform leader_mid;

    private List<Enemy> first_column = new List<Enemy>();
    private List<Vector2> first_column_pos = new List<Vector2>();
    private List<Enemy> second_column = new List<Enemy>();
    private List<Vector2> second_column_pos = new List<Vector2>();

    private List<Enemy> allies = new List<Enemy>();

    private int crs_killed;

    private float weapon_throw_timer;

    private bool smoke_active;
    private bool activated;
    private bool crs_mode;
    private bool stop_mode;
    private bool charge_mode;
    private bool leader_mode;
    private bool shoot_mode;
    private bool music_checked;

    public GameObject[] army_checkpoints;
    public Light default_light;
    public Light background_light;

    void Awake()
    {
        gray_material = null;
    }

    void Start()
    {
        weapon_throw_timer = weapon_throw_delay;
        ally_fly = false;

        // Resuming from a checkpoint marks the wall, stop and charge stages as done, so the
        // Activate call below goes straight to the shoot stage and starts clearing the smoke.
        if (GameManager.current_checkpoint > 0)
        {
            activated = true;
            crs_mode = stop_mode = charge_mode = true;
            leader_mid.position = new Vector2(camera_checkpoint_end_crs_charge.transform.position.x + 3f, camera_checkpoint_end_crs_charge.transform.position.y);
            Activate();
        }
    }

    void Update()
    {
        if (!activated)
        {
            return;
        }

        // Runs once, on the first frame with scene time above zero, and only restarts the game
        // manager after a checkpoint resume.
        if(GameManager.scene_time > 0f && !music_checked)
        {
            music_checked = true;
            if(GameManager.current_checkpoint > 0)
            {
                GameManager.current_game_manager.Activate();
            }
        }

        if (crs_mode && !stop_mode)
        {
            Vector3 camera_pos = camera_following.transform.position;
            // The wall only acts while the camera is more than 8 units past crs_min_x; nearer than
            // that, only the end test below runs.
            if (camera_pos.x > crs_min_x + 8f)
            {
                for (int e = 0; e < first_column.Count; e++)
                {
                    Enemy enemy = first_column[e];

                    // A dead front-row enemy is replaced by the back-row enemy of the same lane,
                    // which rushes forward at double speed, and a new enemy spawns just off the
                    // right edge (viewport x 1.2) at the lane's screen height to refill the back
                    // row.
                    if (enemy == null || enemy.GetLife() == 0f)
                    {
                        Enemy new_enemy = second_column[e];
                        if (new_enemy != null && new_enemy.GetLife() > 0f)
                        {

                            new_enemy.SetHoldingPosition(first_column_pos[e]);
                            new_enemy.SetHoldingSpeed(crs_wall_speed * 2f);

                            first_column[e] = new_enemy;

                            Vector2 new_enemy_pos = second_column_pos[e];
                            GameObject new_crs_object = Instantiate(crs_prefab, Camera.main.ViewportToWorldPoint(new Vector2(1.2f, (Camera.main.WorldToViewportPoint(new_enemy_pos)).y)), Quaternion.Euler(Vector3.zero)) as GameObject;

                            Enemy new_enemy2 = new_crs_object.GetComponentInChildren<Enemy>();
                            new_enemy2.SetHoldingPosition(new_enemy_pos);
                            new_enemy2.SetHoldingSpeed(crs_wall_speed * 2f);
                            second_column[e] = new_enemy2;
                        }
                        crs_killed++;
                    }
                    else if (enemy.ground_box.transform.position.x <= Camera.main.transform.position.x + first_column_x)
                    {
                        enemy.SetHoldingSpeed(crs_wall_speed);
                    }
                }

                // Back-row slots are refilled even when the front row is intact; each refill
                // counts toward crs_to_kill.
                for (int e = 0; e < second_column.Count; e++)
                {
                    Enemy enemy = second_column[e];

                    if (enemy == null || enemy.GetLife() == 0f)
                    {
                        Vector2 enemy_pos = second_column_pos[e];
                        GameObject new_crs_object = Instantiate(crs_prefab, Camera.main.ViewportToWorldPoint(new Vector2(1.2f, (Camera.main.WorldToViewportPoint(enemy_pos)).y)), Quaternion.Euler(Vector3.zero)) as GameObject;

                        Enemy new_enemy = new_crs_object.GetComponentInChildren<Enemy>();
                        new_enemy.SetHoldingPosition(enemy_pos);
                        new_enemy.SetHoldingSpeed(crs_wall_speed * 2f);
                        second_column[e] = new_enemy;
                        crs_killed++;
                    }
                    else if (enemy.ground_box.transform.position.x > Camera.main.transform.position.x + second_column_x + 0.2f)
                    {
                        enemy.SetHoldingSpeed(crs_wall_speed * 2f);
                    }
                    else if (enemy.ground_box.transform.position.x <= Camera.main.transform.position.x + second_column_x)
                    {
                        enemy.SetHoldingSpeed(crs_wall_speed);
                    }
                }

                weapon_throw_timer -= GameManager.delta;
                if (weapon_throw_timer <= 0f)
                {
                    // The next throw comes after the base delay plus up to one extra random
                    // second.
                    weapon_throw_timer += weapon_throw_delay + Random.Range(0f, 1f);
                    float random = Random.Range(0f, 1f);
                    GameObject weapon_object = null;

                    // With the default thresholds (0.75, 0.25, 0.1) a roll of 0.8 gives a grenade,
                    // 0.5 tear gas, 0.2 a flashbang and 0.05 a molotov. Grenade and tear gas also
                    // need the camera 1.5 security distances past crs_min_x; if it is not, the
                    // roll falls through to the later tests.
                    if (random > weapon_probabilities.x && camera_following.transform.position.x > crs_min_x + weapon_throw_security * 1.5f)
                    {
                        weapon_object = grenade_prefab;
                    }
                    else if (random > weapon_probabilities.y && camera_following.transform.position.x > crs_min_x + weapon_throw_security * 1.5f)
                    {
                        weapon_object = teargas_prefab;
                    }
                    else if (random > weapon_probabilities.z)
                    {
                        weapon_object = flashbang_prefab;
                    }
                    else if (camera_following.transform.position.x > crs_min_x + weapon_throw_security)
                    {
                        weapon_object = molotov_prefab;
                    }

                    // Looks for an idle back-row enemy, at most 10 random picks; one that is dead,
                    // punching, in a special, throwing or armed is skipped. If all picks fail,
                    // nothing is thrown this cycle.
                    if (Random.Range(0f, 1f) > 1f - crs_random_throw)
                    {
                        Enemy enemy = null;
                        for (int i = 0; i < 10; i++)
                        {
                            enemy = second_column[Random.Range(0, second_column.Count)];
                            if (enemy == null || enemy.GetLife() == 0f || enemy.punch > 0 || enemy.special > 0 || enemy.throwing != 0 || enemy.weapon != null)
                            {
                                continue;
                            }
                            enemy.next_weapon_object = weapon_object;
                            enemy.DoSpecial();
                            break;
                        }
                    }
                    else
                    {
                        // Otherwise the weapon appears 12 units right of the camera, 2.72 to 5.12
                        // units below its centre, and is launched left and upward with the back
                        // row's first enemy as its launcher.
                        Vector2 throw_pos = new Vector2(Camera.main.transform.position.x + 12f, Camera.main.transform.position.y - 2.72f - Random.Range(0f, 2.4f));
                        GameObject new_weapon_object = Instantiate(weapon_object, throw_pos, Quaternion.Euler(Vector3.zero)) as GameObject;
                        new_weapon_object.GetComponentInChildren<FallDetectionZone>().SetLauncher(second_column[0]);
                        new_weapon_object.GetComponentInChildren<FallDetectionZone>().Ejection(Vector2.zero);
                        Weapon weapon = new_weapon_object.GetComponentInChildren<Weapon>();
                        weapon.unique = true;
                        weapon.SpawnEject(throw_pos);
                        weapon.ForceEjectionWithActivation(new Vector2(Random.Range(-24f, -18f), Random.Range(14f, 16f)));
                        weapon.dir_x = -1;
                        weapon.transform.localScale = new Vector3(-1f, 1f, 1f);
                    }
                }
            }

            // The wall ends when the players are pushed back to crs_min_x or have killed enough;
            // scrolling stops and the end checkpoints, leader and smoke background are moved to
            // the camera's position.
            if (camera_following.transform.position.x <= crs_min_x || crs_killed >= crs_to_kill)
            {
                camera_following.StopForcedScrolling();
                Vector2 camera_checkpoint_pos = camera_following.transform.position;
                camera_checkpoint_end_crs_wall.transform.position = camera_checkpoint_pos;
                camera_checkpoint_end_crs_wall.SetActive(true);
                camera_checkpoint_end_crs_charge.transform.position = camera_checkpoint_pos;
                leader_mid.position = smoke_background.transform.position = camera_checkpoint_pos;

                if(crs_killed >= crs_to_kill)
                {
                    Toolbox.SetStat(GameStats.StatType.CRS_WALL_DESTROYED, 1);
                    Toolbox.CheckAchievement(GameAchievements.AchievementType.THE_CLEANER);
                }
            }
        }
        else if (charge_mode)
        {
            CheckAllies();
            // Keeps the allies topped up to three minus the player count, adding one per frame:
            // two allies for one player, one for two.
            if (allies.Count < 3 - GameManager.GetNbPlayers())
            {
                GameObject ally_object = Instantiate(ally_prefab, Camera.main.ViewportToWorldPoint(new Vector2(-0.2f, 0.2f)), Quaternion.Euler(Vector3.zero)) as GameObject;
                Enemy enemy = ally_object.GetComponentInChildren<Enemy>();
                enemy.ai_behavior_type = BehaviorState.OFFENSIVE;
                enemy.SetMaterial(ally_materials[Random.Range(0,ally_materials.Length)]);
                // Allies start gray because they appear while the smoke is still up.
                enemy.SetTempMaterial(gray_character_material, false);
                allies.Add(enemy);
            }
        }

        if (smoke_active)
        {
            // Fades the smoke in at one alpha unit per second, capped at 1; it stops once alpha
            // reaches 0.95.
            if (smoke_background.color.a < 0.95)
            {
                Color c = smoke_background.color;
                float a = c.a + GameManager.delta;
                if (a > 1f)
                {
                    a = 1f;
                }
                smoke_background.color = new Color(c.r, c.g, c.b, a);
            }
        }
        else if (shoot_mode && smoke_background != null)
        {
            // After the shoot stage the smoke fades at half that rate and is destroyed once alpha
            // would fall below 0.1.
            if (smoke_background.color.a > 0.01)
            {
                Color c = smoke_background.color;
                float a = c.a - GameManager.delta * 0.5f;
                if (a < 0.1)
                {
                    Destroy(smoke_background.gameObject);
                }
                else
                {
                    smoke_background.color = new Color(c.r, c.g, c.b, a);
                }
            }
        }
    }

    /// <summary>
    /// Disables every held and loose weapon, throws three smoke canisters 0.3 s apart with growing
    /// force, waits 3 s, then grays out characters, weapons and dead bodies.
    /// </summary>
    private IEnumerator StartThrowSmoke()
    {
        GameObject[] characters = GameObject.FindGameObjectsWithTag("Character");
        foreach (GameObject character in characters)
        {
            Character c = character.GetComponentInChildren<Character>();
            if (c != null && c.weapon != null)
            {
                c.weapon.Deactivate();
            }
        }

        GameObject[] weapons = GameObject.FindGameObjectsWithTag("Weapon");
        foreach (GameObject weapon in weapons)
        {
            // Assumes each object tagged Weapon has a parent holding the Weapon component.
            Weapon w = weapon.transform.parent.GetComponentInChildren<Weapon>();
            if (w != null)
            {
                w.Deactivate();
            }
        }

        yield return new WaitForSeconds(0.3f);
        ThrowSmoke(new Vector2(-20f, 12f));
        yield return new WaitForSeconds(0.3f);
        ThrowSmoke(new Vector2(-16f, 13f));
        yield return new WaitForSeconds(0.3f);
        ThrowSmoke(new Vector2(-10f, 14f));
        yield return new WaitForSeconds(3f);

        smoke_effect.transform.position = new Vector2(Camera.main.transform.position.x, Camera.main.transform.position.y);
        smoke_effect.SetActive(true);
        smoke_active = true;

        characters = GameObject.FindGameObjectsWithTag("Character");
        foreach (GameObject character in characters)
        {
            Character c = character.GetComponentInChildren<Character>();
            if (c != null)
            {
                c.SetTempMaterial(gray_character_material, false);
            }
            else if(character.transform.childCount > 0)
            {
                SpriteRenderer sr = character.transform.GetChild(0).GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    sr.material = default_mat;
                }
            }
        }

        weapons = GameObject.FindGameObjectsWithTag("Weapon");
        foreach (GameObject weapon in weapons)
        {
            Weapon w = weapon.transform.parent.GetComponentInChildren<Weapon>();
            if (w != null)
            {
                w.SetTempMaterial(gray_character_material, false);
            }
        }

        GameObject[] bodies = GameObject.FindGameObjectsWithTag("DeadBody");
        foreach (GameObject body in bodies)
        {
            SpriteRenderer sr = body.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.material = gray_character_material;
            }
        }

        // Exposes the gray material only after the scene has been grayed.
        gray_material = gray_character_material;
    }

    private void ThrowSmoke(Vector2 force)
    {
        // Same spawn band as the off-screen weapon throws: 12 units right of the camera, 2.72 to
        // 5.12 units below its centre.
        Vector2 throw_pos = new Vector2(Camera.main.transform.position.x + 12f, Camera.main.transform.position.y - 2.72f - Random.Range(0f, 2.4f));
        GameObject new_weapon_object = Instantiate(smoke_prefab, throw_pos, Quaternion.Euler(Vector3.zero)) as GameObject;
        Weapon weapon = new_weapon_object.GetComponentInChildren<Weapon>();
        weapon.SpawnEject(throw_pos);
        weapon.ForceEjectionWithActivation(force);
    }

    /// <summary>
    /// Opens the charge-end checkpoint, stops the smoke particles and the fade-in, moves the smoke
    /// background to the Foreground sorting layer, then restores the normal materials on everything
    /// the smoke grayed.
    /// </summary>
    private IEnumerator EndSmoke()
    {
        camera_checkpoint_end_crs_charge.SetActive(true);
        smoke_effect.GetComponent<ParticleSystem>().Stop();
        smoke_active = false;
        smoke_background.sortingLayerName = "Foreground";
        // The gray material is cleared and restored only on the next end of frame.
        yield return new WaitForEndOfFrame();
        gray_material = null;

        GameObject[] characters = GameObject.FindGameObjectsWithTag("Character");
        foreach (GameObject character in characters)
        {
            Character c = character.GetComponentInChildren<Character>();
            if (c != null)
            {
                c.CancelTempMaterial();
            }
            else if (character.transform.childCount > 0)
            {
                SpriteRenderer sr = character.transform.GetChild(0).GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    sr.material = default_mat;
                }
            }
        }

        GameObject[] weapons = GameObject.FindGameObjectsWithTag("Weapon");
        foreach (GameObject weapon in weapons)
        {
            Weapon w = weapon.transform.parent.GetComponentInChildren<Weapon>();
            if (w != null)
            {
                w.CancelTempMaterial();
            }
        }

        GameObject[] bodies = GameObject.FindGameObjectsWithTag("DeadBody");
        foreach (GameObject body in bodies)
        {
            SpriteRenderer sr = body.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.material = default_mat;
            }
        }

        // The smoke effect object is destroyed 2 s after its particles stop.
        yield return new WaitForSeconds(2f);
        Destroy(smoke_effect);
    }

    private void CheckAllies()
    {
        for (int a = 0; a < allies.Count; a++)
        {
            Enemy ally = allies[a];
            if (ally == null || ally.GetLife() == 0f)
            {
                // Decrementing a after RemoveAt checks the element that moved into the freed
                // index.
                allies.RemoveAt(a--);
            }
        }
    }

    /// <summary>
    /// Each call advances one stage, in a fixed order: start the wall, stop it and throw smoke,
    /// start the charge, end the smoke, enter the leader stage, then start the final scroll. Every
    /// call after the leader stage repeats the final scroll.
    /// </summary>
    private void Activate()
    {
        if (!crs_mode)
        {
            activated = true;
            crs_mode = true;
            camera_following.SetForcedScrolling(crs_wall_speed, 0.1f);

            foreach (Transform enemy_pos in first_column_start.transform)
            {
                Enemy enemy = enemy_pos.GetComponentInChildren<Enemy>();
                // Holding positions come from each enemy's ground box, and the list order follows
                // the child order under the start object, which pairs front and back lanes by
                // index.
                Vector2 vec = enemy.ground_box.transform.position;
                first_column_pos.Add(vec);
                enemy.SetHoldingPosition(vec);
                first_column.Add(enemy);
            }

            foreach (Transform enemy_pos in second_column_start.transform)
            {
                Enemy enemy = enemy_pos.GetComponentInChildren<Enemy>();
                Vector2 vec = enemy.ground_box.transform.position;
                second_column_pos.Add(vec);
                enemy.SetHoldingPosition(vec);
                second_column.Add(enemy);
            }

            first_column_x = first_column_start.transform.position.x - Camera.main.transform.position.x;
            second_column_x = second_column_start.transform.position.x - Camera.main.transform.position.x;

            foreach (Enemy enemy in first_column)
            {
                enemy.SetHoldingSpeed(crs_wall_speed);
            }

            foreach (Enemy enemy in second_column)
            {
                enemy.SetHoldingSpeed(crs_wall_speed);
            }

            ally_fly = true;
        }
        else if (!stop_mode)
        {
            stop_mode = true;
            foreach (Enemy enemy in first_column)
            {
                // Stopping both rows and activating them hands the enemies to their normal
                // behaviour.
                enemy.SetHoldingSpeed(0f);
                enemy.Activate();
            }

            foreach (Enemy enemy in second_column)
            {
                enemy.SetHoldingSpeed(0f);
                enemy.Activate();
            }

            ally_fly = false;
            StartCoroutine(StartThrowSmoke());
        }
        else if (!charge_mode)
        {
            charge_mode = true;
        }
        else if (!shoot_mode)
        {
            shoot_mode = true;
            StartCoroutine(EndSmoke());
        }
        else if (!leader_mode)
        {
            leader_mode = true;
        }
        else if(leader_mode)
        {
            camera_following.SetForcedScrolling(second_forced_scrolling_speed, second_forced_scrolling_max_x);
            foreach (GameObject checkpoint in army_checkpoints)
            {
                if (checkpoint == null)
                {
                    continue;
                }
                // Checkpoints less than 8 units ahead of the camera are destroyed and the rest are
                // activated.
                if (checkpoint.transform.position.x < Camera.main.transform.position.x + 8f)
                {
                    Destroy(checkpoint);
                }
                else
                {
                    checkpoint.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Static fields outlive the scene, so they are reset here as well as on start.
    /// </summary>
    void OnApplicationQuit()
    {
        ally_fly = false;
        gray_material = null;
    }
}
