using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Enemies, bosses and level set-pieces (J37–J42), in the level "Tutorial" the example builds
public class EnemyTests
{
	// the level loaded as a new game would, run until its first player stands in it
	static Player Level()
	{
		Fresh.Start();
		Host.persistentDataPath = Directory.CreateTempSubdirectory("enemy").FullName;
		GameLoader.activated = false; GameLoader.next_level = string.Empty;
		GameManager.ResetVariables();
		Scenes.Register();
		SceneManager.LoadScene("Tutorial");
		for (int i = 0; i < 300 && (GameManager.GetFirstPlayer() == null || !GameManager.GetFirstPlayer().HasStarted()); i++) Scenes.Step("");
		return GameManager.GetFirstPlayer();
	}

	// the level's wave enemy, spawned by a copy of its SpawnPoint at dx from the player with this behaviour
	static Enemy Spawn(Player p, float dx, AI.BehaviorState behavior)
	{
		GameObject wave = GameObject.Find("CameraCheckpoint0").transform.Find("SpawnCheckpoint/SpawnPoint").gameObject;
		SpawnPoint point = Object.Instantiate(wave).GetComponent<SpawnPoint>();
		point.transform.position = p.ground_box.transform.position + new Vector3(dx, 0f, 0f);
		point.ai_behavior = behavior;
		point.Spawn();
		Scenes.Step("");
		return Object.FindObjectsOfType<Enemy>().Last();
	}

	static bool Within(Character a, Character b, float d) => Vector2.Distance(a.ground_box.transform.position, b.ground_box.transform.position) < d;

	[Fact]
	public void EnemyAiSeeksAndAttacksWhenOffensiveFleesWhenDefensiveAndHoldsAForcedState()
	{
		Player p = Level();
		Enemy e = Spawn(p, 5f, AI.BehaviorState.OFFENSIVE);
		Assert.Equal(AI.Action.SEEK, e.ai.GetAction());
		bool attacked = false;
		for (int i = 0; i < 300 && !attacked; i++) { Scenes.Step(""); attacked = e.punch != 0 || e.grab; }
		Assert.True(attacked && Within(e, p, e.punch_range));

		p = Level();
		e = Spawn(p, 3.5f, AI.BehaviorState.DEFENSIVE);
		Assert.Equal(AI.Action.FLEE, e.ai.GetAction());
		e.SetForcedTarget(p);
		for (int i = 0; i < 60 && e.ai.GetAction() != AI.Action.HARD_SEEK; i++) Scenes.Step("");
		Assert.Equal(AI.BehaviorState.BERSERK, e.ai.GetState());
		for (int i = 0; i < 300 && e.ai.GetState() == AI.BehaviorState.BERSERK; i++) Scenes.Step("");
		Assert.True(e.ai.GetState() == AI.BehaviorState.DEFENSIVE && Within(e, p, e.check_range));
	}

	[Fact]
	public void AiWaitsOutItsCooldownAndAForcedStateOutlastsSetState()
	{
		var ai = new AI(AI.Type.THUG, AI.BehaviorState.OFFENSIVE);
		ai.SetActionCooldown(2f);
		ai.SetStateForced(AI.BehaviorState.BERSERK);
		ai.Update(0.01f, 5f);
		Assert.Equal(AI.Action.HARD_SEEK, ai.GetAction());
		ai.SetState(AI.BehaviorState.DEFENSIVE);
		ai.Update(0.59f, 3f); // 0.3 s at least, times 2
		Assert.False(ai.IsChecking());
		ai.ForceAction();
		ai.Update(0f, 3f);
		Assert.Equal(AI.Action.HARD_SEEK, ai.GetAction());
		ai.CancelStateForced();
		ai.ForceAction();
		ai.Update(0f, 3f);
		Assert.Equal(AI.Action.FLEE, ai.GetAction());
	}

	[Fact]
	public void EnemyTurnedAllyFightsTheOtherEnemies()
	{
		Player p = Level();
		Enemy ally = Spawn(p, 2f, AI.BehaviorState.OFFENSIVE), foe = Spawn(p, 6f, AI.BehaviorState.OFFENSIVE);
		ally.TurnIntoAlly(30f);
		for (int i = 0; i < 300 && !Within(ally, foe, ally.check_range); i++) Scenes.Step("");
		Assert.Equal("Ally", ally.ground_box.tag);
		Assert.True(ally.GetTarget() == foe && foe.GetTarget() == ally && Within(ally, foe, ally.check_range));
	}

	[Fact]
	public void LeechJumpsOnACharacterAndBitesIt()
	{
		Enemy e = Spawn(Level(), 4f, AI.BehaviorState.PASSIVE);
		var leech = Host.CreatePrefab("Leech");
		foreach (var t in new[] { typeof(Animator), typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(AudioManager), typeof(Leech) }) leech.AddComponent(t);
		leech.GetComponent<Rigidbody2D>().isKinematic = true;
		Leech l = Object.Instantiate(leech, e.ground_box.transform.position + new Vector3(-1.5f, 0f, 0f), Quaternion.Euler(Vector3.zero)).GetComponent<Leech>();
		l.min_x = 10f;
		float life = e.current_life;
		Scenes.Step("");
		Assert.True(l.GetComponent<Animator>().GetBool("Jump"));
		l.SendMessage("Jump"); // the events of the "Jump" clip
		l.SendMessage("StartAttack");
		Host.Frames(90);
		Assert.True(e.current_life < life);
	}

	[Fact]
	public void CrateBreaksUnderBlowsAndDropsItsBottle()
	{
		Player p = Level();
		GameObject bottle = Host.CreatePrefab("Bottle");
		Scenes.Obj("GroundHitbox", bottle.transform, typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(SpringJoint2D));
		Scenes.Obj("Body/ActionPoint", bottle.transform);
		Scenes.Fill(Scenes.Obj("Body", bottle.transform, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(AudioManager), typeof(Weapon)).GetComponent<Weapon>(), 0, false);
		GameObject crate = new GameObject("Crate");
		crate.transform.position = p.ground_box.transform.position + new Vector3(2f, 0f, 0f);
		Scenes.Obj("SpawnPoint", crate.transform);
		foreach (var t in new[] { typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(AudioManager) }) crate.AddComponent(t);
		Destructible d = Scenes.Fill(crate.AddComponent<Destructible>(), 0, false);
		d.life = 2f;
		d.collectibles = new[] { bottle };
		Scenes.Step("");
		d.TakeDamage(1f);
		Host.Frames(30); // the shake after a blow
		d.TakeDamage(1f);
		Assert.Equal(0f, d.GetLife());
		Assert.Single(Object.FindObjectsOfType<Weapon>());
		Host.Frames(150);
		Assert.True(crate == null);
	}

	[Fact]
	public void BossWallHitByAFlyingBodyDiesRetreatsAndOpensTheLevelEnd()
	{
		Enemy e = Spawn(Level(), 3f, AI.BehaviorState.PASSIVE);
		GameObject end = new GameObject("EndCheckpoint");
		end.SetActive(false);
		GameObject wall = new GameObject("BossWall");
		wall.AddComponent<Rigidbody2D>().gravityScale = 0f;
		wall.AddComponent<BoxCollider2D>().size = new Vector2(2f, 20f);
		wall.AddComponent<AudioManager>();
		BossWall boss = wall.AddComponent<BossWall>();
		boss.life = boss.damage_taken_by_fall = boss.damage_taken_by_ejection = 1f;
		boss.dir = 1; boss.speed = 2f; boss.speed_coeff = boss.end_speed_coeff = 5f; boss.spawn_delay_player_1 = boss.start_spawn_timer = 100f;
		boss.end_checkpoint = end;
		e.HurtForce(new Vector2(-4f, 6f)); // thrown into the air towards the wall
		Scenes.Step("");
		wall.transform.position = e.ground_box.transform.position;
		Host.Frames(180);
		Assert.True(wall == null && end.activeSelf);
	}

	[Fact]
	public void TrainSlowsDownToItsStopAndPunchingBallSwingsWhenHit()
	{
		Level();
		GameObject train = new GameObject("Train");
		AudioSource brake = train.AddComponent<AudioSource>(), stop = train.AddComponent<AudioSource>();
		stop.clip = Resources.Load<AudioClip>("Blank/Stop");
		TrainSlowDown slow = train.AddComponent<TrainSlowDown>();
		slow.start_speed = 10f; slow.deceleration = 5f; slow.min_speed = 1f; slow.end_x = 12f;
		GameObject ball = new GameObject("PunchingBall");
		Scenes.Obj("GroundHitbox", ball.transform).transform.position = new Vector3(0f, -3f, 0f);
		Scenes.Obj("Joint", ball.transform).transform.position = new Vector3(0f, 3f, 0f);
		GameObject body = Scenes.Obj("Body", ball.transform, typeof(Rigidbody2D), typeof(PunchingBall));
		body.GetComponent<Rigidbody2D>().gravityScale = 0f;
		Scenes.Step("");
		body.SendMessage("Hurt", new Vector2(5f, 0f)); // what a punch sends
		Host.Frames(30);
		Assert.True(body.transform.position.x > 0f && ball.transform.Find("GroundHitbox").position == new Vector3(body.transform.position.x, -3f, 0f));
		float x = float.NaN;
		for (int i = 0; i < 600 && train.transform.position.x != x; i++) { x = train.transform.position.x; Host.Frame(); }
		Assert.True(x >= 12f && stop.isPlaying);
	}
}
