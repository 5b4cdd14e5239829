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
		Boss5 boss = BossTests.Meet<Boss5>(p);
		GameObject end = boss.end_cinematic;
		// The target is 4 units from the boss on the player's own side: with the boss at x 10 and
		// the player at 3, Sign(7) is 1 and he heads for x 6. The 600 bound ends the loop if he is
		// never caught, and the next assert then fails.
		for (int i = 0; i < 600 && !p.catched; i++) // he keeps off, in the boss's lane: out of his kick's reach, in his hook's
		{
			Vector3 b = boss.ground_box.transform.position;
			LevelFlowTests.Run(1, BossTests.Toward(p, b - new Vector3(4f * Mathf.Sign(b.x - p.ground_box.transform.position.x), 0f, 0f)));
		}
		Assert.True(GameAchievements.player_hooked);
		for (int i = 0; i < 120 && !p.stunned; i++) LevelFlowTests.Run(1); // pulled in, stunned
		// Pulled in means within 2 units of the boss, not merely stunned.
		Assert.True(p.stunned && Vector2.Distance(p.ground_box.transform.position, boss.ground_box.transform.position) < 2f);
		for (int i = 0; i < 1200 && boss.GetLife() > 0f; i++) LevelFlowTests.Run(1, BossTests.Fight(p, boss, i));
		// level_ended stays Vector2.zero until the level ends, so a nonzero value is the signal to
		// stop waiting.
		for (int i = 0; i < 400 && GameManager.level_ended == Vector2.zero; i++) LevelFlowTests.Run(1);
		Assert.True(GameManager.boss_death);
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.HAND_JOB));
		Assert.True(end.activeSelf);
		Assert.Equal(-2f, GameManager.level_ended.y);
		BossTests.ChapterEnds("Level 6-1");
	}

	[Fact]
	public void TankBossShellsAndBurnsThePlayerThenIsWreckedItsDriverEscapesAndThePlayerWalksOffTheChapter()
	{
		Player p = LevelFlowTests.Level("Level 6-3");
		Boss6 boss = BossTests.Meet<Boss6>(p);
		Mortar mortar = boss.mortars[0];
		float life = p.GetLife();
		// Four units to the tank's left, waiting until a looping burn emitter is set on the
		// player.
		for (int i = 0; i < 300 && p.particle_emitter_loop == null; i++) LevelFlowTests.Run(1, BossTests.Toward(p, boss.transform.position - new Vector3(4f, 0f, 0f))); // before it, in its flames' reach
		Assert.True(p.GetLife() < life && p.GetLife() > 0f && p.particle_emitter_loop != null, "shelled and burnt");
		for (int i = 0; i < 900 && boss.GetLife() > 0f; i++) LevelFlowTests.Run(1, BossTests.Fight(p, boss.transform.position, i));
		Assert.True(boss.railings.activeSelf && boss.smokes.activeSelf);
		Assert.False(boss.IsFlamethrowerActive());
		Assert.True(GameManager.boss_death);
		Assert.Equal(new Vector2(99f, -2f), GameManager.level_ended);
		GameObject driver = boss.boss6_prefab;
		// A destroyed Unity object compares equal to null, so mortar == null holds once the tank's
		// mortar is gone.
		for (int i = 0; i < 300 && !(driver.activeSelf && mortar == null); i++) LevelFlowTests.Run(1); // its driver escapes (the "Escape" clip)
		Assert.True(driver.activeSelf && mortar == null && GameObject.Find("Crater(Clone)") != null);
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.HAND_JOB));
		// Right is held while the "CinematicEnd" object exists. The 600 bound keeps the loop from
		// running forever.
		for (int i = 0; i < 600 && GameObject.Find("CinematicEnd") != null; i++) LevelFlowTests.Run(1, "Player1:Right"); // the camera let go, on to the level's end
		BossTests.ChapterEnds("Level 7-1");
	}

	// he kicks a corpse lying before him at the player standing off; then his dash punch is dodged and his back struck, until he roars
	// (the player feared), and on to his death
	[Fact]
	public void ArmouredBossKicksACorpseIsHurtOnlyFromBehindRoarsAndItsDeathEndsTheLevel()
	{
		Player p = LevelFlowTests.Level("Level 7-3");
		Boss7 boss = BossTests.Meet<Boss7>(p);
		GameObject end = boss.end_cinematic;
		Corpse[] bodies = Object.FindObjectsOfType<Corpse>();
		float x = bodies[0].transform.position.x;
		// Thirty frames walking left put him out of reach before the kick is awaited.
		LevelFlowTests.Run(30, "Player1:Left"); // off, out of his reach
		Corpse corpse = null;
		// The kicked body is whichever one is ejected, not necessarily the first found.
		for (int i = 0; i < 300 && (corpse = bodies.FirstOrDefault(c => c.ejected)) == null; i++) LevelFlowTests.Run(1);
		Assert.True(corpse != null, "kicked");
		for (int i = 0; i < 120 && corpse.ejected; i++) LevelFlowTests.Run(1);
		Assert.True(!corpse.ejected && (x - corpse.transform.position.x) > 2f, "thrown towards the player and landed");
		Animator anim = boss.GetComponent<Animator>();
		bool feared = false;
		// feared is or-ed into the increment, so one frame of fear anywhere in the fight is
		// enough.
		for (int i = 0; i < 4800 && boss.GetLife() > 0f; i++, feared |= p.feared)
		{
			// close before him, off his lane, until his dash punch holds him turned one way (out of its reach if it caught him
			// farther); then past him off his lane, and behind him, facing his back, his blows
			AnimatorStateInfo dash = anim.GetCurrentAnimatorStateInfo(0);
			Vector3 b = boss.ground_box.transform.position;
			// Offsets follow the boss's facing dir_x, so a positive x is before him and a negative
			// one behind. With dir_x -1 and b.x 10, Off(3, 1.2) is at x 7.
			Vector3 Off(float x, float y) => b + new Vector3(x * boss.dir_x, y, 0f);
			// ahead is positive when the player stands before the boss: with dir_x -1, b.x 10 and
			// the player at 8, ahead is 2. t is the dash clip's progress, and 0 outside "Combo1".
			float ahead = (p.ground_box.transform.position.x - b.x) * boss.dir_x, t = dash.IsName("Combo1") ? dash.normalizedTime : 0f;
			// Early in the dash, or late in it while still 1.2 ahead, he closes in off the lane.
			// Mid-dash he keeps 3 ahead. Once no longer ahead he steps 1.2 behind, and only when
			// past -0.6 does he strike.
			string line = t <= 0.2f || ahead >= 1.2f && t >= 0.6f ? BossTests.Toward(p, Off(0.6f, 1f), 0.2f) : ahead >= 1.2f ? BossTests.Toward(p, Off(3f, 1.2f), 0.2f)
				: ahead > -0.6f ? BossTests.Toward(p, Off(-1.2f, 1f), 0.2f) : BossTests.Fight(p, b, i, 1.2f, boss.dir_x);
			LevelFlowTests.Run(1, line);
			// This is checked only on the killing frame: facing the same way as the boss means the
			// blow came from behind.
			if (boss.GetLife() == 0f) Assert.Equal(boss.dir_x, p.dir_x); // struck from behind: the helmet stops the others
		}
		Assert.True(feared, "his roar, when his back has taken enough blows");
		for (int i = 0; i < 400 && GameManager.level_ended == Vector2.zero; i++) LevelFlowTests.Run(1);
		Assert.True(Toolbox.GetStat(GameStats.StatType.BOSS_7_DEAD_TIME) > 0 && end.activeSelf);
		Assert.Equal(new Vector2(10f, 0f), GameManager.level_ended);
		BossTests.ChapterEnds("Level 7-4");
	}
}
