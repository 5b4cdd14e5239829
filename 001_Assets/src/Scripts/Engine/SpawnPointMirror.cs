/*
 * Chooses enemy_prefab from the player's saved index before spawning. A stored n above 0 uses
 * entry n-1 and 0 uses entry 0. A missing key or a negative value destroys the point.
 */
using UnityEngine;

public class SpawnPointMirror : SpawnPoint {
	public GameObject[] enemy_prefabs;
	public int num_player = 1;

	public override void Spawn (bool force = false) {
		int num = PlayerPrefs.GetInt("Player" + (int)num_player, -1);
		
		if (num > 0) {
			enemy_prefab = enemy_prefabs[num - 1];
			base.Spawn(force);
		} else if (num == 0) {
			enemy_prefab = enemy_prefabs[0];
			base.Spawn(force);
		} else {
			Destroy(gameObject);
		}
	}
}
