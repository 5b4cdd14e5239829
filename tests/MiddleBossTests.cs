using System.Linq;
using UnityEngine;
using Xunit;

// The bosses of levels 5 to 7 (J41): the hook, the flame-throwing mortar tank and the corpse thrower, each fought to its end
public class MiddleBossTests : InOwnFolder
{
	[Fact]
	public void HookBossCatchesThePlayerThenDiesByHisBlowsAndEndsTheLevel()
	{
		Player p = LevelFlowTests.Level("Level 5-5");
		GameObject hook = Host.CreatePrefab("Hook");
		hook.AddComponent<SpriteRenderer>();
		GameObject end = Scenes.Obj("EndCinematic", null);
		Boss5 boss = BossTests.Boss<Boss5>(p, 5f, AI.Type.BOSS5, b => { b.hook_object = hook; b.end_cinematic = end; b.life = 4; b.transform.Find("ActionPoint").gameObject.AddComponent<LineRenderer>(); });
		for (int i = 0; i < 600 && !p.catched; i++) // he keeps off, in the boss's lane: out of his kick's reach, in his hook's
		{
			Vector3 b = boss.ground_box.transform.position;
			LevelFlowTests.Run(1, BossTests.Toward(p, b - new Vector3(4f * Mathf.Sign(b.x - p.ground_box.transform.position.x), 0f, 0f)));
		}
		Assert.True(GameAchievements.player_hooked);
		for (int i = 0; i < 120 && !p.stunned; i++) LevelFlowTests.Run(1); // pulled in, stunned
		Assert.True(p.stunned && Vector2.Distance(p.ground_box.transform.position, boss.ground_box.transform.position) < 2f);
		for (int i = 0; i < 1200 && boss.GetLife() > 0f; i++) LevelFlowTests.Run(1, BossTests.Fight(p, boss, i));
		for (int i = 0; i < 400 && GameManager.level_ended == Vector2.zero; i++) LevelFlowTests.Run(1);
		Assert.True(GameManager.boss_death);
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.HAND_JOB));
		Assert.True(end.activeSelf);
		Assert.Equal(-2f, GameManager.level_ended.y);
	}

	[Fact]
	public void TankBossShellsAndBurnsThePlayerThenIsWreckedAndItsDriverEscapes()
	{
		Player p = LevelFlowTests.Level("Level 6-5");
		GameObject tank = Scenes.Obj("Boss6", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(AudioManager), typeof(Animator), typeof(Boss6));
		tank.tag = "Destructible"; tank.layer = LayerMask.NameToLayer("Destructible"); // struck by the players' blows
		tank.transform.position = p.ground_box.transform.position + new Vector3(6f, 0f, 0f);
		Scenes.Obj("Mortar/Target", tank.transform, typeof(SpriteRenderer));
		Mortar mortar = Scenes.Fill(Scenes.Obj("Mortar", tank.transform, typeof(AudioManager), typeof(Mortar)).GetComponent<Mortar>(), 0, false);
		mortar.explosion_prefab = Host.CreatePrefab("Explosion");
		mortar.explosion_prefab.AddComponent<SpriteRenderer>();
		mortar.crater_prefab = Host.CreatePrefab("Crater");
		mortar.shoot_time = 2f; mortar.wait_before_fall = mortar.fall_time = 0.5f; mortar.explosion_radius = 2f; mortar.max_damage = 2f; mortar.min_range = 1f;
		FlameThrower flames = Scenes.Obj("FlameThrower", tank.transform, typeof(AudioManager), typeof(FlameThrower)).GetComponent<FlameThrower>();
		flames.fire_particle_to_affect = Host.CreatePrefab("Fire");
		flames.fire_particle_to_affect.AddComponent<ParticleSystem>();
		Scenes.Fill(flames);
		flames.end_sprite.AddComponent<AnimatedSprite>();
		flames.charge_delays = Vector3.one; flames.fire_delays = Vector3.one * 0.5f; flames.idle_delays = Vector3.one * 2f;
		flames.fire_check_time = 0.5f; flames.fire_duration = 0.5f; flames.fire_damage = 0.1f; flames.flame_range = new Vector2(10f, 1f);
		Boss6 boss = tank.GetComponent<Boss6>();
		boss.mortars = new[] { mortar };
		boss.flame_throwers = new[] { flames };
		boss.flame_throwers_lights = new[] { flames.flame_light };
		boss.damaged_sprites = new[] { 1, 2, 3 }.Select(i => Resources.Load<Sprite>("Blank/Damaged" + i)).ToArray();
		boss.boss6_prefab = Object.Instantiate(Scenes.Character("Boss6Driver", typeof(Enemy), Character.Name.NONE, "Enemy"));
		boss.boss6_prefab.SetActive(false);
		Scenes.Fill(boss, 0, false).life = 3f;
		boss.smokes = Scenes.Obj("Smokes", tank.transform);
		boss.railings = Scenes.Obj("Railings", tank.transform);
		boss.smokes.SetActive(false); boss.railings.SetActive(false);
		tank.SetActive(true);
		LevelFlowTests.Run(2);
		boss.SendMessage("Activate"); // what the arena's checkpoint sends
		float life = p.GetLife();
		LevelFlowTests.Run(200); // the flames reach him from 1 s, a shell falls on him at 3 s
		Assert.True(p.GetLife() < life && p.GetLife() > 0f && p.particle_emitter_loop != null, "shelled and burnt");
		for (int i = 0; i < 900 && boss.GetLife() > 0f; i++) LevelFlowTests.Run(1, BossTests.Fight(p, tank.transform.position, i));
		Assert.True(boss.railings.activeSelf && boss.smokes.activeSelf);
		Assert.False(boss.IsFlamethrowerActive());
		Assert.True(GameManager.boss_death);
		Assert.Equal(new Vector2(99f, -2f), GameManager.level_ended);
		GameObject driver = boss.boss6_prefab;
		for (int i = 0; i < 300 && !(driver.activeSelf && mortar == null); i++) LevelFlowTests.Run(1); // its driver escapes (the "Escape" clip)
		Assert.True(driver.activeSelf && mortar == null && GameObject.Find("Crater(Clone)") != null);
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.HAND_JOB));
	}

	// he kicks a corpse lying before him at the player standing off; then his dash punch is dodged and his back struck
	[Fact]
	public void ArmouredBossKicksACorpseIsHurtOnlyFromBehindAndItsDeathEndsTheLevel()
	{
		Player p = LevelFlowTests.Level("Level 7-3");
		GameObject end = Scenes.Obj("EndCinematic", null);
		Boss7 boss = BossTests.Boss<Boss7>(p, 6f, AI.Type.BOSS7, b => { b.end_cinematic = end; b.life = 1; });
		Corpse Body(Vector3 at) // a body lying on the floor
		{
			GameObject ground = Scenes.Obj("Corpse/GroundHitbox", null, typeof(BoxCollider2D), typeof(Rigidbody2D));
			ground.layer = LayerMask.NameToLayer("Corpse");
			ground.tag = "Corpse";
			ground.GetComponent<Rigidbody2D>().isKinematic = true;
			Scenes.Obj("Shadow", ground.transform, typeof(SpriteRenderer));
			Scenes.Obj("FallDetectionZone", ground.transform, typeof(BoxCollider2D), typeof(FallDetectionZone));
			Corpse body = Scenes.Obj("Body", ground.transform.parent, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(Corpse)).GetComponent<Corpse>();
			body.GetComponent<Rigidbody2D>().isKinematic = true;
			ground.transform.parent.position = at;
			ground.transform.parent.gameObject.SetActive(true);
			return body;
		}
		float x = boss.ground_box.transform.position.x - 4f; // bodies strewn across the floor on his way to the player
		Corpse[] bodies = Enumerable.Range(0, 4).Select(i => Body(new Vector3(x, boss.ground_box.transform.position.y + 0.9f * i, 0f))).ToArray();
		LevelFlowTests.Run(30, "Player1:Left"); // off, out of his reach
		Corpse corpse = null;
		for (int i = 0; i < 300 && (corpse = bodies.FirstOrDefault(c => c.ejected)) == null; i++) LevelFlowTests.Run(1);
		Assert.True(corpse != null, "kicked");
		for (int i = 0; i < 120 && corpse.ejected; i++) LevelFlowTests.Run(1);
		Assert.True(!corpse.ejected && (x - corpse.transform.position.x) > 2f, "thrown towards the player and landed");
		Animator anim = boss.GetComponent<Animator>();
		for (int i = 0; i < 900 && boss.GetLife() > 0f; i++)
		{
			// close before him, off his lane, until his dash punch holds him turned one way (out of its reach if it caught him
			// farther); then past him off his lane, and behind him, facing his back, his blows
			AnimatorStateInfo dash = anim.GetCurrentAnimatorStateInfo(0);
			Vector3 b = boss.ground_box.transform.position;
			Vector3 Off(float x, float y) => b + new Vector3(x * boss.dir_x, y, 0f);
			float ahead = (p.ground_box.transform.position.x - b.x) * boss.dir_x, t = dash.IsName("Combo1") ? dash.normalizedTime : 0f;
			string line = t <= 0.2f || ahead >= 1.2f && t >= 0.6f ? BossTests.Toward(p, Off(0.6f, 1f), 0.2f) : ahead >= 1.2f ? BossTests.Toward(p, Off(3f, 1.2f), 0.2f)
				: ahead > -0.6f ? BossTests.Toward(p, Off(-1.2f, 1f), 0.2f) : BossTests.Fight(p, b, i, 1.2f, boss.dir_x);
			LevelFlowTests.Run(1, line);
			if (boss.GetLife() == 0f) Assert.Equal(boss.dir_x, p.dir_x); // struck from behind: the helmet stops the others
		}
		for (int i = 0; i < 400 && GameManager.level_ended == Vector2.zero; i++) LevelFlowTests.Run(1);
		Assert.True(Toolbox.GetStat(GameStats.StatType.BOSS_7_DEAD_TIME) > 0 && end.activeSelf);
		Assert.Equal(new Vector2(10f, 0f), GameManager.level_ended);
	}
}
