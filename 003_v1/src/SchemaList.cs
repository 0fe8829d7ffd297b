/// <summary>
/// A list of names, such as the schemas of a filter or a collection's sort order; the names are
/// the QuotableIdentifier items of an IdentifierPath.
/// </summary>
internal sealed class SchemaList : IdentifierPath
{
    internal SchemaList(MetadataCache context) : base(context)
    {
    }

    internal new QuotableIdentifier this[int index]
    {
        get { return (QuotableIdentifier)base[index]; }
    }

    /// <summary>Whether the list holds a name equal to the given one, as the cache compares names.</summary>
    internal bool ContainsName(QuotableIdentifier name)
    {
        for (int index = 0; index < Count; index++)
        {
            if (Context.CompareNames(this[index], name) == 0)
            {
                return true;
            }
        }
        return false;
    }
}
