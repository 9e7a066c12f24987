using System;
using System.Collections.Generic;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// A console's groups manager: the calls go to the server's GroupsManager.svc through
    /// WorkstationGroupsManagerClient, and the group and rule events the server publishes are
    /// handed to the handlers subscribed here.
    /// </summary>
    public class WorkstationGroupsManagerProxy : IWorkstationGroupsManager, IDisposable
    {
        public WorkstationGroupsManagerProxy(WcfObjectFactory wcfFactory, string objectName, ITaskProcessor taskProcessor,
            DataStoreAccessHelper dataStore, GetDisplayStringDelegate displayStringHandler, Tracing tracer)
        {
            Tracer = tracer;
            DisplayStringHandler = displayStringHandler;
            GroupFactory = new GroupManagerFactoryBase(displayStringHandler, taskProcessor, dataStore);

            GroupEvents = new GroupEventManager<GroupEventArgs, GroupEventHandler>();
            GroupEvents.Notify += OnGroupCallback;
            RuleEvents = new GroupEventManager<RuleEventArgs, RuleEventHandler>();
            RuleEvents.Notify += OnRuleCallback;

            Client = new WorkstationGroupsManagerClient(this, wcfFactory, objectName);
        }

        protected Tracing Tracer { get; private set; }

        internal GetDisplayStringDelegate DisplayStringHandler { get; private set; }

        /// <summary>
        /// Creates groups, filters and clauses with this console's display string handler, task
        /// processor and data store.
        /// </summary>
        public GroupManagerFactoryBase GroupFactory { get; private set; }

        public virtual GroupManagerFactory Factory
        {
            get { return GroupFactory; }
        }

        private WorkstationGroupsManagerClient Client { get; set; }

        private GroupEventManager<GroupEventArgs, GroupEventHandler> GroupEvents { get; set; }

        private GroupEventManager<RuleEventArgs, RuleEventHandler> RuleEvents { get; set; }

        #region groups

        public virtual bool AddGroup(GroupInfo group)
        {
            return Client.AddGroup(group);
        }

        public virtual bool RemoveGroup(LockId key, GroupId group)
        {
            return Client.RemoveGroup(key, group);
        }

        public virtual List<GroupId> GetAllGroups()
        {
            return Client.GetAllGroups();
        }

        public virtual List<GroupId> GetAllGroups(WorkstationId workstation)
        {
            return Client.GetAllGroups(workstation);
        }

        public virtual List<GroupId> GetAllGroups(List<WorkstationId> workstations)
        {
            return Client.GetAllGroups(workstations);
        }

        public virtual List<GroupId> GetGroupChildren(GroupId parent)
        {
            return Client.GetGroupChildren(parent);
        }

        public virtual GroupInfo GetGroupInfo(GroupId group)
        {
            return Client.GetGroupInfo(group);
        }

        public virtual bool SetGroupInfo(LockId key, GroupId group, GroupInfo filter)
        {
            return Client.SetGroupInfo(key, group, filter);
        }

        public virtual GroupContents GetGroupContents(GroupId group)
        {
            return Client.GetGroupContents(group);
        }

        public virtual LockId Lock(GroupId group)
        {
            return Client.Lock(group);
        }

        public virtual bool IsLocked(GroupId group)
        {
            return Client.IsLocked(group);
        }

        public virtual bool Unlock(LockId key, GroupId group)
        {
            return Client.Unlock(key, group);
        }

        #endregion

        #region public rules

        public virtual bool AddPublicRule(PublicRule rule)
        {
            return Client.AddPublicRule(rule);
        }

        public virtual bool RemovePublicRule(LockId key, RuleId rule)
        {
            return Client.RemovePublicRule(key, rule);
        }

        public virtual PublicRule GetPublicRule(RuleId rule)
        {
            return Client.GetPublicRule(rule);
        }

        public virtual List<RuleId> GetAllPublicRules()
        {
            return Client.GetAllPublicRules();
        }

        public virtual bool UpdatePublicRule(LockId key, PublicRule rule)
        {
            return Client.UpdatePublicRule(key, rule);
        }

        public virtual LockId Lock(RuleId rule)
        {
            return Client.Lock(rule);
        }

        public virtual bool IsLocked(RuleId rule)
        {
            return Client.IsLocked(rule);
        }

        public virtual bool Unlock(LockId key, RuleId rule)
        {
            return Client.Unlock(key, rule);
        }

        #endregion

        #region events

        public virtual void SubscribeGroupEvents(EWorkstationGroupsEvents eventMask, GroupEventHandler handler)
        {
            GroupEvents.SubscribeToEvents(eventMask, handler);
        }

        public virtual void UnsubscribeGroupEvents(GroupEventHandler handler)
        {
            GroupEvents.UnsubscribeFromEvents(handler);
        }

        public virtual void SubscribeRuleEvents(EWorkstationGroupsEvents eventMask, RuleEventHandler handler)
        {
            RuleEvents.SubscribeToEvents(eventMask, handler);
        }

        public virtual void UnsubscribeRuleEvents(RuleEventHandler handler)
        {
            RuleEvents.UnsubscribeFromEvents(handler);
        }

        /// <summary>
        /// A group or membership event published by the server.
        /// </summary>
        internal void GroupNotification(GroupEventArgs args)
        {
            GroupEvents.PerformNotification(args);
        }

        /// <summary>
        /// A rule event published by the server; the rule is read back for the handlers.
        /// </summary>
        internal void RuleNotification(RuleId rule, EWorkstationGroupsEvents mask)
        {
            PublicRule publicRule = Client.GetPublicRule(rule);
            if (publicRule == null)
            {
                publicRule = Factory.CreatePublicRule();
                publicRule.SetRuleId(rule);
            }
            RuleEvents.PerformNotification(new RuleEventArgs(publicRule, mask));
        }

        /// <summary>
        /// Raises a group event to this console's subscribers as if the server had published it.
        /// </summary>
        protected void GenerateGroupEvent(GroupId group, EWorkstationGroupsEvents eventMask)
        {
            GroupEvents.PerformNotification(new GroupEventArgs(group, eventMask));
        }

        /// <summary>
        /// A group made here under the given id, for groups the server does not hold (discovery groups).
        /// </summary>
        protected GroupInfo CreateCustomGroupInfo(GroupId group, GroupId parent, string name, WorkstationFilter filter)
        {
            return GroupFactory.CreateGroup(group, parent, name, filter);
        }

        public void Dispose()
        {
            Client.Dispose();
        }

        protected virtual void OnGroupCallback(IEnumerable<GroupEventHandler> handlers, GroupEventArgs args)
        {
            foreach (GroupEventHandler handler in handlers)
            {
                handler(this, args);
            }
        }

        protected virtual void OnRuleCallback(IEnumerable<RuleEventHandler> handlers, RuleEventArgs args)
        {
            foreach (RuleEventHandler handler in handlers)
            {
                handler(this, args);
            }
        }

        #endregion
    }
}
