/*
 * An expression that wraps one QuotableIdentifier, registered by reflection under entry 23444. It
 * is rendered by passing the identifier straight to ApplyExtender with the caller's settings, with
 * nothing written around it.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class NamedReference : Expression
{
	
	public QuotableIdentifier Name;
	
	internal NamedReference(MetadataCache cache) : base(cache)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(NamedReference).GetField(StringTable.GetString(23444), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		ApplyExtender(Name, formatter, settings);
	}
}
