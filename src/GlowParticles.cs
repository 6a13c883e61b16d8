/*
 * Configures one large glow particle per burst, with scale 4 to 12, going from white to orange-red
 * over half a second. No angle range is set here, so direction uses whatever the base holds.
 */
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public sealed class GlowParticles : XNParticleSystem
{
    public GlowParticles(Texture2D texture, int numParticlesToDraw) : base(texture, numParticlesToDraw) { }

    protected override void InitializeConstants()
    {
        minInitialSpeed = 100; maxInitialSpeed = 100;

        minAcceleration = 100; maxAcceleration = 100;

        minLifetime = 0.5f; maxLifetime = 0.5f;

        minScale = 4; maxScale = 12;

        minNumParticles = 1; maxNumParticles = 1;

        minRotationSpeed = -MathHelper.PiOver4; maxRotationSpeed = MathHelper.PiOver4;

        startColour = Color.White;
        endColour = Color.OrangeRed;
    }
}
