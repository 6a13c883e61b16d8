using System;
using System.Linq;
using System.Reflection;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using Xunit;

/// <summary>
/// The popups a run opens, its pause menu and the timed mode, through the real screens and keys.
/// </summary>
public class PopupTests : IClassFixture<PopupTests.Game>
{
    public sealed class Game
    {
        internal readonly GameHarness Harness = new GameHarness();

        public Game()
        {
            Assert.True(Harness.RunUntil(() => Harness.Screens.Length >= 2, 120));
        }
    }

    private readonly GameHarness game;

    public PopupTests(Game shared)
    {
        game = shared.Harness;
    }

    private static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    [Fact]
    public void OpeningAChestOffersTheChoiceAndUploadsThePick()
    {
        GameplayScreen floor = game.StartRun(PlayerIndex.One);
        floor.chestSprite.Bind(floor, floor.GetPlayer().CurrentTile);
        int opened = SteamManager.Manager.GetStat(PlayerStat.STAT_CHESTSOPENED);

        game.Press(Keys.Space);
        Assert.NotNull(game.Top<ChoicePopupScreen>());
        Assert.Equal(ChestSprite.ChestState.Open, floor.chestSprite.State);
        Assert.Equal(opened + 1, SteamManager.Manager.GetStat(PlayerStat.STAT_CHESTSOPENED));

        // The pick is taken once the opening pulse settles; the right one ends the score in 2.
        Assert.True(game.RunUntil(() => !(bool)typeof(ChoicePopupScreen).GetField("IsPulsing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Top<ChoicePopupScreen>()), 120));
        game.Press(Keys.D);
        game.Press(Keys.Enter);
        Assert.True(game.RunUntil(() => !game.Screens.Any(s => s is ChoicePopupScreen), 60));
        Assert.True(game.RunUntil(() => EndlessScores().Any(score => score % 10 == 2), 30));
    }

    private static int[] EndlessScores()
    {
        SteamManager.Manager.DownloadRandomEntries(0);
        SteamAPI.RunCallbacks();
        return SteamManager.Manager.randomEntries.Take(SteamManager.Manager.randomEntryCount).Select(e => e.m_nScore).ToArray();
    }

    [Fact]
    public void BreakingAChestPlaysTheBonusReelsToTheEnd()
    {
        GameplayScreen floor = game.StartRun(PlayerIndex.One);
        floor.chest.Reset(floor, floor.tiles[floor.map[2, 2]], false);
        floor.hasChest = true;

        // With Fortune the chooser never lights "0", so whenever Space stops it a round is played.
        floor.GetPlayer().Abilities.Add(Hero.Ability.Fortune);
        floor.StrikeTile(floor.chest.Anchor, 18);
        CountdownScreen reels = game.Top<CountdownScreen>();
        Assert.NotNull(reels);

        Assert.True(game.RunUntil(() => (bool)Field(reels, "isChoosing"), 120));
        // Stopped on "3" (roundsLeft 4), it plays three rounds; the later ones have their own odds.
        // The press goes straight to the screen: a step may hold more than one update.
        Assert.True(game.RunUntil(() => (int)Field(reels, "roundsLeft") == 4, 60));
        XNInput.CurrentKeyboardStates[0] = new KeyboardState(Keys.Space);
        reels.HandleInput();
        Assert.Equal(3, (int)Field(reels, "roundsLeft"));
        Assert.True(game.RunUntil(() => (int)Field(reels, "roundsLeft") == 2, 600));
        Assert.False((bool)Field(reels, "firstRound"));
        Assert.True(game.RunUntil(() => !game.Screens.Contains(reels), 900));
        Assert.Equal(Hero.PlayerState.Alive, floor.GetPlayer().State);
    }

    [Fact]
    public void PauseResumesOpensStatisticsAndSettingsAndQuitsToTheMainMenu()
    {
        game.StartRun(PlayerIndex.One);

        game.Press(Keys.Escape);
        PauseMenuScreen pause = game.Top<PauseMenuScreen>();
        Assert.NotNull(pause);
        game.Press(Keys.Enter);
        Assert.True(game.RunUntil(() => !game.Screens.Contains(pause), 30));

        game.Press(Keys.Escape);
        pause = game.Top<PauseMenuScreen>();
        game.Press(Keys.Down);
        game.Press(Keys.Enter);
        Assert.NotNull(game.Top<StatisticsScreen>());
        game.Press(Keys.Escape);
        Assert.True(game.RunUntil(() => game.Screens.Last() == pause, 60));
        game.Press(Keys.Down);
        game.Press(Keys.Enter);
        Assert.NotNull(game.Top<SettingsScreen>());
        game.Press(Keys.Escape);
        Assert.True(game.RunUntil(() => game.Screens.Last() == pause, 60));

        // Esc on the question closes it without quitting; Enter quits.
        game.Press(Keys.Down);
        game.Press(Keys.Enter);
        Assert.NotNull(game.Top<ConfirmExitScreen>());
        game.Press(Keys.Escape);
        Assert.True(game.RunUntil(() => game.Screens.Last() == pause, 60));
        Assert.Contains(game.Screens, s => s is GameScreen);
        game.Press(Keys.Enter);
        game.Press(Keys.Enter);
        Assert.True(game.RunUntil(() => game.Screens.Length == 1 && game.Screens[0] is MainMenuScreen, 300));
    }

    [Fact]
    public void TimeAttackFromTheSecondMenuRunsOutAndPutsTheScoreOnTheLeaderboard()
    {
        foreach (XNScreen old in game.Screens)
        {
            game.ScreenManager.RemoveScreen(old);
        }
        game.ScreenManager.AddScreen(new MainMenuScreen2(), null);
        // Start Game is the first entry; the menu takes input once its title has flipped in.
        Assert.True(game.RunUntil(() => { game.Press(Keys.Enter); return game.Screens.Any(s => s is GameScreen); }, 600));
        GameScreen run = game.Screens.OfType<GameScreen>().Single();
        Assert.True(run.IsTimeAttack);
        Assert.True(game.RunUntil(() => run.IsActive, 300));
        // Its pause menu leaves statistics out: up from the first entry wraps round to the third.
        game.Press(Keys.Escape);
        game.Press(Keys.Up);
        Assert.Equal(2, game.Top<PauseMenuScreen>().GetSelectedIndex());
        game.Press(Keys.Escape);
        Assert.True(game.RunUntil(() => run.IsActive, 60));

        // Thirteen seconds left: the clock turns red for the last ten; the rest is cut short. The
        // run's score set here is the one the result shows.
        FieldInfo left = typeof(GameScreen).GetField("timeLeft", BindingFlags.NonPublic | BindingFlags.Instance);
        left.SetValue(run, TimeSpan.FromSeconds(13));
        XNTextE clock = (XNTextE)Field(run, "minutesText");
        game.Step();
        Assert.NotEqual(Color.Red, clock.Colour);
        Assert.True(game.RunUntil(() => clock.Colour == Color.Red, 300));
        left.SetValue(run, TimeSpan.FromMilliseconds(1));
        ((GameplayScreen)Field(run, "board")).score = 1234;
        Assert.True(game.RunUntil(() => game.Screens.Last() is ResultPopupScreen, 10));
        Assert.Equal("00:", clock.Text);

        Assert.True(game.RunUntil(() => { game.Press(Keys.Enter); return game.Screens.Length == 1 && game.Screens[0] is LeaderboardScreen; }, 300));
        Assert.True(game.RunUntil(() => SteamManager.Manager.downloadedEntryCount > 0, 60));
        Assert.Contains(SteamManager.Manager.nearbyEntries.Take(SteamManager.Manager.downloadedEntryCount), e => e.m_nScore == 1234);
    }
}
