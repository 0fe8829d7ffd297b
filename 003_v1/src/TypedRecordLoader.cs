/// <summary>
/// Decides, for each entry that RecordLoader.Populate visits, which item type to create and whether
/// it is required, by comparing hook values with ten configurable marker objects through
/// SqlHelpers.ValueEquals. ResolveItemType maps a pair of markers to each type: primary or
/// secondary gives FieldItem, tertiary or quaternary gives LinkItem, long or short gives
/// ProcedureField, and text or binary gives MetadataSynonym, with any other kind or a null kind
/// falling back to ObjectType. ResolveIsRequired checks a context object first, then a target
/// object, then the kind. The three Get hooks return null here, so subclasses supply the per-entry
/// values.
/// </summary>
internal class TypedRecordLoader : RecordLoader
{
  private object primaryMarker;
  private object secondaryMarker;
  private object tertiaryMarker;
  private object quaternaryMarker;
  private object longMarker;
  private object shortMarker;
  private object textMarker;
  private object binaryMarker;
  /// <summary>
  /// A non-null target equal to this marker makes the entry required; any other non-null target
  /// makes it not required.
  /// </summary>
  private object nullMarker;
  /// <summary>
  /// A non-null context object equal to this marker makes the entry not required; any other
  /// non-null context object makes it required.
  /// </summary>
  private object excludedMarker;
  internal object PrimaryMarker
    {
      get  {
               return this.primaryMarker;
             }
      set  {
               this.primaryMarker = value;
             }
    }
  internal object SecondaryMarker
    {
      get  {
               return this.secondaryMarker;
             }
      set  {
               this.secondaryMarker = value;
             }
    }
  internal object TertiaryMarker
    {
      get  {
               return this.tertiaryMarker;
             }
      set  {
               this.tertiaryMarker = value;
             }
    }
  internal object QuaternaryMarker
    {
      get  {
               return this.quaternaryMarker;
             }
      set  {
               this.quaternaryMarker = value;
             }
    }
  internal object LongMarker
    {
      get  {
               return this.longMarker;
             }
      set  {
               this.longMarker = value;
             }
    }
  internal object ShortMarker
    {
      get  {
               return this.shortMarker;
             }
      set  {
               this.shortMarker = value;
             }
    }
  internal object TextMarker
    {
      get  {
               return this.textMarker;
             }
      set  {
               this.textMarker = value;
             }
    }
  internal object BinaryMarker
    {
      get  {
               return this.binaryMarker;
             }
      set  {
               this.binaryMarker = value;
             }
    }
  internal object NullMarker
    {
      get  {
               return this.nullMarker;
             }
      set  {
               this.nullMarker = value;
             }
    }
  internal object ExcludedMarker
    {
      get  {
               return this.excludedMarker;
             }
      set  {
               this.excludedMarker = value;
             }
    }
  internal TypedRecordLoader(MetadataCache metadata)
    : base(metadata)
  {
  }
  /// <summary>
  /// Populate calls ResolveItemType and then ResolveIsRequired for the same entry, and each may
  /// call this, so it should return the same value both times.
  /// </summary>
  protected virtual object GetItemKind()
  {
    return null;
  }
  protected virtual object GetTargetObject()
  {
    return null;
  }
  protected virtual object GetContextObject()
  {
    return null;
  }
  protected override System.Type ResolveItemType()
  {
    object kind = this.GetItemKind();
    if (kind == null)
      {
        return base.ResolveItemType();
      }
    // Pairs are tested in order and the first match wins, so a value set as both PrimaryMarker and
    // TextMarker yields FieldItem.
    if (SqlHelpers.ValueEquals(kind, this.PrimaryMarker) || SqlHelpers.ValueEquals(kind, this.SecondaryMarker))
      {
        return typeof(FieldItem);
      }
    if (SqlHelpers.ValueEquals(kind, this.TertiaryMarker) || SqlHelpers.ValueEquals(kind, this.QuaternaryMarker))
      {
        return typeof(LinkItem);
      }
    if (SqlHelpers.ValueEquals(kind, this.LongMarker) || SqlHelpers.ValueEquals(kind, this.ShortMarker))
      {
        return typeof(ProcedureField);
      }
    if (SqlHelpers.ValueEquals(kind, this.TextMarker) || SqlHelpers.ValueEquals(kind, this.BinaryMarker))
      {
        return typeof(MetadataSynonym);
      }
    return base.ResolveItemType();
  }
  protected override bool ResolveIsRequired()
  {
    // A non-null context object decides alone, then a non-null target object; for example, a
    // context object not equal to ExcludedMarker gives true even when the kind is PrimaryMarker.
    object contextObject = this.GetContextObject();
    if (contextObject != null)
      {
        return !SqlHelpers.ValueEquals(contextObject, this.ExcludedMarker);
      }
    object target = this.GetTargetObject();
    if (target != null)
      {
        return SqlHelpers.ValueEquals(target, this.NullMarker);
      }
    object kind = this.GetItemKind();
    if (kind == null)
      {
        return base.ResolveIsRequired();
      }
    // Within each type pair, the second marker means required: a kind equal to SecondaryMarker
    // gives a required FieldItem, while PrimaryMarker gives one that is not required.
    if (SqlHelpers.ValueEquals(kind, this.SecondaryMarker)
        || SqlHelpers.ValueEquals(kind, this.QuaternaryMarker)
        || SqlHelpers.ValueEquals(kind, this.ShortMarker))
      {
        return true;
      }
    return SqlHelpers.ValueEquals(kind, this.BinaryMarker);
  }
}
