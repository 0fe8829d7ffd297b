/// <summary>
/// Holds an ordered list of ExtendableNode children, renders them in that order, and offers helpers
/// that append or insert typed leaf nodes. The "When" helpers can put a NumberNode before the node;
/// a NumberNode renders as a SetPendingLevel call on the formatter. Fluent variants return the list
/// for chaining. Assign copies another list by cloning each child into this list's Context.
/// GetMyChildren exposes the items to tree walkers at the index returned by CountChildFieldsOfType.
/// Subclasses narrow the item type through typed indexers and ElementType.
/// </summary>
internal class NodeList : ExtendableNode {
	/// <summary>
	/// Subclass constructors set this to the item type they expect.
	/// </summary>
	protected System.Type ElementType;

	/// <summary>
	/// Backing store for every child, in render order; ReleaseItems sets it to null, after which
	/// any member touching it throws NullReferenceException.
	/// </summary>
	internal System.Collections.Generic.List<ExtendableNode> Items = new System.Collections.Generic.List<ExtendableNode>();

	/// <summary>
	/// Setting Count hands the resize to SqlHelpers.ResizeList on Items.
	/// </summary>
	internal int Count {
		get {
			return GetCount();
		}
		set {
			SetCount(value);
		}
	}

	/// <summary>
	/// NamedNodeList and TypedNodeList hide this with typed indexers that cast the same Items
	/// entry.
	/// </summary>
	public ExtendableNode this[int index] {
		get {
			return Items[index];
		}
		set {
			Items[index] = value;
		}
	}

	public NodeList(MetadataCache cache) : base(cache) {
	}

	internal void ReleaseItems() {
		// Release runs while Items still holds the children; Clear then drops them without the
		// per-item Release that ClearChildren performs.
		Release();
		Items.Clear();
		Items = null;
	}

	private int GetCount() {
		return Items.Count;
	}

	private void SetCount(int count) {
		SqlHelpers.ResizeList(Items, count, true);
	}

	/// <summary>
	/// Replaces the children with copies: existing items are released and removed, then each source
	/// item is cloned for this list's Context and appended. A source holding A and B leaves clones
	/// of A and B here; a source that is not a NodeList gets only the base copy.
	/// </summary>
	internal override void Assign(object source) {
		base.Assign(source);
		NodeList other = source as NodeList;
		if (other != null)
		{
			ClearChildren();
			int num = 0;
			while (num < other.Count) {
				AddChild(other[num].CloneForContext(this.Context));
				num++;
			}
		}
	}

	/// <summary>
	/// Items go in at index num, walking from the last item back so they keep their order: with num
	/// 1 and items A, B, B is inserted at 1, then A at 1, giving [x, A, B].
	/// </summary>
	internal override void GetMyChildren(System.Collections.ArrayList list) {
		base.GetMyChildren(list);
		int num = CountChildFieldsOfType(typeof(NodeList));
		for (int i = Count - 1; i >= 0; i--)
		{
			list.Insert(num, this[i]);
		}
	}

	/// <summary>
	/// After the base pass, each QueryBase item is detached and replaced at the same index by a new
	/// cls instance built from (Context, parameter, this, item). Count does not change, so i stays
	/// aligned. cls needs a constructor taking those four arguments, or Activator throws.
	/// </summary>
	internal override void MoveSubQueryInProxy(object parameter, System.Type cls) {
		base.MoveSubQueryInProxy(parameter, cls);
		for (int i = 0; i < Count; i++)
		{
			ExtendableNode child = this.Items[i];
			QueryNode node = child;
			if (!(node is QueryBase))
			{
				continue;
			}
			DetachChildAt(i);
			InsertChild(i, (ExtendableNode)System.Activator.CreateInstance(cls, Context, parameter, this, node));
		}
	}

	/// <summary>
	/// Returns the new item's index, which is Count - 1 after the append.
	/// </summary>
	internal int AddChild(ExtendableNode node) {
		Items.Add(node);
		return Items.Count - 1;
	}

	/// <summary>
	/// Removes the first occurrence and returns its former index, or -1 if absent. The node is
	/// released in both cases, and a null node throws at Release.
	/// </summary>
	internal int RemoveChild(ExtendableNode node) {
		int num = Items.IndexOf(node);
		if (num != -1)
		{
			Items.RemoveAt(num);
		}
		node.Release();
		return num;
	}

	/// <summary>
	/// Disposes a non-null item rather than releasing it, then removes the slot; a null slot is
	/// simply removed.
	/// </summary>
	internal void RemoveChildAt(int index) {
		this[index]?.Dispose();
		Items.RemoveAt(index);
	}

	/// <summary>
	/// Removes the first occurrence without releasing it, so the caller owns the returned node. An
	/// absent node is returned unchanged.
	/// </summary>
	public ExtendableNode DetachChild(ExtendableNode node) {
		Items.Remove(node);
		return node;
	}

	/// <summary>
	/// Same as DetachChild but by position; an out-of-range index throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public ExtendableNode DetachChildAt(int index) {
		ExtendableNode result = Items[index];
		Items.RemoveAt(index);
		return result;
	}

	/// <summary>
	/// Releases every item before clearing, so no slot may be null here.
	/// </summary>
	internal void ClearChildren() {
		for (int i = 0; i < Count; i++)
		{
			this[i].Release();
		}
		Items.Clear();
	}

	internal void InsertChild(int index, ExtendableNode node) {
		Items.Insert(index, node);
	}

	internal int IndexOfChild(ExtendableNode node) {
		return Items.IndexOf(node);
	}

	/// <summary>
	/// Renders each item in list order with nothing between them.
	/// </summary>
	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
		for (int j = 0; j < Count; j = j + 1) {
			Items[j].Render(formatter, settings);
		}
	}

	/// <summary>
	/// Writes a separator only between items, never after the last one. options.Wrapped begins a
	/// block before the separator node; options.Visible begins one after it, or else defers a break.
	/// </summary>
	internal void AcceptEach(TextFormatter formatter, TransitionSettings settings, ViewOptions options, ExtendableNode separator) {
		// For three items the order is item0, separator steps, item1, separator steps, item2; an
		// empty list writes nothing.
		for (int j = 0; j < Count; j++) {
			Items[j].Render(formatter, settings);
			if (j < Count - 1) {
				if (options.Wrapped) {
					formatter.BeginBlock();
				}
				if (separator != null) {
					separator.Render(formatter, settings);
				}
				formatter.Write(options.Visible);
			}
		}
	}

	/// <summary>
	/// Works like AcceptEach without the block and Write steps; with a null separator it matches
	/// ExecuteExtensionCore.
	/// </summary>
	internal void AcceptWithSeparator(TextFormatter formatter, TransitionSettings settings, ExtendableNode separator) {
		for (int j = 0; j < Count; j = j + 1) {
			Items[j].Render(formatter, settings);
			if (separator != null) {
				if (j < Count - 1) {
					separator.Render(formatter, settings);
				}
			}
		}
	}

	/// <summary>
	/// The NumberNode renders as formatter.SetPendingLevel(number).
	/// </summary>
	internal void AddNumber(int number) {
		AddChild(new NumberNode(this.Context, number));
	}

	/// <summary>
	/// AddTwo, AddNumberDirect and AddTwoDirect all end in AddNumber; the Two forms use level 2.
	/// </summary>
	internal void AddTwo() {
		AddChild(new NumberNode(this.Context, 2));
	}

	internal void AddNumberDirect(int number) {
		AddNumber(number);
	}

	internal void AddTwoDirect() {
		AddNumber(2);
	}

	/// <summary>
	/// The number goes in before the node, so its SetPendingLevel call runs ahead of the node's
	/// rendering; with withNumber false, number is ignored.
	/// </summary>
	internal void AddNodeWhen(ExtendableNode node, bool withNumber, int number) {
		if (withNumber)
		{
			AddNumber(number);
		}
		AddChild(node);
	}

	/// <summary>
	/// Each Flag variant passes 2 as the level; each Now or Direct variant passes false, so its 2
	/// is never used.
	/// </summary>
	internal void AddNodeWhenFlag(ExtendableNode node, bool withNumber) {
		AddNodeWhen(node, withNumber, 2);
	}

	internal void AddNodeNow(ExtendableNode node) {
		AddNodeWhen(node, false, 2);
	}

	/// <summary>
	/// The Text, Name, Literal, Keyword, Ref and Bool helpers differ only in the node they append:
	/// RawTextNode here, then QuotedTextNode, QuotableIdentifier, ColumnNode, TermNode and
	/// OperatorNode.
	/// </summary>
	internal void AddTextWhen(string text, bool withNumber, int number) {
		if (withNumber)
		{
			AddNumber(number);
		}
		AddChild(new RawTextNode(this.Context, text));
	}

	internal void AddTextWhenFlag(string text, bool withNumber) {
		AddTextWhen(text, withNumber, 2);
	}

	internal void AddTextNow(string text) {
		AddTextWhen(text, false, 2);
	}

	/// <summary>
	/// Conditional forwards unchanged to When.
	/// </summary>
	internal void AddTextConditional(string text, bool withNumber, int number) {
		AddTextWhen(text, withNumber, number);
	}

	internal void AddTextConditionalFlag(string text, bool withNumber) {
		AddTextWhen(text, withNumber, 2);
	}

	internal void AddTextDirect(string text) {
		AddTextWhen(text, false, 2);
	}

	/// <summary>
	/// QuotedTextNode writes its text through formatter.WriteRaw.
	/// </summary>
	internal void AddNameWhen(string text, bool withNumber, int number) {
		if (withNumber)
		{
			AddNumber(number);
		}
		AddChild(new QuotedTextNode(this.Context, text));
	}

	internal void AddNameWhenFlag(string text, bool withNumber) {
		AddNameWhen(text, withNumber, 2);
	}

	internal void AddNameNow(string text) {
		AddNameWhen(text, false, 2);
	}

	internal void AddNameConditional(string text, bool withNumber, int number) {
		AddNameWhen(text, withNumber, number);
	}

	internal void AddNameConditionalFlag(string text, bool withNumber) {
		AddNameWhen(text, withNumber, 2);
	}

	internal void AddNameDirect(string text) {
		AddNameWhen(text, false, 2);
	}

	internal void AddLiteralWhen(string text, bool withNumber, int number) {
		if (withNumber)
		{
			AddNumber(number);
		}
		AddChild(new QuotableIdentifier(this.Context, text));
	}

	internal void AddLiteralWhenFlag(string text, bool withNumber) {
		AddLiteralWhen(text, withNumber, 2);
	}

	internal void AddLiteralNow(string text) {
		AddLiteralWhen(text, false, 2);
	}

	internal void AddLiteralConditional(string text, bool withNumber, int number) {
		AddLiteralWhen(text, withNumber, number);
	}

	internal void AddLiteralConditionalFlag(string text, bool withNumber) {
		AddLiteralWhen(text, withNumber, 2);
	}

	internal void AddLiteralDirect(string text) {
		AddLiteralWhen(text, false, 2);
	}

	internal void AddKeywordWhen(string text, bool withNumber, int number) {
		if (withNumber)
		{
			AddNumber(number);
		}
		AddChild(new ColumnNode(this.Context, text));
	}

	internal void AddKeywordWhenFlag(string text, bool withNumber) {
		AddKeywordWhen(text, withNumber, 2);
	}

	internal void AddKeywordNow(string text) {
		AddKeywordWhen(text, false, 2);
	}

	internal void AddKeywordConditional(string text, bool withNumber, int number) {
		AddKeywordWhen(text, withNumber, number);
	}

	internal void AddKeywordConditionalFlag(string text, bool withNumber) {
		AddKeywordWhen(text, withNumber, 2);
	}

	internal void AddKeywordDirect(string text) {
		AddKeywordWhen(text, false, 2);
	}

	internal void AddRefWhen(string text, bool withNumber, int number) {
		if (withNumber)
		{
			AddNumber(number);
		}
		AddChild(new TermNode(this.Context, text));
	}

	internal void AddRefWhenFlag(string text, bool withNumber) {
		AddRefWhen(text, withNumber, 2);
	}

	internal void AddRefNow(string text) {
		AddRefWhen(text, false, 2);
	}

	internal void AddRefConditional(string text, bool withNumber, int number) {
		AddRefWhen(text, withNumber, number);
	}

	internal void AddRefConditionalFlag(string text, bool withNumber) {
		AddRefWhen(text, withNumber, 2);
	}

	internal void AddRefDirect(string text) {
		AddRefWhen(text, false, 2);
	}

	internal void AddBoolWhen(string text, bool withNumber, int number) {
		if (withNumber)
		{
			AddNumber(number);
		}
		AddChild(new OperatorNode(this.Context, text));
	}

	internal void AddBoolWhenFlag(string text, bool withNumber) {
		AddBoolWhen(text, withNumber, 2);
	}

	internal void AddBoolNow(string text) {
		AddBoolWhen(text, false, 2);
	}

	internal void AddBoolConditional(string text, bool withNumber, int number) {
		AddBoolWhen(text, withNumber, number);
	}

	internal void AddBoolConditionalFlag(string text, bool withNumber) {
		AddBoolWhen(text, withNumber, 2);
	}

	internal void AddBoolDirect(string text) {
		AddBoolWhen(text, false, 2);
	}

	/// <summary>
	/// Inserts at index, shifting the item there and every later one up by one.
	/// </summary>
	internal void InsertNumber(int index, int number) {
		InsertChild(index, new NumberNode(this.Context, number));
	}

	/// <summary>
	/// A NopNode renders as formatter.BeginBlock.
	/// </summary>
	internal void InsertNop(int index) {
		InsertChild(index, new NopNode(this.Context));
	}

	/// <summary>
	/// The node is inserted first and the number after it at the same index. With index 2 the node
	/// lands at 2, then the number takes 2 and the node moves to 3, so the number still comes
	/// before it.
	/// </summary>
	internal void InsertNodeWhen(int index, ExtendableNode node, bool withNumber, int number) {
		InsertChild(index, node);
		if (withNumber)
		{
			InsertNumber(index, number);
		}
	}

	internal void InsertNodeWhenFlag(int index, ExtendableNode node, bool withNumber) {
		InsertNodeWhen(index, node, withNumber, 2);
	}

	internal void InsertNode(int index, ExtendableNode node) {
		InsertNodeWhen(index, node, false, 2);
	}

	internal void InsertTextWhen(int index, string text, bool withNumber, int number) {
		InsertChild(index, new RawTextNode(this.Context, text));
		if (withNumber)
		{
			InsertNumber(index, number);
		}
	}

	internal void InsertTextWhenFlag(int index, string text, bool withNumber) {
		InsertTextWhen(index, text, withNumber, 2);
	}

	internal void InsertText(int index, string text) {
		InsertTextWhen(index, text, false, 2);
	}

	/// <summary>
	/// Unlike AddNameWhen, which appends a QuotedTextNode, this inserts a QuotableIdentifier, the
	/// type the Add family uses for Literal.
	/// </summary>
	internal void InsertNameWhen(int index, string text, bool withNumber, int number) {
		InsertChild(index, new QuotableIdentifier(this.Context, text));
		if (withNumber)
		{
			InsertNumber(index, number);
		}
	}

	internal void InsertNameWhenFlag(int index, string text, bool withNumber) {
		InsertNameWhen(index, text, withNumber, 2);
	}

	internal void InsertName(int index, string text) {
		InsertNameWhen(index, text, false, 2);
	}

	/// <summary>
	/// Keyword inserts a ColumnNode, Ref a TermNode and Bool an OperatorNode, matching the Add
	/// family.
	/// </summary>
	internal void InsertKeywordWhen(int index, string text, bool withNumber, int number) {
		InsertChild(index, new ColumnNode(this.Context, text));
		if (withNumber)
		{
			InsertNumber(index, number);
		}
	}

	internal void InsertKeywordWhenFlag(int index, string text, bool withNumber) {
		InsertKeywordWhen(index, text, withNumber, 2);
	}

	internal void InsertKeyword(int index, string text) {
		InsertKeywordWhen(index, text, false, 2);
	}

	internal void InsertRefWhen(int index, string text, bool withNumber, int number) {
		InsertChild(index, new TermNode(this.Context, text));
		if (withNumber)
		{
			InsertNumber(index, number);
		}
	}

	internal void InsertRefWhenFlag(int index, string text, bool withNumber) {
		InsertRefWhen(index, text, withNumber, 2);
	}

	internal void InsertRef(int index, string text) {
		InsertRefWhen(index, text, false, 2);
	}

	internal void InsertBoolWhen(int index, string text, bool withNumber, int number) {
		InsertChild(index, new OperatorNode(this.Context, text));
		if (withNumber)
		{
			InsertNumber(index, number);
		}
	}

	internal void InsertBoolWhenFlag(int index, string text, bool withNumber) {
		InsertBoolWhen(index, text, withNumber, 2);
	}

	internal void InsertBool(int index, string text) {
		InsertBoolWhen(index, text, false, 2);
	}

	internal void AddNop() {
		AddChild(new NopNode(this.Context));
	}

	internal void AddNopDirect() {
		AddNop();
	}

	/// <summary>
	/// Fluent forms return this so calls chain, as in
	/// list.Symbol(s).AddRefFluent(name).AddNopFluent().
	/// </summary>
	public NodeList AddNumberFluent(int number) {
		AddNumber(number);
		return this;
	}

	public NodeList AddTwoFluent() {
		return AddNumberFluent(2);
	}

	public NodeList AddNopFluent() {
		AddNop();
		return this;
	}

	public NodeList AddNodeFluent(ExtendableNode node) {
		AddNodeNow(node);
		return this;
	}

	public NodeList AddTextFluent(string text) {
		AddTextNow(text);
		return this;
	}

	public NodeList AddNameFluent(string text) {
		AddNameNow(text);
		return this;
	}

	public NodeList AddLiteralFluent(string text) {
		AddLiteralNow(text);
		return this;
	}

	/// <summary>
	/// Symbol appends a ColumnNode, like AddKeywordNow.
	/// </summary>
	public NodeList Symbol(string symbol) {
		AddKeywordNow(symbol);
		return this;
	}

	public NodeList AddRefFluent(string text) {
		AddRefNow(text);
		return this;
	}

	public NodeList AddBoolFluent(string text) {
		AddBoolNow(text);
		return this;
	}
}
