using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

// A line of dialogue (checkpoints, bosses, victims, talkies): its text in a Text child, its speaker talking,
// then the next line of the conversation. The players wait, turned to the launch position, until the end;
// then the speakers' objects are activated and the dialog is destroyed (the checkpoint and the GameManager wait for that).
public class CinematicDialog : MonoBehaviour {
	public GameObject speaker;
	public string key; // key of the text in the language table
	public float duration = 3f;
	public CinematicDialog next;
	public bool wait_players = true;
	public bool destroy_at_end = true;
	public bool launch_on_start = false;
	[HideInInspector]
	public Vector3 world_position;
	[HideInInspector]
	public bool use_world_position;

	private bool active = false;
	private bool launched = false;
	private bool talking = false;
	private bool done = false;
	private Vector3 look_position;
	private CinematicDialog current;
	private List<Player> waiting_players = new List<Player>();

	void Start() {
		if (launch_on_start && !launched) {
			DoLaunch(transform.position);
		}
	}

	void Launch(Vector3 position) {
		DoLaunch(position);
	}

	public void DoLaunch(Vector3 position) {
		if (active) {
			return;
		}
		active = launched = true;
		look_position = position;
		for (CinematicDialog dialog = this; dialog != null; dialog = dialog.next) {
			dialog.done = false;
		}
		StartCoroutine(Play());
	}

	// plays the dialog again from its first line
	public void Reset(Vector3 position) {
		StopAllCoroutines();
		if (active) {
			LaunchEnd();
		}
		DoLaunch(position);
	}

	public bool IsActive() {
		return active;
	}

	IEnumerator Play() {
		if (wait_players) {
			foreach (Player player in GameManager.GetAlivePlayers()) {
				if (!player.IsWaiting()) {
					Vector2 pos = player.ground_box.transform.position;
					player.Wait(pos, (int)Mathf.Sign(look_position.x - pos.x));
					player.LookAtTarget(look_position);
					waiting_players.Add(player);
				}
			}
		}
		for (current = this; current != null; current = current.next) {
			current.Show();
			yield return new WaitForSeconds(current.duration);
			current.Close();
		}
		EndCinematic();
	}

	void Show() {
		gameObject.SetActive(true);
		if (use_world_position) {
			transform.position = world_position;
		}
		Text text = GetComponentInChildren<Text>();
		if (text != null && !string.IsNullOrEmpty(key)) {
			text.text = Toolbox.language.GetData(key);
		}
		if (speaker != null) {
			Character character = speaker.GetComponentInChildren<Character>();
			Speaker speaker_script = speaker.GetComponent<Speaker>();
			if (character != null) {
				character.Talk(Vector2.zero, 0);
			} else if (speaker_script != null) {
				speaker_script.Talk(Vector2.zero, 0);
			}
			talking = true;
		}
	}

	// the line is over: text hidden, speaker silent, its objects activated
	void Close() {
		if (done) {
			return;
		}
		done = true;
		Text text = GetComponentInChildren<Text>();
		if (text != null) {
			text.text = string.Empty;
		}
		if (speaker == null) {
			return;
		}
		Speaker speaker_script = speaker.GetComponent<Speaker>();
		if (talking) {
			talking = false;
			Character character = speaker.GetComponentInChildren<Character>();
			if (character != null) {
				character.StopTalk();
			} else if (speaker_script != null) {
				speaker_script.StopTalk();
			}
		}
		if (speaker_script != null && speaker_script.activate_objects != null) {
			speaker_script.CheckObjects();
		}
	}

	// what the end of the dialog does, also when it is skipped (restart at a checkpoint)
	public void LaunchEnd() {
		for (CinematicDialog dialog = current != null ? current : this; dialog != null; dialog = dialog.next) {
			dialog.Close();
		}
		foreach (Player player in waiting_players) {
			if (player != null) {
				player.EndWait();
				player.DoEndCinematic(true);
			}
		}
		waiting_players.Clear();
		current = null;
		active = false;
	}

	public void EndCinematic() {
		StopAllCoroutines();
		LaunchEnd();
		if (destroy_at_end) {
			EndDestroy();
		}
	}

	public void EndDestroy() {
		DestroyRecursive();
		Destroy(gameObject);
	}

	// the next lines are not children: destroy them with this one
	public void DestroyRecursive() {
		for (CinematicDialog dialog = next; dialog != null; dialog = dialog.next) {
			Destroy(dialog.gameObject);
		}
	}
}
