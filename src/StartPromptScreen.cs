/*
 * Shows a pulsing PRESS START prompt as a popup screen and waits for the first A button or Enter
 * press. Either press records the preferred input type and moves to the main menu through a
 * loading screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

internal sealed class StartPromptScreen : XNScreen
{
    private XNTextE startText;

    public StartPromptScreen()
    {
        IsPopup = true;
    }

    public override void Initialise()
    {
        // The text is placed 50 units right of and 50 units above the centre of the safe area.
        startText = new XNTextE("PRESS START",
            new Vector2(ScreenManager.SafeArea.Center.X + 50,
            ScreenManager.SafeArea.Center.Y - 50));

        base.Initialise();
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        // Scale swings between 0.95 and 1.05, one full cycle every 2π/10, about 0.63 seconds.
        startText.Scale = new Vector2(1 + 0.05f * (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10));
    }

    public override void HandleInput()
    {
        PlayerIndex playerIndex;
        // The pad is checked first, so if both presses arrive in the same update the game pad
        // wins.
        if (XNInput.IsNewButtonPress(Buttons.A, null, out playerIndex))
        {
            XNInput.PreferredInputType = InputType.GamePad;
            TypedTextLoadingScreen.TransitionTo(ScreenManager, playerIndex, new XNScreen[] { new MainMenuScreen() });
        }
        else if (XNInput.IsNewKeyPress(Keys.Enter, null, out playerIndex))
        {
            XNInput.PreferredInputType = InputType.KeyboardAndMouse;
            TypedTextLoadingScreen.TransitionTo(ScreenManager, playerIndex, new XNScreen[] { new MainMenuScreen() });
        }
    }

    public override void Draw(GameTime gameTime)
    {
        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        // Point sampling with the manager's scale matrix draws the text scaled without smoothing.
        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);

        startText.Draw(spriteBatch);

        spriteBatch.End();
    }
}
