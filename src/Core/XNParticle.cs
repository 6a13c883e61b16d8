using Microsoft.Xna.Framework;

namespace Core
{
    /// <summary>
    /// One particle of an XNParticleSystem. The system owns a fixed set of them and reuses each
    /// one once its lifetime has run out.
    /// </summary>
    public class XNParticle
    {
        public Vector2 Position;
        public Vector2 Velocity;

        /// <summary>
        /// A field, so systems can add to one axis after the base setup (Acceleration.Y += 1000).
        /// </summary>
        public Vector2 Acceleration;

        /// <summary>
        /// The size drawn this frame; systems may grow it in UpdateParticle.
        /// </summary>
        public float Scale;

        public float Rotation;
        public float RotationSpeed;

        /// <summary>Seconds the particle lives.</summary>
        public float Lifetime;

        /// <summary>Seconds since the particle was spawned.</summary>
        public float TimeSinceStart;

        public Color StartColour;
        public Color EndColour;

        internal XNParticle()
        {
        }

        internal bool Active
        {
            get { return TimeSinceStart < Lifetime; }
        }

        /// <summary>
        /// Resets every field, so nothing from the particle's previous life carries over. The
        /// starting angle is random, as in the XNA particle sample; systems that want none set
        /// Rotation = 0 after the base InitializeParticle.
        /// </summary>
        internal void Initialize(Vector2 position, Vector2 velocity, Vector2 acceleration, float lifetime,
            float scale, float rotationSpeed, Color startColour, Color endColour)
        {
            Position = position;
            Velocity = velocity;
            Acceleration = acceleration;
            Lifetime = lifetime;
            Scale = scale;
            RotationSpeed = rotationSpeed;
            StartColour = startColour;
            EndColour = endColour;
            TimeSinceStart = 0f;
            Rotation = XNMath.RandomBetween(0f, MathHelper.TwoPi);
        }
    }
}
