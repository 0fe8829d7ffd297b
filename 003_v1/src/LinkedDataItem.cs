/// <summary>
/// Represents a named item in an ItemCollection. Its parts are a name, an optional alias, a value
/// link and a database link, and from them it derives two composite paths, PrimaryLink and
/// SecondaryLink. Every change to one of those four parts runs through UpdateLinks, which rebuilds
/// both derived paths, reindexes the item in its parent collection and marks that collection dirty;
/// the public setters then call RequestUpdate. Caption, format, tooltip, two flags, a field list,
/// relations and an optional expression with its looked-up plan are written by SaveToXMLNode and
/// read back by LoadFromXMLNode. Fields are filled lazily, either from the plan or from the
/// database through the subclass's LoadFieldsInternal, and only while the list is unmodified.
/// Dispose detaches the item from its hash buckets and releases the parts it owns.
/// </summary>
internal abstract class LinkedDataItem : XmlSerializable
{
	#region Class Properties
	
	/// <summary>
	/// Set only by the constructor, which casts a non-null owner to ItemCollection. SaveToXMLNode,
	/// LoadFields and CreateLinkSet dereference it without a null check, so those need an owner.
	/// </summary>
	private ItemCollection parent;
	public ItemCollection ParentCollection
	{
		get
		{
			return parent;
		}
	}

	/// <summary>
	/// Hash buckets that hold this item. Dispose calls RemoveItem on each one that is non-null,
	/// before it releases the item's parts.
	/// </summary>
	public HashBucket primaryOwner = null;
	
	public HashBucket secondaryOwner = null;
	
	private IdentifierPath dbLink; 
	internal IdentifierPath DBLink
	{
		get
		{
			return dbLink;
		}
		set
		{
			SetDBLink(value);
		}
	}

	private IdentifierPath valueLink; 
	internal IdentifierPath ValueLink
	{
		get
		{
			return valueLink; 
		}
		set
		{
			SetValueLink(value);
		}
	}

	// Object Alias
	private QuotableIdentifier alias; 
	public QuotableIdentifier Alias
	{
		get
		{
			return alias; 
		}
		set
		{
			SetAlias(value);
		}
	}

	// Object Name
	private QuotableIdentifier name; 
	public QuotableIdentifier Name
	{
		get
		{
			return name; 
		}
		set
		{
			SetName(value);
		}
	}

	// Full object name
	private IdentifierPath primaryLink; 
	/// <summary>
	/// Rebuilt by UpdateLinks as the name followed by the alias, when an alias exists. It has no
	/// setter and changes only through its parts.
	/// </summary>
	internal IdentifierPath PrimaryLink
	{
		get
		{
			return primaryLink;	
		}
	}

	// Merged full object name
	private IdentifierPath secondaryLink; 
	/// <summary>
	/// Rebuilt by UpdateLinks as name, alias (if any), then the value link's items. It also carries
	/// a clone of the database link whenever that link is non-empty.
	/// </summary>
	internal IdentifierPath SecondaryLink
	{
		get
		{
			return secondaryLink;	
		}		
	}

	/// <summary>
	/// Holds the expression text. SetExpression looks up a plan for it, and clearing the expression
	/// stores string.Empty.
	/// </summary>
	private string expression;

	/// <summary>
	/// Owned by this item: it is released whenever it is replaced or cleared, in SetExpression and
	/// Assign, and in Dispose.
	/// </summary>
	private ColumnContainer plan;
		
	/// <summary>
	/// The getter renders the database link through Context.NameFilter. The setter resolves the
	/// text to a path and throws if the text names nothing known.
	/// </summary>
	internal string LinkText
	{
		get
		{
			return GetLinkText();
		}
		set
		{
			SetLinkText(value);
		}
	}

	internal string ValueLinkText
	{
		get
		{
			return GetValueLinkText();
		}
		set
		{
			SetValueLinkText(value);
		}
	}

	internal string AliasText
	{
		get
		{
			return GetAliasText();
		}
		set
		{
			SetAliasText(value);
		}
	}

	internal string NameText
	{
		get
		{
			return GetNameText();
		}
		set
		{
			SetNameText(value);
		}
	}

	internal string PrimaryLinkText
	{
		get
		{
			return GetPrimaryLinkText();
		}
	}

	internal string SecondaryLinkText
	{
		get
		{
			return GetSecondaryLinkText();
		}
	}

	internal string ValueLinkSql
	{
		get
		{
			return GetValueLinkSql();
		}
	}
	
	internal string AliasSql
	{
		get
		{
			return GetAliasSql();
		}
	}

	internal string NameSql
	{
		get
		{
			return GetNameSql();
		}
	}
	
	internal string PrimaryLinkSql
	{
		get
		{
			return GetPrimaryLinkSql();
		}
	}

	internal string SecondaryLinkSql
	{
		get
		{
			return GetSecondaryLinkSql();
		}
	}

	/// <summary>
	/// Created in the constructor. Reads of Fields go through the virtual GetFields, so a subclass
	/// can return a different collection than this one.
	/// </summary>
	private ProcedureParameterCollection fields = null; 
	
	private ValueMappingCollection relations = null;
	
	private bool isRequired;
	internal bool IsRequired
	{
		get
		{
			return isRequired;
		}
		set
		{
			isRequired = value;
		}
	}

	private bool isDefault;
	internal bool IsDefault
	{
		get
		{
			return isDefault;
		}
		set
		{
			isDefault = value;
		}
	}
	
	/// <summary>
	/// Caption, tooltip and format default to empty. SaveToXMLNode writes each of them only when it
	/// is non-empty.
	/// </summary>
	private string caption = "";
	
	private string tooltip = "";
	
	private string format = "";

	internal string Caption
	{
		get
		{
			return caption;
		}
		set
		{
			SetCaption(value);
		}
	}

	internal string Format
	{
		get
		{
			return format;
		}
		set
		{
			format = value;
		}
	}

	internal string Tooltip
	{
		get
		{
			return tooltip;
		}
		set
		{
			tooltip = value;
		}
	}

	public ProcedureParameterCollection Fields
	{
		get
		{
			return GetFields();
		}
		set
		{
			SetFields(value);
		}
	}

	public ValueMappingCollection Relations
	{
		get
		{
			return GetRelations();
		}
		set
		{
			SetRelations(value);
		}
	}

	internal string Expression
	{
		get
		{
			return expression;
		}
		set
		{
			SetExpression(value);
		}
	}

	internal ColumnContainer Plan
	{
		get
		{
			return plan;
		}
	}

	/// <summary>
	/// Reads the field list from the database. LoadFields calls it only when no plan exists, a
	/// DatabaseSource and a ConnectionSource are both set, and the parent is unlocked or the load
	/// is forced.
	/// </summary>
	protected abstract void LoadFieldsInternal();

	#endregion

	#region Class Constructors and Disposer

	/// <summary>
	/// All identifier parts and both collections are created against Context, so none of them is
	/// null until Dispose. isDefault starts true.
	/// </summary>
	public LinkedDataItem(XmlSerializable owner, MetadataCache cache) : base(owner, cache)
	{
		if (owner != null)
		{
			parent = (ItemCollection)owner;
		}
		isDefault = true;
		dbLink = new IdentifierPath(Context);
		valueLink = new IdentifierPath(Context);
		alias = new QuotableIdentifier(Context);
		name = new QuotableIdentifier(Context);
		primaryLink = new IdentifierPath(Context);
		secondaryLink = new IdentifierPath(Context);
		
		fields = new ProcedureParameterCollection(this, Context);
		relations = new ValueMappingCollection(this, Context);
	}

	/// <summary>
	/// Detaches from the buckets first, then releases each part and sets it to null. After this,
	/// the setters and UpdateLinks would dereference null parts, so they must not be called.
	/// </summary>
	public override void Dispose()
	{
		
		if (primaryOwner != null)
		{
			primaryOwner.RemoveItem(this);
		}
		
		if (secondaryOwner != null)
		{
			secondaryOwner.RemoveItem(this);
		}
		
		if (plan != null)
		{
			plan.Release();
			plan = null;
		}
		
		if (dbLink != null)
		{
			dbLink.ReleaseItems();
			dbLink = null;
		}
		
		if (valueLink != null)
		{
			valueLink.ReleaseItems();
			valueLink = null;
		}
		
		if (alias != null)
		{
			alias.ClearText();
			alias = null;
		}
		
		if (name != null)
		{
			name.ClearText();
			name = null;
		}
		
		if (primaryLink != null)
		{
			primaryLink.ReleaseItems();
			primaryLink = null;
		}
		
		if (secondaryLink != null)
		{
			secondaryLink.ReleaseItems();
			secondaryLink = null;
		}
		
		if (fields != null)
		{
			fields.Dispose();
			fields = null;
		}
		
		if (relations != null)
		{
			relations.Dispose();
			relations = null;
		}
		
		base.Dispose();
	}

	#endregion

	#region Methods for Class Property

	/// <summary>
	/// Copies the new path into the held instance with Assign instead of replacing it. A null path
	/// clears the link.
	/// </summary>
	private void SetDBLink(IdentifierPath path)
	{
		if (path != null)
		{
			dbLink.Assign(path);
		}
		else
		{
			dbLink.ClearChildren();
		}
		UpdateLinks();
		RequestUpdate();
	}

	private void SetValueLink(IdentifierPath path)
	{
		if (path != null)
		{
			valueLink.Assign(path);
		}
		else
		{
			valueLink.ClearChildren();
		}
		UpdateLinks();
		RequestUpdate();
	}

	private void SetAlias(QuotableIdentifier value)
	{
		if (value != null)
		{
			alias.Assign(value);
		}
		else
		{
			alias.Reset();
		}
		UpdateLinks();
		RequestUpdate();
	}
	
	private void SetName(QuotableIdentifier value)
	{
		if (value != null)
		{
			name.Assign(value);
		}
		else
		{
			name.Reset();
		}
		UpdateLinks();
		RequestUpdate();
	}

	/// <summary>
	/// Only a real change does anything: it reindexes the item by name in the parent's itemIndex,
	/// marks the parent dirty and requests an update. An equal value is a no-op.
	/// </summary>
	private void SetCaption(string value)
	{
		if (caption != value)
		{
			caption = value;
			if (ParentCollection != null)
			{
				ParentCollection.itemIndex.ReindexName(this);
			}
			if (ParentCollection != null)
			{
				ParentCollection.MarkDirty();
			}
			RequestUpdate();
		}
	}

	/// <summary>
	/// Copies the contents of value into the private collection rather than swapping instances.
	/// Passing the current Fields instance does nothing.
	/// </summary>
	protected virtual void SetFields(ProcedureParameterCollection value)
	{
		if (Fields != value)
		{
			fields.Assign(value);
		}
	}

	/// <summary>
	/// Example: name "Orders", alias "o" and value link [s] give primaryLink [Orders, o] and
	/// secondaryLink [Orders, o, s], because each InsertNamed at 0 pushes the earlier items right.
	/// It does not request an update; its callers do that.
	/// </summary>
	private void UpdateLinks()
	{
		// Full object name
		IdentifierPath fullObjectName = primaryLink;
		fullObjectName.ClearChildren();
		if (alias.IsEmpty())
		{
			fullObjectName.InsertNamed(0, name.Bind(Context));
		}
		else
		{
			fullObjectName.InsertNamed(0, alias.Bind(Context));
			fullObjectName.InsertNamed(0, name.Bind(Context));
		}

		// Merged full object name
		secondaryLink.ClearChildren();
		secondaryLink.Assign(valueLink);
		if (!alias.IsEmpty())
		{
			secondaryLink.InsertNamed(0, alias.Bind(Context));
		}
		secondaryLink.InsertNamed(0, name.Bind(Context));

		// The database link is copied onto the merged path only when it has items; with an empty
		// one the merged path keeps the value link's, which Assign copied above.
		if (DBLink.Count > 0)
		{
			// Releases the merged path's old database link before replacing it with a clone in
			// this Context.
			if (secondaryLink.DBLink != null)
			{
				secondaryLink.DBLink.ReleaseItems();
			}
			secondaryLink.DBLink = DBLink.CloneFor(Context);
		}
		if (ParentCollection != null)
		{
			ParentCollection.itemIndex.Reindex(this);
		}
		if (ParentCollection != null)
		{
			ParentCollection.MarkDirty();
		}
	}

	protected virtual void SetRelations(ValueMappingCollection value)
	{
		if (relations != value)
		{
			relations.Assign(value);
		}
	}

	private string GetLinkText()
	{
		return DBLink.RenderResult(Context.NameFilter);
	}
	
	private string GetValueLinkText()
	{
		return ValueLink.SqlName;
	}
	
	private string GetSecondaryLinkText()
	{
		return SecondaryLink.SqlName;
	}
	
	private string GetNameText()
	{
		return Name.RenderResult(Context.NameFilter);
	}
	
	private string GetAliasText()
	{
		return Alias.RenderResult(Context.NameFilter);
	}

	/// <summary>
	/// Matching the current rendered text is a no-op. Unknown text throws BuildException before any
	/// state changes. The looked-up path is released after the copy, even if Assign throws, and
	/// null or empty text clears the link.
	/// </summary>
	private void SetLinkText(string value)
	{
		if (value != LinkText)
		{
			if (!string.IsNullOrEmpty(value))
			{
				IdentifierPath linkIdentifier = Context.FindAggregateWithPrefix(value);
				if (linkIdentifier != null)
				{
					try
					{
						dbLink.Assign(linkIdentifier);
					}
					finally
					{
						linkIdentifier.ReleaseItems();
					}
				}
				else
				{
					throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(23460), SqlHelpers.UnknownNameText));
				}
			}
			else
			{
				dbLink.ClearChildren();
			}
			UpdateLinks();
			RequestUpdate();
		}
	}

	/// <summary>
	/// Compares against ValueLinkText, which is the link's SqlName, not a rendering through
	/// NameFilter as in SetLinkText.
	/// </summary>
	private void SetValueLinkText(string value)
	{
		if (value != ValueLinkText)
		{
			if (!string.IsNullOrEmpty(value))
			{
				IdentifierPath schemaName = Context.FindAggregateWithPrefix(value);
				if (schemaName != null)
				{
					valueLink.Assign(schemaName);
					schemaName.ReleaseItems();
				}
				else
				{
					throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(23460), SqlHelpers.UnknownNameText));
				}
			}
			else
			{
				valueLink.ClearChildren();
			}
			UpdateLinks();
			RequestUpdate();
		}
	}

	/// <summary>
	/// Has no equality check, so every call rebuilds the links and requests an update.
	/// </summary>
	private void SetNameText(string value)
	{
		name.LoadByName(value);
		UpdateLinks();
		RequestUpdate();
	}

	private void SetAliasText(string value)
	{
		alias.LoadByName(value);
		UpdateLinks();
		RequestUpdate();
	}

	private string GetValueLinkSql()
	{
		return ValueLink.SqlSchema;
	}

	private string GetSecondaryLinkSql()
	{
		return SecondaryLink.SqlSchema;
	}
	
	/// <summary>
	/// Returns the raw Text, unlike GetNameText, which renders through Context.NameFilter.
	/// </summary>
	private string GetNameSql()
	{
		return Name.Text;
	}

	private string GetAliasSql()
	{
		return Alias.Text;
	}
	
	private string GetPrimaryLinkText()
	{
		return PrimaryLink.SqlName;
	}
	
	private string GetPrimaryLinkSql()
	{
		return PrimaryLink.SqlSchema;
	}

	#endregion

	#region XML Serialization

	protected virtual string GetFieldsSQL()
	{
		return "";
	}
	
	internal virtual string GetXMLItemName()
	{
		return StringTable.cup(19941);
	}

	/// <summary>
	/// Name, IsRequired and IsDefault are always written; the other values only when non-empty. The
	/// expression is saved only while a plan exists, so an expression whose lookup found no plan is
	/// not written.
	/// </summary>
	internal override System.Xml.XmlElement SaveToXMLNode(System.Xml.XmlDocument document, string value)
	{
		System.Xml.XmlElement resultNode = base.SaveToXMLNode(document, value);
		
		if (DBLink.Count > 0)
		{
			resultNode.AppendChild(DBLink.CreateXmlElement(document, SqlHelpers.XmlDBLinkTag, SqlHelpers.XmlPathItemTag));
		}
		
		if (ValueLink.Count > 0)
		{
			resultNode.AppendChild(ValueLink.CreateXmlElement(document, SqlHelpers.XmlValueLinkTag, SqlHelpers.XmlPathItemTag));
		}
		
		if (!Alias.IsEmpty())
		{
			resultNode.AppendChild(Alias.ToXmlElement(document, SqlHelpers.XmlAliasTag));
		}

		resultNode.AppendChild(Name.ToXmlElement(document, SqlHelpers.XmlItemNameTag));

		if (!string.IsNullOrEmpty(Caption))
		{
			resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlCaptionTag, Caption));
		}

		if (HasPlan())
		{
			resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlItemExpressionTag, Expression));
		}

		resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlIsRequiredTag, IsRequired));
		resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlIsDefaultTag, IsDefault));

		if (!string.IsNullOrEmpty(Format))
		{
			resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlFormatTag, Format));
		}

		if (!string.IsNullOrEmpty(Tooltip))
		{
			resultNode.AppendChild(SqlHelpers.CreateXmlValueElement(document, SqlHelpers.XmlTooltipTag, Tooltip));
		}

		// Saving can trigger a field load from metadata when the list is unmodified and ParentCollection is
		// unlocked; this needs ParentCollection to be set, and the load may throw without a database or
		// connection source.
		if (!Fields.Modified && !ParentCollection.IsLocked)
		{
			ReloadAllFields();
		}

		// Only a modified field list is saved. LoadFromXMLNode restores Modified from whether the
		// loaded list has items.
		if (Fields.Modified)
		{
			resultNode.AppendChild(Fields.SaveToXMLNode(document, SqlHelpers.XmlFieldsTag));
		}

		if (Relations.Count > 0)
		{
			resultNode.AppendChild(Relations.SaveToXMLNode(document, SqlHelpers.XmlRelationsTag));
		}
		
		return resultNode;
	}
	
	/// <summary>
	/// Name, alias and both links are read straight into the held parts, bypassing their setters,
	/// and any missing element leaves the current value. Caption and Expression go through their
	/// setters, so they reindex the item and look up a plan. The flags, format and tooltip are
	/// assigned directly.
	/// </summary>
	internal virtual void LoadFromXMLNode(System.Xml.XmlElement node)
	{
		System.Xml.XmlElement xmlNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlDBLinkTag, node);
		if (xmlNode != null)
		{
			DBLink.LoadFromXml(xmlNode, SqlHelpers.XmlPathItemTag);
		}

		xmlNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlValueLinkTag, node);
		if (xmlNode != null)
		{
			ValueLink.LoadFromXml(xmlNode, SqlHelpers.XmlPathItemTag);
		}

		xmlNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlAliasTag, node);
		if (xmlNode != null)
		{
			Alias.ReadXml(xmlNode);
		}

		// Object node
		xmlNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlItemNameTag, node);
		if (xmlNode != null)
		{
			Name.ReadXml(xmlNode);
		}
		
		// Runs after all four parts are read, so the derived paths are rebuilt once from the
		// complete set.
		UpdateLinks();
		
		System.Object presetObject;
		presetObject = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlCaptionTag);
		if (presetObject != null)
		{
			Caption = presetObject.ToString();
		}

		presetObject = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlItemExpressionTag);
		if (presetObject != null)
		{
			Expression = presetObject.ToString();
		}

		presetObject = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlIsRequiredTag);
		if (presetObject != null)
		{
			// A flag is true only when its text equals one string-table entry; any other text
			// makes it false.
			isRequired = presetObject.ToString() == StringTable.cup(23070);
		}

		presetObject = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlIsDefaultTag);
		if (presetObject != null)
		{
			isDefault = presetObject.ToString() == StringTable.cup(23070);
		}

		presetObject = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlFormatTag);
		if (presetObject != null)
		{
			format = (string) presetObject;
		}

		presetObject = SqlHelpers.GetXmlElementText(node, SqlHelpers.XmlTooltipTag);
		if (presetObject != null)
		{
			tooltip = (string) presetObject;
		}
		
		xmlNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlFieldsTag, node);
		if (xmlNode != null)
		{
			Fields.LoadFromXml(xmlNode);
			// An empty saved list leaves Modified false, so the fields can still be loaded from
			// metadata later.
			Fields.Modified = Fields.Count > 0;
		}
		else
		{
			Fields.ClearItems();
		}

		xmlNode = SqlHelpers.FindXmlElement(SqlHelpers.XmlRelationsTag, node);
		if (xmlNode != null)
		{
			Relations.LoadFromXml(xmlNode);
		}
	}

	#endregion

	#region Virtual Class Methods
	
	/// <summary>
	/// The whole copy sits between BeginUpdate and EndUpdate. A source that is not a LinkedDataItem
	/// gets only base.Assign. The four parts are copied and the links rebuilt before the rest, and
	/// the source's plan is cloned into this Context after the old plan is released.
	/// </summary>
	internal override void Assign(System.Object source)
	{
		BeginUpdate();
		try 
		{
			base.Assign(source);
			
			if (source is LinkedDataItem)
			{
				dbLink.Assign(((LinkedDataItem)source).DBLink);
				valueLink.Assign(((LinkedDataItem)source).ValueLink);
				alias.Assign(((LinkedDataItem)source).Alias);
				name.Assign(((LinkedDataItem)source).Name);

				UpdateLinks();
				
				expression = ((LinkedDataItem)source).Expression;

				if (plan != null)
				{
					plan.Release();
				}

				if (((LinkedDataItem)source).HasPlan())
				{
					plan = ((LinkedDataItem)source).Plan.CloneTyped(Context);
				}
				else
				{
					plan = null;
				}
				
				IsRequired = ((LinkedDataItem)source).IsRequired;
				IsDefault = ((LinkedDataItem)source).IsDefault;
				// Goes through SetCaption, so a changed caption also reindexes the item in its
				// parent.
				Caption = ((LinkedDataItem)source).Caption;
				Format = ((LinkedDataItem)source).Format;
				Tooltip = ((LinkedDataItem)source).Tooltip;
				Fields.Assign(((LinkedDataItem)source).Fields);
				Relations.Assign(((LinkedDataItem)source).Relations);

				RequestUpdate();
			}
		}
		finally
		{
			EndUpdate();
		}
	}
	
	#endregion
	
	#region Field Loading

	/// <summary>
	/// Forces a load even when the parent is locked. ReloadFieldsIfNeeded does not force, and
	/// ReloadFields passes the choice through.
	/// </summary>
	internal void ReloadAllFields() 
	{
		LoadFields(true);
	}
	
	internal void ReloadFields(bool force)
	{
		LoadFields(force);
	}

	/// <summary>
	/// Builds a temporary path with formatter.WrapMode as the tier, renders it, and disposes it
	/// when the using block ends.
	/// </summary>
	internal string GetLinkExpression(bool includeLinks, bool includeAlias, bool includeName, TextFormatter formatter)
	{
		using (IdentifierPath fromClause = CreateLinkSet(includeLinks, includeAlias, includeName, formatter.WrapMode))
		{
			return fromClause.RenderResult(formatter);
		}
	}

	/// <summary>
	/// includeLinks adds the value link and the database link, includeAlias the alias and
	/// includeName the name; items are prepended, so the name comes first in the result.
	/// </summary>
	internal IdentifierPath CreateLinkSet(bool includeLinks, bool includeAlias, bool includeName, Tier tier)
	{
		IdentifierPath result = new IdentifierPath(Context);
		
		// Starts true, so a value link that is empty or not requested counts as omitted for the
		// alias rule below.
		bool valueLinkOmitted = true;
		
		if (includeLinks)
		{
			if (SqlHelpers.IsEmptyChain(ValueLink) != true)
			{
				if (DBLink.Count == 0)
				{
					// With no database link and a Primary or Secondary tier, the value link is
					// left out when it names the same object as ParentCollection.Filter. Any other
					// tier, or a present database link, keeps it.
					if (tier == Tier.Primary || tier == Tier.Secondary)
					{
						valueLinkOmitted = Context.IsSameObjectName(ValueLink, ParentCollection.Filter);
					}
					else
					{
						valueLinkOmitted = false;
					}
				}
				else
				{
					valueLinkOmitted = false;
				}
				
				if (!valueLinkOmitted && !SqlHelpers.IsEmptyChain(ValueLink))
				{
					result.PrependAll(ValueLink);
				}
			}
		}

		if (includeAlias)
		{
			if (!Alias.IsEmpty())
			{
				bool generateObjectAlias;
				
				// The alias is dropped only when all four conditions hold. Example: empty DB link,
				// Primary tier, value link omitted and alias "o" listed in SortOrder gives just
				// [name].
				if (DBLink.Count == 0 && tier == Tier.Primary && valueLinkOmitted && ParentCollection.SortOrder.ContainsName(Alias))
				{
					generateObjectAlias = false;
				}
				else
				{
					generateObjectAlias = true;
				}

				if (generateObjectAlias)
				{
					result.PrependItem(Alias.Bind(Context));
				}
			}
		}
		
		if (includeName)
		{
			result.PrependItem(Name.Bind(Context));
		}

		if (includeLinks)
		{
			// The database link is attached as a clone in the result's context. The caller owns
			// the result and must release it, as GetLinkExpression does.
			if (DBLink.Count > 0)
			{
				result.DBLink = DBLink.CloneFor(result.Context);
			}
		}
		
		return result;		
	}
	
	#endregion
	
	#region Inherited Class Methods and Properties
	
	protected virtual ProcedureParameterCollection GetFields()
	{
		return fields;
	}

	protected virtual ValueMappingCollection GetRelations()
	{
		return relations;
	}
	
	/// <summary>
	/// Compares the name, alias and value link through Context. The database link is not compared.
	/// </summary>
	internal bool MatchesLinks(QuotableIdentifier itemName, QuotableIdentifier itemAlias, IdentifierPath path)
	{
		if (Context.AreNamesEqual(itemName, Name) && Context.AreNamesEqual(itemAlias, Alias) && Context.IsSameObjectName(path, ValueLink))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Compares path against the merged SecondaryLink, which includes the name, alias and value
	/// link.
	/// </summary>
	internal bool MatchesPrimaryLink(IdentifierPath path)
	{
		return Context.IsSameObjectName(path, SecondaryLink);
	}

	internal virtual string GetQueryToLoadFields(string fieldName)
	{
		return Context.DatabaseSource.GetQueryToLoadFieldsForObject(fieldName, SecondaryLink.SqlDatabase);
	}
	
	/// <summary>
	/// The plan is looked up before any state changes, so a throwing lookup leaves everything as it
	/// was. A null result keeps the expression text but leaves no plan, and HasPlan then returns
	/// false.
	/// </summary>
	private void SetExpression(string value)
	{
		if (value != Expression)
		{
			if (!string.IsNullOrEmpty(value))
			{
				ColumnContainer newPlan = Context.FindConstraint(value);

				expression = value;

				if (plan != null)
				{
					plan.Release();
					plan = null;
				}

				plan = newPlan;
			}
			else
			{
				expression = string.Empty;
				if (plan != null)
				{
					plan.Release();
					plan = null;
				}
			}
		}
	}

	internal bool HasPlan()
	{
		return Plan != null;
	}
	
	#endregion
	
	#region Utility Methods

	/// <summary>
	/// Returns the SqlName of the merged SecondaryLink.
	/// </summary>
	public override string ToString()
	{
		return SecondaryLinkText;
	}
	
	/// <summary>
	/// Fills Fields only while Fields.Modified is false, so a user-edited field list is never
	/// overwritten. A plan takes priority over metadata; metadata is read only when the collection
	/// is unlocked or force is set.
	/// </summary>
	private void LoadFields(bool force)
	{
		if (!Fields.Modified)
		{
			BeginUpdate();
			try 
			{
				ItemCollection queryBuilder = ParentCollection;
			
				LinkedDataItem subset = this;

				// The parent is notified before the load and through OnItemRemoved after it. An
				// exception skips the second call, because that call is not in the finally block.
				queryBuilder.OnItemUpdated(subset);
			
				if (HasPlan())
				{
					System.Collections.ArrayList sqlClauses = new System.Collections.ArrayList();
					System.Collections.ArrayList sqlFields = new System.Collections.ArrayList();
				
					Plan.PrepareAndFixupRecursive(sqlClauses, sqlFields);
				
					// Goes through SetFields, which copies the plan's fields into this item's own
					// collection.
					Fields = Plan.Fields;
				
					// Walks backward so that RemoveItemAt does not shift indices still to be
					// visited. Example: with three fields where only [1] is bound, j=2 is kept,
					// j=1 is removed, and j=0 is kept.
					for (int j = Fields.Count - 1; j >= 0; j--)
					{
						if (Fields[j].HasBinding())
						{
							Fields.RemoveItemAt(j);
						}
					}					
				}
				else if (!Fields.Modified)
				{
					// A missing DatabaseSource throws even when the parent is locked. A locked
					// parent without force skips the load silently, and a missing ConnectionSource
					// throws.
					if (Context.DatabaseSource != null)
					{
						if (!queryBuilder.IsLocked || force)
						{
							if (Context.ConnectionSource != null)
							{
								LoadFieldsInternal();
							}
							else
							{
								throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(20228), SqlHelpers.NoConnectionSourceText));
							}
						}
					}
					else
					{
						throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(24183), SqlHelpers.MissingProviderText));
					}
				}
				
				queryBuilder.OnItemRemoved(this);
			}
			finally
			{
				EndUpdate();
			}
		}
	}
	
	internal void ReloadFieldsIfNeeded()
	{
		LoadFields(false);
	}

	#endregion
}
