/// <summary>
/// Supplies UI localization plus several small helpers for the query model. LocalizationManager
/// keeps one lazily loaded XML document per language key, swaps the automatic setting for the
/// thread's UI culture, and pushes window, control and keyed texts out of those documents. Setting
/// a language also refreshes the join texts kept in SqlHelpers. Three comparers order
/// LinkedDataItem values by links, alias, type and display text in different priority orders.
/// TextBlockWriter and ColumnReader are template loops driven by virtual hooks, and
/// ValueMappingColumnReader turns raw column values into boolean flags.
/// </summary>
internal struct LabeledValue {
    internal string Label;
    internal object Value;
    internal LabeledValue(string label, object value) {
        Label = label;
        Value = value;
    }
    /// <summary>
    /// Returning the label lets list and combo controls display the text while Value carries the
    /// payload.
    /// </summary>
    public override string ToString() {
        return Label;
    }
}
/// <summary>
/// Stores edges rather than position and size, so Right and Bottom are X + Width and Y + Height; a
/// rectangle at (10, 20) sized 30 by 40 gives Left 10, Top 20, Right 40, Bottom 60.
/// </summary>
internal struct RectangleBounds {
    internal int Left;
    internal int Top;
    internal int Right;
    internal int Bottom;
    internal RectangleBounds(System.Drawing.Rectangle rectangle) {
        Left = rectangle.Left;
        Top = rectangle.Top;
        Right = rectangle.Right;
        Bottom = rectangle.Bottom;
    }
}
internal sealed class LocalizationManager {
    /// <summary>
    /// Holds a language key; the first key registered in the constructor is never looked up
    /// directly, because every lookup replaces it with GetSystemLanguage().
    /// </summary>
    private string currentLanguage;
    /// <summary>
    /// Maps each known language key to its parsed document; a null value means registered but not
    /// loaded yet, and keys absent here make GetDocument return null.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, System.Xml.XmlDocument> documents;
    internal string CurrentLanguage {
        get {
            return currentLanguage;
        }
        set {
            SetLanguage(value);
        }
    }
    /// <summary>
    /// Keeps the constructor's order, with keys from later loaded documents appended at the end.
    /// </summary>
    internal readonly System.Collections.Generic.List<string> supportedLanguages = new System.Collections.Generic.List<string>();
    /// <summary>
    /// Registers the same thirteen keys in both collections; Dictionary.Add throws on a duplicate,
    /// so the keys must be distinct. The manager starts on the system-following key.
    /// </summary>
    internal LocalizationManager() {
        supportedLanguages.Add(StringTable.cup(20119));
        supportedLanguages.Add(StringTable.cup(20114));
        supportedLanguages.Add(StringTable.cup(20122));
        supportedLanguages.Add(StringTable.cup(20192));
        supportedLanguages.Add(StringTable.cup(20205));
        supportedLanguages.Add(StringTable.cup(20206));
        supportedLanguages.Add(StringTable.cup(20203));
        supportedLanguages.Add(StringTable.cup(20212));
        supportedLanguages.Add(StringTable.cup(20209));
        supportedLanguages.Add(StringTable.cup(20210));
        supportedLanguages.Add(StringTable.cup(20216));
        supportedLanguages.Add(StringTable.cup(20165));
        supportedLanguages.Add(StringTable.cup(20166));
        documents = new System.Collections.Generic.Dictionary<string, System.Xml.XmlDocument>();
        documents.Add(StringTable.cup(20119), null);
        documents.Add(StringTable.cup(20114), null);
        documents.Add(StringTable.cup(20122), null);
        documents.Add(StringTable.cup(20192), null);
        documents.Add(StringTable.cup(20205), null);
        documents.Add(StringTable.cup(20206), null);
        documents.Add(StringTable.cup(20203), null);
        documents.Add(StringTable.cup(20212), null);
        documents.Add(StringTable.cup(20209), null);
        documents.Add(StringTable.cup(20210), null);
        documents.Add(StringTable.cup(20216), null);
        documents.Add(StringTable.cup(20165), null);
        documents.Add(StringTable.cup(20166), null);
        currentLanguage = StringTable.cup(20119);
    }
    /// <summary>
    /// Tries the exact UI culture name, then the part before the first hyphen, then a fixed
    /// fallback key; with only "de" registered, "de-AT" fails the first check and returns "de".
    /// Only registration is checked, not whether a resource exists.
    /// </summary>
    private string GetSystemLanguage() {
        string language = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
        if (documents.ContainsKey(language)) {
            return language;
        }
        if (language.IndexOf('-') != -1) {
            language = language.Substring(0, language.IndexOf('-'));
            if (documents.ContainsKey(language)) {
                return language;
            }
        }
        return StringTable.cup(20114);
    }
    /// <summary>
    /// Loads a registered language on first use; if loading fails the entry stays null, so the
    /// embedded resource is tried again on each later call.
    /// </summary>
    private System.Xml.XmlDocument GetDocument(string language) {
        System.Xml.XmlDocument document = null;
        if (documents.ContainsKey(language)) {
            document = documents[language];
            if (document == null) {
                // LoadResource stores the parsed document under the language named in its root
                // attribute, so the entry is read back from the dictionary rather than taken from
                // a return value.
                LoadResource(language);
                document = documents[language];
            }
        }
        return document;
    }
    /// <summary>
    /// Finds the first window element whose name attribute equals the form's Name or
    /// AccessibleName, applies its title attribute to the form, then hands each child's name and
    /// text to ApplyToControls.
    /// </summary>
    internal void ApplyToForm(System.Windows.Forms.Form form) {
        string language = currentLanguage;
        // Resolution happens on every call, so a form applied later picks up a changed system
        // culture.
        if (language == StringTable.cup(20119)) {
            language = GetSystemLanguage();
        }
        System.Xml.XmlDocument document = GetDocument(language);
        // Without a document the form keeps its designer texts.
        if (document == null || document.DocumentElement == null) {
            return;
        }
        string controlName, controlText;
        foreach (System.Xml.XmlNode node in document.DocumentElement.ChildNodes) {
            if (node.Name == StringTable.cup(20163) && node.Attributes[StringTable.cup(20174)] != null) {
                if (node.Attributes[StringTable.cup(20174)].Value == form.Name || node.Attributes[StringTable.cup(20174)].Value == form.AccessibleName) {
                    if (node.Attributes[StringTable.cup(20171)] != null) {
                        form.Text = node.Attributes[StringTable.cup(20171)].Value;
                    }
                    foreach (System.Xml.XmlNode item in node.ChildNodes) {
                        // Every element child of a matched window node must carry the name
                        // attribute, otherwise reading its value throws. Comments have none
                        // and are skipped.
                        controlName = item.Attributes != null ? item.Attributes[StringTable.cup(20174)].Value : null;
                        controlText = item.InnerText;
                        if (controlName != null && controlText != null) {
                            ApplyToControls(form.Controls, controlName, controlText);
                        }
                    }
                    // Later window elements with the same name are ignored; only the first match
                    // is applied.
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Same lookup as ApplyToForm, minus the title attribute, because the texts go only to the user
    /// control's child controls.
    /// </summary>
    internal void ApplyToUserControl(System.Windows.Forms.UserControl control) {
        string language = currentLanguage;
        if (language == StringTable.cup(20119)) {
            language = GetSystemLanguage();
        }
        System.Xml.XmlDocument document = GetDocument(language);
        if (document == null || document.DocumentElement == null) {
            return;
        }
        string controlName, controlText;
        foreach (System.Xml.XmlNode node in document.DocumentElement.ChildNodes) {
            if (node.Name == StringTable.cup(20163) && node.Attributes[StringTable.cup(20174)] != null) {
                if (node.Attributes[StringTable.cup(20174)].Value == control.Name || node.Attributes[StringTable.cup(20174)].Value == control.AccessibleName) {
                    foreach (System.Xml.XmlNode item in node.ChildNodes) {
                        controlName = item.Attributes[StringTable.cup(20174)].Value;
                        controlText = item.InnerText;
                        if (controlName != null && controlText != null) {
                            ApplyToControls(control.Controls, controlName, controlText);
                        }
                    }
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Searches depth-first. Within one collection the first control with the name gets the trimmed
    /// text and its own children are not searched, but a match inside one container does not stop
    /// sibling containers from being searched, so equally named controls in separate containers all
    /// change.
    /// </summary>
    private void ApplyToControls(System.Windows.Forms.Control.ControlCollection controls, string name, string text) {
        foreach (System.Windows.Forms.Control control in controls) {
            if (control.Name == name) {
                control.Text = text.Trim();
                break;
            }
            if (control.Controls.Count > 0) {
                ApplyToControls(control.Controls, name, text);
            }
        }
    }
    /// <summary>
    /// Uses whatever language is current, including the system-following key that
    /// GetTextForLanguage resolves.
    /// </summary>
    internal string GetText(string key, string defaultText) {
        return GetTextForLanguage(key, currentLanguage, defaultText);
    }
    /// <summary>
    /// Returns the trimmed inner text of the first string element whose name attribute equals key
    /// by exact, case-sensitive comparison; an unknown language, a missing document or a missing
    /// key yields defaultText unchanged.
    /// </summary>
    internal string GetTextForLanguage(string key, string language, string defaultText) {
        string text = defaultText;
        if (language == StringTable.cup(20119)) {
            language = GetSystemLanguage();
        }
        System.Xml.XmlDocument document = GetDocument(language);
        if (document != null && document.DocumentElement != null) {
            foreach (System.Xml.XmlNode node in document.DocumentElement.ChildNodes) {
                if (node.Name == StringTable.cup(20177) && node.Attributes[StringTable.cup(20174)] != null && node.Attributes[StringTable.cup(20174)].Value == key) {
                    text = node.InnerText.Trim();
                    break;
                }
            }
        }
        return text;
    }
    /// <summary>
    /// Empty or null selects the system-following key; the two special keys are accepted even
    /// without a loaded document; any other key must already be registered, and an unknown key
    /// leaves the previous language in place.
    /// </summary>
    private void SetLanguage(string language) {
        if (string.IsNullOrEmpty(language)) {
            currentLanguage = StringTable.cup(20119);
        } else if (language == StringTable.cup(20119) || language == StringTable.cup(20114)) {
            currentLanguage = language;
        } else if (documents.ContainsKey(language)) {
            currentLanguage = language;
        }
        // The join texts are refreshed even when the language did not change. Slot 0 is always
        // empty, while slots 1 and 2 take localized texts with built-in defaults.
        SqlHelpers.JoinFormats[0] = "";
        SqlHelpers.JoinFormats[1] = SqlHelpers.TextResources.GetText(StringTable.cup(18733), SqlHelpers.DefaultJoinFormat1);
        SqlHelpers.JoinFormats[2] = SqlHelpers.TextResources.GetText(StringTable.cup(18744), SqlHelpers.DefaultJoinFormat2);
        SqlHelpers.JoinTargets[0] = "";
        SqlHelpers.JoinTargets[1] = SqlHelpers.TextResources.GetText(StringTable.cup(18710), SqlHelpers.DefaultJoinTarget1);
        SqlHelpers.JoinTargets[2] = SqlHelpers.TextResources.GetText(StringTable.cup(18796), SqlHelpers.DefaultJoinTarget2);
    }
    /// <summary>
    /// Builds the manifest resource name from a fixed prefix, the language key and a fixed suffix.
    /// Lookup exceptions are swallowed and treated like a missing resource, returning false.
    /// </summary>
    private bool LoadResource(string language) {
        string resourceName = StringTable.cup(20190) + language + StringTable.cup(19989);
        System.IO.Stream stream = null;
        try {
            stream = GetType().Assembly.GetManifestResourceStream(resourceName);
        } catch {
        }
        if (stream == null) {
            return false;
        }
        // The using block closes the resource stream once parsing ends, whatever the result.
        using (stream) {
            return LoadStream(stream);
        }
    }
    /// <summary>
    /// Lets a language file be added at run time; an open failure is shown in a message box, and
    /// the document is stored under the language named inside the file.
    /// </summary>
    internal bool LoadFile(string path) {
        System.IO.Stream stream = null;
        try {
            stream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        } catch (System.Exception ex) {
            System.Windows.Forms.MessageBox.Show(ex.Message);
            return false;
        }
        using (stream) {
            return LoadStream(stream);
        }
    }
    /// <summary>
    /// Reads the whole stream into a buffer sized from Length, so the stream must report its
    /// length; a null stream returns false.
    /// </summary>
    internal bool LoadStream(System.IO.Stream stream) {
        if (stream == null) {
            return false;
        }
        byte[] buffer = new byte[(int)stream.Length];
        int offset = 0;
        stream.Read(buffer, 0, buffer.Length);
        // These three bytes are the UTF-8 byte order mark; skipping them keeps the mark out of the
        // string given to the XML parser.
        if (buffer.Length >= 3 && buffer[0] == 239 && buffer[1] == 187 && buffer[2] == 191) {
            offset = 3;
        }
        string xml = System.Text.Encoding.UTF8.GetString(buffer, offset, buffer.Length - offset);
        return LoadXml(xml);
    }
    /// <summary>
    /// Parses the text and stores it under the root element's name attribute, replacing any
    /// document already held for that key; returns true only when that attribute exists.
    /// </summary>
    internal bool LoadXml(string xml) {
        try {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            // A null resolver stops the parser from fetching external entities or DTDs referenced
            // by the text.
            document.XmlResolver = null;
            document.LoadXml(xml);
            if (document.DocumentElement.Attributes[StringTable.cup(20174)] != null) {
                string language = document.DocumentElement.Attributes[StringTable.cup(20174)].Value;
                documents[language] = document;
                // A language unknown to the constructor becomes selectable here and gets a
                // dictionary entry at the same time.
                if (!supportedLanguages.Contains(language)) {
                    supportedLanguages.Add(language);
                }
                return true;
            }
        } catch (System.Xml.XmlException ex) {
            System.Windows.Forms.MessageBox.Show(ex.Message);
        }
        return false;
    }
    /// <summary>
    /// Runs once before the first use of the class, so resource resolution is hooked before any
    /// manifest resource is opened.
    /// </summary>
    static LocalizationManager() {
        EmbeddedAssemblyLoader.HookResourceResolve();
    }
}
/// <summary>
/// Orders items by DBLink, then ValueLink, then Alias, and only on a tie by display text compared
/// without regard to case.
/// </summary>
internal sealed class DefaultItemComparer : System.Collections.Generic.IComparer<LinkedDataItem> {
    int System.Collections.Generic.IComparer<LinkedDataItem>.Compare(LinkedDataItem x, LinkedDataItem y) {
        string first = null;
        string second = null;
        int result = SqlHelpers.CompareExpressionKeys(x.DBLink, y.DBLink);
        if (result != 0) {
            return result;
        }
        result = SqlHelpers.CompareExpressionKeys(x.ValueLink, y.ValueLink);
        if (result != 0) {
            return result;
        }
        result = SqlHelpers.CompareNames(x.Alias, y.Alias);
        if (result != 0) {
            return result;
        }
        // The caption switch is read from x's context only and then applies to both items.
        if (((XmlSerializable)x).Context.ProcedureFilter.UseCaptions) {
            first = x.Caption;
            second = y.Caption;
        }
        // An empty or missing caption falls back to the name text, so caption "Total" may be
        // compared with the other item's name.
        if (string.IsNullOrEmpty(first)) {
            first = ((TextNodeBase)x.Name).Text;
        }
        if (string.IsNullOrEmpty(second)) {
            second = ((TextNodeBase)y.Name).Text;
        }
        // The true argument makes this a case-insensitive comparison under the current culture, so
        // "order" and "Order" compare equal.
        return string.Compare(first, second, true);
    }
}
/// <summary>
/// Same order as DefaultItemComparer, with CompareByType inserted after Alias and before the
/// display text.
/// </summary>
internal sealed class ExtendedItemComparer : System.Collections.Generic.IComparer<LinkedDataItem> {
    int System.Collections.Generic.IComparer<LinkedDataItem>.Compare(LinkedDataItem x, LinkedDataItem y) {
        string first = null;
        string second = null;
        int result = SqlHelpers.CompareExpressionKeys(x.DBLink, y.DBLink);
        if (result != 0) {
            return result;
        }
        result = SqlHelpers.CompareExpressionKeys(x.ValueLink, y.ValueLink);
        if (result != 0) {
            return result;
        }
        result = SqlHelpers.CompareNames(x.Alias, y.Alias);
        if (result != 0) {
            return result;
        }
        result = SqlHelpers.CompareByType(x, y);
        if (result != 0) {
            return result;
        }
        if (((XmlSerializable)x).Context.ProcedureFilter.UseCaptions) {
            first = x.Caption;
            second = y.Caption;
        }
        if (string.IsNullOrEmpty(first)) {
            first = ((TextNodeBase)x.Name).Text;
        }
        if (string.IsNullOrEmpty(second)) {
            second = ((TextNodeBase)y.Name).Text;
        }
        return string.Compare(first, second, true);
    }
}
/// <summary>
/// Puts CompareByType first, so items group by type before links, alias and display text decide.
/// </summary>
internal sealed class PriorityItemComparer : System.Collections.Generic.IComparer<LinkedDataItem> {
    int System.Collections.Generic.IComparer<LinkedDataItem>.Compare(LinkedDataItem x, LinkedDataItem y) {
        string first = null;
        string second = null;
        int result = SqlHelpers.CompareByType(x, y);
        if (result != 0) {
            return result;
        }
        result = SqlHelpers.CompareExpressionKeys(x.DBLink, y.DBLink);
        if (result != 0) {
            return result;
        }
        result = SqlHelpers.CompareExpressionKeys(x.ValueLink, y.ValueLink);
        if (result != 0) {
            return result;
        }
        result = SqlHelpers.CompareNames(x.Alias, y.Alias);
        if (result != 0) {
            return result;
        }
        if (((XmlSerializable)x).Context.ProcedureFilter.UseCaptions) {
            first = x.Caption;
            second = y.Caption;
        }
        if (string.IsNullOrEmpty(first)) {
            first = ((TextNodeBase)x.Name).Text;
        }
        if (string.IsNullOrEmpty(second)) {
            second = ((TextNodeBase)y.Name).Text;
        }
        return string.Compare(first, second, true);
    }
}
/// <summary>
/// Carries a message whose tail is a localized template filled with position details, plus the
/// location and file name for callers to read.
/// </summary>
internal sealed class ValidationException : System.Exception {
    internal Bounds Location;
    internal string FileName;
    /// <summary>
    /// The template gets ParamName as argument 0 and ParamType.Third and ParamType.Second as
    /// arguments 1 and 2; without a parameter these become "", -1 and -1. The object casts give
    /// both ternary branches one type.
    /// </summary>
    internal ValidationException(string message, QueryParameter parameter) : base(string.Format(string.Concat(message, StringTable.cup(19984), SqlHelpers.TextResources.GetText(StringTable.cup(19986), SqlHelpers.DefaultParameterErrorText)), parameter != null ? parameter.ParamName : "", parameter != null ? (object)parameter.ParamType.Third : -1, parameter != null ? (object)parameter.ParamType.Second : -1)) {
        if (parameter != null) {
            // Location copies the whole ParamType value, and the parameter name is stored as
            // FileName.
            Location = parameter.ParamType;
            FileName = parameter.ParamName;
            return;
        }
        // Without a parameter, First and Second are set to -1, matching the placeholders in the
        // message.
        FileName = "";
        Location.First = -1;
        Location.Second = -1;
    }
    /// <summary>
    /// The file template gets only the file name; when fileName is null, FileName stays null and
    /// Location keeps its default values.
    /// </summary>
    internal ValidationException(string message, string fileName) : base(string.Format(string.Concat(message, StringTable.cup(19984), SqlHelpers.TextResources.GetText(StringTable.cup(20073), SqlHelpers.DefaultFileErrorText)), fileName)) {
        if (fileName != null) {
            FileName = fileName;
            Location.First = -1;
            Location.Second = -1;
        }
    }
}
/// <summary>
/// WriteBlocks calls Prepare once, then loops while HasNext() is true, letting ReadCurrent fill a
/// fresh path each pass, and calls OnFinish after the loop; the base HasNext returns false, so a
/// subclass must override it to produce anything.
/// </summary>
internal class TextBlockWriter {
    private MetadataCache source;
    private bool trimText;
    internal MetadataCache Source {
        get {
            return source;
        }
    }
    internal bool TrimText {
        get {
            return trimText;
        }
        set {
            trimText = value;
        }
    }
    internal TextBlockWriter(MetadataCache source) {
        this.source = source;
    }
    internal virtual void Prepare() {
    }
    protected virtual void OnFinish() {
    }
    protected virtual void ReadCurrent(IdentifierPath path) {
        path.ClearChildren();
    }
    protected virtual bool HasNext() {
        return false;
    }
    internal void WriteBlocks(IdentifierPathList list) {
        Prepare();
        while (HasNext()) {
            // A new path is made per pass because the list keeps the ones it is given; an empty
            // path is released instead of added.
            IdentifierPath path = new IdentifierPath(Source);
            path.ClearChildren();
            ReadCurrent(path);
            if (path.Count != 0) {
                list.AddItem(path);
            } else {
                path.ReleaseItems();
            }
        }
        OnFinish();
    }
    /// <summary>
    /// Trims only when TrimText is set, so readers apply one whitespace rule to every text they
    /// return.
    /// </summary>
    protected string NormalizeText(string text) {
        if (TrimText) {
            return text.Trim();
        }
        return text;
    }
}
/// <summary>
/// Fills a parameter collection from column metadata through paired hooks: a Has method says
/// whether the current row holds a value and the matching Get or Is method supplies it. Each Has
/// hook returns false here, so the base reader changes nothing.
/// </summary>
internal class ColumnReader {
    private MetadataCache source;
    private bool trimText;
    internal MetadataCache Source {
        get {
            return source;
        }
    }
    internal bool TrimText {
        get {
            return trimText;
        }
        set {
            trimText = value;
        }
    }
    internal ColumnReader(MetadataCache source) {
        this.source = source;
    }
    internal virtual void Initialize() {
    }
    protected virtual void OnFinish() {
    }
    protected virtual void ResetItem(IdentifierPath path) {
        path.ClearChildren();
    }
    protected virtual bool HasValue() {
        return false;
    }
    protected virtual bool IsNullable() {
        return false;
    }
    protected virtual bool HasUnique() {
        return false;
    }
    /// <summary>
    /// Defaults to true, unlike the other flags; ValueMappingColumnReader falls back to it when a
    /// value is missing or cannot be converted.
    /// </summary>
    protected virtual bool IsUnique() {
        return true;
    }
    protected virtual bool HasKey() {
        return false;
    }
    protected virtual bool IsKey() {
        return false;
    }
    protected virtual bool HasTypeName() {
        return false;
    }
    protected virtual string GetTypeName() {
        return "";
    }
    protected virtual bool HasLength() {
        return false;
    }
    protected virtual int GetLength() {
        return 0;
    }
    protected virtual bool HasPrecision() {
        return false;
    }
    protected virtual int GetPrecision() {
        return 0;
    }
    protected virtual int GetScale() {
        return 0;
    }
    protected virtual bool HasScale() {
        return false;
    }
    protected virtual bool HasDefaultValue() {
        return false;
    }
    protected virtual string GetDefaultValue() {
        return "";
    }
    protected virtual bool HasCaption() {
        return false;
    }
    protected virtual string GetCaption() {
        return "";
    }
    protected virtual bool HasDescription() {
        return false;
    }
    protected virtual string GetDescription() {
        return "";
    }
    protected virtual bool HasNext() {
        return false;
    }
    protected string NormalizeText(string text) {
        if (TrimText) {
            return text.Trim();
        }
        return text;
    }
    /// <summary>
    /// Runs Initialize, batches the changes, and for each row either updates the parameter with the
    /// same name or adds one. The finally blocks end the batch, release the shared path and call
    /// OnFinish even when a hook throws.
    /// </summary>
    internal void ReadColumns(ProcedureParameterCollection parameters) {
        Initialize();
        parameters.BeginUpdate();
        try {
            // One path is reused for all rows; it is cleared before each row and released once at
            // the end.
            IdentifierPath path = new IdentifierPath(Source);
            try {
                while (HasNext()) {
                    path.ClearChildren();
                    // ResetItem places the current row's name into the path; a row with an empty
                    // name is skipped.
                    ResetItem(path);
                    if (SqlHelpers.IsEmptyChain(path)) {
                        continue;
                    }
                    ProcedureParameter parameter;
                    string typeName;
                    int index = parameters.IndexOfName(path);
                    if (index == -1) {
                        parameter = parameters.AddParameter();
                    } else {
                        parameter = parameters[index];
                    }
                    parameter.BeginUpdate();
                    try {
                        if (index == -1) {
                            // Only new parameters get the name, so an existing match keeps its own
                            // name object.
                            parameter.Name = path;
                        }
                        // Caption and label are filled only when empty, so texts already set on an
                        // existing parameter survive a reload.
                        if (string.IsNullOrEmpty(parameter.Caption) && HasCaption()) {
                            parameter.Caption = GetCaption();
                        }
                        if (string.IsNullOrEmpty(parameter.Label) && HasDescription()) {
                            parameter.Label = GetDescription();
                        }
                        if (HasTypeName()) {
                            typeName = GetTypeName();
                            // index is reused for the parenthesis position, since the
                            // new-parameter check above has already been made; "varchar(50)"
                            // becomes "varchar", and "int" stays whole.
                            index = typeName.IndexOf('(');
                            if (index > -1) {
                                typeName = typeName.Substring(0, index);
                            }
                            parameter.NativeTypeName = typeName.Trim();
                        }
                        // Size, precision and scale are overwritten on every read when the row
                        // supplies them.
                        if (HasLength()) {
                            parameter.Size = GetLength();
                        }
                        if (HasPrecision()) {
                            parameter.Precision = GetPrecision();
                        }
                        if (HasScale()) {
                            parameter.Scale = GetScale();
                        }
                        // The three flags pair as in the schema row loaders: nullable, unique,
                        // and the key reading in IsOutput.
                        if (HasValue()) {
                            parameter.IsNullable = IsNullable();
                        }
                        if (HasUnique()) {
                            parameter.IsUnique = IsUnique();
                        }
                        if (HasKey()) {
                            parameter.IsOutput = IsKey();
                        }
                    } finally {
                        parameter.EndUpdate();
                    }
                }
            } finally {
                path.ReleaseItems();
            }
        } finally {
            // Ending the batch before OnFinish means subclass cleanup sees the updated collection.
            parameters.EndUpdate();
            OnFinish();
        }
    }
}
/// <summary>
/// Turns raw flag values from GetValue, GetUniqueValue and GetKeyValue into booleans, with
/// configurable marker values for sources that do not store true booleans.
/// </summary>
internal class ValueMappingColumnReader : ColumnReader {
    private object nullableTrueValue;
    private object nullableFalseValue;
    private object uniqueTrueValue;
    private object uniqueFalseValue;
    private object keyTrueValue;
    private object keyFalseValue;
    internal object NullableTrueValue {
        get {
            return nullableTrueValue;
        }
        set {
            nullableTrueValue = value;
        }
    }
    internal object NullableFalseValue {
        get {
            return nullableFalseValue;
        }
        set {
            nullableFalseValue = value;
        }
    }
    internal object UniqueTrueValue {
        get {
            return uniqueTrueValue;
        }
        set {
            uniqueTrueValue = value;
        }
    }
    internal object UniqueFalseValue {
        get {
            return uniqueFalseValue;
        }
        set {
            uniqueFalseValue = value;
        }
    }
    internal object KeyTrueValue {
        get {
            return keyTrueValue;
        }
        set {
            keyTrueValue = value;
        }
    }
    internal object KeyFalseValue {
        get {
            return keyFalseValue;
        }
        set {
            keyFalseValue = value;
        }
    }
    internal ValueMappingColumnReader(MetadataCache source) : base(source) {
    }
    protected virtual object GetValue() {
        return null;
    }
    protected virtual object GetUniqueValue() {
        return null;
    }
    protected virtual object GetKeyValue() {
        return null;
    }
    /// <summary>
    /// null keeps the base default and a bool is used as is. Otherwise, when NullableTrueValue is
    /// set, only equality with it gives true, and the false marker is not consulted; with only
    /// NullableFalseValue "NO", "YES" gives true and "NO" gives false.
    /// </summary>
    protected override bool IsNullable() {
        object value = GetValue();
        if (value == null) {
            return base.IsNullable();
        }
        if (value is bool) {
            return (bool)value;
        }
        if (NullableTrueValue != null) {
            return SqlHelpers.ValueEquals(value, NullableTrueValue);
        }
        if (NullableFalseValue != null) {
            return !SqlHelpers.ValueEquals(value, NullableFalseValue);
        }
        // Convert.ToBoolean accepts "True" or "False" strings and numbers, where any nonzero value
        // is true; a string such as "yes" throws and falls back to false.
        try {
            return System.Convert.ToBoolean(value);
        } catch {
            return base.IsNullable();
        }
    }
    protected override bool IsUnique() {
        object value = GetUniqueValue();
        if (value == null) {
            return base.IsUnique();
        }
        if (value is bool) {
            return (bool)value;
        }
        if (UniqueTrueValue != null) {
            return SqlHelpers.ValueEquals(value, UniqueTrueValue);
        }
        if (UniqueFalseValue != null) {
            return !SqlHelpers.ValueEquals(value, UniqueFalseValue);
        }
        // Without markers an unconvertible value falls back to the base default, which is true
        // here.
        try {
            return System.Convert.ToBoolean(value);
        } catch {
            return base.IsUnique();
        }
    }
    protected override bool IsKey() {
        object value = GetKeyValue();
        if (value == null) {
            return base.IsKey();
        }
        if (value is bool) {
            return (bool)value;
        }
        if (KeyTrueValue != null) {
            return SqlHelpers.ValueEquals(value, KeyTrueValue);
        }
        if (KeyFalseValue != null) {
            return !SqlHelpers.ValueEquals(value, KeyFalseValue);
        }
        // Without markers a value that cannot be converted falls back to the base default, which
        // is false.
        try {
            return System.Convert.ToBoolean(value);
        } catch {
            return base.IsKey();
        }
    }
}
