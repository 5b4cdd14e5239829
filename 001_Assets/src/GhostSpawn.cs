using UnityEngine;

// The ghostly apparition a boss's minion comes out of (BossWall, BossNPCSpawner): the minion, already made, set up and kept
// inactive (enemy_prefab), shows up once the apparition is over, and the apparition goes.
public class GhostSpawn : MonoBehaviour {
	public GameObject enemy_prefab;
	public float spawn_time = 0.5f;

	private float current_time;

	void Start () {
		current_time = spawn_time;
	}

	void Update () {
		if (GameManager.IsPaused()) {
			return;
		}

		current_time -= GameManager.delta;
		if (current_time > 0f) {
			return;
		}

		if (enemy_prefab != null) {
			enemy_prefab.SetActive(true);
		}
		Destroy(gameObject);
	}
}
