namespace Obvilix.Server.Scheduler
{
    using System.Collections.Generic;

    /// <summary>
    /// Walks event instances in start-time order.
    /// </summary>
    internal class EventIterator : SchedulerIterator<EventInstance>
    {
        public EventIterator(List<EventInstance> eventInstances)
            : base(eventInstances, (x, y) => x.StartTime.CompareTo(y.StartTime))
        {
        }
    }
}
