/// <summary>
/// Delegate building an XmlSerializable from a parent and a MetadataCache.
/// </summary>
internal delegate XmlSerializable ParentFactory(XmlSerializable parent, MetadataCache sqlContext);
