/*
 * An expression holding a QueryBase sub-query, registered by reflection under entry 23364. It
 * renders only that sub-query between entries 23448 and 23540, using formatter.Border in place of
 * the caller's settings.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class InSubQuery : Expression
{
	
	internal QueryBase SubQuery;
	
	internal InSubQuery(MetadataCache cache) : base(cache)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(InSubQuery).GetField(StringTable.GetString(23364), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		formatter.WriteLine(StringTable.GetString(23448));
		ApplyExtender(SubQuery, formatter, formatter.Border);
		formatter.WriteLine(StringTable.GetString(23540));
	}
}
