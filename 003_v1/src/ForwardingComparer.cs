/*
 * Sorts IdentifierPath items by handing each pair to the left item's Context for comparison.
 */
using System.Collections;

internal sealed class ForwardingComparer : IComparer
{
	int IComparer.Compare(object x, object y)
	{
		IdentifierPath left = (IdentifierPath)x;
		IdentifierPath right = (IdentifierPath)y;
		return ((QueryNode)left).Context.CompareObjectNameLists(left, right);
	}
}
