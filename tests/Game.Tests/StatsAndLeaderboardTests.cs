using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using Xunit;

/// <summary>
/// Statistics, achievements and leaderboards through the real screens, AchievementManager and the
/// Steam stand-in, which every new game starts empty.
/// </summary>
public class StatsAndLeaderboardTests
{
    /// <summary>
    /// A started game whose stats have come from the stand-in; rank is put there first, and seen
    /// in the game once the stats have arrived.
    /// </summary>
    private static GameHarness Start(int rank = 1)
    {
        GameHarness game = new GameHarness();
        SteamUserStats.SetStat(PlayerStat.STAT_RANK.ToString(), rank);
        Assert.True(game.RunUntil(() => game.Screens.Length >= 2 && SteamManager.Manager.GetStat(PlayerStat.STAT_RANK) == rank, 300));
        return game;
    }

    private static string[] Texts(StatisticsScreen screen)
    {
        XNTextE[] texts = (XNTextE[])typeof(StatisticsScreen).GetField("_texts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        return texts.Select(text => text.Text).ToArray();
    }

    private static LeaderboardEntry_t[] Rows()
    {
        return SteamManager.Manager.nearbyEntries.Take(SteamManager.Manager.downloadedEntryCount).ToArray();
    }

    [Fact]
    public void StatisticsShowTheStandInsRankAndDifficulty()
    {
        GameHarness game = Start(4);
        game.ScreenManager.AddScreen(new StatisticsScreen(), null);
        game.RunUntil(() => false, 3);

        string[] texts = Texts(game.Screens.OfType<StatisticsScreen>().Single());
        Assert.Equal("1st Sergeant", texts[2]);
        Assert.Equal("Hard", texts[3]);
    }

    [Fact]
    public void ConfirmedRankResetLowersTheRankOnScreenAndInSteam()
    {
        GameHarness game = Start(4);
        game.ScreenManager.AddScreen(new StatisticsScreen(), null);
        game.RunUntil(() => false, 3);

        game.Press(Keys.F1);
        Assert.IsType<ConfirmExitScreen>(game.Screens.Last());
        game.Press(Keys.Enter);

        Assert.Equal("Sergeant", Texts(game.Screens.OfType<StatisticsScreen>().Single())[2]);
        Assert.True(game.RunUntil(() => SteamUserStats.GetStat(PlayerStat.STAT_RANK.ToString(), out int rank) && rank == 3, 10));
    }

    [Fact]
    public void EmptyLeaderboardShowsNoRowsAndNoError()
    {
        GameHarness game = Start();
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            game.ScreenManager.AddScreen(new LeaderboardScreen(), null);
            game.RunUntil(() => false, 5);
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.IsType<LeaderboardScreen>(game.Screens.Last());
        Assert.Empty(Rows());
        Assert.DoesNotContain(StringResolver.ResolveString(-387815985), output.ToString());
    }

    [Fact]
    public void LeaderboardSwitchesBoardsAndPages()
    {
        GameHarness game = Start();
        // Submitted with no one listening for the answer, which is then told to no one.
        SteamManager.Manager.SubmitScore(500);
        game.RunUntil(() => false, 5);
        game.ScreenManager.AddScreen(new LeaderboardScreen(), null);
        Assert.True(game.RunUntil(() => Rows().Length == 1, 10));
        Assert.Equal(1, Rows()[0].m_nGlobalRank);

        // The next page starts ten ranks on, past the only entry; the page above is the top again.
        game.Press(Keys.Down);
        Assert.True(game.RunUntil(() => Rows().Length == 0, 10));
        game.Press(Keys.Up);
        Assert.True(game.RunUntil(() => Rows().Length == 1, 10));
        Assert.Equal(500, Rows()[0].m_nScore);

        // The other board, the user's friends (only the user here), opens at its top.
        game.Press(Keys.Down);
        game.Press(Keys.S);
        Assert.True(game.RunUntil(() => Rows().Length == 1, 10));
        Assert.Equal(500, Rows().Single().m_nScore);
    }

    [Fact]
    public void ClickingTheBackLabelLeavesTheLeaderboard()
    {
        GameHarness game = Start();
        LeaderboardScreen board = new LeaderboardScreen();
        game.ScreenManager.AddScreen(board, null);
        game.RunUntil(() => false, 3);

        // A left click on the label, handed to the screen as the manager would on its frame.
        RectangleF back = ((XNTextE)typeof(LeaderboardScreen).GetField("BackText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board)).BoundingRectangle;
        XNInput.SetMousePosition(new Vector2(back.X + back.Width / 2, back.Y + back.Height / 2));
        typeof(XNInput).GetProperty("CurrentMouseState").SetValue(null, new MouseState(0, 0, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
        board.HandleInput();
        Assert.True(game.RunUntil(() => !game.Screens.Contains(board), 10));
    }

    [Fact]
    public void ScoreUploadedThroughTheResultPopupAppearsOnTheLeaderboard()
    {
        GameHarness game = Start();
        ResultPopupScreen result = new ResultPopupScreen();
        game.ScreenManager.AddScreen(result, null);
        result.SetScore(42, new Texture2D(game.Game.GraphicsDevice, 1280, 720));

        // Select is taken once the prompt shows, two seconds in; the loading screen then leads on.
        Assert.True(game.RunUntil(() =>
        {
            game.Press(Keys.Enter);
            return !game.Screens.Contains(result);
        }, 100));
        Assert.True(game.RunUntil(() => game.Screens.Length == 1 && game.Screens[0] is LeaderboardScreen && Rows().Length == 1, 30));
        Assert.Equal(42, Rows()[0].m_nScore);
        Assert.Equal(SteamFriends.GetPersonaName(), SteamFriends.GetFriendPersonaName(Rows()[0].m_steamIDUser));
    }

    [Fact]
    public void AchievementUnlockedByTheGameIsStoredInSteam()
    {
        GameHarness game = Start();
        for (int i = 0; i < 20; i++)
        {
            // What Chest does for each chest destroyed.
            SteamManager.Manager.AddToStat(PlayerStat.STAT_CHESTSDESTROYED, 1);
        }
        Assert.True(game.RunUntil(() => SteamUserStats.GetStat(PlayerStat.STAT_CHESTSDESTROYED.ToString(), out int stored) && stored == 20, 10));
        Assert.True(SteamUserStats.GetAchievement(Achievement.ACH_DESTROY_CHESTS20.ToString(), out bool unlocked) && unlocked);
    }
}
