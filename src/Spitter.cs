/*
 * An enemy that homes in on the hero while firing bolts. Each Update accelerates it to a random
 * top speed, steers its heading toward the hero, plays a bark on a random timer and, once a
 * second, launches a bolt from its one-slot pool if that slot is free. Bolts tick and draw even
 * when the sprite is not active. HandleEvent applies contact damage to the hero, containers, the
 * chest and other enemies, and Die adds smoke and registers the kill. Activate must run before use
 * to reset speeds, timers and the bolt pool.
 */
using System;
using System.Linq;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

public sealed class Spitter : EffectSprite
{
    Vector2 direction;
    /// <summary>
    /// maxSpeed and turnRate are drawn at random on each activation, so spitters in a group move
    /// differently.
    /// </summary>
    float speed, maxSpeed, turnRate;

    TimeSpan idleTimer;

    SoundEffect barkSound;

    SoundEffectInstance damageSoundInstance;

    /// <summary>
    /// Counts down to the next bark.
    /// </summary>
    TimeSpan barkTimer;

    /// <summary>
    /// Only one slot, so at most one bolt is in flight at a time.
    /// </summary>
    XNPool<Bolt> bolts;

    /// <summary>
    /// Counts up from the last shot.
    /// </summary>
    TimeSpan shotTimer;

    SoundEffect shotSound;

    public Spitter()
    {
        // One idle animation per view, all in group 0, with 126 by 134 frames.
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Brute/Brute_Left_Idle"), new Vector2(126, 134),
            StringResolver.ResolveString(-387826395), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Brute/Brute_Right_Idle"), new Vector2(126, 134),
            StringResolver.ResolveString(-387826371), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Brute/Brute_Down_Idle"), new Vector2(126, 134),
            StringResolver.ResolveString(-387826379), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Brute/Brute_Right_Idle"), new Vector2(126, 134),
            StringResolver.ResolveString(-387826419), 0.05f, XNAnimationFrameDirection.Forward, true));
        // The right-view frames are flipped horizontally.
        this.GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        Scale = new Vector2(1f);

        SetView(SpriteView.Left);
        SetAnimation(0);

        // The box offset is half of Height minus 10, read after the first animation is set.
        SetCollisionBox(new Vector2(4f),
            new Vector2(0, Height / 2f - 10));
        Configure(1f, 2f);

        barkSound = Content.Load<SoundEffect>("Sounds/Enemies/Button_Press");
        shotSound = Content.Load<SoundEffect>("Sounds/Enemies/Tackle_Dash");
        bolts = new XNPool<Bolt>(1);

        PointDrops = 15;
    }

    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);

        SetAnimation(0);
        Health = 60;
        SetGlow(Color.Red, 0.4f, 1.2f, 2f, 6f, true);
        // Starts stationary and ramps up in Update.
        speed = 0f;
        maxSpeed = XNMath.RandomBetween(0.15f, 0.25f);
        Play(true);
        Modes.SetExcluded(new AttackType[] { AttackType.Stunned, AttackType.Marked, AttackType.Slowed, AttackType.Blasted });

        idleTimer = TimeSpan.Zero;
        // The initial heading points straight at the hero, so no turn is needed at first.
        direction = Hero.DirectionToPlayer(Position);
        turnRate = XNMath.RandomBetween(0.02f, 0.04f);
        // The first bark comes 0, 1 or 2 whole seconds after activation, since Next(3) excludes 3.
        barkTimer = TimeSpan.FromSeconds(XNMath.Random.Next(3));
        // Returns any bolt left over from a previous life to the pool.
        bolts.Clear();
        shotTimer = TimeSpan.Zero;
    }

    public override void Update(TimeSpan elapsedTime)
    {
        base.Update(elapsedTime);

        if (Kind == EffectKind.Active && !IsPaused)
        {
            // Speed ramps by 0.2 per second up to maxSpeed: from 0, a cap of 0.2 is reached after
            // one second.
            speed = MathHelper.Min(speed + ((float)elapsedTime.TotalSeconds * 0.2f),
                maxSpeed);

            Vector2 target = Hero.DirectionToPlayer(Position);

            // Moves along the old heading before turning, so each turn takes effect on the next
            // frame.
            Move(direction * (speed * elapsedTime.Milliseconds));
            // Closes 2% to 4% of the gap toward the hero's direction per frame.
            direction += (target - direction) * turnRate;

            barkTimer -= elapsedTime;
            if (barkTimer.TotalSeconds <= 0)
            {
                XNSound.Play(barkSound, 1f, 0f, Position, Owner.GetCamera().Position);
                // Later barks come 3, 4 or 5 seconds apart.
                barkTimer = TimeSpan.FromSeconds(XNMath.Random.Next(3, 6));
            }

            shotTimer += elapsedTime;
            // shotTimer keeps counting while the bolt is in flight, so if a second has passed, a
            // new bolt fires as soon as the slot frees up.
            if (shotTimer.TotalSeconds >= 1
                && bolts.AvailableCount > 0)
            {
                bolts.Get().Item.Start(this, Owner, Tile, Position, direction, 0.15f);
                shotTimer = TimeSpan.Zero;
                XNSound.Play(shotSound, 0.5f, 0.5f, Position, Owner.GetCamera().Position);
            }
        }

        // Runs outside the active check, so a fired bolt keeps moving even while the spitter is
        // paused or dying. Finished bolts are flagged during the loop and returned after it ends.
        foreach (XNPool<Bolt>.Node node in bolts.ActiveNodes)
        {
            node.Item.Tick(elapsedTime);
            if (node.Item.IsComplete)
            {
                bolts.FlagForReturn(node);
            }
        }

        bolts.ReturnAllFlagged();
    }

    protected override void HandleEvent(CollisionKind type)
    {
        base.HandleEvent(type);
        // Same contact rules as Charger, with no fuse state gating them and no early returns.
        if (type == CollisionKind.Player)
        {
            if (Hero.Instance.State != Hero.PlayerState.Dead)
            {
                RectangleF rect = BaseRectangle();
                if (rect.Intersects(Hero.Instance.BaseRectangle()))
                {
                    Hero.Instance.TakeHit(
                        2,
                        XNMath.GetDirection(Position, Hero.Instance.Position),
                        true);
                }
            }
        }
        else if (type == CollisionKind.Container)
        {
            foreach (XNPool<ExplosiveContainer>.Node node in Owner.explosiveContainers.ActiveNodes)
            {
                ExplosiveContainer container = node.Item;
                if (container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED)
                {
                    RectangleF rect = BaseRectangle();
                    if (rect.Intersects(container.BaseRectangle()))
                    {
                        container.TakeHit(10, XNMath.GetDirection(Position, container.Position),
                            false);
                    }
                }
            }
        }
        else if (type == CollisionKind.Boss)
        {
            if (Owner.chest.State == Chest.ChestState.Initalise)
            {
                RectangleF rect = BaseRectangle();
                if (rect.Intersects(Owner.chest.BaseRectangle()))
                {
                    Owner.chest.Hit(10, XNMath.GetDirection(Position, Owner.chest.Position));
                }
            }
        }
        else if (type == CollisionKind.Enemy)
        {
            for (int i = 0; i < ActiveEffects.Count; i++)
            {
                EffectSprite minion = ActiveEffects[i];
                if (minion != this && minion.Kind != EffectKind.Dying)
                {
                    if (BaseRectangle().Intersects(minion.BaseRectangle()))
                    {
                        minion.TakeHit(1, XNMath.GetDirection(Position, minion.Position),
                            0f);
                    }
                }
            }
        }
    }

    public override RectangleF BaseRectangle()
    {
        // Base footprint 68 wide, centred on X, reaching from Position.Y down by half of Height.
        return new RectangleF(Position.X - 34, Position.Y, 68, Height / 2);
    }

    public override DamageResult TakeHit(int damage, Vector2 dir, float knockback)
    {
        if (damage > 0)
        {
            damageSoundInstance = XNSound.PlayIfFinished(damageSoundInstance,
                "Sounds/Enemies/Takes_Damage", 1f, 0f, Position, Owner.GetCamera().Position);
        }
        // Knockback is always halved, so a knockback of 10 becomes 5.
        return base.TakeHit(damage, dir, knockback * 0.5f);
    }

    public override void Die(Vector2 direction)
    {
        base.Die(direction);
        // Leaves smoke at the body's spot and counts one kill.
        Owner.SpawnSmoke(Position, Vector2.One, Color.White);
        Owner.RegisterKill(1);
    }

    public override void Draw(TimeSpan elapsedTime, SpriteBatch spriteBatch)
    {
        base.Draw(elapsedTime, spriteBatch);

        // Bolts are drawn after the body, so they appear on top of it.
        foreach (XNPool<Bolt>.Node node in bolts.ActiveNodes)
        {
            node.Item.Render(spriteBatch);
        }
    }
}
