namespace Core
{
    /// <summary>
    /// A plain text the game only sets and draws; it is an XNTextE with its defaults (left
    /// aligned, scale 1, white).
    /// </summary>
    public class XNText : XNTextE
    {
    }
}
