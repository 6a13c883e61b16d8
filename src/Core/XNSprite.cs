using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// A single-texture sprite drawn about its origin, which defaults to the texture centre, so
    /// Position is the sprite's centre.
    /// </summary>
    public class XNSprite : XNSpriteBase
    {
        public SpriteEffects SpriteEffect;

        public XNSprite()
        {
        }

        public XNSprite(Texture2D texture)
        {
            Initialise(texture);
        }

        public XNSprite(Texture2D texture, Vector2 position)
        {
            Initialise(texture);
            Position = position;
        }

        public XNSprite(Texture2D texture, Vector2 position, float rotation, Vector2 scale, Color colour)
        {
            Initialise(texture);
            Position = position;
            Rotation = rotation;
            Scale = scale;
            Colour = colour;
        }

        /// <summary>
        /// Start-up hook the game calls once. Sprites are handed their textures by their owners,
        /// so there is nothing to load here.
        /// </summary>
        public static void Initialise(ContentManager content)
        {
        }

        public Texture2D Texture { get; private set; }

        /// <summary>
        /// Drawn width: the texture (or animation frame) width times Scale.X.
        /// </summary>
        public float Width
        {
            get { return SourceSize.X * Scale.X; }
        }

        /// <summary>
        /// Drawn height: the texture (or animation frame) height times Scale.Y.
        /// </summary>
        public float Height
        {
            get { return SourceSize.Y * Scale.Y; }
        }

        /// <summary>
        /// Position already is the centre; this names it for callers that think in edges.
        /// </summary>
        public Vector2 Center
        {
            get { return Position; }
        }

        /// <summary>
        /// Unscaled size of what is drawn; an animated sprite reports its frame size.
        /// </summary>
        internal virtual Vector2 SourceSize
        {
            get { return Texture == null ? Vector2.Zero : new Vector2(Texture.Width, Texture.Height); }
        }

        /// <summary>
        /// Origin that Draw uses; an animated sprite uses its animation's frame origin.
        /// </summary>
        internal virtual Vector2 DrawOrigin
        {
            get { return Origin; }
        }

        /// <summary>
        /// Binds a texture (the same one again is fine) and resets the transform: position zero,
        /// no rotation, scale 1 and the origin at the texture centre. Tint, flip and draw layer
        /// are kept, so pooled sprites configured once stay configured.
        /// </summary>
        public void Initialise(Texture2D texture)
        {
            Texture = texture;
            Position = Vector2.Zero;
            Rotation = 0f;
            Scale = Vector2.One;
            Origin = texture == null ? Vector2.Zero : new Vector2(texture.Width / 2f, texture.Height / 2f);
        }

        /// <summary>
        /// Draws into a batch the caller has begun. A sprite without a texture draws nothing.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            float depth = NextDrawDepth();
            if (Texture != null)
            {
                spriteBatch.Draw(Texture, Position, null, Colour, Rotation, Origin, Scale, SpriteEffect, depth);
            }
        }

        /// <summary>
        /// The unrotated box the sprite covers, placed through its origin.
        /// </summary>
        public virtual RectangleF BoundingRectangle()
        {
            Vector2 origin = DrawOrigin;
            return new RectangleF(Position.X - origin.X * Scale.X, Position.Y - origin.Y * Scale.Y, Width, Height);
        }

        /// <summary>
        /// Footprint for collisions between things standing on the floor: the lower half of the
        /// drawn box, full width, from Position down. Characters override it with their own foot
        /// boxes.
        /// </summary>
        public virtual RectangleF BaseRectangle()
        {
            return new RectangleF(Position.X - Width / 2f, Position.Y, Width, Height / 2f);
        }

        /// <summary>
        /// A circle on the centre with half the drawn width as radius.
        /// </summary>
        public virtual Circle BoundingCircle()
        {
            return new Circle(Center, Width / 2f);
        }
    }
}
