/*
 * Older clause definitions that keep the operation, column, value and product as strings and
 * evaluate them against a WorkstationStatus. The base constructor turns the operation string into
 * an operation enum using the operation table of the concrete subclass. It also fills the lists of
 * operations and values an editor can offer. Evaluate finds the status item whose id and product
 * match, can swap its value for a display string, and dispatches to the Equals, IsGreater and
 * MatchesRegExpr overrides. CheckParams lets a subclass report a malformed value as a resource
 * message.
 */
namespace Obvilix.Common.Groups.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;

    /*============================================================================
     * Common object used in all Clauses 
    ============================================================================*/
    [Serializable]
    internal abstract class ClauseDefinition
    {
        // Tracing interface
        protected static Tracing Tracer { get; set; }

        /// <summary>
        /// Creates the shared tracer when the type is first used. Evaluate creates another one if
        /// the static is null.
        /// </summary>
        static ClauseDefinition()
        {
            Tracer = new Tracing("CoreServer", "Clause");
        }

        // Variables holding comparison information for each clause
        public List<string> m_CompareArray;
        /// <summary>
        /// Value choices for date, bool and product clauses; left null for the other types.
        /// </summary>
        public List<string> m_PossibleValues;
        public string m_sValue;
        public string m_sOperation;
        public string m_sColumnName;
        public string m_sOptional;
        /// <summary>
        /// Compared with the string form of each status item id in Evaluate.
        /// </summary>
        public string m_strItemInfoId;
        public string m_sProductId;
        /// <summary>
        /// Rebuilt from m_sProductId in Evaluate when it is null.
        /// </summary>
        public ProductId m_ProductId;
        public ClauseDefType_Enum m_CDT_Enum;
        /// <summary>
        /// Parsed from m_sOperation. It stays at its default when the string is not in the type's
        /// table.
        /// </summary>
        public ClauseDefOperation_Enum m_CDO_Enum;

        /// <summary>
        /// When set, Evaluate compares the display string from the registered lookup handler
        /// instead of the raw item value, treating it as a String item.
        /// </summary>
        public bool m_bGetColumnDisplayString;
        [NonSerialized]
        private static ColumnDisplayStringLookupDelegate g_ColumnDisplayStringLookupHandler;
        public delegate string ColumnDisplayStringLookupDelegate(StatusItemId siId, StatusItemInfo columnInfo, WorkstationStatus workstationStatus);
        /// <summary>
        /// The handler is static, so one instance serves every definition. It must be set before
        /// any definition with m_bGetColumnDisplayString is evaluated, or the assertion in Evaluate
        /// fires.
        /// </summary>
        public static void SetColumnDisplayStringLookupHandler(ColumnDisplayStringLookupDelegate handler)
        {
            g_ColumnDisplayStringLookupHandler = handler;
        }

        /// <summary>
        /// Subclass constructors clear this when the value does not parse, and CheckParams reads
        /// it. The initializer runs before the base constructor body, so it is true unless a
        /// subclass clears it.
        /// </summary>
        protected bool m_bFormat = true;

        /// <summary>
        /// SetComparisonStrings runs here, before any subclass constructor body. GetType already
        /// returns the concrete subclass at this point, so its type checks work.
        /// </summary>
        public ClauseDefinition(string sOp, string sColName, string sValue, string sProductId, string sItemInfoId)
        {
            m_sOperation = sOp;
            m_sColumnName = sColName;
            m_sValue = sValue;
            m_sProductId = sProductId;
            m_ProductId = new ProductId(sProductId);
            m_strItemInfoId = sItemInfoId;
            SetComparisonStrings();
        }

        public string GetClauseDefinition(bool bTermination)
        {
            // Builds text of the form " 'Col' OP value ", then appends any optional text, such as
            // the day count of a relative date. When bTermination is set, the AND string is added
            // for chaining clauses.
            string retval = string.Format(" '{0}' {1} {2} ", this.m_sColumnName, this.m_sOperation, this.m_sValue);
            if (m_sOptional != null && m_sOptional.Length > 0)
            {
                retval += m_sOptional;
            }

            if (bTermination)
            {
                retval += ComparisonStrings.sAND;
            }
            return retval;
        }

        #region Build Lookup Tables
        private void SetComparisonStrings()
        {
            m_CompareArray = new List<string>();

            // The type check is exact: a class derived from one of these subclasses would match
            // none of them and keep the default type enum.
            Type ctype = GetType();
            if (ctype == typeof(StringClauseDef))
            {
                m_CDT_Enum = ClauseDefType_Enum.CDT_String;
            }

            else if (ctype == typeof(DateTimeClauseDef))
            {
                m_CDT_Enum = ClauseDefType_Enum.CDT_Date;
            }

            else if (ctype == typeof(BoolClauseDef))
            {
                m_CDT_Enum = ClauseDefType_Enum.CDT_Bool;
            }

            else if (ctype == typeof(NumericClauseDef))
            {
                    m_CDT_Enum = ClauseDefType_Enum.CDT_Numeric;
            }

            else if (ctype == typeof(VersionClauseDef))
            {
                m_CDT_Enum = ClauseDefType_Enum.CDT_Version;
            }

            else if (ctype == typeof(ProductClauseDef))
            {
                m_CDT_Enum = ClauseDefType_Enum.CDT_Product;
            }

            // The table row for this clause type, indexed by operation enum. Empty strings mark
            // unsupported operations and are left out of m_CompareArray. The index of the entry
            // equal to m_sOperation becomes m_CDO_Enum, so the table's order must follow
            // ClauseDefOperation_Enum.
            string[] s = ClauseDefOperation.OperationString[(int)m_CDT_Enum];
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i].Length > 0)
                {
                    m_CompareArray.Add(s[i]);
                    if (s[i] == m_sOperation)
                    {
                        m_CDO_Enum = (ClauseDefOperation_Enum)i;
                    }
                }
            }
            // Runs once the type enum is known. Only date and bool types get value lists here;
            // ProductClauseDef fills its own after the base constructor returns.
            SetPossibleValues();
        }

        private void SetPossibleValues()
        {
            Type ctype = GetType();
            if (ctype == typeof(DateTimeClauseDef))
            {
                m_PossibleValues = new List<string>();

                m_PossibleValues.Add(ComparisonStrings.sDateToday);
                m_PossibleValues.Add(ComparisonStrings.sDateTodayNext);
                m_PossibleValues.Add(ComparisonStrings.sDateTodayPrev);
            }
            else if (ctype == typeof(BoolClauseDef))
            {
                m_PossibleValues = new List<string>();

                m_PossibleValues.Add(ComparisonStrings.sBoolTrue);
                m_PossibleValues.Add(ComparisonStrings.sBoolFalse);
            }
        }
        #endregion
        /// <summary>
        /// An empty string means the parameters are acceptable; subclasses return a resource
        /// message otherwise.
        /// </summary>
        public virtual string CheckParams()
        {
            return "";
        }

        #region operator evaluation functions - double dispatch
        /*============================================================================
         * Function - Evaluate() - Compare the clause value vs a status item value
         *  This member calls the Equals, IsGreater, MatchesRegExpr member functions
        ============================================================================*/
        public bool Evaluate(WorkstationStatus wksStatus)
        {
            if (Tracer == null)
            {
                Tracer = new Obvilix.Console.Common.Tracing("CoreConsole", "MMC3Snapin");
            }
            bool bCompareResult = false;
            if (null == m_ProductId)
            {
                m_ProductId = new ProductId(m_sProductId);
            }
            // Every item matching the id and product is evaluated, so the last match with a usable
            // value decides. If none matches, or the match has a null value that is not filled in
            // below, the result is false.
            foreach (StatusItem e in wksStatus.StatusItems)
            {
                // Make sure that a valid Status Item is selected by checking the status Items to 
                // the id of the clause and that the Product for the status item matches the Product
                // requested.
                string itemInfoId = e.StatusItemId.ToString();
                if (this.m_strItemInfoId.Equals(itemInfoId) &&
                m_ProductId.Equals(e.StatusItemId.ProductId))
                {
                    object value = e.Value;

                    // Null values are filled in only where a comparison still works: a missing
                    // boolean counts as false, and a regular expression is tried against an empty
                    // string.
                    if (value == null && e.ItemType == StatusItemType.Boolean)
                    {
                        value = false;
                    }
                    if (value == null && ClauseDefOperation_Enum.CDO_MatchesRegularExpr == this.m_CDO_Enum)
                    {
                        value = "";
                    }
                    if (value != null)
                    {
                        StatusItemType type = e.ItemType;
                        if (this.m_bGetColumnDisplayString)
                        {
                            // The handler is called with null column info. Its string result
                            // replaces the value, so String comparisons apply whatever the item's
                            // original type was.
                            Tracer.Assert(null != g_ColumnDisplayStringLookupHandler, "Evaluate 1");
                            value = g_ColumnDisplayStringLookupHandler.Invoke(e.StatusItemId, null, wksStatus);
                            type = StatusItemType.String;
                        }

                        // Less and LessOrEquals are built from Equals and IsGreater. Where a
                        // subclass keeps the base IsGreater, which returns false, Less reduces to
                        // NotEquals and LessOrEquals is always true.
                        switch (m_CDO_Enum)
                        {
                            case ClauseDefOperation_Enum.CDO_Equals:
                                bCompareResult = Equals(value, type);
                                break;
                            case ClauseDefOperation_Enum.CDO_NotEquals:
                                bCompareResult = !Equals(value, type);
                                break;
                            case ClauseDefOperation_Enum.CDO_Greater:
                                bCompareResult = IsGreater(value, type);
                                break;
                            case ClauseDefOperation_Enum.CDO_GreaterOrEquals:
                                bCompareResult = Equals(value, type) || IsGreater(value, type);
                                break;
                            case ClauseDefOperation_Enum.CDO_Less:
                                bCompareResult = !Equals(value, type) && !IsGreater(value, type);
                                break;
                            case ClauseDefOperation_Enum.CDO_LessOrEquals:
                                bCompareResult = !IsGreater(value, type);
                                break;
                            case ClauseDefOperation_Enum.CDO_MatchesRegularExpr:
                                bCompareResult = MatchesRegExpr(value, type);
                                break;
                            default:
                                break;
                        }
                    }
                }
            } // status items loop

            return bCompareResult;
        }

        // virtual functions to evaluate the status item value vs the clause definition
        // by default the functions return false.

        protected virtual bool Equals(object val, StatusItemType type)
        {
            // The default hooks answer false. Through Evaluate, that makes NotEquals true and
            // Equals, Greater and regex matches false for any subclass that does not override
            // them.
            return false;
        }
        protected virtual bool IsGreater(object val, StatusItemType type)
        {
            return false;
        }
        protected virtual bool MatchesRegExpr(object val, StatusItemType type)
        {
            return false;
        }

        #endregion

    }

    /*============================================================================
     * StringClauseDef - 
    ============================================================================*/
    [Serializable]
    internal class StringClauseDef : ClauseDefinition
    {
        /// <summary>
        /// When set, Equals requires the whole status string to equal the value; otherwise the
        /// value may appear anywhere in it.
        /// </summary>
        public bool m_bWholeWord;
        public bool m_bMatchCase;

        #region Constructor for String Clauses
        public StringClauseDef(string sOp, string sCol, string sVal, bool bMatchCase, bool bWholeWord, bool bGetColumnDisplayString,
                                   string sProductId, string sItemInfoId)
            : base(sOp, sCol, sVal, sProductId, sItemInfoId)
        {
            m_bGetColumnDisplayString = bGetColumnDisplayString;
            m_bMatchCase = bMatchCase;
            m_bWholeWord = bWholeWord;

            // An empty value is flagged here so CheckParams can report it.
            m_bFormat = (m_sValue.Length > 0);
        }
        #endregion

        /// <summary>
        /// Reports an empty value first. For regex operations it compiles the pattern once, and the
        /// ArgumentException that Regex raises for a bad pattern becomes a resource message.
        /// </summary>
        public override string CheckParams()
        {
            string sRet = "";
            if (!m_bFormat)
            {
                sRet = ConsoleResourceMgr.GetString("tag_af_EmptyStringClauseDef");
            }
            else if (m_CDO_Enum == ClauseDefOperation_Enum.CDO_MatchesRegularExpr)
            {
                try
                {
                    new System.Text.RegularExpressions.Regex(this.m_sValue);
                }
                catch(System.ArgumentException)
                {
                    sRet = ConsoleResourceMgr.GetString("tag_af_NonRegexStringClauseDef");
                }
            }
            return sRet;
        }

        #region StringClauseDef Member functions
        protected override bool Equals(object val, StatusItemType type)
        {
            bool bRet = false;
            // Only String and AutoWrap items are compared; items of any other type never count as
            // equal.
            if (type == StatusItemType.String || type == StatusItemType.AutoWrap)
            {
                string crtval = m_sValue;
                string tocompare = (string)val;

                // Case is folded with ToLower on both sides. Example: value "abc", status "xABCy",
                // with case and whole-word matching off; "xabcy" contains "abc", so the result is
                // true.
                if (!m_bMatchCase)
                {
                    tocompare = tocompare.ToLower();
                    crtval = crtval.ToLower();
                }
                bRet = (m_bWholeWord) ? (tocompare == crtval) : tocompare.Contains(crtval);
            }
            return bRet;
        }


        protected override bool MatchesRegExpr(object val, StatusItemType type)
        {
            bool bRet = false;
            if (type == StatusItemType.String || type == StatusItemType.AutoWrap)
            {
                string tocompare = (string)val;
                System.Text.RegularExpressions.RegexOptions options =
                    (m_bMatchCase) ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase;
                // The pattern is compiled on every call. IgnoreCase applies unless m_bMatchCase is
                // set.
                System.Text.RegularExpressions.Regex ee = new System.Text.RegularExpressions.Regex(m_sValue, options);
                bRet = ee.IsMatch(tocompare);
            }
            return bRet;
        }

        #endregion
    }

    /* =================================================================================
     * Defines a comparison based on the version number in the status 
     * =================================================================================*/
    [Serializable]
    internal class VersionClauseDef : ClauseDefinition
    {
        /// <summary>
        /// The clause version in four parts; any part given as an empty string stays 0.
        /// </summary>
        public int[] m_iVersion = new int[4];
        /// <summary>
        /// Overwritten by SetCurrVersion on every Equals or IsGreater call, so the instance carries
        /// per-call state.
        /// </summary>
        private int[] m_iCurrVersion = new int[4];

        #region VersionClauseDef Constructor
        /// <summary>
        /// sVer must have at least four entries, and they are joined with dots as the clause value.
        /// For example, {"1","2","",""} gives "1.2.." while m_iVersion becomes 1,2,0,0.
        /// </summary>
        public VersionClauseDef(string sOp, string sCol, string[] sVer,
                                     string sProductId, string sItemInfoId)
            : base(sOp, sCol,
                   string.Format("{0}.{1}.{2}.{3}", sVer[0], sVer[1], sVer[2], sVer[3]),
                   sProductId, sItemInfoId)
        {
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    if (sVer[i].Length > 0)
                    {
                        // A non-numeric part throws, and the catch marks the definition malformed.
                        // Parts parsed before the failing one keep their values.
                        m_iVersion[i] = Convert.ToInt32(sVer[i]);
                    }
                }
            }
            catch
            {
                m_bFormat = false; // bad format - exception thrown from parsing code
            }
        }
        #endregion

        public override string CheckParams()
        {
            if (!m_bFormat)
            {
                return ConsoleResourceMgr.GetString("tag_af_BadVersionClauseDef");
            }
            return "";
        }

        #region VersionClauseDef Member functions
        // If the param version if of the wrong format, function returns false
        private bool SetCurrVersion(object val, StatusItemType type)
        {
            // Parses the status text into m_iCurrVersion: up to four dot-separated parts, with
            // missing parts set to 0, so "1.2" becomes 1,2,0,0. Five or more parts, a non-numeric
            // part, a null value or a non-string value all give false.
            bool bRet = false;
            try
            {
                string s = (string)val;
                string[] sVer = s.Split('.');
                if (sVer.Length <= 4)
                {
                    for (int i = 0; i < 4; i++)
                        m_iCurrVersion[i] = 0;
                    for (int i = 0; i < sVer.Length; i++)
                        m_iCurrVersion[i] = Convert.ToInt32(sVer[i]);

                    bRet = true;
                }
            }
            catch
            {
                return bRet;
            }

            return bRet;
        }

        protected override bool Equals(object val, StatusItemType type)
        {
            bool bRet = SetCurrVersion(val, type);
            // All four parts must match, so a status of "1.2" equals a clause of 1.2.0.0.
            bRet = bRet && (m_iVersion[0] == m_iCurrVersion[0] &&
                m_iVersion[1] == m_iCurrVersion[1] &&
                m_iVersion[2] == m_iCurrVersion[2] &&
                m_iVersion[3] == m_iCurrVersion[3]);
            return bRet;
        }

        protected override bool IsGreater(object val, StatusItemType type)
        {
            bool bRet = SetCurrVersion(val, type);

            if (bRet)
            {
                bRet = false;
                for (int i = 0; i < 4; i++)
                {
                    if (m_iCurrVersion[i] != m_iVersion[i])
                    {
                        bRet = m_iCurrVersion[i] > m_iVersion[i];
                        break;
                    }
                }
            }

            return bRet;
        }
        #endregion
    }

    /* =================================================================================
     * Defines a DateTime comparison clause definition
     * =================================================================================*/
    [Serializable]
    internal class DateTimeClauseDef : ClauseDefinition
    {
        /// <summary>
        /// The absolute clause date, or for a relative clause the date recomputed by
        /// GetCurrentDate.
        /// </summary>
        public System.DateTime m_dtDate;
        public int m_iDelay;
        /// <summary>
        /// Holds sVal, which is compared with the today, next and previous keywords offered in
        /// m_PossibleValues; the day count lives in m_iDelay.
        /// </summary>
        public string m_sDelay;
        private bool m_bAbsolute;

        #region DateTimeClauseDef Constructors
        /// <summary>
        /// The display value is the short date string in the current culture. Comparisons ignore
        /// the date's time of day.
        /// </summary>
        public DateTimeClauseDef(string sOp, string sColumn, System.DateTime dt, string sProductId, string sItemInfoId)
            : base(sOp, sColumn, dt.ToShortDateString(), sProductId, sItemInfoId)
        {
            m_bAbsolute = true;
            m_dtDate = dt;
        }

        public DateTimeClauseDef(string sOp, string sColumn, string sVal, string sDelay, string sProductId, string sItemInfoId)
            : base(sOp, sColumn, sVal, sProductId, sItemInfoId)
        {
            try
            {
                m_bAbsolute = false;
                m_sDelay = sVal;
                // Only the next and previous forms read a day count, shown after the value through
                // m_sOptional, e.g. "3" followed by the days string. A count of 0 is flagged, and
                // Convert.ToInt32 also turns a null count into 0.
                if (m_sDelay != ComparisonStrings.sDateToday)
                {
                    m_iDelay = Convert.ToInt32(sDelay);
                    m_sOptional = sDelay + ComparisonStrings.sDateDays;
                    if (m_iDelay == 0)
                    {
                        m_bFormat = false;
                    }
                }
            }
            catch
            {
                m_bFormat = false;
            }
        }
        #endregion

        public override string CheckParams()
        {
            if (!m_bFormat)
            {
                return ConsoleResourceMgr.GetString("tag_af_BadDateClauseDef");
            }
            return "";
        }

        public bool IsAbsoluteDate()
        {
            return m_bAbsolute;
        }


        #region DateTimeClauseDef Member functions
        /*============================================================================
         * Converts relative delay values into current dates
        ============================================================================*/
        private void GetCurrentDate()
        {
            // Relative dates are recomputed from the current clock on every comparison, so
            // previous with 3 days on day D gives D-3. The today keyword, or any other keyword,
            // leaves the current date.
            if (!IsAbsoluteDate())
            {
                m_dtDate = System.DateTime.Now;
                if (m_sDelay == ComparisonStrings.sDateTodayNext)
                {
                    m_dtDate = m_dtDate.AddDays(m_iDelay);
                }
                else if (m_sDelay == ComparisonStrings.sDateTodayPrev)
                {
                    m_dtDate = m_dtDate.AddDays(-m_iDelay);
                }
            }
        }


        protected override bool Equals(object val, StatusItemType type)
        {
            bool bRet = false;
            // Only DateTime items are compared, by calendar date. The value must be a boxed
            // DateTime.
            if (type == StatusItemType.DateTime)
            {
                System.DateTime dt = (System.DateTime)val;
                GetCurrentDate();
                bRet = dt.Date.Equals(m_dtDate.Date);
            }
            return bRet;
        }

        protected override bool IsGreater(object val, StatusItemType type)
        {
            bool bRet = false;
            if (type == StatusItemType.DateTime)
            {
                System.DateTime dt = (System.DateTime)val;
                GetCurrentDate();
                // True only for a strictly later calendar date; Evaluate combines it with Equals
                // for the other operators.
                bRet = dt.Date > m_dtDate.Date;
            }
            return bRet;
        }
        #endregion
    }

    /* =================================================================================
     * Defines a Bool comparison clause definition
     * =================================================================================*/
    [Serializable]
    internal class BoolClauseDef : ClauseDefinition
    {
        public bool m_bValue;

        #region BoolClauseDef Constructors
        public BoolClauseDef(string sOp, string sColumn, string sVal, string sProductId, string sItemInfoId)
            : base(sOp, sColumn, sVal, sProductId, sItemInfoId)
        {
            // Only the exact true keyword gives true; any other text, including an empty string,
            // gives false.
            m_bValue = (sVal == ComparisonStrings.sBoolTrue) ? true : false;
        }
        /// <summary>
        /// The display value is bVal.ToString(), which is "True" or "False".
        /// </summary>
        public BoolClauseDef(string sOp, string sColumn, bool bVal, string sProductId, string sItemInfoId)
            : base(sOp, sColumn, bVal.ToString(), sProductId, sItemInfoId)
        {
            m_bValue = bVal;
        }
        #endregion

        #region BoolClauseDef Member functions
        protected override bool Equals(object val, StatusItemType type)
        {
            bool bRet = false;
            // Only Boolean items are compared; Evaluate has already turned a null boolean into
            // false.
            if (type == StatusItemType.Boolean)
            {
                bool bl = (bool)val;
                bRet = (bl == m_bValue);
            }
            return bRet;
        }
        #endregion
    }

    /* =================================================================================
     * Defines a Numeric (long/double) comparison clause definition
     * =================================================================================*/
    [Serializable]
    internal class NumericClauseDef : ClauseDefinition
    {
        /// <summary>
        /// m_iValue is set for values without a '.', and m_dValue for values with one. The other
        /// field stays 0.
        /// </summary>
        public long m_iValue;
        public double m_dValue;

        #region NumericClauseDef Constructors
        public NumericClauseDef(string sOp, string sColumn, string sVal, string sProductId, string sItemInfoId)
            : base(sOp, sColumn, sVal, sProductId, sItemInfoId)
        {
            try
            {
                // An empty value leaves both fields 0 without flagging an error. A value that
                // fails to convert clears m_bFormat.
                if (sVal.Length > 0)
                {
                    if (sVal.IndexOf('.') != -1)
                    {
                        m_dValue = Convert.ToDouble(sVal);
                    }
                    else
                    {
                        m_iValue = Convert.ToInt64(sVal);
                    }
                }
            }
            catch
            {
                m_bFormat = false;
            }
        }
        #endregion

        #region NumericClauseDef Member functions
        /// <summary>
        /// Integer item types are compared with m_iValue and Decimal or Double types with m_dValue.
        /// So a clause of "5" compares a Double item against 0, and "5.0" compares an integer item
        /// against 0. Items of any other type never count as equal.
        /// </summary>
        protected override bool Equals(object val, StatusItemType type)
        {
            bool bRet = false;
            switch (type)
            {
                case StatusItemType.Integer:
                case StatusItemType.Int64:
                case StatusItemType.UInt32:
                    {
                        long lComp = Convert.ToInt64(val);
                        bRet = (lComp == m_iValue);
                    }
                    break;
                case StatusItemType.Decimal:
                case StatusItemType.Double:
                    {
                        double dComp = Convert.ToDouble(val);
                        bRet = (dComp == m_dValue);
                    }
                    break;
            }
            return bRet;
        }

        protected override bool IsGreater(object val, StatusItemType type)
        {
            bool bRet = false;
            switch (type)
            {
                case StatusItemType.Integer:
                case StatusItemType.UInt32:
                case StatusItemType.Int64:
                    {
                        // UInt32, Integer and Int64 values all convert to long without loss before
                        // the strict comparison.
                        long lComp = Convert.ToInt64(val);
                        bRet = (lComp > m_iValue);
                    }
                    break;
                case StatusItemType.Decimal:
                case StatusItemType.Double:
                    {
                        double dComp = Convert.ToDouble(val);
                        bRet = (dComp > m_dValue);
                    }
                    break;
            }
            return bRet;
        }
        #endregion
    }

    /* =================================================================================
     * Product comparison clause definition
     * =================================================================================*/
    [Serializable]
    internal class ProductClauseDef : ClauseDefinition
    {
        /// <summary>
        /// The item id is fixed to "Version", so Evaluate looks for the product's version item. The
        /// possible values are the keys of the supplied map, added after the base constructor has
        /// run.
        /// </summary>
        public ProductClauseDef(string sOp, string sColumn, string sVal,
                                    string sProductId, Dictionary<string, string>.KeyCollection mapLoadinsKeys)
            : base(sOp, sColumn, sVal, sProductId, "Version")
        {
            m_PossibleValues = new List<string>();
            m_PossibleValues.AddRange(mapLoadinsKeys);
        }

        /// <summary>
        /// Any matching item with a non-null value counts as equal, so Equals is true when the
        /// product reports a version. NotEquals is false in that case and also when no such item
        /// exists.
        /// </summary>
        protected override bool Equals(object val, StatusItemType type)
        {
            return true;
        }
    }
}
