using System;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

/// <summary>
/// ChaseEnemy is a type of enemy that walks toward the player when close.
/// She also has offensive and defensive stances.
/// </summary>
public sealed class ChaseEnemy : EffectSprite
{
    float startSpeed, speed;
    Vector2 velocity;

    bool attacking;
    bool lunging;
    bool lungeCooldown;
    bool lungingBack;
    bool charging;
    TimeSpan attackCooldown, attackTime;
    TimeSpan startLungeTime;
    TimeSpan chargeTime;

    SoundEffect lungeHitSound, lungeSound;

    SoundEffectInstance breathingSound, growlSound;

    /// <summary>
    /// Initializes a new instance of the <c>ChaseEnemy</c> class.
    /// </summary>
    public ChaseEnemy()
    {
        // Setup animations
        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/stillAnim"), new Vector2(37, 52), "idle", 0.1f, XNAnimationFrameDirection.Forward, true));
        // Each block of four AddAnimation calls adds one animation per view, and block order gives
        // the index SetAnimation takes: 0 walking, 1 lunge wind-up, 2 attack stance, 3 charge.
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/bushAnim"), new Vector2(40, 51), "idle", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/rewindAnim"), new Vector2(35, 49), "idle", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/bushAnim"), new Vector2(40, 51), "attack", 0.1f, XNAnimationFrameDirection.Forward, true));
        // Left reuses the Right texture and is drawn mirrored; the same holds for each later
        // block.
        GetAnimation(XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/ramEndAnim"), new Vector2(44, 80), "idle", 0.5f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/ramHorAnim"), new Vector2(74, 49), "idle", 0.5f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/ramEndAnim"), new Vector2(40, 74), "idle", 0.5f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/ramHorAnim"), new Vector2(74, 49), "attack", 0.5f, XNAnimationFrameDirection.Forward, false));
        GetAnimation(XN4DirectionSprite.SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/idleAnim"), new Vector2(37, 50), "idle", 0.5f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/idleHorAnim"), new Vector2(40, 49), "idle", 0.5f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/idleAnim"), new Vector2(35, 47), "idle", 0.5f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/idleHorAnim"), new Vector2(40, 49), "attack", 0.5f, XNAnimationFrameDirection.Forward, false));
        GetAnimation(XN4DirectionSprite.SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/ramStillAnim"), new Vector2(67, 76), "idle", 0.06f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/ramStillAnim"), new Vector2(67, 76), "idle", 0.06f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/ramStillAnim"), new Vector2(67, 76), "idle", 0.06f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Graphics/EnemyPlantA/ramStillAnim"), new Vector2(67, 76), "attack", 0.06f, XNAnimationFrameDirection.Forward, true));
        GetAnimation(XN4DirectionSprite.SpriteView.Left, 3).SpriteEffect = SpriteEffects.FlipHorizontally;

        Scale = new Vector2(1.3f);
        SetView(XN4DirectionSprite.SpriteView.Down);
        SetAnimation(0);

        // Load sounds
        lungeHitSound = Content.Load<SoundEffect>("Audio/Effects/lungeHit");
        lungeSound = Content.Load<SoundEffect>("Audio/Effects/lunge");

        // Modify hit zone to be smaller and lower on the sprite.
        SetCollisionBox(new Vector2(Width / 20f), new Vector2(0, 32));

        PointDrops = 10;
    }

    /// <summary>
    /// Sets the default vaules.
    /// </summary>
    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);

        // Setup movement
        startSpeed = 0.1f;
        // Lunge speed is 1 unit per ms, ten times the walk speed.
        speed = 1;

        Health = 18;

        // Begin
        Play(true);

        // Clear timers
        attackCooldown = attackTime = TimeSpan.Zero;
        // Timers and flags are cleared so a reactivated sprite starts idle with no state carried
        // over.
        startLungeTime = TimeSpan.Zero;
        chargeTime = TimeSpan.Zero;

        // Clear flags
        attacking = false;
        lunging = false;
        lungeCooldown = false;
        lungingBack = false;
        charging = false;
    }

    /// <summary>
    /// Handles updating and moving this sprite everyframe.
    /// </summary>
    /// <param name="elapsedTime">Amount of time since the last frame.</param>
    public override void OnUpdate(TimeSpan elapsedTime)
    {
        base.OnUpdate(elapsedTime);

        // The state branches are exclusive and checked in this order, so only one advances per
        // frame.
        if (Kind == EffectKind.Active && !IsPaused)
        {
            // Handle attacking
            if (attacking)
            {
                attackTime += elapsedTime;
                // The stance lasts just over 0.5 s, then returns to walking and clears any
                // leftover lungingBack.
                if (attackTime.TotalSeconds > 0.5)
                {
                    attackTime = TimeSpan.Zero;
                    attacking = false;
                    SetAnimation(0);

                    if (lungingBack)
                    {
                        lungingBack = false;
                    }
                }
            }
            // Handle lunging
            else if (lunging)
            {
                float lungeCooldownTimer;

                // Check if we need to start the lunge
                if (!lungeCooldown)
                {
                    // The strike waits for the non-looping wind-up animation to finish, so its
                    // frame time (0.1 s forward, 0.5 s back) sets the delay before the hit.
                    // Setting lungeCooldown right after limits each lunge to one strike.
                    if (AnimationController.IsFinished)
                    {
                        Lunge();
                        lungeCooldown = true;
                        startLungeTime = TimeSpan.Zero;

                        if (lungingBack)
                        {
                            XNSound.Play(lungeSound, 1, 0, Position, Owner.GetPlayer().Position);
                        }
                        else
                        {
                            XNSound.Play(lungeHitSound, 1, -1, Position, Owner.GetPlayer().Position);
                        }
                    }
                }
                else
                {
                    // After the strike, the lunge holds for 1.0 s when lunging back and 0.2 s
                    // forward before returning to walking.
                    lungeCooldownTimer = lungingBack ? 1.0f : 0.2f;
                    startLungeTime += elapsedTime;

                    if (startLungeTime.TotalSeconds > lungeCooldownTimer)
                    {
                        SetAnimation(0);
                        lunging = false;
                        lungeCooldown = false;
                        lungingBack = false;
                        startLungeTime = TimeSpan.Zero;
                    }
                }

                // Lunge at player
                lungeCooldownTimer = lungingBack ? 0.1f : 0.01f;
                // Forward lunges move only while the timer is under 0.01 s. The timer was zeroed
                // on the strike frame and grows by a whole frame on the next update, so at frame
                // times of 10 ms or more only the strike frame moves. Lunging back keeps moving
                // for 0.1 s. At speed 1 and a 16 ms frame, each moving frame covers 16 units.
                if (AnimationController.IsFinished && startLungeTime.TotalSeconds < lungeCooldownTimer)
                {
                    Move(velocity * (speed * elapsedTime.Milliseconds));
                }
            }
            // Handle charging
            else if (charging)
            {
                // Attack the player
                Move((velocity * startSpeed * 2) * elapsedTime.Milliseconds);
                // Called every frame of the charge, so anything inside the 40-unit circle is hit
                // again on each frame.
                RamAttack();

                // Break out of charging
                chargeTime += elapsedTime;
                // The charge moves at twice the walk speed, 0.2 units per ms (3.2 units in a 16 ms
                // frame), and ends after one second.
                if (chargeTime.TotalSeconds >= 1)
                {
                    SetAnimation(0);
                    chargeTime = TimeSpan.Zero;
                    charging = false;
                }
            }
            // Stayed idle
            else
            {
                // Find the player
                float distance = Vector2.Distance(Hero.Instance.Position, Position);
                // Within 500 units it walks at 0.1 units per ms (1.6 units per 16 ms frame);
                // within 50 it also starts a lunge.
                if (distance < 500)
                {
                    // Get a velocity towards the player
                    velocity = Hero.DirectionToPlayer(Position);

                    // Walk towards the player
                    Move(velocity * (startSpeed * elapsedTime.Milliseconds));

                    // Begin lunging if close
                    if (distance < 50)
                    {
                        SetAnimation(1);
                        CurrentAnimation.FrameTime = 0.1f;
                        startLungeTime = TimeSpan.Zero;

                        lunging = true;
                    }
                }
                else
                {
                    // Scan the surrounding area
                    Wander(elapsedTime);
                }

                // Update attack timers
                startLungeTime += elapsedTime;
                // These timers advance only while idle, so time spent lunging, in the stance or
                // charging does not count.
                attackCooldown += elapsedTime;
            }
        }
    }

    /// <summary>
    /// Lets the base handle this only while not attacking, lunging or charging.
    /// </summary>
    protected override void Move(float amount)
    {
        // While lunging, in the stance, charging or glowing, base movement is not applied, so only
        // the Move calls in OnUpdate shift the sprite.
        if (!lunging && !attacking && !charging && !HasGlow)
        {
            base.Move(amount);
        }
    }

    /// <summary>
    /// Called when this sprite takes damage.
    /// </summary>
    public override void ActivateMode(AttackType type, bool lasting)
    {
        base.ActivateMode(type, lasting);

        // Lunge, stance and charge are cancelled and walking resumes only while the sprite is
        // still active. The strike latch and lunge-back flag go too, so the next lunge strikes.
        if (HasMode)
        {
            lunging = false;
            lungeCooldown = false;
            lungingBack = false;
            attacking = false;
            charging = false;
            SetAnimation(0);
        }
    }

    /// <summary>
    /// Called when this instance collides with something.
    /// </summary>
    protected override void HandleEvent(CollisionKind kind)
    {
        base.HandleEvent(kind);

        // Attack
        if (charging == false && lunging == false && attacking == false && attackCooldown.TotalSeconds > 0.5)
        {
            // Wall, enemy and hero contact all start a forward lunge along the last velocity;
            // other collision kinds are ignored.
            switch (kind)
            {
                case CollisionKind.Wall:
                case CollisionKind.Enemy:
                case CollisionKind.Player:
                    SetAnimation(1);
                    CurrentAnimation.FrameTime = 0.1f;
                    startLungeTime = TimeSpan.Zero;

                    lunging = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Called when this sprite is about to be damaged; it may block the blow and strike back.
    /// </summary>
    public override DamageResult TakeHit(int damage, Vector2 direction, float knockbackDistance)
    {
        DamageResult result = DamageResult.Blocked;
        bool startLungingBack = false;
        bool startCharging = false;

        // Random chance to be hit normally
        if (XNMath.Random.Next(4) == 1 || lunging || damage >= 10 || damage == 0)
        {
            // One blow in four (Next(4) returns 0 to 3), any blow while lunging, blows of 10 or
            // more and zero-damage blows skip the side check and use the base handling.
            result = base.TakeHit(damage, direction, knockbackDistance);
        }
        else
        {
            // Take the hit or block it, depending on the side
            switch (View)
            {
                case XN4DirectionSprite.SpriteView.Down:
                    // A blow lands only when its direction points the same way the sprite faces; a
                    // zero component counts as blocked.
                    if (direction.Y > 0)
                    {
                        result = DamageResult.Hit;
                    }
                    break;
                case XN4DirectionSprite.SpriteView.Up:
                    if (direction.Y < 0)
                    {
                        result = DamageResult.Hit;
                    }
                    break;
                case XN4DirectionSprite.SpriteView.Left:
                    if (direction.X < 0)
                    {
                        result = DamageResult.Hit;
                    }
                    break;
                case XN4DirectionSprite.SpriteView.Right:
                    if (direction.X > 0)
                    {
                        result = DamageResult.Hit;
                    }
                    break;
            }

            // The base result is not used here; result stays Hit.
            if (result == DamageResult.Hit)
            {
                base.TakeHit(damage, direction, knockbackDistance);
            }
            // Attack back
            else
            {
                if (attacking)
                {
                    // Already in the attack stance: the blow knocks back half as far with zero
                    // damage, and the stance timer is not restarted.
                    base.TakeHit(0, direction, knockbackDistance * 0.5f);

                    // Play growling sound
                    growlSound = XNSound.PlayIfFinished(growlSound, "growl", 1, 0, Position, Owner.GetPlayer().Position);
                }
                else if (XNMath.Random.Next(3) == 0 || startLungeTime.TotalSeconds < 0.5)
                {
                    // A third of the time, or within 0.5 s of the lunge timer last being zeroed, a
                    // blocked blow starts the attack stance for just over 0.5 s.
                    SetAnimation(2);
                    attacking = true;
                    attackTime = TimeSpan.Zero;
                    base.TakeHit(0, direction, knockbackDistance * 0.5f);

                    // Play growling sound
                    growlSound = XNSound.PlayIfFinished(growlSound, "growl", 1, 0, Position, Owner.GetPlayer().Position);
                }
                else
                {
                    // Otherwise take full knockback without damage, then lunge back or charge with
                    // equal odds.
                    base.TakeHit(0, direction, knockbackDistance);

                    // Lunge back or charge
                    if (XNMath.Random.Next(2) == 1)
                    {
                        startLungingBack = true;
                    }
                    else
                    {
                        startCharging = true;
                    }
                }

                // Every block path reports Blocked to the caller, even though base was still
                // called with zero damage for the knockback.
                result = DamageResult.Blocked;
            }
        }

        // Lunge back
        if (startLungingBack)
        {
            lunging = true;
            lungingBack = true;

            SetAnimation(1);
            CurrentAnimation.FrameTime = 0.5f;

            // Lunging back moves opposite to the blow's direction, with a slower 0.5 s wind-up
            // than a forward lunge.
            velocity = -direction;
            startLungeTime = TimeSpan.Zero;
        }
        // Charge with a ram attack
        else if (startCharging)
        {
            charging = true;

            SetAnimation(3);
            chargeTime = TimeSpan.Zero;

            velocity = Hero.DirectionToPlayer(Position);
            XNSound.Play(lungeSound, 1, 0, Position, Owner.GetPlayer().Position);
        }

        // Breathing plays only for a Hit result with real damage; the returned instance is
        // kept and handed back on the next call.
        if (result == DamageResult.Hit && damage > 0)
        {
            // Play breathing sound
            breathingSound = XNSound.PlayIfFinished(breathingSound, "breathing", 1, XNMath.RandomBetween(0.1f, 0.2f), Position, Owner.GetPlayer().Position);
        }

        // Every call, blocked or not, restarts the 0.5 s wait that HandleEvent needs before a
        // contact lunge.
        attackCooldown = TimeSpan.Zero;

        return result;
    }

    /// <summary>
    /// Does a lunge attack, damaging anything in front of the sprite.
    /// </summary>
    private void Lunge()
    {
        // Make circle
        Circle lunge = new Circle();
        switch (View)
        {
            case XN4DirectionSprite.SpriteView.Up:
                // The lunge hits a 20-unit circle centred 50 units out on the side the sprite
                // faces.
                lunge = new Circle(new Vector2(Position.X, Position.Y - 50), 20);
                break;
            case XN4DirectionSprite.SpriteView.Right:
                lunge = new Circle(new Vector2(Position.X + 50, Position.Y), 20);
                break;
            case XN4DirectionSprite.SpriteView.Down:
                lunge = new Circle(new Vector2(Position.X, Position.Y + 50), 20);
                break;
            case XN4DirectionSprite.SpriteView.Left:
                lunge = new Circle(new Vector2(Position.X - 50, Position.Y), 20);
                break;
        }

        HitInside(lunge);
    }

    /// <summary>
    /// Does a ram attack around the sprite, damaging anything it touches.
    /// </summary>
    private void RamAttack()
    {
        Circle ram = new Circle(new Vector2(Position.X, Position.Y), 40);

        HitInside(ram);
    }

    /// <summary>
    /// Damages the player, containers, the boulder and other sprites inside the given circle.
    /// </summary>
    /// <param name="area">Area of the attack.</param>
    private void HitInside(Circle area)
    {
        // Hit player
        if (Hero.Instance.State != Hero.PlayerState.Dead && XNMath.CirclesIntersect(Hero.Instance.GetPickupCircle(), area))
        {
            // The hero takes 2 damage; containers and the boulder take 1. A dead hero and targets
            // that are not intact are skipped.
            Hero.Instance.TakeHit(2, XNMath.GetDirection(Position, Hero.Instance.Position), true);
        }

        // Hit containers
        foreach (XNPool<ExplosiveContainer>.Node node in Owner.explosiveContainers.ActiveNodes)
        {
            ExplosiveContainer container = node.Item;
            if (container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(container.BoundingCircle(), area))
            {
                container.TakeHit(1, XNMath.GetDirection(Position, container.Position), false);
            }
        }

        // Hit the boulder
        if (Owner.hasChest && Owner.chest.State == Chest.ChestState.Initalise && XNMath.CirclesIntersect(Owner.chest.BoundingCircle(), area))
        {
            Owner.chest.Hit(1, XNMath.GetDirection(Position, Owner.chest.Position));
        }

        // Hit enemies
        for (int i = 0; i < ActiveEffects.Count; i++)
        {
            EffectSprite enemy = ActiveEffects[i];
            // Skipping this sprite keeps its own attack from reaching its own TakeHit.
            if (enemy != this && enemy.Kind != EffectKind.Dying && XNMath.CirclesIntersect(enemy.BoundingCircle(), area))
            {
                // Knockback enemies
                enemy.TakeHit(1, XNMath.GetDirection(Position, enemy.Position), 10);
            }
        }
    }

    /// <summary>
    /// Base rectangle for collisions.
    /// </summary>
    public override RectangleF BaseRectangle()
    {
        // The collision box is 36 wide, centred on X, and reaches 30 units below the position.
        return new RectangleF(Position.X - 18, Position.Y, 36, 30);
    }
}
