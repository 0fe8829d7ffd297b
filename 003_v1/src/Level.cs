/// <summary>
/// Values 0–2, also named Added, Deleted and Removed.
/// </summary>
internal enum Level
{
	Low,
	Medium,
	High,
	Added = Low,
	Deleted = Medium,
	Removed = High
}
