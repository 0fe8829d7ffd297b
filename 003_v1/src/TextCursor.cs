/// <summary>
/// Read cursor over a copied string. ReadChar returns the character at the position and moves past
/// it, while PeekChar only looks. Both return SqlHelpers.EndOfInput at the end. Setting Position
/// clamps it to the range 0 to length.
/// </summary>
internal sealed class TextCursor {
    private string text;
    private int length;
    private int position;

    internal int Position {
        get {
            return position;
        }
        set {
            SetPosition(value);
        }
    }

    internal string Text {
        get {
            return text;
        }
    }

    internal void SetText(string value) {
        text = string.Copy(value);
        length = value.Length;
        Position = 0;
    }

    internal int ReadChar() {
        if (Position >= length) {
            return SqlHelpers.EndOfInput;
        }
        int result = text[Position];
        Position++;
        return result;
    }

    internal int PeekChar() {
        if (Position >= length) {
            return SqlHelpers.EndOfInput;
        }
        return text[Position];
    }

    internal string Slice(int start, int end) {
        return text.Substring(start, end - start);
    }

    /// <summary>
    /// With a length of 5, setting 9 gives 5 and setting -2 gives 0; at position 5, ReadChar
    /// returns end of input.
    /// </summary>
    internal void SetPosition(int value) {
        int requested = value;
        int current = Position;
        if (requested == current) {
            return;
        }
        if (value < 0) {
            position = 0;
            return;
        }
        if (value >= length) {
            position = length;
            return;
        }
        position = value;
    }
}
