/*
 * Decides which achievements the player has earned and records them in a static dictionary shared
 * by every instance. Gameplay code sets static flags when something spoils a condition; at the end
 * of a scene, level or the game, the matching Check method tests those flags, or stats read
 * through Toolbox, and passes each newly met, not yet held achievement to Toolbox.SetAchievement.
 * ResetSceneVars and ResetLevelVars clear the per-scene and per-level flags, while the end-of-game
 * flags are only ever set to true in this class.
 */
using UnityEngine;
using System.Collections.Generic;
using Steamworks;

[System.Serializable]
public class GameAchievements
{
	/// <summary>
	/// Member names are also sent to Steam as achievement API names through ToString, so they must
	/// not be renamed freely; values have gaps and are not contiguous.
	/// </summary>
	public enum AchievementType
	{
		NONE   = 0,

		//Story
		TRUE_WARRIOR = 10,
		JUNKIE       = 20,
		DRUGGIE      = 30,
		CRACKHEAD    = 40,
		SAD_ENDING   = 60,
		I_HAD_A_DREAM= 70,

		//Challenge
		PUNCHER  = 80,
		SLAYER   = 90,
		ERASER   = 100,
		STRIKE   = 110,

		GOD      = 120,
		SNIPER   = 130,
		HAND_JOB = 140,
		IM_CLEAN = 150,
		RATTENKONIG = 160,

		AINT_NO_CHEESE      = 170,
		VEGETARIAN          = 180,
		ANGEL_KEEPER        = 190,
		THE_SNAKE           = 200,
		ITS_SHARP           = 210,
		RADIO_SILENCE       = 220,
		WAR_NEVER_CHANGES   = 230,
		DO_NOT_CROSS_THE_RAILS = 240,
		GOOD_MASTER         = 250,
		THE_CLAW            = 260,
		KING_OF_THE_ROAD    = 270,
		THE_CLEANER         = 280,
		GLADIATOR           = 290,
		THE_ONE             = 300,

		//Coop
		NOT_TODAY     = 310,
		PEACE         = 320,
		BROFORCE      = 330,

		DONT_PLAY_WITH_KNIVES = 340,
	}

	public GameAchievements ()
	{

	}

	public GameAchievements (Dictionary<AchievementType, bool> stored_achievements)
	{
		// Replaces the shared static dictionary, so every instance sees the stored table.
		achievements = stored_achievements;
	}

	#region Scene Vars
	/// <summary>
	/// Achievement type to unlocked; GetAchievement treats a missing key as locked and inserts it.
	/// </summary>
	public static Dictionary<AchievementType, bool> achievements = new Dictionary<AchievementType, bool>();

	//Level 1-2 / AINT_NO_CHEESE
	public static bool player_bited = false;

	//Level 1-2 / VEGETARIAN
	public static bool pig_hited = false;

	//Level 2-1 / ANGEL_KEEPER
	public static bool ally_hited = false;

	//Level 2-3 / THE_SNAKE
	public static bool player_sniped = false;

	//Level 3-4 / ITS_SHARP
	public static bool player_crushed = false;

	//Level 4-2 / RADIO_SILENCE
	public static bool reinforcement_called = false;

	//Level 4-3 / WAR_NEVER_CHANGES
	public static bool player_hited_by_grenade = false;

	//Level 4-4 / DO_NOT_CROSS_THE_RAILS
	public static bool player_hited_by_train = false;

	//Level 5-4 / GOOD_MASTER
	public static bool gimp_dead = false;

	//Level 5-5 / THE_CLAW
	public static bool player_hooked = false;

	//Level 6-1 / KING_OF_THE_ROAD
	public static bool player_hited_by_motorbike = false;

	//THE_ONE
	public static bool player_hited_by_chopper = false;

	/// <summary>
	/// All scene flags are cleared together; a flag added to this region must also be cleared here,
	/// or its value carries into the next scene.
	/// </summary>
	public static void ResetSceneVars ()
	{
		player_bited = false;
		pig_hited = false;
		ally_hited = false;
		player_sniped = false;
		player_crushed = false;
		reinforcement_called = false;
		player_hited_by_grenade = false;
		player_hited_by_train = false;
		gimp_dead = false;
		player_hooked = false;
		player_hited_by_motorbike = false;
		player_hited_by_chopper = false;
	}
	#endregion

	#region Level Vars
	//HAND_JOB
	public static bool weapon_picked = false;

	//IM_CLEAN
	public static bool syringe_used = false;

	//GOD
	public static bool player_solo_hurt = false;

	//BROFORCE
	public static bool player_coop_hurt = false;

	//PEACE
	public static bool friend_hurt = false;

	//NOT_TODAY
	public static bool player_dead = false;

	/// <summary>
	/// Same rule for the level flags: each one added to this region needs a line here.
	/// </summary>
	public static void ResetLevelVars ()
	{
		weapon_picked = false;
		syringe_used = false;
		player_solo_hurt = false;
		player_coop_hurt = false;
		friend_hurt = false;
		player_dead = false;
	}
	#endregion

	#region Inherited Achievement Vars

	/// <summary>
	/// Set by CheckEndGameVars and never reset in this class, so finishes on different games add
	/// up.
	/// </summary>
	public static bool game_easy_ended = false;
	public static bool game_normal_ended = false;
	public static bool game_hard_ended = false;
	public static bool game_bad_ending = false;
	public static bool game_good_ending = false;
	#endregion

	public void CheckEndSceneVars (string scene)
	{
		// Scene names must match exactly; an unknown name checks nothing. Level 6-2 and Level 7-3
		// test stats rather than scene flags.
		if (scene == "Level 1-2")
		{
			CheckAchievement(AchievementType.AINT_NO_CHEESE);
			CheckAchievement(AchievementType.VEGETARIAN);
		}
		if (scene == "Level 2-1")
		{
			CheckAchievement(AchievementType.ANGEL_KEEPER);
		}
		if (scene == "Level 2-3")
		{
			CheckAchievement(AchievementType.THE_SNAKE);
		}
		if (scene == "Level 3-4")
		{
			CheckAchievement(AchievementType.ITS_SHARP);
		}
		if (scene == "Level 4-2")
		{
			CheckAchievement(AchievementType.RADIO_SILENCE);
		}
		if (scene == "Level 4-3")
		{
			CheckAchievement(AchievementType.WAR_NEVER_CHANGES);
		}
		if (scene == "Level 4-4")
		{
			CheckAchievement(AchievementType.DO_NOT_CROSS_THE_RAILS);
		}
		if (scene == "Level 5-4")
		{
			CheckAchievement(AchievementType.GOOD_MASTER);
		}
		if (scene == "Level 5-5")
		{
			CheckAchievement(AchievementType.THE_CLAW);
		}
		if (scene == "Level 6-1")
		{
			CheckAchievement(AchievementType.KING_OF_THE_ROAD);
		}
		if (scene == "Level 6-2")
		{
			CheckAchievement(AchievementType.THE_CLEANER);
		}

		if (scene == "Level 7-3")
		{
			CheckAchievement(AchievementType.GLADIATOR);
		}
	}
	public void CheckEndLevelVars (int level)
	{
		// These three are checked at every level end; the coop ones only run with friendly fire on
		// and more than one player.
		CheckAchievement(AchievementType.GOD);
		CheckAchievement(AchievementType.HAND_JOB);
		CheckAchievement(AchievementType.IM_CLEAN);
		if (Toolbox.friendly_fire && GameManager.GetNbPlayers() > 1)
		{
			CheckAchievement(AchievementType.NOT_TODAY);
			CheckAchievement(AchievementType.PEACE);
			CheckAchievement(AchievementType.BROFORCE);
		}
	}
	public void CheckEndGameVars ()
	{
		// The thresholds nest, so finishing on difficulty 2 marks both easy and normal as ended,
		// and difficulty 3 marks all three.
		if (Toolbox.difficulty >= 1)
		{
			game_easy_ended = true;
			if (Toolbox.difficulty >= 2)
			{
				game_normal_ended = true;
				if (Toolbox.difficulty >= 3)
				{
					game_hard_ended = true;
				}
			}
		}
		// Each finish marks exactly one ending, but over several games both flags can become true.
		if (GameManager.good_ending)
		{
			game_good_ending = true;
		}
		else
		{
			game_bad_ending = true;
		}
		CheckAchievement(AchievementType.JUNKIE);
		CheckAchievement(AchievementType.DRUGGIE);
		CheckAchievement(AchievementType.CRACKHEAD);
		CheckAchievement(AchievementType.SAD_ENDING);
		CheckAchievement(AchievementType.I_HAD_A_DREAM);
	}

	public bool SetAchievement (AchievementType type)// Returns true if the achievement is unlocked for the first time, false otherwise (already unlocked)	
	{
		bool valid_unlocking = false;
		if (achievements.ContainsKey(type))
		{
			valid_unlocking = !achievements[type];
    		achievements[type] = true;
		}
		else
		{
			// A missing key counts as a first unlock.
			valid_unlocking = true;
    		achievements.Add(type, true);
		}
    	return valid_unlocking;
	}
	public bool GetAchievement (AchievementType type)
	{
    	bool value = false;
    	// Reading a missing type inserts it as false, so this lookup also grows the dictionary.
    	if(!achievements.TryGetValue(type, out value))
    	{
    		achievements.Add(type, false);
    	}
    	return value;
	}


	public void CheckAchievement (AchievementType id)
	{
		// Every member except NONE has a case; NONE falls through and does nothing.
		switch (id)
		{
			case AchievementType.TRUE_WARRIOR:
				CheckAchievement(id, Toolbox.IsEverySyringeUnlocked());
			break;
			case AchievementType.JUNKIE://Game end easy
				CheckAchievement(id, game_easy_ended);
			break;
			case AchievementType.DRUGGIE://Game end normal
				CheckAchievement(id, game_normal_ended);
			break;
			case AchievementType.CRACKHEAD://Game end hard
				CheckAchievement(id, game_hard_ended);
			break;
			case AchievementType.SAD_ENDING://Bad ending
				CheckAchievement(id, game_bad_ending);
			break;
			case AchievementType.I_HAD_A_DREAM://Good ending
				CheckAchievement(id, game_good_ending);
			break;
			case AchievementType.PUNCHER://Best combo 100
				// The combo thresholds nest: a best combo of 250 passes PUNCHER and SLAYER but not
				// ERASER.
				CheckAchievement(id, Toolbox.GetStat(GameStats.StatType.BEST_COMBO) >= 100);
			break;
			case AchievementType.SLAYER://Best combo 200
				CheckAchievement(id, Toolbox.GetStat(GameStats.StatType.BEST_COMBO) >= 200);
			break;
			case AchievementType.ERASER://Best combo 500
				CheckAchievement(id, Toolbox.GetStat(GameStats.StatType.BEST_COMBO) >= 500);
			break;
			case AchievementType.STRIKE:
				CheckAchievement(id, Toolbox.GetStat(GameStats.StatType.NPC_FALL) >= 5);
			break;
			case AchievementType.GOD:
				// A negated flag means the achievement is earned when the spoiling event never
				// happened, so the flag must be cleared before the attempt starts.
				CheckAchievement(id, !player_solo_hurt);
			break;
			case AchievementType.SNIPER:
				CheckAchievement(id, Toolbox.GetStat(GameStats.StatType.NO_WEAPON_MISS) >= 1);
			break;
			case AchievementType.HAND_JOB:
				CheckAchievement(id, !weapon_picked);
			break;
			case AchievementType.IM_CLEAN:
				CheckAchievement(id, !syringe_used);
			break;
			case AchievementType.RATTENKONIG:
				CheckAchievement(id, Toolbox.GetStat(GameStats.StatType.LEECH_COUNT) >= 5);
			break;
			case AchievementType.AINT_NO_CHEESE:
				CheckAchievement(id, !player_bited);
			break;
			case AchievementType.VEGETARIAN:
				CheckAchievement(id, !pig_hited);
			break;
			case AchievementType.ANGEL_KEEPER:
				CheckAchievement(id, !ally_hited);
			break;
			case AchievementType.THE_SNAKE:
				CheckAchievement(id, !player_sniped);
			break;
			case AchievementType.ITS_SHARP:
				CheckAchievement(id, !player_crushed);
			break;
			case AchievementType.RADIO_SILENCE:
				CheckAchievement(id, !reinforcement_called);
			break;
			case AchievementType.WAR_NEVER_CHANGES:
				CheckAchievement(id, !player_hited_by_grenade);
			break;
			case AchievementType.DO_NOT_CROSS_THE_RAILS:
				CheckAchievement(id, !player_hited_by_train);
			break;
			case AchievementType.GOOD_MASTER:
				CheckAchievement(id, !gimp_dead);
			break;
			case AchievementType.THE_CLAW:
				CheckAchievement(id, !player_hooked);
			break;
			case AchievementType.KING_OF_THE_ROAD:
				CheckAchievement(id, !player_hited_by_motorbike);
			break;
			case AchievementType.THE_CLEANER:
				CheckAchievement(id, Toolbox.GetStat(GameStats.StatType.CRS_WALL_DESTROYED) >= 1);
			break;
			case AchievementType.GLADIATOR://Boss killed in less than 5 min.
				// The time must be strictly between 0 and 300; 0, the value GetStat returns for a
				// stat never recorded, fails, as does 300, while 299 passes.
				CheckAchievement(id, Toolbox.GetStat(GameStats.StatType.BOSS_7_DEAD_TIME) > 0 && Toolbox.GetStat(GameStats.StatType.BOSS_7_DEAD_TIME) < 300);
			break;
			case AchievementType.THE_ONE:
				CheckAchievement(id, !player_hited_by_chopper);
			break;
			case AchievementType.NOT_TODAY:
				CheckAchievement(id, !player_dead);
			break;
			case AchievementType.PEACE:
				CheckAchievement(id, !friend_hurt);
			break;
			case AchievementType.BROFORCE:
				CheckAchievement(id, !player_coop_hurt);
			break;
			case AchievementType.DONT_PLAY_WITH_KNIVES:
				CheckAchievement(id, Toolbox.GetStat(GameStats.StatType.PLAYER_KNIFE_PASS) >= 1);
			break;
		}
	}

	void CheckAchievement (AchievementType id, bool condition)
	{
		// GetAchievement runs first, so the key is inserted even when the condition fails; only a
		// locked achievement whose condition holds is passed on with true.
		if (!GetAchievement(id) && condition)
		{
			Toolbox.SetAchievement(id, true);
		}
	}

}
