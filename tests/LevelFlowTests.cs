using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using Xunit;
using Xunit.Abstractions;

public class LevelFlowTests
{
	readonly ITestOutputHelper o;
	public LevelFlowTests(ITestOutputHelper o) { this.o = o; }

	// the level "Tutorial" loaded as a new game would (no loader), run until its first player stands in it
	static Player Level(string scene = "Tutorial")
	{
		Host.Reset();
		Host.persistentDataPath = Directory.CreateTempSubdirectory("levelflow").FullName;
		GameLoader.activated = false; GameLoader.next_level = string.Empty;
		GameManager.ResetVariables();
		Scenes.Register();
		if (scene != "Tutorial") Host.RegisterScene(scene, Host.scenes["Tutorial"]);
		SceneManager.LoadScene(scene);
		for (int i = 0; i < 300 && (GameManager.GetFirstPlayer() == null || !GameManager.GetFirstPlayer().HasStarted()); i++) Scenes.Step("");
		return GameManager.GetFirstPlayer();
	}

	[Fact]
	public void Scratch()
	{
		Player p = Level();
		o.WriteLine("player " + p + " " + GameManager.scene_time);
		Assert.NotNull(p);
	}
}
