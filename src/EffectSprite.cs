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

	public TileSprite Tile;

	private static int instanceCounter;

	private static XNSprite sharedSprite;

	private XNSprite shieldSprite;

	private XNSprite chargeSprite;

	private XNParticleSystem glowParticles;

	private XNParticleSystem fadeParticles;

	private XNParticleSystem sparkParticles;

	private float rotation;

	private float rotationSpeed;

	private List<BeamKind> drops;

	public int Health;

	public ModeSelector Modes;

	private TimeSpan modeTimer;

	private TimeSpan modeDuration;

	private TimeSpan spawnTimer;

	private TimeSpan spawnInterval;

	private TimeSpan fadeTimer;

	protected Vector2 Heading;

	private float glowAlpha;

	private float glowSpeed;

	protected bool HasGlow;

	public bool HasMode;

	private bool glowVisible;

	private TimeSpan glowTimer;

	public bool IsHidden;

	public bool IsDead;

	protected bool IsPaused;

	protected int Frame;

	protected int PointDrops;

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

	/// <summary>
	/// Knockback is in pixels per 1/60 s and keeps this much of itself each 1/60 s.
	/// </summary>
	private const float KnockbackDecay = 0.85f;

	/// <summary>
	/// Pace of Wander, in pixels per millisecond: the idle pace Charger drops back to.
	/// </summary>
	private const float WanderSpeed = 0.05f;

	/// <summary>
	/// How long a killed enemy takes to fade out before IsReady.
	/// </summary>
	private const float DeathFadeSeconds = 0.5f;

	/// <summary>
	/// How long a status mode lasts unless it was applied as lasting; the hero's stun lasts as
	/// long.
	/// </summary>
	private static readonly TimeSpan StatusDuration = TimeSpan.FromSeconds(2);

	private Vector2 shadowScale;

	private Vector2 shadowOffset;

	private TimeSpan wanderTimer;

	private Vector2 scaleBeforeDeath;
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
		Modes = new ModeSelector();
		Configure(1f, 2f);
		SetGlow(Color.Red, 0.4f, 1.2f, 2f, 5f, true);
		PointDrops = 1;
		glowParticles = new GlowParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387833334)), 50);
		glowParticles.SortLevel = 2;
		sparkParticles = new FountainSparkParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387829320)), 50);
		sparkParticles.SortLevel = 2;
		fadeParticles = new FadeParticles(Content.Load<Texture2D>(StringResolver.ResolveString(-387835626)), 50);
		fadeParticles.SortLevel = 2;
		drops = new List<BeamKind>();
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
			// Only Marked and Stunned have an indicator sprite. Any other mode draws none.
			if (Modes.Current == AttackType.Marked)
			{
				chargeSprite.Draw(spriteBatch);
			}
			else if (Modes.Current == AttackType.Stunned)
			{
				shieldSprite.Draw(spriteBatch);
			}
		}
	}

	/// <summary>
	/// Loads what every enemy shares and starts the list of enemies in play. The floor calls it
	/// once before it builds its enemy pools, since every constructor loads through Content.
	/// </summary>
	public static void LoadContent(ContentManager content)
	{
		Content = content;
		ActiveEffects = new List<EffectSprite>();
		// The shadow the hero and the containers stand on; SetCollisionBox scales and places it
		// under an enemy as its foot box.
		shadowSprite = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387828080)));
	}

	/// <summary>
	/// Puts a pooled enemy into play on a tile of the floor, alive and unhurt. Subclasses set
	/// their Health, glow and exclusions after calling this.
	/// </summary>
	public virtual void Activate(GameplayScreen screen, TileSprite tile)
	{
		// A reused enemy comes back at the size it had before its death fade.
		if (Kind == EffectKind.Dying)
		{
			Scale = scaleBeforeDeath;
		}
		Owner = screen;
		Tile = tile;
		Position = tile.Position;
		Kind = EffectKind.Active;
		IsReady = false;
		IsDead = false;
		IsSuspended = false;
		HasMode = false;
		HasGlow = false;
		glowVisible = false;
		Velocity = Vector2.Zero;
		Heading = XNMath.DirectionFromAngle(XNMath.RandomBetween(0f, MathHelper.TwoPi));
		wanderTimer = TimeSpan.Zero;
		Colour = Color.White;
		Modes.Reset();
		drops.Clear();
		glowParticles.Clear();
		sparkParticles.Clear();
		fadeParticles.Clear();
		if (!ActiveEffects.Contains(this))
		{
			ActiveEffects.Add(this);
		}
	}

	/// <summary>
	/// The base part of every update. A live enemy wears off its status, flashes after a hit, is
	/// carried by its knockback and meets what it touches; a dying one fades out and, once
	/// faded, leaves ActiveEffects with IsReady set, so its pool may take it back. OnUpdate runs
	/// last in every state.
	/// </summary>
	public virtual void Update(TimeSpan elapsed)
	{
		float seconds = (float)elapsed.TotalSeconds;
		if (Kind == EffectKind.Dying)
		{
			if (!IsReady)
			{
				Move(seconds);
				fadeTimer += elapsed;
				float progress = MathHelper.Clamp((float)fadeTimer.TotalSeconds / DeathFadeSeconds, 0f, 1f);
				// The body swells from minScale to maxScale of its size as it fades.
				Scale = scaleBeforeDeath * MathHelper.Lerp(minScale, maxScale, progress);
				Colour = Color.White * (1f - progress);
				if (progress >= 1f)
				{
					IsReady = true;
					IsSuspended = true;
					ActiveEffects.Remove(this);
				}
			}
		}
		else
		{
			if (HasMode)
			{
				modeTimer += elapsed;
				if (modeTimer >= modeDuration)
				{
					HasMode = false;
					Modes.Current = AttackType.None;
				}
			}
			UpdateGlow(elapsed);
			// The status indicator spins above the head, like Crawler's dormant marker.
			chargeSprite.Position = new Vector2(Position.X, Position.Y - 65f);
			shieldSprite.Position = chargeSprite.Position;
			shieldSprite.Rotation += 10f * seconds;
			Move(seconds);
			if (Kind == EffectKind.Active)
			{
				CheckContacts();
			}
		}
		OnUpdate(elapsed);
		glowParticles.Update(elapsed);
		sparkParticles.Update(elapsed);
		fadeParticles.Update(elapsed);
	}

	/// <summary>
	/// A subclass's behaviour for the update, after the base part.
	/// </summary>
	public virtual void OnUpdate(TimeSpan elapsed)
	{
	}

	/// <summary>
	/// The movement step of every update: the knockback of the last hit carries the enemy and
	/// dies away. Subclasses hold it off while they move themselves (charges, lunges).
	/// </summary>
	protected virtual void Move(float seconds)
	{
		if (Velocity != Vector2.Zero)
		{
			Move(Velocity * (seconds * 60f));
			Velocity *= (float)Math.Pow(KnockbackDecay, seconds * 60f);
			if (Velocity.LengthSquared() < 0.01f)
			{
				Velocity = Vector2.Zero;
			}
		}
	}

	/// <summary>
	/// Moves by delta over the floor. The floor's collision move keeps the enemy out of walls and
	/// keeps Tile on the tile it stands on; when it turns the heading, a wall was met.
	/// </summary>
	protected void Move(Vector2 delta)
	{
		float distance = delta.Length();
		if (distance <= 0f)
		{
			return;
		}
		Vector2 heading = delta / distance;
		Vector2 direction = heading;
		Vector2 position = Position;
		TileSprite tile = Tile;
		Owner.MoveWithCollision(ref tile, ref position, ref direction, distance);
		Position = position;
		Tile = tile;
		if (direction != heading)
		{
			HandleEvent(CollisionKind.Wall);
		}
	}

	/// <summary>
	/// Drifts along Heading at wandering pace and turns to a new random heading every one to three
	/// seconds; callers read Heading afterwards.
	/// </summary>
	protected void Wander(TimeSpan elapsed)
	{
		wanderTimer -= elapsed;
		if (wanderTimer <= TimeSpan.Zero)
		{
			Heading = XNMath.DirectionFromAngle(XNMath.RandomBetween(0f, MathHelper.TwoPi));
			wanderTimer = TimeSpan.FromSeconds(XNMath.RandomBetween(1f, 3f));
		}
		// Milliseconds is the 0 to 999 part of the frame time, as in the subclasses' own steps.
		Move(Heading * (WanderSpeed * elapsed.Milliseconds));
	}

	/// <summary>
	/// A hit: the knockback sets the enemy moving along direction, damage comes off its Health
	/// with a flash, and the hit that empties it kills. An enemy already dying is not
	/// hit again (None). Subclasses guard, scale the knockback or answer Blocked first.
	/// </summary>
	public virtual DamageResult TakeHit(int damage, Vector2 direction, float knockback)
	{
		if (Kind == EffectKind.Dying)
		{
			return DamageResult.None;
		}
		Velocity = direction * knockback;
		if (damage > 0)
		{
			Health -= damage;
			HasGlow = true;
			glowTimer = TimeSpan.Zero;
			sparkParticles.Add(Position);
			if (Health <= 0)
			{
				Die(direction);
			}
		}
		return DamageResult.Hit;
	}

	/// <summary>
	/// The enemy is killed: it drops its points (PointDrops of them) and the pickups set with
	/// SetDrop, counts as a defeated enemy, and fades out in the following updates.
	/// </summary>
	public virtual void Die(Vector2 direction)
	{
		Kind = EffectKind.Dying;
		IsReady = false;
		HasMode = false;
		HasGlow = false;
		fadeTimer = TimeSpan.Zero;
		scaleBeforeDeath = Scale;
		fadeParticles.Add(Position);
		if (PointDrops > 0)
		{
			ParticleSystem2.Spawn(Particle.ParticleKind.Dungeon, PointDrops, Position, 0f, MathHelper.TwoPi, Owner, Tile);
		}
		foreach (BeamKind drop in drops)
		{
			PooledUnitSprite.SpawnAt(drop, Position, 0f, MathHelper.TwoPi, Owner, Tile);
		}
		drops.Clear();
		SteamManager.Manager.AddToStat(PlayerStat.STAT_ENEMIESDEFEATED, 1);
	}

	/// <summary>
	/// Takes the enemy out of play at once, without a death: no fade, drops or kill count.
	/// </summary>
	public void Kill()
	{
		Kind = EffectKind.Dying;
		IsReady = true;
		IsSuspended = true;
		ActiveEffects.Remove(this);
	}

	/// <summary>
	/// What the enemy touched this update (see Update). The base does nothing; subclasses hurt
	/// the hero, containers or other enemies, or react to a wall.
	/// </summary>
	protected virtual void HandleEvent(CollisionKind kind)
	{
	}

	/// <summary>
	/// Applies a status mode through Modes, which refuses excluded modes and lower priorities.
	/// A mode taken sets HasMode until it wears off (StatusDuration), or for good when lasting.
	/// </summary>
	public virtual void ActivateMode(AttackType type, bool lasting)
	{
		if (Modes.TrySelect(type))
		{
			HasMode = true;
			modeTimer = TimeSpan.Zero;
			modeDuration = lasting ? TimeSpan.MaxValue : StatusDuration;
		}
	}

	/// <summary>
	/// Pushes the enemy away without hurting it (the hero's bomb).
	/// </summary>
	public void PushAway(Vector2 direction)
	{
		Velocity = direction * 20f;
	}

	/// <summary>
	/// The pickup this enemy leaves when it dies.
	/// </summary>
	protected void SetDrop(BeamKind kind)
	{
		drops.Clear();
		drops.Add(kind);
	}

	/// <summary>
	/// Sizes (as a scale of the shared shadow) and places (offset from Position) the foot box
	/// that BaseRectangle returns.
	/// </summary>
	public void SetCollisionBox(Vector2 scale, Vector2 offset)
	{
		shadowScale = scale;
		shadowOffset = offset;
	}

	/// <summary>
	/// The hit flash: while it lasts (1 / pulseSpeed seconds after a damaging hit) the glow pass of
	/// Draw blinks glowSpeed times a second, and when pulsing the body is tinted, its strength
	/// swinging between pulseMin and pulseMax.
	/// </summary>
	protected void SetGlow(Color tint, float pulseMin, float pulseMax, float pulseSpeed, float glowSpeed, bool pulsing)
	{
		this.tint = tint;
		this.pulseMin = pulseMin;
		this.pulseMax = pulseMax;
		this.pulseSpeed = pulseSpeed;
		this.glowSpeed = glowSpeed;
		this.pulsing = pulsing;
	}

	/// <summary>
	/// The range of the body's size, as a scale of its own, that the death fade swells through.
	/// </summary>
	protected void Configure(float minScale, float maxScale)
	{
		this.minScale = minScale;
		this.maxScale = maxScale;
	}

	public override RectangleF BaseRectangle()
	{
		Vector2 size = new Vector2(shadowSprite.Texture.Width, shadowSprite.Texture.Height) * shadowScale;
		Vector2 centre = Position + shadowOffset;
		return new RectangleF(centre.X - size.X / 2f, centre.Y - size.Y / 2f, size.X, size.Y);
	}

	private void UpdateGlow(TimeSpan elapsed)
	{
		Colour = Color.White;
		if (HasGlow)
		{
			glowTimer += elapsed;
			glowVisible = (int)(glowTimer.TotalSeconds * glowSpeed * 2.0) % 2 == 0;
			if (pulsing)
			{
				pulseValue = MathHelper.Lerp(pulseMin, pulseMax, 0.5f + 0.5f * (float)Math.Sin(glowTimer.TotalSeconds * pulseSpeed * MathHelper.TwoPi));
				Colour = Color.Lerp(Color.White, tint, MathHelper.Clamp(pulseValue, 0f, 1f));
			}
			if (glowTimer.TotalSeconds >= 1.0 / pulseSpeed)
			{
				HasGlow = false;
				glowVisible = false;
				Colour = Color.White;
			}
		}
	}

	/// <summary>
	/// Reports, once each, the hero, an intact container, the boss and another live enemy that the
	/// foot box overlaps.
	/// </summary>
	private void CheckContacts()
	{
		RectangleF feet = BaseRectangle();
		if (feet.Intersects(Hero.Instance.BaseRectangle()))
		{
			HandleEvent(CollisionKind.Player);
		}
		foreach (XNPool<ExplosiveContainer>.Node node in Owner.explosiveContainers.ActiveNodes)
		{
			if (node.Item.State == ExplosiveContainer.ContainerState.NOT_DESTROYED && feet.Intersects(node.Item.BaseRectangle()))
			{
				HandleEvent(CollisionKind.Container);
				break;
			}
		}
		if (Owner.bossActive && Owner.boss != null && Owner.boss != this && Owner.boss.Kind == EffectKind.Active && feet.Intersects(Owner.boss.BaseRectangle()))
		{
			HandleEvent(CollisionKind.Boss);
		}
		for (int i = 0; i < ActiveEffects.Count; i++)
		{
			EffectSprite other = ActiveEffects[i];
			if (other != this && other.Kind == EffectKind.Active && feet.Intersects(other.BaseRectangle()))
			{
				HandleEvent(CollisionKind.Enemy);
				break;
			}
		}
	}

	/// <summary>
	/// Idle for ordinary enemies; Boss for the bosses, which the hero's bomb does not push.
	/// </summary>
	public enum EffectState
	{
		Idle,
		Boss
	}

	public enum EffectPhase
	{
		None,
		Spear
	}

	/// <summary>
	/// Where an enemy is in its life. Active: in play, it moves, attacks and is hurt. Inactive: in
	/// play but not acting (asleep, hidden before it appears). Dying: killed, fading out; it no
	/// longer collides, and once faded IsReady is set. Stealth is read by Pursuer from the
	/// screen's current effect.
	/// </summary>
	public enum EffectKind
	{
		Active,
		Inactive,
		Dying,
		Stealth
	}
}
