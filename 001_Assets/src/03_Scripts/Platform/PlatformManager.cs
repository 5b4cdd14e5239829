/*
 * Wraps one PlatformInterface, created here as the Steam implementation, in a Unity component that
 * survives scene loads. Awake hooks the interface's online-status event and re-raises it through
 * OnlineStatusChangedEvent, so listeners subscribe here rather than to the interface. Start runs
 * the interface's Start, and every frame Update runs its LateUpdate. The other public methods pass
 * their arguments straight through; SetAchievement and UnlockAchievement both end in
 * AchievementUnlock.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlatformManager : MonoBehaviour
{
	public delegate void OnlineStatusChangedEventHandler();

	PlatformInterface platformInterface = new PlatformInterfaceSteam();
	public event OnlineStatusChangedEventHandler OnlineStatusChangedEvent;

	/// <summary>
	/// Set by the first instance to run Awake; any later instance destroys its own game object.
	/// </summary>
	public static PlatformManager Instance;

	// Use this for initialization
	void Awake ()
	{
		platformInterface.OnlineStatusChangedEvent += new PlatformInterface.OnlineStatusChangedEventHandler (OnOnlineStatusChanged);

		if (Instance == null)
			Instance = this;
		else if (Instance != this)
			Destroy (gameObject);   

		DontDestroyOnLoad (this);
	}

	void OnOnlineStatusChanged()
	{
		// An event with no subscribers is null, and invoking it would throw a
		// NullReferenceException.
		if (OnlineStatusChangedEvent != null)
			OnlineStatusChangedEvent ();

	}

	// Use this for initialization
	void Start ()
	{
		platformInterface.Start ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// This runs from Unity's Update, so the interface's LateUpdate hook runs once per frame,
		// before any LateUpdate callbacks.
		platformInterface.LateUpdate ();
	}

	public void CheckAchievements()
	{
		platformInterface.CheckAchievements ();
	}

	public void CheckAchievements(Dictionary<GameAchievements.AchievementType, bool> achievements)
	{
		platformInterface.CheckAchievements (achievements);
	}

	public void BeginDisplayLeaderboards()
	{
		platformInterface.BeginDisplayLeaderboards ();
	}

	public void EndDisplayLeaderboards()
	{
		platformInterface.EndDisplayLeaderboards ();
	}

	public void GetFriendLeaderboardData(string leaderboard_id)
	{
		platformInterface.GetFriendLeaderboardData (leaderboard_id);
	}

	public void GetLeaderboardEntryForPlayer(string leaderboard_id)
	{
		platformInterface.GetLeaderboardEntryForPlayer (leaderboard_id);
	}

	public void GetGlobalLeaderboardDataForPlayerPage(string leaderboard_id)
	{
		platformInterface.GetGlobalLeaderboardDataForPlayerPage (leaderboard_id);
	}

	public void GetGlobalLeaderboardDataForPage(string leaderboard_id, int page)
	{
		platformInterface.GetGlobalLeaderboardDataForPage (leaderboard_id, page);
	}

	public bool IsOnline()
	{
		return platformInterface.IsOnline();
	}

	public void SetAchievement(GameAchievements.AchievementType type, int controller = 0)
	{
		platformInterface.AchievementUnlock (type, controller);
	}

	public void SetLeaderboardData(string leaderboard_name, int score)
	{
		platformInterface.SetLeaderBoardScore (leaderboard_name, score);
	}

	public void UnlockAchievement(GameAchievements.AchievementType id, int controllerSlot = 0)
	{
		platformInterface.AchievementUnlock (id, controllerSlot);
	}

	void OnApplicationQuit()
	{
		Destroy (gameObject);
	}
}
