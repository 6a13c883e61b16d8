/*
 * Runs a melee enemy that starts with a red glow and stays in place while it lasts. It then
 * charges the hero along a slowly curving line and hurts whatever it touches. Hits only land when
 * they come against its facing; others are blocked with no damage. A landed hit ends the current
 * charge, so Update re-aims and restarts from zero speed. The killing hit makes TakeHit throw a
 * hammer sprite, which Update slides and spins across tiles while the enemy is dying and Draw
 * shows in that state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;
using System;

public sealed class SpinnerEnemy2 : EffectSprite
{
    /// <summary>
    /// Current charge speed per millisecond of frame time. It climbs by 0.2 per second up to
    /// maxSpeed; with a maxSpeed of 0.2, a charge from zero peaks after one second.
    /// </summary>
    private float speed;

    /// <summary>
    /// Picked at random between 0.15 and 0.25 on each activation, so top charge speeds differ
    /// between enemies.
    /// </summary>
    private float maxSpeed;

    /// <summary>
    /// Share of the gap between the charge heading and the hero's direction that is closed on each
    /// update.
    /// </summary>
    private float turnRate;

    private TimeSpan idleTime;

    /// <summary>
    /// Sprite thrown on death; it is drawn only while the enemy is dying.
    /// </summary>
    private XNSprite hammer;

    private Vector2 hammerPosition;

    private Vector2 hammerDirection;

    /// <summary>
    /// Starts at the killing hit's force and drops by 0.1 per millisecond of frame time, and the
    /// hammer stops once it reaches zero. A force of 8 with 16 ms frames runs out after about five
    /// updates.
    /// </summary>
    private float hammerSpeed;

    /// <summary>
    /// Set when the hammer's speed runs out; from then on the hammer stays where it stopped.
    /// </summary>
    private bool hammerLanded;

    private TileSprite hammerTile;

    private SoundEffectInstance hurtSound;

    private SoundEffectInstance blockSound;

    private Vector2 moveDirection;

    /// <summary>
    /// False until the glow ends, and again after each landed hit. When Update finds this false
    /// with no glow, it re-aims and zeroes the speed.
    /// </summary>
    private bool isCharging;

    public SpinnerEnemy2() : base()
    {
        // Each view has a single looping animation at 0.05 s per frame. Left and Right share a
        // sheet, with Right mirrored below.
        this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387818882)), new Vector2(41f, 48f), StringResolver.ResolveString(-387826395), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387818916)), new Vector2(49f, 49f), StringResolver.ResolveString(-387826371), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387818830)), new Vector2(43f, 46f), StringResolver.ResolveString(-387826379), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387818916)), new Vector2(49f, 49f), StringResolver.ResolveString(-387826419), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.GetAnimation(XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
        this.hammer = new XNSprite(Content.Load<Texture2D>(StringResolver.ResolveString(-387818861)));
        this.hammer.Scale = new Vector2(1.5f);
        this.hammer.SortLevel = 7;
        // Both the enemy and its hammer are drawn at 1.5 times their size.
        this.Scale = new Vector2(1.5f);
        this.SetView(XN4DirectionSprite.SpriteView.Up);
        this.SetAnimation(0);
        this.PointDrops = 15;
    }

    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);
        this.Health = 9;
        // While the glow lasts, Move does nothing, so the enemy holds its position until HasGlow
        // turns false.
        this.SetGlow(Color.Red, 0.4f, 1.2f, 2f, 6f, true);
        this.hammerLanded = false;
        this.Play(true);
        // These four attack types are excluded from this enemy's modes.
        this.Modes.SetExcluded(new AttackType[] { AttackType.Blasted, AttackType.Slowed, AttackType.Marked, AttackType.Stunned });
        this.idleTime = TimeSpan.Zero;
        this.moveDirection = Hero.DirectionToPlayer(base.Position);
        this.speed = 0f;
        this.maxSpeed = XNMath.RandomBetween(0.15f, 0.25f);
        this.turnRate = 0.009f;
        this.SetCollisionBox(new Vector2(base.Width / 20f), new Vector2(0f, base.Height / 2f));
    }

    public override void Update(TimeSpan elapsed)
    {
        base.Update(elapsed);
        if (this.Kind == EffectSprite.EffectKind.Active && !this.IsPaused)
        {
            // Speed ramps on every active update, including during the glow. Charge start zeroes
            // it, though, so each charge accelerates from rest.
            this.speed = MathHelper.Min(this.speed + (float)elapsed.TotalSeconds * 0.2f, this.maxSpeed);
            // Starting a charge: aim straight at the hero, drop to zero speed and return without
            // moving this frame.
            if (!this.HasGlow && !this.isCharging)
            {
                this.moveDirection = Hero.DirectionToPlayer(base.Position);
                this.speed = 0f;
                this.isCharging = true;
                return;
            }

            Vector2 target = Hero.DirectionToPlayer(base.Position);
            // Movement uses the heading from before this frame's steering.
            this.Move(this.moveDirection * (this.speed * elapsed.Milliseconds));
            // Steering closes 0.9% of the gap to the hero's current direction on each update, so
            // the charge bends slowly. For example, heading (1, 0) and target (0, 1) give (0.991,
            // 0.009) after one update.
            this.moveDirection += (target - this.moveDirection) * this.turnRate;
            return;
        }
        else
        {
            // Runs only in the dying state and only until the hammer lands; otherwise an inactive
            // update does nothing.
            if (this.Kind == EffectSprite.EffectKind.Dying && !this.hammerLanded)
            {
                // The hammer carries its own tile through MoveWithCollision, starting from the tile
                // this enemy was on at the throw.
                this.Owner.MoveWithCollision(ref this.hammerTile, ref this.hammerPosition, ref this.hammerDirection, this.hammerSpeed);
                // The spin slows along with the speed, turning by a tenth of the speed per update.
                this.hammer.Rotation += this.hammerSpeed * 0.1f;
                this.hammer.Position = this.hammerPosition;
                this.hammerSpeed -= 0.1f * elapsed.Milliseconds;
                if (this.hammerSpeed <= 0f)
                {
                    this.hammerLanded = true;
                }
            }

            return;
        }
    }

    /// <summary>
    /// Each collision kind checks overlap against BaseRectangle before dealing damage.
    /// </summary>
    protected override void HandleEvent(CollisionKind kind)
    {
        base.HandleEvent(kind);
        if (kind == CollisionKind.Player)
        {
            // A living hero that overlaps the base rectangle takes 2 damage, pushed away from this
            // enemy.
            if (Hero.Instance.State != Hero.PlayerState.Dead)
            {
                RectangleF rect = this.BaseRectangle();
                if (rect.Intersects(Hero.Instance.BaseRectangle()))
                {
                    Hero.Instance.TakeHit(2, XNMath.GetDirection(this.Position, Hero.Instance.Position), true);
                    return;
                }
            }
        }
        else if (kind == CollisionKind.Container)
        {
            // Every intact explosive container that overlaps takes 10 damage. Unlike the player
            // and chest cases, the loop keeps going, so several can be hit at once.
            foreach (XNPool<ExplosiveContainer>.Node current in this.Owner.explosiveContainers.ActiveNodes)
            {
                ExplosiveContainer container = current.Item;
                if (container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED)
                {
                    RectangleF rect = this.BaseRectangle();
                    if (rect.Intersects(container.BaseRectangle()))
                    {
                        container.TakeHit(10, XNMath.GetDirection(this.Position, container.Position), false);
                    }
                }
            }
        }
        else if (kind == CollisionKind.Boss)
        {
            // The chest takes 10 damage only while its state is Initalise and it overlaps.
            if (this.Owner.chest.State == Chest.ChestState.Initalise)
            {
                RectangleF rect = this.BaseRectangle();
                if (rect.Intersects(this.Owner.chest.BaseRectangle()))
                {
                    this.Owner.chest.Hit(10, XNMath.GetDirection(this.Position, this.Owner.chest.Position));
                    return;
                }
            }
        }
        else if (kind == CollisionKind.Enemy)
        {
            // Every other active effect that is not dying and overlaps takes 1 damage with zero
            // force.
            for (int i = 0; i < EffectSprite.ActiveEffects.Count; i++)
            {
                EffectSprite other = EffectSprite.ActiveEffects[i];
                if (other != this)
                {
                    if (other.Kind != EffectSprite.EffectKind.Dying)
                    {
                        RectangleF rect = this.BaseRectangle();
                        if (rect.Intersects(other.BaseRectangle()))
                        {
                            other.TakeHit(1, XNMath.GetDirection(this.Position, other.Position), 0f);
                        }
                    }
                }
            }
        }
    }

    public override DamageResult TakeHit(int damage, Vector2 direction, float force)
    {
        DamageResult result = DamageResult.None;
        // A hit counts only when its direction points against the current view: Up needs positive
        // Y, Down negative Y, Right negative X and Left positive X. Facing Right, a hit with
        // direction (-1, 0) lands and (1, 0) is blocked. Any other view leaves None and falls into
        // the blocked branch.
        switch (this.View)
        {
            case XN4DirectionSprite.SpriteView.Up:
                if (direction.Y > 0f)
                {
                    result = DamageResult.Hit;
                }

                break;
            case XN4DirectionSprite.SpriteView.Down:
                if (direction.Y < 0f)
                {
                    result = DamageResult.Hit;
                }

                break;
            case XN4DirectionSprite.SpriteView.Right:
                if (direction.X < 0f)
                {
                    result = DamageResult.Hit;
                }

                break;
            case XN4DirectionSprite.SpriteView.Left:
                if (direction.X > 0f)
                {
                    result = DamageResult.Hit;
                }

                break;
        }

        if (result == DamageResult.Hit)
        {
            // A landed hit passes on the full damage with three quarters of the force. It also
            // clears isCharging, so the next update re-aims and restarts the charge from rest.
            base.TakeHit(damage, direction, force * 0.75f);
            this.isCharging = false;
        }
        else
        {
            // A blocked hit still goes to the base, with zero damage and the same reduced force,
            // and is reported as Blocked.
            base.TakeHit(0, direction, force * 0.75f);
            result = DamageResult.Blocked;
        }

        // This is checked after base.TakeHit, so the killing hit itself throws the hammer along
        // its own direction.
        if (this.Kind == EffectSprite.EffectKind.Dying)
        {
            this.ThrowHammer(direction, force);
        }

        // Sounds play only for positive damage: a hurt sound for landed hits and a low-pitched
        // block sound otherwise.
        if (damage > 0)
        {
            if (result == DamageResult.Hit)
            {
                this.hurtSound = XNSound.PlayIfFinished(this.hurtSound, StringResolver.ResolveString(-387835823), 1f, XNMath.RandomBetween(-0.1f, -0.2f), base.Position, this.Owner.GetPlayer().Position);
            }
            else
            {
                this.blockSound = XNSound.PlayIfFinished(this.blockSound, StringResolver.ResolveString(-387827943), 1f, -1f, base.Position, this.Owner.GetPlayer().Position);
            }
        }

        return result;
    }

    protected override void Move(float amount)
    {
        if (!this.HasGlow)
        {
            base.Move(amount);
        }
    }

    private void ThrowHammer(Vector2 direction, float force)
    {
        // The throw angle is picked at random within 1 either side of the hit direction's angle.
        float directionAngle = XNMath.AngleFromDirection(direction);
        float angleMin = directionAngle - 1f;
        float angleMax = directionAngle + 1f;
        this.hammerDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(angleMin, angleMax));
        this.hammerSpeed = force;
        // The hammer starts from this enemy's tile and position, and MoveWithCollision tracks it
        // from there.
        this.hammerTile = this.Tile;
        this.hammerPosition = this.Position;
        this.hammer.Position = this.hammerPosition;
    }

    public override void Draw(TimeSpan elapsed, SpriteBatch spriteBatch)
    {
        base.Draw(elapsed, spriteBatch);
        if (this.Kind == EffectSprite.EffectKind.Dying)
        {
            this.hammer.Draw(spriteBatch);
        }
    }

    /// <summary>
    /// A fixed 50 by 36 rectangle, centred on X and extending down from the position; HandleEvent
    /// uses it for every overlap test.
    /// </summary>
    public override RectangleF BaseRectangle()
    {
        return new RectangleF(this.Position.X - 25f, this.Position.Y, 50f, 36f);
    }
}
