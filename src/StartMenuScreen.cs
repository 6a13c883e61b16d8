using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

/// <summary>
/// Title menu. The player picks up or down, and the result is left in selectedState and
/// selectedChoice for the gameplay screen to read.
/// </summary>
sealed class StartMenuScreen : XNScreen
{
    ContentManager Content;

    Texture2D background;
    Texture2D[] arrows;
    XNAnimatedSprite logo;
    XNSprite spaceBackground;
    XNParticleSystem particles;

    bool firstFrame;

    /// <summary>
    /// -1 means up, 1 means down and 0 means nothing chosen yet. Once this is non-zero, Draw stops
    /// showing the menu text, allies and arrows, and the logo keeps animating.
    /// </summary>
    private int chosenMove = 0;
    /// <summary>
    /// Uses the same encoding as chosenMove. 0 means there was no earlier choice, which always
    /// makes selectedChoice Easy.
    /// </summary>
    private int previousMove = 0;

    private int selectedIndex = 0;

    private int menuMove = 0;

    XNTextE upText, downText;

    XNSprite upArrow, downArrow;

    public GameplayScreen.GameState selectedState;
    public GameplayScreen.MenuChoice selectedChoice;

    int currentChoice;

    bool awaitingChoice = false;

    Microsoft.Xna.Framework.Audio.SoundEffectInstance selectInstance;

    TimeSpan totalDeathTime;

    public StartMenuScreen(ContentManager content)
    {
        TransitionOnTime = TimeSpan.FromSeconds(1);
        TransitionOffTime = TimeSpan.Zero;

        logo = new XNAnimatedSprite();
        spaceBackground = new XNSprite();
        upText = new XNTextE();
        downText = new XNTextE();

        Content = content;

        selectedState = GameplayScreen.GameState.None;
        // Hard is the default until an input overwrites it in HandleInput.
        selectedChoice = GameplayScreen.MenuChoice.Hard;

        upArrow = new XNSprite();
        downArrow = new XNSprite();
    }

    public override void LoadContent()
    {
        background = Content.Load<Texture2D>("TitleImage");

        logo.CurrentAnimation.Initialise(Content.Load<Texture2D>("GestaltSpriteSheet"),
                                         new Vector2(58.0f, 49.0f),
                                         "0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10",
                                         0.05f,
                                          XNAnimationFrameDirection.Forward, true);
        logo.Scale = new Vector2(5.0f);

        // The logo starts one logo-width left of x = 0, so it begins outside the visible area.
        logo.Position = new Vector2(0.0f - logo.Width, 360.0f);

        arrows = new Texture2D[4];
        for (int i = 0; i < 4; i++)
        {
            arrows[i] = Content.Load<Texture2D>("Arrows\\arrowL" + i.ToString());
        }

        particles = new SmokeParticles(Content.Load<Texture2D>("Particle"), 3);

        upArrow.Initialise(Content.Load<Texture2D>("arrowR"));
        // Both arrows use the same texture. With the origin on the bottom edge, the half-turn
        // below makes this one point the opposite way to downArrow, which stays unrotated.
        upArrow.Origin = new Vector2(upArrow.Origin.X, upArrow.Height);
        upArrow.Rotation = (float)(Math.PI * -1f);
        upArrow.Scale = new Vector2(3.0f, 3.0f);

        selectedIndex = 1;

        downArrow.Initialise(Content.Load<Texture2D>("arrowR"));
        downArrow.Origin = new Vector2(downArrow.Origin.X, downArrow.Height);
        downArrow.Scale = new Vector2(3.0f, 3.0f);

        menuMove = -1;

        ally = new XNSprite(Content.Load<Texture2D>("Ally"));
        ally.Scale = new Vector2(3.0f);

        secondAlly = new XNSprite(Content.Load<Texture2D>("Ally"));
        secondAlly.Scale = new Vector2(3.0f);

        Microsoft.Xna.Framework.Audio.SoundEffect se = Content.Load<SoundEffect>("Select");
        selectInstance = se.CreateInstance();

        base.LoadContent();
    }

    XNSprite ally;
    XNSprite secondAlly;

    /// <summary>
    /// Readies the screen for another visit (GameScreen.ShowBranchMenu): the branch taken last time
    /// becomes previousMove, nothing is chosen yet, and input counts again.
    /// </summary>
    public void Refresh()
    {
        // Each visit after a choice is the next of the run's branch points: first, second, third.
        if (chosenMove != 0)
        {
            currentChoice++;
        }
        previousMove = chosenMove;
        chosenMove = 0;
        awaitingChoice = true;
        firstFrame = true;
    }

    /// <summary>
    /// The logo runs while the screen comes on, then the choice is offered; once a branch is
    /// chosen the screen gives way to the one below.
    /// </summary>
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        if (ScreenState == XNScreenState.Active)
        {
            firstFrame = false;
            if (chosenMove != 0)
            {
                ExitScreen();
            }
        }
    }

    public override void HandleInput()
    {
        base.HandleInput();

        PlayerIndex _;

        // Input only counts while awaitingChoice is true. Every accepted branch clears it, so a
        // selection is taken at most once.
        if (awaitingChoice)
        {
            if (XNInput.IsMenuUp(ControllingPlayer) ||
                XNInput.IsNewKeyPress(XNInput.TranslateKeyFromQwerty(Keys.W), ControllingPlayer, out _))
            {
                // On Master difficulty, the direction taken last time cannot be picked again.
                // Returning here leaves awaitingChoice set, so the menu keeps waiting for the other
                // direction.
                if (SteamManager.Manager.GetDifficulty() == Difficulty.Master && previousMove == -1)
                    return;

                // currentChoice 0 to 2 maps to First, Second or Third. Any other value leaves
                // selectedState unchanged.
                switch (currentChoice)
                {
                    case 0:
                        selectedState = GameplayScreen.GameState.FirstUp;
                        break;
                    case 1:
                        selectedState = GameplayScreen.GameState.SecondUp;
                        break;
                    case 2:
                        selectedState = GameplayScreen.GameState.ThirdUp;
                        break;
                }

                chosenMove = -1;
                awaitingChoice = false;
                // Hard only when the previous choice was the opposite direction. Example:
                // previousMove 1 with chosenMove -1 gives Hard; previousMove 0 or -1 gives Easy.
                selectedChoice = (previousMove != chosenMove && previousMove != 0) ? GameplayScreen.MenuChoice.Hard : GameplayScreen.MenuChoice.Easy;
            }
            else if(XNInput.IsMenuDown(ControllingPlayer) ||
                XNInput.IsNewKeyPress(XNInput.TranslateKeyFromQwerty(Keys.S), ControllingPlayer, out _))
            {
                if (SteamManager.Manager.GetDifficulty() == Difficulty.Master && previousMove == 1)
                    return;

                switch (currentChoice)
                {
                    case 0:
                        selectedState = GameplayScreen.GameState.FirstDown;
                        break;
                    case 1:
                        selectedState = GameplayScreen.GameState.SecondDown;
                        break;
                    case 2:
                        selectedState = GameplayScreen.GameState.ThirdDown;
                        break;
                }

                chosenMove = 1;
                awaitingChoice = false;
                selectedChoice = (previousMove != chosenMove && previousMove != 0) ? GameplayScreen.MenuChoice.Hard : GameplayScreen.MenuChoice.Easy;
            }
            else if (XNInput.PreferredInputType == InputType.KeyboardAndMouse && XNInput.IsNewMouseButtonPress(MouseButton.Left))
            {
                Vector2 mousePos = XNInput.GetMousePosition();

                if (XNMath.PointInRectangle(mousePos, upText.BoundingRectangle) || XNMath.PointInRectangle(mousePos, upArrow.BoundingRectangle()))
                {
                    if (SteamManager.Manager.GetDifficulty() == Difficulty.Master && previousMove == -1)
                        return;
                    
                    switch (currentChoice)
                    {
                        case 0:
                            selectedState = GameplayScreen.GameState.FirstUp;
                            break;
                        case 1:
                            selectedState = GameplayScreen.GameState.SecondUp;
                            break;
                        case 2:
                            selectedState = GameplayScreen.GameState.ThirdUp;
                            break;
                    }

                    chosenMove = -1;
                    awaitingChoice = false;
                    selectedChoice = (previousMove != chosenMove && previousMove != 0) ? GameplayScreen.MenuChoice.Hard : GameplayScreen.MenuChoice.Easy;
                }
                else if (XNMath.PointInRectangle(mousePos, downText.BoundingRectangle) || XNMath.PointInRectangle(mousePos, downArrow.BoundingRectangle()))
                {
                    if (SteamManager.Manager.GetDifficulty() == Difficulty.Master && previousMove == 1)
                        return;
                    
                    switch (currentChoice)
                    {
                        case 0:
                            selectedState = GameplayScreen.GameState.FirstDown;
                            break;
                        case 1:
                            selectedState = GameplayScreen.GameState.SecondDown;
                            break;
                        case 2:
                            selectedState = GameplayScreen.GameState.ThirdDown;
                            break;
                    }

                    chosenMove = 1;
                    awaitingChoice = false;
                    selectedChoice = (previousMove != chosenMove && previousMove != 0) ? GameplayScreen.MenuChoice.Hard : GameplayScreen.MenuChoice.Easy;
                }
            }
        }
    }

    public override void Draw(GameTime gameTime)
    {
        SpriteBatch sb = ScreenManager.SpriteBatch;

        // Every channel, alpha included, is set from TransitionAlpha, so the background follows
        // the screen transition (TransitionOnTime is 1 s).
        Color tintColor = new Color((int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha);

        // Point sampling keeps the scaled pixel art sharp. The 1280x720 rectangle below is in the
        // space that ScaleMatrix transforms.
        sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);
        
        sb.Draw(background, new Rectangle(0, 0, 1280, 720), tintColor);

        // The logo advances only on firstFrame or after a move is chosen. Otherwise a zero time
        // step holds it on its current frame.
        logo.Draw(firstFrame || chosenMove != 0 ? gameTime.ElapsedGameTime : TimeSpan.Zero, sb);
        particles.Draw(sb);
        spaceBackground.Draw(sb);

        if (!firstFrame && chosenMove == 0)
        {
            upText.Draw(sb);
            downText.Draw(sb);

            // previousMove -1 shows only ally, 1 shows only secondAlly, and 0 shows both.
            if(previousMove == -1)
            {
                ally.Draw(sb);
            }
            else if(previousMove == 1)
            {
                secondAlly.Draw(sb);
            }
            else
            {
                ally.Draw(sb);
                secondAlly.Draw(sb);
            }

            if(awaitingChoice)
            {
                // Each hidden arrow is the direction that HandleInput refuses on Master difficulty, so
                // the player is never shown an arrow that does nothing.
                if (!(SteamManager.Manager.GetDifficulty() == Difficulty.Master && previousMove == 1))
                {
                    downArrow.Draw(sb);
                }
                if (!(SteamManager.Manager.GetDifficulty() == Difficulty.Master && previousMove == -1))
                {
                    upArrow.Draw(sb);
                }
            }
        }

        sb.End();
    }
}
