using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// A fixed pool of particles sharing one texture, after the XNA Particle Sample: each system
    /// sets its ranges in InitializeConstants, every Add spawns a random number of particles with
    /// values picked inside those ranges, and the system draws into the caller's batch at the depth
    /// of its SortLevel.
    /// </summary>
    public abstract class XNParticleSystem
    {
        /// <summary>Draw layer, as for sprites; higher is in front.</summary>
        public int SortLevel;

        /// <summary>
        /// Radians, 0 along +X. Full circle unless InitializeConstants narrows it, so a system that
        /// sets no range throws in every direction.
        /// </summary>
        protected float minAngle;
        protected float maxAngle;
        protected float minInitialSpeed;
        protected float maxInitialSpeed;
        protected float minAcceleration;
        protected float maxAcceleration;

        /// <summary>Seconds.</summary>
        protected float minLifetime;
        protected float maxLifetime;
        protected float minScale;
        protected float maxScale;

        /// <summary>Particles per Add, both bounds included.</summary>
        protected int minNumParticles;
        protected int maxNumParticles;

        /// <summary>Radians per second.</summary>
        protected float minRotationSpeed;
        protected float maxRotationSpeed;

        /// <summary>A particle's colour runs from start to end over its life.</summary>
        protected Color startColour;
        protected Color endColour;

        private readonly Texture2D texture;
        private readonly XNParticle[] particles;
        private readonly Queue<XNParticle> freeParticles;

        protected XNParticleSystem(Texture2D texture, int maxParticles)
        {
            this.texture = texture;
            particles = new XNParticle[maxParticles];
            freeParticles = new Queue<XNParticle>(maxParticles);
            for (int i = 0; i < maxParticles; i++)
            {
                particles[i] = new XNParticle();
                freeParticles.Enqueue(particles[i]);
            }
            minAngle = 0f;
            maxAngle = MathHelper.TwoPi;
            InitializeConstants();
        }

        /// <summary>
        /// Sets the protected ranges; called once from the base constructor.
        /// </summary>
        protected abstract void InitializeConstants();

        public int ActiveCount
        {
            get { return particles.Length - freeParticles.Count; }
        }

        /// <summary>
        /// Equals the capacity when the system is idle.
        /// </summary>
        public int AvailableCount
        {
            get { return freeParticles.Count; }
        }

        public void Add(Vector2 where)
        {
            Spawn(where, startColour, endColour);
        }

        /// <summary>
        /// Narrows the direction for this call only, e.g. exhaust behind a bullet.
        /// </summary>
        public void Add(Vector2 where, float minAngle, float maxAngle)
        {
            Add(where, startColour, endColour, minAngle, maxAngle);
        }

        public void Add(Vector2 where, Color startColour, Color endColour)
        {
            Spawn(where, startColour, endColour);
        }

        public void Add(Vector2 where, Color startColour, Color endColour, float minAngle, float maxAngle)
        {
            float savedMinAngle = this.minAngle;
            float savedMaxAngle = this.maxAngle;
            this.minAngle = minAngle;
            this.maxAngle = maxAngle;
            Spawn(where, startColour, endColour);
            this.minAngle = savedMinAngle;
            this.maxAngle = savedMaxAngle;
        }

        /// <summary>
        /// The last pair is a scale range for this call only: WanderingBoss passes (0.5, 2) to a
        /// RedSparkParticles, exactly that system's own scale range.
        /// </summary>
        public void Add(Vector2 where, Color startColour, Color endColour, float minAngle, float maxAngle,
            float minScale, float maxScale)
        {
            float savedMinScale = this.minScale;
            float savedMaxScale = this.maxScale;
            this.minScale = minScale;
            this.maxScale = maxScale;
            Add(where, startColour, endColour, minAngle, maxAngle);
            this.minScale = savedMinScale;
            this.maxScale = savedMaxScale;
        }

        /// <summary>
        /// Spawns as many particles as the range asks for and the free pool still holds.
        /// </summary>
        private void Spawn(Vector2 where, Color startColour, Color endColour)
        {
            int count = XNMath.Random.Next(minNumParticles, maxNumParticles + 1);
            for (int i = 0; i < count && freeParticles.Count > 0; i++)
            {
                XNParticle p = freeParticles.Dequeue();
                InitializeParticle(p, where, startColour, endColour);
                if (!p.Active)
                {
                    // A zero lifetime would otherwise leave the particle neither live nor free.
                    freeParticles.Enqueue(p);
                }
            }
        }

        /// <summary>
        /// Picks direction, speed, acceleration (along the same direction), lifetime, scale and
        /// spin from the ranges. Overrides call this first and then adjust the particle.
        /// </summary>
        protected virtual void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
        {
            Vector2 direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));
            float speed = XNMath.RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = XNMath.RandomBetween(minAcceleration, maxAcceleration);
            p.Initialize(where, direction * speed, direction * acceleration,
                XNMath.RandomBetween(minLifetime, maxLifetime),
                XNMath.RandomBetween(minScale, maxScale),
                XNMath.RandomBetween(minRotationSpeed, maxRotationSpeed),
                startColour, endColour);
        }

        /// <summary>
        /// Moves the particle and ages it by dt seconds. Overrides change Scale first and then call
        /// this.
        /// </summary>
        public virtual void UpdateParticle(XNParticle p, float dt)
        {
            p.Velocity += p.Acceleration * dt;
            p.Position += p.Velocity * dt;
            p.Rotation += p.RotationSpeed * dt;
            p.TimeSinceStart += dt;
        }

        public void Update(TimeSpan elapsed)
        {
            float dt = (float)elapsed.TotalSeconds;
            foreach (XNParticle p in particles)
            {
                if (p.Active)
                {
                    UpdateParticle(p, dt);
                    if (!p.Active)
                    {
                        freeParticles.Enqueue(p);
                    }
                }
            }
        }

        /// <summary>
        /// Draws into the caller's begun batch. Alpha follows the sample's 4t(1 - t) curve, so a
        /// particle fades in and out instead of popping, whatever its end colour.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            float depth = XNSpriteBase.LayerDepth(SortLevel, false, 0f);
            Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            foreach (XNParticle p in particles)
            {
                if (!p.Active)
                {
                    continue;
                }
                float t = p.TimeSinceStart / p.Lifetime;
                Color colour = Color.Lerp(p.StartColour, p.EndColour, t) * (4f * t * (1f - t));
                spriteBatch.Draw(texture, p.Position, null, colour, p.Rotation, origin, p.Scale,
                    SpriteEffects.None, depth);
            }
        }

        /// <summary>
        /// Ends every live particle, so a reused emitter does not show its previous run.
        /// </summary>
        public void Clear()
        {
            freeParticles.Clear();
            foreach (XNParticle p in particles)
            {
                p.TimeSinceStart = p.Lifetime;
                freeParticles.Enqueue(p);
            }
        }
    }
}
