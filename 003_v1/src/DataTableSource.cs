/*
 * Drives the metadata loader from the rows of an in-memory DataTable, one row per scope.
 * BuildIndexes turns configured column names into positions; HasMoreScopes then advances a shared
 * row cursor, and the scope, filter and load hooks all read the row under it. Level, groupNames,
 * groupValues and lastOrder carry state between hooks: OnBeforeObjectLoad records the order value
 * and resets Level, OnObjectLoading splits the group cells and sets Level to 0, ApplyObjectFilters
 * uses and updates Level, and AllowLoad compares the row against Level and lastOrder.
 */
using System;
using System.Data;

internal class DataTableSource : MetadataLoaderBase
{
  private int groupIndex;
  private int parentIndex;
  private int orderIndex;
  private int lastOrder;

  /// <summary>
  /// Filled by OnObjectLoading from semicolon-separated cells and indexed by Level in
  /// ApplyObjectFilters; they are protected, and the reader-based subclass fills them as well.
  /// </summary>
  protected string[] groupNames;
  protected string[] groupValues;

  private int keyIndex;
  private int nameIndex;
  private int valueIndex;
  private int tagIndex;
  private int statusIndex;
  private int ownerIndex;
  private int dateIndex;
  private string groupColumn;
  private string keyColumn;
  private string nameColumn;
  private string valueColumn;
  private string linkColumn;
  private string tagColumn;
  private string statusColumn;
  private string ownerColumn;
  private string parentColumn;
  private string dateColumn;
  private string orderColumn;
  private DataTable table;

  internal int Level { get { return level; } set { level = value; } }
  internal int KeyIndex { get { return keyIndex; } set { keyIndex = value; } }
  internal int NameIndex { get { return nameIndex; } set { nameIndex = value; } }
  internal int ValueIndex { get { return valueIndex; } set { valueIndex = value; } }
  internal int TagIndex { get { return tagIndex; } set { tagIndex = value; } }
  internal int StatusIndex { get { return statusIndex; } set { statusIndex = value; } }
  internal int OwnerIndex { get { return ownerIndex; } set { ownerIndex = value; } }
  internal int GroupIndex { get { return groupIndex; } set { groupIndex = value; } }
  internal int ParentIndex { get { return parentIndex; } set { parentIndex = value; } }
  internal int DateIndex { get { return dateIndex; } set { dateIndex = value; } }
  internal int OrderIndex { get { return orderIndex; } set { orderIndex = value; } }
  internal string GroupColumn { get { return groupColumn; } set { groupColumn = value; } }
  internal string KeyColumn { get { return keyColumn; } set { keyColumn = value; } }
  internal string NameColumn { get { return nameColumn; } set { nameColumn = value; } }
  internal string ValueColumn { get { return valueColumn; } set { valueColumn = value; } }
  internal string LinkColumn { get { return linkColumn; } set { linkColumn = value; } }
  internal string TagColumn { get { return tagColumn; } set { tagColumn = value; } }
  internal string StatusColumn { get { return statusColumn; } set { statusColumn = value; } }
  internal string OwnerColumn { get { return ownerColumn; } set { ownerColumn = value; } }
  internal string ParentColumn { get { return parentColumn; } set { parentColumn = value; } }
  internal string DateColumn { get { return dateColumn; } set { dateColumn = value; } }
  internal string OrderColumn { get { return orderColumn; } set { orderColumn = value; } }
  internal DataTable Table { get { return table; } set { table = value; } }

  private int rowIndex = -1;
  /// <summary>
  /// Starts at int.MaxValue, so before any hook changes it AllowLoad's date test passes for every
  /// row value.
  /// </summary>
  private int level = int.MaxValue;

  public DataTableSource(MetadataCache cache) : base(cache) { }

  internal override void BuildIndexes()
  {
    Prepare();
    // Columns.IndexOf returns -1 for a name the table lacks, so an absent column is treated the
    // same as an unset one. The link column supplies GroupIndex.
    if (string.IsNullOrEmpty(KeyColumn))
      KeyIndex = -1;
    else
      KeyIndex = Table.Columns.IndexOf(KeyColumn);
    if (!string.IsNullOrEmpty(NameColumn))
      NameIndex = Table.Columns.IndexOf(NameColumn);
    else
      NameIndex = -1;
    if (!string.IsNullOrEmpty(ValueColumn))
      ValueIndex = Table.Columns.IndexOf(ValueColumn);
    else
      ValueIndex = -1;
    if (!string.IsNullOrEmpty(LinkColumn))
      GroupIndex = Table.Columns.IndexOf(LinkColumn);
    else
      GroupIndex = -1;
    if (!string.IsNullOrEmpty(TagColumn))
      TagIndex = Table.Columns.IndexOf(TagColumn);
    else
      TagIndex = -1;
    if (!string.IsNullOrEmpty(StatusColumn))
      StatusIndex = Table.Columns.IndexOf(StatusColumn);
    else
      StatusIndex = -1;
    if (!string.IsNullOrEmpty(OwnerColumn))
      OwnerIndex = Table.Columns.IndexOf(OwnerColumn);
    else
      OwnerIndex = -1;
    if (!string.IsNullOrEmpty(ParentColumn))
      ParentIndex = Table.Columns.IndexOf(ParentColumn);
    else
      ParentIndex = -1;
    if (!string.IsNullOrEmpty(DateColumn))
      DateIndex = Table.Columns.IndexOf(DateColumn);
    else
      DateIndex = -1;
    if (!string.IsNullOrEmpty(OrderColumn))
      OrderIndex = Table.Columns.IndexOf(OrderColumn);
    else
      OrderIndex = -1;
  }

  protected override bool AllowLoad()
  {
    if (Table == null)
      return true;
    // The date test runs first, then the order test. With lastOrder 5, a row whose order is 5 is
    // rejected and one with 6 loads. Once OnBeforeObjectLoad has set Level to int.MinValue, the
    // date test passes only for a date equal to int.MinValue, leaving other rows to the order
    // test.
    if (DateIndex != -1 && Level >= Convert.ToInt32(Table.Rows[rowIndex][DateIndex]))
      return true;
    if (orderIndex != -1)
      return lastOrder != Convert.ToInt32(Table.Rows[rowIndex][orderIndex]);
    return false;
  }

  protected override void SetDatabaseScope(IdentifierPath path, QuotableIdentifier name, QuotableIdentifier value)
  {
    ApplyFilterValues(path, name, value);
    // Convert.ToString turns a DBNull cell into an empty string, so unlike the reader-based source
    // a null cell still overwrites the value or name.
    if (ValueIndex != -1)
    {
      value.Text = NormalizeName(Convert.ToString(Table.Rows[rowIndex][ValueIndex]));
      value.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
    }
    if (NameIndex != -1)
    {
      name.Text = NormalizeName(Convert.ToString(Table.Rows[rowIndex][NameIndex]));
      name.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
    }
    if (KeyIndex != -1)
    {
      QuotableIdentifier key = new QuotableIdentifier(Context, NormalizeName(Convert.ToString(Table.Rows[rowIndex][KeyIndex])), Context.DatabaseSource.IsIdentCaseFolded());
      path.AddNamed(key);
    }
  }

  protected override void SetExcludeScope(IdentifierPath path, QuotableIdentifier name, QuotableIdentifier value)
  {
    ApplyExcludeFilterValues(path, name, value);
    if (OwnerIndex != -1)
    {
      value.Text = NormalizeName(Convert.ToString(Table.Rows[rowIndex][OwnerIndex]));
      value.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
    }
    if (StatusIndex != -1)
    {
      name.Text = NormalizeName(Convert.ToString(Table.Rows[rowIndex][StatusIndex]));
      name.IsQuoted = Context.DatabaseSource.IsIdentCaseFolded();
    }
    if (TagIndex != -1)
    {
      QuotableIdentifier tag = new QuotableIdentifier(Context, NormalizeName(Convert.ToString(Table.Rows[rowIndex][TagIndex])), Context.DatabaseSource.IsIdentCaseFolded());
      path.AddNamed(tag);
    }
  }

  protected override bool HasMoreScopes()
  {
    // Shares rowIndex with every other hook; with 2 rows it moves from -1 to 0 to 1, then returns
    // false, and an empty table returns false on the first call.
    if (rowIndex < Table.Rows.Count - 1)
    {
      rowIndex++;
      return true;
    }
    return false;
  }

  protected override void ApplyObjectFilters(LinkedDataItem item, ValueMapping mapping, IdentifierPath path, IdentifierPath parentPath)
  {
    base.ApplyObjectFilters(item, mapping, path, parentPath);
    if (!string.IsNullOrEmpty(GroupColumn))
    {
      // Level must be a valid index into both arrays; OnObjectLoading sets it to 0, so for "a;b"
      // this picks "a". Empty entries add nothing.
      string sGroup = groupNames[level];
      if (!string.IsNullOrEmpty(sGroup))
        path.AddNamedFirst(sGroup, Context.DatabaseSource.IsIdentCaseFolded());
      sGroup = groupValues[level];
      if (!string.IsNullOrEmpty(sGroup))
        parentPath.AddNamedFirst(sGroup, Context.DatabaseSource.IsIdentCaseFolded());
      return;
    }
    // Without a group column, the link and parent cells are prepended as whole values, and only
    // when both columns were found.
    if (GroupIndex == -1 || ParentIndex == -1)
      return;
    string sRecord = NormalizeName(Convert.ToString(Table.Rows[rowIndex][GroupIndex]));
    if (!string.IsNullOrEmpty(sRecord))
      path.AddNamedFirst(sRecord, Context.DatabaseSource.IsIdentCaseFolded());
    sRecord = NormalizeName(Convert.ToString(Table.Rows[rowIndex][ParentIndex]));
    if (!string.IsNullOrEmpty(sRecord))
      parentPath.AddNamedFirst(sRecord, Context.DatabaseSource.IsIdentCaseFolded());
    if (DateIndex == -1)
      return;
    // The row's date becomes the new Level for the next AllowLoad comparison; a DBNull cell makes
    // Convert.ToInt32 throw.
    Level = Convert.ToInt32(Table.Rows[rowIndex][DateIndex]);
  }

  protected override void OnObjectLoading(LinkedDataItem item, ValueMapping mapping)
  {
    base.OnObjectLoading(item, mapping);
    if (item == null || mapping == null)
      return;
    // Splitting runs only with a group column and both link and parent columns found; otherwise
    // groupNames and groupValues keep their earlier contents.
    if (string.IsNullOrEmpty(GroupColumn) || groupIndex == -1 || parentIndex == -1)
      return;
    level = 0;
    string sRecord = NormalizeName(Convert.ToString(Table.Rows[rowIndex][GroupIndex]));
    groupNames = sRecord.Split(new char[1] { ';' });
    sRecord = NormalizeName(Convert.ToString(Table.Rows[rowIndex][ParentIndex]));
    groupValues = sRecord.Split(new char[1] { ';' });
  }

  protected override void OnBeforeObjectLoad(LinkedDataItem item, ValueMapping mapping)
  {
    base.OnBeforeObjectLoad(item, mapping);
    // Level is reset to int.MinValue before each object, and lastOrder snapshots the current row's
    // order value for AllowLoad to compare against.
    level = int.MinValue;
    if (orderIndex != -1)
      lastOrder = Convert.ToInt32(Table.Rows[rowIndex][orderIndex]);
  }
}
