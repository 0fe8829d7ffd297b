/// <summary>
/// List of TextNodeBase items that can be searched by text or through context name comparison.
/// </summary>
internal class NamedNodeList : NodeList {
	/// <summary>
	/// Casts the stored item to TextNodeBase, so an item of another type throws
	/// InvalidCastException.
	/// </summary>
	internal TextNodeBase this[int index] {
		get {
			return (TextNodeBase)Items[index];
		}
		set {
			Items[index] = (ExtendableNode)value;
		}
	}

	/// <summary>
	/// ElementType stays ExtendableNode here; VariableNodeList narrows it to QuotableIdentifier.
	/// </summary>
	public NamedNodeList(MetadataCache cache) : base(cache) {
		ElementType = typeof(ExtendableNode);
	}

	internal int AddNamed(TextNodeBase node) {
		return AddChild(node);
	}

	internal int RemoveNamed(TextNodeBase node) {
		return RemoveChild(node);
	}

	public TextNodeBase DetachNamed(TextNodeBase node) {
		return (TextNodeBase)DetachChild(node);
	}

	internal TextNodeBase DetachNamedAt(int index) {
		return (TextNodeBase)DetachChildAt(index);
	}

	internal void InsertNamed(int index, TextNodeBase node) {
		InsertChild(index, node);
	}

	/// <summary>
	/// Returns the index of the first item whose Text equals name ignoring case, or -1;
	/// string.Compare with true compares in the current culture.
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
	/// A match is whatever Context.CompareNamedObjects reports as 0, not reference identity; the
	/// first match wins, and -1 means none.
	/// </summary>
	internal int IndexOfNode(TextNodeBase node) {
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
