using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;
using Microsoft.Xna.Framework.Audio;

/// <summary>
/// Breakable light with three spawn modes. LIGHT flashes on a hit. HIT toggles between hit and
/// recovered. CHARGE absorbs 18 damage before toggling the same way. LoadTextures must run before
/// construction, because the constructor reads the shared static textures.
/// </summary>
public sealed class LightSprite : XNAnimatedSprite
{
    //light's textures
    private static Texture2D unlockedTexture;
    private static Texture2D lockedTexture;
    private static Texture2D lockedWaitTexture;
    private static Texture2D unlockedWaitTexture;
    private static Texture2D seppukuTexture;
    private static Texture2D readyTexture;
    private static Texture2D lightTexture;
    private static Texture2D mirrorLightTexture;
    private static Texture2D sparkleTexture;
    private static Texture2D[] lightsTexture;
    
    //light's texture
    private XNSprite lightSprite;
    private Color lightColour;

    //new mirror light's texture
    private XNSprite mirrorLightSprite;
    private XNSprite lightsSprite;

    //this light's state
    public LightState State;
    //if the light has been hit
    public bool IsHit;
    //if the light has flashed
    public bool HasFlashed;
    //if the charge has finished
    private bool hasFinished;
    private GameplayScreen screen;
    public TileSprite Arena;
    //if this is a bright light
    public bool IsBright;

    //trigger other events
    private List<BeamKind> pendingBeams;
    private List<Particle.ParticleKind> pendingShots;
    private XNParticleSystem particles;
    private XNParticleSystem seppukuParticles;
    private XNParticleSystem dominateParticles;
    //sounds
    private static SoundEffect unlockedSound;
    private static SoundEffect dominatedSound;
    private static SoundEffect seppukuSound;
    private static SoundEffect victorySound;
    private TimeSpan animationTimer;
    private TimeSpan waitTimer;
    private int fullCharge;
    private int chargeLeft;
    private int chargeStage;

    /// <summary>
    /// Sprites, pending lists and particle systems are created once here, so a reused light is set
    /// up again through Reset and the Spawn methods.
    /// </summary>
    public LightSprite()
    {
        lightSprite = new XNSprite(lightTexture);
        //create new sprites to use with our effect
        mirrorLightSprite = new XNSprite(mirrorLightTexture);
        mirrorLightSprite.Scale = new Vector2(2.0f);
        //sort level for our mirror light
        mirrorLightSprite.SortLevel = 7;
        lightsSprite = new XNSprite();
        //sort level for our lights
        lightsSprite.SortLevel = 7;

        pendingBeams = new List<BeamKind>();
        pendingShots = new List<Particle.ParticleKind>();

        //define a sort level for the light
        SortLevel = 6;

        //light sparkle
        particles = new LongBurstParticles(sparkleTexture, 5);
        particles.SortLevel = 6;

        //seppuku spark
        seppukuParticles = new BloodSpray(sparkleTexture, 50);
        seppukuParticles.SortLevel = 2;

        //dominate spark
        dominateParticles = new ShortBurstParticles(sparkleTexture, 25);
        dominateParticles.SortLevel = 2;
    }

    /// <summary>
    /// Loads content for the light class
    /// </summary>
    /// <param name="Content">The content manager to use</param>
    public static void LoadTextures(ContentManager Content)
    {
        unlockedTexture = Content.Load<Texture2D>("Enviroment/ChestUnlocked");
        lockedTexture = Content.Load<Texture2D>("Enviroment/ChestLocked");
        lockedWaitTexture = Content.Load<Texture2D>("Enviroment/ChestLockedWait");
        unlockedWaitTexture = Content.Load<Texture2D>("Enviroment/ChestUnlockedWait");
        seppukuTexture = Content.Load<Texture2D>("Enviroment/ChestSeppuku");
        readyTexture = Content.Load<Texture2D>("Enviroment/ChestReady");

        // Indexed by chargeStage: 0 when the charge is full, 1 at the halfway point, 2 once the
        // charge reaches zero.
        lightsTexture = new Texture2D[3];
        lightsTexture[0] = Content.Load<Texture2D>("Enviroment/ChestLights");
        lightsTexture[1] = Content.Load<Texture2D>("Enviroment/ChestLightsMirror");
        lightsTexture[2] = Content.Load<Texture2D>("Enviroment/ChestLightsBlank");
        //create new texture for mirror light
        lightTexture = Content.Load<Texture2D>("GameArea/MirrorLight");
        mirrorLightTexture = Content.Load<Texture2D>(StringResolver.ResolveString(-387839123));

        sparkleTexture = Content.Load<Texture2D>("GameArea/ChestSparkle");

        unlockedSound = Content.Load<SoundEffect>("Sound/Chestopen");
        dominatedSound = Content.Load<SoundEffect>("Sound/Chestdominated");
        seppukuSound = Content.Load<SoundEffect>("Sound/ChestSeppuku");
        victorySound = Content.Load<SoundEffect>("Sound/Victory");
    }

    /// <summary>
    /// Resets the light class into an inactive state
    /// </summary>
    /// <param name="position">The position of the light</param>
    public void Reset(Vector2 position)
    {
        // NONE makes Draw skip everything and keeps DrawShadow from changing the glow scale.
        State = LightState.NONE;
        lightColour = new Color(255, 255, 255);
        lightSprite.Scale = new Vector2(2.0f);
    }

    /// <summary>
    /// Initialises the light class in a lit state
    /// </summary>
    /// <param name="position">The position of the light</param>
    /// <param name="rotation">The rotation of the light</param>
    /// <param name="_screen">The gameplay screen to use for looking at stats and doing checks</param>
    /// <param name="_arena">The tile the light belongs to</param>
    /// <param name="_isBright">If this is a bright light</param>
    public void SpawnLight(Vector2 position, float rotation, GameplayScreen _screen, TileSprite _arena, bool _isBright)
    {
        IsBright = _isBright;
        State = LightState.LIGHT;
        if (_isBright)
        {
            CurrentAnimation.Initialise(lockedTexture, new Vector2(36, 33), "Default", 0.2f, XNAnimationFrameDirection.Forward, true);
        }
        else
        {
            CurrentAnimation.Initialise(unlockedTexture, new Vector2(36, 33), "Default", 0.2f, XNAnimationFrameDirection.Forward, true);
        }
        // The Scale set just after this overrides the size InitialiseCommon leaves on the sprite.
        InitialiseCommon(position, rotation, _screen, _arena);
        Scale = new Vector2(1.5f);
        if (_isBright)
        {   //blue
            lightColour = new Color(220, 220, 255);
        }
        else
        {   //white
            lightColour = new Color(255, 255, 255);
        }
    }

    /// <summary>
    /// Initialises the light class in a hit state
    /// </summary>
    /// <param name="position">The position of the light</param>
    /// <param name="rotation">The rotation of the light</param>
    /// <param name="_screen">The gameplay screen to use for looking at stats and doing checks</param>
    /// <param name="_arena">The tile the light belongs to</param>
    public void SpawnHit(Vector2 position, float rotation, GameplayScreen _screen, TileSprite _arena)
    {
        State = LightState.HIT;
        CurrentAnimation.Initialise(lockedWaitTexture, new Vector2(36, 33), "Default", 0.2f, XNAnimationFrameDirection.Forward, true);
        InitialiseCommon(position, rotation, _screen, _arena);
        Scale = new Vector2(2.0f);
        lightColour = new Color(255, 220, 220);
        // Toggling waits until 0.2 s of drawn time have passed since spawning.
        animationTimer = TimeSpan.Zero;
    }

    /// <summary>
    /// Initialises the light class in a charging state
    /// </summary>
    /// <param name="position">The position of the light</param>
    /// <param name="rotation">The rotation of the light</param>
    /// <param name="_screen">The gameplay screen to use for looking at stats and doing checks</param>
    /// <param name="_arena">The tile the light belongs to</param>
    public void SpawnCharge(Vector2 position, float rotation, GameplayScreen _screen, TileSprite _arena)
    {
        State = LightState.CHARGE;
        CurrentAnimation.Initialise(seppukuTexture, new Vector2(36, 33), "Default", 0.2f, XNAnimationFrameDirection.Forward, true);
        InitialiseCommon(position, rotation, _screen, _arena);
        Scale = new Vector2(2.0f);
        lightColour = new Color(255, 220, 255);
        animationTimer = TimeSpan.Zero;
        waitTimer = TimeSpan.Zero;
        // Set after InitialiseCommon, which resets these to 1 and hasFinished to true. With 18,
        // the halfway switch happens at 9 or less.
        chargeLeft = 18;
        fullCharge = 18;
        hasFinished = false;
    }

    /// <summary>
    /// Setups the common variables used in the light initialisation methods
    /// </summary>
    /// <param name="position">The position of the light</param>
    /// <param name="rotation">The rotation of the light</param>
    /// <param name="_screen">The gameplay screen to use for looking at stats and doing checks</param>
    /// <param name="_arena">The tile the light belongs to</param>
    private void InitialiseCommon(Vector2 position, float rotation, GameplayScreen _screen, TileSprite _arena)
    {
        Position = position;
        Rotation = rotation;

        lightSprite.Position = Position;

        //new mirror light
        mirrorLightSprite.Position = position;
        mirrorLightSprite.Rotation = rotation;
        //our lights texture
        lightsSprite.Initialise(lightsTexture[0]);
        lightsSprite.Position = Position;
        lightsSprite.Rotation = Rotation;
        lightsSprite.Scale = new Vector2(2.0f);

        screen = _screen;
        Arena = _arena;

        // Cleared so a reused light never releases beams or shots queued during an earlier spawn.
        pendingBeams.Clear();
        pendingShots.Clear();
        IsHit = false;
        HasFlashed = false;
        fullCharge = 1;
        chargeLeft = 1;
        chargeStage = 0;
        // LIGHT and HIT lights count as finished from the start. Only SpawnCharge clears this
        // flag.
        hasFinished = true;
    }

    /// <summary>
    /// Adds a beam to be released when the light is hit
    /// </summary>
    /// <param name="beam"></param>
    public void AddBeam(BeamKind beam)
    {
        pendingBeams.Add(beam);
    }

    /// <summary>
    /// Adds a shot to be released when the light is hit
    /// </summary>
    /// <param name="shot"></param>
    public void AddShot(Particle.ParticleKind shot)
    {
        pendingShots.Add(shot);
    }

    /// <summary>
    /// Handles the light taking a hit
    /// </summary>
    /// <param name="damage">The damage dealt</param>
    /// <param name="direction">The direction of the hit</param>
    public void TakeDamage(int damage, Vector2 direction)
    {
        //spread the particles back towards the source
        float angle = XNMath.AngleFromDirection(-direction);
        // A cone of ±1 radian around the reverse of the hit direction, so particles fly back
        // toward the source.
        float minAngle = angle - 1.0f;
        float maxAngle = angle + 1.0f;

        //release everything the light was holding
        foreach (BeamKind beam in pendingBeams)
        {
            PooledUnitSprite.SpawnAt(beam, Position, 0.0f, MathHelper.TwoPi, screen, Arena);
        }
        pendingBeams.Clear();
        foreach (Particle.ParticleKind shot in pendingShots)
        {
            ParticleSystem2.Spawn(shot, 1, Position, 0.0f, MathHelper.TwoPi, screen, Arena);
        }
        // Clearing the lists means queued items are released only by the first hit after queuing.
        pendingShots.Clear();

        if (State == LightState.HIT)
        {
            // animationTimer advances only in Draw, so toggles are at least 0.2 s of drawn time
            // apart. Faster hits still release pending items but do not toggle.
            if (animationTimer.TotalSeconds >= 0.2f)
            {   //toggle between hit and recovered
                if (IsHit)
                {
                    Recover();
                }
                else
                {
                    Collect();
                }
                animationTimer = TimeSpan.Zero;
            }
        }
        else if (State == LightState.CHARGE)
        {
            if (hasFinished)
            {
                if (animationTimer.TotalSeconds >= 0.2f)
                {   //toggle between hit and recovered
                    if (IsHit)
                    {
                        Recover();
                    }
                    else
                    {
                        Collect();
                    }
                    animationTimer = TimeSpan.Zero;
                }
            }
            else
            {
                // Clamped so overkill still lands on exactly 0. For example, 5 left and 8 damage
                // gives 0.
                chargeLeft -= damage;
                if (chargeLeft < 0)
                {
                    chargeLeft = 0;
                }
                //which state are we in
                bool addParticle = false;
                if (chargeLeft == 0)
                {
                    chargeStage = 2;
                    hasFinished = true;
                    addParticle = true;
                }
                else if (chargeLeft <= fullCharge / 2 && chargeStage == 0)
                {
                    chargeStage = 1;
                    addParticle = true;
                }
                if (addParticle)
                {
                    // Initialise resets the sprite, so the transform is saved and restored around
                    // it.
                    var position = lightsSprite.Position;
                    var rotation = lightsSprite.Rotation;
                    var scale = lightsSprite.Scale;

                    lightsSprite.Initialise(lightsTexture[chargeStage]);

                    lightsSprite.Position = position;
                    lightsSprite.Rotation = rotation;
                    lightsSprite.Scale = scale;
                    GameScreen.Instance.Vibrate(Hero.Instance.Player, 5.0f, TimeSpan.FromMilliseconds(50.0f));
                }

                // The final hit plays the victory sound. Every other charge hit plays the seppuku
                // sound.
                XNSound.Play(chargeStage == 2 ? victorySound : seppukuSound, volume: 1.0f, pitch: 0.0f, position: Position, listener: screen.GetPlayer().Position);
                seppukuParticles.Add(Position, Color.White, Color.White, minAngle, maxAngle);
            }
        }
        else
        {
            // Any state other than HIT and CHARGE reaches here, which in practice means LIGHT.
            if (IsBright)
            {
                particles.Add(Position, Color.White, Color.LightBlue, minAngle, maxAngle);
                XNSound.Play(unlockedSound, volume: 1.0f, pitch: 0.0f, position: Position, listener: screen.GetPlayer().Position);
                HasFlashed = true;
            }
            else
            {
                seppukuParticles.Add(Position, Color.White, Color.White, minAngle, maxAngle);
                //spray along the hit direction
                angle = XNMath.AngleFromDirection(direction);
                minAngle = angle - 2.0f;
                maxAngle = angle + 2.0f;
                ParticleSpawner.Spawn(10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), Position, minAngle, maxAngle, 2.0f, 20.0f, screen, Arena);
                XNSound.Play(unlockedSound, volume: 1.0f, pitch: 0.0f, position: Position, listener: screen.GetPlayer().Position);
                HasFlashed = true;
            }
            // Time-attack runs are not counted. SteamManager.Manager is only non-null between a
            // successful Initialise and Shutdown.
            if (!GameScreen.Instance.IsTimeAttack)
            {
                SteamManager.Manager.AddToStat(PlayerStat.STAT_LIGHTSDESTROYED, 1);
            }
        }
    }

    /// <summary>
    /// Switches the light into its hit state
    /// </summary>
    public void Collect()
    {
        // Any state other than HIT takes the else branch. TakeDamage only reaches it from a
        // finished CHARGE light.
        if (State == LightState.HIT)
        {
            CurrentAnimation.Initialise(unlockedWaitTexture, new Vector2(36, 33), "Default", 0.2f, XNAnimationFrameDirection.Forward, true);
            Play(true);
            lightColour = new Color(220, 255, 220);
            //Create the texture sparkle particles
            particles.Add(Position, Color.White, Color.LightGreen, 0.0f, MathHelper.TwoPi);
            // Next(2) returns 0 or 1, so this is a 50% chance. Next(3) + 1 adds 1 to 3 objects.
            if (!GameScreen.Instance.IsTimeAttack && XNMath.Random.Next(2) == 1)
            {
                screen.AddObjects(XNMath.Random.Next(3) + 1);
            }
        }
        else
        {
            CurrentAnimation.Initialise(readyTexture, new Vector2(36, 33), "Default", 0.2f, XNAnimationFrameDirection.Forward, true);
            Play(true);
            lightColour = new Color(255, 220, 255);
            //Create the texture sparkle particles
            particles.Add(Position, Color.White, Color.Purple, 0.0f, MathHelper.TwoPi);
            screen.SpawnGem();
        }
        XNSound.Play(dominatedSound, volume: 1.0f, pitch: 0.0f, position: Position, listener: screen.GetPlayer().Position);
        IsHit = true;
    }

    /// <summary>
    /// Switches the light back out of its hit state
    /// </summary>
    public void Recover()
    {
        if (State == LightState.HIT)
        {
            CurrentAnimation.Initialise(lockedWaitTexture, new Vector2(36, 33), "Default", 0.2f, XNAnimationFrameDirection.Forward, true);
            Play(true);
            lightColour = new Color(255, 220, 220);
        }
        else
        {
            CurrentAnimation.Initialise(seppukuTexture, new Vector2(36, 33), "Default", 0.2f, XNAnimationFrameDirection.Forward, true);
            Play(true);
            lightColour = new Color(255, 220, 255);
        }
        IsHit = false;
    }

    /// <summary>
    /// Overridden draw method
    /// </summary>
    /// <param name="gameTime"></param>
    /// <param name="spriteBatch"></param>
    public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
    {
        // Particle updates and the timers advance only here, so they stop while the light is not
        // being drawn. gameTime is added as the elapsed time for the frame.
        if (State != LightState.NONE)
        {
            if (State == LightState.CHARGE)
            {
                if (!hasFinished)
                {
                    waitTimer += gameTime;
                    // While the charge is unfinished, a purple burst appears every 5 s of drawn
                    // time.
                    if (waitTimer.TotalSeconds > 5)
                    {
                        dominateParticles.Add(Position, Color.White, Color.Purple);
                        waitTimer = TimeSpan.Zero;
                    }
                }
                lightsSprite.Draw(spriteBatch);
                seppukuParticles.Update(gameTime);
                seppukuParticles.Draw(spriteBatch);
                dominateParticles.Update(gameTime);
                dominateParticles.Draw(spriteBatch);
            }

            // The body and sparkle particles appear only once finished. An unfinished charge shows
            // only the lights overlay and its particles.
            if (hasFinished)
            {
                if (!HasFlashed)
                {
                    base.Draw(gameTime, spriteBatch);
                }
                else
                {
                    mirrorLightSprite.Draw(spriteBatch);
                }

                particles.Update(gameTime);
                particles.Draw(spriteBatch);

                // This is the only place animationTimer grows, which is what the 0.2 s toggle
                // delay in TakeDamage measures.
                if (State == LightState.HIT || State == LightState.CHARGE)
                {
                    animationTimer += gameTime;
                }
            }
        }
    }

    /// <summary>
    /// Draws the light's glow
    /// </summary>
    /// <param name="spriteBatch"></param>
    public void DrawShadow(SpriteBatch spriteBatch)
    {
        // a flashed light gives no more glow
        if (!HasFlashed)
        {
            if (State != LightState.NONE)
            {
                // The glow pulses with the animation frame. For example, frame 3 gives scale 2.3.
                // For NONE, the last scale is kept.
                lightSprite.Scale = new Vector2(2.0f + (AnimationController.FrameIndex * 0.1f));
            }
            lightSprite.Draw(spriteBatch);
        }
    }

    /// <summary>
    /// Gets the bounding circle for the light
    /// </summary>
    /// <returns></returns>
    public Circle GetBounds()
    {
        // A fixed radius of 30 that ignores Scale.
        return new Circle(Position, 30);
    }
}

/// <summary>
/// Keeps one attack type by priority: Marked &gt; Stunned &gt; Slowed &gt; Blasted &gt; None.
/// Exclusions apply only to requested types, not to one already current.
/// </summary>
public sealed class ModeSelector
{
    //our attack types
    public AttackType Current;
    public XNHashSet<AttackType> Excluded;

    public ModeSelector()
    {
        Excluded = new XNHashSet<AttackType>(4);
    }

    /// <summary>
    /// Tries to select an attack type, lower types take precedence over higher ones
    /// </summary>
    /// <param name="type">The attack type to select</param>
    /// <returns>True if the type was selected and false if it was excluded or lost to the current type</returns>
    public bool TrySelect(AttackType type)
    {
        // Returns true only when Current actually changes. Requesting None never changes it, so
        // only Reset goes back to None.
        bool status = false;

        if (!Excluded.Contains(type) && Current != type)
        {   // we can add
            // The || means a higher-priority current type blocks lower requests. For example,
            // Current Stunned and type Slowed enters the Stunned branch and returns false.
            if (type == AttackType.Marked || Current == AttackType.Marked)
            {   // marked wins over everything else
                if (Current != AttackType.Marked)
                {
                    Current = AttackType.Marked;
                    status = true;
                }
            }
            else if (type == AttackType.Stunned || Current == AttackType.Stunned)
            {   // stunned wins over the remaining types
                if (Current != AttackType.Stunned)
                {
                    Current = AttackType.Stunned;
                    status = true;
                }
            }
            else if (type == AttackType.Slowed || Current == AttackType.Slowed)
            {   // slowed wins over blasted
                if (Current != AttackType.Slowed)
                {
                    Current = AttackType.Slowed;
                    status = true;
                }
            }
            else if (type == AttackType.Blasted || Current == AttackType.Blasted)
            {   // blasted only wins over no type
                if (Current != AttackType.Blasted)
                {
                    Current = AttackType.Blasted;
                    status = true;
                }
            }
        }

        return status;
    }

    /// <summary>
    /// Sets the attack types that can't be selected
    /// </summary>
    /// <param name="types"></param>
    public void SetExcluded(AttackType[] types)
    {
        // Replaces the previous exclusions rather than adding to them. Duplicates in types
        // collapse in the set.
        Excluded.Clear();
        for (int index = 0; index < types.Length; index++)
        {
            Excluded.Add(types[index]);
        }
    }

    /// <summary>
    /// Resets all types back to original values
    /// </summary>
    public void Reset()
    {
        Current = AttackType.None;
        Excluded.Clear();
    }
}
