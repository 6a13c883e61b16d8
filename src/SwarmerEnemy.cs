/*
 * Drives a flying enemy that speeds up and curves toward the player. Activate resets its per-spawn
 * state with random speed and turn values, and Update then ramps speed, steers, moves and plays a
 * buzz on a random timer. While the enemy glows, its movement is held back, and TakeHit clears the
 * launch flag so the next update re-aims. Touching an intact explosive container damages that
 * container.
 */
using System;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

public sealed class SwarmerEnemy : EffectSprite
{
    #region Fields

    float currentSpeed;
    float maxSpeed;
    float turnRate;

    TimeSpan elapsed;

    SoundEffect buzzSound;
    SoundEffectInstance hurtSoundInstance;

    TimeSpan buzzTimer;

    bool hasLaunched;

    #endregion

    #region Initialization

    public SwarmerEnemy()
    {
        // The Right and Left views load the same texture id; only the Right one is flipped
        // horizontally below.
        AddAnimation(SpriteView.Up, new XNAnimation(
            Content.Load<Texture2D>(StringResolver.ResolveString(-387840630)),
            new Vector2(63, 67), StringResolver.ResolveString(-387826395), 0.05f,
            XNAnimationFrameDirection.Forward, true));

        AddAnimation(SpriteView.Right, new XNAnimation(
            Content.Load<Texture2D>(StringResolver.ResolveString(-387840532)),
            new Vector2(63, 65), StringResolver.ResolveString(-387826371), 0.05f,
            XNAnimationFrameDirection.Forward, true));

        AddAnimation(SpriteView.Down, new XNAnimation(
            Content.Load<Texture2D>(StringResolver.ResolveString(-387840570)),
            new Vector2(63, 66), StringResolver.ResolveString(-387826379), 0.05f,
            XNAnimationFrameDirection.Forward, true));

        AddAnimation(SpriteView.Left, new XNAnimation(
            Content.Load<Texture2D>(StringResolver.ResolveString(-387840532)),
            new Vector2(63, 65), StringResolver.ResolveString(-387826419), 0.05f,
            XNAnimationFrameDirection.Forward, true));

        GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        Scale = new Vector2(1);

        SetView(SpriteView.Up);
        SetAnimation(0);

        // The first vector is Width / 20 on both axes, and the second offsets the box by half the
        // height.
        SetCollisionBox(new Vector2(Width / 20f),
            new Vector2(0, Height / 2f));

        buzzSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387828651));

        // Each activation draws a fresh max speed and turn rate, so enemies in a swarm move
        // differently.
        PointDrops = 5;
    }

    #endregion

    #region Methods

    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);

        SetAnimation(0);
        Health = 5;

        currentSpeed = 0;
        maxSpeed = XNMath.RandomBetween(0.15f, 0.25f);

        Play(true);

        elapsed = TimeSpan.Zero;

        Heading = Hero.DirectionToPlayer(Position);

        turnRate = XNMath.RandomBetween(0.02f, 0.04f);

        // Next(3) yields 0, 1 or 2, so the first buzz comes at most two seconds after activation.
        buzzTimer = TimeSpan.FromSeconds(XNMath.Random.Next(3));
    }

    public override void Update(TimeSpan gameTime)
    {
        base.Update(gameTime);

        if (Kind == EffectKind.Active && !IsPaused)
        {
            // Speed climbs by 0.2 per second and is capped at maxSpeed, so a cap of 0.2 is reached
            // after one second.
            currentSpeed = MathHelper.Min(currentSpeed + (float)gameTime.TotalSeconds * 0.2f, maxSpeed);

            // The first update after the glow ends aims at the player once and restarts from zero
            // speed. TakeHit clears hasLaunched, so each hit leads to a fresh re-aim.
            if (!HasGlow && !hasLaunched)
            {
                Heading = Hero.DirectionToPlayer(Position);
                currentSpeed = 0;
                hasLaunched = true;
            }
            else
            {
                Vector2 dir = Hero.DirectionToPlayer(Position);

                // Distance is speed times the Milliseconds component of the frame time, so 0.2 at
                // 16 ms moves 3.2 units.
                Move(Heading * (currentSpeed * gameTime.Milliseconds));

                // Each update closes turnRate of the gap to the player direction, so 0.03 closes
                // 3% and gives a curved path.
                Heading += (dir - Heading) * turnRate;
            }

            buzzTimer -= gameTime;

            if (buzzTimer.TotalSeconds <= 0)
            {
                XNSound.Play(buzzSound, 1, 1, Position,
                    Owner.GetPlayer().Position);

                // Next(3, 6) spaces later buzzes 3 to 5 seconds apart.
                buzzTimer = TimeSpan.FromSeconds(XNMath.Random.Next(3, 6));
            }
        }
    }

    protected override void HandleEvent(CollisionKind kind)
    {
        base.HandleEvent(kind);

        if (kind == CollisionKind.Container)
        {
            // Every intact container whose base rectangle overlaps this enemy takes 10 damage,
            // pushed away from the enemy.
            foreach (var item in Owner.explosiveContainers.ActiveNodes)
            {
                if (item.Item.State == ExplosiveContainer.ContainerState.NOT_DESTROYED)
                {
                    if (BaseRectangle().Intersects(item.Item.BaseRectangle()))
                    {
                        item.Item.TakeHit(10, XNMath.GetDirection(
                            Position, item.Item.Position), false);
                    }
                }
            }
        }
    }

    protected override void Move(float totalSeconds)
    {
        // While glowing, the base move is skipped.
        if (!HasGlow)
        {
            base.Move(totalSeconds);
        }
    }

    public override RectangleF BaseRectangle()
    {
        // The rectangle is 40 wide, centred on X, and extends down from Position.Y by half the
        // sprite height.
        return new RectangleF(Position.X - 20,
            Position.Y, 40, Height / 2f);
    }

    public override DamageResult TakeHit(int damage, Vector2 direction, float knockback)
    {
        // The hurt sound reuses its instance and only starts when damage is positive.
        if (damage > 0)
            hurtSoundInstance = XNSound.PlayIfFinished(hurtSoundInstance, StringResolver.ResolveString(-387828598),
                1, 1, Position, Owner.GetPlayer().Position);

        // The flag is cleared even for zero damage, so any hit triggers a re-aim.
        hasLaunched = false;

        // Knockback is scaled to 90%.
        return base.TakeHit(damage, direction, knockback * 0.9f);
    }

    #endregion
}
