/*
 * Counts game events per StatType in one static dictionary shared by every instance, so the
 * constructor taking stored_stats replaces that table for all of them. AddStat starts a missing
 * count at 1, and GetStat inserts 0 for a missing type before returning it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GameStats
{
	public enum StatType
	{
		NONE   = 0,

		PLAYER_DEAD    = 98,
		ENEMY_DEAD     = 100,
		BOSS_DEAD      = 105,
		BOSS_7_DEAD_TIME = 107,

		CRS_WALL_DESTROYED = 109,

		NPC_FALL       = 110,

		WEAPON_BREAK   = 200,
		WEAPON_CATCHED = 210,
		PLAYER_KNIFE_PASS = 211,
		NO_WEAPON_MISS = 213,

		BEST_COMBO	   = 300,
		LEECH_COUNT	   = 400,
	}

	public static Dictionary<StatType, int> stats = new Dictionary<StatType, int>();

	public GameStats ()
	{

	}

	public GameStats (Dictionary<StatType, int> stored_stats)
	{
		stats = stored_stats;
	}

	public void SetStat (StatType type, int value)
	{
		stats[type] = value;
	}
	
	public void AddStat (StatType type)
	{
    	int value = 0;
    	if(stats.TryGetValue(type, out value))
    	{
    	    stats[type]++;
    	}
    	else
    	{
    	    stats.Add(type, 1);
    	}
	}
	public int GetStat (StatType type)
	{
    	int value = 0;
    	if(!stats.TryGetValue(type, out value))
    	{
    		stats.Add(type, 0);
    	}
    	return stats[type];
	}
}
