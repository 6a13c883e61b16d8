/*
 * Runs a ranged enemy that keeps a middle distance from the hero, fires one bolt at a time, runs
 * away when the hero gets close and teleports to a random tile while it flees. The constructor
 * builds two animation sets per view: index 0 is the walk and index 1 is the one-shot firing pose.
 * Activate resets the health, timers and bolt pool for each new life. Update picks one branch per
 * frame from the shooting and fleeing flags and the distance to the hero, then ticks every live
 * bolt. Draw renders the sprite and then those bolts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;
using System;

public sealed class ShooterEnemy : EffectSprite
{
    /// <summary>
    /// Base movement per millisecond of frame time; fleeing doubles it. With 0.1 and a 16 ms frame,
    /// a step covers 1.6 units, or 3.2 while fleeing.
    /// </summary>
    private float speed;

    private Vector2 direction;

    /// <summary>
    /// Created with capacity 1, so at most one bolt is in flight, and the next shot waits until
    /// that bolt completes and is returned.
    /// </summary>
    private XNPool<Bolt> bolts;

    /// <summary>
    /// Accumulates only while the hero is between 150 and 300 units away. It is not reset on
    /// leaving that band, so time gathered earlier still counts toward the next shot.
    /// </summary>
    private TimeSpan shotTimer;

    private bool isShooting;

    private bool isFleeing;

    private TimeSpan shootAnimationTimer;

    /// <summary>
    /// Time spent fleeing since the last teleport attempt; it is reset every 1.5 s and when fleeing
    /// ends.
    /// </summary>
    private TimeSpan fleeTimer;

    private SoundEffect shotSound;

    private SoundEffectInstance hurtSound;

    public ShooterEnemy() : base()
    {
        // Index 0 in each view is the looping walk cycle. Left and Right load the same sheet, and
        // the Right animation is mirrored below.
        this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839137)), new Vector2(39f, 50f), StringResolver.ResolveString(-387826395), 0.1f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839044)), new Vector2(35f, 51f), StringResolver.ResolveString(-387826371), 0.1f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839075)), new Vector2(45f, 47f), StringResolver.ResolveString(-387826379), 0.1f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839044)), new Vector2(35f, 51f), StringResolver.ResolveString(-387826419), 0.1f, XNAnimationFrameDirection.Forward, true));
        this.GetAnimation(XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
        // Index 1 is the non-looping firing pose that Update switches to when a bolt is launched;
        // it is again mirrored for Right.
        this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387838979)), new Vector2(39f, 48f), StringResolver.ResolveString(-387826459), 0.1f, XNAnimationFrameDirection.Forward, false));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839020)), new Vector2(35f, 49f), StringResolver.ResolveString(-387826446), 0.1f, XNAnimationFrameDirection.Forward, false));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387838961)), new Vector2(45f, 45f), StringResolver.ResolveString(-387826485), 0.1f, XNAnimationFrameDirection.Forward, false));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839020)), new Vector2(35f, 49f), StringResolver.ResolveString(-387826496), 0.1f, XNAnimationFrameDirection.Forward, false));
        this.GetAnimation(XN4DirectionSprite.SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;
        this.SetView(XN4DirectionSprite.SpriteView.Up);
        this.SetAnimation(0);
        this.bolts = new XNPool<Bolt>(1);
        this.shotSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387826887));
        // The collision box is a square whose side is one twentieth of the sprite width, offset
        // down by half the sprite height.
        this.SetCollisionBox(new Vector2(base.Width / 20f), new Vector2(0f, base.Height / 2f));
        this.PointDrops = 5;
    }

    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        // Every field that drives behaviour is reset here, so an enemy activated again starts
        // walking with 6 health, zeroed timers and no bolts left from before.
        base.Activate(screen, tile);
        this.speed = 0.1f;
        this.Health = 6;
        this.Play(true);
        this.isShooting = false;
        this.shootAnimationTimer = TimeSpan.Zero;
        this.isFleeing = false;
        this.fleeTimer = TimeSpan.Zero;
        this.bolts.Clear();
        this.shotTimer = TimeSpan.Zero;
    }

    public override void Update(TimeSpan elapsed)
    {
        base.Update(elapsed);
        // Behaviour runs only while the enemy is active and unpaused. Bolt ticking below sits
        // outside this check, so a bolt already fired keeps flying while its owner is paused or
        // not active.
        if (this.Kind == EffectSprite.EffectKind.Active && !this.IsPaused)
        {
            // The branches below test this distance in order: under 150 starts fleeing, 150 to 300
            // aims and shoots, and over 300 wanders. For example, at 180 the enemy stands and
            // shoots, and at 250 it also steps toward the hero.
            float distance = Vector2.Distance(Hero.Instance.Position, this.Position);
            if (this.isShooting)
            {
                this.shootAnimationTimer += elapsed;
                // The shoot pose holds for 0.3 s. During it there is no movement, fleeing or
                // shooting, and Move is skipped.
                if (this.shootAnimationTimer.TotalSeconds > 0.30000001192092896)
                {
                    this.SetAnimation(0);
                    this.isShooting = false;
                    this.shootAnimationTimer = TimeSpan.Zero;
                }
            }
            else if (this.isFleeing)
            {
                // The heading is the reverse of the direction to the hero, recomputed each frame.
                this.direction = -Hero.DirectionToPlayer(base.Position);
                this.Move(this.direction * (this.speed * 2f * (float)elapsed.Milliseconds));
                this.fleeTimer += elapsed;
                if (this.fleeTimer.TotalSeconds >= 1.5)
                {
                    // Every 1.5 s of fleeing it jumps to a random tile, with a puff of smoke at
                    // the old and new spots. If no tile comes back it stays put, and the timer
                    // still resets.
                    TileSprite tile = this.Owner.GetRandomTile();
                    if (tile != null)
                    {
                        this.Owner.SpawnSmoke(this.Position, new Vector2(base.Scale.X), Color.White);
                        this.Tile = tile;
                        // The landing point is offset by a random amount up to a third of the
                        // tile's width and height either side of its position, and Random.Next
                        // excludes the upper bound. A 90-wide tile gives an X offset from -30 to
                        // 29.
                        Vector2 offset = new Vector2((float)(XNMath.Random.Next(-tile.Width / 3, tile.Width / 3)), (float)(XNMath.Random.Next(-tile.Height / 3, tile.Height / 3)));
                        this.Position = tile.Position + offset;
                        this.Owner.SpawnSmoke(this.Position, new Vector2(base.Scale.X), Color.White);
                    }

                    this.fleeTimer = TimeSpan.Zero;
                }

                // Fleeing stops only once the hero is 300 or more away, well beyond the 150 that
                // started it, so the enemy does not flip between fleeing and shooting at one edge.
                if (distance >= 300f)
                {
                    this.isFleeing = false;
                    this.fleeTimer = TimeSpan.Zero;
                }
            }
            else if (distance <= 150f)
            {
                // Only the flag changes here; movement away starts on the next frame.
                this.isFleeing = true;
            }
            else
            {
                if (distance <= 300f && distance > 150f)
                {
                    this.direction = Hero.DirectionToPlayer(base.Position);
                    // It closes in only while 200 or more away, so between 150 and 200 it stands
                    // still and keeps shooting.
                    if (distance >= 200f)
                    {
                        this.Move(this.direction * (this.speed * (float)elapsed.Milliseconds));
                    }

                    this.shotTimer += elapsed;
                    if (this.shotTimer.TotalSeconds >= 1.0 && this.bolts.AvailableCount > 0)
                    {
                        // The bolt starts at the enemy's position along the current aim at speed
                        // 0.15. The firing pose that follows holds the enemy for 0.3 s.
                        this.bolts.Get().Item.Start(this, this.Owner, this.Tile, this.Position, this.direction, 0.15f);
                        this.shotTimer = TimeSpan.Zero;
                        this.isShooting = true;
                        this.SetAnimation(1);
                        XNSound.Play(this.shotSound, 0.5f, 0.5f, base.Position, this.Owner.GetPlayer().Position);
                    }
                }
                else if (distance > 300f)
                {
                    this.Wander(elapsed);
                }
            }
        }

        // Completed bolts are flagged during the loop and returned afterwards, so the active list
        // does not change while it is being enumerated.
        foreach (XNPool<Bolt>.Node current in this.bolts.ActiveNodes)
        {
            current.Item.Tick(elapsed);
            if (current.Item.IsComplete)
            {
                this.bolts.FlagForReturn(current);
            }
        }

        this.bolts.ReturnAllFlagged();
    }

    /// <summary>
    /// While the firing pose is held, this float overload does nothing, so no movement goes through
    /// it.
    /// </summary>
    protected override void Move(float amount)
    {
        if (!this.isShooting)
        {
            base.Move(amount);
        }
    }

    public override void ActivateMode(AttackType attackType, bool value)
    {
        base.ActivateMode(attackType, value);
        // When a mode is on after the change, any firing pose is cancelled and the walk animation
        // is restored.
        if (this.HasMode)
        {
            this.isShooting = false;
            this.SetAnimation(0);
        }
    }

    public override DamageResult TakeHit(int damage, Vector2 direction, float force)
    {
        if (damage > 0)
        {
            // Only hits with positive damage play the hurt sound. The returned instance is kept in
            // the field and passed back on the next call.
            this.hurtSound = XNSound.PlayIfFinished(this.hurtSound, StringResolver.ResolveString(-387835823), 1f, XNMath.RandomBetween(0.1f, 0.2f), base.Position, this.Owner.GetPlayer().Position);
        }

        return base.TakeHit(damage, direction, force);
    }

    public override void Draw(TimeSpan elapsed, SpriteBatch spriteBatch)
    {
        // Bolts are rendered after the enemy itself, each taken from the pool's live list.
        base.Draw(elapsed, spriteBatch);
        foreach (XNPool<Bolt>.Node current in this.bolts.ActiveNodes)
        {
            current.Item.Render(spriteBatch);
        }
    }
}
