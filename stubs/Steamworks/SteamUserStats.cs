// Stand-in for the Steamworks.NET client API, written from the game's calls: stats, achievements
// and leaderboards, kept in memory for the run and answered through SteamAPI.RunCallbacks.

using System;
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// Stats, achievements and leaderboards of the local user. There is no app configuration, so
    /// every stat and achievement name is accepted: an unknown stat reads as 0 and an unknown
    /// achievement as locked.
    /// </summary>
    public static class SteamUserStats
    {
        /// <summary>
        /// Entries are kept in rank order: score descending, and an equal score ranks below the
        /// ones already there, as the earlier score keeps its place on Steam.
        /// </summary>
        private sealed class Leaderboard
        {
            public readonly string Name;
            public readonly List<LeaderboardEntry_t> Entries = new List<LeaderboardEntry_t>();

            public Leaderboard(string name)
            {
                Name = name;
            }
        }

        private static readonly Dictionary<string, int> s_Stats = new Dictionary<string, int>();
        private static readonly HashSet<string> s_Unlocked = new HashSet<string>();
        /// <summary>
        /// Achievements unlocked since the last StoreStats, each owed a UserAchievementStored_t.
        /// </summary>
        private static readonly List<string> s_UnstoredUnlocks = new List<string>();
        /// <summary>
        /// A board's handle is its index here plus one, so no board has the handle 0.
        /// </summary>
        private static readonly List<Leaderboard> s_Leaderboards = new List<Leaderboard>();
        private static readonly Dictionary<ulong, LeaderboardEntry_t[]> s_Downloads = new Dictionary<ulong, LeaderboardEntry_t[]>();
        private static ulong s_LastDownload;

        /// <summary>
        /// Empties the store for a new run.
        /// </summary>
        internal static void Clear()
        {
            lock (CallbackDispatcher.Sync)
            {
                s_Stats.Clear();
                s_Unlocked.Clear();
                s_UnstoredUnlocks.Clear();
                s_Leaderboards.Clear();
                s_Downloads.Clear();
            }
        }

        private static ulong GameID
        {
            get { return (ulong)new CGameID(SteamUtils.GetAppID()); }
        }

        /// <summary>
        /// Answers with UserStatsReceived_t; false before SteamAPI.Init, as Steam refuses when it
        /// is not running.
        /// </summary>
        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.Initialised)
            {
                return false;
            }
            CallbackDispatcher.Post(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
            return true;
        }

        /// <summary>
        /// Answers with UserStatsStored_t, then a UserAchievementStored_t for each achievement
        /// unlocked since the last store; false before SteamAPI.Init.
        /// </summary>
        public static bool StoreStats()
        {
            if (!SteamAPI.Initialised)
            {
                return false;
            }
            CallbackDispatcher.Post(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
            foreach (string name in s_UnstoredUnlocks)
            {
                CallbackDispatcher.Post(new UserAchievementStored_t { m_nGameID = GameID, m_rgchAchievementName = name });
            }
            s_UnstoredUnlocks.Clear();
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            s_Stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            s_Stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = s_Unlocked.Contains(pchName);
            return true;
        }

        /// <summary>
        /// Setting an achievement that is already unlocked changes nothing and owes no callback.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            if (s_Unlocked.Add(pchName))
            {
                s_UnstoredUnlocks.Add(pchName);
            }
            return true;
        }

        /// <summary>
        /// Without an app configuration the display name is the API name and the description is
        /// empty; any other key is empty, as on Steam.
        /// </summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return pchKey == "name" ? pchName : string.Empty;
        }

        /// <summary>
        /// Answers with LeaderboardFindResult_t. A board asked for the first time is created empty,
        /// so it is always found.
        /// </summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            lock (CallbackDispatcher.Sync)
            {
                int index = s_Leaderboards.FindIndex(board => board.Name == pchLeaderboardName);
                if (index < 0)
                {
                    s_Leaderboards.Add(new Leaderboard(pchLeaderboardName));
                    index = s_Leaderboards.Count - 1;
                }
                return CallbackDispatcher.PostResult(new LeaderboardFindResult_t
                {
                    m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)index + 1),
                    m_bLeaderboardFound = 1,
                });
            }
        }

        public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
        {
            lock (CallbackDispatcher.Sync)
            {
                Leaderboard board = Find(hSteamLeaderboard);
                return board == null ? 0 : board.Entries.Count;
            }
        }

        /// <summary>
        /// Answers with LeaderboardScoresDownloaded_t, holding the entries as they stand now.
        /// Global takes ranks nRangeStart..nRangeEnd (1-based, inclusive). GlobalAroundUser takes
        /// the same number of rows placed relative to the user's rank, shifted to stay on the
        /// board near its top or bottom, and none if the user has no entry. Friends takes the
        /// user's own entry, the only friend there is. The entries can be read until the answer
        /// has been delivered.
        /// </summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            lock (CallbackDispatcher.Sync)
            {
                Leaderboard board = Find(hSteamLeaderboard);
                List<LeaderboardEntry_t> rows = board == null ? new List<LeaderboardEntry_t>() : board.Entries;
                int user = IndexOfLocalUser(rows);
                int first;
                int count;
                switch (eLeaderboardDataRequest)
                {
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                        first = Math.Max(nRangeStart, 1) - 1;
                        count = nRangeEnd - first;
                        break;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                        count = user < 0 ? 0 : nRangeEnd - nRangeStart + 1;
                        first = Math.Max(Math.Min(user + nRangeStart, rows.Count - count), 0);
                        break;
                    default:
                        first = Math.Max(user, 0);
                        count = user < 0 ? 0 : 1;
                        break;
                }
                LeaderboardEntry_t[] entries = new LeaderboardEntry_t[Math.Max(Math.Min(count, rows.Count - first), 0)];
                for (int i = 0; i < entries.Length; i++)
                {
                    entries[i] = rows[first + i];
                    entries[i].m_nGlobalRank = first + i + 1;
                }
                ulong handle = ++s_LastDownload;
                s_Downloads[handle] = entries;
                return CallbackDispatcher.PostResult(new LeaderboardScoresDownloaded_t
                {
                    m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle),
                    m_cEntryCount = entries.Length,
                }, () =>
                {
                    lock (CallbackDispatcher.Sync)
                    {
                        s_Downloads.Remove(handle);
                    }
                });
            }
        }

        /// <summary>
        /// Scores carry no details here, so pDetails is always 0.
        /// </summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, out int pDetails, int cDetailsMax)
        {
            lock (CallbackDispatcher.Sync)
            {
                pDetails = 0;
                if (!s_Downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out LeaderboardEntry_t[] entries) || index < 0 || index >= entries.Length)
                {
                    pLeaderboardEntry = default(LeaderboardEntry_t);
                    return false;
                }
                pLeaderboardEntry = entries[index];
                return true;
            }
        }

        /// <summary>
        /// Answers with LeaderboardScoreUploaded_t. ForceUpdate replaces the user's score; KeepBest
        /// keeps the higher one. Score details are not kept.
        /// </summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            lock (CallbackDispatcher.Sync)
            {
                Leaderboard board = Find(hSteamLeaderboard);
                if (board != null)
                {
                    int user = IndexOfLocalUser(board.Entries);
                    bool keep = user >= 0
                        && eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest
                        && board.Entries[user].m_nScore >= nScore;
                    if (!keep)
                    {
                        if (user >= 0)
                        {
                            board.Entries.RemoveAt(user);
                        }
                        int place = board.Entries.FindIndex(entry => entry.m_nScore < nScore);
                        board.Entries.Insert(place < 0 ? board.Entries.Count : place, new LeaderboardEntry_t
                        {
                            m_steamIDUser = SteamUser.LocalUser,
                            m_nScore = nScore,
                        });
                    }
                }
                return CallbackDispatcher.PostResult(new LeaderboardScoreUploaded_t { m_bSuccess = (byte)(board == null ? 0 : 1) });
            }
        }

        private static Leaderboard Find(SteamLeaderboard_t hSteamLeaderboard)
        {
            ulong handle = hSteamLeaderboard.m_SteamLeaderboard;
            return handle >= 1 && handle <= (ulong)s_Leaderboards.Count ? s_Leaderboards[(int)handle - 1] : null;
        }

        private static int IndexOfLocalUser(List<LeaderboardEntry_t> rows)
        {
            return rows.FindIndex(entry => entry.m_steamIDUser.m_SteamID == SteamUser.LocalUser.m_SteamID);
        }
    }
}
