/// <summary>
/// The expressions of a SELECT's GROUP BY clause, written after its keyword.
/// </summary>
internal sealed class GroupByClause : NodeList
{
    internal GroupByClause(MetadataCache context) : base(context)
    {
    }

    internal void WriteKeyword(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.WriteCased("GROUP BY");
    }
}
