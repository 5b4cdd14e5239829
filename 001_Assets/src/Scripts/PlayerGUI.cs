using UnityEngine;
using UnityEngine.UI;
using System.Collections;

// The life gauge and the portrait of a player in the HUD ("Player{n}UI"): "Background/Life" is the gauge (scaled along x by the life left),
// "Background/Avatar" the portrait (Animator floats named after the characters, bools Berserk, Dead and Poison).
public class PlayerGUI : MonoBehaviour {
	public Color life_color = new Color(0.8f, 0f, 0f, 1f);
	public Color berserk_color = Color.white;
	public float berserk_flash_time = 0.1f;
	public int berserk_flash_count = 3;

	[HideInInspector] public float life_ratio = 1f;
	[HideInInspector] public bool berserk, dead, poisoned;

	private RectTransform background, life_bar;
	private Image life_image;
	private Animator avatar;
	private bool flash;

	void Awake () {
		background = transform.FindChild("Background").GetComponent<RectTransform>();
		life_bar = background.FindChild("Life").GetComponent<RectTransform>();
		life_image = life_bar.GetComponent<Image>();
		avatar = background.FindChild("Avatar").GetComponent<Animator>();
	}

	public void Init (Character.Name char_name, int controller) {
		// the HUDs of the players side by side, as their selection panels (PlayerSelection.Init)
		if (controller == 2) {
			background.anchorMax = background.anchorMin = new Vector2(0.22f, 1f);
		} else if (controller == 3) {
			background.anchorMax = background.anchorMin = new Vector2(0.54f, 1f);
		} else if (controller == 4) {
			background.anchorMax = background.anchorMin = new Vector2(0.76f, 1f);
		}
		for (Character.Name n = Character.Name.SERGEI; n <= Character.Name.BORIS; ++n) {
			avatar.SetFloat(n.ToString(), n == char_name ? 1f : 0f);
		}
		berserk = flash = false;
		avatar.SetBool("Berserk", false);
		SetDeath(false);
		SetPoison(false);
	}

	public void Refresh (float current_life, float life) {
		life_ratio = current_life > 0f && life > 0f ? Mathf.Min(current_life / life, 1f) : 0f;
		life_bar.localScale = new Vector3(life_ratio, 1f, 1f);
		life_image.color = flash ? berserk_color : (poisoned ? Global.poison_color : life_color);
	}

	public IEnumerator SetBerserk (bool active) {
		berserk = active;
		avatar.SetBool("Berserk", active);
		flash = false;
		// the gauge flashes as the drug kicks in
		for (int i = 0; active && berserk && i < berserk_flash_count * 2; ++i) {
			flash = i % 2 == 0;
			yield return new WaitForSeconds(berserk_flash_time);
		}
		flash = false;
	}

	public void SetDeath (bool dead) {
		this.dead = dead;
		avatar.SetBool("Dead", dead);
	}

	public void SetPoison (bool poisoned) {
		this.poisoned = poisoned;
		avatar.SetBool("Poison", poisoned);
	}
}
