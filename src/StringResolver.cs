using System.Globalization;

/// <summary>
/// Stand-in for the lookup the game hides its strings behind. The strings themselves are not
/// recovered: each id resolves to a token made from its decimal text, so screens show tokens and
/// content files are named by them.
/// </summary>
static class StringResolver
{
    public static string ResolveString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
