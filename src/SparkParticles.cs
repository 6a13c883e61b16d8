/*
 * Sets up a particle system whose bursts each emit exactly three small white sparks that live 0.4
 * to 0.6 s. Each particle then gets a strong extra downward pull.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class SparkParticles : XNParticleSystem
{
	public SparkParticles(Texture2D texture, int maxParticles)
		: base(texture, maxParticles)
	{
	}

	protected override void InitializeConstants()
	{
		minAngle = -1f;
		maxAngle = 1f;
		minInitialSpeed = 100f;
		maxInitialSpeed = 200f;
		minAcceleration = 100f;
		maxAcceleration = 100f;
		minLifetime = 0.4f;
		maxLifetime = 0.6f;
		minScale = 0.4f;
		maxScale = 0.5f;
		minNumParticles = 3;
		maxNumParticles = 3;
		minRotationSpeed = 0f;
		maxRotationSpeed = 0f;
		startColour = Color.White;
		endColour = Color.White;
	}

	protected override void InitializeParticle(XNParticle particle, Vector2 where, Color startColour, Color endColour)
	{
		base.InitializeParticle(particle, where, startColour, endColour);
		// Adds 1000 to the Y acceleration left by the base setup. With screen Y pointing down, the
		// sparks arc and fall.
		particle.Acceleration.Y += 1000f;
	}
}
