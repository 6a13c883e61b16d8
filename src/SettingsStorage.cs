using EasyStorage;
using Microsoft.Xna.Framework;
using System;
using System.IO;
using Core;

public sealed partial class SettingsStorage
{
	/// <summary>
	/// Static and shared. If no save device is set, neither Load branch runs and every field keeps
	/// its default (zero, false).
	/// </summary>
	public static SettingsStorage.SettingsData Settings;

	private static XNScreenManager m_parentScreenManager;

	public static IAsyncSaveDevice saveDevice;

	private static string FileName = "settings.cfg";

	private static string ContainerName = "com.brarora.diehardsfml";

	/// <summary>
	/// Created once, then reused by every Load and Save call.
	/// </summary>
	private static FileAction SaveDel;

	private static FileAction LoadDel;

	// set loading
	public static void Load(XNScreenManager parentScreenManager) {
		// Does nothing until the device is ready. When the file exists the read is handed to the
		// device, so Settings are filled by Read rather than before this returns.
		m_parentScreenManager = parentScreenManager;

		// async open save
		// only if save device is working
		if (saveDevice != null) {

			try {
				if (saveDevice.IsReady) {
					if (saveDevice.FileExists( ContainerName, FileName ) ) {
						// open base file
						saveDevice.Load( ContainerName, FileName, LoadDel ?? (LoadDel = Read) );
					} else {
						// No file yet: apply defaults and write them so the file exists on the
						// next start. Keep this list the same as the one in the catch.
						Settings.MusicVolume = 0.5f;
						Settings.SfxVolume = 0.6f;
						Settings.ReturnToTitle = true;
						Settings.GamepadVibration = false;
						Settings.AutoReload = true;
						Settings.AutoPause = false;
						Settings.AutoAim = 0;
						Settings.RegenHealth = false;
						Settings.FullScreen = true;
						Settings.Resolution = new Point(1280, 720);
						Settings.ShowFrameRate = true;
						Save();
					}
				}
			} catch {
				// Any exception falls back to the same defaults and tries to save them.
				Settings.MusicVolume = 0.5f;
				Settings.SfxVolume = 0.6f;
				Settings.ReturnToTitle = true;
				Settings.GamepadVibration = false;
				Settings.AutoReload = true;
				Settings.AutoPause = false;
				Settings.AutoAim = 0;
				Settings.RegenHealth = false;
				Settings.FullScreen = true;
				Settings.Resolution = new Point(1280, 720);
				Settings.ShowFrameRate = true;
				Save();
			}

			Apply();
		}
	}

	/// <summary>
	/// Puts the rumble switch, full screen and resolution into effect, the last two through the
	/// screen manager Load was given. The volumes need no call: XNMusic and XNSound read them.
	/// </summary>
	public static void Apply() {
		XNInput.Vibration = Settings.GamepadVibration;
		m_parentScreenManager.SetResolution(Settings.Resolution, Settings.FullScreen);
	}

	/// <summary>
	/// Does nothing when the device is missing or not ready, and any save error is swallowed.
	/// </summary>
	public static void Save() {
		// only if save device is working
		if (saveDevice != null) {

			try {
				if (saveDevice.IsReady) {
					// save settings
					saveDevice.Save( ContainerName, FileName, SaveDel ?? (SaveDel = Write) );
				}
			} catch {
			}

		}
	}

	// use this to make read-in easier
	private static void Read(System.IO.Stream stream) {

		// One value per line, in exactly the order Write writes them. A shorter file makes ReadLine
		// return null and the Parse throw.
		using (var reader = new StreamReader(stream)) {
			// load options
			Settings.MusicVolume = float.Parse( reader.ReadLine() );
			Settings.SfxVolume = float.Parse(reader.ReadLine());
			Settings.ReturnToTitle = bool.Parse(reader.ReadLine());
			Settings.GamepadVibration = bool.Parse(reader.ReadLine());
			Settings.AutoReload = bool.Parse(reader.ReadLine());
			Settings.AutoPause = bool.Parse(reader.ReadLine());
			Settings.AutoAim = int.Parse(reader.ReadLine());
			Settings.RegenHealth = bool.Parse(reader.ReadLine());

			Settings.FullScreen = bool.Parse(reader.ReadLine());

			// Resolution is stored as "X,Y", e.g. "1280,720".
			string[] arrString = reader.ReadLine().Split(',');
			Settings.Resolution = new Point(int.Parse(arrString[0]), int.Parse(arrString[1]));
			Settings.ShowFrameRate = bool.Parse(reader.ReadLine());
		}

	}

	// use this to make read-in easier
	private static void Write(System.IO.Stream stream) {

		// Disposing the writer flushes it and closes the stream.
		using ( var writer = new StreamWriter(stream) ) {
			// save options
			writer.WriteLine( Settings.MusicVolume );
			writer.WriteLine( Settings.SfxVolume );
			writer.WriteLine( Settings.ReturnToTitle );
			writer.WriteLine( Settings.GamepadVibration );
			writer.WriteLine( Settings.AutoReload );
			writer.WriteLine( Settings.AutoPause );
			writer.WriteLine( Settings.AutoAim );
			writer.WriteLine( Settings.RegenHealth );
			writer.WriteLine( Settings.FullScreen );
			writer.WriteLine( Settings.Resolution.X + "," + Settings.Resolution.Y );
			writer.WriteLine( Settings.ShowFrameRate );
		}

	}

	public partial struct SettingsData
	{
		private float m_musicVolume;

		private float m_sfxVolume;

		private bool m_gamepadVibration;

		private bool m_autoPause;

		private bool m_autoReload;

		private bool m_regenHealth;

		private int m_autoAim;

		private bool m_returnToTitle;

		private bool m_fullScreen;

		private Point m_resolution;

		private bool m_showFrameRate;

		public float MusicVolume { get { return m_musicVolume; } set { m_musicVolume = value; } }

		/// <summary>
		/// The effects volume the settings screen edits, stored on the second line. The screen's
		/// defaults give it 0.6 as Load's give this field, and it is the only other float saved.
		/// </summary>
		public float SfxVolume { get { return m_sfxVolume; } set { m_sfxVolume = value; } }

		public bool GamepadVibration { get { return m_gamepadVibration; } set { m_gamepadVibration = value; } }

		public bool AutoPause { get { return m_autoPause; } set { m_autoPause = value; } }

		public bool AutoReload { get { return m_autoReload; } set { m_autoReload = value; } }

		public bool RegenHealth { get { return m_regenHealth; } set { m_regenHealth = value; } }

		public int AutoAim { get { return m_autoAim; } set { m_autoAim = value; } }

		public bool ReturnToTitle { get { return m_returnToTitle; } set { m_returnToTitle = value; } }

		public bool FullScreen { get { return m_fullScreen; } set { m_fullScreen = value; } }

		public Point Resolution { get { return m_resolution; } set { m_resolution = value; } }

		public bool ShowFrameRate { get { return m_showFrameRate; } set { m_showFrameRate = value; } }

		// Edited by the settings screen but not part of the saved file, so they last for the run.
		public bool ShowHud { get; set; }

		public int Difficulty { get; set; }

		public bool ShowTips { get; set; }

		public bool ResolutionLocked { get; set; }
	}
}
