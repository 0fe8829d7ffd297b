/*
 * Extends the NegatableExpression rendering by adding entry 22760 after a Start call, so the base
 * output and any negation entry always come first.
 */
using System.Data;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class PrimaryKeyClause : NegatableExpression
{
	
	internal PrimaryKeyClause(MetadataCache cache) : base(cache)
	{
	}
	
	internal PrimaryKeyClause(MetadataCache cache, Expression operand) : base(cache, operand)
	{
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		formatter.Start();
		formatter.WriteCased(StringTable.GetString(22760));
	}
}
