/*
 * Holds one parameter's definition: its name as an identifier path, data type, size, precision,
 * scale, three flags, display text and an optional expression binding. Values arrive by three
 * routes: Assign copies another parameter or reads a schema DataRow, LoadFromXMLNode restores what
 * SaveToXMLNode wrote, and the name and expression setters resolve text through Context. The
 * parameter owns its name path and its binding. It releases the old ones when they are replaced,
 * and both in Dispose.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Xml;

internal sealed class ProcedureParameter : XmlCollectionItem
{
    /// <summary>
    /// Created once in the constructor and then only filled by copying, so callers keep ownership
    /// of any path they pass in.
    /// </summary>
    private IdentifierPath _name;

    internal IdentifierPath Name
    {
        get
        {
            return _name;
        }

        set
        {
            SetName(value);
        }
    }

    private string _defaultValue;
    private string _expressionText;
    /// <summary>
    /// Result of resolving _expressionText through Context.FindIndex; released when replaced and on
    /// Dispose.
    /// </summary>
    private Expression _binding;
    private string _label;
    private string _caption;
    private string _nativeTypeName;
    private DbType _dataType;
    private int _size;
    private int _precision;
    private int _scale;
    private bool _isOutput;
    private bool _isNullable;
    private bool _isUnique;

    /// <summary>
    /// ParameterName comes from Name.SqlName and DisplayName from Name.SqlSchema, so both change
    /// whenever the name path does.
    /// </summary>
    internal string ParameterName
    {
        get
        {
            return GetParameterName();
        }

        set
        {
            SetParameterName(value);
        }
    }

    internal string DisplayName
    {
        get
        {
            return GetDisplayName();
        }
    }

    internal string DefaultValue
    {
        get
        {
            return _defaultValue;
        }

        set
        {
            _defaultValue = value;
        }
    }

    internal string Caption
    {
        get
        {
            return _caption;
        }

        set
        {
            _caption = value;
        }
    }

    internal string Label
    {
        get
        {
            return _label;
        }

        set
        {
            _label = value;
        }
    }

    [Description("Native server data type name")]
    internal string NativeTypeName
    {
        get
        {
            return _nativeTypeName;
        }

        set
        {
            _nativeTypeName = value;
        }
    }

    internal DbType DataType
    {
        get
        {
            return _dataType;
        }

        set
        {
            _dataType = value;
        }
    }

    internal int Size
    {
        get
        {
            return _size;
        }

        set
        {
            _size = value;
        }
    }

    internal int Precision
    {
        get
        {
            return _precision;
        }

        set
        {
            _precision = value;
        }
    }

    internal int Scale
    {
        get
        {
            return _scale;
        }

        set
        {
            _scale = value;
        }
    }

    internal bool IsOutput
    {
        get
        {
            return _isOutput;
        }

        set
        {
            _isOutput = value;
        }
    }

    internal bool IsNullable
    {
        get
        {
            return _isNullable;
        }

        set
        {
            _isNullable = value;
        }
    }

    internal bool IsUnique
    {
        get
        {
            return _isUnique;
        }

        set
        {
            _isUnique = value;
        }
    }

    /// <summary>
    /// Setting the text also resolves it into Binding; SetExpression keeps the text and the binding
    /// in step.
    /// </summary>
    internal string Expression
    {
        get
        {
            return _expressionText;
        }

        set
        {
            SetExpression(value);
        }
    }

    internal Expression Binding
    {
        get
        {
            return _binding;
        }
    }

    /// <summary>
    /// SaveToXMLNode omits size, output, nullable, unique and default value when they equal these
    /// values, and LoadFromXMLNode restores these values when those tags are absent.
    /// </summary>
    public ProcedureParameter(XmlSerializable owner, MetadataCache cache) : base(owner, cache)
    {
        _name = new IdentifierPath(Context);
        _dataType = DbType.Object;
        _size = 0;
        _isOutput = false;
        _isNullable = true;
        _isUnique = false;
        _caption = "";
        _label = "";
        _defaultValue = "";
        _expressionText = "";
    }

    /// <summary>
    /// Name is null afterwards, so the parameter must not be used after Dispose.
    /// </summary>
    public override void Dispose()
    {
        if (_binding != null)
        {
            _binding.Release();
            _binding = null;
        }

        if (_name != null)
        {
            _name.ReleaseItems();
            _name = null;
        }

        base.Dispose();
    }

    /// <summary>
    /// Copying into the existing path keeps _name owned here; assigning the parameter's own path to
    /// itself is skipped.
    /// </summary>
    private void SetName(IdentifierPath path)
    {
        if (!ReferenceEquals(_name, path))
        {
            _name.Assign(path);
        }
    }

    private string GetParameterName()
    {
        return Name.SqlName;
    }

    /// <summary>
    /// An unchanged name does nothing and requests no update. Non-empty text is resolved through
    /// Context.FindAggregateWithPrefix and copied in, and the looked-up path is then released. Text
    /// that cannot be resolved throws BuildException and leaves the name as it was. Empty or null
    /// text clears the name.
    /// </summary>
    private void SetParameterName(string value)
    {
        if (value != ParameterName)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var aliasItem = Context.FindAggregateWithPrefix(value);
                if (aliasItem != null)
                {
                    _name.Assign(aliasItem);
                    aliasItem.ReleaseItems();
                }
                else
                {
                    throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.GetString(23460), SqlHelpers.InvalidNameArgument));
                }
            }
            else
            {
                _name.ClearChildren();
            }

            RequestUpdate();
        }
    }

    /// <summary>
    /// Replaces the whole name with one part cloned from node into this Context, taking the node's
    /// text as is with no lookup; unlike SetParameterName it requests no update.
    /// </summary>
    internal void BindFrom(TextNodeBase node)
    {
        _name.ClearChildren();
        _name.PrependItem(node.CloneText(Context));
    }

    private string GetDisplayName()
    {
        return Name.SqlSchema;
    }

    /// <summary>
    /// Beyond what the base writes, only values that differ from the constructor defaults are
    /// saved, so a fresh parameter saves just its name and data type. The data type is always
    /// written and marked as stored by name. The expression is written only when it resolved to a
    /// binding.
    /// </summary>
    internal override XmlElement SaveToXMLNode(XmlDocument document, string name)
    {
        var xmlElement = base.SaveToXMLNode(document, name);
        xmlElement.AppendChild(Name.CreateXmlElement(document, SqlHelpers.NameTag, SqlHelpers.NamePartTag));
        if (HasBinding())
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.ExpressionTag, Expression));
        }

        if (!string.IsNullOrEmpty(NativeTypeName))
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.NativeTypeTag, NativeTypeName));
        }

        // AppendChild returns the node just appended, so the cast yields the data type element
        // that gets the format attribute.
        var dataTypeElement = xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.DataTypeTag, DataType)) as XmlElement;
        dataTypeElement.SetAttribute(SqlHelpers.FormatAttribute, SqlHelpers.FormatByName);
        if (Size != 0)
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.SizeTag, Size));
        }

        if (Precision != 0)
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.PrecisionTag, Precision));
        }

        if (Scale != 0)
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.ScaleTag, Scale));
        }

        if (IsOutput)
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.OutputTag, IsOutput));
        }

        if (!IsNullable)
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.NullableTag, IsNullable));
        }

        if (IsUnique)
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.UniqueTag, IsUnique));
        }

        if (!string.IsNullOrEmpty(DefaultValue))
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.DefaultValueTag, DefaultValue));
        }

        if (!string.IsNullOrEmpty(Caption))
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.CaptionTag, Caption));
        }

        if (!string.IsNullOrEmpty(Label))
        {
            xmlElement.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.LabelTag, Label));
        }

        return xmlElement;
    }

    /// <summary>
    /// Absent tags reset size, precision, scale, the three flags and the default value to their
    /// constructor values. They keep the current native type, caption, label, expression and data
    /// type.
    /// </summary>
    internal override void LoadFromXMLNode(XmlElement node)
    {
        base.LoadFromXMLNode(node);
        var xmlElement = SqlHelpers.FindXmlElement(SqlHelpers.NameTag, node);
        if (!ReferenceEquals(xmlElement, null))
        {
            Name.LoadFromXml(xmlElement, SqlHelpers.NamePartTag);
        }

        var expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.ExpressionTag);
        if (!string.IsNullOrEmpty(expression))
        {
            // Setting through Expression resolves the text again in this Context rather than
            // restoring a saved binding.
            Expression = expression;
        }

        xmlElement = SqlHelpers.FindXmlElement(SqlHelpers.DataTypeTag, node);
        if (!ReferenceEquals(xmlElement, null))
        {
            var attribute = xmlElement.GetAttribute(SqlHelpers.FormatAttribute);
            expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.DataTypeTag);
            // The format attribute picks how the text is read and is compared case-insensitively;
            // a missing or unknown attribute falls back to SqlHelpers.ParseDbType.
            if (!string.IsNullOrEmpty(attribute))
            {
                if (string.Compare(attribute, SqlHelpers.FormatByName, true) == 0)
                {
                    // Enum.Parse is case-sensitive here and throws for a name that DbType lacks.
                    _dataType = (DbType) Enum.Parse(typeof(DbType), expression);
                }
                else if (string.Compare(attribute, SqlHelpers.FormatByOrdinal, true) == 0)
                {
                    var index = int.Parse(expression);
                    // Only indexes from 1 up to the table length minus 1 are used; for a table of
                    // length 10, both 0 and 10 give DbType.Object.
                    if (index > 0 && index < SqlHelpers.DbTypeByOrdinal.Length)
                    {
                        _dataType = SqlHelpers.DbTypeByOrdinal[index];
                    }
                    else
                    {
                        _dataType = DbType.Object;
                    }
                }
                else if (string.Compare(attribute, SqlHelpers.FormatByProviderType, true) == 0)
                {
                    var xmlDataType = int.Parse(expression);
                    // A provider code missing from ProviderTypeMap gives DbType.Object rather than
                    // an error.
                    if (SqlHelpers.ProviderTypeMap.TryGetValue(xmlDataType, out var dataType))
                    {
                        _dataType = dataType;
                    }
                    else
                    {
                        _dataType = DbType.Object;
                    }
                }
                else
                {
                    _dataType = SqlHelpers.ParseDbType(expression);
                }
            }
            else
            {
                _dataType = SqlHelpers.ParseDbType(expression);
            }
        }

        expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.NativeTypeTag);
        if (!string.IsNullOrEmpty(expression))
        {
            _nativeTypeName = expression;
        }

        expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.SizeTag);
        // Size treats empty text as absent. The tags below are parsed whenever the text is not
        // null, so int.Parse throws on text that is not a number.
        if (!string.IsNullOrEmpty(expression))
        {
            _size = int.Parse(expression);
        }
        else
        {
            _size = 0;
        }

        expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.PrecisionTag);
        if (expression != null)
        {
            _precision = int.Parse(expression);
        }
        else
        {
            _precision = 0;
        }

        expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.ScaleTag);
        if (expression != null)
        {
            _scale = int.Parse(expression);
        }
        else
        {
            _scale = 0;
        }

        expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.OutputTag);
        if (expression != null)
        {
            // Flags are read as integers and any value above zero is true: "1" gives true, "0" or
            // "-1" gives false.
            _isOutput = int.Parse(expression) > 0;
        }
        else
        {
            _isOutput = false;
        }

        expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.NullableTag);
        if (expression != null)
        {
            _isNullable = int.Parse(expression) > 0;
        }
        else
        {
            _isNullable = true;
        }

        expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.UniqueTag);
        if (expression != null)
        {
            _isUnique = int.Parse(expression) > 0;
        }
        else
        {
            _isUnique = false;
        }

        expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.CaptionTag);
        if (expression != null)
        {
            _caption = expression;
        }

        expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.LabelTag);
        if (expression != null)
        {
            _label = expression;
        }

        expression = SqlHelpers.GetXmlElementText(node, SqlHelpers.DefaultValueTag);
        if (expression != null)
        {
            _defaultValue = expression;
        }
        else
        {
            _defaultValue = "";
        }
    }

    /// <summary>
    /// Runs inside BeginUpdate/EndUpdate, which is ended in finally even when a conversion throws.
    /// An UpdatableObject source returns after the base copy and never reaches the DataRow branch.
    /// Only a ProcedureParameter source also copies the parameter's own fields.
    /// </summary>
    internal override void Assign(object source)
    {
        BeginUpdate();
        try
        {
            if (source is UpdatableObject)
            {
                base.Assign(source);
                if (source is ProcedureParameter)
                {
                    _name.Assign(((ProcedureParameter) source).Name);
                    _nativeTypeName = ((ProcedureParameter) source).NativeTypeName;
                    _dataType = ((ProcedureParameter) source).DataType;
                    _size = ((ProcedureParameter) source).Size;
                    _precision = ((ProcedureParameter) source).Precision;
                    _scale = ((ProcedureParameter) source).Scale;
                    _isOutput = ((ProcedureParameter) source).IsOutput;
                    _isNullable = ((ProcedureParameter) source).IsNullable;
                    _isUnique = ((ProcedureParameter) source).IsUnique;
                    _caption = ((ProcedureParameter) source).Caption;
                    _label = ((ProcedureParameter) source).Label;
                    _defaultValue = ((ProcedureParameter) source).DefaultValue;
                    _expressionText = ((ProcedureParameter) source).Expression;
                    // The binding is cloned into this Context rather than shared, so each
                    // parameter releases only its own; the old one is released first.
                    if (_binding != null)
                    {
                        _binding.Release();
                        _binding = null;
                    }

                    if (((ProcedureParameter) source).HasBinding())
                    {
                        _binding = ((ProcedureParameter) source).Binding.CloneTyped(Context);
                    }
                    else
                    {
                        _binding = null;
                    }

                    RequestUpdate();
                }

                return;
            }

            // The DataRow string indexer throws ArgumentException for a column the table lacks, so
            // each catch here stands for an absent column. Errors from Convert are not caught and
            // propagate.
            if (source is DataRow dataRow)
            {
                var flag = false;
                try
                {
                    if (dataRow[StringTable.GetString(20379)] != DBNull.Value)
                    {
                        flag = Convert.ToBoolean(dataRow[StringTable.GetString(20379)]);
                    }
                }
                catch (ArgumentException)
                {
                }

                // When the flag column holds true, the row changes nothing. A missing column or
                // null cell leaves the flag false, and the row is read.
                if (!flag)
                {
                    // Each column is read in its own try block, so a column missing from the
                    // schema table, or a null cell, leaves only that field unchanged.
                    try
                    {
                        var value = Convert.ToString(dataRow[StringTable.GetString(20450)]);
                        var aliasItem = new IdentifierPath(Context);
                        aliasItem.AddNamedFirst(value, Context.DatabaseSource.IsIdentCaseFolded());
                        Name = aliasItem;
                        // Name copies the parts into the parameter's own path, so the temporary
                        // path is released after, and the parameter's path is kept.
                        aliasItem.ReleaseItems();
                    }
                    catch (ArgumentException)
                    {
                    }

                    try
                    {
                        // Type.GetType with throwOnError false gives null for an unknown type name
                        // instead of throwing.
                        DataType = SqlHelpers.ClrToDbType(Type.GetType(Convert.ToString(dataRow[StringTable.GetString(20471)]), false, false));
                    }
                    catch (ArgumentException)
                    {
                    }

                    try
                    {
                        if (dataRow[StringTable.GetString(20478)] != DBNull.Value)
                            Size = Convert.ToInt32(dataRow[StringTable.GetString(20478)]);
                    }
                    catch (ArgumentException)
                    {
                    }

                    try
                    {
                        if (dataRow[StringTable.GetString(20419)] != DBNull.Value)
                            Precision = Convert.ToInt32(dataRow[StringTable.GetString(20419)]);
                    }
                    catch (ArgumentException)
                    {
                    }

                    try
                    {
                        if (dataRow[StringTable.GetString(20434)] != DBNull.Value)
                            Scale = Convert.ToInt32(dataRow[StringTable.GetString(20434)]);
                    }
                    catch (ArgumentException)
                    {
                    }

                    try
                    {
                        // Nullable and unique are read as integers above zero, while output goes
                        // through Convert.ToBoolean.
                        if (dataRow[StringTable.GetString(20257)] != DBNull.Value)
                            IsNullable = Convert.ToInt32(dataRow[StringTable.GetString(20257)]) > 0;
                    }
                    catch (ArgumentException)
                    {
                    }

                    try
                    {
                        if (dataRow[StringTable.GetString(20277)] != DBNull.Value)
                            IsUnique = Convert.ToInt32(dataRow[StringTable.GetString(20277)]) > 0;
                    }
                    catch (ArgumentException)
                    {
                    }

                    try
                    {
                        if (dataRow[StringTable.GetString(20286)] != DBNull.Value)
                            IsOutput = Convert.ToBoolean(dataRow[StringTable.GetString(20286)]);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// Clears the name first, so a node without an alias leaves the parameter unnamed. A
    /// QuotableIdentifier alias is cloned as is; any other alias is resolved by its text and can
    /// throw BuildException.
    /// </summary>
    internal void Bind(AliasedNode node)
    {
        _name.ClearChildren();
        if (node.Alias != null)
        {
            if (node.Alias is QuotableIdentifier)
            {
                BindFrom(node.Alias);
                return;
            }

            SetParameterName(node.Alias.Text);
        }
    }

    /// <summary>
    /// Unchanged text does nothing, and no update is requested on any path. Empty text clears both
    /// the text and the binding.
    /// </summary>
    private void SetExpression(string value)
    {
        if (value != Expression)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // The lookup runs before the old binding is released. If it gives null, the text
                // stays set while HasBinding is false, and SaveToXMLNode then omits the
                // expression.
                var expression = Context.FindIndex(value);
                _expressionText = value;
                if (_binding != null)
                {
                    _binding.Release();
                }

                _binding = null;
                _binding = expression;
                return;
            }

            _expressionText = string.Empty;
            if (_binding != null)
            {
                _binding.Release();
            }

            _binding = null;
        }
    }

    internal bool HasBinding()
    {
        return Binding != null;
    }

    public override string ToString()
    {
        // Display of the parameter therefore follows its resolved SQL name.
        return ParameterName;
    }
}
