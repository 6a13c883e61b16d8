/*
 * Configures one flare particle per burst, aimed within 0.2 radians either side of angle zero,
 * with a scale range of 2 to 8, turning from white to orange-red. Its rotation speed range is
 * positive only.
 */
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public sealed class FlareParticles : XNParticleSystem
{
    public FlareParticles(Texture2D texture, int numParticlesToDraw) : base(texture, numParticlesToDraw) { }

    protected override void InitializeConstants()
    {
        minAngle = -0.2f; maxAngle = 0.2f;

        minInitialSpeed = 100; maxInitialSpeed = 200;

        minAcceleration = 100; maxAcceleration = 200;

        minLifetime = 0.5f; maxLifetime = 0.8f;

        minScale = 2; maxScale = 8;

        minNumParticles = 1; maxNumParticles = 1;

        minRotationSpeed = 0.5f; maxRotationSpeed = 1;

        startColour = Color.White;
        endColour = Color.OrangeRed;
    }
}
