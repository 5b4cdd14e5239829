// The host's part: each chapter's boss in its scene, with his set-pieces and the arena whose zone starts the fight
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	// the boss of the scene, if it is the one that ends its chapter (the boss's own code: the achievements of his chapter, the
	// level he ends)
	static partial void Boss(string name)
	{
		// Scenes not listed here get no boss; a name must match exactly, case included.
		switch (name)
		{
			case "Level 1-3": Wall(); break;
			case "Level 2-3": Boss2(); break;
			case "Level 3-4": Boss3(); break;
			case "Level 4-4": Boss4(); break;
			case "Level 5-5": Boss5(); break;
			case "Level 6-3": Boss6(); break;
			case "Level 7-3": Boss7(); break; // a boss level (GameManager.IsBossLevel) before the chapter's delirium scene
			case "Level 8-2": Helicopter(); break; // Boss8's helicopter (its achievement is this scene's)
			case "Level 8-3": Legs(); break; // Nekro's legs (his second part's music), before Boss8's scene
			case "Level 8-4": Boss8(); break;
			case "Level 8-5": Mouth(); break;
			case "Level 8-6": Nekro(); break; // the good ending's last scene
		}
	}

	// The arena at x: a checkpoint that locks the camera on the fight to its end, and 4 before it the zone that wakes these objects
	// (shows them and sends them "Activate", TriggerCollider)
	static CameraCheckpoint Arena(float x, params GameObject[] activate)
	{
		GameObject checkpoint = Piece("ArenaCheckpoint", x, 0f, typeof(CameraCheckpoint));
		Across(checkpoint, 1f);
		// Every arena is marked last; Boss6 turns this back off for its own.
		Fill(checkpoint.GetComponent<CameraCheckpoint>(), 0, false).last_checkpoint = true;
		// The zone lies 4 before the checkpoint, so an arena at 26 wakes its objects at 22.
		Zone("Arena", x - 4f, activate);
		return checkpoint.GetComponent<CameraCheckpoint>();
	}

	// a zone at x that shows this hidden object without sending it "Activate"
	static void Show(string name, float x, GameObject g)
	{
		Zone(name, x, Hidden(g));
		// The zone is taken as the last root, so nothing may add a root between Zone and this
		// line. Without the flag, the object would also get "Activate".
		roots.Last().GetComponent<TriggerCollider>().activate_with_event = false;
	}

	// The level's end (Story's CinematicEnd), kept hidden: the boss's end cinematic, which his death places, shows and launches
	static GameObject LevelEnd() { return Hidden(roots.Single(r => r.name == "CinematicEnd")); }

	// A boss of class T standing at x, hidden until the zone of his arena (4 before him) wakes him and his set-pieces
	static T Boss<T>(float x, AI.Type type, int life, Action<T> set, params GameObject[] pieces) where T : Enemy
	{
		GameObject prefab = Character(typeof(T).Name, typeof(T), global::Character.Name.BOSS, "Enemy");
		T boss = prefab.GetComponentInChildren<T>(true);
		boss.life = life;
		boss.ai_type = type;
		set(boss);
		// The prefab is made inactive before it is copied, so the copy keeps the values set above
		// and starts hidden. Its Awake waits until a zone shows it.
		prefab.SetActive(false);
		GameObject made = UnityEngine.Object.Instantiate(prefab, new Vector3(x, -2f, 0f), Quaternion.Euler(Vector3.zero));
		// Instantiate adds "(Clone)" to the name; the copy keeps the prefab's name instead.
		made.name = prefab.name;
		// The checkpoint is 4 before the boss and its zone 8 before, so a boss at 30 gives 26 and
		// 22. The character needs a direct child named Body, or Find gives null and this throws.
		Arena(x - 4f, new[] { made, made.transform.Find("Body").gameObject }.Concat(pieces).ToArray());
		// This is the copy's component, not the prefab's, so later links (Boss4's leader, Boss8's
		// move) reach the boss in the scene.
		return made.GetComponentInChildren<T>(true);
	}

	// Boss2, the gunman: his revolver, the shells he drops, the snipers he calls on the players
	static void Boss2()
	{
		GameObject sniper = Prefab("Sniper");
		foreach (Type type in new[] { typeof(TrailRenderer), typeof(LineRenderer), typeof(AudioSource), typeof(AudioManager), typeof(Sniper) }) sniper.AddComponent(type);
		sniper.GetComponent<Sniper>().shot_time = 2f;
		GameObject gun = Weapon("Revolver"), shells = Prefab("Shells");
		global::Weapon revolver = gun.GetComponentInChildren<global::Weapon>();
		revolver.type = global::Weapon.Type.GUN;
		revolver.shoot_range = 6f;
		revolver.damage_shot = 1f;
		shells.AddComponent<SpriteRenderer>();
		Boss<Boss2>(30f, AI.Type.BOSS2, 8, b => { b.end_cinematic = LevelEnd(); b.sniper_prefab = sniper; b.weapon_object = gun; b.bullets_falling_prefab = shells; b.speed = new Vector2(2.5f, 2f); });
	}

	// Boss3 and the machine that comes behind the players at the fight's start, its saws over each lane of the ground, and grinds him
	static void Boss3()
	{
		Machine machine = Fill(Piece("Machine", 27.5f, 0f, typeof(PolygonCollider2D), typeof(Animator), typeof(Machine)).GetComponent<Machine>(), 6);
		machine.GetComponent<PolygonCollider2D>().isTrigger = true;
		// A 2 by 10 trigger box centred on the machine.
		machine.GetComponent<PolygonCollider2D>().points = new[] { new Vector2(-1f, -5f), new Vector2(1f, -5f), new Vector2(1f, 5f), new Vector2(-1f, 5f) };
		// Six saws, one per lane; helix_list must hold at least six entries or this throws.
		for (int i = 0; i < 6; i++)
		{
			// Lane i sits at y −1.75 + 0.5i: −1.75 for the first saw, 0.75 for the sixth, all at x
			// 30.
			machine.helix_list[i].transform.position = new Vector3(30f, -2f + 0.25f + 0.5f * i, 0f);
			machine.helix_list[i].gameObject.AddComponent<SpriteRenderer>();
		}
		foreach (GameObject blood in new[] { machine.blood_air, machine.blood_ground }) blood.AddComponent<ParticleSystem>();
		machine.smoke_group.SetActive(false);
		machine.boss_damage = 100f; // more than a hit (50) wounds this boss
		machine.speed = 5f; // faster than he runs
		// His life of 100 equals machine.boss_damage. The machine, at 27.5, is woken with him by
		// his arena's zone at 22.
		Boss<Boss3>(30f, AI.Type.BOSS3, 100, b => { b.machine = machine.gameObject; b.rope = Hidden(Obj("Rope", null)); b.end_cinematic = LevelEnd(); }, machine.gameObject);
	}

	// Boss4 on the rails, where the train, running once a zone shows it with his arena's, runs over whoever stands on the rail it shakes; the leader on the
	// roof ahead throws weapons to the players while Boss4 lives
	static void Boss4()
	{
		Train train = Obj("Train", null, typeof(AudioSource), typeof(BoxCollider2D), typeof(Train)).GetComponent<Train>();
		train.gameObject.AddComponent<AudioSource>(); // its right and left sounds
		train.GetComponent<BoxCollider2D>().isTrigger = true;
		train.GetComponent<BoxCollider2D>().size = new Vector2(6f, 1.5f);
		// The only rail, at the boss's x of 30.
		train.rails = new[] { Piece("Rail", 30f, -2.38f, typeof(AudioSource)) }; // the boss's lane
		train.limits_x_start = new Vector2(10f, 42f);
		train.limits_x_end = new Vector2(-10f, 62f); // 30 past the arena's sight, where its rail stops shaking
		train.transform.position = new Vector3(-10f, -2f, 0f); // out of sight until it comes
		// Equal ends leave no spread: always 3 before each shake and 0.5 of shaking.
		train.random_before_vibration = new Vector2(3f, 3f);
		train.random_vibration_time = new Vector2(0.5f, 0.5f);
		train.train_speed = 40f;
		// Far above Boss4's life of 20.
		train.train_damage_to_boss = 1000f;
		LeaderBoss leader = Piece("Leader", 36f, 1f, typeof(Animator), typeof(LeaderBoss)).GetComponent<LeaderBoss>();
		Obj("ActionPoint", leader.transform);
		leader.flash_prefab = Weapon("Pipe");
		// At 22, the same x where Boss<Boss4>(30) puts his arena's zone (30 − 4 − 4), so both
		// zones fire together.
		Show("Rails", 22f, train.gameObject); // the train runs once shown: "Activate" would stop it
		// Boss<T> returns the copy in the scene, which is the boss the leader must refer to.
		leader.boss_script = Boss<Boss4>(30f, AI.Type.BOSS4, 20, b => { b.train = train; b.end_cinematic = LevelEnd(); });
	}

	// Boss5 and the hook he throws at a player in his lane
	static void Boss5()
	{
		GameObject hook = Prefab("Hook");
		hook.AddComponent<SpriteRenderer>();
		// The boss needs a direct child named ActionPoint, or Find gives null and this throws.
		Boss<Boss5>(30f, AI.Type.BOSS5, 4, b => { b.hook_object = hook; b.end_cinematic = LevelEnd(); b.transform.Find("ActionPoint").gameObject.AddComponent<LineRenderer>(); });
	}

	// Boss6, the tank his arena's zone starts: its mortar shells the players, its flame-thrower burns them; wrecked by their blows, its
	// driver escapes and the players walk on to the level's end
	static void Boss6()
	{
		GameObject tank = Piece("Boss6", 30f, -2f, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(AudioManager), typeof(Animator), typeof(global::Boss6));
		tank.tag = "Destructible";
		tank.layer = LayerMask.NameToLayer("Destructible"); // struck by the players' blows
		Obj("Mortar/Target", tank.transform, typeof(SpriteRenderer));
		Mortar mortar = Fill(Obj("Mortar", tank.transform, typeof(AudioManager), typeof(Mortar)).GetComponent<Mortar>(), 0, false);
		mortar.explosion_prefab = Prefab("Explosion");
		mortar.explosion_prefab.AddComponent<SpriteRenderer>();
		mortar.crater_prefab = Prefab("Crater");
		mortar.shoot_time = 2f;
		mortar.wait_before_fall = mortar.fall_time = 0.5f;
		mortar.explosion_radius = 2f;
		mortar.max_damage = 2f;
		mortar.min_range = 1f;
		FlameThrower flames = Obj("FlameThrower", tank.transform, typeof(AudioManager), typeof(FlameThrower)).GetComponent<FlameThrower>();
		flames.fire_particle_to_affect = Prefab("Fire");
		flames.fire_particle_to_affect.AddComponent<ParticleSystem>();
		Fill(flames);
		flames.end_sprite.AddComponent<AnimatedSprite>();
		flames.charge_delays = Vector3.one;
		flames.fire_delays = Vector3.one * 0.5f;
		flames.idle_delays = Vector3.one * 2f;
		flames.fire_check_time = 0.5f;
		flames.fire_duration = 0.5f;
		flames.fire_damage = 0.1f;
		flames.flame_range = new Vector2(10f, 1f);
		global::Boss6 boss = tank.GetComponent<global::Boss6>();
		boss.mortars = new[] { mortar };
		boss.flame_throwers = new[] { flames };
		boss.flame_throwers_lights = new[] { flames.flame_light };
		// Resources.Load gives null for a missing sprite, so the array always has three entries,
		// though some may be null.
		boss.damaged_sprites = new[] { 1, 2, 3 }.Select(i => Resources.Load<Sprite>("Blank/Damaged" + i)).ToArray();
		GameObject driver = Character("Boss6Driver", typeof(Enemy), global::Character.Name.NONE, "Enemy");
		// Deactivated before the copy is made, so the copy starts inactive.
		driver.SetActive(false);
		boss.boss6_prefab = UnityEngine.Object.Instantiate(driver); // in the scene, hidden until he escapes
		Fill(boss, 0, false).life = 3f;
		boss.smokes = Obj("Smokes", tank.transform);
		boss.railings = Obj("Railings", tank.transform);
		boss.smokes.SetActive(false);
		boss.railings.SetActive(false);
		Show("Tank", 20f, tank); // its mortar's clock runs from its start
		CameraCheckpoint arena = Arena(28f, tank); // the camera stays on the tank until it is wrecked, then lets the players on
		// This undoes the last_checkpoint that Arena sets. The show zone at 20 comes before the
		// arena's zone at 24; the checkpoint is at 28 and the tank at 30.
		arena.last_checkpoint = false;
		arena.wait_to_destroy = tank;
	}

	// Boss7, the armoured one, and the bodies strewn on his way to the players, which he kicks at them
	static void Boss7()
	{
		for (int i = 0; i < 4; i++)
		{
			// The lines below use this hitbox's parent, the Corpse object, so the path needs both
			// parts.
			GameObject ground = Obj("Corpse" + i + "/GroundHitbox", null, typeof(BoxCollider2D), typeof(Rigidbody2D));
			ground.layer = LayerMask.NameToLayer("Corpse");
			ground.tag = "Corpse";
			// Kinematic, so gravity and forces do not move it.
			ground.GetComponent<Rigidbody2D>().isKinematic = true;
			Obj("Shadow", ground.transform, typeof(SpriteRenderer));
			Obj("FallDetectionZone", ground.transform, typeof(BoxCollider2D), typeof(FallDetectionZone));
			Obj("Body", ground.transform.parent, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(Corpse)).GetComponent<Rigidbody2D>().isKinematic = true;
			// All corpses sit at x 26, between Boss7's arena zone at 24 and his checkpoint at 28.
			// Their y values are −2, −2.9, −3.8 and −4.7.
			ground.transform.parent.position = new Vector3(26f, -2f - 0.9f * i, 0f); // across the lanes
		}
		Boss<Boss7>(32f, AI.Type.BOSS7, 10, b => { b.end_cinematic = LevelEnd(); b.stun_range = 2f; }); // his roar fears who stands at his back
	}

	// Boss8 at his table above the arena: he calls on the phone, comes down to the ladder his helicopter hangs, and is struck only
	// in the air
	static void Boss8()
	{
		Vector3 at = new Vector3(26f, -3f, 0f); // before his table
		// The ladder is at (30, −1), 4 to the right of at and 2 above it.
		GameObject ladder = Piece("Ladder", at.x + 4f, at.y + 2f, typeof(SpriteRenderer), typeof(AnimatedSprite)), helicopter = Obj("Helicopter", null, typeof(SpriteRenderer), typeof(AudioManager), typeof(AnimatedSprite));
		CinematicDialog[] calls = new CinematicDialog[3]; // a call before each descent: his life is one more than his calls
		for (int i = 0; i < calls.Length; i++)
		{
			calls[i] = Obj("Call", null, typeof(CinematicDialog)).GetComponent<CinematicDialog>();
			calls[i].duration = 10f;
			calls[i].wait_players = false;
		}
		Boss8 boss = Boss<Boss8>(30f, AI.Type.BOSS8, calls.Length + 1, b =>
		{
			b.ladder_sprite = ladder.GetComponent<AnimatedSprite>();
			b.helicopter = helicopter.GetComponent<AnimatedSprite>();
			b.ladder_height = 2f; b.ladder_min_x = 1f; b.ladder_max_x = 1.5f; b.ladder_down_speed = b.ladder_up_speed = 20f; b.time_before_escape = 100f;
			b.wait_before_call = b.wait_before_ladder = b.wait_before_move = new Vector2(0.1f, 0.1f);
			// The table is at (30, 0) and its front at (30, −3).
			b.table_position = at + new Vector3(4f, 3f, 0f);
			b.table_front_position = at + new Vector3(4f, 0f, 0f);
			b.dialogs = calls;
			b.end_cinematic = LevelEnd();
		});
		// This moves the object he hangs under from (30, −2) up to the table at (30, 0). The x
		// does not change, so his arena stays at 26 and 22.
		boss.transform.parent.position = boss.table_position;
	}

	// Nekro, who teleports, blows his wind and his bubbles, and has the players' ghosts come (his spawner); breathless, a blow kills him
	static void Nekro()
	{
		Vector3 at = new Vector3(26f, -2.8f, 0f); // where the players meet him
		GameObject bubble = Prefab("Bubble");
		foreach (Type type in new[] { typeof(SpriteRenderer), typeof(BossBubble) }) bubble.AddComponent(type);
		Obj("Shadow", bubble.transform);
		bubble.AddComponent<BoxCollider2D>().isTrigger = true;
		BossNPCSpawner spawner = Obj("Spawner", null, typeof(BossNPCSpawner)).GetComponent<BossNPCSpawner>();
		spawner.start_spawn_timer = 0.1f;
		spawner.spawn_delay_player_1 = 100f;
		// Equal ends, so every ghost appears at (23, −2.8).
		spawner.scene_zone_x = new Vector2(at.x - 3f, at.x - 3f);
		spawner.scene_zone_y = new Vector2(at.y, at.y);
		// One prefab sits under all four names, so the GhostSpawn added below is on each of them.
		spawner.sergei_spawn = spawner.ivan_spawn = spawner.natasha_spawn = spawner.boris_spawn = Prefab("Ghost");
		spawner.sergei_spawn.AddComponent<GhostSpawn>();
		spawner.sergei_prefab = spawner.ivan_prefab = spawner.natasha_prefab = spawner.boris_prefab = Character("GhostPlayer", typeof(Enemy), global::Character.Name.IA_DEFAULT, "Enemy");
		// the side of his force field that closes the arena behind the players: it throws back into it who walks out
		PunchSide side = Piece("ForceFieldSide", 16f, 0f, typeof(PunchSide)).GetComponent<PunchSide>();
		Across(side.gameObject, 0.5f);
		side.damage = 2f;
		side.ejection = new Vector2(8f, 4f);
		GameObject bad = Hidden(Obj("BadEnd", null));
		// Single throws unless exactly one root is named CinematicEnd. Unlike LevelEnd, this does
		// not hide it.
		GameObject good = roots.Single(r => r.name == "CinematicEnd"); // the game's end, in the scene (his death launches it): the credits roll
		good.GetComponent<CinematicEnd>().credits = Credits(null);
		// His arena is at 26 with its zone at 22, ahead of the side at 16. The spawner and the
		// side stay hidden until that zone fires.
		Boss<BossNekro>(30f, AI.Type.BOSS_FINAL, 6, b =>
		{
			b.wait_before_teleport = true;
			b.attacks_random = new Vector3(0f, 0f, -1f); // the force field first
			b.force_field_duration = 0.5f;
			b.force_field_wind_force = 1f;
			// He teleports within x 28 to 32 and y −2.8 to −1.8.
			b.teleport_x_interval = new Vector2(at.x + 2f, at.x + 6f);
			b.teleport_y_interval = new Vector2(at.y, at.y + 1f);
			b.wave_bubble = bubble;
			b.end_bad_cinematic = bad;
			b.end_good_cinematic = good;
			b.spawner = spawner;
		}, Hidden(spawner.gameObject), Hidden(side.gameObject));
	}

	// Nekro's mouth, whose arena is the scene's start (its code places it around x 0): it comes from a side, sucks in the players
	// and the npcs it brings, is hurt by an npc it swallows, and dying kills the enemies still standing as it leaves
	static void Mouth()
	{
		GameObject g = Obj("BossMouth", null, typeof(SpriteRenderer), typeof(Animator), typeof(AudioManager), typeof(PolygonCollider2D));
		// 4 wide and 5 high, from its base up.
		g.GetComponent<PolygonCollider2D>().points = new[] { new Vector2(-2f, 0f), new Vector2(2f, 0f), new Vector2(2f, 5f), new Vector2(-2f, 5f) };
		BossMouth mouth = Fill(g.AddComponent<BossMouth>(), 0, false);
		mouth.life = 1f;
		mouth.npc_ejected_damage = 1f;
		mouth.nb_npc_per_player = 1;
		mouth.suction_pause_time = 0.5f;
		mouth.suction_time = 6f;
		mouth.suction_appearance_speed = mouth.suction_disappearance_speed = 20f;
		mouth.suction_center_distance_stop = 6f;
		mouth.characters_max_speed = 10f;
		mouth.characters_acceleration_speed = mouth.characters_deceleration_speed = mouth.characters_ground_friction = 1f;
		// One prefab sits under all four names.
		mouth.npc_sergei_prefab = mouth.npc_ivan_prefab = mouth.npc_natasha_prefab = mouth.npc_boris_prefab = Character("Npc", typeof(Enemy), global::Character.Name.IA_DEFAULT, "Enemy");
	}

	// Nekro's legs, shown by the zone of their arena: a leg falls where its target shows under a player, pins him, stands, and
	// broken by the players' blows they open the way to the level's end
	static void Legs()
	{
		BossLegs legs = Obj("BossLegs", null, typeof(BossLegs)).GetComponent<BossLegs>();
		legs.time_between_legs = legs.time_after_last_leg_fall = 2f;
		legs.leech_groups_to_activate = new GameObject[0];
		legs.end_checkpoint = LevelEnd();
		GameObject g = Obj("Leg", legs.transform, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Animator), typeof(AudioManager));
		g.tag = "Destructible";
		g.layer = LayerMask.NameToLayer("Destructible");
		Obj("Death", g.transform, typeof(ParticleSystem));
		BossLeg leg = Fill(g.AddComponent<BossLeg>(), 0, false);
		// The target has no parent, so it does not move with the leg.
		leg.target_animation = Obj("Target", null, typeof(SpriteRenderer), typeof(AnimatedSprite)).GetComponent<AnimatedSprite>();
		leg.life = 2f;
		leg.fall_speed = 20f;
		leg.smash_damage = 3f;
		leg.stay_time = 3f;
		leg.smash_collider = new Vector2(2f, 2f);
		leg.wait_before_smash_time = 0.5f;
		// A plain Zone, unlike Show, also sends "Activate"; these legs have no arena checkpoint.
		Zone("Arena", 22f, Hidden(legs.gameObject));
	}

	// Boss8's helicopter, shown by a zone: it flies to the window where the players stand and shoots through it, until a zone
	// farther on sends it "Activate" and it flies away
	static void Helicopter()
	{
		Vector3 at = new Vector3(22f, -2.8f, 0f); // before the window
		// The window is at (24, −2.8), a 4 by 4 trigger.
		HelicopterDetector window = Fill(Piece("Window", at.x + 2f, at.y, typeof(SpriteRenderer), typeof(AudioSource), typeof(BoxCollider2D), typeof(HelicopterDetector)).GetComponent<HelicopterDetector>());
		window.GetComponent<BoxCollider2D>().isTrigger = true;
		window.GetComponent<BoxCollider2D>().size = new Vector2(4f, 4f);
		window.ground_life = 1;
		GameObject g = Piece("Helicopter", at.x, at.y, typeof(Animator), typeof(AudioSource), typeof(AudioManager), typeof(Rigidbody2D));
		// No gravity, so it does not fall.
		g.GetComponent<Rigidbody2D>().gravityScale = 0f;
		global::Helicopter helicopter = g.AddComponent<global::Helicopter>();
		// At (20, −0.8), 2 to the left of at and 2 above it.
		helicopter.first_point = Piece("FirstPoint", at.x - 2f, at.y + 2f);
		Fill(helicopter);
		helicopter.loop_clip.gameObject.AddComponent<AudioSource>();
		helicopter.shoot_points = new[] { window };
		helicopter.speed = 20f;
		helicopter.shoot_time = 1f;
		helicopter.shoot_duration = 2f;
		helicopter.damage = 2f;
		Show("Helicopter", 20f, g);
		// At 32, past the show zone at 20. A plain Zone also sends "Activate", which sends the
		// helicopter away.
		Zone("Away", 32f, g);
	}

	// The prison's wall, whose arena is the scene's start (its code places it around x 0): it closes in on the players and brings
	// the prisoners they throw at it; broken, it retreats, kills the enemies left, and its end checkpoint frees the camera
	static void Wall()
	{
		GameObject g = Piece("BossWall", 4f, 0f, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(AudioManager), typeof(BossWall)); // short of the checkpoint, which it would trigger
		// No gravity, so the wall does not fall.
		g.GetComponent<Rigidbody2D>().gravityScale = 0f;
		g.GetComponent<BoxCollider2D>().size = new Vector2(2f, 20f);
		BossWall wall = g.GetComponent<BossWall>();
		wall.life = wall.damage_taken_by_fall = wall.damage_taken_by_ejection = wall.damage = 1f;
		wall.dir = -1;
		wall.speed = 0.5f;
		wall.speed_coeff = 1f;
		wall.end_speed_coeff = 40f;
		wall.start_spawn_timer = 2f;
		wall.spawn_delay_player_1 = wall.spawn_delay_player_2 = wall.spawn_delay_player_3 = wall.spawn_delay_player_4 = 8f;
		// Equal ends, so every prisoner appears at y −2.8.
		wall.spawn_y_range = new Vector2(-2.8f, -2.8f);
		// One prefab sits under all four names, so the GhostSpawn added below is on each of them.
		wall.sergei_spawn = wall.ivan_spawn = wall.natasha_spawn = wall.boris_spawn = Prefab("Prisoner");
		wall.sergei_spawn.AddComponent<GhostSpawn>();
		wall.sergei_prefab = wall.ivan_prefab = wall.natasha_prefab = wall.boris_prefab = Thug();
		GameObject end = Obj("EndCheckpoint", null, typeof(CameraCheckpoint));
		Across(end, 40f);
		Fill(end.GetComponent<CameraCheckpoint>(), 0, false).do_lock = false;
		wall.end_checkpoint = Hidden(end);
	}
}
