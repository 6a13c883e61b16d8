using System;
using Microsoft.Xna.Framework;
using Core;

/// <summary>
/// The run from floor to floor: the branch taken before each area, the switch that announces the
/// area, the boss that holds each boss floor, the escape from the last floor, and the end of the
/// run when the hero dies.
/// </summary>
public sealed partial class GameplayScreen
{
    /// <summary>
    /// The area bosses by stage, built the first time their floor comes. A stage (1 to 6) is the
    /// branch taken before an area: the first area gives stage 1 or 2, the second 3 or 4, the third
    /// 5 or 6. It is also the row of the area's theme and the number of its boss's reward
    /// (ShowItemPick) and achievement (ACH_BOSSn).
    /// </summary>
    private readonly EffectSprite[] stageBosses = new EffectSprite[7];

    /// <summary>
    /// The stage of the area the run is in; 0 before the first branch.
    /// </summary>
    public int stage;

    /// <summary>
    /// Whether the last floor's boss was put in play in its active form, so its next defeat is the
    /// real one.
    /// </summary>
    private bool finalBossFights;

    /// <summary>
    /// The first floor of each of the three areas, which the branch before it decides.
    /// </summary>
    public bool IsAreaStart(int floor)
    {
        return floor == firstAreaFloor || floor == secondAreaFloor || floor == thirdAreaFloor;
    }

    /// <summary>
    /// The stage a branch leads to: up gives the odd stage of its area, down the even one.
    /// </summary>
    public static int StageOf(GameState branch)
    {
        // FirstUp, SecondUp and ThirdUp come before FirstDown, SecondDown and ThirdDown.
        int index = branch - GameState.FirstUp;
        return (index % 3) * 2 + (index >= 3 ? 2 : 1);
    }

    /// <summary>
    /// Entering an area reads the branch left in the StartMenuScreen: its stage sets the tiles'
    /// theme, and the choice (Easy for a kept direction, Hard for a changed one) is the bosses' difficulty.
    /// </summary>
    private void EnterArea()
    {
        if (!IsAreaStart(currentFloor))
        {
            return;
        }
        StartMenuScreen branch = GameScreen.Instance.BranchMenu;
        stage = StageOf(branch.selectedState);
        // The themes Stage1 to Stage6 are values 1 to 6, in stage order.
        gameState = (GameState)stage;
        menuChoice = branch.selectedChoice;
    }

    /// <summary>
    /// What the schedule puts on a floor once it is built: the switch that announces a new area,
    /// the area's boss on a boss floor, and the last boss on the final floor. Bosses wait on the
    /// exit, the tile furthest from the hero.
    /// </summary>
    private void StartFloor()
    {
        if (IsAreaStart(currentFloor))
        {
            stackSprite.Attach(RandomFreeTile());
        }
        if (damageType == DamageType.Boss)
        {
            StartBoss(exitTile);
        }
        else if (damageType == DamageType.FinalBossBattle)
        {
            // The last boss starts passive and leaves the exit open; beaten, it comes back, and the
            // fifth defeat makes it fight for real.
            boss.Activate(this, exitTile);
            finalBossFights = !boss.isPassive;
            currentEffect = boss;
        }
    }

    /// <summary>
    /// A boss floor is locked until its boss is beaten; the boss itself opens it again a second
    /// after its death.
    /// </summary>
    private void StartBoss(TileSprite tile)
    {
        bossDefeated = false;
        if (stage == 1)
        {
            // No boss class of the game belongs to stage 1: the pair of wandering gems in their
            // boss form hold that floor, and it opens, with ACH_BOSS1, once both have burst.
            wanderingBosses.Clear();
            while (wanderingBosses.AvailableCount > 0)
            {
                WanderingBoss gem = wanderingBosses.Get().Item;
                gem.Activate(this, tile, true);
                currentEffect = gem;
            }
        }
        else
        {
            if (stageBosses[stage] == null)
            {
                stageBosses[stage] = CreateBoss(stage);
            }
            stageBosses[stage].Activate(this, tile);
            currentEffect = stageBosses[stage];
        }
        SetBossMode(true);
    }

    /// <summary>
    /// The boss of a stage: each shows the reward of its stage (ShowItemPick) and unlocks its
    /// achievement.
    /// </summary>
    private static EffectSprite CreateBoss(int stage)
    {
        switch (stage)
        {
            case 2:
                return new BossTwo();
            case 3:
                return new ThirdBoss();
            case 4:
                return new FourthBoss();
            case 5:
                return new Boss5Enemy();
            default:
                return new BossEnemy();
        }
    }

    /// <summary>
    /// Standing on the open exit: the last floor is escaped, any other ends with the level-end
    /// prompt, and before a new area the branch is chosen over that prompt, so its choice is there
    /// when the prompt is resumed.
    /// </summary>
    private void LeaveFloor()
    {
        if (currentFloor == finalFloor)
        {
            GameScreen.Instance.ShowLevelComplete(1);
            return;
        }
        GameScreen.Instance.ShowOptions(true);
        if (IsAreaStart(currentFloor + 1))
        {
            GameScreen.Instance.ShowBranchMenu();
        }
    }

    /// <summary>
    /// The run's part of each frame. A dead hero ends the run with the prompt that only quits. A
    /// beaten boss has left the enemies in play, but it is still updated here, since a second after
    /// its death it opens the floor. The last boss is put back after each passive defeat, and its
    /// real defeat makes the escape a champion's.
    /// </summary>
    private void UpdateRun(TimeSpan elapsed)
    {
        if (hero.State == Hero.PlayerState.Dead && !isGameOver)
        {
            isGameOver = true;
            GameScreen.Instance.ShowOptions(false);
        }

        if (damageType == DamageType.Boss && !bossDefeated)
        {
            if (stage == 1)
            {
                bool burst = true;
                foreach (XNPool<WanderingBoss>.Node node in wanderingBosses.ActiveNodes)
                {
                    burst &= node.Item.IsReady;
                }
                if (burst)
                {
                    bossDefeated = true;
                    SetBossMode(false);
                    // Like the other stages' bosses, every choice but Easy earns the hard one.
                    SteamManager.Manager.UnlockAchievement(menuChoice == MenuChoice.Easy ? Achievement.ACH_BOSS1 : Achievement.ACH_BOSS1_HARD);
                }
            }
            else if (currentEffect.IsReady)
            {
                bossDefeated = true;
            }
        }
        if (damageType == DamageType.Boss && currentEffect.IsReady && stage != 1)
        {
            currentEffect.Update(elapsed);
        }

        if (damageType == DamageType.FinalBossBattle && boss.IsReady)
        {
            if (finalBossFights)
            {
                ChampionEscape = true;
                bossDefeated = true;
                boss.Update(elapsed);
            }
            else
            {
                boss.Activate(this, boss.Tile);
                finalBossFights = !boss.isPassive;
            }
        }
    }
}
