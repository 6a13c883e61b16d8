/*
 * Builds a sprite for a bandit enemy by registering idle and walking animations for each of four
 * facing views, then choosing the starting view and animation, the draw scale, the collision box
 * and the points it drops. Each view receives its animations in the same order, so an index
 * selects the same kind of motion whichever way the sprite faces.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Core;

/// <summary>
/// Bandit entity
/// </summary>
public sealed partial class AnimatedSprite : EffectSprite
{
    private float moveSpeed;
    private Vector2 targetPosition;
    private bool isMoving;
    private bool isActive;
    private TimeSpan elapsedTime;
    private SoundEffectInstance soundInstance;

    public AnimatedSprite()
    {

            #region Idle


            // Idle is added first to every view and walking second, matching indices 0 and 1 used
            // by GetAnimation and SetAnimation; idle frames are 42 by 48 and pass false as the
            // last argument, where walking passes true.
            AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(@"Sprites\Entity\NPC\Bandits\Bandit1\idle"), new Vector2(42, 48), "Up", .1f, XNAnimationFrameDirection.Forward, false));
            AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(@"Sprites\Entity\NPC\Bandits\Bandit1\idle"), new Vector2(42, 48), "Down", .1f, XNAnimationFrameDirection.Forward, false));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(@"Sprites\Entity\NPC\Bandits\Bandit1\idle"), new Vector2(42, 48), "Side", .1f, XNAnimationFrameDirection.Forward, false));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(@"Sprites\Entity\NPC\Bandits\Bandit1\idle"), new Vector2(42, 48), "Side", .1f, XNAnimationFrameDirection.Forward, false));
            // Left and Right share the "Side" frames, so mirroring the Right copy makes it face
            // the other way.
            GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
            #endregion

            #region Walking
            AddAnimation(SpriteView.Up, new XNAnimation(Content.Load<Texture2D>(@"Sprites\Entity\NPC\Bandits\Bandit1\Walking"), new Vector2(44f, 37f), "Up", .1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(SpriteView.Down, new XNAnimation(Content.Load<Texture2D>(@"Sprites\Entity\NPC\Bandits\Bandit1\Walking"), new Vector2(44f, 37f), "Down", .1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>(@"Sprites\Entity\NPC\Bandits\Bandit1\Walking"), new Vector2(44f, 37f), "Side", .1f, XNAnimationFrameDirection.Forward, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>(@"Sprites\Entity\NPC\Bandits\Bandit1\Walking"), new Vector2(44f, 37f), "Side", .1f, XNAnimationFrameDirection.Forward, true));
            GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            #endregion

            #region Setting Default Animations
            SetView(SpriteView.Up);
        // The sprite starts facing Up on animation 0, the idle set.
        SetAnimation(0);
        #endregion

        Scale = new Vector2(1.25f);
        // The box is Width / 20 on both axes, offset 20 units along y.
        SetCollisionBox(new Vector2(Width / 20f), new Vector2(0, 20));
        PointDrops = 3;
    }
}
