/*
 * A boss enemy that, after a half-second summon that opens an item pick, loops between roaming and
 * rounds of attacks. While roaming with no attacks queued, it curves around the hero and picks a
 * mode and a count after five seconds. Queued attacks then run back to back. A Throw fires a
 * three-shot spread from a pool. A Crow marks a tile, teleports there a second later and hurts the
 * hero if it is close. Pooled projectiles are updated and checked against the hero, other enemies
 * and explosive containers on every update. Die clears them and boss mode ends one second later.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed partial class ThirdBoss
    : EffectSprite
{
	private bool isSummoning;
	private TimeSpan stateTimer;
	/// <summary>
	/// Chosen at the end of each idle period and kept for every attack of that round.
	/// </summary>
	private AttackMode attackMode;
	private TimeSpan idleTimer;
	private bool isRoaming;
	/// <summary>
	/// Extra attacks still queued after the current one; setting it to n gives n + 1 attacks in the
	/// round, as traced in OnUpdate.
	/// </summary>
	private int attacksLeft;
	private float moveSpeed;
	/// <summary>
	/// Shared by roaming and throwing: roaming bends it on each update, and throwing resets it
	/// toward the hero.
	/// </summary>
	private Vector2 moveDirection;
	private XNParticleSystem trailParticles;
	private XNParticleSystem explosionParticles;
	private TimeSpan teleportTimer;
	private TimeSpan turnTimer;
	/// <summary>
	/// Radians added to the heading on each roaming update; its sign flips every second, so
	/// successive arcs bend opposite ways.
	/// </summary>
	private float turnRate;
	private Texture2D projectileTexture;
	private Texture2D projectileOverlayTexture;
	/// <summary>
	/// Nine reusable projectiles; a volley takes three, so at most three volleys are in flight.
	/// </summary>
	private XNPool<Projectile> projectiles;
	/// <summary>
	/// Not reset when a round starts, so a leftover of 0.5 s or more lets the next throw fire on
	/// its first update.
	/// </summary>
	private TimeSpan throwTimer;
	private XNParticleSystem projectileParticles;
	private XNParticleSystem impactParticles;
	private SoundEffect impactSound;
	private XNSprite targetMarker;
	private bool isTargeting;
	private TileSprite targetTile;
	private bool pendingFinish;
	private bool isHardMode;
	public ThirdBoss()
	{
		State = EffectState.Boss;

		base.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829373)), new Vector2(25f, 35f), StringResolver.ResolveString(-387826395), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829280)), new Vector2(30f, 30f), StringResolver.ResolveString(-387826371), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829373)), new Vector2(25f, 35f), StringResolver.ResolveString(-387826379), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829280)), new Vector2(30f, 30f), StringResolver.ResolveString(-387826419), 0.1f, XNAnimationFrameDirection.Forward, true));
		// Only the Right animation is flipped; Left and Up load one texture, and Right and Down
		// another.
		base.GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

		base.SetView(SpriteView.Left);
		base.SetAnimation(0);

		targetMarker = new XNSprite(Content.Load<Texture2D>(StringResolver.ResolveString(-387829306)));
		targetMarker.SortLevel = 9;

		trailParticles = new NavyFlashSystem(Content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 50);
		trailParticles.SortLevel = 6;
		explosionParticles = new ExplosionParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 1);
		explosionParticles.SortLevel = 2;

		projectileParticles = new MuzzleFlash(Content.Load<Texture2D>(StringResolver.ResolveString(-387829320)), 100);
		projectileParticles.SortLevel = 6;
		impactParticles = new LongBurstParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 5);
		impactParticles.SortLevel = 6;

		projectiles = new XNPool<Projectile>(9);
		foreach (XNPool<Projectile>.Node item in projectiles.AllNodes)
		{
			item.Item.SortLevel = 2;
		}
		projectileTexture = Content.Load<Texture2D>(StringResolver.ResolveString(-387829395));
		projectileOverlayTexture = Content.Load<Texture2D>(StringResolver.ResolveString(-387829440));

		SortLevel = 5;
		DepthSort = true;

		impactSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387827007));

		PointDrops = 100;
	}
	public override void Activate(GameplayScreen level, TileSprite block)
	{
		base.Activate(level, block);

		// Any choice other than Easy is hard mode: 125 health, speed 0.08 and turn rate 0.03,
		// instead of 100, 0.06 and 0.02.
		if (level.menuChoice == GameplayScreen.MenuChoice.Easy)
		{
			Health = 100;
			moveSpeed = 0.06f;
			turnRate = 0.02f;
			isHardMode = false;
		}
		else
		{
			Health = 125;
			moveSpeed = 0.08f;
			turnRate = 0.03f;
			isHardMode = true;
		}

		base.SetView(SpriteView.Left);
		base.SetAnimation(0);
		base.Play(true);
		SetGlow(Color.IndianRed, 0.4f, 1.2f, 2f, 8f, false);
		Modes.SetExcluded(new AttackType[] { AttackType.Slowed, AttackType.Stunned, AttackType.Marked, AttackType.Blasted });

		Scale = new Vector2(2f);

		// Starting in the roaming state with nothing queued means the first attack waits for a
		// full five-second idle.
		isRoaming = true;
		attacksLeft = 0;

		isSummoning = true;
		isTargeting = false;

		stateTimer = TimeSpan.Zero;

		Position = block.Position;
		pendingFinish = false;

		SetCollisionBox(new Vector2(2.5f), new Vector2(0f, 32f));
	}
	public override void OnUpdate(TimeSpan gameTime)
	{
		base.OnUpdate(gameTime);

		if (Kind == EffectKind.Active)
		{
			if (isSummoning)
			{
				stateTimer += gameTime;
				if (stateTimer.TotalSeconds >= 0.5)
				{
					GameScreen.Instance.ShowItemPick(2);

					stateTimer = TimeSpan.Zero;
					isSummoning = false;
				}
			}
			else
			{
				if (isRoaming)
				{
					if (attacksLeft == 0)
					{
						idleTimer += gameTime;
						if (idleTimer.TotalSeconds >= 5.0)
						{
							attackMode = (XNMath.Random.Next(2) == 1) ? AttackMode.Crow : AttackMode.Throw;
							// Easy queues 1 or 2 extra attacks and other choices queue 1 to 4,
							// giving 2–3 or 2–5 attacks in a row.
							attacksLeft = (Owner.menuChoice == GameplayScreen.MenuChoice.Easy) ? XNMath.Random.Next(2) + 1 : XNMath.Random.Next(4) + 1;
							isRoaming = false;

							idleTimer = TimeSpan.Zero;
						}

						moveDirection = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(moveDirection) + turnRate);
						// The turn is per update, not per second: at 0.02, sixty updates turn
						// about 1.2 radians. Speed is three times moveSpeed, for example 0.06 × 3
						// × 16 = 2.88 units in a 16 ms frame.
						Move(moveDirection * moveSpeed * 3f * gameTime.Milliseconds);

						turnTimer += gameTime;
						if (turnTimer.TotalSeconds >= 1.0)
						{
							// Every second the heading snaps back toward the hero before the arc
							// resumes in the other direction.
							moveDirection = XNMath.GetDirection(Position, Hero.Instance.Position);

							turnTimer = TimeSpan.Zero;
							turnRate *= -1;
						}
					}
					else
					{
						// A queued attack skips the idle, so the next update runs another attack
						// of the same mode.
						isRoaming = false;
						attacksLeft--;
					}
				}
				else
				{
					switch (attackMode)
					{
						case AttackMode.Throw:
							throwTimer += gameTime;
							if (throwTimer.TotalSeconds >= 0.5)
							{
								// A volley needs three free nodes; with fewer free, nothing is
								// fired and throwTimer keeps its value, but the attack still ends.
								if (projectiles.AvailableCount > 2)
								{
									float angle = XNMath.AngleFromDirection(XNMath.GetDirection(Position, Hero.Instance.Position));

									for (int i = 0; i < 3; i++)
									{
										// Shots spread at −45°, 0° and +45° around the aim; for a
										// hero straight to the right (angle 0) they go at −π/4, 0
										// and π/4.
										projectiles.Get().Item.Initialize(Owner, Tile, projectileTexture, projectileOverlayTexture, 1, Position, XNMath.DirectionFromAngle(angle - MathHelper.PiOver4 + i * MathHelper.PiOver4), 0.2f, 10f);
									}

									throwTimer = TimeSpan.Zero;
								}

								isRoaming = true;
							}

							// Whether or not it fired, the boss walks toward the hero at plain
							// moveSpeed during a throw attack.
							moveDirection = Hero.DirectionToPlayer(Position);
							Move(moveDirection * (moveSpeed * gameTime.Milliseconds));
							break;

						case (AttackMode.Crow):
							if (!isTargeting)
							{
								// One time in three the target is the hero's current tile; otherwise
								// Owner.GetRandomTile() picks it, with Tile as the fallback when that
								// gives null.
								targetTile = (XNMath.Random.Next(3) == 1) ? Hero.Instance.CurrentTile : Owner.GetRandomTile();
								if (targetTile == null)
									targetTile = Tile;

								targetMarker.Position = targetTile.Position;

								isTargeting = true;
							}

							// The marker spins at 6 radians per second until the landing.
							targetMarker.Rotation += 6f * (float)gameTime.TotalSeconds;

							teleportTimer += gameTime;
							// One second after the target is chosen, the boss teleports, leaving
							// smoke at its old position.
							if (teleportTimer.TotalSeconds >= 1.0)
							{
								Owner.SpawnSmoke(Position, Vector2.One, Color.White);
								// Tile moves with the boss, so later uses of Tile, such as
								// the loot spawn, take the landing tile.
								Tile = targetTile;
								Position = targetTile.Position;

								// The hero takes 3 damage when within 175 units of the landing
								// point; the last argument is false only on Easy.
								if (Vector2.Distance(Position, Hero.Instance.Position) <= 175f)
								{
									Hero.Instance.TakeHit(3, XNMath.GetDirection(Position, Hero.Instance.Position), (Owner.menuChoice == GameplayScreen.MenuChoice.Easy) ? false : true);
								}
								impactParticles.Add(Position);
								teleportTimer = TimeSpan.Zero;

								GameScreen.Instance.Vibrate(Hero.Instance.Player, 10f, TimeSpan.FromMilliseconds(100d));
								XNSound.Play(impactSound);

								// Clearing isTargeting hides the marker and lets the next Crow
								// attack pick a new tile.
								isTargeting = false;
								isRoaming = true;
							}
							break;
					}
				}

				// The trail is fed on every active update after summoning, whether roaming or
				// attacking.
				trailParticles.Add(Position, Color.Red, Color.White);
			}
		}
		else if (IsReady)
		{
			if (pendingFinish)
			{
				// This counts only updates where IsReady holds, so boss mode ends one second of
				// such updates after Die.
				stateTimer += gameTime;
				if (stateTimer.TotalSeconds >= 1.0)
				{
					Owner.SetBossMode(false);

					pendingFinish = false;
				}
			}
		}

		// The projectile loop runs whether or not the boss is active.
		foreach (XNPool<Projectile>.Node node in projectiles.ActiveNodes)
		{
			Projectile projectile = node.Item;
			projectile.Update(gameTime);

			// Checks run hero, then other enemies, then explosive containers, and each is skipped
			// once the projectile is Dead, so it hits one target. A dashing hero is never hit.
			if (projectile.Phase != Projectile.BallPhase.Dead)
			{
				if (Hero.Instance.State == Hero.PlayerState.Alive && !Hero.Instance.IsDashing)
				{
					if (XNMath.CirclesIntersect(Hero.Instance.BoundingCircle(), projectile.BoundingCircle()))
					{
						Hero.Instance.TakeHit(1, projectile.Velocity, true);
						projectile.Phase = Projectile.BallPhase.Dead;
					}
				}
			}

			if (projectile.Phase != Projectile.BallPhase.Dead)
			{
				for (int i = 0; i < ActiveEffects.Count; i++)
				{
					EffectSprite enemy = ActiveEffects[i];
					if (enemy != this && enemy.Kind == EffectKind.Active)
					{
						if (XNMath.CirclesIntersect(enemy.BoundingCircle(), projectile.BoundingCircle()))
						{
							// Projectiles also hurt the first other active enemy they overlap,
							// with the projectile's damage and knockback 5.
							enemy.TakeHit(projectile.Damage, projectile.Velocity, 5f);
							projectile.Phase = Projectile.BallPhase.Dead;
							break;
						}
					}
				}
			}

			if (projectile.Phase != Projectile.BallPhase.Dead)
			{
				foreach (XNPool<ExplosiveContainer>.Node containerNode in Owner.explosiveContainers.ActiveNodes)
				{
					ExplosiveContainer container = containerNode.Item;
					if (container.State == ExplosiveContainer.ContainerState.NOT_DESTROYED)
					{
						if (XNMath.CirclesIntersect(container.BoundingCircle(), projectile.BoundingCircle()))
						{
							container.TakeHit(1, projectile.Velocity, false);

							projectile.Phase = Projectile.BallPhase.Dead;
							break;
						}
					}
				}
			}

			// Dead projectiles are only flagged here; ReturnAllFlagged after the loop puts them
			// back in the pool.
			if (projectile.Phase == Projectile.BallPhase.Dead)
				projectiles.FlagForReturn(node);

			// Every projectile, including one flagged this update, emits a particle opposite its
			// rotation, jittered by up to 0.1 radians.
			projectileParticles.Add(node.Item.Position, Color.Red, Color.White, (node.Item.Rotation - MathHelper.Pi) + XNMath.RandomBetween(-0.1f, 0.1f), (node.Item.Rotation - MathHelper.Pi) + XNMath.RandomBetween(-0.1f, 0.1f));
		}
		projectiles.ReturnAllFlagged();

		//do particles
		trailParticles.Update(gameTime);
		explosionParticles.Update(gameTime);

		projectileParticles.Update(gameTime);
		impactParticles.Update(gameTime);
	}
	public override DamageResult TakeHit(int damage, Vector2 origin, float knock)
	{
		// Damage always lands in full; hits of 2 or less keep only a tenth of their knockback, so
		// knock 10 becomes 1.
		if (damage > 2)
			return base.TakeHit(damage, origin, knock);
		else
			return base.TakeHit(damage, origin, knock * 0.1f);
	}
	public override void Die(Vector2 direction)
	{
		base.Die(direction);

		explosionParticles.Add(Position);

		Circle circle = new Circle(Position, 500f);
		foreach (XNPool<LightSprite>.Node node in Owner.lights.ActiveNodes)
		{
			LightSprite light = node.Item;
			if (light.State != LightState.NONE)
			{
				if (light.HasFlashed == false)
				{
					if (XNMath.CirclesIntersect(light.BoundingCircle(), circle))
					{
						light.TakeDamage(1, XNMath.GetDirection(Position, light.Position));
					}
				}
			}
		}

		//loot
		ParticleSystem2.Spawn(Particle.ParticleKind.Grey, 4, Position, 0f, MathHelper.TwoPi, Owner, Tile);
		ParticleSystem2.Spawn(Particle.ParticleKind.Red, 1, Position, 0f, MathHelper.TwoPi, Owner, Tile);

		// Clearing the pool removes any projectiles still in flight when the boss dies.
		projectiles.Clear();
		XNMusic.Instance.Stop(true);

		isTargeting = false;

		// OnUpdate waits a further second once IsReady before calling Owner.SetBossMode(false).
		pendingFinish = true;

		if (isHardMode)
			SteamManager.Manager.UnlockAchievement(Achievement.ACH_BOSS3_HARD);
		else
			SteamManager.Manager.UnlockAchievement(Achievement.ACH_BOSS3);
	}
	public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
	{
		// Draws in call order: the marker while targeting, the four particle systems, the body,
		// then the active projectiles.
		if (isTargeting)
			targetMarker.Draw(spriteBatch);

		trailParticles.Draw(spriteBatch);
		explosionParticles.Draw(spriteBatch);
		projectileParticles.Draw(spriteBatch);
		impactParticles.Draw(spriteBatch);

		base.Draw(gameTime, spriteBatch);

		foreach (XNPool<Projectile>.Node node in projectiles.ActiveNodes)
			node.Item.Draw(spriteBatch);
	}

	/// <summary>
	/// The boss's current attack.
	/// </summary>
	public enum AttackMode
	{
		Crow,
		Throw
	}
}
