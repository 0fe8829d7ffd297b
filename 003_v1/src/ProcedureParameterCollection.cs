/*
 * Keeps an ordered list of ProcedureParameter items, saved and loaded under the parameter XML tag,
 * and tracks a Modified flag. Items are created by the base collection through AddNew or InsertNew
 * and then filled in one of four ways: by copying another parameter, from a name path, from a name
 * looked up through Context, or from a schema DataRow. FindIndexByName and IndexOfName search the
 * items by name, and the first match wins.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.CompilerServices;

internal sealed class ProcedureParameterCollection : XmlCollection, IEnumerable
{
    /// <summary>
    /// Set to true by AddParameter and InsertAt and copied by Assign; RemoveItem and the indexer
    /// setter leave it unchanged.
    /// </summary>
    private bool _modified;

    internal bool Modified
    {
        get
        {
            return _modified;
        }

        set
        {
            _modified = value;
        }
    }

    /// <summary>
    /// IndexerName makes des the indexer's property name in place of the default Item.
    /// </summary>
    [IndexerName("des")]
    internal ProcedureParameter this[int index]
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

    public ProcedureParameterCollection(XmlSerializable owner, MetadataCache cache) : base(owner, cache, typeof(ProcedureParameter))
    {
    }

    protected ProcedureParameter GetItem(int index)
    {
        // The cast throws InvalidCastException if Items holds anything other than a
        // ProcedureParameter.
        return (ProcedureParameter) Items[index];
    }

    private void SetItem(int index, ProcedureParameter parameter)
    {
        Items[index] = parameter;
    }

    protected override string GetXMLItemName()
    {
        return SqlHelpers.ParameterTag;
    }

    internal override void Assign(object source)
    {
        // The base copy runs for any source. The item rebuild below makes copies through
        // ProcedureParameter.Assign, so the two collections share no parameter objects.
        base.Assign(source);
        if (source is ProcedureParameterCollection)
        {
            // The source's Modified flag is copied first, but AddParameter then sets it to true again
            // for every copied item, so the result is modified unless the source is empty.
            _modified = ((ProcedureParameterCollection) source).Modified;
            BeginUpdate();
            try
            {
                ClearItems();
                for (var i = 0; i < ((ProcedureParameterCollection) source).Count; i++)
                {
                    var parameter = AddParameter();
                    parameter.Assign(((ProcedureParameterCollection) source)[i]);
                }

                RequestUpdate();
            }
            finally
            {
                EndUpdate();
            }
        }
    }

    internal ProcedureParameter AddParameter()
    {
        _modified = true;
        return (ProcedureParameter) AddNew();
    }

    internal int IndexOf(ProcedureParameter parameter)
    {
        return IndexOfItem(parameter);
    }

    public ProcedureParameter InsertAt(int index, ProcedureParameter parameter)
    {
        _modified = true;
        // The new item at the position takes a copy of the passed parameter.
        var item = (ProcedureParameter) InsertNew(index);
        item.Assign(parameter);
        return item;
    }

    internal int RemoveItem(ProcedureParameter parameter)
    {
        return base.RemoveItem(parameter);
    }

    public ProcedureParameter AddParameter(IdentifierPath name, DbType dataType, int size, bool isNullable, bool isUnique, string caption, string label, string defaultValue)
    {
        // The collection and the new parameter are each wrapped in an update block ended in
        // finally. Precision, scale, output and native type keep their defaults. The name path is
        // copied, so the caller still owns it. If a setter throws, the new parameter stays in the
        // collection.
        BeginUpdate();
        ProcedureParameter parameter;
        try
        {
            parameter = AddParameter();
            parameter.BeginUpdate();
            try
            {
                parameter.Name = name;
                parameter.DataType = dataType;
                parameter.Size = size;
                parameter.IsNullable = isNullable;
                parameter.IsUnique = isUnique;
                parameter.Caption = caption;
                parameter.Label = label;
                parameter.DefaultValue = defaultValue;
            }
            finally
            {
                parameter.EndUpdate();
            }
        }
        finally
        {
            EndUpdate();
        }

        return parameter;
    }

    public ProcedureParameter AddWithName(IdentifierPath path)
    {
        // These arguments equal the constructor defaults, so only the name differs from a fresh
        // parameter.
        return AddParameter(path, DbType.Object, 0, true, false, "", "", "");
    }

    public ProcedureParameter AddByLookup(string name)
    {
        // The name is resolved by lookup, and an unresolved name throws before any item is added.
        var aliasItem = Context.FindAggregateWithPrefix(name);
        if (aliasItem != null)
        {
            return AddWithName(aliasItem);
        }

        throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.GetString(23460), SqlHelpers.InvalidNameArgument));
    }

    /// <summary>
    /// Name, type and size columns are read unchecked, so a table lacking one throws
    /// ArgumentException, and a null size cell makes Convert.ToInt32 throw. Precision, nullable,
    /// unique and output are read only when their column exists and is not null. Scale is not read.
    /// Unlike Assign(DataRow), no flag column makes it skip the row.
    /// </summary>
    public ProcedureParameter AddFromRow(DataRow row)
    {
        var name = new IdentifierPath(Context);
        var aliasText = Convert.ToString(row[StringTable.GetString(20450)]);
        var isCaseFolded = Context.DatabaseSource.IsIdentCaseFolded();
        name.AddNamedFirst(aliasText, isCaseFolded);
        BeginUpdate();
        ProcedureParameter parameter;
        try
        {
            parameter = AddParameter();
            parameter.BeginUpdate();
            try
            {
                parameter.Name = name;
                name.ReleaseItems();
                parameter.DataType = SqlHelpers.ClrToDbType(Type.GetType(Convert.ToString(row[StringTable.GetString(20471)]), false, false));
                parameter.Size = Convert.ToInt32(row[StringTable.GetString(20478)]);
                if (row.Table.Columns.IndexOf(StringTable.GetString(20419)) != -1 && row[StringTable.GetString(20419)] != DBNull.Value)
                {
                    parameter.Precision = Convert.ToInt32(row[StringTable.GetString(20419)]);
                }

                if (row.Table.Columns.IndexOf(StringTable.GetString(20257)) != -1 && row[StringTable.GetString(20257)] != DBNull.Value)
                {
                    parameter.IsNullable = Convert.ToInt32(row[StringTable.GetString(20257)]) > 0;
                }

                if (row.Table.Columns.IndexOf(StringTable.GetString(20277)) != -1 && row[StringTable.GetString(20277)] != DBNull.Value)
                {
                    parameter.IsUnique = Convert.ToInt32(row[StringTable.GetString(20277)]) > 0;
                }

                if (row.Table.Columns.IndexOf(StringTable.GetString(20286)) != -1)
                {
                    if (row[StringTable.GetString(20286)] != DBNull.Value)
                    {
                        parameter.IsOutput = Convert.ToBoolean(row[StringTable.GetString(20286)]);
                    }
                }
            }
            finally
            {
                parameter.EndUpdate();
            }
        }
        finally
        {
            EndUpdate();
        }

        return parameter;
    }

    public ProcedureParameter AddFromItem(TextNodeBase node)
    {
        // A QuotableIdentifier is taken verbatim as a one-part name; any other node is resolved by
        // its text and can throw BuildException.
        if (node is QuotableIdentifier)
        {
            var name = new IdentifierPath(Context);
            name.AddNamed(node.CloneText(Context));
            var result = AddWithName(name);
            name.ReleaseItems();
            return result;
        }

        return AddByLookup(node.Text);
    }

    /// <summary>
    /// Tries the database's matching rules first, then a case-insensitive text match. For example,
    /// "abc" with no rules match still finds a parameter whose name is the single part "ABC", but
    /// never a name with two parts. Gives the lowest matching index, or -1.
    /// </summary>
    internal int FindIndexByName(string name)
    {
        var defaultMatchingRules = Context.DatabaseSource;
        if (defaultMatchingRules != null)
        {
            // The lookup result is released in finally even when a match returns early. A name it
            // cannot resolve is null, and falls through to the fallback.
            var alias = Context.FindAggregateWithPrefix(name);
            try
            {
                for (var i = 0; i < Count; i++)
                {
                    var parameter = this[i];
                    if (Context.IsSameObjectName(alias, parameter.Name))
                    {
                        return i;
                    }
                }
            }
            finally
            {
                alias?.ReleaseItems();
            }
        }

        // ToUpper uses the current culture, on both sides of the comparison.
        var text = name.ToUpper();
        for (var j = 0; j < Count; j++)
        {
            var candidate = this[j];
            if (candidate.Name[0] != null && candidate.Name.Count == 1 && string.Compare(text, candidate.Name[0].Text.ToUpper()) == 0)
            {
                return j;
            }
        }

        return -1;
    }

    /// <summary>
    /// Uses only Context.IsSameObjectName, with no text fallback; gives the first match or -1.
    /// </summary>
    internal int IndexOfName(IdentifierPath path)
    {
        for (var i = 0; i < Count; i++)
        {
            var parameter = this[i];
            if (Context.IsSameObjectName(parameter.Name, path))
            {
                return i;
            }
        }

        return -1;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        // Enumerates the base Items list directly, and is reachable only through IEnumerable
        // because the implementation is explicit.
        return Items.GetEnumerator();
    }
}
