// Stand-in for the Steamworks.NET client API, written from the game's calls: start-up, the
// callback pump, the app id and the one local user. No Steam client is involved.

using System;

namespace Steamworks
{
    /// <summary>
    /// Start-up, shutdown and the callback pump.
    /// </summary>
    public static class SteamAPI
    {
        internal static bool Initialised;

        /// <summary>
        /// Always succeeds: there is no client to reach. Each start is a run of its own, as for a
        /// user new to the game: it drops what an earlier game in the same process left behind,
        /// handlers included, and starts with no stats, achievements or leaderboard entries.
        /// </summary>
        public static bool Init()
        {
            CallbackDispatcher.Clear();
            SteamUserStats.Clear();
            Initialised = true;
            return true;
        }

        /// <summary>
        /// Delivers, on the calling thread, the callbacks and call results queued so far.
        /// </summary>
        public static void RunCallbacks()
        {
            CallbackDispatcher.Run();
        }

        /// <summary>
        /// Drops every registered handler and undelivered answer. Stats, achievements and
        /// leaderboards stay until the next Init.
        /// </summary>
        public static void Shutdown()
        {
            CallbackDispatcher.Clear();
            Initialised = false;
        }
    }

    /// <summary>
    /// The running app's identity.
    /// </summary>
    public static class SteamUtils
    {
        /// <summary>
        /// Valve's public test app (Spacewar), since the stand-in has no app of its own.
        /// </summary>
        private const uint AppId = 480;

        public static AppId_t GetAppID()
        {
            return new AppId_t(AppId);
        }
    }

    /// <summary>
    /// The local user.
    /// </summary>
    public static class SteamUser
    {
        /// <summary>
        /// The first individual account id in Steam's public universe; the stand-in's only user.
        /// </summary>
        internal static readonly CSteamID LocalUser = new CSteamID(76561197960265729UL);

        public static bool BLoggedOn()
        {
            return SteamAPI.Initialised;
        }
    }

    /// <summary>
    /// Persona names. The local user is the only user the stand-in knows.
    /// </summary>
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return Environment.UserName;
        }

        /// <summary>
        /// The local user's name for the local user, and an empty string, as Steam gives for an
        /// unknown user, for any other id.
        /// </summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return steamIDFriend.m_SteamID == SteamUser.LocalUser.m_SteamID ? GetPersonaName() : string.Empty;
        }
    }
}
