/// <summary>
/// Node whose text is written through the formatter's cased output.
/// </summary>
internal sealed class RawTextNode : TextNodeBase {
    public RawTextNode(MetadataCache cache) : base(cache) {
    }

    public RawTextNode(MetadataCache cache, string text) : base(cache, text) {
    }

    internal RawTextNode Bind(MetadataCache cache) {
        return (RawTextNode) CloneText(cache);
    }

    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
        formatter.WriteCased(Text);
    }
}
