/*
 * Runs a boss that first triggers an item pick, then cycles through three attacks with a wandering
 * spell between each one. Update steps the intro delay, the wander, the current attack,
 * reinforcement spawns and the boss's own pooled bullets, in that order. Each bullet is checked
 * against the hero, then other enemies, then explosive containers, and stops at its first hit. Die
 * clears the bullets, damages nearby lights and sets a flag. Once the sprite is no longer active,
 * Update uses that flag to leave boss mode after one second. Particle systems keep updating and
 * drawing after death so their effects can finish.
 */
using System;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

public sealed class Boss5Enemy : EffectSprite
{
    /// <summary>
    /// Attack order is cyclic, Shoot → Charge → Stomp → Shoot, advanced once at the end of each
    /// wander.
    /// </summary>
    enum BossPhase
    {
        Shoot,
        Charge,
        Stomp
    }

    /// <summary>
    /// Set on activation; the boss does nothing until half a second has passed and the item pick
    /// has been shown.
    /// </summary>
    bool _introPending;
    /// <summary>
    /// Shared by the intro delay and the post-death level-end delay; the intro path resets it to
    /// zero, so the second use starts from zero.
    /// </summary>
    TimeSpan _delayTimer;
    BossPhase _phase;
    TimeSpan _phaseTimer;
    /// <summary>
    /// Wander length in whole seconds, set by difficulty.
    /// </summary>
    int _wanderDuration;
    /// <summary>
    /// True between attacks; while set, _phase names the attack that was last used, not the next
    /// one.
    /// </summary>
    bool _wandering;
    float _speed;
    Vector2 _direction;
    XNParticleSystem _trailParticles;
    XNParticleSystem _chargeParticles;
    XNParticleSystem _deathParticles;
    TimeSpan _chargeTimer;
    TimeSpan _stompPhaseTimer;
    TimeSpan _turnTimer;
    TimeSpan _dashTimer;
    TimeSpan _spawnTimer;
    /// <summary>
    /// Seconds between reinforcement spawns, set by difficulty.
    /// </summary>
    int _spawnInterval;
    bool _dashing;
    float _dashSpeed;
    /// <summary>
    /// Radians added to the heading each frame while wandering; its sign flips every second.
    /// </summary>
    float _turnRate;
    Texture2D _bulletTexture;
    Texture2D _bulletCapTexture;
    /// <summary>
    /// Nine-slot pool; a volley needs three free slots.
    /// </summary>
    XNPool<Projectile> _bullets;
    TimeSpan _shootTimer;
    XNParticleSystem _bulletParticles;
    TimeSpan _stompTimer;
    XNParticleSystem _stompParticles;
    SoundEffect _stompSound;
    /// <summary>
    /// Set by Die and cleared once boss mode is switched off.
    /// </summary>
    bool _levelEndPending;
    /// <summary>
    /// Chooses which achievement Die unlocks.
    /// </summary>
    bool _hardMode;
    public Boss5Enemy()
        : base()
    {
        State = EffectState.Boss;
        AddAnimation(SpriteView.Down, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E"),
                     new Vector2(43f,48f), "SF", 0.1f,
                     XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E_Side"),
                     new Vector2(46f,40f), "WF", 0.1f,
                     XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E"),
                     new Vector2(43f,48f), "NF", 0.1f,
                     XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E_Side"),
                     new Vector2(46f,40f), "EF", 0.1f,
                     XNAnimationFrameDirection.Forward, true));
        // The left view reuses the side sheet mirrored.
        GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
        SetView(SpriteView.Down);
        SetAnimation(0);
        _trailParticles = new NavyFlashSystem(Content.Load<Texture2D>(@"Sprites/Enemies/Part2"), 50);
        _trailParticles.SortLevel = 6;
        _chargeParticles = new Glint(Content.Load<Texture2D>(@"Sprites/Enemies/Part"), 50);
        _chargeParticles.SortLevel = 6;
        _deathParticles = new ExplosionParticles(Content.Load<Texture2D>(@"Sprites/Shockwave"), 1);
        _deathParticles.SortLevel = 2;
        _bulletParticles = new MuzzleFlash(Content.Load<Texture2D>(@"Sprites/Enemies/Part3"), 100);
        _bulletParticles.SortLevel = 6;
        _stompParticles = new LongBurstParticles(Content.Load<Texture2D>(@"Sprites/Shockwave"), 5);
        _stompParticles.SortLevel = 6;
        // The boss owns its bullets; they are updated, collided and drawn by this class, not by
        // the level.
        _bullets = new XNPool<Projectile>(9);
        foreach (var node in _bullets.AllNodes)
        {
            node.Item.SortLevel = 2;
        }
        _bulletTexture = Content.Load<Texture2D>(@"Sprites/Enemies/Bullet");
        _bulletCapTexture = Content.Load<Texture2D>(@"Sprites/Enemies/Bullet_Cap");
        SortLevel = 5;
        DepthSort = true;
        _stompSound = Content.Load<SoundEffect>(@"Sounds/Earthquake");
        PointDrops = 100;
    }
    /// <summary>
    /// Difficulty picks health, speeds, wander length and spawn interval; every other choice is
    /// shared. The boss starts in Charge with wandering on, so the first attack after the opening
    /// wander is Stomp.
    /// </summary>
    public override void Activate(GameplayScreen Level, TileSprite Target)
    {
        base.Activate(Level, Target);
        if (Level.menuChoice == GameplayScreen.MenuChoice.Easy)
        {
            Health = 100;
            _speed = 0.06f;
            _turnRate = 0.02f;
            _wanderDuration = 5;
            _spawnInterval = 10;
            _hardMode = false;
        }
        else
        {
            Health = 125;
            _speed = 0.08f;
            _turnRate = 0.03f;
            _wanderDuration = 4;
            _spawnInterval = 7;
            _hardMode = true;
        }
        SetView(SpriteView.Down);
        SetAnimation(0);
        Play(true);
        SetGlow(Color.Green,
            0.4f, 1.2f, 2f, 8f, false);
        // These attack types are excluded from affecting the boss.
        Modes.SetExcluded(new AttackType[]
        {
            AttackType.Marked,
            AttackType.Stunned,
            AttackType.Slowed,
            AttackType.Blasted
        });
        Scale = new Vector2(2f);
        _chargeTimer = TimeSpan.Zero;
        _dashing = false;
        _dashSpeed = 0.8f;
        _phase = BossPhase.Charge;
        _wandering = true;
        _introPending = true;
        _delayTimer = TimeSpan.Zero;
        // The boss appears on the target tile's centre, with no random offset.
        Position = Target.Position;
        _levelEndPending = false;

        SetCollisionBox(new Vector2(2.5f), new Vector2(0f, 32f));
    }
    public override void Update(TimeSpan GameTime)
    {
        base.Update(GameTime);
        float angle;
        int count;
        TileSprite spawner;
        if (Kind == EffectKind.Active)
        {
            if (_introPending)
            {
                _delayTimer += GameTime;
                // After 0.5 s the item pick is shown once. Boss behaviour starts on the next
                // frame.
                if (_delayTimer.TotalSeconds >= 0.5)
                {
                    GameScreen.Instance.ShowItemPick(4);
                    _delayTimer = TimeSpan.Zero;
                    _introPending = false;
                }
            }
            else
            {
                if (_wandering)
                {
                    _phaseTimer += GameTime;
                    // Example: on Easy the wander lasts 5 s, then Charge becomes Stomp, and Stomp
                    // wraps to Shoot.
                    if (_phaseTimer.TotalSeconds >= _wanderDuration)
                    {
                        _phase = _phase == BossPhase.Stomp ? BossPhase.Shoot : _phase + 1;
                        _wandering = false;
                        _phaseTimer = TimeSpan.Zero;
                    }
                    // Turning the heading a little each frame makes the boss curve instead of
                    // moving in a straight line.
                    _direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(_direction) + _turnRate);
                    // On Easy this is 0.06 × 3 = 0.18 units per millisecond, so 180 units per
                    // second.
                    Move(_direction * _speed * 3f * GameTime.Milliseconds);
                    _turnTimer += GameTime;
                    // Once a second the heading snaps back toward the hero and the curve reverses,
                    // which gives an alternating weave.
                    if (_turnTimer.TotalSeconds >= 1)
                    {
                        _direction = XNMath.GetDirection(Position, Hero.Instance.Position);
                        _turnTimer = TimeSpan.Zero;
                        _turnRate = -_turnRate;
                    }
                }
                else
                {
                    switch (_phase)
                    {
                        case BossPhase.Shoot:
                            _shootTimer += GameTime;
                            if (_shootTimer.TotalSeconds >= 0.5)
                            {
                                // A volley is only fired when at least three bullets are free, so
                                // no shot is ever partial.
                                if (_bullets.AvailableCount > 2)
                                {
                                    angle = XNMath.AngleFromDirection(XNMath.GetDirection(Position, Hero.Instance.Position));
                                    // Three bullets fan out at −45°, 0° and +45° around the line
                                    // to the hero.
                                    for (count = 0; count < 3; count++)
                                    {
                                        _bullets.Get().Item.Initialize(Owner, Tile, _bulletTexture, _bulletCapTexture, 1, Position,
                                            XNMath.DirectionFromAngle(angle - MathHelper.PiOver4 + count * MathHelper.PiOver4), 0.2f, 10f);
                                    }
                                    _shootTimer = TimeSpan.Zero;
                                }
                                // This runs on the first half-second tick whether or not a volley
                                // fired, so the Shoot phase lasts about 0.5 s.
                                _wandering = true;
                            }
                            _direction = Hero.DirectionToPlayer(Position);
                            Move(_direction * (_speed * GameTime.Milliseconds));
                            break;
                        case BossPhase.Charge:
                            // The charge loops through a 1 s wind-up that locks the heading, then
                            // a 0.5 s dash at 0.8 units/ms (about 400 units).
                            if (!_dashing)
                            {
                                _dashTimer += GameTime;
                                if (_dashTimer.TotalSeconds >= 1)
                                {
                                    _dashTimer = TimeSpan.Zero;
                                    _dashing = true;
                                    _direction = Hero.DirectionToPlayer(Position);
                                }
                            }
                            else
                            {
                                Move(_direction * (_dashSpeed * GameTime.Milliseconds));
                                _dashTimer += GameTime;
                                if (_dashTimer.TotalSeconds >= 0.5)
                                {
                                    _dashTimer = TimeSpan.Zero;
                                    _dashing = false;
                                }
                            }
                            _chargeTimer += GameTime;
                            // The phase only ends between dashes, so a dash in progress is never
                            // cut off. It can therefore run past 6 s.
                            if (_chargeTimer.TotalSeconds >= 6 && !_dashing)
                            {
                                _chargeTimer = TimeSpan.Zero;
                                _wandering = true;
                            }
                            _chargeParticles.Add(Position, Color.White, Color.Red, 0f, 0f, 0.5f, 1f);
                            break;
                        case BossPhase.Stomp:
                            _stompTimer += GameTime;
                            // One stomp per second. Only a hero within 200 units is knocked, in
                            // the direction away from the boss. Effects, vibration and sound play
                            // either way.
                            if (_stompTimer.TotalSeconds >= 1)
                            {
                                if (Vector2.Distance(Position, Hero.Instance.Position) <= 200f)
                                {
                                    Hero.Instance.ActivateModeAt(AttackType.Blasted, XNMath.GetDirection(Position, Hero.Instance.Position));
                                }
                                _stompParticles.Add(Position, Color.White, Color.Red);
                                _stompTimer = TimeSpan.Zero;
                                GameScreen.Instance.Vibrate(Hero.Instance.Player, 10f, TimeSpan.FromMilliseconds(100));
                                XNSound.Play(_stompSound);
                            }
                            _direction = Hero.DirectionToPlayer(Position);
                            // While stomping the boss chases at 2.5 × _speed; on Easy that is 0.15
                            // units/ms.
                            Move(_direction * (_speed * 2.5f * GameTime.Milliseconds));
                            _stompPhaseTimer += GameTime;
                            // Stomping lasts 4 s. _stompTimer is not reset here, so any leftover
                            // part carries into the next Stomp phase.
                            if (_stompPhaseTimer.TotalSeconds >= 4)
                            {
                                _stompPhaseTimer = TimeSpan.Zero;
                                _wandering = true;
                            }
                            break;
                    }
                }
                //particles
                _trailParticles.Add(Position, Color.YellowGreen, Color.Red);
                _spawnTimer += GameTime;
                // If no tile is returned, the timer is kept, so a spawn is tried again on every
                // frame until one succeeds.
                if (_spawnTimer.TotalSeconds > _spawnInterval)
                {
                    spawner = Owner.GetRandomTile();
                    if (spawner != null)
                    {
                        Owner.SpawnFromSpawner(spawner, 1);
                        _spawnTimer = TimeSpan.Zero;
                    }
                }
            }
        }
        else if (IsReady && _levelEndPending)
        {
            _delayTimer += GameTime;
            if (_delayTimer.TotalSeconds >= 1)
            {
                Owner.SetBossMode(false);
                _levelEndPending = false;
            }
        }
        EffectSprite enemy;
        // Bullets keep updating here even while the boss is in its intro or is inactive.
        foreach (XNPool<Projectile>.Node node in _bullets.ActiveNodes)
        {
            Projectile bullet = node.Item;
            bullet.Update(GameTime);
            // A dashing or non-alive hero is not hit. A bullet that already hit is skipped by each
            // later check, and stops at the first enemy or container it hits.
            if (bullet.Phase != Projectile.BallPhase.Dead && Hero.Instance.State == Hero.PlayerState.Alive && !Hero.Instance.IsDashing && XNMath.CirclesIntersect(Hero.Instance.BoundingCircle(), bullet.BoundingCircle()))
            {
                // The last argument passed to the hero's TakeHit differs from the one the hero
                // passes for other hits.
                Hero.Instance.TakeHit(1, bullet.Velocity, true);
                bullet.Phase = Projectile.BallPhase.Dead;
            }
            if (bullet.Phase != Projectile.BallPhase.Dead)
            {
                for (count = 0; count < ActiveEffects.Count; count++)
                {
                    enemy = ActiveEffects[count];
                    if (enemy != this && enemy.Kind == EffectKind.Active && XNMath.CirclesIntersect(enemy.BoundingCircle(), bullet.BoundingCircle()))
                    {
                        // Other enemies take the bullet's own damage with knockback 5. Only the
                        // first overlapping enemy is hit.
                        enemy.TakeHit(bullet.Damage, bullet.Velocity, 5f);
                        bullet.Phase = Projectile.BallPhase.Dead;
                        break;
                    }
                }
            }
            if (bullet.Phase != Projectile.BallPhase.Dead)
            {
                foreach (XNPool<ExplosiveContainer>.Node boxNode in Owner.explosiveContainers.ActiveNodes)
                {
                    ExplosiveContainer box = boxNode.Item;
                    if (box.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(box.BoundingCircle(), bullet.BoundingCircle()))
                    {
                        box.TakeHit(1, bullet.Velocity, false);
                        bullet.Phase = Projectile.BallPhase.Dead;
                        break;
                    }
                }
            }
            // Dead bullets are flagged during the walk and returned together after it, so the
            // active list is not changed while it is being walked.
            if (bullet.Phase == Projectile.BallPhase.Dead)
            {
                _bullets.FlagForReturn(node);
            }
            // Trail particles are emitted backward from each bullet's heading with about ±0.1 rad
            // of jitter, including on the frame the bullet dies.
            _bulletParticles.Add(node.Item.Position, Color.Red, Color.White, node.Item.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f), node.Item.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f));
        }
        _bullets.ReturnAllFlagged();
        _trailParticles.Update(GameTime);
        _chargeParticles.Update(GameTime);
        _deathParticles.Update(GameTime);
        _bulletParticles.Update(GameTime);
        _stompParticles.Update(GameTime);
    }
    /// <summary>
    /// Hits of 2 damage or less keep only a tenth of their knockback. For example, a 1-damage hit
    /// with knockback 5 moves the boss as if the knockback were 0.5. Stronger hits keep full
    /// knockback.
    /// </summary>
    public override DamageResult TakeHit(int Damage, Vector2 Direction, float Knockback)
    {
        if (Damage > 2)
        {
            return base.TakeHit(Damage, Direction, Knockback);
        }
        else
        {
            return base.TakeHit(Damage, Direction, Knockback * 0.1f);
        }
    }
    public override void Die(Vector2 DeathDirection)
    {
        base.Die(DeathDirection);
        _deathParticles.Add(Position);
        // Lights whose bounding circle meets a 500-unit radius around the boss take 1 damage,
        // pushed away from it. Lights in state NONE or already flashed are skipped.
        Circle blastArea = new Circle(Position, 500f);
        LightSprite light;
        foreach (XNPool<LightSprite>.Node node in Owner.lights.ActiveNodes)
        {
            light = node.Item;
            if (light.State != LightState.NONE && !light.HasFlashed && XNMath.CirclesIntersect(light.BoundingCircle(), blastArea))
            {
                light.TakeDamage(1, XNMath.GetDirection(Position, light.Position));
            }
        }
        ParticleSystem2.Spawn(Particle.ParticleKind.Grey, 4, Position, 0f, MathHelper.TwoPi, Owner, Tile);
        ParticleSystem2.Spawn(Particle.ParticleKind.Red, 1, Position, 0f, MathHelper.TwoPi, Owner, Tile);
        // Live bullets vanish at death, so they cannot hit the hero after the boss is beaten.
        _bullets.Clear();
        XNMusic.Instance.Stop(true);
        // Picked up by Update's inactive branch to end boss mode after a delay.
        _levelEndPending = true;
        if (_hardMode)
        {
            SteamManager.Manager.UnlockAchievement(Achievement.ACH_BOSS5_HARD);
        }
        else
        {
            SteamManager.Manager.UnlockAchievement(Achievement.ACH_BOSS5);
        }
    }
    protected override void HandleEvent(CollisionKind Collision)
    {
        base.HandleEvent(Collision);
        // On contact with another enemy, every other active effect whose base rectangle overlaps the boss
        // takes 1 damage with knockback 10 away from it.
        if (Collision == CollisionKind.Enemy)
        {
            for (int count = 0; count < ActiveEffects.Count; count++)
            {
                EffectSprite enemy = ActiveEffects[count];
                if (enemy != this && enemy.Kind == EffectKind.Active)
                {
                    if (BaseRectangle().Intersects(enemy.BaseRectangle()))
                    {
                        enemy.TakeHit(1, XNMath.GetDirection(Position, enemy.Position), 10f);
                    }
                }
            }
        }
    }
    public override void Draw(TimeSpan GameTime, SpriteBatch SpriteBatch)
    {
        // Outside an active Shoot phase the animation is held on frame 0. Passing zero time keeps
        // the base draw from advancing it, so the boss only animates while shooting.
        if (_phase != BossPhase.Shoot || _wandering)
        {
            AnimationController.FrameIndex = 0;
            GameTime = TimeSpan.Zero;
        }
        _trailParticles.Draw(SpriteBatch);
        _chargeParticles.Draw(SpriteBatch);
        _deathParticles.Draw(SpriteBatch);
        _bulletParticles.Draw(SpriteBatch);
        _stompParticles.Draw(SpriteBatch);
        base.Draw(GameTime, SpriteBatch);
        // Bullets are drawn here because they are not level sprites.
        foreach (XNPool<Projectile>.Node node in _bullets.ActiveNodes)
        {
            node.Item.Draw(SpriteBatch);
        }
    }
}
