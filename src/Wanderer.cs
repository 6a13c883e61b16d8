/*
 * Defines an enemy sprite that drifts along a randomly jittering heading and draws a fresh random
 * heading after each two seconds of movement. The constructor loads visuals, sound and collision
 * once. Activate resets speed, health, visibility and frame for each spawn but keeps the previous
 * heading and timer. Update moves the sprite on each active, unpaused frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class Wanderer : EffectSprite
{
    private Vector2 direction;
    private float speed;
    /// <summary>
    /// Counts up while moving, and returns to zero once it passes 2 seconds and a new heading is
    /// drawn.
    /// </summary>
    private TimeSpan directionTimer;
    private SoundEffect landSound;

    public Wanderer()
    {
        base.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387836514)), new Vector2(11f, 13f), StringResolver.ResolveString(-387826395), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387836418)), new Vector2(10f, 13f), StringResolver.ResolveString(-387826371), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387836450)), new Vector2(11f, 13f), StringResolver.ResolveString(-387826379), 0.05f, XNAnimationFrameDirection.Forward, true));
        // Up uses the same texture id as Left, and only Left is flipped horizontally below.
        base.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387836418)), new Vector2(10f, 13f), StringResolver.ResolveString(-387826419), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.GetAnimation(XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
        base.SetView(XN4DirectionSprite.SpriteView.Down);
        base.SetAnimation(0);
        base.Scale = new Vector2(2f);
        this.landSound = EffectSprite.Content.Load<SoundEffect>(StringResolver.ResolveString(-387836359));
        this.SetGlow(Color.Red, 0.3f, 0.8f, 1f, 3f, true);
        this.SetCollisionBox(new Vector2(base.Width / 20f), new Vector2(0f, base.Height / 2f));
        this.Configure(0.5f, 1f);
    }

    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);
        this.speed = 0.2f;
        this.Health = 1;
        this.IsHidden = false;
        this.Frame = 1;
    }

    public override void Die(Vector2 direction)
    {
        // The random offset between -0.1 and 0.1 makes repeated deaths sound slightly different.
        XNSound.Play(this.landSound, 0.5f, XNMath.RandomBetween(-0.1f, 0.1f), base.Position, this.Owner.GetPlayer().Position);
        base.Die(direction);
    }

    public override void Update(TimeSpan elapsed)
    {
        base.Update(elapsed);
        // Movement runs only while Kind is Active and IsPaused is false. In any other state the
        // heading and timer stay as they are.
        if (this.Kind != EffectSprite.EffectKind.Active || this.IsPaused)
        {
            return;
        }
        // Nudges the current heading by up to 0.3 radians every frame, so the path is a random
        // walk in angle.
        this.direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(this.direction) + XNMath.RandomBetween(-0.3f, 0.3f));
        this.Move(this.direction * this.speed * (float)elapsed.Milliseconds);
        this.directionTimer += elapsed;
        // The heading is redrawn only once the total is strictly over 2 seconds; with 16 ms
        // frames, the 126th frame reaches 2.016 s.
        if (this.directionTimer.TotalSeconds <= 2.0)
        {
            return;
        }
        // Picks an angle anywhere from 0 to 2π, replacing the heading outright.
        this.direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(0f, MathHelper.TwoPi));
        this.directionTimer = TimeSpan.Zero;
    }
}
