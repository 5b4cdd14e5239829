/*
 * Drives whole levels frame by frame through Scenes.Step, where each frame gets one input line
 * such as "Player1:Right", and asserts on the game's statics and scene objects. Level is the entry
 * point every test uses, here and in the other test classes: it resets the game with Fresh.Start,
 * loads the menu, sets the checkpoint and prefs, calls GameManager.LoadLevel and presses Start on
 * the loading screen until the first player plays. Run, Keys and KillingUntil build on Scenes.Step
 * to hold a line, walk the pause menu by keys, or beat every living enemy each frame until a
 * condition holds.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The level's flow: spawning, joining, controllers, pause, checkpoints, end, death, score screen and the modes
public class LevelFlowTests : InOwnFolder
{
	/// <summary>
	/// The same line is held on every frame; zero or a negative count steps nothing.
	/// </summary>
	internal static void Run(int frames, string line = "") { for (int i = 0; i < frames; i++) Scenes.Step(line); }

	// the example's scene of this name, loaded as a new game from the menu loads it: the party's prefs set, GameManager.LoadLevel
	// through the loading screen, Start pressed there; run until its first player plays
	internal static Player Level(string scene = "Tutorial", int checkpoint = -1, params (string key, int value)[] prefs)
	{
		// Fresh.Start resets the host and all the game's statics, so it must come before anything
		// below sets state; calling Level again inside a test starts the game over.
		Fresh.Start();
		Scenes.Register();
		// The menu's GameManager is kept after two frames so that the wait below can tell when the
		// loaded level's own GameManager has replaced it.
		SceneManager.LoadScene("Menu");
		Run(2);
		GameManager menu = GameManager.current_game_manager;
		GameManager.current_checkpoint = checkpoint;
		PlayerPrefs.SetInt("Init", 1);
		// The caller's prefs are written after "Init", so a pair with the same key overrides it.
		foreach (var (key, value) in prefs) PlayerPrefs.SetInt(key, value);
		GameManager.LoadLevel(scene);
		// Waits up to 300 frames for LoadLevel to bring in a new GameManager.
		for (int i = 0; i < 300 && GameManager.current_game_manager == menu; i++) Scenes.Step("");
		// Start is pressed only on even frames while "_Loader" exists, so it is released between
		// presses; the loop also waits for 2.1 seconds of scene time, and after 900 frames it
		// gives up and returns whatever GetFirstPlayer gives, possibly null.
		for (int i = 0; i < 900 && (GameManager.GetFirstPlayer() == null || !GameManager.GetFirstPlayer().HasStarted() || GameManager.scene_time < 2.1f); i++)
			Scenes.Step(i % 2 == 0 && GameObject.Find("_Loader") != null ? "Player1:Start" : "");
		return GameManager.GetFirstPlayer();
	}

	// frames holding the line, the enemies that came beaten to death by the first player, until done
	static void KillingUntil(System.Func<bool> done, string line = "", int max = 900)
	{
		// done is checked before each frame, so if it already holds nothing runs; after max frames
		// the loop stops without failing.
		for (int i = 0; i < max && !done(); i++)
		{
			Run(1, line);
			// The living enemies are copied to an array before being beaten, and the test fails at
			// once if Beat returns false for any of them.
			foreach (Enemy enemy in GameManager.GetEnemies().Where(e => e.GetLife() > 0f).ToArray()) Assert.True(PlayerActionTests.Beat(enemy));
		}
	}

	[Fact]
	public void PartyPrefsChooseWhichPlayersSpawn()
	{
		// Per the asserts below, Player1 set to 3 gives NATASHA and Player2 set to 2 gives IVAN;
		// 240 frames let the second player spawn.
		Player first = Level("Tutorial", -1, ("Player1", 3), ("Player2", 2));
		Run(240);
		Assert.Equal(Character.Name.NATASHA, first.char_name);
		Assert.Equal(Character.Name.IVAN, GameManager.GetPlayers()[1].char_name);
		Assert.Equal(2, GameManager.GetNbPlayers());
	}

	[Fact]
	public void StartOnAFreeSlotLetsASecondPlayerChooseAndJoin()
	{
		Level();
		// Each button is held for one frame followed by two free frames, so the next one counts as
		// a new press.
		foreach (string button in new[] { "Start", "Punch", "Punch", "Start" }) { Run(1, "Player2:" + button); Run(2); }
		Run(300);
		Assert.Equal(2, GameManager.GetNbPlayers());
		Assert.NotNull(GameManager.GetPlayers()[1]);
		Assert.True(GameManager.GetPlayers()[1].HasStarted());
	}

	// the pause menu by keys, a frame holding them then frames for it to move on
	internal static void Keys(params string[] keys) { foreach (string key in keys) { Run(1, key); Run(12); } }

	// Return pauses (Start) and resumes (the resume row submitted); the options row, down to the shake force and the rumble,
	// changed and kept: shown so at the next pause
	[Fact]
	public void PauseByReturnChangesShakeAndRumbleByKeysKeptAndResumes()
	{
		Level();
		PauseMenu menu = Toolbox.Instance.pause_menu;
		bool rumble = Toolbox.rumble;
		// Return opens the pause menu, which freezes time at a timeScale of 0.
		Keys("Return");
		Assert.Equal(0f, Time.timeScale);
		// Three rows down is the options row; Return there moves the selection onto the controls
		// entry.
		Keys("DownArrow", "DownArrow", "DownArrow", "Return");
		Assert.Equal(menu.controls, menu.event_system.currentSelectedGameObject);
		// Nine downs reach the shake row, Left lowers it, one more down and Right flip the rumble,
		// and Escape returns to the options text.
		Keys(Enumerable.Repeat("DownArrow", 9).Append("LeftArrow").Append("DownArrow").Append("RightArrow").Append("Escape").ToArray());
		Assert.Equal(menu.text_options.gameObject, menu.event_system.currentSelectedGameObject);
		Assert.Equal(CameraShake.ShakeForce.LOW, Toolbox.shake_force);
		Assert.NotEqual(rumble, Toolbox.rumble);
		// Three ups lead back to the resume row, and Return sets timeScale back to 1.
		Keys("UpArrow", "UpArrow", "UpArrow", "Return");
		Assert.Equal(1f, Time.timeScale);
		Keys("Return");
		Assert.Equal(0f, Time.timeScale);
		// Opening the pause again shows the kept choice: the shake switch reads the localized
		// OPTIONS_LOW text in upper case.
		Assert.Equal(Toolbox.language.GetData("OPTIONS_LOW").ToUpper(), menu.shake_panel.transform.FindChild("Switch").GetComponent<Text>().text);
	}

	// the pause menu's rows by keys, each confirmed on its panel: restart, the last checkpoint, the menu; in another run, quit
	[Fact]
	public void PauseMenuRowsRestartLoadTheLastCheckpointReturnToTheMenuAndQuit()
	{
		Level("Level 3-1");
		// The first checkpoint's wave is killed and the camera unlocked before any reload, so that
		// a checkpoint exists to load.
		KillingUntil(() => GameManager.current_checkpoint == 0 && !CameraFollowing.locked, "Player1:Right");
		// Row 1 loads the last checkpoint, expected to be 0; row 2 restarts, expected to be -1;
		// each row is confirmed by a second Return on its panel.
		foreach (var (row, checkpoint) in new[] { (1, 0), (2, -1) })
		{
			GameManager before = GameManager.current_game_manager;
			Keys(Enumerable.Repeat("DownArrow", row).Prepend("Player1:Start").Append("Return").Append("Return").ToArray());
			// The same loading wait as in Level, which also requires that the GameManager has
			// changed.
			for (int i = 0; i < 900 && (GameManager.current_game_manager == before || GameObject.Find("_Loader") != null || GameManager.scene_time < 2.1f); i++)
				Run(1, i % 2 == 0 && GameObject.Find("_Loader") != null ? "Player1:Start" : "");
			Assert.Equal("Level 3-1", GameManager.current_scene);
			Assert.Equal(checkpoint, GameManager.current_checkpoint);
		}
		// Four rows down returns to the menu; in the fresh run below, five rows down quits and
		// sets Host.quit.
		Keys("Player1:Start", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return", "Return");
		for (int i = 0; i < 900 && GameManager.current_scene != "Menu"; i++) Run(1);
		Assert.Equal("Menu", GameManager.current_scene);
		Level();
		Keys("Player1:Start", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return", "Return");
		Assert.True(Host.quit);
	}

	[Fact]
	public void CheckpointLocksTheCameraUntilItsWaveIsKilled()
	{
		Player first = Level("Level 3-1");
		CameraCheckpoint checkpoint = Object.FindObjectsOfType<CameraCheckpoint>().Single();
		for (int i = 0; i < 600 && GameManager.current_checkpoint != 0; i++) Run(1, "Player1:Right");
		Assert.Equal(0, GameManager.current_checkpoint);
		Run(240, "Player1:Right");
		Enemy enemy = Object.FindObjectsOfType<Enemy>().Single();
		float locked_x = Camera.main.transform.parent.position.x;
		// While the wave lives, the camera's parent is held at about x = 6.
		Assert.InRange(locked_x, 5.9f, 6.1f);
		Assert.True(PlayerActionTests.Beat(enemy));
		Run(300, "Player1:Right");
		// A destroyed Unity object converts to false, so this checks that the checkpoint is gone
		// once its wave is beaten.
		Assert.False(checkpoint);
		Assert.True(Camera.main.transform.parent.position.x > 7f);
	}

	// Level 7-2: the trap ahead of the player hurts him, at full life, by 10; the zone before it shuts the door behind him
	[Fact]
	public void TriggerZonesHurtAndActivateWhenThePlayerWalksIn()
	{
		Player first = Level("Level 7-2");
		TriggerCollider zone = Object.FindObjectsOfType<TriggerCollider>().Single();
		float life = first.current_life;
		for (int i = 0; i < 300 && first.current_life == life; i++) Run(1, "Player1:Right");
		Assert.Equal(life - 10f, first.current_life);
		// The zone compares equal to null once it has been destroyed, which shows it fired.
		Assert.True(zone == null && GameObject.Find("Door") != null);
	}

	// Level 3-3: on the slimy floor the player's shadow turns to colour; the far decor, hidden, shows as the camera comes near it
	[Fact]
	public void SlimyFloorColoursTheShadowAndTheFarDecorShowsAsTheCameraComesNear()
	{
		Player first = Level("Level 3-3");
		SpriteRenderer shadow = first.ground_box.transform.Find("Shadow").GetComponent<SpriteRenderer>();
		// At the start the shadow's red channel is 0 and "Decor40" cannot be found because it is
		// inactive, while "Decor8" is active.
		Assert.True(shadow.color.r == 0f && GameObject.Find("Decor8") != null && GameObject.Find("Decor40") == null);
		for (int i = 0; i < 900 && GameObject.Find("Decor40") == null; i++)
		{
			Enemy thug = GameManager.GetEnemies().FirstOrDefault(e => e.GetLife() > 0f);
			// Fights the first living thug, or walks right when none is left.
			Run(1, thug != null ? BossTests.Fight(first, thug, i) : "Player1:Right");
		}
		Assert.Equal(1f, shadow.color.r);
		Assert.True(Camera.main.transform.position.x > 10f && GameObject.Find("Decor40") != null);
	}

	// Level 8-3: the level's poison spares the players for its delay, a minute, then poisons them
	[Fact]
	public void LevelPoisonPoisonsThePlayerAfterItsDelay()
	{
		Player first = Level("Level 8-3");
		float life = first.current_life;
		// The cap of 4000 frames leaves room past the delay; the asserted scene time must fall
		// between 60 and 61 seconds.
		for (int i = 0; i < 4000 && first.current_life == life; i++) Run(1);
		Assert.InRange(GameManager.scene_time, 60f, 61f);
		Assert.Equal(Global.poison_color, first.sprite_renderer.color);
	}

	[Fact]
	public void AllPlayersDeadReloadsTheLevelWithAScoreMalus()
	{
		Player first = Level("Level 3-1");
		PlayerPrefs.SetInt("PlayerScore_score1", 1000);
		first.player_score.LoadLastStats(1);
		GameManager before = GameManager.current_game_manager;
		first.Kill(1000f);
		for (int i = 0; i < 900 && GameManager.current_game_manager == before; i++) Run(1);
		Assert.NotEqual(before, GameManager.current_game_manager);
		Assert.Equal("Level 3-1", GameManager.current_scene);
		// The reload takes 100 off the saved score: 1000 becomes 900.
		Assert.Equal(900, PlayerPrefs.GetInt("PlayerScore_score1"));
	}

	[Fact]
	public void BotFollowsTheHumanAndAThirdPadPluggedOrUnpluggedTakesOverOrLeavesIt()
	{
		// "Bot3" set to 1 makes the third player a bot.
		Level("Tutorial", -1, ("Player1", 0), ("Player2", 1), ("Player3", 2), ("Bot3", 1));
		Player bot = GameManager.GetPlayers()[2]; float x0 = bot.ground_box.transform.position.x;
		Run(300, "Player1:Right");
		Assert.True(bot.is_bot);
		Assert.True(bot.ground_box.transform.position.x > x0 + 3f, "the bot follows");
		// One line may carry several space-separated commands, all given on the same frame.
		Run(1, "PlugPad PlugPad PlugPad"); // pads 0, 1, 2 to players 1, 2, 3
		Assert.False(bot.is_bot);
		Run(1, "UnplugPad:2");
		Assert.True(bot.is_bot);
		Run(1, "UnplugPad:0 UnplugPad:1");
	}

	[Fact]
	public void CinematicEndSavesThePlayersAndLoadsTheNextLevel()
	{
		Player first = Level("Level 3-1");
		KillingUntil(() => GameObject.Find("_Loader") != null, "Player1:Right", 1800);
		Assert.Equal("Level 3-2", GameLoader.next_level);
		Assert.Equal(first.GetLife(), PlayerPrefs.GetFloat("Life1"));
		// Reading with a default of -1 shows that a drug value was written at all.
		Assert.NotEqual(-1f, PlayerPrefs.GetFloat("Drug1", -1f));
	}

	[Fact]
	public void ScoreScreenAddsKillsCombosAndTimeAndSavesTheBest()
	{
		// the stats the earlier scenes of the level saved
		Player first = Level("Level 1-3", -1, ("PlayerScore_score1", 1000), ("PlayerScore_kill1", 3), ("PlayerScore_combo1", 4));
		Menu.current_mode = Menu.Mode.STORY; // as the menu launched it
		KillingUntil(() => Object.FindObjectsOfType<GameScore>().Length > 0, "Player1:Right", 1800);
		Run(10);
		PlayerScore score = first.player_score;
		Assert.True(score.GetNbKills() > 3 && score.GetScore() > 1000, "this scene's kills counted on the earlier ones'");
		// The best score adds 50 per kill, 10 per point of best combo and 2000; for example, a
		// score of 1500 with 5 kills and a best combo of 4 gives 1500 + 250 + 40 + 2000 = 3790.
		Assert.Equal(score.GetScore() + score.GetNbKills() * 50 + score.GetBestCombo() * 10 + 2000, PlayerPrefs.GetInt("BestScoreSTORY_1"));
		// A punch every 30 frames moves the score screen on until the loader appears.
		for (int i = 0; i < 900 && GameObject.Find("_Loader") == null; i++) Run(1, i % 30 == 0 ? "Player1:Punch" : "");
		Assert.Equal("Level 2-1", GameLoader.next_level);
	}

	[Fact]
	public void TutorialZoneActivatesAStepThatOnlyItsMoveValidates()
	{
		Player first = Level();
		SpriteRenderer Light(int step) => GameObject.Find("Tutorial/Lights/Light" + step).GetComponent<SpriteRenderer>();
		for (int i = 0; i < 600 && Tutorial.state == 0; i++) Run(1, "Player1:Right");
		Assert.Equal(1, Tutorial.state); // step 1: a punch
		Assert.True(Light(0).enabled);
		Enemy thug = null;
		for (int i = 0; i < 600 && (thug = GameManager.GetEnemies().FirstOrDefault()) == null; i++) Run(1, "Player1:Right"); // on to the checkpoint's thug
		// Waits until the thug is down, the player takes input, the camera is free and the player
		// is not waiting, so the kick below is not lost.
		for (int i = 0; i < 300 && !(thug.grounded && first.IsInputAvailable(true) && !CameraFollowing.locked && !first.IsWaiting()); i++) Run(1);
		float life = thug.GetLife();
		PlayerActionTests.Face(first, thug);
		Run(1, "Player1:Kick");
		Run(60);
		Assert.True(thug.GetLife() < life, "the kick lands");
		// The kick hurts the thug but leaves step 2's light off: only the punch lights it.
		Assert.False(Light(1).enabled);
		for (int i = 0; i < 300 && !(first.IsInputAvailable(true) && thug.grounded && !thug.punched); i++) Run(1); // he gets up
		PlayerActionTests.Face(first, thug);
		Run(1, "Player1:Punch");
		for (int i = 0; i < 60 && !Light(1).enabled; i++) Run(1);
		Assert.True(Light(1).enabled);
	}

	[Fact]
	public void Level1IntroClockRunsItsAnimEventsStopTimeAndStartSkipsToTheNextLevel()
	{
		Fresh.Start();
		Scenes.Register();
		// The intro is loaded directly, without the menu or the loading screen that Level goes
		// through.
		GameManager.LoadLevel("Level 1-Intro");
		Run(2);
		Level1Intro intro = Object.FindObjectsOfType<Level1Intro>().Single();
		// The clock is read only once the start canvas has faded out.
		for (int i = 0; i < 300 && intro.start_canvas.alpha > 0f; i++) Run(1);
		string clock = intro.time_text.text;
		bool taken = false;
		// Over 30 frames, records whether the first syringe was hidden at any point.
		for (int i = 0; i < 30; i++) { Run(1); taken |= !intro.player_syringues[0].activeSelf; }
		Assert.Matches(@"^0\d:\d\d$", intro.time_text.text);
		Assert.NotEqual(clock, intro.time_text.text);
		Assert.True(taken && intro.player_syringues.All(s => s.activeSelf), "the round takes each syringe and gives it back");
		Run(200);
		// After 200 more frames the clock's seconds read 58.
		Assert.EndsWith(":58", intro.time_text.text);
		Run(1, "Player1:Start");
		for (int i = 0; i < 600 && GameObject.Find("_Loader") == null; i++) Run(1);
		Assert.Equal("Level 1-1", GameLoader.next_level);
	}

	[Fact]
	public void SurvivalSpawnsAWaveCountsItsDeathsAndLaunchesTheNext()
	{
		Level("Survival 1");
		KillingUntil(() => Survival.current_stage == 2);
		Assert.Equal(2, Survival.current_stage);
		Assert.EndsWith(" 2", Toolbox.Instance.survival_wave.text);
	}

	[Fact]
	public void VersusLastTeamStandingWinsAndEndsTheLevel()
	{
		Level("Versus 1", -1, ("Player1", 1), ("Player2", 2));
		Player[] players = GameManager.GetPlayers();
		// Per this assert, Player1 set to 1 and Player2 set to 2 put the two players on teams 1
		// and 2.
		Assert.Equal((1, 2), (players[0].team, players[1].team));
		Assert.True(PlayerActionTests.Beat(players[1], 3000));
		for (int i = 0; i < 600 && !GameManager.scene_transition; i++) Run(1);
		// Team 1's player has one win; the beaten player has no wins and one loss.
		Assert.Equal((1, 0, 1), (Versus.wins[0], Versus.wins[1], Versus.loses[1]));
		Assert.True(GameManager.scene_transition);
	}

	[Fact]
	public void ChallengeModeSpawnsAJoiningPlayerUnderTheCamera()
	{
		Level("Challenge1", -1, ("Player1", 1), ("Player2", 2));
		for (int i = 0; i < 600 && GameManager.GetPlayers()[1] == null; i++) Run(1);
		Vector3 second = GameManager.GetPlayers()[1].transform.parent.position;
		// The joining player must be within 0.5 of the camera horizontally and between 1.5 and 2.5
		// below it.
		Assert.InRange(second.x, Camera.main.transform.position.x - 0.5f, Camera.main.transform.position.x + 0.5f);
		Assert.InRange(second.y, Camera.main.transform.position.y - 2.5f, Camera.main.transform.position.y - 1.5f);
	}
}
