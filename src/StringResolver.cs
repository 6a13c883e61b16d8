using System.Globalization;

/// <summary>
/// The lookup the game names its strings by. Each id resolves to a token made from its decimal
/// text, so screens show tokens and content files are named by them.
/// </summary>
static class StringResolver
{
    public static string ResolveString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
