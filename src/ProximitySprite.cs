/*
 * Draws a marker tied to a doorway tile that switches to a pressed texture and plays a positional
 * sound when the hero, or (unless hero-only) a non-dying effect on the same tile, overlaps it. One
 * of the two Configure methods sets it up: the custom-texture variant uses the second sound and
 * sort level 9, while the default variant uses the shared arrow textures, which LoadAssets must
 * load first, with the first sound and sort level 7. CheckTrigger decides the state on each call,
 * pressing or releasing through PressArrow and ResetArrow.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using Core;

public sealed class ProximitySprite : XNSprite
{
    /// <summary>
    /// Shared by every instance and null until LoadAssets runs; ConfigureWithDefaults copies them
    /// into the per-instance textures.
    /// </summary>
    private static Texture2D textureArrow = null;
    private static Texture2D textureArrowButtoned = null;

    Texture2D texture;
    /// <summary>
    /// Shown while pressed; texture is shown while released.
    /// </summary>
    Texture2D textureEmpty;

    private GameplayScreen screen;
    public TileSprite Anchor;
    /// <summary>
    /// Kept so the position can be recomputed from the anchor whenever the texture is swapped.
    /// </summary>
    Vector2 offsetToDoorway;
    public bool IsTriggered;
    bool heroOnly;
    bool latches;
    bool blockedByStake;

    private static SoundEffect arrowSound;
    private static SoundEffect arrowSoundOther;

    /// <summary>
    /// Selects the press sound: true for default-configured markers, false for custom-textured
    /// ones.
    /// </summary>
    private bool isArrowWhite;

    public ProximitySprite()
    {
        SortLevel = 9;
    }

    public static void LoadAssets(ContentManager content)
    {
        textureArrow = content.Load<Texture2D>("Textures/Sprites/MiscTextures/doorWayArrow");
        textureArrowButtoned = content.Load<Texture2D>("Textures/Sprites/MiscTextures/doorWayArrowButtoned");

        arrowSound = content.Load<SoundEffect>("Audio/SFX/arrow");
        arrowSoundOther = content.Load<SoundEffect>("Audio/SFX/arrowOther");

    }
    public void ConfigureWithTextures(GameplayScreen screen, TileSprite doorway, Vector2 offsetToDoorway, Texture2D texture, Texture2D textureEmpty, bool heroOnly, bool latches, bool blockedByStake)
    {
        this.texture = texture;
        this.textureEmpty = textureEmpty;
        this.screen = screen;
        this.Anchor = doorway;
        this.heroOnly = heroOnly;
        this.latches = latches;
        this.blockedByStake = blockedByStake;

        base.Initialise(texture);

        this.offsetToDoorway = offsetToDoorway;
        // A tile at (64, 128) with offset (0, 24) places the marker at (64, 152).
        Position = Anchor.Position + offsetToDoorway;

        Scale = new Vector2(3f);
        IsTriggered = false;

        isArrowWhite = false;

        SortLevel = 9;
    }

    public void ConfigureWithDefaults(GameplayScreen screen, TileSprite doorway, Vector2 offsetToDoorway, bool heroOnly, bool latches, bool blockedByStake)
    {
        this.texture = textureArrow;
        this.textureEmpty = textureArrowButtoned;
        this.screen = screen;
        this.Anchor = doorway;
        this.heroOnly = heroOnly;
        this.latches = latches;
        this.blockedByStake = blockedByStake;

        base.Initialise(texture);

        this.offsetToDoorway = offsetToDoorway;
        Position = Anchor.Position + offsetToDoorway;

        Scale = new Vector2(3f);
        IsTriggered = false;

        isArrowWhite = true;
        SortLevel = 7;
    }

    public void CheckTrigger()
    {
        // Once triggered, a latching marker skips the whole check and stays pressed. Any
        // other marker is re-evaluated on every call.
        if (!IsTriggered || !latches)
        {
            bool foundIntersect = false;

            // The hero is tested only while standing on the anchor tile; a hero hit returns at
            // once, so effects are not examined.
            if (Hero.Instance.CurrentTile == Anchor)
            {
                // With blockedByStake set, a hero holding the Stake ability never presses
                // the marker.
                if (!blockedByStake || !Hero.Instance.Abilities.Contains(Hero.Ability.Stake))
                {
                    RectangleF rectangle = Hero.Instance.BaseRectangle();

                    if (rectangle.Intersects(BoundingRectangle()))
                    {
                        if (!IsTriggered)
                            PressArrow();
                        foundIntersect = true;
                        return;
                    }
                }
            }
            if (!heroOnly)
            {
                foreach (EffectSprite entity in EffectSprite.ActiveEffects)
                {
                    // Dying effects never press the marker, and an effect counts only when its
                    // Tile is this marker's anchor.
                    if (entity.Kind != EffectSprite.EffectKind.Dying && entity.Tile == Anchor && entity.BaseRectangle().Intersects(BoundingRectangle()))
                    {
                        if (!IsTriggered)
                            PressArrow();
                        foundIntersect = true;
                        break;
                    }
                }
            }
            // Releasing happens only when neither the hero nor any qualifying effect overlapped
            // during this call.
            if (!foundIntersect && IsTriggered)
            {
                ResetArrow();
            }
        }
    }

    private void PressArrow()
    {
        IsTriggered = true;

        // The texture swap goes through Initialise, after which position and scale are reapplied
        // so the marker stays at its doorway offset and 3x size.
        Initialise(textureEmpty);

        Position = Anchor.Position + offsetToDoorway;
        Scale = new Vector2(3f);
        // The sound is placed relative to the camera and plays only on the change from released to
        // pressed, not while the marker stays pressed.
        if(isArrowWhite)
            XNSound.Play(arrowSound, 1f, 0, Position, screen.GetCamera().Position);
        else
            XNSound.Play(arrowSoundOther, 1f, 0, Position, screen.GetCamera().Position);
    }
    private void ResetArrow()
    {
        // Releasing plays no sound.
        IsTriggered = false;

        Initialise(texture);

        Position = Anchor.Position + offsetToDoorway;
        Scale = new Vector2(3f);
    }

    public override RectangleF BoundingRectangle()
    {
        // The box is 36 wide and 30 tall with its top-left 18 up and left of Position, so it
        // reaches 12 below; a marker at (100, 200) covers x 82 to 118 and y 182 to 212.
        return new RectangleF(
            Position.X - 18,
            Position.Y - 18,
            18 * 2, 15 * 2);
    }

}
