/*
 * A breakable, openable chest sprite and its flying debris. The static LoadContent must run before
 * any chest is built or reset. Reset then readies a pooled instance. Hit lowers health and swaps
 * to a more damaged texture at two thresholds, with a blast at each swap. At zero health the chest
 * shatters into pooled Spark pieces and then opens. Update advances the pieces, both particle
 * systems and any pending smoke. Draw shows the body only while the state is Initalise. Each Spark
 * moves through the dungeon's collision move and slows each update until it stops.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed partial class Chest : XNSprite
{
    /// <summary>
    /// Indexed [type, stage]: type 0 is a normal chest and 1 a treasure chest, and stage follows
    /// damageStage from 0 to 2.
    /// </summary>
    private static Texture2D[,] stageTextures;
    private static Texture2D[] largePieceTextures;
    private static Texture2D[] basePieceTextures;
    /// <summary>
    /// One list per chest type, holding the three small debris textures that Shatter picks from at
    /// random.
    /// </summary>
    private static List<Texture2D>[] smallPieceTextures;
    private static Texture2D particleTexture; 
    private XNParticleSystem hitSpray;
    private XNParticleSystem burstParticles;
    public ChestState State;
    /// <summary>
    /// Shatter draws from this pool until AvailableCount is zero, so one break fills every slot the
    /// pool has.
    /// </summary>
    public XNPool<Spark> Pieces;
    private GameplayScreen dungeon;
    public TileSprite Anchor;

    private static XNSprite shadowSprite;

    private static SoundEffect soundOpenChest;
    private static SoundEffect soundHitChest;
    private static SoundEffect soundBreakChest;

    private SoundEffectInstance hitSound;
    private SoundEffectInstance blastSound;

    /// <summary>
    /// Set to 0, 1 or 2 to match the texture in use. Hit checks it so that each texture swap and
    /// its blast happen only once per life.
    /// </summary>
    private int damageStage;
    private int health;
    private int maxHealth;
    public bool IsTreasure;
    private bool smokePending;

    public Chest() {
        this.Pieces = new XNPool<Spark>(10);
        // LoadContent must run before any Chest is built, because both particle systems take the
        // shared particle texture here.
        this.hitSpray = new BloodSpray(Chest.particleTexture, 50);
        this.hitSpray.SortLevel = 2;
        this.burstParticles = new LongBurstParticles(Chest.particleTexture, 1);
        this.burstParticles.SortLevel = 6;
        this.SortLevel = 5;
        this.DepthSort = true;
    }
    public static void LoadContent(ContentManager content) {
        Chest.stageTextures = new Texture2D[2,3];
        Chest.largePieceTextures = new Texture2D[2];

        Chest.basePieceTextures = new Texture2D[2];
        Chest.smallPieceTextures = new List<Texture2D>[2];

        for (int type = 0; type < 2; type++) {
            for (int stage = 0; stage < 3; stage++) {
                // The asset name is a resolved prefix followed by the type digit and then the
                // stage digit, so type 1 at stage 2 appends "12".
                Chest.stageTextures[type, stage] = content.Load<Texture2D>(StringResolver.ResolveString(-387828108) + type.ToString() + stage.ToString());
            }
            Chest.largePieceTextures[type] = content.Load<Texture2D>(StringResolver.ResolveString(-387828132) + type.ToString());

            Chest.basePieceTextures[type] = content.Load<Texture2D>(StringResolver.ResolveString(-387828058) + type.ToString());

            Chest.smallPieceTextures[type] = new List<Texture2D>();
            for (int particle = 0; particle < 3; particle++) {
                Chest.smallPieceTextures[type].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387828087) + type.ToString() + particle.ToString()));
            }
        }
        Chest.particleTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387825973));
        Chest.shadowSprite = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387828080)));
        // There is one shadow for all chests. Draw moves it under each chest just before drawing
        // it.
        Chest.shadowSprite.Scale = new Vector2(3, 2);
        Chest.shadowSprite.SortLevel = 7;

        Chest.soundOpenChest = content.Load<SoundEffect>(StringResolver.ResolveString(-387827994));
        Chest.soundHitChest = content.Load<SoundEffect>(StringResolver.ResolveString(-387828023));
        Chest.soundBreakChest = content.Load<SoundEffect>(StringResolver.ResolveString(-387827936));
    }
    /// <summary>
    /// Call before Update, Hit or Draw on a new or reused chest, because the dungeon, anchor and
    /// starting texture are set here.
    /// </summary>
    public void Reset(GameplayScreen dungeon, TileSprite anchor, bool isTreasureChest) {
        this.IsTreasure = isTreasureChest;
        if (isTreasureChest)
        {
            this.Initialise(Chest.stageTextures[1, 0]);
        }
        else
        {
            this.Initialise(Chest.stageTextures[0, 0]);
        }
        this.dungeon = dungeon;
        this.Anchor = anchor;
        this.damageStage = 0; 
        // With 18, the integer thresholds in Hit come to 18 / 3 = 6 and 18 / 3 * 2 = 12.
        this.health = 18; 
        this.maxHealth = 18; 
        // Clears debris and burst particles left from a previous use of this pooled chest.
        this.Pieces.Clear();
        this.burstParticles.Clear();
        this.State = ChestState.Initalise;
        this.Position = this.Anchor.Position;
        this.Scale = new Vector2(2f, 2f);
        this.Rotation = 0.0f;
        this.smokePending = false;
    }

    public void Update(TimeSpan elapsedTime) {
        foreach (XNPool<Spark>.Node chunk in this.Pieces.ActiveNodes) {
            chunk.Item.Update(elapsedTime);
        }
        this.hitSpray.Update(elapsedTime);
        this.burstParticles.Update(elapsedTime);

        // Open only sets the flag. The smoke is spawned on the next Update and the flag is cleared,
        // so it appears once per opening.
        if (this.smokePending) {
            this.dungeon.SpawnSmoke(this.Position, Vector2.One, Color.White);
            this.smokePending = false;
        }
    }

    /// <summary>
    /// Setting Destroy hides the body in Draw. The smoke is deferred to the next Update. When a
    /// chest breaks, Hit calls this after Shatter, so both the opened and the destroyed stats go
    /// up.
    /// </summary>
    public void Open() {
        GameScreen.Instance.ShowReels();
        this.State = ChestState.Destroy;
        this.smokePending = true;
        XNSound.Play(Chest.soundOpenChest);
        SteamManager.Manager.AddToStat(PlayerStat.STAT_CHESTSOPENED, 1);
    }

    public void Hit(int dmg, Vector2 direction) {
        
        // A damage of zero skips the nudge, sound and spray, but the health and stage checks below
        // still run.
        if (dmg > 0) {
            // Each damaging hit pushes the chest 2 units along the hit direction. The stage swaps
            // below keep this offset.
            this.Position += direction * 2;
            
            // The returned instance is kept so the next hit can pass it back in.
            hitSound = XNSound.PlayIfFinished(hitSound, StringResolver.ResolveString(-387827943), 1f, 0.0f, this.Position, this.dungeon.GetPlayer().Position);

            this.Rotation = XNMath.RandomBetween(-0.05f, 0.05f);
            float lowerBound;
            float upperBound;

            if (direction != Vector2.Zero)
            {
                // The spray comes back toward the hitter, within 0.5 radians either side of the
                // reversed direction. A zero direction gives no angle, so the spray covers the
                // full circle instead.
                float angle = XNMath.AngleFromDirection(-direction);
                lowerBound = angle - 0.5f; 
                upperBound = angle + 0.5f;
            }
            else
            {
                lowerBound = 0;
                upperBound = MathHelper.TwoPi;
            }

            this.hitSpray.Add(this.Position, Color.White, Color.White, lowerBound, upperBound);
        }
        
        // Example from 18: a hit of 7 leaves 11, which is at most 12 at stage 0, so stage 1
        // begins. A later hit of 6 leaves 5, which is at most 6 at stage 1, so stage 2 begins. A
        // single hit from 18 down to 5 reaches only stage 1, because the first test needs
        // damageStage 1.
        this.health -= dmg;
        if (this.health <= 0) {
            this.Shatter(direction);
            // A broken chest opens: its bonus reels show over the floor.
            this.Open();
        } else {
            int type = (IsTreasure ? 1 : 0);
            // The stage 2 test comes first. Each hit advances at most one stage.
            if (this.health <= this.maxHealth / 3 && this.damageStage == 1) {
                // Position, rotation and scale are saved around Initialise and put back
                // afterwards, so the texture swap keeps the knockback offset, tilt and 2x scale.
                Vector2 position = this.Position;
                float rotation = this.Rotation;
                Vector2 scale = this.Scale;
                this.Initialise(Chest.stageTextures[type, 2]);
                this.Position = position;
                this.Rotation = rotation;
                this.Scale = scale;

                this.Blast();
                XNSound.Play(Chest.soundHitChest, 1f, 0, this.Position, this.dungeon.GetPlayer().Position);
                this.damageStage = 2;
            } else if (this.health <= this.maxHealth / 3 * 2 && this.damageStage == 0) {
                Vector2 position = this.Position;
                float rotation = this.Rotation;
                Vector2 scale = this.Scale;
                this.Initialise(Chest.stageTextures[type, 1]);
                this.Position = position;
                this.Rotation = rotation;
                this.Scale = scale;
                this.Blast();
                XNSound.Play(Chest.soundHitChest, 1f, 0, this.Position, this.dungeon.GetPlayer().Position);
                this.damageStage = 1;
            }
        }
    }

    private void Shatter(Vector2 direction) {
        // Debris flies forward along the hit, within 1 radian either side of its angle. The hit
        // spray, by contrast, goes backward.
        float angle = XNMath.AngleFromDirection(direction);
        float lowerBound = angle - 1f;
        float upperBound = angle + 1f;
        int type = (IsTreasure ? 1 : 0); //0 for normal chest, 1 for special

        // The first two slots take the large piece and the base piece. Every slot after that takes
        // a random small piece.
        Pieces.Get().Item.Launch(Chest.largePieceTextures[type],
            Position, Scale, lowerBound, upperBound, this.dungeon, this.Anchor);
        Pieces.Get().Item.Launch(Chest.basePieceTextures[type],
            Position, Scale, lowerBound, upperBound, this.dungeon, this.Anchor);

        // Every slot left takes a particle; AvailableCount drops with each Get.
        while (Pieces.AvailableCount > 0)
        {
            Pieces.Get().Item.Launch(
            Chest.smallPieceTextures[type][XNMath.Random.Next(Chest.smallPieceTextures[type].Count)],
            this.Position, this.Scale, lowerBound, upperBound, this.dungeon, this.Anchor);
        }

        // In the Snow, Candy and Dark stage states, every launched piece is tinted a mid grey
        // (100, 100, 100).
        if (this.dungeon.gameState == GameplayScreen.GameState.Snow || this.dungeon.gameState == GameplayScreen.GameState.Candy || this.dungeon.gameState == GameplayScreen.GameState.Dark)
        {
            foreach (XNPool<Spark>.Node node in Pieces.ActiveNodes)
            {
                node.Item.Colour = new Color(100, 100, 100);
            }
        }
        this.Blast();
        XNSound.Play(Chest.soundBreakChest, 1f, 0f, this.Position, this.dungeon.GetPlayer().Position);
        SteamManager.Manager.AddToStat(PlayerStat.STAT_CHESTSDESTROYED, 1);
        // Drops a token or a gem with equal odds, thrown in any direction.
        PooledUnitSprite.SpawnAt(XNMath.Random.Next(2) == 1 ? BeamKind.Token : BeamKind.Gem, this.Position, 0f, MathHelper.TwoPi, this.dungeon, this.Anchor);
        // Open, called right after this, sets the same state again.
        this.State = ChestState.Destroy;
    }

    private void Blast() {
        // The blast centre sits a third of the sprite's height below its position. The hero test
        // and the burst use this lowered point.
        Vector2 position = new Vector2(Position.X, Position.Y + Height / 3f);

        // The hero is blasted within 200 units of the lowered centre. Effects are measured from
        // the unlowered Position instead.
        if (Vector2.Distance(position, Hero.Instance.Position) <= 200f)
        {
            Hero.Instance.ActivateModeAt(AttackType.Blasted, XNMath.GetDirection(Position, Hero.Instance.Position));
        }
        for (int i = 0; i < EffectSprite.ActiveEffects.Count; i++)
        {
            EffectSprite enemy = EffectSprite.ActiveEffects[i];
            if(enemy.Kind == EffectSprite.EffectKind.Active &&
                Vector2.Distance(Position, enemy.Position) <= 200f)
            {
                // Each active effect in range takes 5 damage, pushed away from the chest with a
                // force of 20.
                enemy.TakeHit(5,XNMath.GetDirection(Position, enemy.Position),20f);
            }
        }

        // The burst is tinted blue for a treasure chest and green for a normal one.
        this.burstParticles.Add(position, Color.White, IsTreasure ? Color.Blue : Color.Green);
        // Rumbles the hero's player controller at strength 10 for 100 ms.
        GameScreen.Instance.Vibrate(Hero.Instance.Player, 10.0f, TimeSpan.FromMilliseconds(100.0));

        blastSound = XNSound.PlayIfFinished(blastSound, StringResolver.ResolveString(-387827861), 1f, 1.0f, this.Position, this.dungeon.GetPlayer().Position);
    }

    public override void Draw(SpriteBatch spriteBatch) {
        // The body and its shadow are drawn only before destruction. Pieces and particles keep
        // drawing afterwards so the break can play out.
        if (this.State == ChestState.Initalise) {
            // The shadow sits 30 units below the chest's centre.
            Chest.shadowSprite.Position = new Vector2(this.Position.X, this.Position.Y + 30);
            Chest.shadowSprite.Draw(spriteBatch);
            base.Draw(spriteBatch);
        }
        foreach (XNPool<Spark>.Node chunk in this.Pieces.ActiveNodes) {
            chunk.Item.Draw(spriteBatch);
        }
        this.hitSpray.Draw(spriteBatch);
        this.burstParticles.Draw(spriteBatch);
    }

    public sealed partial class Spark : XNSprite {
        /// <summary>
        /// Its direction is the heading, and its length is the distance moved in each Update.
        /// </summary>
        private Vector2 velocity;
        private Vector2 velocityBackward;
        private float spin;
        public bool IsFlipped;
        private GameplayScreen dungeon;
        /// <summary>
        /// Passed by reference to the collision move, which may replace it.
        /// </summary>
        private TileSprite owner;

        public Spark() {
            // Level 8 here, while the chest body uses 5.
            this.SortLevel = 8;
        }

        /// <summary>
        /// Throws a broken piece: it takes the texture and the scale of what broke and leaves position
        /// at a random angle between minAngle and maxAngle, at 2 to 10 units a step, spinning.
        /// </summary>
        public void Launch(Texture2D texture, Vector2 position, Vector2 scale, float minAngle, float maxAngle, GameplayScreen dungeon, TileSprite owner) {
            Initialise(texture);
            Position = position;
            Scale = scale;
            this.dungeon = dungeon;
            this.owner = owner;
            this.velocity = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle)) * XNMath.RandomBetween(2f, 10f);
            this.spin = XNMath.RandomBetween(-0.3f, 0.3f);
            // Half the pieces are drawn mirrored.
            this.IsFlipped = XNMath.Random.Next(2) == 1;
            this.SpriteEffect = this.IsFlipped ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
        }

        /// <summary>
        /// Flies over the floor, kept out of walls by its collision move, and slows by 10 units a
        /// step each second until it lies still.
        /// </summary>
        public void Update(TimeSpan elapsed) {
            // Speed comes from the vector's length. At zero the piece has landed and Update does
            // nothing.
            float speed = this.velocity.Length();
            if (speed > 0f) {
                Vector2 heading = this.velocity / speed;
                Vector2 position = Position;
                // The collision move may change the heading (and the owner) by reference. The new
                // velocity below is built from that returned heading, so a bounce off a wall
                // carries on.
                this.dungeon.MoveWithCollision(ref this.owner, ref position, ref heading, speed);
                Position = position;
                Rotation += this.spin;
                // Each update takes 0.01 units off the speed per elapsed millisecond, clamped at
                // zero. At 16 ms steps that is 0.16 units, so a piece starting at 10 stops after
                // about 63 steps, close to one second.
                this.velocity = heading * MathHelper.Max(speed - 0.01f * elapsed.Milliseconds, 0f);
            }
        }
    }

    /// <summary>
    /// Initalise marks an intact chest whose body is drawn. Destroy is set by Shatter or Open.
    /// </summary>
    public enum ChestState
    {
        Initalise,
        Destroy
    }
}
