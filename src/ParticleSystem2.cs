/*
 * Pools up to 500 pickup particles and drives them through static calls: LoadContent builds the
 * pool and three texture lists, Spawn launches pooled particles, and Update and Draw pass each
 * frame to every active node. Each Particle flies off at a random angle and speed, slides through
 * the gameplay screen's collision, slows to rest, then sets IsFinished a quarter second later. Its
 * kind fixes its texture set, frame size and Points. LoadContent must run before Spawn, because
 * Spawn indexes the texture lists by their counts.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;


public static class ParticleSystem2
{
    /// <summary>
    /// Fixed at 500 items by LoadContent. Spawn takes an item only while AvailableCount is above
    /// zero, so spawns beyond capacity are dropped and the pool never grows.
    /// </summary>
    public static XNPool<Particle> Pool;

    /// <summary>
    /// Texture choices for each kind. Spawn picks one uniformly with Random.Next(Count), so each
    /// list needs at least one entry; LoadContent adds one dirt, three grey and three red.
    /// </summary>
    private static List<Texture2D> dirtTextures;
    private static List<Texture2D> greyTextures;
    private static List<Texture2D> redTextures;

    public static void LoadContent(ContentManager contentManager)
    {
        ParticleSystem2.Pool = new XNPool<Particle>(500);

        ParticleSystem2.dirtTextures = new List<Texture2D>();
        ParticleSystem2.greyTextures = new List<Texture2D>();
        ParticleSystem2.redTextures = new List<Texture2D>();

        ParticleSystem2.dirtTextures.Add(contentManager.Load<Texture2D>(StringResolver.ResolveString(-387818188)));

        ParticleSystem2.greyTextures.Add(contentManager.Load<Texture2D>(StringResolver.ResolveString(-387818209)));
        ParticleSystem2.greyTextures.Add(contentManager.Load<Texture2D>(StringResolver.ResolveString(-387818138)));
        ParticleSystem2.greyTextures.Add(contentManager.Load<Texture2D>(StringResolver.ResolveString(-387818167)));

        ParticleSystem2.redTextures.Add(contentManager.Load<Texture2D>(StringResolver.ResolveString(-387818160)));
        ParticleSystem2.redTextures.Add(contentManager.Load<Texture2D>(StringResolver.ResolveString(-387818053)));
        ParticleSystem2.redTextures.Add(contentManager.Load<Texture2D>(StringResolver.ResolveString(-387818110)));
    }

    public static void Update(TimeSpan elapsed)
    {
        foreach (var node in ParticleSystem2.Pool.ActiveNodes)
            node.Item.Advance(elapsed);
    }

    public static void Spawn(Particle.ParticleKind type, int count, Vector2 position, float angleMin, float angleMax, GameplayScreen gameplay, TileSprite tileSprite)
    {
        // Spawning happens only while the hero's weapon is drawn or the game is in time attack;
        // otherwise the whole call does nothing.
        if (Hero.Instance.IsDrawnWeapon || GameScreen.Instance.IsTimeAttack)
        {
            for (var i = 0; i < count; ++i)
            {
                Texture2D texture = null;

                var kind = type;
                // Dungeon is rolled separately for each particle over 0..999: 0-989 gives Dirt
                // (99%), 990-998 gives Grey (0.9%) and 999 gives Red (0.1%). A count of 1000
                // therefore yields about 990 Dirt, 9 Grey and 1 Red.
                if (type == Particle.ParticleKind.Dungeon)
                {
                    var roll = XNMath.Random.Next(1000);
                    if (roll < 990)
                        kind = Particle.ParticleKind.Dirt;
                    else if (roll < 999)
                        kind = Particle.ParticleKind.Grey;
                    else
                        kind = Particle.ParticleKind.Red;
                }

                switch (kind)
                {
                    case Particle.ParticleKind.Dirt:
                        texture = ParticleSystem2.dirtTextures[XNMath.Random.Next(ParticleSystem2.dirtTextures.Count)];
                        break;
                    case Particle.ParticleKind.Grey:
                        texture = ParticleSystem2.greyTextures[XNMath.Random.Next(ParticleSystem2.greyTextures.Count)];
                        break;
                    case Particle.ParticleKind.Red:
                        texture = ParticleSystem2.redTextures[XNMath.Random.Next(ParticleSystem2.redTextures.Count)];
                        break;
                }

                // The texture is picked before this check, so when the pool is full the remaining
                // particles of the count are skipped without any error.
                if (ParticleSystem2.Pool.AvailableCount > 0)
                {
                    var particle = ParticleSystem2.Pool.Get().Item;
                    particle.Launch(texture, position, angleMin, angleMax, kind, gameplay, tileSprite);
                }
            }
        }
    }

    public static void Draw(TimeSpan elapsed, SpriteBatch spriteBatch)
    {
        foreach (var node in ParticleSystem2.Pool.ActiveNodes)
            node.Item.Draw(elapsed, spriteBatch);
    }
}

public sealed partial class Particle : XNAnimatedSprite
{
    /// <summary>
    /// Launch sets this to the resolved kind, so a particle launched through Spawn never holds
    /// Dungeon.
    /// </summary>
    public ParticleKind Kind;
    public int Points;

    private Vector2 direction;
    /// <summary>
    /// The position used for collision moves. MoveWithCollision updates it by reference, and it is
    /// copied into Position after each move.
    /// </summary>
    private Vector2 currentPosition;
    private float speed;
    private TimeSpan restTime;

    public bool IsFinished;

    private GameplayScreen gameplay;
    /// <summary>
    /// The tile the particle is on, updated by reference on every MoveWithCollision call.
    /// </summary>
    public TileSprite tile;

    public Particle()
    {
        this.SortLevel = 7;
    }

    /// <summary>
    /// Resets all per-flight state so a pooled particle can be reused: gameplay and tile, kind,
    /// position, a random direction between angleMin and angleMax, a speed between 1 and 15, zero
    /// rest time, and IsFinished false.
    /// </summary>
    public void Launch(Texture2D texture, Vector2 position, float angleMin, float angleMax, ParticleKind type, GameplayScreen gameplay, TileSprite tileSprite)
    {
        switch (type)
        {
            case ParticleKind.Dirt:
                this.CurrentAnimation.Initialise(texture, new Vector2(8, 10), StringResolver.ResolveString(-387827867), XNMath.RandomBetween(0.5f, 0.8f), XNAnimationFrameDirection.Forward, true);
                this.Scale = new Vector2(1.75f);
                break;
            case ParticleKind.Grey:
                this.CurrentAnimation.Initialise(texture, new Vector2(17, 16), StringResolver.ResolveString(-387827867), XNMath.RandomBetween(0.5f, 0.8f), XNAnimationFrameDirection.Forward, true);
                this.Scale = new Vector2(1.5f);
                break;
            case ParticleKind.Red:
                this.CurrentAnimation.Initialise(texture, new Vector2(15, 18), StringResolver.ResolveString(-387827867), XNMath.RandomBetween(0.5f, 0.8f), XNAnimationFrameDirection.Forward, true);
                this.Scale = new Vector2(2.25f);
                break;
        }

        this.gameplay = gameplay;
        this.tile = tileSprite;

        this.Kind = type;
        this.currentPosition = position;
        this.Position = position;
        this.Scale = (type == ParticleKind.Red ? new Vector2(2.25f) : new Vector2(1.5f));

        // A random starting frame keeps particles launched together from animating in step.
        this.AnimationController.FrameIndex = XNMath.Random.Next(this.CurrentAnimation.FrameCount);

        this.direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(angleMin, angleMax));
        this.speed = XNMath.RandomBetween(1, 15);

        this.restTime = TimeSpan.Zero;

        this.IsFinished = false;

        switch (type)
        {
            case ParticleKind.Dirt:
                this.Points = 1;
                break;
            case ParticleKind.Grey:
                this.Points = 25;
                break;
            case ParticleKind.Red:
                this.Points = 100;
                break;
        }
    }

    public void Advance(TimeSpan elapsed)
    {
        if (!this.IsFinished)
        {
            if (this.speed > 0)
            {
                this.gameplay.MoveWithCollision(ref this.tile, ref this.currentPosition, ref this.direction, this.speed);
                // Spin grows with speed: at speed 15 the sprite turns by 1.5 each frame, and
                // turning stops once speed reaches zero.
                this.Rotation += this.speed * 0.1f;
                this.Position = this.currentPosition;

                // Speed drops by 0.15 for each elapsed millisecond and floors at zero. At 16 ms a
                // frame that is 2.4 a frame, so the top speed of 15 reaches zero on the seventh
                // frame.
                this.speed = MathHelper.Max(this.speed - (0.15f * elapsed.Milliseconds), 0);
            }
            else
            {
                // Once stopped, the particle rests for 0.25 s before IsFinished is set.
                this.restTime += elapsed;
                if (this.restTime.TotalSeconds >= 0.25)
                    this.IsFinished = true;
            }
        }
    }

    /// <summary>
    /// Moves once with the given direction and speed and leaves the stored direction and speed
    /// unchanged. MoveWithCollision gets the parameter by reference, so any change it makes only
    /// affects the local copy. Launch must have run first, because gameplay is used.
    /// </summary>
    public void Redirect(Vector2 direction, float speed)
    {
        this.gameplay.MoveWithCollision(ref this.tile, ref this.currentPosition, ref direction, speed);
        this.Position = this.currentPosition;
    }

    /// <summary>
    /// The pickup a particle is: Dirt, Grey and Red have their own textures and points (1, 25,
    /// 100); Dungeon is resolved to one of them per particle by ParticleSystem2.Spawn.
    /// </summary>
    public enum ParticleKind
    {
        Dirt,
        Grey,
        Red,
        Dungeon
    }
}
