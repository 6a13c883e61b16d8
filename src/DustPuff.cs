/*
 * Six particle presets built on XNParticleSystem. Each one overrides InitializeConstants to fix
 * the base system's ranges for speed, acceleration, lifetime, scale, particle count, rotation
 * speed and colours; wherever a min equals its max, that value is fixed. BloodSpray and Shrapnel
 * also add 1000 to each new particle's Y acceleration after the base has set it up, which in XNA's
 * screen coordinates pulls them downward. Glint grows each particle's scale as it updates. Every
 * class passes its texture and particle count straight to the base constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class DustPuff : XNParticleSystem
{
    public DustPuff(Texture2D texture, int nParticles)
        : base(texture, nParticles)
    {
    }
    protected override void InitializeConstants()
    {
        // Speed and acceleration are pinned to 100; particles last 0.15 to 0.3 s and go from black
        // to white.
        this.minInitialSpeed = 100f;
        this.maxInitialSpeed = 100f;
        this.minAcceleration = 100f;
        this.maxAcceleration = 100f;
        this.minLifetime = 0.15f;
        this.maxLifetime = 0.3f;
        this.minScale = 0.25f;
        this.maxScale = 1.0f;
        this.minNumParticles = 1;
        this.maxNumParticles = 1;
        this.minRotationSpeed = -MathHelper.PiOver4;
        this.maxRotationSpeed = MathHelper.PiOver4;
        this.startColour = Color.Black;
        this.endColour = Color.White;
    }
}
public sealed class SteamCloud : XNParticleSystem
{
    public SteamCloud(Texture2D texture, int nParticles)
        : base(texture, nParticles)
    {
    }
    protected override void InitializeConstants()
    {
        // With zero speed and zero acceleration, the cloud gets no motion from these ranges; each
        // particle lasts exactly 1 s and scales between 1 and 2.
        this.minInitialSpeed = 0f;
        this.maxInitialSpeed = 0f;
        this.minAcceleration = 0f;
        this.maxAcceleration = 0f;
        this.minLifetime = 1f;
        this.maxLifetime = 1f;
        this.minScale = 1.0f;
        this.maxScale = 2.0f;
        this.minNumParticles = 1;
        this.maxNumParticles = 1;
        this.minRotationSpeed = -MathHelper.PiOver4;
        this.maxRotationSpeed = MathHelper.PiOver4;
        this.startColour = Color.Black;
        this.endColour = Color.White;
    }
}
public sealed class BloodSpray : XNParticleSystem
{
    public BloodSpray(Texture2D texture, int nParticles) : base(texture, nParticles)
    {
    }
    protected override void InitializeConstants()
    {
        // The emission angle covers the whole circle, and five particles come out per emission at
        // speeds from 10 to 300.
        this.minAngle = 0f;
        this.maxAngle = MathHelper.TwoPi;
        this.minInitialSpeed = 10f;
        this.maxInitialSpeed = 300.0f;
        this.minAcceleration = 100.0f;
        this.maxAcceleration = 100.0f;
        this.minLifetime = 0.4f;
        this.maxLifetime = 0.8f;
        this.minScale = 0.4f;
        this.maxScale = 1.2f;
        this.minNumParticles = 5;
        this.maxNumParticles = 5;
        this.minRotationSpeed = 0.0f;
        this.maxRotationSpeed = 0.0f;
        this.startColour = Color.Red;
        this.endColour = Color.Red;
    }
    protected override void InitializeParticle(XNParticle particle, Vector2 position, Color startColour, Color endColour)
    {
        base.InitializeParticle(particle, position, startColour, endColour);
        // This runs after base initialisation, so the 1000 adds to whatever acceleration the base
        // chose instead of being overwritten by it.
        particle.Acceleration.Y += 1000;
    }
}
public sealed class Glint : XNParticleSystem
{
    public Glint(Texture2D texture, int nParticles) : base(texture, nParticles)
    {
    }
    protected override void InitializeConstants()
    {
        this.minAngle = 6.1f;
        this.maxAngle = 6.46f;
        this.minInitialSpeed = 0f;
        this.maxInitialSpeed = 0f;
        this.minAcceleration = 0f;
        this.maxAcceleration = 0f;
        this.minLifetime = 1f;
        this.maxLifetime = 1f;
        this.minScale = 1f;
        this.maxScale = 3f;
        this.minNumParticles = 1;
        this.maxNumParticles = 1;
        this.minRotationSpeed = -MathHelper.PiOver4;
        this.maxRotationSpeed = MathHelper.PiOver4;
        this.startColour = Color.White;
        this.endColour = Color.White;
    }
    public override void UpdateParticle(XNParticle particle, float deltaT)
    {
        // Scale grows by 5 per second before the base update, so across the 1 s lifetime a
        // particle that starts at scale 1 ends near 6.
        particle.Scale += deltaT * 5f;
        base.UpdateParticle(particle, deltaT);
    }
}
public sealed class Shrapnel : XNParticleSystem
{
    public Shrapnel(Texture2D texture, int nParticles) : base(texture, nParticles)
    {
    }
    protected override void InitializeConstants()
    {
        // The angle range is 2π ± 0.5, which is a one-radian spread around angle 0.
        this.minAngle = MathHelper.TwoPi - 0.5f;
        this.maxAngle = MathHelper.TwoPi + 0.5f;
        this.minInitialSpeed = 200f;
        this.maxInitialSpeed = 600.0f;
        this.minAcceleration = 100.0f;
        this.maxAcceleration = 100.0f;
        this.minLifetime = 0.2f;
        this.maxLifetime = 0.4f;
        this.minScale = 0.5f;
        this.maxScale = 1.5f;
        this.minNumParticles = 5;
        this.maxNumParticles = 5;
        // Rotation speed runs from -50 to 50, far wider than the ±π/4 used by the other presets.
        this.minRotationSpeed = -50;
        this.maxRotationSpeed = 50;
        this.startColour = Color.Red;
        this.endColour = Color.Red;
    }
    protected override void InitializeParticle(XNParticle particle, Vector2 position, Color startColour, Color endColour)
    {
        base.InitializeParticle(particle, position, startColour, endColour);
        particle.Acceleration.Y += 1000;
    }
}
public sealed class MuzzleFlash : XNParticleSystem
{
    public MuzzleFlash(Texture2D texture, int nParticles) : base(texture, nParticles)
    {
    }
    protected override void InitializeConstants()
    {
        // A single particle per emission, at scale 2 to 4, going from yellow to yellow-green over
        // 0.3 to 0.5 s.
        this.minInitialSpeed = 100f;
        this.maxInitialSpeed = 100f;
        this.minAcceleration = 100f;
        this.maxAcceleration = 100f;
        this.minLifetime = 0.3f;
        this.maxLifetime = 0.5f;
        this.minScale = 2f;
        this.maxScale = 4f;
        this.minNumParticles = 1;
        this.maxNumParticles = 1;
        this.minRotationSpeed = -MathHelper.PiOver4;
        this.maxRotationSpeed = MathHelper.PiOver4;
        this.startColour = Color.Yellow;
        this.endColour = Color.YellowGreen;
    }
}
