/// <summary>
/// Text node that Bind copies into another metadata cache; running it writes its text to the
/// formatter as a line.
/// </summary>
internal sealed class ColumnNode : TextNodeBase {
    public ColumnNode(MetadataCache cache) : base(cache) {
    }

    public ColumnNode(MetadataCache cache, string text) : base(cache, text) {
    }

    internal ColumnNode Bind(MetadataCache cache) {
        return (ColumnNode) CloneText(cache);
    }

    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
        formatter.WriteLine(Text);
    }
}
