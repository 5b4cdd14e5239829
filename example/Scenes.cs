// The host's part: every scene the game loads (by its name's form) and the Resources prefabs it asks for by name, built in
// code from the game's real classes, with the objects, children and fields their code looks up. Art is blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Rewired;

public static partial class Scenes
{
	static readonly List<GameObject> roots = new List<GameObject>();

	public static void Register()
	{
		Host.RegisterScene("Menu", () => Build(Menu));
		Host.RegisterScene("Loading", () => Build(Loading));
		Host.RegisterScene("Tutorial", () => Build(Tutorial));
		Host.RegisterScene("Level ", name => Build(() => Story(name)));
		Host.RegisterScene("Level 1-Intro", () => Build(Level1Intro));
		Host.RegisterScene("Survival ", () => Build(Survival));
		Host.RegisterScene("Versus ", () => Build(Versus));
		Host.RegisterScene("Challenge", () => Build(Challenge));
		Host.RegisterScene("EndScore", () => Build(EndScore));
		Host.RegisterResource("GlobalObject", GlobalObject);
		Host.RegisterResource("Soundbank", Soundbank);
		Host.RegisterResource("PlayerUI", PlayerUI);
		Host.RegisterResource("BloodEmitter", BloodEmitter);
		// the limbs and trunk an explosion scatters, and the dust of a body smashed on the ground
		foreach (string part in new[] { "Hand", "Leg", "Body" }) Host.RegisterResource("Bodies/" + part + "Prefab", () => Weapon(part, global::Soundbank.Category.BODY_PART));
		Host.RegisterResource("GroundImpact", () => { GameObject dust = Prefab("GroundImpact"); dust.AddComponent<SpriteRenderer>(); dust.AddComponent<TempSprite>(); return dust; });
	}

	// One frame: the line holds the keys and Rewired actions held during it ("Player1:Punch Player1:Right Return"), and the pads
	// plugged in ("PlugPad": the next free id, given to the first player without a pad) or unplugged ("UnplugPad:n") as it starts
	public static void Step(string line)
	{
		foreach (string token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
		{
			int colon = token.IndexOf(':');
			if (token == "PlugPad") { Console.WriteLine("[Pad] " + ReInput.ConnectJoystick() + " plugged in"); continue; }
			if (token.StartsWith("UnplugPad:") && int.TryParse(token.Substring(colon + 1), out int pad)) { ReInput.DisconnectJoystick(pad); Console.WriteLine("[Pad] " + pad + " unplugged"); continue; }
			Rewired.Player player = colon < 0 ? null : ReInput.players.GetPlayer(token.Substring(0, colon));
			if (colon < 0 && Enum.TryParse(token, out KeyCode key) && Enum.IsDefined(key)) { Host.Press(key); continue; }
			if (player == null) { Console.WriteLine("Unknown word, ignored: " + token); continue; }
			switch (token.Substring(colon + 1))
			{
				case "Left": player.SetAxis("Horizontal", -1f); break;
				case "Right": player.SetAxis("Horizontal", 1f); break;
				case "Up": player.SetAxis("Vertical", 1f); break;
				case "Down": player.SetAxis("Vertical", -1f); break;
				default: player.Hold(token.Substring(colon + 1)); break;
			}
		}
		Host.Frame();
		Clips.Frame();
	}

	// A scene's objects all exist before the first Awake, as in a loaded scene
	public static void Build(Action build)
	{
		roots.Clear();
		build();
		foreach (GameObject root in roots.ToArray()) root.SetActive(true);
	}

	// the object at path under parent (made if missing, a new root made inactive until the scene is built), with these components
	public static GameObject Obj(string path, Transform parent, params Type[] types)
	{
		GameObject g = null;
		foreach (string name in path.Split('/'))
		{
			Transform t = parent == null ? null : parent.FindChild(name);
			if (t != null) { g = t.gameObject; parent = t; continue; }
			g = new GameObject(name);
			if (parent == null) { g.SetActive(false); roots.Add(g); }
			else g.transform.SetParent(parent, false);
			parent = g.transform;
		}
		foreach (Type type in types)
			if (!g.GetComponents<Component>().Any(c => type.IsInstanceOfType(c))) g.AddComponent(type);
		return g;
	}
	static GameObject Prefab(string name) { return Host.CreatePrefab(name); }
	static T Add<T>(GameObject g) where T : Component { return g.GetComponent<T>() ?? g.AddComponent<T>(); }
	static void Add(Type type, params GameObject[] objects) { foreach (GameObject g in objects) Obj(g.name, g.transform.parent, type); }

	// What a scene file gives a component: each null public field of a Component or GameObject type points at a child named
	// after it (with that component, itself filled), art gets a blank placeholder, strings "", arrays n of them (0 for plain values)
	public static T Fill<T>(T c, int n = 0, bool objects = true) where T : Component
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(c) != null) continue;
			Type t = f.FieldType, e = t.IsArray ? t.GetElementType() : null;
			bool make = objects && !f.IsDefined(typeof(HideInInspector));
			if (t == typeof(string)) f.SetValue(c, "");
			else if (e != null)
			{
				Array a = Array.CreateInstance(e, make && typeof(UnityEngine.Object).IsAssignableFrom(e) ? n : 0);
				for (int i = 0; i < a.Length; i++) a.SetValue(Make(c, f.Name + i, e, n), i);
				f.SetValue(c, a);
			}
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
			else if (make && typeof(UnityEngine.Object).IsAssignableFrom(t)) f.SetValue(c, Make(c, f.Name, t, n));
		}
		return c;
	}
	static UnityEngine.Object Make(Component owner, string name, Type t, int n)
	{
		if (t.IsAbstract) return null;
		if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t)) return Resources.Load("Blank/" + name, t);
		GameObject g = Obj(name, owner.transform, t == typeof(GameObject) || t == typeof(Transform) ? new Type[0] : new[] { t });
		if (t == typeof(GameObject)) return g;
		Component made = g.GetComponents<Component>().First(k => t.IsInstanceOfType(k));
		return made is MonoBehaviour && t.Assembly == typeof(GameManager).Assembly ? Fill(made, n) : made;
	}

	// the option rows ("..._panel"): their value and switch texts
	static void Options(Component c)
	{
		foreach (FieldInfo f in c.GetType().GetFields())
			if (f.Name.EndsWith("_panel") && f.GetValue(c) is GameObject g) { Obj("Value", g.transform, typeof(Text)); Obj("Switch", g.transform, typeof(Text)); }
	}

	// the Soundbank prefab: its mixer groups and snapshots are those of its master mixer
	static GameObject Soundbank()
	{
		global::Soundbank bank = Prefab("Soundbank").AddComponent<global::Soundbank>();
		bank.master = new AudioMixer();
		foreach (FieldInfo f in typeof(global::Soundbank).GetFields())
			if (f.FieldType == typeof(AudioMixerGroup)) f.SetValue(bank, new AudioMixerGroup(bank.master));
			else if (f.FieldType == typeof(AudioMixerSnapshot)) f.SetValue(bank, new AudioMixerSnapshot(bank.master));
		return Fill(bank, 1).gameObject;
	}

	// The camera rig of every scene: a parent that follows the players, the main camera that shakes and zooms
	static GameObject CameraRig()
	{
		GameObject cam = Obj("CameraRig/Main Camera", null, typeof(Camera), typeof(CameraShake), typeof(SunshaftEffect),
			typeof(UnityStandardAssets.ImageEffects.Blur), typeof(FisheyeEffect), typeof(GlitchEffect), typeof(UnityStandardAssets.ImageEffects.ColorCorrectionRamp),
			typeof(Colorful.Levels), typeof(Colorful.Grayscale), typeof(Colorful.RGBSplit), typeof(Colorful.Wiggle),
			typeof(Colorful.BrightnessContrastGamma), typeof(Colorful.AnalogTV), typeof(Colorful.LensDistortionBlur), typeof(CameraZoom));
		cam.tag = "MainCamera";
		cam.transform.localPosition = new Vector3(0f, 0f, -10f);
		Add<CameraFollowing>(cam.transform.parent.gameObject);
		Obj("Temp", cam.transform, typeof(Image));
		return cam;
	}

	// "_Game": the GameManager of the scene, its fade, and in a level its music
	static GameManager Game(bool music = false)
	{
		GameObject game = Obj("_Game", null, typeof(AudioSource), typeof(FadeInOut), typeof(GameManager));
		Obj("Fade", game.transform, typeof(Image));
		Fill(game.GetComponent<FadeInOut>());
		Add<Animator>(game.GetComponent<FadeInOut>().title_canvas_group.gameObject);
		Add<Image>(game.GetComponent<FadeInOut>().title_canvas_group.gameObject);
		Add<Animator>(game.GetComponent<FadeInOut>().survival_canvas_group.gameObject);
		GameManager manager = Fill(game.GetComponent<GameManager>(), 0, false);
		if (!music) return manager;
		manager.musics = new[] { Resources.Load<AudioClip>("Blank/LevelMusic") };
		manager.musics[0].length = 180f; // a music lasts minutes, a blank placeholder one second
		return manager;
	}

	public static void Menu()
	{
		CameraRig();
		Game();
		SplashScreen splash = Obj("SplashScreen", null, typeof(RawImage), typeof(AudioSource), typeof(CanvasGroup), typeof(SplashScreen)).GetComponent<SplashScreen>();
		splash.movies = new[] { Resources.Load<MovieTexture>("Splash") };
		splash.fades = new[] { 0.5f };
		splash.transition_speed = new[] { 1f };
		splash.end_speed = 2f;
		Fill(splash);

		GameObject m = Obj("Menu", null, typeof(Canvas), typeof(Animator), typeof(AudioManager), typeof(global::Menu));
		global::Menu menu = m.GetComponent<global::Menu>();
		menu.splash_screen = splash.gameObject;
		menu.game_modes = Enumerable.Range(0, 4).Select(i => Obj("Modes/Mode" + i, m.transform, typeof(RectTransform), typeof(Animator))).ToArray();
		menu.game_players = Enumerable.Range(0, 4).Select(i => Obj("Players/Player" + i, m.transform, typeof(Animator))).ToArray();
		foreach (GameObject p in menu.game_players)
		{
			foreach (string text in new[] { "PressA/PressAText", "PressY/PressYText", "Number", "Player/Name", "Player/ForceText", "Player/SpeedText",
				"Player/RangeText", "Player/JumpText", "Syringue/Name", "Syringue/Description", "Ready/Name" })
				Obj(text, p.transform, typeof(Text));
			foreach (string image in new[] { "PressA/Image", "Syringue/Sprite", "Ready/Syringue", "HaloOFF" }) Obj(image, p.transform, typeof(Image));
		}
		m.GetComponent<AudioManager>().category = global::Soundbank.Category.MENU;
		GameObject boards = Obj("Main/Modes/Leaderboards", m.transform, typeof(CanvasGroup));
		menu.text_leaderboard_story = Obj("Story", boards.transform, typeof(Text)).GetComponent<Text>();
		menu.text_leaderboard_survival = Obj("Survival", boards.transform, typeof(Text)).GetComponent<Text>();
		menu.credits = Credits(m.transform).gameObject;
		menu.achievement_positions = Enumerable.Range(0, 6).Select(i => new Vector2(600f * (i % 3 - 1), i < 3 ? 150f : -150f)).ToArray();
		Fill(menu, 12);
		Options(menu);
		Add<Image>(menu.row_image.gameObject); // the controls panel's row highlight
		// the achievements' list; an entry of each list
		Obj("List", menu.achievements.transform, typeof(RectTransform));
		foreach (string text in new[] { "Texts/Title", "Texts/Desc" }) Obj(text, menu.achievement_prefab.transform, typeof(Text));
		Obj("Image", menu.achievement_prefab.transform, typeof(Image));
		foreach (string text in new[] { "1Rank", "2Name", "3Score" }) Obj(text, menu.leaderboard_prefab.transform, typeof(Text));
		Obj("Background", menu.leaderboard_prefab.transform, typeof(Image));
		Add(typeof(RectTransform), menu.achievement_prefab, menu.leaderboard_prefab);
		GameObject[] page_arrows = { menu.leaderboards_left_arrow, menu.leaderboards_right_arrow, menu.leaderboards_top_arrow, menu.leaderboards_bottom_arrow,
			menu.achievements_left_arrow, menu.achievements_right_arrow };
		GameObject[] levels = menu.game_levels.Concat(menu.game_levels_versus).Concat(menu.game_levels_survival).Concat(menu.game_levels_challenge).ToArray();
		Add(typeof(Animator), levels.Concat(page_arrows).Concat(new[] { menu.start, menu.left_arrow, menu.right_arrow, menu.levels_left_arrow, menu.levels_right_arrow,
			menu.ready_panel.gameObject }).ToArray());
		Add(typeof(Image), levels.Concat(new[] { menu.levels_left_arrow, menu.levels_right_arrow, menu.difficulty_up_arrow, menu.difficulty_down_arrow }).ToArray());
		Add(typeof(CanvasGroup), page_arrows.Concat(new[] { menu.achievement_prefab, menu.mode_titles, menu.levels, menu.levels_story, menu.levels_versus, menu.levels_survival,
			menu.levels_challenge, menu.difficulty_panel, menu.players, menu.challenges, menu.party_selection, menu.options }).ToArray());
		Clips.Menu(menu);
	}

	public static void Loading()
	{
		Obj("Effects", Obj("LoadingCamera", null, typeof(Camera)).transform, typeof(Colorful.AnalogTV));
		GameLoader loader = Obj("_Loader", null, typeof(Animator), typeof(AudioSource), typeof(GameLoader)).GetComponent<GameLoader>();
		loader.images = Enumerable.Range(1, 10).Select(i => new GameLoader.KeySprite { key = "TIP_" + i }).ToArray();
		Fill(loader);
		Add<Animator>(loader.skip_panel.gameObject);
	}

	// The example's level: the camera, the game and its fighters, and a camera checkpoint whose wave brings a thug
	public static GameManager Level()
	{
		CameraRig();
		GameManager game = Game(true);
		game.player_prefabs = new[] { Character("Sergei", typeof(Player), global::Character.Name.SERGEI, "Player"), Character("Ivan", typeof(Player), global::Character.Name.IVAN, "Player"),
			Character("Natasha", typeof(Player), global::Character.Name.NATASHA, "Player"), Character("Boris", typeof(Player), global::Character.Name.BORIS, "Player") };
		GameObject pipe = Weapon("Pipe");
		foreach (GameObject p in game.player_prefabs) p.GetComponentInChildren<Player>().taunt_object = pipe;
		game.player_spawn_prefabs = Enumerable.Range(1, 4).Select(n => Prefab("PlayerSpawn" + n)).ToArray();
		Checkpoint(0, 6f);
		return game;
	}

	// The credits under parent: their canvas, title and three groups of texts
	static global::Credits Credits(Transform parent)
	{
		GameObject credits = Obj("Credits", parent, typeof(Canvas), typeof(Animator), typeof(AudioSource), typeof(CanvasGroup), typeof(global::Credits));
		foreach (GameObject g in Fill(credits.GetComponent<global::Credits>(), 3).groups)
			foreach (string text in new[] { "Main", "Desc/Text1", "Desc/Text2" }) Obj(text, g.transform, typeof(Text));
		return credits.GetComponent<global::Credits>();
	}

	// Trigger box across the level, w wide
	static void Across(GameObject g, float w)
	{
		BoxCollider2D box = Add<BoxCollider2D>(g);
		box.isTrigger = true;
		box.size = new Vector2(w, 20f);
	}

	// The thug of the waves
	static GameObject Thug() { return Character("Thug", typeof(Enemy), global::Character.Name.IA_DEFAULT, "Enemy"); }

	// "CameraCheckpoint{n}" under "Checkpoints" at x: a player reaching it saves it, it locks the camera there and its wave brings
	// a thug (or the enemy of this type) from 6 ahead; its spawn point
	static SpawnPoint Checkpoint(int n, float x, AI.Type type = AI.Type.THUG)
	{
		Transform parent = roots.FirstOrDefault(r => r.name == "Checkpoints")?.transform ?? Obj("Checkpoints", null).transform;
		GameObject checkpoint = Obj("CameraCheckpoint" + n, parent, typeof(CameraCheckpoint));
		checkpoint.transform.position = new Vector3(x, 0f, 0f);
		Across(checkpoint, 1f);
		Fill(checkpoint.GetComponent<CameraCheckpoint>(), 0, false).save_checkpoint = true;
		GameObject wave = Obj("SpawnCheckpoint", checkpoint.transform, typeof(SpawnCheckpoint));
		Across(wave, 20f);
		SpawnPoint spawn = Obj("SpawnPoint", wave.transform, typeof(SpawnPoint)).GetComponent<SpawnPoint>();
		spawn.transform.position = new Vector3(x + 6f, -2f, 0f);
		spawn.enemy_prefab = Thug();
		spawn.ai_type = type;
		spawn.ai_behavior = AI.BehaviorState.OFFENSIVE;
		spawn.life = 5;
		return spawn;
	}

	// A zone across the level at x that activates these objects when a player walks in
	static void Zone(string name, float x, params GameObject[] activate)
	{
		GameObject zone = Obj(name, null, typeof(TriggerCollider));
		zone.transform.position = new Vector3(x, 0f, 0f);
		Across(zone, 0.5f);
		Fill(zone.GetComponent<TriggerCollider>()).activate_objects = activate;
	}

	// The level's end at x: a CinematicEnd across it walks the players on to its point, the fade then ends the level
	static void End(float x)
	{
		GameObject end = Obj("CinematicEnd", null, typeof(CinematicEnd));
		end.transform.position = new Vector3(x, 0f, 0f);
		Across(end, 1f);
		Obj("Exit", end.transform).transform.position = new Vector3(x + 8f, -2.8f, 0f);
		Fill(end.GetComponent<CinematicEnd>(), 0, false);
	}

	// next_level, the scene's inspector value: the next scene of its chapter; after a chapter's last (IsLastSceneLevel) the next
	// chapter's first ("Level 1-Intro" for chapter 1); after the last chapter, and for the Tutorial and the modes, the menu
	static readonly int[] chapter_scenes = { 1, 3, 3, 4, 4, 5, 3, 4, 6 };
	static string Next(string scene)
	{
		int chapter = scene[6] - '0', n = scene[8] - '0';
		if (n < chapter_scenes[chapter]) return "Level " + chapter + "-" + (n + 1);
		return chapter == 8 ? "Menu" : chapter == 0 ? "Level 1-Intro" : "Level " + (chapter + 1) + "-1";
	}

	// "Level n-m": the example's level and its end; in "Level 1-1" and "Level 7-4" the fighters start at their spawn
	// ("Player{NAME}Spawn") instead of walking in
	static void Story(string name)
	{
		Level().next_level = Next(name);
		End(45f); // past where a body thrown from the checkpoint lands
		Boss(name);
		Pieces(name);
		if (name != "Level 1-1" && name != "Level 7-4") return;
		for (int i = 0; i < 4; i++) Obj("Player" + (global::Character.Name)i + "Spawn", null).transform.position = new Vector3(-4f + i, -2.8f + 0.2f * i, 0f);
	}

	// what the scene holds of its own: a chapter's last scene its boss (Bosses.cs), the others their set-pieces, props and atmosphere (Pieces.cs)
	static partial void Boss(string name);
	static partial void Pieces(string name);

	// "Level 1-Intro", loaded directly: the intro's clock (its speed, the inspector's) runs over the glitching camera until it ends or Start skips it
	static void Level1Intro()
	{
		CameraRig().AddComponent<Colorful.Glitch>();
		Game().next_level = "Level 1-1";
		global::Level1Intro intro = Fill(Obj("Intro", null, typeof(Animator), typeof(global::Level1Intro)).GetComponent<global::Level1Intro>(), 4);
		intro.animation_speed = 10f;
		intro.GetComponent<Animator>().enabled = false; // the intro turns it on at the first hour
	}

	// Activates that lead into each tutorial step 1..21 (Tutorial.Activate): a step that locks the input takes a second one that
	// unlocks it; 11 and 15 follow the validation of the step before by themselves, as 18 and 19 do, locked
	static readonly int[] tutorial_activates = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 0, 1, 1, 2, 0, 1, 2, 1, 1, 1, 1 };

	// "Tutorial": the example's level, the Tutorial and its lights, then for each step its camera checkpoint 25 further on (whose
	// wave Validate clears) and before it, out of reach of the camera locked on the one before and behind the players restarting
	// at it, the zones that Activate the step
	static void Tutorial()
	{
		GameManager game = Level();
		game.next_level = "Menu";
		global::Tutorial tutorial = Obj("Tutorial", null, typeof(AudioSource), typeof(global::Tutorial)).GetComponent<global::Tutorial>();
		tutorial.light_parent = Obj("Lights", tutorial.transform).transform;
		for (int step = 0; step <= 21; step++) Obj("Light" + step, tutorial.light_parent, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().enabled = false;
		for (int step = 1; step <= 21; step++)
		{
			float x = 6f + 25f * step;
			Checkpoint(step, x);
			for (int i = 0; i < tutorial_activates[step - 1]; i++) Zone("Step" + step, (step == 1 ? 1f : x - 14f) + 0.5f * i, tutorial.gameObject);
		}
		End(6f + 25f * 22);
	}

	// "Survival n": the example's level in survival mode, whose waves of thugs come from either side of the players' start
	static void Survival()
	{
		GameManager game = Level();
		game.survival_mode = true;
		game.next_level = "Menu";
		global::Survival survival = Fill(Obj("Survival", null, typeof(global::Survival)).GetComponent<global::Survival>(), 0, false);
		SurvivalSpawnPoint thugs = Obj("Thugs", survival.transform, typeof(SurvivalSpawnPoint)).GetComponent<SurvivalSpawnPoint>();
		thugs.enemy_prefab = Thug();
		thugs.ai_type = AI.Type.THUG;
		thugs.ai_behavior = AI.BehaviorState.OFFENSIVE;
		thugs.life = 5;
		survival.enemies_weak = new[] { thugs };
		survival.stages_random = new[] { new Vector2(1f, 1f) }; // the weak ones only
		survival.nb_enemies_per_stage = new[] { 2, 3, 4 };
		survival.left_pos = new Vector2(-23f, -2f);
		survival.right_pos = new Vector2(-1f, -2f);
		survival.time_before_next_wave = 3;
	}

	// "Versus n": the example's level in versus mode, with the players' spawns
	static void Versus()
	{
		GameManager game = Level();
		game.versus_mode = true;
		game.next_level = "Menu";
		global::Versus versus = Fill(Obj("Versus", null, typeof(global::Versus)).GetComponent<global::Versus>(), 4);
		for (int i = 0; i < 4; i++) versus.spawns[i].transform.position = new Vector3(-6f + 4f * i, -2.8f, 0f);
	}

	// "Challenge{n}": the example's level in challenge mode
	static void Challenge()
	{
		GameManager game = Level();
		game.challenge_mode = true;
		game.next_level = "Menu";
	}

	// "EndScore", loaded over a level that ends (boss, versus, survival): the score screen, a panel a player
	static void EndScore()
	{
		GameScore score = Obj("EndScore", null, typeof(Canvas), typeof(GameScore)).GetComponent<GameScore>();
		score.arena_unlockables = score.drug_unlockables = Enumerable.Range(0, 10).Select(i => Resources.Load<Sprite>("Blank/Unlock" + i)).ToArray();
		Fill(score, 4);
		score.score_speed = 2000; // points a second
		Add<Canvas>(score.canvas_group.gameObject);
		Add<AudioSource>(score.unlock_canvas_group.gameObject);
		foreach (CanvasGroup group in score.player_groups)
		{
			foreach (string text in new[] { "Name", "Num", "1_Kills/Label", "1_Kills/Value", "2_Combo/Label", "2_Combo/Value", "3_Time/Label", "3_Time/Value",
				"4_Score/Label", "4_Score/Value", "5_Total/Label", "5_Total/Value" })
				Obj(text, group.transform, typeof(Text));
			Obj("Character", group.transform, typeof(Animator));
			Obj("Medal", group.transform, typeof(Image), typeof(CanvasGroup));
			Obj("Spot", group.transform, typeof(Image));
		}
	}

	// A fighter: the root moves, "GroundHitbox" is its feet on the ground, "Body" the character itself
	public static GameObject Character(string name, Type type, Character.Name char_name, string tag)
	{
		GameObject root = Prefab(name);
		root.tag = "Character"; // what a thrown body or weapon hurts (FallDetectionZone)
		GameObject ground = Obj("GroundHitbox", root.transform, typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(SpringJoint2D));
		ground.tag = tag;
		ground.layer = LayerMask.NameToLayer("GroundHitbox");
		Obj("Collider", ground.transform, typeof(BoxCollider2D));
		FallZone(ground);
		Obj("SampleHitbox", ground.transform, typeof(BoxCollider2D)).layer = LayerMask.NameToLayer("SampleHitbox");
		Obj("Shadow", ground.transform, typeof(SpriteRenderer), typeof(ShadowMaker));
		GameObject body = Obj("Body", root.transform, typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(SpriteRenderer), typeof(Animator),
			typeof(AudioSource), typeof(AudioManager), typeof(PlayerHint), typeof(TrailEffect), type);
		ground.GetComponent<Rigidbody2D>().gravityScale = 0f;
		ground.GetComponent<SpringJoint2D>().distance = 0.005f;
		ground.GetComponent<SpringJoint2D>().connectedBody = body.GetComponent<Rigidbody2D>();
		foreach (string point in new[] { "ActionPoint", "ActionPointBlood", "ActionPointGrab" }) Obj(point, body.transform);
		body.transform.Find("ActionPointBlood").localPosition = Vector3.up * 2.5f; // the chest, where the blood spurts and a sniper aims
		Obj("Collider", body.transform, typeof(BoxCollider2D));
		PlayerHint hint = body.GetComponent<PlayerHint>();
		hint.bubble = Obj("Hint/Bubble", body.transform, typeof(RectTransform), typeof(CanvasGroup), typeof(Animator)).GetComponent<RectTransform>();
		Add<Canvas>(hint.bubble.parent.gameObject);
		Fill(hint);
		Add(typeof(Animator), hint.icon_left.gameObject, hint.icon_right.gameObject);
		Character fighter = Fill(body.GetComponent<Character>(), 0, false);
		fighter.char_name = char_name;
		fighter.jump_force = 8f; // a jump as high as a throw flies
		fighter.grab_punch_max = type == typeof(Player) || type == typeof(Enemy) ? 3 : 0; // blows while holding: the players and the thug
		fighter.can_punchground = type == typeof(Player); // the players punch a body on the ground (after a tackle, a throw down)
		fighter.grab_punch_cooldown = 1f; // a second between the blows of a hold: time for the one held to struggle free
		fighter.combo_air_cooldowns = new List<Vector3> { new Vector3(0f, 0.2f, 0f), new Vector3(0f, 0.2f, 0f) }; // a blow a jump, in the air
		// the combo's timing: 0.05 s at least between two presses, a combo kept 0.5 s after a blow, each blow locked 0.09 s (past its
		// clip's Punch event, at 0.05), a press in its end kept for when it ends
		fighter.combo_cooldowns = new Vector3(0.05f, 0.5f, 0.09f);
		fighter.ejection_punch_force = new Vector2(3f, 0f); // a punch pushes back along the ground
		return root;
	}

	// "FallDetectionZone" on the feet: the trigger by which a thrown body or weapon hurts whom it falls or flies into
	static void FallZone(GameObject ground)
	{
		Obj("FallDetectionZone", ground.transform, typeof(BoxCollider2D), typeof(FallDetectionZone)).GetComponent<BoxCollider2D>().isTrigger = true;
	}

	// A weapon lying on the ground: "GroundHitbox" on the Collectible layer, "Body" the weapon held at a hand's ActionPoint
	public static GameObject Weapon(string name, global::Soundbank.Category sounds = global::Soundbank.Category.CROWBAR)
	{
		GameObject root = Prefab(name);
		GameObject ground = Obj("GroundHitbox", root.transform, typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(SpringJoint2D));
		ground.tag = "Weapon";
		ground.layer = LayerMask.NameToLayer("Collectible");
		FallZone(ground);
		GameObject body = Obj("Body", root.transform, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(AudioSource), typeof(AudioManager), typeof(global::Weapon));
		Obj("ActionPoint", body.transform);
		ground.GetComponent<Rigidbody2D>().gravityScale = 0f;
		ground.GetComponent<SpringJoint2D>().connectedBody = body.GetComponent<Rigidbody2D>();
		body.GetComponent<AudioManager>().category = sounds;
		global::Weapon w = Fill(body.GetComponent<global::Weapon>(), 0, false);
		w.default_sprite = w.taken_sprite = body.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Blank/" + name);
		w.throw_speed = new Vector2(12f, 4f);
		w.life = 3f;
		return root;
	}

	// A weapon that goes off once thrown, as its type does (Weapon.DoBreak): EXPLOSIVE (a grenade) blows up, hurting who is within range
	// (damage at 1 and nearer, less further) and pushing him off; SMOKE (teargas) lets out its gas over range, poisoning who breathes it;
	// FLASHBANG stuns the enemies; MOLOTOV breaks. Lit as it is thrown, it goes off as its fuse ("ExplosionAnimation", fuse seconds, played
	// once) ends; with no fuse, as it breaks where it lands (life 1)
	public static GameObject Explosive(string name, global::Weapon.Type type, global::Soundbank.Category sounds, float fuse, float range = 2f, float damage = 5f)
	{
		GameObject root = Weapon(name, sounds);
		global::Weapon w = root.GetComponentInChildren<global::Weapon>();
		w.type = type;
		w.shoot_range = range; w.damage_charge = damage; w.eject_break = new Vector2(3f, 3f);
		if (fuse <= 0f) w.life = 1f;
		else
		{
			AnimatedSprite lit = Obj("ExplosionAnimation", w.transform, typeof(SpriteRenderer), typeof(AnimatedSprite)).GetComponent<AnimatedSprite>();
			lit.sprites.Add(Resources.Load<Sprite>("Blank/" + name + "Lit"));
			lit.animation_time = fuse; lit.play_once = true; lit.keep = 4; // its last sprite kept, "ended"
		}
		if (type != global::Weapon.Type.SMOKE) return root;
		w.particle_system = Obj("Gas", w.transform, typeof(ParticleSystem), typeof(SpriteRenderer)).GetComponent<ParticleSystem>(); // a renderer its gas sorts by
		w.gas_range = new Vector2(range, 0.5f); w.damage_poison = damage; w.poison_duration = 1f;
		return root;
	}

	static GameObject GlobalObject()
	{
		GameObject g = Prefab("GlobalObject");
		foreach (Type type in new[] { typeof(AudioSource), typeof(AudioLowPassFilter) }) g.AddComponent(type);
		Fill(g.AddComponent<Iconbank>(), 1);
		Toolbox toolbox = Fill(g.AddComponent<Toolbox>());
		GameObject pause = toolbox.pause_menu.gameObject;
		Add<AudioSource>(pause);
		Add<AudioManager>(pause).category = global::Soundbank.Category.MENU;
		Add(typeof(CanvasGroup), pause, Obj("List", pause.transform, typeof(CanvasGroup)));
		Add(typeof(Button), toolbox.pause_menu.text_load_last.gameObject);
		Options(toolbox.pause_menu);
		Add<Image>(toolbox.pause_menu.row_image.gameObject); // the controls panel's row highlight
		toolbox.pause_menu.xbox_controls_panel_sprites = toolbox.pause_menu.sony_controls_panel_sprites = Enumerable.Range(0, 7).Select(i => Resources.Load<Sprite>("Blank/Moves" + i)).ToArray();
		pause.AddComponent<Clips.PauseButtons>();
		toolbox.survival_gauge.sprite = Resources.Load<Sprite>("Blank/Gauge");
		return g;
	}

	static GameObject PlayerUI()
	{
		GameObject ui = Prefab("PlayerUI");
		ui.AddComponent<CanvasGroup>();
		foreach (string text in new[] { "Background/Score/ScoreReal", "Background/Score/ScoreGray" }) Obj(text, ui.transform, typeof(Text), typeof(Animator));
		Obj("Background/Life", ui.transform, typeof(RectTransform), typeof(Image));
		Obj("Background/Avatar", ui.transform, typeof(Animator));
		Add<RectTransform>(ui.transform.FindChild("Background").gameObject);
		// the default syringe's gauge, and one of each other type ("Syringue_Purple_Rain"), hidden until chosen
		foreach (Syringue.Type type in Enum.GetValues(typeof(Syringue.Type)))
		{
			string name = type == Syringue.Type.KREMLIN_COLONEL ? "Syringue" : "Syringue_" + string.Join("_", type.ToString().Split('_').Select(w => w[0] + w.Substring(1).ToLower()));
			GameObject syringe = Obj("Background/" + name, ui.transform, typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(Animator));
			Obj("Mask/GaugesOFF", syringe.transform, typeof(RectTransform));
			Add<RectTransform>(syringe.transform.FindChild("Mask").gameObject);
			foreach (string gauge in name == "Syringue" ? new[] { "Gauge" } : new[] { "Gauge1", "Gauge2", "Gauge3" }) Obj("Gauges/" + gauge, syringe.transform, typeof(RectTransform));
			syringe.SetActive(name == "Syringue");
		}
		// the panel of a player who joins: the fighter, then the syringe, then the confirmation
		GameObject selection = Obj("Selection", ui.transform, typeof(RectTransform), typeof(CanvasGroup));
		foreach (string image in new[] { "Player", "Syringue", "Confirm/Syringue" }) Obj(image, selection.transform, typeof(Image));
		foreach (string text in new[] { "Syringue/SyringueText", "Confirm/Name", "Confirm/ConfirmText" }) Obj(text, selection.transform, typeof(Text));
		Obj("Confirm/Avatar", selection.transform, typeof(Animator));
		selection.transform.FindChild("Confirm").gameObject.SetActive(false);
		Fill(selection.AddComponent<PlayerSelection>(), Enum.GetValues(typeof(Syringue.Type)).Length);
		selection.SetActive(false);
		Obj("PressStart", ui.transform);
		foreach (Type type in new[] { typeof(PlayerGUI), typeof(PlayerScore), typeof(Syringue), typeof(PlayerTaunt), typeof(PlayerInput) })
			Fill(ui.AddComponent(type), 2);
		return ui;
	}

	static GameObject BloodEmitter()
	{
		GameObject blood = Prefab("BloodEmitter");
		foreach (string name in new[] { "Horizontal", "HorizontalStay", "HorizontalBig", "HorizontalBigStay", "HorizontalCut", "HorizontalCutStay", "HorizontalGreen",
			"HorizontalGreenStay", "Up", "UpStay", "UpCut", "Circle", "Vomit", "VomitBlood", "Bullet", "BloodExplosionAir", "BloodExplosionGround", "GobOfSpitLeft", "GobOfSpitRight" })
			Obj(name, blood.transform, typeof(ParticleSystem), typeof(Renderer));
		foreach (string name in new[] { "BloodImpact1", "BloodImpact2", "BloodImpact3", "BloodImpact4", "Helmet", "HelmetLight", "Blood1", "Blood2", "Blood3", "Blood4", "DashNinja" })
			Obj(name + "Effects/Effect", blood.transform, typeof(SpriteRenderer), typeof(AnimatedSprite));
		Fill(blood.AddComponent<global::BloodEmitter>(), 1);
		return blood;
	}
}
