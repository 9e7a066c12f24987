namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Fires once, at EventStartTime.
    /// </summary>
    [Serializable]
    public class FixedTimeTriggerInfo : ScheduledTriggerInfo
    {
        public FixedTimeTriggerInfo(DateTime? eventStartTime = null, DateTime? eventEndTime = null, int eventDuration = 0)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
        }

        internal override List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList)
        {
            return CreateEventInstances(DateTime.Now, DateTime.MaxValue, actionsList, Scheduler.MAX_INSTANCES_COUNT);
        }

        /// <summary>
        /// The one instance when EventStartTime falls between startTime and endTime, else none.
        /// </summary>
        internal override List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1)
        {
            List<EventInstance> listOfEventInstances = new List<EventInstance>();
            if (EventStartTime >= startTime && EventStartTime <= endTime && maxInstancesCount != 0)
            {
                listOfEventInstances.Add(new EventInstance(EventStartTime, EventDuration, actionsList));
            }
            PrintInstanceDetails(listOfEventInstances);
            return listOfEventInstances;
        }
    }
}
