/*
 * Declares an abstract factory for the scheduler's calendars, events and actions, plus one
 * concrete factory whose methods hand their arguments unchanged to the matching constructors. The
 * KnownType attribute lets data-contract serialization accept a SchedulerFactoryImpl wherever a
 * SchedulerFactory is declared.
 */
#region Reference

using System;

using Obvilix.Console.Common;



#endregion

namespace Obvilix.Server.Scheduler
{
    #region abstract_factory

    #endregion

    [System.Runtime.Serialization.KnownType(typeof(SchedulerFactoryImpl))]
    public abstract class SchedulerFactory
    {
        public abstract Calendar CreateCalendar(string calendarName);

        public abstract EventDefinition CreateEvent(string eventName, 
            Calendar ownerCalendar, TriggerInfo triggerInfo,
            string productId, Obvilix.Console.SDK.TaskId taskId);

        /// <summary>
        /// A named argument is matched against the static type of the call: through a
        /// SchedulerFactory reference it must be written eelativeTimeType, through
        /// SchedulerFactoryImpl relativeTimeType. Both declarations default to FromEventStart, so
        /// omitting it gives the same value either way.
        /// </summary>
        public abstract ActionDefinition CreateAction(string actionName, EventDefinition ownerEvent
            , TimeSpan relativeTime, string callbackInfo, RelativeTimeType eelativeTimeType = RelativeTimeType.FromEventStart);
    }

    #region concrete_factory
    /// <summary>
    /// Each call constructs a fresh object, so repeated calls with equal arguments never return the
    /// same instance.
    /// </summary>
    public class SchedulerFactoryImpl : SchedulerFactory
    {
        #region base_class_overrides

        public override Calendar CreateCalendar( string calendarName)
        {
            return new CalendarImpl( calendarName );
        }

        public override ActionDefinition CreateAction(string actionName, EventDefinition ownerEvent , TimeSpan relativeTime,
            string callbackInfo, RelativeTimeType relativeTimeType = RelativeTimeType.FromEventStart)
        {
            return new ActionDefinition(actionName, ownerEvent, relativeTime, callbackInfo, relativeTimeType);
        }
        public override EventDefinition CreateEvent(string eventName, 
            Calendar ownerCalendar, TriggerInfo triggerInfo,
            string productId, Obvilix.Console.SDK.TaskId taskId)
        {
            return new EventDefinition(eventName, ownerCalendar, triggerInfo, productId, taskId);
        }
        #endregion

    }
#endregion

}
