using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

/// <summary>
/// Sprite that drifts with collision until its rotation budget runs out. It clears alive when its
/// lifetime ends, and the owner must check that flag.
/// </summary>
public sealed class LifetimeSprite : XNAnimatedSprite
{
	private GameplayScreen world;

	public TileSprite target;

	private int remainingTime;

	private Vector2 moveVelocity;

	private Vector2 movePosition;

	private float moveRotation;

	private bool settled;

	public bool alive;

	public LifetimeSprite()
	{
		base.SortLevel = 7;
	}

	public void Activate(int lifetime, Texture2D img, Vector2 currentPos, Vector2 velocity, float rotation, GameplayScreen World, TileSprite player)
	{
		base.CurrentAnimation.Initialise(img, new Vector2(9f, 14f), StringResolver.ResolveString(-387827867), XNMath.RandomBetween(0.1f, 0.2f), XNAnimationFrameDirection.Forward, loop: true);
		base.Position = currentPos;
		movePosition = currentPos;
		moveVelocity = velocity;
		moveRotation = rotation;
		world = World;
		target = player;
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
			world.MoveWithCollision(ref target, ref movePosition, ref moveVelocity, moveRotation);
			base.Position = movePosition;
			// Drains 0.15 per millisecond. For example, a rotation of 3 settles after 20 ms.
			moveRotation -= 0.15f * (float)elapsedTime.Milliseconds;
			if (moveRotation <= 0f)
			{
				settled = true;
			}
		}
	}
}
