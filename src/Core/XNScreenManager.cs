using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// Owns the stack of screens: updates them top-down (the top-most one that is on or coming on
    /// gets the input), draws them bottom-up, and maps the fixed layout rectangle the screens draw
    /// in onto the real back buffer.
    /// </summary>
    public class XNScreenManager : DrawableGameComponent
    {
        private readonly GraphicsDeviceManager graphics;
        private readonly List<XNScreen> screens = new List<XNScreen>();
        private readonly List<XNScreen> screensToUpdate = new List<XNScreen>();
        private Texture2D blankTexture;

        public XNScreenManager(Game game, GraphicsDeviceManager graphics)
            : base(game)
        {
            this.graphics = graphics;
        }

        /// <summary>
        /// The layout rectangle every screen draws in, whatever the window size.
        /// </summary>
        public Rectangle SafeArea { get; private set; }

        public SpriteBatch SpriteBatch { get; private set; }

        /// <summary>
        /// Menu fonts, keyed by the file name (without extension) of each .ttf in the content's
        /// Fonts folder.
        /// </summary>
        public Dictionary<string, SpriteFont> Fonts { get; } = new Dictionary<string, SpriteFont>();

        /// <summary>
        /// The layout-space viewport, for cameras and for render targets of the layout's size.
        /// </summary>
        public Viewport Viewport
        {
            get { return new Viewport(SafeArea); }
        }

        /// <summary>
        /// The whole back buffer, restored after drawing into render targets.
        /// </summary>
        public Viewport ActualViewport
        {
            get
            {
                PresentationParameters pp = GraphicsDevice.PresentationParameters;
                return new Viewport(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
            }
        }

        /// <summary>
        /// Maps layout space onto the back buffer: scaled evenly to fit and centred, so a window
        /// of another shape gets black bars instead of stretched sprites.
        /// </summary>
        public Matrix ScaleMatrix
        {
            get
            {
                PresentationParameters pp = GraphicsDevice.PresentationParameters;
                float scale = Math.Min(pp.BackBufferWidth / (float)SafeArea.Width, pp.BackBufferHeight / (float)SafeArea.Height);
                return Matrix.CreateTranslation(-SafeArea.X, -SafeArea.Y, 0f) *
                       Matrix.CreateScale(scale, scale, 1f) *
                       Matrix.CreateTranslation((pp.BackBufferWidth - SafeArea.Width * scale) / 2f,
                                                (pp.BackBufferHeight - SafeArea.Height * scale) / 2f, 0f);
            }
        }

        public bool CursorVisible
        {
            get { return Game.IsMouseVisible; }
            set { Game.IsMouseVisible = value; }
        }

        /// <summary>
        /// Sets the layout rectangle. Called before the window exists, it also makes the window
        /// open at the layout's size, so layout pixels start out one to one.
        /// </summary>
        public void SetSafeArea(Rectangle area)
        {
            SafeArea = area;
            graphics.PreferredBackBufferWidth = area.Width;
            graphics.PreferredBackBufferHeight = area.Height;
        }

        /// <summary>
        /// Sizes the back buffer and switches full screen on or off at once. The layout keeps its
        /// size: ScaleMatrix fits it to the new back buffer, so no screen needs laying out again.
        /// </summary>
        public void SetResolution(Point resolution, bool fullScreen)
        {
            graphics.PreferredBackBufferWidth = resolution.X;
            graphics.PreferredBackBufferHeight = resolution.Y;
            graphics.IsFullScreen = fullScreen;
            graphics.ApplyChanges();
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);

            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData(new[] { Color.White });

            // The content manager bakes each .ttf into a SpriteFont when it is loaded.
            string folder = Path.Combine(AppContext.BaseDirectory, Game.Content.RootDirectory, "Fonts");
            EnumerationOptions options = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive };
            foreach (string file in Directory.GetFiles(folder, "*.ttf", options))
            {
                string key = Path.GetFileNameWithoutExtension(file);
                Fonts[key] = Game.Content.Load<SpriteFont>("Fonts/" + key);
            }
        }

        protected override void UnloadContent()
        {
            foreach (XNScreen screen in screens)
            {
                screen.UnloadContent();
            }
            blankTexture.Dispose();
            SpriteBatch.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            XNInput.Update(gameTime, ScaleMatrix);

            // A copy, because screens add and remove screens while they update.
            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                XNScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == XNScreenState.TransitionOn || screen.ScreenState == XNScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput();
                        otherScreenHasFocus = true;
                    }

                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (XNScreen screen in screens.ToArray())
            {
                if (screen.ScreenState != XNScreenState.Hidden)
                {
                    screen.Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// Puts the screen on top of the stack with a fresh transition, running its Initialise and
        /// LoadContent first unless they have already run.
        /// </summary>
        public void AddScreen(XNScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.StartTransitionOn();

            if (!screen.Initialised)
            {
                screen.Initialise();
            }
            if (!screen.ContentLoaded)
            {
                screen.LoadContent();
            }

            // Adding a screen that is still on the stack moves it to the top instead of doubling it.
            screens.Remove(screen);
            screens.Add(screen);
        }

        /// <summary>
        /// Takes the screen off the stack at once, without a transition.
        /// </summary>
        public void RemoveScreen(XNScreen screen)
        {
            if (!screens.Remove(screen))
            {
                return;
            }
            screensToUpdate.Remove(screen);
            screen.UnloadContent();
        }

        /// <summary>
        /// A copy of the stack, bottom first; exiting screens stay in it until they are removed.
        /// </summary>
        public XNScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Darkens the whole back buffer; alpha 0 to 255. Called outside any open batch.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            SpriteBatch.Begin();
            SpriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height),
                             Color.Black * (MathHelper.Clamp(alpha, 0, 255) / 255f));
            SpriteBatch.End();
        }
    }
}
