/*
 * Drives an enemy that wanders, or chases the hero, until its SpellOrb finishes a one-shot
 * preparing clip. After that it fires: it wanders faster, emits flash particles every frame and
 * damages itself until it dies. The caster owns the orb and two particle systems, keeps the orb 50
 * units above itself, and forwards update and draw calls to all of them every frame. The orb sets
 * its HasArrived flag, Activate clears it, and the caster reads it to switch behaviour and to
 * decide whether hits deal damage.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Core;

public sealed class SpellCaster : EffectSprite
{
    public SpellOrb Orb;
    private float speed;
    private Vector2 direction;
    private XNParticleSystem explosion, flash;
    private TimeSpan selfHitTimer;

    public SpellCaster()
    {
        // Left and Right both use the E sheet; only the Right clip is mirrored below.
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/S/BigBeholderSInactive"), new Vector2(24, 24), "1", 0.3f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/E/BigBeholderEInactive"), new Vector2(24, 24), "1", 0.3f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/N/BigBeholderNInactive"), new Vector2(24, 24), "1", 0.3f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/E/BigBeholderEInactive"), new Vector2(24, 24), "1", 0.3f, XNAnimationFrameDirection.Forward, true));

        GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
        SetView(SpriteView.Down);
        SetAnimation(0);

        Orb = new SpellOrb();
        flash = new Shrapnel(Content.Load<Texture2D>("Circle"), 10);
        flash.SortLevel = 2;
        // The explosion is fed only in Die, as one burst at the death position.
        explosion = new ExplosionParticles(Content.Load<Texture2D>("Circle"), 1);
        explosion.SortLevel = 2;

        SortLevel = 5;
        DepthSort = true;

        // The collision box side is a twentieth of the sprite width, offset by (0, 28).
        SetCollisionBox(new Vector2(this.Width / 20f), new Vector2(0, 28));

        PointDrops = 5;
    }

    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        // Activate resets every per-life value, so a reused caster starts with full health, no
        // pending self-hit time and empty particle systems.
        base.Activate(screen, tile);
        speed = 0.02f;
        // With 30 health and one self-inflicted point every half second, a firing caster left
        // alone dies after about 15 seconds.
        Health = 30;
        SetView(SpriteView.Down);
        SetAnimation(0);
        this.Play(true);
        SetGlow(Color.Red, 0.4f, 1.2f, 2, 4, true);
        Modes.SetExcluded(new AttackType[] { AttackType.Marked, AttackType.Stunned, AttackType.Slowed, AttackType.Blasted });
        this.Scale = new Vector2(2.5f);
        selfHitTimer = TimeSpan.Zero;

        this.Position = tile.Position;

        flash.Clear();
        explosion.Clear();

        // A reused caster's orb prepares again before it can fire.
        Orb.HasArrived = false;
        Orb.SetAnimation(0);
        Orb.Play(true);
        Orb.Activate(screen, tile);
        Orb.Position = new Vector2(this.Position.X, this.Position.Y - 50);
    }

    public override void OnUpdate(TimeSpan gameTime)
    {
        base.OnUpdate(gameTime);

        if (Kind == EffectKind.Active)
        {
            if (!Orb.HasArrived)
            {
                // Within 200 units the caster steps toward the hero; farther away it wanders.
                if (Vector2.Distance(Hero.Instance.Position, this.Position) < 200)
                {
                    direction = Hero.DirectionToPlayer(Position);
                    // The step is speed × elapsed milliseconds: at 16 ms that is 0.02 × 16 = 0.32
                    // times the direction vector.
                    this.Move((direction * (speed * gameTime.Milliseconds)));
                }
                else
                {
                    Wander(gameTime);
                }
                // The orb follows the caster's position and facing only before arrival. Once
                // firing, it is repositioned only while it is Active.
                Orb.Position = new Vector2(this.Position.X, this.Position.Y - 50);
                Orb.SetView(View);
            }
            else
            {
                // While firing, Wander runs at three times the frame time.
                Wander(new TimeSpan(gameTime.Ticks * 3));
                // One flash burst is added on every firing frame, 30 units above the caster.
                flash.Add(new Vector2(this.Position.X, this.Position.Y - 30));
                if (Orb.Kind == EffectKind.Active) { Orb.Activate(Owner, Tile); Orb.Position = new Vector2(this.Position.X, this.Position.Y - 50); }
                // Every 0.5 s of firing the caster calls its own TakeHit. Resetting to zero
                // drops any overshoot: with 16 ms frames it fires on the 32nd frame, at 0.512 s.
                selfHitTimer += gameTime;
                if (selfHitTimer.TotalSeconds >= 0.5)
                {
                    // The self-hit goes through the TakeHit override after arrival, so the full 1
                    // point of damage applies, with zero knockback.
                    TakeHit(1, Vector2.Zero, 0);
                    selfHitTimer = TimeSpan.Zero;
                }

            }
        }
        // These run whatever the caster's Kind, so a death explosion keeps updating after the
        // caster stops being Active.
        Orb.OnUpdate(gameTime);
        flash.Update(gameTime);
        explosion.Update(gameTime);
    }

    /// <summary>
    /// Before the orb arrives, the damage becomes 0 and knockback 30%; afterward the damage
    /// passes through and knockback is halved.
    /// </summary>
    public override DamageResult TakeHit(int damage, Vector2 direction, float knockback)
    {
        // For example, a knockback of 10 becomes 5 after arrival and 3 before.
        if (Orb.HasArrived) return base.TakeHit(damage, direction, knockback * 0.5f);

        return base.TakeHit(0, direction, knockback * 0.3f);
    }

    public override void Die(Vector2 direction)
    {
        base.Die(direction);
        explosion.Add(Position);
        // The orb dies together with its caster, with no knockback direction.
        Orb.Die(Vector2.Zero);
    }

    public override void Draw(TimeSpan gameTime, SpriteBatch spritebatch)
    {
        // The parts draw in call order: caster, flash, explosion, then orb.
        base.Draw(gameTime, spritebatch);
        flash.Draw(spritebatch);
        explosion.Draw(spritebatch);
        Orb.Draw(gameTime, spritebatch);
    }

    /// <summary>
    /// The floating part of the caster. Index 0 of each view is the prepare clip and index 1 the
    /// attack clip, and the caster reads HasArrived to tell which phase it is in.
    /// </summary>
    public sealed class SpellOrb : EffectSprite
    {

        private Vector2 random;
        private float endTimeConst;
        private TimeSpan TimeBeforeNextAttack, TimeUntilBeamTouchesGround;
        /// <summary>
        /// Only OnUpdate sets this, when the prepare clip ends; SpellCaster.Activate clears it.
        /// </summary>
        public bool HasArrived;
        private XNParticleSystem dustParticles;
        private SoundEffectInstance shootingLoopsound;
        private SoundEffect shootingLoopsoundConst;

        public SpellOrb()
        {

            AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/S/BigBeholderSPrepare"), new Vector2(33, 40), "1", 1f, XNAnimationFrameDirection.Forward, false));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/E/BigBeholderEPrepare"), new Vector2(36, 36), "1", 1f, XNAnimationFrameDirection.Forward, false));
            AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/N/BigBeholderNPrepare"), new Vector2(33, 36), "1", 1f, XNAnimationFrameDirection.Forward, false));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/E/BigBeholderEPrepare"), new Vector2(36, 36), "1", 1f, XNAnimationFrameDirection.Forward, false));

            GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            // The second clip added to each view becomes index 1, which SetAnimation(1) selects on
            // arrival.
            AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/S/BigBeholderSAttack"), new Vector2(35, 40), "1", 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/E/BigBeholderEAttack"), new Vector2(36, 36), "1", 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/N/BigBeholderNAttack"), new Vector2(35, 36), "1", 0.1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Sprites/NPC/GB/E/BigBeholderEAttack"), new Vector2(36, 36), "1", 0.1f, XNAnimationFrameDirection.Forward, true));

            // Mirroring is set per clip, so the Right attack clip needs its own flip.
            GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            SetView(SpriteView.Down);
            SetAnimation(0);

            dustParticles = new ExplosionParticles(Content.Load<Texture2D>("Circle"), 1);
            dustParticles.SortLevel = 2;

            SortLevel = 4;
            DepthSort = false;
            this.SetCollisionBox(new Vector2(this.Width / 20f), new Vector2(0, 45));

            shootingLoopsoundConst = Content.Load<SoundEffect>("Sounds/FMOD Design/Goruntu/beholder_attack_loop");
        }

        /// <summary>
        /// The orb prepares while its one-shot clip plays; once that is done it has arrived and
        /// loops its attack clip, and the caster fires (and can be hurt).
        /// </summary>
        public override void OnUpdate(TimeSpan gameTime)
        {
            base.OnUpdate(gameTime);
            // Once HasArrived is true this check stays false until Activate clears it, so the
            // switch happens once per preparation.
            if (Kind == EffectKind.Active && !HasArrived && AnimationController.IsFinished)
            {
                HasArrived = true;
                SetAnimation(1);
                Play(true);
            }
        }

        public override void Draw(TimeSpan gameTime, SpriteBatch spritebatch)
        {
            // Dust is drawn before the orb, so it sits beneath it in draw order.
            dustParticles.Draw(spritebatch);

            base.Draw(gameTime, spritebatch);


        }
    }
}
