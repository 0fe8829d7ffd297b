/*
 * Base for sub-query expressions, holding a QueryBase registered by reflection under entry 23364.
 * It adds no rendering of its own, and IsComplex always returns true.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal class SubQueryNode : Expression
{
	
	internal QueryBase SubQuery;
	
	internal SubQueryNode(MetadataCache cache) : base(cache)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(SubQueryNode).GetField(StringTable.GetString(23364), SqlHelpers.ReflectionFlags));
	}
	
	internal override bool IsComplex()
	{
		return true;
	}
}
