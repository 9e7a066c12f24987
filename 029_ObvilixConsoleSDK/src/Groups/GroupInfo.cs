using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// What the groups manager knows of one group: its id, place in the tree, name and filter,
    /// and how the console shows it.
    /// </summary>
    [Serializable]
    public class GroupInfo
    {
        /// <summary>
        /// A group without an id, name or filter, as handed out for a scope node with no group.
        /// </summary>
        public GroupInfo()
        {
            Visible = true;
            Persistent = true;
            ContentRefreshPeriod = TimeSpan.MinValue;
        }

        public GroupInfo(GroupId id, GroupId parent, String name, WorkstationFilter filter)
            : this()
        {
            Id = id;
            Parent = parent;
            Name = name;
            Filter = filter;
        }

        public GroupId Id { get; set; }

        /// <summary>
        /// The parent group; null for a root group.
        /// </summary>
        public GroupId Parent { get; set; }

        public String Name { get; set; }

        public WorkstationFilter Filter { get; set; }

        /// <summary>
        /// Hidden groups are kept and evaluated but not shown in the console tree.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Only persistent groups are saved with the user's groups.
        /// </summary>
        public bool Persistent { get; set; }

        /// <summary>
        /// How often the group's members are worked out again even when nothing tells of a change;
        /// TimeSpan.MinValue for never.
        /// </summary>
        public TimeSpan ContentRefreshPeriod { get; set; }

        /// <summary>
        /// The tag of the icon the console shows for the group.
        /// </summary>
        public String GroupIconTag { get; set; }

        /// <summary>
        /// The icon tag the console shows for a member, by why it is a member.
        /// </summary>
        public Dictionary<FilterMatchReason, String> FilterMatchIcons { get; set; }
    }
}
