/// <summary>
/// Field-only record with no behaviour: a Stage, a count, a min/max pair, a label and a
/// description.
/// </summary>
internal sealed class ReportRecord
{
	internal Stage Target;

	internal int Count;

	internal double MinValue;

	internal double MaxValue;

	internal string Label;

	internal string Description;

	public ReportRecord()
	{
	}
}
