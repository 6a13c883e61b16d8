/*
 * Draws a menu backdrop made of a scrolling background and fifty swinging cube sprites, and fades
 * in the menu music. Initialise starts the track at zero volume, and LoadContent builds the scroll
 * layer and a 10-by-5 grid of cubes. Each Update raises the volume, scrolls the layer, moves a
 * shared Pulse value between 0.1 and 0.3 and turns every cube by it. Draw renders the layer and
 * then the cubes in one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

// The background screen sits behind all the other menu screens.
// It draws a background image that remains fixed in place regardless
// of whether the foreground menu screens are active or exiting.
internal sealed class BackdropScreen : XNScreen
{
    #region Fields


    XNScrollingLayer BackgroundLayer;
    /// <summary>
    /// The capacity of 50 matches the 10 columns by 5 rows that LoadContent adds.
    /// </summary>
    List<Tile> TitleCubes = new List<Tile>(50);

    /// <summary>
    /// This rotation speed factor is shared by all cubes; Update keeps it in the range 0.1 to 0.3,
    /// and PulseDir (+1 or -1) sets which way it moves.
    /// </summary>
    float Pulse = 0.1f;
    int PulseDir = 1;
    
    #endregion
    public BackdropScreen()
    {
        
    }
    public override void Initialise()
    {
        XNMusic.Instance.Play("Sound/music/Music_Dance", true);
        // Playback starts silent; Update raises the volume by 0.1 per second, capped at 1, so full
        // volume comes after ten seconds.
        XNMusic.Instance.Volume = 0f;
        base.Initialise();
    }
    public override void LoadContent()
    {
        ContentManager content = ScreenManager.Game.Content;
        
        BackgroundLayer = new XNScrollingLayer(ScreenManager.Viewport);

        BackgroundLayer.AddSprite(new XNSprite(content.Load<Texture2D>("Sprites/menu/Background/background1")));
        BackgroundLayer.AddSprite(new XNSprite(content.Load<Texture2D>("Sprites/menu/Background/background1")));
        BackgroundLayer.Initialise(XNScrollingLayer.ScrollDirection.Up, true);

        
        for (int y = 0; y < 5; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                // Tiles are added in the same row-major order, so this index is the tile just
                // added; x=3, y=2 gives 23.
                int ind = x + (y * 10);
                TitleCubes.Add(new Tile(content.Load<Texture2D>("Sprites/menu/Background/Cube")));
                // Sets the pivot 50 pixels above the texture's bottom edge, so each cube swings
                // about that point.
                TitleCubes[ind].Origin = new Vector2(TitleCubes[ind].Origin.X, TitleCubes[ind].Height - 50);
                // Columns are 150 apart and rows are 50 apart from y 600. The start angle runs
                // from -0.8 (x=0, y=4) to 1.35 (x=9, y=0), and scale grows from 1.0 to 1.9 across
                // the columns.
                TitleCubes[ind].Position = new Vector2(x * 150, 600 + (y * 50));
                TitleCubes[ind].Rotation = (x * 0.15f) - (y* 0.2f);
                TitleCubes[ind].Scale = new Vector2(1f + (x * .1f));
                TitleCubes[ind].Colour = XNHelper.RandomColour(Color.SlateBlue, Color.White);
                int rand = XNMath.Random.Next(2);
                if (rand == 1)
                {
                    TitleCubes[ind].SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
                }
                else
                {
                    TitleCubes[ind].SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
                }
                TitleCubes[ind].Direction = 1;
            }
        }

        base.LoadContent();
    }


    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        XNMusic.Instance.Volume = MathHelper.Min(XNMusic.Instance.Volume + 0.1f * (float)gameTime.ElapsedGameTime.TotalSeconds, 1f);
        BackgroundLayer.Update(gameTime, 50f, -1f);


        // Pulse moves by elapsed minutes, so a sweep from 0.1 to 0.3 takes 0.2 minutes, about 12
        // seconds, before it clamps and turns back.
        Pulse += (PulseDir * (float)gameTime.ElapsedGameTime.TotalMinutes);
        if (Pulse >= .3f)
        {
            Pulse = 0.3f;
            PulseDir = -1;
        }
        else
        {
            if (Pulse <= .1f)
            {
                Pulse = 0.1f;
                PulseDir = 1;
            }
        }
        foreach (Tile c in TitleCubes)
        {
            // The step is applied per call, not per second: at Pulse 0.1 each call adds 0.02
            // radians. The angle is clamped to ±1.5, and the cube's Direction flips at each bound.
            c.Rotation += (c.Direction * Pulse) * 0.2f;
            if (c.Rotation >= 1.5f)
            {
                c.Rotation = 1.5f;
                c.Direction = -1;
            }
            else
            {
                if (c.Rotation <= -1.5f)
                {
                    c.Rotation = -1.5f;
                    c.Direction = 1;
                }
            }
        }
    }
    public override void Draw(GameTime gameTime)
    {
        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
            SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null,
            ScreenManager.ScaleMatrix);

        BackgroundLayer.Draw(spriteBatch);
        foreach(Tile c in TitleCubes)
        {
            c.Draw(spriteBatch);
        }

        spriteBatch.End();
    }

    private sealed class Tile : XNSprite
    {
        public int Direction;
        public Tile(Texture2D tex) : base(tex) { }
    }
}
