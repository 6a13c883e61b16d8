/*
 * Implements the player's hero sprite. CreateInstance builds the one static instance and loads
 * every animation, sprite, particle system and sound, and Setup then resets lives, camera zoom and
 * starting state for a normal run or the arena. Each frame, HandleInput reads the gamepad or
 * keyboard-and-mouse state and turns it into movement, aiming, shooting from the projectile pool,
 * swings, dash strikes, bombs and interactions with nearby objects. Other game code reports events
 * through ActivateMode, CollectPickup and TakeHit, which change timers, abilities and lives.
 * DropHeld and the two Grab methods move the two carried items in and out of the hands. Draw
 * renders the hero, his effects and his projectiles in a fixed order, and the circle getters give
 * the shapes that other code tests against.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

public sealed partial class Hero : XN4DirectionSprite
{
    /// <summary>
    /// Set only by CreateInstance. DirectionToPlayer reads it without a null check, so
    /// CreateInstance must run before anything calls that.
    /// </summary>
    public static Hero Instance;

    // CONTROL
    public PlayerIndex Player;
    /// <summary>
    /// Set by Setup, and set to true when a chest is opened. HandleInput picks its controls from
    /// XNInput.PreferredInputType, not from this flag.
    /// </summary>
    public bool UsesKeyboard;
    /// <summary>
    /// TakeHit switches this to Dead when Lives reaches 0. Draw then shows deadBody instead of the
    /// hero, and HandleInput skips every action.
    /// </summary>
    public PlayerState State;
    private XNSprite deadBody; //deadbody
    private XNSprite shadow;   //shadow
    /// <summary>
    /// The two carried items as world sprites. The Grab methods hide them while they are held, and
    /// DropHeld throws them back out with Launch over the current drop angle range.
    /// </summary>
    private ProjectileSprite leftWeapon;
    private ProjectileSprite rightWeapon;
    /// <summary>
    /// Both counters restart at zero on each grab of that hand.
    /// </summary>
    private TimeSpan rightHeldTime;
    private TimeSpan leftHeldTime;
    /// <summary>
    /// Set on the first grab of each hand and never cleared in this class. The first grab shows a
    /// one-time dialog, and CanSwingBoth counts a hand that was never used as ready.
    /// </summary>
    public bool HasUsedRight;
    public bool HasUsedLeft;
    /// <summary>
    /// True while that hand holds its item. IsIdle is true only when both are false.
    /// </summary>
    public bool RightActive;
    public bool LeftActive;
    public bool IsFrozen;
    private XNSprite interactPrompt;
    private bool extraHintShown;
    /// <summary>
    /// One-shot flags, so each of these dialogs appears once per Hero instance. Setup does not
    /// reset them, so a dialog seen in one run stays hidden in later runs.
    /// </summary>
    private bool coinDialogShown;
    private bool mapDialogShown;
    private bool keyDialogShown;
    private bool exitDialogShown;
    private bool specialDialogShown;
    private bool rewardDialogShown;
    private bool enemyDialogShown;
    /// <summary>
    /// Holds the current AttackType acting on the hero and the Excluded set that the immunity items
    /// add to. ActivateMode applies an effect only when TrySelect accepts it.
    /// </summary>
    public ModeSelector Modes;
    private XNParticleSystem glow;
    private XNParticleSystem fountainSparks;
    private XNParticleSystem fadeParticles;
    private XNParticleSystem redExplosion;
    private XNParticleSystem sparkles;
    private XNSprite blastRing;
    private XNSprite stunSprite;
    /// <summary>
    /// Timers for the attack effects. When a mark turns into a stun, both stunTime and slideTime
    /// are set to 2 seconds.
    /// </summary>
    private TimeSpan markedTime;
    private TimeSpan stunTime;
    private TimeSpan slideTime;
    private TimeSpan slowTime;
    private TimeSpan blastTime;
    private bool isMarked;
    private bool isStunned;
    /// <summary>
    /// The last non-zero move direction. A dash strike also travels along it at dashSpeed.
    /// </summary>
    private Vector2 facing;
    private Vector2 knockbackDirection;
    /// <summary>
    /// Knockback amount from TakeHit: 0.5 or 1.0 for a normal hit, 0.4 while invulnerable. While it
    /// is above zero, FaceDegrees leaves the view unchanged.
    /// </summary>
    private float knockback;
    /// <summary>
    /// Units moved per update during a dash strike. It is set to 30, and unlike walking speed it is
    /// not scaled by frame time.
    /// </summary>
    private float dashSpeed;
    private bool hitRecoil;
    private XNSprite markerSprite;
    public PlayerCharacter ShotController;
    public bool IsDrawnWeapon;
    /// <summary>
    /// Controls whether ShotController is drawn and whether the Dash toggle works. Setup sets it
    /// true only in the arena.
    /// </summary>
    public bool HasWeapon;
    /// <summary>
    /// An afterimage pool of capacity one. Draw renders every active node, and ResetLevel empties
    /// it.
    /// </summary>
    private XNPool<AlternatingSprite> afterimages;
    public bool IsDashing;
    public bool CanDash;
    private TimeSpan dashStrikeTime;
    /// <summary>
    /// Emptied whenever a dash strike starts. The 10 passed in the constructor is only the starting
    /// capacity.
    /// </summary>
    private List<EffectSprite> struckEffects;
    /// <summary>
    /// Walking speed is a per-millisecond rate multiplied by this value's Milliseconds component,
    /// which is the 0–999 part, not the total.
    /// </summary>
    private TimeSpan frameTime;
    private TimeSpan flashTime;
    /// <summary>
    /// Set to 2 seconds by every recoiling hit. While isInvulnerable is set, TakeHit applies only
    /// the weak knockback, and isFlashing adds the white overlay in Draw.
    /// </summary>
    private TimeSpan invulnerableTime;
    private bool isFlashing;
    private bool isInvulnerable;
    private GameplayScreen screen;
    public TileSprite CurrentTile;
    /// <summary>
    /// Distance moved in this update. HandleInput recomputes it each frame before MoveBy.
    /// </summary>
    private float speed;
    /// <summary>
    /// isSwinging is set by a new attack press while holding the left item, and DropHeld clears it
    /// along with swingActive. While it is set, aiming, the normal movement block and further
    /// swings are skipped.
    /// </summary>
    private bool isSwinging;
    private bool swingActive;
    /// <summary>
    /// Once a swing with Afterimage sets this, later swings leave the shield where it is until the
    /// flag is cleared.
    /// </summary>
    private bool shieldShown;
    /// <summary>
    /// Flips on every swing with EchoShot. A shot fires only when it flips to true, so the first,
    /// third and fifth swings fire and the ones in between do not.
    /// </summary>
    private bool echoToggle;
    private XNSprite shockwave;
    private XNSprite shieldSprite;
    /// <summary>
    /// Combat and reach values start at their constructor values. CollectPickup raises some of
    /// them: PowerShot doubles shotDamage, Shockwave sets knockbackStrength to 5 and grabRadius to
    /// 45, and Magnet doubles magnetRadius.
    /// </summary>
    private int shotDamage;
    private int echoDamage;
    private int swingDamage;
    private int bounceLimit;
    private int chainLimit;
    private int pierceCount;
    private int knockbackStrength;
    private int stunStrength;
    private int grabRadius;
    private int auraRadius;
    private int magnetRadius;
    private int throwRange;
    private XNSprite reticle;
    /// <summary>
    /// HandleInput clears this together with setting shotCooldown when it fires, and only clears
    /// it. Setup sets it back to true.
    /// </summary>
    private bool canShoot;
    private bool isAiming;
    /// <summary>
    /// When set, the next start of mouse aiming first puts the reticle 100 units out in the facing
    /// direction before mouse movement moves it.
    /// </summary>
    private bool reticleNeedsReset;
    /// <summary>
    /// An angle in radians. FaceDegrees and GetFacingAngle both treat 0 as up and a quarter turn as
    /// right.
    /// </summary>
    private float aimAngle;
    private TimeSpan shotCooldown;
    private TimeSpan comboTime;
    private TimeSpan idleTime;
    private Texture2D shotTexture;
    private Texture2D sideShotTexture;
    private Texture2D powerShotTexture;
    private Texture2D rapidShotTexture;
    private Texture2D rapidPowerShotTexture;
    private Texture2D bonusShotTexture;
    private Texture2D echoTexture;
    private Texture2D altShotTexture;
    private Texture2D shotTrailTexture;
    /// <summary>
    /// A pool of 100 shots. Get hands back a node whose Item is reused, so every field a shot needs
    /// is set again through Initialize.
    /// </summary>
    private XNPool<Projectile> projectiles;
    private XNParticleSystem redSparks;
    private XNParticleSystem longBurst;
    private XNParticleSystem shortBurst;
    private XNParticleSystem dustPuffs;
    private TimeSpan dustTime;
    private XNParticleSystem smoke;
    private XNParticleSystem embers;
    /// <summary>
    /// The angle range, in radians, that the next DropHeld or death pose uses. It is ±0.5 around
    /// the hit direction, or the full circle for a hit with no direction.
    /// </summary>
    private float dropMin;
    private float dropMax;
    public XNCamera2D Camera;
    private CameraMode cameraMode;
    private Vector2 cameraTarget;
    /// <summary>
    /// The right-stick look offset added to the camera. Each axis is clamped to −300..300.
    /// </summary>
    private Vector2 cameraOffset;
    /// <summary>
    /// Easing progress, from 0 to 1, for the look offset returning to zero. It goes back to 0
    /// whenever the stick is pushed again.
    /// </summary>
    private float lookReturn;
    /// <summary>
    /// Zoom levels. SetCameraMode applies followZoom or overviewZoom, and Setup sets maxZoom and,
    /// in the arena, currentZoom.
    /// </summary>
    private float currentZoom;
    private float followZoom;
    private float maxZoom;
    private float overviewZoom;
    /// <summary>
    /// Interpolation amounts set by Setup: slow in normal play (0.025 and 0.1), quick in the arena
    /// (0.35 and 1).
    /// </summary>
    private float cameraLerp;
    private float zoomLerp;
    /// <summary>
    /// True when the HUD is hidden. It selects the closer 1.35 follow zoom instead of 1.45.
    /// </summary>
    private bool closeCamera;
    /// <summary>
    /// Set when there is no move input and cleared by a swing. While it is set, Draw passes a zero
    /// time to base.Draw, which holds the current animation frame.
    /// </summary>
    private bool isStill;
    private bool cameraLocked;
    private Vector2 cameraStart;
    private Vector2 cameraEnd;
    private float cameraShake;
    private bool cameraShaking;
    private bool cameraPanning;
    /// <summary>
    /// Proximity flags read by the interact press in HandleInput, checked in this order: npc, shop,
    /// switch, chest. Only the first one that is set is used, and it is cleared.
    /// </summary>
    private bool nearNpc;
    private bool nearShop;
    private bool nearSwitch;
    private bool nearChest;
    /// <summary>
    /// Setup starts both Lives and MaxLives at 5. CollectPickup keeps Lives at or below MaxLives
    /// and caps MaxLives at 20.
    /// </summary>
    public int Lives;
    public int MaxLives;
    /// <summary>
    /// Note pickups raise this by one, up to 10.
    /// </summary>
    public int Combo;
    /// <summary>
    /// True while the Star pickup is carried. PlayAnimation ignores every request while it is set,
    /// and aiming, swinging, dashing and any drop release the star first.
    /// </summary>
    public bool IsHoming;
    private TimeSpan homingTime;
    public bool IsInCutscene;
    /// <summary>
    /// Drawn instead of the hero while IsInCutscene is set. Setting up the jump and advancing
    /// jumpStage happen outside this class.
    /// </summary>
    private XNAnimatedSprite jumpSprite;
    private bool showJumpShot;
    private int jumpStage;
    /// <summary>
    /// Abilities granted by items. Adding one already present has no further effect on the set, and
    /// Bomb is removed again when it is used.
    /// </summary>
    public XNHashSet<Ability> Abilities;
    public bool IsSpeedBoosted;
    public bool IsTimeWarped;
    /// <summary>
    /// The bonus reels (CountdownScreen) spin only the middle reel and always pay out.
    /// </summary>
    public bool HasGuaranteedReward;
    /// <summary>
    /// Each Speed or Clock pickup adds 30 seconds, so two pickups in a row leave 60 seconds.
    /// </summary>
    private TimeSpan speedBoostTime;
    private TimeSpan timeWarpTime;
    private TimeSpan arenaTime;
    private bool arenaMode;
    /// <summary>
    /// Arena-only aim from the arrow keys or the right stick. isKeyAiming tells whether any aim
    /// input is present this frame.
    /// </summary>
    private float keyAimAngle;
    private bool isKeyAiming;
    /// <summary>
    /// Arena indicator state. Setup sets it to zero, and a recoiling arena hit sets indicatorState
    /// to −1. Draw shows indicatorSprite in the arena whenever the state is not zero.
    /// </summary>
    private TimeSpan indicatorTime;
    private XNSprite indicatorSprite;
    private int indicatorState;
    private float indicatorAngle;
    private float indicatorSpin;
    private SoundEffect jumpSound;
    private SoundEffect landSound;
    private SoundEffect arenaHitSound;
    private SoundEffect heartSound;
    private SoundEffect pickupSound;
    private SoundEffect abilitySound;
    private SoundEffect tokenSound;
    private SoundEffect gemSound;
    private SoundEffect maxHeartSound;
    private SoundEffect timeWarpSound;
    private SoundEffect speedBoostSound;
    private SoundEffect comboSound;
    private SoundEffect hurtSound;
    private SoundEffect swingSound;
    private SoundEffect shotSound;
    private SoundEffect grabSound;
    private SoundEffect dropSound;
    private SoundEffect deathSound;
    private SoundEffect markedSound;
    private SoundEffect stunSound;
    private SoundEffect slowSound;
    private SoundEffect starSound;
    private SoundEffect noteSound;
    private SoundEffect bombSound;
    /// <summary>
    /// Looped sounds are kept as instances, because only an instance exposes the State that
    /// HandleInput checks so that footsteps are not restarted every frame.
    /// </summary>
    private SoundEffectInstance dashLoop;
    private SoundEffectInstance footsteps;
    private SoundEffectInstance edgeFootsteps;
    /// <summary>
    /// Restarts at zero whenever a hit leaves exactly one life.
    /// </summary>
    private TimeSpan lastLifeTime;

    /// <summary>
    /// Private, so the hero is built only through CreateInstance. GameScreen.Instance must already
    /// exist, because the camera takes its viewport.
    /// </summary>
    private Hero(ContentManager content)
    {
        // Base combat values before any item is picked up.
        shotDamage = 1;
        echoDamage = 1;
        swingDamage = 1;
        bounceLimit = 6;
        chainLimit = 5;
        pierceCount = 1;
        knockbackStrength = 3;
        stunStrength = 10;
        grabRadius = 35;
        auraRadius = 70;
        magnetRadius = 75;
        throwRange = 40;

        // *************** POOLS **********************/
        projectiles = new XNPool<Projectile>(100);

        // The static AlternatingSprite content is loaded before the afterimage pool of that type
        // is created.
        ShotController = new PlayerCharacter(content);
        AlternatingSprite.LoadContent(content);

        afterimages = new XNPool<AlternatingSprite>(1);

        struckEffects = new List<EffectSprite>(10);

        // Seven is the starting capacity; the set can still hold every Ability value.
        Abilities = new XNHashSet<Ability>(7);

        Modes = new ModeSelector();

        // *************** CAMERA **********************/
        Camera = new XNCamera2D(GameScreen.Instance.ScreenManager.Viewport);

        // Animations are added here in AnimationKind order, so the group numbers used by
        // GetAnimation and SetAnimation match that enum.
        LoadAssets(content);

        // The hero sits on sort level 5 with depth sorting on, and the child sprites below use
        // levels 0 to 7 around it.
        SortLevel = 5;
        DepthSort = true;
    }

    /// <summary>
    /// Replaces any earlier instance, so nothing carries over from it, and every static reader sees
    /// the new hero.
    /// </summary>
    public static void CreateInstance(ContentManager content)
    {
        Instance = new Hero(content);
    }

    /// <summary>
    /// Resets the state for a new run. Abilities, the dialog flags and the item-raised stats such
    /// as shotDamage and the radii are left alone, so on the same instance they carry over between
    /// runs.
    /// </summary>
    public void Setup(PlayerIndex player, bool usesKeyboard, bool arena)
    {
        Player = player;
        arenaMode = arena;
        Lives = 5;
        MaxLives = Lives;
        State = PlayerState.Alive;
        IsDrawnWeapon = false;
        HasWeapon = arena;
        CanDash = true;
        LeftActive = false;
        RightActive = false;
        canShoot = true;
        Combo = 0;
        IsFrozen = false;
        UsesKeyboard = usesKeyboard;
        // With the HUD hidden, the camera follows from the closer zoom.
        closeCamera = !SettingsStorage.Settings.ShowHud;
        if (!arena)
        {
            // Normal play: the camera follows slowly (lerp 0.025) and zoom eases at 0.1.
            maxZoom = 1.65f;
            followZoom = closeCamera ? 1.35f : 1.45f;
            cameraLerp = 0.025f;
            zoomLerp = 0.1f;
        }
        else
        {
            // Arena: the camera starts at maxZoom and follows quickly, and StartDash puts the hero
            // into a dash at once, dropping a star if one is held.
            maxZoom = 1.65f;
            followZoom = 1.3f;
            cameraLerp = 0.35f;
            zoomLerp = 1f;
            currentZoom = maxZoom;
            StartDash();
            indicatorTime = TimeSpan.Zero;
            indicatorState = 0;
            indicatorAngle = 0f;
            indicatorSpin = 0f;
        }
        // Both modes share the overview zoom that SetCameraMode uses.
        overviewZoom = 1.3f;
    }

    /// <summary>
    /// Each block of four AddAnimation calls is one animation group, and the blocks come in
    /// AnimationKind order, so group n plays for AnimationKind n. Left always reuses the Right
    /// texture and its size, mirrored through FlipHorizontally on that group's Left animation.
    /// Asset names are looked up through StringResolver.
    /// </summary>
    private void LoadAssets(ContentManager content)
    {
        // Group 0, Empty.
        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810546)), new Vector2(40f, 78f), StringResolver.ResolveString(-387826395), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387826791)), new Vector2(58f, 49f), StringResolver.ResolveString(-387826419), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810454)), new Vector2(35f, 66f), StringResolver.ResolveString(-387826379), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387826791)), new Vector2(58f, 49f), StringResolver.ResolveString(-387826371), 0.05f, XNAnimationFrameDirection.Forward, true));
        GetAnimation(XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Group 1, Carrying.
        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810447)), new Vector2(39f, 50f), StringResolver.ResolveString(-387810472), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810479)), new Vector2(35f, 49f), StringResolver.ResolveString(-387810376), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810383)), new Vector2(45f, 47f), StringResolver.ResolveString(-387810405), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810479)), new Vector2(35f, 49f), StringResolver.ResolveString(-387810416), 0.05f, XNAnimationFrameDirection.Forward, true));
        GetAnimation(XN4DirectionSprite.SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Group 2, Throwing. Unlike the other groups, its last argument is false, and its timing
        // value is 0.1 as in the Aiming group.
        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810327)), new Vector2(48f, 96f), StringResolver.ResolveString(-387826135), 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810314)), new Vector2(88f, 47f), StringResolver.ResolveString(-387826101), 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810337)), new Vector2(40f, 92f), StringResolver.ResolveString(-387826062), 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810314)), new Vector2(88f, 47f), StringResolver.ResolveString(-387826172), 0.1f, XNAnimationFrameDirection.Forward, false));
        GetAnimation(XN4DirectionSprite.SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Group 3, Aiming.
        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810265)), new Vector2(33f, 51f), StringResolver.ResolveString(-387826459), 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810295)), new Vector2(70f, 49f), StringResolver.ResolveString(-387826496), 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810285)), new Vector2(34f, 46f), StringResolver.ResolveString(-387826485), 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810295)), new Vector2(70f, 49f), StringResolver.ResolveString(-387826446), 0.1f, XNAnimationFrameDirection.Forward, true));
        GetAnimation(XN4DirectionSprite.SpriteView.Left, 3).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Group 4, Powered, which is what a held star shows.
        AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810204)), new Vector2(37f, 50f), StringResolver.ResolveString(-387810226), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810233)), new Vector2(55f, 49f), StringResolver.ResolveString(-387810135), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810138)), new Vector2(37f, 47f), StringResolver.ResolveString(-387810165), 0.05f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(content.Load<Texture2D>(StringResolver.ResolveString(-387810233)), new Vector2(55f, 49f), StringResolver.ResolveString(-387810176), 0.05f, XNAnimationFrameDirection.Forward, true));
        GetAnimation(XN4DirectionSprite.SpriteView.Left, 4).SpriteEffect = SpriteEffects.FlipHorizontally;

        // The hero starts empty-handed and facing right.
        PlayAnimation(AnimationKind.Empty);
        SetView(XN4DirectionSprite.SpriteView.Right);

        // *************** ANIMATED SPRITES **********************/
        jumpSprite = new XNAnimatedSprite();
        // Stopped until a cutscene starts it. Draw shows the shadow only once this animation
        // reports IsFinished.
        jumpSprite.CurrentAnimation.Initialise(content.Load<Texture2D>(StringResolver.ResolveString(-387810151)), new Vector2(58f, 56f), StringResolver.ResolveString(-387810078), 1.5f, XNAnimationFrameDirection.Forward, false);
        jumpSprite.Stop();
        jumpSprite.SortLevel = 6;

        // *************** SPRITES **********************/
        deadBody = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387810052)));
        deadBody.SortLevel = 6;
        // The shadow is drawn 23 units below Position, and only while the hero is alive and not
        // dashing.
        shadow = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387828080)));
        shadow.Scale = new Vector2(2f);
        shadow.SortLevel = 7;
        leftWeapon = new ProjectileSprite(content, content.Load<Texture2D>(StringResolver.ResolveString(-387810110)));
        leftWeapon.SortLevel = 7;
        rightWeapon = new ProjectileSprite(content, content.Load<Texture2D>(StringResolver.ResolveString(-387810095)));
        rightWeapon.SortLevel = 7;

        // The shockwave and the shield share one texture. The shield is tinted sky blue at half
        // strength.
        shockwave = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387810012)));
        shockwave.SortLevel = 0;

        shieldSprite = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387810012)));
        shieldSprite.Colour = Color.SkyBlue * 0.5f;
        shieldSprite.SortLevel = 0;

        // HandleInput chooses among these shot textures by the RapidShot and PowerShot abilities,
        // and uses sideShotTexture for the spread shots.
        shotTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387810037));
        sideShotTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387810023));
        powerShotTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387809950));
        rapidShotTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387809931));
        rapidPowerShotTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387809956));
        bonusShotTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387809864));
        echoTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387809919));
        shotTrailTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387809816));
        altShotTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387809796));

        reticle = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387809849)));
        reticle.SortLevel = 0;

        // On a gamepad the reticle sits at the hero's position and is rotated by aimAngle. Moving
        // its origin down to 150 makes the drawn reticle swing around the hero on that arm instead
        // of spinning in place.
        if (XNInput.PreferredInputType == InputType.GamePad)
            reticle.Origin = new Vector2(reticle.Origin.X, 150f);

        // *************** PARTICLES********************/
        redSparks = new RedSparkParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 100);
        redSparks.SortLevel = 6;
        longBurst = new LongBurstParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 5);
        longBurst.SortLevel = 6;
        shortBurst = new ShortBurstParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 5);
        shortBurst.SortLevel = 6;
        embers = new SinkingEmberSystem(content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 3);
        embers.SortLevel = 2;
        smoke = new SmokeParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 3);
        smoke.SortLevel = 6;
        glow = new GlowParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387833334)), 50);
        glow.SortLevel = 2;
        fountainSparks = new FountainSparkParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387829320)), 50);
        fountainSparks.SortLevel = 2;
        fadeParticles = new FadeParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387835626)), 50);
        fadeParticles.SortLevel = 2;
        redExplosion = new RedExplosionParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387809745)), 50);
        redExplosion.SortLevel = 2;
        sparkles = new SparkleParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387809745)), 3);
        sparkles.SortLevel = 2;
        dustPuffs = new DustPuff(content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 10);
        dustPuffs.SortLevel = 2;

        // *************** MISC. ********************/
        blastRing = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387828640)));
        blastRing.Scale = new Vector2(1.5f);
        blastRing.SortLevel = 2;

        stunSprite = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387835626)));
        stunSprite.Scale = new Vector2(2f);
        stunSprite.SortLevel = 2;

        markerSprite = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387827226)));
        markerSprite.Scale = new Vector2(2f);

        indicatorSprite = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387826654)));
        indicatorSprite.Scale = new Vector2(4f);
        indicatorSprite.SortLevel = 0;

        // The prompt texture is chosen from the preferred input type at load time, so a later
        // change of input does not swap it.
        interactPrompt = new XNSprite(XNInput.PreferredInputType == InputType.GamePad ? content.Load<Texture2D>(StringResolver.ResolveString(-387809768)) : content.Load<Texture2D>(StringResolver.ResolveString(-387809744)));
        interactPrompt.Position = new Vector2(80f, 120f);
        interactPrompt.Scale = new Vector2(0.5f);
        interactPrompt.SortLevel = 1;

        // *************** SOUNDS********************/
        heartSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809694));
        pickupSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809720));
        abilitySound = content.Load<SoundEffect>(StringResolver.ResolveString(-387837036));
        tokenSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809707));
        maxHeartSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809613));
        gemSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809642));
        timeWarpSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809538));
        speedBoostSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809593));
        comboSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809492));
        hurtSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809526));
        deathSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387841402));
        swingSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809518));
        shotSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387841449));
        grabSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809416));
        dropSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387829616));
        markedSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387835579));
        stunSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387835477));
        slowSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387835463));
        starSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809465));
        noteSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809362));
        bombSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809348));
        // The looping sounds are turned into instances, so their State can be checked and stopped.
        SoundEffect s = content.Load<SoundEffect>(StringResolver.ResolveString(-387809381));
        dashLoop = s.CreateInstance();
        s = content.Load<SoundEffect>(StringResolver.ResolveString(-387826670));
        footsteps = s.CreateInstance();
        s = content.Load<SoundEffect>(StringResolver.ResolveString(-387809305));
        edgeFootsteps = s.CreateInstance();

        jumpSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387809318));
        landSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387813339));
        arenaHitSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387813371));
    }

    /// <summary>
    /// Empties every particle system and the projectile and afterimage pools between levels. Lives,
    /// abilities and held items stay as they are.
    /// </summary>
    public void ResetLevel()
    {
        redSparks.Clear();
        longBurst.Clear();
        shortBurst.Clear();
        smoke.Clear();
        embers.Clear();
        glow.Clear();
        sparkles.Clear();
        fountainSparks.Clear();
        fadeParticles.Clear();
        redExplosion.Clear();
        ShotController.ClearParticles();
        projectiles.Clear();
        afterimages.Clear();
        dustPuffs.Clear();
    }

    /// <summary>
    /// Runs once per update. The whole action block is skipped while the hero is dead, stunned or
    /// in a cutscene, but recentring the mouse at the end still runs in those cases.
    /// </summary>
    public void HandleInput()
    {
        // Keyboard state is looked up by the player index as well. Each IsNewButtonPress and
        // IsNewKeyPress call below writes its out value back into Player.
        GamePadState pad = XNInput.CurrentGamePadStates[(int)Player];
        KeyboardState keyboard = XNInput.CurrentKeyboardStates[(int)Player];
        MouseState mouse = XNInput.CurrentMouseState;

        if (State == PlayerState.Alive && !isStunned && !IsInCutscene)
        {
            // The direction is normalized wherever it comes from digital input, so diagonals keep
            // full speed: (1, −1) becomes about (0.707, −0.707).
            Vector2 direction = Vector2.Zero;

            // The stick vector is not normalized, so a half-pushed stick moves the hero at about
            // half speed.
            if (XNInput.PreferredInputType == InputType.GamePad)
            {
                direction = new Vector2(pad.ThumbSticks.Left.X, -pad.ThumbSticks.Left.Y);  // up is negative for some reason

                // if left stick is centered, try the d-pad
                if (direction == Vector2.Zero)
                {
                    // If opposite directions are pressed together, the later test wins: Down over
                    // Up, Right over Left.
                    if (pad.DPad.Up == ButtonState.Pressed)
                        direction.Y = -1;
                    if (pad.DPad.Left == ButtonState.Pressed)
                        direction.X = -1;
                    if (pad.DPad.Down == ButtonState.Pressed)
                        direction.Y = 1;
                    if (pad.DPad.Right == ButtonState.Pressed)
                        direction.X = 1;

                    if (direction != Vector2.Zero)
                        direction.Normalize();
                }
            }
            else
            {
                // The arrow keys move the hero only outside the arena, because in the arena they
                // aim instead.
                if (keyboard.IsKeyDown(XNInput.TranslateKeyFromQwerty(Keys.W)) || (!arenaMode && keyboard.IsKeyDown(Keys.Up)))
                    direction.Y = -1;
                if (keyboard.IsKeyDown(XNInput.TranslateKeyFromQwerty(Keys.A)) || (!arenaMode && keyboard.IsKeyDown(Keys.Left)))
                    direction.X = -1;
                if (keyboard.IsKeyDown(XNInput.TranslateKeyFromQwerty(Keys.S)) || (!arenaMode && keyboard.IsKeyDown(Keys.Down)))
                    direction.Y = 1;
                if (keyboard.IsKeyDown(XNInput.TranslateKeyFromQwerty(Keys.D)) || (!arenaMode && keyboard.IsKeyDown(Keys.Right)))
                    direction.X = 1;

                if (direction != Vector2.Zero)
                    direction.Normalize();
            }

            // While dashing, only the dash strike is handled here. Aiming, shooting and swinging
            // wait until the dash ends.
            if (IsDashing)
            {
                // A strike needs a move direction and CanDash, and it uses up CanDash. Setting
                // showWeapon also stops normal movement and the dash toggle below for the strike.
                if (Abilities.Contains(Ability.DashStrike) && CanDash && direction != Vector2.Zero && (XNInput.IsNewButtonPress(Buttons.X, Player, out Player) || XNInput.IsNewMouseButtonPress(MouseButton.Left)))
                {
                    ShotController.showWeapon = true;
                    facing = direction;
                    // A strike moves 30 units per update along facing, lasting for the 2 seconds
                    // of dashStrikeTime.
                    dashSpeed = 30f;
                    dashStrikeTime = TimeSpan.FromSeconds(2);
                    CanDash = false;
                    ShotController.SetAlternate(true);
                    struckEffects.Clear();
                }
            }
            else if (!isSwinging)
            {
                // Aiming and shooting need the right item in hand.
                if (RightActive)
                {
                    // Compares with last frame, so the animation change and reticle setup run only
                    // on the frame that aiming starts or stops.
                    bool wasHeld = isAiming;
                    // Aiming is held by a half-pressed right trigger or the right shoulder on a
                    // gamepad, and by the right button on a mouse.
                    isAiming = XNInput.PreferredInputType == InputType.GamePad ? pad.Triggers.Right >= 0.5f || pad.Buttons.RightShoulder == ButtonState.Pressed : mouse.RightButton == ButtonState.Pressed;
                    if (isAiming != wasHeld)
                    {
                        if (isAiming)
                        {
                            // A held star is dropped the moment aiming starts.
                            if (IsHoming)
                            {
                                DropHeld(GetFacingAngle(), GetFacingAngle());
                            }

                            PlayAnimation(AnimationKind.Aiming);

                            if (XNInput.PreferredInputType == InputType.KeyboardAndMouse)
                            {
                                if (reticleNeedsReset)
                                {
                                    // The reticle starts 100 units out along the facing view. For
                                    // example, facing Down puts it at Position + (0, 100).
                                    Vector2 newPos = Vector2.Zero;
                                    switch (View)
                                    {
                                        case XN4DirectionSprite.SpriteView.Left:
                                            newPos = Position + new Vector2(-100f, 0f);
                                            break;
                                        case XN4DirectionSprite.SpriteView.Right:
                                            newPos = Position + new Vector2(100f, 0f);
                                            break;
                                        case XN4DirectionSprite.SpriteView.Down:
                                            newPos = Position + new Vector2(0f, 100f);
                                            break;
                                        case XN4DirectionSprite.SpriteView.Up:
                                            newPos = Position + new Vector2(0f, -100f);
                                            break;
                                    }
                                    reticle.Position = newPos;
                                    reticleNeedsReset = false;
                                }

                                // The cursor is moved to the screen centre, so the next
                                // GetMouseMoved delta is measured from there.
                                XNInput.SetMousePosition(new Vector2(GameScreen.Instance.ScreenManager.Viewport.Width / 2, GameScreen.Instance.ScreenManager.Viewport.Height / 2));
                            }
                        }
                        else if (LeftActive)
                        {
                            PlayAnimation(AnimationKind.Carrying);
                        }
                        else
                        {
                            PlayAnimation(AnimationKind.Empty);
                        }
                    }

                    if (isAiming)
                    {
                        if (XNInput.PreferredInputType == InputType.KeyboardAndMouse)
                        {
                            // The reticle follows the mouse delta but stays within 150 units of
                            // the hero. A reticle pushed 200 units to the right is pulled back to
                            // 150, and the cursor is placed 150 pixels from the centre in the same
                            // direction.
                            reticle.Position += XNInput.GetMouseMoved();
                            if (Vector2.Distance(Position, reticle.Position) > 150f)
                            {
                                reticle.Position = Position + Vector2.Normalize(reticle.Position - Position) * 150f;
                                Vector2 mouseCenter = new Vector2(GameScreen.Instance.ScreenManager.Viewport.Width / 2, GameScreen.Instance.ScreenManager.Viewport.Height / 2);
                                XNInput.SetMousePosition(mouseCenter + Vector2.Normalize(XNInput.GetMousePosition() - mouseCenter) * 150f);
                            }
                            // The hero turns to face the reticle, using FaceDegrees' four
                            // 90-degree sectors.
                            aimAngle = XNMath.AngleFromDirection(reticle.Position - Position);
                            FaceDegrees(MathHelper.ToDegrees(aimAngle));
                        }
                        else
                        {
                            // The gamepad reticle is placed on the hero and rotated by aimAngle,
                            // and its shifted origin pushes it outward.
                            reticle.Position = Position;
                            reticle.Rotation = aimAngle;
                        }

                        if (canShoot)
                        {
                            // This checks that the button is held, not newly pressed, so holding
                            // it fires again whenever canShoot returns.
                            if (pad.Buttons.X == ButtonState.Pressed || mouse.LeftButton == ButtonState.Pressed)
                            {
                                // how many bullets and what type
                                bool rapidShot = Abilities.Contains(Ability.RapidShot);
                                bool spreadShot = Abilities.Contains(Ability.SpreadShot);
                                bool powerShot = Abilities.Contains(Ability.PowerShot);

                                Texture2D tex;
                                // RapidShot and PowerShot together pick the combined texture,
                                // either one alone picks its own, and neither picks the plain
                                // shot.
                                if (rapidShot && powerShot)
                                {
                                    tex = rapidPowerShotTexture;
                                }
                                else if (rapidShot)
                                {
                                    tex = rapidShotTexture;
                                }
                                else if (powerShot)
                                {
                                    tex = powerShotTexture;
                                }
                                else
                                {
                                    tex = shotTexture;
                                }

                                // The main shot carries shotDamage and a 1-second lifetime, and
                                // starts from GetShotOrigin, which depends on the view.
                                Vector2 d = XNMath.DirectionFromAngle(aimAngle);

                                Projectile newBullet = projectiles.Get().Item;
                                newBullet.Initialize(screen, CurrentTile, tex, shotTrailTexture, shotDamage, GetShotOrigin(), d, 0.9f, 0f, TimeSpan.FromSeconds(1));

                                if (spreadShot)
                                {
                                    // The side shots leave at ±0.2 radians (about 11.5 degrees)
                                    // from the aim. They carry zero damage, use a lower 0.7 value,
                                    // last 1.25 seconds and are drawn at 0.75 scale.
                                    Vector2 left = XNMath.DirectionFromAngle(aimAngle - 0.2f);
                                    Vector2 right = XNMath.DirectionFromAngle(aimAngle + 0.2f);

                                    newBullet = projectiles.Get().Item;
                                    newBullet.Initialize(screen, CurrentTile, sideShotTexture, shotTrailTexture, 0, GetShotOrigin(), left, 0.7f, 0f, TimeSpan.FromSeconds(1.25));
                                    newBullet.Scale = new Vector2(0.75f);

                                    newBullet = projectiles.Get().Item;
                                    newBullet.Initialize(screen, CurrentTile, sideShotTexture, shotTrailTexture, 0, GetShotOrigin(), right, 0.7f, 0f, TimeSpan.FromSeconds(1.25));
                                    newBullet.Scale = new Vector2(0.75f);
                                }

                                // The pitch varies by up to ±0.1, so repeated shots do not all
                                // sound alike.
                                XNSound.Play(shotSound, 0.2f, XNMath.RandomBetween(-0.1f, 0.1f), 0f);
                                canShoot = false;
                                // Cooldown is 0.8 seconds with a speed boost or RapidShot, and 1
                                // second otherwise.
                                shotCooldown = IsSpeedBoosted || rapidShot ? TimeSpan.FromSeconds(0.8f) : TimeSpan.FromSeconds(1);
                            }
                        }
                    }
                }
                else
                {
                    // Without the right item, aiming is always off.
                    isAiming = false;
                }

                // A swing needs the left item, no swing already running, and no aiming. It starts
                // on a new press only.
                if (LeftActive && !isSwinging && !isAiming)
                {
                    if (XNInput.IsNewButtonPress(Buttons.X, Player, out Player) || XNInput.IsNewMouseButtonPress(MouseButton.Left))
                    {
                        // A held star is dropped before the swing.
                        if (IsHoming)
                        {
                            DropHeld(GetFacingAngle(), GetFacingAngle());
                        }

                        isSwinging = true;
                        swingActive = true;
                        isStill = false;

                        PlayAnimation(AnimationKind.Throwing);
                        // The swing sound plays at the lowest pitch, −1.
                        XNSound.Play(swingSound, 1f, -1f, 0f);

                        // The shockwave starts at the hero, at 0.6 scale and turned to the facing
                        // angle. Draw then grows it while the swing lasts.
                        if (Abilities.Contains(Ability.Shockwave))
                        {
                            shockwave.Position = Position;
                            shockwave.Scale = new Vector2(0.6f);
                            shockwave.Rotation = GetFacingAngle();
                        }

                        if (!shieldShown && Abilities.Contains(Ability.Afterimage))
                        {
                            shieldSprite.Position = Position;
                            shieldSprite.Scale = new Vector2(1f);
                            shieldSprite.Rotation = GetFacingAngle();
                            shieldShown = true;
                        }

                        if (Abilities.Contains(Ability.EchoShot))
                        {
                            echoToggle = !echoToggle;
                            if (echoToggle)
                            {
                                Vector2 v = XNMath.DirectionFromAngle(GetFacingAngle());
                                Projectile newBullet = projectiles.Get().Item;
                                // The echo shot starts at the hero's position instead of the shot
                                // origin, and passes no lifetime argument.
                                newBullet.Initialize(screen, CurrentTile, echoTexture, shotTrailTexture, echoDamage, Position, v, 0.6f, 0f);
                            }
                        }
                    }
                }

                // With both hands empty, an attack press throws a held star in the facing
                // direction.
                if (IsIdle() && IsHoming)
                {
                    if (XNInput.IsNewButtonPress(Buttons.X, Player, out Player) || XNInput.IsNewMouseButtonPress(MouseButton.Left))
                    {
                        DropHeld(GetFacingAngle(), GetFacingAngle());
                    }
                }
            }

            // Normal movement and the dash toggle run when no swing or dash strike is active. A
            // dash strike instead moves the hero along facing at dashSpeed.
            if (!isSwinging && !ShotController.showWeapon)
            {
                if (isAiming)
                {
                    // Speed per millisecond, taken in this order: aiming 0.03, slowed 0.1, holding
                    // a star 0.2, boosted or dashing 0.35, otherwise 0.3. A 16 ms frame moves 4.8
                    // units normally and 0.48 while aiming.
                    speed = 0.03f * frameTime.Milliseconds;
                }
                else if (Modes.Current == AttackType.Slowed)
                {
                    speed = 0.1f * frameTime.Milliseconds;
                }
                else if (IsHoming)
                {
                    speed = 0.2f * frameTime.Milliseconds;
                }
                else if (IsSpeedBoosted || IsDashing)
                {
                    speed = 0.35f * frameTime.Milliseconds;
                }
                else
                {
                    speed = 0.3f * frameTime.Milliseconds;
                }

                if (direction != Vector2.Zero)
                {
                    MoveBy(direction * speed);
                    facing = direction;

                    // There are no footsteps while dashing. Edge tiles use their own loop at 0.4
                    // volume.
                    if (!IsDashing)
                    {
                        if (CurrentTile.isEdge)
                        {
                            if (edgeFootsteps.State != SoundState.Playing)
                            {
                                XNSound.Play(edgeFootsteps, 0.4f, 0f, 0f);
                            }
                        }
                        else if (footsteps.State != SoundState.Playing)
                        {
                            XNSound.Play(footsteps, 1f, 0f, 0f);
                        }
                    }
                }
                else
                {
                    isStill = true;
                    if (footsteps.State == SoundState.Playing)
                    {
                        footsteps.Stop();
                    }
                    else if (edgeFootsteps.State == SoundState.Playing)
                    {
                        edgeFootsteps.Stop();
                    }

                    // A marked hero without Steady who stands still for more than 0.5 seconds is
                    // stunned for 2 seconds, slides in a random direction and drops everything
                    // over the full circle.
                    if (isMarked && !Abilities.Contains(Ability.Steady) && markedTime.TotalSeconds > 0.5)
                    {
                        isMarked = false;
                        isStunned = true;
                        stunTime = TimeSpan.FromSeconds(2);
                        slideTime = TimeSpan.FromSeconds(2);
                        facing = XNMath.DirectionFromAngle(XNMath.RandomBetween(0f, MathHelper.TwoPi));
                        DropHeld(0f, MathHelper.TwoPi);
                    }
                }

                // Dash toggles on Y or F. It needs both the Dash ability and HasWeapon, and a dash
                // can start only when no attack mode is current.
                if (XNInput.IsNewButtonPress(Buttons.Y, Player, out Player) || XNInput.IsNewKeyPress(XNInput.TranslateKeyFromQwerty(Keys.F), Player, out Player))
                {
                    if (Abilities.Contains(Ability.Dash) && HasWeapon)
                    {
                        if (IsDashing)
                        {
                            EndDash();
                        }
                        else if (Modes.Current == AttackType.None)
                        {
                            StartDash();
                        }
                    }
                }
            }
            else if (ShotController.showWeapon)
            {
                MoveBy(facing * dashSpeed);
            }

            // The bomb costs the hero a strength-1 recoiling hit: outside the arena that is a
            // life, unless he is invulnerable. It then pushes away every active effect whose State
            // is 0 and whose Kind is not Dying, and is used up.
            if (XNInput.IsNewButtonPress(Buttons.B, Player, out Player) || XNInput.IsNewKeyPress(XNInput.TranslateKeyFromQwerty(Keys.R), Player, out Player))
            {
                if (Abilities.Contains(Ability.Bomb))
                {
                    TakeHit(1, Vector2.Zero, true);
                    for (int i = 0; i < EffectSprite.ActiveEffects.Count; i++)
                    {
                        EffectSprite effect = EffectSprite.ActiveEffects[i];
                        if (effect.State == 0 && effect.Kind != EffectSprite.EffectKind.Dying)
                        {
                            effect.PushAway(XNMath.GetDirection(Position, effect.Position));
                        }
                    }
                    XNSound.Play(bombSound);
                    GameScreen.Instance.StartFlash(Color.Red);
                    GameScreen.Instance.Vibrate(Instance.Player, 20f, TimeSpan.FromSeconds(0.5));
                    Abilities.Remove(Ability.Bomb);
                    // Lets the BombItem kind appear again after the ability is spent.
                    PooledUnitSprite.EnableKind(BeamKind.BombItem);
                }
            }

            // Outside the arena, the right stick offsets the camera; in the arena, it aims.
            if (!arenaMode)
            {
                if (XNInput.PreferredInputType == InputType.GamePad)
                {
                    Vector2 look = new Vector2(pad.ThumbSticks.Right.X, -pad.ThumbSticks.Right.Y);
                    if (look != Vector2.Zero)
                    {
                        // A full stick tilt moves the offset 10 units per update on each axis,
                        // clamped to ±300.
                        cameraOffset = new Vector2(MathHelper.Clamp(cameraOffset.X + look.X * 10f, -300f, 300f), MathHelper.Clamp(cameraOffset.Y + look.Y * 10f, -300f, 300f));
                        lookReturn = 0f;
                    }
                    else if (cameraOffset != Vector2.Zero)
                    {
                        // drift back to zero
                        lookReturn = MathHelper.Min(lookReturn + 0.005f * (float)frameTime.TotalMilliseconds, 1f);
                        // lookReturn grows by 0.005 per millisecond, so a 16 ms frame adds 0.08,
                        // and after 200 ms it reaches 1, where SmoothStep returns zero.
                        cameraOffset = Vector2.SmoothStep(cameraOffset, Vector2.Zero, lookReturn);
                    }
                }
            }
            else
            {
                // In the arena, a pressed arrow key overrides the stick on its axis, and the
                // result is normalized before being turned into keyAimAngle.
                Vector2 aimDirection = new Vector2(pad.ThumbSticks.Right.X, -pad.ThumbSticks.Right.Y);
                if (keyboard.IsKeyDown(Keys.Up))
                    aimDirection.Y = -1f;
                if (keyboard.IsKeyDown(Keys.Left))
                    aimDirection.X = -1f;
                if (keyboard.IsKeyDown(Keys.Down))
                    aimDirection.Y = 1f;
                if (keyboard.IsKeyDown(Keys.Right))
                    aimDirection.X = 1f;

                if (aimDirection != Vector2.Zero)
                {
                    aimDirection.Normalize();
                    keyAimAngle = XNMath.AngleFromDirection(aimDirection);
                    isKeyAiming = true;
                }
                else
                {
                    isKeyAiming = false;
                }
            }

            // A on a gamepad or Space on a keyboard interacts with the first object nearby, in
            // this order: npc, shop, switch, chest.
            if (XNInput.IsNewButtonPress(Buttons.A, Player, out Player) || XNInput.IsNewKeyPress(Keys.Space, Player, out Player))
            {
                if (nearNpc)
                {
                    // Talking to the npc resets the boss's passive state and shows the enemy
                    // dialog once.
                    screen.boss.ResetPassive();
                    nearNpc = false;
                    if (!enemyDialogShown)
                    {
                        GameScreen.Instance.ShowEnemyDialog();
                        enemyDialogShown = true;
                    }
                    GameScreen.Instance.HideHint();
                }
                else if (nearShop)
                {
                    // Using the shop spends the token and hides the token display that pickups
                    // turned on.
                    screen.token.Use();
                    GameScreen.Instance.HideHint();
                    GameScreen.Instance.ShowTokens = false;
                    nearShop = false;
                }
                else if (nearSwitch)
                {
                    nearSwitch = false;
                    screen.stackSprite.Commit();
                    GameScreen.Instance.HideHint();
                }
                else if (nearChest)
                {
                    nearChest = false;
                    screen.chestSprite.Open();
                    GameScreen.Instance.HideHint();

                    // Opening the chest spawns five tokens at its position, scattered over the
                    // full circle.
                    for (int i = 0; i < 5; i++)
                    {
                        PooledUnitSprite.SpawnAt(BeamKind.Token, screen.chestSprite.Position, 0f, MathHelper.TwoPi, screen, screen.chestSprite.Anchor);
                    }

                    GameScreen.Instance.ShowChest();
                    UsesKeyboard = true;
                }
            }
        }

        // Whenever the hero is not aiming, the cursor is recentred every frame, so that mouse
        // aiming always starts from the centre.
        if (!isAiming)
        {
            XNInput.SetMousePosition(new Vector2(GameScreen.Instance.ScreenManager.Viewport.Width / 2, GameScreen.Instance.ScreenManager.Viewport.Height / 2));
        }
    }

    /// <summary>
    /// The point a shot leaves from, offset to the hand for each view. Facing Right from (100, 100)
    /// gives (130, 95). If the view matches none of the four, it gives Vector2.Zero.
    /// </summary>
    private Vector2 GetShotOrigin()
    {
        switch (View)
        {
            case XN4DirectionSprite.SpriteView.Left:
                return new Vector2(Position.X - 30f, Position.Y - 5f);
            case XN4DirectionSprite.SpriteView.Right:
                return new Vector2(Position.X + 30f, Position.Y - 5f);
            case XN4DirectionSprite.SpriteView.Down:
                return new Vector2(Position.X - 5f, Position.Y + 15f);
            case XN4DirectionSprite.SpriteView.Up:
                return new Vector2(Position.X + 5f, Position.Y - 20f);
        }
        return Vector2.Zero;
    }

    /// <summary>
    /// Dashing and holding a star exclude each other, so a held star is dropped first. A Star
    /// pickup in turn ends the dash.
    /// </summary>
    private void StartDash()
    {
        if (IsHoming)
        {
            DropHeld(GetFacingAngle(), GetFacingAngle());
        }

        IsDashing = true;
    }

    private void EndDash()
    {
        IsDashing = false;
    }

    /// <summary>
    /// A pickup the hero has no room for (a heart at full health, a heart container at the
    /// limit, a gem at the top rank) is paid out as points on the floor's score instead.
    /// </summary>
    private void AwardBonus(int points)
    {
        // Adds the given points directly to the gameplay screen's score.
        screen.score += points;
    }

    /// <summary>
    /// The direction is in degrees, with 0 as up and 90 as right. For example, 350 gives Up, 45
    /// gives Right, 200 gives Down and 315 gives Left. The view stays unchanged while knockback is
    /// above zero.
    /// </summary>
    private void FaceDegrees(float direction)
    {
        if (knockback <= 0f)
        {
            if (direction < 45 || direction > 315) SetView(XN4DirectionSprite.SpriteView.Up);
            else if (direction < 135) SetView(XN4DirectionSprite.SpriteView.Right);
            else if (direction < 225) SetView(XN4DirectionSprite.SpriteView.Down);
            else SetView(XN4DirectionSprite.SpriteView.Left);
        }
    }

    /// <summary>
    /// Sets facing first, so the direction is stored even when the mode is refused.
    /// </summary>
    public void ActivateModeAt(AttackType type, Vector2 direction)
    {
        facing = direction;
        ActivateMode(type);
    }

    /// <summary>
    /// Has no effect in the arena. The per-mode effects, ending the dash and the vibration run only
    /// when Modes.TrySelect accepts the mode, but Blasted strikes the current tile either way.
    /// </summary>
    public void ActivateMode(AttackType type)
    {
        if (arenaMode)
            return;

        if (Modes.TrySelect(type))
        {
            switch (type)
            {
                // The mark starts with no slide, and markedTime starts counting again. The
                // stand-still stun in HandleInput reads it.
                case AttackType.Marked:
                    isMarked = true;
                    slideTime = TimeSpan.Zero;
                    markedTime = TimeSpan.Zero;
                    if (!rewardDialogShown)
                    {
                        GameScreen.Instance.ShowRewardDialog();
                        rewardDialogShown = true;
                    }
                    XNSound.Play(markedSound, 1f, 0f, Position, screen.GetPlayer().Position);
                    break;
                // The stun lasts 2 seconds, with stunSprite 40 units above the hero.
                case AttackType.Stunned:
                    isStunned = true;
                    stunTime = TimeSpan.FromSeconds(2);
                    stunSprite.Position = new Vector2(Position.X, Position.Y - 40);
                    fadeParticles.Clear();
                    XNSound.Play(stunSound, 0.7f, 0f, Position, screen.GetPlayer().Position);
                    break;
                // The slow lasts 5 seconds, which a later recoiling hit cuts to a quarter.
                case AttackType.Slowed:
                    slowTime = TimeSpan.FromSeconds(5);
                    fountainSparks.Clear();
                    XNSound.Play(slowSound, 0.7f, 0f, Position, screen.GetPlayer().Position);
                    break;
                // A blast stuns for only 0.2 seconds and shows the ring for 0.5 seconds, 30 units
                // above the hero.
                case AttackType.Blasted:
                    isStunned = true;
                    stunTime = TimeSpan.FromSeconds(0.2f);
                    blastTime = TimeSpan.FromSeconds(0.5);
                    blastRing.Position = new Vector2(Position.X, Position.Y - 30);
                    break;
            }

            if (IsDashing)
                EndDash();

            XNInput.Vibrate(Player, TimeSpan.FromMilliseconds(100), 0.5f);
        }

        // Outside the TrySelect check, so an excluded or refused Blasted still strikes the tile
        // under the hero.
        if (type == AttackType.Blasted)
        {
            screen.StrikeTile(CurrentTile, 0);
        }
    }

    /// <summary>
    /// Applies one pickup. Each case plays its sound and shows its message or dialog, and kinds
    /// ordered after Gem in BeamKind also count toward the abilities-collected stat.
    /// </summary>
    public void CollectPickup(BeamKind kind)
    {
        switch (kind)
        {
            // The Powered animation must play before IsHoming is set, because PlayAnimation
            // ignores every request while a star is held.
            case BeamKind.Star:
                isAiming = false;
                PlayAnimation(AnimationKind.Powered);
                IsHoming = true;
                IsDashing = false;
                XNSound.Play(starSound);
                break;
            case BeamKind.Note:
                // The combo stays at or below 10. The first note shows a dialog, and later notes
                // show a floating message.
                Combo = (int)MathHelper.Min(Combo + 1, 10f);
                if (Combo == 1)
                {
                    GameScreen.Instance.ShowNoteDialog();
                }
                else
                {
                    Messages.Spawn(new Vector2(Position.X, Position.Y - 20f), 0.7f, Color.Gold, StringResolver.ResolveString(-387813085), TextStyle.Standard);
                }
                XNSound.Play(noteSound);
                break;
            // Each token raises two stats. Only the very first collected token, counted by the
            // stat, opens the shop dialog.
            case BeamKind.Token:
                XNSound.Play(tokenSound, 0.6f, 0f, 0f);
                SteamManager.Manager.AddToStat(PlayerStat.STAT_TOKENS, 1);
                SteamManager.Manager.AddToStat(PlayerStat.STAT_TOKENSCOLLECTED, 1);
                // The HUD shows the token count from a pickup until the tokens are spent at the
                // shop.
                GameScreen.Instance.ShowTokens = true;
                Messages.Spawn(new Vector2(Position.X, Position.Y - 20f), 0.7f, Color.Gold, StringResolver.ResolveString(-387813070), TextStyle.Standard);
                if (SteamManager.Manager.GetStat(PlayerStat.STAT_TOKENSCOLLECTED) == 1)
                {
                    GameScreen.Instance.ShowShopDialog();
                }
                break;
            case BeamKind.Heart:
                Lives++;
                // Hearts beyond MaxLives turn into a bonus at a random spot on his tile. With
                // Width 400, each offset is in -200..199, since Next's upper bound is exclusive.
                if (Lives > MaxLives)
                {
                    Lives = MaxLives;
                    Vector2 spot = CurrentTile.Position + new Vector2(XNMath.Random.Next(-CurrentTile.Width / 2, CurrentTile.Width / 2), XNMath.Random.Next(-CurrentTile.Width / 2, CurrentTile.Width / 2));
                    screen.SpawnSmoke(spot, new Vector2(1f), Color.White);
                    ParticleSystem2.Spawn(Particle.ParticleKind.Dungeon, 1, spot, 0f, MathHelper.TwoPi, screen, CurrentTile);
                    AwardBonus(0);
                }
                else
                {
                    Messages.Spawn(new Vector2(Position.X, Position.Y - 20f), 0.7f, Color.White, StringResolver.ResolveString(-387813106), TextStyle.Standard);
                }
                XNSound.Play(heartSound);
                SteamManager.Manager.AddToStat(PlayerStat.STAT_HEARTSCOLLECTED, 1);
                break;
            // Time warp stacks, with each clock adding 30 seconds to the remaining time.
            case BeamKind.Clock:
                IsTimeWarped = true;
                timeWarpTime += TimeSpan.FromSeconds(30);
                XNSound.Play(timeWarpSound);
                Messages.Spawn(new Vector2(Position.X, Position.Y - 20f), 0.7f, Color.LawnGreen, StringResolver.ResolveString(-387813115), TextStyle.Standard);
                if (!keyDialogShown)
                {
                    GameScreen.Instance.ShowKeyDialog();
                    keyDialogShown = true;
                }
                break;
            case BeamKind.Speed:
                IsSpeedBoosted = true;
                speedBoostTime += TimeSpan.FromSeconds(30);
                XNSound.Play(speedBoostSound);
                Messages.Spawn(new Vector2(Position.X, Position.Y - 20f), 0.7f, Color.Red, StringResolver.ResolveString(-387813104), TextStyle.Standard);
                if (!exitDialogShown)
                {
                    GameScreen.Instance.ShowExitDialog();
                    exitDialogShown = true;
                }
                break;
            // Raises the limit only, not Lives. Past 20, the container is clamped back and turned
            // into the bonus spawn on the tile, as with a surplus heart.
            case BeamKind.MaxHeart:
                MaxLives++;
                if (MaxLives > 20)
                {
                    MaxLives = 20;
                    Vector2 spot = CurrentTile.Position + new Vector2(XNMath.Random.Next(-CurrentTile.Width / 2, CurrentTile.Width / 2), XNMath.Random.Next(-CurrentTile.Width / 2, CurrentTile.Width / 2));
                    screen.SpawnSmoke(spot, new Vector2(1f), Color.White);
                    ParticleSystem2.Spawn(Particle.ParticleKind.Dungeon, 1, spot, 0f, MathHelper.TwoPi, screen, CurrentTile);
                    AwardBonus(0);
                }
                else
                {
                    Messages.Spawn(new Vector2(Position.X, Position.Y - 20f), 0.7f, Color.White, StringResolver.ResolveString(-387813009), TextStyle.Standard);
                    if (!coinDialogShown)
                    {
                        GameScreen.Instance.ShowCoinDialog();
                        coinDialogShown = true;
                    }
                }
                XNSound.Play(maxHeartSound);
                break;
            // At rank 9, gems no longer give rank points and spawn the tile bonus instead. Below
            // that, each gem adds 100 rank points.
            case BeamKind.Gem:
                if (SteamManager.Manager.GetStat(PlayerStat.STAT_RANK) == 9)
                {
                    Vector2 spot = CurrentTile.Position + new Vector2(XNMath.Random.Next(-CurrentTile.Width / 2, CurrentTile.Width / 2), XNMath.Random.Next(-CurrentTile.Width / 2, CurrentTile.Width / 2));
                    screen.SpawnSmoke(spot, new Vector2(1f), Color.White);
                    ParticleSystem2.Spawn(Particle.ParticleKind.Dungeon, 1, spot, 0f, MathHelper.TwoPi, screen, CurrentTile);
                    AwardBonus(0);
                }
                else
                {
                    SteamManager.Manager.AddRankPoints(100);
                    Messages.Spawn(new Vector2(Position.X, Position.Y - 20f), 0.7f, Color.Orange, StringResolver.ResolveString(-387813003), TextStyle.Standard);
                    if (!mapDialogShown)
                    {
                        GameScreen.Instance.ShowMapDialog();
                        mapDialogShown = true;
                    }
                }
                XNSound.Play(gemSound);
                break;
            // Each item adds its Ability and shows item dialog number Ability + 1, so Fortune
            // shows 1 and StunImmunity shows 20.
            case BeamKind.FortuneItem:
                Abilities.Add(Ability.Fortune);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(1);
                break;
            case BeamKind.DashItem:
                Abilities.Add(Ability.Dash);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(2);
                break;
            case BeamKind.DashStrikeItem:
                Abilities.Add(Ability.DashStrike);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(3);
                break;
            case BeamKind.ShockwaveItem:
                Abilities.Add(Ability.Shockwave);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(4);
                // Shockwave also strengthens knockback from 3 to 5 and widens the grab circle from
                // 35 to 45.
                knockbackStrength = 5;
                grabRadius = 45;
                break;
            case BeamKind.ArmorItem:
                Abilities.Add(Ability.Armor);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(5);
                break;
            case BeamKind.MagnetItem:
                Abilities.Add(Ability.Magnet);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(6);
                // Each Magnet pickup doubles the radius: 75, then 150, then 300.
                magnetRadius *= 2;
                break;
            case BeamKind.InsightItem:
                Abilities.Add(Ability.Insight);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(7);
                break;
            case BeamKind.EchoShotItem:
                Abilities.Add(Ability.EchoShot);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(8);
                break;
            case BeamKind.BombItem:
                Abilities.Add(Ability.Bomb);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(9);
                break;
            case BeamKind.SteadyItem:
                Abilities.Add(Ability.Steady);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(10);
                break;
            case BeamKind.GripItem:
                Abilities.Add(Ability.Grip);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(11);
                break;
            case BeamKind.SlowImmunityItem:
                Abilities.Add(Ability.SlowImmunity);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(12);
                // Slowed can no longer be selected, and a current slow ends at once.
                Modes.Excluded.Add(AttackType.Slowed);
                if (Modes.Current == AttackType.Slowed)
                {
                    Modes.Current = AttackType.None;
                }
                break;
            case BeamKind.SwiftnessItem:
                Abilities.Add(Ability.Swiftness);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(13);
                break;
            case BeamKind.RapidShotItem:
                Abilities.Add(Ability.RapidShot);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(14);
                break;
            case BeamKind.ResilienceItem:
                Abilities.Add(Ability.Resilience);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(15);
                break;
            case BeamKind.ThriftItem:
                Abilities.Add(Ability.Thrift);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(16);
                break;
            case BeamKind.PowerShotItem:
                Abilities.Add(Ability.PowerShot);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(17);
                // Each PowerShot pickup doubles the damage: 1, then 2, then 4.
                shotDamage *= 2;
                break;
            case BeamKind.SpreadShotItem:
                Abilities.Add(Ability.SpreadShot);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(18);
                break;
            case BeamKind.AfterimageItem:
                Abilities.Add(Ability.Afterimage);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(19);
                break;
            case BeamKind.StunImmunityItem:
                Abilities.Add(Ability.StunImmunity);
                XNSound.Play(abilitySound);
                GameScreen.Instance.ShowItemDialog(20);
                // Stunned can no longer be selected, and a current stun mode is cleared. isStunned
                // and stunTime are left unchanged.
                Modes.Excluded.Add(AttackType.Stunned);
                if (Modes.Current == AttackType.Stunned)
                {
                    Modes.Current = AttackType.None;
                }
                break;
        }

        // Relies on BeamKind listing all ability items after Gem.
        if (kind > BeamKind.Gem)
        {
            SteamManager.Manager.AddToStat(PlayerStat.STAT_ABILITIESCOLLECTED, 1);
        }
    }

    /// <summary>
    /// Clears both flags but leaves speedBoostTime and timeWarpTime as they are.
    /// </summary>
    public void ClearSpeedBoosts()
    {
        IsSpeedBoosted = false;
        IsTimeWarped = false;
    }

    /// <summary>
    /// strength sets the knockback: below 2 gives 0.5, 2 and up gives 1.0. Above 2 the player
    /// also drops what is held. recoil decides whether a life is lost. While invulnerable only a
    /// weaker 0.4 knockback and a shorter vibration apply.
    /// </summary>
    public void TakeHit(int strength, Vector2 dir, bool recoil)
    {
        if (!isInvulnerable)
        {
            if (dir != Vector2.Zero)
            {
                // The thrown items scatter within 0.5 radians of the hit direction. Under the
                // 0-is-up convention used by FaceDegrees, a hit pointing right gives about 1.07 to
                // 2.07.
                float angle = XNMath.AngleFromDirection(dir);
                dropMin = angle - 0.5f;
                dropMax = angle + 0.5f;
            }
            else
            {
                dropMin = 0.0f;
                dropMax = MathHelper.TwoPi;
            }

            knockbackDirection = dir;
            knockback = strength < 2 ? 0.5f : 1.0f;
            hitRecoil = recoil;

            if (!arenaMode)
            {
                if (recoil)
                {
                    // Only a recoiling hit outside the arena costs a life.
                    Lives--;
                    XNSound.Play(hurtSound);

                    if (Lives == 1)
                    {
                        lastLifeTime = TimeSpan.Zero;
                    }
                    else if (Lives == 0)
                    {
                        // On death, deadBody takes the hero's place at a random angle within the
                        // drop range, the music stops, and 250 rank points are taken.
                        State = PlayerState.Dead;
                        deadBody.Position = Position;
                        deadBody.Rotation = XNMath.RandomBetween(dropMin, dropMax);
                        GameScreen.Instance.StartFlash(Color.Red);
                        XNMusic.Instance.Stop(true);
                        XNSound.Play(deathSound);
                        SteamManager.Manager.AddToStat(PlayerStat.STAT_TIMESDIED, 1);
                        SteamManager.Manager.AddRankPoints(-250);
                    }

                    // Every recoiling hit, including the fatal one, gives 2 seconds of
                    // invulnerability with flashing.
                    invulnerableTime = TimeSpan.FromSeconds(2);
                    isInvulnerable = true;
                    isFlashing = true;
                    flashTime = TimeSpan.Zero;
                    // A hit cuts the remaining slow to a quarter: 4 seconds becomes 1.
                    slowTime = TimeSpan.FromSeconds(slowTime.TotalSeconds * 0.25);
                    SteamManager.Manager.AddToStat(PlayerStat.STAT_HEARTSLOST, 1);
                    // A hit the hero survives costs 25 rank points. A death has already taken 250.
                    if (State != PlayerState.Dead)
                    {
                        SteamManager.Manager.AddRankPoints(-25);
                    }
                }

                // Only hits stronger than 2 knock the held items loose, within the drop range.
                if (strength > 2)
                {
                    DropHeld(dropMin, dropMax);
                }

                if (IsDashing)
                {
                    EndDash();
                }

                // Any hit on a marked hero without Steady turns the mark into a 2-second stun and
                // a drop over the full circle.
                if (isMarked && !Abilities.Contains(Ability.Steady))
                {
                    isMarked = false;
                    isStunned = true;
                    stunTime = TimeSpan.FromSeconds(2);
                    slideTime = TimeSpan.FromSeconds(2);
                    DropHeld(0f, MathHelper.TwoPi);
                }
            }
            else if (recoil)
            {
                // In the arena a hit lowers screen.TutorialStep (never below 0) and resets the indicator,
                // and no lives are lost.
                screen.TutorialStep = (int)MathHelper.Max(screen.TutorialStep - 1, 0f);
                indicatorTime = TimeSpan.Zero;
                indicatorState = -1;
                indicatorAngle = 0f;
                indicatorSprite.Origin.Y = indicatorSprite.Texture.Height / 2;
                indicatorSprite.SpriteEffect = SpriteEffects.None;
                invulnerableTime = TimeSpan.FromSeconds(2);
                isInvulnerable = true;
                isFlashing = true;
                flashTime = TimeSpan.Zero;
                XNSound.Play(arenaHitSound, 0.3f, 0f, 0f);
            }

            XNInput.Vibrate(Player, TimeSpan.FromMilliseconds(100), 0.5f);
            return;
        }

        // While invulnerable, only the weak knockback and a short, soft vibration apply. Lives and
        // items are untouched.
        knockbackDirection = dir;
        knockback = 0.4f;
        XNInput.Vibrate(Player, TimeSpan.FromMilliseconds(50), 0.25f);
    }

    /// <summary>
    /// A held star is always dropped alone, and it ignores Grip. Otherwise, while the hero is
    /// alive, Grip keeps everything with a 2-in-3 chance. Next(3) returns 0, 1 or 2, and only 0
    /// lets the drop go ahead. A dead hero always drops.
    /// </summary>
    private void DropHeld(float minAngle, float maxAngle)
    {
        if (IsHoming)
        {
            PooledUnitSprite.SpawnAt(BeamKind.Star, Position, minAngle, maxAngle, screen, CurrentTile);
            IsHoming = false;
            if (LeftActive)
            {
                PlayAnimation(AnimationKind.Carrying);
                return;
            }
            PlayAnimation(AnimationKind.Empty);
            return;
        }

        if (Abilities.Contains(Ability.Grip) && State != PlayerState.Dead && XNMath.Random.Next(3) > 0)
        {
            return;
        }

        // While aiming, only the right item can be thrown, and the left one stays in hand.
        // Otherwise the left item is thrown if it is held.
        if (isAiming)
        {
            if (RightActive)
            {
                if (LeftActive)
                {
                    PlayAnimation(AnimationKind.Carrying);
                }
                else
                {
                    PlayAnimation(AnimationKind.Empty);
                }

                rightWeapon.Launch(Position, minAngle, maxAngle, screen, CurrentTile);
                RightActive = false;
                isAiming = false;
                // Throwing an item turns boss mode on if it is off. The special dialog shows once,
                // and never for a dead hero.
                if (!screen.bossActive)
                {
                    screen.SetBossMode(true);
                }
                if (!specialDialogShown && State != PlayerState.Dead)
                {
                    GameScreen.Instance.ShowSpecialDialog();
                    specialDialogShown = true;
                }
            }
        }
        else if (LeftActive)
        {
            PlayAnimation(AnimationKind.Empty);
            leftWeapon.Launch(Position, minAngle, maxAngle, screen, CurrentTile);
            LeftActive = false;
            isSwinging = false;
            swingActive = false;

            if (!screen.bossActive)
            {
                screen.SetBossMode(true);
            }
            if (!specialDialogShown && State != PlayerState.Dead)
            {
                GameScreen.Instance.ShowSpecialDialog();
                specialDialogShown = true;
            }
        }
    }

    /// <summary>
    /// Does nothing if the left hand is already full. Otherwise the held sprite is hidden, and if
    /// both hands are now ready, boss mode is turned off.
    /// </summary>
    private void GrabLeft()
    {
        if (!LeftActive)
        {
            PlayAnimation(AnimationKind.Carrying);
            LeftActive = true;
            XNSound.Play(grabSound, 0.5f, 0f, 0f);
            leftHeldTime = TimeSpan.Zero;
            leftWeapon.isVisible = false;

            if (!HasUsedLeft)
            {
                GameScreen.Instance.ShowBagDialog();
                HasUsedLeft = true;
            }

            // When both hands count as ready, boss mode is turned off.
            if (CanSwingBoth())
            {
                screen.SetBossMode(false);
            }
        }
    }

    /// <summary>
    /// Mirrors GrabLeft for the right hand, except that it changes no animation, because the Aiming
    /// animation appears only once aiming starts.
    /// </summary>
    private void GrabRight()
    {
        if (!RightActive)
        {
            RightActive = true;
            XNSound.Play(grabSound, 0.5f, 0f, 0f);
            rightHeldTime = TimeSpan.Zero;
            rightWeapon.isVisible = false;

            if (!HasUsedRight)
            {
                GameScreen.Instance.ShowHealthDialog();
                HasUsedRight = true;
            }

            if (CanSwingBoth())
            {
                screen.SetBossMode(false);
            }
        }
    }

    /// <summary>
    /// Ignored while IsHoming is set, so the Powered look stays until DropHeld clears IsHoming
    /// before it changes the animation.
    /// </summary>
    private void PlayAnimation(AnimationKind animation)
    {
        if (!IsHoming)
        {
            SetAnimation((int)animation);
        }
    }

    /// <summary>
    /// Reads the static Instance, so it must not be called before CreateInstance.
    /// </summary>
    public static Vector2 DirectionToPlayer(Vector2 from)
    {
        return XNMath.GetDirection(from, Instance.Position);
    }

    /// <summary>
    /// Draws the marker over the hero while the Marked mode is current, and over every active
    /// projectile in the Marked state.
    /// </summary>
    public void DrawMarkers(SpriteBatch spriteBatch)
    {
        if (Modes.Current == AttackType.Marked)
        {
            markerSprite.Position = Position;
            markerSprite.Draw(spriteBatch);
        }

        foreach (XNPool<Projectile>.Node node in projectiles.ActiveNodes)
        {
            if (node.Item.State == Projectile.BallState.Marked)
            {
                markerSprite.Position = node.Item.Position;
                markerSprite.Draw(spriteBatch);
            }
        }
    }

    /// <summary>
    /// The layering follows the order of these calls. The whole gameplay block is replaced by the
    /// jump sprite while IsInCutscene is set, and the interact prompt is drawn last, outside
    /// cutscenes.
    /// </summary>
    public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
    {
        // The thrown items are drawn only outside the arena. In the arena, the indicator is drawn
        // instead.
        if (!arenaMode)
        {
            if (leftWeapon.isVisible)
            {
                leftWeapon.Draw(spriteBatch);
            }

            if (rightWeapon.isVisible)
            {
                rightWeapon.Draw(spriteBatch);
            }
        }
        else if (indicatorState != 0)
        {
            indicatorSprite.Draw(spriteBatch);
        }

        if (HasWeapon)
        {
            ShotController.Draw(gameTime, spriteBatch);
        }

        foreach (XNPool<AlternatingSprite>.Node node in afterimages.ActiveNodes)
        {
            node.Item.Draw(spriteBatch);
        }

        if (!IsInCutscene)
        {
            if (isSwinging && Abilities.Contains(Ability.Shockwave))
            {
                // The shockwave grows by 2.5 scale per second of draw time, so it goes from 0.6 to
                // 1.6 in 0.4 seconds.
                this.shockwave.Scale += new Vector2(2.5f * (float)gameTime.TotalSeconds);
                this.shockwave.Draw(spriteBatch);
            }

            if (shieldShown)
            {
                this.shieldSprite.Draw(spriteBatch);
            }

            this.redSparks.Draw(spriteBatch);
            this.longBurst.Draw(spriteBatch);
            this.shortBurst.Draw(spriteBatch);
            this.smoke.Draw(spriteBatch);
            this.embers.Draw(spriteBatch);
            this.dustPuffs.Draw(spriteBatch);

            foreach (XNPool<Projectile>.Node node in this.projectiles.ActiveNodes)
            {
                node.Item.Draw(spriteBatch);
            }

            if (State == PlayerState.Alive)
            {
                // A dashing hero is not drawn here, and neither are his shadow and reticle.
                if (!IsDashing)
                {
                    this.shadow.Position = new Vector2(Position.X, Position.Y + 23f);
                    this.shadow.Draw(spriteBatch);

                    if (isStill)
                    {
                        // A zero time holds the animation frame while the hero stands still.
                        base.Draw(TimeSpan.Zero, spriteBatch);
                    }
                    else
                    {
                        base.Draw(gameTime, spriteBatch);
                    }

                    if (isFlashing)
                    {
                        // The flash draws the hero again with a zero-alpha white tint, which under
                        // premultiplied alpha blending adds the sprite's colour on top. The depth
                        // is nudged by a tiny amount so the two copies sort in a fixed order, and
                        // the colour is restored right after.
                        this.Colour = new Color(255, 255, 255, 0);
                        base.Draw(TimeSpan.Zero, spriteBatch, this.DrawDepth - 1e-07f);
                        this.Colour = Color.White;
                    }

                    if (isAiming)
                    {
                        this.reticle.Draw(spriteBatch);
                    }
                }
            }
            else if (State == PlayerState.Dead)
            {
                this.deadBody.Draw(spriteBatch);
            }

            this.glow.Draw(spriteBatch);
            this.fountainSparks.Draw(spriteBatch);
            this.fadeParticles.Draw(spriteBatch);
            this.redExplosion.Draw(spriteBatch);
            this.sparkles.Draw(spriteBatch);

            if (Modes.Current == AttackType.Stunned)
            {
                this.stunSprite.Draw(spriteBatch);
            }
            else if (Modes.Current == AttackType.Blasted)
            {
                this.blastRing.Draw(spriteBatch);
            }
        }
        else
        {
            if (this.jumpSprite.AnimationController.IsFinished)
            {
                this.shadow.Position = new Vector2(Position.X, Position.Y + 23f);
                this.shadow.Draw(spriteBatch);
            }

            this.jumpSprite.Draw(gameTime, spriteBatch);

            // The blast ring shows during the first two jump stages.
            if (jumpStage < 2)
                this.blastRing.Draw(spriteBatch);
            if (showJumpShot)
            {
                ShotController.Draw(gameTime, spriteBatch);
            }
        }

        if (this.screen.damageType == GameplayScreen.DamageType.Interact && !IsInCutscene)
        {
            this.interactPrompt.Draw(spriteBatch);
        }
    }

    /// <summary>
    /// A 22 by 22 box starting at the hero's position and reaching down, around his feet.
    /// </summary>
    public override RectangleF BaseRectangle()
    {
        return new RectangleF(Position.X - 11f, Position.Y, 22f, 22f);
    }

    /// <summary>
    /// A fixed 20-unit circle around the hero, used for touching pickups.
    /// </summary>
    public Circle GetPickupCircle()
    {
        return new Circle(Position, 20f);
    }

    /// <summary>
    /// The circle is shifted toward the facing view: 20 units up, right or left, or 30 units down.
    /// Its radius is grabRadius, 35, or 45 after Shockwave.
    /// </summary>
    public Circle GetGrabCircle()
    {
        switch (View)
        {
            case XN4DirectionSprite.SpriteView.Up:
                return new Circle(new Vector2(Position.X, Position.Y - 20), grabRadius);
            case XN4DirectionSprite.SpriteView.Right:
                return new Circle(new Vector2(Position.X + 20, Position.Y), grabRadius);
            case XN4DirectionSprite.SpriteView.Down:
                return new Circle(new Vector2(Position.X, Position.Y + 30), grabRadius);
            case XN4DirectionSprite.SpriteView.Left:
                return new Circle(new Vector2(Position.X - 20, Position.Y), grabRadius);
            default:
                return new Circle(Position, grabRadius);
        }
    }

    /// <summary>
    /// The circle is shifted 50 units toward the facing view, with radius auraRadius. With no
    /// matching view, it stays centred on the hero.
    /// </summary>
    public Circle GetAuraCircle()
    {
        switch (View)
        {
            case XN4DirectionSprite.SpriteView.Up:
                return new Circle(new Vector2(Position.X, Position.Y - 50), auraRadius);
            case XN4DirectionSprite.SpriteView.Right:
                return new Circle(new Vector2(Position.X + 50, Position.Y), auraRadius);
            case XN4DirectionSprite.SpriteView.Down:
                return new Circle(new Vector2(Position.X, Position.Y + 50), auraRadius);
            case XN4DirectionSprite.SpriteView.Left:
                return new Circle(new Vector2(Position.X - 50, Position.Y), auraRadius);
            default:
                return new Circle(Position, auraRadius);
        }
    }

    /// <summary>
    /// Radians in the same frame as FaceDegrees: Up is 0, Right π/2, Down π, Left 3π/2.
    /// </summary>
    public float GetFacingAngle()
    {
        switch (View)
        {
            case XN4DirectionSprite.SpriteView.Up:
                return 0f;
            case XN4DirectionSprite.SpriteView.Right:
                return MathHelper.PiOver2;
            case XN4DirectionSprite.SpriteView.Down:
                return MathHelper.Pi;
            case XN4DirectionSprite.SpriteView.Left:
                return MathHelper.Pi + MathHelper.PiOver2;
        }

        return 0f;
    }

    /// <summary>
    /// A hand counts as ready if it was never used or if it holds its item now. If the left hand
    /// was used and holds its item and the right was never used, this gives true. If the left hand
    /// was used but is empty, it gives false.
    /// </summary>
    public bool CanSwingBoth()
    {
        bool leftReady = true;

        if (HasUsedLeft)
            leftReady = LeftActive;

        bool rightReady = true;
        if (HasUsedRight)
            rightReady = RightActive;

        if (leftReady)
            return rightReady;

        return false;
    }

    /// <summary>
    /// Only the two hands count, so a hero holding just the star is still idle.
    /// </summary>
    public bool IsIdle()
    {
        return !LeftActive && !RightActive;
    }

    public CameraMode GetCameraMode()
    {
        return cameraMode;
    }

    /// <summary>
    /// Follow mode uses followZoom, and any other mode uses overviewZoom. Both reset the rotation
    /// to zero.
    /// </summary>
    public void SetCameraMode(CameraMode view)
    {
        cameraMode = view;
        if (cameraMode == CameraMode.Follow)
        {
            this.Camera.Zoom = followZoom;
            this.Camera.Rotation = 0f;
            return;
        }

        Camera.Zoom = overviewZoom;
        Camera.Rotation = 0f;
    }

    /// <summary>
    /// The hero is either alive or dead; enemies spare a dead hero their contact damage.
    /// </summary>
    public enum PlayerState
    {
        Alive,
        Dead
    }

    /// <summary>
    /// What the ability items give, in the order of their BeamKind items (CollectPickup), so
    /// GameScreen's ability icons are indexed by the value. Stake is given by no item.
    /// </summary>
    public enum Ability
    {
        Fortune,
        Dash,
        DashStrike,
        Shockwave,
        Armor,
        Magnet,
        Insight,
        EchoShot,
        Bomb,
        Steady,
        Grip,
        SlowImmunity,
        Swiftness,
        RapidShot,
        Resilience,
        Thrift,
        PowerShot,
        SpreadShot,
        Afterimage,
        StunImmunity,
        /// <summary>
        /// Appears in no CollectPickup case, so no item adds it.
        /// </summary>
        Stake
    }

    /// <summary>
    /// The animation group PlayAnimation shows: the value is the group's index in the order the
    /// constructor adds them. Throwing is the one group that does not loop.
    /// </summary>
    public enum AnimationKind
    {
        Empty,
        Carrying,
        Throwing,
        Aiming,
        /// <summary>
        /// The only kind that stays locked, because PlayAnimation ignores requests until the star
        /// is dropped.
        /// </summary>
        Powered
    }
}
