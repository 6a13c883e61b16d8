/*
 * Configures ten red ember particles per burst. After the base sets each one up, it replaces the
 * particle's acceleration so the ember brakes against its own motion while drifting toward
 * negative Y.
 */
using System;
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public sealed class EmberParticles : XNParticleSystem
{
    public EmberParticles(Texture2D texture, int numParticlesToDraw) : base(texture, numParticlesToDraw) { }

    protected override void InitializeConstants()
    {
        minAngle = 0; maxAngle = 2.0f * (float)Math.PI;

        minInitialSpeed = 100; maxInitialSpeed = 200;

        minAcceleration = 0; maxAcceleration = 0;

        minLifetime = 0.2f; maxLifetime = 0.7f;

        minScale = 0.5f; maxScale = 1;

        minNumParticles = 10; maxNumParticles = 10;

        minRotationSpeed = 0; maxRotationSpeed = 0;

        startColour = Color.Red;
        endColour = Color.Red;
    }

    protected override void InitializeParticle(XNParticle particle, Vector2 where, Color color, Color endC)
    {
        base.InitializeParticle(particle, where, color, endC);
        // The acceleration becomes minus twice the velocity, which overrides the zero acceleration
        // range set above. For example, a velocity of (150, 0) gives (-300, 0).
        particle.Acceleration = -particle.Velocity * 2.0f;
        particle.Rotation = 0;
        // Then 200 is taken off Y, so (-300, 0) becomes (-300, -200).
        particle.Acceleration.Y -= 200;
    }
}
