/// <summary>
/// NodeList whose typed indexer and helpers cast items to AliasedNode and delegate to the NodeList
/// add, remove, detach and insert methods. Reading an item that is not an AliasedNode throws
/// InvalidCastException.
/// </summary>
internal sealed class TypedNodeList : NodeList {
	internal AliasedNode this[int index] {
		get {
			return GetAliased(index);
		}
		set {
			SetAliased(index, value);
		}
	}

	public TypedNodeList(MetadataCache cache) : base(cache) {
	}

	private AliasedNode GetAliased(int index) {
		return (AliasedNode)Items[index];
	}

	private void SetAliased(int index, AliasedNode node) {
		Items[index] = (ExtendableNode)node;
	}

	internal int AddTyped(AliasedNode node) {
		return AddChild(node);
	}

	internal int RemoveTyped(AliasedNode node) {
		return RemoveChild(node);
	}

	internal AliasedNode DetachTyped(AliasedNode node) {
		return (AliasedNode)DetachChild(node);
	}

	internal AliasedNode DetachTypedAt(int index) {
		return (AliasedNode)DetachChildAt(index);
	}

	internal void InsertTyped(int index, AliasedNode node) {
		InsertChild(index, node);
	}
}
