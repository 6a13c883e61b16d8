/*
 * Two particle presets fill in the spawn ranges and colours of the base particle system, and a
 * thrown projectile sprite moves itself across the board. A projectile is built once and reused:
 * each Launch re-initialises it with its texture and resets its per-flight state. The launch
 * without angles makes a homing projectile that Update never moves and that Draw shows with a
 * marker above it. The launch with an angle range picks a random direction and speed, and Update
 * then steps it through the gameplay screen's collision move until its speed reaches zero.
 */
#region using statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

#endregion

#region BurstParticles

public sealed class BurstParticles : XNParticleSystem
{
    public BurstParticles(Texture2D texture, int maximumParticles)
        : base(texture, maximumParticles)
    {
    }

    protected override void InitializeConstants()
    {
        // The angle range spans the full circle, so the spawned particles can leave in any
        // direction.
        minAngle = 0.0f;
        maxAngle = MathHelper.TwoPi;

        minInitialSpeed = 50.0f;
        maxInitialSpeed = 100.0f;

        // Equal bounds leave no spread here. Every particle gets the same acceleration of 100.
        minAcceleration = 100.0f;
        maxAcceleration = 100.0f;

        minLifetime = 1.0f;
        maxLifetime = 1.0f;

        minScale = 2.0f;
        maxScale = 4.0f;

        // Equal bounds fix the count at 10 for each burst.
        minNumParticles = 10;
        maxNumParticles = 10;

        minRotationSpeed = -MathHelper.PiOver4;
        maxRotationSpeed = MathHelper.PiOver4;


        // The start and end colours differ (white, then red). Blood below uses red for both, so
        // its colour never changes.
        startColour = Microsoft.Xna.Framework.Color.White;
        endColour = Microsoft.Xna.Framework.Color.Red;
    }

}
#endregion
#region BloodParticles

public sealed class BloodParticles : XNParticleSystem
{
    public BloodParticles(Texture2D texture, int maximum) : base(texture, maximum)
    {
    }

    protected override void InitializeConstants()
    {

        minAngle = 0.0f;
            maxAngle = MathHelper.TwoPi;

            minInitialSpeed = 100.0f;
            maxInitialSpeed = 300.0f;

            minAcceleration = 500.0f;
            maxAcceleration = 500.0f;

            minLifetime = 0.4f;
            maxLifetime = 0.8f;

            minScale = 0.4f;
            maxScale = 0.5f;

            minNumParticles = 5;
            maxNumParticles = 5;

            minRotationSpeed = 0.0f;
            maxRotationSpeed = 0.0f;

            startColour = Microsoft.Xna.Framework.Color.Red;
            endColour = Microsoft.Xna.Framework.Color.Red;
    }

    /// <summary>
    /// The base call comes first so that the extra 1000 is added to whatever Y acceleration the
    /// base assigned. Positive Y points down in sprite-batch coordinates, so this pulls each drop
    /// downward.
    /// </summary>
    protected override void InitializeParticle(XNParticle p, Vector2 where, Microsoft.Xna.Framework.Color sc, Microsoft.Xna.Framework.Color ec)
    {
        base.InitializeParticle(p, where, sc, ec);
        p.Acceleration.Y += 1000.0f;

    }

}
#endregion

#region ProjectileSprite

public sealed class ProjectileSprite : XNSprite
{
    /// <summary>
    /// velocity holds only the direction picked at launch. The distance moved each step comes from
    /// the separate scalar speed.
    /// </summary>
    Texture2D texture;
    Vector2 velocity;
    Vector2 origin;
    float speed;
    float transparency;
    float timeAlive;

    GameplayScreen parent;
    public TileSprite source;

    XNSprite markerSprite;
    public bool isLaunched;
    int health;

    public bool isHoming;
    public bool isVisible;

    public ProjectileSprite(ContentManager content, Texture2D texture)
    {
        this.texture = texture;

        // Setting the Y origin to the texture height anchors the marker at its bottom edge, so at
        // its position it extends upward.
        markerSprite = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387826654)));
        markerSprite.Origin = new Vector2(markerSprite.Origin.X, markerSprite.Height);
        markerSprite.SortLevel = 0;

        health = 2;
    }

    /// <summary>
    /// The direction is drawn uniformly between angle and maxAngle in radians, and the speed
    /// between 5 and 10. base.Initialise runs on every launch, so one instance can be fired again.
    /// </summary>
    public void Launch(Vector2 startPosition, float angle, float maxAngle, GameplayScreen parent, TileSprite source)
    {
        base.Initialise(texture);
        this.parent = parent;
        this.source = source;

        Position = startPosition;

        origin = startPosition;
        velocity = XNMath.DirectionFromAngle(XNMath.RandomBetween(angle, maxAngle));
        speed = XNMath.RandomBetween(5.0f, 10.0f);
        transparency = 1.0f;
        timeAlive = 0.0f;

        isHoming = false;
        isLaunched = true;
        isVisible = true;
    }

    /// <summary>
    /// This launch sets neither velocity nor speed. Update returns early for homing projectiles, so
    /// those values are never read. The marker is placed 20 units above the start point.
    /// </summary>
    public void Launch(Vector2 startPosition, GameplayScreen parent, TileSprite source)
    {
        base.Initialise(texture);
        this.parent = parent;
        this.source = source;

        Position = startPosition;

        origin = startPosition;
        markerSprite.Position = new Vector2(startPosition.X, startPosition.Y - 20.0f);
        transparency = 1.0f;
        timeAlive = 0.0f;

        isHoming = true;
        isLaunched = true;
        isVisible = true;
    }

    /// <summary>
    /// A thrown weapon flies over the floor, kept out of walls by the collision move, and slows
    /// as the pickups do; once it lies still it is no longer launched and can be grabbed. A
    /// homing one stays where it was put.
    /// </summary>
    public void Update(TimeSpan elapsed)
    {
        if (!isVisible || isHoming || !isLaunched)
        {
            return;
        }
        // Position is a property and can't be passed by ref, so it is copied into a local.
        // MoveWithCollision may change the tile, the position and the direction, and the result is
        // written back.
        Vector2 position = Position;
        parent.MoveWithCollision(ref source, ref position, ref velocity, speed);
        Position = position;
        Rotation += speed * 0.05f;
        // Speed drops by 0.01 per millisecond, clamped at zero. Example: at 16 ms per frame it
        // falls by 0.16, so a launch at speed 10 stops after about 63 frames.
        speed = MathHelper.Max(speed - 0.01f * elapsed.Milliseconds, 0f);
        // Once speed hits 0 this clears isLaunched, and every later Update returns at the first
        // check.
        isLaunched = speed > 0f;
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
        if (isVisible)
        {
            base.Draw(spriteBatch);
            // The marker shows only for homing projectiles that are still launched.
            if (isHoming && isLaunched)
            {
                markerSprite.Draw(spriteBatch);
            }
        }
    }
}

#endregion
