/*
 * Popup settings menu that edits SettingsStorage.Settings in place. Each entry's Selected handler
 * toggles or cycles one value and rewrites its gray value label, and each Focus handler sets the
 * description line. HandleInput lets left and right step the value of the selected entry. Its
 * switch, and the highlighting in Draw, address entries by their AddEntry order in Initialise, so
 * that order must stay in step with both. X, F1 or a tap on the defaults hint restores defaults.
 * Changing the resolution lock replaces the screen with a fresh instance so the entry list is
 * rebuilt.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;


internal sealed class SettingsScreen : MenuScreen
{
    private XNTextE musicVolumeText;
    private XNTextE sfxVolumeText;
    private XNTextE vibrationText;
    private XNTextE fullscreenText;
    private XNTextE showHudText;
    private XNTextE showFpsText;
    private XNTextE difficultyText;
    private XNTextE showTipsText;
    private XNTextE resolutionLockText;
    private XNTextE resolutionText;
    private XNTextE descriptionText;
    private XNTextE defaultsHintText;
    private XNTextE backHintText;
    /// <summary>
    /// Five selectable sizes, all 16:9. resolutionIndex points into this array and wraps at both
    /// ends.
    /// </summary>
    private Microsoft.Xna.Framework.Point[] resolutions;
    /// <summary>
    /// Stays 0 when the stored resolution matches none of the five. The first activation or right
    /// step then moves to 960x540 and a left step to 1920x1080, while the label shows the stored
    /// size until that first step.
    /// </summary>
    private int resolutionIndex;

    public SettingsScreen() : base(StringResolver.ResolveString(-387832678))
    {
        this.IsPopup = true;

        this.TransitionOnTime = TimeSpan.Zero;
        this.TransitionOffTime = TimeSpan.Zero;
    }

    public override void Initialise()
    {
        // Ten entries are built. Nine are always added, and the resolution entry is added only
        // while unlocked.
        var musicVolumeEntry = new MenuEntry(StringResolver.ResolveString(-387840264), this);
        var sfxVolumeEntry = new MenuEntry(StringResolver.ResolveString(-387840305), this);
        var vibrationEntry = new MenuEntry(StringResolver.ResolveString(-387840292), this);
        var fullscreenEntry = new MenuEntry(StringResolver.ResolveString(-387840212), this);
        var showHudEntry = new MenuEntry(StringResolver.ResolveString(-387840206), this);
        var showFpsEntry = new MenuEntry(StringResolver.ResolveString(-387840256), this);
        var difficultyEntry = new MenuEntry(StringResolver.ResolveString(-387840233), this);
        var showTipsEntry = new MenuEntry(StringResolver.ResolveString(-387840135), this);
        var resolutionLockEntry = new MenuEntry(StringResolver.ResolveString(-387840183), this);
        var resolutionEntry = new MenuEntry(StringResolver.ResolveString(-387840165), this);

        musicVolumeEntry.Selected += OnMusicVolumeActivated;
        sfxVolumeEntry.Selected += OnSfxVolumeActivated;
        vibrationEntry.Selected += OnVibrationActivated;
        fullscreenEntry.Selected += OnFullscreenActivated;
        showHudEntry.Selected += OnShowHudActivated;
        showFpsEntry.Selected += OnShowFpsActivated;
        difficultyEntry.Selected += OnDifficultyActivated;
        showTipsEntry.Selected += OnShowTipsActivated;
        resolutionLockEntry.Selected += OnResolutionLockActivated;
        resolutionEntry.Selected += OnResolutionCycleActivated;

        musicVolumeEntry.Focus += OnMusicVolumeHovered;
        sfxVolumeEntry.Focus += OnSfxVolumeHovered;
        vibrationEntry.Focus += OnVibrationHovered;
        fullscreenEntry.Focus += OnFullscreenHovered;
        showHudEntry.Focus += OnShowHudHovered;
        showFpsEntry.Focus += OnShowFpsHovered;
        difficultyEntry.Focus += OnDifficultyHovered;
        showTipsEntry.Focus += OnShowTipsHovered;
        resolutionLockEntry.Focus += OnResolutionLockHovered;
        resolutionEntry.Focus += OnResolutionCycleHovered;

        musicVolumeEntry.Alignment = XNTextAlignment.Left;
        sfxVolumeEntry.Alignment = XNTextAlignment.Left;
        vibrationEntry.Alignment = XNTextAlignment.Left;
        fullscreenEntry.Alignment = XNTextAlignment.Left;
        showHudEntry.Alignment = XNTextAlignment.Left; 
        showFpsEntry.Alignment = XNTextAlignment.Left;
        difficultyEntry.Alignment = XNTextAlignment.Left;
        showTipsEntry.Alignment = XNTextAlignment.Left;
        resolutionLockEntry.Alignment = XNTextAlignment.Left;
        resolutionEntry.Alignment = XNTextAlignment.Left;

        musicVolumeEntry.Scale = new Vector2(0.7f);
        sfxVolumeEntry.Scale = new Vector2(0.7f);
        vibrationEntry.Scale = new Vector2(0.7f);
        fullscreenEntry.Scale = new Vector2(0.7f);
        showHudEntry.Scale = new Vector2(0.7f);
        showFpsEntry.Scale = new Vector2(0.7f);
        difficultyEntry.Scale = new Vector2(0.7f);
        showTipsEntry.Scale = new Vector2(0.7f);
        resolutionLockEntry.Scale = new Vector2(0.7f);
        resolutionEntry.Scale = new Vector2(0.7f);

        // The title is centred 75 below the top of the safe area. The entries start 75 below the
        // title and 350 in from the left of the safe area.
        this.SetTitlePosition(new Vector2(ScreenManager.Viewport.Width / 2, ScreenManager.SafeArea.Top + 75));
        this.SetEntriesPosition(new Vector2(ScreenManager.SafeArea.Left + 350, this.GetTitlePosition().Y + 75));
        this.SetEntryWidth(600);

        this.AddEntry(musicVolumeEntry);
        this.AddEntry(sfxVolumeEntry);
        this.AddEntry(vibrationEntry);
        this.AddEntry(fullscreenEntry);
        this.AddEntry(showHudEntry);
        this.AddEntry(showFpsEntry);
        this.AddEntry(difficultyEntry);
        this.AddEntry(showTipsEntry);
        this.AddEntry(resolutionLockEntry);

        this.resolutions = new Microsoft.Xna.Framework.Point[5];
        this.resolutions[0] = new Microsoft.Xna.Framework.Point(640, 360);
        this.resolutions[1] = new Microsoft.Xna.Framework.Point(960, 540);
        this.resolutions[2] = new Microsoft.Xna.Framework.Point(1280, 720);
        this.resolutions[3] = new Microsoft.Xna.Framework.Point(1600, 900);
        this.resolutions[4] = new Microsoft.Xna.Framework.Point(1920, 1080);

        for (int i = 0; i < 5; ++i)
        {
            if (SettingsStorage.Settings.Resolution == this.resolutions[i])
                this.resolutionIndex = i;
        }

        // The resolution entry is added last and only while unlocked, so index 9 exists only then.
        // Toggling the lock, by activation or left and right, rebuilds the screen so this check
        // runs again.
        if (!SettingsStorage.Settings.ResolutionLocked)
            this.AddEntry(resolutionEntry);

        // Value labels sit 500 to the right of the entries' X, on each entry's own Y. Volumes show
        // as tenths rounded to the nearest integer, so a stored 0.6000001 left by repeated float
        // steps still reads 6.
        this.musicVolumeText = new XNTextE(Convert.ToInt32(SettingsStorage.Settings.MusicVolume * 10).ToString(), new Vector2(this.GetEntriesPosition().X + 500, musicVolumeEntry.Position.Y), new Vector2(0.7f), Color.Gray);
        this.sfxVolumeText = new XNTextE(Convert.ToInt32(SettingsStorage.Settings.SfxVolume * 10).ToString(), new Vector2(this.GetEntriesPosition().X + 500, sfxVolumeEntry.Position.Y), new Vector2(0.7f), Color.Gray);
        this.vibrationText = new XNTextE((SettingsStorage.Settings.GamepadVibration ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088)), new Vector2(this.GetEntriesPosition().X + 500, vibrationEntry.Position.Y), new Vector2(0.7f), Color.Gray);
        this.fullscreenText = new XNTextE((SettingsStorage.Settings.FullScreen ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088)), new Vector2(this.GetEntriesPosition().X + 500, fullscreenEntry.Position.Y), new Vector2(0.7f), Color.Gray);
        this.showHudText = new XNTextE((SettingsStorage.Settings.ShowHud ? StringResolver.ResolveString(-387840117) : StringResolver.ResolveString(-387840065)), new Vector2(this.GetEntriesPosition().X + 500, showHudEntry.Position.Y), new Vector2(0.7f), Color.Gray);
        this.showFpsText = new XNTextE((SettingsStorage.Settings.ShowFrameRate ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088)), new Vector2(this.GetEntriesPosition().X + 500, showFpsEntry.Position.Y), new Vector2(0.7f), Color.Gray);
        // Difficulty 0, and any value other than 1 or 2, shows the first label. HandleInput and
        // OnDifficultyActivated repeat the same three-way choice.
        var difficultyLabel = StringResolver.ResolveString(-387840123);
        if (SettingsStorage.Settings.Difficulty == 1)
            difficultyLabel = StringResolver.ResolveString(-387840106);
        else if (SettingsStorage.Settings.Difficulty == 2)
            difficultyLabel = StringResolver.ResolveString(-387840029);
        this.difficultyText = new XNTextE(difficultyLabel, new Vector2(this.GetEntriesPosition().X + 500, difficultyEntry.Position.Y), new Vector2(0.7f), Color.Gray);
        this.showTipsText = new XNTextE((SettingsStorage.Settings.ShowTips ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088)), new Vector2(this.GetEntriesPosition().X + 500, showTipsEntry.Position.Y), new Vector2(0.7f), Color.Gray);
        this.resolutionLockText = new XNTextE((SettingsStorage.Settings.ResolutionLocked ? StringResolver.ResolveString(-387840055) : StringResolver.ResolveString(-387840004)), new Vector2(this.GetEntriesPosition().X + 500, resolutionLockEntry.Position.Y), new Vector2(0.7f), Color.Gray);
        // Built even while locked, so ResetToDefaults and Draw can always write to it. Draw shows
        // it only when unlocked.
        this.resolutionText = new XNTextE(SettingsStorage.Settings.Resolution.X.ToString() + StringResolver.ResolveString(-387840034) + SettingsStorage.Settings.Resolution.Y.ToString(), new Vector2(this.GetEntriesPosition().X + 500, resolutionEntry.Position.Y), new Vector2(0.7f), Color.Gray);

        // Empty until an entry's Focus handler fills it. It is centred horizontally, 100 below the
        // lock entry.
        this.descriptionText = new XNTextE(string.Empty, new Vector2(ScreenManager.Viewport.Width / 2, resolutionLockEntry.Position.Y + 100), new Vector2(0.6f), Color.White);
        // The hint labels take gamepad or keyboard wording from the preferred input type at build
        // time. Their bounding rectangles are also the tap targets checked in HandleInput.
        this.defaultsHintText = new XNTextE((XNInput.PreferredInputType == InputType.GamePad ? StringResolver.ResolveString(-387811272) : StringResolver.ResolveString(-387840044)), new Vector2(ScreenManager.SafeArea.Right - 550, ScreenManager.SafeArea.Bottom - 70), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
        this.backHintText = new XNTextE((XNInput.PreferredInputType == InputType.GamePad ? StringResolver.ResolveString(-387811309) : StringResolver.ResolveString(-387811313)), new Vector2(ScreenManager.SafeArea.Right - 250, ScreenManager.SafeArea.Bottom - 70), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
    }

    public override void HandleInput()
    {
        var index = PlayerIndex.One;

        base.HandleInput();

        // Left and right give ±0.1. That is the volume step as it stands, and it is scaled by 10
        // to a step of one for difficulty and resolution. For on/off entries, either direction
        // just toggles.
        var change = 0f;

        if (XNInput.IsMenuLeft(this.ControllingPlayer))
            change = -0.1f;
        else if (XNInput.IsMenuRight(this.ControllingPlayer))
            change = 0.1f;

        if (change != 0)
        {
            // Cases follow the AddEntry order. Case 9 can be selected only while the resolution
            // entry is present.
            switch (this.GetSelectedIndex())
            {
                case 0:
                    // Left and right clamp to 0..1, while activation wraps: a right step at 1.0
                    // stays at 1.0.
                    SettingsStorage.Settings.MusicVolume = MathHelper.Clamp(SettingsStorage.Settings.MusicVolume + change, 0, 1);
                    this.musicVolumeText.Text = Convert.ToInt32(SettingsStorage.Settings.MusicVolume * 10).ToString();
                    break;
                case 1:
                    SettingsStorage.Settings.SfxVolume = MathHelper.Clamp(SettingsStorage.Settings.SfxVolume + change, 0, 1);
                    this.sfxVolumeText.Text = Convert.ToInt32(SettingsStorage.Settings.SfxVolume * 10).ToString();
                    break;
                case 2:
                    SettingsStorage.Settings.GamepadVibration = !SettingsStorage.Settings.GamepadVibration;
                    // The new flag is pushed to XNInput at once and a 100 ms pulse at strength 1.0
                    // is requested, the same as on activation.
                    XNInput.Vibration = SettingsStorage.Settings.GamepadVibration;
                    XNInput.Vibrate(this.ControllingPlayer, TimeSpan.FromMilliseconds(100), 1.0f);
                    this.vibrationText.Text = (SettingsStorage.Settings.GamepadVibration ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
                    break;
                case 3:
                    SettingsStorage.Settings.FullScreen = !SettingsStorage.Settings.FullScreen;
                    this.fullscreenText.Text = (SettingsStorage.Settings.FullScreen ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
                    break;
                case 4:
                    SettingsStorage.Settings.ShowHud = !SettingsStorage.Settings.ShowHud;
                    this.showHudText.Text = (SettingsStorage.Settings.ShowHud ? StringResolver.ResolveString(-387840117) : StringResolver.ResolveString(-387840065));
                    break;
                case 5:
                    SettingsStorage.Settings.ShowFrameRate = !SettingsStorage.Settings.ShowFrameRate;
                    this.showFpsText.Text = (SettingsStorage.Settings.ShowFrameRate ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
                    break;
                case 6:
                    // The scaled step is ±1 and the clamp stops at the ends: 2 plus 1 stays 2, and
                    // 0 minus 1 stays 0.
                    SettingsStorage.Settings.Difficulty = (int)MathHelper.Clamp(SettingsStorage.Settings.Difficulty + (change * 10), 0, 2);
                    var label = StringResolver.ResolveString(-387840123);
                    if (SettingsStorage.Settings.Difficulty == 1)
                        label = StringResolver.ResolveString(-387840106);
                    else if (SettingsStorage.Settings.Difficulty == 2)
                        label = StringResolver.ResolveString(-387840029);
                    this.difficultyText.Text = label;
                    break;
                case 7:
                    SettingsStorage.Settings.ShowTips = !SettingsStorage.Settings.ShowTips;
                    this.showTipsText.Text = (SettingsStorage.Settings.ShowTips ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
                    break;
                case 8:
                    SettingsStorage.Settings.ResolutionLocked = !SettingsStorage.Settings.ResolutionLocked;
                    this.resolutionLockText.Text = (SettingsStorage.Settings.ResolutionLocked ? StringResolver.ResolveString(-387840055) : StringResolver.ResolveString(-387840004));
                    // Rebuilt as on activation, to add or drop the resolution entry.
                    ScreenManager.AddScreen(new SettingsScreen(), this.ControllingPlayer);
                    ScreenManager.RemoveScreen(this);
                    break;
                case 9:
                    // Steps by ±1 and wraps: right from 4 (1920x1080) goes to 0 (640x360), and
                    // left from 0 goes to 4.
                    this.resolutionIndex += (int)(change * 10f);
                    if (this.resolutionIndex == 5)
                        this.resolutionIndex = 0;
                    else if (this.resolutionIndex == -1)
                        this.resolutionIndex = 4;

                    SettingsStorage.Settings.Resolution = this.resolutions[this.resolutionIndex];
                    this.resolutionText.Text = this.resolutions[this.resolutionIndex].X.ToString() + StringResolver.ResolveString(-387840034) + this.resolutions[this.resolutionIndex].Y.ToString();
                    break;
            }
        }

        // This check runs after the left and right handling, independently of it, so a step and a
        // reset can both happen in the same call.
        if (XNInput.IsNewButtonPress(Buttons.X, this.ControllingPlayer, out index) || XNInput.IsNewKeyPress(Keys.F1, this.ControllingPlayer, out index))
            this.ResetToDefaults();

        // Under touch input, a left mouse press is treated as a tap on the hint labels: back
        // cancels the menu and defaults resets. A tap inside both rectangles counts as back.
        if (XNInput.PreferredInputType == InputType.Touch)
        {
            if (XNInput.IsNewMouseButtonPress(MouseButton.Left))
            {
                var touch = XNInput.GetMousePosition();

                if (XNMath.PointInRectangle(touch, this.backHintText.BoundingRectangle))
                    this.CancelMenu();
                else if (XNMath.PointInRectangle(touch, this.defaultsHintText.BoundingRectangle))
                    this.ResetToDefaults();
            }
        }
    }

    /// <summary>
    /// Restores every value except ResolutionLocked, so the entry list is unchanged and no rebuild
    /// is needed. The labels are rewritten straight from the new values. resolutionIndex is set by
    /// hand to 2 because 1280x720 is at that slot of the table.
    /// </summary>
    private void ResetToDefaults()
    {
        SettingsStorage.Settings.MusicVolume = 0.5f;
        SettingsStorage.Settings.SfxVolume = 0.6f;

        SettingsStorage.Settings.GamepadVibration = true;
        SettingsStorage.Settings.FullScreen = false;

        SettingsStorage.Settings.ShowHud = true;
        SettingsStorage.Settings.ShowFrameRate = false;

        SettingsStorage.Settings.Difficulty = 0;
        SettingsStorage.Settings.ShowTips = false;

        SettingsStorage.Settings.Resolution = new Microsoft.Xna.Framework.Point(1280, 720);

        this.resolutionIndex = 2;

        this.musicVolumeText.Text = Convert.ToInt32(SettingsStorage.Settings.MusicVolume * 10).ToString();
        this.sfxVolumeText.Text = Convert.ToInt32(SettingsStorage.Settings.SfxVolume * 10).ToString();
        this.vibrationText.Text = (SettingsStorage.Settings.GamepadVibration ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
        this.fullscreenText.Text = (SettingsStorage.Settings.FullScreen ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
        this.showHudText.Text = (SettingsStorage.Settings.ShowHud ? StringResolver.ResolveString(-387840117) : StringResolver.ResolveString(-387840065));
        this.showFpsText.Text = (SettingsStorage.Settings.ShowFrameRate ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
        // Difficulty was just set to 0, so its label is the level-0 text without the three-way
        // check.
        this.difficultyText.Text = StringResolver.ResolveString(-387840123);
        this.showTipsText.Text = (SettingsStorage.Settings.ShowTips ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
        this.resolutionText.Text = this.resolutions[this.resolutionIndex].X.ToString() + StringResolver.ResolveString(-387840034) + this.resolutions[this.resolutionIndex].Y.ToString();
    }

    /// <summary>
    /// Saving on unload persists every change however the menu closes, including via CancelMenu.
    /// Full screen and resolution take effect then too, not at every step through the values.
    /// </summary>
    public override void UnloadContent()
    {
        base.UnloadContent();

        SettingsStorage.Save();
        SettingsStorage.Apply();
    }

    /// <summary>
    /// Activation cycles upward by 0.1 and wraps to 0 instead of clamping: from 1.0 the sum 1.1 is
    /// past 1.05 and becomes 0. The 1.05 limit still keeps a sum that float drift puts just above
    /// 1.0 as the top step.
    /// </summary>
    protected void OnMusicVolumeActivated(object o, PlayerIndexEventArgs v)
    {
        var musicVolume = SettingsStorage.Settings.MusicVolume + 0.1f;
        SettingsStorage.Settings.MusicVolume = musicVolume < 1.05f ? musicVolume : 0;

        this.musicVolumeText.Text = Convert.ToInt32(SettingsStorage.Settings.MusicVolume * 10).ToString();
    }

    /// <summary>
    /// Same cycle as music volume: the default 0.6 steps to 0.7, 0.8 and so on, wrapping from 1.0
    /// to 0.
    /// </summary>
    protected void OnSfxVolumeActivated(object o, PlayerIndexEventArgs v)
    {
        var sfxVolume = SettingsStorage.Settings.SfxVolume + 0.1f;
        SettingsStorage.Settings.SfxVolume = sfxVolume < 1.05f ? sfxVolume : 0;

        this.sfxVolumeText.Text = Convert.ToInt32(SettingsStorage.Settings.SfxVolume * 10).ToString();
    }

    protected void OnVibrationActivated(object o, PlayerIndexEventArgs v)
    {
        SettingsStorage.Settings.GamepadVibration = !SettingsStorage.Settings.GamepadVibration;
        XNInput.Vibration = SettingsStorage.Settings.GamepadVibration;
        XNInput.Vibrate(this.ControllingPlayer, TimeSpan.FromMilliseconds(100), 1.0f);
        this.vibrationText.Text = (SettingsStorage.Settings.GamepadVibration ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
    }

    protected void OnFullscreenActivated(object o, PlayerIndexEventArgs v)
    {
        SettingsStorage.Settings.FullScreen = !SettingsStorage.Settings.FullScreen;
        this.fullscreenText.Text = (SettingsStorage.Settings.FullScreen ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
    }

    protected void OnShowHudActivated(object o, PlayerIndexEventArgs v)
    {
        SettingsStorage.Settings.ShowHud = !SettingsStorage.Settings.ShowHud;
        this.showHudText.Text = (SettingsStorage.Settings.ShowHud ? StringResolver.ResolveString(-387840117) : StringResolver.ResolveString(-387840065));
    }

    protected void OnShowFpsActivated(object o, PlayerIndexEventArgs v)
    {
        SettingsStorage.Settings.ShowFrameRate = !SettingsStorage.Settings.ShowFrameRate;
        this.showFpsText.Text = (SettingsStorage.Settings.ShowFrameRate ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
    }

    /// <summary>
    /// Cycles 0, 1, 2, 0, whereas left and right stop at the ends.
    /// </summary>
    protected void OnDifficultyActivated(object o, PlayerIndexEventArgs v)
    {
        var difficulty = SettingsStorage.Settings.Difficulty + 1;
        SettingsStorage.Settings.Difficulty = difficulty < 3 ? difficulty : 0;

        var label = StringResolver.ResolveString(-387840123);
        if (SettingsStorage.Settings.Difficulty == 1)
            label = StringResolver.ResolveString(-387840106);
        else if (SettingsStorage.Settings.Difficulty == 2)
            label = StringResolver.ResolveString(-387840029);
        this.difficultyText.Text = label;
    }

    protected void OnShowTipsActivated(object o, PlayerIndexEventArgs v)
    {
        SettingsStorage.Settings.ShowTips = !SettingsStorage.Settings.ShowTips;
        this.showTipsText.Text = (SettingsStorage.Settings.ShowTips ? StringResolver.ResolveString(-387840090) : StringResolver.ResolveString(-387840088));
    }

    /// <summary>
    /// The new instance reads the flipped flag in its Initialise, so it includes or omits the
    /// resolution entry. It is added before this screen is removed.
    /// </summary>
    protected void OnResolutionLockActivated(object o, PlayerIndexEventArgs v)
    {
        SettingsStorage.Settings.ResolutionLocked = !SettingsStorage.Settings.ResolutionLocked;
        this.resolutionLockText.Text = (SettingsStorage.Settings.ResolutionLocked ? StringResolver.ResolveString(-387840055) : StringResolver.ResolveString(-387840004));

        ScreenManager.AddScreen(new SettingsScreen(), this.ControllingPlayer);
        ScreenManager.RemoveScreen(this);
    }

    /// <summary>
    /// Steps forward only, wrapping 4 to 0: 1920x1080 goes to 640x360.
    /// </summary>
    protected void OnResolutionCycleActivated(object o, PlayerIndexEventArgs v)
    {
        ++this.resolutionIndex;
        if (this.resolutionIndex == 5)
            this.resolutionIndex = 0;

        SettingsStorage.Settings.Resolution = this.resolutions[this.resolutionIndex];
        this.resolutionText.Text = this.resolutions[this.resolutionIndex].X.ToString() + StringResolver.ResolveString(-387840034) + this.resolutions[this.resolutionIndex].Y.ToString();
    }

    /// <summary>
    /// Each Focus handler replaces the single description line with the text for its entry. The
    /// line keeps its last text until another entry takes focus.
    /// </summary>
    protected void OnMusicVolumeHovered(object o, PlayerIndexEventArgs v)
    {
        this.descriptionText.Text = StringResolver.ResolveString(-387811231);
    }

    protected void OnSfxVolumeHovered(object o, PlayerIndexEventArgs v)
    {
        this.descriptionText.Text = StringResolver.ResolveString(-387811252);
    }

    protected void OnVibrationHovered(object o, PlayerIndexEventArgs v)
    {
        this.descriptionText.Text = StringResolver.ResolveString(-387811166);
    }

    protected void OnFullscreenHovered(object o, PlayerIndexEventArgs v)
    {
        this.descriptionText.Text = StringResolver.ResolveString(-387811176);
    }

    protected void OnShowHudHovered(object o, PlayerIndexEventArgs v)
    {
        this.descriptionText.Text = StringResolver.ResolveString(-387811084);
    }

    protected void OnShowFpsHovered(object o, PlayerIndexEventArgs v)
    {
        this.descriptionText.Text = StringResolver.ResolveString(-387811053);
    }

    protected void OnDifficultyHovered(object o, PlayerIndexEventArgs v)
    {
        this.descriptionText.Text = StringResolver.ResolveString(-387811007);
    }

    protected void OnShowTipsHovered(object o, PlayerIndexEventArgs v)
    {
        this.descriptionText.Text = StringResolver.ResolveString(-387810895);
    }

    protected void OnResolutionLockHovered(object o, PlayerIndexEventArgs v)
    {
        this.descriptionText.Text = StringResolver.ResolveString(-387810840);
    }

    protected void OnResolutionCycleHovered(object o, PlayerIndexEventArgs v)
    {
        this.descriptionText.Text = StringResolver.ResolveString(-387810850);
    }

    /// <summary>
    /// Value labels are recoloured every frame: gold for the selected index, gray for the rest. The
    /// resolution label is drawn only when unlocked, matching whether Initialise added its entry.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
        base.Draw(gameTime);

        var spriteBatch = ScreenManager.SpriteBatch;

        // Uses ScreenManager.ScaleMatrix, so the label positions set in Initialise are scaled with
        // the layout, and point sampling.
        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);

        this.musicVolumeText.Colour = (this.GetSelectedIndex() == 0 ? Color.Gold : Color.Gray);
        this.sfxVolumeText.Colour = (this.GetSelectedIndex() == 1 ? Color.Gold : Color.Gray);
        this.vibrationText.Colour = (this.GetSelectedIndex() == 2 ? Color.Gold : Color.Gray);
        this.fullscreenText.Colour = (this.GetSelectedIndex() == 3 ? Color.Gold : Color.Gray);
        this.showHudText.Colour = (this.GetSelectedIndex() == 4 ? Color.Gold : Color.Gray);
        this.showFpsText.Colour = (this.GetSelectedIndex() == 5 ? Color.Gold : Color.Gray);
        this.difficultyText.Colour = (this.GetSelectedIndex() == 6 ? Color.Gold : Color.Gray);
        this.showTipsText.Colour = (this.GetSelectedIndex() == 7 ? Color.Gold : Color.Gray);
        this.resolutionLockText.Colour = (this.GetSelectedIndex() == 8 ? Color.Gold : Color.Gray);
        this.resolutionText.Colour = (this.GetSelectedIndex() == 9 ? Color.Gold : Color.Gray);

        this.musicVolumeText.Draw(spriteBatch);
        this.sfxVolumeText.Draw(spriteBatch);
        this.vibrationText.Draw(spriteBatch);
        this.fullscreenText.Draw(spriteBatch);
        this.showHudText.Draw(spriteBatch);
        this.showFpsText.Draw(spriteBatch);
        this.difficultyText.Draw(spriteBatch);
        this.showTipsText.Draw(spriteBatch);
        this.resolutionLockText.Draw(spriteBatch);
        if (!SettingsStorage.Settings.ResolutionLocked)
            this.resolutionText.Draw(spriteBatch);
        this.descriptionText.Draw(spriteBatch);
        this.defaultsHintText.Draw(spriteBatch);
        this.backHintText.Draw(spriteBatch);

        spriteBatch.End();
    }
}
