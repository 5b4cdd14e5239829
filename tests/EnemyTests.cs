using System.Linq;
using UnityEngine;
using Xunit;

// Enemies, bosses and level set-pieces (J37–J42), in the level "Tutorial" the example builds
public class EnemyTests : InOwnFolder // the save file (stats) of its own
{
	// the level loaded as a new game would, run until its first player stands in it
	static Player Level() => LevelFlowTests.Level();

	static SpawnPoint Wave() => GameObject.Find("CameraCheckpoint0").transform.Find("SpawnCheckpoint/SpawnPoint").GetComponent<SpawnPoint>();

	// the level's wave enemy, spawned by a copy of its SpawnPoint at dx from the player with this behaviour (and difficulty)
	internal static Enemy Spawn(Player p, float dx, AI.BehaviorState behavior, int difficulty = 1)
	{
		SpawnPoint point = Object.Instantiate(Wave().gameObject).GetComponent<SpawnPoint>();
		point.transform.position = p.ground_box.transform.position + new Vector3(dx, 0f, 0f);
		point.ai_behavior = behavior;
		point.difficulty = difficulty;
		point.Spawn();
		Scenes.Step("");
		return Object.FindObjectsOfType<Enemy>().Last();
	}

	static bool Within(Character a, Character b, float d) => Vector2.Distance(a.ground_box.transform.position, b.ground_box.transform.position) < d;

	[Fact]
	public void EnemyAiSeeksAndAttacksWhenOffensiveFleesWhenDefensiveAndHoldsAForcedState()
	{
		Player p = Level();
		Enemy e = Spawn(p, 2f, AI.BehaviorState.OFFENSIVE);
		Assert.Equal(AI.Action.SEEK, e.ai.GetAction());
		bool attacked = false;
		for (int i = 0; i < 600 && !attacked; i++) { Scenes.Step(""); attacked = p.hited || p.punched || p.catched; }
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

	// the thug's hold comes to its end (blows, then a throw), and he fights on
	[Fact]
	public void ThugsHoldEndsAndHeFightsOn()
	{
		Player p = Level();
		Enemy e = Spawn(p, 2f, AI.BehaviorState.OFFENSIVE);
		int holds = 0;
		bool holding = false;
		for (int i = 0; i < 1200 && holds < 2; i++)
		{
			Scenes.Step("");
			if (p.catched != holding && (holding = !holding)) holds++;
		}
		Assert.True(holds >= 2, "grabs again after a hold");
	}

	// a player held by a thug mashes his buttons: he breaks free and knocks the thug back
	[Fact]
	public void CaughtPlayerStrugglesFreeByHisButtons()
	{
		Player p = Level();
		Enemy e = Spawn(p, 2f, AI.BehaviorState.OFFENSIVE, 3);
		bool free = false;
		for (int i = 0; i < 2400 && !free; i++)
		{
			Scenes.Step(p.catched && i % 2 == 0 ? "Player1:Punch" : "");
			free = !p.catched && !p.punched && e.punched && p.controls_activated;
		}
		Assert.True(free);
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
		for (int i = 0; i < 60 && l.transform.position.y <= e.ground_box.transform.position.y; i++) Scenes.Step("");
		Assert.True(l.transform.position.y > e.ground_box.transform.position.y, "jumps");
		LevelFlowTests.Run(90);
		Assert.True(e.current_life < life, "bites");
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
		crate.tag = "Destructible"; crate.layer = LayerMask.NameToLayer("Destructible"); // struck by the players' blows
		Destructible d = Scenes.Fill(crate.AddComponent<Destructible>(), 0, false);
		d.life = 2f;
		d.collectibles = new[] { bottle };
		Scenes.Step("");
		for (int i = 0; i < 600 && d.GetLife() > 0f; i++) Scenes.Step(BossTests.Fight(p, crate.transform.position, i));
		Assert.Equal(0f, d.GetLife());
		Assert.Single(Object.FindObjectsOfType<Weapon>());
		Host.Frames(150);
		Assert.True(crate == null);
	}

	// the player throws a thug into the wall closing in on him: hit by the flying body, it dies, retreats, and opens the level's end
	[Fact]
	public void BossWallHitByAThrownBodyDiesRetreatsAndOpensTheLevelEnd()
	{
		Player p = LevelFlowTests.Level("Level 1-3");
		BossWall wall = Object.FindObjectsOfType<BossWall>().Single();
		GameObject end = wall.end_checkpoint;
		Enemy e = null;
		for (int i = 0; i < 900 && (e = GameManager.GetEnemies().FirstOrDefault(x => x.GetLife() > 0f)) == null; i++) Scenes.Step(""); // a prisoner it brings
		for (int i = 0; i < 600 && !e.catched; i++) // behind him, facing the wall, a grab
		{
			string line = BossTests.Fight(p, e.ground_box.transform.position, i, 0.8f, 1);
			Scenes.Step(line == "Player1:Punch" ? "Player1:Grab" : line);
		}
		Assert.True(e.catched);
		Scenes.Step("Player1:Grab Player1:Right"); // thrown at the wall
		for (int i = 0; i < 300 && wall != null; i++) Scenes.Step("");
		Assert.True(wall == null && end.activeSelf);
	}

	// the side of Nekro's force field that closes his arena behind the players throws back into it, hurt, one who walks out
	[Fact]
	public void PunchSideOfNekrosArenaThrowsThePlayerWalkingOutBackAndHurtsHim()
	{
		Player p = LevelFlowTests.Level("Level 8-6");
		BossTests.Meet<PunchSide>(p);
		float life = p.current_life;
		for (int i = 0; i < 300 && p.current_life == life; i++) Scenes.Step("Player1:Left");
		Assert.Equal(life - 2f, p.current_life);
		LevelFlowTests.Run(30);
		Assert.True(p.punched);
		Assert.True(p.ground_box.transform.position.x > Object.FindObjectsOfType<PunchSide>().Single().transform.position.x + 0.5f, "thrown back");
	}

	// the dealer behind his barricade shoots the player in his sights, until the player's blows break it
	[Fact]
	public void DealerBehindHisBarricadeShootsThePlayerUntilHisBlowsBreakIt()
	{
		Player p = LevelFlowTests.Level("Level 3-1");
		GameObject dealer = Scenes.Obj("Dealer", null, typeof(Animator), typeof(AudioManager), typeof(BoxCollider2D));
		dealer.GetComponent<BoxCollider2D>().isTrigger = true; dealer.GetComponent<BoxCollider2D>().size = new Vector2(12f, 4f); // his sights
		dealer.transform.position = p.ground_box.transform.position + new Vector3(5f, 0f, 0f);
		GameObject barricade = Scenes.Obj("Barricade", dealer.transform, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(AudioManager));
		barricade.tag = "Destructible"; barricade.layer = LayerMask.NameToLayer("Destructible");
		barricade.transform.position = dealer.transform.position - new Vector3(1.5f, 0f, 0f);
		Scenes.Fill(barricade.AddComponent<Destructible>(), 0, false).life = 2f;
		DealerBarricade shooter = dealer.AddComponent<DealerBarricade>();
		shooter.damage = 1f;
		dealer.SetActive(true);
		Scenes.Step("");
		dealer.SendMessage("Activate"); // what the arena's checkpoint sends
		for (int i = 0; i < 300 && p.GetLife() == p.life; i++) Scenes.Step("");
		Assert.Equal(p.life - 1f, p.GetLife()); // shot
		Destructible cover = barricade.GetComponent<Destructible>();
		for (int i = 0; i < 900 && cover.GetLife() > 0f; i++) Scenes.Step(BossTests.Fight(p, barricade.transform.position, i));
		Scenes.Step("");
		Assert.True(dealer.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Die"));
		float life = p.GetLife();
		LevelFlowTests.Run(180);
		Assert.Equal(life, p.GetLife());
	}

	[Fact]
	public void TrainSlowsDownToItsStop()
	{
		Level();
		GameObject train = new GameObject("Train");
		AudioSource brake = train.AddComponent<AudioSource>(), stop = train.AddComponent<AudioSource>();
		stop.clip = Resources.Load<AudioClip>("Blank/Stop");
		TrainSlowDown slow = train.AddComponent<TrainSlowDown>();
		slow.start_speed = 10f; slow.deceleration = 5f; slow.min_speed = 1f; slow.end_x = 12f;
		float x = float.NaN;
		for (int i = 0; i < 600 && train.transform.position.x != x; i++) { x = train.transform.position.x; Host.Frame(); }
		Assert.True(x >= 12f && stop.isPlaying);
	}

	[Fact]
	public void StrikerDecorKnocksDownWhoWalksIntoIt()
	{
		Enemy e = Spawn(Level(), 4f, AI.BehaviorState.PASSIVE);
		float life = e.current_life;
		GameObject girder = new GameObject("Girder");
		girder.AddComponent<BoxCollider2D>().isTrigger = true;
		girder.AddComponent<StrikerDecor>();
		girder.transform.position = e.ground_box.transform.position;
		Host.Frames(3);
		Assert.True(e.punched && e.current_life < life);
	}

	[Fact]
	public void MovableDecorDrivesToItsPointAndBack()
	{
		Level();
		GameObject van = new GameObject("Van");
		Scenes.Obj("Point", van.transform).transform.position = new Vector3(4f, 0f, 0f);
		MovableDecor decor = van.AddComponent<MovableDecor>();
		decor.move_at_start = true; decor.move_automatic_time = 1f;
		Host.Frames(100); // 4 units at 3 a second
		Assert.Equal(new Vector3(4f, 0f, 0f), van.transform.position);
		Host.Frames(180);
		Assert.Equal(Vector3.zero, van.transform.position);
	}

	[Fact]
	public void BackgroundTrainPassesThenComesBackWithItsGrenadierThrowingAndLeaves()
	{
		Level();
		GameObject train = new GameObject("BackgroundTrain");
		train.transform.position = new Vector3(Camera.main.transform.position.x - 12f, Camera.main.transform.position.y, 0f);
		TrainBackground tb = train.AddComponent<TrainBackground>();
		tb.train = Scenes.Obj("Wagon", train.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		tb.left_to_right_speed = 20f; tb.right_to_left_speed = 6f; tb.time_before_coming_back = 1f;
		Grenadier g = Scenes.Obj("Grenadier", train.transform, typeof(SpriteRenderer), typeof(Animator), typeof(Grenadier)).GetComponent<Grenadier>();
		g.grenade_prefab = Scenes.Weapon("Grenade"); g.throw_delay = 0.5f; g.throw_force = new Vector2(-2f, 6f);
		train.SendMessage("Activate");
		for (int i = 0; i < 300 && tb.moving != 0; i++) Scenes.Step("");
		Assert.True(train.transform.position.x > Camera.main.transform.position.x);
		for (int i = 0; i < 300 && Object.FindObjectsOfType<Weapon>().Length == 0; i++) Scenes.Step("");
		Assert.Equal(-1, tb.moving);
		Weapon grenade = Object.FindObjectsOfType<Weapon>().Single(); // thrown by the "Throw" clip
		Assert.True(grenade.ejected && grenade.GetVelocity().y > 0f);
		LevelFlowTests.Run(300);
		Assert.True(train == null);
	}

	[Fact]
	public void TwilightLandscapeSlowsToAStopAndShowsTheEndCinematic()
	{
		LevelFlowTests.Level("Level 4-2");
		GameObject landscape = new GameObject("Twilight");
		Twilight twilight = landscape.AddComponent<Twilight>();
		twilight.layer1 = Scenes.Obj("Layer1", landscape.transform).transform;
		Transform tree = Scenes.Obj("Layer2/Tree", landscape.transform, typeof(SpriteRenderer)).transform;
		twilight.layer2 = tree.parent;
		twilight.layer2_speed = new Vector2(4f, 4f); twilight.speed_end_deceleration = 1f; twilight.deceleration_end_duration = 1f;
		twilight.end_cinematic = new GameObject("EndCinematic");
		twilight.end_cinematic.SetActive(false);
		Host.Frames(30);
		Assert.True(tree.position.x < 0f);
		landscape.SendMessage("Activate");
		Host.Frames(120);
		float x = tree.position.x;
		Host.Frames(10);
		Assert.True(tree.position.x == x && twilight.end_cinematic.activeSelf && twilight.layer1 == null);
	}

	[Fact]
	public void BodyThrownOntoAnEnemyKnocksItDown()
	{
		Player p = Level();
		// the thug as a level's prefab has it: its root tagged, its feet carrying the zone that hurts who its flying body falls on
		GameObject thug = Wave().enemy_prefab;
		thug.tag = "Character";
		Scenes.Obj("GroundHitbox/FallDetection", thug.transform, typeof(BoxCollider2D), typeof(FallDetectionZone)).GetComponent<BoxCollider2D>().isTrigger = true;
		Enemy thrown = Spawn(p, 0.8f, AI.BehaviorState.PASSIVE), hit = Spawn(p, 11f, AI.BehaviorState.PASSIVE);
		float life = hit.current_life;
		Scenes.Step("Player1:Grab");
		for (int i = 0; i < 60 && !thrown.catched; i++) Scenes.Step("");
		Assert.True(thrown.catched);
		Scenes.Step("Player1:Grab Player1:Right");
		for (int i = 0; i < 150 && !(hit.current_life < life && hit.punched); i++) Scenes.Step("");
		Assert.True(hit.current_life < life && hit.punched);
	}

	[Fact]
	public void MotorbikeRunsDownWhoStandsInItsWay()
	{
		Player p = Level();
		GameObject bike = Scenes.Obj("Moto", null, typeof(SpriteRenderer), typeof(AudioSource), typeof(AudioManager), typeof(BoxCollider2D), typeof(Moto));
		bike.GetComponent<BoxCollider2D>().isTrigger = true;
		bike.transform.position = p.ground_box.transform.position - new Vector3(5f, 0f, 0f);
		Moto moto = Scenes.Fill(bike.GetComponent<Moto>());
		foreach (GameObject sprite in new[] { moto.blink, moto.explosion }) Scenes.Obj(sprite.name, bike.transform, typeof(SpriteRenderer), typeof(AnimatedSprite)).SetActive(false); // its burning and exploding, hidden
		moto.start_dir = 1; moto.speed = 10f; moto.start_x_decal = 12f; moto.ejection = new Vector2(6f, 4f);
		bike.SetActive(true);
		Host.Frames(60);
		Assert.True(p.punched && GameAchievements.player_hited_by_motorbike); // no damage in the tutorial
	}

	[Fact]
	public void EnemyFetchesTheMissionTalkieAndCallsReinforcements()
	{
		Player p = Level();
		Enemy e = Spawn(p, 6f, AI.BehaviorState.OFFENSIVE);
		e.can_take_weapon = e.can_take_default_weapon = true; e.char_name = Character.Name.IA_DEFAULT; // as the mission's soldiers are
		Weapon talkie = Object.Instantiate(Scenes.Weapon("Talkie")).GetComponentInChildren<Weapon>();
		talkie.transform.parent.position = e.ground_box.transform.position + new Vector3(2f, 0f, 0f);
		GameObject mission = new GameObject("MissionTalkie");
		MissionTalkie m = mission.AddComponent<MissionTalkie>();
		m.talkie_script = talkie;
		m.cinematic = new GameObject("Dialog").AddComponent<CinematicDialog>();
		m.cinematic.gameObject.SetActive(false);
		for (int i = 0; i < 600 && talkie.GetOwner() != e; i++) Scenes.Step("");
		Assert.Same(e, talkie.GetOwner());
		LevelFlowTests.Run(150);
		Assert.True(mission == null && GameAchievements.reinforcement_called && m.cinematic.IsActive() && p.IsWaiting());
	}

	[Fact]
	public void RiotWallOfCrsBrokenThroughStopsTheScrollingAndCountsTheCleaner()
	{
		Player p = Level();
		RiotManager riot = new GameObject("RiotManager").AddComponent<RiotManager>();
		riot.crs_prefab = Wave().enemy_prefab;
		riot.camera_following = Camera.main.transform.parent.GetComponent<CameraFollowing>();
		riot.crs_min_x = Camera.main.transform.position.x - 20f; riot.crs_to_kill = 1; riot.crs_wall_speed = -1f; riot.weapon_throw_delay = 100f;
		riot.camera_checkpoint_end_crs_wall = new GameObject("EndWall");
		riot.camera_checkpoint_end_crs_wall.SetActive(false);
		riot.camera_checkpoint_end_crs_charge = new GameObject("EndCharge");
		riot.leader_mid = new GameObject("Leader").transform;
		riot.smoke_background = new GameObject("Smoke").AddComponent<SpriteRenderer>();
		Enemy[] wall = new Enemy[2];
		for (int i = 0; i < 2; i++)
		{
			wall[i] = Spawn(p, 6f + i, AI.BehaviorState.PASSIVE);
			wall[i].transform.parent.SetParent(new GameObject("Column" + i).transform);
		}
		riot.first_column_start = wall[0].transform.parent.parent.gameObject;
		riot.second_column_start = wall[1].transform.parent.parent.gameObject;
		riot.SendMessage("Activate");
		LevelFlowTests.Run(10);
		Assert.Equal(-1f, riot.camera_following.forced_scrolling_speed);
		for (int i = 0; i < 900 && wall[0].GetLife() > 0f; i++) Scenes.Step(BossTests.Fight(p, wall[0], i)); // the player beats the first
		LevelFlowTests.Run(10);
		Assert.True(riot.camera_following.forced_scrolling_speed == 0f && riot.camera_checkpoint_end_crs_wall.activeSelf);
		Assert.Equal(1, Toolbox.GetStat(GameStats.StatType.CRS_WALL_DESTROYED));
	}
}
