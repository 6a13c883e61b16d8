/*
 * An enemy that cycles through three states held in two flags: seeking (or wandering), charging
 * and fuse lit. Update drives the seeking and fuse states by timers. Four seconds of seeking
 * within 500 units of the hero starts a charge in a fixed direction. HandleEvent ends the charge
 * on any collision other than with the player, a container, the chest or another enemy, and lights
 * the fuse. Two seconds after the fuse lights, the bomb detonates, blasting the hero if near, and
 * the sprite goes back to seeking. Activate must run before each use to reset health, speeds,
 * flags and the timer.
 */
using System;
using System.Linq;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

public sealed class Charger : EffectSprite
{
    /// <summary>
    /// Heading used for seeking and charging. Only the seeking branch steers it, so it stays fixed
    /// during a charge; detonation re-aims it at the hero.
    /// </summary>
    Vector2 direction;
    /// <summary>
    /// Both are distances per millisecond. Move receives direction times speed times
    /// elapsedTime.Milliseconds, so at speed 0.2 and a 16 ms frame a unit heading moves 3.2 units.
    /// </summary>
    float speed, chargeSpeed;

    /// <summary>
    /// Burst shown on detonation. It is updated and drawn in every state, so a burst keeps playing
    /// even after the sprite pauses or dies.
    /// </summary>
    XNParticleSystem explosionParticles;

    /// <summary>
    /// At most one is true at a time: lighting the fuse clears isCharging, and detonation clears
    /// isFuseLit, which returns the sprite to seeking.
    /// </summary>
    bool isCharging, isFuseLit;

    /// <summary>
    /// Shared by two states. While seeking it counts seconds in range, and four seconds start a
    /// charge. While the fuse is lit it counts seconds since ignition, and two seconds detonate the
    /// bomb. Each transition resets it to zero.
    /// </summary>
    TimeSpan timer;

    /// <summary>
    /// Spinning bomb drawn above the head only while the fuse is lit.
    /// </summary>
    XNSprite bombSprite;

    SoundEffect tickingSound, pressSound, crumbleSound;
    SoundEffectInstance damageSoundInstance;

    public Charger()
    {
        // Each of the three groups adds one animation per view, in the order idle, run and
        // fuse-run. The index later passed to SetAnimation and GetAnimation therefore picks the
        // group: 0, 1 or 2.
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Left_Idle"), new Vector2(63, 68),
            StringResolver.ResolveString(-387826395), 0.2f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Right_Idle"), new Vector2(63, 68),
            StringResolver.ResolveString(-387826371), 0.2f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Down_Idle"), new Vector2(63, 68),
            StringResolver.ResolveString(-387826379), 0.2f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Right_Idle"), new Vector2(63, 68),
            StringResolver.ResolveString(-387826419), 0.2f, XNAnimationFrameDirection.Forward, true));
        // Flips the right-view idle frames horizontally; the run and fuse groups below get the
        // same flip for their right view.
        this.GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Left_Run"), new Vector2(63, 68),
            StringResolver.ResolveString(-387828971), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Right_Run"), new Vector2(63, 68),
            StringResolver.ResolveString(-387828902), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Down_Run"), new Vector2(63, 68),
            StringResolver.ResolveString(-387828854), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Right_Run"), new Vector2(63, 68),
            StringResolver.ResolveString(-387828861), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Left_Run_Fuse"), new Vector2(63, 68),
            StringResolver.ResolveString(-387828749), 0.2f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Right_Run_Fuse"), new Vector2(63, 68),
            StringResolver.ResolveString(-387828701), 0.2f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Down_Run_Fuse"), new Vector2(63, 68),
            StringResolver.ResolveString(-387828718), 0.2f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Textures/Enemies/Bomber/Bomber_Right_Run_Fuse"), new Vector2(63, 68),
            StringResolver.ResolveString(-387828629), 0.2f, XNAnimationFrameDirection.Forward, true));
        this.GetAnimation(SpriteView.Right, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Scales the 63 by 68 frames by 1.6, so each draws at about 101 by 109 pixels.
        Scale = new Vector2(1.6f);

        SetView(SpriteView.Left);
        SetAnimation(0);

        bombSprite = new XNSprite(Content.Load<Texture2D>("Textures/Enemies/Goblin_Bomb"));
        bombSprite.Scale = new Vector2(1.5f);
        bombSprite.SortLevel = 2;

        explosionParticles = new LongBurstParticles(Content.Load<Texture2D>("Textures/Particles/White_Particle"),
            1);
        explosionParticles.SortLevel = 6;

        // Height is read after the scale and first animation are set, so the box offset follows
        // them.
        SetCollisionBox(new Vector2(3f),
            new Vector2(0, Height / 2f));

        tickingSound = Content.Load<SoundEffect>("Sounds/Enemies/Bomber_Start_Ticking");
        pressSound = Content.Load<SoundEffect>("Sounds/Enemies/Button_Press");
        crumbleSound = Content.Load<SoundEffect>("Sounds/Crumble");

        PointDrops = 15;
    }

    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);

        SetAnimation(0);
        // Health and glow are set here rather than in the constructor, so every activation starts
        // from the same values.
        Health = 60;
        SetGlow(Color.Red, 0.4f, 1.2f, 2f, 6f, true);
        // Seeking starts slow at 0.05 and ramps up to 0.2, while the charge speed of 0.35 stays
        // fixed.
        speed = 0.05f;
        chargeSpeed = 0.35f;
        Play(true);
        explosionParticles.Clear();
        // These four attack types are excluded for this enemy.
        Modes.SetExcluded(new AttackType[] { AttackType.Stunned, AttackType.Marked, AttackType.Slowed, AttackType.Blasted });

        // Clearing both flags and the timer lets a reused instance start in the seeking state with
        // no charge or burning fuse left over.
        isCharging = false;
        isFuseLit = false;
        timer = TimeSpan.Zero;
    }

    public override void Update(TimeSpan elapsedTime)
    {
        base.Update(elapsedTime);

        // Behaviour runs only while the sprite is active and unpaused; the particle update after
        // this block runs in every case.
        if (Kind == EffectKind.Active && !IsPaused)
        {
            if (isFuseLit)
            {
                timer += elapsedTime;
                // At 16 ms frames the fuse burns for about 125 frames before detonating.
                if (timer.TotalSeconds >= 2)
                {
                    SetAnimation(0);
                    // Detonation point, a third of Height below Position. The 200-unit blast
                    // radius is measured from here, while the blast direction is taken from
                    // Position.
                    Vector2 detPosition = new Vector2(Position.X, Position.Y + Height / 3f);
                    if (Vector2.Distance(detPosition, Hero.Instance.Position) <= 200f)
                    {
                        Hero.Instance.ActivateModeAt(AttackType.Blasted, XNMath.GetDirection(Position, Hero.Instance.Position));
                    }

                    explosionParticles.Add(detPosition, Color.White, Color.Black);
                    // Raises the origin by 10 for the detonation frame; the seeking branch
                    // overwrites it with its own offset on the next update.
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X,
                        CurrentAnimation.Texture.Height / 2 + 10);

                    GameScreen.Instance.Vibrate(Hero.Instance.Player, 10f, TimeSpan.FromMilliseconds(100));
                    XNSound.Play(crumbleSound, 1f, 0f, Position, Owner.GetCamera().Position);

                    // Re-aims at the hero so the next seeking phase starts pointing that way.
                    direction = Hero.DirectionToPlayer(Position);
                    isFuseLit = false;
                    timer = TimeSpan.Zero;
                }
                // Keeps the bomb 65 units above Position and spins it at 10 radians per second.
                bombSprite.Position = new Vector2(Position.X, Position.Y - 65);
                bombSprite.Rotation += 10 * (float)elapsedTime.TotalSeconds;
            }
            else if (isCharging)
            {
                // Moves along the frozen heading at 0.35 per millisecond. Nothing in Update ends
                // the charge; only a collision in HandleEvent does.
                Move(direction * (chargeSpeed * elapsedTime.Milliseconds));

                // Shifts the frame origin 3 pixels on run frames 0 and 3, and restores it on the
                // others.
                if (AnimationController.FrameIndex == 0 ||
                    AnimationController.FrameIndex == 3)
                {
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X,
                        CurrentAnimation.Texture.Height / 2 + 3);
                }
                else
                {
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X,
                        CurrentAnimation.Texture.Height / 2);
                }
            }
            else
            {
                float distance = Vector2.Distance(Hero.Instance.Position, Position);
                // Within 500 units the sprite seeks the hero; farther away it wanders at base
                // speed.
                if (distance < 500)
                {
                    CurrentAnimation.FrameTime = 0.1f;
                    Vector2 directionToSeek = Hero.DirectionToPlayer(Position);
                    // Each frame moves the heading 2% of the way toward the hero's direction, so
                    // turning is gradual and depends on the frame rate.
                    direction += (directionToSeek - direction) * 0.02f;
                    Move(direction * (speed * elapsedTime.Milliseconds));

                    // Ramps by 0.65 per second up to a cap of 0.2: from the base 0.05, the cap is
                    // reached after about 0.23 seconds.
                    speed = MathHelper.Min(speed + 0.65f * (float)elapsedTime.TotalSeconds, 0.2f);

                    // The timer advances only while in range and is not reset on leaving range, so
                    // the four seconds can be split across several approaches.
                    timer += elapsedTime;
                    if (timer.TotalSeconds >= 4)
                    {
                        SetAnimation(1);
                        isCharging = true;
                        timer = TimeSpan.Zero;
                        XNSound.Play(pressSound, 1f, 0f, Position, Owner.GetCamera().Position);
                    }
                }
                else
                {
                    CurrentAnimation.FrameTime = 0.2f;
                    // Dropping back to the base speed makes the next approach ramp up again from
                    // 0.05.
                    speed = 0.05f;
                    Wander(elapsedTime);
                    // Copies the wander heading, so on re-entering range the sprite steers from
                    // where it was already going.
                    direction = Heading;
                }

                if (AnimationController.FrameIndex == 0 ||
                    AnimationController.FrameIndex == 3)
                {
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X,
                        CurrentAnimation.Texture.Height / 2 + 3);
                }
                else
                {
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X,
                        CurrentAnimation.Texture.Height / 2);
                }
            }
        }

        explosionParticles.Update(elapsedTime);
    }

    protected override void HandleEvent(CollisionKind type)
    {
        base.HandleEvent(type);
        // While the fuse burns, every collision is ignored: no contact damage and no second
        // ignition.
        if (!isFuseLit)
        {
            if (type == CollisionKind.Player)
            {
                // Contact deals 2 damage to a living hero, and only when the two base rectangles
                // overlap.
                if (Hero.Instance.State != Hero.PlayerState.Dead)
                {
                    RectangleF rect = BaseRectangle();
                    if (rect.Intersects(Hero.Instance.BaseRectangle()))
                    {
                        Hero.Instance.TakeHit(
                            2,
                            XNMath.GetDirection(Position, Hero.Instance.Position),
                            true);
                        return;
                    }
                }
            }
            else if (type == CollisionKind.Container)
            {
                // Deals 10 damage to every intact container whose base rectangle overlaps this
                // one.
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
                // Only a chest still in its Initalise state takes the 10-damage hit.
                if (Owner.chest.State == Chest.ChestState.Initalise)
                {
                    RectangleF rect = BaseRectangle();
                    if (rect.Intersects(Owner.chest.BaseRectangle()))
                    {
                        Owner.chest.Hit(10, XNMath.GetDirection(Position, Owner.chest.Position));
                        return;
                    }
                }
            }
            else if (type == CollisionKind.Enemy)
            {
                // Deals 1 damage with zero knockback to every other non-dying effect that overlaps
                // this one.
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
            else if (isCharging)
            {
                // Any other collision kind during a charge ends the charge and lights the fuse. A
                // player, container, boss or minion collision never does.
                GameScreen.Instance.Vibrate(Hero.Instance.Player, 10f, TimeSpan.FromMilliseconds(100));
                // Calls the base TakeHit directly. This 13-unit knockback, pushing away from the
                // charge direction, therefore skips this class's knockback scaling and damage
                // sound.
                base.TakeHit(0, -direction, 13f);
                // The fuse animation group 2 replaces the run group.
                SetAnimation(2);
                isFuseLit = true;
                isCharging = false;
                // Places the bomb at once, because Update only moves it on the next frame and Draw
                // may come first.
                bombSprite.Position = new Vector2(Position.X, Position.Y - 65);
                XNSound.Play(tickingSound, 1f, 0f, Position, Owner.GetCamera().Position);
                XNSound.Play(crumbleSound, 1f, 0f, Position, Owner.GetCamera().Position);
            }
        }
    }

    protected override void Move(float seconds)
    {
        // Defers to the base only while neither charging nor fuse-lit, so this overload does
        // nothing in those two states.
        if (!isCharging && !isFuseLit)
        {
            base.Move(seconds);
        }
    }

    public override RectangleF BaseRectangle()
    {
        // Base footprint 60 wide, centred on X, reaching from Position.Y down by half of Height.
        return new RectangleF(Position.X - 30, Position.Y, 60, Height
            / 2);
    }

    public override DamageResult TakeHit(int damage, Vector2 dir, float knockback)
    {
        // Zero-damage hits make no sound. The instance is kept so that each later hit can be
        // checked against it.
        if (damage > 0)
        {
            damageSoundInstance = XNSound.PlayIfFinished(damageSoundInstance,
                "Sounds/Enemies/Takes_Damage", 1f, 0f, Position, Owner.GetCamera().Position);
        }

        // Knockback is cut to 10% while the fuse burns and to 50% otherwise, so a knockback of 10
        // becomes 1 or 5.
        if (isFuseLit)
        {
            return base.TakeHit(damage, dir, knockback * 0.1f);
        }
        else
        {
            return base.TakeHit(damage, dir, knockback * 0.5f);
        }
    }

    public override void Die(Vector2 direction)
    {
        base.Die(direction);
        // Clearing the fuse stops the bomb from being drawn and ends the detonation countdown.
        isFuseLit = false;
    }

    public override void Draw(TimeSpan elapsedTime, SpriteBatch spriteBatch)
    {
        base.Draw(elapsedTime, spriteBatch);

        if (isFuseLit)
        {
            bombSprite.Draw(spriteBatch);
        }

        // Drawn in every state, so a detonation burst stays visible after the fuse is cleared.
        explosionParticles.Draw(spriteBatch);
    }
}
