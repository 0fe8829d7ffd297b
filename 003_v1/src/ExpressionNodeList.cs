/*
 * A typed NodeList whose indexer casts stored items to Expression. It renders its items through
 * AcceptWithSeparator, using a temporary separator list built for each rendering.
 */
using System.Data;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal class ExpressionNodeList : NodeList
{
	
	internal ExpressionNodeList(MetadataCache cache) : base(cache)
	{
	}
	
	internal Expression this[int index]
	{
		get
		{
			return GetItem(index);
		}
		
		set
		{
			SetItem(index, value);
		}
	}
	
	private Expression GetItem(int index)
	{
		// The explicit cast throws InvalidCastException if the stored item is not an Expression.
		return (Expression)Items[index];
	}
	
	private void SetItem(int index, Expression item)
	{
		Items[index] = item;
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		// The separator holds entry 23542 plus whatever AddTwo adds; the using block disposes it
		// once the items are rendered, even on an exception.
		using (NodeList separator = new NodeList(Context))
		{
			separator.AddKeywordNow(StringTable.GetString(23542));
			separator.AddTwo();
			AcceptWithSeparator(formatter, settings, separator);
		}
	}
}
