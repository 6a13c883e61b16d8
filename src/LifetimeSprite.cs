using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

/// <summary>
/// Sprite that drifts with collision until its speed budget runs out. It clears alive when its
/// lifetime ends, and the owner must check that flag.
/// </summary>
public sealed class LifetimeSprite : XNAnimatedSprite
{
	private GameplayScreen world;

	public TileSprite target;

	private int remainingTime;

	private Vector2 moveDirection;

	private Vector2 movePosition;

	private float moveSpeed;

	private bool settled;

	public bool alive;

	public LifetimeSprite()
	{
		base.SortLevel = 7;
	}

	public void Activate(int lifetime, Texture2D img, Vector2 currentPos, Vector2 direction, float speed, GameplayScreen World, TileSprite tile)
	{
		base.CurrentAnimation.Initialise(img, new Vector2(9f, 14f), StringResolver.ResolveString(-387827867), XNMath.RandomBetween(0.1f, 0.2f), XNAnimationFrameDirection.Forward, loop: true);
		base.Position = currentPos;
		movePosition = currentPos;
		moveDirection = direction;
		moveSpeed = speed;
		world = World;
		target = tile;
		remainingTime = lifetime;
		base.Scale = new Vector2(XNMath.RandomBetween(2f, 3f));
		settled = false;
		alive = true;
	}

	public void Advance(System.TimeSpan elapsedTime)
	{
		// While the target is dead, time drains five times faster, so a 1000 ms lifetime lasts 200
		// ms.
		if (target.Kind != StateKind.Dead)
		{
			remainingTime -= (int)elapsedTime.TotalMilliseconds;
		}
		else
		{
			remainingTime -= (int)elapsedTime.TotalMilliseconds * 5;
		}
		if (remainingTime <= 0)
		{
			alive = false;
		}
		if (!settled)
		{
			world.MoveWithCollision(ref target, ref movePosition, ref moveDirection, moveSpeed);
			base.Position = movePosition;
			// Drains 0.15 per millisecond. For example, a speed of 3 settles after 20 ms.
			moveSpeed -= 0.15f * elapsedTime.Milliseconds;
			if (moveSpeed <= 0f)
			{
				settled = true;
			}
		}
	}
}
