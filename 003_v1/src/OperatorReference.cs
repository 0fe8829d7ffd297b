/*
 * A binary expression that writes its base output and then renders the operator node when present,
 * with no Start call between them.
 */
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class OperatorReference : BinaryExpression
{
	
	internal OperatorReference(MetadataCache cache) : base(cache)
	{
	}
	
	internal OperatorReference(MetadataCache cache, Expression left) : base(cache, left)
	{
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		if (OperatorObj != null)
			OperatorObj.Render(formatter, settings);
	}
}
