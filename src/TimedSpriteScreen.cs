/*
 * Popup that shows one texture at the centre of the safe area, shifting it by up to 10 pixels on
 * each axis every update, and exits once the given duration has elapsed. Draw dims what is behind
 * it before drawing the sprite.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;


public sealed class TimedSpriteScreen : XNScreen
{
    private XNSprite sprite;
    private TimeSpan remainingTime;

    public TimedSpriteScreen(Texture2D texture, TimeSpan duration)
    {
        this.IsPopup = true;
        this.sprite = new XNSprite(texture);
        this.remainingTime = duration;
    }

    public override void Initialise()
    {
        this.sprite.Position = new Microsoft.Xna.Framework.Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        // When time runs out, the screen exits and returns before moving the sprite. A duration of
        // zero exits on the first update.
        this.remainingTime -= gameTime.ElapsedGameTime;
        if (this.remainingTime.TotalSeconds <= 0)
        {
            base.ExitScreen();
            return;
        }

        this.sprite.Position = new Microsoft.Xna.Framework.Vector2(ScreenManager.SafeArea.Center.X + XNMath.RandomBetween(-10, 10),
         ScreenManager.SafeArea.Center.Y + XNMath.RandomBetween(-10, 10));
    }

    public override void Draw(GameTime gameTime)
    {
        // The fade amount is the transition alpha capped at 50.
        ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min(this.TransitionAlpha, 50));

        var spriteBatch = ScreenManager.SpriteBatch;

        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);

        this.sprite.Draw(spriteBatch);

        spriteBatch.End();
    }
}
