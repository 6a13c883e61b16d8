// Stand-in for the EasyStorage library (XNA storage devices), written from the game's calls: a save
// device on the file system. This file holds the device's file operations.

using System;
using System.IO;

namespace EasyStorage
{
    /// <summary>
    /// Reads or writes one file; the stream is open when called and the action closes it.
    /// </summary>
    public delegate void FileAction(Stream stream);

    /// <summary>
    /// The operations the game runs on a selected device.
    /// </summary>
    public interface IAsyncSaveDevice
    {
        /// <summary>
        /// True once a device is selected and files can be read and written.
        /// </summary>
        bool IsReady { get; }

        bool FileExists(string containerName, string fileName);

        bool Load(string containerName, string fileName, FileAction loadAction);

        bool Save(string containerName, string fileName, FileAction saveAction);
    }

    /// <summary>
    /// A save device on the file system: each container is a folder under one root folder, chosen
    /// when the device is selected.
    /// </summary>
    public abstract class SaveDevice : IAsyncSaveDevice
    {
        private string rootFolder;

        /// <summary>
        /// True once <see cref="Select"/> has chosen the root folder.
        /// </summary>
        public bool IsReady
        {
            get { return rootFolder != null; }
        }

        /// <summary>
        /// Makes the device ready on the given root folder. The folder is created on the first save.
        /// </summary>
        protected void Select(string root)
        {
            rootFolder = root;
        }

        /// <summary>
        /// Whether the file exists in the container.
        /// </summary>
        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(GetPath(containerName, fileName));
        }

        /// <summary>
        /// Runs the action on the file opened for reading. As with the library's synchronous Load,
        /// an exception from opening the file or from the action reaches the caller: the game's
        /// settings loader catches it to fall back to its defaults.
        /// </summary>
        public bool Load(string containerName, string fileName, FileAction loadAction)
        {
            loadAction(File.OpenRead(GetPath(containerName, fileName)));
            return true;
        }

        /// <summary>
        /// Runs the action on the file created or truncated for writing, creating the container's
        /// folder if needed. Returns false when that fails or the action throws.
        /// </summary>
        public bool Save(string containerName, string fileName, FileAction saveAction)
        {
            string path = GetPath(containerName, fileName);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                saveAction(File.Create(path));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string GetPath(string containerName, string fileName)
        {
            if (!IsReady)
            {
                throw new InvalidOperationException("The save device is not ready.");
            }
            return Path.Combine(rootFolder, containerName, fileName);
        }
    }
}
