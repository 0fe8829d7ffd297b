/*
 * Hands out a new RefNodeList on each call, and clears a returned list, which releases its nodes.
 */
using System.Collections;

internal sealed class RefNodeListPool : ArrayList
{
    internal RefNodeList Acquire()
    {
        return new RefNodeList();
    }

    internal void Return(RefNodeList list)
    {
        list.Clear();
    }
}
