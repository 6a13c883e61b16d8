namespace Core
{
    /// <summary>
    /// An axis-aligned rectangle with float coordinates, for hit boxes and text bounds that do not
    /// fall on whole pixels.
    /// </summary>
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Texts are laid out one after another from the previous one's right edge.
        /// </summary>
        public float Right
        {
            get { return X + Width; }
        }

        public float Bottom
        {
            get { return Y + Height; }
        }

        /// <summary>
        /// Rectangles that only touch along an edge do not intersect.
        /// </summary>
        public bool Intersects(RectangleF other)
        {
            return other.X < Right && X < other.Right && other.Y < Bottom && Y < other.Bottom;
        }
    }
}
