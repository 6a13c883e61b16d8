using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed partial class Messages
{
    public static XNPool<FloatingText> TextPool;

    public static void InitializePool()
    {
        // Must run before any spawn, update or draw, as TextPool is null until then.
        TextPool = new XNPool<FloatingText>(500);
    }

    public static void UpdateTexts(TimeSpan deltaTime)
    {
        foreach (XNPool<FloatingText>.Node node in TextPool.ActiveNodes)
        {
            node.Item.Update(deltaTime);

            if (node.Item.IsFinished)
            {
                TextPool.FlagForReturn(node);
            }
        }
        // Returns are deferred so the active list is not changed while it is enumerated.
        TextPool.ReturnAllFlagged();
    }

    /// <summary>
    /// Returns null when all 500 texts are in use, so callers must check the result.
    /// </summary>
    public static FloatingText Spawn(Vector2 position, float scale, Color colour, string text, TextStyle style)
    {
        if (TextPool.AvailableCount > 0)
        {
            FloatingText floatingText = TextPool.Get().Item;

            switch (style)
            {
                case TextStyle.Standard:
                    floatingText.Start(text, position, 0, new Vector2(scale), colour, XNTextAlignment.Center, style);
                    break;
                case TextStyle.Stretched:
                    // Stretched text starts with its height at a tenth of its width scale; scale 2
                    // gives (2, 0.2).
                    floatingText.Start(text, position, 0, new Vector2(scale, scale * 0.1f), colour, XNTextAlignment.Center, style);
                    break;
                case TextStyle.Emphasis:
                    floatingText.Start(text, position, 0, new Vector2(scale), colour, XNTextAlignment.Center, style);
                    break;
            }

            return floatingText;
        }

        return null;
    }

    public static void DrawTexts(SpriteBatch spriteBatch)
    {
        foreach (XNPool<FloatingText>.Node node in TextPool.ActiveNodes)
        {
            node.Item.Draw(spriteBatch);
        }
    }

    public sealed partial class FloatingText : XNTextE
    {
        public TextStyle Style;
        private TimeSpan elapsed;
        private Color baseColour;
        private float riseSpeed;
        private float fade;
        public bool IsFinished;

        /// <summary>
        /// Shows text at position; it then rises and fades (Update). Stretched text grows from
        /// the flat scale Spawn gives it to its full height.
        /// </summary>
        public void Start(string text, Vector2 position, int rotation, Vector2 scale, Color colour, XNTextAlignment alignment, TextStyle style)
        {
            Initialise(text, position, rotation, scale, colour, alignment);
            Style = style;
            baseColour = colour;
            elapsed = TimeSpan.Zero;
            riseSpeed = 30f;
            fade = 1f;
            IsFinished = false;
        }

        /// <summary>
        /// Rises 30 units a second; after half a second it fades out over the next half and is
        /// finished, for UpdateTexts to return it to the pool.
        /// </summary>
        public void Update(TimeSpan deltaTime)
        {
            float seconds = (float)deltaTime.TotalSeconds;
            elapsed += deltaTime;
            Position.Y -= riseSpeed * seconds;
            if (Style == TextStyle.Stretched)
            {
                // A quarter of a second takes the height from a tenth to the full width scale.
                Scale.Y = MathHelper.Min(Scale.Y + Scale.X * 3.6f * seconds, Scale.X);
            }
            if (elapsed.TotalSeconds > 0.5)
            {
                fade = MathHelper.Max(fade - 2f * seconds, 0f);
            }
            Colour = baseColour * fade;
            IsFinished = fade <= 0f;
        }
    }
}
