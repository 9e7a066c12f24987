using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Something happened to a group; for a membership change, which workstations joined and
    /// which left it.
    /// </summary>
    [Serializable]
    public class GroupEventArgs : GroupEventArgsBase
    {
        public GroupEventArgs(GroupId affectedGroup, EWorkstationGroupsEvents eventMask)
            : this(affectedGroup, eventMask, new List<WorkstationId>(), new List<WorkstationId>())
        {
        }

        public GroupEventArgs(GroupId affectedGroup, EWorkstationGroupsEvents eventMask,
            IEnumerable<WorkstationId> workstationsJoining, IEnumerable<WorkstationId> workstationsLeaving)
            : base(eventMask)
        {
            AffectedGroup = affectedGroup;
            WorkstationsJoining = new List<WorkstationId>(workstationsJoining);
            WorkstationsLeaving = new List<WorkstationId>(workstationsLeaving);
        }

        public GroupId AffectedGroup { get; private set; }

        public List<WorkstationId> WorkstationsJoining { get; private set; }

        public List<WorkstationId> WorkstationsLeaving { get; private set; }
    }
}
