/*
 * A parameter expression that carries type details (DbType, type name, suffix, qualifier) and
 * references to a LinkedDataItem and a ProcedureParameter. It renders only Symbol followed by
 * Name, through ApplyExtenderCore with false, and registers only those two fields for reflection,
 * under entries 22536 and 23444. Assign copies the six type and link values from another
 * ParameterSpec.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ActiveDatabaseSoftware.ActiveQueryBuilder;

internal sealed class ParameterSpec : Expression
{
	
	/// <summary>
	/// Starts as DbType.Object until it is set or copied by Assign.
	/// </summary>
	private System.Data.DbType dataType = System.Data.DbType.Object;
	
	internal System.Data.DbType DataType
	{
		get
		{
			return dataType;
		}
		
		set
		{
			dataType = value;
		}
	}
	
	private string typeName;
	
	internal string TypeName
	{
		get
		{
			return typeName;
		}
		
		set
		{
			typeName = value;
		}
	}
	
	private string typeSuffix;
	
	internal string TypeSuffix
	{
		get
		{
			return typeSuffix;
		}
		
		set
		{
			typeSuffix = value;
		}
	}
	
	private string typeQualifier;
	
	internal string TypeQualifier
	{
		get
		{
			return typeQualifier;
		}
		
		set
		{
			typeQualifier = value;
		}
	}
	
	private LinkedDataItem converter;
	
	public LinkedDataItem Converter
	{
		get
		{
			return converter;
		}
		
		set
		{
			converter = value;
		}
	}
	
	private ProcedureParameter mapper;
	
	public ProcedureParameter Mapper
	{
		get
		{
			return mapper;
		}
		
		set
		{
			mapper = value;
		}
	}
	
	public ColumnNode Symbol;
	
	public TextNodeBase Name;
	
	internal ParameterSpec(MetadataCache cache) : base(cache)
	{
	}
	
	/// <summary>
	/// Name is typed as TextNodeBase but is filled here from a QuotableIdentifier; Symbol starts
	/// out null.
	/// </summary>
	internal ParameterSpec(MetadataCache cache, QuotableIdentifier name) : base(cache)
	{
		Name = name;
	}
	
	protected override void GetASTFields(FieldInfoBuffer fields)
	{
		base.GetASTFields(fields);
		fields.AddField(typeof(ParameterSpec).GetField(StringTable.GetString(22536), SqlHelpers.ReflectionFlags));
		fields.AddField(typeof(ParameterSpec).GetField(StringTable.GetString(23444), SqlHelpers.ReflectionFlags));
	}
	
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
	{
		ApplyExtenderCore(Symbol, formatter, settings, false);
		ApplyExtenderCore(Name, formatter, settings, false);
	}
	
	internal override void Assign(object source)
	{
		base.Assign(source);
		if (source is ParameterSpec)
		{
			// Copies the backing fields directly, bypassing the setters; Symbol and Name are not
			// copied by this override.
			dataType = ((ParameterSpec)source).DataType;
			typeName = ((ParameterSpec)source).TypeName;
			typeSuffix = ((ParameterSpec)source).TypeSuffix;
			typeQualifier = ((ParameterSpec)source).TypeQualifier;
			converter = ((ParameterSpec)source).Converter;
			mapper = ((ParameterSpec)source).Mapper;
		}
	}
}
