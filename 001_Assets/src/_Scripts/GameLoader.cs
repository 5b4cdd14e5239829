/*
 * Drives the loading screen shown between scenes. It loads the scene named in the static
 * next_level additively, shows a localized loading label and a random tip, then merges the loading
 * scene's objects into the new scene. For the Menu it hands over the camera and removes itself
 * right away. For other scenes it shows a press-to-start prompt that matches the controller, waits
 * for the scene's _Game object and the start input, then calls InitStart on its GameManager and
 * destroys the loader. The static ready flag stays false while a load is in progress.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

public class GameLoader : MonoBehaviour {

	/// <summary>
	/// Set when a load begins; nothing here clears it.
	/// </summary>
	public static bool activated;

	public static bool ready = true;
	/// <summary>
	/// Scene to load, set before this loader starts; Start reads it once.
	/// </summary>
	public static string next_level = string.Empty;

	public Canvas main_canvas;
	public CanvasGroup loading_panel;
	public CanvasGroup skip_panel;
	public Text skip_text;
	public Text skip_text_outline;
	public Text loading_text;
	public Text tip_title;
	public Text tip_desc;
	public Image tip_image;
	public Image button1;
	public Text button_text;
	public Image button2;
	/// <summary>
	/// Tips that pair a localization key with a picture; the key also prefixes the tip's _DESC and
	/// _INPUT entries.
	/// </summary>
	public KeySprite[] images;

	[System.Serializable]
	public struct KeySprite {
		public string key;
		public Sprite sprite;
	}

	private Animator animator;
	private bool initialized;
	private GameManager game_manager;

	/// <summary>
	/// Index of the last tip shown. It is static so the next load can avoid repeating it.
	/// </summary>
	public static int last_tip = -1;

	private void Awake () {
		animator = GetComponent<Animator> ();
	}

	private void Start () {
		loading_text.text = string.Empty;
		tip_title.text = string.Empty;
		tip_desc.text = string.Empty;
		tip_image.enabled = false;
		button1.enabled = false;
		button_text.text = string.Empty;
		button2.enabled = false;

		if (Toolbox.Instance != null) {
			Toolbox.Instance.SetTextsActivation (false, false);
		}

		GameObject.Find ("LoadingCamera").GetComponentInChildren<Colorful.AnalogTV> ().enabled = Toolbox.display_crt;

		StartCoroutine (LoadNewScene (next_level));
	}

	private IEnumerator LoadNewScene (string level) {
		activated = true;
		ready = false;

		yield return null;
		
		AsyncOperation op = SceneManager.LoadSceneAsync (level, LoadSceneMode.Additive);
		// While activation is held back, Unity stops the load at 0.9 progress. Activation is
		// allowed once that point is reached, so the scene can finish and isDone turns true.
		op.allowSceneActivation = false;

		while (!op.isDone) {
			// Language data may not exist in the first frames, so the label and the tip are filled
			// the first time it does.
			if (!initialized && Toolbox.language != null) {
				initialized = true;
				loading_text.text = Toolbox.language.GetData ("LOADING");
				GetRandomTip ();
			}
			yield return null;
			if (op.progress >= 0.9f && !op.allowSceneActivation) {
				op.allowSceneActivation = true;
			}
		}
		// Moves every object of the Loading scene into the loaded level, so the loader lives on
		// inside that scene.
		SceneManager.MergeScenes (SceneManager.GetSceneByName ("Loading"), SceneManager.GetSceneByName (level));

		yield return new WaitForEndOfFrame ();

		// The menu needs no start prompt, so the loader camera is swapped for the scene's main
		// camera and the loader is removed at once.
		if (next_level == "Menu" || GameManager.current_scene == "Menu") {
			Destroy (GameObject.Find ("LoadingCamera"));
			main_canvas.worldCamera = Camera.main;
			ready = true;
			Destroy (GameObject.Find ("_Loader"));
			yield break;
		}

		// Sony pads show the Options wording; any other input shows the Start wording.
		if (Toolbox.icon_bank.input_category == Iconbank.Category.SONY) {
			skip_text.text = Toolbox.language.GetData ("PRESS_OPTIONS").ToUpper ();
			skip_text_outline.text = Toolbox.language.GetData ("PRESS_OPTIONS").ToUpper ();
		} else {
			skip_text.text = Toolbox.language.GetData ("PRESS_START").ToUpper ();
			skip_text_outline.text = Toolbox.language.GetData ("PRESS_START").ToUpper ();
		}
		animator.enabled = true;

		yield return new WaitForSeconds (0.25f);
		skip_panel.GetComponent<Animator> ().enabled = true;
		skip_panel.GetComponent<Animator> ().Play ("Ready", -1, 0);

		yield return new WaitForSeconds (0.25f);
		GetComponent<AudioSource>().Play ();

		GameObject game = null;
		// Polls each frame until the level's _Game object exists.
		while (game == null) {
			game = GameObject.Find ("_Game");
			if (game != null) {
				game_manager = game.GetComponent<GameManager> ();
			} else {
				yield return null;
			}
		}

		Destroy (GameObject.Find ("LoadingCamera"));
		yield return new WaitForEndOfFrame ();
		main_canvas.worldCamera = Camera.main;

		// Waits here until the player presses start or Return; ready stays false until then.
		while (!GameManager.IsStartPressed () && !Input.GetKeyDown (KeyCode.Return)) {
			yield return null;
		}

		ready = true;

		game_manager.InitStart ();

		Destroy (GameObject.Find ("_Loader"));
	}

	private void GetRandomTip () {
		int size = images.Length;
		// Early levels draw only from the first six tips.
		if (next_level == "Tutorial" || next_level == "Level 0-1" || next_level == "Level 1-1") {
			size = 6;
		}
		int rand = Random.Range (0, size);
		// Rerolls up to ten times to avoid the last tip. If every roll matches, the same tip is
		// shown again and last_tip stays as it was.
		for (int i = 0; i < 10; i++) {
			if (rand != last_tip) {
				last_tip = rand;
				break;
			} else {
				rand = Random.Range (0, size);
			}
		}
		KeySprite sprite = images [rand];
		tip_title.text = Toolbox.RemoveDiacritics (Toolbox.language.GetData (sprite.key));
		tip_desc.text = Toolbox.language.GetData (sprite.key + "_DESC");

		string icon_string = Toolbox.language.GetData (sprite.key + "_INPUT");
		// An _INPUT entry lists the buttons to draw beside the tip.
		if (icon_string != string.Empty) {
			CheckIcons (icon_string);
		}

		tip_image.sprite = sprite.sprite;
		tip_image.enabled = true;
		tip_image.SetNativeSize ();
	}

	/// <summary>
	/// Reads up to three bracketed tokens from the input string. Each pass takes the text between
	/// the first '[' and the first ']', then drops everything up to and including that ']'. A '+'
	/// token replaces the default two-space joining text, and any other token is mapped to a button
	/// name whose icon goes into button1, then button2. For "[A][+][B]", A fills button1, the text
	/// becomes " + ", and B fills button2.
	/// </summary>
	private void CheckIcons (string s) {
		int index = 0;
		button_text.text = "  ";
		for (int i = 0; i < 3; i++) {
			int start_index = s.IndexOf ("[");
			if (start_index == -1) {
				return;
			}
			string key = s.Substring (start_index + 1, s.IndexOf (']') - start_index - 1);

			if (key == "+") {
				button_text.text = " + ";
			} else {
				string name = GameManager.GetButtonName (key, 1, false);

				if (index == 0) {
					button1.sprite = Toolbox.icon_bank.GetIcon (name, Iconbank.Category.NONE, 1);
					button1.enabled = true;
					button1.SetNativeSize ();
				} else if (index == 1) {
					button2.sprite = Toolbox.icon_bank.GetIcon (name, Iconbank.Category.NONE, 1);
					button2.enabled = true;
					button2.SetNativeSize ();
				}
				index++;
			}

			s = s.Substring (s.IndexOf (']') + 1);
		}
		s = s.Replace ("# ", "#");
	}
}
