using System;
using Microsoft.Xna.Framework;

namespace Core
{
    /// <summary>
    /// Where a screen is in its life on the manager's stack.
    /// </summary>
    public enum XNScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// One layer of the game's screen stack (menu, popup, gameplay). The manager runs its
    /// Initialise and LoadContent when it is added, updates it every frame, gives the top-most
    /// active screen the input and draws the stack bottom-up.
    /// </summary>
    public abstract class XNScreen
    {
        // Written by the loading screen's worker thread and polled by the main thread.
        private volatile bool initialised;
        private volatile bool contentLoaded;

        /// <summary>
        /// 1 is fully off screen, 0 fully on.
        /// </summary>
        private float transitionPosition = 1f;
        private bool isExiting;
        private bool otherScreenHasFocus;

        /// <summary>
        /// A popup leaves the screens beneath it visible and transitioning as usual.
        /// </summary>
        public bool IsPopup { get; protected set; }

        public TimeSpan TransitionOnTime { get; protected set; }

        public TimeSpan TransitionOffTime { get; protected set; }

        public XNScreenState ScreenState { get; private set; }

        /// <summary>
        /// Set by AddScreen, or by whoever loads the screen before adding it.
        /// </summary>
        public XNScreenManager ScreenManager { get; set; }

        /// <summary>
        /// The player whose input the screen reads; null accepts input from any player.
        /// </summary>
        public PlayerIndex? ControllingPlayer { get; set; }

        /// <summary>
        /// 255 when fully on screen, 0 when fully off, in between while transitioning.
        /// </summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255 - transitionPosition * 255); }
        }

        /// <summary>
        /// True while the screen has the focus and is not transitioning off or hidden.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (ScreenState == XNScreenState.TransitionOn || ScreenState == XNScreenState.Active);
            }
        }

        public bool Initialised
        {
            get { return initialised; }
        }

        public bool ContentLoaded
        {
            get { return contentLoaded; }
        }

        /// <summary>
        /// Overrides build their state and then call the base, which marks the screen initialised
        /// so AddScreen does not run it again.
        /// </summary>
        public virtual void Initialise()
        {
            initialised = true;
        }

        /// <summary>
        /// Overrides load their content and then call the base, which marks the content loaded so
        /// AddScreen does not load it again.
        /// </summary>
        public virtual void LoadContent()
        {
            contentLoaded = true;
        }

        /// <summary>
        /// Called when the manager removes the screen. Content comes from the game's shared
        /// content manager, so nothing is unloaded here and a re-added screen keeps its content.
        /// </summary>
        public virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Reads the static XNInput; only called for the top-most screen that is on or coming on.
        /// </summary>
        public virtual void HandleInput()
        {
        }

        /// <summary>
        /// Advances the transition. Called every frame, also while covered or without the focus.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (isExiting)
            {
                ScreenState = XNScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1)
                    ? XNScreenState.TransitionOff
                    : XNScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1)
                    ? XNScreenState.TransitionOn
                    : XNScreenState.Active;
            }
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Transitions the screen off and then removes it; with a zero off time it is removed at
        /// once.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                isExiting = true;
            }
        }

        /// <summary>
        /// Screen objects are added again after they were removed, so each add starts a fresh
        /// transition on.
        /// </summary>
        internal void StartTransitionOn()
        {
            isExiting = false;
            otherScreenHasFocus = false;
            transitionPosition = 1f;
            ScreenState = XNScreenState.TransitionOn;
        }

        /// <summary>
        /// Moves the transition one frame in the direction given (-1 on, +1 off) and reports
        /// whether it is still under way.
        /// </summary>
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = time == TimeSpan.Zero
                ? 1f
                : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            transitionPosition += delta * direction;

            if ((direction < 0 && transitionPosition <= 0f) || (direction > 0 && transitionPosition >= 1f))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0f, 1f);
                return false;
            }
            return true;
        }
    }
}
