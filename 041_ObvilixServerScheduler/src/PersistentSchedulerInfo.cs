namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// What the scheduler saves between runs: its calendars, the misfired actions still to retry
    /// and the time it was saved (the misfire check at startup counts from it).
    /// </summary>
    [Serializable]
    internal class PersistentSchedulerInfo
    {
        public PersistentSchedulerInfo(DateTime schedulerShutdownTime, List<Calendar> calendars, TreeSet misfiredActions)
        {
            SchedulerShutdownTime = schedulerShutdownTime;
            Calendars = calendars;
            MisfiredActions = misfiredActions;
        }

        public DateTime SchedulerShutdownTime { get; private set; }

        public List<Calendar> Calendars { get; private set; }

        public TreeSet MisfiredActions { get; private set; }
    }
}
