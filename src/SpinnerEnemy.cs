/*
 * A wandering spinner ball that damages the hero, active effects, barrels and the chest on
 * contact. It speeds up when Dash is called, and it flips between a normal and a charged texture
 * every three seconds. LoadContent must run before any instance is constructed, because the
 * constructor reads the static textures. Activate binds the screen and target and resets all
 * per-use state, so it has to run before Update or Draw. Update moves the ball through
 * screen.MoveWithCollision, fires shockwave pairs when the ball is big and charged, then calls
 * CheckCollisions. CheckCollisions also updates and recycles those shockwaves.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class SpinnerEnemy : XNSprite
{
    /// <summary>
    /// These textures are shared by every instance and stay unset until LoadContent runs.
    /// </summary>
    private static Texture2D smallTexture;
    private static Texture2D smallChargedTexture;
    private static Texture2D bigTexture;
    private static Texture2D bigChargedTexture;
    private static Texture2D trailTexture;
    private static Texture2D launchParticleTexture;
    private static Texture2D shockwaveTexture;
    private static Texture2D shockwaveParticleTexture;
    private static Texture2D idleTexture;
    private static Texture2D bounceTexture;
    private static Texture2D haloTexture;

    private GameplayScreen screen;
    public TileSprite target;
    private XNParticleSystem trailParticles;
    private XNParticleSystem launchParticles;
    private XNParticleSystem burstParticles;

    private Vector2 direction;
    /// <summary>
    /// This field is passed by ref to MoveWithCollision, which may change it, and it is then copied
    /// into the Position property.
    /// </summary>
    private Vector2 position;
    private float speed;

    private bool isLaunched;
    private TimeSpan launchTimer;
    private TimeSpan shockwaveTimer;
    private static SoundEffect catchSound;
    /// <summary>
    /// This is static, so the sound instance stored by one spinner's Dash is the one the next
    /// spinner's Dash passes back in.
    /// </summary>
    private static SoundEffectInstance launchSoundInstance;

    public bool isBig;
    public bool isAnimated;
    public bool isHaloVisible;
    private XNAnimatedSprite animatedSprite;
    private XNSprite haloSprite;

    private bool isCharged;
    private TimeSpan chargeTimer;
    /// <summary>
    /// This only advances while isAnimated is true, and Dash needs it at 0.2 seconds or more before
    /// it toggles the halo.
    /// </summary>
    private TimeSpan bounceTimer;

    /// <summary>
    /// Six pooled shockwaves are kept, and each volley takes two of them.
    /// </summary>
    private XNPool<Projectile> shockwavePool;

    public SpinnerEnemy()
    {
        SortLevel = 3;
        animatedSprite = new XNAnimatedSprite();
        animatedSprite.AddAnimation(new XNAnimation());
        animatedSprite.Animations[0].Initialise(idleTexture, new Vector2(26, 36), StringResolver.ResolveString(-387817060), 0.2f, XNAnimationFrameDirection.Forward, true);
        animatedSprite.Animations[1].Initialise(bounceTexture, new Vector2(28, 36), StringResolver.ResolveString(-387816977), 0.2f, XNAnimationFrameDirection.Forward, true);
        // Each origin is half its frame width, 26 / 2 = 13 and 28 / 2 = 14, at the same height of
        // 25.
        animatedSprite.Animations[0].FrameOrigin = new Vector2(13, 25);
        animatedSprite.Animations[1].FrameOrigin = new Vector2(14, 25);
        animatedSprite.SortLevel = 3;

        haloSprite = new XNSprite(haloTexture);
        trailParticles = new SteamCloud(trailTexture, 50);
        trailParticles.SortLevel = 4;
        launchParticles = new BloodSpray(launchParticleTexture, 50);
        launchParticles.SortLevel = 2;
        burstParticles = new LongBurstParticles(trailTexture, 5);
        burstParticles.SortLevel = 2;

        // SortLevel is set once here for every pooled projectile rather than each time one is
        // taken.
        shockwavePool = new XNPool<Projectile>(6);
        foreach (XNPool<Projectile>.Node node in shockwavePool.AllNodes)
        {
            node.Item.SortLevel = 3;
        }
    }

    public static void LoadContent(ContentManager contentManager)
    {
        smallTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387816968));
        smallChargedTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387817009));
        bigTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387817005));
        bigChargedTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387816903));
        idleTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387816956));
        bounceTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387816864));
        haloTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387827226));
        trailTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387826728));
        launchParticleTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387825973));
        shockwaveTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387816890));
        shockwaveParticleTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387816790));
        catchSound = contentManager.Load<SoundEffect>(StringResolver.ResolveString(-387839114));
    }

    /// <summary>
    /// Every piece of per-use state is reset here, so a pooled spinner carries nothing over from
    /// its last use.
    /// </summary>
    public void Activate(GameplayScreen level, TileSprite user, bool big, bool animated)
    {
        screen = level;
        target = user;
        isBig = big;
        isAnimated = animated;

        // Initialise runs before Position and Scale are set; Update saves and restores position
        // and rotation around the same call.
        Initialise(big ? bigTexture : smallTexture);
        position = user.Position;
        Position = user.Position;
        Scale = new Vector2(2);
        if (isAnimated)
        {
            animatedSprite.SetAnimation(0);
            animatedSprite.Position = Position;
            haloSprite.Position = Position;
        }

        isHaloVisible = false;
        // The ball starts on a random heading at the base speed of 2.
        direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
        speed = 2;

        isLaunched = false;
        launchTimer = TimeSpan.Zero;

        shockwaveTimer = TimeSpan.Zero;

        isCharged = false;
        chargeTimer = TimeSpan.Zero;
        bounceTimer = TimeSpan.Zero;

        // The particles are cleared so that a reused spinner does not show the previous trail.
        trailParticles.Clear();
        launchParticles.Clear();
        burstParticles.Clear();
    }

    public void Update(TimeSpan elapsed)
    {
        // This counts whether or not the ball is launched. For example, it becomes charged at 3 s,
        // uncharged at 6 s, and charged again at 9 s.
        chargeTimer += elapsed;
        if (chargeTimer.TotalSeconds >= 3)
        {
            Vector2 currentPosition = Position;
            float rotation = Rotation;

            isCharged = !isCharged;
            chargeTimer = TimeSpan.Zero;

            if (isCharged)
            {
                Initialise(isBig ? bigChargedTexture : smallChargedTexture);
            }
            else
            {
                Initialise(isBig ? bigTexture : smallTexture);
            }

            // The transform saved before Initialise is restored here, and the scale is set back to
            // 2 to match Activate.
            Position = currentPosition;
            Rotation = rotation;
            Scale = new Vector2(2);
        }

        if (isLaunched)
        {
            launchTimer += elapsed;
            // A launch ends only after more than 3 seconds, and speed then drops from the dash
            // value back to 2.
            if (launchTimer.TotalSeconds > 3)
            {
                isLaunched = false;
                launchTimer = TimeSpan.Zero;
                speed = 2;
            }

            // While launched, the ball spins backwards at 10 rad/s and leaves a trail shading from
            // yellow to orange-red.
            Rotation -= 10 * (float)elapsed.TotalSeconds;
            trailParticles.Add(Position, Color.Yellow, Color.OrangeRed);
        }
        else
        {
            if (isBig)
            {
                // A big ball spins at 6 rad/s, or at only 0.2 rad/s while charged, and keeps its
                // heading.
                Rotation += isCharged ? 0.2f * (float)elapsed.TotalSeconds : 6 * (float)elapsed.TotalSeconds;
            }
            else
            {
                // A small ball wanders by turning up to 0.2 rad either way on each call, and this
                // turn is not scaled by elapsed time.
                direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(direction) + XNMath.RandomBetween(-0.2f, 0.2f));
                Rotation += 5 * (float)elapsed.TotalSeconds;
            }

            trailParticles.Add(Position);
        }

        // A big, charged ball moves at half speed, so 2 becomes 1 and a dash speed of 4 becomes 2.
        screen.MoveWithCollision(ref target, ref position, ref direction, isBig && isCharged ? speed * 0.5f : speed);
        Position = position;

        // Big ball shockwave.
        if (isBig && isCharged)
        {
            shockwaveTimer += elapsed;

            // A pair is fired only after more than 0.5 s and when at least two nodes are free. If
            // fewer are free, the timer keeps growing and the pair fires as soon as nodes return.
            if (shockwaveTimer.TotalSeconds > 0.5f && shockwavePool.AvailableCount > 1)
            {
                Projectile shockwaveOne = shockwavePool.Get().Item;
                shockwaveOne.Initialize(screen, target, shockwaveTexture, shockwaveParticleTexture, 1, Position, XNMath.DirectionFromAngle(Rotation), 0.5f, 0);

                Projectile shockwaveTwo = shockwavePool.Get().Item;
                // The second shockwave travels opposite the first (Rotation plus π), and both
                // follow the current spin angle.
                shockwaveTwo.Initialize(screen, target, shockwaveTexture, shockwaveParticleTexture, 1, Position, XNMath.DirectionFromAngle(Rotation + MathHelper.Pi), 0.5f, 0);
                shockwaveTimer = TimeSpan.Zero;
            }
        }

        if (isAnimated)
        {
            animatedSprite.Position = Position;
            haloSprite.Position = Position;
            bounceTimer += elapsed;
        }

        trailParticles.Update(elapsed);
        launchParticles.Update(elapsed);
        burstParticles.Update(elapsed);

        // Collisions are tested after the move, so they use this frame's position.
        CheckCollisions(elapsed);
    }

    /// <summary>
    /// The ball itself is never used up: each overlapping target has TakeHit called on every call
    /// where the circles meet.
    /// </summary>
    private void CheckCollisions(TimeSpan elapsed)
    {
        // Player collides with ball.
        if (!Hero.Instance.IsDashing && XNMath.CirclesIntersect(Hero.Instance.GetPickupCircle(), BoundingCircle()))
        {
            Hero.Instance.TakeHit(1, XNMath.GetDirection(Position, Hero.Instance.Position), true);
        }

        // Enemies collide with ball.
        for (int i = 0; i < EffectSprite.ActiveEffects.Count; i++)
        {
            EffectSprite enemy = EffectSprite.ActiveEffects[i];
            if (enemy.Kind == EffectSprite.EffectKind.Active && XNMath.CirclesIntersect(enemy.BoundingCircle(), BoundingCircle()))
            {
                // The third argument is 10 here, compared with 5 for a shockwave hit.
                enemy.TakeHit(1, XNMath.GetDirection(Position, enemy.Position), 10);
            }
        }

        // Barrels collide with ball.
        foreach (var node in screen.explosiveContainers.ActiveNodes)
        {
            ExplosiveContainer barrel = node.Item;
            if (barrel.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(barrel.BoundingCircle(), BoundingCircle()))
            {
                // Barrels and the chest are hit along the ball's travel direction, not along the
                // line from the ball to them.
                barrel.TakeHit(1, direction, false);
            }
        }

        // The chest is only hit while one exists and it is still in its Initalise state.
        if (screen.hasChest && screen.chest.State == Chest.ChestState.Initalise && XNMath.CirclesIntersect(screen.chest.BoundingCircle(), BoundingCircle()))
        {
            screen.chest.Hit(1, direction);
        }

        // Big ball shockwaves.
        if (isBig)
        {
            // Shockwaves are updated here rather than in Update, and only while isBig is true.
            foreach (var node in shockwavePool.ActiveNodes)
            {
                Projectile shockwave = node.Item;
                shockwave.Update(elapsed);

                // Player collides with shockwave.
                if (shockwave.Phase != Projectile.BallPhase.Dead && Hero.Instance.State == Hero.PlayerState.Alive && !Hero.Instance.IsDashing && XNMath.CirclesIntersect(Hero.Instance.BoundingCircle(), shockwave.BoundingCircle()))
                {
                    Hero.Instance.TakeHit(1, shockwave.Velocity, true);
                    shockwave.Phase = Projectile.BallPhase.Dead;
                }

                // Enemies collide with shockwave.
                if (shockwave.Phase != Projectile.BallPhase.Dead)
                {
                    // The loop does not stop once the shockwave is marked Dead, so one shockwave
                    // can hit several overlapping enemies in the same frame, but it then skips the
                    // barrel check.
                    for (int i = 0; i < EffectSprite.ActiveEffects.Count; i++)
                    {
                        EffectSprite enemy = EffectSprite.ActiveEffects[i];
                        if (enemy.Kind == EffectSprite.EffectKind.Active && XNMath.CirclesIntersect(enemy.BoundingCircle(), shockwave.BoundingCircle()))
                        {
                            enemy.TakeHit(shockwave.Damage, shockwave.Velocity, 5);
                            shockwave.Phase = Projectile.BallPhase.Dead;
                        }
                    }
                }
                
                // Barrels collide with shockwave.
                if (shockwave.Phase != Projectile.BallPhase.Dead)
                {
                    foreach (var barrelNode in screen.explosiveContainers.ActiveNodes)
                    {
                        ExplosiveContainer barrel = barrelNode.Item;
                        if (barrel.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(barrel.BoundingCircle(), shockwave.BoundingCircle()))
                        {
                            barrel.TakeHit(1, shockwave.Velocity, false);
                            shockwave.Phase = Projectile.BallPhase.Dead;
                        }
                    }
                }

                // Shockwaves marked Dead, here or by their own Update, are only flagged inside the
                // loop and returned afterwards, so ActiveNodes is not changed while it is being
                // enumerated.
                if (shockwave.Phase == Projectile.BallPhase.Dead)
                {
                    shockwavePool.FlagForReturn(node);
                }
            }

            shockwavePool.ReturnAllFlagged();
        }
    }

    /// <summary>
    /// A dash sets speed to 4 and restarts the 3-second launch window that Update counts down.
    /// </summary>
    public void Dash(Vector2 direction)
    {
        this.direction = direction;
        speed = 4;
        isLaunched = true;
        launchTimer = TimeSpan.Zero;

        // The particles shoot out in the opposite direction of the input.
        float minAngle, maxAngle;
        // A zero input has no angle, so the particles spread all the way around instead.
        if (direction != Vector2.Zero)
        {
            // Otherwise the particles form a 1-radian cone centred opposite the input, for example
            // ±0.5 rad around π when the input points along angle 0.
            float angle = XNMath.AngleFromDirection(-direction);
            minAngle = angle - 0.5f;
            maxAngle = angle + 0.5f;
        }
        else
        {
            minAngle = 0;
            maxAngle = MathHelper.TwoPi;
        }

        launchParticles.Add(Position, Color.White, Color.White, minAngle, maxAngle);

        launchSoundInstance = XNSound.PlayIfFinished(launchSoundInstance, StringResolver.ResolveString(-387835840), 1, 0, Position, screen.GetCamera().Position);

        // The halo toggles only on an animated, uncharged ball, and only 0.2 s or more after the
        // last toggle.
        if (isAnimated && !isCharged && bounceTimer.TotalSeconds >= 0.2f)
        {
            isHaloVisible = !isHaloVisible;
            if (isHaloVisible)
            {
                animatedSprite.SetAnimation(1);

                burstParticles.Add(Position, Color.White, Color.LightGreen, 0, MathHelper.TwoPi);
                XNSound.Play(catchSound, 1, 0, Position, screen.GetCamera().Position);

                // Turning the halo on drops speed back to 2 even though isLaunched stays true, so
                // the 3-second window still runs and still spins the ball.
                speed = 2;
            }
            else
            {
                animatedSprite.SetAnimation(0);
            }

            bounceTimer = TimeSpan.Zero;
        }
    }

    public void Draw(TimeSpan elapsed, SpriteBatch spriteBatch)
    {
        // The particles are drawn beneath the body, the animation is drawn over it, and shockwaves
        // come last. The halo is drawn separately through DrawHalo.
        trailParticles.Draw(spriteBatch);
        launchParticles.Draw(spriteBatch);
        burstParticles.Draw(spriteBatch);
        base.Draw(spriteBatch);
        if (isAnimated)
        {
            animatedSprite.Draw(elapsed, spriteBatch);
        }

        if (isBig)
        {
            foreach (var node in shockwavePool.ActiveNodes)
            {
                node.Item.Draw(spriteBatch);
            }
        }
    }

    public void DrawHalo(SpriteBatch spriteBatch)
    {
        if (isHaloVisible)
        {
            // The halo grows by 0.1 for each animation frame, so frame 3 gives a scale of 2.3.
            haloSprite.Scale = new Vector2(2 + animatedSprite.AnimationController.FrameIndex * 0.1f);
            haloSprite.Draw(spriteBatch);
        }
    }
}
