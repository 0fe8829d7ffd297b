/// <summary>
/// Text node that renders its Text through formatter.WriteRaw instead of TextNodeBase's
/// WriteHeading; NodeList's Name helpers append it.
/// </summary>
internal sealed class QuotedTextNode : TextNodeBase {
	public QuotedTextNode(MetadataCache cache) : base(cache) {
	}

	public QuotedTextNode(MetadataCache cache, string value) : base(cache, value) {
	}

	internal QuotedTextNode CloneQuoted(MetadataCache cache) {
		return (QuotedTextNode)CloneText(cache);
	}

	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
		formatter.WriteRaw(Text);
	}
}
