/// <summary>
/// Values 0–2, also named Equal, NotEqual and NotEqualCStyle.
/// </summary>
internal enum Phase
{
	Initial,
	Middle,
	Final,
	Equal = Initial,
	NotEqual = Middle,
	NotEqualCStyle = Final
}
