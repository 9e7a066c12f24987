using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// The Core Server's groups manager as the WCF service GroupsManager.svc: the groups and
    /// public rules of WorkstationGroupsManagerBase, edit locks that expire unless the holder
    /// refreshes them, and every group, membership and rule event published to the consoles
    /// ("GroupManager/Group", "GroupManager/GroupMembership", "GroupManager/Rule").
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class WorkstationGroupsManagerServer : WorkstationGroupsManagerBase, IWorkstationGroupsManager, IGroupsManagerContract, IEventPublisher
    {
        public WorkstationGroupsManagerServer(ICoreServer coreServer, GetDisplayStringDelegate displayStringHandler)
            : base(coreServer, displayStringHandler)
        {
            GroupLocks = new RemoteLockManager<GroupId>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
            RuleLocks = new RemoteLockManager<RuleId>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
        }

        public event Action<object, PublishedEventArgs> OnEvent;

        private RemoteLockManager<GroupId> GroupLocks { get; set; }

        private RemoteLockManager<RuleId> RuleLocks { get; set; }

        public override void Shutdown()
        {
            base.Shutdown();
            GroupLocks.Dispose();
            RuleLocks.Dispose();
        }

        #region locks

        protected override bool IsLocked(GroupId group, LockId key)
        {
            return GroupLocks.IsLocked(key, group);
        }

        protected override bool IsLocked(RuleId rule, LockId key)
        {
            return RuleLocks.IsLocked(key, rule);
        }

        public LockId Lock(GroupId group)
        {
            return GroupLocks.Lock(group);
        }

        public bool IsLocked(GroupId group)
        {
            return GroupLocks.IsAnyPartLocked(group);
        }

        public bool Unlock(LockId key, GroupId group)
        {
            return GroupLocks.Unlock(key, group);
        }

        public LockId Lock(RuleId rule)
        {
            return RuleLocks.Lock(rule);
        }

        public bool IsLocked(RuleId rule)
        {
            return RuleLocks.IsAnyPartLocked(rule);
        }

        public bool Unlock(LockId key, RuleId rule)
        {
            return RuleLocks.Unlock(key, rule);
        }

        /// <summary>
        /// Keeps a group or rule lock alive; a key is held by one of the two lock managers.
        /// </summary>
        public bool RefreshLock(LockId key)
        {
            bool group = GroupLocks.RefreshLock(key);
            bool rule = RuleLocks.RefreshLock(key);
            return group || rule;
        }

        #endregion

        /// <summary>
        /// Reads the saved groups and rules again, after another process changed the file.
        /// </summary>
        public void ReloadGroups()
        {
            RestoreFromDisk();
        }

        public WcfGroupContents GetWcfGroupContents(GroupId group)
        {
            GroupContents contents = GetGroupContents(group);
            WcfGroupContents result = contents as WcfGroupContents;
            if (result == null && contents != null)
            {
                var reasons = contents.Workstations.ToDictionary(w => w, w => contents.GetMatchReason(w));
                result = new WcfGroupContents(contents.Workstations, reasons);
            }
            return result;
        }

        #region events

        /// <summary>
        /// Calls the server-side subscribers whose mask matches the event.
        /// </summary>
        protected override void OnGroupCallback(IEnumerable<GroupEventHandler> handlers, GroupEventArgs args)
        {
            foreach (GroupEventHandler handler in handlers)
            {
                handler(this, args);
            }
        }

        protected override void OnRuleCallback(IEnumerable<RuleEventHandler> handlers, RuleEventArgs args)
        {
            foreach (RuleEventHandler handler in handlers)
            {
                handler(this, args);
            }
        }

        protected override void PerformGroupEventNotification(GroupEventArgs args)
        {
            base.PerformGroupEventNotification(args);

            var details = new ServerEventInfo();
            details["group"] = args.AffectedGroup.ToString();
            details["type"] = (int)args.EventMask;

            string name = "GroupManager/Group";
            if ((args.EventMask & EWorkstationGroupsEvents.GroupMembershipChanged) != 0)
            {
                name = "GroupManager/GroupMembership";
                details.Put(ToGuids(args.WorkstationsJoining), "joining");
                details.Put(ToGuids(args.WorkstationsLeaving), "leaving");
            }
            Publish(name, details);
        }

        protected override void PerformRuleEventNotification(RuleEventArgs args)
        {
            base.PerformRuleEventNotification(args);

            var details = new ServerEventInfo();
            details["rule"] = args.Rule.Id.ToString();
            details["mask"] = (int)args.EventMask;
            Publish("GroupManager/Rule", details);
        }

        private static IEnumerable<Guid> ToGuids(IEnumerable<WorkstationId> workstations)
        {
            return workstations == null
                ? Enumerable.Empty<Guid>()
                : workstations.Select(w => new Guid(w.ToString()));
        }

        private void Publish(string name, ServerEventInfo details)
        {
            Action<object, PublishedEventArgs> handler = OnEvent;
            if (handler != null)
            {
                handler(this, new PublishedEventArgs(name, details));
            }
        }

        #endregion
    }
}
