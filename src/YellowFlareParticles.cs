/*
 * A flare particle system that emits one particle per burst in a random direction at speed 30 to
 * 60. It shades from yellow to yellow-green over 0.4 to 0.8 s, and a downward term added to each
 * particle makes it drop.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class YellowFlareParticles : XNParticleSystem
{
    public YellowFlareParticles(Texture2D texture,
                  int maxParticles)
        : base(texture, maxParticles)
    { }

    protected override void InitializeConstants()
    {
        minAngle = 0;
        maxAngle = MathHelper.TwoPi;
        minInitialSpeed = 30;
        maxInitialSpeed = 60;
        minAcceleration = 50;
        maxAcceleration = 50;
        minLifetime = .4f;
        maxLifetime = .8f;
        // Scale varies from 0.2 to 1 per particle.
        minScale = .2f;
        maxScale = 1f;
        minNumParticles = 1;
        maxNumParticles = 1;
        minRotationSpeed = 0;
        maxRotationSpeed = 0;
        startColour = Color.Yellow;
        endColour = Color.YellowGreen;
    }

    protected override void InitializeParticle(XNParticle particle,
                                               Vector2 where,
                                               Color minColour,
                                               Color maxColour)
    {
        // The base sets up the particle first, and the downward term is added to its acceleration.
        base.InitializeParticle(particle, where, minColour, maxColour);

        // Adding 500 to y, which points down on screen, acts like gravity on each flare.
        particle.Acceleration.Y += 500;
    }
}
