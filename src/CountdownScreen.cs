/*
 * Runs a popup bonus in which three ItemCollector instances slide in, the player stops a cycling
 * counter to choose how many rounds to play, and each round the collectors grab items; a three-way
 * match spawns a reward at the player's position. Update moves through phases picked by isSliding,
 * isChoosing, isStarting, roundsLeft == 0 and otherwise the round itself, while HandleInput ends
 * the choosing phase and StartRound arms the collectors' grab delays. One timer is shared by the
 * phases and reset as each wait ends. Initialise must run before ResetState, which recolours the
 * labels and resets the camera that Initialise creates. A player flagged HasGuaranteedReward skips
 * the choice and plays one round with the middle collector only.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

internal sealed class CountdownScreen : XNScreen
{
	/// <summary>
	/// Supplies the player whose HasGuaranteedReward flag steers every phase, and whose position
	/// and tile are where rewards spawn.
	/// </summary>
	private GameplayScreen world;

	/// <summary>
	/// The left collector's item is the reference: middle and right may copy its carriedItem, and a
	/// reward needs all three to match.
	/// </summary>
	private ItemCollector leftCollector;

	private ItemCollector middleCollector;

	private ItemCollector rightCollector;

	/// <summary>
	/// StartRound sets these to 0.5, 1.0 and 1.5 s. A collector grabs when its delay runs out while
	/// it is not holding, so left's delay expires first.
	/// </summary>
	private TimeSpan leftDelay;

	private TimeSpan middleDelay;

	private TimeSpan rightDelay;

	/// <summary>
	/// Starting spots lie off-screen in the 1280×720 space: left at x -100, right at x 1380 and
	/// middle at y 820, below the bottom edge.
	/// </summary>
	private Vector2 leftStart;

	private Vector2 middleStart;

	private Vector2 rightStart;

	private Vector2 leftTarget;

	private Vector2 middleTarget;

	private Vector2 rightTarget;

	/// <summary>
	/// Rises at 5 per second, so the slide-in takes about 0.2 s.
	/// </summary>
	private float slideProgress;

	private XNTextE titleText;

	private XNTextE promptText;

	/// <summary>
	/// Labels "0" to "3", where label i means i rounds: red marks the no-round choice, white the
	/// current highlight and gold the pick.
	/// </summary>
	private XNTextE[] numberTexts;

	private bool isSliding;

	private bool isChoosing;

	private bool isStarting;

	/// <summary>
	/// True only in the first round, which uses the higher copy odds: middle always copies left and
	/// right copies it 1 time in 2, against 1 in 4 each later.
	/// </summary>
	private bool firstRound;

	/// <summary>
	/// While choosing, this holds the highlighted label plus one. HandleInput subtracts one, and
	/// from then on it counts the rounds still to play.
	/// </summary>
	private int roundsLeft;

	private int minRounds;

	/// <summary>
	/// Shared by the choosing step, the start delay, the wait after the prompt and the pause
	/// between rounds.
	/// </summary>
	private TimeSpan timer;

	private Texture2D promptTexture;

	private PromptScreen promptScreen;

	/// <summary>
	/// Makes the match check and payout run once per round, whether or not the items matched.
	/// </summary>
	private bool rewardHandled;

	private bool isFlashing;

	private float flashProgress;

	private Color flashStartColour;

	private Color flashColour;

	private Texture2D flashTexture;

	private XNCamera2D camera;

	private bool isZooming;

	private float zoomPhase;

	private SoundEffect rewardSound;

	public CountdownScreen(GameplayScreen World, ContentManager Content)
	{
		base.IsPopup = true;
		world = World;
		LoadAssets(Content);
	}

	private void LoadAssets(ContentManager Content)
	{
		leftCollector = new ItemCollector(Content);
		middleCollector = new ItemCollector(Content);
		rightCollector = new ItemCollector(Content);
		promptTexture = Content.Load<Texture2D>(StringResolver.ResolveString(-387831758));
		flashTexture = Content.Load<Texture2D>(StringResolver.ResolveString(-387831807));
		rewardSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387831779));
		// Created once and reused: Update pushes it when zero rounds are picked, then waits for it
		// to stop being active.
		promptScreen = new PromptScreen();
	}

	public override void Initialise()
	{
		base.Initialise();
		titleText = new XNTextE(StringResolver.ResolveString(-387831706), new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 150), new Vector2(1f), Color.White, XNTextAlignment.Center);
		promptText = new XNTextE((XNInput.PreferredInputType == InputType.GamePad) ? StringResolver.ResolveString(-387831737) : StringResolver.ResolveString(-387831696), new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 100), new Vector2(1f), Color.White, XNTextAlignment.Center);
		// Four labels 100 apart, centred on the safe area at offsets -150, -50, 50 and 150.
		numberTexts = new XNTextE[4];
		for (int i = 0; i < 4; i++)
		{
			Color colour = ((i == 0) ? Color.Red : Color.Gray);
			numberTexts[i] = new XNTextE(i.ToString(), new Vector2(ScreenManager.SafeArea.Center.X - 150 + i * 100, ScreenManager.SafeArea.Center.Y), new Vector2(2f, 4f), colour, XNTextAlignment.Center);
		}
		camera = new XNCamera2D(ScreenManager.Viewport);
		camera.Position = new Vector2(640f, 360f);
		camera.Zoom = 1f;
	}

	/// <summary>
	/// Rewinds every phase flag to the slide-in, dims the collectors and rebuilds the shared item
	/// list, so each call starts a fresh bonus.
	/// </summary>
	public void ResetState()
	{
		leftStart = new Vector2(-100f, 300f);
		middleStart = new Vector2(620f, 820f);
		rightStart = new Vector2(1380f, 300f);
		leftTarget = new Vector2(300f, 300f);
		middleTarget = new Vector2(620f, 300f);
		rightTarget = new Vector2(940f, 300f);
		leftCollector.ResetState(world.GetPlayer().HasGuaranteedReward);
		middleCollector.ResetState(world.GetPlayer().HasGuaranteedReward);
		rightCollector.ResetState(world.GetPlayer().HasGuaranteedReward);
		leftCollector.SetPosition(leftStart);
		middleCollector.SetPosition(middleStart);
		rightCollector.SetPosition(rightStart);
		// Collectors stay dim until the starting phase turns them white.
		leftCollector.Colour = new Color(50, 50, 50);
		middleCollector.Colour = new Color(50, 50, 50);
		rightCollector.Colour = new Color(50, 50, 50);
		slideProgress = 0f;
		isSliding = true;
		isChoosing = false;
		isStarting = false;
		rewardHandled = false;
		firstRound = true;
		isFlashing = false;
		isZooming = false;
		camera.Zoom = 1f;
		zoomPhase = 0f;
		// With the Fortune ability the chooser cycles roundsLeft over 2..4 only. Label "0" can
		// then never be picked, so at least one round is played.
		minRounds = (Hero.Instance.Abilities.Contains(Hero.Ability.Fortune) ? 2 : 1);
		roundsLeft = minRounds;
		for (int i = 0; i < 4; i++)
		{
			numberTexts[i].Colour = ((i == 0) ? Color.Red : Color.Gray);
		}
		RefreshAvailableItems();
	}

	/// <summary>
	/// Rebuilds the static list shared by all ItemCollector instances. Five base kinds are always
	/// added, plus one ItemKind for each BeamKind in PooledUnitSprite.EnabledKinds that the switch
	/// maps. Kinds the switch does not name add nothing.
	/// </summary>
	private void RefreshAvailableItems()
	{
		ItemCollector.availableItems.Clear();
		ItemCollector.availableItems.Add(ItemKind.SpriteType0);
		ItemCollector.availableItems.Add(ItemKind.SpriteType1);
		ItemCollector.availableItems.Add(ItemKind.SpriteType2);
		ItemCollector.availableItems.Add(ItemKind.SpriteType3);
		ItemCollector.availableItems.Add(ItemKind.SpriteType4);
		foreach (BeamKind item in PooledUnitSprite.EnabledKinds)
		{
			switch (item)
			{
			case BeamKind.DashStrikeItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType7);
				break;
			case BeamKind.SteadyItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType14);
				break;
			case BeamKind.ResilienceItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType19);
				break;
			case BeamKind.DashItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType6);
				break;
			case BeamKind.FortuneItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType5);
				break;
			case BeamKind.GripItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType15);
				break;
			case BeamKind.MagnetItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType10);
				break;
			case BeamKind.EchoShotItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType12);
				break;
			case BeamKind.SwiftnessItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType17);
				break;
			case BeamKind.ThriftItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType20);
				break;
			case BeamKind.SlowImmunityItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType16);
				break;
			case BeamKind.InsightItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType11);
				break;
			case BeamKind.ShockwaveItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType8);
				break;
			case BeamKind.ArmorItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType9);
				break;
			case BeamKind.RapidShotItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType18);
				break;
			case BeamKind.BombItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType13);
				break;
			case BeamKind.PowerShotItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType21);
				break;
			case BeamKind.SpreadShotItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType22);
				break;
			case BeamKind.AfterimageItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType23);
				break;
			case BeamKind.StunImmunityItem:
				ItemCollector.availableItems.Add(ItemKind.SpriteType24);
				break;
			}
		}
	}

	public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		// Passing false for coveredByOtherScreen means being covered, for example by the prompt
		// screen, is not reported to the base. The roundsLeft == 0 branch has to keep running
		// while the prompt is on top.
		base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen: false);
		if (base.ScreenState != XNScreenState.Active)
		{
			return;
		}
		if (isSliding)
		{
			// Vector2.SmoothStep clamps the amount, so a last step past 1 still lands exactly on
			// the targets.
			slideProgress += 5f * (float)gameTime.ElapsedGameTime.TotalSeconds;
			leftCollector.SetPosition(Vector2.SmoothStep(leftStart, leftTarget, slideProgress));
			middleCollector.SetPosition(Vector2.SmoothStep(middleStart, middleTarget, slideProgress));
			rightCollector.SetPosition(Vector2.SmoothStep(rightStart, rightTarget, slideProgress));
			if (slideProgress >= 1f)
			{
				isSliding = false;
				// With the guaranteed reward the choice is skipped and exactly one round is
				// played.
				if (world.GetPlayer().HasGuaranteedReward)
				{
					roundsLeft = 1;
					isStarting = true;
				}
				else
				{
					isChoosing = true;
				}
			}
		}
		else if (isChoosing)
		{
			timer += gameTime.ElapsedGameTime;
			// Every 50 ms the old label is restored (red for "0", grey otherwise), roundsLeft
			// advances and wraps from 5 back to minRounds, and the new label turns white. With
			// minRounds 1, roundsLeft cycles 1, 2, 3, 4, lighting labels "0" to "3" in turn.
			if (timer.Milliseconds >= 50)
			{
				numberTexts[roundsLeft - 1].Colour = ((roundsLeft == 1) ? Color.Red : Color.Gray);
				roundsLeft++;
				if (roundsLeft == 5)
				{
					roundsLeft = minRounds;
				}
				numberTexts[roundsLeft - 1].Colour = Color.White;
				timer = TimeSpan.Zero;
			}
		}
		else if (isStarting)
		{
			timer += gameTime.ElapsedGameTime;
			if (timer.TotalSeconds >= 0.5)
			{
				// Picking any label above "0" lights the collectors and starts the first round;
				// picking "0" shows the prompt screen instead.
				if (roundsLeft > 0)
				{
					leftCollector.Colour = Color.White;
					middleCollector.Colour = Color.White;
					rightCollector.Colour = Color.White;
					StartRound();
				}
				else
				{
					promptScreen.InitialiseBackground(promptTexture, true);
					ScreenManager.AddScreen(promptScreen, ControllingPlayer);
				}
				isStarting = false;
				timer = TimeSpan.Zero;
			}
		}
		else if (roundsLeft == 0)
		{
			// After label "0" is picked, this waits for the prompt screen to close and then 0.5 s
			// more before exiting.
			if (!promptScreen.IsActive)
			{
				timer += gameTime.ElapsedGameTime;
				if (timer.TotalSeconds >= 0.5)
				{
					timer = TimeSpan.Zero;
					ExitScreen();
				}
			}
		}
		else
		{
			// With the guaranteed reward, left and right never move or grab; only the middle
			// collector plays.
			if (!world.GetPlayer().HasGuaranteedReward)
			{
				leftCollector.UpdateMovement(gameTime);
				rightCollector.UpdateMovement(gameTime);
				if (!leftCollector.isHolding)
				{
					leftDelay -= gameTime.ElapsedGameTime;
					if (leftDelay.TotalMilliseconds <= 0.0)
					{
						leftCollector.GrabItem(ItemKind.QuestionMark);
					}
				}
				if (!rightCollector.isHolding)
				{
					rightDelay -= gameTime.ElapsedGameTime;
					if (rightDelay.TotalMilliseconds <= 0.0)
					{
						// The right collector copies left's item on a roll of 1: 1 chance in 2 in
						// the first round, 1 in 4 later.
						int roll = (firstRound ? XNMath.Random.Next(2) : XNMath.Random.Next(4));
						if (roll == 1)
						{
							rightCollector.GrabItem(leftCollector.carriedItem);
						}
						else
						{
							rightCollector.GrabItem(ItemKind.QuestionMark);
						}
					}
				}
			}
			middleCollector.UpdateMovement(gameTime);
			if (!middleCollector.isHolding)
			{
				middleDelay -= gameTime.ElapsedGameTime;
				if (middleDelay.TotalMilliseconds <= 0.0)
				{
					// In the first round middleRoll is fixed at 1, so middle copies left. With the
					// guaranteed reward it takes the QuestionMark path instead.
					int middleRoll = (firstRound ? 1 : XNMath.Random.Next(4));
					if (middleRoll == 1 && !world.GetPlayer().HasGuaranteedReward)
					{
						middleCollector.GrabItem(leftCollector.carriedItem);
					}
					else
					{
						middleCollector.GrabItem(ItemKind.QuestionMark);
					}
				}
			}
			// A round ends when all three collectors are done, or, with the guaranteed reward,
			// when the middle one alone is done.
			if ((leftCollector.isDone && middleCollector.isDone && rightCollector.isDone) || (world.GetPlayer().HasGuaranteedReward && middleCollector.isDone))
			{
				if (!rewardHandled)
				{
					// A match of all three carried items pays out, and the guaranteed reward pays
					// out whatever the middle collector holds.
					if (leftCollector.carriedItem == middleCollector.carriedItem && middleCollector.carriedItem == rightCollector.carriedItem || world.GetPlayer().HasGuaranteedReward)
					{
						switch (middleCollector.carriedItem)
						{
						case ItemKind.SpriteType0:
							PooledUnitSprite.SpawnAt(BeamKind.BombItem, world.GetPlayer().Position, 0f, (float)Math.PI * 2f, world, world.GetPlayer().CurrentTile);
							break;
						case ItemKind.SpriteType2:
							ParticleSystem2.Spawn(Particle.ParticleKind.Grey, 1, world.GetPlayer().Position, 0f, (float)Math.PI * 2f, world, world.GetPlayer().CurrentTile);
							break;
						case ItemKind.SpriteType1:
							ParticleSystem2.Spawn(Particle.ParticleKind.Red, 1, world.GetPlayer().Position, 0f, (float)Math.PI * 2f, world, world.GetPlayer().CurrentTile);
							break;
						case ItemKind.SpriteType3:
							PooledUnitSprite.SpawnAt(BeamKind.BombItem, world.GetPlayer().Position, 0f, (float)Math.PI * 2f, world, world.GetPlayer().CurrentTile);
							PooledUnitSprite.SpawnAt(BeamKind.BombItem, world.GetPlayer().Position, 0f, (float)Math.PI * 2f, world, world.GetPlayer().CurrentTile);
							break;
						case ItemKind.SpriteType4:
							PooledUnitSprite.SpawnAt(BeamKind.Heart, world.GetPlayer().Position, 0f, (float)Math.PI * 2f, world, world.GetPlayer().CurrentTile);
							break;
						default:
							// Each ItemKind not named above maps to the BeamKind three values
							// higher. The item list is then rebuilt from
							// PooledUnitSprite.EnabledKinds as it stands after the spawn.
							PooledUnitSprite.SpawnAt((BeamKind)(middleCollector.carriedItem + 3), world.GetPlayer().Position, 0f, (float)Math.PI * 2f, world, world.GetPlayer().CurrentTile);
							RefreshAvailableItems();
							break;
						}
						XNSound.Play(rewardSound);
						flashStartColour = Color.White;
						isFlashing = true;
						isZooming = true;
					}
					rewardHandled = true;
				}
				else if (isZooming)
				{
					// The phase grows at 15 rad/s and zoom = 1 + 0.1·sin(phase). It peaks at 1.1
					// near π/2, and the pulse ends when sin falls to 0 at π, about 0.21 s in.
					zoomPhase += (float)gameTime.ElapsedGameTime.TotalSeconds * 15f;
					camera.Zoom = 1f + 0.1f * (float)Math.Sin(zoomPhase);
					if (camera.Zoom <= 1f)
					{
						camera.Zoom = 1f;
						zoomPhase = 0f;
						isZooming = false;
					}
				}
				else if (ScreenManager.GetScreens().Length == 2)
				{
					// The 0.5 s pause counts only while the screen manager holds exactly two
					// screens. With 2 rounds picked, the first end drops roundsLeft to 1 and
					// restarts, and the second drops it to 0 and exits.
					timer += gameTime.ElapsedGameTime;
					if (timer.TotalSeconds >= 0.5)
					{
						timer = TimeSpan.Zero;
						roundsLeft--;
						if (roundsLeft > 0)
						{
							StartRound();
							rewardHandled = false;
							// The rounds after the first use the later odds.
							firstRound = false;
						}
						else
						{
							ExitScreen();
						}
					}
				}
			}
		}
		// The colour is lerped before the progress advances, so at 5 per second alpha reaches 0
		// one frame after 0.2 s. Progress is then reset for the next reward.
		if (isFlashing)
		{
			flashColour = Color.Lerp(flashStartColour, Color.Transparent, flashProgress);
			flashProgress += 5f * (float)gameTime.ElapsedGameTime.TotalSeconds;
			if (flashColour.A == 0)
			{
				isFlashing = false;
				flashProgress = 0f;
			}
		}
	}

	public override void HandleInput()
	{
		// Acts only while the counter cycles. Subtracting one makes roundsLeft equal the lit
		// label: with "2" lit, roundsLeft was 3, and two rounds follow. A press before the first
		// 50 ms step uses minRounds, which picks 0 rounds without Fortune and 1 with it.
		PlayerIndex input = default(PlayerIndex);
		if (!isSliding && isChoosing && (XNInput.IsNewButtonPress(Buttons.A, ControllingPlayer, out input) || XNInput.IsNewKeyPress(Keys.Space, ControllingPlayer, out input)))
		{
			isChoosing = false;
			roundsLeft--;
			numberTexts[roundsLeft].Colour = Color.Gold;
			isStarting = true;
		}
	}

	private void StartRound()
	{
		// The staggered delays make middle and right decide after left's delay has run out.
		leftDelay = TimeSpan.FromSeconds(0.5);
		middleDelay = TimeSpan.FromSeconds(1.0);
		rightDelay = TimeSpan.FromSeconds(1.5);
		// With the guaranteed reward only the middle collector is released.
		if (!world.GetPlayer().HasGuaranteedReward)
		{
			leftCollector.Release();
			rightCollector.Release();
		}
		middleCollector.Release();
	}

	public override void Draw(GameTime gameTime)
	{
		// The darkening of the screen behind is capped at alpha 175.
		ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min(base.TransitionAlpha, 175f));
		SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
		// The camera transform comes before ScaleMatrix, so the zoom acts in the 1280×720 space
		// before scaling to the viewport.
		spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, camera.GetTransformation() * ScreenManager.ScaleMatrix);
		if (!world.GetPlayer().HasGuaranteedReward)
		{
			leftCollector.DrawContents(gameTime.ElapsedGameTime, spriteBatch);
			middleCollector.DrawContents(gameTime.ElapsedGameTime, spriteBatch);
			rightCollector.DrawContents(gameTime.ElapsedGameTime, spriteBatch);
			// The title, labels and prompt show only while choosing or waiting to start.
			if (isChoosing || isStarting)
			{
				titleText.Draw(spriteBatch);
				foreach (XNTextE text in numberTexts)
				{
					text.Draw(spriteBatch);
				}
				promptText.Draw(spriteBatch);
			}
		}
		else
		{
			middleCollector.DrawContents(gameTime.ElapsedGameTime, spriteBatch);
		}
		if (isFlashing)
		{
			// The flash covers the whole 1280×720 space and is drawn under the camera transform,
			// so it zooms with everything else.
			spriteBatch.Draw(flashTexture, new Rectangle(0, 0, 1280, 720), flashColour);
		}
		spriteBatch.End();
	}
}
