/*
 * A burst particle system that throws 50 particles per burst in all directions at speed 500, white
 * shading to purple. It matches LongBurstParticles except that each particle lives only 0.2 s.
 */
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class ShortBurstParticles : XNParticleSystem
{
    public ShortBurstParticles(Texture2D texture,
                         int maxParticles)
        : base(texture, maxParticles)
    { }


    protected override void InitializeConstants()
    {
        minAngle = 0;
        maxAngle = MathHelper.TwoPi;
        minInitialSpeed = 500;
        maxInitialSpeed = 500;
        minAcceleration = 200;
        maxAcceleration = 200;
        minLifetime = .2f;
        maxLifetime = .2f;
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
