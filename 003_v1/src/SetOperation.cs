/*
 * Extends DistinctAggregate with an ExpressionNodeList, SetItems, written after the inherited
 * output and a Start call, between entries 23448 and 23540 with the caller's settings. SetItems is
 * registered by reflection under entry 22756.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class SetOperation : DistinctAggregate
{
	
	internal ExpressionNodeList SetItems;
	
	internal SetOperation(MetadataCache cache) : base(cache)
	{
	}
	
	internal SetOperation(MetadataCache cache, Expression operand) : base(cache, operand)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(SetOperation).GetField(StringTable.GetString(22756), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		formatter.Start();
		formatter.WriteLine(StringTable.GetString(23448));
		ApplyExtender(SetItems, formatter, settings);
		formatter.WriteLine(StringTable.GetString(23540));
	}
}
