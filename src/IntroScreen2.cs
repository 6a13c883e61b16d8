using System;
using System.Linq;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public sealed class IntroScreen2 : XNScreen
{
    XNSprite _image;
    bool _isWaiting;
    float _opacity;
    float _fadeAmount;
    float _pulseMin;
    float _pulseMax;
    TimeSpan _elapsed;
    XNTextE _prompt;
    public IntroScreen2()
    {
        IsPopup = true;
        _image = new XNSprite();
        // The prompt text is picked once, from the input type preferred at construction.
        _prompt = new XNTextE(XNInput.PreferredInputType == InputType.GamePad ?
            "Please press the A button to continue." :
            "Please press the space bar to continue.", Vector2.Zero,
            new Vector2(.7f), Color.White, XNTextAlignment.Center);
    }
    public override void Initialise()
    {
        // The image is centred in the safe area.
        _image.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);
        // The prompt sits centred under the image, near the safe area's bottom.
        _prompt.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Bottom - 50);
        _opacity = 1f;
        _fadeAmount = 0f;
        _pulseMin = 0.9f;
        _pulseMax = 1.1f;
        // While _isWaiting is set, input is ignored and the prompt is hidden.
        _isWaiting = true;
        _elapsed = TimeSpan.Zero;
    }
    public void ShowWithBackdrop(Texture2D texture)
    {
        _image.Initialise(texture);
        // The popup is reused, so each showing waits out its second again.
        _isWaiting = true;
        _elapsed = TimeSpan.Zero;
        XNMusic.Instance.Play(@"Sounds/BossMusic2", false);
        // Playback starts at position 14, not at the beginning.
        XNMusic.Instance.Song.Position = 14f;
    }
    /// <summary>
    /// The reward stays a second before it can be closed, so the press that led here does not
    /// close it unseen.
    /// </summary>
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        if (IsActive && _isWaiting)
        {
            _elapsed += gameTime.ElapsedGameTime;
            if (_elapsed.TotalSeconds >= 1)
            {
                _isWaiting = false;
            }
        }
    }

    public override void HandleInput()
    {
        PlayerIndex playerIndex;
        if (!_isWaiting)
        {
            // && binds tighter than ||, so menu select always counts. Space counts only when the
            // keyboard is preferred.
            if (XNInput.IsMenuSelect(ControllingPlayer, out playerIndex) ||
                XNInput.PreferredInputType == InputType.KeyboardAndMouse &&
                XNInput.IsNewKeyPress(Keys.Space, ControllingPlayer, out playerIndex)
                )
            {
                ExitScreen();
            }
        }
    }
    public override void Draw(GameTime gameTime)
    {
        // Darkening is capped at 175 so the screen underneath stays partly visible.
        ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min(TransitionAlpha, 175f));
        var spriteBatch = ScreenManager.SpriteBatch;
        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
            SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);
        _image.Draw(spriteBatch);
        if (!_isWaiting)
        {
            _prompt.Draw(spriteBatch);
        }
        spriteBatch.End();
    }
}
