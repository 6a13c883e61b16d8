using Microsoft.Xna.Framework;

namespace Core
{
    /// <summary>
    /// A circle for round hit tests between sprites.
    /// </summary>
    public struct Circle
    {
        public Vector2 Center;
        public float Radius;

        public Circle(Vector2 center, float radius)
        {
            Center = center;
            Radius = radius;
        }
    }
}
