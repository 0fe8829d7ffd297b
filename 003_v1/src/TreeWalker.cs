/*
 * Walks a QueryNode tree depth-first. Walk starts at the root with a null parent, and
 * ProcessNode's result for each node becomes the parent state for its children and is passed to
 * AfterVisit. Children come from GetChildren, which by default uses GetMyChildren. AfterVisit runs
 * in a finally block, so it runs even when a child visit throws.
 */
using System.Collections;

internal abstract class TreeWalker {
	private void Visit(QueryNode node, QueryNode parent, object parentState) {
		object obj = ProcessNode(node, parent, parentState);
		try {
		ArrayList arrayList = GetChildren(node, obj, parent, parentState);
		for (int j = 0; j < arrayList.Count; j = j + 1) {
				QueryNode child = (QueryNode)arrayList[j];
				Visit(child, node, obj);
			}
			return;
		}
		finally {
			AfterVisit(node, obj, parent, parentState);
		}
	}

	protected abstract object ProcessNode(QueryNode node, QueryNode parent, object parentState);

	protected virtual void AfterVisit(QueryNode node, object state, QueryNode parent, object parentState) {
	}

	protected virtual ArrayList GetChildren(QueryNode node, object state, QueryNode parent, object parentState) {
		ArrayList arrayList = new ArrayList();
		node.GetMyChildren(arrayList);
		return arrayList;
	}

	protected void Walk(QueryNode root, object state) {
		Visit(root, null, state);
	}
}
