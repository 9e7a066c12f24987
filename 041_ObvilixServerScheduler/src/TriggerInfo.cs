namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// When an event occurs: its first start, its optional end, the length of each occurrence and
    /// the next time it runs.
    /// </summary>
    [Serializable]
    public abstract class TriggerInfo
    {
        /// <param name="eventStartTime">first occurrence; now when not given</param>
        /// <param name="eventDuration">length of each occurrence in minutes</param>
        protected TriggerInfo(DateTime? eventStartTime, DateTime? eventEndTime, int eventDuration)
        {
            EventStartTime = eventStartTime ?? DateTime.Now;
            EventEndTime = eventEndTime;
            EventDuration = eventDuration;
            NextRunTime = DateTime.MinValue;
        }

        public DateTime EventStartTime { get; private set; }

        public DateTime? EventEndTime { get; private set; }

        public int EventDuration { get; private set; }

        /// <summary>
        /// Next fire time, set by the scheduler; DateTime.MinValue when none is known.
        /// </summary>
        public DateTime NextRunTime { get; set; }

        internal abstract List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList);

        internal abstract List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1);
    }
}
