/// <summary>
/// What an enemy touched, as EffectSprite.Update hands it to HandleEvent: the hero, an
/// explosive container, the boss, another enemy, or a wall its movement ran into.
/// </summary>
public enum CollisionKind
{
    Player,
    Container,
    Boss,
    Enemy,
    Wall
}
