/*
 * A screen that draws an animated boss sprite, a particle system and a second sprite, all in one
 * sprite batch. The constructor only creates the two sprites, so LoadContent must run before Start
 * or Draw. LoadContent gives the boss its frames and loads the logo textures. It also builds the
 * dust system and prepares the sound instance that Start replays.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Core;

sealed class AnimatedBackdropScreen : XNScreen
{
    ContentManager content;
    Texture2D[] gameLogo;
    XNAnimatedSprite boss;
    XNSprite heroGone;
    XNParticleSystem dust;
    SoundEffectInstance bossSound;

    public AnimatedBackdropScreen(ContentManager content)
    {
        // Fades in over one second and vanishes at once when removed.
        this.TransitionOnTime = TimeSpan.FromSeconds(1.0);
        this.TransitionOffTime = TimeSpan.Zero;

        boss = new XNAnimatedSprite();
        heroGone = new XNSprite();

        this.content = content;
    }

    public override void LoadContent()
    {
        // Frames are 58 by 49 pixels and advance every 0.05 s, about 20 a second, played forward.
        boss.CurrentAnimation.Initialise(content.Load<Texture2D>(StringResolver.ResolveString(-387826791)), 
                                         new Vector2(58, 49),
                                         StringResolver.ResolveString(-387826715), 
                                         0.05f, 
                                         XNAnimationFrameDirection.Forward, 
                                         true);
        // Drawn at five times its frame size.
        boss.Scale = new Vector2(5);
        // An x of minus one width starts the boss left of x = 0, at a fixed y of 360.
        boss.Position = new Vector2(-boss.Width, 360);

        gameLogo = new Texture2D[4];
        for (int i = 0; i < 4; i++)
        {
            // Each logo texture name is a shared base string with the index 0 to 3 appended.
            gameLogo[i] = content.Load<Texture2D>(StringResolver.ResolveString(-387826704) + i.ToString());
        }

        dust = new SmokeParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 3);

        SoundEffect effect = content.Load<SoundEffect>(StringResolver.ResolveString(-387826670));
        // The instance is made once here so that every call to Start plays the same one.
        bossSound = effect.CreateInstance();

        base.LoadContent();
    }

    /// <summary>
    /// Starts the backdrop over (GameScreen.ShowStats): the boss back just past the left edge,
    /// no dust, and its sound.
    /// </summary>
    public void Start()
    {
        boss.Position = new Vector2(-boss.Width, 360);
        dust.Clear();
        bossSound.Play();
    }

    public override void Draw(GameTime gameTime)
    {
        SpriteBatch batch = ScreenManager.SpriteBatch;
        // Immediate mode draws in call order, so heroGone lands over the dust and the dust over
        // the boss. Point sampling keeps the texels of the 5x boss unblurred.
        batch.Begin(SpriteSortMode.Immediate,
                    BlendState.AlphaBlend,
                    SamplerState.PointClamp,
                    DepthStencilState.None,
                    RasterizerState.CullNone,
                    null,
                    ScreenManager.ScaleMatrix);

        // The boss gets this frame's elapsed time with its draw call, because the screen has no
        // separate update for it.
        boss.Draw(gameTime.ElapsedGameTime, batch);

        dust.Draw(batch);
        heroGone.Draw(batch);

        batch.End();
    }
}
