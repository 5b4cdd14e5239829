/*
 * Runs a versus match: Awake puts each of the four player slots on its own team and records the
 * four spawn positions. Update ends the round once at most one team still has a living player.
 * LaunchEnd then updates the static per-slot wins, draws and loses. After one second it asks the
 * _Game object's GameManager to end the level.
 */
using UnityEngine;
using System.Collections;

public class Versus : MonoBehaviour {

	public static Vector2[] spawn_pos = new Vector2[4];
	public GameObject[] spawns;
	public static int[] wins = new int[4];
	public static int[] draws = new int[4];
	public static int[] loses = new int[4];
	GameObject player_scene;
	bool ended = false;
	Player[] players = new Player[4];

	void Awake()
	{
		PlayerPrefs.SetInt (Global.string_player_team + "1", 1);
		PlayerPrefs.SetInt (Global.string_player_team + "2", 2);
		PlayerPrefs.SetInt (Global.string_player_team + "3", 3);
		PlayerPrefs.SetInt (Global.string_player_team + "4", 4);
		for (int i = 0; i < 4; i++) 
		{
			spawn_pos[i] = spawns[i].transform.position;
		}
	}

	void Start()
	{
        Menu.current_mode = Menu.Mode.PVP;
	}

	void Update()
	{
		if (GameManager.IsStartAnimation() || GameManager.scene_time < 1) return;

		if(!ended)
		{
            players = GameManager.GetAvailablePlayers();

            // true means the team has no living player; index is team minus one.
            bool[] teams = new bool[] { true, true, true, true };

            for (int i = 0; i < players.Length; i++)
			{
				Player p = players[i];
				if(p == null) continue;
				if(p.GetLife() > 0)
				{
					teams[p.team-1] = false;
				}
			}
			int teams_left = 0;
			foreach(bool alive in teams)
			{
				if (!alive) teams_left++;
			}

			// Zero teams left is treated as a draw by LaunchEnd.
			if(teams_left <= 1)
				ended = true;

			if(ended)
				StartCoroutine(LaunchEnd(teams_left));
		}
	}
		
	IEnumerator LaunchEnd(int nb_alive)
	{
		for (int i = 0; i < players.Length; i++)
		{
			Player p = players[i];
			if(p == null) continue;
			// With nb_alive 0 every listed player gets a draw; otherwise survivors win and the
			// rest lose.
			if(p.GetLife() > 0 || nb_alive == 0)
			{
				if (nb_alive > 0)
					wins[i]++;
				else
					draws[i]++;
			}
			else{
				loses[i]++;
			}
		}
		yield return new WaitForSeconds (1);
		StartCoroutine(GameObject.Find ("_Game").GetComponent<GameManager> ().EndLevel (true));
	}

}
