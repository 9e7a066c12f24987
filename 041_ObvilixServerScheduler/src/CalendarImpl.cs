namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections;

    [Serializable]
    public class CalendarImpl : Calendar
    {
        public CalendarImpl(string calendarName)
            : base(calendarName)
        {
        }

        public override SchedulerErrorCodes AddEvent(EventDefinition eventToAdd)
        {
            lock (((ICollection)Events).SyncRoot)
            {
                if (Events.Exists(e => e.EventId.Equals(eventToAdd.EventId)))
                {
                    return SchedulerErrorCodes.EventAlreadyExists;
                }
                Events.Add(eventToAdd);
                eventToAdd.OwnerCalendar = this;
            }
            return SchedulerErrorCodes.Succeeded;
        }

        public override SchedulerErrorCodes DeleteEvent(EventDefinition eventToDelete)
        {
            lock (((ICollection)Events).SyncRoot)
            {
                int removed = Events.RemoveAll(e => e.EventId.Equals(eventToDelete.EventId));
                return removed > 0 ? SchedulerErrorCodes.Succeeded : SchedulerErrorCodes.EventDoesNotExist;
            }
        }
    }
}
