/*
 * Builds an enemy effect sprite with one looping standing animation per view, starting face-down.
 * Activate resets it to 6 health, starts playback and switches on Blasted mode. After that, each
 * update while the effect is Active counts down a timer and throws 1 to 3 particle squares from
 * its position every 100 ms.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class AnimatedEnemy : EffectSprite
{
    private TimeSpan particleTimer;

    public AnimatedEnemy()
    {
        AddAnimation(SpriteView.Down,
            new XNAnimation(Content.Load<Texture2D>("Chars/playerF_f"), new Vector2(37, 60), "front standing", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left,
            new XNAnimation(Content.Load<Texture2D>("Chars/playerF_r"), new Vector2(40, 49), "right standing", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right,
            new XNAnimation(Content.Load<Texture2D>("Chars/playerF_l"), new Vector2(35, 47), "left standing", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up,
            new XNAnimation(Content.Load<Texture2D>("Chars/playerF_r"), new Vector2(40, 49), "back standing", 0.1f, XNAnimationFrameDirection.Forward, true));

        // Only the Left view is mirrored; Up uses the same sheet unmirrored.
        GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        SetView(SpriteView.Down);
        SetAnimation(0);

        // The collision box is a square one twentieth of the sprite width, shifted half the sprite
        // height down from its position.
        SetCollisionBox(new Vector2(Width / 20f), new Vector2(0, Height / 2f));

        IsRunning = false;
        PointDrops = 5;
    }

    public override void Activate(GameplayScreen map, TileSprite tile)
    {
        base.Activate(map, tile);

        // Starting at zero makes the first Active update emit particles at once.
        particleTimer = TimeSpan.Zero;

        Health = 6;
        Play(true);
        ActivateMode(AttackType.Blasted, true);
    }

    public override void OnUpdate(TimeSpan deltaTime)
    {
        base.OnUpdate(deltaTime);

        if (Kind == EffectKind.Active)
        {
            particleTimer -= deltaTime;
            if (particleTimer.TotalSeconds <= 0)
            {
                ParticleSpawner.Spawn(XNMath.Random.Next(3) + 1, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(4), Position, 0, MathHelper.TwoPi, 1, 10, Owner, Tile);
                particleTimer = TimeSpan.FromMilliseconds(100);
            }
        }
    }
}
