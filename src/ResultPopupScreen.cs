/*
 * Shows a popup with the level a run reached, then hands the score to the leaderboard on select.
 * SetScore must be called before the first Draw, because Draw reads the texture it stores. Update
 * reveals the title at 1 s, the level at 1.5 s and the prompt at 2 s. Because of the early
 * returns, at most one of these is revealed per frame. Select then submits the score through Steam
 * and waits for the upload callback, or goes straight to the leaderboard when Steam is not usable.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;
using CultureInfo = System.Globalization.CultureInfo;
using Steamworks;

public sealed class ResultPopupScreen : XNScreen
{
    int currentLevel;

    XNTextE header;
    XNTextE level;
    XNTextE controls;

    TimeSpan totalTime;

    /// <summary>
    /// Set once the score upload has started, so a later select neither repeats it nor subscribes
    /// again. A refused one (no board found) leaves select free to try again.
    /// </summary>
    bool uploading;

    Texture2D overlay;

    public ResultPopupScreen()
    {
        IsPopup = true;
    }

    public override void Initialise()
    {
        header = new XNTextE("Leaderboard", new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 150), Color.Transparent);
        level = new XNTextE(string.Empty, new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y), new Vector2(3f, 4f), Color.Transparent);

        controls = new XNTextE(XNInput.PreferredInputType == InputType.KeyboardAndMouse ? "Press SPACE / ENTER" : "Press A", new Vector2(ScreenManager.SafeArea.Right - 250, ScreenManager.SafeArea.Bottom - 70), new Vector2(0.7f), Color.Transparent);

        base.Initialise();
    }

    public void SetScore(int level, Texture2D highscoreTexture)
    {
        currentLevel = level;
        // The level is zero-padded to three digits with the invariant culture, so for example 7 is
        // shown as "007" on any locale.
        this.level.Text = level.ToString("D3", CultureInfo.InvariantCulture);

        overlay = highscoreTexture;
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);


        totalTime += gameTime.ElapsedGameTime;
        // Transparent colour marks a line that has not been revealed yet, so each reveal happens
        // only once.
        if (totalTime.TotalSeconds >= 1 && header.Colour == Color.Transparent)
        {
            header.Colour = Color.White;
            return;
        }
        if (totalTime.TotalSeconds >= 1.5 && this.level.Colour == Color.Transparent)
        {
            this.level.Colour = Color.White;
            return;
        }
        if (totalTime.TotalSeconds >= 2 && controls.Colour == Color.Transparent)
        {
            controls.Colour = Color.White;
        }
    }

    public override void HandleInput()
    {
        base.HandleInput();
        PlayerIndex playerIndex;
        if (XNInput.IsMenuSelect(ControllingPlayer, out playerIndex))
        {
            // Select does nothing until the controls prompt is shown, 2 seconds in, nor while the
            // upload is under way.
            if (controls.Colour == Color.White && !uploading)
            {
                // If the player is not logged on to Steam, nothing is submitted, and the
                // leaderboard is opened at once.
                if (!SteamUser.BLoggedOn())
                {
                    TypedTextLoadingScreen.TransitionTo(ScreenManager, ControllingPlayer, new XNScreen[] { new LeaderboardScreen() });
                    return;
                }
                if (SteamManager.IsReady)
                {
                    // The handler is subscribed before the score is submitted. It fires only when
                    // an upload completes.
                    SteamManager.Manager.Subscribe(SteamManager_ScoreUploaded);
                    uploading = SteamManager.Manager.SubmitScore(currentLevel);
                    return;
                }
                // When the manager is not ready, the popup skips the upload and opens the
                // leaderboard directly.
                TypedTextLoadingScreen.TransitionTo(ScreenManager, ControllingPlayer, new XNScreen[] { new LeaderboardScreen() });
            }
        }
    }

    void SteamManager_ScoreUploaded()
    {
        TypedTextLoadingScreen.TransitionTo(ScreenManager, ControllingPlayer, new XNScreen[] { new LeaderboardScreen() });
        // The handler removes itself after the transition, so a later upload does not move this
        // screen again.
        SteamManager.Manager.Unsubscribe(SteamManager_ScoreUploaded);
    }

    public override void Draw(GameTime gameTime)
    {
        // The fade alpha is capped at 200 of 255.
        ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min(TransitionAlpha, 200));

        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

        ScreenManager.GraphicsDevice.Clear(Color.Black);

        spriteBatch.Begin(
                SpriteSortMode.Immediate,
                BlendState.AlphaBlend,
                SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone, null,
                ScreenManager.ScaleMatrix);

        // The texture from SetScore is drawn at its own size and tinted (50, 50, 50), which
        // darkens it behind the text.
        spriteBatch.Draw(overlay, overlay.Bounds, new Color(50, 50, 50, 255));

        header.Draw(spriteBatch);
        level.Draw(spriteBatch);
        controls.Draw(spriteBatch);

        spriteBatch.End();
    }
}
