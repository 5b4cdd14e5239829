/*
 * Runs the whole main menu as one Unity component: a title screen, a carousel of game modes, level
 * and difficulty pickers, four-slot fighter and syringe selection with bots, leaderboards,
 * achievement pages, options, credits and keyboard remapping. Each frame, Update polls the Rewired
 * players and the keyboard, moves the EventSystem selection by hand, and branches on which panel
 * object is selected. Animator triggers on this object switch panels, and the panel methods then
 * set the EventSystem selection that Update branches on. A shared transition direction and
 * transition_time, where 1 means idle, pace carousel slides, level switches, page turns and
 * held-input repeat. LaunchGame stores the chosen mode and level in static fields before loading a
 * scene, so that Start and WaitInitialization reopen level selection at the same place when the
 * menu scene starts again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// A MonoBehaviour, so its public fields are assigned in the Unity inspector. Most of them are
/// panel roots, arrow objects or Text labels that Update compares against the EventSystem
/// selection.
/// </summary>
public class Menu : MonoBehaviour {

	/// <summary>
	/// The ToString names of these values are built into leaderboard and best-score keys, for
	/// example "STORY_3_SCORE" or "SURVIVAL_0_KILLS".
	/// </summary>
	public enum Mode {
		NONE,
		STORY,
		PVP,
		SURVIVAL,
		CHALLENGES,
		RANDOM
	}
	/// <summary>
	/// Static, so it outlives a scene load. LaunchGame sets it just before loading a level. When
	/// the menu starts again, any value other than NONE makes Start run WaitInitialization, which
	/// resets it to NONE once it has been used.
	/// </summary>
	public static Mode current_mode;
	/// <summary>
	/// Level index within current_mode. Like current_mode, it is written by LaunchGame and read
	/// back by WaitInitialization.
	/// </summary>
	public static int current_level_index;

	public GameObject splash_screen;

	public EventSystem event_system;
	/// <summary>
	/// A copy of the EventSystem selection, refreshed each frame only while the event system is
	/// enabled. It keeps its last value while LaunchLevel has the event system disabled.
	/// </summary>
	private GameObject selected_object;

	// Main panel
	public Image menu_background;
	public Text text_press_start;
	public Text text_leaderboard;
	public Text text_achievements;
	public Text text_options;
	public Text text_credits;
	public Text text_quit;

	// Leaderboard panel
	public Text text_leaderboard_story;
	public Text text_leaderboard_survival;
	public Text text_leaderboards_title;
	public Text text_leaderboards_subtitle;
	public Text text_leaderboards_rank;
	public Text text_leaderboards_name;
	public Text text_leaderboards_switch_sort;
	public Text text_leaderboards_sort;
	public Text text_leaderboards_switch_type;
	public Text text_leaderboards_type;

	// Achievements panel
	public Text text_achievements_title;

	// Options panel
	public Text text_controls;
	public Text text_language;
	public Text text_sfx;
	public Text text_music;
	public Text text_fullscreen;
	public Text text_resolution;
	public Text text_gamma;
	public Text text_hints;
	public Text text_display;

	// Mode panel
	public Text text_local;
	public Text text_host;
	public Text text_join_game;
	public Text text_join_friend;
	public Text text_select_your;

	// Level panel
	public Text text_level;
	public Text text_level_name;
	public Text text_difficulty;
	public CanvasGroup canvas_group_score_separator;
	public Text text_best_score;
	public Text text_best_score_value;
	public Text text_best_time;
	public Text text_best_time_value;
	public Text text_rank_score;
	public Text text_rank_score_value;
	public Text text_rank_time;
	public Text text_rank_time_value;
	public Text text_level_back;

	// Player panel
	public Text text_player_back;
	public Text[] text_player_ready;
	public Text text_select_your2;
	public Text text_fighter;
	public Text text_friendly_fire;
	public Text text_ff;

	/// <summary>
	/// While false, the next Update fills every localized label and option value and then sets it
	/// to true. SwitchOptions clears it after a language change so that all texts are rebuilt in
	/// the new language.
	/// </summary>
	private bool initialized = false;

	// Main
	public GameObject start;
	public GameObject main;
	public GameObject modes;
	public GameObject mode_titles;
	public GameObject party_selection;
	public GameObject options;
	public GameObject controls;
	public Image controls_panel_image;
	public Sprite[] xbox_controls_panel_sprites;
	public Sprite[] sony_controls_panel_sprites;
	public GameObject language;
	public GameObject sfx;
	public GameObject music;
	public GameObject fullscreen;
	public GameObject resolution;
	public GameObject gamma;
	public GameObject hints;
	public GameObject display;
	public GameObject levels;
	public GameObject levels_story;
	public GameObject levels_versus;
	public GameObject levels_survival;
	public GameObject levels_challenge;
	public GameObject players;
	public GameObject challenges;
	public GameObject leaderboards;
	public GameObject leaderboard_jump_to_top;
	public GameObject leaderboard_loading;
	public GameObject leaderboard_content;
	public GameObject leaderboard_prefab;
	public GameObject achievements;
	public GameObject achievement_prefab;
	public GameObject credits;
	public GameObject difficulty_panel;
	public GameObject left_arrow;
	public GameObject right_arrow;
	public GameObject levels_left_arrow;
	public GameObject levels_right_arrow;
	public GameObject difficulty_up_arrow;
	public GameObject difficulty_down_arrow;
	public GameObject leaderboards_left_arrow;
	public GameObject leaderboards_right_arrow;
	public GameObject leaderboards_top_arrow;
	public GameObject leaderboards_bottom_arrow;
	public GameObject achievements_left_arrow;
	public GameObject achievements_right_arrow;
    public Text mode_title;
    public Text mode_subtitle;
    public Image level_background;
    public Text text_input_mapping_title;
	public Text text_input_player1;
	public Text text_input_player2;
	public Text text_label_start;
	public Text text_input_start;
	public Text text_input2_start;
	public Text text_label_select;
	public Text text_input_select;
	public Text text_input2_select;
	public Text text_label_up;
	public Text text_input_up;
	public Text text_input2_up;
	public Text text_label_down;
	public Text text_input_down;
	public Text text_input2_down;
	public Text text_label_left;
	public Text text_input_left;
	public Text text_input2_left;
	public Text text_label_right;
	public Text text_input_right;
	public Text text_input2_right;
	public Text text_label_jump;
	public Text text_input_jump;
	public Text text_input2_jump;
	public Text text_label_grab;
	public Text text_input_grab;
	public Text text_input2_grab;
	public Text text_label_punch;
	public Text text_input_punch;
	public Text text_input2_punch;
	public Text text_label_kick;
	public Text text_input_kick;
	public Text text_input2_kick;
	public Text text_label_sample;
	public Text text_input_sample;
	public Text text_input2_sample;
	public Text text_label_dash;
	public Text text_input_dash;
	public Text text_input2_dash;
	public Text text_label_life;
	public Text text_input_life;
	public Text text_input2_life;
	public Text text_label_berserk;
	public Text text_input_berserk;
	public Text text_input2_berserk;
	public Text text_input_restore;
	public RectTransform row_image;
	public Text text_input_mapping_back;
	public CanvasGroup ready_panel;
	public Text ready_text;
	public Text ready_text_outline;
	public GameObject loading_sprite;
	/// <summary>
	/// The mode cards in carousel order. The card at index half is the current mode, and
	/// SwitchGameMode rotates this list as the player scrolls.
	/// </summary>
	private List<GameObject> displayed_game_modes = new List<GameObject>();
	public GameObject[] game_modes;
	/// <summary>
	/// Floor of half the mode count. For five modes it is 2, so two cards sit to the left of the
	/// centre.
	/// </summary>
	private int half;
	/// <summary>
	/// Unbounded counter that SwitchGameMode adds to. Read it through GetGameModeIndex, which wraps
	/// it into the range of game_modes.
	/// </summary>
	private int game_index;
	private Mode leaderboard_mode = Mode.STORY;
	/// <summary>
	/// Level number of the board being viewed. STORY boards run from 1 to 8 and SURVIVAL boards
	/// from 0 to 9, with wrap-around in DoLeaderboardTransition.
	/// </summary>
	private int leaderboard_index = 1;
	/// <summary>
	/// The last part of a leaderboard name: "SCORE" or "TIME" for story, "SCORE" or "KILLS" for
	/// survival. It must match the names compared in UpdateLeaderboardDisplay.
	/// </summary>
	private string leaderboard_data_type = "SCORE";
	private GameLeaderboards.FilterType leaderboard_filter_type = GameLeaderboards.FilterType.GLOBAL;
	/// <summary>
	/// While true, the next data received for the current board jumps to the page that holds the
	/// player. It is cleared once that page is known, or when the player has no rank.
	/// </summary>
	private bool leaderboard_focus_on_player = true;
	/// <summary>
	/// Page size for leaderboard paging. Update's page-down check uses the literal 10, so the two
	/// values must stay equal.
	/// </summary>
	const int LEADERBOARD_ENTRIES_PER_PAGE = 10;
	/// <summary>
	/// Null while a board is loading. Update allows no paging until UpdateLeaderboardDisplay stores
	/// the received board here.
	/// </summary>
	private Leaderboard current_leaderboard = null;
	private int current_leaderboard_page;
	/// <summary>
	/// Direction of the running slide: -1, 0 or 1. It is reset to 0 by the transition code once
	/// transition_time reaches 1.
	/// </summary>
	private int transition = 0;
	/// <summary>
	/// Progress of the current slide or repeat delay. A value of 1 means idle, and many input
	/// checks require exactly 1f before acting.
	/// </summary>
	private float transition_time = 1f;
	public float transition_speed = 3f;
	public float level_transition_speed = 5f;
	public float player_transition_speed = 5f;
	/// <summary>
	/// Per-slot input cooldowns on the player panel, from 1 down to 0. Slot 0 also paces difficulty
	/// and friendly-fire switching.
	/// </summary>
	private float[] selection_transitions = new float[4];
	private float selection_transition_speed = 5f;

	// Levels
	public GameObject[] game_levels;
	public Sprite[] game_levels_sprites_locked;
	public Sprite[] game_levels_sprites_unlocked;
	/// <summary>
	/// Index into game_levels and its sprite arrays. Index 0 is the story entry that LaunchGame
	/// maps to the "Tutorial" scene.
	/// </summary>
	private int game_level_index;
	public GameObject[] game_levels_versus;
	public Sprite[] game_levels_versus_sprites_locked;
	public Sprite[] game_levels_versus_sprites_unlocked;
	private int game_level_versus_index;
	public GameObject[] game_levels_survival;
	public Sprite[] game_levels_survival_sprites_locked;
	public Sprite[] game_levels_survival_sprites_unlocked;
	private int game_level_survival_index;
	public GameObject[] game_levels_challenge;
	private int game_level_challenge_index;

	private bool challenge_selection_displayed = false;
	/// <summary>
	/// Range 0 to 2, while Toolbox.difficulty stores the same choice as 1 to 3.
	/// </summary>
	private int game_difficulty_index = 1;

	// Players
	private bool player_selection_displayed = false;
	private bool friendly_fire = false;
	/// <summary>
	/// Count of joined slots, bots included, kept up to date by AddPlayer and RemovePlayer.
	/// Update's ready check counts its own local copy from players_index.
	/// </summary>
	private int nb_players = 0;
	/// <summary>
	/// 1-based slot of the bot being configured, or 0 when there is none. While it is set, only one
	/// human player steers that bot's selection.
	/// </summary>
	private int current_bot = 0;
	public GameObject[] game_players;
	/// <summary>
	/// Character index per slot, or -1 when the slot is empty. AddPlayer starts a slot at 0.
	/// </summary>
	private int[] players_index = new int[4] { -1, -1, -1, -1 };
	/// <summary>
	/// Character indices already confirmed by ValidatePlayer. SwitchPlayer skips these so that two
	/// slots cannot pick the same fighter.
	/// </summary>
	private List<int> players_taken = new List<int>();
	public Sprite[] syringue_locked_sprites;
	public Sprite[] syringue_sprites;
	public Sprite[] syringue_gold_sprites;
	/// <summary>
	/// True means that this slot does not block the start. Empty slots stay true, AddPlayer sets
	/// false, and ValidateSyringue sets true again.
	/// </summary>
	private bool[] ready = new bool[4] { true, true, true, true };
	/// <summary>
	/// Set to 1 for slots that hold a bot. RemovePlayer scans it to choose the next current_bot.
	/// </summary>
	private int[] bots_index = new int[4];
	private Character.Name[] character_names;
	private Syringue.Type[] syringue_types;

    // Achievements
    private int current_achievement_page;
    public Vector2[] achievement_positions;
    /// <summary>
    /// Each value is cast to GameAchievements.AchievementType. The order here is the order in which
    /// the cards appear across the achievement pages.
    /// </summary>
    private int[] achievements_order = new int[] {
		170, 180, 190, 200, 210, 220, 230, 240, 250, 260, 270, 280, 290, 300,
		80, 90, 100, 110, 120, 130, 140, 150, 160,
		310, 320, 330, 340,
		20, 30, 40,
		60, 70, 10
    };


    private Animator animator;
	private AudioManager audio_manager;
	private GameObject last_level_selected;
    private GameObject last_leaderboard_selected;
	private Transform leaderboard_selection_panel;
    private Mode mode;
	/// <summary>
	/// Set by the first LaunchGame call, so repeated Start presses during the half-second wait do
	/// not launch twice.
	/// </summary>
	private bool load_level = false;
	/// <summary>
	/// Remapping column being reassigned: 0 for the first keyboard column, 1 for the second.
	/// </summary>
	private int selected_map;
	/// <summary>
	/// While nonzero, the player number (1 to 4) offered for the keyboard column in selected_map.
	/// Update's first branch cycles it and confirms it.
	/// </summary>
	private int player_waiting;
	/// <summary>
	/// Remapping column of the action that is waiting for a key: 1 when the selected label sits
	/// under "Vertical3", otherwise 0.
	/// </summary>
	private int player_category_waiting;

	/// <summary>
	/// Caches the Animator and AudioManager on this object. Update, the panel methods and PlaySound
	/// use them without further lookups.
	/// </summary>
	void Awake() {
		animator = GetComponent<Animator>();
		audio_manager = GetComponent<AudioManager>();
	}
	
	/// <summary>
	/// Static, so only the first menu load in a session resets the static mode state. Later loads
	/// skip the splash screen.
	/// </summary>
	public static bool first_launch = true;
	
	// Use this for initialization
	void Start () {
        // On a later return to the menu, the splash is marked done and hidden at once, so Update
        // does not wait on it.
        if (first_launch) {
			ResetVariables();
			first_launch = false;
		} else {
			SplashScreen.done = true;
			splash_screen.SetActive(false);
		}

		// Both handlers are removed again in OnDestroy, so a destroyed menu is not called by later
		// Toolbox events.
		Toolbox.LeaderboardDataChangedEvent += UpdateLeaderboardDisplay;
		Toolbox.PlatformOnlineStatusChangedEvent += OnPlatformOnlineStatusChanged;

		// The story/survival sub-panel of the leaderboard entry. Children of it are recognised in
		// OnPlatformOnlineStatusChanged.
		leaderboard_selection_panel = transform.Find("Main/Modes/Leaderboards");

		GameManager.ResetVariables();
		initialized = false;

		// Initialize event system later
		event_system.sendNavigationEvents = false;
		foreach (Canvas canvas in GetComponentsInChildren<Canvas>()) {
			canvas.overrideSorting = true;
			canvas.sortingOrder = canvas.sortingOrder;
		}

		displayed_game_modes.Clear();
		// Builds the carousel with the current mode in the middle. For five modes, half is 2; the
		// loop adds 0,1,2, and the inserts put 3 and 4 in front, giving [3,4,0,1,2] with mode 0 at
		// index 2.
		half = (int)Mathf.Floor(game_modes.Length / 2f);
		for (int i = 0; i < game_modes.Length - half; i++) {
			displayed_game_modes.Add(game_modes[i]);
		}
		int index = 0;
		for (int i = game_modes.Length - half; i < game_modes.Length; i++) {
			displayed_game_modes.Insert(index++, game_modes[i]);
		}

		// A mode left by LaunchGame means the menu is being reopened after a game, so the level
		// panel is restored instead of the title screen.
		if (current_mode != Mode.NONE) {
			StartCoroutine(WaitInitialization());
		}

        // Volumes
        music_volume = (int)(Toolbox.music_volume * 10f);
		sound_volume = (int)(Toolbox.sound_volume * 10f);

		// Players
		for (int i = 1; i < 5; i++) {
			PlayerPrefs.DeleteKey(Global.string_player + i);
			PlayerPrefs.DeleteKey(Global.string_syringe + i);
			PlayerPrefs.DeleteKey(Global.string_bot + i);
		}

		Rewired.ReInput.ControllerConnectedEvent += OnControllerConnected;
		Rewired.ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;

		Toolbox.CheckAchievement(GameAchievements.AchievementType.TRUE_WARRIOR);
	}

	/// <summary>
	/// Unhooks the four static event handlers added in Start.
	/// </summary>
	void OnDestroy() {
		Toolbox.LeaderboardDataChangedEvent -= UpdateLeaderboardDisplay;
		Toolbox.PlatformOnlineStatusChangedEvent -= OnPlatformOnlineStatusChanged;

		Rewired.ReInput.ControllerConnectedEvent -= OnControllerConnected;
		Rewired.ReInput.ControllerPreDisconnectEvent -= OnControllerPreDisconnect;
	}

	/// <summary>
	/// Latch for held input: a move clears it, and it is set again only when every stick and
	/// direction key is back inside the dead zone. One push therefore moves once unless a repeat
	/// delay allows more.
	/// </summary>
	private bool axis_up = true;

	// Update is called once per frame
	void Update () {
		// Nothing is drawn or handled until the language data exists, because every label comes
		// from Toolbox.language.
		if (Toolbox.language == null) {
			return;
		}

		// Fills all labels once. The option values are read from Toolbox: volumes shown as
		// ceil(value*10), the resolution as width*height, and the switches as ON/OFF.
		if (!initialized) {
			initialized = true;
			text_press_start.text = Toolbox.language.GetData("MENU_PRESS_START").ToUpper();
			ready_text.text = Toolbox.language.GetData("PRESS_START").ToUpper();
			ready_text_outline.text = Toolbox.language.GetData("PRESS_START").ToUpper();

			UpdateLeaderboardMenuText();
			text_leaderboard_story.text = Toolbox.language.GetData("MENU_STORY");
			text_leaderboard_survival.text = Toolbox.language.GetData("MENU_SURVIVAL");

			text_achievements_title.text = text_achievements.text = Toolbox.language.GetData("MENU_ACHIEVEMENTS").ToUpper();
			text_options.text = Toolbox.language.GetData("MENU_OPTIONS").ToUpper();
			text_credits.text = Toolbox.language.GetData("MENU_CREDITS").ToUpper();
			text_quit.text = Toolbox.language.GetData("MENU_QUIT").ToUpper();

			text_controls.text = Toolbox.language.GetData("OPTIONS_CONTROLS");
			text_language.text = Toolbox.language.GetData("OPTIONS_LANGUAGE");
			text_sfx.text = Toolbox.language.GetData("OPTIONS_SFX");
			text_music.text = Toolbox.language.GetData("OPTIONS_MUSIC");
			text_fullscreen.text = Toolbox.language.GetData("OPTIONS_FULLSCREEN");
			text_resolution.text = Toolbox.language.GetData("OPTIONS_RESOLUTION");
			text_gamma.text = Toolbox.language.GetData("OPTIONS_GAMMA");
			text_hints.text = Toolbox.language.GetData("OPTIONS_HINTS");
			text_display.text = Toolbox.language.GetData("OPTIONS_DISPLAY");

			text_local.text = Toolbox.language.GetData("MENU_LOCAL").ToUpper();
			text_host.text = Toolbox.language.GetData("MENU_HOST").ToUpper();
			text_join_game.text = Toolbox.language.GetData("MENU_JOIN_GAME").ToUpper();
			text_join_friend.text = Toolbox.language.GetData("MENU_JOIN_FRIEND").ToUpper();
			text_select_your.text = Toolbox.language.GetData("MENU_SELECT_YOUR").ToUpper();
			text_level.text = Toolbox.language.GetData("MENU_LEVEL").ToUpper();
			text_best_score.text = Toolbox.language.GetData("MENU_BEST_SCORE").ToUpper();
			text_best_time.text = Toolbox.language.GetData("MENU_BEST_TIME").ToUpper();
			text_rank_score.text = Toolbox.language.GetData("MENU_RANK").ToUpper();
			text_rank_time.text = Toolbox.language.GetData("MENU_RANK").ToUpper();
			text_level_back.text = Toolbox.language.GetData("MENU_BACK").ToUpper() + " ";
			text_player_back.text = Toolbox.language.GetData("MENU_BACK").ToUpper() + " ";
			foreach (Text t in text_player_ready) {
				t.text = Toolbox.language.GetData("MENU_READY").ToUpper();
			}
			text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_0").ToUpper();
			text_difficulty.text = Toolbox.language.GetData("MENU_DIFFICULTY_1").ToUpper();
			text_select_your2.text = Toolbox.language.GetData("MENU_SELECT_YOUR").ToUpper();
			text_fighter.text = Toolbox.language.GetData("MENU_FIGHTER").ToUpper();
			text_friendly_fire.text = Toolbox.language.GetData("MENU_FRIENDLY_FIRE").ToUpper();
			friendly_fire = Toolbox.friendly_fire;

			((Text)language_panel.transform.FindChild("Value").GetComponent<Text>()).text = Toolbox.language.current.name;
			((Text)sfx_panel.transform.FindChild("Value").GetComponent<Text>()).text = ((int)System.Math.Ceiling(Toolbox.sound_volume * 10f)) + "";
			((Text)music_panel.transform.FindChild("Value").GetComponent<Text>()).text = ((int)System.Math.Ceiling(Toolbox.music_volume * 10f)) + "";
			((Text)fullscreen_panel.transform.FindChild("Switch").GetComponent<Text>()).text = Toolbox.fullscreen ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
			((Text)resolution_panel.transform.FindChild("Switch").GetComponent<Text>()).text = Toolbox.width + "*" + Toolbox.height;
			((Text)gamma_panel.transform.FindChild("Value").GetComponent<Text>()).text = Toolbox.gamma + "";
			((Text)hints_panel.transform.FindChild("Switch").GetComponent<Text>()).text = Toolbox.show_hints ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
			((Text)display_panel.transform.FindChild("Switch").GetComponent<Text>()).text = Toolbox.display_crt ? Toolbox.language.GetData("OPTIONS_DISPLAY_CRT").ToUpper() : Toolbox.language.GetData("OPTIONS_DISPLAY_STANDARD").ToUpper();

			// Player texts
			for (int i = 0; i < 4; i++) {
				GameObject player = game_players[i];
				((Text)player.transform.FindChild("PressA/PressAText").GetComponent<Text>()).text = Toolbox.language.GetData("PRESS");
					((Text)player.transform.FindChild("PressY/PressYText").GetComponent<Text>()).text = Toolbox.language.GetData("ADD_BOT");
			}

			// Converts the stored difficulty of 1 to 3 into the index of 0 to 2 and hides the
			// arrow that cannot be used at either end.
			game_difficulty_index = Toolbox.difficulty - 1;
			if (game_difficulty_index == 0) {
				difficulty_up_arrow.GetComponent<Image>().enabled = false;
			} else if (this.game_difficulty_index == 2) {
				difficulty_down_arrow.GetComponent<Image>().enabled = false;
			}
			text_difficulty.text = Toolbox.language.GetData("MENU_DIFFICULTY_" + game_difficulty_index).ToUpper();
		}

		// Until the splash screen finishes, no menu input is read.
		if (!SplashScreen.done) {
			return;
		}

		float delta = Time.deltaTime;
		// Title screen: Start or Return is accepted only in the Idle animation state, then the
		// title fades and the main panel opens. While the title is shown, no other input is
		// processed.
		if (start.activeSelf) {
			AnimatorStateInfo state = start.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
			if (state.IsName("Idle") && (GameManager.IsStartPressed() || Input.GetKeyDown(KeyCode.Return))) {
				FillTitles();
				animator.SetTrigger("Select");
				start.GetComponent<Animator>().SetTrigger("Disappear");
				PlaySound(Soundbank.validate_sound);
			} else if (!start.GetComponent<Animator>().enabled) {
				start.GetComponent<Animator>().enabled = true;
			}
			return;
		}

		// Debug unlock
		if (Toolbox.debug) {
			if (Input.GetKeyDown(KeyCode.F2)) {
				for (var i = 0; i < 10; i++) {
					Toolbox.UnlockSyringe(i);
				}
			} 
			
			if (Input.GetKeyDown(KeyCode.F3)) {
				for (var i = 1; i <= 8; i++) {
					Toolbox.UnlockLevel(i);
					Toolbox.UnlockVersusLevel(i);
					Toolbox.UnlockArenaLevel(i);
				}
				Toolbox.UnlockArenaLevel(9);
			}
		} else {
			if( Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.Space)) {
				if(Input.GetKeyDown(KeyCode.F10)) {
					for (var i = 0; i < 10; i++) {
						Toolbox.UnlockSyringe(i);
					}
				}
				else if(Input.GetKeyDown(KeyCode.F11)) {
					for (var i = 1; i <= 8; i++) {
						Toolbox.UnlockLevel(i);
						Toolbox.UnlockVersusLevel(i);
						Toolbox.UnlockArenaLevel(i);
					}
					Toolbox.UnlockArenaLevel(9);
				}
			}
		}

		// Set by SetMapping. The key press that ended a remap is dropped for one frame so it is
		// not read again as navigation.
		if (skip_next_frame) {
			skip_next_frame = false;
			return;
		}

		// Choosing which player a keyboard column belongs to: left and right cycle player_waiting
		// through 1 to 4 with wrap-around, and the label shows it as "< PLAYER n >". This branch
		// returns, so no other menu input runs.
		if (player_waiting != 0) {
			if (GameManager.rewired_players[1].GetAxis("Horizontal") > Global.joystick_cap_menu || GameManager.rewired_players[1].GetButton("Right") || Input.GetKey(KeyCode.RightArrow)) {
				if (axis_up) {
					axis_up = false;
					// A short repeat delay. transition_time is only read elsewhere here, so the
					// axis_up latch decides when the next step may happen.
					transition_time = 0.5f;
					if (++player_waiting > 4)
						player_waiting = 1;

					if (selected_map == 0) {
						text_input_player1.text = "< " + Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting + " >";
					} else if (selected_map == 1) {
						text_input_player2.text = "< " + Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting + " >";
					}

					PlaySound(Soundbank.navigate_sound);
				}
			} else if (GameManager.rewired_players[1].GetAxis("Horizontal") < -Global.joystick_cap_menu || GameManager.rewired_players[1].GetButton("Left") || Input.GetKey(KeyCode.LeftArrow)) {
				if (axis_up) {
					axis_up = false;
					if (--player_waiting < 1)
						player_waiting = 4;

					if (selected_map == 0) {
						text_input_player1.text = "< " + Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting + " >";
					} else if (selected_map == 1) {
						text_input_player2.text = "< " + Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting + " >";
					}

					PlaySound(Soundbank.navigate_sound);
				}
			}

			// Confirms the choice through Remapping.SwitchKeyboard, drops the arrows from the
			// label, and leaves this mode by resetting player_waiting to 0.
			if (GameManager.rewired_players[1].GetButtonDown("Start") || GameManager.rewired_players[1].GetButtonDown("Jump") || GameManager.rewired_players[1].GetButtonDown("Punch") || Input.GetKeyDown(KeyCode.Return)) {
				Remapping.SwitchKeyboard(selected_map, player_waiting, true);
				if (selected_map == 0) {
					text_input_player1.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting;
				} else if (selected_map == 1) {
					text_input_player2.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting;
				}

				player_waiting = 0;
				PlaySound(Soundbank.submit_light_sound);
			}

			// Sets axis_up again only when the first Rewired player's stick and direction buttons
			// and the arrow keys are all released.
			if (GameManager.rewired_players[1].GetAxis("Horizontal") < Global.joystick_cap_menu && GameManager.rewired_players[1].GetAxis("Horizontal") > -Global.joystick_cap_menu &&
				GameManager.rewired_players[1].GetAxis("Vertical") < Global.joystick_cap_menu && GameManager.rewired_players[1].GetAxis("Vertical") > -Global.joystick_cap_menu &&
				!GameManager.rewired_players[1].GetButton("Up") && !GameManager.rewired_players[1].GetButton("Down") && !GameManager.rewired_players[1].GetButton("Left") && !GameManager.rewired_players[1].GetButton("Right") &&
				!Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow)) {
				axis_up = true;
			}

			return;
		} else if (input_waiting != string.Empty) {
			if (Rewired.ReInput.controllers.Keyboard.PollForFirstKeyDown().keyboardKey != KeyCode.None) {
				SetMapping(Rewired.ReInput.controllers.Keyboard.PollForFirstKeyDown().keyboardKey.ToString());
			}
			return;
		} else if (event_system.currentSelectedGameObject != null) {
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            // Navigation and submit are blocked while a panel animation plays or a slide is
            // running, so a press cannot land on a half-shown panel.
            bool in_transition = state.IsName("ModeSelected") || state.IsName("LevelSelected") || state.IsName("BackFromLevels") || state.IsName("BackFromPlayers") ||
				(state.IsName("LeaderboardsSelected") && !selected_object == leaderboards) || (state.IsName("AchievementsSelected") && !selected_object == achievements) ||
				state.IsName("BackFromLeaderboards") || state.IsName("BackFromAchievements") || transition != 0;
			if(!in_transition) {
				if (axis_up && (GameManager.IsNextPressed() || GameManager.IsStartPressed() || Input.GetKeyDown(KeyCode.Return))) {
					// Submit is ignored on a locked story, versus or arena level, and on the
					// leaderboard entry while Toolbox reports no connection.
					if(selected_object == levels && ((GetGameModeIndex() == 0 && !Toolbox.IsUnlockedLevel(game_level_index)) || (GetGameModeIndex() == 1 && !Toolbox.IsUnlockedVersusLevel(game_level_versus_index)) || (GetGameModeIndex() == 2 && !Toolbox.IsUnlockedArenaLevel(game_level_survival_index))) ) {
					} else {
						if (selected_object == text_leaderboard.gameObject && !Toolbox.Instance.IsConnected()) {
						} else {
							// Sends a Submit event to the selected UI object, which runs the
							// handlers set up on that button.
							ExecuteEvents.Execute<ISubmitHandler>(event_system.currentSelectedGameObject, new AxisEventData(EventSystem.current), ExecuteEvents.submitHandler);
						}
					}
				} else if (transition_time == 1f && (GameManager.IsCancelPressed() || Input.GetKeyDown(KeyCode.Escape))) {
					ExecuteEvents.Execute<ICancelHandler>(event_system.currentSelectedGameObject, new AxisEventData(EventSystem.current), ExecuteEvents.cancelHandler);
				} else if (GameManager.IsDownPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.DownArrow)) {
					if (transition_time == 1f || axis_up) {
						Button button = event_system.currentSelectedGameObject.GetComponent<Button>();
						if (button != null) {
							if (button.navigation.selectOnDown != null) {
								button.navigation.selectOnDown.Select();
								if (button.navigation.selectOnDown.navigation.selectOnDown != null) {
									transition_time = 0.5f;
									axis_up = false;
								}
							}
						}
					}
				} else if (GameManager.IsUpPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.UpArrow)) {
					if (transition_time == 1f || axis_up) {
						Button button = event_system.currentSelectedGameObject.GetComponent<Button>();
						if (button != null) {
							if (button.navigation.selectOnUp != null) {
								button.navigation.selectOnUp.Select();
								if (button.navigation.selectOnUp.navigation.selectOnUp != null) {
									transition_time = 0.5f;
									axis_up = false;
								}
							}
						}
					}
				} else if (GameManager.IsRightPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.RightArrow)) {
					if (transition_time == 1f || axis_up) {
						Button button = event_system.currentSelectedGameObject.GetComponent<Button>();
						if (button != null) {
							if (button.navigation.selectOnRight != null) {
								button.navigation.selectOnRight.Select();
								transition_time = 0.5f;
								axis_up = false;
							}
						}
					}
				} else if (GameManager.IsLeftPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.LeftArrow)) {
					if (transition_time == 1f || axis_up) {
						Button button = event_system.currentSelectedGameObject.GetComponent<Button>();
						if (button != null) {
							if (button.navigation.selectOnLeft != null) {
								button.navigation.selectOnLeft.Select();
								transition_time = 0.5f;
								axis_up = false;
							}
						}
					}
				}
			}

			// Sets axis_up again only when all four Rewired players and the arrow keys are at
			// rest, so a stick held by any player blocks the next step.
			if (!axis_up && 
				GameManager.rewired_players[1].GetAxis("Horizontal") < Global.joystick_cap_menu && GameManager.rewired_players[1].GetAxis("Horizontal") > -Global.joystick_cap_menu &&
				GameManager.rewired_players[1].GetAxis("Vertical") < Global.joystick_cap_menu && GameManager.rewired_players[1].GetAxis("Vertical") > -Global.joystick_cap_menu &&
				!GameManager.rewired_players[1].GetButton("Up") && !GameManager.rewired_players[1].GetButton("Down") && !GameManager.rewired_players[1].GetButton("Left") && !GameManager.rewired_players[1].GetButton("Right") &&
				GameManager.rewired_players[2].GetAxis("Horizontal") < Global.joystick_cap_menu && GameManager.rewired_players[2].GetAxis("Horizontal") > -Global.joystick_cap_menu &&
				GameManager.rewired_players[2].GetAxis("Vertical") < Global.joystick_cap_menu && GameManager.rewired_players[2].GetAxis("Vertical") > -Global.joystick_cap_menu &&
				!GameManager.rewired_players[2].GetButton("Up") && !GameManager.rewired_players[2].GetButton("Down") && !GameManager.rewired_players[2].GetButton("Left") && !GameManager.rewired_players[2].GetButton("Right") &&
				GameManager.rewired_players[3].GetAxis("Horizontal") < Global.joystick_cap_menu && GameManager.rewired_players[3].GetAxis("Horizontal") > -Global.joystick_cap_menu &&
				GameManager.rewired_players[3].GetAxis("Vertical") < Global.joystick_cap_menu && GameManager.rewired_players[3].GetAxis("Vertical") > -Global.joystick_cap_menu &&
				!GameManager.rewired_players[3].GetButton("Up") && !GameManager.rewired_players[3].GetButton("Down") && !GameManager.rewired_players[3].GetButton("Left") && !GameManager.rewired_players[3].GetButton("Right") &&
				GameManager.rewired_players[4].GetAxis("Horizontal") < Global.joystick_cap_menu && GameManager.rewired_players[4].GetAxis("Horizontal") > -Global.joystick_cap_menu &&
				GameManager.rewired_players[4].GetAxis("Vertical") < Global.joystick_cap_menu && GameManager.rewired_players[4].GetAxis("Vertical") > -Global.joystick_cap_menu &&
				!GameManager.rewired_players[4].GetButton("Up") && !GameManager.rewired_players[4].GetButton("Down") && !GameManager.rewired_players[4].GetButton("Left") && !GameManager.rewired_players[4].GetButton("Right") &&
				!Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow)) {
				axis_up = true;
			}
		}

		// selected_object is updated only while the event system is enabled, so panel handling
		// keeps working on the last selection while it is disabled.
		if (event_system.enabled) {
			selected_object = event_system.currentSelectedGameObject;
		}

		// Mode carousel: the current card is kept in its Selected state, and left or right rotates
		// the carousel. Both directions are separate ifs, but axis_up is cleared by the first, and
		// SwitchGameMode sets a transition that ends this branch on later frames.
		if (selected_object == modes && transition == 0) {
			if(!mode_titles.activeSelf) {
				FillTitles();
			}
			if(!game_modes[GetGameModeIndex()].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Selected")) {
				game_modes[GetGameModeIndex()].GetComponent<Animator>().SetTrigger("Select");
				left_arrow.GetComponent<Animator>().SetTrigger("Hide");
				right_arrow.GetComponent<Animator>().SetTrigger("Hide");
			}
			if (axis_up) {
				if (GameManager.IsRightPressed(Global.joystick_cap_menu) || Input.GetKeyDown(KeyCode.RightArrow)) {
					axis_up = false;
					SwitchGameMode(1);
				} if (GameManager.IsLeftPressed(Global.joystick_cap_menu) || Input.GetKeyDown(KeyCode.LeftArrow)) {
					axis_up = false;
					SwitchGameMode(-1);
				}
			}
		} else if (selected_object == text_leaderboard.gameObject || selected_object == text_achievements.gameObject || selected_object == text_options.gameObject || selected_object == text_quit.gameObject) {
			if(!game_modes[GetGameModeIndex()].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
				game_modes[GetGameModeIndex()].GetComponent<Animator>().SetTrigger("Unselect");
				left_arrow.GetComponent<Animator>().SetTrigger("Hide");
				right_arrow.GetComponent<Animator>().SetTrigger("Hide");
			}
		} else if (selected_object == text_input_player2.gameObject ||
			selected_object == text_input2_start.gameObject ||
			selected_object == text_input2_select.gameObject ||
			selected_object == text_input2_up.gameObject ||
			selected_object == text_input2_down.gameObject ||
			selected_object == text_input2_left.gameObject ||
			selected_object == text_input2_right.gameObject ||
			selected_object == text_input2_jump.gameObject ||
			selected_object == text_input2_punch.gameObject ||
			selected_object == text_input2_kick.gameObject ||
			selected_object == text_input2_grab.gameObject ||
			selected_object == text_input2_sample.gameObject ||
			selected_object == text_input2_dash.gameObject ||
			selected_object == text_input2_life.gameObject ||
			selected_object == text_input2_berserk.gameObject ||
			selected_object == text_input_restore.gameObject) {
			if (transition == 0 && transition_time == 1f && (GameManager.IsRightPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.RightArrow))) {
				FillMoveList();
			}
		} else if (selected_object == controls_panel_image.gameObject && transition == 0 && transition_time == 1f && (GameManager.IsLeftPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.LeftArrow))) {
			CancelControlsPanel();
		} else if (selected_object == language || selected_object == controls || selected_object == sfx || selected_object == music || selected_object == fullscreen || selected_object == resolution || selected_object == gamma || selected_object == hints || selected_object == display) {
			if (transition == 0 && transition_time == 1f) {
				if (GameManager.IsRightPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.RightArrow)) {
					SwitchOptions(selected_object, 1);
				} else if (GameManager.IsLeftPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.LeftArrow)) {
					SwitchOptions(selected_object, -1);
				}

				// While windowed, the window size is re-read each frame and shown on the
				// resolution row.
				if (!Toolbox.fullscreen) {
					Toolbox.ResizeScreen();
					var resolution_text = (Text)resolution_panel.transform.FindChild("Switch").GetComponent<Text>();
					resolution_text.text = Toolbox.width + "*" + Toolbox.height;
				}
			}
		} else if (selected_object == levels && transition == 0) {
			if (GameManager.IsRightPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.RightArrow)) {
				if (SwitchLevel(1)) { 
					if (levels_left_arrow.GetComponent<Animator>().isInitialized) {
						levels_left_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
					}
					if (levels_right_arrow.GetComponent<Animator>().isInitialized) {
						levels_right_arrow.GetComponent<Animator>().SetTrigger("Select");
					}
				}
			}
			if (GameManager.IsLeftPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.LeftArrow)) {
				if (SwitchLevel(-1)) {
					if (levels_left_arrow.GetComponent<Animator>().isInitialized) {
						levels_left_arrow.GetComponent<Animator>().SetTrigger("Select");
					}
					if (levels_right_arrow.GetComponent<Animator>().isInitialized) {
						levels_right_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
					}
				}
			}

			// Difficulty is offered only for story mode. Up lowers the index and down raises it,
			// one step per cooldown of selection_transitions[0].
			if (selection_transitions[0] == 0f && GetGameModeIndex() == 0) {
				if (GameManager.IsUpPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.UpArrow)) {
					SwitchDifficulty(-1);
					selection_transitions[0] = 1f;
				} if (GameManager.IsDownPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.DownArrow)) {
					SwitchDifficulty(1);
					selection_transitions[0] = 1f;
				}
			} else {
				selection_transitions[0] -= delta * selection_transition_speed;
				if(selection_transitions[0] <= 0f) {
					selection_transitions[0] = 0f;
				}
			}
		} else if (selected_object == players) {
			if (player_selection_displayed) {
				// Escape leaves the player panel directly, using the same Back path as the Grab
				// button.
				if(transition_time == 1f && Input.GetKeyDown(KeyCode.Escape) && selected_object == players) {
					animator.SetTrigger("Back");
					PlaySound("Cancel");
					Back();
					return;
                }
				
				if(selection_transitions[0] == 0f) {
					if (GameManager.IsUpPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.UpArrow)) {
						SwitchFriendlyFire();
						selection_transitions[0] = 1f;
					} if (GameManager.IsDownPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.DownArrow)) {
						SwitchFriendlyFire();
						selection_transitions[0] = 1f;
					}
				}

                // Set when any slot acted this frame, so the Start press that confirmed a choice
                // does not also launch the game.
                bool skip = false;
				for (int i = 1; i <= 4; i++) {
					if (selection_transitions[i - 1] > 0f) {
						selection_transitions[i - 1] -= delta * selection_transition_speed;
						if (selection_transitions[i - 1] <= 0f) {
							selection_transitions[i - 1] = 0f;
						}
					}
					// Empty slot: Jump, Punch or Start joins it. Grab leaves the panel, but only
					// when no other slot is in use.
					if (players_index[i - 1] == -1) {
						if (GameManager.rewired_players[i].GetButtonDown("Jump") || GameManager.rewired_players[i].GetButtonDown("Punch") || GameManager.rewired_players[i].GetButtonDown("Start")) {
							AddPlayer(i);
                            skip = true;
						} else if (GameManager.rewired_players[i].GetButtonDown("Grab")) {
							bool is_somebody_else = false;
							for (int j = 1; j <= 4; j++) {
								if (i == j) {
									continue;
								}
								if (players_index[j - 1] != -1) {
									is_somebody_else = true;
									break;
								}
							}
							if (!is_somebody_else) {
								animator.SetTrigger("Back");
								PlaySound("Cancel");
								Back();
							}
						}
					} else {
						int player = i;
						// While a bot is being set up, player becomes the bot's slot and only the
						// lowest-numbered human slot that is not a bot gives the input. For
						// example, with a human in slot 2 and a bot in slot 3, only i == 2 steers
						// slot 3.
						if (current_bot > 0) {
							player = current_bot;

							int first_player = 1;
							for (int j = 0; j < 4; j++) {
								if (j == player - 1) {
									continue;
								}
								
								if (players_index[j] != -1 && PlayerPrefs.GetInt(Global.string_bot + (j+1), 0) == 0) { 
									first_player = j + 1;
									break;
								}
							}
							if (i > first_player || i < first_player) {
								continue;
							}
						}

						// Fighter or syringe browsing is allowed while the slot is not ready.
						// Whether syringues_index is -1 decides which of the two lists is browsed.
						if (players_index[player - 1] == -1 || !ready[player - 1]) {
							if (GameManager.rewired_players[i].GetAxis("Horizontal") > Global.joystick_cap_menu || GameManager.rewired_players[i].GetButton("Right")) {
								if (selection_transitions[player - 1] == 0f) {
									selection_transitions[player - 1] = 1f;
									if (syringues_index[player - 1] == -1) {
										SwitchPlayer(player, 1);
                                        skip = true;
									} else {
										SwitchSyringue(player, 1);
                                        skip = true;
									}
								}
							} else if (GameManager.rewired_players[i].GetAxis("Horizontal") < -Global.joystick_cap_menu || GameManager.rewired_players[i].GetButton("Left")) {
								if (selection_transitions[player - 1] == 0f) {
									selection_transitions[player - 1] = 1f;
									if (syringues_index[player - 1] == -1) {
										SwitchPlayer(player, -1);
                                        skip = true;
									} else {
										SwitchSyringue(player, -1);
                                        skip = true;
									}
								}
							}

							// Releasing the stick clears the cooldown at once, so quick repeated
							// taps each register.
							if (GameManager.rewired_players[i].GetAxis("Horizontal") > -Global.joystick_cap_menu && GameManager.rewired_players[i].GetAxis("Horizontal") < Global.joystick_cap_menu &&
								GameManager.rewired_players[i].GetAxis("Vertical") > -Global.joystick_cap_menu && GameManager.rewired_players[i].GetAxis("Vertical") < Global.joystick_cap_menu &&
								!GameManager.rewired_players[i].GetButton("Up") && !GameManager.rewired_players[i].GetButton("Down") && !GameManager.rewired_players[i].GetButton("Left") && !GameManager.rewired_players[i].GetButton("Right") && 
								!Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow)) {
								selection_transitions[player - 1] = 0f;
							}

							// Confirm moves the slot from fighter choice to syringe choice, or
							// from syringe choice to ready.
							if (GameManager.rewired_players[i].GetButtonDown("Jump") || GameManager.rewired_players[i].GetButtonDown("Punch") || GameManager.rewired_players[i].GetButtonDown("Start")) {
								if (syringues_index[player - 1] == -1) {
									ValidatePlayer(player);
                                    skip = true;
								} else {
									ValidateSyringue(player);
                                    skip = true;
								}
							}
						}

						// Grab steps the slot back one stage: ready to syringe, syringe to
						// fighter, fighter to empty. From an empty stage it leaves the panel when
						// no other slot is in use.
						if (GameManager.rewired_players[i].GetButtonDown("Grab")) {
							if (ready[player - 1]) {
								UnselectSyringue(player);
                                skip = true;
							} else if (syringues_index[player - 1] != -1) {
								UnselectPlayer(player);
                                skip = true;
							} else if (players_index[player - 1] != -1) {
								RemovePlayer(player);
                                skip = true;
							} else {
								bool is_somebody_else = false;
								for (int j = 1; j <= 4; j++) {
									if (i == j) {
										continue;
									}
									if (players_index[j - 1] != -1) {
										is_somebody_else = true;
										break;
									}
								}
								if (!is_somebody_else) {
									animator.SetTrigger("Back");
									PlaySound("Cancel");
									Back();
								}
							}
						}
					}
				}

				// Starting needs at least one confirmed fighter and every slot ready. Empty slots
				// count as ready because their flag stays true.
				bool all_ready = players_taken.Count > 0;
				if (all_ready) {
					foreach (bool r in ready) {
						if (!r) {
							all_ready = false;
							break;
						}
					}
				}
				
				int nb_players = 0;
				foreach (int p in players_index) {
					if (p != -1) {
						++nb_players;
					}
				}
				
				// Mode index 1 (versus) also needs two or more joined slots. The ready banner and
				// the add-bot prompt appear once and are hidden again when these conditions fail.
				if (all_ready && (GetGameModeIndex() != 1 || nb_players >= 2)) {
					if (ready_panel.alpha == 0f) {
						ready_panel.alpha = 1f;
						ready_panel.GetComponent<Animator>().Play("Ready", -1, 0f);
						if (this.nb_players < 4) {
							game_players[0].transform.FindChild("PressY").gameObject.SetActive(true);
						}
					}
					
					// Start launches the game. Special or Space adds a bot, but only while fewer
					// than four slots are filled.
					if (!skip) {
						if (GameManager.IsStartPressed() || Input.GetKeyDown(KeyCode.Return)) {
							StartCoroutine(LaunchGame());
						} else if (!skip && this.nb_players < 4) {
							if (GameManager.IsSpecialPressed() || Input.GetKeyDown(KeyCode.Space)) {
								AddBot();
							}
						}
					}
				} else if (ready_panel.alpha == 1f) {
					ready_panel.alpha = 0f;
				}
			}

		} else if (selected_object == challenges) {
			if (challenge_selection_displayed) {
				if (GameManager.IsStartPressed() || Input.GetKeyDown(KeyCode.Return)) {
					StartCoroutine(LaunchGame());
				}
			}
		} else if (selected_object == leaderboards && transition == 0 && transition_time == 1f) {
			if (GameManager.IsRightPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.RightArrow)) {
				leaderboards_left_arrow.GetComponent<CanvasGroup>().alpha = 0f;
				leaderboards_right_arrow.GetComponent<Animator>().SetTrigger("Select");
				SwitchLeaderboard(1);
			} else if (GameManager.IsLeftPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.LeftArrow)) {
				leaderboards_left_arrow.GetComponent<Animator>().SetTrigger("Select");
				leaderboards_right_arrow.GetComponent<CanvasGroup>().alpha = 0f;
				SwitchLeaderboard(-1);
			} else if (GameManager.IsButtonLeftPressed()) {
				SwitchFilter();
			} else if (GameManager.IsButtonRightPressed()) {
				SwitchType();
			}

			// Paging works only once a board has loaded. Setting transition_time to 0 blocks
			// further page input until Update brings it back to 1.
			if (current_leaderboard != null) {
				if (current_leaderboard_page > 0 && (GameManager.IsUpPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.UpArrow))) {
					current_leaderboard_page--;
					LoadLeaderboard();
					transition_time = 0f;
				} else if (((current_leaderboard_page + 1) * 10) < current_leaderboard.GetTotalEntryCount(leaderboard_filter_type) && (GameManager.IsDownPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.DownArrow))) {
					current_leaderboard_page++;
					LoadLeaderboard();
					transition_time = 0f;
				} else if (current_leaderboard_page != 0 && GameManager.IsSpecialPressed()) {
					current_leaderboard_page = 0;
					LoadLeaderboard();
					transition_time = 0f;
				}
			}
		} else if (selected_object == achievements && transition == 0) {
			if (GameManager.IsRightPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.RightArrow)) {
				if (SwitchAchievement(1)) {
					achievements_left_arrow.GetComponent<CanvasGroup>().alpha = 0f;
					achievements_right_arrow.GetComponent<Animator>().SetTrigger("Select");
				}
			}
			if (GameManager.IsLeftPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.LeftArrow)) {
				if (SwitchAchievement(-1)) {
					achievements_left_arrow.GetComponent<Animator>().SetTrigger("Select");
					achievements_right_arrow.GetComponent<CanvasGroup>().alpha = 0f;
				}
			}
		} else if (selected_object == credits && credits.GetComponent<Credits>().has_ended) {
			credits.GetComponent<Credits>().has_ended = false;
			animator.SetTrigger("Back");
		}

		// Advances the running slide at a speed set per panel. With the default speeds, a level
		// switch takes 0.2 s, a player-panel delay 0.2 s and other slides about 0.33 s.
		if (transition_time < 1f) {
			if(selected_object == levels) {
				transition_time += delta * level_transition_speed;
			}  else if(selected_object == players) {
				transition_time += delta * player_transition_speed;
			} else {
				transition_time += delta * transition_speed;
			}
			
			// At the end of a slide, the arrows are set to match the new position, and
			// transition_time is set to exactly 1 so the equality checks elsewhere pass.
			if (transition_time >= 1f) {
				if (selected_object == modes) {
					left_arrow.GetComponent<Animator>().Play("Idle", 0, 0f);
					right_arrow.GetComponent<Animator>().Play("Idle", 0, 0f);
					FillTitles();

					PlaySound(Soundbank.navigate_sound);
				} else if (selected_object == levels || selected_object == challenges) {
					int index = game_level_index;
					int size = game_levels.Length;
					if (GetGameModeIndex() == 1) {
						index = game_level_versus_index;
						size = game_levels_versus.Length;
					} else if (GetGameModeIndex() == 2) {
						index = game_level_survival_index;
						size = game_levels_survival.Length;
					} else if (GetGameModeIndex() == 3) {
						index = game_level_challenge_index;
						// For challenges, the last index for showing the right arrow is Length -
						// 2.
						size = game_levels_challenge.Length - 1;
					}

					if (index > 0) {
						levels_left_arrow.GetComponent<Animator>().Play("Idle", 0, 0f);
					} else {
						levels_left_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
					}
					if (index < (size - 1)) {
						levels_right_arrow.GetComponent<Animator>().Play("Idle", 0, 0f);
					} else {
						levels_right_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
					}

				} else if (selected_object == leaderboards) {
					leaderboards_left_arrow.GetComponent<CanvasGroup>().alpha = 1f;
					leaderboards_left_arrow.GetComponent<Animator>().Play("Idle", 0, 0f);
					leaderboards_right_arrow.GetComponent<CanvasGroup>().alpha = 1f;
					leaderboards_right_arrow.GetComponent<Animator>().Play("Idle", 0, 0f);
				} else if (selected_object == achievements) {
					achievements_left_arrow.GetComponent<CanvasGroup>().alpha = 1f;
					achievements_left_arrow.GetComponent<Animator>().Play("Idle", 0, 0f);
					achievements_right_arrow.GetComponent<CanvasGroup>().alpha = 1f;
					achievements_right_arrow.GetComponent<Animator>().Play("Idle", 0, 0f);
				}

				transition_time = 1f;
			}

			// Runs the panel's own slide step each frame. The level panel only needs transition
			// cleared once the slide is finished.
			if (selected_object == modes) {
				DoGameModeTransition();
			} else if (selected_object == levels) {
				if (transition_time == 1f) {
					transition = 0;
				}
			} else if (selected_object == leaderboards) {
				DoLeaderboardTransition();
			} else if (selected_object == achievements) {
				DoAchievementTransition();
			}
		}
	}

	/// <summary>
	/// Reopens level selection after returning from a game. The background is black while the
	/// carousel and level are rebuilt. The coroutine waits until Update has filled the localized
	/// texts, then waits for the splash before turning navigation events back on.
	/// </summary>
	private IEnumerator WaitInitialization() {
		menu_background.color = Color.black;
		start.SetActive(false);
		while (!initialized) {
			yield return new WaitForEndOfFrame();
		}

		animator.Play("LevelSelection");
		selected_object = levels;
		this.mode = current_mode;

		// Rotates the carousel to the mode that was played and forces transition_time to 1, so
		// DoGameModeTransition places the cards at once instead of sliding them.
		switch (current_mode) {
			case Mode.STORY:
				game_index = 0;
				game_level_index = current_level_index;
				game_levels[0].GetComponent<Animator>().Play("Hidden", 0, 1f);
				text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + game_level_index).ToUpper();
				break;

			case Mode.PVP:
				SwitchGameMode(1, true);
				transition_time = 1f;
				DoGameModeTransition();

				game_level_versus_index = current_level_index;
				game_levels_versus[0].GetComponent<Animator>().Play("Hidden", 0, 1f);
				game_levels_versus[(game_level_versus_index)].GetComponent<Animator>().SetTrigger("Appear");
				text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + game_level_versus_index).ToUpper();
				break;

			case Mode.SURVIVAL:
				SwitchGameMode(1, true);
				transition_time = 1f;
				DoGameModeTransition();

				game_level_survival_index = current_level_index;
				game_levels_survival[0].GetComponent<Animator>().Play("Hidden", 0, 1f);
				game_levels_survival[(game_level_survival_index)].GetComponent<Animator>().SetTrigger("Appear");
				text_level_name.text = game_level_survival_index + " " + Toolbox.language.GetData("UNLOCK_ARENA_" + (game_level_survival_index + 1)).ToUpper();
				break;

			case Mode.CHALLENGES:
				SwitchGameMode(-1, false);
				transition_time = 1f;
				DoGameModeTransition();

				game_level_challenge_index = current_level_index;
				game_levels_challenge[0].GetComponent<Animator>().Play("Hidden", 0, 1f);
				game_levels_challenge[(game_level_challenge_index)].GetComponent<Animator>().SetTrigger("Appear");
				text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + game_level_challenge_index).ToUpper();
				this.challenge_selection_displayed = true;
				break;
		}
		DisplayLevel();
		DisplayLevels(false);
		FillTitles();
		FillScore();
		event_system.SetSelectedGameObject(selected_object);

		// The stored mode has been used, so a later menu start shows the title screen.
		current_mode = Mode.NONE;

		yield return new WaitForEndOfFrame();

		menu_background.color = Color.white;

		while (!SplashScreen.done) {
			yield return new WaitForEndOfFrame();
		}
		
		event_system.sendNavigationEvents = true;

		yield return null;
	}

    /// <summary>
    /// Places each carousel card by lerping from offset (i - half + transition) to its final slot
    /// (i - half), times 1450 units. After a rotation to the right, the new centre card moves from
    /// x=1450 to 0. Card 0 is placed directly at its slot, since it may be the one that just
    /// wrapped around.
    /// </summary>
    void DoGameModeTransition() {
        for (int i = 0; i < displayed_game_modes.Count; i++) {
            GameObject mode = displayed_game_modes[i];
            if (i != 0) {
                mode.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(new Vector2((1450 * (i - half + transition)), 0), new Vector2((1450 * (i - half + transition) + (1450 * -transition)), 0), transition_time);
            } else {
                mode.GetComponent<RectTransform>().anchoredPosition = new Vector2((1450 * (i - half + transition) + (1450 * -transition)), 0);
            }
        }

        // When the slide ends, the new current card gets its Select trigger.
        if (transition_time == 1f) {
            transition = 0;
            game_modes[GetGameModeIndex()].GetComponent<Animator>().SetTrigger("Select");
        }
    }

	/// <summary>
	/// Unselects the current card, hides the titles, moves game_index by dir and rotates
	/// displayed_game_modes so that the centre card matches. With dir 1 the front card goes to the
	/// end; with dir -1 the last card goes to the front.
	/// </summary>
	void SwitchGameMode(int dir, bool play_sound = true) {
		for (int i = 0; i < 2; i++) {
			game_modes[GetGameModeIndex()].GetComponent<Animator>().ResetTrigger("Select");
			game_modes[GetGameModeIndex()].GetComponent<Animator>().SetTrigger("Unselect");
			mode_titles.GetComponent<CanvasGroup>().alpha = 0f;
			game_index += dir;
			transition = dir;
			transition_time = 0f;
			if (transition == 1) {
				GameObject first = displayed_game_modes[0];
				displayed_game_modes.RemoveAt(0);
				displayed_game_modes.Insert(game_modes.Length - 1, first);
			} else if (transition == -1) {
				GameObject last = displayed_game_modes[game_modes.Length - 1];
				displayed_game_modes.RemoveAt(game_modes.Length - 1);
				displayed_game_modes.Insert(0, last);
			}
		}
		// Just below 1, so Update's transition block runs on the next frame and finishes the slide
		// at once, placing the cards and refreshing the titles.
		transition_time = 0.9999f;
	}

    /// <summary>
    /// C# % keeps the sign, so negative counters are shifted up. With five modes, game_index -1
    /// gives -1 % 5 = -1, then 4.
    /// </summary>
    int GetGameModeIndex() {
        int index = game_index % game_modes.Length;
        if (index < 0) {
            index += game_modes.Length;
        }
        return index;
    }

    /// <summary>
    /// Shows the title and subtitle of the current mode. Index 4 uses the boss-rush texts, and
    /// other indices leave the texts unchanged.
    /// </summary>
    void FillTitles() {
        this.mode_titles.GetComponent<CanvasGroup>().alpha = 1f;
        switch (GetGameModeIndex()) {
		case 0:
			mode_title.text = Toolbox.language.GetData("MENU_STORY").ToUpper();
			mode_subtitle.text = Toolbox.language.GetData("MENU_STORY_SUB").ToUpper();
			break;
		case 1:
			mode_title.text = Toolbox.language.GetData("MENU_PVP").ToUpper();
			mode_subtitle.text = Toolbox.language.GetData("MENU_PVP_SUB").ToUpper();
			break;
		case 2:
			mode_title.text = Toolbox.language.GetData("MENU_SURVIVAL").ToUpper();
			mode_subtitle.text = Toolbox.language.GetData("MENU_SURVIVAL_SUB").ToUpper();
			break;
		case 3:
			mode_title.text = Toolbox.language.GetData("MENU_CHALLENGES").ToUpper();
			mode_subtitle.text = Toolbox.language.GetData("MENU_CHALLENGES_SUB").ToUpper();
			break;
		case 4:
			mode_title.text = Toolbox.language.GetData("MENU_BOSS_RUSH").ToUpper();
			mode_subtitle.text = Toolbox.language.GetData("MENU_BOSS_RUSH_SUB").ToUpper();
			break;
		}
	}

	/// <summary>
	/// Turns off the EventSystem so that no menu input is handled during loading. The
	/// Global.string_init preference is set to 1 before the load starts.
	/// </summary>
	void LaunchLevel(string level) {
		EventSystem.current.enabled = false;
		PlayerPrefs.SetInt(Global.string_init, 1);
		GameManager.LoadLevel(level, true);
	}

	/// <summary>
	/// Tidies up the panel being left before its selection is cleared. Arrow animators are stepped
	/// by one frame right after the trigger so the fade starts now. Leaving the player panel also
	/// resets every slot, bot and stored choice.
	/// </summary>
	public void Back() {
		if(event_system.currentSelectedGameObject == levels) {
			if(levels_left_arrow.GetComponent<Animator>().isActiveAndEnabled) {
				levels_left_arrow.GetComponent<Animator>().SetTrigger("Disappear");
				levels_left_arrow.GetComponent<Animator>().Update(Time.deltaTime);
			}
			if(levels_right_arrow.GetComponent<Animator>().isActiveAndEnabled) {
				levels_right_arrow.GetComponent<Animator>().SetTrigger("Disappear");
				levels_right_arrow.GetComponent<Animator>().Update(Time.deltaTime);
			}
			if (GetGameModeIndex() == 0) {
				game_levels[game_level_index].GetComponent<Animator>().SetTrigger("Disappear");
			} else if (GetGameModeIndex() == 1) {
				game_levels_versus[game_level_versus_index].GetComponent<Animator>().SetTrigger("Disappear");
			} else if (GetGameModeIndex() == 2) {
				game_levels_survival[game_level_survival_index].GetComponent<Animator>().SetTrigger("Disappear");
			}
		} else if(event_system.currentSelectedGameObject == challenges) {
			if(levels_left_arrow.GetComponent<Animator>().isActiveAndEnabled) {
				levels_left_arrow.GetComponent<Animator>().SetTrigger("Disappear");
				levels_left_arrow.GetComponent<Animator>().Update(Time.deltaTime);
			}
			if(levels_right_arrow.GetComponent<Animator>().isActiveAndEnabled) {
				levels_right_arrow.GetComponent<Animator>().SetTrigger("Disappear");
				levels_right_arrow.GetComponent<Animator>().Update(Time.deltaTime);
			}
			game_levels_challenge[game_level_challenge_index].GetComponent<Animator>().SetTrigger("Disappear");
		} else if (event_system.currentSelectedGameObject == players) {
			for (int i = 1; i < 5; i++) {
				PlayerPrefs.DeleteKey(Global.string_player + i);
				PlayerPrefs.DeleteKey(Global.string_syringe + i);
				PlayerPrefs.DeleteKey(Global.string_bot + i);
			}
			this.ready = new bool[4] {true, true, true, true};
			this.players_index = new int[4] {-1, -1, -1, -1};
			this.syringues_index = new int[4] {-1, -1, -1, -1};
			current_bot = 0;
			bots_index = new int[4];
			ready_panel.alpha = 0f;
		} else if(event_system.currentSelectedGameObject == leaderboards) {
			if(leaderboards_left_arrow.GetComponent<Animator>().isActiveAndEnabled) {
				leaderboards_left_arrow.GetComponent<Animator>().SetTrigger("Disappear");
				leaderboards_left_arrow.GetComponent<Animator>().Update(Time.deltaTime);
			}
			if(leaderboards_right_arrow.GetComponent<Animator>().isActiveAndEnabled) {
				leaderboards_right_arrow.GetComponent<Animator>().SetTrigger("Disappear");
				leaderboards_right_arrow.GetComponent<Animator>().Update(Time.deltaTime);
			}
		} else if(event_system.currentSelectedGameObject == achievements) { 
			if(achievements_left_arrow.GetComponent<Animator>().isActiveAndEnabled) {
				achievements_left_arrow.GetComponent<Animator>().SetTrigger("Disappear");
				achievements_left_arrow.GetComponent<Animator>().Update(Time.deltaTime);
			}
			if(achievements_right_arrow.GetComponent<Animator>().isActiveAndEnabled) {
				achievements_right_arrow.GetComponent<Animator>().SetTrigger("Disappear");
				achievements_right_arrow.GetComponent<Animator>().Update(Time.deltaTime);
			}
		}
		// With nothing selected, Update's navigation branch does nothing until a panel method
		// selects something again.
		event_system.SetSelectedGameObject(null);
	}

	public void Quit() {
		Application.Quit();
	}

	// ----------
	// MODE panel
	// ----------
	public void DisplayMain() {
		// Opens the main panel from the title screen: the current card appears and its two
		// neighbours are reset to their side positions. Each Animator is updated once so that the
		// change shows in the same frame.
		start.SetActive(false);
		FillTitles();
		left_arrow.SetActive(true);
		left_arrow.GetComponent<Animator>().SetTrigger("Appear");
		left_arrow.GetComponent<Animator>().Update(Time.deltaTime);
		right_arrow.SetActive(true);
		right_arrow.GetComponent<Animator>().SetTrigger("Appear");
		right_arrow.GetComponent<Animator>().Update(Time.deltaTime);
		game_modes[0].GetComponent<Animator>().SetTrigger("Appear");
		game_modes[0].GetComponent<Animator>().Update(Time.deltaTime);
        game_modes[1].GetComponent<Animator>().SetTrigger("ResetRight");
        game_modes[1].GetComponent<Animator>().Update(Time.deltaTime);
        game_modes[game_modes.Length - 1].GetComponent<Animator>().SetTrigger("ResetLeft");
        game_modes[game_modes.Length - 1].GetComponent<Animator>().Update(Time.deltaTime);
    }

	/// <summary>
	/// Gives focus to the mode carousel once the main panel is in place.
	/// </summary>
	public void EndDisplayMain() {	
		PlaySound(Soundbank.navigate_sound);
		event_system.SetSelectedGameObject(modes);
	}

    public void DisplayModeAndArrows() {
        left_arrow.GetComponent<Animator>().SetTrigger("Show");
        right_arrow.GetComponent<Animator>().SetTrigger("Show");
	}

	/// <summary>
	/// Only modes 0 and 2 react here. For both, SelectMode runs, because their index is 3 or less.
	/// </summary>
	public void DisplayParty() {
		if(GetGameModeIndex() == 0 || GetGameModeIndex() == 2) {
			if(GetGameModeIndex() <= 3) {
				animator.SetTrigger("Select");
				SelectMode();
			} else {
				this.party_selection.GetComponent<CanvasGroup>().alpha = 1f;
				left_arrow.GetComponent<Animator>().SetTrigger("Hide");
				right_arrow.GetComponent<Animator>().SetTrigger("Hide");
				event_system.SetSelectedGameObject(text_local.gameObject);
			}
		}	
	}
	
	/// <summary>
	/// Hides the party sub-panel and shows the carousel arrows again.
	/// </summary>
	public void HideParty() {
		this.party_selection.GetComponent<CanvasGroup>().alpha = 0f;
		left_arrow.GetComponent<Animator>().SetTrigger("Show");
		right_arrow.GetComponent<Animator>().SetTrigger("Show");
	}
	
	// Options
	public void DisplayOptions() {
		// Options show and hide by CanvasGroup alpha only, so the panel objects stay active.
		this.options.GetComponent<CanvasGroup>().alpha = 1f;
	}
	public void HideOptions() { 
		this.options.GetComponent<CanvasGroup>().alpha = 0f;
	}

	/// <summary>
	/// Leaves the carousel for the level panel. The chosen card disappears and its neighbours move
	/// off to the sides, with wrap-around at both ends of game_modes. Index 4 has no case, so mode
	/// keeps its previous value.
	/// </summary>
	public void SelectMode() {
		int index = GetGameModeIndex();

		game_modes[index].GetComponent<Animator>().SetTrigger("Disappear");
		int adjacent = index - 1;
		if (adjacent < 0) {
			adjacent = game_modes.Length - 1;
		}
		game_modes[adjacent].GetComponent<Animator>().SetTrigger("MoveLeft");
		adjacent = index + 1;
		if (adjacent == game_modes.Length) {
			adjacent = 0;
		}
		game_modes[adjacent].GetComponent<Animator>().SetTrigger("MoveRight");
		
		event_system.SetSelectedGameObject(levels);

		switch (index) {
			case 0:
				mode = Mode.STORY;
				break;
			case 1:
				mode = Mode.PVP;
				break;
			case 2:
				mode = Mode.SURVIVAL;
				break;
			case 3:
				mode = Mode.CHALLENGES;
				break;
		}

		levels_left_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
		levels_right_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
	}

	// ------------
	// LEVEL panel
	// ------------

	public void DisplayLevels() {
		// Entry point that always starts the level list at the first level of the current mode.
		DisplayLevels(true);
	}

	/// <summary>
	/// Shows the level picker for the current mode. When reset is false, the stored level index is
	/// kept, as WaitInitialization needs after a game. The right arrow is shown while the index is
	/// below 8.
	/// </summary>
	public void DisplayLevels(bool reset) {
		int index = 0;

		switch (GetGameModeIndex()) {
		case 0:
			this.difficulty_panel.GetComponent<CanvasGroup>().alpha = 1f;
			this.levels.GetComponent<CanvasGroup>().alpha = 1f;
			this.levels_story.GetComponent<CanvasGroup>().alpha = 1f;
			if (reset) {
				game_level_index = 0;
			}
			index = game_level_index;
			DisplayLevel();
			game_levels[game_level_index].GetComponent<Animator>().Update(Time.deltaTime);
			FillScore();
			text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + index).ToUpper();
			break;
		case 1:
			this.difficulty_panel.GetComponent<CanvasGroup>().alpha = 0f;
			this.levels.GetComponent<CanvasGroup>().alpha = 1f;
			this.levels_versus.GetComponent<CanvasGroup>().alpha = 1f;
			if (reset) {
				game_level_versus_index = 0;
			}
			index = game_level_versus_index;
			DisplayLevel();
			game_levels_versus[game_level_versus_index].GetComponent<Animator>().SetTrigger("Appear");
			game_levels_versus[game_level_versus_index].GetComponent<Animator>().Update(Time.deltaTime);
			text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + index).ToUpper();
			break;
		case 2:
			this.difficulty_panel.GetComponent<CanvasGroup>().alpha = 0f;
			this.levels.GetComponent<CanvasGroup>().alpha = 1f;
			this.levels_survival.GetComponent<CanvasGroup>().alpha = 1f;
			if (reset) {
				game_level_survival_index = 0;
			}
			index = game_level_survival_index;
			DisplayLevel();
			game_levels_survival[game_level_survival_index].GetComponent<Animator>().SetTrigger("Appear");
			game_levels_survival[game_level_survival_index].GetComponent<Animator>().Update(Time.deltaTime);
			FillScore();
			text_level_name.text = game_level_survival_index + " " + Toolbox.language.GetData("UNLOCK_ARENA_" + (game_level_survival_index + 1)).ToUpper();
			break;
		case 3:
			this.difficulty_panel.GetComponent<CanvasGroup>().alpha = 0f;
			this.challenges.GetComponent<CanvasGroup>().alpha = 1f;
			this.levels_challenge.GetComponent<CanvasGroup>().alpha = 1f;
			if (reset) {
				game_level_challenge_index = 0;
			}
			index = game_level_challenge_index;
			DisplayLevel();
			game_levels_challenge[game_level_challenge_index].GetComponent<Animator>().SetTrigger("Appear");
			game_levels_challenge[game_level_challenge_index].GetComponent<Animator>().Update(Time.deltaTime);
			challenge_selection_displayed = true;
			text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + index).ToUpper();
			break;
		}

		mode_titles.GetComponent<CanvasGroup>().alpha = 0f;
		levels_left_arrow.SetActive(true);
		levels_right_arrow.SetActive(true);
		if(index > 0) {
			levels_left_arrow.GetComponent<Animator>().SetTrigger("Appear");
			levels_left_arrow.GetComponent<Animator>().Update(Time.deltaTime);
		} else {
			levels_left_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
		}
		if (index < 8) {
			levels_right_arrow.GetComponent<Animator>().SetTrigger("Appear");
			levels_right_arrow.GetComponent<Animator>().Update(Time.deltaTime);
		} else {
			levels_right_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
		}
	}

	/// <summary>
	/// Sets the sprite of the selected level to its unlocked or locked form and plays its Appear
	/// trigger. Challenges (index 3) change nothing here.
	/// </summary>
	void DisplayLevel() {
		switch (GetGameModeIndex()) {
		case 0:
			game_levels[game_level_index].GetComponent<Image>().sprite = Toolbox.IsUnlockedLevel(game_level_index) ? game_levels_sprites_unlocked[game_level_index] : game_levels_sprites_locked[game_level_index];
			game_levels[game_level_index].GetComponent<Animator>().SetTrigger("Appear");
			break;
		case 1:
			this.game_levels_versus[game_level_versus_index].GetComponent<Image>().sprite = Toolbox.IsUnlockedVersusLevel(game_level_versus_index) ? game_levels_versus_sprites_unlocked[game_level_versus_index] : game_levels_versus_sprites_locked[game_level_versus_index];
			this.game_levels_versus[game_level_versus_index].GetComponent<Animator>().SetTrigger("Appear");
			break;
		case 2:
			this.game_levels_survival[game_level_survival_index].GetComponent<Image>().sprite = Toolbox.IsUnlockedArenaLevel(game_level_survival_index) ? game_levels_survival_sprites_unlocked[game_level_survival_index] : game_levels_survival_sprites_locked[game_level_survival_index];
			this.game_levels_survival[game_level_survival_index].GetComponent<Animator>().SetTrigger("Appear");
			break;
		case 3:
			break;
		}
	}

	protected void EndDisplayLevel() {
	}

	/// <summary>
	/// Hides the mode's level list and brings the carousel back. The current card and its wrapped
	/// neighbours are reset, and focus returns to the carousel.
	/// </summary>
	public void GoBackFromLevels() {
		if (GetGameModeIndex() == 0) {
			levels_story.GetComponent<CanvasGroup>().alpha = 0f;
		} else if (GetGameModeIndex() == 1) {
			levels_versus.GetComponent<CanvasGroup>().alpha = 0f;
		} else if (GetGameModeIndex() == 2) {
			levels_survival.GetComponent<CanvasGroup>().alpha = 0f;
		} else if (GetGameModeIndex() == 3) {
			levels_challenge.GetComponent<CanvasGroup>().alpha = 0f;
			challenge_selection_displayed = false;
		}

		levels.GetComponent<CanvasGroup>().alpha = 0f;
		challenges.GetComponent<CanvasGroup>().alpha = 0f;
		mode_titles.GetComponent<CanvasGroup>().alpha = 1f;

		int index = GetGameModeIndex();
		game_modes[index].GetComponent<Animator>().SetTrigger("Appear");
		game_modes[index].GetComponent<Animator>().Update(Time.deltaTime);

		int adjacent = index - 1;
		if (adjacent < 0) {
			adjacent = game_modes.Length - 1;
		}
		game_modes[adjacent].GetComponent<Animator>().SetTrigger("ResetLeft");
		game_modes[adjacent].GetComponent<Animator>().Update(Time.deltaTime);
		adjacent = index + 1;
		if (adjacent == game_modes.Length) {
			adjacent = 0;
		}
		game_modes[adjacent].GetComponent<Animator>().SetTrigger("ResetRight");
		game_modes[adjacent].GetComponent<Animator>().Update(Time.deltaTime);

		event_system.SetSelectedGameObject(modes);
	}

	/// <summary>
	/// Plays the Select trigger on the current card once the return animation has finished.
	/// </summary>
	public void EndGoBackFromLevels() {
		int index = GetGameModeIndex();
		game_modes[index].GetComponent<Animator>().SetTrigger("Select");
		game_modes[index].GetComponent<Animator>().Update(Time.deltaTime);
	}

	/// <summary>
	/// A challenge launches at once. Other modes hide the level and the arrows, and the save goes
	/// through Toolbox before player selection. An arrow that is already invisible is jumped to the
	/// end of its Disappear state instead of animated.
	/// </summary>
	public void SelectLevel() {
		if (GetGameModeIndex() == 3) {
			StartCoroutine(LaunchGame());
		} else {
			if (GetGameModeIndex() == 0) {
				game_levels[game_level_index].GetComponent<Animator>().SetTrigger("Disappear");
			} else if (GetGameModeIndex() == 1) {
				game_levels_versus[game_level_versus_index].GetComponent<Animator>().SetTrigger("Disappear");
			} else if (GetGameModeIndex() == 2) {
				game_levels_survival[game_level_survival_index].GetComponent<Animator>().SetTrigger("Disappear");
			}
			if (levels_left_arrow.GetComponent<Animator>().isActiveAndEnabled) {
				if (levels_left_arrow.GetComponent<Image>().color.a > 0f) {
					levels_left_arrow.GetComponent<Animator>().SetTrigger("Disappear");
				} else {
					levels_left_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
				}
			}
			if (levels_right_arrow.GetComponent<Animator>().isActiveAndEnabled) {
				if (levels_right_arrow.GetComponent<Image>().color.a > 0f) {
					if (levels_left_arrow.GetComponent<Image>().color.a > 0f) {
						levels_right_arrow.GetComponent<Animator>().SetTrigger("Disappear");
					} else {
						levels_right_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
					}
				}
			}
			
			Toolbox.Instance.SaveData();
		}
	}

	/// <summary>
	/// Prepares player selection: bot flags are cleared, the chosen level's sprite becomes the
	/// background, and every slot is reset to the "press" prompt. For challenges, only the
	/// background is set. All slots are hidden until ShowPlayers activates the ones that have
	/// input.
	/// </summary>
	public void DisplayPlayers() {
		nb_players = 0;
		for (int i = 1; i <= 4; i++) {
			PlayerPrefs.DeleteKey(Global.string_bot + i);
		}

		levels.GetComponent<CanvasGroup>().alpha = 0f;
		levels_left_arrow.SetActive(false);
		levels_right_arrow.SetActive(false);

		if (GetGameModeIndex() == 3) {
			level_background.sprite = game_levels_challenge[game_level_challenge_index].GetComponent<Image>().sprite;
		} else {
			this.character_names = new Character.Name[4] { Character.Name.SERGEI, Character.Name.IVAN, Character.Name.NATASHA, Character.Name.BORIS };
			// Every syringe type in enum order. Slot syringe indices point into this array, and
			// ValidateSyringue stores those indices in PlayerPrefs.
			this.syringue_types = System.Enum.GetValues(typeof(Syringue.Type)) as Syringue.Type[];
			players_index = new int[4] {-1,-1,-1,-1};
			syringues_index = new int[4] {-1,-1,-1,-1};
			ready = new bool[4] {true, true, true, true};
			players.GetComponent<CanvasGroup>().alpha = 1f;

			if (GetGameModeIndex() == 0) {
				level_background.sprite = game_levels[game_level_index].GetComponent<Image>().sprite;
			} else if (GetGameModeIndex() == 1) {
				level_background.sprite = game_levels_versus[game_level_versus_index].GetComponent<Image>().sprite;
			} else if (GetGameModeIndex() == 2) {
				level_background.sprite = game_levels_survival[game_level_survival_index].GetComponent<Image>().sprite;
			}
			text_ff.text = Toolbox.language.GetData("MENU_FRIENDLY_FIRE_" + (friendly_fire ? "1" : "0")).ToUpper();

			for (int i = 0; i < game_players.Length; i++) {
				GameObject player = game_players[i];
				((Text)player.transform.FindChild("Number").GetComponent<Text>()).text = Toolbox.language.GetData("PLAYER").ToUpper() + " " + (i + 1);
				((Text)player.transform.FindChild("Player/Name").GetComponent<Text>()).text = character_names[0].ToString();
				((Text)player.transform.FindChild("Player/ForceText").GetComponent<Text>()).text = Toolbox.language.GetData("STATS_FORCE").ToUpper();
				((Text)player.transform.FindChild("Player/SpeedText").GetComponent<Text>()).text = Toolbox.language.GetData("STATS_SPEED").ToUpper();
				((Text)player.transform.FindChild("Player/RangeText").GetComponent<Text>()).text = Toolbox.language.GetData("STATS_RANGE").ToUpper();
				((Text)player.transform.FindChild("Player/JumpText").GetComponent<Text>()).text = Toolbox.language.GetData("STATS_JUMP").ToUpper();
				((Text)player.transform.FindChild("Syringue/Name").GetComponent<Text>()).text = Toolbox.language.GetData("SYRINGE_" + syringue_types[0].ToString());
				((Text)player.transform.FindChild("Syringue/Description").GetComponent<Text>()).text = Toolbox.language.GetData("SYRINGE_" + syringue_types[0].ToString() + "_DESC");
				((Text)player.transform.FindChild("Ready/Name").GetComponent<Text>()).text = character_names[0].ToString();
				player.transform.FindChild("Syringue").gameObject.SetActive(false);
				player.transform.FindChild("Ready").gameObject.SetActive(false);
				player.transform.FindChild("HaloOFF").gameObject.SetActive(true);
				player.transform.FindChild("PressA").gameObject.SetActive(true);
				player.transform.FindChild("PressA").GetComponentInChildren<Image>().SetNativeSize();
				player.transform.FindChild("Player").gameObject.SetActive(false);
			}
		}
		HidePlayers();
	}

	/// <summary>
	/// Shows the slot cards and waits one frame before asking GameManager to check player
	/// selections. Only slots whose Rewired player has a joystick, or that a keyboard column is
	/// assigned to, become active.
	/// </summary>
	public IEnumerator ShowPlayers() {
		player_selection_displayed = true;
		for (int i = 0; i < GameManager.nb_player_max; i++) {
			GameObject player = game_players[i];
			if (i == 0) {
				player.transform.FindChild("PressY").gameObject.SetActive(false);
			}
			if (player.GetComponent<Animator>().isActiveAndEnabled) {
				player.GetComponent<Animator>().SetInteger("Player", 0);
				player.GetComponent<Animator>().SetTrigger("AppearRight");
			}
		}

		players_taken.Clear();

		yield return new WaitForEndOfFrame();

		GameManager.current_game_manager.CheckPlayerSelections();

		// Allow player selection for player having a controller plugged
		for (int i = 0; i < GameManager.nb_player_max; i++) {
			if (GameManager.rewired_players[i + 1].controllers.joystickCount > 0 || ((i + 1) == Remapping.GetKeyboardAssignement(0) || (i + 1) == Remapping.GetKeyboardAssignement(1))) {
				GameObject player = game_players[i];
				player.SetActive(true);
				player.GetComponent<Animator>().SetInteger("Selection", 1);
			}
		}

		for (int i = 1; i <= 4; i++) {
			if ((i == Remapping.GetKeyboardAssignement(0) || i == Remapping.GetKeyboardAssignement(1))) {
				GameObject player = game_players[i - 1];
				player.SetActive(true);
				player.GetComponent<Animator>().SetInteger("Selection", 1);
			}
		}
	}

	public void HidePlayers() {
		foreach (GameObject player in game_players) {
			player.SetActive(false);
		}
	}

	/// <summary>
	/// Goes back from player selection to the level panel. The level shown before is restored, and
	/// the arrows are matched to its position in its list.
	/// </summary>
	public void GoBackFromPlayers() {
		players.GetComponent<CanvasGroup>().alpha = 0f;
		levels.GetComponent<CanvasGroup>().alpha = 1f;

		int index = 0;
		int size = 0;

		if (GetGameModeIndex() == 0) {
			index = game_level_index;
			size = game_levels.Length;
			game_levels[index].GetComponent<Animator>().SetTrigger("Appear");
			text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + game_level_index).ToUpper();
		} else if (GetGameModeIndex() == 1) {
			index = game_level_versus_index;
			size = game_levels_versus.Length;
			this.game_levels_versus[index].GetComponent<Animator>().SetTrigger("Appear");
			text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + game_level_index).ToUpper();
		} else if (GetGameModeIndex() == 2) {
			index = game_level_survival_index;
			size = game_levels_survival.Length;
			game_levels_survival[index].GetComponent<Animator>().SetTrigger("Appear");
			text_level_name.text = game_level_survival_index + " " + Toolbox.language.GetData("UNLOCK_ARENA_" + (game_level_survival_index + 1)).ToUpper();
		} else if (GetGameModeIndex() == 3) {
			index = game_level_challenge_index;
			size = game_levels_challenge.Length;
			game_levels_challenge[index].GetComponent<Animator>().SetTrigger("Appear");
			text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + game_level_index).ToUpper();
		}

		levels_left_arrow.SetActive(true);
		levels_right_arrow.SetActive(true);
		if (index > 0) {
			levels_left_arrow.GetComponent<Animator>().SetTrigger("Appear");
		} else {
			levels_left_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
		}
		if (index < (size - 1)) {
			levels_right_arrow.GetComponent<Animator>().SetTrigger("Appear");
		} else {
			levels_right_arrow.GetComponent<Animator>().Play("Disappear", 0, 1f);
		}

		player_selection_displayed = false;
		event_system.SetSelectedGameObject(levels);
	}

	protected void EndGoBackFromPlayers() {
	}

	/// <summary>
	/// Remembers which entry opened the boards so that EndGoBackFromLeaderboards can return to it.
	/// Mode 0 starts at story level 1 and mode 2 at survival level 0. Selection is cleared until
	/// loading ends.
	/// </summary>
	public void SetLeaderboardMode(int mode) {
		// Save previous selection
		last_leaderboard_selected = selected_object;

		// No selection while leaderboard are loaded
		event_system.SetSelectedGameObject(null);

		switch (mode) {
			case 0:
				leaderboard_mode = Mode.STORY;
				leaderboard_index = 1;
				text_leaderboards_title.text = Toolbox.language.GetData("MENU_LEVEL_1").ToUpper();
				text_leaderboards_subtitle.text = Toolbox.language.GetData("MENU_STORY").ToUpper();
				break;
			case 2:
				leaderboard_mode = Mode.SURVIVAL;
				leaderboard_index = 0;
				text_leaderboards_title.text = "0 " + Toolbox.language.GetData("UNLOCK_ARENA_1").ToUpper();
				text_leaderboards_subtitle.text = Toolbox.language.GetData("MENU_SURVIVAL").ToUpper();
				break;
		}
	}

	/// <summary>
	/// Resets the board view to global scores focused on the player, and clears old rows. The data
	/// itself is loaded by EndDisplayLeaderbards.
	/// </summary>
	public void DisplayLeaderbards() {
		Toolbox.Instance.BeginDisplayLeaderboards();
		leaderboard_index = ((leaderboard_mode == Mode.STORY) ? 1 : 0);
		leaderboard_data_type = "SCORE";
		leaderboard_filter_type = GameLeaderboards.FilterType.GLOBAL;
		leaderboard_focus_on_player = true;
		current_leaderboard_page = 0;

		ClearLeaderboardContent();
		
		text_leaderboards_rank.text = Toolbox.language.GetData("LEADERBOARD_RANK");
		text_leaderboards_name.text = Toolbox.language.GetData("LEADERBOARD_NAME");
		text_leaderboards_sort.text = Toolbox.language.GetData("LEADERBOARD_SORT_GLOBAL");
		text_leaderboards_switch_sort.text = Toolbox.language.GetData("LEADERBOARD_SWITCH_SORT");
		text_leaderboards_switch_type.text = Toolbox.language.GetData("LEADERBOARD_SWITCH_TYPE");
		leaderboards_left_arrow.GetComponent<CanvasGroup>().alpha = 1f;
		leaderboards_left_arrow.GetComponent<Animator>().SetTrigger("Appear");
		leaderboards_right_arrow.GetComponent<CanvasGroup>().alpha = 1f;
		leaderboards_right_arrow.GetComponent<Animator>().SetTrigger("Appear");
	}

	/// <summary>
	/// Creates one row per entry on the current page. For example, page 2 of a 25-entry board shows
	/// entries 20 to 24, and the down arrow is hidden because end equals the total. A null entry
	/// ends the page early.
	/// </summary>
	protected void BuildLeaderboardsList() {
		ClearLeaderboardContent();

		int total_entries = current_leaderboard.GetTotalEntryCount(leaderboard_filter_type);
		int start = current_leaderboard_page * LEADERBOARD_ENTRIES_PER_PAGE;
		int end = Mathf.Min(start + LEADERBOARD_ENTRIES_PER_PAGE, total_entries);

		for (int i = start; i < end; i++) {
			LeaderboardEntry lb_entry = current_leaderboard.GetEntry(leaderboard_filter_type, i);
			if (lb_entry == null) {
				break;
			}

			GameObject entry_go = Instantiate(leaderboard_prefab) as GameObject;

			entry_go.transform.SetParent(leaderboard_content.transform, true);
			entry_go.GetComponent<RectTransform>().localScale = Vector3.one;

			((Text)entry_go.transform.FindChild("1Rank").GetComponent<Text>()).text = lb_entry.rank + "";
			((Text)entry_go.transform.FindChild("2Name").GetComponent<Text>()).text = lb_entry.playerName;
			((Text)entry_go.transform.FindChild("3Score").GetComponent<Text>()).text = leaderboard_data_type == "TIME" ? Toolbox.GetTimeFromSeconds((int)lb_entry.playerScore) : lb_entry.playerScore + "";

			((Image)entry_go.transform.FindChild("Background").GetComponent<Image>()).enabled = lb_entry.isPlayer;
		}

		leaderboards_top_arrow.GetComponent<CanvasGroup>().alpha = current_leaderboard_page == 0 ? 0 : 1;
		leaderboards_bottom_arrow.GetComponent<CanvasGroup>().alpha = end == total_entries ? 0 : 1;
		leaderboard_jump_to_top.SetActive(current_leaderboard_page != 0);
		leaderboard_content.SetActive(true);
		leaderboard_loading.SetActive(false);
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so old rows are still children while the new
	/// ones are added.
	/// </summary>
	private void ClearLeaderboardContent() {
		Transform content_transform = leaderboard_content.transform;
		foreach(Transform c in content_transform) {
			Destroy(c.gameObject);
		}
	}

	public void EndDisplayLeaderbards() {
		event_system.SetSelectedGameObject(leaderboards);
		selected_object = leaderboards;
		LoadLeaderboard();
	}
	
	/// <summary>
	/// Hides the list, shows the loader and clears current_leaderboard. Cached data is displayed at
	/// once; otherwise Toolbox is asked to fetch it, and the answer arrives later through
	/// LeaderboardDataChangedEvent into UpdateLeaderboardDisplay.
	/// </summary>
	private void LoadLeaderboard() {			
		leaderboard_jump_to_top.SetActive(false);
		leaderboard_content.SetActive(false);
		leaderboard_loading.SetActive(true);
		current_leaderboard = null;

		string leaderboard_name = leaderboard_mode.ToString() + "_" + leaderboard_index + "_" + leaderboard_data_type;
		Leaderboard lb = Toolbox.Instance.GetOrCreateLeaderboard(leaderboard_name);

		if (leaderboard_filter_type == GameLeaderboards.FilterType.FRIENDS) {
			if (lb.ContainsFriendEntries()) {
				UpdateLeaderboardDisplay(lb);
			} else {
				Toolbox.Instance.GetFriendLeaderboardData(leaderboard_name);
			}
		} else {
			// An unranked player has no page to jump to, so the global view falls back to page 0.
			if (leaderboard_focus_on_player && lb.IsPlayerUnranked()) {
				leaderboard_focus_on_player = false;
				current_leaderboard_page = 0;
			}			
			if (leaderboard_focus_on_player) {
				if(lb.ContainsGlobalEntriesForPlayerPage()) {
					UpdateLeaderboardDisplay(lb);
				} else {
					Toolbox.Instance.GetGlobalLeaderboardDataForPlayerPage(leaderboard_name);
				}
			} else {
				if (lb.ContainsGlobalEntriesForPage(current_leaderboard_page)) {
					UpdateLeaderboardDisplay(lb);
				} else {
					Toolbox.Instance.GetGlobalLeaderboardDataForPage(leaderboard_name, current_leaderboard_page);
				}
			}
		}
	}

	/// <summary>
	/// Used by FillScore for the level panel. The board is displayed at once when the player is
	/// unranked or their entry is cached; otherwise only the player's entry is requested.
	/// </summary>
	private void LoadLeaderboardEntryForPlayer(string leaderboard_name) {
		Leaderboard lb = Toolbox.Instance.GetOrCreateLeaderboard(leaderboard_name);
		if (lb.IsPlayerUnranked() || lb.ContainsEntryForPlayer()) {
			UpdateLeaderboardDisplay(lb);
		} else {
			Toolbox.Instance.GetLeaderboardEntryForPlayer(leaderboard_name);
		}
	}

	/// <summary>
	/// Starts a slide to the neighbouring board. DoLeaderboardTransition changes the index and
	/// loads the board when the slide ends.
	/// </summary>
	private void SwitchLeaderboard(int dir) {
		ClearLeaderboardContent();
		transition = dir;
		transition_time = 0f;
		leaderboard_focus_on_player = true;

		PlaySound(Soundbank.level_switch_sound);
	}

	/// <summary>
	/// Switches between global and friends entries and reloads, focused on the player again.
	/// </summary>
	private void SwitchFilter() {
		ClearLeaderboardContent();

		if (leaderboard_filter_type == GameLeaderboards.FilterType.GLOBAL) {
			leaderboard_filter_type = GameLeaderboards.FilterType.FRIENDS;
			text_leaderboards_sort.text = Toolbox.language.GetData("LEADERBOARD_SORT_FRIENDS");
		} else if (leaderboard_filter_type == GameLeaderboards.FilterType.FRIENDS) {
			leaderboard_filter_type = GameLeaderboards.FilterType.GLOBAL;
			text_leaderboards_sort.text = Toolbox.language.GetData("LEADERBOARD_SORT_GLOBAL");
		}
		leaderboard_focus_on_player = true;
		LoadLeaderboard();
	}

	/// <summary>
	/// Switches the data type within the mode: SCORE and TIME for story, SCORE and KILLS for
	/// survival. The reload then uses the new board name.
	/// </summary>
	private void SwitchType() {
		ClearLeaderboardContent();

		if (leaderboard_mode == Mode.STORY) {
			if (leaderboard_data_type == "SCORE") {
				leaderboard_data_type = "TIME";
				text_leaderboards_type.text = Toolbox.language.GetData("LEADERBOARD_TIME");
			} else if (leaderboard_data_type == "TIME") {
				leaderboard_data_type = "SCORE";
				text_leaderboards_type.text = Toolbox.language.GetData("LEADERBOARD_SCORE");
			}
		} else if (leaderboard_mode == Mode.SURVIVAL) {
			if (leaderboard_data_type == "SCORE") {
				leaderboard_data_type = "KILLS";
				text_leaderboards_type.text = Toolbox.language.GetData("LEADERBOARD_KILLS");
			} else if (leaderboard_data_type == "KILLS") {
				leaderboard_data_type = "SCORE";
				text_leaderboards_type.text = Toolbox.language.GetData("LEADERBOARD_SCORE");	
			}
		}
		leaderboard_focus_on_player = true;
		LoadLeaderboard();
	}

	/// <summary>
	/// Runs once the slide ends. The level index steps with wrap-around (story 1 to 8, survival 0
	/// to 9) and the new board is loaded. LoadLeaderboard also runs when transition is 0, such as
	/// after a page change.
	/// </summary>
	private void DoLeaderboardTransition() {
		if (transition_time == 1f) {
			switch(leaderboard_mode) {
				case Mode.STORY:
					if(leaderboard_index == 1 && transition == -1) {
						leaderboard_index = 8;
					} else if(leaderboard_index == 8 && transition == 1) {
						leaderboard_index = 1;
					} else {
						leaderboard_index += transition;
					}
					text_leaderboards_title.text = Toolbox.language.GetData("MENU_LEVEL_" + leaderboard_index).ToUpper();
					break;
				case Mode.SURVIVAL:
					if(leaderboard_index == 0 && transition == -1) {
						leaderboard_index = 9;
					} else if(leaderboard_index == 9 && transition == 1) {
						leaderboard_index = 0;
					} else {
						leaderboard_index += transition;
					}
					text_leaderboards_title.text = leaderboard_index + " " + Toolbox.language.GetData("UNLOCK_ARENA_" + (leaderboard_index + 1)).ToUpper();	
					break;
			}

			transition = 0;	
			LoadLeaderboard();
		}
	}
	
	protected void GoBackFromLeaderboards() {
		Toolbox.Instance.EndDisplayLeaderboards();
	}

	/// <summary>
	/// When still online, focus goes back to the entry that opened the boards. Offline, the
	/// story/survival choice is hidden and focus returns to the main leaderboard item.
	/// </summary>
	protected void EndGoBackFromLeaderboards() {
		if(Toolbox.Instance.IsConnected()) {
			event_system.SetSelectedGameObject(last_leaderboard_selected);
		} else {
			leaderboard_selection_panel.GetComponent<CanvasGroup>().alpha = 0f;
			event_system.SetSelectedGameObject(text_leaderboard.gameObject);
		}
	}

	// ---------------
	// Achievements
	// ---------------

	public void SelectAchievements() {
		// No selection while achievements are loaded
		event_system.SetSelectedGameObject(null);
	}

	/// <summary>
	/// Starts the achievements view on page 0, resets the list position and rebuilds all cards.
	/// </summary>
	protected void DisplayAchievements() {
		current_achievement_page = 0;
		leaderboard_index = leaderboard_mode == Mode.STORY ? 1 : 0;

		achievements.transform.FindChild("List").GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

		BuildAchievementsList();
		achievements_left_arrow.GetComponent<CanvasGroup>().alpha = 0f;
		achievements_left_arrow.GetComponent<Animator>().SetTrigger("Appear");
		achievements_right_arrow.GetComponent<CanvasGroup>().alpha = 1f;
		achievements_right_arrow.GetComponent<Animator>().SetTrigger("Appear");
	}

	protected void EndDisplayAchievements() {
		event_system.SetSelectedGameObject(achievements);
	}

	protected void EndGoBackFromAchievements() {
		event_system.SetSelectedGameObject(text_achievements.gameObject);
	}

	/// <summary>
	/// Places every achievement card on pages 1920 units wide, six cards to a page. A card's slot
	/// within its page comes from achievement_positions. When there are six positions, card i shows
	/// achievements_order[i]. Locked achievements get the locked icon and 0.6 alpha.
	/// </summary>
	protected void BuildAchievementsList() {
		Transform content_transform = achievements.transform.FindChild("List");
		foreach (Transform c in content_transform) {
			Destroy(c.gameObject);
		}

		int page = 0;

		
		for (int i = 0, position = 0; i < achievements_order.Length; ++i) { 
			GameObject entry_go = Instantiate(achievement_prefab) as GameObject;

			entry_go.transform.SetParent(content_transform, true);
			entry_go.GetComponent<RectTransform>().localScale = Vector3.one;

			// Position in current page
			position = i % achievement_positions.Length;
			entry_go.GetComponent<RectTransform>().anchoredPosition = new Vector2(achievement_positions[position].x + (1920 * page), achievement_positions[position].y);
			
			// Trophy ID
			GameAchievements.AchievementType type = (GameAchievements.AchievementType)achievements_order[position + (achievement_positions.Length * page)];

			// Fill information
			entry_go.transform.FindChild("Texts/Title").GetComponent<Text>().text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("TROPHY_" + type.ToString()).ToUpper());
			entry_go.transform.FindChild("Texts/Desc").GetComponent<Text>().text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("TROPHY_" + type.ToString() + "_DESC").ToUpper());

			bool unlocked = Toolbox.GetAchievement(type);
			entry_go.transform.FindChild("Image").GetComponent<Image>().sprite = Toolbox.icon_bank.GetIcon(type.ToString(), unlocked ? Iconbank.Category.TROPHY : Iconbank.Category.TROPHY_BIG_LOCKED, 1);
			entry_go.GetComponent<CanvasGroup>().alpha = unlocked ? 1f : 0.6f;

			// Jump to next page
			if((i + 1) % 6 == 0) {
				page++;
			}
		}
	}

	/// <summary>
	/// Allows a page turn only inside the range 0 to achievement_positions.Length - 1, and returns
	/// whether a slide started.
	/// </summary>
	private bool SwitchAchievement(int dir) {
		if(((current_achievement_page > 0 && dir == -1) || (current_achievement_page < (achievement_positions.Length - 1) && dir == 1))) {
			transition = dir;
			transition_time = 0f;

			PlaySound(Soundbank.level_switch_sound);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Slides the list from -1920*page to -1920*(page+transition). Going right from page 1 moves it
	/// from -1920 to -3840. At the end the page is committed and each arrow is shown only where
	/// another page exists.
	/// </summary>
	private void DoAchievementTransition() {
		achievements.transform.FindChild("List").GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(new Vector2((1920 * -current_achievement_page), 0), new Vector2(((1920 * -current_achievement_page) + (1920 * -transition)), 0), transition_time);

		if (transition_time == 1f) {
			current_achievement_page += transition;

			transition = 0;
			achievements_left_arrow.GetComponent<CanvasGroup>().alpha = current_achievement_page > 0 ? 1 : 0;
			achievements_left_arrow.GetComponent<Animator>().Play("Idle", 0, 0f);
			achievements_right_arrow.GetComponent<CanvasGroup>().alpha = current_achievement_page < (achievement_positions.Length - 1) ? 1 : 0;
			achievements_right_arrow.GetComponent<Animator>().Play("Idle", 0, 0f);
		}
	}

	/// <summary>
	/// Fills the best-score block for the selected level from PlayerPrefs, keyed by names such as
	/// "STORY_3". It also asks for the player's leaderboard entries, whose ranks are filled in
	/// later by UpdateLeaderboardDisplay. Story level 0 has no scores, so the block is hidden.
	/// </summary>
	private void FillScore() {
		string game_key = string.Empty;

		switch (GetGameModeIndex()) {
		case 0:
			if(game_level_index == 0) {
				text_best_score.enabled = false;
				text_best_score_value.text = string.Empty;
				text_best_time.enabled = false;
				text_best_time_value.text = string.Empty;
				text_rank_score.enabled = false;
				text_rank_score_value.text = string.Empty;
				text_rank_time.enabled = false;
				text_rank_time_value.text = string.Empty;
				canvas_group_score_separator.alpha = 0f;
            } else {
				game_key = Mode.STORY.ToString() + "_" + game_level_index;
				text_best_score.enabled = true;
				text_best_score_value.text = PlayerPrefs.GetInt(Global.string_best_score + game_key, 0) + "";
				text_best_time.text = Toolbox.language.GetData("MENU_BEST_TIME").ToUpper();
				text_best_time.enabled = true;
				text_best_time_value.text = Toolbox.GetTimeFromSeconds(PlayerPrefs.GetInt(Global.string_best_time + game_key, 0));
				text_rank_score.enabled = false;
				text_rank_score_value.text = string.Empty;
				text_rank_time.enabled = false;
				text_rank_time_value.text = string.Empty;
				LoadLeaderboardEntryForPlayer(game_key + "_SCORE");
				LoadLeaderboardEntryForPlayer(game_key + "_TIME");
				canvas_group_score_separator.alpha = 1f;
			}
			break;
		case 2:
			game_key = Mode.SURVIVAL.ToString() + "_" + game_level_survival_index;
            text_best_score.enabled = true;
            text_best_score_value.text = PlayerPrefs.GetInt(Global.string_best_score + game_key, 0) + "";
            // Survival reuses the time row to show the best kill count.
            text_best_time.text = Toolbox.language.GetData("MENU_BEST_KILLS").ToUpper();
            text_best_time.enabled = true;
            text_best_time_value.text = PlayerPrefs.GetInt(Global.string_best_kill + game_key, 0) + "";
            text_rank_score.enabled = false;
            text_rank_score_value.text = string.Empty;
            text_rank_time.enabled = false;
            text_rank_time_value.text = string.Empty;
            LoadLeaderboardEntryForPlayer(game_key + "_SCORE");
            LoadLeaderboardEntryForPlayer(game_key + "_KILLS");
			canvas_group_score_separator.alpha = 1f;
			break;
		}
	}

	/// <summary>
	/// Plays the confirm sound, waits half a second, ends the level state through Toolbox, then
	/// stores mode and level statically for the return trip. It loads the matching scene: story 0
	/// is "Tutorial", 1 is "Level 1-Intro", and n is "Level n-1". Other modes use "Versus n",
	/// "Survival n" or "Challenge" + (n+1).
	/// </summary>
	public IEnumerator LaunchGame() {
		if (load_level) {
			yield break;
		}
		PlaySound(Soundbank.validate_sound);
		load_level = true;
		yield return new WaitForSeconds(0.5f);
		Toolbox.Instance.EndLevel(true);
        switch (this.mode) {
		case Mode.STORY:
			current_mode = Mode.STORY;
			current_level_index = game_level_index;
            // first_start is false only for story level 1.
            FadeInOut.first_start = game_level_index != 1;
            if (game_level_index == 0) {
				LaunchLevel("Tutorial");
			} else if (game_level_index == 1) {
				LaunchLevel("Level 1-Intro");
			} else if (game_level_index == 2) {
				LaunchLevel("Level 2-1");
			} else if (game_level_index == 3) {
				LaunchLevel("Level 3-1");
			} else if (game_level_index == 4) {
				LaunchLevel("Level 4-1");
			} else if (game_level_index == 5) {
				LaunchLevel("Level 5-1");
			} else if (game_level_index == 6) {
				LaunchLevel("Level 6-1");
			} else if (game_level_index == 7) {
				LaunchLevel("Level 7-1");
			} else if (game_level_index == 8) {
				LaunchLevel("Level 8-1");
			}
			break;
		case Mode.PVP:
			current_mode = Mode.PVP;
			current_level_index = game_level_versus_index;
			LaunchLevel("Versus " + game_level_versus_index);
			break;
		case Mode.SURVIVAL:
			current_mode = Mode.SURVIVAL;
			current_level_index = this.game_level_survival_index;
            FadeInOut.first_start = true;
            LaunchLevel("Survival " + game_level_survival_index);
			break;
		case Mode.CHALLENGES:
			current_mode = Mode.CHALLENGES;
			current_level_index = this.game_level_challenge_index;
			LaunchLevel("Challenge" + (this.game_level_challenge_index + 1));
			break;
		}
	}

	// -------
	// Common
	// -------

	public void SaveOptions() {
		Toolbox.Instance.SaveData();
	}

	/// <summary>
	/// Plays menu sounds through the AudioManager in the CHARACTER category, with no character
	/// attached.
	/// </summary>
	public void PlaySound(string sound) {
		audio_manager.PlaySound(sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false, false);
	}

	/// <summary>
	/// Clears the static return state so that the menu opens on its title screen.
	/// </summary>
	public static void ResetVariables() {
		current_mode = Mode.NONE;
		current_level_index = 0;
	}

	// -------------
	// Leaderboards
	// -------------
	
	private void UpdateLeaderboardDisplay(Leaderboard leaderboard) {
		// Handles boards fetched in the background. On the leaderboard screen, only the board
		// whose name matches the current view is used, so late answers for other boards are
		// dropped. In any other panel, the data fills the rank and best values of the level panel.
		if (selected_object == leaderboards) {
			if (leaderboard.Name == leaderboard_mode.ToString() + "_" + leaderboard_index + "_" + leaderboard_data_type) {
				current_leaderboard = leaderboard;

				// Player has no time, force GLOBAL leaderboard
				if (leaderboard_focus_on_player) {
					if (leaderboard.IsPlayerUnranked()) {
						leaderboard_focus_on_player = false;
						current_leaderboard_page = 0;
						LoadLeaderboard();
						return;
					}
					
					// Find page containing current player
					int player_index = leaderboard.GetPlayerIndex(leaderboard_filter_type);
					if (player_index != -1) {
						leaderboard_focus_on_player = false;
						current_leaderboard_page = player_index / LEADERBOARD_ENTRIES_PER_PAGE;
					}
				}

				// && binds tighter than ||: the list is built when global data exists for this
				// page, or when friends data exists in friends view.
				if (leaderboard_filter_type == GameLeaderboards.FilterType.GLOBAL && leaderboard.ContainsGlobalEntriesForPage(current_leaderboard_page) || leaderboard_filter_type == GameLeaderboards.FilterType.FRIENDS && leaderboard.ContainsFriendEntries()) {
					BuildLeaderboardsList();
				}
			} 
		} else {
			string leaderboard_level = string.Empty;
			switch (GetGameModeIndex()) {
				case 0:
					if(game_level_index == 0) {
						return;
					}

					leaderboard_level = Mode.STORY + "_" + game_level_index;
					if (leaderboard.Name == leaderboard_level + "_SCORE") {
						int score = leaderboard.GetPlayerValue();
						if (score != -1) {
							text_best_score_value.text = score + "";
						}
						text_rank_score.enabled = true;
						// "/" stays in place when the player has no rank, that is when
						// GetPlayerRank returns -1.
						text_rank_score_value.text = "/";
						int rank = leaderboard.GetPlayerRank();
						if (rank != -1) {
							text_rank_score_value.text = rank + "";
						}
					}
					if (leaderboard.Name == leaderboard_level + "_TIME") {
						int time = leaderboard.GetPlayerValue();
						if (time != -1) {
							text_best_time_value.text = Toolbox.GetTimeFromSeconds(time);
						}
						text_rank_time.enabled = true;
						text_rank_time_value.text = "/";
						int rank = leaderboard.GetPlayerRank();
						if (rank != -1) {
							text_rank_time_value.text = rank + "";
						}
					}
					break;
				case 2:
					leaderboard_level = Mode.SURVIVAL + "_" + game_level_survival_index;
					if (leaderboard.Name == leaderboard_level + "_SCORE") {
						int score = leaderboard.GetPlayerValue();
						if (score != -1) {
							text_best_score_value.text = score + "";
						}
						text_rank_score.enabled = true;
						text_rank_score_value.text = "/";
						int rank = leaderboard.GetPlayerRank();
						if (rank != -1) {
							text_rank_score_value.text = rank + "";
						}
					}
					if (leaderboard.Name == leaderboard_level + "_KILLS") {
						int kills = leaderboard.GetPlayerValue();
						if (kills != -1) {
							text_best_time_value.text = kills + "";
						}
						text_rank_time.enabled = true;
						text_rank_time_value.text = "/";
						int rank = leaderboard.GetPlayerRank();
						if (rank != -1) {
							text_rank_time_value.text = rank + "";
						}
					}
					break;
			}
		}
	}

	/// <summary>
	/// Offline, the leaderboard item is grey, its button normal colour becomes white, and it reads
	/// "not available" while selected. Online, it is white text on a black normal colour.
	/// </summary>
	private void UpdateLeaderboardMenuText() {
		text_leaderboard.text = Toolbox.language.GetData("MENU_LEADERBOARD").ToUpper();

		if (Toolbox.Instance.IsConnected()) {
			text_leaderboard.color = Color.white;

			ColorBlock color_block = text_leaderboard.GetComponent<Button>().colors;
			color_block.normalColor = Color.black;
			text_leaderboard.GetComponent<Button>().colors = color_block;
		} else {
			text_leaderboard.color = Color.gray;

			ColorBlock color_block = text_leaderboard.GetComponent<Button>().colors;
			color_block.normalColor = Color.white;
			text_leaderboard.GetComponent<Button>().colors = color_block;
			if (event_system.currentSelectedGameObject == text_leaderboard.gameObject) {
				text_leaderboard.text = Toolbox.language.GetData("MENU_LEADERBOARD").ToUpper() + " (" + Toolbox.language.GetData("NOT_AVAILABLE") + ")";
			}
		}
	}

	/// <summary>
	/// Adds the "not available" suffix while focused and offline. UnselectLeaderboard restores the
	/// plain text.
	/// </summary>
	public void SelectLeaderboard() {
		if (!Toolbox.Instance.IsConnected()) {
			text_leaderboard.text = Toolbox.language.GetData("MENU_LEADERBOARD").ToUpper() + " (" + Toolbox.language.GetData("NOT_AVAILABLE") + ")";
		}
	}

	public void UnselectLeaderboard() {
		text_leaderboard.text = Toolbox.language.GetData("MENU_LEADERBOARD").ToUpper();
	}

	/// <summary>
	/// Losing the connection while boards are open animates back out. When focus is on the
	/// story/survival sub-panel, that panel is hidden and focus goes to the main leaderboard item.
	/// </summary>
	private void OnPlatformOnlineStatusChanged() {
		UpdateLeaderboardMenuText();

		if (!Toolbox.Instance.IsConnected() && event_system.currentSelectedGameObject != null) {
			if (event_system.currentSelectedGameObject == leaderboards) {
				Back();
				animator.SetTrigger("Back");
			} else if (event_system.currentSelectedGameObject.transform.parent == leaderboard_selection_panel) {
                leaderboard_selection_panel.GetComponent<CanvasGroup>().alpha = 0f;
                event_system.SetSelectedGameObject(text_leaderboard.gameObject);		
			}
		}
	}

	// ------------
	// Credits
	// ------------

	public void SelectCredits() {
		// Clears selection and stops the music while the credits panel opens. EndGoBackFromCredits
		// restarts the music.
		event_system.SetSelectedGameObject(null);
		Toolbox.Instance.DeactivateMusic();
	}

	public void DisplayCredits() {
		credits.GetComponent<Credits>().Reset();
	}
	
	public void EndDisplayCredits() {
		event_system.SetSelectedGameObject(credits);
		
	}

	public void GoBackFromCredits() {
		credits.GetComponent<Credits>().Stop();
		Toolbox.Instance.DeactivateMusic();
	}

	public void EndGoBackFromCredits() {
		event_system.SetSelectedGameObject(text_credits.gameObject);
		Toolbox.Instance.ActivateMusic();
	}

	// ------------
	// Joysticks
	// ------------

	private void OnControllerConnected(Rewired.ControllerStatusChangedEventArgs args) {
		// On the player panel, a newly connected controller clears a bot flag on the slot with the
		// matching number. When no bot is there, slots 3 and 4 are shown for the new player. The
		// slot number is controllerId + 1.
		if (selected_object == players) {
			int index = args.controllerId + 1;
			if (PlayerPrefs.GetInt(Global.string_bot + index, 0) != 0) {
				PlayerPrefs.DeleteKey(Global.string_bot + index);
			} else {
				if (index == 3 || index == 4) {
					AddSlot(index - 1);
				}
			}
		}
	}

	/// <summary>
	/// Takes the matching slot back through every selection stage and hides it when it is slot 3 or
	/// 4.
	/// </summary>
	private void OnControllerPreDisconnect(Rewired.ControllerStatusChangedEventArgs args) {
		if (selected_object == players) {
			int index = args.controllerId + 1;
			UnselectSyringue(index);
			UnselectPlayer(index);
			RemovePlayer(index);
			if (index == 3 || index == 4) {
				game_players[index - 1].SetActive(false);
			}
		}
	}
	#region Controls

	public GameObject controls_panel;
	/// <summary>
	/// Both this and FillControlPanel rebuild the remapping panel, which also hides the move-list
	/// image.
	/// </summary>
	public void CancelControlsPanel() {
		FillMappingPanel();
	}

	public void FillControlPanel() { 
		FillMappingPanel();
	}

	/// <summary>
	/// Loads the saved keyboard mapping and shows, for both keyboard columns, which player each
	/// belongs to and the key name of every action. Focus goes to the first column's player label,
	/// and the row highlight moves to row 0.
	/// </summary>
	public void FillMappingPanel() {
		Remapping.LoadKeyboardMapping();
		int player1 = Remapping.GetKeyboardAssignement(0);
		int player2 = Remapping.GetKeyboardAssignement(1);

		this.controls_panel_image.enabled = false;
		event_system.SetSelectedGameObject(text_input_player1.gameObject);
		text_input_mapping_title.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_TITLE")).ToUpper();
		text_input_player1.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player1;
		text_input_player2.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player2;
		text_label_start.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_START")).ToUpper();
		text_input_start.text = GameManager.GetButtonName("Start", player1, true);
		text_input2_start.text = GameManager.GetButtonName("Start", player2, true);
		text_label_select.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_SELECT")).ToUpper();
		text_input_select.text = GameManager.GetButtonName("Select", player1, true);
		text_input2_select.text = GameManager.GetButtonName("Select", player2, true);
		text_label_up.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_UP")).ToUpper();
		text_input_up.text = GameManager.GetButtonName("Up", player1, true);
		text_input2_up.text = GameManager.GetButtonName("Up", player2, true);
		text_label_down.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_DOWN")).ToUpper();
		text_input_down.text = GameManager.GetButtonName("Down", player1, true);
		text_input2_down.text = GameManager.GetButtonName("Down", player2, true);
		text_label_left.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_LEFT")).ToUpper();
		text_input_left.text = GameManager.GetButtonName("Left", player1, true);
		text_input2_left.text = GameManager.GetButtonName("Left", player2, true);
		text_label_right.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_RIGHT")).ToUpper();
		text_input_right.text = GameManager.GetButtonName("Right", player1, true);
		text_input2_right.text = GameManager.GetButtonName("Right", player2, true);
		text_label_jump.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_JUMP")).ToUpper();
		text_input_jump.text = GameManager.GetButtonName("Jump", player1, true);
		text_input2_jump.text = GameManager.GetButtonName("Jump", player2, true);
		text_label_grab.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_GRAB")).ToUpper();
		text_input_grab.text = GameManager.GetButtonName("Grab", player1, true);
		text_input2_grab.text = GameManager.GetButtonName("Grab", player2, true);
		text_label_punch.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_PUNCH")).ToUpper();
		text_input_punch.text = GameManager.GetButtonName("Punch", player1, true);
		text_input2_punch.text = GameManager.GetButtonName("Punch", player2, true);
		text_label_kick.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_KICK")).ToUpper();
		text_input_kick.text = GameManager.GetButtonName("Kick", player1, true);
		text_input2_kick.text = GameManager.GetButtonName("Kick", player2, true);
		text_label_sample.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_SAMPLE")).ToUpper();
		text_input_sample.text = GameManager.GetButtonName("Sample", player1, true);
		text_input2_sample.text = GameManager.GetButtonName("Sample", player2, true);
		text_label_dash.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_DASH")).ToUpper();
		text_input_dash.text = GameManager.GetButtonName("Dash", player1, true);
		text_input2_dash.text = GameManager.GetButtonName("Dash", player2, true);
		text_label_life.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_LIFE")).ToUpper();
		text_input_life.text = GameManager.GetButtonName("Life", player1, true);
		text_input2_life.text = GameManager.GetButtonName("Life", player2, true);
		text_label_berserk.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_BERSERK")).ToUpper();
		text_input_berserk.text = GameManager.GetButtonName("Berserk", player1, true);
		text_input2_berserk.text = GameManager.GetButtonName("Berserk", player2, true);
		text_input_restore.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("RESTORE_DEFAULTS")).ToUpper();
		text_input_mapping_back.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MENU_BACK")).ToUpper() + " ";
		RefreshMapping(0);
	}

	/// <summary>
	/// Shows the move-list image for the current language, with index 0 as the fallback. The same
	/// index picks from either sprite array, depending on the icon bank's input category.
	/// </summary>
	public void FillMoveList() {
		PlaySound(Soundbank.submit_light_sound);
		event_system.SetSelectedGameObject(controls_panel_image.gameObject);
		this.controls_panel_image.enabled = true;

		switch (Toolbox.language.current.key) {
			case "DEU":
				this.controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[1] : xbox_controls_panel_sprites[1];
				break;
			case "ESP":
				this.controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[2] : xbox_controls_panel_sprites[2];
				break;
			case "FRA":
				this.controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[3] : xbox_controls_panel_sprites[3];
				break;
			case "POL":
				this.controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[4] : xbox_controls_panel_sprites[4];
				break;
			case "POR":
				this.controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[5] : xbox_controls_panel_sprites[5];
				break;
			case "RUS":
				this.controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[6] : xbox_controls_panel_sprites[6];
				break;
			default:
				this.controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[0] : xbox_controls_panel_sprites[0];
				break;
		}


	}

	/// <summary>
	/// Moves the row highlight: y = 342 - 51*(row-1), so row 1 sits at 342 and row 3 at 240. Row 15
	/// hides it.
	/// </summary>
	public void RefreshMapping(int row) {
		PlaySound(Soundbank.navigate_sound);
		if (row == 15) {
			row_image.GetComponent<Image>().enabled = false;
		} else {
			row_image.GetComponent<Image>().enabled = true;
			row_image.anchoredPosition = new Vector2(0, 342 - (51 * (row - 1)));
		}
	}
	
	/// <summary>
	/// Restores the default keyboard mapping through Remapping and redisplays every row.
	/// </summary>
	public void ResetMapping() {
		Remapping.ResetKeyboardMapping(true);
		FillMappingPanel();
	}

	/// <summary>
	/// Enters player selection for a keyboard column. The current player number is read from the
	/// last character of the label, so "PLAYER 2" gives 2. This works only for single-digit
	/// numbers.
	/// </summary>
	public void SelectPlayer(int column) {
		PlaySound(Soundbank.submit_light_sound);
		selected_map = column;
		if (column == 0) {
			player_waiting = int.Parse(text_input_player1.text.Substring(text_input_player1.text.Length-1, 1));
			text_input_player1.text = "< " + text_input_player1.text + " >";
		} else if (column == 1) {
			player_waiting = int.Parse(text_input_player2.text.Substring(text_input_player2.text.Length-1, 1));
			text_input_player2.text = "< " + text_input_player2.text + " >";
		}
	}

	/// <summary>
	/// Starts waiting for a key for the given action. The column comes from the label's parent
	/// name, and the player number from that column's header label. Selection is cleared so that
	/// Update's key-capture branch takes over.
	/// </summary>
	public void SelectMapping(string input) {
		PlaySound(Soundbank.submit_light_sound);
		last_selected_object = event_system.currentSelectedGameObject;
		last_selected_object.GetComponent<Text>().text = "< ? >";
		player_category_waiting = last_selected_object.transform.parent.name == "Vertical3" ? 1 : 0;
		player_input_waiting = last_selected_object.transform.parent.name == "Vertical3" ? int.Parse(text_input_player2.text.Substring(text_input_player2.text.Length-1, 1)) : int.Parse(text_input_player1.text.Substring(text_input_player1.text.Length-1, 1));
		last_selected_object.GetComponent<Text>().text = "< ? >";
		event_system.SetSelectedGameObject(null);
		input_waiting = input;
	}

	/// <summary>
	/// Blocks SetMapping, and the next frame of Update, right after a remap, so the same key is not
	/// handled twice.
	/// </summary>
	private bool skip_next_frame = false;
	private GameObject last_selected_object;
	private static Dictionary<string, int> hc;

	/// <summary>
	/// Hands the waiting action and column to Remapping.ReplaceKeyboardMapping. Only a non-empty
	/// result saves the mapping and relabels the key. Selection then returns to the edited label,
	/// and every InputSprite under the menu is told to recheck its sprite.
	/// </summary>
	public void SetMapping(string input) {
		if (skip_next_frame) {
			return;
		}
		PlaySound(Soundbank.submit_light_sound);
		string result = Remapping.ReplaceKeyboardMapping(player_category_waiting, input_waiting);
		if (result != string.Empty) {
			Remapping.SaveKeyboardMapping(true);
			last_selected_object.GetComponent<Text>().text = GameManager.GetButtonName(input_waiting, player_input_waiting, true);
		}

		event_system.SetSelectedGameObject(last_selected_object);
		last_selected_object = null;
		input_waiting = string.Empty;
		skip_next_frame = true;
		InputSprite[] input_sprites = this.transform.GetComponentsInChildren<InputSprite>();
		foreach (var input_sprite in input_sprites) {
			input_sprite.DoCheckSprite();
		}
	}

	/// <summary>
	/// Shows an option row's arrows in white while the row is focused. DeselectOption sets them
	/// back to black.
	/// </summary>
	public void SelectOption(GameObject go) { 
		((Image)go.transform.FindChild("ArrowLeft").GetComponent<Image>()).color = new Color(1f, 1f, 1f, 1f);
		((Image)go.transform.FindChild("ArrowRight").GetComponent<Image>()).color = new Color(1f, 1f, 1f, 1f);
	}

	public void DeselectOption(GameObject go) { 
		((Image)go.transform.FindChild("ArrowLeft").GetComponent<Image>()).color = new Color(0f, 0f, 0f, 1f);
		((Image)go.transform.FindChild("ArrowRight").GetComponent<Image>()).color = new Color(0f, 0f, 0f, 1f);
	}
	#endregion
	#region OPTIONS
	public GameObject language_panel;
	public GameObject sfx_panel;
	public GameObject music_panel;
	public GameObject fullscreen_panel;
	public GameObject resolution_panel;
	public GameObject gamma_panel;
	public GameObject hints_panel;
	public GameObject display_panel;

	/// <summary>
	/// Whole steps from 0 to 10, so one step changes Toolbox volume by 0.1.
	/// </summary>
	private int music_volume = 10;
	private int sound_volume = 10;

	/// <summary>
	/// Changes one option by dir and shows the new value. Setting transition_time to 0.5, or 0.8
	/// for gamma, acts as the repeat delay for a held stick, because Update acts on options only at
	/// 1. Language cycles and rebuilds every text; volumes clamp to 0 to 10; gamma moves by 1
	/// between 80 and 120; fullscreen, hints and display toggle whatever dir is.
	/// </summary>
	void SwitchOptions(GameObject go, int dir) {
		transition_time = 0.5f;
		if (go == controls) {

		} else if(go == language) {
			Toolbox.SetLanguage((dir == -1) ? Toolbox.language.GetPrevious() : Toolbox.language.GetNext());
			((Text)language_panel.transform.FindChild("Value").GetComponent<Text>()).text = "";
			FillTitles();
			initialized = false;
		} else if (go == sfx) {
			if ((dir == 1 && sound_volume < 10) || (dir == -1 && sound_volume > 0)) {
				sound_volume += dir;
				Toolbox.sound_volume = sound_volume / 10f;
				PlaySound(Soundbank.navigate_sound);
				((Text)sfx_panel.transform.FindChild("Value").GetComponent<Text>()).text = sound_volume.ToString() + "";
				Toolbox.UpdateVolume();
			}
		} else if (go == music) {
			if ((dir == 1 && music_volume < 10) || (dir == -1 && music_volume > 0)) {
				music_volume += dir;
				Toolbox.music_volume = music_volume / 10f;
				((Text)music_panel.transform.FindChild("Value").GetComponent<Text>()).text = music_volume.ToString() + "";
				Toolbox.UpdateVolume();
			}
		} else if (go == fullscreen) {
			bool enable_fullscreen = !Toolbox.fullscreen;
			Screen.fullScreen = enable_fullscreen;
			Toolbox.fullscreen = enable_fullscreen;
			((Text)fullscreen_panel.transform.FindChild("Switch").GetComponent<Text>()).text = enable_fullscreen ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
			if (enable_fullscreen) {
				Toolbox.CheckResolution();
			}
			var resolution_text = (Text)resolution_panel.transform.FindChild("Switch").GetComponent<Text>();
			resolution_text.text = Toolbox.width + "*" + Toolbox.height;
        } else if (go == resolution) {
			((Text)resolution_panel.transform.FindChild("Switch").GetComponent<Text>()).text = Toolbox.SwitchResolution(dir);
		} else if (go == gamma) {
			if((dir == 1 && Toolbox.gamma < 120f) || (dir == -1 && Toolbox.gamma > 80f)) {
				this.transition_time = 0.8f;
				PlaySound(Soundbank.navigate_sound);
				Toolbox.gamma += dir;
				((Text)gamma_panel.transform.FindChild("Value").GetComponent<Text>()).text = Toolbox.gamma + "";
				GameManager.camera_zoom.UpdateGamma();
			}
		} else if (go == hints) {
			bool display_hints = !Toolbox.show_hints;
			Toolbox.show_hints = display_hints;
			((Text)hints_panel.transform.FindChild("Switch").GetComponent<Text>()).text = display_hints ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
		} else if (go == display) {
			var crt = !Toolbox.display_crt;
			Toolbox.display_crt = crt;
			((Text)display_panel.transform.FindChild("Switch").GetComponent<Text>()).text = crt ? Toolbox.language.GetData("OPTIONS_DISPLAY_CRT").ToUpper() : Toolbox.language.GetData("OPTIONS_DISPLAY_STANDARD").ToUpper();
			GameManager.camera_zoom.UpdateDisplay();
		}
	}
	#endregion

	#region Levels and Difficulty
	/// <summary>
	/// Moves the current mode's level index by dir and returns false at either end without changes.
	/// On success the new level is shown, the scores are refilled, and a slide and sound start.
	/// </summary>
	bool SwitchLevel(int dir) {
		if (GetGameModeIndex() == 0) {
			if (game_level_index + dir < 0 || game_level_index + dir == game_levels.Length) { 
				return false;
			}
			game_levels[game_level_index].GetComponent<Animator>().SetTrigger("Disappear");
			game_level_index += dir;
			DisplayLevel();
			text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + game_level_index).ToUpper();
		} else if (GetGameModeIndex() == 1) {
			if (game_level_versus_index + dir < 0 || game_level_versus_index + dir == game_levels_versus.Length) { 
				return false;
			}
			game_levels_versus[game_level_versus_index].GetComponent<Animator>().SetTrigger("Disappear");
			game_level_versus_index += dir;
			game_levels_versus[game_level_versus_index].GetComponent<Animator>().SetTrigger("Appear");
			DisplayLevel();
			text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + game_level_versus_index).ToUpper();
		} else if (GetGameModeIndex() == 2) {
			if (game_level_survival_index + dir < 0 || game_level_survival_index + dir == game_levels_survival.Length) { 
				return false;
			}
			game_levels_survival[game_level_survival_index].GetComponent<Animator>().SetTrigger("Disappear");
			game_level_survival_index += dir;
			game_levels_survival[game_level_survival_index].GetComponent<Animator>().SetTrigger("Appear");
			DisplayLevel();
			text_level_name.text = game_level_survival_index + " " + Toolbox.language.GetData("UNLOCK_ARENA_" + (game_level_survival_index + 1)).ToUpper();
		} else if (GetGameModeIndex() == 3) {
			if (game_level_challenge_index + dir < 0 || game_level_challenge_index + dir == game_levels_challenge.Length) { 
				return false;
			}
			game_levels_challenge[game_level_challenge_index].GetComponent<Animator>().SetTrigger("Disappear");
			game_level_challenge_index += dir;
			game_levels_challenge[game_level_challenge_index].GetComponent<Animator>().SetTrigger("Appear");
			DisplayLevel();
			text_level_name.text = Toolbox.language.GetData("MENU_LEVEL_" + game_level_challenge_index).ToUpper();
		}

		FillScore();

		transition = dir;
		transition_time = 0f;

		PlaySound(Soundbank.level_switch_sound);
		return true;
	}

	/// <summary>
	/// Keeps the index within 0 to 2 and shows again the arrow that had been hidden at the old end.
	/// The new value is stored in Toolbox as 1 to 3, and the scores are refreshed.
	/// </summary>
	void SwitchDifficulty(int dir) {
		if (this.game_difficulty_index + dir < 0 || this.game_difficulty_index + dir == 3) {
			return;
		}

		if (this.game_difficulty_index == 0) {
			difficulty_up_arrow.GetComponent<Image>().enabled = true;
		} else if (this.game_difficulty_index == 2) {
			difficulty_down_arrow.GetComponent<Image>().enabled = true;
		}
		
		this.game_difficulty_index += dir;

		if (this.game_difficulty_index == 0) {
			difficulty_up_arrow.GetComponent<Image>().enabled = false;
		} else if (this.game_difficulty_index == 2) {
			difficulty_down_arrow.GetComponent<Image>().enabled = false;
		}

		text_difficulty.text = Toolbox.language.GetData("MENU_DIFFICULTY_" + this.game_difficulty_index).ToUpper();
		Toolbox.difficulty = this.game_difficulty_index + 1;
		
		FillScore();

		PlaySound(Soundbank.navigate_sound);
	}

	#endregion

	#region Players and Bots
	/// <summary>
	/// Joins a slot at character 0 and marks it not ready. When character 0 is taken, SwitchPlayer
	/// moves on to a free one, and the check repeats up to four times.
	/// </summary>
	void AddPlayer(int player) {
		if (current_bot > 0) {
			game_players[0].transform.FindChild("PressY").gameObject.SetActive(false);
		}
		this.nb_players++;
		GameObject go = game_players[player - 1];
		go.transform.FindChild("HaloOFF").gameObject.SetActive(false);
		go.transform.FindChild("PressA").gameObject.SetActive(false);
		go.transform.FindChild("Player").gameObject.SetActive(true);
		go.transform.FindChild("Player/Name").GetComponent<Text>().text = character_names[0].ToString();
		players_index[player - 1] = 0;
		ready[player - 1] = false;

		for (int i = 0; i < 4; i++) {
			if (players_taken.Contains(players_index[player - 1])) {
				this.selection_transitions[player - 1] = 1f;
				SwitchPlayer(player, 1);
			}
		}
		PlaySound("Submit");
	}

	/// <summary>
	/// Syringe index per slot, or -1 while the slot is still choosing its fighter. Update uses the
	/// -1 to decide which list is browsed.
	/// </summary>
	private int[] syringues_index = new int[4] {-1,-1,-1,-1};

	/// <summary>
	/// Puts a bot into the lowest empty slot. The slot is shown if needed, and the bot flag is
	/// stored in both PlayerPrefs and bots_index before joining it like a player. For example, with
	/// slots 1 and 2 filled, the bot takes slot 3.
	/// </summary>
	void AddBot() {
		current_bot = nb_players + 1;
		for (int i = 0; i < 4; ++i) {
			if (this.players_index[i] == -1) {
				current_bot = i + 1;
				break;
			}
		}

		if (current_bot <= 4 && !this.game_players[current_bot - 1].activeSelf) {
			AddSlot(current_bot - 1);
		}

		PlayerPrefs.SetInt(Global.string_bot + current_bot, 1);
		this.bots_index[current_bot - 1] = 1;
		AddPlayer(current_bot);
	}

	/// <summary>
	/// Activates a slot card in its empty "press" state, ready for a player to join.
	/// </summary>
	void AddSlot(int index) {
		GameObject go = game_players[index];
		go.SetActive(true);
		go.GetComponent<Animator>().SetInteger("Player", 0);
		go.GetComponent<Animator>().SetTrigger("AppearRight");
		go.GetComponent<Animator>().SetInteger("Selection", 1);
		go.transform.FindChild("HaloOFF").gameObject.SetActive(true);
		go.transform.FindChild("PressA").gameObject.SetActive(true);
		go.transform.FindChild("PressA").GetComponentInChildren<Image>().SetNativeSize();
		go.transform.FindChild("Player").gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Steps the slot's character by dir with wrap-around between 0 and 3. It recurses past names
	/// equal to NONE and past characters already confirmed by other slots.
	/// </summary>
	void SwitchPlayer(int player, int dir) { 
		int index = players_index[player - 1] + dir;

		if (index < 0) { 
			index = 3;
		} if (index >= 4) { 
			index = 0;
		}

		players_index[player - 1] = index;
		if (character_names[index] == Character.Name.NONE || players_taken.Contains(players_index[player - 1])) {
			this.SwitchPlayer(player, dir);
			return;
		}

		var go = game_players[player - 1];
		var animator = go.GetComponent<Animator>();
		animator.SetInteger("Player", index);
		if (dir == 1) {
			animator.SetTrigger("AppearRight");
		} else {
			animator.SetTrigger("AppearLeft");
		}
		go.transform.FindChild("Player/Name").GetComponent<Text>().text = character_names[index].ToString();
		go.transform.FindChild("Number").GetComponent<Text>().text = Toolbox.language.GetData("PLAYER").ToUpper() + " " + player;
		PlaySound(Soundbank.navigate_sound);
	}

	/// <summary>
	/// Shows the locked sprite until the syringe type is unlocked. Unlocked syringes use the golden
	/// set once the golden display is unlocked.
	/// </summary>
	private Sprite GetSyringeSprite(int index) {
		Sprite sprite = syringue_locked_sprites[index];
		if (Toolbox.IsUnlockedSyringue(syringue_types[index])) {
				sprite = Toolbox.IsUnlockedSyringeDisplay(Syringue.Display.GOLDEN) ? syringue_gold_sprites[index] : syringue_sprites[index];
		} 
		return sprite;
	}

	/// <summary>
	/// Steps the slot's syringe by dir with wrap-around over all syringe types. Locked types can be
	/// browsed but not confirmed.
	/// </summary>
	void SwitchSyringue(int player, int dir) {
		int index = syringues_index[player - 1] + dir;

		if (index < 0) { 
			index = syringue_types.Length - 1;
		} else if (index == syringue_types.Length) { 
			index = 0;
		}

		syringues_index[player - 1] = index;
		
		var go = game_players[player - 1];
		var animator = go.GetComponent<Animator>();
		if (dir == 1) {
			animator.SetTrigger("AppearRight");
		} else {
			animator.SetTrigger("AppearLeft");
		}

		go.transform.FindChild("Syringue/Name").GetComponent<Text>().text = Toolbox.language.GetData("SYRINGE_" + syringue_types[index].ToString());
		go.transform.FindChild("Syringue/Description").GetComponent<Text>().text = Toolbox.language.GetData("SYRINGE_" + syringue_types[index].ToString() + "_DESC");
		go.transform.FindChild("Syringue/Sprite").GetComponent<Image>().sprite = GetSyringeSprite(index);
		go.transform.FindChild("Syringue/Sprite").GetComponent<Image>().SetNativeSize();
		go.transform.FindChild("Number").GetComponent<Text>().text = Toolbox.language.GetData("PLAYER").ToUpper() + " " + player;
		PlaySound(Soundbank.navigate_sound);
	}

	/// <summary>
	/// Confirms the fighter unless another slot already took it, then moves the slot to syringe
	/// choice at index 0. The 1-based character index is saved under the player's key.
	/// </summary>
	void ValidatePlayer(int player) {
		int index = player - 1;
		if (players_taken.Contains(players_index[index])) {
			return;
		}
		syringues_index[index] = 0;
		var go = game_players[index];
		go.transform.FindChild("Player").gameObject.SetActive(false);
		go.transform.FindChild("Syringue").gameObject.SetActive(true);
		go.GetComponent<Animator>().SetInteger("Selection", 2);
		go.GetComponent<Animator>().SetInteger("Syringue", 0);
		go.transform.FindChild("Syringue/Name").GetComponent<Text>().text = Toolbox.language.GetData("SYRINGE_" + syringue_types[0].ToString());
		go.transform.FindChild("Syringue/Description").GetComponent<Text>().text = Toolbox.language.GetData("SYRINGE_" + syringue_types[0].ToString() + "_DESC");
		go.transform.FindChild("Syringue/Sprite").GetComponent<Image>().sprite = GetSyringeSprite(0);
		go.GetComponent<Animator>().SetTrigger("AppearRight");
		players_taken.Add(players_index[index]);
		PlaySound("SubmitLight");

		PlayerPrefs.SetInt(Global.string_player + player, players_index[index] + 1);
	}

	/// <summary>
	/// Returns the slot from syringe choice to fighter choice. Its fighter is released for others,
	/// and -1 is stored as its saved character.
	/// </summary>
	void UnselectPlayer(int player) { 
		int index = player - 1;
		syringues_index[index] = -1;
		var go = game_players[index];
		go.transform.FindChild("Player").gameObject.SetActive(true);
		go.transform.FindChild("Syringue").gameObject.SetActive(false);
		go.GetComponent<Animator>().SetInteger("Selection", 1);
		go.GetComponent<Animator>().SetTrigger("AppearRight");
		players_taken.Remove(players_index[index]);
		PlaySound("CancelLight");

		PlayerPrefs.SetInt(Global.string_player + player, -1);
	}
	
	/// <summary>
	/// Empties the slot and clears its bot flag. current_bot becomes the highest slot that still
	/// holds a bot, or 0. Slots above GameManager.nb_player_max are hidden.
	/// </summary>
	void RemovePlayer(int player) {
		this.nb_players--;
		int index = player - 1;
		PlaySound("Cancel");
		var go = game_players[index];
		go.transform.FindChild("HaloOFF").gameObject.SetActive(true);
		go.transform.FindChild("PressA").gameObject.SetActive(true);
		go.transform.FindChild("PressA").GetComponentInChildren<Image>().SetNativeSize();
		go.transform.FindChild("Player").gameObject.SetActive(false);
		go.GetComponent<Animator>().SetInteger("Player", 0);
		go.GetComponent<Animator>().SetTrigger("AppearRight");
		players_index[index] = -1;
		ready[index] = true;
		bots_index[index] = 0;

		this.current_bot = 0;
		for (int i = 3; i >= 0; --i) {
			if (this.bots_index[i] == 1) {
				this.current_bot = i + 1;
				break;
			}
		}

		if (player > GameManager.nb_player_max) {
			this.game_players[index].SetActive(false);
		}
		PlaySound("CancelLight");
	}
	
	/// <summary>
	/// Confirms the syringe only when its type is unlocked. The slot's ready card then shows the
	/// fighter's name and the syringe sprite, and the syringe index is saved.
	/// </summary>
	void ValidateSyringue(int player) {
		int index = player - 1;
		if (!Toolbox.IsUnlockedSyringue(syringue_types[syringues_index[index]])) {
			return;
		}

		var go = game_players[index];
		go.transform.FindChild("Syringue").gameObject.SetActive(false);
		go.transform.FindChild("Ready").gameObject.SetActive(true);
		go.transform.FindChild("Ready/Name").GetComponent<Text>().text = game_players[index].transform.FindChild("Player/Name").GetComponent<Text>().text;
		go.transform.FindChild("Ready/Syringue").GetComponent<Image>().sprite = GetSyringeSprite(syringues_index[index]);
		go.transform.FindChild("Ready/Syringue").GetComponent<Image>().SetNativeSize();
		go.GetComponent<Animator>().SetTrigger("Ready");
		ready[index] = true;
		PlaySound("SubmitLight");

		PlayerPrefs.SetInt(Global.string_syringe + player, syringues_index[index]);
	}

	/// <summary>
	/// Takes the slot from ready back to syringe choice. For slot 1, the add-bot prompt is hidden
	/// as well.
	/// </summary>
	void UnselectSyringue(int player) {
		if (player == 1) {
			game_players[0].transform.FindChild("PressY").gameObject.SetActive(false);
		}
		int index = player - 1;
		PlaySound("Cancel");

		game_players[index].transform.FindChild("Syringue").gameObject.SetActive(true);
		game_players[index].transform.FindChild("Ready").gameObject.SetActive(false);
		game_players[index].GetComponent<Animator>().SetInteger("Selection", 2);
		game_players[index].GetComponent<Animator>().SetTrigger("AppearRight");
		ready[index] = false;
		PlaySound("CancelLight");
	}
	
	/// <summary>
	/// Toggles friendly fire, shows the new state and saves it through Toolbox right away.
	/// </summary>
	void SwitchFriendlyFire() {
		friendly_fire = !friendly_fire;
		Toolbox.friendly_fire = friendly_fire;
		text_ff.text = Toolbox.language.GetData("MENU_FRIENDLY_FIRE_" + (friendly_fire ? "1" : "0")).ToUpper();
		Toolbox.Instance.SaveData();
		PlaySound(Soundbank.navigate_sound);
	}
	#endregion

	#region Controls
	/// <summary>
	/// Name of the action waiting for a new key. An empty string means no remap is in progress,
	/// which Update checks each frame.
	/// </summary>
	private string input_waiting = string.Empty;
	/// <summary>
	/// Player number of the column being remapped, used to show the new key name in SetMapping.
	/// </summary>
	private int player_input_waiting = 1;
	# endregion 
}
