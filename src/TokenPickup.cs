/*
 * Token sprite placed on a tile with a random number of charges. Attach must run first, because it
 * sets the owner screen, the tile, the texture, the position and the charges that the other
 * methods read. Use spends one charge, adjusts two Steam stats and shows a popup, then stays
 * locked until IsReady is set again. SpawnRandomReward rolls one of three reward groups at the
 * token's position. DrawEffects draws the token, the popup once shown, and the burst particles.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Core;
#endregion

public sealed class TokenPickup : XNSprite
{
    #region Fields

    private Texture2D tokenTexture;
    private Texture2D usedTexture;
    private GameplayScreen owner;

    public TileSprite Target;
    public int Charges;
    public bool IsReady;

    private bool showPopup;
    private XNSprite popupSprite;
    private XNParticleSystem burstParticles;
    private SoundEffect rewardSound;

    #endregion

    #region Initialisation

    public TokenPickup(ContentManager content)
    {
        tokenTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387818668));
        usedTexture = content.Load<Texture2D>(StringResolver.ResolveString(-387818567));
        popupSprite = new XNSprite(content.Load<Texture2D>(StringResolver.ResolveString(-387837696)),
            new Vector2(100f, 100f));
        popupSprite.SortLevel = 2;
        burstParticles = new LongBurstParticles(content.Load<Texture2D>(StringResolver.ResolveString(-387825973)), 1);
        burstParticles.SortLevel = 6;
        rewardSound = content.Load<SoundEffect>(StringResolver.ResolveString(-387818620));
    }

    public void Attach(GameplayScreen gameplay, TileSprite target)
    {
        owner = gameplay;
        Target = target;
        Initialise(tokenTexture);
        Position = Target.Position;
        Scale = new Vector2(1.5f);
        // Charges is one more than the roll. If Next(n) returns 0 to n-1 as System.Random does, a
        // token holds 1 to 5 charges.
        Charges = XNMath.Random.Next(5) + 1;
        IsReady = true;
    }

    #endregion

    #region Core

    public void Use()
    {
        // Both conditions are needed: once IsReady is cleared below, further calls do nothing even
        // while charges remain.
        if (Charges > 0 && IsReady)
        {
            // Moves one unit from the tokens-held stat to the tokens-used stat.
            SteamManager.Manager.AddToStat(PlayerStat.STAT_TOKENS, -1);
            SteamManager.Manager.AddToStat(PlayerStat.STAT_TOKENSUSED, 1);
            Charges--;
            showPopup = true;
            // The popup is placed 50 units above the token at the time of use; it is not
            // repositioned if the token moves later.
            popupSprite.Position = new Vector2(Position.X, Position.Y - 50f);
            popupSprite.Scale = Vector2.One;
            IsReady = false;
        }
    }

    private void SpawnRandomReward()
    {
        // A roll of 0 gives a token beam item, 1 gives ten dungeon particles, and 2 gives a
        // health, bomb or random item.
        int roll = XNMath.Random.Next(3);
        if (roll == 0)
        {
            // Each of the four cases spawns a Token beam item with a spread from 0 to TwoPi.
            roll = XNMath.Random.Next(4);
            switch (roll)
            {
                case 0:
                    PooledUnitSprite.SpawnAt(BeamKind.Token, Position, 0f, MathHelper.TwoPi, owner, Target);
                    break;
                case 1:
                    PooledUnitSprite.SpawnAt(BeamKind.Token, Position, 0f, MathHelper.TwoPi, owner, Target);
                    break;
                case 2:
                    PooledUnitSprite.SpawnAt(BeamKind.Token, Position, 0f, MathHelper.TwoPi, owner, Target);
                    break;
                case 3:
                    PooledUnitSprite.SpawnAt(BeamKind.Token, Position, 0f, MathHelper.TwoPi, owner, Target);
                    break;
            }
        }
        else if (roll == 1)
        {
            ParticleSystem2.Spawn(Particle.ParticleKind.Dungeon, 10, Position, 0f, MathHelper.TwoPi, owner, Target);
        }
        else if (roll == 2)
        {
            // Half of this branch picks Heart or BombItem on a second coin flip; the other half
            // lets SpawnRandomAt choose.
            if (XNMath.Random.Next(2) == 1)
            {
                PooledUnitSprite.SpawnAt(XNMath.Random.Next(2) == 1 ? BeamKind.Heart : BeamKind.BombItem,
                    Position, 0f, MathHelper.TwoPi, owner, Target);
            }
            else
            {
                PooledUnitSprite.SpawnRandomAt(Position, 0f, MathHelper.TwoPi, owner, Target);
            }
        }

        // Plays after every branch, positioned relative to the player, so each reward roll is
        // audible.
        XNSound.Play(rewardSound, 1f, 0f, Position, owner.GetPlayer().Position);
    }

    #endregion

    #region Drawing

    public void DrawEffects(TimeSpan timeSpan, SpriteBatch spriteBatch)
    {
        // The token is drawn first, so the popup and particles appear over it.
        base.Draw(spriteBatch);

        if (showPopup)
        {
            popupSprite.Draw(spriteBatch);
        }

        burstParticles.Draw(spriteBatch);
    }

    #endregion
}
