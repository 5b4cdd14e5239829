// The story scenes' own pieces, in the scenes whose code or names show them (a chapter's last scene holds its boss, Bosses.cs):
// set-pieces, breakable props, leeches, the victim, trigger and atmosphere pieces, each where a player walking on meets it
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void Pieces(string name)
	{
		// the players' life, of the inspector's kind: more than the 10 a trap takes from a player at full life
		foreach (GameObject p in roots.First(r => r.name == "_Game").GetComponent<GameManager>().player_prefabs) p.GetComponentInChildren<Player>().life = 20;
		switch (name)
		{
			case "Level 1-1": Dialog(4f); break;
			case "Level 1-2": Leeches(10f); break; // AINT_NO_CHEESE: no player bitten in 1-2
			case "Level 2-1": Atmosphere(1f); break;
			case "Level 2-2": Crate(3f); Safe(4.5f); Camp(); break;
			case "Level 3-2": Dealer(7f); break;
			case "Level 3-3": Floor(1f); Victim(4f); Decors(); break;
			case "Level 4-1": TrainSlowing(); Van(3f); break;
			case "Level 4-2": Landscape(4f); Talkie(9f); Conductor(20f); break; // RADIO_SILENCE: no reinforcements called in 4-2
			case "Level 4-3": BackgroundTrain(2f); break; // WAR_NEVER_CHANGES: no player hit by a grenade in 4-3
			case "Level 5-1": Girder(3f); break;
			case "Level 5-2": Ball(3f); break;
			case "Level 6-1": Motorbike(1f); break; // KING_OF_THE_ROAD: no player hit by the motorbike in 6-1
			case "Level 6-2": Riot(2f); break; // THE_CLEANER: the CRS wall broken through in 6-2
			case "Level 7-2": Door(-3f, 1f); Trap(2f); Words(); break;
			case "Level 7-4": DeliriumEnd(); break;
			case "Level 8-3": roots.First(r => r.name == "_Game").GetComponent<GameManager>().level_poison_delay = 60; break; // the poison hurts the players after a minute
		}
	}

	// A root piece at (x, y) with these components
	static GameObject Piece(string name, float x, float y, params Type[] types)
	{
		GameObject g = Obj(name, null, types);
		g.transform.position = new Vector3(x, y, 0f);
		return g;
	}

	// The level's first camera checkpoint (Scenes.Level's), whose wave brings its thug
	static CameraCheckpoint FirstCheckpoint() { return roots.First(r => r.name == "Checkpoints").transform.Find("CameraCheckpoint0").GetComponent<CameraCheckpoint>(); }

	// A root of the scene left inactive when it is built: the game's code activates it
	static GameObject Hidden(GameObject root) { roots.Remove(root); return root; }

	// A line of dialogue, hidden until the game's code launches it: its text, one the language holds
	static CinematicDialog Line(string name)
	{
		GameObject line = Hidden(Obj(name, null, typeof(CinematicDialog)));
		Obj("Text", line.transform, typeof(Text));
		line.GetComponent<CinematicDialog>().key = "LOADING";
		return line.GetComponent<CinematicDialog>();
	}

	// A live copy of the prefab's parts under a new object of its name at "at" (under parent, or a root of the scene being built)
	static GameObject Placed(GameObject prefab, Transform parent, Vector3 at)
	{
		GameObject g = Obj(prefab.name, parent);
		g.transform.position = at;
		prefab.SetActive(false);
		GameObject copy = UnityEngine.Object.Instantiate(prefab);
		prefab.SetActive(true);
		foreach (Transform part in copy.transform.Cast<Transform>().ToArray()) part.SetParent(g.transform, false); // the empty copy, inactive, goes with its scene
		return g;
	}

	// The sewer's leeches: a wave of them at x runs along the ground towards the players once they walk in 8 before it
	static void Leeches(float x)
	{
		GameObject leech = Prefab("Leech");
		foreach (Type t in new[] { typeof(Animator), typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(AudioManager), typeof(Leech) }) leech.AddComponent(t);
		leech.GetComponent<Rigidbody2D>().isKinematic = true;
		GameObject wave = Piece("LeechWaveSpawn", x, -2.8f, typeof(LeechWaveSpawn));
		LeechWaveSpawn spawn = wave.GetComponent<LeechWaveSpawn>();
		spawn.leech_prefab = leech;
		spawn.spawn_height = 0.1f; // along the players' lane
		Hidden(wave);
		Zone("LeechZone", x - 8f, wave);
	}

	// A breakable prop: its blows' layer and tag, and what its Fill gives it
	static Destructible Prop(string name, float x, Transform parent = null)
	{
		GameObject prop = Obj(name, parent, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(AudioManager));
		prop.transform.position = new Vector3(x, -2.8f, 0f);
		prop.tag = "Destructible"; prop.layer = LayerMask.NameToLayer("Destructible"); // struck by the players' blows
		Obj("SpawnPoint", prop.transform);
		return Fill(prop.AddComponent<Destructible>(), 0, false);
	}

	// A crate on the way: broken by blows, it drops its bottle
	static void Crate(float x)
	{
		GameObject bottle = Weapon("Bottle", global::Soundbank.Category.BOTTLE);
		Destructible crate = Prop("Crate", x);
		crate.life = 2f;
		crate.collectibles = new[] { bottle };
	}

	// The thug of the first checkpoint's wave keeps his post ahead: he camps there, coming back to it when driven off
	static void Camp()
	{
		FirstCheckpoint().GetComponentInChildren<SpawnPoint>(true).ai_behavior = AI.BehaviorState.CAMP;
	}

	// A safe that only a weapon's blows break
	static void Safe(float x)
	{
		Destructible safe = Prop("Safe", x);
		safe.damaged_by_weapon_only = true;
		safe.life = 3f;
	}

	// The train coming into the station from the left once the players walk in: past x=2 it brakes to its stop, which it sounds
	static void TrainSlowing()
	{
		GameObject train = Piece("Train", -20f, 0f, typeof(AudioSource));
		train.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("Blank/Stop");
		TrainSlowDown slow = train.AddComponent<TrainSlowDown>();
		slow.start_speed = 10f; slow.deceleration = 5f; slow.deceleration_start_x = 2f; slow.min_speed = 1f; slow.end_x = 12f;
		Hidden(train);
		Zone("TrainZone", 0f, train);
	}

	// A van in the street that drives to its point 4 on and back once the players walk in 2 before it
	static void Van(float x)
	{
		GameObject van = Piece("Van", x, 0f, typeof(MovableDecor));
		Obj("Point", van.transform).transform.position = new Vector3(x + 4f, 0f, 0f);
		van.GetComponent<MovableDecor>().move_automatic_time = 1f;
		Zone("VanZone", x - 2f, van);
	}

	// A girder swinging across the players' lane: it knocks down who walks into it, past it and short of the checkpoint at 6
	static void Girder(float x)
	{
		GameObject girder = Piece("Girder", x, -2.8f, typeof(BoxCollider2D), typeof(StrikerDecor));
		girder.GetComponent<BoxCollider2D>().isTrigger = true;
		girder.GetComponent<StrikerDecor>().ejection = new Vector2(2f, 3f);
	}

	// The dealer at x shooting from behind his barricade at the players in his sights, once they walk in 5 before him
	static void Dealer(float x)
	{
		GameObject dealer = Piece("Dealer", x, -2.8f, typeof(Animator), typeof(AudioManager), typeof(BoxCollider2D));
		dealer.GetComponent<BoxCollider2D>().isTrigger = true; dealer.GetComponent<BoxCollider2D>().size = new Vector2(12f, 4f); // his sights
		Destructible barricade = Prop("Barricade", x - 1.5f, dealer.transform);
		barricade.life = 2f;
		barricade.GetComponent<AudioManager>().category = global::Soundbank.Category.BARRICADE; // its hit and break sounds
		dealer.AddComponent<DealerBarricade>().damage = 1f;
		Zone("DealerZone", x - 5f, dealer);
	}

	// The landscape passing the train's windows: its trees scroll by until the train stops at the zone at x, then its end cinematic
	static void Landscape(float x)
	{
		GameObject landscape = Piece("Twilight", 0f, 0f);
		Twilight twilight = landscape.AddComponent<Twilight>();
		twilight.layer1 = Obj("Layer1", landscape.transform).transform;
		twilight.layer2 = Obj("Layer2/Tree", landscape.transform, typeof(SpriteRenderer)).transform.parent;
		twilight.layer2_speed = new Vector2(4f, 4f); twilight.speed_end_deceleration = 1f; twilight.deceleration_end_duration = 1f;
		twilight.end_cinematic = Obj("TwilightEnd", null);
		Hidden(twilight.end_cinematic);
		Zone("TwilightZone", x, landscape);
	}

	// The soldiers' talkie lying at x: the wave's soldier, who can take a weapon, fetches it and calls reinforcements, whose call the players wait out
	static void Talkie(float x)
	{
		FirstCheckpoint().GetComponentInChildren<SpawnPoint>(true).can_take_weapon = true;
		MissionTalkie mission = Piece("MissionTalkie", x, -2.8f, typeof(MissionTalkie)).GetComponent<MissionTalkie>();
		mission.talkie_script = Placed(Weapon("Talkie"), null, new Vector3(x, -2.8f, 0f)).GetComponentInChildren<Weapon>(true);
		mission.cinematic = Obj("ReinforcementsCall", null, typeof(CinematicDialog)).GetComponent<CinematicDialog>();
		Hidden(mission.cinematic.gameObject);
	}

	// The train's conductor, brought by the wave of a second camera checkpoint at x: he gasses the players before him
	static void Conductor(float x)
	{
		Enemy conductor = Checkpoint(1, x, AI.Type.CONDUCTOR).enemy_prefab.GetComponentInChildren<Enemy>();
		conductor.gas_duration = 2f; conductor.gas_range = new Vector2(2f, 0.5f); conductor.can_dash = false; // his gas instead of a charge
	}

	// A train passing behind the platform when the players walk in at x, then coming back with its grenadier throwing grenades, and leaving
	static void BackgroundTrain(float x)
	{
		GameObject train = Piece("BackgroundTrain", -12f, 0f);
		TrainBackground tb = train.AddComponent<TrainBackground>();
		tb.train = Obj("Wagon", train.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		tb.left_to_right_speed = 20f; tb.right_to_left_speed = 6f; tb.time_before_coming_back = 1f;
		Grenadier g = Obj("Grenadier", train.transform, typeof(SpriteRenderer), typeof(Animator), typeof(Grenadier)).GetComponent<Grenadier>();
		g.grenade_prefab = Explosive("Grenade", global::Weapon.Type.EXPLOSIVE, global::Soundbank.Category.GRENADE, 2f);
		g.throw_delay = 0.5f; g.throw_force = new Vector2(-2f, 6f); g.fall_y_position = -2.8f; // falling on the players' lane
		Zone("BackgroundTrainZone", x, train);
	}

	// The motorbike that rides in from the left, its burning and exploding hidden, once the players walk in at x
	static void Motorbike(float x)
	{
		GameObject bike = Piece("Moto", x - 7f, -2.8f, typeof(SpriteRenderer), typeof(AudioSource), typeof(AudioManager), typeof(BoxCollider2D), typeof(Moto));
		bike.GetComponent<BoxCollider2D>().isTrigger = true;
		Moto moto = Fill(bike.GetComponent<Moto>());
		foreach (GameObject sprite in new[] { moto.blink, moto.explosion }) Obj(sprite.name, bike.transform, typeof(SpriteRenderer), typeof(AnimatedSprite)).SetActive(false);
		Obj("Shadow", Obj(moto.slide_sprite.name, bike.transform, typeof(SpriteRenderer)).transform, typeof(SpriteRenderer));
		moto.start_dir = 1; moto.speed = 10f; moto.start_x_decal = 12f; moto.pause_delay = 2f; moto.ejection = new Vector2(6f, 4f);
		Hidden(bike);
		Zone("MotoZone", x, bike);
	}

	// The riot: a wall of CRS in two columns ahead of the zone at x, pushing the scrolling camera back and throwing their grenades,
	// teargas, flashbangs and molotovs until the players break through one of them; at its end (a camera checkpoint) the wall stops and
	// fights in the smoke; the first checkpoint's wave beaten, the allies charge and the smoke clears, and the charge's end (a camera
	// checkpoint across the screen) sends the riot on
	static void Riot(float x)
	{
		RiotManager riot = Piece("RiotManager", 0f, 0f, typeof(RiotManager)).GetComponent<RiotManager>();
		GameObject crs = Character("CRS", typeof(Enemy), global::Character.Name.IA_DEFAULT, "Enemy");
		Enemy cop = crs.GetComponentInChildren<Enemy>();
		cop.ai_type = AI.Type.THUG; cop.ai_behavior_type = AI.BehaviorState.PASSIVE; cop.life = 5;
		cop.dir_x = -1; cop.transform.localScale = new Vector3(-1f, 1f, 1f); // the wall faces the players
		cop.weapon_object = Weapon("Truncheon"); // his own; what the riot hands him (DoSpecial) he throws in its stead
		riot.crs_prefab = crs;
		riot.ally_prefab = Character("Ally", typeof(Enemy), global::Character.Name.IA_DEFAULT, "Ally");
		riot.ally_materials = new[] { Resources.Load<Material>("Blank/Ally") };
		riot.gray_character_material = Resources.Load<Material>("Blank/Gray"); riot.default_mat = Resources.Load<Material>("Blank/Default"); // in the smoke
		riot.camera_following = roots.First(r => r.name == "CameraRig").GetComponent<CameraFollowing>();
		riot.weapon_probabilities = new Vector3(0.75f, 0.5f, 0.25f); // each of the four as likely
		riot.crs_min_x = -20f; riot.crs_to_kill = 3; riot.crs_wall_speed = -1f; riot.weapon_throw_delay = 2f; riot.weapon_throw_security = 2f;
		riot.grenade_prefab = Explosive("RiotGrenade", global::Weapon.Type.EXPLOSIVE, global::Soundbank.Category.GRENADE, 2f);
		riot.teargas_prefab = Explosive("Teargas", global::Weapon.Type.SMOKE, global::Soundbank.Category.TEAR_GAS, 2f);
		riot.smoke_prefab = Explosive("Smoke", global::Weapon.Type.SMOKE, global::Soundbank.Category.SMOKE, 1f, 4f, 0f);
		riot.flashbang_prefab = Explosive("Flashbang", global::Weapon.Type.FLASHBANG, global::Soundbank.Category.FLASHBANG, 0f);
		riot.molotov_prefab = Explosive("Molotov", global::Weapon.Type.MOLOTOV, global::Soundbank.Category.MOLOTOV, 0f);
		global::Weapon molotov = riot.molotov_prefab.GetComponentInChildren<global::Weapon>();
		molotov.fire_duration = 3f; molotov.damage_fire = 1f; // who it falls on burns
		foreach (GameObject thrown in new[] { riot.grenade_prefab, riot.teargas_prefab, riot.flashbang_prefab, riot.molotov_prefab })
			thrown.transform.Find("Body").GetComponent<Rigidbody2D>().gravityScale = 5f; // thrown over the wall, they fall on the screen
		riot.smoke_effect = Hidden(Obj("SmokeEffect", null, typeof(ParticleSystem)));
		riot.camera_checkpoint_end_crs_wall = RiotCheckpoint("EndWall", riot);
		riot.camera_checkpoint_end_crs_charge = RiotCheckpoint("EndCharge", riot, riot);
		CameraCheckpoint first = FirstCheckpoint();
		first.wait_death = true;
		first.active_objects = new[] { riot.gameObject, riot.gameObject };
		riot.second_forced_scrolling_speed = 2f; riot.second_forced_scrolling_max_x = 20f; riot.army_checkpoints = new GameObject[0];
		riot.leader_mid = Obj("Leader", null).transform;
		riot.smoke_background = Obj("Smoke", null, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		GameObject[] columns = new GameObject[2];
		for (int i = 0; i < 2; i++)
		{
			columns[i] = Piece("Column" + i, x + 6f + i, -2.8f);
			Placed(crs, columns[i].transform, columns[i].transform.position);
		}
		riot.first_column_start = columns[0];
		riot.second_column_start = columns[1];
		Zone("RiotZone", x, riot.gameObject);
	}

	// A camera checkpoint of the riot across the screen, hidden until its code places and shows it where the camera is: it sends the
	// riot "Activate" once for each time listed
	static GameObject RiotCheckpoint(string name, params RiotManager[] activate)
	{
		GameObject checkpoint = Hidden(Obj(name, null, typeof(CameraCheckpoint)));
		Across(checkpoint, 19.2f);
		Fill(checkpoint.GetComponent<CameraCheckpoint>(), 0, false).active_objects = activate.Select(r => r.gameObject).ToArray();
		return checkpoint;
	}

	// Level 1-1's first words, spoken by a radio, at x where the camera has moved on: the players wait them out; at their end a lone player may
	// inject (his Life hint), as one who joins then may
	static void Dialog(float x)
	{
		CinematicDialog talk = Line("FirstWords");
		talk.launch_on_start = true;
		talk.speaker = Piece("Radio", x + 3f, -1f, typeof(SpriteRenderer), typeof(Animator), typeof(Speaker));
		Fill(talk.speaker.GetComponent<Speaker>());
		Zone("FirstWordsZone", x, talk.gameObject);
	}

	// The street's atmosphere: a blinking neon, a danger light, a fading fog, a background in parallax with a building, and the
	// ambience's loops, the second of which the players start at x
	static void Atmosphere(float x)
	{
		BlinkingLight neon = Piece("Neon", 2f, 1f, typeof(Light), typeof(BlinkingLight)).GetComponent<BlinkingLight>();
		neon.intensity_interval = new Vector2(0.2f, 1f);
		neon.range_interval = new Vector2(1f, 3f);
		neon.time_on_interval = new Vector2(0.1f, 0.1f);
		neon.time_off_interval = new Vector2(0.5f, 0.5f);
		Piece("Alarm", 8f, 1f, typeof(Light), typeof(DangerLight)).GetComponent<Light>().range = 0.6f;
		SpriteRenderer fog = Piece("Fog", 0f, -1f, typeof(SpriteRenderer), typeof(FadingSprite)).GetComponent<SpriteRenderer>();
		fog.color = new Color(1f, 1f, 1f, 0.2f);
		FadingSprite fading = fog.GetComponent<FadingSprite>();
		fading.opacity_max = 1f;
		fading.opacity_speed_random = new Vector2(1f, 1f);
		fading.timer_random = new Vector2(4f, 4f);
		Obj("Building", Piece("Background", 0f, 0f, typeof(Parallax)).transform, typeof(SpriteRenderer));
		roots.First(r => r.name == "Background").GetComponent<Parallax>().parallax_scale = 0.5f;
		AudioTriggerEvent ambience = Piece("Ambience", 0f, 0f, typeof(AudioTriggerEvent)).GetComponent<AudioTriggerEvent>();
		ambience.samples = new[] { Resources.Load<AudioClip>("Blank/Street"), Resources.Load<AudioClip>("Blank/Crowd") };
		foreach (AudioClip clip in ambience.samples) clip.length = 4f;
		ambience.start_sample_activate = new[] { 0 };
		GameObject zone = Obj("Crowd", ambience.transform, typeof(AudioTriggerCollider));
		zone.transform.position = new Vector3(x, 0f, 0f);
		Across(zone, 0.5f);
		Fill(zone.GetComponent<AudioTriggerCollider>()).activate_samples = new[] { 1 };
	}

	// A floor of slimy metal from x on: who walks on it steps on metal, his shadow in colour and his reflection shown
	static void Floor(float x)
	{
		GameObject floor = Piece("SlimyFloor", x, 0f, typeof(TriggerGround));
		Across(floor, 0.5f);
		TriggerGround ground = floor.GetComponent<TriggerGround>();
		ground.audio_category = global::Soundbank.Category.GROUND_METAL; ground.black_to_color = true; ground.activate_reflection = true;
	}

	// A victim standing at x, who answers each blow with a line until the last, a pipe lying before him
	static void Victim(float x)
	{
		Placed(Weapon("Pipe"), null, new Vector3(x - 2f, -2.8f, 0f));
		GameObject prefab = Character("Victim", typeof(global::Victim), global::Character.Name.IA_DEFAULT, "Neutral");
		global::Victim victim = Placed(prefab, null, new Vector3(x, -2.8f, 0f)).GetComponentInChildren<global::Victim>(true);
		victim.ai_type = AI.Type.THUG; victim.ai_behavior_type = AI.BehaviorState.PASSIVE; victim.life = 3;
		victim.dialogs = new[] { Line("VictimLine0"), Line("VictimLine1") };
		foreach (CinematicDialog line in victim.dialogs) line.wait_players = false;
	}

	// The sprites of the decor, shown only as the camera comes near (SpriteManager): one by the start, one far on
	static void Decors()
	{
		Piece("SpriteManager", 0f, 0f, typeof(SpriteManager));
		foreach (float x in new[] { 8f, 40f }) Piece("Decor" + x, x, 2f, typeof(SpriteRenderer)).tag = "Decor";
	}

	// A punching ball hanging from its joint at x
	static void Ball(float x)
	{
		GameObject ball = Piece("PunchingBall", x, 0f);
		Obj("Joint", ball.transform).transform.position = new Vector3(x, 3f, 0f);
		Obj("GroundHitbox", ball.transform, typeof(BoxCollider2D)).transform.position = new Vector3(x, -2.8f, 0f);
		Obj("Ball", ball.transform, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(PunchingBall)).transform.position = new Vector3(x, 0f, 0f);
		ball.transform.Find("Ball").GetComponent<Rigidbody2D>().gravityScale = 0f;
	}

	// A door behind the players' start at x, open (inactive) until they walk on to the zone at zone_x, which shuts it
	static void Door(float x, float zone_x)
	{
		GameObject door = Piece("Door", x, 0f, typeof(SpriteRenderer));
		Hidden(door);
		Zone("DoorZone", zone_x, door);
	}

	// A trap across the level at x: it takes 10 from each player who walks in at full life, once
	static void Trap(float x)
	{
		Across(Piece("Trap", x, 0f, typeof(TriggerDamageCollider)), 0.5f);
	}

	// Level 7-4's end, launched by the camera checkpoint where the players start in their delirium: out of it, they walk off
	static void DeliriumEnd()
	{
		GameObject checkpoint = Piece("CameraCheckpointDelirium", 0f, 0f, typeof(CameraCheckpoint));
		Across(checkpoint, 20f); // the screen they start on
		Fill(checkpoint.GetComponent<CameraCheckpoint>(), 0, false).cinematic = LevelEnd();
	}

	// The words spoken as the players reach the first checkpoint: they wait them out, then its wave comes
	static void Words()
	{
		FirstCheckpoint().cinematic = Line("CheckpointWords").gameObject;
	}
}
