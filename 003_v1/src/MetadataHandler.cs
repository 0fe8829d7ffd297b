/// <summary>
/// Void delegate receiving an ItemCollection sender and a LinkedDataItem.
/// </summary>
internal delegate void MetadataHandler(ItemCollection sender, LinkedDataItem metadataObject);
