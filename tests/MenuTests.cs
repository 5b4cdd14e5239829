using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The example's "Menu" scene driven by keys and Rewired buttons as a player would; each test in its own folder (save, prefs)
public class MenuTests : InOwnFolder
{

	static void Steps(int n, string line = "") { for (int i = 0; i < n; i++) Scenes.Step(line); }
	static GameObject Selected(Menu menu) => menu.event_system.currentSelectedGameObject;

	// the game's start: "Menu" loaded fresh, the splash run out, then "press start" up to the modes carousel
	static Menu Open()
	{
		Fresh.Start();
		Scenes.Register();
		SceneManager.LoadScene("Menu");
		Steps(180);
		Menu menu = UnityEngine.Object.FindObjectsOfType<Menu>()[0];
		Scenes.Step("Return");
		Steps(90);
		Assert.Equal(menu.modes, Selected(menu));
		return menu;
	}

	// the page arrows of the boards: what the scene gives them beside the example's menu
	static void Arrows(params GameObject[] arrows) { foreach (GameObject a in arrows) { a.AddComponent<CanvasGroup>(); a.AddComponent<Animator>(); } }

	// a cancel the scene wires on a panel (an EventTrigger in Unity)
	class Cancel : MonoBehaviour, ICancelHandler
	{
		public Action action;
		public void OnCancel(BaseEventData data) { action(); }
	}

	[Fact]
	public void SplashEndsAfterItsMoviesOrAtOnceWithout()
	{
		Fresh.Start();
		SplashScreen Splash(params MovieTexture[] movies)
		{
			SplashScreen.done = false;
			var go = new GameObject("SplashScreen");
			go.SetActive(false);
			foreach (Type t in new[] { typeof(RawImage), typeof(AudioSource), typeof(CanvasGroup) }) go.AddComponent(t);
			var s = go.AddComponent<SplashScreen>();
			s.movies = movies;
			s.fades = new[] { 0.5f };
			s.transition_speed = new[] { 1f };
			s.end_speed = 2f;
			s.background_cg = new GameObject("Background").AddComponent<CanvasGroup>();
			s.background_cg.alpha = 1f;
			go.SetActive(true);
			return s;
		}
		var splash = Splash(new MovieTexture { duration = 2f });
		Host.Frames(90);
		Assert.False(SplashScreen.done);
		Host.Frames(150);
		Assert.True(SplashScreen.done);
		Assert.Equal(0f, splash.background_cg.alpha);
		Splash();
		Host.Frame();
		Assert.True(SplashScreen.done);
	}

	[Fact]
	public void StartOpensModesCarouselPicksSurvivalAndCancelGoesBack()
	{
		Menu menu = Open();
		Scenes.Step("RightArrow"); Steps(20);
		Assert.Equal(Toolbox.language.GetData("MENU_SURVIVAL").ToUpper(), menu.mode_title.text);
		Scenes.Step("Return"); Steps(90);
		Assert.Equal(menu.levels, Selected(menu));
		Assert.Equal(1f, menu.levels_survival.GetComponent<CanvasGroup>().alpha);
		menu.levels.AddComponent<Cancel>().action = menu.Back;
		Scenes.Step("Escape"); Steps(2);
		Assert.Null(Selected(menu));
	}

	[Fact]
	public void LaunchLoadsTheLevelOfModeAndIndexAndRefusesLockedOnes()
	{
		// the demo's carousel steps two modes at once (STORY, SURVIVAL): the other modes are set on it as a step would
		foreach (var (mode, level, scene) in new[] { (Menu.Mode.STORY, 0, "Tutorial"), (Menu.Mode.STORY, 1, "Level 1-Intro"),
			(Menu.Mode.STORY, 3, "Level 3-1"), (Menu.Mode.PVP, 2, "Versus 2"), (Menu.Mode.SURVIVAL, 1, "Survival 1"), (Menu.Mode.CHALLENGES, 2, "Challenge3") })
		{
			Menu menu = Open();
			for (int i = 1; i <= 3; i++) { Toolbox.UnlockLevel(i); Toolbox.UnlockVersusLevel(i); Toolbox.UnlockArenaLevel(i); }
			typeof(Menu).GetField("game_index", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, (int)mode - 1);
			menu.SelectMode();
			menu.DisplayLevels();
			Steps(20, "DownArrow");
			for (int i = 0; i < level; i++) { Scenes.Step("RightArrow"); Steps(20); }
			menu.StartCoroutine(menu.LaunchGame());
			Steps(40);
			Assert.Equal(scene, GameLoader.next_level);
			Assert.Equal(mode, Menu.current_mode);
			if (mode == Menu.Mode.STORY) Assert.Equal(3, Toolbox.difficulty);
		}
		Menu locked = Open();
		Scenes.Step("Return"); Steps(90);
		for (int i = 0; i < 4; i++) { Scenes.Step("RightArrow"); Steps(20); }
		Assert.False(Toolbox.IsUnlockedLevel(4));
		Scenes.Step("Return"); Steps(60);
		Assert.Equal(locked.levels, Selected(locked));
		Assert.Equal(string.Empty, GameLoader.next_level);
	}

	[Fact]
	public void PartyScreenStoresFighterSyringeBotAndFriendlyFireButRefusesLockedSyringe()
	{
		Menu menu = Open();
		Scenes.Step("Return"); Steps(90);
		Scenes.Step("Return"); Steps(120);
		Assert.Equal(menu.players, Selected(menu));
		foreach (string line in new[] { "Player1:Start", "Player1:Right", "Player1:Jump", "Player1:Right", "Player1:Jump" }) { Scenes.Step(line); Steps(20); }
		Assert.Equal(2, PlayerPrefs.GetInt("Player1", 0));
		Assert.Equal(-1, PlayerPrefs.GetInt("Syringe1", -1));
		foreach (string line in new[] { "Player1:Left", "Player1:Jump", "UpArrow", "Space" }) { Scenes.Step(line); Steps(20); }
		Assert.Equal(0, PlayerPrefs.GetInt("Syringe1", -1));
		Assert.True(Toolbox.friendly_fire);
		Assert.Equal(1, PlayerPrefs.GetInt("Bot2", 0));
	}

	[Fact]
	public void OptionsChangeLanguageVolumesScreenGammaHintsCrtAndAreSaved()
	{
		Menu menu = Open();
		string language = Toolbox.language.current.key;
		bool hints = Toolbox.show_hints, crt = Toolbox.display_crt;
		int gamma = Toolbox.gamma;
		foreach (var (option, key) in new[] { (menu.language, "RightArrow"), (menu.sfx, "LeftArrow"), (menu.music, "LeftArrow"), (menu.music, "LeftArrow"),
			(menu.fullscreen, "RightArrow"), (menu.gamma, "RightArrow"), (menu.hints, "RightArrow"), (menu.display, "RightArrow") })
		{
			menu.event_system.SetSelectedGameObject(option);
			Scenes.Step(key); Steps(30);
		}
		Assert.NotEqual(language, Toolbox.language.current.key);
		Assert.Equal(0.9f, Toolbox.sound_volume, 3);
		Assert.Equal(0.8f, Toolbox.music_volume, 3);
		Soundbank.Instance.master.GetFloat("sfxVol", out float sfx);
		Soundbank.Instance.master.GetFloat("musicVol", out float music);
		Assert.True(sfx < 0f && music < sfx);
		Assert.False(Toolbox.fullscreen);
		Assert.False(Screen.fullScreen);
		Assert.Equal(gamma + 1, Toolbox.gamma);
		Assert.NotEqual(hints, Toolbox.show_hints);
		Assert.NotEqual(crt, Toolbox.display_crt);
		menu.SaveOptions();
		Toolbox.sound_volume = 1f;
		Toolbox.gamma = 100;
		Open();
		Assert.Equal(0.9f, Toolbox.sound_volume, 3);
		Assert.Equal(gamma + 1, Toolbox.gamma);
	}

	[Fact]
	public void RemappingAPlayersKeyAndReloadingKeepsIt()
	{
		Menu menu = Open();
		menu.row_image.gameObject.AddComponent<Image>();
		menu.FillControlPanel();
		string before = menu.text_input_punch.text;
		menu.event_system.SetSelectedGameObject(menu.text_input_punch.gameObject);
		menu.SelectMapping("Punch");
		Scenes.Step("N"); Steps(2);
		Assert.Equal("N", menu.text_input_punch.text);
		Assert.Equal("N", GameManager.GetButtonName("Punch", 1, true));
		Remapping.ResetKeyboardMapping(false); // a new run: the layouts in memory are the defaults again
		Player player = LevelFlowTests.Level("Tutorial", -1, ("Player1", 1));
		Scenes.Step("X"); Steps(2);
		Assert.Equal(0, player.punch);
		Scenes.Step("N"); Steps(2);
		Assert.NotEqual(0, player.punch);
		Remapping.ResetKeyboardMapping(false);
		menu = Open();
		menu.row_image.gameObject.AddComponent<Image>();
		menu.FillControlPanel();
		Assert.Equal("N", menu.text_input_punch.text);
		menu.ResetMapping();
		Assert.Equal(before, menu.text_input_punch.text);
	}

	[Fact]
	public void LeaderboardsShowEntriesOnlineAndNotAvailableOffline()
	{
		Menu menu = Open();
		menu.event_system.SetSelectedGameObject(menu.text_leaderboard.gameObject);
		menu.SelectLeaderboard();
		Assert.Contains(Toolbox.language.GetData("NOT_AVAILABLE"), menu.text_leaderboard.text);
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
			GameObject row = menu.leaderboard_prefab;
			row.AddComponent<RectTransform>();
			foreach (string text in new[] { "1Rank", "2Name", "3Score" }) Scenes.Obj(text, row.transform, typeof(Text));
			Scenes.Obj("Background", row.transform, typeof(Image));
			Arrows(menu.leaderboards_left_arrow, menu.leaderboards_right_arrow, menu.leaderboards_top_arrow, menu.leaderboards_bottom_arrow);
			menu.SetLeaderboardMode(0);
			menu.DisplayLeaderbards();
			menu.EndDisplayLeaderbards();
			Steps(10);
			Scenes.Step("RightArrow"); Steps(30);
			Transform entry = menu.leaderboard_content.transform.Cast<Transform>().Single();
			Assert.Equal("500", entry.FindChild("3Score").GetComponent<Text>().text);
			Assert.Equal(SteamFriends.GetPersonaName(), entry.FindChild("2Name").GetComponent<Text>().text);
		}
		finally { SteamApps.TestSetOwner(other); }
	}

	[Fact]
	public void AchievementsListShowsEveryTrophyUnlockedOnesBright()
	{
		Menu menu = Open();
		Toolbox.SetAchievement(GameAchievements.AchievementType.TRUE_WARRIOR);
		menu.achievement_positions = Enumerable.Range(0, 6).Select(i => new Vector2(i * 100, 0)).ToArray();
		Scenes.Obj("List", menu.achievements.transform, typeof(RectTransform));
		GameObject row = menu.achievement_prefab;
		row.AddComponent<RectTransform>();
		row.AddComponent<CanvasGroup>();
		foreach (string text in new[] { "Texts/Title", "Texts/Desc" }) Scenes.Obj(text, row.transform, typeof(Text));
		Scenes.Obj("Image", row.transform, typeof(Image));
		Arrows(menu.achievements_left_arrow, menu.achievements_right_arrow);
		menu.SelectAchievements();
		menu.SendMessage("DisplayAchievements");
		Transform[] entries = menu.achievements.transform.FindChild("List").Cast<Transform>().ToArray();
		Assert.Equal(33, entries.Length);
		Assert.Equal(Toolbox.RemoveDiacritics(Toolbox.language.GetData("TROPHY_" + (GameAchievements.AchievementType)170).ToUpper()), entries[0].FindChild("Texts/Title").GetComponent<Text>().text);
		Transform warrior = entries.Single(e => e.FindChild("Texts/Title").GetComponent<Text>().text == Toolbox.RemoveDiacritics(Toolbox.language.GetData("TROPHY_TRUE_WARRIOR").ToUpper()));
		Assert.Equal(1f, warrior.GetComponent<CanvasGroup>().alpha);
		Assert.Equal(0.6f, entries[0].GetComponent<CanvasGroup>().alpha);
	}

	[Fact]
	public void CreditsRollPagesAndEndBackToMenu()
	{
		Menu menu = Open();
		GameObject go = new GameObject("Credits");
		foreach (Type t in new[] { typeof(Canvas), typeof(Animator), typeof(AudioSource), typeof(CanvasGroup) }) go.AddComponent(t);
		Credits credits = go.AddComponent<Credits>();
		credits.text_title = Scenes.Obj("Title", go.transform, typeof(Text)).GetComponent<Text>();
		credits.groups = Enumerable.Range(1, 3).Select(i => Scenes.Obj("Group" + i, go.transform)).ToArray();
		foreach (GameObject g in credits.groups) foreach (string t in new[] { "Main", "Desc/Text1", "Desc/Text2" }) Scenes.Obj(t, g.transform, typeof(Text));
		menu.credits = go;
		menu.SelectCredits();
		menu.DisplayCredits();
		go.SendMessage("DisplayTexts");
		Assert.Equal(Toolbox.language.GetData("CREDITS_PAGE1_TITLE"), credits.text_title.text);
		Assert.NotEqual(string.Empty, credits.text_title.text);
		for (int i = 0; i < 14; i++) go.SendMessage("DisplayTexts");
		Assert.Equal(string.Empty, credits.text_title.text);
		go.SendMessage("End");
		menu.EndDisplayCredits();
		Assert.True(credits.has_ended);
		Steps(2);
		Assert.False(credits.has_ended);
		Assert.True(menu.GetComponent<Animator>().GetBool("Back"));
	}

	[Fact]
	public void QuitEndsTheProgram()
	{
		Menu menu = Open();
		menu.Quit();
		Assert.True(Host.quit);
	}

	[Fact]
	public void LoadingScreenShowsATipOfTheFirstSixForTheTutorial()
	{
		Open();
		for (int run = 0; run < 3; run++)
		{
			GameManager.LoadLevel("Tutorial");
			Steps(5);
			GameLoader loader = UnityEngine.Object.FindObjectsOfType<GameLoader>()[0];
			Assert.Equal(Toolbox.language.GetData("LOADING"), loader.loading_text.text);
			int tip = Enumerable.Range(1, 10).Single(i => Toolbox.RemoveDiacritics(Toolbox.language.GetData("TIP_" + i)) == loader.tip_title.text);
			Assert.InRange(tip, 1, 6);
			Assert.Equal(Toolbox.language.GetData("TIP_" + tip + "_DESC"), loader.tip_desc.text);
			Assert.True(loader.tip_image.enabled);
		}
	}
}
