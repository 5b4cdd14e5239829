using UnityEngine;
using Xunit;

// The engine's loop drives a game script placed on a GameObject
public class LoopTests
{
	[Fact]
	public void DangerLightGrowsItsRangeOverFrames()
	{
		Fresh.Start();
		GameManager.delta = 1f / 60f; // as the level's GameManager sets it each frame
		var go = new GameObject("Light");
		var light = go.AddComponent<Light>();
		light.range = 0.6f;
		go.AddComponent<DangerLight>().max_range = 2f;
		Host.Frames(20);
		Assert.InRange(light.range, 0.7f, 2f);
	}
}
