/*
 * A mine enemy that walks toward the hero when within 200 units, wanders otherwise, and becomes a
 * timed bomb once struck. TakeHit arms it and switches to the fast attack animations. OnUpdate
 * then stops its movement and counts a two-second fuse before calling Die. Die plays the blast and
 * damages the hero, other effects, containers, the chest and lights around it. Activate has to run
 * before updates, because it resets the fuse, the arming flag, health and both particle systems.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class DetonatingMine : EffectSprite
{
    /// <summary>
    /// The speed at which the mine chases the player.
    /// </summary>
    private float speed;

    /// <summary>
    /// The direction towards the player.
    /// </summary>
    private Vector2 chaseDirection;

    /// <summary>
    /// The particle system for the smoke trail.
    /// </summary>
    private XNParticleSystem smokeParticles;

    /// <summary>
    /// The particle system for the explosion.
    /// </summary>
    private XNParticleSystem explosionParticles;

    /// <summary>
    /// The elapsed time since the mine was armed.
    /// </summary>
    private TimeSpan armedTime;

    /// <summary>
    /// Set from the first hit until the next Activate. While it is set, the mine neither chases nor
    /// wanders, its fuse runs, and its smoke turns red.
    /// </summary>
    private bool isArmed;

    /// <summary>
    /// The explode sound effect.
    /// </summary>
    private SoundEffect explodeSound;

    /// <summary>
    /// Each view gets two animations in the order they are added. Index 0 is the slow idle cycle at
    /// 0.3 per frame, and index 1 is the fast attack cycle at 0.05. SetAnimation(0) and
    /// SetAnimation(1) choose between them.
    /// </summary>
    public DetonatingMine()
    {
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down,
            new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387821532)),
                new Vector2(35, 55),
                StringResolver.ResolveString(-387826395),
                0.3f,
                XNAnimationFrameDirection.Forward,
                true));

        // Left and Right share one texture, and only the Left animations are flipped below, so
        // this sheet faces right.
        this.AddAnimation(XN4DirectionSprite.SpriteView.Left,
            new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387821541)),
                new Vector2(34, 52),
                StringResolver.ResolveString(-387826371),
                0.3f,
                XNAnimationFrameDirection.Forward,
                true));

        this.AddAnimation(XN4DirectionSprite.SpriteView.Up,
            new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387821442)),
                new Vector2(33, 52),
                StringResolver.ResolveString(-387826379),
                0.3f,
                XNAnimationFrameDirection.Forward,
                true));

        this.AddAnimation(XN4DirectionSprite.SpriteView.Right,
            new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387821541)),
                new Vector2(34, 52),
                StringResolver.ResolveString(-387826419),
                0.3f,
                XNAnimationFrameDirection.Forward,
                true));

        // Index 0 flips the idle Left animation, the first one added to that view.
        this.GetAnimation(XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Attacking
        this.AddAnimation(XN4DirectionSprite.SpriteView.Down,
            new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387821476)),
                new Vector2(35, 55),
                StringResolver.ResolveString(-387825731),
                0.05f,
                XNAnimationFrameDirection.Forward,
                true));

        this.AddAnimation(XN4DirectionSprite.SpriteView.Left,
            new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387821388)),
                new Vector2(34, 52),
                StringResolver.ResolveString(-387825695),
                0.05f,
                XNAnimationFrameDirection.Forward,
                true));

        this.AddAnimation(XN4DirectionSprite.SpriteView.Up,
            new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387821332)),
                new Vector2(33, 52),
                StringResolver.ResolveString(-387825708),
                0.05f,
                XNAnimationFrameDirection.Forward,
                true));

        this.AddAnimation(XN4DirectionSprite.SpriteView.Right,
            new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387821388)),
                new Vector2(34, 52),
                StringResolver.ResolveString(-387829715),
                0.05f,
                XNAnimationFrameDirection.Forward,
                true));

        // Index 1 flips the attack Left animation in the same way, the second one added to that
        // view.
        this.GetAnimation(XN4DirectionSprite.SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Set the default view and animation
        this.SetView(XN4DirectionSprite.SpriteView.Down);
        // The mine starts on the idle set, and TakeHit moves it to index 1 when it is armed.
        this.SetAnimation(0);

        // Create the particle system - smoke particles
        this.smokeParticles = new GreenSmokeParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 50);
        this.smokeParticles.SortLevel = 6;

        // Create the particle system - attack aftermath
        this.explosionParticles = new ExplosionParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 1);
        this.explosionParticles.SortLevel = 2;

        // Set the properties
        this.SetCollisionBox(new Vector2(this.Width/20f), new Vector2(0f, 52f));

        // Set the sounds
        this.explodeSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387829616));

        this.PointDrops = 5;
    }

    /// <summary>
    /// Activates the mine in the provided grid tile.
    /// </summary>
    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);

        // Speed is multiplied by the frame's milliseconds. At 16 ms a frame, the mine moves 0.1 ×
        // 16 = 1.6 units along its chase direction.
        this.speed = 0.1f;

        this.Health = 9;

        this.Play(true);
        this.SetGlow(Color.Red, 0.4f, 1.2f, 2.0f, 6.0f, true);

        this.armedTime = TimeSpan.Zero;

        this.Scale = new Vector2(2f);

        this.Frame = 5;

        this.isArmed = false;

        this.Modes.SetExcluded(new AttackType[] {
            AttackType.Marked,
            AttackType.Stunned,
            AttackType.Slowed,
            AttackType.Blasted });

        // Clearing both systems drops particles left from an earlier activation, so old smoke or a
        // past blast does not appear at the new spot.
        this.smokeParticles.Clear();
        this.explosionParticles.Clear();
    }

    /// <summary>
    /// Updates the monster.
    /// </summary>
    public override void OnUpdate(TimeSpan gameTime)
    {
        base.OnUpdate(gameTime);

        // Movement, the fuse and new smoke happen only while Active. The particle updates at the
        // end run in every state.
        if (this.Kind == EffectKind.Active)
        {
            // While paused, movement and the fuse stop, but smoke is still added below.
            if (!this.IsPaused)
            {
                // Run toward the target
                if (this.isArmed)
                {
                    // The fuse counts only unpaused Active frames. Die runs on the first frame the
                    // total reaches 2 seconds, which is about 125 frames at 16 ms each.
                    this.armedTime += gameTime;

                    // Die off
                    if (this.armedTime.TotalSeconds >= 2)
                    {
                        // Goes through Die, which produces the blast.
                        this.Die(Vector2.Zero);
                    }
                }
                else if (Vector2.Distance(Hero.Instance.Position, this.Position) <= 200f)
                {
                    // The direction is recomputed every frame, so the mine keeps turning toward a
                    // moving hero.
                    this.chaseDirection = Hero.DirectionToPlayer(this.Position);

                    this.Move(this.chaseDirection*(this.speed*gameTime.Milliseconds));
                }
                else
                {
                    this.Wander(gameTime);
                }
            }

            // Add particle
            if (this.isArmed)
            {
                // Smoke spawns 50 units below Position with a random horizontal offset. Armed
                // smoke runs from red to orange-red, and unarmed smoke uses the system's own
                // colours.
                this.smokeParticles.Add(new Vector2(this.Position.X + XNMath.Random.Next(-15, 15), this.Position.Y + 50),
                    Color.Red, Color.OrangeRed);
            }
            else
            {
                this.smokeParticles.Add(new Vector2(this.Position.X + XNMath.Random.Next(-15, 15), this.Position.Y + 50));
            }
        }

        // Update the systems
        this.smokeParticles.Update(gameTime);
        // These updates sit outside the Active check so the explosion and remaining smoke keep
        // playing out after Die.
        this.explosionParticles.Update(gameTime);
    }

    /// <summary>
    /// Arms the mine when it is hit.
    /// </summary>
    public override DamageResult TakeHit(int damage, Vector2 direction, float knockback)
    {
        // Only the first hit arms the mine and swaps the animation. Later hits do not restart the
        // fuse, since armedTime is reset only in Activate.
        if (!this.isArmed)
        {
            this.SetAnimation(1);

            this.isArmed = true;
        }

        // The hit's damage still goes to the base, so arming does not absorb the hit.
        return base.TakeHit(damage, direction, knockback);
    }

    /// <summary>
    /// Kills and disposes of the monster.
    /// </summary>
    public override void Die(Vector2 direction)
    {
        // The base death runs first, and the blast effects follow at the mine's current Position.
        base.Die(direction);

        this.explosionParticles.Add(this.Position);

        XNSound.Play(this.explodeSound, 1f, 0f, this.Position, this.Owner.GetPlayer().Position);

        // Bump enemies
        Circle circle = new Circle(this.Position, 150f);

        // The hero is tested against a smaller 100-unit circle and takes 3 damage. Everything else
        // uses the 150-unit circle built above.
        if (XNMath.CirclesIntersect(Hero.Instance.BoundingCircle(), new Circle(this.Position, 100f)))
        {
            Hero.Instance.TakeHit(3, XNMath.GetDirection(this.Position, Hero.Instance.Position), true);
        }

        // Affect enemies
        for (int i = 0; i < EffectSprite.ActiveEffects.Count; i++)
        {
            EffectSprite effect = EffectSprite.ActiveEffects[i];

            // Effects that are already dying are skipped. Each other effect whose circle touches
            // the 150-unit blast takes 10 damage, pushed away from the mine with knockback 15.
            if (effect.Kind == EffectKind.Dying || !XNMath.CirclesIntersect(effect.BoundingCircle(), circle)) continue;

            effect.TakeHit(10, XNMath.GetDirection(this.Position, effect.Position), 15f);
        }

        // Affect containers
        foreach (XNPool<ExplosiveContainer>.Node containerNode in this.Owner.explosiveContainers.ActiveNodes)
        {
            ExplosiveContainer container = containerNode.Item;

            // Only containers still in the NOT_DESTROYED state and overlapping the blast take the
            // 10 damage.
            if (container.State != ExplosiveContainer.ContainerState.NOT_DESTROYED || !XNMath.CirclesIntersect(container.BoundingCircle(), circle)) continue;

            container.TakeHit(10, XNMath.GetDirection(this.Position, container.Position), false);
        }

        // Affect the keeper
        if (this.Owner.hasChest && this.Owner.chest.State == Chest.ChestState.Initalise && XNMath.CirclesIntersect(this.Owner.chest.BoundingCircle(), circle))
        {
            // The chest is struck only when the level has one, it is still in the Initalise state,
            // and its circle overlaps the blast.
            this.Owner.chest.Hit(10, XNMath.GetDirection(this.Position, this.Owner.chest.Position));
        }

        // Affect lights
        foreach (XNPool<LightSprite>.Node lightNode in this.Owner.lights.ActiveNodes)
        {
            LightSprite light = lightNode.Item;

            // Lights whose state is NONE, or that have already flashed, are left alone.
            if (light.State != LightState.NONE && !light.HasFlashed && XNMath.CirclesIntersect(light.BoundingCircle(), circle))
            {
                // The push direction runs from the blast centre to the centre of the light's
                // bounding circle, rather than between the two positions.
                light.TakeDamage(1, XNMath.GetDirection(circle.Center, light.BoundingCircle().Center));
            }
        }
    }

    public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
    {
        // Both particle systems are submitted before the mine's own sprite.
        this.smokeParticles.Draw(spriteBatch);
        this.explosionParticles.Draw(spriteBatch);

        base.Draw(gameTime, spriteBatch);
    }
}
