/*
 * Holds one group read back from the older serialized group format, and turns it into an SDK Group
 * through the factory. Groups form a tree through the parent and child fields. ToGroup keeps the
 * stored GroupId by calling the factory's internal CreateGroup overload. The stored filter is
 * converted into a new SDK filter on each call.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.Common;
using System.Xml.Serialization;

namespace Obvilix.Common.Groups.Upgrade
{
    /// <summary>
    /// API Group object
    /// </summary>
    [Serializable]
    class GroupData
    {
        public String GroupName { get; set; }
        public GroupId GroupId { get; set; }
        public MoroccoWorkstationFilter Filter { get; set; }
        public List<MoroccoRule> MasterRulesList { get; set; }

        /// <summary>
        /// Links this group to its parent, for walking the upgraded tree.
        /// </summary>
        public GroupData m_ParentNode = null;
        public List<GroupData> m_childNodes = null;
        /// <summary>
        /// Created empty on first access, so callers never get null.
        /// </summary>
        public List<GroupData> Children
        {
            get
            {
                if (m_childNodes == null)
                {
                    m_childNodes = new List<GroupData>();
                }
                return m_childNodes;
            }
        }

        /// <summary>
        /// Creates the group under the given parent, keeping its original id. Filter must be
        /// non-null, since it is dereferenced here.
        /// </summary>
        public Group ToGroup(GroupId parent, GroupManagerFactoryBase factory, List<PublicRule> rules)
        {
            GroupInfo returnGroupInfo = factory.CreateGroup(GroupId, parent, GroupName, Filter.ToFilter(factory, rules));
            return new Group(returnGroupInfo);
        }

        /// <summary>
        /// Places the group under the custom workstations group when no parent is given.
        /// </summary>
        public Group ToGroup(GroupManagerFactoryBase factory, List<PublicRule> rules)
        {
            GroupInfo returnGroupInfo = factory.CreateGroup(GroupId, new GroupId(ConsoleConstants.CustomWorkstationsGroupId), GroupName, Filter.ToFilter(factory, rules));
            return new Group(returnGroupInfo);
        }
    }
}
