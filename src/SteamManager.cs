using System;
using Steamworks;

/// <summary>
/// This class wraps access to the Steam API.  
/// It controls initialisation and updating of the Steam DLLs.
/// </summary>
public static class SteamManager
{
    /// <summary>
    /// Initialise access to Steam.
    /// We have a fail state if we're unable to connect to steam.
    /// </summary>
    /// <returns>True if steam api is initialised successfully</returns>
    public static bool Initialise()
    {
        // On failure Manager stays null and IsReady stays false, so Pump and stat calls must not
        // run.
        bool steamInitialised = SteamAPI.Init();
        if (!steamInitialised)
        {
            System.Console.WriteLine("Steam API failed to initialise, or Steam is not running.  Please check the log output for error messages.  Exiting.");
            return false;
        }

        Manager = new AchievementManager();

        IsReady = true;

        return true;
    }

    /// <summary>
    /// Runs Steam callbacks and requests the current stats.
    /// </summary>
    public static void Pump()
    {
        SteamAPI.RunCallbacks();

        // Dereferences Manager, so Pump is only valid between a successful Initialise and
        // Shutdown.
        Manager.RequestStats();
    }


    /// <summary>
    /// Gets called on game close, shuts down the Steam API.
    /// </summary>
    public static void Shutdown()
    {
        SteamAPI.Shutdown();

        // Any later Manager access, such as the light stat update, would fail after this.
        Manager = null;
    }

    public static AchievementManager Manager;

    public static bool IsReady;
}
