// Stands in for the Steam client as Steamworks.NET reaches it (SteamUser, SteamFriends, SteamUtils, SteamApps, SteamUserStats):
// one logged-on user, achievements and leaderboards kept in memory, asynchronous answers delivered when callbacks run.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	/// <summary>
	/// Every call answers for one fixed user on a fixed app id, and BLoggedOn is always true.
	/// StoreStats posts no UserStatsStored_t callback, as Steam's does. Score details passed to
	/// uploads are dropped, so a downloaded entry never fills pDetails.
	/// </summary>
	public static class SteamUser
	{
		internal static readonly CSteamID user = new CSteamID(76561198000000001UL);

		public static CSteamID GetSteamID() { return user; }

		public static bool BLoggedOn() { return true; }
	}

	public static class SteamFriends
	{
		internal const string persona_name = "Player";

		public static string GetPersonaName() { return persona_name; }

		// The user has set no nickname for anyone.
		public static string GetPlayerNickname(CSteamID steamIDPlayer) { return null; }

		public static string GetFriendPersonaName(CSteamID steamIDFriend) { return steamIDFriend.m_SteamID == SteamUser.user.m_SteamID ? persona_name : "[unknown]"; }
	}

	public static class SteamUtils
	{
		/// <summary>
		/// A fixed id, not the id of the app the process was started as.
		/// </summary>
		public static uint GetAppID() { return 480; }
	}

	public static class SteamApps
	{
		// Someone other than the user owns the app: the user has not bought it.
		static CSteamID owner = new CSteamID(76561198000000002UL);

		public static CSteamID GetAppOwner() { return owner; }

		// For a test's own call only.
		public static void TestSetOwner(CSteamID new_owner) { owner = new_owner; }
	}

	public static class SteamUserStats
	{
		static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
		static readonly List<string> board_names = new List<string>();
		static readonly List<Dictionary<ulong, int>> board_scores = new List<Dictionary<ulong, int>>();
		static readonly List<LeaderboardEntry_t[]> downloads = new List<LeaderboardEntry_t[]>();

		// Every achievement the game names is defined.
		public static bool GetAchievement(string pchName, out bool pbAchieved) { achievements.TryGetValue(pchName, out pbAchieved); return true; }

		public static bool SetAchievement(string pchName) { achievements[pchName] = true; return true; }

		public static bool StoreStats() { return true; }

		public static bool RequestCurrentStats()
		{
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = new CGameID(SteamUtils.GetAppID()).m_GameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			if (bAchievementsToo)
				achievements.Clear();
			return true;
		}

		// Every board the game names exists on the Steam site; a handle is the board's index + 1.
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			if (!board_names.Contains(pchLeaderboardName))
			{
				board_names.Add(pchLeaderboardName);
				board_scores.Add(new Dictionary<ulong, int>());
			}
			SteamLeaderboard_t board = new SteamLeaderboard_t((ulong)board_names.IndexOf(pchLeaderboardName) + 1);
			return SteamAPI.Call(new LeaderboardFindResult_t { m_hSteamLeaderboard = board, m_bLeaderboardFound = 1 });
		}

		public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard) { return board_names[(int)hSteamLeaderboard.m_SteamLeaderboard - 1]; }

		public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard) { return board_scores[(int)hSteamLeaderboard.m_SteamLeaderboard - 1].Count; }

		// Time boards ("..._TIME") rank the lowest first, the others the highest.
		static bool Ascending(SteamLeaderboard_t board) { return GetLeaderboardName(board).EndsWith("_TIME"); }

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			Dictionary<ulong, int> scores = board_scores[(int)hSteamLeaderboard.m_SteamLeaderboard - 1];
			ulong user = SteamUser.user.m_SteamID;
			if (eLeaderboardUploadScoreMethod != ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest || !scores.TryGetValue(user, out int best) || (Ascending(hSteamLeaderboard) ? nScore < best : nScore > best))
				scores[user] = nScore;
			// Steam's LeaderboardScoreUploaded_t reports success, the score and the rank change,
			// but this one carries no fields.
			return SteamAPI.Call(new LeaderboardScoreUploaded_t());
		}

		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			Dictionary<ulong, int> scores = board_scores[(int)hSteamLeaderboard.m_SteamLeaderboard - 1];
			List<LeaderboardEntry_t> ranked = (Ascending(hSteamLeaderboard) ? scores.OrderBy(s => s.Value) : scores.OrderByDescending(s => s.Value))
				.Select((s, i) => new LeaderboardEntry_t { m_steamIDUser = new CSteamID(s.Key), m_nGlobalRank = i + 1, m_nScore = s.Value }).ToList();
			int user_rank = ranked.FindIndex(e => e.m_steamIDUser.m_SteamID == SteamUser.user.m_SteamID) + 1;
			IEnumerable<LeaderboardEntry_t> chosen;
			if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal)
				chosen = ranked.Where(e => e.m_nGlobalRank >= nRangeStart && e.m_nGlobalRank <= nRangeEnd);
			else if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
				chosen = user_rank == 0 ? new LeaderboardEntry_t[0] : ranked.Where(e => e.m_nGlobalRank >= user_rank + nRangeStart && e.m_nGlobalRank <= user_rank + nRangeEnd);
			else
				chosen = ranked.Where(e => e.m_steamIDUser.m_SteamID == SteamUser.user.m_SteamID); // the user has no friends here
			downloads.Add(chosen.ToArray());
			return SteamAPI.Call(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_hSteamLeaderboardEntries = (ulong)downloads.Count, m_cEntryCount = downloads[downloads.Count - 1].Length });
		}

		public static bool GetDownloadedLeaderboardEntry(ulong hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default(LeaderboardEntry_t);
			if (hSteamLeaderboardEntries < 1 || hSteamLeaderboardEntries > (ulong)downloads.Count || index < 0 || index >= downloads[(int)hSteamLeaderboardEntries - 1].Length)
				return false;
			pLeaderboardEntry = downloads[(int)hSteamLeaderboardEntries - 1][index];
			return true;
		}
	}
}
