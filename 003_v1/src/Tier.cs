/// <summary>
/// Values 0–2 named None, Primary and Secondary, plus Full as 3.
/// </summary>
internal enum Tier
{
	TierA,
	TierB,
	TierC,
	None = TierA,
	Primary = TierB,
	Secondary = TierC,
	Full = 3
}
