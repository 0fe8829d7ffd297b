/// <summary>
/// Values 0–2, each carrying two alias names from separate sets.
/// </summary>
internal enum Kind
{
	KindA,
	KindB,
	KindC,
	Off = KindA,
	Asc = KindB,
	Desc = KindC,
	None = KindA,
	Inner = KindB,
	LeftOuter = KindC
}
