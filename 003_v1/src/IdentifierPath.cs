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
	internal AsKeywordAliasWriter(MetadataCache e) : base(e)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	internal override void Assign(object source)
	{
		base.Assign(source);
		if (source is AsKeywordAliasWriter)
			IsAliased = ((AsKeywordAliasWriter) source).IsAliased;
	}

	internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
	{
		if (Context.DatabaseSource != null)
		{
			// AS is written when the database source demands it, when the formatter's left margin
			// is 2, or when it is 0 and this alias was written with AS.
			if (Context.DatabaseSource.IsAsKeywordInExpressionAliasMandatory() || (int) e.LeftMargin == 2 || ((int) e.LeftMargin == 0 && IsAliased))
			{
				e.WriteCased(StringTable.cup(23117));
				e.Start();
			}
		}
		base.ExecuteExtensionCore(e, i);
	}
}

////////////////////////////////////////////////////////////////////////////
//SCHEMA-OBJECT-NAME-ALIAS
internal sealed class ObjectAliasWriter: ExtendableNode
{
	////////////////////////////////////////////////////////////////////////
	//Properties
	internal bool HasAlias = false;
	public QuotableIdentifier Alias;

	////////////////////////////////////////////////////////////////////////
	//Constructor
	internal ObjectAliasWriter(MetadataCache e) : base(e)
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

	protected override void GetASTFields(FieldInfoBuffer l)
	{
		base.GetASTFields(l);
		l.AddField(typeof(ObjectAliasWriter).GetField(StringTable.cup(23111), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
	{
		// Same rule as for expression aliases, but driven by the right margin and the object-alias
		// requirement; unlike the expression alias, the database source is not checked for null
		// here.
		if (Context.DatabaseSource.IsAsKeywordInObjectAliasMandatory() || (int) e.RightMargin == 2 || ((int) e.RightMargin == 0 && HasAlias))
		{
			e.WriteCased(StringTable.cup(23117));
			e.Start();
		}
		ApplyExtender(Alias, e, i);
	}

	internal void WriteAlias(TextFormatter e, TransitionSettings i)
	{
		ApplyExtender(Alias, e, i);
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
	internal ConditionalExpression(MetadataCache e) : base(e)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	protected override void GetASTFields(FieldInfoBuffer l)
	{
		base.GetASTFields(l);
		l.AddField(typeof(ConditionalExpression).GetField(StringTable.cup(23118), SqlHelpers.ReflectionFlags));
		l.AddField(typeof(ConditionalExpression).GetField(StringTable.cup(23125), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
	{
		// The keyword, the test, the second keyword and the result are written in this order with
		// spacing between them.
		e.WriteCased(StringTable.cup(23122));
		e.Start();
		ApplyExtender(Test, e, i);
		e.Start();
		e.WriteCased(StringTable.cup(23129));
		e.Start();
		ApplyExtender(Result, e, i);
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
	internal IdentifierPath(MetadataCache e) : base(e)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	private string GetSqlName()
	{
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
		// The shared name filter is reset before use and restored in finally, so one failed render
		// leaves it usable for the next.
		Context.NameFilter.Reset();
		try
		{
			EmitItems(Context.NameFilter, Context.NameFilter.Header);
		}
		finally
		{
			Context.NameFilter.Begin();
		}
		return Context.NameFilter.Result;
	}

	internal void AssignFromLookup(string e)
	{
		IdentifierPath i = Context.FindAggregateWithPrefix(e);
		// A name the lookup cannot resolve throws, and the path is left unchanged because clearing
		// comes after this check.
		if (i == null)
			throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(23460), SqlHelpers.UnknownNameText));
		ClearChildren();
		Assign(i);
	}

	internal System.Xml.XmlElement CreateXmlElement(System.Xml.XmlDocument e, string i, string l)
	{
		System.Xml.XmlElement ew = e.CreateElement(i);
		for (int ir = 0; ir < Count; ir++)
			ew.AppendChild((System.Xml.XmlNode) ((QuotableIdentifier) (TextNodeBase) Items[ir]).ToXmlElement(e, l));
		return ew;
	}

	internal void LoadFromXml(System.Xml.XmlElement e, string i)
	{
		ClearChildren();
		// Child nodes that are not elements, or whose name differs from the given item name, are
		// skipped; the path is cleared first, so unmatched XML leaves it empty.
		for (int l = 0; l < e.ChildNodes.Count; l++)
		{
			System.Xml.XmlElement ew = e.ChildNodes[l] as System.Xml.XmlElement;
			while (ew != null)
			{
				if (ew.Name != i)
					break;
				QuotableIdentifier x = new QuotableIdentifier(Context);
				x.ReadXml(ew);
				AddNamed(x);
				break;
			}
		}
	}

	internal IdentifierPath CloneFor(MetadataCache e)
	{
		return (IdentifierPath) CloneForContext(e);
	}

	internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
	{
		EmitFullName(e, i);
	}

	internal void AddNamedLast(string e, bool i)
	{
		AppendItem(new QuotableIdentifier(Context, e, i));
	}

	internal void AddNamedFirst(string e, bool i)
	{
		PrependItem(new QuotableIdentifier(Context, e, i));
	}

	internal void AddLast(string e)
	{
		QuotableIdentifier i = Context.FindTableWithPrefix(e);
		AppendItem(i);
	}

	internal void AddFirst(string e)
	{
		QuotableIdentifier i = Context.FindTableWithPrefix(e);
		PrependItem(i);
	}

	internal void AddAll(IdentifierPath e)
	{
		for (int i = 0; i < e.Count; i++)
			AddNamed(e[i].CloneText(Context));
	}

	internal void PrependAll(IdentifierPath e)
	{
		// Items are inserted at the front from last to first, so the copied items keep their order
		// ahead of the existing ones.
		int i = e.Count - 1;
		while (i >= 0)
		{
			int l = 0;
			InsertNamed(l, e[i].CloneText(Context));
			i--;
		}
	}

	internal void AppendItem(TextNodeBase e)
	{
		AddNamed(e);
	}

	internal void PrependItem(TextNodeBase e)
	{
		InsertNamed(0, e);
	}

	public TextNodeBase GetLast()
	{
		return DetachNamedAt(Count - 1);
	}

	public TextNodeBase GetFirst()
	{
		return DetachNamedAt(0);
	}

	internal void RemoveFirst()
	{
		RemoveChildAt(0);
	}

	internal void RemoveLast()
	{
		RemoveChildAt(Count - 1);
	}

	internal virtual void EmitFullName(TextFormatter e, TransitionSettings i)
	{
		EmitColumnList(e, i);
		EmitDbLink(e, i);
	}

	internal bool EndsWith(IdentifierPath e)
	{
		// An empty argument makes the index minus one, so the loop never runs and the result is
		// true; a longer argument returns false at once.
		int i = Count - 1;
		int l = e.Count - 1;
		bool x = i >= l;
		if (!x)
			return x;
		while (i >= 0 && l >= 0)
		{
			x = Context.CompareNamedObjects((TextNodeBase) Items[i], e[l]) == 0;
			if (!x)
				return x;
			i--;
			l--;
		}
		return x;
	}

	internal IdentifierPath SkipFirst(int e)
	{
		IdentifierPath i;
		// Removing from index e-1 down to zero drops the first e items of the clone; this path is
		// never changed.
		for (i = CloneFor(Context); e > 0; e--)
			i.RemoveChildAt(e - 1);
		return i;
	}

	internal IdentifierPath SkipLast(int e)
	{
		IdentifierPath i = CloneFor(Context);
		// For e of 2 on a path of 5 items, the loop removes indexes 4 and 3 of the clone and keeps
		// three.
		int l = i.Count - e;
		for (int x = i.Count - 1; x >= l; x--)
			i.RemoveChildAt(x);
		return i;
	}

	public override string ToString()
	{
		return SqlName;
	}

	protected override void GetASTFields(FieldInfoBuffer l)
	{
		base.GetASTFields(l);
		l.AddField(typeof(IdentifierPath).GetField(StringTable.cup(23479), SqlHelpers.ReflectionFlags));
	}

	internal virtual void EmitColumnList(TextFormatter e, TransitionSettings i)
	{
		EmitItems(e, i);
	}

	internal virtual void EmitItems(TextFormatter e, TransitionSettings i)
	{
		// Items are written from last to first, with a separator after each one except the item at
		// index zero.
		for (int l = Count - 1; l >= 0; l--)
		{
			TextNodeBase x = this[l];
			TextFormatter y = e;
			TransitionSettings @as = i;
			x.Render(y, @as);
			int by = l;
			int dw = 0;
			while (by > dw)
			{
				e.WriteLine(StringTable.cup(23484));
				break;
			}
		}
	}

	internal virtual void EmitDbLink(TextFormatter e, TransitionSettings i)
	{
		// The loop runs at most once; it writes the link separator and the link only when a
		// database link is set.
		while (DBLink != null)
		{
			e.WriteLine(StringTable.cup(23486));
			DBLink.Render(e, i);
			break;
		}
	}

	internal void CollectItemsInto(System.Collections.ArrayList e)
	{
		// Database link items are collected before this path's own items, and both are added last
		// item first.
		while (DBLink != null)
		{
			DBLink.CollectItemsInto(e);
			break;
		}
		for (int i = Count - 1; i >= 0; i--)
			e.Add(Items[i]);
	}

	internal virtual void CollectItems(System.Collections.ArrayList e)
	{
		CollectItemsInto(e);
	}

	internal bool TryAssignFrom(string e)
	{
		DatasourceReference l = Context.FindReferenceWithPrefix(e);
		while (l != null)
		{
			Assign(l);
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
	internal DatasourceReference(MetadataCache e) : base(e)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	internal override void Assign(object source)
	{
		base.Assign(source);
		if (source is DatasourceReference)
			Datasource = ((DatasourceReference) source).Datasource;
	}

	internal override void GetReferencedDatasources(System.Collections.ArrayList l)
	{
		base.GetReferencedDatasources(l);
		// A data source already in the list is not added a second time.
		if (Datasource != null && l.IndexOf(Datasource) == -1)
			l.Add(Datasource);
	}

	internal override void ExecuteExtensionCore(TextFormatter e, TransitionSettings i)
	{
		// With a data source set, its prefix and suffix replace this path's own text and the base
		// writer is skipped.
		while (Datasource != null)
		{
			Datasource.BuildColumnPrefix(e, i);
			Datasource.BuildColumnSuffix(e, i);
			return;
		}
		base.ExecuteExtensionCore(e, i);
	}

	private void EmitDatabasePart(TextFormatter e, TransitionSettings i, IdentifierPath l)
	{
		l.EmitColumnList(e, i);
		e.WriteLine(StringTable.cup(23484));
	}

	private void EmitSchemaPart(TextFormatter e, TransitionSettings i, TextNodeBase l)
	{
		l.Render(e, i);
		e.WriteLine(Context.DatabaseSource.GetObjectNameSeparator());
	}

	protected override void RestoreColumnPrefix()
	{
		if (Datasource != null)
		{
			FromSource l = Datasource as FromSource;
			// Prefix items are only rebuilt when this reference is not the data source's own name;
			// otherwise the path would be appended onto itself.
			if ((l == null || l.FromObj != this) && !(Datasource is NamedSourceNode && ((NamedSourceNode) Datasource).Name == this))
			{
				// An alias wins over the source's object name; without an alias the source's name
				// parts and database link are copied in.
				if (Datasource.Alias != null)
					AppendItem(Datasource.Alias.Alias.Bind(Context));
				else if (l != null)
				{
					int e = 0;
					while (e < l.FromObj.Count)
					{
						AppendItem(l.FromObj[e].CloneText(Context));
						e++;
					}
					if (l.FromObj.DBLink != null)
						DBLink = l.FromObj.DBLink.CloneFor(Context);
				}
			}
		}
		// The data source is always cleared, so after this call the reference is written from its
		// own items.
		Datasource = null;
	}

	internal override void EmitColumnList(TextFormatter e, TransitionSettings i)
	{
		if (Datasource != null)
			Datasource.BuildColumnPrefix(e, i);
		else
			EmitQualifiedName(e, i);
	}

	internal void EmitQualifiedName(TextFormatter e, TransitionSettings i)
	{
		// When the data source has a linked item, its name is rebuilt from a link set instead of
		// from this path's own items.
		if (Context.QueryContext != null && Datasource != null && Datasource.MetadataItem != null)
		{
			LinkedDataItem x = Datasource.MetadataItem;
			IdentifierPath y = x.CreateLinkSet(true, true, true, e.WrapMode);
			try
			{
				// The first item of the link set is detached so it can be written last, after the
				// prefix parts, and it is cleared in the finally block even if writing throws.
				TextNodeBase first = y.GetFirst();
				try
				{
					if (!SqlHelpers.IsEmptyChain(y))
					{
						if (y.Count > 0)
						{
							y.EmitColumnList(e, i);
							e.WriteLine(Context.DatabaseSource.GetObjectNameSeparator());
						}
						first.Render(e, i);
						if (y.DBLink != null)
							y.EmitDbLink(e, i);
					}
					else
						first.Render(e, i);
				}
				finally
				{
					first.ClearText();
				}
			}
			finally
			{
				// The temporary link set is always released, also when writing fails.
				y.ReleaseItems();
			}
			return;
		}
		// Only when the path is long enough to hold a database or schema part for what the source
		// supports (three parts with both, two with one) is the name split into parts; shorter
		// paths fall through to the plain loop below.
		if (Context.QueryContext != null && Context.DatabaseSource != null && (Context.DatabaseSource.IsSupportSchemas() && Context.DatabaseSource.IsSupportDatabases() && Count >= 3 || !Context.DatabaseSource.IsSupportSchemas() && Context.DatabaseSource.IsSupportDatabases() && Count >= 2 || Context.DatabaseSource.IsSupportSchemas() && !Context.DatabaseSource.IsSupportDatabases() && Count >= 2))
		{
			IdentifierPath by = new IdentifierPath(Context);
			try
			{
				by.Assign(this);
				// The first item is detached before the schema, so the object name comes off first
				// and the schema next; what is left in the copy is the database part.
				TextNodeBase name = by.GetFirst();
				try
				{
					TextNodeBase l = Context.DatabaseSource.IsSupportSchemas() ? by.GetFirst() : (TextNodeBase) null;
					try
					{
						// The flag is set when the database part was left out because it matches
						// the query context filter, or when no database part is left and databases
						// are not supported; a set flag lets the schema be skipped below.
						bool fs = false;
						if (by.Count > 0)
						{
							if (e.WrapMode == 0 || e.WrapMode == (Tier) 1)
							{
								if (!SqlHelpers.IsEmptyChain(Context.QueryContext.Filter) && Context.IsSameObjectName(by, Context.QueryContext.Filter))
									fs = true;
								else
									EmitDatabasePart(e, i, by);
							}
							else
								EmitDatabasePart(e, i, by);
						}
						else
							fs = !Context.DatabaseSource.IsSupportDatabases();
						if (l != null)
						{
							if (e.WrapMode == 0)
							{
								// With wrap mode zero the schema is left out only when the flag is
								// set and the sort order holds this schema; otherwise it is always
								// written.
								if (!fs || Context.QueryContext.SortOrder.Count == 0 || !Context.QueryContext.SortOrder.ContainsName((QuotableIdentifier) l))
									EmitSchemaPart(e, i, l);
							}
							else
								EmitSchemaPart(e, i, l);
						}
					}
					finally
					{
						// Every detached part and the temporary copy are disposed in finally
						// blocks, so a throw while writing frees them too.
						SqlHelpers.DisposeAndClear<TextNodeBase>(ref l);
					}
					name.Render(e, i);
				}
				finally
				{
					SqlHelpers.DisposeAndClear<TextNodeBase>(ref name);
				}
			}
			finally
			{
				SqlHelpers.DisposeAndClear<IdentifierPath>(ref by);
			}
			return;
		}
		// Items are stored last part first, so the loop walks from the end to write the outermost
		// part first; the object name separator goes before the final item and the other separator
		// between the earlier ones.
		int n = Count - 1;
		while (n >= 0)
		{
			Items[n].Render(e, i);
			if (n > 0)
			{
				if (n > 1)
					e.WriteLine(StringTable.cup(23484));
				else
					e.WriteLine(Context.DatabaseSource.GetObjectNameSeparator());
			}
			n--;
		}
	}

	internal override void CollectItems(System.Collections.ArrayList e)
	{
		if (Datasource != null)
		{
			FromSource l = Datasource as FromSource;
			// Same self-reference check as in RestoreColumnPrefix: an alias adds one item, a named
			// FROM object adds its items, and only a self reference falls back to this path's
			// items.
			if ((l == null || l.FromObj != this) && !(Datasource is NamedSourceNode && ((NamedSourceNode) Datasource).Name == this))
			{
				if (Datasource.Alias != null)
				{
					e.Add(Datasource.Alias.Alias);
					return;
				}
				if (l != null)
					l.FromObj.CollectItems(e);
				return;
			}
		}
		base.CollectItems(e);
	}

	protected override bool ReplaceReferencesToDatasource(ColumnContainer fsFrom, ColumnContainer fsTo)
	{
		// Only a reference that points to the old source is moved to the new one; the return value
		// tells whether anything changed.
		bool e = Datasource == fsFrom;
		while (e)
		{
			Datasource = fsTo;
			break;
		}
		return e;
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
	internal IdentifierPathList(MetadataCache e)
	{
		context = e;
	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	public void Dispose()
	{
		ClearAll();
	}

	private IdentifierPath GetItem(int e)
	{
		return (IdentifierPath) base[e];
	}

	protected void SetItem(int e, IdentifierPath i)
	{
		base[e] = i;
	}

	internal void CopyFrom(IdentifierPathList e)
	{
		ClearAll();
		for (int i = 0; i < e.Count; i++)
			AddItem(e[i].CloneFor(Context));
	}

	internal void ClearAll()
	{
		// Each path's items are released before the list is cleared, so removed paths must not be
		// used afterwards.
		foreach (IdentifierPath i in this)
			i.ReleaseItems();
		Clear();
	}

	internal int AddItem(IdentifierPath e)
	{
		return Add(e);
	}

	internal IdentifierPath RemoveItem(IdentifierPath e)
	{
		int i = IndexOf(e);
		while (i != -1)
		{
			RemoveAt(i);
			break;
		}
		return e;
	}

	internal int RemoveAndRelease(IdentifierPath e)
	{
		int i;
		for (i = IndexOf(e); i != -1; )
		{
			RemoveAt(i);
			break;
		}
		// The path's items are released even when it was not in the list; minus one is returned in
		// that case.
		e.ReleaseItems();
		return i;
	}

	internal void InsertItem(int e, IdentifierPath i)
	{
		Insert(e, i);
	}

	internal IdentifierPath FirstOrNull()
	{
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

	internal int IndexOfItem(IdentifierPath e)
	{
		for (int i = 0; i < Count; i++)
			while (Context.CompareObjectNameLists(e, this[i]) == 0)
				return i;
		return -1;
	}

	internal int IndexOfName(string e)
	{
		IdentifierPath i = Context.FindAggregateWithPrefix(e);
		try
		{
			// A name the lookup cannot resolve is in no list.
			return i == null ? -1 : IndexOfItem(i);
		}
		finally
		{
			// The looked-up path is released after the search.
			i?.ReleaseItems();
		}
	}

	internal void SortItems()
	{
		ForwardingComparer i = new ForwardingComparer();
		Sort(i);
	}

	internal int AddByName(string e)
	{
		DatasourceReference i = Context.FindReferenceWithPrefix(e);
		if (i == null)
			throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.cup(23460), SqlHelpers.UnknownNameText));
		return AddItem(i);
	}

	internal int AddNew(string e, bool i)
	{
		IdentifierPath l = new IdentifierPath(Context);
		// The path is added to the list before its name is set, so the returned index points to it
		// either way.
		int x = AddItem(l);
		l.AddNamedFirst(e, i);
		return x;
	}

	internal int AddNamedItem(string e)
	{
		return AddNew(e, false);
	}

	internal int AddFromText(string e)
	{
		IdentifierPath i = new IdentifierPath(Context);
		int x = AddItem(i);
		i.AddNameNow(e);
		return x;
	}

	internal void MoveItem(int e, int i)
	{
		SqlHelpers.MoveItem(this, e, i);
	}

	internal string ToXml(string e, string i)
	{
		System.Xml.XmlDocument l = new System.Xml.XmlDocument();
		l.AppendChild((System.Xml.XmlNode) BuildXmlElement(l, e, i));
		return l.OuterXml;
	}

	internal void LoadFromXmlText(string e, string i)
	{
		try
		{
			System.Xml.XmlDocument l = new System.Xml.XmlDocument();
			// A null resolver stops the loaded text from pulling in external resources; any
			// failure is rethrown as a build error that carries the parser's message.
			l.XmlResolver = null;
			System.Xml.XmlDocument y = l;
			string ew = i;
			while (y != null)
			{
				y.LoadXml(ew);
				break;
			}
			if (l.DocumentElement != null)
				LoadItemsFromXml(l.DocumentElement, e);
		}
		catch (System.Exception x)
		{
			throw new BuildException(string.Format(SqlHelpers.TextResources.GetText(StringTable.cup(23480), SqlHelpers.XmlLoadErrorText), x.Message), x);
		}
	}

	internal System.Xml.XmlElement BuildXmlElement(System.Xml.XmlDocument e, string i, string l)
	{
		System.Xml.XmlElement @as = e.CreateElement(i);
		for (int by = 0; by < Count; by++)
			@as.AppendChild((System.Xml.XmlNode) this[by].CreateXmlElement(e, l, SqlHelpers.XmlPathItemTag));
		return @as;
	}

	internal void LoadItemsFromXml(System.Xml.XmlElement e, string i)
	{
		ClearAll();
		for (int l = 0; l < e.ChildNodes.Count; l++)
		{
			System.Xml.XmlElement x = e.ChildNodes[l] as System.Xml.XmlElement;
			while (x != null)
			{
				if (x.Name != i)
					break;
				IdentifierPath y = new IdentifierPath(Context);
				y.LoadFromXml(x, SqlHelpers.XmlPathItemTag);
				AddItem(y);
				break;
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
	internal ExtendedPathList(MetadataCache e) : base(e)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	internal IdentifierPath CreateAndAdd()
	{
		IdentifierPath e = new IdentifierPath(Context);
		AddItem(e);
		return e;
	}
}

////////////////////////////////////////////////////////////////////////////
//SCALAR-EXPRESSION
internal class Expression: ExtendableNode
{
	////////////////////////////////////////////////////////////////////////
	//Constructor
	internal Expression(MetadataCache e) : base(e)
	{

	}

	////////////////////////////////////////////////////////////////////////
	//Methods
	internal Expression CloneTyped(MetadataCache e)
	{
		return (Expression) CloneForContext(e);
	}

	internal virtual void OnLink(Expression e)
	{
	}

	internal virtual void OnUnlink(Expression e)
	{
	}

	internal virtual bool IsComplex()
	{
		return false;
	}

	internal virtual Expression CreateRelation(out Expression e)
	{
		// The new comparison holds this expression on the left, and the out value is set to this
		// expression.
		Expression i = new ComparisonExpression(Context, this, StringTable.cup(23140));
		ExpressionBuilder l = new ExpressionBuilder(Context);
		l.AddStringFlagged(StringTable.cup(23433), false, 2);
		((ComparisonExpression) i).RExpression = l;
		e = this;
		return i;
	}

	internal virtual void EmitWithContext(TextFormatter e, TransitionSettings i, LineOptions l, int x)
	{
		Render(e, i);
	}

	protected override void RemoveReferencesToDatasourceInternal(ColumnContainer fs)
	{
	}
}
