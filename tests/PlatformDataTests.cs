using System;
using System.IO;
using System.Reflection;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Score, stats, Steam, save, language, sound, camera, blood, hints, cheats: each test runs in its own current directory (Savegame.nekro)
public class PlatformDataTests : InOwnFolder
{

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	// what GlobalObject holds, as the game's start finds it (Toolbox makes the start's Soundbank prefab); then Toolbox.Launch loads the save
	static Toolbox Global(string scene = "Menu")
	{
		Fresh.Start();
		Scenes.Register();
		GameManager.delta = 1f / 60f;
		GameManager.current_scene = scene;
		var go = new GameObject("_Global");
		go.AddComponent<AudioSource>();
		go.AddComponent<Iconbank>().keyboard_A = Resources.Load<Sprite>("keyboard_A");
		var tb = go.AddComponent<Toolbox>();
		tb.survival_group = go.AddComponent<CanvasGroup>();
		tb.survival_mask = Add<RectTransform>("Mask");
		tb.survival_gauge = Add<Image>("Gauge");
		tb.survival_gauge.sprite = Resources.Load<Sprite>("gauge");
		tb.survival_wave = Add<Text>("Wave");
		tb.achievement_source = go.GetComponent<AudioSource>();
		tb.achievement_animator = go.AddComponent<Animator>();
		tb.achievement_unlocked = Add<Text>("Unlocked");
		tb.achievement_title = Add<Text>("Title");
		tb.achievement_image = Add<Image>("Trophy");
		tb.Launch(scene);
		return tb;
	}

	[Fact]
	public void ComboCountsIntoScoreAndBestComboStat()
	{
		Global("Level 1-1");
		var ui = new GameObject("Player1UI").transform;
		var score = Add<Transform>("Score", Add<Transform>("Background", ui));
		Add<Text>("ScoreReal", score).gameObject.AddComponent<Animator>();
		Add<Text>("ScoreGray", score);
		var ps = ui.gameObject.AddComponent<PlayerScore>();
		ps.InitStats();
		ps.AddScore(PlayerScore.ScoreType.PUNCH);
		ps.AddScore(PlayerScore.ScoreType.PUNCH);
		ps.AddScore(PlayerScore.ScoreType.KICK);
		ps.AddBonus(PlayerScore.BonusType.HOMERUN);
		Assert.Equal(0, ps.GetScore());
		Host.Frames(600);
		Assert.Equal(104, ps.GetScore());
		Assert.Equal(3, Toolbox.GetStat(GameStats.StatType.BEST_COMBO));
		Assert.Equal(2, ps.stats[PlayerScore.ScoreType.PUNCH]);
		ps.AddMalus(1);
		ps.score = 0;
		ps.LoadLastStats(1);
		Assert.Equal(93, ps.GetScore());
		Assert.Equal(3, ps.GetBestCombo());
	}

	[Fact]
	public void StatUnlocksAchievementShownInPopupAndSaved()
	{
		var tb = Global();
		for (int i = 0; i < 4; i++) Toolbox.AddStat(GameStats.StatType.NPC_FALL);
		Toolbox.CheckAchievement(GameAchievements.AchievementType.STRIKE);
		Assert.False(Toolbox.GetAchievement(GameAchievements.AchievementType.STRIKE));
		Toolbox.AddStat(GameStats.StatType.NPC_FALL);
		Toolbox.CheckAchievement(GameAchievements.AchievementType.STRIKE);
		Host.Frame();
		Assert.Equal("STRIKE", tb.achievement_title.text);
		Assert.True(tb.achievement_animator.GetCurrentAnimatorStateInfo(0).IsName("Show"));
		Global();
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.STRIKE));
		Assert.Equal(5, Toolbox.GetStat(GameStats.StatType.NPC_FALL));
	}

	[Fact]
	public void SteamQuitsUnlessOwnedAndKeepsBestLeaderboardScore()
	{
		File.WriteAllText("libsteam_api.so", "");
		Global();
		Host.Frame();
		Assert.True(Host.quit);
		var other = SteamApps.GetAppOwner();
		SteamApps.TestSetOwner(SteamUser.GetSteamID());
		try
		{
			var tb = Global();
			Host.Frame();
			Assert.False(Host.quit);
			Assert.True(tb.IsConnected());
			tb.GetLeaderboardEntryForPlayer("TEST_SCORE");
			Host.Frames(5);
			tb.SetLeaderboardData("TEST_SCORE", 500);
			tb.SetLeaderboardData("TEST_SCORE", 300);
			Host.Frames(10);
			tb.GetLeaderboardEntryForPlayer("TEST_SCORE");
			Host.Frames(10);
			var board = tb.GetOrCreateLeaderboard("TEST_SCORE");
			Assert.Equal(500, board.GetPlayerValue());
			Assert.Equal(1, board.GetPlayerRank());
		}
		finally { SteamApps.TestSetOwner(other); }
	}

	[Fact]
	public void SettingsAndUnlocksSurviveSaveAndLoad()
	{
		var tb = Global();
		Assert.True(File.Exists("Savegame.nekro"));
		Assert.False(Toolbox.IsUnlockedLevel(3));
		Toolbox.difficulty = 3;
		Toolbox.music_volume = 0.5f;
		Toolbox.SetLanguage("Deutsch");
		Toolbox.UnlockLevel(3);
		Toolbox.music_volume = 1f;
		Global();
		Assert.True(Toolbox.IsUnlockedLevel(3));
		Assert.Equal(3, Toolbox.difficulty);
		Assert.Equal(0.5f, Toolbox.music_volume);
		Assert.Equal("DEU", Toolbox.language.current.key);
		Assert.True(Soundbank.Instance.master.GetFloat("musicVol", out float vol) && vol < 0f);
	}

	[Fact]
	public void LanguageSwitchesTextsAndForms()
	{
		Global();
		Assert.Equal("Chapter", Toolbox.language.GetData("CHAPTER"));
		Toolbox.SetLanguage("fra");
		Assert.Equal("Chapitre", Toolbox.language.GetData("CHAPTER"));
		Assert.Equal("Puncher", Toolbox.language.GetData("TROPHY_PUNCHER"));
		Toolbox.language.SetPlural();
		Assert.StartsWith("Êtes-vous sûrs", Toolbox.language.GetData("PAUSE_MENU_DESKTOP_DESC"));
		Toolbox.language.ResetPlural(false);
		Assert.StartsWith("Es-tu sûre", Toolbox.language.GetData("PAUSE_MENU_DESKTOP_DESC"));
		Toolbox.language.ResetPlural(true);
		Assert.StartsWith("Es-tu sûr ", Toolbox.language.GetData("PAUSE_MENU_DESKTOP_DESC"));
		Assert.Equal("ETES-VOUS", Toolbox.RemoveDiacritics("ÊTES-VOUS"));
	}

	[Fact]
	public void MusicFadesInAndSoundsPlayThroughSoundbank()
	{
		var tb = Global("Level 1-2");
		var music = Resources.Load<AudioClip>("music");
		music.length = 100f;
		tb.LaunchMusic(music, 0.8f, true);
		Host.Frames(60);
		Assert.True(tb.audio_source.isPlaying);
		Assert.InRange(tb.audio_source.volume, 0.1f, 0.5f);
		Host.Frames(240);
		Assert.Equal(0.8f, tb.audio_source.volume);
		var am = Add<AudioManager>("Enemy");
		am.category = Soundbank.Category.CHARACTER;
		Host.Frame();
		var src = am.PlaySound(Soundbank.punch_sound, Soundbank.Category.CHARACTER, Character.Name.IVAN);
		Assert.True(src.isPlaying);
		Assert.Same(Soundbank.Instance.mixer_ivan, src.outputAudioMixerGroup);
		Assert.True(am.LoopSound(Soundbank.punch_sound, Soundbank.Category.CHARACTER));
		Assert.False(am.LoopSound(Soundbank.punch_sound, Soundbank.Category.CHARACTER));
		Soundbank.Instance.ChangeSnapshot(Soundbank.SnapshotType.CRISIS);
		Assert.Same(Soundbank.Instance.snapshot_crisis, Soundbank.Instance.master.currentSnapshot);
		Soundbank.Instance.ChangeSnapshot();
		Assert.Same(Soundbank.Instance.snapshot_default, Soundbank.Instance.master.currentSnapshot);
	}

	static Camera MainCamera(Transform parent = null)
	{
		var cam = Add<Camera>("Main Camera", parent);
		cam.gameObject.tag = "MainCamera";
		return cam;
	}

	[Fact]
	public void CameraPulsesZoomsOnFatalityAndAppliesGammaAndBerserk()
	{
		Global("Level 1-2");
		Toolbox.gamma = 150;
		var rig = new GameObject("Camera").AddComponent<CameraFollowing>();
		var cam = MainCamera(rig.transform);
		cam.orthographicSize = 5.4f;
		foreach (var t in new[] { typeof(SunshaftEffect), typeof(UnityStandardAssets.ImageEffects.Blur), typeof(FisheyeEffect), typeof(GlitchEffect), typeof(UnityStandardAssets.ImageEffects.ColorCorrectionRamp), typeof(Colorful.Levels),
			typeof(Colorful.Grayscale), typeof(Colorful.RGBSplit), typeof(Colorful.Wiggle), typeof(Colorful.BrightnessContrastGamma), typeof(Colorful.AnalogTV), typeof(Colorful.LensDistortionBlur) })
			cam.gameObject.AddComponent(t);
		Add<Image>("Temp", cam.transform);
		var zoom = GameManager.camera_zoom = cam.gameObject.AddComponent<CameraZoom>();
		Host.Frame();
		Assert.Equal(1.5f, cam.GetComponent<Colorful.BrightnessContrastGamma>().Gamma);
		zoom.Pulse();
		Host.Frames(4);
		Assert.True(cam.orthographicSize < 5.4f && cam.GetComponent<UnityStandardAssets.ImageEffects.Blur>().enabled);
		Host.Frames(20);
		Assert.Equal(5.4f, cam.orthographicSize);
		Assert.False(cam.GetComponent<FisheyeEffect>().enabled);
		zoom.ActiveBerserk(null);
		Assert.True(cam.GetComponent<GlitchEffect>().enabled && cam.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionRamp>().enabled);
		var victim = new GameObject("Victim");
		victim.SetActive(false);
		victim.AddComponent<Animator>();
		victim.transform.position = new Vector3(3f, 0f, 0f);
		zoom.ActiveFatality(victim.AddComponent<Character>());
		Host.Frames(30);
		Assert.True(Time.timeScale < 0.5f && cam.orthographicSize < 4.5f);
		Assert.True(rig.transform.position.x > 1f);
		zoom.EndFatality();
		Host.Frames(200);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(5.4f, cam.orthographicSize);
	}

	[Fact]
	public void BloodEmitterSpraysOnHitsAndBurstsOnExplosion()
	{
		Global("Level 1-2");
		var be = new GameObject("BloodEmitter");
		foreach (var n in new[] { "Horizontal", "HorizontalStay", "HorizontalBig", "HorizontalBigStay", "HorizontalCut", "HorizontalCutStay", "HorizontalGreen", "HorizontalGreenStay",
			"Up", "UpStay", "UpCut", "Circle", "Vomit", "VomitBlood", "Bullet", "BloodExplosionAir", "BloodExplosionGround", "GobOfSpitLeft", "GobOfSpitRight" })
			Add<ParticleSystem>(n, be.transform).gameObject.AddComponent<Renderer>();
		foreach (var n in new[] { "BloodImpact1Effects", "BloodImpact2Effects", "BloodImpact3Effects", "BloodImpact4Effects", "HelmetEffects", "HelmetLightEffects",
			"Blood1Effects", "Blood2Effects", "Blood3Effects", "Blood4Effects", "DashNinjaEffects" })
		{
			var fx = Add<SpriteRenderer>("Effect", Add<Transform>(n, be.transform)).gameObject;
			fx.SetActive(false);
			fx.AddComponent<AnimatedSprite>().sprites.Add(Resources.Load<Sprite>("blood"));
		}
		var emitter = be.AddComponent<BloodEmitter>();
		Host.Frame();
		emitter.EmitBlood(new Vector3(1f, 2f, 0f), new Vector3(1f, 0f, 0f), 1, BloodEmitter.EmissionType.PUNCH, false, 1, 0);
		var stay = be.transform.Find("HorizontalStay").GetComponent<ParticleSystem>();
		Assert.Equal(1f, stay.transform.position.x);
		Assert.True(stay.GetParticles(new ParticleSystem.Particle[100]) > 0);
		Assert.True(be.GetComponentsInChildren<AnimatedSprite>().Length > 0);
		emitter.LaunchExplosion(Vector3.zero, Vector3.up, -1, 0);
		Assert.True(be.transform.Find("BloodExplosionAir").GetComponent<ParticleSystem>().isPlaying);
		Assert.True(be.transform.Find("BloodExplosionGround").GetComponent<ParticleSystem>().isPlaying);
	}

	[Fact]
	public void HintsShowTheMappedKeyIcon()
	{
		Global();
		GameManager.rewired_players[1] = Rewired.ReInput.players.GetPlayer("Player1");
		var key = Toolbox.icon_bank.keyboard_A.name; // the icon table is the game's static, filled once with the first run's placeholders
		var bubble = Add<RectTransform>("Bubble", Add<Canvas>("HintCanvas").transform);
		bubble.gameObject.AddComponent<CanvasGroup>();
		bubble.gameObject.AddComponent<Animator>();
		var go = new GameObject("Hint");
		go.SetActive(false);
		var hint = go.AddComponent<PlayerHint>();
		hint.bubble = bubble;
		hint.icon = Add<Image>("Icon", bubble);
		go.SetActive(true);
		var sprite = Add<SpriteRenderer>("SampleInput");
		sprite.gameObject.AddComponent<InputSprite>().input_name = "Sample";
		var input = new GameObject("PlayerInput");
		input.SetActive(false);
		input.AddComponent<Iconbank>().keyboard_A = Toolbox.icon_bank.keyboard_A;
		var panel = input.AddComponent<PlayerInput>();
		panel.button_panel = Add<RectTransform>("Panel");
		panel.button_panel.gameObject.AddComponent<CanvasGroup>();
		panel.image_prefab = Host.CreatePrefab("Icon");
		panel.image_prefab.AddComponent<RectTransform>().gameObject.AddComponent<Image>();
		input.SetActive(true);
		Host.Frames(2);
		hint.Activate(new GameObject("Target"));
		Assert.Equal(key, hint.icon.sprite.name);
		Assert.Equal(1f, bubble.GetComponent<CanvasGroup>().alpha);
		Assert.Equal(key, sprite.sprite.name);
		panel.Activate("[Sample] to heal");
		Assert.Equal(key, panel.button_panel.GetChild(0).GetComponent<Image>().sprite.name);
		Toolbox.show_hints = false;
		Assert.Equal(0f, bubble.GetComponent<CanvasGroup>().alpha);
		Toolbox.show_hints = true;
	}

	[Fact]
	public void CtrlSpaceF12WipesTheSave()
	{
		Global();
		Toolbox.UnlockLevel(3);
		Toolbox.SetAchievement(GameAchievements.AchievementType.GOD);
		PlayerPrefs.SetInt("BestScore1", 10);
		Host.Press(KeyCode.F12);
		Host.Frame();
		Host.Frame();
		Assert.True(Toolbox.IsUnlockedLevel(3));
		Host.Press(KeyCode.LeftControl, KeyCode.Space, KeyCode.F12);
		Host.Frame();
		Assert.False(Toolbox.IsUnlockedLevel(3));
		Assert.Equal(0, PlayerPrefs.GetInt("BestScore1"));
		Global();
		Assert.False(Toolbox.IsUnlockedLevel(3));
		Assert.False(Toolbox.GetAchievement(GameAchievements.AchievementType.GOD));
	}

	[Fact]
	public void AtmosphereLightBlinksSpriteFadesAndBackgroundScrolls()
	{
		Fresh.Start();
		GameManager.delta = 1f / 60f;
		var bl = Add<Light>("Neon").gameObject.AddComponent<BlinkingLight>();
		bl.intensity_interval = new Vector2(0.2f, 1f);
		bl.range_interval = new Vector2(1f, 3f);
		bl.time_on_interval = new Vector2(0.1f, 0.1f);
		bl.time_off_interval = new Vector2(0.5f, 0.5f);
		var fade = Add<SpriteRenderer>("Fog");
		fade.color = new Color(1f, 1f, 1f, 0.2f);
		var fs = fade.gameObject.AddComponent<FadingSprite>();
		fs.opacity_max = 1f;
		fs.opacity_speed_random = new Vector2(1f, 1f);
		fs.timer_random = new Vector2(10f, 10f);
		var cam = MainCamera();
		var decor = Add<Transform>("Building", Add<Transform>("Background"));
		decor.parent.gameObject.AddComponent<Parallax>().parallax_scale = 0.5f;
		Host.Frame();
		Assert.Equal(3f, bl.GetComponent<Light>().range);
		cam.transform.position = new Vector3(1f, 0f, 0f);
		Host.Frames(12);
		Assert.NotEqual(3f, bl.GetComponent<Light>().range);
		Assert.InRange(bl.GetComponent<Light>().intensity, 0.2f, 1f);
		Assert.InRange(fade.color.a, 0.35f, 0.45f);
		Assert.True(decor.position.x < 0f);
	}
}
