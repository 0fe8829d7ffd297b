/// <summary>
/// Four values 0–3; ModeB and ModeC each have two alias names.
/// </summary>
internal enum Mode
{
	ModeA,
	ModeB,
	ModeC,
	ModeD,
	Solid = ModeA,
	Expanded = ModeB,
	IndentForItems = ModeB,
	Indented = ModeC,
	IndentForBlock = ModeC,
	Wrapped = ModeD
}
