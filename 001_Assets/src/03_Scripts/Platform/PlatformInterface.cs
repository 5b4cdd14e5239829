using System.Collections.Generic;

// What a platform (Steam...) gives the game through PlatformManager: achievements, leaderboards and the online status.
// The public calls run the protected hooks that a platform's subclass (PlatformInterfaceSteam) fills in.
public class PlatformInterface
{
	public delegate void OnlineStatusChangedEventHandler();
	public event OnlineStatusChangedEventHandler OnlineStatusChangedEvent;

	private bool online = false;

	public void Start()
	{
		OnStart();
	}

	public void LateUpdate()
	{
		OnLateUpdate();

		bool is_online = IsOnline();
		if (is_online != online)
		{
			online = is_online;
			if (OnlineStatusChangedEvent != null)
				OnlineStatusChangedEvent();
		}
	}

	// The platform's unlocked achievements are taken into the game
	public void CheckAchievements()
	{
		OnGetAchievementStatus();
	}

	// The game's unlocked achievements are given to the platform
	public void CheckAchievements(Dictionary<GameAchievements.AchievementType, bool> achievements)
	{
		OnCheckAchievements(achievements);
	}

	public void AchievementUnlock(GameAchievements.AchievementType id, int controllerSlot)
	{
		OnAchievementUnlock(id, controllerSlot);
	}

	// The menu draws the leaderboards itself: the platform has no screen of its own to open or close
	public void BeginDisplayLeaderboards()
	{
	}

	public void EndDisplayLeaderboards()
	{
	}

	public void GetFriendLeaderboardData(string leaderboard_id)
	{
		OnGetFriendLeaderboardData(leaderboard_id);
	}

	public void GetLeaderboardEntryForPlayer(string leaderboard_id)
	{
		OnGetLeaderboardEntryForPlayer(leaderboard_id);
	}

	public void GetGlobalLeaderboardDataForPlayerPage(string leaderboard_id)
	{
		OnGetGlobalLeaderboardDataForPlayerPage(leaderboard_id);
	}

	public void GetGlobalLeaderboardDataForPage(string leaderboard_id, int page)
	{
		OnGetGlobalLeaderboardDataForPage(leaderboard_id, page);
	}

	public void SetLeaderBoardScore(string leaderboard_name, int score)
	{
		OnSetLeaderBoardScore(leaderboard_name, score);
	}

	public bool IsOnline()
	{
		return PlatformIsOnline();
	}

	protected virtual void OnStart() { }
	protected virtual void OnLateUpdate() { }
	protected virtual void OnAchievementUnlock(GameAchievements.AchievementType id, int controllerSlot) { }
	protected virtual void OnGetAchievementStatus() { }
	protected virtual void OnCheckAchievements(Dictionary<GameAchievements.AchievementType, bool> achievements) { }
	protected virtual bool PlatformIsOnline() { return false; }
	protected virtual void OnGetFriendLeaderboardData(string leaderboard_id) { }
	protected virtual void OnGetLeaderboardEntryForPlayer(string leaderboard_id) { }
	protected virtual void OnGetGlobalLeaderboardDataForPlayerPage(string leaderboard_id) { }
	protected virtual void OnGetGlobalLeaderboardDataForPage(string leaderboard_id, int page) { }
	protected virtual void OnSetLeaderBoardScore(string leaderboard_name, int score) { }
}
