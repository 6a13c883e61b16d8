/*
 * A boss enemy that, while active, alternates between a two-second idle phase and a three-second
 * circling phase. During the idle phase a flame sprite spins above it. The circling phase begins
 * with an explosion that blasts the hero if the hero is near. Update drives this cycle through the
 * shared elapsed timer and the isCircling flag, and TakeHit and Draw read the same flag. On death
 * three Blade fragments are launched, then updated and drawn each frame while the boss is dying.
 * Activate resets health and timers for each life.
 */
using System;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

public sealed class BladeEnemy : EffectSprite
{
    /// <summary>
    /// Time spent in the current phase; both phases share it, and it is reset to zero at each
    /// switch so nothing carries over.
    /// </summary>
    TimeSpan elapsed;
    float moveSpeed;
    /// <summary>
    /// Counts toward the next random heading change while circling, and is reset after each change
    /// once it passes one second.
    /// </summary>
    TimeSpan directionTimer;
    TimeSpan chargeTimer;
    XNSprite flame;
    /// <summary>
    /// The three fragments thrown on death, built once here and launched again at each Die.
    /// </summary>
    Blade[] specialAttack;

    SoundEffect explosionSound;
    SoundEffect fireDamageSound;
    SoundEffect flameTanSound;
    SoundEffectInstance blowUpSoundInstance;
    SoundEffectInstance damageSoundInstance;

    XNParticleSystem blowUpParticles;
    /// <summary>
    /// True during the circling phase; it picks the branch taken in Update, TakeHit and Draw.
    /// </summary>
    bool isCircling;

    public BladeEnemy()
        : base()
    {

        #region Animations
        // Two animation sets are added per view. Index 0 uses 39 by 48 frames at 0.25 seconds
        // each, and index 1 uses 67 by 76 frames at 0.06 seconds each. SetAnimation(0) and
        // SetAnimation(1) switch between them for the idle and circling phases.
        AddAnimation(XN4DirectionSprite.SpriteView.Up, 
            new XNAnimation(Content.Load<Texture2D>("Enemies/Boss0H"), new Vector2(39, 48),
            "FIIAFFA", 0.25f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, 
            new XNAnimation(Content.Load<Texture2D>("Enemies/Boss0H"), new Vector2(39, 48),
            "FECAFFA", 0.25f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Down,
            new XNAnimation(Content.Load<Texture2D>("Enemies/Boss0H"), new Vector2(39, 48),
            "FECAFFB", 0.25f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Left,
            new XNAnimation(Content.Load<Texture2D>("Enemies/Boss0H"), new Vector2(39, 48),
            "FECCFFE", 0.25f, XNAnimationFrameDirection.Forward, true));
        // Only the Right view of each set is mirrored; the matching line after the second set does
        // the same for set 1.
        GetAnimation(XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        AddAnimation(XN4DirectionSprite.SpriteView.Up, 
            new XNAnimation(Content.Load<Texture2D>("Enemies/Boss0B"), new Vector2(67, 76),
            "FECAFOA", 0.06f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, 
            new XNAnimation(Content.Load<Texture2D>("Enemies/Boss0B"), new Vector2(67, 76),
            "FECCFOC", 0.06f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Down,
            new XNAnimation(Content.Load<Texture2D>("Enemies/Boss0B"), new Vector2(67, 76),
            "FECCFOD", 0.06f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, 
            new XNAnimation(Content.Load<Texture2D>("Enemies/Boss0B"), new Vector2(67, 76),
            "FECAFOB", 0.06f, XNAnimationFrameDirection.Forward, true));
        GetAnimation(XN4DirectionSprite.SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;
        #endregion

        Scale = new Vector2(1.3f);
        SetView(XN4DirectionSprite.SpriteView.Up);
        SetAnimation(0);

        // Textures FlameCircle0 to FlameCircle2 give each fragment its own look.
        specialAttack = new Blade[3];
        for (int i = 0; i < 3; i++)
        {
            specialAttack[i] = new Blade(Content.Load<Texture2D>("Enemies/FlameCircle" + i));
        }

        flame = new XNSprite(Content.Load<Texture2D>("Enemies/Boss0Hurt"));
        flame.Scale = new Vector2(1.5f);
        flame.SortLevel = 2;

        blowUpParticles = new LongBurstParticles(Content.Load<Texture2D>("Enemies/Boss0"), 1);
        blowUpParticles.SortLevel = 6;

        explosionSound = Content.Load<SoundEffect>("Sounds/BossExplosion");
        fireDamageSound = Content.Load<SoundEffect>("Sounds/DiveBomberLand");
        flameTanSound = Content.Load<SoundEffect>("Sounds/BossFlameTan2");

        // Set up Collision radius
        SetCollisionBox(new Vector2(Width / 20f), new Vector2(0, 32));

        PointDrops = 5;
    }

    /// <summary>
    /// Resets every per-life value so a reactivated boss starts in the idle phase with 12 health
    /// and an empty particle burst.
    /// </summary>
    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);
        moveSpeed = 0.15f;
        Health = 12;   
        Play(true);
        elapsed = TimeSpan.Zero;
        directionTimer = TimeSpan.Zero;
        isCircling = false;
        blowUpParticles.Clear();
        chargeTimer = TimeSpan.Zero;
    }

    /// <summary>
    /// The base update runs first, and the phase logic runs only while Kind is Active; while Dying,
    /// only the fragments move. The particle burst updates in every state, so a blast started just
    /// before death still plays out.
    /// </summary>
    public override void Update(TimeSpan delta)
    {
        base.Update(delta);

        if (Kind == EffectKind.Active)
        {
            if (isCircling)
            {
                // Each frame nudges the heading by up to 0.1 radian either way, giving a wobbling
                // path between the full re-aims below.
                Heading = XNMath.DirectionFromAngle(
                    XNMath.AngleFromDirection(Heading)
                    + XNMath.RandomBetween(-0.1f, 0.1f));

                Move(Heading * moveSpeed
                    * delta.Milliseconds);

                directionTimer += delta;
                // The test is strictly greater than one second, so with 16 ms frames the re-aim
                // comes on the 63rd frame.
                if (directionTimer.TotalSeconds > 1.0)
                {
                    Heading = XNMath.DirectionFromAngle(
                        XNMath.RandomBetween(0, MathHelper.TwoPi));
                    directionTimer = TimeSpan.Zero;
                }

                // Contact damage is checked only here, so the boss harms nothing by touch outside
                // the circling phase.
                CheckForCollision();

                elapsed += delta;
                // After three seconds of circling, the boss returns to set 0 and idles. The flame
                // is placed again at once so it is not drawn at its old spot.
                if (elapsed.TotalSeconds >= 3)
                {
                    SetAnimation(0);
                    elapsed = TimeSpan.Zero;
                    isCircling = false;
                    flame.Position = new Vector2(Position.X, Position.Y - 35);
                }
            }
            else
            {
                flame.Position = new Vector2(Position.X, Position.Y - 35);
                // Spins at 10 radians per second, about 1.6 turns a second.
                flame.Rotation += 10f * (float)delta.TotalSeconds;
                elapsed += delta;
                if (elapsed.TotalSeconds >= 2)
                {
                    // Distance is measured from a third of the sprite height below Position; a
                    // hero within 200 units of that point is blasted away from the boss.
                    Vector2 centerOfBoss = new Vector2(Position.X, Position.Y + Height / 3f);

                    if (Vector2.Distance(centerOfBoss,
                          Hero.Instance.Position) <= 200)
                    {
                        Hero.Instance.ActivateModeAt(AttackType.Blasted, XNMath.GetDirection(Position, Hero.Instance.Position));
                    }
                    blowUpParticles.Add(centerOfBoss, Color.White, Color.Black);
                    // Vibrates the hero's player at strength 10 for 100 ms.
                    GameScreen.Instance.Vibrate(Hero.Instance.Player, 10f, TimeSpan.FromMilliseconds(100));
                    XNSound.Play(explosionSound, 1f, 0, Position, Owner.GetPlayer().Position);
                    XNSound.Play(flameTanSound, 1f, 0, Position, Owner.GetPlayer().Position);
                    // Switches to set 1 and restarts it, then enters circling with the timer
                    // cleared.
                    SetAnimation(1);
                    Play(true);
                    elapsed = TimeSpan.Zero;
                    isCircling = true;
                }
            }
        }
        else if (Kind == EffectKind.Dying)
        {
            foreach (Blade a in specialAttack)
            {
                a.Update(delta);
            }
        }

        blowUpParticles.Update(delta);
    }

    /// <summary>
    /// Builds a 40-unit circle at Position and hits every overlapping target once per call, so a
    /// target that stays in range is hit again each frame. The hero takes 2 unless dead; intact
    /// containers and a chest still in Initalise take 1; any other effect that is not dying takes 1
    /// with knockback 10.
    /// </summary>
    private void CheckForCollision()
    {
        Circle area = new Circle(new Vector2(Position.X, Position.Y), 40f);

        if (Hero.Instance.State != Hero.PlayerState.Dead
            && XNMath.CirclesIntersect(Hero.Instance.GetPickupCircle(), area))
        {
            Hero.Instance.TakeHit(2, XNMath.GetDirection(Position, Hero.Instance.Position), true);
        }

        ExplosiveContainer container;
        foreach (XNPool<ExplosiveContainer>.Node node in Owner.explosiveContainers.ActiveNodes)
        {
            container = node.Item;
            if (container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED
                && XNMath.CirclesIntersect(container.BoundingCircle(), area))
            {
                container.TakeHit(1, XNMath.GetDirection(Position, container.Position), false);
            }
        }

        if (Owner.hasChest
            && Owner.chest.State == Chest.ChestState.Initalise
            && XNMath.CirclesIntersect(Owner.chest.BoundingCircle(), area))
        {
            Owner.chest.Hit(1, XNMath.GetDirection(Position, Owner.chest.Position));
        }

        EffectSprite effect;
        for (int i = 0; i < ActiveEffects.Count; i++)
        {
            effect = ActiveEffects[i];
            // The identity check keeps the boss from hitting itself if it is listed among
            // ActiveEffects.
            if (!ReferenceEquals(effect, this)
                && effect.Kind != EffectKind.Dying
                && XNMath.CirclesIntersect(effect.BoundingCircle(), area))
            {
                effect.TakeHit(1, XNMath.GetDirection(Position, effect.Position), 10f);
            }
        }
    }

    protected override void Move(float amount)
    {
    }

    /// <summary>
    /// Any mode the base leaves active switches the boss to animation set 1.
    /// </summary>
    public override void ActivateMode(AttackType attack, bool lasting)
    {
        base.ActivateMode(attack, lasting);
        if (HasMode)
        {
            SetAnimation(1);
        }
    }


    /// <summary>
    /// While circling, hits of 4 or less are zeroed and knockback is quartered. Damage 3 at speed
    /// 10 becomes 0 at 2.5, while damage 5 stays 5 at 2.5. Outside circling, the base handles the
    /// hit unchanged.
    /// </summary>
    public override DamageResult TakeHit(int damage, Vector2 knockbackDirection, float knockbackSpeed)
    {
        DamageResult result = DamageResult.None;
        if (isCircling)
        {
            damage = damage > 4 ? damage : 0;

            result = base.TakeHit(damage, knockbackDirection, knockbackSpeed / 4);

            // The returned instance is stored back in the field and passed in again on the next
            // hit.
            damageSoundInstance = XNSound.PlayIfFinished(
                damageSoundInstance,
                "Swap-02", 1f, 0, Position, Owner.GetPlayer().Position);

        }
        else
        {
            result = base.TakeHit(damage, knockbackDirection, knockbackSpeed);
        }

        if (result == DamageResult.Hit)
        { 
            // The grunt needs a nonzero hit as well as a Hit result, so hits zeroed while
            // spinning stay silent.
            if (damage > 0)
            {
                blowUpSoundInstance = XNSound.PlayIfFinished(
                    blowUpSoundInstance,
                    "HellKnight-01", 1f, XNMath.RandomBetween(0.1f, 0.2f), Position, Owner.GetPlayer().Position);
            }
        }

        return result;
    }

    /// <summary>
    /// After the base death handling, each fragment is launched from the boss's position. Its
    /// heading is the death direction turned by a random angle within one radian either way, so the
    /// three spread in a fan about that direction.
    /// </summary>
    public override void Die(Vector2 direction)
    {
        base.Die(direction);

        float angle;
        foreach (Blade f in specialAttack)
        {
            angle = XNMath.AngleFromDirection(direction);
            f.Launch(Position, XNMath.DirectionFromAngle(angle + XNMath.RandomBetween(-1f, 1f)), Owner, Tile);
        }

        XNSound.Play(fireDamageSound, 1f, 0, Position, Owner.GetPlayer().Position);
    }

    /// <summary>
    /// A 36 by 30 box centred on Position.X with its top at Position.Y. At Position (100, 50) it
    /// spans x 82 to 118 and y 50 to 80.
    /// </summary>
    public override RectangleF BaseRectangle()
    {
        return new RectangleF(
            Position.X - 18,
            Position.Y,
            36,
            30);
    }

    /// <summary>
    /// Particles are drawn first, then the fragments while dying or the flame outside circling, and
    /// the boss itself last. The flame is not drawn during circling.
    /// </summary>
    public override void Draw(TimeSpan delta, SpriteBatch spriteBatch)
    {
        blowUpParticles.Draw(spriteBatch);

        if (Kind == EffectKind.Dying)
        {
            foreach (Blade f in specialAttack)
            {
                f.Draw(spriteBatch);
            }
        }
        else if(!isCircling)
        {
            flame.Draw(spriteBatch);
        }
        
        base.Draw(delta, spriteBatch);
    }

    #region Blade Class
    /// <summary>
    /// A simple class for the enemy's special attack.
    /// </summary>
    private sealed class Blade : XNSprite
        {
        #region Fields

        /// <summary>
        /// The screen and tile given at launch, kept for MoveWithCollision, which receives the tile
        /// by reference.
        /// </summary>
        GameplayScreen screen;
        TileSprite tile;
        /// <summary>
        /// Spin added to Rotation each update, fixed at launch between -0.3 and 0.3 radian.
        /// </summary>
        float rotation;
        /// <summary>
        /// Velocity as heading times speed, so its length is the speed in units per step.
        /// </summary>
        Vector2 direction;
        /// <summary>
        /// Cleared once speed drops to zero or below; the fragment then stays where it stopped.
        /// </summary>
        bool firing;

        #endregion

        #region Constructor

        public Blade(Texture2D texture)
            : base(texture)
        {
            SortLevel = 7;
        }
        #endregion

        /// <summary>
        /// Throws the fragment from position along direction at 2 to 10 units a step, spinning.
        /// </summary>
        public void Launch(Vector2 position, Vector2 direction, GameplayScreen screen, TileSprite tile)
        {
            this.screen = screen;
            this.tile = tile;
            Position = position;
            this.direction = direction * XNMath.RandomBetween(2f, 10f);
            rotation = XNMath.RandomBetween(-0.3f, 0.3f);
            firing = true;
        }

        /// <summary>
        /// Flies over the floor, kept out of walls by its collision move, and slows by 10
        /// units a step each second until it lies still.
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            if (firing)
            {
                // Splits velocity into speed and unit heading for MoveWithCollision, which takes
                // heading and tile by reference. The heading it leaves is recombined with the
                // reduced speed below.
                float speed = this.direction.Length();
                Vector2 heading = this.direction / speed;
                Vector2 position = Position;
                this.screen.MoveWithCollision(ref this.tile, ref position, ref heading, speed);
                Position = position;
                Rotation += rotation;
                // Speed drops by 0.01 per millisecond. A fragment launched at 6 with 16 ms frames
                // loses 0.16 a frame and stops after 38 updates, about 0.6 seconds.
                speed -= 0.01f * elapsed.Milliseconds;
                firing = speed > 0f;
                this.direction = heading * speed;
            }
        }
        }
    #endregion
}
