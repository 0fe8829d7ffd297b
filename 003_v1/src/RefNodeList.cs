/*
 * An ArrayList of RefNode objects that ties list membership to reference counts. The Retained
 * methods call AddRef on entry, while RemoveAndRelease and Clear call Release on exit; the
 * protected methods change the list without touching counts. CopyFrom shares nodes by adding a
 * reference to each one. AssignFrom moves nodes out of another list, leaving their counts
 * unchanged and emptying the source.
 */
using System.Collections;

internal sealed class RefNodeList : ArrayList
{
    private RefNode GetNode(int index)
    {
        return (RefNode) this[index];
    }

    private void SetNode(int index, RefNode node)
    {
        this[index] = node;
    }

    protected int AddNode(RefNode node)
    {
        return base.Add(node);
    }

    protected void InsertNode(int index, RefNode node)
    {
        base.Insert(index, node);
    }

    protected void RemoveNodeAt(int index)
    {
        base.RemoveAt(index);
    }

    protected void ClearNodes()
    {
        base.Clear();
    }

    internal int AddRetained(RefNode node)
    {
        node.AddRef();
        return base.Add(node);
    }

    internal void InsertRetained(int index, RefNode node)
    {
        node.AddRef();
        base.Insert(index, node);
    }

    internal void RemoveAndRelease(int index)
    {
        RefNode node = (RefNode) this[index];
        base.RemoveAt(index);
        node.Release();
    }

    public override void Clear()
    {
        // Each slot is set to null before its node is released, and null slots are skipped, so
        // padding left by AssignFrom is harmless.
        for (int i = this.Count - 1;
            i >= 0;
            i--)
        {
            RefNode node = (RefNode) this[i];
            this[i] = null;
            if (node != null)
            {
                node.Release();
            }
        }
        base.Clear();
    }

    internal void AddRangeRetained(RefNodeList other)
    {
        // Capacity is raised once to the combined size, for example 3 + 5 = 8, rather than growing
        // during the adds; null entries in the other list are skipped.
        if (this.Capacity < other.Count + this.Count)
        {
            this.Capacity = other.Count + this.Count;
        }
        for (int i = 0; i < other.Count; i++)
        {
            RefNode node = (RefNode) other[i];
            if (node != null)
            {
                this.AddRetained(node);
            }
        }
    }

    internal void CopyFrom(RefNodeList other)
    {
        this.Clear();
        if (this.Capacity < other.Count)
        {
            this.Capacity = other.Count;
        }
        for (int i = 0; i < other.Count; i++)
        {
            this.AddRetained((RefNode) other[i]);
        }
    }

    internal void AssignFrom(RefNodeList other)
    {
        this.Clear();
        // Clear leaves Count at 0, so this pads with nulls up to the other list's size, for
        // example 4 nulls for 4 nodes, which the loop below then overwrites.
        if (this.Count < other.Count)
        {
            for (int i = this.Count; i < other.Count; i++)
            {
                base.Add(null);
            }
        }
        for (int i = 0; i < other.Count; i++)
        {
            this[i] = other[i];
        }
        // The source is emptied without Release, so each moved node keeps its count and is now
        // held by this list alone.
        other.ClearNodes();
    }
}
