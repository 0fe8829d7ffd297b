/// <summary>
/// List of TextNode2 items that can be searched by text or through context name comparison.
/// </summary>
internal class NamedNodeList : NodeList {
	internal TextNode2 this[int index] {
		get {
			return (TextNode2)Items[index];
		}
		set {
			Items[index] = (ExtendableNode)value;
		}
	}

	public NamedNodeList(MetadataCache cache) : base(cache) {
		ElementType = typeof(ExtendableNode);
	}

	internal int AddNamed(TextNode2 node) {
		return AddChild(node);
	}

	internal int RemoveNamed(TextNode2 node) {
		return RemoveChild(node);
	}

	public TextNode2 DetachNamed(TextNode2 node) {
		return (TextNode2)DetachChild(node);
	}

	internal TextNode2 DetachNamedAt(int index) {
		return (TextNode2)DetachChildAt(index);
	}

	internal void InsertNamed(int index, TextNode2 node) {
		InsertChild(index, node);
	}

	/// <summary>
	/// Case-insensitive match on Text that returns the first hit, or -1 when nothing matches.
	/// </summary>
	internal int IndexOfName(string name) {
		for (int i = 0; i < Count; i++)
		{
			if (string.Compare(name, this[i].Text, true) == 0)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Equality here is decided by Context.CompareNamedObjects, not by reference.
	/// </summary>
	internal int IndexOfNode(TextNode2 node) {
		for (int i = 0; i < Count; i++)
		{
			if (Context.CompareNamedObjects(node, this[i]) == 0)
			{
				return i;
			}
		}
		return -1;
	}
}
