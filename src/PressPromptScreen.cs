/*
 * A popup that covers the view with a single full-screen prompt image and closes on the first
 * menu-select press or, when keyboard and mouse is preferred, on a left click. The image is picked
 * once in Initialise from the preferred input type, so switching input while the popup is open
 * does not change it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

/// <summary>
/// Popup screen.
/// </summary>
internal sealed class PressPromptScreen : XNScreen
{
	#region Variables

	Texture2D logo;

	#endregion

	#region Constructors

	/// <summary>
	/// Initialises a new instance of <see cref="PressPromptScreen"/>.
	/// </summary>
	public PressPromptScreen ()
		: base ()
	{
		IsPopup = true;
		// With no transition time in either direction the popup appears and leaves at once.
		TransitionOnTime = TimeSpan.Zero;
		TransitionOffTime = TimeSpan.Zero;
	}

	#endregion

	#region Initialisation

	/// <summary>
	/// Handles initialisation.
	/// </summary>
	public override void Initialise ()
	{
		ContentManager content = ScreenManager.Game.Content;
		logo = XNInput.PreferredInputType == InputType.GamePad ? content.Load<Texture2D> (StringResolver.ResolveString (-387841255)) : content.Load<Texture2D> (StringResolver.ResolveString (-387841231));
	}
	#endregion

	#region Input Handling

	/// <summary>
	/// Handles the input.
	/// </summary>
	public override void HandleInput ()
	{
		PlayerIndex player;

		// The menu select is checked for ControllingPlayer; the mouse click counts for any player.
		if (XNInput.IsMenuSelect (ControllingPlayer, out player) || (XNInput.PreferredInputType == InputType.KeyboardAndMouse
			&& XNInput.IsNewMouseButtonPress (MouseButton.Left)))
		{
			ExitScreen ();
		}
	}

	#endregion

	/// <summary>
	/// Draws the prompt.
	/// </summary>
	/// <param name="gameTime">Game time.</param>
	public override void Draw (GameTime gameTime)
	{
		base.Draw (gameTime);

		SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
		Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

		spriteBatch.Begin (SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
			RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);
		// The image is stretched over the 1280 by 720 area under ScaleMatrix, the same size as the
		// safe area set in MainGame.
		spriteBatch.Draw (logo, new Rectangle (0, 0, 1280, 720), Color.White);

		spriteBatch.End ();
	}
}
