/// <summary>
/// Base tokenizer: Tokenize has the subclass's ReadToken consume the text until a token carries the
/// end-of-tokens position. It stores every token, including that last one, and then sets the last
/// token's name from the string table. AdvanceChar feeds ReadToken one character at a time, turns
/// line breaks into the new-line character, counts lines and tracks where each line starts. It
/// keeps the original character in currentSymbol and a lower-cased copy in currentChar. GetToken
/// maps any out-of-range index to the final token, so reading past the end yields the end marker.
/// Subclasses supply Initialize, AddToken and the keyword list.
/// </summary>
internal abstract class Scanner {
    private System.Collections.ArrayList tokens = new System.Collections.ArrayList();
    protected TextCursor cursor;
    protected int currentChar;
    protected char currentSymbol;
    protected int line;
    protected int lineCount;
    protected int lineStart;
    protected int pushback;
    protected System.Collections.BitArray whitespace;
    protected bool trimSpaces = true;
    protected bool readComments = true;
    protected DefaultingHashtable options = new DefaultingHashtable();

    internal int Count {
        get {
            return GetCount();
        }
    }

    [System.Runtime.CompilerServices.IndexerName("Tokens")]
    internal QueryParameter this[int i] {
        get {
            return GetToken(i);
        }
    }

    internal bool TrimSpaces {
        get {
            return trimSpaces;
        }
        set {
            trimSpaces = value;
        }
    }

    internal bool ReadComments {
        get {
            return readComments;
        }
        set {
            readComments = value;
        }
    }

    internal Scanner() {
        // Only the space character is marked as whitespace here. Initialize runs afterwards,
        // before the subclass constructor body, and may mark more.
        whitespace = new System.Collections.BitArray(65535, false);
        whitespace[32] = true;
        Initialize();
    }

    internal abstract void AddToken(QueryParameter parameter);

    internal void Tokenize(string text) {
        cursor = new TextCursor();
        cursor.SetText(text);
        // line starts at -1 because the priming AdvanceChar call raises it to 0 as it reads the
        // first character.
        this.line = -1;
        this.lineCount = 1;
        this.lineStart = 0;
        this.pushback = 0;
        AdvanceChar();
        tokens.Clear();
        QueryParameter token;
        do {
            token = ReadToken();
            tokens.Add(token);
        } while (token.ParamPosition != SqlHelpers.EndOfTokens);
        token.ParamName = StringTable.GetString(23064);
        cursor = null;
    }

    internal abstract QueryParameter ReadToken();

    internal QueryParameter GetToken(int index) {
        // Tokenize must have stored at least one token first; with an empty list, the fallback
        // index is -1 and ArrayList throws.
        if (index >= 0) {
            if (index < tokens.Count) {
                return (QueryParameter) tokens[index];
            }
        }
        return (QueryParameter) tokens[tokens.Count - 1];
    }

    private int GetCount() {
        return tokens.Count;
    }

    internal abstract void Initialize();

    protected void AdvanceChar() {
        // Each pending pushback yields one new-line character without consuming input.
        if (this.pushback > 0) {
            this.currentChar = SqlHelpers.NewLineChar;
            this.pushback--;
        } else {
            this.currentChar = cursor.ReadChar();
            this.line++;
            bool lineFeed = this.currentChar == 10;
            // A line feed not followed by a carriage return becomes the new-line character, and a
            // carriage return followed by a line feed consumes both. Each new line raises the line
            // count and records where the next line starts.
            if (lineFeed && cursor.PeekChar() != 13) {
                this.currentChar = SqlHelpers.NewLineChar;
            }
            if (this.currentChar == SqlHelpers.NewLineChar) {
                if (!lineFeed && cursor.PeekChar() == 10) {
                    cursor.ReadChar();
                    this.line++;
                }
                this.lineCount++;
                this.lineStart = this.line + 1;
            }
        }
        // currentSymbol keeps the original case while currentChar is lower-cased, which lets
        // comparisons against currentChar ignore case. The end-of-input value is not lower-cased.
        this.currentSymbol = (char) this.currentChar;
        if (this.currentChar != SqlHelpers.EndOfInput) {
            this.currentChar = char.ToLower((char) this.currentChar);
        }
    }

    internal abstract string[] GetKeywords();
}
