/*
 * Spawns copies of weapon_prefab on a repeating timer driven by GameManager.delta, and pauses
 * while a scene transition runs. Each tick uses up one of max_quantity but spawns only if enough
 * players exist. The spawn point is a random player's ground box or spawn_position, plus random
 * jitter. The Weapon child is then ejected from a source point and may also be thrown or forced.
 * The emitter destroys itself when its count runs out.
 */
using UnityEngine;

public class WeaponEmitter : MonoBehaviour {
    public GameObject weapon_prefab;
    public float interval_time = 10;
    public int max_quantity = 10;
    public int min_players = 1;

    public bool activate_collider;
    public int do_ejection;
    public bool force_activation;
    public Vector2 spawn_position = Vector2.zero;
    public Vector2 spawn_random_position_x = new Vector2(-2, 2);
    public Vector2 spawn_random_position_y = new Vector2(-2, 2);
    public Vector2 source_position = Vector2.zero;

    private float time_left;
    private int quantity_left;

    private void Start()
    {
        time_left = interval_time;
        quantity_left = max_quantity;
    }

    private void Update()
    {
        if (GameManager.scene_transition) return;

        // Overshoot is dropped on reset: with interval 10, a tick at -0.3 restarts at 10, not 9.7.
        time_left -= GameManager.delta;
        if (time_left <= 0)
        {
            // Decremented even when the player check skips the spawn.
            quantity_left--;
            time_left = interval_time;
            if (GameManager.GetNbPlayers() >= min_players)
            {
                Vector2 spawn_pos;
                // Zero means no fixed point, so the origin itself can't be chosen.
                if (spawn_position == Vector2.zero)
                {
                    Player[] available_players = GameManager.GetAvailablePlayers();
                    Player selected_player = available_players[Random.Range(0, available_players.Length)];
                    spawn_pos = selected_player.ground_box.transform.position;
                }
                else spawn_pos = spawn_position;
                spawn_pos.x += Random.Range(spawn_random_position_x.x, spawn_random_position_x.y);
                spawn_pos.y += Random.Range(spawn_random_position_y.x, spawn_random_position_y.y);
                GameObject instantiated_element = Instantiate(weapon_prefab, spawn_pos, Quaternion.Euler(Vector3.zero)) as GameObject;
                Weapon weapon_component = instantiated_element.GetComponentInChildren<Weapon>();
                // The source is source_position if set; otherwise it is spawn x with the emitter's
                // own y when following a player, or the spawn y.
                weapon_component.SpawnEject(source_position != Vector2.zero ? source_position : new Vector2(spawn_pos.x, spawn_position == Vector2.zero ? transform.position.y : spawn_pos.y));
                if (do_ejection != 0) weapon_component.Throw(do_ejection);
                if (activate_collider) weapon_component.ForceEjection();
                if (force_activation) weapon_component.ForceActivation();
            }
            if (quantity_left <= 0) Destroy(gameObject);
        }
    }
}
