/*
 * Configures one particle per burst that goes from purple to black. Speed, acceleration and
 * lifetime have equal bounds (100, 100 and 0.5 s), so direction, scale and rotation speed are the
 * only pairs with any spread.
 */
using System;
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public sealed class FadeParticles : XNParticleSystem
{
    public FadeParticles(Texture2D texture, int numParticlesToDraw) : base(texture, numParticlesToDraw) { }

    protected override void InitializeConstants()
    {
        minAngle = 0.0f; maxAngle = 2.0f * (float)Math.PI;

        minInitialSpeed = 100; maxInitialSpeed = 100;

        minAcceleration = 100; maxAcceleration = 100;

        minLifetime = 0.5f; maxLifetime = 0.5f;

        minScale = 2; maxScale = 4;

        minNumParticles = 1; maxNumParticles = 1;

        minRotationSpeed = -MathHelper.PiOver4; maxRotationSpeed = MathHelper.PiOver4;

        startColour = Color.Purple;
        endColour = Color.Black;
    }
}
