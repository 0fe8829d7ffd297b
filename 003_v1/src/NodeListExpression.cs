/*
 * An expression that wraps a NodeList, registered by reflection under entry 23422. It renders by
 * passing the list straight to ApplyExtender, with no brackets or separator of its own.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class NodeListExpression : Expression
{
	
	public NodeList Items;
	
	internal NodeListExpression(MetadataCache cache) : base(cache)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(NodeListExpression).GetField(StringTable.GetString(23422), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		ApplyExtender(Items, formatter, settings);
	}
}
