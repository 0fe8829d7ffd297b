/// <summary>
/// Values 0–2, also named Auto, None and Always.
/// </summary>
internal enum Choice
{
	ChoiceA,
	ChoiceB,
	ChoiceC,
	Auto = ChoiceA,
	None = ChoiceB,
	Always = ChoiceC
}
