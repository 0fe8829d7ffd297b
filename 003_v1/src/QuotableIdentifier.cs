/// <summary>
/// Identifier node that remembers whether its name was quoted and whether the metadata cache knows
/// a table by that name. The known-name flag is recomputed when the text changes and when the
/// context is refreshed. On Assign it is copied if both nodes share a context and recomputed
/// otherwise. WriteIdentifier combines both flags with the cache's DatabaseSource to decide on
/// quoting, case folding and doubling of embedded closing quotes, then writes the result as a
/// heading. ToXmlElement and ReadXml carry the name and quoted flag through XML attributes.
/// </summary>
internal sealed class QuotableIdentifier : TextNodeBase {
    private bool quoted;
    private bool knownName;

    internal bool IsQuoted {
        get {
            return quoted;
        }
        set {
            quoted = value;
        }
    }

    internal bool IsKnownName {
        get {
            return knownName;
        }
    }

    public QuotableIdentifier(MetadataCache cache) : base(cache) {

        quoted = false;
    }

    public QuotableIdentifier(MetadataCache cache, string name) : base(cache) {

        LoadByName(name);
    }

    public QuotableIdentifier(MetadataCache cache, string name, bool isQuoted) : base(cache, name) {

        quoted = isQuoted;
    }

    /// <summary>
    /// Every text change rechecks the cache, so IsKnownName keeps following Text.
    /// </summary>
    protected override void SetText(string value) {
        base.SetText(value);

        RefreshKnownName();
    }

    /// <summary>
    /// A non-empty name is looked up with FindTableWithPrefix. The match's text, quoting and known
    /// flag are copied here, and then the match's text is cleared. A null or empty name resets the
    /// text and clears the quoted flag.
    /// </summary>
    internal void LoadByName(string name) {
        bool empty = string.IsNullOrEmpty(name);
        if (!empty) {
            QuotableIdentifier found = base.Context.FindTableWithPrefix(name);
            Assign(found);
            found.ClearText();
            return;
        }
        Text = "";
        quoted = false;
    }

    internal System.Xml.XmlElement ToXmlElement(System.Xml.XmlDocument document, string elementName) {
        System.Xml.XmlElement element = document.CreateElement(elementName);
        element.SetAttribute(SqlHelpers.NameAttribute, base.Text);
        element.SetAttribute(SqlHelpers.QuotedAttribute, IsQuoted ? StringTable.GetString(23070) : StringTable.GetString(23068));
        return element;
    }

    internal void ReadXml(System.Xml.XmlElement element) {
        string value = element.GetAttribute(SqlHelpers.NameAttribute);
        if (value != null) {
            Text = value;
        }
        value = element.GetAttribute(SqlHelpers.QuotedAttribute);
        if (value == null) {
            return;
        }
        // Quoted becomes true only when the attribute equals the same string table entry that
        // ToXmlElement writes for a quoted name; any other value clears it.
        quoted = value == StringTable.GetString(23070);
    }

    /// <summary>
    /// Whether a table exists depends on the cache, so the flag is reused only when both
    /// identifiers share a context.
    /// </summary>
    internal override void Assign(object source) {
        base.Assign(source);

        if (source is QuotableIdentifier) {
            quoted = ((QuotableIdentifier) source).IsQuoted;
            if (base.Context == ((QuotableIdentifier) source).Context) {
                knownName = ((QuotableIdentifier) source).IsKnownName;
            } else {
                RefreshKnownName();
            }
        }
    }

    internal QuotableIdentifier Bind(MetadataCache cache) {
        return (QuotableIdentifier) CloneText(cache);
    }

    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
        // An empty name writes nothing; otherwise the formatter's Justify setting chooses the
        // quoting category.
        if (!string.IsNullOrEmpty(base.Text)) {
            WriteIdentifier(formatter, settings, formatter.Justify);
        }
    }

    internal void Reset() {
        Text = "";
        IsQuoted = false;
    }

    /// <summary>
    /// Always and Never are fixed answers. Auto always quotes unknown names and leaves known
    /// unquoted names bare. A known quoted name is quoted only when the database folds identifier
    /// case and the text is not already in the folded case. For example, when folding to upper
    /// case, "Orders" differs from "ORDERS" and is quoted, but "ORDERS" is not.
    /// </summary>
    private bool NeedsQuoting(Category category) {
        switch (category) {
        case Category.Always:
            return true;
        case Category.Never:
            return false;
        case Category.Auto:
            if (!IsKnownName) {
                return true;
            }
            if (!IsQuoted) {
                return false;
            }
            if (!base.Context.DatabaseSource.IsIdentCaseFolded()) {
                return false;
            }
            if (base.Context.DatabaseSource.IsNonQuotedIdentifiersToUpperCase()) {
                return base.Text.ToUpper() != base.Text;
            }
            return base.Text.ToLower() != base.Text;
        default:
            return false;
        }
    }

    internal void WriteIdentifier(TextFormatter formatter, TransitionSettings settings, Category category) {
        string result;
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        bool empty = string.IsNullOrEmpty(base.Text);
        if (!empty) {
            SqlSyntaxProvider syntax = base.Context.DatabaseSource;
            // Without a DatabaseSource there are no quote characters, so the text is written as it
            // stands.
            if (syntax != null && NeedsQuoting(category)) {
                // A name that was not quoted but must be quoted now is folded first, so it still
                // matches the name the database would have stored.
                if (!IsQuoted && base.Context.DatabaseSource.IsIdentCaseFolded()) {
                    if (base.Context.DatabaseSource.IsNonQuotedIdentifiersToUpperCase()) {
                        result = base.Text.ToUpper();
                    } else {
                        result = base.Text.ToLower();
                    }
                } else {
                    result = base.Text;
                }
                string quoteEnd = base.Context.DatabaseSource.GetQuoteEnd();
                // For unknown names with a one-character closing quote, each occurrence of that
                // quote is doubled. For example, with a closing quote " the text a"b becomes a""b
                // and is written as "a""b".
                if (!IsKnownName && quoteEnd.Length == 1) {
                    for (int index = 0; index < result.Length; index++) {
                        if (result[index].ToString() == quoteEnd) {
                            builder.Append(result[index]);
                        }
                        builder.Append(result[index]);
                    }
                } else {
                    builder.Append(result);
                }
                result = base.Context.DatabaseSource.GetQuoteBegin() + builder + quoteEnd;
            } else {
                result = base.Text;
            }
            formatter.WriteHeading(result);
        }
    }

    internal void WriteName(TextFormatter formatter, TransitionSettings settings) {
        WriteIdentifier(formatter, settings, Category.Auto);
    }

    private void RefreshKnownName() {
        // Without a cache or a DatabaseSource the name cannot be checked, so it counts as unknown.
        MetadataCache cache = base.Context;
        if (cache != null && base.Context.DatabaseSource != null) {
            knownName = base.Context.IsExistingTable(base.Text);
            return;
        }
        knownName = false;
    }

    internal override void OnContextRefreshed(object sender) {
        base.OnContextRefreshed(sender);

        RefreshKnownName();
    }
}
