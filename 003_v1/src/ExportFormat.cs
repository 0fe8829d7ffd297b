/// <summary>
/// Lists export formats, Unknown being the zero default, plus an integer pair.
/// </summary>
internal enum ExportFormat
{
    Unknown,
    Csv,
    Json,
    Xml,
    /// <summary>
    /// Shares Csv's value 1, so True and Csv compare equal.
    /// </summary>
    True = Csv,
}
internal struct Point
{
    public int X;
    public int Y;
}
