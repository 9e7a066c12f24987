namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;

    /// <summary>
    /// The Core Server's scheduler service (IScheduler, hosted as Scheduler.svc): a scheduler of
    /// its own, with its own schedules file, apart from the task processor's. Each fire goes to
    /// its subscribers (the Core Server's task processor, which runs the task the event names);
    /// the Core Server creates it at start and shuts it down at stop.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class SchedulerService : IScheduler
    {
        private readonly Scheduler m_Scheduler;

        public SchedulerService()
        {
            m_Scheduler = new Scheduler(new Tracing("CoreServer", "SchedulerService"), true);
            m_Scheduler.OnFireEvent += FireEvent;
        }

        public event DelegateFireEvent OnFireEvent;

        /// <summary>
        /// A fire no subscriber takes counts as failed; a fired event that will not fire again is
        /// removed, as the task processor's scheduler does with its own.
        /// </summary>
        private bool FireEvent(string productId, SchedulerEventArgs eventArgs)
        {
            DelegateFireEvent handler = OnFireEvent;
            bool fired = handler != null && handler(productId, eventArgs);
            m_Scheduler.DeleteThisEventIfPossible(eventArgs.ActionInstance, eventArgs.ActionDefinition.OwnerEvent);
            return fired;
        }

        public void Shutdown()
        {
            m_Scheduler.Dispose();
        }

        public SchedulerFactory GetSchedulerFactory()
        {
            return m_Scheduler.GetSchedulerFactory();
        }

        public SchedulerErrorCodes ScheduleEvent(EventDefinition eventToSchedule, ref int numberOfConflicts, Calendar calendar = null, DateTime? conflictsDetectEndTime = null)
        {
            return m_Scheduler.ScheduleEvent(eventToSchedule, ref numberOfConflicts, calendar, conflictsDetectEndTime);
        }

        public IEnumerator<EventInstance> GetEventIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            return m_Scheduler.GetEventIterator(startTime, endTime, calendars);
        }

        public IEnumerator<ActionInstance> GetActionIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            return m_Scheduler.GetActionIterator(startTime, endTime, calendars);
        }

        public Calendar GetDefaultCalendar()
        {
            return m_Scheduler.GetDefaultCalendar();
        }

        public List<EventsConflictInfo> GetConflicts(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            return m_Scheduler.GetConflicts(startTime, endTime, calendars);
        }

        /// <summary>
        /// Without dates the scheduled events are taken from now to a year from now.
        /// </summary>
        public List<EventsConflictInfo> GetConflicts(EventDefinition eventDefinition, DateTime? startTime = null, DateTime? endTime = null)
        {
            DateTime start = startTime ?? DateTime.Now;
            return m_Scheduler.GetConflicts(eventDefinition, start, endTime ?? start.AddYears(1));
        }

        public EventDefinition GetEventDefinition(EventID eventId)
        {
            return m_Scheduler.GetEventDefinition(eventId);
        }

        public EventDefinition GetEventDefinition(TaskId taskId)
        {
            return m_Scheduler.GetEventDefinition(taskId);
        }

        public SchedulerErrorCodes RemoveEvent(EventDefinition eventToDelete, Calendar calendar = null)
        {
            return m_Scheduler.RemoveEvent(eventToDelete, calendar);
        }

        public SchedulerErrorCodes ImportCalendar(Calendar calendarToImport)
        {
            return m_Scheduler.ImportCalendar(calendarToImport);
        }

        public Calendar MergeCalendars(Calendar calendar1, Calendar calendar2, bool removeAfterMerging = true)
        {
            return m_Scheduler.MergeCalendars(new List<Calendar> { calendar1, calendar2 }, removeAfterMerging);
        }

        public Calendar MergeCalendarsList(List<Calendar> calendars, bool removeAfterMerging = true)
        {
            return m_Scheduler.MergeCalendars(calendars, removeAfterMerging);
        }

        /// <summary>
        /// The number of the event's instances that conflict with scheduled events in the coming
        /// period.
        /// </summary>
        public int HasConflicts(EventDefinition eventDefinition, TimeSpan conflictDetectionPeriod)
        {
            DateTime now = DateTime.Now;
            List<EventsConflictInfo> conflicts = m_Scheduler.GetConflicts(eventDefinition, now, now.Add(conflictDetectionPeriod));
            return conflicts == null ? 0 : conflicts.Count;
        }
    }
}
