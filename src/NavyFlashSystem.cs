/*
 * Particle settings for a single still flash: one particle at four times scale that stays put for
 * half a second. It spins at a random rate of up to π/4 radians a second either way while its
 * colour shifts from navy to white.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class NavyFlashSystem : XNParticleSystem
{
    public NavyFlashSystem(Texture2D texture, int numParticlesToStore)
        : base(texture, numParticlesToStore)
    {

    }

    protected override void InitializeConstants()
    {
        minInitialSpeed = 0;
        maxInitialSpeed = 0;
        minAcceleration = 0;
        maxAcceleration = 0;
        minLifetime = 0.5f;
        maxLifetime = 0.5f;
        minScale = 4;
        maxScale = 4;
        minNumParticles = 1;
        maxNumParticles = 1;
        minRotationSpeed = -MathHelper.PiOver4;
        maxRotationSpeed = MathHelper.PiOver4;

        startColour = Color.Navy;
        endColour = Color.White;
    }
}
