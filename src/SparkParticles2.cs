/*
 * Configures 10 to 20 small sparks per burst, aimed in a band from 3.13 to 3.15 radians (within
 * about 0.01 of π), at 50 to 100 units per second, with lives of 0.2 to 1 second.
 */
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public sealed class SparkParticles2 : XNParticleSystem
{
    public SparkParticles2(Texture2D texture, int numParticlesToDraw) : base(texture, numParticlesToDraw) { }

    protected override void InitializeConstants()
    {
        minAngle = 3.13f; maxAngle = 3.15f;

        minInitialSpeed = 50; maxInitialSpeed = 100;

        minAcceleration = 20; maxAcceleration = 40;

        minLifetime = 0.2f; maxLifetime = 1f;

        minScale = 0.3f; maxScale = 0.8f;

        minNumParticles = 10; maxNumParticles = 20;

        minRotationSpeed = -MathHelper.PiOver4; maxRotationSpeed = MathHelper.PiOver4;
    }
}
