/*
 * Runs a boss enemy as a timed cycle driven from Update: a short intro delay, then following the
 * hero while a timer runs, then a straight charge, then a two-second smash wait that ends in a
 * ground slam. The phase lives in the flags m_delayCount, m_finishSmash and m_charging, checked in
 * that order as an else-if chain, so at most one phase branch runs each frame. HandleEvent ends a
 * charge on any collision kind other than player, container or enemy. Activate sets health,
 * speeds, timers and flags for each fight. Die arms a one-second countdown that Update uses to
 * leave boss mode.
 */
using System;
using System.Linq;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

/*
 * 
 * 
 *		Charges at the player until it slams into something.
 *
 *		2 seconds later, smashes ground, stunning the player if close.
 *
 * 
 * */

public sealed class BossEnemy : EffectSprite
{


	// ************************************************************
	// ********  Constructors  **************************************
	// ************************************************************


	public BossEnemy():
		base()
	{
		State = EffectState.Boss;

		// idle
		AddAnimation( SpriteView.Up,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387829096)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387826395), 0.2f, XNAnimationFrameDirection.Forward, true ) );
		AddAnimation( SpriteView.Left,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387828994)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387826371), 0.2f, XNAnimationFrameDirection.Forward, true ) );
		AddAnimation( SpriteView.Down,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387829028)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387826379), 0.2f, XNAnimationFrameDirection.Forward, true ) );
		AddAnimation( SpriteView.Right,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387828994)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387826419), 0.2f, XNAnimationFrameDirection.Forward, true ) );
		// Left and Right load the same texture in each group, and flipping the Left copy mirrors
		// it. The second argument matches the group order here (0, 1, 2), the same numbers
		// SetAnimation uses later.
		GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

		// walk
		AddAnimation( SpriteView.Up,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387828931)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387828971), 0.05f, XNAnimationFrameDirection.Forward, true ) );
		AddAnimation( SpriteView.Left,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387828894)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387828902), 0.05f, XNAnimationFrameDirection.Forward, true ) );
		AddAnimation( SpriteView.Down,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387828909)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387828854), 0.05f, XNAnimationFrameDirection.Forward, true ) );
		AddAnimation( SpriteView.Right,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387828894)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387828861), 0.05f, XNAnimationFrameDirection.Forward, true ) );
		GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;


		// charge
		AddAnimation( SpriteView.Up,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387828840)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387828749), 0.2f, XNAnimationFrameDirection.Forward, true ) );
		AddAnimation( SpriteView.Left,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387828792)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387828701), 0.2f, XNAnimationFrameDirection.Forward, true ) );
		AddAnimation( SpriteView.Down,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387828680)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387828718), 0.2f, XNAnimationFrameDirection.Forward, true ) );
		AddAnimation( SpriteView.Right,
			new XNAnimation( Content.Load<Texture2D>(StringResolver.ResolveString(-387828792)), 
				new Vector2(63, 68), StringResolver.ResolveString(-387828629), 0.2f, XNAnimationFrameDirection.Forward, true ) );
		GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

		Scale = new Vector2( 2 );
		SetView( SpriteView.Up );
		// Set 0 is the one the follow phase runs, and Update leaves it only when a charge starts.
		SetAnimation( 0 );

		// The dust is placed 65 units above Position and drawn only while m_finishSmash is set.
		m_dust = new XNSprite( Content.Load<Texture2D>("Boss6/BigMonsterChargeCloud" ) );
		m_dust.Scale = new Vector2( 1.5f );
		m_dust.SortLevel = 2;

		// One system sprays on death and one splashes at each slam. Update and Draw run both every
		// frame, whatever the phase.
		m_particlespray = new ExplosionParticles(
			Content.Load<Texture2D>("Particles/particlesquare"), 1 );
		m_particlespray.SortLevel = 2;
		m_particlestun = new LongBurstParticles(
			Content.Load<Texture2D>("Particles/particlesquare"), 1 );
		m_particlestun.SortLevel = 6;

		// This small 4x4 box is offset half the height down. BaseRectangle supplies a separate,
		// wider rectangle for contact checks.
		SetCollisionBox( new Vector2(4f), new Vector2(0f, Height / 2f) );

		m_stunsound = Content.Load<SoundEffect>( StringResolver.ResolveString(-387828617) );
		m_chargesound = Content.Load<SoundEffect>( StringResolver.ResolveString(-387828651) );
		m_slamsound = Content.Load<SoundEffect>( StringResolver.ResolveString(-387827007) );

		PointDrops = 100;
	}
	

	// ************************************************************
	// ********  Virtual Functions  *********************************
	// ************************************************************


	// set state
	public override void Activate( GameplayScreen screen, TileSprite tile )
	{
		base.Activate( screen, tile );

		// dependent on difficulty
		if ( screen.menuChoice == 0 )
		{
			// Both difficulties share the same speeds. Only Health differs, plus m_hardMode,
			// which picks the achievement in Die.
			Health = 150;
			m_chargeSpeed = 0.02f;
			m_dashSpeed = 0.4f;
			m_hardMode = false;
		}
		else
		{
			Health = 200;
			m_chargeSpeed = 0.02f;
			m_dashSpeed = 0.4f;
			m_hardMode = true;
		}

		SetGlow( Color.Red, 0.4f, 1.2f, 2f, 6f, true );

		Play( true );
		SetView( SpriteView.Left );

		// reset particles
		m_particlestun.Clear();

		// These four attack types are passed as excluded modes. Update itself applies Stunned to
		// the hero, not to the boss.
		Modes.SetExcluded( new AttackType[] { AttackType.Slowed, AttackType.Blasted, AttackType.Marked, AttackType.Stunned } );

		// no movement
		m_charging			= false;
		m_finishSmash		= false;

		// set delay time
		m_delayTime			= TimeSpan.FromSeconds( 1.9f );

		// m_delayTime starts at 1.9 s rather than zero. After the 0.5 s intro, the follow branch
		// reaches 2.0 s in about 0.1 s, so the first charge comes almost at once. Later cycles
		// restart from zero and follow for the full 2 s.
		m_delayCount		= true;
		m_tick				= TimeSpan.Zero;

		// position in start
		Position			= tile.Position;

		// Cleared so a new fight doesn't release boss mode until Die sets it again.
		m_unlockPending = false;
	}



	public override void Update( TimeSpan gameTime )
	{
		base.Update( gameTime );

		// Phase logic runs only while Active and not paused. The branches take priority in order:
		// intro delay, slam wait, charge, follow.
		if ( Kind == EffectKind.Active && !IsPaused )
		{
			
			// only allow after delay time
			if ( m_delayCount )
			{
				m_tick += gameTime;
				if ( m_tick.TotalSeconds >= 0.5 )
				{
					// Runs once per Activate, because m_delayCount is cleared in the same step and
					// only Activate sets it.
					GameScreen.Instance.ShowItemPick( 5 );
					m_tick = TimeSpan.Zero;
					m_delayCount = false;
				}
			}
			// else if just finished, wait for 2 seconds
			else if ( m_finishSmash )
			{
				// Counts up from the zero set when the charge started, since the charge branch
				// never touches this timer.
				m_delayTime += gameTime;
				if ( m_delayTime.TotalSeconds >= 2.0 )
				{
					// set idle
					SetAnimation( 0 );

					// impact point
					Vector2 impactPoint = new Vector2(
						Position.X,
						Position.Y + (Height / 3f) );

					// see if its close enough to hit
					if ( Vector2.Distance( impactPoint, Hero.Instance.Position ) <= 200 )
					{
						// The stun lands only within 200 units of a point a third of the height
						// below Position. For example, a hero 150 units away is stunned and one
						// 250 away is not.
						Hero.Instance.ActivateModeAt( AttackType.Stunned,
							XNMath.GetDirection( Position, Hero.Instance.Position ) );
					}

					// add splash
					m_particlestun.Add( 
							impactPoint,
							Color.White,
							Color.Black);

					// reset frame offset
					CurrentAnimation.FrameOrigin =
						new Vector2(
							CurrentAnimation.FrameOrigin.X,
							(CurrentAnimation.Texture.Height / 2) + 10);

					GameScreen.Instance.Vibrate( Hero.Instance.Player, 10f, TimeSpan.FromMilliseconds( 100 ) );

					// play sound
					XNSound.Play( m_slamsound, 1.0f, 0.0f, Position, Owner.GetPlayer().Position );

					// Each slam also spawns at a random tile: 1 on menu choice 0, 3 on any other.
					Owner.SpawnFromSpawner( Owner.GetRandomTile(), Owner.menuChoice == 0 ? 1 : 3 );

					// reset
					m_finishSmash			= false;
					// Zeroing here gives the next follow phase its full 2 s before the next
					// charge.
					m_delayTime				= TimeSpan.Zero;
				}

				// update dust
				m_dust.Position = new Vector2(
					Position.X,
					Position.Y - 65);
				// Turns the dust by 10 per second of frame time for as long as the wait lasts.
				m_dust.Rotation += 10 * (float)gameTime.TotalSeconds;

			}
			// if charging
			else if ( m_charging )
			{
				// move boss
				Move( m_chargeDir * ( m_dashSpeed * gameTime.Milliseconds ) );

				// update frame offset for smashing
				if (AnimationController.FrameIndex == 0
						|| AnimationController.FrameIndex == 3)
				{
					// Frames 0 and 3 shift the origin 3 pixels and the others restore it, giving
					// the sprite a bob. The follow branch repeats the same rule.
					CurrentAnimation.FrameOrigin =
						new Vector2(
							CurrentAnimation.FrameOrigin.X,
							(CurrentAnimation.Texture.Height / 2) + 3);
				}
				else
				{
					CurrentAnimation.FrameOrigin =
						new Vector2(
							CurrentAnimation.FrameOrigin.X,
							(CurrentAnimation.Texture.Height / 2));
				}
				
			}
			// else follow the player until the charge starts
			else
			{
				// set animation
				CurrentAnimation.FrameTime = 0.1f;
				// Re-aimed every frame while following. Speed climbs 0.2 per second up to 0.2;
				// from 0.02 it caps after 0.9 s. Only Activate resets it, so later cycles follow at
				// full speed.
				m_chargeDir = Hero.DirectionToPlayer( Position );

				// move boss
				Move( m_chargeDir * ( m_chargeSpeed * gameTime.Milliseconds ) );

				// accelerate boss for next time
				m_chargeSpeed = MathHelper.Min( m_chargeSpeed + 0.2f * (float)gameTime.TotalSeconds, 0.2f );

				// At 2 s the charge begins along the direction aimed this frame. m_chargeDir isn't
				// changed again until the next follow phase, so the charge runs straight.
				m_delayTime += gameTime;
				if ( m_delayTime.TotalSeconds >= 2.0 )
				{
					// update animation
					SetAnimation( 1 );

					m_charging = true;
					m_delayTime = TimeSpan.Zero;

					// play sound
					XNSound.Play( m_chargesound, 1.0f, 0.0f, Position, Owner.GetPlayer().Position );
				}

				// update frame offset for smashing
				if (AnimationController.FrameIndex == 0
						|| AnimationController.FrameIndex == 3)
				{
					CurrentAnimation.FrameOrigin =
						new Vector2(
							CurrentAnimation.FrameOrigin.X,
							(CurrentAnimation.Texture.Height / 2) + 3);
				}
				else
				{
					CurrentAnimation.FrameOrigin =
						new Vector2(
							CurrentAnimation.FrameOrigin.X,
							(CurrentAnimation.Texture.Height / 2));
				}
			}

		}
		else if ( IsReady && m_unlockPending )
		{
			// Reuses m_tick, which the intro reset to zero, to wait one second after death before
			// boss mode ends.
			m_tick += gameTime;
			if ( m_tick.TotalSeconds >= 1 )
			{
				// unlock screen
				Owner.SetBossMode( false );
				m_unlockPending = false;
			}
		}

		// Updating particles outside the phase checks keeps the death spray and the slam splash
		// animating after the boss stops being active.
		m_particlestun.Update(gameTime);
		m_particlespray.Update(gameTime);
	}


	// collision routine
	protected override void HandleEvent( CollisionKind which )
	{
		base.HandleEvent( which );

		// During the smash wait the boss deals no contact damage and ignores walls.
		if ( !m_finishSmash )
		{
			if ( which == CollisionKind.Player )
			{
				if ( Hero.Instance.State != Hero.PlayerState.Dead )
				{
					if ( BaseRectangle().Intersects( Hero.Instance.BaseRectangle() ) )
					{
						// Touching the hero doesn't end a charge; only the last branch does.
						Hero.Instance.TakeHit( 2, XNMath.GetDirection( Position, Hero.Instance.Position ), true );
						return;
					}
				}
			}
			else if ( which == CollisionKind.Container )
			{
				foreach ( XNPool<ExplosiveContainer>.Node node in Owner.explosiveContainers.ActiveNodes )
				{
					ExplosiveContainer container = node.Item;
					// Only containers with State 0 that overlap BaseRectangle take the 10 damage.
					if ( container.State == 0 )
					{
						if ( BaseRectangle().Intersects( container.BaseRectangle() ) )
						{
							container.TakeHit( 10, XNMath.GetDirection( Position, container.Position ), false );
						}
					}
				}
			}
			else if ( which == CollisionKind.Enemy )
			{
				for ( int i = 0; i < ActiveEffects.Count; i++ )
				{
					EffectSprite effect = ActiveEffects[i];
					// Skips itself and dying effects. Every other overlapping effect takes 1
					// damage with zero knock.
					if ( effect != this && effect.Kind != EffectKind.Dying )
					{
						if ( BaseRectangle().Intersects( effect.BaseRectangle() ) )
						{
							effect.TakeHit( 1, XNMath.GetDirection( Position, effect.Position ), 0f );
						}
					}
				}
			}
			// walls stop the charge
			else if ( m_charging )
			{
				// Any other collision kind during a charge counts as a wall. Calling
				// base.TakeHit directly skips this class's knock scaling and hit sound, so the
				// full 13 knock pushes the boss back against the charge direction.
				GameScreen.Instance.Vibrate( Hero.Instance.Player, 10f, TimeSpan.FromMilliseconds( 100 ) );
				base.TakeHit( 0, -m_chargeDir, 13f );
				SetAnimation( 2 );
				// Update now runs the smash-wait branch with m_delayTime at zero, since it was
				// reset when this charge started.
				m_finishSmash		= true;
				m_charging			= false;

				m_dust.Position = new Vector2(
					Position.X,
					Position.Y - 65);

				XNSound.Play( m_stunsound, 1.0f, 0.0f, Position, Owner.GetPlayer().Position );
				XNSound.Play( m_slamsound, 1.0f, 0.0f, Position, Owner.GetPlayer().Position );
			}
		}
	}

	// no regular movement while charging or smashing
	protected override void Move( float amount )
	{
		// The charge and follow branches pass a Vector2, which can't bind to this float overload.
		// So this check only holds back float-amount moves.
		if ( !m_charging && !m_finishSmash )
		{
			base.Move( amount );
		}
	}

	// rectangle for all entities
	public override RectangleF BaseRectangle()
	{
		// base rectangle
		return new RectangleF(
			(Position.X - 34),
			(Position.Y),
			68,
			Height / 2f );
	}

	// hit routine
	public override DamageResult TakeHit( int damage, Vector2 direction, float knock )
	{
		// Only hits that deal damage play the hit sound; the returned instance is kept for the
		// next call.
		if ( damage > 0 )
		{
			m_hitsound = XNSound.PlayIfFinished( m_hitsound,
												 StringResolver.ResolveString(-387828598),
												 1.0f, 0.0f, Position,
												 Owner.GetPlayer().Position );
		}

		// while smashing, barely pushed back
		if ( m_finishSmash )
		{
			return base.TakeHit( damage, direction, knock * 0.1f );
		}

		// Knock is halved normally and cut to a tenth during the smash wait, so knock 10 becomes 5
		// or 1.
		return base.TakeHit( damage, direction, knock * 0.5f );
	}

	// death routine
	public override void Die( Vector2 direction )
	{
		base.Die( direction );

		// add spray
		m_particlespray.Add( Position );

		// break all nearby lights
		Circle blast = new Circle( Position, 500 );
		// Lights in the pool with State not 0 that haven't flashed and whose circle overlaps the
		// 500-unit blast take 1 damage each.
		foreach ( XNPool<LightSprite>.Node node in Owner.lights.ActiveNodes )
		{
			LightSprite light = node.Item;
			if ( light.State != 0 
				&& !light.HasFlashed
				&& XNMath.CirclesIntersect( light.BoundingCircle(), blast ) )
			{
				light.TakeDamage( 
					1, XNMath.GetDirection( Position, light.Position ) );
			}
		}

		XNMusic.Instance.Stop(true);

		// Clearing m_finishSmash stops the dust drawing, and m_unlockPending hands control to
		// Update's countdown branch.
		m_finishSmash		= false;
		m_unlockPending		= true;

		// The return makes the two achievements exclusive. m_hardMode was set in Activate from the
		// menu choice.
		if ( m_hardMode )
		{
			SteamManager.Manager.UnlockAchievement( Achievement.ACH_BOSS6_HARD );
			return;
		}

		SteamManager.Manager.UnlockAchievement( Achievement.ACH_BOSS6 );
	}

	// drawing routine
	public override void Draw( TimeSpan gameTime, SpriteBatch sb )
	{
		base.Draw( gameTime, sb );

		// The dust shows only during the wait between a wall hit and the slam.
		if ( m_finishSmash )
		{
			m_dust.Draw( sb );
		}

		m_particlestun.Draw(sb);
		m_particlespray.Draw(sb);
	}



	// ************************************************************
	// ********  Private Data  **************************************
	// ************************************************************


	// sounds
	private SoundEffect m_stunsound;
	private SoundEffect m_chargesound;
	private SoundEffect m_slamsound;
	private SoundEffectInstance m_hitsound;

	// animations
	private XNSprite m_dust;

	/// <summary>
	/// True only during the intro delay that Activate starts.
	/// </summary>
	private bool m_delayCount;

	/// <summary>
	/// Shared by the intro delay and the post-death countdown; each resets or starts it from zero.
	/// </summary>
	private TimeSpan m_tick;
	/// <summary>
	/// Shared by the follow timer and the smash wait, and zeroed at each switch between them.
	/// </summary>
	private TimeSpan m_delayTime;
	/// <summary>
	/// Set only in the follow phase; the charge moves along its last value.
	/// </summary>
	private Vector2 m_chargeDir;
	/// <summary>
	/// Follow speed per millisecond. It rises by 0.2 per second and is capped at 0.2.
	/// </summary>
	private float m_chargeSpeed;
	/// <summary>
	/// Charge speed per millisecond. Update multiplies it by gameTime.Milliseconds, so a 16 ms
	/// frame moves 0.4 × 16 = 6.4 units.
	/// </summary>
	private float m_dashSpeed;
	private bool m_charging;
	private bool m_finishSmash;
	private bool m_unlockPending;

	private bool m_hardMode;

	private XNParticleSystem m_particlestun;
	private XNParticleSystem m_particlespray;
}
