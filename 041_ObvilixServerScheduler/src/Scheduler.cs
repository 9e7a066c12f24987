/*
 * Keeps a list of calendars that hold event definitions, saves them to a binary file, and runs a
 * background engine thread that fires scheduled actions. The constructor picks one of two file
 * names from the internalScheduler flag and restores any saved state. If nothing usable is
 * restored, it starts with a single default calendar. It then builds the engine thread from the
 * restored info and forwards the engine's fire events to OnFireEvent subscribers. Queries copy
 * every calendar's events into a temporary combined calendar and expand the definitions into
 * instances over a time window, for iteration or conflict checks. Changes to a calendar signal the
 * engine to reconsider its next fire time and rewrite the saved file, and Dispose stops the engine
 * before a last save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// Owns the calendar list and the engine thread; dispose it to stop the thread and write the
    /// final state.
    /// </summary>
    internal class Scheduler : IDisposable
    {
        /// <summary>
        /// Matched case-insensitively by FindCalendar on restore, so a saved calendar named with
        /// any casing of this string becomes DefaultCalendar.
        /// </summary>
        public static readonly String DEFAULT_CALENDAR_NAME = "DefaultCalendar";
        /// <summary>
        /// Prefix for the names of the throwaway calendars built by CombineCalendars, giving names
        /// such as "__TEMP__{guid}"; those calendars are never added to Calendars.
        /// </summary>
        public static readonly String TEMP_CALENDAR_NAME_PREFIX = "__TEMP__";
        /// <summary>
        /// File name used when the constructor is called with internalScheduler set; it is resolved
        /// to a full path by SchedulerCommon.PersistedSchedulesFilePath.
        /// </summary>
        private static readonly String InternalSchedulerInfoFileName = "Schedules.bin";
        /// <summary>
        /// File name used by default, so the two kinds of scheduler never read or overwrite each
        /// other's saved calendars.
        /// </summary>
        private static readonly String CoreSchedulerInfoFileName = "CoreSchedules.bin";

        public static readonly int MAX_INSTANCES_COUNT = 3;

        private SchedulerFactoryImpl m_SchedulerFactory;
        private SchedulerEngineThread m_SchedulerEngineThread;
        /// <summary>
        /// The live calendar list; name and ID lookups and CombineCalendars lock its
        /// ICollection.SyncRoot while walking it.
        /// </summary>
        private List<Calendar> m_Calendars;
        private Tracing m_Tracer;

        /// <summary>
        /// Restored from the saved info, whose time is DateTime.Now at the moment of the last save,
        /// so it is the time of the last save; a scheduler with no saved file leaves it at
        /// default(DateTime).
        /// </summary>
        public DateTime SchedulerShutdownTime { get; private set; }

        public List<Calendar> Calendars
        {
            get { return m_Calendars; }
            private set { m_Calendars = value; }
        }

        /// <summary>
        /// Can be null after a restore whose calendars contain none named DEFAULT_CALENDAR_NAME,
        /// because FindCalendar then returns null.
        /// </summary>
        public Calendar DefaultCalendar { get; private set; }
        private object calendarsLock = new object();
        /// <summary>
        /// Serializes reads, writes and deletes of the saved files within this instance.
        /// </summary>
        private object m_FileAccessLock;
        private String SchedulerInfoFilePath;
        /// <param name="internalScheduler">true for the scheduler service's own scheduler, which
        /// keeps its schedules apart from the task processor's (both live in one assembly here, so
        /// the calling assembly no longer tells them apart)</param>
        public Scheduler(Tracing tracer, bool internalScheduler = false)
        {
            m_Tracer = tracer;
            // The flag picks which of the two saved-schedule files this instance reads and writes.
            if (internalScheduler)
            {
                SchedulerInfoFilePath = SchedulerCommon.PersistedSchedulesFilePath(InternalSchedulerInfoFileName);
            }
            else
            {
                SchedulerInfoFilePath = SchedulerCommon.PersistedSchedulesFilePath(CoreSchedulerInfoFileName);
            }

            // Must exist before the restore call below, which locks on it.
            m_FileAccessLock = new Object();

            // Stays true only when nothing was restored; it is passed to ToggleScheduleEngineState
            // to choose the engine's starting state.
            var isNewScheduler = true;
            // Null when the file is missing, empty, unreadable or holds another type; all of these
            // lead to a fresh default calendar.
            var persistedScheduler = RestoreSchdulerInfoFromPersistentStore();
            if (persistedScheduler == null)
            {
                m_Calendars = new List<Calendar>();
                DefaultCalendar = new CalendarImpl(DEFAULT_CALENDAR_NAME);
                m_Calendars.Add(DefaultCalendar);
            }
            else
            {
                // A restored info with a null or empty calendar list gets a fresh default
                // calendar, but it still counts as not new and still restores the shutdown time.
                if (persistedScheduler.Calendars != null && persistedScheduler.Calendars.Count > 0)
                {
                    Calendars = persistedScheduler.Calendars;
                    DefaultCalendar = FindCalendar(DEFAULT_CALENDAR_NAME);
                }
                else
                {
                    m_Calendars = new List<Calendar>();
                    DefaultCalendar = new CalendarImpl(DEFAULT_CALENDAR_NAME);
                    m_Calendars.Add(DefaultCalendar);
                }
                isNewScheduler = false;
                SchedulerShutdownTime = persistedScheduler.SchedulerShutdownTime;
            }

            m_SchedulerFactory = new SchedulerFactoryImpl();
            // The engine receives the restored info, possibly null, which carries the misfired
            // actions written by SaveSchdulerInfoInPersistentStore.
            m_SchedulerEngineThread = new SchedulerEngineThread(this, persistedScheduler, m_Tracer);
            m_SchedulerEngineThread.OnFireEvent += SchedulerEngineThread_OnFireEvent;
            m_SchedulerEngineThread.ToggleScheduleEngineState(isNewScheduler);
        }

        /// <summary>
        /// Raised through SchedulerEngineThread_OnFireEvent; the engine gets false back when
        /// nothing is subscribed.
        /// </summary>
        public event DelegateFireEvent OnFireEvent;

        /// <summary>
        /// Linear, case-insensitive name search under the list's SyncRoot; returns the first match,
        /// or null when no calendar has that name.
        /// </summary>
        private Calendar FindCalendar(String calendarName)
        {
            Calendar foundCalendar = null;

            lock (((ICollection)Calendars).SyncRoot)
            {
                foreach (var calendar in Calendars)
                {
                    if (calendar.Name.Equals(calendarName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        foundCalendar = calendar;
                        break;
                    }
                }
            }

            return foundCalendar;
        }

        /// <summary>
        /// Requires both a case-insensitive name match and an equal ID, so a different calendar
        /// that shares the name is not taken for this one; used by MergeCalendars.
        /// </summary>
        private Calendar FindCalendar(Calendar calendarToSearch)
        {
            Calendar calendar = null;

            lock (((ICollection)Calendars).SyncRoot)
            {
                foreach (var cal in Calendars)
                {
                    if (cal.Name.Equals(calendarToSearch.Name, StringComparison.InvariantCultureIgnoreCase)
                        && cal.ID.Equals(calendarToSearch.ID))
                    {
                        calendar = cal;
                        break;
                    }
                }
            }

            return calendar;
        }

        /// <summary>
        /// Exact ID match, with no name check; returns null when no calendar has the ID.
        /// </summary>
        private Calendar FindCalendarByID(String calendarId)
        {
            Calendar calendar = null;

            lock (((ICollection)Calendars).SyncRoot)
            {
                foreach (var cal in Calendars)
                {
                    if (cal.ID.Equals(calendarId))
                    {
                        calendar = cal;
                        break;
                    }
                }
            }

            return calendar;
        }

        /// <summary>
        /// Rebuilds a combined calendar on every call and returns the first definition with the
        /// EventID, searching in calendar order, or null if none matches.
        /// </summary>
        public EventDefinition GetEventDefinition(EventID eventId)
        {
            EventDefinition eventDefinition = null;
            Calendar combinedCalendar = CombineCalendars(Calendars);
            if (combinedCalendar == null)
            {
                return null;
            }
            lock (((ICollection)combinedCalendar.Events).SyncRoot)
            {
                foreach (EventDefinition eventDef in combinedCalendar.Events)
                {
                    if (eventDef.EventId.Equals(eventId))
                    {
                        eventDefinition = eventDef;
                        break;
                    }
                }
            }

            return eventDefinition;
        }

        /// <summary>
        /// Same search as the EventID overload, keyed on TaskId; if two definitions share a TaskId,
        /// the one in the earlier calendar wins.
        /// </summary>
        public EventDefinition GetEventDefinition(TaskId taskId)
        {
            EventDefinition eventDefinition = null;
            Calendar combinedCalendar = CombineCalendars(Calendars);
            if (combinedCalendar == null)
            {
                return null;
            }
            lock (((ICollection)combinedCalendar.Events).SyncRoot)
            {
                foreach (var eventDef in combinedCalendar.Events)
                {
                    if (eventDef.TaskId.Equals(taskId))
                    {
                        eventDefinition = eventDef;
                        break;
                    }
                }
            }

            return eventDefinition;
        }

        /// <summary>
        /// Returns the result of saving, or false when no definition has the TaskId or an exception
        /// is thrown; the rename is applied before the save, so a failed save leaves the new name
        /// in memory only.
        /// </summary>
        public bool RenameEvent(TaskId taskId, String newName, bool bReplaceAllActionsName)
        {
            var bRetVal = false;
            try
            {
                var eventDefinition = GetEventDefinition(taskId);
                if (eventDefinition == null)
                {
                    m_Tracer.Trace("Failed to rename event, Taskname : " + newName);
                    return false;
                }
                eventDefinition.EventName = newName;

                // When requested, every action of the event takes the event's new name as well.
                if (bReplaceAllActionsName)
                {
                    foreach (var actionDef in eventDefinition.Actions)
                    {
                        actionDef.ActionName = newName;

                    }
                }
                bRetVal = SaveSchdulerInfoInPersistentStore();
            }
            catch (Exception exception)
            {
                m_Tracer.Trace("Failed to rename event, Taskname : " + newName, exception);
            }

            return bRetVal;
        }

        // Temporarily union calendars to search for all events in Scheduler
        public Calendar CombineCalendars(List<Calendar> calendars)
        {
            // The "B" format puts braces around the GUID, so each combined calendar gets a unique
            // throwaway name.
            var calendarName = TEMP_CALENDAR_NAME_PREFIX + Guid.NewGuid().ToString("B");
            var combinedCalendar = new CalendarImpl(calendarName);
            lock (((ICollection)Calendars).SyncRoot)
            {
                // A null argument falls back to all calendars; the lock is always on Calendars,
                // even when a different list is passed.
                foreach (var cal in calendars ?? Calendars)
                {
                    // Events are appended calendar by calendar in list order, and a definition
                    // found in two calendars appears twice.
                    combinedCalendar.Events.AddRange(cal.Events);
                }
            }
            return combinedCalendar;
        }

        /// <summary>
        /// Wraps the instances from GetCombinedEvents in an EventIterator; a null calendars
        /// argument means all calendars.
        /// </summary>
        public IEnumerator<EventInstance> GetEventIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            var eventInstances = GetCombinedEvents(startTime, endTime, calendars);
            var eventIterator = new EventIterator(eventInstances);
            return eventIterator;
        }

        /// <summary>
        /// Expands each combined definition into its instances between startTime and endTime,
        /// grouped by definition rather than merged by time; a definition that returns null adds
        /// nothing.
        /// </summary>
        private List<EventInstance> GetCombinedEvents(DateTime startTime, DateTime endTime, List<Calendar> calendars)
        {
            if (calendars == null)
            {
                calendars = Calendars;
            }
            Calendar combinedCalendar = CombineCalendars(calendars);

            var eventInstances = new List<EventInstance>();
            List<EventInstance> eventsOfCurrentDefinition;
            lock (((ICollection)combinedCalendar.Events).SyncRoot)
            {
                foreach (var eventDefinition in combinedCalendar.Events)
                {
                    eventsOfCurrentDefinition = eventDefinition.CreateInstances(startTime, endTime);
                    if (eventsOfCurrentDefinition != null)
                    {
                        eventInstances.AddRange(eventsOfCurrentDefinition);
                    }
                }
            }
            return eventInstances;
        }

        /// <summary>
        /// Expands the window the same way as GetCombinedEvents, then flattens each event
        /// instance's ActionInstances into one list for an ActionIterator.
        /// </summary>
        public IEnumerator<ActionInstance> GetActionIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            if (calendars == null)
            {
                calendars = Calendars;
            }
            Calendar combinedCalendar = CombineCalendars(calendars);

            var actionInstances = new List<ActionInstance>();
            List<EventInstance> eventsOfCurrentDefinition;
            List<ActionInstance> actionsOfEventInstance;
            lock (((ICollection)combinedCalendar.Events).SyncRoot)
            {
                foreach (var eventDefinition in combinedCalendar.Events)
                {
                    eventsOfCurrentDefinition = eventDefinition.CreateInstances(startTime, endTime);
                    if (eventsOfCurrentDefinition != null)
                    {
                        foreach (var eventInstance in eventsOfCurrentDefinition)
                        {
                            actionsOfEventInstance = eventInstance.ActionInstances;
                            actionInstances.AddRange(actionsOfEventInstance);
                        }
                    }
                }
            }
            var actionIterator = new ActionIterator(actionInstances);
            return actionIterator;
        }

        /// <summary>
        /// Compares the definition's own instances, from EventStart to EventEnd or to one year from
        /// now when it has no end, with all calendars' instances inside the given window. Passing
        /// its EventId drops matches against its own saved instances, as when an existing event is
        /// updated. Returns null if either instance list is null.
        /// </summary>
        public List<EventsConflictInfo> GetConflicts(EventDefinition eventDefinition, DateTime startTime, DateTime endTime)
        {
            Calendar combinedCalendar = CombineCalendars(Calendars);

            var eventInstances = GetCombinedEvents(startTime, endTime, Calendars);

            List<EventInstance> eventsInstanceListToCompare = null;
            if (eventDefinition.EventEnd == null)
            {
                eventsInstanceListToCompare = eventDefinition.CreateInstances(eventDefinition.EventStart, DateTime.Now.AddYears(1));
            }
            else
            {
                eventsInstanceListToCompare = eventDefinition.CreateInstances(eventDefinition.EventStart, eventDefinition.EventEnd.Value);
            }
            if (eventsInstanceListToCompare != null && eventInstances != null)
            {
                return GetConflicts(eventsInstanceListToCompare, eventInstances, eventDefinition.EventId);
            }
            else
                return null;
        }

        /// <summary>
        /// Checks every pair, so 3 instances against 5 make 15 IsEventConflictsWithGivenEvent
        /// calls. Each instance with at least one conflict yields its own EventsConflictInfo
        /// wrapping a one-entry dictionary. For example, if the first instance clashes with two
        /// others and the third with one, the result has two entries.
        /// </summary>
        private List<EventsConflictInfo> GetConflicts(List<EventInstance> eventListToCompare, List<EventInstance> eventListToCompareWith, EventID eventToCompare = null)
        {
            var conflictedRes = new List<EventsConflictInfo>();
            for (int i = 0; i < eventListToCompare.Count; i++)
            {
                EventInstance eventInstanceToCompare = eventListToCompare[i];
                List<EventInstance> conflictedEvents = new List<EventInstance>();

                for (int j = 0; j < eventListToCompareWith.Count; j++)
                {
                    EventInstance eventInstance = eventListToCompareWith[j];
                    if (eventInstanceToCompare.IsEventConflictsWithGivenEvent(eventInstance))
                    {
                        //Don't play same event if it's an Update
                        if (eventToCompare != null && eventToCompare.Equals(eventInstance.OwnerEventID))
                            continue;
                        // Instances owned by eventToCompare were skipped just above, so only other
                        // events' instances are collected.
                        conflictedEvents.Add(eventInstance);                        
                    }
                }

                //This means we have conflict between at least 1 event
                if (conflictedEvents.Count > 0)
                {
                    IDictionary<EventInstance, List<EventInstance>> dict = new Dictionary<EventInstance, List<EventInstance>>();
                    dict[eventInstanceToCompare] = conflictedEvents;
                    EventsConflictInfo conflictedInfo = new EventsConflictInfo(dict);
                    conflictedRes.Add(conflictedInfo);
                }
            }

            return conflictedRes;
        }

        /// <summary>
        /// Checks the window's combined instances against the same list; no owner event is
        /// excluded, since eventToCompare is left null.
        /// </summary>
        public List<EventsConflictInfo> GetConflicts(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            if (calendars == null)
            {
                calendars = Calendars;
            }
            CombineCalendars(calendars);

            var combinedEvents = GetCombinedEvents(startTime, endTime, calendars);

            return GetConflicts(combinedEvents, combinedEvents);
        }

        /// <summary>
        /// Throws InvalidOperationException instead of returning an error code when an equal
        /// calendar is already present. Otherwise it adds the calendar and passes each of its
        /// events through ScheduleEvent with that calendar, which signals the engine and saves once
        /// per event. A calendar with no events is added but not saved here.
        /// </summary>
        public SchedulerErrorCodes ImportCalendar(Calendar calendarToImport)
        {
            // According to our requirement, we will not overwrite any existing calendar
            var foundCalendar = Calendars.FirstOrDefault(cal => cal.Equals(calendarToImport));
            if (foundCalendar != null)
            {
                m_Tracer.Trace("In Scheduler.ImportCalendar(). This calendar is already associated with current Scheduler instance.");
                throw new InvalidOperationException(
                    "This calendar is already associated with current Scheduler instance.");
            }

            Calendars.Add(calendarToImport);
            foreach (var eventDef in calendarToImport.Events)
            {
                ScheduleEvent(eventDef, calendarToImport);
            }
            return SchedulerErrorCodes.Succeeded;
        }

        public Calendar GetDefaultCalendar()
        {
            return DefaultCalendar;
        }

        /// <summary>
        /// Forwards engine fire events to subscribers. With several handlers attached, the
        /// multicast call returns the last handler's result.
        /// </summary>
        private bool SchedulerEngineThread_OnFireEvent(String productId, SchedulerEventArgs eventArgs)
        {
            return this.OnFireEvent != null && OnFireEvent(productId, eventArgs);
        }

        /// <summary>
        /// Returns null when the file is missing, empty or not a PersistentSchedulerInfo; read or
        /// deserialize exceptions are logged and also give null.
        /// </summary>
        private PersistentSchedulerInfo RestoreSchdulerInfoFromPersistentStore()
        {
            if (!System.IO.File.Exists(SchedulerInfoFilePath))
            {
                return null;
            }

            PersistentSchedulerInfo schedulerInfo = null;
            FileStream fileStream = null;
            try
            {
                lock (m_FileAccessLock)
                {
                    using (fileStream = new FileStream(SchedulerInfoFilePath, FileMode.Open, FileAccess.Read))
                    {
                        // A zero-length file is treated like a missing one, so the constructor
                        // builds a fresh default calendar.
                        if (fileStream != null && fileStream.Length > 0)
                        {
                            var bf = new BinaryFormatter();
                            fileStream.Position = 0;
                            fileStream.Seek(0, SeekOrigin.Begin);
                            // The as cast yields null instead of throwing when the stream holds a
                            // different type.
                            schedulerInfo = bf.Deserialize(fileStream) as PersistentSchedulerInfo;
                        }
                    }
                }
            }

            catch (Exception exception)
            {
                m_Tracer.Error("In Scheduler.RestoreSchdulerInfoFromPersistentStore(). ", exception);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
            }

            return schedulerInfo;
        }

        /// <summary>
        /// Returns true when the file does not exist or was deleted, and false only when
        /// File.Delete throws; the exception is logged.
        /// </summary>
        private bool DeleteFile(String filePath)
        {
            var bRetVal = true;
            if (File.Exists(filePath))
            {
                lock (m_FileAccessLock)
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception exception)
                    {
                        m_Tracer.Error("In Scheduler.DeleteFile(). ", exception);
                        bRetVal = false;
                    }
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Writes to a sibling file with ".tmp" appended and swaps it into place, so an exception
        /// while serializing leaves the previous saved file untouched. Returns false on any
        /// exception, after logging it.
        /// </summary>
        internal bool SaveSchdulerInfoInPersistentStore()
        {
            var tempFilePath = SchedulerInfoFilePath + ".tmp";
            // Clears a temp file left by an earlier failed save; its result is ignored, since
            // FileMode.Create truncates anyway.
            DeleteFile(tempFilePath);
            FileStream fileStream = null;
            try
            {
                lock (m_FileAccessLock)
                {
                    using (fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
                    {
                        if (fileStream != null)
                        {
                            // The DateTime.Now stored here is what the constructor later reads
                            // back as SchedulerShutdownTime; the engine's MisfiredActions are
                            // saved alongside the calendars.
                            var persistedScheduler = new PersistentSchedulerInfo(DateTime.Now, Calendars, m_SchedulerEngineThread.MisfiredActions);
                            var bf = new BinaryFormatter();
                            fileStream.Position = 0;
                            fileStream.Seek(0, SeekOrigin.Begin);
                            bf.Serialize(fileStream, persistedScheduler);
                        }
                    }
                    // File.Replace needs an existing destination, so the very first save moves the
                    // temp file instead; the null backup name means no backup copy is kept.
                    if (File.Exists(SchedulerInfoFilePath))
                    {
                        File.Replace(tempFilePath, SchedulerInfoFilePath, null);
                    }
                    else
                    {
                        File.Move(tempFilePath, SchedulerInfoFilePath);
                    }
                }
            }
            catch (Exception exception)
            {
                m_Tracer.Error("In Scheduler.SaveSchdulerInfoInPersistentStore(). ", exception);
                return false;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
            }
            return true;
        }

        public SchedulerFactoryImpl GetSchedulerFactory()
        {
            return m_SchedulerFactory;
        }

        //Schedule specific EventDefinition on specific Calendar
        public SchedulerErrorCodes ScheduleEvent(String calendarName, EventDefinition eventToSchedule)
        {
            Calendar calendar = FindCalendar(calendarName);
            if (calendar == null)
            {
                m_Tracer.Trace("In Scheduler.ScheduleEvent(). Calendar not found. Name: {0}" + calendarName);
                throw new Exception(string.Format("Calendar not found. Name: {0}", calendarName));
            }

            var result = ScheduleEvent(eventToSchedule, calendar);
            return result;
        }

        //Schedule specific eventDefinition on default Calendar
        public SchedulerErrorCodes ScheduleEvent(EventDefinition eventToSchedule, Calendar calendar = null)
        {
            if (calendar == null)
            {
                calendar = DefaultCalendar;
            }

            if (calendar == null)
            {
                throw new Exception(string.Format("Calendar not found. ID: {0}, Name: {1}", calendar.ID, calendar.Name));
            }

            var result = calendar.AddEvent(eventToSchedule);

            var firstAction = eventToSchedule.GetFirstActionToExecute();
            if (firstAction != null)
            {
                eventToSchedule.TriggerInfo.NextRunTime = firstAction.ExpectedFireTime;
                m_SchedulerEngineThread.SignalSchedulingChange(firstAction.ExpectedFireTime);
            }
            SaveSchdulerInfoInPersistentStore();
            return result;
        }

        /// <summary>
        /// Counts, before scheduling, how many of the new event's instances clash with at least one
        /// existing instance. The window runs from now to EventStart plus one year, or to
        /// conflictDetectEndTime. For example, 4 new instances of which 2 overlap give
        /// numberOfConflicts 2. The event is scheduled whatever the count, and the count is left
        /// unchanged if either list is null.
        /// </summary>
        public SchedulerErrorCodes ScheduleEvent(EventDefinition eventToSchedule, ref int numberOfConflicts, Calendar calendar = null, DateTime? conflictDetectEndTime = null)
        {
            List<EventInstance> eventsInstanceListToCompare = null;
            List<EventInstance> eventInstances = null;

            List<Calendar> calendars = null;

            // With no calendar given, conflicts are checked against all calendars, while the event
            // itself goes to DefaultCalendar.
            if (calendar != null)
                calendars = new List<Calendar>() { calendar };
            else
                calendars = Calendars;
            
            if (conflictDetectEndTime == null)
            {
                eventsInstanceListToCompare = eventToSchedule.CreateInstances(DateTime.Now, eventToSchedule.EventStart.AddYears(1));
                eventInstances = GetCombinedEvents(DateTime.Now, eventToSchedule.EventStart.AddYears(1), calendars);
            }
            else
            {
                eventsInstanceListToCompare = eventToSchedule.CreateInstances(DateTime.Now, conflictDetectEndTime.Value);
                eventInstances = GetCombinedEvents(DateTime.Now, conflictDetectEndTime.Value, calendars);
            }
            if (eventsInstanceListToCompare != null && eventInstances != null)
            {
                numberOfConflicts = GetConflicts(eventsInstanceListToCompare, eventInstances).Count;
            }
            return ScheduleEvent(eventToSchedule, calendar);
        }

        /// <summary>
        /// Pending action instances are removed from the engine before the definition leaves its
        /// calendar, which is the given one or DefaultCalendar when null. The engine is then
        /// signalled with no time and the calendars are saved; the calendar's DeleteEvent code is
        /// returned.
        /// </summary>
        public SchedulerErrorCodes RemoveEvent(EventDefinition eventToDelete, Calendar calendar = null)
        {
            m_SchedulerEngineThread.RemoveActionInstances(eventToDelete);
            var schedulerErrorCode = SchedulerErrorCodes.Failed;
            if (calendar != null)
            {
                schedulerErrorCode = calendar.DeleteEvent(eventToDelete);
            }
            else
            {
                schedulerErrorCode = DefaultCalendar.DeleteEvent(eventToDelete);
            }

            // As soon as deleting something, signal the engine to reevaluate soonest action.
            m_SchedulerEngineThread.SignalSchedulingChange();
            SaveSchdulerInfoInPersistentStore();
            return schedulerErrorCode;
        }

        /// <summary>
        /// Returns a new combined calendar with a throwaway "__TEMP__" name, which this method does
        /// not add to Calendars. When bRemoveAfterMerging is set, each source found by name and ID
        /// is removed from Calendars, and sources not found are only logged.
        /// </summary>
        public Calendar MergeCalendars(List<Calendar> calendars, bool bRemoveAfterMerging = true)
        {
            var mergedCalendar = CombineCalendars(calendars);

            if (bRemoveAfterMerging)
            {
                Calendar foundCalendar = null;
                foreach (var cal in calendars)
                {
                    foundCalendar = FindCalendar(cal);
                    if (foundCalendar != null)
                    {
                        Calendars.Remove(foundCalendar);
                    }
                    else
                    {
                        m_Tracer.Trace("In Scheduler.MergeCalendars(). Could not find Calendar " + cal.Name);
                        continue;
                    }
                }
            }
            return mergedCalendar;
        }

        /// <summary>
        /// Does nothing while the engine still has instances to fire for the event. Otherwise it
        /// expands the definition's default number of instances, and the first instance that has
        /// actions sends its first action's fire time to the engine and keeps the event. If none
        /// has actions, the definition is removed from the first calendar holding its EventId and
        /// the calendars are saved. This removal and save also run when no definition is found.
        /// </summary>
        public void DeleteThisEventIfPossible(ActionInstance actionInstance, EventID eventId)
        {
            var bContinue = true;
            var bEventOrActionInstancesNeedsRunning = m_SchedulerEngineThread.HasActionInstancesToFire(eventId, actionInstance);

            List<EventInstance> eventInstances = null;
            if (!bEventOrActionInstancesNeedsRunning)
            {
                // Check if this event instance is single event, if it is then remove it from all calendars
                var eventDefinition = GetEventDefinition(eventId);
                if (eventDefinition != null)
                {
                    eventInstances = eventDefinition.CreateDeafultNumberOfInstances();
                }
                // Check if any other upcoming instances need to be fired, if so then update scheduler engine thread
                var bActionInstancesFound = false;
                if (eventInstances != null && eventInstances.Count > 0)
                {
                    foreach (var evenInst in eventInstances)
                    {
                        if (evenInst.ActionInstances != null && evenInst.ActionInstances.Count > 0)
                        {
                            m_SchedulerEngineThread.SignalSchedulingChange(evenInst.ActionInstances[0].ExpectedFireTime);
                            bActionInstancesFound = true;
                            break;
                        }
                    }
                }
                if (!bActionInstancesFound)
                    bContinue = false;
            }
            // Need to delete this action; all action instances of this action have been fired
            if (!bContinue)
            {
                var bFound = false;
                foreach (var cal in Calendars)
                {
                    // Only the first matching definition in the first calendar that contains it is
                    // removed, after which both loops stop.
                    lock (cal)
                    {
                        for (var index = 0; index < cal.Events.Count; index++)
                        {
                            if (cal.Events[index].EventId.Equals(eventId))
                            {
                                bFound = true;
                                cal.Events.RemoveAt(index);
                                break;
                            }
                        }
                    }
                    if (bFound)
                        break;
                }
                SaveSchdulerInfoInPersistentStore();
            }
        }

        /// <summary>
        /// Shuts the engine down first, then saves; the final save includes the engine's
        /// MisfiredActions.
        /// </summary>
        public void Dispose()
        {
            m_SchedulerEngineThread.Shutdown();
            SaveSchdulerInfoInPersistentStore();
        }

        /// <summary>
        /// Delegates to the engine thread, which handles the misfired actions it holds.
        /// </summary>
        internal void RunMisfiredActions()
        {
            m_SchedulerEngineThread.HandleMisfiredEvents();
        }
    }
}
