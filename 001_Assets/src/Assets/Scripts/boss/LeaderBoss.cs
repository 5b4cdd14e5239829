using UnityEngine;

public class LeaderBoss : MonoBehaviour {

	public Boss4 boss_script;
	public GameObject flash_prefab;

	Animator animator;
	Transform action_point;

	/// <summary>
	/// Weapons thrown by Throw; destroyed ones read as null and are pruned each frame, and the
	/// count is compared against the player count.
	/// </summary>
	System.Collections.Generic.List<Weapon> current_weapons = new System.Collections.Generic.List<Weapon>();

	float check_timer;
	float check_timer_max = 2f;
	float force_check_timer;
	float force_check_timer_max = 10f;

	void Awake() {
		animator = GetComponent<Animator>();
		action_point = transform.FindChild("ActionPoint");
	}

	void Start () {
		check_timer = check_timer_max;
		force_check_timer = force_check_timer_max;
	}
	
	void Update () {
		if (boss_script == null || boss_script.GetLife() == 0)
			return;

		// Remove dead/null weapons
		for (int i = 0; i < current_weapons.Count; ++i) {
			Weapon w = current_weapons[i];
			if (w == null) {
				// Decrementing i keeps the index on the element that shifted into this slot, so
				// none is skipped.
				current_weapons.RemoveAt(i--);
			}
		}

		// Each 2 seconds if the players do not have any weapons
		// Each 10 seconds anyway if the players have a weapon
		check_timer -= GameManager.delta;
		force_check_timer -= GameManager.delta;

		if (check_timer <= 0) {
			check_timer = check_timer_max;
			// Throws only while some player lacks a thrown weapon, and restarts the 10-second
			// timer so the forced throw waits.
			if (current_weapons.Count < GameManager.GetNbPlayers()) {				
				force_check_timer = force_check_timer_max;
				animator.SetTrigger("Throw");
			}
		}

		if (force_check_timer <= 0) {
			check_timer = check_timer_max;
			force_check_timer = force_check_timer_max;
			// Both timers restart here; the forced throw happens only when weapons already match
			// or exceed the player count.
			if (current_weapons.Count >= GameManager.GetNbPlayers()) {			
				animator.SetTrigger("Throw");
			}
		}
	}

	void Throw() {
		// None
		Vector2 target_pos = new Vector2(8,-4.4f);

		// First living player
		Player[] players = GameManager.GetAvailablePlayers();
		// Targets the first living player; with none, the default position stays.
		foreach (Player p in players) {
			if (p == null || p.GetLife() == 0) continue;
			target_pos = p.ground_box.transform.position;
			break;
		}
		// None
		if (target_pos == Vector2.zero) {			
			target_pos.x = transform.position.x-2;
		}
		// Boss left
		else if (target_pos.x > transform.position.x) {
			target_pos.x = transform.position.x;
		}
		// Player left of boss
		else {
			// E.g. boss x=5, player x=-2 gives target x=6.
			target_pos.x += 8;
		}

		target_pos.y = -4.4f;

		// Create flash
		GameObject flash = Instantiate(flash_prefab, new Vector2(action_point.position.x, target_pos.y), Quaternion.Euler(Vector3.zero)) as GameObject;
		Weapon w = flash.GetComponentInChildren<Weapon>();
		w.SpawnEject(action_point.position);

		// Launch weapon
		w.dir_x = -1;
		// Horizontal force is always leftward: action x=4, target x=6, random 0.5 gives -1.5, with
		// upward force 10.
		w.ForceEjection(new Vector2(-Mathf.Abs(action_point.position.x - target_pos.x + Random.Range(0,2f)), 10));

		// Add to list
		current_weapons.Add(w);
	}
}
