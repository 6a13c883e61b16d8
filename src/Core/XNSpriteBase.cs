using Microsoft.Xna.Framework;

namespace Core
{
    /// <summary>
    /// The transform, tint and draw layer every sprite shares, and the sorted-drawing mode that
    /// turns SortLevel into a layer depth for a SpriteSortMode.BackToFront batch.
    /// </summary>
    public abstract class XNSpriteBase
    {
        // Levels 0-9 each own a tenth of the depth range; the game uses 0 to 9.
        private const int LevelCount = 10;
        private const float LevelBand = 1f / LevelCount;
        // Y is mapped linearly over this range either side of 0, which covers every board.
        private const float DepthSortRange = 32768f;

        private static bool sortedDrawing;

        /// <summary>
        /// The sprite's centre in world (or layout) space. A field, because callers pass it by ref.
        /// </summary>
        public Vector2 Position;

        public Vector2 Scale = Vector2.One;

        /// <summary>
        /// Radians, about the origin.
        /// </summary>
        public float Rotation;

        /// <summary>
        /// Draw origin in texture pixels; a field so callers can set Origin.Y alone.
        /// </summary>
        public Vector2 Origin;

        public Color Colour = Color.White;

        /// <summary>
        /// Draw layer while sorted drawing is on; lower levels are drawn in front: the game keeps 0
        /// for reticles and rings over everything, 5 for bodies and 7 to 9 for shadows and the floor.
        /// </summary>
        public int SortLevel;

        /// <summary>
        /// Within its level, a sprite lower on screen (larger Y) is drawn in front.
        /// </summary>
        public bool DepthSort;

        /// <summary>
        /// The layer depth of the last draw, so a second pass can sit just in front of it.
        /// </summary>
        public float DrawDepth { get; private protected set; }

        /// <summary>
        /// Called once at start-up; leaves sorted drawing off.
        /// </summary>
        public static void Initialise()
        {
            sortedDrawing = false;
        }

        /// <summary>
        /// Called after SpriteBatch.Begin(SpriteSortMode.BackToFront, ...): until
        /// EndSortedDrawing, every sprite draws at the depth of its SortLevel.
        /// </summary>
        public static void StartSortedDrawing()
        {
            sortedDrawing = true;
        }

        /// <summary>
        /// Called before SpriteBatch.End(); later draws use depth 0 again.
        /// </summary>
        public static void EndSortedDrawing()
        {
            sortedDrawing = false;
        }

        /// <summary>
        /// The BackToFront layer depth (0 = front, 1 = back) for a sort level. Each level owns a
        /// band of its own, so any sprite of a lower level is in front of every sprite of a
        /// higher one. In its band a depth-sorted sprite is placed by Y, and one without depth
        /// sorting sits at the back, behind the depth-sorted sprites of its level. The bands keep
        /// a margin at both ends, so a second pass drawn 1e-7 in front stays inside the band.
        /// </summary>
        internal static float LayerDepth(int sortLevel, bool depthSort, float y)
        {
            int level = MathHelper.Clamp(sortLevel, 0, LevelCount - 1);
            float bandStart = level * LevelBand;
            if (!depthSort)
            {
                return bandStart + LevelBand * 0.95f;
            }
            float down = MathHelper.Clamp((y + DepthSortRange) / (2f * DepthSortRange), 0f, 1f);
            return bandStart + LevelBand * (0.05f + 0.85f * (1f - down));
        }

        /// <summary>
        /// The depth for a draw now: from SortLevel while sorted drawing is on, otherwise 0.
        /// </summary>
        private protected float NextDrawDepth()
        {
            DrawDepth = sortedDrawing ? LayerDepth(SortLevel, DepthSort, Position.Y) : 0f;
            return DrawDepth;
        }
    }
}
