/// <summary>
/// Defines nodes of a query clause tree, each writing its own text into a TextFormatter: join
/// keyword renderers, index and limit nodes, column references and their list, sort expressions,
/// select-list entries and literal text. Each node's Assign calls base.Assign first and then copies
/// only its own fields, so copying a whole node relies on that chain running from the top type
/// down. Rendering goes through Render or ExecuteExtensionCore, which write string-table keywords
/// with WriteCased and call Start between tokens. Formatter settings (TopMargin, BottomMargin,
/// Justify, Bold, Enabled) and Context.DatabaseSource decide which optional keywords and quotes
/// appear. In Bold mode a column with a binding is written as a copy of that binding expression,
/// and AliasedExpressionNode then adds an alias carrying the column's name.
/// </summary>
class KeywordNodeBase : ClauseNode
{
    /// <summary>
    /// Only matters in WriteJoinKeywords. When true and TopMargin is neither Auto nor Always, the
    /// optional keyword is written. When false, it is written only if the database source requires
    /// it or TopMargin is Always.
    /// </summary>
    internal bool OuterKeywordPending;
    internal KeywordNodeBase(MetadataCache cache) : base(cache)
    {
    }
    /// <summary>
    /// The flag is copied only from another KeywordNodeBase. Any other source leaves the current
    /// value as it is.
    /// </summary>
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is KeywordNodeBase)
        {
            OuterKeywordPending = ((KeywordNodeBase)source).OuterKeywordPending;
        }
    }

    /// <summary>
    /// Decides whether to write the optional keyword. Writing is skipped only when the flag is off
    /// or TopMargin is Auto, and also no database source requires the keyword and TopMargin is not
    /// Always. Example: flag true and TopMargin Always gives a write. Flag false, a source that
    /// does not require the keyword, and TopMargin Auto gives nothing.
    /// </summary>
    protected void WriteJoinKeywords(TextFormatter formatter, TransitionSettings settings)
    {
        if (!OuterKeywordPending || formatter.TopMargin == Choice.Auto)
        {
            bool mandatory = Context.DatabaseSource != null && Context.DatabaseSource.IsOuterKeywordInLinksMandatory();
            if (!mandatory && formatter.TopMargin != Choice.Always)
                return;
        }
        // Start after the keyword keeps it apart from the closing keyword the caller writes next.
        formatter.WriteCased(StringTable.GetString(22960));
        formatter.Start();
    }
}
/// <summary>
/// Writes its leading keyword, then the optional keyword from WriteJoinKeywords, then the closing
/// keyword. It reports both an outer and an inner join as required, unlike OuterJoinRenderer and
/// InnerJoinRenderer, which each report one.
/// </summary>
class OuterKeywordRenderer : KeywordNodeBase
{
    internal OuterKeywordRenderer(MetadataCache cache) : base(cache)
    {
    }
    internal override void Render(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.WriteCased(StringTable.GetString(22974));
        formatter.Start();
        WriteJoinKeywords(formatter, settings);
        formatter.WriteCased(StringTable.GetString(22965));
    }
    internal override bool IsOuterJoinRequired()
    {
        return true;
    }
    internal override bool IsInnerJoinRequired()
    {
        return true;
    }
}
/// <summary>
/// Does not derive from KeywordNodeBase, so it has its own flag and is controlled by BottomMargin
/// rather than TopMargin.
/// </summary>
class InnerKeywordRenderer : ClauseNode
{
    internal bool InnerJoinEnabled;
    internal InnerKeywordRenderer(MetadataCache cache) : base(cache)
    {
        // Defaults to true, so a new node writes its keyword whenever BottomMargin is not Auto.
        InnerJoinEnabled = true;
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is InnerKeywordRenderer)
        {
            InnerJoinEnabled = ((InnerKeywordRenderer)source).InnerJoinEnabled;
        }
    }
    internal override void Render(TextFormatter formatter, TransitionSettings settings)
    {
        bool write = true;
        // Same rule as WriteJoinKeywords, applied to BottomMargin. When the flag is off or
        // BottomMargin is Auto, the keyword is written only if the database source requires it or
        // BottomMargin is Always.
        if (!InnerJoinEnabled || formatter.BottomMargin == Choice.Auto)
        {
            bool mandatory = Context.DatabaseSource != null && Context.DatabaseSource.IsInnerKeywordInLinksMandatory();
            write = mandatory || formatter.BottomMargin == Choice.Always;
        }
        if (write)
        {
            formatter.WriteCased(StringTable.GetString(22917));
            formatter.Start();
        }
        // The closing keyword is written whether or not the optional one was.
        formatter.WriteCased(StringTable.GetString(22965));
    }
}
/// <summary>
/// Same output pattern as OuterKeywordRenderer with its own leading keyword. It overrides only
/// IsOuterJoinRequired.
/// </summary>
class OuterJoinRenderer : KeywordNodeBase
{
    internal OuterJoinRenderer(MetadataCache cache) : base(cache)
    {
    }
    internal override void Render(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.WriteCased(StringTable.GetString(22915));
        formatter.Start();
        WriteJoinKeywords(formatter, settings);
        formatter.WriteCased(StringTable.GetString(22965));
    }
    internal override bool IsOuterJoinRequired()
    {
        return true;
    }
}
/// <summary>
/// Same output pattern with its own leading keyword. It overrides only IsInnerJoinRequired.
/// </summary>
class InnerJoinRenderer : KeywordNodeBase
{
    internal InnerJoinRenderer(MetadataCache cache) : base(cache)
    {
    }
    internal override void Render(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.WriteCased(StringTable.GetString(22926));
        formatter.Start();
        WriteJoinKeywords(formatter, settings);
        formatter.WriteCased(StringTable.GetString(22965));
    }
    internal override bool IsInnerJoinRequired()
    {
        return true;
    }
}
class ColumnIndexNode : ExtendableNode
{
    /// <summary>
    /// Written as a decimal string by ToString, so a negative value keeps its minus sign.
    /// </summary>
    internal int ColumnIndex;
    internal ColumnIndexNode(MetadataCache cache) : base(cache)
    {
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is ColumnIndexNode)
        {
            ColumnIndex = ((ColumnIndexNode)source).ColumnIndex;
        }
    }
    /// <summary>
    /// Writes a prefix from settings.Enabled, a keyword, and then the index number.
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.Write(settings.Enabled);
        formatter.WriteCased(StringTable.GetString(22932));
        formatter.Start();
        // AddWidth and RemoveWidth bracket the number, so the width from settings.Mode applies only to
        // it.
        formatter.AddWidth(settings.Mode);
        formatter.WriteItem(ColumnIndex.ToString());
        formatter.RemoveWidth();
    }
}
class SecondaryIndexNode : ColumnIndexNode
{
    /// <summary>
    /// Together with the inherited ColumnIndex this forms a pair. Assign copies it only from
    /// another SecondaryIndexNode, while ColumnIndex comes through ColumnIndexNode.Assign.
    /// </summary>
    internal int RowIndex;
    internal SecondaryIndexNode(MetadataCache cache) : base(cache)
    {
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is SecondaryIndexNode)
        {
            RowIndex = ((SecondaryIndexNode)source).RowIndex;
        }
    }
    /// <summary>
    /// Writes RowIndex first, then a separator string, then ColumnIndex, all inside one width
    /// bracket. Example: RowIndex 2 and ColumnIndex 7 produce "2", the separator, then "7".
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.Write(settings.Enabled);
        formatter.WriteCased(StringTable.GetString(22932));
        formatter.Start();
        formatter.AddWidth(settings.Mode);
        formatter.WriteItem(RowIndex.ToString());
        formatter.WriteLine(StringTable.GetString(23542));
        formatter.Start();
        formatter.WriteItem(ColumnIndex.ToString());
        formatter.RemoveWidth();
    }
}
/// <summary>
/// Inherits both numbers and their copying, and writes them in the opposite order with a keyword
/// between them.
/// </summary>
class FinalIndexNode : SecondaryIndexNode
{
    internal FinalIndexNode(MetadataCache cache) : base(cache)
    {
    }
    /// <summary>
    /// Example: ColumnIndex 7 and RowIndex 2 produce "7", the keyword, then "2", separated by Start
    /// and sharing one width bracket.
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.Write(settings.Enabled);
        formatter.WriteCased(StringTable.GetString(22932));
        formatter.Start();
        formatter.AddWidth(settings.Mode);
        formatter.WriteItem(ColumnIndex.ToString());
        formatter.Start();
        formatter.WriteCased(StringTable.GetString(22930));
        formatter.Start();
        formatter.WriteItem(RowIndex.ToString());
        formatter.RemoveWidth();
    }
}
class ColumnReferenceNode : IdentifierPath
{
    /// <summary>
    /// Null means the reference has no source attached, and ExecuteExtensionCore falls back to the
    /// base rendering. It is shared by reference, not owned. RestoreColumnPrefix and
    /// ReplaceReferencesToDatasource change it.
    /// </summary>
    internal ColumnContainer Datasource;
    /// <summary>
    /// When true, an extra string is written after the column text, whichever path rendered it.
    /// </summary>
    internal bool IsAliased;
    /// <summary>
    /// Owned copy, filled through SetColumn. It is never the instance the caller passed to the
    /// setter.
    /// </summary>
    ProcedureParameter column;
    public ProcedureParameter Column
    {
        get
        {
            return column;
        }
        set
        {
            SetColumn(value);
        }
    }
    internal ColumnReferenceNode(MetadataCache cache) : base(cache)
    {
    }
    /// <summary>
    /// Setting Column to null releases the owned copy before the prefix items are cleared.
    /// </summary>
    internal void Reset()
    {
        Column = null;
        Datasource = null;
        ReleaseItems();
    }
    /// <summary>
    /// Turns the link to a source into explicit prefix items. It appends the alias name if there is
    /// one, otherwise a clone of each FromObj item plus a clone of its DBLink. Datasource is
    /// cleared at the end in every case, even when nothing was appended, so later rendering uses
    /// the base path.
    /// </summary>
    protected override void RestoreColumnPrefix()
    {
        if (Datasource != null)
        {
            if (Datasource.Alias != null)
            {
                AppendItem(Datasource.Alias.Alias.Bind(Context));
            }
            else
            {
                FromSource source = Datasource as FromSource;
                if (source != null)
                {
                    for (int index = 0; index < source.FromObj.Count; index++)
                    {
                        AppendItem(source.FromObj[index].CloneText(Context));
                    }
                    if (source.FromObj.DBLink != null)
                    {
                        DBLink = source.FromObj.DBLink.CloneFor(Context);
                    }
                }
            }
        }
        Datasource = null;
    }
    /// <summary>
    /// Datasource is shared with the source node. Column goes through the setter, so this node gets
    /// its own copy of the parameter.
    /// </summary>
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is ColumnReferenceNode)
        {
            Datasource = ((ColumnReferenceNode)source).Datasource;
            IsAliased = ((ColumnReferenceNode)source).IsAliased;
            Column = ((ColumnReferenceNode)source).Column;
        }
    }
    internal override void GetReferencedColumns(System.Collections.ArrayList list)
    {
        base.GetReferencedColumns(list);
        // IndexOf stops the same node from being listed twice when it is collected more than once.
        if (list.IndexOf(this) == -1)
        {
            list.Add(this);
        }
    }
    /// <summary>
    /// Picks one of three paths. With no Datasource, the base rendering is used. In Bold mode with
    /// a bound column, the binding expression is written instead of the name. Otherwise the
    /// datasource prefix, column list and suffix are written.
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        if (Datasource == null)
        {
            base.ExecuteExtensionCore(formatter, settings);
        }
        else if (Column != null && formatter.Bold && Column.HasBinding())
        {
            // Works on a clone of the binding, which the outer finally releases, so the column's
            // own binding is left unchanged.
            Expression expression = Column.Binding.CloneTyped(Context);
            try
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                System.Collections.ArrayList sources = new System.Collections.ArrayList();
                sources.Add(Datasource);
                ObjectAliasWriter alias = Datasource.Alias;
                try
                {
                    // The alias is cleared only while the clone is prepared against this single
                    // source, and the inner finally puts it back even if the fixup throws.
                    Datasource.Alias = null;
                    expression.PrepareAndFixupRecursive(list, sources);
                }
                finally
                {
                    Datasource.Alias = alias;
                }
                expression.Render(formatter, settings);
            }
            finally
            {
                expression.Release();
            }
        }
        else
        {
            // The separator string is written only when BuildColumnPrefix reports that it wrote a
            // prefix.
            if (Datasource.BuildColumnPrefix(formatter, settings))
            {
                formatter.WriteLine(StringTable.GetString(23484));
            }
            EmitColumnList(formatter, settings);
            Datasource.BuildColumnSuffix(formatter, settings);
        }
        if (IsAliased)
        {
            formatter.WriteLine(StringTable.GetString(22939));
        }
    }
    /// <summary>
    /// Adds this node's Datasource after whatever the base collected, skipping null and anything
    /// already in the list.
    /// </summary>
    internal override void GetReferencedDatasources(System.Collections.ArrayList list)
    {
        base.GetReferencedDatasources(list);
        if (Datasource == null)
            return;
        if (list.IndexOf(Datasource) == -1)
        {
            list.Add(Datasource);
        }
    }

    /// <summary>
    /// Applies only when there is a Datasource, at least one item, a Column with a non-empty
    /// DefaultValue, and formatter.Enabled. In that case DefaultValue is written in place of the
    /// column items, and in every other case the base list is used.
    /// </summary>
    internal override void EmitColumnList(TextFormatter formatter, TransitionSettings settings)
    {
        if (Datasource != null && Count > 0 && Column != null && formatter.Enabled && !string.IsNullOrEmpty(Column.DefaultValue))
        {
            // Justify None, or no database source to quote with, leaves the value unquoted. A
            // value naming an existing table is also left bare unless Justify is Always. Every
            // other case wraps it in the source's quote characters.
            if (formatter.Justify == Category.None || Context.DatabaseSource == null || (Context.IsExistingTable(Column.DefaultValue) && formatter.Justify != Category.Always))
            {
                formatter.WriteHeading(Column.DefaultValue);
                return;
            }
            formatter.WriteHeading(Context.DatabaseSource.QuoteBegin + Column.DefaultValue + Context.DatabaseSource.QuoteEnd);
            return;
        }
        base.EmitColumnList(formatter, settings);
    }
    /// <summary>
    /// Assigning the copy it already holds does nothing. Null disposes the copy and clears the
    /// field. Any other value is copied into a lazily created instance tied to this Context.
    /// </summary>
    void SetColumn(ProcedureParameter parameter)
    {
        if (ReferenceEquals(column, parameter))
            return;
        if (parameter == null)
        {
            SqlHelpers.DisposeAndClear<ProcedureParameter>(ref column);
            return;
        }
        if (column == null)
        {
            column = new ProcedureParameter(null, Context);
        }
        column.Assign(parameter);
    }

    /// <summary>
    /// Prefix items come first: the alias if present, otherwise the FromObj items. Then come this
    /// path's own items.
    /// </summary>
    internal override void CollectItems(System.Collections.ArrayList list)
    {
        if (Datasource != null)
        {
            if (Datasource.Alias != null)
            {
                list.Add(Datasource.Alias.Alias);
            }
            else if (Datasource is FromSource)
            {
                ((FromSource)Datasource).FromObj.CollectItems(list);
            }
        }
        base.CollectItems(list);
    }
    /// <summary>
    /// Matches by reference only and reports whether the Datasource was swapped.
    /// </summary>
    protected override bool ReplaceReferencesToDatasource(ColumnContainer fsFrom, ColumnContainer fsTo)
    {
        bool replaced = Datasource == fsFrom;
        if (replaced)
        {
            Datasource = fsTo;
        }
        return replaced;
    }
}
partial class ColumnList : IdentifierPathList
{
    /// <summary>
    /// Casts each stored item, so an item that is not a ColumnReferenceNode throws on read.
    /// </summary>
    new internal ColumnReferenceNode this[int index]
    {
        get
        {
            return GetItem(index);
        }
        set
        {
            SetItem(index, value);
        }
    }
    internal ColumnList(MetadataCache cache) : base(cache)
    {
    }
    ColumnReferenceNode GetItem(int index)
    {
        return (ColumnReferenceNode)base[index];
    }
    internal void AddRangeItems(ColumnList columns)
    {
        CopyFrom(columns);
    }
    internal int AddColumn(ColumnReferenceNode column)
    {
        return AddItem(column);
    }
    internal ColumnReferenceNode RemoveColumn(ColumnReferenceNode column)
    {
        return (ColumnReferenceNode)RemoveItem(column);
    }
    internal int RemoveAndReleaseColumn(ColumnReferenceNode column)
    {
        return RemoveAndRelease(column);
    }
    internal void InsertItem(int index, ColumnReferenceNode column)
    {
        base.InsertItem(index, column);
    }
    /// <summary>
    /// Gives the name used to compare two sources: the FromObj of a FromSource, or the Name of a
    /// NamedSourceNode. For any other container, or null, it returns null, and such sources never
    /// match by name.
    /// </summary>
    IdentifierPath GetSourceName(ColumnContainer container)
    {
        FromSource source = container as FromSource;
        if (source != null)
        {
            return source.FromObj;
        }
        if (container is NamedSourceNode)
        {
            return ((NamedSourceNode)container).Name;
        }
        return null;
    }
    /// <summary>
    /// Returns the first index whose entry has the same object name and either the same Datasource
    /// reference (including both null) or sources whose names match. It returns -1 when nothing
    /// matches. Example: two references to the same column through two separate FromSource objects
    /// that name the same table match at the second check.
    /// </summary>
    internal int FindMatchingIndex(ColumnReferenceNode column)
    {
        for (int i = 0; i < Count; i++)
        {
            ColumnReferenceNode candidate = this[i];
            if (candidate.Datasource == column.Datasource && Context.IsSameObjectName(candidate, column))
            {
                return i;
            }
            // The name check is needed here as well, since the first test can fail because the
            // sources differ. A null source on either side ends the comparison for this entry.
            if (!Context.IsSameObjectName(candidate, column) || candidate.Datasource == null || column.Datasource == null)
            {
                continue;
            }
            IdentifierPath path = GetSourceName(candidate.Datasource);
            IdentifierPath other = GetSourceName(column.Datasource);
            if (path != null && other != null && Context.IsSameObjectName(path, other))
            {
                return i;
            }
        }
        return -1;
    }
}
/// <summary>
/// Writes the base output first, then a keyword and the Level number inside a width bracket.
/// </summary>
class LimitNode : ExtendableNode
{
    internal int Level;
    internal LimitNode(MetadataCache cache) : base(cache)
    {
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is LimitNode)
        {
            Level = ((LimitNode)source).Level;
        }
    }
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        base.ExecuteExtensionCore(formatter, settings);
        formatter.Write(settings.Enabled);
        formatter.WriteCased(StringTable.GetString(22930));
        formatter.SetPendingLevel(3);
        formatter.AddWidth(settings.Mode);
        formatter.WriteItem(Level.ToString());
        formatter.RemoveWidth();
    }
}
/// <summary>
/// Writes Text as it is through WriteLine, with no casing or quoting.
/// </summary>
class TextNode : ExtendableNode
{
    internal string Text;

    internal TextNode(MetadataCache cache) : base(cache)
    {
    }
    internal TextNode(MetadataCache cache, string text) : base(cache)
    {
        this.Text = text;
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is TextNode)
        {
            Text = ((TextNode)source).Text;
        }
    }
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.WriteLine(this.Text);
    }
}
class ClauseList : NodeList
{
    /// <summary>
    /// When true, WriteGroupClause writes an extra keyword between its first and last keywords.
    /// </summary>
    internal bool IsGrouped;
    internal ClauseList(MetadataCache cache) : base(cache)
    {
    }
    /// <summary>
    /// Casts each stored item, so every item is expected to be a SortExpressionNode.
    /// </summary>
    new internal SortExpressionNode this[int index]
    {
        get
        {
            return GetItemAt(index);
        }
        set
        {
            SetItemAt(index, value);
        }
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is ClauseList)
        {
            IsGrouped = ((ClauseList)source).IsGrouped;
        }
    }
    internal SortExpressionNode GetItemAt(int index)
    {
        return (SortExpressionNode)(this.Items[index]);
    }
    internal void SetItemAt(int index, SortExpressionNode item)
    {
        this.Items[index] = item;
    }
    /// <summary>
    /// Passes null options, so the separator list is built with neither the Wrapped nor the Visible
    /// entry and ends with AddTwo.
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        WriteWithFilter(formatter, settings, null);
    }
    internal void WriteGroupClause(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.WriteCased(StringTable.GetString(23015));
        if (IsGrouped)
        {
            formatter.Start();
            formatter.WriteCased(StringTable.GetString(23021));
        }
        formatter.Start();
        formatter.WriteCased(StringTable.GetString(22946));
    }
    /// <summary>
    /// Builds a short-lived separator list to use between items. An optional fluent no-op comes
    /// first when options.Wrapped is set, then a keyword. It ends with AddNop when options.Visible
    /// is set, otherwise AddTwo. The list is released in finally even if rendering throws.
    /// </summary>
    internal void WriteWithFilter(TextFormatter formatter, TransitionSettings settings, ViewOptions options)
    {
        NodeList separators = new NodeList(this.Context);
        try
        {
            if (options != null && options.Wrapped)
            {
                separators.AddNopFluent();
            }
            separators.AddKeywordNow(StringTable.GetString(23542));
            if (options != null && options.Visible)
            {
                separators.AddNop();
            }
            else
            {
                separators.AddTwo();
            }
            AcceptWithSeparator(formatter, settings, separators);
        }
        finally
        {
            separators.ReleaseItems();
        }
    }
}
/// <summary>
/// Only Mode and Kind are copied in Assign. Expression and PostExpression are not copied here.
/// </summary>
class SortExpressionNode : ExtendableNode
{
    internal Expression Expression;
    internal Alignment Mode;
    public NodeList PostExpression;
    internal Style Kind;

    internal SortExpressionNode(MetadataCache cache) : base(cache)
    {
    }
    /// <summary>
    /// Registers two of this type's fields by reflection, looking up each field by a string-table
    /// name.
    /// </summary>
    protected override void GetASTFields(FieldInfoBuffer fields)
    {
        base.GetASTFields(fields);
        fields.AddField(typeof(SortExpressionNode).GetField(StringTable.GetString(23028), SqlHelpers.ReflectionFlags));
        fields.AddField(typeof(SortExpressionNode).GetField(StringTable.GetString(23033), SqlHelpers.ReflectionFlags));
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is SortExpressionNode)
        {
            Mode = ((SortExpressionNode)source).Mode;
            Kind = ((SortExpressionNode)source).Kind;
        }
    }
    /// <summary>
    /// Writes the expression through the extender, then the modifier, then the kind keywords.
    /// PostExpression, if present, comes last after a Start.
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        ApplyExtender(Expression, formatter, settings);
        WriteModifier(formatter, settings);
        WriteKind(formatter, settings);
        if (PostExpression != null)
        {
            formatter.Start();
            PostExpression.Render(formatter, settings);
        }
    }
    internal void WriteModifier(TextFormatter formatter, TransitionSettings settings)
    {
        if (Mode != Alignment.None)
        {
            formatter.Start();
            formatter.WriteCased(StringTable.GetString(22990));
        }
    }

    /// <summary>
    /// First and Last share their first keyword and differ in the second. Any other Kind writes
    /// nothing.
    /// </summary>
    internal void WriteKind(TextFormatter formatter, TransitionSettings settings)
    {
        switch (Kind)
        {
            case Style.First:
                formatter.Start();
                formatter.WriteCased(StringTable.GetString(22997));
                formatter.Start();
                formatter.WriteCased(StringTable.GetString(22995));
                break;
            case Style.Last:
                formatter.Start();
                formatter.WriteCased(StringTable.GetString(22997));
                formatter.Start();
                formatter.WriteCased(StringTable.GetString(23001));
                break;
        }
    }
}
class ColumnBase : ExtendableNode
{
    internal ColumnBase(MetadataCache cache) : base(cache)
    {
    }
}
/// <summary>
/// Writes one fixed string from the string table.
/// </summary>
class WildcardNode : ColumnBase
{
    internal WildcardNode(MetadataCache cache) : base(cache)
    {
    }
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.WriteLine(StringTable.GetString(23530));
    }
}
class TableReferenceNode : ColumnBase
{
    internal DatasourceReference DatabaseObject;

    internal TableReferenceNode(MetadataCache cache) : base(cache)
    {
    }
    protected override void GetASTFields(FieldInfoBuffer fields)
    {
        base.GetASTFields(fields);
        fields.AddField(typeof(TableReferenceNode).GetField(StringTable.GetString(22820), SqlHelpers.ReflectionFlags));
    }
    /// <summary>
    /// Writes nothing when DatabaseObject is null. Without a Datasource it renders the object
    /// itself. With a Datasource it writes that source's prefix and, after the fixed string, its
    /// suffix.
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        if (DatabaseObject == null)
            return;
        if (DatabaseObject.Datasource == null)
        {
            DatabaseObject.Render(formatter, settings);
        }
        else
        {
            DatabaseObject.Datasource.BuildColumnPrefix(formatter, settings);
        }
        formatter.WriteLine(StringTable.GetString(22700));
        if (DatabaseObject.Datasource != null)
        {
            DatabaseObject.Datasource.BuildColumnSuffix(formatter, settings);
        }
    }
}
/// <summary>
/// A SimpleAliasedNode alias is written before the expression with a string between them. Any other
/// alias is written after the expression.
/// </summary>
class AliasedExpressionNode : ColumnBase
{
    internal AliasedNode Alias;
    internal Expression Expression;
    internal AliasedExpressionNode(MetadataCache cache) : base(cache)
    {
    }
    protected override void GetASTFields(FieldInfoBuffer fields)
    {
        base.GetASTFields(fields);
        fields.AddField(typeof(AliasedExpressionNode).GetField(StringTable.GetString(23111), SqlHelpers.ReflectionFlags));
        fields.AddField(typeof(AliasedExpressionNode).GetField(StringTable.GetString(23028), SqlHelpers.ReflectionFlags));
    }
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        if (Alias != null && Alias is SimpleAliasedNode)
        {
            Alias.Render(formatter, settings);
            formatter.Start();
            formatter.WriteLine(StringTable.GetString(23140));
            formatter.Start();
        }

        ApplyExtender(Expression, formatter, settings);
        if (Alias != null && !(Alias is SimpleAliasedNode))
        {
            formatter.Start();
            Alias.Render(formatter, settings);
        }
        // Continues only with no alias, a non-null expression and Bold mode. This is the mode in
        // which ColumnReferenceNode writes a binding expression instead of the column name.
        if (Alias != null || Expression == null || !formatter.Bold)
            return;

        // Continues only when the first operand is a column reference whose parameter has a
        // binding. Otherwise the expression is left without an alias.
        ColumnReference operand = SqlHelpers.UnwrapFirstOperand(Expression) as ColumnReference;
        if (operand == null)
            return;
        ColumnReferenceNode column = operand.Column;
        if (column == null)
            return;
        ProcedureParameter parameter = column.Column;
        if (parameter == null || !parameter.HasBinding())
            return;

        // The temporary alias writer is released in finally even if rendering throws.
        AsKeywordAliasWriter aliasWriter = new AsKeywordAliasWriter(Context);
        try
        {
            aliasWriter.IsAliased = true;
            // Reuses a clone of the first name part when it is a QuotableIdentifier. Otherwise it
            // builds a new identifier from DisplayName, so the output keeps the column's name.
            if (parameter.Name[0] is QuotableIdentifier)
            {
                aliasWriter.Alias = parameter.Name[0].CloneText(Context);
            }
            else
            {
                aliasWriter.Alias = new QuotableIdentifier(Context, parameter.DisplayName);
            }
            formatter.Start();
            aliasWriter.Render(formatter, settings);
        }
        finally
        {
            aliasWriter.Release();
        }
    }
}
class EntryList : NodeList
{
    internal EntryList(MetadataCache cache) : base(cache)
    {
    }
    /// <summary>
    /// Read-only indexer that casts each item to ColumnBase.
    /// </summary>
    new internal ColumnBase this[int index]
    {
        get
        {
            return GetEntry(index);
        }
    }
    ColumnBase GetEntry(int index)
    {
        return (ColumnBase)(this.Items[index]);
    }
    internal int AddEntry(ColumnBase column)
    {
        return AddChild(column);
    }
    /// <summary>
    /// Puts a keyword and AddTwo between entries, then releases the separator list once rendering
    /// returns.
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        NodeList separators = new NodeList(this.Context);
        separators.AddKeywordNow(StringTable.GetString(23542));
        separators.AddTwo();
        AcceptWithSeparator(formatter, settings, separators);
        separators.ReleaseItems();
    }
}
class LiteralTextNode : ExtendableNode
{
    string text;
    bool quoted;
    internal string Text
    {
        get
        {
            return text;
        }
        set
        {
            text = value;
        }
    }
    internal bool IsQuoted
    {
        get
        {
            return quoted;
        }
        set
        {
            quoted = value;
        }
    }

    internal LiteralTextNode(MetadataCache cache) : base(cache)
    {
        // A new node starts with text from the string table, not null.
        text = StringTable.GetString(22837);
    }

    /// <summary>
    /// Calls Reset, writes this node using formatter.Header as settings, and calls Begin in finally
    /// even if writing throws. It then returns formatter.Result.
    /// </summary>
    internal string ToText(TextFormatter formatter)
    {
        formatter.Reset();
        try
        {
            this.WriteTo(formatter, formatter.Header);
        }
        finally
        {
            formatter.Begin();
        }
        return formatter.Result;
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is LiteralTextNode)
        {
            text = ((LiteralTextNode)source).Text;
            quoted = ((LiteralTextNode)source).IsQuoted;
        }
    }
    /// <summary>
    /// Text goes through WriteCased. When IsQuoted is set, an extra keyword follows after a Start.
    /// </summary>
    internal void WriteTo(TextFormatter formatter, TransitionSettings settings)
    {
        formatter.WriteCased(this.Text);
        if (this.IsQuoted)
        {
            formatter.Start();
            formatter.WriteCased(StringTable.GetString(23399));
        }
    }
}
