using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// How an animation steps through its frames. Every animation in the game plays its frames
    /// in the order they are listed, so there is one way.
    /// </summary>
    public enum XNAnimationFrameDirection
    {
        Forward
    }

    /// <summary>
    /// A sequence of cells on a sprite sheet of equal-sized cells, numbered row-major from the
    /// top-left, with its timing, loop flag, origin and mirroring.
    /// </summary>
    public class XNAnimation
    {
        private readonly List<int> cells = new List<int>();

        /// <summary>
        /// Seconds each frame is shown; may be changed while the animation runs.
        /// </summary>
        public float FrameTime;

        /// <summary>
        /// Draw origin inside a frame, in unscaled pixels; the frame centre after Initialise.
        /// </summary>
        public Vector2 FrameOrigin;

        public SpriteEffects SpriteEffect;

        /// <summary>
        /// No sheet and no frames until Initialise.
        /// </summary>
        public XNAnimation()
        {
        }

        public XNAnimation(Texture2D texture, Vector2 frameSize, string frames, float frameTime, XNAnimationFrameDirection direction, bool loop = true)
        {
            Initialise(texture, frameSize, frames, frameTime, direction, loop);
        }

        /// <summary>
        /// The sheet the frames are cut from; null until one is given.
        /// </summary>
        public Texture2D Texture { get; private set; }

        public int FrameCount
        {
            get { return cells.Count; }
        }

        internal Vector2 FrameSize { get; private set; }

        internal bool Loop { get; private set; }

        /// <summary>
        /// Sets the sheet and frames. frames is either a comma list of cell indices ("0, 1, 2"),
        /// or anything else - a name such as "Side", a resolved string token, or empty - which
        /// means every cell of the sheet in order: names are not looked up anywhere. The sheet
        /// may be null (no frames yet; FrameSize still sizes the sprite). FrameOrigin goes back
        /// to the frame centre; SpriteEffect is kept, as callers set a flip before re-binding.
        /// </summary>
        public void Initialise(Texture2D texture, Vector2 frameSize, string frames, float frameTime, XNAnimationFrameDirection direction, bool loop = true)
        {
            Texture = texture;
            FrameSize = frameSize;
            FrameTime = frameTime;
            Loop = loop;
            FrameOrigin = frameSize / 2f;

            cells.Clear();
            if (!ParseCellList(frames, cells) && texture != null)
            {
                int cellCount = Columns * Rows;
                for (int i = 0; i < cellCount; i++)
                {
                    cells.Add(i);
                }
            }
        }

        private int Columns
        {
            get { return FrameSize.X >= 1f ? System.Math.Max(1, (int)(Texture.Width / FrameSize.X)) : 1; }
        }

        private int Rows
        {
            get { return FrameSize.Y >= 1f ? System.Math.Max(1, (int)(Texture.Height / FrameSize.Y)) : 1; }
        }

        /// <summary>
        /// The sheet rectangle of a frame, which is clamped into range.
        /// </summary>
        internal Rectangle FrameRectangle(int frame)
        {
            int cell = cells[MathHelper.Clamp(frame, 0, cells.Count - 1)];
            int columns = Columns;
            return new Rectangle((cell % columns) * (int)FrameSize.X, (cell / columns) * (int)FrameSize.Y, (int)FrameSize.X, (int)FrameSize.Y);
        }

        /// <summary>
        /// Reads "0, 1, 2" into cell indices. Fails (leaving the list empty) on anything that is
        /// not a list of non-negative integers, e.g. a name or a negative string token.
        /// </summary>
        private static bool ParseCellList(string frames, List<int> result)
        {
            if (string.IsNullOrWhiteSpace(frames))
            {
                return false;
            }
            foreach (string part in frames.Split(','))
            {
                int cell;
                if (!int.TryParse(part.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out cell))
                {
                    result.Clear();
                    return false;
                }
                result.Add(cell);
            }
            return true;
        }
    }
}
