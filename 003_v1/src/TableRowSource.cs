/*
 * Turns rows of tabular data into typed records and files linked items into a hash index for
 * lookup. TableRowSource walks a DataTable row by row: BeforeLoad turns each configured column
 * name into an ordinal, HasMoreTypes moves a row cursor, and the Get/Reset overrides read cells of
 * the current row, falling back to the base loader when a column is not mapped. ReaderRowSource
 * follows the same steps over an IDataReader, built from CommandText whose placeholder tokens are
 * replaced by filter clauses, and AfterLoad closes that reader. BeforeLoad must run before the
 * cursor is advanced and before any cell is read, because the ordinals it sets decide every read.
 * HashIndex keeps items in a fixed number of buckets keyed by a case-insensitive hash, and finds
 * them by scanning one bucket.
 */
using System;
using System.Collections.Generic;
using System.Data;

/// <summary>
/// Reads record values from Table by column ordinals. The ordinals are resolved once per load, and
/// currentRow is the row every getter reads.
/// </summary>
internal class TableRowSource : TypedRecordLoader
{
    /// <summary>
    /// Source rows; must be set before BeforeLoad, which reads Table.Columns to resolve the
    /// ordinals.
    /// </summary>
    private DataTable _table;
    /// <summary>
    /// Each ordinal is a column index in the current source, or -1 when its column name is unset or
    /// not found; -1 makes the matching getter defer to the base class.
    /// </summary>
    private int _schemaNameOrdinal;
    /// <summary>
    /// The column names are the configuration; changing one only takes effect at the next
    /// BeforeLoad.
    /// </summary>
    private string _schemaNameColumn;
    private int _keyOrdinal;
    private int _titleOrdinal;
    private int _valueOrdinal;
    private int _codeOrdinal;
    private int _noteOrdinal;
    private int _groupOrdinal;
    private int _sortOrdinal;
    private int _childOrdinal;
    private int _descriptionOrdinal;
    private int _labelOrdinal;
    private string _keyColumn;
    private string _titleColumn;
    private string _valueColumn;
    private string _codeColumn;
    private string _noteColumn;
    private string _groupColumn;
    private string _sortColumn;
    private string _childColumn;
    private string _descriptionColumn;
    private string _labelColumn;

    internal DataTable Table
    {
        get { return _table; }
        set { _table = value; }
    }

    protected int KeyOrdinal
    {
        get { return _keyOrdinal; }
        set { _keyOrdinal = value; }
    }

    protected int TitleOrdinal
    {
        get { return _titleOrdinal; }
        set { _titleOrdinal = value; }
    }

    protected int ValueOrdinal
    {
        get { return _valueOrdinal; }
        set { _valueOrdinal = value; }
    }

    protected int CodeOrdinal
    {
        get { return _codeOrdinal; }
        set { _codeOrdinal = value; }
    }

    protected int NoteOrdinal
    {
        get { return _noteOrdinal; }
        set { _noteOrdinal = value; }
    }

    protected int GroupOrdinal
    {
        get { return _groupOrdinal; }
        set { _groupOrdinal = value; }
    }

    protected int SortOrdinal
    {
        get { return _sortOrdinal; }
        set { _sortOrdinal = value; }
    }

    protected int SchemaNameOrdinal
    {
        get { return _schemaNameOrdinal; }
        set { _schemaNameOrdinal = value; }
    }

    protected int ChildOrdinal
    {
        get { return _childOrdinal; }
        set { _childOrdinal = value; }
    }

    protected int DescriptionOrdinal
    {
        get { return _descriptionOrdinal; }
        set { _descriptionOrdinal = value; }
    }

    protected int LabelOrdinal
    {
        get { return _labelOrdinal; }
        set { _labelOrdinal = value; }
    }

    internal string KeyColumn
    {
        get
        {
            return _keyColumn;
        }
        set
        {
            _keyColumn = value;
        }
    }

    internal string TitleColumn
    {
        get
        {
            return _titleColumn;
        }
        set
        {
            _titleColumn = value;
        }
    }

    internal string ValueColumn
    {
        get
        {
            return _valueColumn;
        }
        set
        {
            _valueColumn = value;
        }
    }

    internal string CodeColumn
    {
        get
        {
            return _codeColumn;
        }
        set
        {
            _codeColumn = value;
        }
    }

    internal string NoteColumn
    {
        get
        {
            return _noteColumn;
        }
        set
        {
            _noteColumn = value;
        }
    }

    internal string GroupColumn
    {
        get
        {
            return _groupColumn;
        }
        set
        {
            _groupColumn = value;
        }
    }

    internal string SortColumn
    {
        get
        {
            return _sortColumn;
        }
        set
        {
            _sortColumn = value;
        }
    }

    internal string SchemaNameColumn
    {
        get
        {
            return _schemaNameColumn;
        }
        set
        {
            _schemaNameColumn = value;
        }
    }

    internal string ChildColumn
    {
        get
        {
            return _childColumn;
        }
        set
        {
            _childColumn = value;
        }
    }

    internal string DescriptionColumn
    {
        get
        {
            return _descriptionColumn;
        }
        set
        {
            _descriptionColumn = value;
        }
    }

    internal string LabelColumn
    {
        get
        {
            return _labelColumn;
        }
        set
        {
            _labelColumn = value;
        }
    }

    /// <summary>
    /// Index of the row the getters read. It is -1 before the first successful HasMoreTypes, so no
    /// row is current yet.
    /// </summary>
    protected int currentRow = -1;

    public TableRowSource(MetadataCache owner)
        : base(owner)
    {
    }

    internal override void BeforeLoad()
    {
        // Restarts the cursor so a second load walks the table from its first row again.
        currentRow = -1;

        // DataColumnCollection.IndexOf returns -1 for a name the table lacks, so a missing column
        // behaves the same as an unset name.
        if (!String.IsNullOrEmpty(KeyColumn))
            KeyOrdinal = Table.Columns.IndexOf(KeyColumn);
        else
            KeyOrdinal = -1;

        if (!String.IsNullOrEmpty(TitleColumn))
            TitleOrdinal = Table.Columns.IndexOf(TitleColumn);
        else
            TitleOrdinal = -1;

        if (!String.IsNullOrEmpty(ValueColumn))
            ValueOrdinal = Table.Columns.IndexOf(ValueColumn);
        else
            ValueOrdinal = -1;

        if (!String.IsNullOrEmpty(CodeColumn))
            CodeOrdinal = Table.Columns.IndexOf(CodeColumn);
        else
            CodeOrdinal = -1;

        if (!String.IsNullOrEmpty(NoteColumn))
            NoteOrdinal = Table.Columns.IndexOf(NoteColumn);
        else
            NoteOrdinal = -1;

        if (!String.IsNullOrEmpty(GroupColumn))
            GroupOrdinal = Table.Columns.IndexOf(GroupColumn);
        else
            GroupOrdinal = -1;

        if (!String.IsNullOrEmpty(SortColumn))
            SortOrdinal = Table.Columns.IndexOf(SortColumn);
        else
            SortOrdinal = -1;

        if (!String.IsNullOrEmpty(SchemaNameColumn))
            SchemaNameOrdinal = Table.Columns.IndexOf(_schemaNameColumn);
        else
            SchemaNameOrdinal = -1;

        if (!String.IsNullOrEmpty(ChildColumn))
            ChildOrdinal = Table.Columns.IndexOf(ChildColumn);
        else
            ChildOrdinal = -1;

        if (!String.IsNullOrEmpty(DescriptionColumn))
            DescriptionOrdinal = Table.Columns.IndexOf(DescriptionColumn);
        else
            DescriptionOrdinal = -1;

        if (!String.IsNullOrEmpty(LabelColumn))
            LabelOrdinal = Table.Columns.IndexOf(LabelColumn);
        else
            LabelOrdinal = -1;
    }

    /// <summary>
    /// A mapped cell is returned as a string; a DBNull cell becomes an empty string through
    /// Convert.ToString.
    /// </summary>
    protected override object GetItemKind()
    {
        if (ValueOrdinal != -1)
            return Convert.ToString(_table.Rows[currentRow][ValueOrdinal]);
        return base.GetItemKind();
    }

    /// <summary>
    /// Like GetItemKind, but reads the NoteOrdinal cell of the current row.
    /// </summary>
    protected override object GetContextObject()
    {
        if (NoteOrdinal != -1)
            return Convert.ToString(_table.Rows[currentRow][NoteOrdinal]);
        return base.GetContextObject();
    }

    /// <summary>
    /// Like GetItemKind, but reads the CodeOrdinal cell of the current row.
    /// </summary>
    protected override object GetTargetObject()
    {
        if (CodeOrdinal != -1)
            return Convert.ToString(_table.Rows[currentRow][CodeOrdinal]);
        return base.GetTargetObject();
    }

    /// <summary>
    /// Without a title column both identifiers are left as they were. With one, second always gets
    /// the title text, and first is overwritten only when a key column is mapped and its cell holds
    /// a value.
    /// </summary>
    protected override void ResetIdentifiers(QuotableIdentifier first, QuotableIdentifier second)
    {
        if (TitleOrdinal == -1)
            return;

        // A DBNull title still sets the text, as an empty string, unlike the key, which is skipped
        // on DBNull.
        second.Text = TrimIfConfigured(Convert.ToString(Table.Rows[currentRow][TitleOrdinal]));
        second.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();

        if (KeyOrdinal != -1 && Table.Rows[currentRow][KeyOrdinal] != DBNull.Value)
        {
            first.Text = TrimIfConfigured(Convert.ToString(Table.Rows[currentRow][KeyOrdinal]));
            first.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
        }
    }

    /// <summary>
    /// There are two ways to fill the operands. When a label column is mapped, label, description
    /// and one child segment come straight from the row. Otherwise a schema-name cell is resolved
    /// through the context into a path whose leading parts are split off.
    /// </summary>
    protected override void ResetOperands(IdentifierPath path, QuotableIdentifier description, QuotableIdentifier label)
    {
        if (LabelOrdinal != -1)
        {
            label.Text = TrimIfConfigured(Convert.ToString(Table.Rows[currentRow][LabelOrdinal]));
            label.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();

            // Description is only overwritten when its cell is not DBNull; otherwise it keeps
            // whatever value the caller passed in.
            if (DescriptionOrdinal != -1 && Table.Rows[currentRow][DescriptionOrdinal] != DBNull.Value)
            {
                description.Text = TrimIfConfigured(Convert.ToString(Table.Rows[currentRow][DescriptionOrdinal]));
                description.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
            }

            // The child is appended to path as one extra named segment, and only when the cell has
            // a value.
            if (ChildOrdinal == -1 || Table.Rows[currentRow][ChildOrdinal] == DBNull.Value)
                return;

            var child = new QuotableIdentifier(Context);
            child.Text = TrimIfConfigured(Convert.ToString(Table.Rows[currentRow][ChildOrdinal]));
            child.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
            path.AddNamed(child);
            return;
        }

        // Neither a label column nor a schema column is mapped, so the operands are left
        // unchanged.
        if (_schemaNameOrdinal == -1)
            return;

        string schemaName = TrimIfConfigured(Convert.ToString(Table.Rows[currentRow][SchemaNameOrdinal]));
        // The lookup returns a path of parts for the schema name. The code below consumes it from
        // the front.
        IdentifierPath found = Context.FindAggregateWithPrefix(schemaName);

        try
        {
            // Example: found holds [A, B, C] and schemas are supported. Then label becomes A,
            // description becomes B, and path becomes [C]. Without schema support, description is
            // untouched and path becomes [B, C].
            if (found.Count > 0)
            {
                label.Assign(found[0]);
                found.RemoveChildAt(0);
            }
            if (Context.DatabaseSource.IsSupportSchemas() && found.Count > 0)
            {
                description.Assign(found[0]);
                found.RemoveChildAt(0);
            }
            // Only what remains after the leading parts were removed goes into path.
            path.Assign(found);
        }
        finally
        {
            // Runs even if an Assign throws, so the items of found are released on every path out
            // of this block.
            found.ReleaseItems();
        }
    }

    /// <summary>
    /// Advances currentRow and reports whether it now points at a row. Example with three rows:
    /// -1→0, 0→1 and 1→2 return true, and at 2 the test 2 &gt;= 2 returns false. With an empty
    /// table, -1 &gt;= -1 returns false straight away.
    /// </summary>
    protected override bool HasMoreTypes()
    {
        if (currentRow >= Table.Rows.Count - 1)
            return false;

        currentRow++;
        return true;
    }

    /// <summary>
    /// A mapped group cell replaces the base prefix, even when that cell is empty or DBNull, which
    /// yield an empty string.
    /// </summary>
    protected override string GetQuotePrefix()
    {
        if (GroupOrdinal != -1)
        {
            return Convert.ToString(Table.Rows[currentRow][GroupOrdinal]);
        }
        return base.GetQuotePrefix();
    }

    /// <summary>
    /// A mapped sort cell replaces the base suffix in the same way.
    /// </summary>
    protected override string GetQuoteSuffix()
    {
        if (SortOrdinal != -1)
        {
            return Convert.ToString(Table.Rows[currentRow][SortOrdinal]);
        }
        return base.GetQuoteSuffix();
    }
}

/// <summary>
/// Streams the records from a database query instead of a DataTable. Reader plays the role of the
/// row cursor, so currentRow and Table are not used by these overrides.
/// </summary>
internal sealed class ReaderRowSource : TableRowSource
{
    /// <summary>
    /// Open only between BeforeLoad and AfterLoad; null before and after.
    /// </summary>
    private IDataReader _reader;
    /// <summary>
    /// Query text that may contain the four SqlHelpers placeholder tokens. BeforeLoad replaces them
    /// before running it.
    /// </summary>
    private string _commandText;

    internal IDataReader Reader
    {
        get { return _reader; }
    }

    internal string CommandText
    {
        get { return _commandText; }
        set { _commandText = value; }
    }

    public ReaderRowSource(MetadataCache owner) : base(owner)
    {
    }

    /// <summary>
    /// Reports whether CommandText can be executed, with every placeholder replaced by
    /// ParameterPrefix rather than by filter clauses. Any exception from executing it turns into
    /// false.
    /// </summary>
    internal bool TryOpenQuery()
    {
        var result = true;

        // Replace returns new strings, so CommandText itself is never changed here.
        String sql = String.Copy(CommandText);
        sql = sql.Replace(SqlHelpers.NullLiteral, SqlHelpers.ParameterPrefix);
        sql = sql.Replace(SqlHelpers.TrueLiteral, SqlHelpers.ParameterPrefix);
        sql = sql.Replace(SqlHelpers.FalseLiteral, SqlHelpers.ParameterPrefix);
        sql = sql.Replace(SqlHelpers.DefaultSeparator, SqlHelpers.ParameterPrefix);

        IDataReader t = null;

        try
        {
            // Any reader that opens is closed in finally, so this check leaves no result set open.
            t = Context.ConnectionSource.ExecuteReader(sql, true);
        }
        catch
        {
            result = false;
        }
        finally { if (t != null && !t.IsClosed) t.Close(); }
        return result;
    }

    /// <summary>
    /// The connection must already be open, or a BuildException is thrown before any query runs.
    /// </summary>
    internal override void BeforeLoad()
    {
        if (!Context.ConnectionSource.IsOpen)
        {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(19575), SqlHelpers.ConnectionClosedText));
        }

        string sql = CommandText;

        // Each token present is replaced by a WHERE clause the Filter builds for the key and title
        // columns, using that token's option value and the LIKE wildcards. When there is no
        // Filter, or it yields an empty clause, ParameterPrefix takes its place. Replace
        // substitutes every occurrence of the token.
        if (sql.IndexOf(SqlHelpers.NullLiteral) != -1)
        {
            String text;
            if (Filter != null)
                text = Filter.BuildWhereClause(Context, KeyColumn, TitleColumn, Options.NullValue,
                    SqlHelpers.LikeSingleWildcard.ToString(), SqlHelpers.LikeMultiWildcard.ToString());
            else text = "";

            if (!String.IsNullOrEmpty(text)) sql = sql.Replace(SqlHelpers.NullLiteral, text);
            else sql = sql.Replace(SqlHelpers.NullLiteral, SqlHelpers.ParameterPrefix);
        }
        if (sql.IndexOf(SqlHelpers.TrueLiteral) != -1)
        {
            String text;
            if (Filter != null)
                text = Filter.BuildWhereClause(Context, KeyColumn, TitleColumn, Options.TrueValue,
                    SqlHelpers.LikeSingleWildcard.ToString(), SqlHelpers.LikeMultiWildcard.ToString());
            else text = "";

            if (!String.IsNullOrEmpty(text)) sql = sql.Replace(SqlHelpers.TrueLiteral, text);
            else sql = sql.Replace(SqlHelpers.TrueLiteral, SqlHelpers.ParameterPrefix);
        }
        if (sql.IndexOf(SqlHelpers.FalseLiteral) != -1)
        {
            String text;
            if (Filter != null)
                text = Filter.BuildWhereClause(Context, KeyColumn, TitleColumn, Options.FalseValue,
                    SqlHelpers.LikeSingleWildcard.ToString(), SqlHelpers.LikeMultiWildcard.ToString());
            else text = "";

            if (!String.IsNullOrEmpty(text)) sql = sql.Replace(SqlHelpers.FalseLiteral, text);
            else sql = sql.Replace(SqlHelpers.FalseLiteral, SqlHelpers.ParameterPrefix);
        }
        if (sql.IndexOf(SqlHelpers.DefaultSeparator) != -1)
        {
            String text;
            if (Filter != null)
                text = Filter.BuildWhereClause(Context, KeyColumn, TitleColumn, Options.Separator,
                    SqlHelpers.LikeSingleWildcard.ToString(), SqlHelpers.LikeMultiWildcard.ToString());
            else text = "";

            if (!String.IsNullOrEmpty(text)) sql = sql.Replace(SqlHelpers.DefaultSeparator, text);
            else sql = sql.Replace(SqlHelpers.DefaultSeparator, SqlHelpers.ParameterPrefix);
        }
        // The reader stays open after this method returns; HasMoreTypes advances it and AfterLoad
        // closes it.
        _reader = Context.ConnectionSource.ExecuteReader(sql, false);

        // IDataReader.GetOrdinal throws for an unknown name instead of returning -1, so a
        // configured column that the query does not return makes BeforeLoad fail. A null reader
        // leaves every ordinal at -1.
        if (Reader != null && !String.IsNullOrEmpty(KeyColumn))
            KeyOrdinal = Reader.GetOrdinal(KeyColumn);
        else
            KeyOrdinal = -1;

        if (Reader != null && !String.IsNullOrEmpty(TitleColumn))
            TitleOrdinal = Reader.GetOrdinal(TitleColumn);
        else
            TitleOrdinal = -1;

        if (Reader != null && !String.IsNullOrEmpty(ValueColumn))
            ValueOrdinal = Reader.GetOrdinal(ValueColumn);
        else
            ValueOrdinal = -1;

        if (Reader != null && !String.IsNullOrEmpty(CodeColumn))
            CodeOrdinal = Reader.GetOrdinal(CodeColumn);
        else
            CodeOrdinal = -1;

        if (Reader != null && !String.IsNullOrEmpty(NoteColumn))
            NoteOrdinal = Reader.GetOrdinal(NoteColumn);
        else
            NoteOrdinal = -1;

        if (Reader != null && !String.IsNullOrEmpty(GroupColumn))
            GroupOrdinal = Reader.GetOrdinal(GroupColumn);
        else
            GroupOrdinal = -1;

        if (Reader != null && !String.IsNullOrEmpty(SortColumn))
            SortOrdinal = Reader.GetOrdinal(SortColumn);
        else
            SortOrdinal = -1;

        if (_reader != null && !String.IsNullOrEmpty(SchemaNameColumn))
            SchemaNameOrdinal = _reader.GetOrdinal(SchemaNameColumn);
        else
            SchemaNameOrdinal = -1;

        if (Reader != null && !String.IsNullOrEmpty(ChildColumn))
            ChildOrdinal = Reader.GetOrdinal(ChildColumn);
        else
            ChildOrdinal = -1;

        if (Reader != null && !String.IsNullOrEmpty(DescriptionColumn))
            DescriptionOrdinal = Reader.GetOrdinal(DescriptionColumn);
        else
            DescriptionOrdinal = -1;

        if (Reader != null && !String.IsNullOrEmpty(LabelColumn))
            LabelOrdinal = Reader.GetOrdinal(LabelColumn);
        else
            LabelOrdinal = -1;
    }

    /// <summary>
    /// Reads from the reader's current record, which is only valid after HasMoreTypes has returned
    /// true.
    /// </summary>
    protected override object GetItemKind()
    {
        if (ValueOrdinal != -1) return Convert.ToString(Reader[ValueOrdinal]);
        return base.GetItemKind();
    }

    protected override object GetContextObject()
    {
        if (NoteOrdinal != -1) return Convert.ToString(Reader[NoteOrdinal]);
        return base.GetContextObject();
    }

    protected override object GetTargetObject()
    {
        if (CodeOrdinal != -1)
            return Convert.ToString(Reader[CodeOrdinal]);
        return base.GetTargetObject();
    }

    /// <summary>
    /// Reader.Read moves to the next record. It returns false past the end, and a null reader
    /// counts as having no records.
    /// </summary>
    protected override bool HasMoreTypes()
    {
        return Reader != null && Reader.Read();
    }

    /// <summary>
    /// Closes the reader and drops it, so Reader is null until the next BeforeLoad.
    /// </summary>
    protected override void AfterLoad()
    {
        if (Reader != null) Reader.Close();
        _reader = null;
    }

    /// <summary>
    /// Same rules as the table version: without a title column nothing changes, and the key is
    /// written only when its value is not DBNull.
    /// </summary>
    protected override void ResetIdentifiers(QuotableIdentifier first, QuotableIdentifier second)
    {
        if (TitleOrdinal == -1)
            return;

        second.Text = TrimIfConfigured(Convert.ToString(Reader[TitleOrdinal]));
        second.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();

        if (KeyOrdinal != -1 && Reader[KeyOrdinal] != DBNull.Value)
        {
            first.Text = TrimIfConfigured(Convert.ToString(Reader[KeyOrdinal]));
            first.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
        }
    }

    /// <summary>
    /// Handles only the label-column case; without a label column the operands are left unchanged.
    /// </summary>
    protected override void ResetOperands(IdentifierPath path, QuotableIdentifier description, QuotableIdentifier label)
    {
        if (LabelOrdinal == -1)
            return;

        label.Text = TrimIfConfigured(Convert.ToString(Reader[LabelOrdinal]));
        label.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();

        if (DescriptionOrdinal != -1 && Reader[DescriptionOrdinal] != DBNull.Value)
        {
            description.Text = TrimIfConfigured(Convert.ToString(Reader[DescriptionOrdinal]));
            description.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
        }

        // A child segment is appended only when its column is mapped and the value is not DBNull.
        if (ChildOrdinal == -1 || Reader[ChildOrdinal] == DBNull.Value)
            return;

        var child = new QuotableIdentifier(Context);
        child.Text = TrimIfConfigured(Convert.ToString(Reader[ChildOrdinal]));
        child.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
        path.AddNamed(child);
    }

    /// <summary>
    /// A mapped group column replaces the base prefix, and a DBNull value gives an empty string.
    /// </summary>
    protected override string GetQuotePrefix()
    {
        if (GroupOrdinal != -1)
            return Convert.ToString(Reader[GroupOrdinal]);
        return base.GetQuotePrefix();
    }

    /// <summary>
    /// A mapped sort column replaces the base suffix in the same way.
    /// </summary>
    protected override string GetQuoteSuffix()
    {
        if (SortOrdinal != -1)
            return Convert.ToString(Reader[SortOrdinal]);
        return base.GetQuoteSuffix();
    }
}

/// <summary>
/// Holds LinkedDataItem entries in a fixed array of HashBuckets. An entry can sit in one bucket by
/// its link and in one by its Caption, and it records each bucket in primaryOwner and
/// secondaryOwner so it can later be removed without rehashing.
/// </summary>
internal sealed class HashIndex : IDisposable
{
    /// <summary>
    /// Bucket count used as the modulus; it must be at least 1, since zero makes the modulo divide
    /// by zero and the empty-key bucket index underflow.
    /// </summary>
    private uint _bucketsSize;
    private List<HashBucket> _buckets;

    /// <summary>
    /// Creates the bucket list at its full length up front; the buckets themselves are made on
    /// demand in LookUpBucket.
    /// </summary>
    public HashIndex(uint bucketsSize)
    {
        _bucketsSize = bucketsSize;
        _buckets = new List<HashBucket>();
        SqlHelpers.ResizeList(_buckets, (int)_bucketsSize, false);
    }

    /// <summary>
    /// Disposes every bucket and drops the list, so the index cannot be used afterwards.
    /// </summary>
    public void Dispose()
    {
        foreach (HashBucket item in _buckets)
        {
            if (item != null)
            {
                item.Dispose();
            }
        }
        _buckets.Clear();
        _buckets = null;
    }

    /// <summary>
    /// Uppercasing makes names that differ only in case hash alike. Each step rotates the 32-bit
    /// value left by two bits and XORs in the character code.
    /// </summary>
    private uint ObjectNameHashCode(string name)
    {
        string str = name.ToUpper();

        uint num = 0;
        for (int i = 1; i < str.Length; i++)
        {
            num = ((num << 2) | (num >> 30)) ^ str[i];
        }
        return num;
    }

    /// <summary>
    /// Hashes a path by its first segment only. An empty path goes to the last bucket, index
    /// _bucketsSize - 1.
    /// </summary>
    private uint ObjectNameHashCode(IdentifierPath path)
    {
        if (path.Count != 0)
        {
            return ObjectNameHashCode(path[0].Text);
        }
        return _bucketsSize - 1;
    }

    /// <summary>
    /// Only first is hashed; path and second do not affect the bucket. An empty first sends the
    /// lookup to the last bucket.
    /// </summary>
    private uint ObjectNameHashCode(IdentifierPath path, QuotableIdentifier second, QuotableIdentifier first)
    {
        if (!first.IsEmpty())
        {
            return ObjectNameHashCode(first.Text);
        }
        return _bucketsSize - 1;
    }

    /// <summary>
    /// Maps any hash onto a bucket and creates that bucket the first time it is needed. Example:
    /// hash 331 with 16 buckets gives 331 % 16 = 11.
    /// </summary>
    private HashBucket LookUpBucket(uint hashIndex)
    {
        var index = hashIndex % _bucketsSize;

        if (_buckets[(int)index] == null)
            _buckets[(int)index] = new HashBucket(this);
        return _buckets[(int)index];
    }

    private HashBucket LookUpBucket(IdentifierPath path)
    {
        return LookUpBucket(ObjectNameHashCode(path));
    }

    private HashBucket LookUpBucket(IdentifierPath path, QuotableIdentifier second, QuotableIdentifier first)
    {
        return LookUpBucket(ObjectNameHashCode(path, second, first));
    }

    private HashBucket LookUpBucket(string fieldName)
    {
        return LookUpBucket(ObjectNameHashCode(fieldName.ToUpper()));
    }

    /// <summary>
    /// Returns the first entry in the bucket for first whose type is aclass or derives from it, and
    /// whose links match all three arguments; null when none does. Order within the bucket decides
    /// which match is returned.
    /// </summary>
    public LinkedDataItem FindTyped(QuotableIdentifier first, QuotableIdentifier second, IdentifierPath path, Type aclass)
    {
        HashBucket bucket = LookUpBucket(path, second, first);

        for (var index = 0; index < bucket.Count; index++)
        {
            LinkedDataItem entry = bucket[index];
            // Only when the type passes is the link comparison made.
            if (entry.GetType() == aclass || entry.GetType().IsSubclassOf(aclass))
            {
                if (entry.MatchesLinks(first, second, path))
                    return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Same bucket and link test as FindTyped, with no type filter.
    /// </summary>
    public LinkedDataItem FindMatch(QuotableIdentifier first, QuotableIdentifier second, IdentifierPath path)
    {
        HashBucket bucket = LookUpBucket(path, second, first);

        for (int i = 0; i < bucket.Count; i++)
        {
            LinkedDataItem entry = bucket[i];
            if (entry.MatchesLinks(first, second, path))
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the bucket by the first segment of path and matches on the primary link only.
    /// </summary>
    public LinkedDataItem FindTypedByList(IdentifierPath path, Type aclass)
    {
        HashBucket bucket = LookUpBucket(path);

        for (int i = 0; i < bucket.Count; i++)
        {
            LinkedDataItem entry = bucket[i];
            if ((entry.GetType() == aclass || entry.GetType().IsSubclassOf(aclass)) && entry.MatchesPrimaryLink(path))
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// FindTypedByList without the type filter.
    /// </summary>
    public LinkedDataItem FindByList(IdentifierPath path)
    {
        HashBucket bucket = LookUpBucket(path);

        for (int i = 0; i < bucket.Count; i++)
        {
            LinkedDataItem entry = bucket[i];
            if (entry.MatchesPrimaryLink(path))
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Lookup by Caption in the bucket its uppercased name hashes to, matching the way AddNameEntry
    /// filed it.
    /// </summary>
    public LinkedDataItem FindTypedByName(string fieldName, Type aclass)
    {
        HashBucket bucket = LookUpBucket(fieldName);

        string str = fieldName.ToUpper();
        for (int i = 0; i < bucket.Count; i++)
        {
            LinkedDataItem entry = bucket[i];
            // Case-insensitive by uppercasing both sides. Entries filed by link share the buckets,
            // so a null Caption is skipped.
            if ((entry.GetType() == aclass || entry.GetType().IsSubclassOf(aclass)) && entry.Caption != null && entry.Caption.ToUpper() == str)
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// FindTypedByName without the type filter.
    /// </summary>
    public LinkedDataItem FindByName(string fieldName)
    {
        HashBucket bucket = LookUpBucket(fieldName);

        string str = fieldName.ToUpper();
        for (int i = 0; i < bucket.Count; i++)
        {
            LinkedDataItem entry = bucket[i];
            if (entry.Caption != null && entry.Caption.ToUpper() == str)
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Entries that are not in their ParentCollection are not indexed. Otherwise the entry goes
    /// into the bucket hashed from its SecondaryLink and remembers that bucket for removal.
    /// </summary>
    internal void AddToIndex(LinkedDataItem entry)
    {
        if (entry.ParentCollection.IndexOfItem(entry) == -1)
            return;

        HashBucket bucket = LookUpBucket(entry.SecondaryLink);
        bucket.AddItem(entry);
        entry.primaryOwner = bucket;
    }

    /// <summary>
    /// Removes the entry from the bucket it recorded rather than recomputing the hash, so it still
    /// works after its link has changed. An entry that was never indexed has no owner and is
    /// ignored.
    /// </summary>
    internal void RemoveFromIndex(LinkedDataItem entry)
    {
        var bucket = entry.primaryOwner;

        if (bucket == null) return;
        bucket.RemoveItem(entry);
        entry.primaryOwner = null;
    }

    /// <summary>
    /// Call after an entry's link changes: it leaves its old bucket and is filed under the new
    /// hash.
    /// </summary>
    internal void Reindex(LinkedDataItem entry)
    {
        RemoveFromIndex(entry);
        AddToIndex(entry);
    }

    /// <summary>
    /// Files the entry a second time, by Caption. Entries with a null or empty Caption, or not in
    /// their ParentCollection, are skipped and stay unreachable by name.
    /// </summary>
    internal void AddNameEntry(LinkedDataItem entry)
    {
        if (String.IsNullOrEmpty(entry.Caption))
            return;
        if (entry.ParentCollection.IndexOfItem(entry) == -1)
            return;

        HashBucket bucket = LookUpBucket(entry.Caption);
        bucket.AddItem(entry);
        entry.secondaryOwner = bucket;
    }

    /// <summary>
    /// Counterpart of RemoveFromIndex for the Caption filing, using secondaryOwner.
    /// </summary>
    internal void RemoveNameEntry(LinkedDataItem entry)
    {
        var bucket = entry.secondaryOwner;

        if (bucket == null) return;
        bucket.RemoveItem(entry);
        entry.secondaryOwner = null;
    }

    /// <summary>
    /// Call after Caption changes, so FindByName and FindTypedByName look in the new bucket.
    /// </summary>
    internal void ReindexName(LinkedDataItem entry)
    {
        RemoveNameEntry(entry);
        AddNameEntry(entry);
    }

    /// <summary>
    /// Empties every existing bucket but keeps the bucket objects and the list, unlike Dispose.
    /// </summary>
    internal void ClearAll()
    {
        for (int i = 0; i < _buckets.Count; i++)
        {
            HashBucket bucket = _buckets[i];

            if (bucket != null)
                bucket.ClearItems();
        }
    }
}
