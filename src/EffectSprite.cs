using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Core;
public partial class EffectSprite : XN4DirectionSprite
{
	protected static ContentManager Content;

	public static List<EffectSprite> ActiveEffects;

	public static int EffectCount;

	public EffectState State;

	public EffectPhase Phase;

	public EffectKind Kind;

	public GameplayScreen Owner;

	public TileSprite Options;

	private static int instanceCounter;

	private static XNSprite sharedSprite;

	private XNSprite shieldSprite;

	private XNSprite chargeSprite;

	private XNParticleSystem glowParticles;

	private XNParticleSystem fadeParticles;

	private XNParticleSystem sparkParticles;

	private float rotation;

	private float rotationSpeed;

	private List<BeamKind> beams;

	public int Variant;

	public ModeSelector Settings;

	private TimeSpan elapsed;

	private TimeSpan duration;

	private TimeSpan spawnTimer;

	private TimeSpan spawnInterval;

	private TimeSpan fadeTimer;

	protected Vector2 Offset;

	private float glowAlpha;

	private float glowSpeed;

	protected bool HasGlow;

	protected bool IsActive;

	private bool glowVisible;

	private TimeSpan glowTimer;

	public bool IsHidden;

	public bool IsDead;

	protected bool IsPaused;

	protected int Frame;

	protected int Stage;

	public bool IsReady;

	private static XNParticleSystem sharedBurstParticles;

	private TimeSpan emitTimer;

	protected bool IsRunning;

	private float minScale;

	private float maxScale;

	private static XNParticleSystem sharedTrailParticles;

	private Color tint;

	private float pulseMin;

	private float pulseMax;

	private float pulseSpeed;

	private float pulseValue;

	private bool pulsing;

	protected bool IsSuspended;

	private static XNSprite shadowSprite;

	protected Vector2 Velocity;

	protected Vector2 Target;

	protected bool IsEmitting;

	private static SoundEffect spawnSound;

	private static SoundEffect hitSound;

	private static SoundEffect deathSound;

	private static SoundEffect[] extraSounds;
	public EffectSprite()
	{
		// The static Content manager must be assigned before any instance is built, since every
		// texture here loads through it.
		shieldSprite = new XNSprite(Content.Load<Texture2D>(StringResolver.ResolveString(-387828640)));
		shieldSprite.Scale = new Vector2(1.5f);
		shieldSprite.SortLevel = 2;
		chargeSprite = new XNSprite(Content.Load<Texture2D>(StringResolver.ResolveString(-387835626)));
		chargeSprite.Scale = new Vector2(2f);
		chargeSprite.SortLevel = 2;
		Settings = new ModeSelector();
		Configure(1f, 2f);
		Configure(Color.Red, 0.4f, 1.2f, 2f, 5f, true);
		Stage = 1;
		glowParticles = new GlowParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387833334)), 50);
		glowParticles.SortLevel = 2;
		sparkParticles = new FountainSparkParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387829320)), 50);
		sparkParticles.SortLevel = 2;
		fadeParticles = new FadeParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387835626)), 50);
		fadeParticles.SortLevel = 2;
		beams = new List<BeamKind>();
		IsRunning = true;
		IsEmitting = true;
		State = EffectState.Idle;
		Phase = EffectPhase.None;
		SortLevel = 5;
		DepthSort = true;
	}

	public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
	{
		// While suspended, nothing is drawn, not even the particles.
		if (!IsSuspended)
		{
			base.Draw(gameTime, spriteBatch);
			if (HasGlow && glowVisible)
			{
				// Full RGB with zero alpha makes this second pass add light over the sprite under
				// XNA's default premultiplied alpha blending. Colour is reset to white after it so
				// the next main draw is not tinted.
				Colour = new Color(255, 255, 255, 0);
				// A tiny depth offset keeps the glow copy from sharing the main sprite's exact
				// depth. TimeSpan.Zero means no frame time is passed on this second call.
				base.Draw(TimeSpan.Zero, spriteBatch, DrawDepth - 1E-07f);
				Colour = Color.White;
			}
			glowParticles.Draw(spriteBatch);
			sparkParticles.Draw(spriteBatch);
			fadeParticles.Draw(spriteBatch);
			// Only Charge and Shield have an indicator sprite. Any other mode draws none.
			if (Settings.Current == AttackType.Charge)
			{
				chargeSprite.Draw(spriteBatch);
			}
			else if (Settings.Current == AttackType.Shield)
			{
				shieldSprite.Draw(spriteBatch);
			}
		}
	}
}
