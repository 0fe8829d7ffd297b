/*
 * An expression with two operands: the left one is kept by the base PrefixExpression and the right
 * one in RExpression. Its AST field list is the base's fields plus one field of this type, looked
 * up by a name from the string table with the library's reflection flags.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class OperandPairExpression : PrefixExpression
{
	
	internal Expression RExpression;
	
	internal OperandPairExpression(MetadataCache cache) : base(cache)
	{
	}
	
	internal OperandPairExpression(MetadataCache cache, Expression left) : base(cache, left)
	{
	}
	
	internal OperandPairExpression(MetadataCache cache, Expression left, Expression right) : base(cache, left)
	{
		RExpression = right;
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(OperandPairExpression).GetField(StringTable.GetString(23402), SqlHelpers.ReflectionFlags));
	}
}
