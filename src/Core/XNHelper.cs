using Microsoft.Xna.Framework;

namespace Core
{
    /// <summary>
    /// Small helpers for colours and strings.
    /// </summary>
    public static class XNHelper
    {
        /// <summary>
        /// A colour at a random point between the two, so tinted copies of one texture vary.
        /// </summary>
        public static Color RandomColour(Color a, Color b)
        {
            return Color.Lerp(a, b, (float)XNMath.Random.NextDouble());
        }

        /// <summary>
        /// Cuts a string to at most maxLength characters, so long names fit their column.
        /// </summary>
        public static string Truncate(this string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }
            return text.Substring(0, maxLength);
        }
    }
}
