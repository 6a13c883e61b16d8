/*
 * Draws one map cell as an animated, rotated sprite whose texture depends on the current gameplay
 * state and on the cell's kind. LoadFrames fills a static table of texture lists that every
 * instance shares. Initialize binds a sprite to its screen, kind and cell, and gives it a random
 * quarter turn. SelectFrame then reads the screen's map through IsKindAt to choose a texture, a
 * rotation and any mirroring, restarts the animation and sets isEdge. LoadFrames must run before
 * any SelectFrame, and Initialize must run before SelectFrame because SelectFrame dereferences
 * screen; the bounds methods give a Width by Height box centred on Position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;

/// <summary>
/// All instances share one texture table, while each keeps its own screen, kind, cell, rotation and
/// edge flag; the class adds frame selection from neighbours and box bounds to the base animated
/// sprite.
/// </summary>
public sealed class TileSprite
    : XNAnimatedSprite
{
    /// <summary>
    /// Cast to int as the second index into textures, so its underlying value must lie from 0 to 4
    /// or the lookup throws.
    /// </summary>
    public StateKind Kind;
    /// <summary>
    /// Grid coordinates into screen.map; wall frame selection looks at the eight cells reached by
    /// adding -1, 0 or +1 to X and Y.
    /// </summary>
    public Point Cell;
    /// <summary>
    /// Static and shared by every instance; it stays null until LoadFrames runs, and SelectFrame
    /// indexes it without a check.
    /// </summary>
    static List<Texture2D>[,] textures;
    /// <summary>
    /// Assigned only by Initialize; SelectFrame and IsKindAt read gameState, map, tiles and
    /// IsOffMap through it.
    /// </summary>
    GameplayScreen screen;
    /// <summary>
    /// Written only by SelectFrame, which resets it and then recomputes it, so it is false until
    /// the first SelectFrame call.
    /// </summary>
    public bool isEdge;
    /// <summary>
    /// Both values are halved with integer division in the bounds methods.
    /// </summary>
    public int Width, Height;

    public TileSprite()
    {
        // 64 × 2.5 = 160, so this default agrees with the 64-unit frame size and the 2.5 scale set
        // in Initialize.
        Width = 160;
        Height = 160;
    }

    /// <summary>
    /// Builds the shared table through the given ContentManager. Calling it again replaces the
    /// whole table with new lists and loads every texture again.
    /// </summary>
    public static void LoadFrames(ContentManager content)
    {
        // The first index is (int)screen.gameState and the second is (int)Kind. A cell that gets no Add
        // stays an empty list.
        textures = new List<Texture2D>[7, 5];
        // Every one of the 7 × 5 cells gets a list first, so a lookup never sees null, though a
        // pair that is never filled stays an empty list.
        for (int i = 0; i < textures.GetLength(0); i++)
        {
            for (int j = 0; j < textures.GetLength(1); j++)
            {
                textures[i, j] = new List<Texture2D>();
            }
        }
        // State 0 gets three textures for kind 0 and one each for kinds 1 to 3. Kind 4 gets
        // nothing here, so its list stays empty.
        textures[0, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812685)));
        textures[0, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812717)));
        textures[0, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812621)));
        textures[0, 1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812653)));
        textures[0, 2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812547)));
        textures[0, 3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812580)));
        // State 1 gets four textures for kind 0, one each for kinds 1 to 3, and eight for kind 4.
        // The wall branches in SelectFrame read indices up to 7, so the list that walls use needs
        // at least eight entries.
        textures[1, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812483)));
        textures[1, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812515)));
        textures[1, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812419)));
        textures[1, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812451)));
        textures[1, 1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812355)));
        textures[1, 2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812385)));
        textures[1, 3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812290)));
        textures[1, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812321)));
        textures[1, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812225)));
        textures[1, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812265)));
        textures[1, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812215)));
        textures[1, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812123)));
        textures[1, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812051)));
        textures[1, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812073)));
        textures[1, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387812018)));
        // States 2, 3, 4 and 6 follow the same layout: one texture each for kinds 0 to 3 and eight
        // for kind 4.
        textures[2, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811929)));
        textures[2, 1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811961)));
        textures[2, 2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811871)));
        textures[2, 3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811904)));
        textures[2, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811807)));
        textures[2, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811839)));
        textures[2, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811719)));
        textures[2, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811757)));
        textures[2, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811697)));
        textures[2, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811593)));
        textures[2, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811527)));
        textures[2, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811568)));
        textures[3, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811511)));
        textures[3, 1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811415)));
        textures[3, 2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811445)));
        textures[3, 3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811350)));
        textures[3, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387811381)));
        textures[3, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815381)));
        textures[3, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815421)));
        textures[3, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815323)));
        textures[3, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815343)));
        textures[3, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815271)));
        textures[3, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815229)));
        textures[3, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815110)));
        textures[4, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815149)));
        textures[4, 1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815053)));
        textures[4, 2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815075)));
        textures[4, 3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814980)));
        textures[4, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387815011)));
        textures[4, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814915)));
        textures[4, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814955)));
        textures[4, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814897)));
        textures[4, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814789)));
        textures[4, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814749)));
        textures[4, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814763)));
        textures[4, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814708)));
        // State 5 gives kind 1 three textures, so SelectFrame's random pick varies for that kind
        // here.
        textures[5, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814619)));
        textures[5, 1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814651)));
        textures[5, 1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814553)));
        textures[5, 1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814591)));
        textures[5, 2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814493)));
        textures[5, 3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814526)));
        textures[5, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814429)));
        textures[5, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814461)));
        textures[5, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814341)));
        textures[5, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814371)));
        textures[5, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814327)));
        textures[5, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814223)));
        textures[5, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814149)));
        textures[5, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814190)));
        textures[6, 0].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814133)));
        textures[6, 1].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814037)));
        textures[6, 2].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814027)));
        textures[6, 3].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387814060)));
        textures[6, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387813963)));
        textures[6, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387813995)));
        textures[6, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387813939)));
        textures[6, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387813849)));
        textures[6, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387813869)));
        textures[6, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387813797)));
        textures[6, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387813747)));
        textures[6, 4].Add(content.Load<Texture2D>(StringResolver.ResolveString(-387813660)));
    }

    /// <summary>
    /// Must be called before SelectFrame. It stores the screen and cell used by the neighbour
    /// lookups and resets the sprite's orientation.
    /// </summary>
    public void Initialize(GameplayScreen screen, StateKind kind, Point cell)
    {
        this.screen = screen;
        Kind = kind;
        this.Cell = cell;
        // Sets up the animation with no texture and an empty name; SelectFrame initialises it
        // again with a real frame.
        base.CurrentAnimation.Initialise(null, new Vector2(64, 64), string.Empty, 0, XNAnimationFrameDirection.Forward, true);
        base.Scale = new Vector2(2.5f);
        // Multiplying PiOver2 by Next(4) gives a whole number of quarter turns. Non-wall tiles and
        // walls that have walls in all eight neighbours keep this rotation.
        base.Rotation = MathHelper.PiOver2 * XNMath.Random.Next(4);
        base.CurrentAnimation.SpriteEffect = SpriteEffects.None;
    }

    /// <summary>
    /// Picks the texture, rotation and mirroring for the current state and kind, then restarts the
    /// animation and recomputes isEdge. It can be called again after neighbours or the game state
    /// change, because each call reads the map afresh.
    /// </summary>
    public void SelectFrame()
    {
        // Needs LoadFrames to have run and screen.gameState's integer value to lie from 0 to 6.
        List<Texture2D> variants = textures[(int)screen.gameState, (int)Kind];
        // Index 0 is read before any branch, so an empty list for this state and kind throws here.
        Texture2D frame = variants[0];
        // Only some wall branches mirror their piece, so a repeated call starts unmirrored.
        base.CurrentAnimation.SpriteEffect = SpriteEffects.None;
        // The branches are tested in order and the first match wins. All eight neighbours being
        // walls comes first, then three open orthogonal sides, then two opposite, then two
        // adjacent, then one, and finally only open diagonals. Every case is covered, so a wall
        // always gets a frame from this chain.
        if (Kind == StateKind.Wall)
        {
            if (IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y - 1)) &&
                IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y - 1)) &&
                IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y + 1)) &&
                IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y + 1)) &&
                IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y - 1)) &&
                IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y + 1)) &&
                IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y)) &&
                IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y)))
            {
                // Rotation is not set in this case, so the sprite keeps whatever it already has:
                // the random quarter turn from Initialize, or the value left by an earlier call.
                frame = variants[0];
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y - 1)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y)))
            {
                // Left, top and right are open, and the bottom may be either. A wall with no wall
                // neighbours at all lands here, so it gets this piece at rotation 0.
                frame = variants[6];
                Rotation = 0;
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y - 1)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y + 1)))
            {
                // The same three-open piece turned a quarter turn. Each of the next two cases
                // turns it one more quarter, following the open sides round.
                frame = variants[6];
                Rotation = MathHelper.PiOver2;
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y + 1)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y)))
            {
                frame = variants[6];
                Rotation = MathHelper.Pi;
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y + 1)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y - 1)))
            {
                frame = variants[6];
                Rotation = -MathHelper.PiOver2;
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y - 1)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y + 1)))
            {
                // At this point fewer than three orthogonal sides are open. So top and bottom
                // being open means left and right are both walls, and the straight piece is used
                // unrotated.
                frame = variants[7];
                Rotation = 0;
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y)))
            {
                // Left and right are open while top and bottom are walls, so the straight piece is
                // turned a quarter turn.
                frame = variants[7];
                Rotation = MathHelper.PiOver2;
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y - 1)))
            {
                // Left and top are open while right and bottom are walls. The opposite diagonal,
                // down-right, decides the piece: open gives piece 5 and wall gives piece 2, both
                // at rotation 0.
                if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y + 1)))
                {
                    frame = variants[5];
                    Rotation = 0;
                }
                else
                {
                    frame = variants[2];
                    Rotation = 0;
                }
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y - 1)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y)))
            {
                // Top and right are open. The opposite diagonal, down-left, chooses between pieces
                // 5 and 2, turned a quarter turn.
                if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y + 1)))
                {
                    frame = variants[5];
                    Rotation = MathHelper.PiOver2;
                }
                else
                {
                    frame = variants[2];
                    Rotation = MathHelper.PiOver2;
                }
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y + 1)))
            {
                // Right and bottom are open. The up-left diagonal chooses between the two corner
                // pieces, turned a half turn.
                if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y - 1)))
                {
                    frame = variants[5];
                    Rotation = MathHelper.Pi;
                }
                else
                {
                    frame = variants[2];
                    Rotation = MathHelper.Pi;
                }
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y + 1)) &&
                !IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y)))
            {
                // Bottom and left are open. The up-right diagonal chooses between the two corner
                // pieces, turned back a quarter turn.
                if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y - 1)))
                {
                    frame = variants[5];
                    Rotation = -MathHelper.PiOver2;
                }
                else
                {
                    frame = variants[2];
                    Rotation = -MathHelper.PiOver2;
                }
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y - 1)))
            {
                // Only the top is open here, since every case with two or more open sides was
                // taken earlier. For example, with Cell (5,5), if (4,6) is not a wall, piece 4 is
                // mirrored. If (4,6) is a wall and (6,6) is not, piece 4 is used unmirrored. If
                // both are walls, piece 1 is used.
                if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y + 1)))
                {
                    frame = variants[4];
                    Rotation = 0;
                    // Only the four one-open-side cases set mirroring. The reset at the top of the
                    // method clears it for every other outcome.
                    base.CurrentAnimation.SpriteEffect = SpriteEffects.FlipHorizontally;
                }
                else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y + 1)))
                {
                    frame = variants[4];
                    Rotation = 0;
                }
                else
                {
                    frame = variants[1];
                    Rotation = 0;
                }
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y)))
            {
                // Only the right is open. The diagonals beside the left wall, up-left and then
                // down-left, are tested in the same order as the top case, turned a quarter turn.
                if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y - 1)))
                {
                    frame = variants[4];
                    Rotation = MathHelper.PiOver2;
                    base.CurrentAnimation.SpriteEffect = SpriteEffects.FlipHorizontally;
                }
                else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y + 1)))
                {
                    frame = variants[4];
                    Rotation = MathHelper.PiOver2;
                }
                else
                {
                    frame = variants[1];
                    Rotation = MathHelper.PiOver2;
                }
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X, this.Cell.Y + 1)))
            {
                // Only the bottom is open. Up-right is tested before up-left, mirroring the top
                // case turned a half turn.
                if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y - 1)))
                {
                    frame = variants[4];
                    Rotation = MathHelper.Pi;
                    base.CurrentAnimation.SpriteEffect = SpriteEffects.FlipHorizontally;
                }
                else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y - 1)))
                {
                    frame = variants[4];
                    Rotation = MathHelper.Pi;
                }
                else
                {
                    frame = variants[1];
                    Rotation = MathHelper.Pi;
                }
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y)))
            {
                // Only the left is open. Down-right is tested before up-right, mirroring the top
                // case turned back a quarter turn.
                if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y + 1)))
                {
                    frame = variants[4];
                    Rotation = -MathHelper.PiOver2;
                    base.CurrentAnimation.SpriteEffect = SpriteEffects.FlipHorizontally;
                }
                else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y - 1)))
                {
                    frame = variants[4];
                    Rotation = -MathHelper.PiOver2;
                }
                else
                {
                    frame = variants[1];
                    Rotation = -MathHelper.PiOver2;
                }
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y - 1)))
            {
                // All four orthogonal neighbours are walls, so at least one diagonal must be open,
                // or the first case would have matched. The open diagonals are tested in the order
                // up-left, up-right, down-right, down-left. A cell with two open diagonals gets
                // the rotation of the first one found.
                frame = variants[3];
                Rotation = 0;
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y - 1)))
            {
                frame = variants[3];
                Rotation = MathHelper.PiOver2;
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X + 1, this.Cell.Y + 1)))
            {
                frame = variants[3];
                Rotation = MathHelper.Pi;
            }
            else if (!IsKindAt(StateKind.Wall, new Point(this.Cell.X - 1, this.Cell.Y + 1)))
            {
                frame = variants[3];
                Rotation = -MathHelper.PiOver2;
            }
        }
        else
        {
            // For non-wall kinds, Next(Count) picks an index from 0 to Count - 1, so a list with
            // one texture always gives that texture.
            frame = variants[XNMath.Random.Next(variants.Count)];
        }
        // Initialises the animation again with the chosen frame. Walls pass 66 by 66 here, while
        // every other kind passes 64 by 64.
        base.CurrentAnimation.Initialise(frame, this.Kind == StateKind.Wall ?
            new Vector2(66, 66) :
            new Vector2(64, 64), StringResolver.ResolveString(-387813667), 0.3f, XNAnimationFrameDirection.Forward, true);

        // Starts playback of the animation just set up, so a repeated call restarts it.
        AnimationController.Play(true);
        // Cleared first so that any kind not named in the branches below ends the call as false.
        this.isEdge = false;
        // The flag is worked out again on every call, so it always reflects the current Kind and
        // screen.gameState. In Stage1, Stage2 and Stage6, pits and walls are flagged. In every other
        // state, pits and liquid are flagged instead.
        if (this.screen.gameState == GameplayScreen.GameState.Stage1 ||
            this.screen.gameState == GameplayScreen.GameState.Stage2 ||
            this.screen.gameState == GameplayScreen.GameState.Stage6)
        {
            if (this.Kind == StateKind.Pit ||
                this.Kind == StateKind.Wall)
            {
                this.isEdge = true;
            }
        }
        else
        {
            if (this.Kind == StateKind.Pit ||
                this.Kind == StateKind.Liquid)
            {
                this.isEdge = true;
            }
        }
    }

    /// <summary>
    /// Any cell for which screen.IsOffMap returns true never matches, whatever kind is asked for. A wall
    /// beside such a cell is therefore treated as having an open side there and gets an edge or
    /// corner piece.
    /// </summary>
    bool IsKindAt(StateKind kind, Point cell)
    {
        // Checked before indexing, so neighbour offsets past the map's edges never reach
        // screen.map.
        if (this.screen.IsOffMap(cell.X, cell.Y))
        {
            return false;
        }
        // map gives an index into screen.tiles for this cell, and the Kind of the TileSprite
        // stored there is compared with the kind asked for.
        return this.screen.tiles[this.screen.map[cell.X, cell.Y]].Kind == kind;
    }

    public float Left()
    {
        // Width / 2 uses integer division before the float subtraction. With the default Width of
        // 160 this gives Position.X - 80; with an odd width such as 161 it would still subtract
        // 80.
        return Position.X - Width / 2;
    }

    public float Right()
    {
        // Uses the same halving as Left. With the default width, Right() - Left() is 160.
        return Position.X + Width / 2;
    }

    public float Top()
    {
        // Uses integer halving of Height like Left, so with the default 160 this gives Position.Y
        // - 80.
        return Position.Y - Height / 2;
    }

    public float Bottom()
    {
        // Mirrors Top. With the default height, Bottom() - Top() is 160.
        return Position.Y + Height / 2;
    }

    public override RectangleF BoundingRectangle()
    {
        // Builds the box from the same halved offsets as Left and Top, with the full Width and
        // Height. With the defaults and Position (400, 300), this gives a rectangle at (320, 220)
        // that is 160 by 160.
        return new RectangleF(Position.X - Width / 2,
            Position.Y - Height / 2, Width, Height);
    }
}
