using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

/// <summary>
/// The floor's enemies: which kinds a floor holds (enemyIndices), putting them on tiles from their
/// pools, their frame update and drawing where the board does not already do it, and taking the
/// finished ones back.
/// </summary>
public sealed partial class GameplayScreen
{
    /// <summary>
    /// How many enemy kinds there are: one per pool, numbered in the order SpawnKind lists them.
    /// </summary>
    public const int EnemyKindCount = 32;

    /// <summary>
    /// The kinds before this one fight as enemies (EffectSprites); from it on they are traps.
    /// </summary>
    public const int TrapKindStart = 26;

    /// <summary>
    /// Puts one enemy of a kind (see EnemyKindCount) on a tile, if its pool has one free. The
    /// crawler comes with the chasers it leads; the traps (blinkers, turrets, spinners, seekers,
    /// pursuers, charge orbs) take their own set-up.
    /// </summary>
    public void SpawnKind(int kind, TileSprite tile)
    {
        float angle = XNMath.RandomBetween(0f, MathHelper.TwoPi);
        switch (kind)
        {
            case 0:
            case 14:
                SpawnCrawler(tile);
                break;
            case 1: Spawn(lungingEnemies, tile); break;
            case 2: Spawn(patrolEnemies, tile); break;
            case 3: Spawn(bladeEnemies, tile); break;
            case 4: Spawn(chaseEnemies, tile); break;
            case 5: Spawn(altChargers, tile); break;
            case 6: Spawn(altSpinners, tile); break;
            case 7: Spawn(teleportEnemies, tile); break;
            case 8: Spawn(shooterEnemies, tile); break;
            case 9: Spawn(chargers, tile); break;
            case 10: Spawn(swarmers, tile); break;
            case 11: Spawn(spitters, tile); break;
            case 12: Spawn(chaserEnemies, tile); break;
            case 13: Spawn(wanderers, tile); break;
            case 15: Spawn(wanderingChasers, tile); break;
            case 16: Spawn(altChargingEnemies, tile); break;
            case 17: Spawn(altShooters, tile); break;
            case 18: Spawn(playerSprites, tile); break;
            case 19: Spawn(animatedSprites, tile); break;
            case 20: Spawn(chargingEnemies, tile); break;
            case 21: Spawn(animatedEnemies, tile); break;
            case 22: Spawn(mines, tile); break;
            case 23: Spawn(dozingEnemies, tile); break;
            case 24: Spawn(spellCasters, tile); break;
            case 25: Spawn(exploders, tile); break;
            case 26:
                if (blinkers.AvailableCount > 0)
                {
                    blinkers.Get().Item.Attach(this, tile, angle);
                }
                break;
            case 27:
                // A turret stands beside its tile and fires across it at whoever trips it.
                if (turrets.AvailableCount > 0)
                {
                    turrets.Get().Item.Launch(this, tile, tile, angle);
                }
                break;
            case 28:
                if (spinners.AvailableCount > 0)
                {
                    spinners.Get().Item.Activate(this, tile, XNMath.Random.Next(2) == 0, XNMath.Random.Next(2) == 0);
                }
                break;
            case 29:
                if (seekers.AvailableCount > 0)
                {
                    seekers.Get().Item.Spawn(this, tile);
                }
                break;
            case 30:
                // Pursuers walk the waypoints; the one under the tile is where this one starts.
                if (pursuers.AvailableCount > 0)
                {
                    Waypoint start = Array.Find(waypoints, w => w.Anchor == tile) ?? waypoints[0];
                    pursuers.Get().Item.Spawn((Pursuer.PursuerKind)XNMath.Random.Next(3), string.Empty, this, start);
                }
                break;
            case 31:
                SpawnCharge((ChargeOrb.ChargeKind)XNMath.Random.Next(3), tile.Position, tile);
                break;
        }
    }

    /// <summary>
    /// An enemy from its pool, activated on the tile.
    /// </summary>
    private void Spawn<T>(XNPool<T> pool, TileSprite tile) where T : EffectSprite, new()
    {
        if (pool.AvailableCount > 0)
        {
            pool.Get().Item.Activate(this, tile);
        }
    }

    /// <summary>
    /// Chasers head for the first crawler and gather on its tile, and a crawler leaves once its
    /// chasers are dead, so they come together: a dormant crawler (unless one is about) and two
    /// chasers.
    /// </summary>
    private void SpawnCrawler(TileSprite tile)
    {
        if (crawlers.ActiveCount == 0)
        {
            crawlers.Get().Item.Activate(this, tile, true);
        }
        for (int i = 0; i < 2; i++)
        {
            Spawn(chasers, tile);
        }
    }

    /// <summary>
    /// Chooses this floor's enemy kinds (enemyIndices) by its place in the schedule, and puts one
    /// of each on a free tile away from the hero's start. The intro floor and the boss floors
    /// have none of their own; the event and special floors a few; the areas more as they go.
    /// </summary>
    private void PlaceEnemies()
    {
        enemyIndices.Clear();
        int count;
        switch (damageType)
        {
            case DamageType.Easy:
                count = XNMath.Random.Next(2, 4);
                break;
            case DamageType.Medium:
                count = XNMath.Random.Next(3, 6);
                break;
            case DamageType.Hard:
                count = XNMath.Random.Next(4, 7);
                break;
            case DamageType.Interact:
            case DamageType.LEVEL_15:
                count = XNMath.Random.Next(1, 3);
                break;
            default:
                count = 0;
                break;
        }
        while (enemyIndices.Count < count)
        {
            int kind = XNMath.Random.Next(EnemyKindCount);
            if (!enemyIndices.Contains(kind))
            {
                enemyIndices.Add(kind);
            }
        }
        foreach (int kind in enemyIndices)
        {
            SpawnKind(kind, EnemyTile());
        }
    }

    /// <summary>
    /// A free tile at least two cells from the hero's start, so nothing is on him as he enters.
    /// </summary>
    private TileSprite EnemyTile()
    {
        TileSprite tile = RandomFreeTile();
        for (int i = 0; i < 20 && Vector2.Distance(tile.Position, startTile.Position) < tileSize * 2; i++)
        {
            tile = RandomFreeTile();
        }
        return tile;
    }

    /// <summary>
    /// The frame of the traps the enemy list does not hold, then every finished enemy or trap
    /// goes back to its pool.
    /// </summary>
    private void UpdateEnemies(TimeSpan elapsed)
    {
        foreach (XNPool<Blinker>.Node node in blinkers.ActiveNodes)
        {
            node.Item.Tick(elapsed);
        }
        foreach (XNPool<BulletTurret>.Node node in turrets.ActiveNodes)
        {
            node.Item.Tick(elapsed);
        }
        foreach (XNPool<SpinnerEnemy>.Node node in spinners.ActiveNodes)
        {
            node.Item.Update(elapsed);
        }
        foreach (XNPool<SeekerSprite>.Node node in seekers.ActiveNodes)
        {
            node.Item.Update();
        }
        foreach (XNPool<Pursuer>.Node node in pursuers.ActiveNodes)
        {
            node.Item.Step(elapsed);
        }
        ReturnFinished();
    }

    /// <summary>
    /// Takes back to their pools the pursuers that are Finished, the charge orbs that burst and
    /// the enemies that are done (IsReady).
    /// </summary>
    private void ReturnFinished()
    {
        foreach (XNPool<Pursuer>.Node node in pursuers.ActiveNodes)
        {
            if (node.Item.Finished)
            {
                pursuers.FlagForReturn(node);
            }
        }
        pursuers.ReturnAllFlagged();
        foreach (XNPool<ChargeOrb>.Node node in chargeOrbs.ActiveNodes)
        {
            if (node.Item.isFinished)
            {
                chargeOrbs.FlagForReturn(node);
            }
        }
        chargeOrbs.ReturnAllFlagged();

        ReturnReady(crawlers);
        ReturnReady(lungingEnemies);
        ReturnReady(patrolEnemies);
        ReturnReady(bladeEnemies);
        ReturnReady(chaseEnemies);
        ReturnReady(altChargers);
        ReturnReady(altSpinners);
        ReturnReady(teleportEnemies);
        ReturnReady(shooterEnemies);
        ReturnReady(chargers);
        ReturnReady(swarmers);
        ReturnReady(spitters);
        ReturnReady(chaserEnemies);
        ReturnReady(wanderers);
        ReturnReady(chasers);
        ReturnReady(wanderingBosses);
        ReturnReady(wanderingChasers);
        ReturnReady(altChargingEnemies);
        ReturnReady(altShooters);
        ReturnReady(playerSprites);
        ReturnReady(animatedSprites);
        ReturnReady(chargingEnemies);
        ReturnReady(animatedEnemies);
        ReturnReady(mines);
        ReturnReady(dozingEnemies);
        ReturnReady(spellCasters);
        ReturnReady(exploders);
    }

    /// <summary>
    /// Takes back the pool's enemies that are done (IsReady).
    /// </summary>
    private static void ReturnReady<T>(XNPool<T> pool) where T : EffectSprite, new()
    {
        foreach (XNPool<T>.Node node in pool.ActiveNodes)
        {
            if (node.Item.IsReady)
            {
                pool.FlagForReturn(node);
            }
        }
        pool.ReturnAllFlagged();
    }

    /// <summary>
    /// The traps in the sorted pass (the enemies draw from the enemy list).
    /// </summary>
    private void DrawEnemies(TimeSpan elapsed, SpriteBatch spriteBatch)
    {
        foreach (XNPool<SeekerSprite>.Node node in seekers.ActiveNodes)
        {
            node.Item.DrawShadow(spriteBatch);
            node.Item.Draw(spriteBatch);
        }
        foreach (XNPool<Blinker>.Node node in blinkers.ActiveNodes)
        {
            node.Item.Draw(elapsed, spriteBatch);
        }
        foreach (XNPool<BulletTurret>.Node node in turrets.ActiveNodes)
        {
            node.Item.Draw(spriteBatch);
        }
        foreach (XNPool<SpinnerEnemy>.Node node in spinners.ActiveNodes)
        {
            node.Item.DrawHalo(spriteBatch);
            node.Item.Draw(elapsed, spriteBatch);
        }
        foreach (XNPool<Pursuer>.Node node in pursuers.ActiveNodes)
        {
            node.Item.Draw(elapsed, spriteBatch);
        }
    }

    /// <summary>
    /// Ends the last floor's enemies and traps without a death and empties their pools.
    /// </summary>
    private void ClearEnemies()
    {
        foreach (EffectSprite effect in EffectSprite.ActiveEffects.ToArray())
        {
            if (effect != boss)
            {
                effect.Kill();
            }
        }
        ReturnFinished();
        blinkers.Clear();
        turrets.Clear();
        spinners.Clear();
        seekers.Clear();
        pursuers.Clear();
    }
}
