/*
 * A spark particle system that emits one particle per burst at speed 100, yellow fading to green,
 * living 0.2 to 0.4 s. A strong downward term is added to each particle so it falls soon after
 * launch.
 */
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class FountainSparkParticles : XNParticleSystem
{
    public FountainSparkParticles(Texture2D texture,
                  int maxParticles)
        : base(texture, maxParticles)
    { }

    protected override void InitializeConstants()
    {
        // No angle range is set here, so the launch direction comes from the base defaults.
        minInitialSpeed = 100;
        maxInitialSpeed = 100;
        minAcceleration = 100;
        maxAcceleration = 100;
        minLifetime = .2f;
        maxLifetime = .4f;
        minScale = 2f;
        maxScale = 3f;
        minNumParticles = 1;
        maxNumParticles = 1;
        minRotationSpeed = -MathHelper.PiOver4;
        maxRotationSpeed = MathHelper.PiOver4;
        startColour = Color.Yellow;
        endColour = Color.Green;
    }

    protected override void InitializeParticle(XNParticle particle,
                                               Vector2 where,
                                               Color minColour,
                                               Color maxColour)
    {
        base.InitializeParticle(particle, where, minColour, maxColour);

        // Adding 500 to y, which points down on screen, acts like gravity on top of the base
        // acceleration.
        particle.Acceleration.Y += 500;
    }
}
