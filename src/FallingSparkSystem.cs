/*
 * Particle settings for a quick spray of five sparks that fade from white to sky blue within 0.2
 * to 0.4 seconds while extra acceleration pulls them down.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class FallingSparkSystem : XNParticleSystem
{
    public FallingSparkSystem(Texture2D texture, int numParticlesToStore)
        : base(texture, numParticlesToStore)
    {

    }

    protected override void InitializeConstants()
    {
        // The range spans half a turn centred on 2π, the same direction as angle 0.
        minAngle = (float)(3 * Math.PI / 2);
        maxAngle = (float)(5 * Math.PI / 2);

        minInitialSpeed = 120;
        maxInitialSpeed = 240;
        minAcceleration = 50;
        maxAcceleration = 50;
        minLifetime = 0.2f;
        maxLifetime = 0.4f;
        minScale = 0.3f;
        maxScale = 0.8f;
        minNumParticles = 5;
        maxNumParticles = 5;
        minRotationSpeed = 0;
        maxRotationSpeed = 0;

        startColour = Color.White;
        endColour = Color.SkyBlue;
    }

    protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
    {
        base.InitializeParticle(p, where, startColour, endColour);

        // Added after the base setup, this extra 500 on Y acts as gravity on top of the random
        // acceleration.
        p.Acceleration.Y += 500;
    }
}
