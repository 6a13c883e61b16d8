/*
 * Configures one to three gray-to-white smoke particles per burst, with zero speed and zero
 * acceleration. The angle range runs from 6.1 to 6.46 radians, about 0.18 either side of 2π.
 */
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public sealed class SmokeParticles : XNParticleSystem
{
    public SmokeParticles(Texture2D texture, int numParticlesToDraw) : base(texture, numParticlesToDraw) { }

    protected override void InitializeConstants()
    {
        minAngle = 6.1f; maxAngle = 6.46f;

        minInitialSpeed = 0; maxInitialSpeed = 0;

        minAcceleration = 0; maxAcceleration = 0;

        minLifetime = 0.2f; maxLifetime = 0.5f;

        minScale = 1; maxScale = 2;

        minNumParticles = 1; maxNumParticles = 3;

        minRotationSpeed = -MathHelper.PiOver4; maxRotationSpeed = MathHelper.PiOver4;

        startColour = Color.Gray;
        endColour = Color.White;
    }

    public override void UpdateParticle(XNParticle particle, float dt)
    {
        base.UpdateParticle(particle, dt);
    }
}
