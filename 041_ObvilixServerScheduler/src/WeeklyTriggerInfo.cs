namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using Obvilix.Console.SDK;

    [Serializable]
    public class WeeklyTriggerInfo : ScheduledTriggerInfo
    {
        /// <summary>
        /// Number of weeks on which trigger fires // EG: 1, 2, 3, or 4 weeks
        /// </summary>
        public int WeeksInterval { get; private set; }

        /// <summary>
        /// Facility to schedule action for the multiple days also.
        /// </summary>
        public DaysOfTheWeek Days { get; private set; }

        /// <summary>
        /// Fires on the Days flags every WeeksInterval weeks, with weeks starting on Sunday.
        /// WeeksInterval must not be zero, or the modulo below fails.
        /// </summary>
        public WeeklyTriggerInfo(DaysOfTheWeek days = DaysOfTheWeek.AllDays, int weeksInterval = 1, DateTime? eventStartTime = null, DateTime? eventEndTime = null, int eventDuration = 0)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
            Days = days;
            WeeksInterval = weeksInterval;
        }

        internal override List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList)
        {
            MAX_INSTANCES_COUNT = Scheduler.MAX_INSTANCES_COUNT;
            // The default window is one year from now, shortened to EventEndTime when that comes
            // sooner.
            DateTime endTime = DateTime.Now.AddYears(1);
            if (EventEndTime != null)
            {
                if (endTime > EventEndTime.Value)
                {
                    endTime = EventEndTime.Value;
                }
            }

            List<EventInstance> instances = CreateEventInstances(DateTime.Now, endTime, actionsList, MAX_INSTANCES_COUNT);
            MAX_INSTANCES_COUNT = -1;
            return instances;
        }

        /// <summary>
        /// Checks if given day is scheduled or not
        /// </summary>
        private bool IsScheduledDay(DaysOfTheWeek currentDay)
        {
            bool result = currentDay == (Days & currentDay);
            return result;
        }

        internal override List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;

            List<EventInstance> listOfEventInstances = new List<EventInstance>();
            Calendar calendar = culture.Calendar;

            #region "Initialization"

            int weeksToSkip = 0;
            if (startTime < EventStartTime)
            {
                startTime = EventStartTime;
            }
            else
            {
                if (startTime > EventStartTime)
                {
                    /// This indicates that scheduled action did not fire on 'startTime'
                    DateTime actualStartTime = startTime;
                    startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);

                    // Checking if current week is part of weeks interval or not. 
                    /// If not then calculating next possible date according to following line
                    DateTime eventStartWeek = EventStartTime.Date.AddDays(-(int)calendar.GetDayOfWeek(EventStartTime));
                    DateTime startWeek = startTime.Date.AddDays(-(int)calendar.GetDayOfWeek(startTime));

                    int weeksSinceStart = (startWeek - eventStartWeek).Days / 7;
                    if (weeksSinceStart > 0)
                    {
                        if ((weeksSinceStart % WeeksInterval) != 0)
                        {
                            // Weeks to skip to reach the next week in the interval. For example,
                            // an interval of 3 and an offset of 4 gives 3 - 4 % 3 = 2 weeks.
                            weeksToSkip = WeeksInterval - weeksSinceStart % WeeksInterval;
                        }
                    }
                    if (actualStartTime > startTime)
                    {
                        if (weeksToSkip == 0)
                        {
                            startTime = startTime.AddDays(1);
                            // A Saturday moves on to the Sunday of the next week, which is not in the interval.
                            if (calendar.GetDayOfWeek(startTime) == DayOfWeek.Sunday)
                                weeksToSkip = WeeksInterval - 1;
                        }
                    }
                }
            }

            TimeSpan timeSpan = endTime.Subtract(startTime);

            if (timeSpan.Ticks < 0)
            {
                return null;
            }
            #endregion

            #region "Counting..."

            DayOfWeek wDay = calendar.GetDayOfWeek(startTime);
            //Forwarding length of weeksToSkip weeks
            if (weeksToSkip > 0)
            {
                startTime = calendar.AddWeeks(startTime, weeksToSkip);

                /// Assuming start of weeks used Sunday as of now.Any change new culture info later will e notable.
                while (wDay != DayOfWeek.Sunday)
                {
                    // Tests wDay, which is taken before AddWeeks. The date moves back to Sunday
                    // only because AddWeeks keeps the same weekday.
                    startTime = startTime.Subtract(new TimeSpan(1, 0, 0, 0));
                    wDay = calendar.GetDayOfWeek(startTime);
                }
            }
            else if (wDay != DayOfWeek.Sunday) /// Counting the remaining days of the current week
            {
                // Lists the rest of the current week, then jumps past the weeks that are not in
                // the interval.
                while (wDay != DayOfWeek.Sunday)
                {
                    DaysOfTheWeek currentDay = GetCorrespondingDay(wDay);
                    if (IsScheduledDay(currentDay))
                    {
                        if (startTime <= endTime)
                            listOfEventInstances.Add(new EventInstance(startTime, EventDuration, actionsList));

                        /// We break the loop if the number of instances are reached

                        if (maxInstancesCount != -1 && maxInstancesCount == listOfEventInstances.Count)
                        {
                            return listOfEventInstances;
                        }
                    }
                    startTime = startTime.AddDays(1);
                    wDay = calendar.GetDayOfWeek(startTime);
                }

                // Start of week, jump to next interval!
                startTime = calendar.AddWeeks(startTime, (WeeksInterval - 1));
            }

            DateTime currentTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);
            /// Assuming start of weeks used Sunday as of now.

            calendar.GetDayOfWeek(currentTime);
            if (currentTime >= endTime)
            {
                return listOfEventInstances;
            }

            while (currentTime <= endTime)
            {
                /// We traverse the days of the week
                bool found = false;

                while (!found)
                {
                    wDay = calendar.GetDayOfWeek(currentTime);
                    DaysOfTheWeek day = GetCorrespondingDay(wDay);
                    if (IsScheduledDay(day))
                    {
                        listOfEventInstances.Add(new EventInstance(currentTime, EventDuration, actionsList));

                        /// We break the loop if the number of instances are reached
                        if (maxInstancesCount != -1 && maxInstancesCount == listOfEventInstances.Count)
                        {
                            break;
                        }
                    }

                    currentTime = currentTime.AddDays(1);
                    wDay = calendar.GetDayOfWeek(currentTime);

                    // Each pass covers one Sunday-to-Saturday week. Adding WeeksInterval - 1 weeks
                    // afterwards gives a total step of WeeksInterval weeks.
                    if (wDay == DayOfWeek.Sunday || currentTime > endTime)
                    {
                        found = true;
                    }

                }
                /// out of the greater while loop
                if (currentTime > endTime || (maxInstancesCount != -1 && maxInstancesCount == listOfEventInstances.Count))
                {
                    break;
                }
                //Assuming start of weeks used Sunday as of now.Any change new culture info later will e notable.
                currentTime = calendar.AddWeeks(currentTime, (WeeksInterval - 1));
            }
            #endregion

            PrintInstanceDetails(listOfEventInstances);
            return listOfEventInstances;
        }
    }
}
