// Stand-in for EasyPak's PakContentManager, which read XNBs from a packed archive. No archive
// ships, so this one loads plain files from RootDirectory instead: PNG
// textures, WAV sounds, and TrueType fonts baked into sprite fonts with StbTrueTypeSharp.

using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using StbTrueTypeSharp;

namespace EasyPak
{
    /// <summary>
    /// A content manager that reads assets as plain files, with no content pipeline: a Texture2D
    /// from "name.png", a SoundEffect from "name.wav", a SpriteFont from "name.ttf". Assets are
    /// cached by name as ContentManager.Load does, and disposed by Unload.
    /// </summary>
    public sealed class PakContentManager : ContentManager
    {
        /// <summary>
        /// Glyph height in pixels that fonts are baked at; text is scaled from it when drawn.
        /// </summary>
        private const float FontPixelHeight = 32f;

        private const char FirstChar = ' ';

        private const char LastChar = '~';

        private const char DefaultChar = '?';

        private const int FontAtlasSize = 512;

        /// <summary>
        /// Creates the manager. The archive at pakPath is not opened: no archive ships, and every
        /// asset is a plain file under RootDirectory.
        /// </summary>
        public PakContentManager(IServiceProvider services, string pakPath)
            : base(services)
        {
        }

        public override T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
            {
                throw new ArgumentNullException(nameof(assetName));
            }

            string key = assetName.Replace('\\', '/');
            object asset;
            if (LoadedAssets.TryGetValue(key, out asset) && asset is T)
            {
                return (T)asset;
            }

            if (typeof(T) == typeof(Texture2D))
            {
                asset = LoadTexture(key);
            }
            else if (typeof(T) == typeof(SoundEffect))
            {
                asset = LoadSound(key);
            }
            else if (typeof(T) == typeof(SpriteFont))
            {
                asset = LoadFont(key);
            }
            else
            {
                throw new ContentLoadException("Assets of type " + typeof(T).Name + " cannot be loaded from plain files: " + assetName);
            }

            LoadedAssets[key] = asset;
            return (T)asset;
        }

        public override void Unload()
        {
            foreach (object asset in LoadedAssets.Values)
            {
                IDisposable disposable = asset as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            base.Unload();
        }

        private GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = (IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService));
                if (service == null)
                {
                    throw new InvalidOperationException("No graphics device service is registered.");
                }
                return service.GraphicsDevice;
            }
        }

        /// <summary>
        /// Opens "RootDirectory/name.extension" beside the executable, throwing
        /// ContentLoadException for a missing file as ContentManager does.
        /// </summary>
        private Stream Open(string key, string extension)
        {
            string path = Path.Combine(RootDirectory, key + extension);
            try
            {
                return TitleContainer.OpenStream(path);
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException || ex is UnauthorizedAccessException)
            {
                throw new ContentLoadException("The content file was not found: " + path, ex);
            }
        }

        private Texture2D LoadTexture(string key)
        {
            using (Stream stream = Open(key, ".png"))
            {
                // PNGs are straight alpha; the game draws with BlendState.AlphaBlend, which expects
                // premultiplied colour as the content pipeline produced.
                return Texture2D.FromStream(GraphicsDevice, stream, DefaultColorProcessors.PremultiplyAlpha);
            }
        }

        private SoundEffect LoadSound(string key)
        {
            using (Stream stream = Open(key, ".wav"))
            {
                return SoundEffect.FromStream(stream);
            }
        }

        /// <summary>
        /// Bakes printable ASCII at a fixed pixel height into a white, premultiplied atlas.
        /// </summary>
        private SpriteFont LoadFont(string key)
        {
            byte[] ttf;
            using (Stream stream = Open(key, ".ttf"))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                ttf = memory.ToArray();
            }

            int count = LastChar - FirstChar + 1;
            byte[] coverage = new byte[FontAtlasSize * FontAtlasSize];
            StbTrueType.stbtt_bakedchar[] baked = new StbTrueType.stbtt_bakedchar[count];
            if (!StbTrueType.stbtt_BakeFontBitmap(ttf, 0, FontPixelHeight, coverage, FontAtlasSize, FontAtlasSize, FirstChar, count, baked))
            {
                throw new ContentLoadException("The glyphs of " + key + " do not fit the font atlas.");
            }

            Color[] pixels = new Color[coverage.Length];
            for (int i = 0; i < coverage.Length; i++)
            {
                byte a = coverage[i];
                pixels[i] = new Color(a, a, a, a);
            }
            Texture2D texture = new Texture2D(GraphicsDevice, FontAtlasSize, FontAtlasSize);
            texture.SetData(pixels);

            // yoff is measured from the baseline; the highest glyph top puts the baseline below
            // the top of the line.
            float baseline = 0f;
            foreach (StbTrueType.stbtt_bakedchar c in baked)
            {
                baseline = Math.Max(baseline, -c.yoff);
            }

            List<Rectangle> bounds = new List<Rectangle>(count);
            List<Rectangle> cropping = new List<Rectangle>(count);
            List<char> characters = new List<char>(count);
            List<Vector3> kerning = new List<Vector3>(count);
            for (int i = 0; i < count; i++)
            {
                StbTrueType.stbtt_bakedchar c = baked[i];
                int width = c.x1 - c.x0;
                int height = c.y1 - c.y0;
                bounds.Add(new Rectangle(c.x0, c.y0, width, height));
                // SpriteFont draws each glyph at the pen plus the cropping offset, and measures a
                // line by the tallest cropping height, so that height spans the full line.
                cropping.Add(new Rectangle((int)Math.Round(c.xoff), (int)Math.Round(baseline + c.yoff), width, (int)FontPixelHeight));
                characters.Add((char)(FirstChar + i));
                kerning.Add(new Vector3(0f, c.xadvance, 0f));
            }

            return new SpriteFont(texture, bounds, cropping, characters, (int)FontPixelHeight, 0f, kerning, DefaultChar);
        }
    }
}
