/*
 * Renders an ExpressionSequence as its items joined by entry 22750, in two ways. The plain pass
 * sets pending level 0 around each separator. The layout-aware pass increases depth for each
 * operand, picks line breaks from the LineOptions style, and may bracket operands based on the
 * formatter's Trimmed and Collapsed flags.
 */
using System.Data;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class DisjunctionSequence : ExpressionSequence
{
	
	internal DisjunctionSequence(MetadataCache cache) : base(cache)
	{
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		// An empty sequence writes nothing; item 0 is written without a separator before it.
		if (Count > 0)
		{
			this[0].Render(formatter, settings);
		}
		for (int index = 1; index < Count; index++)
		{
			formatter.SetPendingLevel(0);
			formatter.WriteCased(StringTable.GetString(22750));
			formatter.SetPendingLevel(0);
			this[index].Render(formatter, settings);
		}
	}
	
	internal override void EmitWithContext(TextFormatter formatter, TransitionSettings settings, LineOptions options, int depth)
	{
		if (Count == 0)
		{
			return;
		}
		// A single item is emitted directly, with no bracketing choice, but still one level
		// deeper.
		if (Count == 1)
		{
			this[0].EmitWithContext(formatter, settings, options, depth + 1);
			return;
		}
		EmitOperand(this[0], formatter, settings, options, depth + 1);
		for (int index = 1; index < Count; index++)
		{
			formatter.SetPendingLevel(1);
			formatter.WriteCased(StringTable.GetString(22750));
			// Expanded style always opens a block after the separator; Indented and Wrapped do so
			// only at depth 0, the outermost sequence. Any other case sets pending level 1.
			// Example: Indented at depth 1 takes the else branch.
			if (options.Style == Mode.Expanded || (options.Style == Mode.Indented || options.Style == Mode.Wrapped) && depth == 0)
			{
				formatter.BeginBlock();
			}
			else
			{
				formatter.SetPendingLevel(1);
			}
			EmitOperand(this[index], formatter, settings, options, depth + 1);
		}
	}
	
	private void EmitOperand(Expression operand, TextFormatter formatter, TransitionSettings settings, LineOptions options, int depth)
	{
		// Brackets the operand with entries 23448 and 23540 when the formatter is Trimmed and the
		// operand is a nested sequence, or Collapsed and it is not a sequence. A NotExpression is
		// not bracketed in either case.
		bool parenthesize;
		if (formatter.Trimmed && operand is ExpressionSequence)
		{
			parenthesize = !(operand is NotExpression);
		}
		else if (formatter.Collapsed && !(operand is ExpressionSequence))
		{
			parenthesize = !(operand is NotExpression);
		}
		else
		{
			parenthesize = false;
		}
		if (parenthesize)
		{
			formatter.WriteLine(StringTable.GetString(23448));
		}
		operand.EmitWithContext(formatter, settings, options, depth);
		if (parenthesize)
		{
			formatter.WriteLine(StringTable.GetString(23540));
		}
	}
}
