/// <summary>
/// Sets up an enemy with the Boss effect state and draws it. The constructor builds three four-view
/// animation sets, a pool of five Bolt items, an ExplosionParticles and a LongBurstParticles
/// system, and a firing sound, each created once per instance. Draw renders the sprite through the
/// base class, then every active bolt through its Render method, then the explosion and the burst,
/// so each goes into the batch after the ones before it.
/// </summary>
public sealed class ShooterEnemy3 : global::EffectSprite {

	private bool isAttacking;
	private global::System.TimeSpan stateTimer;
	private int shotsFired;
	private float speed;
	private float turnSpeed;
	private global::Microsoft.Xna.Framework.Vector2 direction;
	private global::Core.XNPool<Bolt> bolts;
	private global::System.TimeSpan attackTimer;
	private float angle;
	private float angleStep;
	private float spread;
	private float alpha;
	private bool isCharging;
	private bool isFiring;
	private bool hasTarget;
	private global::System.TimeSpan chargeTimer;
	private global::System.TimeSpan fireTimer;
	private global::System.TimeSpan moveTimer;
	private global::System.TimeSpan blinkTimer;
	private global::Core.XNParticleSystem explosion;
	private global::Core.XNParticleSystem burst;
	private bool soundPlayed;
	private global::Microsoft.Xna.Framework.Audio.SoundEffect fireSound;
	private bool isDying;
	private bool hasExploded;

	public ShooterEnemy3() : base() {
		// This is the same Boss effect state that BossTwo sets in its own constructor.
		State = global::EffectSprite.EffectState.Boss;
		// Set 0 has a frame time of 0.2 and loops. Each view has its own frame size, such as 39×50
		// for Up and 45×47 for Left.
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Up, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387826229)), new global::Microsoft.Xna.Framework.Vector2(39f, 50f), global::StringResolver.ResolveString(-387826135), 0.2f, global::Core.XNAnimationFrameDirection.Forward, true));
		// In every set Right and Down load the same texture and frame size, and the Right entry is
		// flipped horizontally right after each set is added.
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387826138)), new global::Microsoft.Xna.Framework.Vector2(35f, 51f), global::StringResolver.ResolveString(-387826172), 0.2f, global::Core.XNAnimationFrameDirection.Forward, true));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Left, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387826147)), new global::Microsoft.Xna.Framework.Vector2(45f, 47f), global::StringResolver.ResolveString(-387826062), 0.2f, global::Core.XNAnimationFrameDirection.Forward, true));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Down, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387826138)), new global::Microsoft.Xna.Framework.Vector2(35f, 51f), global::StringResolver.ResolveString(-387826101), 0.2f, global::Core.XNAnimationFrameDirection.Forward, true));
		GetAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = global::Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
		// Set 1 reloads the set-0 textures and frame sizes with a different string argument and a
		// frame time of 0.1, so the same sheets play at twice the rate of set 0.
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Up, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387826229)), new global::Microsoft.Xna.Framework.Vector2(39f, 50f), global::StringResolver.ResolveString(-387826395), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387826138)), new global::Microsoft.Xna.Framework.Vector2(35f, 51f), global::StringResolver.ResolveString(-387826371), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Left, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387826147)), new global::Microsoft.Xna.Framework.Vector2(45f, 47f), global::StringResolver.ResolveString(-387826379), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Down, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387826138)), new global::Microsoft.Xna.Framework.Vector2(35f, 51f), global::StringResolver.ResolveString(-387826419), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
		GetAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, 1).SpriteEffect = global::Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
		// Set 2 loads its own textures, with frames 2 units shorter than set 0 on every view. It
		// is the only set here that does not loop.
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Up, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387826112)), new global::Microsoft.Xna.Framework.Vector2(39f, 48f), global::StringResolver.ResolveString(-387826459), 0.1f, global::Core.XNAnimationFrameDirection.Forward, false));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825992)), new global::Microsoft.Xna.Framework.Vector2(35f, 49f), global::StringResolver.ResolveString(-387826446), 0.1f, global::Core.XNAnimationFrameDirection.Forward, false));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Left, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387826032)), new global::Microsoft.Xna.Framework.Vector2(45f, 45f), global::StringResolver.ResolveString(-387826485), 0.1f, global::Core.XNAnimationFrameDirection.Forward, false));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Down, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825992)), new global::Microsoft.Xna.Framework.Vector2(35f, 49f), global::StringResolver.ResolveString(-387826496), 0.1f, global::Core.XNAnimationFrameDirection.Forward, false));
		// GetAnimation's second argument is the set index, so this flips the Right entry of set 2.
		GetAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, 2).SpriteEffect = global::Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
		// Five Bolt items are pooled, and Draw renders each active one.
		bolts = new global::Core.XNPool<Bolt>(5);
		// Loads the same asset as the explosion systems in BossTwo and its escort.
		explosion = new global::ExplosionParticles(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825973)), 1);
		explosion.SortLevel = 2;
		// The burst uses the same texture with a second argument of 5 and sort level 6, against
		// the explosion's 2.
		burst = new global::LongBurstParticles(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825973)), 5);
		burst.SortLevel = 6;
		// Loaded once per instance; nothing in the constructor plays it.
		fireSound = global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Audio.SoundEffect>(global::StringResolver.ResolveString(-387827007));
		// This is the same PointDrops value that BossTwo uses.
		PointDrops = 100;
	}

	/// <summary>
	/// Base sprite first, then bolts, explosion and burst. Bolts go through Render rather than Draw
	/// and are not given the elapsed time.
	/// </summary>
	public override void Draw(global::System.TimeSpan elapsedtime, global::Microsoft.Xna.Framework.Graphics.SpriteBatch sb) {
		base.Draw(elapsedtime, sb);
		foreach(global::Core.XNPool<Bolt>.Node node in bolts.ActiveNodes) {
			node.Item.Render(sb);
		}
		explosion.Draw(sb);
		burst.Draw(sb);
	}

}
