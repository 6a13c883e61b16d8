/*
 * Keeps a static pool of up to 500 short-lived square particles. LoadContent creates the pool and
 * textures and must run before the other methods. Spawn activates particles with random lifetime,
 * direction and speed, and Tick advances them and returns the ones no longer alive. Render and
 * RenderGlow draw the live ones, the second adding a glow square over each.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public static class ParticleSpawner
{
    public static XNPool<LifetimeSprite> SparkPool;
    private static Texture2D squareTexture;
    private static XNSprite glowSprite;

    public static void LoadContent(ContentManager content)
    {
        SparkPool = new XNPool<LifetimeSprite>(500);
        squareTexture = content.Load<Texture2D>("Chars/darkblack_1");
        glowSprite = new XNSprite(content.Load<Texture2D>("player_square"));
        glowSprite.Scale = new Vector2(.4f);
    }

    public static void Tick(TimeSpan deltaTime)
    {
        foreach (XNPool<LifetimeSprite>.Node node in SparkPool.ActiveNodes)
        {
            node.Item.Advance(deltaTime);

            //check if ready for return
            if (!node.Item.alive)
            {
                SparkPool.FlagForReturn(node);
            }
        }
        SparkPool.ReturnAllFlagged();
    }

    public static void Spawn(int numParticles, TimeSpan minTime, TimeSpan maxTime, Vector2 position, float minAngle, float maxAngle, float minSpeed, float maxSpeed, GameplayScreen map, TileSprite tile)
    {
        // When the pool runs out, the remaining requests are skipped without error.
        for (int i = 0; i < numParticles; ++i)
        {
            if (SparkPool.AvailableCount > 0)
            {
                LifetimeSprite square = SparkPool.Get().Item;
                // Each particle gets a random whole number of milliseconds between minTime and
                // maxTime, a random direction between the two angles and a random speed between
                // the two speeds.
                square.Activate(XNMath.Random.Next((int)minTime.TotalMilliseconds, (int)maxTime.TotalMilliseconds), squareTexture, position, XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle)), XNMath.RandomBetween(minSpeed, maxSpeed), map, tile);
            }
        }
    }

    public static void Render(TimeSpan deltaTime, SpriteBatch spriteBatch)
    {
        foreach (XNPool<LifetimeSprite>.Node node in SparkPool.ActiveNodes)
        {
            node.Item.Draw(deltaTime, spriteBatch);
        }
    }

    public static void RenderGlow(SpriteBatch spriteBatch)
    {
        foreach (XNPool<LifetimeSprite>.Node node in SparkPool.ActiveNodes)
        {
            // One shared sprite is moved and rescaled for each spark and drawn at a third of that
            // spark's scale. This overwrites the 0.4 scale set in LoadContent.
            glowSprite.Position = node.Item.Position;
            glowSprite.Scale = node.Item.Scale / 3;
            glowSprite.Draw(spriteBatch);
        }
    }
}
