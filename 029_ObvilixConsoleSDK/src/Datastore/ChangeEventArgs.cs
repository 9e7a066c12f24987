using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// A change of the data store: what kind of change, and the workstations it concerns (for a
    /// delete, the workstations deleted).
    /// </summary>
    public class ChangeEventArgs : EventArgs
    {
        public ChangeEventArgs(EnterpiseNotification eventType)
            : this(eventType, new List<WorkstationId>())
        {
        }

        public ChangeEventArgs(EnterpiseNotification eventType, List<WorkstationId> workstations)
        {
            EventType = eventType;
            DeletedWks = workstations ?? new List<WorkstationId>();
        }

        public EnterpiseNotification EventType { get; private set; }

        public List<WorkstationId> DeletedWks { get; private set; }
    }
}
