/*
 * Shows leaderboard rows fetched through SteamManager and lets the player page through them and
 * switch between two boards with keys, buttons or clicks on the on-screen labels. SpeedrunMode
 * decides which SteamManager calls are made: when true it uses BrowseFriendEntries, and when false
 * it uses BrowseGlobalEntries and FetchEntriesAroundUser. HandleInput only issues requests. Draw
 * reads the manager's downloaded entries every frame and lays them out as rows, so results appear
 * whenever the manager holds them. The menu title comes from the base MenuScreen, drawn after this
 * screen's own batch ends.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Steamworks;
using System.Globalization;
using Core;

/// <summary>
/// Shows the online leaderboards and lets the user page through them
/// and switch between the casual and speedrun boards.
/// </summary>
internal sealed class LeaderboardScreen : MenuScreen
{
    #region Fields


    ContentManager content;
    Texture2D background;
    XNScrollingLayer BackgroundLayer;
    XNAnimatedSprite ArrowUp, ArrowDown;
    XNSprite RowBand;
    XNSprite UI_ROW;
    XNTextE BackText;
    XNTextE SwitchText;
    XNTextE ModifierText;
    XNTextE GameTypeText;

    XNTextE LeaderboardRankText;
    XNTextE LeaderboardNameText;
    XNTextE LeaderboardScoreText;

    /// <summary>
    /// Starts false, so the first board is the one Initialise fetches with FetchEntriesAroundUser;
    /// each toggle also rewrites SwitchText to name the other board.
    /// </summary>
    bool SpeedrunMode;
    #endregion 

    #region Initialisation

    public LeaderboardScreen() : base("Leaderboards")
    {
        // Zero transition times make the screen appear and leave at once.
        TransitionOnTime = TimeSpan.Zero;
        TransitionOffTime = TimeSpan.Zero;
    }
    public override void Initialise()
    {
        // Labels reflect the input type preferred when the screen starts. They sit in one row 70
        // pixels above the safe area's bottom, at 850, 700, 450 and 200 pixels left of its right
        // edge.
        BackText = new XNTextE((XNInput.PreferredInputType == InputType.GamePad) ? "[RB] Back" : "[ESC] Back", new Vector2(ScreenManager.SafeArea.Right - 850, ScreenManager.SafeArea.Bottom - 70), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
        SwitchText = new XNTextE((XNInput.PreferredInputType == InputType.GamePad) ? "[X] Speedrun" : "[TAB] Speedrun", new Vector2(ScreenManager.SafeArea.Right - 700, ScreenManager.SafeArea.Bottom - 70), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
        ModifierText = new XNTextE((XNInput.PreferredInputType == InputType.GamePad) ? "[Y] Change" : "[TAB] Change", new Vector2(ScreenManager.SafeArea.Right - 450, ScreenManager.SafeArea.Bottom - 70), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
        GameTypeText = new XNTextE((XNInput.PreferredInputType == InputType.GamePad) ? "[LB]" : "[Q]", new Vector2(ScreenManager.SafeArea.Right - 200, ScreenManager.SafeArea.Bottom - 70), new Vector2(0.7f), Color.White, XNTextAlignment.Left);

        // Row texts start empty at the origin; Draw sets the text, position and colour for each
        // row before drawing it.
        LeaderboardRankText = new XNTextE("", Vector2.Zero, new Vector2(0.7f), Color.White, XNTextAlignment.Left);
        LeaderboardNameText = new XNTextE("", Vector2.Zero, new Vector2(1f), Color.White, XNTextAlignment.Left);
        LeaderboardScoreText = new XNTextE("", Vector2.Zero, new Vector2(1f), Color.White, XNTextAlignment.Left);

        SetTitlePosition(new Vector2(ScreenManager.Viewport.Width / 2, ScreenManager.SafeArea.Top + 50));
        // Requests the first entries before any input, matching the default casual mode.
        SteamManager.Manager.FetchEntriesAroundUser();
        ScreenManager.CursorVisible = true;
        base.Initialise();
    }

    /// <summary>
    /// Load graphics content for the screen.
    /// </summary>
    public override void LoadContent()
    {
        content = ScreenManager.Game.Content;
        background = content.Load<Texture2D>("Sprites/screens/leaderboards");
        BackgroundLayer = new XNScrollingLayer(ScreenManager.Viewport);

        // Two SkyBlue-tinted copies of the menu background form the scrolling layer; Draw paints
        // the leaderboard image over it.
        BackgroundLayer.AddSprite(new XNSprite(content.Load<Texture2D>("Sprites/menu/Background/background1"), Vector2.Zero, 0f, Vector2.One, Color.SkyBlue));
        BackgroundLayer.AddSprite(new XNSprite(content.Load<Texture2D>("Sprites/menu/Background/background1"), Vector2.Zero, 0f, Vector2.One, Color.SkyBlue));
        BackgroundLayer.Initialise(XNScrollingLayer.ScrollDirection.Up, true);

        ArrowUp = new XNAnimatedSprite();
        // Both arrows use the same 27x109 frames of the RIGHT animation; ArrowUp is rotated by Pi,
        // half a turn, so it points the other way.
        ArrowUp.CurrentAnimation.Initialise(content.Load<Texture2D>("Sprites/UI/UI_ARROWS"), new Vector2(27, 109), "RIGHT", 0.5f, XNAnimationFrameDirection.Forward, true);
        ArrowUp.Position = new Vector2(ScreenManager.SafeArea.Right - 130, ScreenManager.SafeArea.Top + 225);
        ArrowUp.Rotation = MathHelper.Pi;


        ArrowDown = new XNAnimatedSprite();
        ArrowDown.CurrentAnimation.Initialise(content.Load<Texture2D>("Sprites/UI/UI_ARROWS"), new Vector2(27, 109), "RIGHT", 0.5f, XNAnimationFrameDirection.Forward, true);
        ArrowDown.Position = new Vector2(ScreenManager.SafeArea.Right - 130, ScreenManager.SafeArea.Bottom - 200);

        RowBand = new XNSprite(content.Load<Texture2D>("Sprites/UI/white"));
        // The white texture is stretched 200 times wide and halved in height, then tinted slate
        // grey at alpha 150 of 255, giving the translucent band behind each row.
        RowBand.Scale = new Vector2(200, .5f);
        RowBand.Colour = Color.FromNonPremultiplied(112, 128, 144, 150);

        UI_ROW = new XNSprite(content.Load<Texture2D>("Sprites/UI/white"));
        UI_ROW.Scale = new Vector2(230, 8);
        base.LoadContent();
    }

    #endregion

    #region Handle Input


    /// <summary>
    /// Allows the screen the chance to respond to user input.
    /// </summary>
    public override void HandleInput()
    {
        PlayerIndex playerIndex;
        if (XNInput.PreferredInputType == InputType.GamePad)
        {
            // Passes a step of 0 to the current board's browse call; menu up and down below pass
            // -1 and +1.
            if (XNInput.IsNewButtonPress(Buttons.Y, ControllingPlayer, out playerIndex))
            {
                if (SpeedrunMode)
                {
                    SteamManager.Manager.BrowseFriendEntries(0);
                }
                else
                {
                    SteamManager.Manager.BrowseGlobalEntries(0);
                }
            }
            if (XNInput.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
            {
                // A toggle switches the board and at once requests the new board's entries, so
                // Draw shows them once they have downloaded.
                SpeedrunMode = !SpeedrunMode;
                if (SpeedrunMode)
                {
                    SteamManager.Manager.BrowseFriendEntries(0);
                    SwitchText.Text = "[X] Casual";
                }
                else
                {
                    SteamManager.Manager.FetchEntriesAroundUser();
                    SwitchText.Text = "[X] Speedrun";
                }
                
            }

            // This button calls FetchEntriesAroundUser only in casual mode.
            if (SpeedrunMode == false)
            {
                if (XNInput.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex))
                {
                    SteamManager.Manager.FetchEntriesAroundUser();
                }
            }
        }
        else
        {
            // The keyboard branch mirrors the gamepad one, with W, S and A taking the roles of Y,
            // A and X.
            if (XNInput.IsNewKeyPress(Keys.W, ControllingPlayer, out playerIndex))
            {
                if (SpeedrunMode)
                {
                    SteamManager.Manager.BrowseFriendEntries(0);
                }
                else
                {
                    SteamManager.Manager.BrowseGlobalEntries(0);
                }
            }
            if (XNInput.IsNewKeyPress(Keys.S, ControllingPlayer, out playerIndex))
            {
                SpeedrunMode = !SpeedrunMode;
                if (SpeedrunMode)
                {
                    SteamManager.Manager.BrowseFriendEntries(0);
                    SwitchText.Text = "[TAB] Casual";
                }
                else
                {
                    SteamManager.Manager.FetchEntriesAroundUser();
                    SwitchText.Text = "[TAB] Speedrun";
                }

            }

            if (SpeedrunMode == false)
            {
                if (XNInput.IsNewKeyPress(Keys.A, ControllingPlayer, out playerIndex))
                {
                    SteamManager.Manager.FetchEntriesAroundUser();
                }
            }
        }
        
        // Menu up and down work in both input modes and page the current board by -1 or +1.
        if (XNInput.IsMenuUp(ControllingPlayer))
        {
            if (SpeedrunMode)
            {
                SteamManager.Manager.BrowseFriendEntries(-1);
            }
            else
            {
                SteamManager.Manager.BrowseGlobalEntries(-1);
            }
        }
        if (XNInput.IsMenuDown(ControllingPlayer))
        {
            if (SpeedrunMode)
            {
                SteamManager.Manager.BrowseFriendEntries(1);
            }
            else
            {
                SteamManager.Manager.BrowseGlobalEntries(1);
            }
        }

        if (XNInput.IsMenuCancel(ControllingPlayer, out playerIndex))
        {
            // When other screens lie below, CancelMenu plays the exit sound and exits. When this
            // is the only screen, the main menu is loaded in its place through the typed-text
            // loading screen.
            if (ScreenManager.GetScreens().Length > 1)
            {
                CancelMenu();

            }
            else
            {
                TypedTextLoadingScreen.TransitionTo(ScreenManager, ControllingPlayer, new XNScreen[] { new MainMenuScreen2() });
            }
           
        }

        // Clicks are tested against the labels and the arrows in order, and every hit returns, so
        // one click triggers at most one mouse action.
        if (XNInput.PreferredInputType == InputType.KeyboardAndMouse)
        {
            if (XNInput.IsNewMouseButtonPress(MouseButton.Left))
            {
                Vector2 mousePos = XNInput.GetMousePosition();
                if (XNMath.PointInRectangle(mousePos, ModifierText.BoundingRectangle))
                {
                    if (SpeedrunMode)
                    {
                        SteamManager.Manager.BrowseFriendEntries(0);
                    }
                    else
                    {
                        SteamManager.Manager.BrowseGlobalEntries(0);
                    }
                    return;
                }
                if (XNMath.PointInRectangle(mousePos, SwitchText.BoundingRectangle))
                {
                    SpeedrunMode = !SpeedrunMode;
                    if (SpeedrunMode)
                    {
                        SteamManager.Manager.BrowseFriendEntries(0);
                        SwitchText.Text = "[TAB] Casual";
                    }
                    else
                    {
                        SteamManager.Manager.FetchEntriesAroundUser();
                        SwitchText.Text = "[TAB] Speedrun";
                    }
                    return;
                }
                if (XNMath.PointInRectangle(mousePos, BackText.BoundingRectangle))
                {
                    // The label goes back as its key does; while the speedrun board hides it, a
                    // click there does nothing.
                    if (SpeedrunMode == false)
                    {
                        if (ScreenManager.GetScreens().Length > 1)
                        {
                            CancelMenu();
                        }
                        else
                        {
                            TypedTextLoadingScreen.TransitionTo(ScreenManager, ControllingPlayer, new XNScreen[] { new MainMenuScreen2() });
                        }
                    }
                    return;
                }

                if (XNMath.PointInRectangle(mousePos, ArrowUp.BoundingRectangle()))
                {

                    if (SpeedrunMode)
                    {
                        SteamManager.Manager.BrowseFriendEntries(-1);
                    }
                    else
                    {
                        SteamManager.Manager.BrowseGlobalEntries(-1);
                    }
                    return;
                }
                if (XNMath.PointInRectangle(mousePos, ArrowDown.BoundingRectangle()))
                {

                    if (SpeedrunMode)
                    {
                        SteamManager.Manager.BrowseFriendEntries(1);
                    }
                    else
                    {
                        SteamManager.Manager.BrowseGlobalEntries(1);
                    }
                    return;
                }
                // A click on the game-type label leaves the screen the same way cancel does.
                if (XNMath.PointInRectangle(mousePos, GameTypeText.BoundingRectangle))
                {

                    if (ScreenManager.GetScreens().Length > 1)
                    {
                        CancelMenu();

                    }
                    else
                    {
                        TypedTextLoadingScreen.TransitionTo(ScreenManager, ControllingPlayer, new XNScreen[] { new MainMenuScreen2() });
                    }
                    return;
                }
            }
        }
    }

    #endregion

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // Passes false for coveredByOtherScreen, so the base update treats this screen as
        // uncovered whatever sits above it.
        base.Update(gameTime, otherScreenHasFocus, false);
        BackgroundLayer.Update(gameTime, 75f, -1f);

    }
    #region Draw

    /// <summary>
    /// Draws the leaderboard screen.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {

        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        Viewport viewport = ScreenManager.Viewport;
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
            SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null,
            ScreenManager.ScaleMatrix);
        BackgroundLayer.Draw(spriteBatch);
        // The leaderboard image is stretched into a 1280x720 rectangle, which the batch's
        // ScaleMatrix then transforms like everything else.
        spriteBatch.Draw(background, new Rectangle(0,0,1280,720), Color.White);
        
        if (!SpeedrunMode)
        {
            BackText.Draw(spriteBatch);
        }
        SwitchText.Draw(spriteBatch);
        ModifierText.Draw(spriteBatch);
        GameTypeText.Draw(spriteBatch);
        
        // The arrows advance their animation by the frame's elapsed time as they draw.
        ArrowUp.Draw(gameTime.ElapsedGameTime, spriteBatch);
        ArrowDown.Draw(gameTime.ElapsedGameTime, spriteBatch);

        // This first draw places the band above the rows as a header line; the loop then moves and
        // redraws the same sprite once for each row.
        RowBand.Position = new Vector2(ScreenManager.Viewport.Width / 2, ScreenManager.SafeArea.Top + 140);
        RowBand.Draw(spriteBatch);

        // Rows are drawn only once SteamManager reports ready, and only the first
        // downloadedEntryCount items of nearbyEntries are read.
        if (SteamManager.IsReady)
        {
            for (int i = 0; i < SteamManager.Manager.downloadedEntryCount; i++)
            {
                LeaderboardEntry_t entry = SteamManager.Manager.nearbyEntries[i];

                LeaderboardRankText.Text = entry.m_nGlobalRank.ToString();
                // Rows are 45 pixels apart, starting 170 below the safe area's top; row 2, for
                // example, sits at Top + 260 and its band at Top + 275.
                LeaderboardRankText.Position = new Vector2(ScreenManager.SafeArea.Left + 200, ScreenManager.SafeArea.Top + 170 + (i * 45));
                

                RowBand.Position = new Vector2(ScreenManager.Viewport.Width / 2, LeaderboardRankText.Position.Y+15);

                // The local player's own row is found by comparing display names. That row is
                // drawn in gold, while other rows use SkyBlue names and white scores.
                string personaName = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
                string hostName = SteamFriends.GetPersonaName();
                // Names pass through Truncate(15); the name column starts 60 pixels right of the
                // rank, and the score column starts 500 pixels right of the name.
                LeaderboardNameText.Text = personaName.Truncate(15);
                LeaderboardNameText.Position = new Vector2(LeaderboardRankText.Position.X + 60, LeaderboardRankText.Position.Y);
                LeaderboardNameText.Colour = (personaName == hostName) ? Color.Gold : Color.SkyBlue;
                
                // The score uses the fixed-point format with no decimals under the invariant
                // culture, so its text does not vary with the player's locale.
                LeaderboardScoreText.Text = entry.m_nScore.ToString("f0", CultureInfo.InvariantCulture);
                LeaderboardScoreText.Position = new Vector2(LeaderboardNameText.Position.X + 500, LeaderboardRankText.Position.Y);
                LeaderboardScoreText.Colour = (personaName == hostName) ? Color.Gold : Color.White;

                RowBand.Draw(spriteBatch);
                LeaderboardNameText.Draw(spriteBatch);
                LeaderboardScoreText.Draw(spriteBatch);

                LeaderboardRankText.Colour = Color.White;
                LeaderboardRankText.Draw(spriteBatch);
            }
        }

        spriteBatch.End();

        // MenuScreen.Draw opens its own SpriteBatch, so it must come after End here, since Begin
        // on an already open batch throws. It draws the title placed in Initialise.
        base.Draw(gameTime);
    }
    #endregion
}
