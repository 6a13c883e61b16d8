/// <summary>
/// Game-wide switches read by the sprites.
/// </summary>
public static class GameConfig
{
    /// <summary>
    /// Whether hits throw their extra sparks. Nothing turns it off, so they always show.
    /// </summary>
    public static bool ShowEffects = true;
}
