using System;
using Microsoft.Xna.Framework;

/// <summary>
/// The container's frame: its particles, catching fire from sparks, burning down, and the fire
/// kind's fuse.
/// </summary>
public sealed partial class ExplosiveContainer
{
    /// <summary>
    /// Particles run in every state, so a break plays out after the container is gone.
    /// </summary>
    public void Update(TimeSpan elapsed)
    {
        flameParticles.Update(elapsed);
        debrisSpray.Update(elapsed);
        explosionParticles.Update(elapsed);

        if (State != ContainerState.NOT_DESTROYED)
        {
            return;
        }

        CheckIntersection();

        if (isBurning)
        {
            // A burning container flames for burnTimer, then breaks: TakeHit left it one health.
            flameParticles.Add(base.Position);
            burnTimer -= elapsed;
            if (burnTimer <= TimeSpan.Zero)
            {
                TakeHit(health, Vector2.Zero, false);
            }
        }

        if (isArmed)
        {
            // The fuse waits out its random delay, then the explosive fades in over three
            // seconds and goes off, and the fuse starts again.
            if (fuseDelay > TimeSpan.Zero)
            {
                fuseDelay -= elapsed;
                return;
            }
            fuseTimer += elapsed;
            fuseProgress = MathHelper.Min((float)fuseTimer.TotalSeconds / 3f, 1f);
            explosive.Colour = Color.White * fuseProgress;
            if (fuseProgress >= 1f)
            {
                CheckExplode();
                fuseTimer = TimeSpan.Zero;
                fuseProgress = 0;
                explosive.Colour = Color.Transparent;
            }
        }
    }
}
