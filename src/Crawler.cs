/*
 * Sprite that wanders around its tile and, once no chasers remain, hands the weapon back to the
 * hero at its own position. The constructor loads four animation sets for four views, and Activate
 * picks the set from the shot controller's state and resets the timers. Update acts only while the
 * sprite is Active and the damage type is neither Easy nor Medium. A dormant crawler drifts slowly
 * until 2 s pass or the hero is more than 300 units away. An awake one wanders, jumps to a random
 * tile every 2 s on Hard, and either shows a message or pulses damage at nearby effects. TakeHit
 * passes zero damage to the base, and Die performs the same weapon handover as Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using Core;

public sealed class Crawler : EffectSprite
{
    private float speed;
    private TimeSpan turnTimer;
    private TimeSpan retargetTimer;
    private TimeSpan finishTimer;
    private XNParticleSystem smoke;
    private XNParticleSystem burst;
    private TimeSpan messageTimer;
    private TimeSpan pulseTimer;
    private TimeSpan dormantTimer;
    private bool isDormant;
    private XNSprite dormantMarker;
    private SoundEffect[] chargeSounds;
    public Crawler()
        : base()
    {
        // Each set adds Down, Up, Left and Right in that order. Left reuses the Down texture and
        // frame size, and Right reuses the Up ones but is flipped horizontally below. The second
        // argument of GetAnimation therefore selects the set, 0 to 3.
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817862)), new Vector2(25, 35), StringResolver.ResolveString(-387826395), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387841042)), new Vector2(30, 30), StringResolver.ResolveString(-387826419), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817862)), new Vector2(25, 35), StringResolver.ResolveString(-387826379), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387841042)), new Vector2(30, 30), StringResolver.ResolveString(-387826371), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.GetAnimation(XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817918)), new Vector2(25, 35), StringResolver.ResolveString(-387817814), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817821)), new Vector2(30, 30), StringResolver.ResolveString(-387817848), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817918)), new Vector2(25, 35), StringResolver.ResolveString(-387817855), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817821)), new Vector2(30, 30), StringResolver.ResolveString(-387817826), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.GetAnimation(XN4DirectionSprite.SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817833)), new Vector2(25, 35), StringResolver.ResolveString(-387817729), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817740)), new Vector2(30, 30), StringResolver.ResolveString(-387817763), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817833)), new Vector2(25, 35), StringResolver.ResolveString(-387817686), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817740)), new Vector2(30, 30), StringResolver.ResolveString(-387817693), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.GetAnimation(XN4DirectionSprite.SpriteView.Right, 2).SpriteEffect = SpriteEffects.FlipHorizontally;
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817672)), new Vector2(25, 35), StringResolver.ResolveString(-387817728), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817703)), new Vector2(30, 30), StringResolver.ResolveString(-387817626), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817672)), new Vector2(25, 35), StringResolver.ResolveString(-387817601), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387817703)), new Vector2(30, 30), StringResolver.ResolveString(-387817612), 0.05f, XNAnimationFrameDirection.Forward, true));
        this.GetAnimation(XN4DirectionSprite.SpriteView.Right, 3).SpriteEffect = SpriteEffects.FlipHorizontally;
        // Set 0 facing Down is only a starting state; Activate chooses the set again.
        this.SetView(XN4DirectionSprite.SpriteView.Down);
        this.SetAnimation(0);
        this.SortLevel = 5;
        this.DepthSort = true;
        dormantMarker = new XNSprite(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387828640)));
        dormantMarker.Scale = new Vector2(1.5f);
        dormantMarker.SortLevel = 2;
        // There are three sounds to match XNMath.Random.Next(3) in Update, which yields 0, 1 or 2.
        chargeSounds = new SoundEffect[3];
        chargeSounds[0] = EffectSprite.Content.Load<SoundEffect>(StringResolver.ResolveString(-387817651));
        chargeSounds[1] = EffectSprite.Content.Load<SoundEffect>(StringResolver.ResolveString(-387817553));
        chargeSounds[2] = EffectSprite.Content.Load<SoundEffect>(StringResolver.ResolveString(-387817591));

        this.SetCollisionBox(new Vector2(2f), new Vector2(0f, 23f));

        // Both particle systems belong to this sprite and are cleared on each Activate.
        smoke = new SmokeParticles(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 3);
        smoke.SortLevel = 6;
        burst = new LongBurstParticles(EffectSprite.Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 1);
        burst.SortLevel = 6;

        this.IsRunning = false;
        this.PointDrops = 0;
    }
    public void Activate(GameplayScreen screen, TileSprite tile, bool dormant)
    {
        base.Activate(screen, tile);
        // Health is set to 9, but TakeHit forwards zero damage, so hits routed through it pass no
        // damage on.
        this.Health = 9;
        this.SetView(XN4DirectionSprite.SpriteView.Down);
        // The shot controller's state enum is cast straight to a set index. Only indices 0 to 3
        // have animations, so the state value must fall in that range.
        this.SetAnimation((int)Hero.Instance.ShotController.state);
        this.Play(true);
        this.Modes.SetExcluded(new AttackType[]
        {
            AttackType.Marked,
            AttackType.Stunned,
            AttackType.Slowed,
            AttackType.Blasted
        });
        this.SetGlow(Color.White, 0.4f, 1.2f, 1, 2, false);
        this.Scale = new Vector2(1.5f);
        this.Position = tile.Position;
        this.IsHidden = false;
        messageTimer = TimeSpan.Zero;
        pulseTimer = TimeSpan.Zero;
        dormantTimer = TimeSpan.Zero;
        finishTimer = TimeSpan.Zero;
        // retargetTimer starts at 1 s, so on Hard the first jump comes 1 s after activation and
        // later ones come every 2 s.
        retargetTimer = TimeSpan.FromSeconds(1d);
        smoke.Clear();
        burst.Clear();
        isDormant = dormant;
        dormantTimer = TimeSpan.Zero;
        // Movement is Heading * speed * frame milliseconds. With a 16 ms frame, speed 0.4 scales
        // Heading by 6.4 and Hard's 0.1 scales it by 1.6, so crawlers on Hard move four times
        // slower.
        if (screen.damageType != GameplayScreen.DamageType.Hard)
        {
            speed = 0.4f;
        }
        else
        {
            speed = 0.1f;
        }
    }
    public override void Update(TimeSpan gameTime)
    {
        base.Update(gameTime);
        if (Kind == EffectSprite.EffectKind.Active)
        {
            // On Easy and Medium, Update returns right after base.Update, so no wandering, smoke
            // trail or particle updates happen while the sprite is Active.
            if (Owner.damageType == GameplayScreen.DamageType.Easy || Owner.damageType == GameplayScreen.DamageType.Medium)
            {
                return;
            }
            if (isDormant)
            {
                dormantTimer += gameTime;
                // dormantTimer accumulates frame time, so dormancy ends after 2 s in total even if
                // the hero stays close.
                if (dormantTimer.TotalSeconds >= 2d)
                {
                    isDormant = false;
                    dormantTimer = TimeSpan.Zero;
                }
                else
                {
                    // Each dormant frame nudges the heading by up to 0.1 rad either way and moves
                    // by a fixed factor of 0.1, regardless of difficulty.
                    Heading = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(Heading) + XNMath.RandomBetween(-0.1f, 0.1f));
                    this.Move(Heading * 0.1f * (float)gameTime.Milliseconds);
                    turnTimer += gameTime;
                    // Dormant crawlers pick a fresh random heading every 0.5 s, while awake ones
                    // do so every 2 s.
                    if (turnTimer.TotalSeconds > 0.5)
                    {
                        Heading = XNMath.DirectionFromAngle(XNMath.RandomBetween(0f, MathHelper.TwoPi));
                        turnTimer = TimeSpan.Zero;
                    }
                    // The marker floats 65 units above the crawler and turns by 10 per second of
                    // frame time; Draw shows it only while the crawler is dormant.
                    dormantMarker.Position = new Vector2(this.Position.X, this.Position.Y - 65f);
                    dormantMarker.Rotation += 10f * (float)gameTime.TotalSeconds;
                    if (Vector2.Distance(this.Position, Hero.Instance.Position) > 300f)
                    {
                        // Leaving dormancy by distance activates and highlights its Tile.
                        Owner.StrikeTile(Tile, 0);
                        // The smoke puff is spawned at the tile's position, not at the crawler's.
                        Owner.SpawnSmoke(Tile.Position, Vector2.One, Color.White);
                        isDormant = false;
                    }
                }
            }
            else
            {
                // The flag starts true, so an empty chaser pool also counts as all chasers gone.
                bool allChasersDead;
                allChasersDead = true;
                // Any chaser not of the Dying kind counts as remaining.
                foreach (XNPool<Chaser>.Node chaserNode in Owner.chasers.ActiveNodes)
                {
                    if (chaserNode.Item.Kind != EffectSprite.EffectKind.Dying)
                    {
                        allChasersDead = false;
                        break;
                    }
                }
                TileSprite newTarget;
                Vector2 targetOffset;
                int i;
                EffectSprite other;
                if (allChasersDead)
                {
                    if (Owner.damageType == GameplayScreen.DamageType.Hard)
                    {
                        // On Hard, the handover waits until chasers have been gone for 1.5 s of
                        // accumulated time. It then shows the sound dialog, kills the crawler and
                        // also sets IsDrawnWeapon, which the other branch leaves unchanged.
                        finishTimer += gameTime;
                        if (finishTimer.TotalSeconds >= 1.5)
                        {
                            GameScreen.Instance.ShowSoundDialog();
                            Kill();
                            Hero.Instance.IsDrawnWeapon = true;
                            Hero.Instance.HasWeapon = true;
                            Hero.Instance.ShotController.Position = this.Position;
                        }
                    }
                    else
                    {
                        // This branch runs for any damage type other than Hard, Easy or Medium,
                        // since Easy and Medium already returned above, and the handover happens
                        // at once.
                        Kill();
                        Hero.Instance.HasWeapon = true;
                        Hero.Instance.ShotController.Position = this.Position;
                    }
                }
                else
                {
                    if (Owner.damageType == GameplayScreen.DamageType.Hard)
                    {
                        retargetTimer += gameTime;
                        if (retargetTimer.TotalSeconds >= 2d)
                        {
                            // GetRandomTile can return null. In that case the crawler stays where
                            // it is, but the timer is still reset, so the next try comes 2 s
                            // later.
                            newTarget = Owner.GetRandomTile();
                            if (newTarget != null)
                            {
                                // Smoke is spawned both where the crawler leaves and where it
                                // lands, sized by its X scale.
                                Owner.SpawnSmoke(this.Position, new Vector2(this.Scale.X), Color.White);
                                Tile = newTarget;
                                // Tile size is divided with integer division, and Random.Next
                                // excludes its upper bound: for a tile 90 wide, the X offset lies
                                // in -30..29 around the tile's position.
                                targetOffset = new Vector2((float)XNMath.Random.Next(-newTarget.Width / 3, newTarget.Width / 3), (float)XNMath.Random.Next(-newTarget.Height / 3, newTarget.Height / 3));
                                this.Position = newTarget.Position + targetOffset;
                                Owner.SpawnSmoke(this.Position, new Vector2(this.Scale.X), Color.White);
                            }
                            retargetTimer = TimeSpan.Zero;
                        }
                    }
                    Heading = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(Heading) + XNMath.RandomBetween(-0.1f, 0.1f));
                    this.Move(Heading * speed * (float)gameTime.Milliseconds);
                    turnTimer += gameTime;
                    if (turnTimer.TotalSeconds > 2d)
                    {
                        Heading = XNMath.DirectionFromAngle(XNMath.RandomBetween(0f, MathHelper.TwoPi));
                        turnTimer = TimeSpan.Zero;
                        // About half of the heading changes play one of the three charge sounds,
                        // with the third argument chosen at random between 0 and 0.5.
                        if (XNMath.Random.Next(2) == 1)
                        {
                            XNSound.Play(chargeSounds[XNMath.Random.Next(3)], 1f, XNMath.RandomBetween(0f, 0.5f), this.Position, Owner.GetPlayer().Position);
                        }
                    }
                    // With the shot controller Idle it shows a message every 3 s instead of pulsing.
                    if (Hero.Instance.ShotController.state == PlayerCharacter.CharacterState.Idle)
                    {
                        messageTimer += gameTime;
                        if (messageTimer.TotalSeconds >= 3d)
                        {
                            Messages.Spawn(new Vector2(this.Position.X, this.Position.Y - 50), 0.7f, Color.White, StringResolver.ResolveString(-387817493), TextStyle.Standard);
                            messageTimer = TimeSpan.Zero;
                        }
                    }
                    // Otherwise a pulse fires every 1 s. It spawns a burst particle, deals 1
                    // damage to every other Active effect within 50 units, pushed away from the
                    // crawler with knockback 5, and starts a 50 ms vibration.
                    if (Hero.Instance.ShotController.state != PlayerCharacter.CharacterState.Idle)
                    {
                        pulseTimer += gameTime;
                        if (pulseTimer.TotalSeconds >= 1d)
                        {
                            burst.Add(this.Position, Color.White, Color.Black);
                            for (i = 0; i < EffectSprite.ActiveEffects.Count; i++)
                            {
                                other = EffectSprite.ActiveEffects[i];
                                // The other != this test keeps the pulse from ever hitting the
                                // crawler itself, even if it is listed among the active effects.
                                if (other != this && other.Kind == EffectSprite.EffectKind.Active && Vector2.Distance(this.Position, other.Position) <= 50f)
                                {
                                    other.TakeHit(1, XNMath.GetDirection(this.Position, other.Position), 5f);
                                }
                            }
                            pulseTimer = TimeSpan.Zero;
                            GameScreen.Instance.Vibrate(Hero.Instance.Player, 5f, TimeSpan.FromMilliseconds(50));
                        }
                    }
                }
            }
            // One smoke particle is added 10 units below the crawler on every Active frame that
            // gets this far.
            smoke.Add(new Vector2(this.Position.X, this.Position.Y + 10));
        }
        // Particles keep updating when the sprite is not Active, so existing smoke and bursts play
        // out after it stops being Active.
        smoke.Update(gameTime);
        burst.Update(gameTime);
    }
    public override DamageResult TakeHit(int damage, Vector2 direction, float knockbackAmount)
    {
        // The damage argument is ignored, while direction and knockback are still passed on.
        return base.TakeHit(0, direction, knockbackAmount);
    }
    /// <summary>
    /// This performs the same handover as the non-Hard path in Update: it kills the crawler, gives
    /// the hero the weapon and places the shot controller where the crawler was.
    /// </summary>
    public override void Die(Vector2 direction)
    {
        Kill();
        Hero.Instance.HasWeapon = true;
        Hero.Instance.ShotController.Position = this.Position;
    }
    /// <summary>
    /// Particles are drawn before the crawler, and the dormant marker is drawn after it.
    /// </summary>
    public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
    {
        smoke.Draw(spriteBatch);
        burst.Draw(spriteBatch);
        base.Draw(gameTime, spriteBatch);
        if (isDormant)
        {
            dormantMarker.Draw(spriteBatch);
        }
    }
}
