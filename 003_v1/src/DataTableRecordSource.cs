/*
 * Walks the rows of an in-memory DataTable by position and writes one column's value from the
 * current row into each identifier. BuildIndexes rewinds before the first row and finds the value
 * column, ShouldContinue steps forward one row, and ResetState reads that row.
 */
using System;
using System.Data;

internal class DataTableRecordSource : BatchReader
{
  DataTable table;
  int valueIndex;
  string valueColumn;

  internal DataTable Table { get { return table; } set { table = value; } }
  protected int ValueIndex { get { return valueIndex; } set { valueIndex = value; } }
  internal string ValueColumn { get { return valueColumn; } set { valueColumn = value; } }

  int rowIndex = -1;

  public DataTableRecordSource(MetadataCache cache) : base(cache) { }

  protected override void BuildIndexes()
  {
    rowIndex = -1;
    if (!string.IsNullOrEmpty(ValueColumn))
      ValueIndex = Table.Columns.IndexOf(ValueColumn);
    else
      ValueIndex = -1;
  }

  protected override bool ShouldContinue()
  {
    // With 3 rows, rowIndex goes from -1 to 0, 1, 2, then stops; an empty table returns false at
    // once.
    if (rowIndex < Table.Rows.Count - 1)
    {
      rowIndex++;
      return true;
    }
    return false;
  }

  protected override void ResetState(QuotableIdentifier identifier)
  {
    base.ResetState(identifier);
    if (ValueIndex != -1)
    {
      identifier.Text = TrimIfNeeded(Convert.ToString(Table.Rows[rowIndex][ValueIndex]));
      identifier.IsQuoted = Source.DatabaseSource.IsIdentCaseFolded();
    }
  }
}
