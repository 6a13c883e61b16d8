/*
 * A sprite ball that moves across a grid of map tiles in one of two ways. The nine-argument
 * Initialize makes a direct ball that spins, flies at a steady rate and dies at its first wall.
 * The lifetime overload makes a lobbed ball that hops by shifting its origin, slows as Remaining
 * drains, then rests until its lifetime ends. Each step's movement keeps CurrentTile in step with
 * Position and reflects the ball off blocked cells. LoadContent must run before any Projectile is
 * constructed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed partial class Projectile : XNSprite
{
    public GameplayScreen Map;
    public TileSprite CurrentTile;
    public BallState State;
    public BallPhase Phase;
    public int Damage;
    public Vector2 Velocity;
    public float Remaining;
    public Texture2D ballTexture;
    public bool IsInPlay;
    public bool IsBouncing;
    private TimeSpan lifetime;
    private TimeSpan sparkTimer;
    private float spinSpeed;

    private static Texture2D explosion;
    private XNSprite explosionSprite;
    private float bounceSpeed;

    public int bounceCount;

    public Projectile()
    {
        SortLevel = 5;
        DepthSort = true;

        explosionSprite = new XNSprite(explosion);
        explosionSprite.Scale = new Vector2(1.5f);
        explosionSprite.SortLevel = 7;
    }

    public static void LoadContent(ContentManager content)
    {
        explosion = content.Load<Texture2D>("Chars/explosion");
    }

    public void Initialize(GameplayScreen map, TileSprite tile, Texture2D texture, Texture2D ballTexture, int damage, Vector2 position, Vector2 velocity, float remaining, float spinSpeed)
    {
        base.Initialise(texture);

        Map = map;
        CurrentTile = tile;
        this.ballTexture = ballTexture;
        Position = position;
        Damage = damage;
        Velocity = velocity;
        Remaining = remaining;
        this.spinSpeed = spinSpeed;
        IsInPlay = true;
        IsBouncing = false;
        Rotation = XNMath.AngleFromDirection(velocity);
        Scale = new Vector2(1);
        SortLevel = 5;
        DepthSort = true;
        State = BallState.Direct;
        Phase = BallPhase.Moving;
        bounceCount = 0;
    }

    public void Initialize(GameplayScreen map, TileSprite tile, Texture2D texture, Texture2D ballTexture, int damage, Vector2 position, Vector2 velocity, float remaining, float spinSpeed, TimeSpan lifetime)
    {
        Initialize(map, tile, texture, ballTexture, damage, position, velocity, remaining, spinSpeed);

        Rotation = 0;
        IsInPlay = false;
        IsBouncing = false;
        this.lifetime = lifetime;
        sparkTimer = TimeSpan.Zero;
        State = BallState.Lobbed;

        float angle = XNMath.AngleFromDirection(velocity);
        // Directions whose angle falls between 1.963 and 4.319 radians start with the lower hop
        // speed of 4.5; all others use 6.
        bounceSpeed = angle > 1.963f && angle < 4.319f ? 4.5f : 6f;

        explosionSprite.Position = new Vector2(Position.X, Position.Y + Height / 2f);
    }

    public void Update(TimeSpan deltaTime)
    {
        if (State == BallState.Lobbed)
        {
            // Lifetime runs down even while the ball rests, so a resting lobbed ball still ends up
            // Dead.
            lifetime -= deltaTime;
            if (lifetime.TotalSeconds <= 0)
            {
                Phase = BallPhase.Dead;
            }
        }

        if (Phase != BallPhase.Moving)
        {
            return;
        }

        if (State == BallState.Lobbed)
        {
            // Raising Origin.Y lifts the drawn ball above Position. bounceSpeed falls by 0.04 per
            // millisecond, so a 16 ms frame takes 0.64 off.
            Origin = new Vector2(Origin.X, Origin.Y + bounceSpeed);
            bounceSpeed -= deltaTime.Milliseconds * 0.04f;

            // An Origin.Y of 15 puts the ball centre on Position, so this level is the ground. The
            // fall reverses at half speed: a landing at -6 becomes 3 upward.
            if (Origin.Y <= 15)
            {
                bounceSpeed = -bounceSpeed * 0.5f;

                if (CurrentTile.isEdge && sparkTimer.TotalMilliseconds >= 100)
                {
                    SparkEffects.EmitSpark(Position, 1);
                    sparkTimer = TimeSpan.Zero;
                }
            }
            sparkTimer += deltaTime;

            explosionSprite.Position = new Vector2(Position.X, Position.Y + Height / 2f);

            Remaining = MathHelper.Max(Remaining - (float)deltaTime.TotalSeconds, 0);
            // Once the time runs out the ball stops and is drawn flat: it moves to the later sort
            // level, drops depth sorting and rests its origin at mid-height.
            if (Remaining == 0)
            {
                Phase = BallPhase.Resting;
                SortLevel = 6;
                DepthSort = false;
                Origin = new Vector2(Origin.X, Height / 2f);
                explosionSprite.Position = new Vector2(Position.X, Position.Y + Height / 2f);
            }
        }
        else
        {
            Rotation += spinSpeed * (float)deltaTime.TotalSeconds;
        }

        // Milliseconds is the whole-millisecond part of the frame time. With a unit velocity,
        // Remaining 0.3 and a 16 ms frame, the ball moves 4.8 units. For a lobbed ball this
        // distance shrinks with Remaining, and a resting ball never gets here.
        Move(Velocity * (Remaining * deltaTime.Milliseconds));
    }

    private void Move(Vector2 offset)
    {
        Position += offset;

        int x = CurrentTile.Cell.X;
        int y = CurrentTile.Cell.Y;

        // A ball must pass 25 units beyond an edge of its tile before it changes tiles. Only one
        // edge is handled per step, tested in the order up, down, left, then right.
        if (Position.Y < CurrentTile.Top() - 25)
        {
            CrossRow(offset, x, y - 1);
        }
        else if (Position.Y > CurrentTile.Bottom() + 25)
        {
            CrossRow(offset, x, y + 1);
        }
        else if (Position.X < CurrentTile.Left() - 25)
        {
            CrossColumn(offset, x - 1, y);
        }
        else if (Position.X > CurrentTile.Right() + 25)
        {
            CrossColumn(offset, x + 1, y);
        }
    }

    private void CrossRow(Vector2 offset, int x, int nextY)
    {
        if (TryEnter(x, nextY))
        {
            return;
        }

        // When the straight neighbour is blocked, the ball may still slip into the diagonal
        // neighbour on the side of the tile it is on. It does so only if it lies within 25 units
        // of that side; otherwise it bounces off the row.
        int side;
        bool inside;
        if (Position.X < CurrentTile.Center.X)
        {
            side = -1;
            inside = Position.X > CurrentTile.Left() + 25;
        }
        else
        {
            side = 1;
            inside = Position.X < CurrentTile.Right() - 25;
        }

        if (inside || !TryEnter(x + side, nextY))
        {
            Bounce(offset, false);
        }
    }

    private void CrossColumn(Vector2 offset, int nextX, int y)
    {
        if (TryEnter(nextX, y))
        {
            return;
        }

        int side;
        bool inside;
        if (Position.Y > CurrentTile.Center.Y)
        {
            side = 1;
            inside = Position.Y < CurrentTile.Bottom() - 25;
        }
        else
        {
            side = -1;
            inside = Position.Y > CurrentTile.Top() + 25;
        }

        if (inside || !TryEnter(nextX, y + side))
        {
            Bounce(offset, true);
        }
    }

    private bool TryEnter(int x, int y)
    {
        if (Map.IsBlocked(x, y))
        {
            return false;
        }

        // The map grid holds an index into the tile list, not the tile itself.
        CurrentTile = Map.tiles[Map.map[x, y]];
        return true;
    }

    private void Bounce(Vector2 offset, bool horizontal)
    {
        Map.OnProjectileBounce(this);
        // Undoing this step's offset puts the ball back in its previous spot before one velocity
        // component is flipped.
        Position -= offset;

        if (horizontal)
        {
            Velocity.X = -Velocity.X;
        }
        else
        {
            Velocity.Y = -Velocity.Y;
        }

        if (State == BallState.Direct)
        {
            Phase = BallPhase.Dead;
        }
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
        base.Draw(spriteBatch);

        if (State == BallState.Lobbed)
        {
            explosionSprite.Draw(spriteBatch);
        }
    }

    public Vector2 GetBallCentre()
    {
        return new Vector2(Position.X, Position.Y - Origin.Y + 15);
    }

    public override Circle BoundingCircle()
    {
        if (State == BallState.Lobbed)
        {
            return new Circle(GetBallCentre(), Width / 2f);
        }
        else
        {
            return base.BoundingCircle();
        }
    }

    /// <summary>
    /// How the ball flies: Direct goes straight and ends at its first wall, Lobbed hops. Hero
    /// draws a marker on Marked balls.
    /// </summary>
    public enum BallState
    {
        Direct,
        Lobbed,
        Marked
    }

    /// <summary>
    /// Moving balls fly; a lobbed ball that has run out of speed is Resting; Dead balls are
    /// finished (hit something, bounced off a wall as a direct ball, or expired) and their owner
    /// returns them to its pool.
    /// </summary>
    public enum BallPhase
    {
        Moving,
        Resting,
        Dead
    }
}
