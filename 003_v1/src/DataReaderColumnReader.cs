/*
 * Reads column metadata rows from a live IDataReader instead of a DataTable. Initialize runs
 * CommandText on the source's connection, keeps the open reader and resolves each configured
 * column name to an ordinal, using -1 for names left empty. HasNext then moves the reader forward
 * one row at a time, the Get overrides read the current row by those ordinals, and OnFinish closes
 * the reader. The Has checks inherited from DataTableColumnReader still work because they only
 * compare the ordinals set here with -1.
 */
using System;
using System.Data;
using System.Text;

internal sealed class DataReaderColumnReader : DataTableColumnReader
{
	/// <summary>
	/// Open reader created by Initialize and closed by OnFinish; every Get override reads its
	/// current row, so they only make sense after HasNext has returned true.
	/// </summary>
	private IDataReader reader;
	/// <summary>
	/// Query text used by both TryOpenReader and Initialize; it must be set before either is
	/// called.
	/// </summary>
	private string commandText;

	internal IDataReader Reader
	{
		get
		{
			return this.reader;
		}
	}

	internal string CommandText
	{
		get
		{
			return this.commandText;
		}
		set
		{
			this.commandText = value;
		}
	}

	public DataReaderColumnReader(MetadataCache source) : base(source)
	{
	}

	/// <summary>
	/// Reports whether CommandText can be executed. Any exception from ExecuteReader is swallowed
	/// and turned into false, and a reader that did open is closed in the finally block, so the
	/// probe leaves no open reader behind.
	/// </summary>
	internal bool TryOpenReader()
	{
		bool result = true;
		IDataReader dataReader = null;
		try
		{
			dataReader = base.Source.ConnectionSource.ExecuteReader(this.CommandText, true);
		}
		catch
		{
			result = false;
		}
		finally
		{
			if (dataReader != null && !dataReader.IsClosed)
			{
				dataReader.Close();
			}
		}
		return result;
	}

	/// <summary>
	/// Replaces the table-based lookup without calling the base Initialize, so DataTable is never
	/// read here. IDataReader.GetOrdinal throws IndexOutOfRangeException for a name the result set
	/// lacks, where DataTable.Columns.IndexOf would give -1.
	/// </summary>
	internal override void Initialize()
	{
		// Fails with a BuildException before any command runs when the connection is not open.
		if (!base.Source.ConnectionSource.IsOpen)
		{
			throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Get(19575), SqlHelpers.DefaultCategory));
		}
		this.reader = base.Source.ConnectionSource.ExecuteReader(this.CommandText, false);
		// The key ordinal is resolved whatever KeyColumnName holds, so it must name a result
		// column; every other name is optional and maps to -1 when null or empty.
		this.KeyColumnIndex = this.Reader.GetOrdinal(this.KeyColumnName);
		if (this.Reader != null && !string.IsNullOrEmpty(this.ValueColumnName))
		{
			this.ValueColumnIndex = this.Reader.GetOrdinal(this.ValueColumnName);
		}
		else
		{
			this.ValueColumnIndex = -1;
		}
		if (this.Reader != null && !string.IsNullOrEmpty(this.ObjectColumnName))
		{
			this.ObjectColumnIndex = this.Reader.GetOrdinal(this.ObjectColumnName);
		}
		else
		{
			this.ObjectColumnIndex = -1;
		}
		if (this.Reader != null && !string.IsNullOrEmpty(this.TagColumnName))
		{
			this.TagColumnIndex = this.Reader.GetOrdinal(this.TagColumnName);
		}
		else
		{
			this.TagColumnIndex = -1;
		}
		if (this.Reader != null && !string.IsNullOrEmpty(this.TextColumnName))
		{
			this.TextColumnIndex = this.Reader.GetOrdinal(this.TextColumnName);
		}
		else
		{
			this.TextColumnIndex = -1;
		}
		if (this.Reader != null && !string.IsNullOrEmpty(this.NumberColumnName))
		{
			this.NumberColumnIndex = this.Reader.GetOrdinal(this.NumberColumnName);
		}
		else
		{
			this.NumberColumnIndex = -1;
		}
		if (this.Reader != null && !string.IsNullOrEmpty(this.CountColumnName))
		{
			this.CountColumnIndex = this.Reader.GetOrdinal(this.CountColumnName);
		}
		else
		{
			this.CountColumnIndex = -1;
		}
		if (this.Reader != null && !string.IsNullOrEmpty(this.RankColumnName))
		{
			this.RankColumnIndex = this.Reader.GetOrdinal(this.RankColumnName);
		}
		else
		{
			this.RankColumnIndex = -1;
		}
		if (this.Reader != null && !string.IsNullOrEmpty(this.CodeColumnName))
		{
			this.CodeColumnIndex = this.Reader.GetOrdinal(this.CodeColumnName);
		}
		else
		{
			this.CodeColumnIndex = -1;
		}
		if (this.Reader != null && !string.IsNullOrEmpty(this.NoteColumnName))
		{
			this.NoteColumnIndex = this.Reader.GetOrdinal(this.NoteColumnName);
		}
		else
		{
			this.NoteColumnIndex = -1;
		}
		if (this.Reader != null && !string.IsNullOrEmpty(this.TitleColumnName))
		{
			this.TitleColumnIndex = this.Reader.GetOrdinal(this.TitleColumnName);
		}
		else
		{
			this.TitleColumnIndex = -1;
		}
	}

	/// <summary>
	/// The tag column feeds the key value as the raw cell, so a database null comes back as
	/// DBNull.Value; null is returned only when no tag column is configured.
	/// </summary>
	protected override object GetKeyValue()
	{
		if (this.TagColumnIndex != -1)
		{
			return this.Reader[this.TagColumnIndex];
		}
		return null;
	}

	protected override object GetUniqueValue()
	{
		if (this.ObjectColumnIndex != -1)
		{
			return this.Reader[this.ObjectColumnIndex];
		}
		return null;
	}

	protected override object GetValue()
	{
		if (this.ValueColumnIndex != -1)
		{
			return this.Reader[this.ValueColumnIndex];
		}
		return null;
	}

	/// <summary>
	/// Convert.ToString turns DBNull.Value into an empty string, so a null cell reaches
	/// NormalizeText as "", while an unconfigured column returns "" directly.
	/// </summary>
	protected override string GetDefaultValue()
	{
		if (this.CodeColumnIndex != -1)
		{
			return this.NormalizeText(Convert.ToString(this.Reader[this.CodeColumnIndex]));
		}
		return "";
	}

	/// <summary>
	/// Rebuilds the path from the current row: children are cleared, then one named element made
	/// from the key cell is added first, with case folding decided by the database source.
	/// </summary>
	protected override void ResetItem(IdentifierPath path)
	{
		path.ClearChildren();
		if (base.KeyColumnIndex == -1)
		{
			path.ClearChildren();
			return;
		}
		// Binary key cells are decoded as ASCII, e.g. bytes 0x61 0x62 give "ab"; any byte above
		// 0x7F becomes '?'.
		if (this.Reader[base.KeyColumnIndex] is byte[])
		{
			path.AddNamedFirst(this.NormalizeText(Encoding.ASCII.GetString((byte[])this.Reader[base.KeyColumnIndex])), base.Source.DatabaseSource.IsIdentCaseFolded());
			return;
		}
		path.AddNamedFirst(this.NormalizeText(Convert.ToString(this.Reader[base.KeyColumnIndex])), base.Source.DatabaseSource.IsIdentCaseFolded());
	}

	/// <summary>
	/// The count column supplies the precision; no column or a DBNull cell gives 0, and a value
	/// beyond Int32 range makes Convert.ToInt32 throw OverflowException.
	/// </summary>
	protected override int GetPrecision()
	{
		if (this.CountColumnIndex != -1 && this.Reader[this.CountColumnIndex] != DBNull.Value)
		{
			return Convert.ToInt32(this.Reader[this.CountColumnIndex]);
		}
		return 0;
	}

	/// <summary>
	/// The rank column supplies the scale, with the same DBNull-to-0 rule as GetPrecision.
	/// </summary>
	protected override int GetScale()
	{
		if (this.RankColumnIndex != -1 && this.Reader[this.RankColumnIndex] != DBNull.Value)
		{
			return Convert.ToInt32(this.Reader[this.RankColumnIndex]);
		}
		return 0;
	}

	/// <summary>
	/// The number column supplies the length, with the same DBNull-to-0 rule.
	/// </summary>
	protected override int GetLength()
	{
		if (this.NumberColumnIndex != -1 && this.Reader[this.NumberColumnIndex] != DBNull.Value)
		{
			return Convert.ToInt32(this.Reader[this.NumberColumnIndex]);
		}
		return 0;
	}

	/// <summary>
	/// The text column supplies the type name; as with the key, a byte[] cell is ASCII-decoded
	/// before normalizing.
	/// </summary>
	protected override string GetTypeName()
	{
		if (this.TextColumnIndex == -1)
		{
			return "";
		}
		if (this.Reader[this.TextColumnIndex] is byte[])
		{
			return this.NormalizeText(Encoding.ASCII.GetString((byte[])this.Reader[this.TextColumnIndex]));
		}
		return this.NormalizeText(Convert.ToString(this.Reader[this.TextColumnIndex]));
	}

	/// <summary>
	/// The note column supplies the caption, normalized like the default value.
	/// </summary>
	protected override string GetCaption()
	{
		if (this.NoteColumnIndex != -1)
		{
			return this.NormalizeText(Convert.ToString(this.Reader[this.NoteColumnIndex]));
		}
		return "";
	}

	/// <summary>
	/// The title column supplies the description, normalized the same way.
	/// </summary>
	protected override string GetDescription()
	{
		if (this.TitleColumnIndex != -1)
		{
			return this.NormalizeText(Convert.ToString(this.Reader[this.TitleColumnIndex]));
		}
		return "";
	}

	/// <summary>
	/// Each call moves the reader forward one row; it returns false once rows run out or when no
	/// reader was opened.
	/// </summary>
	protected override bool HasNext()
	{
		return this.Reader != null && this.Reader.Read();
	}

	/// <summary>
	/// Closes the reader from Initialize; the field keeps the closed instance, so Initialize must
	/// run again before more rows can be read.
	/// </summary>
	protected override void OnFinish()
	{
		if (this.Reader != null)
		{
			this.Reader.Close();
		}
	}
}
