// Stand-in for the Steamworks.NET client API, written from the game's calls: the handle types,
// enums and callback structs the game uses, with the fields it reads and writes.

namespace Steamworks
{
    /// <summary>
    /// An application id.
    /// </summary>
    public struct AppId_t
    {
        internal readonly uint m_AppId;

        internal AppId_t(uint appId)
        {
            m_AppId = appId;
        }
    }

    /// <summary>
    /// A game id as the stats callbacks carry it; for a plain app it is the app id itself.
    /// </summary>
    public struct CGameID
    {
        private readonly ulong m_GameID;

        public CGameID(AppId_t nAppID)
        {
            m_GameID = nAppID.m_AppId;
        }

        public static explicit operator ulong(CGameID gameID)
        {
            return gameID.m_GameID;
        }
    }

    /// <summary>
    /// A user's 64-bit Steam id.
    /// </summary>
    public struct CSteamID
    {
        internal readonly ulong m_SteamID;

        internal CSteamID(ulong steamID)
        {
            m_SteamID = steamID;
        }
    }

    /// <summary>
    /// The handle of an asynchronous call, answered through a CallResult.
    /// </summary>
    public struct SteamAPICall_t
    {
        internal readonly ulong m_SteamAPICall;

        internal SteamAPICall_t(ulong call)
        {
            m_SteamAPICall = call;
        }
    }

    /// <summary>
    /// The handle of a leaderboard found by FindLeaderboard.
    /// </summary>
    public struct SteamLeaderboard_t
    {
        internal readonly ulong m_SteamLeaderboard;

        internal SteamLeaderboard_t(ulong leaderboard)
        {
            m_SteamLeaderboard = leaderboard;
        }
    }

    /// <summary>
    /// The handle of one download's entries, read with GetDownloadedLeaderboardEntry.
    /// </summary>
    public struct SteamLeaderboardEntries_t
    {
        internal readonly ulong m_SteamLeaderboardEntries;

        internal SteamLeaderboardEntries_t(ulong entries)
        {
            m_SteamLeaderboardEntries = entries;
        }
    }

    /// <summary>
    /// Result codes, numbered as Steam numbers them.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultInvalidParam = 8,
    }

    /// <summary>
    /// Which entries DownloadLeaderboardEntries returns.
    /// </summary>
    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2,
    }

    /// <summary>
    /// How an uploaded score treats the user's existing one.
    /// </summary>
    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodKeepBest = 1,
        k_ELeaderboardUploadScoreMethodForceUpdate = 2,
    }

    /// <summary>
    /// One downloaded leaderboard row; ranks are 1-based.
    /// </summary>
    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
    }

    /// <summary>
    /// Answers RequestCurrentStats.
    /// </summary>
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    /// <summary>
    /// Answers StoreStats.
    /// </summary>
    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    /// <summary>
    /// Sent by StoreStats for each achievement unlocked since the last store; a max progress of 0
    /// marks a full unlock.
    /// </summary>
    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    /// <summary>
    /// Answers FindLeaderboard.
    /// </summary>
    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    /// <summary>
    /// Answers DownloadLeaderboardEntries.
    /// </summary>
    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    /// <summary>
    /// Answers UploadLeaderboardScore.
    /// </summary>
    public struct LeaderboardScoreUploaded_t
    {
        public byte m_bSuccess;
    }
}
