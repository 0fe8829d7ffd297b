/// <summary>
/// Holds the literal/length and distance trees that InflateBlock decodes with.
/// </summary>
internal sealed class HuffmanTrees
{
	internal HuffmanNode LiteralTree;
	internal HuffmanNode DistanceTree;
}
