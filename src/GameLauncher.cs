#if WINDOWS || XBOX
internal static class GameLauncher
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    private static void Main(string[] args)
    {
        using (MainGame game = new MainGame())
        {
            game.Run();
        }
    }
}
#endif
