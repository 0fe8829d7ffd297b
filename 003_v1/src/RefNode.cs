/// <summary>
/// A reference-counted node holding a parent, an index and a position. A node built with a parent
/// adds a reference to that parent and starts from the parent's index; without a parent its index
/// starts at -1. Advance increments the index and returns the new value. Release decrements the
/// count and, on reaching zero, passes the node to SqlHelpers.RefNodeFactory.ReleaseNode.
/// </summary>
internal sealed class RefNode
{
    /// <summary>
    /// Starts at zero, because the constructor does not count the node itself; only AddRef calls
    /// raise it.
    /// </summary>
    private int refCount;
    private RefNode parent;
    private int index;
    private int position;

    internal RefNode Parent
    {
        get
        {
            return this.parent;
        }
        set
        {
            this.parent = value;
        }
    }

    internal int Index
    {
        get
        {
            return this.index;
        }
        set
        {
            this.index = value;
        }
    }

    internal int Position
    {
        get
        {
            return GetPosition();
        }
        set
        {
            SetPosition(value);
        }
    }

    internal RefNode(RefNode parent, int position)
    {
        this.parent = parent;
        if (this.parent != null)
        {
            this.parent.AddRef();
            // If the parent's index is 3, the child starts at 3, and its first Advance returns 4.
            this.index = this.parent.Index;
        }
        else
        {
            this.index = -1;
        }
        this.Position = position;
    }

    private int GetPosition()
    {
        return this.position;
    }

    private void SetPosition(int value)
    {
        this.position = value;
    }

    internal int Advance()
    {
        this.index++;
        return this.index;
    }

    internal int AddRef()
    {
        this.refCount++;
        return this.refCount;
    }

    internal int Release()
    {
        this.refCount = this.refCount - 1;
        int result = this.refCount;
        // Only the step that lands exactly on zero hands the node on; a further Release makes the
        // count negative without another hand-off.
        if (result == 0)
        {
            SqlHelpers.RefNodeFactory.ReleaseNode(this);
        }
        return result;
    }
}
