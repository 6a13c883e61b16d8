/// <summary>
/// A status mode as ModeSelector keeps it: None, or one of four modes in ModeSelector's order of
/// priority (Marked first). Hero.ActivateMode names what each does to the hero; ExplosiveContainer
/// picks one of the values 2 to 4 at random.
/// </summary>
public enum AttackType
{
    None,
    Marked,
    Stunned,
    Slowed,
    Blasted
}
