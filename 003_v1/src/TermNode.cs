/// <summary>
/// Text node that Bind clones into another metadata cache; running it passes its text to the
/// formatter's item writer.
/// </summary>
internal sealed class TermNode : TextNodeBase {
    public TermNode(MetadataCache cache) : base(cache) {
    }

    public TermNode(MetadataCache cache, string text) : base(cache, text) {
    }

    internal TermNode Bind(MetadataCache cache) {
        return (TermNode) CloneText(cache);
    }

    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
        formatter.WriteItem(Text);
    }
}
