/*
 * Walks from the menu through the loading scene into the first level with the keys a player would
 * press, then checks that the player walks right and that the spawned thug closes the gap. Console
 * output is captured during the run, so afterwards the test can check the order of scene loads and
 * that no exception was written.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start: through the example's scene builders, from the menu into the level, as example/walk.txt does
public class StartTests : InOwnFolder
{
	// runs frames holding the line until done, at most max of them
	static void Until(Func<bool> done, string line = "", int max = 600)
	{
		// Unlike the bool helper in PlayerActionTests, this one fails the test once max frames
		// pass without done.
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < max, "waited too long");
			Scenes.Step(line);
		}
	}

	[Fact]
	public void MenuToLevel_PlayerSpawnsAndWalks_EnemyComes()
	{
		TextWriter out_before = Console.Out;
		StringWriter log = new StringWriter();
		// Console output is swapped for a StringWriter, and the finally block puts the old writer
		// back even when an assert fails.
		Console.SetOut(log);
		try
		{
			// The level scenes are registered before the menu scene is loaded.
			Fresh.Start();
			Scenes.Register();
			SceneManager.LoadScene("Menu");

			Until(() => SplashScreen.done);
			Menu menu = UnityEngine.Object.FindObjectsOfType<Menu>().Single();
			Animator animator = menu.GetComponent<Animator>();
			Scenes.Step("Return"); // "press start"
			Until(() => animator.GetCurrentAnimatorStateInfo(0).IsName("Modes"));
			Scenes.Step("Return"); // story mode
			Until(() => animator.GetCurrentAnimatorStateInfo(0).IsName("LevelSelection"));
			Scenes.Step("Return"); // first level
			Until(() => animator.GetCurrentAnimatorStateInfo(0).IsName("PlayerSelection"));
			// Three Punch presses with empty frames between them, then Start, confirm the player
			// selection.
			foreach (string line in new[] { "Player1:Punch", "", "Player1:Punch", "", "Player1:Punch", "", "Player1:Start" }) Scenes.Step(line);
			// The level is ready once _Loader exists and the loading camera is gone.
			Until(() => GameObject.Find("_Loader") != null && GameObject.Find("LoadingCamera") == null);
			// Start stays held until the first player exists.
			Until(() => GameManager.GetFirstPlayer() != null, "Player1:Start");
			Player player = GameManager.GetFirstPlayer();
			Until(() => player.HasStarted());

			float x = player.ground_box.transform.position.x;
			Until(() => UnityEngine.Object.FindObjectsOfType<Enemy>().Length > 0, "Player1:Right");
			Assert.True(player.ground_box.transform.position.x > x + 3f);
			Enemy enemy = UnityEngine.Object.FindObjectsOfType<Enemy>().Single();
			float gap = Mathf.Abs(enemy.ground_box.transform.position.x - player.ground_box.transform.position.x);
			// The thug is given up to 120 frames to start seeking, then thirty frames to close the
			// gap.
			Until(() => enemy.ai.GetAction() == AI.Action.SEEK || enemy.ai.GetAction() == AI.Action.HARD_SEEK, "", 120);
			for (int i = 0; i < 30; i++) Scenes.Step("");
			Assert.True(Mathf.Abs(enemy.ground_box.transform.position.x - player.ground_box.transform.position.x) < gap);
		}
		finally { Console.SetOut(out_before); }
		// Only lines starting with "[Scene] Loaded" are kept, trimmed, for comparison with the
		// expected order of three loads.
		string[] loads = log.ToString().Split('\n').Where(l => l.StartsWith("[Scene] Loaded")).Select(l => l.Trim()).ToArray();
		Assert.Equal(new[] { "[Scene] Loaded Menu", "[Scene] Loaded Loading", "[Scene] Loaded Tutorial" }, loads);
		Assert.DoesNotContain("Exception", log.ToString());
	}
}
