/*
 * Places a turret sprite that fires pooled projectiles and resolves their hits while a proximity
 * trigger on a target tile is active. Launch sets everything up and must precede Tick; it puts the
 * turret 100 units along angle from the origin tile and aims shots the opposite way. Tick counts
 * down a 2 s reload while triggered and resets it when not, then always advances the live
 * projectiles. UpdateProjectiles checks each projectile against the hero, active effects,
 * explosive containers and the chest, in that order. Once a projectile is marked dead the later
 * checks are skipped, and it goes back to the pool after the loop.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using Core;

public sealed class BulletTurret : XNSprite
{
    private static Texture2D boltTexture;
    private static Texture2D fragmentTexture1;
    private static Texture2D fragmentTexture2;
    private static Texture2D sparkTexture;
    private static Texture2D sparkRingTexture;
    private XNPool<Projectile> projectiles;
    private TimeSpan fireTimer;
    private Vector2 fireDirection;
    private GameplayScreen screen;
    private TileSprite origin;
    private ProximitySprite trigger;
    public BulletTurret()
        : base()
    {
        this.SortLevel = 7;
        trigger = new ProximitySprite();
        // At most 10 projectiles can be in flight. Their sort level is set once here because
        // pooled items are reused rather than rebuilt.
        projectiles = new XNPool<Projectile>(10);
        foreach (XNPool<Projectile>.Node node in projectiles.AllNodes)
        {
            node.Item.SortLevel = 3;
        }
    }
    public static void LoadContent(ContentManager contentManager)
    {
        boltTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387818091));
        fragmentTexture1 = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387816890));
        fragmentTexture2 = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387816790));
        sparkTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387817988));
        sparkRingTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387818044));
    }
    public void Launch(GameplayScreen screen, TileSprite origin, TileSprite target, float angle)
    {
        base.Initialise(boltTexture);
        this.Position = origin.Position + XNMath.DirectionFromAngle(angle) * 100f;
        this.Rotation = angle;
        this.Scale = new Vector2(2f);
        // The turret sits at origin plus the angle's direction, so the negated direction points
        // shots from the turret back toward the origin tile.
        fireDirection = -XNMath.DirectionFromAngle(angle);
        // Clearing the pool drops any projectiles left over from an earlier Launch.
        projectiles.Clear();
        this.screen = screen;
        this.origin = origin;
        // Random.Next excludes its upper bound, so each offset component lies in -40..39; this
        // offset is passed to the trigger set on the target tile.
        Vector2 sparkOffset = new Vector2(XNMath.Random.Next(-40, 40), XNMath.Random.Next(-40, 40));
        trigger.ConfigureWithTextures(screen, target, sparkOffset, sparkTexture, sparkRingTexture, false, false, true);
    }
    public void Tick(TimeSpan gameTime)
    {
        trigger.CheckTrigger();
        if (trigger.IsTriggered)
        {
            // fireTimer starts at zero and is reset to zero whenever the trigger is off, so the
            // first shot after the trigger turns on fires on that same frame.
            fireTimer -= gameTime;
            // With the pool empty, the timer keeps going negative, so a shot fires as soon as a
            // projectile is returned; after each shot the next one waits 2 s.
            if (fireTimer.TotalSeconds <= 0 && projectiles.AvailableCount > 0)
            {
                Projectile projectile = projectiles.Get().Item;
                projectile.Initialize(screen, origin, fragmentTexture1, fragmentTexture2, 10, this.Position, fireDirection, 0.5f, 0f);
                fireTimer = TimeSpan.FromSeconds(2);
            }
        }
        else
        {
            fireTimer = TimeSpan.Zero;
        }
        // This call runs even when the trigger is off, so shots already in flight keep moving and
        // can still hit.
        UpdateProjectiles(gameTime);
    }
    private void UpdateProjectiles(TimeSpan gameTime)
    {
        Projectile projectile;
        int i;
        EffectSprite effect;
        ExplosiveContainer container;
        foreach (XNPool<Projectile>.Node node in projectiles.ActiveNodes)
        {
            projectile = node.Item;
            projectile.Update(gameTime);
            // A dashing or non-alive hero is not hit, and the projectile stays live so it can be
            // tested against the remaining targets.
            if (projectile.Phase != Projectile.BallPhase.Dead &&
                Hero.Instance.State == Hero.PlayerState.Alive &&
                !Hero.Instance.IsDashing &&
                XNMath.CirclesIntersect(Hero.Instance.BoundingCircle(), projectile.BoundingCircle()))
            {
                Hero.Instance.TakeHit(1, projectile.Velocity, true);
                projectile.Phase = Projectile.BallPhase.Dead;
            }
            if (projectile.Phase != Projectile.BallPhase.Dead)
            {
                // This loop does not stop at the first hit, so one projectile can damage every
                // overlapping active effect in the same frame; the container loop below behaves
                // the same way.
                for (i = 0; i < EffectSprite.ActiveEffects.Count; i++)
                {
                    effect = EffectSprite.ActiveEffects[i];
                    if (effect.Kind == EffectSprite.EffectKind.Active && XNMath.CirclesIntersect(effect.BoundingCircle(), projectile.BoundingCircle()))
                    {
                        effect.TakeHit(projectile.Damage, projectile.Velocity, 5f);
                        projectile.Phase = Projectile.BallPhase.Dead;
                    }
                }
            }
            if (projectile.Phase != Projectile.BallPhase.Dead)
            {
                foreach (XNPool<ExplosiveContainer>.Node containerNode in screen.explosiveContainers.ActiveNodes)
                {
                    container = containerNode.Item;
                    if (container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(container.BoundingCircle(), projectile.BoundingCircle()))
                    {
                        container.TakeHit(1, projectile.Velocity, false);
                        projectile.Phase = Projectile.BallPhase.Dead;
                    }
                }
            }
            // The chest is tested only when the screen has one and it is still in its Initalise
            // state.
            if (projectile.Phase != Projectile.BallPhase.Dead &&
                screen.hasChest &&
                screen.chest.State == Chest.ChestState.Initalise &&
                XNMath.CirclesIntersect(screen.chest.BoundingCircle(), projectile.BoundingCircle()))
            {
                screen.chest.Hit(1, projectile.Velocity);
                projectile.Phase = Projectile.BallPhase.Dead;
            }
            // Dead nodes are only flagged inside the loop and are returned by ReturnAllFlagged
            // afterwards, which keeps ActiveNodes unchanged while it is being enumerated.
            if (projectile.Phase == Projectile.BallPhase.Dead)
            {
                projectiles.FlagForReturn(node);
            }
        }
        projectiles.ReturnAllFlagged();
    }
    /// <summary>
    /// The turret is drawn first, then its trigger, then each live projectile.
    /// </summary>
    public override void Draw(SpriteBatch spriteBatch)
    {
        base.Draw(spriteBatch);
        trigger.Draw(spriteBatch);
        foreach (XNPool<Projectile>.Node node in projectiles.ActiveNodes)
        {
            node.Item.Draw(spriteBatch);
        }
    }
}
