class KeywordNodeBase : ClauseNode
{
    internal bool OuterKeywordPending;
    internal KeywordNodeBase(MetadataCache e) : base(e)
    {
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is KeywordNodeBase)
        {
            OuterKeywordPending = ((KeywordNodeBase)source).OuterKeywordPending;
        }
    }

    protected void WriteJoinKeywords(TextFormatter e, TransitionSettings i)
    {
        // The keyword is written in two cases. One is when OuterKeywordPending is set and
        // TopMargin is anything but Auto. The other is when the database source makes the keyword
        // mandatory in links, or TopMargin is Always. If Context.DatabaseSource is null, only the
        // Always setting can force it.
        if (!OuterKeywordPending || e.TopMargin == Choice.Auto)
        {
            // A null DatabaseSource counts as "not mandatory", so the call is never made on a
            // missing source.
            bool mandatory = Context.DatabaseSource != null && Context.DatabaseSource.IsOuterKeywordInLinksMandatory();
            if (!mandatory && e.TopMargin != Choice.Always)
                return;
        }
        e.WriteCased(StringTable.GetString(22960));
        e.Start();
    }
}
class OuterKeywordRenderer : KeywordNodeBase
{
    internal OuterKeywordRenderer(MetadataCache e) : base(e)
    {
    }
    internal override void Render(TextFormatter e, TransitionSettings i)
    {
        e.WriteCased(StringTable.GetString(22974));
        e.Start();
        WriteJoinKeywords(e, i);
        e.WriteCased(StringTable.GetString(22965));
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
class InnerKeywordRenderer : ClauseNode
{
    internal bool InnerJoinEnabled;
    internal InnerKeywordRenderer(MetadataCache e) : base(e)
    {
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
    internal override void Render(TextFormatter e, TransitionSettings i)
    {
        bool write = true;
        // InnerJoinEnabled works like OuterKeywordPending does for the outer variants. With it
        // cleared or BottomMargin set to Auto, the keyword depends only on the source's rule or on
        // Always.
        if (!InnerJoinEnabled || e.BottomMargin == Choice.Auto)
        {
            bool mandatory = Context.DatabaseSource != null && Context.DatabaseSource.IsInnerKeywordInLinksMandatory();
            write = mandatory || e.BottomMargin == Choice.Always;
        }
        if (write)
        {
            e.WriteCased(StringTable.GetString(22917));
            e.Start();
        }
        // The closing keyword is written even when the optional keyword was skipped.
        e.WriteCased(StringTable.GetString(22965));
    }
}
class OuterJoinRenderer : KeywordNodeBase
{
    internal OuterJoinRenderer(MetadataCache e) : base(e)
    {
    }
    internal override void Render(TextFormatter e, TransitionSettings i)
    {
        e.WriteCased(StringTable.GetString(22915));
        e.Start();
        WriteJoinKeywords(e, i);
        e.WriteCased(StringTable.GetString(22965));
    }
    internal override bool IsOuterJoinRequired()
    {
        return true;
    }
}
class InnerJoinRenderer : KeywordNodeBase
{
    internal InnerJoinRenderer(MetadataCache e) : base(e)
    {
    }
    internal override void Render(TextFormatter e, TransitionSettings i)
    {
        e.WriteCased(StringTable.GetString(22926));
        e.Start();
        WriteJoinKeywords(e, i);
        e.WriteCased(StringTable.GetString(22965));
    }
    internal override bool IsInnerJoinRequired()
    {
        return true;
    }
}
class ColumnIndexNode : ExtendableNode
{
    internal int ColumnIndex;
    internal ColumnIndexNode(MetadataCache e) : base(e)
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
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        e.Write(i.Enabled);
        e.WriteCased(StringTable.GetString(22932));
        e.Start();
        // AddWidth and RemoveWidth bracket the number, so the width from i.Mode applies only to
        // it.
        e.AddWidth(i.Mode);
        e.WriteItem(ColumnIndex.ToString());
        e.RemoveWidth();
    }
}
class SecondaryIndexNode : ColumnIndexNode
{
    internal int RowIndex;
    internal SecondaryIndexNode(MetadataCache e) : base(e)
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
    /// Two indexes are written as row, separator, column, inside one width scope.
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        e.Write(i.Enabled);
        e.WriteCased(StringTable.GetString(22932));
        e.Start();
        e.AddWidth(i.Mode);
        e.WriteItem(RowIndex.ToString());
        e.WriteLine(StringTable.GetString(23542));
        e.Start();
        e.WriteItem(ColumnIndex.ToString());
        e.RemoveWidth();
    }
}
class FinalIndexNode : SecondaryIndexNode
{
    internal FinalIndexNode(MetadataCache e) : base(e)
    {
    }
    /// <summary>
    /// The order here is column first, then a keyword, then row. This is the reverse of
    /// SecondaryIndexNode, which writes row then column.
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        e.Write(i.Enabled);
        e.WriteCased(StringTable.GetString(22932));
        e.Start();
        e.AddWidth(i.Mode);
        e.WriteItem(ColumnIndex.ToString());
        e.Start();
        e.WriteCased(StringTable.GetString(22930));
        e.Start();
        e.WriteItem(RowIndex.ToString());
        e.RemoveWidth();
    }
}
class ColumnReferenceNode : IdentifierPath
{
    internal ColumnContainer Datasource;
    internal bool IsAliased;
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
    internal ColumnReferenceNode(MetadataCache e) : base(e)
    {
    }
    internal void Reset()
    {
        Column = null;
        Datasource = null;
        ReleaseItems();
    }
    /// <summary>
    /// The datasource is turned into explicit path items: its alias if it has one, or otherwise a
    /// copy of every FromObj item plus its DBLink. Datasource is then cleared, so the reference
    /// stands on its own text from then on, and later renders take the base path.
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
                FromSource source = (object)Datasource as FromSource;
                if (source != null)
                {
                    for (int e = 0; e < source.FromObj.Count; e++)
                    {
                        AppendItem(source.FromObj[e].CloneText(Context));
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
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is ColumnReferenceNode)
        {
            Datasource = ((ColumnReferenceNode)source).Datasource;
            IsAliased = ((ColumnReferenceNode)source).IsAliased;
            // Column goes through SetColumn, so it is copied rather than shared. Datasource is
            // shared by reference.
            Column = ((ColumnReferenceNode)source).Column;
        }
    }
    internal override void GetReferencedColumns(System.Collections.ArrayList l)
    {
        base.GetReferencedColumns(l);
        // The node is added once. A second call with the same list does not duplicate it.
        if (l.IndexOf(this) == -1)
        {
            l.Add(this);
        }
    }
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        // Three paths exist. With no datasource, the base path writer runs. With a bound column
        // and Bold set, the binding expression is written in place of the name. Otherwise the text
        // is prefix, separator, column list and suffix.
        if (Datasource == null)
        {
            base.ExecuteExtensionCore(e, i);
        }
        else if (Column != null && e.Bold && Column.HasBinding())
        {
            // The binding is cloned, so fixup changes the copy and never the column's own Binding.
            // The clone is released in the outer finally.
            Expression l = Column.Binding.CloneTyped(Context);
            try
            {
                System.Collections.ArrayList x = new System.Collections.ArrayList();
                System.Collections.ArrayList y = new System.Collections.ArrayList();
                y.Add(Datasource);
                ObjectAliasWriter alias = Datasource.Alias;
                // Datasource.Alias is cleared for the fixup and put back in the finally block. The
                // binding is resolved against the bare datasource, and the alias survives even if
                // PrepareAndFixupRecursive throws.
                try
                {
                    Datasource.Alias = null;
                    l.PrepareAndFixupRecursive(x, y);
                }
                finally
                {
                    Datasource.Alias = alias;
                }
                l.Render(e, i);
            }
            finally
            {
                l.Release();
            }
        }
        else
        {
            // The separator follows the prefix only when BuildColumnPrefix reports that it wrote
            // one.
            if (Datasource.BuildColumnPrefix(e, i))
            {
                e.WriteLine(StringTable.GetString(23484));
            }
            EmitColumnList(e, i);
            Datasource.BuildColumnSuffix(e, i);
        }
        // The marker after an aliased reference is written on every path, including the binding
        // path.
        if (IsAliased)
        {
            e.WriteLine(StringTable.GetString(22939));
        }
    }
    internal override void GetReferencedDatasources(System.Collections.ArrayList l)
    {
        base.GetReferencedDatasources(l);
        if (Datasource == null)
            return;
        if (l.IndexOf(Datasource) == -1)
        {
            l.Add(Datasource);
        }
    }

    internal override void EmitColumnList(TextFormatter e, TransitionSettings i)
    {
        // The column's DefaultValue replaces the path only when a datasource is set, the path is
        // not empty, Enabled is on and the value is non-empty.
        if (Datasource != null && Count > 0 && Column != null && e.Enabled && !string.IsNullOrEmpty(Column.DefaultValue))
        {
            // Justify None, or no database source to quote with, leaves the value unquoted. A
            // value naming an existing table is also left bare unless Justify is Always. Every
            // other case wraps it in the source's quote characters.
            if (e.Justify == Category.None || Context.DatabaseSource == null || (Context.IsExistingTable(Column.DefaultValue) && e.Justify != Category.Always))
            {
                e.WriteHeading(Column.DefaultValue);
                return;
            }
            e.WriteHeading(Context.DatabaseSource.QuoteBegin + Column.DefaultValue + Context.DatabaseSource.QuoteEnd);
            return;
        }
        base.EmitColumnList(e, i);
    }
    void SetColumn(ProcedureParameter e)
    {
        // Setting the same instance again is a no-op, so the owned copy is never disposed and
        // rebuilt from itself.
        if (ReferenceEquals(column, e))
            return;
        // Null disposes the owned copy and clears the field.
        if (e == null)
        {
            SqlHelpers.DisposeAndClear<ProcedureParameter>(ref column);
            return;
        }
        // The node keeps its own ProcedureParameter and copies the assigned value into it. Later
        // changes to the caller's object do not reach this node, and the getter never returns the
        // object that was assigned.
        if (column == null)
        {
            column = new ProcedureParameter(null, Context);
        }
        column.Assign(e);
    }

    internal override void CollectItems(System.Collections.ArrayList e)
    {
        // Prefix items are collected before the path's own items, matching the order they are
        // written in.
        if (Datasource != null)
        {
            if (Datasource.Alias != null)
            {
                e.Add(Datasource.Alias.Alias);
            }
            else if ((object)Datasource is FromSource)
            {
                ((FromSource)(object)Datasource).FromObj.CollectItems(e);
            }
        }
        base.CollectItems(e);
    }
    protected override bool ReplaceReferencesToDatasource(ColumnContainer fsFrom, ColumnContainer fsTo)
    {
        // Only reference equality counts. Another datasource with equal content is not replaced.
        bool i = (object)Datasource == (object)fsFrom;
        if (i)
        {
            Datasource = fsTo;
        }
        return i;
    }
}
partial class ColumnList : IdentifierPathList
{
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
    internal ColumnList(MetadataCache e) : base(e)
    {
    }
    ColumnReferenceNode GetItem(int e)
    {
        return (ColumnReferenceNode)(object)base[e];
    }
    internal void AddRangeItems(ColumnList e)
    {
        CopyFrom(e);
    }
    internal int IndexOfItem(ColumnReferenceNode e)
    {
        return AddItem(e);
    }
    internal ColumnReferenceNode FindItem(ColumnReferenceNode e)
    {
        return (ColumnReferenceNode)(object)RemoveItem(e);
    }
    internal int LastIndexOfItem(ColumnReferenceNode e)
    {
        return RemoveAndRelease(e);
    }
    internal void InsertItem(int e, ColumnReferenceNode i)
    {
        base.InsertItem(e, i);
    }
    IdentifierPath GetSourceName(ColumnContainer e)
    {
        FromSource i = (object)e as FromSource;
        if (i != null)
        {
            return i.FromObj;
        }
        if ((object)e is NamedSourceNode)
        {
            return ((NamedSourceNode)(object)e).Name;
        }
        // Datasource kinds other than FromSource and NamedSourceNode have no name, so they never
        // match by name.
        return null;
    }
    /// <summary>
    /// A match needs the same column name plus one of two things: the very same datasource object,
    /// or two datasources whose source names (FromObj or Name) are equal by
    /// Context.IsSameObjectName. Entries or arguments without a datasource can match only through
    /// the first test. The first matching index wins, and -1 means no match.
    /// </summary>
    internal int FindMatchingIndex(ColumnReferenceNode e)
    {
        for (int i = 0; i < Count; i++)
        {
            ColumnReferenceNode x = this[i];
            if ((object)x.Datasource == (object)e.Datasource && Context.IsSameObjectName(x, e))
            {
                return i;
            }
            if (!Context.IsSameObjectName(x, e) || x.Datasource == null || e.Datasource == null)
            {
                continue;
            }
            IdentifierPath y = GetSourceName(x.Datasource);
            IdentifierPath other = GetSourceName(e.Datasource);
            if (y != null && other != null && Context.IsSameObjectName(y, other))
            {
                return i;
            }
        }
        return -1;
    }
}
class LimitNode : ExtendableNode
{
    internal int Level;
    internal LimitNode(MetadataCache e) : base(e)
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
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        // Base extension output comes before the limit keyword and its number.
        base.ExecuteExtensionCore(e, i);
        e.Write(i.Enabled);
        e.WriteCased(StringTable.GetString(22930));
        // The pending level is set before the number is written.
        e.SetPendingLevel(3);
        e.AddWidth(i.Mode);
        e.WriteItem(Level.ToString());
        e.RemoveWidth();
    }
}
class TextNode : ExtendableNode
{
    internal string Text;

    internal TextNode(MetadataCache e) : base(e)
    {
    }
    internal TextNode(MetadataCache e, string i) : base(e)
    {
        this.Text = i;
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is TextNode)
        {
            Text = ((TextNode)source).Text;
        }
    }
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        e.WriteLine(this.Text);
    }
}
class ClauseList : NodeList
{
    internal bool IsGrouped;
    internal ClauseList(MetadataCache e) : base(e)
    {
    }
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
    internal SortExpressionNode GetItemAt(int e)
    {
        return (SortExpressionNode)(this.Items[e]);
    }
    internal void SetItemAt(int e, SortExpressionNode i)
    {
        this.Items[e] = i;
    }
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        WriteWithFilter(e, i, null);
    }
    internal void WriteGroupClause(TextFormatter e, TransitionSettings i)
    {
        e.WriteCased(StringTable.GetString(23015));
        // The extra keyword sits between the first and last keyword only when IsGrouped is set.
        if (IsGrouped)
        {
            e.Start();
            e.WriteCased(StringTable.GetString(23021));
        }
        e.Start();
        e.WriteCased(StringTable.GetString(22946));
    }
    /// <summary>
    /// The separator list holds an optional leading item when the options are Wrapped, then the
    /// separator keyword, then one of two trailing items depending on Visible. With null options
    /// the behaviour is that of neither flag. The temporary list is released in the finally block
    /// even if writing fails.
    /// </summary>
    internal void WriteWithFilter(TextFormatter e, TransitionSettings i, ViewOptions l)
    {
        NodeList x = new NodeList(this.Context);
        try
        {
            if (l != null && l.Wrapped)
            {
                x.AddNopFluent();
            }
            x.AddKeywordNow(StringTable.GetString(23542));
            if (l != null && l.Visible)
            {
                x.AddNop();
            }
            else
            {
                x.AddTwo();
            }
            AcceptWithSeparator(e, i, x);
        }
        finally
        {
            x.ReleaseItems();
        }
    }
}
class SortExpressionNode : ExtendableNode
{
    internal Expression Expression;
    internal Alignment Mode;
    public NodeList PostExpression;
    internal Style Kind;

    internal SortExpressionNode(MetadataCache e) : base(e)
    {
    }
    protected override void GetASTFields(FieldInfoBuffer l)
    {
        base.GetASTFields(l);
        l.AddField(typeof(SortExpressionNode).GetField(StringTable.GetString(23028), SqlHelpers.ReflectionFlags));
        l.AddField(typeof(SortExpressionNode).GetField(StringTable.GetString(23033), SqlHelpers.ReflectionFlags));
    }
    internal override void Assign(object source)
    {
        base.Assign(source);
        if (source is SortExpressionNode)
        {
            // Assign copies Mode and Kind only. Expression and PostExpression are not copied here.
            Mode = ((SortExpressionNode)source).Mode;
            Kind = ((SortExpressionNode)source).Kind;
        }
    }
    /// <summary>
    /// The output order is expression, then modifier, then the two-keyword kind, then any
    /// PostExpression, each separated by Start.
    /// </summary>
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        ApplyExtender(Expression, e, i);
        WriteModifier(e, i);
        WriteKind(e, i);
        if (PostExpression != null)
        {
            e.Start();
            PostExpression.Render(e, i);
        }
    }
    internal void WriteModifier(TextFormatter e, TransitionSettings i)
    {
        if (Mode != Alignment.None)
        {
            e.Start();
            e.WriteCased(StringTable.GetString(22990));
        }
    }

    internal void WriteKind(TextFormatter e, TransitionSettings i)
    {
        // Kinds other than First and Last add nothing.
        switch (Kind)
        {
            case Style.First:
                e.Start();
                e.WriteCased(StringTable.GetString(22997));
                e.Start();
                e.WriteCased(StringTable.GetString(22995));
                break;
            case Style.Last:
                e.Start();
                e.WriteCased(StringTable.GetString(22997));
                e.Start();
                e.WriteCased(StringTable.GetString(23001));
                break;
        }
    }
}
class ColumnBase : ExtendableNode
{
    internal ColumnBase(MetadataCache e) : base(e)
    {
    }
}
class WildcardNode : ColumnBase
{
    internal WildcardNode(MetadataCache e) : base(e)
    {
    }
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        e.WriteLine(StringTable.GetString(23530));
    }
}
class TableReferenceNode : ColumnBase
{
    internal DatasourceReference DatabaseObject;

    internal TableReferenceNode(MetadataCache e) : base(e)
    {
    }
    protected override void GetASTFields(FieldInfoBuffer l)
    {
        base.GetASTFields(l);
        l.AddField(typeof(TableReferenceNode).GetField(StringTable.GetString(22820), SqlHelpers.ReflectionFlags));
    }
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        // Without a DatabaseObject nothing is written, not even the trailing token.
        if (DatabaseObject == null)
            return;
        // An unresolved reference writes its own text. A resolved one writes the datasource prefix
        // and, after the token, its suffix.
        if (DatabaseObject.Datasource == null)
        {
            DatabaseObject.Render(e, i);
        }
        else
        {
            DatabaseObject.Datasource.BuildColumnPrefix(e, i);
        }
        e.WriteLine(StringTable.GetString(22700));
        if (DatabaseObject.Datasource != null)
        {
            DatabaseObject.Datasource.BuildColumnSuffix(e, i);
        }
    }
}
class AliasedExpressionNode : ColumnBase
{
    internal AliasedNode Alias;
    internal Expression Expression;
    internal AliasedExpressionNode(MetadataCache e) : base(e)
    {
    }
    protected override void GetASTFields(FieldInfoBuffer l)
    {
        base.GetASTFields(l);
        l.AddField(typeof(AliasedExpressionNode).GetField(StringTable.GetString(23111), SqlHelpers.ReflectionFlags));
        l.AddField(typeof(AliasedExpressionNode).GetField(StringTable.GetString(23028), SqlHelpers.ReflectionFlags));
    }
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        // A SimpleAliasedNode is written before the expression, followed by a joining token. Any
        // other alias kind comes after the expression.
        if (Alias != null && (object)Alias is SimpleAliasedNode)
        {
            Alias.Render(e, i);
            e.Start();
            e.WriteLine(StringTable.GetString(23140));
            e.Start();
        }

        ApplyExtender(Expression, e, i);
        if (Alias != null && !((object)Alias is SimpleAliasedNode))
        {
            e.Start();
            Alias.Render(e, i);
        }
        // An implicit alias is added only when there is no explicit alias, an expression exists
        // and Bold is set. The expression's first operand must also be a column reference whose
        // column has a binding. This matches the case where ColumnReferenceNode writes the binding
        // instead of the name, which would otherwise lose the column's name in the output.
        if (Alias != null || Expression == null || !e.Bold)
            return;

        ColumnReference operand = (object)SqlHelpers.UnwrapFirstOperand(Expression) as ColumnReference;
        if (operand == null)
            return;
        ColumnReferenceNode l = operand.Column;
        if (l == null)
            return;
        ProcedureParameter x = l.Column;
        if (x == null || !x.HasBinding())
            return;

        // The temporary alias writer is released even if writing it throws.
        AsKeywordAliasWriter y = new AsKeywordAliasWriter(Context);
        try
        {
            y.IsAliased = true;
            // A quoted first name part is cloned so its quoting is kept. Otherwise the display
            // name is wrapped as a new identifier.
            if ((object)x.Name[0] is QuotableIdentifier)
            {
                y.Alias = x.Name[0].CloneText(Context);
            }
            else
            {
                y.Alias = new QuotableIdentifier(Context, x.DisplayName);
            }
            e.Start();
            y.Render(e, i);
        }
        finally
        {
            y.Release();
        }
    }
}
class EntryList : NodeList
{
    internal EntryList(MetadataCache e) : base(e)
    {
    }
    new internal ColumnBase this[int index]
    {
        get
        {
            return GetEntry(index);
        }
    }
    ColumnBase GetEntry(int e)
    {
        return (ColumnBase)(this.Items[e]);
    }
    internal int IndexOfEntry(ColumnBase e)
    {
        return AddChild(e);
    }
    internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
    {
        NodeList l = new NodeList(this.Context);
        l.AddKeywordNow(StringTable.GetString(23542));
        l.AddTwo();
        AcceptWithSeparator(e, i, l);
        l.ReleaseItems();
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

    internal LiteralTextNode(MetadataCache e) : base(e)
    {
        text = StringTable.GetString(22837);
    }

    /// <summary>
    /// The formatter is reset before writing and restored with Begin in the finally block. Result
    /// is read after Begin, so the shared formatter is left usable even when WriteTo throws.
    /// </summary>
    internal string ToText(TextFormatter e)
    {
        e.Reset();
        try
        {
            this.WriteTo(e, e.Header);
        }
        finally
        {
            e.Begin();
        }
        return e.Result;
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
    internal void WriteTo(TextFormatter e, TransitionSettings i)
    {
        e.WriteCased(this.Text);
        // The extra keyword follows the text only when IsQuoted is set.
        if (this.IsQuoted)
        {
            e.Start();
            e.WriteCased(StringTable.GetString(23399));
        }
    }
}
