/*
 * Tests that drive small parts of the SQL tooling directly: the text cursor, a field buffer,
 * nested option updates, keyword casing, a reader binding, the scanner's line count and type
 * parsing. Each test builds its own objects, acts through members the tests can reach, and asserts
 * the resulting state. The only shared member is the static Marker field, which serves as a
 * reflection target.
 */
using System;
using System.Data;
using System.Reflection;
using Xunit;

/// <summary>
/// The rules of 003_v1 that run without a hidden string: every syntax node registers its fields by
/// a hidden name, so the tree, its rendering and the metadata collections stop before them.
/// </summary>
public class V1Tests
{
    [Fact]
    public void TextCursorClampsItsPositionAndReadsEndOfInputPastTheEnd()
    {
        TextCursor cursor = new TextCursor();
        cursor.SetText("ab");

        // Out-of-range positions are clamped rather than rejected. -5 becomes 0, and 10 becomes 2,
        // the text length.
        cursor.Position = -5;
        Assert.Equal(0, cursor.Position);
        Assert.Equal('a', cursor.ReadChar());
        cursor.Position = 10;
        Assert.Equal(2, cursor.Position);
        // At the end, both reading and peeking return the end-of-input marker instead of throwing.
        Assert.Equal(SqlHelpers.EndOfInput, cursor.ReadChar());
        Assert.Equal(SqlHelpers.EndOfInput, cursor.PeekChar());
    }

    [Fact]
    public void FieldInfoBufferGrowsBySixteenAndRefusesNull()
    {
        FieldInfoBuffer buffer = new FieldInfoBuffer();
        // Reflection supplies a real, non-null FieldInfo. The name must match the field declared
        // below.
        FieldInfo field = typeof(V1Tests).GetField("Marker", BindingFlags.NonPublic | BindingFlags.Static);

        for (int index = 0; index < 5; index++)
            Assert.Equal(index, buffer.AddField(field));
        // The expected capacity of 20 after five additions pins down the growth rule, so changing
        // that rule breaks this assert.
        Assert.Equal(20, buffer.Capacity);
        Assert.Throws<BuildException>(() => buffer.AddField(null));
        // A rejected null must leave the count unchanged at 5.
        Assert.Equal(5, buffer.Count);
    }

    /// <summary>
    /// Exists only to be found by reflection; its value is never read.
    /// </summary>
    static readonly object Marker = null;

    [Fact]
    public void NestedUpdatesNotifyOnceAndReachTheParent()
    {
        ViewOptions parent = new ViewOptions(null);
        ViewOptions child = new ViewOptions(parent);
        int childUpdates = 0, parentUpdates = 0;
        child.AddUpdatedHandler(delegate { childUpdates++; });
        parent.AddUpdatedHandler(delegate { parentUpdates++; });

        // Property changes inside BeginUpdate and EndUpdate must not notify. EndUpdate must then
        // notify the child once and pass one notification to the parent.
        child.BeginUpdate();
        child.Visible = false;
        child.Wrapped = true;
        Assert.Equal(0, childUpdates);
        child.EndUpdate();

        Assert.Equal(1, childUpdates);
        Assert.Equal(1, parentUpdates);
    }

    [Theory]
    [InlineData("Upper", "SELECT")]
    [InlineData("Lower", "select")]
    [InlineData("None", "SeLect")]
    public void KeywordsAreWrittenInTheFormattersCaseMode(string mode, string written)
    {
        PlainTextFormatter formatter = new PlainTextFormatter(null);
        // Each mode string must match a Group member name, or Enum.Parse throws.
        formatter.CaseMode = (Group)Enum.Parse(typeof(Group), mode);

        formatter.WriteCased("SeLect");

        Assert.Equal(written, formatter.Result);
    }

    [Fact]
    public void AReaderBindingWithNoSourceNameReadsNoRows()
    {
        MetadataCache cache = new MetadataCache(null);
        cache.ConnectionSource = new MetadataComponent();
        cache.ConnectionSource.IsOpen = true;
        DataReaderBinding binding = new DataReaderBinding(cache);

        // The connection is open, but with no source name set no reader is opened, and ColumnIndex
        // stays at -1.
        binding.WriteBlocks(null);

        Assert.Null(binding.Reader);
        Assert.Equal(-1, binding.ColumnIndex);
    }

    /// <summary>Reads the whole text as one token, counting its lines.</summary>
    sealed class LineCounter : Scanner
    {
        internal int Lines { get { return lineCount; } }
        internal override void AddToken(QueryParameter token) { }
        internal override void Initialize() { }
        internal override string[] GetKeywords() { return new string[0]; }
        /// <summary>
        /// Consuming every character lets the base scanner count each line break before this
        /// end-of-tokens token is returned.
        /// </summary>
        internal override QueryParameter ReadToken()
        {
            while (currentChar != SqlHelpers.EndOfInput)
                AdvanceChar();
            return new QueryParameter { ParamPosition = SqlHelpers.EndOfTokens };
        }
    }

    /// <summary>
    /// Each case expects 3 lines, so "\r\n" counts as one break, and a lone "\r" or "\n" counts as
    /// one too.
    /// </summary>
    [Theory]
    [InlineData("a\n\nb", 3)]
    [InlineData("a\r\n\r\nb", 3)]
    [InlineData("a\rb\n", 3)]
    public void TheScannerCountsEveryLineBreak(string text, int lines)
    {
        LineCounter scanner = new LineCounter();

        scanner.Tokenize(text);

        Assert.Equal(lines, scanner.Lines);
    }

    [Theory]
    [InlineData("String", DbType.String)]
    [InlineData("System.Int32", DbType.Int32)]
    [InlineData("2", DbType.Int16)]
    public void ATypeIsReadByNameThenClrTypeThenOrdinal(string text, DbType type)
    {
        Assert.Equal(type, SqlHelpers.ParseDbType(text));
    }
}
