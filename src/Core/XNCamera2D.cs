using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// How the hero's camera frames the room: following the hero at the close zoom, or the wider
    /// overview zoom.
    /// </summary>
    public enum CameraMode
    {
        Follow,
        Overview
    }

    /// <summary>
    /// A 2D camera over the 1280x720 layout space: Position is the world point shown at the centre
    /// of the viewport, which zoom and rotation keep in place.
    /// </summary>
    public class XNCamera2D
    {
        public Vector2 Position;

        /// <summary>1 shows the world at its own size; above 1 magnifies.</summary>
        public float Zoom;

        /// <summary>Radians, turning the view around Position.</summary>
        public float Rotation;

        private readonly Viewport viewport;

        /// <summary>
        /// Copies the viewport, so later changes to the screen manager's do not move this camera.
        /// Starts centred on the viewport, where it changes nothing.
        /// </summary>
        public XNCamera2D(Viewport viewport)
        {
            this.viewport = viewport;
            Position = new Vector2(viewport.Width / 2f, viewport.Height / 2f);
            Zoom = 1f;
            Rotation = 0f;
        }

        /// <summary>
        /// The world-to-viewport matrix for SpriteBatch.Begin.
        /// </summary>
        public Matrix GetTransformation()
        {
            return Matrix.CreateTranslation(-Position.X, -Position.Y, 0f)
                * Matrix.CreateRotationZ(Rotation)
                * Matrix.CreateScale(Zoom, Zoom, 1f)
                * Matrix.CreateTranslation(viewport.Width / 2f, viewport.Height / 2f, 0f);
        }
    }
}
