#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Core;
#endregion

/// <summary>
/// Chases the player when within 300 units and otherwise moves by Wander. After 2 seconds of
/// moving it fires a burst of three acid blobs at the player. It wobbles when struck.
/// </summary>
public sealed class ShooterEnemy2 : EffectSprite
{
    #region Fields

    // Animations
    private XNPool<Projectile> acidBlobs;
    private Texture2D blobTexture;
    private Texture2D blobBoundingTexture;
    private XNParticleSystem acidTrail;

    // Logic
    private bool isFiring;
    private bool startCooldown;
    private int shotCount;
    private TimeSpan firingTimer;
    private bool wobble;
    private TimeSpan spawnTimer;
    private float speed;
    private float wobbleAddition;

    // Sound
    private SoundEffect spitSound;
    private SoundEffectInstance wobbleSound;

    #endregion

    #region Initialisation

    public ShooterEnemy2()
        : base()
    {
        // Move / look direction animations
        AddAnimation(SpriteView.Up, new XNAnimation(
            Content.Load<Texture2D>(@"Projectiles/Projectiles2"), new Vector2(23f, 24f),
            StringResolver.ResolveString(-387826395), 0.15f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(
            Content.Load<Texture2D>(@"Projectiles/Projectiles2"), new Vector2(23f, 24f),
            StringResolver.ResolveString(-387826371), 0.15f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(
            Content.Load<Texture2D>(@"Projectiles/Projectiles2"), new Vector2(23f, 24f),
            StringResolver.ResolveString(-387826379), 0.15f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(
            Content.Load<Texture2D>(@"Projectiles/Projectiles2"), new Vector2(23f, 24f),
            StringResolver.ResolveString(-387826419), 0.15f, XNAnimationFrameDirection.Forward, true));
        // The left view reuses the same sheet drawn mirrored.
        this.GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
        SetView(SpriteView.Up);
        SetAnimation(0);
        Scale = new Vector2(2.5f);

        // At most three blobs can be in flight. When the pool is empty, a shot is skipped but
        // still counts towards the burst.
        acidBlobs = new XNPool<Projectile>(3);
        blobTexture = Content.Load<Texture2D>(@"Projectiles/Projectiles");
        blobBoundingTexture = Content.Load<Texture2D>(@"Projectiles/Acid/AcidBlobCircle");
        acidTrail = new MuzzleFlash(Content.Load<Texture2D>(@"Particles/AcidParticle2"), 100);
        acidTrail.SortLevel = 6;
        SetCollisionBox(new Vector2(Width / 20f), new Vector2(0f, 25f));
        spitSound = Content.Load<SoundEffect>(@"SFX/AcidSplash");

        IsRunning = false;
        PointDrops = 10;
    }

    #endregion

    #region Core

    /// <summary>
    /// Resets the enemy for a new placement
    /// </summary>
    /// <param name="gameplay"></param>
    /// <param name="tile"></param>
    public override void Activate(GameplayScreen gameplay, TileSprite tile)
    {
        base.Activate(gameplay, tile);

        Position = tile.Position;

        Health = 24;

        SetGlow(Color.Olive, 0.4f, 1.2f, 2f, 5f, true);

        Modes.SetExcluded(new AttackType[]
        {
            AttackType.Marked,
            AttackType.Blasted,
            AttackType.Stunned,
            AttackType.Slowed
        });

        // Clears all firing and wobble state so a reused enemy starts again in the moving state.
        isFiring = false;
        startCooldown = false;
        shotCount = 0;
        firingTimer = TimeSpan.Zero;
        wobble = false;
        wobbleAddition = 0f;

        acidBlobs.Clear();
        acidTrail.Clear();
        spawnTimer = TimeSpan.Zero;

        // Used as the movement speed per millisecond of the frame. A 16 ms frame moves 0.05 * 16 =
        // 0.8 times the direction vector.
        speed = 0.05f;
        CurrentAnimation.FrameTime = 0.15f;
    }

    public override void Update(TimeSpan timeSpan)
    {
        base.Update(timeSpan);

        if (Kind == EffectKind.Active && !IsPaused)
        {
            if (isFiring)
            {
                // A shot is fired only when the animation reaches frame 1. startCooldown limits
                // this to one shot per pass through that frame.
                if (AnimationController.FrameIndex == 1)
                {
                    if (!startCooldown)
                    {
                        if (acidBlobs.AvailableCount > 0)
                        {
                            acidBlobs.Get().Item.Initialize(Owner, Tile, blobTexture, blobBoundingTexture,
                                1, Position, Hero.DirectionToPlayer(Position), 0.15f, 10f);
                            XNSound.Play(spitSound, 1f, 0f, Position, Owner.GetPlayer().Position);
                        }
                        // Counted even when no blob was available, so the burst always ends after
                        // three passes through frame 1.
                        shotCount++;
                        startCooldown = true;
                    }
                }
                else
                {
                    // shotCount > 2 means three shots have been taken. The enemy then returns to
                    // moving and the 2 second timer restarts.
                    if (shotCount > 2)
                    {
                        // Reset timer
                        isFiring = false;
                        startCooldown = false;
                        shotCount = 0;
                        firingTimer = TimeSpan.Zero;
                    }
                    else
                    {
                        startCooldown = false;
                    }
                }
            }
            else if (wobble)
            {
                // Perform wobble succ
                Scale = new Vector2(2.5f, 2.5f + (0.5f * (float)Math.Sin(wobbleAddition)));
                // Advances 30 radians per second, so one full sine period (2π ≈ 6.28) takes about
                // 0.21 s. The height swings between 2.0 and 3.0 times.
                wobbleAddition += (float)timeSpan.TotalSeconds * 30f;
                // Moves the origin to 30% of the height while the stretch is applied.
                CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, Height * 0.3f);
                // After one full period, the scale and the centred origin are restored.
                if (wobbleAddition >= 2f * Math.PI)
                {
                    wobble = false;
                    Scale = new Vector2(2.5f);
                    CurrentAnimation.FrameOrigin = new Vector2(
                        CurrentAnimation.FrameOrigin.X,
                        (float)(CurrentAnimation.Texture.Height / 2));
                }
            }
            else
            {
                // Within 300 units the enemy steps straight towards the player. Farther away it
                // falls back to Wander.
                float dist = Vector2.Distance(Hero.Instance.Position, Position);
                if (dist <= 300f)
                {
                    Heading = Hero.DirectionToPlayer(Position);
                    Move(Heading * (speed * timeSpan.Milliseconds));
                }
                else
                {
                    Wander(timeSpan);
                }

                // Frame 0 uses an origin 3 pixels below the texture's vertical centre. Every other
                // frame uses the centre, computed with integer division.
                if (AnimationController.FrameIndex == 0)
                {
                    CurrentAnimation.FrameOrigin = new Vector2(
                        CurrentAnimation.FrameOrigin.X,
                        (float)(CurrentAnimation.Texture.Height / 2 + 3));
                }
                else
                {
                    CurrentAnimation.FrameOrigin = new Vector2(
                        CurrentAnimation.FrameOrigin.X,
                        (float)(CurrentAnimation.Texture.Height / 2));
                }

                // Only accumulates while neither firing nor wobbling. Resetting FrameIndex to 0
                // makes the first shot wait until the animation reaches frame 1.
                spawnTimer += timeSpan;
                if (spawnTimer.TotalSeconds >= 2.0)
                {
                    isFiring = true;
                    spawnTimer = TimeSpan.Zero;
                    AnimationController.FrameIndex = 0;
                }
            }
        }

        Projectile blob;
        // Blobs are only flagged during the loop and are returned after it. Removing them inside
        // the loop would shift ActiveNodes indices.
        for (int i = 0; i < acidBlobs.ActiveNodes.Count; ++i)
        {
            blob = acidBlobs.ActiveNodes[i].Item;
            blob.Update(timeSpan);

            // Check a blob collision with the protagonist character
            if (blob.Phase != Projectile.BallPhase.Dead &&
                Hero.Instance.State == Hero.PlayerState.Alive &&
                !Hero.Instance.IsDashing &&
                XNMath.CirclesIntersect(Hero.Instance.BoundingCircle(), blob.BoundingCircle()))
            {
                // Take damage and deactivate the blob
                Hero.Instance.TakeHit(
                    1, blob.Velocity, true);
                // A dashing or inactive player is passed through, and the blob keeps flying.
                blob.Phase = Projectile.BallPhase.Dead;
            }

            // Check a blob collision with the enemy characters
            if (blob.Phase != Projectile.BallPhase.Dead)
            {
                EffectSprite entity;
                // The inner loop does not stop after a hit. One blob can damage every overlapping
                // enemy in the same frame, but never this enemy itself.
                for (int j = 0; j < ActiveEffects.Count; ++j)
                {
                    entity = ActiveEffects[j];
                    if (entity != this && entity.Kind == EffectKind.Active &&
                        XNMath.CirclesIntersect(entity.BoundingCircle(), blob.BoundingCircle()))
                    {
                        // Take damage and deactivate the blob
                        entity.TakeHit(
                            blob.Damage, blob.Velocity, 5f);
                        blob.Phase = Projectile.BallPhase.Dead;
                    }
                }
            }

            // Check a blob collision with the containers
            if (blob.Phase != Projectile.BallPhase.Dead)
            {
                foreach (XNPool<ExplosiveContainer>.Node node in Owner.explosiveContainers.ActiveNodes)
                {
                    ExplosiveContainer container = node.Item;
                    if (container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED &&
                        XNMath.CirclesIntersect(container.BoundingCircle(), blob.BoundingCircle()))
                    {
                        // Take damage and deactivate the blob
                        container.TakeHit(
                            1, blob.Velocity, false);
                        blob.Phase = Projectile.BallPhase.Dead;
                    }
                }
            }

            // Check a blob collision with the enemy boss
            if (blob.Phase != Projectile.BallPhase.Dead &&
                Owner.hasChest && Owner.chest.State == Chest.ChestState.Initalise &&
                XNMath.CirclesIntersect(Owner.chest.BoundingCircle(), blob.BoundingCircle()))
            {
                // Take damage and deactivate the blob
                Owner.chest.Hit(
                    1, blob.Velocity);
                blob.Phase = Projectile.BallPhase.Dead;
            }

            // Flag the blob for return if it should be deactivated
            if (blob.Phase == Projectile.BallPhase.Dead)
            {
                // The trail particle below is still added this frame at the blob's last position.
                acidBlobs.FlagForReturn(acidBlobs.ActiveNodes[i]);
            }

            // Add a trail particle for the blob
            acidTrail.Add(acidBlobs.ActiveNodes[i].Item.Position, Color.Yellow, Color.YellowGreen,
                acidBlobs.ActiveNodes[i].Item.Rotation - (float)Math.PI + XNMath.RandomBetween(-0.1f, 0.1f),
                acidBlobs.ActiveNodes[i].Item.Rotation - (float)Math.PI + XNMath.RandomBetween(-0.1f, 0.1f),
                1f, 1.5f);
        }

        // Return all inactive blobs
        acidBlobs.ReturnAllFlagged();

        // Update the acid trail
        acidTrail.Update(timeSpan);
    }

    /// <summary>
    /// Positive damage restarts the wobble, adds a small random tilt and halves the knockback.
    /// Zero or negative damage skips all of that and passes on a tenth of the knockback.
    /// </summary>
    public override DamageResult TakeHit(int damage, Vector2 attackDirection, float knockback)
    {
        if (damage > 0)
        {
            wobbleAddition = 0f;
            wobble = true;
            Rotation = XNMath.RandomBetween(-0.05f, 0.05f);

            // Emit a spark
            if (Tile.isEdge)
            {
                // Emitted a third of the height below the centre, and only when Tile.isEdge is
                // set.
                SparkEffects.EmitSpark(
                    new Vector2(Position.X, Position.Y + Height / 3f), 2f);
            }

            // Play sound effect
            wobbleSound = XNSound.PlayIfFinished(wobbleSound, @"SFX/Acid", 1f, 0f,
                Position, Owner.GetPlayer().Position);

            return base.TakeHit(damage, attackDirection, knockback * 0.5f);
        }

        return base.TakeHit(damage, attackDirection, knockback * 0.1f);
    }

    #endregion

    #region Drawing

    public override void Draw(TimeSpan timeSpan, SpriteBatch spriteBatch)
    {
        base.Draw(timeSpan, spriteBatch);

        // Draw the acid trail
        acidTrail.Draw(spriteBatch);

        // Draw the acid blobs
        foreach (var node in acidBlobs.ActiveNodes)
        {
            node.Item.Draw(spriteBatch);
        }
    }

    #endregion
}
