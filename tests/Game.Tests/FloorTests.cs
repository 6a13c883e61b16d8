using System.Linq;
using System.Reflection;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class FloorTests : IClassFixture<FloorTests.Game>
{
    /// <summary>
    /// One game for all the floor tests: each new MainGame in the process risks a crash in the
    /// native layer, so the tests start their runs in the same one.
    /// </summary>
    public sealed class Game
    {
        internal readonly GameHarness Harness = new GameHarness();
    }

    private readonly GameHarness game;

    public FloorTests(Game shared)
    {
        game = shared.Harness;
    }

    [Fact]
    public void NewGameFromTheMainMenuReachesTheFirstFloor()
    {
        Assert.True(game.RunUntil(() => game.Screens.Length >= 2 || game.Screens.Any(s => s is GameScreen), 120));
        TypedTextLoadingScreen.TransitionTo(game.ScreenManager, null, new XNScreen[] { new MainMenuScreen() });
        Assert.True(game.RunUntil(() => game.Screens.Any(s => s is MainMenuScreen), 300));
        // Presses are ignored until the menu is switched on; the first entry is the new game, which
        // smashes the title, fades and loads the run.
        Assert.True(game.RunUntil(() => { game.Press(Keys.Enter); return game.Screens.Any(s => s is GameScreen); }, 300));

        GameScreen run = game.Screens.OfType<GameScreen>().Single();
        GameplayScreen floor = GameHarness.Board(run);
        Assert.True(game.RunUntil(() => run.IsActive, 60));
        Assert.Equal(GameplayScreen.DamageType.Empty, floor.damageType);
        Assert.False(game.RunUntil(() => floor.GetPlayer().State != Hero.PlayerState.Alive, 30));
    }

    [Fact]
    public void NewGameBuildsTheFirstFloorWithTheHeroOnItsStart()
    {
        GameplayScreen floor = game.StartRun();

        Assert.Equal(GameplayScreen.DamageType.Empty, floor.damageType);
        Assert.Same(floor.startTile, floor.GetPlayer().CurrentTile);
        Assert.Equal(floor.startTile.Position, floor.GetPlayer().Position);
        Assert.Equal(5, floor.GetPlayer().Lives);
        Assert.True(floor.explosiveContainers.ActiveCount > 0);
        Assert.True(floor.lights.ActiveCount > 0);
        // Nothing passes the map's edge; the exit is open.
        Assert.True(floor.IsBlocked(-1, 4) && floor.IsBlocked(floor.mapSize, 4));
        Assert.False(floor.IsBlocked(floor.exitTile.Cell.X, floor.exitTile.Cell.Y));
        // Thirty frames of the real board: the hero stays alive on his start.
        Assert.False(game.RunUntil(() => floor.GetPlayer().State != Hero.PlayerState.Alive, 30));
    }

    [Fact]
    public void TheFirstWeaponGrabOpensTheItemDialogWhichClosesOnContinue()
    {
        GameplayScreen floor = game.StartRun();
        Hero hero = floor.GetPlayer();
        ProjectileSprite weapon = (ProjectileSprite)typeof(Hero).GetField("leftWeapon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hero);

        // The weapon beside the start slides off and is grabbed once it lies still.
        Assert.True(game.RunUntil(() => !weapon.isLaunched, 120));
        hero.Position = weapon.Position;
        Assert.True(game.RunUntil(() => game.Screens.Contains(GameScreen.Instance.ItemDialog), 5));
        Assert.True(hero.LeftActive);

        // Input is taken once the dialog has faded in; then a press closes it and the board runs.
        Assert.True(game.RunUntil(() => { game.Press(Keys.Enter); return !game.Screens.Contains(GameScreen.Instance.ItemDialog); }, 60));
        Assert.True(GameScreen.Instance.IsActive);
    }

    [Fact]
    public void WallsTurnMoversBackAndEndDirectShots()
    {
        GameplayScreen floor = game.StartRun();

        // A mover heading left along row 4 is turned back at the border and never enters a blocked
        // cell.
        TileSprite tile = floor.tiles[floor.map[1, 4]];
        Vector2 position = tile.Position;
        Vector2 direction = new Vector2(-1f, 0f);
        for (int i = 0; i < 40; i++)
        {
            floor.MoveWithCollision(ref tile, ref position, ref direction, 10f);
            Assert.False(floor.IsBlocked(tile.Cell.X, tile.Cell.Y));
        }
        Assert.Equal(1f, direction.X);
        Assert.True(position.X >= 0f);

        // A direct shot ends at the first blocked cell it meets.
        Projectile shot = new Projectile();
        TileSprite start = floor.tiles[floor.map[1, 4]];
        shot.Initialize(floor, start, floor.tiles[0].CurrentAnimation.Texture, floor.tiles[0].CurrentAnimation.Texture, 1, start.Position, new Vector2(-1f, 0f), 0.9f, 0f);
        for (int i = 0; i < 60 && shot.Phase == Projectile.BallPhase.Moving; i++)
        {
            shot.Update(System.TimeSpan.FromMilliseconds(16));
        }
        Assert.Equal(Projectile.BallPhase.Dead, shot.Phase);
        Assert.False(floor.IsBlocked(shot.CurrentTile.Cell.X, shot.CurrentTile.Cell.Y));
    }

    [Fact]
    public void PitsHurtAndPutTheHeroBack()
    {
        GameplayScreen floor = game.StartRun();
        Hero hero = floor.GetPlayer();
        Vector2 safe = hero.Position;

        TileSprite pit = floor.tiles.First(t => t.Kind == StateKind.Dead && t != floor.startTile && t != floor.exitTile);
        pit.Kind = StateKind.Pit;
        hero.Position = pit.Position;
        game.Game.RunOneFrame();

        Assert.Equal(4, hero.Lives);
        Assert.Equal(safe, hero.Position);
    }

    [Fact]
    public void PickupsReachTheHeroAndTheHud()
    {
        GameplayScreen floor = game.StartRun();
        Hero hero = floor.GetPlayer();
        int tokens = SteamManager.Manager.GetStat(PlayerStat.STAT_TOKENS);

        hero.Lives = 3;
        PooledUnitSprite.Spawn(BeamKind.Heart, hero.CurrentTile);
        game.Game.RunOneFrame();
        Assert.Equal(4, hero.Lives);
        Assert.Equal(0, PooledUnitSprite.ActivePool.ActiveCount);

        PooledUnitSprite.Spawn(BeamKind.Token, hero.CurrentTile);
        game.Game.RunOneFrame();
        Assert.Equal(tokens + 1, SteamManager.Manager.GetStat(PlayerStat.STAT_TOKENS));
        Assert.True(GameScreen.Instance.ShowTokens);
    }

    [Fact]
    public void ContainersBreakUnderHitsAndReleaseWhatTheyHold()
    {
        GameplayScreen floor = game.StartRun();
        ExplosiveContainer container = floor.explosiveContainers.ActiveNodes
            .Select(n => n.Item).First(c => c.Kind != ExplosiveContainer.ContainerKind.PX_CONTAINER_FIRE);
        container.AddBeam(BeamKind.Heart);
        PooledUnitSprite.ReturnAllActive();

        floor.StrikeTile(container.target, 1);
        Assert.Equal(ExplosiveContainer.ContainerState.NOT_DESTROYED, container.State);
        floor.StrikeTile(container.target, 5);
        Assert.Equal(ExplosiveContainer.ContainerState.DESTROYED, container.State);
        Assert.Contains(PooledUnitSprite.ActivePool.ActiveNodes, node => node.Item.Kind == BeamKind.Heart);
    }
}
