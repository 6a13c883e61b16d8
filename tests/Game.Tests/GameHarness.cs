using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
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

    public GameHarness(string saveDirectory = null)
    {
        SaveDirectory = saveDirectory ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveDirectory);
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", SaveDirectory);
        // Each game opens its fifteen songs as streaming voices; the previous game's are closed so
        // a long run does not use up the sound device's voices.
        if (XNMusic.Instance != null)
        {
            XNMusic.Instance.Dispose();
        }
        Game = new MainGame();
        Started.Add(Game);
        // The pointer starts in the middle of the window, where it would hover a menu entry and
        // hold the selection there, so it is parked in the top-left corner.
        Mouse.SetPosition(0, 0);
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
    /// Starts a run as the menus do, by adding a GameScreen once the game shows its first screens.
    /// The screens already there go: a screen over the board freezes its animations.
    /// </summary>
    public GameplayScreen StartRun(PlayerIndex? player = null)
    {
        Assert.True(RunUntil(() => Screens.Length > 0, 120));
        foreach (XNScreen old in Screens)
        {
            ScreenManager.RemoveScreen(old);
        }
        GameScreen run = new GameScreen(false);
        ScreenManager.AddScreen(run, player);
        Assert.True(RunUntil(() => Board(run) != null && run.IsActive, 60));
        return Board(run);
    }

    public static GameplayScreen Board(GameScreen run)
    {
        return (GameplayScreen)typeof(GameScreen).GetField("board", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run);
    }

    /// <summary>
    /// The top screen if it is a T, else null.
    /// </summary>
    public T Top<T>() where T : XNScreen
    {
        return Screens.Last() as T;
    }

    /// <summary>
    /// Steps frames until the condition holds; false if it still does not after maxFrames.
    /// </summary>
    public bool RunUntil(Func<bool> condition, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            Step();
            if (condition())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// One frame as MonoGame's own run loop steps it: a tick, then the work other threads have
    /// queued for this one (the loading screen's worker creates its screens' textures that way).
    /// </summary>
    public void Step()
    {
        Game.RunOneFrame();
        RunUiThreadQueue.Invoke(null, null);
    }

    /// <summary>
    /// Presses a key for one frame through MonoGame's keyboard state, which XNInput reads: a
    /// frame with it up first, so the press counts as new. It is released without another frame,
    /// as a press that exits the game must be its last frame.
    /// </summary>
    public void Press(Keys key)
    {
        Step();
        PressedKeys.Add(key);
        Step();
        PressedKeys.Remove(key);
    }

    /// <summary>
    /// Every game stays referenced to the end of the run: a collected one finalises its window and
    /// graphics device under the game running then, which crashes the process in X.
    /// </summary>
    private static readonly List<MainGame> Started = new List<MainGame>();

    private static readonly MethodInfo RunUiThreadQueue = typeof(Game).Assembly
        .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);

    private static List<Keys> PressedKeys
    {
        get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
    }
}
