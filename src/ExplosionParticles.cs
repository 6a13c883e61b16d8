/*
 * Configures an explosion burst of 50 particles spread over a full circle at 200 to 300 units per
 * second. They live 0.5 to 1 second and shift from white to red. SpellCaster and its orb create
 * it.
 */
using System;
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public sealed class ExplosionParticles : XNParticleSystem
{
    public ExplosionParticles(Texture2D texture, int numParticlesToDraw) : base(texture, numParticlesToDraw) { }

    protected override void InitializeConstants()
    {
        minAngle = 0.0f; maxAngle = 2.0f * (float)Math.PI;

        minInitialSpeed = 200; maxInitialSpeed = 300;

        minAcceleration = 500; maxAcceleration = 500;

        minLifetime = 0.5f; maxLifetime = 1f;

        minScale = 2; maxScale = 2.5f;

        minNumParticles = 50; maxNumParticles = 50;

        minRotationSpeed = -MathHelper.PiOver4; maxRotationSpeed = MathHelper.PiOver4;

        startColour = Color.White;
        endColour = Color.Red;
    }

}
