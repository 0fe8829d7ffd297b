/// <summary>
/// A synonym in the metadata: another name for an object, given by its database link (dkj, also
/// set as dkn), schema (dkk) and name (dkl).
/// </summary>
internal sealed class MetadataSynonym : LinkedDataItem
{
    private IdentifierPath link;
    private QuotableIdentifier schema;
    private QuotableIdentifier name;

    public MetadataSynonym(XmlSerializable owner, MetadataCache context) : base(owner, context)
    {
        link = new IdentifierPath(Context);
        schema = new QuotableIdentifier(Context);
        name = new QuotableIdentifier(Context);
    }

    internal IdentifierPath dkj
    {
        get { return link; }
    }

    internal QuotableIdentifier dkk
    {
        get { return schema; }
    }

    internal QuotableIdentifier dkl
    {
        get { return name; }
    }

    internal IdentifierPath dkn
    {
        get { return link; }
        set { link.Assign(value); }
    }

    /// <summary>Reports that the referenced object's names were changed.</summary>
    internal void cjp()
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
        base.Assign(source);
        if (source is MetadataSynonym)
        {
            link.Assign(((MetadataSynonym)source).dkj);
            schema.Assign(((MetadataSynonym)source).dkk);
            name.Assign(((MetadataSynonym)source).dkl);
        }
    }

    internal override string GetXMLItemName()
    {
        return SqlHelpers.amr;
    }

    protected override void LoadFieldsInternal()
    {
        Context.LoadSynonymMetadata(this);
    }
}
