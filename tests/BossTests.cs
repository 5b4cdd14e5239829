using System.Linq;
using UnityEngine;
using Xunit;

// The bosses of levels 2 to 4 with their set-pieces: each fights, dies, and its death ends the level
public class BossTests : InOwnFolder
{
	// the player walks on through the level, beating the enemies he meets, until he has met what he came for
	internal static void WalkOn(Player p, System.Func<bool> met)
	{
		for (int i = 0; i < 3000 && !met(); i++)
		{
			Enemy foe = GameManager.GetEnemies().FirstOrDefault(e => e.GetLife() > 0f);
			LevelFlowTests.Run(1, foe != null ? Fight(p, foe, i) : "Player1:Right");
		}
	}
	// ... the boss of this class, woken by his arena's zone
	internal static T Meet<T>(Player p) where T : Component
	{
		T boss = null;
		WalkOn(p, () => (boss = Object.FindObjectsOfType<T>().FirstOrDefault()) != null);
		return boss;
	}

	// the boss's death ends the chapter: the level's end walks the players off, the score screen shows, then the next chapter loads
	internal static void ChapterEnds(string next)
	{
		for (int i = 0; i < 2400 && GameManager.current_scene != next; i++)
			LevelFlowTests.Run(1, GameObject.Find("_Loader") != null ? (i % 2 == 0 ? "Player1:Start" : "") : i % 30 == 0 ? "Player1:Punch" : "");
		Assert.Equal(next, GameManager.current_scene);
	}

	// what the player holds to walk to a point (within d along x)
	internal static string Toward(Player p, Vector3 to, float d = 0.3f)
	{
		Vector3 at = p.ground_box.transform.position;
		string line = "";
		if (Mathf.Abs(to.x - at.x) > d) line += to.x > at.x ? "Player1:Right " : "Player1:Left ";
		if (Mathf.Abs(to.y - at.y) > 0.2f) line += to.y > at.y ? "Player1:Up" : "Player1:Down";
		return line.Trim();
	}

	// what the player presses this frame to fight: to dx before what he fights (standing at "at"; on the given side, or the one he is
	// on), facing it, punching every 8 frames
	internal static string Fight(Player p, Vector3 at, int frame, float dx = 1.2f, int side = 0)
	{
		if (side == 0) side = at.x > p.ground_box.transform.position.x ? 1 : -1;
		string line = Toward(p, at - new Vector3(dx * side, 0f, 0f), 0.2f);
		if (line == "" && side != p.dir_x) line = side > 0 ? "Player1:Right" : "Player1:Left";
		return line != "" ? line : frame % 8 == 0 ? "Player1:Punch" : "";
	}
	internal static string Fight(Player p, Character boss, int frame) => Fight(p, boss.ground_box.transform.position, frame);
	// the living enemy nearest the player, or null
	internal static Enemy Nearest(Player p) => GameManager.GetEnemies().Where(e => e.GetLife() > 0f).OrderBy(e => Vector2.Distance(e.ground_box.transform.position, p.ground_box.transform.position)).FirstOrDefault();

	[Fact]
	public void Boss2SnipersShootThePlayerWhoBeatsTheGunmanAndHisDeathEndsTheLevel()
	{
		Player first = LevelFlowTests.Level("Level 2-3");
		Boss2 boss = Meet<Boss2>(first);
		GameObject end = boss.end_cinematic;
		for (int i = 0; i < 1200 && !GameAchievements.player_sniped; i++) LevelFlowTests.Run(1);
		Assert.True(GameAchievements.player_sniped, "sniped");
		for (int i = 0; i < 1200 && boss.GetLife() > 0f; i++) LevelFlowTests.Run(1, Fight(first, boss, i));
		for (int i = 0; i < 900 && GameManager.level_ended == Vector2.zero; i++) LevelFlowTests.Run(1);
		Assert.Equal(new Vector2(boss.mid_pos, -3f), GameManager.level_ended);
		Assert.True(end.activeSelf);
		Assert.Empty(Object.FindObjectsOfType<Sniper>());
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.HAND_JOB));
		Assert.False(Toolbox.GetAchievement(GameAchievements.AchievementType.GOD));
		ChapterEnds("Level 3-1");
	}

	[Fact]
	public void Boss3IsGroundByTheMachineWhichStopsAndEndsTheLevel()
	{
		Player first = LevelFlowTests.Level("Level 3-4");
		Boss3 boss = Meet<Boss3>(first);
		Machine machine = boss.machine.GetComponent<Machine>();
		GameObject end = boss.end_cinematic;
		for (int i = 0; i < 900 && GameManager.level_ended == Vector2.zero; i++) LevelFlowTests.Run(1);
		Assert.True(boss.GetLife() <= 0f);
		Assert.NotEqual(Vector2.zero, GameManager.level_ended);
		Assert.True(end.activeSelf);
		Assert.Equal(machine.transform.position.x + 1f, end.transform.position.x, 0);
		Assert.Contains(machine.helix_list, h => h.GetComponent<SpriteRenderer>().sprite == machine.helix_end_sprite); // the saw that ground him
		float x = machine.transform.position.x;
		LevelFlowTests.Run(150);
		Assert.Equal(x, machine.transform.position.x);
		Assert.True(machine.smoke_group.activeSelf);
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.IM_CLEAN));
		ChapterEnds("Level 4-1");
	}

	// the leader on the roof throws weapons to the players while the boss fights on the rails (one every ten seconds while one
	// he threw lies there), until a train runs him over
	[Fact]
	public void Boss4IsRunOverByTheTrainWhileTheLeaderThrowsWeaponsAndItsDeathEndsTheLevel()
	{
		Player first = LevelFlowTests.Level("Level 4-4");
		Boss4 boss = Meet<Boss4>(first);
		LeaderBoss leader = Object.FindObjectsOfType<LeaderBoss>().Single();
		GameObject end = boss.end_cinematic;
		LevelFlowTests.Run(30, "Player1:Down"); // off the rail
		for (int i = 0; i < 300 && Object.FindObjectsOfType<Weapon>().Length == 0; i++) LevelFlowTests.Run(1);
		Weapon pipe = Object.FindObjectsOfType<Weapon>().Single(); // thrown by the "Throw" clip
		LevelFlowTests.Run(100);
		Assert.True(!pipe.ejected && pipe.GetOwner() == null, "landed");
		Assert.InRange(pipe.ground_box.transform.position.x, first.ground_box.transform.position.x, leader.transform.position.x); // on the players' side of him
		for (int i = 0; i < 600 && Object.FindObjectsOfType<Weapon>().Length < 2; i++) LevelFlowTests.Run(1);
		Assert.Equal(2, Object.FindObjectsOfType<Weapon>().Length); // the pipe still lies there: his ten-second check throws anyway
		for (int i = 0; i < 900 && GameManager.level_ended == Vector2.zero; i++) LevelFlowTests.Run(1);
		Assert.True(boss.GetLife() <= 0f);
		Assert.Equal(new Vector2(boss.mid_pos, -2f), GameManager.level_ended);
		Assert.True(end.activeSelf);
		Assert.False(GameAchievements.player_hited_by_train);
		int thrown = Object.FindObjectsOfType<Weapon>().Length;
		LevelFlowTests.Run(150); // past the leader's next check
		Assert.Equal(thrown, Object.FindObjectsOfType<Weapon>().Length);
		ChapterEnds("Level 5-1");
	}
}
