/*
 * Configures one small gold-to-white sparkle per burst. After the base setup it brakes against its
 * own motion and drifts toward negative Y, and it swells on every update.
 */
using System;
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public sealed class SparkleParticles : XNParticleSystem
{
    public SparkleParticles(Texture2D texture, int numParticlesToDraw) : base(texture, numParticlesToDraw) { }

    protected override void InitializeConstants()
    {
        minAngle = 0.0f; maxAngle = 2.0f * (float)Math.PI;

        minInitialSpeed = 100; maxInitialSpeed = 100;

        minAcceleration = 0; maxAcceleration = 0;

        minLifetime = 0.2f; maxLifetime = 0.7f;

        minScale = 0.1f; maxScale = 0.3f;

        minNumParticles = 1; maxNumParticles = 1;

        minRotationSpeed = 0; maxRotationSpeed = 0;

        startColour = Color.Gold;
        endColour = Color.White;
    }

    protected override void InitializeParticle(XNParticle particle, Vector2 where, Color color, Color endC)
    {
        base.InitializeParticle(particle, where, color, endC);
        // As in EmberParticles, the acceleration becomes minus twice the velocity and then 200
        // less on Y, overriding the zero acceleration range. Rotation is reset to 0.
        particle.Acceleration = -particle.Velocity * 2.0f;
        particle.Rotation = 0;
        particle.Acceleration.Y -= 200;
    }
    public override void UpdateParticle(XNParticle particle, float dt)
    {
        // Scale grows by 5 per second before the base update: a 16 ms frame adds 0.08, and a full
        // 0.7 s life adds 3.5 on top of the starting 0.1 to 0.3.
        particle.Scale += (dt * 5f);
        base.UpdateParticle(particle, dt);
    }
}
