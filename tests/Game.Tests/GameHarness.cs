using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core;
using Xunit;

// One MainGame owns the SDL window at a time, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the real game one frame at a time in the test's process, with its save device pointed at a
/// fresh folder. Needs an X display, which the README's test command provides. The game is never
/// disposed: that shuts MonoGame's audio down for the whole process, and a later game could not start
/// it again.
/// </summary>
internal sealed class GameHarness
{
    public readonly string SaveDirectory;
    public readonly MainGame Game;

    /// <summary>
    /// Every game started, so none is ever collected: finalizing an old game's graphics and sound
    /// objects while a newer game runs crashes the process.
    /// </summary>
    private static readonly List<MainGame> startedGames = new List<MainGame>();

    public GameHarness(string saveDirectory = null)
    {
        SaveDirectory = saveDirectory ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveDirectory);
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", SaveDirectory);
        Game = new MainGame();
        startedGames.Add(Game);
    }

    public XNScreenManager ScreenManager
    {
        get { return Game.Components.OfType<XNScreenManager>().Single(); }
    }

    public XNScreen[] Screens
    {
        get { return ScreenManager.GetScreens(); }
    }

    /// <summary>
    /// Steps frames until the condition holds; false if it still does not after maxFrames.
    /// </summary>
    public bool RunUntil(Func<bool> condition, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            Game.RunOneFrame();
            if (condition())
            {
                return true;
            }
        }
        return false;
    }
}
