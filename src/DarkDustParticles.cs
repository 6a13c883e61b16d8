/*
 * A dust particle system that throws 20 particles per burst in all directions. They shade from
 * black to white over 0.5 to 0.8 s and drift upward.
 */
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class DarkDustParticles : XNParticleSystem
{
    public DarkDustParticles(Texture2D texture,
                  int maxParticles)
        : base(texture, maxParticles)
    { }

    protected override void InitializeConstants()
    {
        minAngle = 0;
        // Angles span the full circle, so the burst spreads evenly around its point.
        maxAngle = MathHelper.TwoPi;
        minInitialSpeed = 5;
        maxInitialSpeed = 10;
        minAcceleration = 10f;
        maxAcceleration = 10f;
        minLifetime = .5f;
        maxLifetime = .8f;
        minScale = .5f;
        maxScale = 1;
        minNumParticles = 20;
        maxNumParticles = 20;
        minRotationSpeed = -MathHelper.PiOver4;
        maxRotationSpeed = MathHelper.PiOver4;
        startColour = Color.Black;
        endColour = Color.White;
    }

    protected override void InitializeParticle(XNParticle particle,
                                               Vector2 where,
                                               Color minColour,
                                               Color maxColour)
    {
        // The base sets up the particle first, and the upward pull below is added to the
        // acceleration it chose.
        base.InitializeParticle(particle, where, minColour, maxColour);

        // SpriteBatch y grows downward, so subtracting 100 pulls the dust up the screen.
        particle.Acceleration.Y -= 100;
    }
}
