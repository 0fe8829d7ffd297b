/// <summary>
/// Values 0–4, also named Text, LineBreak, Indent, PushWidth and PopWidth.
/// </summary>
internal enum Stage
{
	StageA,
	StageB,
	StageC,
	StageD,
	StageE,
	Text = StageA,
	LineBreak = StageB,
	Indent = StageC,
	PushWidth = StageD,
	PopWidth = StageE
}
