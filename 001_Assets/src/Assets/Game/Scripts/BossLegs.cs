/*
 * Runs a boss's legs in turn. A timer counts down by GameManager.delta, and each time it expires
 * the next child BossLeg smashes at a randomly picked eligible player or at a random point in a
 * zone. Each expiry also refreshes the player list and may switch on a leech group. After the last
 * leg a longer pause runs before the cycle starts again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossLegs : MonoBehaviour {

	public float time_between_legs;
	public float time_after_last_leg_fall;
	public Vector2 falling_zone_x = Vector2.zero;
	public Vector2 falling_zone_y = Vector2.zero;
	public GameObject end_checkpoint;
	public bool random_fall;
	public GameObject[] leech_groups_to_activate;


	private List<BossLeg> legs = new List<BossLeg>();
	private List<Player> player_list = new List<Player>();
	private float timer;
	private int leg_index;
	private int nb_legs;
	private int nb_legs_left;

	void Start () {
		// Legs are gathered from direct children in child order, which sets the smash order; a
		// child without a BossLeg adds null, which Update skips.
		for (int i = 0; i < transform.childCount; i++) {
			legs.Add (transform.GetChild (i).GetComponent<BossLeg> ());
		}
		nb_legs = nb_legs_left = legs.Count;
		timer = time_between_legs;
		// Starts at -1 so the first increment in Update selects leg 0.
		leg_index = -1;
	}
		
	
	void Update () {
		if (GameManager.scene_transition) {
			return;
		}
		float delta = GameManager.delta;
		timer -= delta;
		if (timer <= 0) {
			if (leech_groups_to_activate.Length > 0) {
				int group_to_activate = (int)Mathf.Floor (leech_groups_to_activate.Length - nb_legs_left / leech_groups_to_activate.Length);
				if (group_to_activate >= 0 && group_to_activate < leech_groups_to_activate.Length) {
					GameObject group = leech_groups_to_activate[group_to_activate];
					if (!group.activeSelf) {
						group.SetActive (true);
					}
				}
			}
			GetPlayers ();
			++leg_index;
			if (leg_index == nb_legs) {
				// Adding to the timer instead of assigning keeps any overshoot, and -1 makes the
				// next expiry start again at leg 0.
				timer += time_after_last_leg_fall;
				leg_index = -1;
			} else {
				timer += time_between_legs;
				// With no eligible player, this leg's turn passes without a smash.
				if (player_list.Count == 0) {
					return;
				}
				BossLeg leg = legs [leg_index];
				if (leg != null && leg.GetLife () > 0) {
					if (!random_fall) {
						StartCoroutine (leg.LaunchSmashDown (player_list[Random.Range (0, player_list.Count)].ground_box.transform.position));
					}
					else {
						StartCoroutine (leg.LaunchSmashDown (new Vector2 (Random.Range (falling_zone_x.x, falling_zone_x.y), Random.Range (falling_zone_y.x, falling_zone_y.y))));
					}
				}
			}
		}
	}

	void OnEnable () {
		GetPlayers ();
		Soundbank.Instance.ChangeSnapshot (Soundbank.SnapshotType.NEKRO_PART_2);
	}

	private void GetPlayers () {
		player_list.Clear ();
		// get all living players
		Player[] l_players = GameManager.GetAvailablePlayers ();
		foreach (Player player in l_players) {
			// Dead players and players whose boss_leg_attacker is set are left out of targeting.
			if (player == null || player.GetLife () == 0 || player.boss_leg_attacker != null) {
				continue;
			}
			player_list.Add (player);
		}
	}

	protected IEnumerator DestroyLeg () {
		// Only the call that brings the remaining count to zero ends the fight; earlier calls just
		// decrement and return.
		if(--nb_legs_left <= 0) {
			foreach(GameObject go in leech_groups_to_activate) {
				if(go != null) {
					Destroy(go);
				}
			}
			GameObject[] leechs = GameObject.FindGameObjectsWithTag("Leech");
			foreach(GameObject leech in leechs) {
				Leech l = leech.GetComponent<Leech>();
				l.Kill();
			}
			yield return new WaitForSeconds(2);
			end_checkpoint.SetActive(true);
			Destroy(gameObject);
		}
	}

}
