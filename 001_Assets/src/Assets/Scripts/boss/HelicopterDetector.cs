/*
 * Trigger zone under the helicopter that records the characters standing in it, counts grounded
 * living players for target choice, and shows the damage from each shot. OnTriggerStay2D fills the
 * lists and OnTriggerExit2D trims them. They are also wiped every two seconds, so entries that
 * never got an exit event drop out and current occupants are re-added on their next stay.
 * CheckSprite breaks the window on the first hit and wears the ground down over repeated hits.
 */
using UnityEngine;
using System.Collections.Generic;

public class HelicopterDetector : MonoBehaviour {

	public ParticleSystem window_explosion;
	public int ground_life;
	public Sprite damaged1;
	public float damaged1_y;
	public Sprite damaged2;
	public float damaged2_y;
	public SpriteRenderer ground_renderer;
	public GameObject[] activate_objects;
	public GameObject[] destroy_objects;

	[HideInInspector]
	public List<Character> characters = new List<Character>();
	[HideInInspector]
	public List<Character> players = new List<Character>();
	/// <summary>
	/// Shared by all detectors and reset to zero in each one's Start; it counts windows broken so
	/// far and is sent to the soundbank.
	/// </summary>
	public static int nb_windows_broken = 0;

	int current_ground_life;
	int state;
	/// <summary>
	/// Advances with GameManager.delta. Adding 2 rather than resetting keeps the two-second rhythm
	/// when a frame overshoots.
	/// </summary>
	float detection_timer = 2;
	SpriteRenderer sprite_renderer;

	void Start () {
		sprite_renderer = GetComponent<SpriteRenderer>();
		current_ground_life = ground_life;
		nb_windows_broken = 0;
	}

	void Update () {
		detection_timer -= GameManager.delta;
		if (detection_timer <= 0) {
			detection_timer += 2;
			characters.Clear();
			players.Clear();
		}
	}

	void OnTriggerStay2D(Collider2D other) {
		if (other.transform.parent == null)
			return;

		Character c = other.transform.parent.GetComponentInChildren<Character>();
		if (c == null || characters.Contains(c)) return;

		// Players that cannot currently take damage are not recorded, so they neither draw fire
		// nor get hit.
		if (c.IsPlayer() && !c.CanTakeDamage(null,true)) {
			return;
		}

		characters.Add(c);

		if (c.ground_box.tag == Global.Tags.player && !players.Contains(c)) {
			players.Add(c);
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		if (other.transform.parent == null)
			return;

		Character c = other.transform.parent.GetComponentInChildren<Character>();
		if (c == null || !characters.Contains(c)) return;

		characters.Remove(c);

		if (c.ground_box.tag == Global.Tags.player && players.Contains(c)) {
			players.Remove(c);
		}
	}

	public int GetNbPlayers() {
		int nb_players = 0;
		foreach (Player p in players) {
			// Only alive, grounded players with nonzero life count toward target choice.
			if (p.IsDead() || p.GetLife() == 0 || !p.grounded)
				continue;
			nb_players += 1;
		}
		return nb_players;
	}

	public void CheckSprite() {
		// If sprite breaking
		if (sprite_renderer.enabled) {
			AudioSource glass_sound = GetComponent<AudioSource>();
			if (glass_sound != null) {
				glass_sound.Play();
			}

			// Destroy
			if (activate_objects != null) {
				for (int i = 0; i < activate_objects.Length; ++i) {
					if (activate_objects[i] == null) continue;
					activate_objects[i].SetActive(true);
				}
			}

			if (destroy_objects != null) {
				for (int i = 0; i < destroy_objects.Length; ++i) {
					if (destroy_objects[i] == null) continue;
					Destroy(destroy_objects[i]);
				}
			}
			sprite_renderer.enabled = false;

			// Particles
			window_explosion.Play();

			// Sound fx
			Toolbox.soundbank.SendMessage("ChangeWindowSnapshot", ++nb_windows_broken, SendMessageOptions.DontRequireReceiver);
		}

		// Check ground life
		if (--current_ground_life == 0) {
			if (++state == 1) {
				ground_renderer.sprite = damaged1;
				ground_renderer.transform.localPosition = 
					new Vector3(ground_renderer.transform.localPosition.x, damaged1_y, 0);
			}
			else if (state == 2) {
				ground_renderer.sprite = damaged2;
				ground_renderer.transform.localPosition = 
					new Vector3(ground_renderer.transform.localPosition.x, damaged2_y, 0);
			}

			current_ground_life = ground_life;
		}
	}
}
