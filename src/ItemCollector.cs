/*
 * A display holding one item. When empty, it shows an idle animation over its base sprite.
 * GrabItem swaps in an item sprite that bobs between two points whose gap narrows at each swing
 * until they meet, which sets isDone. ResetState sets the progress the bob starts from, and
 * UpdateMovement must be called each frame for the bob to advance. The static availableItems set
 * is shared by all instances and replaced by each constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using Core;

public sealed class ItemCollector : XNAnimatedSprite
{

    #region Fields

    Texture2D normalTexture;
    Texture2D alternateTexture;

    XNSprite baseSprite;
    XNSprite itemSprite;
    XNAnimatedSprite idleSprite;
    Texture2D[] itemTextures;

    /// <summary>
    /// Public flags: isHolding and isMoving choose what DrawContents shows, and isDone is set only
    /// when the bob settles and cleared by Release.
    /// </summary>
    public bool isHolding;
    public bool isDone;
    public bool isMoving;
    /// <summary>
    /// +1 while progress rises toward 1, -1 while it falls toward 0; flipped at each end.
    /// </summary>
    float progressDirection;
    float progress;
    /// <summary>
    /// Ends of the bob; each bounce moves one end 10 units toward the other.
    /// </summary>
    Vector2 worldPositionInitial, worldPositionFinal;
    public ItemKind carriedItem;
    /// <summary>
    /// Pool for QuestionMark picks; static, so every instance shares it, and each new ItemCollector
    /// replaces it with an empty set.
    /// </summary>
    public static XNHashSet<ItemKind> availableItems;
    SoundEffect pickupSound;
    #endregion

    #region Constructor

    public ItemCollector(ContentManager Content)
    {
        // Load content
        LoadContent(Content);
        availableItems = new XNHashSet<ItemKind>();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Rebuilds its own animation from the normal or alternate texture as a non-looping 30 by 32
    /// strip at 0.1 seconds a frame, then stops it at scale 10. It also restarts the bob at
    /// progress 0, rising.
    /// </summary>
    public void ResetState(bool alternate)
    {
        if (alternate)
        {
            this.CurrentAnimation.Initialise(
                this.alternateTexture,
                new Vector2(30, 32),
                StringResolver.ResolveString(-387827867),
                0.1f,
                XNAnimationFrameDirection.Forward,
                false);
        }
        else
        {
            this.CurrentAnimation.Initialise(
                this.normalTexture,
                new Vector2(30, 32),
                StringResolver.ResolveString(-387827867),
                0.1f,
                XNAnimationFrameDirection.Forward,
                false);
        }
        this.Scale = new Vector2(10f);
        this.Stop();
        this.isHolding = false;
        this.progressDirection = 1f;
        this.progress = 0f;
        this.isMoving = false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Loads game content.
    /// </summary>
    /// <param name="Content">Content manager.</param>
    private void LoadContent(ContentManager Content)
    {
        this.normalTexture = Content.Load<Texture2D>(StringResolver.ResolveString(-387827856));
        this.alternateTexture = Content.Load<Texture2D>(StringResolver.ResolveString(-387827874));
        this.baseSprite = new XNSprite(Content.Load<Texture2D>(StringResolver.ResolveString(-387827783)));
        this.itemSprite = new XNSprite();

        this.idleSprite = new XNAnimatedSprite();
        this.idleSprite.CurrentAnimation.Initialise(
            Content.Load<Texture2D>(StringResolver.ResolveString(-387827833)),
            new Vector2(64, 64),
            StringResolver.ResolveString(-387827731),
            0.01f,
            XNAnimationFrameDirection.Forward,
            true);
        this.idleSprite.Scale = new Vector2(2.5f);

        // Twenty-five textures indexed by ItemKind. Slots 0 to 4 add suffixes 1 to 5 to one base
        // name, and slots 5 to 24 add suffixes 0 to 19 to another.
        this.itemTextures = new Texture2D[25];
        for (int i = 0; i < 25; i++)
        {
            if (i < 5)
            {
                this.itemTextures[i] = Content.Load<Texture2D>(StringResolver.ResolveString(-387827716) + (i + 1).ToString());
            }
            else
            {
                this.itemTextures[i] = Content.Load<Texture2D>(StringResolver.ResolveString(-387827750) + (i - 5).ToString());
            }
        }

        this.pickupSound = Content.Load<SoundEffect>(StringResolver.ResolveString(-387831768));
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Progress moves at 5 per second, so a half-swing takes 0.2 seconds. The ends start 40 apart;
    /// the bounce at 1 moves the start end down 10, and the bounce at 0 moves the final end up 10.
    /// After four half-swings, about 0.8 seconds, both ends sit at center Y minus 10 and the bob
    /// stops.
    /// </summary>
    public void UpdateMovement(GameTime gameTime)
    {
        if (this.isMoving)
        {
            this.progress = this.progress + this.progressDirection * 5f * (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (this.progress <= 0f)
            {
                this.progress = 0f;
                this.progressDirection = 1f;
                this.worldPositionFinal.Y = this.worldPositionFinal.Y - 10f;
            }
            else if (this.progress >= 1f)
            {
                this.progress = 1f;
                this.progressDirection = -1f;
                this.worldPositionInitial.Y = this.worldPositionInitial.Y + 10f;
            }
            // SmoothStep eases the motion, so the item slows near each end.
            this.itemSprite.Position = Vector2.SmoothStep(this.worldPositionInitial, this.worldPositionFinal, this.progress);

            // The check follows the bounce adjustments, so the frame that closes the gap ends the
            // movement.
            if (this.worldPositionInitial == this.worldPositionFinal)
            {
                this.isDone = true;
                this.isMoving = false;
            }
        }
    }

    public void Release()
    {
        this.isHolding = false;
        this.isMoving = false;
        this.isDone = false;
        this.Play(true);
    }

    public void GrabItem(ItemKind item)
    {
        // GrabItem does not reset progress or progressDirection. ResetState sets them to 0 and
        // rising.
        this.isHolding = true;
        this.isMoving = true;
        this.worldPositionInitial = new Vector2(GetCenter().X, GetCenter().Y - 30f);
        this.worldPositionFinal = new Vector2(GetCenter().X, GetCenter().Y + 10f);

        // A QuestionMark takes a random entry from availableItems, which must not be empty:
        // Random.Next(0) returns 0, and ElementAt then throws. ItemKind values index itemTextures,
        // so they must lie from 0 to 24.
        if (item == ItemKind.QuestionMark)
        {
            this.carriedItem = System.Linq.Enumerable.ElementAt(availableItems, XNMath.Random.Next(availableItems.Count));
            this.itemSprite.Initialise(this.itemTextures[(int)this.carriedItem]);
        }
        else
        {
            this.carriedItem = item;
            this.itemSprite.Initialise(this.itemTextures[(int)this.carriedItem]);
        }

        // Places the item at the center for now; the next UpdateMovement call puts it on the bob
        // path near the upper end.
        this.itemSprite.Position = GetCenter();
        this.itemSprite.Scale = new Vector2(2f);
        XNSound.Play(this.pickupSound);
    }

    /// <summary>
    /// Draws the base sprite first, then the item while held or moving or else the idle animation,
    /// and the collector's own animation last.
    /// </summary>
    public void DrawContents(TimeSpan delta, SpriteBatch spriteBatch)
    {
        this.baseSprite.Draw(spriteBatch);
        if (this.isHolding || this.isMoving)
        {
            this.itemSprite.Draw(spriteBatch);
        }
        else
        {
            this.idleSprite.Draw(delta, spriteBatch);
        }
        base.Draw(delta, spriteBatch);
    }

    public Vector2 GetCenter()
    {
        return this.Position;
    }

    /// <summary>
    /// Keeps all three sub-sprites on the collector's position; GetCenter returns that same
    /// position, which GrabItem uses for the bob ends.
    /// </summary>
    public void SetPosition(Vector2 position)
    {
        this.Position = position;
        this.baseSprite.Position = position;
        this.idleSprite.Position = position;
        this.itemSprite.Position = position;
    }

    #endregion
}
