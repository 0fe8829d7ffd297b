/// <summary>
/// A data source named by a reference, such as a table-valued object, written by its name.
/// </summary>
internal class NamedSourceNode : ColumnContainer
{
    internal DatasourceReference Name;

    internal NamedSourceNode(MetadataCache context) : base(context)
    {
    }

    protected override DatasourceReference SourceName
    {
        get { return Name; }
    }
}
