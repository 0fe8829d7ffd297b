/// <summary>
/// Values 0–2, with First aliasing Bold and Last aliasing Italic.
/// </summary>
internal enum Style
{
	Plain,
	Bold,
	Italic,
	First = Bold,
	Last = Italic
}
