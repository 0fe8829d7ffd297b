/*
 * Defines the abstract base for SQL dialect providers. It is a component that describes a dialect
 * through virtual feature flags, quote strings and operator lists, builds its scanner and parser
 * from types that subclasses return, and hands metadata loading to the connection source held by a
 * MetadataCache. The base GetScannerClass and GetParserClass return null, so CreateScanner,
 * CreateParser, TryValidateSyntax and GetScannerTokenNames only work once a subclass overrides
 * them. A registry of node-type to extender-type pairs, backed by a per-type lookup cache that is
 * cleared on every change, resolves the nearest registered extender for a node class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

/// <summary>
/// Base class for all Syntax Providers
/// </summary>
[ToolboxItem(false)]
internal abstract class SqlSyntaxProvider : System.ComponentModel.Component
{
	#region Icons
	/// <summary>
	/// Static icon fields are shared by every provider instance and stay null until assigned;
	/// GetObjectIcon returns them as they are.
	/// </summary>
	internal static Image TableIcon;
	internal static Image ViewIcon;
	internal static Image ProcedureIcon;
	internal static Image FunctionIcon;
	internal static Image SynonymIcon;
	internal static Image SchemaIcon;
	#endregion

	/// <summary>
	/// Raised through RaiseChanged; nothing in this base class calls RaiseChanged itself.
	/// </summary>
	internal event EventHandler Changed;
	/// <summary>
	/// Raised from Dispose only on an explicit Dispose call, before the base component is disposed,
	/// and never from finalization.
	/// </summary>
	internal event EventHandler Disposing;

	#region Syntax Provider Description
	[Browsable(false)]
	internal string QuoteBegin
	{
		// Delegates to the virtual GetQuoteBegin, which defaults to a double quote, so a subclass
		// changes quoting by overriding the method rather than this property.
		get { return GetQuoteBegin(); }
	}

	[Browsable(false)]
	internal string QuoteEnd
	{
		get { return GetQuoteEnd(); }
	}

	[Browsable(false)]
	internal string SyntaxProviderDescription
	{
		get { return GetSyntaxProviderDescription(); }
	}
	#endregion

	#region Settings
	/// <summary>
	/// The DefaultValue attribute only informs designers and serialization. The value actually
	/// reported comes from GetIdentCaseSens.
	/// </summary>
	[DefaultValue(Attributes.CaseInsensitiveUpperCase)]
	internal virtual Attributes IdentCaseSens
	{
		// The base GetIdentCaseSens always returns CaseInsensitiveUpperCase, and the base
		// SetIdentCaseSens discards its argument. A subclass must override both methods for a
		// value assigned here to be kept.
		get { return GetIdentCaseSens(); }
		set { SetIdentCaseSens(value); }
	}

	[DefaultValue(false)]
	[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
	internal virtual bool DenyIntoClause
	{
		// The base always reports false and ignores assignments, so copying this setting between
		// providers only has an effect in a subclass that overrides it.
		get { return false; }
		set { }
	}

	[DefaultValue(true)]
	internal virtual bool DetectServerVersion
	{
		get
		{
			// Cleared by the base DoDetectServerVersion once detection has run; IsDetectionSkipped
			// reads it inverted.
			return FDetectServerVersion;
		}
		set
		{
			// Goes through the virtual SetDetectServerVersion, so a subclass can react to the
			// change besides storing the flag.
			SetDetectServerVersion(value);
		}
	}

	[DefaultValue(false)]
	internal bool IsExtended
	{
		get
		{
			return FIsExtended;
		}
		set
		{
			FIsExtended = value;
		}
	}
	#endregion
	#region Manipulation with a Extender
	/// <summary>
	/// It describes relations between syntax provider node components and extender node components
	/// </summary>
	private readonly List<TypePair> FNodeExtenderClasses = new List<TypePair>();
	#endregion
	#region Syntax Providers
	/// <summary>
	/// Starts true to match the DefaultValue(true) attribute on DetectServerVersion.
	/// </summary>
	private bool FDetectServerVersion = true;

	protected SqlSyntaxProvider()
		: base()
	{

	}

	protected override void Dispose(bool disposing)
	{
		// Skipped during finalization, so Disposing subscribers are not called from the finalizer
		// thread.
		if (disposing)
		{
			if (Disposing != null)
			{
				Disposing(this, EventArgs.Empty);
			}
		}
		base.Dispose(disposing);
	}

	~SqlSyntaxProvider()
	{ }

	internal virtual SqlSyntaxProvider Clone()
	{
		// Activator.CreateInstance(Type) needs a public parameterless constructor on the concrete
		// subclass, otherwise it throws MissingMethodException. The constructor here is protected
		// and cannot serve.
		SqlSyntaxProvider res = (SqlSyntaxProvider)Activator.CreateInstance(this.GetType());
		// Clone copies only IdentCaseSens and DenyIntoClause. CopySettingsFrom additionally
		// carries DetectServerVersion and IsExtended.
		res.IdentCaseSens = IdentCaseSens;
		res.DenyIntoClause = DenyIntoClause;
		return res;
	}

	internal void CopySettingsFrom(Component source)
	{
		// A source that is not a SqlSyntaxProvider, including null, leaves every setting unchanged
		// without an error.
		if (source is SqlSyntaxProvider)
		{
			IdentCaseSens = ((SqlSyntaxProvider)source).IdentCaseSens;
			DenyIntoClause = ((SqlSyntaxProvider)source).DenyIntoClause;
			DetectServerVersion = ((SqlSyntaxProvider)source).DetectServerVersion;
			IsExtended = ((SqlSyntaxProvider)source).IsExtended;
		}
	}

	protected void RegisterExtender(Type nodeClass, Type extenderClass)
	{
		// Looks up with fromParent false so that only an exact registration of the same node type
		// counts as a duplicate. A registration for a base class does not block one for a
		// subclass.
		if (FindExtenderClass(nodeClass, false) == null)
		{
			TypePair regInfo = new TypePair();
			regInfo.SourceType = nodeClass;
			regInfo.TargetType = extenderClass;
			FNodeExtenderClasses.Add(regInfo);
			// Cached ancestor lookups may now resolve to the new, nearer registration, so every
			// cached entry is dropped.
			FExtendersDictionary.Clear();
		}
		else
			throw new BuildException("Class " + nodeClass + " already registered in Or_OverloadBaseif its present");
	}

	protected void RegisterExtenders(Type[] nodeClasses, Type extenderClass)
	{
		for (int i = 0; i < nodeClasses.Length; i++)
		{
			// Registers the types in array order; a duplicate throws part-way, and the types
			// already added before it stay registered.
			RegisterExtender(nodeClasses[i], extenderClass);
		}
	}

	protected void UnregisterExtender(Type nodeClass)
	{
		// RegisterExtender rejects duplicates, so at most one entry matches. An unknown type
		// leaves both the list and the cache unchanged.
		for (int i = 0; i < FNodeExtenderClasses.Count; i++)
		{
			if (FNodeExtenderClasses[i].SourceType == nodeClass)
			{
				FNodeExtenderClasses.RemoveAt(i);
				// Clears the cache because cached lookups that resolved to the removed entry would
				// now be stale.
				FExtendersDictionary.Clear();
				break;
			}
		}
	}

	protected virtual Type GetScannerClass()
	{
		// Null here makes CreateScanner fail inside Activator.CreateInstance, so a concrete
		// provider overrides this with a Scanner subtype.
		return null;
	}

	internal Type ResolveScannerClass()
	{
		return GetScannerClass();
	}

	protected virtual Type GetParserClass()
	{
		// Null here makes CreateParser fail; a concrete provider returns a PathNavigator subtype
		// that has a (Scanner, MetadataCache) constructor.
		return null;
	}

	internal Type ResolveParserClass()
	{
		return GetParserClass();
	}
	#endregion
	#region Text Show Mode
	/// <summary>
	/// Hook run by CreateScanner on every new scanner before it is returned; the base leaves the
	/// scanner unchanged.
	/// </summary>
	protected virtual void SetScannerParams(Scanner scanner)
	{ }

	internal void ApplyScannerParams(Scanner scanner)
	{
		SetScannerParams(scanner);
	}

	/// <summary>
	/// Hook run by CreateParser on every new parser; the base leaves the parser unchanged.
	/// </summary>
	protected virtual void SetParserParams(PathNavigator parser)
	{ }
	internal void ApplyParserParams(PathNavigator parser)
	{
		SetParserParams(parser);
	}

	private bool FIsExtended = false;
	#endregion

	#region Extenders
	/// <summary>
	/// Takes no snapshot of the delegate, so a handler removed between the null check and the call
	/// is still invoked once.
	/// </summary>
	protected void RaiseChanged()
	{
		if (Changed != null)
		{
			Changed(this, System.EventArgs.Empty);
		}
	}

	protected virtual Attributes GetIdentCaseSens()
	{
		return Attributes.CaseInsensitiveUpperCase;
	}

	protected virtual void SetIdentCaseSens(Attributes Value)
	{ }

	internal virtual string GetQuoteBegin()
	{
		return "\"";
	}

	internal virtual string GetQuoteEnd()
	{
		return "\"";
	}

	/// <summary>
	/// Counts BaseType steps from nodeClass up to regNodeClass. For C deriving from B and B from A,
	/// GetNestLevel(C, A) is 2 and GetNestLevel(C, C) is 0. FindExtenderClass only calls it with a
	/// registered ancestor.
	/// </summary>
	private int GetNestLevel(Type nodeClass, Type regNodeClass)
	{
		int Result = 0;
		while (nodeClass != null && nodeClass != regNodeClass)
		{
			Result = Result + 1;
			nodeClass = nodeClass.BaseType;
		}
		return Result;
	}

	/// <summary>
	/// With fromParent false, only a registration for exactly nodeClass counts, and the cache is
	/// neither read nor written. With fromParent true, the registration for the nearest ancestor
	/// wins. For example, if C derives from B and B from A, and both A and B are registered, B is
	/// chosen (nest level 1 against 2). The result is cached per node type, including a null
	/// result, until a registration changes.
	/// </summary>
	internal virtual Type FindExtenderClass(Type nodeClass, bool fromParent)
	{
		Type extenderClass = null;

		if (fromParent)
		{
			Type regExtenderType;
			// The cache is only consulted for fromParent lookups, and a cached null is returned
			// like any other hit.
			if (FExtendersDictionary.TryGetValue(nodeClass, out regExtenderType))
				return regExtenderType;
		}

		int nestLevel = -1;

		for (int i = 0; i < FNodeExtenderClasses.Count; i++)
		{
			TypePair regInfo = FNodeExtenderClasses[i];

			// An exact registration returns at once, ahead of any ancestor match, and is not
			// written into the cache.
			if (regInfo.SourceType == nodeClass)
				return regInfo.TargetType;

			if (fromParent)
			{
				if (nodeClass == regInfo.SourceType || nodeClass.IsSubclassOf(regInfo.SourceType))
				{
					int newNestLevel = GetNestLevel(nodeClass, regInfo.SourceType);
					// Keeps the candidate with the smaller nest level, meaning the nearer
					// ancestor; the first match is taken unconditionally while extenderClass is
					// still null.
					if (extenderClass == null || nestLevel > newNestLevel)
					{
						extenderClass = regInfo.TargetType;
						nestLevel = newNestLevel;
					}
				}
			}
		}
		// Caches the outcome, including null when no ancestor is registered, so repeated misses
		// also skip the list scan.
		if (fromParent)
			FExtendersDictionary[nodeClass] = extenderClass;

		return extenderClass;
	}

	/// <summary>
	/// Maps node type to the resolved extender type for fromParent lookups only. It is emptied by
	/// RegisterExtender and UnregisterExtender.
	/// </summary>
	Dictionary<Type, Type> FExtendersDictionary = new Dictionary<Type, Type>();
	#endregion

	#region Aggregate functions
	internal virtual void GetStarAggregateNames(IdentifierPathList names)
	{
		// Each aggregate-name method clears the caller's list first, so its contents are replaced
		// rather than appended to.
		names.ClearAll();
		names.AddNew("*", false);
	}

	internal virtual void Get1ParamAggregateNames(IdentifierPathList names)
	{
		// The base dialect leaves this list empty.
		names.ClearAll();
	}

	internal virtual void GetPrefixed1ParamAggregateNames(IdentifierPathList names)
	{
		names.ClearAll();
		// Fills the list with five entries in this order. Each call rebuilds it from scratch after
		// ClearAll.
		names.AddNew("DISTINCT ", false);
		names.AddNew("*", false);
		names.AddNew("ALL ", false);
		names.AddNew("UNIQUE ", false);
		names.AddNew("*ALL ", false);
	}
	#endregion
	#region Operators
	/// <summary>
	/// Gets list of comparison operators.
	/// </summary>
	/// <param name="sl">List which is filled.</param>
	internal virtual void GetComparisonOperators(System.Collections.IList sl)
	{
		if (sl != null)
			sl.Clear();
		// Adds the six operators in this order after the optional Clear; callers get a list whose
		// contents are replaced.
		sl.Add("<");
		sl.Add("<=");
		sl.Add("<>");
		sl.Add(">");
		sl.Add(">=");
		sl.Add("=");
	}

	/// <summary>
	/// Gets list of union operators.
	/// </summary>
	internal virtual void GetUnionOperatorList(System.Collections.IList sl)
	{
		if (sl != null)
			sl.Clear();
		// Two entries, which ResolveUnionOperatorName also uses as the canonical spellings.
		sl.Add("UNION");
		sl.Add("UNION ALL");
	}

	internal string ResolveUnionOperatorName(string UnionKeyWord)
	{
		List<string> slKeyWords = new List<string>();
		// Compares lower-cased forms, so "union all" matches "UNION ALL" and the list's spelling
		// is returned. Input that matches no entry comes back unchanged.
		string lKeyWord = UnionKeyWord.ToLower();
		int k;
		// Works through the virtual GetUnionOperatorList, so a dialect that overrides the list
		// also changes which spellings are recognised here.
		GetUnionOperatorList(slKeyWords);
		for (k = 0; k < slKeyWords.Count; k++)
		{
			if (lKeyWord == slKeyWords[k].ToLower())
				return slKeyWords[k];
		}
		return UnionKeyWord;
	}
	#endregion

	#region General-purpose methods
	internal Image GetObjectIcon(string TypeName)
	{
		// Matching is on the upper-cased name, so "view" and "View" both select ViewIcon.
		// "PROCEDURE" and "STORED PROCEDURE" share ProcedureIcon, and any other name yields null.
		switch (TypeName.ToUpper())
		{
			case "TABLE":
				return SqlSyntaxProvider.TableIcon;
			case "VIEW":
				return SqlSyntaxProvider.ViewIcon;
			case "PROCEDURE":
				return SqlSyntaxProvider.ProcedureIcon;
			case "FUNCTION":
				return SqlSyntaxProvider.FunctionIcon;
			case "SYNONYM":
				return SqlSyntaxProvider.SynonymIcon;
			case "SCHEMA":
				return SqlSyntaxProvider.SchemaIcon;
			case "STORED PROCEDURE":
				return SqlSyntaxProvider.ProcedureIcon;
		}
		return null;
	}
	#endregion

	#region Identifiers Comparison
	internal virtual int FindFieldInFieldList(ColumnReferenceNode field, ProcedureParameterCollection fieldList)
	{
		// The first pass compares against each entry's Name using the context's object-name
		// comparison and returns the first index that matches.
		for (int i = 0; i < fieldList.Count; i++)
		{
			if (field.Context.IsSameObjectName(fieldList[i].Name, field))
			{
				return i;
			}
		}
		// The fallback only applies to a single-part reference. It compares the upper-cased text
		// with each non-empty Caption, for example "id" matching Caption "ID". When neither pass
		// matches, the result is -1.
		if (field.Count == 1)
		{
			string name = field[0].Text.ToUpper();
			for (int cnt = 0; cnt < fieldList.Count; cnt++)
			{
				if (!string.IsNullOrEmpty(fieldList[cnt].Caption) && fieldList[cnt].Caption.ToUpper() == name)
					return cnt;
			}
		}
		return -1;
	}

	private bool CheckListPair(ColumnReferenceNode Column, ArrayList l1, ArrayList l2)
	{
		// Requires l1 to be strictly longer than l2 and its first l2.Count items to compare equal,
		// so at least one item of l1 remains beyond the object's path. For example, l1 [dbo,
		// Orders, Id] against l2 [dbo, Orders] is true, while [Orders, Id] against the same l2 is
		// false.
		bool res = l1.Count > l2.Count;

		if (res)
		{
			for (int k = 0; k < l2.Count; k++)
			{
				res = Column.Context.CompareNamedObjects((TextNodeBase)l1[k], (TextNodeBase)l2[k]) == 0;
				if (!res)
					break;
			}
		}
		return res;
	}

	/// <summary>
	/// Returns how many leading parts of the column reference name the object, or -1 if none do.
	/// Single-part columns always give -1.
	/// </summary>
	internal virtual int IsColumnOfDBObject(ColumnReferenceNode column, DatasourceReference dbObject)
	{
		ArrayList l1, l2, prefixes, combined;

		if (column.Count > 1)
		{
			l2 = new ArrayList();
			l1 = new ArrayList();
			prefixes = new ArrayList();
			combined = new ArrayList();
			dbObject.CollectItems(l2);
			column.CollectItems(l1);
			// First alignment: the column's own parts must start with the object's full path, so
			// the result is l2.Count.
			if (CheckListPair(column, l1, l2))
				return l2.Count;

			// Second alignment: the items collected from the Filter are put in front of the column
			// parts. Only the column's share of the matched path is counted. For example, with one
			// filter item dbo, column [Orders, Id] and object [dbo, Orders], combined is [dbo,
			// Orders, Id], which matches, and the result is 2 - 1 = 1.
			column.Context.QueryContext.Filter.CollectItems(prefixes);
			combined.AddRange(prefixes);
			combined.AddRange(l1);

			if (CheckListPair(column, combined, l2))
				return l2.Count - prefixes.Count;

			// Third alignment: tries each SortOrder item in turn between the prefixes and the
			// column parts, and the first that matches wins. The inserted item is subtracted as
			// well, giving l2.Count - prefixes.Count - 1.
			for (int i = 0; i < column.Context.QueryContext.SortOrder.Count; i++)
			{
				combined.Clear();
				combined.AddRange(prefixes);
				combined.Add(column.Context.QueryContext.SortOrder[i]);
				combined.AddRange(l1);
				if (CheckListPair(column, combined, l2))
					return l2.Count - prefixes.Count - 1;
			}

			return -1;
		}
		else
		{
			return -1;
		}
	}
	#endregion

	internal virtual void ConnectionChanged(MetadataComponent metadataProvider)
	{
	}

	internal bool IsIdentCaseFolded()
	{
		// True for both case-insensitive settings, whereas IsNonQuotedIdentifiersToUpperCase is
		// true only for the upper-case one.
		return IdentCaseSens == Attributes.CaseInsensitiveUpperCase || IdentCaseSens == Attributes.CaseInsensitiveLowerCase;
	}

	internal virtual bool IsNonQuotedIdentifiersToUpperCase()
	{
		return IdentCaseSens == Attributes.CaseInsensitiveUpperCase;
	}

	internal virtual bool IsSupportANSIJoins()
	{
		return true;
	}

	internal virtual bool IsForceBinaryANSIJoins()
	{
		return false;
	}
	
	internal virtual bool IsSupportOracleJoins()
	{
		return false;
	}

	internal virtual bool IsSupportCrossJoin()
	{
		return true;
	}

	internal virtual bool IsSupportFullANSIJoin()
	{
		return true;
	}

	internal virtual bool IsUniversalExpressions()
	{
		return false;
	}

	internal virtual bool IsSupportAllTableFieldsSelection()
	{
		return true;
	}

	internal virtual bool IsSupportViews()
	{
		return true;
	}

	internal virtual bool IsSupportProcedures()
	{
		return false;
	}
	
	internal virtual bool IsSupportSynonyms()
	{
		return false;
	}

	internal virtual bool IsSupportUnions()
	{
		return true;
	}

	internal virtual bool IsSupportBracketsInUnions()
	{
		return true;
	}

	internal virtual bool IsSupportDerivedTables()
	{
		return true;
	}

	internal virtual bool IsSupportCTE()
	{
		return false;
	}

	internal virtual bool IsSupportRecursiveCTE()
	{
		return true;
	}

	internal virtual bool IsSupportNullOrdering()
	{
		return false;
	}

	internal virtual bool IsSupportSubQueryUnions()
	{
		return true;
	}

	internal virtual bool IsSupportSubQueryBracketsInUnions()
	{
		return true;
	}

	internal virtual bool IsSupportSubQueryDerivedTables()
	{
		return true;
	}

	internal virtual bool IsSupportSubQueryCTE()
	{
		return false;
	}

	internal virtual bool IsSupportDatabases()
	{
		return true;
	}

	internal virtual bool IsSupportSchemas()
	{
		return true;
	}

	internal virtual bool IsSupportEmptyBracketsInStoredProcs()
	{
		return true;
	}

	internal virtual bool IsSupportTransactSQLJoins()
	{
		return false;
	}

	internal virtual bool IsSupportGroupByStar()
	{
		return false;
	}

	internal virtual Type GetEditPropsFormClass(object forObj)
	{
		return null;
	}

	internal virtual string GetSyntaxProviderDescription()
	{
		return this.GetType().Name;
	}

	public override string ToString()
	{
		return GetSyntaxProviderDescription();
	}

	/// <summary>
	/// The metadata methods below read sqlContext.ConnectionSource without a null check, except the
	/// LoadMetadataFor and LoadFieldsForQuery methods, which throw BuildException when it is
	/// absent.
	/// </summary>
	internal virtual void GetDatabaseList(MetadataCache sqlContext, IdentifierPathList databaseList)
	{
		sqlContext.ConnectionSource.GetDatabaseList(sqlContext, databaseList);
	}

	internal virtual void LoadMetadataObjects(MetadataCache sqlContext, ItemCollection metadataContainer, FilterRuleList metadataFilter, IdentifierPath database)
	{
		sqlContext.ConnectionSource.LoadMetadataObjects(sqlContext, metadataContainer, metadataFilter, database);
	}

	internal virtual void LoadMetadataRelations(MetadataCache sqlContext, ItemCollection metadataContainer, FilterRuleList metadataFilter, IdentifierPath database)
	{
		sqlContext.ConnectionSource.LoadMetadataRelations(sqlContext, metadataContainer, metadataFilter, database);
	}

	internal virtual void LoadMetadataCustomAggregateNames(MetadataCache sqlContext, ItemCollection metadataContainer, IdentifierPath database)
	{
	}

	internal virtual IdentifierPath GetDefaultDatabaseName(MetadataCache sqlContext)
	{
		// Feature flags guard these lookups, so a dialect that returns false from
		// IsSupportDatabases gets a BuildException instead of a query to the connection.
		if (!IsSupportDatabases())
			throw new BuildException(SqlHelpers.TextResources.GetText("strExceptionSupportDatabases", SqlHelpers.DatabasesNotSupportedText));

		return sqlContext.ConnectionSource.GetDefaultDatabaseName(sqlContext);
	}

	internal virtual void GetDefaultSchemaNames(MetadataCache sqlContext, SchemaList defaultSchemaNames)
	{
		if (!IsSupportSchemas())
			throw new BuildException(SqlHelpers.TextResources.GetText("strExceptionSupportSchemas", SqlHelpers.SchemasNotSupportedText));

		sqlContext.ConnectionSource.GetDefaultSchemaNames(sqlContext, defaultSchemaNames);
	}

	internal virtual string CreateWrapperForStoredProc(string storedProcCallExpression)
	{
		return storedProcCallExpression;
	}

	internal virtual string GetQueryToLoadFieldsForObject(string fieldName, string objectExpression)
	{
		string name = fieldName;
		// A null or empty field name selects every column. For example, (null, "dbo.T") gives
		// "SELECT * FROM dbo.T ABCD where 1 = 0".
		if (string.IsNullOrEmpty(name))
			name = "*";

		// The WHERE 1 = 0 condition is never true, so the query returns no rows. ABCD is the alias
		// given to the object expression.
		return "SELECT " + name + " FROM " + objectExpression + " ABCD where 1 = 0";
	}

	internal virtual string GetQueryToLoadFieldsForProcedure(string fieldName, string procedureExpression, string parameters)
	{
		// Brackets are added when parameters are present or the dialect allows empty brackets. For
		// example, "sp" with no parameters becomes "sp()" by default, but stays "sp" if
		// IsSupportEmptyBracketsInStoredProcs returns false. Either way the call then passes
		// through CreateWrapperForStoredProc.
		if (!string.IsNullOrEmpty(parameters) || IsSupportEmptyBracketsInStoredProcs())
			return this.GetQueryToLoadFieldsForObject(fieldName, this.CreateWrapperForStoredProc(procedureExpression + "(" + parameters + ")"));
		else
			return this.GetQueryToLoadFieldsForObject(fieldName, this.CreateWrapperForStoredProc(procedureExpression));
	}

	internal virtual string GetQueryToLoadFieldsForSynonym(string fieldName, string synonymName)
	{
		return this.GetQueryToLoadFieldsForObject(fieldName, synonymName);
	}

	internal virtual string GetQueryToLoadFieldsForTable(string fieldName, string tableName)
	{
		return GetQueryToLoadFieldsForObject(fieldName, tableName);
	}

	internal virtual string GetQueryToLoadFieldsForView(string fieldName, string viewName)
	{
		return GetQueryToLoadFieldsForObject(fieldName, viewName);
	}

	internal bool TryValidateSyntax(string s, ref string errorMessage)
	{
		bool result = false;

		Scanner scanner = CreateScanner();
		scanner.Tokenize(s);
		// A fresh cache with no connection is enough for parsing; linking it back to this provider
		// lets the parser read the dialect's settings.
		MetadataCache sqlContext = new MetadataCache(null);
		sqlContext.DatabaseSource = this;

		PathNavigator parser = CreateParser(scanner, sqlContext);

		// The root node is AddRef'd here and released in the outer finally, and the pooled list is
		// returned in the inner one. Both hold even when parsing throws.
		RefNode node = SqlHelpers.NodeFactory.Create(null, 0);
		try
		{
			node.AddRef();
			RefNodeList nodes = SqlHelpers.NodeListPool.Acquire();
			try
			{
				nodes.AddRetained(node);
				parser.SetPath(nodes);
				parser.PruneBelow(nodes, SqlHelpers.PruneDepth);

				// A non-empty node list after pruning means the text parsed, and the result is
				// true.
				if (nodes.Count != 0)
				{
					result = true;
				}
				else
				{
					result = false;
					QueryParameter errorToken = null;
					// A Level of -1 means no failing token position is known, so no message is
					// built.
					if (parser.Level != -1)
						errorToken = scanner.GetToken(parser.Level);

					// errorMessage is only overwritten when the caller passed a non-null string
					// and a token was found; the format placeholders are filled from that token's
					// fields.
					if ((errorToken != null) && (errorMessage != null))
						errorMessage = string.Format(SqlHelpers.TextResources.GetText("strErrorAtPos", SqlHelpers.ErrorAtPosText) + ": " + SqlHelpers.TextResources.GetText("strParserError1", SqlHelpers.ParserErrorText), errorToken.ParamName, errorToken.ParamType.Third, errorToken.ParamType.Second);
				}
			}
			finally
			{
				SqlHelpers.NodeListPool.Return(nodes);
			}
		}
		finally
		{
			node.Release();
		}

		return result;
	}

	internal virtual QuotableIdentifier GetEmptySchemaName(MetadataCache sqlContext)
	{
		return null;
	}

	internal virtual ExportFormat IsSupportConectedServer(MetadataComponent metadataProvider)
	{
		return ExportFormat.True;
	}

	internal virtual bool IsOuterKeywordInLinksMandatory()
	{
		return false;
	}
	
	internal virtual bool IsInnerKeywordInLinksMandatory()
	{
		return true;
	}

	internal virtual void GetBuiltinFunctionNames(IdentifierPathList names)
	{
		names.ClearAll();
	}

	internal Scanner CreateScanner()
	{
		// Every call builds a new scanner and applies SetScannerParams; scanners are not shared or
		// cached.
		Scanner scanner = (Scanner)Activator.CreateInstance(GetScannerClass());
		SetScannerParams(scanner);
		return scanner;
	}

	internal PathNavigator CreateParser(Scanner scanner, MetadataCache sqlContext)
	{
		Type t = GetParserClass();
		// Activator passes the scanner and cache to a constructor of the parser type taking
		// (Scanner, MetadataCache); a type without one makes CreateInstance throw.
		PathNavigator parser = (PathNavigator)Activator.CreateInstance(t, scanner, sqlContext);
		SetParserParams(parser);
		return parser;
	}

	internal virtual void LoadMetadataForTable(MetadataCache sqlContext, FieldItem metadataTable)
	{
		if (sqlContext.ConnectionSource != null)
		{
			// With CanLoad set, this provider drives the load itself; otherwise the whole job goes
			// to the connection source's own LoadMetadataForTable.
			if (sqlContext.ConnectionSource.CanLoad)
			{
				metadataTable.BeginUpdate();
				try
				{
					// Fields already flagged Modified are left as they are, and nothing is
					// reloaded over them.
					if (!metadataTable.Fields.Modified)
					{
						metadataTable.Fields.BeginUpdate();
						try
						{
							metadataTable.Fields.ClearItems();
							// Reset after ClearItems so the reloaded fields count as unmodified
							// and a later call reloads them again.
							metadataTable.Fields.Modified = false;
							try
							{
								// The provider's server load and the connection's column load sit
								// in separate empty catches. A failure in either is swallowed and
								// does not stop the other; each may add to the same Fields
								// collection.
								LoadFieldsForTableFromServer(sqlContext, metadataTable);
							}
							catch { }
							try
							{
								sqlContext.ConnectionSource.LoadTableColumns(sqlContext, metadataTable);
							}
							catch { }
						}
						finally
						{
							// EndUpdate calls sit in finally blocks, pairing each BeginUpdate even
							// when a load throws past the catches.
							metadataTable.Fields.EndUpdate();
						}
					}
				}
				finally
				{
					metadataTable.EndUpdate();
				}
			}
			else
			{
				sqlContext.ConnectionSource.LoadMetadataForTable(sqlContext, metadataTable);
			}
		}
		else
		{
			throw new BuildException(
				SqlHelpers.TextResources.GetText("strCantLoadMetadataForTable", SqlHelpers.CantLoadMetadataText));
		}
	}

	internal virtual void LoadMetadataForView(MetadataCache sqlContext, LinkItem metadataView)
	{
		if (sqlContext.ConnectionSource != null)
		{
			// Same flow as LoadMetadataForTable, using the view hooks and the connection's
			// LoadViewColumns.
			if (sqlContext.ConnectionSource.CanLoad)
			{
				metadataView.BeginUpdate();
				try
				{
					if (!metadataView.Fields.Modified)
					{
						metadataView.Fields.BeginUpdate();
						try
						{
							metadataView.Fields.ClearItems();
							metadataView.Fields.Modified = false;
							try
							{
								LoadFieldsForViewFromServer(sqlContext, metadataView);
							}
							catch { }
							try
							{
								sqlContext.ConnectionSource.LoadViewColumns(sqlContext, metadataView);
							}
							catch { }
						}
						finally
						{
							metadataView.Fields.EndUpdate();
						}
					}
				}
				finally
				{
					metadataView.EndUpdate();
				}
			}
			else
			{
				sqlContext.ConnectionSource.LoadMetadataForView(sqlContext, metadataView);
			}
		}
		else
		{
			throw new BuildException(
				SqlHelpers.TextResources.GetText("strCantLoadMetadataForTable", SqlHelpers.CantLoadMetadataText));
		}
	}

	internal virtual void LoadMetadataForProcedure(MetadataCache sqlContext, ProcedureField metadataProcedure)
	{
		if (sqlContext.ConnectionSource != null)
		{
			if (sqlContext.ConnectionSource.CanLoad)
			{
				metadataProcedure.BeginUpdate();
				try
				{
					// Parameters load only while Parameters.Initialized is false, but the
					// result-field block that follows runs on every call, whatever the Modified
					// state.
					if (!metadataProcedure.Parameters.Initialized)
					{
						metadataProcedure.Fields.BeginUpdate();
						try
						{
							metadataProcedure.Fields.ClearItems();
							metadataProcedure.Fields.Modified = false;
							try
							{
								LoadParamsForProcedureFromServer(sqlContext, metadataProcedure);
							}
							catch { }
							try
							{
								sqlContext.ConnectionSource.LoadProcedureParameters(sqlContext, metadataProcedure);
							}
							catch { }
						}
						finally
						{
							metadataProcedure.Fields.EndUpdate();
						}
					}
					// Result fields are always cleared and reloaded, first from
					// LoadFieldsForProcedureFromServer and then from the connection's
					// LoadProcedureColumns, each in its own catch.
					metadataProcedure.Fields.BeginUpdate();
					try
					{
						metadataProcedure.Fields.ClearItems();
						metadataProcedure.Fields.Modified = false;
						try
						{
							LoadFieldsForProcedureFromServer(sqlContext, metadataProcedure);
						}
						catch { }
						try
						{
							sqlContext.ConnectionSource.LoadProcedureColumns(sqlContext, metadataProcedure);
						}
						catch { }
					}
					finally
					{
						metadataProcedure.Fields.EndUpdate();
					}
				}
				finally
				{
					metadataProcedure.EndUpdate();
				}
			}
			else
			{
				sqlContext.ConnectionSource.LoadMetadataForProcedure(sqlContext, metadataProcedure);
			}
		}
		else
		{
			throw new BuildException(
				SqlHelpers.TextResources.GetText("strCantLoadMetadataForTable", SqlHelpers.CantLoadMetadataText));
		}
	}

	/// <summary>
	/// The base adds no parameters; only the connection source's LoadProcedureParameters
	/// contributes in that case.
	/// </summary>
	internal virtual void LoadParamsForProcedureFromServer(MetadataCache sqlContext, ProcedureField metadataProcedure)
	{

	}

	internal virtual void LoadFieldsForProcedureFromServer(MetadataCache sqlContext, ProcedureField metadataProcedure)
	{
		LoadFieldsForObjectFromServer(sqlContext, metadataProcedure);
	}

	/// <summary>
	/// Shared fallback for the table, view, synonym and procedure field hooks; the base loads
	/// nothing, leaving all fields to the connection source.
	/// </summary>
	internal virtual void LoadFieldsForObjectFromServer(MetadataCache sqlContext, LinkedDataItem metadataObject)
	{

	}

	internal virtual void LoadMetadataForSynonym(MetadataCache sqlContext, MetadataSynonym metadataSynonym)
	{
		if (sqlContext.ConnectionSource != null)
		{
			// Same flow as LoadMetadataForTable, using the synonym hooks and the connection's
			// LoadSynonymColumns.
			if (sqlContext.ConnectionSource.CanLoad)
			{
				metadataSynonym.BeginUpdate();
				try
				{
					if (!metadataSynonym.Fields.Modified)
					{
						metadataSynonym.Fields.BeginUpdate();
						try
						{
							metadataSynonym.Fields.ClearItems();
							metadataSynonym.Fields.Modified = false;
							try
							{
								LoadFieldsForSynonymFromServer(sqlContext, metadataSynonym);
							}
							catch { }
							try
							{
								sqlContext.ConnectionSource.LoadSynonymColumns(sqlContext, metadataSynonym);
							}
							catch { }
						}
						finally
						{
							metadataSynonym.Fields.EndUpdate();
						}
					}
				}
				finally
				{
					metadataSynonym.EndUpdate();
				}
			}
			else
			{
				sqlContext.ConnectionSource.LoadMetadataForSynonym(sqlContext, metadataSynonym);
			}
		}
		else
		{
			throw new BuildException(
				SqlHelpers.TextResources.GetText("strCantLoadMetadataForTable", SqlHelpers.CantLoadMetadataText));
		}
	}

	internal virtual void LoadFieldsForTableFromServer(MetadataCache sqlContext, FieldItem metadataTable)
	{
		LoadFieldsForObjectFromServer(sqlContext, metadataTable);
	}

	internal virtual void LoadFieldsForViewFromServer(MetadataCache sqlContext, LinkItem metadataView)
	{
		LoadFieldsForObjectFromServer(sqlContext, metadataView);
	}

	internal virtual void LoadFieldsForSynonymFromServer(MetadataCache sqlContext, MetadataSynonym metadataSynonym)
	{
		LoadFieldsForObjectFromServer(sqlContext, metadataSynonym);
	}

	internal virtual void ResetCachedDefaultDatabaseName()
	{
	}

	/// <summary>
	/// Checks if type has a fixed precision
	/// </summary>
	internal virtual bool IsFixedSizeType(string type)
	{
		return false;
	}

	internal virtual bool IsVariablePrecisionType(string typeName)
	{
		// Case-insensitive comparison, so "varchar" and "Char" both count; every other type name
		// gives false.
		return String.Compare(typeName, "CHAR", true) == 0 ||
							 String.Compare(typeName, "VARCHAR", true) == 0;
	}

	internal virtual void LoadFieldsForQuery(MetadataCache sqlContext, string query, ProcedureParameterCollection fieldList)
	{
		if (sqlContext.ConnectionSource != null)
			sqlContext.ConnectionSource.LoadFieldsForQuery(sqlContext, query, fieldList);
		else
			throw new BuildException(
				SqlHelpers.TextResources.GetText("strCantLoadMetadataForTable", SqlHelpers.CantLoadMetadataText));
	}

	internal string[] GetScannerTokenNames()
	{
		// Builds a new scanner on each call just to read its keywords, so this also fails when
		// GetScannerClass returns null.
		return CreateScanner().GetKeywords();
	}

	internal virtual bool IsAsKeywordInExpressionAliasMandatory()
	{
		return false;
	}

	internal virtual bool IsAsKeywordInObjectAliasMandatory()
	{
		return false;
	}

	internal virtual string GetUpperCaseFunctionName()
	{
		return "UPPER";
	}

	internal virtual void GetSchemaList(MetadataCache sqlContext, SchemaList schemaList, string fromDatabase)
	{
		// Resolves the database name through FindAggregateWithPrefix, then uses the IdentifierPath
		// overload, which goes to the connection source.
		IdentifierPath databaseName = sqlContext.FindAggregateWithPrefix(fromDatabase);
		GetSchemaList(sqlContext, schemaList, databaseName);
	}

	internal virtual void GetSchemaList(MetadataCache sqlContext, SchemaList schemaList, IdentifierPath fromDatabase)
	{
		sqlContext.ConnectionSource.GetSchemaList(sqlContext, schemaList, fromDatabase);
	}

	protected virtual void SetDetectServerVersion(bool detectServerVersion)
	{
		FDetectServerVersion = detectServerVersion;
	}

	protected bool IsDetectionSkipped()
	{
		// True once detection has run through the base DoDetectServerVersion or has been turned
		// off by a setting.
		return !DetectServerVersion;
	}

	internal virtual void DoDetectServerVersion(MetadataComponent metadataProvider)
	{
		// Clearing the flag makes later IsDetectionSkipped calls return true, so detection in the
		// base runs at most once until DetectServerVersion is set again.
		DetectServerVersion = false;
	}

	internal virtual bool IsFromClauseMandatory()
	{
		return false;
	}

	internal virtual string GetSimpleEmptyFromSubquery()
	{
		// The inner SELECT yields one row holding a NULL column named ABCD, and the WHERE 1 = 0
		// filter removes it, so the subquery returns no rows.
		return "(SELECT * FROM (SELECT NULL AS ABCD) D WHERE 1 = 0)";
	}

	internal virtual string GetObjectNameSeparator()
	{
		return ".";
	}

	/// <summary>
	/// The base writes nothing to the builder here or in EndBuildWrapperForStoredProc.
	/// </summary>
	internal virtual void BeginBuildWrapperForStoredProc(TextFormatter builder, TransitionSettings format)
	{
	}

	internal virtual void EndBuildWrapperForStoredProc(TextFormatter builder, TransitionSettings format)
	{
	}
}
