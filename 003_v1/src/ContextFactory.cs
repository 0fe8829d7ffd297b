/// <summary>
/// Delegate that takes a MetadataCache and returns a QueryNode.
/// </summary>
internal delegate QueryNode ContextFactory(MetadataCache sqlContext);
