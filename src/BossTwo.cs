public sealed partial class BossTwo : global::EffectSprite {

	/// <summary>
	/// True from Activate until the 0.5 s intro delay in Update has passed. While it is set, the
	/// boss neither moves nor attacks.
	/// </summary>
	private bool showIntro;
	/// <summary>
	/// Used twice per fight: first to time the intro delay, then, after being zeroed there, to time
	/// the 1 s wait after death before boss mode is turned off.
	/// </summary>
	private global::System.TimeSpan stateTimer;
	public Escort escort;
	/// <summary>
	/// Walking speed in units per millisecond: 0.08 normally, raised during a charge to 0.15 on
	/// difficulty 0 and to 0.2 otherwise.
	/// </summary>
	private float speed;
	private global::Microsoft.Xna.Framework.Vector2 direction;
	private global::Core.XNParticleSystem shrapnel;
	private global::Core.XNParticleSystem explosion;
	/// <summary>
	/// While the escort stands it times the 8 s charge cycle. After the escort falls it times the
	/// 0.5 s self-damage tick.
	/// </summary>
	private global::System.TimeSpan phaseTimer;
	private bool charging;
	/// <summary>
	/// Set by Die and cleared once the 1 s post-death wait in Update ends.
	/// </summary>
	private bool dying;
	private bool hardMode;
	private global::Core.XNParticleSystem muzzleFlash;
	private global::Microsoft.Xna.Framework.Graphics.Texture2D bulletTexture;
	private global::Microsoft.Xna.Framework.Graphics.Texture2D bulletGlowTexture;
	/// <summary>
	/// Nine pooled projectiles, enough for three volleys of three. Update and Draw walk the pool
	/// whatever the boss's Kind.
	/// </summary>
	public global::Core.XNPool<Projectile> bullets;
	private global::System.TimeSpan fireTimer;

	public BossTwo() : base() {
		State = global::EffectSprite.EffectState.Boss;
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Up, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829560)), new global::Microsoft.Xna.Framework.Vector2(24f, 24f), global::StringResolver.ResolveString(-387826395), 0.3f, global::Core.XNAnimationFrameDirection.Forward, true));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829458)), new global::Microsoft.Xna.Framework.Vector2(24f, 24f), global::StringResolver.ResolveString(-387826371), 0.3f, global::Core.XNAnimationFrameDirection.Forward, true));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Left, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829492)), new global::Microsoft.Xna.Framework.Vector2(24f, 24f), global::StringResolver.ResolveString(-387826379), 0.3f, global::Core.XNAnimationFrameDirection.Forward, true));
		AddAnimation(global::Core.XN4DirectionSprite.SpriteView.Down, new global::Core.XNAnimation(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829458)), new global::Microsoft.Xna.Framework.Vector2(24f, 24f), global::StringResolver.ResolveString(-387826419), 0.3f, global::Core.XNAnimationFrameDirection.Forward, true));
		GetAnimation(global::Core.XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = global::Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
		SetView(global::Core.XN4DirectionSprite.SpriteView.Up);
		SetAnimation(0);
		// The escort is built once and reused: Activate and Update re-activate this same object
		// rather than creating new ones.
		escort = new Escort();
		bullets = new global::Core.XNPool<Projectile>(9);
		foreach(global::Core.XNPool<Projectile>.Node node in bullets.AllNodes) {
			node.Item.SortLevel = 2;
			node.Item.DepthSort = false;
		}
		bulletTexture = global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829395));
		bulletGlowTexture = global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829440));
		shrapnel = new global::Shrapnel(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825973)), 10);
		shrapnel.SortLevel = 2;
		explosion = new global::ExplosionParticles(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387825973)), 1);
		explosion.SortLevel = 2;
		muzzleFlash = new global::MuzzleFlash(global::EffectSprite.Content.Load<global::Microsoft.Xna.Framework.Graphics.Texture2D>(global::StringResolver.ResolveString(-387829320)), 100);
		muzzleFlash.SortLevel = 6;
		SortLevel = 5;
		DepthSort = true;
		PointDrops = 100;
	}

	public override void Activate(global::GameplayScreen screen, global::TileSprite tile) {
		base.Activate(screen, tile);
		// Difficulty 0 gives Health 150 and normal mode. Any other value gives 200 and hardMode,
		// which picks the achievement in Die.
		if(screen.menuChoice == 0) {
			Health = 150;
			hardMode = false;
		} else {
			Health = 200;
			hardMode = true;
		}
		speed = 0.08f;
		SetView(global::Core.XN4DirectionSprite.SpriteView.Up);
		SetAnimation(0);
		Play(true);
		SetGlow(global::Microsoft.Xna.Framework.Color.Red, 0.4f, 1.4f, 2f, 8f, true);
		Modes.SetExcluded(new global::AttackType[] { global::AttackType.Slowed, global::AttackType.Stunned, global::AttackType.Blasted, global::AttackType.Marked });
		Scale = new global::Microsoft.Xna.Framework.Vector2(3f);
		phaseTimer = global::System.TimeSpan.Zero;
		showIntro = true;
		stateTimer = global::System.TimeSpan.Zero;
		charging = false;
		Position = tile.Position;
		dying = false;
		// The first vector is Width/20 on both axes. The second offsets the box by half the height
		// on Y only.
		SetCollisionBox(new global::Microsoft.Xna.Framework.Vector2(Width / 20f), new global::Microsoft.Xna.Framework.Vector2(0f, Height / 2f));
		// Each fight starts with the escort standing.
		escort.IsDefeated = false;
		escort.Activate(screen, tile);
		// The escort is placed 60 units above the boss, and Update keeps the same offset every
		// frame while it stands and after each re-activation.
		escort.Position = new global::Microsoft.Xna.Framework.Vector2(Position.X, Position.Y - 60f);
	}

	public override void Update(global::System.TimeSpan elapsedtime) {
		base.Update(elapsedtime);
		if(Kind == global::EffectSprite.EffectKind.Active) {
			// Runs once after Activate: after 0.5 s it shows item pick 1, then clears showIntro.
			if(showIntro) {
				stateTimer += elapsedtime;
				if(stateTimer.TotalSeconds >= 0.5) {
					global::GameScreen.Instance.ShowItemPick(1);
					stateTimer = global::System.TimeSpan.Zero;
					showIntro = false;
				}
			} else if(!escort.IsDefeated) {
				direction = global::Hero.DirectionToPlayer(Position);
				Move(direction * (speed * elapsedtime.Milliseconds));
				escort.Position = new global::Microsoft.Xna.Framework.Vector2(Position.X, Position.Y - 60f);
				escort.SetView(View);
				phaseTimer += elapsedtime;
				// At 5 s the escort switches to set 2 and the boss speeds up, and charging keeps
				// this branch from repeating. From 5 s to 8 s neither branch fires. At 8 s the
				// escort attacks and the cycle restarts at base speed.
				if(phaseTimer.TotalSeconds >= 5d && !charging) {
					charging = true;
					escort.SetAnimation(2);
					speed = Owner.menuChoice == 0 ? 0.15f : 0.2f;
				} else if(phaseTimer.TotalSeconds >= 8d) {
					escort.Attack();
					phaseTimer = global::System.TimeSpan.Zero;
					charging = false;
					speed = 0.08f;
					// Re-activating the escort after its attack brings it back beside the boss.
					// IsDefeated is left as it was, so the boss stays immune.
					escort.Activate(Owner, Tile);
					escort.Position = new global::Microsoft.Xna.Framework.Vector2(Position.X, Position.Y - 60f);
				}
			} else {
				AdvanceAnimation(new global::System.TimeSpan(elapsedtime.Ticks * 3L));
				shrapnel.Add(new global::Microsoft.Xna.Framework.Vector2(Position.X, Position.Y - 30f));
				// A dying escort is brought back at once, but IsDefeated stays true, so the boss
				// remains vulnerable. The charge state is also cleared.
				if(escort.Kind == global::EffectSprite.EffectKind.Dying) {
					escort.Activate(Owner, Tile);
					escort.Position = new global::Microsoft.Xna.Framework.Vector2(Position.X, Position.Y - 60f);
					charging = false;
					speed = 0.08f;
				}
				phaseTimer += elapsedtime;
				if(phaseTimer.TotalSeconds >= 0.5) {
					TakeHit(1, global::Microsoft.Xna.Framework.Vector2.Zero, 0f);
					phaseTimer = global::System.TimeSpan.Zero;
				}
				fireTimer += elapsedtime;
				// Volleys come every 2 s on difficulty 0 and every 1 s otherwise. They fire only
				// when at least three bullets are free, so each of the three Get calls below finds
				// an item.
				if(fireTimer.TotalSeconds >= (Owner.menuChoice == 0 ? 2 : 1) && bullets.AvailableCount > 2) {
					float aimAngle = global::Core.XNMath.AngleFromDirection(global::Core.XNMath.GetDirection(Position, global::Hero.Instance.Position));
					for(int i = 0; i < 3; i++) {
						// PiOver4 rad is 45°, so the three shots go at aim −45°, aim and aim
						// +45°.
						bullets.Get().Item.Initialize(Owner, Tile, bulletTexture, bulletGlowTexture, 1, Position, global::Core.XNMath.DirectionFromAngle(aimAngle - global::Microsoft.Xna.Framework.MathHelper.PiOver4 + i * global::Microsoft.Xna.Framework.MathHelper.PiOver4), 0.25f, 10f);
					}
					fireTimer = global::System.TimeSpan.Zero;
				}
			}
		} else if(IsReady && dying) {
			stateTimer += elapsedtime;
			if(stateTimer.TotalSeconds >= 1d) {
				Owner.SetBossMode(false);
				dying = false;
			}
		}
		// Each bullet is checked against the hero, then other active effects, then explosive
		// containers. Every check is skipped once the bullet is dead, so a bullet lands at most
		// one hit.
		foreach(global::Core.XNPool<Projectile>.Node node in bullets.ActiveNodes) {
			Projectile bullet = node.Item;
			bullet.Update(elapsedtime);
			if(bullet.Phase != global::Projectile.BallPhase.Dead && global::Hero.Instance.State == global::Hero.PlayerState.Alive && !global::Hero.Instance.IsDashing && global::Core.XNMath.CirclesIntersect(global::Hero.Instance.BoundingCircle(), bullet.BoundingCircle())) {
				global::Hero.Instance.TakeHit(1, bullet.Velocity, true);
				bullet.Phase = global::Projectile.BallPhase.Dead;
			}
			if(bullet.Phase != global::Projectile.BallPhase.Dead) {
				// The loop stops at the first hit, so one bullet damages one effect.
				for(int i = 0; i < global::EffectSprite.ActiveEffects.Count; i++) {
					global::EffectSprite effect = global::EffectSprite.ActiveEffects[i];
					if(effect != this && effect.Kind == global::EffectSprite.EffectKind.Active && global::Core.XNMath.CirclesIntersect(effect.BoundingCircle(), bullet.BoundingCircle())) {
						effect.TakeHit(bullet.Damage, bullet.Velocity, 5f);
						bullet.Phase = global::Projectile.BallPhase.Dead;
						break;
					}
				}
			}
			if(bullet.Phase != global::Projectile.BallPhase.Dead) {
				foreach(global::Core.XNPool<global::ExplosiveContainer>.Node containerNode in Owner.explosiveContainers.ActiveNodes) {
					global::ExplosiveContainer container = containerNode.Item;
					// Only containers with State 0 are hit, and only the first one overlapping.
					if(container.State == 0 && global::Core.XNMath.CirclesIntersect(container.BoundingCircle(), bullet.BoundingCircle())) {
						container.TakeHit(1, bullet.Velocity, false);
						bullet.Phase = global::Projectile.BallPhase.Dead;
						break;
					}
				}
			}
			if(bullet.Phase == global::Projectile.BallPhase.Dead) {
				// Nodes are only flagged here and are returned together after the loop, so the
				// active list is not changed while it is being walked.
				bullets.FlagForReturn(node);
			}
			// A flash is added every frame for every active bullet, flagged ones included. It
			// points opposite the bullet's rotation (Rotation − π), with up to 0.1 rad of random
			// spread each way.
			muzzleFlash.Add(node.Item.Position, global::Microsoft.Xna.Framework.Color.Orange, global::Microsoft.Xna.Framework.Color.Red, node.Item.Rotation - global::Microsoft.Xna.Framework.MathHelper.Pi + global::Core.XNMath.RandomBetween(-0.1f, 0.1f), node.Item.Rotation - global::Microsoft.Xna.Framework.MathHelper.Pi + global::Core.XNMath.RandomBetween(-0.1f, 0.1f), 0.5f, 1.5f);
		}
		bullets.ReturnAllFlagged();
		escort.Update(elapsedtime);
		shrapnel.Update(elapsedtime);
		explosion.Update(elapsedtime);
		muzzleFlash.Update(elapsedtime);
	}

	public override global::DamageResult TakeHit(int amount, global::Microsoft.Xna.Framework.Vector2 hitDirection, float force) {
		// While the escort stands, hits go through with 0 damage. In both cases the force is cut
		// to a tenth, so a force of 5 becomes 0.5.
		if(escort.IsDefeated) {
			return base.TakeHit(amount, hitDirection, force * 0.1f);
		}
		return base.TakeHit(0, hitDirection, force * 0.1f);
	}

	public override void Die(global::Microsoft.Xna.Framework.Vector2 hitDirection) {
		base.Die(hitDirection);
		explosion.Add(Position);
		// Killing the escort here also sets IsDefeated through Escort.Die.
		escort.Die(global::Microsoft.Xna.Framework.Vector2.Zero);
		// Lights inside a 500-unit circle around the boss take 1 damage, aimed away from it, but
		// only those whose State is not 0 and which have not yet flashed.
		global::Core.Circle blastArea = new global::Core.Circle(Position, 500f);
		foreach(global::Core.XNPool<global::LightSprite>.Node lightNode in Owner.lights.ActiveNodes) {
			global::LightSprite light = lightNode.Item;
			if(light.State != 0 && !light.HasFlashed && global::Core.XNMath.CirclesIntersect(light.BoundingCircle(), blastArea)) {
				light.TakeDamage(1, global::Core.XNMath.GetDirection(Position, light.Position));
			}
		}
		global::ParticleSystem2.Spawn(global::Particle.ParticleKind.Grey, 4, Position, 0f, global::Microsoft.Xna.Framework.MathHelper.TwoPi, Owner, Tile);
		global::ParticleSystem2.Spawn(global::Particle.ParticleKind.Red, 1, Position, 0f, global::Microsoft.Xna.Framework.MathHelper.TwoPi, Owner, Tile);
		bullets.Clear();
		global::Core.XNMusic.Instance.Stop(true);
		// Starts the 1 s wait in Update that ends boss mode.
		dying = true;
		// Only one achievement is granted per kill: the hard-mode branch returns early, so the
		// normal achievement is not also unlocked.
		if(hardMode) {
			global::SteamManager.Manager.UnlockAchievement(global::Achievement.ACH_BOSS2_HARD);
			return;
		}
		global::SteamManager.Manager.UnlockAchievement(global::Achievement.ACH_BOSS2);
	}

	public override void Draw(global::System.TimeSpan elapsedtime, global::Microsoft.Xna.Framework.Graphics.SpriteBatch sb) {
		// Drawing order is the boss, shrapnel, explosion, muzzle flash, bullets, and finally the
		// escort with its own explosion.
		base.Draw(elapsedtime, sb);
		shrapnel.Draw(sb);
		explosion.Draw(sb);
		muzzleFlash.Draw(sb);
		foreach(global::Core.XNPool<Projectile>.Node node in bullets.ActiveNodes) {
			node.Item.Draw(sb);
		}
		escort.Draw(elapsedtime, sb);
	}

}
