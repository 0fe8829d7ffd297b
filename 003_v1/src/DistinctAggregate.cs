/*
 * A ParenthesizedExpression that, after the base output, writes entry 23496 when IsDistinct is set
 * and then always entry 23162, each after a Start call. Assign copies the flag, so copies keep it.
 */
using System.Data;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal class DistinctAggregate : ParenthesizedExpression
{
	
	internal bool IsDistinct;
	
	internal DistinctAggregate(MetadataCache cache) : base(cache)
	{
	}
	
	internal DistinctAggregate(MetadataCache cache, Expression operand) : base(cache, operand)
	{
	}
	
	internal override void Assign(object source)
	{
		base.Assign(source);
		// Assigning from a source that is not a DistinctAggregate leaves IsDistinct unchanged.
		if (source is DistinctAggregate)
		{
			IsDistinct = ((DistinctAggregate)source).IsDistinct;
		}
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		if (IsDistinct)
		{
			formatter.Start();
			formatter.WriteCased(StringTable.GetString(23496));
		}
		formatter.Start();
		formatter.WriteCased(StringTable.GetString(23162));
	}
}
