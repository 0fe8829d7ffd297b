/// <summary>
/// Fills an ItemCollection with LinkedDataItem objects, driven by hook methods that subclasses
/// override. Populate stores the collection and rules, fills in a default database and default
/// schema names when the source supports them, and calls BeforeLoad. It then loops while
/// HasMoreTypes is true, asking ResolveItemType, ResolveIsRequired and ResetIdentifiers about each
/// entry. Each entry with a non-empty object name becomes an item that is tagged with database,
/// schema, name and required flag, and is added only if the rules accept it. In the base class
/// HasMoreTypes returns false, so nothing loads unless a subclass overrides it.
/// </summary>
internal class RecordLoader {
  /// <summary>
  /// Metadata source given to the constructor; every identifier, item and database-source query in
  /// Populate goes through it.
  /// </summary>
  private MetadataCache context;
  private FilterRuleList filter;
  /// <summary>
  /// Holds the collection from the last Populate call and stays null until the first one.
  /// </summary>
  private ItemCollection session;
  /// <summary>
  /// Created once in the constructor and never replaced, because the SchemaFilter setter copies
  /// into it with Assign.
  /// </summary>
  private SchemaList schemaFilter;
  private System.Type objectType;
  private bool trimValues;
  internal MetadataCache Context
    {
      get  {
               return this.context;
             }
    }
  public FilterRuleList Filter
    {
      get  {
               return this.filter;
             }
      set  {
               this.filter = value;
             }
    }
  public ItemCollection Session
    {
      get  {
               return this.session;
             }
    }
  internal System.Type ObjectType
    {
      get  {
               return this.objectType;
             }
      set  {
               this.objectType = value;
             }
    }
  internal SchemaList SchemaFilter
    {
      get  {
               return this.schemaFilter;
             }
      set  {
               // Routing through SetSchemaFilter keeps the list built in the constructor, so the
               // reference stays the same after assignment.
               this.SetSchemaFilter(value);
             }
    }
  internal bool TrimValues
    {
      get  {
               return this.trimValues;
             }
      set  {
               this.trimValues = value;
             }
    }
  internal RecordLoader(MetadataCache metadata)
    : base()
  {
    this.context = metadata;
    this.schemaFilter = new SchemaList(metadata);
  }
  /// <summary>
  /// Populate calls this after default names are resolved and before the loop, inside the outer
  /// try, so EndUpdate still runs if it throws.
  /// </summary>
  internal virtual void BeforeLoad()
  {
  }
  protected virtual void AfterLoad()
  {
  }
  /// <summary>
  /// The default item type is ObjectType; if this returns null, Populate skips the entry without
  /// creating an item.
  /// </summary>
  protected virtual System.Type ResolveItemType()
  {
    return this.ObjectType;
  }
  /// <summary>
  /// With false, an entry becomes required only when the schema filter in Populate matches its
  /// schema.
  /// </summary>
  protected virtual bool ResolveIsRequired()
  {
    return false;
  }
  /// <summary>
  /// Subclasses fill in the current entry's schema and object name here; the base leaves the object
  /// name empty, which makes Populate skip the entry.
  /// </summary>
  protected virtual void ResetIdentifiers(QuotableIdentifier schemaName, QuotableIdentifier objectName)
  {
    schemaName.Text = "";
    objectName.Text = "";
  }
  /// <summary>
  /// Populate calls this only for synonym items, after they are added, so a subclass can fill in
  /// the synonym's target path and names.
  /// </summary>
  protected virtual void ResetOperands(IdentifierPath path, QuotableIdentifier schemaName, QuotableIdentifier objectName)
  {
    path.ClearChildren();
    schemaName.Text = "";
    objectName.Text = "";
  }
  /// <summary>
  /// When TrimValues is true, value must not be null, because Trim is called on it.
  /// </summary>
  protected string TrimIfConfigured(string value)
  {
    string result;
    if (this.TrimValues)
      {
        result = value.Trim();
      }
    else
      {
        result = value;
      }
    return result;
  }
  /// <summary>
  /// This is the loop condition in Populate, and it is evaluated before each entry; an override
  /// must move to the next entry, or return false, or the loop never ends.
  /// </summary>
  protected virtual bool HasMoreTypes()
  {
    return false;
  }
  /// <summary>
  /// A null rules value accepts every item; an empty database path is replaced by the session's
  /// database filter before the items are linked to it.
  /// </summary>
  internal void Populate(ItemCollection items, FilterRuleList rules, IdentifierPath database)
  {
    QuotableIdentifier schemaName = null;
    QuotableIdentifier objectName = null;
    QuotableIdentifier emptySchema = null;
    this.filter = rules;
    this.session = items;
    // The matching EndUpdate is in the outermost finally, so it runs even if default-name lookups
    // or BeforeLoad throw.
    this.session.BeginUpdate();
    try
    {
      if (this.Context.DatabaseSource.IsSupportDatabases())
        {
          // When no database is given, the session filter is used, and it is first set to the
          // source's default database if it is also empty.
          if (SqlHelpers.IsEmptyChain(database))
            {
              if (SqlHelpers.IsEmptyChain(this.Session.Filter))
                {
                  this.Session.Filter = this.Context.DatabaseSource.GetDefaultDatabaseName(this.Context);
                }
              database = this.Session.Filter;
            }
        }
      if (this.Context.DatabaseSource.IsSupportSchemas())
        {
          // Default schema names are filled in only when SortOrder is empty, so a list supplied by
          // the caller is kept.
          if (this.Session.SortOrder.Count == 0)
            {
              this.Context.DatabaseSource.GetDefaultSchemaNames(this.Context, this.Session.SortOrder);
            }
        }
      this.BeforeLoad();
      try
        {
          schemaName = new QuotableIdentifier(this.Context);
          objectName = new QuotableIdentifier(this.Context);
          LinkedDataItem item;
          // Schema names equal to this value are reset so items carry an empty schema; when it is
          // null, no comparison is made.
          emptySchema = this.Context.DatabaseSource.GetEmptySchemaName(this.Context);
          while (this.HasMoreTypes())
            {
              System.Type itemType = this.ResolveItemType();
              if (itemType != null)
                {
                  bool isRequired = this.ResolveIsRequired();
                  // Names are cleared and quoting is set again before each hook call, so values
                  // from the previous entry never carry over.
                  schemaName.Text = "";
                  schemaName.IsQuoted = this.Context.DatabaseSource.IsIdentCaseFolded();
                  objectName.Text = "";
                  objectName.IsQuoted = this.Context.DatabaseSource.IsIdentCaseFolded();
                  this.ResetIdentifiers(schemaName, objectName);
                  // The schema filter can only raise the required flag, not clear it: for example,
                  // with the filter holding sales and an entry in schema sales, a hook result of
                  // false becomes true; an empty filter changes nothing.
                  if (!isRequired)
                    {
                      if (this.Context.DatabaseSource.IsSupportSchemas())
                        {
                          if (!schemaName.IsEmpty())
                            {
                              if (this.SchemaFilter.Count > 0)
                                {
                                  isRequired = this.SchemaFilter.ContainsName(schemaName);
                                }
                            }
                        }
                    }
                  if (!string.IsNullOrEmpty(objectName.Text))
                    {
                      // From here on the finally block owns cleanup of this item until it is
                      // handed to the collection.
                      item = ((LinkedDataItem)XmlSerializable.Create(itemType, this.Session, this.Context));
                      try
                        {
                          if (emptySchema != null)
                            {
                              if (!schemaName.IsEmpty())
                                {
                                  if (this.Context.AreNamesEqual(emptySchema, schemaName))
                                    {
                                      schemaName.Reset();
                                    }
                                }
                            }
                          item.ValueLink = database;
                          item.Alias = schemaName;
                          item.Name = objectName;
                          item.IsRequired = isRequired;
                          item.Format = this.GetQuotePrefix();
                          item.Tooltip = this.GetQuoteSuffix();
                          // Rejected items reach the finally still set and not in the collection,
                          // so they are disposed there.
                          if (rules == null || rules.AppliesTo(item))
                            {
                              items.AddItem(item);
                              if (item is MetadataSynonym)
                                {
                                  MetadataSynonym synonym = ((MetadataSynonym)item);
                                  // For a synonym, the target schema goes through the same
                                  // empty-schema reset and schema-filter promotion as the item's
                                  // own schema, before and after OnNamesChanged.
                                  this.ResetOperands(synonym.ObjectLink, synonym.ObjectSchema, synonym.ObjectName);
                                  if (!synonym.ObjectSchema.IsEmpty())
                                    {
                                      if (emptySchema != null)
                                        {
                                          if (this.Context.AreNamesEqual(emptySchema, synonym.ObjectSchema))
                                            {
                                              synonym.ObjectSchema.Reset();
                                            }
                                        }
                                    }
                                  synonym.OnNamesChanged();
                                  if (!item.IsRequired)
                                    {
                                      if (this.Context.DatabaseSource.IsSupportSchemas())
                                        {
                                          if (!synonym.ObjectSchema.IsEmpty())
                                            {
                                              if (this.SchemaFilter.Count > 0)
                                                {
                                                  item.IsRequired = this.SchemaFilter.ContainsName(synonym.ObjectSchema);
                                                }
                                            }
                                        }
                                    }
                                }
                              try
                                {
                                  // Any exception from the session's filter is discarded, leaving
                                  // IsDefault as it was, and loading continues with the next
                                  // entry.
                                  item.IsDefault = this.Session.ApplyItemFilter(item);
                                }
                              catch
                                {
                                }
                              // Clearing item hands ownership to the collection. The finally
                              // block only disposes items that were rejected or that failed before
                              // being added, so one that throws after AddItem stays usable there.
                              item = null;
                            }
                        }
                      finally
                        {
                          if (item != null && items.IndexOfItem(item) == -1)
                            {
                              item.Dispose();
                            }
                        }
                    }
                }
            }
          try
            {
              // RefreshItems is called only on a locked collection, and its errors are ignored, so
              // the cleanup in the finally below still runs.
              if (items.IsLocked)
                {
                  items.RefreshItems();
                }
            }
          catch
            {
            }
        }
      finally
        {
          SqlHelpers.DisposeAndClear<QuotableIdentifier>(ref objectName);
          SqlHelpers.DisposeAndClear<QuotableIdentifier>(ref schemaName);
          SqlHelpers.DisposeAndClear<QuotableIdentifier>(ref emptySchema);
          // AfterLoad runs once, here, whether or not loading threw.
          this.AfterLoad();
        }
    }
    finally
    {
      this.Session.EndUpdate();
    }
  }
  private void SetSchemaFilter(SchemaList value)
  {
    // Assigning the same instance is skipped, so the list is never copied onto itself.
    if (!object.ReferenceEquals(this.schemaFilter, value))
      {
        this.schemaFilter.Assign(value);
      }
  }
  /// <summary>
  /// The prefix is stored in each item's Format and the suffix in its Tooltip; the base returns
  /// empty strings.
  /// </summary>
  protected virtual string GetQuotePrefix()
  {
    return "";
  }
  protected virtual string GetQuoteSuffix()
  {
    return "";
  }
}
