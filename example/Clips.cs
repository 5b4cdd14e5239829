// The host's part for the art on the path: animation clips and Animator controllers are art and are not written; the Animator
// stand-in makes no transitions and fires no animation events. What the menu's and the credits' controllers and clips do is done
// here as they would do it: a trigger the game sets takes the controller from a state to the next one, whose clip sends its
// animation events (SendMessage) as it starts and as it ends. The menu's buttons (scene data: navigation, onClick, cancel and
// select triggers) are here too.
// Below them, the characters' controllers (Player, Enemy, their Character), the leeches', the Level 1 intro's, the bosses' and the
// set-pieces' whose clips send events, in tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// from a state, on a condition (a trigger, used up; "!name": a bool that is false), to a state; its clip's events at start and
// at end; then the state it rests in. A state the code plays itself has no from.
using Transition = (string from, string when, string to, string[] start, string[] end, string then);

public static class Clips
{
	// the menu's controller
	static readonly Transition[] menu_controller = {
		("Start", "Select", "Main", new[] { "DisplayMain" }, new[] { "EndDisplayMain" }, "Modes"),
		("Modes", "Select", "ModeSelected", new[] { "DisplayLevels" }, new string[0], "LevelSelection"),
		("LevelSelection", "Select", "LevelSelected", new[] { "DisplayPlayers", "ShowPlayers" }, new string[0], "PlayerSelection"),
		("LevelSelection", "Back", "BackFromLevels", new[] { "GoBackFromLevels" }, new[] { "EndGoBackFromLevels" }, "Modes"),
		("PlayerSelection", "Back", "BackFromPlayers", new[] { "GoBackFromPlayers" }, new[] { "EndGoBackFromPlayers" }, "LevelSelection"),
		("Modes", "Leaderboards", "LeaderboardsSelected", new[] { "DisplayLeaderbards" }, new[] { "EndDisplayLeaderbards" }, "Leaderboards"),
		("Leaderboards", "Back", "BackFromLeaderboards", new[] { "GoBackFromLeaderboards" }, new[] { "EndGoBackFromLeaderboards" }, "Modes"),
		("Modes", "Achievements", "AchievementsSelected", new[] { "DisplayAchievements" }, new[] { "EndDisplayAchievements" }, "Achievements"),
		("Achievements", "Back", "BackFromAchievements", new string[0], new[] { "EndGoBackFromAchievements" }, "Modes"),
		("Modes", "Credits", "CreditsSelected", new[] { "DisplayCredits" }, new[] { "EndDisplayCredits" }, "Credits"),
		("Credits", "Back", "BackFromCredits", new[] { "GoBackFromCredits" }, new[] { "EndGoBackFromCredits" }, "Modes"),
	};

	// the credits: "Start" shows the first page; each "Hide" fades a page out and shows the next; no longer "Playing", the last
	// page fades out and they end
	static readonly Transition[] credits_controller = {
		(null, null, "Start", new string[0], new[] { "DisplayTexts" }, "Show"),
		("Show", "!Playing", "End", new[] { "DisplayTexts" }, new[] { "End" }, "Ended"),
		("Show", "Hide", "Hide", new string[0], new[] { "DisplayTexts" }, "Show"),
	};

	// the achievement pop-up: shown, then hidden at the end of its clip
	static readonly Transition[] popup_controller = { (null, null, "Show", new string[0], new string[0], "Hidden") };

	// the default states of the menu's controllers, and its buttons
	public static void Menu(Menu menu)
	{
		Animator animator = menu.GetComponent<Animator>();
		animator.Play("Start");
		menu.start.GetComponent<Animator>().Play("Idle");
		GameObject leaderboard = menu.text_leaderboard.gameObject, story = menu.text_leaderboard_story.gameObject, survival = menu.text_leaderboard_survival.gameObject;
		CanvasGroup boards = story.transform.parent.GetComponent<CanvasGroup>();
		GameObject[] options = { menu.controls, menu.language, menu.sfx, menu.music, menu.fullscreen, menu.resolution, menu.gamma, menu.hints, menu.display };
		Column(menu.modes, leaderboard, menu.text_achievements.gameObject, menu.text_options.gameObject, menu.text_credits.gameObject, menu.text_quit.gameObject);
		Column(options);
		Column(story, survival);

		OnClick.Add(menu.modes, menu.DisplayParty);
		OnClick.Add(menu.levels, () => {
			menu.SelectLevel();
			animator.SetTrigger("Select");
			menu.event_system.SetSelectedGameObject(menu.players);
		});
		CancelTrigger.Add(menu.levels, () => Back(menu));
		OnClick.Add(leaderboard, () => { boards.alpha = 1f; menu.event_system.SetSelectedGameObject(story); });
		OnClick.Add(story, () => { menu.SetLeaderboardMode(0); animator.SetTrigger("Leaderboards"); });
		OnClick.Add(survival, () => { menu.SetLeaderboardMode(2); animator.SetTrigger("Leaderboards"); });
		foreach (GameObject mode in new[] { story, survival }) CancelTrigger.Add(mode, () => { boards.alpha = 0f; menu.event_system.SetSelectedGameObject(leaderboard); });
		CancelTrigger.Add(menu.leaderboards, () => Back(menu));
		OnClick.Add(menu.text_achievements.gameObject, () => { menu.SelectAchievements(); animator.SetTrigger("Achievements"); });
		CancelTrigger.Add(menu.achievements, () => Back(menu));
		OnClick.Add(menu.text_options.gameObject, () => { menu.DisplayOptions(); menu.event_system.SetSelectedGameObject(menu.controls); });
		foreach (GameObject option in options) CancelTrigger.Add(option, () => {
			menu.HideOptions();
			menu.SaveOptions();
			menu.event_system.SetSelectedGameObject(menu.text_options.gameObject);
		});
		Controls(menu, menu.event_system, menu.controls);
		OnClick.Add(menu.text_credits.gameObject, () => { menu.SelectCredits(); animator.SetTrigger("Credits"); });
		OnClick.Add(menu.text_quit.gameObject, menu.Quit);
		menu.event_system.selectionChanged += (deselected, selected) => {
			if (deselected == leaderboard) menu.UnselectLeaderboard();
			if (selected == leaderboard) menu.SelectLeaderboard();
		};
	}

	// the controls panel of the main menu or of the pause menu (fields of the same names): a column of keys a keyboard layout, side
	// by side (the second one's under "Vertical3", as SelectMapping reads), each row waiting for the key that replaces its own; the
	// column's player row chooses the player it drives; then the defaults; a cancel goes back to the controls row
	static void Controls(MonoBehaviour menu, EventSystem events, GameObject controls)
	{
		Text Field(string name) => (Text)menu.GetType().GetField(name).GetValue(menu);
		string[] actions = { "Start", "Select", "Up", "Down", "Left", "Right", "Jump", "Grab", "Punch", "Kick", "Sample", "Dash", "Life", "Berserk" };
		GameObject restore = Field("text_input_restore").gameObject;
		Transform vertical3 = Scenes.Obj("Vertical3", menu.transform).transform;
		OnClick.Add(controls, () => menu.SendMessage("FillControlPanel"));
		OnClick.Add(restore, () => menu.SendMessage("ResetMapping"));
		CancelTrigger.Add(restore, () => events.SetSelectedGameObject(controls));
		GameObject[][] columns = new GameObject[2][];
		for (int c = 0; c < 2; c++)
		{
			int column = c;
			columns[c] = actions.Select(a => Field((c == 0 ? "text_input_" : "text_input2_") + a.ToLower()).gameObject).Prepend(Field("text_input_player" + (c + 1)).gameObject).ToArray();
			OnClick.Add(columns[c][0], () => menu.SendMessage("SelectPlayer", column));
			for (int i = 1; i < columns[c].Length; i++)
			{
				string action = actions[i - 1];
				OnClick.Add(columns[c][i], () => menu.SendMessage("SelectMapping", action));
				if (c == 1) columns[c][i].transform.SetParent(vertical3, false);
			}
			foreach (GameObject row in columns[c]) CancelTrigger.Add(row, () => events.SetSelectedGameObject(controls));
			Column(columns[c].Append(restore).ToArray());
		}
		for (int i = 0; i < columns[0].Length; i++) Row(columns[0][i], columns[1][i]);
		restore.GetComponent<Button>().navigation = new Navigation { selectOnUp = columns[0].Last().GetComponent<Button>() };
	}

	// the pause menu's buttons, wired as the GlobalObject made from its prefab wakes (the handlers here are closures, which
	// Instantiate doesn't copy): its rows, resume and those a yes/no panel confirms, a cancel back to resume; the options'
	// column, a cancel back to the options row that saves them; its controls panel as the main menu's
	public class PauseButtons : MonoBehaviour
	{
		void Awake()
		{
			PauseMenu pause = GetComponent<PauseMenu>();
			EventSystem events = pause.event_system;
			GameObject[] rows = { pause.resume, pause.text_load_last.gameObject, pause.text_restart.gameObject, pause.text_options.gameObject,
				pause.text_menu.gameObject, pause.text_desktop.gameObject };
			Column(rows);
			OnClick.Add(pause.resume, pause.Resume);
			foreach (GameObject row in rows) CancelTrigger.Add(row, () => events.SetSelectedGameObject(pause.resume));
			Confirm(pause, pause.text_load_last, pause.text_load_last_confirm, pause.text_load_last_yes, pause.text_load_last_no, pause.LoadLastCheckpoint);
			Confirm(pause, pause.text_restart, pause.text_restart_confirm, pause.text_restart_yes, pause.text_restart_no, pause.RestartLevel);
			Confirm(pause, pause.text_menu, pause.text_menu_confirm, pause.text_menu_yes, pause.text_menu_no, pause.ReturnToMenu);
			Confirm(pause, pause.text_desktop, pause.text_desktop_confirm, pause.text_desktop_yes, pause.text_desktop_no, pause.Quit);
			GameObject[] options = { pause.controls, pause.sfx, pause.music, pause.fullscreen, pause.resolution, pause.gamma, pause.hints, pause.display,
				pause.friendly_fire, pause.shake, pause.rumble };
			CanvasGroup panel = Scenes.Obj("Options", pause.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
			Column(options);
			OnClick.Add(pause.text_options.gameObject, () => { panel.alpha = 1f; events.SetSelectedGameObject(pause.controls); });
			foreach (GameObject option in options) CancelTrigger.Add(option, () => {
				panel.alpha = 0f;
				pause.SaveData();
				events.SetSelectedGameObject(pause.text_options.gameObject);
			});
			Controls(pause, events, pause.controls);
		}

		// a row confirmed on its panel: the row shows it, yes selected; yes does it, no or a cancel goes back to the row
		static void Confirm(PauseMenu pause, Text row, Text question, Text yes, Text no, Action action)
		{
			CanvasGroup panel = Scenes.Obj(row.name + "_panel", pause.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
			foreach (Text text in new[] { question, yes, no }) text.transform.SetParent(panel.transform, false);
			Row(yes.gameObject, no.gameObject);
			Action back = () => { panel.alpha = 0f; pause.event_system.SetSelectedGameObject(row.gameObject); };
			OnClick.Add(row.gameObject, () => { panel.alpha = 1f; pause.event_system.SetSelectedGameObject(yes.gameObject); });
			OnClick.Add(yes.gameObject, () => { panel.alpha = 0f; action(); });
			OnClick.Add(no.gameObject, back);
			foreach (Text text in new[] { yes, no }) CancelTrigger.Add(text.gameObject, back);
		}
	}

	// a column of buttons, each row's up and down
	static void Column(params GameObject[] rows)
	{
		Button[] buttons = rows.Select(row => row.GetComponent<Button>() ?? row.AddComponent<Button>()).ToArray();
		for (int i = 0; i < buttons.Length; i++)
			buttons[i].navigation = new Navigation { selectOnUp = i > 0 ? buttons[i - 1] : null, selectOnDown = i + 1 < buttons.Length ? buttons[i + 1] : null };
	}

	// two buttons side by side, each one's left or right
	static void Row(GameObject left, GameObject right)
	{
		Button l = left.GetComponent<Button>() ?? left.AddComponent<Button>(), r = right.GetComponent<Button>() ?? right.AddComponent<Button>();
		l.navigation = new Navigation { selectOnUp = l.navigation.selectOnUp, selectOnDown = l.navigation.selectOnDown, selectOnRight = r };
		r.navigation = new Navigation { selectOnUp = r.navigation.selectOnUp, selectOnDown = r.navigation.selectOnDown, selectOnLeft = l };
	}

	// a cancel back out of a panel, as the menu's code goes back from the players' panel
	static void Back(Menu menu)
	{
		menu.GetComponent<Animator>().SetTrigger("Back");
		menu.PlaySound("Cancel");
		menu.Back();
	}

	// after each frame, as the animators' update would: one transition a frame
	public static void Frame()
	{
		foreach (Menu menu in UnityEngine.Object.FindObjectsOfType<Menu>()) Run(menu, menu_controller);
		foreach (Credits credits in UnityEngine.Object.FindObjectsOfType<Credits>()) Run(credits, credits_controller);
		if (Toolbox.Instance != null) Run(Toolbox.Instance.achievement_animator, popup_controller);
		Controllers();
	}

	static void Run(Component owner, Transition[] controller)
	{
		Animator animator = owner.GetComponent<Animator>();
		if (!animator.isActiveAndEnabled) return;
		AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
		foreach (var t in controller)
		{
			if (state.IsName(t.to) && state.normalizedTime >= 1f)
			{
				animator.Play(t.then, 0, 0f);
				foreach (string e in t.end) owner.SendMessage(e);
				return;
			}
			else if (t.from != null && state.IsName(t.from) && (t.when[0] == '!' ? !animator.GetBool(t.when.Substring(1)) : animator.GetBool(t.when)))
			{
				if (t.when[0] != '!') animator.ResetTrigger(t.when);
				animator.Play(t.to, 0, 0f);
				foreach (string e in t.start) owner.SendMessage(e);
				return;
			}
		}
	}

	// a Button's onClick and a cancel EventTrigger: what the scene file wires to submit and to cancel
	class OnClick : MonoBehaviour, ISubmitHandler
	{
		Action action;
		public static void Add(GameObject button, Action action) { button.AddComponent<OnClick>().action = action; }
		public void OnSubmit(BaseEventData data) { action(); }
	}

	class CancelTrigger : MonoBehaviour, ICancelHandler
	{
		Action action;
		public static void Add(GameObject target, Action action) { target.AddComponent<CancelTrigger>().action = action; }
		public void OnCancel(BaseEventData data) { action(); }
	}

	// ---- The characters' controllers, and those of the other objects whose Animator plays states of their own ----
	// One controller a class, found from the class of a component beside the Animator, then up its base classes (Player, then
	// Character): a class's own table comes before its base's; a class with no table of its own gets none.
	// Its transitions, in order, the first that holds is taken: from the states listed ("*" any, "-Name" but that one, "Combo*" a
	// family), when the parameters the game sets say so ("Catched Punch=2": Catched is on and Punch is 2; "!Grab": Grab is off;
	// <, > too), to a state ("Combo{Combo}": the value of Combo in the name); one whose condition comes back while the state it
	// started still plays starts it again (a second blow of the same combo step).
	// Its clips: the state, the animation events it sends as its normalizedTime crosses their fraction ("Punch@0.3",
	// "TakeSyringue(1)@0.1" with an int), and the state it goes to when it ends (null: it holds, or loops, until a transition or
	// the game's code leaves it).
	class Controller
	{
		public string start;	// the default state, played when the Animator has none
		public string[] triggers = new string[0];	// trigger parameters: the transition that reads one consumes it
		public (string from, string when, string to)[] transitions = new (string, string, string)[0];
		public (string state, string events, string then)[] clips = new (string, string, string)[0];
	}

	const string Rest = "Idle Walk Run Waiting IdleSpeak", Act = Rest + " Combo* PunchWeapon PunchGround*",
		Dead = "Dying Dead DeadStab DeadSlice TakeFatality*", Down = "LayDown HitGrounded BlockGroundPunch EscapeGround " + Dead;
	static string AnyBut(string states) => "* -" + states.Replace(" ", " -");

	static readonly Dictionary<Type, Controller> controllers = new Dictionary<Type, Controller> {
		// Player and Enemy: the states the Character's code plays, reads (anim_info.IsName) and waits for, and its clips' events
		[typeof(Character)] = new Controller {
			start = "Idle",
			transitions = new[] {
				// what happens to him, from any state: a fatality, a death, a hold and his struggle, a fall, a knock-down, a hit
				("*", "Special=-11", "TakeFatalityHead"), ("*", "Special=-12", "TakeFatalityThroat"), ("*", "Special=-13", "TakeFatalityThrow"),
				("*", "Special=-3 Life=0", "DeadStab"), ("*", "Special=-4", "DeadSlice"),
				(AnyBut(Dead), "Life=0 Punched Grounded !Catched", "Dying"),
				("Dying Dead", "Life>0", "LayDown"),
				("*", "Catched Punch=2", "EscapeCatched"), ("*", "Catched Punch=1", "BlockCatched"), ("*", "Catched Hited", "HitCatched"),
				("*", "Catched CatchedUp", "CatchedUp"), ("*", "Catched CatchedBack", "CatchedBack"), ("*", "Catched", "Catched"),
				(AnyBut(Down + " Ejected"), "Punched !Grounded Ejected", "Ejected"),
				(AnyBut(Down + " Ejected FallUp FallDown"), "Punched !Grounded", "FallUp"),
				("LayDown HitGrounded BlockGroundPunch", "Punched Grounded Punch=2", "EscapeGround"),
				("LayDown HitGrounded", "Punched Grounded Punch=1", "BlockGroundPunch"),
				(AnyBut(Down), "Punched Grounded Struck", "HitGrounded"),
				(AnyBut(Down), "Punched Grounded", "LayDown"),
				(AnyBut("Hit HitBalls Vomit " + Down), "Hited !Punched", "Hit"), (AnyBut("Hit HitBalls Vomit " + Down), "Struck !Punched", "Hit"),
				// the focus: charged, released (ValidateFocus: Punch 2), on the ground, holding; the slash after a dash or a run
				("FocusGroundCharge FocusGroundCharged", "Focus Punch=2", "FocusGroundPunch"),
				("FocusCharge FocusCharged", "Focus Punch=2", "FocusPunch"),
				("GrabChargeFocus GrabChargedFocus", "Punch=2", "GrabFocus"),
				("FocusCharge FocusCharged FocusGroundCharge FocusGroundCharged GrabChargeFocus GrabChargedFocus", "!Focus", "Idle"),
				("DashForward Run Slash*", "Focus Dash=0 Combo=2", "SlashKick"),
				("DashForward Run Slash*", "Focus Dash=0 Combo=-1", "SlashWeapon"),
				("DashForward Run Slash*", "Focus Dash=0 Combo=1", "Slash"),
				(Act, "Focus Punch<0", "FocusGroundCharge"),
				("GrabHold", "Focus Grab", "GrabChargeFocus"),
				(Act, "Focus Punch=0 Dash=0", "FocusCharge"),
				// holding: blows, throws (Throw 1, 2 aside, 3 up, 4 down); the grab, the tackle, a weapon picked up or thrown
				("GrabHold", "Throw=4", "ThrowDown"), ("GrabHold", "Throw=3", "ThrowUp"), ("GrabHold", "Throw>0", "Throw"),
				("GrabHold", "Punch=1", "GrabPunch"),
				("Grab", "Grab Pick", "GrabHold"),
				("GrabHold", "!Pick", "Idle"),
				("DashForward Run", "Dash=1 Grab", "Tackle"),
				("Jump", "Grab !Grounded", "AirGrab"),
				(Act, "Grab !Pick Dash=0", "Grab"),
				(Act, "Throw<0", "ThrowWeapon"),
				(Act, "Pick Special=0 !Grab", "Pick"),
				// moves: dash (out of a hit only once the dash has ended it, as the player's does), jump, charge; blows: in the air, on the
				// ground, with a weapon, the combo's punches and kicks
				(Act + " Hit LayDown GrabHold", "Dash=1 !Hited", "DashForward"), (Act, "Dash=-1", "DashForward"),
				(Act, "Jump", "Jump"),
				(Act, "Charge=1", "Charge"),
				("Jump", "Punch=1 !Grounded", "AirCombo"),
				(Act, "Punch=-1 WeaponNone", "PunchGround"), (Act, "Punch=-1", "PunchGroundWeapon"),
				(Act, "Punch=1 Combo=-1", "PunchWeapon"),
				(Act, "Punch=1 Grounded", "Combo{Combo}"),
				(Act, "Punch>1 Grounded", "Combo{Combo}-{Punch}"),
				// back to rest when what held him there is over; walking and running
				("PunchGround PunchGroundWeapon", "Punch=0", "Idle"),
				("Jump", "Grounded !Jump", "Idle"), ("Fall", "Grounded", "Idle"),
				("Catched CatchedUp CatchedBack BlockCatched HitCatched", "!Catched", "Idle"),
				("Ejected FallUp FallDown", "Grounded !Punched", "Idle"),
				(Rest, "Run Speed>0", "Run"), (Rest, "Speed>0", "Walk"), ("Walk Run", "Speed=0", "Idle"),
			},
			clips = new[] {
				("ComboBerserk", "EndFocus@1", "Idle"),
				("Combo*-3", "ComboJump@0.05 Punch@0.15 ResetPunch@1", "Idle"),	// the jumping kick
				("Combo*", "Punch@0.05 ResetPunch@1", "Idle"),
				("PunchWeapon", "Punch@0.1 ResetPunch@1", "Idle"),
				("AirCombo", "StartPunchAir@0.2", "Jump"),
				("PunchGround*", "PunchGround@0.3 EndPunchGround@1", null),	// its end ends the ground punch (Punch 0: back to Idle)
				("FocusCharge", "ChargeFocus@1", "FocusCharged"),
				("FocusPunch", "Focus@0.3 EndFocus@1", "Idle"),
				("FocusGroundCharge", "ChargeFocus@1", "FocusGroundCharged"),
				("FocusGroundPunch", "FocusGround@0.3 EndFocusGround@1", "Idle"),
				("GrabChargeFocus", "ChargeFocus@1", "GrabChargedFocus"),
				("GrabFocus", "FocusGrab@0.3 EndPunchGrab@1 EndFocus@1", "GrabHold"),
				("Slash*", "StartSlash@0.1 Slash@0.3 EndFocus@1", "Idle"),
				("Tackle", "TackleHit@0.2 DoEndDash@1 EndGrab@1", "Idle"),
				("DashForward", "DoEndDash@1", "Idle"),
				("Jump", "Jump@0.1", null),
				("Land", "EndLand@1", "Idle"),
				("Fall", "Fall@0", null),
				("AirGrab", "GrabAir@0.2", "Jump"),
				("Grab", "Grab@0.3 EndGrab@1", "Idle"),
				("GrabPunch", "PunchGrab@0.3 EndPunchGrab@1", "GrabHold"),
				("ThrowWeapon", "ThrowWeapon@0.3 EndThrowWeapon@1", "Idle"),
				("ThrowDown", "ThrowDown@0.4 EndThrow@1", "Idle"),
				("Throw", "Throw@0.5 EndThrow@1", "Idle"), ("ThrowUp", "Throw@0.5 EndThrow@1", "Idle"),
				("Pick", "TakeWeapon@0.3 EndPick@1", "Idle"),
				("Charge", "ChargeTarget@0.5 EndCharge@1", "Idle"),
				("Fatality", "Fatality@0.5 EndFatality@1", "Idle"),
				("Hit", "EndHited@1 EndStruck@1", "Idle"),
				("HitBalls", "EndHurtBalls@1", "Idle"),
				("HitCatched", "EndHited@1 EndStruck@1", "Catched"),
				("BlockCatched", "ResetPunch@1", "Catched"),
				("EscapeCatched", "ReleaseCatched@0.1 EndReleaseCatched@1", "Idle"),
				("FallUp", "", "FallDown"),
				("LayDown", "EndPunched@1", "Idle"),
				("HitGrounded", "EndHitedGround@1", "LayDown"),
				("BlockGroundPunch", "TryReleaseGround@1", "LayDown"),
				("EscapeGround", "ReleaseGround@0.4", "LayDown"),
				("Dying", "", "Dead"),
				("Waiting", "", "Idle"),
			},
		},
		// the players' own: sampling (Pick, Special 1: a body; Special 2: a mate), the injection (Special 2), the taunt, vomiting
		[typeof(Player)] = new Controller {
			transitions = new[] {
				(Act, "Pick Special=1", "Sample"), (Act, "Pick Special=2", "SampleUp"), (Act, "!Pick Special=2", "Inject"),
				("Sample SampleUp", "Special=0", "Idle"),
			},
			clips = new[] {
				("Sample", "Sample@0.3 CheckEndSample@1", null),
				("SampleUp", "SampleUp@0.3", null),
				("Inject", "Inject@0.4 EndInject@1", "Idle"),
				("Taunt", "CreateWeapon@0.4 EndTaunt@0.7 EndTauntAnimation@1", "Idle"),
				("Vomit", "LaunchVomit@0.3 EndHurtBalls@1", "Idle"),
				// the delirium (Level 7-4's start): its loop ends it, he vomits (VomitDelirium) and plays again
				("Delirium", "", "DeliriumLoop"),
				("DeliriumLoop", "EndDelirium@1", null),
				("VomitDelirium", "LaunchVomit@0.3 EndHurtBalls@1", "Idle"),
			},
		},
		// the enemies' own: the gas (LaunchGas: Punch 2 out of a combo, a kick's being past it); a body dying (its drug to sample)
		// until CheckDeath finds it spent (Special -1); the dash of a charge ends the charge's slash; the mock; the special (DoSpecial:
		// Special 1) whose clip creates the weapon he throws (the riot hands its CRS theirs), OnCreateWeapon ending it
		[typeof(Enemy)] = new Controller {
			transitions = new[] { (Act, "Punch=2 Combo=0 Grounded", "Gas"), ("Dying", "Special=-1", "Dead"), (Act, "Special=1", "Special") },
			clips = new[] {
				("Special", "CreateWeapon@0.3", "Idle"),
				("Gas", "Gas@0.3 EndGas@1", "Idle"),
				("Dying", "CheckDeath@1", "Dying"),
				("DashForward", "DashTarget@0.1 EndDashEnemy@1 EndFocus@1", "Idle"),
				("Mock", "Mock@0.5", "Idle"),
			},
		},
		// the victim (Level 3-3): an enemy's clips, none of his own
		[typeof(Victim)] = new Controller(),
		// a leech: it runs, jumps on whom it meets (the jump's clip launches it and starts checking for a body to bite), bites, lands
		[typeof(Leech)] = new Controller {
			start = "Run", triggers = new[] { "Jump", "Land", "Attack" },
			transitions = new[] { ("*", "Jump", "Jump"), ("*", "Land", "Land"), ("*", "Attack", "Attack") },
			clips = new[] { ("Jump", "Jump@0.1 StartAttack@0.3", null), ("Land", "", "Run") },
		},
		// the Level 1 intro: the scientist's round takes the players' syringes and gives them back, then counts a cycle; again on
		// "Reset" (each hour of the clock), until "End"
		[typeof(Level1Intro)] = new Controller {
			start = "Cycle",
			transitions = new[] { ("Wait", "End", "End"), ("Wait", "Reset", "Cycle") },
			clips = new[] { ("Cycle", "TakeSyringue(1)@0.1 TakeSyringue(2)@0.2 TakeSyringue(3)@0.3 TakeSyringue(4)@0.4 " +
				"ReleaseSyringue(1)@0.6 ReleaseSyringue(2)@0.7 ReleaseSyringue(3)@0.8 ReleaseSyringue(4)@0.9 CheckCycle@1", "Wait") },
		},

		// ---- The bosses: each its own states before the Enemy's and the Character's ----
		// Boss2: each shot of his gun uses a bullet; the last one (Special 1) has him reload, the shells falling
		[typeof(Boss2)] = new Controller {
			transitions = new[] { (Act, "Special=1", "Reload") },
			clips = new[] {
				("PunchWeapon", "Punch@0.1 UseBullet@0.2 ResetPunch@1", "Idle"),
				("Reload", "EmitBullets@0.3 BulletsFall@0.6 EndSpecial@1", "Idle"),
			},
		},
		// Boss3: hit enough (Punch 1) or crushed by the machine (Charge 1), invulnerable, he slides back, dashes and slashes, blows
		// don't stop him; his escape up the rope
		[typeof(Boss3)] = new Controller {
			transitions = new[] { ("Hit Punch " + Act, "Punch=1 Invulnerability", "Punch"), ("Hit Punch " + Act, "Charge=1 Invulnerability", "Punch") },
			clips = new[] {
				("Punch", "AnnounceCharge@0.1 DashPunch@0.4 HardSlash@0.5 EndPunch@1", "Idle"),
				("Crush", "", "Idle"),
				("Escape", "Escape@0.5", null),
			},
		},
		// Boss4: his blows end his combo themselves (his ResetCombo does nothing while he lives), a train coming on his rail turns
		// one into his low kick (Punch 2)
		[typeof(Boss4)] = new Controller {
			clips = new[] {
				("Combo*-2", "PunchBalls@0.3 EndCombo@1", "Idle"),
				("Combo*", "Punch@0.1 CheckRail@0.5 EndCombo@1", "Idle"),
			},
		},
		// Boss5: the hook thrown (Special 4) and brought back (Pick), reset (Special 0); his punch and his stunning kick
		[typeof(Boss5)] = new Controller {
			transitions = new[] {
				(Act, "Special=4", "ThrowHook"), ("ThrowHook", "Pick", "BringHook"), ("ThrowHook BringHook", "Special=0", "Idle"),
				(Act, "Punch=1", "LaunchPunch"), (Act, "Punch=2", "LaunchStun"),
			},
			clips = new[] {
				("ThrowHook", "ThrowHook@0.3", null), ("BringHook", "", null),
				("LaunchPunch", "", "Punch"), ("Punch", "Punch@0.2 ResetPunch@1", "Idle"),
				("LaunchStun", "LaunchStun@0", "Stun"), ("Stun", "Stun@0.2 ResetPunch@1", "Idle"),
			},
		},
		// Boss6, the tank: pleased by a shell on a player, angry when hit, its driver escaping when it is wrecked
		[typeof(Boss6)] = new Controller {
			start = "Idle",
			clips = new[] { ("Happy", "", "Idle"), ("Angry", "", "Idle"), ("Escape", "Escape@0.5", null) },
		},
		// Boss7: the alert and dash punch (Combo 1); the roar when hit enough (Charge 1), then a punch or a charging slash; the kick
		// that throws a corpse (Punch 2); stunned against a wall (Special 1)
		[typeof(Boss7)] = new Controller {
			transitions = new[] {
				(AnyBut(Dead), "Charge=1", "Roar"), // the roar holds against the hit that set it off
				("Roar", "Charge=0 Punch=1", "Combo1"), ("Roar", "Charge=0 Punch=2", "ChargeSlash"), ("Roar", "Charge=0", "Idle"),
				(AnyBut("Special " + Dead), "Special=1", "Special"),
				(Rest, "Punch=2", "Kick"),
				(Rest, "Combo=1", "Combo1"), ("Combo1", "Life>0", "Combo1"),	// his dash punch plays to its end
			},
			clips = new[] {
				("Combo1", "LaunchDashPunch@0.3 DashPunch@0.5 EndDashPunch@0.9 EndHit@1", "Idle"),
				("Roar", "Roar@0.3 EndRoar@1", null),
				("ChargeSlash", "ChargeSlash@0.2 EndChargeSlash@0.8 EndHit@1", "Idle"),
				("Special", "EndHit@1", "Idle"),
				("Kick", "ThrowCorpse@0.4 EndThrowCorpse@1", "Idle"),
			},
		},
		// Boss8: crouched behind his table, he calls; down from it (Special 2), to the ladder (3), onto it (4), up it (5); hit there,
		// he falls and crawls back to his table; his talks
		[typeof(Boss8)] = new Controller {
			transitions = new[] {
				("*", "Special=-1", "Crouch"), (AnyBut("JumpDown"), "Special=2", "JumpDown"), (AnyBut("Run"), "Special=3", "Run"),
				(AnyBut("JumpLadder"), "Special=4", "JumpLadder"), ("JumpLadder Climb FallLadder", "Punched", "FallLadder"), ("Crawl Idle", "Special=1", "Idle"), // back at his table, he stays
			},
			clips = new[] {
				("Crouch", "EndCrouch@1", "Idle"), ("JumpDown", "StartMove@1", "Run"),
				("JumpLadder", "DoJump@0.1 HoldLadder@1", "Climb"), ("Climb", "", null),
				("FallLadder", "StartCrawl@1", "Crawl"), ("Crawl", "", null),
				("Talk", "", null), ("TalkHappy", "", "Idle"), ("TalkNervous", "", "TalkNervousLoop"), ("TalkNervousLoop", "", null),
				("TalkExcited", "", "TalkExcitedLoop"), ("TalkExcitedLoop", "", null), ("TalkNervousEnd", "", "Idle"), ("TalkExcitedEnd", "", "Idle"),
			},
		},
		// Nekro: he fades out and teleports (Special 1), appears and attacks as the teleport chose (Punch 1 a dash and slash, 2 his arm,
		// 3 a jump and smash, 4 the force field's wind and bubbles until he is breathless); each attack ends in a new teleport. His
		// clones (Special 2), his death (Special -1) or a clone's (-2)
		[typeof(BossNekro)] = new Controller {
			transitions = new[] {
				("*", "Special=-1", "Death"), ("*", "Special=-2", "Disappear"), (AnyBut("Transform"), "Special=2", "Transform"),
				(AnyBut("Teleport"), "Special=1", "Teleport"),
				("Appear", "Punch=1", "Slash"), ("Appear", "Punch=2", "Arm"), ("Appear", "Punch=3", "Smash"), ("Appear", "Punch=4", "ForceField"),
				("ForceField", "Punch=0", "Breathless"),
			},
			clips = new[] {
				("Teleport", "LaunchDisappear@0 Teleport@0.5 EndTeleport@1", "Appear"), ("Appear", "", null),
				("Slash", "DashPunch@0.2 HardSlash@0.4 LaunchTeleport@1", "Idle"),
				("Arm", "PlayArmSound@0.1 CheckArm@0.2 CheckArm@0.3 CheckArm@0.4 CheckArm@0.5 CheckArm@0.6 EndArm@0.9 LaunchTeleport@1", "Idle"),
				("Smash", "StartFall@0.3 Smash@0.6 LaunchTeleport@1", "Idle"),
				("ForceField", "EmitBubbles@0.3 CheckWaveDuration@1", "ForceField"), ("Breathless", "", null),
				("Transform", "SpawnNekros@1", null), ("Death", "EndDeath@1", null), ("Disappear", "EndDisappear@1", null),
			},
		},

		// ---- The set-pieces whose clips send events ----
		// the leader on the roof throws a weapon to the players; the grenadier on the train a grenade
		[typeof(LeaderBoss)] = Thrower(), [typeof(Grenadier)] = Thrower(),
		// the helicopter's guns, wound up, then firing until its code plays Idle
		[typeof(Helicopter)] = new Controller { start = "Idle", clips = new[] { ("LaunchShoot", "", "Shoot"), ("Shoot", "Shoot@0.5", "Shoot") } },
		// the dealer behind his barricade reloads, shoots (again, or reloads: EndShoot), dies
		[typeof(DealerBarricade)] = new Controller { start = "Idle", triggers = new[] { "Reload" }, transitions = new[] { ("Shoot", "Reload", "Reload") },
			clips = new[] { ("Reload", "", "Shoot"), ("Shoot", "Shoot@0.4 EndShoot@1", null) } },
	};
	static Controller Thrower() => new Controller { start = "Idle", triggers = new[] { "Throw" }, transitions = new[] { ("Idle", "Throw", "Throw") },
		clips = new[] { ("Throw", "Throw@0.5", "Idle") } };

	// what an Animator plays: its state, the normalizedTime it started at and had at the last frame, the events sent in this play,
	// the transition that started it (-1: the game's code or the end of a clip), and which transitions' conditions held at the last frame
	class Playing { public string state; public float start, time; public int by = -1; public HashSet<int> sent = new HashSet<int>(); public bool[] held; }
	static readonly Dictionary<Animator, Playing> playing = new Dictionary<Animator, Playing>();

	// after each frame, as the animators' update would: every live Animator with a controller
	static void Controllers()
	{
		var seen = new HashSet<Animator>();
		foreach (Animator animator in UnityEngine.Object.FindObjectsOfType<Animator>())
		{
			Controller[] chain = animator.enabled ? Chain(animator) : null;
			if (chain == null) continue;
			seen.Add(animator);
			Update(animator, chain);
		}
		foreach (Animator gone in playing.Keys.Where(a => !seen.Contains(a)).ToList()) playing.Remove(gone);
	}

	static Controller[] Chain(Animator animator)
	{
		foreach (MonoBehaviour c in animator.GetComponents<MonoBehaviour>())
		{
			if (!controllers.ContainsKey(c.GetType())) continue;	// a class with no table of its own plays states of its own
			var chain = new List<Controller>();
			for (Type t = c.GetType(); t != null; t = t.BaseType)
				if (controllers.TryGetValue(t, out Controller controller)) chain.Add(controller);
			if (chain.Count > 0) return chain.ToArray();
		}
		return null;
	}

	static void Update(Animator animator, Controller[] chain)
	{
		string state = Host.State(animator);
		if (!playing.TryGetValue(animator, out Playing p)) playing[animator] = p = new Playing();
		if (state == null)
		{
			string start = chain.Select(c => c.start).FirstOrDefault(s => s != null);
			if (start != null) Enter(animator, start);
			return;
		}
		float t = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		if (p.state != state || t < p.time) { p.state = state; p.start = t; p.by = -1; p.sent.Clear(); }	// a new play of a state
		p.time = t;

		var clip = chain.SelectMany(c => c.clips).FirstOrDefault(c => Like(state, c.state));
		if (clip.state != null)
		{
			var events = Events(clip.events);
			for (int i = 0; i < events.Length; i++)
			{
				if (p.sent.Contains(i) || events[i].at < p.start || events[i].at > t) continue;
				p.sent.Add(i);
				if (events[i].arg == null) animator.SendMessage(events[i].name);
				else animator.SendMessage(events[i].name, events[i].arg.Value);
				if (animator == null || Host.State(animator) != state || animator.GetCurrentAnimatorStateInfo(0).normalizedTime < t) return;	// it played another
			}
			if (clip.then != null && t >= 1f) { Enter(animator, clip.then); return; }
		}

		var transitions = chain.SelectMany(c => c.transitions).ToArray();
		p.held ??= new bool[transitions.Length];
		int by = -1;
		string to = null;
		for (int i = 0; i < transitions.Length; i++)
		{
			bool now = When(animator, transitions[i].when), again = now && !p.held[i];
			p.held[i] = now;
			if (to != null || !now || !From(state, transitions[i].from)) continue;
			to = Regex.Replace(transitions[i].to, @"\{(\w+)\}", m => ((int)Host.Parameter(animator, m.Groups[1].Value)).ToString());
			if (to != state || again && p.by == i) by = i;
		}
		if (by < 0) return;
		foreach (string trigger in chain.SelectMany(c => c.triggers).Where(transitions[by].when.Split(' ').Contains)) animator.ResetTrigger(trigger);
		Enter(animator, to, by);
	}

	static void Enter(Animator animator, string state, int by = -1)
	{
		animator.Play(state, 0, 0f);
		if (playing.TryGetValue(animator, out Playing p)) { p.state = state; p.start = p.time = 0f; p.by = by; p.sent.Clear(); }
	}

	// "Combo*" a family of states, "Combo*-3" one of it
	static bool Like(string name, string pattern)
	{
		int star = pattern.IndexOf('*');
		if (star < 0) return name == pattern;
		string head = pattern.Substring(0, star), tail = pattern.Substring(star + 1);
		return name.Length >= head.Length + tail.Length && name.StartsWith(head) && name.EndsWith(tail);
	}

	static bool From(string state, string from)
	{
		string[] names = from.Split(' ');
		return names.Any(n => n == "*" || Like(state, n)) && !names.Any(n => n.StartsWith("-") && Like(state, n.Substring(1)));
	}

	static bool When(Animator animator, string when)
	{
		foreach (string term in when.Split(' ', StringSplitOptions.RemoveEmptyEntries))
		{
			Match m = Regex.Match(term, @"^(!?)(\w+)(?:([=<>])(-?[\d.]+))?$");
			float v = Host.Parameter(animator, m.Groups[2].Value), x = m.Groups[4].Success ? float.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture) : 0f;
			bool holds = m.Groups[3].Value switch { "=" => v == x, "<" => v < x, ">" => v > x, _ => v != 0f };
			if (holds == (m.Groups[1].Value == "!")) return false;
		}
		return true;
	}

	static readonly Dictionary<string, (float at, string name, int? arg)[]> parsed = new Dictionary<string, (float, string, int?)[]>();
	static (float at, string name, int? arg)[] Events(string events)
	{
		if (!parsed.TryGetValue(events, out var list))
			parsed[events] = list = Regex.Matches(events, @"(\w+)(?:\((\d+)\))?@([\d.]+)").Select(m =>
				(float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture), m.Groups[1].Value, m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : (int?)null)).ToArray();
		return list;
	}
}
