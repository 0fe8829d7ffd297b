/// <summary>
/// Three values: Primary as 0, then Secondary and Tertiary.
/// </summary>
internal enum Role
{
	Primary,
	Secondary,
	Tertiary
}
