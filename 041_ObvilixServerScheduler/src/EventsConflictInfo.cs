namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An event instance and the instances it conflicts with.
    /// </summary>
    [Serializable]
    public class EventsConflictInfo
    {
        public EventsConflictInfo(IDictionary<EventInstance, List<EventInstance>> conflictedEvents)
        {
            ConflictedEvents = conflictedEvents;
        }

        public IDictionary<EventInstance, List<EventInstance>> ConflictedEvents { get; private set; }
    }
}
