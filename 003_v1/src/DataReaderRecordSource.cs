/*
 * Streams one column of a query result into identifiers, reusing the table-based record loop but
 * reading rows from a live data reader. BuildIndexes runs the command and resolves the value
 * column's position, ShouldContinue advances the reader one row per call, and ResetState copies
 * the current row's value into the identifier, so ResetState is only meaningful after
 * ShouldContinue has returned true.
 */
using System;
using System.Data;

/// <summary>
/// A reader-backed version of DataTableRecordSource. The reader opened in BuildIndexes is closed
/// when ShouldContinue reaches its end.
/// </summary>
internal sealed class DataReaderRecordSource : DataTableRecordSource
{
  IDataReader reader;
  string commandText;
  internal IDataReader Reader { get { return reader; } }
  internal string CommandText { get { return commandText; } set { commandText = value; } }
  public DataReaderRecordSource(MetadataCache cache) : base(cache) { }

  protected override void ResetState(QuotableIdentifier identifier)
  {
    if (ValueIndex != -1)
    {
      identifier.Text = TrimIfNeeded(Convert.ToString(Reader[ValueIndex]));
      identifier.IsQuoted = Source.DatabaseSource.IsIdentCaseFolded();
    }
  }

  internal bool TestOpen()
  {
    bool bResult = true;
    IDataReader testReader = null;
    try
    {
      testReader = Source.ConnectionSource.ExecuteReader(CommandText, true);
    }
    catch
    {
      bResult = false;
    }
    finally
    {
      if (testReader != null && !testReader.IsClosed)
        testReader.Close();
    }
    return bResult;
  }

  protected override void BuildIndexes()
  {
    // Running the command needs an open connection; otherwise a BuildException carrying a
    // localized message is raised before any reader exists.
    if (!Source.ConnectionSource.IsOpen)
      throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Get(19575), SqlHelpers.Culture));
    reader = Source.ConnectionSource.ExecuteReader(CommandText, false);
    if (Reader != null && !string.IsNullOrEmpty(ValueColumn))
      ValueIndex = Reader.GetOrdinal(ValueColumn);
    else
      ValueIndex = -1;
  }

  protected override bool ShouldContinue()
  {
    if (Reader != null && Reader.Read())
      return true;
    if (Reader != null)
      Reader.Close();
    return false;
  }
}
