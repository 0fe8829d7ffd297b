/*
 * Implements the base node of a query syntax tree whose child nodes are found by reflection. Each
 * subclass's GetASTFields override adds the FieldInfo of its child-node fields to a buffer, which
 * is filled once in the constructor. The generic walks read that buffer: disposal, clone and
 * Assign, descendant visits, datasource and column collection, subquery proxying and datasource
 * replacement. Nodes are built through CreateNode, which emits a constructor delegate once per
 * type and caches it under a lock. ExtendableNode renders through an optional extender chosen by
 * the context's database source, and it subscribes to the context so it can pick the extender
 * again when the context is refreshed.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Reflection.Emit;

/// <summary>
/// Базовый класс для всех AST объектов
/// описывает их поведение
/// </summary>
internal class QueryNode : IDisposable
{
  /// <summary>
  /// Child-node fields of the runtime type, filled by the constructor. Dispose sets it to null, and
  /// IsInitialized uses that null as the disposed flag.
  /// </summary>
  FieldInfoBuffer cachedFields = new FieldInfoBuffer();
  MetadataCache context;
  /// <summary>
  /// Assign copies this value as it is; nothing here reads it.
  /// </summary>
  internal object Tag;

  protected FieldInfoBuffer ChildFields
  {
    get
    {
      return this.cachedFields;
    }
  }

  internal MetadataCache Context
  {
    get
    {
      return this.context;
    }
  }

  public QueryNode(MetadataCache sqlContext)
  {
    this.context = sqlContext;
    // This virtual call reaches the most-derived override before subclass constructor bodies run,
    // so an override should only add FieldInfo objects and not rely on instance state.
    // ExtendableNode's override calls base first, so base-class fields come before subclass
    // fields; Assign and CountChildFieldsOfType depend on that order.
    GetASTFields(this.cachedFields);
  }

  public virtual void Dispose()
  {
    // Children are disposed depth first through the same child-field list. A node shared by two
    // parents is disposed twice, and the second call does nothing.
    if (!IsInitialized())
      return;
    ArrayList list = new ArrayList();

    GetMyChildren(list);
    foreach (QueryNode expr in list)
      expr.Dispose();

    // After this, IsInitialized is false, so InitializeExtender also returns early on a disposed
    // node.
    cachedFields = null;
    context = null;
  }

  ~QueryNode()
  {
  }

  internal bool IsInitialized()
  {
    return (cachedFields != null);
  }

  protected virtual void GetASTFields(FieldInfoBuffer fields)
  {
  }

  /// <summary>
  /// The type needs a public constructor that takes only a MetadataCache, since GetConstructor
  /// looks for exactly that signature.
  /// </summary>
  public static QueryNode CreateNode(System.Type classType, MetadataCache sqlContext)
  {
    QueryNode result;

    // The lookup and the Add happen under one lock, so two threads cannot both build and add a
    // delegate for the same type.
    lock(SqlHelpers.TypeHandlerCache)
    {
      ContextFactory createInstanceDelegate;
      if (SqlHelpers.TypeHandlerCache.TryGetValue(classType, out createInstanceDelegate))
        return createInstanceDelegate(sqlContext);

      // The dynamic method is tied to the QueryNode module with visibility checks skipped, so the
      // emitted code can call constructors of internal node classes.
      DynamicMethod method = new DynamicMethod(StringTable.cup(23294),
        classType, new Type[] { typeof(MetadataCache) }, typeof(QueryNode).Module, true);

      ILGenerator gen = method.GetILGenerator ();
      gen.Emit(OpCodes.Nop);
      // The emitted body pushes the context argument, constructs classType with it and returns the
      // new object; Nop does nothing.
      gen.Emit(OpCodes.Ldarg_0);
      gen.Emit(OpCodes.Newobj, classType.GetConstructor(new Type[] { typeof(MetadataCache) }));
      gen.Emit(OpCodes.Ret);

      createInstanceDelegate = (ContextFactory)method.CreateDelegate(typeof(ContextFactory));
      SqlHelpers.TypeHandlerCache.Add(classType, createInstanceDelegate);

      result = createInstanceDelegate (sqlContext);
    }
    return result;
  }

  protected virtual QueryNode CloneInternal(MetadataCache sqlContext)
  {
    // GetType() gives the clone the runtime type and not QueryNode; Assign then fills its children
    // with deep copies.
    QueryNode result = CreateNode(GetType(), sqlContext);
    result.Assign(this);
    return result;
  }

  /// <summary>
  /// A null node writes nothing and skips Start; otherwise Start is called only after the node has
  /// rendered.
  /// </summary>
  protected void ApplyExtenderCore(ExtendableNode node, TextFormatter formatter, TransitionSettings settings, bool start)
  {
    if (node != null)
    {
      node.Render(formatter, settings);
      if (start)
        formatter.Start();
    }
  }

  protected void ApplyExtender(ExtendableNode node, TextFormatter formatter, TransitionSettings settings)
  {
    ApplyExtenderCore(node, formatter, settings, false);
  }

  /// <summary>
  /// Appends to the list without clearing it, and skips null fields. The cast expects every
  /// registered field to hold a QueryNode.
  /// </summary>
  internal virtual void GetMyChildren(ArrayList list)
  {
    for (int i = 0; i < ChildFields.Count; i++)
    {
      QueryNode subExpr = (QueryNode)ChildFields.Fields[i].GetValue(this);
      if (subExpr != null)
        list.Add(subExpr);
    }
  }

  internal virtual void SimplifyTree()
  {
  }

  /// <summary>
  /// Builds a fresh field buffer instead of reading ChildFields. Each QueryBase child is replaced
  /// by an instance of type built from (Context, parameter, this, old child), so type needs a
  /// constructor matching those four arguments.
  /// </summary>
  internal virtual void MoveSubQueryInProxy(object parameter, Type type)
  {
    FieldInfoBuffer fields = new FieldInfoBuffer();

    GetASTFields(fields);
    for (int i = 0; i < fields.Count; i++)
    {
      QueryNode subExpr = (QueryNode)fields.Fields[i].GetValue(this);
      if (subExpr is QueryBase)
        fields.Fields[i].SetValue(this, Activator.CreateInstance(type, new object[] { Context, parameter, this, subExpr }));
    }
  }

  /// <summary>
  /// Drops a whole direct child when sqlObject appears anywhere in its subtree. For example, a
  /// child three levels above the reference to sqlObject is disposed, and its field is set to null.
  /// </summary>
  protected virtual void RemoveReferencesToDatasourceInternal(ColumnContainer sqlObject)
  {
    for (int i = 0; i < ChildFields.Count; i++)
    {
      FieldInfo field = ChildFields.Fields[i];
      QueryNode expr = (QueryNode)field.GetValue(this);
      if (expr != null)
      {
        ArrayList objs = new ArrayList();
        expr.CollectReferencedDatasources(objs);
        if (objs.IndexOf(sqlObject) != -1)
        {
          expr.Dispose();
          ChildFields.Fields[i].SetValue(this, null);
        }
      }
    }
  }

  internal virtual void GetReferencedDatasources(ArrayList list)
  {
  }

  internal virtual void GetReferencedColumns(ArrayList list)
  {
  }

  /// <summary>
  /// Fields are paired by index. Field i is copied only when the source has index i and both fields
  /// are declared by the same class; otherwise the target field becomes null. Existing target
  /// children are disposed first. Source children are cloned with this node's context, not the
  /// source's.
  /// </summary>
  internal virtual void Assign(object source)
  {
    QueryNode node = source as QueryNode;
    if (node != null)
    {
      Tag = node.Tag;

      FieldInfoBuffer targetFields = ChildFields;
      FieldInfoBuffer sourceFields = node.ChildFields;

      for (int i = 0; i < targetFields.Count; i++)
      {
        object expr = targetFields.Fields[i].GetValue(this);
        if (expr != null)
          ((QueryNode)expr).Dispose();

        // Example: the target is of type B derived from A, and the source is an A. A's fields
        // match by index and are cloned, while B's extra fields past the source's count become
        // null.
        if (i < sourceFields.Count && sourceFields.Fields[i].DeclaringType == targetFields.Fields[i].DeclaringType)
        {
          object subExpr = sourceFields.Fields[i].GetValue(source);
          if (subExpr != null)
            targetFields.Fields[i].SetValue(this, ((QueryNode)subExpr).Clone(this.context));
          else
            targetFields.Fields[i].SetValue(this, null);
        }
        else
          targetFields.Fields[i].SetValue(this, null);
      }
    }
  }

  internal virtual object Clone(MetadataCache sqlContext)
  {
    return CloneInternal(sqlContext);
  }

  /// <summary>
  /// Does not visit this node. If the children are a and b and a has child a1, the order is a, b,
  /// a1.
  /// </summary>
  internal void ForEachChildThenDescendants(SenderCallback proc)
  {
    ArrayList expList = new ArrayList();
    try
    {
      GetMyChildren(expList);
      for (int i = 0; i < expList.Count; i++)
      {
        proc((QueryNode)expList[i]);
      }
      for (int i = 0; i < expList.Count; i++)
      {
        ((QueryNode)expList[i]).ForEachDescendant(proc);
      }
    }
    finally
    {
      expList.Clear();
    }
  }

  /// <summary>
  /// Depth-first pre-order, without this node. With the same tree the order is a, a1, b.
  /// </summary>
  internal void ForEachDescendant(SenderCallback proc)
  {
    ArrayList expList = new ArrayList();
    try
    {
      GetMyChildren(expList);
      for (int i = 0; i < expList.Count; i++)
      {
        proc((QueryNode)expList[i]);
        ((QueryNode)expList[i]).ForEachDescendant(proc);
      }
    }
    finally
    {
      expList.Clear();
    }
  }

  /// <summary>
  /// Appends to the caller's list in the same order as ForEachChildThenDescendants: a, b, a1.
  /// </summary>
  internal void CollectDescendants(ref ArrayList list)
  {
    ArrayList expList = new ArrayList();
    try
    {
      GetMyChildren(expList);
      for (int i = 0; i < expList.Count; i++)
      {
        list.Add(expList[i]);
      }
      for (int i = 0; i < expList.Count; i++)
      {
        ((QueryNode)expList[i]).CollectDescendants(ref list);
      }
    }
    finally
    {
      expList.Clear();
    }
  }

  /// <summary>
  /// Runs a new QueryResolver over this node with field-usage statistics turned off; the overload
  /// below lets the caller choose.
  /// </summary>
  internal virtual void PrepareAndFixupRecursive(ArrayList cteList, ArrayList fromSourcesList)
  {
    QueryResolver visitor = new QueryResolver(false);
    visitor.ResetAndProcessWithLists(this, cteList, fromSourcesList);
  }

  internal virtual void PrepareAndFixupRecursive(ArrayList cteList, ArrayList fromSourcesList, bool calcFieldUsageStats)
  {
    QueryResolver visitor = new QueryResolver(calcFieldUsageStats);
    visitor.ResetAndProcessWithLists(this, cteList, fromSourcesList);
  }

  /// <summary>
  /// Only direct children get SimplifyTree. Going deeper is up to the overrides, because the base
  /// SimplifyTree does nothing.
  /// </summary>
  internal void SimplifyDescendants()
  {
    ArrayList list = new ArrayList();
    try
    {
      GetMyChildren(list);
      for (int i = 0; i < list.Count; i++)
        ((QueryNode)list[i]).SimplifyTree();
    }
    finally
    {
      list.Clear();
    }
  }

  internal void ProxySubQueriesRecursive(object parameter, Type type)
  {
    ArrayList list = new ArrayList();

    // This node's own fields are wrapped first, so GetMyChildren below returns the new proxies and
    // the recursion enters them.
    MoveSubQueryInProxy(parameter, type);
    try
    {
      GetMyChildren(list);
      for (int i = 0; i < list.Count; i++)
      {
        ((QueryNode)list[i]).ProxySubQueriesRecursive(parameter, type);
      }
    }
    finally
    {
      list.Clear();
    }
  }

  /// <summary>
  /// Works bottom-up and has a side effect. Children prune their own subtrees first, then this node
  /// drops the direct children that still reference sqlObject. The result is true only if neither
  /// this node nor any remaining descendant references it. The children's return values are
  /// ignored.
  /// </summary>
  internal bool IsDatasourceUnreferenced(ColumnContainer sqlObject)
  {
    ArrayList children = new ArrayList();
    GetMyChildren(children);
    foreach (QueryNode node in children)
      node.IsDatasourceUnreferenced(sqlObject);

    RemoveReferencesToDatasourceInternal(sqlObject);

    ArrayList items = new ArrayList();
    CollectReferencedDatasources(items);
    return items.IndexOf(sqlObject) == -1;
  }

  /// <summary>
  /// Adds this node's own references and then each child's, in pre-order; duplicates are kept.
  /// </summary>
  internal void CollectReferencedDatasources(ArrayList list)
  {
    ArrayList expList = new ArrayList();
    GetReferencedDatasources(list);
    try
    {
      GetMyChildren(expList);
      for (int i = 0; i < expList.Count; i++)
      {
        ((QueryNode)expList[i]).CollectReferencedDatasources(list);
      }
    }
    finally
    {
      expList.Clear();
    }
  }

  internal void CollectReferencedColumns(ArrayList list)
  {
    ArrayList expList = new ArrayList();
    GetReferencedColumns(list);
    try
    {
      GetMyChildren(expList);
      foreach(QueryNode expr in expList)
        expr.CollectReferencedColumns(list);
    }
    finally
    {
      expList.Clear();
    }
  }

  protected virtual void RestoreColumnPrefix()
  {
  }

  /// <summary>
  /// The restore flag applies only to this node; every descendant is always restored.
  /// </summary>
  internal virtual void RestoreColumnPrefixRecursive(bool restore)
  {
    ArrayList expList = new ArrayList();
    if (restore)
      RestoreColumnPrefix();

    try
    {
      GetMyChildren(expList);
      foreach(QueryNode expr in expList)
        expr.RestoreColumnPrefixRecursive(true);
    }
    finally
    {
      expList.Clear();
    }
  }

  protected virtual bool ReplaceReferencesToDatasource(ColumnContainer sqlObjectFrom, ColumnContainer sqlObjectTo)
  {
    return false;
  }

  internal bool ReplaceDatasourceReferences(ColumnContainer sqlObjectFrom, ColumnContainer sqlObjectTo)
  {
    bool result = ReplaceReferencesToDatasource(sqlObjectFrom, sqlObjectTo);
    ArrayList list = new ArrayList();
    GetMyChildren(list);
    for (int i = 0; i < list.Count; i++)
    {
      // A child that is the source datasource itself is not searched. Every other child is visited
      // even after a replacement has been found.
      if (list[i] != (object)sqlObjectFrom)
        if (((QueryNode)list[i]).ReplaceDatasourceReferences(sqlObjectFrom, sqlObjectTo))
          result = true;
    }
    return result;
  }

  /// <summary>
  /// Counts non-null fields declared by ancestors of the runtime type and stops at the first field
  /// declared by that type or a subclass. For a C derived from B derived from A, with fields a1, b1
  /// and c1, it counts a1 and b1 when they are set and stops at c1.
  /// </summary>
  protected int CountChildFieldsOfType(Type baseClass)
  {
    int result = 0;
    Type objectType = this.GetType();
    for (int i = 0; i < ChildFields.Count; i++)
    {
      Type current = ChildFields.Fields[i].DeclaringType;
      if (current == objectType || current.IsSubclassOf(objectType))
        break;
      if (ChildFields.Fields[i].GetValue(this) != null)
        result++;
    }
    return result;
  }
}

/// <summary>
/// By default it hands both steps back to the target: the check goes to CanExtend and rendering
/// goes to ExecuteExtensionCore.
/// </summary>
internal class ExtenderBase : QueryNode
{
  public ExtenderBase(MetadataCache sqlContext) : base(sqlContext)
  {
  }

  internal virtual bool CanExtendTarget(ExtendableNode extendableObject, object parameter)
  {
    return extendableObject.CanExtend(extendableObject, parameter);
  }

  internal virtual void ExecuteOnTarget(ExtendableNode extendableObject, TextFormatter formatter, TransitionSettings settings)
  {
    extendableObject.ExecuteExtensionCore(formatter, settings);
  }
}

internal class ExtendableNode : ExtenderBase
{
  public ExtenderBase fExtender;

  public ExtenderBase Extender
  {
    get
    {
      return fExtender;
    }
    set
    {
      fExtender = value;
    }
  }

  /// <summary>
  /// The base constructor has already filled the child fields, so InitializeExtender passes its
  /// IsInitialized check. Only Release undoes the Subscribe call.
  /// </summary>
  public ExtendableNode(MetadataCache sqlContext) : base(sqlContext)
  {
    InitializeExtender();
    Context.Subscribe(this);
  }

  internal void Release()
  {
    Context.Unsubscribe(this);
    base.Dispose();
  }

  internal virtual void OnContextRefreshed(object eventHandlers)
  {
    InitializeExtender();
  }

  internal ExtendableNode CloneForContext(MetadataCache sqlContext)
  {
    return (ExtendableNode)base.Clone(sqlContext);
  }

  protected override void GetASTFields(FieldInfoBuffer fields)
  {
    base.GetASTFields(fields);
    fields.AddField(typeof(ExtendableNode).GetField(StringTable.cup(23246), SqlHelpers.ReflectionFlags));
  }

  /// <summary>
  /// Cases: a disposed node does nothing; no provider or no extender class clears the extender; no
  /// current extender creates one; the same type keeps it; a different type creates a new extender
  /// and Assigns the old one into it.
  /// </summary>
  protected void InitializeExtender()
  {
    if (!IsInitialized())
      return;

    SqlSyntaxProvider provider = Context.DatabaseSource;
    Type attrib = null;
    if (provider != null)
      attrib = Context.DatabaseSource.FindExtenderClass(GetType(), true);

    if (attrib == null)
    {
      fExtender = null;
      return;
    }
    if (Extender == null)
    {
      fExtender = (ExtenderBase)QueryNode.CreateNode(attrib, Context);
      return;
    }
    if (Extender.GetType() == attrib)
      return;

    ExtenderBase oldExtender = fExtender;
    fExtender = (ExtenderBase)QueryNode.CreateNode(attrib, Context);
    // The old and new extenders differ in type, so only fields declared by shared base classes at
    // matching indexes are copied.
    fExtender.Assign(oldExtender);
  }

  internal virtual bool CanExtend(ExtendableNode node, object parameter)
  {
    return false;
  }

  /// <summary>
  /// RaiseRendered fires even when rendering throws. When an extender is present, it replaces the
  /// direct call to ExecuteExtensionCore.
  /// </summary>
  internal virtual void Render(TextFormatter formatter, TransitionSettings settings)
  {
    formatter.RaiseRendering(this);
    try
    {
      if (fExtender != null)
        fExtender.ExecuteOnTarget(this, formatter, settings);
      else
        ExecuteExtensionCore(formatter, settings);
    }
    finally
    {
      formatter.RaiseRendered(this);
    }
  }

  internal virtual void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
  {
  }

  /// <summary>
  /// The formatter is Reset before rendering and Begin runs even on failure. The node is rendered
  /// with the formatter's Header as settings before Result is read.
  /// </summary>
  internal string RenderResult(TextFormatter formatter)
  {
    formatter.Reset();
    try
    {
      Render(formatter, formatter.Header);
    }
    finally
    {
      formatter.Begin();
    }
    return formatter.Result;
  }

  internal void ExtendObject(object parameter)
  {
    // Works on a clone, so a check that fails leaves this node unchanged. When the check passes,
    // the changes on the clone are copied back with Assign, which copies its children, so the
    // clone is released either way.
    ExtendableNode iNode = CloneForContext(Context);
    try
    {
      // The extender's check takes priority. Without an extender, the base CanExtend returns
      // false, so nothing is assigned unless a subclass overrides it.
      if (Extender != null)
      {
        if (Extender.CanExtendTarget(iNode, parameter))
          Assign(iNode);
      }
      else if (CanExtend(iNode, parameter))
        Assign(iNode);
    }
    finally
    {
      iNode.Release();
    }
  }
}
