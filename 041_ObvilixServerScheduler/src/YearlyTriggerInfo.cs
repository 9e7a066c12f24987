namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;

    [Serializable]
    public class YearlyTriggerInfo : ScheduledTriggerInfo
    {
        /// <summary>
        /// Number of years on which trigger fires // EG: 1, 2, 3, 4 or 5 years
        /// </summary>
        public int YearsInterval { get; private set; }

        /// <summary>
        /// Fires once every YearsInterval years on the month, day and time of EventStartTime.
        /// YearsInterval must not be zero.
        /// </summary>
        public YearlyTriggerInfo(int yearsInterval = 1, DateTime? eventStartTime = null, DateTime? eventEndTime = null,
            int eventDuration = 0)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
            YearsInterval = yearsInterval;
        }

        /// <summary>
        /// Creates instances of this event using Default method
        /// </summary>
        internal override List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList)
        {
            MAX_INSTANCES_COUNT = Scheduler.MAX_INSTANCES_COUNT;
            // There is no default cap on the window, so the instance limit or EventEndTime is what
            // stops the loop.
            DateTime endTime = DateTime.MaxValue;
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
        /// Creates the instances between specified time according to settings.If max instances counts is present then number of instances
        /// created will be equal to max instances count.
        /// </summary>
        internal override List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1)
        {
            int yearsToSkip = 0;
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

                    // Moves the start date to the event's anniversary in startTime's year. Feb 29
                    // in a non-leap year falls back to the last day of the month.
                    startTime = new DateTime(startTime.Year, EventStartTime.Month, Math.Min(EventStartTime.Day, DateTime.DaysInMonth(startTime.Year, EventStartTime.Month)), EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);

                    // Checking if current year is part of years interval or not. 
                    /// if not then calculating next possible date according to following line
                    int yearsSinceStart = startTime.Date.Year - EventStartTime.Date.Year;
                    if ((yearsSinceStart % YearsInterval) != 0)
                    {
                        yearsToSkip = YearsInterval - yearsSinceStart % YearsInterval;
                    }

                    if (actualStartTime > startTime)
                    {
                        if (yearsToSkip == 0)
                            yearsToSkip = YearsInterval;
                    }
                }
            }

            TimeSpan timeSpan = endTime.Subtract(startTime);

            if (timeSpan.Ticks < 0)
            {
                return null;
            }

            Calendar calendar = new GregorianCalendar();
            List<EventInstance> listOfEventInstances = new List<EventInstance>();

            startTime = startTime.AddYears(yearsToSkip);
            DateTime currentDateTime = startTime;
            while (currentDateTime <= endTime)
            {
                listOfEventInstances.Add(new EventInstance(currentDateTime, EventDuration, actionsList));
                if (maxInstancesCount != -1 && maxInstancesCount == listOfEventInstances.Count)
                {
                    break;
                }
                // Calendar.AddYears can throw near DateTime.MaxValue. That is possible here
                // because the default end time is DateTime.MaxValue.
                currentDateTime = calendar.AddYears(currentDateTime, YearsInterval);
            }

            PrintInstanceDetails(listOfEventInstances);
            return listOfEventInstances;
        }
    }
}
