using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// The workstations a group holds at one moment, and why each one is held.
    /// </summary>
    [DataContract]
    public abstract class GroupContents
    {
        public abstract List<WorkstationId> Workstations { get; }

        public abstract FilterMatchReason GetMatchReason(WorkstationId workstation);
    }
}
