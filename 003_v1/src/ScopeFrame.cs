/// <summary>
/// One frame in a chain of query scopes. A root frame creates the sources and targets lists, and
/// every child shares its parent's lists instead of copying them, so additions from any frame show
/// in all frames of the chain. Mark records both list lengths, and Rollback hands them to
/// SqlHelpers.ResizeList; before Mark, Rollback does nothing. FilterAliases separately gathers
/// aliased expressions whose alias is a quotable identifier.
/// </summary>
internal sealed class ScopeFrame {
    private bool marked;

    internal ScopeFrame parent;

    public QueryNode scope;

    internal int listMark;

    internal int codeMark;

    internal System.Collections.ArrayList sources;

    internal System.Collections.ArrayList targets;

    internal System.Collections.ArrayList filtered;

    internal ScopeFrame(ScopeFrame parentFrame, QueryNode node) {
        parent = parentFrame;
        scope = node;
        marked = false;
        if (parentFrame == null) {
            InitLists();
            filtered = null;
            return;
        }
        // These are the same list objects as the parent's, so a rollback in this frame also
        // changes what the parent sees.
        sources = parentFrame.sources;
        targets = parentFrame.targets;
        filtered = null;
    }

    internal void InitLists() {
        sources = new System.Collections.ArrayList();
        targets = new System.Collections.ArrayList();
    }

    internal void Mark() {
        marked = true;
        listMark = sources.Count;
        codeMark = targets.Count;
    }

    internal void Rollback() {
        if (marked) {
            SqlHelpers.ResizeList(sources, listMark, false);
            SqlHelpers.ResizeList(targets, codeMark, false);
        }
    }

    internal void AddSource(CommonTable table) {
        sources.Add(table);
    }

    internal void AddSources(System.Collections.ArrayList tables) {
        sources.AddRange(tables);
    }

    internal void AddTarget(ColumnContainer container) {
        targets.Add(container);
    }

    internal void AddTargets(System.Collections.ArrayList containers) {
        targets.AddRange(containers);
    }

    /// <summary>
    /// Nested container lists are flattened recursively, so only leaf containers are added; a null
    /// list adds nothing.
    /// </summary>
    internal void CollectTargets(ColumnContainerList list) {
        if (list != null) {
            for (int i = 0; i < list.Count; i++) {
                ColumnContainer item = list.Items[i];
                if (item is ColumnContainerList) {
                    CollectTargets((ColumnContainerList) item);
                    continue;
                }
                AddTarget(item);
            }
        }
    }

    internal void FilterAliases(EntryList entries) {
        // Each call replaces the earlier result. Entries that are not aliased expressions, have no
        // alias, or have an alias that is not a QuotableIdentifier are skipped.
        filtered = new System.Collections.ArrayList();
        for (int i = 0; i < entries.Count; i++) {
            ColumnBase entry = entries[i];
            AliasedExpressionNode node = entry as AliasedExpressionNode;
            if (node != null) {
                AliasedNode alias = node.Alias;
                if (alias != null) {
                    if (node.Alias.Alias != null) {
                        if (node.Alias.Alias is QuotableIdentifier) {
                            filtered.Add(entry);
                        }
                    }
                }
            }
        }
    }
}
