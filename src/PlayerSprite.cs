using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed partial class PlayerSprite : EffectSprite
{
    float currentTimer = 0.0f;

    Vector2 Speed;

    bool isMoving;
    bool isAttacking;
    bool isHurt;
    bool isDying;
    bool isDead;
    bool isInvincible;

    TimeSpan stateTimer;

    /// <summary>
    /// Builds five animation sets. Each set adds FRONT, BACK, SIDE and FLIPPED_SIDE in that order.
    /// The index passed to GetAnimation (0 to 4) is the group's position, so reordering the groups
    /// breaks the flips and SetAnimation(0). Content must be usable before construction, because
    /// every sheet loads here.
    /// </summary>
    public PlayerSprite()
    {
        // Set 0 uses 34x46 cells, frames 0–11, three frames per view at 0.1 s each, so one pass
        // takes 0.3 s. Its final flag is false, as in set 2; sets 1, 3 and 4 pass true.
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826553)), new Vector2(34.0f, 46.0f),
                                            "0, 1, 2", 0.1f,
                                             XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826553)), new Vector2(34.0f, 46.0f),
                                            "3, 4, 5", 0.1f,
                                             XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826553)), new Vector2(34.0f, 46.0f),
                                            "6, 7, 8", 0.1f,
                                             XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826553)), new Vector2(34.0f, 46.0f),
                                            "9, 10, 11", 0.1f,
                                             XNAnimationFrameDirection.Forward, false));
        // The flipped view uses its own frames (9–11) but is drawn mirrored. The 0 here must match
        // this group's position.
        GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Set 1 comes from another sheet, with 34x31 cells and frames 12–23, so it is shorter than
        // set 0's 46-pixel cells.
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826471)), new Vector2(34.0f, 31.0f),
                                            "12, 13, 14", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826471)), new Vector2(34.0f, 31.0f),
                                            "15, 16, 17", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826471)), new Vector2(34.0f, 31.0f),
                                            "18, 19, 20", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826471)), new Vector2(34.0f, 31.0f),
                                            "21, 22, 23", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Set 2 repeats set 0's frame numbers, cell size and flag on a different sheet.
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826427)), new Vector2(34.0f, 46.0f),
                                            "0, 1, 2", 0.1f,
                                             XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826427)), new Vector2(34.0f, 46.0f),
                                            "3, 4, 5", 0.1f,
                                             XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826427)), new Vector2(34.0f, 46.0f),
                                            "6, 7, 8", 0.1f,
                                             XNAnimationFrameDirection.Forward, false));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826427)), new Vector2(34.0f, 46.0f),
                                            "9, 10, 11", 0.1f,
                                             XNAnimationFrameDirection.Forward, false));
        GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Set 3 mirrors set 1's layout (34x31, frames 12–23) on a different sheet.
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826312)), new Vector2(34.0f, 31.0f),
                                            "12, 13, 14", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826312)), new Vector2(34.0f, 31.0f),
                                            "15, 16, 17", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826312)), new Vector2(34.0f, 31.0f),
                                            "18, 19, 20", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826312)), new Vector2(34.0f, 31.0f),
                                            "21, 22, 23", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        GetAnimation(SpriteView.Left, 3).SpriteEffect = SpriteEffects.FlipHorizontally;

        // Set 4 uses frames 0–11 with 34x31 cells, unlike sets 0 and 2, which use 46-pixel-high
        // cells for the same frame numbers.
        AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826363)), new Vector2(34.0f, 31.0f),
                                            "0, 1, 2", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826363)), new Vector2(34.0f, 31.0f),
                                            "3, 4, 5", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826363)), new Vector2(34.0f, 31.0f),
                                            "6, 7, 8", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(StringResolver.ResolveString(-387826363)), new Vector2(34.0f, 31.0f),
                                            "9, 10, 11", 0.1f,
                                             XNAnimationFrameDirection.Forward, true));
        GetAnimation(SpriteView.Left, 4).SpriteEffect = SpriteEffects.FlipHorizontally;

        // The sprite starts facing front, on set 0.
        SetView(SpriteView.Down);
        SetAnimation(0);

        // At 1.25, a 34x46 cell draws at 42.5x57.5.
        Scale = new Vector2(1.25f);

        // Runs after Scale is set. Both components of the first vector come from Width; for
        // example, a Width of 40 gives 2 on each axis. The second vector is vertical only.
        SetCollisionBox(new Vector2(Width / 20.0f), new Vector2(0.0f, 20.0f));
    }
}
