/*
 * Drives an enemy that steers toward the player and damages whatever it overlaps. Activate resets
 * health, glow, speed and excluded attack modes each time the enemy is placed. Update then eases
 * the heading toward the player, moves the enemy, and bobs the frame origin on two frames.
 * HandleEvent receives a collision kind and tests BaseRectangle against the player, intact
 * containers or other live enemies, hitting each overlap. TakeHit plays a hit sound and passes a
 * reduced knockback on to the base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using Core;

/// <summary>
/// Enemy that chases the player
/// </summary>
public sealed class ChaserEnemy : EffectSprite
{
	#region Fields
	/// <summary>
	/// Smoothed direction of travel. Activate does not reset it, so a reused enemy keeps the
	/// heading it last had.
	/// </summary>
	private Vector2 heading;
	private float speed;
	private SoundEffectInstance hitSound;
	#endregion

	#region Constructor
	public ChaserEnemy()
	{
		AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387813591)), new Vector2(63.0f, 68.0f), StringResolver.ResolveString(-387826395), 0.2f, XNAnimationFrameDirection.Forward, true));
		AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387813617)), new Vector2(63.0f, 68.0f), StringResolver.ResolveString(-387826371), 0.2f, XNAnimationFrameDirection.Forward, true));
		AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387813523)), new Vector2(63.0f, 68.0f), StringResolver.ResolveString(-387826379), 0.2f, XNAnimationFrameDirection.Forward, true));
		AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387813617)), new Vector2(63.0f, 68.0f), StringResolver.ResolveString(-387826419), 0.2f, XNAnimationFrameDirection.Forward, true));
		// Right and Left load the same texture id, and flipping the Right animation mirrors it for
		// the opposite facing.
		GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
		Scale = new Vector2(1.6f);
		SetView(SpriteView.Down);
		SetAnimation(0);
		SetCollisionBox(new Vector2(4.0f), new Vector2(0.0f, Height / 2.0f));
	}
	#endregion

	#region Reset
	public override void Activate(GameplayScreen map, TileSprite tile)
	{
		base.Activate(map, tile);
		SetAnimation(0);
		Health = 100;
		SetGlow(Color.Red, 0.4f, 1.2f, 2.0f, 6.0f, true);
		// The first active update moves with a factor of 0.5; after that the Min on speed holds
		// it at 0.2.
		speed = 0.5f;
		Play(true);
		Modes.SetExcluded(new AttackType[] { AttackType.Marked, AttackType.Stunned, AttackType.Slowed, AttackType.Blasted });
		Frame = 1000;
	}
	#endregion

	#region Update
	public override void Update(TimeSpan elapsedTime)
	{
		base.Update(elapsedTime);
		// Inactive, dying or paused enemies still run the base update, but they neither steer,
		// move nor bob here.
		if (Kind == EffectKind.Active && !IsPaused)
		{
			CurrentAnimation.FrameTime = 0.1f;
			var direction = Hero.DirectionToPlayer(Position);
			// Each update closes 2% of the gap between heading and the player direction, whatever
			// the frame time. With heading (0,0) and direction (1,0), heading becomes (0.02,0) and
			// then (0.0396,0).
			heading += (direction - heading) * 0.02f;
			// elapsedTime.Milliseconds is the millisecond component, not the total. At 16 ms and
			// speed 0.2 the step is heading times 3.2.
			Move(heading * (speed * elapsedTime.Milliseconds));
			speed = MathHelper.Min(speed + 0.65f * (float)elapsedTime.TotalSeconds, 0.2f);
			// On frames 0 and 3 the origin sits 3 pixels further down the texture, which draws the
			// sprite 3 pixels higher. Texture.Height / 2 is integer division, so a height of 69
			// gives 34, or 37 on those frames.
			if (AnimationController.FrameIndex == 0 || AnimationController.FrameIndex == 3)
			{
				CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2 + 3.0f);
			}
			else
			{
				CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2);
			}
		}
	}
	#endregion

	#region Apply Area Effect
	/// <summary>
	/// Damages whatever the enemy touches, depending on the kind of collision.
	/// </summary>
	/// <param name="type">The kind of collision</param>
	protected override void HandleEvent(CollisionKind type)
	{
		base.HandleEvent(type);
		switch (type)
		{
			case CollisionKind.Player:
			{
				// No hit is dealt once the player is dead, even if the rectangles overlap.
				if (Hero.Instance.State != Hero.PlayerState.Dead)
				{
					var rectangle = BaseRectangle();
					if (rectangle.Intersects(Hero.Instance.BaseRectangle()))
					{
						// The hit deals 2 damage, with the direction running from this enemy to
						// the player.
						Hero.Instance.TakeHit(2, XNMath.GetDirection(Position, Hero.Instance.Position), true);
					}
				}
				break;
			}

			case CollisionKind.Container:
			{
				// Only intact containers are damaged.
				foreach (var node in Owner.explosiveContainers.ActiveNodes)
				{
					if (node.Item.State == ExplosiveContainer.ContainerState.NOT_DESTROYED)
					{
						var rectangle = BaseRectangle();
						if (rectangle.Intersects(node.Item.BaseRectangle()))
						{
							node.Item.TakeHit(100, XNMath.GetDirection(Position, node.Item.Position), false);
						}
					}
				}
				break;
			}

			case CollisionKind.Enemy:
			{
				for (var enemyIndex = 0; enemyIndex < ActiveEffects.Count; ++enemyIndex)
				{
					var enemy = ActiveEffects[enemyIndex];
					// Self and dying enemies are skipped. Every other overlapping enemy takes 100
					// damage with zero knockback.
					if (enemy != this && enemy.Kind != EffectKind.Dying)
					{
						if (BaseRectangle().Intersects(enemy.BaseRectangle()))
						{
							enemy.TakeHit(100, XNMath.GetDirection(Position, enemy.Position), 0.0f);
						}
					}
				}
				break;
			}
		}
	}
	#endregion

	#region Take Damage
	/// <summary>
	/// Applies damage to the enemy.
	/// </summary>
	/// <param name="damage">The damage that should be applied to the enemy</param>
	/// <param name="direction">The direction of the attack</param>
	/// <param name="knockback">How hard the hit pushes the enemy</param>
	/// <returns>The damage result of the enemy</returns>
	public override DamageResult TakeHit(int damage, Vector2 direction, float knockback)
	{
		if (damage > 0)
		{
			// Zero or negative damage plays no sound. PlayIfFinished is given the previous
			// instance, and its result is stored for the next hit.
			hitSound = XNSound.PlayIfFinished(hitSound, StringResolver.ResolveString(-387828598), 1.0f, 0.0f, Position, Owner.GetPlayer().Position);
		}
		// This enemy takes only half of any knockback.
		return base.TakeHit(damage, direction, knockback * 0.5f);
	}
	#endregion

	#region Base Rectangle
	public override RectangleF BaseRectangle()
	{
		// The rectangle is 60 units wide, centred on Position.X, and runs from Position.Y down by
		// half the height. At (100, 200) with Height 136 it spans x 70 to 130 and y 200 to 268.
		return new RectangleF(Position.X - 30.0f, Position.Y, 60.0f, Height / 2.0f);
	}
	#endregion
}
