namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One occurrence of an event: its start, its length and the action instances it fires.
    /// </summary>
    [Serializable]
    public class EventInstance
    {
        /// <param name="duration">length of the occurrence in minutes</param>
        public EventInstance(DateTime startTime, int duration, List<ActionDefinition> actions)
        {
            StartTime = startTime;
            Duration = duration;
            ActionInstances = new List<ActionInstance>();
            foreach (ActionDefinition action in actions)
            {
                if (OwnerEventID == null)
                {
                    OwnerEventID = action.OwnerEvent;
                }
                ActionInstances.Add(new ActionInstance(action, this));
            }
        }

        public DateTime StartTime { get; private set; }

        public int Duration { get; private set; }

        public DateTime EndTime
        {
            get { return StartTime.AddMinutes(Duration); }
        }

        public EventID OwnerEventID { get; private set; }

        public List<ActionInstance> ActionInstances { get; private set; }

        /// <summary>
        /// Two occurrences conflict when their times overlap; an occurrence of no length overlaps
        /// another that starts at the same moment or runs across it. An instance does not conflict
        /// with itself.
        /// </summary>
        public bool IsEventConflictsWithGivenEvent(EventInstance other)
        {
            if (other == null || ReferenceEquals(this, other))
            {
                return false;
            }
            if (StartTime == other.StartTime)
            {
                return true;
            }
            return StartTime < other.EndTime && other.StartTime < EndTime;
        }
    }
}
