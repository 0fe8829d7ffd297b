/// <summary>
/// A TextFormatter that adds nothing beyond passing its owner to the base.
/// </summary>
internal sealed class PassiveQueue:TextFormatter
{
internal PassiveQueue(UpdatableObject AOwner) : base(AOwner)
{
}
}
