using System;
using Microsoft.Xna.Framework;
using Core;

/// <summary>
/// The hero's part of a floor: being placed on it, and the timers, shots and reach that run every
/// frame besides the input in HandleInput.
/// </summary>
public sealed partial class Hero
{
    /// <summary>
    /// Puts the hero on a floor's start tile. On the first floor the two weapons lie beside him,
    /// to be picked up.
    /// </summary>
    public void EnterFloor(GameplayScreen screen, TileSprite tile, bool dropWeapons)
    {
        this.screen = screen;
        CurrentTile = tile;
        Position = tile.Position;
        knockback = 0f;
        projectiles.Clear();
        // The first aim on a floor puts the reticle in front of the hero again.
        reticleNeedsReset = true;
        if (dropWeapons)
        {
            leftWeapon.Launch(tile.Position + new Vector2(-60f, 60f), 0f, 0f, screen, tile);
            rightWeapon.Launch(tile.Position + new Vector2(60f, 60f), 0f, 0f, screen, tile);
        }
    }

    /// <summary>
    /// Runs the hero's timers, picks up a weapon within reach, moves the shots and lets them hit,
    /// and notes what is near enough to use.
    /// </summary>
    public void Update(TimeSpan elapsed)
    {
        // HandleInput scales movement by this frame's time.
        frameTime = elapsed;

        if (!canShoot)
        {
            shotCooldown -= elapsed;
            if (shotCooldown <= TimeSpan.Zero)
            {
                canShoot = true;
            }
        }

        if (isInvulnerable)
        {
            // The body blinks every tenth of a second until the two seconds are up.
            invulnerableTime -= elapsed;
            flashTime += elapsed;
            if (flashTime.TotalSeconds >= 0.1)
            {
                isFlashing = !isFlashing;
                flashTime = TimeSpan.Zero;
            }
            if (invulnerableTime <= TimeSpan.Zero)
            {
                isInvulnerable = false;
                isFlashing = false;
            }
        }

        // A knock holds the facing until it wears off.
        knockback = MathHelper.Max(knockback - (float)elapsed.TotalSeconds * 2f, 0f);

        if (IsSpeedBoosted)
        {
            speedBoostTime -= elapsed;
            if (speedBoostTime <= TimeSpan.Zero)
            {
                speedBoostTime = TimeSpan.Zero;
                IsSpeedBoosted = false;
            }
        }
        if (IsTimeWarped)
        {
            timeWarpTime -= elapsed;
            if (timeWarpTime <= TimeSpan.Zero)
            {
                timeWarpTime = TimeSpan.Zero;
                IsTimeWarped = false;
            }
        }

        // Stuns and slows wear off on their timers, and the status mode with them; a stun that
        // came from a mark ends the mark too. The mark counts how long it has been carried.
        if (isStunned)
        {
            stunTime -= elapsed;
            if (stunTime <= TimeSpan.Zero)
            {
                isStunned = false;
                if (Modes.Current == AttackType.Stunned || Modes.Current == AttackType.Marked)
                {
                    Modes.Current = AttackType.None;
                }
            }
        }
        if (Modes.Current == AttackType.Slowed)
        {
            slowTime -= elapsed;
            if (slowTime <= TimeSpan.Zero)
            {
                Modes.Current = AttackType.None;
            }
        }
        if (Modes.Current == AttackType.Blasted)
        {
            blastTime -= elapsed;
            if (blastTime <= TimeSpan.Zero)
            {
                Modes.Current = AttackType.None;
            }
        }
        if (isMarked)
        {
            markedTime += elapsed;
        }

        if (isSwinging)
        {
            // The swing strikes once, as it starts, what stands in the aura ahead of the hero.
            if (swingActive)
            {
                swingActive = false;
                Strike(GetAuraCircle(), XNMath.DirectionFromAngle(GetFacingAngle()));
            }
            // It lasts as long as the throwing animation, the one that does not loop.
            if (AnimationController.IsFinished)
            {
                isSwinging = false;
                PlayAnimation(LeftActive ? AnimationKind.Carrying : AnimationKind.Empty);
            }
        }

        // The dash strike: HandleInput carries the hero along his facing at dashSpeed, which
        // slows every frame, and each enemy his aura meets is struck once. It ends, and the dash
        // with it, when its time is up or it has slowed to a stop.
        if (ShotController.showWeapon)
        {
            dashStrikeTime -= elapsed;
            dashSpeed *= 0.9f;
            Circle aura = GetAuraCircle();
            foreach (EffectSprite effect in EffectSprite.ActiveEffects.ToArray())
            {
                if (effect.Kind == EffectSprite.EffectKind.Active && !struckEffects.Contains(effect) && XNMath.CirclesIntersect(effect.BoundingCircle(), aura))
                {
                    struckEffects.Add(effect);
                    effect.TakeHit(swingDamage, facing, knockbackStrength);
                }
            }
            if (dashStrikeTime <= TimeSpan.Zero || dashSpeed < 1f)
            {
                ShotController.showWeapon = false;
                ShotController.SetAlternate(false);
                EndDash();
            }
        }

        // A dropped weapon flies off first and can be grabbed again once it lies still.
        leftWeapon.Update(elapsed);
        rightWeapon.Update(elapsed);

        if (State == PlayerState.Alive)
        {
            Circle grab = GetGrabCircle();
            if (leftWeapon.isVisible && !leftWeapon.isLaunched && XNMath.CirclesIntersect(grab, leftWeapon.BoundingCircle()))
            {
                GrabLeft();
            }
            if (rightWeapon.isVisible && !rightWeapon.isLaunched && XNMath.CirclesIntersect(grab, rightWeapon.BoundingCircle()))
            {
                GrabRight();
            }

            nearChest = screen.chestSprite.Anchor != null && screen.chestSprite.State == ChestSprite.ChestState.Closed && XNMath.CirclesIntersect(grab, screen.chestSprite.BoundingCircle());
            nearShop = screen.hasToken && screen.token.IsReady && XNMath.CirclesIntersect(grab, screen.token.BoundingCircle());
            // The last boss, while still passive, can be talked to.
            nearNpc = screen.damageType == GameplayScreen.DamageType.FinalBossBattle && screen.boss.isPassive && !screen.boss.IsReady && XNMath.CirclesIntersect(grab, screen.boss.BoundingCircle());
            nearSwitch = screen.stackSprite.Target != null && !screen.stackSprite.IsCommitted && XNMath.CirclesIntersect(grab, screen.stackSprite.BoundingCircle());
        }

        UpdateShots(elapsed);

        redSparks.Update(elapsed);
        longBurst.Update(elapsed);
        shortBurst.Update(elapsed);
        smoke.Update(elapsed);
        embers.Update(elapsed);
        glow.Update(elapsed);
        fountainSparks.Update(elapsed);
        fadeParticles.Update(elapsed);
        redExplosion.Update(elapsed);
        sparkles.Update(elapsed);
        dustPuffs.Update(elapsed);
    }

    /// <summary>
    /// The swing's blow: every enemy, container, light and the chest within the circle is hit
    /// with the swing's damage, away from the hero.
    /// </summary>
    private void Strike(Circle reach, Vector2 direction)
    {
        foreach (EffectSprite effect in EffectSprite.ActiveEffects.ToArray())
        {
            if (effect.Kind == EffectSprite.EffectKind.Active && XNMath.CirclesIntersect(effect.BoundingCircle(), reach))
            {
                effect.TakeHit(swingDamage, direction, knockbackStrength);
            }
        }
        foreach (XNPool<ExplosiveContainer>.Node node in screen.explosiveContainers.ActiveNodes)
        {
            if (node.Item.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(node.Item.BoundingCircle(), reach))
            {
                node.Item.TakeHit(swingDamage, direction, false);
            }
        }
        foreach (XNPool<LightSprite>.Node node in screen.lights.ActiveNodes)
        {
            if (node.Item.State != LightState.NONE && !node.Item.HasFlashed && XNMath.CirclesIntersect(node.Item.GetBounds(), reach))
            {
                node.Item.TakeDamage(swingDamage, direction);
            }
        }
        if (screen.hasChest && screen.chest.State == Chest.ChestState.Initalise && XNMath.CirclesIntersect(screen.chest.BoundingCircle(), reach))
        {
            screen.chest.Hit(swingDamage, direction);
        }
    }

    /// <summary>
    /// Moves every shot. A shot stops at the first enemy, container, light or chest it meets; a
    /// wall is handled by the shot itself. Stopped and landed shots go back to the pool.
    /// </summary>
    private void UpdateShots(TimeSpan elapsed)
    {
        foreach (XNPool<Projectile>.Node node in projectiles.ActiveNodes)
        {
            Projectile shot = node.Item;
            shot.Update(elapsed);

            if (shot.Phase == Projectile.BallPhase.Moving)
            {
                Circle circle = shot.BoundingCircle();
                for (int i = 0; i < EffectSprite.ActiveEffects.Count && shot.Phase == Projectile.BallPhase.Moving; i++)
                {
                    EffectSprite effect = EffectSprite.ActiveEffects[i];
                    if (effect.Kind == EffectSprite.EffectKind.Active && XNMath.CirclesIntersect(effect.BoundingCircle(), circle))
                    {
                        effect.TakeHit(shot.Damage, shot.Velocity, 5f);
                        shot.Phase = Projectile.BallPhase.Dead;
                    }
                }
                foreach (XNPool<ExplosiveContainer>.Node containerNode in screen.explosiveContainers.ActiveNodes)
                {
                    ExplosiveContainer container = containerNode.Item;
                    if (shot.Phase == Projectile.BallPhase.Moving && container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(container.BoundingCircle(), circle))
                    {
                        container.TakeHit(shot.Damage, shot.Velocity, false);
                        shot.Phase = Projectile.BallPhase.Dead;
                    }
                }
                foreach (XNPool<LightSprite>.Node lightNode in screen.lights.ActiveNodes)
                {
                    LightSprite light = lightNode.Item;
                    if (shot.Phase == Projectile.BallPhase.Moving && light.State != LightState.NONE && !light.HasFlashed && XNMath.CirclesIntersect(light.GetBounds(), circle))
                    {
                        light.TakeDamage(shot.Damage, shot.Velocity);
                        shot.Phase = Projectile.BallPhase.Dead;
                    }
                }
                if (shot.Phase == Projectile.BallPhase.Moving && screen.hasChest && screen.chest.State == Chest.ChestState.Initalise && XNMath.CirclesIntersect(screen.chest.BoundingCircle(), circle))
                {
                    screen.chest.Hit(shot.Damage, shot.Velocity);
                    shot.Phase = Projectile.BallPhase.Dead;
                }
            }

            if (shot.Phase != Projectile.BallPhase.Moving)
            {
                projectiles.FlagForReturn(node);
            }
        }
        projectiles.ReturnAllFlagged();
    }
}
