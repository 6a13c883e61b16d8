using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// Which point of a text its Position is: the left end, the middle or the right end of the
    /// top edge.
    /// </summary>
    public enum XNTextAlignment
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// A text that draws itself with the shared game font. Position is the top of the text, at
    /// its left end, middle or right end as Alignment says; the text rotates and scales about
    /// that point.
    /// </summary>
    public class XNTextE
    {
        /// <summary>
        /// The text to draw; measured afresh on each use, so changing it moves BoundingRectangle.
        /// </summary>
        public string Text = string.Empty;

        public Vector2 Position;

        public Vector2 Scale = Vector2.One;

        /// <summary>
        /// Radians, about Position.
        /// </summary>
        public float Rotation;

        public Color Colour = Color.White;

        /// <summary>
        /// Size for inline controller-button glyphs. The game ships no glyph images, so button
        /// names in a text are drawn as plain text and this setting is only kept.
        /// </summary>
        public float ButtonScale = 1f;

        private XNTextAlignment alignment;

        public XNTextE()
        {
        }

        // Without an alignment a text is centred on its position, as its callers place it.
        public XNTextE(string text)
            : this(text, Vector2.Zero, Vector2.One, Color.White, XNTextAlignment.Center)
        {
        }

        public XNTextE(string text, Vector2 position)
            : this(text, position, Vector2.One, Color.White, XNTextAlignment.Center)
        {
        }

        public XNTextE(string text, Vector2 position, Color colour)
            : this(text, position, Vector2.One, colour, XNTextAlignment.Center)
        {
        }

        public XNTextE(string text, Vector2 position, XNTextAlignment alignment)
            : this(text, position, Vector2.One, Color.White, alignment)
        {
        }

        public XNTextE(string text, Vector2 position, Vector2 scale, Color colour)
            : this(text, position, scale, colour, XNTextAlignment.Center)
        {
        }

        public XNTextE(string text, Vector2 position, Color colour, XNTextAlignment alignment)
            : this(text, position, Vector2.One, colour, alignment)
        {
        }

        public XNTextE(string text, Vector2 position, Vector2 scale, Color colour, XNTextAlignment alignment)
        {
            Initialise(text, position, 0f, scale, colour, alignment);
        }

        /// <summary>
        /// The game font, loaded by Initialise(ContentManager) and shared by every text and menu
        /// entry.
        /// </summary>
        public static SpriteFont Font { get; private set; }

        /// <summary>
        /// Loads the shared font once at start-up; texts can be built before, but not measured
        /// or drawn.
        /// </summary>
        public static void Initialise(ContentManager content)
        {
            Font = content.Load<SpriteFont>("Fonts/Text");
        }

        /// <summary>
        /// Sets every property at once, for texts that are reused.
        /// </summary>
        public void Initialise(string text, Vector2 position, float rotation, Vector2 scale, Color colour, XNTextAlignment alignment)
        {
            Text = text;
            Position = position;
            Rotation = rotation;
            Scale = scale;
            Colour = colour;
            this.alignment = alignment;
        }

        /// <summary>
        /// The unrotated box the text covers, in the space it is drawn in.
        /// </summary>
        public RectangleF BoundingRectangle
        {
            get
            {
                Vector2 size = Measure() * Scale;
                return new RectangleF(Position.X - AlignmentFactor(alignment) * size.X, Position.Y, size.X, size.Y);
            }
        }

        /// <summary>
        /// Draws into a batch the caller has begun, at depth 0 (in front in a sorted batch).
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }
            Vector2 origin = new Vector2(AlignmentFactor(alignment) * Measure().X, 0f);
            spriteBatch.DrawString(Font, Text, Position, Colour, Rotation, origin, Scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// The share of the width left of Position; menu entries place their text the same way.
        /// </summary>
        internal static float AlignmentFactor(XNTextAlignment alignment)
        {
            switch (alignment)
            {
                case XNTextAlignment.Center:
                    return 0.5f;
                case XNTextAlignment.Right:
                    return 1f;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Unscaled size of Text in the font.
        /// </summary>
        private Vector2 Measure()
        {
            if (string.IsNullOrEmpty(Text))
            {
                return Vector2.Zero;
            }
            if (Font == null)
            {
                throw new InvalidOperationException("XNTextE.Initialise(ContentManager) must load the font before a text is measured or drawn.");
            }
            return Font.MeasureString(Text);
        }
    }
}
