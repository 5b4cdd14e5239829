using System.Linq;
using UnityEngine;
using Xunit;

// Enemies, bosses and level set-pieces (J37–J42), in the level "Tutorial" the example builds
public class EnemyTests : InOwnFolder // the save file (stats) of its own
{
	// the level loaded as a new game would, run until its first player stands in it
	static Player Level() => LevelFlowTests.Level();

	/// <summary>
	/// This relies on the scene's object names. If any is renamed, Find gives null and this throws.
	/// </summary>
	static SpawnPoint Wave() => GameObject.Find("CameraCheckpoint0").transform.Find("SpawnCheckpoint/SpawnPoint").GetComponent<SpawnPoint>();

	// the level's wave enemy, spawned by a copy of its SpawnPoint at dx from the player with this behaviour (and difficulty)
	internal static Enemy Spawn(Player p, float dx, AI.BehaviorState behavior, int difficulty = 1)
	{
		// A copy is used so the level's own spawn point keeps its behaviour and difficulty.
		SpawnPoint point = Object.Instantiate(Wave().gameObject).GetComponent<SpawnPoint>();
		// The spawn is at the player's height, dx units to his right for positive dx.
		point.transform.position = p.ground_box.transform.position + new Vector3(dx, 0f, 0f);
		point.ai_behavior = behavior;
		point.difficulty = difficulty;
		point.Spawn();
		// One frame lets the spawned enemy come into being and start before it is looked up.
		Scenes.Step("");
		// This counts on the newest enemy being the last one found.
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
		// Any of a hit, a knock-down or a hold counts as an attack. Then he must be within punch
		// range.
		for (int i = 0; i < 600 && !attacked; i++) { Scenes.Step(""); attacked = p.hited || p.punched || p.catched; }
		Assert.True(attacked && Within(e, p, e.punch_range));

		// Loading the level again starts afresh, without the first enemy.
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
			// This counts each time catched turns true. Over false, true, true, false, true, holds
			// ends at 2.
			if (p.catched != holding && (holding = !holding)) holds++;
		}
		Assert.True(holds >= 2, "grabs again after a hold");
	}

	// a player held by a thug (who throws him as soon as he holds him) mashes his buttons: he breaks free, not thrown, and knocks the thug back
	[Fact]
	public void CaughtPlayerStrugglesFreeByHisButtons()
	{
		Player p = Level();
		Enemy e = Spawn(p, 2f, AI.BehaviorState.OFFENSIVE);
		for (int i = 0; i < 1200 && !p.catched; i++) Scenes.Step("");
		// Punch goes on every other frame so each press is a separate one.
		for (int i = 0; i < 120 && p.catched; i++) Scenes.Step(i % 2 == 0 ? "Player1:Punch" : "");
		bool thrown = false;
		// For 30 frames, any knock-down of the player counts as a throw.
		for (int i = 0; i < 30; i++) { Scenes.Step(""); thrown |= p.punched; }
		Assert.False(thrown);
		Assert.True(e.punched && p.controls_activated);
	}

	[Fact]
	public void AiWaitsOutItsCooldownAndAForcedStateOutlastsSetState()
	{
		var ai = new AI(AI.Type.THUG, AI.BehaviorState.OFFENSIVE);
		ai.SetActionCooldown(2f);
		ai.SetStateForced(AI.BehaviorState.BERSERK);
		// The forced BERSERK state picks HARD_SEEK even with a cooldown of 2 pending.
		ai.Update(0.01f, 5f);
		Assert.Equal(AI.Action.HARD_SEEK, ai.GetAction());
		// While the state is forced, SetState does not change the action; only CancelStateForced
		// lets DEFENSIVE give FLEE.
		ai.SetState(AI.BehaviorState.DEFENSIVE);
		ai.Update(0.59f, 3f); // 0.3 s at least, times 2
		Assert.False(ai.IsChecking());
		// ForceAction with a zero-time Update re-picks the action at once, skipping the cooldown.
		ai.ForceAction();
		ai.Update(0f, 3f);
		Assert.Equal(AI.Action.HARD_SEEK, ai.GetAction());
		ai.CancelStateForced();
		ai.ForceAction();
		ai.Update(0f, 3f);
		Assert.Equal(AI.Action.FLEE, ai.GetAction());
	}

	// a thug sampled with Rose Kennedy turns ally, and his blows land on the checkpoint's thug (whom the player doesn't touch)
	[Fact]
	public void EnemyTurnedAllyFightsTheOtherEnemies()
	{
		var (p, ally) = PlayerActionTests.Level("Level 3-1", 1f, 1); // the syringe Rose Kennedy
		LevelFlowTests.Run(40, "Player1:Sample");
		Assert.Equal("Ally", ally.ground_box.tag);
		Enemy foe = null;
		for (int i = 0; i < 600 && (foe = GameManager.GetEnemies().FirstOrDefault(e => e != ally)) == null; i++) Scenes.Step("Player1:Right");
		float life = foe.current_life;
		// The player stands still here, so any life the foe loses comes from the ally.
		for (int i = 0; i < 600 && foe.current_life == life; i++) Scenes.Step("");
		Assert.True(foe.current_life < life);
	}

	// Level 1-2: the sewer's leeches run at the player walking on; one jumps on him and bites
	[Fact]
	public void LeechJumpsOnACharacterAndBitesIt()
	{
		Player p = LevelFlowTests.Level("Level 1-2");
		float life = p.current_life;
		// A leech higher than the player's ground by more than 0.1 is one that has jumped on him.
		for (int i = 0; i < 600 && !Object.FindObjectsOfType<Leech>().Any(l => l.transform.position.y > p.ground_box.transform.position.y + 0.1f); i++)
			Scenes.Step(BossTests.Toward(p, new Vector3(3f, -2.8f)));
		LevelFlowTests.Run(90);
		Assert.True(p.current_life < life, "bites");
	}

	// Level 2-2: the crate on the way breaks under the player's blows and drops its bottle; the safe beyond takes no bare blow,
	// the bottle's blows break it
	[Fact]
	public void CrateBreaksUnderBlowsAndDropsItsBottle()
	{
		Player p = LevelFlowTests.Level("Level 2-2");
		GameObject crate = GameObject.Find("Crate");
		Destructible d = crate.GetComponent<Destructible>(), safe = GameObject.Find("Safe").GetComponent<Destructible>();
		for (int i = 0; i < 600 && d.GetLife() > 0f; i++) Scenes.Step(BossTests.Fight(p, crate.transform.position, i));
		Assert.Equal(0f, d.GetLife());
		Weapon bottle = Object.FindObjectsOfType<Weapon>().Single();
		// Host.Frames runs frames with no input at all, giving the broken crate 150 frames to go.
		Host.Frames(150);
		Assert.True(crate == null);
		for (int i = 0; i < 240; i++) Scenes.Step(BossTests.Fight(p, safe.transform.position, i));
		// The safe still has full life after 240 frames of bare blows.
		Assert.Equal(safe.life, safe.GetLife());
		for (int i = 0; i < 300 && bottle.GetOwner() != p; i++)
		{
			// The player walks to the bottle's GroundHitbox sibling, then presses Grab every 10
			// frames until he owns it.
			string line = BossTests.Toward(p, bottle.transform.parent.Find("GroundHitbox").position);
			Scenes.Step(line != "" ? line : i % 10 == 0 ? "Player1:Grab" : "");
		}
		for (int i = 0; i < 600 && safe.GetLife() > 0f; i++) Scenes.Step(BossTests.Fight(p, safe.transform.position, i));
		Assert.Equal(0f, safe.GetLife());
	}

	// the player throws a thug into the wall closing in on him: hit by the flying body, it dies, retreats, and opens the level's end
	[Fact]
	public void BossWallHitByAThrownBodyDiesRetreatsAndOpensTheLevelEnd()
	{
		Player p = LevelFlowTests.Level("Level 1-3");
		BossWall wall = Object.FindObjectsOfType<BossWall>().Single();
		GameObject end = wall.end_checkpoint;
		Enemy e = null;
		// Waits up to 900 frames for the first living enemy; until then the player stands still.
		for (int i = 0; i < 900 && (e = GameManager.GetEnemies().FirstOrDefault(x => x.GetLife() > 0f)) == null; i++) Scenes.Step(""); // a prisoner it brings
		for (int i = 0; i < 600 && !e.catched; i++) // between him and the wall, facing him, a grab
		{
			// Side -1 puts the player 0.8 to the enemy's right, facing left. Grab replaces the
			// punch so the same every-8-frames timing grabs.
			string line = BossTests.Fight(p, e.ground_box.transform.position, i, 0.8f, -1);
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
		// Walking out costs exactly 2 life.
		Assert.Equal(life - 2f, p.current_life);
		LevelFlowTests.Run(30);
		Assert.True(p.punched);
		// He must end more than 0.5 right of the field's side.
		Assert.True(p.ground_box.transform.position.x > Object.FindObjectsOfType<PunchSide>().Single().transform.position.x + 0.5f, "thrown back");
	}

	// Level 3-2: the dealer behind his barricade shoots the player walking into his sights, until the player's blows break it
	[Fact]
	public void DealerBehindHisBarricadeShootsThePlayerUntilHisBlowsBreakIt()
	{
		Player p = LevelFlowTests.Level("Level 3-2");
		for (int i = 0; i < 300 && p.GetLife() == p.life; i++) Scenes.Step("Player1:Right");
		// A shot costs exactly one life point.
		Assert.Equal(p.life - 1f, p.GetLife()); // shot
		GameObject dealer = GameObject.Find("Dealer");
		Destructible cover = dealer.GetComponentInChildren<Destructible>();
		for (int i = 0; i < 900 && cover.GetLife() > 0f; i++) Scenes.Step(BossTests.Fight(p, cover.transform.position, i));
		// One frame lets the dealer's animator reach Die.
		Scenes.Step("");
		Assert.True(dealer.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Die"));
		float life = p.GetLife();
		// 180 quiet frames with no life lost show the shooting has stopped.
		LevelFlowTests.Run(180);
		Assert.Equal(life, p.GetLife());
	}

	// Level 4-1: the train coming into the station as the player walks in brakes to its stop
	[Fact]
	public void TrainSlowsDownToItsStop()
	{
		Player p = LevelFlowTests.Level("Level 4-1");
		LevelFlowTests.Run(60, "Player1:Right");
		GameObject train = GameObject.Find("Train");
		float x = float.NaN;
		// x starts as NaN so the first check always passes. The loop ends when one frame leaves
		// the train's x unchanged.
		for (int i = 0; i < 600 && train.transform.position.x != x; i++) { x = train.transform.position.x; Scenes.Step(""); }
		Assert.True(x >= 12f && train.GetComponents<AudioSource>()[1].isPlaying);
	}

	// Level 5-1: the girder across the lane knocks down the player walking into it, once, short of the checkpoint; he beats its thug,
	// the camera unlocked follows him on, and the level's end loads the next scene
	[Fact]
	public void StrikerDecorKnocksDownWhoWalksIntoItOnceAndTheLevelPlaysOn()
	{
		Player p = LevelFlowTests.Level("Level 5-1");
		float life = p.current_life;
		int knocks = 0;
		// Knock-downs are counted as the moment punched turns true. The walk stops once
		// current_checkpoint is 0.
		for (int i = 0; i < 600 && GameManager.current_checkpoint != 0; i++) { bool down = p.punched; Scenes.Step("Player1:Right"); if (p.punched && !down) knocks++; }
		Assert.True(knocks == 1 && p.current_life < life);
		Enemy thug = null;
		// "?? thug" keeps the last thug seen after GetEnemies no longer lists him, so his life at
		// 0 can still be read.
		BossTests.WalkOn(p, () => (thug = GameManager.GetEnemies().FirstOrDefault() ?? thug) != null && thug.GetLife() <= 0f);
		BossTests.WalkOn(p, () => Camera.main.transform.position.x > 10f);
		Assert.True(thug.GetLife() <= 0f && Camera.main.transform.position.x > 10f);
		BossTests.WalkOn(p, () => GameManager.current_scene != "Level 5-1");
		Assert.Equal("Level 5-2", GameManager.current_scene);
	}

	// Level 4-1: the van drives to its point as the player walks in, and back
	[Fact]
	public void MovableDecorDrivesToItsPointAndBack()
	{
		LevelFlowTests.Level("Level 4-1");
		GameObject van = GameObject.Find("Van");
		Vector3 at = van.transform.position;
		LevelFlowTests.Run(60, "Player1:Right");
		// 100 frames at the default 1/60 s is about 1.67 s, more than the 1.33 s that 4 units at 3
		// a second take.
		Host.Frames(100); // 4 units at 3 a second
		Assert.Equal(at + new Vector3(4f, 0f, 0f), van.transform.position);
		Host.Frames(180);
		Assert.Equal(at, van.transform.position);
	}

	// Level 4-3: the train behind the platform passes as the player walks in, then comes back with its grenadier throwing grenades onto
	// the players' lane, which blow up, hurting him, and leaves
	[Fact]
	public void BackgroundTrainPassesThenComesBackWithItsGrenadierThrowingAndLeaves()
	{
		Player p = LevelFlowTests.Level("Level 4-3");
		TrainBackground tb = GameObject.Find("BackgroundTrain").GetComponent<TrainBackground>();
		// Waits for the train to start, then for it to stop, before checking where it stopped.
		for (int i = 0; i < 120 && tb.moving == 0; i++) Scenes.Step(BossTests.Toward(p, new Vector3(3f, -2.8f)));
		for (int i = 0; i < 300 && tb.moving != 0; i++) Scenes.Step("");
		Assert.True(tb.transform.position.x > Camera.main.transform.position.x);
		for (int i = 0; i < 300 && Object.FindObjectsOfType<Weapon>().Length == 0; i++) Scenes.Step("");
		// moving is -1 while the train comes back with its grenadier.
		Assert.Equal(-1, tb.moving);
		Weapon grenade = Object.FindObjectsOfType<Weapon>().Single(); // thrown by the "Throw" clip
		Assert.True(grenade.ejected && grenade.GetVelocity().y > 0f);
		float life = p.current_life;
		LevelFlowTests.Run(300);
		Assert.True(GameAchievements.player_hited_by_grenade && p.current_life < life); // a grenade blew up by him
		// tb compares equal to null once the train has left and been destroyed.
		Assert.True(tb == null);
	}

	// Level 4-2: the landscape scrolls by the train until the player walks into where it stops, then its end cinematic shows
	[Fact]
	public void TwilightLandscapeSlowsToAStopAndShowsTheEndCinematic()
	{
		Player p = LevelFlowTests.Level("Level 4-2");
		Twilight twilight = GameObject.Find("Twilight").GetComponent<Twilight>();
		Transform tree = twilight.layer2.GetChild(0);
		Assert.True(tree.position.x < 0f);
		for (int i = 0; i < 300 && twilight.layer1 != null; i++) Scenes.Step("Player1:Right");
		LevelFlowTests.Run(120);
		// Tree x unchanged over 10 frames shows the landscape has stopped scrolling.
		float x = tree.position.x;
		LevelFlowTests.Run(10);
		Assert.True(tree.position.x == x && twilight.end_cinematic.activeSelf);
	}

	[Fact]
	public void BodyThrownOntoAnEnemyKnocksItDown()
	{
		Player p = Level();
		// The second thug is 11 units off, so the thrown body must fly that far to reach him.
		Enemy thrown = Spawn(p, 0.8f, AI.BehaviorState.PASSIVE), hit = Spawn(p, 11f, AI.BehaviorState.PASSIVE);
		float life = hit.current_life;
		// A single Grab press, then up to 60 frames for the hold to take.
		Scenes.Step("Player1:Grab");
		for (int i = 0; i < 60 && !thrown.catched; i++) Scenes.Step("");
		Assert.True(thrown.catched);
		Scenes.Step("Player1:Grab Player1:Right");
		for (int i = 0; i < 150 && !(hit.current_life < life && hit.punched); i++) Scenes.Step("");
		Assert.True(hit.current_life < life && hit.punched);
	}

	// Level 6-1: the motorbike rides through as the player walks on and runs him down
	[Fact]
	public void MotorbikeRunsDownWhoStandsInItsWay()
	{
		Player p = LevelFlowTests.Level("Level 6-1");
		for (int i = 0; i < 300 && !p.punched; i++) Scenes.Step(BossTests.Toward(p, new Vector3(1f, -2.8f)));
		Assert.True(p.punched && GameAchievements.player_hited_by_motorbike);
	}

	// Level 4-2: the wave's soldier fetches the talkie lying ahead and calls reinforcements, whose call the player waits out
	[Fact]
	public void EnemyFetchesTheMissionTalkieAndCallsReinforcements()
	{
		Player p = LevelFlowTests.Level("Level 4-2", -1, ("Player1", 1)); // a party of one, as the menu leaves it: the talkie is his level's
		MissionTalkie m = GameObject.Find("MissionTalkie").GetComponent<MissionTalkie>();
		for (int i = 0; i < 300 && GameManager.GetEnemies().Count == 0; i++) Scenes.Step(BossTests.Toward(p, new Vector3(6f, -2.8f)));
		Enemy e = GameManager.GetEnemies()[0];
		for (int i = 0; i < 600 && m.talkie_script.GetOwner() != e; i++) Scenes.Step("");
		Assert.Same(e, m.talkie_script.GetOwner());
		LevelFlowTests.Run(150);
		// m is destroyed, comparing equal to null, yet its fields are still read.
		Assert.True(m == null && GameAchievements.reinforcement_called && m.cinematic.IsActive() && p.IsWaiting());
	}

	// Level 6-2: the wall of CRS ahead pushes the scrolling back and throws its weapons until the player breaks through it; its end
	// stops it, and the smoke falls; its CRS beaten, the allies charge and the smoke clears, and the player walks on to the next level
	[Fact]
	public void RiotWallOfCrsThrowsItsWeaponsIsBrokenThroughAndThePlayerWalksOnThroughTheRiot()
	{
		Player p = LevelFlowTests.Level("Level 6-2");
		RiotManager riot = GameObject.Find("RiotManager").GetComponent<RiotManager>();
		bool pushed = false, thrown = false, smoke = false, allies = false, over = false, back = false;
		Enemy cop = null;
		Weapon handed = null; // a weapon the riot hands a CRS of its second column, which he throws over the wall
		for (int i = 0; i < 3000 && GameManager.current_scene == "Level 6-2"; i++) // on, fighting the nearest
		{
			Enemy foe = BossTests.Nearest(p);
			Scenes.Step(foe != null ? BossTests.Fight(p, foe, i) : "Player1:Right");
			// "(Clone)" is stripped so instantiated weapons match their prefab names.
			thrown |= Object.FindObjectsOfType<Weapon>().Any(w => new[] { "RiotGrenade", "Teargas", "Flashbang", "Molotov" }.Contains(w.transform.parent.name.Replace("(Clone)", "")));
			// The first enemy found with a next weapon, a weapon in hand and a nonzero throwing is
			// kept for the rest of the run. His weapon then is the one handed.
			if (cop == null && (cop = GameManager.GetEnemies().FirstOrDefault(e => e.next_weapon_object != null && e.weapon != null && e.throwing != 0)) != null) handed = cop.weapon;
			// Over once he has let go and the handed weapon lies more than 1 unit left of him.
			over |= cop != null && handed != null && cop.weapon == null && handed.ground_box.transform.position.x < cop.ground_box.transform.position.x - 1f;
			back |= over && cop != null && cop.controls_activated;
			pushed |= riot.camera_following.forced_scrolling_speed == -1f;
			smoke |= RiotManager.gray_material != null;
			allies |= GameObject.FindGameObjectsWithTag("Ally").Length > 0;
		}
		// Comparing as a tuple shows in the failure message which flag stayed false.
		Assert.Equal((true, true, true, true), (pushed, thrown, smoke, allies)); // the wall's push and its weapons, the smoke, the allies' charge
		Assert.True(over && back, "a CRS threw the weapon handed to him over the wall, and got his controls back");
		Assert.Equal(1, Toolbox.GetStat(GameStats.StatType.CRS_WALL_DESTROYED));
		BossTests.ChapterEnds("Level 6-3");
	}

	// Level 6-2: the wall's weapons fall over it on the players' side: the player who steps into where a flashbang falls is flashed
	// and knocked, and one a molotov falls on burns
	[Fact]
	public void RiotFlashbangKnocksAndMolotovBurnsThePlayerWhoStandsWhereTheyFall()
	{
		Player p = LevelFlowTests.Level("Level 6-2");
		RiotManager riot = GameObject.Find("RiotManager").GetComponent<RiotManager>();
		bool flashed = false, burnt = false;
		for (int i = 0; i < 3000 && !(flashed && burnt); i++)
		{
			Weapon falling = Object.FindObjectsOfType<Weapon>().FirstOrDefault(w => w.ejected && (w.type == Weapon.Type.FLASHBANG || w.type == Weapon.Type.MOLOTOV));
			// With no flashbang or molotov in flight the player heads to (5, -3.9).
			Scenes.Step(BossTests.Toward(p, falling != null ? falling.ground_box.transform.position : new Vector3(5f, -3.9f), 0.2f)); // to where it falls
			// A flash counts only when the player is hit on a frame when the camera's Levels
			// effect is on.
			flashed |= p.hited && Camera.main.GetComponent<Colorful.Levels>().enabled;
			burnt |= p.GetComponents<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name == Soundbank.on_fire_sound);
		}
		Assert.True(riot.camera_following.forced_scrolling_speed == -1f && flashed && burnt, "before the wall, flashed and knocked, then burnt");
	}

	// Level 2-2: the checkpoint's thug camps at his post: he holds it while the player stands off; the player walks up to him and
	// punches as his charge sets off its dash: he goes into Hit, fights on, is beaten, and the level plays on to the next
	[Fact]
	public void CampingThugHoldsHisPostAndHitAsHisChargeDashesIsBeaten()
	{
		Player p = LevelFlowTests.Level("Level 2-2");
		Enemy thug = null;
		for (int i = 0; i < 600 && (thug = GameManager.GetEnemies().FirstOrDefault()) == null; i++) Scenes.Step("Player1:Right");
		LevelFlowTests.Run(60);
		Vector3 post = thug.ground_box.transform.position;
		LevelFlowTests.Run(120);
		Assert.True(Vector2.Distance(post, thug.ground_box.transform.position) < 0.6f && Vector2.Distance(post, p.ground_box.transform.position) > 2f, "held his post");
		Animator anim = thug.GetComponent<Animator>();
		bool hit_in_dash = false;
		for (int i = 0, charging = 0; i < 600 && !hit_in_dash; i++) // the punch lands as his charge's dash sets off
		{
			// charging counts consecutive frames in "Charge" and drops to 0 on any other state.
			charging = Host.State(anim) == "Charge" ? charging + 1 : 0;
			// The punch goes on exactly the 26th consecutive Charge frame. Every other frame walks
			// to 1.3 left of the post.
			Scenes.Step(charging == 26 ? "Player1:Punch" : BossTests.Toward(p, post - new Vector3(1.3f, 0f, 0f), 0.2f));
			// Host.Parameter gives 0 for a parameter never set, so only a set Dash of 1 counts.
			hit_in_dash = thug.hited && Host.Parameter(anim, "Dash") == 1f;
		}
		Assert.True(hit_in_dash, "hit in his dash");
		// Two frames let the animator enter Hit.
		LevelFlowTests.Run(2);
		Assert.Equal("Hit", Host.State(anim));
		BossTests.WalkOn(p, () => GameManager.current_scene == "Level 2-3");
		Assert.Equal(0f, thug.GetLife());
		Assert.Equal("Level 2-3", GameManager.current_scene);
	}
}
