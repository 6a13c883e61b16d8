/*
 * Drives pooled debris particles: LoadTextures must run first, creating a 1000-slot pool and the
 * four textures that Emit picks from at random. Emit launches particles from free pool slots,
 * Update steps every active one by the elapsed time, and Draw renders them, all through the shared
 * static pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Core;

public static class ParticleSystem
{
    public static XNPool<DebrisSprite> ParticlePool;

    private static List<Texture2D> textures;

    public static void LoadTextures(ContentManager content)
    {
        ParticlePool = new XNPool<DebrisSprite>(1000);
        textures = new List<Texture2D>();
        for (int i = 1; i <= 4; i++)
        {
            textures.Add(content.Load<Texture2D>("Particle" + i));
        }
    }

    public static void Update(TimeSpan dt)
    {
        foreach (XNPool<DebrisSprite>.Node node in ParticlePool.ActiveNodes)
        {
            node.Item.Step(dt);
        }
    }

    public static void Emit(Color color, int count, Vector2 position, float angle, float angleRange, 
        float speed, float life, GameplayScreen screen, TileSprite tile)
    {
        for (int i = 0; i < count; i++)
        {
            if (ParticlePool.AvailableCount > 0)
            {
                DebrisSprite particle = ParticlePool.Get().Item;
                particle.Launch(textures[XNMath.Random.Next(textures.Count)], color, position, angle, angleRange,
                    speed, life, screen, tile);
            }
            else
            {
                // Reclaims as many active nodes as particles are still owed, taking them from the
                // front of ActiveNodes; for example, with 1000 active and 5 still to emit, entries
                // 0 to 4 are freed.
                for (int j = 0; j < count - i; j++)
                {
                    ParticlePool.FlagForReturn(ParticlePool.ActiveNodes[j]);
                }
                ParticlePool.ReturnAllFlagged();
                // The recursive call emits the remainder from the freed slots.
                Emit(color, count - i, position, angle, angleRange, speed, life, screen, tile);
                return;
            }
        }
    }

    public static void Draw(SpriteBatch sb)
    {
        foreach (XNPool<DebrisSprite>.Node node in ParticlePool.ActiveNodes)
        {
            node.Item.Draw(sb);
        }
    }
}
