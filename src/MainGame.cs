/*
 * Boots the game: SteamManager must initialise or the process ends, and the constructor then sets
 * up the graphics manager, the screen manager and a pak-backed content manager. Initialize lets
 * the base class load content first, which fills the music mix and the named sound effects, and
 * then asks for a storage device. Only when that device is chosen does InitialiseGame load
 * settings and add the first screens. Each frame pumps SteamManager before the components update,
 * and it is shut down when the game exits.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Core;

/// <summary>
/// Entry point.
/// </summary>
public sealed class MainGame : Microsoft.Xna.Framework.Game
{
	#region Variables

	GraphicsDeviceManager graphics;
	XNScreenManager screenManager;

	#endregion

	#region Constructor

	/// <summary>
	/// Initialises a new instance of <see cref="MainGame"/>.
	/// </summary>
	public MainGame ()
	{
		// A false result ends the process with exit code 1 before any graphics or content exists.
		bool ok = SteamManager.Initialise ();

		if (!ok)
		{
			// Steam initialisation has failed. Don't start the game.
			Environment.Exit (1);
		}

		// The graphics manager is created in the constructor, as the framework expects, and handed
		// to the screen manager below.
		graphics = new GraphicsDeviceManager (this);

		screenManager = new XNScreenManager (this, graphics);
		// MainMenuScreen positions its items from this 1280 by 720 SafeArea.
		screenManager.SetSafeArea (new Rectangle (0, 0, 1280, 720));
		Components.Add (screenManager);

		// Replaces the default content manager, so every later Content.Load goes through it;
		// RootDirectory is set after the swap so that it applies to this new manager.
		Content = new EasyPak.PakContentManager (Services, StringResolver.ResolveString (-387838879));
		Content.RootDirectory = StringResolver.ResolveString (-387838897);
		// MediaPlayer repeats what it plays from here on.
		MediaPlayer.IsRepeating = true;
	}

	#endregion

	#region Initialisation

	/// <summary>
	/// Handles initialisation.
	/// </summary>
	protected override void Initialize ()
	{
		// base.Initialize initialises the components added so far and calls LoadContent, so the
		// music and sounds are loaded before the storage prompt below.
		base.Initialize ();

		#region Storage Devices Setup

		EasyStorage.EasyStorageSettings.SetSupportedLanguages (EasyStorage.Language.English);
		EasyStorage.SharedSaveDevice saveDevice = new EasyStorage.SharedSaveDevice ();
		Components.Add (saveDevice);
		// The game screens are added only in InitialiseGame, which runs when DeviceSelected fires;
		// until then the screen manager holds no screen.
		saveDevice.PromptForDevice ();
		saveDevice.DeviceSelected += InitialiseGame;
		#endregion

		#region Class Initialisation

		// These static setups run after LoadContent and take the pak content manager set in the
		// constructor.
		XNSpriteBase.Initialise ();
		XNSprite.Initialise (Content);
		XNAnimatedSprite.Initialise (Content);
		XNTextE.Initialise (Content);

		#endregion
	}

	/// <summary>
	/// Loads content.
	/// </summary>
	protected override void LoadContent ()
	{
		#region Music, Sound and Songs

		XNMusic musicMix = new XNMusic (this);
		// Each song is registered under a name and read from a stream opened through
		// TitleContainer rather than Content; the two boolean flags vary per track and are passed
		// through as given.
		musicMix.Add (StringResolver.ResolveString (-387835744), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838887)), false), false);
		musicMix.Add (StringResolver.ResolveString (-387836749), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838786)), false), true);
		musicMix.Add (StringResolver.ResolveString (-387838819), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838744)), true), true);
		musicMix.Add (StringResolver.ResolveString (-387838731), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838758)), false), true);
		musicMix.Add (StringResolver.ResolveString (-387838663), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838712)), false), true);
		musicMix.Add (StringResolver.ResolveString (-387838615), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838596)), false), true);
		musicMix.Add (StringResolver.ResolveString (-387838639), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838556)), false), true);
		musicMix.Add (StringResolver.ResolveString (-387838567), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838484)), false), true);
		musicMix.Add (StringResolver.ResolveString (-387838527), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838508)), false), true);
		musicMix.Add (StringResolver.ResolveString (-387838455), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838436)), false), true);
		musicMix.Add (StringResolver.ResolveString (-387826932), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838351)), false), true);
		musicMix.Add (StringResolver.ResolveString (-387838294), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838279)), false), true);
		musicMix.Add (StringResolver.ResolveString (-387828505), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838318)), true), true);
		musicMix.Add (StringResolver.ResolveString (-387835725), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838209)), false), false);
		musicMix.Add (StringResolver.ResolveString (-387838242), new OggSong (TitleContainer.OpenStream (StringResolver.ResolveString (-387838173)), false), false);

		Components.Add (musicMix);

		// XNSound is set up before any instance is added to it.
		XNSound.Initialise ();
		XNSound.AddInstance (StringResolver.ResolveString (-387838182), Content.Load<SoundEffect> (StringResolver.ResolveString (-387838191)), 5);
		XNSound.AddInstance (StringResolver.ResolveString (-387826184), Content.Load<SoundEffect> (StringResolver.ResolveString (-387838082)), 5);
		XNSound.AddInstance (StringResolver.ResolveString (-387829509), Content.Load<SoundEffect> (StringResolver.ResolveString (-387838120)), 5);
		XNSound.AddInstance (StringResolver.ResolveString (-387835823), Content.Load<SoundEffect> (StringResolver.ResolveString (-387838024)), 5);
		XNSound.AddInstance (StringResolver.ResolveString (-387827861), Content.Load<SoundEffect> (StringResolver.ResolveString (-387838054)), 5);
		XNSound.AddInstance (StringResolver.ResolveString (-387827943), Content.Load<SoundEffect> (StringResolver.ResolveString (-387837977)), 5);
		XNSound.AddInstance (StringResolver.ResolveString (-387835840), Content.Load<SoundEffect> (StringResolver.ResolveString (-387837992)), 5);
		XNSound.AddInstance (StringResolver.ResolveString (-387828598), Content.Load<SoundEffect> (StringResolver.ResolveString (-387841992)), 5);
		XNSound.AddInstance (StringResolver.ResolveString (-387842022), Content.Load<SoundEffect> (StringResolver.ResolveString (-387841942)), 5);
		XNSound.AddInstance (StringResolver.ResolveString (-387841931), Content.Load<SoundEffect> (StringResolver.ResolveString (-387841958)), 5);

		SoundEffect[] soundEffects = new SoundEffect[3];
		for (int i = 0; i < 3; i++)
		{
			// Asset names are one prefix plus the index, so this loads prefix0, prefix1 and
			// prefix2 and registers all three under a single name.
			soundEffects [i] = Content.Load<SoundEffect> (StringResolver.ResolveString (-387841862) + i.ToString ());
		}
		XNSound.AddInstance (StringResolver.ResolveString (-387841896), soundEffects, 5);

		// A new two-item array loads prefix0 and prefix1 of a second prefix in the same way.
		soundEffects = new SoundEffect[2];
		for (int i = 0; i < 2; i++)
		{
			soundEffects [i] = Content.Load<SoundEffect> (StringResolver.ResolveString (-387841809) + i.ToString ());
		}
		XNSound.AddInstance (StringResolver.ResolveString (-387841854), soundEffects, 5);
		#endregion
	}

	void InitialiseGame (object sender, EventArgs e)
	{
		// The cast throws if the sender is not a SaveDevice.
		EasyStorage.SaveDevice saveDevice = (EasyStorage.SaveDevice)sender;
		// The device is stored before Load so settings loading has a device to use.
		SettingsStorage.saveDevice = saveDevice;

		// Settings are loaded before either first screen is added.
		SettingsStorage.Load (screenManager);

		screenManager.AddScreen (new BackdropScreen (), null);
		screenManager.AddScreen (new SplashScreen2 (), null);
	}

	#endregion

	#region Game Loop

	/// <summary>
	/// Updates this instance.
	/// </summary>
	/// <param name="gameTime">Game time.</param>
	protected override void Update (GameTime gameTime)
	{
		// Pumped once per frame, before the components update.
		SteamManager.Pump ();

		base.Update (gameTime);
	}

	/// <summary>
	/// Raises the exiting event.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="args">Arguments.</param>
	protected override void OnExiting (object sender, ExitingEventArgs args)
	{
		// SteamManager is shut down before the base exiting handling runs.
		SteamManager.Shutdown ();

		base.OnExiting (sender, args);
	}

	/// <summary>
	/// Draws this instance.
	/// </summary>
	/// <param name="gameTime">Game time.</param>
	protected override void Draw (GameTime gameTime)
	{
		// Clearing first leaves black wherever the screens draw nothing; base.Draw then draws the
		// components.
		graphics.GraphicsDevice.Clear (Color.Black);

		base.Draw (gameTime);
	}

	#endregion
}
