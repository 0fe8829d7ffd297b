/*
 * Renders two bracketed pairs: LeftBegin and LeftEnd separated by entry 23542 inside entries 23448
 * and 23540, then entry 22529, then RightBegin and RightEnd in the same bracketed form. All four
 * operands are registered by reflection. The ParenthesizedExpression base rendering is not called.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class RangeExpression : ParenthesizedExpression
{
	
	internal Expression LeftBegin;
	
	internal Expression LeftEnd;
	
	internal Expression RightBegin;
	
	internal Expression RightEnd;
	
	internal RangeExpression(MetadataCache cache) : base(cache)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(RangeExpression).GetField(StringTable.GetString(22747), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(RangeExpression).GetField(StringTable.GetString(22573), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(RangeExpression).GetField(StringTable.GetString(22581), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(RangeExpression).GetField(StringTable.GetString(22590), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		formatter.WriteLine(StringTable.GetString(23448));
		ApplyExtender(LeftBegin, formatter, settings);
		formatter.WriteLine(StringTable.GetString(23542));
		ApplyExtender(LeftEnd, formatter, settings);
		formatter.WriteLine(StringTable.GetString(23540));
		// Start calls appear only around entry 22529, not inside the brackets or after the
		// separators.
		formatter.Start();
		formatter.WriteCased(StringTable.GetString(22529));
		formatter.Start();
		formatter.WriteLine(StringTable.GetString(23448));
		ApplyExtender(RightBegin, formatter, settings);
		formatter.WriteLine(StringTable.GetString(23542));
		ApplyExtender(RightEnd, formatter, settings);
		formatter.WriteLine(StringTable.GetString(23540));
	}
}
