using System.Linq;
using UnityEngine;
using Xunit;

// The bosses of levels 5 to 7 (J41): the hook, the flame-throwing mortar tank and the corpse thrower, each fought to its end
public class MiddleBossTests : InOwnFolder
{
	// a boss of this class made by the example's fighter builder, stood at dx from the player, alive in the level
	internal static T Boss<T>(Player p, float dx, AI.Type type, System.Action<T> set) where T : Enemy
	{
		GameObject prefab = Scenes.Character(typeof(T).Name, typeof(T), Character.Name.BOSS, "Enemy");
		T boss = prefab.GetComponentInChildren<T>(true);
		boss.life = 20; boss.ai_type = type;
		set(boss);
		GameObject made = Object.Instantiate(prefab, p.ground_box.transform.position + new Vector3(dx, 0f, 0f), Quaternion.Euler(Vector3.zero));
		made.SetActive(true);
		LevelFlowTests.Run(2);
		return made.GetComponentInChildren<T>();
	}

	[Fact]
	public void HookBossCatchesThePlayerThenDiesAndEndsTheLevel()
	{
		Player p = LevelFlowTests.Level("Level 5-5");
		GameObject hook = Host.CreatePrefab("Hook");
		hook.AddComponent<SpriteRenderer>();
		GameObject end = Scenes.Obj("EndCinematic", null);
		Boss5 boss = Boss<Boss5>(p, 5f, AI.Type.BOSS5, b => { b.check_cooldown_max = 0.5f; b.hook_object = hook; b.end_cinematic = end; b.transform.Find("ActionPoint").gameObject.AddComponent<LineRenderer>(); });
		for (int i = 0; i < 1200 && boss.special != 4; i++) LevelFlowTests.Run(1);
		Assert.Equal(4, boss.special);
		boss.GetComponent<Animator>().Play("ThrowHook"); // the state the controller enters on special 4, its clip's event
		boss.SendMessage("ThrowHook");
		for (int i = 0; i < 120 && !p.catched; i++) LevelFlowTests.Run(1);
		Assert.True(GameAchievements.player_hooked);
		boss.GetComponent<Animator>().Play("BringHook");
		LevelFlowTests.Run(90); // pulled in, stunned
		Assert.True(p.stunned && Vector2.Distance(p.ground_box.transform.position, boss.ground_box.transform.position) < 2f);
		boss.Kill(100f);
		LevelFlowTests.Run(400);
		Assert.True(GameManager.boss_death);
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.HAND_JOB));
		Assert.True(end.activeSelf);
		Assert.Equal(new Vector2(-10f, -2f), GameManager.level_ended); // the way out on the boss's side of the arena
	}

	[Fact]
	public void TankBossShellsAndBurnsThePlayerThenIsWreckedAndItsDriverEscapes()
	{
		Player p = LevelFlowTests.Level("Level 6-5");
		GameObject tank = Scenes.Obj("Boss6", null, typeof(SpriteRenderer), typeof(AudioManager), typeof(Animator), typeof(Boss6));
		tank.transform.position = p.ground_box.transform.position + new Vector3(6f, 0f, 0f);
		Scenes.Obj("Mortar/Target", tank.transform, typeof(SpriteRenderer));
		Mortar mortar = Scenes.Fill(Scenes.Obj("Mortar", tank.transform, typeof(AudioManager), typeof(Mortar)).GetComponent<Mortar>(), 0, false);
		mortar.explosion_prefab = Host.CreatePrefab("Explosion");
		mortar.explosion_prefab.AddComponent<SpriteRenderer>();
		mortar.crater_prefab = Host.CreatePrefab("Crater");
		mortar.shoot_time = 1f; mortar.wait_before_fall = mortar.fall_time = 0.5f; mortar.explosion_radius = 2f; mortar.max_damage = 2f; mortar.min_range = 1f;
		FlameThrower flames = Scenes.Obj("FlameThrower", tank.transform, typeof(AudioManager), typeof(FlameThrower)).GetComponent<FlameThrower>();
		flames.fire_particle_to_affect = Host.CreatePrefab("Fire");
		flames.fire_particle_to_affect.AddComponent<ParticleSystem>();
		Scenes.Fill(flames);
		flames.end_sprite.AddComponent<AnimatedSprite>();
		flames.charge_delays = flames.fire_delays = flames.idle_delays = Vector3.one;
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
		LevelFlowTests.Run(150); // a shell falls on him at 2 s, the flames reach him from 1 s
		Assert.True(p.GetLife() < life && p.GetLife() > 0f && p.particle_emitter_loop != null, "shelled and burnt");
		for (int i = 0; i < 3; i++) { boss.TakeDamage(1f); LevelFlowTests.Run(10); }
		Assert.True(boss.railings.activeSelf && boss.smokes.activeSelf);
		Assert.False(boss.IsFlamethrowerActive());
		Assert.True(GameManager.boss_death);
		Assert.Equal(new Vector2(99f, -2f), GameManager.level_ended);
		boss.SendMessage("Escape"); // the event of the "Escape" clip
		LevelFlowTests.Run(300);
		Assert.True(boss.boss6_prefab.activeSelf && mortar == null && GameObject.Find("Crater(Clone)") != null);
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.HAND_JOB));
	}

	[Fact]
	public void ArmouredBossThrowsACorpseIsHurtOnlyFromBehindAndItsDeathEndsTheLevel()
	{
		Player p = LevelFlowTests.Level("Level 7-3");
		GameObject end = Scenes.Obj("EndCinematic", null);
		Boss7 boss = Boss<Boss7>(p, 6f, AI.Type.BOSS7, b => { b.end_cinematic = end; b.life = 1; });
		boss.ai.SetStateForced(AI.BehaviorState.PASSIVE); // he stands where a corpse lies in front of him
		GameObject ground = Scenes.Obj("Corpse/GroundHitbox", null, typeof(BoxCollider2D), typeof(Rigidbody2D));
		ground.layer = LayerMask.NameToLayer("Corpse");
		ground.tag = "Corpse";
		ground.GetComponent<Rigidbody2D>().isKinematic = true;
		Scenes.Obj("Shadow", ground.transform, typeof(SpriteRenderer));
		Scenes.Obj("FallDetectionZone", ground.transform, typeof(BoxCollider2D), typeof(FallDetectionZone));
		Corpse corpse = Scenes.Obj("Body", ground.transform.parent, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(Corpse)).GetComponent<Corpse>();
		corpse.GetComponent<Rigidbody2D>().isKinematic = true;
		ground.transform.parent.position = boss.ground_box.transform.position + new Vector3(boss.dir_x * 1.2f, 0f, 0f);
		ground.transform.parent.gameObject.SetActive(true);
		for (int i = 0; i < 300 && boss.punch != 2; i++) LevelFlowTests.Run(1);
		Assert.Equal(2, boss.punch);
		boss.SendMessage("ThrowCorpse"); // the events of the kick's clip
		boss.SendMessage("EndThrowCorpse");
		Assert.True(corpse.ejected);
		float x = corpse.transform.position.x;
		LevelFlowTests.Run(60);
		Assert.True(!corpse.ejected && (corpse.transform.position.x - x) * boss.dir_x > 2f, "thrown and landed");
		boss.Kill(100f); // the helmet takes a blow not struck from behind
		Assert.True(boss.GetLife() > 0f);
		PlayerActionTests.Face(p, boss); // the player behind the boss, facing its back
		Scenes.Step("Player1:Punch");
		p.SendMessage("Punch");
		LevelFlowTests.Run(400);
		Assert.Equal(0f, boss.GetLife());
		Assert.True(Toolbox.GetStat(GameStats.StatType.BOSS_7_DEAD_TIME) > 0 && end.activeSelf);
		Assert.Equal(new Vector2(10f, 0f), GameManager.level_ended);
	}
}
