/*
 * Clause subclasses that each test one value from a WorkstationStatus against a stored comparison
 * value and return the answer from Evaluate. Each reads the status value through the base GetValue
 * and converts it to its own kind: bool, calendar date, double, long or product flags. It then
 * combines the operation flags reported by PerformOperation: NotEquals is answered first, and
 * otherwise an Equals test is ORed with a Greater or LessThan test. Missing values mostly make a
 * clause fail, while the product clauses treat a missing value as a question of whether the
 * product is present.
 */
namespace Obvilix.Common.Groups
{
    using System;
    using System.Collections.Generic;

    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Groups;

    [Serializable]
    public class BoolClause : Clause
    {
        protected bool BoolValue
        {
            // Unboxes CompareValue, so the base must hold a boxed bool; any other stored type
            // throws InvalidCastException on every read.
            get { return (bool)CompareValue; }
        }

        internal BoolClause(StatusItemId statusItem, EClauseOperations operation, bool value)
            : base(statusItem, operation, value)
        {
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            object statusValue = GetValue(status);
            // Only the Equals flag selects this branch; every other operation is treated as
            // not-equal. A null status value counts as false here, so a clause for false matches a
            // missing item.
            if (PerformOperation(EClauseOperations.Equals))
            {
                if (!BoolValue && statusValue == null)
                {
                    return true;
                }
                else
                {
                    // bool.Equals(object) is true only when statusValue is a boxed bool with the
                    // same value, so a string such as "True" does not match.
                    return BoolValue.Equals(statusValue);
                }
            }
            else
            {
                // A null status value makes this true for either stored value, since null never
                // equals a bool.
                return (!BoolValue.Equals(statusValue));
            }
        }
    }

    [Serializable]
    public class DateTimeClause : Clause
    {
        /// <summary>
        /// Today's date at midnight, read again on each access, so relative clauses move forward
        /// with the calendar day.
        /// </summary>
        protected System.DateTime BaseCompare
        {
            get { return System.DateTime.Today; }
        }

        public bool UseRelativeTime { get; protected set; }
        public TimeSpan RelativeTime { get; protected set; }
        /// <summary>
        /// With relative time this is Today plus RelativeTime, so -7 days gives the date a week
        /// ago. Otherwise it unboxes the absolute date held in CompareValue.
        /// </summary>
        public System.DateTime CompareDate
        {
            get
            {
                if (UseRelativeTime)
                {
                    return BaseCompare.Add(RelativeTime);
                }
                else
                {
                    return (System.DateTime)CompareValue;
                }
            }
        }

        internal DateTimeClause(StatusItemId statusItem, EClauseOperations operation, System.DateTime comparisonValue)
            : base(statusItem, operation, comparisonValue)
        {
            UseRelativeTime = false;
            // RelativeTime is only read on the relative path, which never runs while
            // UseRelativeTime is false.
            RelativeTime = System.TimeSpan.MinValue;
        }

        /// <summary>
        /// Chains to the absolute constructor with Today as CompareValue. CompareDate never reads
        /// that value once UseRelativeTime is set true below.
        /// </summary>
        internal DateTimeClause(StatusItemId statusItem, EClauseOperations operation, System.TimeSpan relativeRange)
            : this(statusItem, operation, System.DateTime.Today)
        {
            UseRelativeTime = true;
            RelativeTime = relativeRange;
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            object statusValue = GetValue(status);
            // A missing status value fails every operation, including NotEquals.
            if (statusValue == null)
            {
                return false;
            }

            System.DateTime dateStatus = System.DateTime.Now;
            try
            {
                // The value goes through its string form into DateTime.Parse, so both DateTime
                // objects and date strings are accepted. A parse failure is logged and the clause
                // fails.
                dateStatus = System.DateTime.Parse(statusValue.ToString());
            }
            catch (Exception e)
            {
                Tracer.Error("Invalid date time: " + statusValue.ToString(), e);
                return false;
            }

            if (UseRelativeTime)
            {
                return CompareRelativeDate(dateStatus);
            }
            else
            {
                return CompareAbsolute(dateStatus);
            }
        }

        /// <summary>
        /// Builds a window between today and CompareDate, ordered by the sign of RelativeTime, and
        /// tests the status date with its time dropped. Example with today D and +7 days: the
        /// bounds are D and D+7. Exact Equals then matches D+1 through D+7, Greater matches dates
        /// after D+7, and Greater-or-equal matches D+7 onward.
        /// </summary>
        protected bool CompareRelativeDate(System.DateTime statusDate)
        {
            System.DateTime lowerBound;
            System.DateTime upperBound;

            if (RelativeTime.Ticks > 0L)
            {
                //the compare date is in the future, so calc the diff
                //from the base date
                lowerBound = BaseCompare;
                upperBound = CompareDate;
            }
            else
            {
                //the compare date is in the past, so calc the bounds
                //from compare date to base date
                lowerBound = CompareDate;
                upperBound = BaseCompare;
            }

            // NotEquals means outside the window; both bounds count as inside.
            if (PerformOperation(EClauseOperations.NotEquals))
            {
                //if not equals then the value should be either
                //out of the lower / upper bounds
                return ((lowerBound > statusDate.Date) || (statusDate.Date > upperBound));
            }

            bool result = false;
            if (PerformOperation(EClauseOperations.Equals))
            {
                // An exact Equals leaves today out of a non-zero window. With -7 days the window
                // runs from D-7 to D-1, and with zero days it is today only.
                if (Operation == EClauseOperations.Equals)
                {
                    if (RelativeTime.Ticks > 0L)
                    {
                        result = ((lowerBound < statusDate.Date) &&
                                 (statusDate.Date <= upperBound));
                    }
                    else if (RelativeTime.Ticks < 0L)
                    {
                        result = ((lowerBound <= statusDate.Date) &&
                                  (statusDate.Date < upperBound));
                    }
                    else
                    {
                        result = ((lowerBound <= statusDate.Date) &&
                                  (statusDate.Date <= upperBound));
                    }
                }
                else
                {
                    // Reached for combined operations that also carry Equals. The open side is
                    // measured from the bound farther from today: D-7 for a past window, D+7 for a
                    // future one.
                    if ((RelativeTime.Ticks < 0) && PerformOperation(EClauseOperations.LessThan))
                    {
                        //operation is less then equals,
                        //so compare to the relative date
                        result = (statusDate.Date <= lowerBound);
                    }
                    else if ((RelativeTime.Ticks > 0) && PerformOperation(EClauseOperations.Greater))
                    {
                        //operation is greater then equals,
                        //so compare to the relative date
                        result = (statusDate.Date >= upperBound);
                    }
                    else
                    {
                        // Every remaining combination, including a zero RelativeTime, tests the
                        // inclusive window.
                        result = ((lowerBound <= statusDate.Date) &&
                                 (statusDate.Date <= upperBound));
                    }
                }
            }

            // The Greater or LessThan test is ORed onto any Equals result. With zero RelativeTime
            // both bounds are today, so Greater means after today and LessThan means before today.
            if (PerformOperation(EClauseOperations.Greater))
            {
                if (RelativeTime.Ticks < 0)
                {
                    //comparison is less then relative comparison,
                    //so this should be greater then bounds
                    result = (result || (statusDate.Date > lowerBound));
                }
                else
                {
                    //comparison is greater then rleative comparision,
                    //so this should be greater then bounds
                    result = (result || (statusDate.Date > upperBound));
                }
            }
            else if (PerformOperation(EClauseOperations.LessThan))
            {
                if (RelativeTime.Ticks > 0)
                {
                    //comparison is greater than relative comparison,
                    //so this should be less then bounds
                    result = (result || (statusDate.Date < upperBound));
                }
                else
                {
                    //comparison is less then relative comparison,
                    //so this should be less then bounds
                    result = (result || (statusDate.Date < lowerBound));
                }
            }

            return result;
        }

        /// <summary>
        /// Compares calendar dates only, so any time of day on either side is ignored.
        /// Greater-or-equal comes from ORing the Equals and Greater tests.
        /// </summary>
        protected bool CompareAbsolute(System.DateTime statusDate)
        {
            if (PerformOperation(EClauseOperations.NotEquals))
            {
                return (!statusDate.Date.Equals(CompareDate.Date));
            }

            bool result = false;
            if (PerformOperation(EClauseOperations.Equals))
            {
                result = (result || statusDate.Date.Equals(CompareDate.Date));
            }

            if (PerformOperation(EClauseOperations.Greater))
            {
                result = (result || (statusDate.Date > CompareDate.Date));
            }
            else if (PerformOperation(EClauseOperations.LessThan))
            {
                result = (result || (statusDate.Date < CompareDate.Date));
            }

            return result;
        }
    }

    [Serializable]
    public class DecimalClause : Clause
    {
        /// <summary>
        /// Unboxes CompareValue, which must be a boxed double.
        /// </summary>
        protected double DoubleComparisonValue
        {
            get { return (double)CompareValue; }
        }

        internal DecimalClause(StatusItemId statusItem, EClauseOperations operation, double comparisonValue)
            : base(statusItem, operation, comparisonValue)
        {
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            object statusValue = GetValue(status);
            if (statusValue == null)
            {
                return false;
            }

            // Parses the value's string form with double.Parse. Text it cannot read throws, and
            // nothing here catches it, unlike the logged failure in DateTimeClause.
            double statusDouble = double.Parse(statusValue.ToString());

            // NotEquals returns at once. Otherwise Equals is ORed with Greater or LessThan:
            // comparing against 10 with Greater and Equals gives true for 10 and 11 and false for
            // 9.
            if (PerformOperation(EClauseOperations.NotEquals))
            {
                return (statusDouble != DoubleComparisonValue);
            }

            bool result = false;
            if (PerformOperation(EClauseOperations.Equals))
            {
                result = (result || (statusDouble == DoubleComparisonValue));
            }

            if (PerformOperation(EClauseOperations.Greater))
            {
                result = (result || (statusDouble > DoubleComparisonValue));
            }
            else if (PerformOperation(EClauseOperations.LessThan))
            {
                result = (result || (statusDouble < DoubleComparisonValue));
            }

            return result;
        }
    }

    [Serializable]
    public class IntClause : Clause
    {
        protected long IntComparisonValue
        {
            // Unboxes CompareValue, which must be a boxed long.
            get { return (long)CompareValue; }
        }

        internal IntClause(StatusItemId statusItem, EClauseOperations operation, long comparisonValue)
            : base(statusItem, operation, comparisonValue)
        {
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            object statusValue = GetValue(status);
            if (statusValue == null)
            {
                return false;
            }

            // long.Parse rejects fractional text such as "2.5" and throws, and nothing here
            // catches it.
            long statusInt = long.Parse(statusValue.ToString());

            // Uses the same flag combination as DecimalClause, applied to 64-bit integers.
            if (PerformOperation(EClauseOperations.NotEquals))
            {
                return (statusInt != IntComparisonValue);
            }

            bool result = false;
            if (PerformOperation(EClauseOperations.Equals))
            {
                result = (result || (statusInt == IntComparisonValue));
            }

            if (PerformOperation(EClauseOperations.Greater))
            {
                result = (result || (statusInt > IntComparisonValue));
            }
            else if (PerformOperation(EClauseOperations.LessThan))
            {
                result = (result || (statusInt < IntComparisonValue));
            }

            return result;
        }
    }

    [Serializable]
    public class ProductClause : Clause
    {
        /// <summary>
        /// Stores the status item id itself as CompareValue. The assertion allows only the Equals
        /// and NotEquals operations.
        /// </summary>
        internal ProductClause(StatusItemId statusItem, EClauseOperations operation)
            : base(statusItem, operation, statusItem)
        {
            Tracer.Assert(PerformOperation(EClauseOperations.Equals) ||
                          PerformOperation(EClauseOperations.NotEquals),
                          "Product clauses only support equals and notEquals operations");
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            // A missing value switches to a presence test over the product's items. A present
            // value is unboxed as int flags, so it must be a boxed int.
            object statusValue = GetValue(status);
            if (statusValue == null)
            {
                return EvaluateProductStatusItems(status);
            }

            int flags = (int)statusValue;
            return EvaluateStatusFlags(status, flags);
        }

        /// <summary>
        /// Gives the Equals answer as soon as any status item of the clause's product has a
        /// non-null value. It gives the NotEquals answer when the product has no items or only null
        /// ones. Each answer is whatever PerformOperation returns for that flag.
        /// </summary>
        protected virtual bool EvaluateProductStatusItems(WorkstationStatus status)
        {
            Dictionary<ProductId, List<StatusItem>> statusByProduct = status.GetStatusItemsByProduct();

            if (statusByProduct.ContainsKey(this.StatusItem.ProductId))
            {
                List<StatusItem> statusItems = statusByProduct[this.StatusItem.ProductId];
                foreach (StatusItem item in statusItems)
                {
                    if (!item.IsNull())
                    {
                        //found a non-null status item for this product
                        return PerformOperation(EClauseOperations.Equals);
                    }
                }

                return PerformOperation(EClauseOperations.NotEquals);
            }
            else
            {
                return PerformOperation(EClauseOperations.NotEquals);
            }
        }

        protected virtual bool EvaluateStatusFlags(WorkstationStatus status, int flags)
        {
            // Bit 64 of the flags chooses between the NotEquals and Equals answers.
            if ((flags & 64) != 64)
            {
                return PerformOperation(EClauseOperations.NotEquals);
            }
            else
            {
                return PerformOperation(EClauseOperations.Equals);
            }
        }
    }

    [Serializable]
    internal class PowerSaveProductClause : ProductClause
    {
        /// <summary>
        /// Checked only when the flags value is zero.
        /// </summary>
        private static VersionNumber VersionCutoff =
                                    new VersionNumber(4, 2, 0, 0, 0);

        private StatusItemId VersionItem
        {
            get { return ((StatusItemId)CompareValue); }
        }

        internal PowerSaveProductClause(StatusItemId statusItem, EClauseOperations operation)
            : base(statusItem, operation)
        {
            // Replaces the StatusItemId set by the base constructor with the id of the same
            // product's Version item, which VersionItem reads back.
            CompareValue = new StatusItemId(StatusItem.ProductId, "Version");
        }

        protected override bool EvaluateStatusFlags(WorkstationStatus status, int flags)
        {
            // Zero flags with a Version below 4.2.0.0.0 count as an Equals match, and a missing
            // Version counts as NotEquals. Every other case, including zero flags on a newer
            // version, falls to the base bit test, which gives NotEquals for zero.
            if (flags == 0)
            {
                object val = GetValue(status, VersionItem);
                if (val == null)
                {
                    return PerformOperation(EClauseOperations.NotEquals);
                }

                // The Version value is cast to string, so it must be stored as text.
                VersionNumber version = new VersionNumber((string)val);
                if (version < VersionCutoff)
                {
                    return PerformOperation(EClauseOperations.Equals);
                }
            }

            return base.EvaluateStatusFlags(status, flags);
        }

        /// <summary>
        /// Overload of the base lookup that takes an explicit id. It returns null when the status
        /// has no such item.
        /// </summary>
        private object GetValue(WorkstationStatus status, StatusItemId id)
        {
            StatusItem item = status[id];

            if (item == null)
            {
                return null;
            }

            return item.Value;
        }
    }
}
