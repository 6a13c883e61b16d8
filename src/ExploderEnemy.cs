/*
 * Runs a skull enemy through a repeating cycle. It waits a second, picks a random spawn tile, and
 * shows a flickering, pulsing skull for a second. It then plays animation 0 alongside an explosion
 * that hurts the player and other enemies for a second. Next it switches to animation set 2, idles
 * 1.5 seconds, plays set 1 and returns to waiting. The phase lives in the flags atSpawn, spawning,
 * exploding and attacking, tested in that order in Update, with spawnTime reused as the timer for
 * every phase; Draw reads the same flags to choose what is shown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using Core;

/// <summary>
/// The skull that appears around the dungeon and explodes near the player
/// </summary>
public sealed class ExploderEnemy : EffectSprite
{
	#region Fields
	/// <summary>
	/// True while the enemy waits before choosing a spawn point; only particles are drawn in this
	/// phase.
	/// </summary>
	private bool atSpawn;
	private bool spawning;
	private bool exploding;
	private bool attacking;
	/// <summary>
	/// Opens the explosion damage window. It is independent of the exploding and attacking flags
	/// and is cleared once attackTime reaches a second.
	/// </summary>
	private bool canAttack;
	private TimeSpan attackTime;
	private TimeSpan flickerTime;
	private TimeSpan spawnTime;
	private XNSprite skullSprite;
	private XNAnimatedSprite explosion;
	private XNParticleSystem spawnEffect;
	private SoundEffect explodeSound;
	private SoundEffectInstance hitSound;
	/// <summary>
	/// Phase angle for the skull's scale pulse, set to 5 in Activate.
	/// </summary>
	private float swing;
	#endregion

	#region Constructor
	public ExploderEnemy()
	{
		// Three animation sets are added per view. Sets 0 and 1 use 17 by 23 frames at 0.1 s, set
		// 2 uses 18 by 17 frames at 0.2 s, and each set flips its Left animation.
		AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817234)), new Vector2(17.0f, 23.0f), StringResolver.ResolveString(-387826459), 0.1f, XNAnimationFrameDirection.Forward, false));
		AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817234)), new Vector2(17.0f, 23.0f), StringResolver.ResolveString(-387826446), 0.1f, XNAnimationFrameDirection.Forward, false));
		AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817234)), new Vector2(17.0f, 23.0f), StringResolver.ResolveString(-387826485), 0.1f, XNAnimationFrameDirection.Forward, false));
		AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817234)), new Vector2(17.0f, 23.0f), StringResolver.ResolveString(-387826496), 0.1f, XNAnimationFrameDirection.Forward, false));
		GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
		AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817267)), new Vector2(17.0f, 23.0f), StringResolver.ResolveString(-387817177), 0.1f, XNAnimationFrameDirection.Forward, false));
		AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817267)), new Vector2(17.0f, 23.0f), StringResolver.ResolveString(-387817156), 0.1f, XNAnimationFrameDirection.Forward, false));
		AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817267)), new Vector2(17.0f, 23.0f), StringResolver.ResolveString(-387817163), 0.1f, XNAnimationFrameDirection.Forward, false));
		AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817267)), new Vector2(17.0f, 23.0f), StringResolver.ResolveString(-387817214), 0.1f, XNAnimationFrameDirection.Forward, false));
		GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;
		AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817189)), new Vector2(18.0f, 17.0f), StringResolver.ResolveString(-387817177), 0.2f, XNAnimationFrameDirection.Forward, true));
		AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817189)), new Vector2(18.0f, 17.0f), StringResolver.ResolveString(-387817156), 0.2f, XNAnimationFrameDirection.Forward, true));
		AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817189)), new Vector2(18.0f, 17.0f), StringResolver.ResolveString(-387817163), 0.2f, XNAnimationFrameDirection.Forward, true));
		AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817189)), new Vector2(18.0f, 17.0f), StringResolver.ResolveString(-387817214), 0.2f, XNAnimationFrameDirection.Forward, true));
		GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;
		SetView(SpriteView.Down);
		SetAnimation(0);
		Scale = new Vector2(2.0f);
		skullSprite = new XNSprite(Content.Load<Texture2D>(StringResolver.ResolveString(-387826639)));
		skullSprite.Scale = new Vector2(3.0f);
		skullSprite.SortLevel = 9;
		explosion = new XNAnimatedSprite();
		explosion.Scale = new Vector2(2.0f);
		explosion.SortLevel = 5;
		// The explosion's built-in animation becomes index 0 and the added one index 1. Update
		// plays 0 when spawning ends and 1 a second later.
		explosion.CurrentAnimation.Initialise(Content.Load<Texture2D>(StringResolver.ResolveString(-387817116)), new Vector2(40.0f, 43.0f), StringResolver.ResolveString(-387817148), 0.075f, XNAnimationFrameDirection.Forward, false);
		explosion.AddAnimation(new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387817123)), new Vector2(40.0f, 43.0f), StringResolver.ResolveString(-387817037), 0.075f, XNAnimationFrameDirection.Forward, false));
		spawnEffect = new OrangeSparkParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 1);
		spawnEffect.SortLevel = 2;
		explodeSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387817080));
		PointDrops = 5;
	}
	#endregion

	#region Reset
	public override void Activate(GameplayScreen map, TileSprite tile)
	{
		base.Activate(map, tile);
		// The enemy sits on the given tile only until the first spawn, which moves it to a random
		// tile.
		Position = tile.Position;
		Health = 1;
		SetGlow(Color.Red, 0.4f, 1.2f, 1.0f, 4.0f, true);
		exploding = false;
		attacking = false;
		attackTime = TimeSpan.Zero;
		flickerTime = TimeSpan.Zero;
		spawnTime = TimeSpan.Zero;
		// The enemy stays Inactive until animation 0 finishes after spawning.
		Kind = EffectKind.Inactive;
		atSpawn = true;
		SetAnimation(0);
		Play(true);
		spawnEffect.Clear();
		SetCollisionBox(new Vector2(Width / 20.0f), new Vector2(0.0f, 15.0f));
		swing = 5.0f;
	}
	#endregion

	#region Update
	public override void Update(TimeSpan elapsedTime)
	{
		base.Update(elapsedTime);
		if (atSpawn)
		{
			spawnTime += elapsedTime;
			if (spawnTime.TotalSeconds >= 1.0)
			{
				TileSprite spawnTile = Owner.GetRandomTile();
				// If no spawn point is free, the enemy reuses the last one. Tile is stored so
				// the next fallback has it.
				if (spawnTile == null)
				{
					spawnTile = Tile;
				}
				Tile = spawnTile;

				// Random.Next excludes its upper bound, and the quarters use integer division, so
				// a 64-wide tile gives an X offset from -16 to 15.
				var offset = new Vector2(XNMath.Random.Next(-spawnTile.Width / 4, spawnTile.Width / 4), XNMath.Random.Next(-spawnTile.Height / 4, spawnTile.Height / 4));
				Position = spawnTile.Position + offset;
				// Skull and explosion are positioned once here; this class does not move them
				// afterwards.
				skullSprite.Position = Position;
				explosion.Position = Position;
				atSpawn = false;
				spawning = true;
				spawnTime = TimeSpan.Zero;
			}
		}
		else if (spawning)
		{
			spawnTime += elapsedTime;
			// After the skull has shown for a second the enemy starts exploding. Damage begins on
			// the next update, because the canAttack block sits in the later branch.
			if (spawnTime.TotalSeconds >= 1.0)
			{
				spawning = false;
				exploding = true;
				SetAnimation(0);
				canAttack = true;
				explosion.SetAnimation(0);
				spawnTime = TimeSpan.Zero;
				XNSound.Play(explodeSound, 1.0f, 0.0f, Position, Owner.GetPlayer().Position);
				spawnEffect.Add(Position, 0.0f, MathHelper.TwoPi);
			}

			// Flicker the skull
			flickerTime += elapsedTime;
			// The skull toggles between white and a dim, mostly transparent grey every 0.2 s.
			if (flickerTime.TotalSeconds >= 0.2f)
			{
				skullSprite.Colour = (skullSprite.Colour == Color.White) ? new Color(0.2f, 0.2f, 0.2f, 0.2f) : Color.White;
				flickerTime = TimeSpan.Zero;
			}
			// Scale ranges from 2.5 to 3.5. Swing gains 0.01 per millisecond component, so 0.16
			// per 16 ms frame, and it starts at 5, where sin is about -0.96, giving a scale of
			// about 2.52.
			skullSprite.Scale = new Vector2(3.0f + 0.5f * (float)Math.Sin(swing));
			swing += elapsedTime.Milliseconds * 0.01f;
		}
		else
		{
			if (exploding)
			{
				// Once animation 0 finishes, set 2 plays and the enemy becomes Active.
				if (AnimationController.IsFinished)
				{
					SetAnimation(2);
					Play(true);
					exploding = false;
					Kind = EffectKind.Active;
				}
			}
			else if (attacking)
			{
				// When animation 1 finishes, the cycle restarts from the waiting phase with the
				// enemy Inactive.
				if (AnimationController.IsFinished)
				{
					attacking = false;
					atSpawn = true;
					Kind = EffectKind.Inactive;
				}
			}
			else
			{
				// Idle time in set 2 before animation 1 starts; spawnTime was zeroed when spawning
				// ended.
				spawnTime += elapsedTime;
				if (spawnTime.TotalSeconds >= 1.5)
				{
					spawnTime = TimeSpan.Zero;
					SetAnimation(1);
					Play(true);
					attacking = true;
				}
			}

			if (canAttack)
			{
				attackTime += elapsedTime;
				// This check comes before the damage tests, so the update that reaches one second
				// switches the explosion to animation 1 and deals no damage.
				if (attackTime.TotalSeconds >= 1.0)
				{
					attackTime = TimeSpan.Zero;
					explosion.SetAnimation(1);
					explosion.Play(true);
					canAttack = false;
					XNSound.Play(explodeSound, 1.0f, -1.0f, Position, Owner.GetPlayer().Position);
				}

				// The player is tested on every update in the window and takes 1 damage per
				// overlapping update, with the direction running from the explosion centre to the
				// player.
				if (XNMath.CirclesIntersect(Hero.Instance.BoundingCircle(), explosion.BoundingCircle()))
				{
					Hero.Instance.TakeHit(1, XNMath.GetDirection(explosion.Position, Hero.Instance.Position), true);
				}

				for (var enemyIndex = 0; enemyIndex < ActiveEffects.Count; ++enemyIndex)
				{
					var enemy = ActiveEffects[enemyIndex];
					// Self and dying enemies are skipped.
					if (enemy != this && enemy.Kind != EffectKind.Dying)
					{
						if (XNMath.CirclesIntersect(enemy.BoundingCircle(), explosion.BoundingCircle()))
						{
							// Other enemies take 10 damage and a knockback of 15.
							enemy.TakeHit(10, XNMath.GetDirection(explosion.Position, enemy.Position), 15.0f);
						}
					}
				}
			}
		}

		// Particles update in every phase, so the spawn burst keeps animating after the state
		// changes.
		spawnEffect.Update(elapsedTime);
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
		// Only the spawning phase is silent; damage still reaches the base class in every phase.
		if (!spawning)
		{
			hitSound = XNSound.PlayIfFinished(hitSound, StringResolver.ResolveString(-387841931), 0.3f, XNMath.RandomBetween(0.5f, 0.6f), Position, Owner.GetPlayer().Position);
		}
		return base.TakeHit(damage, direction, knockback);
	}
	#endregion

	#region Draw
	/// <summary>
	/// Draws the enemy.
	/// </summary>
	/// <param name="elapsedTime">The time since the last frame</param>
	/// <param name="spriteBatch">The sprite batch used for drawing</param>
	public override void Draw(TimeSpan elapsedTime, SpriteBatch spriteBatch)
	{
		// Particles are drawn in every phase, including waiting, when nothing else is drawn.
		spawnEffect.Draw(spriteBatch);
		if (!atSpawn)
		{
			if (spawning)
			{
				skullSprite.Draw(spriteBatch);
			}
			else
			{
				base.Draw(elapsedTime, spriteBatch);
				explosion.Draw(elapsedTime, spriteBatch);
			}
		}
	}
	#endregion
}
