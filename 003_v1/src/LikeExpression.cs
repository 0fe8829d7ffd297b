/*
 * A ParenthesizedExpression for a pattern-match form. After the base output and pending level 3,
 * it writes an optional entry 23496, the Pattern text, the Like operand and, when Escape is set,
 * entry 22729 followed by Escape. Two fields are registered under entries 22722 and 22729.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class LikeExpression : ParenthesizedExpression
{
	
	/// <summary>
	/// Written directly through WriteCased rather than taken from the string table.
	/// </summary>
	internal string Pattern;
	
	/// <summary>
	/// Controls whether entry 23496 comes before Pattern; the trailing part depends only on Escape
	/// being non-null.
	/// </summary>
	internal bool HasEscape;
	
	internal Expression Like;
	
	internal Expression Escape;
	
	internal LikeExpression(MetadataCache cache) : base(cache)
	{
	}
	
	internal LikeExpression(MetadataCache cache, Expression operand) : base(cache, operand)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(LikeExpression).GetField(StringTable.GetString(22722), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(LikeExpression).GetField(StringTable.GetString(22729), SqlHelpers.ReflectionFlags));
	}
	
	internal override void Assign(object source)
	{
		base.Assign(source);
		// Only Pattern and HasEscape are copied here; the Like and Escape operands are not copied
		// by this override.
		if (source is LikeExpression)
		{
			Pattern = ((LikeExpression)source).Pattern;
			HasEscape = ((LikeExpression)source).HasEscape;
		}
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		formatter.SetPendingLevel(3);
		if (HasEscape)
		{
			formatter.WriteCased(StringTable.GetString(23496));
			formatter.Start();
		}
		formatter.WriteCased(Pattern);
		formatter.Start();
		ApplyExtender(Like, formatter, settings);
		if (Escape != null)
		{
			formatter.Start();
			formatter.WriteCased(StringTable.GetString(22729));
			formatter.Start();
			Escape.Render(formatter, settings);
		}
	}
}
