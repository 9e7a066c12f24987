using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Tells subscribers that alerts changed: which alerts, how, and the old and new value (an
    /// Alert, or for a status change the new status). A deleted-workstations event carries the
    /// deleted workstations instead.
    /// </summary>
    public class AlertEvent : EventArgs
    {
        /// <summary>
        /// Bits, so a subscription can ask for several kinds at once.
        /// </summary>
        [Flags]
        public enum EAlertEventType
        {
            None = 0,
            AddAlert = 0x01,
            DeleteAlert = 0x02,
            UpdateAlertStatus = 0x04,
            Status = 0x08,
            ModelChanged = 0x10,
            DeletedWorkstations = 0x20
        }

        public AlertEvent(EAlertEventType eventType, List<AlertId> alertIds, object oldValue, object newValue)
        {
            EventType = eventType;
            AlertIds = alertIds ?? new List<AlertId>();
            OldValue = oldValue;
            NewValue = newValue;
            DeletedWks = null;
        }

        public AlertEvent(EAlertEventType eventType, List<WorkstationId> workstations)
            : this(eventType, null, null, null)
        {
            DeletedWks = workstations ?? new List<WorkstationId>();
        }

        public EAlertEventType EventType { get; private set; }
        public List<AlertId> AlertIds { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
        /// <summary>
        /// The deleted workstations of a DeletedWorkstations event; null for other events.
        /// </summary>
        public List<WorkstationId> DeletedWks { get; private set; }

        /// <summary>
        /// Whether a subscription to the 'subscribed' kinds covers an event of 'eventType'.
        /// </summary>
        public static bool IncludesEventType(EAlertEventType subscribed, EAlertEventType eventType)
        {
            return eventType != EAlertEventType.None && (subscribed & eventType) == eventType;
        }
    }
}
