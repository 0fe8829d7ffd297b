/*
 * Renders a function call as its name, then the Params list joined by a temporary separator, all
 * bracketed by entries 23448 and 23540. A name the context reports as built-in is rendered from a
 * resolved clone. Name and Params are registered by reflection.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal class FunctionCall : Expression
{
	
	internal IdentifierPath Name;
	
	public NodeList Params;
	
	internal FunctionCall(MetadataCache cache) : base(cache)
	{
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(FunctionCall).GetField(StringTable.GetString(23444), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(FunctionCall).GetField(StringTable.GetString(23443), SqlHelpers.ReflectionFlags));
	}
	
	private void EmitBuiltinName(TextFormatter formatter, TransitionSettings settings, IdentifierPath name)
	{
		// Resolving works on a clone so the stored Name is left as it was; the finally block
		// releases the clone's items even if resolving or rendering throws.
		IdentifierPath resolved = name.CloneFor(Context);
		try
		{
			Context.ResolveBuiltinFunction(resolved);
			resolved.Render(formatter, settings);
		}
		finally
		{
			resolved.ReleaseItems();
		}
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		IdentifierPath name = Name;
		// With no name, the bracketed parameter list is still written.
		if (name != null)
		{
			bool isBuiltin = Context.IsBuiltinFunction(Name);
			if (isBuiltin)
			{
				EmitBuiltinName(formatter, settings, Name);
			}
			else
			{
				Name.Render(formatter, settings);
			}
		}
		formatter.WriteLine(StringTable.GetString(23448));
		// A null Params still yields the opening and closing entries, with nothing between them.
		if (Params != null)
		{
			NodeList separator = new NodeList(Context);
			try
			{
				separator.AddKeywordNow(StringTable.GetString(23542));
				separator.AddTwo();
				Params.AcceptWithSeparator(formatter, settings, separator);
			}
			finally
			{
				separator.ReleaseItems();
			}
		}
		formatter.WriteLine(StringTable.GetString(23540));
	}
}
