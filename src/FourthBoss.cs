/*
 * A boss enemy that spends its first half second of activity summoning, which opens an item pick,
 * then chases the hero. Every five seconds it switches between a walk and a charge that uses a
 * second animation set and moves 2.5 times faster. Charging changes how it takes hits and makes it
 * damage other enemies it touches. Die bursts particles, damages nearby lights, spawns loot, stops
 * the music and unlocks an achievement. OnUpdate then ends boss mode one second later.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed class FourthBoss
    : EffectSprite
{
	/// <summary>
	/// True from Activate until half a second of active updates has passed; while set, the boss
	/// neither walks nor charges.
	/// </summary>
	private bool isSummoning;
	/// <summary>
	/// Used by two stages in turn: the summon delay, which zeroes it when done, and then the
	/// one-second wait after death.
	/// </summary>
	private TimeSpan stateTimer;
	/// <summary>
	/// Time spent in the current walk or charge phase; a phase ends once this exceeds five seconds,
	/// and the timer restarts at zero.
	/// </summary>
	private TimeSpan phaseTimer;
	private float moveSpeed;
	private bool isCharging;
	private XNParticleSystem explosionParticles;
	private XNParticleSystem trailParticles;
	/// <summary>
	/// Set by Die and cleared by OnUpdate once boss mode has been switched off.
	/// </summary>
	private bool pendingFinish;
	private bool isHardMode;
	public FourthBoss()
	{
		State = EffectState.Boss;

		// Animation index 0 for each view, with 61 by 58 frames; OnUpdate selects it again when a
		// charge ends.
		base.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829192)), new Vector2(61f, 58f), StringResolver.ResolveString(-387826395), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829192)), new Vector2(61f, 58f), StringResolver.ResolveString(-387826371), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829192)), new Vector2(61f, 58f), StringResolver.ResolveString(-387826379), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829192)), new Vector2(61f, 58f), StringResolver.ResolveString(-387826419), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.GetAnimation(SpriteView.Down, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

		// Animation index 1, with larger 89 by 69 frames, selected while charging; as with index
		// 0, only its Down view is flipped.
		base.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829243)), new Vector2(89f, 69f), StringResolver.ResolveString(-387826459), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829243)), new Vector2(89f, 69f), StringResolver.ResolveString(-387826446), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829243)), new Vector2(89f, 69f), StringResolver.ResolveString(-387826485), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387829243)), new Vector2(89f, 69f), StringResolver.ResolveString(-387826496), 0.1f, XNAnimationFrameDirection.Forward, true));
		base.GetAnimation(SpriteView.Down, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

		explosionParticles = new ExplosionParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 1);
		explosionParticles.SortLevel = 2;
		trailParticles = new BloodParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 50);
		trailParticles.SortLevel = 2;

		PointDrops = 100;
	}
	public override void Activate(GameplayScreen level, TileSprite block)
	{
		base.Activate(level, block);

		// Every menu choice other than Easy counts as hard, giving 150 health instead of 100.
		if (level.menuChoice == GameplayScreen.MenuChoice.Easy)
		{
			Health = 100;
			isHardMode = false;
		}
		else
		{
			Health = 150;
			isHardMode = true;
		}

		// A factor applied per millisecond: a 16 ms frame walks 0.055 × 16 = 0.88 units, and a
		// charge at 2.5 times this covers 2.2 units.
		moveSpeed = 0.055f;

		SetGlow(Color.Red, 0.8f, 2f, 2f, 8f, true);
		Play(true);
		Modes.SetExcluded(new AttackType[] { AttackType.Slowed, AttackType.Stunned, AttackType.Marked, AttackType.Blasted });
		Scale = new Vector2(2.5f);

		base.SetView(SpriteView.Right);

		isSummoning = true;
		stateTimer = TimeSpan.Zero;

		Position = block.Position;
		IsDead = false;
		pendingFinish = false;

		SetCollisionBox(new Vector2(6f), new Vector2(0f, Height / 6f));
	}
	public override void OnUpdate(TimeSpan gameTime)
	{
		base.OnUpdate(gameTime);

		// While the boss is not Active, only the post-death wait and the particle updates run.
		if (Kind == EffectKind.Active)
		{
			if (isSummoning)
			{
				stateTimer += gameTime;
				if (stateTimer.TotalSeconds >= 0.5)
				{
					// Runs once, when the delay first reaches half a second; after that the walk
					// and charge cycle begins.
					GameScreen.Instance.ShowItemPick(3);

					stateTimer = TimeSpan.Zero;
					isSummoning = false;
				}
			}
			else
			{
				if (isCharging)
				{
					// Both phases steer straight toward the hero, and distance scales with the
					// millisecond part of the frame time.
					Move(Hero.DirectionToPlayer(Position) * (moveSpeed * 2.5f * gameTime.Milliseconds));

					phaseTimer += gameTime;
					if (phaseTimer.TotalSeconds > 5.0)
					{
						isCharging = false;
						phaseTimer = TimeSpan.Zero;

						SetAnimation(0);
						IsDead = false;
					}
				}
				else
				{
					Move(Hero.DirectionToPlayer(Position) * (moveSpeed * gameTime.Milliseconds));

					phaseTimer += gameTime;
					// After more than five seconds of walking, a charge starts with animation 1
					// and IsDead set until the charge ends.
					if (phaseTimer.TotalSeconds > 5.0)
					{
						isCharging = true;
						phaseTimer = TimeSpan.Zero;

						SetAnimation(1);
						IsDead = true;
					}
				}

				// A black trail puff is added every non-summoning frame, 10 units above Position.
				trailParticles.Add(new Vector2(Position.X, Position.Y - 10f), Color.Black, Color.Black, -0.5f, 0.5f);
			}
		}
		else if (IsReady && pendingFinish)
		{
			stateTimer += gameTime;
			if (stateTimer.TotalSeconds >= 1.0)
			{
				Owner.SetBossMode(false);

				pendingFinish = false;
			}
		}

		explosionParticles.Update(gameTime);
		trailParticles.Update(gameTime);
	}
	public override DamageResult TakeHit(int damage, Vector2 origin, float knock)
	{
		DamageResult result = DamageResult.None;

		// While charging, hits of 3 or less reach the base with zero damage and half knockback, so
		// a 2-damage hit at knock 10 only pushes with 5. Hits above 3 always land in full.
		if (damage > 3 || !isCharging)
			result = base.TakeHit(damage, origin, knock);
		else
			result = base.TakeHit(0, origin, knock * 0.5f);

		// Every hit outside the charge calls Owner with Tile and a count that is one higher
		// when damage is above 1.
		if (!isCharging)
		{
			// On Hard, a one-in-three roll lowers the count by one, so a 2-damage hit passes 2
			// instead of 3.
			if (Owner.menuChoice == GameplayScreen.MenuChoice.Hard && XNMath.Random.Next(3) == 1)
				Owner.StrikeTile(Tile, (damage > 1) ? 2 : 1);
			else
				Owner.StrikeTile(Tile, (damage > 1) ? 3 : 2);
		}

		return result;
	}
	protected override void HandleEvent(CollisionKind kind)
	{
		// Outside a charge, collisions are not passed to the base at all.
		if (isCharging)
		{
			base.HandleEvent(kind);

			// Touching another enemy while charging hits every other active enemy overlapping
			// it, for 1 with knockback 10.
			if (kind == CollisionKind.Enemy)
			{
				for (int i = 0; i < ActiveEffects.Count; i++)
				{
					EffectSprite enemy = ActiveEffects[i];
					if (enemy != this && enemy.Kind == EffectKind.Active)
					{
						if (BoundingRectangle().Intersects(enemy.BoundingRectangle()))
						{
							enemy.TakeHit(1, XNMath.GetDirection(Position, enemy.Position), 10f);
						}
					}
				}
			}
		}
	}
	public override void Die(Vector2 direction)
	{
		base.Die(direction);

		explosionParticles.Add(Position);

		// Lights within 500 units that are not in state NONE and have not flashed each take 1
		// damage, pushed away from the boss.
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

		XNMusic.Instance.Stop(true);

		// OnUpdate calls Owner.SetBossMode(false) a second after IsReady.
		pendingFinish = true;

		if (isHardMode)
			SteamManager.Manager.UnlockAchievement(Achievement.ACH_BOSS4_HARD);
		else
			SteamManager.Manager.UnlockAchievement(Achievement.ACH_BOSS4);
	}
	public override RectangleF BaseRectangle()
	{
		// A fixed 140 by 130 rectangle centered on Position.
		return new RectangleF(Position.X - 70f, Position.Y - 65f, 140f, 130f);
	}
	public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
	{
		base.Draw(gameTime, spriteBatch);

		explosionParticles.Draw(spriteBatch);
		trailParticles.Draw(spriteBatch);
	}
}
