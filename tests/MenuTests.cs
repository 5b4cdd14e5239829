/*
 * Drives the menu scene frame by frame with key and Rewired button lines, then checks which object
 * the menu's event system has selected and what the game's statics, prefs and texts hold. Every
 * test but the splash one starts from Open, which leaves the modes carousel selected, so each
 * later count of Down or Right presses lands on a known row. Press and Row are built on Steps, so
 * each press is followed by a fixed number of empty frames for the menu's animations to finish. A
 * second call to Open acts as the game's next run, which reads back what the previous run saved in
 * the test's folder.
 */
using System;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The example's "Menu" scene driven by keys and Rewired buttons as a player would; each test in its own folder (save, prefs)
public class MenuTests : InOwnFolder
{

	/// <summary>
	/// Each of the n frames is stepped with the same input line, so a non-empty line holds that key
	/// for all n frames, as in Steps(20, "DownArrow").
	/// </summary>
	static void Steps(int n, string line = "") { for (int i = 0; i < n; i++) Scenes.Step(line); }
	/// <summary>
	/// Tests find out which panel has focus by comparing this with one of the menu's panel objects.
	/// </summary>
	static GameObject Selected(Menu menu) => menu.event_system.currentSelectedGameObject;

	// the game's start: "Menu" loaded fresh, the splash run out, then "press start" up to the modes carousel
	static Menu Open()
	{
		Fresh.Start();
		Scenes.Register();
		SceneManager.LoadScene("Menu");
		// The 180 frames run before the Menu is looked up; FindObjectsOfType returns an empty
		// array if none exists yet, and the [0] would then throw.
		Steps(180);
		Menu menu = UnityEngine.Object.FindObjectsOfType<Menu>()[0];
		Scenes.Step("Return");
		Steps(90);
		// Every caller relies on this starting selection: Row(3), for example, is three Down
		// presses from the modes carousel to the options row.
		Assert.Equal(menu.modes, Selected(menu));
		return menu;
	}

	// a key pressed, then frames for the menu to move on
	static void Press(string key, int frames) { Scenes.Step(key); Steps(frames); }

	// the main menu's row n under the modes (1 leaderboards, 2 achievements, 3 options, 4 credits, 5 quit), reached with the Down key
	static void Row(int n) { for (int i = 0; i < n; i++) Press("DownArrow", 15); }

	[Fact]
	public void SplashPlaysItsMovieThenTheMenuTakesOver()
	{
		Fresh.Start();
		Scenes.Register();
		SceneManager.LoadScene("Menu");
		// After 20 frames the splash is still running. The wait below is capped at 600 frames, so
		// a splash that never ends fails the assert instead of hanging the run.
		Steps(20);
		Assert.False(SplashScreen.done);
		Menu menu = UnityEngine.Object.FindObjectsOfType<Menu>()[0];
		SplashScreen splash = UnityEngine.Object.FindObjectsOfType<SplashScreen>()[0];
		for (int i = 0; i < 600 && !SplashScreen.done; i++) Steps(1);
		Assert.True(SplashScreen.done);
		Assert.Equal(0f, splash.background_cg.alpha);
		Scenes.Step("Return"); Steps(90); // "press start"
		Assert.Equal(menu.modes, Selected(menu));
	}

	[Fact]
	public void StartOpensModesCarouselPicksSurvivalAndCancelGoesBack()
	{
		Menu menu = Open();
		// A single Right press moves the carousel to SURVIVAL; its title is compared uppercased,
		// as the menu shows it.
		Press("RightArrow", 20);
		Assert.Equal(Toolbox.language.GetData("MENU_SURVIVAL").ToUpper(), menu.mode_title.text);
		Assert.Contains(menu.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == Soundbank.navigate_sound);
		Press("Return", 90);
		Assert.Equal(menu.levels, Selected(menu));
		Assert.Equal(1f, menu.levels_survival.GetComponent<CanvasGroup>().alpha);
		Press("Escape", 90);
		Assert.Equal(menu.modes, Selected(menu));
		Assert.Equal(0f, menu.levels.GetComponent<CanvasGroup>().alpha);
	}

	[Fact]
	public void LaunchLoadsTheLevelOfModeAndIndexAndRefusesLockedOnes()
	{
		// the demo's carousel offers STORY and SURVIVAL (it steps two modes at once)
		foreach (var (mode, level, scene) in new[] { (Menu.Mode.STORY, 3, "Level 3-1"), (Menu.Mode.SURVIVAL, 1, "Survival 1") })
		{
			Menu menu = Open();
			// Levels 1 to 3 are unlocked in both the story and the arena lists, so neither chosen
			// index is refused as locked.
			for (int i = 1; i <= 3; i++) { Toolbox.UnlockLevel(i); Toolbox.UnlockArenaLevel(i); } // an earlier run's progress
			if (mode == Menu.Mode.SURVIVAL) { Scenes.Step("RightArrow"); Steps(20); }
			Scenes.Step("Return"); Steps(90);
			// DownArrow is held for 20 frames, moving the selection from the levels list down to
			// the level row.
			Steps(20, "DownArrow");
			// The count of Right presses is the level's index: three give "Level 3-1" in STORY,
			// one gives "Survival 1" in SURVIVAL.
			for (int i = 0; i < level; i++) { Scenes.Step("RightArrow"); Steps(20); }
			Scenes.Step("Return"); Steps(120);
			// An empty frame follows each Punch, so the button is let go between presses rather
			// than held.
			foreach (string line in new[] { "Player1:Punch", "", "Player1:Punch", "", "Player1:Punch", "", "Player1:Start" }) Scenes.Step(line);
			// Start is pressed on every other frame, with an empty frame between, until the
			// expected scene is current or 600 frames have passed.
			for (int i = 0; i < 600 && GameManager.current_scene != scene; i++) Scenes.Step(i % 2 == 0 ? "Player1:Start" : "");
			Assert.Equal(scene, GameManager.current_scene);
			Assert.Equal(mode, Menu.current_mode);
			if (mode == Menu.Mode.STORY) Assert.Equal(3, Toolbox.difficulty);
		}
		Menu locked = Open();
		Scenes.Step("Return"); Steps(90);
		// Four Right presses reach level 4. The assert below shows it is still locked, because
		// Open began a fresh run.
		for (int i = 0; i < 4; i++) { Scenes.Step("RightArrow"); Steps(20); }
		Assert.False(Toolbox.IsUnlockedLevel(4));
		Scenes.Step("Return"); Steps(60);
		Assert.Equal(locked.levels, Selected(locked));
		// An empty next_level shows the refused launch queued nothing, and the focus stays on the
		// levels list.
		Assert.Equal(string.Empty, GameLoader.next_level);
	}

	[Fact]
	public void PartyScreenStoresFighterSyringeBotAndFriendlyFireButRefusesLockedSyringe()
	{
		Menu menu = Open();
		Scenes.Step("Return"); Steps(90);
		// The first Return opens the carousel's selected mode, and the second opens the party
		// screen.
		Scenes.Step("Return"); Steps(120);
		Assert.Equal(menu.players, Selected(menu));
		foreach (string line in new[] { "Player1:Start", "Player1:Right", "Player1:Jump", "Player1:Right", "Player1:Jump" }) { Scenes.Step(line); Steps(20); }
		Assert.Equal(2, PlayerPrefs.GetInt("Player1", 0));
		// -1 is only GetInt's fallback, so this checks that no Syringe1 key was written yet.
		Assert.Equal(-1, PlayerPrefs.GetInt("Syringe1", -1));
		foreach (string line in new[] { "Player1:Left", "Player1:Jump", "UpArrow", "Space" }) { Scenes.Step(line); Steps(20); }
		Assert.Equal(0, PlayerPrefs.GetInt("Syringe1", -1));
		Assert.True(Toolbox.friendly_fire);
		Assert.Equal(1, PlayerPrefs.GetInt("Bot2", 0));
	}

	[Fact]
	public void OptionsChangeLanguageVolumesScreenGammaHintsCrtAndAreSavedTheResolutionKeptInTheNextRun()
	{
		Menu menu = Open();
		string language = Toolbox.language.current.key;
		bool hints = Toolbox.show_hints, crt = Toolbox.display_crt;
		int gamma = Toolbox.gamma;
		// The values from before the changes are kept above so the asserts can check each setting
		// flipped or moved by one step.
		Row(3);
		Press("Return", 15);
		Assert.Equal(menu.controls, Selected(menu));
		// down the rows language, sound effects, music, fullscreen, resolution, gamma, hints, display; each one's keys
		foreach (string keys in new[] { "RightArrow", "LeftArrow", "LeftArrow LeftArrow", "RightArrow", "LeftArrow", "RightArrow", "RightArrow", "RightArrow" })
		{
			// Down is pressed before each row's keys, so the first Down leaves the controls row
			// for language, and the eighth lands on display.
			Press("DownArrow", 15);
			foreach (string key in keys.Split(' ', StringSplitOptions.RemoveEmptyEntries)) Press(key, 30);
		}
		Assert.Equal(menu.display, Selected(menu));
		Press("Escape", 15);
		Assert.Equal(menu.text_options.gameObject, Selected(menu));
		Assert.NotEqual(language, Toolbox.language.current.key);
		// One Left press leaves sound at 0.9, and two leave music at 0.8; the mixer's sfx and
		// music values then order the same way.
		Assert.Equal(0.9f, Toolbox.sound_volume, 3);
		Assert.Equal(0.8f, Toolbox.music_volume, 3);
		Soundbank.Instance.master.GetFloat("sfxVol", out float sfx);
		Soundbank.Instance.master.GetFloat("musicVol", out float music);
		Assert.True(sfx < 0f && music < sfx);
		Assert.False(Toolbox.fullscreen);
		Assert.False(Screen.fullScreen);
		int width = Toolbox.width;
		Assert.True(width < 1920);
		Assert.Equal(gamma + 1, Toolbox.gamma);
		Assert.NotEqual(hints, Toolbox.show_hints);
		Assert.NotEqual(crt, Toolbox.display_crt);
		// The second Open is the next run: sound and gamma read back as saved, and the resolution
		// panel shows the width kept from the first run.
		menu = Open(); // the next run: the window as it was left, its size shown in the options
		Assert.Equal(0.9f, Toolbox.sound_volume, 3);
		Assert.Equal(gamma + 1, Toolbox.gamma);
		Row(3);
		Press("Return", 15);
		Assert.Equal(width + "*" + Toolbox.height, menu.resolution_panel.transform.FindChild("Switch").GetComponent<Text>().text);
	}

	[Fact]
	public void RemappingAKeyOfEachPlayerLeavingThePanelAndReloadingKeepsThem()
	{
		// the options' controls row, then the panel's player row of a column, down to Punch: its key becomes the next one pressed
		void ToPunch(params string[] keys) {
			foreach (string key in keys) { Scenes.Step(key); Steps(20); }
			// Nine Down presses from the panel's player row reach the Punch entry of the selected
			// column.
			for (int i = 0; i < 9; i++) { Scenes.Step("DownArrow"); Steps(10); }
		}
		Menu menu = Open();
		ToPunch("DownArrow", "DownArrow", "DownArrow", "Return", "Return");
		Assert.Equal(menu.text_input_punch.gameObject, Selected(menu));
		string before = menu.text_input_punch.text;
		// Return starts listening for a key, and the next key pressed, Q, becomes the binding.
		Press("Return", 2);
		Press("Q", 2);
		Assert.Equal("Q", menu.text_input_punch.text);
		Press("Escape", 20);
		Assert.Equal(menu.controls, Selected(menu));
		// RightArrow moves to the second player's column, so W binds Player2's punch.
		ToPunch("Return", "RightArrow");
		Assert.Equal(menu.text_input2_punch.gameObject, Selected(menu));
		Press("Return", 2);
		Press("W", 2);
		Assert.Equal("W", menu.text_input2_punch.text);
		Press("Escape", 20);
		Press("Escape", 20);
		Assert.Equal(menu.text_options.gameObject, Selected(menu));
		// With the in-memory layouts reset to the defaults, the level below can only get Q and W
		// from what the panel saved.
		Remapping.ResetKeyboardMapping(false); // a new run: the layouts in memory are the defaults again
		Player player = LevelFlowTests.Level("Tutorial", -1, ("Player1", 1), ("Player2", 2));
		Player second = GameManager.GetPlayers()[1];
		for (int i = 0; i < 300 && !second.HasStarted(); i++) Steps(1);
		// X and H give neither player a punch, while Q and W do, so the saved bindings replaced
		// the old keys.
		Press("X H", 2);
		Assert.Equal((0, 0), (player.punch, second.punch));
		Press("Q W", 2);
		Assert.True(player.punch != 0 && second.punch != 0);
		Remapping.ResetKeyboardMapping(false);
		menu = Open();
		ToPunch("DownArrow", "DownArrow", "DownArrow", "Return", "Return");
		Assert.Equal("Q", menu.text_input_punch.text);
		// Six Down presses move from Punch to the row that restores the defaults, and its Return
		// puts back the key text seen before the remap.
		for (int i = 0; i < 6; i++) { Scenes.Step("DownArrow"); Steps(10); }
		Scenes.Step("Return"); Steps(2); // restore the defaults
		Assert.Equal(before, menu.text_input_punch.text);
	}

	[Fact]
	public void LeaderboardsShowEntriesOnlineAndNotAvailableOffline()
	{
		Menu menu = Open();
		Row(1);
		Assert.Contains(Toolbox.language.GetData("NOT_AVAILABLE"), menu.text_leaderboard.text);
		Press("Return", 30);
		Assert.Equal(menu.text_leaderboard.gameObject, Selected(menu));
		// The next Open's run finds this file in the test's own folder and goes online. The app
		// owner is set to the current user so that run is not made to quit, and the finally
		// restores the previous owner.
		File.WriteAllText("libsteam_api.so", "");
		var other = SteamApps.GetAppOwner();
		SteamApps.TestSetOwner(SteamUser.GetSteamID());
		try
		{
			menu = Open();
			Assert.True(Toolbox.Instance.IsConnected());
			Toolbox.Instance.GetLeaderboardEntryForPlayer("STORY_2_SCORE"); // as the game's score screen finds the board before its upload
			Steps(10);
			Toolbox.Instance.SetLeaderboardData("STORY_2_SCORE", 500);
			Steps(10);
			Toolbox.Instance.GetLeaderboardEntryForPlayer("STORY_2_SCORE"); // and reads back the player's rank
			Steps(10);
			Row(1);
			Press("Return", 15); // the boards: story
			Press("Return", 90);
			Assert.Equal(menu.leaderboards, Selected(menu));
			Press("RightArrow", 30); // the second level's
			// Single also asserts there is exactly one entry on the second board: the score of 500
			// uploaded above.
			Transform entry = menu.leaderboard_content.transform.Cast<Transform>().Single();
			Assert.Equal("500", entry.FindChild("3Score").GetComponent<Text>().text);
			Assert.Equal(SteamFriends.GetPersonaName(), entry.FindChild("2Name").GetComponent<Text>().text);
		}
		finally { SteamApps.TestSetOwner(other); }
	}

	[Fact]
	public void AchievementsListShowsEveryTrophyUnlockedOnesBrightAndTurnsPages()
	{
		Menu menu = Open();
		// The trophy is awarded before the list opens, so its entry can be checked as bright.
		Toolbox.SetAchievement(GameAchievements.AchievementType.TRUE_WARRIOR);
		Row(2);
		Press("Return", 90);
		Assert.Equal(menu.achievements, Selected(menu));
		Transform list = menu.achievements.transform.FindChild("List");
		Transform[] entries = list.Cast<Transform>().ToArray();
		Assert.Equal(33, entries.Length);
		// The first entry's title is compared with that of the enum value cast from 170,
		// uppercased and stripped of diacritics as the list shows it.
		Assert.Equal(Toolbox.RemoveDiacritics(Toolbox.language.GetData("TROPHY_" + (GameAchievements.AchievementType)170).ToUpper()), entries[0].FindChild("Texts/Title").GetComponent<Text>().text);
		Transform warrior = entries.Single(e => e.FindChild("Texts/Title").GetComponent<Text>().text == Toolbox.RemoveDiacritics(Toolbox.language.GetData("TROPHY_TRUE_WARRIOR").ToUpper()));
		Assert.Equal(1f, warrior.GetComponent<CanvasGroup>().alpha);
		// Locked entries show at alpha 0.6, and an unlocked one at 1.
		Assert.Equal(0.6f, entries[0].GetComponent<CanvasGroup>().alpha);
		Press("RightArrow", 30);
		// A Right press moves the list by one page, to an x position of -1920.
		Assert.Equal(-1920f, list.GetComponent<RectTransform>().anchoredPosition.x);
		Press("Escape", 90);
		Assert.Equal(menu.text_achievements.gameObject, Selected(menu));
	}

	[Fact]
	public void CreditsRollPagesAndEndBackToMenu()
	{
		Menu menu = Open();
		Credits credits = menu.credits.GetComponent<Credits>();
		Row(4);
		Press("Return", 70);
		Assert.Equal(menu.credits, Selected(menu));
		Assert.Equal(Toolbox.language.GetData("CREDITS_PAGE1_TITLE"), credits.text_title.text);
		Assert.NotEqual(string.Empty, credits.text_title.text);
		// Return is pressed on every tenth frame to skip pages. If has_ended is still unset after
		// 1500 frames, the test fails instead of looping forever.
		for (int i = 0; !credits.has_ended; i++)
		{
			Assert.True(i < 1500, "the credits did not end");
			Scenes.Step(i % 10 == 0 ? "Return" : ""); // skipping to the next page
		}
		Assert.Equal(string.Empty, credits.text_title.text);
		// Ninety frames after the end, has_ended is unset again and the focus is back on the
		// credits row.
		Steps(90);
		Assert.False(credits.has_ended);
		Assert.Equal(menu.text_credits.gameObject, Selected(menu));
	}

	[Fact]
	public void QuitEndsTheProgram()
	{
		Open();
		Row(5);
		// Host.quit is checked with no frames stepped after the Return, so quitting happens within
		// that step.
		Scenes.Step("Return");
		Assert.True(Host.quit);
	}

	[Fact]
	public void LoadingScreenShowsATipOfTheFirstSixForTheTutorial()
	{
		Open();
		for (int run = 0; run < 3; run++)
		{
			// The tutorial is loaded three times, so the tip of more than one load is checked.
			GameManager.LoadLevel("Tutorial");
			Steps(5);
			GameLoader loader = UnityEngine.Object.FindObjectsOfType<GameLoader>()[0];
			Assert.Equal(Toolbox.language.GetData("LOADING"), loader.loading_text.text);
			// Single throws unless exactly one of TIP_1 to TIP_10 matches the title shown. The
			// range check then requires one of the first six.
			int tip = Enumerable.Range(1, 10).Single(i => Toolbox.RemoveDiacritics(Toolbox.language.GetData("TIP_" + i)) == loader.tip_title.text);
			Assert.InRange(tip, 1, 6);
			Assert.Equal(Toolbox.language.GetData("TIP_" + tip + "_DESC"), loader.tip_desc.text);
			Assert.True(loader.tip_image.enabled);
		}
	}
}
