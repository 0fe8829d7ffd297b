/*
 * Builds each RefNode directly, and ReleaseNode accepts a node without doing anything.
 */
using System.Collections;

internal sealed class RefNodePool : ArrayList
{
    internal RefNode Create(RefNode parent, int position)
    {
        return new RefNode(parent, position);
    }

    internal void ReleaseNode(RefNode node)
    { }
}
