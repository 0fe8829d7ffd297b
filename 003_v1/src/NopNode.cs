/// <summary>
/// Node that writes no text; rendering only calls formatter.BeginBlock, and NodeList.AddNop and
/// InsertNop create it.
/// </summary>
internal sealed class NopNode : ExtendableNode {
	public NopNode(MetadataCache cache) : base(cache) {
	}

	internal NopNode CloneNop(MetadataCache cache) {
		return (NopNode)CloneForContext(cache);
	}

	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
		formatter.BeginBlock();
	}
}
