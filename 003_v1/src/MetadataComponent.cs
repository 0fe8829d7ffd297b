/*
 * Tracks an open/closed state with events around each change, opens on demand before creating data
 * readers, and fills field and parameter collections from the schema table of a reader.
 * LoadColumnMetadata does this in two stages: one query for all columns, then one query per
 * existing field if no bulk query exists or it fails. MetadataLoaderBase runs LoadObjects as a
 * loop over scopes that subclasses supply through virtual hooks. The hooks build field items and
 * value mappings. Its filter strings become identifiers in Prepare and are disposed in the finally
 * of LoadObjects, so they last only for one load.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

//
// Class MetadataComponent
//
[ToolboxItem(false)] 
internal sealed class MetadataComponent: Component 
{
    /// <summary>
    /// Holds the only state behind IsOpen. Only MarkOpen and MarkClosed change it, and Open and
    /// Close call those between their before and after events.
    /// </summary>
    private bool isOpen;
    /// <summary>
    /// Holds objects added by AddPending. HasPending reports whether it has any, and ResetPending
    /// empties it.
    /// </summary>
    private readonly ArrayList children = new ArrayList();

    /// <summary>
    /// Open raises Opening before the flag is set, so handlers still see IsOpen false, and raises
    /// Opened after it is set. Closing and Closed follow the same pattern in Close.
    /// </summary>
    internal event EventHandler Opening;
    internal event EventHandler Opened;
    internal event EventHandler Closing;
    internal event EventHandler Closed;
    internal event EventHandler Disposing;

    public MetadataComponent()
    {
    }

    ~MetadataComponent()
    {
    }

    /// <summary>
    /// LoadFieldsForQuery and each LoadMetadataFor method check this first. CanOpen returns true
    /// here, so it does not block loading.
    /// </summary>
    [Browsable(false)]
    internal bool CanLoad
    {
        get
        {
            return CanOpen();
        }
    }

    [Browsable(false)]
    internal bool HasPending
    {
        get
        {
            return HasPendingItems();
        }
    }

    /// <summary>
    /// Hidden serialization stops the designer from writing the open state into generated code, so
    /// loading a form does not reopen anything.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    internal bool IsOpen
    {
        get
        {
            return ReadIsOpen();
        }
        // The setter goes through SetIsOpen, so assigning the current value raises no events,
        // while a real change runs Open or Close along with their events.
        set
        {
            SetIsOpen(value);
        }
    }

    [Browsable(false)]
    internal string TypeDisplayName
    {
        get
        {
            return GetTypeName();
        }
    }

    [Browsable(false)]
    internal IDbConnection Connection
    {
        get
        {
            return null;
        }
        set
        {
        }
    }

    /// <summary>
    /// Raises Disposing only when disposing is true, and before base disposal, so handlers still
    /// see a live component.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing) {
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Setting true while already open returns at the first check. Setting false while open calls
    /// Close, which raises Closing, clears the flag and then raises Closed.
    /// </summary>
    private void SetIsOpen(bool value)
    {
        if (value == IsOpen)
            return;
        if (value)
            Open();
        else
            Close();
    }

    protected bool CanOpen()
    {
        return true;
    }
    
    protected bool ReadIsOpen()
    {
        return this.isOpen;
    }
    
    protected void MarkOpen()
    {
        this.isOpen = true;
    }
    
    protected void MarkClosed()
    {
        this.isOpen = false;
    }
    
    protected void PrepareLoad()
    { }
    
    protected void AddPending(object child)
    {
        this.children.Add(child);
    }
    
    protected void ClearPending()
    {
        this.children.Clear();
    }
    
    protected bool HasPendingItems()
    {
        return (this.children.Count > 0);
    }
    
    /// <summary>
    /// PrepareLoad runs first, then the component opens if needed, so CreateReader always runs with
    /// IsOpen true. The caller owns the returned reader and must close it, as LoadFieldsForQuery
    /// does in its finally.
    /// </summary>
    internal IDataReader ExecuteReader(string query, bool isMetadata)
    {
        PrepareLoad();
        if (!IsOpen)
            Open();

        IDataReader result = null;
        try {
            result = CreateReader(query, isMetadata);
        }
        catch (Exception) {
            // A bare throw rethrows the same exception with its stack trace unchanged.
            throw;
        }
        return result;
    }

    protected IDataReader CreateReader(string query, bool isMetadata)
    {
        return null;
    }

    /// <summary>
    /// Reads at most one row only to make the query execute. The finally closes the reader whether
    /// Read succeeds or throws. The null and IsClosed checks avoid calling Close when no reader was
    /// made or it is already closed.
    /// </summary>
    protected void OpenClose(string query)
    {
        IDataReader reader = null;
        try {
            reader = CreateReader(query, false);
            reader.Read();
        }
        finally {
            if ((reader != null) && !reader.IsClosed)
                reader.Close();
        }
    }
    
    /// <summary>
    /// Follows the same sequence as ExecuteReader. LoadColumnMetadata calls it through
    /// sqlContext.ConnectionSource, and closing the reader is left to the caller.
    /// </summary>
    internal IDataReader OpenReader(string query, bool isMetadata)
    {
        PrepareLoad();
        if (!IsOpen)
            Open();

        IDataReader result = null;
        try {
            result = CreateReader(query, isMetadata);
        }
        catch (Exception) {
            throw;
        }
        return result;
    }
    
    /// <summary>
    /// Any failure while running the query becomes a BuildException whose text is formatted with
    /// the query and the inner message as its two arguments. Only the message is carried over, not
    /// the original exception object.
    /// </summary>
    internal void ValidateQuery(string query)
    {
        PrepareLoad();
        if (!IsOpen)
            Open();
        
        try {
            OpenClose(query);
        }
        catch (Exception e) {
            throw new BuildException(String.Format(SqlHelpers.TextResources.GetText(StringTable.cup(20036), SqlHelpers.QueryFailedText), query, e.Message));
        }
    }
    
    /// <summary>
    /// Clears the list and adds nothing, so callers receive an empty database list.
    /// </summary>
    internal void GetDatabaseList(MetadataCache sqlContext, IdentifierPathList databaseList)
    {
        databaseList.ClearAll();
    }
    
    /// <summary>
    /// Every path ends in a BuildException. It names the database when a non-empty one is given and
    /// is a generic message otherwise.
    /// </summary>
    internal void LoadMetadataObjects(MetadataCache sqlContext, ItemCollection metadataContainer, 
        FilterRuleList metadataFilter, IdentifierPath database)
    {
        if (database != null && database.Count != 0)
            throw new BuildException(String.Format(SqlHelpers.TextResources.GetText(StringTable.cup(20054), SqlHelpers.DatabaseNotLoadedText), database.SqlName));
        
        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(20411), SqlHelpers.ObjectsNotLoadedText));
    }
    
    /// <summary>
    /// Clears fieldList first, so if CanLoad is false, the query is empty or anything fails, the
    /// list ends up empty. The bare catch swallows reader and schema errors.
    /// </summary>
    internal void LoadFieldsForQuery(MetadataCache sqlContext, string query, ProcedureParameterCollection fieldList)
    {
        fieldList.BeginUpdate();
        try {
            fieldList.ClearItems();
            if (CanLoad && !String.IsNullOrEmpty(query)) {
                try {
                    IDataReader schemaReader = ExecuteReader(query, true);
                    try {
                        DataTable dataTable = schemaReader.GetSchemaTable();
                        // This BeginUpdate nests inside the outer one, and each has its own
                        // EndUpdate in a finally, so the calls stay paired even when an exception
                        // escapes.
                        fieldList.BeginUpdate();
                        try {
                            for (int i = 0; i < dataTable.Rows.Count; i++) {
                                // A row is added unless this column exists, is non-null and
                                // converts to true. For example, DBNull is added, true is skipped
                                // and false is added. If the column is absent, every row is added.
                                if ((dataTable.Columns.IndexOf(StringTable.cup(20379)) == -1) ||
                                    (dataTable.Rows[i][StringTable.cup(20379)] == DBNull.Value) ||
                                    !Convert.ToBoolean(dataTable.Rows[i][StringTable.cup(20379)]))
                                    fieldList.AddFromRow(dataTable.Rows[i]);
                            }
                            // Modified is set only after all rows are added. An exception earlier
                            // leaves it as it was.
                            fieldList.Modified = true;
                        }
                        finally {
                            fieldList.EndUpdate();
                        }
                    }
                    finally {
                        // The reader is closed here, before the outer catch swallows any
                        // exception.
                        if (schemaReader != null && !schemaReader.IsClosed)
                            schemaReader.Close();
                    }
                }
                catch {
                    // skip
                }
            }
        }
        finally {
            fieldList.EndUpdate();
        }
    }

    /// <summary>
    /// Returns the runtime type name, so TypeDisplayName and ToString both show
    /// "MetadataComponent".
    /// </summary>
    internal string GetTypeName()
    {
        return GetType().Name;
    }
    
    internal bool IsSupportedFeature()
    {
        return false;
    }
    
    internal void ResetPending()
    {
        ClearPending();
    }
    
    internal UserControl CreateHostControl(Component owner)
    {
        return null;
    }
    
    /// <summary>
    /// Does nothing when already open, so the events do not fire twice. Opening handlers run before
    /// the flag changes.
    /// </summary>
    internal void Open()
    {
        if (!IsOpen) {
            if (Opening != null)
                Opening(this, EventArgs.Empty);
            MarkOpen();
            if (Opened != null)
                Opened(this, EventArgs.Empty);
        }
    }
    
    /// <summary>
    /// Does nothing when already closed. Closing handlers still see IsOpen true, and Closed
    /// handlers see false.
    /// </summary>
    internal void Close()
    {
        if (IsOpen) {
            if (Closing != null)
                Closing(this, EventArgs.Empty);
            MarkClosed();
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }
    }

    public override string ToString()
    {
        return GetTypeName();
    }
    
    internal IdentifierPath GetDefaultDatabaseName(MetadataCache sqlContext)
    {
        return null;
    }
    
    /// <summary>
    /// Clears the list and adds nothing, so no default schemas are reported.
    /// </summary>
    internal void GetDefaultSchemaNames(MetadataCache sqlContext, SchemaList defaultSchemaNames)
    {
        defaultSchemaNames.ClearChildren();
    }
    
    internal void LoadMetadataRelations(MetadataCache sqlContext, ItemCollection metadataContainer,
        FilterRuleList metadataFilter, IdentifierPath database)
    {
    }
    
    //
    // Helper methods
    // 
    private void FillMetadataColumn(DataRow schemaRow, ProcedureParameter metadataColumn)
    {
        // The name is the row's name column wrapped in the context's quote characters. For
        // example, with [ and ] a column Price becomes [Price]. LoadColumnMetadata builds its
        // lookup name the same way, so the two must stay in step.
        metadataColumn.ParameterName = 
            ((XmlSerializable)metadataColumn).Context.DatabaseSource.QuoteBegin + 
            Convert.ToString(schemaRow[StringTable.cup(20450)]) + 
            ((XmlSerializable)metadataColumn).Context.DatabaseSource.QuoteEnd;
        // throwOnError is false, so a type name that cannot be resolved gives null, which
        // ClrToDbType receives as is.
        metadataColumn.DataType = 
            SqlHelpers.ClrToDbType(Type.GetType(Convert.ToString(schemaRow[StringTable.cup(20471)]), false, false));
        // Size is converted with no DBNull check, unlike the optional columns that follow.
        metadataColumn.Size = Convert.ToInt32(schemaRow[StringTable.cup(20478)]);
        // Each optional column is applied only when it exists and is non-null. Otherwise the
        // property keeps its earlier value, which matters when an existing field is updated.
        if (schemaRow.Table.Columns.IndexOf(StringTable.cup(20419)) != -1)
            if (schemaRow[StringTable.cup(20419)] != DBNull.Value)
                metadataColumn.Precision = Convert.ToInt32(schemaRow[StringTable.cup(20419)]);
        if (schemaRow.Table.Columns.IndexOf(StringTable.cup(20434)) != -1)
            if (schemaRow[StringTable.cup(20434)] != DBNull.Value)
                metadataColumn.Scale = Convert.ToInt32(schemaRow[StringTable.cup(20434)]);
        // Any integer above zero counts as true. For example, 1 gives true and 0 gives false.
        if (schemaRow.Table.Columns.IndexOf(StringTable.cup(20257)) != -1) 
            if (schemaRow[StringTable.cup(20257)] != DBNull.Value)
                metadataColumn.IsNullable = (Convert.ToInt32(schemaRow[StringTable.cup(20257)]) > 0);
        if (schemaRow.Table.Columns.IndexOf(StringTable.cup(20277)) != -1) 
            if (schemaRow[StringTable.cup(20277)] != DBNull.Value)
                metadataColumn.IsUnique = (Convert.ToInt32(schemaRow[StringTable.cup(20277)]) > 0);
        // Unlike the two flags above, IsOutput is converted with Convert.ToBoolean rather than a
        // greater-than-zero test.
        if (schemaRow.Table.Columns.IndexOf(StringTable.cup(20286)) != -1) 
            if (schemaRow[StringTable.cup(20286)] != DBNull.Value)
                metadataColumn.IsOutput = Convert.ToBoolean(schemaRow[StringTable.cup(20286)]);
    }
    
    internal void LoadColumnMetadata(MetadataCache sqlContext, LinkedDataItem metadataItem)
    {
        IDataReader reader = null;
        // An empty argument asks the item for a query covering all its fields. An empty result
        // sends loading straight to the per-field fallback.
        string s = metadataItem.GetQueryToLoadFields(String.Empty);
        
        bool slowLoading = false;
        if (String.IsNullOrEmpty(s))
            slowLoading = true;
        else {
            try {
                // Any exception in this block switches to the per-field fallback instead of
                // propagating.
                reader = sqlContext.ConnectionSource.OpenReader(s, true);
                DataTable dataTable = reader.GetSchemaTable();

                for (int i = 0; i < dataTable.Rows.Count; i++) {
                    if ((dataTable.Columns.IndexOf(StringTable.cup(20379)) == -1) ||
                        (dataTable.Rows[i][StringTable.cup(20379)] == DBNull.Value) ||
                        !Convert.ToBoolean(dataTable.Rows[i][StringTable.cup(20379)])) {
                        
                        string columnName = String.Concat(sqlContext.DatabaseSource.QuoteBegin,
                            Convert.ToString(dataTable.Rows[i][StringTable.cup(20450)]), sqlContext.DatabaseSource.QuoteEnd);
                        // Matching by quoted name updates an existing field in place, so reloading
                        // the same columns adds no duplicates.
                        int index = metadataItem.Fields.FindIndexByName(columnName);
                        
                        ProcedureParameter metadataColumn;
                        if (index != -1) {
                            metadataColumn = metadataItem.Fields[index];
                            FillMetadataColumn(dataTable.Rows[i], metadataColumn);
                        }
                        else {
                            metadataColumn = metadataItem.Fields.AddParameter();
                            FillMetadataColumn(dataTable.Rows[i], metadataColumn);
                        }
                    }
                }
                // This is reached only after every row is processed. A failure part-way leaves the
                // earlier rows applied and triggers the fallback.
                metadataItem.Fields.Modified = true;
            }
            catch {
                slowLoading = true;
            }
            finally {
                if ((reader != null) && !reader.IsClosed)
                    reader.Close();
            }
        }

        // The fallback runs only for items that already have fields marked Modified. With zero
        // fields, or fields not marked, nothing is queried.
        if (slowLoading && metadataItem.Fields.Modified && 
            (metadataItem.Fields.Count > 0)) {
            for (int i = 0; i < metadataItem.Fields.Count; i++) {
                ProcedureParameter column = metadataItem.Fields[i];
                // Builds a query from the field name's SqlDatabase part. When that query is empty,
                // the field is skipped.
                string query = metadataItem.GetQueryToLoadFields(column.Name.SqlDatabase);
                if (String.IsNullOrEmpty(query))
                    continue;
                
                try {
                    // Each field has its own try, so one failure skips only that field. If
                    // OpenReader throws, reader still holds the previous field's reader, and the
                    // IsClosed check keeps it from being closed twice.
                    reader = sqlContext.ConnectionSource.OpenReader(query, true);
                    DataTable dataTable = reader.GetSchemaTable();
                    // Only the first schema row is used, since the query covers one field.
                    if (dataTable.Rows.Count > 0) 
                        FillMetadataColumn(dataTable.Rows[0], column);
                    metadataItem.Fields.Modified = true;
                }
                catch {
                    // skip
                }
                finally {
                    if ((reader != null) && !reader.IsClosed)
                        reader.Close();
                }
            }
        }
    }
    
    internal void LoadTableColumns(MetadataCache sqlContext, FieldItem metadataTable)
    {
        LoadColumnMetadata(sqlContext, metadataTable);
    }
    
    internal void LoadViewColumns(MetadataCache sqlContext, LinkItem metadataView)
    {
        LoadColumnMetadata(sqlContext, metadataView);
    }
    
    internal void LoadProcedureColumns(MetadataCache sqlContext, ProcedureField metadataProcedure)
    {
        LoadColumnMetadata(sqlContext, metadataProcedure);
    }
    
    internal void LoadSynonymColumns(MetadataCache sqlContext, MetadataSynonym metadataSynonym)
    {
        LoadColumnMetadata(sqlContext, metadataSynonym);
    }
    
    internal void LoadProcedureParameters(MetadataCache sqlContext, ProcedureField metadataProcedure)
    {}
    
    /// <summary>
    /// Each LoadMetadataFor method checks CanLoad and then reaches LoadColumnMetadata through a
    /// type-specific wrapper.
    /// </summary>
    internal void LoadMetadataForTable(MetadataCache sqlContext, FieldItem metadataTable)
    {
        if (CanLoad)
            LoadTableColumns(sqlContext, metadataTable);
    }
    
    internal void LoadMetadataForView(MetadataCache sqlContext, LinkItem metadataView)
    {
        if (CanLoad)
            LoadViewColumns(sqlContext, metadataView);
    }
    
    internal void LoadMetadataForProcedure(MetadataCache sqlContext, ProcedureField metadataProcedure)
    {
        if (CanLoad) {
            // Parameters are loaded before columns, inside one BeginUpdate/EndUpdate pair.
            // EndUpdate is in a finally so the pair stays balanced on failure.
            metadataProcedure.BeginUpdate();
            try {
                LoadProcedureParameters(sqlContext, metadataProcedure);
                LoadProcedureColumns(sqlContext, metadataProcedure);
            }
            finally {
                metadataProcedure.EndUpdate();
            }
        }
    }

    internal void LoadMetadataForSynonym(MetadataCache sqlContext, MetadataSynonym metadataSynonym)
    {
        if (CanLoad)
            LoadSynonymColumns(sqlContext, metadataSynonym);
    }

    internal void GetSchemaList(MetadataCache sqlContext, SchemaList schemaList, string fromDatabase)
    {
        // Resolves the database text to an identifier path and passes it to the overload, which
        // clears the list and adds nothing.
        IdentifierPath database = sqlContext.FindAggregateWithPrefix(fromDatabase);
        GetSchemaList(sqlContext, schemaList, database);
    }

    internal void GetSchemaList(MetadataCache sqlContext, SchemaList schemaList, IdentifierPath fromDatabase)
    {
        schemaList.ClearChildren();
    }
}

//
// Class MetadataLoaderBase (implementation helpers)
//
internal class MetadataLoaderBase
{
    /// <summary>
    /// Set once in the constructor and exposed read-only through Context.
    /// </summary>
    private MetadataCache context;
    private FilterRuleList filter;
    private ItemCollection container;
    /// <summary>
    /// The caller sets these filter strings, and Prepare resolves each non-empty one into the
    /// matching identifier field below.
    /// </summary>
    private string nameFilter;
    private string schemaFilter;
    private string databaseFilter;
    /// <summary>
    /// These stay null until Prepare resolves a filter. LoadObjects disposes and nulls all six in
    /// its finally, so the next load starts without them unless Prepare runs again.
    /// </summary>
    private QuotableIdentifier nameValue;
    private QuotableIdentifier schemaValue;
    private IdentifierPath databaseValue;
    private string excludeNameFilter;
    private string excludeSchemaFilter;
    private string excludeDatabaseFilter;
    private QuotableIdentifier excludeNameValue;
    private QuotableIdentifier excludeSchemaValue;
    private IdentifierPath excludeDatabaseValue;
    /// <summary>
    /// When true, NormalizeName trims filter text before it is resolved.
    /// </summary>
    private bool trimNames;

    internal MetadataCache Context
    {
        get
        {
            return this.context;
        }
    }
    public FilterRuleList Filter
    {
        get
        {
            return this.filter;
        }
        set
        {
            this.filter = value;
        }
    }
    public ItemCollection Container
    {
        get
        {
            return this.container;
        }
        set
        {
            this.container = value;
        }
    }
    internal bool TrimNames
    {
        get
        {
            return this.trimNames;
        }
        set
        {
            this.trimNames = value;
        }
    }
    internal string NameFilter
    {
        get
        {
            return this.nameFilter;
        }
        set
        {
            this.nameFilter = value;
        }
    }
    internal string SchemaFilter
    {
        get
        {
            return this.schemaFilter;
        }
        set
        {
            this.schemaFilter = value;
        }
    }
    internal string DatabaseFilter
    {
        get
        {
            return this.databaseFilter;
        }
        set
        {
            this.databaseFilter = value;
        }
    }          
    internal string ExcludeNameFilter
    {
        get
        {
            return this.excludeNameFilter;
        }
        set
        {
            this.excludeNameFilter = value;
        }
    }
    internal string ExcludeSchemaFilter
    {
        get
        {
            return this.excludeSchemaFilter;
        }
        set
        {
            this.excludeSchemaFilter = value;
        }
    }
    internal string ExcludeDatabaseFilter
    {
        get
        {
            return this.excludeDatabaseFilter;
        }
        set
        {
            this.excludeDatabaseFilter = value;
        }
    }

    internal MetadataLoaderBase(MetadataCache context)
    {
        this.context = context;
    }

    internal virtual void BuildIndexes()
    {
    }

    /// <summary>
    /// Name and schema filters are resolved with FindTableWithPrefix, and database filters with
    /// FindAggregateWithPrefix. A null or empty filter leaves its value untouched. This must run
    /// before ApplyFilterValues or ApplyExcludeFilterValues for those to change anything.
    /// </summary>
    protected virtual void Prepare()
    {
        if (!String.IsNullOrEmpty(nameFilter))
            this.nameValue = Context.FindTableWithPrefix(NormalizeName(nameFilter));
        if (!String.IsNullOrEmpty(schemaFilter))
            this.schemaValue = Context.FindTableWithPrefix(NormalizeName(schemaFilter));
        if (!String.IsNullOrEmpty(databaseFilter))
            databaseValue = Context.FindAggregateWithPrefix(NormalizeName(databaseFilter));
        if (!String.IsNullOrEmpty(excludeNameFilter))
            excludeNameValue = Context.FindTableWithPrefix(NormalizeName(excludeNameFilter));
        if (!String.IsNullOrEmpty(excludeSchemaFilter))
            excludeSchemaValue = Context.FindTableWithPrefix(NormalizeName(excludeSchemaFilter));
        if (!String.IsNullOrEmpty(excludeDatabaseFilter))
            excludeDatabaseValue = Context.FindAggregateWithPrefix(NormalizeName(excludeDatabaseFilter));
    }

    internal virtual void OnLoadFinished()
    { }

    protected virtual void SetDatabaseScope(IdentifierPath database, QuotableIdentifier schema, QuotableIdentifier name)
    { }

    /// <summary>
    /// Overwrites only the parts that have a resolved value. For example, if only schemaFilter was
    /// resolved, schema is assigned and name and database stay as they were.
    /// </summary>
    protected void ApplyFilterValues(IdentifierPath database, QuotableIdentifier schema, QuotableIdentifier name)
    {
        if (nameValue != null)
            name.Assign(nameValue);
        if (schemaValue != null)
            schema.Assign(schemaValue);
        if (databaseValue != null)
            database.Assign(databaseValue);
    }

    protected virtual void SetExcludeScope(IdentifierPath database, QuotableIdentifier schema, QuotableIdentifier name)
    { }

    /// <summary>
    /// Works like ApplyFilterValues but uses the exclude values, each part independently.
    /// </summary>
    protected virtual void ApplyExcludeFilterValues(IdentifierPath database, QuotableIdentifier schema, QuotableIdentifier name)
    {
        if (excludeNameValue != null)
            name.Assign(excludeNameValue);
        if (excludeSchemaValue != null)
            schema.Assign(excludeSchemaValue);
        if (excludeDatabaseValue != null)
            database.Assign(excludeDatabaseValue);
    }

    protected virtual void OnObjectLoading(LinkedDataItem item, ValueMapping mapping)
    { }

    /// <summary>
    /// Controls the LoadObjects loop. It returns false here, so the base loop body never runs. An
    /// override must eventually return false to end the loop.
    /// </summary>
    protected virtual bool HasMoreScopes()
    {
        return false;
    }

    protected virtual bool AllowLoad()
    {
        return true;
    }

    /// <summary>
    /// With TrimNames true, " dbo " becomes "dbo". Otherwise the text passes through unchanged.
    /// </summary>
    protected string NormalizeName(string s)
    {
        if (TrimNames)
            return s.Trim();
        else
            return s;
    }
    
    internal void LoadObjects(ItemCollection metadataContainer, FilterRuleList metadataFilter,
        IdentifierPath filterDatabase)
    {
        // These scratch identifiers are created once and reused for every scope. Each iteration
        // resets them before the hooks fill them.
        IdentifierPath usedDatabaseList = new IdentifierPath(Context);
        IdentifierPath targetDatabaseList = new IdentifierPath(Context);
        QuotableIdentifier sourceSchema = new QuotableIdentifier(Context);
        QuotableIdentifier targetSchema = new QuotableIdentifier(Context);
        QuotableIdentifier sourceName = new QuotableIdentifier(Context);
        QuotableIdentifier targetName = new QuotableIdentifier(Context);
        IdentifierPath inputs = new IdentifierPath(Context);
        IdentifierPath outputs = new IdentifierPath(Context);
        ValueMapping mapping = null;
        IdentifierPath defDatabase = null;

        // Stores the filter and container so hooks can reach them through the Filter and Container
        // properties.
        this.filter = metadataFilter;
        this.container = metadataContainer;
        Container.BeginUpdate();
        try {
            // The default database is looked up only when databases are supported and no
            // filterDatabase was given. A non-empty filterDatabase always takes priority below.
            bool supportsDatabases = Context.DatabaseSource.IsSupportDatabases();
            if (supportsDatabases) 
                if (SqlHelpers.IsEmptyChain(filterDatabase)) 
                    defDatabase = Context.DatabaseSource.GetDefaultDatabaseName(Context);
                else 
                    defDatabase = null;
            
            BuildIndexes();
            while (HasMoreScopes()) {
                sourceName.Text = "";
                // Source parts start empty each scope, with quoting set by whether the source
                // folds identifier case.
                sourceName.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
                sourceSchema.Text = "";
                sourceSchema.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
                
                usedDatabaseList.ClearChildren();
                targetDatabaseList.ClearChildren();
                
                // The subclass fills the source scope. If it leaves the name empty, no item is
                // built for this scope.
                SetDatabaseScope(usedDatabaseList, sourceSchema, sourceName);

                // Database fallback order: the scope's own value, then filterDatabase, then
                // defDatabase. For example, if the scope sets none and filterDatabase is empty but
                // a default was found, the default is used.
                if (Context.DatabaseSource.IsSupportDatabases() && SqlHelpers.IsEmptyChain(usedDatabaseList))
                    if (!SqlHelpers.IsEmptyChain(filterDatabase))
                        usedDatabaseList.Assign(filterDatabase);
                    else if (!SqlHelpers.IsEmptyChain(defDatabase))
                        usedDatabaseList.Assign(defDatabase);

                if (!sourceName.IsEmpty()) {
                    FieldItem item = metadataContainer.BuildFieldItem(sourceName, sourceSchema, usedDatabaseList);
                    if (item != null) {
                        targetName.Text = "";
                        // Target parts start quoted, unlike the source parts above.
                        targetName.IsQuoted = true;
                        targetSchema.Text = "";
                        targetSchema.IsQuoted = true;
                        
                        SetExcludeScope(targetDatabaseList, targetSchema, targetName);
                        
                        if (Context.DatabaseSource.IsSupportDatabases() && SqlHelpers.IsEmptyChain(targetDatabaseList))
                            if (!SqlHelpers.IsEmptyChain(filterDatabase))
                                targetDatabaseList.Assign(filterDatabase);
                            else if (!SqlHelpers.IsEmptyChain(defDatabase))
                                targetDatabaseList.Assign(defDatabase);

                        // A mapping is created only when the exclude scope produced a target name.
                        if (!targetName.IsEmpty()) {
                            mapping = item.Relations.AddValueMapping();
                            mapping.Source = targetDatabaseList;
                            mapping.MinValue = targetSchema;
                            mapping.MaxValue = targetName;
                            // Hooks run in this order: OnBeforeObjectLoad, OnObjectLoading,
                            // ApplyObjectFilters, DoNotifyChangeMetadataSchemaEngine,
                            // OnAfterObjectLoad. The last two sit in finally blocks, so they run
                            // even when an earlier step throws.
                            OnBeforeObjectLoad(item, mapping);
                            try {
                                OnObjectLoading(item, mapping);

                                bool modified = false;
                                try {
                                    inputs.ClearChildren();
                                    outputs.ClearChildren();
                                    ApplyObjectFilters(item, mapping, inputs, outputs);
                                    // If ApplyObjectFilters leaves inputs empty, the flag becomes
                                    // true and the mapping's input references are cleared after
                                    // the paths are assigned.
                                    modified = modified || SqlHelpers.IsEmptyChain(inputs);
                                    mapping.Inputs.AssignPath(inputs);
                                    mapping.OutputItems.AssignPath(outputs);
                                    if (modified)
                                        mapping.Inputs.ClearReferences();
                                }
                                finally {
                                    DoNotifyChangeMetadataSchemaEngine();
                                }
                            }
                            finally {
                                OnAfterObjectLoad(item, mapping);
                            }
                        }
                    }
                }
                
                // If an equal mapping sits at an earlier index, that earlier one is removed and
                // the new one kept. For example, with equal mappings at 2 and 5 where this one is
                // 5, index 2 is removed.
                if (mapping != null) {
                    ValueMappingCollection mappings = mapping.OwningCollection;
                    int index = mappings.IndexOfValueMapping(mapping);
                    int duplicateIndex = mappings.FindValueMappingIndex(mapping.Inputs, mapping.MinValue,
                        mapping.MaxValue, mapping.OutputItems, mapping.Source);
                    if (index != -1 && duplicateIndex != -1 && duplicateIndex < index)
                        mappings.RemoveItemAt(duplicateIndex);
                }
            }
        }
        finally {
            // The resolved filter values are disposed first, even if an exception escapes, so
            // none stays set for the next call.
            SqlHelpers.DisposeAndClear<IdentifierPath>(ref excludeDatabaseValue);
            SqlHelpers.DisposeAndClear<QuotableIdentifier>(ref excludeSchemaValue);
            SqlHelpers.DisposeAndClear<QuotableIdentifier>(ref excludeNameValue);
            SqlHelpers.DisposeAndClear<IdentifierPath>(ref databaseValue);
            SqlHelpers.DisposeAndClear<QuotableIdentifier>(ref schemaValue);
            SqlHelpers.DisposeAndClear<QuotableIdentifier>(ref nameValue);
            // OnLoadFinished runs next. The scratch identifiers are released after it, and
            // EndUpdate comes last to balance the BeginUpdate above.
            OnLoadFinished();
            // The scratch identifiers are released only after OnLoadFinished, so that hook can
            // still read them.
            usedDatabaseList.ReleaseItems();
            targetDatabaseList.ReleaseItems();
            sourceSchema.ClearText();
            targetSchema.ClearText();
            sourceName.ClearText();
            targetName.ClearText();
            inputs.ReleaseItems();
            outputs.ReleaseItems();
            Container.EndUpdate();
        }
    }

    protected virtual void OnBeforeObjectLoad(LinkedDataItem item, ValueMapping mapping)
    { }
    
    protected virtual void OnAfterObjectLoad(LinkedDataItem item, ValueMapping mapping)
    { }

    protected virtual void DoNotifyChangeMetadataSchemaEngine()
    { }
    
    protected virtual void ApplyObjectFilters(LinkedDataItem item, ValueMapping mapping,
        IdentifierPath inputs, IdentifierPath outputs)
    { }
    
    protected virtual void OnInitialize()
    { }
}
