using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Wrapper around access to the remote groups database. Since the remote database
    /// requires client-side caching for speed purposes, the interface works slightly
    /// differently than most of our other Common objects.
    /// </summary>
    /// <remarks>
    /// Changes made on the server are published as group, membership and rule
    /// events, which are forwarded to the groups manager.
    /// </remarks>
    internal class WorkstationGroupsManagerClient : WcfDuplexClient<IGroupsManagerContract>, IRemoteLock
    {
        private RemoteLockClient LockClient { get; set; }

        private WorkstationGroupsManagerProxy GroupsManager { get; set; }

        public WorkstationGroupsManagerClient(WorkstationGroupsManagerProxy groupsManager, WcfObjectFactory wcfFactory, string objectName)
            : base(wcfFactory, objectName)
        {
            // Every key returned by the Lock overloads is handed to this client, which calls back
            // into RefreshLock through this object on the keep-alive interval until the key is
            // removed.
            LockClient = new RemoteLockClient(ConsoleConstants.LockKeepAliveInterval, this);
            GroupsManager = groupsManager;

            // The three topic strings must match those the service publishes; a mismatch drops
            // that kind of change silently, with no error.
            wcfFactory.ServiceEvents.Subscribe("GroupManager/GroupMembership", HandleGroupMembershipEvent);
            wcfFactory.ServiceEvents.Subscribe("GroupManager/Group", HandleGroupEvent);
            wcfFactory.ServiceEvents.Subscribe("GroupManager/Rule", HandleRuleEvent);
        }

        /// <summary>
        /// Reads the group id from a server-published groups event
        /// </summary>
        private GroupId ReadGroupId(PublishedEventArgs args)
        {
            string id = args.Details.Get<string>("group");
            try
            {
                // The id is first parsed with the flag set to true; if that format is rejected,
                // the same string is kept with the flag set to false, so one event never fails on
                // the shape of its group id.
                return new GroupId(id, true);
            }
            catch (FormatException)
            {
                // Only FormatException falls back here; any other exception from the constructor
                // leaves the event handler.
                return new GroupId(id, false);
            }
        }

        private void HandleGroupMembershipEvent(Object sender, PublishedEventArgs args)
        {
            GroupId group = ReadGroupId(args);
            EWorkstationGroupsEvents type = args.Details.Get<EWorkstationGroupsEvents>("type");
            // Joining and leaving workstations arrive as raw Guids and are wrapped as
            // WorkstationId values; the Select calls are lazy, so the wrapping happens when the
            // arguments enumerate them.
            List<Guid> joining = args.Details.GetList<Guid>("joining");
            List<Guid> leaving = args.Details.GetList<Guid>("leaving");

            GroupEventArgs groupArgs = new GroupEventArgs(group, type, joining.Select(w => new WorkstationId(w)), leaving.Select(w => new WorkstationId(w)));
            OnGroupEvent(groupArgs);
        }

        private void HandleGroupEvent(Object sender, PublishedEventArgs args)
        {
            GroupId group = ReadGroupId(args);
            EWorkstationGroupsEvents type = args.Details.Get<EWorkstationGroupsEvents>("type");
            GroupEventArgs groupArgs = new GroupEventArgs(group, type);
            OnGroupEvent(groupArgs);
        }

        private void HandleRuleEvent(Object sender, PublishedEventArgs args)
        {
            string id = args.Details.Get<string>("rule");
            // The "rule" detail must hold a Guid string; a null value throws ArgumentNullException
            // and a malformed one throws FormatException, both before the notification is
            // forwarded.
            Guid g = new Guid(id);

            //Field "m_Guid" set by reflection because it is holds a private member of another object 
            RuleId rule = new RuleId();
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            FieldInfo field = typeof(UniqueId).GetField("m_Guid", flags);
            // RuleId exposes no way to set its Guid, so the value is written into the private
            // m_Guid field of its UniqueId base; renaming or retyping that field makes GetField
            // return null and this line throw on every rule event.
            field.SetValue(rule, g);

            EWorkstationGroupsEvents mask = args.Details.Get<EWorkstationGroupsEvents>("mask");
            // Event callbacks arrive on a service thread, so the notification is marshalled
            // through SynchronizedInvoke rather than calling the groups manager directly.
            SynchronizedInvoke(() => GroupsManager.RuleNotification(rule, mask));
        }

        public virtual void OnGroupEvent(GroupEventArgs groupArgs)
        {
            // Virtual, so a subclass can intercept membership and group events; both handlers
            // above route through here.
            SynchronizedInvoke(() => this.GroupsManager.GroupNotification(groupArgs));
        }

        /// <summary>
        /// A helper class used to marshal the callback parameters between
        /// callback threads.
        /// </summary>
        internal class CallbackInfoParam
        {
            public CallbackInfoParam(GroupEventArgs args)
            {
                IsGroupCallback = true;
                Args = args;
                Mask = args.EventMask;
            }

            public CallbackInfoParam(RuleId rule, EWorkstationGroupsEvents mask)
            {
                IsGroupCallback = false;
                Rule = rule;
                Mask = mask;
            }

            public bool IsGroupCallback { get; private set; }
            public RuleId Rule { get; private set; }
            public GroupId Group
            {
                get { return Args.AffectedGroup; }
            }
            public EWorkstationGroupsEvents Mask { get; private set; }
            public GroupEventArgs Args { get; private set; }
        }

        /// <summary>
        /// Returns the subgroups of the given group.
        /// </summary>
        /// <param name="parent">The parent to find the children of.</param>
        /// <returns>A list of groups corresponding to the existing subgroups.</returns>
        public virtual List<GroupId> GetGroupChildren(GroupId parent)
        {
            // On a failed call the caller receives an empty list, so an unreachable server looks
            // the same as a group with no children.
            return RemoteCall(service => service.GetGroupChildren(parent))
                .OnError(() => new List<GroupId>())
                .Execute();
        }

        /// <summary>
        /// Adds a group with the specified name to the parent group
        /// </summary>
        /// <param name="groupInfo">The group to add</param>
        /// <returns>True Returned if the group was added successfully, false if not.</returns>
        public virtual bool AddGroup(GroupInfo groupInfo)
        {
            return RemoteCall(service => service.AddGroup(groupInfo))
                .OnError(() => false)
                .Execute();
        }

        /// <summary>
        /// Removes a group with the specified name
        /// </summary>
        /// <param name="key">The key obtained from locking.</param>
        /// <param name="group">The global name of the group to remove.</param>
        /// <returns>True Returned if the group was removed successfully, false if not.</returns>
        public virtual bool RemoveGroup(LockId key, GroupId group)
        {
            return RemoteCall(service => service.RemoveGroup(key, group))
                .OnError(() => false)
                .Execute();
        }

        /// <summary>
        /// Returns all registered groups
        /// </summary>
        /// <returns>A list of groups representing all groups in the system.</returns>
        public virtual List<GroupId> GetAllGroups()
        {
            return RemoteCall(service => service.GetAllGroups())
                .OnError(() => new List<GroupId>())
                .Execute();
        }

        /// <summary>
        /// Returns all registered groups from the specified workstation.
        /// </summary>
        /// <param name="workstation">The workstation for which to obtain group memberships.</param>
        /// <returns>A list of groups representing all the groups on the workstation.</returns>
        public virtual List<GroupId> GetAllGroups(WorkstationId workstation)
        {
            return RemoteCall(service => service.GetAllGroups(workstation))
                .OnError(() => new List<GroupId>())
                .Execute();
        }

        /// <summary>
        /// Returns the intersection of all registered groups from the specified list
        /// of workstations.  Groups that are only partially shared between the
        /// specified workstations are not returned.
        /// </summary>
        /// <param name="workstations">The workstations for which to obtain group membership.</param>
        /// <returns>All groups common to all the specified workstations.</returns>
        public virtual List<GroupId> GetAllGroups(List<WorkstationId> workstations)
        {
            return RemoteCall(service => service.GetAllGroups(workstations))
                .OnError(() => new List<GroupId>())
                .Execute();
        }

        /// <summary>
        /// Returns the members and filter of the requested group.
        /// </summary>
        /// <param name="group">The group to retrieve</param>
        /// <returns>The group info corresponding to the group queried for</returns>
        public virtual GroupInfo GetGroupInfo(GroupId group)
        {
            // No OnError fallback, so a failed call reaches the caller as an exception, and a null
            // result is turned into one below.
            GroupInfo groupInfo = RemoteCall(service => service.GetGroupInfo(group))
                .Execute();

            if (groupInfo == null)
            {
                throw new InvalidOperationException("The given group (" + group + ") cannot be found on the server.");
            }

            // Filters come back from the server without their local handlers; they are attached
            // here before the info is returned, so callers always receive a usable filter.
            UpdateLocalVariables(groupInfo.Filter);

            return groupInfo;
        }

        /// <summary>
        /// Modifies the members and filter of the given group.
        /// </summary>
        /// <param name="key">Lock object to access this resource</param>
        /// <param name="group">The name of the group to modify.</param>
        /// <param name="groupInfo">The updated group information</param>
        /// <returns>True if the group was modified, otherwise false</returns>
        public virtual bool SetGroupInfo(LockId key, GroupId group, GroupInfo groupInfo)
        {
            return RemoteCall(service => service.SetGroupInfo(key, group, groupInfo))
                .OnError(() => false)
                .Execute();
        }

        /// <summary>
        /// Returns the expanded list of workstations in the specified group,
        /// as well as the reasons they matched the group's filter.
        /// </summary>
        /// <param name="group">The group to retrieve details of.</param>
        /// <returns>The group contents of the this group.</returns>
        public virtual GroupContents GetGroupContents(GroupId group)
        {
            // On error an empty contents object with no workstations and no match reasons is
            // returned instead of throwing.
            return RemoteCall(service => service.GetWcfGroupContents(group))
                .OnError(() => new WcfGroupContents(new List<WorkstationId>(), new Dictionary<WorkstationId, FilterMatchReason>()))
                .Execute();
        }

        /// <summary>
        /// Obtains an exclusive lock to access this resource
        /// </summary>
        /// <param name="group">The group to lock</param>
        /// <returns>The key object to passed into all queries needing access to the locked object</returns>
        public virtual LockId Lock(GroupId group)
        {
            // The key is registered for keep-alive inside the remote call, so it is monitored only
            // when the server actually granted it; a failure propagates with nothing registered.
            return RemoteCall(service =>
                {
                    LockId key = service.Lock(group);
                    LockClient.MonitorKey(key);
                    return key;
                })
                .Execute();
        }

        /// <summary>
        /// Queries to see if the specified group is currently locked
        /// </summary>
        /// <param name="group">The particular group to query</param>
        /// <returns>True if the group is locked</returns>
        public virtual bool IsLocked(GroupId group)
        {
            // When the server cannot be reached the group is reported as locked, so callers back
            // off rather than edit without a lock.
            return RemoteCall(service => service.IsLocked(group))
                .OnError(() => true)
                .Execute();
        }

        /// <summary>
        /// Releases the lock on the group
        /// </summary>
        /// <param name="key">The key object provided when Lock was called</param>
        /// <param name="group">The group that was locked</param>
        /// <returns>True if the lock was removed successfully, or false if the key object passed in was incorrect</returns>
        public virtual bool Unlock(LockId key, GroupId group)
        {
            // Monitoring stops before the null check and before the server call, so keep-alive
            // ends even when the unlock fails or the server rejects the key.
            LockClient.RemoveMonitor(key);
            if (key == null)
            {
                // A null key never reaches the server; the call returns false.
                return false;
            }

            return RemoteCall(service => service.Unlock(key, group))
                .OnError(() => false)
                .Execute();
        }

        /// <summary>
        /// Adds the give public rule to all the clients
        /// </summary>
        /// <param name="rule">Rule to be added</param>
        /// <returns>True Returned if the rule was added successfully, false if not.</returns>
        public virtual bool AddPublicRule(PublicRule rule)
        {
            return RemoteCall(service => service.AddPublicRule(rule))
                .OnError(() => false)
                .Execute();
        }

        /// <summary>
        /// Gets all public rules in the groups database.
        /// </summary>
        /// <returns>A list containing the ids of all public rules</returns>
        public virtual List<RuleId> GetAllPublicRules()
        {
            return RemoteCall(service => service.GetAllPublicRules())
                .OnError(() => new List<RuleId>())
                .Execute();
        }

        /// <summary>
        /// Updates the given rule
        /// </summary>
        /// <param name="key">The key obtained from locking</param>
        /// <param name="rule">Rule to be updated</param>
        /// <returns>True Returned if the rule was updated successfully, false if not.</returns>
        public virtual bool UpdatePublicRule(LockId key, PublicRule rule)
        {
            return RemoteCall(service => service.UpdatePublicRule(key, rule))
                .OnError(() => false)
                .Execute();
        }

        /// <summary>
        /// Removes the given rule
        /// </summary>
        /// <param name="key">The key obtained from locking</param>
        /// <param name="rule">The id of the rule to remove.</param>
        /// <returns>True Returned if the rule was removed successfully, false if not.</returns>
        public virtual bool RemovePublicRule(LockId key, RuleId rule)
        {
            return RemoteCall(service => service.RemovePublicRule(key, rule))
                .OnError(() => false)
                .Execute();
        }

        /// <summary>
        /// Gets the given public rule
        /// </summary>
        /// <param name="rule">The id of the rule to return.</param>
        /// <returns>PublicRule corresponds to the rule id sent.</returns>
        public virtual PublicRule GetPublicRule(RuleId rule)
        {
            return RemoteCall(
                service =>
                    {
                        PublicRule publicRule = service.GetPublicRule(rule);
                        if (publicRule != null)
                        {
                            // Handlers are attached only to rules that exist; a null rule is
                            // returned unchanged.
                            UpdateStringHandler(publicRule);
                        }
                        return publicRule;
                    })
                    .OnError(
                        () =>
                        GroupsManager.Factory
                                     .CreatePublicRule())
                                     .Execute();
        }

        /// <summary>
        /// Locks the rule to prevent modifications by others
        /// </summary>
        /// <param name="rule">The rule to lock down</param>
        /// <returns>The key needed to access this locked object</returns>
        public virtual LockId Lock(RuleId rule)
        {
            return RemoteCall(service =>
                {
                    LockId key = service.Lock(rule);
                    LockClient.MonitorKey(key);
                    return key;
                })
                .Execute();
        }

        /// <summary>
        /// Queries to see if the specified Rule is currently locked
        /// </summary>
        /// <param name="rule">The Rule to query locking state</param>
        /// <returns>True if the Rule is locked, false otherwise</returns>
        public virtual bool IsLocked(RuleId rule)
        {
            // Same rule as for groups: on error the rule is reported as locked.
            return RemoteCall(service => service.IsLocked(rule))
                .OnError(() => true)
                .Execute();
        }

        /// <summary>
        /// Unlocks the Rule from updates
        /// </summary>
        /// <param name="key">The key that locked the rule</param>
        /// <param name="rule">The rule to unlock</param>
        /// <returns>True if the Rule was successfully unlocked, false if the wrong Key</returns>
        public virtual bool Unlock(LockId key, RuleId rule)
        {
            LockClient.RemoveMonitor(key);
            if (key == null)
            {
                return false;
            }

            return RemoteCall(service => service.Unlock(key, rule))
                .OnError(() => false)
                .Execute();
        }

        /// <summary>
        /// Refreshes the remote lock and returns true.
        /// </summary>
        public bool RefreshLock(LockId key)
        {
            // Any failure surfaces as an exception from the call; the return value is true
            // whenever the call completes.
            RemoteCall(service => ((IRemoteLock)service).RefreshLock(key))
                .Execute();

            return true;
        }

        private void UpdateLocalVariables(WorkstationFilter filter)
        {
            // Both the rules and the preconditions of a filter need handlers, since either can
            // hold string, task processor or log event clauses.
            foreach (Rule rule in filter.Rules)
            {
                UpdateStringHandler(rule);
            }
            foreach (Rule rule in filter.Preconditions)
            {
                UpdateStringHandler(rule);
            }
        }

        private void UpdateStringHandler(Rule rule)
        {
            foreach (Clause clause in rule)
            {
                UpdateLocalVariables(clause);
            }
        }

        private void UpdateLocalVariables(Clause clause)
        {
            // Each clause type receives the one local service it needs: the display string
            // handler, the task processor, or the data store.
            if (clause is StringClause)
            {
                StringClause stringClause = (StringClause)clause;
                stringClause.DisplayStringHandler = GroupsManager.DisplayStringHandler;
            }
            else if (clause is TaskProcessorClause)
            {
                TaskProcessorClause tpClause = (TaskProcessorClause)clause;
                tpClause.TaskProcessor = GroupsManager.GroupFactory.TaskProcessor;
            }
            else if (clause is LogEventClause)
            {
                LogEventClause eventClause = (LogEventClause)clause;
                eventClause.DataStore = GroupsManager.GroupFactory.DataStore;
            }
            // A compare value may itself be a clause, so nesting is followed recursively and every
            // level gets its handlers; a cycle of clauses would recurse without end.
            if (clause.CompareValue is Clause)
            {
                UpdateLocalVariables((Clause)clause.CompareValue);
            }
        }
    }
}
