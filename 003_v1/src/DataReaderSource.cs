/*
 * Feeds scope and object values from the rows of a live data reader into the loader pipeline
 * inherited from the table-based source. BuildIndexes runs the command once and maps each
 * configured column name to its position; HasMoreScopes then advances one row per call, and the
 * scope and filter overrides read that current row. The reader stays open across the whole load
 * and is closed in OnLoadFinished. OnObjectLoading splits the grouping cells into the shared
 * groupNames and groupValues arrays and resets Level to 0, which ApplyObjectFilters then uses as
 * an index when a group column is set.
 */
using System;
using System.Data;

internal sealed class DataReaderSource : DataTableSource
{
  IDataReader reader;
  string commandText;
  internal string CommandText { get { return commandText; } set { commandText = value; } }

  internal IDataReader Reader { get { return reader; } }
  public DataReaderSource(MetadataCache cache) : base(cache) { }

  /// <summary>
  /// Probes the command by executing it and closing whatever reader comes back; any exception, not
  /// only a closed connection, turns the result to false.
  /// </summary>
  internal bool TestOpen()
  {
    bool bResult = true;
    IDataReader testReader = null;
    try
    {
      testReader = Context.ConnectionSource.ExecuteReader(CommandText, true);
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

  internal override void BuildIndexes()
  {
    Prepare();
    if (!Context.ConnectionSource.IsOpen)
      throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.Get(19575), SqlHelpers.Culture));
    reader = Context.ConnectionSource.ExecuteReader(CommandText, false);

    // A result with no columns leaves every index at -1, so later steps skip those columns;
    // GetOrdinal raises an exception for a name the result lacks rather than returning -1. The
    // link column is what fills GroupIndex.
    if (Reader.FieldCount > 0 && !string.IsNullOrEmpty(KeyColumn))
      KeyIndex = Reader.GetOrdinal(KeyColumn);
    else
      KeyIndex = -1;
    if (Reader.FieldCount > 0 && !string.IsNullOrEmpty(NameColumn))
      NameIndex = Reader.GetOrdinal(NameColumn);
    else
      NameIndex = -1;
    if (Reader.FieldCount > 0 && !string.IsNullOrEmpty(ValueColumn))
      ValueIndex = Reader.GetOrdinal(ValueColumn);
    else
      ValueIndex = -1;
    if (Reader.FieldCount > 0 && !string.IsNullOrEmpty(LinkColumn))
      GroupIndex = Reader.GetOrdinal(LinkColumn);
    else
      GroupIndex = -1;
    if (Reader.FieldCount > 0 && !string.IsNullOrEmpty(TagColumn))
      TagIndex = Reader.GetOrdinal(TagColumn);
    else
      TagIndex = -1;
    if (Reader.FieldCount > 0 && !string.IsNullOrEmpty(StatusColumn))
      StatusIndex = Reader.GetOrdinal(StatusColumn);
    else
      StatusIndex = -1;
    if (Reader.FieldCount > 0 && !string.IsNullOrEmpty(OwnerColumn))
      OwnerIndex = Reader.GetOrdinal(OwnerColumn);
    else
      OwnerIndex = -1;
    if (Reader.FieldCount > 0 && !string.IsNullOrEmpty(ParentColumn))
      ParentIndex = Reader.GetOrdinal(ParentColumn);
    else
      ParentIndex = -1;
    if (Reader.FieldCount > 0 && !string.IsNullOrEmpty(DateColumn))
      DateIndex = Reader.GetOrdinal(DateColumn);
    else
      DateIndex = -1;
  }

  /// <summary>
  /// Without a date column, every row passes. A null reader allows loading.
  /// </summary>
  protected override bool AllowLoad()
  {
    if (Reader == null)
      return true;
    // Level is compared with the row's date value: with Level 3, a row holding 2 or 3 loads and
    // one holding 4 is skipped.
    if (DateIndex != -1)
      return Level >= Convert.ToInt32(Reader.GetValue(DateIndex));
    return true;
  }

  protected override void SetDatabaseScope(IdentifierPath path, QuotableIdentifier name, QuotableIdentifier value)
  {
    ApplyFilterValues(path, name, value);
    // Each column is copied only when present and not DBNull, so a null cell leaves the name or
    // value as ApplyFilterValues set it. The key is added to the path as read, without
    // NormalizeName.
    if (Reader != null && ValueIndex != -1 && Reader[ValueIndex] != DBNull.Value)
    {
      value.Text = NormalizeName(Convert.ToString(Reader.GetValue(ValueIndex)));
      value.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
    }
    if (Reader != null && NameIndex != -1 && Reader[NameIndex] != DBNull.Value)
    {
      name.Text = NormalizeName(Convert.ToString(Reader.GetValue(NameIndex)));
      name.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
    }
    if (Reader != null && KeyIndex != -1 && Reader[KeyIndex] != DBNull.Value)
    {
      QuotableIdentifier key = new QuotableIdentifier(Context, Convert.ToString(Reader.GetValue(KeyIndex)), Context.DatabaseSource.IsIdentCaseFolded());
      path.AddNamed(key);
    }
  }

  protected override void SetExcludeScope(IdentifierPath path, QuotableIdentifier name, QuotableIdentifier value)
  {
    ApplyExcludeFilterValues(path, name, value);
    // Owner fills the value, status the name, and the tag is appended to the path; unlike
    // SetDatabaseScope, owner and status are always marked quoted, and a DBNull cell becomes an
    // empty string.
    if (OwnerIndex != -1)
    {
      value.Text = NormalizeName(Convert.ToString(Reader.GetValue(OwnerIndex)));
      value.IsQuoted = true;
    }
    if (StatusIndex != -1)
    {
      name.Text = NormalizeName(Convert.ToString(Reader.GetValue(StatusIndex)));
      name.IsQuoted = true;
    }
    if (TagIndex != -1)
    {
      QuotableIdentifier tag = new QuotableIdentifier(Context, Convert.ToString(Reader.GetValue(TagIndex)), Context.DatabaseSource.IsIdentCaseFolded());
      path.AddNamed(tag);
    }
  }

  protected override bool HasMoreScopes()
  {
    return (Reader != null && Reader.Read());
  }

  internal override void OnLoadFinished()
  {
    if (Reader != null)
      Reader.Close();
  }

  protected override void ApplyObjectFilters(LinkedDataItem item, ValueMapping mapping, IdentifierPath path, IdentifierPath parentPath)
  {
    if (!string.IsNullOrEmpty(GroupColumn))
    {
      // groupNames and groupValues come from OnObjectLoading, which set Level to 0, so the first
      // group pair is used and the method returns without reading the link or parent columns.
      path.AddNamedFirst(groupNames[Level], Context.DatabaseSource.IsIdentCaseFolded());
      parentPath.AddNamedFirst(groupValues[Level], Context.DatabaseSource.IsIdentCaseFolded());
      return;
    }
    if (GroupIndex == -1 || ParentIndex == -1)
      return;
    string sRecord = NormalizeName(Convert.ToString(Reader.GetValue(GroupIndex)));
    if (!string.IsNullOrEmpty(sRecord))
      path.AddNamedFirst(sRecord, Context.DatabaseSource.IsIdentCaseFolded());
    sRecord = NormalizeName(Convert.ToString(Reader.GetValue(ParentIndex)));
    if (!string.IsNullOrEmpty(sRecord))
      parentPath.AddNamedFirst(sRecord, Context.DatabaseSource.IsIdentCaseFolded());
    // A date column overwrites Level with the row's value, which AllowLoad compares against.
    if (DateIndex != -1)
      Level = Convert.ToInt32(Reader.GetValue(DateIndex));
  }

  protected override void OnObjectLoading(LinkedDataItem item, ValueMapping mapping)
  {
    if (item == null || mapping == null)
      return;
    if (string.IsNullOrEmpty(GroupColumn))
      return;
    if (GroupIndex == -1 || ParentIndex == -1)
      return;
    Level = 0;
    string sRecord = NormalizeName(Convert.ToString(Reader.GetValue(GroupIndex)));
    // A cell such as "a;b" splits into two entries, indexed by Level.
    groupNames = sRecord.Split(new char[1] { ';' });
    sRecord = NormalizeName(Convert.ToString(Reader.GetValue(ParentIndex)));
    groupValues = sRecord.Split(new char[1] { ';' });
  }
}
