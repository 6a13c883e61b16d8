/*
 * Gives a projectile sprite two looks: Launch records the owner and shows the star texture, and
 * Detonate swaps to the circle texture in place, plays the explosion sound and sets isDetonated.
 * LoadContent must run before either call, because both read the static textures and sound that it
 * fills.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Core;

public sealed class Bullet : XNSprite
{
    private static Texture2D starTexture;
    private static Texture2D circleTexture;

    public TileSprite owner;
    public bool isDetonated;

    private static SoundEffect purgeExplosionSound;

    public Bullet()
    {
        SortLevel = 6;
    }

    public static void LoadContent(ContentManager contentLoader)
    {
        starTexture = contentLoader.Load<Texture2D>(StringResolver.ResolveString(-387839471));
        circleTexture = contentLoader.Load<Texture2D>(StringResolver.ResolveString(-387839388));
        purgeExplosionSound = contentLoader.Load<SoundEffect>(StringResolver.ResolveString(-387827994));
    }

    public void Launch(Vector2 position, float angle, TileSprite owner)
    {
        this.owner = owner;
        
        Initialise( starTexture);
        
        Position = position;
        Rotation = angle;
        isDetonated = false;
    }

    public void Detonate()
    {
        // Position and Rotation are saved before Initialise and written back after it, so the
        // circle appears where the star was, whatever Initialise does to them.
        Vector2 position = Position;
        float angle = Rotation;

        Initialise(circleTexture);

        Position = position;
        Rotation = angle;

        XNSound.Play(purgeExplosionSound);

        isDetonated = true;
    }

    public override RectangleF BoundingRectangle()
    {
        // A fixed 70 by 70 box centred on Position that ignores the texture and Scale; for
        // example, Position (100, 50) gives the rectangle (65, 15, 70, 70).
        return new RectangleF(Position.X - 35, Position.Y - 35, 70, 70);
    }
}
