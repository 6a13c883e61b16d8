using System;

namespace Core
{
    /// <summary>
    /// Playback state of one animated sprite: which animation, which frame, how long the frame has
    /// been shown, and whether it is running.
    /// </summary>
    public class XNAnimationController
    {
        private int frameIndex;
        private double frameElapsed;
        private bool finished;
        private bool playing = true;

        internal XNAnimation Animation { get; private set; }

        /// <summary>
        /// Current frame, 0-based. Setting it starts that frame afresh, so a non-looping
        /// animation moved back is no longer finished.
        /// </summary>
        public int FrameIndex
        {
            get { return frameIndex; }
            set
            {
                frameIndex = value;
                frameElapsed = 0;
                finished = false;
            }
        }

        /// <summary>
        /// True once a non-looping animation has shown its last frame for its full frame time; it
        /// then holds that frame. A looping animation never finishes.
        /// </summary>
        public bool IsFinished
        {
            get { return finished; }
        }

        /// <summary>
        /// Switches to an animation from its first frame; play false holds it there.
        /// </summary>
        public void SetAnimation(XNAnimation animation, bool play)
        {
            Animation = animation;
            FrameIndex = 0;
            playing = play;
        }

        /// <summary>
        /// Runs the animation, from its first frame when restart is true, otherwise from where it
        /// stopped.
        /// </summary>
        public void Play(bool restart)
        {
            if (restart)
            {
                FrameIndex = 0;
            }
            playing = true;
        }

        /// <summary>
        /// Holds the current frame until Play.
        /// </summary>
        internal void Stop()
        {
            playing = false;
        }

        /// <summary>
        /// Moves to another animation keeping the frame and the time into it, so a sprite that
        /// turns keeps its step.
        /// </summary>
        internal void ContinueWith(XNAnimation animation)
        {
            Animation = animation;
        }

        /// <summary>
        /// Passes time: advances as many frames as FrameTime allows, wrapping when looping and
        /// stopping on the last frame otherwise.
        /// </summary>
        internal void Update(TimeSpan elapsed)
        {
            if (!playing || finished || Animation == null || Animation.FrameCount == 0 || Animation.FrameTime <= 0f)
            {
                return;
            }
            int count = Animation.FrameCount;
            // The sheet may have been re-initialised with fewer frames.
            frameIndex = Math.Min(Math.Max(frameIndex, 0), count - 1);
            frameElapsed += elapsed.TotalSeconds;
            int steps = (int)(frameElapsed / Animation.FrameTime);
            if (steps == 0)
            {
                return;
            }
            frameElapsed -= steps * (double)Animation.FrameTime;
            if (Animation.Loop)
            {
                frameIndex = (int)((frameIndex + (long)steps) % count);
            }
            else if (frameIndex + (long)steps >= count)
            {
                frameIndex = count - 1;
                frameElapsed = 0;
                finished = true;
            }
            else
            {
                frameIndex += steps;
            }
        }
    }
}
