/// <summary>
/// Values 0–2, each with alias names, plus Custom as 3.
/// </summary>
internal enum Category
{
	CategoryA,
	CategoryB,
	CategoryC,
	Auto = CategoryA,
	Left = CategoryA,
	Never = CategoryB,
	None = CategoryB,
	Always = CategoryC,
	Custom = 3
}
