/*
 * Implements the platform hooks with Steamworks.NET: achievements, online status, and leaderboard
 * downloads and uploads. Leaderboard requests are queued per leaderboard name. The first request
 * for a name starts a coroutine that finds the leaderboard, and entries are then downloaded one
 * queued request at a time; each download callback pops the front request and starts the next.
 * Each CallResult is shared by all calls of its kind, so every coroutine waits until its
 * CallResult is idle before setting a new call. Downloaded entries become LeaderboardEntry objects
 * and go to Toolbox's leaderboards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class PlatformInterfaceSteam : PlatformInterface
{
	public PlatformInterfaceSteam ()
	{
	}

	/// <summary>
	/// A request type plus a 1-based rank range. Only GLOBAL_RANGE requests read start and end.
	/// </summary>
	class LeaderboardRequest
	{
		public LeaderboardRequest(GameLeaderboards.RequestType request_type, int start, int end)
		{
			this.request_type = request_type;
			this.start = start;
			this.end = end;
		}

		public GameLeaderboards.RequestType request_type;
		public int start;
		public int end;
	};

	class LeaderboardRequestQueue
	{
		private List<LeaderboardRequest> requests;

		public LeaderboardRequestQueue()
		{
			requests = new List<LeaderboardRequest>();
		}

		public bool Empty
		{
			get { return requests.Count == 0; }
		}

		public LeaderboardRequest Front
		{
			get { return Empty ? null : requests[0]; }
		}

		public void AddRequest(LeaderboardRequest new_request)
		{
			// A new GLOBAL_RANGE request is dropped only when a pending range contains it. With
			// 1..30 pending, 11..30 is dropped and 21..40 is queued. Any other type is dropped
			// when a request of the same type is already pending.
			foreach (LeaderboardRequest request in requests)
			{
				if (request.request_type != new_request.request_type)
					continue;

				//Ranges already covered by a pending request are skipped, other types are only queued once
				if (request.request_type == GameLeaderboards.RequestType.GLOBAL_RANGE)
				{
					if (request.start <= new_request.start && request.end >= new_request.end)
						return;
				}
				else
					return;
			}

			requests.Add(new_request);
		}

		public void PopFront()
		{
			if (!Empty)
				requests.RemoveAt(0);
		}
	};

	protected Callback<UserStatsReceived_t> m_UsertatsReceived;
	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

	/// <summary>
	/// Keyed by leaderboard name. The callbacks look up queues through GetLeaderboardName, so that
	/// name must match the one the requests were queued under.
	/// </summary>
	private Dictionary<string, LeaderboardRequestQueue> pending_requests = new Dictionary<string, LeaderboardRequestQueue>();
	private CallResult<LeaderboardFindResult_t> LeaderboardFindResult;
	private CallResult<LeaderboardScoresDownloaded_t> LeaderboardScoreDownloaded;
	private CallResult<LeaderboardScoreUploaded_t>LeaderboardScoreUploaded;
	/// <summary>
	/// Static, and keyed by handle value. OnSetLeaderBoardScore searches it by name, so a score is
	/// uploaded only to a leaderboard that an earlier download request has found.
	/// </summary>
	private static Dictionary<ulong, SteamLeaderboard_t> loaded_leaderboards = new Dictionary<ulong, SteamLeaderboard_t>();
	/// <summary>
	/// Name of the leaderboard whose FindLeaderboard call is in flight, used to drop its queue if
	/// the find fails.
	/// </summary>
	private string finding_leaderboard_id;

	public static CGameID game_id;
	public static CSteamID user_id;
	public static string user_name;

	protected override void OnStart()
	{
		// Set before the initialization check, so a name exists even when Steam is not running.
		user_name = "Unknown";

		if(SteamManager.Initialized == false)
			return;

		game_id =  new CGameID(Steamworks.SteamUtils.GetAppID());
		user_id = SteamUser.GetSteamID();

		// Quits when the logged-in account differs from the app owner that SteamApps reports.
		if(user_id.m_SteamID!=Steamworks.SteamApps.GetAppOwner().m_SteamID)
			Application.Quit();
		string name = SteamFriends.GetPlayerNickname(user_id);
		// Uses the nickname set for this user if there is one, and falls back to the persona name
		// when it is null or empty.
		user_name = name != null && name != string.Empty ? name : Steamworks.SteamFriends.GetPersonaName();

		if (SteamManager.Initialized)
		{
			m_UsertatsReceived = Callback<UserStatsReceived_t>.Create(OnStatsReceived);
			m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
			// The CallResults are created only here. Without Steam they stay null, which is why
			// the leaderboard paths check SteamManager.Initialized first.
			LeaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create((r, f) => OnLeaderboardFindResult (r, f));
			LeaderboardScoreDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create((r, f) => OnLeaderboardScoreDownloaded (r, f) );
			LeaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create((r, f) => OnLeaderboardScoreUploaded (r, f) );

		}

		// The answer arrives in OnStatsReceived, which then runs CheckAchievements.
		SteamUserStats.RequestCurrentStats();
	}

	private void OnStatsReceived(UserStatsReceived_t pCallback)
	{
		// Stats callbacks for other game IDs are ignored.
		if (pCallback.m_nGameID != game_id.m_GameID)
			return;

		if (pCallback.m_eResult == EResult.k_EResultOK)
			CheckAchievements ();
	}

	private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
	{
		// Pauses when the overlay opens; nothing here unpauses when it closes.
		if (pCallback.m_bActive != 0)
			GameManager.Pause (1);
	}

	protected override void OnAchievementUnlock(GameAchievements.AchievementType id, int controllerSlot)
	{
		if(SteamManager.Initialized == false)
			return;

		string achievement_id = id.ToString ();
		bool achievement_unlocked = false;
		// GetAchievement returns false for a name Steam does not know, and then nothing is set.
		// StoreStats is called only when an unlock actually changes.
		if (SteamUserStats.GetAchievement (achievement_id, out achievement_unlocked))
		{
			if (!achievement_unlocked)
			{
				SteamUserStats.SetAchievement (achievement_id);
				SteamUserStats.StoreStats ();
			}
		}
	}

	protected override void OnGetAchievementStatus ()
	{
		if(SteamManager.Initialized == false)
			return;

		// Copies the Steam state into the local state: each enum value except NONE that Steam
		// reports as unlocked is marked through Toolbox.SetAchievement.
		GameAchievements.AchievementType[] values = System.Enum.GetValues (typeof(GameAchievements.AchievementType)) as GameAchievements.AchievementType[];
		foreach (GameAchievements.AchievementType type in values)
		{
			if (type == GameAchievements.AchievementType.NONE)
				continue;

			string achievement_id = type.ToString ();
			bool achievement_unlocked = false;
			if (!SteamUserStats.GetAchievement (achievement_id, out achievement_unlocked))
				continue;

			if (achievement_unlocked)
				Toolbox.SetAchievement (type, false);
		}
	}

	protected override void OnCheckAchievements(Dictionary<GameAchievements.AchievementType, bool> achievements)
	{
		foreach (KeyValuePair<GameAchievements.AchievementType, bool> pair in achievements)
		{
			// Only true entries lead to an unlock; false entries never relock anything on Steam.
			if (pair.Value)
				SetAchievement (pair.Key);
		}
	}

	public void SetAchievement(GameAchievements.AchievementType id)
	{
		if(SteamManager.Initialized == false)
			return;

		string achievement_id = id.ToString ();
		bool unlocked_achievement = false;
		if (SteamUserStats.GetAchievement (achievement_id, out unlocked_achievement) && !unlocked_achievement)
		{
			SteamUserStats.SetAchievement (achievement_id);
			SteamUserStats.StoreStats ();
		}
	}

	protected override bool PlatformIsOnline()
	{
		return SteamManager.Initialized && SteamUser.BLoggedOn ();
	}

	protected override void OnGetFriendLeaderboardData(string leaderboard_id)
	{ 
		LeaderboardRequest request = new LeaderboardRequest (GameLeaderboards.RequestType.FRIENDS, 0, 0);
		AddLeaderboardRequest (leaderboard_id, request);
	}

	protected override void OnGetLeaderboardEntryForPlayer(string leaderboard_id)
	{
		// A single player's entry is served by the same around-player download.
		OnGetGlobalLeaderboardDataForPlayerPage (leaderboard_id);
	}

	protected override void OnGetGlobalLeaderboardDataForPlayerPage(string leaderboard_id)
	{
		LeaderboardRequest request = new LeaderboardRequest (GameLeaderboards.RequestType.GLOBAL_AROUND_PLAYER, 0, 0);
		AddLeaderboardRequest (leaderboard_id, request);
	}

	protected override void OnGetGlobalLeaderboardDataForPage(string leaderboard_id, int page)
	{
		LeaderboardRequest request = new LeaderboardRequest (GameLeaderboards.RequestType.GLOBAL_RANGE, 
			10 * page + 1, 10 * page + 10);
		AddLeaderboardRequest (leaderboard_id, request);
	}

	private void AddLeaderboardRequest(string leaderboard_id, LeaderboardRequest request)
	{
		if(SteamManager.Initialized == false)
			return;

		LeaderboardRequestQueue request_queue;
		if (!pending_requests.TryGetValue (leaderboard_id, out request_queue))
		{
			request_queue = new LeaderboardRequestQueue ();
			pending_requests[leaderboard_id] = request_queue;
		}

		//Widen ranged requests by one page on each side
		if (request.request_type == GameLeaderboards.RequestType.GLOBAL_RANGE)
		{
			// The range is widened by one page on each side, so page 2 becomes 11..40 before the
			// deduplication check.
			request.start -= 10;
			request.end += 10;
		}

		//Add the request to the queue
		bool queue_is_empty = request_queue.Empty;
		request_queue.AddRequest (request);

		//If queue is empty, start downloading leaderboard entries when possible
		if (queue_is_empty)
			Toolbox.Instance.StartCoroutine (WaitAndGetLeaderboard(leaderboard_id));
	}

	/// <summary>
	/// The end-of-frame wait lets requests made in the same frame gather in the queue before the
	/// find starts.
	/// </summary>
	IEnumerator WaitAndGetLeaderboard(string id)
	{
		//Wait 1 frame to let additional requests get queued
		yield return new WaitForEndOfFrame ();

		//Wait for the CallResult to be available
		while (LeaderboardFindResult.IsActive ()) {
			yield return new WaitForEndOfFrame ();
		}

		// Recorded just before the call, so a failed find knows which queue to discard.
		finding_leaderboard_id = id;
		SteamAPICall_t handle = SteamUserStats.FindLeaderboard (id);
		LeaderboardFindResult.Set (handle, null);
	}

	void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
	{
		if (bIOFailure || pCallback.m_bLeaderboardFound == 0)
		{
			// A failed or missing leaderboard discards every pending request for that name.
			if (finding_leaderboard_id != null)
				pending_requests.Remove (finding_leaderboard_id);
		}
		else
		{
			SteamLeaderboard_t leaderboard = pCallback.m_hSteamLeaderboard;
			// Any earlier entry for the same handle is replaced, leaving one entry per handle.
			if(loaded_leaderboards.ContainsKey(leaderboard.m_SteamLeaderboard))
				loaded_leaderboards.Remove(leaderboard.m_SteamLeaderboard);
			loaded_leaderboards.Add(leaderboard.m_SteamLeaderboard, leaderboard);
			Leaderboard local_leaderboard = Toolbox.Instance.GetOrCreateLeaderboard (SteamUserStats.GetLeaderboardName(leaderboard));
			// The total entry count is stored before any entries are downloaded.
			local_leaderboard.SetTotalEntryCount (SteamUserStats.GetLeaderboardEntryCount (leaderboard));
			GetLeaderboardEntries (leaderboard);
		}
	}

	void GetLeaderboardEntries(SteamLeaderboard_t leaderboard)
	{
		if(SteamManager.Initialized == false)
			return;

		Toolbox.Instance.StartCoroutine (WaitAndDownloadLeaderboardEntries(leaderboard));
	}

	IEnumerator WaitAndDownloadLeaderboardEntries(SteamLeaderboard_t leaderboard)
	{
		//Wait 1 frame
		yield return new WaitForEndOfFrame ();

		//Wait for the CallResult to be available
		while (LeaderboardScoreDownloaded.IsActive ()) {
			yield return new WaitForEndOfFrame ();
		}

		LeaderboardRequestQueue request_queue;
		// A missing queue, for example one removed after a failed find, ends the chain for this
		// leaderboard.
		if (!pending_requests.TryGetValue (SteamUserStats.GetLeaderboardName (leaderboard), out request_queue))
			yield break;

		LeaderboardRequest current_request = request_queue.Front;
		if (current_request == null)
			yield break;

		SteamAPICall_t handle = SteamAPICall_t.Invalid;

		switch (current_request.request_type) 
		{
		case GameLeaderboards.RequestType.GLOBAL_RANGE:
			handle = SteamUserStats.DownloadLeaderboardEntries (leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 
				current_request.start, current_request.end);
			break;
		case GameLeaderboards.RequestType.GLOBAL_AROUND_PLAYER:
			// Asks for up to 30 entries above and 30 below the current user's own entry.
			handle = SteamUserStats.DownloadLeaderboardEntries (leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 
				-30, 30);
			break;
		case GameLeaderboards.RequestType.FRIENDS:
			handle = SteamUserStats.DownloadLeaderboardEntries (leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 0, 0);
			break;
		}

		// An unhandled request type leaves the handle invalid. That request is then dropped and
		// the next one is tried, because no callback will pop it.
		if (handle != SteamAPICall_t.Invalid)
			LeaderboardScoreDownloaded.Set (handle, null);
		else 
		{
			request_queue.PopFront ();

			if (!request_queue.Empty)
				GetLeaderboardEntries(leaderboard);
		}
	}
		
	void OnLeaderboardScoreDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		string leaderboard_name = SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);

		LeaderboardRequestQueue request_queue;
		if (!pending_requests.TryGetValue (leaderboard_name, out request_queue))
			return;

		// Only the front request is ever downloaded, so the front is taken to be the one this
		// result answers.
		LeaderboardRequest current_request = request_queue.Front;
		if (current_request == null)
			return;

		request_queue.PopFront ();

		Leaderboard leaderboard = Toolbox.Instance.GetOrCreateLeaderboard (leaderboard_name);

		int entries = pCallback.m_cEntryCount;
		// An empty around-player result marks the player as unranked. Empty results of other types
		// pass an empty list on.
		if (entries == 0 && current_request.request_type == GameLeaderboards.RequestType.GLOBAL_AROUND_PLAYER)
			leaderboard.SetPlayerIsUnranked (true);
		else 
		{
			List<LeaderboardEntry> loaded_entries = new List<LeaderboardEntry>();
			for (int i = 0; i < pCallback.m_cEntryCount; ++i) 
			{
				LeaderboardEntry_t entry;
				// Size 3 matches the detail count passed to the call.
				int[] details = new int[3];
				if (!SteamUserStats.GetDownloadedLeaderboardEntry (pCallback.m_hSteamLeaderboardEntries, i, out entry, details, 3))
					continue;

				LeaderboardEntry local_entry = new LeaderboardEntry ();
				// Marks the entry that belongs to the account currently logged in.
				local_entry.isPlayer = SteamUser.GetSteamID ().m_SteamID == entry.m_steamIDUser.m_SteamID;
				local_entry.playerId = entry.m_steamIDUser.m_SteamID.ToString();
				local_entry.playerName = GetUserName (entry.m_steamIDUser);
				local_entry.playerScore = entry.m_nScore;
				local_entry.serialRank = entry.m_nGlobalRank;
				local_entry.rank = entry.m_nGlobalRank;
				loaded_entries.Add (local_entry);
			}

			if (current_request.request_type == GameLeaderboards.RequestType.FRIENDS)
				leaderboard.AddFriendEntries (loaded_entries);
			else
				leaderboard.AddEntries (loaded_entries);
		}

		// Listeners are notified even when only the unranked flag changed.
		Toolbox.Instance.LeaderboardDataChanged (leaderboard);

		//Check the queue for more leaderboard downloads
		if (!request_queue.Empty)
			GetLeaderboardEntries(pCallback.m_hSteamLeaderboard);
	}
		
	protected override void OnSetLeaderBoardScore(string leaderboard_name, int score)
	{
		if(SteamManager.Initialized == false)
			return;

		// A handle value of 0 means no loaded leaderboard has this name, and the upload is
		// skipped.
		SteamLeaderboard_t handle = new SteamLeaderboard_t(0);
		foreach (SteamLeaderboard_t search_handle in loaded_leaderboards.Values) 
		{
			if (SteamUserStats.GetLeaderboardName (search_handle) == leaderboard_name) 
			{
				handle = search_handle;
				break;
			}
		}

		if (handle.m_SteamLeaderboard != 0)
			Toolbox.Instance.StartCoroutine (WaitAndUploadLeaderboardData (handle, score));
	}

	IEnumerator WaitAndUploadLeaderboardData(SteamLeaderboard_t leaderboard, int score)
	{
		//Wait for the CallResult to be available
		while (LeaderboardScoreUploaded.IsActive ()) {
			yield return new WaitForEndOfFrame ();
		}

		yield return new WaitForEndOfFrame ();

		int[] details = new int[3];
		// KeepBest makes Steam keep the user's existing score when it is better than this one.
		SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore (leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, details, 3);
		LeaderboardScoreUploaded.Set (handle, null);
	}

	/// <summary>
	/// The result of the upload is not used.
	/// </summary>
	void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
	{
	}

	public string GetUserName(CSteamID steam_id)
	{
		return Steamworks.SteamFriends.GetFriendPersonaName (steam_id);
	}

	protected override void OnLateUpdate()
	{
		if(SteamManager.Initialized == false)
			return;

		//Reset steam stats for developper purpose
		if (Toolbox.debug) 
		{
			if (Input.GetKeyDown (KeyCode.F12))
				Steamworks.SteamUserStats.ResetAllStats (true);
		}
	}
}
