/// <summary>
/// Three values: Global as 0, then Local and Shared.
/// </summary>
internal enum Scope
{
	Global,
	Local,
	Shared
}
