using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class TitleFlowTests
{
    [Fact]
    public void LaunchLeadsThroughTheTitleScreensToTheMainMenu()
    {
        GameHarness h = new GameHarness();
        List<Type> seen = new List<Type>();
        Func<bool> note = () =>
        {
            seen.AddRange(h.Screens.Select(s => s.GetType()).Where(t => !seen.Contains(t)));
            return false;
        };

        Assert.True(h.RunUntil(() => note() || h.Screens.Any(s => s is PressStartScreen), 2400));
        // The press-start screen ignores input while its intro plays.
        Assert.True(h.RunUntil(() => { h.Press(Keys.Enter); return note() || h.Screens.Any(s => s is MainMenuScreen); }, 300));

        Assert.Equal(new[] { typeof(BackdropScreen), typeof(SplashScreen2), typeof(SplashScreen), typeof(TypedTextLoadingScreen), typeof(PressStartScreen), typeof(MainMenuScreen) }, seen);
        Assert.IsType<MainMenuScreen>(h.Screens.Single());
    }

    [Fact]
    public void CreditsOpenFromTheLastEntryAndCloseOnSelect()
    {
        GameHarness h = AtMainMenu();
        MainMenuScreen menu = (MainMenuScreen)h.Screens.Single();
        MoveTo(h, menu, 0);
        // Up from the first entry wraps round to the last, the credits.
        h.Press(Keys.Up);
        Assert.Equal(4, menu.GetSelectedIndex());

        h.Press(Keys.Enter);
        Assert.IsType<CreditsScreen>(h.Screens.Last());
        h.Press(Keys.Enter);
        Assert.Same(menu, h.Screens.Single());
    }

    [Fact]
    public void SecondMenuOpensAndCancelLeadsBackToTheMainMenu()
    {
        GameHarness h = AtSecondMenu();

        // The second menu ignores input while its title flips in.
        Assert.True(h.RunUntil(() => { h.Press(Keys.Escape); return h.Screens.Any(s => s is MainMenuScreen); }, 300));
        Assert.IsType<MainMenuScreen>(h.Screens.Single());
    }

    [Fact]
    public void ControlsImageOpensFromTheSecondMenuAndClosesOnSelect()
    {
        GameHarness h = AtSecondMenu();
        MainMenuScreen2 menu = (MainMenuScreen2)h.Screens.Single();
        MoveTo(h, menu, 2);

        h.Press(Keys.Enter);
        Assert.IsType<PressPromptScreen>(h.Screens.Last());
        h.Press(Keys.Enter);
        Assert.Same(menu, h.Screens.Single());
    }

    [Fact]
    public void ExitWithAGamePadAsksFirstThenQuitsAndShutsSteamDown()
    {
        GameHarness h = AtMainMenu();
        bool exiting = false;
        h.Game.Exiting += (sender, e) => exiting = true;
        XNInput.PreferredInputType = InputType.GamePad;
        try
        {
            // Cancel is the main menu's exit; declining the question keeps the game running.
            h.Press(Keys.Escape);
            Assert.IsType<ConfirmExitScreen>(h.Screens.Last());
            h.Press(Keys.Escape);
            Assert.True(h.RunUntil(() => !h.Screens.Any(s => s is ConfirmExitScreen), 60));
            Assert.False(exiting);

            h.Press(Keys.Escape);
            h.Press(Keys.Enter);
            Assert.True(exiting);
            Assert.Null(SteamManager.Manager);
        }
        finally
        {
            XNInput.PreferredInputType = InputType.KeyboardAndMouse;
        }
    }

    [Fact]
    public void ClosingTheWindowShutsSteamDown()
    {
        GameHarness h = new GameHarness();
        Assert.True(h.RunUntil(() => h.Screens.Length >= 2, 120));

        // Closing the window makes MonoGame's platform call Exit, which ends the frame with
        // OnExiting.
        h.Game.Exit();
        h.Step();
        Assert.Null(SteamManager.Manager);
    }

    /// <summary>
    /// A started game taken to the main menu the way the press-start screen leads there, with the
    /// menu switched on and taking input.
    /// </summary>
    private static GameHarness AtMainMenu()
    {
        GameHarness h = new GameHarness();
        Assert.True(h.RunUntil(() => h.Screens.Length >= 2, 120));
        TypedTextLoadingScreen.TransitionTo(h.ScreenManager, null, new XNScreen[] { new MainMenuScreen() });
        Assert.True(h.RunUntil(() => h.Screens.Any(s => s is MainMenuScreen), 300));
        MoveTo(h, (MenuScreen)h.Screens.Single(), 1);
        return h;
    }

    private static GameHarness AtSecondMenu()
    {
        GameHarness h = AtMainMenu();
        MoveTo(h, (MenuScreen)h.Screens.Single(), 2);
        h.Press(Keys.Enter);
        Assert.True(h.RunUntil(() => h.Screens.Length == 1 && h.Screens[0] is MainMenuScreen2, 300));
        return h;
    }

    /// <summary>
    /// Presses Down until the entry is selected; presses are ignored until the menu takes input.
    /// </summary>
    private static void MoveTo(GameHarness h, MenuScreen menu, int entry)
    {
        Assert.True(h.RunUntil(() => { h.Press(Keys.Down); return menu.GetSelectedIndex() == entry; }, 300));
    }
}
