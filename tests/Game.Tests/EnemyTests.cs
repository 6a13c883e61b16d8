using System;
using System.Linq;
using System.Reflection;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

public class EnemyTests : IClassFixture<FloorTests.Game>
{
    private readonly GameHarness game;

    public EnemyTests(FloorTests.Game shared)
    {
        game = shared.Harness;
    }

    /// <summary>
    /// One of the hero's own shots, put into his shot pool just short of the target and heading
    /// at it, so his shot update carries it in on the next frame.
    /// </summary>
    private static void Shoot(Hero hero, GameplayScreen floor, Vector2 target, Vector2 direction)
    {
        BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
        XNPool<Projectile> shots = (XNPool<Projectile>)typeof(Hero).GetField("projectiles", flags).GetValue(hero);
        Texture2D texture = (Texture2D)typeof(Hero).GetField("shotTexture", flags).GetValue(hero);
        Texture2D trail = (Texture2D)typeof(Hero).GetField("shotTrailTexture", flags).GetValue(hero);
        int damage = (int)typeof(Hero).GetField("shotDamage", flags).GetValue(hero);
        shots.Get().Item.Initialize(floor, hero.CurrentTile, texture, trail, damage, target - direction * 10f, direction, 0.9f, 0f, TimeSpan.FromSeconds(1));
    }

    [Fact]
    public void EveryEnemyKindSpawnsOnTheFloorIsHurtAndKilledByShots()
    {
        GameplayScreen floor = game.StartRun();
        Hero hero = floor.GetPlayer();
        TileSprite far = floor.tiles.Where(t => t.Kind == StateKind.Dead).OrderBy(t => -Vector2.Distance(t.Position, hero.Position)).First();
        Vector2[] sides = { Vector2.UnitX, Vector2.UnitY, -Vector2.UnitX, -Vector2.UnitY };
        // A hero whose shots items have made stronger, so the toughest fall in a few seconds.
        typeof(Hero).GetField("shotDamage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hero, 5);

        // The traps take no shots; the crawler takes none either but leaves once the chasers it
        // brings are shot.
        for (int kind = 0; kind < GameplayScreen.TrapKindStart; kind++)
        {
            EffectSprite[] before = EffectSprite.ActiveEffects.ToArray();
            floor.SpawnKind(kind, far);
            EffectSprite[] spawned = EffectSprite.ActiveEffects.Except(before).ToArray();
            Assert.True(spawned.Length > 0, "kind " + kind);
            int kills = SteamManager.Manager.GetStat(PlayerStat.STAT_ENEMIESDEFEATED);
            bool hurt = false;
            for (int frame = 0; frame < 2000 && spawned.Any(e => !e.IsReady); frame++)
            {
                hero.Lives = hero.MaxLives;
                EffectSprite target = spawned.FirstOrDefault(e => e.Kind == EffectSprite.EffectKind.Active && !(e is Crawler));
                if (target != null)
                {
                    int health = target.Health;
                    Shoot(hero, floor, target.Position, sides[frame % 4]);
                    game.Step();
                    hurt |= target.Health < health;
                }
                else
                {
                    game.Step();
                }
            }
            Assert.True(hurt, "kind " + kind + " hurt");
            Assert.All(spawned, e => Assert.True(e.IsReady && !EffectSprite.ActiveEffects.Contains(e), "kind " + kind + " dead"));
            Assert.True(SteamManager.Manager.GetStat(PlayerStat.STAT_ENEMIESDEFEATED) >= kills + spawned.Count(e => !(e is Crawler)));
        }
        // The dead went back to their pools.
        Assert.Equal(0, floor.lungingEnemies.ActiveCount + floor.chasers.ActiveCount + floor.exploders.ActiveCount);
    }

    [Fact]
    public void TheIntroFloorIsEmptyAndTheAreaFloorsHoldEnemies()
    {
        GameplayScreen floor = game.StartRun();
        Assert.DoesNotContain(EffectSprite.ActiveEffects, e => e != floor.boss);
        // Each area starts with the branch the player picked in the menu the run shows first.
        GameScreen.Instance.BranchMenu.selectedState = GameplayScreen.GameState.FirstUp;
        while (floor.damageType != GameplayScreen.DamageType.Hard)
        {
            floor.NextFloor();
        }
        int traps = floor.blinkers.ActiveCount + floor.turrets.ActiveCount + floor.spinners.ActiveCount + floor.seekers.ActiveCount + floor.pursuers.ActiveCount + floor.chargeOrbs.ActiveCount;
        Assert.True(EffectSprite.ActiveEffects.Count(e => e != floor.boss) + traps >= 4);
    }

    [Fact]
    public void AHitTakesItsDamageAndTheEmptyingHitKillsOnceThenTheBodyFades()
    {
        GameplayScreen floor = game.StartRun();
        floor.SpawnKind(10, floor.exitTile);
        SwarmerEnemy swarmer = floor.swarmers.ActiveNodes[0].Item;
        int kills = SteamManager.Manager.GetStat(PlayerStat.STAT_ENEMIESDEFEATED);

        Assert.Equal(DamageResult.Hit, swarmer.TakeHit(2, Vector2.UnitX, 5f));
        Assert.Equal(3, swarmer.Health);
        Assert.Equal(EffectSprite.EffectKind.Active, swarmer.Kind);
        swarmer.TakeHit(3, Vector2.UnitX, 5f);
        Assert.Equal(EffectSprite.EffectKind.Dying, swarmer.Kind);
        // A dying body takes no more hits, and its death counted once.
        Assert.Equal(DamageResult.None, swarmer.TakeHit(3, Vector2.UnitX, 5f));
        Assert.Equal(kills + 1, SteamManager.Manager.GetStat(PlayerStat.STAT_ENEMIESDEFEATED));
        Assert.True(game.RunUntil(() => floor.swarmers.ActiveCount == 0, 120));
        Assert.True(swarmer.IsReady);
    }

    [Fact]
    public void ASeekerGrowsWhileTheHeroTouchesItInPlay()
    {
        GameplayScreen floor = game.StartRun();
        Hero hero = floor.GetPlayer();
        floor.SpawnKind(29, floor.tiles.First(t => t.Kind == StateKind.Dead && t != floor.startTile && t != floor.exitTile));
        SeekerSprite seeker = floor.seekers.ActiveNodes[0].Item;
        Vector2 start = hero.Position;

        hero.Position = seeker.Position;
        game.Step();
        Assert.Equal(new Vector2(1.5f), seeker.Scale);
        hero.Position = start;
        game.Step();
        Assert.Equal(Vector2.One, seeker.Scale);
    }

    [Fact]
    public void AShotTheGuardTurnsAsideDoesNoDamage()
    {
        GameplayScreen floor = game.StartRun();
        floor.SpawnKind(5, floor.exitTile);
        Charger2 knight = floor.altChargers.ActiveNodes[0].Item;
        knight.SetView(XN4DirectionSprite.SpriteView.Down);
        int health = knight.Health;

        DamageResult result = knight.TakeHit(1, Vector2.UnitY, 5f);

        Assert.True(result == DamageResult.Blocked || result == DamageResult.Deflected);
        Assert.Equal(health, knight.Health);
    }

    /// <summary>
    /// Each kind that walks, chases or wanders moves in ordinary play, unpaused, from its first
    /// updates on the floor.
    /// </summary>
    [Fact]
    public void TheWalkingKindsMoveInPlay()
    {
        GameplayScreen floor = game.StartRun();
        Hero hero = floor.GetPlayer();
        TileSprite[] tiles = floor.tiles.Where(t => t.Kind == StateKind.Dead).Where(t => Vector2.Distance(t.Position, hero.Position) >= 100f).OrderBy(t => Vector2.Distance(t.Position, hero.Position)).ToArray();
        int[] kinds = { 1, 2, 4, 6, 9, 11, 15, 16, 17, 22, 23 };
        EffectSprite[] before = EffectSprite.ActiveEffects.ToArray();
        for (int i = 0; i < kinds.Length; i++)
        {
            floor.SpawnKind(kinds[i], tiles[i]);
        }
        EffectSprite[] spawned = EffectSprite.ActiveEffects.Except(before).ToArray();
        Vector2[] start = spawned.Select(e => e.Position).ToArray();

        for (int frame = 0; frame < 120; frame++)
        {
            hero.Lives = hero.MaxLives;
            game.Step();
        }

        Assert.Equal(kinds.Length, spawned.Length);
        Assert.All(spawned.Select((e, i) => new { e, moved = Vector2.Distance(e.Position, start[i]) }), m => Assert.True(m.moved > 5f, m.e.GetType().Name));
    }

    /// <summary>
    /// Stage 1's boss gem, once hit, bursts by itself when its five-second countdown runs out.
    /// </summary>
    [Fact]
    public void AHitBossGemBurstsWhenItsCountdownRunsOut()
    {
        GameplayScreen floor = game.StartRun();
        WanderingBoss gem = floor.wanderingBosses.Get().Item;
        gem.Activate(floor, floor.exitTile, true);

        gem.TakeHit(1, Vector2.UnitX, 0f);
        Assert.Equal(EffectSprite.EffectKind.Active, gem.Kind);
        Assert.True(game.RunUntil(() => gem.Kind != EffectSprite.EffectKind.Active, 400));
    }

    /// <summary>
    /// Rolls that take ChaseEnemy's blocking path to its charge: the blow is not let through (4),
    /// no stance (3), charge rather than lunge back (2).
    /// </summary>
    private sealed class ChargeRolls : Random
    {
        public override int Next(int maxValue)
        {
            return maxValue - 2;
        }
    }

    [Fact]
    public void AGuardThatBlocksAndChargesRunsAtTheHero()
    {
        GameplayScreen floor = game.StartRun();
        Hero hero = floor.GetPlayer();
        TileSprite tile = floor.tiles.First(t => t.Kind == StateKind.Dead && !floor.IsBlocked(t.Cell.X + 1, t.Cell.Y));
        floor.SpawnKind(4, tile);
        ChaseEnemy guard = floor.chaseEnemies.ActiveNodes[0].Item;
        hero.Position = floor.tiles[floor.map[tile.Cell.X + 1, tile.Cell.Y]].Position;
        Vector2 toHero = Vector2.Normalize(hero.Position - guard.Position);
        BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
        // Its last heading led away from the hero, and it has stood long enough to charge.
        typeof(ChaseEnemy).GetField("velocity", flags).SetValue(guard, -toHero);
        typeof(ChaseEnemy).GetField("startLungeTime", flags).SetValue(guard, TimeSpan.FromSeconds(1));
        Random rolls = XNMath.Random;
        XNMath.Random = new ChargeRolls();
        // The guard faces down, so a blow heading up lands on its shield.
        DamageResult result = guard.TakeHit(1, -Vector2.UnitY, 0f);
        XNMath.Random = rolls;
        Vector2 start = guard.Position;

        for (int frame = 0; frame < 10; frame++)
        {
            game.Step();
        }

        Assert.Equal(DamageResult.Blocked, result);
        Assert.True(Vector2.Dot(guard.Position - start, toHero) > 20f);
    }

    /// <summary>
    /// The two kinds that fire when their sheet reaches frame 1, each spawned near the hero on a
    /// floor of its own: the first volley reaches him (ShooterEnemy2's blob takes a life,
    /// ChargingEnemy2's blast throws him) and the kind walks again after it.
    /// </summary>
    [Fact]
    public void TheFiringKindsFinishTheirFirstVolleyAndWalkAgain()
    {
        foreach (int kind in new[] { 16, 17 })
        {
            GameplayScreen floor = game.StartRun();
            Hero hero = floor.GetPlayer();
            TileSprite tile = floor.tiles.Where(t => t.Kind == StateKind.Dead && Vector2.Distance(t.Position, hero.Position) >= 60f).OrderBy(t => Vector2.Distance(t.Position, hero.Position)).First();
            EffectSprite[] before = EffectSprite.ActiveEffects.ToArray();
            floor.SpawnKind(kind, tile);
            EffectSprite enemy = EffectSprite.ActiveEffects.Except(before).Single();
            bool reached = false;

            for (int frame = 0; frame < 600 && !reached; frame++)
            {
                hero.Lives = hero.MaxLives;
                game.Step();
                reached = kind == 17 ? hero.Lives < hero.MaxLives : hero.Modes.Current == AttackType.Blasted;
            }
            Vector2 stop = enemy.Position;

            Assert.True(reached, enemy.GetType().Name + " volley");
            Assert.True(game.RunUntil(() => Vector2.Distance(enemy.Position, stop) > 5f, 180), enemy.GetType().Name + " walks");
        }
    }
}
