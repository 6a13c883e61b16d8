public sealed partial class BossTwo {

	public sealed partial class Escort : global::EffectSprite {

		private global::Microsoft.Xna.Framework.Vector2 targetDirection;
		private float speed;
		private global::System.TimeSpan timer;
		/// <summary>
		/// Raised by Die and cleared only by BossTwo.Activate. BossTwo reads it to choose between
		/// its escort-standing and escort-fallen behaviour, and to decide whether TakeHit passes
		/// damage through.
		/// </summary>
		public bool IsDefeated;
		/// <summary>
		/// Owned by the escort: Attack adds a burst to it and Draw renders it. BossTwo keeps a
		/// separate explosion system of its own.
		/// </summary>
		private global::Core.XNParticleSystem explosion;
		/// <summary>
		/// Holds only the most recent instance, because each Attack creates a new one from
		/// chargeSound and overwrites this reference.
		/// </summary>
		private global::Microsoft.Xna.Framework.Audio.SoundEffectInstance chargeSoundInstance;
		private global::Microsoft.Xna.Framework.Audio.SoundEffect chargeSound;

		public Escort() : base() {
			// Three animation sets are built, with four views each, and the index passed to
			// SetAnimation picks the set. Set 0 is added first, has a frame time of 1 and does not
			// loop. Sets 1 and 2 use a frame time of 0.1 and loop.
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Up, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825967)), new global::Microsoft.Xna.Framework.Vector2(33f, 40f), global::StringResolver.ResolveString(-387826395), 1f, global::Core.XNAnimationFrameDirection.Forward, false));
			// In every set the Right and Down entries load the same texture, and the Right copy is
			// then flipped horizontally.
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825909)), new global::Microsoft.Xna.Framework.Vector2(36f, 36f), global::StringResolver.ResolveString(-387826371), 1f, global::Core.XNAnimationFrameDirection.Forward, false));
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Left, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825811)), new global::Microsoft.Xna.Framework.Vector2(33f, 36f), global::StringResolver.ResolveString(-387826379), 1f, global::Core.XNAnimationFrameDirection.Forward, false));
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Down, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825909)), new global::Microsoft.Xna.Framework.Vector2(36f, 36f), global::StringResolver.ResolveString(-387826419), 1f, global::Core.XNAnimationFrameDirection.Forward, false));
			// GetAnimation takes a view and a set index, so this reaches the Right entry of set 0
			// just added above.
			GetAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = global::Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
			// Set 1 has the same frame time and looping as set 2 but its own textures.
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Up, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825850)), new global::Microsoft.Xna.Framework.Vector2(35f, 40f), global::StringResolver.ResolveString(-387825731), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825782)), new global::Microsoft.Xna.Framework.Vector2(36f, 36f), global::StringResolver.ResolveString(-387825695), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Left, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825666)), new global::Microsoft.Xna.Framework.Vector2(35f, 36f), global::StringResolver.ResolveString(-387825708), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Down, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825782)), new global::Microsoft.Xna.Framework.Vector2(36f, 36f), global::StringResolver.ResolveString(-387829715), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
			GetAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, 1).SpriteEffect = global::Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
			// BossTwo switches the escort to set 2 when a charge begins, five seconds into each
			// cycle.
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Up, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829702)), new global::Microsoft.Xna.Framework.Vector2(35f, 40f), global::StringResolver.ResolveString(-387829737), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829652)), new global::Microsoft.Xna.Framework.Vector2(36f, 36f), global::StringResolver.ResolveString(-387829671), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Left, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829674)), new global::Microsoft.Xna.Framework.Vector2(35f, 36f), global::StringResolver.ResolveString(-387829630), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
			AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Down, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829652)), new global::Microsoft.Xna.Framework.Vector2(36f, 36f), global::StringResolver.ResolveString(-387829605), 0.1f, global::Core.XNAnimationFrameDirection.Forward, true));
			GetAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, 2).SpriteEffect = global::Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
			// Up view and set 0 are selected at construction so the sprite has a valid animation
			// before its first Activate.
			SetView(global::Core.XN4DirectionSprite.SpriteView.Up);
			SetAnimation(0);
			// BossTwo uses SortLevel 5 with depth sorting on, while the escort sits at level 4
			// without depth sorting.
			SortLevel = 4;
			DepthSort = false;
			// Loads the same asset as BossTwo's shrapnel and explosion systems. Only Attack feeds
			// this system.
			explosion = new global::ExplosionParticles(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825973)), 1);
			explosion.SortLevel = 2;
			// Loaded once here; Attack builds a fresh playable instance from it on every call.
			chargeSound = global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Audio.SoundEffect>(global::StringResolver.ResolveString(-387829616));
		}

		/// <summary>
		/// The escort's attack at the end of BossTwo's charge: it bursts where it stands, with the
		/// charge sound, and hurts the hero it touches. BossTwo respawns it straight after.
		/// </summary>
		public void Attack() {
			// The burst is placed at the escort's current position, which BossTwo keeps 60 units
			// above itself.
			explosion.Add(Position);
			chargeSoundInstance = chargeSound.CreateInstance();
			chargeSoundInstance.Play();
			// Damage is dealt only if the two base rectangles overlap at this instant. The hit is
			// 1 point, aimed along the direction from the escort to the hero.
			if(BaseRectangle().Intersects(global::Hero.Instance.BaseRectangle())) {
				global::Hero.Instance.TakeHit(1, global::Core.XNMath.GetDirection(Position, global::Hero.Instance.Position), true);
			}
		}

		/// <summary>
		/// Once the escort falls, BossTwo can be hurt; it stays so for the rest of the fight, even
		/// when the escort is called back.
		/// </summary>
		public override void Die(global::Microsoft.Xna.Framework.Vector2 hitDirection) {
			// base.Die runs first, so IsDefeated is set after the base dying logic. BossTwo
			// watches for the escort's Kind becoming Dying and then calls it back.
			base.Die(hitDirection);
			IsDefeated = true;
		}

		public override void Draw(global::System.TimeSpan elapsedtime, global::Microsoft.Xna.Framework.Graphics.SpriteBatch sb) {
			// The explosion goes into the batch before the escort sprite, and BossTwo draws the
			// escort after everything of its own.
			explosion.Draw(sb);
			base.Draw(elapsedtime, sb);
		}

	}

}
