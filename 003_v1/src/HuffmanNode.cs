/// <summary>
/// Tree node where leaves carry Symbol; DecodeSymbol goes Left on 0 bits.
/// </summary>
internal sealed class HuffmanNode
{
	internal bool IsLeaf;
	internal ushort Symbol;
	internal HuffmanNode Left;
	internal HuffmanNode Right;
}
