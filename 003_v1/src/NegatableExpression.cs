/*
 * Base for clauses such as UniqueClause and PrimaryKeyClause. After the ParenthesizedExpression
 * output, it writes entry 22767 and, when IsNegated is set, entry 23496, each after a Start call.
 * Subclasses call this first and then add their own entry.
 */
using System.Data;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal class NegatableExpression : ParenthesizedExpression
{
	
	internal bool IsNegated;
	
	internal NegatableExpression(MetadataCache cache) : base(cache)
	{
	}
	
	internal NegatableExpression(MetadataCache cache, Expression operand) : base(cache, operand)
	{
	}
	
	internal override void Assign(object source)
	{
		base.Assign(source);
		// IsNegated keeps its value when the source is not a NegatableExpression.
		if (source is NegatableExpression)
		{
			IsNegated = ((NegatableExpression)source).IsNegated;
		}
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		formatter.Start();
		formatter.WriteCased(StringTable.GetString(22767));
		if (IsNegated)
		{
			formatter.Start();
			formatter.WriteCased(StringTable.GetString(23496));
		}
	}
}
