using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

/// <summary>
/// Popup that asks the player to confirm a message. Select raises Accepted and closes it; cancel
/// closes it without raising anything, so the screen below carries on as before.
/// </summary>
internal sealed class ConfirmExitScreen : XNScreen
{
    private readonly XNTextE messageText;

    public event EventHandler<PlayerIndexEventArgs> Accepted;

    public ConfirmExitScreen(string message)
    {
        IsPopup = true;
        TransitionOnTime = TimeSpan.FromSeconds(0.2);
        TransitionOffTime = TimeSpan.FromSeconds(0.2);
        messageText = new XNTextE(message, new Vector2(640f, 340f), new Vector2(0.8f), Color.White, XNTextAlignment.Center);
    }

    public override void HandleInput()
    {
        PlayerIndex playerIndex;
        if (XNInput.IsMenuSelect(ControllingPlayer, out playerIndex))
        {
            if (Accepted != null)
            {
                Accepted(this, new PlayerIndexEventArgs(playerIndex));
            }
            ExitScreen();
        }
        else if (XNInput.IsMenuCancel(ControllingPlayer, out playerIndex))
        {
            ExitScreen();
        }
    }

    public override void Draw(GameTime gameTime)
    {
        // Darkens the screens below, so the question stands out while they stay visible.
        ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);
        messageText.Colour = Color.White * (TransitionAlpha / 255f);
        messageText.Draw(spriteBatch);
        spriteBatch.End();
    }
}
