/// <summary>
/// Three values: Unspecified as 0, then Where and Having.
/// </summary>
internal enum ClauseKind
{
	Unspecified,
	Where,
	Having
}
