/*
 * Runs a wandering enemy in two forms, a plain one and a locked boss one, that changes animation
 * set, speed and scale as it is hit or touched. The constructor loads six animation sets (0 to 5),
 * three shards and three emitters, and Activate chooses the form and resets per-life state. Update
 * steers a wobbling random walk whose speed and re-roll period depend on numberShots. TakeHit and
 * HandleEvent raise numberShots to move between forms. Die, for the boss form only, throws the
 * shards and damages the hero and anything else within its blast. The shard array and the
 * exploding flag are shared by TakeHit, Die, Update and Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed partial class WanderingBoss : EffectSprite
{
    /// <summary>
    /// Heading for the random walk. Update turns it by up to 0.3 rad either way each frame and
    /// replaces it with a random angle on a wander timeout or a wall collision.
    /// </summary>
    private Vector2 currentDirection;
    /// <summary>
    /// Scales movement per elapsed millisecond: 0.1 for the plain form, 0.3 for the boss form, and
    /// 0.2 after the plain form's second hit. Before any hit it is further multiplied by 0.2.
    /// </summary>
    private float bossSpeed;
    /// <summary>
    /// Time since the heading was last replaced. Update resets it after 1 s (boss) or 2 s (plain or
    /// unhit), and a wall collision also resets it.
    /// </summary>
    private TimeSpan wanderTimer;
    /// <summary>
    /// Counts toward the boss form's five-second death in Update. Only the locked branch of
    /// Activate resets it.
    /// </summary>
    private TimeSpan bossTimer;
    /// <summary>
    /// Selects behaviour. At 0 the enemy wanders slowly, at 1 it moves at full bossSpeed, and at 2
    /// the plain form takes its final form while the boss form dies. It is raised by damaging hits
    /// in TakeHit and by the first qualifying collision in HandleEvent.
    /// </summary>
    private int numberShots;
    /// <summary>
    /// Copy of Activate's isLocked; chooses between the boss and plain branches in every method.
    /// </summary>
    private bool gemBoss;
    /// <summary>
    /// Set when the shards are launched, by the plain form's second hit or by the boss form's Die.
    /// While it is set, Update moves the shards and Draw draws them. Activate clears it.
    /// </summary>
    private bool exploding;
    /// <summary>
    /// Three fragments built once in the constructor and relaunched each time this enemy explodes.
    /// </summary>
    private Shard[] shards;
    /// <summary>
    /// Shield and poison particles are added each frame during the boss countdown, and burn
    /// particles are added once in Die. All three emitters are cleared in Activate and updated
    /// every frame, but only the boss form draws them.
    /// </summary>
    private XNParticleSystem shieldEmitter;
    private XNParticleSystem poisonEmitter;
    private XNParticleSystem burnEmitter;
    private SoundEffect gemDefendSound;
    private SoundEffect gemExplosionSound;
    private SoundEffect gemDeathSound;

    public WanderingBoss()
    {
        // Picks one of two texture sets with equal chance. Both branches add the same three sets
        // in the same order, with matching frame sizes and frame names, so the animation indices
        // used in Activate and TakeHit refer to the same form in either variant.
        if (XNMath.Random.Next(2) == 1)
        {
            AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836252)), new Vector2(48f, 46f), StringResolver.ResolveString(-387826395), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836252)), new Vector2(48f, 46f), StringResolver.ResolveString(-387826371), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836252)), new Vector2(48f, 46f), StringResolver.ResolveString(-387826379), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836252)), new Vector2(48f, 46f), StringResolver.ResolveString(-387826419), 0.1f, XNAnimationFrameDirection.Forward, true));

            AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836282)), new Vector2(48f, 46f), StringResolver.ResolveString(-387836165), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836282)), new Vector2(48f, 46f), StringResolver.ResolveString(-387836176), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836282)), new Vector2(48f, 46f), StringResolver.ResolveString(-387836215), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836282)), new Vector2(48f, 46f), StringResolver.ResolveString(-387836218), 0.1f, XNAnimationFrameDirection.Forward, true));

            AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836193)), new Vector2(48f, 50f), StringResolver.ResolveString(-387836108), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836147)), new Vector2(48f, 51f), StringResolver.ResolveString(-387836038), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836045)), new Vector2(48f, 48f), StringResolver.ResolveString(-387835989), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836147)), new Vector2(48f, 51f), StringResolver.ResolveString(-387836000), 0.1f, XNAnimationFrameDirection.Forward, true));

            // In set 2, Right and Left load the same texture, and Right is drawn flipped
            // horizontally.
            GetAnimation(XN4DirectionSprite.SpriteView.Right, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

            shards = new Shard[3];
            for (int i = 0; i < 3; i++)
            {
                // Each shard texture name is a base asset name with the index 0, 1 or 2 appended.
                shards[i] = new Shard(Content.Load<Texture2D>(StringResolver.ResolveString(-387835975) + i.ToString()));
            }
        }
        else
        {
            AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836001)), new Vector2(48f, 46f), StringResolver.ResolveString(-387826395), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836001)), new Vector2(48f, 46f), StringResolver.ResolveString(-387826371), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836001)), new Vector2(48f, 46f), StringResolver.ResolveString(-387826379), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836001)), new Vector2(48f, 46f), StringResolver.ResolveString(-387826419), 0.1f, XNAnimationFrameDirection.Forward, true));

            AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387835906)), new Vector2(48f, 46f), StringResolver.ResolveString(-387836165), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387835906)), new Vector2(48f, 46f), StringResolver.ResolveString(-387836176), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387835906)), new Vector2(48f, 46f), StringResolver.ResolveString(-387836215), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387835906)), new Vector2(48f, 46f), StringResolver.ResolveString(-387836218), 0.1f, XNAnimationFrameDirection.Forward, true));

            AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387835952)), new Vector2(48f, 50f), StringResolver.ResolveString(-387836108), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839986)), new Vector2(48f, 51f), StringResolver.ResolveString(-387836038), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839900)), new Vector2(48f, 48f), StringResolver.ResolveString(-387835989), 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839986)), new Vector2(48f, 51f), StringResolver.ResolveString(-387836000), 0.1f, XNAnimationFrameDirection.Forward, true));

            GetAnimation(XN4DirectionSprite.SpriteView.Right, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

            shards = new Shard[3];
            for (int i = 0; i < 3; i++)
            {
                shards[i] = new Shard(Content.Load<Texture2D>(StringResolver.ResolveString(-387834431) + i.ToString()));
            }
        }

        // Set 3 uses smaller frames (11 by 13 and 10 by 13) at 0.05 s per frame. TakeHit shows it
        // at double scale as the plain form's final form, and its Right view is flipped like set
        // 2's.
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836514)), new Vector2(11f, 13f), StringResolver.ResolveString(-387839907), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836418)), new Vector2(10f, 13f), StringResolver.ResolveString(-387839830), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836450)), new Vector2(11f, 13f), StringResolver.ResolveString(-387839837), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387836418)), new Vector2(10f, 13f), StringResolver.ResolveString(-387839816), 0.05f, XNAnimationFrameDirection.Forward, true));
        GetAnimation(XN4DirectionSprite.SpriteView.Right, 3).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Set 4 is the boss form's starting animation, chosen in Activate.
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839823)), new Vector2(48f, 46f), StringResolver.ResolveString(-387839849), 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839823)), new Vector2(48f, 46f), StringResolver.ResolveString(-387839764), 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839823)), new Vector2(48f, 46f), StringResolver.ResolveString(-387831855), 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839823)), new Vector2(48f, 46f), StringResolver.ResolveString(-387839771), 0.1f, XNAnimationFrameDirection.Forward, true));

        // Set 5 is shown by the boss form after its first damaging hit or its first contact with
        // the hero. Its Right view is flipped on the line below.
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839758)), new Vector2(48f, 50f), StringResolver.ResolveString(-387839787), 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839709)), new Vector2(48f, 51f), StringResolver.ResolveString(-387839718), 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839728)), new Vector2(48f, 48f), StringResolver.ResolveString(-387839670), 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387839709)), new Vector2(48f, 51f), StringResolver.ResolveString(-387839680), 0.1f, XNAnimationFrameDirection.Forward, true));

        GetAnimation(XN4DirectionSprite.SpriteView.Right, 5).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Placeholder view and set; Activate chooses the real starting set.
        SetView(XN4DirectionSprite.SpriteView.Up);
        SetAnimation(0);

        shieldEmitter = new RedSparkParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 50);
        shieldEmitter.SortLevel = 6;
        poisonEmitter = new RedSparkParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 50);
        poisonEmitter.SortLevel = 6;
        burnEmitter = new ShortBurstParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 1);
        // The burn emitter gets a lower SortLevel than the other two emitters, which both use 6.
        burnEmitter.SortLevel = 2;

        SetGlow(Color.Red, 0.3f, 0.8f, 1f, 3f, true);

        Configure(0.75f, 1.2f);

        gemExplosionSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387836359));
        gemDefendSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387834332));
        gemDeathSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387829616));
    }

    /// <summary>
    /// Places the enemy near the target and resets everything that changes during a life, so the
    /// same instance can be activated again. Example: a target 90 wide and 60 high gives an X
    /// offset between -30 and 30 and a Y offset between -20 and 20 from target.Position.
    /// </summary>
    public void Activate(GameplayScreen screen, TileSprite target, bool isLocked)
    {
        base.Activate(screen, target);

        Vector2 offset = new Vector2(XNMath.Random.Next(-target.Width / 3, target.Width / 3), XNMath.Random.Next(-target.Height / 3, target.Height / 3));
        Position = target.Position + offset;

        gemBoss = isLocked;

        if (isLocked)
        {
            // The boss form starts on set 4 at 1.2 scale and moves three times as fast per
            // millisecond as the plain form (0.3 against 0.1).
            SetAnimation(4);
            Scale = new Vector2(1.2f);
            bossTimer = TimeSpan.Zero;
            bossSpeed = 0.3f;
            Frame = 10;
            PointDrops = 5;
        }
        else
        {
            SetAnimation(0);
            Scale = Vector2.One;
            bossSpeed = 0.1f;
            Frame = 5;
            PointDrops = 3;
        }

        // Set after Scale so the box matches this form's size; TakeHit recomputes it when the
        // scale doubles.
        SetCollisionBox(new Vector2(Width / 20f), new Vector2(0f, Height / 2f));
        numberShots = 0;
        exploding = false;
        Health = 1;
        // These four attack types stay excluded until the plain form's second hit clears the list
        // in TakeHit. The boss form never clears it.
        Modes.SetExcluded(new AttackType[] { AttackType.Marked, AttackType.Stunned, AttackType.Blasted, AttackType.Slowed });
        IsHidden = false;

        // Emptying the emitters keeps particles from a previous life from showing on reactivation.
        shieldEmitter.Clear();
        poisonEmitter.Clear();
        burnEmitter.Clear();
    }

    /// <summary>
    /// The base update runs first. Movement follows, then the shards and emitters, which keep
    /// updating even when movement is skipped.
    /// </summary>
    public override void Update(TimeSpan elapsedTime)
    {
        base.Update(elapsedTime);

        // Movement only runs while Kind is Active and IsPaused is not set.
        if (Kind == EffectKind.Active && !IsPaused)
        {
            // Once hit, the enemy moves at full bossSpeed. Example: a 16 ms frame moves the plain
            // form 0.1 × 16 = 1.6 units, against 0.1 × 0.2 × 16 = 0.32 units before any hit.
            if (numberShots > 0)
            {
                if (gemBoss)
                {
                    // Once hit or touched by the hero, the boss counts down and calls Die after 5
                    // s.
                    bossTimer += elapsedTime;
                    if (bossTimer.TotalSeconds >= 5)
                    {
                        Die(Vector2.Zero);
                    }

                    // Both emitters spawn particles 30 units below Position on every frame of the
                    // countdown.
                    shieldEmitter.Add(new Vector2(Position.X, Position.Y + 30), Color.Yellow, Color.Red, 0f, 0f, 0.5f, 2f);
                    poisonEmitter.Add(new Vector2(Position.X, Position.Y + 30), Color.Black, Color.White, 0f, 0f, 2f, 4f);

                    // The random turn of up to 0.3 rad each frame makes the path wobble. The timed
                    // re-roll below replaces the heading outright.
                    currentDirection = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(currentDirection) + XNMath.RandomBetween(-0.3f, 0.3f));
                    Move(currentDirection * bossSpeed * elapsedTime.Milliseconds);

                    wanderTimer += elapsedTime;
                    if (wanderTimer.TotalSeconds > 1)
                    {
                        // After more than 1 s the heading is replaced with a random angle, so the
                        // boss form changes course twice as often as the plain form.
                        currentDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
                        wanderTimer = TimeSpan.Zero;
                    }
                }
                else
                {
                    currentDirection = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(currentDirection) + XNMath.RandomBetween(-0.3f, 0.3f));
                    Move(currentDirection * bossSpeed * elapsedTime.Milliseconds);

                    wanderTimer += elapsedTime;
                    if (wanderTimer.TotalSeconds > 2)
                    {
                        currentDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
                        wanderTimer = TimeSpan.Zero;
                    }
                }
            }
            else
            {
                currentDirection = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(currentDirection) + XNMath.RandomBetween(-0.3f, 0.3f));
                // Example: with no hits, a 16 ms frame moves the plain form 0.1 × 0.2 × 16 = 0.32
                // units.
                Move(currentDirection * bossSpeed * 0.2f * elapsedTime.Milliseconds);

                wanderTimer += elapsedTime;
                if (wanderTimer.TotalSeconds > 2)
                {
                    currentDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
                    wanderTimer = TimeSpan.Zero;
                }
            }
        }

        // The shards keep moving after they are launched, even when Kind is no longer Active,
        // because this block sits outside the movement check.
        if (exploding)
        {
            foreach (Shard shard in shards)
            {
                shard.Update(elapsedTime);
            }
        }

        shieldEmitter.Update(elapsedTime);
        poisonEmitter.Update(elapsedTime);
        burnEmitter.Update(elapsedTime);
    }

    /// <summary>
    /// Counts damaging hits to step through the forms. The first two hits pass 0 damage to the
    /// base, and only later hits pass the real damage. Example: a plain wanderer hit three times
    /// for 5 damage takes 0, 0, then 5. A call with damage of 0 or less always forwards 0 and
    /// leaves numberShots unchanged.
    /// </summary>
    public override DamageResult TakeHit(int damage, Vector2 direction, float knockback)
    {
        if (damage > 0)
        {
            numberShots++;
            // This branch runs only if no collision raised the count first. HandleEvent raises it
            // on the plain form's first collision of any kind, and on the boss form's first
            // contact with the hero.
            if (numberShots == 1)
            {
                if (gemBoss)
                {
                    SetAnimation(5);
                }
                else
                {
                    // The plain form picks set 1 or set 2 with equal chance, the same choice
                    // HandleEvent makes.
                    if (XNMath.Random.Next(2) == 1)
                    {
                        SetAnimation(1);
                    }
                    else
                    {
                        SetAnimation(2);
                    }
                }
            }
            else if (numberShots == 2)
            {
                if (gemBoss)
                {
                    // The boss form dies on its second count. The count can come from two hits, or
                    // from hero contact and then one hit.
                    Die(Vector2.Zero);
                }
                else
                {
                    SetAnimation(3);
                    Scale = new Vector2(2f);
                    bossSpeed = 0.2f;
                    SetCollisionBox(new Vector2(Width / 20f), new Vector2(0f, Height / 2f));

                    // Clearing the list set in Activate lets Marked, Stunned, Blasted and Slowed
                    // affect the final form.
                    Modes.Excluded.Clear();
                    exploding = true;
                    foreach (Shard shard in shards)
                    {
                        // Each shard flies within 1 rad either side of the angle of direction.
                        float currentAngle = XNMath.AngleFromDirection(direction);
                        shard.Launch(Position, XNMath.DirectionFromAngle(currentAngle + XNMath.RandomBetween(-1f, 1f)), Owner, Tile);
                    }

                    // The sound is positioned relative to the player's position taken from Owner.
                    XNSound.Play(gemDefendSound, 1f, 0f, Position, Owner.GetPlayer().Position);

                    // Half the time, one Dungeon particle is also spawned within 0.5 rad either
                    // side of the hit angle.
                    if (XNMath.Random.Next(2) == 1)
                    {
                        float hitAngle = XNMath.AngleFromDirection(direction);
                        ParticleSystem2.Spawn(Particle.ParticleKind.Dungeon, 1, Position, hitAngle - 0.5f, hitAngle + 0.5f, Owner, Tile);
                    }
                }
            }
            else
            {
                return base.TakeHit(damage, direction, knockback);
            }
        }

        return base.TakeHit(0, direction, knockback);
    }

    /// <summary>
    /// The base handling runs first. Then the first collision can start the faster wander, and any
    /// wall collision gives a new heading.
    /// </summary>
    protected override void HandleEvent(CollisionKind kind)
    {
        base.HandleEvent(kind);
        if (numberShots == 0)
        {
            if (kind == CollisionKind.Player && gemBoss)
            {
                // Because contact raises the count, the next damaging hit in TakeHit is already
                // the second one.
                numberShots++;
                SetAnimation(5);
            }
            else if (!gemBoss)
            {
                numberShots++;
                if (XNMath.Random.Next(2) == 1)
                {
                    SetAnimation(1);
                }
                else
                {
                    SetAnimation(2);
                }
            }
        }
        if (kind == CollisionKind.Wall)
        {
            // A fresh random angle and a reset wanderTimer turn the enemy away on wall contact,
            // without waiting for the timed re-roll.
            currentDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
            wanderTimer = TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Plays the explosion sound and runs the base death for both forms, but only the boss form
    /// then blasts its surroundings. The direction sets the centre of the shard spread; both the
    /// timeout in Update and the second count in TakeHit pass Vector2.Zero.
    /// </summary>
    public override void Die(Vector2 direction)
    {
        XNSound.Play(gemExplosionSound, 1f, 0f, Position, Owner.GetPlayer().Position);

        base.Die(direction);

        if (gemBoss)
        {
            exploding = true;
            foreach (Shard shard in shards)
            {
                float currentAngle = XNMath.AngleFromDirection(direction);
                shard.Launch(Position, XNMath.DirectionFromAngle(currentAngle + XNMath.RandomBetween(-1f, 1f)), Owner, Tile);
            }

            XNSound.Play(gemDefendSound, 1f, 0f, Position, Owner.GetPlayer().Position);

            // Spawns 10 particles across the full circle (0 to 2π), with the given time and speed
            // ranges.
            ParticleSpawner.Spawn(10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), Position, 0, MathHelper.TwoPi, 5f, 30f, Owner, Tile);

            burnEmitter.Add(Position, Color.OrangeRed, Color.Yellow);
            XNSound.Play(gemDeathSound, 1f, 0f, Position, Owner.GetPlayer().Position);

            // Radius 75 is used for effects, containers, the chest and lights.
            Circle circle = new Circle(Position, 75f);

            // The hero is tested against a wider 100-unit circle than the 75-unit one used for
            // everything else. The hero takes 3 damage, pushed away from Position.
            if (XNMath.CirclesIntersect(Hero.Instance.BoundingCircle(), new Circle(Position, 100f)))
            {
                Hero.Instance.TakeHit(3, XNMath.GetDirection(Position, Hero.Instance.Position), true);
            }

            for (int i = 0; i < ActiveEffects.Count; i++)
            {
                EffectSprite effect = ActiveEffects[i];
                // Effects that are already dying are skipped. Each other effect whose bounding
                // circle meets the blast takes 10 damage with knockback 15, directed away from
                // Position.
                if (effect.Kind != EffectKind.Dying && XNMath.CirclesIntersect(effect.BoundingCircle(), circle))
                {
                    effect.TakeHit(10, XNMath.GetDirection(Position, effect.Position), 15f);
                }
            }

            foreach (XNPool<ExplosiveContainer>.Node containerNode in Owner.explosiveContainers.ActiveNodes)
            {
                ExplosiveContainer container = containerNode.Item;
                // Only containers still in the NOT_DESTROYED state are hit, each for 10 damage
                // directed away from Position.
                if (container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(container.BoundingCircle(), circle))
                {
                    container.TakeHit(10, XNMath.GetDirection(Position, container.Position), false);
                }
            }

            // The chest is hit only while active and idle.
            if (Owner.hasChest && Owner.chest.State == Chest.ChestState.Initalise && XNMath.CirclesIntersect(Owner.chest.BoundingCircle(), circle))
            {
                Owner.chest.Hit(10, XNMath.GetDirection(Position, Owner.chest.Position));
            }

            foreach (XNPool<LightSprite>.Node lightNode in Owner.lights.ActiveNodes)
            {
                LightSprite light = lightNode.Item;
                // A light is damaged only when its state is not NONE and it has not yet flashed.
                // The direction runs from the blast centre to the centre of the light's circle.
                if (light.State != LightState.NONE && !light.HasFlashed && XNMath.CirclesIntersect(light.BoundingCircle(), circle))
                {
                    light.TakeDamage(1, XNMath.GetDirection(circle.Center, light.BoundingCircle().Center));
                }
            }
        }
    }

    public override void Draw(TimeSpan elapsedTime, SpriteBatch spriteBatch)
    {
        base.Draw(elapsedTime, spriteBatch);
        // Shield, poison and burn particles are drawn for the boss only.
        if (gemBoss)
        {
            shieldEmitter.Draw(spriteBatch);
            poisonEmitter.Draw(spriteBatch);
            burnEmitter.Draw(spriteBatch);
        }

        // Once launched, the shards are drawn for both forms, after the sprite and any emitters.
        if (exploding)
        {
            foreach (Shard shard in shards)
            {
                shard.Draw(spriteBatch);
            }
        }
    }

    private sealed partial class Shard : XNSprite
    {
        private GameplayScreen screen;
        private TileSprite target;
        /// <summary>
        /// Spin added to Rotation on each Update call, fixed at launch between -0.3 and 0.3 rad.
        /// </summary>
        private float angle;
        /// <summary>
        /// Velocity stored as heading times speed, so its length is the distance covered in one
        /// step.
        /// </summary>
        private Vector2 direction;
        /// <summary>
        /// True while the shard is moving. Update clears it once speed reaches zero or below, and
        /// after that Update does nothing until the next Launch.
        /// </summary>
        private bool hasFired;

        public Shard(Texture2D texture)
            : base(texture)
        {
            SortLevel = 7;
        }

        /// <summary>
        /// Throws the fragment from position along direction at 2 to 10 units a step, spinning.
        /// </summary>
        public void Launch(Vector2 position, Vector2 direction, GameplayScreen screen, TileSprite tile)
        {
            this.screen = screen;
            target = tile;
            Position = position;
            this.direction = direction * XNMath.RandomBetween(2f, 10f);
            angle = XNMath.RandomBetween(-0.3f, 0.3f);
            hasFired = true;
        }

        /// <summary>
        /// Flies over the floor, kept out of walls by its collision move, and slows by 10
        /// units a step each second until it lies still.
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            if (hasFired)
            {
                // Splits the velocity into speed and a unit heading, because MoveWithCollision
                // takes them separately and can change heading, target and position through ref.
                // Example: a velocity of (6, 8) gives speed 10 and heading (0.6, 0.8).
                float speed = this.direction.Length();
                Vector2 heading = this.direction / speed;
                Vector2 position = Position;
                screen.MoveWithCollision(ref target, ref position, ref heading, speed);
                Position = position;
                Rotation += angle;
                // Example: at 16 ms per step, speed drops by 0.16, so a shard launched at 10 stops
                // after about 63 steps, roughly one second.
                speed -= 0.01f * elapsed.Milliseconds;
                hasFired = speed > 0f;
                // The velocity is rebuilt from whatever heading MoveWithCollision returned, so any
                // change it made carries into later steps.
                this.direction = heading * speed;
            }
        }
    }
}
