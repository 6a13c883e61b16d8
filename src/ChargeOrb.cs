using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

/// <summary>
/// An orb is built once and reused: the constructor loads assets and Activate resets every
/// per-flight field. It charges in place, launches at the hero, then fires once through Explode or
/// Release. isFinished waits for its particles to drain.
/// </summary>
public sealed class ChargeOrb : XNSprite
{
    /// <summary>
    /// Shared by all orbs. LoadContent must run before the first orb is constructed, or every load
    /// in the constructor throws.
    /// </summary>
    private static ContentManager content;

    /// <summary>
    /// The enum that describes the orb types.
    /// </summary>
    public ChargeKind Kind;

    /// <summary>
    /// The level that this orb is in.
    /// </summary>
    private GameplayScreen screen;

    /// <summary>
    /// The grid tile that this orb is currently in.
    /// </summary>
    private TileSprite tile;

    /// <summary>
    /// The timer - if the orb is not dead it will explode after 5 seconds.
    /// </summary>
    private TimeSpan flightTime;

    /// <summary>
    /// The direction that the orb is moving in.
    /// </summary>
    private Vector2 direction;

    private float speed;
    private float pulse;
    private float pulseSpeed;

    /// <summary>
    /// Is the orb hurtling toward a target?
    /// </summary>
    private bool isLaunched;

    /// <summary>
    /// Is the orb dying?
    /// </summary>
    public bool hasFired;

    /// <summary>
    /// Is the orb dead?
    /// </summary>
    public bool isFinished;

    /// <summary>
    /// The elapsed time spent charging.
    /// </summary>
    private TimeSpan chargeTime;

    /// <summary>
    /// The circle sprite indicator that appears around this orb.
    /// </summary>
    private XNSprite circle;

    /// <summary>
    /// The particle system for the orb's trail.
    /// </summary>
    private XNParticleSystem trailParticles;

    /// <summary>
    /// The particle system for beams and explosions.
    /// </summary>
    private XNParticleSystem burstParticles;

    /// <summary>
    /// The tiles affected by the explosion.
    /// </summary>
    private List<TileSprite> affectedTiles;

    /// <summary>
    /// The colors used to draw the particle system.
    /// </summary>
    private Color primaryColour;
    private Color secondaryColour;

    /// <summary>
    /// The sounds played by the orbs.
    /// </summary>
    private SoundEffect spawnSound;
    private SoundEffect fireSound;

    public ChargeOrb()
    {
        // Load the sprite
        this.Initialise(content.Load<Texture2D>(StringResolver.ResolveString(-387817497)));
        this.SortLevel = 5;
        this.DepthSort = true;

        // Create circle sprite
        this.circle = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387828080)));
        this.circle.Scale = new Vector2(1.5f);
        this.circle.SortLevel = 7;

        this.trailParticles = new FallingEmberSystem(content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 50);
        this.trailParticles.SortLevel = 2;

        this.burstParticles = new LongBurstParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 5);
        this.burstParticles.SortLevel = 2;

        this.spawnSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387817525));
        this.fireSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387817517));

        // Capacity nine: the orb's own tile plus its eight neighbours, the most that Explode ever
        // collects.
        this.affectedTiles = new List<TileSprite>(9);
    }

    /// <summary>
    /// Sets the content manager used to load the orb's content.
    /// </summary>
    public static void LoadContent(ContentManager contentManager)
    {
        content = contentManager;
    }

    /// <summary>
    /// Activates the orb.
    /// </summary>
    public void Activate(ChargeKind kind, Vector2 position, GameplayScreen screen, TileSprite tile)
    {
        this.Kind = kind;
        this.screen = screen;
        this.tile = tile;

        // Only these three kinds set colours; any other value would keep the colours from the
        // previous activation.
        switch (this.Kind)
        {
            case ChargeKind.Directed:
                this.Colour = Color.PaleGoldenrod;
                this.primaryColour = Color.Gold;
                this.secondaryColour = Color.White;
                break;
            case ChargeKind.Linear:
                this.Colour = Color.LightSkyBlue;
                this.primaryColour = Color.LightSkyBlue;
                this.secondaryColour = Color.White;
                break;
            case ChargeKind.Swirling:
                this.Colour = Color.Red;
                this.primaryColour = Color.Red;
                this.secondaryColour = Color.White;
                break;
        }

        this.Position = position;
        this.Scale = Vector2.One;

        this.speed = 6.0f;
        this.pulse = 5.0f;
        this.pulseSpeed = 0.01f;

        this.isLaunched = false;
        this.hasFired = false;
        this.isFinished = false;
        this.flightTime = TimeSpan.Zero;
        this.chargeTime = TimeSpan.Zero;

        // Clear leftovers so a reused orb does not show the previous run's trail or burst.
        this.trailParticles.Clear();
        this.burstParticles.Clear();

        XNSound.Play(this.spawnSound, 1f, 0f, this.Position, screen.GetPlayer().Position);
    }

    /// <summary>
    /// Updates the sprite.
    /// </summary>
    public void UpdateCharge(TimeSpan gameTime)
    {
        if (!this.hasFired)
        {
            // Update sprite effects
            this.Scale = new Vector2(1f + 0.5f * (float)Math.Sin(this.pulse));
            this.pulse += gameTime.Milliseconds * this.pulseSpeed;

            if (!this.isLaunched)
            {
                // Grows per update, not per millisecond, so the charge length depends on update
                // rate. Going from 0.01 to 0.03 takes 67 updates, about 1.1 s at 60 updates per
                // second.
                this.pulseSpeed += 0.0003f;

                if (this.pulseSpeed >= 0.03f)
                {
                    // Aim is fixed at the hero's position at the moment of launch; after that the
                    // only steering is random wobble.
                    this.direction = XNMath.GetDirection(this.Position, Hero.Instance.Position);
                    this.isLaunched = true;
                }

                // One in five charge particles take the secondary colour.
                Color c = XNMath.Random.Next(5) == 1 ? this.secondaryColour : this.primaryColour;

                this.trailParticles.Add(this.Position, c, c, 0f, 0f);
                // chargeTime only grows while charging, so the 0.2 s threshold in Release measures
                // charging alone.
                this.chargeTime += gameTime;
            }
            else
            {
                // Wobble the direction.
                float orbit = XNMath.AngleFromDirection(this.direction) + XNMath.RandomBetween(-0.2f, 0.2f);
                this.direction = XNMath.DirectionFromAngle(orbit);

                // Move along both X and Y.
                this.screen.MoveWithCollision(ref this.tile, ref this.Position, ref this.direction, this.speed);

                // Chance to spawn particles.
                if (this.Kind == ChargeKind.Directed && XNMath.Random.Next(2) == 1)
                {
                    ParticleSystem2.Spawn(Particle.ParticleKind.Grey, 1, this.Position, -orbit, -orbit, this.screen, this.tile);
                }

                this.trailParticles.Add(this.Position, this.primaryColour, this.secondaryColour, 0f, 0f);
                this.flightTime += gameTime;

                // Flight is capped at five seconds; an orb that never reaches the hero still
                // explodes where it is.
                if (this.flightTime.TotalSeconds >= 5.0)
                {
                    this.Explode();
                }
            }

            // Does the damage intersect the player?
            this.CheckHit();
        }
        else
        {
            // The orb counts as finished only once both particle systems are empty, so trails and
            // bursts play out after its own sprite stops drawing.
            if (this.burstParticles.ActiveCount == 0 && this.trailParticles.ActiveCount == 0)
            {
                this.isFinished = true;
            }
        }

        // Updated in every state so particles keep draining after the orb has fired.
        this.trailParticles.Update(gameTime);
        this.burstParticles.Update(gameTime);
    }

    /// <summary>
    /// Checks if this orb's damage circle intersects the player. An orb that has already exploded
    /// this update (its flight time ran out) does not explode again.
    /// </summary>
    private void CheckHit()
    {
        if (!this.hasFired && this.isLaunched && XNMath.CircleRectangleIntersect(this.BoundingCircle(), Hero.Instance.BaseRectangle()))
        {
            this.Explode();
        }
    }

    /// <summary>
    /// Kills this orb and does it's effect.
    /// </summary>
    private void Explode()
    {
        // Blast radius of 200 around the orb, used by the Linear kind.
        Circle circle = new Circle(this.Position, 200f);

        switch (this.Kind)
        {
            // Directed does no damage; it only flashes the screen and vibrates the pad.
            case ChargeKind.Directed:
                GameScreen.Instance.StartFlash(Color.White);
                GameScreen.Instance.Vibrate(Hero.Instance.Player, 20f, TimeSpan.FromSeconds(0.2f));
                break;
            case ChargeKind.Linear:
                // Affect enemies
                for (int i = 0; i < EffectSprite.ActiveEffects.Count; i++)
                {
                    EffectSprite effect = EffectSprite.ActiveEffects[i];

                    // Dying effects are skipped. Every other effect in range gets TakeHit for 10,
                    // with the direction from the orb.
                    if (effect.Kind == EffectSprite.EffectKind.Dying || !XNMath.CirclesIntersect(effect.BoundingCircle(), circle)) continue;

                    effect.TakeHit(10, XNMath.GetDirection(this.Position, effect.Position), 15f);
                }

                // Affect hostile containers
                foreach (XNPool<ExplosiveContainer>.Node containerNode in this.screen.explosiveContainers.ActiveNodes)
                {
                    ExplosiveContainer container = containerNode.Item;

                    // Only hostile containers are damaged.
                    if (container.State != ExplosiveContainer.ContainerState.NOT_DESTROYED || !XNMath.CirclesIntersect(container.BoundingCircle(), circle)) continue;

                    container.TakeHit(10, XNMath.GetDirection(this.Position, container.Position), false);
                }

                if (this.screen.hasChest && this.screen.chest.State == Chest.ChestState.Initalise && XNMath.CirclesIntersect(this.screen.chest.BoundingCircle(), circle))
                {
                    this.screen.chest.Hit(10, XNMath.GetDirection(this.Position, this.screen.chest.Position));
                }

                // Affect lights
                foreach (XNPool<LightSprite>.Node lightNode in this.screen.lights.ActiveNodes)
                {
                    LightSprite light = lightNode.Item;

                    // Lights that are off or have already flashed are left alone.
                    if (light.State == LightState.NONE || light.HasFlashed || !XNMath.CirclesIntersect(light.BoundingCircle(), circle)) continue;

                    light.TakeDamage(1, XNMath.GetDirection(this.Position, light.Position));
                }

                // Affect spinners
                foreach (XNPool<SpinnerEnemy>.Node spinnerNode in this.screen.spinners.ActiveNodes)
                {
                    SpinnerEnemy spinner = spinnerNode.Item;

                    if (!XNMath.CirclesIntersect(spinner.BoundingCircle(), circle)) continue;

                    // Spinners take no damage; they are made to dash away from the orb.
                    spinner.Dash(XNMath.GetDirection(this.Position, spinner.Position));
                }

                this.burstParticles.Add(this.Position, Color.LightSkyBlue, Color.OrangeRed);

                GameScreen.Instance.StartFlash(Color.White);
                GameScreen.Instance.Vibrate(Hero.Instance.Player, 20f, TimeSpan.FromSeconds(0.5));
                break;
            case ChargeKind.Swirling:
                // Empty the list left over from any earlier explosion before collecting tiles.
                this.affectedTiles.Clear();

                Point point = this.tile.Cell;

                // The orb's own tile is always included, so the random picks below always have at
                // least one candidate.
                this.affectedTiles.Add(this.tile);

                if (!this.screen.IsBlocked(point.X - 1, point.Y)) this.affectedTiles.Add(this.screen.tiles[this.screen.map[point.X - 1, point.Y]]);

                if (!this.screen.IsBlocked(point.X - 1, point.Y - 1)) this.affectedTiles.Add(this.screen.tiles[this.screen.map[point.X - 1, point.Y - 1]]);

                if (!this.screen.IsBlocked(point.X, point.Y - 1)) this.affectedTiles.Add(this.screen.tiles[this.screen.map[point.X, point.Y - 1]]);
                if (!this.screen.IsBlocked(point.X + 1, point.Y - 1)) this.affectedTiles.Add(this.screen.tiles[this.screen.map[point.X + 1, point.Y - 1]]);

                if (!this.screen.IsBlocked(point.X + 1, point.Y)) this.affectedTiles.Add(this.screen.tiles[this.screen.map[point.X + 1, point.Y]]);

                if (!this.screen.IsBlocked(point.X + 1, point.Y + 1)) this.affectedTiles.Add(this.screen.tiles[this.screen.map[point.X + 1, point.Y + 1]]);

                if (!this.screen.IsBlocked(point.X, point.Y + 1)) this.affectedTiles.Add(this.screen.tiles[this.screen.map[point.X, point.Y + 1]]);
                if (!this.screen.IsBlocked(point.X - 1, point.Y + 1)) this.affectedTiles.Add(this.screen.tiles[this.screen.map[point.X - 1, point.Y + 1]]);

                // Nine hits drawn with replacement, so a tile can be hit more than once or not at
                // all. If only the orb's own tile is open, it takes all nine.
                int count = 9;

                for (int i = 0; i < count; i++)
                {
                    TileSprite tile = this.affectedTiles[XNMath.Random.Next(this.affectedTiles.Count)];

                    // A null entry is skipped without a redraw, so it lowers the hit total.
                    if (tile == null) continue;

                    this.screen.StrikeTile(tile, 1);
                }

                GameScreen.Instance.StartFlash(Color.White);
                GameScreen.Instance.Vibrate(Hero.Instance.Player, 20f, TimeSpan.FromSeconds(1));
                break;
        }

        // Ends the live phase; from now on UpdateCharge only waits for the particles to drain.
        this.hasFired = true;
    }

    /// <summary>
    /// Beams energy to a position.
    /// </summary>
    public void Release(Vector2 target)
    {
        // Ignored if charged for less than 0.2 s; the orb stays live and nothing is spent.
        if (this.chargeTime.TotalSeconds < 0.2f) return;

        // Particles and units are spread 0.5 rad either side of the angle of -target.
        float dir = XNMath.AngleFromDirection(-target);
        float minAngle = dir - 0.5f;
        float maxAngle = dir + 0.5f;

        switch (this.Kind)
        {
            case ChargeKind.Directed:
                this.burstParticles.Add(this.Position, Color.White, Color.LimeGreen);
                break;
            case ChargeKind.Linear:
                this.burstParticles.Add(this.Position, Color.White, Color.LightSkyBlue);

                // Spawn units or particles
                if (XNMath.Random.Next(5) == 1)
                {
                    PooledUnitSprite.SpawnAt(BeamKind.Note, this.Position, minAngle, maxAngle, this.screen, this.tile);
                }
                else
                {
                    ParticleSystem2.Spawn(Particle.ParticleKind.Red, 1, this.Position, minAngle, maxAngle, this.screen, this.tile);
                }
                
                break;
            case ChargeKind.Swirling:
                this.burstParticles.Add(this.Position, Color.White, Color.Red);
                break;
        }

        XNSound.Play(this.fireSound, 1f, 0f, this.Position, this.screen.GetPlayer().Position);

        // Release fires without calling Explode, so it never applies the blast effects.
        this.hasFired = true;
    }

    /// <summary>
    /// Draws the sprite.
    /// </summary>
    public override void Draw(SpriteBatch spriteBatch)
    {
        // After firing only the particles are drawn, so bursts outlive the orb's sprite.
        if (!this.hasFired)
        {
            // Draws circle sprite
            this.circle.Position = new Vector2(this.Position.X, this.Position.Y + 15);
            this.circle.Draw(spriteBatch);

            // Draw inner sprite 
            base.Draw(spriteBatch);
        }

        // Draws particle systems
        this.trailParticles.Draw(spriteBatch);
        this.burstParticles.Draw(spriteBatch);
    }

    /// <summary>
    /// Describes the AI of the orb.
    /// </summary>
    public enum ChargeKind
    {
        Directed,
        Linear,
        Swirling
    }
}
