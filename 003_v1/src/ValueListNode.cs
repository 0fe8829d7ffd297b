/*
 * Writes Items between entries 23448 and 23540, joined by a temporary separator holding entry
 * 23542 and whatever AddTwo adds; a null Items leaves only the two entries.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class ValueListNode : Expression
{
	
	internal ExpressionNodeList Items;
	
	internal ValueListNode(MetadataCache cache) : base(cache)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(ValueListNode).GetField(StringTable.GetString(23422), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		formatter.WriteLine(StringTable.GetString(23448));
		if (Items != null)
		{
			NodeList separator = new NodeList(Context);
			try
			{
				separator.AddKeywordNow(StringTable.GetString(23542));
				separator.AddTwo();
				Items.AcceptWithSeparator(formatter, settings, separator);
			}
			finally
			{
				// ReleaseItems runs in the finally block even if rendering throws; here the
				// separator is released rather than disposed.
				separator.ReleaseItems();
			}
		}
		formatter.WriteLine(StringTable.GetString(23540));
	}
}
