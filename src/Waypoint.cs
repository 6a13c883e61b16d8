/*
 * Sprite with no behaviour of its own, holding an anchor tile, a cell offset and a lock flag.
 */
using Microsoft.Xna.Framework;
using Core;

public sealed class Waypoint : XNSprite
{
    public TileSprite Anchor;
    public Point CellOffset;
    public bool IsLocked;
    public Waypoint()
        : base()
    {
    }
}
