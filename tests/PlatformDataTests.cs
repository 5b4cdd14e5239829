using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Score, stats and achievements, Steam, save, language, sound, atmosphere, camera, blood, hints and cheats, from the example's
// scenes as the game loads them; each test runs in a folder of its own (Savegame.nekro, prefs)
public class PlatformDataTests : InOwnFolder
{
	static void Run(int n, string line = "") => PlayerActionTests.Run(n, line);
	/// <summary>
	/// done is checked once more after the loop, so true means it was met within the given frames.
	/// line is held on every frame.
	/// </summary>
	static bool Until(System.Func<bool> done, int frames = 300, string line = "") { for (int i = 0; i < frames && !done(); i++) Scenes.Step(line); return done(); }

	// a run of the game: "Menu" loaded, the splash run out, "press start" pressed (the save is loaded by the menu's _Global)
	static Menu Start()
	{
		Fresh.Start();
		Scenes.Register();
		SceneManager.LoadScene("Menu");
		Run(180);
		Scenes.Step("Return");
		Run(90);
		return Object.FindObjectsOfType<Menu>()[0];
	}

	// punches at the enemy before him until n have landed
	static void Punches(Player p, Enemy e, int n)
	{
		for (int i = 0; i < n; i++)
		{
			float life = e.current_life;
			// He is faced again before every blow, since the enemy may have moved.
			PlayerActionTests.Face(p, e);
			Scenes.Step("Player1:Punch");
			// Each blow gets 30 frames to take life off, and the message names the blow that
			// failed.
			Assert.True(Until(() => e.current_life < life, 30), "blow " + i);
			// Eight idle frames between blows, so the next Punch is a new press.
			Run(8);
		}
	}

	// four punches that land kill the thug: "4 HITS" while the combo runs, then its points are counted into the score shown
	[Fact]
	public void BlowsThatLandMakeACombo_CountedIntoTheScoreTheBestComboStatAndTheTimer()
	{
		var (p, e) = PlayerActionTests.Level("Level 2-1");
		PlayerScore score = p.player_score;
		Text text = GameObject.Find("Player1UI/Background/Score/ScoreReal").GetComponent<Text>();
		Punches(p, e, 4);
		Assert.Equal("4 HITS", text.text);
		Assert.Equal(0, score.GetScore());
		// The combo is counted only when it ends: "4 HITS" first with a score of 0, then the 4
		// points.
		Assert.True(Until(() => text.text == "4", 120));
		Assert.Equal(4, score.GetScore());
		Assert.Equal(4, score.stats[PlayerScore.ScoreType.PUNCH]);
		Assert.Equal(4, score.GetBestCombo());
		Assert.Equal(4, Toolbox.GetStat(GameStats.StatType.BEST_COMBO));
		Assert.True(Until(() => e.dead, 120));
		Assert.Equal(1, Toolbox.GetStat(GameStats.StatType.ENEMY_DEAD));
		Assert.Equal(1, score.GetNbKills()); // his killer was a player (Sergei is one)
		// The timer shows whole seconds as two digits: 7.6 s gives "07".
		Assert.Equal(((int)Toolbox.Instance.game_time).ToString("00"), Toolbox.Instance.timer_seconde_text.text);
		Assert.True(Toolbox.Instance.game_time > 1f);
	}

	// Ctrl+Space+F11 in the menu unlocks every level, Ctrl+Space+F10 every syringe: the menu's next start then awards TRUE_WARRIOR,
	// shown in the pop-up offline
	[Fact]
	public void CheatKeysUnlockLevelsAndSyringesAndTheNextStartAwardsTrueWarriorInThePopup()
	{
		Start();
		// Keys on one line are pressed together in the same frame.
		Scenes.Step("LeftControl Space F11");
		Run(2);
		Assert.True(Enumerable.Range(1, 8).All(Toolbox.IsUnlockedLevel));
		// F11 alone leaves the syringes locked.
		Assert.False(Toolbox.IsEverySyringeUnlocked());
		Scenes.Step("LeftControl Space F10");
		Run(2);
		Assert.True(Toolbox.IsEverySyringeUnlocked());
		// The award waits for the menu's next start.
		Assert.False(Toolbox.GetAchievement(GameAchievements.AchievementType.TRUE_WARRIOR));
		Start();
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.TRUE_WARRIOR));
		Assert.Equal(Toolbox.RemoveDiacritics(Toolbox.language.GetData("TROPHY_TRUE_WARRIOR").ToUpper()), Toolbox.Instance.achievement_title.text);
		Assert.True(Toolbox.Instance.achievement_animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"), "shown, then hidden at the end of its clip");
	}

	// with a Steam library beside the game, a user who doesn't own it is made to quit; the owner is online, and an achievement
	// goes to Steam (its overlay) instead of the pop-up
	[Fact]
	public void SteamQuitsForAUserWhoDoesntOwnTheGameAndTakesTheOwnersAchievements()
	{
		File.WriteAllText("libsteam_api.so", "");
		Start();
		// Only the owner may play: with another owner the game quits at start.
		Assert.True(Host.quit);
		CSteamID other = SteamApps.GetAppOwner();
		SteamApps.TestSetOwner(SteamUser.GetSteamID());
		try
		{
			Start();
			Assert.False(Host.quit);
			Assert.True(Toolbox.Instance.IsConnected());
			Scenes.Step("LeftControl Space F10");
			Start();
			Assert.True(SteamUserStats.GetAchievement("TRUE_WARRIOR", out bool achieved) && achieved);
			Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.TRUE_WARRIOR));
			// Through Steam no pop-up is filled, so the title stays empty.
			Assert.Equal(string.Empty, Toolbox.Instance.achievement_title.text);
		}
		finally { SteamApps.TestSetOwner(other); SteamUserStats.ResetAllStats(true); }
	}

	// a level unlocked (as the score screen unlocks the next) and an achievement are in the save at the next run, until
	// Ctrl+Space+F12 (not F12 alone) wipes it
	[Fact]
	public void ProgressIsSavedForTheNextRunUntilCtrlSpaceF12WipesTheSave()
	{
		Start();
		Assert.True(File.Exists("Savegame.nekro"));
		Toolbox.UnlockLevel(3);
		Toolbox.SetAchievement(GameAchievements.AchievementType.GOD);
		Start();
		Assert.True(Toolbox.IsUnlockedLevel(3));
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.GOD));
		// F12 without Ctrl and Space leaves the save alone.
		Scenes.Step("F12");
		Run(2);
		Assert.True(Toolbox.IsUnlockedLevel(3));
		Scenes.Step("LeftControl Space F12");
		Run(2);
		Assert.False(Toolbox.IsUnlockedLevel(3));
		// After the wipe a new start still finds nothing, so it was wiped on disk and not only in
		// memory.
		Start();
		Assert.False(Toolbox.IsUnlockedLevel(3));
		Assert.False(Toolbox.GetAchievement(GameAchievements.AchievementType.GOD));
	}

	// the language chosen in the menu and saved; in a level, the texts take the form of the party: Natasha alone, feminine
	[Fact]
	public void TheSavedLanguagesTextsTakeTheFormOfTheParty()
	{
		Start();
		Toolbox.SetLanguage("Français");
		// Saved before the level loads, so the level's run reads the new language.
		Toolbox.Instance.SaveData();
		LevelFlowTests.Level("Level 2-1", -1, ("Player1", 3));
		Assert.Equal("FRA", Toolbox.language.current.key);
		Scenes.Step("Player1:Start");
		PauseMenu pause = Toolbox.Instance.pause_menu;
		Assert.Equal("Reprendre", pause.text_resume.text);
		Assert.StartsWith("Es-tu sûre", pause.text_desktop_confirm.text);
	}

	// the level's music fades in at its start; a blow that lands is heard through the mixer of the one who hits; berserk raises
	// the music's pitch, and its end leaves the music unmuffled
	[Fact]
	public void LevelMusicFadesInBlowsAreHeardThroughTheSoundbankAndBerserkRaisesThePitch()
	{
		var (p, e) = PlayerActionTests.Level("Level 2-1");
		AudioSource source = Toolbox.Instance.audio_source;
		Assert.Same(GameManager.current_game_manager.musics[0], source.clip);
		Assert.True(source.isPlaying);
		float volume = source.volume;
		Assert.InRange(volume, 0.1f, 0.99f);
		Punches(p, e, 1);
		// A landed blow makes the music louder than its fade-in volume.
		Assert.True(source.volume > volume);
		AudioSource hit = e.GetComponents<AudioSource>().Single(a => a.isPlaying);
		Assert.Equal(Soundbank.punch_sound, hit.clip.name);
		Assert.Same(Soundbank.Instance.mixer_hits_sergei, hit.outputAudioMixerGroup);
		Scenes.Step("Player1:Berserk");
		Assert.True(Until(() => p.berserk && source.pitch == Global.max_pitch, 120));
		Assert.Equal(1f, source.volume);
		AudioLowPassFilter filter = Toolbox.Instance.GetComponent<AudioLowPassFilter>();
		// Berserk can last up to 1800 frames.
		Assert.True(Until(() => !p.berserk, 1800));
		Assert.False(filter.enabled); // its end clears the music's filter
	}

	// Level 2-1's atmosphere: a blinking neon, a danger light, a fading fog and a background in parallax, which scrolls against
	// the camera that follows the player walking on, into the ambience's second loop
	[Fact]
	public void AtmosphereLightsBlinkAndGrowFogFadesAndTheBackgroundScrollsAsThePlayerWalks()
	{
		LevelFlowTests.Level("Level 2-1");
		Light neon = GameObject.Find("Neon").GetComponent<Light>(), danger = GameObject.Find("Alarm").GetComponent<Light>();
		SpriteRenderer fog = GameObject.Find("Fog").GetComponent<SpriteRenderer>();
		Transform building = GameObject.Find("Background").transform.GetChild(0);
		AudioSource[] loops = GameObject.Find("Ambience").GetComponents<AudioSource>();
		Assert.True(loops[0].isPlaying && !loops[1].isPlaying);
		float camera_x = Camera.main.transform.position.x;
		// Right is held until the following camera has moved more than one unit.
		Assert.True(Until(() => Camera.main.transform.position.x > camera_x + 1f, 120, "Player1:Right"));
		// The background has scrolled past 0, against the camera's movement.
		Assert.True(building.position.x < 0f);
		Assert.True(Until(() => neon.range < 3f, 60));
		Assert.InRange(neon.range, 1f, 2.99f);
		Assert.InRange(neon.intensity, 0.2f, 1f);
		Assert.InRange(danger.range, 0.61f, 2f);
		Assert.True(Until(() => fog.color.a > 0.3f, 240)); // it grows again
		Assert.True(Until(() => loops[1].isPlaying, 240));
	}

	// the syringe injected for berserk pulses the camera (zoom, blur, fisheye) and turns on its berserk effects; a blow that lands
	// shakes it; the gamma set in the pause menu is applied to it
	[Fact]
	public void BerserkInjectionPulsesTheCameraBlowsShakeItAndThePauseMenusGammaIsApplied()
	{
		var (p, e) = PlayerActionTests.Level("Level 2-1", 6f);
		Camera camera = Camera.main;
		var gamma = camera.GetComponent<Colorful.BrightnessContrastGamma>();
		Assert.Equal(1f, gamma.Gamma);
		Scenes.Step("Player1:Berserk");
		// The pulse zooms in below 5.3, then settles back to exactly 5.4.
		Assert.True(Until(() => camera.orthographicSize < 5.3f, 60));
		Assert.True(camera.GetComponent<UnityStandardAssets.ImageEffects.Blur>().enabled && camera.GetComponent<FisheyeEffect>().enabled);
		Assert.True(camera.GetComponent<GlitchEffect>().enabled && camera.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionRamp>().enabled);
		Assert.True(Until(() => !camera.GetComponent<FisheyeEffect>().enabled, 60));
		Assert.Equal(5.4f, camera.orthographicSize);
		Assert.True(Until(() => p.controls_activated));
		Vector3 rest = camera.transform.localPosition;
		PlayerActionTests.Face(p, e);
		Scenes.Step("Player1:Punch");
		Assert.True(Until(() => camera.transform.localPosition != rest, 30));
		// The shake ends with the camera back exactly where it rested.
		Assert.True(Until(() => camera.transform.localPosition == rest, 90));
		LevelFlowTests.Keys("Player1:Start", "DownArrow", "DownArrow", "DownArrow", "Return", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow");
		// Right is held until gamma reaches 101, and the camera then takes gamma/100: 101 gives
		// 1.01.
		Assert.True(Until(() => Toolbox.gamma == 101, 60, "Player1:Right"));
		Assert.Equal(1.01f, gamma.Gamma, 3);
	}

	// a blow that lands sprays blood from the level's BloodEmitter where the one hit bleeds; the Bloody Mary chosen on the party
	// screen, sampled from a living thug, makes him explode: the emitter's burst, and his limbs scattered
	[Fact]
	public void BlowsSprayBloodAndABloodyMarysSampleBlowsTheThugUp()
	{
		Player p = LevelFlowTests.Level("Level 2-1", -1, ("Player1", 1), ("Syringe1", Syringue.GetSyringeIndex(Syringue.Type.BLOODY_MARY)));
		Enemy e = EnemyTests.Spawn(p, 1f, AI.BehaviorState.PASSIVE);
		Transform blood = GameObject.Find("BloodEmitter").transform;
		// Inactive children are counted too, so pooled splashes that were not yet used count in
		// both totals.
		int splashes = blood.GetComponentsInChildren<AnimatedSprite>(true).Length;
		Punches(p, e, 2);
		Assert.True(blood.GetComponentsInChildren<AnimatedSprite>(true).Length > splashes);
		ParticleSystem spray = blood.Find("Horizontal").GetComponent<ParticleSystem>();
		Assert.True(spray.GetParticles(new ParticleSystem.Particle[100]) > 0);
		// The spray sits within 1 unit of where the thug stands.
		Assert.InRange(spray.transform.position.x, e.ground_box.transform.position.x - 1f, e.ground_box.transform.position.x + 1f);
		float drug = p.syringue.drug_quantity;
		PlayerActionTests.Face(p, e);
		Assert.True(Until(() => p.syringue.drug_quantity < drug, 60, "Player1:Sample"));
		Assert.True(Until(() => e.dead, 400));
		Assert.True(blood.Find("BloodExplosionAir").GetComponent<ParticleSystem>().isPlaying);
		Assert.True(blood.Find("BloodExplosionGround").GetComponent<ParticleSystem>().isPlaying);
		// A weapon parented to a "Hand(Clone)" shows the limbs were scattered.
		Assert.Contains(Object.FindObjectsOfType<Weapon>(), w => w.transform.parent.name == "Hand(Clone)");
	}

	// two players: the one who dies shows the other the key to sample him back to life, the icon of Player1's Sample key; a sign
	// in the level shows it too; hints turned off in the pause menu hide it
	[Fact]
	public void ADeadMatesHintShowsTheMappedSampleKeyUntilHintsAreTurnedOff()
	{
		LevelFlowTests.Level("Level 2-1", -1, ("Player1", 1), ("Player2", 2));
		Assert.True(Until(() => GameManager.GetPlayers()[1] != null && GameManager.GetPlayers()[1].HasStarted()));
		Player mate = GameManager.GetPlayers()[1];
		// The sign is built inactive and its input_name is set before activation, so the
		// component's Awake runs with "Sample" already in place.
		GameObject sign = new GameObject("Sign");
		sign.SetActive(false);
		sign.AddComponent<SpriteRenderer>();
		sign.AddComponent<InputSprite>().input_name = "Sample";
		sign.SetActive(true);
		CanvasGroup bubble = mate.player_hint.bubble.GetComponent<CanvasGroup>();
		mate.Kill(100f);
		Assert.True(Until(() => mate.player_hint.IsActivated(), 300));
		Assert.Equal("A", GameManager.GetButtonName("Sample", 1));
		Assert.Same(Toolbox.icon_bank.keyboard_A, mate.player_hint.icon.sprite);
		Assert.Same(Toolbox.icon_bank.keyboard_A, sign.GetComponent<SpriteRenderer>().sprite);
		Assert.Equal(1f, bubble.alpha);
		// The same pause path as for gamma, one row further down: the hints.
		LevelFlowTests.Keys("Player1:Start", "DownArrow", "DownArrow", "DownArrow", "Return", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow");
		Assert.True(Until(() => !Toolbox.show_hints, 60, "Player1:Right"));
		Assert.Equal(0f, bubble.alpha);
	}
}
