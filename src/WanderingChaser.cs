/*
 * Drives one reusable enemy that spirals around its tile while the player is far away, flees once
 * the player comes within 150 units or once it is hit, and sends out area pulses while the player
 * stays close. Activate resets all per-life state, then Update runs the chase or flee logic each
 * frame. TakeHit and the fleeing branch of Update share one colour cycle, and each step of that
 * cycle ends in a call to Pulse. Pulse applies a stun or mark effect to the hero and to other
 * active effects within 170 units. Trail particles, pulse particles and sounds follow the current
 * colour phase.
 */
using System;
using System.Linq;

using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

public sealed partial class WanderingChaser : EffectSprite
{
    private float speed;
    private Vector2 direction;
    private bool isFleeing;
    private ColourState phase;

    private XNParticleSystem particles;
    private XNParticleSystem pulseParticles;
    private Color particleColour;

    private SoundEffect hitSound;
    private SoundEffect thrustSound;
    private SoundEffect pulseSound;

    private TimeSpan timer;
    private TimeSpan cornerTimer;

    private float spiralDirection;

    public WanderingChaser()
    {
        // Three sets of four directional animations are registered. The later SetAnimation calls
        // use indexes 0, 1 and 2, which match the white, green and purple colour phases.
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816772)), new Vector2(29), StringResolver.ResolveString(-387826395), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816772)), new Vector2(29), StringResolver.ResolveString(-387826371), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816772)), new Vector2(29), StringResolver.ResolveString(-387826379), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816772)), new Vector2(29), StringResolver.ResolveString(-387826419), 0.05f, XNAnimationFrameDirection.Forward, true));

        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816802)), new Vector2(29), StringResolver.ResolveString(-387825731), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816802)), new Vector2(29), StringResolver.ResolveString(-387825695), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816802)), new Vector2(29), StringResolver.ResolveString(-387825708), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816802)), new Vector2(29), StringResolver.ResolveString(-387829715), 0.05f, XNAnimationFrameDirection.Forward, true));

        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816718)), new Vector2(29), StringResolver.ResolveString(-387816752), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816718)), new Vector2(29), StringResolver.ResolveString(-387816663), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816718)), new Vector2(29), StringResolver.ResolveString(-387839849), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387816718)), new Vector2(29), StringResolver.ResolveString(-387816666), 0.05f, XNAnimationFrameDirection.Forward, true));

        SetView(SpriteView.Up);
        SetAnimation(0);

        particles = new BurstSparkSystem(Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 50);
        particles.SortLevel = 6;
        pulseParticles = new LongBurstParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 5);
        pulseParticles.SortLevel = 2;

        hitSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387840901));
        thrustSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387840929));
        pulseSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387816641));

        SetCollisionBox(new Vector2(Width / 20f), new Vector2(0f, 27f));

        Phase = EffectPhase.Spear;
        PointDrops = 10;
    }

    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);

        // The offset ranges over roughly a third of the tile each way. For a 90-wide tile,
        // Next(-30, 30) gives -30 to 29, because the upper bound is exclusive.
        Vector2 offset = new Vector2(XNMath.Random.Next(-tile.Width / 3, tile.Width / 3), XNMath.Random.Next(-tile.Height / 3, tile.Height / 3));

        SetAnimation(0);
        Position = tile.Position + offset;
        Scale = new Vector2(1.5f);
        speed = 0.15f;
        Health = 3;
        SetGlow(Color.White, 0.3f, 0.8f, 1f, 3f, true);
        // These attack types are excluded from this enemy's own modes, so pulses from other
        // chasers do not stun or mark it.
        Modes.SetExcluded(new AttackType[] { AttackType.Blasted, AttackType.Marked, AttackType.Stunned, AttackType.Slowed });
        IsHidden = false;
        Play(true);

        isFleeing = false;
        phase = ColourState.SlowTrail;
        Kind = EffectKind.Active;

        // Activate resets all per-life state: trails, timers, colour phase and spiral, so a reused
        // instance starts fresh.
        Frame = 50;
        particles.Clear();
        pulseParticles.Clear();
        particleColour = Color.White;
        timer = TimeSpan.Zero;
        cornerTimer = TimeSpan.Zero;
        spiralDirection = 0.2f;

        // Play spawn sound
        XNSound.Play(hitSound, 1f, 0.7f, Position, Owner.GetPlayer().Position);
        // A drop is only assigned when the screen's damage type is not Empty.
        if (screen.damageType != GameplayScreen.DamageType.Empty)
        {
            // Next(4) returns 0 to 3, so Heart has a 1 in 4 chance.
            SetDrop(XNMath.Random.Next(4) == 1 ? BeamKind.Heart : BeamKind.Token);
        }
    }

    public override void Update(TimeSpan gameTime)
    {
        base.Update(gameTime);

        // Movement and trail spawning run only while alive and not paused. Particle update and
        // draw stay outside so existing bursts finish.
        if (Kind == EffectKind.Active && !IsPaused)
        {
            // The distance is measured once, before any movement, so both branches decide on the
            // player's position at the start of this frame.
            float distance = Vector2.Distance(Hero.Instance.Position, Position);
            if (isFleeing)
            {
                // While fleeing, the heading wobbles by up to half a radian each frame, so the
                // retreat is jittery rather than a straight line.
                direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(direction) + XNMath.RandomBetween(-0.5f, 0.5f));
                // Speed is in units per millisecond, and fleeing doubles it. A 16 ms frame moves
                // 0.15 * 2 * 16 = 4.8 units. TimeSpan.Milliseconds is only the millisecond
                // component, so frames of a second or longer lose their whole seconds.
                Move(direction * (speed * 2f * gameTime.Milliseconds));

                timer += gameTime;
                if (timer.TotalSeconds >= 2.0)
                {
                    // Escape needs 300 units, which is twice the 150-unit threshold that starts
                    // fleeing. This gap keeps the enemy from switching back and forth near the
                    // boundary.
                    if (distance >= 300f)
                    {
                        // Player has escaped, head back towards them
                        direction = Hero.DirectionToPlayer(Position);
                        isFleeing = false;
                        timer = TimeSpan.Zero;
                        particleColour = Color.White;
                        SetAnimation(0);
                    }
                    else
                    {
                        // Player didn't escape, change colour and pulse again
                        if(phase == ColourState.SlowTrail || phase == ColourState.PurpleEmpty)
                        {
                            phase = ColourState.GreenTrail;
                            particleColour = Color.LimeGreen;
                            SetAnimation(1);
                        }
                        else
                        {
                            phase = ColourState.PurpleEmpty;
                            particleColour = Color.Purple;
                            SetAnimation(2);
                        }
                        Pulse();
                    }
                    // This reset covers both outcomes, so the next check always comes after
                    // another full 2 seconds.
                    timer = TimeSpan.Zero;
                }
            }
            else
            {
                if (distance <= 150f)
                {
                    // We're close to the player, move away from them
                    direction = -Hero.DirectionToPlayer(Position);
                    // Only the direction is set here. Movement starts on the next update through
                    // the fleeing branch.
                    isFleeing = true;
                }
                else
                {
                    // We're not close to the player, spiral around
                    direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(direction) + spiralDirection);
                    // Turning by spiralDirection radians each frame bends the path into a circle.
                    // A larger value gives a tighter circle.
                    Move(direction * (speed * gameTime.Milliseconds));

                    cornerTimer += gameTime;
                    if (cornerTimer.TotalSeconds > 1.0f)
                    {
                        // Every second the turn direction flips. With spiralDirection at 0.2, it
                        // becomes -0.2.
                        spiralDirection = -spiralDirection;

                        if (XNMath.Random.Next(3) == 1)
                        {
                            // One time in three, the magnitude also toggles between 0.2 and 0.1.
                            // For example, -0.2 halves to -0.1, and -0.1 doubles back to -0.2.
                            // Halving 0.2f gives exactly 0.1f, so the equality test matches.
                            spiralDirection = (Math.Abs(spiralDirection) == 0.1f) ? spiralDirection * 2 : spiralDirection / 2;
                        }

                        cornerTimer = TimeSpan.Zero;
                    }
                }
            }

            // One trail particle is added each active frame, tinted with the current phase colour.
            particles.Add(Position, Color.White, particleColour);
        }

        // These updates run even after the enemy stops being active, so bursts already in flight
        // finish.
        particles.Update(gameTime);
        pulseParticles.Update(gameTime);
    }

    /// <summary>
    /// The effect applied follows the phase. GreenTrail stuns and PurpleEmpty marks. Both call
    /// sites set one of these two phases before calling, so the None default is not reached from
    /// them.
    /// </summary>
    private void Pulse()
    {
        // Affect the player if they are close
        AttackType type = AttackType.None;
        if (phase == ColourState.GreenTrail)
        {
            type = AttackType.Stunned;
        }
        else if (phase == ColourState.PurpleEmpty)
        {
            type = AttackType.Marked;
        }

        if (Vector2.Distance(Position, Hero.Instance.Position) <= 170)
        {
            // The hero is also given the direction from this enemy toward the hero.
            Hero.Instance.ActivateModeAt(type, XNMath.GetDirection(Position, Hero.Instance.Position));
        }

        // Affect other enemies close by
        for (int i = 0; i < ActiveEffects.Count; i++)
        {
            EffectSprite currentEnemy = ActiveEffects[i];
            if (currentEnemy != this && currentEnemy.Kind == EffectKind.Active)
            {
                if (Vector2.Distance(Position, currentEnemy.Position) <= 170)
                {
                    currentEnemy.ActivateMode(type, false);
                }
            }
        }

        // Each pulse adds one long burst in the phase colour, so the colour change is visible at
        // the moment of the pulse.
        pulseParticles.Add(Position, Color.White, particleColour);
        
        // Play pulse sound
        XNSound.Play(pulseSound, 0.8f, 0.5f, Position, Owner.GetPlayer().Position);
    }

    public override DamageResult TakeHit(int damage, Vector2 causeOfDamageDirection, float knockBackAmount)
    {
        XNSound.Play(thrustSound, 1f, 0.7f, Position, Owner.GetPlayer().Position);
        ParticleSystem2.Spawn(Particle.ParticleKind.Dungeon, 10, Position, 0f, MathHelper.TwoPi, Owner, Tile);

        // The same step as in the fleeing branch of Update: SlowTrail or PurpleEmpty goes to
        // GreenTrail, and GreenTrail goes to PurpleEmpty. So the first hit always stuns, and the
        // hits after it alternate between mark and stun.
        if (phase == ColourState.SlowTrail || phase == ColourState.PurpleEmpty)
        {
            phase = ColourState.GreenTrail;
            particleColour = Color.LimeGreen;
            SetAnimation(1);
        }
        else
        {
            phase = ColourState.PurpleEmpty;
            particleColour = Color.Purple;
            SetAnimation(2);
        }
        Pulse();

        // Flees along the negation of causeOfDamageDirection. The fleeing branch then decides
        // after 2 seconds.
        direction = -causeOfDamageDirection;
        isFleeing = true;

        // The base class always receives 1 damage, whatever damage was passed in, and the
        // knockback is tripled, so 10 becomes 30.
        return base.TakeHit(1, causeOfDamageDirection, knockBackAmount * 3);
    }

    public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
    {
        // The sprite is drawn first, then both particle systems. Their SortLevel values of 6 and 2
        // are set in the constructor.
        base.Draw(gameTime, spriteBatch);
        particles.Draw(spriteBatch);
        pulseParticles.Draw(spriteBatch);
    }

    /// <summary>
    /// The colour phase: each hit or pulse turns SlowTrail or PurpleEmpty to GreenTrail and
    /// GreenTrail to PurpleEmpty.
    /// </summary>
    public enum ColourState
    {
        SlowTrail,
        GreenTrail,
        PurpleEmpty
    }
}
