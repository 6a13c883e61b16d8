/*
 * Textures for the tile sprite are static. LoadTextures must run before any instance is built,
 * because the constructor creates its particle system and shadow sprite from them. Spawn resets an
 * instance for reuse on a tile. Update is called each frame and checks the sprite's bounding
 * circle against the hero's base rectangle to set the scale. Once isTriggered is set, Update stops
 * changing the scale. Draw layers the particles over the sprite, and DrawShadow draws the second
 * sheet separately.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

/// <summary>
/// Sprite placed on a tile that grows while the hero touches it.
/// </summary>
public sealed class SeekerSprite : XNSprite
{
    static Texture2D spriteSheetEffectTexture;
    static Texture2D particleTexture;
    static Texture2D spriteSheetTexture;

    GameplayScreen game;

    public TileSprite spawnPoint;

    Vector2 direction;
    bool growing;
    TimeSpan growTime;

    public bool isTriggered;

    
    XNParticleSystem system;

    XNSprite spriteSheetSprite;

    public SeekerSprite()
    {
        // Sort level 9 for the sprite, and 2 for its particles, set the order in which they are
        // sorted when drawn.
        SortLevel = 9;
        system = new FallingSparkSystem(particleTexture, 5);
        system.SortLevel = 2;
        spriteSheetSprite = new XNSprite(spriteSheetTexture);
    }

    public static void LoadTextures(ContentManager content)
    {
        spriteSheetEffectTexture = content.Load<Texture2D>("Images/Effects/SpriteEffectPS");
        particleTexture = content.Load<Texture2D>("Images/Effects/EXPLOSION");
        spriteSheetTexture = content.Load<Texture2D>("Images/Effects/SpriteEffectSS");
    }

    /// <summary>
    /// Places the sprite on the specified <paramref name="spawnPoint"/> of the <paramref name="game"/>.
    /// </summary>
    public void Spawn(GameplayScreen game, TileSprite spawnPoint)
    {
        this.game = game;
        this.spawnPoint = spawnPoint;
        // Spawn initialises the sprite with the effect sheet, so Spawn must run before the first
        // Draw.
        base.Initialise(spriteSheetEffectTexture);
        Position = spawnPoint.Position;
        Scale = Vector2.One;

        // The direction is an angle chosen at random from the full circle on each spawn.
        direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
        growing = false;
        growTime = TimeSpan.Zero;
        isTriggered = false;
        // Clearing the particle system stops sparks from a previous spawn showing at the new tile.
        system.Clear();
    }

    public void Update()
    {
        if (!isTriggered)
        {
            if (XNMath.CircleRectangleIntersect(BoundingCircle(), Hero.Instance.BaseRectangle()))
            {
                // The scale is set to 1.5 only on the first frame of contact, and growTime is
                // zeroed at the same moment.
                if (!growing)
                {
                    growing = true;
                    Scale = new Vector2(1.5f);
                    growTime = TimeSpan.Zero;
                }
            }
            else
            {
                // Losing contact returns the scale to 1 at once.
                growing = false;
                Scale = Vector2.One;
            }
        }
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
        base.Draw(spriteBatch);
        system.Draw(spriteBatch);
    }

    public void DrawShadow(SpriteBatch spriteBatch)
    {
        spriteSheetSprite.Draw(spriteBatch);
    }
}
