/*
 * Defines the syntax-tree nodes for SQL queries, and each node writes its own SQL text to a
 * TextFormatter in ExecuteExtensionCore. LiteralNodeList keeps child nodes in order in an
 * ArrayList and releases them when they are removed. QueryBase wraps those items between an
 * optional WITH clause and an ORDER BY clause, and SelectQuery writes its clauses one after
 * another in a fixed order. Nodes register their child fields by name through reflection in
 * GetASTFields. DeferredQuery stores no items and builds a fresh tree whenever it is rendered or
 * cloned. The file ends with a Hashtable that returns a default for missing values and a small
 * parameter record.
 */
using System;
using System.Collections;

using ActiveDatabaseSoftware.ActiveQueryBuilder.v1;

/// <summary>
/// Contains various expressions including columns and nested queries.
/// </summary>
internal class LiteralNodeList : LiteralTextNode
{
	/// <summary>
	/// Returns number of list subitems.
	/// </summary>
	internal int Count
	{
		get
		{
			// Goes through the virtual GetNodeCount, so a subclass that keeps no items, such as
			// DeferredQuery, reports its own count here, and every loop over Count in this class
			// follows it.
			return GetNodeCount();
		}
	}

	/// <summary>
	/// Returns subitem at the specified position.
	/// </summary>
	internal LiteralTextNode this[int index]
	{
		get
		{
			// Dispatches to the virtual GetNode; with the base storage, an index outside 0 to
			// Count-1 throws from the ArrayList.
			return GetNode(index);
		}
	}

	/// <summary>
	/// Holds the child nodes in insertion order. Clear, RemoveNodeItem and RemoveNodeAt release an
	/// item as it leaves, while TakeNode hands it back to the caller without releasing it.
	/// </summary>
	private ArrayList items = new ArrayList();

	/// <summary>
	/// Initializes a new instance of the LiteralNodeList class.
	/// </summary>
	internal LiteralNodeList(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	/// <summary>
	/// Returns subitem at the specified position.
	/// </summary>
	protected virtual LiteralTextNode GetNode(int index)
	{
		return (LiteralTextNode) items[index];
	}

	/// <summary>
	/// Returns number of list subitems.
	/// </summary>
	protected virtual int GetNodeCount()
	{
		return items.Count;
	}

	/// <summary>
	/// Copies values from source node to this one.
	/// </summary>
	/// <param name="source">AST tree node whose values are retrieved.</param>
	internal override void Assign(object source)
	{
		base.Assign(source);

		// Items are copied only from another LiteralNodeList; for any other source only the base
		// values are taken and the current items stay. Each source item goes through
		// CloneForContext with this node's Context before it is added.
		if (source is LiteralNodeList)
		{
			// remove all nested elements
			Clear();

			// copy items from the source
			for (int index = 0; index < ((LiteralNodeList) source).Count; index++)
				AddNode((LiteralTextNode) ((LiteralNodeList) source)[index].CloneForContext(Context));
		}
	}

	/// <summary>
	/// Retrieves subexpressions from clause.
	/// </summary>
	/// <param name="children">Collection where results are added to.</param>
	internal override void GetMyChildren(ArrayList children)
	{
		base.GetMyChildren(children);

		// Children from base fields come first; this list's items are inserted right after the
		// fields of LiteralNodeList type, so the reflected field order stays ahead of list items.
		int position = CountChildFieldsOfType(typeof(LiteralNodeList));

		// Walking backwards and always inserting at the same position keeps the original order:
		// with items A, B, C and position 2, C goes in at 2, then B, then A, leaving A, B, C at
		// indexes 2 to 4.
		for(int i = Count - 1; i >= 0; i--)
			children.Insert(position, this[i]);
	}

	/// <summary>
	/// Writes a single item, enclosing nested lists in brackets.
	/// </summary>
	private void WriteItem(TextFormatter output, TransitionSettings options, LiteralTextNode node)
	{
		// Only nested lists get the opening and closing StringTable entries, each written through
		// WriteLine; the same pair wraps CommonTable's column list and subquery.
		if (node is LiteralNodeList)
			output.WriteLine(StringTable.GetString(23448));

		node.Render(output, options);

		if (node is LiteralNodeList)
			output.WriteLine(StringTable.GetString(23540));
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		// An empty list writes nothing. For three items the output is item 0, then for item 1 and
		// then item 2: options.Enabled, the item's own WriteTo output, options.Enabled again, and
		// the item through WriteItem.
		if (Count > 0)
			WriteItem(output, options, this[0]);

		for(int i = 1; i < Count; i++)
		{
			output.Write(options.Enabled);
			this[i].WriteTo(output, options);
			output.Write(options.Enabled);
			WriteItem(output, options, this[i]);
		}
	}

	/// <summary>
	/// Appends a nested item.
	/// </summary>
	internal virtual int AddNode(LiteralTextNode newItem)
	{
		// Returns the ArrayList index of the new item, which equals the previous Count; null items
		// and duplicates are accepted as they are.
		return items.Add(newItem);
	}

	/// <summary>
	/// Removes a nested item and releases it.
	/// </summary>
	internal virtual int RemoveNodeItem(ExtendableNode item)
	{
		// Only the first occurrence is removed. When the item is not in the list, nothing is
		// released and -1 is returned; otherwise the index it had is returned.
		int index = items.IndexOf(item);

		if (index != -1)
		{
			items.RemoveAt(index);
			// A null entry can be found and removed, and this check skips Release for it.
			if (item != null)
				item.Release();
		}
		
		return index;
	}

	/// <summary>
	/// Removes nested item at the specified position.
	/// </summary>
	internal virtual void RemoveNodeAt(int index)
	{
		// The item is read through the indexer first, so an out-of-range index throws before
		// anything is released or removed.
		ExtendableNode node = this[index];

		if (node != null)
			node.Release();

		items.RemoveAt(index);
	}

	/// <summary>
	/// Removes a nested item.
	/// </summary>
	internal virtual LiteralTextNode TakeNode(LiteralTextNode item)
	{
		// Unlike RemoveNodeItem, the node is not released, and ownership passes to the caller. If
		// the item is absent, IndexOf gives -1 and the indexer throws before the list changes.
		LiteralTextNode foundItem = (LiteralTextNode) items[items.IndexOf(item)];
		items.Remove(item);
		return foundItem;
	}

	/// <summary>
	/// Removes a nested item at the specified position.
	/// </summary>
	internal virtual LiteralTextNode TakeNode(int index)
	{
		// Same handover without release as the overload above; an invalid index throws from the
		// ArrayList.
		LiteralTextNode foundItem = (LiteralTextNode) items[index];
		items.RemoveAt(index);
		return foundItem;
	}

	/// <summary>
	/// Removes all nested nodes.
	/// </summary>
	internal virtual void Clear()
	{
		// Every non-null item is released before the storage is emptied; nodes taken out earlier
		// with TakeNode are no longer in the list and are untouched.
		for(int i = 0; i < Count; i++)
		{
			LiteralTextNode node = this[i];
		
			if (node != null)
				node.Release();
		}

		items.Clear();
	}

	/// <summary>
	/// Returns first select query in list.
	/// </summary>
	internal virtual SelectQuery FindSelectNode()
	{
		SelectQuery result = null;
		// Searches depth first in list order: a nested list is searched recursively and, if it
		// yields nothing, the loop moves on. The first item that is not a list ends the search and
		// is cast to SelectQuery, so a null item returns null and an item of another type throws
		// InvalidCastException.
		for (int index = 0; index < Count; index++)
		{
			LiteralTextNode nodeItem = this[index];
			if (nodeItem is LiteralNodeList)
			{
				result = ((LiteralNodeList) nodeItem).FindSelectNode();
				if (result != null)
					return result;
			}
			else 
				return (SelectQuery) nodeItem;
		}
		return result;
	}
}

/// <summary>
/// Represents a query with an optional WITH clause and ORDER BY clause.
/// </summary>
internal class QueryBase : LiteralNodeList
{
	/// <summary>
	/// Written before the list items by EmitWithClause and followed by options.Enabled; null writes
	/// nothing.
	/// </summary>
	internal RecursiveCte WithClause;
	/// <summary>
	/// Written after the list items by EmitOrderBy; null writes nothing.
	/// </summary>
	internal ClauseList OrderBy;

	internal QueryBase(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	/// <summary>
	/// Retrieves fields for specific AST element.
	/// </summary>
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		// Each field is looked up by name with SqlHelpers.ReflectionFlags and added after the base
		// class fields, because base.GetASTFields runs first.
		fields.AddField(typeof(QueryBase).GetField(StringTable.GetString(22835), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(QueryBase).GetField(StringTable.GetString(22788), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		// The WITH clause, the list items and ORDER BY are written in this order.
		EmitWithClause(output, options);
		EmitBaseSql(output, options);
		EmitOrderBy(output, options);
	}

	internal void EmitWithClause(TextFormatter output, TransitionSettings options)
	{
		if (WithClause != null)
		{
			WithClause.Render(output, options);
			output.Write(options.Enabled);
		}
	}

	internal void EmitBaseSql(TextFormatter output, TransitionSettings options)
	{
		// Calls LiteralNodeList's rendering directly rather than the virtual method, so the WITH
		// and ORDER BY parts of this override are not written a second time.
		base.ExecuteExtensionCore(output, options);
	}

	internal void EmitOrderBy(TextFormatter output, TransitionSettings options)
	{
		if (OrderBy != null)
		{
			// Every clause writer in this file brackets its body with AddWidth(options.Mode) and
			// RemoveWidth, and a new clause should keep that pair.
			output.Write(options.Enabled);
			OrderBy.WriteGroupClause(output, options);
			output.AddWidth(options.Mode);
			output.Write(options.Reverse);
			OrderBy.WriteWithFilter(output, options, options.Tail);
			output.RemoveWidth();
		}
	}
}

internal sealed class SimpleQuery : QueryBase
{
	internal SimpleQuery(MetadataCache parsingContext) : base(parsingContext)
	{
	}
}

/// <summary>
/// Common class for row limiting clauses.
/// </summary>
internal class TopBase : ExtendableNode
{
	/// <summary>
	/// Optional WithTiesClause; TopClause and TopPercentClause write it, while OffsetFetchClause
	/// never does.
	/// </summary>
	internal WithTiesClause WithTies;

	internal TopBase(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		// Looked up on GetType(), the runtime type, rather than typeof as QueryBase does; the
		// subclasses below do the same.
		fields.AddField(GetType().GetField(StringTable.GetString(22796), SqlHelpers.ReflectionFlags));
	}
}

/// <summary>
/// Represents a row limiting clause with count and skip values.
/// </summary>
internal sealed class OffsetFetchClause : TopBase
{
	public TermNode Count;
	public TermNode Skip;

	internal OffsetFetchClause(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(GetType().GetField(StringTable.GetString(22807), SqlHelpers.ReflectionFlags));
		fields.AddField(GetType().GetField(StringTable.GetString(22813), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		// The keyword is always written. Count follows only when it is set, and Skip is checked
		// only inside that branch, so a Skip without a Count produces only the keyword.
		output.WriteCased(StringTable.GetString(22995));

		if (Count != null)
		{
			output.Start();
			Count.Render(output, options);

			if (Skip != null)
			{
				output.Start();
				output.WriteCased(StringTable.GetString(22813));
				output.Start();
				Skip.Render(output, options);
			}
		}
	}
}

/// <summary>
/// Represents a SELECT clause in query.
/// </summary>
internal sealed class SelectQuery : LiteralTextNode
{
	public ProcedureParameterCollection SelectBuffer;
	internal SelectModeBase SelectMode;
	internal EntryList SelectItems;
	internal FromClause From;
	internal Expression Where;
	internal GroupByClause GroupBy;
	internal Expression Having;
	internal ClauseList OrderBy;

	/// <summary>
	/// Seven fields are registered in GetASTFields, after those of LiteralTextNode.
	/// </summary>
	internal SelectQuery(MetadataCache parsingContext) : base(parsingContext)
	{
		// The buffer is created with the node, so it is never null, and ReleaseWithBuffer disposes it
		// before releasing the node.
		SelectBuffer = new ProcedureParameterCollection(null, parsingContext);
	}

	/// <summary>
	/// Disposes SelectBuffer first and then releases the node itself.
	/// </summary>
	internal void ReleaseWithBuffer()
	{
		SelectBuffer.Dispose();
		Release();
	}

	/// <summary>
	/// Retrieves fields for specific AST element.
	/// </summary>
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(SelectQuery).GetField(StringTable.GetString(22808), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(SelectQuery).GetField(StringTable.GetString(22893), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(SelectQuery).GetField(StringTable.GetString(22707), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(SelectQuery).GetField(StringTable.GetString(22897), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(SelectQuery).GetField(StringTable.GetString(22911), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(SelectQuery).GetField(StringTable.GetString(22855), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(SelectQuery).GetField(StringTable.GetString(22788), SqlHelpers.ReflectionFlags));
	}

	/// <summary>
	/// Writes the query clauses one after another.
	/// </summary>
	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		// Only the SELECT part is unconditional; every later clause is skipped when its field is
		// null.
		EmitSelect(output, options);
		EmitFrom(output, options);
		EmitWhere(output, options);
		EmitGroupBy(output, options);
		EmitHaving(output, options);
		EmitOrderByClause(output, options);
	}

	internal void EmitSelect(TextFormatter output, TransitionSettings options)
	{
		// The keyword, select mode and select list share one AddWidth/RemoveWidth bracket. When
		// options.Reverse is set, BeginBlock takes the place of the Start that EmitSelectList
		// would otherwise write before the first item.
		output.WriteCased(StringTable.GetString(22860));
		output.AddWidth(options.Mode);
		EmitSelectMode(output, options);

		if (options.Reverse)
			output.BeginBlock();

		EmitSelectList(output, options);
		output.RemoveWidth();
	}

	internal void EmitSelectList(TextFormatter output, TransitionSettings options)
	{
		// A null or empty item list writes nothing, not even the Start separator.
		if (SelectItems == null || SelectItems.Count <= 0)
			return;

		if (!options.Reverse)
			output.Start();

		// Builds the separator placed between select items: an optional leading Nop when
		// options.Speed.Wrapped is set, the StringTable keyword, then a Nop when
		// options.Speed.Visible is set or AddTwo otherwise.
		NodeList separator = new NodeList(Context);
		try
		{
			if (options.Speed.Wrapped)
				separator.AddNop();

			separator.AddKeywordNow(StringTable.GetString(23542));

			if (options.Speed.Visible)
				separator.AddNop();
			else
				separator.AddTwo();

			SelectItems.AcceptWithSeparator(output, options, separator);
		}
		finally
		{
			// Runs even if rendering throws, so the temporary separator's items are always
			// released.
			separator.ReleaseItems();
		}
	}

	internal void EmitFrom(TextFormatter output, TransitionSettings options)
	{
		if (From != null)
		{
			// FROM and WHERE pass 0 as the second argument to Emit, while GROUP BY, HAVING and
			// ORDER BY pass 1.
			output.Emit(options.Enabled, 0);
			output.WriteCased(StringTable.GetString(22707));
			output.AddWidth(options.Mode);
			output.Write(options.Reverse);
			From.Render(output, options);
			output.RemoveWidth();
		}
	}

	internal void EmitWhere(TextFormatter output, TransitionSettings options)
	{
		if (Where != null)
		{
			output.Emit(options.Enabled, 0);
			output.WriteCased(StringTable.GetString(22897));
			output.AddWidth(options.Mode);
			output.Write(options.Reverse);
			// The WHERE condition gets options.Curve as its context, and HAVING below gets
			// options.Gain.
			Where.EmitWithContext(output, options, options.Curve, 0);
			output.RemoveWidth();
		}
	}

	internal void EmitGroupBy(TextFormatter output, TransitionSettings options)
	{
		if (GroupBy != null)
		{
			output.Emit(options.Enabled, 1);
			// GroupBy writes its own keyword through WriteKeyword rather than a fixed StringTable
			// entry, as OrderBy does with WriteGroupClause.
			GroupBy.WriteKeyword(output, options);
			output.AddWidth(options.Mode);
			output.Write(options.Reverse);
			GroupBy.Render(output, options);
			output.RemoveWidth();
		}
	}

	internal void EmitHaving(TextFormatter output, TransitionSettings options)
	{
		if (Having != null)
		{
			output.Emit(options.Enabled, 1);
			output.WriteCased(StringTable.GetString(22855));
			output.AddWidth(options.Mode);
			output.Write(options.Reverse);
			Having.EmitWithContext(output, options, options.Gain, 0);
			output.RemoveWidth();
		}
	}

	internal void EmitOrderByClause(TextFormatter output, TransitionSettings options)
	{
		if (OrderBy != null)
		{
			// Same steps as QueryBase.EmitOrderBy, except that it starts with
			// Emit(options.Enabled, 1) rather than Write(options.Enabled).
			output.Emit(options.Enabled, 1);
			OrderBy.WriteGroupClause(output, options);
			output.AddWidth(options.Mode);
			output.Write(options.Reverse);
			OrderBy.WriteWithFilter(output, options, options.Tail);
			output.RemoveWidth();
		}
	}

	internal void EmitSelectMode(TextFormatter output, TransitionSettings options)
	{
		// A null mode writes nothing; otherwise Start is written and the mode renders itself.
		if (SelectMode != null)
		{
			output.Start();
			SelectMode.Render(output, options);
		}
	}
}

/// <summary>
/// Common class for select modes.
/// </summary>
internal class SelectModeBase : ExtendableNode
{
	internal SelectModeBase(MetadataCache parsingContext) : base(parsingContext)
	{
	}
}

internal sealed class SelectModeAll : SelectModeBase
{
	internal SelectModeAll(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	/// <summary>
	/// Each mode that overrides rendering writes Start and then one StringTable keyword.
	/// </summary>
	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		output.Start();
		output.WriteCased(StringTable.GetString(23399));
	}
}

/// <summary>
/// Has no ExecuteExtensionCore override, so it adds no keyword of its own.
/// </summary>
internal sealed class SelectModeDefault : SelectModeBase
{
	internal SelectModeDefault(MetadataCache parsingContext) : base(parsingContext)
	{
	}
}

internal sealed class SelectModeTop : SelectModeBase
{
	internal SelectModeTop(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		output.Start();
		output.WriteCased(StringTable.GetString(23450));
	}
}

internal sealed class SelectModeUnique : SelectModeBase
{
	internal SelectModeUnique(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		output.Start();
		output.WriteCased(StringTable.GetString(22869));
	}
}

internal sealed class SelectModeAllRows : SelectModeBase
{
	internal SelectModeAllRows(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		output.Start();
		output.WriteCased(StringTable.GetString(23533));
	}
}

/// <summary>
/// Represents a row limiting clause with an optional starting value.
/// </summary>
internal class TopClause : TopBase
{
	/// <summary>
	/// Passed to ApplyExtender unconditionally, unlike Starting and WithTies, which are checked for
	/// null first.
	/// </summary>
	internal Expression Count;
	public TermNode Starting;

	internal TopClause(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(GetType().GetField(StringTable.GetString(22807), SqlHelpers.ReflectionFlags));
		fields.AddField(GetType().GetField(StringTable.GetString(22873), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		// Writes the keyword, then Count, then an optional Starting part made of two keywords and
		// the term, then an optional WithTiesClause, with Start between each piece.
		output.WriteCased(StringTable.GetString(24224));
		output.Start();
		ApplyExtender(Count, output, options);

		if (Starting != null)
		{
			output.Start();
			// This keyword pair is the same one StartingAtClause writes before its term.
			output.WriteCased(StringTable.GetString(22873));
			output.Start();
			output.WriteCased(StringTable.GetString(24236));
			output.Start();
			Starting.Render(output, options);
		}

		if (WithTies != null)
		{
			output.Start();
			WithTies.Render(output, options);
		}
	}
}

/// <summary>
/// Represents a row limiting clause given in percents.
/// </summary>
internal sealed class TopPercentClause : TopClause
{
	internal TopPercentClause(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	/// <summary>
	/// Replaces TopClause's rendering: after Count it writes a fixed StringTable keyword and never
	/// writes Starting, even if that inherited field is set.
	/// </summary>
	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		output.WriteCased(StringTable.GetString(24224));
		output.Start();
		ApplyExtender(Count, output, options);
		output.Start();
		output.WriteCased(StringTable.GetString(24233));

		if (WithTies != null)
		{
			output.Start();
			WithTies.Render(output, options);
		}
	}
}

internal sealed class StartingAtClause : ExtendableNode
{
	public TermNode StartingAt;

	internal StartingAtClause(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(GetType().GetField(StringTable.GetString(24241), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		output.WriteCased(StringTable.GetString(22873));
		output.Start();
		output.WriteCased(StringTable.GetString(24236));
		output.Start();
		// The term is the only field registered for this node.
		ApplyExtender(StartingAt, output, options);
	}
}

internal sealed class WithTiesClause : ExtendableNode
{
	internal WithTiesClause(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		// Two StringTable keywords separated by Start; the node has no fields of its own.
		output.WriteCased(StringTable.GetString(24250));
		output.Start();
		output.WriteCased(StringTable.GetString(24193));
	}
}

/// <summary>
/// Represents a query whose tree is generated on demand.
/// </summary>
internal abstract class DeferredQuery : QueryBase
{
	/// <summary>
	/// Each call builds a new tree. Render disposes its tree after writing, while CloneInternal
	/// hands the tree built for the requested context to the caller.
	/// </summary>
	internal abstract QueryBase GenerateASTTree(MetadataCache sqlContext);

	internal DeferredQuery(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	internal DeferredQuery(MetadataCache parsingContext, object source, QueryNode owner, QueryBase query) : base(parsingContext)
	{
	}

	protected override QueryNode CloneInternal(MetadataCache sqlContext)
	{
		return GenerateASTTree(sqlContext);
	}

	/// <summary>
	/// The node stores no items: GetNode returns null and GetNodeCount returns 0, so inherited
	/// loops over Count do nothing.
	/// </summary>
	protected override LiteralTextNode GetNode(int index)
	{
		return null;
	}

	protected override int GetNodeCount()
	{
		return 0;
	}

	internal override void Assign(object source)
	{
		// Assign and AddNode throw BuildException, so the node can be neither filled from another
		// node nor extended; the removal methods below do nothing and report -1 or null.
		throw new BuildException(StringTable.GetString(24204));
	}

	internal override void Render(TextFormatter output, TransitionSettings options)
	{
		// The generated tree is rendered in place of this node, and the using block disposes it
		// when rendering ends or throws.
		using (QueryBase tree = GenerateASTTree(Context))
		{
			tree.Render(output, options);
		}
	}

	/// <summary>
	/// Hides the inherited Count with the same result, since both go through GetNodeCount, which
	/// returns 0 here.
	/// </summary>
	internal new int Count
	{
		get
		{
			return GetNodeCount();
		}
	}

	internal override int AddNode(LiteralTextNode newItem)
	{
		throw new BuildException(StringTable.GetString(24262));
	}

	internal override int RemoveNodeItem(ExtendableNode item)
	{
		return -1;
	}

	internal override void RemoveNodeAt(int index)
	{
	}

	internal override LiteralTextNode TakeNode(LiteralTextNode item)
	{
		return null;
	}

	internal override LiteralTextNode TakeNode(int index)
	{
		return null;
	}

	internal override void Clear()
	{
	}

	/// <summary>
	/// Reports no children at all, not even base class fields such as WithClause and OrderBy,
	/// because base.GetMyChildren is not called.
	/// </summary>
	internal override void GetMyChildren(ArrayList children)
	{
	}

	internal override SelectQuery FindSelectNode()
	{
		return null;
	}
}

namespace ActiveDatabaseSoftware.ActiveQueryBuilder.v1
{
	/// <summary>
	/// Declared inside the namespace, so it refers to the global-namespace types through global::.
	/// </summary>
	internal class SQLType : global::ExtendableNode
	{
		internal SQLType(global::MetadataCache parsingContext) : base(parsingContext)
		{
		}
	}
}

/// <summary>
/// Represents a data type given as a list of tokens.
/// </summary>
internal sealed class TokenListType : SQLType
{
	public NodeList Tokens;

	internal TokenListType(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(TokenListType).GetField(StringTable.GetString(24127), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		// A null token list writes nothing.
		if (Tokens != null)
			Tokens.Render(output, options);
	}
}

/// <summary>
/// Represents a data type given by its name.
/// </summary>
internal sealed class TypeNameClause : SQLType
{
	internal IdentifierPath TypeName;

	internal TypeNameClause(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(TypeNameClause).GetField(StringTable.GetString(24068), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		ApplyExtender(TypeName, output, options);
	}
}

internal sealed class TypedValue : SQLType
{
	/// <summary>
	/// Fully qualified because the field shares its name with the SQLType base type; the class adds
	/// no rendering of its own.
	/// </summary>
	internal ActiveDatabaseSoftware.ActiveQueryBuilder.v1.SQLType SQLType;

	internal TypedValue(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(TypedValue).GetField(StringTable.GetString(24079), SqlHelpers.ReflectionFlags));
	}
}

/// <summary>
/// Represents a with clause in ANSI SQL 99 queries.
/// </summary>
internal sealed class RecursiveCte : NodeList
{
	/// <summary>
	/// Encapsulates "recursive" keyword.
	/// </summary>
	public RawTextNode Recursive;

	internal RecursiveCte(MetadataCache parsingContext) : base(parsingContext)
	{
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(RecursiveCte).GetField(StringTable.GetString(24087), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		output.WriteCased(StringTable.GetString(24250));

		if (Recursive != null)
		{
			output.Start();
			Recursive.Render(output, options);
		}

		// The two try/finally blocks make sure the separator is released and the width removed
		// even if an item throws. The separator is the keyword followed by a Nop.
		output.AddWidth(options.Mode);
		try
		{
			output.Write(options.Reverse);
			NodeList separator = new NodeList(Context);
			try
			{
				separator.AddKeywordNow(StringTable.GetString(23542));
				separator.AddNop();
				AcceptWithSeparator(output, options, separator);
			}
			finally
			{
				separator.ReleaseItems();
			}
		}
		finally
		{
			output.RemoveWidth();
		}
	}
}

/// <summary>
/// Encapsulates ANSI SQL 99 common table expression.
/// </summary>
internal sealed class CommonTable : ExtendableNode
{
	/// <summary>
	/// Created with the node; ReleaseWithBuffer disposes it before Release, as SelectQuery does
	/// with SelectBuffer.
	/// </summary>
	public ProcedureParameterCollection SqlBuffer;
	public QuotableIdentifier Name;
	public TypedNodeList ColumnNamesList;
	internal QueryBase SubQuery;

	internal CommonTable(MetadataCache parsingContext) : base(parsingContext)
	{
		// The buffer is created with the node and disposed in ReleaseWithBuffer before the node is
		// released.
		SqlBuffer = new ProcedureParameterCollection(null, Context);
	}

	internal void ReleaseWithBuffer()
	{
		SqlBuffer.Dispose();
		Release();
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(CommonTable).GetField(StringTable.GetString(23444), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(CommonTable).GetField(StringTable.GetString(22652), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(CommonTable).GetField(StringTable.GetString(23364), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter output, TransitionSettings options)
	{
		// Writes the name, an optional bracketed column list, then Start, a level-three keyword
		// and the bracketed subquery. The subquery receives output.Suffix as its settings instead
		// of options.
		ApplyExtender(Name, output, options);
		
		if (ColumnNamesList != null)
		{
			output.WriteLine(StringTable.GetString(23448));
			output.AddWidth(options.Mode);

			NodeList separator = new NodeList(Context);
			// Column names are separated by the keyword followed by AddTwo, the same form
			// SelectQuery uses when options.Speed.Visible is off.
			separator.AddKeywordNow(StringTable.GetString(23542));
			separator.AddTwo();
			ColumnNamesList.AcceptWithSeparator(output, options, separator);
			separator.ReleaseItems();

			output.RemoveWidth();
			output.WriteLine(StringTable.GetString(23540));
		}

		output.Start();
		output.WriteLevelThree(StringTable.GetString(23117));
		output.WriteLine(StringTable.GetString(23448));
		output.AddWidth(options.Mode);
		ApplyExtender(SubQuery, output, output.Suffix);
		output.RemoveWidth();
		output.WriteLine(StringTable.GetString(23540));
	}
}

/// <summary>
/// Hashtable that returns a default value for missing keys.
/// </summary>
internal sealed class DefaultingHashtable : Hashtable
{
	/// <summary>
	/// Returned in place of null lookups; it stays 0 until set.
	/// </summary>
	private int defaultValue;

	internal int DefaultValue
	{
		get
		{
			return defaultValue;
		}
		set
		{
			defaultValue = value;
		}
	}

	public override object this[object key]
	{
		get
		{
			// A missing key and a key stored with null both give DefaultValue: with DefaultValue
			// 5, reading "x" that was never added returns a boxed 5. No entry is created, so Count
			// and ContainsKey do not change, and a null key still throws from Hashtable.
			object value = base[key];
			if (value == null)
				return DefaultValue;
			return value;
		}
		set
		{
			base[key] = value;
		}
	}

	public DefaultingHashtable()
	{
	}
}

/// <summary>
/// Plain holder whose three fields stay 0 and null until assigned.
/// </summary>
internal sealed class QueryParameter
{
	internal int ParamPosition;
	internal Bounds ParamType;
	internal string ParamName;

	public QueryParameter()
	{
	}
}
