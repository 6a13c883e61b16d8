// Stand-in for the EasyStorage library (XNA storage devices), written from the game's calls: a save
// device on the file system. This file holds the device shared by all players, a game component.

using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// A save device shared by all players. It is a game component so that, as with the library,
    /// the selection asked for by <see cref="PromptForDevice"/> completes on a later Update: the
    /// game subscribes to <see cref="DeviceSelected"/> only after prompting.
    /// </summary>
    public sealed class SharedSaveDevice : SaveDevice, IGameComponent, IUpdateable
    {
        /// <summary>
        /// Overrides the root folder, so tests and CI can keep saves in a temporary folder.
        /// </summary>
        private const string RootVariable = "GAME_SAVE_DIR";

        private const string FolderName = "GameSaves";

        private bool promptPending;

        /// <summary>
        /// Raised on the Update that follows <see cref="PromptForDevice"/>, with this device as
        /// the sender, once the device is ready.
        /// </summary>
        public event EventHandler DeviceSelected;

        public bool Enabled
        {
            get { return true; }
        }

        public int UpdateOrder
        {
            get { return 0; }
        }

        // Neither value ever changes, so the events are never raised.
        event EventHandler<EventArgs> IUpdateable.EnabledChanged
        {
            add { }
            remove { }
        }

        event EventHandler<EventArgs> IUpdateable.UpdateOrderChanged
        {
            add { }
            remove { }
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Asks for a device. Nothing is shown: the next Update selects the folder.
        /// </summary>
        public void PromptForDevice()
        {
            promptPending = true;
        }

        public void Update(GameTime gameTime)
        {
            if (!promptPending)
            {
                return;
            }
            promptPending = false;

            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FolderName);
            }
            Select(root);

            if (DeviceSelected != null)
            {
                DeviceSelected(this, EventArgs.Empty);
            }
        }
    }
}
