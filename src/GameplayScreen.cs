using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed partial class GameplayScreen
{
    public GameState gameState;
    public MenuChoice menuChoice;
    private StateKind hazardKind;
    public DamageType damageType;
    public DamageType lastDamageType;
    public RoomType roomType;
    public TileSprite[] tiles;
    public TileSprite startTile;
    public TileSprite exitTile;
    public Direction direction;
    public Direction nextDirection;
    private Waypoint[] waypoints;
    private Waypoint currentWaypoint;
    private Waypoint targetWaypoint;
    private XNSprite foregroundSprite;
    private XNSprite secondForegroundSprite;
    private XNSprite backgroundSprite;
    private XNSprite secondBackgroundSprite;
    public Bullet bullet;
    public bool isPaused;
    public bool isGameOver;
    public bool isLevelComplete;
    private FadeState fadeState;
    private bool isFading;
    public bool isTransitioning;
    private TimeSpan fadeTimer;
    public bool hasStarted;
    private int fadeStep;
    private bool isFirstUpdate;
    private XNCamera2D camera;
    private bool isShaking;
    private TimeSpan shakeTimer;

    private Texture2D[,] floorTiles;
    private Texture2D[,] wallTiles;
    private Texture2D[,] cornerTiles;
    private Texture2D[,] doorTiles;
    private Texture2D[,] pitTiles;
    private Texture2D[,] waterTiles;
    private Texture2D[,] lavaTiles;
    private Texture2D[,] spikeTiles;
    private Texture2D[,] bridgeTiles;
    private Texture2D[,] stairTiles;
    private Texture2D[,] decorTiles;
    private Texture2D[,] shadowTiles;
    private Texture2D[,] edgeTiles;
    private Texture2D pixelTexture;
    private Texture2D shadowTexture;
    private Texture2D keyTexture;
    private Texture2D doorTexture;
    private Texture2D fogTexture;
    private Texture2D mapTexture;

    public int mapSize;
    private int tileSize;
    public int[,] map;

    private List<Point> doorPoints;
    private List<Vector2> doorPositions;
    private List<int> roomIndices;
    private List<int> enemyIndices;
    private List<int> itemIndices;

    private Hero hero;
    public XNPool<ExplosiveContainer> explosiveContainers;
    private int containerCount;
    private List<Vector2> spawnPositions;
    public XNPool<LightSprite> lights;
    public XNPool<ProximitySprite> proximitySprites;
    public Chest chest;
    public bool hasChest;
    public StackSprite stackSprite;
    public TokenPickup token;
    public bool hasToken;
    public bool tokenCollected;
    public ChestSprite chestSprite;
    private Rectangle bounds;
    private XNPool<XNAnimatedSprite> effects;
    private XNPool<XNSprite> decorations;
    private List<Texture2D> textures;

    private int currentFloor;
    private int floorIndex;
    private int earlyEventFloor;
    private int floorOffset;
    private int introFloor;
    private int secondEventFloor;
    private int thirdEventFloor;
    private int firstEventFloor;
    private int firstAreaFloor;
    private int secondAreaFloor;
    private int thirdAreaFloor;
    private int firstAreaSpecialFloor;
    private int secondAreaSpecialFloor;
    private int thirdAreaSpecialFloor;
    private int firstBossFloor;
    private int secondBossFloor;
    private int thirdBossFloor;
    private int finalFloor;
    private List<int> usedFloors;
    private int floorSeed;

    public XNPool<Pursuer> pursuers;
    public XNPool<ChargeOrb> chargeOrbs;
    private List<string> messages;
    public bool showMessages;
    private List<int> messageIds;
    private bool isContinuedGame;
    private Texture2D overlayTexture;
    private XNPool<XNAnimatedSprite> explosions;
    private TimeSpan messageTimer;
    private TimeSpan spawnTimer;
    public int score;

    public XNPool<Crawler> crawlers;
    public XNPool<LungingEnemy> lungingEnemies;
    public XNPool<PatrolEnemy> patrolEnemies;
    public XNPool<BladeEnemy> bladeEnemies;
    public XNPool<ChaseEnemy> chaseEnemies;
    public XNPool<Charger2> altChargers;
    public XNPool<SpinnerEnemy2> altSpinners;
    public XNPool<TeleportEnemy> teleportEnemies;
    public XNPool<ShooterEnemy> shooterEnemies;
    public XNPool<Charger> chargers;
    public XNPool<SwarmerEnemy> swarmers;
    public XNPool<Spitter> spitters;
    public XNPool<ChaserEnemy> chaserEnemies;
    public XNPool<Wanderer> wanderers;
    public XNPool<Chaser> chasers;
    public XNPool<WanderingBoss> wanderingBosses;
    public XNPool<WanderingChaser> wanderingChasers;
    public XNPool<ChargingEnemy2> altChargingEnemies;
    public XNPool<ShooterEnemy2> altShooters;
    public XNPool<PlayerSprite> playerSprites;
    public XNPool<AnimatedSprite> animatedSprites;
    public XNPool<ChargingEnemy> chargingEnemies;
    public XNPool<AnimatedEnemy> animatedEnemies;
    public XNPool<DetonatingMine> mines;
    public XNPool<DozingEnemy> dozingEnemies;
    public XNPool<SpellCaster> spellCasters;
    public XNPool<ExploderEnemy> exploders;

    private TimeSpan elapsedTime;
    private TimeSpan bestTime;
    private EffectSprite[] effectSprites;
    private List<int> activeEffects;
    public EffectSprite currentEffect;
    public BossMonster boss;

    public XNPool<Blinker> blinkers;
    public XNPool<BulletTurret> turrets;
    public XNPool<SpinnerEnemy> spinners;
    public XNPool<SeekerSprite> seekers;

    private XNSprite hudHeart;
    private XNSprite hudKey;
    private XNSprite hudCoin;
    private XNSprite hudBomb;
    private XNSprite hudFrame;
    public bool bossDefeated;
    public bool bossActive;
    private TimeSpan bossTimer;
    private bool musicStarted;
    private bool soundEnabled;
    private SoundEffect hitSound;
    private SoundEffect pickupSound;
    private SoundEffect doorSound;

    /// <summary>
    /// Preallocates the fixed-size tile and waypoint arrays and fixes this run's floor schedule
    /// before resources load.
    /// </summary>
    public GameplayScreen(ContentManager content, bool continueGame)
    {
        // All 100 slots hold an instance up front, so indexed tiles are never null. The array
        // cannot hold more than 100 tiles.
        tiles = new TileSprite[100];
        for (int i = 0; i < tiles.Length; i++)
        {
            tiles[i] = new TileSprite();
        }

        // 200 waypoints share SortLevel 8 with the foreground sprites. The background sprites use
        // level 1.
        waypoints = new Waypoint[200];
        for (int i = 0; i < waypoints.Length; i++)
        {
            waypoints[i] = new Waypoint();
            waypoints[i].SortLevel = 8;
        }

        foregroundSprite = new XNSprite();
        foregroundSprite.SortLevel = 8;
        secondForegroundSprite = new XNSprite();
        secondForegroundSprite.SortLevel = 8;
        backgroundSprite = new XNSprite();
        backgroundSprite.SortLevel = 1;
        secondBackgroundSprite = new XNSprite();
        secondBackgroundSprite.SortLevel = 1;

        // A capacity of 4 is only the starting size. The lists grow if a room has more doors.
        doorPoints = new List<Point>(4);
        doorPositions = new List<Vector2>(4);
        roomIndices = new List<int>();
        enemyIndices = new List<int>();
        itemIndices = new List<int>();
        usedFloors = new List<int>();

        // The camera copies the viewport when it is built, so GameScreen.Instance must already
        // have its ScreenManager set up.
        camera = new XNCamera2D(GameScreen.Instance.ScreenManager.Viewport);

        nextDirection = Direction.Down;
        isContinuedGame = continueGame;

        // The floor schedule is fixed except for one special floor per area and the early event
        // floor. It is chosen once per screen instance.
        introFloor = 1;
        firstEventFloor = 3;
        secondEventFloor = 4;
        thirdEventFloor = 5;
        firstAreaFloor = 6;
        // Each upper bound equals that area's boss floor. With an exclusive upper bound, as in
        // System.Random, the special floors fall on 7–12, 15–20 and 23–28, never on the boss floor
        // itself.
        firstAreaSpecialFloor = XNMath.Random.Next(7, 13);
        firstBossFloor = 13;
        secondAreaFloor = 14;
        secondAreaSpecialFloor = XNMath.Random.Next(15, 21);
        secondBossFloor = 21;
        thirdAreaFloor = 22;
        thirdAreaSpecialFloor = XNMath.Random.Next(23, 29);
        thirdBossFloor = 29;
        finalFloor = 30;
        // Next(3) adds 0, 1 or 2, so this lands on floor 6, 7 or 8. That can equal
        // firstAreaSpecialFloor.
        earlyEventFloor = firstAreaFloor + XNMath.Random.Next(3);
        floorIndex = 0;
        floorOffset = 0;

        LoadResources(content);
    }

    /// <summary>
    /// A static initializer runs once per type, so every GameplayScreen shares the same
    /// randomState. The cast picks the enum member with underlying value 0 to 4.
    /// </summary>
    private static GameState randomState = (GameState)XNMath.Random.Next(5);


    /// <summary>
    /// The dungeon's theme, and the branch the StartMenuScreen leaves for this screen. Values 0 to
    /// 6 are the themes, in the row order of TileSprite's texture table: the three that name a
    /// stage sit on their own rows, and None is row 0, the one row without wall pieces.
    /// randomState picks one of the first five.
    /// </summary>
    public enum GameState
    {
        None,
        Stage1,
        Stage2,
        Snow,
        Candy,
        Dark,
        Stage6,
        FirstUp,
        SecondUp,
        ThirdUp,
        FirstDown,
        SecondDown,
        ThirdDown,
    }

    /// <summary>
    /// Keep and Change are the StartMenuScreen's answer, Alternate picks the second set of item
    /// pictures, and Easy and Hard set how the later bosses fight.
    /// </summary>
    public enum MenuChoice
    {
        Easy,
        Hard,
        Alternate,
    }

    /// <summary>
    /// What kind of floor this is. Easy comes first because the bosses test the value against 0
    /// for the easiest floors.
    /// </summary>
    public enum DamageType
    {
        Easy,
        Medium,
        Hard,
        Boss,
        FinalBossBattle,
        LEVEL_15,
        Interact,
        Empty,
    }

    /// <summary>
    /// Only the roomType field uses it, and no value is ever named.
    /// </summary>
    public enum RoomType
    {
    }

    /// <summary>
    /// Only the fadeState field uses it, and no value is ever named.
    /// </summary>
    public enum FadeState
    {
    }

    public enum Direction
    {
        Down,
    }

    /// <summary>
    /// Read by GameScreen when it escapes the dungeon: a champion escape unlocks
    /// ACH_ESCAPE_CHAMPION instead of ACH_ESCAPE.
    /// </summary>
    public bool ChampionEscape;

    /// <summary>
    /// Asks GameScreen for the glow pass, like UsingDragonsEye. Nothing in the game sets it, so it
    /// stays false.
    /// </summary>
    public bool HeroArmsEye;

    /// <summary>
    /// The step the time-attack HUD shows, 1-based. A hit in the arena lowers it, never below 0.
    /// </summary>
    public int TutorialStep;

    /// <summary>
    /// The hero's last position on a tile that neither blocks nor hurts. A fall into a pit puts
    /// the hero back here.
    /// </summary>
    private Vector2 safePosition;

    /// <summary>
    /// The puffs SpawnSmoke leaves, from the same smoke texture the hero's own puffs use.
    /// </summary>
    private XNParticleSystem smoke;

    /// <summary>
    /// Dark floors clear the ground pass brighter and show only what glows.
    /// </summary>
    public bool DarkBackground
    {
        get { return gameState == GameState.Dark; }
    }

    public bool UsingDragonsEye
    {
        get { return gameState == GameState.Dark; }
    }

    /// <summary>
    /// Everything a run needs once: the shared content of every sprite kind, the hero, the pools
    /// and the single sprites. Then the first floor is built.
    /// </summary>
    private void LoadResources(ContentManager content)
    {
        // The shared textures must be loaded before any of these sprites is constructed, since
        // their constructors read them.
        EffectSprite.LoadContent(content);
        TileSprite.LoadFrames(content);
        ExplosiveContainer.LoadContent(content);
        LightSprite.LoadTextures(content);
        Projectile.LoadContent(content);
        Bullet.LoadContent(content);
        Bolt.LoadContent(content);
        Chest.LoadContent(content);
        StackSprite.LoadContent(content);
        ProximitySprite.LoadAssets(content);
        PooledUnitSprite.LoadTextures(content);
        ParticleSystem2.LoadContent(content);
        ParticleSpawner.LoadContent(content);
        SparkEffects.LoadContent(content);
        Blinker.LoadContent(content);
        BulletTurret.LoadContent(content);
        SpinnerEnemy.LoadContent(content);
        ChargeOrb.LoadContent(content);
        SeekerSprite.LoadTextures(content);
        Pursuer.SetContent(content);
        Messages.InitializePool();
        smoke = new SmokeParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 3);
        smoke.SortLevel = 6;

        Hero.CreateInstance(content);
        hero = Hero.Instance;
        // The arena is time attack: the hero starts armed and a hit costs no life.
        hero.Setup(GameScreen.Instance.ControllingPlayer ?? PlayerIndex.One, XNInput.PreferredInputType == InputType.KeyboardAndMouse, GameScreen.Instance.IsTimeAttack);
        hero.ShotController.SetTarget(this);
        hero.SetCameraMode(CameraMode.Follow);

        explosiveContainers = new XNPool<ExplosiveContainer>(20);
        lights = new XNPool<LightSprite>(10);
        proximitySprites = new XNPool<ProximitySprite>(4);
        pursuers = new XNPool<Pursuer>(4);
        chargeOrbs = new XNPool<ChargeOrb>(10);

        crawlers = new XNPool<Crawler>(8);
        lungingEnemies = new XNPool<LungingEnemy>(8);
        patrolEnemies = new XNPool<PatrolEnemy>(8);
        bladeEnemies = new XNPool<BladeEnemy>(8);
        chaseEnemies = new XNPool<ChaseEnemy>(8);
        altChargers = new XNPool<Charger2>(8);
        altSpinners = new XNPool<SpinnerEnemy2>(8);
        teleportEnemies = new XNPool<TeleportEnemy>(8);
        shooterEnemies = new XNPool<ShooterEnemy>(8);
        chargers = new XNPool<Charger>(8);
        swarmers = new XNPool<SwarmerEnemy>(8);
        spitters = new XNPool<Spitter>(8);
        chaserEnemies = new XNPool<ChaserEnemy>(8);
        wanderers = new XNPool<Wanderer>(8);
        chasers = new XNPool<Chaser>(8);
        wanderingBosses = new XNPool<WanderingBoss>(2);
        wanderingChasers = new XNPool<WanderingChaser>(8);
        altChargingEnemies = new XNPool<ChargingEnemy2>(8);
        altShooters = new XNPool<ShooterEnemy2>(8);
        playerSprites = new XNPool<PlayerSprite>(8);
        animatedSprites = new XNPool<AnimatedSprite>(8);
        chargingEnemies = new XNPool<ChargingEnemy>(8);
        animatedEnemies = new XNPool<AnimatedEnemy>(8);
        mines = new XNPool<DetonatingMine>(8);
        dozingEnemies = new XNPool<DozingEnemy>(8);
        spellCasters = new XNPool<SpellCaster>(8);
        exploders = new XNPool<ExploderEnemy>(8);
        blinkers = new XNPool<Blinker>(8);
        turrets = new XNPool<BulletTurret>(8);
        spinners = new XNPool<SpinnerEnemy>(8);
        seekers = new XNPool<SeekerSprite>(8);

        boss = new BossMonster();
        // Pursuers read the current effect; until a floor says otherwise it is the boss.
        currentEffect = boss;
        chest = new Chest();
        // A Chest starts in its first state, Initalise, which counts as standing: mark it broken
        // until a floor places it.
        chest.State = Chest.ChestState.Destroy;
        stackSprite = new StackSprite();
        token = new TokenPickup(content);
        chestSprite = new ChestSprite(content);
        bullet = new Bullet();

        mapSize = 10;
        tileSize = 160;
        map = new int[mapSize, mapSize];
        bounds = new Rectangle(0, 0, mapSize * tileSize, mapSize * tileSize);

        gameState = randomState;
        currentFloor = 0;
        NextFloor();
    }

    /// <summary>
    /// Leaves the current floor for the next one in the schedule: StepBoard calls this when the
    /// level-end prompt is resumed.
    /// </summary>
    public void NextFloor()
    {
        ClearFloor();

        currentFloor++;
        floorIndex = currentFloor - 1;
        usedFloors.Add(currentFloor);
        lastDamageType = damageType;
        damageType = FloorType(currentFloor);
        bossActive = false;
        isLevelComplete = false;

        EnterArea();
        BuildFloor();
        hasStarted = true;
    }

    /// <summary>
    /// The schedule fixed in the constructor: the intro floor is empty, the event floors have
    /// something to interact with, each area's special and boss floors are their own kinds, and
    /// the areas themselves get harder in turn.
    /// </summary>
    private DamageType FloorType(int floor)
    {
        if (floor == introFloor)
        {
            return DamageType.Empty;
        }
        if (floor == finalFloor)
        {
            return DamageType.FinalBossBattle;
        }
        if (floor == firstBossFloor || floor == secondBossFloor || floor == thirdBossFloor)
        {
            return DamageType.Boss;
        }
        if (floor == firstAreaSpecialFloor || floor == secondAreaSpecialFloor || floor == thirdAreaSpecialFloor)
        {
            return DamageType.LEVEL_15;
        }
        if ((floor >= firstEventFloor && floor <= thirdEventFloor) || floor == earlyEventFloor)
        {
            return DamageType.Interact;
        }
        if (floor >= thirdAreaFloor)
        {
            return DamageType.Hard;
        }
        if (floor >= secondAreaFloor)
        {
            return DamageType.Medium;
        }
        return DamageType.Easy;
    }

    /// <summary>
    /// Takes back everything the last floor handed out, so the pools start the new floor empty.
    /// </summary>
    private void ClearFloor()
    {
        explosiveContainers.Clear();
        lights.Clear();
        proximitySprites.Clear();
        chargeOrbs.Clear();
        smoke.Clear();
        PooledUnitSprite.ReturnAllActive();
        ParticleSystem2.Pool.Clear();
        ParticleSpawner.SparkPool.Clear();
        SparkEffects.ResetSparks();
        Messages.TextPool.Clear();
        ClearEnemies();
        hero.ResetLevel();

        hasChest = false;
        chest.State = Chest.ChestState.Destroy;
        hasToken = false;
        chestSprite.Anchor = null;
        stackSprite.Target = null;
    }

    /// <summary>
    /// Lays out a mapSize by mapSize grid of tiles: a border that stops the hero, plain floor
    /// inside with a few of this floor's hazards and walls, a start tile and an exit tile that can
    /// be reached from it without crossing a hazard. Then the floor is filled.
    /// </summary>
    private void BuildFloor()
    {
        // Row 0 of TileSprite's table, the None theme, has no wall pieces: its floors run to the
        // map's edge, which blocks as a wall does.
        StateKind border = gameState == GameState.None ? StateKind.Dead : StateKind.Wall;
        StateKind[] hazards = { StateKind.Pit, StateKind.Liquid, StateKind.Fire };
        hazardKind = hazards[XNMath.Random.Next(hazards.Length)];

        for (int y = 0; y < mapSize; y++)
        {
            for (int x = 0; x < mapSize; x++)
            {
                int index = y * mapSize + x;
                map[x, y] = index;
                bool edge = x == 0 || y == 0 || x == mapSize - 1 || y == mapSize - 1;
                tiles[index].Initialize(this, edge ? border : StateKind.Dead, new Point(x, y));
                tiles[index].Position = new Vector2(x * tileSize + tileSize / 2, y * tileSize + tileSize / 2);
                // The floor is the back layer, under the shadows, debris and markers of 7 and 8.
                tiles[index].SortLevel = 9;
            }
        }

        startTile = RandomFloorTile(null);
        // The exit is the floor tile furthest from the start.
        exitTile = startTile;
        for (int i = 0; i < tiles.Length; i++)
        {
            if (tiles[i].Kind == StateKind.Dead && Vector2.Distance(tiles[i].Position, startTile.Position) > Vector2.Distance(exitTile.Position, startTile.Position))
            {
                exitTile = tiles[i];
            }
        }

        // The intro floor is left plain. Elsewhere a hazard or wall is kept only while the exit
        // can still be reached over safe tiles.
        if (damageType != DamageType.Empty)
        {
            int changes = XNMath.Random.Next(4, 10);
            for (int i = 0; i < changes; i++)
            {
                TileSprite tile = RandomFloorTile(null);
                if (tile == startTile || tile == exitTile)
                {
                    continue;
                }
                tile.Kind = (border == StateKind.Wall && XNMath.Random.Next(3) == 0) ? StateKind.Wall : hazardKind;
                if (!IsReachable(startTile, exitTile))
                {
                    tile.Kind = StateKind.Dead;
                }
            }
        }

        // Frames are chosen last, because wall pieces depend on their neighbours' kinds.
        for (int i = 0; i < tiles.Length; i++)
        {
            tiles[i].SelectFrame();
        }

        // Every safe tile gets a waypoint for walkers that move from cell to cell.
        int waypointIndex = 0;
        for (int i = 0; i < tiles.Length && waypointIndex < waypoints.Length; i++)
        {
            if (IsSafe(tiles[i]))
            {
                waypoints[waypointIndex].Anchor = tiles[i];
                waypoints[waypointIndex].Position = tiles[i].Position;
                waypoints[waypointIndex].CellOffset = tiles[i].Cell;
                waypointIndex++;
            }
        }

        hero.EnterFloor(this, startTile, currentFloor == introFloor);
        safePosition = hero.Position;
        camera.Position = hero.Position;
        targetWaypoint = waypoints[0];

        PlaceContainers();
        PlaceLights();
        PlaceEnemies();

        if (damageType != DamageType.Empty && XNMath.Random.Next(2) == 0)
        {
            chest.Reset(this, RandomFreeTile(), XNMath.Random.Next(4) == 0);
            hasChest = true;
        }
        if (damageType == DamageType.LEVEL_15)
        {
            chestSprite.Bind(this, RandomFreeTile());
        }
        if (damageType == DamageType.Interact)
        {
            token.Attach(this, RandomFreeTile());
            hasToken = true;
        }

        // The exit marker is pressed by the hero alone.
        proximitySprites.Get().Item.ConfigureWithDefaults(this, exitTile, Vector2.Zero, true, false, false);
        StartFloor();
    }

    /// <summary>
    /// Containers stand on free tiles, a little off centre. Some hold a token, and one holds a
    /// heart, released when they break.
    /// </summary>
    private void PlaceContainers()
    {
        containerCount = damageType == DamageType.Empty ? 3 : XNMath.Random.Next(4, 9);
        for (int i = 0; i < containerCount && explosiveContainers.AvailableCount > 0; i++)
        {
            ExplosiveContainer container = explosiveContainers.Get().Item;
            // One in six is the fire kind; the rest are wood, metal or stone.
            ExplosiveContainer.ContainerKind kind = XNMath.Random.Next(6) == 0 ? ExplosiveContainer.ContainerKind.PX_CONTAINER_FIRE : (ExplosiveContainer.ContainerKind)XNMath.Random.Next(3);
            Vector2 offset = new Vector2(XNMath.RandomBetween(-40f, 40f), XNMath.RandomBetween(-40f, 40f));
            container.Setup(kind, 3, this, RandomFreeTile(), offset);
            if (i == 0)
            {
                container.AddBeam(BeamKind.Heart);
            }
            else if (XNMath.Random.Next(2) == 0)
            {
                container.AddBeam(BeamKind.Token);
            }
        }
    }

    /// <summary>
    /// One to three lights, mostly plain ones; a light gives out a few particles when hit.
    /// </summary>
    private void PlaceLights()
    {
        int count = XNMath.Random.Next(1, 4);
        for (int i = 0; i < count && lights.AvailableCount > 0; i++)
        {
            LightSprite light = lights.Get().Item;
            TileSprite tile = RandomFreeTile();
            Vector2 position = tile.Position + new Vector2(0f, -tileSize / 4);
            int roll = XNMath.Random.Next(6);
            if (roll == 0)
            {
                light.SpawnHit(position, 0f, this, tile);
            }
            else if (roll == 1)
            {
                light.SpawnCharge(position, 0f, this, tile);
            }
            else
            {
                light.SpawnLight(position, 0f, this, tile, XNMath.Random.Next(2) == 0);
            }
            light.AddShot(Particle.ParticleKind.Dungeon);
        }
    }

    /// <summary>
    /// A random plain floor tile, other than the given one.
    /// </summary>
    private TileSprite RandomFloorTile(TileSprite except)
    {
        TileSprite tile;
        do
        {
            tile = tiles[map[XNMath.Random.Next(1, mapSize - 1), XNMath.Random.Next(1, mapSize - 1)]];
        }
        while (tile.Kind != StateKind.Dead || tile == except);
        return tile;
    }

    /// <summary>
    /// A random plain floor tile that is neither the start nor the exit.
    /// </summary>
    private TileSprite RandomFreeTile()
    {
        TileSprite tile;
        do
        {
            tile = RandomFloorTile(startTile);
        }
        while (tile == exitTile);
        return tile;
    }

    /// <summary>
    /// A tile the hero can stand on unhurt.
    /// </summary>
    private bool IsSafe(TileSprite tile)
    {
        return tile.Kind == StateKind.Dead || tile.Kind == StateKind.Liquid;
    }

    /// <summary>
    /// Whether a walk over safe tiles leads from one tile to the other.
    /// </summary>
    private bool IsReachable(TileSprite from, TileSprite to)
    {
        bool[,] seen = new bool[mapSize, mapSize];
        Queue<Point> open = new Queue<Point>();
        open.Enqueue(from.Cell);
        seen[from.Cell.X, from.Cell.Y] = true;
        Point[] steps = { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) };
        while (open.Count > 0)
        {
            Point cell = open.Dequeue();
            if (cell == to.Cell)
            {
                return true;
            }
            foreach (Point step in steps)
            {
                Point next = new Point(cell.X + step.X, cell.Y + step.Y);
                if (!IsOffMap(next.X, next.Y) && !seen[next.X, next.Y] && IsSafe(tiles[map[next.X, next.Y]]))
                {
                    seen[next.X, next.Y] = true;
                    open.Enqueue(next);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True for a cell outside the map, which has no tile.
    /// </summary>
    public bool IsOffMap(int x, int y)
    {
        return x < 0 || y < 0 || x >= mapSize || y >= mapSize;
    }

    /// <summary>
    /// True for a cell nothing can enter: outside the map, or a wall.
    /// </summary>
    public bool IsBlocked(int x, int y)
    {
        return IsOffMap(x, y) || tiles[map[x, y]].Kind == StateKind.Wall;
    }

    /// <summary>
    /// The tile under a world position, or null off the map.
    /// </summary>
    private TileSprite TileAt(Vector2 position)
    {
        int x = (int)Math.Floor(position.X / tileSize);
        int y = (int)Math.Floor(position.Y / tileSize);
        return IsOffMap(x, y) ? null : tiles[map[x, y]];
    }

    /// <summary>
    /// One step of speed along the direction. Crossing into a blocked cell undoes the step and
    /// turns the direction back on that axis; otherwise the tile follows the position.
    /// </summary>
    public void MoveWithCollision(ref TileSprite tile, ref Vector2 position, ref Vector2 direction, float speed)
    {
        Vector2 next = position + direction * speed;
        int x = (int)Math.Floor(next.X / tileSize);
        int y = (int)Math.Floor(next.Y / tileSize);
        if (x != tile.Cell.X && IsBlocked(x, tile.Cell.Y))
        {
            direction.X = -direction.X;
            next.X = position.X;
            x = tile.Cell.X;
        }
        if (y != tile.Cell.Y && IsBlocked(x, y))
        {
            direction.Y = -direction.Y;
            next.Y = position.Y;
            y = tile.Cell.Y;
        }
        if (IsBlocked(x, y))
        {
            return;
        }
        position = next;
        tile = tiles[map[x, y]];
    }

    /// <summary>
    /// A random plain floor tile away from the hero's, for spawns and teleports.
    /// </summary>
    public TileSprite GetRandomTile()
    {
        return RandomFloorTile(hero.CurrentTile);
    }

    /// <summary>
    /// A puff of smoke of the given size and colour.
    /// </summary>
    public void SpawnSmoke(Vector2 position, Vector2 scale, Color colour)
    {
        smoke.Add(position, colour, Color.White, 0f, MathHelper.TwoPi, scale.X, scale.X * 2f);
    }

    /// <summary>
    /// Hits everything standing on a tile. A damage of 0 only marks the tile.
    /// </summary>
    public void StrikeTile(TileSprite tile, int damage)
    {
        if (tile == null)
        {
            return;
        }
        SpawnSmoke(tile.Position, Vector2.One, Color.White);
        if (damage <= 0)
        {
            return;
        }
        if (hero.CurrentTile == tile && hero.State == Hero.PlayerState.Alive)
        {
            hero.TakeHit(damage, XNMath.GetDirection(tile.Position, hero.Position), true);
        }
        foreach (XNPool<ExplosiveContainer>.Node node in explosiveContainers.ActiveNodes)
        {
            if (node.Item.target == tile && node.Item.State == ExplosiveContainer.ContainerState.NOT_DESTROYED)
            {
                node.Item.TakeHit(damage, XNMath.GetDirection(tile.Position, node.Item.Position), false);
            }
        }
        if (hasChest && chest.Anchor == tile && chest.State == Chest.ChestState.Initalise)
        {
            chest.Hit(damage, XNMath.GetDirection(tile.Position, chest.Position));
        }
    }

    /// <summary>
    /// Helpers come out of a spawner tile; a tile of null spawns nothing. They are of this floor's
    /// kinds (enemyIndices), or of any fighting kind on a floor without its own, such as a boss's.
    /// </summary>
    public void SpawnFromSpawner(TileSprite tile, int count)
    {
        if (tile == null)
        {
            return;
        }
        for (int i = 0; i < count; i++)
        {
            SpawnKind(enemyIndices.Count > 0 ? enemyIndices[XNMath.Random.Next(enemyIndices.Count)] : XNMath.Random.Next(TrapKindStart), tile);
        }
    }

    /// <summary>
    /// An orb of the given kind charges up on a tile.
    /// </summary>
    public void SpawnCharge(ChargeOrb.ChargeKind kind, Vector2 position, TileSprite tile)
    {
        if (chargeOrbs.AvailableCount > 0)
        {
            chargeOrbs.Get().Item.Activate(kind, position, this, tile);
        }
    }

    /// <summary>
    /// The chance drop of a broken container: one random pickup on its tile.
    /// </summary>
    public void SpawnDrop(TileSprite tile)
    {
        PooledUnitSprite.SpawnRandom(tile);
    }

    /// <summary>
    /// What a metal container always gives besides: a token on its tile.
    /// </summary>
    public void SpawnMetalDrop(TileSprite tile)
    {
        PooledUnitSprite.Spawn(BeamKind.Token, tile);
    }

    /// <summary>
    /// True locks the floor (a boss fight, or a hero who put a weapon down); false opens it again,
    /// so the exit leads on.
    /// </summary>
    public void SetBossMode(bool active)
    {
        bossActive = active;
    }

    /// <summary>
    /// Counts kills on this floor.
    /// </summary>
    public void RegisterKill(int count)
    {
        score += count;
    }

    /// <summary>
    /// A ball met a wall: the hit shows where it struck.
    /// </summary>
    public void OnProjectileBounce(Projectile projectile)
    {
        SpawnSmoke(projectile.Position, new Vector2(0.5f), Color.White);
        SparkEffects.EmitSpark(projectile.Position, 1f);
    }

    /// <summary>
    /// A collected light's reward: that many random pickups fly out around the hero.
    /// </summary>
    public void AddObjects(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PooledUnitSprite.SpawnRandomAt(hero.Position, 0f, MathHelper.TwoPi, this, hero.CurrentTile);
        }
    }

    /// <summary>
    /// A charged light's reward: a gem, which raises the rank, flies out at the hero.
    /// </summary>
    public void SpawnGem()
    {
        PooledUnitSprite.SpawnAt(BeamKind.Gem, hero.Position, 0f, MathHelper.TwoPi, this, hero.CurrentTile);
    }

    public XNCamera2D GetCamera()
    {
        return camera;
    }

    /// <summary>
    /// The hero, whose position is where the sounds are heard from.
    /// </summary>
    public Hero GetPlayer()
    {
        return hero;
    }

    /// <summary>
    /// The hero's input for this frame, then the tiles' answer: walls stop the step axis by
    /// axis.
    /// </summary>
    public void Move()
    {
        Vector2 before = hero.Position;
        hero.HandleInput();
        if (hero.Position == before)
        {
            return;
        }
        Vector2 after = hero.Position;
        hero.Position = new Vector2(after.X, before.Y);
        if (IsFootBlocked())
        {
            hero.Position.X = before.X;
        }
        hero.Position.Y = after.Y;
        if (IsFootBlocked())
        {
            hero.Position.Y = before.Y;
        }
    }

    /// <summary>
    /// Whether any corner of the hero's foot box stands in a blocked cell.
    /// </summary>
    private bool IsFootBlocked()
    {
        RectangleF foot = hero.BaseRectangle();
        return IsBlocked((int)Math.Floor(foot.X / tileSize), (int)Math.Floor(foot.Y / tileSize)) ||
            IsBlocked((int)Math.Floor(foot.Right / tileSize), (int)Math.Floor(foot.Y / tileSize)) ||
            IsBlocked((int)Math.Floor(foot.X / tileSize), (int)Math.Floor(foot.Bottom / tileSize)) ||
            IsBlocked((int)Math.Floor(foot.Right / tileSize), (int)Math.Floor(foot.Bottom / tileSize));
    }

    /// <summary>
    /// One frame of the floor: the hero and the tile under him, the floor's sprites, pickups
    /// and particles, the exit, and the camera.
    /// </summary>
    public void UpdateBoard(TimeSpan elapsed)
    {
        hero.Update(elapsed);
        // The shot controller's timers take the run's time so far, in milliseconds.
        elapsedTime += elapsed;
        hero.ShotController.UpdateTimers((int)elapsedTime.TotalMilliseconds);

        TileSprite tile = TileAt(hero.Position);
        if (tile != null && hero.State == Hero.PlayerState.Alive)
        {
            hero.CurrentTile = tile;
            if (IsSafe(tile))
            {
                safePosition = hero.Position;
            }
            else if (!hero.IsDashing)
            {
                // Pits and fire hurt. A pit also takes the hero back to where he last stood
                // safely.
                hero.TakeHit(1, XNMath.GetDirection(hero.Position, safePosition), true);
                if (tile.Kind == StateKind.Pit)
                {
                    hero.Position = safePosition;
                    hero.CurrentTile = TileAt(safePosition);
                }
            }
        }

        foreach (XNPool<ExplosiveContainer>.Node node in explosiveContainers.ActiveNodes)
        {
            node.Item.Update(elapsed);
        }
        if (hasChest)
        {
            chest.Update(elapsed);
        }
        foreach (XNPool<ChargeOrb>.Node node in chargeOrbs.ActiveNodes)
        {
            node.Item.UpdateCharge(elapsed);
        }
        // An enemy's update may take it, or others, out of the list, so a copy is walked. BossTwo
        // updates its own escort.
        foreach (EffectSprite effect in EffectSprite.ActiveEffects.ToArray())
        {
            if (!(effect is BossTwo.Escort))
            {
                effect.Update(elapsed);
            }
        }
        UpdateEnemies(elapsed);

        PooledUnitSprite.UpdateAll(elapsed);
        Circle reach = hero.GetPickupCircle();
        foreach (XNPool<PooledUnitSprite>.Node node in PooledUnitSprite.ActivePool.ActiveNodes)
        {
            if (hero.State == Hero.PlayerState.Alive && node.Item.HasSettled && XNMath.CirclesIntersect(reach, node.Item.BoundingCircle()))
            {
                hero.CollectPickup(node.Item.Kind);
                PooledUnitSprite.ActivePool.FlagForReturn(node);
            }
        }
        PooledUnitSprite.ActivePool.ReturnAllFlagged();

        ParticleSystem2.Update(elapsed);
        foreach (XNPool<Particle>.Node node in ParticleSystem2.Pool.ActiveNodes)
        {
            if (node.Item.IsFinished && XNMath.CirclesIntersect(reach, node.Item.BoundingCircle()))
            {
                score += node.Item.Points;
                ParticleSystem2.Pool.FlagForReturn(node);
            }
        }
        ParticleSystem2.Pool.ReturnAllFlagged();
        ParticleSpawner.Tick(elapsed);
        smoke.Update(elapsed);
        Messages.UpdateTexts(elapsed);
        UpdateRun(elapsed);

        foreach (XNPool<ProximitySprite>.Node node in proximitySprites.ActiveNodes)
        {
            node.Item.CheckTrigger();
            // Standing on the exit of an open floor ends it with the level-end prompt.
            if (node.Item.IsTriggered && node.Item.Anchor == exitTile && !bossActive && !isLevelComplete && hero.State == Hero.PlayerState.Alive)
            {
                isLevelComplete = true;
                LeaveFloor();
            }
        }

        // The camera eases after the hero at the hero's own zoom and stays over the map.
        camera.Position = Vector2.Lerp(camera.Position, hero.Position, 0.1f);
        camera.Position = Vector2.Clamp(camera.Position, new Vector2(bounds.Left, bounds.Top), new Vector2(bounds.Right, bounds.Bottom));
        camera.Zoom = hero.Camera.Zoom;
    }

    /// <summary>
    /// The sorted sprite pass: tiles, the floor's sprites, the hero and the particles.
    /// </summary>
    public void Draw(TimeSpan elapsed, SpriteBatch spriteBatch)
    {
        for (int i = 0; i < tiles.Length; i++)
        {
            tiles[i].Draw(elapsed, spriteBatch);
        }
        foreach (XNPool<ProximitySprite>.Node node in proximitySprites.ActiveNodes)
        {
            node.Item.Draw(spriteBatch);
        }
        foreach (XNPool<ExplosiveContainer>.Node node in explosiveContainers.ActiveNodes)
        {
            node.Item.DrawContainer(spriteBatch);
            node.Item.DrawOverlay(spriteBatch);
        }
        foreach (XNPool<LightSprite>.Node node in lights.ActiveNodes)
        {
            node.Item.Draw(elapsed, spriteBatch);
        }
        if (hasChest)
        {
            chest.Draw(spriteBatch);
        }
        if (chestSprite.Anchor != null)
        {
            chestSprite.Draw(spriteBatch);
        }
        if (stackSprite.Target != null)
        {
            stackSprite.Draw(spriteBatch);
        }
        if (hasToken)
        {
            token.DrawEffects(elapsed, spriteBatch);
        }
        foreach (XNPool<ChargeOrb>.Node node in chargeOrbs.ActiveNodes)
        {
            node.Item.Draw(spriteBatch);
        }
        for (int i = 0; i < EffectSprite.ActiveEffects.Count; i++)
        {
            EffectSprite.ActiveEffects[i].Draw(elapsed, spriteBatch);
        }
        DrawEnemies(elapsed, spriteBatch);
        foreach (XNPool<PooledUnitSprite>.Node node in PooledUnitSprite.ActivePool.ActiveNodes)
        {
            node.Item.Draw(elapsed, spriteBatch);
        }
        hero.Draw(elapsed, spriteBatch);
        hero.DrawMarkers(spriteBatch);
        ParticleSystem2.Draw(elapsed, spriteBatch);
        ParticleSpawner.Render(elapsed, spriteBatch);
        SparkEffects.DrawSparks(elapsed, spriteBatch);
        smoke.Draw(spriteBatch);
        Messages.DrawTexts(spriteBatch);
    }

    /// <summary>
    /// The ground pass, added onto GameScreen's grey: the floor itself and the light it gets.
    /// GameScreen multiplies the frame by it, so the void beside the floor stays dim.
    /// </summary>
    public void DrawGround(SpriteBatch spriteBatch)
    {
        for (int i = 0; i < tiles.Length; i++)
        {
            tiles[i].Draw(TimeSpan.Zero, spriteBatch);
        }
        DrawGlow(spriteBatch);
    }

    /// <summary>
    /// What glows: the lights and the sparks.
    /// </summary>
    public void DrawGlow(SpriteBatch spriteBatch)
    {
        foreach (XNPool<LightSprite>.Node node in lights.ActiveNodes)
        {
            node.Item.DrawShadow(spriteBatch);
        }
        ParticleSpawner.RenderGlow(spriteBatch);
    }
}
