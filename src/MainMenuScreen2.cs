/*
 * Runs the title menu for its screen manager. Initialise builds the three entries, the prompt and
 * the camera, and it stops the music. LoadContent then loads the textures, sounds, pools and the
 * positions that depend on the safe area. Each Update scrolls the background, flips the title up
 * from below over half a second, and, after Start Game, plays a quarter-second white flash with
 * screen shake. A 0.2 s countdown follows before the loading screen opens the game. Input is
 * ignored while the title is flipping or after a selection. Draw uses up to three sprite batches:
 * the scene with the camera, the menu entries, and the flash overlay.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

sealed class MainMenuScreen2 : MenuScreen
{
    /// <summary>
    /// Two copies of the background texture are added to this layer, which then scrolls right and
    /// repeats.
    /// </summary>
    XNScrollingLayer background;

    
    XNSprite title;
    XNSprite volumeAdjustmentIndicator;
    /// <summary>
    /// Only the up indicator is drawn while the menu is idle, and only the down indicator is drawn
    /// after a selection.
    /// </summary>
    XNSprite volumeUpIndicator, volumeDownIndicator;
    XNTextE header, footer;

    /// <summary>
    /// A pool of sprites in the indicators for volume level increase/decrease.
    /// </summary>
    XNPool<XNAnimatedSprite> volumeAdjustUpSprites, volumeAdjustDownSprites;

    TimeSpan lastMusicDuration;

    Texture2D burstTexture;

    /// <summary>
    /// Holds 100 Spark sprites. Only the active nodes are drawn, and only while this screen is
    /// alone on the stack.
    /// </summary>
    XNPool<Spark> burstSprites;

    /// <summary>
    /// Set in Initialise. It stays true until transitionTimer reaches 1, and until then input, the
    /// prompt and the menu entries are held back.
    /// </summary>
    bool flipping;
    bool doFlashing;
    /// <summary>
    /// Time since the flash began. Dividing it by 0.25 s gives how far the flash has faded.
    /// </summary>
    TimeSpan flashTime;

    /// <summary>
    /// Shake strength in pixels. It starts at 10 on select and falls to 0 along with the flash.
    /// </summary>
    float screenShake;
    bool selected;
    Color selectColour;

    /// <summary>
    /// Progress of the title flip, from 0 to 1. Its value of exactly 0 on the first update is also
    /// what triggers the flip sound.
    /// </summary>
    float transitionTimer;

    bool shaking;

    /// <summary>
    /// Set to 0.2 s on select. It only counts down after the flash has finished, so the game starts
    /// about 0.45 s after the press.
    /// </summary>
    TimeSpan transitionToGameTime;
    PlayerIndex playerIndex;

    XNCamera2D camera;

    Texture2D controlInfoTexture;
    Texture2D overlayTexture;

    bool exitFade;
    TimeSpan exitToMenuTime;
    float exitMusicVolume;
    float exitMusicDuration;
    float exitFadeAmount;

    Vector2 titleStartPos;
    Vector2 titleEndPos;
    Vector2 volumeIndicatorStart;
    Vector2 volumeIndicatorEnd;
    Vector2 volumeUpStartPos;
    Vector2 volumeDownStartPos;

    SoundEffect menuFlip;
    SoundEffect menuConfirm;
    SoundEffect menuSelect;
    SoundEffect menuSend;

    public MainMenuScreen2()
        : base(string.Empty)
    {
        // With zero transition times, the screen appears and leaves at once. The title flip
        // provides its entrance instead.
        TransitionOnTime = TimeSpan.Zero;
        TransitionOffTime = TimeSpan.Zero;
    }

    public override void Initialise()
    {
        // The prompt text is chosen once, from the preferred input type at the time Initialise
        // runs.
        header = new XNTextE(XNInput.PreferredInputType == InputType.KeyboardAndMouse ? "Press SPACE / ENTER" : "Press A", new Vector2(0f), new Vector2(0.7f), Color.White);
        footer = new XNTextE("v1.4", new Vector2(0f), new Vector2(0.5f), Color.Gray, XNTextAlignment.Center);

        // The entries are stacked from 30 units below the centre of the safe area.
        SetEntriesPosition(new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 30));

        MenuEntry startButton = new MenuEntry("Start Game", this);
        MenuEntry leaderboardButton = new MenuEntry("Leaderboards", this);
        MenuEntry exitButton = new MenuEntry("Exit", this);

        // Start Game is drawn at full size, while the other two entries are reduced to 0.7.
        startButton.Scale = new Vector2(1f);
        leaderboardButton.Scale = new Vector2(0.7f);
        exitButton.Scale = new Vector2(0.7f);

        startButton.Selected += new EventHandler<PlayerIndexEventArgs>(startButton_Selected);
        leaderboardButton.Selected += new EventHandler<PlayerIndexEventArgs>(leaderboardButton_Selected);
        exitButton.Selected += new EventHandler<PlayerIndexEventArgs>(exitButton_Selected);

        AddEntry(startButton);
        AddEntry(leaderboardButton);
        AddEntry(exitButton);

        header.Position = new Vector2(ScreenManager.SafeArea.Right - 200, ScreenManager.SafeArea.Bottom - 70);
        footer.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Bottom - 15);

        camera = new XNCamera2D(ScreenManager.Viewport);

        // The camera looks at (640, 360), the centre of a 1280×720 view, which is the size of the
        // flash overlay below.
        camera.Position = new Vector2(640, 360);

        //set initial transition stuff.
        flipping = true;
        exitMusicVolume = 0f;
        exitFadeAmount = 0f;
        exitMusicDuration = 0f;

        //stop music.
        XNMusic.Instance.Stop(true);

        ScreenManager.CursorVisible = true;
        // base.Initialise runs only after the entries have been added.
        base.Initialise();
    }

    public override void LoadContent()
    {
        ContentManager content = ScreenManager.Game.Content;

        background = new XNScrollingLayer(ScreenManager.Viewport);
        background.AddSprite(new XNSprite(content.Load<Texture2D>("Images/GUI/MenuBackground"), Vector2.Zero, 0f, Vector2.One, Color.SkyBlue), false, false);
        background.AddSprite(new XNSprite(content.Load<Texture2D>("Images/GUI/MenuBackground"), Vector2.Zero, 0f, Vector2.One, Color.SkyBlue), false, false);
        background.Initialise(XNScrollingLayer.ScrollDirection.Right, true);

        // The title starts 500 units below the centre and is moved to 160 below the top of the
        // safe area by the flip.
        titleStartPos = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 500);
        volumeIndicatorStart = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);

        title = new XNSprite(content.Load<Texture2D>("Images/GUI/DdLogoMenu"), titleStartPos);

        volumeIndicatorEnd = new Vector2(ScreenManager.SafeArea.Center.X, -150);
        titleEndPos = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Top + 160);

        volumeAdjustmentIndicator = new XNSprite(content.Load<Texture2D>("Images/GUI/Volume"));
        volumeAdjustmentIndicator.Position = volumeIndicatorEnd;

        volumeUpIndicator = new XNSprite(content.Load<Texture2D>("Images/GUI/ArrowUp"));
        volumeDownIndicator = new XNSprite(content.Load<Texture2D>("Images/GUI/ArrowDown"));

        volumeUpStartPos = new Vector2(-700, 550);
        volumeDownStartPos = new Vector2(200, 550);

        volumeUpIndicator.Position = volumeUpStartPos;
        volumeDownIndicator.Position = volumeDownStartPos;

        volumeUpIndicator.Scale = new Vector2(8f);
        volumeDownIndicator.Scale = new Vector2(8f);

        volumeAdjustUpSprites = new XNPool<XNAnimatedSprite>(15);
        volumeAdjustDownSprites = new XNPool<XNAnimatedSprite>(15);

        foreach (XNPool<XNAnimatedSprite>.Node node in volumeAdjustUpSprites.AllNodes)
        {
            // Every pooled sprite gets its animation up front, so an item taken from the pool
            // needs no further loading.
            node.Item.CurrentAnimation.Initialise(
                content.Load<Texture2D>("Images/GUI/NoteAnimationUp"),
                new Vector2(34, 31),
                "default",
                0.1f,
                XNAnimationFrameDirection.Forward);
            node.Item.Colour = Color.SkyBlue;
        }

        foreach (XNPool<XNAnimatedSprite>.Node node in volumeAdjustDownSprites.AllNodes)
        {
            node.Item.CurrentAnimation.Initialise(
                content.Load<Texture2D>("Images/GUI/NoteAnimationDown"),
                new Vector2(44, 37),
                "default",
                0.1f,
                XNAnimationFrameDirection.Forward);
            node.Item.Colour = Color.SkyBlue;
        }

        burstTexture = content.Load<Texture2D>("Images/Effects/Burst");

        burstSprites = new XNPool<Spark>(100);

        // The controls guide texture is chosen by the preferred input type at load time.
        controlInfoTexture = content.Load<Texture2D>(XNInput.PreferredInputType == InputType.KeyboardAndMouse ? "Images/GUI/ControlsGuideKeyboardAndMouse" : "Images/GUI/ControlsGuideController");
        overlayTexture = content.Load<Texture2D>("Images/Effects/GradientScreenOverlay");

        menuFlip = content.Load<SoundEffect>("Sounds/MenuFlip");
        menuConfirm = content.Load<SoundEffect>("Sounds/ESCoins");
        menuSelect = content.Load<SoundEffect>("Sounds/PingALing");
        menuSend = content.Load<SoundEffect>("Sounds/MenuSend");

        base.LoadContent();
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        background.Update(gameTime, 50f, -1f);

        if (flipping)
        {
            // The title flips up from below the screen into place over half a second, easing in
            // and out; the entries and the prompt appear once it has landed.
            if (transitionTimer == 0f)
            {
                XNSound.Play(menuFlip);
            }
            // Dividing by 0.5 makes the flip last half a second. At 60 fps each update adds about
            // 0.033, and Min stops the value at 1.
            transitionTimer = MathHelper.Min(transitionTimer + (float)gameTime.ElapsedGameTime.TotalSeconds / 0.5f, 1f);
            // SmoothStep eases the movement. For example, at timer 0.5 the title is exactly
            // halfway, and at 0.25 it has covered only about 16% of the way.
            title.Position = Vector2.Lerp(titleStartPos, titleEndPos, MathHelper.SmoothStep(0f, 1f, transitionTimer));
            if (transitionTimer >= 1f)
            {
                flipping = false;
            }
        }

        if (selected)
        {
            // The flash fades from white to clear in a quarter of a second and the shake dies
            // down with it.
            if (doFlashing)
            {
                flashTime += gameTime.ElapsedGameTime;
                // Trace: at 0.125 s the flash is 0.5, which gives half-white and a shake of 5. At
                // 0.25 s it reaches 0, which ends both the flashing and the shaking.
                float flash = MathHelper.Clamp(1f - (float)(flashTime.TotalSeconds / 0.25), 0f, 1f);
                selectColour = Color.White * flash;
                screenShake = 10 * flash;
                doFlashing = flash > 0f;
                shaking = doFlashing;
            }
            else if (transitionToGameTime > TimeSpan.Zero)
            {
                transitionToGameTime -= gameTime.ElapsedGameTime;
                // The music was stopped and the cursor hidden on select, so the send sound plays
                // over silence.
                if (transitionToGameTime <= TimeSpan.Zero)
                {
                    XNSound.Play(menuSend);
                    // The second menu is the timed mode's: its leaderboard entry shows the board the
                    // time-attack result uploads to, and that board leads back here.
                    TypedTextLoadingScreen.TransitionTo(ScreenManager, playerIndex, new XNScreen[] { new GameScreen(true) });
                }
            }
        }
    }

    void startButton_Selected(object sender, PlayerIndexEventArgs e)
    {
        // The player index is kept so the loading screen transition is made for the same player
        // once the countdown ends.
        playerIndex = e.GetPlayerIndex();
        selected = true;
        shaking = true;

        transitionToGameTime = TimeSpan.FromSeconds(0.2);

        screenShake = 10;

        selectColour = Color.White;
        doFlashing = true;

        XNSound.Play(menuSelect);

        XNMusic.Instance.Stop(true);

        //remove mouse.
        ScreenManager.CursorVisible = false;
    }

    void leaderboardButton_Selected(object sender, PlayerIndexEventArgs e)
    {
        // The leaderboard and exit prompt screens are added on top of this one. While they are
        // present, the screen count is above 1 and Draw hides most of this screen.
        ScreenManager.AddScreen(new LeaderboardScreen(), e.GetPlayerIndex());
    }

    void exitButton_Selected(object sender, PlayerIndexEventArgs e)
    {
        ScreenManager.AddScreen(new PressPromptScreen(), e.GetPlayerIndex());
    }

    protected override void CancelMenu()
    {
        // Reopens the other main menu through the loading screen, using whatever playerIndex was
        // last stored.
        TypedTextLoadingScreen.TransitionTo(ScreenManager, playerIndex, new XNScreen[] { new MainMenuScreen() });
    }

    public override void HandleInput()
    {
        if (!selected && !flipping)
        {
            // Base menu input, meaning entry navigation and selection, runs only while the menu is
            // idle.
            base.HandleInput();
            if (XNInput.PreferredInputType == InputType.KeyboardAndMouse)
            {
                if (XNInput.IsNewMouseButtonPress(MouseButton.Left))
                {
                    Vector2 mousePos = XNInput.GetMousePosition();
                    // With keyboard and mouse, clicking the prompt text in the corner also calls
                    // CancelMenu.
                    if (XNMath.PointInRectangle(mousePos, header.BoundingRectangle))
                    {
                        CancelMenu();
                    }
                }
            }
        }
    }

    public override void Draw(GameTime gameTime)
    {
        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

        if (shaking)
        {
            // A new random translation is made each frame and applied after the scale and camera
            // matrices, so the whole scene jolts.
            Matrix shakeOffset = Matrix.CreateTranslation(new Vector3((float)(XNMath.Random.NextDouble() * screenShake * 2) - 5, (float)(XNMath.Random.NextDouble() * screenShake * 2) - 5, 0f));

            // Immediate sort mode draws in call order, so the background, title, indicators,
            // prompt and bursts are layered in the order they are drawn below.
            spriteBatch.Begin(
                SpriteSortMode.Immediate,
                BlendState.AlphaBlend,
                SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone, null,
                ScreenManager.ScaleMatrix * camera.GetTransformation() * shakeOffset);
        }
        else
        {
            spriteBatch.Begin(
                SpriteSortMode.Immediate,
                BlendState.AlphaBlend,
                SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone, null,
                ScreenManager.ScaleMatrix * camera.GetTransformation());
        }

        background.Draw(spriteBatch);

        title.Draw(spriteBatch);

        // Only when this screen is alone on the stack are the particles, indicators, prompt and
        // bursts drawn. Otherwise only the background and title show under the other screen.
        if (ScreenManager.GetScreens().Length == 1)
        {

            //draw particles.
            foreach (XNPool<XNAnimatedSprite>.Node node in volumeAdjustUpSprites.ActiveNodes)
            {
                node.Item.Draw(gameTime.ElapsedGameTime, spriteBatch);
            }
            foreach (XNPool<XNAnimatedSprite>.Node node in volumeAdjustDownSprites.ActiveNodes)
            {
                node.Item.Draw(gameTime.ElapsedGameTime, spriteBatch);
            }
        }

        //draw other stuff.
        if (!selected)
        {
            if (ScreenManager.GetScreens().Length == 1)
            {
                //draw indicator and up/down arrows.
                volumeUpIndicator.Draw(spriteBatch);
                volumeAdjustmentIndicator.Draw(spriteBatch);

                //draw headers and footers.
                if (!flipping)
                {
                    header.Draw(spriteBatch);
                    footer.Draw(spriteBatch);
                }
            }
        }
        else
        {
            volumeDownIndicator.Draw(spriteBatch);
        }

        //draw bursts...
        if (ScreenManager.GetScreens().Length == 1)
        {
            foreach (XNPool<Spark>.Node node in burstSprites.ActiveNodes)
            {
                node.Item.Draw(spriteBatch);
            }
        }

        spriteBatch.End();

        //--- SECOND BATCH! ---
        if (!selected && !flipping)
        {
            if (ScreenManager.GetScreens().Length == 1)
            {
                // The menu entries are drawn by the base class in a batch of their own, outside
                // the shaken camera batch, so they do not jolt.
                base.Draw(gameTime);
            }
        }

        if (doFlashing)
        {
            // The flash uses only the scale matrix, so the overlay covers the 1280×720 view
            // whatever the camera or shake is doing.
            spriteBatch.Begin(
                SpriteSortMode.Immediate,
                BlendState.AlphaBlend,
                SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone, null,
                ScreenManager.ScaleMatrix);

            // selectColour is white multiplied by the flash amount, so the gradient overlay fades
            // out as the flash ends.
            spriteBatch.Draw(overlayTexture, new Rectangle(0, 0, 1280, 720), selectColour);

            spriteBatch.End();
        }
    }

    /// <summary>
    /// Sprite type pooled in burstSprites. The pool's active nodes are drawn as bursts on top of
    /// the scene.
    /// </summary>
    sealed class Spark : XNSprite
    {
        Vector2 velocity;
        float lifetime;
        public bool IsActive;
    }
}
