namespace Obvilix.Server.Scheduler
{
    using System;
    using Obvilix.Console.SDK;

    /// <summary>
    /// What is fired for each instance of an event, at an offset from the instance's start or end.
    /// </summary>
    [Serializable]
    public class ActionDefinition
    {
        public ActionDefinition(string actionName, EventDefinition ownerEvent, TimeSpan relativeTime, string callbackInfo, RelativeTimeType relativeTimeType)
        {
            ActionName = actionName;
            OwnerEvent = ownerEvent.EventId;
            TaskId = ownerEvent.TaskId;
            ProductId = ownerEvent.ProductId;
            RelativeTime = relativeTime;
            CallbackInfo = callbackInfo;
            RelativeTimeType = relativeTimeType;
        }

        public string ActionName { get; set; }

        public EventID OwnerEvent { get; private set; }

        public TaskId TaskId { get; private set; }

        public string ProductId { get; private set; }

        public TimeSpan RelativeTime { get; private set; }

        public string CallbackInfo { get; private set; }

        public RelativeTimeType RelativeTimeType { get; private set; }

        /// <summary>
        /// The time this action fires for the given event instance.
        /// </summary>
        internal DateTime GetFireTime(EventInstance eventInstance)
        {
            DateTime from = RelativeTimeType == RelativeTimeType.FromEventEnd ? eventInstance.EndTime : eventInstance.StartTime;
            return from.Add(RelativeTime);
        }
    }
}
