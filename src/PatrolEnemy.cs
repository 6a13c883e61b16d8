/*
 * Drives an enemy that wanders until it is touched or hit, then runs a timed search: it jitters
 * about and spins over and over, and at the end of each spin it strikes a circle near itself and
 * leaps. Update is a state machine over the spinning, resting, charging and searching flags and
 * four TimeSpan timers. HandleEvent and TakeHit share these timers, and each starts a search once
 * the chargeTime cooldown has run out. Activate must run before Update, because it sets speed and
 * health and clears all of that state. On death, three Leg fragments are launched; Update and Draw
 * then animate and render them while the enemy is dying.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;
using System;

public sealed partial class PatrolEnemy : EffectSprite
{
    /// <summary>
    /// Three fragments, one per leg texture, which sit unused until Die launches them.
    /// </summary>
    private Leg[] legs;

    #region IdleSearching Members

    /// <summary>
    /// Both are multiplied by elapsed milliseconds, so they are distances per millisecond: speed
    /// for search movement and leapSpeed for the thrust at the end of a spin.
    /// </summary>
    private float speed;
    private float leapSpeed;

    /// <summary>
    /// spinning covers a whole spin. While resting is false the spin animation plays; once it
    /// finishes, resting marks the 0.1 s pause after the strike.
    /// </summary>
    private bool spinning;
    private bool resting;
    private bool searching;

    /// <summary>
    /// Set only by TakeHit, always together with searching. While true it replaces the search
    /// branch in Update for 0.5 s, then it clears itself and reverses Heading.
    /// </summary>
    private bool charging;

    /// <summary>
    /// chargeTime times the charge, and during plain patrol it also serves as the cooldown.
    /// spinTime counts down to the next spin while searching and times the rest after a strike.
    /// </summary>
    private TimeSpan chargeTime;
    private TimeSpan spinTime;

    /// <summary>
    /// searchTime ends a search after 2 s; patrolTime paces the random turns at 0.5 s.
    /// </summary>
    private TimeSpan searchTime;
    private TimeSpan patrolTime;

    #endregion

    SoundEffect bossLeap;
    SoundEffect bossHit;
    /// <summary>
    /// Passed to each hit-sound call and replaced by its result, so successive hits share one
    /// instance.
    /// </summary>
    SoundEffectInstance bossHitInstance;

    public PatrolEnemy() :base()
    {
        // GetAnimation(view, 0) and (view, 1) show that each view keeps its animations in the
        // order added. Index 0 is the idle set, built with true as the final argument; index 1 is
        // the spin set, built with false. SetAnimation(0) and SetAnimation(1) in Update depend on
        // this order.
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Visual/bossUp"), new Vector2(39, 57), "back_idle", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Visual/bossSide"), new Vector2(42, 56), "right_idle", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Visual/bossDown"), new Vector2(40, 54), "front_idle", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Visual/bossSide"), new Vector2(42, 56), "left_idle", 0.1f, XNAnimationFrameDirection.Forward, true));

        // Right reuses the side texture that Left uses, so its idle is mirrored; the spin set
        // below is mirrored in the same way.
        GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Visual/bossNotInRangeUp"), new Vector2(44, 80), "back_notInRange", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Visual/bossNotInRangeDiagonalUp"), new Vector2(74, 49), "right_notInRange", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Visual/bossNotInRangeDown"), new Vector2(40, 74), "front_notInRange", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Visual/bossNotInRangeDiagonalUp"), new Vector2(74, 49), "left_notInRange", 0.1f, XNAnimationFrameDirection.Forward, false));

        GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

        Scale = new Vector2(1.3f, 1.3f);

        SetView(SpriteView.Up);
        SetAnimation(0);

        legs = new Leg[3];
        for (int i = 0; i < 3; i++)
        {
            // Loads the textures leg0, leg1 and leg2 in turn.
            legs[i] = new Leg(Content.Load<Texture2D>("Visual/leg" + i.ToString()));
        }

        bossLeap = Content.Load<SoundEffect>("Sound/bossLeap");
        bossHit = Content.Load<SoundEffect>("Sound/bossHit");

        SetCollisionBox(new Vector2(Width / 20f, Width / 20f), new Vector2(0, 32));

        PointDrops = 5;
    }

    public override void Activate(GameplayScreen level, TileSprite tile)
    {
        // Every flag and timer is cleared below, so each activation starts in plain patrol with no
        // spin, charge or cooldown carried over.
        base.Activate(level, tile);
        speed = 0.1f;
        leapSpeed = 1f;
        Health = 12;
        Play(true);

        #region IdleSearching Members

        chargeTime = TimeSpan.Zero;
        spinTime = TimeSpan.Zero; 
        searchTime = TimeSpan.Zero;
        patrolTime = TimeSpan.Zero;

        spinning = false;
        resting = false;
        searching = false;
        charging = false;

        #endregion
    }

    public override void Update(TimeSpan elapsedTime)
    {
        base.Update(elapsedTime);

        // Paused or inactive enemies skip the whole state machine; only a dying one updates its
        // legs.
        if(Kind == EffectKind.Active && !IsPaused)
        {
            if(spinning)
            {
                if(!resting)
                {
                    // The spin animation stays finished across frames, so resting is set in the
                    // same step; otherwise Strike and the leap sound would repeat every frame.
                    if (AnimationController.IsFinished)
                    {
                        Strike();
                        resting = true;
                        spinTime = TimeSpan.Zero;
                        XNSound.Play(bossLeap, 1, -1, Position, Owner.GetPlayer().Position);
                    }
                }
                else
                {
                    // After 0.1 s of rest the enemy returns to idle. It is still searching, so the
                    // search branch resumes with spinTime at zero.
                    spinTime += elapsedTime;
                    if(spinTime.TotalSeconds > 0.1f)
                    {
                        SetAnimation(0);
                        spinning = false;
                        resting = false;
                        spinTime = TimeSpan.Zero;
                    }
                }

                // Leap thrust is applied only while the rest timer is still under 0.01 s, which is
                // normally just the frame the spin ends, since that step sets resting and zeroes
                // spinTime first. It uses elapsedTime.Milliseconds (0–999), so a 16 ms frame adds
                // Heading * 16.
                if(AnimationController.IsFinished && spinTime.TotalSeconds < 0.01f)
                {
                    Move(Heading * (leapSpeed * elapsedTime.Milliseconds));
                }
            }
            else if(charging)
            {
                // searchTime does not advance during the charge, so the 2 s search starts only
                // after these 0.5 s.
                chargeTime += elapsedTime;
                if (chargeTime.TotalSeconds >= 0.5f)
                {
                    charging = false;
                    chargeTime = TimeSpan.Zero;
                    Heading = -Heading;
                }
            }
            else
            {
                patrolTime += elapsedTime;
                if (searching)
                {
                    searchTime += elapsedTime;
                    // searchTime advances only in this branch, not during spins, rests or charges.
                    // Over 2 s of search time, with a spin every 0.15 s, about 2 / 0.15 ≈ 13 spins
                    // fit.
                    if (searchTime.TotalSeconds >= 2)
                    {
                        searching = false;
                    }
                    else
                    {
                        spinTime += elapsedTime;
                        // Starting the spin switches to animation 1; the spinning branch then
                        // waits for it to finish before striking.
                        if (spinTime.TotalSeconds >= 0.15f)
                        {
                            SetAnimation(1);
                            spinTime = TimeSpan.Zero;
                            spinning = true;
                        }
                        else
                        {
                            // Each frame turns the heading by a random amount within ±0.1 rad, so
                            // the path wobbles rather than running straight.
                            Heading = XNMath.DirectionFromAngle(
                                XNMath.AngleFromDirection(Heading) + XNMath.RandomBetween(-0.1f, 0.1f));

                           // At speed 0.1 a 16 ms frame adds Heading * 1.6.
                           Move(Heading * speed * elapsedTime.Milliseconds);

                            // A new random heading is picked every 0.5 s of patrolTime, both while
                            // searching and when the enemy meets a wall.
                            if (patrolTime.TotalSeconds > 0.5f)
                            {
                                Heading = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
                                patrolTime = TimeSpan.Zero;
                            }
                        }
                    }
                }
                else
                {
                    // Plain patrol: the searching movement, spins and strikes are all skipped
                    // here.
                    Wander(elapsedTime);
                    // chargeTime grows only while plain patrolling. It acts as a cooldown:
                    // contact needs more than 1 s of it and a hit needs more than 0.5 s before
                    // searching starts.
                    chargeTime += elapsedTime;
                }
            }
        }
        else if(Kind == EffectKind.Dying)
        {
            foreach (Leg leg in legs)
            {
                leg.Update(elapsedTime);
            }   
        }
    }

    protected override void Move(float seconds)
    {
        // The base knockback step is suppressed while spinning or charging so it does not fight
        // the leap or retreat.
        if (!spinning && !charging)
        {
            base.Move(seconds);
        }
    }

    public override void ActivateMode(AttackType type, bool lasting)
    {
        base.ActivateMode(type, lasting);
        if (HasMode)
        {
            // A status mode cancels every mode and returns to the idle animation; the rest after a
            // spin goes too, so the next spin strikes.
            spinning = false;
            resting = false;
            charging = false;
            searching = false;
            SetAnimation(0);
        }
    }

    protected override void HandleEvent(CollisionKind kind)
    {
        base.HandleEvent(kind);

        if (kind != CollisionKind.Wall)
        {
            // Any collision other than a wall can start a search, but only after more than 1 s of
            // plain patrol. searching is checked so that an ongoing search is not restarted.
            if (!searching && chargeTime.TotalSeconds > 1d)
            {
                searchTime = TimeSpan.Zero;
                searching = true;
                chargeTime = TimeSpan.Zero;
            }
        }
        else
        {
            // A wall turn is rate-limited by the same 0.5 s patrolTime as the search turns; a
            // second wall contact sooner keeps the current heading.
            if (patrolTime.TotalSeconds > 0.5f)
            {
                Heading = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
                patrolTime = TimeSpan.Zero;
            }
        }
    }

    public override DamageResult TakeHit(int damage, Vector2 direction, float force)
    {
        DamageResult result = DamageResult.None;

        result = base.TakeHit(damage, direction, force);

        if (result == DamageResult.Hit)
        {
            // Only a hit that does damage plays the sound, with a random argument between 0.1 and
            // 0.2.
            if (damage > 0)
            {
                bossHitInstance = XNSound.PlayIfFinished(bossHitInstance, "Sound/bossHit", 1, XNMath.RandomBetween(0.1f, 0.2f), Position, Owner.GetPlayer().Position);
            }                    
        }

        // This runs whatever base.TakeHit returned, so even a hit with no damage can start a
        // charge, once chargeTime exceeds 0.5 s of patrol. patrolTime is zeroed so the first
        // random turn waits a further 0.5 s.
        if (!searching && chargeTime.TotalSeconds > 0.5f)
        {
            searchTime = TimeSpan.Zero;
            searching = true;
            chargeTime = TimeSpan.Zero;
            charging = true;
            patrolTime = TimeSpan.Zero;
        }

        return result;
    }

    public override void Die(Vector2 direction)
    {
        base.Die(direction);

        foreach (Leg leg in legs)
        {
            // Every leg flies roughly along the killing direction, each spread by its own random
            // offset within ±1 rad.
            float angle = XNMath.AngleFromDirection(direction);
            leg.Launch(Position, XNMath.DirectionFromAngle(angle + XNMath.RandomBetween(-1f, 1f)), Owner, Tile);
        }

        XNSound.Play(bossHit, 1, 0, Position, Owner.GetPlayer().Position);
    }

    private void Strike()
    {
        // If View matches none of the cases below, this default circle is used as the strike area.
        Circle attackArea = new Circle();

        // The strike circle has radius 20, and its centre lies 50 units from Position along the
        // axis picked by View.
        switch (View)
        {
            case SpriteView.Down:
                attackArea = new Circle(new Vector2(Position.X, Position.Y - 50), 20);
                break;
            case SpriteView.Left:
                attackArea = new Circle( new Vector2(Position.X + 50, Position.Y ), 20);
                break;
            case SpriteView.Up:
                attackArea = new Circle(new Vector2(Position.X, Position.Y + 50), 20);
                break;
            case SpriteView.Right:
                attackArea = new Circle(new Vector2(Position.X - 50, Position.Y), 20);
                break;
        }

        // The player takes 2 damage; every other target below takes 1.
        if (Hero.Instance.State != Hero.PlayerState.Dead)
        {
            //Damage Player
            if (XNMath.CirclesIntersect(Hero.Instance.GetPickupCircle(), attackArea))
            {
                Hero.Instance.TakeHit(2, XNMath.GetDirection(Position, Hero.Instance.Position), true);
            }
        }

        foreach (var n in Owner.explosiveContainers.ActiveNodes)
        {
            ExplosiveContainer m = n.Item;
            // Containers already destroyed are skipped, so they are not hit again.
            if (m.State == ExplosiveContainer.ContainerState.NOT_DESTROYED)
            {
                if (XNMath.CirclesIntersect(m.BoundingCircle(), attackArea))
                {
                    m.TakeHit(1, XNMath.GetDirection(Position, m.Position), false);
                }
            }
        }

        if (Owner.hasChest)
        {
            // Only a chest still in its Initalise state can be hit.
            if (Owner.chest.State == Chest.ChestState.Initalise)
            {
                var c = Owner.chest;
                if (XNMath.CirclesIntersect(c.BoundingCircle(), attackArea))
                {
                    c.Hit(1, XNMath.GetDirection(Position, c.Position));
                }
            }
        }

        for (int i = 0; i < ActiveEffects.Count; i++)
        {
            EffectSprite e = ActiveEffects[i];
            // The cast to object forces a reference comparison, ignoring any == operator, so the
            // enemy never strikes itself.
            if ((object)e != this)
            {
                // Dying effects are skipped; each other effect in range takes 1 damage with force
                // 10.
                if (e.Kind != EffectKind.Dying)
                {
                    if (XNMath.CirclesIntersect(e.BoundingCircle(), attackArea))
                    {
                        e.TakeHit(1, XNMath.GetDirection(Position, e.Position), 10);
                    }
                }
            }
        }
    }

    public override RectangleF BaseRectangle()
    {
        // The base is 36 units wide, centred on X, and runs 30 units down from Y to Y + 30.
        return new RectangleF(Position.X - 18, Position.Y, 36, 30);
    }

    public override void Draw(TimeSpan elapsedTime, SpriteBatch spriteBatch)
    {
        base.Draw(elapsedTime, spriteBatch);

        // Legs are drawn after the body, and only while dying, the same span in which Update moves
        // them.
        if (Kind == EffectKind.Dying)
        {
            foreach (Leg leg in legs)
            {
                leg.Draw(spriteBatch);
            }
        }
    }

    #region Nested Leg Class

    private sealed partial class Leg : XNSprite
    {
        private GameplayScreen level;
        private TileSprite currentTile;
        private Vector2 velocity;
        private float rotationSpeed;

        private bool isFlying;

        public Leg( Texture2D texture) : base(texture)
        {
            SortLevel = 7;
        }

        /// <summary>
        /// Throws the fragment from position along direction at 2 to 10 units a step, spinning.
        /// </summary>
        public void Launch(Vector2 position, Vector2 direction, GameplayScreen screen, TileSprite tile)
        {
            level = screen;
            currentTile = tile;
            Position = position;
            // Launch speed is 2 to 10 units per step. Spin is ±0.3 rad per frame and is not scaled
            // by frame time.
            velocity = direction * XNMath.RandomBetween(2f, 10f);
            rotationSpeed = XNMath.RandomBetween(-0.3f, 0.3f);
            isFlying = true;
        }

        /// <summary>
        /// Flies over the floor, kept out of walls by its collision move, and slows by 10
        /// units a step each second until it lies still.
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            if (isFlying)
            {
                // step is never zero here: it starts at 2 or more, and isFlying clears as soon as
                // it drops to zero or below, so the division stays valid.
                float step = velocity.Length();
                Vector2 heading = velocity / step;
                Vector2 position = Position;
                // MoveWithCollision takes tile, position and heading by ref and can change them,
                // so the position is copied back and the returned heading is used to rebuild
                // velocity.
                level.MoveWithCollision(ref currentTile, ref position, ref heading, step);
                Position = position;
                Rotation += rotationSpeed;
                // At 16 ms a frame, step drops by 0.16. A leg launched at 10 stops after about 1
                // s; one launched at 2 stops after about 0.2 s.
                step -= 0.01f * elapsed.Milliseconds;
                isFlying = step > 0f;
                velocity = heading * step;
            }
        }
    }

    #endregion
}
