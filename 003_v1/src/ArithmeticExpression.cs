/*
 * A binary expression whose rendering writes its operator node first, after a Start call, and then
 * hands off to the BinaryExpression rendering.
 */
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class ArithmeticExpression : BinaryExpression
{
	
	internal ArithmeticExpression(MetadataCache cache) : base(cache)
	{
	}
	
	internal ArithmeticExpression(MetadataCache cache, string op) : base(cache, op)
	{
	}
	
	internal ArithmeticExpression(MetadataCache cache, Expression left, TextNode operatorNode) : base(cache, left, operatorNode)
	{
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		TextNode operatorNode = OperatorObj;
		// With no operator node, nothing comes before the base rendering, not even the Start call.
		if (operatorNode != null)
		{
			formatter.Start();
			OperatorObj.Render(formatter, settings);
		}
		base.ExecuteExtensionCore(formatter, settings);
	}
}
