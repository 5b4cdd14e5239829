using System.Linq;
using UnityEngine;
using Xunit;

// Player actions in the Tutorial level built by example/Scenes: Rewired buttons pressed, anim events sent as the clips would
public class PlayerActionTests : InOwnFolder
{
	// The example's level as the game loads it under this name (the tutorial locks syringes), Sergei in play; walks right until the wave's enemy stands in front of him
	internal static (Player, Enemy) Level(string level = "Tutorial")
	{
		Player player = LevelFlowTests.Level(level, -1, ("Player1", 1));
		Enemy enemy = null;
		for (int i = 0; i < 400 && (enemy == null || enemy.ai == null || CameraFollowing.locked); i++) { Scenes.Step("Player1:Right"); enemy = UnityEngine.Object.FindObjectsOfType<Enemy>().FirstOrDefault(); }
		return (player, enemy);
	}
	// stands the enemy at dx in front of the player's feet (its whole tree moves)
	internal static void Face(Player p, Enemy e, float dx = 1f) { e.transform.parent.position += p.ground_box.transform.position + new Vector3(dx * p.dir_x, 0f) - e.ground_box.transform.position; }

	internal static void Run(int n, string line = "") { for (int i = 0; i < n; i++) Scenes.Step(line); }
	static float X(Character c) => c.ground_box.transform.position.x;

	[Fact]
	public void WalkDashAndJumpMoveThePlayer()
	{
		var (p, e) = Level();
		e.transform.parent.position += new Vector3(30f, 0f);
		float x = X(p);
		Run(20, "Player1:Right");
		Assert.True(X(p) > x + 0.5f, "walk");
		Run(10);
		x = X(p);
		Scenes.Step("Player1:Dash");
		Run(10);
		Assert.True(X(p) > x + 0.5f, "dash");
		Run(30);
		Scenes.Step("Player1:Jump");
		p.SendMessage("Jump");
		Run(10);
		Assert.False(p.grounded);
		Assert.True(p.transform.position.y > p.ground_box.transform.position.y + 0.5f, "jump");
	}

	[Fact]
	public void PunchComboHitsEnemy()
	{
		var (p, e) = Level();
		float life = e.current_life;
		Face(p, e);
		Scenes.Step("Player1:Punch");
		Face(p, e);
		p.SendMessage("Punch");
		Run(2);
		Assert.True(e.current_life < life);
	}

	[Fact]
	public void ChargedFocusHitsHarder()
	{
		var (p, e) = Level();
		float life = e.current_life;
		Face(p, e, 8f);
		Scenes.Step("Player1:Punch");
		p.SendMessage("ResetPunch");
		Run(90, "Player1:Punch");
		p.SendMessage("ChargeFocus");
		Assert.True(p.focus_charged);
		Face(p, e);
		p.SendMessage("Focus");
		Run(2);
		Assert.True(e.current_life < life);
	}


	[Fact]
	public void GrabHoldsEnemyAndThrowsIt()
	{
		var (p, e) = Level();
		Face(p, e, 0.8f);
		Scenes.Step("Player1:Grab");
		Assert.True(p.grab);
		p.SendMessage("Grab");
		Run(2);
		Assert.True(e.catched);
		float life = e.current_life;
		Scenes.Step("Player1:Grab Player1:Right");
		Run(5);
		p.SendMessage("Throw");
		Run(60);
		Assert.False(e.catched);
		Assert.True(e.current_life < life || e.ejected);
	}

	[Fact]
	public void BerserkInjectionActivatesBerserk()
	{
		var (p, e) = Level("Level 2-1");
		e.transform.parent.position += new Vector3(30f, 0f);
		p.syringue.drug_quantity = p.syringue.drug_max_quantity;
		float drug = p.syringue.drug_quantity;
		Scenes.Step("Player1:Berserk");
		p.SendMessage("Inject");
		p.SendMessage("EndInject");
		Run(2);
		Assert.True(p.berserk);
		Assert.True(p.syringue.drug_quantity < drug);
	}

	[Fact]
	public void LifeInjectionHeals()
	{
		var (p, e) = Level("Level 2-1");
		e.transform.parent.position += new Vector3(30f, 0f);
		p.syringue.drug_quantity = p.syringue.drug_max_quantity;
		p.current_life = p.life / 2;
		Scenes.Step("Player1:Life");
		p.SendMessage("Inject");
		p.SendMessage("EndInject");
		Run(30);
		Assert.True(p.current_life > p.life / 2);
	}

	[Fact]
	public void DamageHurtsAndKillsEnemy()
	{
		var (p, e) = Level();
		e.Damage(new Vector2(1f, 0f));
		Assert.Equal(4f, e.current_life);
		e.Damage(new Vector2(10f, 0f));
		Run(60);
		Assert.True(e.dead || e.current_life <= 0);
	}

	[Fact]
	public void PoisonTicksLife()
	{
		var (p, e) = Level();
		e.transform.parent.position += new Vector3(30f, 0f);
		e.DamagePoison(new Vector2(2f, 0.5f));
		Run(120);
		Assert.True(e.current_life < 4.5f);
	}
	[Fact]
	public void DashTackleKnocksDownAndHurtsEnemy()
	{
		var (p, e) = Level();
		float life = e.current_life;
		Face(p, e, 3f);
		Scenes.Step("Player1:Dash");
		p.GetComponent<Animator>().Play("DashForward"); // as the controller would
		Scenes.Step("Player1:Grab");
		Assert.True(p.grab);
		Face(p, e);
		p.SendMessage("TackleHit");
		Run(40);
		Assert.True(e.punched && e.grounded, "knocked down");
		Face(p, e);
		p.SendMessage("PunchGround"); // the ground punch clip the tackle leads to
		Run(2);
		Assert.True(e.current_life < life);
	}

	[Fact]
	public void DashSlashHitsEnemyAndBlackWidowDashKillsIt()
	{
		var (p, e) = Level();
		float life = e.current_life;
		Face(p, e, 3f);
		Scenes.Step("Player1:Dash");
		p.GetComponent<Animator>().Play("DashForward"); // as the controller would
		Scenes.Step("Player1:Punch");
		Run(2);
		Face(p, e);
		p.SendMessage("StartSlash"); // the events of the "Slash" clip
		p.SendMessage("Slash");
		Run(2);
		Assert.True(e.current_life < life, "slash");

		(p, e) = Level("Level 2-1");
		p.syringue.type = Syringue.Type.BLACK_WIDOW;
		p.syringue.drug_quantity = p.syringue.drug_max_quantity;
		Scenes.Step("Player1:Berserk");
		p.SendMessage("Inject");
		p.SendMessage("EndInject");
		Run(2);
		Face(p, e, 1.5f);
		Scenes.Step("Player1:Dash");
		Run(10);
		Assert.Equal(0f, e.current_life);
	}

	[Fact]
	public void BerserkGrabPlaysFatalityAndKills()
	{
		var (p, e) = Level("Level 2-1");
		p.syringue.drug_quantity = p.syringue.drug_max_quantity;
		Scenes.Step("Player1:Berserk");
		p.SendMessage("Inject");
		p.SendMessage("EndInject");
		Run(2);
		Assert.True(p.berserk);
		Face(p, e, 0.8f);
		Scenes.Step("Player1:Grab");
		p.SendMessage("Grab");
		Run(3);
		Assert.True(p.anim_info.IsName("Fatality"));
		Assert.NotEqual(0f, GameManager.camera_zoom.zoom);
		p.SendMessage("Fatality");
		p.SendMessage("EndFatality");
		Run(30);
		Assert.Equal(0f, e.current_life);
		Assert.Equal(1, p.player_score.stats[PlayerScore.ScoreType.FATALITY]);
	}

	[Fact]
	public void SamplingDeadEnemyFillsSyringe()
	{
		var (p, e) = Level("Level 2-1");
		e.force_vomit = true; // a body that always gives drug (else one dead in 2 to 4)
		e.Damage(new Vector2(10f, 0f));
		Run(120);
		Face(p, e);
		p.syringue.drug_quantity = 0f;
		Scenes.Step("Player1:Sample");
		p.SendMessage("Sample");
		Run(20, "Player1:Sample");
		p.SendMessage("CheckEndSample");
		Assert.True(p.syringue.drug_quantity > 0f);
	}

	[Fact]
	public void WeaponPickedStrikesEnemyAndIsThrown()
	{
		var (p, e) = Level();
		e.transform.parent.position += new Vector3(30f, 0f);
		Weapon w = Object.Instantiate(p.taunt_object).GetComponentInChildren<Weapon>(); // a pipe lying at his feet
		w.transform.parent.position = p.ground_box.transform.position;
		Run(2);
		Scenes.Step("Player1:Grab");
		Assert.Same(w, p.weapon);
		p.SendMessage("TakeWeapon");
		p.SendMessage("EndPick");
		Assert.Same(p, w.GetOwner());
		float life = e.current_life;
		Face(p, e);
		Scenes.Step("Player1:Punch");
		Face(p, e);
		p.SendMessage("Punch");
		Run(2);
		Assert.True(e.current_life < life, "strike");
		e.transform.parent.position += new Vector3(30f, 0f);
		Run(60);
		Scenes.Step("Player1:Grab");
		p.SendMessage("ThrowWeapon");
		Run(2);
		Assert.Null(p.weapon);
		Assert.Null(w.GetOwner());
		Assert.True(w.ejected && w.GetVelocity().x != 0f, "thrown");
	}

	[Fact]
	public void TauntThrowsTauntObject()
	{
		var (p, e) = Level();
		e.transform.parent.position += new Vector3(30f, 0f);
		Run(30);
		Scenes.Step("Player1:Select");
		Assert.True(p.anim_info.IsName("Taunt"));
		p.SendMessage("CreateWeapon");
		Run(2);
		Weapon w = Object.FindObjectsOfType<Weapon>().Single();
		Assert.Null(p.weapon);
		Assert.True(w.ejected && w.GetLastOwner() == p);
		p.SendMessage("EndTauntAnimation");
		Assert.True(p.controls_activated);
	}
}
