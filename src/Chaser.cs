/*
 * Defines an enemy sprite that heads toward the first active crawler, runs from the hero when
 * close, and now and then jumps onto that crawler's tile. The constructor loads visuals, sound and
 * collision once, Activate resets the per-spawn state, and Update drives movement and the teleport
 * countdown on each active, unpaused frame. Fleeing starts and stops at two different distances,
 * so the state does not flip back and forth at one boundary.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class Chaser : EffectSprite
{
    private Vector2 direction;
    private float speed;
    /// <summary>
    /// True from the frame the hero comes within 75 units until the distance grows to 150 or more.
    /// </summary>
    private bool isFleeing;
    private SoundEffect landSound;
    /// <summary>
    /// Counts down from a random 3 to 6 seconds and is refilled only after a teleport.
    /// </summary>
    private TimeSpan teleportTimer;

    public Chaser()
    {
        base.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387836410)), new Vector2(11f, 13f), StringResolver.ResolveString(-387826395), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387836313)), new Vector2(10f, 13f), StringResolver.ResolveString(-387826371), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387836348)), new Vector2(11f, 13f), StringResolver.ResolveString(-387826379), 0.05f, XNAnimationFrameDirection.Forward, true));
        // Up uses the same texture id as Left, and only the Left animation is flipped horizontally
        // below.
        base.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387836313)), new Vector2(10f, 13f), StringResolver.ResolveString(-387826419), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.GetAnimation(XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
        base.SetView(XN4DirectionSprite.SpriteView.Down);
        base.SetAnimation(0);
        base.Scale = new Vector2(2f);
        this.landSound = EffectSprite.Content.Load<SoundEffect>(StringResolver.ResolveString(-387836359));
        this.SetGlow(Color.Red, 0.3f, 0.8f, 1f, 3f, true);
        // The collision box is a square of Width/20 per side, offset downward by half the height.
        this.SetCollisionBox(new Vector2(base.Width / 20f), new Vector2(0f, base.Height / 2f));
        this.Configure(0.5f, 1f);
    }

    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);
        this.speed = 0.2f;
        this.Health = 1;
        this.IsHidden = false;
        this.isFleeing = false;
        this.teleportTimer = TimeSpan.FromSeconds(XNMath.RandomBetween(3f, 6f));
    }

    public override void Update(TimeSpan elapsed)
    {
        base.Update(elapsed);
        if (this.Kind != EffectSprite.EffectKind.Active || this.IsPaused)
        {
            return;
        }
        float distance = Vector2.Distance(Hero.Instance.Position, base.Position);
        if (this.isFleeing)
        {
            this.direction = -Hero.DirectionToPlayer(base.Position);
            // Moves straight away from the hero; at speed 0.2 and a 16 ms frame the step is 3.2
            // times the direction vector.
            this.Move(this.direction * this.speed * (float)elapsed.Milliseconds);
            if (distance >= 150f)
            {
                this.isFleeing = false;
            }
        }
        else if (distance <= 75f)
        {
            // The switch to fleeing skips movement for this frame, and motion away begins on the
            // next.
            this.isFleeing = true;
        }
        else
        {
            // Steers toward the first active crawler with up to 0.5 radians of random wobble;
            // indexing ActiveNodes[0] needs at least one entry.
            this.direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(XNMath.GetDirection(base.Position, this.Owner.crawlers.ActiveNodes[0].Item.Position)) + XNMath.RandomBetween(-0.5f, 0.5f));
            this.Move(this.direction * this.speed * (float)elapsed.Milliseconds);
        }
        // The countdown runs in every branch above, including while fleeing.
        this.teleportTimer -= elapsed;
        // No teleport while Tile already matches the target's. The timer then stays at or below
        // zero, so the teleport fires on the first frame they differ.
        if (this.teleportTimer.TotalSeconds > 0.0 || this.Tile == this.Owner.crawlers.ActiveNodes[0].Item.Tile)
        {
            return;
        }
        // Smoke appears at both the departure and arrival points.
        this.Owner.SpawnSmoke(base.Position, new Vector2(0.5f), Color.White);
        this.Tile = this.Owner.crawlers.ActiveNodes[0].Item.Tile;
        base.Position = this.Tile.Position;
        this.Owner.SpawnSmoke(base.Position, new Vector2(0.5f), Color.White);
        this.teleportTimer = TimeSpan.FromSeconds(XNMath.RandomBetween(3f, 6f));
    }

    public override void Die(Vector2 direction)
    {
        XNSound.Play(this.landSound, 1f, 0f, base.Position, this.Owner.GetPlayer().Position);
        base.Die(direction);
    }
}
