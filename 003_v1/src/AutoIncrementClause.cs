/*
 * Extends the NegatableExpression rendering by adding entry 22778 after a Start call, so the base
 * output, including any negation entry, always comes first.
 */
using System.Data;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class AutoIncrementClause : NegatableExpression
{
	
	internal AutoIncrementClause(MetadataCache cache) : base(cache)
	{
	}
	
	internal AutoIncrementClause(MetadataCache cache, Expression operand) : base(cache, operand)
	{
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		formatter.Start();
		formatter.WriteCased(StringTable.GetString(22778));
	}
}
