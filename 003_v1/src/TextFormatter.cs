/*
 * Builds output text in one StringBuilder, read back through Result. Each write method first
 * flushes any queued line break, then passes its text to an overridable On* hook that appends it
 * by default, then marks the buffer as not fresh. Line breaks are deferred: SetPendingLevel queues
 * one break and keeps the lowest level asked for, and FlushPending emits it through OnNewLine just
 * before the next write. A stack of cumulative widths, pushed and popped by AddWidth and
 * RemoveWidth, sets how many spaces PadLine adds after a block marker. Call Reset before each
 * render. Property setters act only on a real change and then call RequestUpdate, and Assign
 * copies settings from another formatter inside BeginUpdate/EndUpdate.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;

internal class TextFormatter : UpdatableObject
{
	/// <summary>
	/// Changing this to a different reference through Context calls RequestUpdate.
	/// </summary>
	private ItemCollection context;

	/// <summary>
	/// True when nothing has been written since the last Reset or BeginBlock; BeginBlock checks it
	/// so two blocks in a row produce only one DefaultMarker.
	/// </summary>
	private bool fresh;

	/// <summary>
	/// Set while a line break is queued but not yet written; FlushPending consumes it before the
	/// next write.
	/// </summary>
	private bool appendSpace;

	/// <summary>
	/// Lowest level requested since the break was queued; it is passed to OnNewLine on flush.
	/// </summary>
	private int curLevel;

	private TransitionSettings border;

	private TransitionSettings header;

	private Group caseMode;

	private TransitionSettings prefix;

	private TransitionSettings suffix;

	private Tier wrapMode;

	private bool enabled;

	private bool bold;

	private bool italic;

	private Choice topMargin;

	private Choice bottomMargin;

	private Choice leftMargin;

	private Choice rightMargin;

	private bool collapsed;

	/// <summary>
	/// Raw LineWidth value; MaxWidth holds the limit derived from it for subclasses.
	/// </summary>
	private int maxColumn = 80;

	/// <summary>
	/// Text that BeginBlock writes at block boundaries; a subclass may replace it in its
	/// constructor.
	/// </summary>
	protected string DefaultMarker = StringTable.cup(17078);

	/// <summary>
	/// Cumulative indent widths, one slot per depth; the list grows ten slots at a time, and a pop
	/// zeroes a slot rather than removing it.
	/// </summary>
	private ArrayList widthStack = new ArrayList();

	/// <summary>
	/// Index of the top of widthStack; -1 means nothing is pushed, and then CurrentWidth returns 0.
	/// </summary>
	private int depth = -1;

	private Category justify = Category.Left;

	private StringBuilder stringBuilder = new StringBuilder();

	/// <summary>
	/// Starts at 80 to match the LineWidth default, and only SetLineWidth changes it.
	/// </summary>
	protected double MaxWidth = 80d;

	private bool trimmed = true;

	internal event NodeHandler Rendering;

	internal event NodeHandler Rendered;

	#region Properties

	public ItemCollection Context
	{
		get
		{
			return this.context;
		}
		set
		{
			SetContext(value);
		}
	}

	/// <summary>
	/// Holds everything appended since the last Reset or ClearBuffer.
	/// </summary>
	internal string Result
	{
		get { return this.stringBuilder.ToString(); }
	}

	[DefaultValue(80)]
	internal int LineWidth
	{
		get
		{
			return this.maxColumn;
		}
		set
		{
			SetLineWidth(value);
		}
	}

	[DefaultValue(Group.None)]
	internal Group CaseMode
	{
		get
		{
			return this.caseMode;
		}
		set
		{
			SetCaseMode(value);
		}
	}

	[DefaultValue(Category.Left)]
	internal Category Justify
	{
		get
		{
			return this.justify;
		}
		set
		{
			SetJustify(value);
		}
	}

	internal TransitionSettings Header
	{
		get
		{
			return this.header;
		}
		set
		{
			SetHeader(value);
		}
	}

	internal TransitionSettings Border
	{
		get
		{
			return this.border;
		}
		set
		{
			SetBorder(value);
		}
	}

	internal TransitionSettings Prefix
	{
		get
		{
			return this.prefix;
		}
		set
		{
			SetPrefix(value);
		}
	}

	internal TransitionSettings Suffix
	{
		get
		{
			return this.suffix;
		}
		set
		{
			SetSuffix(value);
		}
	}

	[DefaultValue(Tier.None)]
	internal Tier WrapMode
	{
		get
		{
			return this.wrapMode;
		}
		set
		{
			SetWrapMode(value);
		}
	}

	[DefaultValue(true)]
	internal bool Enabled
	{
		get
		{
			return this.enabled;
		}
		set
		{
			SetEnabled(value);
		}
	}

	[DefaultValue(true)]
	internal bool Trimmed
	{
		get
		{
			return this.trimmed;
		}
		set
		{
			SetTrimmed(value);
		}
	}

	[DefaultValue(false)]
	internal bool Collapsed
	{
		get
		{
			return this.collapsed;
		}
		set
		{
			SetCollapsed(value);
		}
	}

	[DefaultValue(Choice.None)]
	internal Choice TopMargin
	{
		get
		{
			return this.topMargin;
		}
		set
		{
			SetTopMargin(value);
		}
	}

	[DefaultValue(Choice.None)]
	internal Choice BottomMargin
	{
		get
		{
			return this.bottomMargin;
		}
		set
		{
			SetBottomMargin(value);
		}
	}

	[DefaultValue(Choice.None)]
	internal Choice LeftMargin
	{
		get
		{
			return this.leftMargin;
		}
		set
		{
			SetLeftMargin(value);
		}
	}

	[DefaultValue(Choice.None)]
	internal Choice RightMargin
	{
		get
		{
			return this.rightMargin;
		}
		set
		{
			SetRightMargin(value);
		}
	}

	/// <summary>Whether items are ordered by their captions rather than their names.</summary>
	[DefaultValue(false)]
	internal bool UseCaptions { get; set; }

	[DefaultValue(false)]
	internal bool Bold
	{
		get
		{
			return this.bold;
		}
		set
		{
			SetBold(value);
		}
	}

	[DefaultValue(false)]
	internal bool Italic
	{
		get
		{
			return this.italic;
		}
		set
		{
			SetItalic(value);
		}
	}

	#endregion

	/// <summary>
	/// Creates the four owned settings objects with this formatter as their parent; the border
	/// starts disabled with its Depth flags cleared, while the other three keep their own defaults.
	/// </summary>
	internal TextFormatter(UpdatableObject parent)
		: base(parent)
	{
		this.enabled = true;
		this.header = new TransitionSettings(this);
		this.border = new TransitionSettings(this);
		this.border.Enabled = false;
		this.border.Depth.Enabled = false;
		this.border.Depth.Bold = false;
		this.border.Depth.Underline = false;
		this.border.Depth.Italic = false;
		this.prefix = new TransitionSettings(this);
		this.suffix = new TransitionSettings(this);
	}

	/// <summary>
	/// Disposes the owned settings in reverse creation order, then the base.
	/// </summary>
	public override void Dispose()
	{
		this.suffix.Dispose();
		this.prefix.Dispose();
		this.border.Dispose();
		this.header.Dispose();
		base.Dispose();
	}

	private void SetLineWidth(int value)
	{
		if (this.maxColumn != value)
		{
			this.maxColumn = value;
			// Zero or a negative value means no limit: LineWidth 0 gives MaxWidth 2147483647,
			// while 72 gives 72.
			MaxWidth = ((this.maxColumn > 0) ? this.maxColumn : int.MaxValue);
			RequestUpdate();
		}
	}

	private void SetHeader(TransitionSettings value)
	{
		// Copies into the owned instance rather than storing value, so the field keeps the object
		// built with this formatter as its parent; the other three settings setters do the same.
		this.header.Assign(value);
	}

	private void SetBorder(TransitionSettings value)
	{
		this.border.Assign(value);
	}

	private void SetPrefix(TransitionSettings value)
	{
		this.prefix.Assign(value);
	}

	private void SetSuffix(TransitionSettings value)
	{
		this.suffix.Assign(value);
	}

	private void SetCaseMode(Group value)
	{
		if (this.caseMode != value)
		{
			this.caseMode = value;
			RequestUpdate();
		}
	}

	private void SetJustify(Category value)
	{
		if (this.justify != value)
		{
			this.justify = value;
			RequestUpdate();
		}
	}

	protected void AppendText(string text)
	{
		this.stringBuilder.Append(text);
	}

	protected void FlushPending()
	{
		if (this.appendSpace)
		{
			// Cleared before OnNewLine because the base OnNewLine goes through WriteLine, which
			// calls FlushPending again; clearing first ends that recursion after one break.
			this.appendSpace = false;
			OnNewLine(this.curLevel);
		}
	}

	protected double CurrentWidth()
	{
		if (this.depth == -1)
			return 0;
		else
			return (double)this.widthStack[this.depth];
	}

	/// <summary>
	/// Default measure is one unit per character; PadLine divides the current width by this
	/// measure.
	/// </summary>
	protected virtual double MeasureText(string text)
	{
		return text.Length;
	}

	protected void PadLine()
	{
		StringBuilder padding = new StringBuilder();
		// Turns the cumulative width into spaces by dividing it by the measured width of one table
		// string and rounding up; for example, a width of 10 and a measured unit of 4 give
		// ceil(2.5) = 3 spaces.
		double anchorColumn = CurrentWidth();
		// Nothing is appended when nothing is pushed or the width is zero.
		if (anchorColumn > 0)
		{
			double nextTabWidth = MeasureText(StringTable.cup(17075));
			int spaces = (int)Math.Ceiling(anchorColumn / nextTabWidth);
			padding.Length = spaces;
			for (int i = 0; i < spaces; i++)
				padding[i] = ' ';

			AppendText(padding.ToString());
		}
	}

	protected virtual void PushWidth(double value)
	{
		this.depth = this.depth + 1;
		// When the new depth has no slot yet, ten zero slots are appended at once.
		if (this.widthStack.Count < this.depth + 1)
		{
			for (int j = 0; j < 10; j++)
				this.widthStack.Add(0);
		}

		// Each slot stores the running total, not the increment: pushing 4 then 2 leaves slots 4
		// and 6, so CurrentWidth is 6, and one pop brings it back to 4.
		if (this.depth > 0)
			this.widthStack[this.depth] = (double)this.widthStack[this.depth - 1] + value;
		else
			this.widthStack[this.depth] = value;
	}

	protected virtual void PopWidth()
	{
		// The slot is zeroed, not removed, so the list keeps its length and the next push at this
		// depth overwrites it.
		this.widthStack[this.depth] = 0;
		this.depth--;
	}

	protected virtual void ClearBuffer()
	{
		this.stringBuilder.Length = 0;
	}

	protected virtual void OnBegin()
	{
	}

	/// <summary>
	/// The base break writes a table string through WriteLine and ignores level; a subclass can use
	/// level to choose a different break.
	/// </summary>
	protected virtual void OnNewLine(int level)
	{
		WriteLine(StringTable.cup(17075));
	}

	protected virtual void OnWriteDefault()
	{
		WriteLine(DefaultMarker);
	}

	protected virtual void OnIndent(int level)
	{
	}

	protected virtual void OnWriteCased(string text)
	{
		AppendText(text);
	}

	protected virtual void OnWriteHeading(string text)
	{
		AppendText(text);
	}

	protected virtual void OnWriteParagraph(string text)
	{
		AppendText(text);
	}

	protected virtual void OnWriteItem(string text)
	{
		AppendText(text);
	}

	protected virtual void OnWriteQuote(string text)
	{
		AppendText(text);
	}

	protected virtual void OnWriteCode(string text)
	{
		AppendText(text);
	}

	/// <summary>
	/// Prepares a new render. It empties the buffer and drops all pushed widths, and it sets
	/// curLevel to int.MaxValue so that any level given later is lower. The PadLine call adds
	/// nothing here because depth is now -1.
	/// </summary>
	internal void Reset()
	{
		ClearBuffer();
		this.depth = -1;
		PadLine();
		this.fresh = true;
		this.appendSpace = false;
		this.curLevel = int.MaxValue;
	}

	internal void Begin()
	{
		OnBegin();
	}

	/// <summary>
	/// Queues at most one break; if one is already queued, the smaller level wins. Calls with 3
	/// then 1 leave 1, and calls with 1 then 3 also leave 1.
	/// </summary>
	internal void SetPendingLevel(int level)
	{
		if (!this.appendSpace)
		{
			this.appendSpace = true;
			this.curLevel = level;
			return;
		}
		if (level < this.curLevel)
			this.curLevel = level;
	}

	internal void Start()
	{
		SetPendingLevel(3);
	}

	internal virtual void AddWidth(double value)
	{
		PushWidth(value);
	}

	internal virtual void RemoveWidth()
	{
		PopWidth();
	}

	/// <summary>
	/// Writes DefaultMarker and the current indent only when text has been written since the last
	/// Reset or block, then drops any queued break because the block boundary takes its place.
	/// </summary>
	internal virtual void BeginBlock()
	{
		if (!this.fresh)
		{
			OnWriteDefault();
			PadLine();
		}
		this.fresh = true;
		this.appendSpace = false;
	}

	/// <summary>
	/// With newBlock set, level is ignored and a block boundary starts; otherwise only a break at
	/// level is queued. Write passes level 1.
	/// </summary>
	internal void Emit(bool newBlock, int level)
	{
		if (newBlock)
		{
			BeginBlock();
			return;
		}
		SetPendingLevel(level);
	}

	internal void Write(bool newBlock)
	{
		Emit(newBlock, 1);
	}

	internal void SetIndent(int level)
	{
		OnIndent(level);
	}

	/// <summary>
	/// Flushes any queued break, then applies CaseMode with the invariant culture for Upper and
	/// Lower; any other mode passes the text through unchanged.
	/// </summary>
	internal void WriteCased(string text)
	{
		FlushPending();
		switch (this.caseMode)
		{
			case Group.Upper:
				OnWriteCased(text.ToUpperInvariant());
				break;
			case Group.Lower:
				OnWriteCased(text.ToLowerInvariant());
				break;
			default:
				OnWriteCased(text);
				break;
		}
		this.fresh = false;
	}

	/// <summary>
	/// Uses the same flush, hook and mark steps as WriteCased but with no case change, and routes
	/// to OnWriteParagraph.
	/// </summary>
	internal void WriteRaw(string text)
	{
		FlushPending();
		OnWriteParagraph(text);
		this.fresh = false;
	}

	/// <summary>
	/// Writes the text, then queues a break, so the next write starts on a new line at this level
	/// unless a lower level is asked for first.
	/// </summary>
	internal void WriteAtLevel(string text, int level)
	{
		WriteCased(text);
		SetPendingLevel(level);
	}

	internal void WriteLevelThree(string text)
	{
		WriteAtLevel(text, 3);
	}

	internal void WriteHeading(string text)
	{
		FlushPending();
		OnWriteHeading(text);
		this.fresh = false;
	}

	/// <summary>
	/// Routes to OnWriteItem; the base OnNewLine and OnWriteDefault also end here, so overriding
	/// OnWriteItem changes how breaks and markers are written too.
	/// </summary>
	internal void WriteLine(string text)
	{
		FlushPending();
		OnWriteItem(text);
		this.fresh = false;
	}

	/// <summary>
	/// Routes to OnWriteQuote, not to OnWriteItem.
	/// </summary>
	internal void WriteItem(string text)
	{
		FlushPending();
		OnWriteQuote(text);
		this.fresh = false;
	}

	internal void WriteCode(string text)
	{
		FlushPending();
		OnWriteCode(text);
		this.fresh = false;
	}

	internal void SetWrapMode(Tier value)
	{
		if (this.wrapMode != value)
		{
			this.wrapMode = value;
			RequestUpdate();
		}
	}

	private void SetContext(ItemCollection value)
	{
		if (this.context != value)
		{
			this.context = value;
			RequestUpdate();
		}
	}

	private void SetEnabled(bool value)
	{
		bool curValue = value;
		bool oldValue = this.enabled;
		if (curValue != oldValue)
		{
			this.enabled = value;
			RequestUpdate();
		}
	}

	internal override void Assign(object source)
	{
		TextFormatter formatter = source as TextFormatter;
		if (formatter != null)
		{
			BeginUpdate();
			try
			{
				// Each value goes through its setter, so every changed value calls RequestUpdate
				// inside the BeginUpdate/EndUpdate pair; Context, UseCaptions and the four margins
				// are not copied.
				LineWidth = ((TextFormatter)source).LineWidth;
				CaseMode = ((TextFormatter)source).CaseMode;
				Justify = ((TextFormatter)source).Justify;
				Header = ((TextFormatter)source).Header;
				Border = ((TextFormatter)source).Border;
				Prefix = ((TextFormatter)source).Prefix;
				Suffix = ((TextFormatter)source).Suffix;
				WrapMode = ((TextFormatter)source).WrapMode;
				Enabled = ((TextFormatter)source).Enabled;
				Bold = ((TextFormatter)source).Bold;
				Italic = ((TextFormatter)source).Italic;
				Trimmed = ((TextFormatter)source).Trimmed;
				Collapsed = ((TextFormatter)source).Collapsed;
			}
			finally
			{
				// The finally keeps BeginUpdate and EndUpdate paired if a setter throws.
				EndUpdate();
			}
			return;
		}
		// A source of any other type is handed to the base Assign.
		base.Assign(source);
	}

	private void SetTrimmed(bool value)
	{
		bool curValue = value;
		bool oldValue = this.Trimmed;
		if (curValue != oldValue)
		{
			this.trimmed = value;
			RequestUpdate();
		}
	}

	private void SetCollapsed(bool value)
	{
		bool curValue = value;
		bool oldValue = this.Collapsed;
		if (curValue != oldValue)
		{
			this.collapsed = value;
			RequestUpdate();
		}
	}

	private void SetTopMargin(Choice value)
	{
		if (this.topMargin != value)
		{
			this.topMargin = value;
			RequestUpdate();
		}
	}

	private void SetBottomMargin(Choice value)
	{
		if (this.bottomMargin != value)
		{
			this.bottomMargin = value;
			RequestUpdate();
		}
	}

	private void SetLeftMargin(Choice value)
	{
		if (this.leftMargin != value)
		{
			this.leftMargin = value;
			RequestUpdate();
		}
	}

	private void SetRightMargin(Choice value)
	{
		if (this.rightMargin != value)
		{
			this.rightMargin = value;
			RequestUpdate();
		}
	}

	private void SetBold(bool value)
	{
		bool curValue = value;
		bool oldValue = this.bold;
		if (curValue != oldValue)
		{
			this.bold = value;
			RequestUpdate();
		}
	}

	private void SetItalic(bool value)
	{
		bool curValue = value;
		bool oldValue = this.italic;
		if (curValue != oldValue)
		{
			this.italic = value;
			RequestUpdate();
		}
	}

	/// <summary>
	/// Raises Rendering only when a handler is attached; RaiseRendered does the same for Rendered.
	/// </summary>
	internal void RaiseRendering(ExtendableNode node)
	{
		if (Rendering != null)
			Rendering(this, node);
	}

	internal void RaiseRendered(ExtendableNode node)
	{
		if (Rendered != null)
			Rendered(this, node);
	}
}
