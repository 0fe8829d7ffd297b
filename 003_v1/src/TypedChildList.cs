/*
 * Keeps child nodes that it creates itself by reflection, as ChildType instances built with this
 * node's Context. Changing ChildType rebuilds the existing items as the new type. Assign from
 * another list creates fresh children and assigns each one from the matching source item instead
 * of cloning. ChildType must name a type with a constructor accepting Context before AddNewChild
 * or InsertNewChild run.
 */
using System;

internal class TypedChildList : ExtendableNode {
	private Type childType;

	internal System.Collections.Generic.List<ExtendableNode> Items = new System.Collections.Generic.List<ExtendableNode>();

	internal Type ChildType {
		get {
			return childType;
		}
		set {
			SetChildType(value);
		}
	}

	internal int Count {
		get {
			return GetCount();
		}
		set {
			SetCount(value);
		}
	}

	public ExtendableNode this[int index] {
		get {
			return Items[index];
		}
	}

	public TypedChildList(MetadataCache cache) : base(cache) {
	}

	internal void ReleaseChildren() {
		Release();
		Items.Clear();
		Items = null;
	}

	public TypedChildList(MetadataCache cache, Type type) : base(cache) {
		ChildType = type;
	}

	private int GetCount() {
		return Items.Count;
	}

	private void SetCount(int count) {
		SqlHelpers.ResizeList(Items, count, true);
	}

	/// <summary>
	/// The same reference returns early. Otherwise each item is rebuilt as the new type and gets
	/// the old item's state through Assign, so two A items become two new B instances in the same
	/// slots.
	/// </summary>
	private void SetChildType(Type type) {
		if ((object)childType == (object)type)
		{
			return;
		}
		childType = type;
		for (int i = 0; i < Count; i++)
		{
			ExtendableNode node = (ExtendableNode)Activator.CreateInstance(childType, Context);
			node.Assign(Items[i]);
			Items[i] = node;
		}
	}

	internal override void Assign(object source) {
		base.Assign(source);
		TypedChildList other = source as TypedChildList;
		if (other != null)
		{
			ClearChildren();
			int num = 0;
			while (num < other.Count) {
				AddNewChild().Assign(other[num]);
				num++;
			}
		}
	}

	internal override void GetMyChildren(System.Collections.ArrayList list) {
		base.GetMyChildren(list);
		int num = CountChildFieldsOfType(typeof(TypedChildList));
		for (int i = Count - 1; i >= 0; i--)
		{
			list.Insert(num, this[i]);
		}
	}

	internal override void MoveSubQueryInProxy(object parameter, Type cls) {
		base.MoveSubQueryInProxy(parameter, cls);
		// Only lists whose ChildType is QueryBase or derives from it are rewrapped. Null items are
		// skipped, and each other item is replaced in place by cls(Context, parameter, this,
		// item).
		if ((object)childType != (object)typeof(QueryBase) && !childType.IsSubclassOf(typeof(QueryBase)))
		{
			return;
		}
		for (int i = 0; i < Count; i = i + 1) {
			QueryNode node = Items[i];
			if (node == null)
			{
				continue;
			}
			Items.RemoveAt(i);
			Items.Insert(i, (ExtendableNode)Activator.CreateInstance(cls, Context, parameter, this, node));
		}
	}

	public ExtendableNode AddNewChild() {
		ExtendableNode node = (ExtendableNode)Activator.CreateInstance(childType, Context);
		Items.Add(node);
		return node;
	}

	/// <summary>
	/// Releases the item, where NodeList.RemoveChildAt disposes it.
	/// </summary>
	internal void RemoveChildAt(int index) {
		this[index]?.Release();
		Items.RemoveAt(index);
	}

	internal void ClearChildren() {
		for (int i = 0; i < Count; i++)
		{
			this[i]?.Release();
		}
		Items.Clear();
	}

	public ExtendableNode InsertNewChild(int index) {
		ExtendableNode node = (ExtendableNode)Activator.CreateInstance(childType, Context);
		Items.Insert(index, node);
		return node;
	}

	internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings) {
		base.ExecuteExtensionCore(formatter, settings);
	}
}
