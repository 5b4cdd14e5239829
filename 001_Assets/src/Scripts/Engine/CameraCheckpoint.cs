/*
 * Drives a camera-locked combat section. When a player stays in its trigger, it may save progress,
 * then plays an intro cinematic or goes straight to locking the camera and enabling its child
 * spawn groups. Each child SpawnCheckpoint calls NextCheckpoint when it finishes. Once only the
 * caller remains, ActivateNextCheckpoint polls every 0.2 s until the required enemies, berserks or
 * watched destructible are gone, then applies the object changes and releases the camera. When the
 * cinematic object is destroyed, Update resumes the same flow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraCheckpoint : MonoBehaviour {
	public bool save_checkpoint;
	public bool wait_death;
	public bool wait_death_with_berserk;
	public bool do_lock = true;
	public bool release = true;
	public float delay;
	public float slope;
	public float limit_min;
	public bool force_limit_min;
	public Vector2 zone = Vector2.zero;
	public GameObject wait_to_destroy;
	private Destructible destoyable_object;
	private bool need_object_destroyed;

	public bool last_checkpoint;
	public GameObject cinematic;
	public GameObject end_cinematic;
	public Character needed_character_for_cinematic;
	private bool has_cinematic;
	public GameObject[] active_objects;
	public GameObject[] deactive_objects;
	public GameObject[] background_objects;
	public GameObject[] destroy_objects;

	private bool activated = false;
	private bool next_checkpoint = false;

	/// <summary>
	/// Returns true, so the server check in Update always passes.
	/// </summary>
	private bool IsServer () {
		return true;
	}

	void Awake () {
		has_cinematic = cinematic != null;

		need_object_destroyed = wait_to_destroy != null;
		if (need_object_destroyed) {
			destoyable_object = wait_to_destroy.GetComponent<Destructible>();
		}
	}

	void Update () {
		// has_cinematic is cleared by UpdateCamera, so EndCinematic starts once after the
		// cinematic object is destroyed; a destroyed Unity object compares equal to null.
		if (has_cinematic && cinematic == null) {
			if (!GameManager.IsNetworkOn() || IsServer()) {
				EndCinematic();
			}
		}
	}

	public void EndCinematic () {
		StartCoroutine(ActivateCheckpoints());
	}

	public void NextCheckpoint () {
		if (activated) {
			// A child calls this just before destroying itself, and Destroy is deferred to the end
			// of the frame, so a count of 1 means the caller is the last child.
			next_checkpoint = transform.childCount == 1;
			if (next_checkpoint) {
				StartCoroutine(ActivateNextCheckpoint(0f));
			}
		}
	}

	private IEnumerator ActivateNextCheckpoint (float delay) {
		yield return new WaitForSeconds(delay);

		GameManager.ForceCheckEnemies();

		// Retries every 0.2 s while any of three holds. The watched object still exists with life
		// above 0 or with no Destructible. Enemies remain for a last or wait_death checkpoint.
		// Berserks remain for a last or wait_death_with_berserk checkpoint.
		if (need_object_destroyed && wait_to_destroy != null && (destoyable_object == null || destoyable_object.GetLife() > 0f) || ((last_checkpoint || wait_death) && GameManager.enemies.Count > 0) || ((last_checkpoint || wait_death_with_berserk) && GameManager.berserks.Count > 0)) {
			StartCoroutine(ActivateNextCheckpoint(0.2f));
			yield break;
		}

		if (GameManager.current_scene == "Level 4-4") {
			// In this scene the release also waits frame by frame until the train has no vibrating
			// rail.
			while (Train.Instance != null && Train.Instance.GetVibratingRail() != null) {
				yield return new WaitForEndOfFrame();
			}
		}

		CheckObjects();

		// A normal checkpoint hands the camera back and removes itself; the last checkpoint stays
		// and resets berserk targets instead.
		if (!last_checkpoint) {
			if (release) {
				GameManager.camera_following.Unlock();
			}
			GameManager.camera_following.SetSlope(slope);
			GameManager.camera_following.SetZone(zone);
			if (end_cinematic != null) {
				end_cinematic.SetActive(true);
				CinematicDialog dialog = end_cinematic.GetComponent<CinematicDialog>();
				dialog.DoLaunch(end_cinematic.transform.position);
			}
			Destroy(gameObject);
		} else {
			GameObject[] berserks = GameObject.FindGameObjectsWithTag(Global.Tags.berserk);
			foreach (GameObject go in berserks) {
				Enemy enemy = go.transform.parent.GetComponentInChildren<Enemy>();
				enemy.ResetTarget();
			}

			if (GameManager.current_scene == "Level 5-4") {
				GameObject ally = GameObject.Find("AllyOld");
				
				if (ally != null) {
					Enemy script = ally.GetComponentInChildren<Enemy>();
					
					if (script != null && !script.IsDead()) {
						script.Lock();
					}
				}
			}
		}
	}

	public void ClearCheckpoints () {
		SpawnPoint[] spawns = transform.GetComponentsInChildren<SpawnPoint>();
		for (int i = 0; i < spawns.Length; i++) {
			Destroy(spawns[i].gameObject);
		}
	}
	
	void OnTriggerStay2D (Collider2D other) {
		if (activated || GameManager.scene_time <= 0.1f) {
			return;
		}

		if (cinematic != null || end_cinematic != null) {
			// A required character that is dead gets 1 life back before the cinematic starts.
			if (needed_character_for_cinematic != null && needed_character_for_cinematic.GetLife() <= 0f) {
				needed_character_for_cinematic.AddLife(1f);
			}
		}

		Trigger();
	}

	public void Trigger () {
		if (save_checkpoint) {
			// The object name must be CameraCheckpoint followed by an integer: CameraCheckpoint3
			// saves 3, and any other suffix makes int.Parse throw.
			GameManager.SaveCheckpoint(int.Parse(transform.name.Replace("CameraCheckpoint", string.Empty)));
			List<Player> players = GameManager.GetAlivePlayers();
			foreach (Player player in players) {
				player.SaveStats();
			}
		}

		activated = true;

		if (wait_death) {
			GameManager.ForceCheckEnemies();
		}

		if (cinematic != null) {
			cinematic.SetActive(true);
			cinematic.SendMessage("Launch", transform.position, SendMessageOptions.DontRequireReceiver);
		} else {
			StartCoroutine(ActivateCheckpoints());
		}
	}

	private IEnumerator ActivateCheckpoints () {
		UpdateCamera();

		yield return new WaitForSeconds(delay);

		// Each child is enabled and told to run CheckSpawn, which destroys spawn points whose
		// player-count or difficulty minimum is not met.
		foreach (Transform children in transform) {
			children.gameObject.SetActive(true);
			children.BroadcastMessage("CheckSpawn", SendMessageOptions.DontRequireReceiver);
		}

		// With no children there is nothing to fight, so the release path starts at once.
		if (transform.childCount == 0) {
			StartCoroutine(ActivateNextCheckpoint(0f));
		}
	}

	private void UpdateCamera () {
		has_cinematic = false;

		GameManager.camera_following.SetZone(zone);
		GameManager.camera_following.EnableBackward(limit_min);
		if (force_limit_min) {
			GameManager.camera_following.ForceLimitMin(limit_min);
		}
		// Both branches lock when do_lock is set; only the childless case falls back to setting
		// the slope when not locking.
		if (transform.childCount > 0) {
			if (do_lock) {
				if (limit_min != 0f) {
					SpriteManager.CheckSprites(limit_min);
				}
				GameManager.camera_following.Lock(transform.position);
			}
		} else {
			if (do_lock) {
				if (limit_min != 0f) {
					SpriteManager.CheckSprites(limit_min);
				}
				GameManager.camera_following.Lock(transform.position);
			} else {
				GameManager.camera_following.SetSlope(slope);
			}
		}
	}

	private void CheckObjects () {
		if (active_objects != null) {
			foreach (GameObject go in active_objects) {
				if (go == null) {
					continue;
				}

				if (!go.activeSelf) {
					go.SetActive(true);
				} else {
					go.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		if (deactive_objects != null) {
			foreach (GameObject go in deactive_objects) {
				if (go == null) {
					continue;
				}
				
				go.SetActive(false);
			}
		}

		if (background_objects != null) {
			foreach (GameObject go in background_objects) {
				if (go == null) {
					continue;
				}
				
				go.GetComponent<Renderer>().sortingLayerName = "Background";
			}
		}

		if (destroy_objects != null) {
			foreach (GameObject go in destroy_objects) {
				if (go == null) {
					continue;
				}
				
				Destroy(go);
			}
		}
	}

	/// <summary>
	/// Applies the object changes and removes the watched object, both cinematics and this
	/// checkpoint without waiting on any condition.
	/// </summary>
	public void ForceDestroy () {
		CheckObjects();

		if (wait_to_destroy != null) {
			Destroy(wait_to_destroy);
		}

		if (cinematic != null && cinematic.GetComponent<CinematicDialog>() != null) {
			cinematic.GetComponent<CinematicDialog>().DestroyRecursive();
			Destroy(cinematic);
		}

		if (end_cinematic != null && end_cinematic.GetComponent<CinematicDialog>() != null) {
			end_cinematic.GetComponent<CinematicDialog>().DestroyRecursive();
			Destroy(end_cinematic);
		}

		Destroy(gameObject);
	}
	
	protected void Activate() {
		transform.Translate(new Vector3(-0.1f, 0, 0));
	}

	void OnDrawGizmosSelected() {
		Vector3 position = transform.position;
		Vector2 resolution = new Vector2(19.2f, 10.8f);

		Gizmos.color = Color.green;
		
		// Green lines mark a 19.2-unit screen width around the checkpoint; white lines mark the
		// zone.x and zone.y heights lowered by 0.8.
		Gizmos.DrawLine(new Vector3(position.x - resolution.x/2f, position.y - resolution.y/2f, position.z), new Vector3(position.x - resolution.x/2f, position.y + resolution.y/2f, position.z));
		Gizmos.DrawCube(transform.position, new Vector3(1f, 2f, 0f));
		Gizmos.DrawLine(new Vector3(position.x + resolution.x/2f, position.y - resolution.y/2f, position.z), new Vector3(position.x + resolution.x/2f, position.y + resolution.y/2f, position.z));

		if (resolution.x != resolution.y) {
			Gizmos.color = Color.white;
			Gizmos.DrawLine(new Vector3(position.x - resolution.x/2, zone.x - 0.8f, position.z), new Vector3(position.x + resolution.x/2, zone.x - 0.8f, position.z));
			Gizmos.DrawLine(new Vector3(position.x - resolution.x/2, zone.y - 0.8f), new Vector3(position.x + resolution.x/2, zone.y - 0.8f));
		}
	}
}
