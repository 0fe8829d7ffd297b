/// <summary>
/// A keyword part of a clause, such as the words of a join; the join renderers derive from it.
/// </summary>
internal class ClauseNode : ExtendableNode
{
    internal ClauseNode(MetadataCache context) : base(context)
    {
    }

    /// <summary>Whether the keyword stands for an outer join.</summary>
    internal virtual bool IsOuterJoinRequired()
    {
        return false;
    }

    /// <summary>Whether the keyword stands for an inner join.</summary>
    internal virtual bool IsInnerJoinRequired()
    {
        return false;
    }
}
