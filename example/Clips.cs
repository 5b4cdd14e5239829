// The host's part for the art on the path: animation clips and Animator controllers are art and are not written; the Animator
// stand-in makes no transitions and fires no animation events. What the menu's and the credits' controllers and clips do is done
// here as they would do it: a trigger the game sets takes the controller from a state to the next one, whose clip sends its
// animation events (SendMessage) as it starts and as it ends. The menu's buttons (scene data: navigation, onClick, cancel and
// select triggers) are here too.
using System;
using System.Linq;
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
		OnClick.Add(menu.text_credits.gameObject, () => { menu.SelectCredits(); animator.SetTrigger("Credits"); });
		OnClick.Add(menu.text_quit.gameObject, menu.Quit);
		menu.event_system.selectionChanged += (deselected, selected) => {
			if (deselected == leaderboard) menu.UnselectLeaderboard();
			if (selected == leaderboard) menu.SelectLeaderboard();
		};
	}

	// a column of buttons, each row's up and down
	static void Column(params GameObject[] rows)
	{
		Button[] buttons = rows.Select(row => row.GetComponent<Button>() ?? row.AddComponent<Button>()).ToArray();
		for (int i = 0; i < buttons.Length; i++)
			buttons[i].navigation = new Navigation { selectOnUp = i > 0 ? buttons[i - 1] : null, selectOnDown = i + 1 < buttons.Length ? buttons[i + 1] : null };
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
}
