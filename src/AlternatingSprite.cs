/*
 * A pickup sprite that swaps between a yellow and a red heart texture at random intervals, pulses
 * its scale, and sets Expired once it has been alive for more than ten seconds. LoadContent must
 * run before any instance is built or spawned, because the constructor and Spawn read the static
 * textures. Spawn resets the per-use state, Animate advances it each frame by the elapsed time,
 * and Draw places a spin sprite just below the heart.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class AlternatingSprite : XNSprite
{
    private static Texture2D textureYellow;
    private static Texture2D textureRed;

    private static Texture2D textureSpin;

    private float pulse;

    private TimeSpan aliveTime;
    private TimeSpan swapTime;

    public bool Expired;

    private XNSprite spinSprite;

    /// <summary>
    /// The spin sprite is built from textureSpin here, so LoadContent has to have run before this
    /// constructor is called.
    /// </summary>
    public AlternatingSprite()
    {
        Scale = new Vector2(1F);
        SortLevel = 5;
        DepthSort = true;

        spinSprite = new XNSprite(textureSpin);
        spinSprite.Scale = new Vector2(1.5F);
        spinSprite.SortLevel = 7;
    }

    public static void LoadContent(ContentManager content)
    {
        textureYellow = content.Load<Texture2D>("textures/pickups/heart_yellow");
        textureRed = content.Load<Texture2D>("textures/pickups/heart_red");

        textureSpin = content.Load<Texture2D>("textures/pickups/spin");
    }

    public void Spawn(Vector2 pos)
    {
        base.Initialise(textureYellow);
        Position = pos;

        aliveTime = TimeSpan.Zero;
        // The first swap falls somewhere between 0.1 and 1 second after spawning, and each later
        // swap gets a new random delay in the same range.
        swapTime = TimeSpan.FromSeconds(XNMath.RandomBetween(0.1F, 1F));

        pulse = 0;

        Expired = false;
    }

    public void Animate(TimeSpan gameTime)
    {
        aliveTime += gameTime;

        // Only Spawn sets Expired back to false, so once it is set it stays set until the sprite
        // is respawned.
        if (aliveTime.TotalSeconds > 10) Expired = true;

        swapTime -= gameTime;

        if (swapTime.TotalSeconds <= 0)
        {
            // Position and scale are saved before Initialise and restored after it, so the texture
            // swap keeps the heart in place and at its current size.
            Vector2 tempPos = Position;
            Vector2 tempScale = Scale;

            base.Initialise(Texture == textureYellow ? textureRed : textureYellow);
            Position = tempPos;
            Scale = tempScale;

            swapTime = TimeSpan.FromSeconds(XNMath.RandomBetween(0.1F, 1F));
        }

        // pulse grows 10 per second, so the scale swings 0.9 to 1.1 about every 0.63 s.
        Scale = new Vector2(1 + (0.1F * (float)Math.Sin(pulse)));

        pulse += (float)gameTime.TotalSeconds * 10;
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
        // The spin sprite follows the heart on every draw, 15 pixels lower, and is drawn before
        // the heart.
        spinSprite.Position = new Vector2(Position.X, Position.Y + 15);
        spinSprite.Draw(spriteBatch);

        base.Draw(spriteBatch);
    }
}
