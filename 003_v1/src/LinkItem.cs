/// <summary>
/// A view in the metadata; its fields are loaded by the cache's view loader.
/// </summary>
internal sealed class LinkItem : LinkedDataItem
{
    public LinkItem(XmlSerializable owner, MetadataCache context) : base(owner, context)
    {
    }

    internal override string GetXMLItemName()
    {
        return SqlHelpers.XmlLinkItemTag;
    }

    protected override void LoadFieldsInternal()
    {
        Context.LoadViewMetadata(this);
    }
}
