/*
 * Runs one player's panel in the pre-match selection menu as a small state machine, polled each
 * frame from that player's Rewired controller. The player picks a character, then a syringe type,
 * and then a confirm card waits for Start. Confirming steps forward, and Grab or Escape steps
 * back; stepping back from the first stage cancels the panel. Init must run first because it sets
 * the controller and clears every stage flag, and the menu then reads ready, cancelled, GetIndex
 * and GetSyringue.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerSelection : MonoBehaviour
{
	[HideInInspector]
	public bool ready = false; [HideInInspector] public bool cancelled = false;

	public Sprite[] players, syringues, syringues_gold,
		syringue_models, syringue_models_gold;

	// Private
	private int controller;
	/// <summary>
	/// Latch that lets a held stick or button move the selection only one step; it is cleared only
	/// after input returns to neutral.
	/// </summary>
	private bool moved;

	private string[] names;
	/// <summary>
	/// Enum values in declaration order, so an index here matches Syringue.GetSyringeIndex and the
	/// order of the syringe sprite arrays.
	/// </summary>
	Syringue.Type[] available_syringues = System.Enum.GetValues(typeof(Syringue.Type)) as Syringue.Type[];
	private int current_index, current_syringue_index;

	private RectTransform background; private Image player_selection, syringue_selection; private Text syringue_text;
	private GameObject confirm;

	/// <summary>
	/// Both false means choosing a character, only player_selected true means choosing a syringe,
	/// and both true means the confirm card is shown.
	/// </summary>
	private bool player_selected, syringue_selected;

	private CanvasGroup canvas_group;


	private void Awake()
	{
		background = GetComponent<RectTransform>();

		player_selection = transform.FindChild("Player").GetComponent<Image>();
		syringue_selection = transform.FindChild("Syringue").GetComponent<Image>();
		syringue_text = transform.FindChild("Syringue").FindChild("SyringueText").GetComponent<Text>();
		confirm = transform.Find("Confirm").gameObject;

		canvas_group = GetComponent<CanvasGroup>();
	}

	/// <summary>
	/// Anchors place panels 2, 3 and 4 at fixed points along the top edge; any other num keeps the
	/// anchors set on the object.
	/// </summary>
	public void Init(int num, int index, GameObject player_prefab)
	{
		controller = num;
		player_selected = false; syringue_selected = false; ready = false; cancelled = false;

		player_selection.gameObject.SetActive(true);
		syringue_selection.gameObject.SetActive(false);
		syringue_text.gameObject.SetActive(false);
		confirm.SetActive(false);

		SetPlayerIndex(index); SetSyringueIndex(0);

		if (num == 2)
			background.anchorMax = background.anchorMin = new Vector2(0.22f, 1.0f);
		else if (num == 3)
			background.anchorMax = background.anchorMin = new Vector2(0.54f, 1.0f);
		else if (num == 4)
			background.anchorMax = background.anchorMin = new Vector2(0.76f, 1.0f);

		canvas_group.alpha = 1.0f;
	}


	void Update()
	{
		// Controller 0 and a panel that is already ready take no input, and no panel takes input
		// during a player wait, a fatality or a scene transition.
		if (controller == 0 || ready || GameManager.IsPlayerWaiting() ||
			GameManager.IsPlayingFatality() || GameManager.scene_transition)
			return;

		// This branch is checked first so that Start on the confirm card finishes selection; Jump
		// or Punch on that card reach the next branch but change nothing.
		if (syringue_selected && GameManager.rewired_players[controller].GetButtonDown("Start"))
		{
			ready = true;
			canvas_group.alpha = 0.0f;
		}
		else if (GameManager.rewired_players[controller].GetButtonDown("Jump") ||
			 GameManager.rewired_players[controller].GetButtonDown("Punch") ||
			 GameManager.rewired_players[controller].GetButtonDown("Start"))
		{
			if (!player_selected)
			{
				player_selection.gameObject.SetActive(false);
				syringue_selection.gameObject.SetActive(true);
				syringue_text.gameObject.SetActive(true);

				player_selected = true;
			}
			else if (!syringue_selected)
			{
				syringue_selection.gameObject.SetActive(false);
				syringue_text.gameObject.SetActive(false);

				confirm.SetActive(true);
				// The name is both the label text and the Animator float to raise: all four
				// character floats are zeroed and only the chosen one is set to 1.
				string name_selected = GameManager.GetCharacterName(current_index)
					.ToString();
				Animator anim = confirm.transform.Find("Avatar").GetComponent<Animator>();
				anim.SetBool("Init", true);
				anim.SetFloat(Character.Name.SERGEI.ToString(), 0.0f);
				anim.SetFloat(Character.Name.IVAN.ToString(), 0.0f);
				anim.SetFloat(Character.Name.NATASHA.ToString(), 0.0f);
				anim.SetFloat(Character.Name.BORIS.ToString(), 0.0f);
				anim.SetFloat(name_selected, 1.0f);
				confirm.transform.Find("Name").GetComponent<Text>().text = name_selected;
                confirm.transform.Find("Syringue").GetComponent<Image>().sprite =
                    Toolbox.IsUnlockedSyringeDisplay(Syringue.Display.GOLDEN) ?
                    syringue_models_gold[current_syringue_index] : syringue_models[current_syringue_index];
                confirm.transform.Find("ConfirmText").GetComponent<Text>().text = Toolbox.language.GetData("PRESS_START")
                    .ToUpper();

				syringue_selected = true;
			}
		}
		else if (GameManager.rewired_players[controller].GetButtonDown("Grab") || Input.GetKeyDown(KeyCode.Escape))
		{
			if (syringue_selected)
			{
				syringue_selection.gameObject.SetActive(true);
				syringue_text.gameObject.SetActive(true);

				confirm.SetActive(false);

				syringue_selected = false;
			}
			else if (player_selected)
			{
				player_selection.gameObject.SetActive(true);
				syringue_selection.gameObject.SetActive(false);
				syringue_text.gameObject.SetActive(false);

				player_selected = false;
			}
			else
			{
				// Backing out of the first stage sets cancelled as well as ready, which tells a
				// withdrawal apart from a finished choice.
				ready = true;
				cancelled = true;
				canvas_group.alpha = 0.0f;
			}
		}
		else
		{
			if (!player_selected)
			{
				if (GameManager.rewired_players[controller].GetAxis("Horizontal") > 0.1f ||
					GameManager.rewired_players[controller].GetAxis("Horizontal") < -0.1f ||
					GameManager.rewired_players[controller].GetButtonDown("Left") ||
					GameManager.rewired_players[controller].GetButtonDown("Right"))
				{
					// This return leaves Update entirely; moved is cleared only in a frame with no
					// tilt beyond 0.1 and no Left or Right press.
					if (moved)
						return;
					
					int index = current_index;
					if (GameManager.rewired_players[controller].GetAxis("Horizontal") > 0.1f ||
						GameManager.rewired_players[controller].GetButtonDown("Right"))
					{
						index = GameManager.GetNextFreePlayer(current_index);
					}
					else
					{
						index = GameManager.GetPreviousFreePlayer(current_index);
					}
					GameManager.PreselectFreePlayer(current_index, index);
					SetPlayerIndex(index);

					moved = true;
				}
				else
				{
					if (moved)
						moved = false;
				}
			}
			else if (!syringue_selected)
			{
				if (GameManager.rewired_players[controller].GetAxis("Horizontal") > 0.1f ||
					GameManager.rewired_players[controller].GetAxis("Horizontal") < -0.1f ||
					GameManager.rewired_players[controller].GetButtonDown("Left") ||
					GameManager.rewired_players[controller].GetButtonDown("Right"))
				{
					if (moved)
						return;

					int index = current_syringue_index;
					if (GameManager.rewired_players[controller].GetAxis("Horizontal") > 0.1f ||
						GameManager.rewired_players[controller].GetButtonDown("Right"))
					{
						// The index wraps and skips locked types: with eleven types, moving right
						// from 10 goes to 0, then on to 1 and beyond until an unlocked type is
						// reached.
						if (++index >= available_syringues.Length) index = 0;
						while (!Toolbox.IsUnlockedSyringue(available_syringues[index]))
							if (++index >= available_syringues.Length) index = 0;
					}
					else
					{
						if (--index < 0) index = available_syringues.Length - 1;
						while (!Toolbox.IsUnlockedSyringue(available_syringues[index]))
							if (--index < 0) index = available_syringues.Length - 1;
					}
					SetSyringueIndex(index);

					moved = true;
				}
				else
				{
					if (moved)
						moved = false;
				}
			}
		}
	}


	public int GetIndex()
	{
		return current_index;
	}

	public Syringue.Type GetSyringue()
	{
		return available_syringues[current_syringue_index];
	}


	private void SetPlayerIndex(int index)
	{
		current_index = index;
		player_selection.sprite = players[current_index];
	}

	private void SetSyringueIndex(int index)
	{
		current_syringue_index = index;
		// The golden sprite set replaces the default one once that display is unlocked; the label
		// key is built from the type name, e.g. SYRINGE_PURPLE_RAIN.
		syringue_selection.sprite = Toolbox.IsUnlockedSyringeDisplay(Syringue.Display.GOLDEN) ? syringues_gold[current_syringue_index] : syringues[current_syringue_index];
		syringue_text.text = Toolbox.language.GetData("SYRINGE_" + GetSyringue().ToString());
	}
}
