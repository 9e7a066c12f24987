namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Obvilix.Console.SDK;

    /// <summary>
    /// Base of the calendar triggers (fixed time, daily, weekly, monthly, yearly), with the
    /// conversions from calendar values to the SDK's day, week and month flags.
    /// </summary>
    [Serializable]
    public abstract class ScheduledTriggerInfo : TriggerInfo
    {
        /// <summary>
        /// Instance limit of the call in progress; -1 means no limit.
        /// </summary>
        protected int MAX_INSTANCES_COUNT = -1;

        protected ScheduledTriggerInfo(DateTime? eventStartTime, DateTime? eventEndTime, int eventDuration)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
        }

        protected static DaysOfTheWeek GetCorrespondingDay(DayOfWeek dayOfWeek)
        {
            return (DaysOfTheWeek)(1 << (int)dayOfWeek);
        }

        /// <param name="month">1 for January to 12 for December</param>
        protected static MonthsOfTheYear GetCorrespondingMonth(int month)
        {
            return (MonthsOfTheYear)(1 << (month - 1));
        }

        /// <param name="weekOfTheMonth">1 for the week holding the 1st, and so on</param>
        protected static WhichWeek GetCorrespondingWeekOfTheMonth(int weekOfTheMonth)
        {
            return (WhichWeek)(1 << (weekOfTheMonth - 1));
        }

        protected void PrintInstanceDetails(List<EventInstance> instances)
        {
            foreach (EventInstance instance in instances)
            {
                Debug.WriteLine(string.Format("{0}: instance at {1}, {2} action(s)", GetType().Name, instance.StartTime, instance.ActionInstances.Count));
            }
        }
    }
}
