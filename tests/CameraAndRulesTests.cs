using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The camera shake, a checkpoint's dialog, the player's GUI, and the rules mended where the files didn't meet
public class CameraAndRulesTests : InOwnFolder
{
	[Fact]
	public void HitShakesTheCameraButNotWithShakeOff()
	{
		var (p, e) = PlayerActionTests.Level();
		Transform cam = Camera.main.transform;
		Vector3 rest = cam.localPosition;
		bool Punch()
		{
			PlayerActionTests.Face(p, e);
			Scenes.Step("Player1:Punch");
			bool moved = false;
			for (int i = 0; i < 30; i++) { Scenes.Step(""); moved |= cam.localPosition != rest; }
			PlayerActionTests.Run(60);
			return moved;
		}
		Assert.True(Punch());
		Assert.Equal(rest, cam.localPosition);
		Toolbox.shake_force = CameraShake.ShakeForce.OFF;
		float life = e.current_life;
		Assert.False(Punch());
		Assert.True(e.current_life < life);
	}

	[Fact]
	public void CheckpointDialogHoldsThePlayerUntilItEnds()
	{
		Fresh.Start();
		Scenes.Register();
		CinematicDialog dialog = null;
		Host.RegisterScene("Tutorial", () => Scenes.Build(() => {
			Scenes.Level();
			GameObject checkpoint = Scenes.Obj("Talk/CameraCheckpoint1", null, typeof(BoxCollider2D), typeof(CameraCheckpoint));
			checkpoint.transform.position = new Vector3(2f, 0f, 0f);
			checkpoint.GetComponent<BoxCollider2D>().isTrigger = true;
			checkpoint.GetComponent<BoxCollider2D>().size = new Vector2(1f, 20f);
			GameObject talk = Scenes.Obj("Dialog/Text", null, typeof(Text)).transform.parent.gameObject;
			dialog = talk.AddComponent<CinematicDialog>();
			dialog.key = "LOADING";
			dialog.duration = 1f;
			Scenes.Fill(checkpoint.GetComponent<CameraCheckpoint>(), 0, false).cinematic = talk;
		}));
		PlayerPrefs.SetInt("Player1", 1);
		SceneManager.LoadScene("Tutorial");
		Player p = null;
		for (int i = 0; i < 400 && (dialog == null || !dialog.IsActive()); i++) { Scenes.Step(i > 100 ? "Player1:Right" : ""); p = GameManager.GetFirstPlayer(); }
		Assert.True(dialog.IsActive());
		Assert.Equal(Toolbox.language.GetData("LOADING"), dialog.GetComponentInChildren<Text>().text);
		Assert.True(p.IsWaiting());
		PlayerActionTests.Run(90);
		Assert.True(dialog == null);
		Assert.False(p.IsWaiting());
	}

	[Fact]
	public void HurtPlayerRefreshesHisLifeBar()
	{
		var (p, e) = PlayerActionTests.Level("Level 2-1");
		Assert.Equal(1f, p.player_gui.life_ratio);
		p.Damage(p.life / 4f);
		PlayerActionTests.Run(2);
		Assert.True(p.player_gui.life_ratio < 1f);
		Assert.Equal(p.current_life / p.life, p.player_gui.life_ratio, 3);
	}

	// the four heroes are players (JEB and PLAYER were SERGEI's slot); a weapon's damage type breaks a block, a punch's doesn't
	[Fact]
	public void MendedRulesHeroesArePlayersAndWeaponDamageBreaksABlock()
	{
		var (p, e) = PlayerActionTests.Level();
		foreach (Character.Name hero in new[] { Character.Name.SERGEI, Character.Name.IVAN, Character.Name.NATASHA, Character.Name.BORIS })
		{
			p.char_name = hero;
			Assert.True(p.IsPlayer());
		}
		Assert.False(e.IsPlayer());
		float life = e.current_life;
		e.blocking = true;
		e.Damage(new Vector2(1f, (float)Character.DamageType.DEFAULT));
		Assert.Equal(life, e.current_life);
		e.Damage(new Vector2(1f, (float)Character.DamageType.BIG_WEAPON));
		Assert.True(e.current_life < life);
	}
}
