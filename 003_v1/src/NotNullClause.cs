/*
 * Extends the PrefixExpression rendering by adding entry 22781 after a Start call, so the base
 * output always comes first.
 */
using System.Data;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class NotNullClause : PrefixExpression
{
	
	internal NotNullClause(MetadataCache cache) : base(cache)
	{
	}
	
	internal NotNullClause(MetadataCache cache, Expression operand) : base(cache, operand)
	{
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		formatter.Start();
		formatter.WriteCased(StringTable.GetString(22781));
	}
}
