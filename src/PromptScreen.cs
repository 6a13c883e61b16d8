using System;

using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class PromptScreen : XNScreen
{
    protected XNSprite iconSprite;
    protected bool inputLocked;

    private float scale;
    private float alpha;
    private float minScale;
    private float maxScale;
    private TimeSpan timer;

    private bool hideContinue;

    private XNTextE continueMessage;

    public PromptScreen()
    {
        IsPopup = true;

        // Create sprite
        iconSprite = new XNSprite();

        // Create continue message
        continueMessage = new XNTextE(XNInput.PreferredInputType == InputType.GamePad ? StringResolver.ResolveString(-387828502) : StringResolver.ResolveString(-387828603), Vector2.Zero, new Vector2(0.7f), Color.White, XNTextAlignment.Right);
    }

    public override void Initialise()
    {
        // Position sprite to middle of the screen
        iconSprite.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);

        scale = 1f;
        alpha = 0.0f;
        minScale = 0.9f;
        maxScale = 1.1f;
        inputLocked = true;
        timer = TimeSpan.Zero;
        // Right-aligned, so it is placed by its right end, in the safe area's bottom-right corner.
        continueMessage.Position = new Vector2(ScreenManager.SafeArea.Right - 40, ScreenManager.SafeArea.Bottom - 40);
    }

    /// <summary>
    /// Set separately from Initialise. A true hideContinue hides the continue text and ignores
    /// continue input.
    /// </summary>
    public void InitialiseBackground(Texture2D background, bool hideContinue)
    {
        iconSprite.Initialise(background);
        this.hideContinue = hideContinue;
    }

    public override void HandleInput()
    {
        PlayerIndex player;

        if (!inputLocked && !hideContinue)
        {
            // Check for return to continue gameplay
            if (XNInput.IsMenuSelect(ControllingPlayer, out player) || (XNInput.PreferredInputType == InputType.KeyboardAndMouse && XNInput.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Space, ControllingPlayer, out player)))
            {
                ExitScreen();
            }
        }
    }

    /// <summary>
    /// As on the press-start screen: the image fades in over the first second with input locked,
    /// then the continue message shows, input is taken and the image breathes between its
    /// smallest and largest scale.
    /// </summary>
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        timer += gameTime.ElapsedGameTime;
        if (inputLocked)
        {
            alpha = MathHelper.Min(alpha + (float)gameTime.ElapsedGameTime.TotalSeconds, 1f);
            if (alpha >= 1f)
            {
                inputLocked = false;
                timer = TimeSpan.Zero;
            }
        }
        else
        {
            scale = MathHelper.Lerp(minScale, maxScale, ((float)Math.Sin(timer.TotalSeconds * 2.0) + 1f) / 2f);
        }
        iconSprite.Scale = new Vector2(scale);
        iconSprite.Colour = Color.White * alpha;
    }

    public override void Draw(GameTime gameTime)
    {
        // Alpha is capped at 175, so the screen behind stays partly visible even when fully
        // transitioned in.
        ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min(TransitionAlpha, 175f));

        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);


        // Draw sprite
        iconSprite.Draw(spriteBatch);

        // Draw continue message
        if (!inputLocked && !hideContinue)
        {
            continueMessage.Draw(spriteBatch);
        }

        spriteBatch.End();
    }
}
