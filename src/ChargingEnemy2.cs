/*
 * Runs one enemy's walk, timed shotgun burst and hit reaction, layered on the EffectSprite update,
 * hit and draw calls. Activate must run before each use, because it resets every behaviour field
 * and sets health and the excluded attack modes. OnUpdate moves the enemy through three modes,
 * with shooting first, then spinning, then walking. Walking chases the hero or wanders, and it
 * starts a burst after two seconds. A burst spawns particles and blasts anything within 120 units
 * while the firing frame shows. TakeHit starts a short squash-and-spin whenever a hit deals
 * damage.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class ChargingEnemy2 : EffectSprite
{
    /// <summary>
    /// Particles are added at the enemy's position while the firing frame shows. They are cleared
    /// on Activate and updated on every OnUpdate, even while the enemy is paused or inactive.
    /// </summary>
    XNParticleSystem shotParticles;
    /// <summary>
    /// Counts the particles added in the current burst. Values 0 through 10 each add one, so a
    /// burst holds 11 particles, and the burst ends once this passes 10.
    /// </summary>
    int numShots;
    bool shooting;
    bool spinning;
    /// <summary>
    /// Counts only time spent in the walking branch, so time spent spinning or shooting does not
    /// bring the next burst closer.
    /// </summary>
    TimeSpan shootTimer;
    /// <summary>
    /// Measured in radians and advanced at 30 per second during a spin. The spin ends at 2π, which
    /// takes about 0.21 s.
    /// </summary>
    float spinRotation;
    /// <summary>
    /// Measured in units per millisecond of the frame. For example, a 16 ms frame moves 0.05 × 16 =
    /// 0.8 units along the heading.
    /// </summary>
    float speed;

    SoundEffectInstance spinInstance;
    SoundEffect shootSound;

    /// <summary>
    /// Makes the shotgun sound play once per burst, even though the firing frame lasts for many
    /// updates. It is cleared when the burst ends.
    /// </summary>
    bool shootSoundPlayed;

    public ChargingEnemy2()
    {
        // All four views slice the same ShotGunner sheet into 23×24 frames. Each view names its
        // own animation row.
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Images/Enemies/ShotGunner"), new Vector2(23, 24), "ShotGunnerWarningFront", 0.15f, XNAnimationFrameDirection.Forward));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Images/Enemies/ShotGunner"), new Vector2(23, 24), "ShotGunnerWarningBack", 0.15f, XNAnimationFrameDirection.Forward));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Images/Enemies/ShotGunner"), new Vector2(23, 24), "ShotGunnerWarningSideRight", 0.15f, XNAnimationFrameDirection.Forward));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Images/Enemies/ShotGunner"), new Vector2(23, 24), "ShotGunnerWarningSideLeft", 0.15f, XNAnimationFrameDirection.Forward));
        // The left view is made by flipping the left-side row horizontally when it is drawn.
        GetAnimation(SpriteView.Left).SpriteEffect = SpriteEffects.FlipHorizontally;
        SetView(SpriteView.Down);
        SetAnimation(0);

        Scale = new Vector2(2.5f);

        shotParticles = new BurstParticles(Content.Load<Texture2D>("Images/Effects/ShotParticle"), 10);
        shotParticles.SortLevel = 4;

        // The box is a twentieth of the sprite width on each side and is shifted 25 units down
        // from the position.
        SetCollisionBox(new Vector2(Width / 20f), new Vector2(0f, 25f));

        IsRunning = false;

        shootSound = Content.Load<SoundEffect>("Sounds/enemyShotgun");

        PointDrops = 10;
    }

    public override void Activate(GameplayScreen game, TileSprite tile)
    {
        base.Activate(game, tile);

        Position = tile.Position;
        Health = 24;

        SetGlow(Color.Green, 0.4f, 1.2f, 2f, 5f, true);

        numShots = 0;
        shotParticles.Clear();

        // These four attack types are listed as excluded for this enemy each time it is activated.
        Modes.SetExcluded(new AttackType[]
        {
            AttackType.Marked,
            AttackType.Stunned,
            AttackType.Blasted,
            AttackType.Slowed
        });

        shooting = false;
        spinning = false;
        spinRotation = 0;
        shootTimer = TimeSpan.Zero;
        speed = 0.05f;

        // This restores the normal walking frame rate, in case the last life ended mid-burst with
        // a frame time of 0.3 or 1.
        CurrentAnimation.FrameTime = 0.15f;

        shootSoundPlayed = false;
    }

    public override void OnUpdate(TimeSpan elapsedTime)
    {
        base.OnUpdate(elapsedTime);
        // Behaviour runs only while Kind is Active and IsPaused is not set; particles keep updating
        // either way. Modes take priority in this order: shooting, spinning, walking.
        if (Kind == EffectKind.Active && !IsPaused)
        {
            if (shooting)
            {
                // Frame 1 is the firing frame. Setting FrameTime to 1 holds it for a second, which
                // leaves many updates to add all 11 particles and apply the blast.
                if (AnimationController.FrameIndex == 1)
                {
                    if (!shootSoundPlayed)
                    {
                        XNSound.Play(shootSound, 1f, 0, Position, Owner.GetPlayer().Position);
                        shootSoundPlayed = true;
                    }

                    CurrentAnimation.FrameTime = 1;
                    // The check uses <= 10, so it admits 11 shots (numShots 0 to 10) before the
                    // else-if below can end the burst.
                    if (numShots <= 10)
                    {
                        shotParticles.Add(Position);
                        numShots++;
                    }

                    // The blast check repeats on every update while frame 1 is shown, not once per
                    // burst.
                    ShootUpdate();
                    
                }
                else if (numShots > 10)
                {
                    //reset back to default.
                    shooting = false;
                    CurrentAnimation.FrameTime = 0.15f;
                    shootSoundPlayed = false;
                }
            }
            else if (spinning)
            {
                // The sine makes the vertical scale swing between 2.0 and 3.0 while the width
                // stays at 2.5, which gives the squash.
                Scale = new Vector2(2.5f, 2.5f + 0.5f * (float)Math.Sin(spinRotation));
                spinRotation += (float)elapsedTime.TotalSeconds * 30f;
                // Moving the origin up to 30% of the height changes the point the squash stretches
                // from. The spin's end puts it back at half the texture height.
                CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, Height * 0.3f);

                if (spinRotation >= MathHelper.TwoPi)
                {
                    spinning = false;
                    Scale = new Vector2(2.5f);
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2);
                }
            }
            else
            {
                float distance = Vector2.Distance(Hero.Instance.Position, Position);
                // Within 300 units the enemy heads straight at the hero. Farther away it falls
                // back to Wander.
                if (distance <= 300)
                {
                    Heading = Hero.DirectionToPlayer(Position);
                    Move(Heading * (speed * elapsedTime.Milliseconds));
                }
                else
                {
                    Wander(elapsedTime);
                }

                // While frame 0 shows, the origin drops by 3 pixels, which makes the walk cycle
                // bob.
                if (AnimationController.FrameIndex == 0)
                {
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, (CurrentAnimation.Texture.Height / 2) + 3);
                }
                else
                {
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2);
                }

                shootTimer += elapsedTime;
                // After 2 s of walking, a burst begins. Frame 0 is forced with a 0.3 s frame time,
                // so the firing frame arrives about 0.3 s later.
                if (shootTimer.TotalSeconds >= 2)
                {
                    shooting = true;
                    numShots = 0;
                    shootTimer = TimeSpan.Zero;
                    AnimationController.FrameIndex = 0;
                    CurrentAnimation.FrameTime = 0.3f;
                }
            }
        }
        shotParticles.Update(elapsedTime);
    }

    void ShootUpdate()
    {
        //check collision with player.
        if (Vector2.Distance(Position, Hero.Instance.Position) <= 120)
        {
            // The hero is pushed along the direction from this enemy to the hero.
            Hero.Instance.ActivateModeAt(AttackType.Blasted, XNMath.GetDirection(Position, Hero.Instance.Position));
        }

        //check collisions with enemies.
        for (int i = 0; i < ActiveEffects.Count; i++)
        {
            EffectSprite enemy = ActiveEffects[i];
            if (enemy != this)
            {
                // Only other active effects within 120 units are blasted. The enemy itself is
                // skipped.
                if (enemy.Kind == EffectKind.Active)
                {
                    if (Vector2.Distance(Position, enemy.Position) <= 120)
                    {
                        enemy.ActivateMode(AttackType.Blasted, false);
                    }
                }
            }
        }
    }

    public override DamageResult TakeHit(int damage, Vector2 direction, float knockback)
    {
        // Positive damage starts a spin and halves the knockback speed; other hits keep only a tenth
        // of it.
        if (damage > 0)
        {
            // The spin restarts from zero on every damaging hit, even during a spin already under
            // way.
            spinRotation = 0;
            spinning = true;
            // A random tilt of up to ±0.05 rad is added for the hit.
            Rotation = XNMath.RandomBetween(-0.05f, 0.05f);

            if (GameConfig.ShowEffects)
            {
                SparkEffects.EmitSpark(new Vector2(Position.X, Position.Y + (Height / 3f)), 2f);
            }

            // The returned instance is stored so the next hit can pass it back to PlayIfFinished.
            spinInstance = XNSound.PlayIfFinished(spinInstance, "Sounds/enemySpinning", 1f, 0, Position, Owner.GetPlayer().Position);

            return base.TakeHit(damage, direction, knockback * 0.5f);
        }
        else
        {
            return base.TakeHit(damage, direction, knockback * 0.1f);
        }
    }

    public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
    {
        base.Draw(gameTime, spriteBatch);
        // The particles are drawn after the sprite, so they appear over it.
        shotParticles.Draw(spriteBatch);
    }
}
