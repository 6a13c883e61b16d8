/*
 * Drives a guarded knight enemy that chases the player, turns aside hits from one side and answers
 * them with recoils, counter-charges or a rune launch. Update runs one branch per frame: the
 * recoil timer, the charge (wind-up, Strike, pause, short lunge along launchDir), or chase and
 * wander. It then spins the rune if one is active. TakeHit uses damage, View and the hit's
 * direction to decide whether a hit lands, is deflected or is blocked, and it may start a charge
 * or call Launch. Launch sets isRuned, which changes recoil length, animations, block odds and
 * chase speed until the next Activate. The shown paths never set isRecoiling and isFarAttacking
 * together, and Update checks recoil first.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class Charger2 : EffectSprite
{
    /// <summary>
    /// Chase speed in units per millisecond. Activate sets 0.03 and Launch raises it to 0.1, so a
    /// 16 ms frame moves the knight 0.48 or 1.6 units.
    /// </summary>
    private float speed;
    /// <summary>
    /// Lunge speed in units per millisecond. At 1, a 16 ms frame of lunge moves 16 units.
    /// </summary>
    private float launchSpeed;
    /// <summary>
    /// Update re-aims this at the player on every chase frame, and a counter-charge sets it to
    /// -direction. A charge started by HandleEvent lunges along whatever value it already holds.
    /// </summary>
    Vector2 launchDir;
    /// <summary>
    /// Counts hits turned aside while unruned. The tenth one calls Launch, and Activate zeroes it.
    /// </summary>
    int attackTimes;
    /// <summary>
    /// Set only by Launch and cleared only by Activate.
    /// </summary>
    bool isRuned;
    private XNSprite Rune;

    /// <summary>
    /// launchLastPos, launchLastGrid and runeDirection are the rune's own position, tile and
    /// heading. Launch seeds them from the knight, and MoveWithCollision advances them afterwards.
    /// </summary>
    private Vector2 launchLastPos;
    private Vector2 runeDirection;
    /// <summary>
    /// Serves as both the rune's spin rate and its remaining travel budget. The rune stops once it
    /// reaches zero.
    /// </summary>
    private float runeSpin;
    private bool runeFinished;
    private TileSprite launchLastGrid;
    /// <summary>
    /// isRecoiling holds the knight in place during a recoil. isFarAttacking marks a charge.
    /// attackThenRun means the Strike has fired and the pause has begun. isCounterCharge selects
    /// the slow wind-up and the longer lunge and pause.
    /// </summary>
    bool isRecoiling, isFarAttacking, attackThenRun ,isCounterCharge;
    /// <summary>
    /// Time spent roaming since the last TakeHit. HandleEvent reads it.
    /// </summary>
    TimeSpan farTime = TimeSpan.Zero;

    /// <summary>
    /// afterHit times the recoil. rangeAfter times the pause and lunge during a charge, and counts
    /// time since the last charge while roaming.
    /// </summary>
    TimeSpan afterHit,rangeAfter;


    private SoundEffect swordSound;
    private SoundEffect counterSwordSound;
    private SoundEffectInstance deflectSound;
    private SoundEffectInstance runStabSound;
    SoundEffectInstance runeInst;

    /// <summary>
    /// Adds six animation groups per view in the order idle, walk, run, spin01, attack and spin02.
    /// Their order gives the group numbers 0 to 5 used by SetAnimation and GetAnimation. The last
    /// constructor argument is true only for groups 0 and 3.
    /// </summary>
    public Charger2()
    {
        // Left and Right each build their own animation from the same right-facing sheet. Only the
        // Right copy is flipped, and Strike places its circle to match.
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_idle_up"), new Vector2(40, 52), "idle", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_idle_right"), new Vector2(40, 51), "idle", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_idle_down"), new Vector2(37, 49), "idle", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_idle_right"), new Vector2(40, 51), "idle", 0.1f, XNAnimationFrameDirection.Forward, true));
        GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_walk_up"), new Vector2(40, 50), "walkUp", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_walk_right"), new Vector2(40, 49), "walkRight", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_walk_down"), new Vector2(37, 47), "walkDown", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_walk_right"), new Vector2(40, 49), "walkRight", 0.1f, XNAnimationFrameDirection.Forward, false));
        GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_run_up"), new Vector2(44, 80), "runUp", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_run_right"), new Vector2(74, 49), "runRight", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_run_down"), new Vector2(40, 74), "runDown", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_run_right"), new Vector2(74, 49), "runRight", 0.1f, XNAnimationFrameDirection.Forward, false));
        GetAnimation(SpriteView.Right, 2).SpriteEffect = SpriteEffects.FlipHorizontally;


        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_spin_01_up"), new Vector2(37, 52), "spin01", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_spin_01_right"), new Vector2(40, 51), "spin01", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_spin_01_down"), new Vector2(35, 49), "spin01", 0.1f, XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_spin_01_right"), new Vector2(40, 51), "spin01", 0.1f, XNAnimationFrameDirection.Forward, true));
        GetAnimation(SpriteView.Right, 3).SpriteEffect = SpriteEffects.FlipHorizontally;

        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_up"), new Vector2(44, 80), "spin01", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_right"), new Vector2(74, 49), "spin01", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_down"), new Vector2(40, 74), "spin01", 0.1f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_right"), new Vector2(74, 49), "spin01", 0.1f, XNAnimationFrameDirection.Forward, false));
        GetAnimation(SpriteView.Right, 4).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Group 5 runs at 0.5 s per frame and is the runed recoil pose.
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_spin_02_up"), new Vector2(37, 50), "spin01", 0.5f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_spin_02_right"), new Vector2(40, 49), "spin01", 0.5f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_spin_02_down"), new Vector2(35, 47), "spin01", 0.5f, XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Sprites/knight_attack_spin_02_right"), new Vector2(40, 49), "spin01", 0.5f, XNAnimationFrameDirection.Forward, false));
        GetAnimation(SpriteView.Right, 5).SpriteEffect = SpriteEffects.FlipHorizontally;

        // The rune is drawn at the same 1.5 scale as the knight.
        Rune = new XNSprite(Content.Load<Texture2D>("Sprites/runeCircle"));
        Rune.Scale = new Vector2(1.5f);
        Rune.SortLevel = 7;

        Scale = new Vector2(1.5f);
        // The knight starts facing Up in the idle group.
        SetView(SpriteView.Up);
        SetAnimation(0);


        swordSound = Content.Load<SoundEffect>("SFXs/sword_enemy");
        counterSwordSound = Content.Load<SoundEffect>("SFXs/sword_enemy_2");

        
        PointDrops = 15;
    }

    /// <summary>
    /// Resets the charge, recoil, rune and timer flags, restores speed and health, and starts the
    /// red glow and playback. Four attack types are passed to Modes.SetExcluded.
    /// </summary>
    public override void Activate(GameplayScreen screen, TileSprite tile)
    {
        base.Activate(screen, tile);

        speed = 0.03f;
        launchSpeed = 1f;
        Health = 18;

        SetGlow(Color.Red, 0.4f, 1.2f,2f, 6f,true);


        attackTimes = 0;
        isRuned = false;
        runeFinished = false;
        isFarAttacking = false;
        farTime = TimeSpan.Zero;

        attackThenRun = false;

        afterHit = TimeSpan.Zero;
        rangeAfter = TimeSpan.Zero;

        isCounterCharge = false;
        isRecoiling = false;

        Play(true);

        Modes.SetExcluded(new AttackType[] { AttackType.Slowed, AttackType.Blasted, AttackType.Marked, AttackType.Stunned });


        // The collision box is Width/20 square and offset down by half the sprite height.
        SetCollisionBox(new Vector2(Width / 20f), new Vector2(0f, Height / 2f));
    }

    public override void Update(TimeSpan elapsedTime)
    {
        base.Update(elapsedTime);


        // Chasing, charging and recoiling run only while Kind is Active and IsPaused is not set. The
        // rune spin below runs either way.
        if (Kind == EffectKind.Active && !IsPaused)
        {
            if (isRecoiling)
            {
                // A runed knight recovers in half the time, 0.5 s against 1 s, and returns to the
                // spinning idle group 3 instead of group 0.
                float recoilSeconds = isRuned ? 0.5f : 1f;
                afterHit += elapsedTime;
                if (afterHit.TotalSeconds >recoilSeconds)
                {
                    afterHit = TimeSpan.Zero;
                    isRecoiling = false;
                    if (!isRuned)
                    {
                        SetAnimation(0);
                    }
                    else
                    {
                        SetAnimation(3);
                    }
                }
            }
            else if (isFarAttacking)
            {
                // Holds the post-strike pause length first, and is reused below for the lunge
                // length.
                float window;
                // attackThenRun makes Strike fire once per charge, on the frame the slash
                // animation finishes. Groups 2 and 4 are non-looping for this reason: a looping
                // one would never report IsFinished.
                if (!attackThenRun)
                {
                    if (AnimationController.IsFinished)
                    {
                        Strike();


                        attackThenRun = true;
                        rangeAfter = TimeSpan.Zero;
                        if (isCounterCharge)
                        {
                            XNSound.Play(counterSwordSound, 1, -0.2f, Position, Owner.GetPlayer().Position);
                        }
                        else
                        {
                            XNSound.Play(swordSound, 1, -1f, Position, Owner.GetPlayer().Position);
                        }

                    }
                }
                else
                {
                    // The knight holds still after the Strike for 1 s after a counter-charge, or
                    // 0.2 s otherwise, then leaves the charge state.
                    window = isCounterCharge ? 1f : 0.2f;
                    rangeAfter += elapsedTime;
                    if (rangeAfter.TotalSeconds > window)
                    {
                        if (isRuned)
                        {
                            SetAnimation(3);
                        }
                        else
                        {
                            SetAnimation(0);
                            
                        }
                        isFarAttacking = false;
                        attackThenRun = false;
                        isCounterCharge = false;

                        rangeAfter = TimeSpan.Zero;
                    }
                }

                // The lunge moves on each frame while rangeAfter is under the window. At 16 ms
                // frames a normal charge moves at rangeAfter 0 and 0.016, so 2 frames give 32
                // units. A counter-charge moves at 0 through 0.096, so 7 frames give 112 units.
                window = isCounterCharge ? 0.1f : 0.02f;
                if (AnimationController.IsFinished && rangeAfter.TotalSeconds < window)
                {
                    Move(launchDir * (launchSpeed * elapsedTime.Milliseconds));
                }
            }
            else
            {
                // Within 300 units the knight walks straight at the player; beyond that it
                // wanders.
                float distanceToPlayer = Vector2.Distance(Hero.Instance.Position, Position);
                if(distanceToPlayer<300f)
                { 

                launchDir = Hero.DirectionToPlayer(Position);
                Move(launchDir * (speed * elapsedTime.Milliseconds));

                    // At under 55 units it starts a charge, with the wind-up run at 0.1 s per
                    // frame. The lunge later follows the launchDir set on this same frame.
                    if (distanceToPlayer < 55f)
                    {
                        if (isRuned)
                        {
                            SetAnimation(4);
                        }
                        else
                        {
                            SetAnimation(2);
                        }
                        CurrentAnimation.FrameTime = 0.1f;

                        rangeAfter = TimeSpan.Zero;
                        isFarAttacking = true;
                    }
                }
                else
                {
                    Wander(elapsedTime);
                }

                // rangeAfter keeps counting while roaming, so the "< 2 s" checks in TakeHit
                // measure time since the last charge started or ended.
                rangeAfter += elapsedTime;
                // farTime grows only in this roaming branch.
                farTime += elapsedTime;

            }
        }

        if (isRuned && !runeFinished)
        {
            // MoveWithCollision takes the rune's tile, position and direction by ref, and the rune is
            // drawn at whatever launchLastPos ends up as.
            Owner.MoveWithCollision(ref launchLastGrid, ref launchLastPos, ref runeDirection, runeSpin);
            Rune.Rotation += runeSpin * 0.1f;
            Rune.Position = launchLastPos;
            // The spin decays by 0.1 per millisecond. Launch seeds runeSpin with the hit force,
            // so a force of 15 lasts about 150 ms. Rotation added per frame shrinks with it, so
            // the rune slows down before it stops.
            runeSpin -= 0.1f * elapsedTime.Milliseconds;
            if (runeSpin <= 0f)
            {
                runeFinished = true;
            }
        }
    }
    /// <summary>
    /// While the knight is charging or recoiling, this overload skips base.Move. Update's own Move
    /// calls pass a Vector2 argument instead.
    /// </summary>
    protected override void Move(float seconds)
    {
        if (!isFarAttacking&& !isRecoiling)
        {
            base.Move(seconds);
        }
    }
    /// <summary>
    /// Lets wall, enemy and player contact start a charge with the same setup as the close-range
    /// trigger in Update.
    /// </summary>
    protected override void HandleEvent(CollisionKind source)
    {
        base.HandleEvent(source);
        // farTime only advances while roaming and every TakeHit zeroes it. A stimulus therefore
        // starts a charge only after 0.5 s of roaming without being hit.
        if (!isFarAttacking && !isRecoiling && farTime.TotalSeconds > 0.5)
        {
            switch (source)
            {
                // Wall falls through to Enemy and Player. Container and boss contact are not listed,
                // so they never start a charge.
                case CollisionKind.Wall:

                case CollisionKind.Enemy:
                case CollisionKind.Player:
                    // Unlike the close-range trigger, this path does not set launchDir. The lunge
                    // reuses the last chase or counter direction.
                    if (isRuned)
                {
                    SetAnimation(4);
                }
                else
                {
                    SetAnimation(2);
                }
                CurrentAnimation.FrameTime = 0.1f;

                rangeAfter = TimeSpan.Zero;
                isFarAttacking = true;
                break;
            }
        }
    }

    /// <summary>
    /// Hits from outside the guard run through base.TakeHit at 75% force: a 1-in-4 roll once
    /// runed, any hit during a charge, heavy hits of 10 or more, and zero-damage hits. Zero damage
    /// always takes this path, so the TakeHit(0, ...) call inside Launch goes no deeper than one
    /// level.
    /// </summary>
    public override DamageResult TakeHit(int damage, Vector2 direction, float force)
    {
        // Blocked is the default outcome for a runed knight whose guard turns a hit aside.
        DamageResult result = DamageResult.Blocked;
        bool changeToLaunch = false;
        // The 1-in-4 roll is drawn on every call, before isRuned is checked.
        if ((XNMath.Random.Next(4)==1 && isRuned) || isFarAttacking || damage >= 10 || damage == 0)
        {
            result = base.TakeHit(damage, direction, force*0.75f);
            // A heavy hit both lands and calls Launch, so a runed knight hit this hard has its
            // rune re-seeded from its current position.
            if (damage >= 10)
            {
                Launch(direction, force * XNMath.RandomBetween(1f,1.5f));
            }
        }
        else 
        {
            // A hit lands only from the side opposite the View's name. For example, facing Up it
            // lands when direction.Y is above 0. Any other direction leaves result unchanged.
            switch (View)
            {
                case SpriteView.Up:
                    if (direction.Y > 0)
                    {
                        result = DamageResult.Hit;
                    }
                    break;
                case SpriteView.Down:
                    if (direction.Y < 0)
                    {
                        result = DamageResult.Hit;
                    }
                    break;
                case SpriteView.Right:
                    if (direction.X < 0)
                    {
                        result = DamageResult.Hit;
                    }
                    break;
                case SpriteView.Left:
                    if (direction.X > 0)
                    {
                        result = DamageResult.Hit;
                    }
                    break;
            }

            // result stays Hit whatever base.TakeHit returns here.
            if (result == DamageResult.Hit)
            {
                base.TakeHit(damage, direction, force * 0.75f);
            }
            else if(isRuned)
            {
                // A runed knight already recoiling is pushed back at half force and takes no
                // damage.
                if (isRecoiling)
                {
                    base.TakeHit(0, direction, force * 0.5f);
                    runStabSound = XNSound.PlayIfFinished(runStabSound, "Sound/RunStab", 1f, 0, Position, Owner.GetPlayer().Position);
                }
                else
                {
                    // When not recoiling, a runed knight recoils into group 5 half the time, and
                    // always within 2 s of rangeAfter's last reset. Otherwise it is pushed at 0.75
                    // force and counter-charges.
                    if(XNMath.Random.Next(2)==0 || rangeAfter.TotalSeconds < 2)
                    {

                    SetAnimation(5);
                    isRecoiling = true;
                    afterHit = TimeSpan.Zero;
                    base.TakeHit(0, direction, force * 0.5f);
                    runStabSound = XNSound.PlayIfFinished(runStabSound, "Sound/RunStab", 1f, 0, Position, Owner.GetPlayer().Position);
                    }
                    else
                    {
                        base.TakeHit(0, direction, force * 0.75f);
                        changeToLaunch = true;
                    }
                }
                result = DamageResult.Blocked;
            }
            else
            {
                // Each of these hits counts toward the tenth, which calls Launch. Launch sets
                // isRuned, so later hits turned aside take the runed branch and the count stops
                // mattering.
                attackTimes++;
                if (attackTimes == 10)
                {
                    Launch(direction, force * XNMath.RandomBetween(1f, 1.5f));
                }
                else if (!isFarAttacking)
                {
                    // While recoiling, the knight is only nudged at quarter force. During a charge
                    // it gets no push at all, and the hit is still reported as Deflected.
                    if (isRecoiling)
                    {
                        base.TakeHit(0, direction, force * 0.25f);
                    }
                    else
                    {
                        // Next(5) > 0 gives a 4-in-5 recoil, and a hit within 2 s of rangeAfter's
                        // last reset always recoils. The 1-in-5 counter-charge can therefore
                        // happen only after the knight has roamed 2 s since its last charge.
                        if (XNMath.Random.Next(5) > 0 || rangeAfter.TotalSeconds<2)
                        {
                            SetAnimation(1);
                            isRecoiling = true;
                            afterHit = TimeSpan.Zero;
                            base.TakeHit(0, direction, force * 0.25f);
                        }
                        else
                        {
                            base.TakeHit(0, direction, force * 0.5f);
                            isRecoiling = false;
                            changeToLaunch = true;
                        }
                    }
                }
                // Every hit turned aside while unruned plays the deflect sound and reports
                // Deflected, including the tenth that calls Launch.
                deflectSound = XNSound.PlayIfFinished(deflectSound, "Sound/XilipLaser", 1f, -1, Position, Owner.GetPlayer().Position);
                result = DamageResult.Deflected;
            }
        }

        // A counter-charge winds up slowly (0.5 s frames instead of 0.1) and lunges along
        // -direction, back the way the hit came. isCounterCharge picks the longer lunge, the longer
        // pause and counterSwordSound.
        if (changeToLaunch)
        {
            isFarAttacking = true;
            isCounterCharge = true;
            if (isRuned)
            {
                SetAnimation(4);
            }
            else
            {
                SetAnimation(2);
            }
            CurrentAnimation.FrameTime = 0.5f;

            launchDir = -direction;
            rangeAfter = TimeSpan.Zero;
        }
        
        // A knight that dies unruned is runed on the way out. Launch sets isRuned first, so its
        // inner TakeHit skips this block.
        if (Kind == EffectKind.Dying && !isRuned)
        {
            Launch(direction, force);
        }

        // The rune-hit sound plays only for hits that land with real damage. Launch's own
        // zero-damage TakeHit stays silent here.
        if (result == DamageResult.Hit && damage>0)
        {
            runeInst = XNSound.PlayIfFinished(runeInst, "Sound/RuneHit", 1f, XNMath.RandomBetween(-0.1f,-0.2f), Position, Owner.GetPlayer().Position);
        }

        farTime = TimeSpan.Zero;

        return result;
    }
    /// <summary>
    /// Breaks the guard: it seeds the rune at the knight's tile and position, switches to runed
    /// behaviour, and knocks the knight back through a zero-damage TakeHit. The knockback takes
    /// TakeHit's first branch at 0.75 force and does not recurse.
    /// </summary>
    private void Launch(Vector2 direction, float force)
    {
        // The rune flies at a random angle within 1 either side of the hit direction's angle.
        float directionAngle = XNMath.AngleFromDirection(direction);
        float angleMin = directionAngle - 1f;
        float angleMax = directionAngle + 1f;

        
        runeDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(angleMin, angleMax));
        // The launch force becomes the rune's spin and travel budget. A force of 15 scaled by 1 to
        // 1.5 gives 15 to 22.5.
        runeSpin = force;
        launchLastGrid = Tile;
        launchLastPos = Position;
        // runeFinished is not cleared here. After the first rune stops, a later Launch only moves
        // the rune to the knight's position.
        Rune.Position = launchLastPos;
        isRuned = true;
        isRecoiling = false;
        // A runed knight chases at 0.1 units per ms, more than three times the Activate speed.
        speed = 0.1f;
        SetAnimation(3);

        TakeHit(0, direction, force);
    }
    /// <summary>
    /// Builds a 30-radius circle 50 units out on the side opposite the View's name. The player
    /// takes 2 damage from it, and intact containers, an untouched chest and other live effects
    /// take 3 each.
    /// </summary>
    private void Strike()
    {
        Circle c = new Circle();
        switch (View)
        {
            // The strike circle has radius 30 and sits 50 units on the side opposite the View's
            // name, matching the sign rule in TakeHit. Any other View leaves the default
            // Circle.
            case SpriteView.Up:
                c = new Circle(new Vector2(Position.X, Position.Y + 50), 30f);
                break;
            case SpriteView.Right:
                c = new Circle(new Vector2(Position.X - 50, Position.Y), 30f);
                break;
            case SpriteView.Down:
                c = new Circle(new Vector2(Position.X, Position.Y - 50), 30f);
                break;
            case SpriteView.Left:
                c = new Circle(new Vector2(Position.X + 50, Position.Y), 30f);
                break;
        }

        // A dead player is skipped so it takes no further hits.
        if (Hero.Instance.State != Hero.PlayerState.Dead)
        {
            if (XNMath.CirclesIntersect(Hero.Instance.GetPickupCircle(), c))
            {
                Hero.Instance.TakeHit(2,XNMath.GetDirection(Position, Hero.Instance.Position),true);
            }
        }
        // Only containers in the NOT_DESTROYED state can be hit, so a wrecked one is not struck
        // again.
        foreach (XNPool<ExplosiveContainer>.Node node in Owner.explosiveContainers.ActiveNodes)
        {
            ExplosiveContainer container = node.Item;
            if (container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && XNMath.CirclesIntersect(container.BoundingCircle(), c))
            {
                container.TakeHit(3, XNMath.GetDirection(Position, container.Position), false);
            }
        }
        // The chest is tested only when Owner.hasChest is set and the chest is still in its
        // Initalise state.
        if (Owner.hasChest && Owner.chest.State == Chest.ChestState.Initalise && XNMath.CirclesIntersect(Owner.chest.BoundingCircle(), c))
        {
            Owner.chest.Hit(3, XNMath.GetDirection(Position, Owner.chest.Position));
        }
        // The knight excludes itself and dying effects. The others are struck with a fixed force
        // of 10, so a Charger2 in the circle takes the heavy-hit branch of its own TakeHit only if
        // the damage were 10 or more, which 3 is not.
        for (int i = 0; i < ActiveEffects.Count; i++)
        {
            EffectSprite item = ActiveEffects[i];
            if (item != this && item.Kind != EffectKind.Dying)
            {
                if (XNMath.CirclesIntersect(item.BoundingCircle(), c))
                {
                    item.TakeHit(3, XNMath.GetDirection(Position, item.Position),10f);
                }
            }
        }
    }

    /// <summary>
    /// The rune is drawn after the knight while isRuned is set. It stays visible at its resting
    /// place after it stops.
    /// </summary>
    public override void Draw(TimeSpan elapsedTime, SpriteBatch spriteBatch)
    {
        base.Draw(elapsedTime, spriteBatch);
        if (isRuned)
        {
            Rune.Draw(spriteBatch);
        }
    }

    /// <summary>
    /// The base footprint spans X-25 to X+25 and Y to Y+36, measured from the sprite's position.
    /// </summary>
    public override RectangleF BaseRectangle()
    {
        return new RectangleF(Position.X - 25, Position.Y, 50, 36);
    }
}
