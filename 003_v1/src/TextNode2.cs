/// <summary>
/// Text-bearing node that renders its text as a heading. Text starts as an empty string.
/// </summary>
internal class TextNode2 : ExtendableNode {
	private string text = "";

	internal string Text {
		get {
			return text;
		}
		set {
			SetText(value);
		}
	}

	public TextNode2(MetadataCache cache) : base(cache) {
	}

	public TextNode2(MetadataCache cache, string value) : base(cache) {
		Text = value;
	}

	/// <summary>
	/// Sets text to null, which ToString then returns as null; IsEmpty still reports true.
	/// </summary>
	internal void ClearText() {
		text = null;
		Release();
	}

	/// <summary>
	/// Copies the field directly, bypassing SetText, so any SetText override does not run during
	/// Assign.
	/// </summary>
	internal override void Assign(object source) {
		base.Assign(source);
		if (source is TextNode2)
		{
			text = ((TextNode2)source).Text;
		}
	}

	internal TextNode2 CloneText(MetadataCache cache) {
		return (TextNode2)CloneForContext(cache);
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
