/*
 * Caches leaderboard rows keyed by serial rank, a 1-based position, with a reverse map from player
 * id to serial rank and a sorted list of the serial ranks of friend rows. AddEntry keeps these
 * consistent when a player moves to a new position or a position changes hands, and
 * AddFriendEntries rebuilds the friend list from one batch. Page checks compare cached ranks with
 * the total set by SetTotalEntryCount, and index lookups turn 0-based indices into serial ranks.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Leaderboard
{
    public string Name { get { return m_name; } }
    /// <summary>
    /// Uses the real-time clock, so pausing or time scale has no effect; the constructor and Reset
    /// restart it.
    /// </summary>
    public float TimeSinceLastReset { get { return Time.realtimeSinceStartup - m_lastResetTime; } }

    public Leaderboard(string name)
    {
        m_name = name;
        m_entries = new Dictionary<int, LeaderboardEntry>();
        m_globalRanks = new Dictionary<string, int>();
        m_friendRanks = new List<int>();
        m_hasFriendRanks = false;
        // -1 marks the total as unknown, and ContainsGlobalEntriesForPage answers false until
        // SetTotalEntryCount runs.
        m_totalEntryCount = -1;
        m_playerIsUnranked = false;

        m_lastResetTime = Time.realtimeSinceStartup;
    }

    public void AddFriendEntries(List<LeaderboardEntry> new_entries)
    {
        // The friend list is emptied before the batch goes through AddEntry, so only this batch's
        // ranks end up in it.
        ClearFriends();
        AddEntries(new_entries);

        foreach (LeaderboardEntry entry in new_entries)
        {
            m_friendRanks.Add(entry.serialRank);
        }
        m_friendRanks.Sort();
        m_hasFriendRanks = true;
    }

    public void AddEntries(List<LeaderboardEntry> new_entries)
    {
        foreach (LeaderboardEntry entry in new_entries)
        {
            AddEntry(entry);
        }
    }

    public void AddEntry(LeaderboardEntry new_entry)
    {
        int new_serial_rank = new_entry.serialRank;

        int replacement_serial_rank;
        // The same player is already cached at another rank: drop the old row and, if it was a
        // friend slot, move that slot to the new rank and re-sort.
        if (m_globalRanks.TryGetValue(new_entry.playerId, out replacement_serial_rank) && replacement_serial_rank != new_serial_rank)
        {
            m_entries.Remove(replacement_serial_rank);
            if (m_friendRanks.Contains(replacement_serial_rank))
            {
                m_friendRanks.Remove(replacement_serial_rank);
                m_friendRanks.Add(new_serial_rank);
                m_friendRanks.Sort();
            }
        }

        LeaderboardEntry replaced_entry;
        // A different player holds this rank: forget that player's reverse mapping, and if the
        // rank was a friend slot, drop the whole friend list as stale.
        if (m_entries.TryGetValue(new_serial_rank, out replaced_entry) && replaced_entry.playerId != new_entry.playerId)
        {
            m_globalRanks.Remove(replaced_entry.playerId);
            if (m_friendRanks.Contains(new_serial_rank))
            {
                ClearFriends();
            }
        }

        // The same player at the same rank just has the row refreshed.
        m_entries[new_serial_rank] = new_entry;
        m_globalRanks[new_entry.playerId] = new_serial_rank;
    }

    private void ClearFriends()
    {
        m_friendRanks.Clear();
        m_hasFriendRanks = false;
    }

    public bool ContainsFriendEntries()
    {
        return m_hasFriendRanks;
    }

    public bool ContainsEntryForPlayer()
    {
        int player_idx = GetPlayerIndex(GameLeaderboards.FilterType.GLOBAL);
        return player_idx != -1;
    }

    public bool ContainsGlobalEntriesForPlayerPage()
    {
        int player_idx = GetPlayerIndex(GameLeaderboards.FilterType.GLOBAL);
        if (player_idx == -1) { return false; }

        // Example: player index 23 gives page 2 (integer division by 10), covering serial ranks 21
        // to 30.
        int current_page = player_idx / NUM_ENTRIES_PER_BOARD;
        return ContainsGlobalEntriesForPage(current_page);
    }

    public bool ContainsGlobalEntriesForPage(int page)
    {
        if (m_totalEntryCount == -1) { return false; }

        // Example: page 2 with 25 entries in total checks ranks 21 to min(30, 25) = 25. A page
        // starting past the total has an empty range and returns true.
        int first_serial_rank = page * NUM_ENTRIES_PER_BOARD + 1;
        int max_serial_rank = Mathf.Min(first_serial_rank + (NUM_ENTRIES_PER_BOARD - 1), m_totalEntryCount);
        for (int sr = first_serial_rank; sr <= max_serial_rank; ++sr)
        {
            if (!m_entries.ContainsKey(sr))
            {
                return false;
            }
        }

        return true;
    }

    public LeaderboardEntry GetEntry(GameLeaderboards.FilterType filter_type, int index)
    {
        if (filter_type == GameLeaderboards.FilterType.GLOBAL)
        {
            // A global index is 0-based, so the serial rank is index + 1; a friend index points
            // into the sorted friend list.
            return GetEntryBySerialRank(index + 1);
        }
        else if (filter_type == GameLeaderboards.FilterType.FRIENDS && index < m_friendRanks.Count)
        {
            return GetEntryBySerialRank(m_friendRanks[index]);
        }
        else
        {
            return null;
        }
    }

    private LeaderboardEntry GetEntryBySerialRank(int serialRank)
    {
        LeaderboardEntry entry = null;
        m_entries.TryGetValue(serialRank, out entry);
        return entry;
    }

    public int GetPlayerIndex (GameLeaderboards.FilterType filter_type)
    {
        if (filter_type == GameLeaderboards.FilterType.GLOBAL)
        {
            // Returns the first isPlayer row met while enumerating the dictionary, as a 0-based
            // index.
            foreach (KeyValuePair<int, LeaderboardEntry> serial_rank in m_entries)
            {
                if (serial_rank.Value.isPlayer)
                {
                    return serial_rank.Key - 1;
                }
            }
        }
        else if (filter_type == GameLeaderboards.FilterType.FRIENDS)
        {
            int idx = 0;
            // The index is the position in the sorted friend list; ranks with no cached row still
            // advance it.
            foreach (int serial_rank in m_friendRanks) 
            {
                LeaderboardEntry entry = GetEntryBySerialRank(serial_rank);
                if (entry != null && entry.isPlayer)
                {
                    return idx;
                }
                ++idx;
            }
        }

        return -1;
    }

    private LeaderboardEntry GetPlayerEntry()
    {
        int player_idx = GetPlayerIndex(GameLeaderboards.FilterType.GLOBAL);
        if (player_idx != -1)
        {
            return GetEntry(GameLeaderboards.FilterType.GLOBAL, player_idx);
        }
        else
        {
            return null;
        }
    }

    public int GetPlayerRank()
    {
        LeaderboardEntry entry = GetPlayerEntry();
        if (entry != null)
        {
            // Returns the entry's rank field, not its serial rank.
            return entry.rank;
        }
        else
        {
            return -1;
        }
    }

    public int GetPlayerValue()
    {
        LeaderboardEntry entry = GetPlayerEntry();
        if (entry != null)
        {
            return entry.playerScore;
        }
        else
        {
            return -1;
        }
    }

    public int GetTotalEntryCount(GameLeaderboards.FilterType filter_type)
    {
        if (filter_type == GameLeaderboards.FilterType.GLOBAL)
        {
            return m_totalEntryCount;
        }
        else if (filter_type == GameLeaderboards.FilterType.FRIENDS)
        {
            // The friend total is the number of cached friend ranks; the global total is whatever
            // was set, -1 if unknown.
            return m_friendRanks.Count;
        }
        else
        {
            return 0;
        }
    }

    public bool IsPlayerUnranked()
    {
        return m_playerIsUnranked;
    }

    public void Reset()
    {
        // Rows, flags and timer are reset, while m_totalEntryCount and the name keep their values.
        m_entries.Clear();
        m_globalRanks.Clear();
        m_friendRanks.Clear();
        m_hasFriendRanks = false;
        m_playerIsUnranked = false;
        m_lastResetTime = Time.realtimeSinceStartup;
    }

    public void SetPlayerIsUnranked(bool unranked)
    {
        m_playerIsUnranked = unranked;
    }

    public void SetTotalEntryCount(int count)
    {
        m_totalEntryCount = count;
    }

    /// <summary>
    /// Serial rank to row; AddEntry keeps it inverse to m_globalRanks.
    /// </summary>
    private Dictionary<int, LeaderboardEntry> m_entries;
    /// <summary>
    /// Player id to that player's current serial rank.
    /// </summary>
    private Dictionary<string, int> m_globalRanks;
    /// <summary>
    /// Serial ranks of friend rows, kept in ascending order.
    /// </summary>
    private List<int> m_friendRanks;
    private bool m_hasFriendRanks;
    private int m_totalEntryCount;
    private bool m_playerIsUnranked;
    private float m_lastResetTime;
    /// <summary>
    /// Page size used to turn player indices and page numbers into serial-rank ranges.
    /// </summary>
    private const int NUM_ENTRIES_PER_BOARD = 10;
    private string m_name = string.Empty;
}

/// <summary>
/// One leaderboard row; serialRank is its 1-based position and the key used by Leaderboard, while
/// rank is returned by GetPlayerRank.
/// </summary>
public class LeaderboardEntry
{
    public string playerId;
    public string playerName;
    public int playerScore;
    public bool isPlayer;
    public int serialRank;
    public int rank;

    public LeaderboardEntry() { }
}
