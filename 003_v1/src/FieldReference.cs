/*
 * A unary expression that follows the base rendering with a field part: entry 23484 and then
 * FieldName when a name is set, otherwise entry 22700 alone. FieldName is registered by reflection
 * under entry 23386.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class FieldReference : UnaryExpression
{
	
	public TextNodeBase FieldName;
	
	internal FieldReference(MetadataCache cache) : base(cache)
	{
	}
	
	internal FieldReference(MetadataCache cache, Expression operand) : base(cache, operand)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(FieldReference).GetField(StringTable.GetString(23386), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		base.ExecuteExtensionCore(formatter, settings);
		// A missing name does not skip the field part; it switches to entry 22700.
		if (FieldName != null)
		{
			formatter.WriteLine(StringTable.GetString(23484));
			FieldName.Render(formatter, settings);
		}
		else
			formatter.WriteLine(StringTable.GetString(22700));
	}
}
