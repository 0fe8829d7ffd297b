/*
 * Renders a sub-query expression: entry 22545 through WriteCased, then the inherited SubQuery
 * between entries 23448 and 23540, rendered with formatter.Border in place of the caller's
 * settings.
 */
using System.Data;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class AnySubQuery : SubQueryNode
{
	
	internal AnySubQuery(MetadataCache cache) : base(cache)
	{
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		formatter.WriteCased(StringTable.GetString(22545));
		formatter.WriteLine(StringTable.GetString(23448));
		ApplyExtender(SubQuery, formatter, formatter.Border);
		formatter.WriteLine(StringTable.GetString(23540));
	}
}
