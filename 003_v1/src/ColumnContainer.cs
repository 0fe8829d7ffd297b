using System.Collections;

/// <summary>
/// A data source of a FROM clause whose columns a query can name: a table, a derived table or a
/// join. It has an optional alias, the metadata item it was resolved to, and its fields.
/// </summary>
internal class ColumnContainer : ExtendableNode
{
    internal ObjectAliasWriter Alias;
    internal LinkedDataItem MetadataItem;
    internal TypedNodeList ColumnNamesList;
    internal Expression JoinOn;
    private ProcedureParameterCollection fields;

    internal ColumnContainer(MetadataCache context) : base(context)
    {
    }

    internal ProcedureParameterCollection Fields
    {
        get
        {
            if (fields == null)
            {
                fields = new ProcedureParameterCollection(null, Context);
            }
            return fields;
        }
    }

    /// <summary>
    /// Fills Fields with the fields of the metadata item the source was resolved to; a source not
    /// resolved keeps the fields it has.
    /// </summary>
    internal void CalcFieldList(ArrayList sources, ArrayList targets, bool calcAllFields)
    {
        if (MetadataItem != null)
        {
            Fields.Assign(MetadataItem.Fields);
        }
    }

    /// <summary>The reference that names the source, where it has one.</summary>
    protected virtual DatasourceReference SourceName
    {
        get { return null; }
    }

    /// <summary>
    /// Writes what qualifies this source's columns: its alias, or else its name. Returns whether
    /// anything was written.
    /// </summary>
    internal bool BuildColumnPrefix(TextFormatter formatter, TransitionSettings settings)
    {
        if (Alias != null && Alias.Alias != null)
        {
            Alias.Alias.Render(formatter, settings);
            return true;
        }
        if (SourceName == null || SourceName.Count == 0)
        {
            return false;
        }
        SourceName.EmitQualifiedName(formatter, settings);
        return true;
    }

    /// <summary>Writes what follows a qualified column of this source; nothing by default.</summary>
    internal void BuildColumnSuffix(TextFormatter formatter, TransitionSettings settings)
    {
    }

    /// <summary>A copy of this source for another cache.</summary>
    internal ColumnContainer CloneTyped(MetadataCache context)
    {
        return (ColumnContainer)CloneForContext(context);
    }
}
