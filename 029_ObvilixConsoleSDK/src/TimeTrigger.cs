using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A trigger that fires at a time of day, starting at FireTime: FireTime is both the first
    /// possible firing and the time of day of every later one. Subclasses say on which days.
    /// </summary>
    [Serializable]
    public abstract class TimeTrigger : Trigger
    {
        // Days searched ahead for a matching day: eight years, so that a 29 February is found.
        private const int MaxDaysSearched = 366 * 8;

        private DateTime m_fireTime;

        protected TimeTrigger(DateTime fireTime)
        {
            m_fireTime = fireTime;
        }

        public DateTime FireTime
        {
            get { return m_fireTime; }
            set { m_fireTime = value; }
        }

        public override bool Recurrent
        {
            get { return true; }
        }

        public override TimeSpan MinimumRecurrenceInterval
        {
            get
            {
                // The smallest gap between consecutive firing days over the search span.
                TimeSpan minimum = TimeSpan.MaxValue;
                DateTime previous = DateTime.MinValue;
                DateTime day = m_fireTime.Date;
                for (int i = 0; i < MaxDaysSearched; ++i, day = day.AddDays(1))
                {
                    if (!IsFiringDay(day))
                        continue;
                    if (previous != DateTime.MinValue && day - previous < minimum)
                        minimum = day - previous;
                    previous = day;
                }
                return minimum;
            }
        }

        public override bool GetNextRunTime(out DateTime dateTime)
        {
            return GetNextRunTime(DateTime.Now, out dateTime);
        }

        /// <summary>
        /// The first firing at or after 'from': on a firing day (never before FireTime's day) at
        /// FireTime's time of day.
        /// </summary>
        internal bool GetNextRunTime(DateTime from, out DateTime dateTime)
        {
            DateTime day = (from > m_fireTime ? from : m_fireTime).Date;
            for (int i = 0; i < MaxDaysSearched; ++i, day = day.AddDays(1))
            {
                DateTime candidate = day + m_fireTime.TimeOfDay;
                if (candidate >= from && candidate >= m_fireTime && IsFiringDay(day))
                {
                    dateTime = candidate;
                    return true;
                }
            }
            dateTime = DateTime.MaxValue;
            return false;
        }

        /// <summary>
        /// Whether the trigger fires on this day (a date at or after FireTime's date).
        /// </summary>
        protected virtual bool IsFiringDay(DateTime day)
        {
            return false;
        }

        /// <summary>
        /// The DaysOfTheWeek bit of a date's weekday (Sunday = 1 ... Saturday = 64).
        /// </summary>
        protected static DaysOfTheWeek ToDaysOfTheWeek(DayOfWeek dayOfWeek)
        {
            return (DaysOfTheWeek)(1 << (int)dayOfWeek);
        }

        /// <summary>
        /// The MonthsOfTheYear bit of a date's month (January = 0x0001 ... December = 0x0800).
        /// </summary>
        protected static MonthsOfTheYear ToMonthsOfTheYear(int month)
        {
            return (MonthsOfTheYear)(1 << (month - 1));
        }

        public override bool Equals(object obj)
        {
            TimeTrigger other = obj as TimeTrigger;
            return other != null && base.Equals(obj) && other.m_fireTime == m_fireTime;
        }

        public override int GetHashCode()
        {
            return m_fireTime.GetHashCode() ^ base.GetHashCode();
        }
    }
}
