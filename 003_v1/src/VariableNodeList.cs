/// <summary>
/// NamedNodeList narrowed to QuotableIdentifier items, with ElementType set to match; its members
/// cast and delegate to the named-node methods.
/// </summary>
internal sealed class VariableNodeList : NamedNodeList {
	internal QuotableIdentifier this[int index] {
		get {
			return GetVariable(index);
		}
		set {
			SetVariable(index, value);
		}
	}

	public VariableNodeList(MetadataCache cache) : base(cache) {
		ElementType = typeof(QuotableIdentifier);
	}

	private QuotableIdentifier GetVariable(int index) {
		// base[index] goes through NamedNodeList's TextNodeBase indexer before this cast to
		// QuotableIdentifier.
		return (QuotableIdentifier)base[index];
	}

	private void SetVariable(int index, QuotableIdentifier variable) {
		base[index] = variable;
	}

	internal int AddVariable(QuotableIdentifier variable) {
		return AddNamed(variable);
	}

	internal int RemoveVariable(QuotableIdentifier variable) {
		return RemoveNamed(variable);
	}

	public QuotableIdentifier DetachVariable(QuotableIdentifier variable) {
		return (QuotableIdentifier)DetachNamed(variable);
	}

	internal QuotableIdentifier DetachVariableAt(int index) {
		return (QuotableIdentifier)DetachNamedAt(index);
	}

	internal void InsertVariable(int index, QuotableIdentifier variable) {
		InsertNamed(index, variable);
	}

	/// <summary>
	/// Matches through Context.CompareNames instead of the CompareNamedObjects used by IndexOfNode.
	/// Returns the first index where it reports 0, or -1.
	/// </summary>
	internal int IndexOfVariable(QuotableIdentifier variable) {
		for (int i = 0; i < Count; i++)
		{
			if (Context.CompareNames(variable, this[i]) == 0)
			{
				return i;
			}
		}
		return -1;
	}
}
