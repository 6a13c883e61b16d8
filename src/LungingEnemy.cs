/*
 * Drives a shield-bearing melee enemy with walk (0), bash (1) and taunt (2) animations. Update
 * chases the hero inside 300 units and starts a bash inside 50 or, through HandleEvent, on
 * contact. The bash strikes with ShieldBash when its animation finishes, lunges briefly along
 * lungeDirection, then recovers. TakeHit compares the hit direction with the facing View to decide
 * between a full hit and a block, and a block may start a 0.5 s taunt or a slower counter-bash
 * aimed back along the hit. The methods share the flags and timers below.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Core;
#endregion
public sealed class LungingEnemy : EffectSprite {
    /// <summary>
    /// Lunge step per millisecond; Activate sets it to 1.0, ten times the walking step.
    /// </summary>
    float attackMove;
    /// <summary>
    /// Walking step per millisecond; Activate sets it to 0.1.
    /// </summary>
    float moveRate;
    /// <summary>
    /// Lunge direction. It is set toward the hero when the chase starts a bash, or opposite the
    /// incoming hit for a counter; a bash started by contact keeps its last value.
    /// </summary>
    Vector2 lungeDirection;
    /// <summary>
    /// True from the start of a bash until its recovery ends; TakeHit passes every hit straight to
    /// the base while it is set.
    /// </summary>
    bool armUp;
    /// <summary>
    /// Splits a bash into two phases: false until the bash animation finishes and ShieldBash runs,
    /// then true through the recovery. This makes ShieldBash run once per bash.
    /// </summary>
    bool canTaunt;
    /// <summary>
    /// True during the 0.5 s taunt that a blocked hit can start.
    /// </summary>
    bool taunted;
    /// <summary>
    /// Marks a counter-bash started by a block. A counter uses 0.5 s frames, plays the taunt sound
    /// on the strike, recovers for 1 s and lunges within 0.1 s; a normal bash recovers for 0.2 s
    /// and lunges within 0.01 s.
    /// </summary>
    bool blockFree;
    /// <summary>
    /// Idle time since the last TakeHit; it grows only in the walking branch, and a contact bash
    /// needs more than 0.5 s.
    /// </summary>
    TimeSpan attackTime;
    TimeSpan tauntTime;
    /// <summary>
    /// Timer with two uses. During a bash it measures time since the strike, for the lunge window
    /// and the recovery. While the enemy walks it keeps growing, and TakeHit always starts a taunt
    /// while it is under 2 s.
    /// </summary>
    TimeSpan blockFreTime;
    SoundEffect clank;
    SoundEffect attackTaunt;
    SoundEffectInstance shielding;
    SoundEffectInstance growling;
    /// <summary>
    /// Chooses one of two texture sets with even odds. Both sets use the same frame sizes,
    /// animation names and timings. In each set, walk uses 0.1 s frames, while bash and taunt use
    /// 0.5 s frames and pass false as an extra argument; the Left view of each animation is
    /// flipped.
    /// </summary>
    public LungingEnemy() {
        if(XNMath.Random.Next(2) == 1) {
            this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835366)), new Vector2(37, 52), StringResolver.ResolveString(-387826395), 0.1f, XNAnimationFrameDirection.Forward));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835266)), new Vector2(40, 51), StringResolver.ResolveString(-387826371), 0.1f, XNAnimationFrameDirection.Forward));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835310)), new Vector2(35, 49), StringResolver.ResolveString(-387826379), 0.1f, XNAnimationFrameDirection.Forward));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835266)), new Vector2(40, 51), StringResolver.ResolveString(-387826419), 0.1f, XNAnimationFrameDirection.Forward));
            this.GetAnimation(XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;

            this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835215)), new Vector2(44, 80), StringResolver.ResolveString(-387826459), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835153)), new Vector2(74, 49), StringResolver.ResolveString(-387826446), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835195)), new Vector2(40, 74), StringResolver.ResolveString(-387826485), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835153)), new Vector2(74, 49), StringResolver.ResolveString(-387826496), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.GetAnimation(XN4DirectionSprite.SpriteView.Left, 1).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;

            this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835086)), new Vector2(37, 50), StringResolver.ResolveString(-387831928), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835029)), new Vector2(40, 49), StringResolver.ResolveString(-387831835), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835072)), new Vector2(35, 47), StringResolver.ResolveString(-387831855), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835029)), new Vector2(40, 49), StringResolver.ResolveString(-387835858), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.GetAnimation(XN4DirectionSprite.SpriteView.Left, 2).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
        } else {
            this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834952)), new Vector2(37, 52), StringResolver.ResolveString(-387826395), 0.1f, XNAnimationFrameDirection.Forward));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834979)), new Vector2(40, 51), StringResolver.ResolveString(-387826371), 0.1f, XNAnimationFrameDirection.Forward));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834890)), new Vector2(35, 49), StringResolver.ResolveString(-387826379), 0.1f, XNAnimationFrameDirection.Forward));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834979)), new Vector2(40, 51), StringResolver.ResolveString(-387826419), 0.1f, XNAnimationFrameDirection.Forward));
            this.GetAnimation(XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;

            this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834838)), new Vector2(44, 80), StringResolver.ResolveString(-387826459), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834879)), new Vector2(74, 49), StringResolver.ResolveString(-387826446), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834756)), new Vector2(40, 74), StringResolver.ResolveString(-387826485), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834879)), new Vector2(74, 49), StringResolver.ResolveString(-387826496), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.GetAnimation(XN4DirectionSprite.SpriteView.Left, 1).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;

            this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834710)), new Vector2(37, 50), StringResolver.ResolveString(-387831928), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834752)), new Vector2(40, 49), StringResolver.ResolveString(-387831835), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834626)), new Vector2(35, 47), StringResolver.ResolveString(-387831855), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387834752)), new Vector2(40, 49), StringResolver.ResolveString(-387835858), 0.5f, XNAnimationFrameDirection.Forward, false));
            this.GetAnimation(XN4DirectionSprite.SpriteView.Left, 2).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
        }
        this.Scale = new Vector2(1.3f);
        this.SetView(XN4DirectionSprite.SpriteView.Up);
        this.SetAnimation(0);
        clank = EffectSprite.Content.Load<SoundEffect>(StringResolver.ResolveString(-387835903));
        attackTaunt = EffectSprite.Content.Load<SoundEffect>(StringResolver.ResolveString(-387835796));
        this.SetCollisionBox(new Vector2(Width / 20f), new Vector2(0, 32));
        PointDrops = 5;
    }
    /// <summary>
    /// Resets a reused instance to walking: 9 health, step rates, all timers at zero and no bash,
    /// taunt or counter pending.
    /// </summary>
    public override void Activate(GameplayScreen screen, TileSprite tile) {
        base.Activate(screen, tile);
        attackMove = 1f;
        moveRate = 0.1f;
        Health = 9;
        Play(true);
        attackTime = TimeSpan.Zero;
        tauntTime = TimeSpan.Zero;
        blockFreTime = TimeSpan.Zero;
        armUp = false;
        taunted = false;
        canTaunt = false;
        blockFree = false;
    }
    public override void Update(TimeSpan time) {
        base.Update(time);
        if(Kind == EffectKind.Active && !IsPaused) {
            // Play taunt animation
            if(taunted) {
                tauntTime += time;
                // A taunt lasts 0.5 s. Since Move is suppressed while taunted, the enemy
                // stands still for that time.
                if(tauntTime.TotalSeconds > 0.5) {
                    // When the taunt ends, the walk animation comes back. A counter flag still set
                    // at that point is cleared, and the frame ends.
                    tauntTime = TimeSpan.Zero;
                    taunted = false;
                    this.SetAnimation(0);
                    if(blockFree) {
                        blockFree = false;
                        return;
                    }
                }
            } else if(armUp) {
                float secTime;
                if(!canTaunt) {
                    if(AnimationController.IsFinished) {
                        ShieldBash();
                        canTaunt = true;
                        blockFreTime = TimeSpan.Zero;
                        if(blockFree) XNSound.Play(attackTaunt, 1f, 0, Position, Owner.GetPlayer().Position);
                        else XNSound.Play(clank, 1f, -1, Position, Owner.GetPlayer().Position);
                    }
                }
                else {
                    blockFreTime += time;
                    secTime = blockFree ? 1 : 0.2f;
                    if(blockFreTime.TotalSeconds > secTime) {
                        this.SetAnimation(0);
                        armUp = false;
                        canTaunt = false;
                        blockFree = false;
                        blockFreTime = TimeSpan.Zero;
                    }
                }
                // The lunge moves only just after the strike. Example at 16 ms frames: a normal
                // bash moves on the strike frame only (blockFreTime 0, then 0.016 ≥ 0.01); a
                // counter moves on 7 frames (0 to 0.096), each step 1.0 * 16 = 16 units.
                secTime = blockFree ? 0.1f : 0.01f;
                if(AnimationController.IsFinished && blockFreTime.TotalSeconds < secTime)
                    this.Move(lungeDirection * (attackMove * time.Milliseconds));
            }
            else {
                float distance = Microsoft.Xna.Framework.Vector2.Distance(Hero.Instance.Position, Position);
                // The enemy chases within 300 units and starts a bash inside 50. Farther away, it
                // wanders through Wander.
                if(distance < 300) {
                    lungeDirection = Hero.DirectionToPlayer(this.Position);
                    this.Move(lungeDirection * (moveRate * time.Milliseconds));
                    // Inside 50 units a bash starts with 0.1 s frames, and lungeDirection keeps
                    // this frame's chase direction.
                    if(distance < 50) {
                        this.SetAnimation(1);
                        this.CurrentAnimation.FrameTime = 0.1f;
                        blockFreTime = TimeSpan.Zero;
                        armUp = true;
                    }
                } else Wander(time);
                // Both timers grow on every walking frame, so blockFreTime measures time since the
                // last bash started or ended, and attackTime measures time since the last hit.
                blockFreTime += time;
                attackTime += time;
            }
        }
    }
    /// <summary>
    /// Suppresses this overload, which takes elapsed seconds, while the enemy bashes or taunts; the
    /// steps in Update pass a vector and so use a different overload.
    /// </summary>
    protected override void Move(float seconds) {
        if(!armUp && !taunted) base.Move(seconds);
    }
    public override void ActivateMode(AttackType type, bool lasting) {
        base.ActivateMode(type, lasting);
        // A target change while active cancels any bash or taunt and goes back to walking; the
        // recovery and counter flags go too, so the next bash strikes with its own timing.
        if(HasMode) {
            armUp = false;
            canTaunt = false;
            blockFree = false;
            taunted = false;
            this.SetAnimation(0);
        }
    }
    protected override void HandleEvent(CollisionKind kind) {
        base.HandleEvent(kind);
        // Only hero, enemy and wall contact get extra handling; other kinds are left to the base.
        switch(kind) {
            case CollisionKind.Player:
            case CollisionKind.Enemy:
            case CollisionKind.Wall:
            if(!armUp && !taunted) {
                // The enemy answers hero, enemy or wall contact with a fast bash, but only when
                // idle and after 0.5 s without any TakeHit call.
                if(attackTime.TotalSeconds > 0.5) {
                    // A contact bash does not update lungeDirection, so the lunge follows the last
                    // chase direction or the last counter direction.
                    this.SetAnimation(1);
                    this.CurrentAnimation.FrameTime = 0.1f;
                    blockFreTime = TimeSpan.Zero;
                    armUp = true;
                }
            }
            break;
        }
    }
    /// <summary>
    /// Returns the base result when the shield is bypassed; otherwise it returns Hit or Blocked
    /// from the shield check below.
    /// </summary>
    public override DamageResult TakeHit(int damage, Vector2 direction, float knockback) {
        DamageResult result = DamageResult.Blocked;
        bool startCounter = false;
        // The shield is bypassed on a one-in-four roll, during a bash, for damage of 10 or more,
        // or for a zero-damage hit.
        if(XNMath.Random.Next(4) == 1 || armUp || damage >= 10 || damage == 0) {
            result = base.TakeHit(damage, direction, knockback);
        } else {
            // Determine direction of shield
            switch(View) {
            case XN4DirectionSprite.SpriteView.Up:
                if(direction.Y > 0) result = DamageResult.Hit;
                break;
            case XN4DirectionSprite.SpriteView.Down:
                if(direction.Y < 0) result = DamageResult.Hit;
                break;
            case XN4DirectionSprite.SpriteView.Left:
                if(direction.X < 0) result = DamageResult.Hit;
                break;
            case XN4DirectionSprite.SpriteView.Right:
                if(direction.X > 0) result = DamageResult.Hit;
                break;
            }
            
            if(result == DamageResult.Hit) {
                // A hit that gets through deals full damage. The base result is discarded, and Hit
                // is returned.
                base.TakeHit(damage, direction, knockback);
            } else {
                // A block during a taunt deals no damage and gives half knockback and the growl,
                // without restarting the taunt timer.
                if(taunted) {
                    base.TakeHit(0, direction, knockback * 0.5f);
                    growling = XNSound.PlayIfFinished(growling, StringResolver.ResolveString(-387835840), 1, 0, Position, Owner.GetPlayer().Position);
                }
                else if(XNMath.Random.Next(2) == 0 || blockFreTime.TotalSeconds < 2) {
                    this.SetAnimation(2);
                    taunted = true;
                    tauntTime = TimeSpan.Zero;
                    base.TakeHit(0, direction, knockback * 0.5f);
                    growling = XNSound.PlayIfFinished(growling, StringResolver.ResolveString(-387835840), 1, 0, Position, Owner.GetPlayer().Position);
                }
                else {
                    base.TakeHit(0, direction, knockback);
                    startCounter = true;
                }
                result = DamageResult.Blocked;
            }
        }
        // A counter starts a slower bash with 0.5 s frames and blockFree set, aimed opposite to
        // the direction of the blocked hit.
        if(startCounter) {
            armUp = true;
            blockFree = true;
            this.SetAnimation(1);
            this.CurrentAnimation.FrameTime = 0.5f;
            lungeDirection = -direction;
            blockFreTime = TimeSpan.Zero;
        }
        // This sound plays only for damaging hits that got through; PlayIfFinished's returned
        // instance is stored for the next call.
        if(result == DamageResult.Hit && damage > 0)
            shielding = XNSound.PlayIfFinished(shielding, StringResolver.ResolveString(-387835823), 1, XNMath.RandomBetween(0.1f, 0.2f), Position, Owner.GetPlayer().Position);
        // Every call, blocked or not, restarts the 0.5 s cooldown for contact bashes.
        attackTime = TimeSpan.Zero;
        return result;
    }
    /// <summary>
    /// Builds a circle of radius 20 whose centre is 50 units from Position on the axis chosen by
    /// View, then strikes what it overlaps. The hero takes 2 unless Dead, each active container
    /// still NOT_DESTROYED takes 1, and the chest takes 1 while in its Initalise state.
    /// </summary>
    void ShieldBash() {
        Circle area = new Circle();
        switch(View) {
            case XN4DirectionSprite.SpriteView.Down:
                area = new Core.Circle(new Vector2(Position.X, Position.Y - 50), 20);
            break;
            case XN4DirectionSprite.SpriteView.Right:
            area = new Core.Circle(new Vector2(Position.X + 50, Position.Y), 20);
            break;
            case XN4DirectionSprite.SpriteView.Up:
            area = new Core.Circle(new Vector2(Position.X, Position.Y + 50), 20);
            break;
            case XN4DirectionSprite.SpriteView.Left:
            area = new Core.Circle(new Vector2(Position.X - 50, Position.Y), 20);
            break;
        }
        // Check hero
        if(Hero.Instance.State != Hero.PlayerState.Dead &&
            XNMath.CirclesIntersect(Hero.Instance.GetPickupCircle(), area)) {
                Hero.Instance.TakeHit(2, 
                    XNMath.GetDirection(Position, Hero.Instance.Position), true);
        }
        // Check containers
        foreach(XNPool<ExplosiveContainer>.Node node in Owner.explosiveContainers.ActiveNodes) {
            ExplosiveContainer container = node.Item;
            if(container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(
                container.BoundingCircle(), area)) container.TakeHit(1, XNMath.GetDirection(
                Position, container.Position), false);
        }
        // Check defending
        if(Owner.hasChest && Owner.chest.State == Chest.ChestState.Initalise 
            && XNMath.CirclesIntersect(Owner.chest.BoundingCircle(), area))
                Owner.chest.Hit(1, XNMath.GetDirection(Position, 
                    Owner.chest.Position));
        // Check enemies
        for(int i = 0; i < ActiveEffects.Count; i++) {
            EffectSprite e = ActiveEffects[i];
            // Any other effect that is not Dying is struck, whether or not it is Active. It takes
            // 1 damage with knockback speed 10.
            if(e != this && e.Kind != EffectKind.Dying && XNMath.CirclesIntersect(e.BoundingCircle(), area)) {
                e.TakeHit(1, XNMath.GetDirection(Position, e.Position), 10);
            }
        }
    }
    /// <summary>
    /// A fixed 36 by 30 rectangle, centred horizontally on Position and spanning Position.Y to
    /// Position.Y + 30, whatever the Scale or current frame.
    /// </summary>
    public override RectangleF BaseRectangle() {
        return new RectangleF(Position.X - 18, Position.Y, 36, 30);
    }
}
