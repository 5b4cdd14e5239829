// Stands in for Steamworks.NET's handle types, enums and callback structs that the game reads.
namespace Steamworks
{
	/// <summary>
	/// Only the members the game reads are defined. EResult has just OK, the upload method has just
	/// KeepBest, and LeaderboardEntry_t has no details count or UGC handle.
	/// </summary>
	public enum EResult { k_EResultOK = 1 }

	public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal = 0, k_ELeaderboardDataRequestGlobalAroundUser = 1, k_ELeaderboardDataRequestFriends = 2 }

	public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1 }

	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong id) { m_SteamID = id; }
	}

	public struct CGameID
	{
		public ulong m_GameID;

		public CGameID(uint nAppID) { m_GameID = nAppID; }
	}

	public struct SteamAPICall_t
	{
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }

		public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y) { return x.m_SteamAPICall == y.m_SteamAPICall; }
		public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y) { return !(x == y); }
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;

		public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoreUploaded_t
	{
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public ulong m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
	}
}
