using System.Linq;
using UnityEngine;
using Xunit;

// The last bosses (J41): Boss8 and its helicopter, Nekro, the mouth, the legs; each fights, dies and ends its level
public class FinalBossTests : InOwnFolder
{
	/// <summary>
	/// every frame goes through LevelFlowTests.Run, one line held for all frames
	/// </summary>
	static void Run(int frames, string line = "") => LevelFlowTests.Run(frames, line);

	// a leg falls where its target shows: on the player, it pins him until he struggles free; dodged, it stands there and his blows break it
	[Fact]
	public void BossLegPinsThePlayerWhoStrugglesFreeThenDodgesItAndBreaksItByHisBlows()
	{
		Player p = LevelFlowTests.Level("Level 8-3");
		BossLegs legs = BossTests.Meet<BossLegs>(p);
		BossLeg leg = legs.GetComponentInChildren<BossLeg>();
		GameObject end = legs.end_checkpoint;
		for (int i = 0; i < 300 && p.boss_leg_attacker == null; i++) Run(1);
		// pinned: 3 off his full life, p.life
		Assert.Equal(p.life - 3f, p.GetLife());
		// a punch every 4th frame, the others released
		for (int i = 0; i < 120 && leg.grounded; i++) Run(1, i % 4 == 0 ? "Player1:Punch" : ""); // he struggles free: his kick lifts the leg
		Assert.False(leg.grounded);
		// the leg's next fall is announced by its target showing again
		for (int i = 0; i < 600 && !leg.target_animation.sprite_renderer.enabled; i++) Run(1);
		Run(20, "Player1:Left"); // out of the target
		for (int i = 0; i < 120 && !leg.grounded; i++) Run(1);
		// dodged: the grounded leg holds no one
		Assert.Null(p.boss_leg_attacker);
		for (int i = 0; i < 120 && leg.GetLife() > 0f; i++) Run(1, BossTests.Fight(p, leg.transform.position, i));
		Assert.Equal(0f, leg.GetLife());
		for (int i = 0; i < 600 && !end.activeSelf; i++) Run(1);
		Assert.True(end.activeSelf);
		Assert.Empty(Object.FindObjectsOfType<BossLegs>());
	}

	/// <summary>
	/// the npc's being sucked in kills it and the mouth; once the mouth is gone the wave standing
	/// dies without a blow, and the pull no longer holds the player
	/// </summary>
	[Fact]
	public void BossMouthSucksInItsNpcDiesAndTheEnemiesDieWhenItLeavesThenThePlayerWalksOff()
	{
		Player first = LevelFlowTests.Level("Level 8-5");
		BossMouth mouth = Object.FindObjectsOfType<BossMouth>().Single();
		Run(60);
		// 60 frames in, the npc is the only enemy; Single fails if a thug came with it
		Enemy npc = GameManager.GetEnemies().Single();
		// empty so the loop runs until the checkpoint's thug shows
		Enemy[] standing = { };
		for (int i = 0; i < 300 && standing.Length == 0; i++) // on to the checkpoint, whose thug comes
		{
			Run(1, "Player1:Right");
			standing = GameManager.GetEnemies().Where(e => e != npc && e.GetLife() > 0).ToArray();
		}
		for (int i = 0; i < 900 && mouth.GetLife() > 0; i++) Run(1);
		Assert.True(mouth.GetLife() == 0f && npc.GetLife() == 0f, "the npc sucked in hurts the mouth");
		for (int i = 0; i < 600 && standing.Any(e => e.GetLife() > 0); i++) Run(1);
		// Length > 0 keeps All from passing on no enemies at all
		Assert.True(standing.Length > 0 && standing.All(e => e.GetLife() == 0f) && !mouth.GetComponent<SpriteRenderer>().isVisible);
		for (int i = 0; i < 600 && GameObject.Find("CinematicEnd") != null; i++) Run(1, "Player1:Right"); // the pull stopped, on to the level's end
		BossTests.ChapterEnds("Level 8-6");
	}

	[Fact]
	public void Boss8CallsComesDownToHisLadderAndKickedInTheAirEachTimeTheLastEndsTheLevel()
	{
		Player first = LevelFlowTests.Level("Level 8-4");
		Boss8 boss = BossTests.Meet<Boss8>(first);
		// round k starts with his life at boss.life - k and must end it at boss.life - k - 1: each
		// round costs exactly one
		for (int k = 0; k < boss.dialogs.Length; k++) // each kick sends him crawling back to his table, to call and come down again
		{
			// special 4 is his state down at the ladder
			for (int i = 0; i < 600 && boss.special != 4; i++) Run(1);
			Assert.True(boss.special == 4 && boss.dialogs[k].IsActive(), "called on the phone, then came down to his ladder");
			Assert.False(boss.CanTakeDamage(first), "hit only from the air");
			for (int i = 0; i < 400 && boss.GetLife() == boss.life - k; i++) // to him, a jump and a blow in the air
			{
				Vector3 b = boss.ground_box.transform.position;
				// the aim is a unit off his side facing the player, reached within 0.2, so the
				// jump rises beside him, not on him
				string line = BossTests.Toward(first, b - new Vector3(b.x > first.ground_box.transform.position.x ? 1f : -1f, 0f, 0f), 0.2f);
				// on the ground a jump every 20 frames, in the air a punch every 4
				Run(1, line != "" ? line : first.grounded ? (i % 20 == 0 ? "Player1:Jump" : "") : (i % 4 == 0 ? "Player1:Punch" : ""));
			}
			Assert.Equal(boss.life - k - 1f, boss.GetLife());
		}
		// level_ended stays zero until the level ends
		for (int i = 0; i < 900 && GameManager.level_ended == Vector2.zero; i++) Run(1);
		// ends at (mid_pos, -2)
		Assert.Equal(new Vector2(boss.mid_pos, -2f), GameManager.level_ended);
		Assert.True(Toolbox.GetAchievement(GameAchievements.AchievementType.IM_CLEAN));
		BossTests.ChapterEnds("Level 8-5");
	}

	[Fact]
	public void NekroBlowsHisWindAndBubblesThenBreathlessDiesToAPunchAndTheCreditsEndTheGame()
	{
		Player first = LevelFlowTests.Level("Level 8-6");
		BossNekro boss = BossTests.Meet<BossNekro>(first);
		Vector3 at = first.ground_box.transform.position;
		BossNPCSpawner spawner = boss.spawner;
		// taken while the boss lives; the credits are read once he is dead
		Credits credits = boss.end_good_cinematic.GetComponent<CinematicEnd>().credits;
		for (int i = 0; i < 120 && Object.FindObjectsOfType<BossBubble>().Length == 0; i++) Run(1); // teleported, he blows his wind and bubbles
		Assert.NotEmpty(Object.FindObjectsOfType<BossBubble>());
		// Single: exactly one IA_DEFAULT enemy, the ghost
		Enemy ghost = Object.FindObjectsOfType<Enemy>().Single(e => e.char_name == Character.Name.IA_DEFAULT); // the player's ghost, out of its apparition
		Run(30);
		// pushed over 1 to the left of where he stood
		Assert.True(first.ground_box.transform.position.x < at.x - 1f, "blown away");
		for (int i = 0; i < 120 && !BossNekro.is_breathless; i++) Run(1);
		Assert.True(BossNekro.is_breathless);
		for (int i = 0; i < 900 && boss.GetLife() > 0f; i++) Run(1, BossTests.Fight(first, boss, i));
		for (int i = 0; i < 900 && GameManager.level_ended == Vector2.zero; i++) Run(1);
		Assert.Equal(new Vector2(0f, -2f), GameManager.level_ended);
		Run(10);
		// a destroyed Unity object compares equal to null, so both must have been destroyed
		Assert.True(spawner == null && ghost == null, "no more ghosts: faded away");
		// the title stays empty until the credits roll
		for (int i = 0; i < 120 && credits.text_title.text == ""; i++) Run(1);
		Assert.NotEqual("", credits.text_title.text); // the good ending's credits roll
		BossTests.ChapterEnds("Menu");
	}

	[Fact]
	public void HelicopterShootsTheWindowWithThePlayersAndLeavesWhenTheyWalkOn()
	{
		Player first = LevelFlowTests.Level("Level 8-2");
		Helicopter helicopter = BossTests.Meet<Helicopter>(first);
		// the cast fails if the first shoot point is not a HelicopterDetector
		HelicopterDetector window = (HelicopterDetector)helicopter.shoot_points[0];
		GameObject g = helicopter.gameObject;
		// Toward gives "" once he is in reach, which ends the walk
		for (int i = 0; i < 120 && BossTests.Toward(first, window.transform.position) != ""; i++) Run(1, BossTests.Toward(first, window.transform.position)); // into the window's light
		Animator anim = g.GetComponent<Animator>();
		for (int i = 0; i < 600 && !anim.GetCurrentAnimatorStateInfo(0).IsName("LaunchShoot"); i++) Run(1);
		// it hovers within 0.2 of the window's x when it starts shooting
		Assert.InRange(g.transform.position.x, window.transform.position.x - 0.2f, window.transform.position.x + 0.2f);
		float life = first.GetLife();
		for (int i = 0; i < 120 && first.GetLife() == life; i++) Run(1); // the guns wound up, then firing
		Assert.True(first.GetLife() < life && GameAchievements.player_hited_by_chopper);
		Assert.False(window.GetComponent<SpriteRenderer>().enabled);
		// destroyed, g compares equal to null
		for (int i = 0; i < 600 && g != null; i++) Run(1, "Player1:Right"); // on past its zone
		Assert.True(g == null, "flown away");
	}
}
