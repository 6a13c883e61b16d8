using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Core;

/// <summary>
/// Shows one of six full-screen images, chosen by index, over a scrolling background. A camera
/// zooms out from 1.5 to 1 at 0.1 a second, so the zoom-out takes five seconds. Once the screen is
/// active and fully zoomed out, ten more seconds pass before the music stops and the screen moves
/// on. Initialise sets the camera and starts a track that does not repeat, LoadContent loads the
/// image and background, and Update drives the scroll, zoom and timer.
/// </summary>
internal sealed class SplashScreen : XNScreen {
    private Texture2D image;
    private XNScrollingLayer background;
    private XNCamera2D camera;
    private TimeSpan elapsed;
    private int index;
    /// <summary>
    /// A one-shot flag: the first splash to finish after it is set reads it and clears it, then
    /// goes to the press-start screen.
    /// </summary>
    public static bool ReturnToTitle;

    public SplashScreen(int index) {
        this.index = index;
        this.TransitionOnTime = TimeSpan.FromSeconds (1.0);
        this.TransitionOffTime = TimeSpan.FromSeconds (1.0);
    }

    public override void Initialise() {
        this.camera = new XNCamera2D(this.ScreenManager.Viewport);
        // The camera is aimed at the centre of the 1280 by 720 area that Draw fills with the
        // image.
        this.camera.Position = new Vector2(640f, 360f);
        this.camera.Zoom = 1.5f;
        if (this.index == 0) {
            // Index 0 gets its own track and every other index shares one. Repeat is turned off
            // below so the track plays only once.
            XNMusic.Instance.Play(StringResolver.ResolveString(-387835744), false);
        }
        else {
            XNMusic.Instance.Play(StringResolver.ResolveString(-387835725), false);
        }
        MediaPlayer.IsRepeating = false;
        base.Initialise();
    }

    public override void LoadContent() {
        ContentManager content = this.ScreenManager.Game.Content;
        switch (this.index) {
            case 0:
                this.image = content.Load<Texture2D>(StringResolver.ResolveString(-387835764));
                break;

            case 1:
                this.image = content.Load<Texture2D>(StringResolver.ResolveString(-387835759));
                break;

            case 2:
                this.image = content.Load<Texture2D>(StringResolver.ResolveString(-387835653));
                break;

            case 3:
                this.image = content.Load<Texture2D>(StringResolver.ResolveString(-387835712));
                break;

            case 4:
                this.image = content.Load<Texture2D>(StringResolver.ResolveString(-387835689));
                break;

            case 5:
                this.image = content.Load<Texture2D>(StringResolver.ResolveString(-387835585));
                break;
        }
        this.background = new XNScrollingLayer(this.ScreenManager.Viewport);
        // The same texture is added twice, as two sprites for the scrolling layer.
        this.background.AddSprite(new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387835648))), false, false);
        this.background.AddSprite(new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387835648))), false, false);
        this.background.Initialise(XNScrollingLayer.ScrollDirection.Left, true);
        // The background is tinted red for index 0 only.
        this.background.Colour = ((this.index == 0) ? new Color(255, 50, 50, 255) : Color.White);
        base.LoadContent();
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
        base.Update (gameTime, otherScreenHasFocus, coveredByOtherScreen);
        this.background.Update(gameTime, 50f, -1f);
        // Max clamps the zoom to exactly 1f, so the equality test below becomes true and stays
        // true once the zoom-out ends.
        this.camera.Zoom = MathHelper.Max(this.camera.Zoom - (0.1f * (float) gameTime.ElapsedGameTime.TotalSeconds), 1f);
        // The ten-second count starts only while the screen is active and fully zoomed out. It
        // does not run during the one-second transition in or during the zoom.
        if (this.ScreenState == XNScreenState.Active && this.camera.Zoom == 1f) {
            this.elapsed += gameTime.ElapsedGameTime;
            if (this.elapsed.TotalSeconds >= 10.0) {
                // The game's elapsed time is reset so the next update does not try to catch up on
                // the time spent here. Repeat is turned back on so later music loops again.
                this.ScreenManager.Game.ResetElapsedTime();
                XNMusic.Instance.Stop (true);
                MediaPlayer.IsRepeating = true;
                // Set by whoever shows the splash on the way to the title (the launch's
                // SplashScreen2). Any other splash, such as an escaped run's, leads to the main
                // menu, for index 5 through the typed intro.
                if (SplashScreen.ReturnToTitle) {
                    SplashScreen.ReturnToTitle = false;
                    TypedTextLoadingScreen.TransitionTo(this.ScreenManager, this.ControllingPlayer, new XNScreen[] {
                                new PressStartScreen()
                            });
                }
                else if (this.index == 5) {
                    TypedTextLoadingScreen.TransitionTo(this.ScreenManager, this.ControllingPlayer, new XNScreen[] {
                                new IntroTypingScreen()
                            });
                }
                else {
                    TypedTextLoadingScreen.TransitionTo(this.ScreenManager, this.ControllingPlayer, new XNScreen[] {
                                new MainMenuScreen()
                            });
                }
            }
        }
    }

    public override void Draw(GameTime gameTime) {
        SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, this.ScreenManager.ScaleMatrix * this.camera.GetTransformation());
        this.background.Draw(spriteBatch);
        // The image is stretched over the full 1280 by 720 area. It is drawn through the camera
        // transform, so it shrinks along with the zoom.
        spriteBatch.Draw(this.image, new Rectangle(0, 0, 1280, 720), Color.White);
        spriteBatch.End();
    }
}
