/*
 * Runs an enemy that stays passive until it is provoked, then builds toward self-destruction. The
 * first hit, or touching a container, makes it chase the hero for five seconds and then explode. A
 * hit during that chase makes it teleport instead. It shows a spinning marker where it will land,
 * jumps there after a second, and damages anything nearby. On its third landing it dies.
 * Teleporting is checked before chasing in Update, so once it is set, the chase timer stops
 * mattering.
 */
using System;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

public sealed class TeleportEnemy : EffectSprite
{
    float _speed;
    Vector2 _direction;
    bool _teleporting;
    bool _chasing;
    TimeSpan _teleportTimer;
    TimeSpan _chaseTimer;
    XNParticleSystem _explodeParticles;
    XNParticleSystem _landParticles;
    SoundEffect _landSound;
    XNSprite _marker;
    bool _markerShown;
    TileSprite _target;
    int _teleportCount;

    SoundEffect _teleportSound;
    SoundEffect _explodeSound;
    SoundEffectInstance _damageSound;
    public TeleportEnemy() : base()
    {
        AddAnimation(SpriteView.Down, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E6"),
                     new Vector2(23f, 25f), "SF", 0.1f,
                     XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E6"),
                     new Vector2(23f, 25f), "WF", 0.1f,
                     XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E6"),
                     new Vector2(23f, 25f), "NF", 0.1f,
                     XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E6"),
                     new Vector2(23f, 25f), "EF", 0.1f,
                     XNAnimationFrameDirection.Forward, true));
        // The right-facing view is the same sheet mirrored. The same is done below for the second
        // animation set, which is used while chasing.
        GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
        AddAnimation(SpriteView.Down, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E6P"),
                     new Vector2(25f, 28f), "FF", 0.05f,
                     XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E6P"),
                     new Vector2(25f, 28f), "SF", 0.05f,
                     XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E6P"),
                     new Vector2(25f, 28f), "FB", 0.05f,
                     XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(
                     Content.Load<Texture2D>(@"Sprites/Enemies/E6P"),
                     new Vector2(25f, 28f), "SB", 0.05f,
                     XNAnimationFrameDirection.Forward, true));
        GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;
        SetView(SpriteView.Down);
        SetAnimation(0);
        Scale = new Vector2(2f);
        _marker = new XNSprite(Content.Load<Texture2D>(@"Sprites/LevelSpawnBox"));
        _marker.Scale = new Vector2(0.75f);
        _marker.SortLevel = 9;
        _explodeParticles = new LongBurstParticles(Content.Load<Texture2D>(@"Sprites/Shockwave"), 5);
        _explodeParticles.SortLevel = 6;
        _landParticles = new LongBurstParticles(Content.Load<Texture2D>(@"Sprites/Shockwave"), 5);
        _landParticles.SortLevel = 6;
        // The collision box scales with the sprite width.
        SetCollisionBox(new Vector2(Width / 20f), new Vector2(0f, 22f));
        _teleportSound = Content.Load<SoundEffect>(@"Sounds/Teleport");
        _explodeSound = Content.Load<SoundEffect>(@"Sounds/E6S2");
        _landSound = Content.Load<SoundEffect>(@"Sounds/Earthquake");
        PointDrops = 5;
    }
    public override void Activate(GameplayScreen Level, TileSprite Target)
    {
        base.Activate(Level, Target);
        // Spawns at a random offset of up to about a third of the tile's size from its centre. The
        // upper bound of Random.Next is exclusive.
        Vector2 offset = new Vector2(XNMath.Random.Next(-Target.Width / 3, Target.Width / 3), XNMath.Random.Next(-Target.Height / 3, Target.Height / 3));
        Position = Target.Position + offset;
        _speed = 0.1f;
        Health = 9;
        SetGlow(Color.Purple,
            0.4f, 1.2f, 2f, 5f, false);
        _teleporting = false;
        _teleportTimer = TimeSpan.Zero;
        _teleportCount = 0;
        _chasing = false;
        _chaseTimer = TimeSpan.Zero;
        Modes.SetExcluded(new AttackType[]
        {
            AttackType.Marked,
            AttackType.Stunned,
            AttackType.Slowed,
            AttackType.Blasted
        });
        // Everything the chase and teleport set is cleared, so a pooled instance starts passive
        // again.
        IsHidden = false;
        Kind = EffectKind.Active;
        SetAnimation(0);
        Play(true);
    }
    public override void Update(TimeSpan GameTime)
    {
        base.Update(GameTime);
        // Behaviour runs only while Kind is Active and IsPaused is not set.
        if (Kind == EffectKind.Active && !IsPaused)
        {
            if (_teleporting)
            {
                // The landing spot is chosen once per jump and kept until landing, so the marker
                // does not move during the one-second wait.
                if (!_markerShown)
                {
                    // Even odds of landing on the hero's arena or on a random spawner. A null pick
                    // falls back to Tile.
                    _target = XNMath.Random.Next(2) == 1 ? Hero.Instance.CurrentTile : Owner.GetRandomTile();
                    if (_target == null)
                    {
                        _target = Tile;
                    }
                    _marker.Position = _target.Position;
                    _markerShown = true;
                }
                // Spins at 6 rad per second of frame time.
                _marker.Rotation += 6f * (float)GameTime.TotalSeconds;
                _teleportTimer += GameTime;
                if (_teleportTimer.TotalSeconds >= 1)
                {
                    Owner.SpawnSmoke(Position, Vector2.One, Color.White);
                    Tile = _target;
                    Position = _target.Position;
                    // Landing within 100 units deals 3 to the hero. The last argument depends on
                    // difficulty.
                    if (Vector2.Distance(Position, Hero.Instance.Position) <= 100f)
                    {
                        Hero.Instance.TakeHit(3, XNMath.GetDirection(Position, Hero.Instance.Position), Owner.menuChoice == GameplayScreen.MenuChoice.Easy ? false : true);
                    }
                    for (int count = 0; count < ActiveEffects.Count; count++)
                    {
                        EffectSprite enemy = ActiveEffects[count];
                        // Other active enemies within 100 units take 1 damage and knockback 15,
                        // pushed outward.
                        if (enemy != this && enemy.Kind == EffectKind.Active && Vector2.Distance(Position, enemy.Position) <= 100f)
                        {
                            enemy.TakeHit(1, XNMath.GetDirection(Position, enemy.Position), 15f);
                        }
                    }
                    _landParticles.Add(Position);
                    _teleportTimer = TimeSpan.Zero;
                    GameScreen.Instance.Vibrate(Hero.Instance.Player, 10f, TimeSpan.FromMilliseconds(100));
                    XNSound.Play(_landSound);
                    _markerShown = false;
                    _teleportCount++;
                    // The third landing kills it. Every teleporting hit keeps the jumps going, so
                    // this is the only way teleporting ends.
                    if (_teleportCount == 3)
                    {
                        Die(Vector2.Zero);
                    }
                }
            }
            else if (_chasing)
            {
                _direction = Hero.DirectionToPlayer(Position);
                // Chases at 0.1 units per millisecond, so about 500 units over the 5 s fuse.
                Move(_direction * (_speed * GameTime.Milliseconds));
                _chaseTimer += GameTime;
                if (_chaseTimer.TotalSeconds >= 5)
                {
                    if (Vector2.Distance(Position, Hero.Instance.Position) <= 175f)
                    {
                        Hero.Instance.ActivateModeAt(AttackType.Blasted, XNMath.GetDirection(Position, Hero.Instance.Position));
                    }
                    foreach (EffectSprite enemy in ActiveEffects)
                    {
                        if (enemy != this && enemy.Kind == EffectKind.Active && Vector2.Distance(Position, enemy.Position) <= 175f)
                        {
                            // Other enemies in the blast take no damage, only knockback 15.
                            enemy.TakeHit(0, XNMath.GetDirection(Position, enemy.Position), 15f);
                        }
                    }
                    GameScreen.Instance.Vibrate(Hero.Instance.Player, 5f, TimeSpan.FromMilliseconds(50));
                    XNSound.Play(_explodeSound, 1f, 0f, Position, Owner.GetPlayer().Position);
                    _explodeParticles.Add(Position);
                    // It dies pushed opposite its chase heading.
                    Die(-_direction);
                }
            }
        }
        _explodeParticles.Update(GameTime);
        _landParticles.Update(GameTime);
    }
    /// <summary>
    /// The first hit starts the chase, and any later hit switches to teleporting. The damage sound
    /// instance is kept and passed back on the next hit. The base damage is applied in every case.
    /// </summary>
    public override DamageResult TakeHit(int damage, Vector2 direction, float knockback)
    {
        if (!_chasing)
        {
            StartChasing();
        }
        else
        {
            _teleporting = true;
        }
        _damageSound = XNSound.PlayIfFinished(_damageSound, @"Sounds/EnemyDamage", 1f,
            XNMath.RandomBetween(0.9f, 1f), Position, Owner.GetPlayer().Position);
        return base.TakeHit(damage, direction, knockback);
    }
    protected override void HandleEvent(CollisionKind Collision)
    {
        base.HandleEvent(Collision);
        // Touching a container can start the chase but never triggers a teleport.
        if (Collision == CollisionKind.Container)
        {
            if (!_chasing)
            {
                StartChasing();
            }
        }
    }
    public override void Die(Vector2 DeathDirection)
    {
        base.Die(DeathDirection);
        // Clearing the flag stops a pending landing marker from being drawn after death.
        _markerShown = false;
    }
    void StartChasing()
    {
        _chasing = true;
        _chaseTimer = TimeSpan.Zero;
        SetAnimation(1);
        // IsHidden is set here and cleared again only by Activate.
        IsHidden = true;
        XNSound.Play(_teleportSound, 1f, 0f, Position, Owner.GetPlayer().Position);
    }
    public override void Draw(TimeSpan GameTime, SpriteBatch SpriteBatch)
    {
        // The marker is drawn only while a jump is pending.
        if (_markerShown)
        {
            _marker.Draw(SpriteBatch);
        }
        _explodeParticles.Draw(SpriteBatch);
        _landParticles.Draw(SpriteBatch);
        base.Draw(GameTime, SpriteBatch);
    }
}
