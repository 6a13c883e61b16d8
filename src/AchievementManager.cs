/*
 * Keeps the player's progress stats and achievement flags in memory, mirrors them to Steam user
 * stats, and drives two Steam leaderboards. The constructor registers the stat callbacks.
 * RequestStats then asks Steam for the current stats and looks up both leaderboards, and once
 * stats have arrived each call pushes any pending changes. SetStat and AddToStat change the local
 * stat table and test it against achievement thresholds; an unlock marks the stats dirty so the
 * next RequestStats stores them. The global board supports best-score submission and paged
 * browsing into nearbyEntries. The endless board loads a random 100-entry window into
 * randomEntries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;

public sealed class AchievementManager
{
    /// <summary>
    /// Achievement lookups index this array with (int)Achievement, so the entries must stay in the
    /// order of the enum's numeric values. Titles and descriptions stay empty and flags stay false
    /// until OnUserStatsReceived fills them from Steam.
    /// </summary>
    AchievementInfo[] m_Achievements = new AchievementInfo[] {
        new AchievementInfo(Achievement.ACH_RANK1, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_RANK2, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_RANK3, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_RANK4, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_RANK5, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_RANK6, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_RANK7, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_RANK8, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_RANK9, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_GOLDCHEST, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ESCAPE, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_DEFEAT_DM, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ESCAPE_CHAMPION, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_PLAYERCHEST_MAXLVL, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_TRAPDOOR, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_TELEPORTER_20, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY1, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY2, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY3, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY4, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY5, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY6, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY7, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY8, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY9, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY10, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY11, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY12, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY13, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY14, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY15, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY16, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY17, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY18, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY19, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_ABILITY20, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS1_HARD, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS2_HARD, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS3_HARD, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS4_HARD, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS5_HARD, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS6_HARD, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS1, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS2, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS3, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS4, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS5, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_BOSS6, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_DEFEAT_ENEMIES2000, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_PICKUP_TREASURE10000, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_HAVE_TOKENS20, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_PICKUP_HEARTS100, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_DESTROY_LIGHTS300, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_AVOID_CHESTS10, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_AVOID_HEARTS20, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_DESTROY_CHESTS20, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_MAYHEM10, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_USE_TOKENS50, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_DESTROY_CONTAINERS1000, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_FIRE_ENEMIES200, "", "", false, 0),
        new AchievementInfo(Achievement.ACH_FIRE_CONTAINERS500, "", "", false, 0),
    };
    /// <summary>
    /// Local copy of every synced stat, keyed by enum. StoreStatsIfNecessary writes each key to
    /// Steam under its enum name, and OnUserStatsReceived reads each key back the same way, so the
    /// enum names must match the stat names Steam knows.
    /// </summary>
    Dictionary<PlayerStat, int> mcdlProgressStatValues = new Dictionary<PlayerStat, int>()
    {
        { PlayerStat.STAT_PROGRESS, 0 },
        { PlayerStat.STAT_RANK, 0 },
        { PlayerStat.STAT_RANKPOINTS, 0 },
        { PlayerStat.STAT_TOKENS, 0 },
        { PlayerStat.STAT_TIMESPLAYED, 0 },
        { PlayerStat.STAT_TIMESESCAPED, 0 },
        { PlayerStat.STAT_TIMESDIED, 0 },
        { PlayerStat.STAT_HEARTSLOST, 0 },
        { PlayerStat.STAT_ENEMIESDEFEATED, 0 },
        { PlayerStat.STAT_BOSSESDEFEATED, 0 },
        { PlayerStat.STAT_TOKENSCOLLECTED, 0 },
        { PlayerStat.STAT_HEARTSCOLLECTED, 0 },
        { PlayerStat.STAT_ABILITIESCOLLECTED, 0 },
        { PlayerStat.STAT_TREASURECOLLECTED, 0 },
        { PlayerStat.STAT_CONTAINERSDESTROYED, 0 },
        { PlayerStat.STAT_CHESTSDESTROYED, 0 },
        { PlayerStat.STAT_LIGHTSDESTROYED, 0 },
        { PlayerStat.STAT_CHESTSOPENED, 0 },
        { PlayerStat.STAT_TELEPORTERSUSED, 0 },
        { PlayerStat.STAT_TIMEPLAYED, 0 },
        { PlayerStat.STAT_FASTESTESCAPE, 0 },
        { PlayerStat.STAT_TOKENSUSED, 0 },
        { PlayerStat.STAT_CHESTSAVOIDED, 0 },
        { PlayerStat.STAT_HEARTSAVOIDED, 0 },
        { PlayerStat.STAT_DMDEFEATED, 0 },
        { PlayerStat.STAT_FIREENEMIES, 0 },
        { PlayerStat.STAT_FIRECONTAINERS, 0 },
    };
    /// <summary>
    /// Holds at most 10 entries, either a page of the global or friends board or the rows around
    /// the player; only the first downloadedEntryCount slots belong to the latest download.
    /// </summary>
    public LeaderboardEntry_t[] nearbyEntries;
    /// <summary>
    /// Receives the endless board window; only the first randomEntryCount slots belong to the
    /// latest download, and later slots keep older data.
    /// </summary>
    public LeaderboardEntry_t[] randomEntries;
    /// <summary>
    /// Set by UnlockAchievement and cleared only when SteamUserStats.StoreStats reports success, so
    /// a failed store is retried on the next RequestStats.
    /// </summary>
    public bool statsDirty;
    public int downloadedEntryCount;
    public int randomEntryCount;

    /// <summary>
    /// Raised when a SubmitScore round finishes, whether the score was uploaded, skipped as not
    /// higher, or the check failed.
    /// </summary>
    private event SimpleCallback mScoreDownloaded;
    /// <summary>
    /// Net count of rank changes since the last ConsumeRankChange: positive after promotions,
    /// negative after demotions.
    /// </summary>
    private int mnPromoted;
    /// <summary>
    /// Once true, RequestStats skips the request and leaderboard lookups.
    /// </summary>
    private bool mbStatsRequested;
    private bool mbStatsReceived;
    private SteamLeaderboard_t? mLeaderboardGlobal;
    /// <summary>
    /// Start rank of the current leaderboard page; global and friends browsing share it, and a
    /// download around the player moves it to that player's rank.
    /// </summary>
    private int mnTopStart;
    /// <summary>
    /// Set by FetchEntriesAroundUser so the next download result is used to locate the player
    /// rather than treated as a plain page.
    /// </summary>
    private bool mbNeedSelfRank;
    /// <summary>
    /// Score held between SubmitScore and OnCheckDownloadLeaderboard; a second submit before the
    /// answer overwrites it.
    /// </summary>
    private int mTempCheckScore;
    private SteamLeaderboard_t? mLeaderboardEndless;
    /// <summary>
    /// Steam's handlers are held here: a Callback or CallResult that nothing references is
    /// finalised by the garbage collector, which unregisters it, and its answers never arrive. A
    /// request replaces the held handler of an older one of its kind, whose answer it supersedes.
    /// </summary>
    private Callback<UserStatsReceived_t> mStatsReceived;
    private Callback<UserStatsStored_t> mStatsStored;
    private Callback<UserAchievementStored_t> mAchievementStored;
    /// <summary>
    /// Set by RequestStats; the find answers store the board handles that every leaderboard method
    /// requires.
    /// </summary>
    private CallResult<LeaderboardFindResult_t> mFindGlobal;
    private CallResult<LeaderboardFindResult_t> mFindEndless;
    private CallResult<LeaderboardScoresDownloaded_t> mCheckDownload;
    private CallResult<LeaderboardScoreUploaded_t> mUpload;
    /// <summary>
    /// Global, friends and around-player downloads all share this handle, so a new browse request
    /// replaces any download still pending.
    /// </summary>
    private CallResult<LeaderboardScoresDownloaded_t> mDownload;
    private CallResult<LeaderboardScoreUploaded_t> mUploadEndless;
    private CallResult<LeaderboardScoresDownloaded_t> mDownloadEndless;

    public AchievementManager()
    {
        // Queries the app id and registers callbacks, so the Steam API must already be initialised
        // when the manager is built.
        m_GameID = new CGameID(SteamUtils.GetAppID());
        this.mStatsReceived = new Callback<UserStatsReceived_t>(new Callback<UserStatsReceived_t>.DispatchDelegate(this.OnUserStatsReceived));
        this.mStatsStored = new Callback<UserStatsStored_t>(new Callback<UserStatsStored_t>.DispatchDelegate(this.OnUserStatsStored));
        this.mAchievementStored = new Callback<UserAchievementStored_t>(new Callback<UserAchievementStored_t>.DispatchDelegate(this.OnAchievementStored));
        // Sizes here match the caps of 10 and 100 applied in the two download handlers.
        this.nearbyEntries = new LeaderboardEntry_t[10];
        this.randomEntries = new LeaderboardEntry_t[100];
    }

    /// <summary>
    /// Subscribers hear only about SubmitScore rounds; browse and endless downloads do not raise
    /// this event.
    /// </summary>
    public void Subscribe(SimpleCallback callback)
    {
        this.mScoreDownloaded += callback;
    }
    public void Unsubscribe(SimpleCallback callback)
    {
        this.mScoreDownloaded -= callback;
    }
    /// <summary>
    /// Meant to be called repeatedly: the first successful pass requests stats and finds both
    /// leaderboards, and each later call after stats arrive stores pending changes.
    /// </summary>
    public void RequestStats()
    {
        if (!this.mbStatsRequested)
        {
            // When Steam is not ready, the flag is still set, so later calls skip the request
            // block without contacting Steam.
            if (!SteamManager.IsReady)
            {
                this.mbStatsRequested = true;
                return;
            }
            bool requestCurrentStats = SteamUserStats.RequestCurrentStats();
            SteamAPICall_t handle = SteamUserStats.FindLeaderboard(StringResolver.ResolveString(-387841715));
            this.mFindGlobal = new CallResult<LeaderboardFindResult_t>(new CallResult<LeaderboardFindResult_t>.APIDispatchDelegate(this.OnFindLeaderboard), handle);
            SteamAPICall_t endlessHandle = SteamUserStats.FindLeaderboard(StringResolver.ResolveString(-387841193));
            this.mFindEndless = new CallResult<LeaderboardFindResult_t>(new CallResult<LeaderboardFindResult_t>.APIDispatchDelegate(this.OnFindLeaderboardEndless), endlessHandle);
            // A false result from RequestCurrentStats leaves the flag clear, so the next call
            // repeats the request and both leaderboard lookups.
            this.mbStatsRequested = requestCurrentStats;
        }
        // Nothing is stored before Steam's copy has been loaded. Without this check, local zeros
        // could overwrite the player's saved stats.
        if (!this.mbStatsReceived)
        {
            return;
        }
        this.StoreStatsIfNecessary();
    }
    /// <summary>
    /// An absent key is added rather than rejected. statsDirty is not set here, so the value
    /// reaches Steam only with the next store triggered through an unlock or an outside dirty flag.
    /// </summary>
    public bool SetStat(PlayerStat statId, int value)
    {
        mcdlProgressStatValues[statId] = value;
        CheckProgressStatAchievements(statId);
        return true;
    }        
    /// <summary>
    /// Reads the current value before adding, so a key missing from the table throws
    /// KeyNotFoundException.
    /// </summary>
    public bool AddToStat(PlayerStat statId, int value)
    {
        mcdlProgressStatValues[statId] += value;
        CheckProgressStatAchievements(statId);
        return true;
    }
    public int GetStat(PlayerStat statId)
    {
        return mcdlProgressStatValues[statId];
    }
    /// <summary>
    /// Groups ranks in threes: ranks 0–2 give Normal, 3–5 Hard, 6–8 Insane, and 9 or above Master.
    /// For example, rank 4 fails the first test and passes the second, so it gives Hard.
    /// </summary>
    public Difficulty GetDifficulty()
    {
        int rank = mcdlProgressStatValues[PlayerStat.STAT_RANK];

        if (rank < 3) return Difficulty.Normal;
        if (rank < 6) return Difficulty.Hard;
        if (rank < 9) return Difficulty.Insane;
        return Difficulty.Master;
    }
    /// <summary>
    /// Returns only the direction of the pending change and resets it, so two promotions since the
    /// last call still give 1.
    /// </summary>
    public int ConsumeRankChange()
    {
        if (mnPromoted > 0)
        {
            mnPromoted = 0;
            return 1;
        }
        if (mnPromoted < 0)
        {
            mnPromoted = 0;
            return -1;
        }
        return 0;
    }
    /// <summary>
    /// Moves at most one rank per call, carrying the surplus. Example: rank 2 with 950 points plus
    /// 100 gives 1050, then rank 3 with 50 points. Adding 2500 at 0 points gives one rank and
    /// leaves 1500 until the next call. Reaching or holding rank 9 pins the points at 1000. Going
    /// below zero drops one rank and adds 1000: rank 3 with 20 points minus 50 gives rank 2 with
    /// 970. At rank 0 the points clamp to 0.
    /// </summary>
    public void AddRankPoints(int amount)
    {
        mcdlProgressStatValues[PlayerStat.STAT_RANKPOINTS] += amount;
        if (mcdlProgressStatValues[PlayerStat.STAT_RANKPOINTS] >= 1000)
        {
            if (mcdlProgressStatValues[PlayerStat.STAT_RANK] == 9)
            {
                mcdlProgressStatValues[PlayerStat.STAT_RANKPOINTS] = 1000;
                return;
            }
            mcdlProgressStatValues[PlayerStat.STAT_RANK]++;
            if (mcdlProgressStatValues[PlayerStat.STAT_RANK] == 9)
            {
                mcdlProgressStatValues[PlayerStat.STAT_RANKPOINTS] = 1000;
            }
            else
            {
                mcdlProgressStatValues[PlayerStat.STAT_RANKPOINTS] -= 1000;
            }
            mnPromoted += 1;
            return;
        }
        else if (mcdlProgressStatValues[PlayerStat.STAT_RANKPOINTS] < 0)
        {
            if (mcdlProgressStatValues[PlayerStat.STAT_RANK] == 0)
            {
                mcdlProgressStatValues[PlayerStat.STAT_RANKPOINTS] = 0;
                return;
            }
            mcdlProgressStatValues[PlayerStat.STAT_RANK]--;
            mcdlProgressStatValues[PlayerStat.STAT_RANKPOINTS] += 1000;
            mnPromoted -= 1;
        }
    }
    /// <summary>
    /// Drops one rank without touching rank points and discards any pending rank change, so
    /// ConsumeRankChange then reports 0.
    /// </summary>
    public void DemoteRank()
    {
        if (mcdlProgressStatValues[PlayerStat.STAT_RANK] > 0)
        {
            mcdlProgressStatValues[PlayerStat.STAT_RANK]--;
            mnPromoted = 0;
        }
    }
    public string GetRankName()
    {
        // Ranks 0–9 have fixed titles; any other value falls through to the resolved string below.
        switch (mcdlProgressStatValues[PlayerStat.STAT_RANK])
        {
            case 8:
                return "Major";
            case 0:
                return "Private";
            case 1:
                return "Private 1st Class";
            case 2:
                return "Corporal";
            case 3:
                return "Sergeant";
            case 4:
                return "1st Sergeant";
            case 5:
                return "Lieutenant";
            case 6:
                return "Captain";
            case 7:
                return "Lt Colonel";
            case 9:
                return "Colonel";
        }
        return StringResolver.ResolveString(-387816046);
    }
    /// <summary>
    /// Each case returns early once its achievement is already unlocked and otherwise unlocks it
    /// when the stat reaches its threshold. Stats without a case never unlock anything here.
    /// Example: STAT_LIGHTSDESTROYED rising from 299 to 300 unlocks ACH_DESTROY_LIGHTS300.
    /// </summary>
    void CheckProgressStatAchievements(PlayerStat key)
    {
        switch (key)
        {
            case PlayerStat.STAT_TELEPORTERSUSED:
                {
                    if (m_Achievements[(int)Achievement.ACH_TELEPORTER_20].Unlocked) return;
                    if (GetStat(key) >= 20) UnlockAchievement(Achievement.ACH_TELEPORTER_20);
                    break;
                }
            case PlayerStat.STAT_CHESTSAVOIDED:
                {
                    if (m_Achievements[(int)Achievement.ACH_AVOID_CHESTS10].Unlocked) return;
                    if (GetStat(key) >= 10) UnlockAchievement(Achievement.ACH_AVOID_CHESTS10);
                    break;
                }
            case PlayerStat.STAT_CHESTSDESTROYED:
                {
                    if (m_Achievements[(int)Achievement.ACH_DESTROY_CHESTS20].Unlocked) return;
                    if (GetStat(key) >= 20) UnlockAchievement(Achievement.ACH_DESTROY_CHESTS20);
                    break;
                }
            case PlayerStat.STAT_CONTAINERSDESTROYED:
                {
                    if (m_Achievements[(int)Achievement.ACH_DESTROY_CONTAINERS1000].Unlocked) return;
                    if (GetStat(key) >= 1000) UnlockAchievement(Achievement.ACH_DESTROY_CONTAINERS1000);
                    break;
                }
            case PlayerStat.STAT_ENEMIESDEFEATED:
                {
                    if (m_Achievements[(int)Achievement.ACH_DEFEAT_ENEMIES2000].Unlocked) return;
                    if (GetStat(key) >= 2000) UnlockAchievement(Achievement.ACH_DEFEAT_ENEMIES2000);
                    break;
                }
            case PlayerStat.STAT_FIRECONTAINERS:
                {
                    if (m_Achievements[(int)Achievement.ACH_FIRE_CONTAINERS500].Unlocked) return;
                    if (GetStat(key) >= 500) UnlockAchievement(Achievement.ACH_FIRE_CONTAINERS500);
                    break;
                }
            case PlayerStat.STAT_FIREENEMIES:
                {
                    if (m_Achievements[(int)Achievement.ACH_FIRE_ENEMIES200].Unlocked) return;
                    if (GetStat(key) >= 200) UnlockAchievement(Achievement.ACH_FIRE_ENEMIES200);
                    break;
                }
            case PlayerStat.STAT_HEARTSAVOIDED:
                {
                    if (m_Achievements[(int)Achievement.ACH_AVOID_HEARTS20].Unlocked) return;
                    if (GetStat(key) >= 20) UnlockAchievement(Achievement.ACH_AVOID_HEARTS20);
                    break;
                }
            case PlayerStat.STAT_HEARTSCOLLECTED:
                {
                    if (m_Achievements[(int)Achievement.ACH_PICKUP_HEARTS100].Unlocked) return;
                    if (GetStat(key) >= 100) UnlockAchievement(Achievement.ACH_PICKUP_HEARTS100);
                    break;
                }
            case PlayerStat.STAT_LIGHTSDESTROYED:
                {
                    if (m_Achievements[(int)Achievement.ACH_DESTROY_LIGHTS300].Unlocked) return;
                    if (GetStat(key) >= 300) UnlockAchievement(Achievement.ACH_DESTROY_LIGHTS300);
                    break;
                }
            case PlayerStat.STAT_TOKENS:
                {
                    if (m_Achievements[(int)Achievement.ACH_HAVE_TOKENS20].Unlocked) return;
                    if (GetStat(key) >= 20) UnlockAchievement(Achievement.ACH_HAVE_TOKENS20);
                    break;
                }
            case PlayerStat.STAT_TOKENSUSED:
                {
                    if (m_Achievements[(int)Achievement.ACH_USE_TOKENS50].Unlocked) return;
                    if (GetStat(key) >= 50) UnlockAchievement(Achievement.ACH_USE_TOKENS50);
                    break;
                }
            case PlayerStat.STAT_TREASURECOLLECTED:
                {
                    if (m_Achievements[(int)Achievement.ACH_PICKUP_TREASURE10000].Unlocked) return;
                    if (GetStat(key) >= 10000) UnlockAchievement(Achievement.ACH_PICKUP_TREASURE10000);
                    break;
                }
        }
    }
    /// <summary>
    /// Repeated calls are ignored once the flag is set. AchievementInfo is a class, so the changes
    /// through info update the array entry itself.
    /// </summary>
    public void UnlockAchievement(Achievement achievement)
    {
        AchievementInfo info = m_Achievements[(int)achievement];
        if (info.Unlocked) return;
        info.Unlocked = true;
        info.Progress = 0;
        // Steam is addressed by the enum name, so each Achievement name must match its Steam
        // achievement name.
        SteamUserStats.SetAchievement(achievement.ToString());
        // Only marks the change; the store happens on a later RequestStats via
        // StoreStatsIfNecessary.
        this.statsDirty = true;
    }

    private void StoreStatsIfNecessary()
    {
        if (!this.statsDirty)
        {
            return;
        }
        // Every stat in the table is written, changed or not, before one StoreStats call commits
        // them with the achievement flags.
        foreach (KeyValuePair<PlayerStat, int> progressStat in mcdlProgressStatValues)
        {
            SteamUserStats.SetStat(progressStat.Key.ToString(), progressStat.Value);
        }
        this.statsDirty = !SteamUserStats.StoreStats();
    }
    private void OnFindLeaderboard(LeaderboardFindResult_t recSteamResult, bool bFailure)
    {
        // Results are dropped if Steam has gone away. Until a handle is stored, SubmitScore and
        // the browse methods return false.
        if (!SteamManager.IsReady) return;
        if (!bFailure && recSteamResult.m_bLeaderboardFound != 0)
        {
            this.mLeaderboardGlobal = new SteamLeaderboard_t?(recSteamResult.m_hSteamLeaderboard);
            return;
        }
        Console.WriteLine(StringResolver.ResolveString(-387815953));
    }
    /// <summary>
    /// Submission takes two steps: download the player's own entry, then upload only if the new
    /// score is higher. Returns false only when the board has not been found.
    /// </summary>
    public bool SubmitScore(int fnCurrentScore)
    {
        if (!this.mLeaderboardGlobal.HasValue)
        {
            return false;
        }
        this.mTempCheckScore = fnCurrentScore;
        // With the around-user request type, a range of 0 to 0 asks for just the player's own row.
        SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(this.mLeaderboardGlobal.Value, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, 0);
        this.mCheckDownload = new CallResult<LeaderboardScoresDownloaded_t>(new CallResult<LeaderboardScoresDownloaded_t>.APIDispatchDelegate(this.OnCheckDownloadLeaderboard), handle);
        return true;
    }
    private void OnCheckDownloadLeaderboard(LeaderboardScoresDownloaded_t tpRankData, bool bFailure)
    {
        if (!bFailure)
        {
            int tnOldScore = 0;
            // A player with no entry counts as having 0, so any positive score is uploaded and a
            // score of 0 or less is not.
            if (tpRankData.m_cEntryCount > 0)
            {
                int tnScoreDetails;
                LeaderboardEntry_t entry;
                SteamUserStats.GetDownloadedLeaderboardEntry(tpRankData.m_hSteamLeaderboardEntries, 0, out entry, out tnScoreDetails, 0);
                tnOldScore = entry.m_nScore;
            }
            // Example: a stored score of 500 with a new score of 700 uploads 700 and notifies
            // subscribers after the upload answers; a new score of 400 notifies them immediately.
            if (mTempCheckScore > tnOldScore)
            {
                // ForceUpdate replaces the stored score; the comparison above is what keeps only
                // the best score on the board.
                SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(this.mLeaderboardGlobal.Value, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, this.mTempCheckScore, null, 0);
                this.mUpload = new CallResult<LeaderboardScoreUploaded_t>(new CallResult<LeaderboardScoreUploaded_t>.APIDispatchDelegate(this.OnUploadedLeaderboardScore), handle);
                return;
            }
            this.mScoreDownloaded?.Invoke();
            return;
        }
        Console.WriteLine(StringResolver.ResolveString(-387815985));
        this.mScoreDownloaded?.Invoke();
    }
    private void OnUploadedLeaderboardScore(LeaderboardScoreUploaded_t recParams, bool bFailure)
    {
        // Subscribers are notified even when the upload failed.
        if (bFailure || !Convert.ToBoolean(recParams.m_bSuccess))
        {
            Console.WriteLine("OnUploadLeaderboardScore failed.");
        }
        this.mScoreDownloaded?.Invoke();
        return;
    }
    /// <summary>
    /// A shift of 0 returns to the top. Any other shift moves by pages of 10, clamped at 0: from
    /// start 20, a shift of -1 gives 10 and a shift of -5 gives max(-30, 0) = 0. Returns false only
    /// when the board is missing.
    /// </summary>
    public bool BrowseGlobalEntries(int fnShift)
    {
        if (!this.mLeaderboardGlobal.HasValue)
        {
            return false;
        }
        this.mnTopStart = (fnShift == 0 ? 0 : Math.Max(this.mnTopStart + fnShift * 10, 0));
        SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(this.mLeaderboardGlobal.Value, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, this.mnTopStart, this.mnTopStart + 10);
        this.mDownload = new CallResult<LeaderboardScoresDownloaded_t>(new CallResult<LeaderboardScoresDownloaded_t>.APIDispatchDelegate(this.OnDownloadLeaderboardScores), handle);
        return true;
    }
    /// <summary>
    /// Asks for four rows above the player and five below, ten rows in all, and flags the result so
    /// the handler can take the player's rank as the new page start.
    /// </summary>
    public bool FetchEntriesAroundUser()
    {
        if (!this.mLeaderboardGlobal.HasValue)
        {
            return false;
        }
        this.mbNeedSelfRank = true;
        SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(this.mLeaderboardGlobal.Value, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, -4, 5);
        this.mDownload = new CallResult<LeaderboardScoresDownloaded_t>(new CallResult<LeaderboardScoresDownloaded_t>.APIDispatchDelegate(this.OnDownloadLeaderboardScores), handle);
        return true;
    }
    /// <summary>
    /// Pages with the same mnTopStart as global browsing, so switching between friends and global
    /// views keeps the offset. The result is also written to nearbyEntries.
    /// </summary>
    public bool BrowseFriendEntries(int fnShift)
    {
        if (!this.mLeaderboardGlobal.HasValue)
        {
            return false;
        }
        this.mnTopStart = (fnShift == 0 ? 0 : Math.Max(this.mnTopStart + fnShift * 10, 0));
        SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(this.mLeaderboardGlobal.Value, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, this.mnTopStart, this.mnTopStart + 10);
        this.mDownload = new CallResult<LeaderboardScoresDownloaded_t>(new CallResult<LeaderboardScoresDownloaded_t>.APIDispatchDelegate(this.OnDownloadLeaderboardScores), handle);
        return true;
    }
    /// <summary>
    /// The cap keeps the writes within the 10-slot nearbyEntries buffer. On failure,
    /// downloadedEntryCount and the buffer keep their previous contents.
    /// </summary>
    private void OnDownloadLeaderboardScores(LeaderboardScoresDownloaded_t tpScores, bool bFailure)
    {
        if (!bFailure)
        {
            this.downloadedEntryCount = Math.Min(tpScores.m_cEntryCount, 10);
            // A player not on the board yields no rows; the flag is cleared first so the fallback
            // request for the top page is handled as an ordinary page.
            if (this.mbNeedSelfRank && this.downloadedEntryCount == 0)
            {
                this.mbNeedSelfRank = false;
                this.BrowseGlobalEntries(0);
            }
            for (int i = 0; i < this.downloadedEntryCount; i++)
            {
                int detail;
                SteamUserStats.GetDownloadedLeaderboardEntry(tpScores.m_hSteamLeaderboardEntries, i, out this.nearbyEntries[i], out detail, 0);
            }
            // Later browse shifts move from the first returned row's global rank, four places
            // above the player when enough rows exist.
            if (this.mbNeedSelfRank && this.downloadedEntryCount > 0)
            {
                this.mbNeedSelfRank = false;
                this.mnTopStart = this.nearbyEntries[0].m_nGlobalRank;
                return;
            }
        }
        else
        {
            Console.WriteLine(StringResolver.ResolveString(-387815985));
        }
    }

    #region LoadBoard/Download Endless Board
    /// <summary>
    /// Follows the same handle checks as the global lookup, then immediately loads a window of the
    /// endless board.
    /// </summary>
    private void OnFindLeaderboardEndless(LeaderboardFindResult_t recSteamResult, bool bFailure)
    {
        if (!SteamManager.IsReady) return;
        if (!bFailure && recSteamResult.m_bLeaderboardFound != 0)
        {
            this.mLeaderboardEndless = new SteamLeaderboard_t?(recSteamResult.m_hSteamLeaderboard);
            int leaderboardEntryCount = SteamUserStats.GetLeaderboardEntryCount(this.mLeaderboardEndless.Value);
            // Picks a window of 100 rows: up to 100 entries starts at 0; otherwise the start is
            // drawn from 0 to count−100, since Next excludes its upper bound. Example: 250 entries
            // gives Next(0, 151), so the start falls between 0 and 150.
            int start = (leaderboardEntryCount <= 100) ? 0 : Core.XNMath.Random.Next(0, leaderboardEntryCount - 99);
            this.DownloadRandomEntries(start);
            return;
        }
        Console.WriteLine(StringResolver.ResolveString(-387815953));
    }
    /// <summary>
    /// Unlike SubmitScore, this uploads with ForceUpdate without comparing, so the stored score is
    /// always replaced. Its answer only logs and notifies no subscriber.
    /// </summary>
    public bool UploadRandomScore(int score)
    {
        if (!this.mLeaderboardEndless.HasValue)
        {
            return false;
        }
        SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(this.mLeaderboardEndless.Value, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, score, null, 0);
        this.mUploadEndless = new CallResult<LeaderboardScoreUploaded_t>(new CallResult<LeaderboardScoreUploaded_t>.APIDispatchDelegate(this.OnUploadLeaderboardScoreEndless), handle);
        return true;
    }
    private void OnUploadLeaderboardScoreEndless(LeaderboardScoreUploaded_t recParams, bool bFailure)
    {
        if (bFailure || !Convert.ToBoolean(recParams.m_bSuccess))
        {
            Console.WriteLine("OnUploadLeaderboardScore failed.");
        }
    }
    /// <summary>
    /// Requests ranks from nFrom to nFrom + 100; the handler keeps at most 100 rows of the result.
    /// </summary>
    public bool DownloadRandomEntries(int nFrom)
    {
        if (!this.mLeaderboardEndless.HasValue)
        {
            return false;
        }
        SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(this.mLeaderboardEndless.Value, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, nFrom, nFrom + 100);
        this.mDownloadEndless = new CallResult<LeaderboardScoresDownloaded_t>(new CallResult<LeaderboardScoresDownloaded_t>.APIDispatchDelegate(this.OnDownloadLeaderboardEntriesEndless), handle);
        return true;
    }
    private void OnDownloadLeaderboardEntriesEndless(LeaderboardScoresDownloaded_t tpScores, bool bFailure)
    {
        if (!bFailure)
        {
            // The cap keeps the writes within the 100-slot randomEntries buffer.
            this.randomEntryCount = Math.Min(tpScores.m_cEntryCount, 100);
            // Slots past randomEntryCount are not cleared, so readers must stop at the count.
            for (int i = 0; i < this.randomEntryCount; i++)
            {
                int detail;
                SteamUserStats.GetDownloadedLeaderboardEntry(tpScores.m_hSteamLeaderboardEntries, i, out this.randomEntries[i], out detail, 0);
            }
            return;
        }
        Console.WriteLine(StringResolver.ResolveString(-387815985));
    }
    #endregion

    #region Loader Achievements
    /// <summary>
    /// Answers meant for another app id are ignored. On success, each local achievement flag, title
    /// and description, and every stat value, is replaced with Steam's copy, discarding any local
    /// change not yet stored.
    /// </summary>
    private void OnUserStatsReceived(UserStatsReceived_t recSteamResult)
    {
        if (!SteamManager.IsReady) return;
        if ((ulong)this.m_GameID == recSteamResult.m_nGameID)
        {
            if (EResult.k_EResultOK == recSteamResult.m_eResult)
            {
                Console.WriteLine("Received stats and achievements from Steam\n");
                this.mbStatsReceived = true;
                AchievementInfo[] array = m_Achievements;
                for (int i = 0; i < array.Length; i++)
                {
                    AchievementInfo item = array[i];
                    // item references the array entry, so the out argument writes straight into
                    // its Unlocked field.
                    SteamUserStats.GetAchievement(item.Id.ToString(), out item.Unlocked);
                    item.Title = SteamUserStats.GetAchievementDisplayAttribute(item.Id.ToString(), "name");
                    item.Description = SteamUserStats.GetAchievementDisplayAttribute(item.Id.ToString(), "desc");
                }
                // The keys are copied first so the loop can assign values without changing the
                // collection it is enumerating.
                foreach (PlayerStat key in mcdlProgressStatValues.Keys.ToList())
                {
                    int value;
                    SteamUserStats.GetStat(key.ToString(), out value);
                    mcdlProgressStatValues[key] = value;
                }
            }
            else
            {
                Console.WriteLine("RequestStats - failed, " + recSteamResult.m_eResult);
            }
        }
    }
    private void OnUserStatsStored(UserStatsStored_t recSteamResult)
    {
        if ((ulong)this.m_GameID == recSteamResult.m_nGameID)
        {
            if (EResult.k_EResultOK == recSteamResult.m_eResult)
            {
                Console.WriteLine("StoreStats - success");
                return;
            }
            // When Steam rejects some values, a synthetic OK result is fed to OnUserStatsReceived
            // so the local table reloads Steam's accepted values.
            if (EResult.k_EResultInvalidParam == recSteamResult.m_eResult)
            {
                Console.WriteLine("StoreStats - some failed to validate");
                UserStatsReceived_t steamResult = default(UserStatsReceived_t);
                steamResult.m_eResult = EResult.k_EResultOK;
                steamResult.m_nGameID = (ulong)this.m_GameID;
                this.OnUserStatsReceived(steamResult);
                return;
            }
            Console.WriteLine("StoreStats - failed, " + recSteamResult.m_eResult);
        }
    }
    private void OnAchievementStored(UserAchievementStored_t recSteamResult)
    {
        if ((ulong)this.m_GameID == recSteamResult.m_nGameID)
        {
            // A maximum progress of 0 marks a full unlock; any other value is a progress update
            // showing the current and maximum counts.
            if (recSteamResult.m_nMaxProgress == 0u)
            {
                Console.WriteLine("Achievement '" + recSteamResult.m_rgchAchievementName + "' unlocked!");
                return;
            }
            Console.WriteLine(string.Concat(new object[]
            {
                "Achievement '",
                recSteamResult.m_rgchAchievementName,
                "' progress callback, (",
                recSteamResult.m_nCurProgress,
                ",",
                recSteamResult.m_nMaxProgress,
                ")"
            }));
        }
    }
    #endregion

    /// <summary>
    /// Set in the constructor from the running app id and compared against each callback's game id.
    /// </summary>
    private CGameID m_GameID;

    /// <summary>
    /// Reference type, so the callers that read an entry from m_Achievements into a local can
    /// update it in place.
    /// </summary>
    private sealed class AchievementInfo
    {
        public Achievement Id;
        public string Title;
        public string Description;
        public bool Unlocked;
        public int Progress;

        public AchievementInfo(Achievement id, string title, string description, bool unlocked, int progress)
        {
            Id = id;
            Title = title;
            Description = description;
            Unlocked = unlocked;
            Progress = progress;
        }
    }
}
