using System.IO;
using System.Linq;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Hands one key press to the screen's own input handling, as the screen manager would on a
    /// frame where the key went down.
    /// </summary>
    private static void Press(SettingsScreen screen, Keys key)
    {
        for (int i = 0; i < XNInput.CurrentKeyboardStates.Length; i++)
        {
            XNInput.CurrentKeyboardStates[i] = new KeyboardState(key);
        }
        screen.HandleInput();
    }

    [Fact]
    public void ChangedSettingsAreSavedAndInEffectAfterARestart()
    {
        // The pointer of the test display rests over a row; without a mouse it cannot steal the
        // selection from the keys.
        XNInput.PreferredInputType = InputType.GamePad;
        GameHarness first = new GameHarness();
        Assert.True(first.RunUntil(() => first.Screens.Length >= 2, 120));
        SettingsScreen screen = new SettingsScreen();
        first.ScreenManager.AddScreen(screen, null);
        first.Game.RunOneFrame();

        Press(screen, Keys.Right);                           // music 0.5 -> 0.6
        Press(screen, Keys.Down); Press(screen, Keys.Left);  // effects 0.6 -> 0.5
        Press(screen, Keys.Down); Press(screen, Keys.Enter); // vibration on
        Press(screen, Keys.Down); Press(screen, Keys.Right); // full screen off
        // Up past the first row wraps to the last one, the resolution: 1280x720 -> 1600x900.
        Press(screen, Keys.Up); Press(screen, Keys.Up); Press(screen, Keys.Up); Press(screen, Keys.Up);
        Press(screen, Keys.Right);
        Press(screen, Keys.Escape);
        XNInput.PreferredInputType = InputType.KeyboardAndMouse;

        string file = Directory.GetFiles(first.SaveDirectory, "settings.cfg", SearchOption.AllDirectories).Single();
        Assert.Equal(new[] { "0.6", "0.5", "True", "True", "True", "False", "0", "False", "False", "1600,900", "True" }, File.ReadAllLines(file));

        // A new process starts with empty settings, so everything below comes from the file.
        SettingsStorage.Settings = default;
        GameHarness second = new GameHarness(first.SaveDirectory);
        Assert.True(second.RunUntil(() => second.Screens.Length >= 2, 120));
        XNMusic.Instance.Play(StringResolver.ResolveString(-387835744), true);
        XNMusic.Instance.Volume = 1f;
        second.Game.RunOneFrame();

        Assert.Equal(1600, second.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
        Assert.False(second.Game.GraphicsDevice.PresentationParameters.IsFullScreen);
        Assert.True(XNInput.Vibration);
        Assert.Equal(0.6f, XNMusic.Instance.Song.Volume, 3);
        var effect = XNSound.PlayIfFinished(null, StringResolver.ResolveString(-387838182), 1f, 0f, Vector2.Zero, Vector2.Zero);
        Assert.Equal(0.5f, effect.Volume, 3);
    }

    [Fact]
    public void LockingTheResolutionWithTheArrowsDropsItsRowAndUnlockingBringsItBack()
    {
        XNInput.PreferredInputType = InputType.GamePad;
        GameHarness game = new GameHarness();
        Assert.True(game.RunUntil(() => game.Screens.Length >= 2, 120));
        SettingsScreen screen = new SettingsScreen();
        game.ScreenManager.AddScreen(screen, null);
        game.Game.RunOneFrame();

        // Up twice from the first row reaches the lock, above the resolution.
        Press(screen, Keys.Up); Press(screen, Keys.Up); Press(screen, Keys.Right);
        SettingsScreen locked = game.Top<SettingsScreen>();
        game.Game.RunOneFrame();
        Press(locked, Keys.Up);
        Assert.Equal(8, locked.GetSelectedIndex());

        Press(locked, Keys.Left);
        SettingsScreen unlocked = game.Top<SettingsScreen>();
        game.Game.RunOneFrame();
        Press(unlocked, Keys.Up);
        Assert.Equal(9, unlocked.GetSelectedIndex());
        XNInput.PreferredInputType = InputType.KeyboardAndMouse;
    }

    [Fact]
    public void SettingsFileWithABadLineFallsBackToTheDefaults()
    {
        GameHarness game = new GameHarness();
        string file = Path.Combine(game.SaveDirectory, "com.brarora.diehardsfml", "settings.cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllLines(file, new[] { "0.9", "0.9", "True", "True", "maybe", "False", "0", "False", "False", "1600,900", "False" });

        Assert.True(game.RunUntil(() => game.Screens.Length >= 2, 120));

        // The lines read before the bad one are not kept either, and the file is written afresh.
        Assert.Equal(0.5f, SettingsStorage.Settings.MusicVolume);
        Assert.Equal(new Point(1280, 720), SettingsStorage.Settings.Resolution);
        Assert.Equal("0.5", File.ReadAllLines(file)[0]);
    }
}
