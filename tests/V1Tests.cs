using System;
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

        cursor.Position = -5;
        Assert.Equal(0, cursor.Position);
        Assert.Equal('a', cursor.ReadChar());
        cursor.Position = 10;
        Assert.Equal(2, cursor.Position);
        Assert.Equal(SqlHelpers.EndOfInput, cursor.ReadChar());
        Assert.Equal(SqlHelpers.EndOfInput, cursor.PeekChar());
    }

    [Fact]
    public void FieldInfoBufferGrowsBySixteenAndRefusesNull()
    {
        FieldInfoBuffer buffer = new FieldInfoBuffer();
        FieldInfo field = typeof(V1Tests).GetField("Marker", BindingFlags.NonPublic | BindingFlags.Static);

        for (int index = 0; index < 5; index++)
            Assert.Equal(index, buffer.AddField(field));
        Assert.Equal(20, buffer.Capacity);
        Assert.Throws<BuildException>(() => buffer.AddField(null));
        Assert.Equal(5, buffer.Count);
    }

    static readonly object Marker = null;

    [Fact]
    public void NestedUpdatesNotifyOnceAndReachTheParent()
    {
        ViewOptions parent = new ViewOptions(null);
        ViewOptions child = new ViewOptions(parent);
        int childUpdates = 0, parentUpdates = 0;
        child.AddUpdatedHandler(delegate { childUpdates++; });
        parent.AddUpdatedHandler(delegate { parentUpdates++; });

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
        formatter.CaseMode = (Group)Enum.Parse(typeof(Group), mode);

        formatter.WriteCased("SeLect");

        Assert.Equal(written, formatter.Result);
    }
}
