/// <summary>
/// A pickup kind. The value indexes PooledUnitSprite's textures: the eight pickups 0 to 7 (Gem
/// last, so Hero counts every kind above Gem as an ability item), then the twenty ability items
/// 8 to 27, each 3 above its ItemKind.
/// </summary>
public enum BeamKind
{
    Star,
    Note,
    Token,
    Heart,
    Clock,
    Speed,
    MaxHeart,
    Gem,
    FortuneItem,
    DashItem,
    DashStrikeItem,
    ShockwaveItem,
    ArmorItem,
    MagnetItem,
    InsightItem,
    EchoShotItem,
    BombItem,
    SteadyItem,
    GripItem,
    SlowImmunityItem,
    SwiftnessItem,
    RapidShotItem,
    ResilienceItem,
    ThriftItem,
    PowerShotItem,
    SpreadShotItem,
    AfterimageItem,
    StunImmunityItem
}
