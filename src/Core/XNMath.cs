using System;
using Microsoft.Xna.Framework;

namespace Core
{
    /// <summary>
    /// Shared random source and the small geometry helpers the sprites use for movement and hit
    /// tests.
    /// </summary>
    public static class XNMath
    {
        /// <summary>
        /// One generator for the whole game; Next's upper bound is exclusive.
        /// </summary>
        public static Random Random = new Random();

        /// <summary>
        /// A uniform value between the two bounds; min may exceed max.
        /// </summary>
        public static float RandomBetween(float min, float max)
        {
            return min + (float)Random.NextDouble() * (max - min);
        }

        /// <summary>
        /// The unit vector from one point towards another. Equal points give a zero vector rather
        /// than NaN, so a knock-back from the sprite's own position does nothing.
        /// </summary>
        public static Vector2 GetDirection(Vector2 from, Vector2 to)
        {
            Vector2 direction = to - from;
            if (direction == Vector2.Zero)
            {
                return Vector2.Zero;
            }
            direction.Normalize();
            return direction;
        }

        /// <summary>
        /// Angle 0 points along +X and angles grow clockwise on screen, as in the particle code.
        /// </summary>
        public static Vector2 DirectionFromAngle(float radians)
        {
            return new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
        }

        /// <summary>
        /// The inverse of DirectionFromAngle.
        /// </summary>
        public static float AngleFromDirection(Vector2 direction)
        {
            return (float)Math.Atan2(direction.Y, direction.X);
        }

        public static bool CirclesIntersect(Circle a, Circle b)
        {
            float radii = a.Radius + b.Radius;
            return Vector2.DistanceSquared(a.Center, b.Center) < radii * radii;
        }

        /// <summary>
        /// Compares the distance from the centre to the nearest point of the rectangle.
        /// </summary>
        public static bool CircleRectangleIntersect(Circle circle, RectangleF rectangle)
        {
            float nearestX = MathHelper.Clamp(circle.Center.X, rectangle.X, rectangle.Right);
            float nearestY = MathHelper.Clamp(circle.Center.Y, rectangle.Y, rectangle.Bottom);
            return Vector2.DistanceSquared(circle.Center, new Vector2(nearestX, nearestY)) < circle.Radius * circle.Radius;
        }

        public static bool PointInRectangle(Vector2 point, RectangleF rectangle)
        {
            return point.X >= rectangle.X && point.X < rectangle.Right && point.Y >= rectangle.Y && point.Y < rectangle.Bottom;
        }
    }
}
