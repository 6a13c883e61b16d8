/*
 * Runs one bolt attack on a three-slot projectile pool. Start fires a single lead ball. Tick moves
 * every live ball and tests it against the hero, other active effects, explosive containers and
 * the chest, and when the lead ball dies it splits into a fan of weaker fragments. A shared
 * particle trail follows every ball, and IsComplete turns true once no ball is left and the trail
 * has emptied. LoadContent must run before the constructor, because the trail is built from the
 * static trail texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class Bolt
{
    private XNPool<Projectile> projectilePool;
    private Projectile leadBall;
    private GameplayScreen map;
    private XNParticleSystem trail;
    private static Texture2D squareTexture;
    private static Texture2D craterTexture;
    private static Texture2D lineTexture;
    private static Texture2D trailTexture;
    private bool hasSplit;
    private EffectSprite owner;
    public bool IsComplete;

    public Bolt()
    {
        projectilePool = new XNPool<Projectile>(3);
        trail = new PurpleFlashSystem(trailTexture, 50);
        trail.SortLevel = 6;
    }

    public static void LoadContent(ContentManager content)
    {
        squareTexture = content.Load<Texture2D>("Chars/dark_red2");
        craterTexture = content.Load<Texture2D>("Chars/crater");
        lineTexture = content.Load<Texture2D>("Chars/DebugLine");
        trailTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387829320));
    }

    public void Start(EffectSprite owner, GameplayScreen map, TileSprite tile, Vector2 position, Vector2 direction, float speed)
    {
        this.owner = owner;
        this.map = map;

        // Clearing drops any balls from an earlier use, so the lead ball is the only active node
        // until the split.
        projectilePool.Clear();
        leadBall = projectilePool.Get().Item;
        // This passes damage 50, the given direction as velocity, speed as the Remaining
        // multiplier and a spin of 10. The nine-argument Initialize makes it a direct ball that
        // dies at its first wall.
        leadBall.Initialize(map, tile, squareTexture, lineTexture, 50, position, direction, speed, 10);

        hasSplit = false;
        IsComplete = false;
    }

    public void Tick(TimeSpan deltaTime)
    {
        foreach (XNPool<Projectile>.Node node in projectilePool.ActiveNodes)
        {
            bool hitSomething = false;
            Projectile ball = node.Item;
            ball.Update(deltaTime);

            // The hero always takes 1 damage here, whatever the ball's Damage, and a dashing hero
            // is not hit.
            if (ball.Phase != Projectile.BallPhase.Dead &&
                Hero.Instance.State == Hero.PlayerState.Alive &&
                !Hero.Instance.IsDashing &&
                XNMath.CirclesIntersect(Hero.Instance.BoundingCircle(), ball.BoundingCircle()))
            {
                Hero.Instance.TakeHit(1, ball.Velocity, true);
                ball.Phase = Projectile.BallPhase.Dead;
                hitSomething = true;
            }

            if (ball.Phase != Projectile.BallPhase.Dead)
            {
                // The loop keeps going after a hit, so every overlapping active effect other than
                // the owner takes the ball's damage in the same tick.
                for (int i = 0; i < EffectSprite.ActiveEffects.Count; i++)
                {
                    EffectSprite effect = EffectSprite.ActiveEffects[i];
                    if (effect != owner &&
                        effect.Kind == EffectSprite.EffectKind.Active &&
                        XNMath.CirclesIntersect(effect.BoundingCircle(), ball.BoundingCircle()))
                    {
                        effect.TakeHit(ball.Damage, ball.Velocity, 5f);
                        ball.Phase = Projectile.BallPhase.Dead;
                        hitSomething = true;
                    }
                }
            }

            if (ball.Phase != Projectile.BallPhase.Dead)
            {
                foreach (XNPool<ExplosiveContainer>.Node containerNode in map.explosiveContainers.ActiveNodes)
                {
                    ExplosiveContainer container = containerNode.Item;
                    if (container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(container.BoundingCircle(), ball.BoundingCircle()))
                    {
                        container.TakeHit(1, ball.Velocity, false);
                        ball.Phase = Projectile.BallPhase.Dead;
                        hitSomething = true;
                    }
                }
            }

            if (ball.Phase != Projectile.BallPhase.Dead &&
                map.hasChest &&
                map.chest.State == Chest.ChestState.Initalise &&
                XNMath.CirclesIntersect(map.chest.BoundingCircle(), ball.BoundingCircle()))
            {
                map.chest.Hit(1, ball.Velocity);
                ball.Phase = Projectile.BallPhase.Dead;
                hitSomething = true;
            }

            if (ball.Phase == Projectile.BallPhase.Dead)
            {
                projectilePool.FlagForReturn(node);

                // Before the split the only ball is the lead ball. A wall bounce has already
                // flipped one velocity component, and a hit on a target negates the whole
                // velocity, so either way the fragments fan back from what stopped it.
                if (!hasSplit && hitSomething)
                {
                    leadBall.Velocity = -leadBall.Velocity;
                }
            }

            trail.Add(ball.Position,
                ball.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f),
                ball.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f));
        }
        projectilePool.ReturnAllFlagged();

        if (leadBall.Phase == Projectile.BallPhase.Dead && !hasSplit)
        {
            float angle = XNMath.AngleFromDirection(leadBall.Velocity);
            // The lead ball was just returned, so this is normally all three slots. With angle a,
            // fragment i heads at a - π/4 + i·π/4, giving a - π/4, a and a + π/4; each fragment
            // deals 5 damage at speed 0.3.
            int count = projectilePool.AvailableCount;

            for (int i = 0; i < count; i++)
            {
                projectilePool.Get().Item.Initialize(leadBall.Map, leadBall.CurrentTile, craterTexture, lineTexture, 5,
                    leadBall.Position,
                    XNMath.DirectionFromAngle(angle - MathHelper.PiOver4 + i * MathHelper.PiOver4),
                    0.3f, 10);
            }

            hasSplit = true;
        }

        trail.Update(deltaTime);

        // 50 is the trail's capacity from the constructor, so all of its particles must have
        // expired as well.
        if (projectilePool.ActiveCount == 0 && trail.AvailableCount == 50)
        {
            IsComplete = true;
        }
    }

    public void Render(SpriteBatch sb)
    {
        trail.Draw(sb);

        foreach (XNPool<Projectile>.Node node in projectilePool.ActiveNodes)
        {
            node.Item.Draw(sb);
        }
    }
}
