/*
 * Extends DistinctAggregate with a QueryBase sub-query. After the inherited output and a Start
 * call, it writes the sub-query between entries 23448 and 23540, rendered with formatter.Border in
 * place of the caller's settings.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class ExistsSubQuery : DistinctAggregate
{
	
	internal QueryBase SubQuery;
	
	internal ExistsSubQuery(MetadataCache cache) : base(cache)
	{
	}
	
	internal ExistsSubQuery(MetadataCache cache, Expression operand) : base(cache, operand)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		// Registers the field under entry 23364, the same entry SubQueryNode and InSubQuery use
		// for their own SubQuery fields.
		fields.AddField(typeof(ExistsSubQuery).GetField(StringTable.GetString(23364), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		formatter.Start();
		formatter.WriteLine(StringTable.GetString(23448));
		ApplyExtender(SubQuery, formatter, formatter.Border);
		formatter.WriteLine(StringTable.GetString(23540));
	}
}
