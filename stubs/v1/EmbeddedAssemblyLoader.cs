// Stand-in for the hook that resolves the library's hidden embedded resources. Those resources are
// not here, so there is nothing to resolve and the hook installs nothing.
internal static class EmbeddedAssemblyLoader
{
    internal static void HookResourceResolve()
    {
    }
}
