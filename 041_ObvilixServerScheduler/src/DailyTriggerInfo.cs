namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Fires at EventStartTime's time of day every DaysInterval days, counted from EventStartTime.
    /// </summary>
    [Serializable]
    public class DailyTriggerInfo : ScheduledTriggerInfo
    {
        public int DaysInterval { get; private set; }

        public DailyTriggerInfo(int daysInterval = 1, DateTime? eventStartTime = null, DateTime? eventEndTime = null, int eventDuration = 0)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
            DaysInterval = daysInterval;
        }

        internal override List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList)
        {
            MAX_INSTANCES_COUNT = Scheduler.MAX_INSTANCES_COUNT;
            DateTime endTime = DateTime.Now.AddYears(1);
            if (EventEndTime != null && endTime > EventEndTime.Value)
            {
                endTime = EventEndTime.Value;
            }

            List<EventInstance> instances = CreateEventInstances(DateTime.Now, endTime, actionsList, MAX_INSTANCES_COUNT);
            MAX_INSTANCES_COUNT = -1;
            return instances;
        }

        /// <summary>
        /// Returns null when the range is empty once startTime is clamped to EventStartTime.
        /// </summary>
        internal override List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1)
        {
            DateTime currentDateTime = EventStartTime;
            if (startTime > EventStartTime)
            {
                // The first day of the interval that is not before startTime.
                int days = (startTime.Date - EventStartTime.Date).Days;
                int offset = (DaysInterval - days % DaysInterval) % DaysInterval;
                currentDateTime = EventStartTime.AddDays(days + offset);
                if (currentDateTime < startTime)
                {
                    currentDateTime = currentDateTime.AddDays(DaysInterval);
                }
            }
            else
            {
                startTime = EventStartTime;
            }

            if (endTime < startTime)
            {
                return null;
            }

            List<EventInstance> listOfEventInstances = new List<EventInstance>();
            while (currentDateTime <= endTime)
            {
                listOfEventInstances.Add(new EventInstance(currentDateTime, EventDuration, actionsList));
                if (maxInstancesCount != -1 && maxInstancesCount == listOfEventInstances.Count)
                {
                    break;
                }
                currentDateTime = currentDateTime.AddDays(DaysInterval);
            }

            PrintInstanceDetails(listOfEventInstances);
            return listOfEventInstances;
        }
    }
}
