/*
 * A spark particle system that throws ten orange particles per burst in all directions at 120 to
 * 240. Each lives 0.2 to 0.4 s, and a downward term is added to every particle so the sparks arc
 * and fall.
 */
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class OrangeSparkParticles : XNParticleSystem
{
    public OrangeSparkParticles(Texture2D texture,
                         int maxParticles)
        : base(texture, maxParticles)
    { }


    protected override void InitializeConstants()
    {
        minAngle = 0;
        maxAngle = MathHelper.TwoPi;
        minInitialSpeed = 120f;
        maxInitialSpeed = 240f;
        minAcceleration = 50;
        maxAcceleration = 50;
        minLifetime = .2f;
        maxLifetime = .4f;
        minScale = .5f;
        // Scale varies from 0.5 to 1.5 per particle, while start and end colours are the same
        // orange.
        maxScale = 1.5f;
        minNumParticles = 10;
        maxNumParticles = 10;
        minRotationSpeed = 0;
        maxRotationSpeed = 0;
        startColour = Color.Orange;
        endColour = Color.Orange;
    }

    protected override void InitializeParticle(XNParticle particle,
                                                       Vector2 where,
                                                       Color minColour,
                                                       Color maxColour)
    {
        // The base picks speed, angle and acceleration first, and the downward term is added to
        // its result.
        base.InitializeParticle(particle, where, minColour, maxColour);

        // Adding 500 to y, which points down on screen, makes each spark fall under a gravity-like
        // pull.
        particle.Acceleration.Y += 500;
    }

}
