namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using Obvilix.Console.SDK;

    /// <summary>
    /// Delegate to fire event
    /// </summary>
    public delegate bool DelegateFireEvent(string productId, SchedulerEventArgs eventArgs);
    
    /// <summary>
    /// WCF contract. Overloaded methods are told apart by their OperationContract Name values.
    /// </summary>
    [ServiceContract(Namespace = @"Obvilix.Sheduler", Name = @"Contract")]
    public interface IScheduler
    {
        [OperationContract(Name = "GetSchedulerFactory")]
        SchedulerFactory GetSchedulerFactory();

        /// <summary>
        /// Schedules an event
        /// </summary>
        /// <param name="calendar">Calendar in which this event has to be scheduled, default calendar if not passed</param>
        [OperationContract(Name = "ScheduleEvent")]
        SchedulerErrorCodes ScheduleEvent(EventDefinition eventToSchedule, ref int numberOfConflicts, Calendar calendar = null, DateTime? conflictsDetectEndTime = null);

        /// <summary>
        /// This API is used to retrieve instances of all the scheduled events in given calendars.
        /// </summary>
        [OperationContract(Name = "GetEventIterator")]
        IEnumerator<EventInstance> GetEventIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null);

        /// <summary>
        /// This API is used to retrieve all actions of all the scheduled events in given calendars.
        /// </summary>
        /// <param name="calendars">Enumrator will be  returned for given calendars, default calendar if not passed</param>
        [OperationContract(Name = "GetActionIterator")]
        IEnumerator<ActionInstance> GetActionIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null);

        [OperationContract(Name = "GetDefaultCalendar")]
        Calendar GetDefaultCalendar();

        /// <summary>
        /// Retrieves a list containing all event conflicts in the calendars defined.
        /// </summary>
        [OperationContract(Name = "GetConflicts")]
        List<EventsConflictInfo> GetConflicts(DateTime startTime, DateTime endTime, List<Calendar> calendars = null);

        /// <summary>
        /// Retrieves a list containing the event instances conflicting with the given event between the given dates.
        /// </summary>
        [OperationContract(Name = "GetConflictsWithEvent")]
        List<EventsConflictInfo> GetConflicts(EventDefinition eventDefinition, DateTime? startTime = null, DateTime? endTime = null);

        /// <summary>
        /// This API returns the event definition corresponding to the event Id.
        /// </summary>
        [OperationContract(Name = "GetEventDefinitionByEventId")]
        EventDefinition GetEventDefinition(EventID eventId);

        /// <summary>
        /// Removes event from scheduler
        /// </summary>
        /// <param name="calendar">Calendar from which event will be removed, default calendar if not passed</param>
        [OperationContract(Name = "RemoveEvent")]
        SchedulerErrorCodes RemoveEvent(EventDefinition eventToDelete, Calendar calendar = null);

        /// <summary>
        /// This API imports a calendar object
        /// </summary>
        [OperationContract(Name = "ImportCalendar")]
        SchedulerErrorCodes ImportCalendar(Calendar calendarToImport);

        /// <summary>
        /// These APIs are utilities thats merges two or more calendars.
        /// </summary>
        [OperationContract(Name = "MergeCalendars")]
        Calendar MergeCalendars(Calendar calendar1, Calendar calendar2, bool removeAfterMerging = true);

        /// <summary>
        /// These APIs are utilities thats merges list of calendars.
        /// </summary>
        /// <returns>merge of all the calendars</returns>
        [OperationContract(Name = "MergeCalendarsList")]
        Calendar MergeCalendarsList(List<Calendar> calendars, bool removeAfterMerging = true);

        /// <summary>
        /// Returns true if event instances of given event conflicts with events already scheduled
        /// </summary>
        [OperationContract(Name = "HasConflicts")]
        int HasConflicts(EventDefinition eventDefinition, TimeSpan conflictDetectionPeriod);

        /// <summary>
        /// This API returns the event definition corresponding to the task Id.
        /// </summary>
        [OperationContract(Name = "GetEventDefinitionByTaskId")]
        EventDefinition GetEventDefinition(TaskId taskId);
    }
}
