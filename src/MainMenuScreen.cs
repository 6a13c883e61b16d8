using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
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
	TimeSpan snowflakeTimer;

	PlayerIndex playerIndex;
	#endregion

	#region Camera
	XNCamera2D camera;
	#endregion

	#region Switch On
	float powerLevel;
	Texture2D fadeTexture;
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

		MenuEntry newGameEntry = new MenuEntry (StringResolver.ResolveString (-387841670), this);
		MenuEntry statisticsEntry = new MenuEntry (StringResolver.ResolveString (-387841679), this);
		MenuEntry secondMenuEntry = new MenuEntry (StringResolver.ResolveString (-387841715), this);
		MenuEntry optionsEntry = new MenuEntry (StringResolver.ResolveString (-387832678), this);
		MenuEntry creditsEntry = new MenuEntry (StringResolver.ResolveString (-387841698), this);

		newGameEntry.Scale = new Vector2 (0.8f);
		statisticsEntry.Scale = new Vector2(0.6f);
		secondMenuEntry.Scale = new Vector2 (0.6f);
		creditsEntry.Scale = new Vector2 (0.6f);
		optionsEntry.Scale = new Vector2(0.6f);



		newGameEntry.Selected += NewGameEntrySelected;
		statisticsEntry.Selected += ShowStatistics;
		secondMenuEntry.Selected += ShowSecondMenu;
		creditsEntry.Selected += ShowCredits;
		optionsEntry.Selected += ShowOptionsMenu;

		AddEntry (newGameEntry);
		AddEntry (statisticsEntry);
		AddEntry (secondMenuEntry);
		AddEntry (optionsEntry);
		AddEntry (creditsEntry);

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

	/// <summary>
	/// Loads the scene, the title and the pieces it breaks into, the snowflakes and the sounds.
	/// </summary>
	public override void LoadContent ()
	{
		ContentManager content = ScreenManager.Game.Content;

		// Two copies of one texture per layer, so each wraps round and scrolls without end; the
		// floor is drawn first and the wall over it.
		floorLayer = new XNScrollingLayer (ScreenManager.Viewport);
		floorLayer.AddSprite (new XNSprite (content.Load<Texture2D> ("Images/MainMenu/Floor")), false, false);
		floorLayer.AddSprite (new XNSprite (content.Load<Texture2D> ("Images/MainMenu/Floor")), true, false);
		floorLayer.Initialise (XNScrollingLayer.ScrollDirection.Left, true);
		wallLayer = new XNScrollingLayer (ScreenManager.Viewport);
		wallLayer.AddSprite (new XNSprite (content.Load<Texture2D> ("Images/MainMenu/Wall")), false, false);
		wallLayer.AddSprite (new XNSprite (content.Load<Texture2D> ("Images/MainMenu/Wall")), true, false);
		wallLayer.Initialise (XNScrollingLayer.ScrollDirection.Left, true);

		// The animated title hangs above the entries; its pieces start where they sit in it.
		animatedSprite = new XNAnimatedSprite ();
		animatedSprite.CurrentAnimation.Initialise (content.Load<Texture2D> ("Images/MainMenu/Title"), new Vector2 (600, 200), "Title", 0.1f, XNAnimationFrameDirection.Forward);
		animatedSprite.Position = new Vector2 (ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Top + 160);
		diehardPosition = animatedSprite.Position + new Vector2 (0, -50);
		dungeonPosition = animatedSprite.Position + new Vector2 (0, 30);
		ribbonPosition = animatedSprite.Position + new Vector2 (0, 80);
		diehard = new XNSprite (content.Load<Texture2D> ("Images/MainMenu/DieHard"), diehardPosition);
		dungeon = new XNSprite (content.Load<Texture2D> ("Images/MainMenu/Dungeon"), dungeonPosition);
		ribbon = new XNSprite (content.Load<Texture2D> ("Images/MainMenu/Ribbon"), ribbonPosition);

		// Logo, windows and foreground are drawn over the exit and footer texts, so they keep
		// clear of the bottom right and the bottom centre.
		logo = new XNSprite (content.Load<Texture2D> ("Images/MainMenu/Logo"), new Vector2 (ScreenManager.SafeArea.Left + 160, ScreenManager.SafeArea.Bottom - 80));
		windows = new XNSprite (content.Load<Texture2D> ("Images/MainMenu/Windows"), new Vector2 (ScreenManager.SafeArea.Left + 160, ScreenManager.SafeArea.Center.Y - 40));
		foreground = new XNSprite (content.Load<Texture2D> ("Images/MainMenu/Foreground"), new Vector2 (ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Top + 24));

		snowflakeTextures = new List<Texture2D> ();
		for (int i = 0; i < 3; i++)
		{
			snowflakeTextures.Add (content.Load<Texture2D> ("Images/MainMenu/Snowflake" + i.ToString ()));
		}
		snowflakePool = new XNPool<DecorativeSprite> (60);

		chainsParticleSystem = new SparkBurstSystem (content.Load<Texture2D> ("Images/MainMenu/ChainSpark"), 80);

		// The full-screen texture the new game fades through, from clear to black.
		fadeTexture = content.Load<Texture2D> ("LevelTransition");
		startColour = Color.Transparent;
		endColour = Color.Black;

		// A shake factor of 5 moves the view evenly either way (see Draw); the camera then zooms
		// in on the floor below the title.
		originalNewGameShakeAmount = 5f;
		originalPosition = camera.Position;
		targetPosition = new Vector2 (ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Bottom - 160);
		zoomSpeed = 0.8f;

		switchOffSound = content.Load<SoundEffect> ("Sounds/MainMenu/SwitchOff");
		revealSound = content.Load<SoundEffect> ("Sounds/MainMenu/Reveal");
		newGameSound = content.Load<SoundEffect> ("Sounds/MainMenu/NewGame");
		clickSound = content.Load<SoundEffect> ("Sounds/MainMenu/Click");

		base.LoadContent ();
	}
	#endregion

	#region Update

	/// <summary>
	/// Runs the scene, the switch-on that starts the menu and the new-game sequence.
	/// </summary>
	public override void Update (GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		base.Update (gameTime, otherScreenHasFocus, coveredByOtherScreen);

		float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

		floorLayer.Update (gameTime, 60f, -1f);
		wallLayer.Update (gameTime, 30f, -1f);
		chainsParticleSystem.Update (gameTime.ElapsedGameTime);
		UpdateSnowflakes (gameTime);

		if (switchedOff)
		{
			// The scene stays dark for a second; then, with a click, the power comes up over a
			// second and a half, flickering less as it fills. Full power switches the menu on.
			timeElapsedSwitchedOff += gameTime.ElapsedGameTime;
			if (timeElapsedSwitchedOff.TotalSeconds >= 1.0)
			{
				if (powerLevel == 0f)
				{
					XNSound.Play (clickSound);
					flickerSpeed = 15f;
				}
				powerLevel = MathHelper.Min (powerLevel + elapsed / 1.5f, 1f);

				// flickerSpeed is the number of new flicker depths per second.
				flickerTimer += elapsed * flickerSpeed;
				if (flickerTimer >= 1f)
				{
					flickerTimer = 0f;
					flickerAmount = XNMath.RandomBetween (0f, 1f - powerLevel);
				}
				if (powerLevel >= 1f)
				{
					switchedOff = false;
					flickerAmount = 0f;
					XNSound.Play (revealSound);
				}
			}
		}

		if (startingNewGame)
		{
			UpdateNewGame (gameTime);
		}

		// Opaque shades of grey, so the dark scene stays solid over the cleared back buffer.
		Color tint = new Color (new Vector3 (powerLevel * (1f - flickerAmount)));
		floorLayer.Colour = tint;
		wallLayer.Colour = tint;
		animatedSprite.Colour = tint;
		logo.Colour = tint;
		windows.Colour = tint;
		foreground.Colour = tint;
	}

	/// <summary>
	/// Snowflakes drift down over the whole scene, a new one every 0.15 s while the pool has room.
	/// </summary>
	void UpdateSnowflakes (GameTime gameTime)
	{
		snowflakeTimer += gameTime.ElapsedGameTime;
		if (snowflakeTimer.TotalSeconds >= 0.15 && snowflakePool.AvailableCount > 0)
		{
			snowflakeTimer = TimeSpan.Zero;
			Texture2D texture = snowflakeTextures [XNMath.Random.Next (snowflakeTextures.Count)];
			snowflakePool.Get ().Item.Spawn (texture, new Vector2 (XNMath.RandomBetween (0f, ScreenManager.SafeArea.Width), -20f));
		}

		foreach (XNPool<DecorativeSprite>.Node node in snowflakePool.ActiveNodes)
		{
			node.Item.Update (gameTime, ScreenManager.SafeArea.Height);
			if (!node.Item.IsActive)
			{
				snowflakePool.FlagForReturn (node);
			}
		}
		snowflakePool.ReturnAllFlagged ();
	}

	/// <summary>
	/// After a new game is chosen the title breaks apart in a burst of sparks from its chains and
	/// the view shakes; after a second the lights go out and the camera zooms in on the floor while
	/// the screen fades to black.
	/// </summary>
	void UpdateNewGame (GameTime gameTime)
	{
		float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

		if (!smashedLogo)
		{
			smashedLogo = true;
			diehardVelocity = new Vector2 (XNMath.RandomBetween (-200f, -80f), -350f);
			dungeonVelocity = new Vector2 (XNMath.RandomBetween (80f, 200f), -300f);
			ribbonVelocity = new Vector2 (XNMath.RandomBetween (-60f, 60f), -200f);
			chainsParticleSystem.Add (animatedSprite.Position);
			newGameShake = true;
			newGameShakeTimer = TimeSpan.FromSeconds (0.6);
			newGameShakeFactor = originalNewGameShakeAmount;
		}

		// The pieces fly apart and fall out of view.
		droppedTimeElapsed += gameTime.ElapsedGameTime;
		diehardVelocity.Y += 900f * elapsed;
		dungeonVelocity.Y += 900f * elapsed;
		ribbonVelocity.Y += 900f * elapsed;
		diehardPosition += diehardVelocity * elapsed;
		dungeonPosition += dungeonVelocity * elapsed;
		ribbonPosition += ribbonVelocity * elapsed;
		diehard.Position = diehardPosition;
		dungeon.Position = dungeonPosition;
		ribbon.Position = ribbonPosition;

		if (newGameShake)
		{
			// The shake settles as its time runs out.
			newGameShakeTimer -= gameTime.ElapsedGameTime;
			newGameShakeFactor = originalNewGameShakeAmount * (float)Math.Max (newGameShakeTimer.TotalSeconds / 0.6, 0.0);
			newGameShake = newGameShakeTimer > TimeSpan.Zero;
		}

		if (droppedTimeElapsed.TotalSeconds >= 1.0)
		{
			if (!zoomingIn)
			{
				zoomingIn = true;
				newGameFade = true;
				XNSound.Play (switchOffSound);
			}

			// zoomFactor runs from 0 to 1 in 1.25 s; the zoom speeds up towards its end.
			zoomFactor = MathHelper.Min (zoomFactor + zoomSpeed * elapsed, 1f);
			camera.Zoom = 1f + zoomFactor * zoomFactor;
			camera.Position = Vector2.Lerp (originalPosition, targetPosition, zoomFactor);

			newGameFadeFactor = zoomFactor;
			newGameFadeColour = Color.Lerp (startColour, endColour, newGameFadeFactor);
			// Once the fade is full the run starts; clearing the flag stops this running again
			// while the screen leaves.
			if (zoomFactor >= 1f)
			{
				startingNewGame = false;
				TypedTextLoadingScreen.TransitionTo (ScreenManager, playerIndex, new XNScreen[] { new GameScreen (false) });
			}
		}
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
			spriteBatch.Draw (fadeTexture, new Rectangle (0, 0, 1280, 720), newGameFadeColour);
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

		/// <summary>
		/// Starts the flake at the position with a random size, fall speed and sway.
		/// </summary>
		public void Spawn (Texture2D texture, Vector2 position)
		{
			Initialise (texture);
			Position = position;
			Scale = new Vector2 (XNMath.RandomBetween (0.5f, 1f));
			velocity = new Vector2 (0f, XNMath.RandomBetween (40f, 90f));
			velocityXFactor = XNMath.RandomBetween (10f, 40f);
			IsActive = true;
		}

		/// <summary>
		/// Falls and sways from side to side; goes inactive once below the bottom.
		/// </summary>
		public void Update (GameTime gameTime, float bottom)
		{
			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
			// The sway factor also shifts the phase, so flakes do not sway in step.
			velocity.X = (float)Math.Sin (gameTime.TotalGameTime.TotalSeconds + velocityXFactor) * velocityXFactor;
			Position += velocity * elapsed;
			Rotation += elapsed;
			if (Position.Y > bottom + Height)
			{
				IsActive = false;
			}
		}
	}
}
