/// <summary>
/// A table, view or common table named in a FROM clause.
/// </summary>
internal class FromSource : ColumnContainer
{
    internal DatasourceReference FromObj;
    internal CommonTable ReferencedCommonTable;

    internal FromSource(MetadataCache context) : base(context)
    {
    }

    /// <summary>The metadata item that the source stands for, kept as its MetadataItem.</summary>
    internal LinkedDataItem LinkedItem
    {
        get { return MetadataItem; }
        set { MetadataItem = value; }
    }

    protected override DatasourceReference SourceName
    {
        get { return FromObj; }
    }
}
