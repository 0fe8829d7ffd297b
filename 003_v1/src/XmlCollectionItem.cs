using System.Xml;

/// <summary>
/// An item of an XmlCollection: saved as one element and loaded back from it.
/// </summary>
internal class XmlCollectionItem : XmlSerializable
{
    internal XmlCollectionItem(XmlSerializable owner, MetadataCache context) : base(owner, context)
    {
    }

    internal virtual void LoadFromXMLNode(XmlElement node)
    {
    }
}
