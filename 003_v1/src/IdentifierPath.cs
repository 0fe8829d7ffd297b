/*
 * Builds SQL text for qualified object names, aliases and CASE branches by walking node trees into
 * a TextFormatter. IdentifierPath keeps name parts in a list and writes them from the highest
 * index down to 0, with a string-table separator between them and then an optional database link.
 * DatasourceReference writes through its bound Datasource when one is set, and otherwise rebuilds
 * the name from metadata or from the database source's schema and database support.
 * IdentifierPathList is an ArrayList of paths that clones, finds, sorts and round-trips them
 * through XML, and it releases each path's items when they are cleared. Several writers detach
 * items from a copy and free them in nested finally blocks, so the order of detach, render and
 * release matters.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using ActiveDatabaseSoftware.ActiveQueryBuilder;

////////////////////////////////////////////////////////////////////////////
//SELECT-ALIAS
internal sealed class AsKeywordAliasWriter: AliasedNode
{
	////////////////////////////////////////////////////////////////////////
	//Properties
	internal bool IsAliased = false;

	////////////////////////////////////////////////////////////////////////
	//Constructor
	internal AsKeywordAliasWriter(MetadataCache cache) : base(cache)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	internal override void Assign(object source)
	{
		// Base state is copied first, and IsAliased is taken only from another
		// AsKeywordAliasWriter, so assigning from any other node leaves the flag as it was.
		base.Assign(source);
		if (source is AsKeywordAliasWriter)
			IsAliased = ((AsKeywordAliasWriter) source).IsAliased;
	}

	/// <summary>
	/// The keyword and a Start call come before the aliased content only when a database source
	/// exists, and the base call then writes the rest in every case.
	/// </summary>
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		if (Context.DatabaseSource != null)
		{
			// The keyword is written when the database source requires it, when LeftMargin is
			// Always, or when LeftMargin is Auto and IsAliased is set; for any other LeftMargin
			// value only the mandatory rule applies.
			if (Context.DatabaseSource.IsAsKeywordInExpressionAliasMandatory() || formatter.LeftMargin == Choice.Always || (formatter.LeftMargin == Choice.Auto && IsAliased))
			{
				formatter.WriteCased(StringTable.cup(23117));
				formatter.Start();
			}
		}
		base.ExecuteExtensionCore(formatter, settings);
	}
}

////////////////////////////////////////////////////////////////////////////
//SCHEMA-OBJECT-NAME-ALIAS
internal sealed class ObjectAliasWriter: ExtendableNode
{
	////////////////////////////////////////////////////////////////////////
	//Properties
	internal bool HasAlias = false;
	/// <summary>
	/// Both ExecuteExtensionCore and WriteAlias render this node through ApplyExtender.
	/// </summary>
	public QuotableIdentifier Alias;

	////////////////////////////////////////////////////////////////////////
	//Constructor
	internal ObjectAliasWriter(MetadataCache cache) : base(cache)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	internal override void Assign(object source)
	{
		base.Assign(source);
		if (source is ObjectAliasWriter)
			HasAlias = ((ObjectAliasWriter) source).HasAlias;
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		// Adds one field of this class, found by reflection under a string-table name with
		// SqlHelpers.ReflectionFlags, after the base class's fields.
		fields.AddField(typeof(ObjectAliasWriter).GetField(StringTable.cup(23111), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		// Uses the same rule as the expression alias writer but reads RightMargin and HasAlias;
		// Context.DatabaseSource is read without a check, so it must be set before this runs.
		if (Context.DatabaseSource.IsAsKeywordInObjectAliasMandatory() || formatter.RightMargin == Choice.Always || (formatter.RightMargin == Choice.Auto && HasAlias))
		{
			formatter.WriteCased(StringTable.cup(23117));
			formatter.Start();
		}
		ApplyExtender(Alias, formatter, settings);
	}

	/// <summary>
	/// Renders Alias alone and skips the keyword decision that ExecuteExtensionCore makes.
	/// </summary>
	internal void WriteAlias(TextFormatter formatter, TransitionSettings settings)
	{
		ApplyExtender(Alias, formatter, settings);
	}
}

////////////////////////////////////////////////////////////////////////////
//CASE-EXPRESSION-WHEN-THEN
internal sealed class ConditionalExpression: ExtendableNode
{
	////////////////////////////////////////////////////////////////////////
	//Properties
	internal Expression Test;
	internal Expression Result;

	////////////////////////////////////////////////////////////////////////
	//Constructor
	internal ConditionalExpression(MetadataCache cache) : base(cache)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		// Two reflected fields are added after the base ones, and each string-table name must
		// match a field declared on this class.
		fields.AddField(typeof(ConditionalExpression).GetField(StringTable.cup(23118), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(ConditionalExpression).GetField(StringTable.cup(23125), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		// The output order is fixed as keyword, Test, keyword, Result, with a Start call between
		// each piece.
		formatter.WriteCased(StringTable.cup(23122));
		formatter.Start();
		ApplyExtender(Test, formatter, settings);
		formatter.Start();
		formatter.WriteCased(StringTable.cup(23129));
		formatter.Start();
		ApplyExtender(Result, formatter, settings);
	}
}

////////////////////////////////////////////////////////////////////////////
//SCHEMA-OBJECT-NAME
internal class IdentifierPath: NamedNodeList
{
	////////////////////////////////////////////////////////////////////////
	//Properties
	internal IdentifierPath DBLink;

	internal string SqlName
	{
		get
		{
			return GetSqlName();
		}
	}

	internal string SqlAlias
	{
		get
		{
			return GetSqlAlias();
		}
	}

	internal string SqlSchema
	{
		get
		{
			return GetSqlSchema();
		}
	}

	internal string SqlDatabase
	{
		get
		{
			return GetSqlDatabase();
		}
	}

	internal string SqlResult
	{
		get
		{
			return GetSqlResult();
		}
	}

	////////////////////////////////////////////////////////////////////////
	//Constructor
	internal IdentifierPath(MetadataCache cache) : base(cache)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	private string GetSqlName()
	{
		// The four name getters differ only in which context filter they pass to RenderResult, and
		// SqlName uses the same NameFilter that GetSqlResult drives step by step.
		return RenderResult(Context.NameFilter);
	}

	private string GetSqlDatabase()
	{
		return RenderResult(Context.TableFilter);
	}

	private string GetSqlSchema()
	{
		return RenderResult(Context.CatalogFilter);
	}

	private string GetSqlAlias()
	{
		return RenderResult(Context.SchemaFilter);
	}

	private string GetSqlResult()
	{
		// Begin runs in finally even when EmitItems throws, so the shared NameFilter always gets
		// its closing step before Result is read.
		Context.NameFilter.Reset();
		try
		{
			// Only the items are written here; the database link that EmitFullName adds is left
			// out.
			EmitItems(Context.NameFilter, Context.NameFilter.Header);
		}
		finally
		{
			Context.NameFilter.Begin();
		}
		return Context.NameFilter.Result;
	}

	internal void AssignFromLookup(string name)
	{
		// An unknown name raises BuildException with localized text, and this path stays unchanged
		// because the children are cleared only after the lookup succeeds.
		IdentifierPath path = Context.FindAggregateWithPrefix(name);
		if (path == null)
			throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(23460), SqlHelpers.UnknownNameText));
		ClearChildren();
		Assign(path);
	}

	internal System.Xml.XmlElement CreateXmlElement(System.Xml.XmlDocument document, string listName, string itemName)
	{
		System.Xml.XmlElement element = document.CreateElement(listName);
		// Items are written from index 0 upward and each is cast to QuotableIdentifier, so every
		// item must be of that type.
		for (int index = 0; index < Count; index++)
			element.AppendChild(((QuotableIdentifier) Items[index]).ToXmlElement(document, itemName));
		return element;
	}

	internal void LoadFromXml(System.Xml.XmlElement node, string itemName)
	{
		// Existing children are dropped first, and only child elements named itemName are read, so
		// text nodes and other elements are skipped; items are appended in document order, the
		// same order CreateXmlElement writes them.
		ClearChildren();
		for (int index = 0; index < node.ChildNodes.Count; index++)
		{
			System.Xml.XmlElement element = node.ChildNodes[index] as System.Xml.XmlElement;
			if (element != null && element.Name == itemName)
			{
				QuotableIdentifier name = new QuotableIdentifier(Context);
				name.ReadXml(element);
				AddNamed(name);
			}
		}
	}

	internal IdentifierPath CloneFor(MetadataCache cache)
	{
		return (IdentifierPath) CloneForContext(cache);
	}

	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		EmitFullName(formatter, settings);
	}

	/// <summary>
	/// Rendering starts at the highest index, so appending adds the part written first and
	/// prepending adds the part written last; for items [t, s] the text is s, separator, t.
	/// </summary>
	internal void AddNamedLast(string name, bool isQuoted)
	{
		AppendItem(new QuotableIdentifier(Context, name, isQuoted));
	}

	internal void AddNamedFirst(string name, bool isQuoted)
	{
		PrependItem(new QuotableIdentifier(Context, name, isQuoted));
	}

	internal void AddLast(string text)
	{
		// The appended item is whatever FindTableWithPrefix returns for the text, not a new
		// QuotableIdentifier.
		QuotableIdentifier name = Context.FindTableWithPrefix(text);
		AppendItem(name);
	}

	internal void AddFirst(string text)
	{
		QuotableIdentifier name = Context.FindTableWithPrefix(text);
		PrependItem(name);
	}

	internal void AddAll(IdentifierPath path)
	{
		// Each item is copied with CloneText into this path's context, so the source keeps its own
		// nodes, and the source order is kept at the end of this path.
		for (int i = 0; i < path.Count; i++)
			AddNamed(path[i].CloneText(Context));
	}

	internal void PrependAll(IdentifierPath path)
	{
		// Walking the source from its last item to its first and inserting each at 0 keeps the
		// source order: with source [a, b] and this path [c], the result is first [b, c] and then
		// [a, b, c].
		int i = path.Count - 1;
		while (i >= 0)
		{
			InsertNamed(0, path[i].CloneText(Context));
			i--;
		}
	}

	internal void AppendItem(TextNodeBase node)
	{
		AddNamed(node);
	}

	internal void PrependItem(TextNodeBase node)
	{
		InsertNamed(0, node);
	}

	public TextNodeBase GetLast()
	{
		// Detaches the highest index, which is the part EmitItems writes first; the path must not
		// be empty, because the index would then be -1.
		return DetachNamedAt(Count - 1);
	}

	public TextNodeBase GetFirst()
	{
		// Detaches index 0, the object name written last, and the caller then owns the node, as
		// EmitQualifiedName shows by clearing or disposing it.
		return DetachNamedAt(0);
	}

	internal void RemoveFirst()
	{
		// Unlike GetFirst, the node is removed and not handed back to the caller.
		RemoveChildAt(0);
	}

	internal void RemoveLast()
	{
		RemoveChildAt(Count - 1);
	}

	internal virtual void EmitFullName(TextFormatter formatter, TransitionSettings settings)
	{
		// A full name is the items followed by the optional link, and subclasses can override
		// either step.
		EmitColumnList(formatter, settings);
		EmitDbLink(formatter, settings);
	}

	internal bool EndsWith(IdentifierPath path)
	{
		int i = Count - 1;
		int pathIndex = path.Count - 1;
		// Compares from the tail of both lists; when path is longer than this one the result is
		// false at once, and an empty path always matches. For this [a, b, c] and path [b, c], c
		// is compared with c and b with b through CompareNamedObjects, and a is never examined.
		bool matches = i >= pathIndex;
		if (!matches)
			return matches;
		while (i >= 0 && pathIndex >= 0)
		{
			matches = Context.CompareNamedObjects((TextNodeBase) Items[i], path[pathIndex]) == 0;
			if (!matches)
				return matches;
			i--;
			pathIndex--;
		}
		return matches;
	}

	internal IdentifierPath SkipFirst(int count)
	{
		IdentifierPath path;
		// Removing from index count-1 down to zero drops the first count items of the clone; this
		// path is never changed.
		for (path = CloneFor(Context); count > 0; count--)
			path.RemoveChildAt(count - 1);
		return path;
	}

	internal IdentifierPath SkipLast(int count)
	{
		IdentifierPath path = CloneFor(Context);
		// For a count of 2 on a path of 5 items, the loop removes indexes 4 and 3 of the clone and keeps
		// three.
		int keep = path.Count - count;
		for (int index = path.Count - 1; index >= keep; index--)
			path.RemoveChildAt(index);
		return path;
	}

	public override string ToString()
	{
		// Gives the same text as SqlName, which is rendered through NameFilter.
		return SqlName;
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(IdentifierPath).GetField(StringTable.cup(23479), SqlHelpers.ReflectionFlags));
	}

	internal virtual void EmitColumnList(TextFormatter formatter, TransitionSettings settings)
	{
		EmitItems(formatter, settings);
	}

	internal virtual void EmitItems(TextFormatter formatter, TransitionSettings settings)
	{
		// No separator follows index 0, so for [t, s, d] the output is d, separator, s, separator,
		// t.
		for (int index = Count - 1; index >= 0; index--)
		{
			TextNodeBase node = this[index];
			node.Render(formatter, settings);
			if (index > 0)
				formatter.WriteLine(StringTable.cup(23484));
		}
	}

	internal virtual void EmitDbLink(TextFormatter formatter, TransitionSettings settings)
	{
		// The link separator and the link are written only when a database link is set.
		if (DBLink != null)
		{
			formatter.WriteLine(StringTable.cup(23486));
			DBLink.Render(formatter, settings);
		}
	}

	internal void CollectItemsInto(System.Collections.ArrayList list)
	{
		// The link's items go in first, following nested links the same way, and then this path's
		// items from the highest index down, the order in which EmitItems writes them.
		if (DBLink != null)
			DBLink.CollectItemsInto(list);
		for (int i = Count - 1; i >= 0; i--)
			list.Add(Items[i]);
	}

	internal virtual void CollectItems(System.Collections.ArrayList list)
	{
		CollectItemsInto(list);
	}

	internal bool TryAssignFrom(string name)
	{
		// Unlike AssignFromLookup, an unresolved name returns false and leaves the path unchanged
		// instead of throwing.
		DatasourceReference reference = Context.FindReferenceWithPrefix(name);
		if (reference != null)
		{
			Assign(reference);
			return true;
		}
		return false;
	}
}

////////////////////////////////////////////////////////////////////////////
//FROM-COMPOSITE-SOURCE
internal sealed class DatasourceReference: IdentifierPath
{
	////////////////////////////////////////////////////////////////////////
	//Properties
	internal ColumnContainer Datasource;

	////////////////////////////////////////////////////////////////////////
	//Constructor
	internal DatasourceReference(MetadataCache cache) : base(cache)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	internal override void Assign(object source)
	{
		base.Assign(source);
		// Datasource is taken only when the source is another DatasourceReference.
		if (source is DatasourceReference)
			Datasource = ((DatasourceReference) source).Datasource;
	}

	internal override void GetReferencedDatasources(System.Collections.ArrayList list)
	{
		base.GetReferencedDatasources(list);
		// A container is added only once, even when several references point at it.
		if (Datasource != null && list.IndexOf(Datasource) == -1)
			list.Add(Datasource);
	}

	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		// With a bound Datasource the text comes entirely from the container's prefix and suffix
		// builders, and this path's own items are not written.
		if (Datasource != null)
		{
			Datasource.BuildColumnPrefix(formatter, settings);
			Datasource.BuildColumnSuffix(formatter, settings);
			return;
		}
		base.ExecuteExtensionCore(formatter, settings);
	}

	private void EmitDatabasePart(TextFormatter formatter, TransitionSettings settings, IdentifierPath path)
	{
		path.EmitColumnList(formatter, settings);
		formatter.WriteLine(StringTable.cup(23484));
	}

	private void EmitSchemaPart(TextFormatter formatter, TransitionSettings settings, TextNodeBase node)
	{
		node.Render(formatter, settings);
		// The schema is followed by the database source's object name separator, not by the
		// string-table separator that EmitDatabasePart writes.
		formatter.WriteLine(Context.DatabaseSource.GetObjectNameSeparator());
	}

	protected override void RestoreColumnPrefix()
	{
		if (Datasource != null)
		{
			FromSource source = Datasource as FromSource;
			// The copy is skipped when the Datasource owns this very path as its FromObj or its
			// Name, so a path is never filled from itself.
			if ((source == null || source.FromObj != this) && !(Datasource is NamedSourceNode && ((NamedSourceNode) Datasource).Name == this))
			{
				// An alias takes precedence over the source's name, and with neither an alias nor
				// a FromSource nothing is appended.
				if (Datasource.Alias != null)
					AppendItem(Datasource.Alias.Alias.Bind(Context));
				else if (source != null)
				{
					// Each item of the source name is cloned into this path in index order, and
					// the source's database link is cloned as well when it is present.
					int index = 0;
					while (index < source.FromObj.Count)
					{
						AppendItem(source.FromObj[index].CloneText(Context));
						index++;
					}
					if (source.FromObj.DBLink != null)
						DBLink = source.FromObj.DBLink.CloneFor(Context);
				}
			}
		}
		// The binding is cleared on every path, so afterwards this reference renders from its own
		// items through EmitQualifiedName.
		Datasource = null;
	}

	internal override void EmitColumnList(TextFormatter formatter, TransitionSettings settings)
	{
		if (Datasource != null)
			Datasource.BuildColumnPrefix(formatter, settings);
		else
			EmitQualifiedName(formatter, settings);
	}

	internal void EmitQualifiedName(TextFormatter formatter, TransitionSettings settings)
	{
		// When query context metadata is available, the name is rebuilt from the metadata item's
		// link set instead of from this path's items.
		if (Context.QueryContext != null && Datasource != null && Datasource.MetadataItem != null)
		{
			LinkedDataItem item = Datasource.MetadataItem;
			IdentifierPath path = item.CreateLinkSet(true, true, true, formatter.WrapMode);
			try
			{
				// The detached first node is the object name; the rest of the link set is written
				// before it with the object separator, and the link set's database link after it.
				TextNodeBase first = path.GetFirst();
				try
				{
					if (!SqlHelpers.IsEmptyChain(path))
					{
						if (path.Count > 0)
						{
							path.EmitColumnList(formatter, settings);
							formatter.WriteLine(Context.DatabaseSource.GetObjectNameSeparator());
						}
						first.Render(formatter, settings);
						if (path.DBLink != null)
							path.EmitDbLink(formatter, settings);
					}
					else
						first.Render(formatter, settings);
				}
				finally
				{
					// The detached name is cleared and the link set's items are released in nested
					// finally blocks, so both happen even when rendering throws.
					first.ClearText();
				}
			}
			finally
			{
				path.ReleaseItems();
			}
			return;
		}
		// This branch runs only when the path has at least one item more than the name for each
		// supported qualifier: three items with schemas and databases, or two with only one of
		// them. With neither supported, or with fewer items, the loop at the end writes the name.
		if (Context.QueryContext != null && Context.DatabaseSource != null && (Context.DatabaseSource.IsSupportSchemas() && Context.DatabaseSource.IsSupportDatabases() && Count >= 3 || !Context.DatabaseSource.IsSupportSchemas() && Context.DatabaseSource.IsSupportDatabases() && Count >= 2 || Context.DatabaseSource.IsSupportSchemas() && !Context.DatabaseSource.IsSupportDatabases() && Count >= 2))
		{
			IdentifierPath copy = new IdentifierPath(Context);
			try
			{
				// Working on a copy means detaching parts leaves this path untouched: index 0 is
				// the name, the next item is the schema when schemas are supported, and whatever
				// remains is the database part.
				copy.Assign(this);
				TextNodeBase name = copy.GetFirst();
				try
				{
					TextNodeBase schema = Context.DatabaseSource.IsSupportSchemas() ? copy.GetFirst() : (TextNodeBase) null;
					try
					{
						bool databaseSkipped = false;
						// When nothing is left after the name and schema, the database counts as
						// skipped only if the source has no databases.
						if (copy.Count > 0)
						{
							// In wrap modes None and Primary the database part is left out when it
							// names the same object as the query context filter, and in every
							// other mode it is written.
							if (formatter.WrapMode == Tier.None || formatter.WrapMode == Tier.Primary)
							{
								if (!SqlHelpers.IsEmptyChain(Context.QueryContext.Filter) && Context.IsSameObjectName(copy, Context.QueryContext.Filter))
									databaseSkipped = true;
								else
									EmitDatabasePart(formatter, settings, copy);
							}
							else
								EmitDatabasePart(formatter, settings, copy);
						}
						else
							databaseSkipped = !Context.DatabaseSource.IsSupportDatabases();
						if (schema != null)
						{
							if (formatter.WrapMode == Tier.None)
							{
								// With wrap mode None the schema is left out only when the flag is
								// set and the sort order holds this schema; otherwise it is always
								// written.
								if (!databaseSkipped || Context.QueryContext.SortOrder.Count == 0 || !Context.QueryContext.SortOrder.ContainsName((QuotableIdentifier) schema))
									EmitSchemaPart(formatter, settings, schema);
							}
							else
								EmitSchemaPart(formatter, settings, schema);
						}
					}
					finally
					{
						// Each detached node and the copy are disposed in their own finally block,
						// innermost first, so the schema is freed before the name is rendered.
						SqlHelpers.DisposeAndClear<TextNodeBase>(ref schema);
					}
					name.Render(formatter, settings);
				}
				finally
				{
					SqlHelpers.DisposeAndClear<TextNodeBase>(ref name);
				}
			}
			finally
			{
				SqlHelpers.DisposeAndClear<IdentifierPath>(ref copy);
			}
			return;
		}
		// In this fallback the separator written just before index 0 is the database source's
		// object separator and earlier ones come from the string table, so for [t, s, d] the
		// output is d, separator, s, object separator, t.
		int index = Count - 1;
		while (index >= 0)
		{
			Items[index].Render(formatter, settings);
			if (index > 0)
			{
				if (index > 1)
					formatter.WriteLine(StringTable.cup(23484));
				else
					formatter.WriteLine(Context.DatabaseSource.GetObjectNameSeparator());
			}
			index--;
		}
	}

	internal override void CollectItems(System.Collections.ArrayList list)
	{
		// Uses the same self-ownership test as RestoreColumnPrefix: a foreign Datasource
		// contributes either its alias node alone or its FromSource name's items, this path's own
		// items are then left out, and with no alias and no FromSource nothing is added.
		if (Datasource != null)
		{
			FromSource source = Datasource as FromSource;
			if ((source == null || source.FromObj != this) && !(Datasource is NamedSourceNode && ((NamedSourceNode) Datasource).Name == this))
			{
				if (Datasource.Alias != null)
				{
					list.Add(Datasource.Alias.Alias);
					return;
				}
				if (source != null)
					source.FromObj.CollectItems(list);
				return;
			}
		}
		base.CollectItems(list);
	}

	protected override bool ReplaceReferencesToDatasource(ColumnContainer fsFrom, ColumnContainer fsTo)
	{
		// The binding is swapped only when it is exactly fsFrom, and the return value reports
		// whether that happened.
		bool changed = Datasource == fsFrom;
		if (changed)
			Datasource = fsTo;
		return changed;
	}
}

////////////////////////////////////////////////////////////////////////////
//SCHEMA-OBJECT-NAME-LIST
internal class IdentifierPathList: System.Collections.ArrayList, System.IDisposable
{
	////////////////////////////////////////////////////////////////////////
	//Properties
	private MetadataCache context;
	[System.Runtime.CompilerServices.IndexerName("czq")]
	internal IdentifierPath this
		[int index]
	{
		get
		{
			// Reading casts the slot, so a slot that holds another type throws
			// InvalidCastException.
			return GetItem(index);
		}
		set
		{
			SetItem(index, value);
		}
	}

	internal MetadataCache Context
	{
		get
		{
			return context;
		}
	}

	////////////////////////////////////////////////////////////////////////
	//Constructor
	internal IdentifierPathList(MetadataCache cache)
	{
		context = cache;
	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	public void Dispose()
	{
		// Disposing releases every path's items and empties the list.
		ClearAll();
	}

	private IdentifierPath GetItem(int index)
	{
		return (IdentifierPath) base[index];
	}

	protected void SetItem(int index, IdentifierPath path)
	{
		base[index] = path;
	}

	internal void CopyFrom(IdentifierPathList names)
	{
		// Each path is cloned into this list's context, so the source list keeps ownership of its
		// own paths.
		ClearAll();
		for (int i = 0; i < names.Count; i++)
			AddItem(names[i].CloneFor(Context));
	}

	internal void ClearAll()
	{
		// Items are released before the list drops the paths, so any other holder of these paths
		// sees them emptied.
		foreach (IdentifierPath i in this)
			i.ReleaseItems();
		Clear();
	}

	internal int AddItem(IdentifierPath path)
	{
		return Add(path);
	}

	internal IdentifierPath RemoveItem(IdentifierPath path)
	{
		// The path is only unlinked and is handed back with its items intact.
		int i = IndexOf(path);
		if (i != -1)
			RemoveAt(i);
		return path;
	}

	internal int RemoveAndRelease(IdentifierPath path)
	{
		// Items are released even when the path was not in the list, and -1 is returned in that
		// case.
		int i = IndexOf(path);
		if (i != -1)
			RemoveAt(i);
		path.ReleaseItems();
		return i;
	}

	internal void InsertItem(int index, IdentifierPath path)
	{
		Insert(index, path);
	}

	internal IdentifierPath FirstOrNull()
	{
		// Both ends return null rather than throwing when the list is empty.
		if (Count > 0)
			return (IdentifierPath) this[0];
		return null;
	}

	internal IdentifierPath LastOrNull()
	{
		if (Count > 0)
			return (IdentifierPath) this[Count - 1];
		return null;
	}

	internal int IndexOfItem(IdentifierPath path)
	{
		// Matching uses CompareObjectNameLists rather than reference equality, so a separately
		// built path with equal names is found, and the first match wins.
		for (int i = 0; i < Count; i++)
			if (Context.CompareObjectNameLists(path, this[i]) == 0)
				return i;
		return -1;
	}

	internal int IndexOfName(string name)
	{
		IdentifierPath path = Context.FindAggregateWithPrefix(name);
		try
		{
			// A name the lookup cannot resolve is in no list.
			return path == null ? -1 : IndexOfItem(path);
		}
		finally
		{
			// The looked-up path is released after the search.
			path?.ReleaseItems();
		}
	}

	internal void SortItems()
	{
		ForwardingComparer comparer = new ForwardingComparer();
		Sort(comparer);
	}

	internal int AddByName(string name)
	{
		// Unlike AddFromText, an unresolved name throws BuildException and nothing is added.
		DatasourceReference reference = Context.FindReferenceWithPrefix(name);
		if (reference == null)
			throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(23460), SqlHelpers.UnknownNameText));
		return AddItem(reference);
	}

	internal int AddNew(string name, bool isQuoted)
	{
		IdentifierPath path = new IdentifierPath(Context);
		// The path is in the list before it gets its single item, so it stays there empty if
		// AddNamedFirst throws.
		int index = AddItem(path);
		path.AddNamedFirst(name, isQuoted);
		return index;
	}

	internal int AddNamedItem(string name)
	{
		return AddNew(name, false);
	}

	internal int AddFromText(string text)
	{
		IdentifierPath path = new IdentifierPath(Context);
		int index = AddItem(path);
		// Follows the same pattern as AddNew, but the item comes from AddNameNow.
		path.AddNameNow(text);
		return index;
	}

	internal void MoveItem(int from, int to)
	{
		SqlHelpers.MoveItem(this, from, to);
	}

	internal string ToXml(string listName, string itemName)
	{
		System.Xml.XmlDocument document = new System.Xml.XmlDocument();
		document.AppendChild(BuildXmlElement(document, listName, itemName));
		return document.OuterXml;
	}

	internal void LoadFromXmlText(string itemName, string text)
	{
		try
		{
			System.Xml.XmlDocument document = new System.Xml.XmlDocument();
			// With a null XmlResolver, LoadXml does not resolve external resources such as DTDs.
			document.XmlResolver = null;
			document.LoadXml(text);
			// The list is cleared only inside LoadItemsFromXml, after parsing succeeds, so
			// malformed text leaves the current items in place.
			if (document.DocumentElement != null)
				LoadItemsFromXml(document.DocumentElement, itemName);
		}
		catch (System.Exception exception)
		{
			// Any failure is rethrown as BuildException, with its message formatted into localized
			// text and the original kept as the inner exception.
			throw new BuildException(string.Format(SqlHelpers.TextResources.GetText(StringTable.cup(23480), SqlHelpers.XmlLoadErrorText), exception.Message), exception);
		}
	}

	internal System.Xml.XmlElement BuildXmlElement(System.Xml.XmlDocument document, string listName, string itemName)
	{
		System.Xml.XmlElement node = document.CreateElement(listName);
		for (int index = 0; index < Count; index++)
			node.AppendChild(this[index].CreateXmlElement(document, itemName, SqlHelpers.XmlPathItemTag));
		return node;
	}

	internal void LoadItemsFromXml(System.Xml.XmlElement node, string itemName)
	{
		ClearAll();
		for (int index = 0; index < node.ChildNodes.Count; index++)
		{
			System.Xml.XmlElement element = node.ChildNodes[index] as System.Xml.XmlElement;
			if (element != null && element.Name == itemName)
			{
				IdentifierPath path = new IdentifierPath(Context);
				path.LoadFromXml(element, SqlHelpers.XmlPathItemTag);
				AddItem(path);
			}
		}
	}
}

////////////////////////////////////////////////////////////////////////////
//STARTS-FROM-SCHEMA-OBJECT-NAME-LIST
internal sealed class ExtendedPathList: IdentifierPathList
{
	////////////////////////////////////////////////////////////////////////
	//Constructor
	internal ExtendedPathList(MetadataCache cache) : base(cache)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	internal IdentifierPath CreateAndAdd()
	{
		// Unlike AddNew, this returns the empty path itself so the caller can fill it.
		IdentifierPath path = new IdentifierPath(Context);
		AddItem(path);
		return path;
	}
}

////////////////////////////////////////////////////////////////////////////
//SCALAR-EXPRESSION
internal class Expression: ExtendableNode
{
	////////////////////////////////////////////////////////////////////////
	//Constructor
	internal Expression(MetadataCache cache) : base(cache)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	internal Expression CloneTyped(MetadataCache cache)
	{
		return (Expression) CloneForContext(cache);
	}

	internal virtual void OnLink(Expression expression)
	{
	}

	internal virtual void OnUnlink(Expression expression)
	{
	}

	internal virtual bool IsComplex()
	{
		return false;
	}

	internal virtual Expression CreateRelation(out Expression expression)
	{
		// Makes this expression the left side of a new ComparisonExpression with a string-table
		// operator, sets a new ExpressionBuilder holding one flagged string as the right side, and
		// returns this same expression through the out parameter.
		Expression comparison = new ComparisonExpression(Context, this, StringTable.cup(23140));
		ExpressionBuilder builder = new ExpressionBuilder(Context);
		builder.AddStringFlagged(StringTable.cup(23433), false, 2);
		((ComparisonExpression) comparison).RExpression = builder;
		expression = this;
		return comparison;
	}

	internal virtual void EmitWithContext(TextFormatter formatter, TransitionSettings settings, LineOptions options, int depth)
	{
		// At this level options and depth are ignored and the expression renders normally.
		Render(formatter, settings);
	}

	protected override void RemoveReferencesToDatasourceInternal(ColumnContainer container)
	{
	}
}
