namespace Obvilix.Console.MMC {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Groups;

    using Obvilix.Common.Groups;

    /// <summary>
    /// Caches GroupInfo by GroupId. A null value marks a group that is known but must be refetched.
    /// Discovery groups are built from their id on each request and are never cached here.
    /// </summary>
    public class GroupsManager : WorkstationGroupsManagerProxy
    {
        protected CoreServiceClient CoreClient { get; set; }
        protected Dictionary<GroupId, GroupInfo> GroupCache { get; set; }
        private readonly object cacheLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupsManager"/> class.
        /// </summary>
        /// <param name="coreClient">The core client.</param>
        /// <param name="displayStringHandler">The display string handler.</param>
        internal GroupsManager(CoreServiceClient coreClient, GetDisplayStringDelegate displayStringHandler)
            : base(coreClient, "GroupsManager.svc", coreClient.TaskProcessor, coreClient.CreateDataStoreAccessHelper(false), displayStringHandler, new Tracing("CoreServiceClient", "GroupsManager"))
        {
            CoreClient = coreClient;
            GroupCache = new Dictionary<GroupId, GroupInfo>();
        }

        /// <summary>
        /// Create a new group.
        /// </summary>
        /// <param name="parent">The parent group.</param>
        /// <param name="groupName">The name of the group.</param>
        /// <param name="filter">The filter for the group.</param>
        /// <returns>The GroupInfo for the group created.</returns>
        public GroupInfo CreateGroup(GroupId parent, String groupName, WorkstationFilter filter)
        {
            return GroupFactory.CreateGroup(parent, groupName, filter);
        }

        /// <summary>
        /// Get the GroupInfo object for the group
        /// </summary>
        /// <param name="group">The group to query</param>
        /// <returns>The GroupInfo object for THE group</returns>
        public override GroupInfo GetGroupInfo(GroupId group)
        {
            // Ids starting with "LDAP" or "Network" never reach the cache or the core; their
            // GroupInfo is rebuilt on each call.
            if (IsNetworkDiscoveryGroup(group))
            {
                return BuildDiscoveryGroup(group);
            }

            GroupInfo result;
            bool cached;
            lock (cacheLock)
            {
                cached = GroupCache.TryGetValue(group, out result);
            }

            if (cached)
            {
                // A null entry was invalidated by a group event. The key is kept, because
                // SyncListCallback uses key presence to choose between RulesChanged and
                // GroupCreated.
                if (result == null)
                {
                    result = base.GetGroupInfo(group);
                    lock (cacheLock)
                    {
                        GroupCache[group] = result;
                    }
                    return result;
                }

                return result;
            }

            // On a miss, whatever the core returns is stored, so the key now counts as known.
            result = base.GetGroupInfo(group);
            lock (cacheLock)
            {
                GroupCache[group] = result;
            }
            return result;
        }

        /// <summary>
        /// Queues a background synchronization that generates group events for all known groups.
        /// </summary>
        public void SendFakeGroupEvents()
        {
            // SyncListCallback unboxes this state with (int), so the value must be a boxed int.
            // Otherwise the cast throws, and the exception is only logged.
            ThreadPool.QueueUserWorkItem(SyncListCallback, ConsoleConfig.DelayBetweenSynchronizeNotification);
        }

        /// <summary>
        /// Capture the group callbacks from the core. Invalidates the group cache.
        /// </summary>
        /// <param name="handlers">The IGroupEventhandlers</param>
        /// <param name="args">The group events args</param>
        protected override void OnGroupCallback(IEnumerable<GroupEventHandler> handlers, GroupEventArgs args)
        {
            // Invalidate the cache
            GroupId group = args.AffectedGroup;
            EWorkstationGroupsEvents mask = args.EventMask;

            lock (cacheLock)
            {
            // Creation stores null instead of fetching, which defers the core call to the next
            // GetGroupInfo.
            if ((mask & EWorkstationGroupsEvents.GroupCreated) != 0)
            {
                GroupCache[group] = null;
            }

            // These checks run in order. A mask with GroupDeleted and RulesChanged ends with a
            // null entry, because the later branch adds the key back.
            if ((mask & EWorkstationGroupsEvents.GroupDeleted) != 0)
            {
                GroupCache.Remove(group);
            }

            if ((mask & EWorkstationGroupsEvents.RulesChanged) != 0 ||
                 (mask & EWorkstationGroupsEvents.GroupMembershipChanged) != 0 ||
                 (mask & EWorkstationGroupsEvents.AdhocGroupChanged) != 0)
            {
                GroupCache[group] = null;
            }
            }

            // The cache is updated before the handlers run, so a handler that calls GetGroupInfo
            // gets fresh data.
            base.OnGroupCallback(handlers, args);
        }

        /// <summary>
        /// Synchronize our group list with the core's group list by generating group events
        /// </summary>
        /// <param name="delay">Time to wait between each group (in ms)</param>
        private void SyncListCallback(Object delay)
        {
            try
            {
                List<GroupId> existingGroups = new List<GroupId>();

                int delayInt = (int)delay;
                
                // Generate RulesChanged/GroupCreated events for everything
                foreach (GroupId group in GetAllGroups())
                {
                    // A cached key, even one holding null, counts as known and gets RulesChanged.
                    // Unknown groups get GroupCreated.
                    bool known;
                    lock (cacheLock)
                    {
                        known = GroupCache.ContainsKey(group);
                    }
                    if (known)
                    {
                        GenerateGroupEvent(group, EWorkstationGroupsEvents.RulesChanged);
                        existingGroups.Add(group);
                    }
                    else
                    {
                        GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupCreated);
                        existingGroups.Add(group);
                    }

                    // The sleep runs after every group. For example, 50 groups at 100 ms take
                    // about 5 s before the delete pass starts.
                    Thread.Sleep(delayInt);
                }

                // Generate GroupDeleted events for everything that we know about
                List<GroupId> keys;
                lock (cacheLock)
                {
                    keys = new List<GroupId>(GroupCache.Keys);
                }
                foreach (GroupId key in keys)
                {
                    // Discovery groups are built locally, so their absence from GetAllGroups does
                    // not mean they were deleted.
                    if (!existingGroups.Contains(key) && !IsNetworkDiscoveryGroup(key))
                    {
                        GenerateGroupEvent(key, EWorkstationGroupsEvents.GroupDeleted);
                    }

                    Thread.Sleep(delayInt);
                }
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace("Group synchronization thread is being aborted");
            }
            catch (Exception e)
            {
                // A failure ends the pass part way through. Events already sent are not undone.
                Tracer.Error("Unhandled exception while synchronizing groups list, groups may not be in sync", e);
            }
        }

        /// <summary>
        /// Helper method to determine of the group is a discovery group
        /// </summary>
        /// <param name="group">The group to check</param>
        /// <returns>If the group is a discovery group</returns>
        private bool IsNetworkDiscoveryGroup(GroupId group)
        {
            string groupStr = group.ToString();
            // The check is case-insensitive, so "network/..." and "ldap..." also count as
            // discovery groups.
            return groupStr.StartsWith("LDAP", StringComparison.CurrentCultureIgnoreCase) || groupStr.StartsWith("Network", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Build a GroupInfo object for a discovery group
        /// </summary>
        /// <param name="group">The discovery group</param>
        /// <returns>The GroupInfo object for the discovery group</returns>
        private GroupInfo BuildDiscoveryGroup(GroupId group)
        {
            WorkstationFilter filter = Factory.CreateFilter();
            string groupStr = group.ToString();
            string groupName = String.Empty;
            if (groupStr.StartsWith("Network", StringComparison.CurrentCultureIgnoreCase))
            {
                // The id must contain a '/' or components[1] throws IndexOutOfRangeException. For
                // example, "Network/lab" yields the name "LAB".
                string[] components = groupStr.Split('/');
                groupName = components[1].ToUpper();
                StatusItemId item = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "DomainDns");

                // Two separate rules match the name against DomainDns and WorkgroupNetBios,
                // ignoring case and surrounding spaces.
                Rule rule = CoreClient.GroupsManager.Factory.CreateRule();
                Clause clause = CoreClient.GroupsManager.Factory.CreateStringClause(item, EClauseOperations.Equal, groupName, EStringCompareOptions.IgnoreCase | EStringCompareOptions.Trim);
                rule.Add(clause);
                filter.AddRule(rule);

                item = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "WorkgroupNetBios");
                rule = CoreClient.GroupsManager.Factory.CreateRule();
                clause = CoreClient.GroupsManager.Factory.CreateStringClause(item, EClauseOperations.Equal, groupName, EStringCompareOptions.IgnoreCase | EStringCompareOptions.Trim);
                rule.Add(clause);
                filter.AddRule(rule);
            }

            if (groupStr.StartsWith("LDAP", StringComparison.CurrentCultureIgnoreCase))
            {
                StatusItemId item = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "IsDiscovered");
                Rule rule = CoreClient.GroupsManager.Factory.CreateRule();
                Clause clause = CoreClient.GroupsManager.Factory.CreateBoolClause(item, EClauseOperations.Equal, true);
                rule.Add(clause);
                filter.AddRule(rule);

                // The first five characters are dropped. For example, "LDAP/Sales" gives "Sales".
                // Ids shorter than five characters throw ArgumentOutOfRangeException.
                groupName = groupStr.Substring(5);
            }

            // Discovery groups are created with no parent.
            GroupInfo newGroup = CreateCustomGroupInfo(group, null, groupName, filter);
            return newGroup;
        }
    }
}
