/*
 * Static helpers for a query builder. They rewrite expression trees, compare and build identifier
 * paths, and map types between CLR types, DbType values, provider type codes and ordinals. They
 * also apply set operations to lists, read and write XML values, quote SQL text, and move through
 * a TreeView selection; the file also holds an input dialog and a bordered panel. Expression
 * rewriting starts at OptimizeExpression or SimplifyChain. These call CollapseNestedUnary,
 * InvertSequence and FlattenSequence, which recurses back into OptimizeExpression for every child,
 * and then the Collapse* passes. All state is static fields, set up by their initializers in
 * textual order; several pool fields are aliases of one shared instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

static internal class SqlHelpers {
 internal static char LikeSingleWildcard = '%';
 internal static char LikeMultiWildcard = '_';
 internal static string ParameterPrefix = StringTable.Get(24479);
 internal static string NullLiteral = StringTable.Get(24549);
 internal static string TrueLiteral = StringTable.Get(24514);
 internal static string FalseLiteral = StringTable.Get(24363);
 internal static string DefaultSeparator = StringTable.Get(24336);
 internal static Dictionary<Type, ContextFactory> TypeHandlerCache = new Dictionary<Type, ContextFactory>();
 internal static Dictionary<Type, ParentFactory> TypeMappingCache = new Dictionary<Type, ParentFactory>();
 internal static LocalizationManager TextResources = new LocalizationManager();
 internal static string MissingProviderText = StringTable.Get(21410);
 internal static string JoinFormatText1 = StringTable.Get(22527);
 internal static string JoinFormatText2 = StringTable.Get(22465);
 internal static string JoinTargetText1 = StringTable.Get(22350);
 internal static string JoinTargetText2 = StringTable.Get(22355);
 internal static Options DefaultKind = (Options)0xf;
 internal static PlainTextFormatter EmptyParameters = new PlainTextFormatter(null);
 /// <summary>
 /// Reflection lookups made with these flags see public and non-public instance members, but no
 /// static ones.
 /// </summary>
 internal static BindingFlags ReflectionFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
 internal static int MaxNameLength = 0x10;
 internal static int DefaultPrecision = 7;
 internal static int DefaultScale = 12;
 internal static int MaxTextLength = 0x400;
 internal static int MaxRowCount = 0x31a;
 internal static System.Drawing.Image EmptyImage;
 internal static System.Drawing.Image ErrorImage;
 internal static TypeRegistry DefaultOptions = new TypeRegistry();
 /// <summary>
 /// Index 0 of this array and JoinTargets is an empty string. Indices 1 and 2 come from
 /// TextResources by key, with the matching *Text field passed as the second argument. Both arrays
 /// must stay below TextResources and those text fields, because static initializers run in textual
 /// order.
 /// </summary>
 internal static string[] JoinFormats = new string[] { "", TextResources.GetText(StringTable.Get(18733), JoinFormatText1), TextResources.GetText(StringTable.Get(18744), JoinFormatText2) };
 internal static string[] JoinTargets = new string[] { "", TextResources.GetText(StringTable.Get(18710), JoinTargetText1), TextResources.GetText(StringTable.Get(18796), JoinTargetText2) };
 // The XML names and default texts below are not in the files: each holds its own name as a
 // placeholder, as StringTable's stand-in does for the hidden strings.
 internal static string CaptionTag = "CaptionTag";
 internal static string DataTypeTag = "DataTypeTag";
 internal static string DefaultValueTag = "DefaultValueTag";
 internal static string ExpressionTag = "ExpressionTag";
 internal static string FormatAttribute = "FormatAttribute";
 internal static string FormatByName = "FormatByName";
 internal static string FormatByOrdinal = "FormatByOrdinal";
 internal static string FormatByProviderType = "FormatByProviderType";
 internal static string LabelTag = "LabelTag";
 internal static string NamePartTag = "NamePartTag";
 internal static string NameTag = "NameTag";
 internal static string NativeTypeTag = "NativeTypeTag";
 internal static string NullableTag = "NullableTag";
 internal static string OutputTag = "OutputTag";
 internal static string ParameterTag = "ParameterTag";
 internal static string PrecisionTag = "PrecisionTag";
 internal static string ScaleTag = "ScaleTag";
 internal static string SizeTag = "SizeTag";
 internal static string UniqueTag = "UniqueTag";
 internal static string XmlDataTypeTag = "XmlDataTypeTag";
 internal static string XmlDefaultValueTag = "XmlDefaultValueTag";
 internal static string XmlDirectionTag = "XmlDirectionTag";
 internal static string XmlIdentifierTag = "XmlIdentifierTag";
 internal static string XmlInputsTag = "XmlInputsTag";
 internal static string XmlMaxValueTag = "XmlMaxValueTag";
 internal static string XmlMinValueTag = "XmlMinValueTag";
 internal static string XmlModeTag = "XmlModeTag";
 internal static string XmlNameTag = "XmlNameTag";
 internal static string XmlOutputModeTag = "XmlOutputModeTag";
 internal static string XmlOutputsTag = "XmlOutputsTag";
 internal static string XmlParameterTag = "XmlParameterTag";
 internal static string XmlPrecisionTag = "XmlPrecisionTag";
 internal static string XmlProcedureTag = "XmlProcedureTag";
 internal static string XmlReferenceTag = "XmlReferenceTag";
 internal static string XmlScaleTag = "XmlScaleTag";
 internal static string XmlSizeTag = "XmlSizeTag";
 internal static string XmlSourceColumnTag = "XmlSourceColumnTag";
 internal static string XmlSourceTag = "XmlSourceTag";
 internal static string XmlTypeNameTag = "XmlTypeNameTag";
 internal static string XmlValueMappingTag = "XmlValueMappingTag";
 internal static string XmlMetadataTag = "XmlMetadataTag";
 internal static string XmlFilterTag = "XmlFilterTag";
 internal static string XmlSortOrderTag = "XmlSortOrderTag";
 internal static string XmlGroupsTag = "XmlGroupsTag";
 internal static string XmlGroupTag = "XmlGroupTag";
 internal static string XmlFieldItemTag = "XmlFieldItemTag";
 internal static string XmlLinkItemTag = "XmlLinkItemTag";
 internal static string XmlSynonymTag = "XmlSynonymTag";
 internal static string XmlDBLinkTag = "XmlDBLinkTag";
 internal static string XmlValueLinkTag = "XmlValueLinkTag";
 internal static string XmlPathItemTag = "XmlPathItemTag";
 internal static string XmlAliasTag = "XmlAliasTag";
 internal static string XmlItemNameTag = "XmlItemNameTag";
 internal static string XmlItemExpressionTag = "XmlItemExpressionTag";
 internal static string XmlIsRequiredTag = "XmlIsRequiredTag";
 internal static string XmlIsDefaultTag = "XmlIsDefaultTag";
 internal static string XmlFormatTag = "XmlFormatTag";
 internal static string XmlTooltipTag = "XmlTooltipTag";
 internal static string XmlFieldsTag = "XmlFieldsTag";
 internal static string XmlCaptionTag = "XmlCaptionTag";
 internal static string XmlRelationsTag = "XmlRelationsTag";
 internal static string NameAttribute = "NameAttribute";
 internal static string QuotedAttribute = "QuotedAttribute";
 internal static string CantLoadMetadataText = "CantLoadMetadataText";
 internal static string Culture = "Culture";
 internal static string DatabasesNotSupportedText = "DatabasesNotSupportedText";
 internal static string DefaultCategory = "DefaultCategory";
 internal static string DefaultFileErrorText = "DefaultFileErrorText";
 internal static string DefaultParameterErrorText = "DefaultParameterErrorText";
 internal static string ErrorAtPosText = "ErrorAtPosText";
 internal static string InvalidConstraintText = "InvalidConstraintText";
 internal static string InvalidNameArgument = "InvalidNameArgument";
 internal static string InvalidObjectNameText = "InvalidObjectNameText";
 internal static string NotConnectedArgument = "NotConnectedArgument";
 internal static string ObjectNotFoundText = "ObjectNotFoundText";
 internal static string ParserErrorText = "ParserErrorText";
 internal static string SchemasNotSupportedText = "SchemasNotSupportedText";
 internal static string UnknownNameText = "UnknownNameText";
 internal static string NoConnectionSourceText = "NoConnectionSourceText";
 internal static string ConnectionClosedText = "ConnectionClosedText";
 internal static string ObjectsNotLoadedText = "ObjectsNotLoadedText";
 internal static string DatabaseNotLoadedText = "DatabaseNotLoadedText";
 internal static string QueryFailedText = "QueryFailedText";
 internal static string XmlLoadErrorText = "XmlLoadErrorText";
 internal static string InvalidRootElementText = "InvalidRootElementText";
 internal static string FileNotFoundText = "FileNotFoundText";
 /// <summary>
 /// These five fields copy earlier fields. A field that is read before its initializer has run
 /// still holds null, so they must stay below the fields they copy.
 /// </summary>
 internal static string NoSyntaxProviderText = MissingProviderText;
 internal static string DefaultJoinFormat1 = JoinFormatText1;
 internal static string DefaultJoinFormat2 = JoinFormatText2;
 internal static string DefaultJoinTarget1 = JoinTargetText1;
 internal static string DefaultJoinTarget2 = JoinTargetText2;
 /// <summary>What TextCursor reads past the end of its text.</summary>
 internal static int EndOfInput = -1;
 /// <summary>The token kind that ends every token list; a parse is complete when only it is left.</summary>
 internal static int EndOfTokens = 0;
 /// <summary>
 /// PruneLevel and PruneDepth start at the value of EndOfTokens, which is 0.
 /// </summary>
 internal static int PruneLevel = EndOfTokens;
 internal static int PruneDepth = EndOfTokens;
 /// <summary>The character a line break is read as: a carriage return.</summary>
 internal static int NewLineChar = 13;
 internal static RefNodePool RefNodeFactory = new RefNodePool();
 /// <summary>
 /// NodeFactory is a second name for the RefNodeFactory instance. Both names reach one shared pool,
 /// and this line must stay below RefNodeFactory or NodeFactory would be null.
 /// </summary>
 internal static RefNodePool NodeFactory = RefNodeFactory;
 internal static RefNodeListPool RefNodeListPool = new RefNodeListPool();
 /// <summary>
 /// ListPool and NodeListPool both alias the one RefNodeListPool instance.
 /// </summary>
 internal static RefNodeListPool ListPool = RefNodeListPool;
 internal static RefNodeListPool NodeListPool = RefNodeListPool;
 /// <summary>
 /// Each clause-kind set begins with default(ClauseKind), followed by the specific kinds it admits.
 /// </summary>
 internal static ClauseKind[] WhereClauseKinds = new ClauseKind[] { default(ClauseKind), ClauseKind.Where };
 internal static ClauseKind[] HavingClauseKinds = new ClauseKind[] { default(ClauseKind), ClauseKind.Having };
 internal static ClauseKind[] AllClauseKinds = new ClauseKind[] { default(ClauseKind), ClauseKind.Where, ClauseKind.Having };
 /// <summary>
 /// ParseDbType indexes this table with a numeric text. It holds 38 entries, indices 0 to 37. Index
 /// 0 is never chosen because only ordinals above 0 are used, so "3" gives DbType.Int32 and "0" or
 /// "38" falls back to DbType.Object. Several ordinals share one DbType.
 /// </summary>
 internal static DbType[] DbTypeByOrdinal = new DbType[] {
  DbType.Object,
  DbType.AnsiString,
  DbType.Int16,
  DbType.Int32,
  DbType.UInt16,
  DbType.Boolean,
  DbType.Double,
  DbType.Currency,
  DbType.Decimal,
  DbType.Date,
  DbType.Time,
  DbType.DateTime,
  DbType.Binary,
  DbType.Binary,
  DbType.Int32,
  DbType.Binary,
  DbType.String,
  DbType.Binary,
  DbType.Binary,
  DbType.Object,
  DbType.Object,
  DbType.Binary,
  DbType.Object,
  DbType.AnsiStringFixedLength,
  DbType.String,
  DbType.Int64,
  DbType.Object,
  DbType.Object,
  DbType.Object,
  DbType.Object,
  DbType.Binary,
  DbType.Binary,
  DbType.Object,
  DbType.Object,
  DbType.Object,
  DbType.Guid,
  DbType.DateTime,
  DbType.Decimal
  };
 /// <summary>
 /// Maps integer provider type codes to DbType. Several codes share one DbType; for example 6, 7
 /// and 8 all give Double, and 1, 12 and -1 all give String.
 /// </summary>
 internal static Dictionary<int, DbType> ProviderTypeMap = new Dictionary<int, DbType> {
  { -7, DbType.Byte },
  { -6, DbType.Byte },
  { 5, DbType.Int16 },
  { 4, DbType.Int32 },
  { -5, DbType.Int64 },
  { 6, DbType.Double },
  { 7, DbType.Double },
  { 8, DbType.Double },
  { 2, DbType.Decimal },
  { 3, DbType.Decimal },
  { 1, DbType.String },
  { 12, DbType.String },
  { -1, DbType.String },
  { 91, DbType.Date },
  { 92, DbType.Time },
  { 93, DbType.DateTime },
  { -2, DbType.Binary },
  { -3, DbType.Binary },
  { -4, DbType.Binary },
  { 1111, DbType.Object },
  { 2000, DbType.Object },
  { 2001, DbType.Object },
  { 2002, DbType.Object },
  { 2003, DbType.Object },
  { 2004, DbType.Binary },
  { 2005, DbType.String },
  { 2006, DbType.Object },
  { 70, DbType.Object },
  { 16, DbType.Boolean },
  { -8, DbType.Int32 },
  { -15, DbType.String },
  { -9, DbType.String },
  { -16, DbType.String },
  { 2011, DbType.String },
  { 2009, DbType.Xml }
  };
 /// <summary>
 /// A path is empty when it is null, or when it has no items and its DBLink chain is empty too. The
 /// check recurses down DBLink, so a path with no items whose link has one item counts as
 /// non-empty.
 /// </summary>
 internal static bool IsEmptyChain(IdentifierPath path) {
  if (path == null)
   return true;
  if (path.Count == 0)
   return IsEmptyChain(path.DBLink);
  return false;
 }
 /// <summary>
 /// Walks the tree and rewrites a matching comparison. The comparison needs a complex left side, an
 /// ExpressionBuilder on the right holding a single RawTextNode, and a specific operator symbol. It
 /// is rewritten to its left operand, wrapped in a NegationExpression for one of the two recognised
 /// texts. The left operand is detached from the comparison, so the comparison no longer owns it.
 /// </summary>
 internal static Expression SimplifyNegation(Expression expression) {
  if (expression is ExpressionSequence) {
   ExpressionSequence sequence = (ExpressionSequence)expression;
   // Children are visited from last to first. Each is taken out, simplified, and put back at the
   // same index, so the positions not yet visited stay valid. A child that simplifies to null is
   // left out.
   for (int index = sequence.Count - 1; index >= 0; index--) {
    Expression item = SimplifyNegation(sequence.TakeExpressionAt(index));
    if (item != null)
     sequence.InsertAt(index, item);
   }
   return expression;
  }
  if (expression is NegationExpression) {
   NegationExpression unary = (NegationExpression)expression;
   unary.LExpression = SimplifyNegation(unary.LExpression);
   return expression;
  }
  if (expression is NotExpression) {
   NotExpression negation = (NotExpression)expression;
   negation.LExpression = SimplifyNegation(negation.LExpression);
   return expression;
  }
  if (!(expression is ComparisonExpression))
   return expression;
  ComparisonExpression comparison = (ComparisonExpression)expression;
  // Only a comparison whose left operand is complex and whose operator text matches one fixed
  // symbol is rewritten. Anything else is returned unchanged.
  if (comparison.LExpression == null || !comparison.LExpression.IsComplex() || !(comparison.RExpression is ExpressionBuilder) || comparison.OperatorObj.Text != StringTable.Get(23140))
   return expression;
  ExpressionBuilder builder = (ExpressionBuilder)comparison.RExpression;
  if (builder.Count != 1 || !(builder.Items[0] is RawTextNode))
   return expression;
  // The raw text is upper-cased, so the two recognised texts match regardless of case.
  string value = ((RawTextNode)builder.Items[0]).Text.ToUpper();
  if (value != StringTable.Get(18757) && value != StringTable.Get(18752))
   return expression;
  bool negate = value == StringTable.Get(18752);
  Expression operand = comparison.LExpression;
  // The left operand is detached before it is returned. The comparison, which is no longer part of
  // the result, then no longer holds it as a child.
  comparison.LExpression = null;
  if (negate)
   operand = new NegationExpression(operand.Context, operand);
  return operand;
 }
 /// <summary>
 /// Two nulls count as the same target, and exactly one null does not. Otherwise both nodes are
 /// rendered with the first node's context TableFilter, and the target is the same when the
 /// rendered strings match exactly.
 /// </summary>
 internal static bool SameReferenceTarget(Expression first, Expression second) {
  if (first == null && second == null)
   return true;
  if (first == null || second == null)
   return false;
  MetadataCache context = first.Context;
  string left = first.RenderResult(context.TableFilter);
  string right = second.RenderResult(context.TableFilter);
  return left == right;
 }
 /// <summary>
 /// Follows the chain of NotExpression wrappers down to the first node that is not one. This may be
 /// the input itself, or null when a wrapper has no operand.
 /// </summary>
 internal static Expression UnwrapFirstOperand(Expression expression) {
  Expression current = expression;
  while (current != null && current is NotExpression)
   current = ((NotExpression)current).LExpression;
  return current;
 }
 /// <summary>
 /// Succeeds when, under any NotExpression wrappers, there is a NegationExpression whose operand
 /// (again under NotExpression wrappers) is a second NegationExpression. inner is then that second
 /// node. On failure, inner may still be set to the unwrapped operand.
 /// </summary>
 private static bool TryFindNestedUnary(Expression expression, out Expression inner) {
  while (expression != null && expression is NotExpression)
   expression = ((NotExpression)expression).LExpression;
  bool found = expression != null && expression is NegationExpression && ((NegationExpression)expression).LExpression != null;
  if (!found) {
   inner = null;
   return false;
  }
  inner = ((NegationExpression)expression).LExpression;
  while (inner != null && inner is NotExpression)
   inner = ((NotExpression)inner).LExpression;
  return inner is NegationExpression;
 }
 /// <summary>
 /// Each pass removes one pair of directly nested NegationExpression nodes, looking through
 /// NotExpression wrappers. Three stacked nodes end as one, and four end as none. The operand is
 /// detached before the outer node is released, so it is no longer a child of the released node.
 /// </summary>
 private static Expression CollapseNestedUnary(Expression expression) {
  Expression inner;
  // Example: Neg(Neg(Neg(x))). The first pass finds the pair, takes Neg(x) out of the inner node
  // and continues with Neg(x). TryFindNestedUnary then fails because x is not a
  // NegationExpression, so Neg(x) is returned.
  while (TryFindNestedUnary(expression, out inner)) {
   NegationExpression unary = (NegationExpression)inner;
   Expression operand = unary.LExpression;
   unary.LExpression = null;
   // Releasing the whole outer chain also drops any NotExpression wrappers that sat above or
   // between the pair; only the operand survives.
   expression.Release();
   expression = operand;
  }
  return expression;
 }
 /// <summary>
 /// Same walk as TryFindNestedUnary. Here it succeeds when the negation's unwrapped operand is an
 /// ExpressionSequence, which InvertSequence can then invert.
 /// </summary>
 private static bool TryFindUnarySequence(Expression expression, out Expression inner) {
  while (expression != null && expression is NotExpression)
   expression = ((NotExpression)expression).LExpression;
  bool found = expression != null && expression is NegationExpression && ((NegationExpression)expression).LExpression != null;
  if (!found) {
   inner = null;
   return false;
  }
  inner = ((NegationExpression)expression).LExpression;
  while (inner != null && inner is NotExpression)
   inner = ((NotExpression)inner).LExpression;
  return inner is ExpressionSequence;
 }
 /// <summary>
 /// Replaces a NegationExpression over a sequence with a sequence of the other kind: ArgumentList
 /// becomes DisjunctionSequence, and any other sequence becomes ArgumentList. The unary node is
 /// released, so callers must drop their reference to it.
 /// </summary>
 private static ExpressionSequence InvertSequence(NegationExpression unary, ExpressionSequence sequence) {
  ExpressionSequence result;
  if (sequence is ArgumentList)
   result = new DisjunctionSequence(sequence.Context);
  else
   result = new ArgumentList(sequence.Context);
  // The items are copied into the new sequence before the unary node is released, so the source
  // sequence is read while it is still intact.
  result.CopyFrom(sequence, true);
  unary.Release();
  return result;
 }
 /// <summary>
 /// Rebuilds the sequence in place from the last child to the first. Each child is optimized, and a
 /// child that optimizes to null is dropped. A child of exactly the same sequence type is spliced
 /// into its parent, so ArgumentList(a, ArgumentList(b, c)) becomes ArgumentList(a, b, c).
 /// </summary>
 private static void FlattenSequence(ExpressionSequence sequence) {
  for (int index = sequence.Count - 1; index >= 0; index--) {
   Expression item = OptimizeExpression(sequence.TakeExpressionAt(index));
   if (item == null)
    continue;
   // The nested children are inserted at the same index from last to first, so they end up in
   // their original order. The emptied nested node is released afterwards.
   if (item is ExpressionSequence && item.GetType() == sequence.GetType()) {
    ExpressionSequence nested = (ExpressionSequence)item;
    for (int position = nested.Count - 1; position >= 0; position--)
     sequence.InsertAt(index, nested.TakeExpressionAt(position));
    item.Release();
   }
   else
    sequence.InsertAt(index, item);
  }
 }
 /// <summary>
 /// Returns the core under any NotExpression wrappers and sets the innermost wrapper's operand to
 /// null. The wrappers then no longer own the core, and the caller decides whether to release them.
 /// </summary>
 internal static Expression RemoveLeftmost(Expression expression) {
  NotExpression last = null;
  Expression current = expression;
  while (current != null && current is NotExpression) {
   last = (NotExpression)current;
   current = last.LExpression;
  }
  // When the input is not a NotExpression, nothing is detached and the input itself is returned.
  if (last != null)
   last.LExpression = null;
  return current;
 }
 /// <summary>
 /// Strips NotExpression wrappers from each item, except items whose core is an
 /// DisjunctionSequence; those are left wrapped.
 /// </summary>
 internal static void CollapseConjunctions(ArgumentList list) {
  for (int index = 0; index < list.Count; index++) {
   Expression item = list[index];
   // An item whose core is a DisjunctionSequence keeps its wrappers and is skipped.
   if (UnwrapFirstOperand(item) is DisjunctionSequence)
    continue;
   Expression stripped = RemoveLeftmost(item);
   if (item != stripped)
    list[index] = stripped;
  }
 }
 /// <summary>
 /// Unlike conjunctions, every item is stripped here, and stripped ArgumentList children are
 /// processed one level further down.
 /// </summary>
 internal static void CollapseDisjunctions(DisjunctionSequence sequence) {
  for (int index = 0; index < sequence.Count; index++) {
   Expression item = sequence[index];
   Expression stripped = RemoveLeftmost(item);
   if (item != stripped)
    sequence[index] = stripped;
   // Only one level goes further down: an ArgumentList child gets the conjunction pass, which does
   // not recurse any deeper.
   if (stripped is ArgumentList)
    CollapseConjunctions((ArgumentList)stripped);
  }
 }
 /// <summary>
 /// Only a node that is, under any NotExpression wrappers, a NegationExpression or a sequence is
 /// rewritten; anything else is returned as passed in. The result can be a different node, or null
 /// when a sequence ends up empty, so callers must use the return value.
 /// </summary>
 internal static Expression OptimizeExpression(Expression expression) {
  Expression result = expression;
  while (result != null && result is NotExpression)
   result = ((NotExpression)result).LExpression;
  // Returns the original reference, wrappers included, when the core is neither a negation nor a
  // sequence.
  if (!(result is NegationExpression) && !(result is ExpressionSequence))
   return expression;
  // Stacked NegationExpression pairs are removed first, so the sequence check below sees the
  // innermost operand.
  result = CollapseNestedUnary(expression);
  Expression sequence;
  // Example: Neg(ArgumentList(a, b)) becomes DisjunctionSequence(a, b), and the negation node is
  // released.
  if (TryFindUnarySequence(result, out sequence))
   result = InvertSequence((NegationExpression)result, (ExpressionSequence)sequence);
  if (result is ExpressionSequence) {
   FlattenSequence((ExpressionSequence)result);
   // A sequence left with no children is released, and null is returned in its place.
   if (((ExpressionSequence)result).Count == 0) {
    result.Release();
    result = null;
   }
  }
  // The final pass strips wrappers from the items of the resulting top-level sequence, according
  // to its kind.
  if (result is DisjunctionSequence)
   CollapseDisjunctions((DisjunctionSequence)result);
  else if (result is ArgumentList)
   CollapseConjunctions((ArgumentList)result);
  return result;
 }
 /// <summary>
 /// Strips the outer NotExpression wrappers before optimizing. If any were present, the wrapper
 /// chain is released; the core was detached first, so it survives the release.
 /// </summary>
 internal static Expression SimplifyChain(Expression expression) {
  Expression result = RemoveLeftmost(expression);
  if (result != expression)
   expression.Release();
  result = OptimizeExpression(result);
  return result;
 }
 /// <summary>
 /// Lists of different lengths are unequal, and two empty lists are equal. Elements are compared
 /// with == on object, which is reference equality, so two boxed equal values count as different.
 /// </summary>
 internal static bool ListsEqual(IList first, IList second) {
  bool result = first.Count == second.Count;
  if (result) {
   for (int index = 0; index < first.Count; index++) {
    result = first[index] == second[index];
    if (!result)
     break;
   }
  }
  return result;
 }
 /// <summary>
 /// Two substitutions are applied first. A result longer than 25 characters is then cut to its
 /// first 24 and a fixed suffix is appended, so a 30-character text shows 24 characters plus the
 /// suffix.
 /// </summary>
 internal static string TruncateDisplay(string text) {
  string result = text.Replace(StringTable.Get(18766), StringTable.Get(18774));
  result = result.Replace(StringTable.Get(18781), StringTable.Get(18778));
  if (result.Length > 25)
   result = result.Substring(0, 24) + StringTable.Get(20128);
  return result;
 }
 /// <summary>
 /// Edits target in place and returns nothing. Membership is tested with IList.IndexOf on the list
 /// being searched, and the work grows with the product of the two list sizes.
 /// </summary>
 internal static void ApplySetOperation(IList target, IList items, SetOperation operation, IList operand) {
  IList source;
  // Without an operand, items is applied directly to target's current contents. With an operand,
  // target is first replaced by items and then combined with operand.
  if (operand == null)
   source = items;
  else {
   source = operand;
   ApplySetOperation(target, items, SetOperation.Replace, null);
  }
  switch (operation) {
   case SetOperation.Replace:
    target.Clear();
    for (int index = 0; index < source.Count; index++)
     target.Add(source[index]);
    break;
   // Keeps only the target items that the source also holds, going backward so RemoveAt does not
   // shift the items not yet checked.
   case SetOperation.Intersect:
    for (int index = target.Count - 1; index >= 0; index--)
     if (source.IndexOf(target[index]) == -1)
      target.RemoveAt(index);
    break;
   // Appends each source item that the target lacks. A value repeated in the source is added once,
   // because the first copy is already in the target when the second is checked.
   case SetOperation.Union:
    for (int index = 0; index < source.Count; index++)
     if (target.IndexOf(source[index]) == -1)
      target.Add(source[index]);
    break;
   // Example: target [a, b] and source [b, c]. c is collected, b is removed, and c is appended,
   // giving [a, c]. The collection happens before any removal, so it is measured against the
   // original target.
   case SetOperation.SymmetricDifference: {
    ArrayList added = new ArrayList();
    for (int index = 0; index < source.Count; index++)
     if (target.IndexOf(source[index]) == -1)
      added.Add(source[index]);
    for (int index = target.Count - 1; index >= 0; index--)
     if (source.IndexOf(target[index]) != -1)
      target.RemoveAt(index);
    for (int index = 0; index < added.Count; index++)
     target.Add(added[index]);
    break;
   }
   // Removes from the target every item that the source holds, which leaves target minus source.
   case SetOperation.Nothing:
    for (int index = target.Count - 1; index >= 0; index--)
     if (source.IndexOf(target[index]) != -1)
      target.RemoveAt(index);
    break;
   // Gathers the source items that the target lacks, walking the source backward, and then
   // replaces the target with them. The result is in reversed source order: target [a] with source
   // [a, b, c] becomes [c, b].
   case SetOperation.Difference: {
    ArrayList missing = new ArrayList();
    for (int index = source.Count - 1; index >= 0; index--)
     if (target.IndexOf(source[index]) == -1)
      missing.Add(source[index]);
    ApplySetOperation(target, missing, SetOperation.Replace, null);
    break;
   }
  }
 }
 /// <summary>
 /// Parses with the current culture. On any failure, including null text, false is returned and
 /// value keeps its old content, because int.Parse throws before the assignment.
 /// </summary>
 internal static bool TryParseInt(string text, ref int value) {
  bool result = true;
  try {
   value = int.Parse(text);
  }catch {
   result = false;
  }
  return result;
 }
 /// <summary>
 /// Uses the invariant culture, so the decimal separator is always '.', whatever the user's locale.
 /// As in TryParseInt, value is unchanged on failure.
 /// </summary>
 internal static bool TryParseDouble(string text, ref double value) {
  bool result = true;
  try {
   value = double.Parse(text, CultureInfo.InvariantCulture);
  }catch {
   result = false;
  }
  return result;
 }
 /// <summary>
 /// Grows the list by appending nulls, or shrinks it from the end. A null list is ignored.
 /// </summary>
 internal static void ResizeList(IList list, int count, bool dispose) {
  if (list == null)
   return;
  // A count equal to the current size changes nothing.
  if (count >= list.Count) {
   for (int index = list.Count; index < count; index++)
    list.Add(null);
   return;
  }
  // A negative count empties the list. When dispose is set, each removed item that implements
  // IDisposable is disposed before removal.
  for (int index = list.Count - 1; index >= count; index--) {
   if (dispose) {
    IDisposable disposable = list[index] as IDisposable;
    if (disposable != null)
     disposable.Dispose();
   }
   list.RemoveAt(index);
  }
 }
 /// <summary>
 /// Both indices must be valid in the current list, or nothing happens. The item is removed first
 /// and then inserted at to in the shortened list, so [a, b, c] with from 0 and to 2 gives [b, c,
 /// a].
 /// </summary>
 internal static void MoveItem(IList list, int from, int to) {
  if (from < 0 || from >= list.Count)
   return;
  if (to < 0 || to >= list.Count)
   return;
  object item = list[from];
  list.RemoveAt(from);
  list.Insert(to, item);
 }
 internal static void MoveItemGeneric<T>(IList<T> list, int from, int to) {
  if (from < 0 || from >= list.Count)
   return;
  if (to < 0 || to >= list.Count)
   return;
  T item = list[from];
  list.RemoveAt(from);
  list.Insert(to, item);
 }
 /// <summary>
 /// No bounds check is made; an invalid index throws from the list's indexer.
 /// </summary>
 internal static void SwapItems(IList list, int first, int second) {
  object item = list[first];
  list[first] = list[second];
  list[second] = item;
 }
 /// <summary>
 /// A bool is written as one of two fixed texts, and any other value through ToString, so value
 /// must not be null.
 /// </summary>
 internal static XmlElement CreateXmlValueElement(XmlDocument document, string name, object value) {
  XmlElement element = document.CreateElement(name);
  if (value is bool)
   element.InnerText = (bool)value?StringTable.Get(23070):StringTable.Get(23068);
  else
   element.InnerText = value.ToString();
  return element;
 }
 /// <summary>
 /// Searches only the direct children of parent and returns the inner text of the first element
 /// with that name, or null when there is none.
 /// </summary>
 internal static string GetXmlElementText(XmlElement parent, string name) {
  XmlElement element = FindXmlElement(name, parent);
  return element == null ? null:element.InnerText;
 }
 /// <summary>
 /// Matches on XmlNode.Name, the qualified name with any prefix, and returns the first match among
 /// direct children only.
 /// </summary>
 internal static XmlNode FindXmlChild(string name, XmlNode parent) {
  for (XmlNode node = parent.FirstChild; node != null; node = node.NextSibling)
   if (node.Name == name)
    return node;
  return null;
 }
 /// <summary>
 /// Only the first child with the name is considered. If that child is not an element, null is
 /// returned even when a later sibling is one.
 /// </summary>
 internal static XmlElement FindXmlElement(string name, XmlNode parent) {
  XmlNode node = FindXmlChild(name, parent);
  return node == null ? null : node as XmlElement;
 }
 /// <summary>
 /// Returns the first direct child element with the given name whose attribute equals value,
 /// compared as strings.
 /// </summary>
 internal static XmlElement FindXmlElementByAttribute(string name, string attribute, object value, XmlNode parent) {
  for (XmlNode node = parent.FirstChild; node != null; node = node.NextSibling) {
   XmlElement element = node as XmlElement;
   if (node.Name == name && element != null) {
    try {
     // A value that is not a string makes the cast throw. The exception is swallowed and that
     // element is skipped.
     if (element.GetAttribute(attribute) == (string)value)
      return element;
    }catch {}
   }
  }
  return null;
 }
 internal static XmlElement AppendXmlValue(XmlDocument document, XmlElement parent, string name, object value) {
  XmlElement element = CreateXmlValueElement(document, name, value);
  parent.AppendChild(element);
  return element;
 }
 internal static XmlElement AppendXmlElement(XmlDocument document, XmlElement parent, string name) {
  XmlElement element = document.CreateElement(name);
  parent.AppendChild(element);
  return element;
 }
 /// <summary>
 /// True when node is the selected node or one of its descendants; the check walks up the Parent
 /// links.
 /// </summary>
 internal static bool IsInSelectedSubtree(TreeView tree, TreeNode node) {
  while (node != null && tree.SelectedNode != node)
   node = node.Parent;
  return node != null;
 }
 /// <summary>
 /// Prefers the nearest following sibling outside the selected subtree, then the nearest preceding
 /// one, and returns null when every sibling is excluded.
 /// </summary>
 internal static TreeNode NextVisibleNode(TreeView tree, TreeNode node) {
  TreeNode result = node.NextNode;
  while (result != null && IsInSelectedSubtree(tree, result))
   result = result.NextNode;
  if (result == null) {
   result = node.PrevNode;
   while (result != null && IsInSelectedSubtree(tree, result))
    result = result.PrevNode;
  }
  return result;
 }
 /// <summary>
 /// Picks the node to select in place of the current selection: the next sibling if there is one,
 /// else the previous sibling, else the parent. Returns null when nothing is selected, or when the
 /// selected root has no siblings.
 /// </summary>
 internal static TreeNode GetSelectedParentNode(TreeView tree) {
  TreeNode current = tree.SelectedNode;
  TreeNode result = current;
  // In a TreeView only the SelectedNode reports IsSelected, so after one step up to the parent the
  // loop ends and the parent is returned.
  while (current != null && current.IsSelected) {
   result = NextVisibleNode(tree, current);
   if (result != null)
    return result;
   current = current.Parent;
   result = current;
  }
  return result;
 }
 internal static bool MatchesPattern(string pattern, string text, bool caseSensitive) {
  // Turns the wildcard pattern into a regular expression with four replacements. Each runs on the
  // output of the one before, so the text the last step produces is not touched again by the
  // second step, which targets that same text.
  StringBuilder builder = new StringBuilder(pattern).Replace(StringTable.Get(23530), StringTable.Get(20143)).Replace(StringTable.Get(23484), StringTable.Get(20136)).Replace(StringTable.Get(20149), StringTable.Get(22700)).Replace(StringTable.Get(20151), StringTable.Get(23484));
  // The converted pattern is wrapped in a fixed prefix and suffix. A result that is not a valid
  // regular expression makes the Regex constructor throw ArgumentException.
  Regex regex = new Regex(StringTable.Get(20145) + builder + StringTable.Get(20147), caseSensitive ? RegexOptions.None:RegexOptions.IgnoreCase);
  return regex.IsMatch(text);
 }
 /// <summary>
 /// Adds each source key and column that the target lacks, as clones, and returns how many were
 /// added in all; 0 means the target already held everything.
 /// </summary>
 internal static int ReconcileKeys(IdentifierPathList sourceKeys, IdentifierPathList targetKeys, ColumnList sourceColumns, ColumnList targetColumns) {
  int added = 0;
  for (int index = 0; index < sourceKeys.Count; index++) {
   if (targetKeys.IndexOfItem(sourceKeys[index]) == -1) {
    targetKeys.AddItem(sourceKeys[index].CloneFor(targetKeys.Context));
    added++;
   }
  }
  for (int index = 0; index < sourceColumns.Count; index++) {
   if (targetColumns.FindMatchingIndex(sourceColumns[index]) == -1) {
    // Column clones are made for targetKeys.Context, the same context the key clones use.
    targetColumns.AddItem(sourceColumns[index].CloneFor(targetKeys.Context));
    added++;
   }
  }
  return added;
 }
 /// <summary>
 /// Exact type matches only. Nullable types, enums and derived types all fall through to
 /// DbType.Object. char maps to String because the result holds text.
 /// </summary>
 internal static DbType ClrToDbType(Type type) {
  if ((type == typeof(string)))
   return DbType.String;
  if ((type == typeof(short)))
   return DbType.Int16;
  if ((type == typeof(int)))
   return DbType.Int32;
  if ((type == typeof(long)))
   return DbType.Int64;
  if ((type == typeof(ushort)))
   return DbType.UInt16;
  if ((type == typeof(uint)))
   return DbType.UInt32;
  if ((type == typeof(ulong)))
   return DbType.UInt64;
  if ((type == typeof(bool)))
   return DbType.Boolean;
  if ((type == typeof(float)))
   return DbType.Single;
  if ((type == typeof(double)))
   return DbType.Double;
  if ((type == typeof(decimal)))
   return DbType.Decimal;
  if ((type == typeof(System.DateTime)))
   return DbType.DateTime;
  if ((type == typeof(System.TimeSpan)))
   return DbType.Time;
  if ((type == typeof(byte)))
   return DbType.Byte;
  if ((type == typeof(sbyte)))
   return DbType.SByte;
  if ((type == typeof(char)))
   return DbType.String;
  if ((type == typeof(byte[])))
   return DbType.Binary;
  if ((type == typeof(System.Guid)))
   return DbType.Guid;
  return DbType.Object;
 }
 /// <summary>
 /// Both Date and DateTime give DateTime, and DbType values not listed give object. The mapping is
 /// not an exact inverse of ClrToDbType: AnsiString gives string, which maps back to String.
 /// </summary>
 internal static Type DbTypeToClr(DbType type) {
  if (type == DbType.AnsiString)
   return typeof(string);
  if (type == DbType.AnsiStringFixedLength)
   return typeof(string);
  if (type == DbType.Binary)
   return typeof(byte[]);
  if (type == DbType.Boolean)
   return typeof(bool);
  if (type == DbType.Byte)
   return typeof(byte);
  if (type == DbType.Currency)
   return typeof(decimal);
  if (type == DbType.Date)
   return typeof(DateTime);
  if (type == DbType.DateTime)
   return typeof(DateTime);
  if (type == DbType.Decimal)
   return typeof(decimal);
  if (type == DbType.Double)
   return typeof(double);
  if (type == DbType.Guid)
   return typeof(Guid);
  if (type == DbType.Int16)
   return typeof(short);
  if (type == DbType.Int32)
   return typeof(int);
  if (type == DbType.Int64)
   return typeof(long);
  if (type == DbType.Object)
   return typeof(object);
  if (type == DbType.SByte)
   return typeof(sbyte);
  if (type == DbType.Single)
   return typeof(float);
  if (type == DbType.String)
   return typeof(string);
  if (type == DbType.StringFixedLength)
   return typeof(string);
  if (type == DbType.Time)
   return typeof(TimeSpan);
  if (type == DbType.UInt16)
   return typeof(ushort);
  if (type == DbType.UInt32)
   return typeof(uint);
  if (type == DbType.UInt64)
   return typeof(ulong);
  if (type == DbType.VarNumeric)
   return typeof(decimal);
  if (type == DbType.Xml)
   return typeof(string);
  return typeof(object);
 }
 /// <summary>
 /// Text must not be empty. If it does not start with the first character of openQuote, it is
 /// returned unchanged. Otherwise the first and last characters are dropped and each doubled close
 /// quote becomes one, so "[a]]b]" with "[" and "]" gives "a]b".
 /// </summary>
 internal static string UnescapeDelimited(string text, string openQuote, string closeQuote) {
  StringBuilder builder = new StringBuilder();
  if (text[0] != openQuote[0])
   builder.Append(text);
  else
   for (int index = 1; index < text.Length - 1; index++) {
    builder.Append(text[index]);
    // The next character read is at most the last one, which is never copied, so index + 1 stays
    // inside the string.
    if (text[index] == closeQuote[0] && text[index + 1] == closeQuote[0])
     index++;
   }
  return builder.ToString();
 }
 /// <summary>
 /// The inverse of UnescapeDelimited: a]b with "[" and "]" becomes [a]]b].
 /// </summary>
 internal static string QuoteIdentifier(string name, string openQuote, string closeQuote) {
  return openQuote + name.Replace(closeQuote, closeQuote + closeQuote) + closeQuote;
 }
 /// <summary>
 /// Case-insensitive comparison that follows the current culture.
 /// </summary>
 internal static int CompareNames(TextNodeBase first, TextNodeBase second) {
  return string.Compare(first.Text, second.Text, true);
 }
 /// <summary>
 /// Orders paths first by their DBLink chains, then by item count, then by item names. A path
 /// without a link sorts before one that has a link, and a shorter path sorts before a longer one.
 /// </summary>
 internal static int CompareExpressionKeys(IdentifierPath first, IdentifierPath second) {
  int result;
  if (first.DBLink == null && second.DBLink != null)
   result = -1;
  else if (first.DBLink != null && second.DBLink == null)
   result = 1;
  else if (first.DBLink == null && second.DBLink == null)
   result = 0;
  else
   result = CompareExpressionKeys(first.DBLink, second.DBLink);
  if (result != 0)
   return result;
  if (first.Count < second.Count)
   return -1;
  if (first.Count > second.Count)
   return 1;
  if (first.Count == 0 && second.Count == 0)
   return 0;
  // Names are compared from the last item to the first, so the final segment decides first.
  for (int index = first.Count - 1; index >= 0; index--) {
   result = CompareNames(first[index], second[index]);
   if (result != 0)
    return result;
  }
  return result;
 }
 /// <summary>
 /// Sort rank by concrete kind: FieldItem, then LinkItem, ProcedureField and MetadataSynonym; other
 /// kinds rank last.
 /// </summary>
 private static int GetTypeOrder(LinkedDataItem item) {
  if (item is FieldItem)
   return 0;
  if (item is LinkItem)
   return 1;
  if (item is ProcedureField)
   return 2;
  if (item is MetadataSynonym)
   return 3;
  return int.MaxValue;
 }
 /// <summary>
 /// Items of the same concrete type compare equal, and otherwise the type rank decides.
 /// </summary>
 internal static int CompareByType(LinkedDataItem first, LinkedDataItem second) {
  if (first.GetType() == second.GetType())
   return 0;
  return GetTypeOrder(first) < GetTypeOrder(second) ? -1:1;
 }
 /// <summary>
 /// Compares string forms made by Convert.ToString. A byte[] first argument is first decoded as
 /// ASCII text.
 /// </summary>
 internal static bool ValueEquals(object first, object second) {
  if (first is byte[])
   first = System.Text.Encoding.ASCII.GetString((byte[])first);
  // When second is an array, the result is true if any of its elements matches first; a byte[]
  // second is compared element by element.
  if (second is Array) {
   foreach (object item in (Array)second)
    if (Convert.ToString(first) == Convert.ToString(item))return true;
   return false;
  } else{
   return Convert.ToString(first) == Convert.ToString(second);
  }
 }
 /// <summary>
 /// Only Asc and Desc have a text; Off and every other value give an empty string.
 /// </summary>
 internal static string JoinKindToText(Kind kind) {
  switch (kind) {
   case Kind.Off:
    return "";
   case Kind.Asc:
    return StringTable.Get(23070);
   case Kind.Desc:
    return StringTable.Get(23530);
   default:
    return "";
  }
 }
 /// <summary>
 /// Trims the text and matches it exactly, case-sensitively, against the two texts JoinKindToText
 /// produces. Anything else gives Off.
 /// </summary>
 internal static Kind ParseJoinKind(string text) {
  string value = text.Trim();
  if (value == StringTable.Get(23070))
   return Kind.Asc;
  if (value == StringTable.Get(23530))
   return Kind.Desc;
  return Kind.Off;
 }
 /// <summary>
 /// Wraps the text in single quotes and doubles each quote inside it, so it's becomes 'it''s'.
 /// </summary>
 internal static string QuoteLiteral(string text) {
  StringBuilder builder = new StringBuilder();
  builder.Append('\'');
  for (int index = 0; index < text.Length; index++) {
   builder.Append(text[index]);
   if (text[index] == '\'')
    builder.Append('\'');
  }
  builder.Append('\'');
  return builder.ToString();
 }
 /// <summary>
 /// A null query counts as simple. Otherwise the query must hold exactly one SelectQuery, whose
 /// select list is empty or a single wildcard, with no FROM items and no WITH items.
 /// </summary>
 internal static bool IsSimpleSelect(SimpleQuery query) {
  if (query == null)
   return true;
  if (query.Count != 1)
   return false;
  SelectQuery select = query[0] as SelectQuery;
  if (select == null)
   return false;
  if (select.SelectItems == null || (select.SelectItems.Count != 0 && (select.SelectItems.Count != 1 || !(select.SelectItems[0] is WildcardNode))))
   return false;
  if (select.From != null && select.From.Count != 0)
   return false;
  if (query.WithClause != null && query.WithClause.Count != 0)
   return false;
  return true;
 }
 /// <summary>
 /// Quotes are stripped only when the text is at least two characters long and starts and ends with
 /// a single quote. A lone quote is returned as it is, and '' becomes empty before the replacement.
 /// </summary>
 internal static string UnquoteLiteral(string text) {
  if (text.Length > 1 && text[0] == '\'' && text[text.Length - 1] == '\'')
   return text.Substring(1, text.Length - 2).Replace(StringTable.Get(20157), StringTable.Get(20158));
  return text;
 }
 /// <summary>
 /// Returns a clone of the first item's text for the path's context, or null when the path is empty
 /// or that item is empty.
 /// </summary>
 internal static TextNodeBase GetFirstColumn(IdentifierPath path) {
  if (IsEmptyChain(path))
   return null;
  if (!path[0].IsEmpty())
   return path[0].CloneText(((QueryNode)path).Context);
  return null;
 }
 /// <summary>
 /// Returns the second item's text only when the source supports schemas and the path has more than
 /// one item.
 /// </summary>
 internal static TextNodeBase GetSchemaColumn(IdentifierPath path) {
  SqlSyntaxProvider provider = ((QueryNode)path).Context.DatabaseSource;
  // This check comes before the empty-path test, so a context without a DatabaseSource throws even
  // for an empty path.
  if (provider == null)
   throw new BuildException(TextResources.GetText(StringTable.Get(24183), MissingProviderText));
  if (IsEmptyChain(path))
   return null;
  if (((QueryNode)path).Context.DatabaseSource.IsSupportSchemas() && path.Count > 1 && !path[1].IsEmpty())
   return path[1].CloneText(((QueryNode)path).Context);
  return null;
 }
 /// <summary>
 /// Works on a clone, so the caller's path is not changed. If the clone then counts as an empty
 /// chain, its items are released and null is returned.
 /// </summary>
 internal static IdentifierPath PrepareInsertTarget(IdentifierPath path) {
  if (IsEmptyChain(path))
   return null;
  IdentifierPath result = path.CloneFor(((QueryNode)path).Context);
  if (result.Count >= 1)
   result.GetFirst().ClearText();
  if (((QueryNode)result).Context.DatabaseSource.IsSupportSchemas() && result.Count >= 1)
   result.GetFirst().ClearText();
  if (IsEmptyChain(result)) {
   result.ReleaseItems();
   result = null;
  }
  return result;
 }
 /// <summary>
 /// Returns a list whose first entry is a clone of path, followed by candidate paths. Each
 /// candidate starts with the path's first item, then a schema item when the source supports
 /// schemas, then the prefix. The name is used unconditionally, so path must have a non-empty first
 /// item.
 /// </summary>
 internal static IdentifierPathList BuildCommandBatch(IdentifierPath path) {
  MetadataCache context = ((QueryNode)path).Context;
  IdentifierPathList result = new IdentifierPathList(context);
  TextNodeBase name = GetFirstColumn(path);
  try {
   TextNodeBase schema = GetSchemaColumn(path);
   try {
    IdentifierPath prefix = PrepareInsertTarget(path);
    try {
     // When the path has no prefix of its own, a clone of the query context's Filter is used
     // instead.
     if (prefix == null)
      prefix = context.QueryContext.Filter.CloneFor(context);
     result.AddItem(path.CloneFor(context));
     if (context.DatabaseSource.IsSupportSchemas()) {
      // Without a schema in the path, one candidate is built for each entry of
      // QueryContext.SortOrder, each with that entry in the schema position.
      if (schema == null) {
       for (int index = 0; index < context.QueryContext.SortOrder.Count; index++) {
        IdentifierPath item = prefix.CloneFor(context);
        item.PrependItem(context.QueryContext.SortOrder[index].CloneText(context));
        // The schema is prepended before the name, so the name ends up first.
        item.PrependItem(name.CloneText(context));
        result.AddItem(item);
       }
      }else {
       IdentifierPath item = prefix.CloneFor(context);
       item.PrependItem(schema.CloneText(context));
       item.PrependItem(name.CloneText(context));
       result.AddItem(item);
      }
     }else {
      IdentifierPath item = prefix.CloneFor(context);
      item.PrependItem(name.CloneText(context));
      result.AddItem(item);
     }
    }finally {
     if (prefix != null)
      prefix.ReleaseItems();
    }
   }finally {
    if (schema != null)
     schema.ClearText();
   }
  }finally {
   name.ClearText();
  }
  return result;
 }
 /// <summary>
 /// Accepts a DbType name, a CLR type name such as System.Int32, or an ordinal into
 /// DbTypeByOrdinal. Empty or null text gives DbType.Object.
 /// </summary>
 internal static DbType ParseDbType(string text) {
  DbType dbType = DbType.Object;
  if (!string.IsNullOrEmpty(text)) {
   try {
    // Enum.Parse also takes numbers, which are ordinals here, so they go to the table below.
    int number;
    // Raising ArgumentException sends the number down the same path that a failed Enum.Parse
    // takes.
    if (int.TryParse(text, out number))
     throw new ArgumentException(text);
    dbType = (DbType)Enum.Parse(typeof(System.Data.DbType), text);
   }catch (ArgumentException) {
    // A CLR type name is tried before the ordinal, so text naming a loadable type is mapped
    // through ClrToDbType.
    Type type = Type.GetType(text, false, false);
    if (type != null) {
     dbType = ClrToDbType(type);
    }else {
     // Ordinals outside 1 to 37 give DbType.Object; for example "2" gives Int16.
     int ordinal = int.Parse(text);
     if (ordinal > 0 && ordinal < DbTypeByOrdinal.Length)
      dbType = DbTypeByOrdinal[ordinal];
     else
      dbType = DbType.Object;
    }
   }
  }
  return dbType;
 }
 /// <summary>
 /// Disposes a non-null item and sets the caller's variable to null, so a second call does nothing.
 /// </summary>
 internal static void DisposeAndClear<T>(ref T item) where T : class, IDisposable {
  if (item != null)
   item.Dispose();
  item = default(T);
 }
 /// <summary>
 /// Returns the comparison under any NotExpression wrappers, or null when the core is not a
 /// comparison.
 /// </summary>
 internal static ComparisonExpression FindComparison(Expression expression) {
  Expression operand = UnwrapFirstOperand(expression);
  if (operand != null && operand is ComparisonExpression)
   return (ComparisonExpression)operand;
  return null;
 }
 /// <summary>
 /// True when the character appears in one fixed set of operator characters.
 /// </summary>
 internal static bool IsOperatorChar(char character) {
  return StringTable.Get(20152).IndexOf(character) != -1;
 }
 /// <summary>
 /// Moves position past characters that are not ASCII digits 0 to 9. With "ab12c" from 0, position
 /// ends at 2.
 /// </summary>
 internal static void SkipNonDigits(string text, ref int position) {
  for (; position < text.Length && (text[position] < '0' || text[position] > '9'); position++);
 }
 /// <summary>
 /// Reads the ASCII digits starting at position and leaves position on the first non-digit. From 2
 /// in "ab12c" it returns "12" and position becomes 4; with no digits it returns an empty string.
 /// </summary>
 internal static string ReadDigits(string text, ref int position) {
  string digits = "";
  for (; position < text.Length && text[position] >= '0' && text[position] <= '9'; position++)
   digits += text[position];
  return digits;
 }
 /// <summary>
 /// Shows a modal dialog with a label, a text box and two buttons, and returns how it was closed.
 /// </summary>
 internal static DialogResult ShowInputDialog(string title, string prompt, ref string value) {
  Form form = new Form();
  Label label = new Label();
  TextBox textBox = new TextBox();
  Button okButton = new Button();
  Button cancelButton = new Button();
  form.Text = title;
  label.Text = prompt;
  textBox.Text = value;
  okButton.Text = StringTable.Get(20109);
  cancelButton.Text = StringTable.Get(20110);
  okButton.DialogResult = DialogResult.OK;
  cancelButton.DialogResult = DialogResult.Cancel;
  label.SetBounds(9, 20, 372, 13);
  textBox.SetBounds(12, 36, 372, 20);
  okButton.SetBounds(228, 72, 75, 23);
  cancelButton.SetBounds(309, 72, 75, 23);
  label.AutoSize = true;
  textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
  okButton.Anchor = AnchorStyles.Bottom|AnchorStyles.Right;
  cancelButton.Anchor = AnchorStyles.Bottom|AnchorStyles.Right;
  form.ClientSize = new Size(396, 107);
  form.Controls.AddRange(new Control[] {
   label,
   textBox,
   okButton,
   cancelButton
   });
  // This runs after the controls are added, so the auto-sized label has its measured width. The
  // width becomes the larger of 300 and the label's right edge plus 10.
  form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
  form.FormBorderStyle = FormBorderStyle.FixedDialog;
  form.StartPosition = FormStartPosition.CenterParent;
  form.MinimizeBox = false;
  form.MaximizeBox = false;
  form.AcceptButton = okButton;
  form.CancelButton = cancelButton;
  // AcceptButton and CancelButton let Enter and Escape close the dialog with OK or Cancel.
  DialogResult result = form.ShowDialog();
  // The text box content is written back whichever button closed the dialog, so callers must check
  // the result before using value.
  value = textBox.Text;
  form.Dispose();
  return result;
 }

 /// <summary>
 /// A Panel that draws a chosen border over its normal painting.
 /// </summary>
 [ToolboxItem(true)]
 internal class BorderPanel : Panel {
  private BorderStyleKind borderKind;
  [DefaultValue(BorderStyleKind.None)]
  internal BorderStyleKind BorderKind {
   get {
    return borderKind;
   }
   set {
    // Invalidate forces a repaint, so a change of style shows at once.
    borderKind = value;
    this.Invalidate();
   }
  }
  /// <summary>
  /// The base painting runs first, so the border is drawn on top of the background.
  /// </summary>
  protected override void OnPaint(PaintEventArgs e) {
   base.OnPaint(e);
   // Dotted and Dashed draw a flat single-line border in ControlDarkDark, and None draws nothing.
   if (BorderKind == BorderStyleKind.Dotted) {
    ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, SystemColors.ControlDarkDark, ButtonBorderStyle.Dotted);
    return;
   }
   if (BorderKind == BorderStyleKind.Dashed) {
    ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, SystemColors.ControlDarkDark, ButtonBorderStyle.Dashed);
    return;
   }
   if (BorderKind == BorderStyleKind.None)
    return;
   Border3DStyle style;
   switch (BorderKind) {
    case BorderStyleKind.Bump:
     style = Border3DStyle.Bump;
     break;
    case BorderStyleKind.Etched:
     style = Border3DStyle.Etched;
     break;
    case BorderStyleKind.Raised:
     style = Border3DStyle.Raised;
     break;
    case BorderStyleKind.Sunken:
     style = Border3DStyle.Sunken;
     break;
    // Flat, and any value outside the enum, draws a flat 3D border.
    default:
     style = Border3DStyle.Flat;
     break;
   }
   ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, style);
  }
  public BorderPanel() {
  }
  internal enum BorderStyleKind {
   None = 0,
   Dashed = 1,
   Dotted = 2,
   Bump = 3,
   Etched = 4,
   Flat = 5,
   Raised = 6,
   Sunken = 7
  }
 }

 /// <summary>
 /// The operations ApplySetOperation performs on its target list.
 /// </summary>
 internal enum SetOperation {
  Replace = 0,
  Intersect = 1,
  Union = 2,
  SymmetricDifference = 3,
  /// <summary>
  /// Nothing removes from the target every item in the source, and Difference replaces the target
  /// with the source items it lacked.
  /// </summary>
  Nothing = 4,
  Difference = 5
 }
}
