/// <summary>
/// Void delegate receiving an object sender and an ExtendableNode.
/// </summary>
internal delegate void NodeHandler(object sender, ExtendableNode node);
