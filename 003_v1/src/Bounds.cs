/// <summary>
/// Value type holding three mutable int fields, copied whole on assignment.
/// </summary>
internal struct Bounds
{
	internal int First;
	internal int Second;
	internal int Third;
}
