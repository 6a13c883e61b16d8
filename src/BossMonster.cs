/*
 * Boss enemy that chases the hero, strikes when close or on contact, blocks or counters hits
 * depending on its facing, and releases an area burst after a cooldown. Activate builds one of two
 * forms from isPassive: a passive form with 20 health using animation set 0, or an active form
 * with 200 health using set 4 that also locks and later releases boss mode through Owner. In a
 * FinalBossBattle map, the fifth passive Die call flips the boss to the active form, and the next
 * Activate picks that up. OnUpdate, TakeHit and HandleEvent share the phase flags slashing,
 * waitTime, shooting and protecting plus several timers. Entering a phase means setting its flag,
 * resetting its timer and choosing an animation offset from sleepBossAnim. The class updates and
 * draws its own two particle systems.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Core;

/// <summary>
/// The boss, driven by a set of flags checked in priority order each OnUpdate: block pose
/// (slashing), wind-up and strike (waitTime), area burst (protecting), then the plain chase.
/// </summary>
public sealed class BossMonster : EffectSprite
{
	/// <summary>
	/// Radius of the area burst, measured from a point Height/3 below Position; the hero inside it
	/// gets the Marked mode.
	/// </summary>
	private const float CONFUSE_RADIOUS = 175f;
	/// <summary>
	/// Serves both as the chase distance below which a strike starts and as how far ahead of
	/// Position ShootLaser places its 20-radius circle, so trigger range and reach stay equal.
	/// </summary>
	private const float SLASH_DISTANCE = 50f;

	// Private variables
	private bool brake;
	/// <summary>
	/// While brake is set, counts the pause after Activate; once this effect is no longer Active,
	/// it counts the delay before boss mode is released.
	/// </summary>
	private TimeSpan introTime;

	// DM
	private float speedDM;
	/// <summary>
	/// Speeds per millisecond of frame time: speedDM for the chase, slashSpeedDM for the drift
	/// during a burst, laserSpeedDM for the lunge after a strike; Activate sets them to 0.1, 0.3
	/// and 1.0.
	/// </summary>
	private float slashSpeedDM;
	private float laserSpeedDM;
	/// <summary>
	/// Movement direction shared by the phases: the chase stores the direction to the hero, the
	/// burst steers it toward the hero, and a counter sets it to the negated hit origin; the strike
	/// lunge moves along it.
	/// </summary>
	private Vector2 lastLaserVelocity;
	/// <summary>
	/// Set while the block pose plays after a blocked hit; OnUpdate clears it after 0.2 s, and
	/// Move(float) stays locked meanwhile.
	/// </summary>
	private bool slashing;
	/// <summary>
	/// Set while a strike winds up, fires and recovers; it also makes every incoming hit land in
	/// full (see TakeHit).
	/// </summary>
	private bool waitTime;
	/// <summary>
	/// Within a strike, false while the wind-up animation plays and true once ShootLaser has fired,
	/// which switches OnUpdate from waiting on the animation to timing the recovery.
	/// </summary>
	private bool lastLaserShoot;
	/// <summary>
	/// Marks a strike started as a counter in TakeHit: it selects the laser sound, a 1 s recovery
	/// and a 0.1 s lunge instead of the slash sound, 0.2 s and 0.02 s.
	/// </summary>
	private bool shooting;
	/// <summary>
	/// Grows only on chase frames, so time spent striking, blocking or bursting never counts toward
	/// the 0.5 s HandleEvent waits for.
	/// </summary>
	private TimeSpan timeWalk;
	private TimeSpan timeSlashTime;
	/// <summary>
	/// Shared timer: reset when a strike starts and again when it fires, it then times recovery and
	/// lunge; during the chase it keeps counting, and TakeHit compares it with 2 s.
	/// </summary>
	private TimeSpan timeShootTime;
	/// <summary>
	/// Used twice: in the chase it counts up to the 5 s burst cooldown, and during the burst it
	/// counts the burst's length.
	/// </summary>
	private TimeSpan timeProtectTime;
	/// <summary>
	/// Accumulates OnUpdate time in the active form only, after the intro.
	/// </summary>
	private TimeSpan timeStateTime;
	private SoundEffect soundSlash;
	private SoundEffect soundLaser;
	private SoundEffect soundBlood;
	/// <summary>
	/// Both instances are passed back into PlayIfFinished and replaced by what it returns, so each
	/// hit sound keeps one tracked instance.
	/// </summary>
	private SoundEffectInstance instanceLaser;
	private SoundEffectInstance instanceSlash;
	private XNParticleSystem particleLaser;
	private XNParticleSystem particleExplosion;
	/// <summary>
	/// Set for the burst phase; it holds off the chase branch in OnUpdate and locks Move(float).
	/// </summary>
	private bool protecting;
	/// <summary>
	/// Animation offset: 0 in the passive form, 4 in the active one, so walk, strike wind-up, block
	/// pose and burst are sleepBossAnim plus 0, 1, 2 and 3.
	/// </summary>
	private int sleepBossAnim;
	/// <summary>
	/// Read by Activate to choose the form; Die clears it on the fifth counted defeat and
	/// ResetPassive sets it again.
	/// </summary>
	public bool isPassive;
	/// <summary>
	/// Counts Die calls while passive; ResetPassive clears it.
	/// </summary>
	private int beatBoss;

	// Constructor
	public BossMonster()
	{
		// Down walk
		AddAnimation(
			SpriteView.Down,
			new XNAnimation(
				Content.Load<Texture2D>("DM/walk/DM_walk_down"),
				new Vector2(37, 52),
				"DM/walk/walk_data_down",
				0.1f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Left walk
		AddAnimation(
			SpriteView.Left,
			new XNAnimation(
				Content.Load<Texture2D>("DM/walk/DM_walk_up"),
				new Vector2(40, 51),
				"DM/walk/walk_data_up",
				0.1f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Up walk
		AddAnimation(
			SpriteView.Up,
			new XNAnimation(
				Content.Load<Texture2D>("DM/walk/DM_walk_left"),
				new Vector2(35, 49),
				"DM/walk/walk_data_left",
				0.1f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Right walk
		AddAnimation(
			SpriteView.Right,
			new XNAnimation(
				Content.Load<Texture2D>("DM/walk/DM_walk_up"),
				new Vector2(40, 51),
				"DM/walk/walk_data_right",
				0.1f,
				XNAnimationFrameDirection.Forward,
				true)
			);
		// Sets are numbered in the order they are added (0 walk, 1 strike wind-up, 2 block pose, 3
		// burst, then 4 to 7 the same again); GetAnimation's second argument is that number, and
		// each set's Left entry is mirrored right after it is added.
		GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

		// Down slash
		AddAnimation(
			SpriteView.Down,
			new XNAnimation(
				Content.Load<Texture2D>("DM/slash/DM_slash_down"),
				new Vector2(44, 80),
				"DM/slash/slash_data_down",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Left slash
		AddAnimation(
			SpriteView.Left,
			new XNAnimation(
				Content.Load<Texture2D>("DM/slash/DM_slash_up"),
				new Vector2(74, 49),
				"DM/slash/slash_data_up",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Up slash
		AddAnimation(
			SpriteView.Up,
			new XNAnimation(
				Content.Load<Texture2D>("DM/slash/DM_slash_left"),
				new Vector2(40, 74),
				"DM/slash/NotUsed",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Right slash
		AddAnimation(
			SpriteView.Right,
			new XNAnimation(
				Content.Load<Texture2D>("DM/slash/DM_slash_up"),
				new Vector2(74, 49),
				"DM/slash/slash_data_right",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);
		GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

		// Down pre cast
		AddAnimation(
			SpriteView.Down,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_pre_cast_down"),
				new Vector2(37, 50),
				"DM/shoot/shoot_pre_cast_data_down",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Left pre cast
		AddAnimation(
			SpriteView.Left,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_pre_cast_up"),
				new Vector2(40, 49),
				"DM/shoot/shoot_pre_cast_data_up",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Up pre cast
		AddAnimation(
			SpriteView.Up,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_pre_cast_down"),
				new Vector2(35, 47),
				"DM/shoot/shoot_pre_cast_data_left",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Right pre cast
		AddAnimation(
			SpriteView.Right,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_pre_cast_up"),
				new Vector2(40, 49),
				"DM/shoot/shoot_pre_cast_data_right",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);
		GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

		// Down shoot
		AddAnimation(
			SpriteView.Down,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_down"),
				new Vector2(67, 76),
				"DM/shoot/shoot_data_down",
				0.06f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Left shoot
		AddAnimation(
			SpriteView.Left,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_down"),
				new Vector2(67, 76),
				"DM/shoot/shoot_data_up",
				0.06f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Up shoot
		AddAnimation(
			SpriteView.Up,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_down"),
				new Vector2(67, 76),
				"DM/shoot/shoot_data_left",
				0.06f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Right shoot
		AddAnimation(
			SpriteView.Right,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_down"),
				new Vector2(67, 76),
				"DM/shoot/shoot_data_right",
				0.06f,
				XNAnimationFrameDirection.Forward,
				true)
			);
		GetAnimation(SpriteView.Left, 3).SpriteEffect = SpriteEffects.FlipHorizontally;

		// Down walk weak
		AddAnimation(
			SpriteView.Down,
			new XNAnimation(
				Content.Load<Texture2D>("DM/walk/DM_walk_down_weak"),
				new Vector2(37, 52),
				"DM/walk/walk_data_down",
				0.1f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Left walk weak
		AddAnimation(
			SpriteView.Left,
			new XNAnimation(
				Content.Load<Texture2D>("DM/walk/DM_walk_up_weak"),
				new Vector2(40, 51),
				"DM/walk/walk_data_up",
				0.1f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Up walk weak
		AddAnimation(
			SpriteView.Up,
			new XNAnimation(
				Content.Load<Texture2D>("DM/walk/DM_walk_left_weak"),
				new Vector2(35, 49),
				"DM/walk/walk_data_left",
				0.1f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Right walk weak
		AddAnimation(
			SpriteView.Right,
			new XNAnimation(
				Content.Load<Texture2D>("DM/walk/DM_walk_up_weak"),
				new Vector2(40, 51),
				"DM/walk/walk_data_right",
				0.1f,
				XNAnimationFrameDirection.Forward,
				true)
			);
		GetAnimation(SpriteView.Left, 4).SpriteEffect = SpriteEffects.FlipHorizontally;

		// Down slash weak
		AddAnimation(
			SpriteView.Down,
			new XNAnimation(
				Content.Load<Texture2D>("DM/slash/DM_slash_down_weak"),
				new Vector2(44, 80),
				"DM/slash/slash_data_down",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Left slash weak
		AddAnimation(
			SpriteView.Left,
			new XNAnimation(
				Content.Load<Texture2D>("DM/slash/DM_slash_up_weak"),
				new Vector2(74, 49),
				"DM/slash/slash_data_up",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Up slash weak
		AddAnimation(
			SpriteView.Up,
			new XNAnimation(
				Content.Load<Texture2D>("DM/slash/DM_slash_left_weak"),
				new Vector2(40, 74),
				"DM/slash/NotUsed",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Right slash weak
		AddAnimation(
			SpriteView.Right,
			new XNAnimation(
				Content.Load<Texture2D>("DM/slash/DM_slash_up_weak"),
				new Vector2(74, 49),
				"DM/slash/slash_data_right",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);
		GetAnimation(SpriteView.Left, 5).SpriteEffect = SpriteEffects.FlipHorizontally;

		// Down pre cast weak
		AddAnimation(
			SpriteView.Down,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_pre_cast_down_weak"),
				new Vector2(37, 50),
				"DM/shoot/shoot_pre_cast_data_down",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Left pre cast weak
		AddAnimation(
			SpriteView.Left,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_pre_cast_up_weak"),
				new Vector2(40, 49),
				"DM/shoot/shoot_pre_cast_data_up",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Up pre cast weak
		AddAnimation(
			SpriteView.Up,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_pre_cast_down_weak"),
				new Vector2(35, 47),
				"DM/shoot/shoot_pre_cast_data_left",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);

		// Right pre cast weak
		AddAnimation(
			SpriteView.Right,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_pre_cast_up_weak"),
				new Vector2(40, 49),
				"DM/shoot/shoot_pre_cast_data_right",
				0.5f,
				XNAnimationFrameDirection.Forward,
				false)
			);
		GetAnimation(SpriteView.Left, 6).SpriteEffect = SpriteEffects.FlipHorizontally;

		// Down shoot weak
		AddAnimation(
			SpriteView.Down,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_down_weak"),
				new Vector2(67, 76),
				"DM/walk/walk_data_down",
				0.06f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Left shoot weak
		AddAnimation(
			SpriteView.Left,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_down_weak"),
				new Vector2(67, 76),
				"DM/walk/walk_data_up",
				0.06f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Up shoot weak
		AddAnimation(
			SpriteView.Up,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_down_weak"),
				new Vector2(67, 76),
				"DM/walk/walk_data_left",
				0.06f,
				XNAnimationFrameDirection.Forward,
				true)
			);

		// Right shoot weak
		AddAnimation(
			SpriteView.Right,
			new XNAnimation(
				Content.Load<Texture2D>("DM/shoot/DM_shoot_down_weak"),
				new Vector2(67, 76),
				"DM/walk/walk_data_right",
				0.06f,
				XNAnimationFrameDirection.Forward,
				true)
			);
		GetAnimation(SpriteView.Left, 7).SpriteEffect = SpriteEffects.FlipHorizontally;

		Scale = new Vector2(1.3f);

		// Reset stuffs
		SetView(SpriteView.Down);
		// Index 0 is the normal walk; Activate picks 0 or 4 again.
		SetAnimation(0);

		// Both particle systems are owned by the boss; OnUpdate advances them and Draw renders
		// them, whatever state the boss is in.
		particleExplosion = new ExplosionParticles(Content.Load<Texture2D>("main_sprite"), 1);
		particleExplosion.SortLevel = 2;

		particleLaser = new LongBurstParticles(Content.Load<Texture2D>("main_sprite"), 1);
		particleLaser.SortLevel = 6;

		soundSlash = Content.Load<SoundEffect>("Sound/dm_slash");
		soundLaser = Content.Load<SoundEffect>("Sound/dm_laser");
		soundBlood = Content.Load<SoundEffect>("Sound/explosion");

		SetCollisionBox(new Vector2(Width / 20f), new Vector2(0, 32));

		// Starts passive; it switches to active on the fifth Die call in a
		// FinalBossBattle map.
		isPassive = true;
	}

	public override void Activate(GameplayScreen screen, TileSprite tile)
	{
		base.Activate(screen, tile);

		// Reset stuffs
		speedDM = 0.1f;
		slashSpeedDM = 0.3f;
		laserSpeedDM = 1.0f;

		// The form also fixes sleepBossAnim, so every later SetAnimation in OnUpdate, HandleEvent
		// and TakeHit picks from the matching set.
		if (isPassive)
		{
			State = EffectState.Idle;
			sleepBossAnim = 0;

			Health = 20;
			SetAnimation(0);
			PointDrops = 10;
		}
		else
		{
			State = EffectState.Boss;
			sleepBossAnim = 4;

			Health = 200;
			SetAnimation(4);
			PointDrops = 200;
		}

		Play(true);

		// Timing stuffs
		timeWalk = TimeSpan.Zero;
		timeSlashTime = TimeSpan.Zero;
		timeShootTime = TimeSpan.Zero;
		timeProtectTime = TimeSpan.Zero;
		protecting = false;

		slashing = false;
		shooting = false;
		waitTime = false;
		lastLaserShoot = false;

		// Exclude attack modes
		Modes.SetExcluded(new AttackType[]
		{
			AttackType.Blasted,
			AttackType.Stunned,
			AttackType.Slowed,
			AttackType.Marked
		});

		particleLaser.Clear();
		// With brake set, OnUpdate runs only the intro pause; introTime is zeroed here, so the
		// release timer in OnUpdate also starts from zero.
		brake = true;
		introTime = TimeSpan.Zero;

		timeStateTime = TimeSpan.Zero;
	}

	public void ResetPassive()
	{
		// Takes effect at the next Activate, which reads isPassive; clearing beatBoss means five
		// more passive defeats are needed.
		isPassive = true;
		beatBoss = 0;
	}

	public override void OnUpdate(TimeSpan gameTime)
	{
		base.OnUpdate(gameTime);

		// Everything below runs only while Active; otherwise only the boss-mode release and the
		// particles advance.
		if (Kind == EffectKind.Active)
		{
			if (brake)
			{
				introTime += gameTime;
				// The pause is 0.5 s for the passive form and 1 s for the active one; only the
				// active form calls ShowChestItem when it ends.
				if (introTime.TotalSeconds >= (isPassive ? 0.5f : 1))
				{
					if (!isPassive)
					{
						GameScreen.Instance.ShowChestItem();
					}
					introTime = TimeSpan.Zero;
					brake = false;
				}
			}
			else
			{
				// Only one branch of this chain runs per frame, so a phase flag set earlier in the
				// chain holds off the later phases until it is cleared.
				if (slashing)
				{
					timeSlashTime += gameTime;
					if (timeSlashTime.TotalSeconds > 0.2f)
					{
						timeSlashTime = TimeSpan.Zero;
						slashing = false;
						// Returns to the current form's walk animation (index 0 or 4).
						SetAnimation(sleepBossAnim);
					}
				}
				else if (waitTime)
				{
					// Before firing, the strike waits for the non-looping wind-up animation to
					// end; its FrameTime (0.1, or 0.5 for a counter) decides how long that takes.
					if (!lastLaserShoot)
					{
						if (AnimationController.IsFinished)
						{
							ShootLaser();
							lastLaserShoot = true;
							timeShootTime = TimeSpan.Zero;
							if (shooting)
							{
								XNSound.Play(soundLaser, 1f, 0f, Position, Owner.GetCamera().Position);
							}
							else
							{
								XNSound.Play(soundSlash, 1f, -1f, Position, Owner.GetCamera().Position);
							}
						}
					}
					else
					{
						// Recovery after the strike fires lasts 1 s for a counter and 0.2 s
						// otherwise; then the walk animation and all strike flags are restored.
						float maxTimeShoot = shooting ? 1.0f : 0.2f;
						timeShootTime += gameTime;
						if (timeShootTime.TotalSeconds > maxTimeShoot)
						{
							SetAnimation(sleepBossAnim);
							waitTime = false;
							lastLaserShoot = false;
							shooting = false;
							timeShootTime = TimeSpan.Zero;
						}
					}

					// Lunge window: the frame that fires has timeShootTime 0. With 16 ms frames, a
					// plain strike moves on two frames (0 and 0.016 < 0.02) and a counter on seven
					// (up to 0.096), each by lastLaserVelocity times 1.0 × 16.
					float maxTimeSlashing = shooting ? 0.1f : 0.02f;
					if (AnimationController.IsFinished && timeShootTime.TotalSeconds < maxTimeSlashing)
					{
						Move(lastLaserVelocity * (laserSpeedDM * gameTime.Milliseconds));
					}
				}
				else if (protecting)
				{
					timeProtectTime += gameTime;
					// The burst lasts 1 s in the passive form and 5 s in the active one; on the
					// frame it ends the timer is zeroed, so the drift below skips that frame.
					if (timeProtectTime.TotalSeconds >= (isPassive ? 1 : 5))
					{
						SetAnimation(sleepBossAnim);
						timeProtectTime = TimeSpan.Zero;
						protecting = false;
					}

					// Steering example: with lastLaserVelocity (1, 0) and toHero (0, 1), one frame
					// gives (0.97, 0.03), and the boss then drifts at 0.3 per millisecond along
					// it.
					if (timeProtectTime.TotalSeconds >= 0.5)
					{
						Vector2 toHero = Hero.DirectionToPlayer(Position);
						lastLaserVelocity += (toHero - lastLaserVelocity) * 0.03f;
						Move(lastLaserVelocity * (slashSpeedDM * gameTime.Milliseconds));
					}

					// Called on every frame of the burst, so anything staying within 40 units of
					// Position is hit again on each frame.
					ShootToEverybody();
				}
				else
				{
					// Here timeProtectTime is the cooldown; only frames spent in this chase branch
					// count toward the 5 s.
					timeProtectTime += gameTime;
					if (timeProtectTime.TotalSeconds >= 5)
					{
						// Centre of the burst and of its confuse radius, shifted Height/3 from
						// Position on Y.
						Vector2 burstCenter = new Vector2(Position.X, Position.Y + Height / 3f);

						// Affect player
						if (Vector2.Distance(burstCenter, Hero.Instance.Position) <= CONFUSE_RADIOUS)
						{
							Hero.Instance.ActivateModeAt(AttackType.Marked, XNMath.GetDirection(Position, Hero.Instance.Position));
						}

						// Hit other entities
						for (int i = 0; i < ActiveEffects.Count; ++i)
						{
							EffectSprite entity = ActiveEffects[i];
							if (entity != this && entity.Kind != EffectKind.Dying && Vector2.Distance(burstCenter, entity.Position) <= CONFUSE_RADIOUS)
							{
								// Other entities take 3 damage here, unlike the 1 of strikes
								// and contact.
								entity.TakeHit(3, XNMath.GetDirection(Position, entity.Position), 10f);
							}
						}

						// Burst
						particleLaser.Add(burstCenter, Color.White, Color.Black);
						GameScreen.Instance.Vibrate(Hero.Instance.Player, 10f, TimeSpan.FromMilliseconds(100));
						XNSound.Play(soundBlood, 1f, 0f, Position, Owner.GetCamera().Position);
						XNSound.Play(soundLaser, 1f, 0f, Position, Owner.GetCamera().Position);

						SetAnimation(3 + sleepBossAnim);
						Play(true);

						protecting = true;
						timeProtectTime = TimeSpan.Zero;
					}

					// The chase is skipped on the frame a burst starts.
					if (!protecting)
					{
						// Distance is taken before the move, so the strike check uses the position
						// from the start of the frame.
						float distance = Vector2.Distance(Hero.Instance.Position, Position);

						lastLaserVelocity = Hero.DirectionToPlayer(Position);
						Move(lastLaserVelocity * (speedDM * gameTime.Milliseconds));

						// Example: a hero 40 units away is under 50, so the current form's set 1
						// wind-up starts with FrameTime 0.1.
						if (distance < SLASH_DISTANCE)
						{
							SetAnimation(1 + sleepBossAnim);
							CurrentAnimation.FrameTime = 0.1f;
							timeShootTime = TimeSpan.Zero;
							waitTime = true;
						}

						// This also advances a just-reset timer by one frame; outside strikes it
						// keeps growing, which is what TakeHit's 2 s test reads.
						timeShootTime += gameTime;

						// timeWalk is cleared by every hit in TakeHit; HandleEvent needs it
						// above 0.5 s.
						timeWalk += gameTime;
					}
				}

				if (!isPassive)
				{
					timeStateTime += gameTime;
					// In the active form, every 5 s of OnUpdate calls after the intro lock the
					// floor again.
					if (timeStateTime.TotalSeconds >= 5)
					{
						Owner.SetBossMode(true);
						timeStateTime = TimeSpan.Zero;
					}
				}
			}
		}
		else if (IsReady && !isPassive && !GameScreen.Instance.IsTimeAttack)
		{
			// Runs once this effect is no longer Active, only for the active form outside
			// time-attack play; from 1 s on, boss mode is switched off on every frame.
			introTime += gameTime;
			// Reuses introTime, which Activate resets.
			if (introTime.TotalSeconds >= 1)
			{
				Owner.SetBossMode(false);
			}
		}

		// Particles advance every frame whatever Kind is, so the death explosion keeps animating
		// after the boss leaves the Active state.
		particleExplosion.Update(gameTime);
		particleLaser.Update(gameTime);
	}

	protected override void Move(float value)
	{
		// Only this float overload is gated; the Vector2 moves in OnUpdate resolve to another
		// overload and are not stopped by these flags.
		if (!protecting && !waitTime && !slashing)
		{
			base.Move(value);
		}
	}

	protected override void HandleEvent(CollisionKind kind)
	{
		base.HandleEvent(kind);

		switch (kind)
		{
		// Bumping into the hero, a wall or another enemy can start a strike, just as getting
		// within 50 units does, but only if more than 0.5 s of chase time has passed since the
		// last TakeHit.
		case CollisionKind.Player:
		case CollisionKind.Wall:
		case CollisionKind.Enemy:
			// Start attack
			if (!waitTime && !slashing && !protecting && timeWalk.TotalSeconds > 0.5f)
			{
				SetAnimation(sleepBossAnim + 1);
				// Same 0.1 frame time as the strike started by proximity; counters use 0.5.
				CurrentAnimation.FrameTime = 0.1f;
				timeShootTime = TimeSpan.Zero;
				waitTime = true;
			}
			break;
		}
	}

	public override DamageResult TakeHit(int damage, Vector2 origin, float knockback)
	{
		// Starts as Blocked; each path below either overwrites it or leaves it.
		DamageResult result = DamageResult.Blocked;

		bool counterAttack = false;
		// If protecting
		if (protecting)
		{
			// During a burst every hit lands, at a quarter of the knockback.
			result = base.TakeHit(damage, origin, knockback * 0.25f);
		}
		else if (XNMath.Random.Next(4) == 1 || waitTime || damage == 0)
		{
			// Next(4) returns 0 to 3, so one hit in four skips the facing check; a strike in
			// progress or a 0-damage hit also goes straight to the base.
			result = base.TakeHit(damage, origin, knockback);
		}
		else
		{
			// A hit lands only when the origin's sign matches the facing: facing Down, origin (0,
			// 1) lands and (0, -1) is blocked; a zero component is always blocked.
			switch (View)
			{
			case SpriteView.Down:
				if (origin.Y > 0)
				{
					result = DamageResult.Hit;
				}
				break;
			case SpriteView.Left:
				if (origin.X < 0)
				{
					result = DamageResult.Hit;
				}
				break;
			case SpriteView.Right:
				if (origin.X > 0)
				{
					result = DamageResult.Hit;
				}
				break;
			case SpriteView.Up:
				if (origin.Y < 0)
				{
					result = DamageResult.Hit;
				}
				break;
			}

			if (result == DamageResult.Hit)
			{
				// The result stays Hit here whatever the base call returns.
				base.TakeHit(damage, origin, knockback);
			}
			else
			{
				// Blocked hits still reach the base with 0 damage: half knockback while blocking,
				// full knockback on a counter.
				if (slashing)
				{
					base.TakeHit(0, origin, knockback * 0.5f);
					instanceSlash = XNSound.PlayIfFinished(instanceSlash, "electric3", 1f, 0f, Position, Owner.GetCamera().Position);
				}
				else if (XNMath.Random.Next(2) == 0 || timeShootTime.TotalSeconds < 2)
				{
					// Enters the block pose on a coin flip or while timeShootTime is under 2 s;
					// otherwise the hit is answered with a counter.
					SetAnimation(2 + sleepBossAnim);
					slashing = true;
					timeSlashTime = TimeSpan.Zero;
					base.TakeHit(0, origin, knockback * 0.5f);
					instanceSlash = XNSound.PlayIfFinished(instanceSlash, "electric3", 1f, 0f, Position, Owner.GetCamera().Position);
				}
				else
				{
					base.TakeHit(0, origin, knockback);
					counterAttack = true;
				}

				// All blocked paths report Blocked even though base TakeHit was called.
				result = DamageResult.Blocked;
			}
		}

		// A counter goes straight into the wind-up at the slower 0.5 frame time, and OnUpdate then
		// uses the laser sound, the 1 s recovery and the longer lunge.
		if (counterAttack)
		{
			waitTime = true;
			shooting = true;
			SetAnimation(1 + sleepBossAnim);
			CurrentAnimation.FrameTime = 0.5f;
			// Example: origin (1, 0) gives a lunge direction of (-1, 0).
			lastLaserVelocity = -origin;
			timeShootTime = TimeSpan.Zero;
		}

		// Hits of 0 damage never play this sound.
		if (result == DamageResult.Hit && damage > 0)
		{
			instanceLaser = XNSound.PlayIfFinished(instanceLaser, "electric4", 1f, XNMath.RandomBetween(0.1f, 0.2f), Position, Owner.GetCamera().Position);
		}

		// Every call, blocked or 0-damage included, resets timeWalk, so steady hits keep
		// HandleEvent from starting a strike.
		timeWalk = TimeSpan.Zero;
		return result;
	}

	/// <summary>
	/// Strike: a 20-radius circle 50 units from Position in the facing direction. It hits the hero
	/// for 2 unless already hurt, bumps waiting bombs and the chest in state 0, and hits other
	/// live effects for 1 damage.
	/// </summary>
	void ShootLaser()
	{
		// If View matched none of the four cases, the zone would stay a default Circle.
		Circle attackZone = new Circle();
		switch (View)
		{
		case SpriteView.Up:
			attackZone = new Circle(new Vector2(Position.X, Position.Y - SLASH_DISTANCE), 20);
			break;
		case SpriteView.Right:
			attackZone = new Circle(new Vector2(Position.X + SLASH_DISTANCE, Position.Y), 20);
			break;
		case SpriteView.Down:
			attackZone = new Circle(new Vector2(Position.X, Position.Y + SLASH_DISTANCE), 20);
			break;
		case SpriteView.Left:
			attackZone = new Circle(new Vector2(Position.X - SLASH_DISTANCE, Position.Y), 20);
			break;
		}

		// Explosion player
		if (Hero.Instance.State != Hero.PlayerState.Dead)
		{
			// The overlap uses the hero's pickup circle, while bombs, the chest and effects use
			// BoundingCircle.
			if (XNMath.CirclesIntersect(Hero.Instance.GetPickupCircle(), attackZone))
			{
				Hero.Instance.TakeHit(2, XNMath.GetDirection(Position, Hero.Instance.Position), true);
			}
		}

		// Bombs
		foreach (XNPool<ExplosiveContainer>.Node node in Owner.explosiveContainers.ActiveNodes)
		{
			ExplosiveContainer bomb = node.Item;
			if (bomb.State == ExplosiveContainer.ContainerState.NOT_DESTROYED)
			{
				if (XNMath.CirclesIntersect(bomb.BoundingCircle(), attackZone))
				{
					bomb.TakeHit(1, XNMath.GetDirection(Position, bomb.Position), false);
				}
			}
		}

		// Chest
		if (Owner.hasChest && Owner.chest.State == 0)
		{
			if (XNMath.CirclesIntersect(Owner.chest.BoundingCircle(), attackZone))
			{
				Owner.chest.Hit(1, XNMath.GetDirection(Position, Owner.chest.Position));
			}
		}

		// Enemies
		for (int i = 0; i < ActiveEffects.Count; ++i)
		{
			EffectSprite entity = ActiveEffects[i];
			// The boss itself and Dying effects are skipped.
			if (entity != this && entity.Kind != EffectKind.Dying && XNMath.CirclesIntersect(entity.BoundingCircle(), attackZone))
			{
				entity.TakeHit(1, XNMath.GetDirection(Position, entity.Position), 10f);
			}
		}
	}

	/// <summary>
	/// Area strike centred on Position with radius 40 that hits the same targets for the same
	/// damage as ShootLaser; OnUpdate calls it on each frame of a burst.
	/// </summary>
	void ShootToEverybody()
	{
		Circle attackZone = new Circle(new Vector2(Position.X, Position.Y), 40);

		// Explosion player
		if (Hero.Instance.State != Hero.PlayerState.Dead)
		{
			if (XNMath.CirclesIntersect(Hero.Instance.GetPickupCircle(), attackZone))
			{
				Hero.Instance.TakeHit(2, XNMath.GetDirection(Position, Hero.Instance.Position), true);
			}
		}

		// Bombs
		foreach (XNPool<ExplosiveContainer>.Node node in Owner.explosiveContainers.ActiveNodes)
		{
			ExplosiveContainer bomb = node.Item;
			if (bomb.State == ExplosiveContainer.ContainerState.NOT_DESTROYED)
			{
				if (XNMath.CirclesIntersect(bomb.BoundingCircle(), attackZone))
				{
					bomb.TakeHit(1, XNMath.GetDirection(Position, bomb.Position), false);
				}
			}
		}

		// Chest
		if (Owner.hasChest && Owner.chest.State == 0)
		{
			if (XNMath.CirclesIntersect(Owner.chest.BoundingCircle(), attackZone))
			{
				Owner.chest.Hit(1, XNMath.GetDirection(Position, Owner.chest.Position));
			}
		}

		// Enemies
		for (int i = 0; i < ActiveEffects.Count; ++i)
		{
			EffectSprite entity = ActiveEffects[i];
			if (entity != this && entity.Kind != EffectKind.Dying && XNMath.CirclesIntersect(entity.BoundingCircle(), attackZone))
			{
				entity.TakeHit(1, XNMath.GetDirection(Position, entity.Position), 10f);
			}
		}
	}

	public override void Die(Vector2 diff)
	{
		base.Die(diff);

		if (isPassive)
		{
			// Passive defeats are counted only in FinalBossBattle maps; elsewhere a passive death
			// does nothing beyond base.Die.
			if (Owner.damageType == GameplayScreen.DamageType.FinalBossBattle)
			{
				beatBoss++;
				// Example: the first four calls only raise the count; the fifth clears isPassive
				// and returns, so the next Activate brings the boss back with 200 health and set
				// 4.
				if (beatBoss == 5)
				{
					isPassive = false;
					return;
				}
			}
		}
		else
		{
			// Explosion
			particleExplosion.Add(Position);

			// Circle of death!
			Circle circleExplosion = new Circle(Position, 500);

			// Lights in range
			LightSprite curLight;
			// Lights whose State is not 0 and that have not flashed take 1 damage if their
			// bounding circle touches the 500-radius circle.
			foreach (XNPool<LightSprite>.Node node in Owner.lights.ActiveNodes)
			{
				curLight = node.Item;
				if (curLight.State != 0 && !curLight.HasFlashed && XNMath.CirclesIntersect(curLight.BoundingCircle(), circleExplosion))
				{
					curLight.TakeDamage(1, XNMath.GetDirection(Position, curLight.Position));
				}
			}

			// Only the active form's death stops the music, freezes the hero and records the
			// defeat stat and achievement.
			XNMusic.Instance.Stop(true);

			Hero.Instance.IsFrozen = true;
			SteamManager.Manager.AddToStat(PlayerStat.STAT_DMDEFEATED, 1);
			SteamManager.Manager.UnlockAchievement(Achievement.ACH_DEFEAT_DM);
		}
	}

	public override RectangleF BaseRectangle()
	{
		// 36 units wide centred on Position.X, 30 tall starting at Position.Y.
		return new RectangleF(Position.X - 18, Position.Y, 36, 30);
	}

	public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
	{
		// Below
		particleExplosion.Draw(spriteBatch);
		particleLaser.Draw(spriteBatch);

		// Above
		base.Draw(gameTime, spriteBatch);
	}
}
