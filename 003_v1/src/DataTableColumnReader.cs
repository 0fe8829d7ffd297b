/*
 * Walks the rows of an in-memory DataTable and exposes chosen columns of each row as one metadata
 * item to the ValueMappingColumnReader base. Callers set DataTable and the column-name properties,
 * then Initialize resolves each name to a column index, with -1 when a name is empty or not found.
 * HasNext advances a row cursor that every Get method reads through. Each Has method reports
 * whether its column was found, and each Get method falls back to the base implementation when it
 * was not, or, for the numeric ones, when the cell holds DBNull.
 */
using System;
using System.Data;

internal class DataTableColumnReader : ValueMappingColumnReader
{
	/// <summary>
	/// Source of rows; it must be set before Initialize, which reads its Columns collection.
	/// </summary>
	private DataTable dataTable;
	/// <summary>
	/// Column positions written by Initialize, where -1 means the column is unused; subclasses
	/// reach them through the protected properties.
	/// </summary>
	private int keyColumnIndex;
	private int valueColumnIndex;
	private int objectColumnIndex;
	private int tagColumnIndex;
	private int textColumnIndex;
	private int numberColumnIndex;
	private int countColumnIndex;
	private int rankColumnIndex;
	private int codeColumnIndex;
	private int noteColumnIndex;
	private int titleColumnIndex;
	/// <summary>
	/// Column names set by the caller; a null or empty name leaves its column unused, except the
	/// key name, which Initialize always looks up.
	/// </summary>
	private string keyColumnName;
	private string valueColumnName;
	private string objectColumnName;
	private string tagColumnName;
	private string textColumnName;
	private string numberColumnName;
	private string countColumnName;
	private string rankColumnName;
	private string codeColumnName;
	private string noteColumnName;
	private string titleColumnName;
	/// <summary>
	/// Row cursor, -1 before the first HasNext call, so Get methods must not run until HasNext has
	/// returned true.
	/// </summary>
	private int rowIndex = -1;

	internal DataTable DataTable
	{
		get
		{
			return this.dataTable;
		}
		set
		{
			this.dataTable = value;
		}
	}

	/// <summary>
	/// Position of the column whose text names the item in ResetItem.
	/// </summary>
	protected int KeyColumnIndex
	{
		get
		{
			return this.keyColumnIndex;
		}
		set
		{
			this.keyColumnIndex = value;
		}
	}

	protected int ValueColumnIndex
	{
		get
		{
			return this.valueColumnIndex;
		}
		set
		{
			this.valueColumnIndex = value;
		}
	}

	protected int ObjectColumnIndex
	{
		get
		{
			return this.objectColumnIndex;
		}
		set
		{
			this.objectColumnIndex = value;
		}
	}

	protected int TagColumnIndex
	{
		get
		{
			return this.tagColumnIndex;
		}
		set
		{
			this.tagColumnIndex = value;
		}
	}

	protected int TextColumnIndex
	{
		get
		{
			return this.textColumnIndex;
		}
		set
		{
			this.textColumnIndex = value;
		}
	}

	protected int NumberColumnIndex
	{
		get
		{
			return this.numberColumnIndex;
		}
		set
		{
			this.numberColumnIndex = value;
		}
	}

	protected int CountColumnIndex
	{
		get
		{
			return this.countColumnIndex;
		}
		set
		{
			this.countColumnIndex = value;
		}
	}

	protected int RankColumnIndex
	{
		get
		{
			return this.rankColumnIndex;
		}
		set
		{
			this.rankColumnIndex = value;
		}
	}

	protected int CodeColumnIndex
	{
		get
		{
			return this.codeColumnIndex;
		}
		set
		{
			this.codeColumnIndex = value;
		}
	}

	protected int NoteColumnIndex
	{
		get
		{
			return this.noteColumnIndex;
		}
		set
		{
			this.noteColumnIndex = value;
		}
	}

	protected int TitleColumnIndex
	{
		get
		{
			return this.titleColumnIndex;
		}
		set
		{
			this.titleColumnIndex = value;
		}
	}

	internal string KeyColumnName
	{
		get
		{
			return this.keyColumnName;
		}
		set
		{
			this.keyColumnName = value;
		}
	}

	internal string ValueColumnName
	{
		get
		{
			return this.valueColumnName;
		}
		set
		{
			this.valueColumnName = value;
		}
	}

	internal string ObjectColumnName
	{
		get
		{
			return this.objectColumnName;
		}
		set
		{
			this.objectColumnName = value;
		}
	}

	internal string TagColumnName
	{
		get
		{
			return this.tagColumnName;
		}
		set
		{
			this.tagColumnName = value;
		}
	}

	internal string TextColumnName
	{
		get
		{
			return this.textColumnName;
		}
		set
		{
			this.textColumnName = value;
		}
	}

	internal string NumberColumnName
	{
		get
		{
			return this.numberColumnName;
		}
		set
		{
			this.numberColumnName = value;
		}
	}

	internal string CountColumnName
	{
		get
		{
			return this.countColumnName;
		}
		set
		{
			this.countColumnName = value;
		}
	}

	internal string RankColumnName
	{
		get
		{
			return this.rankColumnName;
		}
		set
		{
			this.rankColumnName = value;
		}
	}

	internal string CodeColumnName
	{
		get
		{
			return this.codeColumnName;
		}
		set
		{
			this.codeColumnName = value;
		}
	}

	internal string NoteColumnName
	{
		get
		{
			return this.noteColumnName;
		}
		set
		{
			this.noteColumnName = value;
		}
	}

	internal string TitleColumnName
	{
		get
		{
			return this.titleColumnName;
		}
		set
		{
			this.titleColumnName = value;
		}
	}

	public DataTableColumnReader(MetadataCache source) : base(source)
	{
	}

	/// <summary>
	/// Runs the base Initialize first, then rewinds the cursor, so a second Initialize iterates the
	/// same table from its first row. DataColumnCollection.IndexOf returns -1 for a name it cannot
	/// find, so a misspelt name quietly disables that column instead of throwing.
	/// </summary>
	internal override void Initialize()
	{
		base.Initialize();
		this.rowIndex = -1;
		this.KeyColumnIndex = this.DataTable.Columns.IndexOf(this.KeyColumnName);
		if (!string.IsNullOrEmpty(this.ValueColumnName))
		{
			this.ValueColumnIndex = this.DataTable.Columns.IndexOf(this.ValueColumnName);
		}
		else
		{
			this.ValueColumnIndex = -1;
		}
		if (!string.IsNullOrEmpty(this.ObjectColumnName))
		{
			this.ObjectColumnIndex = this.DataTable.Columns.IndexOf(this.ObjectColumnName);
		}
		else
		{
			this.ObjectColumnIndex = -1;
		}
		if (!string.IsNullOrEmpty(this.TagColumnName))
		{
			this.TagColumnIndex = this.DataTable.Columns.IndexOf(this.TagColumnName);
		}
		else
		{
			this.TagColumnIndex = -1;
		}
		if (!string.IsNullOrEmpty(this.TextColumnName))
		{
			this.TextColumnIndex = this.DataTable.Columns.IndexOf(this.TextColumnName);
		}
		else
		{
			this.TextColumnIndex = -1;
		}
		if (!string.IsNullOrEmpty(this.NumberColumnName))
		{
			this.NumberColumnIndex = this.DataTable.Columns.IndexOf(this.NumberColumnName);
		}
		else
		{
			this.NumberColumnIndex = -1;
		}
		if (!string.IsNullOrEmpty(this.CountColumnName))
		{
			this.CountColumnIndex = this.DataTable.Columns.IndexOf(this.CountColumnName);
		}
		else
		{
			this.CountColumnIndex = -1;
		}
		if (!string.IsNullOrEmpty(this.RankColumnName))
		{
			this.RankColumnIndex = this.DataTable.Columns.IndexOf(this.RankColumnName);
		}
		else
		{
			this.RankColumnIndex = -1;
		}
		if (!string.IsNullOrEmpty(this.CodeColumnName))
		{
			this.CodeColumnIndex = this.DataTable.Columns.IndexOf(this.CodeColumnName);
		}
		else
		{
			this.CodeColumnIndex = -1;
		}
		if (!string.IsNullOrEmpty(this.NoteColumnName))
		{
			this.NoteColumnIndex = this.DataTable.Columns.IndexOf(this.NoteColumnName);
		}
		else
		{
			this.NoteColumnIndex = -1;
		}
		if (!string.IsNullOrEmpty(this.TitleColumnName))
		{
			this.TitleColumnIndex = this.DataTable.Columns.IndexOf(this.TitleColumnName);
		}
		else
		{
			this.TitleColumnIndex = -1;
		}
	}

	/// <summary>
	/// True exactly when Initialize found the value column.
	/// </summary>
	protected override bool HasValue()
	{
		return this.ValueColumnIndex != -1;
	}

	/// <summary>
	/// Returns the current row's cell raw, so a null cell gives DBNull.Value; the base fallback is
	/// used only when no value column was found.
	/// </summary>
	protected override object GetValue()
	{
		if (this.ValueColumnIndex != -1)
		{
			return this.DataTable.Rows[this.rowIndex][this.ValueColumnIndex];
		}
		return base.GetValue();
	}

	protected override bool HasUnique()
	{
		return this.ObjectColumnIndex != -1;
	}

	/// <summary>
	/// The object column supplies the unique value, raw like GetValue.
	/// </summary>
	protected override object GetUniqueValue()
	{
		if (this.ObjectColumnIndex != -1)
		{
			return this.DataTable.Rows[this.rowIndex][this.ObjectColumnIndex];
		}
		return base.GetUniqueValue();
	}

	protected override bool HasKey()
	{
		return this.TagColumnIndex != -1;
	}

	/// <summary>
	/// The tag column supplies the key value, raw like GetValue.
	/// </summary>
	protected override object GetKeyValue()
	{
		if (this.TagColumnIndex != -1)
		{
			return this.DataTable.Rows[this.rowIndex][this.TagColumnIndex];
		}
		return base.GetKeyValue();
	}

	/// <summary>
	/// Clears existing children, then names the item from the current row's key cell, folded as the
	/// database source decides; a DBNull key becomes an empty name through Convert.ToString.
	/// Without a key column the base builds the path.
	/// </summary>
	protected override void ResetItem(IdentifierPath path)
	{
		path.ClearChildren();
		if (this.KeyColumnIndex != -1)
		{
			path.AddNamedFirst(this.NormalizeText(Convert.ToString(this.DataTable.Rows[this.rowIndex][this.KeyColumnIndex])), base.Source.DatabaseSource.IsIdentCaseFolded());
			return;
		}
		base.ResetItem(path);
	}

	protected override bool HasTypeName()
	{
		return this.TextColumnIndex != -1;
	}

	/// <summary>
	/// The text column supplies the type name, passed through NormalizeText.
	/// </summary>
	protected override string GetTypeName()
	{
		if (this.TextColumnIndex != -1)
		{
			return this.NormalizeText(Convert.ToString(this.DataTable.Rows[this.rowIndex][this.TextColumnIndex]));
		}
		return base.GetTypeName();
	}

	protected override bool HasLength()
	{
		return this.NumberColumnIndex != -1;
	}

	/// <summary>
	/// Unlike the object getters, the numeric getters also fall back to the base when the cell is
	/// DBNull: a length cell of 255 returns 255, and a null cell returns base.GetLength(). A
	/// non-numeric string makes Convert.ToInt32 throw FormatException.
	/// </summary>
	protected override int GetLength()
	{
		if (this.NumberColumnIndex != -1 && this.DataTable.Rows[this.rowIndex][this.NumberColumnIndex] != DBNull.Value)
		{
			return Convert.ToInt32(this.DataTable.Rows[this.rowIndex][this.NumberColumnIndex]);
		}
		return base.GetLength();
	}

	protected override bool HasPrecision()
	{
		return this.CountColumnIndex != -1;
	}

	/// <summary>
	/// The count column supplies the precision, with the same DBNull fallback as GetLength.
	/// </summary>
	protected override int GetPrecision()
	{
		if (this.CountColumnIndex != -1 && this.DataTable.Rows[this.rowIndex][this.CountColumnIndex] != DBNull.Value)
		{
			return Convert.ToInt32(this.DataTable.Rows[this.rowIndex][this.CountColumnIndex]);
		}
		return base.GetPrecision();
	}

	protected override bool HasScale()
	{
		return this.RankColumnIndex != -1;
	}

	/// <summary>
	/// The rank column supplies the scale, with the same DBNull fallback.
	/// </summary>
	protected override int GetScale()
	{
		if (this.RankColumnIndex != -1 && this.DataTable.Rows[this.rowIndex][this.RankColumnIndex] != DBNull.Value)
		{
			return Convert.ToInt32(this.DataTable.Rows[this.rowIndex][this.RankColumnIndex]);
		}
		return base.GetScale();
	}

	protected override bool HasDefaultValue()
	{
		return this.CodeColumnIndex != -1;
	}

	/// <summary>
	/// The code column supplies the default value text, passed through NormalizeText.
	/// </summary>
	protected override string GetDefaultValue()
	{
		if (this.CodeColumnIndex != -1)
		{
			return this.NormalizeText(Convert.ToString(this.DataTable.Rows[this.rowIndex][this.CodeColumnIndex]));
		}
		return base.GetDefaultValue();
	}

	protected override bool HasCaption()
	{
		return this.NoteColumnIndex != -1;
	}

	/// <summary>
	/// The note column supplies the caption as plain Convert.ToString output, without
	/// NormalizeText.
	/// </summary>
	protected override string GetCaption()
	{
		if (this.NoteColumnIndex != -1)
		{
			return Convert.ToString(this.DataTable.Rows[this.rowIndex][this.NoteColumnIndex]);
		}
		return base.GetCaption();
	}

	protected override bool HasDescription()
	{
		return this.TitleColumnIndex != -1;
	}

	/// <summary>
	/// The title column supplies the description, also without NormalizeText.
	/// </summary>
	protected override string GetDescription()
	{
		if (this.TitleColumnIndex != -1)
		{
			return Convert.ToString(this.DataTable.Rows[this.rowIndex][this.TitleColumnIndex]);
		}
		return base.GetDescription();
	}

	/// <summary>
	/// Moves the cursor forward and reports whether a row is now current. With 3 rows the cursor
	/// goes -1→0→1→2 over three true results, and the fourth call sees 2 &gt;= 2 and returns false
	/// without moving. An empty table gives -1 &gt;= -1, so it is false at once. Once exhausted it
	/// stays false until Initialize rewinds the cursor.
	/// </summary>
	protected override bool HasNext()
	{
		if (this.rowIndex >= this.DataTable.Rows.Count - 1)
		{
			return false;
		}
		this.rowIndex++;
		return true;
	}
}
