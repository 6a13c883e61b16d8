#region Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Core;
#endregion

/// <summary>
/// shieldLevel is static and shared by every instance. Each Attach raises it by one, capped at
/// 3.
/// </summary>
public sealed class StackSprite : XNSprite
{
    #region Fields

    private static Texture2D shieldFull;
    private static Texture2D shieldCracked;

    public TileSprite Target;
    public bool IsCommitted;
    private static int shieldLevel;

    #endregion

    #region Initialisation

    /// <summary>
    /// Loads the shared textures and resets the level count
    /// </summary>
    /// <param name="content"></param>
    public static void LoadContent(ContentManager content)
    {
        shieldFull = content.Load<Texture2D>(@"Character/UI/ShieldFull");
        shieldCracked = content.Load<Texture2D>(@"Character/UI/ShieldCracked");
        // LoadContent must run before any Attach or Commit, since both use these shared textures.
        shieldLevel = 0;
    }

    public StackSprite()
        : base()
    {
    }

    /// <summary>
    /// Places the sprite on the target and raises the level up to 3
    /// </summary>
    /// <param name="target"></param>
    public void Attach(TileSprite target)
    {
        Target = target;
        Initialise(shieldFull);
        // Successive attaches give 1, 2, 3, 3.
        shieldLevel = (shieldLevel < 3) ? shieldLevel + 1 : 3;
        Position = Target.Position;
        IsCommitted = false;
    }

    /// <summary>
    /// Resets the shared count for all instances, not just this one.
    /// </summary>
    public void ResetStacks()
    {
        shieldLevel = 0;
    }

    /// <summary>
    /// Requires a prior Attach, because Target supplies the position. Shows the level intro for the
    /// current shared level.
    /// </summary>
    public void Commit()
    {
        Initialise(shieldCracked);

        GameScreen.Instance.ShowLevelIntro(shieldLevel);

        Position = Target.Position;
        IsCommitted = true;
    }

    #endregion
}
