// Stand-in for the string table through which the library reads its own strings, which are hidden
// from a reader. The table is not here and is not decoded: each read returns a placeholder that
// names the id asked for and nothing of the text.
internal static class StringTable
{
    private static string Lookup2(int id)
    {
        return "#" + id;
    }

    internal static string cup(int id)
    {
        return Lookup2(id);
    }

    internal static string Get(int id)
    {
        return Lookup2(id);
    }

    internal static string GetString(int id)
    {
        return Lookup2(id);
    }

    internal static string Lookup(int id)
    {
        return Lookup2(id);
    }
}
