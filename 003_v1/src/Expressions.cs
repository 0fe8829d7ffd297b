/*
 * Builds and renders a tree of SQL expression nodes. Each node writes its own tokens and hands
 * child nodes to Render, ApplyExtender or EmitWithContext, so output comes from a depth-first walk
 * into one shared TextFormatter. ExpressionList and its subclasses keep ordered children in Items
 * and set the ownership rules: the Remove, Clear and Dispose methods release items, while Detach
 * and TakeAt return them to the caller unreleased. GetASTFields overrides add reflected fields
 * after the base ones. Most Assign overrides call the base first and then copy one scalar setting.
 * OnLink, OnUnlink and CreateRelation pass down through sequences and NOT wrappers to the
 * prefix-style nodes that hold a single operand.
 */
using System.Collections;
using System.Collections.Generic;

/// <internal />
internal sealed class RoutineCall : Expression
{
    /// <internal />
    internal IdentifierPath Name;

    /// <internal />
    internal Role JoinType;

    /// <internal />
    internal ExpressionNodeList Params;

    /// <internal />
    internal RoutineCall(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal void WriteName(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// A null Name writes nothing. Otherwise there are two paths. Single-part names that Context
	// recognises as aggregates are written bare. All other names are split into link, schema and
	// first-column parts, written in that order with the entry 23484 string between parts.
	if (Name == null)
	    return;

	// aggregate names are written without catalog/schema prefix
	if (Name.Count == 1 && Name.DBLink == null &&
	    (Context.IsAggregateName(Name) || Context.IsOneParamAggregateName(Name) || Context.IsStarAggregateName(Name)))
	{
	    // The condition above requires Name.Count to be 1, so i starts at 0 and the loop body does
	    // not run; only Name[0].Text is written.
	    for (int i = Name.Count - 1; i > 0; i--)
	    {
		AFormatter.WriteRaw(Name[i].Text);
		AFormatter.WriteLine(StringTable.cup(23484));
	    }
	    AFormatter.WriteRaw(Name[0].Text);
	    return;
	}

	// The three helper results are held across nested try/finally blocks. Each is cleaned up in
	// reverse order of creation (LFirst, then LSchema, then LLink), even when a Render call
	// throws.
	IdentifierPath LLink = SqlHelpers.PrepareInsertTarget(Name);
	try
	{
	    TextNodeBase LSchema = SqlHelpers.GetSchemaColumn(Name);
	    try
	    {
		TextNodeBase LFirst = SqlHelpers.GetFirstColumn(Name);
		try
		{
		    // The link is shown only when its chain is not empty and either the formatter's wrap
		    // mode is Tier.Full or the link names a different object than
		    // Context.QueryContext.Filter. For example, a link equal to Filter is omitted unless
		    // the mode is Full.
		    bool LShowLink = !SqlHelpers.IsEmptyChain(LLink) &&
			(AFormatter.WrapMode == Tier.Full || !Context.IsSameObjectNameIgnoreNull(Context.QueryContext.Filter, LLink));
		    if (LShowLink)
		    {
			// The link's column list goes before the schema and the name.
			LLink.EmitColumnList(AFormatter, AFormattingOptions);
			AFormatter.WriteLine(StringTable.cup(23484));
		    }
		    if (LSchema != null)
		    {
			LSchema.Render(AFormatter, AFormattingOptions);
			AFormatter.WriteLine(StringTable.cup(23484));
		    }
		    LFirst.Render(AFormatter, AFormattingOptions);
		    // This reuses LShowLink, so the trailing DB link appears exactly when the leading
		    // column list was written.
		    if (LShowLink)
			LLink.EmitDbLink(AFormatter, AFormattingOptions);
		}
		finally
		{
		    if (LFirst != null)
			LFirst.ClearText();
		}
	    }
	    finally
	    {
		if (LSchema != null)
		    LSchema.ClearText();
	    }
	}
	finally
	{
	    LLink.ReleaseItems();
	}
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	// Both fields are looked up by name with SqlHelpers.ReflectionFlags and appended after
	// whatever the base call put into the buffer.
	AFieldList.AddField(typeof(RoutineCall).GetField(StringTable.cup(23444), SqlHelpers.ReflectionFlags));
	AFieldList.AddField(typeof(RoutineCall).GetField(StringTable.cup(23443), SqlHelpers.ReflectionFlags));
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// The name comes first, then the entry 23448 string. Next comes either the parameter list or,
	// when Params is null, the entry 23530 string. The entry 23540 string always closes the call.
	WriteName(AFormatter, AFormattingOptions);
	AFormatter.WriteLine(StringTable.cup(23448));
	if (Params != null)
	{
	    // JoinType only adds a cased token before the parameters: Role.Primary writes entry 23450,
	    // Role.Secondary writes entry 23533, and any other role adds nothing.
	    switch (JoinType)
	    {
	    case Role.Primary:
		AFormatter.WriteCased(StringTable.cup(23450));
		AFormatter.Start();
		break;
	    case Role.Secondary:
		AFormatter.WriteCased(StringTable.cup(23533));
		AFormatter.Start();
		break;
	    default:
		break;
	    }
	    Params.Render(AFormatter, AFormattingOptions);
	}
	else
	{
	    AFormatter.WriteLine(StringTable.cup(23530));
	}
	AFormatter.WriteLine(StringTable.cup(23540));
    }

    /// <internal />
    internal override void Assign(object source)
    {
	base.Assign(source);

	// Only JoinType is copied here, and only from a RoutineCall source; other sources get just the
	// base Assign.
	if (source is RoutineCall)
	{
	    JoinType = ((RoutineCall) source).JoinType;
	}
    }
}

/// <internal />
internal class ExpressionList : Expression
{
    /// <internal />
    internal int Count
    {
	get
	{
	    // Count is read straight from Items. Setting it resizes Items through
	    // SqlHelpers.ResizeList.
	    return Items.Count;
	}
	set
	{
	    SetCount(value);
	}
    }

    /// <internal />
    public ExtendableNode this[int Index]
    {
	get
	{
	    return Items[Index];
	}
	set
	{
	    Items[Index] = value;
	}
    }

    /// <internal />
    internal List<ExtendableNode> Items = new List<ExtendableNode>();

    /// <internal />
    internal ExpressionList(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal void ReleaseWithItems()
    {
	// Releases this node, then empties and drops the list without releasing the items one by one.
	// Afterwards Items is null, so Count, the indexer, Append and every member that touches Items
	// throw NullReferenceException on this instance.
	Release();
	Items.Clear();
	Items = null;
    }

    /// <internal />
    private void SetCount(int ACount)
    {
	SqlHelpers.ResizeList(Items, ACount, true);
    }

    /// <internal />
    internal int IndexOfItem(ExtendableNode AItem)
    {
	// Returns -1 when the item is not in the list.
	return Items.IndexOf(AItem);
    }

    /// <internal />
    internal override void Assign(object source)
    {
	base.Assign(source);

	ExpressionList LItems = source as ExpressionList;
	if (LItems != null)
	{
	    // Current items are released before copying. Each source item then goes through
	    // CloneForContext with this node's Context, and the result is appended; the source list's
	    // own Items are not modified.
	    ClearAndDispose();
	    for (int i = 0; i < ((ExpressionList) source).Count; i++)
		Append(((ExpressionList) source).Items[i].CloneForContext(Context));
	}
    }

    /// <internal />
    internal override void GetMyChildren(ArrayList AChildren)
    {
	base.GetMyChildren(AChildren);

	// Items are inserted from last to first at the same index, which leaves them in list order.
	// For example, A, B, C inserted at position p end up as A, B, C starting at p.
	int position = CountChildFieldsOfType(typeof(ExpressionList));
	int i = Count - 1;
	while (i >= 0)
	{
	    AChildren.Insert(position, this[i]);
	    i--;
	}
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// The entry 23542 string and a Start call go between items only, never after the last one.
	// With three items the separator is written twice; with zero or one item it is not written at
	// all.
	for (int i = 0; i < Count; i++)
	{
	    Items[i].Render(AFormatter, AFormattingOptions);
	    if (i < Count - 1)
	    {
		AFormatter.WriteLine(StringTable.cup(23542));
		AFormatter.Start();
	    }
	}
    }

    /// <internal />
    internal int RemoveItem(ExtendableNode AItem)
    {
	// Unlike RemoveAt, this does not release the item. It returns the former index, or -1 when the
	// item was absent.
	int i = Items.IndexOf(AItem);
	if (i != - 1)
	    Items.RemoveAt(i);
	return i;
    }

    /// <internal />
    internal void RemoveAt(int Index)
    {
	// A non-null item is released before removal, so callers must not keep using it. An
	// out-of-range index throws from the indexer before anything is released.
	ExtendableNode LItem = this[Index];
	if (LItem != null)
	    LItem.Release();
	Items.RemoveAt(Index);
    }

    /// <internal />
    internal void RemoveAndDispose(ExtendableNode ANode)
    {
	// ANode is released whether or not it is in the list, and Remove then deletes only its first
	// occurrence.
	ANode.Release();
	Items.Remove(ANode);
    }

    /// <internal />
    public ExtendableNode Detach(ExtendableNode AItem)
    {
	// The item is removed without being released and returned as is, so ownership passes to the
	// caller.
	Items.Remove(AItem);
	return (AItem);
    }

    /// <internal />
    public ExtendableNode TakeAt(int Index)
    {
	// Like Detach but by index: the item is returned unreleased and the list shrinks by one.
	ExtendableNode item = Items[Index];
	Items.RemoveAt(Index);
	return (item);
    }

    /// <internal />
    internal int Append(ExtendableNode AItem)
    {
	// The returned index is that of the new last item, Count - 1 after the add.
	Items.Add(AItem);
	return Items.Count - 1;
    }

    /// <internal />
    internal void InsertAt(int Index, ExtendableNode AItem)
    {
	Items.Insert(Index, AItem);
    }

    /// <internal />
    internal void ClearAndDispose()
    {
	// Every non-null item is released before the list is emptied; null slots are skipped and
	// simply cleared.
	int i = 0;
	while (i < Count)
	{
	    ExtendableNode LItem = this[i];
	    if (LItem != null)
		LItem.Release();
	    i++;
	}
	Items.Clear();
    }
}

/// <internal />
internal class TypedExpressionList : ExpressionList
{
    /// <internal />
    internal TypedExpressionList(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal new Expression this[int index]
    {
	get
	{
	    // This indexer hides the base one and casts to Expression, so an item that is not an
	    // Expression throws InvalidCastException here. Through an ExpressionList reference, the
	    // base indexer still returns it.
	    return ((Expression)Items[index]);
	}
	set
	{
	    Items[index] = value;
	}
    }

    /// <internal />
    internal int AppendExpression(Expression item)
    {
	return (Append(item));
    }

    /// <internal />
    internal Expression DetachExpression(ExtendableNode AItem)
    {
	// Detach returns its argument, so the cast applies to AItem even when it was not in the list.
	return ((Expression)Detach(AItem));
    }

    /// <internal />
    internal Expression TakeExpressionAt(int Index)
    {
	return ((Expression)TakeAt(Index));
    }
}

/// <internal />
internal class ExpressionSequence : TypedExpressionList
{
    /// <internal />
    internal ExpressionSequence(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal override void OnLink(Expression AExpression)
    {
	// Forwards the notification to every item in list order. Each item decides what to do; a
	// PrefixExpression, for instance, clears its operand when it matches.
	for (int i = 0; i < Count; i++)
	{
	    Expression LExpression = this[i];
	    LExpression.OnLink(AExpression);
	}
    }

    /// <internal />
    internal override void OnUnlink(Expression AExpression)
    {
	for (int i = 0; i < Count; i++)
	{
	    Expression LExpression = this[i];
	    LExpression.OnUnlink(AExpression);
	}
    }

    /// <internal />
    internal void CopyFrom(ExpressionSequence Source, bool SaveAlias)
    {
	// Extender state is copied only when both sides have one. Draining Source from index 0 keeps
	// the items' order. Source ends with Count 0, and its items follow any this sequence already
	// held.
	if (Extender != null && Source.Extender != null)
	    Extender.Assign(Source.Extender);
	// move all items of Source
	while (Source.Count > 0)
	{
	    // With SaveAlias set, each moved item is wrapped in a NegationExpression.
	    if (SaveAlias)
		AppendExpression(new NegationExpression(Context, Source.TakeExpressionAt(0)));
	    else
		AppendExpression(Source.TakeExpressionAt(0));
	}
    }

    /// <internal />
    internal override bool IsComplex()
    {
	return ((true));
    }

    /// <internal />
    internal override Expression CreateRelation(out Expression AExpr)
    {
	// Only the first item takes part. It is taken out, and the result of its own CreateRelation
	// goes back at index 0; AExpr comes from that call. An empty sequence sets AExpr to null. The
	// sequence itself is always returned.
	if (Count > 0)
	{
	    // extract value
	    Expression expression = TakeExpressionAt(0);
	    expression = expression.CreateRelation(out AExpr);
	    // insert value
	    InsertAt(0, expression);
	}
	else
	{
	    AExpr = null;
	}
	return (this);
    }
}

/// <internal />
internal sealed class ArgumentList : ExpressionSequence
{
    /// <internal />
    internal ArgumentList(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// The first item is rendered with nothing before it. Each later item is preceded by the entry
	// 23536 string, with SetPendingLevel(1) on both sides. An empty list writes nothing.
	int l = Count;
	int i = 0;
	if (l > i)
	{
	    ExtendableNode LExpression = Items[0];
	    LExpression.Render(AFormatter, AFormattingOptions);
	}
	int j = 1;
	while (j < Count)
	{
	    AFormatter.SetPendingLevel(1);
	    AFormatter.WriteCased(StringTable.cup(23536));
	    AFormatter.SetPendingLevel(1);
	    this[j].Render(AFormatter, AFormattingOptions);
	    j++;
	}
    }

    /// <internal />
    internal override void EmitWithContext(TextFormatter AFormatter, TransitionSettings AFormattingOptions, LineOptions AFormattingLevel, int ALevel)
    {
	// Same layout as ExecuteExtensionCore, but every item goes through FormattingMethod at ALevel
	// + 1. After the separator, a block may be begun instead of a pending level being set.
	int l = Count;
	int i = 0;
	if (l > i)
	{
	    Expression LExpression = this[0];
	    FormattingMethod(LExpression, AFormatter, AFormattingOptions, AFormattingLevel, ALevel + 1);
	}
	int j = 1;
	while (j < Count)
	{
	    AFormatter.SetPendingLevel(1);
	    AFormatter.WriteCased(StringTable.cup(23536));
	    // && binds tighter than ||, so this reads: Style is IndentForItems, or Style is
	    // IndentForBlock at ALevel 0. For example, IndentForBlock at ALevel 1 falls back to
	    // SetPendingLevel(1).
	    if (AFormattingLevel.Style == Mode.IndentForItems || AFormattingLevel.Style == Mode.IndentForBlock && ALevel == 0)
		AFormatter.BeginBlock();
	    else
		AFormatter.SetPendingLevel(1);
	    FormattingMethod(this[j], AFormatter, AFormattingOptions, AFormattingLevel, ALevel + 1);
	    j++;
	}
    }

    /// <internal />
    private void FormattingMethod(Expression AExpression, TextFormatter AFormatter, TransitionSettings AFormattingOptions, LineOptions AFormattingLevel, int ALevel)
    {
	// The item is wrapped in the entry 23448 and 23540 strings when the formatter is collapsed or
	// the item is itself a sequence. A NotExpression is never wrapped, because its EmitWithContext
	// already writes that same pair around its operand.
	bool LCollapsed = AFormatter.Collapsed;
	bool LBrackets = (LCollapsed || AExpression is ExpressionSequence) && !(AExpression is NotExpression);
	if (LBrackets)
	    AFormatter.WriteLine(StringTable.cup(23448));
	AExpression.EmitWithContext(AFormatter, AFormattingOptions, AFormattingLevel, ALevel);
	if (LBrackets)
	    AFormatter.WriteLine(StringTable.cup(23540));
    }
}

/// <internal />
internal class UnaryExpression : Expression
{
    /// <internal />
    internal Expression LExpression;

    /// <internal />
    internal UnaryExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal UnaryExpression(MetadataCache AOwner, Expression ALeftExpression) : base(AOwner)
    {
	LExpression = ALeftExpression;
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	AFieldList.AddField(typeof(UnaryExpression).GetField(StringTable.cup(23548), SqlHelpers.ReflectionFlags));
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// The base hook runs before the operand is written. WriteLeft below writes only the operand,
	// and ConvertExpression uses it to skip the base step.
	base.ExecuteExtensionCore(AFormatter, AFormattingOptions);
	ApplyExtender(LExpression, AFormatter, AFormattingOptions);
    }

    /// <internal />
    internal void WriteLeft(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	ApplyExtender(LExpression, AFormatter, AFormattingOptions);
    }
}

/// <internal />
internal class PrefixExpression : UnaryExpression
{
    /// <internal />
    internal PrefixExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal PrefixExpression(MetadataCache AOwner, Expression ALeftExpression) : base(AOwner, ALeftExpression)
    {
    }

    /// <internal />
    internal override void OnLink(Expression AExpression)
    {
	// When the incoming expression refers to the same target as the operand, the operand is
	// disposed and LExpression becomes null through the ref. OnUnlink below restores an operand
	// only while it is null, as a CloneTyped copy of the expression passed in.
	if (SqlHelpers.SameReferenceTarget(LExpression, AExpression))
	    SqlHelpers.DisposeAndClear(ref LExpression);
    }

    /// <internal />
    internal override void OnUnlink(Expression AExpression)
    {
	// A non-null operand is left untouched.
	if (LExpression == null)
	    LExpression = AExpression.CloneTyped(Context);
    }

    /// <internal />
    internal override Expression CreateRelation(out Expression AExpr)
    {
	// Hands out the operand object itself and leaves this node unchanged.
	AExpr = LExpression;
	return this;
    }
}

/// <internal />
internal class ParenthesizedExpression : PrefixExpression
{
    /// <internal />
    internal ParenthesizedExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal ParenthesizedExpression(MetadataCache AOwner, Expression ALeftExpression) : base(AOwner, ALeftExpression)
    {
    }

    /// <internal />
    internal override bool IsComplex()
    {
	return ((true));
    }
}

/// <internal />
internal sealed class BetweenExpression : ParenthesizedExpression
{
    /// <internal />
    internal bool IsNegated;

    /// <internal />
    internal Expression Min;

    /// <internal />
    internal Expression Max;

    /// <internal />
    internal BetweenExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal BetweenExpression(MetadataCache AOwner, Expression ALeftExpression) : base(AOwner, ALeftExpression)
    {
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	AFieldList.AddField(typeof(BetweenExpression).GetField(StringTable.cup(23488), SqlHelpers.ReflectionFlags));
	AFieldList.AddField(typeof(BetweenExpression).GetField(StringTable.cup(23500), SqlHelpers.ReflectionFlags));
    }

    /// <internal />
    internal override void Assign(object source)
    {
	// Only IsNegated is copied by this override; Min and Max are not touched here.
	base.Assign(source);

	if (source is BetweenExpression)
	    IsNegated = ((BetweenExpression) source).IsNegated;
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// After the left operand, the output is: entry 23496 (only when IsNegated), entry 23508, Min,
	// entry 23536, then Max, with Start calls between each. Min and Max go through
	// ApplyExtenderCore with false.
	base.ExecuteExtensionCore(AFormatter, AFormattingOptions);
	if (IsNegated)
	{
	    AFormatter.Start();
	    AFormatter.WriteCased(StringTable.cup(23496));
	}
	AFormatter.Start();
	AFormatter.WriteCased(StringTable.cup(23508));
	AFormatter.Start();
	ApplyExtenderCore(Min, AFormatter, AFormattingOptions, false);
	AFormatter.Start();
	AFormatter.WriteCased(StringTable.cup(23536));
	AFormatter.Start();
	ApplyExtenderCore(Max, AFormatter, AFormattingOptions, false);
    }

    /// <internal />
    internal override bool IsComplex()
    {
	return ((true));
    }
}

/// <internal />
internal sealed class NotExpression : UnaryExpression
{
    /// <internal />
    internal NotExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal NotExpression(MetadataCache AOwner, Expression ALeftExpression) : base(AOwner, ALeftExpression)
    {
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// The operand is wrapped in the entry 23448 and 23540 strings on both render paths, which is
	// why ArgumentList.FormattingMethod adds no pair of its own around a NotExpression.
	AFormatter.WriteLine(StringTable.cup(23448));
	base.ExecuteExtensionCore(AFormatter, AFormattingOptions);
	AFormatter.WriteLine(StringTable.cup(23540));
    }

    /// <internal />
    internal override void OnLink(Expression AExpression)
    {
	// Unlike PrefixExpression, NOT never clears its operand. It passes the notification down, and
	// nothing happens when the operand is null.
	if (LExpression != null)
	    LExpression.OnLink(AExpression);
    }

    /// <internal />
    internal override void OnUnlink(Expression AExpression)
    {
	if (LExpression != null)
	    LExpression.OnUnlink(AExpression);
    }

    /// <internal />
    internal override Expression CreateRelation(out Expression AExpr)
    {
	// Recurses into the operand and replaces it with the returned node, so the NOT wrapper stays
	// on top. A null operand gives a null AExpr.
	if (LExpression != null)
	    LExpression = LExpression.CreateRelation(out AExpr);
	else
	    AExpr = null;
	return this;
    }

    /// <internal />
    internal override void EmitWithContext(TextFormatter AFormatter, TransitionSettings AFormattingOptions, LineOptions AFormattingLevel, int ALevel)
    {
	AFormatter.WriteLine(StringTable.cup(23448));
	// AddWidth and RemoveWidth share the same Weight test, so a positive weight widens the
	// formatter only while the operand is emitted; zero or a negative weight changes nothing.
	if (AFormattingLevel.Weight > 0)
	    AFormatter.AddWidth(AFormattingLevel.Weight);
	if (LExpression != null)
	    LExpression.EmitWithContext(AFormatter, AFormattingOptions, AFormattingLevel, ALevel + 1);
	if (AFormattingLevel.Weight > 0)
	    AFormatter.RemoveWidth();
	AFormatter.WriteLine(StringTable.cup(23540));
    }

    /// <internal />
    internal override bool IsComplex()
    {
	// Complexity comes from the operand alone, so a NOT with no operand is not complex.
	return LExpression != null && LExpression.IsComplex();
    }
}

/// <internal />
internal sealed class CaseExpression : ExpressionList
{
    /// <internal />
    internal Expression Value;

    /// <internal />
    internal Expression ElseExpression;

    /// <internal />
    internal CaseExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	AFieldList.AddField(typeof(CaseExpression).GetField(StringTable.cup(23516), SqlHelpers.ReflectionFlags));
	AFieldList.AddField(typeof(CaseExpression).GetField(StringTable.cup(23514), SqlHelpers.ReflectionFlags));
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// Writes entry 23339, then widens the formatter by AFormattingOptions.Mode for the body. It
	// then writes Value, then each item at pending level 0 with the indent reset to 0 after it.
	// The else part uses entry 23350 and appears only when ElseExpression is set. The width is
	// removed before the closing entry 23357, matching the AddWidth above.
	AFormatter.WriteCased(StringTable.cup(23339));
	AFormatter.Start();
	AFormatter.AddWidth(AFormattingOptions.Mode);
	ApplyExtender(Value, AFormatter, AFormattingOptions);
	for (int i = 0; i < Count; i++)
	{
	    AFormatter.SetPendingLevel(0);
	    Items[i].Render(AFormatter, AFormattingOptions);
	    AFormatter.SetIndent(0);
	}
	if (ElseExpression != null)
	{
	    AFormatter.SetPendingLevel(0);
	    AFormatter.WriteCased(StringTable.cup(23350));
	    AFormatter.Start();
	    ElseExpression.Render(AFormatter, AFormattingOptions);
	    AFormatter.SetIndent(0);
	}
	AFormatter.SetPendingLevel(0);
	AFormatter.RemoveWidth();
	AFormatter.WriteCased(StringTable.cup(23357));
    }
}

/// <internal />
internal class TypedExpression : PrefixExpression
{
    /// <internal />
    internal ActiveDatabaseSoftware.ActiveQueryBuilder.v1.SQLType CastToType;

    /// <internal />
    internal TypedExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal TypedExpression(MetadataCache AOwner, Expression ALeftExpression) : base(AOwner, ALeftExpression)
    {
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	AFieldList.AddField(typeof(TypedExpression).GetField(StringTable.cup(23353), SqlHelpers.ReflectionFlags));
    }
}

/// <internal />
internal sealed class CastExpression : TypedExpression
{
    /// <internal />
    internal CastExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal CastExpression(MetadataCache AOwner, Expression ALeftExpression) : base(AOwner, ALeftExpression)
    {
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// The output order is entry 23298, entry 23448, the operand via the UnaryExpression base,
	// entry 23117, CastToType, and entry 23540.
	AFormatter.WriteCased(StringTable.cup(23298));
	AFormatter.WriteLine(StringTable.cup(23448));
	base.ExecuteExtensionCore(AFormatter, AFormattingOptions);
	AFormatter.Start();
	AFormatter.WriteCased(StringTable.cup(23117));
	AFormatter.Start();
	ApplyExtender(CastToType, AFormatter, AFormattingOptions);
	AFormatter.WriteLine(StringTable.cup(23540));
    }
}

/// <internal />
internal sealed class ConvertExpression : TypedExpression
{
    /// <internal />
    internal ConvertExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal ConvertExpression(MetadataCache AOwner, Expression ALeftExpression) : base(AOwner, ALeftExpression)
    {
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// Only the operand is written before entry 23305 and the target type; no surrounding pair is
	// added.
	WriteLeft(AFormatter, AFormattingOptions);
	AFormatter.WriteLine(StringTable.cup(23305));
	ApplyExtender(CastToType, AFormatter, AFormattingOptions);
    }
}

/// <internal />
internal sealed class ColumnReference : Expression
{
    /// <internal />
    internal ColumnReferenceNode Column;

    /// <internal />
    internal ColumnReference(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	AFieldList.AddField(typeof(ColumnReference).GetField(StringTable.cup(23306), SqlHelpers.ReflectionFlags));
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// Rendering is left entirely to the Column node through ApplyExtender.
	ApplyExtender(Column, AFormatter, AFormattingOptions);
    }
}

/// <internal />
internal class BinaryExpression : PrefixExpression
{
    /// <internal />
    internal TextNode OperatorObj;

    /// <internal />
    internal BinaryExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal BinaryExpression(MetadataCache AOwner, Expression ALeftExpression) : base(AOwner)
    {
	// OperatorObj stays null with this constructor.
	LExpression = ALeftExpression;
    }

    /// <internal />
    internal BinaryExpression(MetadataCache AOwner, string AName) : base(AOwner)
    {
	// A new TextNode tied to the same MetadataCache carries the operator text; LExpression stays
	// null.
	OperatorObj = new TextNode(AOwner);
	OperatorObj.Text = AName;
    }

    /// <internal />
    internal BinaryExpression(MetadataCache AOwner, Expression ALeftExpression, string AName) : base(AOwner)
    {
	LExpression = ALeftExpression;
	OperatorObj = new TextNode(AOwner);
	OperatorObj.Text = AName;
    }

    /// <internal />
    internal BinaryExpression(MetadataCache AOwner, Expression ALeftExpression, TextNode AOperatorObj) : base(AOwner)
    {
	LExpression = ALeftExpression;
	// The given TextNode instance itself is stored, so the caller and this node share it.
	OperatorObj = AOperatorObj;
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	AFieldList.AddField(typeof(BinaryExpression).GetField(StringTable.cup(23315), SqlHelpers.ReflectionFlags));
    }
}

/// <internal />
internal class LogicalExpression : BinaryExpression
{
    /// <internal />
    internal Phase OperatorKind;

    /// <internal />
    internal LogicalExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal LogicalExpression(MetadataCache AOwner, Expression ALeftExpression, TextNode AOperatorObj) : base(AOwner, ALeftExpression, AOperatorObj)
    {
    }

    /// <internal />
    internal override void Assign(object source)
    {
	// Only OperatorKind is added on top of the base Assign.
	base.Assign(source);

	if (source is LogicalExpression)
	    this.OperatorKind = ((LogicalExpression) source).OperatorKind;
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// After the left operand, OperatorObj is written between Start calls when it is set. A cased
	// token chosen by OperatorKind follows: entry 23399 for Equal, 23395 for NotEqual, 23406 for
	// NotEqualCStyle, and nothing for any other kind. Both appear when OperatorObj is set and the
	// kind is one of those three.
	base.ExecuteExtensionCore(AFormatter, AFormattingOptions);
	if (OperatorObj != null)
	{
	    AFormatter.Start();
	    OperatorObj.Render(AFormatter, AFormattingOptions);
	    AFormatter.Start();
	}
	// output
	switch(OperatorKind)
	{
	    case Phase.Equal:
		AFormatter.WriteCased(StringTable.cup(23399));
		break;
	    case Phase.NotEqual:
		AFormatter.WriteCased(StringTable.cup(23395));
		break;
	    case Phase.NotEqualCStyle:
		AFormatter.WriteCased(StringTable.cup(23406));
		break;
	    default:
		break;
	}
    }
}

/// <internal />
internal sealed class PatternExpression : LogicalExpression
{
    /// <internal />
    internal Expression RExpression;

    /// <internal />
    internal PatternExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal PatternExpression(MetadataCache AOwner, Expression ALeftExpression, TextNode AOperatorObj) : base(AOwner, ALeftExpression, AOperatorObj)
    {
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	AFieldList.AddField(typeof(PatternExpression).GetField(StringTable.cup(23402), SqlHelpers.ReflectionFlags));
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// RExpression comes after the operator output, between the entry 23448 and 23540 strings.
	base.ExecuteExtensionCore(AFormatter, AFormattingOptions);
	AFormatter.WriteLine(StringTable.cup(23448));
	ApplyExtender(RExpression, AFormatter, AFormattingOptions);
	AFormatter.WriteLine(StringTable.cup(23540));
    }
}

/// <internal />
internal sealed class InExpression : LogicalExpression
{
    /// <internal />
    internal ExpressionNodeList Items;

    /// <internal />
    internal InExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal InExpression(MetadataCache AOwner, Expression ALeftExpression, TextNode AOperatorObj) : base(AOwner, ALeftExpression, AOperatorObj)
    {
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	AFieldList.AddField(typeof(InExpression).GetField(StringTable.cup(23422), SqlHelpers.ReflectionFlags));
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// The entry 23448 and 23540 strings are written even when Items is null, with nothing between
	// them.
	base.ExecuteExtensionCore(AFormatter, AFormattingOptions);
	AFormatter.WriteLine(StringTable.cup(23448));
	if (Items != null)
	{
	    // A temporary separator list is built on every render, holding entry 23542 plus whatever
	    // AddTwo appends, and handed to AcceptWithSeparator. The finally releases it even if
	    // rendering throws.
	    NodeList LSeparator = new NodeList(Context);
	    try
	    {
		LSeparator.AddKeywordNow(StringTable.cup(23542));
		LSeparator.AddTwo();
		Items.AcceptWithSeparator(AFormatter, AFormattingOptions, LSeparator);
	    }
	    finally
	    {
		LSeparator.ReleaseItems();
	    }
	}
	AFormatter.WriteLine(StringTable.cup(23540));
    }
}

/// <internal />
internal sealed class SubQueryExpression : LogicalExpression
{
    /// <internal />
    internal QueryBase SubQuery;

    /// <internal />
    internal SubQueryExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal SubQueryExpression(MetadataCache AOwner, Expression ALeftExpression, TextNode AOperatorObj) : base(AOwner, ALeftExpression, AOperatorObj)
    {
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	AFieldList.AddField(typeof(SubQueryExpression).GetField(StringTable.cup(23364), SqlHelpers.ReflectionFlags));
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	base.ExecuteExtensionCore(AFormatter, AFormattingOptions);
	AFormatter.WriteLine(StringTable.cup(23448));
	// The subquery is rendered with AFormatter.Border in place of AFormattingOptions, so the
	// caller's settings do not reach it.
	ApplyExtender(SubQuery, AFormatter, AFormatter.Border);
	AFormatter.WriteLine(StringTable.cup(23540));
    }
}

/// <internal />
internal sealed class ExpressionBuilder : ExpressionList
{
    /// <internal />
    internal ExpressionBuilder(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// Items are rendered back to back with no separator, so number nodes added by the Add methods
	// are rendered inline like any other item.
	for (int i = 0; i < Count; i++)
	{
	    ExtendableNode LExpression = Items[i];
	    LExpression.Render(AFormatter, AFormattingOptions);
	}
    }

    /// <internal />
    internal void AddNumber(int AValue)
    {
	Append(new NumberNode(Context, AValue));
    }

    /// <internal />
    internal void AddDefaultNumber()
    {
	// Same as AddNumber(2).
	AddNumber(2);
    }

    /// <internal />
    internal void AddExpressionFlagged(ExtendableNode AItem, bool ASetRelativeBreakAfter, int ARelativeBreakAfter)
    {
	// When the flag is set, a NumberNode holding ARelativeBreakAfter is appended first and the
	// item lands after it. For example, AddExpressionFlagged(x, true, 5) adds two entries: a
	// NumberNode with 5, then x.
	if (ASetRelativeBreakAfter)
	    AddNumber(ARelativeBreakAfter);
	Append(AItem);
    }

    /// <internal />
    internal void AddExpressionOrNot(ExtendableNode AItem, bool ASetRelativeBreakAfter)
    {
	// The OrNot variants fix the number at 2, and the Plain variants pass false, so they never add
	// a NumberNode. For example, AddKeywordOrNot(s, true) appends NumberNode(2) and then a
	// TermNode for s.
	AddExpressionFlagged(AItem, ASetRelativeBreakAfter, 2);
    }

    /// <internal />
    internal void AddExpressionPlain(ExtendableNode AItem)
    {
	AddExpressionFlagged(AItem, false, 2);
    }

    /// <internal />
    internal void AddStringFlagged(string AValue, bool ASetRelativeBreakAfter, int ARelativeBreakAfter)
    {
	if (ASetRelativeBreakAfter)
	    AddNumber(ARelativeBreakAfter);
	// Same pattern as AddExpressionFlagged, wrapping AValue in a RawTextNode.
	Append(new RawTextNode(Context, AValue));
    }

    /// <internal />
    internal void AddStringOrNot(string AValue, bool ASetRelativeBreakAfter)
    {
	AddStringFlagged(AValue, ASetRelativeBreakAfter, 2);
    }

    /// <internal />
    internal void AddStringPlain(string AValue)
    {
	AddStringFlagged(AValue, false, 2);
    }

    /// <internal />
    internal void AddIdentifierFlagged(string AValue, bool ASetRelativeBreakAfter, int ARelativeBreakAfter)
    {
	if (ASetRelativeBreakAfter)
	    AddNumber(ARelativeBreakAfter);
	// Same pattern, wrapping AValue in a QuotableIdentifier.
	Append(new QuotableIdentifier(Context, AValue));
    }

    /// <internal />
    internal void AddIdentifierOrNot(string AValue, bool ASetRelativeBreakAfter)
    {
	AddIdentifierFlagged(AValue, ASetRelativeBreakAfter, 2);
    }

    /// <internal />
    internal void AddIdentifierPlain(string AValue)
    {
	AddIdentifierFlagged(AValue, false, 2);
    }

    /// <internal />
    internal void AddQuotedFlagged(string AValue, bool ASetRelativeBreakAfter, int ARelativeBreakAfter)
    {
	if (ASetRelativeBreakAfter)
	    AddNumber(ARelativeBreakAfter);
	// Same pattern, wrapping AValue in a QuotedTextNode.
	Append(new QuotedTextNode(Context, AValue));
    }

    /// <internal />
    internal void AddQuotedOrNot(string AValue, bool ASetRelativeBreakAfter)
    {
	AddQuotedFlagged(AValue, ASetRelativeBreakAfter, 2);
    }

    /// <internal />
    internal void AddQuotedPlain(string AValue)
    {
	AddQuotedFlagged(AValue, false, 2);
    }

    /// <internal />
    internal void AddParameterFlagged(string AValue, bool ASetRelativeBreakAfter, int ARelativeBreakAfter)
    {
	if (ASetRelativeBreakAfter)
	    AddNumber(ARelativeBreakAfter);
	// Same pattern; here AValue is wrapped in a ColumnNode.
	Append(new ColumnNode(Context, AValue));
    }

    /// <internal />
    internal void AddParameterOrNot(string AValue, bool ASetRelativeBreakAfter)
    {
	AddParameterFlagged(AValue, ASetRelativeBreakAfter, 2);
    }

    /// <internal />
    internal void AddParameterPlain(string AValue)
    {
	AddParameterFlagged(AValue, false, 2);
    }

    /// <internal />
    internal void AddKeywordFlagged(string AValue, bool ASetRelativeBreakAfter, int ARelativeBreakAfter)
    {
	if (ASetRelativeBreakAfter)
	    AddNumber(ARelativeBreakAfter);
	// Same pattern, wrapping AValue in a TermNode.
	Append(new TermNode(Context, AValue));
    }

    /// <internal />
    internal void AddKeywordOrNot(string AValue, bool ASetRelativeBreakAfter)
    {
	AddKeywordFlagged(AValue, ASetRelativeBreakAfter, 2);
    }

    /// <internal />
    internal void AddKeywordPlain(string AValue)
    {
	AddKeywordFlagged(AValue, false, 2);
    }

    /// <internal />
    internal void AddSymbolFlagged(string AValue, bool ASetRelativeBreakAfter, int ARelativeBreakAfter)
    {
	if (ASetRelativeBreakAfter)
	    AddNumber(ARelativeBreakAfter);
	// Same pattern, wrapping AValue in an OperatorNode.
	Append(new OperatorNode(Context, AValue));
    }

    /// <internal />
    internal void AddSymbolOrNot(string AValue, bool ASetRelativeBreakAfter)
    {
	AddSymbolFlagged(AValue, ASetRelativeBreakAfter, 2);
    }

    /// <internal />
    internal void AddSymbolPlain(string AValue)
    {
	AddSymbolFlagged(AValue, false, 2);
    }
}

/// <internal />
internal sealed class FormattedCastExpression : TypedExpression
{
    /// <internal />
    public TermNode Style;

    /// <internal />
    internal FormattedCastExpression(MetadataCache AOwner) : base(AOwner)
    {
    }

    /// <internal />
    protected override void GetASTFields(FieldInfoBuffer AFieldList)
    {
	base.GetASTFields(AFieldList);
	AFieldList.AddField(typeof(FormattedCastExpression).GetField(StringTable.cup(23375), SqlHelpers.ReflectionFlags));
    }

    /// <internal />
    internal override void ExecuteExtensionCore(TextFormatter AFormatter, TransitionSettings AFormattingOptions)
    {
	// Unlike CastExpression, the target type comes first. The order is entry 23381, entry 23448,
	// CastToType, entry 23542, the operand via the base, then entry 23542 and Style only when
	// Style is set, and entry 23540 last.
	AFormatter.WriteCased(StringTable.cup(23381));
	AFormatter.WriteLine(StringTable.cup(23448));
	ApplyExtender(CastToType, AFormatter, AFormattingOptions);
	AFormatter.WriteLine(StringTable.cup(23542));
	base.ExecuteExtensionCore(AFormatter, AFormattingOptions);
	if (Style != null)
	{
	    AFormatter.WriteLine(StringTable.cup(23542));
	    Style.Render(AFormatter, AFormattingOptions);
	}
	AFormatter.WriteLine(StringTable.cup(23540));
    }
}
