/*
 * Configures a burst of 50 particles over a full circle of angles (0 to 2π radians), at 100 to 500
 * units per second, with high acceleration and short lives of 0.3 to 0.6 seconds.
 */
using System;
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public sealed class BurstParticles2 : XNParticleSystem
{
    public BurstParticles2(Texture2D texture, int numParticlesToDraw) : base(texture, numParticlesToDraw) { }

    protected override void InitializeConstants()
    {
        minAngle = 0.0f; maxAngle = 2.0f * (float)Math.PI;

        minInitialSpeed = 100; maxInitialSpeed = 500;

        minAcceleration = 1000; maxAcceleration = 2000;

        minLifetime = 0.3f; maxLifetime = 0.6f;

        minScale = 2; maxScale = 4;

        minNumParticles = 50; maxNumParticles = 50;

        minRotationSpeed = -50; maxRotationSpeed = 50;
    }
}
