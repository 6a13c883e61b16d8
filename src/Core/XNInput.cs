using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Core
{
    /// <summary>
    /// The kind of controls the player uses, which decides prompts and whether the mouse is read.
    /// </summary>
    public enum InputType
    {
        GamePad,
        KeyboardAndMouse,
        Touch,
    }

    public enum MouseButton
    {
        Left,
    }

    /// <summary>
    /// Keyboard, gamepad and mouse state of this frame and the last one, for "newly pressed"
    /// checks. The screen manager updates it once at the start of each of its updates.
    /// </summary>
    public static class XNInput
    {
        private const int MaxInputs = 4;

        private static readonly KeyboardState[] lastKeyboardStates = new KeyboardState[MaxInputs];
        private static readonly GamePadState[] lastGamePadStates = new GamePadState[MaxInputs];
        private static MouseState lastMouseState;

        private static Matrix layoutToScreen = Matrix.Identity;
        private static Vector2 mousePosition;
        private static Vector2? mouseAnchor;
        private static Vector2 mouseMoved;

        private static readonly TimeSpan[] vibrationLeft = new TimeSpan[MaxInputs];
        private static bool vibration = true;

        private static bool sdlLookedUp;
        private static SdlGetKeyFromScancode sdlGetKeyFromScancode;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SdlGetKeyFromScancode(int scancode);

        /// <summary>
        /// Indexed by (int)PlayerIndex. There is one keyboard, so every slot holds its state.
        /// </summary>
        public static KeyboardState[] CurrentKeyboardStates { get; } = new KeyboardState[MaxInputs];

        /// <summary>
        /// Indexed by (int)PlayerIndex.
        /// </summary>
        public static GamePadState[] CurrentGamePadStates { get; } = new GamePadState[MaxInputs];

        public static MouseState CurrentMouseState { get; private set; }

        public static InputType PreferredInputType { get; set; } = InputType.KeyboardAndMouse;

        /// <summary>
        /// Rumble on or off; switching it off also stops any rumble under way.
        /// </summary>
        public static bool Vibration
        {
            get { return vibration; }
            set
            {
                vibration = value;
                if (!value)
                {
                    StopVibrate(null);
                }
            }
        }

        /// <summary>
        /// Reads the devices for this frame and runs down timed rumbles. layoutToScreen is the
        /// screen manager's ScaleMatrix, so mouse positions can be given in layout space.
        /// </summary>
        internal static void Update(GameTime gameTime, Matrix layoutToScreen)
        {
            KeyboardState keyboard = Keyboard.GetState();
            for (int i = 0; i < MaxInputs; i++)
            {
                lastKeyboardStates[i] = CurrentKeyboardStates[i];
                lastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = keyboard;
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }

            lastMouseState = CurrentMouseState;
            CurrentMouseState = Mouse.GetState();

            XNInput.layoutToScreen = layoutToScreen;
            mousePosition = Vector2.Transform(CurrentMouseState.Position.ToVector2(), Matrix.Invert(layoutToScreen));
            mouseMoved = mousePosition - (mouseAnchor ?? mousePosition);
            mouseAnchor = mousePosition;

            for (int i = 0; i < MaxInputs; i++)
            {
                if (vibrationLeft[i] > TimeSpan.Zero)
                {
                    vibrationLeft[i] -= gameTime.ElapsedGameTime;
                    if (vibrationLeft[i] <= TimeSpan.Zero)
                    {
                        GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// True if the key went down this frame. With a null player any player counts and
        /// playerIndex tells which one; when nothing was pressed it is One, the player the
        /// keyboard and mouse belong to, since menus pass it on for mouse clicks.
        /// </summary>
        public static bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (!controllingPlayer.HasValue || (int)controllingPlayer.Value == i)
                {
                    if (CurrentKeyboardStates[i].IsKeyDown(key) && lastKeyboardStates[i].IsKeyUp(key))
                    {
                        playerIndex = (PlayerIndex)i;
                        return true;
                    }
                }
            }
            playerIndex = controllingPlayer ?? PlayerIndex.One;
            return false;
        }

        /// <summary>
        /// True if the button went down this frame, reporting the player as IsNewKeyPress does.
        /// </summary>
        public static bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (!controllingPlayer.HasValue || (int)controllingPlayer.Value == i)
                {
                    if (CurrentGamePadStates[i].IsButtonDown(button) && lastGamePadStates[i].IsButtonUp(button))
                    {
                        playerIndex = (PlayerIndex)i;
                        return true;
                    }
                }
            }
            playerIndex = controllingPlayer ?? PlayerIndex.One;
            return false;
        }

        public static bool IsNewMouseButtonPress(MouseButton button)
        {
            return ButtonOf(CurrentMouseState, button) == ButtonState.Pressed &&
                   ButtonOf(lastMouseState, button) == ButtonState.Released;
        }

        /// <summary>
        /// Enter, A or Start. Space is not a select key: screens that take it test it themselves.
        /// </summary>
        public static bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Escape, B or Back.
        /// </summary>
        public static bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        public static bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            return IsMenuDirection(Keys.Up, Buttons.DPadUp, Buttons.LeftThumbstickUp, controllingPlayer);
        }

        public static bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            return IsMenuDirection(Keys.Down, Buttons.DPadDown, Buttons.LeftThumbstickDown, controllingPlayer);
        }

        public static bool IsMenuLeft(PlayerIndex? controllingPlayer)
        {
            return IsMenuDirection(Keys.Left, Buttons.DPadLeft, Buttons.LeftThumbstickLeft, controllingPlayer);
        }

        public static bool IsMenuRight(PlayerIndex? controllingPlayer)
        {
            return IsMenuDirection(Keys.Right, Buttons.DPadRight, Buttons.LeftThumbstickRight, controllingPlayer);
        }

        /// <summary>
        /// The key at the given QWERTY position on the user's keyboard layout (W gives Z on AZERTY),
        /// so WASD-style controls keep their places. Only letters are translated, through SDL's
        /// scancode table; a letter position that holds no letter on the layout, or no SDL, leaves
        /// the key as it is.
        /// </summary>
        public static Keys TranslateKeyFromQwerty(Keys qwertyKey)
        {
            if (qwertyKey < Keys.A || qwertyKey > Keys.Z)
            {
                return qwertyKey;
            }

            if (!sdlLookedUp)
            {
                sdlGetKeyFromScancode = LoadSdlKeyLookup();
                sdlLookedUp = true;
            }
            if (sdlGetKeyFromScancode == null)
            {
                return qwertyKey;
            }

            // SDL numbers scancodes by US QWERTY position, A to Z from 4; letter keycodes are the
            // lower-case characters.
            int keycode = sdlGetKeyFromScancode(4 + (qwertyKey - Keys.A));
            return keycode >= 'a' && keycode <= 'z' ? Keys.A + (keycode - 'a') : qwertyKey;
        }

        /// <summary>
        /// The mouse position in layout space, as read at the start of the frame.
        /// </summary>
        public static Vector2 GetMousePosition()
        {
            return mousePosition;
        }

        /// <summary>
        /// Moves the cursor to a layout-space position. The next frame's GetMouseMoved counts from
        /// there, so the jump itself is not reported as movement.
        /// </summary>
        public static void SetMousePosition(Vector2 position)
        {
            Vector2 screen = Vector2.Transform(position, layoutToScreen);
            Mouse.SetPosition((int)Math.Round(screen.X), (int)Math.Round(screen.Y));
            mousePosition = position;
            mouseAnchor = position;
        }

        /// <summary>
        /// How far the mouse moved in layout space since the last frame.
        /// </summary>
        public static Vector2 GetMouseMoved()
        {
            return mouseMoved;
        }

        /// <summary>
        /// Rumbles both motors at strength (0 to 1) for the duration; a null player rumbles every
        /// pad. Does nothing while Vibration is off.
        /// </summary>
        public static void Vibrate(PlayerIndex? player, TimeSpan duration, float strength)
        {
            if (!vibration)
            {
                return;
            }
            for (int i = 0; i < MaxInputs; i++)
            {
                if (!player.HasValue || (int)player.Value == i)
                {
                    GamePad.SetVibration((PlayerIndex)i, strength, strength);
                    vibrationLeft[i] = duration;
                }
            }
        }

        /// <summary>
        /// Stops the rumble of one pad, or of every pad for a null player.
        /// </summary>
        public static void StopVibrate(PlayerIndex? player)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (!player.HasValue || (int)player.Value == i)
                {
                    GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
                    vibrationLeft[i] = TimeSpan.Zero;
                }
            }
        }

        private static bool IsMenuDirection(Keys key, Buttons dPad, Buttons thumbstick, PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(key, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(dPad, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(thumbstick, controllingPlayer, out playerIndex);
        }

        private static ButtonState ButtonOf(MouseState state, MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left:
                    return state.LeftButton;
                default:
                    throw new ArgumentOutOfRangeException(nameof(button));
            }
        }

        /// <summary>
        /// MonoGame keeps its SDL bindings internal, so SDL_GetKeyFromScancode is taken from the
        /// SDL library MonoGame has already loaded (same file names as MonoGame uses).
        /// </summary>
        private static SdlGetKeyFromScancode LoadSdlKeyLookup()
        {
            string[] names = { "libSDL2-2.0.so.0", "SDL2.dll", "libSDL2-2.0.0.dylib", "libSDL2.dylib" };
            foreach (string name in names)
            {
                IntPtr library;
                IntPtr function;
                if (NativeLibrary.TryLoad(name, typeof(Game).Assembly, null, out library) &&
                    NativeLibrary.TryGetExport(library, "SDL_GetKeyFromScancode", out function))
                {
                    return Marshal.GetDelegateForFunctionPointer<SdlGetKeyFromScancode>(function);
                }
            }
            return null;
        }
    }
}
