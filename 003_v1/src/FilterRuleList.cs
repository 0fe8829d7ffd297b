/*
 * Filter rules decide which metadata items of a given kind are kept, either by building a SQL
 * condition or by testing one item in memory. FilterRuleList holds the rules. BuildWhereClause
 * turns the rules whose Targets cover the requested kind into one condition, with non-inverted
 * rules as alternatives to include and inverted rules as exclusions. AppliesTo applies the same
 * include-then-exclude logic to one item's alias and name. FilterRule carries one rule's settings
 * and starts from values that both methods treat as matching anything.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The list is ordered, but only the first include pass and the exclude pass of each method read
/// it. Within a pass, order only decides which rule stops the AppliesTo loop early.
/// </summary>
internal sealed class FilterRuleList : List<FilterRule> {
    /// <summary>
    /// Appends a rule with default settings and returns it so the caller can fill it in. Until then
    /// it matches every name for the default kinds.
    /// </summary>
    public FilterRule AddRule() {
        FilterRule rule = new FilterRule();
        this.Add(rule);
        return rule;
    }

    /// <summary>
    /// Same as AddRule, but at a position. List&lt;T&gt;.Insert throws ArgumentOutOfRangeException
    /// when index is below zero or above Count.
    /// </summary>
    public FilterRule InsertRule(int index) {
        FilterRule rule = new FilterRule();
        this.Insert(index, rule);
        return rule;
    }

    /// <summary>
    /// Rewrites a rule pattern for the SQL text. Each of the two LIKE wildcard characters becomes
    /// the given replacement string. Text inside [ ] or " " is copied without its delimiters and
    /// without wildcard conversion, so a wildcard written there stays literal.
    /// </summary>
    private string ConvertPattern(string singleReplacement, string multiReplacement, string pattern) {
        StringBuilder builder = new StringBuilder();
        int index = 0;
        while (index < pattern.Length) {
            char current = pattern[index];
            if (current == SqlHelpers.LikeSingleWildcard) {
                builder.Append(singleReplacement);
            }
            else if (current == SqlHelpers.LikeMultiWildcard) {
                builder.Append(multiReplacement);
            }
            else if (current == '[') {
                index += 1;
                while (index < pattern.Length) {
                    if (pattern[index] == ']') {
                        break;
                    }
                    builder.Append(pattern[index]);
                    index += 1;
                }
            }
            else if (current == '\"') {
                index += 1;
                while (index < pattern.Length) {
                    if (pattern[index] == '\"') {
                        break;
                    }
                    builder.Append(pattern[index]);
                    index += 1;
                }
            }
            else {
                builder.Append(pattern[index]);
            }
            index += 1;
        }
        // Single quotes are doubled after the conversion, so quotes from the replacement strings
        // are doubled too. For example, O'Neil becomes O''Neil.
        return builder.ToString().Replace("'", "''");
    }

    /// <summary>
    /// Builds a condition for the items of one kind. Only rules whose Targets contain every bit of
    /// kind take part. Non-inverted rules are joined into includes, and inverted rules into
    /// excludes. An empty string means no condition at all, not "match nothing".
    /// </summary>
    internal string BuildWhereClause(MetadataCache metadata, string typeColumn, string memberColumn, Options kind, string singleWildcard, string multiWildcard) {
        string excludes = "";
        string includes = "";
        // Fetched once and used only for the case-insensitive comparisons below.
        string upperFunction = metadata.DatabaseSource.GetUpperCaseFunctionName();
        string condition;
        string typeCondition;
        string memberCondition;
        for (int i = 0; i < this.Count; i++) {
            FilterRule rule = this[i];
            // Inverted rules are left to the second loop, so the include and exclude groups stay
            // separate whatever their order in the list.
            if (((rule.Targets & kind) == kind) && !rule.Inverted) {
                typeCondition = "";
                // A null or empty name, or one equal to the lone single wildcard, adds no
                // condition for that column. A rule with neither name set adds nothing to
                // includes, rather than matching everything.
                if (!string.IsNullOrEmpty(rule.TypeName) && (rule.TypeName != SqlHelpers.LikeSingleWildcard.ToString())) {
                    if (rule.ExactTypeMatch) {
                        typeCondition = string.Concat(new string[] { StringTable.cup(23448), typeColumn, StringTable.cup(19540), this.ConvertPattern(singleWildcard, multiWildcard, rule.TypeName), StringTable.cup(19548) });
                    }
                    else {
                        // When the match is not exact, the upper-case function wraps both the
                        // column and the converted pattern, so case is ignored on both sides.
                        typeCondition = string.Concat(new string[] { StringTable.cup(23448), upperFunction, StringTable.cup(23448), typeColumn, StringTable.cup(19545), upperFunction, StringTable.cup(19873), this.ConvertPattern(singleWildcard, multiWildcard, rule.TypeName), StringTable.cup(19874) });
                    }
                }
                memberCondition = "";
                if (!string.IsNullOrEmpty(rule.MemberName) && (rule.MemberName != SqlHelpers.LikeSingleWildcard.ToString())) {
                    if (rule.ExactMemberMatch) {
                        memberCondition = string.Concat(new string[] { StringTable.cup(23448), memberColumn, StringTable.cup(19540), this.ConvertPattern(singleWildcard, multiWildcard, rule.MemberName), StringTable.cup(19548) });
                    }
                    else {
                        memberCondition = string.Concat(new string[] { StringTable.cup(23448), upperFunction, StringTable.cup(23448), memberColumn, StringTable.cup(19545), upperFunction, StringTable.cup(19873), this.ConvertPattern(singleWildcard, multiWildcard, rule.MemberName), StringTable.cup(19874) });
                    }
                }
                // When both parts exist they are combined inside one pair of outer delimiters.
                // This keeps them grouped before the rule is joined to others.
                if ((typeCondition != "") && (memberCondition != "")) {
                    condition = string.Concat(new string[] { StringTable.cup(23448), typeCondition, StringTable.cup(19886), memberCondition, StringTable.cup(23540) });
                }
                else if (typeCondition != "") {
                    condition = typeCondition;
                }
                else if (memberCondition != "") {
                    condition = memberCondition;
                }
                else {
                    condition = "";
                }
                if (condition != "") {
                    if (includes != "") {
                        // The separator goes in only between conditions, so a single rule produces
                        // no leading joiner.
                        includes = includes + StringTable.cup(19894);
                    }
                    includes = includes + condition;
                }
            }
        }
        // Mirrors the first loop for inverted rules, using the negated comparison strings and a
        // different joiner between rules.
        for (int i = 0; i < this.Count; i++) {
            FilterRule rule = this[i];
            if (((rule.Targets & kind) == kind) && rule.Inverted) {
                typeCondition = "";
                if (!string.IsNullOrEmpty(rule.TypeName) && (rule.TypeName != SqlHelpers.LikeSingleWildcard.ToString())) {
                    if (rule.ExactTypeMatch) {
                        typeCondition = string.Concat(new string[] { StringTable.cup(23448), typeColumn, StringTable.cup(19891), this.ConvertPattern(singleWildcard, multiWildcard, rule.TypeName), StringTable.cup(19548) });
                    }
                    else {
                        typeCondition = string.Concat(new string[] { StringTable.cup(23448), upperFunction, StringTable.cup(23448), typeColumn, StringTable.cup(19847), upperFunction, StringTable.cup(19873), this.ConvertPattern(singleWildcard, multiWildcard, rule.TypeName), StringTable.cup(19874) });
                    }
                }
                memberCondition = "";
                if (!string.IsNullOrEmpty(rule.MemberName) && (rule.MemberName != SqlHelpers.LikeSingleWildcard.ToString())) {
                    if (rule.ExactMemberMatch) {
                        memberCondition = string.Concat(new string[] { StringTable.cup(23448), memberColumn, StringTable.cup(19891), this.ConvertPattern(singleWildcard, multiWildcard, rule.MemberName), StringTable.cup(19548) });
                    }
                    else {
                        memberCondition = string.Concat(new string[] { StringTable.cup(23448), upperFunction, StringTable.cup(23448), memberColumn, StringTable.cup(19847), upperFunction, StringTable.cup(19873), this.ConvertPattern(singleWildcard, multiWildcard, rule.MemberName), StringTable.cup(19874) });
                    }
                }
                if ((typeCondition != "") && (memberCondition != "")) {
                    condition = string.Concat(new string[] { StringTable.cup(23448), typeCondition, StringTable.cup(19886), memberCondition, StringTable.cup(23540) });
                }
                else if (typeCondition != "") {
                    condition = typeCondition;
                }
                else if (memberCondition != "") {
                    condition = memberCondition;
                }
                else {
                    condition = "";
                }
                if (condition != "") {
                    if (excludes != "") {
                        excludes = excludes + StringTable.cup(19851);
                    }
                    excludes = excludes + condition;
                }
            }
        }
        // With both groups present, the includes and excludes are joined under one outer grouping.
        // With one group present, it is returned bare.
        if ((includes != "") && (excludes != "")) {
            return string.Concat(new string[] { StringTable.cup(23448), includes, StringTable.cup(19886), excludes, StringTable.cup(23540) });
        }
        else if (includes != "") {
            return includes;
        }
        else if (excludes != "") {
            return excludes;
        }
        else {
            return "";
        }
    }

    /// <summary>
    /// Decides in memory whether one item passes the rules for its own kind. The type pattern is
    /// checked against item.Alias.Text and the member pattern against item.Name.Text.
    /// </summary>
    internal bool AppliesTo(LinkedDataItem item) {
        // An empty list filters nothing.
        if (this.Count <= 0) {
            return true;
        }
        string pattern;
        Options kind;
        if (item is FieldItem) {
            kind = Options.Field;
        }
        else if (item is LinkItem) {
            kind = Options.Link;
        }
        else if (item is ProcedureField) {
            kind = Options.ProcedureField;
        }
        else if (item is MetadataSynonym) {
            kind = Options.Synonym;
        }
        else {
            return true;
        }
        // ruleFound records that at least one rule of this kind exists; matched records whether the
        // last rule checked matched. The first match ends the loop, so matched stays true only when
        // some rule matched.
        bool matched = false;
        bool ruleFound = false;
        for (int i = 0; i < this.Count; i++) {
            FilterRule rule = this[i];
            if (!rule.Inverted && ((rule.Targets & kind) == kind)) {
                ruleFound = true;
                pattern = rule.TypeName;
                // A rule's type part counts as matched when it is empty or the lone single
                // wildcard. Only otherwise is SqlHelpers.MatchesPattern consulted.
                matched = string.IsNullOrEmpty(pattern) || (pattern == SqlHelpers.LikeSingleWildcard.ToString());
                if (!matched) {
                    matched = SqlHelpers.MatchesPattern(pattern, item.Alias.Text, rule.ExactTypeMatch);
                }
                // The member part is tested only after the type part matched, so a rule matches
                // only when both parts do.
                if (matched) {
                    pattern = rule.MemberName;
                    matched = string.IsNullOrEmpty(pattern) || (pattern == SqlHelpers.LikeSingleWildcard.ToString());
                    if (!matched) {
                        matched = SqlHelpers.MatchesPattern(pattern, item.Name.Text, rule.ExactMemberMatch);
                    }
                }
                if (matched) {
                    break;
                }
            }
        }
        // If any include rule exists for this kind and none matched, the item is rejected without
        // looking at exclusions.
        if (ruleFound && !matched) {
            return false;
        }
        // Both flags are reset so the exclude pass is judged only on inverted rules.
        matched = false;
        ruleFound = false;
        for (int i = 0; i < this.Count; i++) {
            FilterRule rule = this[i];
            if (rule.Inverted && ((rule.Targets & kind) == kind)) {
                ruleFound = true;
                pattern = rule.TypeName;
                matched = string.IsNullOrEmpty(pattern) || (pattern == SqlHelpers.LikeSingleWildcard.ToString());
                if (!matched) {
                    matched = SqlHelpers.MatchesPattern(pattern, item.Alias.Text, rule.ExactTypeMatch);
                }
                if (matched) {
                    pattern = rule.MemberName;
                    matched = string.IsNullOrEmpty(pattern) || (pattern == SqlHelpers.LikeSingleWildcard.ToString());
                    if (!matched) {
                        matched = SqlHelpers.MatchesPattern(pattern, item.Name.Text, rule.ExactMemberMatch);
                    }
                }
                if (matched) {
                    break;
                }
            }
        }
        // Any matching exclude rule rejects the item. Example: an include rule whose TypeName is
        // Orders, and an exclude rule whose MemberName is Id with TypeName left at its default.
        // For an item aliased Orders and named Id, if MatchesPattern accepts both names, the first
        // pass passes and the second matches, so the item is rejected.
        if (ruleFound) {
            return !matched;
        }
        else {
            return true;
        }
    }
}

/// <summary>
/// One filter rule: which kinds it targets, type and member name patterns with exact or
/// case-insensitive matching, and whether it includes or excludes.
/// </summary>
internal sealed class FilterRule {
    /// <summary>
    /// Starts as SqlHelpers.DefaultKind. ToString shows the single default label only when Targets
    /// equals this value exactly.
    /// </summary>
    private Options targets = SqlHelpers.DefaultKind;
    
    private string typeName;
    
    /// <summary>
    /// Both exact flags start true, which agrees with the DefaultValue attributes on their
    /// properties.
    /// </summary>
    private bool exactTypeMatch = true;
    
    private string memberName;
    
    private bool exactMemberMatch = true;
    
    /// <summary>
    /// False makes the rule an inclusion. True makes it an exclusion in both BuildWhereClause and
    /// AppliesTo.
    /// </summary>
    private bool inverted;
    
    [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.EnumConverter))]
    public Options Targets {
        get {
            return this.targets;
        }
        set {
            this.targets = value;
        }
    }
    
    internal string TypeName {
        get {
            return this.typeName;
        }
        set {
            this.typeName = value;
        }
    }
    
    internal string MemberName {
        get {
            return this.memberName;
        }
        set {
            this.memberName = value;
        }
    }
    
    internal bool Inverted {
        get {
            return this.inverted;
        }
        set {
            this.inverted = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(true)]
    internal bool ExactTypeMatch {
        get {
            return this.exactTypeMatch;
        }
        set {
            this.exactTypeMatch = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(true)]
    internal bool ExactMemberMatch {
        get {
            return this.exactMemberMatch;
        }
        set {
            this.exactMemberMatch = value;
        }
    }

    /// <summary>
    /// Both names start as the lone single wildcard. BuildWhereClause and AppliesTo both treat that
    /// value as matching anything.
    /// </summary>
    public FilterRule() {
        this.typeName = SqlHelpers.LikeSingleWildcard.ToString();
        this.memberName = SqlHelpers.LikeSingleWildcard.ToString();
    }
    
    /// <summary>
    /// Builds a readable summary: a prefix that depends on Inverted, then the type name and a
    /// separator, then the member name or fallback text, then the targets in delimiters.
    /// </summary>
    public override string ToString() {
        StringBuilder output = new StringBuilder();
        StringBuilder targetsText = new StringBuilder();
        if (this.Inverted) {
            output.Append(StringTable.cup(19856));
        }
        else {
            output.Append(StringTable.cup(19863));
        }
        // An empty type name is left out along with its separator. An empty member name is
        // replaced by fixed text instead.
        if (!string.IsNullOrEmpty(this.TypeName)) {
            output.Append(this.TypeName + StringTable.cup(23484));
        }
        if (!string.IsNullOrEmpty(this.MemberName)) {
            output.Append(this.MemberName);
        }
        else {
            output.Append(StringTable.cup(20149));
        }
        if (this.Targets == SqlHelpers.DefaultKind) {
            targetsText.Append(StringTable.cup(23399));
        }
        else {
            // Each target flag that is set adds its own label, with a separator placed only
            // between labels.
            if ((this.Targets & Options.Field) == Options.Field) {
                targetsText.Append(StringTable.cup(19869));
            }
            if ((this.Targets & Options.Link) == Options.Link) {
                if (targetsText.Length > 0) {
                    targetsText.Append(StringTable.cup(23542));
                }
                targetsText.Append(StringTable.cup(19871));
            }
            if ((this.Targets & Options.ProcedureField) == Options.ProcedureField) {
                if (targetsText.Length > 0) {
                    targetsText.Append(StringTable.cup(23542));
                }
                targetsText.Append(StringTable.cup(19865));
            }
            if ((this.Targets & Options.Synonym) == Options.Synonym) {
                if (targetsText.Length > 0) {
                    targetsText.Append(StringTable.cup(23542));
                }
                targetsText.Append(StringTable.cup(19867));
            }
        }
        output.Append(StringTable.cup(23448));
        output.Append(targetsText);
        output.Append(StringTable.cup(23540));
        return output.ToString();
    }

    /// <summary>
    /// Copies all six settings from another FilterRule. Any other object, including null, leaves
    /// this rule unchanged without an error. The name strings are shared, which is harmless because
    /// strings are immutable.
    /// </summary>
    internal void CopyFrom(object source) {
        if (source is FilterRule) {
            this.targets = ((FilterRule)(source)).Targets;
            this.typeName = ((FilterRule)(source)).TypeName;
            this.exactTypeMatch = ((FilterRule)(source)).ExactTypeMatch;
            this.memberName = ((FilterRule)(source)).MemberName;
            this.exactMemberMatch = ((FilterRule)(source)).ExactMemberMatch;
            this.inverted = ((FilterRule)(source)).Inverted;
        }
    }
}
