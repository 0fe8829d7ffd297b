/*
 * A binary comparison that adds a right-hand operand, RExpression, to the left operand and
 * operator kept by BinaryExpression. Rendering writes the base output, then the operator, then the
 * right operand. GetASTFields registers the extra field by reflection, and unlinking is passed
 * down to the right side as well.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class ComparisonExpression : BinaryExpression
{
	
	/// <summary>
	/// Only the four-argument constructor sets this right-hand operand; under the other
	/// constructors it stays null unless assigned directly.
	/// </summary>
	internal Expression RExpression;
	
	internal ComparisonExpression(MetadataCache cache) : base(cache)
	{
	}
	
	internal ComparisonExpression(MetadataCache cache, Expression left) : base(cache, left)
	{
	}
	
	internal ComparisonExpression(MetadataCache cache, string op) : base(cache, op)
	{
	}
	
	internal ComparisonExpression(MetadataCache cache, Expression left, string op) : base(cache, left, op)
	{
	}
	
	internal ComparisonExpression(MetadataCache cache, Expression left, TextNode operatorNode) : base(cache, left, operatorNode)
	{
	}
	
	internal ComparisonExpression(MetadataCache cache, Expression left, TextNode operatorNode, Expression right) : base(cache, left, operatorNode)
	{
		RExpression = right;
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		// The field is looked up by the name held in entry 23402, using
		// SqlHelpers.ReflectionFlags, and added after the base fields.
		fields.AddField(typeof(ComparisonExpression).GetField(StringTable.GetString(23402), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		formatter.Start();
		ApplyExtender(OperatorObj, formatter, settings);
		formatter.SetPendingLevel(2);
		ApplyExtender(RExpression, formatter, settings);
	}
	
	internal override bool IsComplex()
	{
		System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
		// The operator list is fetched from the database source on every call, and the result is
		// true only when the operator text matches an entry exactly. List.IndexOf uses ordinal,
		// case-sensitive string equality, so text that differs only in case does not match.
		Context.DatabaseSource.GetComparisonOperators(items);
		return items.IndexOf(OperatorObj.Text) != -1;
	}
	
	internal override void OnUnlink(Expression target)
	{
		base.OnUnlink(target);
		// Base unlinking covers the left side; the right operand is checked for null because it is
		// optional.
		if (RExpression != null)
		{
			RExpression.OnUnlink(target);
		}
	}
}
