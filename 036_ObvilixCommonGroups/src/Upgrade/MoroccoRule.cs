/*
 * Holds a rule read from older serialized data (a list of clause definitions, a name and a
 * name-generation flag) and rebuilds it as a Rule or PublicRule through a GroupManagerFactoryBase.
 * The ISerializable constructor reads the stored field keys, and GetObjectData writes the same
 * keys back. CreateClause turns each non-null clause definition into a factory clause: it picks
 * the factory method from the definition's runtime type and maps the operation with
 * GenerateClauseOperation. FindRule lets a freshly built rule be swapped for an equivalent one
 * already in a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using System.Runtime.Serialization;

namespace Obvilix.Common.Groups.Upgrade
{
    [Serializable]
    class MoroccoRule : ISerializable 
    {
        /// <summary>
        /// Both ToRule overloads skip null entries, but a null list makes their foreach throw.
        /// </summary>
        public List<ClauseDefinition> Clauses;
        public string Name;
        public bool GenerateName;

        /// <summary>
        /// Builds an unnamed rule, so Name and GenerateName are not carried over here.
        /// </summary>
        public Rule ToRule(GroupManagerFactoryBase factory)
        {
            Rule rule = factory.CreateRule();

            foreach (ClauseDefinition def in Clauses)
            {
                if (def != null)
                {
                    Clause c = CreateClause(def, factory);
                    rule.Add(c);
                }
            }

            return rule;
        }

        /// <summary>
        /// The result is a PublicRule even though the return type is Rule. When a non-null rules
        /// list is given, an existing rule with the same clauses is returned in place of the new
        /// one, and the new rule's name is then discarded.
        /// </summary>
        public Rule ToRule(GroupManagerFactoryBase factory, List<PublicRule> rules)
        {
            PublicRule rule = factory.CreatePublicRule();
            rule.Name = Name;
            rule.GenerateName = GenerateName;
            foreach (ClauseDefinition def in Clauses)
            {
                if (def != null)
                {
                    Clause c = CreateClause(def, factory);
                    rule.Add(c);
                }
            }

            if (rules != null)
            {
                rule = FindRule(rules, rule);
            }

            return rule;
        }

        /// <summary>
        /// Returns the first rule in rules that has as many clauses as match and whose every clause
        /// match contains; otherwise it returns match itself, and names are never compared. For
        /// example, a stored rule with clauses {A, B} is returned for a match built as {B, A}, but
        /// not for {A} or for {A, B, C}.
        /// </summary>
        public static PublicRule FindRule(List<PublicRule> rules, PublicRule match)
        {
            foreach (PublicRule rule in rules)
            {
                // If the rule counts match
                if (rule.Count == match.Count)
                {
                    // Assume they match
                    bool ruleMatches = true;

                    // Check each clause
                    foreach (Clause clause in rule)
                    {
                        // However if any clause fails, they really don't
                        if (!match.Contains(clause))
                        {
                            ruleMatches = false;
                            break;
                        }
                    }

                    // If they did match, return the rule
                    if (ruleMatches)
                    {
                        return rule;
                    }
                }
            }

            // We didn't find one, so return the one we passed in
            return match;
        }

        private StatusItemId FindStatusItem(List<Loadin> loadins, string statusItemId)
        {
            foreach (Loadin loadin in loadins)
            {
                foreach (StatusItemInfo info in loadin.StatusInfo)
                {
                    // Ids are compared by their string form, so the id must be written exactly as
                    // StatusItemId.ToString produces it; an id found in no loadin throws.
                    if (info.StatusItemId.ToString().Equals(statusItemId))
                    {
                        return info.StatusItemId;
                    }
                }
            }

            throw new Exception("Invalid status item id: " + statusItemId);
        }

        private EClauseOperations GenerateClauseOperation(ClauseDefinition def)
        {
            switch (def.m_CDO_Enum)
            {
                case ClauseDefOperation_Enum.CDO_Equals:
                // A regular-expression match is stored with the Equals operation, and CreateClause
                // tells it apart by checking m_CDO_Enum again and calling CreateRegExpClause.
                case ClauseDefOperation_Enum.CDO_MatchesRegularExpr:
                    return EClauseOperations.Equals;
                case ClauseDefOperation_Enum.CDO_NotEquals:
                    return EClauseOperations.NotEquals;
                case ClauseDefOperation_Enum.CDO_Greater:
                    return EClauseOperations.Greater;
                case ClauseDefOperation_Enum.CDO_GreaterOrEquals:
                    return EClauseOperations.GreaterOrEquals;
                case ClauseDefOperation_Enum.CDO_Less:
                    return EClauseOperations.Less;
                case ClauseDefOperation_Enum.CDO_LessOrEquals:
                    return EClauseOperations.LessOrEquals;
                default:
                    throw new Exception("Invalid clause operation: " + def.m_CDO_Enum);
            }
        }

        private Clause CreateClause(ClauseDefinition def, GroupManagerFactoryBase factory)
        {
            Tracing tracer = new Tracing("CoreServer", "WksGrpManServer");

            Clause c = null;
            StatusItemId statusItemId;
            EClauseOperations clauseOperation;

            statusItemId = new StatusItemId(def.m_ProductId, def.m_strItemInfoId);

            tracer.Trace(String.Format("Creating clause for StatusItem {{{0}, {1}}}", statusItemId.ProductId, statusItemId));

            // The operation is mapped before the type dispatch, so an unsupported operation throws
            // before any factory call.
            clauseOperation = GenerateClauseOperation(def);

            if (def is VersionClauseDef)
            {
                VersionClauseDef versionDef = (VersionClauseDef)def;
                c = factory.CreateVersionClause(statusItemId, clauseOperation, new VersionNumber(versionDef.m_sValue));
            }
            else if (def is StringClauseDef)
            {
                StringClauseDef stringDef = (StringClauseDef)def;
		        // The flags combine bitwise: with m_bMatchCase and m_bWholeWord set and
		        // m_bGetColumnDisplayString clear, options is MatchCase | WholeWord.
		        EStringCompareOptions options = 0;
                options |= (stringDef.m_bMatchCase) ? EStringCompareOptions.MatchCase : 0;
                options |= (stringDef.m_bWholeWord) ? EStringCompareOptions.WholeWord : 0;
                options |= (stringDef.m_bGetColumnDisplayString) ? EStringCompareOptions.DisplayedValue : 0;

                if (ClauseDefOperation_Enum.CDO_MatchesRegularExpr == def.m_CDO_Enum)
                {
                    c = factory.CreateRegExpClause(statusItemId, clauseOperation, stringDef.m_sValue, options);
                }
                else
                {	
                    c = factory.CreateStringClause(statusItemId, clauseOperation, stringDef.m_sValue, options);
                }
            }
            else if (def is DateTimeClauseDef)
            {
                DateTimeClauseDef dateDef = (DateTimeClauseDef)def;

                if (dateDef.IsAbsoluteDate())
                {
                     c = factory.CreateDateTimeClause(statusItemId, clauseOperation, dateDef.m_dtDate);
                }
                else if (dateDef.m_sDelay == ComparisonStrings.sDateTodayNext)
                {
                    // A relative date becomes a whole-day offset: an m_iDelay of 3 gives +3 days
                    // here and -3 days for the previous-days string below. If m_sDelay matches
                    // neither string, c stays null and null is returned.
                    c = factory.CreateDateTimeRelativeClause(statusItemId, clauseOperation, new TimeSpan(dateDef.m_iDelay, 0, 0, 0));
                }
                else if (dateDef.m_sDelay == ComparisonStrings.sDateTodayPrev)
                {
                    c = factory.CreateDateTimeRelativeClause(statusItemId, clauseOperation, new TimeSpan(-dateDef.m_iDelay, 0, 0, 0));
                }
            }
            else if (def is BoolClauseDef)
            {
                BoolClauseDef boolDef = (BoolClauseDef)def;
                c = factory.CreateBoolClause(statusItemId, clauseOperation, boolDef.m_bValue);
            }
            else if (def is NumericClauseDef)
            {
                NumericClauseDef numericDef = (NumericClauseDef)def;

                // The stored text decides the numeric kind: "2.5" contains a dot and uses m_dValue
                // for a decimal clause, while "10" uses m_iValue for an int clause.
                if (numericDef.m_sValue.IndexOf('.') != -1)
                {
                    c = factory.CreateDecimalClause(statusItemId, clauseOperation, numericDef.m_dValue);
                }
                else
                {
                    c = factory.CreateIntClause(statusItemId, clauseOperation, numericDef.m_iValue);
                }
            }
            else if (def is ProductClauseDef)
            {
                // Only the product id and the operation are used here; the item info id is
                // ignored.
                c = factory.CreateProductClause(statusItemId.ProductId, clauseOperation);
            }
            else
            {
                throw new Exception("Undefined clause type: " + def.GetType().Name);
            }

            return c;
        }

        public MoroccoRule(SerializationInfo info, StreamingContext context)
        {
            // The keys are the stored field names and must match the data exactly, because
            // SerializationInfo.GetValue throws for a missing key.
            Clauses = (List<ClauseDefinition>)info.GetValue("m_ClauseDefList", typeof(List<ClauseDefinition>));
            Name = (string)info.GetValue("m_sName", typeof(string));
            GenerateName = (bool)info.GetValue("m_bGenerateName", typeof(bool));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // This writes the same keys the constructor reads, so the constructor can read back
            // what this method writes.
            info.AddValue("m_ClauseDefList", Clauses, typeof(List<ClauseDefinition>));
            info.AddValue("m_sName", Name, typeof(string));
            info.AddValue("m_bGenerateName", GenerateName, typeof(bool));
        }
    }
}
