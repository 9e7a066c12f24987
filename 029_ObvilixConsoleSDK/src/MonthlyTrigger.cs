using System;
using System.Linq;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Fires on the given days of the given months at FireTime's time of day. A day a month lacks
    /// (31 in April) is skipped in that month.
    /// </summary>
    [Serializable]
    public class MonthlyTrigger : TimeTrigger
    {
        private short m_months;
        private int[] m_days;

        protected internal MonthlyTrigger(DateTime fireTime, MonthsOfTheYear months, int[] daysOfMonth)
            : base(fireTime)
        {
            Months = months;
            m_days = daysOfMonth;
        }

        public MonthsOfTheYear Months
        {
            get { return (MonthsOfTheYear)m_months; }
            set { m_months = (short)value; }
        }

        public int[] Days
        {
            get { return m_days; }
            set { m_days = value; }
        }

        protected override bool IsFiringDay(DateTime day)
        {
            return (Months & ToMonthsOfTheYear(day.Month)) != 0 && m_days != null && m_days.Contains(day.Day);
        }

        public override bool Equals(object obj)
        {
            MonthlyTrigger other = obj as MonthlyTrigger;
            return other != null && base.Equals(obj) && other.m_months == m_months &&
                   (other.m_days ?? new int[0]).SequenceEqual(m_days ?? new int[0]);
        }

        public override int GetHashCode()
        {
            return m_months ^ base.GetHashCode();
        }
    }
}
