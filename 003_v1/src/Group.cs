/// <summary>
/// Values 0–2, also named None, Upper and Lower.
/// </summary>
internal enum Group
{
	GroupA,
	GroupB,
	GroupC,
	None = GroupA,
	Upper = GroupB,
	Lower = GroupC
}
