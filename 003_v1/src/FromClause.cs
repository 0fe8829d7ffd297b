/// <summary>
/// The data sources of a SELECT's FROM clause.
/// </summary>
internal sealed class FromClause : ColumnContainerList
{
    internal FromClause(MetadataCache context) : base(context)
    {
    }
}
