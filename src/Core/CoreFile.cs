namespace Core.File
{
    /// <summary>
    /// CountdownScreen imports Core.File but uses nothing from it. C# only knows a namespace that
    /// declares a type, so this empty type keeps that using directive valid.
    /// </summary>
    internal static class CoreFileNamespace
    {
    }
}
