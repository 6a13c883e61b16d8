/*
 * A smoke particle system whose particles stay where they are born. Each burst makes one particle
 * of scale 1 to 1.5 that shades from a dark grey-green to lime green over 1.5 to 2.5 s.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class GreenSmokeParticles : XNParticleSystem
{
    public GreenSmokeParticles(Texture2D texture,
                  int maxParticles)
        : base(texture, maxParticles)
    { }

    protected override void InitializeConstants()
    {
        // Zero speed and acceleration leave only rotation and colour to change over the particle's
        // life.
        minInitialSpeed = 0;
        maxInitialSpeed = 0;
        minAcceleration = 0;
        maxAcceleration = 0;
        minLifetime = 1.5f;
        maxLifetime = 2.5f;
        minScale = 1;
        maxScale = 1.5f;
        minNumParticles = 1;
        maxNumParticles = 1;
        minRotationSpeed = -MathHelper.PiOver4;
        maxRotationSpeed = MathHelper.PiOver4;
        startColour = new Color(46, 64, 54);
        endColour = Color.LimeGreen;
    }
}
