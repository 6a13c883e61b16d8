/*
 * Spawns 100 short-lived particles per burst on a circle of radius 50 around the spawn point. Each
 * one moves outward, then brakes and is pulled toward positive Y.
 */
using System;
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public sealed class RainParticles : XNParticleSystem
{
    public RainParticles(Texture2D texture, int numParticlesToDraw) : base(texture, numParticlesToDraw) { }

    protected override void InitializeConstants()
    {
        minAngle = 0.0f; maxAngle = 2.0f * (float)Math.PI;

        minInitialSpeed = 100; maxInitialSpeed = 100;

        minAcceleration = 0; maxAcceleration = 0;

        minLifetime = 0.2f; maxLifetime = 0.3f;

        minScale = 0.5f; maxScale = 0.5f;

        minNumParticles = 100; maxNumParticles = 100;

        minRotationSpeed = 0; maxRotationSpeed = 0;

        startColour = Color.White;
        endColour = Color.SkyBlue;
    }
    protected override void InitializeParticle(XNParticle particle, Vector2 where, Color color, Color endC)
    {
        float ang = XNMath.RandomBetween(0, (float)Math.PI * 2.0f);
        // The angle range is pinned to this one angle before the base runs, so the velocity is
        // chosen along the spawn offset's direction. The pinned values stay in the fields
        // afterwards.
        minAngle = ang; maxAngle = ang;

        // For example, ang = 0 starts the particle 50 units along +X from where.
        base.InitializeParticle(particle, where + new Vector2((float)Math.Cos(ang) * 50, (float)Math.Sin(ang) * 50), color, endC);
        particle.Acceleration = -particle.Velocity * 2.0f;
        // A velocity of (100, 0) thus gives an acceleration of (-200, 600).
        particle.Acceleration.Y += 600;
    }
}
