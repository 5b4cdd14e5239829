/*
 * Runs survival mode as numbered waves. Start resets the shared counters and sets difficulty and
 * menu mode. Every half second, Update spawns one enemy at the left or right point while the enemy
 * count is below a random cap. It picks weak, normal or strong templates by per-stage thresholds
 * and scales their difficulty and reaction time by stage. When the wave quota has been spawned and
 * all are dead, or none remain, a countdown runs and LaunchNextWave enables that stage's objects,
 * advances the stage and sizes the next wave by player count. AddEnemyDeath is the static hook
 * that counts deaths and reports progress to the UI.
 */
using UnityEngine;

public class Survival : MonoBehaviour {

    /// <summary>
    /// Wrapper that lets a jagged array of objects be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class GameObjectList
    {
        public GameObject[] game_objects;
    }

    public Vector2 left_pos = Vector2.zero;
    public Vector2 right_pos = Vector2.zero;
    public float y_random = 0f;

    public SurvivalSpawnPoint[] enemies_weak;
    public SurvivalSpawnPoint[] enemies_weak_with_weapon;

    public SurvivalSpawnPoint[] enemies_normal;
    public SurvivalSpawnPoint[] enemies_normal_with_weapon;

    public SurvivalSpawnPoint[] enemies_strong;
    public SurvivalSpawnPoint[] enemies_strong_with_weapon;

    public GameObjectList[] objects_to_activate;

    /// <summary>
    /// Per-stage (x, y) roll thresholds: a roll above y spawns strong, above x normal, and
    /// otherwise weak. Stages past the end reuse the last entry.
    /// </summary>
    public Vector2[] stages_random;

    public int npc_index_min = 2;
    public float npc_index_add_per_stage = 0.5f;
    public float random_for_weapon_spawn = 1f;
    public float weapon_index_add_per_stage = 0.5f;

    public int time_before_next_wave;
    float timer_before_next_wave;

    /// <summary>
    /// Static so other classes can read the stage and AddEnemyDeath can report it.
    /// </summary>
    public static int current_stage = 1;
    public int[] nb_enemies_per_stage;

    public float difficulty_coeff_add_per_stage = 0.05f;
    public float difficulty_coeff_max = 3.0f;

    public float reaction_time_coeff_per_stage = 0.02f;
    public float reaction_time_coeff_min = 0.1f;

    public bool  check_side = true;

    public float coop_nb_enemies_coeff = 0.5f;
    /// <summary>
    /// Static together with nb_enemies_dead so the static AddEnemyDeath can compute wave progress.
    /// </summary>
    static int current_wave_nb_enemies;
    int nb_enemies_spawned;
    static int nb_enemies_dead;

    public int min_enemies = 3;
    public float coop_min_enemies_coeff = 1;

    Player[] players;
    int nb_players;

    float check_time;
    float check_time_max = 0.5f;

	// Use this for initialization
	void Start ()
    {
        Toolbox.difficulty = 2;

        current_stage = 1;
        nb_enemies_dead = 0;
        timer_before_next_wave = 3;

        Menu.current_mode = Menu.Mode.SURVIVAL;
        Menu.current_level_index = GameManager.current_level;
    }

    void Update()
    {
        if (GameManager.scene_transition || GameManager.GetNbPlayers() == 0)
            return;

        // The wave size is recomputed whenever the player count changes. It is the stage's entry,
        // clamped to the last one, times the number of players.
        if (nb_players != GameManager.GetNbPlayers())
        {
            nb_players = GameManager.GetNbPlayers();
            players = GameManager.GetPlayers();
            current_wave_nb_enemies = (int)Mathf.Ceil(nb_enemies_per_stage[Mathf.Min(current_stage, nb_enemies_per_stage.Length) - 1] * GameManager.GetNbPlayers());
        }

        if (nb_players == 0)
            return;

        int current_score = 0;
        foreach(Player player in players)
        {
            if (player == null || player.player_score == null)
                continue;

            current_score += player.player_score.GetTempScore();
        }

        // With the defaults, stage 10 gives a difficulty of 1.5 and a reaction coefficient of 0.8.
        // Difficulty reaches its cap of 3 at stage 40, and reaction reaches its floor of 0.1 at
        // stage 45.
        float difficulty_coeff = 1f + current_stage * difficulty_coeff_add_per_stage;
        if (difficulty_coeff > difficulty_coeff_max)
            difficulty_coeff = difficulty_coeff_max;

        float reaction_time_coeff = 1f - current_stage * reaction_time_coeff_per_stage;
        if (reaction_time_coeff < reaction_time_coeff_min)
            reaction_time_coeff = reaction_time_coeff_min;

        float dt = GameManager.delta;

        //WE HAVE ALREADY SPAWNED ALL THE ENEMIES AND THEY ARE ALL DEAD
        //OR THERE ARENT ANY LEFT
        if (nb_enemies_spawned >= current_wave_nb_enemies)
        {
            // An empty enemy list also ends the wave, even if not every death was counted.
            if (nb_enemies_spawned == nb_enemies_dead
                || GameManager.enemies.Count == 0
                )
            {
                // A timer value of 0 means no break is running, so it is armed to
                // time_before_next_wave and the frame ends. Start primes it with 3, so the first
                // break lasts 3 s and later breaks use time_before_next_wave.
                if (timer_before_next_wave == 0)
                {
                    timer_before_next_wave = time_before_next_wave;
                    return;
                }
                else
                {
                    timer_before_next_wave -= dt;
                    if (timer_before_next_wave <= 0)
                    {
                        timer_before_next_wave = 0;
                        LaunchNextWave();
                    }
                }
            }

            return;
        }

        // Spawn attempts happen at most once every check_time_max seconds.
        check_time -= dt;
        if (check_time > 0)
            return;

        float random = Random.Range(0f, 1f);
        float random_2 = Random.Range(0f, 1f);

        check_time = check_time_max;

        bool spawn_left;
        if (check_side == true)
        {
            // With check_side, enemies spawn on the left once the camera x passes (|left_pos.x| +
            // right_pos.x)/2. For example, with left -10 and right 30 that is beyond 20.
            spawn_left = Camera.main.transform.position.x > (Mathf.Abs(left_pos.x) + right_pos.x) / 2;
        }
        else
            spawn_left = Random.Range(0f, 1f) < 0.5f ? true : false;

        Vector2 pos = spawn_left ? left_pos : right_pos;

        //RANDOMIZE POSITION. We need to be careful of that, it could spawn at an invisible area
        if(y_random > 0)
        {
            pos.y += Random.Range(-y_random, y_random);
        }

        // Enemies already in the scene plus those still walking in from spawn points.
        int nb_enemies = GameManager.GetEnemies().Count + SurvivalSpawnPoint.survival_spawn_moving;

        // Integer Random.Range excludes its upper bound. At stage 1 with min_enemies 3 and one
        // player, Range(1, 3) gives 1 or 2, and a spawn happens only while fewer enemies than that
        // are present. A second player with coefficient 1 adds ceil(1) = 1, widening the range to
        // 1 through 3.
        if(nb_enemies < 
            Random.Range
            (1, (current_stage + (min_enemies + (int)Mathf.Ceil(coop_min_enemies_coeff * (nb_players - 1)))) - 1)
            )
        {
            int stage_calcul = current_stage - 1;

            Vector2 stage_random = stage_calcul < stages_random.Length            
                ? stages_random[stage_calcul]
                : stages_random[stages_random.Length - 1];

            // Template pools widen with stage. The defaults give npc_index 2 at stage 1 and 4 at
            // stage 5, capped at the array length. The template index is drawn below that value.
            int npc_index = npc_index_min + (int)Mathf.Floor(npc_index_add_per_stage * (current_stage - 1));
            int enemies_length_check = npc_index;
            int weapon_index = (int)Mathf.Floor(weapon_index_add_per_stage * (current_stage - 1));
            int weapon_index_check = weapon_index;

            if (random > stage_random.y)
            {
                // random_2 comes from Range(0, 1) and never exceeds 1, so with the default
                // random_for_weapon_spawn of 1 armed templates are never chosen.
                if (random_2 > random_for_weapon_spawn)
                {
                    if (enemies_strong_with_weapon.Length < weapon_index)
                        weapon_index_check = enemies_strong_with_weapon.Length;

                    enemies_strong_with_weapon[Random.Range(0, weapon_index_check)].GetComponent<SurvivalSpawnPoint>().Spawn
                        (pos, difficulty_coeff, reaction_time_coeff);
                }
                else
                {
                    if (enemies_strong.Length < npc_index)
                        enemies_length_check = enemies_strong.Length;

                    enemies_strong[Random.Range(0, enemies_length_check)].GetComponent<SurvivalSpawnPoint>().Spawn
                            (pos, difficulty_coeff, reaction_time_coeff);
                }
            }
            else if (random > stage_random.x)
            {
                if (random_2 > random_for_weapon_spawn)
                {
                    if (enemies_normal_with_weapon.Length < weapon_index)
                        weapon_index_check = enemies_normal_with_weapon.Length;

                    enemies_normal_with_weapon[Random.Range(0, weapon_index_check)].GetComponent<SurvivalSpawnPoint>().Spawn
                        (pos, difficulty_coeff, reaction_time_coeff);
                }
                else
                {
                    if (enemies_normal.Length < npc_index)
                        enemies_length_check = enemies_normal.Length;

                    enemies_normal[Random.Range(0, enemies_length_check)].GetComponent<SurvivalSpawnPoint>().Spawn
                            (pos, difficulty_coeff, reaction_time_coeff);
                }
            }
            else
            {
                if (random_2 > random_for_weapon_spawn)
                {
                    if (enemies_weak_with_weapon.Length < weapon_index)
                        weapon_index_check = enemies_weak_with_weapon.Length;

                    enemies_weak_with_weapon[Random.Range(0, weapon_index_check)].GetComponent<SurvivalSpawnPoint>().Spawn
                        (pos, difficulty_coeff, reaction_time_coeff);
                }
                else
                {
                    if (enemies_weak.Length < npc_index)
                        enemies_length_check = enemies_weak.Length;

                    enemies_weak[Random.Range(0, enemies_length_check)].GetComponent<SurvivalSpawnPoint>().Spawn
                            (pos, difficulty_coeff, reaction_time_coeff);
                }

            }

            // Only counted when a spawn is made, and compared against the wave quota above.
            nb_enemies_spawned++;
        }
    }

    void LaunchNextWave()
    {
        // Entry current_stage is read before the stage is incremented, so entry k is enabled when
        // stage k ends and entry 0 is never used. Each enabled object also receives an Activate
        // message.
        if(objects_to_activate.Length > current_stage)
        {
            if(objects_to_activate[current_stage].game_objects.Length > 0)
            {
                foreach (GameObject game_object in objects_to_activate[current_stage].game_objects)
                {
                    if (game_object == null)
                        continue;

                    game_object.SetActive(true);
                    game_object.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        nb_enemies_spawned = 0;
        nb_enemies_dead = 0;
        current_stage += 1;

        // Past the end of the table the last entry is reused. For example, with a table of {4, 6}
        // and 2 players, wave 2 has 12 enemies and every later wave also has 12.
        if (current_stage > nb_enemies_per_stage.Length)
        {
            current_wave_nb_enemies = Mathf.CeilToInt(nb_enemies_per_stage[nb_enemies_per_stage.Length - 1] * nb_players);
        }
        else
        {
            current_wave_nb_enemies = Mathf.CeilToInt(nb_enemies_per_stage[current_stage - 1] * nb_players);
        }

        // A new wave waits one full check interval before its first spawn.
        check_time = check_time_max;

        Toolbox.Instance.UpdateSurvivalUI(current_stage, 0);
    }

    /// <summary>
    /// Reports the fraction of the wave killed. For example, 3 deaths in a 10-enemy wave reports
    /// 0.3.
    /// </summary>
    public static void AddEnemyDeath()
    {
        nb_enemies_dead += 1;
        Toolbox.Instance.UpdateSurvivalUI(current_stage, (float)nb_enemies_dead / (float)current_wave_nb_enemies);
    }
}
