using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Fires every DaysInterval days (every day by default) at FireTime's time of day, starting
    /// on FireTime's day.
    /// </summary>
    [Serializable]
    public class DailyTrigger : TimeTrigger
    {
        private ushort m_daysInterval;

        protected internal DailyTrigger(DateTime fireTime)
            : base(fireTime)
        {
            m_daysInterval = 1;
        }

        public ushort DaysInterval
        {
            get { return m_daysInterval; }
            set { m_daysInterval = value; }
        }

        public override TimeSpan MinimumRecurrenceInterval
        {
            get { return TimeSpan.FromDays(Math.Max((int)m_daysInterval, 1)); }
        }

        protected override bool IsFiringDay(DateTime day)
        {
            int interval = Math.Max((int)m_daysInterval, 1);
            return (int)(day - FireTime.Date).TotalDays % interval == 0;
        }

        public override bool Equals(object obj)
        {
            DailyTrigger other = obj as DailyTrigger;
            return other != null && base.Equals(obj) && other.m_daysInterval == m_daysInterval;
        }

        public override int GetHashCode()
        {
            return m_daysInterval ^ base.GetHashCode();
        }
    }
}
