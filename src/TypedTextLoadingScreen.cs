/*
 * Hands over from the running screens to a new set in three phases. The loader loads the targets
 * on the first frame it is active and alone. On later frames it polls their flags and adds them in
 * its own place once every non-null one reports it is ready. With a caption, the handover also
 * waits for a typing effect: after a one-second delay one letter appears per 200 ms with a typing
 * sound, and the full text stays for two more seconds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;
using System;
using System.Threading;

/// <summary>
/// Loading screen. It exits every current screen, waits until it is the only screen left, then
/// loads the target screens. It can optionally type a caption before handing over.
/// </summary>
internal sealed class TypedTextLoadingScreen : XNScreen
{
    /// <summary>
    /// Set after LoadScreens has run once, so loading happens on one frame and later frames only
    /// poll.
    /// </summary>
    private bool loadingStarted;
    /// <summary>
    /// True until the caption is fully typed and has stayed two seconds, and the handover is held
    /// back while it is true. It starts false when there is no caption.
    /// </summary>
    private bool isTyping;
    /// <summary>
    /// Fixed at construction; without a caption, Draw renders nothing.
    /// </summary>
    private bool showText;
    private bool screensLoaded;

    private Texture2D background;

    private string fullText;

    private XNTextE textDisplay;

    private TimeSpan letterTimer;

    private TimeSpan startDelay;

    /// <summary>
    /// Number of caption characters shown; the displayed text is that many characters from the
    /// start of fullText.
    /// </summary>
    private int visibleLetters;

    private SoundEffect typingSound;

    private XNScreen[] screensToLoad;

    private TypedTextLoadingScreen(bool withText, string text, Texture2D backgroundTexture, XNScreen[] screens)
    {
        this.isTyping = withText;
        this.showText = withText;
        this.background = backgroundTexture;
        this.screensToLoad = screens;
        // Zero transition times keep the loader from lingering in a transition before it reaches
        // the Active state that Update checks for.
        this.TransitionOnTime = TimeSpan.Zero;
        this.TransitionOffTime = TimeSpan.Zero;
        this.fullText = text;
        // The caption is centred at x 640, and raised from y 360 to 260 when a background image is
        // drawn.
        this.textDisplay = new XNTextE(string.Empty, new Vector2(640f, (backgroundTexture == null) ? 360 : 260), XNTextAlignment.Center);
    }

    public static void TransitionTo(XNScreenManager screenManager, PlayerIndex? controllingPlayer, XNScreen[] screens)
    {
        // Every existing screen is told to exit before the loader is added; Update then waits
        // until they have actually gone.
        XNScreen[] current = screenManager.GetScreens();
        for (int i = 0; i < current.Length; i++)
        {
            current[i].ExitScreen();
        }

        TypedTextLoadingScreen screen = new TypedTextLoadingScreen(false, string.Empty, null, screens);
        screenManager.AddScreen(screen, controllingPlayer);
    }

    public static void TransitionToWithText(XNScreenManager screenManager, string text, Texture2D backgroundTexture, PlayerIndex? controllingPlayer, XNScreen[] screens)
    {
        XNScreen[] current = screenManager.GetScreens();
        for (int i = 0; i < current.Length; i++)
        {
            current[i].ExitScreen();
        }

        TypedTextLoadingScreen screen = new TypedTextLoadingScreen(true, text, backgroundTexture, screens);
        screenManager.AddScreen(screen, controllingPlayer);
    }

    public override void LoadContent()
    {
        this.typingSound = base.ScreenManager.Game.Content.Load<SoundEffect>(StringResolver.ResolveString(-387839446));
        base.LoadContent();
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        // Nothing happens until this screen is active and the manager holds no other screen, so
        // the exiting screens finish first.
        if (this.ScreenState == XNScreenState.Active && base.ScreenManager.GetScreens().Length == 1)
        {
            if (!this.loadingStarted)
            {
                // The load runs once; every later frame polls the screens' flags instead. It runs
                // on this thread: under MonoGame's OpenGL every texture made on a worker waits for
                // the next frame here, so a worker took some 1,300 frames (over 20 s of black
                // screen) to build a run.
                this.LoadScreens();
                this.loadingStarted = true;
            }
            else
            {
                // Null entries are skipped. Any other screen that is not yet initialised or has
                // not finished loading content keeps the flag false for this frame.
                this.screensLoaded = true;
                XNScreen[] array = this.screensToLoad;
                for (int i = 0; i < array.Length; i++)
                {
                    XNScreen screen = array[i];
                    if (screen != null && (!screen.Initialised || !screen.ContentLoaded))
                    {
                        this.screensLoaded = false;
                    }
                }

                // The handover waits for both loading and any caption. It then swaps this screen
                // for the targets in array order, with the same controlling player.
                if (!this.isTyping && this.screensLoaded)
                {
                    base.ScreenManager.RemoveScreen(this);
                    array = this.screensToLoad;
                    for (int i = 0; i < array.Length; i++)
                    {
                        XNScreen screen = array[i];
                        if (screen != null)
                        {
                            base.ScreenManager.AddScreen(screen, this.ControllingPlayer);
                        }
                    }

                    // Resetting elapsed time keeps the long loading frame from reaching the new
                    // screens as one large time step.
                    base.ScreenManager.Game.ResetElapsedTime();
                }
            }

            if (this.isTyping)
            {
                // Typing is counted only while the screen is active and alone, so the one-second
                // delay starts after the old screens are gone.
                this.startDelay += gameTime.ElapsedGameTime;
                if (this.startDelay.TotalSeconds >= 1.0)
                {
                    this.letterTimer += gameTime.ElapsedGameTime;
                    // Once every letter is shown, the caption stays for two seconds before typing
                    // ends; an empty caption simply waits those two seconds after the delay. A
                    // 10-letter caption takes at least 1 + 10 × 0.2 + 2 = 5 seconds.
                    if (this.visibleLetters == this.fullText.Length)
                    {
                        if (this.letterTimer.TotalSeconds >= 2.0)
                        {
                            this.isTyping = false;
                        }
                    }
                    else
                    {
                        if (this.letterTimer.Milliseconds >= 200)
                        {
                            // Each reveal shows one more letter, restarts the per-letter timer and
                            // plays the typing sound.
                            this.visibleLetters++;
                            this.textDisplay.Text = this.fullText.Substring(0, this.visibleLetters);
                            this.letterTimer = TimeSpan.Zero;
                            XNSound.Play(this.typingSound, 0.5f, -0.5f, 0f);
                        }
                    }
                }
            }
        }
    }

    private void LoadScreens()
    {
        XNScreen[] array = this.screensToLoad;
        for (int i = 0; i < array.Length; i++)
        {
            XNScreen screen = array[i];
            if (screen != null)
            {
                // Each target gets this screen's controlling player and manager first, so they are
                // in place when Initialise and LoadContent run.
                screen.ControllingPlayer = this.ControllingPlayer;
                screen.ScreenManager = base.ScreenManager;
                screen.Initialise();
                screen.LoadContent();
            }
        }
    }

    public override void Draw(GameTime gameTime)
    {
        SpriteBatch spriteBatch = base.ScreenManager.SpriteBatch;
        if (this.showText)
        {
            // Only the captioned mode draws, using point sampling and the manager's scale matrix.
            // The background, if any, is drawn at the origin beneath the text.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, base.ScreenManager.ScaleMatrix);
            if (this.background != null)
            {
                spriteBatch.Draw(this.background, Vector2.Zero, Color.White);
            }

            this.textDisplay.Draw(spriteBatch);
            spriteBatch.End();
        }
    }
}
