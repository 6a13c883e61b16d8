/*
 * Shows a popup of twenty centred text lines. After a one-second pause they scroll upward at 30
 * units a second, and the screen closes once the last line passes above the top. A menu-select
 * press closes it sooner, and so does a left click when keyboard and mouse are preferred.
 * Initialise lays out the lines, Update moves them and checks the exit, and Draw renders them in
 * one sprite batch with the screen manager's scale matrix.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

internal sealed class CreditsScreen : XNScreen
{
	public CreditsScreen()
	{
		// With both transition times zero, the screen appears and leaves at once.
		IsPopup = true;
		TransitionOnTime = TimeSpan.Zero;
		TransitionOffTime = TimeSpan.Zero;
	}

	public override void Initialise()
	{
		m_texts = new XNTextE[20];
		m_texts[0] = new XNTextE(StringResolver.ResolveString(-387833226), new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 100), new Vector2(1.5f), Color.Gray, XNTextAlignment.Center);
		m_texts[1] = new XNTextE(StringResolver.ResolveString(-387833273), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[0].Position.Y + 70f), new Vector2(1f), Color.White, XNTextAlignment.Center);
		m_texts[2] = new XNTextE(StringResolver.ResolveString(-387833257), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[1].Position.Y + 80f), new Vector2(0.8f), Color.White, XNTextAlignment.Center);
		m_texts[3] = new XNTextE(StringResolver.ResolveString(-387833206), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[2].Position.Y + 50f), new Vector2(0.8f), Color.White, XNTextAlignment.Center);
		m_texts[4] = new XNTextE(StringResolver.ResolveString(-387833107), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[3].Position.Y + 50f), new Vector2(0.6f), Color.White, XNTextAlignment.Center);
		m_texts[5] = new XNTextE(StringResolver.ResolveString(-387833090), new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Bottom + 30), new Vector2(1f), Color.Gray, XNTextAlignment.Center);
		m_texts[6] = new XNTextE(StringResolver.ResolveString(-387833142), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[5].Position.Y + 50f), new Vector2(0.8f), Color.White, XNTextAlignment.Center);
		m_texts[7] = new XNTextE(StringResolver.ResolveString(-387833127), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[6].Position.Y + 70f), new Vector2(1f), Color.Gray, XNTextAlignment.Center);
		m_texts[8] = new XNTextE(StringResolver.ResolveString(-387833273), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[7].Position.Y + 50f), new Vector2(0.6f), Color.White, XNTextAlignment.Center);
		m_texts[9] = new XNTextE(StringResolver.ResolveString(-387833041), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[8].Position.Y + 70f), new Vector2(1f), Color.Gray, XNTextAlignment.Center);
		m_texts[10] = new XNTextE(StringResolver.ResolveString(-387833038), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[9].Position.Y + 50f), new Vector2(0.6f), Color.White, XNTextAlignment.Center);
		m_texts[11] = new XNTextE(StringResolver.ResolveString(-387833068), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[10].Position.Y + 30f), new Vector2(0.6f), Color.White, XNTextAlignment.Center);
		m_texts[12] = new XNTextE(StringResolver.ResolveString(-387833011), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[11].Position.Y + 30f), new Vector2(0.6f), Color.White, XNTextAlignment.Center);
		m_texts[13] = new XNTextE(StringResolver.ResolveString(-387832921), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[12].Position.Y + 30f), new Vector2(0.6f), Color.White, XNTextAlignment.Center);
		m_texts[14] = new XNTextE(StringResolver.ResolveString(-387832957), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[13].Position.Y + 30f), new Vector2(0.6f), Color.White, XNTextAlignment.Center);
		m_texts[15] = new XNTextE(StringResolver.ResolveString(-387832861), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[14].Position.Y + 70f), new Vector2(1f), Color.Gray, XNTextAlignment.Center);
		m_texts[16] = new XNTextE(StringResolver.ResolveString(-387832848), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[15].Position.Y + 50f), new Vector2(0.6f), Color.White, XNTextAlignment.Center);
		m_texts[17] = new XNTextE(StringResolver.ResolveString(-387832874), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[16].Position.Y + 30f), new Vector2(0.6f), Color.White, XNTextAlignment.Center);
		m_texts[18] = new XNTextE(StringResolver.ResolveString(-387832818), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[17].Position.Y + 70f), new Vector2(1f), Color.Gray, XNTextAlignment.Center);
		m_texts[19] = new XNTextE(StringResolver.ResolveString(-387832813), new Vector2(ScreenManager.SafeArea.Center.X, m_texts[18].Position.Y + 50f), new Vector2(0.6f), Color.White, XNTextAlignment.Center);
		// Scrolling waits this long, counted down in Update.
		m_delayTime = TimeSpan.FromSeconds(1.0);
		base.Initialise();
	}

	public override void HandleInput()
	{
		PlayerIndex playerIndex;
		// Either input ends the credits early. The click counts only when keyboard and mouse are
		// the preferred input type.
		if (XNInput.IsMenuSelect(ControllingPlayer, out playerIndex) || (XNInput.PreferredInputType == InputType.KeyboardAndMouse && XNInput.IsNewMouseButtonPress(MouseButton.Left)))
		{
			ExitScreen();
		}
	}

	public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		// The timer keeps falling below zero after the pause, which only keeps the check true.
		this.m_delayTime -= gameTime.ElapsedGameTime;
		if (this.m_delayTime.TotalSeconds <= 0.0)
		{
			foreach (XNTextE text in this.m_texts)
			{
				text.Position = new Vector2(text.Position.X, text.Position.Y - 30f * (float)gameTime.ElapsedGameTime.TotalSeconds);
			}
		}
		if (this.m_texts[this.m_texts.Length - 1].Position.Y < -20f)
		{
			base.ExitScreen();
		}
	}

	public override void Draw(GameTime gameTime)
	{
		base.Draw(gameTime);
		SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
		// PointClamp samples the nearest texel, so scaled text keeps hard edges.
		spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);
		foreach (XNTextE text in this.m_texts)
		{
			text.Draw(spriteBatch);
		}
		spriteBatch.End();
	}

	/// <summary>
	/// Fixed at 20 entries; Update treats the last one as the end of the credits.
	/// </summary>
	private XNTextE[] m_texts;

	private TimeSpan m_delayTime;
}
