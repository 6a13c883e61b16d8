using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using Xunit;

public class RunTests : IClassFixture<RunTests.Run>
{
    /// <summary>
    /// One game and one run for the run tests: each steps the shared run on to the floor it needs,
    /// and one that needs an earlier floor starts a new run. The floors' types are noted as they
    /// come.
    /// </summary>
    public sealed class Run
    {
        internal readonly GameHarness Harness = new GameHarness();
        internal GameScreen Screen;
        internal GameplayScreen Floor;
        internal readonly Dictionary<int, GameplayScreen.DamageType> Types = new Dictionary<int, GameplayScreen.DamageType>();
    }

    private readonly Run run;
    private readonly GameHarness game;

    public RunTests(Run shared)
    {
        run = shared;
        game = shared.Harness;
    }

    /// <summary>
    /// Steps without drawing: under Xvfb the board's draw takes most of a frame's time.
    /// </summary>
    private bool Until(Func<bool> condition, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            game.Game.SuppressDraw();
            game.Step();
            if (condition())
            {
                return true;
            }
        }
        return false;
    }

    private int Number
    {
        get { return (int)typeof(GameplayScreen).GetField("currentFloor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Floor); }
    }

    /// <summary>
    /// Starts a run the way the menus do, by adding a GameScreen in place of the screens there.
    /// </summary>
    private void StartRun()
    {
        // The title's splash starts the music the reward popup later seeks in.
        Assert.True(Until(() => XNMusic.Instance.Song != null, 900));
        foreach (XNScreen old in game.Screens.Where(s => !(s is BackdropScreen)).ToArray())
        {
            game.ScreenManager.RemoveScreen(old);
        }
        // The title's splash is cut short, so the way to the title it was to take is dropped.
        SplashScreen.ReturnToTitle = false;
        run.Screen = new GameScreen(false);
        game.ScreenManager.AddScreen(run.Screen, null);
        FieldInfo board = typeof(GameScreen).GetField("board", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.True(Until(() => board.GetValue(run.Screen) != null && run.Screen.IsActive, 60));
        run.Floor = (GameplayScreen)board.GetValue(run.Screen);
        run.Types.Clear();
        run.Types[1] = run.Floor.damageType;
    }

    /// <summary>
    /// The hero walks onto the open exit. Before a new area the branch is chosen over the prompt;
    /// then the prompt is resumed with its key once it takes input, or else the way its resume
    /// does, without the wait.
    /// </summary>
    private void ClearFloor(Keys branch, bool withKey)
    {
        int number = Number;
        run.Floor.GetPlayer().Position = run.Floor.exitTile.Position;
        Assert.True(Until(() => game.Screens.OfType<ContinuePromptScreen>().Any(), 30));
        if (run.Floor.IsAreaStart(number + 1))
        {
            Assert.True(Until(() => game.Top<StartMenuScreen>() != null && game.Top<StartMenuScreen>().ScreenState == XNScreenState.Active, 120));
            game.Press(branch);
            Assert.True(Until(() => !game.Screens.OfType<StartMenuScreen>().Any(), 30));
        }
        if (withKey)
        {
            // The prompt takes input after three seconds.
            Until(() => false, 190);
            game.Press(Keys.Enter);
        }
        else
        {
            game.ScreenManager.RemoveScreen(game.Screens.OfType<ContinuePromptScreen>().Single());
            run.Screen.StepBoard();
        }
        Assert.True(Until(() => Number == number + 1 && game.Top<GameScreen>() != null, 60));
        run.Types[Number] = run.Floor.damageType;
    }

    /// <summary>
    /// Steps the run on to a floor, down every branch, beating the bosses met on the way.
    /// </summary>
    private void GoTo(int floor)
    {
        if (run.Floor == null || Number > floor || run.Floor.isGameOver)
        {
            StartRun();
        }
        while (Number < floor)
        {
            if (run.Floor.damageType == GameplayScreen.DamageType.Boss)
            {
                BeatBoss();
            }
            ClearFloor(Keys.Down, false);
        }
    }

    /// <summary>
    /// Waits out the boss's reward, then beats it: its escort first where it has one.
    /// </summary>
    private void BeatBoss()
    {
        EffectSprite boss = run.Floor.currentEffect;
        CloseReward();
        Assert.True(run.Floor.bossActive);
        if (boss is BossTwo)
        {
            ((BossTwo)boss).escort.TakeHit(5, Vector2.UnitY, 0f);
        }
        boss.TakeHit(1000, Vector2.UnitY, 0f);
        Assert.True(Until(() => !run.Floor.bossActive, 150));
        Assert.True(run.Floor.bossDefeated);
    }

    /// <summary>
    /// The boss's reward shows over the floor and closes with select once it has been seen.
    /// </summary>
    private void CloseReward()
    {
        Assert.True(Until(() => game.Top<IntroScreen2>() != null, 200));
        Until(() => false, 70);
        game.Press(Keys.Enter);
        Assert.True(Until(() => game.Top<GameScreen>() != null, 30));
    }

    private static bool Unlocked(Achievement achievement)
    {
        return SteamUserStats.GetAchievement(achievement.ToString(), out bool unlocked) && unlocked;
    }

    [Fact]
    public void ClearingAFloorGoesOnToTheNextThroughThePrompt()
    {
        StartRun();
        ClearFloor(Keys.Down, true);

        Assert.Equal(2, Number);
        Assert.Same(run.Floor.startTile, run.Floor.GetPlayer().CurrentTile);
        Assert.False(run.Floor.isLevelComplete);
    }

    [Fact]
    public void TheBranchChosenBeforeAnAreaSetsItsFloorsAndItsSwitchAnnouncesIt()
    {
        GoTo(5);
        ClearFloor(Keys.Up, false);

        // Up before the first area is stage 1: its theme, kept for the area's floors.
        Assert.Equal(GameplayScreen.GameState.Stage1, run.Floor.gameState);
        Assert.Equal(GameplayScreen.MenuChoice.Easy, run.Floor.menuChoice);
        ClearFloor(Keys.Up, false);
        Assert.Equal(GameplayScreen.GameState.Stage1, run.Floor.gameState);
        Assert.Null(run.Floor.stackSprite.Target);

        // The switch on an area's first floor shows the area's number.
        StartRun();
        GoTo(6);
        Assert.Equal(GameplayScreen.GameState.Stage2, run.Floor.gameState);
        run.Floor.GetPlayer().Position = run.Floor.stackSprite.Position;
        Until(() => false, 2);
        game.Press(Keys.Space);
        Assert.True(Until(() => game.Top<LevelIntroScreen>() != null, 10));
        Assert.True(Until(() => game.Top<GameScreen>() != null, 300));
    }

    [Fact]
    public void ABossHoldsItsFloorUntilBeatenAndGivesItsRewardAndAchievement()
    {
        GoTo(13);
        Assert.IsType<BossTwo>(run.Floor.currentEffect);
        Assert.True(run.Floor.bossActive);

        BeatBoss();
        Assert.True(Unlocked(Achievement.ACH_BOSS2));
        ClearFloor(Keys.Down, false);
        Assert.Equal(14, Number);
    }

    [Fact]
    public void BeatingTheLastBossMakesTheEscapeAChampionsToTheStoryAndTheMainMenu()
    {
        GoTo(30);
        BossMonster last = run.Floor.boss;
        Assert.Same(last, run.Floor.currentEffect);
        Assert.False(run.Floor.bossActive);

        // Talked to while passive, it shows its dialog and forgets the defeats so far.
        Assert.True(Until(() => last.Kind == EffectSprite.EffectKind.Active, 120));
        last.TakeHit(100, Vector2.UnitY, 0f);
        Assert.True(Until(() => last.Kind == EffectSprite.EffectKind.Active, 120));
        last.Position = run.Floor.GetPlayer().GetGrabCircle().Center;
        Until(() => false, 1);
        game.Press(Keys.Space);
        Assert.NotNull(game.Top<PromptScreen>());
        Assert.True(Until(() => { game.Press(Keys.Enter); return !game.Screens.OfType<PromptScreen>().Any(); }, 200));

        // Passive, it comes back after each defeat; the fifth makes it fight, behind a locked
        // exit.
        for (int i = 0; i < 5; i++)
        {
            Assert.True(Until(() => last.Kind == EffectSprite.EffectKind.Active, 120));
            last.TakeHit(100, Vector2.UnitY, 0f);
        }
        CloseReward();
        Assert.True(Until(() => run.Floor.bossActive, 400));
        last.TakeHit(1000, Vector2.UnitY, 0f);
        Assert.True(Unlocked(Achievement.ACH_DEFEAT_DM));
        Assert.True(Until(() => !run.Floor.bossActive, 200));

        run.Floor.GetPlayer().Position = run.Floor.exitTile.Position;
        Assert.True(Until(() => game.Screens.OfType<SplashScreen>().Any(), 120));
        Assert.True(Unlocked(Achievement.ACH_ESCAPE_CHAMPION));
        Assert.True(Until(() => game.Screens.OfType<MainMenuScreen>().Any(), 1200));
    }

    [Fact]
    public void DyingEndsTheRunWithAPromptThatOnlyQuits()
    {
        GoTo(2);
        Hero hero = run.Floor.GetPlayer();
        hero.Lives = 1;
        hero.TakeHit(1, Vector2.UnitY, true);

        Assert.True(Until(() => game.Top<ContinuePromptScreen>() != null, 10));
        Until(() => false, 190);
        game.Press(Keys.Enter);
        Until(() => false, 5);
        Assert.Equal(2, Number);
        game.Press(Keys.Escape);
        Assert.True(Until(() => game.Screens.OfType<MainMenuScreen>().Any(), 300));
    }

    [Fact]
    public void TheScheduleAndTheBranchesFollowTheRules()
    {
        GoTo(30);
        // Floor 2 is plain, 3 to 5 are events, bosses end the areas and the final floor ends the
        // run; each area has one special floor.
        Assert.Equal(GameplayScreen.DamageType.Empty, run.Types[1]);
        Assert.Equal(GameplayScreen.DamageType.Easy, run.Types[2]);
        Assert.All(new[] { 3, 4, 5 }, f => Assert.Equal(GameplayScreen.DamageType.Interact, run.Types[f]));
        Assert.All(new[] { 13, 21, 29 }, f => Assert.Equal(GameplayScreen.DamageType.Boss, run.Types[f]));
        Assert.Equal(GameplayScreen.DamageType.FinalBossBattle, run.Types[30]);
        foreach (int first in new[] { 7, 15, 23 })
        {
            Assert.Single(Enumerable.Range(first, 6), f => run.Types[f] == GameplayScreen.DamageType.LEVEL_15);
        }
        Assert.Equal(GameplayScreen.DamageType.Hard, run.Types.Where(t => t.Key > 22 && t.Key < 29 && t.Value != GameplayScreen.DamageType.LEVEL_15).Select(t => t.Value).Distinct().Single());

        // Up leads to the odd stage of an area, down to the even one; down three times keeps the
        // direction, so only the first branch counts as a change from nothing.
        Assert.Equal(new[] { 1, 3, 5, 2, 4, 6 }, new[] { GameplayScreen.GameState.FirstUp, GameplayScreen.GameState.SecondUp, GameplayScreen.GameState.ThirdUp, GameplayScreen.GameState.FirstDown, GameplayScreen.GameState.SecondDown, GameplayScreen.GameState.ThirdDown }.Select(GameplayScreen.StageOf));
        Assert.Equal(6, run.Floor.stage);
        Assert.Equal(GameplayScreen.GameState.Stage6, run.Floor.gameState);
        Assert.Equal(GameplayScreen.MenuChoice.Easy, run.Floor.menuChoice);
    }
}
