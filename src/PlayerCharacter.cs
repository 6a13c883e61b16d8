/*
 * A player character that owns its animations, particle systems and overlay sprites, and runs two
 * repeating timers from an absolute millisecond clock. UpdateTimers turns each new clock value
 * into a delta against the value it stored on the previous call. It drives a bomb countdown, which
 * shows the bomb sprite during its last 200 ms and then restarts, and a muzzle countdown that
 * spawns a star beam around the player every 1000 ms. SetTarget must supply the gameplay screen
 * before UpdateTimers or GetScore run, since both read it. Draw paints the particles, the
 * reticule, the body and then the optional weapon and bomb overlays.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;
using Microsoft.Xna.Framework.Audio;

public sealed partial class PlayerCharacter : XN4DirectionSprite
{
    #region fields

    /// <summary>
    /// Time left before the next bomb or muzzle shot, counted down by the deltas in UpdateTimers.
    /// Both start at 1000 here and in Reset.
    /// </summary>
    int timeUntilBomb, timeUntilMuzzle;

    /// <summary>
    /// This stays null until SetTarget is called. GetScore reads its score, and the muzzle spawn
    /// passes it along.
    /// </summary>
    GameplayScreen world;

    XNParticleSystem smoke;
    XNParticleSystem fire;
    XNParticleSystem bombParts;
    XNSprite bombSprite;
    XNSprite reticuleSprite, weaponSprite;

    SoundEffect sndBombDrop;

    /// <summary>
    /// gameTime from the previous UpdateTimers call. The next call's elapsed time is its gameTime
    /// minus this value.
    /// </summary>
    int previousValue;

    public bool showWeapon;
    bool isBombTimers;

    /// <summary>
    /// The numeric value is the animation index selected. Idle gives 0 and Dead gives 1, or 4 and 5
    /// in the alternate set.
    /// </summary>
    public CharacterState state = CharacterState.Idle;
    bool useAlternate;

    /// <summary>
    /// This is true from the moment the bomb countdown reaches 200 until it wraps past zero, and
    /// Draw shows bombSprite only while it holds.
    /// </summary>
    bool isTimerExploding;
    TimeSpan timerExpTime;
    float timerExpElapsed;
    float timerExpAngle;
    bool bombExploded;

    #endregion
    #region constructors

    public PlayerCharacter(ContentManager content)
    {
        isTimerExploding = false;
        isBombTimers = false;
        timerExpTime = TimeSpan.Zero;
        bombExploded = false;
        timeUntilBomb = 1000;
        timeUntilMuzzle = 1000;
        previousValue = 0;

        InitialiseGraphics(content);

        Scale = new Vector2(1.5f);
        SortLevel = 5;
        DepthSort = true;

        timerExpAngle = 0.0f;

    }

    #endregion
    #region methods

    /// <summary>
    /// Each loop adds one animation per view on every pass, so indices 0–3 in each view come from
    /// the first loop and 4–7 from the second. Down reuses the up textures. Right reuses the left
    /// textures and is mirrored by the SpriteEffect set just after it is added.
    /// </summary>
    private void InitialiseGraphics(ContentManager content)
    {
        for (int i = 0; i < 4; i++)
        {
            string numString = i.ToString();
            AddAnimation( SpriteView.Up, new XNAnimation( content.Load<Texture2D>( @"Sprites/playerup" + numString ), new Vector2( 25.0f, 35.0f ), "idleUp", 0.05f, XNAnimationFrameDirection.Forward, true ) );
            AddAnimation( SpriteView.Left, new XNAnimation( content.Load<Texture2D>( @"Sprites/playerleft" + numString ), new Vector2( 30.0f, 30.0f ), "idleLeft", 0.05f, XNAnimationFrameDirection.Forward, true ) );

            AddAnimation( SpriteView.Down, new XNAnimation( content.Load<Texture2D>( @"Sprites/playerup" + numString ), new Vector2( 25.0f, 35.0f ), "idleDown", 0.05f, XNAnimationFrameDirection.Forward, true ) );
            AddAnimation( SpriteView.Right, new XNAnimation( content.Load<Texture2D>( @"Sprites/playerleft" + numString ), new Vector2( 30.0f, 30.0f ), "idleRight", 0.05f, XNAnimationFrameDirection.Forward, true ) );
            GetAnimation( SpriteView.Right, i ).SpriteEffect = SpriteEffects.FlipHorizontally;
        }

        for( int i = 0; i < 4; i++ )
        {

            string numString = i.ToString();
            AddAnimation( SpriteView.Up, new XNAnimation( content.Load<Texture2D>( @"Sprites/rundown" + numString ), new Vector2( 43.0f, 44.0f ), "idleUp", 0.125f, XNAnimationFrameDirection.Forward, true ) );
            AddAnimation( SpriteView.Left, new XNAnimation( content.Load<Texture2D>( @"Sprites/runback" + numString ), new Vector2( 46.0f, 40.0f ), "idleLeft", 0.125f, XNAnimationFrameDirection.Forward, true ) );

            AddAnimation( SpriteView.Down, new XNAnimation( content.Load<Texture2D>( @"Sprites/rundown" + numString ), new Vector2( 43.0f, 44.0f ), "idleDown", 0.125f, XNAnimationFrameDirection.Forward, true ) );
            AddAnimation( SpriteView.Right, new XNAnimation( content.Load<Texture2D>( @"Sprites/runback" + numString ), new Vector2( 46.0f, 40.0f ), "idleRight", 0.125f, XNAnimationFrameDirection.Forward, true ) );
            // The second loop's right-view entries sit 4 higher, so the flip targets i + 4.
            GetAnimation( SpriteView.Right, i + 4 ).SpriteEffect = SpriteEffects.FlipHorizontally;

        }

        SetAnimation((int)state);
        SetView(SpriteView.Up);

        bombSprite = new XNSprite(content.Load<Texture2D>(@"Sprites/bomb"));
        bombSprite.Scale = new Vector2(1.5f);
        bombSprite.SortLevel = 0;

        weaponSprite = new XNSprite( content.Load<Texture2D>( @"Sprites/weaponup" ) );
        // The bottom-edge origin makes the weapon extend upward from the player's position when
        // Draw places it there.
        weaponSprite.Origin = new Vector2(weaponSprite.Origin.X, weaponSprite.Height);
        weaponSprite.SortLevel = 4;

        // The second argument is each system's particle capacity: 3 for smoke and 50 for the
        // others.
        smoke = new SmokeParticles(content.Load<Texture2D>(@"Sprites/smoke"), 3);
        smoke.SortLevel = 6;

        fire = new NavyFlashSystem(content.Load<Texture2D>(@"Sprites/smoke"), 50);
        fire.SortLevel = 6;

        bombParts = new Glint(content.Load<Texture2D>(StringResolver.ResolveString(-387812821)), 50);
        bombParts.SortLevel = 6;

        reticuleSprite = new XNSprite(content.Load<Texture2D>(@"Sprites/reticule"));
        reticuleSprite.Scale = new Vector2(2.0f);
        reticuleSprite.SortLevel = 6;

        sndBombDrop = content.Load<SoundEffect>( @"Sounds/bomb_01" );
    }

    public void SetTarget(GameplayScreen gameWorld)
    {
        world = gameWorld;
    }

    /// <summary>
    /// Puts counters and flags back to their constructor values. Because previousValue becomes 0,
    /// the next UpdateTimers counts the whole gameTime as elapsed.
    /// </summary>
    public void Reset()
    {
        state = CharacterState.Idle;
        SetAnimation((int)state);

        showWeapon = false;
        timeUntilBomb = 1000;
        timeUntilMuzzle = 1000;
        timerExpTime = TimeSpan.Zero;
        isTimerExploding = false;
        bombExploded = false;
        ClearParticles();
        timerExpAngle = 0.0f;

        isBombTimers = false;
        
        previousValue = 0;
    }

    public void ClearParticles()
    {
        smoke.Clear();
        fire.Clear();
        bombParts.Clear();
    }

    public override void Draw(TimeSpan gameTime, SpriteBatch sb)
    {
        smoke.Draw(sb);
        fire.Draw(sb);
        bombParts.Draw(sb);

        // The reticule is repositioned on every draw so it tracks the player, 23 units below its
        // position.
        reticuleSprite.Position = new Vector2(Position.X, Position.Y + 23.0f);
        reticuleSprite.Draw(sb);

        base.Draw(gameTime, sb);

        if ( showWeapon )
        {
            weaponSprite.Position = Position;
            weaponSprite.Draw(sb);
        }

        if (isTimerExploding)
        {
            bombSprite.Draw(sb);
        }


    }

    public bool IsAlternate()
    {
        return useAlternate;
    }

    /// <summary>
    /// This switches between index state and state + 4, the matching animation in the second loaded
    /// set.
    /// </summary>
    public void SetAlternate(bool alternate)
    {
        useAlternate = alternate;
        if ( useAlternate )
        {
            SetAnimation( (int)state + 4 );
        }
        else
        {
            SetAnimation((int)state);
        }
    }

    public int GetPreviousValue()
    {
        return previousValue;
    }

    /// <summary>
    /// The score of the run the character is in: the points, bonuses and kills its board has
    /// counted.
    /// </summary>
    public int GetScore()
    {
        return world.score;
    }

    /// <summary>
    /// Example: with previousValue 4000 and gameTime 4050, both countdowns drop by 50. In
    /// time-attack mode nothing counts down, but previousValue still advances, so leaving that mode
    /// does not subtract the time spent in it. A dead character pauses the bomb countdown while the
    /// muzzle keeps firing.
    /// </summary>
    public void UpdateTimers(int gameTime)
    {
        if(!GameScreen.Instance.IsTimeAttack)
        {
            if(state != CharacterState.Dead)
            {
                timeUntilBomb -= gameTime - previousValue;
                // The bomb sprite's position is refreshed on every call in this window, so it
                // follows the player.
                if (timeUntilBomb <= 200)
                {
                    isTimerExploding = true;
                    bombSprite.Position = Position;
                }
                // Both checks can pass in one call. For example, 250 dropping to -5 sets the
                // exploding flag and then clears it at once, leaving 995. Adding 1000 instead of
                // assigning it keeps any overshoot, so the period stays 1000 ms on average.
                if (timeUntilBomb <= 0)
                {
                    timeUntilBomb += 1000;
                    timerExpElapsed = 0.0f;

                    isTimerExploding = false;
                    isBombTimers = true;
                }
            }

            timeUntilMuzzle -= gameTime - previousValue;
            if (timeUntilMuzzle <= 0)
            {
                timeUntilMuzzle += 1000;
                // The beam covers angles 0 to 2π from the player's position, on the tile the hero
                // singleton reports.
                PooledUnitSprite.SpawnAt(BeamKind.Star, Position, 0.0f, MathHelper.TwoPi, world, Hero.Instance.CurrentTile);
            }
        }

        previousValue = gameTime;
    }

    #endregion

    /// <summary>
    /// The value is also the animation set shown (SetAnimation((int)state)), and the alternate
    /// set is 4 above it.
    /// </summary>
    public enum CharacterState
    {
        Idle,
        /// <summary>
        /// Dead is 1, so it selects the second animation in each view, or the sixth with the
        /// alternate set.
        /// </summary>
        Dead
    }
}
