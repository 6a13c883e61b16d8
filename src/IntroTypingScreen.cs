/*
 * Plays an intro sequence in three phases, all driven from Update. First, an animation runs, and
 * each frame change sets off a white flash; frame 1 slows the animation, and frame 3 starts music,
 * reveals a scaled overlay and tints the background red. Two seconds after frame 4, the full text
 * is typed one character at a time with a sound. Two seconds after the last character, the screen
 * hands over to the main menu through a loading screen. One timer field is shared by the frame-4
 * wait, the typing pace and the final pause, and Draw layers everything before the flash and the
 * transition fade.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Core;
#endregion

internal sealed class IntroTypingScreen : XNScreen
{
    #region Fields

    // Visuals
    private XNScrollingLayer background;
    private Texture2D introTexture;
    private Texture2D overlayTexture;
    private XNSprite overlaySprite;
    private XNAnimatedSprite introAnimation;

    // Flash
    private bool isFlashing;
    private Color flashColour;
    private float flashAmount;
    private Texture2D flashTexture;

    // Logic
    private int lastFrameIndex;
    /// <summary>
    /// Never reset between the frame-4 wait and the start of typing, so typing begins with a value
    /// of at least two seconds already in it.
    /// </summary>
    private TimeSpan timer;

    // Typed text
    private XNTextE typedText;
    private string fullText;
    /// <summary>
    /// Count of characters of fullText shown so far; it is the Substring length, so it must never
    /// exceed fullText.Length.
    /// </summary>
    private int typedLength;
    private bool isTyping;
    private SoundEffect typeSound;

    #endregion

    #region Initialisation

    public IntroTypingScreen()
    {
        TransitionOnTime = TimeSpan.FromSeconds(1.0);
        TransitionOffTime = TimeSpan.FromSeconds(1.0);
    }

    #endregion

    #region Core

    /// <summary>
    /// Screen-level transitions run in the base call, and the background scrolls on every call,
    /// even when the screen is not active.
    /// </summary>
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        background.Update(gameTime, 50f, -1f);

        if (ScreenState == XNScreenState.Active)
        {
            if (isTyping)
            {
                timer += gameTime.ElapsedGameTime;
                // When the text is complete the timer keeps running. Because the timer was zeroed
                // after the last character, the two seconds are counted from that character.
                if (typedLength == fullText.Length)
                {
                    // Move on to the main menu once the text has been shown
                    if (timer.TotalSeconds >= 2.0)
                    {
                        TypedTextLoadingScreen.TransitionTo(ScreenManager, ControllingPlayer,
                            new XNScreen[] { new MainMenuScreen() });
                    }
                }
                else if (timer.Milliseconds >= 200)
                {
                    // Type the next character
                    typedLength++;
                    typedText.Text = fullText.Substring(0, typedLength);
                    timer = TimeSpan.Zero;
                    XNSound.Play(typeSound, 0.5f, -0.5f, 0f);
                }
            }
            else if (lastFrameIndex != introAnimation.AnimationController.FrameIndex)
            {
                isFlashing = true;
                lastFrameIndex = introAnimation.AnimationController.FrameIndex;
                if (lastFrameIndex == 1)
                {
                    introAnimation.CurrentAnimation.FrameTime = 2f;
                }
                else if (lastFrameIndex == 3)
                {
                    XNMusic.Instance.Play(StringResolver.ResolveString(-387838242), false);
                    overlaySprite.Initialise(overlayTexture);
                    overlaySprite.Scale = new Vector2(4f);
                    // Places the overlay at 1280 minus half its width and 720 minus half its
                    // height, after the 4x scale is applied so that the scaled size is used.
                    overlaySprite.Position = new Vector2(
                        1280f - overlaySprite.Width / 2f,
                        720f - overlaySprite.Height / 2f);
                    background.Colour = Color.Red;
                }
            }
            else if (lastFrameIndex == 4)
            {
                timer += gameTime.ElapsedGameTime;
                if (timer.TotalSeconds >= 2.0)
                {
                    isTyping = true;
                }
            }
        }

        // Runs outside the active check, so a started flash fades out even during a transition.
        if (isFlashing)
        {
            // The colour is taken before flashAmount grows, and at 2 per second it reaches 1 in
            // about 0.5 s. At 60 fps that is about 30 frames, after which alpha reads 0 and the
            // flash ends.
            flashColour = Color.Lerp(Color.White, Color.Transparent, flashAmount);
            flashAmount += 2f * (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (flashColour.A == 0)
            {
                isFlashing = false;
                flashAmount = 0f;
            }
        }
    }

    #endregion

    #region Drawing

    public override void Draw(GameTime gameTime)
    {
        base.Draw(gameTime);

        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp,
            DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);

        background.Draw(spriteBatch);
        overlaySprite.Draw(spriteBatch);
        introAnimation.Draw(gameTime.ElapsedGameTime, spriteBatch);
        typedText.Draw(spriteBatch);

        if (isFlashing)
        {
            // Covers the whole 1280x720 area; it is drawn after every other layer so it tints all
            // of them.
            spriteBatch.Draw(flashTexture, new Rectangle(0, 0, 1280, 720), flashColour);
        }

        spriteBatch.End();

        // TransitionAlpha rises to 255 when fully on, giving a fade amount of 0. During a
        // transition the back buffer darkens in proportion.
        ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
    }

    #endregion
}
