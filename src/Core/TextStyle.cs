namespace Core
{
    /// <summary>
    /// How a floating message is started (Messages.Spawn): Standard at its scale, Stretched with
    /// its height starting at a tenth of its width scale, Emphasis for highlighted messages.
    /// </summary>
    public enum TextStyle
    {
        Standard,
        Stretched,
        Emphasis
    }
}
