/*
 * A pop-up pause menu. Initialise lays out its entries, pauses the music and shows the cursor, and
 * CancelMenu reverses both. Resume closes the menu, and Statistics and Settings push further
 * screens over it. Back asks for confirmation and, if accepted, goes to a new main menu through a
 * loading screen. Draw dims the back buffer and draws the entries only while the menu is active.
 */
using Microsoft.Xna.Framework;
using System;
using Core;

internal sealed class PauseMenuScreen : MenuScreen
{
    public PauseMenuScreen()
        : base(StringResolver.ResolveString(-387810754))
    {
        IsPopup = true;

        // Opens and closes with no transition.
        TransitionOnTime = TimeSpan.Zero;
        TransitionOffTime = TimeSpan.Zero;
    }

    public override void Initialise()
    {
        // The title is centred horizontally, a third of the way down. The entries start 125 pixels
        // below it, so a 1280 by 720 viewport puts them at (640, 240) and (640, 365).
        SetTitlePosition(new Vector2(ScreenManager.Viewport.Width / 2, ScreenManager.Viewport.Height / 3));
        SetEntriesPosition(new Vector2(GetTitlePosition().X, GetTitlePosition().Y + 125));

        MenuEntry resume = new MenuEntry(StringResolver.ResolveString(-387810805), this);
        MenuEntry statistics = new MenuEntry(StringResolver.ResolveString(-387841679), this);
        MenuEntry settings = new MenuEntry(StringResolver.ResolveString(-387832678), this);
        MenuEntry back = new MenuEntry(StringResolver.ResolveString(-387810790), this);

        // All four entries share a scale of 0.8.
        resume.Scale = new Vector2(0.8f);
        statistics.Scale = new Vector2(0.8f);
        settings.Scale = new Vector2(0.8f);
        back.Scale = new Vector2(0.8f);

        resume.Selected += new EventHandler<PlayerIndexEventArgs>(OnResumeSelected);
        statistics.Selected += new EventHandler<PlayerIndexEventArgs>(OnStatisticsSelected);
        settings.Selected += new EventHandler<PlayerIndexEventArgs>(OnSettingsSelected);
        back.Selected += new EventHandler<PlayerIndexEventArgs>(BackEntrySelected);

        AddEntry(resume);
        // Statistics is left out in time attack, which leaves that menu with three entries.
        if (!GameScreen.Instance.IsTimeAttack)
        {
            AddEntry(statistics);
        }
        AddEntry(settings);
        AddEntry(back);

        // Both the music pause and the cursor change are reversed in CancelMenu.
        XNMusic.Instance.Pause();

        ScreenManager.CursorVisible = true;
    }

    protected override void CancelMenu()
    {
        // Runs for Resume and for any cancel the base menu handles, restoring music and cursor
        // before the base cancel logic.
        XNMusic.Instance.Resume();
        ScreenManager.CursorVisible = false;

        base.CancelMenu();
    }

    protected void OnResumeSelected(object sender, PlayerIndexEventArgs e)
    {
        CancelMenu();
    }

    protected void OnStatisticsSelected(object sender, PlayerIndexEventArgs e)
    {
        // Pushed with the same controlling player, and the music stays paused meanwhile.
        ScreenManager.AddScreen(new StatisticsScreen(), ControllingPlayer);
    }

    protected void OnSettingsSelected(object sender, PlayerIndexEventArgs e)
    {
        ScreenManager.AddScreen(new SettingsScreen(), ControllingPlayer);
    }

    void BackEntrySelected(object sender, PlayerIndexEventArgs e)
    {
        string message = StringResolver.ResolveString(-387810799);
        ConfirmExitScreen confirmExit = new ConfirmExitScreen(message);
        // Leaving happens only through the confirmation screen's Accepted event, never straight
        // from this entry.
        confirmExit.Accepted += new EventHandler<PlayerIndexEventArgs>(BackConfirmed);
        ScreenManager.AddScreen(confirmExit, ControllingPlayer);
    }

    void BackConfirmed(object sender, PlayerIndexEventArgs e)
    {
        // Replaces the current screens with a fresh main menu, reached through the typed-text
        // loading screen.
        TypedTextLoadingScreen.TransitionTo(ScreenManager,
                                            ControllingPlayer,
                                            new XNScreen[] { new MainMenuScreen() });
    }

    public override void Draw(GameTime gameTime)
    {
        // The fade amount never exceeds 200, whatever the transition alpha.
        ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min(TransitionAlpha, 200));

        // When IsActive is false, only the dimming is drawn.
        if (IsActive)
        {
            base.Draw(gameTime);
        }
    }
}
