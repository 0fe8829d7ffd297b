/// <summary>
/// Text node that Bind clones into another metadata cache; running it passes its text to the
/// formatter's code writer.
/// </summary>
internal sealed class OperatorNode : TextNodeBase {
    public OperatorNode(MetadataCache cache) : base(cache) {
    }

    public OperatorNode(MetadataCache cache, string text) : base(cache, text) {
    }

    internal OperatorNode Bind(MetadataCache cache) {
        return (OperatorNode) CloneText(cache);
    }

    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
        formatter.WriteCode(Text);
    }
}
