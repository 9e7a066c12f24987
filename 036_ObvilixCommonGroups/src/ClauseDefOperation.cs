/*
 * Translates clause operations to and from positions in per-type tables of localized operator
 * labels, so that a clause's comparison can be shown as text. GetOperationStrings picks the table
 * for the clause's type. GetOperation picks the slot for the clause's operation flags, and
 * GetClauseOperation turns a slot back into an operation. ComparisonStrings loads the labels from
 * the console resources.
 */
using System;
using System.Text;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    public static class ClauseDefOperation
    {
        /// <summary>
        /// Indexes 0 to 5 line up with GetOperation below, so index 2 gives GreaterThan and
        /// GetOperation turns that back into entry 2. The values -1, 0 and 6 give None, and any
        /// other index gives Evaluate.
        /// </summary>
        public static EClauseOperations GetClauseOperation(int index)
        {
            switch (index)
            {
                case -1: return EClauseOperations.None;
                case 0: return EClauseOperations.None;
                case 1: return EClauseOperations.UserDefinedRegExp;
                case 2: return EClauseOperations.GreaterThan;
                case 3: return EClauseOperations.GreaterThanOrEqualTo;
                case 4: return EClauseOperations.LesserThan;
                case 5: return EClauseOperations.LesserThanOrEqualTo;
                case 6: return EClauseOperations.None;

                default: return EClauseOperations.Evaluate;
            }
        }

        /// <summary>
        /// Each table has seven slots in a shared order: equal or match, not equal or not match,
        /// greater or after, greater-or-equal or on-or-after, less or before, less-or-equal or
        /// on-or-before, and regular-expression match. An empty string marks an operation the type
        /// lacks.
        /// </summary>
        public static string[] NumericOperations = new string[] { ComparisonStrings.sNumEqual, ComparisonStrings.sNumNotEqual, ComparisonStrings.sNumGreater, ComparisonStrings.sNumGreaterEqual, ComparisonStrings.sNumLess, ComparisonStrings.sNumLessEqual, "" };
        public static string[] BoolOperations = new string[] { ComparisonStrings.sNumEqual, "", "", "", "", "", "" };
        public static string[] StringOperations = new string[] { ComparisonStrings.sStringMatch, ComparisonStrings.sStringNotMatch, "", "", "", "", ComparisonStrings.sStringMatchRegExpr };
        public static string[] DateOperations = new string[] { ComparisonStrings.sDateOn, ComparisonStrings.sDateNotOn, ComparisonStrings.sDateAfter, ComparisonStrings.sDateOnAfter, ComparisonStrings.sDateBefore, ComparisonStrings.sDateOnBefore, "" };
        public static string[] VersionOperations = new string[] { ComparisonStrings.sNumEqual, ComparisonStrings.sNumNotEqual, ComparisonStrings.sNumGreater, ComparisonStrings.sNumGreaterEqual, ComparisonStrings.sNumLess, ComparisonStrings.sNumLessEqual, "" };
        public static string[] ProductOperations = new string[] { ComparisonStrings.sNumEqual, "", "", "", "", "", "" };
        /// <summary>
        /// Rows run numeric, bool, string, version, date, product, so version comes before date
        /// here, unlike the declaration order above.
        /// </summary>
        public static string[][] OperationString = new string[6][] {NumericOperations, BoolOperations, StringOperations, 
                VersionOperations, DateOperations, ProductOperations};
        
        /// <summary>
        /// Picks the table for the clause's type, then the entry for its operation.
        /// </summary>
        public static string GetOperation(Clause clause)
        {
            return GetOperation(GetOperationStrings(clause), clause);
        }

        public static string GetOperation(string[] operationStrings, Clause clause)
        {
            // A regular-expression clause uses slot 6 whatever its operation flags are.
            if (clause is RegExpClause)
            {
                return operationStrings[6];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.GreaterThanOrEqualTo))
            {
                return operationStrings[3];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.LesserThanOrEqualTo))
            {
                return operationStrings[5];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.UserDefinedRegExp))
            {
                return operationStrings[1];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.None))
            {
                return operationStrings[0];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.GreaterThan))
            {
                return operationStrings[2];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.LesserThan))
            {
                return operationStrings[4];
            }
            // Reached only when none of the flag tests above match, and callers then get null.
            return null;
        }

        private static bool IsOperation(EClauseOperations operation, EClauseOperations desired)
        {
            // This is a flag test that is true when every bit of desired is set in operation.
            // GetOperation stops at the first hit and tests the or-equal forms first, so a value
            // holding bits of several operations yields the earliest one in that order.
            return (operation & desired) == desired;
        }

        /// <summary>
        /// Integer and decimal clauses share the numeric table, and any clause type not listed here
        /// gets null.
        /// </summary>
        public static string[] GetOperationStrings(Clause clause)
        {
            if (clause is StringClause)
                return ClauseDefOperation.StringOperations;
            else if (clause is IntClause || clause is DecimalClause)
                return ClauseDefOperation.NumericOperations;
            else if (clause is VersionClause)
                return ClauseDefOperation.VersionOperations;
            else if (clause is ProductClause)
                return ClauseDefOperation.ProductOperations;
            else if (clause is DateTimeClause)
                return ClauseDefOperation.DateOperations;
            else if (clause is BoolClause)
                return ClauseDefOperation.BoolOperations;
            return null;
        }
    }

    /// <summary>
    /// Localized operator, connective and boolean labels, each read from the console resources once
    /// when the type is first used. The tables in ClauseDefOperation hold the values read at their
    /// own initialization.
    /// </summary>
    public static class ComparisonStrings
    {
        public static string sAND = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_AND");
        public static string sOR = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_OR");
        public static string sBoolTrue = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_True");
        public static string sBoolFalse = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_False");

        public static string sStringMatchRegExpr = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_MatchRegex");
        public static string sStringMatch = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_Matches");
        public static string sStringNotMatch = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_DoesntMatch");

        public static string sNumEqual = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_Equals");
        public static string sNumNotEqual = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_notEqual");
        public static string sNumLess = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_Less");
        public static string sNumLessEqual = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_LessOrEqual");
        public static string sNumGreater = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_Greater");
        public static string sNumGreaterEqual = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_GreaterOrEqual");

        public static string sDateOn = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_OccursOn");
        public static string sDateNotOn = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_DoesntOccurOn");
        public static string sDateBefore = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_OccursBefore");
        public static string sDateOnBefore = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_OccursOnorBefore");
        public static string sDateAfter = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_OccursAfter");
        public static string sDateOnAfter = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_OccursOnorAfter");
        /// <summary>
        /// These labels for relative date phrases do not appear in any of the operation tables
        /// above.
        /// </summary>
        public static string sDateToday = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_Today");
        public static string sDateTodayNext = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_TheNext");
        public static string sDateTodayPrev = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_ThePrevious");
        public static string sDateDays = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_af_Days");
    }
}
