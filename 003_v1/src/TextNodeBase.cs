/// <summary>
/// Node holding one string that renders through formatter.WriteHeading; subclasses change the
/// rendering or override SetText to intercept writes to Text.
/// </summary>
internal class TextNodeBase : ExtendableNode {
	private string text = "";

	internal string Text {
		get {
			return text;
		}
		set {
			SetText(value);
		}
	}

	public TextNodeBase(MetadataCache cache) : base(cache) {
	}

	public TextNodeBase(MetadataCache cache, string value) : base(cache) {
		Text = value;
	}

	/// <summary>
	/// Sets text to null, not empty, and then releases; afterwards IsEmpty is true and ToString
	/// returns null.
	/// </summary>
	internal void ClearText() {
		text = null;
		Release();
	}

	/// <summary>
	/// Copies the field directly, bypassing SetText, so an override does not see copied values.
	/// </summary>
	internal override void Assign(object source) {
		base.Assign(source);
		if (source is TextNodeBase)
		{
			text = ((TextNodeBase)source).Text;
		}
	}

	internal TextNodeBase CloneText(MetadataCache cache) {
		return (TextNodeBase)CloneForContext(cache);
	}

	internal bool IsEmpty() {
		return string.IsNullOrEmpty(Text);
	}

	protected virtual void SetText(string value) {
		text = value;
	}

	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
		formatter.WriteHeading(Text);
	}

	public override string ToString() {
		return text;
	}
}
