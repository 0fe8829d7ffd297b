/*
 * Keeps an ordered list of LinkedDataItem entries alongside a HashIndex over them, plus
 * collection-wide settings: a filter path, a sort order of schema names, and groups. Items arrive
 * through CreateItem, AddItem, InsertItem, XML loading, or metadata loading via RunTransaction.
 * Every add and remove method here goes through ProcessItemChange, which updates the index, marks
 * the collection dirty and, on add, raises ItemAdded. Lookups turn text into identifiers or paths
 * through Context and then query the index. FindItemByPath builds candidate paths from the filter
 * and sort order and tries them in turn. Bulk work is wrapped in BeginUpdate/EndUpdate, and
 * DoUpdated clears the dirty flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;

/// <summary>
/// Enumerating the collection walks Items in list order, so the order reflects insertion, MoveItem
/// and SortWith.
/// </summary>
internal sealed class ItemCollection : XmlSerializable, IEnumerable<LinkedDataItem>
{
    /// <summary>
    /// Ordered storage whose positions the indexer, IndexOfItem and RemoveItemAt rely on; changing
    /// it directly bypasses itemIndex, the dirty flag and the events.
    /// </summary>
    internal readonly List<LinkedDataItem> Items;
    /// <summary>
    /// Answers every typed, path and name lookup instead of scanning Items. ProcessItemChange keeps
    /// it in step one item at a time, and RebuildIndex recreates it from the whole list.
    /// </summary>
    public HashIndex itemIndex;
    /// <summary>
    /// Read only by NotifyChanged, which skips loading query fields while it is true.
    /// </summary>
    private bool isLocked;
    /// <summary>
    /// Set by CreateItem, every add, RunTransaction and AddRecord; cleared by ClearItems; copied
    /// from the source by Assign.
    /// </summary>
    private bool isPopulating;
    /// <summary>
    /// Set by MarkDirty on every item change, move and Assign, and cleared when DoUpdated runs.
    /// </summary>
    private bool isDirty;
    /// <summary>
    /// Serves as the link for keys with no target chain in FindItemByKey, and as the outer prefix
    /// in FindItemByPath when databases are supported.
    /// </summary>
    private IdentifierPath filter;
    /// <summary>
    /// FindItemByPath tries these schema names in order when a key names no schema, so earlier
    /// entries win.
    /// </summary>
    private SchemaList sortOrder;
    private ItemReferenceCollection groups;

    /// <summary>
    /// Raised from ProcessItemChange after the item has been indexed.
    /// </summary>
    internal event MetadataHandler ItemAdded;

    /// <summary>
    /// Each handler receives visible by ref and sees the value left by the handler before it,
    /// starting from true.
    /// </summary>
    internal event VisibilityHandler ItemFilter;

    /// <summary>
    /// Raised only through OnItemUpdated.
    /// </summary>
    internal event MetadataHandler ItemUpdated;

    /// <summary>
    /// Raised through OnItemRemoved.
    /// </summary>
    internal event MetadataHandler ItemRemoved;

    internal bool IsPopulating => isPopulating;

    /// <summary>
    /// True once anything has changed since DoUpdated last ran.
    /// </summary>
    internal bool IsDirty => isDirty;

    /// <summary>
    /// The setter only stores the value; nothing is reloaded or raised.
    /// </summary>
    [DefaultValue(false)]
    internal bool IsLocked
    {
        get => isLocked;
        set => SetLocked(value);
    }

    /// <summary>
    /// The getter serializes into a fresh document on each read; the setter clears existing items
    /// before loading.
    /// </summary>
    internal string Xml
    {
        get => GetXml();
        set => SetXml(value);
    }

    /// <summary>
    /// Reads Items directly, so an index outside 0 to Count-1 throws ArgumentOutOfRangeException.
    /// </summary>
    public LinkedDataItem this[int index] => Items[index];

    internal int Count => GetCount();

    /// <summary>
    /// Passes through to List capacity, so setting a value below Count throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal int Capacity
    {
        get => GetCapacity();
        set => SetCapacity(value);
    }

    /// <summary>
    /// The setter copies into the existing path rather than replacing it, so a reference held from
    /// the getter stays valid; null clears it.
    /// </summary>
    internal IdentifierPath Filter
    {
        get => filter;
        set => SetFilter(value);
    }

    /// <summary>
    /// The getter renders through Context.NameFilter and the setter parses with AssignFromLookup,
    /// both on the same filter instance.
    /// </summary>
    internal string FilterText
    {
        get => GetFilterText();
        set => SetFilterText(value);
    }

    /// <summary>
    /// The setter copies entries into the existing list when a different instance is given.
    /// </summary>
    internal SchemaList SortOrder
    {
        get => sortOrder;
        set => SetSortOrder(value);
    }

    /// <summary>
    /// Reads join rendered entries with a StringTable separator; writes split quote-aware text, as
    /// described on SetSortOrderText.
    /// </summary>
    internal string SortOrderText
    {
        get => GetSortOrderText();
        set => SetSortOrderText(value);
    }

    /// <summary>
    /// The setter copies into the existing groups; null clears their references.
    /// </summary>
    public ItemReferenceCollection Groups
    {
        get => groups;
        set => SetGroups(value);
    }

    /// <summary>
    /// Builds a collection with no owner.
    /// </summary>
    public ItemCollection(MetadataCache context) : this(null, context)
    {
    }

    /// <summary>
    /// The filter, sort order and groups are bound to Context and start empty, so lookups before
    /// loading see no prefix and no schemas.
    /// </summary>
    public ItemCollection(XmlSerializable owner, MetadataCache context) : base(owner, context)
    {
        Items = new List<LinkedDataItem>();
        filter = new IdentifierPath(Context);
        sortOrder = new SchemaList(Context);
        groups = new ItemReferenceCollection(this, Context);
        itemIndex = new HashIndex(1024);
    }

    /// <summary>
    /// ClearItems runs first because it disposes each item and clears filter and sortOrder
    /// children, which need those fields still set; only then are the parts released and nulled.
    /// </summary>
    public override void Dispose()
    {
        ClearItems();
        filter.ReleaseItems();
        filter = null;
        sortOrder.ReleaseItems();
        sortOrder = null;
        groups.Dispose();
        groups = null;
        itemIndex.Dispose();
        itemIndex = null;
        base.Dispose();
    }

    /// <summary>
    /// Null or empty text yields an empty identifier or path rather than calling Context. The alias
    /// and name go through FindTableWithPrefix, and the link goes through FindAggregateWithPrefix.
    /// </summary>
    private void ParseNames(string alias, string name, string link, out QuotableIdentifier aliasId, out QuotableIdentifier nameId, out IdentifierPath linkPath)
    {
        if (string.IsNullOrEmpty(alias))
        {
            aliasId = new QuotableIdentifier(Context, "");
        }
        else
        {
            aliasId = Context.FindTableWithPrefix(alias);
        }

        if (!string.IsNullOrEmpty(name))
        {
            nameId = Context.FindTableWithPrefix(name);
        }
        else
        {
            nameId = new QuotableIdentifier(Context, "");
        }

        if (!string.IsNullOrEmpty(link))
        {
            linkPath = Context.FindAggregateWithPrefix(link);
            return;
        }

        linkPath = new IdentifierPath(Context);
    }

    /// <summary>
    /// Only the root element is appended, so the returned text has no XML declaration, unlike the
    /// file written by SaveToFile.
    /// </summary>
    private string GetXml()
    {
        XmlDocument document = new XmlDocument();
        document.AppendChild(SaveToXMLNode(document, SqlHelpers.XmlMetadataTag));
        return document.OuterXml;
    }

    /// <summary>
    /// Goes through LoadFromXmlString, so assigning Xml replaces the contents rather than
    /// appending.
    /// </summary>
    private void SetXml(string value)
    {
        LoadFromXmlString(value);
    }

    /// <summary>
    /// Throws a localized BuildException when Context has no DatabaseSource.
    /// </summary>
    private void EnsureDatabaseSource()
    {
        if (Context.DatabaseSource == null)
        {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(24183), SqlHelpers.MissingProviderText));
        }
    }

    /// <summary>
    /// Throws a localized BuildException when Context has no ConnectionSource.
    /// </summary>
    private void EnsureConnectionSource()
    {
        if (Context.ConnectionSource == null)
        {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(20228), SqlHelpers.NoConnectionSourceText));
        }
    }

    /// <summary>
    /// Writes only on a change of value and has no other effect.
    /// </summary>
    private void SetLocked(bool value)
    {
        if (IsLocked != value)
        {
            isLocked = value;
        }
    }

    /// <summary>
    /// Resolves the text to a path and finds or creates the item through FindItemByKey. The path is
    /// released in finally, even when creation throws.
    /// </summary>
    public LinkedDataItem GetItem(string name, Type type, bool required)
    {
        IdentifierPath path = Context.FindAggregateWithPrefix(name);
        try
        {
            return FindItemByKey(path, type, required);
        }
        finally
        {
            path.ReleaseItems();
        }
    }

    /// <summary>
    /// The requested type is both the lookup filter and the type created, so the cast matches what
    /// FindItemByKey returns.
    /// </summary>
    public FieldItem GetFieldItem(string name, bool required)
    {
        return (FieldItem) GetItem(name, typeof(FieldItem), required);
    }

    public LinkItem GetLinkItem(string name, bool required)
    {
        return (LinkItem) GetItem(name, typeof(LinkItem), required);
    }

    public ProcedureField GetRowItem(string name, bool required)
    {
        return (ProcedureField) GetItem(name, typeof(ProcedureField), required);
    }

    /// <summary>
    /// When link text is given, it is resolved, passed on so GetTemplateByPath can set ObjectLink,
    /// and released afterwards; otherwise null is passed.
    /// </summary>
    public MetadataSynonym GetTemplateItem(string name, string link, bool required)
    {
        IdentifierPath path = Context.FindAggregateWithPrefix(name);
        try
        {
            if (!string.IsNullOrEmpty(link))
            {
                IdentifierPath linkPath = Context.FindAggregateWithPrefix(link);
                try
                {
                    return GetTemplateByPath(path, linkPath, required);
                }
                finally
                {
                    linkPath.ReleaseItems();
                }
            }

            return GetTemplateByPath(path, null, required);
        }
        finally
        {
            path.ReleaseItems();
        }
    }

    /// <summary>
    /// Splits the key into name, schema part and target chain, and returns the indexed item with
    /// them, or else creates and adds a new one. When the key has no target chain, the collection
    /// Filter becomes the item link.
    /// </summary>
    public LinkedDataItem FindItemByKey(IdentifierPath key, Type type, bool required)
    {
        // The three parts are released in the reverse of the order they were taken, even if lookup
        // or creation throws.
        IdentifierPath target;
        QuotableIdentifier alias;
        QuotableIdentifier name = (QuotableIdentifier) SqlHelpers.GetFirstColumn(key);
        try
        {
            alias = (QuotableIdentifier) SqlHelpers.GetSchemaColumn(key);
            try
            {
                target = SqlHelpers.PrepareInsertTarget(key);
                try
                {
                    // When Filter is chosen, that same object goes on as the link; only target is
                    // released in the finally below.
                    IdentifierPath link = SqlHelpers.IsEmptyChain(target) ? Filter : target;
                    // LookupItem compares its first identifier with the item's Name.
                    LinkedDataItem found = LookupItem(name, alias, link, type);
                    // An existing match is returned as it is, so required affects only newly
                    // created items.
                    if (found != null)
                    {
                        return found;
                    }

                    // Reached only when the index has no match, so this path adds at most one item
                    // per key.
                    return CreateItem(alias, name, type, required, link);
                }
                finally
                {
                    target?.ReleaseItems();
                }
            }
            finally
            {
                alias?.ClearText();
            }
        }
        finally
        {
            name?.ClearText();
        }
    }

    public FieldItem GetFieldByPath(IdentifierPath key, bool required)
    {
        return (FieldItem) FindItemByKey(key, typeof(FieldItem), required);
    }

    public LinkItem GetLinkByPath(IdentifierPath key, bool required)
    {
        return (LinkItem) FindItemByKey(key, typeof(LinkItem), required);
    }

    public ProcedureField GetRowByPath(IdentifierPath key, bool required)
    {
        return (ProcedureField) FindItemByKey(key, typeof(ProcedureField), required);
    }

    /// <summary>
    /// ObjectLink is set whether the item was found or just created, overwriting any earlier link.
    /// </summary>
    public MetadataSynonym GetTemplateByPath(IdentifierPath key, IdentifierPath link, bool required)
    {
        MetadataSynonym item = (MetadataSynonym) FindItemByKey(key, typeof(MetadataSynonym), required);
        if (!SqlHelpers.IsEmptyChain(link))
        {
            item.ObjectLink = link;
        }

        return item;
    }

    /// <summary>
    /// Creates the item through XmlSerializable.Create with this collection as owner. Alias, name,
    /// link and required are set before AddItem, so ItemAdded handlers see a filled item. No
    /// duplicate check is made here.
    /// </summary>
    public LinkedDataItem CreateItem(QuotableIdentifier alias, QuotableIdentifier name, Type type, bool required, IdentifierPath link)
    {
        isPopulating = true;
        LinkedDataItem item = (LinkedDataItem) XmlSerializable.Create(type, this, Context);
        item.Alias = alias;
        item.Name = name;
        item.ValueLink = link;
        item.IsRequired = required;
        AddItem(item);
        return item;
    }

    /// <summary>
    /// A single index query; nothing is created. Untyped callers pass typeof(LinkedDataItem).
    /// </summary>
    public LinkedDataItem LookupItem(QuotableIdentifier alias, QuotableIdentifier name, IdentifierPath link, Type type)
    {
        return itemIndex.FindTyped(alias, name, link, type);
    }

    /// <summary>
    /// Tries several full paths in the index and returns the first hit. For example, with schema
    /// support, no schema in key t, SortOrder [s1, s2], no outer prefix and database support with
    /// Filter [d], the candidates are key, [t, s1, d] and [t, s2, d]. An explicit key therefore
    /// beats schema guesses. Returns null when key does not start with a QuotableIdentifier.
    /// </summary>
    protected LinkedDataItem FindItemByPath(IdentifierPath key, Type type)
    {
        QuotableIdentifier objectName = null;
        QuotableIdentifier schemaName = null;
        IdentifierPath candidate;
        IdentifierPathList candidates = new IdentifierPathList(Context);
        IdentifierPath prefix = new IdentifierPath(Context);
        try
        {
            prefix.Assign(key);
            if (prefix.Count <= 0 || !(prefix[0] is QuotableIdentifier))
            {
                return null;
            }

            // objectName, and then schemaName where schemas are supported, are taken from the
            // front of prefix with GetFirst; what remains is the outer chain.
            objectName = (QuotableIdentifier) prefix.GetFirst();

            if (Context.DatabaseSource.IsSupportSchemas() && prefix.Count > 0 && prefix[0] is QuotableIdentifier)
            {
                schemaName = (QuotableIdentifier) prefix.GetFirst();
            }

            // A single empty leftover identifier is dropped so the chain counts as empty and the
            // Filter fallback below can apply.
            if (prefix.Count == 1 && prefix[0].IsEmpty())
            {
                prefix.ClearChildren();
            }

            // Filter becomes the outer chain only when the key gave none and the source supports
            // databases.
            if (SqlHelpers.IsEmptyChain(prefix) && Context.DatabaseSource.IsSupportDatabases() && !SqlHelpers.IsEmptyChain(Filter))
            {
                prefix.Assign(Filter);
            }

            // The key itself is tried first, ahead of any built candidate.
            candidates.AddItem(key.CloneFor(Context));
            int index;
            if (Context.DatabaseSource.IsSupportSchemas())
            {
                // Without a schema, one candidate is built for each sort-order entry; an empty
                // SortOrder leaves the key as the only candidate.
                if (schemaName == null || schemaName.IsEmpty())
                {
                    for (index = 0; index < SortOrder.Count; index++)
                    {
                        candidate = prefix.CloneFor(Context);
                        candidate.PrependItem(SortOrder[index].Bind(Context));
                        candidate.PrependItem(objectName.Bind(Context));
                        candidates.AddItem(candidate);
                    }
                }
                else
                {
                    candidate = prefix.CloneFor(Context);
                    candidate.PrependItem(schemaName.Bind(Context));
                    candidate.PrependItem(objectName.Bind(Context));
                    candidates.AddItem(candidate);
                }
            }
            else
            {
                candidate = prefix.CloneFor(Context);
                candidate.PrependItem(objectName.Bind(Context));
                candidates.AddItem(candidate);
            }

            // Candidates are tried in the order they were added, and the first typed match wins.
            for (index = 0; index < candidates.Count; index++)
            {
                LinkedDataItem item = itemIndex.FindTypedByList(candidates[index], type);
                if (item != null)
                {
                    return item;
                }
            }
        }
        finally
        {
            // Runs after a match is found as well, so the temporary identifiers and candidates are
            // always released.
            objectName?.ClearText();
            schemaName?.ClearText();
            candidates.Dispose();
            prefix.ReleaseItems();
        }

        return null;
    }

    /// <summary>
    /// Uses the name entries that ReindexName and AddNameEntry maintain, not the path entries.
    /// </summary>
    protected LinkedDataItem FindItemByName(string name, Type type)
    {
        return itemIndex.FindTypedByName(name, type);
    }

    /// <summary>
    /// Writes two fixed attributes, then filter, sort order and groups only when non-empty, then
    /// each item in list order. Items whose own SaveToXMLNode returns null are left out.
    /// LoadFromXml reads this same layout.
    /// </summary>
    internal override XmlElement SaveToXMLNode(XmlDocument document,
        string name)
    {
        BeginUpdate();
        XmlElement element;
        try
        {
            element = document.CreateElement(name);
            element.SetAttribute(StringTable.cup(20242), StringTable.cup(20324));
            element.SetAttribute(StringTable.cup(20302), StringTable.cup(20324), StringTable.cup(19616));
            if (!SqlHelpers.IsEmptyChain(Filter))
            {
                element.AppendChild(Filter.CreateXmlElement(document, SqlHelpers.XmlFilterTag, SqlHelpers.XmlPathItemTag));
            }

            if (SortOrder.Count != 0)
            {
                element.AppendChild(SortOrder.CreateXmlElement(document, SqlHelpers.XmlSortOrderTag, SqlHelpers.XmlPathItemTag));
            }

            if (Groups.Count > 0)
            {
                element.AppendChild(Groups.SerializeItems(document, SqlHelpers.XmlGroupsTag, SqlHelpers.XmlGroupTag));
            }

            {
                LinkedDataItem item;
                int index = 0;
                for (; index < Count; index++)
                {
                    item = this[index];
                    XmlElement child = item.SaveToXMLNode(document, item.GetXMLItemName());
                    if (child != null)
                    {
                        element.AppendChild(child);
                    }
                }
            }
        }
        finally
        {
            EndUpdate();
        }

        return element;
    }

    /// <summary>
    /// Appends to the current items; it does not clear them. Filter, sort order and groups are
    /// replaced only when their child element is present. Any other root name throws
    /// BuildException.
    /// </summary>
    public void LoadFromXml(XmlElement element)
    {
        if (element.Name != SqlHelpers.XmlMetadataTag)
        {
            throw new BuildException(string.Format(SqlHelpers.TextResources.GetText(StringTable.cup(19609), SqlHelpers.InvalidRootElementText), SqlHelpers.XmlMetadataTag));
        }

        BeginUpdate();
        try
        {
            XmlElement child = SqlHelpers.FindXmlElement(SqlHelpers.XmlFilterTag, element);
            if (child != null)
            {
                Filter.LoadFromXml(child, SqlHelpers.XmlPathItemTag);
            }

            child = SqlHelpers.FindXmlElement(SqlHelpers.XmlSortOrderTag, element);
            if (child != null)
            {
                SortOrder.LoadFromXml(child, SqlHelpers.XmlPathItemTag);
            }

            child = SqlHelpers.FindXmlElement(SqlHelpers.XmlGroupsTag, element);
            if (child != null)
            {
                Groups.LoadItems(child, SqlHelpers.XmlGroupTag);
            }

            LinkedDataItem item;
            // Counts every child node, including settings and non-elements, so the growth can
            // overshoot. For example, 3 items and 5 child nodes set Capacity to at least 8.
            int needed = Count + element.ChildNodes.Count;
            if (Capacity < needed)
            {
                Capacity = needed;
            }

            for (int index = 0; index < element.ChildNodes.Count; index++)
            {
                child = element.ChildNodes[index] as XmlElement;
                if (child == null)
                {
                    continue;
                }

                // Child elements with unrecognized names are skipped without error.
                Type itemType;
                if (child.Name == SqlHelpers.XmlFieldItemTag)
                {
                    itemType = typeof(FieldItem);
                }
                else if (child.Name == SqlHelpers.XmlLinkItemTag)
                {
                    itemType = typeof(LinkItem);
                }
                else if (child.Name == SqlHelpers.XmlSynonymTag)
                {
                    itemType = typeof(MetadataSynonym);
                }
                else if (child.Name == SqlHelpers.XmlProcedureTag)
                {
                    itemType = typeof(ProcedureField);
                }
                else
                {
                    itemType = null;
                }

                if (itemType == null)
                {
                    continue;
                }

                item = (LinkedDataItem) XmlSerializable.Create(itemType, this, Context);
                // The item is added, and ItemAdded raised, before it reads its element, so
                // handlers see it before its content is loaded.
                AddItem(item);
                item.LoadFromXMLNode(child);
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// For an ItemCollection source, items are cloned with this collection as owner, the index is
    /// rebuilt from the list, and then the filter, sort order and populating flag are copied. That
    /// order matters because ClearItems empties the filter and sort order, and AddItem sets
    /// isPopulating, so both would otherwise be wrong.
    /// </summary>
    internal override void Assign(object source)
    {
        BeginUpdate();
        try
        {
            base.Assign(source);
            if (source is ItemCollection)
            {
                ClearItems();
                Capacity = ((ItemCollection)source).Capacity;
                for (int index = 0; index < ((ItemCollection)source).Count; index++)
                {
                    AddItem((LinkedDataItem)((ItemCollection)source)[index].Clone(this, Context));
                }

                RequestUpdate();
            }

            // Runs for every source type, so the index matches the list even when only base state
            // was copied.
            RebuildIndex();
            if (source is ItemCollection)
            {
                isPopulating = ((ItemCollection)source).IsPopulating;
                Filter.Assign(((ItemCollection)source).Filter);
                SortOrder.Assign(((ItemCollection)source).SortOrder);
                MarkDirty();
                RequestUpdate();
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// Items whose fields are marked Modified are skipped, so local edits are not overwritten by a
    /// reload.
    /// </summary>
    internal void RefreshItems()
    {
        BeginUpdate();
        try
        {
            for (int index = 0; index < Count; index++)
            {
                if (!this[index].Fields.Modified)
                {
                    this[index].ReloadAllFields();
                }
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// Returns the position of the appended item, which equals Count-1 after the add. Duplicates
    /// are not checked.
    /// </summary>
    internal int AddItem(LinkedDataItem item)
    {
        Items.Add(item);
        ProcessItemChange(item, Level.Added);
        RequestUpdate();
        return Items.Count - 1;
    }

    /// <summary>
    /// Each item is disposed through ProcessItemChange, in reverse order, before the list is
    /// cleared. Filter and sort order contents are emptied too, but groups are kept.
    /// </summary>
    internal void ClearItems()
    {
        BeginUpdate();
        try
        {
            isPopulating = false;
            filter.ClearChildren();
            sortOrder.ClearChildren();
            for (int index = Count - 1; index >= 0; --index)
            {
                ProcessItemChange(Items[index], Level.Deleted);
            }

            Items.Clear();
            RequestUpdate();
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// The Removed action unindexes the item but does not dispose it, so the caller takes ownership
    /// of the returned item.
    /// </summary>
    public LinkedDataItem RemoveItem(LinkedDataItem item)
    {
        ProcessItemChange(item, Level.Removed);
        Items.Remove(item);
        RequestUpdate();
        return item;
    }

    internal int IndexOfItem(LinkedDataItem item)
    {
        return Items.IndexOf(item);
    }

    /// <summary>
    /// Valid indexes run from 0 to Count; List.Insert throws beyond that.
    /// </summary>
    internal void InsertItem(int index, LinkedDataItem item)
    {
        Items.Insert(index, item);
        ProcessItemChange(item, Level.Added);
        RequestUpdate();
    }

    /// <summary>
    /// Positions change but identities do not, so the index is left alone and only the dirty flag
    /// and an update are raised.
    /// </summary>
    internal void MoveItem(int fromIndex, int toIndex)
    {
        BeginUpdate();
        try
        {
            SqlHelpers.MoveItemGeneric(Items, fromIndex, toIndex);
            MarkDirty();
            RequestUpdate();
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// The index is taken before removal (-1 if the item is absent), and the item is disposed after
    /// it leaves the list, unlike RemoveItem.
    /// </summary>
    internal int RemoveItemGetIndex(LinkedDataItem item)
    {
        int index = IndexOfItem(item);
        Items.Remove(item);
        ProcessItemChange(item, Level.Deleted);
        RequestUpdate();
        return index;
    }

    /// <summary>
    /// This and the next two wrappers add a new item on every call without looking for an existing
    /// one.
    /// </summary>
    public FieldItem CreateFieldItem(QuotableIdentifier alias, QuotableIdentifier name, bool required, IdentifierPath link)
    {
        return (FieldItem) CreateItem(alias, name, typeof(FieldItem), required, link);
    }

    public LinkItem CreateLinkItem(QuotableIdentifier alias, QuotableIdentifier name, bool required, IdentifierPath link)
    {
        return (LinkItem) CreateItem(alias, name, typeof(LinkItem), required, link);
    }

    public ProcedureField CreateRowItem(QuotableIdentifier alias, QuotableIdentifier name, bool required, IdentifierPath link)
    {
        return (ProcedureField) CreateItem(alias, name, typeof(ProcedureField), required, link);
    }

    /// <summary>
    /// Despite the Get prefix, this and the two methods below parse the texts and create and add a
    /// new item on every call.
    /// </summary>
    public FieldItem GetFieldByText(string alias, string name, bool required, string link)
    {
        QuotableIdentifier aliasId, nameId;
        IdentifierPath linkPath;
        ParseNames(alias, name, link, out aliasId, out nameId, out linkPath);
        return CreateFieldItem(aliasId, nameId, required, linkPath);
    }

    public LinkItem GetLinkByText(string alias, string name, bool required, string link)
    {
        QuotableIdentifier aliasId, nameId;
        IdentifierPath linkPath;
        ParseNames(alias, name, link, out aliasId, out nameId, out linkPath);
        return CreateLinkItem(aliasId, nameId, required, linkPath);
    }

    public ProcedureField GetRowByText(string alias, string name, bool required, string link)
    {
        QuotableIdentifier aliasId, nameId;
        IdentifierPath linkPath;
        ParseNames(alias, name, link, out aliasId, out nameId, out linkPath);
        return CreateRowItem(aliasId, nameId, required, linkPath);
    }

    /// <summary>
    /// Only looks up; nothing is created.
    /// </summary>
    public LinkedDataItem BuildItem(QuotableIdentifier alias, QuotableIdentifier name, IdentifierPath link)
    {
        return LookupItem(alias, name, link, typeof(LinkedDataItem));
    }

    public LinkedDataItem FindItemByText(string alias, string name, string link)
    {
        QuotableIdentifier nameId, aliasId;
        IdentifierPath linkPath;
        // Both the input and output positions are swapped, so nameId still comes from name and
        // aliasId from alias; the same holds in the Find*ByText methods below.
        ParseNames(name, alias, link, out nameId, out aliasId, out linkPath);
        // Returns null without any lookup when aliasId is null.
        if (aliasId != null)
        {
            return LookupItem(aliasId, nameId, linkPath, typeof(LinkedDataItem));
        }

        return null;
    }

    public FieldItem BuildFieldItem(QuotableIdentifier alias, QuotableIdentifier name, IdentifierPath link)
    {
        return (FieldItem) LookupItem(alias, name, link, typeof(FieldItem));
    }

    public FieldItem FindFieldByText(string alias, string name, string link)
    {
        QuotableIdentifier nameId, aliasId;
        IdentifierPath linkPath;
        ParseNames(name, alias, link, out nameId, out aliasId, out linkPath);
        if (aliasId != null)
        {
            return (FieldItem) LookupItem(aliasId, nameId, linkPath, typeof(FieldItem));
        }

        return null;
    }

    public LinkItem BuildLinkItem(QuotableIdentifier alias, QuotableIdentifier name, IdentifierPath link)
    {
        return (LinkItem) LookupItem(alias, name, link, typeof(LinkItem));
    }

    public LinkItem FindLinkByText(string alias, string name, string link)
    {
        QuotableIdentifier nameId, aliasId;
        IdentifierPath linkPath;
        ParseNames(name, alias, link, out nameId, out aliasId, out linkPath);
        if (aliasId != null)
        {
            return (LinkItem) LookupItem(aliasId, nameId, linkPath, typeof(LinkItem));
        }

        return null;
    }

    public ProcedureField BuildRowItem(QuotableIdentifier alias, QuotableIdentifier name, IdentifierPath link)
    {
        return (ProcedureField) LookupItem(alias, name, link, typeof(ProcedureField));
    }

    public ProcedureField FindRowByText(string alias, string name, string link)
    {
        QuotableIdentifier nameId, aliasId;
        IdentifierPath linkPath;
        ParseNames(name, alias, link, out nameId, out aliasId, out linkPath);
        if (aliasId != null)
        {
            return (ProcedureField) LookupItem(aliasId, nameId, linkPath, typeof(ProcedureField));
        }

        return null;
    }

    /// <summary>
    /// Untyped path lookup through the candidate search in FindItemByPath.
    /// </summary>
    public LinkedDataItem GetItemByPath(IdentifierPath path)
    {
        return FindItemByPath(path, typeof(LinkedDataItem));
    }

    /// <summary>
    /// Null or empty text, or text that resolves to no path, gives null; this pattern repeats in
    /// the typed ByName methods below.
    /// </summary>
    public LinkedDataItem GetItemByName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        IdentifierPath path = Context.FindAggregateWithPrefix(name);
        if (path != null)
        {
            return FindItemByPath(path, typeof(LinkedDataItem));
        }

        return null;
    }

    public FieldItem GetFieldItemByPath(IdentifierPath path)
    {
        return (FieldItem) FindItemByPath(path, typeof(FieldItem));
    }

    public FieldItem GetFieldItemByName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        IdentifierPath path = Context.FindAggregateWithPrefix(name);
        if (path != null)
        {
            return (FieldItem) FindItemByPath(path, typeof(FieldItem));
        }

        return null;
    }

    public LinkItem GetLinkItemByPath(IdentifierPath path)
    {
        return (LinkItem) FindItemByPath(path, typeof(LinkItem));
    }

    public LinkItem GetLinkItemByName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        IdentifierPath path = Context.FindAggregateWithPrefix(name);
        if (path != null)
        {
            return (LinkItem) FindItemByPath(path, typeof(LinkItem));
        }

        return null;
    }

    public ProcedureField GetRowItemByPath(IdentifierPath path)
    {
        return (ProcedureField) FindItemByPath(path, typeof(ProcedureField));
    }

    public ProcedureField GetRowItemByName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        IdentifierPath path = Context.FindAggregateWithPrefix(name);
        if (path != null)
        {
            return (ProcedureField) FindItemByPath(path, typeof(ProcedureField));
        }

        return null;
    }

    public MetadataSynonym GetTemplateItemByPath(IdentifierPath path)
    {
        return (MetadataSynonym) FindItemByPath(path, typeof(MetadataSynonym));
    }

    public MetadataSynonym GetTemplateItemByName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        IdentifierPath path = Context.FindAggregateWithPrefix(name);
        if (path != null)
        {
            return (MetadataSynonym) FindItemByPath(path, typeof(MetadataSynonym));
        }

        return null;
    }

    public MetadataSynonym FindTemplateByText(string alias, string name, string link)
    {
        QuotableIdentifier nameId, aliasId;
        IdentifierPath linkPath;
        ParseNames(name, alias, link, out nameId, out aliasId, out linkPath);
        if (aliasId != null)
        {
            return (MetadataSynonym) LookupItem(aliasId, nameId, linkPath, typeof(MetadataSynonym));
        }

        return null;
    }

    /// <summary>
    /// Looks up by plain name text through the index name entries, without resolving the text
    /// through Context.
    /// </summary>
    public LinkedDataItem LookupItemByName(string name)
    {
        return FindItemByName(name, typeof(LinkedDataItem));
    }

    public FieldItem LookupFieldByName(string name)
    {
        return (FieldItem) FindItemByName(name, typeof(FieldItem));
    }

    public LinkItem LookupLinkByName(string name)
    {
        return (LinkItem) FindItemByName(name, typeof(LinkItem));
    }

    public ProcedureField LookupRowByName(string name)
    {
        return (ProcedureField) FindItemByName(name, typeof(ProcedureField));
    }

    public MetadataSynonym LookupTemplateByName(string name)
    {
        return (MetadataSynonym) FindItemByName(name, typeof(MetadataSynonym));
    }

    /// <summary>
    /// Both sources are checked before BeginUpdate, so a missing source throws without an unmatched
    /// EndUpdate. Object metadata, relation metadata and aggregate names are then loaded into this
    /// collection in that order within one update.
    /// </summary>
    internal void RunTransaction(FilterRuleList rules, IdentifierPath link)
    {
        isPopulating = true;
        EnsureDatabaseSource();
        EnsureConnectionSource();
        BeginUpdate();
        try
        {
            Context.LoadObjectMetadata(this, rules, link);
            Context.LoadRelationMetadata(this, rules, link);
            Context.LoadAggregateNames(this, link);
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// Builds one rule from member and type names, using the single exactMatch flag for both.
    /// </summary>
    internal void AddRecord(string memberName, string typeName, IdentifierPath link, bool exactMatch)
    {
        isPopulating = true;
        FilterRuleList rules = new FilterRuleList();
        FilterRule rule = rules.AddRule();
        rule.MemberName = memberName;
        rule.ExactMemberMatch = exactMatch;
        rule.TypeName = typeName;
        rule.ExactTypeMatch = exactMatch;
        RunTransaction(rules, link);
    }

    internal void AddRecordDefault(string memberName, string typeName, IdentifierPath link)
    {
        AddRecord(memberName, typeName, link, true);
    }

    /// <summary>
    /// The database source is checked before the link text is resolved; empty link text becomes a
    /// null path.
    /// </summary>
    internal void AddRecordByName(string memberName, string typeName, string link, bool exactMatch)
    {
        EnsureDatabaseSource();
        IdentifierPath linkPath;
        if (!string.IsNullOrEmpty(link))
        {
            linkPath = Context.FindAggregateWithPrefix(link);
        }
        else
        {
            linkPath = null;
        }

        AddRecord(memberName, typeName, linkPath, exactMatch);
    }

    internal void AddRecordByNameDefault(string memberName, string typeName, string link)
    {
        AddRecordByName(memberName, typeName, link, true);
    }

    /// <summary>
    /// Walks backwards so RemoveItemAt does not shift items not yet visited. An item is tested
    /// against the rule only if both links are empty or Context treats them as the same object. For
    /// example, an empty item link with a null link passes straight to the rule. Removed items are
    /// disposed.
    /// </summary>
    internal void RemoveRecords(string memberName, string typeName, IdentifierPath link, bool exactMatch)
    {
        FilterRuleList rules = new FilterRuleList();
        FilterRule rule = rules.AddRule();
        rule.MemberName = memberName;
        rule.ExactMemberMatch = exactMatch;
        rule.TypeName = typeName;
        rule.ExactTypeMatch = exactMatch;
        for (int index = Count - 1; index >= 0; index--)
        {
            LinkedDataItem item = Items[index];
            if ((item.ValueLink.Count != 0 || link != null && link.Count != 0) && !Context.IsSameObjectName(item.ValueLink, link))
            {
                continue;
            }

            if (rules.AppliesTo(item))
            {
                RemoveItemAt(index);
            }
        }
    }

    internal void RemoveRecordsDefault(string memberName, string typeName, IdentifierPath link)
    {
        RemoveRecords(memberName, typeName, link, true);
    }

    internal void RemoveRecordsByName(string memberName, string typeName, string link, bool exactMatch)
    {
        EnsureDatabaseSource();
        IdentifierPath linkPath;
        if (!string.IsNullOrEmpty(link))
        {
            linkPath = Context.FindAggregateWithPrefix(link);
        }
        else
        {
            linkPath = null;
        }

        RemoveRecords(memberName, typeName, linkPath, exactMatch);
    }

    internal void RemoveRecordsByNameDefault(string memberName, string typeName, string link)
    {
        RemoveRecordsByName(memberName, typeName, link, true);
    }

    internal void SortItems()
    {
        // Delegates to SortWith using DefaultItemComparer.
        SortWith(new DefaultItemComparer());
    }

    /// <summary>
    /// List.Sort is not stable, and sorting neither marks the collection dirty nor requests an
    /// update.
    /// </summary>
    protected void SortWith(IComparer<LinkedDataItem> comparer)
    {
        Items.Sort(comparer);
    }

    /// <summary>
    /// Clears first, so the text replaces the contents; LoadXmlText alone would append.
    /// </summary>
    internal void LoadFromXmlString(string text)
    {
        BeginUpdate();
        try
        {
            ClearItems();
            LoadXmlText(text);
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// A null XmlResolver stops the document from fetching external DTDs or entities.
    /// </summary>
    internal void LoadXmlText(string text)
    {
        BeginUpdate();
        try
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.LoadXml(text);
                if (document.DocumentElement != null)
                {
                    LoadFromXml(document.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the root-name BuildException from LoadFromXml, is
                // wrapped in a new BuildException carrying the inner message.
                throw new BuildException(string.Format(SqlHelpers.TextResources.GetText(StringTable.cup(23480), SqlHelpers.XmlLoadErrorText), ex.Message), ex);
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// Clears first, then appends from the file through LoadFromFileText.
    /// </summary>
    internal void LoadFromFile(string path)
    {
        BeginUpdate();
        try
        {
            ClearItems();
            LoadFromFileText(path);
        }
        finally
        {
            EndUpdate();
        }
    }

    internal void LoadFromFileText(string path)
    {
        BeginUpdate();
        try
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.Load(path);
                if (document.DocumentElement != null)
                {
                    LoadFromXml(document.DocumentElement);
                }
            }
            catch (FileNotFoundException notFound)
            {
                throw new BuildException(string.Format(SqlHelpers.TextResources.GetText(StringTable.cup(19699), SqlHelpers.FileNotFoundText), notFound.Message), notFound);
            }
            catch (Exception ex)
            {
                throw new BuildException(string.Format(SqlHelpers.TextResources.GetText(StringTable.cup(23480), SqlHelpers.XmlLoadErrorText), ex.Message), ex);
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// Writes a processing instruction ahead of the same root element GetXml produces; Save
    /// overwrites an existing file.
    /// </summary>
    internal void SaveToFile(string path)
    {
        XmlDocument document = new XmlDocument();
        XmlProcessingInstruction declaration = document.CreateProcessingInstruction(StringTable.cup(19659), StringTable.cup(19671));
        document.AppendChild(declaration);
        document.AppendChild(SaveToXMLNode(document, SqlHelpers.XmlMetadataTag));
        document.Save(path);
    }

    /// <summary>
    /// While locked, changes are ignored and Context is not asked to load query fields.
    /// </summary>
    internal void NotifyChanged(string name, ProcedureParameterCollection parameters)
    {
        if (!IsLocked)
        {
            Context.LoadQueryFields(name, parameters);
        }
    }

    private void SetFilter(IdentifierPath value)
    {
        // The same-reference check avoids assigning the filter onto itself.
        if (filter == value)
        {
            return;
        }

        if (value != null)
        {
            filter.Assign(value);
            return;
        }

        filter.ClearChildren();
    }

    private void SetSortOrder(SchemaList value)
    {
        if (sortOrder != value)
        {
            sortOrder.Assign(value);
        }
    }

    private string GetFilterText()
    {
        return filter.RenderResult(Context.NameFilter);
    }

    private void SetFilterText(string value)
    {
        filter.AssignFromLookup(value);
    }

    /// <summary>
    /// A separator is added only once text is non-empty, so an entry that renders empty adds
    /// nothing. For example, entries rendering "" and "a" give "a".
    /// </summary>
    private string GetSortOrderText()
    {
        string text = "";
        for (int index = 0; index < sortOrder.Count; index++)
        {
            if (string.IsNullOrEmpty(text))
            {
                text = sortOrder[index].RenderResult(Context.NameFilter);
            }
            else
            {
                text += StringTable.cup(19508) + sortOrder[index].RenderResult(Context.NameFilter);
            }
        }

        return text;
    }

    /// <summary>
    /// Splits on ';' but rejoins pieces while inside a quoted identifier, using the source's open
    /// and close quote markers, so a ';' inside quotes stays part of one name. For example,
    /// a;"b;c";d gives three entries: a, "b;c" and d. The entries replace the existing sort order.
    /// A null value throws on Split.
    /// </summary>
    private void SetSortOrderText(string value)
    {
        // Compares against the current rendered text, so setting an equal string leaves the sort
        // order untouched.
        if (SortOrderText != value)
        {
            List<string> parts = new List<string>();
            bool quoted = false;
            // A token that holds both the open and, after it, the close marker closes within
            // itself, so quoting does not carry over to the next token.
            string[] tokens = value.Split(new char[] { ';' });
            for (int index = 0; index < tokens.Length; index++)
            {
                if (quoted)
                {
                    // While quoted, each token is rejoined to the previous part with the
                    // separator, and quoting ends at the first token holding the close marker.
                    parts[parts.Count - 1] = parts[parts.Count - 1] + StringTable.cup(19508) + tokens[index];
                    if (tokens[index].IndexOf(Context.DatabaseSource.QuoteEnd) != -1)
                    {
                        quoted = false;
                    }
                }
                else
                {
                    if (tokens[index].IndexOf(Context.DatabaseSource.QuoteBegin) != -1)
                    {
                        quoted = true;
                        // Searching for the close marker past the open marker keeps a marker from
                        // closing itself when both markers are the same text.
                        if (tokens[index].IndexOf(Context.DatabaseSource.QuoteEnd, tokens[index].IndexOf(Context.DatabaseSource.QuoteBegin) + Context.DatabaseSource.QuoteBegin.Length) != -1)
                        {
                            quoted = false;
                        }
                    }

                    parts.Add(tokens[index]);
                }
            }

            sortOrder.ClearChildren();
            foreach (string part in parts)
            {
                // Each part is trimmed before it is added, so spaces around separators are
                // dropped.
                sortOrder.AddNamedLast(part.Trim(), false);
            }
        }
    }

    internal void MarkDirty()
    {
        isDirty = true;
    }

    protected void ClearDirty()
    {
        isDirty = false;
    }

    /// <summary>
    /// The dirty flag is cleared only after the base update work has run.
    /// </summary>
    protected override void DoUpdated()
    {
        base.DoUpdated();
        ClearDirty();
    }

    internal bool ApplyItemFilter(LinkedDataItem item)
    {
        // With no handlers attached, every item counts as visible.
        bool visible = true;
        if (ItemFilter != null)
        {
            ItemFilter(this, item, ref visible);
        }

        return visible;
    }

    private int GetCount()
    {
        return Items.Count;
    }

    private int GetCapacity()
    {
        return Items.Capacity;
    }

    private void SetCapacity(int value)
    {
        Items.Capacity = value;
    }

    /// <summary>
    /// Re-adds every item in list order to both the path entries and the name entries.
    /// </summary>
    private void RebuildIndex()
    {
        itemIndex.ClearAll();
        for (int index = 0; index < Count; index++)
        {
            itemIndex.AddToIndex(Items[index]);
            itemIndex.AddNameEntry(Items[index]);
        }
    }

    /// <summary>
    /// Added sets isPopulating, indexes the item and raises ItemAdded. Removed only unindexes.
    /// Deleted unindexes and disposes. Every action marks the collection dirty, and RequestUpdate
    /// is left to the caller.
    /// </summary>
    protected void ProcessItemChange(XmlSerializable item, Level action)
    {
        switch (action)
        {
            case Level.Added:
                isPopulating = true;
                itemIndex.Reindex((LinkedDataItem)item);
                itemIndex.ReindexName((LinkedDataItem)item);
                OnItemAdded((LinkedDataItem)item);
                break;
            case Level.Removed:
                itemIndex.RemoveFromIndex((LinkedDataItem)item);
                itemIndex.RemoveNameEntry((LinkedDataItem)item);
                break;
            case Level.Deleted:
                itemIndex.RemoveFromIndex((LinkedDataItem)item);
                itemIndex.RemoveNameEntry((LinkedDataItem)item);
                item.Dispose();
                break;
        }

        MarkDirty();
    }

    /// <summary>
    /// The item is disposed through ProcessItemChange before it leaves the list.
    /// </summary>
    internal void RemoveItemAt(int index)
    {
        LinkedDataItem item = Items[index];
        ProcessItemChange(item, Level.Deleted);
        Items.RemoveAt(index);
        RequestUpdate();
    }

    internal void OnItemUpdated(LinkedDataItem item)
    {
        if (ItemUpdated != null)
        {
            ItemUpdated(this, item);
        }
    }

    internal void OnItemRemoved(LinkedDataItem item)
    {
        if (ItemRemoved != null)
        {
            ItemRemoved(this, item);
        }
    }

    internal void OnItemAdded(LinkedDataItem item)
    {
        if (ItemAdded != null)
        {
            ItemAdded(this, item);
        }
    }

    /// <summary>
    /// The same-reference check avoids assigning groups onto themselves; null clears references
    /// instead.
    /// </summary>
    private void SetGroups(ItemReferenceCollection value)
    {
        if (groups == value)
        {
            return;
        }

        if (value != null)
        {
            groups.Assign(value);
            return;
        }

        groups.ClearReferences();
    }

    /// <summary>
    /// Wraps Count between two StringTable strings.
    /// </summary>
    public override string ToString()
    {
        return StringTable.cup(19510) + Count + StringTable.cup(19573);
    }

    /// <summary>
    /// Returns the list's enumerator, so changing the items while enumerating throws
    /// InvalidOperationException.
    /// </summary>
    public IEnumerator<LinkedDataItem> GetEnumerator()
    {
        return Items.GetEnumerator();
    }

    System.Collections.IEnumerator
        System.Collections.IEnumerable.GetEnumerator()
    {
        return Items.GetEnumerator();
    }
}
