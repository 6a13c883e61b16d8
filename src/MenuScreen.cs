using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Base class for screens that contain a menu of options. The user can
/// move up and down to select an entry, or cancel to exit the screen.
/// </summary>
internal abstract class MenuScreen : XNScreen
{
    #region Fields

    /// <summary>
    /// Index into menuEntries. It wraps at both ends and is only meaningful while the list is
    /// non-empty.
    /// </summary>
    int selectedEntry = 0;
    SoundEffect entrySelection;
    SoundEffect entrySelect;
    SoundEffect screenExit;
    string menuTitle;
    List<MenuEntry> menuEntries = new List<MenuEntry>();
    Vector2 titlePosition = new Vector2(1050, 80);
    Vector2 entriesPosition = new Vector2(1050, 150);

    #endregion

    #region Properties

    /// <summary>
    /// When positive, replaces each entry's own width in the mouse hit test, so short labels share
    /// one clickable width.
    /// </summary>
    int hoverWidth = 0;


    #endregion
    #region Initialization


    /// <summary>
    /// Constructor.
    /// </summary>
    public MenuScreen(string menuTitle)
    {
        this.menuTitle = menuTitle;

        // Zero transition times make the screen appear and leave at once.
        TransitionOnTime = TimeSpan.FromSeconds(0);
        TransitionOffTime = TimeSpan.FromSeconds(0);
    }


    /// <summary>
    /// Returns the list of menu entries, so derived classes can add
    /// or change the menu contents.
    /// </summary>
    protected IList<MenuEntry> GetEntries()
    {
        return menuEntries;
    }

    public override void LoadContent()
    {
        ContentManager content = ScreenManager.Game.Content;

        entrySelection = content.Load<SoundEffect>("Sound/menu/menu_selection");
        entrySelect = content.Load<SoundEffect>("Sound/menu/menu_select");
        screenExit = content.Load<SoundEffect>("Sound/menu/menu_cancel");

        base.LoadContent();
    }

    #endregion
    #region Handle Input


    /// <summary>
    /// Responds to user input, changing the selected entry and accepting
    /// or cancelling the menu.
    /// </summary>
    public override void HandleInput()
    {
        PlayerIndex playerIndex;
        // Input is ignored while the screen is transitioning or covered.
        if (ScreenState != XNScreenState.Active) return;
        if (menuEntries.Count > 0)
        {
            // With a single entry, up and down do nothing and play no sound.
            if (menuEntries.Count > 1)
            {
                // Move to the previous menu entry?
                if (XNInput.IsMenuUp(ControllingPlayer))
                {
                    selectedEntry--;

                    if (selectedEntry < 0)
                        selectedEntry = menuEntries.Count - 1;

                    HighlightEntry(selectedEntry);

                    // Moving up plays the selection sound slightly higher in pitch and moving down
                    // slightly lower, using the same clip.
                    XNSound.Play(entrySelection, .4f, .1f, 0f);
                }

                // Move to the next menu entry?
                if (XNInput.IsMenuDown(ControllingPlayer))
                {
                    selectedEntry++;

                    if (selectedEntry >= menuEntries.Count)
                        selectedEntry = 0;

                    HighlightEntry(selectedEntry);

                    XNSound.Play(entrySelection, .4f, -.1f, 0f);
                }
            }

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the input helper returns to
            // us which player actually provided the input. We pass that through to
            // ActivateEntry, so it can tell which player triggered it.

            if (XNInput.IsMenuSelect(ControllingPlayer, out playerIndex))
                ActivateEntry(selectedEntry, playerIndex);
        }
        // Cancel is checked even when the menu has no entries, so an empty menu can still be left.
        if (XNInput.IsMenuCancel(ControllingPlayer, out playerIndex))
            CancelMenu();

        if (XNInput.PreferredInputType == InputType.KeyboardAndMouse)
        {
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry entry = menuEntries[i];

                // Every entry is tested each frame, so hovering alone moves the selection. A click
                // only counts over an entry.
                Vector2 mousePos = XNInput.GetMousePosition();
                RectangleF boundingRectangle = entry.BoundingRectangle;
                boundingRectangle = new RectangleF(boundingRectangle.X, boundingRectangle.Y, (hoverWidth > 0) ? hoverWidth : boundingRectangle.Width, boundingRectangle.Height);
                if (XNMath.PointInRectangle(mousePos, boundingRectangle))
                {
                    if (selectedEntry != i)
                    {
                        selectedEntry = i;
                        HighlightEntry(selectedEntry);
                    }

                    if (XNInput.IsNewMouseButtonPress(MouseButton.Left))
                        ActivateEntry(selectedEntry, playerIndex);
                }
            }
        }
    }


    /// <summary>
    /// Adds an entry below the last one, starting at the entries position.
    /// </summary>
    protected void AddEntry(MenuEntry entry)
    {
        // Position is fixed when the entry is added. Changing entriesPosition later does not move
        // entries already in the list.
        if (menuEntries.Count == 0)
        {
            entry.Position = entriesPosition;
        }
        else
        {
            MenuEntry previous = menuEntries[menuEntries.Count - 1];
            // Each entry sits 1.3 times the previous entry's height below it. For example, at Y
            // 150 with height 40, the next one goes at Y 202.
            entry.Position = new Vector2(entriesPosition.X, previous.Position.Y + previous.GetHeight() * 1.3f);
        }
        menuEntries.Add(entry);
    }

    /// <summary>
    /// Handler for when the user has highlighted a menu entry.
    /// </summary>
    protected virtual void HighlightEntry(int entryIndex)
    {
        if (menuEntries.Count > 0)
            menuEntries[selectedEntry].OnHighlight();
    }

    /// <summary>
    /// Handler for when the user has chosen a menu entry.
    /// </summary>
    protected virtual void ActivateEntry(int entryIndex, PlayerIndex playerIndex)
    {
        XNSound.Play(entrySelect, .4f, 0f, 0f);
        if (menuEntries.Count > 0)
            menuEntries[selectedEntry].OnSelectEntry(playerIndex);
    }
    /// <summary>
    /// Handler for when the user has cancelled the menu.
    /// </summary>
    protected virtual void CancelMenu()
    {
        XNSound.Play(screenExit, .4f, 0f, 0f);

        ExitScreen();
    }


    /// <summary>
    /// Helper overload makes it easy to use CancelMenu as a MenuEntry event handler.
    /// </summary>
    protected void OnBackPressed(object sender, PlayerIndexEventArgs e)
    {
        CancelMenu();
    }

    #endregion
    #region Update and Draw

    /// <summary>
    /// Updates the menu.
    /// </summary>
    public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                   bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        // Update each nested MenuEntry object.
        for (int i = 0; i < menuEntries.Count; i++)
        {
            // No entry counts as selected while the screen is inactive, so nothing is highlighted
            // during transitions or when covered.
            bool isSelected = IsActive && (i == selectedEntry);

            menuEntries[i].Update(this, isSelected, gameTime);
        }
    }

    /// <summary>
    /// Draws the menu.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
        // Draw each menu entry in turn.
        SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
        SpriteFont font = ScreenManager.Fonts[StringResolver.ResolveString(-387836866)];

        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
            SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null,
            ScreenManager.ScaleMatrix);

        for (int i = 0; i < menuEntries.Count; i++)
        {
            MenuEntry entry = menuEntries[i];

            bool isSelected = IsActive && (i == selectedEntry);
            // A lone entry keeps whatever colour it already has. Grey and white are only applied
            // to tell several entries apart.
            if (menuEntries.Count > 1)
            {
                if (isSelected)
                {
                    entry.Colour = Color.White;
                }
                else
                {
                    entry.Colour = Color.Gray;
                }
            }

            entry.Draw(isSelected, gameTime);
        }
        // Half the measured size is used as the origin, so titlePosition is the centre of the
        // title text.
        Vector2 titleOrigin = font.MeasureString(menuTitle) / 2;
        // All four channels follow TransitionAlpha, so the title fades with the screen.
        Color titleColor = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha, TransitionAlpha);
        float titleScale = 1.0f;

        Vector2 titlePosition = this.titlePosition;

        spriteBatch.DrawString(font, menuTitle, titlePosition, titleColor, 0,
                               titleOrigin, titleScale, SpriteEffects.None, 0);
        spriteBatch.End();
    }

    public Vector2 GetTitlePosition()
    {
        return titlePosition;
    }
    public void SetTitlePosition(Vector2 pos)
    {
        titlePosition = pos;
    }
    public Vector2 GetEntriesPosition()
    {
        return entriesPosition;
    }
    public void SetEntriesPosition(Vector2 pos)
    {
        entriesPosition = pos;
    }
    public int GetEntryWidth()
    {
        return hoverWidth;
    }
    public void SetEntryWidth(int width)
    {
        hoverWidth = width;
    }
    public int GetSelectedIndex()
    {
        return selectedEntry;
    }
    #endregion
}
