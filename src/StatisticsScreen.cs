/*
 * A stats popup that lays out the player's lifetime statistics as rows of label and value texts,
 * with a rank reset offered behind a confirmation. Initialise reads every value once from
 * SteamManager.Manager and fixes each text's position. LoadContent then anchors its sprites to
 * those texts, so it relies on Initialise having run first. HandleInput routes a key, button or
 * click to either the reset request or ExitScreen. Draw renders the texts and sprites in one
 * immediate-mode batch, hiding parts of the screen by rank.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

/// <summary>
/// Marked as a popup, and both transition times are zero, so it appears and closes at once.
/// </summary>
sealed class StatisticsScreen : XNScreen {
	public StatisticsScreen() {
		IsPopup = true;
		TransitionOnTime = TimeSpan.Zero;
		TransitionOffTime = TimeSpan.Zero;
	}

	/// <summary>
	/// Holds 46 slots, all filled by index in Initialise; Draw loops over every one, so a slot left
	/// null would throw there. Draw also reads slots 1, 14 and 42 to place the divider line.
	/// </summary>
	XNTextE[] _texts;

	/// <summary>
	/// Made in LoadContent; _line is one sprite that Draw repositions and draws three times.
	/// </summary>
	XNSprite _tokens;
	XNSprite _map;
	XNSprite _line;
	XNSprite _info;

	/// <summary>
	/// Token count in the top right; LoadContent also places _tokens and _map from its bounds.
	/// </summary>
	XNTextE _tokenText;

	/// <summary>
	/// Drawn only when rank is above zero; its BoundingRectangle also serves as the click target
	/// for a reset.
	/// </summary>
	XNTextE _resetText;
	/// <summary>
	/// Exit prompt at the bottom right, also used as a mouse click target in HandleInput.
	/// </summary>
	XNTextE _exit;

	/// <summary>
	/// Most texts start at the previous text's BoundingRectangle.Right plus a gap, so each x
	/// depends on the width of the text before it. For example, if _texts[1] ends at x 300,
	/// _texts[2] starts at 320. Rows restart at safeArea.Left + 100, a fixed distance below the row
	/// above. Because of this chaining, the slots must be built in index order.
	/// </summary>
	public override void Initialise() {
		_texts = new XNTextE[46];

		Rectangle safeArea = ScreenManager.SafeArea;

		_texts[0] = new XNTextE(StringResolver.ResolveString(-387841679), new Vector2(safeArea.Center.X, safeArea.Top + 70), new Vector2(1.5f), Color.White, XNTextAlignment.Center);
		_texts[1] = new XNTextE(StringResolver.ResolveString(-387816688), new Vector2(safeArea.Left + 100, safeArea.Center.Y - 200), new Vector2(1f), Color.Gold, XNTextAlignment.Left);
		_texts[2] = new XNTextE(SteamManager.Manager.GetRankName(), new Vector2(_texts[1].BoundingRectangle.Right + 20, _texts[1].Position.Y), new Vector2(1f), Color.White, XNTextAlignment.Left);

		// Yellow is kept for any difficulty not listed in the switch; Hard, Insane and Master each
		// get their own colour.
		Color diffColor = Color.Yellow;
		Difficulty diff = SteamManager.Manager.GetDifficulty();
		switch (diff) {
			case Difficulty.Hard: diffColor = Color.Orange; break;
			case Difficulty.Insane: diffColor = Color.Red; break;
			case Difficulty.Master: diffColor = Color.Purple; break;
		}
		// Shows the enum member name from ToString, 40 px after the rank name and smaller, at
		// scale 0.7.
		_texts[3] = new XNTextE(SteamManager.Manager.GetDifficulty().ToString(), new Vector2(_texts[2].BoundingRectangle.Right + 40, _texts[2].Position.Y), new Vector2(0.7f), diffColor, XNTextAlignment.Left);

		// Each row alternates a gray label at scale 0.6 with a white value at scale 0.8. A stat of
		// zero or less is shown as a fixed resolved string instead of a number. Larger values use
		// a resolved format string with the invariant culture, so the digits do not change with
		// the machine's locale.
		_texts[4] = new XNTextE(StringResolver.ResolveString(-387816596), new Vector2(safeArea.Left + 100, _texts[1].Position.Y + 50), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[5] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_TIMESESCAPED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_TIMESESCAPED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[4].BoundingRectangle.Right + 20, _texts[4].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);

		_texts[6] = new XNTextE(StringResolver.ResolveString(-387816585), new Vector2(_texts[5].BoundingRectangle.Right + 20, _texts[5].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[7] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_TIMESPLAYED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_TIMESPLAYED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[6].BoundingRectangle.Right + 20, _texts[6].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[8] = new XNTextE(StringResolver.ResolveString(-387816636), new Vector2(_texts[7].BoundingRectangle.Right + 20, _texts[7].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);

		// All texts in a row share one y, so taking _texts[8]'s y gives the row above; this row
		// sits 40 px lower.
		_texts[9] = new XNTextE(StringResolver.ResolveString(-387816617), new Vector2(safeArea.Left + 100, _texts[8].Position.Y + 40), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[10] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_TIMESDIED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_TIMESDIED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[9].BoundingRectangle.Right + 20, _texts[9].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);

		_texts[11] = new XNTextE(StringResolver.ResolveString(-387816517), new Vector2(_texts[10].BoundingRectangle.Right + 20, _texts[10].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[12] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_HEARTSLOST) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_HEARTSLOST).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[11].BoundingRectangle.Right + 20, _texts[11].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[13] = new XNTextE(StringResolver.ResolveString(-387816564), new Vector2(_texts[12].BoundingRectangle.Right + 20, _texts[12].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);

		// Section heading in SteelBlue, 70 px below the previous row; its value is placed 35 px
		// after it instead of 20.
		_texts[14] = new XNTextE(StringResolver.ResolveString(-387816551), new Vector2(safeArea.Left + 100, _texts[13].Position.Y + 70), new Vector2(0.8f), Color.SteelBlue, XNTextAlignment.Left);
		_texts[15] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_ENEMIESDEFEATED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_ENEMIESDEFEATED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[14].BoundingRectangle.Right + 35, _texts[14].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);

		_texts[16] = new XNTextE(StringResolver.ResolveString(-387816472), new Vector2(_texts[15].BoundingRectangle.Right + 20, _texts[15].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[17] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_BOSSESDEFEATED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_BOSSESDEFEATED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[16].BoundingRectangle.Right + 20, _texts[16].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);

		_texts[18] = new XNTextE(StringResolver.ResolveString(-387816454), new Vector2(_texts[17].BoundingRectangle.Right + 20, _texts[17].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[19] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_DMDEFEATED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_DMDEFEATED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[18].BoundingRectangle.Right + 20, _texts[18].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[20] = new XNTextE(StringResolver.ResolveString(-387816457), new Vector2(_texts[19].BoundingRectangle.Right + 20, _texts[19].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);


		_texts[21] = new XNTextE(StringResolver.ResolveString(-387816487), new Vector2(safeArea.Left + 100, _texts[20].Position.Y + 70), new Vector2(0.8f), Color.SteelBlue, XNTextAlignment.Left);
		// X is copied from _texts[15] rather than taken from the heading's right edge. This makes
		// the first value in each later section line up with the enemies value column; _texts[31]
		// and _texts[38] do the same.
		_texts[22] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_TOKENSCOLLECTED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_TOKENSCOLLECTED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[15].Position.X, _texts[21].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[23] = new XNTextE(StringResolver.ResolveString(-387816407), new Vector2(_texts[22].BoundingRectangle.Right + 10, _texts[22].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[24] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_HEARTSCOLLECTED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_HEARTSCOLLECTED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[23].BoundingRectangle.Right + 20, _texts[23].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[25] = new XNTextE(StringResolver.ResolveString(-387816564), new Vector2(_texts[24].BoundingRectangle.Right + 10, _texts[24].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[26] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_ABILITIESCOLLECTED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_ABILITIESCOLLECTED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[25].BoundingRectangle.Right + 20, _texts[25].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);

		_texts[27] = new XNTextE(StringResolver.ResolveString(-387816390), new Vector2(_texts[26].BoundingRectangle.Right + 10, _texts[26].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		// Starts a second line in this section: same x as _texts[22], 35 px below the suffix on
		// the line above.
		_texts[28] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_TREASURECOLLECTED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_TREASURECOLLECTED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[22].Position.X, _texts[27].Position.Y + 35), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[29] = new XNTextE(StringResolver.ResolveString(-387816438), new Vector2(_texts[28].BoundingRectangle.Right + 10, _texts[28].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);


		_texts[30] = new XNTextE(StringResolver.ResolveString(-387816443), new Vector2(safeArea.Left + 100, _texts[29].Position.Y + 70), new Vector2(0.73f), Color.SteelBlue, XNTextAlignment.Left);
		_texts[31] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_CONTAINERSDESTROYED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_CONTAINERSDESTROYED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[15].Position.X, _texts[30].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[32] = new XNTextE(StringResolver.ResolveString(-387816427), new Vector2(_texts[31].BoundingRectangle.Right + 20, _texts[31].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[33] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_CHESTSDESTROYED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_CHESTSDESTROYED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[32].BoundingRectangle.Right + 20, _texts[32].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[34] = new XNTextE(StringResolver.ResolveString(-387816326), new Vector2(_texts[33].BoundingRectangle.Right + 20, _texts[33].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[35] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_LIGHTSDESTROYED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_LIGHTSDESTROYED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[34].BoundingRectangle.Right + 20, _texts[34].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[36] = new XNTextE(StringResolver.ResolveString(-387816329), new Vector2(_texts[35].BoundingRectangle.Right + 20, _texts[35].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);

		_texts[37] = new XNTextE(StringResolver.ResolveString(-387816384), new Vector2(safeArea.Left + 100, _texts[36].Position.Y + 70), new Vector2(0.61f), Color.SteelBlue, XNTextAlignment.Left);
		_texts[38] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_CHESTSOPENED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_CHESTSOPENED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[15].Position.X, _texts[37].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[39] = new XNTextE(StringResolver.ResolveString(-387816326), new Vector2(_texts[38].BoundingRectangle.Right + 20, _texts[38].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[40] = new XNTextE(SteamManager.Manager.GetStat(PlayerStat.STAT_TELEPORTERSUSED) <= 0 ? StringResolver.ResolveString(-387836890) : SteamManager.Manager.GetStat(PlayerStat.STAT_TELEPORTERSUSED).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture), new Vector2(_texts[39].BoundingRectangle.Right + 20, _texts[39].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);
		_texts[41] = new XNTextE(StringResolver.ResolveString(-387816362), new Vector2(_texts[40].BoundingRectangle.Right + 20, _texts[40].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);

		// The stat is read as milliseconds. For example, 90,061,000 ms gives Days 1, Hours 1,
		// Minutes 1, and the leftover second is not shown.
		TimeSpan timePlayed = TimeSpan.FromMilliseconds(SteamManager.Manager.GetStat(PlayerStat.STAT_TIMEPLAYED));
		_texts[42] = new XNTextE(StringResolver.ResolveString(-387816284), new Vector2(safeArea.Left + 100, _texts[41].Position.Y + 75), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		// Days, Hours and Minutes are components, so Hours stays in 0–23. They are joined with the
		// same resolved separator and are not zero-padded, so 5 minutes prints as "5".
		_texts[43] = new XNTextE(timePlayed.Days + StringResolver.ResolveString(-387836899) + timePlayed.Hours + StringResolver.ResolveString(-387836899) + timePlayed.Minutes, new Vector2(_texts[42].BoundingRectangle.Right + 20, _texts[42].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);

		TimeSpan fastestEscape = TimeSpan.FromMilliseconds(SteamManager.Manager.GetStat(PlayerStat.STAT_FASTESTESCAPE));
		// Only the Hours and Minutes components are used. 5,400,000 ms (1 h 30 min) gives "1", the
		// separator, then "30". A run of 25 hours would show hours as 1, since Days is not
		// included. A stat of zero or less gives string.Empty.
		string fastestEscapeText = SteamManager.Manager.GetStat(PlayerStat.STAT_FASTESTESCAPE) > 0 ? fastestEscape.Hours + StringResolver.ResolveString(-387836899) + fastestEscape.Minutes : string.Empty;
		_texts[44] = new XNTextE(StringResolver.ResolveString(-387816315), new Vector2(_texts[43].BoundingRectangle.Right + 20, _texts[43].Position.Y), new Vector2(0.6f), Color.Gray, XNTextAlignment.Left);
		_texts[45] = new XNTextE(fastestEscapeText, new Vector2(_texts[44].BoundingRectangle.Right + 20, _texts[44].Position.Y), new Vector2(0.8f), Color.White, XNTextAlignment.Left);

		// Placed at the same height as the title, 150 px in from the right edge of the safe area.
		// The test is > 0 here rather than <= 0, but it gives the same result as the other values.
		_tokenText = new XNTextE((SteamManager.Manager.GetStat(PlayerStat.STAT_TOKENS) > 0) ? SteamManager.Manager.GetStat(PlayerStat.STAT_TOKENS).ToString(StringResolver.ResolveString(-387836907), System.Globalization.CultureInfo.InvariantCulture) : StringResolver.ResolveString(-387836890), new Vector2(safeArea.Right - 150, safeArea.Top + 70), Color.White, XNTextAlignment.Left);

		// The prompt is chosen once, from the input type at Initialise time, while HandleInput
		// checks the current type on every call. Its y matches the first stats row, _texts[4].
		_resetText = new XNTextE(XNInput.PreferredInputType == InputType.GamePad ? StringResolver.ResolveString(-387816208) : StringResolver.ResolveString(-387816209), new Vector2(safeArea.Right - 270, _texts[4].Position.Y), new Vector2(0.5f), Color.White, XNTextAlignment.Left);
		_resetText.ButtonScale = 0.5f;
		_exit = new XNTextE(XNInput.PreferredInputType == InputType.GamePad ? StringResolver.ResolveString(-387836551) : StringResolver.ResolveString(-387836568), new Vector2(safeArea.Right - 250, safeArea.Bottom - 70), new Vector2(0.7f), Color.White, XNTextAlignment.Left);

		base.Initialise();
	}

	/// <summary>
	/// Makes the four sprites Draw uses. Initialise has run by now, so they are placed by the texts:
	/// the token icon left of the token count with the map under it, and the info mark left of
	/// the reset prompt. Draw moves _line itself.
	/// </summary>
	public override void LoadContent() {
		ContentManager content = ScreenManager.Game.Content;
		// The sprite is vertically centred on the text using integer division. For a bounding box
		// with Y 60 and Height 25, y is 60 + 12 = 72.
		_tokens = new XNSprite(content.Load<Texture2D>("Sprites/UI/Statistics/Tokens"), new Vector2(_tokenText.Position.X - 30, _tokenText.BoundingRectangle.Y + _tokenText.BoundingRectangle.Height / 2));
		_map = new XNSprite(content.Load<Texture2D>("Sprites/UI/Statistics/Map"), new Vector2(ScreenManager.SafeArea.Right - 150, _tokenText.BoundingRectangle.Bottom + 50));
		_line = new XNSprite(content.Load<Texture2D>("Sprites/UI/Statistics/Line"));
		_info = new XNSprite(content.Load<Texture2D>("Sprites/UI/Statistics/Info"), new Vector2(_resetText.Position.X - 25, _resetText.BoundingRectangle.Y + _resetText.BoundingRectangle.Height / 2));
		base.LoadContent();
	}

	/// <summary>
	/// The checks are not chained with else, so every check that matches acts within the same call.
	/// </summary>
	public override void HandleInput() {
		PlayerIndex playerIndex;
		if (XNInput.PreferredInputType == InputType.GamePad) {
			// Y on a gamepad or F1 on a keyboard opens the reset confirmation. The same request is
			// also reachable by clicking _resetText below.
			if (XNInput.IsNewButtonPress(Buttons.Y, ControllingPlayer, out playerIndex))
				RequestReset();
		} else {
			if (XNInput.IsNewKeyPress(Keys.F1, ControllingPlayer, out playerIndex))
				RequestReset();
		}

		// Cancel closes the screen whatever the preferred input type.
		if (XNInput.IsMenuCancel(ControllingPlayer, out playerIndex)) {
			ExitScreen();
		}

		// Mouse clicks are handled only with the keyboard-and-mouse preference; other input types
		// stop here.
		if (XNInput.PreferredInputType != InputType.KeyboardAndMouse)
			return;

		if (XNInput.IsNewMouseButtonPress(MouseButton.Left)) {
			Vector2 mousePosition = XNInput.GetMousePosition();
			// The bounds tested are the ones fixed in Initialise, since these texts never move
			// afterwards.
			if (XNMath.PointInRectangle(mousePosition, _resetText.BoundingRectangle)) {
				RequestReset();
			}
			if (XNMath.PointInRectangle(mousePosition, _exit.BoundingRectangle)) {
				ExitScreen();
			}
		}
	}

	void RequestReset() {
		// The reset confirmation is only offered when the rank is above zero. Draw uses the same
		// test to hide _resetText, so at rank zero the key and the click do nothing.
		if (SteamManager.Manager.GetStat(PlayerStat.STAT_RANK) > 0) {
			string message = StringResolver.ResolveString(-387816149);
			ConfirmExitScreen messageBox = new ConfirmExitScreen(message);
			// Each request builds a new confirmation screen and hooks ResetConfirmed to its
			// Accepted event. That screen is added with ControllingPlayer, so the same player
			// answers it.
			messageBox.Accepted += ResetConfirmed;
			ScreenManager.AddScreen(messageBox, ControllingPlayer);
		}
	}

	/// <summary>
	/// Runs when the confirmation screen raises Accepted. The texts are fixed once Initialise has
	/// run, so this screen is closed and a new instance is added to show the updated values.
	/// </summary>
	void ResetConfirmed(object sender, PlayerIndexEventArgs e) {
		// The rank is demoted before the replacement screen is created, so the new Initialise
		// reads the lowered values.
		SteamManager.Manager.DemoteRank();
		SteamManager.Manager.statsDirty = true;
		ExitScreen();
		// The replacement is added with the same ControllingPlayer, so input stays with the same
		// player.
		ScreenManager.AddScreen(new StatisticsScreen(), ControllingPlayer);
	}

	/// <summary>
	/// base.Draw runs first, so its output sits beneath this screen's batch. Immediate sort mode
	/// draws in call order, so later calls here appear on top. ScaleMatrix applies to every
	/// position used in this batch.
	/// </summary>
	public override void Draw(GameTime gameTime) {
		base.Draw(gameTime);
		SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
		spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, ScreenManager.ScaleMatrix);

		// Draws all 46 texts in index order.
		foreach (XNTextE text in _texts) text.Draw(spriteBatch);

		// The one line sprite is moved and drawn three times, each time centred on the safe area.
		// The first is 20 px below the rank row, the second 30 px above the first section heading,
		// and the third 30 px above the time played row.
		_line.Position = new Vector2(ScreenManager.SafeArea.Center.X, _texts[1].Position.Y + 20);
		_line.Draw(spriteBatch);
		_line.Position = new Vector2(ScreenManager.SafeArea.Center.X, _texts[14].Position.Y - 30);
		_line.Draw(spriteBatch);
		_line.Position = new Vector2(ScreenManager.SafeArea.Center.X, _texts[42].Position.Y - 30);
		_line.Draw(spriteBatch);

		// The token icon and map are drawn only below rank 9; the token count and info mark are
		// always drawn.
		if (SteamManager.Manager.GetStat(PlayerStat.STAT_RANK) < 9) {
			_tokens.Draw(spriteBatch);
			_map.Draw(spriteBatch);
		}
		_tokenText.Draw(spriteBatch);
		_info.Draw(spriteBatch);
// Uses the same rank test as RequestReset, so the prompt is hidden exactly when a reset would do
// nothing.
if (SteamManager.Manager.GetStat(PlayerStat.STAT_RANK) > 0)
	_resetText.Draw(spriteBatch);
		_exit.Draw(spriteBatch);
		// Ends the batch begun above; the spriteBatch.Begin and End calls must stay paired.
		spriteBatch.End();
	}
}
