namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;
    using Obvilix.Console.SDK;

    /// <summary>
    /// A scheduled event: its trigger, the task and product it runs for, and the actions fired at
    /// each of its instances.
    /// </summary>
    [Serializable]
    public class EventDefinition
    {
        public EventDefinition(string eventName, Calendar ownerCalendar, TriggerInfo triggerInfo, string productId, TaskId taskId)
        {
            EventId = new EventID();
            EventName = eventName;
            OwnerCalendar = ownerCalendar;
            TriggerInfo = triggerInfo;
            ProductId = productId;
            TaskId = taskId;
            Actions = new List<ActionDefinition>();
        }

        public EventID EventId { get; private set; }

        public string EventName { get; set; }

        public Calendar OwnerCalendar { get; internal set; }

        public TriggerInfo TriggerInfo { get; private set; }

        public string ProductId { get; private set; }

        public TaskId TaskId { get; private set; }

        public List<ActionDefinition> Actions { get; private set; }

        public DateTime EventStart
        {
            get { return TriggerInfo.EventStartTime; }
        }

        public DateTime? EventEnd
        {
            get { return TriggerInfo.EventEndTime; }
        }

        public void AddAction(ActionDefinition actionDefinition)
        {
            Actions.Add(actionDefinition);
        }

        /// <summary>
        /// The instances falling between startTime and endTime; null when the event cannot occur
        /// in that range.
        /// </summary>
        public List<EventInstance> CreateInstances(DateTime startTime, DateTime endTime)
        {
            return TriggerInfo.CreateEventInstances(startTime, endTime, Actions);
        }

        /// <summary>
        /// The next few instances from now (Scheduler.MAX_INSTANCES_COUNT).
        /// </summary>
        public List<EventInstance> CreateDeafultNumberOfInstances()
        {
            return TriggerInfo.CreateDeafultNumberOfInstances(Actions);
        }

        /// <summary>
        /// The earliest action instance due after now, or null when the event has no more.
        /// </summary>
        public ActionInstance GetFirstActionToExecute()
        {
            List<EventInstance> instances = CreateDeafultNumberOfInstances();
            if (instances == null)
            {
                return null;
            }

            DateTime now = DateTime.Now;
            ActionInstance first = null;
            foreach (EventInstance eventInstance in instances)
            {
                foreach (ActionInstance actionInstance in eventInstance.ActionInstances)
                {
                    if (actionInstance.ExpectedFireTime > now &&
                        (first == null || actionInstance.ExpectedFireTime < first.ExpectedFireTime))
                    {
                        first = actionInstance;
                    }
                }
            }
            return first;
        }
    }
}
