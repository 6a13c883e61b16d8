/*
 * Shows the title's press-start screen. A centred logo fades in over about a second while a sound
 * plays. After that the logo pulses in scale and a prompt appears. Only once that intro has ended
 * does a menu-select press, or Space when keyboard and mouse are preferred, move on to the main
 * menu through the typed-text loading screen. Initialise resets the fade and pulse state, Update
 * advances it and copies scale and alpha into the logo sprite each frame, and Draw dims what lies
 * behind before drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

public sealed class PressStartScreen : XNScreen {
    private XNSprite logo;
    private bool introPlaying;
    private float scale;
    private float alpha;
    private float minScale;
    private float maxScale;
    private TimeSpan elapsed;
    private XNTextE prompt;

    /// <summary>
    /// The prompt text is chosen once, from the preferred input type at construction, so switching
    /// input devices while this screen is up does not change it.
    /// </summary>
    public PressStartScreen() {
        this.logo = new XNSprite();
        this.prompt = new XNTextE(((XNInput.PreferredInputType == InputType.GamePad) ? StringResolver.ResolveString(-387828502) : StringResolver.ResolveString(-387828603)), new Vector2(0f), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
    }

    public override void Initialise() {
        this.logo.Initialise(this.ScreenManager.Game.Content.Load<Texture2D>(StringResolver.ResolveString(-387828221)));
        this.logo.Position = new Vector2(this.ScreenManager.SafeArea.Center.X, this.ScreenManager.SafeArea.Center.Y);
        // The left-aligned prompt is centred under the logo by its own width, 120 above the
        // bottom of the safe area.
        this.prompt.Position = new Vector2(this.ScreenManager.SafeArea.Center.X - this.prompt.BoundingRectangle.Width / 2f, this.ScreenManager.SafeArea.Bottom - 120);
        this.scale = 1f;
        this.alpha = 0f;
        this.minScale = 0.9f;
        this.maxScale = 1.1f;
        this.introPlaying = true;
        this.elapsed = TimeSpan.Zero;
        XNSound.Play(this.ScreenManager.Game.Content.Load<SoundEffect>(StringResolver.ResolveString(-387828127)));
        base.Initialise();
    }

    /// <summary>
    /// Input is ignored while the intro plays, so an early press cannot skip the fade. Space is
    /// checked only when keyboard and mouse are the preferred input; menu-select is checked for the
    /// controlling player in either case.
    /// </summary>
    public override void HandleInput() {
        PlayerIndex playerIndex;
        if (!this.introPlaying && (XNInput.IsMenuSelect(this.ControllingPlayer, out playerIndex) || (XNInput.PreferredInputType == InputType.KeyboardAndMouse && XNInput.IsNewKeyPress(Keys.Space, this.ControllingPlayer, out playerIndex)))) {
            TypedTextLoadingScreen.TransitionTo(this.ScreenManager, this.ControllingPlayer, new XNScreen[] {
                        new MainMenuScreen()
                    });
        }
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        // Elapsed also grows during the intro but is not read there. It is zeroed when the fade
        // completes, so the pulse's sine always starts from zero.
        this.elapsed += gameTime.ElapsedGameTime;
        if (this.introPlaying) {
            // The logo fades in over the first second while the sound Initialise started plays;
            // then the prompt shows and input is taken.
            this.alpha = MathHelper.Min(this.alpha + (float) gameTime.ElapsedGameTime.TotalSeconds, 1f);
            // Min clamps alpha to exactly 1, so this test ends the intro on the very frame the
            // fade completes. At 60 frames a second that is after 60 steps of 1/60.
            if (this.alpha >= 1f) {
                this.introPlaying = false;
                this.elapsed = TimeSpan.Zero;
            }
        }
        else {
            // The logo then breathes between its smallest and largest scale, starting from 1, the
            // middle of the range, and taking about three seconds a breath.
            this.scale = MathHelper.Lerp(this.minScale, this.maxScale, ((float) Math.Sin(this.elapsed.TotalSeconds * 2.0) + 1f) / 2f);
        }
        // Both values are written every frame, in either phase. Multiplying white by alpha scales
        // every channel, which fades the logo in under alpha blending.
        this.logo.Scale = new Vector2(this.scale);
        this.logo.Colour = Color.White * this.alpha;
    }

    public override void Draw(GameTime gameTime) {
        // The dimming behind this screen follows the transition alpha but is capped at 175 of 255,
        // so whatever lies beneath stays faintly visible.
        this.ScreenManager.FadeBackBufferToBlack((int) MathHelper.Min(base.TransitionAlpha, 175f));
        SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, this.ScreenManager.ScaleMatrix);
        this.logo.Draw(spriteBatch);
        if (!this.introPlaying) {
            this.prompt.Draw(spriteBatch);
        }
        spriteBatch.End();
    }
}
