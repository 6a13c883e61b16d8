/*
 * Represents a treasure chest placed on a tile. The constructor loads the textures and the sound,
 * Bind puts the chest closed at its anchor tile's position, and Open swaps in the opened texture,
 * plays the coin sound and adds 1 to the chests-opened stat and 50 to the treasure stat. Bind must
 * run before Open, because Open reads Anchor.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

public sealed partial class ChestSprite : XNSprite
{
    private Texture2D ChestClosedTexture;
    private Texture2D ChestOpenedTexture;

    public ChestState State;

    private GameplayScreen Gameplay;
    public TileSprite Anchor;

    /// <summary>
    /// These are static, so every chest shares one coin sprite and sound; each constructor reloads
    /// and replaces them.
    /// </summary>
    private static XNSprite coinLayer;
    private static SoundEffect coinPickupSound;

    public ChestSprite(ContentManager content)
    {
        ChestClosedTexture = content.Load<Texture2D>("Sprites/Horde/chest_closed");
        ChestOpenedTexture = content.Load<Texture2D>("Sprites/Horde/chest_open");

        SortLevel = 5;
        DepthSort = true;

        coinLayer = new XNSprite(content.Load<Texture2D>("Sprites/Horde/mini_coint"));
        coinLayer.Scale = new Vector2(5f, 4f);
        coinLayer.SortLevel = 7;

        coinPickupSound = content.Load<SoundEffect>("Sound/coin_pickup");
    }

    public void Bind(GameplayScreen gameplay, TileSprite anchor)
    {
        base.Initialise(ChestClosedTexture);
        this.State = ChestState.Closed;
        this.Gameplay = gameplay;
        this.Anchor = anchor;

        this.Position = anchor.Position;
        this.Scale = new Vector2(3f);
    }

    public void Open()
    {
        // Re-applies Bind's position and scale after the switch to the opened texture.
        base.Initialise(ChestOpenedTexture);

        this.Position = Anchor.Position;
        this.Scale = new Vector2(3f);

        State = ChestState.Open;

        XNSound.Play(coinPickupSound);
        SteamManager.Manager.AddToStat(PlayerStat.STAT_CHESTSOPENED, 1);
        SteamManager.Manager.AddToStat(PlayerStat.STAT_TREASURECOLLECTED, 50);
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
        // The coin sprite follows the chest 40 pixels below it and is drawn first.
        coinLayer.Position = new Vector2(Position.X, Position.Y + 40);
        coinLayer.Draw(spriteBatch);

        base.Draw(spriteBatch);
    }

    /// <summary>
    /// Closed until the hero opens the chest.
    /// </summary>
    public enum ChestState
    {
        Closed,
        Open
    }
}
