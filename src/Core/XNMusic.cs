using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Core
{
    /// <summary>
    /// The music player: songs registered by key, one playing at a time at a shared volume, heard
    /// at that volume times the player's music volume from the settings.
    /// </summary>
    public class XNMusic : GameComponent
    {
        /// <summary>
        /// A registered song and whether it loops. The flag is kept apart from the song's own
        /// Repeat because a gentle Stop clears that.
        /// </summary>
        private sealed class Entry
        {
            public OggSong Song;
            public bool Loop;
        }

        private readonly Dictionary<string, Entry> songs = new Dictionary<string, Entry>();
        private Entry current;
        private float volume = 1f;

        /// <summary>
        /// Creates the player and makes it <see cref="Instance"/>.
        /// </summary>
        public XNMusic(Game game)
            : base(game)
        {
            Instance = this;
        }

        /// <summary>
        /// The player the game created last.
        /// </summary>
        public static XNMusic Instance { get; private set; }

        /// <summary>
        /// The song played last. It stays set after Stop, so it can still be positioned.
        /// </summary>
        public OggSong Song
        {
            get { return current != null ? current.Song : null; }
        }

        /// <summary>
        /// Volume from 0 to 1 for every song, kept across songs; values outside are clamped.
        /// </summary>
        public float Volume
        {
            get
            {
                return volume;
            }
            set
            {
                volume = MathHelper.Clamp(value, 0f, 1f);
                if (current != null)
                {
                    current.Song.Volume = volume * SettingsStorage.Settings.MusicVolume;
                }
            }
        }

        /// <summary>
        /// Applies the player's music volume to the song every frame, so a change in the settings
        /// screen is heard at once whoever set the shared volume last.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (current != null)
            {
                current.Song.Volume = volume * SettingsStorage.Settings.MusicVolume;
            }
        }

        /// <summary>
        /// Registers a song under a key, replacing any song already there.
        /// </summary>
        public void Add(string key, OggSong song, bool loop)
        {
            songs[key] = new Entry { Song = song, Loop = loop };
        }

        /// <summary>
        /// Plays the song registered under key, stopping the one playing. A key that was never
        /// added plays nothing and leaves the current song as it is.
        /// </summary>
        /// <param name="restart">When the key names the song already playing or paused, true
        /// starts it again from the beginning and false lets it carry on.</param>
        public void Play(string key, bool restart)
        {
            Entry entry;
            if (!songs.TryGetValue(key, out entry))
            {
                return;
            }

            if (entry == current && !restart && current.Song.State != SoundState.Stopped)
            {
                current.Song.Resume();
                return;
            }

            if (current != null)
            {
                current.Song.Stop();
            }
            current = entry;
            entry.Song.Repeat = entry.Loop;
            entry.Song.Volume = volume * SettingsStorage.Settings.MusicVolume;
            entry.Song.Play();
        }

        /// <summary>
        /// Stops the current song.
        /// </summary>
        /// <param name="immediate">True stops it now; false lets it play to its end once more
        /// without looping.</param>
        public void Stop(bool immediate)
        {
            if (current == null)
            {
                return;
            }
            if (immediate)
            {
                current.Song.Stop();
            }
            else
            {
                current.Song.Repeat = false;
            }
        }

        public void Pause()
        {
            if (current != null && current.Song.State == SoundState.Playing)
            {
                current.Song.Pause();
            }
        }

        public void Resume()
        {
            if (current != null)
            {
                current.Song.Resume();
            }
        }

        /// <summary>
        /// Disposes the songs, which closes their streams, when the game disposes its components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (Entry entry in songs.Values)
                {
                    entry.Song.Dispose();
                }
                songs.Clear();
                current = null;
            }
            base.Dispose(disposing);
        }
    }
}
