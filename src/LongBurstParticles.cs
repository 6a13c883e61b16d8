/*
 * A burst particle system that throws 50 particles per burst in all directions at speed 500, white
 * shading to purple. It matches ShortBurstParticles except that each particle lives 0.5 s instead
 * of 0.2 s.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class LongBurstParticles : XNParticleSystem
{
    public LongBurstParticles(Texture2D texture,
                  int maxParticles)
        : base(texture, maxParticles)
    { }

    protected override void InitializeConstants()
    {
        minAngle = 0;
        maxAngle = MathHelper.TwoPi;
        minInitialSpeed = 500;
        maxInitialSpeed = 500;
        minAcceleration = 200f;
        maxAcceleration = 200f;
        minLifetime = .5f;
        maxLifetime = .5f;
        minScale = 2;
        maxScale = 2;
        minNumParticles = 50;
        maxNumParticles = 50;
        // Rotation speed is zero, so the particles do not spin.
        minRotationSpeed = 0;
        maxRotationSpeed = 0;
        startColour = Color.White;
        endColour = Color.Purple;
    }
}
