/*
 * Runs a popup prompt over the game that, after a three-second lockout, offers resuming (only when
 * allowed) or quitting to the main menu, by menu buttons or by clicking the on-screen texts.
 * ResetScreen must run before use, since it builds the texts, arms the delay and reports any
 * pending rank change. Update counts the delay down while the screen is active, and HandleInput
 * and Draw act on the texts only once acceptInput is set. Resuming steps the board and exits this
 * screen; quitting loads a new MainMenuScreen through TypedTextLoadingScreen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

internal sealed class ContinuePromptScreen : XNScreen
{
    private Texture2D background;
    /// <summary>
    /// Time left before input is accepted; ResetScreen sets it to three seconds and Update reduces
    /// it.
    /// </summary>
    private TimeSpan inputDelay;
    XNTextE selectText;
    XNTextE quitText;
    bool acceptInput;
    /// <summary>
    /// When false, selectText is neither drawn nor hit-tested, and ResetScreen does not rebuild it.
    /// </summary>
    bool allowResume;

    public ContinuePromptScreen()
    {
        // Flag that there is no need for the game to transition
        // off when the pause menu is on top of it.
        TransitionOnTime = TimeSpan.FromSeconds(0.3);
        TransitionOffTime = TimeSpan.FromSeconds(0.3);

        IsPopup = true;
    }

    public void ResetScreen(bool allowResume)
    {
        this.allowResume = allowResume;
        if (allowResume)
        {
            // Texts sit above the safe area's bottom-right: with a right edge of 1920, the resume
            // prompt starts at x 1220 and the quit prompt at x 1520, both 50 pixels above the
            // bottom.
            selectText = new XNTextE(XNInput.PreferredInputType == InputType.GamePad ? "ToResume_Controller" : "ToResume_Keyboard", new Vector2(ScreenManager.SafeArea.Right - 700, ScreenManager.SafeArea.Bottom-50), new Vector2(1f), Color.White, XNTextAlignment.Left);
        }
                quitText = new XNTextE(XNInput.PreferredInputType == InputType.GamePad ? "ToQuit_Controller" : "ToQuit_Keyboard", new Vector2(ScreenManager.SafeArea.Right - 400, ScreenManager.SafeArea.Bottom-50), new Vector2(1f), Color.White, XNTextAlignment.Left);
                inputDelay = TimeSpan.FromSeconds(3f);
                acceptInput = false;
        if (XNInput.PreferredInputType == InputType.KeyboardAndMouse)
            ScreenManager.CursorVisible = true;
        // A change of 1 shows the 60-second ranking with the last argument true; any other nonzero
        // value shows the 90-second ranking with it false; 0 shows nothing.
        int rankChange = SteamManager.Manager.ConsumeRankChange();
        if (rankChange != 0)
        {
             GameScreen.Instance.ShowScore(rankChange == 1 ? "60Seconds_Rankings" : "90Seconds_Rankings", SteamManager.Manager.GetRankName(), rankChange == 1);
        }
        // Stats are marked dirty on every reset, whether or not the rank changed.
        SteamManager.Manager.statsDirty = true;
    }

    public override void LoadContent()
    {
        background = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menu/Background");

        base.LoadContent();
    }

    public override void UnloadContent()
    {
        // Hides the cursor that ResetScreen shows for keyboard-and-mouse players.
        ScreenManager.CursorVisible = false;

        base.UnloadContent();
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // Passing false for coveredByOtherScreen makes the base update treat this screen as
        // uncovered even when another screen sits above it.
        base.Update(gameTime, otherScreenHasFocus, false);

        if (IsActive)
        {
            
            // The countdown runs only while active; once it reaches zero or below, input stays
            // enabled until the next ResetScreen.
            inputDelay-=gameTime.ElapsedGameTime;
            if (inputDelay.TotalSeconds <= 0)
                acceptInput = true;
        }
    }

    public override void HandleInput()
    {
        PlayerIndex playerIndex;

        if (acceptInput)
        {
            // The select and cancel checks are separate ifs, so both can act in one call if both
            // inputs register.
            if (XNInput.IsMenuSelect(ControllingPlayer, out playerIndex) && allowResume)
            {
                ScreenManager.Game.ResetElapsedTime();
                GameScreen.Instance.StepBoard();
                XNMusic.Instance.Stop(true);
                this.ExitScreen();
            }

            if (XNInput.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ScreenManager.Game.ResetElapsedTime();
                XNMusic.Instance.Stop(true);
                TypedTextLoadingScreen.TransitionTo(ScreenManager, ControllingPlayer, new XNScreen[] { new MainMenuScreen() });
            }

            if (XNInput.PreferredInputType == InputType.KeyboardAndMouse && XNInput.IsNewMouseButtonPress(MouseButton.Left))
            {
                Vector2 mousePosition = XNInput.GetMousePosition();
                // The else-if gives the resume text priority over the quit text, and its hit test
                // is skipped entirely when resuming is not allowed.
                if (allowResume && XNMath.PointInRectangle(mousePosition, selectText.BoundingRectangle))
                {
                    ScreenManager.Game.ResetElapsedTime();

                    GameScreen.Instance.StepBoard();
                    XNMusic.Instance.Stop(true);
                    this.ExitScreen();
                }
                else if (XNMath.PointInRectangle(mousePosition, quitText.BoundingRectangle))
                {
                    ScreenManager.Game.ResetElapsedTime();
                  
                    XNMusic.Instance.Stop(true);
                    TypedTextLoadingScreen.TransitionTo(ScreenManager, ControllingPlayer, new XNScreen[] { new MainMenuScreen() });
                }
            }
        }
    }

    //Draws screen
    public override void Draw(GameTime gameTime)
    {
        // Obtain the batch, and start drawing with it
        SpriteBatch batch = ScreenManager.SpriteBatch;
        // Darkening is capped at 200 however far the transition has progressed.
        ScreenManager.FadeBackBufferToBlack(
            (int)MathHelper.Min(TransitionAlpha, 200));

        //Draws this screen's texture(s)
        if (IsActive)
        {
            batch.Begin(SpriteSortMode.Immediate,
                             BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);
            // Tinting every channel with TransitionAlpha fades the background in and out with the
            // screen's transition.
            batch.Draw(background, ScreenManager.Viewport.Bounds, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha, TransitionAlpha));

            // Prompts appear only after the input delay, so they are never shown while input would
            // be ignored.
            if (acceptInput)
            {
                if (allowResume)
                    selectText.Draw(batch);
                quitText.Draw(batch);
            }

            //Ends drawing
            batch.End();
        }
    }
}
