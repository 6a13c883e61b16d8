using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

/// <summary>
/// Popup that announces a level over the dimmed board: the level's number in the middle of the
/// screen for a few seconds, or until the player presses select.
/// </summary>
public sealed class LevelIntroScreen : XNScreen
{
    private XNTextE levelText;
    private TimeSpan timeLeft;

    public LevelIntroScreen()
    {
        IsPopup = true;
        TransitionOnTime = TimeSpan.FromSeconds(0.5);
        TransitionOffTime = TimeSpan.FromSeconds(0.5);
        levelText = new XNTextE();
    }

    /// <summary>
    /// GameScreen adds the screen first and sets the level after, so the screen is placed by the
    /// time this runs. Each call starts the display time again.
    /// </summary>
    public void SetLevel(int level)
    {
        levelText.Initialise(level.ToString(CultureInfo.InvariantCulture), new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y), 0f, new Vector2(3f), Color.White, XNTextAlignment.Center);
        timeLeft = TimeSpan.FromSeconds(3);
    }

    public override void HandleInput()
    {
        PlayerIndex player;
        if (XNInput.IsMenuSelect(ControllingPlayer, out player))
        {
            ExitScreen();
        }
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        if (IsActive)
        {
            timeLeft -= gameTime.ElapsedGameTime;
            if (timeLeft <= TimeSpan.Zero)
            {
                ExitScreen();
            }
        }
    }

    public override void Draw(GameTime gameTime)
    {
        ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);
        levelText.Colour = Color.White * (TransitionAlpha / 255f);
        levelText.Draw(spriteBatch);
        spriteBatch.End();
    }
}
