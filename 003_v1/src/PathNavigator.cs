/// <summary>
/// Walks a Scanner's token list along a chain of reference nodes for subclasses that fill in the
/// Set/Get pairs for selection, filter, order, group, having, projection and container. SetRoot
/// lays out the path from the outermost ancestor down to the given node and resets every cursor to
/// -1. After that, NextEntry steps along the path and Advance steps along the tokens. The Remove
/// helpers filter candidate node lists in place by the token just after each node, release what
/// they drop and report whether anything is left. The path list comes from a shared pool when the
/// navigator is built and goes back to it in the finalizer.
/// </summary>
internal abstract class PathNavigator {
    private MetadataCache owner;
    protected Scanner scanner;
    protected int depth;
    protected bool enabled = true;
    protected bool suppressed;
    protected int index;
    protected QueryParameter current;
    protected int position;
    protected RefNodeList path;
    internal int rank;

    internal MetadataCache Owner {
        get {
            return owner;
        }
    }

    /// <summary>
    /// One more than depth, so it is 0 right after SetRoot sets depth to -1 and grows as PruneBelow
    /// records deeper kept nodes.
    /// </summary>
    internal int Level {
        get {
            return ComputeLevel();
        }
    }

    [System.ComponentModel.DefaultValue(true)]
    internal bool IsEnabled {
        get {
            return enabled;
        }
        set {
            enabled = value;
        }
    }

    [System.ComponentModel.DefaultValue(false)]
    internal bool IsSuppressed {
        get {
            return suppressed;
        }
        set {
            suppressed = value;
        }
    }

    internal PathNavigator(Scanner tokenScanner, MetadataCache cache) {
        scanner = tokenScanner;
        owner = cache;
        // The list is borrowed from SqlHelpers.ListPool and stays owned by this navigator until
        // the finalizer hands it back.
        path = SqlHelpers.ListPool.Acquire();
    }

    ~PathNavigator() {
        // The finalizer runs only when the garbage collector reclaims the navigator, so the pooled
        // list is not returned any earlier.
        SqlHelpers.ListPool.Return(path);
        path = null;
    }

    internal abstract void SetPath(RefNodeList nodes);

    /// <summary>
    /// Keeps only nodes whose following token has a ParamPosition listed in ids. The loop runs
    /// backwards so that removing index i never shifts an entry not yet visited. For example, with
    /// ids {3,5} and following positions 3, 4, 5, the middle node is released and the result is
    /// true. An empty list returns false at once.
    /// </summary>
    protected bool RemoveByIds(RefNodeList nodes, int[] ids) {
        int count = nodes.Count;
        if (count == 0) {
            return false;
        }
        for (int i = nodes.Count - 1; i >= 0; i--) {
            RefNode node = (RefNode) nodes[i];
            QueryParameter token = scanner.GetToken(node.Index + 1);
            if (System.Array.IndexOf(ids, token.ParamPosition) == -1) {
                nodes.RemoveAndRelease(i);
            }
        }
        return nodes.Count > 0;
    }

    /// <summary>
    /// Keeps only nodes whose following token is at exactly the given position and releases the
    /// rest; it returns false for an empty list or when nothing matches.
    /// </summary>
    protected bool RemoveById(RefNodeList nodes, int id) {
        int count = nodes.Count;
        if (count == 0) {
            return false;
        }
        for (int i = nodes.Count - 1; i >= 0; i--) {
            RefNode node = (RefNode) nodes[i];
            QueryParameter token = scanner.GetToken(node.Index + 1);
            if (token.ParamPosition != id) {
                nodes.RemoveAndRelease(i);
            }
        }
        return nodes.Count > 0;
    }

    /// <summary>
    /// Drops nodes whose following token's position appears in ids and keeps all others, which is
    /// the reverse of RemoveByIds.
    /// </summary>
    protected bool RemoveUnlisted(RefNodeList nodes, int[] ids) {
        int count = nodes.Count;
        if (count == 0) {
            return false;
        }
        for (int i = nodes.Count - 1; i >= 0; i--) {
            RefNode node = (RefNode) nodes[i];
            QueryParameter token = scanner.GetToken(node.Index + 1);
            if (System.Array.IndexOf(ids, token.ParamPosition) >= 0) {
                nodes.RemoveAndRelease(i);
            }
        }
        return nodes.Count > 0;
    }

    /// <summary>
    /// The opposite of RemoveById: drops nodes whose following token has the id.
    /// </summary>
    protected bool RemoveCurrentId(RefNodeList nodes, int id) {
        int count = nodes.Count;
        if (count == 0) {
            return false;
        }
        for (int i = nodes.Count - 1; i >= 0; i--) {
            RefNode node = (RefNode) nodes[i];
            QueryParameter token = scanner.GetToken(node.Index + 1);
            if (token.ParamPosition == id) {
                nodes.RemoveAndRelease(i);
            }
        }
        return nodes.Count > 0;
    }

    /// <summary>
    /// Drops nodes whose following token's ParamName is in names. Array.IndexOf compares strings
    /// with ordinary equality, so case must match.
    /// </summary>
    protected bool RemoveByNames(RefNodeList nodes, string[] names) {
        int count = nodes.Count;
        if (count == 0) {
            return false;
        }
        for (int i = nodes.Count - 1; i >= 0; i--) {
            RefNode node = (RefNode) nodes[i];
            QueryParameter token = scanner.GetToken(node.Index + 1);
            if (System.Array.IndexOf(names, token.ParamName) >= 0) {
                nodes.RemoveAndRelease(i);
            }
        }
        return nodes.Count > 0;
    }

    /// <summary>
    /// Same test as RemoveUnlisted, but it reads the token two places after each node instead of
    /// one.
    /// </summary>
    protected bool RemoveByIdsAtDepth(RefNodeList nodes, int[] ids) {
        int count = nodes.Count;
        if (count == 0) {
            return false;
        }
        for (int i = nodes.Count - 1; i >= 0; i--) {
            RefNode node = (RefNode) nodes[i];
            QueryParameter token = scanner.GetToken(node.Index + 2);
            if (System.Array.IndexOf(ids, token.ParamPosition) >= 0) {
                nodes.RemoveAndRelease(i);
            }
        }
        return nodes.Count > 0;
    }

    /// <summary>
    /// Each node is replaced in place by a factory copy shifted by offset. The old node gives up
    /// its reference and the copy takes one, so the list keeps exactly one reference per slot.
    /// </summary>
    internal void RemapEntries(RefNodeList nodes, int offset) {
        if (nodes.Count == 0) {
            return;
        }
        for (int i = 0; i < nodes.Count; i++) {
            RefNode source = (RefNode) nodes[i];
            RefNode mapped = SqlHelpers.NodeFactory.Create(source, offset);
            source.Release();
            mapped.AddRef();
            nodes[i] = mapped;
        }
    }

    /// <summary>
    /// Unlike RemapEntries, the source list is left unchanged, and target gains a retained shifted
    /// copy of each source node in order.
    /// </summary>
    internal void AppendMapped(RefNodeList target, RefNodeList source, int offset) {
        if (source.Count == 0) {
            return;
        }
        int i = 0;
        while (i < source.Count) {
            target.AddRetained(SqlHelpers.NodeFactory.Create((RefNode) source[i], offset));
            i++;
        }
    }

    internal abstract void SetSelection(RefNodeList nodes);

    internal void Advance() {
        // index is -1 after SetRoot, so the first call reads token 0. Past the end, GetToken keeps
        // returning the last token.
        index++;
        current = scanner.GetToken(index);
    }

    internal abstract SimpleQuery GetPathEntry();

    private int ComputeLevel() {
        return depth + 1;
    }

    /// <summary>
    /// Each node's Advance result is used as a token index. Nodes whose token matches id are kept,
    /// and depth rises to the largest Index among them. All other nodes are released.
    /// </summary>
    internal void PruneBelow(RefNodeList nodes, int id) {
        if (nodes.Count == 0) {
            return;
        }
        for (int i = nodes.Count - 1; i >= 0; i--) {
            RefNode node = (RefNode) nodes[i];
            QueryParameter token = scanner.GetToken(node.Advance());
            if (token.ParamPosition == id) {
                if (node.Index > depth) {
                    depth = node.Index;
                }
            } else {
                nodes.RemoveAndRelease(i);
            }
        }
    }

    internal abstract DatasourceReference GetSelection();

    internal void SetRoot(RefNode root) {
        path.Clear();
        // Walking up through Parent and inserting at 0 puts the outermost ancestor first and root
        // last.
        for (RefNode node = root; node != null; node = node.Parent) {
            path.InsertRetained(0, node);
        }
        // All cursors restart at -1, so the next NextEntry or Advance reads element 0.
        position = -1;
        current = null;
        index = -1;
        depth = -1;
    }

    internal abstract void SetFilter(RefNodeList nodes);

    internal abstract Expression GetFilter();

    /// <summary>
    /// Joins positions from root to node with dots, so positions of more than one digit stay apart.
    /// </summary>
    internal static string BuildPath(RefNode node) {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        // For a root at position 2 whose child is at position 10, building from the child gives
        // "10", then ".10", then "2.10".
        while (node != null) {
            if (builder.Length > 0)
                builder.Insert(0, '.');
            builder.Insert(0, node.Position.ToString());
            node = node.Parent;
        }
        return builder.ToString();
    }

    internal abstract void SetOrder(RefNodeList nodes);

    internal abstract ColumnBase GetOrder();

    internal RefNode NextEntry() {
        // The first call after SetRoot returns the outermost ancestor.
        position++;
        return (RefNode) path[position];
    }

    internal bool IsVisible(int value) {
        return true;
    }

    internal abstract void SetGroup(RefNodeList nodes);

    internal abstract Expression GetGroup();

    internal abstract void SetHaving(RefNodeList nodes);

    internal abstract ColumnContainer GetContainer();

    internal abstract void SetProjection(RefNodeList nodes);

    internal abstract QuotableIdentifier GetProjection();

    internal abstract void SetContainer(RefNodeList nodes);

    internal abstract QueryBase GetTarget();
}
