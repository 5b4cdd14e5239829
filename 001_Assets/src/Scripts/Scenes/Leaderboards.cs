/*
 * Links the game to Steam through Steamworks.NET. Start reads the app id, user id and display
 * name, then requests current stats, and the stats-received callback copies achievements Steam
 * already reports as unlocked into the game's record. The other way, SetAchievement unlocks and
 * stores any achievement Steam reports as not yet achieved. Start and the achievement methods do
 * nothing when SteamManager is not initialized, and Start then leaves user_name as Unknown.
 */
using UnityEngine;
using System;
using Steamworks;
using System.Collections.Generic;

public class SteamScript : MonoBehaviour 
{
	protected Callback<UserStatsReceived_t> m_UsertatsReceived;
    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

    public static CGameID game_id;
    public static CSteamID user_id;

    public static string user_name;

	void Start () 
	{
		user_name = "Unknown";
		if(!SteamManager.Initialized )
		{
			return;
		}

		game_id = new CGameID(SteamUtils.GetAppID());
		user_id = SteamUser.GetSteamID();

		string player_name = SteamFriends.GetPlayerNickname(user_id);
		// A nickname the local user gave this account wins; a null or empty one falls back to the
		// persona name.
		user_name = (player_name != null && player_name != string.Empty) ? player_name : SteamFriends.GetPersonaName();

		Debug.Log(user_name);
		SteamUserStats.RequestCurrentStats();
	}

	void Update () 
	{
		if(!SteamManager.Initialized)
		{
			return;
		}
		
		if (Toolbox.debug && Input.GetKeyDown(KeyCode.F12))
		{
			//Reset achievements/stats
			SteamUserStats.ResetAllStats( true );
		}
	}

	private void OnEnable () 
	{
		if(SteamManager.Initialized)
		{
			// Unity runs OnEnable before Start, so the callbacks exist before Start calls
			// RequestCurrentStats.
			m_UsertatsReceived = Callback<UserStatsReceived_t>.Create(OnStatsReceived);
            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
		}
	}

	void OnStatsReceived (UserStatsReceived_t pCallback) 
	{
        // Replies for other game ids are ignored.
        if (pCallback.m_nGameID != game_id.m_GameID) 
        {
            return;
        }
        if (pCallback.m_eResult == EResult.k_EResultOK) 
        {
            CheckAchievements();
        }
	}

	void OnGameOverlayActivated (GameOverlayActivated_t pCallback) 
	{
        if (pCallback.m_bActive != 0) 
        {
			// Opening the overlay pauses the game; closing it does not unpause it here.
			GameManager.Pause(1);
        }
	}

	public void CheckAchievements ()
	{
		if(!SteamManager.Initialized)
		{
			return;
		}

		GameAchievements.AchievementType[] listValues = Enum.GetValues(typeof(GameAchievements.AchievementType)) as GameAchievements.AchievementType[];
		foreach (GameAchievements.AchievementType entry in listValues)
		{
			if (entry == GameAchievements.AchievementType.NONE)
			{
				continue;
			}
			bool is_achieved = false;
			// Each enum member's name is used as the Steam API name, so renaming a member changes
			// which Steam achievement it maps to.
			if(SteamUserStats.GetAchievement(entry.ToString(), out is_achieved) && is_achieved == true )
			{
				Toolbox.SetAchievement(entry, false);
			}
		}
	}

	public void CheckAchievements (Dictionary<GameAchievements.AchievementType, bool> achievements)
	{
		foreach(KeyValuePair<GameAchievements.AchievementType, bool> achievement in achievements)
		{
			if (achievement.Value)
			{
				SetAchievement(achievement.Key);
			}
		}
	}

	public void SetAchievement(GameAchievements.AchievementType id) 
	{
		if(!SteamManager.Initialized)
		{
			return;
		}

        bool is_achieved = false;
        // Unlocks only when Steam reads the achievement successfully and reports it locked;
        // StoreStats then sends the change.
        if (SteamUserStats.GetAchievement (id.ToString(), out is_achieved) && is_achieved == false) 
		{
            SteamUserStats.SetAchievement(id.ToString());
            SteamUserStats.StoreStats();
        }
	}

	public string GetUserName (CSteamID steam_id)
	{
		string player_name = SteamFriends.GetPlayerNickname(user_id);
		return (player_name != null && player_name != string.Empty) ? player_name : SteamFriends.GetFriendPersonaName(steam_id);
	}

	private void OnApplicationQuit()
	{
		Destroy(gameObject);
	}
}
