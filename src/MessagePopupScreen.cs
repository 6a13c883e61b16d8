/*
 * Shows a two-line popup that slides in from opposite screen edges, holds, then fades out and
 * closes itself. ShowMessage sets start and target positions and colours and resets the animation
 * state. Update then runs an entry phase followed by a hold-and-fade phase, and both phases share
 * the progress field. The exit motion depends on whether the message is positive. Once the title
 * is fully transparent, the screen either opens the tip dialog or exits.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class MessagePopupScreen : XNScreen
{
	private XNTextE titleText;
	private XNTextE messageText;
	/// <summary>
	/// True during the slide-in; false during the hold and fade.
	/// </summary>
	private bool isEntering;
	private TimeSpan holdTime;
	/// <summary>
	/// Animation fraction used by both phases: it runs from 0 to 1 for the slide-in, then counts up
	/// from 0 again for the fade.
	/// </summary>
	private float progress;
	private Vector2 titleStart;
	private Vector2 messageStart;
	private Vector2 titleTarget;
	private Vector2 messageTarget;
	private Color titleColour;
	private Color messageColour;
	private bool isPositive;
	public MessagePopupScreen()
	{
		base.IsPopup = true;
		this.titleText = new XNTextE();
		this.messageText = new XNTextE();
	}
	/// <summary>
	/// Needs ScreenManager already set, because positions come from its safe area. The title starts
	/// at x -400 and the message at x 1680, 50 px above and below centre.
	/// </summary>
	public void ShowMessage(string title, string message, bool positive)
	{
		this.isPositive = positive;
		this.titleStart = new Vector2(-400f, base.ScreenManager.SafeArea.Center.Y - 50);
		this.messageStart = new Vector2(1680f, base.ScreenManager.SafeArea.Center.Y + 50);
		this.titleTarget = new Vector2(base.ScreenManager.SafeArea.Center.X, base.ScreenManager.SafeArea.Center.Y - 50);
		this.messageTarget = new Vector2(base.ScreenManager.SafeArea.Center.X, base.ScreenManager.SafeArea.Center.Y + 50);
		this.titleColour = Color.White;
		this.messageColour = positive ? Color.Gold : Color.Red;
		this.titleText.Initialise(title, this.titleStart, 0f, new Vector2(1f), this.titleColour, XNTextAlignment.Center);
		this.messageText.Initialise(message, this.messageStart, 0f, new Vector2(2f), this.messageColour, XNTextAlignment.Center);
		this.isEntering = true;
		this.progress = 0f;
		this.holdTime = TimeSpan.Zero;
	}
	public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		if (this.isEntering)
		{
			// At 1.5 per second, the slide-in takes about two thirds of a second.
			this.progress += 1.5f * (float)gameTime.ElapsedGameTime.TotalSeconds;
			this.titleText.Position = Vector2.SmoothStep(this.titleStart, this.titleTarget, this.progress);
			this.messageText.Position = Vector2.SmoothStep(this.messageStart, this.messageTarget, this.progress);
			if (this.progress >= 1f)
			{
				this.isEntering = false;
				// Reset so the fade phase starts from zero.
				this.progress = 0f;
				return;
			}
		}
		else
		{
			this.holdTime += gameTime.ElapsedGameTime;
			// The text holds still for 1.5 seconds. At 3 per second, the fade then takes about a
			// third of a second.
			if (this.holdTime.TotalSeconds >= 1.5)
			{
				this.progress += 3f * (float)gameTime.ElapsedGameTime.TotalSeconds;
				this.titleText.Colour = Color.Lerp(this.titleColour, Color.Transparent, this.progress);
				this.messageText.Colour = Color.Lerp(this.messageColour, Color.Transparent, this.progress);
				// Positive messages split apart vertically; negative ones fall, spread sideways
				// and spin in opposite directions.
				if (this.isPositive)
				{
					this.titleText.Position = new Vector2(this.titleText.Position.X, this.titleText.Position.Y - 100f * (float)gameTime.ElapsedGameTime.TotalSeconds);
					this.messageText.Position = new Vector2(this.messageText.Position.X, this.messageText.Position.Y + 100f * (float)gameTime.ElapsedGameTime.TotalSeconds);
				}
				else
				{
					this.titleText.Position = new Vector2(this.titleText.Position.X - 200f * (float)gameTime.ElapsedGameTime.TotalSeconds, this.titleText.Position.Y + 200f * (float)gameTime.ElapsedGameTime.TotalSeconds);
					this.messageText.Position = new Vector2(this.messageText.Position.X + 200f * (float)gameTime.ElapsedGameTime.TotalSeconds, this.messageText.Position.Y + 200f * (float)gameTime.ElapsedGameTime.TotalSeconds);
					this.titleText.Rotation -= 1f * (float)gameTime.ElapsedGameTime.TotalSeconds;
					this.messageText.Rotation += 1f * (float)gameTime.ElapsedGameTime.TotalSeconds;
				}
				if (this.titleText.Colour.A == 0)
				{
					// Clearing the flag means the tip dialog opens only once. Returning skips the
					// exit check for this frame.
					if (SettingsStorage.Settings.ShowTips)
					{
						GameScreen.Instance.ShowTipDialog();
						SettingsStorage.Settings.ShowTips = false;
						return;
					}
					if (base.IsActive)
					{
						base.ExitScreen();
					}
				}
			}
		}
	}
	public override void Draw(GameTime gameTime)
	{
		SpriteBatch spriteBatch = base.ScreenManager.SpriteBatch;
		// The scale matrix maps these layout positions onto the actual screen.
		spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, base.ScreenManager.ScaleMatrix);
		this.titleText.Draw(spriteBatch);
		this.messageText.Draw(spriteBatch);
		spriteBatch.End();
	}
}
