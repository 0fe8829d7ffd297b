/// <summary>
/// Carries an integer that rendering passes to formatter.SetPendingLevel. Assign copies Number from
/// another NumberNode, and the parameterless constructor defaults it to 3.
/// </summary>
internal sealed class NumberNode : ExtendableNode {
	internal int Number;

	public NumberNode(MetadataCache cache) : base(cache) {
		Number = 3;
	}

	public NumberNode(MetadataCache cache, int number) : base(cache) {
		Number = number;
	}

	internal override void Assign(object source) {
		base.Assign(source);
		if (source is NumberNode)
		{
			Number = ((NumberNode)source).Number;
		}
	}

	public NumberNode CloneNumber() {
		return (NumberNode)CloneForContext(Context);
	}

	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
		formatter.SetPendingLevel(Number);
	}
}
