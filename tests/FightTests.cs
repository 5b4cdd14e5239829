using System.Linq;
using UnityEngine;
using Xunit;

// Fights as the start plays them: a combo's blows, a thrown pipe, a ground punch to its end, two players' team work, the camera
// of a chapter's later scene, the delirium of "Level 7-4", the conductor's gas in "Level 4-2", the victim of "Level 3-3"
public class FightTests : InOwnFolder
{
	static void Run(int n, string line = "") => PlayerActionTests.Run(n, line);

	[Fact]
	public void ThreePunchesFiveFramesApartLandAThreeBlowCombo()
	{
		var (p, e) = PlayerActionTests.Level("Tutorial", 1f);
		Run(30);
		int blows = 0;
		float life = e.current_life;
		for (int i = 0; i < 60; i++)
		{
			Scenes.Step(i % 5 == 0 && i < 15 ? "Player1:Punch" : "");
			if (e.current_life < life) { blows++; life = e.current_life; }
		}
		Assert.Equal(3, blows);
	}

	// the taunt's pipe flies into the thug ahead of him and hurts him
	[Fact]
	public void ThrownPipeHurtsTheThugItHits()
	{
		var (p, e) = PlayerActionTests.Level("Tutorial", 4f);
		Run(30);
		float life = e.current_life;
		Scenes.Step("Player1:Select");
		for (int i = 0; i < 90 && e.current_life == life; i++) Scenes.Step("");
		Assert.True(e.current_life < life && e.hited);
	}

	// a thug knocked down by a tackle: the punch on the ground lands, comes to its end, and he gets up
	[Fact]
	public void GroundPunchLandsEndsAndTheThugGetsUp()
	{
		var (p, e) = PlayerActionTests.Level("Tutorial", 3f);
		Scenes.Step("Player1:Dash");
		Run(3);
		Scenes.Step("Player1:Grab");
		for (int i = 0; i < 90 && !(e.punched && e.grounded); i++) Scenes.Step("");
		float life = e.current_life;
		Scenes.Step("Player1:Punch");
		for (int i = 0; i < 300 && !(e.current_life < life && !e.punched && e.controls_activated && p.anim_info.IsName("Idle")); i++) Scenes.Step("");
		Assert.True(e.current_life < life && !e.punched && e.controls_activated && p.anim_info.IsName("Idle"));
	}

	// two players in "Level 2-1": the second one's punch on the thug that the first one's punch lifted scores him "TEAM WORK"
	[Fact]
	public void SecondPlayersPunchOnTheThugTheFirstOneLiftedScoresTeamWork()
	{
		Player p1 = LevelFlowTests.Level("Level 2-1", -1, ("Player1", 1), ("Player2", 2));
		Assert.True(PlayerActionTests.Until(() => GameManager.GetPlayers()[1] != null && GameManager.GetPlayers()[1].HasStarted()));
		Player p2 = GameManager.GetPlayers()[1];
		Enemy e = EnemyTests.Spawn(p1, 1f, AI.BehaviorState.PASSIVE);
		Scenes.Step("Player1:Punch");
		UnityEngine.UI.Text bonus = p2.player_score.transform.Find("Background/Score/ScoreReal").GetComponent<UnityEngine.UI.Text>();
		for (int i = 0; i < 60 && bonus.text != "TEAM WORK"; i++) Scenes.Step(e.grounded ? "" : "Player2:Punch");
		Assert.Equal("TEAM WORK", bonus.text);
	}

	// "Level 1-2" walked on from "Level 1-1": its camera starts at its start, the player standing there doesn't end it, its
	// checkpoint's thug comes from ahead of him, and it ends when he walks to its end
	[Fact]
	public void LaterSceneStartsItsCameraAtItsStartAndEndsAtItsEnd()
	{
		Player p = LevelFlowTests.Level("Level 1-1");
		BossTests.WalkOn(p, () => GameObject.Find("_Loader") != null);
		for (int i = 0; i < 600 && GameObject.Find("_Loader") != null; i++) Scenes.Step(i % 2 == 0 ? "Player1:Start" : "");
		for (int i = 0; i < 600 && !(p.HasStarted() && GameManager.scene_time > 2.1f); i++) Scenes.Step("");
		Assert.InRange(Camera.main.transform.position.x, -1f, 1f);
		Run(300);
		Assert.Null(GameObject.Find("_Loader"));
		Enemy thug = null;
		for (int i = 0; i < 600 && (thug = GameManager.GetEnemies().FirstOrDefault()) == null; i++) Run(1, "Player1:Right");
		Assert.True(thug.ground_box.transform.position.x > p.ground_box.transform.position.x);
		BossTests.WalkOn(p, () => GameObject.Find("_Loader") != null);
		Assert.Equal("Level 1-3", GameLoader.next_level);
		Assert.True(thug.GetLife() == 0f && p.ground_box.transform.position.x > 40f);
	}

	// "Level 7-4": the player starts in his delirium; it ends, he vomits it, and out of it he walks off the chapter
	[Fact]
	public void DeliriumOfLevel74EndsInAVomitAndTheChapterEnds()
	{
		Player p = LevelFlowTests.Level("Level 7-4");
		bool vomited = false;
		System.Func<bool> delirium = () => p.anim_info.IsName("Delirium") || p.anim_info.IsName("DeliriumLoop") || p.anim_info.IsName("VomitDelirium");
		for (int i = 0; i < 600 && !(vomited && !delirium()); i++) { vomited |= p.anim_info.IsName("VomitDelirium"); Scenes.Step(""); }
		Assert.True(vomited && !delirium());
		BossTests.ChapterEnds("Level 8-1");
	}

	// "Level 4-2": the conductor, brought by the second checkpoint's wave, gasses the player who keeps 2 before him: it takes his life
	[Fact]
	public void ConductorsGasTakesThePlayersLife()
	{
		Player p = LevelFlowTests.Level("Level 4-2");
		System.Func<Enemy> conductor = () => GameManager.GetEnemies().FirstOrDefault(e => e.ai_type == AI.Type.CONDUCTOR);
		BossTests.WalkOn(p, () => conductor() != null);
		float life = p.current_life;
		bool gas = false;
		for (int i = 0; i < 900 && p.sprite_renderer.color != Global.poison_color; i++) { gas |= conductor().anim_info.IsName("Gas"); Scenes.Step(BossTests.Fight(p, conductor().ground_box.transform.position, 1, 2.2f)); }
		Assert.True(gas && p.sprite_renderer.color == Global.poison_color && p.current_life < life);
	}

	// "Level 3-3": the player picks up the pipe lying before the victim and strikes him to the ground with it: the ground blow
	// lands, he gets up and his next line shows
	[Fact]
	public void VictimStruckOnTheGroundWithAWeaponGetsUpAndSpeaksHisNextLine()
	{
		Player p = LevelFlowTests.Level("Level 3-3", -1, ("Player1", 1)); // a party of one, as the menu leaves it: the pipe is his level's
		Victim v = Object.FindObjectsOfType<Victim>().Single();
		Weapon pipe = Object.FindObjectsOfType<Weapon>().Single();
		for (int i = 0; i < 300 && p.weapon != pipe; i++) { string to = BossTests.Toward(p, pipe.transform.parent.position); Scenes.Step(to != "" ? to : i % 6 == 0 ? "Player1:Grab" : ""); }
		float life = v.current_life;
		for (int i = 0; i < 300 && v.current_life == life; i++) Scenes.Step(BossTests.Fight(p, v, i));
		Assert.True(v.anim_info.IsName("HitGrounded") && p.anim_info.IsName("PunchGroundWeapon") && v.current_life < life);
		for (int i = 0; i < 300 && !v.anim_info.IsName("Idle"); i++) Scenes.Step("");
		Assert.True(v.anim_info.IsName("Idle") && !v.punched && v.dialogs[0].IsActive());
	}
}
