/*
 * Keeps the in-memory tables of workstation groups and shared public rules, guards edits with
 * caller-supplied lock keys that subclasses check, and raises group and rule events through two
 * event managers. When a change's event kind falls in a save mask, one background write is queued.
 * That write waits out the configured persistence interval, then binary-serializes all rules and
 * the persistent groups to a file under the server config path. The constructor reads that file
 * back before anything else. The standard groups are rebuilt after every restore and again in
 * Initialize, which also creates one group per installed loadin. Membership questions combine the
 * content manager's group contents with workstation status data from the data store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using Obvilix.NetworkDiscovery;
using Obvilix.Server.Common;
using Obvilix.Common.Groups.ContentManager;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Subclasses supply the two IsLocked checks. Every other piece of group and rule handling,
    /// event raising and persistence is done here.
    /// </summary>
    public abstract class WorkstationGroupsManagerBase
    {
        #region Private members

        /// <summary>
        /// Group table keyed by id. Its current instance also serves as the monitor returned by
        /// GroupLock.
        /// </summary>
        protected Dictionary<GroupId, Group> Groups { get; set; }
        protected Dictionary<GroupId, LockId> LockedGroups { get; set; }
        protected GroupEventManager<GroupEventArgs, GroupEventHandler> GroupEvents { get; set; }
        /// <summary>
        /// Public rule table keyed by id. Its current instance also serves as the monitor returned
        /// by RuleLock.
        /// </summary>
        protected Dictionary<RuleId, PublicRule> Rules { get; set; }
        protected Dictionary<RuleId, LockId> LockedRules { get; set; }
        protected GroupEventManager<RuleEventArgs, RuleEventHandler> RuleEvents { get; set; }
        /// <summary>
        /// Time of the last background save. The constructor sets it to now, so the first queued
        /// save waits a full persistence interval.
        /// </summary>
        private DateTime LastPersisted { get; set; }
        /// <summary>
        /// Set while a background save is queued or running. SaveData returns early while it is
        /// true, so a burst of changes produces a single write; the save handler clears it in its
        /// finally block.
        /// </summary>
        private bool PersistingData { get; set; }
        /// <summary>
        /// Group event kinds that trigger a save: add, filter change, rename and remove. Visibility
        /// changes are not included, so on their own they never write the file.
        /// </summary>
        private EWorkstationGroupsEvents GroupSaveEventMask { get; set; }
        /// <summary>
        /// Rule event kinds that trigger a save. GroupNameChanged is listed too, though this class
        /// raises rule events only with the three rule kinds.
        /// </summary>
        private EWorkstationGroupsEvents RuleSaveEventMask { get; set; }
        /// <summary>
        /// Installed loadins passed to Initialize, null until then. IsProductGroup and SaveToDisk
        /// compare group ids with their product ids as strings.
        /// </summary>
        private List<Obvilix.Console.SDK.Loadin> Loadins { get; set; }
        /// <summary>
        /// Clause that matches workstations with the core product installed. It is used in the
        /// standard filters and appended to the rules of groups below a loadin group;
        /// AddStandardGroups recreates it on every call.
        /// </summary>
        private Clause CoreInstalledClause { get; set; }
        public GroupManagerFactoryBase FilterFactory { get; protected set; }
        private GetDisplayStringDelegate DisplayStringHandler { get; set; }
        private NetworkGroupsHelper NetGroupHelper { get; set; }
        private GroupContentManager ContentManager { get; set; }

        public DataStoreAccessHelper DataStore { get; set; }

        /// <summary>
        /// The dictionary instances themselves act as monitors, so when RestoreFromDisk assigns a
        /// new dictionary, the lock object changes with it.
        /// </summary>
        protected object GroupLock
        {
            get { return this.Groups; }
        }

        protected object RuleLock
        {
            get { return Rules; }
        }

        protected static Tracing Tracer { get; set; }

        protected GroupId ManagedWorkstationsGroupId { get; set; }
        protected GroupId CustomWorkstationsGroupId { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// One tracer is shared by every instance and subclass.
        /// </summary>
        static WorkstationGroupsManagerBase()
        {
            Tracer = new Tracing("CoreServer", "WksGrpManServer");
        }

        /// <summary>
        /// Order matters here. The dictionaries, factory, helpers and event managers must exist
        /// before RestoreFromDisk, because restoring adds groups and registers their public rules,
        /// which can raise rule events. The save masks are still zero during the restore, so those
        /// events do not queue a save.
        /// </summary>
        public WorkstationGroupsManagerBase(ICoreServer coreServer, GetDisplayStringDelegate displayStringHandler)
        {
            Groups = new Dictionary<GroupId, Group>();
            this.LockedGroups = new Dictionary<GroupId, LockId>();

            Rules = new Dictionary<RuleId, PublicRule>();
            this.LockedRules = new Dictionary<RuleId, LockId>();

            this.DataStore = coreServer.CreateDataStoreAccessHelper(false);
            this.FilterFactory = new GroupManagerFactoryBase(displayStringHandler, coreServer.TaskProcessor, this.DataStore);

            this.DisplayStringHandler = displayStringHandler;
            this.NetGroupHelper = new NetworkGroupsHelper(this.FilterFactory, this.DataStore);

            GroupEvents = new GroupEventManager<GroupEventArgs, GroupEventHandler>(); 
            GroupEvents.Notify += new GroupEventManager<GroupEventArgs, GroupEventHandler>.OnNotify(OnGroupCallback);

            this.RuleEvents = new GroupEventManager<RuleEventArgs, RuleEventHandler>();
            this.RuleEvents.Notify += new GroupEventManager<RuleEventArgs, RuleEventHandler>.OnNotify(OnRuleCallback);

            this.ManagedWorkstationsGroupId = new GroupId(ConsoleConstants.ManagedWorkstationsGroupId);
            this.CustomWorkstationsGroupId = new GroupId(ConsoleConstants.CustomWorkstationsGroupId);

            // Loadins is still null here, so the restore adds only the two top-level standard
            // groups. It also runs before ContentManager is created, so nothing on this path may
            // use the content manager.
            this.RestoreFromDisk();

            this.GroupSaveEventMask = EWorkstationGroupsEvents.GroupAdded |
                                      EWorkstationGroupsEvents.GroupFilterChanged |
                                      EWorkstationGroupsEvents.GroupNameChanged |
                                      EWorkstationGroupsEvents.GroupRemoved;

            this.RuleSaveEventMask = EWorkstationGroupsEvents.RuleAdded |
                                     EWorkstationGroupsEvents.RuleRemoved |
                                     EWorkstationGroupsEvents.RuleChanged |
                                     EWorkstationGroupsEvents.GroupNameChanged;

            this.LastPersisted = DateTime.Now;
            this.PersistingData = false;

            this.ContentManager = new GroupContentManager(coreServer, this);
            
            // Recreated after the restore; the next AddStandardGroups call replaces it again with
            // a fresh clause.
            this.CoreInstalledClause = this.Factory.CreateProductClause( ObvilixCoreConstants.CoreLoadinProductId, EClauseOperations.Equals);
        }

        /// <summary>
        /// Must follow construction. With Loadins now set, AddStandardGroups rebuilds the two
        /// top-level groups and adds a group under the managed group for each non-core loadin. The
        /// save masks are set by now, so each newly added loadin group raises GroupAdded and queues
        /// a save.
        /// </summary>
        public virtual void Initialize( List<Loadin> loadins )
        {
            this.Loadins = loadins;
            AddStandardGroups();
        }

        /// <summary>
        /// Holds GroupLock while handing the current group ids to the content manager, so the key
        /// set cannot change during that call.
        /// </summary>
        public void StartContentManager()
        {
            lock( GroupLock )
            {
                ContentManager.StartContentManager( Groups.Keys );
            }
        }

        public void StopContentManager()
        {
            ContentManager.StopContentManager();
        }

        /// <summary>
        /// Stops the content manager, then writes synchronously, skipping both the persistence
        /// interval and the PersistingData check. The bool returned by SaveToDisk is not used.
        /// </summary>
        public virtual void Shutdown()
        {
            ContentManager.Shutdown();
            SaveToDisk();
        }

        #endregion

        #region Lock Methods

        /// <summary>
        /// Subclasses implement these checks. Callers here treat true as meaning the key holds the
        /// lock on the item, and refuse the change on false.
        /// </summary>
        protected abstract bool IsLocked( GroupId group, LockId key );

        protected abstract bool IsLocked( RuleId rule, LockId key );

        #endregion

        #region Group Management Methods

        /// <summary>
        /// Returns the same object as FilterFactory, exposed through its GroupManagerFactory type
        /// so subclasses can override it.
        /// </summary>
        public virtual GroupManagerFactory Factory
        {
            get { return  this.FilterFactory; }
        }

        /// <summary>
        /// Returns true only when the group was stored. bRet tracks failure: it is set when the id
        /// already exists or when the protected overload rejects a duplicate sibling name, and it
        /// is inverted on return. Only a successful add raises GroupAdded, which is in the save
        /// mask.
        /// </summary>
        public virtual bool AddGroup( GroupInfo groupInfo )
        {
            bool bRet = false;

            lock (GroupLock)
            {
                bRet = Groups.ContainsKey( groupInfo.Id );
            }

            if( bRet )
            {
                Tracer.Trace( "Cannot add group: " + groupInfo.Id + " because a group with the same id already exists" );
            }
            else
            {
                // May change the caller's groupInfo in place, giving a parentless group the custom
                // workstations group as its parent before the sibling-name check runs.
                this.ValidateGroupParent( groupInfo );
                Group newGroup = new Group( groupInfo );
                if (AddGroup(newGroup, groupInfo.Filter))
                {
                    Tracer.Trace( "Added group " + groupInfo.Name + " with id:" + groupInfo.Id );
                    GenerateGroupEvent( groupInfo.Id, EWorkstationGroupsEvents.GroupAdded );                    
                }
                else
                {
                    bRet = true;
                }

            }
            return !bRet;
        }

        /// <summary>
        /// Removes the group together with all its descendants. Ids are gathered first and deleted
        /// afterwards, because RemoveGroupAndChildren enumerates Groups.Values and the dictionary
        /// must not change during that enumeration.
        /// </summary>
        public virtual bool RemoveGroup( LockId key, GroupId group )
        {
            bool bRet = false;
            List<GroupId> GroupsToRemove = new List<GroupId>();

            lock (GroupLock)
            {
                if (IsLocked(group, key) == false)
                {
                    // must go through the LOCK
                    Tracer.Error(string.Format("Cannot remove group {0} because the key {1} does not match the lock", group, key));
                    return false;
                }

                Group item;
                if( Groups.TryGetValue( group, out item ) )
                {
                    Tracer.Trace( "Removing group: " + group );

                    RemoveGroupAndChildren( group, GroupsToRemove );

                    foreach( GroupId groupRemove in GroupsToRemove )
                    {
                        Groups.Remove( groupRemove );
                    }
                    
                    bRet = true;
                }
                else
                {
                    Tracer.Trace( "Cannot delete group: " + group + " because it does not exist" );
                }
            }

            // Events are raised after the lock is released: one GroupRemoved per id, parent first,
            // then descendants in depth-first order. When the group was missing, the list is empty
            // and no event fires.
            foreach( GroupId groupRemove in GroupsToRemove )
            {
                GenerateGroupEvent( groupRemove, EWorkstationGroupsEvents.GroupRemoved );
            }

            return bRet;
        }

        /// <summary>
        /// Copies the groups under the lock and computes reachability on the copy. A group whose
        /// ancestry ends at an id that is not null, not the core product group and not a known
        /// group is left out of the result. The result order follows the HashSet, not the
        /// dictionary.
        /// </summary>
        public virtual List<GroupId> GetAllGroups()
        {
            List<Group> allGroups;
            lock( GroupLock )
            {
                allGroups = Groups.Values.ToList();
            }
            // A group whose parent is the core product id counts as a root, even though no group
            // with that id need be in the table.
            GroupId coreGroup = new GroupId( ObvilixCoreConstants.CoreLoadinProductId.Guid );
            HashSet<GroupId> accessibleGroups = new HashSet<GroupId>();

            // Passes repeat until every group is reachable from a root, or until a pass reaches no
            // further group. A group counts once its
            // parent is null, is the core product group, or is already reached. A child listed
            // before its parent is picked up on the next pass: for example, with the list [child,
            // parent-of-root], the first pass adds 1 group and the second adds the child.
            while( accessibleGroups.Count < allGroups.Count )
            {
                int reachedBefore = accessibleGroups.Count;
                foreach( Group group in allGroups )
                {
                    if (group.Info.Parent == null || group.Info.Parent == coreGroup || accessibleGroups.Contains(group.Info.Parent))
                    {
                        accessibleGroups.Add(group.Id);
                    }
                }
                // A pass that adds nothing means every remaining group hangs from a missing
                // parent; without this check the loop would never end.
                if( accessibleGroups.Count == reachedBefore )
                {
                    break;
                }
            }
            Tracer.Trace( "Returning all groups (" + accessibleGroups.Count + " total)" );
            return accessibleGroups.ToList();
        }

        /// <summary>
        /// Returns the groups whose contents, together with this workstation's status data, satisfy
        /// Group.Contains.
        /// </summary>
        public virtual List<GroupId> GetAllGroups( WorkstationId workstation )
        {
            List<WorkstationId> workstations = new List<WorkstationId>();
            workstations.Add( workstation );

            StatusDataResult statusValues = DataStore.GetStatusData( workstations );

            List<Group> allGroups = new List<Group>();

            lock (GroupLock)
            {
                foreach (KeyValuePair<GroupId, Group> item in Groups)
                {
                    // This test does not depend on the group. If the status data has no entry for
                    // the workstation, no group is copied and the result is empty; otherwise every
                    // group is checked.
                    if (statusValues.Data.ContainsKey(workstation))
                    {
                        allGroups.Add(item.Value);
                    }
                }
            }

            {
                List<GroupId> result = new List<GroupId>();
                foreach( Group group in allGroups )
                {
                    // Contents come from the content manager outside GroupLock. A group without
                    // contents yet (null) is skipped.
                    GroupContents contents = GetGroupContents( group.Id );
                    if( contents != null && group.Contains( contents, statusValues.Data[workstation] ) )
                    {
                        result.Add( group.Id );
                    }
                }

                Tracer.Trace( "Found " + result.Count + " groups for workstation " + workstation );
                return result;
            }
        }

        /// <summary>
        /// Works like the single-workstation overload, but tests each group with ContainsSubset
        /// against the status values of every workstation the data store returned.
        /// </summary>
        public virtual List<GroupId> GetAllGroups( List<WorkstationId> workstations )
        {
            StatusDataResult statusValues = DataStore.GetStatusData( workstations );

            List<Group> allGroups;
            
            lock (GroupLock)
            {
                allGroups = new List<Group>( Groups.Values );                
            }

            List<GroupId> result = new List<GroupId>();
            foreach( Group group in allGroups )
            {
                GroupContents contents = GetGroupContents( group.Id );
                if( contents != null && group.ContainsSubset( contents, statusValues.Data.Values ) )
                {
                    result.Add( group.Id );
                }
            }

            Tracer.Trace( "Found " + result.Count + " groups from the set of " + workstations.Count + " workstations" );
            return result;
        }

        /// <summary>
        /// Returns direct children only: a group is included when its parent compares equal to the
        /// argument with ==, and grandchildren are not visited.
        /// </summary>
        public virtual List<GroupId> GetGroupChildren( GroupId parent )
        {
            List<GroupId> result = new List<GroupId>();

            lock (GroupLock)
            {
                foreach (KeyValuePair<GroupId, Group> item in Groups)
                {
                    Group group = item.Value;
                    if (group.Info.Parent == parent)
                    {
                        result.Add( item.Key );
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks in the local table first, then falls back to the network discovery groups held by
        /// NetGroupHelper. Null means neither source knows the id.
        /// </summary>
        public virtual GroupInfo GetGroupInfo( GroupId group )
        {
            Group filterGroup = null;
            lock ( GroupLock )
            {
                if (this.Groups.TryGetValue( group, out filterGroup ))
                {
                    Tracer.Trace( "Returning filter for group " + group );
                    return filterGroup.Info;
                }
            }

            if( this.NetGroupHelper.FindNetworkGroup( group, out filterGroup ) )
            {
                Tracer.Trace( "Found network discovery group " + group );
                return filterGroup.Info;
            }

            Tracer.Trace( "Cannot find filter for group " + group + " because the group does not exist" );
            return null;
        }

        /// <summary>
        /// Validation and the existence check run under GroupLock; the field updates after it run
        /// outside the lock on the found group. Each changed aspect raises its own event, in the
        /// order filter, name, visibility, parent. Returns false for an empty name, a key that does
        /// not hold the lock, a missing group, or a new name already used by a sibling.
        /// </summary>
        public virtual bool SetGroupInfo( LockId key, GroupId group, GroupInfo groupInfo )
        {
            if (groupInfo != null && string.IsNullOrEmpty(groupInfo.Name))
            {
                Tracer.Trace( "User tried to set group info with null or empty name for group " + group );
                return false;
            }

            Group foundGroup = null;
            bool bKeyExists = false;
            lock (GroupLock)
            {
                if (IsLocked(group, key))
                {
                    bKeyExists = Groups.TryGetValue(group, out foundGroup);
                    
                    if (!bKeyExists)
                    {
                        Tracer.Error("Cannot set info for group " + group + " because it does not exist");
                        return false;
                    }

                    // The sibling-name check runs only for a rename. Keeping the same name would
                    // otherwise match the group itself and be refused.
                    bool bNameMatch = foundGroup.Info.Name.Equals(groupInfo.Name);

                    if (!bNameMatch && IsGroupNameExists(groupInfo))
                    {
                        Tracer.Error("Cannot set info for group " + group + " because group name " + groupInfo.Name + " already exists");
                        return false;
                    }
                }               
                else
                {
                    Tracer.Error("Cannot set info for group:" + group + ", invalid key:" + key);
                    return false;
                }
            }

            Tracer.Trace( "Setting group info for group " + group );

           // Runs after the name check, so that check sees groupInfo.Parent as the caller passed
           // it. A null parent becomes the custom workstations group only at this point.
           this.ValidateGroupParent( groupInfo );

            // Before GroupFilterChanged is raised, the new filter has its public rules registered
            // and its clauses wired with the display-string handler, task processor and data
            // store.
            if (!foundGroup.Filter.Equals(groupInfo.Filter))
            {
                foundGroup.Filter = groupInfo.Filter;
                AddAllPublicRules( foundGroup.Filter );
                UpdateLocalVariables(foundGroup.Filter);
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupFilterChanged);
            }

            if (!foundGroup.Info.Name.Equals(groupInfo.Name))
            {
                foundGroup.Info.Name = groupInfo.Name;
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupNameChanged);
            }

            // Visibility is not in GroupSaveEventMask, so this change alone does not queue a save.
            if (foundGroup.Info.Visible != groupInfo.Visible)
            {
                foundGroup.Info.Visible = groupInfo.Visible;
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupVisibilityChanged);
            }

            // A move is reported as GroupRemoved followed by GroupAdded for the same id. The
            // branch requires a current parent, so a group stored without one keeps that state
            // here.
            if (foundGroup.Info.Parent != null && !foundGroup.Info.Parent.Equals(groupInfo.Parent))
            {
                foundGroup.Info.Parent = groupInfo.Parent;
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupRemoved);

                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupAdded);
            }

            return true;
        }

        /// <summary>
        /// Delegates to the content manager. Callers in this class treat a null result as no
        /// contents.
        /// </summary>
        public virtual GroupContents GetGroupContents( GroupId group )
        {
            return this.ContentManager.GetGroupContents( group );
        }

        #endregion

        #region Rule Management Methods

        /// <summary>
        /// Returns true when the rule was stored. A rule whose id is already present is refused. A
        /// new id is also refused when another rule has the same name, compared case-insensitively
        /// in the current culture, unless GenerateName is set.
        /// </summary>
        public virtual bool AddPublicRule( PublicRule rule )
        {
            bool bRet = false;

            lock (RuleLock)
            {
                bRet = Rules.ContainsKey(rule.Id);
            }

            if (!bRet)
            {
                if (rule.GenerateName || !RuleNamesAlreadyExist(rule.Name))
                {
                    AddNewRule(rule);
                    
                    // RuleAdded is in RuleSaveEventMask, so once the constructor has set the
                    // masks, every successful add queues a save.
                    GenerateRuleEvent(rule.Id, EWorkstationGroupsEvents.RuleAdded);
                    Tracer.Trace( "Adding new rule: " + rule.Id );
                    return true;
                }

                return false;
            }
            else
            {
                Tracer.Trace( "Cannot add new rule: " + rule.Id + " because it already exists" );
                return false;
            }
        }

        /// <summary>
        /// Snapshot of the ids taken under RuleLock; later changes to the rule table do not affect
        /// the returned list.
        /// </summary>
        public virtual List<RuleId> GetAllPublicRules()
        {
            List<RuleId> result = new List<RuleId>();

            lock (RuleLock)
            {
                foreach (KeyValuePair<RuleId, PublicRule> rule in Rules)
                {
                    result.Add(rule.Key);
                }
            }

            return result;
        }

        /// <summary>
        /// GenerateRuleEvent relies on the null result to detect a rule that has already been
        /// removed.
        /// </summary>
        public virtual PublicRule GetPublicRule( RuleId rule )
        {
            PublicRule result = null;

            lock (RuleLock)
            {
                if (Rules.TryGetValue(rule, out result))
                {
                        Tracer.Trace( "Returning rule: " + rule );
                        return result;                    
                }
                else
                {
                    Tracer.Trace( "Cannot find rule: " + rule );
                    return null;
                }
            }
        }

        /// <summary>
        /// Replaces an existing rule by id, then pushes the new version into every group filter
        /// that holds it. The lock check happens before RuleLock is taken. A missing id returns
        /// false and raises no event.
        /// </summary>
        public virtual bool UpdatePublicRule( LockId key, PublicRule newRule )
        {
            if (IsLocked(newRule.Id, key) == false)
            {
                // must go through the LOCK
                Tracer.Error(string.Format("Cannot set rule because the lock is invalid: lock:{0}, rule:{1}", key, newRule.Id));
                return false;
            }
            bool bRet = false;
            lock (RuleLock)
            {
                if (Rules.ContainsKey(newRule.Id))
                {
                    Tracer.Trace("Updated rule: " + newRule.Id);
                    AddNewRule(newRule);
                    bRet = true;
                }
                else
                {
                    Tracer.Error("In UpdateRule: could not find rule to udpate: " + newRule.Id);
                }
            }

            if( bRet )
            {
                GenerateRuleEvent( newRule.Id, EWorkstationGroupsEvents.RuleChanged );
                // Raises GroupFilterChanged for each group whose filter held the rule, after
                // RuleChanged has been sent.
                UpdateFilters( newRule );
            }

            return bRet;
        }

        public virtual bool RemovePublicRule( LockId key, RuleId ruleId )
        {
            PublicRule rule = null;
            bool bRet = false;
            
            lock (RuleLock)
            {
                if (IsLocked(ruleId, key) == false)
                {
                    // must go through the LOCK
                    Tracer.Error(string.Format("Cannot remove rule {0} because they key {1} is invalid", ruleId, key));
                    return false;
                }

                if (Rules.TryGetValue(ruleId, out rule))
                {
                    Tracer.Trace( "Removed rule: " + ruleId );
                    Rules.Remove(ruleId);
                    bRet = true;
                }
                else
                {
                    Tracer.Error("In RemoveRule: Could not find rule to remove: " + ruleId);
                    return false;
                }
            }

            if (bRet && rule != null)
            {
                // The rule is already gone from Rules, so GenerateRuleEvent finds nothing and
                // sends a fresh factory rule given this id. The rule is then stripped from the
                // group filters, which raises GroupFilterChanged for each affected group.
                GenerateRuleEvent( rule.Id, EWorkstationGroupsEvents.RuleRemoved );
                RemoveRuleFromFilters( rule );
            }

            return bRet;
        }

        #endregion

        #region Event Methods

        public virtual void SubscribeGroupEvents( EWorkstationGroupsEvents eventMask, GroupEventHandler handler )
        {
            GroupEvents.SubscribeToEvents( eventMask, handler );
        }

        public virtual void UnsubscribeGroupEvents( GroupEventHandler handler )
        {
            GroupEvents.UnsubscribeFromEvents( handler );
        }

        public virtual void SubscribeRuleEvents( EWorkstationGroupsEvents eventMask, RuleEventHandler handler )
        {
            RuleEvents.SubscribeToEvents( eventMask, handler );
        }

        public virtual void UnsubscribeRuleEvents( RuleEventHandler handler )
        {
            RuleEvents.UnsubscribeFromEvents( handler );
        }

        /// <summary>
        /// Subscribers are notified first. A save is queued afterwards, and only when the event
        /// mask shares a bit with GroupSaveEventMask: GroupNameChanged queues one,
        /// GroupVisibilityChanged does not.
        /// </summary>
        internal void GenerateGroupEvent( GroupEventArgs args )
        {
            PerformGroupEventNotification( args );

            if( ( args.EventMask & this.GroupSaveEventMask ) != 0 )
            {
                SaveData();
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Stores or overwrites the group by id without raising any event; the caller decides
        /// whether to announce it. The only false result is a duplicate name among siblings under
        /// the same parent. Parentless groups never collide, which lets the standard groups be
        /// replaced on every AddStandardGroups call.
        /// </summary>
        protected bool AddGroup( Group group, WorkstationFilter filter )
        {
            if (IsGroupNameExists(group.Info))
            {
                return false;
            }

            lock( GroupLock ) 
            {
                Groups[ group.Id ] = group;
            }

            // Groups below a loadin group match only workstations that also run the core product:
            // each rule of the filter gets the core clause unless it already has it. A rule with
            // one clause ends up with two, and a second call adds nothing more.
            if( IsProductGroup( group ) == true )
            {
                if( filter != null && filter.Rules != null )
                {
                    foreach( Rule rule in filter.Rules )
                    {
                        if( rule.Contains( this.CoreInstalledClause ) == false )
                        {
                            rule.Add( this.CoreInstalledClause );
                        }
                    }
                }
            }

            // Wires runtime references into the clauses and registers any public rules the filter
            // contains; registering can raise RuleAdded events.
            UpdateLocalVariables( filter );
            AddAllPublicRules( filter );                        

            return true;
        }

        /// <summary>
        /// Empty hooks attached to the event managers' Notify in the constructor, for subclasses to
        /// override.
        /// </summary>
        protected virtual void OnGroupCallback( IEnumerable<GroupEventHandler> handlers, GroupEventArgs args )
        {
        }

        protected virtual void OnRuleCallback( IEnumerable<RuleEventHandler> handlers, RuleEventArgs args )
        {
        }

        /// <summary>
        /// Virtual so subclasses can change how notifications are delivered; the save decision in
        /// GenerateGroupEvent runs after it either way.
        /// </summary>
        protected virtual void PerformGroupEventNotification( GroupEventArgs args )
        {
            GroupEvents.PerformNotification( args );
        }

        protected virtual void PerformRuleEventNotification( RuleEventArgs args )
        {
            RuleEvents.PerformNotification( args );
        }
  
        protected void GenerateGroupEvent( GroupId group, EWorkstationGroupsEvents eventMask )
        {
            GroupEventArgs args = new GroupEventArgs( group, eventMask );
            GenerateGroupEvent( args );
        }

        /// <summary>
        /// Subscribers always receive a rule object. If the id is no longer stored, as after
        /// RemovePublicRule, the factory creates a new rule and gives it this id.
        /// </summary>
        protected void GenerateRuleEvent( RuleId rule, EWorkstationGroupsEvents eventMask )
        {
            PublicRule publicRule = this.GetPublicRule( rule );
            if( publicRule == null )
            {
                publicRule = this.Factory.CreatePublicRule();
                publicRule.SetRuleId( rule );
            }

            RuleEventArgs args = new RuleEventArgs( publicRule, eventMask );
            PerformRuleEventNotification( args );

            if( ( args.EventMask & this.RuleSaveEventMask ) != 0 )
            {
                SaveData();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Coalesces saves. While one is queued or running, further calls return at once, and the
        /// pending write still picks up their changes because SaveToDisk takes its snapshot only
        /// when it runs.
        /// </summary>
        private void SaveData()
        {
            if( this.PersistingData == true )
            {
                return;
            }

            this.PersistingData = true;
            ThreadPool.QueueUserWorkItem( this.SaveDataThreadHandler );
        }

        /// <summary>
        /// Waits until a full persistence interval has passed since LastPersisted, then writes.
        /// With an interval of 60 s and a last save 45 s ago, remaining is 15 s and the thread
        /// sleeps 15 s. If 70 s have passed, remaining is negative and the write happens at once.
        /// </summary>
        private void SaveDataThreadHandler( object ignored )
        {
            try
            {
                TimeSpan remaining = ( this.LastPersisted + ServerConfig.Instance.GroupsManager.PersistenceInterval ) - DateTime.Now;
                if( remaining.Ticks > 0 )
                {
                    Thread.Sleep( remaining );
                }
                this.SaveToDisk();
                // SaveToDisk catches its own exceptions and returns false, so LastPersisted
                // advances even when nothing was written.
                this.LastPersisted = DateTime.Now;
            }
            catch( ThreadAbortException )
            {
                Tracer.Trace( "Handled ThreadAbortException while saving task data." );
            }
            catch (Exception err)
            {
                Tracer.Error( "Unhandled exception while saving task data.", err );
            }
            finally
            {
                // Cleared in finally, so an exception cannot leave SaveData refusing every later
                // save.
                this.PersistingData = false;
            }
        }

        /// <summary>
        /// Deletes the old file, snapshots the tables under their locks, then writes the rules and
        /// then the groups with BinaryFormatter; RestoreFromDisk must read them in that same order.
        /// When anything throws, it returns false and leaves either no file or a partial one.
        /// </summary>
        private bool SaveToDisk()
        {
            bool bRet = false;

            string filePath = ServerConstants.ServerConfigPath + "UserGroups.bin";

            try
            {
                FileInfo fi = new FileInfo( filePath );
                if( fi.Exists )
                {
                    File.Delete( filePath );
                }

                List<Group> persistedGroups = new List<Group>();
                Dictionary<RuleId, PublicRule> persistedRules;

                lock (GroupLock)
                {
                    foreach (Group group in this.Groups.Values)
                    {
                        // Writes only groups marked Persistent, and skips any group whose id
                        // string equals a loadin product id; the standard and loadin groups are
                        // rebuilt by AddStandardGroups instead.
                        if (group.Info.Persistent && !this.Loadins.Any(loadin => loadin.ProductInfo.ProductId.ToString().Equals(group.Id.ToString())))
                        {
                            persistedGroups.Add(group);
                        }
                    }
                }

                lock (RuleLock)
                {
                    // Copies the rule table so serialization can run without holding RuleLock.
                    persistedRules = new Dictionary<RuleId, PublicRule>(this.Rules);
                }

                Tracer.Trace("Saving user group data");

                using (Stream output = fi.OpenWrite())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(output, persistedRules);
                    formatter.Serialize(output, persistedGroups);
                }

                // The counts are of the whole tables, not of what was written.
                Tracer.Trace(string.Format("Finished saving user group data, {0} group(s), {1} rule(s)", this.Groups.Count, this.Rules.Count));
                bRet = true;
            }

            catch( Exception err )
            {
                Tracer.Error("Error serializing user group data, data is not saved.", err);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Loads rules and persistent groups from the file written by SaveToDisk. The early return
        /// for a missing file still runs the finally block, so the standard groups are added in
        /// every case.
        /// </summary>
        protected void RestoreFromDisk()
        {
            string filePath = ServerConstants.ServerConfigPath + "UserGroups.bin";
            
            try
            {               
                FileInfo fileInfo = new FileInfo(filePath);
                if (!fileInfo.Exists)
                {
                    Tracer.Trace("No user group data is saved, aborting restore");
                    return;
                }

                Tracer.Trace("Restoring user group data");

                List<Group> persistedGroups;
                using (Stream input = fileInfo.OpenRead())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // Replaces the rule table with the deserialized instance; the first object in
                    // the stream must be the rule dictionary.
                    this.Rules = (Dictionary<RuleId, PublicRule>)formatter.Deserialize(input);
                    persistedGroups = (List<Group>)formatter.Deserialize(input);
                }

                this.Groups.Clear();

                foreach (Group group in persistedGroups)
                {
                    // Restored groups are marked persistent so the next save writes them again.
                    group.Info.Persistent = true;
                    this.Groups.Add(group.Id, group);
                }

                Tracer.Trace(string.Format("Finished restoring user group data, {0} group(s), {1} rule(s)", this.Groups.Count, this.Rules.Count));
            
            }
            catch (Exception err)
            {
                Tracer.Error("Error de-serializing user group data, file will be deleted.", err);
                // An unreadable file is discarded: both tables start empty and the file is
                // deleted, so the next start does not fail the same way.
                this.Rules = new Dictionary<RuleId, PublicRule>();
                this.Groups = new Dictionary<GroupId, Group>();
                File.Delete(filePath);

            }
            finally
            {
                // Always add the standard groups, even if the data is corrupted.
                // Also need to update the string handlers in case they already exists.
                this.AddStandardGroups();
                this.UpdateAllStringHandlers();
            }
        }

        /// <summary>
        /// Walks ancestors only, starting at the parent, so a loadin group is not itself a product
        /// group while its descendants are. Each ancestor id is compared as a string with every
        /// loadin's product id. A direct child of a loadin group returns true on the first step; a
        /// top-level group returns false at once because its parent is null.
        /// </summary>
        private bool IsProductGroup( Group group )
        {
            GroupId groupId;
            // Climb the parent tree to find what logical "Needs Core" group this group belongs to.
            for( groupId = group.Info.Parent; groupId != null; groupId = GetGroupInfo( groupId ).Parent )
            {
                foreach( Loadin loadin in this.Loadins )
                {
                    if( loadin.ProductInfo.ProductId.ToString().Equals( groupId.ToString() ) )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when a group under the same non-null parent already has exactly this name, compared
        /// case-sensitively. A null parent always yields false, so top-level names are never
        /// checked.
        /// </summary>
        private bool IsGroupNameExists(GroupInfo groupInfo)
        {
            GroupId parentGroupId = groupInfo.Parent;
            if (parentGroupId == null)
            {

                return false;
            }

            string groupName = groupInfo.Name;

            List<string> list = Groups.Values.Where(group => group.Info.Parent != null && group.Info.Parent.Equals(parentGroupId) && group.Info.Name.Equals(groupName)).Select(group => group.Info.Name).ToList();
            return list.Any();
        }

        /// <summary>
        /// Rebuilds the fixed part of the tree: two top-level, non-persistent groups, plus one
        /// group per non-core loadin under the managed group.
        /// </summary>
        private void AddStandardGroups()
        {
            this.CoreInstalledClause = this.Factory.CreateProductClause( ObvilixCoreConstants.CoreLoadinProductId, EClauseOperations.Equals );

            WorkstationFilter wf = this.Factory.CreateFilter();
            Rule r1 = this.Factory.CreateRule();
            r1.Add( this.CoreInstalledClause );
            wf.AddRule(r1);

            string managedWorkstations = ConsoleResourceMgr.GetString( "tag_wn_ManagedWorkstationsNodeName" );
            // The managed workstations group matches any workstation with the core product,
            // through a single-clause rule.
            GroupInfo info = this.FilterFactory.CreateGroup( this.ManagedWorkstationsGroupId, null, managedWorkstations, wf );
            info.Persistent = false;
            Group group = new Group( info );
            AddGroup( group, wf );

            wf = this.Factory.CreateFilter();
            // The custom workstations group has an empty name and an empty filter.
            // ValidateGroupParent places parentless user groups under it.
            info = this.FilterFactory.CreateGroup( this.CustomWorkstationsGroupId, null, string.Empty, wf );
            info.Persistent = false;
            group = new Group( info );
            AddGroup( group, wf );

            // Skipped while Loadins is null, which is the case during the restore in the
            // constructor.
            if( this.Loadins != null )
            {
                foreach( Loadin loadin in this.Loadins )
                {
                    // The core loadin gets no group of its own. Every other loadin gets a group
                    // whose id is its product id, with a rule that requires both that product and
                    // the core product.
                    if( loadin.ProductInfo.ProductId != ObvilixCoreConstants.CoreLoadinProductId )
                    {
                        string loadinDisplayName = loadin.ProductInfo.DisplayName;
                        GroupId loadinGroupId = new GroupId( loadin.ProductInfo.ProductId.Guid );
                        wf = this.Factory.CreateFilter();
                        Rule r = this.Factory.CreateRule();
                        Clause productNameMatch = Factory.CreateProductClause( loadin.ProductInfo.ProductId, EClauseOperations.Equals );
                        r.Add( productNameMatch );
                        r.Add( this.CoreInstalledClause );
                        wf.AddRule( r );
                        info = this.FilterFactory.CreateGroup( loadinGroupId, this.ManagedWorkstationsGroupId, loadinDisplayName, wf );
                        info.Persistent = false;
                        // Uses the public overload, so an id already present is refused and
                        // traced, while a new one raises GroupAdded.
                        AddGroup( info );
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan of the rule names. The comparison ignores case under the current culture,
        /// whereas the group name check is case-sensitive.
        /// </summary>
        private bool RuleNamesAlreadyExist( String sRuleName )
        {
            bool bRet = false;
            foreach (PublicRule rule in this.Rules.Values)
            {
                if (rule.Name.Equals(sRuleName, StringComparison.CurrentCultureIgnoreCase))
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Depth-first: adds the parent, then recurses into each group whose parent is this id. It
        /// only reads the table, which the caller has locked, so the removals are applied
        /// afterwards from the list.
        /// </summary>
        private void RemoveGroupAndChildren( GroupId parent, List<GroupId> groupsToRemove)
        {
            groupsToRemove.Add(parent);
            foreach (Group group in Groups.Values)
            {
                if (group.Info.Parent == parent)
                {
                    RemoveGroupAndChildren(group.Id, groupsToRemove);
                }
            }
        }

        /// <summary>
        /// Checks both the preconditions and the rules of every filter. The HashSet means a group
        /// that held the rule in both places raises only one GroupFilterChanged. Events fire after
        /// GroupLock is released.
        /// </summary>
        private void RemoveRuleFromFilters(Rule rule)
        {
            HashSet<GroupId> changedFilters = new HashSet<GroupId>();
            lock (GroupLock)
            {
                foreach (Group group in Groups.Values)
                {
                    if (group.Filter.ContainsPrecondition(rule))
                    {
                        group.Filter.RemovePrecondition(rule);
                        changedFilters.Add(group.Id);
                    }

                    if (group.Filter.ContainsRule(rule))
                    {
                        group.Filter.RemoveRule(rule);
                        changedFilters.Add(group.Id);
                    }

                }
            }
            foreach (GroupId group in changedFilters)
            {
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupFilterChanged);
            }
        }

        /// <summary>
        /// Mirrors RemoveRuleFromFilters but calls the filters' update methods, so each affected
        /// group receives the new rule version and one GroupFilterChanged.
        /// </summary>
        private void UpdateFilters(Rule rule)
        {
            HashSet<GroupId> changedFilters = new HashSet<GroupId>();
            lock (GroupLock)
            {
                foreach (Group group in Groups.Values)
                {
                    if (group.Filter.ContainsPrecondition(rule))
                    {
                        group.Filter.UpdatePrecondition(rule);
                        changedFilters.Add(group.Id);
                    }

                    if (group.Filter.ContainsRule(rule))
                    {
                        group.Filter.UpdateRule(rule);
                        changedFilters.Add(group.Id);
                    }
                }
            }

            foreach (GroupId group in changedFilters)
            {
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupFilterChanged);
            }
        }

        /// <summary>
        /// Covers the standalone public rules as well as the group filters, since a rule in Rules
        /// need not appear in any filter.
        /// </summary>
        private void UpdateAllStringHandlers()
        {
            foreach (Group group in this.Groups.Values)
            {
                this.UpdateLocalVariables(group.Filter);
            }

            foreach (PublicRule publicRule in this.Rules.Values)
            {
                this.UpdateLocalVariables(publicRule);
            }
        }

        /// <summary>
        /// Visits rules and preconditions alike, so each clause receives the runtime object its
        /// type needs.
        /// </summary>
        private void UpdateLocalVariables( WorkstationFilter filter )
        {
            foreach( Rule rule in filter.Rules )
            {
                this.UpdateLocalVariables( rule );
            }

            foreach( Rule rule in filter.Preconditions )
            {
                this.UpdateLocalVariables( rule );
            }
        }

        private void UpdateLocalVariables( Rule rule )
        {
            foreach( Clause clause in rule )
            {
                this.UpdateLocalVariables( clause );
            }
        }

        /// <summary>
        /// The type tests are exclusive: a clause gets at most one of the display-string handler,
        /// task processor or data store. A clause nested as another's CompareValue is handled
        /// recursively, so nested chains of any depth are wired.
        /// </summary>
        private void UpdateLocalVariables( Clause clause )
        {
            if( clause is StringClause )
            {
                StringClause stringClause = (StringClause)clause;
                stringClause.DisplayStringHandler = this.DisplayStringHandler;
            }
            else if( clause is TaskProcessorClause )
            {
                TaskProcessorClause tpClause = (TaskProcessorClause)clause;
                tpClause.TaskProcessor = FilterFactory.TaskProcessor;
            }
            else if( clause is LogEventClause )
            {
                LogEventClause eventClause = (LogEventClause)clause;
                eventClause.DataStore = FilterFactory.DataStore;
            }

            if ( clause.CompareValue is Clause )
            {
                UpdateLocalVariables( (Clause)clause.CompareValue );
            }
        }

        /// <summary>
        /// Registers every PublicRule found in the filter's rules and preconditions through
        /// AddPublicRule. Ids already present are refused there, so adding the same filter again
        /// does not duplicate rules; each newly stored rule raises RuleAdded.
        /// </summary>
        private void AddAllPublicRules( WorkstationFilter filter )
        {
            // Automatically access filter public rules
            Tracer.Trace( "Automatically filter public rules" );
            foreach (Rule rule in filter.Rules)
            {
                if (rule is PublicRule)
                {
                    AddPublicRule((PublicRule)rule);
                }
            }

            foreach (Rule rule in filter.Preconditions)
            {
                if (rule is PublicRule)
                {
                    AddPublicRule((PublicRule)rule);
                }
            }
            Tracer.Trace( "Finished automatically filter public rules" );
        }

        /// <summary>
        /// Inserts or overwrites by id and wires runtime references while RuleLock is held. Serves
        /// both new rules and UpdatePublicRule, and raises no event itself.
        /// </summary>
        private void AddNewRule( PublicRule rule )
        {
            lock( RuleLock )
            {
                Rules[ rule.Id ] = rule;
                UpdateLocalVariables( rule );
            }
        }

        /// <summary>
        /// Changes the caller's GroupInfo in place: a null parent becomes the custom workstations
        /// group, so user groups always end up below a top-level group.
        /// </summary>
        private void ValidateGroupParent( GroupInfo groupInfo )
        {
            if( groupInfo.Parent == null )
            {
                groupInfo.Parent = CustomWorkstationsGroupId;
            }
        }
        #endregion

    }
}
