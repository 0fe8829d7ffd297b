/*
 * Models parts of a database metadata model that are saved to and loaded from XML: stored
 * procedure parameters and the procedure that owns them, lists of references to database objects,
 * and value mappings that link input references to output references through a source path and a
 * pair of range values. Each XML-backed item writes its properties in SaveToXMLNode, reads them
 * back in LoadFromXMLNode and copies another instance in Assign. Changes are made between
 * BeginUpdate and EndUpdate, and RequestUpdate is called after them. ValueMapping keeps a Target
 * path that is rebuilt from Source, MinValue and MaxValue whenever any of the three changes. A
 * bucket of linked data items, a registry of metadata component types and a loader that merges two
 * field lists sit alongside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;

/// <summary>
/// Holds linked data items in insertion order; Count and the indexer read the same list that
/// AddItem, RemoveItem and ClearItems change.
/// </summary>
internal sealed class HashBucket : IDisposable
{
    // A list of linked data items.

    private HashIndex _index;

    internal int Count
    {
        get { return Items.Count; }
    }

    [System.Runtime.CompilerServices.IndexerName("Entry")]
    public LinkedDataItem this[int index]
    {
        get { return Items[index]; }
    }

    internal List<LinkedDataItem> Items = new List<LinkedDataItem>();

    public HashBucket(HashIndex AIndex)
    {
        _index = AIndex;
    }

    /// <summary>
    /// Sets Items to null after clearing it, so Count, the indexer and the add/remove methods must
    /// not be used after Dispose.
    /// </summary>
    public void Dispose()
    {
        Items.Clear();
        Items = null;
    }

    internal void AddItem(LinkedDataItem AItem)
    {
        Items.Add(AItem);
    }

    internal void RemoveItem(LinkedDataItem AItem)
    {
        // List.Remove drops only the first equal entry and does nothing when the item is absent.
        Items.Remove(AItem);
    }

    internal void ClearItems()
    {
        Items.Clear();
    }
}

/// <summary>
/// Loads fields by walking MergedFields one entry at a time. BeforeLoad must build the merged list
/// first, and HasMoreTypes must advance FCurrent before ResolveIsRequired or ResetIdentifiers read
/// MergedFields[FCurrent].
/// </summary>
internal sealed class FieldSyncState : RecordLoader
{
    // Keeps two field lists and the merged list of their unique fields.

    private System.Collections.ArrayList aBaseFields;

    private System.Collections.ArrayList aExtraFields;

    private System.Collections.ArrayList aMergedFields;

    #region Accessors

    internal System.Collections.ArrayList BaseFields
    {
        get { return aBaseFields; }
    }

    internal System.Collections.ArrayList ExtraFields
    {
        get { return aExtraFields; }
    }

    // The list of all unique fields (Used internally).
    internal System.Collections.ArrayList MergedFields
    {
        get { return aMergedFields; }
    }
    #endregion

    /// <summary>
    /// Index of the merged field being processed. It starts at -1, so the first HasMoreTypes call
    /// moves it to 0, and indexing with -1 would throw.
    /// </summary>
    private int FCurrent = -1;

    #region Methods

    public FieldSyncState(MetadataCache AOwner)
        : base(AOwner)
    {
        aBaseFields = new System.Collections.ArrayList();
        aExtraFields = new System.Collections.ArrayList();
        aMergedFields = new System.Collections.ArrayList();
    }

    internal override void BeforeLoad()
    {
        // Collects the unique fields of both lists and completes an empty list from them.

        for (int i = 0; i < BaseFields.Count; i++)
        {
            string lField = (string)BaseFields[i];

            if (MergedFields.IndexOf(lField) == -1)
            {
                MergedFields.Add(lField);
            }
        }

        for (int i = 0; i < ExtraFields.Count; i++)
        {
            string lField = (string)ExtraFields[i];

            if (MergedFields.IndexOf(lField) == -1)
            {
                MergedFields.Add(lField);
            }
        }

        // An empty list is filled with the merged fields that it lacks.
        if (BaseFields.Count == 0)
        {
            for (int i = 0; i < MergedFields.Count; i++)
            {
                string lField = (string)MergedFields[i];

                if (BaseFields.IndexOf(lField) == -1)
                {
                    BaseFields.Add(lField);
                }
            }
        }

        if (ExtraFields.Count == 0)
        {
            for (int i = 0; i < MergedFields.Count; i++)
            {
                string lField = (string)MergedFields[i];

                if (ExtraFields.IndexOf(lField) == -1)
                {
                    ExtraFields.Add(lField);
                }
            }
        }
    }

    /// <summary>
    /// True when the current merged field came only from the extra list. With Base [A,B] and Merged
    /// [A,B,C], it is true only at FCurrent 2, for C.
    /// </summary>
    protected override bool ResolveIsRequired()
    {
        return aBaseFields.IndexOf(MergedFields[FCurrent]) == -1;
    }

    protected override void ResetIdentifiers(QuotableIdentifier AReferenceNode, QuotableIdentifier ATargetNode)
    {
        // Resolves the current merged field and assigns its parts.

        IdentifierPath lPath = Context.FindAggregate((string)MergedFields[FCurrent]);

        // A merged field name that the context cannot resolve stops the load with a
        // BuildException.
        if (lPath == null)
        {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.GetString(23460), SqlHelpers.Culture));
        }

        // Element 1 of the resolved path, when present, goes to the reference node and element 0
        // goes to the target node. A one-element path sets only the target.
        if (lPath.Count > 1)
        {
            AReferenceNode.Assign(lPath[1]);
        }

        if (lPath.Count > 0)
        {
            ATargetNode.Assign(lPath[0]);
        }
    }

    protected override bool HasMoreTypes()
    {
        // Moves on to the next merged field.
        if (FCurrent < MergedFields.Count - 1)
        {
            FCurrent++;
            return true;
        }
        
        return false;
    }
    #endregion
}

/// <summary>
/// Describes one stored procedure parameter. Its defaults are DbType.Object, Input direction and
/// zero size, precision and scale, and the load code falls back to these same values when an
/// element is missing.
/// </summary>
internal sealed class StoredProcedureParameter : XmlCollectionItem
{
    // A parameter of a stored procedure.

    private QuotableIdentifier FName;
    private string FTypeName;
    private DbType FDataType;
    private int FPrecision;
    private int FScale;
    private ParameterDirection FDirection;
    private int FSize;
    private string FSourceColumn;
    private string FDefaultValue;

    public QuotableIdentifier Name
    {
        get { return FName; }
        set { FName = value; }
    }

    internal string TypeName
    {
        get { return FTypeName; }
        set { FTypeName = value; }
    }

    internal DbType DataType
    {
        get { return FDataType; }
        set { FDataType = value; }
    }

    internal int Size
    {
        get { return FSize; }
        set { FSize = value; }
    }

    internal int Precision
    {
        get { return FPrecision; }
        set { FPrecision = value; }
    }

    internal int Scale
    {
        get { return FScale; }
        set { FScale = value; }
    }

    internal ParameterDirection Direction
    {
        get { return FDirection; }
        set { FDirection = value; }
    }

    internal string SourceColumn
    {
        get { return FSourceColumn; }
        set { FSourceColumn = value; }
    }

    internal string DefaultValue
    {
        get { return FDefaultValue; }
        set { FDefaultValue = value; }
    }

    public StoredProcedureParameter(XmlSerializable AOwner, MetadataCache owner)
        : base(AOwner, owner)
    {
        FName = new QuotableIdentifier(Context);
        FDataType = DbType.Object;
        FPrecision = 0;
        FScale = 0;
        FDirection = ParameterDirection.Input;
        FSize = 0;
    }

    internal override void Assign(object source)
    {
        // Copies properties from 'source' to this object's properties.

        BeginUpdate();
        try
        {
            base.Assign(source);

            // Each field is copied from a cast of source, so a source that is not a
            // StoredProcedureParameter throws InvalidCastException after base.Assign has already
            // run. EndUpdate still runs in the finally block.
            FName.Assign(((StoredProcedureParameter)source).Name);
            FTypeName = ((StoredProcedureParameter)source).TypeName;
            FDataType = ((StoredProcedureParameter)source).DataType;
            FSize = ((StoredProcedureParameter)source).Size;
            FPrecision = ((StoredProcedureParameter)source).Precision;
            FScale = ((StoredProcedureParameter)source).Scale;
            FDirection = ((StoredProcedureParameter)source).Direction;
            FSourceColumn = ((StoredProcedureParameter)source).SourceColumn;
            FDefaultValue = ((StoredProcedureParameter)source).DefaultValue;

            RequestUpdate();
        }
        finally
        {
            EndUpdate();
        }
    }

    internal override XmlElement SaveToXMLNode(XmlDocument document, string itemName)
    {
        // Sends this item's properties to XML code.

        XmlElement resultNode = base.SaveToXMLNode(document, itemName);

        // Name, DataType and Direction are always written. Size, Precision and Scale are written
        // only when non-zero, and the text fields only when non-empty, and LoadFromXMLNode reads a
        // missing element back as 0 or "".
        resultNode.AppendChild(Name.ToXmlElement(document, SqlHelpers.XmlNameTag));
        if (!string.IsNullOrEmpty(TypeName))
        {
            resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlTypeNameTag, TypeName));
        }
        resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlDataTypeTag, DataType));
        if (Size != 0)
        {
            resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlSizeTag, Size));
        }
        if (Precision != 0)
        {
            resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlPrecisionTag, Precision));
        }
        if (Scale != 0)
        {
            resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlScaleTag, Scale));
        }
        resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlDirectionTag, Direction));
        if (!string.IsNullOrEmpty(SourceColumn))
        {
            resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, StringTable.GetString(23608), SourceColumn));
        }
        if (!string.IsNullOrEmpty(DefaultValue))
        {
            resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, StringTable.GetString(23558), DefaultValue));
        }

        return resultNode;
    }

    internal override void LoadFromXMLNode(XmlElement node)
    {
        // Retrieves coded properties from XML node.

        base.LoadFromXMLNode(node);

        // The name is read only when its element exists; otherwise Name keeps its current value.
        XmlElement lParamNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlNameTag, node);
        if (lParamNode != null)
        {
            Name.ReadXml(lParamNode);
        }

        string s = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlTypeNameTag);

        if (!string.IsNullOrEmpty(s))
        {
            FTypeName = s;
        }
        else
        {
            FTypeName = "";
        }

        s = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlDataTypeTag);
        // A missing data type element gives DbType.Object. Otherwise the text is tried as a DbType
        // name, then as a CLR type name, then as an ordinal into SqlHelpers.DbTypeByOrdinal.
        if (s != null)
        {
            try
            {
                FDataType = (DbType)Enum.Parse(typeof(DbType), s);
            }
            catch (ArgumentException)
            {
                Type lType;
                lType = Type.GetType(s, false, false);
                if (lType != null)
                {
                    FDataType = SqlHelpers.ClrToDbType(lType);
                }
                else
                {
                    // Only ordinals from 1 to DbTypeByOrdinal.Length - 1 are used, so 0 and
                    // out-of-range numbers give DbType.Object. Text that is neither a type name
                    // nor a number makes int.Parse throw FormatException.
                    int l = int.Parse(s);
                    if (l > 0 && l < SqlHelpers.DbTypeByOrdinal.Length)
                    {
                        FDataType = SqlHelpers.DbTypeByOrdinal[l];
                    }
                    else
                    {
                        FDataType = DbType.Object;
                    }
                }
            }
        }
        else
        {
            FDataType = DbType.Object;
        }

        // Size, Precision and Scale must be integer text when present, since int.Parse throws on
        // anything else. An empty or missing element gives 0.
        s = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlSizeTag);
        if (!string.IsNullOrEmpty(s))
        {
            FSize = int.Parse(s);
        }
        else
        {
            FSize = 0;
        }

        s = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlPrecisionTag);
        if (!string.IsNullOrEmpty(s))
        {
            FPrecision = int.Parse(s);
        }
        else
        {
            FPrecision = 0;
        }

        s = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlScaleTag);
        if (!string.IsNullOrEmpty(s))
        {
            FScale = int.Parse(s);
        }
        else
        {
            FScale = 0;
        }

        s = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlDirectionTag);
        if (!string.IsNullOrEmpty(s))
        {
            // Direction is read as the integer value of ParameterDirection and cast without a
            // range check. An empty or missing element gives Input.
            FDirection = (ParameterDirection)int.Parse(s);
        }
        else
        {
            FDirection = ParameterDirection.Input;
        }

        s = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlSourceColumnTag);
        // Only a missing element gives ""; an element with empty text keeps that empty string.
        if (s != null)
        {
            FSourceColumn = s;
        }
        else
        {
            FSourceColumn = "";
        }

        s = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlDefaultValueTag);
        if (s != null)
        {
            FDefaultValue = s;
        }
        else
        {
            FDefaultValue = "";
        }
    }
}

/// <summary>
/// Ordered list of StoredProcedureParameter items. IsDirty is set when a parameter is created or
/// inserted, and ProcedureField reads it to decide how it builds its field query.
/// </summary>
internal sealed class StoredProcedureParameterCollection : XmlCollection
{
    // A list of parameters used by a stored procedure.

    internal bool IsDirty
    {
        get { return fIsDirty; }
        set { fIsDirty = value; }
    }

    [System.Runtime.CompilerServices.IndexerName("Parameter")]
    internal StoredProcedureParameter this[int index]
    {
        get { return GetParameter(index); }
    }

    private bool fIsDirty;

    public StoredProcedureParameterCollection(XmlSerializable AOwner, MetadataCache owner)
        : base(AOwner, owner, typeof(StoredProcedureParameter))
    { }

    private StoredProcedureParameter GetParameter(int index)
    {
        return (StoredProcedureParameter)Items[index];
    }

    protected override string GetXMLItemName()
    {
        return SqlHelpers.XmlParameterTag;
    }

    internal override void Assign(object source)
    {
        // Copies properties from 'source' to this object's properties.

        BeginUpdate();

        try
        {
            base.Assign(source);

            // IsDirty is copied only from another parameter collection; any other source keeps
            // this collection's flag.
            if (source is StoredProcedureParameterCollection)
            {
                fIsDirty = ((StoredProcedureParameterCollection)source).IsDirty;
                RequestUpdate();
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    internal StoredProcedureParameter CreateParameter()
    {
        fIsDirty = true;
        return (StoredProcedureParameter)AddNew();
    }

    internal int IndexOfParameter(StoredProcedureParameter parameter)
    {
        return IndexOfItem(parameter);
    }

    /// <summary>
    /// Inserts a new parameter at index instead of returning an existing one, and marks the list
    /// dirty as CreateParameter does.
    /// </summary>
    internal StoredProcedureParameter GetParameterAt(int index)
    {
        fIsDirty = true;
        return (StoredProcedureParameter)InsertNew(index);
    }

    /// <summary>
    /// Removing a parameter does not set IsDirty, unlike CreateParameter and GetParameterAt.
    /// </summary>
    internal int RemoveParameter(StoredProcedureParameter parameter)
    {
        return RemoveItem(parameter);
    }
}

/// <summary>
/// A stored procedure item that owns its parameter collection. That collection is created in the
/// constructor and disposed with the item.
/// </summary>
internal sealed class ProcedureField : LinkedDataItem
{
    // A stored procedure together with its parameters.

    private StoredProcedureParameterCollection FParameters;

    public StoredProcedureParameterCollection Parameters
    {
        get { return FParameters; }
        // Setting the property copies the given collection into the owned one through
        // SetParameters; the owned instance is never replaced.
        set { SetParameters(value); }
    }

    public ProcedureField(XmlSerializable AOwner, MetadataCache owner)
        : base(AOwner, owner)
    {
        FParameters = new StoredProcedureParameterCollection(this, Context);
    }

    public override void Dispose()
    {
        FParameters.Dispose();
        base.Dispose();
    }

    internal override void Assign(object source)
    {
        // Copies properties from 'source' to this object's properties.
        
        BeginUpdate();

        try
        {
            base.Assign(source);

            if (source is ProcedureField)
            {
                Parameters = ((ProcedureField)source).Parameters;
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    internal override string GetQueryToLoadFields(string fieldName)
    {
        // A dirty parameter list gives one table string per parameter, with a separator table
        // string between consecutive entries. For 3 parameters the text is entry, separator,
        // entry, separator, entry. A clean list passes "" instead.
        if (Parameters.IsDirty)
        {
            StringBuilder sqlstatement = new StringBuilder();
            for (int i = 0; i < Parameters.Count; i++)
            {
                if (sqlstatement.Length > 0)
                {
                    sqlstatement.Append(StringTable.GetString(23542));
                }
                sqlstatement.Append(StringTable.GetString(22604));
            }
            return Context.DatabaseSource.GetQueryToLoadFieldsForProcedure(fieldName, SecondaryLink.SqlDatabase, sqlstatement.ToString());
        }
        return Context.DatabaseSource.GetQueryToLoadFieldsForProcedure(fieldName, SecondaryLink.SqlDatabase, "");
    }

    private void SetParameters(StoredProcedureParameterCollection value)
    {
        // Assigning the owned collection to itself is skipped, since it would copy the list onto
        // itself.
        if (!ReferenceEquals(value, FParameters))
        {
            FParameters.Assign(value);
        }
    }

    internal override string GetXMLItemName()
    {
        return SqlHelpers.XmlProcedureTag;
    }

    protected override void LoadFieldsInternal()
    {
        // Field loading is passed to the context, which receives this whole procedure item.
        Context.LoadProcedureMetadata(this);
    }
}

/// <summary>
/// Keeps the registered component types in registration order, with no duplicates.
/// </summary>
internal sealed class TypeRegistry
{
    // A list of registered metadata component types.

    private readonly List<Type> FTypes;

    internal int Count
    {
        get { return GetCount(); }
    }

    [System.Runtime.CompilerServices.IndexerName("RegisteredType")]
    internal Type this[int index]
    {
        get { return FTypes[index]; }
    }

    public TypeRegistry()
    {
        FTypes = new List<Type>();
    }

    private int GetCount()
    {
        return FTypes.Count;
    }

    internal void RegisterType(Type type)
    {
        // Null and already registered types are ignored.
        if (type == null || FTypes.Contains(type))
        {
            return;
        }

        // Only strict subclasses of MetadataComponent are added; MetadataComponent itself and
        // unrelated types are skipped without an error.
        if (type.IsSubclassOf(typeof(MetadataComponent)))
        {
            FTypes.Add(type);
        }
    }

    internal Type FindTypeByName(string name)
    {
        for (int i = 0; i < Count; i++)
        {
            // Compares the simple type name, without namespace, ignoring case, and returns the
            // first match in registration order. Returns null when nothing matches.
            if (string.Compare(name, FTypes[i].Name, true) == 0)
            {
                return this[i];
            }
        }
        return null;
    }

    internal IEnumerator GetTypeEnumerator()
    {
        return FTypes.GetEnumerator();
    }
}

internal sealed partial class ItemReferenceCollection : XmlSerializable
{
    // A list of references to database objects.

    internal readonly IdentifierPathList Items;

    internal int Count
    {
        get { return GetCount(); }
    }

    [System.Runtime.CompilerServices.IndexerName("Reference")]
    internal IdentifierPath this[int index]
    {
        get { return GetReference(index); }
        set { SetReference(index, value); }
    }

    public ItemReferenceCollection(XmlSerializable AOwner, MetadataCache owner)
        : base(AOwner, owner)
    {
        // The list is built with the owner's cache, the same Context that AddReference clones new
        // paths into.
        Items = new IdentifierPathList(owner);
    }

    public override void Dispose()
    {
        if (Items != null)
        {
            Items.Dispose();
        }
        base.Dispose();
    }

    private int GetCount()
    {
        return Items.Count;
    }

    private IdentifierPath GetReference(int index)
    {
        return Items[index];
    }

    internal XmlElement SerializeItems(XmlDocument document, string listName, string itemName)
    {
        return Items.BuildXmlElement(document, listName, itemName);
    }

    internal void LoadItems(XmlElement node, string itemName)
    {
        Items.LoadItemsFromXml(node, itemName);
    }

    internal override void Assign(object source)
    {
        // Copies properties from 'source' to this object's properties.

        base.Assign(source);

        if (source is ItemReferenceCollection)
        {
            Items.CopyFrom(((ItemReferenceCollection)source).Items);
        }
    }

    internal int AddReference(IdentifierPath reference)
    {
        // Stores a clone made for this Context, so the caller keeps its own path and may release
        // it afterwards, as AddReferenceByName and AddReferenceFromValue do.
        int result = Items.AddItem(reference.CloneFor(Context));
        RequestUpdate();
        return result;
    }

    internal int AddReferenceByName(string name)
    {
        // A name that matches no object is reported as an invalid name.
        IdentifierPath lPath = Context.FindAggregateWithPrefix(name);
        if (lPath == null)
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.GetString(23460), SqlHelpers.Culture));
        try
        {
            // The found path is released in finally after AddReference has stored its clone, and
            // also when adding fails.
            return AddReference(lPath);
        }
        finally
        {
            lPath.ReleaseItems();
        }
    }

    internal int AddReferenceFromValue(QuotableIdentifier value)
    {
        // Builds a one-element path from the bound name so it can go through AddReference like any
        // other path.
        IdentifierPath lPath = new IdentifierPath(Context);
        try
        {
            lPath.AddNamed(value.Bind(Context));
            return AddReference(lPath);
        }
        finally
        {
            lPath.ReleaseItems();
        }
    }

    [Obsolete("Use Add() method instead.")]
    internal int AddLegacyReference(string name)
    {
        return AddReferenceByName(name);
    }

    internal void ClearReferences()
    {
        Items.ClearAll();
        RequestUpdate();
    }

    internal void RemoveReferenceAt(int index)
    {
        Items.RemoveAt(index);
        RequestUpdate();
    }

    internal int IndexOfReference(IdentifierPath reference)
    {
        return Items.IndexOf(reference);
    }

    internal void InsertReference(int index, IdentifierPath reference)
    {
        Items.InsertItem(index, reference);
        RequestUpdate();
    }

    internal void MoveReference(int currentIndex, int newIndex)
    {
        Items.MoveItem(currentIndex, newIndex);
        RequestUpdate();
    }

    internal int RemoveReference(IdentifierPath reference)
    {
        int result = Items.RemoveAndRelease(reference);
        RequestUpdate();
        return result;
    }

    internal int RemoveReferenceByName(string name)
    {
        int index = FindReferenceByName(name);
        if (index != -1)
        {
            // Removes through RemoveReference, so the path is released and RequestUpdate runs. The
            // index found is returned, or -1 when no reference has that name.
            RemoveReference(this[index]);
        }
        return index;
    }

    internal void DeleteReferenceAt(int index)
    {
        // Same removal as RemoveReferenceAt but without RequestUpdate.
        Items.RemoveAt(index);
    }

    internal int FindReference(IdentifierPath reference)
    {
        return Items.IndexOfItem(reference);
    }

    internal int FindReferenceByName(string name)
    {
        return Items.IndexOfName(name);
    }

    private void SetReference(int index, IdentifierPath reference)
    {
        Items[index] = reference;
        RequestUpdate();
    }

    /// <summary>Replaces the references with one for each name of the path.</summary>
    internal void AssignPath(IdentifierPath path)
    {
        // Clears the list and then adds one single-name reference per path element, in path order.
        // For a path [a,b,c] the list ends up as three references: a, b, c. EndUpdate runs in
        // finally, even when binding a name fails.
        BeginUpdate();
        try
        {
            ClearReferences();
            for (int index = 0; index < path.Count; index++)
            {
                AddReferenceFromValue((QuotableIdentifier)path[index]);
            }
        }
        finally
        {
            EndUpdate();
        }
    }
}

/// <summary>
/// Holds a value mapping. Target is never set directly; it is derived from Source, MinValue and
/// MaxValue by UpdateTarget. Mode and OutputMode start as Inner and LeftOuter.
/// </summary>
internal sealed class ValueMapping : XmlCollectionItem
{
    // Maps input references onto output references through a source object and a value range.

    private bool FIsMarked;
    private ItemReferenceCollection FInputs;
    private Kind FMode;
    private IdentifierPath FSource;
    private QuotableIdentifier FMinValue;
    private QuotableIdentifier FMaxValue;
    private IdentifierPath FTarget;
    private ItemReferenceCollection FOutputItems;
    private Kind FOutputMode;

    public ValueMappingCollection OwningCollection
    {
        get { return GetOwner(); }
    }

    public ItemReferenceCollection Inputs
    {
        get { return FInputs; }
        set { SetInputs(value); }
    }

    public Kind Mode
    {
        get { return FMode; }
        set { SetMode(value); }
    }

    public QuotableIdentifier MinValue
    {
        get { return FMinValue; }
        set { SetMinValue(value); }
    }

    public QuotableIdentifier MaxValue
    {
        get { return FMaxValue; }
        set { SetMaxValue(value); }
    }

    internal IdentifierPath Source
    {
        get { return FSource; }
        set { SetSource(value); }
    }

    internal IdentifierPath Target
    {
        get { return FTarget; }
        set { SetTarget(value); }
    }

    public ItemReferenceCollection OutputItems
    {
        get { return FOutputItems; }
        set { SetOutputItems(value); }
    }

    public Kind OutputMode
    {
        get { return FOutputMode; }
        set { SetOutputMode(value); }
    }

    /// <summary>
    /// The Text properties render the value through Context.NameFilter, while the Key properties
    /// further down return the raw node text.
    /// </summary>
    internal string MinValueText
    {
        get { return GetMinValueText(); }
        set { SetMinValueText(value); }
    }

    internal string MaxValueText
    {
        get { return GetMaxValueText(); }
        set { SetMaxValueText(value); }
    }

    internal string SourceName
    {
        get { return GetSourceName(); }
        set { SetSourceName(value); }
    }

    internal string TargetName
    {
        get { return GetTargetName(); }
        set { SetTargetName(value); }
    }

    internal string MinValueKey
    {
        get { return GetMinValueKey(); }
    }

    internal string MaxValueKey
    {
        get { return GetMaxValueKey(); }
    }

    internal string SourceKey
    {
        get { return GetSourceKey(); }
    }

    internal string TargetKey
    {
        get { return GetTargetKey(); }
    }

    internal bool IsMarked
    {
        get { return FIsMarked; }
        set { FIsMarked = value; }
    }

    public ValueMapping(XmlSerializable AOwner, MetadataCache owner)
        : base(AOwner, owner)
    {
        FInputs = new ItemReferenceCollection(this, Context);
        FMode = Kind.Inner;
        FSource = new IdentifierPath(Context);
        FMinValue = new QuotableIdentifier(Context);
        FMaxValue = new QuotableIdentifier(Context);
        FTarget = new IdentifierPath(Context);
        FOutputItems = new ItemReferenceCollection(this, Context);
        FOutputMode = Kind.LeftOuter;
        FIsMarked = false;
    }

    public override void Dispose()
    {
        FInputs.Dispose();
        FSource.ReleaseItems();
        FMinValue.ClearText();
        FMaxValue.ClearText();
        FTarget.ReleaseItems();
        FOutputItems.Dispose();
        base.Dispose();
    }

    private void SetInputs(ItemReferenceCollection value)
    {
        if (!ReferenceEquals(FInputs, value))
        {
            // A null value clears the owned input list instead of replacing it; the owned instance
            // is kept either way.
            if (value != null)
            {
                FInputs.Assign(value);
            }
            else
            {
                FInputs.ClearReferences();
            }
            RequestUpdate();
        }
    }

    private void SetSource(IdentifierPath value)
    {
        if (value != null)
        {
            FSource.Assign(value);
        }
        else
        {
            FSource.ClearChildren();
        }
        // Every change to Source, MinValue or MaxValue calls UpdateTarget before RequestUpdate, so
        // Target is already current when the update is requested.
        UpdateTarget();
        RequestUpdate();
    }

    private void SetMinValue(QuotableIdentifier value)
    {
        FMinValue.Assign(value);
        UpdateTarget();
        RequestUpdate();
    }

    private void SetMaxValue(QuotableIdentifier value)
    {
        FMaxValue.Assign(value);
        UpdateTarget();
        RequestUpdate();
    }

    private void UpdateTarget()
    {
        // Rebuilds the target from the source and the range values.

        FTarget.Assign(FSource);
        if (!FMinValue.IsEmpty())
        {
            FTarget.InsertNamed(0, FMinValue.Bind(Context));
        }
        // MaxValue is always inserted, even when empty, unlike MinValue. SaveToXMLNode matches
        // this: it always writes MaxValue and writes MinValue only when it is set.
        FTarget.InsertNamed(0, FMaxValue.Bind(Context));
    }

    private void SetOutputItems(ItemReferenceCollection value)
    {
        if (!ReferenceEquals(FOutputItems, value))
        {
            if (value != null)
            {
                FOutputItems.Assign(value);
            }
            else
            {
                FOutputItems.ClearReferences();
            }
            RequestUpdate();
        }
    }

    private string GetSourceName()
    {
        return Source.SqlName;
    }

    private string GetMaxValueText()
    {
        return MaxValue.RenderResult(Context.NameFilter);
    }

    private string GetMinValueText()
    {
        return MinValue.RenderResult(Context.NameFilter);
    }

    private string GetTargetName()
    {
        return Target.SqlName;
    }

    private void SetSourceName(string value)
    {
        // Nothing changes when the name equals the current SQL name of Source. An empty name
        // clears Source, and an unknown name throws BuildException before Source is touched.
        if (value != SourceName)
        {
            if (string.IsNullOrEmpty(value))
            {
                FSource.ClearChildren();
            }
            else
            {
                IdentifierPath lPath = Context.FindAggregateWithPrefix(value);
                if (lPath == null)
                {
                    throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.GetString(23460), SqlHelpers.Culture));
                }
                FSource.Assign(lPath);
            }
            UpdateTarget();
            RequestUpdate();
        }
    }

    private void SetMaxValueText(string value)
    {
        // Unlike SetSourceName, these text setters do not compare with the old value, so they
        // always rebuild Target and request an update.
        FMaxValue.LoadByName(value);
        UpdateTarget();
        RequestUpdate();
    }

    private void SetMinValueText(string value)
    {
        FMinValue.LoadByName(value);
        UpdateTarget();
        RequestUpdate();
    }

    /// <summary>
    /// Returns the SqlSchema of the path, while SourceName returns its SqlName.
    /// </summary>
    private string GetSourceKey()
    {
        return Source.SqlSchema;
    }

    private string GetMaxValueKey()
    {
        // Returns the unrendered text of the node, with no NameFilter applied.
        return ((TextNodeBase)MaxValue).Text;
    }

    private string GetMinValueKey()
    {
        return ((TextNodeBase)MinValue).Text;
    }

    private string GetTargetKey()
    {
        return Target.SqlSchema;
    }

    internal override XmlElement SaveToXMLNode(XmlDocument document, string itemName)
    {
        // Sends this item's properties to XML code.

        XmlElement resultNode = base.SaveToXMLNode(document, itemName);

        if (IsMarked)
        {
            resultNode.SetAttribute(StringTable.GetString(23669), StringTable.GetString(19938));
        }
        resultNode.AppendChild(Inputs.SerializeItems(document, SqlHelpers.XmlInputsTag, SqlHelpers.XmlReferenceTag));
        resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlModeTag, SqlHelpers.JoinKindToText(Mode)));
        // Source is written only when it has elements, and MinValue only when it is not empty.
        // Inputs, Mode, MaxValue, OutputItems and OutputMode are always written.
        if (Source.Count != 0)
        {
            resultNode.AppendChild(Source.CreateXmlElement(document, SqlHelpers.XmlSourceTag, SqlHelpers.XmlIdentifierTag));
        }
        if (!MinValue.IsEmpty())
        {
            resultNode.AppendChild(MinValue.ToXmlElement(document, SqlHelpers.XmlMinValueTag));
        }
        resultNode.AppendChild(MaxValue.ToXmlElement(document, SqlHelpers.XmlMaxValueTag));
        resultNode.AppendChild(OutputItems.SerializeItems(document, SqlHelpers.XmlOutputsTag, SqlHelpers.XmlReferenceTag));
        resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlOutputModeTag, SqlHelpers.JoinKindToText(OutputMode)));

        return resultNode;
    }

    internal override void LoadFromXMLNode(XmlElement node)
    {
        // Retrieves coded properties from XML node.

        base.LoadFromXMLNode(node);

        string s = node.GetAttribute(StringTable.GetString(23669));
        // The attribute is compared ignoring case. A missing or different value sets IsMarked to
        // false, so the flag left from before is not kept.
        if (!string.IsNullOrEmpty(s) && string.Compare(s, StringTable.GetString(19951), true) == 0)
        {
            IsMarked = true;
        }
        else
        {
            IsMarked = false;
        }

        XmlElement lNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlInputsTag, node);
        if (lNode != null)
        {
            Inputs.LoadItems(lNode, SqlHelpers.XmlReferenceTag);
        }

        s = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlModeTag);
        if (!string.IsNullOrEmpty(s))
        {
            // Assigned through the property, so RequestUpdate runs only when the value changes. A
            // missing element gives Kind.None, not the constructor's Inner.
            Mode = SqlHelpers.ParseJoinKind(s);
        }
        else
        {
            Mode = Kind.None;
        }

        lNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlSourceTag, node);
        if (lNode != null)
        {
            // Source, MinValue and MaxValue are read directly and not through their setters, so
            // none of them rebuilds Target. A missing element leaves that value as it was.
            Source.LoadFromXml(lNode, SqlHelpers.XmlIdentifierTag);
        }

        lNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlMinValueTag, node);
        if (lNode != null)
        {
            MinValue.ReadXml(lNode);
        }

        lNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlMaxValueTag, node);
        if (lNode != null)
        {
            MaxValue.ReadXml(lNode);
        }

        lNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlOutputsTag, node);
        // A single UpdateTarget call after all three values are loaded builds Target from the
        // loaded values.
        UpdateTarget();
        if (lNode != null)
        {
            OutputItems.LoadItems(lNode, SqlHelpers.XmlReferenceTag);
        }

        s = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlOutputModeTag);
        if (!string.IsNullOrEmpty(s))
        {
            OutputMode = SqlHelpers.ParseJoinKind(s);
        }
        else
        {
            // A missing output mode gives Kind.None, not the constructor's LeftOuter.
            OutputMode = Kind.None;
        }
    }

    internal override void Assign(object source)
    {
        // Copies properties from 'source' to this object's properties.

        BeginUpdate();

        try
        {
            base.Assign(source);

            if (source is ValueMapping)
            {
                // IsMarked is copied directly. MinValue, MaxValue and Source are assigned on the
                // owned objects, bypassing the setters, so UpdateTarget is called explicitly once
                // all three are set.
                FIsMarked = ((ValueMapping)source).FIsMarked;
                Inputs.Assign(((ValueMapping)source).Inputs);
                Mode = ((ValueMapping)source).Mode;
                MinValue.Assign(((ValueMapping)source).MinValue);
                MaxValue.Assign(((ValueMapping)source).MaxValue);
                Source.Assign(((ValueMapping)source).Source);
                UpdateTarget();
                OutputItems.Assign(((ValueMapping)source).OutputItems);
                OutputMode = ((ValueMapping)source).OutputMode;
                RequestUpdate();
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    public ValueMappingCollection GetOwner()
    {
        // Casts the owner, so the mapping is expected to belong to a ValueMappingCollection.
        return (ValueMappingCollection)Owner;
    }

    private void SetMode(Kind value)
    {
        if (value != Mode)
        {
            FMode = value;
            RequestUpdate();
        }
    }

    private void SetOutputMode(Kind value)
    {
        if (value != OutputMode)
        {
            FOutputMode = value;
            RequestUpdate();
        }
    }

    private void SetTarget(IdentifierPath value)
    {
        // The same path instance is ignored.
        if (ReferenceEquals(value, Target))
        {
            return;
        }

        BeginUpdate();
        try
        {
            // A new target is broken into Source, MinValue and MaxValue through the helpers, and
            // each setter then rebuilds Target through UpdateTarget.
            Source = SqlHelpers.PrepareInsertTarget(value);
            MinValue = (QuotableIdentifier)SqlHelpers.GetSchemaColumn(value);
            MaxValue = (QuotableIdentifier)SqlHelpers.GetFirstColumn(value);
        }
        finally
        {
            EndUpdate();
        }
    }

    private void SetTargetName(string value)
    {
        // The found path is disposed when the using block ends, once the Target setter has taken
        // Source, MinValue and MaxValue from it.
        using (IdentifierPath lPath = Context.FindAggregateWithPrefix(value))
        {
            Target = lPath;
        }
    }
}

/// <summary>
/// Ordered list of ValueMapping items that can create a mapping from its parts or find an existing
/// one with the same parts.
/// </summary>
internal sealed class ValueMappingCollection : XmlCollection
{
    // A list of ValueMapping objects.
    [System.Runtime.CompilerServices.IndexerName("Mapping")]
    internal ValueMapping this[int index]
    {
        get { return GetItem(index); }
        set { SetItem(index, value); }
    }

    public ValueMappingCollection(XmlSerializable AOwner, MetadataCache owner)
        : base(AOwner, owner, typeof(ValueMapping))
    { }

    private ValueMapping GetItem(int index)
    {
        return (ValueMapping)Items[index];
    }

    private void SetItem(int index, ValueMapping value)
    {
        Items[index] = value;
    }

    protected override string GetXMLItemName()
    {
        return SqlHelpers.XmlValueMappingTag;
    }

    internal ValueMapping AddValueMapping()
    {
        return (ValueMapping)AddNew();
    }

    internal int IndexOfValueMapping(ValueMapping mapping)
    {
        return IndexOfItem(mapping);
    }

    /// <summary>
    /// Inserts a new mapping at index instead of returning an existing one.
    /// </summary>
    internal ValueMapping GetValueMappingAt(int index)
    {
        return (ValueMapping)InsertNew(index);
    }

    internal int RemoveValueMapping(ValueMapping mapping)
    {
        return RemoveItem(mapping);
    }

    public ValueMapping CreateValueMapping(ItemReferenceCollection inputs, QuotableIdentifier minValue, QuotableIdentifier maxValue, ItemReferenceCollection outputItems, IdentifierPath source)
    {
        BeginUpdate();
        ValueMapping lMapping;
        try
        {
            // The parts are set through the mapping's setters. Source, MinValue and MaxValue each
            // rebuild Target, so after MaxValue is set Target holds all three. A null inputs or
            // outputItems clears that list.
            lMapping = AddValueMapping();
            lMapping.Inputs = inputs;
            lMapping.Source = source;
            lMapping.MinValue = minValue;
            lMapping.MaxValue = maxValue;
            lMapping.OutputItems = outputItems;
        }
        finally
        {
            EndUpdate();
        }
        return lMapping;
    }

    internal int FindValueMappingIndex(ItemReferenceCollection inputs, QuotableIdentifier minValue, QuotableIdentifier maxValue, ItemReferenceCollection outputItems, IdentifierPath source)
    {
        // Returns the first mapping whose values all match, or -1. The counts are compared first
        // because they are cheap; then MaxValue, MinValue and Source are compared; then inputs and
        // outputs element by element and in order, so [a,b] does not match [b,a]. Mode and
        // OutputMode are not compared.
        for (int index = 0; index < Count; index++)
        {
            ValueMapping lMapping = this[index];

            if (inputs.Count != lMapping.Inputs.Count || outputItems.Count != lMapping.OutputItems.Count)
            {
                continue;
            }

            if (!Context.AreNamesEqual(maxValue, lMapping.MaxValue) || !Context.AreNamesEqual(minValue, lMapping.MinValue) || !Context.IsSameObjectName(source, lMapping.Source))
            {
                continue;
            }

            bool lDiffers = false;
            for (int i = 0; i < inputs.Count; i++)
            {
                if (!Context.IsSameObjectName(inputs[i], lMapping.Inputs[i]))
                {
                    lDiffers = true;
                    break;
                }
            }
            // A differing input skips the output check; otherwise lDiffers is still false when the
            // output loop starts.
            if (lDiffers)
            {
                continue;
            }

            for (int i = 0; i < outputItems.Count; i++)
            {
                if (!Context.IsSameObjectName(outputItems[i], lMapping.OutputItems[i]))
                {
                    lDiffers = true;
                    break;
                }
            }
            if (!lDiffers)
            {
                return index;
            }
        }
        return -1;
    }
}
