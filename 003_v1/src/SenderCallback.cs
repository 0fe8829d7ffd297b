/// <summary>
/// Void delegate receiving the QueryNode that raised the call.
/// </summary>
internal delegate void SenderCallback(QueryNode sender);
