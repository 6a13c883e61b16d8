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
    private StateKind stateKind;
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
    private EffectSprite currentEffect;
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
}
