/// <summary>
/// Runs an enemy that cycles through waking, awake and dozing states, each tied to one of three
/// animation slots per view. Activate places it near a tile and starts the waking animation, and
/// Update moves it between states. In the awake state it chases the hero or wanders, plays sounds
/// and emits particles. In the dozing state it does not chase, and after five seconds it wakes
/// again. stateTimer is shared by the dozing countdown and the awake countdown, so each state
/// change resets it to zero.
/// </summary>
public sealed class DozingEnemy : EffectSprite
{
    private float speed;
    private Microsoft.Xna.Framework.Vector2 direction;
    /// <summary>
    /// True while animation 0 plays; Kind stays Inactive until it reaches its last frame.
    /// </summary>
    private bool isWaking;
    /// <summary>
    /// True while animation 1 plays; Update checks it only when isWaking is false.
    /// </summary>
    private bool isDozing;
    private System.TimeSpan stateTimer;
    /// <summary>
    /// Length of the current awake stretch: 3 to 6 seconds after Activate, then 5 to 15 seconds
    /// after each doze.
    /// </summary>
    private System.TimeSpan awakeDuration;
    /// <summary>
    /// Time since the last particle was emitted while awake, compared against 0.1 seconds.
    /// </summary>
    private System.TimeSpan particleTimer;
    private Core.XNParticleSystem particles;
    private Microsoft.Xna.Framework.Audio.SoundEffectInstance hitSound;
    private Microsoft.Xna.Framework.Audio.SoundEffectInstance idleSound;
    private Microsoft.Xna.Framework.Audio.SoundEffectInstance alertSound;
    /// <summary>
    /// Countdown to the next idle sound, running only while the hero is out of chase range.
    /// </summary>
    private System.TimeSpan idleSoundDelay;
    /// <summary>
    /// Set once the alert sound has played for the hero's current entry into range; cleared when
    /// the hero leaves range so the alert can play again.
    /// </summary>
    private bool hasAlerted;
    public DozingEnemy()
    {
        // Animation index 0 in each view is the waking sequence. It is replayed on Activate and
        // after every doze.
        base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821369)), new Microsoft.Xna.Framework.Vector2(33f, 38f), StringResolver.ResolveString(-387826459), 0.2f, Core.XNAnimationFrameDirection.Forward, false));
        base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821369)), new Microsoft.Xna.Framework.Vector2(33f, 38f), StringResolver.ResolveString(-387826446), 0.2f, Core.XNAnimationFrameDirection.Forward, false));
        base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821369)), new Microsoft.Xna.Framework.Vector2(33f, 38f), StringResolver.ResolveString(-387826485), 0.2f, Core.XNAnimationFrameDirection.Forward, false));
        base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821369)), new Microsoft.Xna.Framework.Vector2(33f, 38f), StringResolver.ResolveString(-387826496), 0.2f, Core.XNAnimationFrameDirection.Forward, false));
        base.GetAnimation(Core.XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
        // These second adds in each view become index 1, the doze sequence that SetAnimation(1)
        // starts in Update.
        base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821256)), new Microsoft.Xna.Framework.Vector2(33f, 38f), StringResolver.ResolveString(-387817177), 0.2f, Core.XNAnimationFrameDirection.Forward, false));
        base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821256)), new Microsoft.Xna.Framework.Vector2(33f, 38f), StringResolver.ResolveString(-387817156), 0.2f, Core.XNAnimationFrameDirection.Forward, false));
        base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821256)), new Microsoft.Xna.Framework.Vector2(33f, 38f), StringResolver.ResolveString(-387817163), 0.2f, Core.XNAnimationFrameDirection.Forward, false));
        base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821256)), new Microsoft.Xna.Framework.Vector2(33f, 38f), StringResolver.ResolveString(-387817214), 0.2f, Core.XNAnimationFrameDirection.Forward, false));
        base.GetAnimation(Core.XN4DirectionSprite.SpriteView.Left, 1).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
        // Chooses one of two texture sets for index 2, the looping awake animation, so instances
        // can look different; the two sets differ only in textures and frame sizes.
        if (Core.XNMath.Random.Next(2) == 1)
        {
            base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821281)), new Microsoft.Xna.Framework.Vector2(33f, 50f), StringResolver.ResolveString(-387826395), 0.1f, Core.XNAnimationFrameDirection.Forward, true));
            base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821197)), new Microsoft.Xna.Framework.Vector2(38f, 52f), StringResolver.ResolveString(-387826371), 0.1f, Core.XNAnimationFrameDirection.Forward, true));
            base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821225)), new Microsoft.Xna.Framework.Vector2(34f, 45f), StringResolver.ResolveString(-387826379), 0.1f, Core.XNAnimationFrameDirection.Forward, true));
            base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821197)), new Microsoft.Xna.Framework.Vector2(38f, 52f), StringResolver.ResolveString(-387826419), 0.1f, Core.XNAnimationFrameDirection.Forward, true));
            // For index 2 the Right view is the one mirrored, not Left as at index 0 and 1.
            base.GetAnimation(Core.XN4DirectionSprite.SpriteView.Right, 2).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
        }
        else
        {
            base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821174)), new Microsoft.Xna.Framework.Vector2(34f, 45f), StringResolver.ResolveString(-387826395), 0.1f, Core.XNAnimationFrameDirection.Forward, true));
            base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821073)), new Microsoft.Xna.Framework.Vector2(42f, 52f), StringResolver.ResolveString(-387826371), 0.1f, Core.XNAnimationFrameDirection.Forward, true));
            base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821120)), new Microsoft.Xna.Framework.Vector2(31f, 46f), StringResolver.ResolveString(-387826379), 0.1f, Core.XNAnimationFrameDirection.Forward, true));
            base.AddAnimation(Core.XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387821073)), new Microsoft.Xna.Framework.Vector2(42f, 52f), StringResolver.ResolveString(-387826419), 0.1f, Core.XNAnimationFrameDirection.Forward, true));
            base.GetAnimation(Core.XN4DirectionSprite.SpriteView.Right, 2).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
        }
        base.SetView(Core.XN4DirectionSprite.SpriteView.Up);
        base.SetAnimation(0);
        // The particle pool is created once with room for 50 particles and is reused across every
        // Activate.
        particles = new YellowFlareParticles(EffectSprite.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringResolver.ResolveString(-387825973)), 50);
        particles.SortLevel = 2;
        PointDrops = 2;
    }
    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);
        // Offsets the spawn by up to about a third of the tile on each axis; for a 48-wide tile
        // the X offset is drawn with bounds -16 and 16.
        Microsoft.Xna.Framework.Vector2 offset = new Microsoft.Xna.Framework.Vector2(Core.XNMath.Random.Next(-tile.Width / 3, tile.Width / 3), Core.XNMath.Random.Next(-tile.Height / 3, tile.Height / 3));
        Position = tile.Position + offset;
        Scale = new Microsoft.Xna.Framework.Vector2(1.2f);
        speed = 0.03f;
        Health = 10;
        isWaking = true;
        isDozing = false;
        stateTimer = System.TimeSpan.Zero;
        awakeDuration = System.TimeSpan.FromSeconds(Core.XNMath.RandomBetween(3f, 6f));
        particleTimer = System.TimeSpan.Zero;
        // Starts Inactive so the enemy does not act as awake until the waking animation ends in
        // Update.
        Kind = EffectSprite.EffectKind.Inactive;
        Frame = 1;
        base.SetAnimation(0);
        base.Play(true);
        // Waking starts at 0.3 seconds per frame and is sped up to 0.2 once frame 2 is reached.
        base.CurrentAnimation.FrameTime = 0.3f;
        idleSoundDelay = System.TimeSpan.FromSeconds(Core.XNMath.RandomBetween(0.5f, 3f));
        hasAlerted = false;
        particles.Clear();
        // The collision box is sized from the sprite's width and offset down by half its height; a
        // 40-wide sprite gets a box of 2 by 2.
        this.SetCollisionBox(new Microsoft.Xna.Framework.Vector2(base.Width / 20f), new Microsoft.Xna.Framework.Vector2(0f, base.Height / 2f));
    }
    public override void Update(System.TimeSpan elapsed)
    {
        base.Update(elapsed);
        if (isWaking == true)
        {
            // Switches the waking animation to its faster frame time partway through; the check
            // repeats each update while frame 2 shows.
            if (AnimationController.FrameIndex == 2)
            {
                base.CurrentAnimation.FrameTime = 0.2f;
            }
            // Waking ends on its last frame: the looping index 2 animation starts and Kind becomes
            // Active, which lets the awake branch below run.
            if (AnimationController.FrameIndex == base.CurrentAnimation.FrameCount - 1)
            {
                base.SetAnimation(2);
                base.Play(true);
                isWaking = false;
                Kind = EffectSprite.EffectKind.Active;
            }
        }
        else if (isDozing == true)
        {
            stateTimer += elapsed;
            // A doze lasts 5 seconds, then the enemy goes back through the full waking sequence at
            // the slower 0.3 frame time.
            if (stateTimer.TotalSeconds >= 5d)
            {
                stateTimer = System.TimeSpan.Zero;
                base.SetAnimation(0);
                base.Play(true);
                base.CurrentAnimation.FrameTime = 0.3f;
                isDozing = false;
                isWaking = true;
            }
            else if (AnimationController.FrameIndex == base.CurrentAnimation.FrameCount - 1)
            {
                // Once the doze animation has reached its last frame, the enemy drifts. Wander
                // gets three times the millisecond component of elapsed, so a 16.7 ms frame passes
                // 48 ms.
                Wander(System.TimeSpan.FromMilliseconds(elapsed.Milliseconds * 3));
            }
        }
        else if (Kind == EffectSprite.EffectKind.Active && !IsPaused)
        {
            // Chase range is 200 units from the hero. Direction is recomputed every update even
            // when the enemy wanders instead.
            float distance = Microsoft.Xna.Framework.Vector2.Distance(Hero.Instance.Position, Position);
            direction = Hero.DirectionToPlayer(Position);
            if (distance < 200f)
            {
                // Moves speed times the elapsed milliseconds. At 0.03 and a 16 ms frame that is
                // 0.48 units along direction.
                this.Move(direction * (speed * elapsed.Milliseconds));
                if (hasAlerted == false)
                {
                    alertSound = Core.XNSound.PlayVariantIfFinished(alertSound, StringResolver.ResolveString(-387841854), 0.5f, Core.XNMath.RandomBetween(0.5f, 0.6f), Position, Owner.GetCamera().Position);
                    hasAlerted = true;
                }
            }
            else
            {
                Wander(elapsed);
                // The idle timer only counts down while out of range, so idle sounds pause during
                // a chase.
                idleSoundDelay -= elapsed;
                if (idleSoundDelay.TotalSeconds <= 0d)
                {
                    idleSound = Core.XNSound.PlayVariantIfFinished(idleSound, StringResolver.ResolveString(-387841896), 0.5f, Core.XNMath.RandomBetween(0.5f, 0.6f), Position, Owner.GetCamera().Position);
                    idleSoundDelay = System.TimeSpan.FromSeconds(Core.XNMath.RandomBetween(2f, 5f));
                }
                hasAlerted = false;
            }

            // Counts awake time whether chasing or wandering; once it reaches awakeDuration,
            // animation 1 starts and Kind turns Inactive.
            stateTimer += elapsed;
            if (stateTimer.TotalSeconds >= awakeDuration.TotalSeconds)
            {
                stateTimer = System.TimeSpan.Zero;
                awakeDuration = System.TimeSpan.FromSeconds(Core.XNMath.RandomBetween(5f, 15f));
                base.SetAnimation(1);
                base.Play(true);
                isDozing = true;
                // The particle block below still runs in this same update, so one more particle
                // may be emitted as the doze begins.
                Kind = EffectSprite.EffectKind.Inactive;
            }
            particleTimer += elapsed;
            Microsoft.Xna.Framework.Vector2 emitPosition;
            float minAngle;
            float maxAngle;
            // Emits at most one particle per update, once more than 0.1 seconds have built up,
            // then resets the timer. Leftover time is dropped rather than carried over.
            if (particleTimer.TotalSeconds > 0.10000000149011612)
            {
                emitPosition = default(Microsoft.Xna.Framework.Vector2);
                minAngle = 0f;
                maxAngle = 0f;
                switch (View)
                {
                case Core.XN4DirectionSprite.SpriteView.Up:
                case Core.XN4DirectionSprite.SpriteView.Down:
                    // For Up and Down views, each particle picks left or right at random: 15 units
                    // to that side and 10 units down, each side with its own one-unit-wide angle
                    // range.
                    if (Core.XNMath.Random.Next(2) == 1)
                    {
                        emitPosition = new Microsoft.Xna.Framework.Vector2(Position.X - 15f, Position.Y + 10f);
                        minAngle = 4.212389f;
                        maxAngle = 5.212389f;
                    }
                    else
                    {
                        emitPosition = new Microsoft.Xna.Framework.Vector2(Position.X + 15f, Position.Y + 10f);
                        minAngle = 1.0707964f;
                        maxAngle = 2.0707965f;
                    }
                    break;
                case Core.XN4DirectionSprite.SpriteView.Right:
                case Core.XN4DirectionSprite.SpriteView.Left:
                    // Side views emit from the center, 5 units down, over an angle range two units
                    // wide.
                    emitPosition = new Microsoft.Xna.Framework.Vector2(Position.X, Position.Y + 5f);
                    minAngle = 2.1415927f;
                    maxAngle = 4.141593f;
                    break;
                }
                particles.Add(emitPosition, minAngle, maxAngle);
                particleTimer = System.TimeSpan.Zero;
            }
        }
        // Particle updates run in every state, so particles already emitted keep moving while the
        // enemy wakes or dozes.
        particles.Update(elapsed);
    }
    public override DamageResult TakeHit(int damage, Microsoft.Xna.Framework.Vector2 direction, float knockback)
    {
        // The hit sound is skipped only while dozing, but the damage is always passed to the base
        // class.
        if (isDozing == false)
        {
            hitSound = Core.XNSound.PlayIfFinished(hitSound, StringResolver.ResolveString(-387841931), 0.3f, Core.XNMath.RandomBetween(0.5f, 0.6f), Position, Owner.GetCamera().Position);
        }
        return base.TakeHit(damage, direction, knockback);
    }
    public override void Draw(System.TimeSpan elapsed, Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
    {
        // Particles are drawn before the sprite, so with in-order drawing the sprite appears over
        // them.
        particles.Draw(spriteBatch);
        base.Draw(elapsed, spriteBatch);
    }
}
