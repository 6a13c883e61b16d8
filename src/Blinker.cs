/*
 * Places a sprite beside a tile and makes it flash while a proximity trigger on that tile is
 * active. LoadContent must run first, because Attach builds both animations from the static
 * textures. Attach must run before Tick or Draw, since it sets the screen and configures the
 * trigger. Each Tick polls the trigger: while it is on, the sprite swaps between animation 0 (lit)
 * and animation 1 (unlit) each time the current one finishes, and when it turns off the sprite
 * drops back to unlit. GetPower turns the same trigger state into 10 or 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using Core;

public sealed class Blinker : XNAnimatedSprite
{
    private static Texture2D litTexture;
    private static Texture2D unlitTexture;
    private static Texture2D sparkTexture;
    private static Texture2D sparkRingTexture;
    private GameplayScreen screen;
    public TileSprite target;
    private bool isLit;
    private ProximitySprite trigger;
    private static SoundEffect blinkSound;
    public Blinker()
        : base()
    {
        this.AddAnimation(new XNAnimation());
        trigger = new ProximitySprite();
    }
    public static void LoadContent(ContentManager contentManager)
    {
        litTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387817946));
        unlitTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387817969));
        sparkTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387817988));
        sparkRingTexture = contentManager.Load<Texture2D>(StringResolver.ResolveString(-387818044));
        blinkSound = contentManager.Load<SoundEffect>(StringResolver.ResolveString(-387817080));
    }
    public void Attach(GameplayScreen screen, TileSprite tile, float angle)
    {
        this.Animations[0].Initialise(litTexture, new Vector2(80, 101), StringResolver.ResolveString(-387817961), 0.1f, XNAnimationFrameDirection.Forward, false);
        this.Animations[1].Initialise(unlitTexture, new Vector2(80, 101), StringResolver.ResolveString(-387817875), 0.1f, XNAnimationFrameDirection.Forward, false);
        this.SetAnimation(1);
        isLit = false;
        // The sprite is offset from the tile's position along the direction of angle, scaled by
        // 20, and rotated to that same angle.
        this.Position = tile.Position + XNMath.DirectionFromAngle(angle) * 20f;
        this.Rotation = angle;
        this.Scale = new Vector2(2);
        this.screen = screen;
        target = tile;
        this.SortLevel = 7;
        trigger.ConfigureWithTextures(screen, tile, Vector2.Zero, sparkTexture, sparkRingTexture, false, false, true);
    }
    public void Tick(TimeSpan gameTime)
    {
        // The old state is read before CheckTrigger so it can be compared with the new one to
        // catch the frame on which the trigger turns off.
        bool wasTriggered = trigger.IsTriggered;
        trigger.CheckTrigger();
        // On that falling edge the unlit animation is set directly on the controller and isLit is
        // cleared, so the next activation starts from unlit.
        if (!trigger.IsTriggered && wasTriggered)
        {
            this.AnimationController.SetAnimation(this.Animations[1], true);
            isLit = false;
        }
        else if (trigger.IsTriggered && this.AnimationController.IsFinished)
        {
            // Toggling waits for the current animation to finish, so while the trigger stays on,
            // the lit and unlit animations alternate at the pace of their own frames.
            if (isLit)
            {
                this.SetAnimation(1);
                isLit = false;
                // Both transitions play the same sound from the sprite's position relative to the
                // player; only the third argument differs, -1 here and 0 when lighting.
                XNSound.Play(blinkSound, 1f, -1f, this.Position, screen.GetPlayer().Position);
            }
            else
            {
                this.SetAnimation(0);
                isLit = true;
                XNSound.Play(blinkSound, 1f, 0f, this.Position, screen.GetPlayer().Position);
            }
        }
        // Because && binds tighter than ||, the sort level is 7 while unlit and still on frame 0
        // or while lit and finished, and 3 while either animation is still playing.
        if (!isLit && this.AnimationController.FrameIndex == 0 || isLit && this.AnimationController.IsFinished)
        {
            this.SortLevel = 7;
        }
        else
        {
            this.SortLevel = 3;
        }
    }
    public override void Draw(TimeSpan gameTime, SpriteBatch spriteBatch)
    {
        trigger.Draw(spriteBatch);
        base.Draw(gameTime, spriteBatch);
    }
    public int GetPower()
    {
        if (trigger.IsTriggered)
        {
            return 10;
        }
        return 0;
    }
}
