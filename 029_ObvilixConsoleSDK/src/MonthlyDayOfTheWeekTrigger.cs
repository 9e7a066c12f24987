using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Fires on the given weekdays of the given weeks of the given months at FireTime's time of
    /// day. Week n of a month holds days 7(n-1)+1 to 7n; Last is the final seven days.
    /// </summary>
    [Serializable]
    public class MonthlyDayOfTheWeekTrigger : TimeTrigger
    {
        private short m_weekDays;
        private short m_whichWeeks;
        private short m_months;

        protected internal MonthlyDayOfTheWeekTrigger(DateTime fireTime, DaysOfTheWeek daysOfTheWeek, WhichWeek whichWeeks, MonthsOfTheYear months)
            : base(fireTime)
        {
            WeekDays = daysOfTheWeek;
            WhichWeeks = whichWeeks;
            Months = months;
        }

        public DaysOfTheWeek WeekDays
        {
            get { return (DaysOfTheWeek)m_weekDays; }
            set { m_weekDays = (short)value; }
        }

        public WhichWeek WhichWeeks
        {
            get { return (WhichWeek)m_whichWeeks; }
            set { m_whichWeeks = (short)value; }
        }

        public MonthsOfTheYear Months
        {
            get { return (MonthsOfTheYear)m_months; }
            set { m_months = (short)value; }
        }

        protected override bool IsFiringDay(DateTime day)
        {
            if ((Months & ToMonthsOfTheYear(day.Month)) == 0 || (WeekDays & ToDaysOfTheWeek(day.DayOfWeek)) == 0)
                return false;

            WhichWeek week = (WhichWeek)(1 << ((day.Day - 1) / 7));
            if ((WhichWeeks & week) != 0)
                return true;
            bool lastWeek = day.Day + 7 > DateTime.DaysInMonth(day.Year, day.Month);
            return lastWeek && (WhichWeeks & WhichWeek.Last) != 0;
        }

        public override bool Equals(object obj)
        {
            MonthlyDayOfTheWeekTrigger other = obj as MonthlyDayOfTheWeekTrigger;
            return other != null && base.Equals(obj) && other.m_weekDays == m_weekDays &&
                   other.m_whichWeeks == m_whichWeeks && other.m_months == m_months;
        }

        public override int GetHashCode()
        {
            return (m_weekDays | m_whichWeeks << 7 | m_months << 13) ^ base.GetHashCode();
        }
    }
}
