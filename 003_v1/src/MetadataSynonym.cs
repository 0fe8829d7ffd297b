/// <summary>
/// A synonym in the metadata: another name for an object, given by its database link, schema and
/// name.
/// </summary>
internal sealed class MetadataSynonym : LinkedDataItem
{
    /// <summary>
    /// The three name parts are created once in the constructor and kept for the object's life: the
    /// ObjectLink setter and Assign pass values to these objects' own Assign methods instead of
    /// replacing the fields.
    /// </summary>
    private IdentifierPath link;
    private QuotableIdentifier schema;
    private QuotableIdentifier name;

    public MetadataSynonym(XmlSerializable owner, MetadataCache context) : base(owner, context)
    {
        link = new IdentifierPath(Context);
        schema = new QuotableIdentifier(Context);
        name = new QuotableIdentifier(Context);
    }

    internal QuotableIdentifier ObjectSchema
    {
        get { return schema; }
    }

    internal QuotableIdentifier ObjectName
    {
        get { return name; }
    }

    internal IdentifierPath ObjectLink
    {
        get { return link; }
        set { link.Assign(value); }
    }

    /// <summary>Reports that the referenced object's names were changed.</summary>
    internal void OnNamesChanged()
    {
        RequestUpdate();
    }

    public override void Dispose()
    {
        link.ReleaseItems();
        schema.Release();
        name.Release();
        base.Dispose();
    }

    internal override void Assign(object source)
    {
        // The base state is assigned for any source, but the three name parts only when the source
        // is itself a synonym. Assigning another kind of item therefore leaves the link, schema
        // and name as they were.
        base.Assign(source);
        if (source is MetadataSynonym)
        {
            link.Assign(((MetadataSynonym)source).ObjectLink);
            schema.Assign(((MetadataSynonym)source).ObjectSchema);
            name.Assign(((MetadataSynonym)source).ObjectName);
        }
    }

    internal override string GetXMLItemName()
    {
        return SqlHelpers.XmlSynonymTag;
    }

    protected override void LoadFieldsInternal()
    {
        // Tables and views use the cache's table and view loaders; a synonym's fields come from
        // the cache's synonym loader, which is given this object.
        Context.LoadSynonymMetadata(this);
    }
}
