/*
 * A popup that offers two options, shown as sprites under a title and a hint text. Initialise lays
 * everything out around the safe-area centre and starts an intro pulse. Update eases both options
 * through a narrowing scale range until the pulse settles, and only then does HandleInput react to
 * mouse hover and clicks, left/right menu input or the A/D keys, and menu select. Confirming a
 * choice plays a sound, uploads a score whose last digit records the choice, hides the cursor and
 * exits the screen. Draw dims whatever is behind the popup, then draws the sprites and texts.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

public sealed class ChoicePopupScreen : XNScreen
{
    protected XNSprite LeftOption;
    protected XNSprite RightOption;

    protected bool IsPulsing;

    private float pulseDir;
    private float pulse;

    private float minScale;
    private float maxScale;

    private XNTextE titleText;
    private XNTextE mouseText;

    /// <summary>
    /// 0 means the left option is highlighted and 1 the right. It starts at 0, which matches the
    /// left option being shown full size.
    /// </summary>
    private int currSelectionIndex;

    private SoundEffect menuSelectSound;

    //========================================================================================

    public ChoicePopupScreen(ContentManager content)
    {
        IsPopup = true;

        LeftOption = new XNSprite(content.Load<Texture2D>("textures/ui/door_open/accept"));
        RightOption = new XNSprite(content.Load<Texture2D>("textures/ui/door_open/reject"));

        titleText = new XNTextE("continue?", new Vector2(0F), new Vector2(0.7F), Color.White, XNTextAlignment.Center);

        mouseText = new XNTextE(XNInput.PreferredInputType == InputType.GamePad ? "(click to select)" : "(click the button to select it)", new Vector2(0F), new Vector2(1F), Color.White, XNTextAlignment.Center);

        menuSelectSound = content.Load<SoundEffect>("audio/menuselect");
    }

    //========================================================================================

    public override void Initialise()
    {
        LeftOption.Position = new Vector2(ScreenManager.SafeArea.Center.X - 300, ScreenManager.SafeArea.Center.Y + 100);
        RightOption.Position = new Vector2(ScreenManager.SafeArea.Center.X + 300, ScreenManager.SafeArea.Center.Y + 100);
        // The right option starts dimmed and at 0.8 scale, which marks the left option as the
        // default selection.
        RightOption.Scale = new Vector2(0.8F);
        RightOption.Colour = new Color(60, 60, 60);

        titleText.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 200);
        mouseText.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 100);

        // pulse runs from 0 to 1 and back at 5 per second. The bounds start 0.1 either side of 1
        // and close in on it.
        pulseDir = 1;
        pulse = 0;
        minScale = 0.9F;
        maxScale = 1.1F;

        IsPulsing = true;
        currSelectionIndex = 0;

        ScreenManager.CursorVisible = true;
    }

    //========================================================================================

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        if (IsPulsing)
        {
            pulse += pulseDir * 5 * (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Each bounce narrows the range from one side. Starting from 0.9..1.1, reaching the
            // top at about 0.2 s gives min 0.95, the bottom at about 0.4 s gives max 1.05, then
            // min becomes 1.0 at about 0.6 s and max 1.0 at about 0.8 s, which ends the pulse.
            if (pulse <= 0)
            {
                pulse = 0;
                pulseDir = 1;

                maxScale -= 0.05F;
            }
            else if (pulse >= 1)
            {
                pulse = 1;
                pulseDir = -1;

                minScale += 0.05F;
            }

            // Both options get the same eased scale, so during the intro they grow and shrink
            // together whatever the selection is.
            LeftOption.Scale = new Vector2(MathHelper.SmoothStep(minScale, maxScale, pulse));
            RightOption.Scale = new Vector2(MathHelper.SmoothStep(minScale, maxScale, pulse));

            // The 1.01 threshold catches maxScale after its two 0.05 steps despite float rounding.
            // The scales are then set back to the default-selection look.
            if (maxScale <= 1.01F)
            {
                LeftOption.Scale = Vector2.One;
                RightOption.Scale = new Vector2(0.8F);
                IsPulsing = false;
            }
        }
    }

    //========================================================================================

    public override void HandleInput()
    {
        PlayerIndex player = PlayerIndex.One;

        // All input is ignored until the intro pulse has finished.
        if (!IsPulsing)
        {
            if (XNInput.PreferredInputType == InputType.KeyboardAndMouse)
            {
                Vector2 mPos = XNInput.GetMousePosition();

                // Hovering over an option is enough to move the highlight to it; a new left click
                // while hovering confirms that option.
                if (XNMath.PointInRectangle(mPos, LeftOption.BoundingRectangle()))
                {
                    LeftOption.Scale = Vector2.One;
                    LeftOption.Colour = Color.White;

                    RightOption.Scale = new Vector2(0.8F);
                    RightOption.Colour = new Color(60, 60, 60);

                    currSelectionIndex = 0;

                    if (XNInput.IsNewMouseButtonPress(MouseButton.Left))
                    {
                        // Index 0 maps to 1 and index 1 maps to 2.
                        int selected = currSelectionIndex == 0 ? 1 : 2;

                        XNSound.Play(menuSelectSound);

                        // Next(100, 1000) gives 100 to 999, so the uploaded value is between 1001
                        // and 9992, with the choice in the last digit. For example, 437 * 10 + 2 =
                        // 4372 for the right option.
                        SteamManager.Manager.UploadRandomScore(XNMath.Random.Next(100, 1000) * 10 + selected);

                        ScreenManager.CursorVisible = false;

                        ExitScreen();
                    }
                }

                if (XNMath.PointInRectangle(mPos, RightOption.BoundingRectangle()))
                {
                    RightOption.Scale = Vector2.One;
                    RightOption.Colour = Color.White;

                    LeftOption.Scale = new Vector2(0.8F);
                    LeftOption.Colour = new Color(60, 60, 60);

                    currSelectionIndex = 1;

                    if (XNInput.IsNewMouseButtonPress(MouseButton.Left))
                    {
                        int selected = currSelectionIndex == 0 ? 1 : 2;

                        XNSound.Play(menuSelectSound);

                        SteamManager.Manager.UploadRandomScore(XNMath.Random.Next(100, 1000) * 10 + selected);

                        ScreenManager.CursorVisible = false;

                        ExitScreen();
                    }
                }
            }

            // Only one direction is acted on per frame, and the left check wins if both are
            // pressed.
            if (XNInput.IsMenuLeft(ControllingPlayer) || XNInput.IsNewKeyPress(XNInput.TranslateKeyFromQwerty(Keys.A), ControllingPlayer, out player))
            {
                LeftOption.Scale = Vector2.One;
                LeftOption.Colour = Color.White;

                RightOption.Scale = new Vector2(0.8F);
                RightOption.Colour = new Color(60, 60, 60);

                currSelectionIndex = 0;
            }
            else if (XNInput.IsMenuRight(ControllingPlayer) || XNInput.IsNewKeyPress(XNInput.TranslateKeyFromQwerty(Keys.D), ControllingPlayer, out player))
            {
                RightOption.Scale = Vector2.One;
                RightOption.Colour = Color.White;

                LeftOption.Scale = new Vector2(0.8F);
                LeftOption.Colour = new Color(60, 60, 60);

                currSelectionIndex = 1;
            }

            // Menu select confirms whichever index is current, whether it was last set by hovering
            // or by direction input.
            if (XNInput.IsMenuSelect(ControllingPlayer, out player))
            {
                int selected = currSelectionIndex == 0 ? 1 : 2;

                XNSound.Play(menuSelectSound);

                SteamManager.Manager.UploadRandomScore(XNMath.Random.Next(100, 1000) * 10 + selected);

                ScreenManager.CursorVisible = false;

                ExitScreen();
            }
        }
    }

    //========================================================================================

    public override void Draw(GameTime gameTime)
    {
        // The dimming is capped at 175, so the screen underneath stays partly visible while the
        // popup is up.
        ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min(TransitionAlpha, 175));

        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null);

        LeftOption.Draw(spriteBatch);
        RightOption.Draw(spriteBatch);

        titleText.Draw(spriteBatch);
        mouseText.Draw(spriteBatch);

        spriteBatch.End();
    }
}
