/*
 * Once Activate is called, counts spawn_timer down with GameManager.delta and starts CheckSpawn
 * when it runs out. CheckSpawn sets the next delay from the player count, waits, then spawns
 * nb_spawns enemies one at a time. Each enemy copies the character of a random living player and
 * is built inactive at a random point in the scene zone. A ghost spawn object is placed on the
 * same spot and given that enemy as its enemy_prefab. Deactivate cancels pending spawns and
 * destroys the last enemy built.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BossNPCSpawner : MonoBehaviour {

    public float wait_before_spawn;
    public float wait_between_spawn;
    public float start_spawn_timer = 1.0f;
    public int nb_spawns = 1;
    /// <summary>
    /// Seconds until the next wave; only counts down while activated.
    /// </summary>
    private float spawn_timer;
    public GameObject sergei_spawn;
    public GameObject ivan_spawn;
    public GameObject natasha_spawn;
    public GameObject boris_spawn;
    public GameObject sergei_prefab;
    public GameObject ivan_prefab;
    public GameObject natasha_prefab;
    public GameObject boris_prefab;
    public Vector2 scene_zone_x = Vector2.zero;
    public Vector2 scene_zone_y = Vector2.zero;
    public float spawn_x_decal = 0.5f;
    public float spawn_delay_player_1;
    public float spawn_delay_player_2;
    public float spawn_delay_player_3;
    public float spawn_delay_player_4;
    public Transform parent_object;
    GameObject new_char;
    bool activated = false;

    void Start () {
        spawn_timer = start_spawn_timer;
    }

	void Update () {
        if (!activated) return;
        float temp_delta = GameManager.delta;
        spawn_timer -= temp_delta;
        if (spawn_timer <= 0)
        {
            // CheckSpawn resets spawn_timer before its first yield, so only one coroutine starts
            // each time the timer runs out.
            StartCoroutine(CheckSpawn(nb_spawns));
        }
	}

    IEnumerator CheckSpawn(int nb_spawns=0)
    {
        int nb_players = GameManager.GetNbPlayers();
        // Zero players, or more than three, fall through to the player-4 delay.
        if (nb_players == 1)
            spawn_timer = spawn_delay_player_1;
        else if (nb_players == 2)
            spawn_timer = spawn_delay_player_2;
        else if (nb_players == 3)
            spawn_timer = spawn_delay_player_3;
        else
            spawn_timer = spawn_delay_player_4;
        yield return new WaitForSeconds(wait_before_spawn);

        for (int i = 0; i < nb_spawns; i++)
        {
            GameObject spawn = null;
            new_char = null;

            List<Player> players = GameManager.GetAlivePlayers();
            // If every player is dead, the rest of this wave is dropped.
            if (players.Count == 0) yield break;
            Player random_player = players[Random.Range(0, players.Count)];


            Character.Name char_name = random_player.char_name;

            // The enemy mirrors the chosen player's character, with its own ghost spawn prefab.
            switch (char_name)
            {
                case Character.Name.SERGEI:
                    spawn = sergei_spawn;
                    new_char = sergei_prefab;
                    break;
                case Character.Name.IVAN:
                    spawn = ivan_spawn;
                    new_char = ivan_prefab;
                    break;
                case Character.Name.NATASHA:
                    spawn = natasha_spawn;
                    new_char = natasha_prefab;
                    break;
                case Character.Name.BORIS:
                    spawn = boris_spawn;
                    new_char = boris_prefab;
                    break;
            }

            // scene_zone_x and scene_zone_y each hold a (min, max) range for their axis.
            new_char = (GameObject)Instantiate(new_char, new Vector2(Random.Range(scene_zone_x.x, scene_zone_x.y), Random.Range(scene_zone_y.x, scene_zone_y.y)), Quaternion.Euler(Vector3.zero));
            new_char.SetActive(true);
            Enemy e = new_char.GetComponentInChildren<Enemy>();
            e.Init(e.difficulty, e.life, 1, 1);
            // Flip so an enemy spawned to the player's right faces them.
            if (e.transform.position.x > random_player.transform.position.x)
                e.DoFlip();
            if (e.weapon_object != null)
                e.SpawnWeapon(e.weapon_object);
            e.can_vomit = false;
            // The enemy is left inactive, and the ghost spawn receives it through enemy_prefab.
            new_char.SetActive(false);
            spawn = (GameObject)Instantiate(spawn, new_char.transform.position, Quaternion.Euler(Vector3.zero));
            GhostSpawn gs = spawn.GetComponent<GhostSpawn>();
            gs.enemy_prefab = new_char;

            spawn.SetActive(true);
            if (parent_object != null)
                new_char.transform.SetParent(parent_object, true);

            yield return new WaitForSeconds(wait_between_spawn);
        }

    }

    public void Activate()
    {

        spawn_timer = start_spawn_timer;
        activated = true;
    }

    public void Deactivate()
    {
        // Only the most recent enemy is tracked, so earlier ones from the wave are kept.
        if (new_char != null)
        {
            Destroy(new_char);
            new_char = null;
        }
        // This also cancels a wave still waiting between spawns.
        StopAllCoroutines();
        activated = false;
    }
}
