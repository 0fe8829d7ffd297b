/*
 * Resolves names in a parsed SQL query tree: a TreeWalker pass reorders each node's children so
 * WITH clauses and FROM sources are walked before the parts that use them, then binds sources,
 * table references and column references when each node is left. A ScopeFrame chain carries two
 * lists: sources (common tables) and targets (column containers searched by name). Query and
 * select frames are marked when processed and rolled back in AfterVisit. Instance lists record
 * resolved common tables and containers, so a node walked twice is resolved once. Select lists are
 * then copied into select buffers, and parameters compared with a column take type details from
 * it.
 */
using System;
using System.Collections;

internal sealed class QueryResolver : TreeWalker
{
	/// <summary>
	/// Common tables already resolved. The list is created on first use and searched with IndexOf,
	/// so each lookup is linear.
	/// </summary>
	private ArrayList processedCommonTables;
	/// <summary>
	/// Containers already resolved. GetChildren and AfterVisit both check this list, so the first
	/// and second visit of a container behave differently.
	/// </summary>
	private ArrayList processedContainers;
	/// <summary>
	/// Passed unchanged to every CalcFieldList call.
	/// </summary>
	private bool calcAllFields;

	internal QueryResolver(bool calcAllFields)
	{
		this.calcAllFields = calcAllFields;
	}

	/// <summary>
	/// Returns the Column of the first unwrapped operand only when that operand is a
	/// ColumnReference with Column set. Otherwise, including for an empty operand, it returns null.
	/// </summary>
	private ColumnReferenceNode GetColumnOfExpression(Expression expression)
	{
		Expression operand = SqlHelpers.UnwrapFirstOperand(expression);
		if (operand == null)
		{
			return null;
		}
		if (operand is ColumnReference && ((ColumnReference)operand).Column != null)
		{
			return ((ColumnReference)operand).Column;
		}
		return null;
	}

	/// <summary>
	/// A plain column item is copied from its datasource's matching field when one exists, or else
	/// added under the column's own name. A computed item adds a parameter only when it has an
	/// alias, through AddFromItem. An unaliased computed expression adds nothing.
	/// </summary>
	private void AddAliasedExpressionField(SelectQuery query, AliasedExpressionNode item)
	{
		ColumnReferenceNode column = GetColumnOfExpression(item.Expression);
		if (column != null)
		{
			ProcedureParameter parameter;
			if (column.Datasource != null)
			{
				int index = column.Datasource.Fields.IndexOfName(column);
				if (index != -1)
				{
					parameter = query.SelectBuffer.AddParameter();
					parameter.Assign(column.Datasource.Fields[index]);
				}
				else
				{
					parameter = query.SelectBuffer.AddWithName(column);
				}
			}
			else
			{
				parameter = query.SelectBuffer.AddWithName(column);
			}
			// The expression is cleared, so the parameter describes a bare column rather than a
			// computed value.
			parameter.Expression = "";
			if (item.Alias != null)
			{
				// An alias replaces the whole name. The alias text is cloned in the parameter's
				// context before it becomes the only name item.
				parameter.Name.ClearChildren();
				parameter.Name.PrependItem(item.Alias.Alias.CloneText(((XmlSerializable)parameter).Context));
			}
			return;
		}
		if (item.Alias != null)
		{
			query.SelectBuffer.AddFromItem(item.Alias.Alias);
		}
	}

	/// <summary>
	/// Copies each field whose HasBinding is false. Fields reporting a binding are left out of the
	/// buffer.
	/// </summary>
	private void AddContainerFields(SelectQuery query, ColumnContainer container)
	{
		for (int index = 0; index < container.Fields.Count; index++)
		{
			if (container.Fields[index].HasBinding())
			{
				continue;
			}
			ProcedureParameter parameter = query.SelectBuffer.AddParameter();
			parameter.Assign(container.Fields[index]);
		}
	}

	/// <summary>
	/// Recurses into nested lists depth-first, so a wildcard expands fields in the order the
	/// containers appear in the FROM list.
	/// </summary>
	private void AddContainerListFields(SelectQuery query, ColumnContainerList list)
	{
		for (int index = 0; index < list.Count; index++)
		{
			ColumnContainer container = list[index];
			if (container is ColumnContainerList)
			{
				AddContainerListFields(query, (ColumnContainerList)container);
			}
			else
			{
				AddContainerFields(query, container);
			}
		}
	}

	/// <summary>
	/// Rebuilds the buffer from empty on every call. AfterVisit calls it only after the select's
	/// FROM and column children have been walked.
	/// </summary>
	private void FillSelectBuffer(SelectQuery query)
	{
		query.SelectBuffer.ClearItems();
		if (query.SelectItems == null)
		{
			return;
		}
		for (int index = 0; index < query.SelectItems.Count; index++)
		{
			// A qualified wildcard such as t.* needs a FROM clause and a resolved table
			// datasource. A bare * expands every container in FROM. Other item kinds add nothing.
			ColumnBase item = query.SelectItems[index];
			if (item is AliasedExpressionNode)
			{
				AddAliasedExpressionField(query, (AliasedExpressionNode)item);
			}
			else if (item is TableReferenceNode && query.From != null && ((TableReferenceNode)item).DatabaseObject != null && ((TableReferenceNode)item).DatabaseObject.Datasource != null)
			{
				AddContainerFields(query, ((TableReferenceNode)item).DatabaseObject.Datasource);
			}
			else if (item is WildcardNode && query.From != null)
			{
				AddContainerListFields(query, query.From);
			}
		}
	}

	/// <summary>
	/// Starts from a copy of the subquery's select buffer, then binds declared column names by
	/// position. Example: with two subquery columns and three names, the first two names bind to
	/// the copied parameters and the third gets a new parameter.
	/// </summary>
	private void FillCommonTableBuffer(CommonTable table)
	{
		table.SqlBuffer.ClearItems();
		if (table.SubQuery != null)
		{
			// The subquery's select buffer is already filled, because this runs from the common
			// table's AfterVisit, after its children.
			SelectQuery select = table.SubQuery.FindSelectNode();
			table.SqlBuffer.Assign(select.SelectBuffer);
		}
		if (table.ColumnNamesList == null)
		{
			return;
		}
		for (int index = 0; index < table.ColumnNamesList.Count; index++)
		{
			ProcedureParameter parameter;
			if (index < table.SqlBuffer.Count)
			{
				parameter = table.SqlBuffer[index];
			}
			else
			{
				parameter = table.SqlBuffer.AddParameter();
			}
			parameter.Bind(table.ColumnNamesList[index]);
		}
	}

	/// <summary>
	/// Computes the container's fields from the frame's sources and targets. It then binds any
	/// declared column names by position, adding parameters when there are more names than fields.
	/// </summary>
	private void CalcContainerFields(ColumnContainer container, object state)
	{
		container.CalcFieldList(((ScopeFrame)state).sources, ((ScopeFrame)state).targets, calcAllFields);
		TypedNodeList names = container.ColumnNamesList;
		if (names == null)
		{
			return;
		}
		for (int index = 0; index < names.Count; index++)
		{
			ProcedureParameter parameter;
			if (index < container.Fields.Count)
			{
				parameter = container.Fields[index];
			}
			else
			{
				parameter = container.Fields.AddParameter();
			}
			parameter.Bind(names[index]);
		}
	}

	/// <summary>
	/// Clears the previous binding first, so a re-run does not keep a stale common table or
	/// metadata item.
	/// </summary>
	private void ResolveFromSource(FromSource source, object state)
	{
		source.ReferencedCommonTable = null;
		if (((ColumnContainer)source).MetadataItem != null)
		{
			source.MetadataItem = null;
		}
		ItemCollection items = ((QueryNode)source).Context.QueryContext;
		// Sources are searched from the last added to the first, so the most recently registered
		// common table with a matching name wins.
		for (int index = ((ScopeFrame)state).sources.Count - 1; index >= 0; index--)
		{
			// Only a single-identifier source can name a common table. The cast assumes every
			// entry in sources is a CommonTable; AfterVisit adds only common tables, but
			// ResetAndProcessWithLists adds what the caller passes.
			if (source.FromObj != null && source.FromObj.Count == 1 && source.FromObj[0] is QuotableIdentifier && ((QueryNode)source).Context.CompareNames(((CommonTable)((ScopeFrame)state).sources[index]).Name, (QuotableIdentifier)source.FromObj[0]) == 0)
			{
				source.ReferencedCommonTable = (CommonTable)((ScopeFrame)state).sources[index];
				break;
			}
		}
		if (source.ReferencedCommonTable == null && source.FromObj != null)
		{
			// A single identifier is tried by name first. The full path is tried when that fails
			// or when the path has several parts.
			if (source.FromObj.Count == 1 && source.FromObj[0] is QuotableIdentifier)
			{
				source.MetadataItem = items.LookupItemByName(source.FromObj[0].Text);
			}
			if (((ColumnContainer)source).MetadataItem == null)
			{
				source.MetadataItem = items.GetItemByPath(source.FromObj);
			}
		}
		// Fields are computed after the binding, so CalcFieldList sees the common table or
		// metadata item chosen above.
		CalcContainerFields(source, state);
		if (source.FromObj != null)
		{
			source.FromObj.Datasource = source;
		}
	}

	/// <summary>
	/// Same lookup as ResolveFromSource, except a named source is never matched against common
	/// tables.
	/// </summary>
	private void ResolveNamedSource(NamedSourceNode source, object state)
	{
		if (source.MetadataItem != null)
		{
			source.MetadataItem = null;
		}
		ItemCollection items = ((QueryNode)source).Context.QueryContext;
		if (source.Name.Count == 1 && source.Name[0] is QuotableIdentifier)
		{
			source.MetadataItem = items.LookupItemByName(source.Name[0].Text);
		}
		if (source.MetadataItem == null)
		{
			source.MetadataItem = items.GetItemByPath(source.Name);
		}
		CalcContainerFields(source, state);
		if (source.Name != null)
		{
			source.Name.Datasource = source;
		}
	}

	/// <summary>
	/// Keeps an existing binding. The first pass, newest target first, matches the alias, then the
	/// metadata caption case-insensitively or the object name of an unaliased target. The second
	/// pass matches object names even on aliased targets. Example: with FROM orders o, the
	/// reference orders fails the alias test, skips the unaliased branches, and binds in the second
	/// pass.
	/// </summary>
	private void ResolveDatasourceReference(DatasourceReference reference, object state)
	{
		if (reference.Datasource != null)
		{
			return;
		}
		ColumnContainer target;
		for (int index = ((ScopeFrame)state).targets.Count - 1; index >= 0; index--)
		{
			target = (ColumnContainer)((ScopeFrame)state).targets[index];
			if (reference.Count == 1 && target.Alias != null && reference[0] is QuotableIdentifier && target.Alias.Alias != null && ((QueryNode)reference).Context.CompareNames(target.Alias.Alias, (QuotableIdentifier)reference[0]) == 0)
			{
				reference.Datasource = target;
			}
			else if (target.Alias == null && reference.Count == 1 && reference[0] is QuotableIdentifier && target.MetadataItem != null && !string.IsNullOrEmpty(target.MetadataItem.Caption) && target.MetadataItem.Caption.ToUpper() == reference[0].Text.ToUpper())
			{
				reference.Datasource = target;
			}
			else if (target is FromSource && target.Alias == null && ((QueryNode)reference).Context.IsSameObjectName(((FromSource)target).FromObj, reference))
			{
				reference.Datasource = target;
			}
			else if (target is NamedSourceNode && target.Alias == null && ((QueryNode)reference).Context.IsSameObjectName(((NamedSourceNode)target).Name, reference))
			{
				reference.Datasource = target;
			}
			if (reference.Datasource != null)
			{
				break;
			}
		}
		if (reference.Datasource == null)
		{
			for (int index = ((ScopeFrame)state).targets.Count - 1; index >= 0; index--)
			{
				target = (ColumnContainer)((ScopeFrame)state).targets[index];
				if (target is FromSource && ((QueryNode)reference).Context.IsSameObjectName(((FromSource)target).FromObj, reference))
				{
					reference.Datasource = target;
				}
				else if (target is NamedSourceNode && ((QueryNode)reference).Context.IsSameObjectName(((NamedSourceNode)target).Name, reference))
				{
					reference.Datasource = target;
				}
				if (reference.Datasource != null)
				{
					break;
				}
			}
		}
		if (reference.Datasource != null)
		{
			// Once bound, the identifier children are dropped; the reference is carried by
			// Datasource alone.
			reference.ClearChildren();
		}
	}

	/// <summary>
	/// Item 0 of the path is the column name and the last item is the outermost qualifier, as the
	/// comparisons and RemoveLast show. Example: t.id has two items, the last being t. If a
	/// target's alias is t, RemoveLast leaves id and the column binds to that target.
	/// </summary>
	private void ResolveColumnReference(ColumnReferenceNode column, object state)
	{
		SqlSyntaxProvider provider = ((QueryNode)column).Context.DatabaseSource;
		ColumnContainer target;
		for (int index = ((ScopeFrame)state).targets.Count - 1; index >= 0; index--)
		{
			target = (ColumnContainer)((ScopeFrame)state).targets[index];
			if (column.Count > 1 && target.Alias != null && column[column.Count - 1] is QuotableIdentifier && ((QueryNode)column).Context.CompareNames(target.Alias.Alias, (QuotableIdentifier)column[column.Count - 1]) == 0)
			{
				column.RemoveLast();
				column.Datasource = target;
				break;
			}
			if (target.Alias == null && column.Count == 2 && column[column.Count - 1] is QuotableIdentifier && target.MetadataItem != null && !string.IsNullOrEmpty(target.MetadataItem.Caption) && target.MetadataItem.Caption.ToUpper() == column[column.Count - 1].Text.ToUpper())
			{
				column.RemoveLast();
				column.Datasource = target;
				break;
			}
			if (target.Alias == null && target is FromSource && ((FromSource)target).FromObj != null && ((FromSource)target).FromObj.Count > 0 && ((FromSource)target).FromObj[0] is QuotableIdentifier && column.Count == 2 && column[column.Count - 1] is QuotableIdentifier && ((QueryNode)column).Context.CompareNames((QuotableIdentifier)((FromSource)target).FromObj[0], (QuotableIdentifier)column[column.Count - 1]) == 0)
			{
				column.RemoveLast();
				column.Datasource = target;
				break;
			}
			// For a qualified column and an unaliased FROM source, IsColumnOfDBObject returns how
			// many trailing qualifier items match the object path. Those items are stripped and
			// any DBLink is disposed.
			if (column.Count > 1 && target is FromSource && target.Alias == null)
			{
				int depth = provider.IsColumnOfDBObject(column, ((FromSource)target).FromObj);
				if (depth >= 0)
				{
					for (int step = 0; step < depth; step++)
					{
						column.RemoveLast();
					}
					SqlHelpers.DisposeAndClear<IdentifierPath>(ref column.DBLink);
					column.Datasource = target;
					break;
				}
				// A miss here moves on to the next target and skips the plain field search below
				// for this target.
				if (provider.FindFieldInFieldList(column, target.Fields) == -1)
				{
					continue;
				}
				column.Datasource = target;
				break;
			}
			// Unqualified columns usually bind here, to the newest target whose field list
			// contains the name.
			if (provider.FindFieldInFieldList(column, target.Fields) != -1)
			{
				column.Datasource = target;
				break;
			}
		}
		// Fallback pass: a qualifier may also match an aliased target by caption, by first object
		// name, or by object path.
		if (column.Datasource == null)
		{
			for (int index = ((ScopeFrame)state).targets.Count - 1; index >= 0; index--)
			{
				target = (ColumnContainer)((ScopeFrame)state).targets[index];
				if (column.Count > 1 && target.Alias != null && column[column.Count - 1] is QuotableIdentifier && target.MetadataItem != null && !string.IsNullOrEmpty(target.MetadataItem.Caption) && target.MetadataItem.Caption.ToUpper() == column[column.Count - 1].Text.ToUpper())
				{
					column.RemoveLast();
					column.Datasource = target;
					break;
				}
				if (target.Alias != null && target is FromSource && ((FromSource)target).FromObj != null && ((FromSource)target).FromObj.Count > 0 && ((FromSource)target).FromObj[0] is QuotableIdentifier && column.Count == 2 && column[column.Count - 1] is QuotableIdentifier && ((QueryNode)column).Context.CompareNames((QuotableIdentifier)((FromSource)target).FromObj[0], (QuotableIdentifier)column[column.Count - 1]) == 0)
				{
					column.RemoveLast();
					column.Datasource = target;
					break;
				}
				if (column.Count > 1 && target is FromSource && target.Alias != null)
				{
					int depth = provider.IsColumnOfDBObject(column, ((FromSource)target).FromObj);
					if (depth >= 0)
					{
						for (int step = 0; step < depth; step++)
						{
							column.RemoveLast();
						}
						SqlHelpers.DisposeAndClear<IdentifierPath>(ref column.DBLink);
						column.Datasource = target;
						break;
					}
				}
			}
		}
		if (column.Datasource == null)
		{
			return;
		}
		// After binding, the column's text takes the field's own name. When no field matches,
		// Datasource stays set and Column is left unchanged.
		int fieldIndex = provider.FindFieldInFieldList(column, column.Datasource.Fields);
		if (fieldIndex != -1)
		{
			column.Assign(column.Datasource.Fields[fieldIndex].Name);
			column.Column = column.Datasource.Fields[fieldIndex];
		}
	}

	/// <summary>
	/// Always sets TypeName. Returns early with nothing else set when the column is null or
	/// unbound. The qualifier is rendered from the alias, else the FROM object path, else the named
	/// source's name, else left empty.
	/// </summary>
	private void FillParameterSpec(ParameterSpec parameter, string typeName, ColumnReferenceNode column, ItemCollection items)
	{
		parameter.TypeName = typeName;
		if (column == null)
		{
			return;
		}
		if (column.Datasource == null)
		{
			return;
		}
		if (column.Datasource.Alias != null)
		{
			parameter.TypeQualifier = column.Datasource.Alias.Alias.RenderResult(((QueryNode)column).Context.TableFilter);
		}
		else if (column.Datasource is FromSource)
		{
			parameter.TypeQualifier = ((FromSource)column.Datasource).FromObj.RenderResult(((QueryNode)column).Context.TableFilter);
		}
		else if (column.Datasource is NamedSourceNode)
		{
			parameter.TypeQualifier = ((NamedSourceNode)column.Datasource).Name.RenderResult(((QueryNode)column).Context.TableFilter);
		}
		else
		{
			parameter.TypeQualifier = "";
		}
		if (column.Datasource.MetadataItem != null)
		{
			parameter.Converter = column.Datasource.MetadataItem;
		}
		else
		{
			parameter.Converter = null;
		}
		if (column.Column != null)
		{
			parameter.Mapper = column.Column;
		}
		else
		{
			parameter.Mapper = null;
		}
		ProcedureParameterCollection fields = column.Datasource.Fields;
		// DataType and TypeSuffix come from the matching field when there is one. Otherwise the
		// suffix is the column's first path item.
		int index = fields.IndexOfName(column);
		if (index != -1)
		{
			parameter.DataType = fields[index].DataType;
			parameter.TypeSuffix = fields[index].Name.RenderResult(((QueryNode)column).Context.TableFilter);
			return;
		}
		parameter.TypeSuffix = column[0].RenderResult(((QueryNode)column).Context.TableFilter);
	}

	/// <summary>
	/// Only complex comparisons are handled. One side must unwrap to a ParameterSpec and the other
	/// to a ColumnReference; any other pairing returns.
	/// </summary>
	private void ResolveComparison(ComparisonExpression comparison, object state)
	{
		string op = null;
		if (!comparison.IsComplex())
		{
			return;
		}
		Expression left = SqlHelpers.UnwrapFirstOperand(comparison.LExpression);
		Expression right = SqlHelpers.UnwrapFirstOperand(comparison.RExpression);
		if (left == null || right == null || (!(left is ParameterSpec) || !(right is ColumnReference)) && (!(right is ParameterSpec) || !(left is ColumnReference)))
		{
			return;
		}
		ParameterSpec parameter;
		ColumnReference columnReference;
		if (comparison.OperatorObj != null)
		{
			op = comparison.OperatorObj.Text;
		}
		// With the parameter on the left, the operator text is remapped. Strings 23140, 23142 and
		// 23139 pass unchanged, 23148 and 23150 are exchanged, 23144 and 23157 are exchanged, and
		// any other value becomes empty. With the parameter on the right, the text is used as
		// written.
		if (left is ParameterSpec)
		{
			parameter = (ParameterSpec)left;
			columnReference = (ColumnReference)right;
			if (op == StringTable.GetString(23140) || op == StringTable.GetString(23142) || op == StringTable.GetString(23139))
			{
			}
			else if (op == StringTable.GetString(23148))
			{
				op = StringTable.GetString(23150);
			}
			else if (op == StringTable.GetString(23150))
			{
				op = StringTable.GetString(23148);
			}
			else if (op == StringTable.GetString(23144))
			{
				op = StringTable.GetString(23157);
			}
			else if (op == StringTable.GetString(23157))
			{
				op = StringTable.GetString(23144);
			}
			else
			{
				op = "";
			}
		}
		else
		{
			parameter = (ParameterSpec)right;
			columnReference = (ColumnReference)left;
		}
		ItemCollection items = comparison.Context.QueryContext;
		// An unresolved column passes null, so only TypeName is set.
		FillParameterSpec(parameter, op, columnReference.Column, items);
	}

	/// <summary>
	/// The column must be the left operand. Each bound is typed separately. Without negation the
	/// minimum gets 23144 and the maximum 23157; with negation they get 23150 and 23148.
	/// </summary>
	private void ResolveBetween(BetweenExpression between, object state)
	{
		Expression left = SqlHelpers.UnwrapFirstOperand(between.LExpression);
		if (left == null)
		{
			return;
		}
		if (!(left is ColumnReference))
		{
			return;
		}
		ItemCollection items = between.Context.QueryContext;
		ColumnReference columnReference = (ColumnReference)left;
		Expression bound = SqlHelpers.UnwrapFirstOperand(between.Min);
		ParameterSpec parameter;
		if (bound != null && bound is ParameterSpec)
		{
			parameter = (ParameterSpec)bound;
			if (between.IsNegated)
			{
				FillParameterSpec(parameter, StringTable.GetString(23150), columnReference.Column, items);
			}
			else
			{
				FillParameterSpec(parameter, StringTable.GetString(23144), columnReference.Column, items);
			}
		}
		bound = SqlHelpers.UnwrapFirstOperand(between.Max);
		if (bound == null || !(bound is ParameterSpec))
		{
			return;
		}
		parameter = (ParameterSpec)bound;
		if (between.IsNegated)
		{
			FillParameterSpec(parameter, StringTable.GetString(23148), columnReference.Column, items);
			return;
		}
		FillParameterSpec(parameter, StringTable.GetString(23157), columnReference.Column, items);
	}

	/// <summary>
	/// The pattern text becomes the type name, prefixed with table string 23158 when the expression
	/// has an escape.
	/// </summary>
	private void ResolveLike(LikeExpression like, object state)
	{
		Expression left = SqlHelpers.UnwrapFirstOperand(like.LExpression);
		Expression right = SqlHelpers.UnwrapFirstOperand(like.Like);
		if (left == null)
		{
			return;
		}
		if (right == null || !(left is ColumnReference) || !(right is ParameterSpec))
		{
			return;
		}
		ItemCollection items = like.Context.QueryContext;
		ColumnReference columnReference = (ColumnReference)left;
		ParameterSpec parameter = (ParameterSpec)right;
		if (like.HasEscape)
		{
			FillParameterSpec(parameter, StringTable.GetString(23158) + like.Pattern, columnReference.Column, items);
			return;
		}
		FillParameterSpec(parameter, like.Pattern, columnReference.Column, items);
	}

	/// <summary>
	/// Every set item that unwraps to a parameter is typed against the left column, with 23165 for
	/// distinct operations and 23162 otherwise. Items of other kinds are skipped.
	/// </summary>
	private void ResolveSetOperation(SetOperation operation, object state)
	{
		Expression left = SqlHelpers.UnwrapFirstOperand(operation.LExpression);
		for (int index = 0; index < operation.SetItems.Count; index++)
		{
			Expression right = SqlHelpers.UnwrapFirstOperand(operation.SetItems[index]);
			if (left == null)
			{
				continue;
			}
			if (right == null || !(left is ColumnReference) || !(right is ParameterSpec))
			{
				continue;
			}
			ItemCollection items = operation.Context.QueryContext;
			ColumnReference columnReference = (ColumnReference)left;
			ParameterSpec parameter = (ParameterSpec)right;
			if (operation.IsDistinct)
			{
				FillParameterSpec(parameter, StringTable.GetString(23165), columnReference.Column, items);
			}
			else
			{
				FillParameterSpec(parameter, StringTable.GetString(23162), columnReference.Column, items);
			}
		}
	}

	/// <summary>
	/// Climbs through select and literal-list scopes only. The first common table found is
	/// returned, and any other scope kind stops the search with null.
	/// </summary>
	private CommonTable FindEnclosingCommonTable(ScopeFrame frame)
	{
		for (ScopeFrame current = frame; current != null; current = current.parent)
		{
			QueryNode node = current.scope;
			if (node is CommonTable)
			{
				return (CommonTable)node;
			}
			if (!(node is SelectQuery) && !(node is LiteralNodeList))
			{
				return null;
			}
		}
		return null;
	}

	/// <summary>
	/// Reorders or prunes the children the walker will visit. Child order sets the order in which
	/// sources become targets and references are resolved.
	/// </summary>
	protected override ArrayList GetChildren(QueryNode node, object state, QueryNode parent, object parentState)
	{
		ArrayList children = base.GetChildren(node, state, parent, parentState);
		if (node is QueryBase)
		{
			if (((QueryBase)node).WithClause != null)
			{
				// Both the WITH clause and ORDER BY are moved to position 0, ORDER BY last.
				int withIndex = children.IndexOf(((QueryBase)node).WithClause);
				SqlHelpers.MoveItem(children, withIndex, 0);
			}
			if (((QueryBase)node).OrderBy != null)
			{
				int orderIndex = children.IndexOf(((QueryBase)node).OrderBy);
				SqlHelpers.MoveItem(children, orderIndex, 0);
			}
			return children;
		}
		if (node is SelectQuery)
		{
			// FROM goes first, so its containers are targets before select items and conditions
			// are resolved. ORDER BY goes last.
			if (((SelectQuery)node).From != null)
			{
				int fromIndex = children.IndexOf(((SelectQuery)node).From);
				SqlHelpers.MoveItem(children, fromIndex, 0);
			}
			if (((SelectQuery)node).OrderBy != null)
			{
				int orderIndex = children.IndexOf(((SelectQuery)node).OrderBy);
				SqlHelpers.MoveItem(children, orderIndex, children.Count - 1);
			}
			CommonTable commonTable = FindEnclosingCommonTable((ScopeFrame)state);
			if (commonTable == null)
			{
				return children;
			}
			// While the enclosing common table is unresolved, only its main select is walked. Once
			// it is resolved, only the other selects under it are walked, and the main select is
			// pruned so it is not resolved again.
			if (IsCommonTableUnprocessed(commonTable))
			{
				if (commonTable.SubQuery.FindSelectNode() == node)
				{
					return children;
				}
				children.Clear();
				return children;
			}
			if (commonTable.SubQuery.FindSelectNode() != node)
			{
				return children;
			}
			children.Clear();
			return children;
		}
		// Each listed common table appears twice. The first visit resolves and registers it. The
		// second finds it processed, and the select logic above then walks the selects pruned the
		// first time.
		if (node is RecursiveCte)
		{
			if (((RecursiveCte)node).Count <= 0)
			{
				return children;
			}
			for (int index = 0; index < ((RecursiveCte)node).Count; index++)
			{
				int childIndex = children.IndexOf(((RecursiveCte)node)[index]);
				SqlHelpers.MoveItem(children, childIndex, index);
			}
			for (int index = 0; index < ((RecursiveCte)node).Count; index++)
			{
				children.Add(((RecursiveCte)node)[index]);
			}
			return children;
		}
		if (node is CommonTable || !(node is ColumnContainer))
		{
			return children;
		}
		ColumnContainer container = (ColumnContainer)node;
		// On its first visit a container's JoinOn is held back. For a list, members are moved to
		// the front and each container child is added twice in a row.
		if (IsContainerUnprocessed(container))
		{
			if (container.JoinOn != null)
			{
				children.Remove(container.JoinOn);
			}
			if (!(node is ColumnContainerList) || ((ColumnContainerList)node).Count <= 0)
			{
				return children;
			}
			for (int index = 0; index < ((ColumnContainerList)node).Count; index++)
			{
				int childIndex = children.IndexOf(((ColumnContainerList)node)[index]);
				SqlHelpers.MoveItem(children, childIndex, index);
			}
			ArrayList ordered = children;
			children = new ArrayList();
			for (int index = 0; index < ordered.Count; index++)
			{
				object child = ordered[index];
				children.Add(child);
				if (child is ColumnContainer)
				{
					children.Add(child);
				}
			}
			return children;
		}
		// On a later visit a processed container yields only its JoinOn. A join condition is
		// therefore walked after its own container and every earlier one have become targets.
		children.Clear();
		if (container.JoinOn != null)
		{
			children.Add(container.JoinOn);
		}
		return children;
	}

	/// <summary>
	/// Creates a frame per node. Source name paths get their back-pointer before the source itself
	/// is resolved. Any exception makes the method return null instead of a frame.
	/// </summary>
	protected override object ProcessNode(QueryNode node, QueryNode parent, object state)
	{
		ScopeFrame frame = new ScopeFrame((ScopeFrame)state, node);
		try
		{
			if (node is QueryBase || node is SelectQuery)
			{
				frame.Mark();
			}
			else if (node is FromSource)
			{
				BindFromSource((FromSource)node);
			}
			else if (node is NamedSourceNode)
			{
				BindNamedSource((NamedSourceNode)node);
			}
		}
		catch
		{
			frame = null;
		}
		return frame;
	}

	/// <summary>
	/// The type tests run in order: common tables before other containers, lists before FromSource
	/// and NamedSourceNode, and those before the generic container branch.
	/// </summary>
	protected override void AfterVisit(QueryNode node, object state, QueryNode parent, object parentState)
	{
		base.AfterVisit(node, state, parent, parentState);
		if (node is QueryBase)
		{
			((ScopeFrame)state).Rollback();
			return;
		}
		if (node is SelectQuery)
		{
			// The buffer is filled before Rollback, once every child of the select has been
			// walked.
			FillSelectBuffer((SelectQuery)node);
			((ScopeFrame)state).Rollback();
			return;
		}
		if (node is CommonTable)
		{
			if (!IsCommonTableUnprocessed((CommonTable)node))
			{
				return;
			}
			MarkCommonTableProcessed((CommonTable)node);
			FillCommonTableBuffer((CommonTable)node);
			((ScopeFrame)state).sources.Add(node);
			return;
		}
		if (node is ColumnContainerList)
		{
			MarkContainerProcessed((ColumnContainerList)node);
			return;
		}
		if (node is FromSource)
		{
			if (!IsContainerUnprocessed((ColumnContainer)node))
			{
				return;
			}
			ResolveFromSource((FromSource)node, state);
			((ScopeFrame)state).AddTarget((ColumnContainer)node);
			MarkContainerProcessed((ColumnContainer)node);
			return;
		}
		if (node is NamedSourceNode)
		{
			if (!IsContainerUnprocessed((ColumnContainer)node))
			{
				return;
			}
			ResolveNamedSource((NamedSourceNode)node, state);
			((ScopeFrame)state).AddTarget((ColumnContainer)node);
			MarkContainerProcessed((ColumnContainer)node);
			return;
		}
		if (node is ColumnContainer)
		{
			if (!IsContainerUnprocessed((ColumnContainer)node))
			{
				return;
			}
			CalcContainerFields((ColumnContainer)node, state);
			((ScopeFrame)state).AddTarget((ColumnContainer)node);
			MarkContainerProcessed((ColumnContainer)node);
			return;
		}
		if (node is ColumnReferenceNode)
		{
			ResolveColumnReference((ColumnReferenceNode)node, state);
			return;
		}
		if (node is DatasourceReference)
		{
			ResolveDatasourceReference((DatasourceReference)node, state);
			return;
		}
		if (node is ComparisonExpression)
		{
			ResolveComparison((ComparisonExpression)node, state);
			return;
		}
		if (node is BetweenExpression)
		{
			ResolveBetween((BetweenExpression)node, state);
			return;
		}
		if (node is LikeExpression)
		{
			ResolveLike((LikeExpression)node, state);
			return;
		}
		if (node is SetOperation)
		{
			ResolveSetOperation((SetOperation)node, state);
		}
	}

	/// <summary>
	/// Clears every reference's Datasource in the whole tree, then walks from a fresh root frame.
	/// </summary>
	internal void ResetAndProcess(QueryNode root)
	{
		ClearResolution(root);
		ScopeFrame frame = new ScopeFrame(null, root);
		Walk(root, frame);
	}

	/// <summary>
	/// Seeds the root frame with caller lists. ResolveFromSource casts sources to CommonTable, and
	/// targets are cast to ColumnContainer.
	/// </summary>
	internal void ResetAndProcessWithLists(QueryNode root, ArrayList sources, ArrayList targets)
	{
		ClearResolution(root);
		ScopeFrame frame = new ScopeFrame(null, root);
		frame.AddSources(sources);
		frame.AddTargets(targets);
		Walk(root, frame);
	}

	private void MarkCommonTableProcessed(CommonTable table)
	{
		if (processedCommonTables == null)
		{
			processedCommonTables = new ArrayList();
		}
		processedCommonTables.Add(table);
	}

	private bool IsCommonTableUnprocessed(CommonTable table)
	{
		if (processedCommonTables == null)
		{
			return true;
		}
		return processedCommonTables.IndexOf(table) == -1;
	}

	private void MarkContainerProcessed(ColumnContainer container)
	{
		if (processedContainers == null)
		{
			processedContainers = new ArrayList();
		}
		processedContainers.Add(container);
	}

	private bool IsContainerUnprocessed(ColumnContainer container)
	{
		if (processedContainers == null)
		{
			return true;
		}
		return processedContainers.IndexOf(container) == -1;
	}

	/// <summary>
	/// Recurses over GetMyChildren. Only Datasource is cleared; Column and qualifier items already
	/// removed are not restored.
	/// </summary>
	private void ClearResolution(QueryNode node)
	{
		if (node is DatasourceReference)
		{
			((DatasourceReference)node).Datasource = null;
		}
		else if (node is ColumnReferenceNode)
		{
			((ColumnReferenceNode)node).Datasource = null;
		}
		ArrayList children = new ArrayList();
		node.GetMyChildren(children);
		for (int index = 0; index < children.Count; index++)
		{
			ClearResolution((QueryNode)children[index]);
		}
	}

	/// <summary>
	/// Sets the path's back-pointer during ProcessNode, before the source's own fields are resolved
	/// in AfterVisit.
	/// </summary>
	private void BindFromSource(FromSource source)
	{
		if (source.FromObj != null)
		{
			source.FromObj.Datasource = source;
		}
	}

	private void BindNamedSource(NamedSourceNode source)
	{
		if (source.Name != null)
		{
			source.Name.Datasource = source;
		}
	}
}

/// <summary>
/// A node with an alias text node. GetASTFields registers one AliasedNode field, found by
/// reflection under a name from the string table, and the extender is applied to Alias.
/// </summary>
internal class AliasedNode : ExtendableNode
{
	public TextNodeBase Alias;

	internal AliasedNode(MetadataCache cache) : base(cache)
	{
	}

	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(AliasedNode).GetField(StringTable.GetString(23111), SqlHelpers.ReflectionFlags));
	}

	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		ApplyExtender(Alias, formatter, settings);
	}
}

/// <summary>
/// Adds nothing beyond passing the cache to AliasedNode.
/// </summary>
internal sealed class SimpleAliasedNode : AliasedNode
{
	internal SimpleAliasedNode(MetadataCache cache) : base(cache)
	{
	}
}
