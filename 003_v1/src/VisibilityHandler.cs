/// <summary>
/// Delegate whose handler can change the caller's visible flag through ref.
/// </summary>
internal delegate void VisibilityHandler(ItemCollection sender, LinkedDataItem metadataObject, ref bool visible);
