/*
 * A piece of debris thrown in a random direction and slowed until it stops. Launch sets its
 * texture, spot, scale, heading and speed; Step then advances it each frame through the screen's
 * collision movement until IsFinished is set.
 */
using System;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class DebrisSprite : XNSprite
{
    /// <summary>
    /// The position field mirrors Position because a property cannot be passed by ref to
    /// MoveWithCollision.
    /// </summary>
    Vector2 direction, position;
    float speed;

    public bool IsFinished;
    GameplayScreen screen;
    public TileSprite Tile;

    public DebrisSprite()
    {
        SortLevel = 7;
    }

    public void Launch(Texture2D tex, Color colour, Vector2 basePos, float minAngle,
        float maxAngle, float minScale, float maxScale, GameplayScreen room, TileSprite tile)
    {
        Initialise(tex);
        screen = room;
        Tile = tile;

        Position = basePos;
        position = basePos;
        Scale = new Vector2(XNMath.RandomBetween(minScale, maxScale));
        Colour = colour;

        direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));
        // Start speed is 2 to 10 units per step, passed straight to MoveWithCollision.
        speed = XNMath.RandomBetween(2, 10);
        IsFinished = false;
    }

    public void Step(TimeSpan elapsedTime)
    {
        if (!IsFinished)
        {
            // MoveWithCollision may change the tile, position and heading through the refs.
            screen.MoveWithCollision(ref Tile, ref position, ref direction, speed);

            Rotation += speed * 0.1f;
            Position = position;
            // Speed drops by 0.01 per millisecond: starting at 10 with 16 ms frames, it loses 0.16
            // per step and stops after about 63 steps.
            speed -= 0.01f * elapsedTime.Milliseconds;
            if (speed <= 0)
            {
                // Debris that stops on a Fire tile is darkened to half its colour.
                if (Tile.Kind == StateKind.Fire)
                {
                    Colour *= 0.5f;
                }
                IsFinished = true;
            }
        }
    }
}
