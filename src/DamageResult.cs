/// <summary>
/// What a hit did to an enemy, as EffectSprite.TakeHit returns it. None: nothing happened
/// (the enemy was already dying). Hit: the hit landed. Blocked and Deflected: a guard stopped it
/// and no damage was done; Charger2 tells a guarded hit it turns aside (Deflected) from one it
/// only blocks.
/// </summary>
public enum DamageResult
{
    None,
    Hit,
    Blocked,
    Deflected
}
