/*
 * Particle settings for a burst of 40 dark-red sparks flung in every direction at 50 to 300 speed.
 * They tumble fast and brighten to red over 0.5 to 1.5 seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class SparkBurstSystem : XNParticleSystem
{
    public SparkBurstSystem(Texture2D texture, int numParticlesToStore)
        : base(texture, numParticlesToStore)
    {

    }

    protected override void InitializeConstants()
    {
        minAngle = 0;
        maxAngle = (float)(Math.PI * 2);
        minInitialSpeed = 50;
        maxInitialSpeed = 300;
        minAcceleration = 500;
        maxAcceleration = 1000;
        minLifetime = 0.5f;
        maxLifetime = 1.5f;
        minScale = 2;
        maxScale = 4;
        minNumParticles = 40;
        maxNumParticles = 40;
        minRotationSpeed = -50;
        maxRotationSpeed = 50;

        startColour = new Color(100, 0, 0);
        endColour = Color.Red;
    }

    protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
    {
        base.InitializeParticle(p, where, startColour, endColour);

        // This added 1000 on Y, on top of the random acceleration, drags the burst downward.
        p.Acceleration.Y += 1000;
    }
}
