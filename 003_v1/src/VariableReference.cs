/*
 * A variable expression: entry 22627 is written, then the QuotableIdentifier in Variable through
 * ApplyExtender. The field is registered by reflection under entry 22552.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class VariableReference : Expression
{
	
	public QuotableIdentifier Variable;
	
	internal VariableReference(MetadataCache cache) : base(cache)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(VariableReference).GetField(StringTable.GetString(22552), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		formatter.WriteLine(StringTable.GetString(22627));
		ApplyExtender(Variable, formatter, settings);
	}
}
