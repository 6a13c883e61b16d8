using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;

/// <summary>
/// Main menu screen.
/// </summary>
internal sealed class MainMenuScreen : MenuScreen
{
	#region Constants and Variables

	#region Ribbons

	XNScrollingLayer floorLayer;
	XNScrollingLayer wallLayer;

	#endregion

	#region Logo Items

	XNSprite logo;
	XNTextE exitText;
	XNTextE footerText;

	#endregion

	#region Snowflakes

	XNAnimatedSprite animatedSprite;

	XNSprite windows;

	XNSprite diehard;

	XNSprite dungeon;

	XNSprite foreground;

	XNSprite ribbon;

	List<Texture2D> snowflakeTextures;

	XNPool<DecorativeSprite> snowflakePool;

	#endregion

	#region New Game Stuff
	Vector2 originalZoom;
	Vector2 actualZoom;
	bool zoomingIn;
	bool zoomingOut;
	Vector2 originalPosition;
	Vector2 targetPosition;
	TimeSpan originalRotationMaxDuration;
	TimeSpan originalRotationMinDuration;
	bool newGameShake;
	TimeSpan newGameShakeTimer;
	float newGameShakeFactor;
	bool newGameFade;
	Color newGameFadeColour;
	float newGameFadeFactor;
	float originalNewGameShakeAmount;
	float zoomSpeed;
	float zoomFactor;
	Color startColour;
	Color endColour;

	XNParticleSystem chainsParticleSystem;

	bool smashedLogo;
	bool startingNewGame;
	TimeSpan droppedTimeElapsed;
	TimeSpan timeElapsedSinceBgInitiated;

	PlayerIndex playerIndex;
	#endregion

	#region Camera
	XNCamera2D camera;
	#endregion

	#region Switch On
	float powerLevel;
	Texture2D battery;
	bool switchedOff;
	TimeSpan timeElapsedSwitchedOff;
	float flickerAmount;
	float flickerTimer;
	float flickerSpeed;

	Vector2 diehardPosition;
	Vector2 dungeonPosition;
	Vector2 ribbonPosition;
	Vector2 diehardVelocity;
	Vector2 dungeonVelocity;
	Vector2 ribbonVelocity;

	SoundEffect switchOffSound;
	SoundEffect revealSound;
	SoundEffect newGameSound;
	SoundEffect clickSound;
	#endregion

	#endregion

	#region Constructor

	/// <summary>
	/// Initialises a new instance of <see cref="MainMenuScreen"/>.
	/// </summary>
	public MainMenuScreen ()
		: base (string.Empty)
	{
		TransitionOnTime = TimeSpan.Zero;
		TransitionOffTime = TimeSpan.Zero;
	}

	#endregion

	#region Initialisation

	/// <summary>
	/// Initialises this instance.
	/// </summary>
	public override void Initialise ()
	{	
		exitText = new XNTextE (XNInput.PreferredInputType == InputType.GamePad ? StringResolver.ResolveString (-387841753) : StringResolver.ResolveString (-387841834), Vector2.Zero, new Vector2 (0.7f),
			Color.White, XNTextAlignment.Left);
		footerText = new XNTextE (StringResolver.ResolveString (-387841738), Vector2.Zero, new Vector2 (0.5f),
			Color.Gray, XNTextAlignment.Center);

		// With the 1280x720 safe area this puts the entries at (640, 345).
		SetEntriesPosition (new Vector2 (ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 15));

		// Variable numbers do not follow the display order; AddEntry below gives new game,
		// statistics, second menu, options (menuEntry5), then credits (menuEntry4).
		MenuEntry menuEntry = new MenuEntry (StringResolver.ResolveString (-387841670), this);
		MenuEntry menuEntry2 = new MenuEntry (StringResolver.ResolveString (-387841679), this);
		MenuEntry menuEntry3 = new MenuEntry (StringResolver.ResolveString (-387841715), this);
		MenuEntry menuEntry5 = new MenuEntry (StringResolver.ResolveString (-387832678), this);
		MenuEntry menuEntry4 = new MenuEntry (StringResolver.ResolveString (-387841698), this);

		menuEntry.Scale = new Vector2 (0.8f);
		menuEntry2.Scale = new Vector2(0.6f);
		menuEntry3.Scale = new Vector2 (0.6f);
		menuEntry4.Scale = new Vector2 (0.6f);
		menuEntry5.Scale = new Vector2(0.6f);



		menuEntry.Selected += NewGameEntrySelected;
		menuEntry2.Selected += ShowStatistics;
		menuEntry3.Selected += ShowSecondMenu;
		menuEntry4.Selected += ShowCredits;
		menuEntry5.Selected += ShowOptionsMenu;

		AddEntry (menuEntry);
		AddEntry (menuEntry2);
		AddEntry (menuEntry3);
		AddEntry (menuEntry5);
		AddEntry (menuEntry4);

		// With the 1280x720 safe area the exit text sits at (1080, 650) and the footer at (640,
		// 705).
		exitText.Position = new Vector2 (ScreenManager.SafeArea.Right - 200, ScreenManager.SafeArea.Bottom - 70);
		footerText.Position = new Vector2 (ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Bottom - 15);

		camera = new XNCamera2D (ScreenManager.Viewport);
		// (640, 360) is the centre of the 1280x720 layout.
		camera.Position = new Vector2 (640, 360);

		// Starts switched off, so HandleInput ignores input and Draw hides the exit and footer
		// text and the menu entries.
		switchedOff = true;
		flickerAmount = 0f;
		flickerSpeed = 0f;
		flickerTimer = 0f;

		XNMusic.Instance.Stop (true);
		ScreenManager.CursorVisible = true;

		base.Initialise ();
	}
	#endregion

	#region First Selected

	void NewGameEntrySelected (object sender, PlayerIndexEventArgs e)
	{
		// Kept for CancelMenu; until a new game is chosen it holds its default, PlayerIndex.One.
		playerIndex = e.GetPlayerIndex ();
		NewGame ();
	}

	#endregion

	#region Statistics

	void ShowStatistics (object sender, PlayerIndexEventArgs e)
	{
		ScreenManager.AddScreen (new StatisticsScreen (), e.GetPlayerIndex ());
	}

	#endregion

	#region Second Menu

	void ShowSecondMenu (object sender, PlayerIndexEventArgs e)
	{
		TypedTextLoadingScreen.TransitionTo (ScreenManager, ControllingPlayer, new XNScreen[] { new MainMenuScreen2 () });
	}

	#endregion

	#region Options

	void ShowOptionsMenu (object sender, PlayerIndexEventArgs e)
	{
		ScreenManager.AddScreen (new SettingsScreen (), e.GetPlayerIndex ());
	}

	#endregion

	#region Credits

	void ShowCredits (object sender, PlayerIndexEventArgs e)
	{
		ScreenManager.AddScreen (new CreditsScreen (), e.GetPlayerIndex ());
	}
	#endregion

	#region Input Handling

	/// <summary>
	/// Handles the input.
	/// </summary>
	public override void HandleInput ()
	{
		// Input is ignored while the logo is smashed, a new game is starting or the screen is
		// switched off.
		if (!smashedLogo && !startingNewGame && !switchedOff)
		{ 
			base.HandleInput ();

			if (XNInput.PreferredInputType == InputType.KeyboardAndMouse && XNInput.IsNewMouseButtonPress(MouseButton.Left))
			{
				Vector2 position = XNInput.GetMousePosition ();

				if (XNMath.PointInRectangle (position, exitText.BoundingRectangle))
				{
					CancelMenu ();
				}
			}
		}
	}

	/// <summary>
	/// Raises the menu cancelled event.
	/// </summary>
	protected override void CancelMenu ()
	{
		// Only gamepad input gets a confirmation screen; mouse and keyboard exit at once.
		if (XNInput.PreferredInputType == InputType.GamePad)
		{
			string text = StringResolver.ResolveString (-387841304);

			ConfirmExitScreen screen = new ConfirmExitScreen (text);
			screen.Accepted += FinalQuitGameSelected;

			ScreenManager.AddScreen (screen, playerIndex);
			return;
		}

		ScreenManager.Game.Exit ();
	}

	/// <summary>
	/// Handles quit confirmation.
	/// </summary>
	void FinalQuitGameSelected (object sender, PlayerIndexEventArgs e)
	{
		ScreenManager.Game.Exit ();
	}

	/// <summary>
	/// Starts a new game.
	/// </summary>
	void NewGame ()
	{
		startingNewGame = true;
		XNSound.Play (newGameSound, 1f, -0.5f, -1f);

		XNMusic.Instance.Stop (true);
		ScreenManager.CursorVisible = false;

	}
	#endregion

	#region Draw
	/// <summary>
	/// Draw the specified gameTime.
	/// </summary>
	/// <param name="gameTime">Game time.</param>
	public override void Draw (GameTime gameTime)
	{
		SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

		// The shake applies only while this is the only screen.
		if (newGameShake && ScreenManager.GetScreens ().Length == 1)
		{
			// The range is 2 times the factor minus 5, so a factor of 5 gives -5 to 5 and a factor
			// of 2 gives -5 to -1.
			Matrix randomOffset = Matrix.CreateTranslation (new Vector3 ((float)(XNMath.Random.NextDouble () * newGameShakeFactor * 2 - 5), 
				                     (float)(XNMath.Random.NextDouble () * newGameShakeFactor * 2 - 5),
				                     0f));
			// The offset is applied last, so it moves the image in output pixels regardless of
			// scale or camera zoom.
			spriteBatch.Begin (SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
				RasterizerState.CullNone, null, ScreenManager.ScaleMatrix * camera.GetTransformation () * randomOffset);
		}
		else
		{
			spriteBatch.Begin (SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
				RasterizerState.CullNone, null, ScreenManager.ScaleMatrix * camera.GetTransformation ());
		}

		floorLayer.Draw (spriteBatch);
		wallLayer.Draw (spriteBatch);
		chainsParticleSystem.Draw (spriteBatch);

		if (!smashedLogo)
		{	
			if (ScreenManager.GetScreens ().Length == 1)
			{
				// Passing zero elapsed time freezes the animation while zooming in.
				animatedSprite.Draw (zoomingIn ? TimeSpan.Zero : gameTime.ElapsedGameTime, spriteBatch);

				if (!startingNewGame && !switchedOff)
				{
					exitText.Draw (spriteBatch);
					footerText.Draw (spriteBatch);
				}
			}
		}
		else
		{
			ribbon.Draw (spriteBatch);
			diehard.Draw (spriteBatch);
			dungeon.Draw (spriteBatch);
		}
	
		// Logo, foreground and snowflakes are hidden whenever another screen, such as a popup, is
		// on the stack.
		if (ScreenManager.GetScreens ().Length == 1)
		{
			logo.Draw (spriteBatch);
			windows.Draw (spriteBatch);
			foreground.Draw (spriteBatch);

			foreach (XNPool<DecorativeSprite>.Node s in snowflakePool.ActiveNodes)
			{
				s.Item.Draw (spriteBatch);
			}
		}

		spriteBatch.End ();

		// Menu entries are drawn only while the menu accepts input and no other screen is open.
		if (!smashedLogo && !switchedOff && !startingNewGame && ScreenManager.GetScreens ().Length == 1)
		{
			base.Draw (gameTime);
		}
		if (newGameFade)
		{
			// Drawn in its own batch without the camera or shake so the fade always covers the
			// whole 1280x720 area.
			spriteBatch.Begin (SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
				RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);
			spriteBatch.Draw (battery, new Rectangle (0, 0, 1280, 720), newGameFadeColour);
			spriteBatch.End ();
		}
	}
	#endregion

	/// <summary>
	/// Represents a decorative sprite.
	/// </summary>
	sealed class DecorativeSprite : XNSprite
	{
		Vector2 velocity;
		float velocityXFactor;
		/// <summary>
		/// Indicates whether the sprite is active.
		/// </summary>
		public bool IsActive;
	}
}
