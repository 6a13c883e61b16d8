/*
 * Particle settings for a small burst. Each emission releases one white particle in any direction
 * at 10 to 30 speed, with a fixed acceleration of 50. It lives 0.3 to 0.6 seconds at a fifth to
 * three tenths scale and does not spin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class BurstSparkSystem : XNParticleSystem
{
    public BurstSparkSystem(Texture2D texture, int numParticlesToStore)
        : base(texture, numParticlesToStore)
    {

    }

    protected override void InitializeConstants()
    {
        minAngle = 0;
        maxAngle = MathHelper.TwoPi;

        minInitialSpeed = 10;
        maxInitialSpeed = 30;
        minAcceleration = 50;
        maxAcceleration = 50;
        minLifetime = 0.3f;
        maxLifetime = 0.6f;
        minScale = 0.2f;
        maxScale = 0.3f;
        minNumParticles = 1;
        maxNumParticles = 1;
        minRotationSpeed = 0;
        maxRotationSpeed = 0;

        startColour = Color.White;
        endColour = Color.White;
    }
}
