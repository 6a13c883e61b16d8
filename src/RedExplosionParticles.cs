/*
 * An explosion particle system that starts each red particle on a ring around the burst point. The
 * particle flies outward, slows and grows as it lives. Each burst makes one particle that lives
 * 0.2 to 0.5 s and shades from red to orange-red.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class RedExplosionParticles : XNParticleSystem
{
    public RedExplosionParticles(Texture2D texture,
                  int maxParticles)
        : base(texture, maxParticles)
    { }

    protected override void InitializeConstants()
    {
        minAngle = 0;
        maxAngle = MathHelper.TwoPi;
        minInitialSpeed = 100;
        maxInitialSpeed = 100;
        minAcceleration = 0;
        maxAcceleration = 0;
        minLifetime = .2f;
        maxLifetime = .5f;
        minScale = .1f;
        maxScale = .3f;
        minNumParticles = 1;
        maxNumParticles = 1;
        minRotationSpeed = 0;
        maxRotationSpeed = 0;
        startColour = Color.Red;
        endColour = Color.OrangeRed;
    }

    protected override void InitializeParticle(XNParticle particle,
                                               Vector2 where,
                                               Color minColour,
                                               Color maxColour)
    {
        // This first call sets up the particle. The angle chosen next then drives a second set-up
        // from an offset point.
        base.InitializeParticle(particle, where, minColour, maxColour);

        // One random angle is chosen and both bounds are set to it, so the second set-up launches
        // along that angle.
        minAngle = XNMath.RandomBetween(0, MathHelper.TwoPi);
        maxAngle = minAngle;

        // The start point lies 25 pixels from where along the same angle; at angle 0 it is where
        // plus (25, 0).
        Vector2 newWhere = new Vector2(where.X + (float)Math.Cos(minAngle) * 25,
                                   where.Y + (float)Math.Sin(minAngle) * 25);
        base.InitializeParticle(particle, newWhere, minColour, maxColour);

        // Acceleration opposes velocity at twice its size. Held constant, a speed of 100 falls as
        // 100 - 200t and reaches zero at t = 0.5 s, the longest lifetime. The y term then adds a
        // downward pull.
        particle.Acceleration = -particle.Velocity * 2;
        particle.Rotation = 0;
        particle.Acceleration.Y += 100;
    }

    public override void UpdateParticle(XNParticle particle, float elapsedTime)
    {
        // Scale grows by 5 per second before the base update, so a particle living 0.5 s gains
        // 2.5.
        particle.Scale += elapsedTime * 5;

        base.UpdateParticle(particle, elapsedTime);
    }
}
