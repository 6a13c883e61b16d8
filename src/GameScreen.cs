/*
 * Runs one play session. It owns the gameplay board and advances it each update, and it draws each
 * frame in several passes: an offscreen ground-light pass, an optional glow pass, a sorted sprite
 * pass, a multiply blend that scales the sprites by the ground and glow light, and then a
 * screen-space HUD. Other code reaches the screen through the static Instance to start shakes,
 * colour flashes, letterbox bars, hints, the time-attack countdown and a set of popups;
 * LoadContent builds those popups once, and each Show method pushes the same instance again.
 * Update advances the countdown, the board and the effect timers only while the screen is active.
 * Draw passes zero elapsed time to the board whenever another screen is on the stack. Before the
 * result screen opens, PrintBoard renders a still frame into a spare target for it.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Core;


sealed class GameScreen : XNScreen
{
    /// <summary>
    /// The constructor sets this to the most recently built GameScreen. LoadContent creates the
    /// board after that, so code reached from the board can already use Instance.
    /// </summary>
    public static GameScreen Instance;

    ContentManager content;
    Rectangle hudBounds;
    Random random = new Random((int)DateTime.Now.Ticks);
    GameTime lastGameTime;

    Texture2D greyBox;
    Texture2D redBox;
    Texture2D iconComboEmpty;
    Texture2D iconComboFull;

    XNSprite gemSprite;
    XNTextE gemAmountText;

    Texture2D[] iconAbility;
    Texture2D iconAbilityEmpty;
    Texture2D whitePixel;

    /// <summary>
    /// Drive the pulsing life box in Draw. The sign of pulseRate flips at the pulse limits.
    /// Initialise sets it to 1, so the first pulse grows.
    /// </summary>
    float pulseScale;
    float pulseRate;

    public bool ShowTokens;

    /// <summary>
    /// barsIn and barsOut choose which fade UpdateBars runs. While showBars is set, Draw draws only
    /// the black bars in place of the HUD and flash. It stays set from StartFade until a fade-out
    /// finishes.
    /// </summary>
    bool barsIn;
    bool barsOut;
    bool showBars;

    /// <summary>
    /// barHeight is the height of each bar in px, from 0 to 100. barsT is the fade's progress,
    /// which starts at 0 and ends the fade once it reaches 1.
    /// </summary>
    float barHeight;
    float barsT;

    /// <summary>
    /// While isShaking is set, Draw moves the camera by up to shakePower px on each axis.
    /// UpdateShake counts shakeTime down to zero.
    /// </summary>
    bool isShaking;
    float shakePower;
    TimeSpan shakeTime;

    /// <summary>
    /// UpdateFlash fades flashStartColour to transparent as flashT goes from 0 to 1, and stores the
    /// current colour in flashColour for Draw.
    /// </summary>
    bool showFlash = false;
    float flashT = 0f;
    Color flashStartColour;
    Color flashColour;

    GameplayScreen board;

    /// <summary>
    /// All three targets match ScreenManager.Viewport in size. groundTarget takes the additive
    /// ground light, glowTarget the glow light, and snapshotTarget the still frame for the result
    /// screen.
    /// </summary>
    RenderTarget2D groundTarget;
    RenderTarget2D glowTarget;
    BlendState blendState;
    RenderTarget2D snapshotTarget;

    /// <summary>
    /// The hint text. Draw shows it only while HasHint is true.
    /// </summary>
    XNTextE fullscreenMessage;
    public bool HasHint;
    /// <summary>
    /// Whether the help dialogs that check it show. Nothing turns it off.
    /// </summary>
    public bool DialogsEnabled = true;
    /// <summary>
    /// In time-attack mode the HUD shows score and step in place of lives, tokens and combo, and
    /// the clock counts down. Vibrate does nothing in this mode. The countdown advances only while
    /// TimerRunning is true.
    /// </summary>
    public bool IsTimeAttack;
    public bool TimerRunning;

    XNTextE minutesText;
    XNTextE secondsText;
    /// <summary>
    /// Remaining time-attack time. LoadContent starts it at 60 s.
    /// </summary>
    TimeSpan timeLeft;

    XNText scoreText;
    XNText stepLabel;
    XNText stepText;

    /// <summary>
    /// LoadContent builds each popup once, and the Show methods add the same instance to the screen
    /// manager every time.
    /// </summary>
    public PromptScreen ItemDialog;
    public StartMenuScreen BranchMenu;
    IntroScreen2 introScreen;
    AnimatedBackdropScreen backdropScreen;
    CountdownScreen reelsScreen;
    LevelIntroScreen levelIntroScreen;
    ContinuePromptScreen continueScreen;
    ChoicePopupScreen chestScreen;
    TimedSpriteScreen confirmScreen;
    ResultPopupScreen resultScreen;
    MessagePopupScreen messageScreen;

    Texture2D bagGraphic;
    Texture2D healthGraphic;
    Texture2D soundGraphic;
    Texture2D specialGraphic;
    Texture2D rewardGraphic;
    Texture2D trapGraphic;
    Texture2D enemyGraphic;
    Texture2D noteGraphic;
    Texture2D extraGraphic;
    Texture2D choiceYesGraphic;
    Texture2D choiceNoGraphic;
    Texture2D[] itemGraphics;
    Texture2D[] itemPickGraphics;
    Texture2D[] itemPickAltGraphics;
    Texture2D chestItemGraphic;
    Texture2D shopGraphic;
    Texture2D tipGraphic;
    Texture2D mapGraphic;
    Texture2D coinGraphic;
    Texture2D keyGraphic;
    Texture2D exitGraphic;

    SoundEffect choiceSoundEffect;
    SoundEffect soundDialogSoundEffect;


    public GameScreen(bool isTimeAttack)
    {
        Instance = this;
        IsTimeAttack = isTimeAttack;
    }

    /// <summary>
    /// Clears any shake or flash left over, then builds the multiply blend that Draw and PrintBoard
    /// use to combine the light targets with the sprites.
    /// </summary>
    public override void Initialise()
    {
        isShaking = false;
        showFlash = false;

        // Multiply blend: the result is source colour times destination colour, and the old
        // destination contributes nothing else. Drawing groundTarget with this scales the frame by
        // the ground pass, so a clear value of 80 leaves about 80/255, or 31%, of the brightness
        // where no ground was drawn.
        blendState = new BlendState();
        blendState.AlphaSourceBlend = Blend.DestinationColor;
        blendState.ColorSourceBlend = Blend.DestinationColor;
        blendState.AlphaDestinationBlend = Blend.Zero;
        blendState.ColorDestinationBlend = Blend.Zero;

        pulseRate = 1f;

        base.Initialise();
    }

    /// <summary>
    /// Builds the run: the gameplay board, the popups it opens, the HUD and the render targets the
    /// three draw passes use. The board needs Instance and the screen manager, which are both set
    /// by now.
    /// </summary>
    public override void LoadContent()
    {
        content = ScreenManager.Game.Content;
        Rectangle safeArea = ScreenManager.SafeArea;
        // The HUD keeps 40 px clear of the safe area's sides and top, and 100 px of its bottom
        // for the ability icons that hang below hudBounds.Bottom.
        hudBounds = new Rectangle(safeArea.Left + 40, safeArea.Top + 40, safeArea.Width - 80, safeArea.Height - 100);

        // Built before the popups because CountdownScreen takes the board in its constructor.
        board = new GameplayScreen(content, false);

        // The targets are sized to ScreenManager.Viewport, while the back buffer is drawn with
        // ActualViewport. Draw copies the targets out through ScaleMatrix.
        Viewport viewport = ScreenManager.Viewport;
        groundTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, viewport.Width, viewport.Height);
        glowTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, viewport.Width, viewport.Height);
        snapshotTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, viewport.Width, viewport.Height);

        // A 1x1 white texture, stretched and tinted to draw the flash and the black bars.
        whitePixel = new Texture2D(ScreenManager.GraphicsDevice, 1, 1);
        whitePixel.SetData(new[] { Color.White });

        greyBox = content.Load<Texture2D>("Images/Game/GreyBox");
        redBox = content.Load<Texture2D>("Images/Game/RedBox");
        iconComboEmpty = content.Load<Texture2D>("Images/Game/ComboEmpty");
        iconComboFull = content.Load<Texture2D>("Images/Game/ComboFull");
        iconAbilityEmpty = content.Load<Texture2D>("Images/Game/AbilityEmpty");
        // One icon per Hero.Ability value, drawn by the value's index.
        iconAbility = new Texture2D[Enum.GetValues(typeof(Hero.Ability)).Length];
        for (int i = 0; i < iconAbility.Length; i++)
        {
            iconAbility[i] = content.Load<Texture2D>("Images/Game/Ability" + i.ToString(CultureInfo.InvariantCulture));
        }

        gemSprite = new XNSprite(content.Load<Texture2D>("Images/Game/Gem"), new Vector2(hudBounds.Right - 120, hudBounds.Top));
        gemAmountText = new XNTextE(string.Empty, new Vector2(hudBounds.Right - 90, hudBounds.Top - 12), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
        fullscreenMessage = new XNTextE();

        // The time-attack clock: minutes and seconds side by side at the top centre.
        minutesText = new XNTextE(string.Empty, new Vector2(safeArea.Center.X, safeArea.Top + 20), new Vector2(1f), Color.White, XNTextAlignment.Right);
        secondsText = new XNTextE(string.Empty, new Vector2(safeArea.Center.X, safeArea.Top + 20), new Vector2(1f), Color.White, XNTextAlignment.Left);
        timeLeft = TimeSpan.FromSeconds(60);
        // The clock runs from the start only in time-attack mode.
        TimerRunning = IsTimeAttack;
        scoreText = new XNText();
        scoreText.Initialise(string.Empty, new Vector2(hudBounds.Left, hudBounds.Top), 0f, new Vector2(0.8f), Color.White, XNTextAlignment.Left);
        stepLabel = new XNText();
        stepLabel.Initialise(string.Empty, new Vector2(hudBounds.Left, hudBounds.Top + 40), 0f, new Vector2(0.8f), Color.White, XNTextAlignment.Left);
        stepText = new XNText();
        stepText.Initialise(string.Empty, new Vector2(hudBounds.Left + 30, hudBounds.Top + 40), 0f, new Vector2(0.8f), Color.White, XNTextAlignment.Left);

        bagGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Bag");
        healthGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Health");
        soundGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Sound");
        specialGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Special");
        rewardGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Reward");
        trapGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Trap");
        enemyGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Enemy");
        noteGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Note");
        extraGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Extra");
        choiceYesGraphic = content.Load<Texture2D>("Images/Game/Dialogs/ChoiceYes");
        choiceNoGraphic = content.Load<Texture2D>("Images/Game/Dialogs/ChoiceNo");
        shopGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Shop");
        tipGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Tip");
        mapGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Map");
        coinGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Coin");
        keyGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Key");
        exitGraphic = content.Load<Texture2D>("Images/Game/Dialogs/Exit");
        chestItemGraphic = content.Load<Texture2D>("Images/Game/Dialogs/ChestItem");
        // ShowItemDialog numbers the twenty ability items from 1; ShowItemPick numbers the six
        // boss rewards from 0.
        itemGraphics = new Texture2D[20];
        for (int i = 0; i < itemGraphics.Length; i++)
        {
            itemGraphics[i] = content.Load<Texture2D>("Images/Game/Items/Item" + i.ToString(CultureInfo.InvariantCulture));
        }
        itemPickGraphics = new Texture2D[6];
        itemPickAltGraphics = new Texture2D[6];
        for (int i = 0; i < itemPickGraphics.Length; i++)
        {
            itemPickGraphics[i] = content.Load<Texture2D>("Images/Game/Items/Pick" + i.ToString(CultureInfo.InvariantCulture));
            itemPickAltGraphics[i] = content.Load<Texture2D>("Images/Game/Items/PickAlt" + i.ToString(CultureInfo.InvariantCulture));
        }
        choiceSoundEffect = content.Load<SoundEffect>("Sounds/Game/Choice");
        soundDialogSoundEffect = content.Load<SoundEffect>("Sounds/Game/SoundDialog");

        // One PromptScreen serves every image dialog. Each Show method replaces its background
        // before adding it.
        ItemDialog = new PromptScreen();
        BranchMenu = new StartMenuScreen(content);
        introScreen = new IntroScreen2();
        backdropScreen = new AnimatedBackdropScreen(content);
        reelsScreen = new CountdownScreen(board, content);
        levelIntroScreen = new LevelIntroScreen();
        continueScreen = new ContinuePromptScreen();
        chestScreen = new ChoicePopupScreen(content);
        // This popup is built with extraGraphic and a two-second span.
        confirmScreen = new TimedSpriteScreen(extraGraphic, TimeSpan.FromSeconds(2));
        resultScreen = new ResultPopupScreen();
        messageScreen = new MessagePopupScreen();

        base.LoadContent();
    }

    /// <summary>
    /// Stops any song playing through MediaPlayer when this screen's content is unloaded.
    /// </summary>
    public override void UnloadContent()
    {
        MediaPlayer.Stop();
    }

    /// <summary>
    /// Calls base first, then records the GameTime. The countdown, board and effect timers advance
    /// only while the screen is active.
    /// </summary>
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        lastGameTime = gameTime;

        if (IsActive)
        {
            if (IsTimeAttack && TimerRunning)
            {
                timeLeft -= gameTime.ElapsedGameTime;
                // Turns the clock red once fewer than 11 s remain. For example, at 0:10.4 Minutes
                // is 0 and Seconds is 10. Nothing in this class sets the colour back.
                if (timeLeft.Minutes == 0 && timeLeft.Seconds <= 10)
                {
                    minutesText.Colour = Color.Red;
                    secondsText.Colour = Color.Red;
                }
                // Clamped to zero so the text shows 00 and 00 rather than negative parts. The game
                // then ends with the current score.
                if (timeLeft.TotalSeconds <= 0)
                {
                    timeLeft = TimeSpan.Zero;
                    ShowGameOver(Hero.Instance.ShotController.GetScore());
                }
                // Pads each part to two digits. For example, 5 min 7 s gives "05:" and "07", and
                // 12 min gives "12:".
                minutesText.Text = (timeLeft.Minutes > 9) ? timeLeft.Minutes.ToString() + ":" : "0" + timeLeft.Minutes.ToString() + ":";
                secondsText.Text = (timeLeft.Seconds > 9) ? timeLeft.Seconds.ToString() : "0" + timeLeft.Seconds.ToString();
            }

            // The board advances by the real elapsed time here, even on frames where Draw passes
            // it zero.
            board.UpdateBoard(gameTime.ElapsedGameTime);

            UpdateBars(gameTime);
            UpdateShake(gameTime);
            UpdateFlash(gameTime);
        }
    }

    public override void HandleInput()
    {
        // The board reads its movement input on every call, before the pause check.
        board.Move();

        PlayerIndex pausePlayerIndex;
        // Escape or Start, checked for the hero's player. The pause menu receives the index of the
        // player who pressed.
        if (XNInput.IsNewKeyPress(Keys.Escape, Hero.Instance.Player, out pausePlayerIndex) ||
             XNInput.IsNewButtonPress(Buttons.Start, Hero.Instance.Player, out pausePlayerIndex))
        {
            ScreenManager.AddScreen(new PauseMenuScreen(), pausePlayerIndex);
        }
    }

    /// <summary>
    /// Restarts the bars from 0 px. From the next Draw, the HUD and flash are hidden.
    /// </summary>
    public void StartFade()
    {
        barsIn = true;
        showBars = true;
        barsT = 0;
    }

    /// <summary>
    /// Leaves showBars set so the bars keep drawing until the fade-out ends. If a fade-in is still
    /// running, UpdateBars continues it first, because barsIn is checked before barsOut.
    /// </summary>
    public void StartFadeOut()
    {
        barsOut = true;
        barsT = 0;
    }

    private void UpdateBars(GameTime gameTime)
    {
        // At 5 per second each fade takes 0.2 s. For example, after 0.1 s barsT is 0.5, and
        // SmoothStep of 0 to 100 gives 50 px.
        if (barsIn)
        {
            // The rate is 5 per second, so the bars take 0.2 s. SmoothStep clamps its amount, so
            // barHeight stays between 0 and 100 px.
            barsT += 5f * (float)gameTime.ElapsedGameTime.TotalSeconds;
            barHeight = MathHelper.SmoothStep(0, 100, barsT);
            if (barsT >= 1f)
            {
                barsIn = false;
            }
        }
        else if (barsOut)
        {
            // Same rate, reversed. At barsT 1 the bars are 0 px, and showBars is cleared so the
            // HUD returns.
            barsT += 5f * (float)gameTime.ElapsedGameTime.TotalSeconds;
            barHeight = MathHelper.SmoothStep(100, 0, barsT);
            if (barsT >= 1f)
            {
                barsOut = false;
                showBars = false;
            }
        }
    }

    /// <summary>
    /// Ends the shake on the first update where the remaining time reaches zero or below.
    /// </summary>
    private void UpdateShake(GameTime gameTime)
    {
        if (isShaking)
        {
            shakeTime -= gameTime.ElapsedGameTime;
            if (shakeTime.TotalSeconds <= 0.0)
            {
                isShaking = false;
            }
        }
    }

    public void Vibrate(PlayerIndex controllingPlayer, float intensity, TimeSpan duration)
    {
        // Time-attack games get neither screen shake nor rumble.
        if (IsTimeAttack) return;
        shakePower = intensity;
        shakeTime = duration;
        isShaking = true;
        // The rumble always runs at strength 1 for the full duration. intensity only sets the size
        // of the on-screen shake.
        XNInput.Vibrate(controllingPlayer, duration, 1f);
    }

    /// <summary>
    /// Ends the shake at once. shakeTime keeps its value, but the next Vibrate sets it again.
    /// </summary>
    public void StopVibration()
    {
        isShaking = false;
        XNInput.StopVibrate(null);
    }

    private void UpdateFlash(GameTime gameTime)
    {
        if (showFlash)
        {
            // The colour is computed before flashT advances, so the first frame of a flash draws
            // flashStartColour at full strength.
            flashColour = Color.Lerp(flashStartColour, Color.Transparent, flashT);
            flashT += 5f * (float)gameTime.ElapsedGameTime.TotalSeconds;
            // At 5 per second the fade lasts about 0.2 s. Once flashT has reached 1 the lerp gives
            // alpha 0, and flashT goes back to 0 for the next flash.
            if (flashColour.A == 0)
            {
                showFlash = false;
                flashT = 0f;
            }
        }
    }

    //actions
    public void StartFlash(Color colour)
    {
        // flashT is not reset here. A flash started during another flash's fade continues from the
        // current flashT with the new colour.
        flashStartColour = colour;

        showFlash = true;
    }

    /// <summary>
    /// The hint is drawn inside the board's sprite pass with the camera transform. position is
    /// therefore in board coordinates, and the text follows the camera and the shake.
    /// </summary>
    public void ShowHint(string text, Vector2 position)
    {
        fullscreenMessage.Initialise(text, position, 0f, new Vector2(0.5f), Color.White, XNTextAlignment.Center);
        fullscreenMessage.ButtonScale = 0.3f;
        HasHint = true;
    }

    public void HideHint()
    {
        // Only the flag is cleared. The text stays in fullscreenMessage until the next ShowHint
        // replaces it.
        HasHint = false;
    }

    //screens
    public void ShowItemDialog(int item)
    {
        // Items are numbered from 1. For example, item 3 uses itemGraphics[2] and unlocks
        // achievement value 18 (16 + 2). Item 0, or any item above 20, throws before the dialog is
        // added.
        ItemDialog.InitialiseBackground(itemGraphics[item - 1], false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
        SteamManager.Manager.UnlockAchievement((Achievement)(16 + (item - 1)));
    }

    public void ShowConfirmScreen()
    {
        ScreenManager.AddScreen(confirmScreen, ControllingPlayer);
    }

    public void ShowGameOver(int score)
    {
        // The snapshot must exist before SetScore hands snapshotTarget to the result screen.
        PrintBoard();
        ScreenManager.AddScreen(resultScreen, ControllingPlayer);
        resultScreen.SetScore(score, snapshotTarget);
        // Stops the music with the same call ShowLevelIntro uses.
        XNMusic.Instance.Stop(true);
    }

    public void ShowBagDialog()
    {
        // The bag, health and choice dialogs ignore DialogsEnabled and always show.
        ItemDialog.InitialiseBackground(bagGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowHealthDialog()
    {
        ItemDialog.InitialiseBackground(healthGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowChoiceDialog(bool yes)
    {
        // yes only chooses the image. The choice sound plays either way.
        ItemDialog.InitialiseBackground(yes ? choiceYesGraphic : choiceNoGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
        XNSound.Play(choiceSoundEffect);
    }

    public void ShowSoundDialog()
    {
        // When DialogsEnabled is false, this dialog and its sound are skipped.
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(soundGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
        XNSound.Play(soundDialogSoundEffect);
    }

    public void ShowSpecialDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(specialGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowRewardDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(rewardGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowTrapDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(trapGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowEnemyDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(enemyGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowReels()
    {
        // The screen is added first and reset afterwards. The level intro, branch menu, stats and
        // options screens are also set up after they are added, whereas the image dialogs set
        // their background before.
        ScreenManager.AddScreen(reelsScreen, ControllingPlayer);
        reelsScreen.ResetState();
    }

    public void ShowLevelIntro(int level)
    {
        ScreenManager.AddScreen(levelIntroScreen, ControllingPlayer);
        levelIntroScreen.SetLevel(level);
        XNMusic.Instance.Stop(true);
    }

    public void ShowNoteDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(noteGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowBranchMenu()
    {
        ScreenManager.AddScreen(BranchMenu, ControllingPlayer);
        BranchMenu.Refresh();
    }

    public void ShowStats()
    {
        ScreenManager.AddScreen(backdropScreen, ControllingPlayer);
        backdropScreen.Start();
    }

    public void ShowOptions(bool reset)
    {
        ScreenManager.AddScreen(continueScreen, ControllingPlayer);
        continueScreen.ResetScreen(reset);
    }

    public void ShowItemPick(int item)
    {
        // Boss rewards are numbered 0 to 5. The alternate image set is used when the board's menu
        // choice is Alternate.
        if (board.menuChoice == GameplayScreen.MenuChoice.Alternate)
        {
            introScreen.ShowWithBackdrop(itemPickAltGraphics[item]);
        }
        else
        {
            introScreen.ShowWithBackdrop(itemPickGraphics[item]);
        }
        ScreenManager.AddScreen(introScreen, ControllingPlayer);
    }

    public void ShowChestItem()
    {
        // The chest item reuses the same intro screen as ShowItemPick, with its own backdrop.
        introScreen.ShowWithBackdrop(chestItemGraphic);
        ScreenManager.AddScreen(introScreen, ControllingPlayer);
    }

    public void ShowChest()
    {
        ScreenManager.AddScreen(chestScreen, ControllingPlayer);
        SteamManager.Manager.UnlockAchievement(Achievement.ACH_GOLDCHEST);
    }

    public void ShowScore(string title, string message, bool positive)
    {
        ScreenManager.AddScreen(messageScreen, ControllingPlayer);
        messageScreen.ShowMessage(title, message, positive);
        // The rank stat selects the achievement one below it. For example, rank 3 unlocks
        // achievement value 2, and rank 0 unlocks nothing.
        if (SteamManager.Manager.GetStat(PlayerStat.STAT_RANK) > 0)
        {
            SteamManager.Manager.UnlockAchievement((Achievement)(SteamManager.Manager.GetStat(PlayerStat.STAT_RANK) - 1));
        }
    }

    public void ShowShopDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(shopGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowTipDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(tipGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowMapDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(mapGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowCoinDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(coinGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowKeyDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(keyGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowExitDialog()
    {
        if (!DialogsEnabled)
        {
            return;
        }
        ItemDialog.InitialiseBackground(exitGraphic, false);
        ScreenManager.AddScreen(ItemDialog, ControllingPlayer);
    }

    public void ShowLevelComplete(int level)
    {
        XNScreenManager screenManager = ScreenManager;
        PlayerIndex? controllingPlayer = ControllingPlayer;
        XNScreen[] screens = new XNScreen[1];
        screens[0] = new SplashScreen(level);
        // The loading-screen transition to a new SplashScreen runs before any achievement is
        // checked.
        TypedTextLoadingScreen.TransitionTo(screenManager, controllingPlayer, screens);
        // An escape with ChampionEscape set unlocks only the champion achievement and returns
        // early.
        if (board.ChampionEscape)
        {
            SteamManager.Manager.UnlockAchievement(Achievement.ACH_ESCAPE_CHAMPION);
            return;
        }
        // Otherwise any level above 0 unlocks the plain escape achievement. Level 0 without
        // ChampionEscape unlocks none.
        if (level > 0)
        {
            SteamManager.Manager.UnlockAchievement(Achievement.ACH_ESCAPE);
        }
    }

    public void StepBoard()
    {
        // Moves the board on to its next floor.
        board.NextFloor();
    }

    /// <summary>
    /// Renders one still frame of the board into snapshotTarget for the result screen. It uses zero
    /// elapsed time, no shake and no ScaleMatrix, and has a darker empty-ground clear (50) than the
    /// live view (80).
    /// </summary>
    private void PrintBoard()
    {
        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        // Uses the board camera without any shake offset.
        Matrix transform = board.GetCamera().GetTransformation();

        //GROUND
        ScreenManager.GraphicsDevice.SetRenderTarget(groundTarget);
        // The ground light is added on top of this grey. The no-ground level of 50 is darker than
        // the 80 Draw uses, while the DarkBackground level of 100 is the same in both.
        if (board.DarkBackground)
            ScreenManager.GraphicsDevice.Clear(new Color(100, 100, 100));
        else
            ScreenManager.GraphicsDevice.Clear(new Color(50, 50, 50));

        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, transform);
        board.DrawGround(spriteBatch);
        spriteBatch.End();

        // The viewport is set after the target, because setting a render target also resets the
        // viewport.
        ScreenManager.GraphicsDevice.SetRenderTarget(snapshotTarget);
        ScreenManager.GraphicsDevice.Viewport = ScreenManager.Viewport;
        ScreenManager.GraphicsDevice.Clear(Color.Black);

        spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, transform);
        XNSpriteBase.StartSortedDrawing();
        // Zero elapsed time, so drawing the capture does not advance the board's timing.
        board.Draw(TimeSpan.Zero, spriteBatch);
        XNSpriteBase.EndSortedDrawing();
        spriteBatch.End();

        // No glow is blended into the snapshot. groundTarget is already in camera space, so this
        // pass has no transform.
        spriteBatch.Begin(SpriteSortMode.Immediate, blendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null);
        spriteBatch.Draw(groundTarget, groundTarget.Bounds, Color.White);
        spriteBatch.End();

        // Restores the back buffer and the real viewport so the next Draw does not render into
        // snapshotTarget.
        ScreenManager.GraphicsDevice.SetRenderTarget(null);
        ScreenManager.GraphicsDevice.Viewport = ScreenManager.ActualViewport;
        ScreenManager.GraphicsDevice.Clear(Color.Black);
    }

    public override void Draw(GameTime gameTime)
    {
        //if another screen is shown, don't advance the board
        TimeSpan elapsedTime = gameTime.ElapsedGameTime;
        // Any screen above this one, such as the pause menu or a popup, makes board.Draw receive
        // zero elapsed time. The board is then drawn without advancing its timing.
        if (ScreenManager.GetScreens().Length > 1)
        {
            elapsedTime = TimeSpan.Zero;
        }

        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

        //Render sprites
        Matrix transform = board.GetCamera().GetTransformation();

        // The glow is rendered before the shake offset is added, so it uses the unshaken camera.
        // The same condition later decides whether glowTarget is blended in, so it is only used
        // after being rendered this frame.
        if (board.UsingDragonsEye || board.HeroArmsEye)
        {
            ScreenManager.GraphicsDevice.SetRenderTarget(glowTarget);
            ScreenManager.GraphicsDevice.Viewport = ScreenManager.Viewport;
            ScreenManager.GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, transform);
            board.DrawGlow(spriteBatch);
            spriteBatch.End();
        }

        if (isShaking)
        {
            // NextDouble lies in [0, 1), so each axis moves by a value in [-shakePower,
            // shakePower). For example, with shakePower 4 and NextDouble 0.75 the offset is 0.75 *
            // 8 - 4 = 2 px.
            transform.Translation += new Vector3((float)(XNMath.Random.NextDouble() * shakePower * 2.0 - shakePower), (float)(XNMath.Random.NextDouble() * shakePower * 2.0 - shakePower), 0.0f);
        }

        //GROUND
        ScreenManager.GraphicsDevice.SetRenderTarget(groundTarget);
        // The ground lights add to this base grey. For example, a light of 100 on the base of 80
        // gives 180, and the multiply later keeps 180/255 of the sprite colour there.
        if (board.DarkBackground)
            ScreenManager.GraphicsDevice.Clear(new Color(100, 100, 100));
        else
            ScreenManager.GraphicsDevice.Clear(new Color(80, 80, 80));

        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, transform);
        board.DrawGround(spriteBatch);
        spriteBatch.End();

        // Back to the back buffer, with the real viewport, cleared before the sprites are drawn.
        ScreenManager.GraphicsDevice.SetRenderTarget(null);
        ScreenManager.GraphicsDevice.Viewport = ScreenManager.ActualViewport;
        ScreenManager.GraphicsDevice.Clear(Color.Black);

        //DRAW NORMAL
        spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, transform * ScreenManager.ScaleMatrix);
        // The board's sorted sprites are collected between StartSortedDrawing and
        // EndSortedDrawing. The camera and ScaleMatrix are combined so the board is both scrolled
        // and scaled.
        XNSpriteBase.StartSortedDrawing();

        board.Draw(elapsedTime, spriteBatch);

        XNSpriteBase.EndSortedDrawing();
        // Drawn in the same batch as the board, so the hint uses board coordinates.
        if (HasHint)
            fullscreenMessage.Draw(spriteBatch);
        spriteBatch.End();

        // No camera transform here: the targets already hold camera-space images, and ScaleMatrix
        // only scales them to the screen.
        spriteBatch.Begin(SpriteSortMode.Immediate, blendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);

        // Every pixel drawn so far is multiplied by the ground light. For example, where no ground
        // light was added and the base is 80, the sprites keep about 31% of their colour.
        spriteBatch.Draw(groundTarget, groundTarget.Bounds, Color.White);

        if (board.UsingDragonsEye || board.HeroArmsEye)
        {
            // glowTarget was cleared to black before the additive glow, so multiplying it in turns
            // every area without glow black.
            spriteBatch.Draw(glowTarget, glowTarget.Bounds, Color.White);
        }

        spriteBatch.End();

        // The HUD pass uses ScaleMatrix only, so it neither follows the camera nor shakes.
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);

        // While the bars show, they replace the HUD and the flash. The time-attack clock below is
        // still drawn.
        if (!showBars)
        {
            // During cutscenes the HUD is hidden, but a flash still draws.
            if (!Hero.Instance.IsInCutscene)
            {
                if (!IsTimeAttack)
                {
                    // One box per possible life. Boxes below Lives are red, and the rest are grey
                    // and translucent.
                    for (int a = 0; a < Hero.Instance.MaxLives; a++)
                    {
                        float boxScale = 1f;
                        Color boxColour = Color.Red;
                        // On the last life its one red box, the first, pulses its scale between 1
                        // and 2.5 at 5 per second and turns white above 2; like the last red box's
                        // pulse below, it steps once a frame. Grey boxes always draw at scale 1.
                        if (Hero.Instance.Lives == 1 && a == 0)
                        {
                            pulseScale += pulseRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
                            if (pulseScale >= 2.5f)
                                pulseRate = -5f;
                            else if (pulseScale <= 1f)
                                pulseRate = 5f;

                            boxScale = pulseScale;
                            if (pulseScale >= 2f)
                                boxColour = Color.White;

                        }
                        else if (a == Hero.Instance.Lives - 1)
                        {
                            // The last red box pulses between 1 and 1.5 at 1 per second. For
                            // example, with 3 lives the box at a = 2 pulses.
                            pulseScale += pulseRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
                            if (pulseScale >= 1.5f)
                                pulseRate = -1f;
                            else if (pulseScale <= 1f)
                                pulseRate = 1f;

                            boxScale = pulseScale;
                        }

                        // Rows of ten boxes, 32 px apart. The origin of (11, 10) makes them scale
                        // about that point. For example, a = 12 draws at Left + 64 in the second
                        // row, 32 px lower.
                        if (a < 10)
                        {
                            if (a < Hero.Instance.Lives)
                                spriteBatch.Draw(redBox, new Vector2(hudBounds.Left + (a * 32), hudBounds.Top), null, boxColour, 0f, new Vector2(11, 10), boxScale, SpriteEffects.None, 0);
                            else
                                spriteBatch.Draw(greyBox, new Vector2(hudBounds.Left + (a * 32), hudBounds.Top), null, new Color(100, 100, 100, 100), 0f, new Vector2(11, 10), 1f, SpriteEffects.None, 0);
                        }
                        else
                        {
                            if (a < Hero.Instance.Lives)
                                spriteBatch.Draw(redBox, new Vector2(hudBounds.Left + ((a - 10) * 32), hudBounds.Top + 32), null, boxColour, 0f, new Vector2(11, 10), boxScale, SpriteEffects.None, 0);
                            else
                                spriteBatch.Draw(greyBox, new Vector2(hudBounds.Left + ((a - 10) * 32), hudBounds.Top + 32), null, new Color(100, 100, 100, 100), 0f, new Vector2(11, 10), 1f, SpriteEffects.None, 0);
                        }
                    }

                    // The token count is read from the stat and formatted again each frame.
                    if (ShowTokens)
                    {
                        gemSprite.Draw(spriteBatch);
                        // "#,0" groups thousands with commas under the invariant culture. For
                        // example, 12345 becomes "12,345".
                        gemAmountText.Text = SteamManager.Manager.GetStat(PlayerStat.STAT_TOKENS).ToString("#,0", CultureInfo.InvariantCulture);
                        gemAmountText.Draw(spriteBatch);
                    }

                    // Ten combo slots, placed right to left from Right - 15 and 25 px apart. The
                    // first Combo slots are full, so a combo above 10 shows all ten full.
                    if (Hero.Instance.Combo > 0)
                    {
                        for (int a = 0; a < 10; a++)
                        {
                            if (a < Hero.Instance.Combo)
                            {
                                spriteBatch.Draw(
                                iconComboFull,
                                new Vector2((hudBounds.Right - 15) - (a * 25), hudBounds.Bottom - 20),
                                null, Color.White, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                            }
                            else
                            {
                                spriteBatch.Draw(
                                iconComboEmpty,
                                new Vector2((hudBounds.Right - 15) - (a * 25), hudBounds.Bottom - 20),
                                null, Color.White, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                            }
                        }
                    }
                }
                else
                {
                    // Time-attack HUD: the score with thousands grouped, and the tutorial step
                    // counted from 1.
                    scoreText.Text = Hero.Instance.ShotController.GetScore().ToString("#,0", CultureInfo.InvariantCulture);
                    scoreText.Draw(spriteBatch);
                    stepLabel.Draw(spriteBatch);
                    stepText.Text = (board.TutorialStep + 1).ToString();
                    stepText.Draw(spriteBatch);
                }

                // One icon per held ability in list order, 55 px apart. Each icon's bottom edge is
                // set from its texture height relative to hudBounds.Bottom + 20.
                if (Hero.Instance.Abilities.Count > 0)
                {
                    int slot = 0;
                    foreach (Hero.Ability ability in Hero.Instance.Abilities)
                    {
                        // The enum value indexes the icons loaded in LoadContent, so every
                        // Hero.Ability value has an icon.
                        int index = (int)ability;
                        spriteBatch.Draw(
                            iconAbility[index],
                            new Vector2(hudBounds.Left - 10 + (slot * 55), hudBounds.Bottom + 20 - iconAbility[index].Height),
                            null, Color.White, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                        slot++;
                    }
                    // An empty slot follows the last ability while fewer than ten are held.
                    if (slot < 10)
                        spriteBatch.Draw(
                        iconAbilityEmpty,
                        new Vector2(hudBounds.Left - 10 + (slot * 55), hudBounds.Bottom + 20 - iconAbilityEmpty.Height),
                        null, Color.White, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                }
            }

            // The flash covers a fixed 1280x720 area in the coordinates that ScaleMatrix scales.
            if (showFlash)
                spriteBatch.Draw(whitePixel, new Rectangle(0, 0, 1280, 720), flashColour);
        }
        else
        {
            // Top and bottom bars, each barHeight px tall, inside the same 1280x720 area.
            spriteBatch.Draw(whitePixel, new Rectangle(0, 0, 1280, (int)barHeight), Color.Black);
            spriteBatch.Draw(whitePixel, new Rectangle(0, 720 - (int)barHeight, 1280, (int)barHeight), Color.Black);
        }

        // The clock is drawn in time-attack mode whether or not the bars, a cutscene or the HUD
        // are showing.
        if (IsTimeAttack)
        {
            minutesText.Draw(spriteBatch);
            secondsText.Draw(spriteBatch);
        }

        spriteBatch.End();
    }
}
