using System;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

public class PlayerActionTests
{
	readonly ITestOutputHelper o;
	public PlayerActionTests(ITestOutputHelper o) { this.o = o; }

	[Fact]
	public void Explore()
	{
		Host.Reset();
		Scenes.Register();
		GameLoader.next_level = "";
		PlayerPrefs.SetInt("Player1", 1);
		SceneManager.LoadScene("Tutorial");
		for (int i = 0; i < 300; i++) Scenes.Step(i > 100 ? "Player1:Right" : "");
		var p = GameManager.GetFirstPlayer();
		o.WriteLine($"player {p} {p?.ground_box.transform.position} started={p?.HasStarted()} scene={GameManager.current_scene}");
		foreach (var e in UnityEngine.Object.FindObjectsOfType<Enemy>()) o.WriteLine($"enemy {e.ground_box.transform.position} life={e.current_life}");
	}
}
