using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Core
{
    /// <summary>
    /// An animated sprite seen from four sides. Each view keeps its own list of animations; the
    /// index into that list is the "set" (idle, walk, attack ...), so a set is the animations
    /// added at the same position of every view's list. The lists start empty, and the sprite
    /// shows the current set of the current view.
    /// </summary>
    public class XN4DirectionSprite : XNAnimatedSprite
    {
        /// <summary>
        /// The side the sprite is seen from: Up shows its back, Down its front.
        /// </summary>
        public enum SpriteView
        {
            Up,
            Down,
            Left,
            Right
        }

        private readonly Dictionary<SpriteView, List<XNAnimation>> views = new Dictionary<SpriteView, List<XNAnimation>>
        {
            { SpriteView.Up, new List<XNAnimation>() },
            { SpriteView.Down, new List<XNAnimation>() },
            { SpriteView.Left, new List<XNAnimation>() },
            { SpriteView.Right, new List<XNAnimation>() }
        };
        private int currentSet;

        public SpriteView View { get; private set; }

        /// <summary>
        /// Appends to the view's list: its set index is the number of animations that view
        /// already had. Adding the animation the sprite is waiting for makes it current.
        /// </summary>
        public void AddAnimation(SpriteView view, XNAnimation animation)
        {
            List<XNAnimation> list = views[view];
            list.Add(animation);
            if (view == View && list.Count - 1 == currentSet)
            {
                ShowAnimation(animation);
            }
        }

        public XNAnimation GetAnimation(SpriteView view, int set)
        {
            return views[view][set];
        }

        /// <summary>
        /// The view's animation in the current set.
        /// </summary>
        public XNAnimation GetAnimation(SpriteView view)
        {
            return views[view][currentSet];
        }

        /// <summary>
        /// Turns the sprite. The frame and its timing carry over, so a walk keeps its step; the
        /// same view again changes nothing.
        /// </summary>
        public void SetView(SpriteView view)
        {
            View = view;
            List<XNAnimation> list = views[view];
            if (currentSet < list.Count)
            {
                AnimationController.ContinueWith(list[currentSet]);
            }
        }

        /// <summary>
        /// Shows the set in the current view, from its first frame; the set already shown
        /// changes nothing.
        /// </summary>
        public override void SetAnimation(int set)
        {
            currentSet = set;
            List<XNAnimation> list = views[View];
            if (set < list.Count)
            {
                ShowAnimation(list[set]);
            }
        }

        public void MoveBy(Vector2 offset)
        {
            Position += offset;
        }
    }
}
