/// <summary>
/// Two values, Left and Right; None is another name for Left.
/// </summary>
internal enum Alignment
{
	Left,
	Right,
	None = Left
}
