/// <summary>
/// LightSprite's mode. NONE (0) is a light not set up; LIGHT, HIT and CHARGE are the three spawn
/// modes the class describes.
/// </summary>
public enum LightState
{
    NONE,
    LIGHT,
    HIT,
    CHARGE
}
