using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A checkpoint's dialog and the player's life bar, in the example's level
public class CameraAndRulesTests : InOwnFolder
{
	static bool Until(System.Func<bool> done, int frames = 300, string line = "") { for (int i = 0; i < frames && !done(); i++) Scenes.Step(line); return done(); }

	// a set-piece no scene of the start holds: a camera checkpoint ahead of the player whose cinematic is a line of dialogue;
	// walking into it the player waits until the line ends, then the checkpoint goes on and is done
	[Fact]
	public void CheckpointDialogHoldsThePlayerUntilItEndsThenTheCheckpointGoesOn()
	{
		Player p = LevelFlowTests.Level("Level 3-1");
		GameObject talk = new GameObject("Talk");
		talk.SetActive(false);
		new GameObject("Text").AddComponent<Text>().transform.SetParent(talk.transform);
		CinematicDialog dialog = talk.AddComponent<CinematicDialog>();
		dialog.key = "LOADING";
		dialog.duration = 1f;
		GameObject checkpoint = new GameObject("CameraCheckpoint9");
		checkpoint.SetActive(false);
		checkpoint.transform.position = new Vector3(2f, 0f, 0f);
		BoxCollider2D box = checkpoint.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(1f, 20f);
		Scenes.Fill(checkpoint.AddComponent<CameraCheckpoint>(), 0, false).cinematic = talk;
		checkpoint.SetActive(true);
		Assert.True(Until(() => dialog.IsActive(), 300, "Player1:Right"));
		Assert.Equal(Toolbox.language.GetData("LOADING"), talk.GetComponentInChildren<Text>().text);
		Assert.True(p.IsWaiting());
		Assert.True(Until(() => dialog == null, 120));
		Assert.False(p.IsWaiting());
		Assert.True(Until(() => checkpoint == null, 120));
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
		Scenes.Step("");
		Assert.True(p.player_gui.life_ratio < 1f);
		Assert.Equal(p.current_life / p.life, p.player_gui.life_ratio, 3);
	}
}
