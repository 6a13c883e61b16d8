/*
 * A particle system preset that emits one stationary particle per burst. Each particle is scaled
 * six times, lives exactly one second, spins at a random rate and shifts from gray to orange.
 * InitializeConstants is overridden to fix these ranges.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class FlameBurst : XNParticleSystem
{
    public FlameBurst(Texture2D texture, int num) : base(texture, num) { }

    protected override void InitializeConstants()
    {
        this.minInitialSpeed = 0.0f;
        this.maxInitialSpeed = 0.0f;
        this.minAcceleration = 0.0f;
        this.maxAcceleration = 0.0f;
        this.minLifetime = 1.0f;
        this.maxLifetime = 1.0f;
        this.minScale = 6.0f;
        this.maxScale = 6.0f;
        this.minNumParticles = 1;
        this.maxNumParticles = 1;
        // Each particle's spin rate is picked between -π/4 and π/4, so particles can turn either
        // way.
        this.minRotationSpeed = -MathHelper.PiOver4;
        this.maxRotationSpeed = MathHelper.PiOver4;
        this.startColour = Color.Gray;
        this.endColour = Color.Orange;
    }
}
