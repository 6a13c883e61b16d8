/*
 * Runs a caster enemy that stays idle, with its animation clock held, until a damaging hit or the
 * hero standing on its tile starts a wind-up. Update is a small state machine over armUp
 * (wind-up), summonGo (cast loop) and setUp (pause after a pulse), and goTime serves as the timer
 * for both the wind-up and the pause. While casting, it chases the hero inside 300 units or
 * wanders, and it counts finished cast animations; the fifth emits particles and sets fired, which
 * slows the hero and hits nearby effects. TakeHit keeps knockback only once casting has begun.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Core;
#endregion
/// <summary>
/// Caster enemy. A damaging hit, or the CurrentTile check below, arms it. After a 0.5 s wind-up it
/// switches to the cast animation, and every fifth completed cast fires a pulse that reaches 200
/// units.
/// </summary>
public sealed class ChargingEnemy : EffectSprite {
    /// <summary>
    /// Chase step per millisecond of frame time; Activate sets it to 0.1.
    /// </summary>
    float speed;
    Vector2 beaconDirection;
    /// <summary>
    /// Pulse particles. Update advances them and Draw draws them on every call, even when the enemy
    /// is not Active.
    /// </summary>
    XNParticleSystem ps;
    /// <summary>
    /// Finished cast animations since the last pulse; it counts up to 5, and the pulse puts it back
    /// to 0.
    /// </summary>
    int summonCount;
    /// <summary>
    /// Latch so that one finished animation is counted once. It is set when the finish is counted
    /// and cleared on the first frame the animation runs again.
    /// </summary>
    bool summonAppeared;
    /// <summary>
    /// True from the frame the pulse fires until the cast animation is no longer finished; it is
    /// public so other code can read it.
    /// </summary>
    public bool fired;
    bool summonGo;
    /// <summary>
    /// Shared timer. It counts the 0.5 s wind-up while armUp is set, then the 0.75 s pause while
    /// setUp is set; each use zeroes it when done.
    /// </summary>
    TimeSpan goTime;
    /// <summary>
    /// Set by a pulse; while true the enemy holds still instead of chasing or wandering.
    /// </summary>
    bool setUp;
    /// <summary>
    /// Set by a damaging hit or by the tile check; cleared when the wind-up hands over to summonGo.
    /// </summary>
    bool armUp;
    SoundEffectInstance summonCastInstance;
    SoundEffect castInital;
    SoundEffect beaconApear;
    /// <summary>
    /// Registers two animations per view in order, read back as index 0 (32x30 frames, 0.05 s) and
    /// index 1 (32x36 frames, 0.1 s); the cast uses index 1. Each Left view is flipped
    /// horizontally.
    /// </summary>
    public ChargingEnemy() {
        this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835507)), new Vector2(32, 30), StringResolver.ResolveString(-387835424), 0.05f, XNAnimationFrameDirection.Forward));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835507)), new Vector2(32, 30), StringResolver.ResolveString(-387835399), 0.05f, XNAnimationFrameDirection.Forward));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835507)), new Vector2(32, 30), StringResolver.ResolveString(-387835402), 0.05f, XNAnimationFrameDirection.Forward));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835507)), new Vector2(32, 30), StringResolver.ResolveString(-387835441), 0.05f, XNAnimationFrameDirection.Forward));
        this.GetAnimation(XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
        this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835452)), new Vector2(32, 36), StringResolver.ResolveString(-387826395), 0.1f, XNAnimationFrameDirection.Forward));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835452)), new Vector2(32, 36), StringResolver.ResolveString(-387826371), 0.1f, XNAnimationFrameDirection.Forward));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835452)), new Vector2(32, 36), StringResolver.ResolveString(-387826379), 0.1f, XNAnimationFrameDirection.Forward));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new Core.XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387835452)), new Vector2(32, 36), StringResolver.ResolveString(-387826419), 0.1f, XNAnimationFrameDirection.Forward));
        this.GetAnimation(XN4DirectionSprite.SpriteView.Left, 1).SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
        this.SetView(XN4DirectionSprite.SpriteView.Up);
        this.SetAnimation(0);
        ps = new LongBurstParticles(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 5);
        ps.SortLevel = 6;
        castInital = EffectSprite.Content.Load<SoundEffect>(StringResolver.ResolveString(-387835359));
        beaconApear = EffectSprite.Content.Load<SoundEffect>(StringResolver.ResolveString(-387827007));
        PointDrops = 5;
    }
    /// <summary>
    /// Resets every flag, counter and timer so that a reused instance starts idle, with 12 health
    /// and scale 2; the collision box width is Width / 20.
    /// </summary>
    public override void Activate(GameplayScreen screen, TileSprite tile) {
        base.Activate(screen, tile);
        SetAnimation(0);
        this.Scale = new Vector2(2f);
        speed = 0.1f;
        Health = 12;
        Play(true);
        SetGlow(Microsoft.Xna.Framework.Color.Purple, 0.4f, 1.2f, 2f, 5, false);
        summonCount = 0;
        summonAppeared = false;
        fired = false;
        Modes.SetExcluded(new AttackType[] { AttackType.None, AttackType.Stunned, AttackType.Marked, AttackType.Slowed });
        setUp = false;
        goTime = TimeSpan.Zero;
        summonGo = false;
        armUp = false;
        this.SetCollisionBox(new Vector2(Width / 20f), new Vector2(0, Height / 2f));
    }
    public override void Update(TimeSpan time) {
        base.Update(time);
        // All behaviour runs only while Active and not paused. ps.Update at the end runs regardless,
        // so particles already emitted keep animating after this branch stops.
        if(Kind == EffectKind.Active && !IsPaused) {
            // Wind-up: once 0.5 s have built up, switch to the cast animation and hand over to the
            // summonGo branch. goTime is zeroed here so that the later pause counts from zero.
            if(armUp) {
                goTime += time;
                if(goTime.TotalSeconds >= 0.5) {
                    this.SetAnimation(1);
                    summonGo = true;
                    armUp = false;
                    goTime = TimeSpan.Zero;
                }
            } else if(summonGo) {
                // Counts cast loops. Example: finishes one to four only raise summonCount; the
                // fifth fires the pulse, resets the count to 0 and starts the setUp pause.
                if(AnimationController.IsFinished) {
                    if(!summonAppeared) {
                        summonCount++;
                        if(summonCount == 5) {
                            ps.Add(Position);
                            fired = true;
                            summonCount = 0;
                            setUp = true;
                            XNSound.Play(beaconApear, 1f, 0, Position, Owner.GetPlayer().Position);
                        }
                        summonAppeared = true;
                    }
                } else {
                    // The animation is running again, so the latch re-arms and fired ends. fired
                    // therefore stays true on every frame that the animation sits finished.
                    summonAppeared = false;
                    fired = false;
                }
                // The chase or wander runs every casting frame except during the post-pulse pause.
                if(!setUp) {
                    if(Microsoft.Xna.Framework.Vector2.Distance(Hero.Instance.Position, Position) <= 300) {
                        beaconDirection = Hero.DirectionToPlayer(this.Position);
                        // Step is speed times the frame's milliseconds, e.g. 0.1 * 16 ms =
                        // 1.6 units. TimeSpan.Milliseconds is only the 0-999 component, so frames
                        // of a second or more do not scale the step up.
                        this.Move(beaconDirection * (speed * time.Milliseconds));
                    } else Wander(time);
                } else {
                    // After more than 0.75 s of pause, movement resumes on the next frame and
                    // goTime is zeroed again.
                    goTime += time;
                    if(goTime.TotalSeconds > 0.75) {
                        goTime = TimeSpan.Zero;
                        setUp = false;
                    }
                }
                // Applied on each frame that fired is true. The hero within 200 units gets Slowed
                // mode, with the direction from XNMath.GetDirection(Position, hero); every other
                // Active effect within 200 takes a 0-damage hit with knockback 5; and the player's
                // controller vibrates for 50 ms.
                if(fired) {
                    if(Microsoft.Xna.Framework.Vector2.Distance(Position, Hero.Instance.Position) <= 200) {
                        Hero.Instance.ActivateModeAt(AttackType.Slowed, XNMath.GetDirection(Position, Hero.Instance.Position));
                    }
                    for(int i = 0; i < EffectSprite.ActiveEffects.Count; i++) {
                        EffectSprite e = EffectSprite.ActiveEffects[i];
                        if(e != this && e.Kind == EffectKind.Active && Microsoft.Xna.Framework.Vector2.Distance(Position, e.Position) <= 200) {
                            e.TakeHit(0, XNMath.GetDirection(Position, e.Position), 5);
                        }
                    }

                    GameScreen.Instance.Vibrate(Hero.Instance.Player, 5f, TimeSpan.FromMilliseconds(50));
                }
            } else if(Hero.Instance.CurrentTile == Tile) {
                armUp = true;
                XNSound.Play(castInital, 1, 0, Position, Owner.GetPlayer().Position);
            }
        }
        ps.Update(time);
    }
    /// <summary>
    /// A damaging hit plays the hurt sound through PlayIfFinished, which stores the returned
    /// instance for the next call. Before casting starts, a damaging hit also arms the wind-up and
    /// is passed on with zero knockback, so the enemy is not pushed while idle or arming. Once
    /// summonGo is set, hits pass through unchanged.
    /// </summary>
    public override DamageResult TakeHit(int damage, Vector2 direction, float knockback) {
        if(damage > 0) {
            summonCastInstance = XNSound.PlayIfFinished(summonCastInstance, StringResolver.ResolveString(-387827943), 1, -1, Position, Owner.GetPlayer().Position);
        }
        if(summonGo) return base.TakeHit(damage, direction, knockback);
        else {
            if(damage > 0) {
                armUp = true;
                XNSound.Play(castInital, 1, 0, Position, Owner.GetPlayer().Position);
            }
            return base.TakeHit(damage, direction, 0);
        }
    }
    /// <summary>
    /// Particles are drawn before the sprite. While the enemy is neither arming nor casting, the
    /// base draw gets zero elapsed time instead of the frame's time.
    /// </summary>
    public override void Draw(TimeSpan time, SpriteBatch spriteBatch) {
        ps.Draw(spriteBatch);
        if(summonGo || armUp) base.Draw(time, spriteBatch);
        else {
            base.Draw(TimeSpan.Zero, spriteBatch);
        }
    }
}
