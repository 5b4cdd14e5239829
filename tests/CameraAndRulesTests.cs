using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A checkpoint's dialog and the player's life bar, in the example's level
public class CameraAndRulesTests : InOwnFolder
{
	/// <summary>
	/// done() is checked again after the loop, so a condition met on the last frame still counts.
	/// Returns false if it is never met within frames.
	/// </summary>
	static bool Until(System.Func<bool> done, int frames = 300, string line = "") { for (int i = 0; i < frames && !done(); i++) Scenes.Step(line); return done(); }

	// Level 7-2: the first checkpoint's cinematic is a line of dialogue; walking into it the player waits until the line ends,
	// then the checkpoint goes on (its wave comes) and is done once the wave is beaten
	[Fact]
	public void CheckpointDialogHoldsThePlayerUntilItEndsThenTheCheckpointGoesOn()
	{
		Player p = LevelFlowTests.Level("Level 7-2");
		CameraCheckpoint checkpoint = Object.FindObjectsOfType<CameraCheckpoint>().Single();
		CinematicDialog dialog = checkpoint.cinematic.GetComponent<CinematicDialog>();
		Assert.True(Until(() => dialog.IsActive(), 300, "Player1:Right"));
		// The shown line must be the language table's "LOADING" entry.
		Assert.Equal(Toolbox.language.GetData("LOADING"), dialog.GetComponentInChildren<Text>().text);
		Assert.True(p.IsWaiting());
		// The dialog compares equal to null once destroyed, so this waits for its end.
		Assert.True(Until(() => dialog == null, 240));
		Assert.False(p.IsWaiting());
		Assert.True(Until(() => GameManager.GetEnemies().Any(), 120));
		Enemy thug = GameManager.GetEnemies().Single();
		for (int i = 0; i < 1200 && thug.GetLife() > 0f; i++) Scenes.Step(BossTests.Fight(p, thug, i));
		Assert.True(Until(() => checkpoint == null, 120));
	}

	// Level 1-1: the radio speaks the first words while the player waits them out, then falls silent; the lone player, hurt,
	// is shown his Life hint
	[Fact]
	public void RadioSpeaksTheFirstWordsThenFallsSilentAndTheLifeHintShows()
	{
		Player p = LevelFlowTests.Level("Level 1-1");
		Animator radio = GameObject.Find("Radio").GetComponent<Animator>();
		Assert.True(Until(() => p.IsWaiting(), 300, "Player1:Right"));
		Assert.True(radio.GetCurrentAnimatorStateInfo(0).IsName("Talk"));
		Assert.True(Until(() => !p.IsWaiting(), 300));
		Assert.True(radio.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
		Assert.True(Until(() => p.player_hint.IsActivated(), 60, "Player1:Right"));
	}

	// a thug of the level's wave, spawned offensive (and hard) before the player, lands a blow: his life bar shows what is left
	[Fact]
	public void ABlowThatLandsOnThePlayerShortensHisLifeBar()
	{
		Player p = LevelFlowTests.Level("Level 2-1");
		EnemyTests.Spawn(p, 1f, AI.BehaviorState.OFFENSIVE, 3);
		Assert.Equal(1f, p.player_gui.life_ratio);
		float life = p.current_life;
		Assert.True(Until(() => p.current_life < life, 400));
		// One more frame lets the GUI take the new life before the bar is read.
		Scenes.Step("");
		Assert.True(p.player_gui.life_ratio < 1f);
		// The ratio must match to 3 decimals: 7 of 10 life gives 0.7.
		Assert.Equal(p.current_life / p.life, p.player_gui.life_ratio, 3);
	}
}
