using UnityEngine;

// Sends waves of leeches running along the ground from where it stands, towards dir_x, until they pass min_x (Leech).
// nb_leech counts the leeches out (Leech.EndDestroy takes them off in the final level), never more than Global.nb_leech_max.
public class LeechWaveSpawn : MonoBehaviour {
	public static int nb_leech = 0;

	public GameObject leech_prefab;
	public int leech_by_wave = 4;
	public float wave_interval = 4f;
	public int dir_x = -1;
	public float run_distance = 30f;
	public float spawn_height = 1.5f;

	private float wave_time;

	void Update () {
		if (GameManager.IsPaused() || GameManager.scene_transition) {
			return;
		}

		wave_time -= GameManager.delta;
		if (wave_time > 0f) {
			return;
		}

		wave_time = wave_interval;
		for (int i = 0; i < leech_by_wave && nb_leech < Global.nb_leech_max; ++i) {
			Vector3 position = transform.position + new Vector3(-dir_x * i * 0.5f, Random.Range(-spawn_height, spawn_height), 0f);
			GameObject leech_object = Instantiate(leech_prefab, position, Quaternion.Euler(Vector3.zero)) as GameObject;
			leech_object.transform.localScale = new Vector3(dir_x, 1f, 1f);
			Leech leech = leech_object.GetComponent<Leech>();
			leech.dir_x = dir_x;
			leech.min_x = transform.position.x + dir_x * run_distance;
			nb_leech++;
		}
	}
}
