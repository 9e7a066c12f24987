/*
 * Keeps one content manager per workstation group and refreshes group contents on a single
 * background thread. StartContentManager and the group Added and Deleted events put group ids in a
 * pending set and signal an auto-reset event. The thread then wakes, creates managers for pending
 * groups, asks each stored manager whether it needs a refresh, and raises ContentsChanged for each
 * one it refreshes. Membership changes reported by individual managers are forwarded to the groups
 * manager as MembershipChanged events. Managers can only be created while a data store exists,
 * which StartContentManager provides and StopContentManager removes.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilix.Common;
using Obvilix.Common.Groups.ContentManager;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;

#endregion

namespace Obvilix.Common.Groups.ContentManager
{
    internal class GroupContentManager
    {
        #region fields

        #endregion fields

        #region properties

        private Obvilix.Console.Common.Tracing Tracer { get; set; }
        public Obvilix.Console.SDK.ICoreServer CoreServer { get; private set; }
        public GroupContentManagerDataStore DataStore { get; private set; }
        /// <summary>
        /// Both lock properties return the collection they guard, so locking GroupContentsLock
        /// locks the GroupContents dictionary itself and locking PendingGroupsLock locks the
        /// pending set.
        /// </summary>
        private object GroupContentsLock { get { return GroupContents; } }
        private object PendingGroupsLock { get { return PendingGroups; } }
        /// <summary>
        /// Holds one stored manager per group. Network discovery groups are never stored here, so
        /// the thread never evaluates them.
        /// </summary>
        private Dictionary<GroupId, GroupContentsManager> GroupContents { get; set; }
        private WorkstationGroupsManagerBase GroupManager { get; set; }
        /// <summary>
        /// Loop condition for the content thread. It must be true before StartThread, because the
        /// do-while loop makes one pass and then exits when it is false.
        /// </summary>
        private bool RunContentManagerThread { get; set; }
        /// <summary>
        /// Auto-reset event, so several Sets before the thread waits collapse into a single
        /// wake-up. This is enough because each pass handles every pending group and every stored
        /// manager.
        /// </summary>
        private AutoResetEvent ContentManagerEvent { get; set; }
        private Thread ContentManagerThread { get; set; }
        private HashSet<GroupId> PendingGroups { get; set; }

        #endregion properties

        #region events

        #endregion events

        #region public methods

        /// <summary>
        /// Subscribes to added and deleted events straight away, so groups added before
        /// StartContentManager are queued as pending and wait until the thread starts.
        /// </summary>
        public GroupContentManager(Obvilix.Console.SDK.ICoreServer coreServer, WorkstationGroupsManagerBase groupManager)
        {
            Tracer = new Obvilix.Console.Common.Tracing("CoreServer", "GroupContentManager");
            GroupManager = groupManager;
            CoreServer = coreServer;
            PendingGroups = new HashSet<GroupId>();
            GroupContents = new Dictionary<GroupId, GroupContentsManager>();
            ContentManagerEvent = new AutoResetEvent(false);

            GroupManager.SubscribeGroupEvents(Obvilix.Console.SDK.Groups.EWorkstationGroupsEvents.Added, HandleGroupAddedEvent);
            GroupManager.SubscribeGroupEvents(Obvilix.Console.SDK.Groups.EWorkstationGroupsEvents.Deleted, HandleGroupDeletedEvent); 
        }

        #endregion public methods

        #region implementation

        /// <summary>
        /// Queues every given group, then starts the thread. Because the loop body runs before its
        /// first wait, the first pass picks up these groups without needing the event.
        /// </summary>
        public void StartContentManager(IEnumerable<GroupId> groups)
        {
            DataStore = new GroupContentManagerDataStore(this, Tracer);

            foreach (var group in groups)
            {
                AddGroup(group);
            }

            RunContentManagerThread = true;
            StartThread();
        }

        /// <summary>
        /// Disposes every stored manager, then stops and joins the thread, and only then shuts down
        /// the data store, so the thread is not mid-pass when the store goes away. The pending set
        /// is left as it is.
        /// </summary>
        public void StopContentManager()
        {
            List<GroupId> groups;
            // Keys are copied under the lock because RemoveGroupManager takes the same lock and
            // changes the dictionary while the loop runs.
            lock (GroupContentsLock)
            {
                groups = new List<GroupId>(GroupContents.Keys);
            }
            foreach (var group in groups)
            {
                RemoveGroupManager(group);
            }

            // Clearing the flag before setting the event lets a waiting thread wake, fail the loop
            // check and exit. A thread in the middle of a pass stops populating at the next
            // pending group.
            RunContentManagerThread = false;
            ContentManagerEvent.Set();

            var thread = ContentManagerThread;
            // Join is skipped when this runs on the content thread itself, where it would wait
            // forever.
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }

            if (DataStore != null)
            {
                DataStore.Shutdown();
                // With DataStore null, GetGroupManager creates no new managers until
                // StartContentManager runs again.
                DataStore = null;
            }
        }

        /// <summary>
        /// Stops first, so unsubscribing happens after the thread has ended. An Added event
        /// arriving in between only adds to the pending set.
        /// </summary>
        public void Shutdown()
        {
            StopContentManager();

            if (GroupManager != null)
            {
                GroupManager.UnsubscribeGroupEvents(HandleGroupAddedEvent);
                GroupManager.UnsubscribeGroupEvents(HandleGroupDeletedEvent);
            }
        }

        /// <summary>
        /// May create and store a manager on demand through GetGroupManager. Returns null when the
        /// group is not stored and either has no group info or no data store exists.
        /// </summary>
        public Obvilix.Console.SDK.Groups.GroupContents GetGroupContents(GroupId group)
        {
            var manager = GetGroupManager(group);
            if (manager != null)
            {
                var groupContents = manager.GetGroupContents();
                Tracer.Trace(string.Format("Retrieved group contents for {0}, {1} workstation(s)", group, groupContents.Workstations.Count()));

                return groupContents;
            }
            else
            {
                Tracer.Trace(string.Format("Cannot retrieve contents for {0} because the group does not exist", group));
                return null;
            }
        }

        /// <summary>
        /// The group id is only traced. The woken thread checks NeedsRefresh on every stored
        /// manager, not just this group's.
        /// </summary>
        public void SignalThread(GroupId group)
        {
            // If a group has changed internally (common for dynamic groups)
            // The GroupContentsManager will notify us and we re-evaluate
            // That group's content.
            Tracer.Trace(string.Format("Group {0} just signalled that it needs refreshing", group));
            ContentManagerEvent.Set();
        }

        /// <summary>
        /// PendingGroups is a HashSet, so queuing the same group twice before the thread runs
        /// leaves one pending entry.
        /// </summary>
        private void AddGroup(GroupId group)
        {
            lock (PendingGroupsLock)
            {
                Tracer.Trace("Added pending group to GroupContentManager: " + group.ToString());
                PendingGroups.Add(group);
            }
            ContentManagerEvent.Set();
        }

        /// <summary>
        /// Dropping the id from the pending set keeps a group that was deleted before the thread
        /// reached it from being populated.
        /// </summary>
        private void RemoveGroup(GroupId group)
        {
            lock (PendingGroupsLock)
            {
                Tracer.Trace("Removing pending group from GroupContentManager: " + group.ToString());
                PendingGroups.Remove(group);
            }
            ContentManagerEvent.Set();
        }

        /// <summary>
        /// Group info is fetched before the lock is taken, so the core server call does not hold up
        /// other users of GroupContents. A stored manager is returned even if its info is now null.
        /// Otherwise a manager is created only when info exists and a data store is present. A
        /// network discovery group gets a fresh manager on each call, which is returned but never
        /// stored.
        /// </summary>
        private GroupContentsManager GetGroupManager(GroupId group)
        {
            GroupContentsManager manager = null;
            var info = CoreServer.GroupsManager.GetGroupInfo(group);
            lock (GroupContentsLock)
            {
                if (!GroupContents.TryGetValue(group, out manager) &&
                    info != null)
                {
                    Tracer.Trace("Adding group to GroupContentManager: " + group.ToString());
                    var refreshPeriod = ServerConfig.Instance.GroupsManager.DefaultGroupChangeNotificationPeriod;
                    if (DataStore != null)
                    {
                        var newManager = new GroupContentsManager(this, group, refreshPeriod);
                        newManager.MembershipChanged += HandleGroupMembershipChanged;
                        manager = newManager;

                        if (!NetworkGroupsHelper.IsNetworkDiscoveryGroup(group))
                            GroupContents[group] = manager;
                    }
                }
            }
            return manager;
        }

        /// <summary>
        /// Unsubscribes from the stored manager and disposes it. Remove does nothing when the group
        /// was never stored.
        /// </summary>
        private void RemoveGroupManager(GroupId group)
        {
            GroupContentsManager manager = null;
            lock (GroupContentsLock)
            {
                if (GroupContents.TryGetValue(group, out manager))
                {
                    Tracer.Trace("Removing group from GroupContentManager: " + group.ToString());
                    // Unsubscribe from manager events, we no longer need the chaos incurred by the nestedness
                    manager.MembershipChanged -= HandleGroupMembershipChanged;
                    manager.Dispose();
                }
                GroupContents.Remove(group);
            }
        }

        /// <summary>
        /// Each call creates a new Thread and replaces the property, which is how the error path in
        /// the handler restarts work. Background, so it does not keep the process alive.
        /// </summary>
        private void StartThread()
        {
            ContentManagerThread = new Thread(ContentManagerThreadHandler);
            ContentManagerThread.Name = "GroupContentManager";
            ContentManagerThread.IsBackground = true;
            ContentManagerThread.Start();
        }

        /// <summary>
        /// The pending set is copied and cleared in one locked step, so groups queued during this
        /// pass stay pending for the next one.
        /// </summary>
        private void PopulateContentManagers()
        {
            List<GroupId> groups;
            lock (PendingGroupsLock)
            {
                groups = new List<GroupId>(PendingGroups);
                PendingGroups.Clear();

                Tracer.Trace(string.Format("Populating group content managers: {0} new, {1} existing", groups.Count, GroupContents.Keys.Count));
            }

            foreach (var group in groups)
            {
                // Checked before each group so StopContentManager does not wait for a long pending
                // list to be worked through.
                if (!RunContentManagerThread)
                    break;

                // GetGroupManager can return null for a group that has been deleted, or after the
                // data store is gone. Such groups are skipped.
                var manager = GetGroupManager(group);
                if (manager == null)
                {
                    Tracer.Trace(string.Format("Skipping group {0} because no content manager is available", group));
                    continue;
                }
                // Contents are read here to give the workstation count for the trace.
                var groupContents = manager.GetGroupContents();
                Tracer.Trace(string.Format("Added group {0} with {1} workstation(s)", group, groupContents.Workstations.Count()));
            }
        }

        /// <summary>
        /// Works from a snapshot of keys, so the dictionary can change while managers refresh
        /// outside the lock.
        /// </summary>
        private void EvaluateGroupContents()
        {
            List<GroupId> groups;
            lock (GroupContentsLock)
            {
                groups = new List<GroupId>(GroupContents.Keys);
            }

            EvaluateGroupContents(groups);
        }

        private void EvaluateGroupContents(List<GroupId> groups)
        {
            foreach (var group in groups)
            {
                EvaluateGroupContents(group);
            }
        }

        /// <summary>
        /// A group removed after the snapshot fails TryGetValue and is skipped. The refresh runs
        /// outside the lock, and ContentsChanged is raised only when NeedsRefresh was true.
        /// </summary>
        private void EvaluateGroupContents(GroupId group)
        {
            GroupContentsManager manager;
            lock (GroupContentsLock)
            {
                if (!GroupContents.TryGetValue(group, out manager))
                {
                    manager = null;
                }
            }

            if (manager != null)
            {
                if (manager.NeedsRefresh)
                {
                    Tracer.Trace("Re-evaluating group contents for group: " + group.ToString());
                    manager.RefreshContents();

                    // notify subscribers of changed group contents
                    var args = new GroupEventArgs(group, EWorkstationGroupsEvents.ContentsChanged);
                    GroupManager.GenerateGroupEvent(args);
                }
            }
        }

        /// <summary>
        /// Leaves an existing data store in place, so a restart after an error keeps the current
        /// one and only replaces one that is missing.
        /// </summary>
        private void InstantiateDataStoreIfRequired()
        {
            // We only need a datastore_datasourceaccess if there isn't one already
            if (DataStore == null)
            {
                DataStore = new GroupContentManagerDataStore(this, Tracer);
            }
        }

        /// <summary>
        /// Each pass populates pending groups, then evaluates stored ones, then waits, and the
        /// do-while runs the first pass without waiting. On an exception other than a thread abort,
        /// the data store is recreated if missing and a new thread is started, after which this one
        /// exits. RunContentManagerThread is not changed, so the new thread keeps the same loop
        /// condition.
        /// </summary>
        private void ContentManagerThreadHandler()
        {
            // In the body of the thread, we go through and figure out which groups have changed
            // We then signal the server that groups need to be re-evaluated
            Tracer.Trace("Entering GroupContentManager.ThreadMain()");
            try
            {
                do
                {
                    Tracer.Trace("ThreadMain: loop");

                    // First, find new groups that have sprung up and create content managers responsible for them
                    PopulateContentManagers();

                    // Evaluate each group to see if it needs to be re-evaluated
                    // (Some groups are based on criteria which change with time, such a "filter"
                    // like "agent power model bob#", which may or not apply yet with each new bob# being deployed.
                    EvaluateGroupContents();
                    Tracer.Trace("ThreadMain: wait");

                    // Wait for more work to do
                    ContentManagerEvent.WaitOne();
                }
                while (RunContentManagerThread);
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace("Handled thread abort exception in GroupContentManager thread");
            }
            catch (Exception ex)
            {
                Tracer.Trace("Unhandled exception in GroupContentManager.ThreadMain, content manager thread will now die and restart itself.", ex);
                InstantiateDataStoreIfRequired();
                StartThread();
            }

            Tracer.Trace("Leaving GroupContentManager.ThreadMain()");
        }


        #endregion implementation

        #region event handlers

        /// <summary>
        /// The manager is removed before the pending entry, so neither a stored manager nor a
        /// queued entry for the deleted group remains.
        /// </summary>
        private void HandleGroupDeletedEvent(object sender, GroupEventArgs args)
        {
            RemoveGroupManager(args.AffectedGroup);
            RemoveGroup(args.AffectedGroup);
        }

        private void HandleGroupAddedEvent(object sender, GroupEventArgs args)
        {
            AddGroup(args.AffectedGroup);
        }

        /// <summary>
        /// The sender must be a GroupContentsManager. Its target group and the added and removed
        /// workstations are copied into new lists for the event args. Contents are read only to put
        /// the group size in the trace.
        /// </summary>
        private void HandleGroupMembershipChanged(object sender, FilterResultChangeEventArgs args)
        {
            var manager = sender as GroupContentsManager;
            var arg = new GroupEventArgs(
                manager.TargetGroup,
                EWorkstationGroupsEvents.MembershipChanged,
                new List<WorkstationId>(args.WorkstationsAdded),
                new List<WorkstationId>(args.WorkstationRemoved));

            // Required to be consistent with legacy groups
            var contents = manager.GetGroupContents();
            Tracer.Trace(string.Format("Notifying GroupManager: Group {0} MembershipChanged: added {1}, removed {2}, group contains: {3} workstation(s)",
                arg.AffectedGroup, arg.WorkstationsJoining.Count, arg.WorkstationsLeaving.Count, contents.Workstations.Count()));
            
            GroupManager.GenerateGroupEvent(arg);
        }
        #endregion
    }
}
