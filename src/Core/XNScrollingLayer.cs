using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// A backdrop of sprites laid end to end along one axis and scrolled across the viewport. With
    /// wrapping, a sprite that has left the viewport is moved behind the last one, so two copies of
    /// one texture scroll forever.
    /// </summary>
    public class XNScrollingLayer
    {
        /// <summary>The way the sprites move on screen.</summary>
        public enum ScrollDirection
        {
            Up,
            Down,
            Left,
            Right
        }

        /// <summary>
        /// Tints every sprite of the layer on top of its own colour.
        /// </summary>
        public Color Colour;

        private readonly Viewport viewport;
        private readonly List<XNSprite> sprites;
        private readonly List<float> lineStarts;
        private ScrollDirection direction;
        private bool wrap;
        private float lineLength;
        private float offset;
        private float scrolled;

        /// <summary>
        /// Copies the viewport: the layer covers its width and height.
        /// </summary>
        public XNScrollingLayer(Viewport viewport)
        {
            this.viewport = viewport;
            sprites = new List<XNSprite>();
            lineStarts = new List<float>();
            Colour = Color.White;
        }

        public void AddSprite(XNSprite sprite)
        {
            AddSprite(sprite, false, false);
        }

        /// <summary>
        /// Mirrored copies make the seam between neighbours match for textures that do not tile.
        /// Sprites are added before Initialise, which lays them out.
        /// </summary>
        public void AddSprite(XNSprite sprite, bool flipHorizontally, bool flipVertically)
        {
            SpriteEffects effects = SpriteEffects.None;
            if (flipHorizontally)
            {
                effects |= SpriteEffects.FlipHorizontally;
            }
            if (flipVertically)
            {
                effects |= SpriteEffects.FlipVertically;
            }
            sprite.SpriteEffect = effects;
            sprites.Add(sprite);
        }

        /// <summary>
        /// Lays the sprites end to end from the viewport edge they scroll away from, each one
        /// following the one before, centred across the scroll axis.
        /// </summary>
        public void Initialise(ScrollDirection direction, bool wrap)
        {
            this.direction = direction;
            this.wrap = wrap;
            offset = 0f;
            scrolled = 0f;
            lineLength = 0f;
            lineStarts.Clear();
            foreach (XNSprite sprite in sprites)
            {
                lineStarts.Add(lineLength);
                lineLength += Length(sprite);
            }
            PlaceSprites();
        }

        /// <summary>
        /// Scrolls by speed pixels per second. A non-negative limit stops the layer once it has
        /// moved that many pixels in all; every caller passes -1, scrolling without end.
        /// </summary>
        public void Update(GameTime gameTime, float speed, float limit)
        {
            float step = speed * (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (limit >= 0f)
            {
                step = MathHelper.Min(step, limit - scrolled);
                if (step <= 0f)
                {
                    return;
                }
            }
            scrolled += step;
            offset += step;
            if (wrap && lineLength > 0f)
            {
                // Kept within one line length, so positions are recomputed from it each frame and
                // never drift apart into a visible seam.
                offset %= lineLength;
            }
            PlaceSprites();
        }

        private float Length(XNSprite sprite)
        {
            bool horizontal = direction == ScrollDirection.Left || direction == ScrollDirection.Right;
            return horizontal ? sprite.Width : sprite.Height;
        }

        /// <summary>
        /// Each sprite's near edge lies its line start minus the offset past the edge it leaves
        /// through; with wrapping, one that has fully left goes round to the back of the line.
        /// </summary>
        private void PlaceSprites()
        {
            for (int i = 0; i < sprites.Count; i++)
            {
                XNSprite sprite = sprites[i];
                float length = Length(sprite);
                float near = lineStarts[i] - offset;
                if (wrap && near + length <= 0f)
                {
                    near += lineLength;
                }
                float centre = near + length / 2f;
                switch (direction)
                {
                    case ScrollDirection.Left:
                        sprite.Position = new Vector2(centre, viewport.Height / 2f);
                        break;
                    case ScrollDirection.Right:
                        sprite.Position = new Vector2(viewport.Width - centre, viewport.Height / 2f);
                        break;
                    case ScrollDirection.Up:
                        sprite.Position = new Vector2(viewport.Width / 2f, centre);
                        break;
                    case ScrollDirection.Down:
                        sprite.Position = new Vector2(viewport.Width / 2f, viewport.Height - centre);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws into the caller's begun batch, each sprite tinted by its own colour times Colour.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            Vector4 tint = Colour.ToVector4();
            foreach (XNSprite sprite in sprites)
            {
                Color own = sprite.Colour;
                sprite.Colour = new Color(own.ToVector4() * tint);
                sprite.Draw(spriteBatch);
                sprite.Colour = own;
            }
        }
    }
}
