/*
 * A conditional written as entry 22685, Condition, entry 23129, ThenExpression, an optional entry
 * 23350 with ElseExpression, and the closing entry 22686. Each operand follows a Start call and is
 * rendered through ApplyExtenderCore with true as the last argument.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class IfThenElseExpression : Expression
{
	
	internal Expression Condition;
	
	internal Expression ThenExpression;
	
	internal Expression ElseExpression;
	
	internal IfThenElseExpression(MetadataCache cache) : base(cache)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		// Unlike most nodes here, fields are looked up on GetType(), the runtime type, using names
		// from entries 22714, 22668 and 23514.
		fields.AddField(GetType().GetField(StringTable.GetString(22714), SqlHelpers.ReflectionFlags));
		fields.AddField(GetType().GetField(StringTable.GetString(22668), SqlHelpers.ReflectionFlags));
		fields.AddField(GetType().GetField(StringTable.GetString(23514), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		formatter.WriteCased(StringTable.GetString(22685));
		formatter.Start();
		ApplyExtenderCore(Condition, formatter, settings, true);
		formatter.WriteCased(StringTable.GetString(23129));
		formatter.Start();
		ApplyExtenderCore(ThenExpression, formatter, settings, true);
		// A null ElseExpression leaves out both its entry and its operand; Condition and
		// ThenExpression are passed on without a null check.
		if (ElseExpression != null)
		{
			formatter.WriteCased(StringTable.GetString(23350));
			formatter.Start();
			ApplyExtenderCore(ElseExpression, formatter, settings, true);
		}
		formatter.WriteCased(StringTable.GetString(22686));
	}
}
