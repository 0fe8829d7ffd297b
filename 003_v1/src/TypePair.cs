/// <summary>
/// Holds a source and a target Type, both null until set.
/// </summary>
internal sealed class TypePair {
	internal System.Type SourceType;

	internal System.Type TargetType;

	public TypePair() {
	}
}
