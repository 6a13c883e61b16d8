/*
 * Pooled, pulsing pickup and item sprites, together with the static rules for which kinds may
 * appear. LoadTextures must run first: it creates a 50-sprite pool, fills the enabled-kind set and
 * loads one texture per kind in kind order. Spawn and SpawnAt take a free sprite, place it on a
 * tile or throw it from a point, and take single-use item kinds out of the set. UpdateAll pulses
 * every active sprite and moves thrown ones until they stop and settle. ReturnAllActive gives all
 * sprites back and restores the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class PooledUnitSprite : XNAnimatedSprite
{
    /// <summary>
    /// Shared pool of up to 50 sprites, created in LoadTextures.
    /// </summary>
    public static XNPool<PooledUnitSprite> ActivePool;
    /// <summary>
    /// Kinds that Spawn and SpawnAt accept; an item kind leaves the set once it is spawned.
    /// </summary>
    public static XNHashSet<BeamKind> EnabledKinds;
    /// <summary>
    /// Indexed by a kind's numeric value, so Initialize looks a texture up with (int)kind.
    /// </summary>
    private static List<Texture2D> textures;

    public BeamKind Kind;
    GameplayScreen gameplay;
    /// <summary>
    /// Tile the sprite belongs to. For a thrown sprite it goes to MoveWithCollision by reference
    /// and may change there.
    /// </summary>
    public TileSprite target;
    Vector2 direction;
    /// <summary>
    /// Working position for the collision move; Position copies it after each move.
    /// </summary>
    Vector2 movePosition;
    float speed;
    float addToTheta;
    /// <summary>
    /// Runs between 0 and 1; addToTheta is its direction, +1 or -1 per second.
    /// </summary>
    float theta;
    float minPulseScale;
    float maxPulseScale;
    /// <summary>
    /// Time since a thrown sprite's speed reached zero.
    /// </summary>
    TimeSpan settleTime;
    /// <summary>
    /// True at once for tile spawns. Thrown sprites set it once they have stood still for 0.1 s.
    /// </summary>
    public bool HasSettled;

    public PooledUnitSprite()
    {
        SortLevel = 7;
    }

    public static void LoadTextures(ContentManager content)
    {
        // Must run before any spawn, pick or update, since those all use the pool and set built
        // here.
        ActivePool = new XNPool<PooledUnitSprite>(50);

        ResetEnabledKinds();

        textures = new List<Texture2D>();
        // Load order fixes each kind's texture: entry n belongs to the kind whose value is n. The
        // list holds eight named textures, then twenty numbered ones, 28 in all.
        textures.Add(content.Load<Texture2D>(StringResolver.ResolveString(-387810690)));
        textures.Add(content.Load<Texture2D>(StringResolver.ResolveString(-387810725)));
        textures.Add(content.Load<Texture2D>(StringResolver.ResolveString(-387810656)));
        textures.Add(content.Load<Texture2D>(StringResolver.ResolveString(-387810673)));
        textures.Add(content.Load<Texture2D>(StringResolver.ResolveString(-387810668)));
        textures.Add(content.Load<Texture2D>(StringResolver.ResolveString(-387810563)));
        textures.Add(content.Load<Texture2D>(StringResolver.ResolveString(-387810619)));
        textures.Add(content.Load<Texture2D>(StringResolver.ResolveString(-387810521)));

        for (int i = 0; i < 20; i++)
        {
            // Names are a shared base string with 0 to 19 appended.
            textures.Add(content.Load<Texture2D>(StringResolver.ResolveString(-387827750) + i.ToString()));
        }
    } // LoadTextures()

    /// <summary>
    /// Building a new set puts every removed item kind back and drops DashStrikeItem.
    /// </summary>
    public static void ResetEnabledKinds()
    {
        // The eight pickup kinds are added first because random picks skip the first
        // eight entries. DashStrikeItem is absent until DashItem is spawned.
        EnabledKinds = new XNHashSet<BeamKind>(24);
        EnabledKinds.Add(BeamKind.Star);
        EnabledKinds.Add(BeamKind.Note);
        EnabledKinds.Add(BeamKind.Token);
        EnabledKinds.Add(BeamKind.Heart);
        EnabledKinds.Add(BeamKind.Clock);
        EnabledKinds.Add(BeamKind.Speed);
        EnabledKinds.Add(BeamKind.MaxHeart);
        EnabledKinds.Add(BeamKind.Gem);
        EnabledKinds.Add(BeamKind.SteadyItem);
        EnabledKinds.Add(BeamKind.ResilienceItem);
        EnabledKinds.Add(BeamKind.FortuneItem);
        EnabledKinds.Add(BeamKind.DashItem);
        EnabledKinds.Add(BeamKind.GripItem);
        EnabledKinds.Add(BeamKind.EchoShotItem);
        EnabledKinds.Add(BeamKind.SwiftnessItem);
        EnabledKinds.Add(BeamKind.ThriftItem);
        EnabledKinds.Add(BeamKind.SlowImmunityItem);
        EnabledKinds.Add(BeamKind.ShockwaveItem);
        EnabledKinds.Add(BeamKind.BombItem);
        EnabledKinds.Add(BeamKind.MagnetItem);
        EnabledKinds.Add(BeamKind.InsightItem);
        EnabledKinds.Add(BeamKind.ArmorItem);
        EnabledKinds.Add(BeamKind.RapidShotItem);
        EnabledKinds.Add(BeamKind.PowerShotItem);
        EnabledKinds.Add(BeamKind.SpreadShotItem);
        EnabledKinds.Add(BeamKind.AfterimageItem);
        EnabledKinds.Add(BeamKind.StunImmunityItem);
    } // ResetEnabledKinds()

    /// <summary>
    /// Places a sprite on a tile with no motion. gameplay is left unset because Update only calls
    /// it for unsettled sprites.
    /// </summary>
    void Initialize(BeamKind kind, TileSprite tile)
    {
        Kind = kind;

        target = tile;

        Texture2D currentTexture = textures[(int)kind];

        // Heart is cut into 32x32 frames. Every other kind uses its whole texture as one
        // frame.
        CurrentAnimation.Initialise(currentTexture,
                                    Kind == BeamKind.Heart ? new Vector2(32, 32) : new Vector2(currentTexture.Width, currentTexture.Height),
                                    StringResolver.ResolveString(-387827867),
                                    0.05f,
                                    XNAnimationFrameDirection.Forward,
                                    true);

        // Both Position and the working position start at the tile's position.
        Position = target.Position;

        movePosition = target.Position;

        // The pulse starts at its smallest scale and grows.
        addToTheta = 1;

        theta = 0;

        settleTime = TimeSpan.Zero;

        // Settled at once, so Update only pulses this sprite.
        HasSettled = true;

        // Item kinds pulse smaller than pickup kinds.
        if (Kind > BeamKind.Gem)
        {
            minPulseScale = 0.4f;
            maxPulseScale = 0.7f;
        }
        else
        {
            minPulseScale = 0.9f;
            maxPulseScale = 1.2f;
        }
    } // Initialize()

    /// <summary>
    /// Places a thrown sprite that slides from position in a random direction, then settles.
    /// </summary>
    void Initialize(BeamKind kind, Vector2 position, float minAngle, float maxAngle, GameplayScreen gameplay, TileSprite tile)
    {
        Kind = kind;

        this.gameplay = gameplay;

        target = tile;

        Texture2D currentTexture = textures[(int)kind];

        CurrentAnimation.Initialise(currentTexture,
                                    Kind == BeamKind.Heart ? new Vector2(32, 32) : new Vector2(currentTexture.Width, currentTexture.Height),
                                    StringResolver.ResolveString(-387827867),
                                    0.05f,
                                    XNAnimationFrameDirection.Forward,
                                    true);

        Position = position;

        movePosition = position;

        // The direction is a random angle between minAngle and maxAngle.
        direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));

        // Starting speed is drawn between 5 and 8, and Update reduces it.
        speed = XNMath.RandomBetween(5f, 8f);

        addToTheta = 1;

        theta = 0;

        settleTime = TimeSpan.Zero;

        // Not settled, so Update moves it until its speed reaches zero.
        HasSettled = false;

        // Thrown items pulse between 0.5 and 0.7 and thrown pickups between 0.9 and 1.1, narrower
        // bands than on tiles.
        if (Kind > BeamKind.Gem)
        {
            minPulseScale = 0.5f;
            maxPulseScale = 0.7f;
        }
        else
        {
            minPulseScale = 0.9f;
            maxPulseScale = 1.1f;
        }
    } // Initialize()

    public static void Spawn(BeamKind kind, TileSprite tile)
    {
        // Nothing spawns if the pool has no free sprite or the kind is not enabled, and the caller
        // gets no signal.
        if (ActivePool.AvailableCount > 0 && EnabledKinds.Contains(kind))
        {
            ActivePool.Get().Item.Initialize(kind, tile);

            // One-shot rules: DashItem unlocks DashStrikeItem, and RapidShotItem and SpreadShotItem
            // exclude each other. SpawnAt and DisableKind apply the same rules, and
            // ReturnAllActive undoes them.
            if (kind > BeamKind.Gem)
            {
                // After this, later spawns reject the kind until EnableKind, ReturnAllActive or
                // ResetEnabledKinds adds it back.
                EnabledKinds.Remove(kind);

                if (kind == BeamKind.DashItem)
                {
                    EnabledKinds.Add(BeamKind.DashStrikeItem);
                }
                else if (kind == BeamKind.RapidShotItem)
                {
                    EnabledKinds.Remove(BeamKind.SpreadShotItem);
                }
                else if (kind == BeamKind.SpreadShotItem)
                {
                    EnabledKinds.Remove(BeamKind.RapidShotItem);
                } // if kind statement
            } // if kind > Gem statement
        } // if spawn statement
    } // Spawn()

    public static void SpawnAt(BeamKind kind, Vector2 position, float minAngle, float maxAngle, GameplayScreen gameplay, TileSprite tile)
    {
        // Same checks and kind rules as Spawn, but the sprite is thrown instead of placed on a
        // tile.
        if (ActivePool.AvailableCount > 0 && EnabledKinds.Contains(kind))
        {
            ActivePool.Get().Item.Initialize(kind, position, minAngle, maxAngle, gameplay, tile);

            if (kind > BeamKind.Gem)
            {
                EnabledKinds.Remove(kind);

                if (kind == BeamKind.DashItem)
                {
                    EnabledKinds.Add(BeamKind.DashStrikeItem);
                }
                else if (kind == BeamKind.RapidShotItem)
                {
                    EnabledKinds.Remove(BeamKind.SpreadShotItem);
                }
                else if (kind == BeamKind.SpreadShotItem)
                {
                    EnabledKinds.Remove(BeamKind.RapidShotItem);
                } // if kind statement
            } // if kind > Gem statement
        } // if spawn statement
    } // SpawnAt()

    public static void SpawnRandom(TileSprite tile)
    {
        // More than eight entries means at least one item kind remains. Next's upper bound is
        // exclusive, so a Count of 10 picks index 8 or 9. Otherwise Heart is spawned
        // instead.
        if (EnabledKinds.Count > 8)
        {
            Spawn(EnabledKinds.ElementAt(XNMath.Random.Next(8, EnabledKinds.Count)), tile);
        }
        else
        {
            // Heart still goes through Spawn, so it is skipped as well if the pool has no free
            // sprite.
            Spawn(BeamKind.Heart, tile);
        }
    } // SpawnRandom()

    public static void SpawnRandomAt(Vector2 position, float minAngle, float maxAngle, GameplayScreen gameplay, TileSprite tile)
    {
        if (EnabledKinds.Count > 8)
        {
            SpawnAt(EnabledKinds.ElementAt(XNMath.Random.Next(8, EnabledKinds.Count)), position, minAngle, maxAngle, gameplay, tile);
        }
        else
        {
            SpawnAt(BeamKind.Heart, position, minAngle, maxAngle, gameplay, tile);
        }
    } // SpawnRandomAt()

    /// <summary>
    /// Chooses like SpawnRandom but spawns nothing and leaves the set unchanged, so the returned
    /// kind is still enabled.
    /// </summary>
    public static BeamKind PickRandomKind()
    {
        if (EnabledKinds.Count > 8)
        {
            return EnabledKinds.ElementAt(XNMath.Random.Next(8, EnabledKinds.Count));
        }
        else
        {
            return BeamKind.Heart;
        }
    } // PickRandomKind()

    public static void EnableKind(BeamKind kind)
    {
        // The Contains check makes a repeat call a no-op.
        if (!EnabledKinds.Contains(kind))
        {
            EnabledKinds.Add(kind);
        }

    } // EnableKind()

    public static void DisableKind(BeamKind kind)
    {
        // Pickup kinds (0 to 7) are never disabled here.
        if (EnabledKinds.Contains(kind) && kind > BeamKind.Gem)
        {
            // The same effects on the set as a spawn, without taking a sprite from the pool.
            EnabledKinds.Remove(kind);

            if (kind == BeamKind.DashItem)
            {
                EnabledKinds.Add(BeamKind.DashStrikeItem);
            }
            else if (kind == BeamKind.RapidShotItem)
            {
                EnabledKinds.Remove(BeamKind.SpreadShotItem);
            }
            else if (kind == BeamKind.SpreadShotItem)
            {
                EnabledKinds.Remove(BeamKind.RapidShotItem);
            } // if kind statement
        } // if statement
    } // DisableKind()

    public static void ReturnAllActive()
    {
        // Reverses each active sprite's spawn effects. It drops DashStrikeItem if DashItem was out,
        // restores the excluded partner and re-enables the kind itself.
        for (int i = 0; i < ActivePool.ActiveCount; i++)
        {
            // Example: an active RapidShotItem puts both SpreadShotItem and RapidShotItem back
            // into the set.
            BeamKind kind = ActivePool.ActiveNodes[i].Item.Kind;

            if (kind == BeamKind.DashItem && EnabledKinds.Contains(BeamKind.DashStrikeItem))
            {
                EnabledKinds.Remove(BeamKind.DashStrikeItem);
            }
            else if (kind == BeamKind.RapidShotItem)
            {
                EnabledKinds.Add(BeamKind.SpreadShotItem);
            }
            else if (kind == BeamKind.SpreadShotItem)
            {
                EnabledKinds.Add(BeamKind.RapidShotItem);
            }

            // Pickup kinds are never removed, so for them this adds nothing.
            if (!EnabledKinds.Contains(kind))
            {
                EnabledKinds.Add(kind);
            }

            // Nodes are only flagged inside the loop and returned together afterwards, so
            // ActiveNodes is walked before any node goes back.
            ActivePool.FlagForReturn(ActivePool.ActiveNodes[i]);
        } // for loop

        ActivePool.ReturnAllFlagged();
    } // ReturnAllActive()

    public void Update(TimeSpan elapsed)
    {
        // theta moves one unit per second. At 0.98 with a 0.033 s frame it passes 1, is clamped
        // and starts falling, so a full pulse takes about two seconds.
        theta += addToTheta * 1 * (float)elapsed.TotalSeconds;

        if (theta <= 0)
        {
            theta = 0;
            addToTheta = 1;
        }
        else if (theta >= 1)
        {
            theta = 1;
            addToTheta = -1;
        }

        // SmoothStep eases the scale at both ends. At theta 0.5 a tile pickup, pulsing between 0.9
        // and 1.2, has scale 1.05.
        Scale = new Vector2(MathHelper.SmoothStep(minPulseScale, maxPulseScale, theta));

        if (!HasSettled)
        {
            if (speed > 0)
            {
                // target, movePosition and direction are passed by reference, so the move can
                // change all three.
                gameplay.MoveWithCollision(ref target, ref movePosition, ref direction, speed);

                // Spin is proportional to speed, so it slows to a stop along with the sprite.
                Rotation += speed * 0.05f;

                Position = movePosition;

                // Speed falls by 0.01 per millisecond of the frame. With 16 ms frames, a speed of
                // 8 drops by 0.16 each frame and reaches 0 after 50 frames; Max keeps it from
                // going below zero.
                speed = MathHelper.Max(speed - 0.01f * elapsed.Milliseconds, 0);

                // Returning here keeps the settle timer from starting while the sprite still
                // moves.
                return;
            }

            // Once stopped, the sprite counts time and settles after 0.1 s.
            settleTime += elapsed;

            if (settleTime.TotalSeconds >= 0.1f)
            {
                HasSettled = true;
            }
        }
    } // Update()

    public static void UpdateAll(TimeSpan elapsed)
    {
        foreach (XNPool<PooledUnitSprite>.Node node in ActivePool.ActiveNodes)
        {
            // Advances each active sprite's pulse and, for thrown ones, its motion.
            node.Item.Update(elapsed);
        } // foreach loop
    } // UpdateAll()

} // PooledUnitSprite class
