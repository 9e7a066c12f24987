using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Tells subscribers that an alert model was created, updated or deleted, with the model
    /// before and after.
    /// </summary>
    public class AlertModelEvent : EventArgs
    {
        /// <summary>
        /// Bits, so a subscription can ask for several kinds at once. The server raises Create,
        /// Update and Delete; Added, Updated and Deleted are the same values under the names the
        /// console reads.
        /// </summary>
        [Flags]
        public enum EAlertModelEventType
        {
            None = 0,
            Create = 0x01,
            Update = 0x02,
            Delete = 0x04,
            Added = Create,
            Updated = Update,
            Deleted = Delete
        }

        public AlertModelEvent(EAlertModelEventType eventType, AlertModelId alertModelId, AlertModel oldValue, AlertModel newValue)
        {
            EventType = eventType;
            AlertModelId = alertModelId;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public EAlertModelEventType EventType { get; private set; }
        public AlertModelId AlertModelId { get; private set; }
        public AlertModel OldValue { get; private set; }
        public AlertModel NewValue { get; private set; }

        /// <summary>
        /// Whether a subscription to the 'subscribed' kinds covers an event of 'eventType'.
        /// </summary>
        public static bool IncludesEventType(EAlertModelEventType subscribed, EAlertModelEventType eventType)
        {
            return eventType != EAlertModelEventType.None && (subscribed & eventType) == eventType;
        }
    }
}
