/*
 * Each fact loads a level through LevelFlowTests.Level, gets the player (and usually a passive
 * thug from EnemyTests.Spawn), then advances frame by frame with Scenes.Step, holding the buttons
 * named in a space-separated line. Checks poll a condition each frame through Until, which caps
 * the wait and reports whether the condition came true. Face, Beat, X and Height work from each
 * character's ground_box, his feet, rather than his own transform. BossTests.Fight,
 * BossTests.Toward and BossTests.Nearest supply the walking and punching for the Survival and
 * approach steps.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Player actions in the level built by example/Scenes: Rewired buttons pressed, frames run; the clips' events come from example/Clips
public class PlayerActionTests : InOwnFolder
{
	// The example's level as the game loads it under this name (the tutorial locks syringes), Sergei in play, and a thug of the
	// level's wave spawned standing still at dx in front of him
	internal static (Player, Enemy) Level(string level = "Tutorial", float dx = 1f, int syringe = 0)
	{
		// The syringe choice goes in as an extra ("Syringe1", syringe) pair, so callers pass a
		// Syringue.Type cast to int, and 0 by default.
		Player player = LevelFlowTests.Level(level, -1, ("Player1", 1), ("Syringe1", syringe));
		// The thug comes back with the player so each fact can read his life and flags directly.
		return (player, EnemyTests.Spawn(player, dx, AI.BehaviorState.PASSIVE));
	}
	// stands the enemy at dx in front of the player's feet (its whole tree moves)
	internal static void Face(Player p, Character e, float dx = 1f) { e.transform.parent.position += p.ground_box.transform.position + new Vector3(dx * p.dir_x, 0f) - e.ground_box.transform.position; }

	/// <summary>
	/// Holds the same line for n frames; Run(30) with no line just lets 30 frames pass untouched.
	/// </summary>
	internal static void Run(int n, string line = "") { for (int i = 0; i < n; i++) Scenes.Step(line); }
	// the first player's blows until the enemy is dead: he keeps him in front of him and punches (on the ground too)
	internal static bool Beat(Character e, int frames = 1500)
	{
		// Beat always drives the first player, whichever enemy is passed in.
		Player p = GameManager.GetFirstPlayer();
		// Stops on the enemy's death or after the frame cap, 1500 by default.
		for (int i = 0; i < frames && e.GetLife() > 0f; i++)
		{
			// Presses only when input is available and no punch is under way (punch == 0); every
			// other frame steps an empty line, so the button is released between presses.
			bool ready = p.IsInputAvailable(true) && p.punch == 0;
			// Moves the enemy 0.9 ahead of the player's feet in his facing direction before each
			// press, so knockback never carries him out of reach.
			if (ready) Face(p, e, 0.9f);
			Scenes.Step(ready ? "Player1:Punch" : "");
		}
		// The result comes from the enemy's life, not the loop counter, so a kill on the last
		// allowed frame still returns true.
		return e.GetLife() <= 0f;
	}
	/// <summary>
	/// done is checked before each step and once more at the end; Until(() =&gt; e.punched, 30)
	/// steps at most 30 frames, and with frames 0 it only evaluates done.
	/// </summary>
	internal static bool Until(System.Func<bool> done, int frames = 300, string line = "") { for (int i = 0; i < frames && !done(); i++) Scenes.Step(line); return done(); }
	/// <summary>
	/// Ground-box x, so a jump does not change it.
	/// </summary>
	static float X(Character c) => c.ground_box.transform.position.x;
	/// <summary>
	/// The body's height above its own feet: about zero standing, positive in the air.
	/// </summary>
	static float Height(Character c) => c.transform.position.y - c.ground_box.transform.position.y;

	[Fact]
	public void JumpWalkAndDashMoveThePlayer()
	{
		var (p, e) = Level("Tutorial", -6f);
		Scenes.Step("Player1:Jump");
		float top = 0f;
		// top keeps the highest Height seen; the loop ends once he has risen past 0.5 and is
		// grounded again.
		for (int i = 0; i < 120 && !(top > 0.5f && p.grounded); i++) { Scenes.Step(""); top = System.Math.Max(top, Height(p)); }
		Assert.True(top > 0.5f, "rises");
		Assert.True(p.grounded, "lands");
		Assert.True(Until(() => p.controls_activated), "stands up again");
		float x = X(p);
		Run(20, "Player1:Right");
		Assert.True(X(p) > x + 0.5f, "walk");
		// Ten frames with no input let the walk stop before the dash start is measured.
		Run(10);
		x = X(p);
		Scenes.Step("Player1:Dash");
		Run(20);
		Assert.True(X(p) > x + 0.5f, "dash");
	}

	[Fact]
	public void PunchComboAndKickHitTheEnemy()
	{
		var (p, e) = Level();
		float life = e.current_life;
		Scenes.Step("Player1:Punch");
		Assert.True(Until(() => e.current_life < life, 30), "punch");
		Until(() => e.grounded);
		life = e.current_life;
		// The first punch can shift him, so he is put back 1 ahead before the second one.
		Face(p, e);
		Scenes.Step("Player1:Punch");
		Assert.True(Until(() => e.current_life < life, 30), "second punch of the combo");
		Until(() => !e.hited);
		life = e.current_life;
		Face(p, e);
		Scenes.Step("Player1:Kick");
		Assert.True(Until(() => e.current_life < life, 30), "kick");
		Assert.True(Until(() => e.punched, 30), "the kick knocks him down");
	}

	[Fact]
	public void ChargedFocusHitsHarder()
	{
		var (p, e) = Level("Tutorial", 2.5f);
		// Punch is held until focus_charged, at most 200 frames; the empty step at 335 releases
		// it.
		Assert.True(Until(() => p.focus_charged, 200, "Player1:Punch"));
		Face(p, e, 1.2f);
		float life = e.current_life;
		Scenes.Step("");
		Assert.True(Until(() => e.current_life < life, 60));
		// The charged blow must take exactly focus_damage off his life.
		Assert.Equal(life - p.focus_damage, e.current_life);
		Assert.True(Until(() => e.punched, 30), "knocked down");
	}

	[Fact]
	public void DashSlashHitsTheEnemyAndBlackWidowsDashKillsHim()
	{
		var (p, e) = Level("Tutorial", 2.5f);
		float life = e.current_life;
		Scenes.Step("Player1:Dash");
		Run(5);
		Scenes.Step("Player1:Punch");
		Assert.True(Until(() => e.current_life < life, 60), "slash");

		(p, e) = Level("Level 2-1", 6f, (int)Syringue.Type.BLACK_WIDOW); // chosen on the party screen
		// Berserk must be active with controls back before the dash, which must bring the thug to
		// 0 within 10 frames.
		Scenes.Step("Player1:Berserk");
		Assert.True(Until(() => p.berserk && p.controls_activated));
		Face(p, e, 1.5f);
		Scenes.Step("Player1:Dash");
		Run(10);
		Assert.Equal(0f, e.current_life);
	}

	[Fact]
	public void DashTackleKnocksTheEnemyDownToPunchOnTheGround()
	{
		var (p, e) = Level("Tutorial", 3f);
		float life = e.current_life;
		Scenes.Step("Player1:Dash");
		Run(3);
		Scenes.Step("Player1:Grab");
		Assert.True(Until(() => e.punched && e.grounded, 90), "knocked down");
		// The tackle knocks him down without taking life; only the ground punch after it does.
		Assert.Equal(life, e.current_life);
		Scenes.Step("Player1:Punch");
		Assert.True(Until(() => e.current_life < life, 60), "punched on the ground");
	}

	[Fact]
	public void GrabHoldsTheEnemyPunchesAndThrowsHim()
	{
		var (p, e) = Level("Tutorial", 0.8f);
		Scenes.Step("Player1:Grab");
		Assert.True(Until(() => e.catched, 60));
		Run(60);
		Assert.True(e.catched && p.grab, "held");
		float life = e.current_life;
		Scenes.Step("Player1:Punch");
		Assert.True(Until(() => e.current_life < life, 60), "a blow while holding");
		Assert.True(e.catched);
		Until(() => p.punch == 0);
		life = e.current_life;
		// Both buttons are pressed on the same frame, a grab with Right held.
		Scenes.Step("Player1:Grab Player1:Right");
		Assert.True(Until(() => !e.catched && !e.grounded, 60), "thrown");
		Assert.True(Until(() => e.grounded && e.current_life < life, 200), "lands hurt");
		Assert.True(Until(() => p.controls_activated && !p.grab), "the thrower is free again");
	}

	[Fact]
	public void BerserkGrabPlaysFatalityAndKills()
	{
		var (p, e) = Level("Level 2-1", 6f);
		float drug = p.syringue.drug_quantity;
		Scenes.Step("Player1:Berserk");
		Assert.True(Until(() => p.berserk && p.controls_activated));
		Assert.True(p.syringue.drug_quantity < drug);
		Face(p, e, 0.8f);
		Scenes.Step("Player1:Grab");
		Assert.True(Until(() => p.anim_info.IsName("Fatality"), 60));
		// The fatality sets a nonzero camera zoom while it plays.
		Assert.NotEqual(0f, GameManager.camera_zoom.zoom);
		Assert.True(Until(() => p.anim_info.IsName("Idle"), 120));
		Assert.Equal(0f, e.current_life);
		Assert.Equal(1, p.player_score.stats[PlayerScore.ScoreType.FATALITY]);
	}

	[Fact]
	public void LifeInjectionHealsTheHurtPlayer()
	{
		var (p, e) = Level("Level 2-1", 2f);
		e.ai.SetState(AI.BehaviorState.OFFENSIVE); // the thug comes for him
		float life = p.GetLife();
		// The offensive thug may need many frames to land a blow, hence the 1800-frame cap; the
		// player must also be able to act again.
		Assert.True(Until(() => p.GetLife() < life && p.IsInputAvailable(true), 1800), "hurt");
		life = p.GetLife();
		float drug = p.syringue.drug_quantity;
		Scenes.Step("Player1:Life");
		Assert.True(Until(() => p.GetLife() > life, 90), "healed");
		Assert.True(p.syringue.drug_quantity < drug);
	}

	// Survival: the player's syringe starts full, so he spends a slot on berserk; one body in 2 to 4 holds drug, and lies dying
	// until it is spent
	[Fact]
	public void SamplingADeadEnemyRefillsTheSyringe()
	{
		Player p = LevelFlowTests.Level("Survival 1");
		Enemy body = null;
		for (int i = 0; i < 3000 && body == null; i++) // he walks to the waves' thugs and beats them until a body holds drug
		{
			body = Object.FindObjectsOfType<Enemy>().FirstOrDefault(x => x.GetLife() <= 0f && x.SampleActivated());
			Enemy foe = BossTests.Nearest(p);
			// Fight is given frame 0, so whenever he is placed and facing, 0 % 8 == 0 makes him
			// punch; a non-ready frame steps nothing.
			if (body == null) Run(1, foe != null && p.IsInputAvailable(true) && p.punch == 0 ? BossTests.Fight(p, foe.ground_box.transform.position, 0, 0.9f) : "");
		}
		Assert.True(body != null && Until(() => p.IsInputAvailable(true)), "a body with drug on the ground");
		Scenes.Step("Player1:Berserk");
		Assert.True(Until(() => p.controls_activated && !p.syringue.IsFull()), "a slot spent");
		float drug = p.syringue.drug_quantity;
		Vector3 at = body.ground_box.transform.position;
		int side = at.x > X(p) ? 1 : -1;
		// The spot 0.7 before the body on his side of it.
		Vector3 front = at - new Vector3(0.7f * side, 0f, 0f);
		// Toward returns an empty line once he is within 0.15 in x and 0.2 in y of that spot,
		// which ends the walk.
		for (int i = 0; i < 300 && BossTests.Toward(p, front, 0.15f) is string line && line != ""; i++) Run(1, line);
		// Turns him toward the body if he walked past or faces away.
		if (p.dir_x != side) Run(1, side > 0 ? "Player1:Right" : "Player1:Left");
		// Sample is held 40 frames before the drug quantity is compared.
		Run(40, "Player1:Sample");
		Assert.True(p.syringue.drug_quantity > drug);
		Run(10);
		Assert.True(Until(() => p.controls_activated), "sampling ends when the button is let go");
	}

	[Fact]
	public void WeaponPickedStrikesEnemyAndIsThrown()
	{
		var (p, e) = Level("Tutorial", 3f);
		// A copy of his taunt object, whose child Weapon is the pipe.
		Weapon w = Object.Instantiate(p.taunt_object).GetComponentInChildren<Weapon>(); // a pipe lying at his feet
		Run(30);
		// After 30 frames the pipe's parent is moved to his feet so the grab reaches it.
		w.transform.parent.position = p.ground_box.transform.position;
		Run(2);
		Scenes.Step("Player1:Grab");
		Assert.True(Until(() => w.GetOwner() == p && p.controls_activated, 90), "picked up");
		float life = e.current_life;
		Face(p, e, 1.2f);
		Scenes.Step("Player1:Punch");
		Assert.True(Until(() => e.current_life < life, 30), "strike");
		Until(() => p.IsInputAvailable(true));
		Scenes.Step("Player1:Grab");
		Assert.True(Until(() => p.weapon == null, 60));
		Assert.Null(w.GetOwner());
		Assert.True(w.ejected && w.GetVelocity().x != 0f, "thrown");
	}

	[Fact]
	public void TauntThrowsTauntObject()
	{
		var (p, e) = Level("Tutorial", 6f);
		Run(30);
		Scenes.Step("Player1:Select");
		Assert.True(p.anim_info.IsName("Taunt"));
		Assert.True(Until(() => Object.FindObjectsOfType<Weapon>().Any(w => w.ejected), 60));
		Weapon w = Object.FindObjectsOfType<Weapon>().Single();
		Assert.True(w.GetLastOwner() == p && w.GetOwner() == null && p.weapon == null);
		Assert.True(Until(() => p.controls_activated && p.anim_info.IsName("Idle"), 60));
	}

	[Fact]
	public void BlowsKillTheEnemyWhoLeavesABodyAndCountsAKill()
	{
		var (p, e) = Level("Level 2-1");
		Assert.True(Beat(e));
		Assert.True(Until(() => e.dead && e.anim_info.IsName("Dead"), 900), "a body on the ground");
		Assert.Equal(1, p.player_score.GetNbKills());
	}

	// a weapon with poison on it: the blow hurts, then the poison ticks on
	[Fact]
	public void PoisonedWeaponsBlowKeepsHurting()
	{
		var (p, e) = Level("Tutorial", 3f);
		GameObject knife = Scenes.Weapon("Knife");
		Weapon k = knife.GetComponentInChildren<Weapon>();
		// Poison is set on the knife before Instantiate, so the copy lying at his feet carries it.
		k.damage_poison = 0.5f; k.poison_duration = 3f;
		Weapon w = Object.Instantiate(knife, p.ground_box.transform.position, Quaternion.Euler(Vector3.zero)).GetComponentInChildren<Weapon>(); // lying at his feet
		Run(2);
		Scenes.Step("Player1:Grab");
		Assert.True(Until(() => w.GetOwner() == p && p.controls_activated, 90), "picked up");
		float life = e.GetLife();
		Face(p, e, 1.2f);
		Scenes.Step("Player1:Punch");
		Assert.True(Until(() => e.GetLife() < life, 30), "struck");
		// Ten frames let the blow's own damage settle; any loss in the next 120 frames is the
		// poison.
		Run(10);
		life = e.GetLife();
		Run(120);
		Assert.True(e.GetLife() < life, "the poison ticks");
	}
}
