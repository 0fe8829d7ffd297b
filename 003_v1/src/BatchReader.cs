/// <summary>
/// Reads rows of a source into identifiers, one per row, like TextBlockWriter reads paths:
/// BuildIndexes prepares the source, ShouldContinue moves to the next row and ResetState fills the
/// identifier from it.
/// </summary>
internal class BatchReader
{
    private MetadataCache source;
    private bool trimText;

    internal BatchReader(MetadataCache source)
    {
        this.source = source;
    }

    internal MetadataCache Source
    {
        get { return source; }
    }

    internal bool TrimText
    {
        get { return trimText; }
        set { trimText = value; }
    }

    protected virtual void BuildIndexes()
    {
    }

    protected virtual bool ShouldContinue()
    {
        return false;
    }

    /// <summary>Empties the identifier before the row is read into it.</summary>
    protected virtual void ResetState(QuotableIdentifier identifier)
    {
        identifier.Reset();
    }

    protected string TrimIfNeeded(string text)
    {
        if (TrimText)
        {
            return text.Trim();
        }
        return text;
    }
}
