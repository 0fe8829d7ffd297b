/*
 * Turns typed name text into parsed object references for the current SQL dialect provider. It
 * also holds the metadata connection, a query context and six name filters. Each lookup tokenizes
 * the text with a provider-made scanner, runs a provider-made parser over a pooled list of
 * reference-counted nodes, and reads the result from the parser. Two parser/scanner pairs, read
 * and write, are built lazily and shared under a lock; the other lookups build a throwaway pair
 * per call. Changes to provider, connection, context or filters request an update. When it
 * completes, DoUpdated may drop the cached pairs and notifies subscribed nodes. Aggregate and
 * built-in function name lists are fetched lazily from the provider and cleared whenever the
 * provider changes.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Xml.Schema;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Drawing.Design;
using System.ComponentModel.Design;

/// <summary>
/// Most lookups and all Load methods need DatabaseSource to be set. Without it they throw
/// BuildException or fall back to wrapping the raw text unparsed, depending on the method.
/// </summary>
[ToolboxItem(false)]
internal sealed class MetadataCache : UpdatableObject {
    /// <summary>
    /// The read pair is used only by FindTableObject and IsExistingTable, always while the scanner
    /// is locked. Each field stays null until first use and is reset to null by DoUpdated after a
    /// provider change.
    /// </summary>
    private Scanner readScanner;
    private PathNavigator readNavigator;
    /// <summary>
    /// The write pair is used only by FindAggregate, under a lock on writeScanner. It is kept apart
    /// from the read pair, so an aggregate lookup does not wait for a table lookup.
    /// </summary>
    private Scanner writeScanner;
    private PathNavigator writeNavigator;
    /// <summary>
    /// While held, this cache is subscribed to the provider's Disposing and Changed events. Every
    /// place that replaces the field removes those handlers first.
    /// </summary>
    private SqlSyntaxProvider syntaxProvider;
    /// <summary>
    /// Only the Opened event is hooked. TableExists reads CanLoad and OpenReader from this object,
    /// so it must be non-null there.
    /// </summary>
    private MetadataComponent connection;
    /// <summary>
    /// Its Groups collection is searched by HasAggregateMatch and ResolveAggregate. It starts null
    /// and no events are hooked on it.
    /// </summary>
    private ItemCollection queryContext;
    /// <summary>
    /// The six filter formatters are owned by this cache: created in the constructor, never
    /// replaced, and disposed in Dispose. Setters pass values into them through Assign instead of
    /// swapping the instance.
    /// </summary>
    private TextFormatter nameFilter;
    private TextFormatter schemaFilter;
    private TextFormatter catalogFilter;
    private TextFormatter tableFilter;
    private TextFormatter viewFilter;
    private TextFormatter procedureFilter;
    /// <summary>
    /// Null until the first built-in function query, and null again after Invalidate or Dispose.
    /// </summary>
    private IdentifierPathList builtinFunctionNames;
    /// <summary>
    /// These three lists are filled together by FillAggregateNames and cleared together by
    /// ClearAggregateNames. So either all are null or all are filled, and a null check on any one
    /// of them is enough.
    /// </summary>
    private IdentifierPathList prefixedOneParamAggregateNames;
    private IdentifierPathList oneParamAggregateNames;
    private IdentifierPathList starAggregateNames;
    /// <summary>
    /// Set by Invalidate when the provider is replaced or reports a change. DoUpdated reads it to
    /// decide whether to drop the cached parsers and raise SyntaxProviderChanged, then clears it.
    /// </summary>
    private bool refreshPending;
    internal event EventHandler SyntaxProviderChanged;
    /// <summary>
    /// The first access creates the scanner from DatabaseSource, so the provider must be set before
    /// any read lookup. Later accesses return the same instance until DoUpdated resets it.
    /// </summary>
    protected Scanner ReadSession {
        get {
            return GetReadSession();
        }
    }
    /// <summary>
    /// The parser is built over ReadSession, so touching this also creates the read scanner if
    /// needed.
    /// </summary>
    protected PathNavigator ReadCommand {
        get {
            return GetReadCommand();
        }
    }
    protected Scanner WriteSession {
        get {
            return GetWriteSession();
        }
    }
    protected PathNavigator WriteCommand {
        get {
            return GetWriteCommand();
        }
    }
    /// <summary>
    /// The setter compares references and, on a real change, rehooks provider events and
    /// invalidates all cached parsers and name lists.
    /// </summary>
    internal SqlSyntaxProvider DatabaseSource {
        get {
            return syntaxProvider;
        }
        set {
            SetDatabaseSource(value);
        }
    }
    /// <summary>
    /// Setting a different value moves the Opened handler from the old connection to the new one
    /// and requests an update.
    /// </summary>
    internal MetadataComponent ConnectionSource {
        get {
            return connection;
        }
        set {
            SetConnectionSource(value);
        }
    }
    /// <summary>
    /// The setter requests an update only when the reference changes. Nothing else is reset.
    /// </summary>
    public ItemCollection QueryContext {
        get {
            return queryContext;
        }
        set {
            SetQueryContext(value);
        }
    }
    /// <summary>
    /// The getter returns the owned formatter. The setter does not store the given object; it calls
    /// Assign on the owned one.
    /// </summary>
    internal TextFormatter NameFilter {
        get {
            return nameFilter;
        }
        set {
            SetNameFilter(value);
        }
    }
    internal TextFormatter SchemaFilter {
        get {
            return schemaFilter;
        }
        set {
            SetSchemaFilter(value);
        }
    }
    internal TextFormatter CatalogFilter {
        get {
            return catalogFilter;
        }
        set {
            SetCatalogFilter(value);
        }
    }
    internal TextFormatter TableFilter {
        get {
            return tableFilter;
        }
        set {
            SetTableFilter(value);
        }
    }
    internal TextFormatter ViewFilter {
        get {
            return viewFilter;
        }
        set {
            SetViewFilter(value);
        }
    }
    internal TextFormatter ProcedureFilter {
        get {
            return procedureFilter;
        }
        set {
            SetProcedureFilter(value);
        }
    }
    /// <summary>
    /// Used as a set of ExtendableNode keys; the stored value is never read. Keys are copied before
    /// DoUpdated walks them, so a callback may subscribe or unsubscribe safely during notification.
    /// </summary>
    private Hashtable subscribers = new Hashtable();
    /// <summary>
    /// Starts with no provider, connection or context. The table and view filters start disabled
    /// with bold and italic set. The schema filter's Justify is Custom; the catalog, view and
    /// procedure filters use None.
    /// </summary>
    public MetadataCache(UpdatableObject owner) : base(owner) {
        this.refreshPending = false;
        this.syntaxProvider = null;
        this.connection = null;
        this.queryContext = null;
        this.nameFilter = new PlainTextFormatter(this);
        this.schemaFilter = new PlainTextFormatter(this);
        this.schemaFilter.Justify = Category.Custom;
        this.catalogFilter = new PlainTextFormatter(this);
        this.catalogFilter.Justify = Category.None;
        this.tableFilter = new PlainTextFormatter(this);
        this.tableFilter.Enabled = false;
        this.tableFilter.Bold = true;
        this.tableFilter.Italic = true;
        this.viewFilter = new PlainTextFormatter(this);
        this.viewFilter.Enabled = false;
        this.viewFilter.Bold = true;
        this.viewFilter.Italic = true;
        this.viewFilter.Justify = Category.None;
        this.procedureFilter = new PlainTextFormatter(this);
        this.procedureFilter.Justify = Category.None;
    }
    /// <summary>
    /// Removes the provider and connection handlers so neither can call back into a disposed cache.
    /// Then it disposes the owned filters and name lists before the base class.
    /// </summary>
    public override void Dispose() {
        if (this.syntaxProvider != null) {
            this.syntaxProvider.Disposing -= new EventHandler(this.OnSyntaxProviderDisposing);
            this.syntaxProvider.Changed -= new EventHandler(this.OnSyntaxProviderChanged);
        }
        if (this.connection != null) {
            this.connection.Opened -= new EventHandler(this.OnConnectionOpened);
        }
        this.procedureFilter.Dispose();
        this.viewFilter.Dispose();
        this.tableFilter.Dispose();
        this.catalogFilter.Dispose();
        this.schemaFilter.Dispose();
        this.nameFilter.Dispose();
        this.ClearBuiltinFunctionNames();
        this.ClearAggregateNames();
        base.Dispose();
    }
    ~MetadataCache() {
    }
    /// <summary>
    /// Indexer assignment means subscribing a node twice still leaves one entry, so it is notified
    /// once per update.
    /// </summary>
    internal void Subscribe(ExtendableNode node) {
        this.subscribers[node] = 0;
    }
    /// <summary>
    /// Removing a node that is not present does nothing. Removing one during DoUpdated's loop stops
    /// its notification if it has not yet been reached.
    /// </summary>
    internal void Unsubscribe(ExtendableNode node) {
        this.subscribers.Remove(node);
    }
    private Scanner GetReadSession() {
        if (this.readScanner == null) {
            this.readScanner = this.DatabaseSource.CreateScanner();
        }
        return this.readScanner;
    }
    /// <summary>
    /// Passes this cache as the parser's context, so parsed objects are created against this cache.
    /// </summary>
    private PathNavigator GetReadCommand() {
        if (this.readNavigator == null) {
            this.readNavigator = this.DatabaseSource.CreateParser(this.ReadSession, this);
        }
        return this.readNavigator;
    }
    private Scanner GetWriteSession() {
        if (this.writeScanner == null) {
            this.writeScanner = this.DatabaseSource.CreateScanner();
        }
        return this.writeScanner;
    }
    private PathNavigator GetWriteCommand() {
        if (this.writeNavigator == null) {
            this.writeNavigator = this.DatabaseSource.CreateParser(this.WriteSession, this);
        }
        return this.writeNavigator;
    }
    /// <summary>
    /// Change handling is wrapped in BeginUpdate/EndUpdate, so the RequestUpdate from Invalidate
    /// joins one batch instead of firing mid-change. Null is accepted: it only unhooks the old
    /// provider and invalidates.
    /// </summary>
    private void SetDatabaseSource(SqlSyntaxProvider value) {
        SqlSyntaxProvider oldProvider = this.syntaxProvider;
        SqlSyntaxProvider newProvider = value;
        if (oldProvider != newProvider) {
            this.BeginUpdate();
            try {
                // Old handlers come off before the field is overwritten. Otherwise a disposed or
                // changed old provider could still invalidate this cache.
                if (this.syntaxProvider != null) {
                    this.syntaxProvider.Disposing -= new EventHandler(this.OnSyntaxProviderDisposing);
                    this.syntaxProvider.Changed -= new EventHandler(this.OnSyntaxProviderChanged);
                }
                this.syntaxProvider = value;
                if (this.syntaxProvider != null) {
                    this.syntaxProvider.Disposing += new EventHandler(this.OnSyntaxProviderDisposing);
                    this.syntaxProvider.Changed += new EventHandler(this.OnSyntaxProviderChanged);
                }
                this.Invalidate();
            } finally {
                this.EndUpdate();
            }
        }
    }
    /// <summary>
    /// The old connection is unhooked before the new one is hooked. On Opened, the dialect drops
    /// its cached default database name.
    /// </summary>
    private void SetConnectionSource(MetadataComponent value) {
        if (this.connection != value) {
            if (this.connection != null) {
                this.connection.Opened -= new EventHandler(this.OnConnectionOpened);
                this.connection = null;
            }
            this.connection = value;
            if (this.connection != null) {
                this.connection.Opened += new EventHandler(this.OnConnectionOpened);
            }
            this.RequestUpdate();
        }
    }
    /// <summary>
    /// Does nothing when no provider is set. The connection can be opened before a dialect is
    /// assigned.
    /// </summary>
    private void OnConnectionOpened(object sender, EventArgs args) {
        if (this.syntaxProvider != null) {
            this.syntaxProvider.ResetCachedDefaultDatabaseName();
        }
    }
    private void SetQueryContext(ItemCollection value) {
        ItemCollection oldContext = this.queryContext;
        ItemCollection newContext = value;
        if (oldContext != newContext) {
            this.queryContext = value;
            this.RequestUpdate();
        }
    }
    /// <summary>
    /// Goes through the property setter, not the field, so handlers are removed and caches
    /// invalidated just as for an explicit reset.
    /// </summary>
    private void OnSyntaxProviderDisposing(object sender, EventArgs args) {
        this.DatabaseSource = null;
    }
    /// <summary>
    /// Clearing through the property also unhooks the Opened handler from the connection.
    /// </summary>
    private void OnConnectionSourceDisposing(object sender) {
        this.ConnectionSource = null;
    }
    /// <summary>
    /// Comparing against the owned instance means assigning the getter's own result back is a
    /// no-op. Any other value is passed to the owned formatter's Assign and triggers an update; the
    /// caller keeps its own object. The five setters below follow the same pattern.
    /// </summary>
    private void SetNameFilter(TextFormatter value) {
        TextFormatter oldFormatter = this.nameFilter;
        TextFormatter newFormatter = value;
        if (oldFormatter != newFormatter) {
            this.nameFilter.Assign(value);
            this.RequestUpdate();
        }
    }
    private void SetSchemaFilter(TextFormatter value) {
        TextFormatter oldFormatter = this.schemaFilter;
        TextFormatter newFormatter = value;
        if (oldFormatter != newFormatter) {
            this.schemaFilter.Assign(value);
            this.RequestUpdate();
        }
    }
    private void SetCatalogFilter(TextFormatter value) {
        TextFormatter oldFormatter = this.catalogFilter;
        TextFormatter newFormatter = value;
        if (oldFormatter != newFormatter) {
            this.catalogFilter.Assign(value);
            this.RequestUpdate();
        }
    }
    private void SetTableFilter(TextFormatter value) {
        TextFormatter oldFormatter = this.tableFilter;
        TextFormatter newFormatter = value;
        if (oldFormatter != newFormatter) {
            this.tableFilter.Assign(value);
            this.RequestUpdate();
        }
    }
    private void SetViewFilter(TextFormatter value) {
        TextFormatter oldFormatter = this.viewFilter;
        TextFormatter newFormatter = value;
        if (oldFormatter != newFormatter) {
            this.viewFilter.Assign(value);
            this.RequestUpdate();
        }
    }
    private void SetProcedureFilter(TextFormatter value) {
        TextFormatter oldFormatter = this.procedureFilter;
        TextFormatter newFormatter = value;
        if (oldFormatter != newFormatter) {
            this.procedureFilter.Assign(value);
            this.RequestUpdate();
        }
    }
    /// <summary>
    /// Every call builds a fresh scanner and parser, so no lock is needed and the shared pairs are
    /// untouched. The root node is AddRef'd before it goes into the pooled list and released in the
    /// outer finally. The list goes back to the pool in the inner finally, even when the method
    /// throws. SetPath runs over the list; PruneBelow then trims it to SqlHelpers.PruneLevel. An
    /// empty list means the text did not match and raises ValidationException; otherwise the first
    /// node becomes the root and GetPathEntry yields the result.
    /// </summary>
    internal SimpleQuery FindTable(string text) {
        if (this.DatabaseSource == null) {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
        }
        Scanner scanner = this.DatabaseSource.CreateScanner();
        scanner.Tokenize(text);
        PathNavigator navigator = this.DatabaseSource.CreateParser(scanner, this);
        RefNode root = SqlHelpers.RefNodeFactory.Create(null, 0);
        SimpleQuery result;
        try {
            root.AddRef();
            RefNodeList nodes = SqlHelpers.RefNodeListPool.Acquire();
            try {
                nodes.AddRetained(root);
                navigator.SetPath(nodes);
                navigator.PruneBelow(nodes, SqlHelpers.PruneLevel);
                if (nodes.Count <= 0) {
                    result = null;
                    // A Level of -1 means the parser holds no position, so the exception carries a
                    // null token rather than indexing the scanner with -1.
                    QueryParameter token = (navigator.Level != -1) ? scanner.GetToken(navigator.Level) : null;
                    throw new ValidationException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24089), SqlHelpers.InvalidObjectNameText), token);
                }
                navigator.SetRoot((RefNode)nodes[0]);
                navigator.NextEntry();
                result = navigator.GetPathEntry();
            } finally {
                SqlHelpers.RefNodeListPool.Return(nodes);
            }
        } finally {
            root.Release();
        }
        return result;
    }
    /// <summary>
    /// Same flow as FindTable, but the parse starts with SetContainer and the result is read with
    /// GetTarget. A non-match also throws.
    /// </summary>
    internal QueryBase FindView(string text) {
        if (this.DatabaseSource == null) {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
        }
        Scanner scanner = this.DatabaseSource.CreateScanner();
        scanner.Tokenize(text);
        PathNavigator navigator = this.DatabaseSource.CreateParser(scanner, this);
        RefNode root = SqlHelpers.RefNodeFactory.Create(null, 0);
        QueryBase result;
        try {
            root.AddRef();
            RefNodeList nodes = SqlHelpers.RefNodeListPool.Acquire();
            try {
                nodes.AddRetained(root);
                navigator.SetContainer(nodes);
                navigator.PruneBelow(nodes, SqlHelpers.PruneLevel);
                if (nodes.Count <= 0) {
                    result = null;
                    QueryParameter token = (navigator.Level != -1) ? scanner.GetToken(navigator.Level) : null;
                    throw new ValidationException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24089), SqlHelpers.InvalidObjectNameText), token);
                }
                navigator.SetRoot((RefNode)nodes[0]);
                navigator.NextEntry();
                result = navigator.GetTarget();
            } finally {
                SqlHelpers.RefNodeListPool.Return(nodes);
            }
        } finally {
            root.Release();
        }
        return result;
    }
    /// <summary>
    /// Unlike FindTable, this never throws on a non-match; it returns null. Without a provider it
    /// wraps the raw text, marked unquoted, in a QuotableIdentifier without parsing. Null or empty
    /// text returns null, but only once a provider is set.
    /// </summary>
    public QuotableIdentifier FindTableObject(string text) {
        if (this.DatabaseSource == null) {
            return new QuotableIdentifier(this, text, false);
        }
        QuotableIdentifier result;
        if (string.IsNullOrEmpty(text)) {
            result = null;
            return result;
        }
        Scanner scanner = this.ReadSession;
        // The lock is taken on the shared scanner because Tokenize replaces its tokens and the
        // shared read parser reads them. Two unlocked callers would parse each other's text.
        // IsExistingTable locks the same object.
        Monitor.Enter(scanner);
        try {
            this.ReadSession.Tokenize(text);
            PathNavigator navigator = this.ReadCommand;
            RefNode root = SqlHelpers.RefNodeFactory.Create(null, 0);
            try {
                root.AddRef();
                RefNodeList nodes = SqlHelpers.RefNodeListPool.Acquire();
                try {
                    nodes.AddRetained(root);
                    navigator.SetProjection(nodes);
                    navigator.PruneBelow(nodes, SqlHelpers.PruneLevel);
                    if (nodes.Count <= 0) {
                        result = null;
                    } else {
                        navigator.SetRoot((RefNode)nodes[0]);
                        navigator.NextEntry();
                        result = navigator.GetProjection();
                    }
                } finally {
                    SqlHelpers.RefNodeListPool.Return(nodes);
                }
            } finally {
                root.Release();
            }
        } finally {
            Monitor.Exit(scanner);
        }
        return result;
    }
    /// <summary>
    /// Tries up to three spellings and stops at the first non-null result. Example with quote marks
    /// [ and ]: the text Order Details is tried as is, then as [Order Details], then as whatever
    /// SqlHelpers.QuoteIdentifier builds. With no provider the first call always returns a new
    /// identifier, so the quote marks are never read.
    /// </summary>
    public QuotableIdentifier FindTableWithPrefix(string text) {
        return this.FindTableObject(text) ?? (this.FindTableObject(this.DatabaseSource.QuoteBegin + text + this.DatabaseSource.QuoteEnd) ?? this.FindTableObject(SqlHelpers.QuoteIdentifier(text, this.DatabaseSource.QuoteBegin, this.DatabaseSource.QuoteEnd)));
    }
    /// <summary>
    /// Mirrors FindTableObject on the write pair, parsing with SetSelection and reading with
    /// GetSelection. Without a provider it returns a one-part path built from the raw text. Empty
    /// text returns null, and a non-match also returns null.
    /// </summary>
    internal IdentifierPath FindAggregate(string text) {
        if (this.DatabaseSource == null) {
            IdentifierPath path = new IdentifierPath(this);
            path.AddNamedFirst(text, false);
            return path;
        }
        if (string.IsNullOrEmpty(text)) {
            return null;
        }
        IdentifierPath result;
        Scanner scanner = this.WriteSession;
        Monitor.Enter(scanner);
        try {
            this.WriteSession.Tokenize(text);
            PathNavigator navigator = this.WriteCommand;
            RefNode root = SqlHelpers.RefNodeFactory.Create(null, 0);
            try {
                root.AddRef();
                RefNodeList nodes = SqlHelpers.RefNodeListPool.Acquire();
                try {
                    nodes.AddRetained(root);
                    navigator.SetSelection(nodes);
                    navigator.PruneBelow(nodes, SqlHelpers.PruneLevel);
                    if (nodes.Count <= 0) {
                        result = null;
                    } else {
                        navigator.SetRoot((RefNode)nodes[0]);
                        navigator.NextEntry();
                        result = navigator.GetSelection();
                    }
                } finally {
                    SqlHelpers.RefNodeListPool.Return(nodes);
                }
            } finally {
                root.Release();
            }
        } finally {
            Monitor.Exit(scanner);
        }
        return result;
    }
    /// <summary>
    /// Empty text returns null before any provider access. Otherwise it tries the raw text, then
    /// the text wrapped in the provider's quote marks. With no provider, the first FindAggregate
    /// result is never null, so the second attempt is skipped.
    /// </summary>
    internal IdentifierPath FindAggregateWithPrefix(string text) {
        if (!string.IsNullOrEmpty(text)) {
            return this.FindAggregate(text) ?? this.FindAggregate(this.DatabaseSource.QuoteBegin + text + this.DatabaseSource.QuoteEnd);
        } else {
            return null;
        }
    }
    /// <summary>
    /// Uses a throwaway scanner and parser like FindTable, but a non-match returns null instead of
    /// throwing. There is no empty-text check here, so empty text is handed to the parser. Without
    /// a provider it returns a one-part reference from the raw text.
    /// </summary>
    internal DatasourceReference FindReference(string text) {
        if (this.DatabaseSource == null) {
            DatasourceReference reference = new DatasourceReference(this);
            reference.AddNamedFirst(text, false);
            return reference;
        }
        Scanner scanner = this.DatabaseSource.CreateScanner();
        scanner.Tokenize(text);
        PathNavigator navigator = this.DatabaseSource.CreateParser(scanner, this);
        RefNode root = SqlHelpers.RefNodeFactory.Create(null, 0);
        DatasourceReference result;
        try {
            root.AddRef();
            RefNodeList nodes = SqlHelpers.RefNodeListPool.Acquire();
            try {
                nodes.AddRetained(root);
                navigator.SetSelection(nodes);
                navigator.PruneBelow(nodes, SqlHelpers.PruneLevel);
                if (nodes.Count <= 0) {
                    result = null;
                } else {
                    navigator.SetRoot((RefNode)nodes[0]);
                    navigator.NextEntry();
                    result = navigator.GetSelection();
                }
            } finally {
                SqlHelpers.RefNodeListPool.Return(nodes);
            }
        } finally {
            root.Release();
        }
        return result;
    }
    /// <summary>
    /// Same two-attempt order as FindAggregateWithPrefix. CreateRelation relies on it to resolve
    /// the object name.
    /// </summary>
    internal DatasourceReference FindReferenceWithPrefix(string text) {
        if (!string.IsNullOrEmpty(text)) {
            return this.FindReference(text) ?? this.FindReference(this.DatabaseSource.QuoteBegin + text + this.DatabaseSource.QuoteEnd);
        } else {
            return null;
        }
    }
    /// <summary>
    /// Parses with SetFilter and reads GetFilter. A non-match throws ValidationException with its
    /// message taken straight from StringTable, not through TextResources as the other lookups do.
    /// </summary>
    internal Expression FindIndex(string text) {
        if (this.DatabaseSource == null) {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
        }
        Scanner scanner = this.DatabaseSource.CreateScanner();
        scanner.Tokenize(text);
        PathNavigator navigator = this.DatabaseSource.CreateParser(scanner, this);
        RefNode root = SqlHelpers.RefNodeFactory.Create(null, 0);
        Expression result;
        try {
            root.AddRef();
            RefNodeList nodes = SqlHelpers.RefNodeListPool.Acquire();
            try {
                nodes.AddRetained(root);
                navigator.SetFilter(nodes);
                navigator.PruneBelow(nodes, SqlHelpers.PruneLevel);
                if (nodes.Count <= 0) {
                    result = null;
                    QueryParameter token = (navigator.Level != -1) ? scanner.GetToken(navigator.Level) : null;
                    throw new ValidationException(StringTable.Lookup(24131), token);
                }
                navigator.SetRoot((RefNode)nodes[0]);
                navigator.NextEntry();
                result = navigator.GetFilter();
            } finally {
                SqlHelpers.RefNodeListPool.Return(nodes);
            }
        } finally {
            root.Release();
        }
        return result;
    }
    /// <summary>
    /// Parses with SetOrder and reads GetOrder. A non-match returns null rather than throwing.
    /// </summary>
    internal ColumnBase FindColumn(string text) {
        if (this.DatabaseSource == null) {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
        }
        Scanner scanner = this.DatabaseSource.CreateScanner();
        scanner.Tokenize(text);
        PathNavigator navigator = this.DatabaseSource.CreateParser(scanner, this);
        RefNode root = SqlHelpers.RefNodeFactory.Create(null, 0);
        ColumnBase result;
        try {
            root.AddRef();
            RefNodeList nodes = SqlHelpers.RefNodeListPool.Acquire();
            try {
                nodes.AddRetained(root);
                navigator.SetOrder(nodes);
                navigator.PruneBelow(nodes, SqlHelpers.PruneLevel);
                if (nodes.Count <= 0) {
                    result = null;
                } else {
                    navigator.SetRoot((RefNode)nodes[0]);
                    navigator.NextEntry();
                    result = navigator.GetOrder();
                }
            } finally {
                SqlHelpers.RefNodeListPool.Return(nodes);
            }
        } finally {
            root.Release();
        }
        return result;
    }
    /// <summary>
    /// Parses with the enabled flag on and suppression off.
    /// </summary>
    internal Expression FindProcedure(string text) {
        return this.FindProcedureInternal(text, true, false);
    }
    /// <summary>
    /// Lets the caller choose the enabled flag; suppression stays off.
    /// </summary>
    internal Expression FindProcedureExact(string text, bool enabled) {
        return this.FindProcedureInternal(text, enabled, false);
    }
    /// <summary>
    /// Both flags are set on a navigator built for this call alone, so they do not carry over to
    /// other lookups or to the shared pairs. A non-match returns null.
    /// </summary>
    internal Expression FindProcedureInternal(string text, bool enabled, bool suppressed) {
        if (this.DatabaseSource == null) {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
        }
        Scanner scanner = this.DatabaseSource.CreateScanner();
        scanner.Tokenize(text);
        PathNavigator navigator = this.DatabaseSource.CreateParser(scanner, this);
        navigator.IsEnabled = enabled;
        navigator.IsSuppressed = suppressed;
        RefNode root = SqlHelpers.RefNodeFactory.Create(null, 0);
        Expression result;
        try {
            root.AddRef();
            RefNodeList nodes = SqlHelpers.RefNodeListPool.Acquire();
            try {
                nodes.AddRetained(root);
                navigator.SetGroup(nodes);
                navigator.PruneBelow(nodes, SqlHelpers.PruneLevel);
                if (nodes.Count <= 0) {
                    result = null;
                } else {
                    navigator.SetRoot((RefNode)nodes[0]);
                    navigator.NextEntry();
                    result = navigator.GetGroup();
                }
            } finally {
                SqlHelpers.RefNodeListPool.Return(nodes);
            }
        } finally {
            root.Release();
        }
        return result;
    }
    /// <summary>
    /// Starts the parse with SetHaving but reads the result with GetContainer. A non-match throws
    /// ValidationException carrying the failing token when one is known.
    /// </summary>
    internal ColumnContainer FindConstraint(string text) {
        if (this.DatabaseSource == null) {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
        }
        Scanner scanner = this.DatabaseSource.CreateScanner();
        scanner.Tokenize(text);
        PathNavigator navigator = this.DatabaseSource.CreateParser(scanner, this);
        RefNode root = SqlHelpers.RefNodeFactory.Create(null, 0);
        ColumnContainer result;
        try {
            root.AddRef();
            RefNodeList nodes = SqlHelpers.RefNodeListPool.Acquire();
            try {
                nodes.AddRetained(root);
                navigator.SetHaving(nodes);
                navigator.PruneBelow(nodes, SqlHelpers.PruneLevel);
                if (nodes.Count <= 0) {
                    result = null;
                    QueryParameter token = (navigator.Level != -1) ? scanner.GetToken(navigator.Level) : null;
                    throw new ValidationException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24144), SqlHelpers.InvalidConstraintText), token);
                }
                navigator.SetRoot((RefNode)nodes[0]);
                navigator.NextEntry();
                result = navigator.GetContainer();
            } finally {
                SqlHelpers.RefNodeListPool.Return(nodes);
            }
        } finally {
            root.Release();
        }
        return result;
    }
    /// <summary>
    /// The object name must resolve through FindReferenceWithPrefix, with the raw spelling tried
    /// first and then the quoted one; otherwise BuildException is thrown. The reference gets a
    /// back-link to its FromSource. An alias object is created only for non-empty alias text,
    /// resolved through FindTableWithPrefix.
    /// </summary>
    internal FromSource CreateRelation(string objectName, string alias) {
        DatasourceReference reference = this.FindReferenceWithPrefix(objectName);
        FromSource result;
        if (reference == null) {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(23460), SqlHelpers.ObjectNotFoundText));
        }
        FromSource source = new FromSource(this);
        source.FromObj = reference;
        source.FromObj.Datasource = source;
        if (!string.IsNullOrEmpty(alias)) {
            source.Alias = new ObjectAliasWriter(this);
            source.Alias.Alias = this.FindTableWithPrefix(alias);
        }
        result = source;
        return result;
    }
    /// <summary>
    /// A null objectName leaves an empty reference instead of failing. The alias is bound to this
    /// cache before it is attached.
    /// </summary>
    internal FromSource CreateRelationFromObject(IdentifierPath objectName, QuotableIdentifier alias) {
        FromSource source = new FromSource(this);
        source.FromObj = new DatasourceReference(this);
        if (objectName != null) {
            source.FromObj.Assign(objectName);
        }
        source.FromObj.Datasource = source;
        if (alias != null) {
            source.Alias = new ObjectAliasWriter(this);
            source.Alias.Alias = alias.Bind(this);
        }
        return source;
    }
    /// <summary>
    /// Copies the item's SecondaryLink into a new reference and keeps the item itself as
    /// LinkedItem. The item must not be null.
    /// </summary>
    internal FromSource CreateRelationFromDefinition(LinkedDataItem item, QuotableIdentifier alias) {
        FromSource source = new FromSource(this);
        source.FromObj = new DatasourceReference(this);
        source.FromObj.Assign(item.SecondaryLink);
        source.FromObj.Datasource = source;
        source.LinkedItem = item;
        if (alias != null) {
            source.Alias = new ObjectAliasWriter(this);
            source.Alias.Alias = alias.Bind(this);
        }
        return source;
    }
    /// <summary>
    /// This and the Load methods below only forward to the provider, passing this cache as context.
    /// With no provider they throw BuildException instead of returning an empty result.
    /// </summary>
    internal void LoadDatabaseList(IdentifierPathList list) {
        if (this.DatabaseSource != null) {
            this.DatabaseSource.GetDatabaseList(this, list);
            return;
        }
        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
    }
    internal void LoadObjectMetadata(ItemCollection items, FilterRuleList filter, IdentifierPath path) {
        if (this.DatabaseSource != null) {
            this.DatabaseSource.LoadMetadataObjects(this, items, filter, path);
            return;
        }
        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
    }
    internal void LoadRelationMetadata(ItemCollection items, FilterRuleList filter, IdentifierPath path) {
        if (this.DatabaseSource != null) {
            this.DatabaseSource.LoadMetadataRelations(this, items, filter, path);
            return;
        }
        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
    }
    internal void LoadAggregateNames(ItemCollection items, IdentifierPath path) {
        if (this.DatabaseSource != null) {
            this.DatabaseSource.LoadMetadataCustomAggregateNames(this, items, path);
            return;
        }
        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
    }
    internal void LoadTableMetadata(FieldItem item) {
        if (this.DatabaseSource != null) {
            this.DatabaseSource.LoadMetadataForTable(this, item);
            return;
        }
        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
    }
    internal void LoadViewMetadata(LinkItem item) {
        if (this.DatabaseSource != null) {
            this.DatabaseSource.LoadMetadataForView(this, item);
            return;
        }
        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
    }
    internal void LoadProcedureMetadata(ProcedureField item) {
        if (this.DatabaseSource != null) {
            this.DatabaseSource.LoadMetadataForProcedure(this, item);
            return;
        }
        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
    }
    internal void LoadSynonymMetadata(MetadataSynonym item) {
        if (this.DatabaseSource != null) {
            this.DatabaseSource.LoadMetadataForSynonym(this, item);
            return;
        }
        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
    }
    internal void LoadQueryFields(string queryText, ProcedureParameterCollection parameters) {
        if (this.DatabaseSource != null) {
            this.DatabaseSource.LoadFieldsForQuery(this, queryText, parameters);
            return;
        }
        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Lookup(24183), SqlHelpers.NoSyntaxProviderText));
    }
    /// <summary>
    /// Checks only the prefixed one-parameter list. A null list triggers FillAggregateNames, which
    /// also fills the other two lists, so a provider must be set.
    /// </summary>
    internal bool IsAggregateName(IdentifierPath path) {
        if (this.prefixedOneParamAggregateNames == null) {
            this.FillAggregateNames();
        }
        return this.prefixedOneParamAggregateNames.IndexOfItem(path) != -1;
    }
    /// <summary>
    /// Lazy-fills all three aggregate lists on first use, the same way as IsAggregateName.
    /// </summary>
    internal bool IsOneParamAggregateName(IdentifierPath path) {
        if (this.oneParamAggregateNames == null) {
            this.FillAggregateNames();
        }
        return this.oneParamAggregateNames.IndexOfItem(path) != -1;
    }
    /// <summary>
    /// Lazy-fills all three aggregate lists on first use, the same way as IsAggregateName.
    /// </summary>
    internal bool IsStarAggregateName(IdentifierPath path) {
        if (this.starAggregateNames == null) {
            this.FillAggregateNames();
        }
        return this.starAggregateNames.IndexOfItem(path) != -1;
    }
    /// <summary>
    /// Returns true for the first candidate path from SqlHelpers.BuildCommandBatch that
    /// QueryContext.Groups can find. The candidate list is disposed in finally, including on that
    /// early return. QueryContext must be set.
    /// </summary>
    internal bool HasAggregateMatch(IdentifierPath path) {
        IdentifierPathList candidates = SqlHelpers.BuildCommandBatch(path);
        bool result;
        try {
            for (int index = 0; index < candidates.Count; index++) {
                if (this.QueryContext.Groups.FindReference(candidates[index]) != -1) {
                    result = true;
                    return result;
                }
            }
        } finally {
            candidates.Dispose();
        }
        result = false;
        return result;
    }
    /// <summary>
    /// Rewrites path in place with the first match, checking in order: prefixed one-parameter
    /// names, one-parameter names, star names. Checking only starAggregateNames for null is enough
    /// because the three lists are filled and cleared together. If none match and the context has
    /// groups, every candidate found in Groups is assigned in turn. So when several match, path
    /// ends holding the last one.
    /// </summary>
    internal void ResolveAggregate(IdentifierPath path) {
        if (this.starAggregateNames == null) {
            this.FillAggregateNames();
        }
        int index = this.prefixedOneParamAggregateNames.IndexOfItem(path);
        if (index != -1) {
            path.Assign(this.prefixedOneParamAggregateNames[index]);
            return;
        }
        int index2 = this.oneParamAggregateNames.IndexOfItem(path);
        if (index2 != -1) {
            path.Assign(this.oneParamAggregateNames[index2]);
            return;
        }
        int index3 = this.starAggregateNames.IndexOfItem(path);
        if (index3 != -1) {
            path.Assign(this.starAggregateNames[index3]);
            return;
        }
        if (this.QueryContext.Groups.Count > 0) {
            IdentifierPathList candidates = SqlHelpers.BuildCommandBatch(path);
            try {
                for (int i = 0; i < candidates.Count; i++) {
                    int groupIndex = this.QueryContext.Groups.FindReference(candidates[i]);
                    if (groupIndex != -1) {
                        path.Assign(this.QueryContext.Groups[groupIndex]);
                    }
                }
            } finally {
                candidates.Dispose();
            }
        }
    }
    /// <summary>
    /// The list is filled from the provider on first use and cleared whenever the provider changes.
    /// </summary>
    internal bool IsBuiltinFunction(IdentifierPath path) {
        if (this.builtinFunctionNames == null) {
            this.FillBuiltinFunctionNames();
        }
        return this.builtinFunctionNames.IndexOfItem(path) != -1;
    }
    /// <summary>
    /// On a match, path takes the listed entry's contents through Assign. With no match, path is
    /// left as given.
    /// </summary>
    internal void ResolveBuiltinFunction(IdentifierPath path) {
        if (this.builtinFunctionNames == null) {
            this.FillBuiltinFunctionNames();
        }
        int index = this.builtinFunctionNames.IndexOfItem(path);
        if (index != -1) {
            path.Assign(this.builtinFunctionNames[index]);
        }
    }
    /// <summary>
    /// Text starting with the provider's opening quote mark returns false before any parsing. Empty
    /// or null text also returns false. Otherwise the result is only whether the read parser leaves
    /// any node after pruning; no object is built. Non-empty text requires a provider.
    /// </summary>
    internal bool IsExistingTable(string text) {
        if (!string.IsNullOrEmpty(text) && text.StartsWith(this.DatabaseSource.QuoteBegin)) {
            return false;
        }
        if (string.IsNullOrEmpty(text)) {
            return false;
        }
        bool result;
        Scanner scanner = this.ReadSession;
        Monitor.Enter(scanner);
        // The scanner settings are saved after the lock is taken, so the values restored in
        // finally are the ones this caller found.
        bool trimSpaces = scanner.TrimSpaces, readComments = scanner.ReadComments;
        try {
            // These settings are put back on the shared read scanner in finally, so later
            // lookups tokenize as before.
            this.ReadSession.TrimSpaces = false;
            this.ReadSession.ReadComments = false;
            this.ReadSession.Tokenize(text);
            PathNavigator navigator = this.ReadCommand;
            RefNode root = SqlHelpers.RefNodeFactory.Create(null, 0);
            try {
                root.AddRef();
                RefNodeList nodes = SqlHelpers.RefNodeListPool.Acquire();
                try {
                    nodes.AddRetained(root);
                    navigator.SetProjection(nodes);
                    navigator.PruneBelow(nodes, SqlHelpers.PruneLevel);
                    result = (nodes.Count != 0);
                } finally {
                    SqlHelpers.RefNodeListPool.Return(nodes);
                }
            } finally {
                root.Release();
            }
        } finally {
            scanner.TrimSpaces = trimSpaces;
            scanner.ReadComments = readComments;
            Monitor.Exit(scanner);
        }
        return result;
    }
    /// <summary>
    /// Sends one command through the connection with tableName placed between two table strings. It
    /// reports true if the reader opens and false if anything throws. A connection that cannot load
    /// returns false without sending anything. The reader is closed in finally whenever it was
    /// opened. ConnectionSource must be set.
    /// </summary>
    internal bool TableExists(string tableName) {
        IDataReader dataReader = null;
        if (this.ConnectionSource.CanLoad) {
            bool result;
            try {
                dataReader = this.ConnectionSource.OpenReader(StringTable.Lookup(24501) + tableName + StringTable.Lookup(24459), false);
                result = true;
                return result;
            } catch {
                result = false;
                return result;
            } finally {
                if (dataReader != null && !dataReader.IsClosed) {
                    dataReader.Close();
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Folds a name to the form used for comparison. With no provider, quoted text is kept and
    /// unquoted text is uppercased. If the provider does not fold identifier case, every name is
    /// uppercased, quoted or not. Otherwise quoted text is kept and unquoted text goes upper or
    /// lower as the provider says. Example with lower folding: unquoted Orders becomes orders, but
    /// quoted "Orders" stays Orders, so the two compare unequal.
    /// </summary>
    private string NormalizeName(QuotableIdentifier name) {
        if (this.DatabaseSource == null) {
            if (name.IsQuoted) {
                return name.Text;
            }
            return name.Text.ToUpper();
        }
        if (!this.DatabaseSource.IsIdentCaseFolded()) {
            return name.Text.ToUpper();
        } else {
            if (name.IsQuoted) {
                return name.Text;
            }
            if (this.DatabaseSource.IsNonQuotedIdentifiersToUpperCase()) {
                return name.Text.ToUpper();
            }
            return name.Text.ToLower();
        }
    }
    /// <summary>
    /// After normalization, uses string.Compare without options, which is culture-sensitive and
    /// case-sensitive. Case matters only where NormalizeName kept the original text.
    /// </summary>
    internal int CompareNames(QuotableIdentifier left, QuotableIdentifier right) {
        string leftName = this.NormalizeName(left);
        return string.Compare(leftName, this.NormalizeName(right));
    }
    /// <summary>
    /// Applies the dialect rules only when both sides are QuotableIdentifier. Any other pair
    /// compares Text ignoring case.
    /// </summary>
    internal int CompareNamedObjects(TextNodeBase left, TextNodeBase right) {
        if ((left as QuotableIdentifier) != null && right is QuotableIdentifier) {
            return this.CompareNames((QuotableIdentifier)left, (QuotableIdentifier)right);
        }
        return string.Compare(left.Text, right.Text, true);
    }
    /// <summary>
    /// A path with fewer parts always sorts first, whatever its text. Equal-length paths are
    /// compared from the last part back to the first, and the first non-zero result wins. Example:
    /// [dbo, Orders] against [sales, Orders] finds Orders equal at index 1, then returns the
    /// dbo-versus-sales result. Two empty paths give 0.
    /// </summary>
    internal int CompareObjectNameLists(IdentifierPath left, IdentifierPath right) {
        int result = 0;
        ArrayList leftItems = new ArrayList();
        ArrayList rightItems = new ArrayList();
        left.CollectItemsInto(leftItems);
        right.CollectItemsInto(rightItems);
        if (leftItems.Count < rightItems.Count) {
            result = -1;
        } else {
            if (leftItems.Count > rightItems.Count) {
                result = 1;
            } else {
                if (leftItems.Count == 0 && rightItems.Count == 0) {
                    result = 0;
                } else {
                    result = 0;
                    for (int index = leftItems.Count - 1; index >= 0; index--) {
                        TextNodeBase leftItem = (TextNodeBase)leftItems[index];
                        TextNodeBase rightItem = (TextNodeBase)rightItems[index];
                        result = this.CompareNamedObjects(leftItem, rightItem);
                        if (result != 0) {
                            break;
                        }
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Same ordering as CompareObjectNameLists, but the parts are gathered with CollectItems
    /// instead of CollectItemsInto.
    /// </summary>
    internal int CompareCollectedNames(IdentifierPath left, IdentifierPath right) {
        int result = 0;
        ArrayList leftItems = new ArrayList();
        ArrayList rightItems = new ArrayList();
        left.CollectItems(leftItems);
        right.CollectItems(rightItems);
        if (leftItems.Count < rightItems.Count) {
            result = -1;
        } else {
            if (leftItems.Count > rightItems.Count) {
                result = 1;
            } else {
                if (leftItems.Count == 0 && rightItems.Count == 0) {
                    result = 0;
                } else {
                    result = 0;
                    for (int index = leftItems.Count - 1; index >= 0; index--) {
                        TextNodeBase leftItem = (TextNodeBase)leftItems[index];
                        TextNodeBase rightItem = (TextNodeBase)rightItems[index];
                        result = this.CompareNamedObjects(leftItem, rightItem);
                        if (result != 0) {
                            break;
                        }
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// The same reference, including both null, is equal. A null path matches a path with no parts
    /// and no DBLink. Different part counts never match. When neither side has a DBLink, the first
    /// parts must also match ignoring case; this is reached only with at least one part each,
    /// because two empty link-free paths returned earlier.
    /// </summary>
    internal bool IsSameObjectName(IdentifierPath left, IdentifierPath right) {
        if (left == right) {
            return true;
        }
        if ((left == null && right.Count == 0 && right.DBLink == null) || (right == null && left.Count == 0 && left.DBLink == null)) {
            return true;
        }
        if (left == null || right == null) {
            return false;
        }
        if (left.Count == 0 && right.Count == 0 && left.DBLink == null && right.DBLink == null) {
            return true;
        }
        if (left.Count != right.Count) {
            return false;
        }
        if (left.DBLink == null && right.DBLink == null) {
            return string.Compare(left[0].Text, right[0].Text, true) == 0 && this.CompareObjectNameLists(left, right) == 0;
        }
        return this.CompareObjectNameLists(left, right) == 0;
    }
    /// <summary>
    /// Unlike IsSameObjectName, one null side is never equal to an empty path. Only two nulls, or
    /// paths whose collected parts compare equal, count as the same.
    /// </summary>
    internal bool IsSameObjectNameIgnoreNull(IdentifierPath left, IdentifierPath right) {
        return object.ReferenceEquals(left, right) || (right != null && left != null && this.CompareCollectedNames(left, right) == 0);
    }
    /// <summary>
    /// The same reference short-circuits to true. Any other pair goes through CompareNames.
    /// </summary>
    internal bool AreNamesEqual(QuotableIdentifier left, QuotableIdentifier right) {
        return object.ReferenceEquals(left, right) || this.CompareNames(left, right) == 0;
    }
    /// <summary>
    /// Runs when an update batch finishes. Parsers and scanners are dropped only when the dialect
    /// changed, so the next lookup builds them again from the new provider; SyntaxProviderChanged
    /// fires only in that case, but every subscriber is told on each update.
    /// </summary>
    protected override void DoUpdated() {
        if (this.refreshPending) {
            this.readScanner = null;
            this.writeScanner = null;
            this.readNavigator = null;
            this.writeNavigator = null;
            if (this.SyntaxProviderChanged != null) {
                this.SyntaxProviderChanged(this, EventArgs.Empty);
            }
        }
        // Cleared whether or not it was set, so a later update without a provider change keeps the
        // current parsers.
        this.refreshPending = false;
        // Keys are copied first because OnContextRefreshed may call Subscribe or Unsubscribe, and
        // changing a Hashtable while walking its Keys would throw. The ContainsKey check skips
        // nodes removed by an earlier callback. Nodes added during the loop wait for the next
        // update.
        object[] keys = new object[this.subscribers.Keys.Count];
        this.subscribers.Keys.CopyTo(keys, 0);
        object[] snapshot = keys;
        for (int i = 0; i < snapshot.Length; i++) {
            object subscriber = snapshot[i];
            if (this.subscribers.ContainsKey(subscriber)) {
                ((ExtendableNode)subscriber).OnContextRefreshed(this);
            }
        }
        // Runs after subscribers are told, so they see the refreshed state before the base class
        // finishes.
        base.DoUpdated();
    }
    /// <summary>
    /// Brackets Invalidate in BeginUpdate/EndUpdate, so its RequestUpdate is batched as it is in
    /// SetDatabaseSource.
    /// </summary>
    private void OnSyntaxProviderChanged(object sender, EventArgs args) {
        this.BeginUpdate();
        try {
            this.Invalidate();
        } finally {
            this.EndUpdate();
        }
    }
    /// <summary>
    /// Drops the cached name lists so the next query refills them from the current provider. The
    /// flag tells DoUpdated to drop the parser pairs too.
    /// </summary>
    private void Invalidate() {
        this.refreshPending = true;
        this.ClearAggregateNames();
        this.ClearBuiltinFunctionNames();
        this.RequestUpdate();
    }
    /// <summary>
    /// Copies provider, connection and the six filters, but not QueryContext or subscribers. The
    /// filter setters pass the other cache's formatters into this cache's own instances. The batch
    /// makes all changes finish as one update, and EndUpdate still runs on the return inside try. A
    /// source that is not a MetadataCache goes to the base class.
    /// </summary>
    internal override void Assign(object source) {
        MetadataCache other = source as MetadataCache;
        if (other != null) {
            this.BeginUpdate();
            try {
                this.DatabaseSource = other.DatabaseSource;
                this.ConnectionSource = other.ConnectionSource;
                this.NameFilter = other.NameFilter;
                this.SchemaFilter = other.SchemaFilter;
                this.CatalogFilter = other.CatalogFilter;
                this.TableFilter = other.TableFilter;
                this.ViewFilter = other.ViewFilter;
                this.ProcedureFilter = other.ProcedureFilter;
                return;
            } finally {
                this.EndUpdate();
            }
        }
        base.Assign(source);
    }
    /// <summary>
    /// Clears all three lists together, keeping them all null or all filled, which ResolveAggregate
    /// depends on.
    /// </summary>
    private void ClearAggregateNames() {
        SqlHelpers.DisposeAndClear<IdentifierPathList>(ref this.oneParamAggregateNames);
        SqlHelpers.DisposeAndClear<IdentifierPathList>(ref this.prefixedOneParamAggregateNames);
        SqlHelpers.DisposeAndClear<IdentifierPathList>(ref this.starAggregateNames);
    }
    /// <summary>
    /// Requires a provider. Each list is created, then filled by the provider before the next one,
    /// so a throw mid-way leaves the later lists null.
    /// </summary>
    private void FillAggregateNames() {
        this.prefixedOneParamAggregateNames = new IdentifierPathList(this);
        this.DatabaseSource.GetPrefixed1ParamAggregateNames(this.prefixedOneParamAggregateNames);
        this.oneParamAggregateNames = new IdentifierPathList(this);
        this.DatabaseSource.Get1ParamAggregateNames(this.oneParamAggregateNames);
        this.starAggregateNames = new IdentifierPathList(this);
        this.DatabaseSource.GetStarAggregateNames(this.starAggregateNames);
    }
    private void ClearBuiltinFunctionNames() {
        SqlHelpers.DisposeAndClear<IdentifierPathList>(ref this.builtinFunctionNames);
    }
    /// <summary>
    /// Requires a provider. IsBuiltinFunction and ResolveBuiltinFunction call it only while the
    /// list is null.
    /// </summary>
    private void FillBuiltinFunctionNames() {
        this.builtinFunctionNames = new IdentifierPathList(this);
        this.DatabaseSource.GetBuiltinFunctionNames(this.builtinFunctionNames);
    }
}
