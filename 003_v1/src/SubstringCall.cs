/*
 * A FunctionCall variant that writes arguments in fixed positions: the name (or raw entry 22697
 * when Name is null), entry 23448, Params[0], entry 22707, Params[1], then entry 22718 with
 * Params[2] if present, and entry 23540. Parameters after the third are not written.
 */
using System;
using System.Data;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class SubstringCall : FunctionCall
{
	
	internal SubstringCall(MetadataCache cache) : base(cache)
	{
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		IdentifierPath name = Name;
		if (name != null)
		{
			ApplyExtender(Name, formatter, settings);
		}
		else
		{
			formatter.WriteRaw(StringTable.GetString(22697));
		}
		formatter.WriteLine(StringTable.GetString(23448));
		if (Params != null && Params.Count > 0)
		{
			ApplyExtenderCore(Params[0], formatter, settings, true);
		}
		// Entry 22707 is written even when Params is null or empty. For example, zero parameters
		// gives the name, 23448, 22707 and 23540.
		formatter.WriteCased(StringTable.GetString(22707));
		formatter.Start();
		if (Params != null && Params.Count > 1)
		{
			ApplyExtender(Params[1], formatter, settings);
		}
		if (Params != null && 2 < Params.Count)
		{
			formatter.Start();
			formatter.WriteCased(StringTable.GetString(22718));
			formatter.Start();
			ApplyExtender(Params[2], formatter, settings);
		}
		formatter.WriteLine(StringTable.GetString(23540));
	}
}
