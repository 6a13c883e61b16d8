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
    }
}
