using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// A sprite that draws the current frame of one of its animations. A new sprite already owns
    /// one empty animation at index 0, which is current, so callers can Initialise it directly.
    /// </summary>
    public class XNAnimatedSprite : XNSprite
    {
        private readonly List<XNAnimation> animations = new List<XNAnimation>();
        private readonly XNAnimationController animationController = new XNAnimationController();

        public XNAnimatedSprite()
        {
            animations.Add(new XNAnimation());
            animationController.SetAnimation(animations[0], true);
        }

        public XNAnimation CurrentAnimation
        {
            get { return animationController.Animation; }
        }

        public XNAnimationController AnimationController
        {
            get { return animationController; }
        }

        /// <summary>
        /// The default animation at 0, then those added, in order.
        /// </summary>
        public IList<XNAnimation> Animations
        {
            get { return animations; }
        }

        internal override Vector2 SourceSize
        {
            get { return CurrentAnimation.FrameSize; }
        }

        internal override Vector2 DrawOrigin
        {
            get { return CurrentAnimation.FrameOrigin; }
        }

        public void AddAnimation(XNAnimation animation)
        {
            animations.Add(animation);
        }

        /// <summary>
        /// Shows the animation at index from its first frame. Asking for the one already shown
        /// changes nothing, so state code may call this every update.
        /// </summary>
        public virtual void SetAnimation(int index)
        {
            ShowAnimation(animations[index]);
        }

        public void Play(bool restart)
        {
            animationController.Play(restart);
        }

        /// <summary>
        /// Holds the current frame; Draw no longer advances until Play.
        /// </summary>
        public void Stop()
        {
            animationController.Stop();
        }

        /// <summary>
        /// Passes time to the animation without drawing.
        /// </summary>
        public void AdvanceAnimation(TimeSpan elapsed)
        {
            animationController.Update(elapsed);
        }

        /// <summary>
        /// Advances the animation by elapsed (TimeSpan.Zero holds the frame), then draws the
        /// current frame into a batch the caller has begun.
        /// </summary>
        public virtual void Draw(TimeSpan elapsed, SpriteBatch spriteBatch)
        {
            AdvanceAnimation(elapsed);
            DrawFrame(spriteBatch, NextDrawDepth());
        }

        /// <summary>
        /// As Draw, at an explicit layer depth, e.g. a glow pass just in front of DrawDepth.
        /// </summary>
        public void Draw(TimeSpan elapsed, SpriteBatch spriteBatch, float depth)
        {
            AdvanceAnimation(elapsed);
            DrawDepth = depth;
            DrawFrame(spriteBatch, depth);
        }

        /// <summary>
        /// Draws the current frame without advancing it.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            DrawFrame(spriteBatch, NextDrawDepth());
        }

        /// <summary>
        /// Makes an animation current from its first frame, unless it already is.
        /// </summary>
        private protected void ShowAnimation(XNAnimation animation)
        {
            if (animationController.Animation != animation)
            {
                animationController.SetAnimation(animation, true);
            }
        }

        private void DrawFrame(SpriteBatch spriteBatch, float depth)
        {
            XNAnimation animation = CurrentAnimation;
            if (animation.Texture == null || animation.FrameCount == 0)
            {
                return;
            }
            spriteBatch.Draw(animation.Texture, Position, animation.FrameRectangle(animationController.FrameIndex), Colour,
                             Rotation, animation.FrameOrigin, Scale, animation.SpriteEffect, depth);
        }
    }
}
