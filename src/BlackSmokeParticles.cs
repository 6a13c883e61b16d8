/*
 * A particle system whose black particles neither move nor accelerate. Each burst makes one
 * particle of scale 5 that lasts 1 s and turns at up to a quarter turn per second.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class BlackSmokeParticles : XNParticleSystem
{
    public BlackSmokeParticles(Texture2D texture,
                  int maxParticles)
        : base(texture, maxParticles)
    { }

    protected override void InitializeConstants()
    {
        minInitialSpeed = 0;
        maxInitialSpeed = 0;
        minAcceleration = 0;
        maxAcceleration = 0;
        minLifetime = 1;
        maxLifetime = 1;
        minScale = 5;
        maxScale = 5;
        minNumParticles = 1;
        maxNumParticles = 1;
        minRotationSpeed = -MathHelper.PiOver4;
        maxRotationSpeed = MathHelper.PiOver4;
        // Start and end colours match, so the particle stays black for its whole life.
        startColour = Color.Black;
        endColour = Color.Black;
    }
}
