/*
 * Walks the rows of an in-memory DataTable one at a time and adds one column's text from each row
 * to an identifier path. Prepare resolves the column, HasNext moves the row position, and
 * ReadCurrent reads the cell at that position.
 */
using System;
using System.Data;

internal class DataTableBinding : TextBlockWriter
{
    private string _columnName;

    internal string ColumnName
    {
        get
        {
            return _columnName;
        }

        set
        {
            _columnName = value;
        }
    }

    private int _columnIndex;

    internal int ColumnIndex
    {
        get
        {
            return _columnIndex;
        }

        set
        {
            _columnIndex = value;
        }
    }

    private DataTable _table;

    internal DataTable Table
    {
        get
        {
            return _table;
        }

        set
        {
            _table = value;
        }
    }

    private int _rowIndex = -1;

    public DataTableBinding(MetadataCache cache) : base(cache)
    {
    }

    internal override void Prepare()
    {
        if (!string.IsNullOrEmpty(ColumnName))
        {
            // DataColumnCollection.IndexOf gives -1 for a missing name, so an unknown column reads
            // nothing, the same as an empty ColumnName.
            ColumnIndex = Table.Columns.IndexOf(ColumnName);
        }
        else
        {
            ColumnIndex = -1;
        }
    }

    protected override void ReadCurrent(IdentifierPath path)
    {
        base.ReadCurrent(path);
        if (ColumnIndex != -1)
        {
            // The cell is cast to string, so DBNull or a non-string value makes the cast throw.
            path.AddNamedFirst(NormalizeText((string) Table.Rows[_rowIndex][ColumnIndex]), base.Source.DatabaseSource.IsIdentCaseFolded());
        }
    }

    protected override bool HasNext()
    {
        // Starting from -1, a table of 3 rows gives true three times (positions 0, 1, 2) and then
        // false; an empty table gives false at once.
        if (_rowIndex < Table.Rows.Count - 1)
        {
            _rowIndex++;
            return true;
        }

        return false;
    }
}
