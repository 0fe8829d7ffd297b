/*
 * A unary expression that writes entry 23496 before its operand, setting pending level 4 between
 * them. Linking, unlinking and relation creation are passed to LExpression alone, and IsComplex
 * always returns true.
 */
using System.Data;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class NegationExpression : UnaryExpression
{
	
	internal NegationExpression(MetadataCache cache) : base(cache)
	{
	}
	
	internal NegationExpression(MetadataCache cache, Expression operand) : base(cache, operand)
	{
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		formatter.WriteCased(StringTable.GetString(23496));
		formatter.SetPendingLevel(4);
		base.ExecuteExtensionCore(formatter, settings);
	}
	
	internal override void OnLink(Expression target)
	{
		// The base OnLink is not called, and a null operand makes linking do nothing.
		if (LExpression != null)
		{
			LExpression.OnLink(target);
		}
	}
	
	internal override void OnUnlink(Expression target)
	{
		if (LExpression != null)
		{
			LExpression.OnUnlink(target);
		}
	}
	
	internal override bool IsComplex()
	{
		return true;
	}
	
	internal override Expression CreateRelation(out Expression relation)
	{
		if (LExpression != null)
		{
			// The operand is replaced by what its own CreateRelation returns, while this node
			// stays the result, so the negation keeps wrapping the rewritten operand; relation is
			// null when there is no operand.
			LExpression = LExpression.CreateRelation(out relation);
		}
		else
		{
			relation = null;
		}
		return this;
	}
}
