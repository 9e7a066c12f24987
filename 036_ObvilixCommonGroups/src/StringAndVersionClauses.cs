/*
 * Provides clauses that compare a workstation status value as text, as a regular expression, or as
 * a version number. StringClause gets its text from the display-string delegate when one is set,
 * and otherwise from the raw status value. Unless MatchCase is set, both sides are lowercased.
 * RegExpClause reuses that text and only reports whether the pattern matches. VersionClause parses
 * the status value into a VersionNumber and combines the equal, greater and less tests according
 * to the clause's operation.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    [Serializable]
    [DataContract]
    public class StringClause : Clause
    {
        /// <summary>
        /// NonSerialized, so a deserialized clause has no display handler and falls back to the raw
        /// value's ToString.
        /// </summary>
        [NonSerialized]
        private GetDisplayStringDelegate m_DisplayStringHandler;

        internal GetDisplayStringDelegate DisplayStringHandler
        {
            get
            {
                return m_DisplayStringHandler;
            }

            set
            {
                m_DisplayStringHandler = value;
            }
        }

        public bool MatchWholeWord
        {
            get { return HasOption(EStringCompareOptions.MatchWholeWord); }
        }

        public bool MatchCase
        {
            get { return HasOption(EStringCompareOptions.MatchCase); }
        }

        public bool LookupString
        {
            get { return HasOption(EStringCompareOptions.DoLookup); }
        }

        private EStringCompareOptions m_Options;

        /// <summary>
        /// Holds EStringCompareOptions flags. Each of the three boolean properties above tests one
        /// flag.
        /// </summary>
        [DataMember]
        protected EStringCompareOptions Options
        {
            get
            {
                return m_Options;
            }

            set
            {
                m_Options = value;
            }
        }

        protected string CompareString
        {
            get
            {
                return CompareValue.ToString();
            }
        }

        /// <summary>
        /// When case does not matter, the stored comparison value is lowercased here and the status
        /// value is lowercased in Evaluate. This way a substring or equality test ignores case on
        /// both sides.
        /// </summary>
        internal StringClause(StatusItemId statusItem, EClauseOperations operation, string value,
            EStringCompareOptions options)
            : base(statusItem, operation, value)
        {
            Options = options;
            if (!MatchCase)
            {
                CompareValue = value.ToLower();
            }
        }

        /// <summary>
        /// Returns false when no value is available. For example, with compare text "abc", no
        /// options and status "xABCy", both sides become lowercase and "xabcy" contains "abc", so
        /// the result is true. Any operation other than Equals gets the negated result.
        /// </summary>
        public override bool Evaluate(Obvilix.Console.SDK.WorkstationStatus status)
        {
            string val = GetStringValue(status);
            if (val == null)
            {
                return false;
            }
            if (!MatchCase)
            {
                val = val.ToLower();
            }
            if (PerformOperation(EClauseOperations.Equals))
            {
                return this.Compare(val);
            }
            // Compare returns true if the string compares, and we want this to be equal to the negation of the above
            return !this.Compare(val);
        }

        /// <summary>
        /// If a display handler is set, its result is used and null is returned for a missing
        /// value. The raw status value is used only when no handler is set.
        /// </summary>
        protected string GetStringValue(WorkstationStatus status)
        {
            if (DisplayStringHandler == null)
            {
                var value = GetValue(status);
                if (value == null)
                {
                    return null;
                }
                return value.ToString();
            }
            return DisplayStringHandler(StatusItem, status);
        }

        /// <summary>
        /// With MatchWholeWord the whole value must equal the comparison text. Without it, the
        /// comparison text only has to occur somewhere in the value.
        /// </summary>
        private bool Compare(string value)
        {
            return MatchWholeWord ? CompareValue.Equals(value) : value.Contains(CompareString);
        }
        
        /// <summary>
        /// All bits of the option must be set, not just one of them.
        /// </summary>
        private bool HasOption(EStringCompareOptions option)
        {
            return (Options & option) == option;
        }
    }

    [Serializable]
    public class RegExpClause : StringClause
    {
        /// <summary>
        /// Built once in the constructor from the original pattern, not from the lowercased
        /// CompareValue. Case-insensitivity comes from RegexOptions.IgnoreCase.
        /// </summary>
        protected Regex Expression { get; set; }

        internal RegExpClause(StatusItemId statusItem, EClauseOperations operation, string value,
            EStringCompareOptions options)
            : base(statusItem, operation, value, options)
        {
            RegexOptions reOptions = MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
            try
            {
                // An invalid pattern makes the Regex constructor throw ArgumentException. If the
                // adjusted pattern is also invalid, the second exception reaches the caller.
                Expression = new Regex(value, reOptions);
            }
            catch (ArgumentException)
            {
                // Backwards support: convert *.prc to standard .*\.prc and try again.
                string stdValue = ConvertToStdPatternFormat(value);
                Expression = new Regex(stdValue, reOptions);
            }
        }

        /// <summary>
        /// Prepends a "." when the pattern does not already start with one. For example, "*.prc"
        /// becomes ".*.prc", where ".*" is a valid regex wildcard.
        /// </summary>
        private string ConvertToStdPatternFormat(string pattern)
        {
            // This is a simple patch to make wild card *.prc to work like before. This patch does not address
            // things like abc*.prc or ab.c*.pr*. For those cases, cast the string or use .Contains
            string returnValue = pattern;
            if (!returnValue.StartsWith("."))
            {
                returnValue = "." + pattern;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns whether the pattern matches anywhere in the value. The clause operation and the
        /// MatchWholeWord flag do not affect this result.
        /// </summary>
        public override bool Evaluate(Obvilix.Console.SDK.WorkstationStatus status)
        {
            string val = GetStringValue(status);
            if (val == null)
            {
                return false;
            }
            return Expression.IsMatch(val);
        }
    }

    [Serializable]
    public class VersionClause : Clause
    {
        public VersionNumber VersionComparisonValue
        {
            get { return (VersionNumber)(CompareValue); }
        }

        internal VersionClause(StatusItemId statusItem, EClauseOperations operation, VersionNumber comparisonValue)
            : base(statusItem, operation, comparisonValue)
        {
        }

        /// <summary>
        /// NotEquals is checked first and settles the result on its own. Otherwise Equals can be
        /// combined with Greater or Less, so Equals plus Greater matches equal or newer versions.
        /// When both Greater and Less are reported, only Greater is used.
        /// </summary>
        public override bool Evaluate(Obvilix.Console.SDK.WorkstationStatus status)
        {
            var statusValue = GetValue(status);
            if (statusValue == null)
            {
                return false;
            }
            // Converts the status value to a string and parses it into a VersionNumber, so the
            // status item may hold any type whose text is a version.
            VersionNumber StatusVersion = new VersionNumber(statusValue.ToString());
            if (PerformOperation(EClauseOperations.NotEquals))
            {
                return !VersionComparisonValue.Equals(StatusVersion);
            }
            bool retValue = false;
            if (PerformOperation(EClauseOperations.Equals))
            {
                retValue = VersionComparisonValue.Equals(StatusVersion);
            }
            if (PerformOperation(EClauseOperations.Greater))
            {
                retValue = retValue || VersionNumber.GreaterThan(StatusVersion, VersionComparisonValue, true);
            }
            else if (PerformOperation(EClauseOperations.Less))
            {
                retValue = retValue || VersionNumber.LessThan(StatusVersion, VersionComparisonValue, true);
            }
            return retValue;
        }
    }
}
