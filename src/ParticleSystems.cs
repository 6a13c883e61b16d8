using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;
using System;

// ------------------------------------------------------------------------------------------------
// Radial Burst Particle System
// ------------------------------------------------------------------------------------------------

/// <summary>
/// A particle system which emits dark red particles in all directions that turn red over time.
/// </summary>

#region RadialBurstSystem

public sealed class RadialBurstSystem : XNParticleSystem
{
    #region Construction

    /// <summary>
    /// The default constructor.
    /// </summary>
    public RadialBurstSystem(Texture2D texture, int initialBufferSize) :
        base(texture, initialBufferSize)
    {

    }

    #endregion

    #region Constants Initialization

    protected override void InitializeConstants()
    {
        // 0 to 2π is a full circle in radians, so particles can leave in any direction.
        minAngle = 0.0f;
        maxAngle = ((float)Math.PI) * 2.0f;

        minInitialSpeed = 100.0f;
        maxInitialSpeed = 300.0f;

        minAcceleration = 100.0f;
        // Min and max are equal, so every particle gets the same acceleration of 100.
        maxAcceleration = 100.0f;

        minLifetime = 1.0f;
        maxLifetime = 2.0f;

        minScale = 1.0f;
        maxScale = 4.0f;

        minNumParticles = 1;
        maxNumParticles = 3;

        minRotationSpeed = -50.0f;
        maxRotationSpeed = 50.0f;

        // Colour components run 0–255, so a red of 100 gives a dark red that ends at full
        // Color.Red.
        startColour = new Color(100, 0, 0);
        endColour = Color.Red;
    }

    #endregion
}

#endregion

// ------------------------------------------------------------------------------------------------
// Purple Flash Particle System
// ------------------------------------------------------------------------------------------------

/// <summary>
/// A particle system which emits single particles fading from purple to blue.
/// </summary>

#region PurpleFlashSystem

public sealed class PurpleFlashSystem : XNParticleSystem
{
    #region Construction

    /// <summary>
    /// The default constructor.
    /// </summary>
    public PurpleFlashSystem(Texture2D texture, int initialBufferSize) :
        base(texture, initialBufferSize)
    {

    }

    #endregion

    #region Constants Initialization

    /// <summary>
    /// No angle range is set here, so direction comes from whatever minAngle and maxAngle hold in
    /// the base class.
    /// </summary>
    protected override void InitializeConstants()
    {

        minInitialSpeed = 100.0f; // set the speed to a constant
        maxInitialSpeed = 100.0f;

        minAcceleration = 100.0f; // apply these values to make the particles accelerate at a constant rate
        maxAcceleration = 100.0f;

        // Lifetimes of 0.3–0.5 are the shortest of these systems, so each flash is brief.
        minLifetime = 0.3f;
        maxLifetime = 0.5f;

        minScale = 2.0f;
        maxScale = 4.0f;

        minNumParticles = 1; // emit 1 particle
        maxNumParticles = 1;

        minRotationSpeed = -((float)Math.PI / 4); // a very slow rotation speed
        maxRotationSpeed = ((float)Math.PI / 4);

        startColour = Color.Purple;
        endColour = Color.Blue;
    }

    #endregion
}

#endregion

public sealed class FallingEmberSystem : XNParticleSystem {

    #region Construction

    /// <summary>
    /// The default constructor.
    /// </summary>
    public FallingEmberSystem(Texture2D texture, int initialBufferSize) :
        base(texture, initialBufferSize)
    {

    }

    #endregion

    #region Constants Initialization

    protected override void InitializeConstants()
    {
        // Particles move in all directions.
        minAngle = 0.0f;
		maxAngle = ((float)Math.PI) * 2.0f;

        minInitialSpeed = 100.0f;
        maxInitialSpeed = 300.0f;
		
		// InitializeParticle later adds 1000 on Y, more than twice the largest value here (400).
		minAcceleration = 200.0f;
        maxAcceleration = 400.0f;

		minLifetime = 0.4f;
        maxLifetime = 0.8f;
		
		// Each particle has a random scale of 0.2 to 0.8
		minScale = 0.2f;
        maxScale = 0.8f;

        minNumParticles = 5;
        maxNumParticles = 5;

        minRotationSpeed = -((float)Math.PI / 4);
        maxRotationSpeed = ((float)Math.PI / 4);
		
        // Set color to Red
		startColour = Color.Red;
		// Start and end are the same, so any blend between them stays red.
		endColour = Color.Red;
    }

    /// <summary>
    /// The base call has to come first, so the pull on Y is added to the particle it sets up rather
    /// than being overwritten by it.
    /// </summary>
    protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColor, Color endColor) {
        // Allow this class to use default InitializeParticle instructions, with one exception
        base.InitializeParticle(p, where, startColor, endColor);
        
        // Add a constant downward pull to the acceleration
		p.Acceleration.Y += 1000.0f;
	}
    
    #endregion
}

public sealed class SinkingEmberSystem : XNParticleSystem {

    #region Construction

    /// <summary>
    /// The default constructor.
    /// </summary>
    public SinkingEmberSystem(Texture2D texture, int initialBufferSize) :
        base(texture, initialBufferSize)
    {

    }

    #endregion

    #region Constants Initialization

    protected override void InitializeConstants()
    {
        // Particles move in all directions
        minAngle = 0.0f;
		maxAngle = ((float)Math.PI) * 2.0f;

        // Starting speeds of 50–100 are half the falling embers' 100–300.
        minInitialSpeed = 50.0f;
        maxInitialSpeed = 100.0f;
		
		// Fixed at 500, half the extra 1000 that InitializeParticle adds on Y.
		minAcceleration = 500.0f;
        maxAcceleration = 500.0f;

		minLifetime = 0.4f;
        maxLifetime = 0.8f;
		
		minScale = 0.4f;
        maxScale = 1.2f;

        minNumParticles = 5;
        maxNumParticles = 5;

        // Both are zero, so these particles never spin.
        minRotationSpeed = 0;
		maxRotationSpeed = 0;
		
        // Set color to Red
		startColour = Color.Red;
		endColour = Color.Red;
    }
      
    /// <summary>
    /// Same order as FallingEmberSystem: base set-up first, then the extra pull on Y.
    /// </summary>
    protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColor, Color endColor) {
		base.InitializeParticle(p, where, startColor, endColor);
		
		p.Acceleration.Y += 1000.0f; // Add a constant downward pull to the acceleration
	}
    
    #endregion
}
