using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

/// <summary>
/// Popup intro that types five lines one character at a time, then fades out and hands over to
/// StartPromptScreen. Each text element shows the string at the same index.
/// </summary>
sealed class IntroScreen : XNScreen
{
    //content
    private ContentManager contentManager;
    private Texture2D background;

    //text elements
    private XNTextE[] text;
    private XNTextE fadingScreenText;
    private bool isBlinkText;
    private string[] textStrings;
    private int currentIndex;
    private TimeSpan timer;
    private int textIndex;
    private bool isSkipIntro;

    //typing sound
    private SoundEffect typing;

    //fading out
    private bool isFadingOut;
    private TimeSpan fadeTimer;
    private float fadeAlpha;

    public IntroScreen()
    {
        IsPopup = true;
    }

    /// <summary>
    /// Loads graphics content for this screen.
    /// </summary>
    public override void LoadContent()
    {
        //create content manager
        contentManager = ScreenManager.Game.Content;

        //load background
        background = contentManager.Load<Texture2D>("Menu/Intro");

        //create our text elements
        text = new XNTextE[5];
        // Rows sit 80 pixels apart from y = 200, centred on the viewport, so row 4 lands at y =
        // 520.
        textStrings = new string[5];
        for (int index = 0; index < text.Length; index++)
        {
            text[index] = new XNTextE(string.Empty);
            text[index].Position = new Vector2(ScreenManager.Viewport.Width / 2, 200 + index * 80);
        }

        //set the strings of the text elements
        textStrings[0] = "Ironvale Studios and Marsh Lane Games are proud to present:";
        textStrings[1] = "Die Hard DUNGEON";
        textStrings[2] = "Based on the original game by Alex Tamsin and Jo Peller";
        textStrings[3] = "A Marsh Lane Games HD Remake";
        textStrings[4] = "Press Any Key";

        fadingScreenText = new XNTextE("- Skip Intro -");
        // Placed 240 pixels left of row 1 so it takes that row's place once row 1 is cleared at
        // index 2.
        fadingScreenText.Position = new Vector2(text[1].Position.X - 240, text[1].Position.Y);
        fadingScreenText.Colour = Color.Red;

        //set fade alpha to 1
        fadeAlpha = 1.0f;

        //load the typing sound
        typing = contentManager.Load<SoundEffect>("Sound/Introtypingsound");

        base.LoadContent();
    }

    /// <summary>
    /// This method allows the screen to handle any input specific to what it does and responds to it
    /// </summary>
    public override void HandleInput()
    {
        PlayerIndex player;
        if (XNInput.IsMenuSelect(null, out player))
        {
            // A press during the first line does not arm skipping. Once set, the flag stays true
            // for the rest of the intro.
            isSkipIntro = currentIndex > 0;
        }
    }

    /// <summary>
    /// Update method. Called automatically by the Screen Manager.
    /// </summary>
    /// <param name="gameTime">This parameter reflects the game time. Which can be used to quickly time something if needed</param>
    /// <param name="otherScreenHasFocus">Determines if another screen has focus</param>
    /// <param name="coveredByOtherScreen">Determines if this screen is covered by other screens</param>
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // Passing false for coveredByOtherScreen keeps the typing running even when another screen
        // covers this popup.
        base.Update(gameTime, otherScreenHasFocus, false);

        if (ScreenState == XNScreenState.Active)
        {
            //check if we're fading out or not
            if (!isFadingOut)
            {
                // One timer serves both as the per-character delay and as the hold after a
                // finished line. It is reset after every character.
                timer += gameTime.ElapsedGameTime;

                //if we ran out of text, let's fade out
                if (textIndex == textStrings[currentIndex].Length)
                {
                    //skip if a key is hit, or 1 second has passed
                    if (timer.TotalSeconds >= 1 || isSkipIntro && currentIndex < textStrings.Length - 1)
                    {
                        currentIndex++;
                        textIndex = 0;
                        if (currentIndex == 2)
                        {   //show the blinking text, use text[1] so we don't have to redefine its position again
                            isBlinkText = true;
                            text[1].Text = "";
                        }
                        // isFadingOut must be set in the same step that makes currentIndex equal
                        // the array length. Otherwise the next frame would index textStrings past
                        // its end.
                        if (currentIndex == textStrings.Length)
                        {   //we're done the intro, so let's close this screen
                            isFadingOut = true;
                        }
                    }
                }
                else
                {
                    // One character every 50 ms, so a 20-character line takes about a second.
                    // While skipping, one character is added per frame.
                    if (timer.Milliseconds >= 50 || isSkipIntro)
                    {
                        textIndex++;
                        text[currentIndex].Text = textStrings[currentIndex].Substring(0, textIndex);
                        timer = TimeSpan.Zero;
                        if (!isSkipIntro)
                        {
                            //play typing sound if we're not skipping the intro
                            XNSound.Play(typing, volume: 0.5f, pan: -0.5f, pitch: 0);
                        }
                    }
                }
            }
            else
            {   //fade out
                // Alpha drops by 3 per second and reaches 0 after about 0.33 s. The screen then
                // stays blank until the one-second exit.
                fadeAlpha = MathHelper.Max(fadeAlpha - (3.0f * (float)gameTime.ElapsedGameTime.TotalSeconds), 0);
                fadeTimer += gameTime.ElapsedGameTime;
                if (fadeTimer.TotalSeconds >= 1)
                {
                    ExitScreen();
                    ScreenManager.AddScreen(new StartPromptScreen(), ControllingPlayer);
                }
            }
        }
    }

    /// <summary>
    /// Draw method. Called automatically by the Screen Manager.
    /// </summary>
    /// <param name="gameTime">This parameter reflects the game time. Which can be used to quickly time something if needed</param>
    public override void Draw(GameTime gameTime)
    {
        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        Viewport viewport = ScreenManager.Viewport;

        Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, 
            null, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);

        if (isBlinkText)
        {
            // Scaling a colour by alpha works as a fade under AlphaBlend, the same as for the text
            // rows below.
            fadingScreenText.Colour = Color.Red * fadeAlpha;
            fadingScreenText.Draw(spriteBatch);
        }
        for (int index = 0; index < text.Length; index++)
        {
            text[index].Colour = Color.White * fadeAlpha;
            text[index].Draw(spriteBatch);
        }
        spriteBatch.End();
    }
}
