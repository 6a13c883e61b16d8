using System;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

/// <summary>
/// Static pools for spark sprites and their glow particles. LoadContent must run before any spark
/// is emitted, reset or drawn.
/// </summary>
public sealed class SparkEffects
{
    public static XNPool<ValueSprite> SparkPool;
    private static Texture2D sparkTexture;
    private static XNParticleSystem glowParticles;

    public static void LoadContent(ContentManager content)
    {
        // Every node gets its sort level once here, so EmitSpark never has to set it.
        SparkPool = new XNPool<ValueSprite>(500);
        foreach (XNPool<ValueSprite>.Node node in SparkPool.AllNodes)
        {
            node.Item.SortLevel = 6;
        }

        sparkTexture = content.Load<Texture2D>("Textures/Particles/Fire_Particle");

        glowParticles = new SparkParticles(content.Load<Texture2D>("Textures/Particles/White_Particle"), 500);
        glowParticles.SortLevel = 2;
    }

    public static void EmitSpark(Vector2 basePos, float scale)
    {
        ValueSprite particle = SparkPool.Get().Item;
        particle.Initialise(sparkTexture);
        particle.Position = basePos;
        // Jitters the size by up to 10% either way: a scale of 2 gives 1.8 to 2.2.
        particle.Scale = new Vector2(scale * XNMath.RandomBetween(0.9f, 1.1f));
        particle.Colour = Color.White;
        particle.Rotation = XNMath.RandomBetween(0, 2 * (float)Math.PI);
        // Pooled sprites are reused, so the value is reset on every emit.
        particle.Value = 0f;

        glowParticles.Add(basePos);
    }

    public static void ResetSparks()
    {
        SparkPool.Clear();
        glowParticles.Clear();
    }

    /// <summary>
    /// Draws the sparks and moves them on by the frame's time, which is zero while a popup holds
    /// the board: each spark's Value counts its seconds, it fades out over half a second, as long
    /// as its glow lives, and then goes back to the pool.
    /// </summary>
    public static void DrawSparks(TimeSpan elapsedTime, SpriteBatch spriteBatch)
    {
        foreach (XNPool<ValueSprite>.Node node in SparkPool.ActiveNodes)
        {
            node.Item.Value += (float)elapsedTime.TotalSeconds;
            if (node.Item.Value >= 0.5f)
            {
                SparkPool.FlagForReturn(node);
                continue;
            }
            node.Item.Colour = Color.White * (1f - node.Item.Value / 0.5f);
            node.Item.Draw(spriteBatch);
        }
        SparkPool.ReturnAllFlagged();

        glowParticles.Update(elapsedTime);
        glowParticles.Draw(spriteBatch);
    }
}
