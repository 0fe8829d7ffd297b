using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

/// <summary>
/// Only registers RExpression for traversal; rendering is left to PrefixExpression.
/// </summary>
internal sealed class BinaryExpression2 : PrefixExpression
{
	
	internal Expression RExpression;
	
	internal BinaryExpression2(MetadataCache cache) : base(cache)
	{
	}
	
	internal BinaryExpression2(MetadataCache cache, Expression left) : base(cache, left)
	{
	}
	
	internal BinaryExpression2(MetadataCache cache, Expression left, Expression right) : base(cache, left)
	{
		RExpression = right;
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(BinaryExpression2).GetField(StringTable.GetString(23402), SqlHelpers.ReflectionFlags));
	}
}
