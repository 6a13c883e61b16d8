/*
 * Runs breakable floor containers. LoadContent fills the shared per-kind texture lists, sounds and
 * sprites once. After that, each instance is placed with Setup or restored with Reset. Hits arrive
 * through TakeHit, which lowers health, swaps between intact, cracked and broken textures at
 * thirds of maximum health, and throws pieces from a pool of ten Puff sprites. When health reaches
 * zero it calls Destroy, which spawns at most one of sparks, particles or a drop, releases queued
 * beams, throws the remaining pieces, plays feedback and marks the container destroyed. The pieces
 * and sprays keep updating and drawing after destruction, but the container, its shadow and its
 * overlays are drawn only while it stands.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;


//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Breakable containers that crack in stages, scatter debris and drop loot; some can be set alight or explode
/// </summary>
public sealed partial class ExplosiveContainer : XNSprite
{
    #region Variables - Private/Protected

    /// <summary>
    /// Each of these six arrays holds one list per kind, indexed by (int)ContainerKind. The intact,
    /// cracked and broken lists are indexed by the same variant number, so every kind needs at
    /// least as many cracked and broken entries as intact ones.
    /// </summary>
    private static List<Texture2D>[] intactTextures;
    private static List<Texture2D>[] crackedTextures;
    private static List<Texture2D>[] brokenTextures;
    private static List<Texture2D>[] largeDebrisTextures;
    private static List<Texture2D>[] baseDebrisTextures;
    private static List<Texture2D>[] smallDebrisTextures;

    private static Texture2D explosiveBaseTexture;
    private static Texture2D[] explosiveTextures;

    private static Texture2D flareTexture;
    private static Texture2D sprayTexture;

    /// <summary>
    /// The kind chooses the texture row and the hit rules. Stone and fire kinds never catch light,
    /// and the fire kind is never pushed by hits.
    /// </summary>
    public ContainerKind Kind;
    public ContainerState State;

    public XNPool<Puff> Puffs;

    /// <summary>
    /// This index into the intact list is picked in Setup and reused for the cracked and broken
    /// textures, so one container keeps a matching look across all its stages.
    /// </summary>
    private int variant;

    /// <summary>
    /// burnTimer is reset to two seconds by Setup and Reset.
    /// </summary>
    private TimeSpan burnTimer;

    private bool isBurning;
    private XNParticleSystem flameParticles;
    private XNParticleSystem debrisSpray;
    private XNParticleSystem explosionParticles;

    /// <summary>
    /// maxHealth is split into thirds, which give the damage-stage thresholds in TakeHit and
    /// SetDamageStage. damageStage runs 0 for intact, 1 for cracked and 2 for broken.
    /// </summary>
    private int maxHealth;
    private int health;
    private int damageStage;

    /// <summary>
    /// One sprite is shared by every container, so DrawOverlay moves it to each burning container
    /// just before drawing it.
    /// </summary>
    private static XNSprite burnOverlay;

    private GameplayScreen screen;
    /// <summary>
    /// This is the tile the container stands on. Sparks are only tested against containers whose
    /// target matches their own, and the tile is handed on to debris, drops and spawned units.
    /// </summary>
    public TileSprite target;

    /// <summary>
    /// Reset returns here, undoing the nudges that hits give the container.
    /// </summary>
    private Vector2 startPosition;

    /// <summary>
    /// Beams queued through AddBeam are spawned at the container in Destroy and then cleared.
    /// </summary>
    private List<BeamKind> pendingBeams;

    /// <summary>
    /// One shadow sprite is shared by every container and repositioned under each one in
    /// DrawContainer.
    /// </summary>
    private static XNSprite shadow;
    #endregion

    #region Variables - Private/Protected Static

    /// <summary>
    /// The enum values cast to int index the texture arrays filled in LoadContent, so reordering
    /// members changes which textures each kind uses.
    /// </summary>
    public enum ContainerKind
    {
        PX_CONTAINER_WOOD,
        PX_CONTAINER_METAL,
        PX_CONTAINER_STONE,
        PX_CONTAINER_FAIRY,
        PX_CONTAINER_FIRE,
    }

    /// <summary>
    /// DESTROYED stops the container, its shadow and its overlays from drawing. Its pieces and
    /// sprays still draw.
    /// </summary>
    public enum ContainerState
    {
        NOT_DESTROYED,
        DESTROYED,
    }

    private static SoundEffect crackSound;
    private static SoundEffect breakSound;
    private static SoundEffect explodeSound;

    /// <summary>
    /// This instance is passed back into XNSound.PlayIfFinished on each hit, so a new hit sound is
    /// played only once the previous one has ended rather than stacking.
    /// </summary>
    private SoundEffectInstance hitSoundInstance;
    #endregion

    #region Variables - Explosive

    // Explody Stuffins
    private XNSprite explosiveBase;
    private XNSprite explosive;

    /// <summary>
    /// While armed, TakeHit zeroes all damage. Setup arms only fire containers, and Reset leaves
    /// every kind unarmed.
    /// </summary>
    private bool isArmed;
    private float fuseProgress;
    private AttackType explosionAttack;

    private TimeSpan fuseTimer;
    private TimeSpan flashTimer;
    private TimeSpan fuseDelay;

    /// <summary>
    /// explosionColour is the end colour passed to the explosion burst in CheckExplode.
    /// </summary>
    private Color explosionColour;
    #endregion

    #region Constructors

    /// <summary>
    /// This uses the static textures, so LoadContent must run before any container is built.
    /// Otherwise flareTexture and explosiveTextures are still null, and explosiveTextures[0]
    /// throws.
    /// </summary>
    public ExplosiveContainer()
    {
        // The ten pieces here are the most one container can have flying at once. Destroy launches
        // every piece still free.
        this.Puffs = new XNPool<Puff>(10);

        this.flameParticles = new FlareParticles(flareTexture, 25);
        this.flameParticles.SortLevel = 2;

        this.debrisSpray = new BloodSpray(sprayTexture, 50);
        this.debrisSpray.SortLevel = 2;

        this.explosionParticles = new LongBurstParticles(sprayTexture, 5);
        this.explosionParticles.SortLevel = 2;

        // A lower sort level than the particle systems places their effects above the container
        // body.
        base.SortLevel = 5;
        base.DepthSort = true;

        this.pendingBeams = new List<BeamKind>();

        // Explody Stuffins
        this.explosiveBase = new XNSprite(explosiveBaseTexture);
        this.explosiveBase.Scale = new Vector2(2.0f);
        this.explosiveBase.SortLevel = 5;
        this.explosiveBase.DepthSort = true;

        this.explosive = new XNSprite(explosiveTextures[0]);
        this.explosive.Scale = new Vector2(2.0f);
        this.explosive.SortLevel = 2;
    }

    #endregion

    /// <summary>
    /// Must be called once before any constructor or Setup. It builds five lists per array, one per
    /// kind. Kinds 0 to 2 get two intact, cracked and broken variants and five small pieces each,
    /// while kinds 3 and 4 get one variant and four small pieces.
    /// </summary>
    public static void LoadContent(ContentManager content)
    {
        intactTextures = new List<Texture2D>[5];
        crackedTextures = new List<Texture2D>[5];
        brokenTextures = new List<Texture2D>[5];
        largeDebrisTextures = new List<Texture2D>[5];
        baseDebrisTextures = new List<Texture2D>[5];
        smallDebrisTextures = new List<Texture2D>[5];

        for (int i = 0; i < 5; ++i)
        {
            ExplosiveContainer.intactTextures[i] = new List<Texture2D>();
            ExplosiveContainer.crackedTextures[i] = new List<Texture2D>();
            ExplosiveContainer.brokenTextures[i] = new List<Texture2D>();
            ExplosiveContainer.largeDebrisTextures[i] = new List<Texture2D>();
            ExplosiveContainer.baseDebrisTextures[i] = new List<Texture2D>();
            ExplosiveContainer.smallDebrisTextures[i] = new List<Texture2D>();
        }

        ExplosiveContainer.intactTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831628)));
        ExplosiveContainer.intactTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831569)));

        ExplosiveContainer.crackedTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831610)));
        ExplosiveContainer.crackedTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831495)));

        ExplosiveContainer.brokenTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831536)));
        ExplosiveContainer.brokenTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831477)));

        ExplosiveContainer.largeDebrisTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831390)));
        ExplosiveContainer.largeDebrisTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831422)));

        ExplosiveContainer.baseDebrisTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831326)));

        ExplosiveContainer.smallDebrisTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831358)));
        ExplosiveContainer.smallDebrisTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831261)));
        ExplosiveContainer.smallDebrisTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831296)));
        ExplosiveContainer.smallDebrisTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831199)));
        ExplosiveContainer.smallDebrisTextures[0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831226)));

        ExplosiveContainer.intactTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831129)));
        ExplosiveContainer.intactTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831149)));

        ExplosiveContainer.crackedTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831089)));
        ExplosiveContainer.crackedTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830981)));

        ExplosiveContainer.brokenTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387831017)));
        ExplosiveContainer.brokenTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830973)));

        ExplosiveContainer.largeDebrisTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830849)));
        ExplosiveContainer.largeDebrisTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830896)));

        ExplosiveContainer.baseDebrisTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830795)));

        ExplosiveContainer.smallDebrisTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830738)));
        ExplosiveContainer.smallDebrisTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830784)));
        ExplosiveContainer.smallDebrisTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830662)));
        ExplosiveContainer.smallDebrisTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830692)));
        ExplosiveContainer.smallDebrisTextures[1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830602)));

        ExplosiveContainer.intactTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830552)));
        ExplosiveContainer.intactTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830586)));

        ExplosiveContainer.crackedTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830468)));
        ExplosiveContainer.crackedTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830422)));

        ExplosiveContainer.brokenTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830464)));
        ExplosiveContainer.brokenTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830338)));

        ExplosiveContainer.largeDebrisTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830380)));
        ExplosiveContainer.largeDebrisTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830325)));

        ExplosiveContainer.baseDebrisTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830226)));

        ExplosiveContainer.smallDebrisTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830259)));
        ExplosiveContainer.smallDebrisTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830175)));
        ExplosiveContainer.smallDebrisTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830203)));
        ExplosiveContainer.smallDebrisTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830087)));
        ExplosiveContainer.smallDebrisTextures[2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830115)));

        ExplosiveContainer.intactTextures[3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830031)));

        ExplosiveContainer.crackedTextures[3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387829976)));

        ExplosiveContainer.brokenTextures[3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387830013)));

        ExplosiveContainer.largeDebrisTextures[3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387829894)));

        ExplosiveContainer.baseDebrisTextures[3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387829926)));

        ExplosiveContainer.smallDebrisTextures[3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387829829)));
        ExplosiveContainer.smallDebrisTextures[3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387829863)));
        ExplosiveContainer.smallDebrisTextures[3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387829761)));
        ExplosiveContainer.smallDebrisTextures[3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387829795)));

        ExplosiveContainer.intactTextures[4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387833805)));

        ExplosiveContainer.crackedTextures[4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387833752)));

        ExplosiveContainer.brokenTextures[4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387833791)));

        ExplosiveContainer.largeDebrisTextures[4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387833666)));

        ExplosiveContainer.baseDebrisTextures[4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387833700)));

        ExplosiveContainer.smallDebrisTextures[4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387833613)));
        ExplosiveContainer.smallDebrisTextures[4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387833641)));
        ExplosiveContainer.smallDebrisTextures[4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387833589)));
        ExplosiveContainer.smallDebrisTextures[4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387833489)));

        // Explody Stuffins
        ExplosiveContainer.explosiveBaseTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387833533));

        // Only entry 0 of these three textures is used by the constructor.
        ExplosiveContainer.explosiveTextures = new Texture2D[3];
        ExplosiveContainer.explosiveTextures[0] = content.Load<Texture2D>(StringResolver.ResolveString(-387833409));
        ExplosiveContainer.explosiveTextures[1] = content.Load<Texture2D>(StringResolver.ResolveString(-387833366));
        ExplosiveContainer.explosiveTextures[2] = content.Load<Texture2D>(StringResolver.ResolveString(-387833403));

        ExplosiveContainer.flareTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387833334));
        ExplosiveContainer.sprayTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387825973));

        // The overlay is scaled to 2 here once. Afterwards only its position changes per
        // container.
        ExplosiveContainer.burnOverlay = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387827226)));
        ExplosiveContainer.burnOverlay.Scale = new Vector2(2.0f);

        ExplosiveContainer.shadow = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387828080)));
        // Sort level 7 draws the shadow beneath the container body at level 5.
        ExplosiveContainer.shadow.SortLevel = 7;

        ExplosiveContainer.crackSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387828023));
        ExplosiveContainer.breakSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387827936));
        ExplosiveContainer.explodeSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387833313));
    }

    #region Functions - Public

    /// <summary>
    /// Prepares a pooled container for a new tile and must run before TakeHit or drawing. It picks
    /// a random variant, places the container at tile.Position + offset, stores that as the Reset
    /// point, and clears health, stage, burning, pieces, queued beams and fuse state. Size and tilt
    /// then come from the kind.
    /// </summary>
    public void Setup(ContainerKind kind, int hitPoints, GameplayScreen gameplayScreen, TileSprite tile, Vector2 offset)
    {
        // The variant range is taken from the intact list. For example, wood has two entries, so
        // variant is 0 or 1, and that same index then picks the cracked and broken textures.
        int index = XNMath.Random.Next(intactTextures[(int)kind].Count);

        variant = index;

        base.Initialise(intactTextures[(int)kind][index]);

        Kind = kind;
        screen = gameplayScreen;
        target = tile;
        damageStage = 0;
        maxHealth = hitPoints;
        health = hitPoints;
        Puffs.Clear();
        isBurning = false;
        burnTimer = TimeSpan.FromSeconds(2);
        State = ContainerState.NOT_DESTROYED;
        base.Colour = Color.White;
        base.Position = tile.Position + offset;
        startPosition = base.Position;

        pendingBeams.Clear();
        explosionParticles.Clear();

        // RandomBetween(0, 3) gives a fuse delay between zero and three seconds. Reset sets it
        // back to zero.
        fuseDelay = TimeSpan.FromSeconds(XNMath.RandomBetween(0, 3));
        flashTimer = TimeSpan.Zero;
        fuseTimer = TimeSpan.Zero;
        isArmed = false;
        fuseProgress = 0;

        explosive.Scale = new Vector2(2.0f);

        // Stone and fairy containers get a scale between 2.5 and 3 with a small tilt of up to
        // 0.05. Fire containers sit upright at scale 2, and all other kinds use scale 2.5 with a
        // tilt of up to 0.1.
        if (Kind == ContainerKind.PX_CONTAINER_STONE)
        {
            base.Scale = new Vector2(XNMath.RandomBetween(2.5f, 3.0f));
            base.Rotation = XNMath.RandomBetween(-0.05f, 0.05f);
        }
        else if (Kind == ContainerKind.PX_CONTAINER_FAIRY)
        {
            base.Scale = new Vector2(XNMath.RandomBetween(2.5f, 3.0f));
            base.Rotation = XNMath.RandomBetween(-0.05f, 0.05f);
        }
        else if (Kind == ContainerKind.PX_CONTAINER_FIRE)
        {
            base.Scale = new Vector2(2.0f);
            base.Rotation = 0;
            // The explosive base sits 14 units below the container's position, and the explosive
            // sits a third of the container's height above it, at a random spin.
            explosiveBase.Position = new Vector2(base.Position.X, base.Position.Y + 14.0f);

            explosive.Position = new Vector2(base.Position.X, base.Position.Y - base.Height / 3.0f);
            explosive.Rotation = XNMath.RandomBetween(0, MathHelper.TwoPi);
            explosive.Colour = Color.Transparent;
            // Next(2, 5) returns 2, 3 or 4, so only those three AttackType values can be chosen.
            explosionAttack = (AttackType)XNMath.Random.Next(2, 5);

            isArmed = true;
        }
        else
        {
            base.Scale = new Vector2(2.5f);
            base.Rotation = XNMath.RandomBetween(-0.1f, 0.1f);
        }

        // A coin flip mirrors half the containers horizontally, which adds variety without needing
        // more textures.
        base.SpriteEffect = XNMath.Random.Next(2) == 1 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
    }

    /// <summary>
    /// Jumps straight to a stage and sets health to match. For example, with maxHealth 10,
    /// maxHealth/3 is 3, so stage 1 gives 7 and stage 2 gives 4. Stages 0 to 2 pick the intact,
    /// cracked or broken texture.
    /// </summary>
    public void SetDamageStage(int stage)
    {
        damageStage = stage;
        health = maxHealth - (maxHealth / 3) * stage;

        // Initialise replaces the texture and can reset the sprite's transform, so position,
        // rotation and scale are saved first and written back afterwards.
        Vector2 position = base.Position;
        float rotation = base.Rotation;
        Vector2 scale = base.Scale;

        switch (stage)
        {
            case 0:
                {
                    base.Initialise(intactTextures[(int)Kind][variant]);
                    break;
                }

            case 1:
                {
                    base.Initialise(crackedTextures[(int)Kind][variant]);
                    break;
                }

            case 2:
                {
                    base.Initialise(brokenTextures[(int)Kind][variant]);
                    break;
                }
        }

        base.Position = position;
        base.Rotation = rotation;
        base.Scale = scale;
    }

    /////////////////////////////////
    // Reset
    /////////////////////////////////
    public void Reset()
    {
        // Unlike Setup, Reset keeps Kind, variant, tile and maxHealth. It returns the container to
        // startPosition at full health and rerolls only its scale, tilt, flip and, for fire, the
        // explosive's spin and attack.
        base.Initialise(intactTextures[(int)Kind][variant]);
        damageStage = 0;
        health = maxHealth;
        Puffs.Clear();
        isBurning = false;
        burnTimer = TimeSpan.FromSeconds(2);
        State = ContainerState.NOT_DESTROYED;
        base.Colour = Color.White;
        base.Position = startPosition;

        pendingBeams.Clear();
        explosionParticles.Clear();

        fuseDelay = TimeSpan.Zero;
        flashTimer = TimeSpan.Zero;
        fuseTimer = TimeSpan.Zero;
        isArmed = false;
        fuseProgress = 0;

        explosive.Scale = new Vector2(2.0f);

        if (Kind == ContainerKind.PX_CONTAINER_STONE)
        {
            base.Scale = new Vector2(XNMath.RandomBetween(2.5f, 3.0f));
            base.Rotation = XNMath.RandomBetween(-0.05f, 0.05f);
        }
        else if (Kind == ContainerKind.PX_CONTAINER_FAIRY)
        {
            base.Scale = new Vector2(XNMath.RandomBetween(2.5f, 3.0f));
            base.Rotation = XNMath.RandomBetween(-0.05f, 0.05f);
        }
        else if (Kind == ContainerKind.PX_CONTAINER_FIRE)
        {
            base.Scale = new Vector2(2.0f);
            base.Rotation = 0;
            explosiveBase.Position = new Vector2(base.Position.X, base.Position.Y + 14.0f);

            explosive.Position = new Vector2(base.Position.X, base.Position.Y - base.Height / 3.0f);
            explosive.Rotation = XNMath.RandomBetween(0, MathHelper.TwoPi);
            explosive.Colour = Color.Transparent;
            explosionAttack = (AttackType)XNMath.Random.Next(2, 5);
        }
        else
        {
            base.Scale = new Vector2(2.5f);
            base.Rotation = XNMath.RandomBetween(-0.1f, 0.1f);
        }

        base.SpriteEffect = XNMath.Random.Next(2) == 1 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
    }
    #endregion

    #region Functions - Private

    /////////////////////////////////
    // CheckIntersection()
    /////////////////////////////////
    private void CheckIntersection()
    {
        // Only a container that is not yet burning tests for sparks. It stops at the first spark
        // that overlaps, so one spark is enough to set it alight.
        if (!isBurning)
        {
            foreach (var node in ParticleSpawner.SparkPool.ActiveNodes)
            {
                LifetimeSprite spark = node.Item;

                if (spark.target == target)
                {
                    if (XNMath.CirclesIntersect(spark.BoundingCircle(), this.BoundingCircle()))
                    {
                        // Zero damage with ignite set lights a flammable container and drops its
                        // health to 1 without breaking it. The next hit of any positive damage
                        // then destroys it as burnt.
                        this.TakeHit(0, Vector2.Zero, true);
                        break;
                    }
                }
            }
        }
    }

    /////////////////////////////////
    // CheckExplode()
    /////////////////////////////////
    private void CheckExplode()
    {
        // The hero's range is measured from the container's position, while the effects' range is
        // measured from the explosive's position. The hero receives the attack aimed along the
        // direction from the explosive to the hero.
        if (Vector2.Distance(base.Position, Hero.Instance.Position) <= 150)
        {
            Hero.Instance.ActivateModeAt(explosionAttack, XNMath.GetDirection(explosive.Position, Hero.Instance.Position));
        }

        // This is a plain index loop over the shared list of active effects. Only Active
        // effects within 150 of the explosive take the attack.
        for (int i = 0; i < EffectSprite.ActiveEffects.Count; ++i)
        {
            EffectSprite effect = EffectSprite.ActiveEffects[i];

            if (effect.Kind == EffectSprite.EffectKind.Active && Vector2.Distance(explosive.Position, effect.Position) <= 150)
            {
                effect.ActivateMode(explosionAttack, false);
            }
        }

        // The burst starts white and fades toward explosionColour.
        explosionParticles.Add(explosive.Position, Color.White, explosionColour);
        GameScreen.Instance.Vibrate(Hero.Instance.Player, 10.0f, TimeSpan.FromMilliseconds(100.0));
    }
    #endregion

    /// <summary>
    /// Moves the thrown pieces and the sprays on; they run after destruction too, so a break can
    /// play out.
    /// </summary>
    public void Update(TimeSpan elapsed)
    {
        foreach (var node in Puffs.ActiveNodes)
        {
            node.Item.Update(elapsed);
        }
        debrisSpray.Update(elapsed);
        explosionParticles.Update(elapsed);
    }

    /// <summary>
    /// The beam is not spawned now. It waits in pendingBeams until Destroy places it at the
    /// container.
    /// </summary>
    public void AddBeam(BeamKind beam)
    {
        pendingBeams.Add(beam);
    }

    /////////////////////////////////
    // TakeHit()
    /////////////////////////////////
    public void TakeHit(int damage, Vector2 direction, bool ignite)
    {
        // An armed container shrugs off all damage, so while armed only ignition or the
        // zero-damage path below can still affect it.
        if (isArmed)
        {
            damage = 0;
        }

        // Ignition is checked only once. If ignite is false, isBurning stays false, and stone and
        // fire kinds never burn. A newly lit container is greyed and left with 1 health.
        if (!isBurning && Kind != ContainerKind.PX_CONTAINER_STONE && Kind != ContainerKind.PX_CONTAINER_FIRE)
        {
            isBurning = ignite;

            if (isBurning)
            {
                base.Colour = new Color(150, 150, 150);
                health = 1;
            }
        }

        if (damage > 0)
        {
            if (Kind != ContainerKind.PX_CONTAINER_FIRE)
            {
                // A hit nudges the container two units along the hit direction and rerolls its
                // tilt. Fire containers stay fixed.
                base.Position += direction * 2;

                if (Kind == ContainerKind.PX_CONTAINER_STONE)
                {
                    base.Rotation = XNMath.RandomBetween(-0.05f, 0.05f);
                }
                else
                {
                    base.Rotation = XNMath.RandomBetween(-0.1f, 0.1f);
                }
            }

            float minAngle;
            float maxAngle;

            // Spray goes back against the hit, within 0.5 radians either side. With no direction,
            // such as a spark, it fills the whole circle.
            if (direction != Vector2.Zero)
            {
                float angle = XNMath.AngleFromDirection(-direction);
                minAngle = angle - 0.5f;
                maxAngle = angle + 0.5f;
            }
            else
            {
                minAngle = 0;
                maxAngle = MathHelper.TwoPi;
            }

            debrisSpray.Add(base.Position, Color.White, Color.White, minAngle, maxAngle, 0.4f, 0.8f);

            hitSoundInstance = XNSound.PlayIfFinished(hitSoundInstance, StringResolver.ResolveString(-387827943), 1, 0, base.Position, screen.GetCamera().Position);
        }

        // Health can go below zero. Any value of 0 or less destroys the container, and the current
        // burning flag is passed on as burnt.
        health -= damage;

        if (health <= 0)
        {
            this.Destroy(direction, isBurning);
        }
        else
        {
            // Stages advance at most once per hit. For example, with maxHealth 10 and a hit of 8,
            // health 2 meets only the stage-0 test because the first test needs stage 1. The
            // container cracks, and it shows the broken texture only on the next surviving hit.
            float hitAngle = XNMath.AngleFromDirection(direction);

            // The broken threshold is maxHealth/3 in integer division. For example, with maxHealth
            // 10 that is 3, so health 3 or less at stage 1 breaks the container, throws one large
            // piece and up to two small pieces, and sets stage 2.
            if (health <= maxHealth / 3 && damageStage == 1)
            {
                Vector2 position = base.Position;
                float rotation = base.Rotation;
                Vector2 scale = base.Scale;
                base.Initialise(brokenTextures[(int)Kind][variant]);
                base.Position = position;
                base.Rotation = rotation;
                base.Scale = scale;

                if (Puffs.AvailableCount > 0)
                {
                    // Pieces fly within one radian either side of the hit angle. When the pool is
                    // empty, no piece is thrown rather than one being reused.
                    Puffs.Get().Item.Launch(largeDebrisTextures[(int)Kind][XNMath.Random.Next(largeDebrisTextures[(int)Kind].Count)], base.Position, base.Scale,
                        hitAngle - 1.0f, hitAngle + 1.0f, screen, target);
                }

                for (int i = 0; i < 2; ++i)
                {
                    if (Puffs.AvailableCount > 0)
                    {
                        Puffs.Get().Item.Launch(smallDebrisTextures[(int)Kind][XNMath.Random.Next(smallDebrisTextures[(int)Kind].Count)], base.Position, base.Scale,
                            hitAngle - 1.0f, hitAngle + 1.0f, screen, target);
                    }
                }

                GameScreen.Instance.Vibrate(Hero.Instance.Player, 5.0f, TimeSpan.FromMilliseconds(50.0));
                XNSound.Play(crackSound, 1.0f, 0.0f, base.Position, screen.GetCamera().Position);
                damageStage = 2;
            }
            else if (health <= maxHealth / 3 * 2 && damageStage == 0)
            {
                Vector2 position = base.Position;
                float rotation = base.Rotation;
                Vector2 scale = base.Scale;
                base.Initialise(crackedTextures[(int)Kind][variant]);
                base.Position = position;
                base.Rotation = rotation;
                base.Scale = scale;

                for (int i = 0; i < 2; ++i)
                {
                    if (Puffs.AvailableCount > 0)
                    {
                        Puffs.Get().Item.Launch(smallDebrisTextures[(int)Kind][XNMath.Random.Next(smallDebrisTextures[(int)Kind].Count)], base.Position, base.Scale, hitAngle - 1.0f, hitAngle + 1.0f, screen, target);
                    }
                }

                GameScreen.Instance.Vibrate(Hero.Instance.Player, 5.0f, TimeSpan.FromMilliseconds(50.0));
                XNSound.Play(crackSound, 1.0f, 0.0f, base.Position, screen.GetCamera().Position);
                damageStage = 1;
            }
        }
    }

    /////////////////////////////////
    // Destroy()
    /////////////////////////////////
    private void Destroy(Vector2 direction, bool burnt)
    {
        float angle = XNMath.AngleFromDirection(direction);
        float minAngle = angle - 1.0f;
        float maxAngle = angle + 1.0f;

        // The three reward branches exclude each other. A burnt container always spawns ten
        // particles. Otherwise a one-in-four roll, or any roll on the LEVEL_15 damage type, gives
        // 5 to 20 sparks, but only while the hero's weapon is drawn or in time attack. Failing
        // that, a one-in-ten roll spawns a drop.
        if (burnt)
        {
            minAngle = 0;
            maxAngle = MathHelper.TwoPi;
            ParticleSpawner.Spawn(10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), base.Position,
                0.0f, MathHelper.TwoPi, 5.0f, 30.0f, screen, target);
        }
        else if (XNMath.Random.Next(4) == 1 || this.screen.damageType == GameplayScreen.DamageType.LEVEL_15)
        {
            if (Hero.Instance.IsDrawnWeapon || GameScreen.Instance.IsTimeAttack)
            {
                int sparkCount = XNMath.Random.Next(5, 21);
                ParticleSystem2.Spawn(Particle.ParticleKind.Dungeon, sparkCount, base.Position, minAngle, maxAngle, this.screen, this.target);
            }
        }
        else if (XNMath.Random.Next(10) == 1)
        {
            screen.SpawnDrop(target);
        }

        // Every queued beam is spawned here and then cleared, so one beam never spawns twice if
        // the container is reset and broken again.
        foreach (BeamKind beam in pendingBeams)
        {
            PooledUnitSprite.SpawnAt(beam, base.Position, minAngle, maxAngle, this.screen, this.target);
        }

        pendingBeams.Clear();

        // The broken stage already threw a large piece, so a second large piece is thrown only
        // when the container is destroyed before reaching stage 2.
        if (damageStage < 2 && Puffs.AvailableCount > 0)
        {
            Puffs.Get().Item.Launch(largeDebrisTextures[(int)Kind][XNMath.Random.Next(largeDebrisTextures[(int)Kind].Count)], base.Position, base.Scale, minAngle, maxAngle, this.screen, target);
        }

        if (Puffs.AvailableCount > 0)
        {
            Puffs.Get().Item.Launch(baseDebrisTextures[(int)Kind][XNMath.Random.Next(baseDebrisTextures[(int)Kind].Count)], base.Position, base.Scale, minAngle, maxAngle, this.screen, target);
        }

        // Every puff left takes a small piece; AvailableCount drops with each Get.
        while (Puffs.AvailableCount > 0)
        {
            Puffs.Get().Item.Launch(smallDebrisTextures[(int)Kind][XNMath.Random.Next(smallDebrisTextures[(int)Kind].Count)], base.Position, base.Scale, minAngle, maxAngle, this.screen, target);
        }

        // The tint applies to every active piece, including those thrown earlier by cracks. Burnt
        // pieces turn dark, and pieces on edge tiles get one of two greys at random.
        if (burnt)
        {
            foreach (var node in Puffs.ActiveNodes)
            {
                node.Item.Colour = new Color(50, 50, 50);
            }
        }
        else if (target.isEdge)
        {
            foreach (var node in Puffs.ActiveNodes)
            {
                node.Item.Colour = XNMath.Random.Next(2) == 1 ? new Color(100, 100, 100) : new Color(150, 150, 150);
            }
        }

        if (Kind == ContainerKind.PX_CONTAINER_FIRE)
        {
            GameScreen.Instance.Vibrate(Hero.Instance.Player, 10.0f, TimeSpan.FromMilliseconds(200.0));
        }
        else
        {
            GameScreen.Instance.Vibrate(Hero.Instance.Player, 10.0f, TimeSpan.FromMilliseconds(50.0));
        }

        XNSound.Play(breakSound, 1.0f, 0.0f, base.Position, screen.GetCamera().Position);

        // A fire container also flashes the screen white, and a metal one spawns a metal drop in
        // addition to any reward above.
        if (Kind == ContainerKind.PX_CONTAINER_FIRE)
        {
            GameScreen.Instance.StartFlash(Color.White);
        }
        else if (Kind == ContainerKind.PX_CONTAINER_METAL)
        {
            screen.SpawnMetalDrop(target);
        }

        // Stats are counted only outside time attack. A burnt break adds to both counters.
        if (!GameScreen.Instance.IsTimeAttack)
        {
            SteamManager.Manager.AddToStat(PlayerStat.STAT_CONTAINERSDESTROYED, 1);

            if (burnt)
            {
                SteamManager.Manager.AddToStat(PlayerStat.STAT_FIRECONTAINERS, 1);
            }
        }

        // State is set last. From here on, TakeHit's callers and the draw methods treat the
        // container as gone, while its pieces keep moving.
        State = ContainerState.DESTROYED;
    }

    /////////////////////////////////
    // DrawOverlay()
    /////////////////////////////////
    public void DrawOverlay(SpriteBatch spriteBatch)
    {
        // The burn overlay shows on a standing container that is either alight or of the fire
        // kind.
        if (State == ContainerState.NOT_DESTROYED)
        {
            if (isBurning || Kind == ContainerKind.PX_CONTAINER_FIRE)
            {
                ExplosiveContainer.burnOverlay.Position = base.Position;
                ExplosiveContainer.burnOverlay.Draw(spriteBatch);
            }
        }
    }

    /////////////////////////////////
    // DrawContainer()
    /////////////////////////////////
    public void DrawContainer(SpriteBatch spriteBatch)
    {
        if (State == ContainerState.NOT_DESTROYED)
        {
            // The shadow sits 0.45 of the container's height below its position and scales with
            // its width. For example, a width of 40 gives scale 2.
            ExplosiveContainer.shadow.Position = new Vector2(base.Position.X, base.Position.Y + base.Height * 0.45f);
            ExplosiveContainer.shadow.Scale = new Vector2((base.Width / 20.0f));
            ExplosiveContainer.shadow.Draw(spriteBatch);

            base.Draw(spriteBatch);

            if (isBurning)
            {
                this.flameParticles.Draw(spriteBatch);
            }

            if (Kind == ContainerKind.PX_CONTAINER_FIRE)
            {
                // The explosive base is drawn only while armed. The explosive itself draws for
                // every fire container, though Setup and Reset start it transparent.
                if (isArmed)
                {
                    this.explosiveBase.Draw(spriteBatch);
                }

                this.explosive.Draw(spriteBatch);
            }
        }

        // Pieces and sprays draw whatever the state, so the break plays out after the container
        // has gone.
        foreach (var node in Puffs.ActiveNodes)
        {
            node.Item.Draw(spriteBatch);
        }

        debrisSpray.Draw(spriteBatch);
        explosionParticles.Draw(spriteBatch);
    }

    public sealed partial class Puff : XNSprite
    {
        /// <summary>
        /// origin records the launch point and velocity holds speed in units per step, while spin
        /// is the rotation added each step.
        /// </summary>
        private Vector2 velocity;
        private Vector2 origin;
        private float spin;

        public bool IsActive;

        private GameplayScreen screen;
        private TileSprite tile;

        public Puff()
        {
            // Sort level 8 puts the pieces in their own layer, apart from the container at 5 and
            // the shadow at 7.
            base.SortLevel = 8;
        }

        /// <summary>
        /// Throws a broken piece: it takes the texture and the scale of what broke and leaves position
        /// at a random angle between minAngle and maxAngle, at 2 to 10 units a step, spinning.
        /// </summary>
        public void Launch(Texture2D texture, Vector2 position, Vector2 scale, float minAngle, float maxAngle, GameplayScreen screen, TileSprite tile)
        {
            Initialise(texture);
            Position = position;
            Scale = scale;
            this.screen = screen;
            this.tile = tile;
            // The speed lies between 2 and 10 units per step, in a random direction between
            // minAngle and maxAngle.
            velocity = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle)) * XNMath.RandomBetween(2f, 10f);
            spin = XNMath.RandomBetween(-0.3f, 0.3f);
            origin = position;
            IsActive = true;
        }

        /// <summary>
        /// Flies over the floor, kept out of walls by its collision move, and slows by 10 units a
        /// step each second until it lies still.
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            // Once the speed reaches zero, the piece stops moving and spinning and simply lies
            // where it landed.
            float speed = velocity.Length();
            if (speed > 0f)
            {
                Vector2 heading = velocity / speed;
                Vector2 position = Position;
                // The collision move can change the tile, the position and the heading through its
                // ref arguments. The velocity is rebuilt from the returned heading, so any turn it
                // makes is kept.
                this.screen.MoveWithCollision(ref this.tile, ref position, ref heading, speed);
                Position = position;
                Rotation += spin;
                // The speed falls by 0.01 times the milliseconds elapsed and is clamped at zero.
                // For example, speed 6 after a 16 ms step becomes 6 − 0.16 = 5.84.
                velocity = heading * MathHelper.Max(speed - 0.01f * elapsed.Milliseconds, 0f);
            }
        }
    }
}
