using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// One line of a menu. It draws itself in the XNTextE font with its screen's SpriteBatch,
    /// inside the batch the menu screen has begun, and pulses gently while selected.
    /// </summary>
    internal class MenuEntry
    {
        private readonly string text;
        private readonly XNScreen screen;

        /// <summary>
        /// 0 to 1: how far the selection pulse has faded in.
        /// </summary>
        private float selectionFade;

        public MenuEntry(string text, XNScreen screen)
        {
            this.text = text;
            this.screen = screen;
        }

        /// <summary>
        /// Layout-space top of the text, at its left end, middle or right end as Alignment says,
        /// the same anchor as XNTextE's, so value texts set at an entry's Y line up with it.
        /// </summary>
        public Vector2 Position { get; set; }

        public Vector2 Scale { get; set; } = Vector2.One;

        /// <summary>
        /// Set by the menu screen each frame to tell the selected entry apart; faded with the
        /// screen's transition when drawn.
        /// </summary>
        public Color Colour { get; set; } = Color.White;

        public XNTextAlignment Alignment { get; set; } = XNTextAlignment.Center;

        /// <summary>
        /// Raised when the entry is chosen.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Raised when the entry becomes the highlighted one.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Focus;

        /// <summary>
        /// The layout-space box of the text at its scale, without the selection pulse, for mouse
        /// hit tests.
        /// </summary>
        public RectangleF BoundingRectangle
        {
            get
            {
                Vector2 size = Size() * Scale;
                return new RectangleF(Position.X - XNTextE.AlignmentFactor(Alignment) * size.X, Position.Y, size.X, size.Y);
            }
        }

        public float GetHeight()
        {
            return Size().Y * Scale.Y;
        }

        public void OnSelectEntry(PlayerIndex playerIndex)
        {
            Selected?.Invoke(this, new PlayerIndexEventArgs(playerIndex));
        }

        public void OnHighlight()
        {
            Focus?.Invoke(this, new PlayerIndexEventArgs(screen.ControllingPlayer ?? PlayerIndex.One));
        }

        /// <summary>
        /// Fades the selection pulse in or out over a quarter of a second.
        /// </summary>
        public void Update(XNScreen screen, bool isSelected, GameTime gameTime)
        {
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4f;
            selectionFade = isSelected
                ? Math.Min(selectionFade + fadeSpeed, 1f)
                : Math.Max(selectionFade - fadeSpeed, 0f);
        }

        public void Draw(bool isSelected, GameTime gameTime)
        {
            float pulsate = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) + 1f;
            float pulse = 1f + pulsate * 0.05f * selectionFade;
            Color colour = Colour * (screen.TransitionAlpha / 255f);

            // Drawn about the middle of its left, centre or right edge, so the pulse grows evenly
            // up and down while the unpulsed text keeps its top at Position.
            Vector2 size = Size();
            Vector2 origin = new Vector2(XNTextE.AlignmentFactor(Alignment) * size.X, size.Y / 2f);
            Vector2 position = Position + new Vector2(0f, origin.Y * Scale.Y);

            screen.ScreenManager.SpriteBatch.DrawString(XNTextE.Font, text, position, colour, 0f,
                origin, Scale * pulse, SpriteEffects.None, 0f);
        }

        private Vector2 Size()
        {
            return XNTextE.Font.MeasureString(text);
        }
    }
}
