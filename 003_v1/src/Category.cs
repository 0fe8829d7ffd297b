/// <summary>
/// Three categories; CategoryA is 0, the default.
/// </summary>
internal enum Category
{
	CategoryA,
	CategoryB,
	CategoryC
}
