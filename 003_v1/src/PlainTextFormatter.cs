/// <summary>
/// Variant of TextFormatter whose width push and pop do nothing, so PadLine never indents, and
/// whose BeginBlock only queues a level-3 break instead of writing DefaultMarker.
/// </summary>
internal sealed class PlainTextFormatter : TextFormatter
{
	internal PlainTextFormatter(UpdatableObject parent)
		: base(parent)
	{
		// Replaces the base marker with the same table string that OnNewLine writes.
		DefaultMarker = StringTable.cup(17075);
	}

	protected override void PushWidth(double value)
	{
	}

	protected override void PopWidth()
	{
	}

	internal override void BeginBlock()
	{
		Start();
	}
}
