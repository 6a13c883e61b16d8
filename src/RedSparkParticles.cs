/*
 * A spark particle system that emits one particle per burst at speed 100 with acceleration 100. It
 * lives 0.3 to 0.5 s, spins up to a quarter turn per second either way, and shades from yellow to
 * red.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class RedSparkParticles : XNParticleSystem
{
    public RedSparkParticles(Texture2D texture,
                  int maxParticles)
        : base(texture, maxParticles)
    { }

    protected override void InitializeConstants()
    {
        // No angle range is set, so the launch direction comes from the base defaults.
        minInitialSpeed = 100;
        maxInitialSpeed = 100;
        minAcceleration = 100;
        maxAcceleration = 100;
        minLifetime = .3f;
        maxLifetime = .5f;
        minScale = .5f;
        maxScale = 2f;
        minNumParticles = 1;
        maxNumParticles = 1;
        minRotationSpeed = -MathHelper.PiOver4;
        maxRotationSpeed = MathHelper.PiOver4;
        startColour = Color.Yellow;
        endColour = Color.Red;
    }
}
