/*
 * Runs one group of enemy spawns under a CameraCheckpoint as a sequence of waves. It waits until a
 * player has entered its trigger and the group is activated. Update then recounts enemies every
 * 0.5 s. Whenever the count is at or below the threshold, a chained group has emptied, or
 * force_spawn is set, it starts a pending spawn point or the next wave. When no enemies remain and
 * every wave is spent, it notifies the parent camera checkpoint and destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnCheckpoint : MonoBehaviour {
	public SpawnCheckpoint waiting_spawn;
	public int nb_enemies_left_for_activation = 1;
	public bool global_position;
	public bool force_spawn;
	public bool check_berserk;
	
	/// <summary>
	/// Starts true; SetAsTrigger clears it, so an audio trigger must call Trigger before spawning
	/// begins.
	/// </summary>
	private bool activated = true;
	private float check_cooldown_max = 0.5f;
	private List<SpawnPoint> spawns = new List<SpawnPoint>();
	private bool triggered;
	private int nb_enemies;
	private int index;
	private float check_cooldown;
	private bool locked;
	private CameraCheckpoint camera_checkpoint;
	
	private bool IsNotServer () {
		return false;
	}

	void Awake () {
		camera_checkpoint = transform.parent.GetComponent<CameraCheckpoint>();
		
		SpawnPoint[] spawns = GetComponentsInChildren<SpawnPoint>();
		foreach (SpawnPoint spawn in spawns) {
			this.spawns.Add(spawn);
		}
	}

	void Start () {
		if (force_spawn) {
			activated = true;
		} else {
			gameObject.SetActive(false);
		}
	}

	void Update () {
		if (!triggered || !activated || (waiting_spawn != null && !waiting_spawn.IsEmpty())) {
			return;
		}

		check_cooldown -= GameManager.delta;
		if (check_cooldown <= 0f) {
			GameManager.ForceCheckEnemies();
			check_cooldown = check_cooldown_max;

			nb_enemies = GameManager.enemies.Count; 
			if (check_berserk) {
				nb_enemies += GameManager.berserks.Count;
			}
		}

		Vector3 camera_position = Camera.main.transform.position;
		if (!global_position) {
			transform.position = new Vector2(camera_position.x, transform.position.y);
		}

		// Near the threshold the count is refreshed at once, so the decision uses a fresh value
		// rather than one up to 0.5 s old.
		if (nb_enemies <= nb_enemies_left_for_activation) {
			GameManager.ForceCheckEnemies();
			nb_enemies = GameManager.enemies.Count;
			if (check_berserk) {
				nb_enemies += GameManager.berserks.Count;
			}
		}

		if (nb_enemies <= nb_enemies_left_for_activation || (waiting_spawn != null && waiting_spawn.IsEmpty() || force_spawn)) {
			bool spawned = false;
			
			// A spawn point already counting down its delay is told to spawn now, one per frame,
			// before any new wave starts.
			foreach (Transform t in transform) {
				SpawnPoint spawn_point = t.gameObject.GetComponent<SpawnPoint>();
				if (spawn_point.activated) {
					spawn_point.Spawn();
					nb_enemies += 1;
					spawned = true;
					break;
				}
			}
			
			// spawns follows child order, so a wave is a run of consecutive entries with the same
			// wave number: waves 1,1,2 launch the first two together and the third later.
			if (!spawned && index < spawns.Count) {
				SpawnPoint current_spawn = spawns[index];
				int wave = current_spawn.wave;
				for (int i = index; i < spawns.Count; i++) {
					SpawnPoint spawn = spawns[i];
					if (spawn.wave == wave) {
						spawn.LaunchSpawn();
						nb_enemies += 1;
						index++;
						spawned = true;
					} else {
						break;
					}
				}
			}

			if (waiting_spawn != null && waiting_spawn.IsEmpty()) {
				waiting_spawn.Lock();
			}

			// Every spawn adds 1 to the local count, so the group ends only on a frame where
			// nothing spawned and the fresh count is zero.
			if (nb_enemies <= 0 && index >= spawns.Count && !spawned) {
				camera_checkpoint.NextCheckpoint();
				Destroy(gameObject);
			}
		}
	}

	public bool IsEmpty () {
		if (locked) {
			return false;
		}

		bool is_empty = true;

		foreach (SpawnPoint sp in spawns) {
			if (sp != null) {
				is_empty = false;
				break;
			}
		}

		// Once every spawn point is gone, the group counts as empty while enemies number at most
		// one more than the players; after Lock it reports not empty.
		if (is_empty) {
			is_empty = nb_enemies <= 1 + GameManager.GetNbPlayers();
		}

		return is_empty;
	}

	public void Lock () {
		locked = true;
	}

	void OnTriggerStay2D(Collider2D other) {
		if (GameManager.scene_time <= 0.1f) {
			return;
		}

		if (!triggered) {
			triggered = true;
		}
	}

	public void SetAsTrigger () {
		activated = false;
	}

	public void Trigger () {
		activated = true;
	}
	
	void OnEnable() {
		transform.Translate(new Vector3(-0.1f, 0, 0));
	}
	
	void OnDrawGizmosSelected() {
		Vector3 position = transform.position;

		SpawnPoint[] spawns = GetComponentsInChildren<SpawnPoint>();
		foreach (SpawnPoint s in spawns) {
			Gizmos.color = Color.cyan;
			Gizmos.DrawCube(s.transform.position, new Vector3(0.5f, 0.5f, 0f));
			
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(transform.position, s.transform.position);
		}
		
		Gizmos.color = Color.cyan;
		Gizmos.DrawLine(new Vector3(position.x - 9.6f, position.y - 4, position.z), new Vector3(position.x - 9f, position.y + 4, position.z));
		Gizmos.DrawCube(transform.position, new Vector3(1f, 1f, 0f));
		Gizmos.DrawLine(new Vector3(position.x + 9.6f, position.y - 4, position.z), new Vector3(position.x + 9f, position.y + 4, position.z));
	}
}
