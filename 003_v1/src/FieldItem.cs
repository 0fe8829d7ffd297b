/// <summary>
/// A table in the metadata; its fields are loaded by the cache's table loader.
/// </summary>
internal sealed class FieldItem : LinkedDataItem
{
    public FieldItem(XmlSerializable owner, MetadataCache context) : base(owner, context)
    {
    }

    internal override string GetXMLItemName()
    {
        return SqlHelpers.XmlFieldItemTag;
    }

    protected override void LoadFieldsInternal()
    {
        Context.LoadTableMetadata(this);
    }
}
