using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Core;

/// <summary>
/// Popup screen that covers the view with a black overlay and shows a shield that fades out once a
/// second or less of its time is left.
/// </summary>
sealed class SplashScreen2 : XNScreen
{
    private ContentManager content;
    private Texture2D sprOverlay;
    private XNAnimatedSprite sprShield;
    private TimeSpan timeLeft = TimeSpan.FromSeconds(3.0);
    private float overlayOpacity;
    private bool handedOver;
    /// <summary>
    /// Kept in the 0 to 1 range; a fade from 1 at 3 per second reaches 0 after about a third of a
    /// second.
    /// </summary>
    private float shieldOpacity;
    private int i = 1;

    public SplashScreen2()
    {
        TransitionOnTime = TimeSpan.FromSeconds(1.0);
        // A zero off-transition removes the screen at once, with no fade when it closes.
        TransitionOffTime = TimeSpan.FromSeconds(0.0);
        IsPopup = true;
    }

    public override void Initialise()
    {
        base.Initialise();

        overlayOpacity = 1.0f;
    }

    public override void LoadContent()
    {
        content = ScreenManager.Game.Content;

        sprOverlay = content.Load<Texture2D>("LevelTransition");
        sprShield = new XNAnimatedSprite();
        sprShield.CurrentAnimation.Initialise(content.Load<Texture2D>("Shield"), new Vector2(320), "Shield", 0.2f, XNAnimationFrameDirection.Forward, false);
        // Centred horizontally, 50 pixels above the vertical centre.
        sprShield.Position = new Vector2(ScreenManager.Viewport.Width / 2, ScreenManager.Viewport.Height / 2 - 50);
        sprShield.Scale = new Vector2(.8f);

        base.LoadContent();
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        // The time runs once the shield has faded in, so it stays in full view for two seconds
        // before its last-second fade in Draw.
        if (ScreenState == XNScreenState.Active && !handedOver)
        {
            timeLeft -= gameTime.ElapsedGameTime;
            if (timeLeft <= TimeSpan.Zero)
            {
                // Handed over once to the title splash, which covers the backdrop; the backdrop
                // stays beneath it until the splash's loading screen clears the stack.
                handedOver = true;
                ExitScreen();
                // The launch's splash leads on to the title.
                SplashScreen.ReturnToTitle = true;
                ScreenManager.AddScreen(new SplashScreen(0), ControllingPlayer);
            }
        }
    }

    public override void Draw(GameTime gameTime)
    {
        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        Viewport viewport = ScreenManager.Viewport;
        Rectangle overlayRectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);

        // In the last second fade out the shield, otherwise it follows the transition
        if (timeLeft.TotalSeconds <= 1.0)
            shieldOpacity = MathHelper.Max(shieldOpacity - 3.0f * (float)gameTime.ElapsedGameTime.TotalSeconds, 0.0f);
        else
            shieldOpacity = TransitionAlpha / (float)byte.MaxValue;


        // Begin
        spriteBatch.Begin(SpriteSortMode.Immediate,
                          BlendState.AlphaBlend,
                          SamplerState.LinearClamp,
                          DepthStencilState.None,
                          RasterizerState.CullNone,
                          null,
                          ScreenManager.ScaleMatrix);

        // Overlay
        spriteBatch.Draw(sprOverlay, overlayRectangle, Color.Black * overlayOpacity);

        // Shield
        sprShield.Colour = Color.White * shieldOpacity;
        // Drawn after the overlay so that immediate sort mode puts the shield on top.
        sprShield.Draw(gameTime.ElapsedGameTime, spriteBatch);

        // End
        spriteBatch.End();
    }
}
