/*
 * Wraps a GroupInfo so the id and filter read and write through to it, and checks workstation
 * statuses by WorkstationId against a GroupContents that the caller supplies rather than the group
 * holding it.
 */
#region Namespaces

using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

#endregion //Namespaces

namespace Obvilix.Common.Groups
{
    [System.Serializable]
    public class Group
    {
        #region Properties

        public GroupId Id => Info.Id;

        public GroupInfo Info { get; set; }

        public WorkstationFilter Filter
        {
            get => Info.Filter;
            set => Info.Filter = value;
        }

        #endregion //Properties

        #region Constructors

        public Group(GroupInfo groupInfo)
        {
            Info = groupInfo;
        }

        #endregion //Constructors

        #region Public Methods

        /// <summary>
        /// The group's own Info plays no part; membership depends only on the contents argument.
        /// </summary>
        public bool Contains(GroupContents contents, WorkstationStatus workstation)
        {
            return contents.Workstations.Contains(workstation.WorkstationId);
        }

        public bool Contains(GroupContents contents, List<WorkstationStatus> workstations)
        {
            var w = workstations.Where(workstation => { return contents.Workstations.Contains(workstation.WorkstationId); });
            // True only when every given workstation is in contents; an empty list gives true (0
            // == 0).
            return (w.Count() == workstations.Count);
        }

        public bool ContainsSubset(GroupContents contents, IEnumerable<WorkstationStatus> workstations)
        {
            var w = workstations.Where(workstation => { return contents.Workstations.Contains(workstation.WorkstationId); });
            // True when at least one workstation matches; an empty sequence gives false.
            return (w.Any());
        }

        #endregion //Public Methods
    }
}
