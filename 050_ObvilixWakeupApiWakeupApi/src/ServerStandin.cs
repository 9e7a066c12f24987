/*
 * Implements ICoreServer in-process, building the services the core loadin needs itself. The
 * constructor sets these up in order: a workstation status provider, a groups manager, the core
 * loadin, and then a file watcher. The loadin gets its server configuration before it is
 * initialized with this object. After construction most members hand back what was passed in or
 * built here, or fixed values. A change to the user-groups file reloads the groups manager and
 * raises GroupsManagerUpdatedEvent.
 */
namespace Obvilix.WakeupApi.WakeupApi
{
    using System.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Obvilix.Common.Groups;
    using Obvilix.Common.Loadins;
    using Obvilix.Console.Common;
    using Obvilix.Console.DataStore;
    using Obvilix.Console.MMC;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Datastore;
    using Obvilix.Console.SDK.Groups;
    using Obvilix.Server.Common;
    using Obvilix.Server.Core;

    public class ServerStandin : ICoreServer
    {
        #region Member variables

        private ITaskProcessor m_taskProcessor;
        private DataStoreAccessHelper m_dataStore;
        private WorkstationGroupsManagerServer m_GroupsManager;
        private IEmailManager m_emailManager;
        /// <summary>
        /// Kept in a field so the watcher stays referenced for this object's lifetime and keeps
        /// raising events.
        /// </summary>
        private FileSystemWatcher m_userGroupsFileWatcher;

        private WorkstationStatusProvider m_WorkstationStatusProvider;
        /// <summary>
        /// Returned by ObvilixCoreVersion; parsed from the console assembly version constant when
        /// the object is created.
        /// </summary>
        private VersionNumber ConsoleVersion = new VersionNumber(ConsoleConstants.AssemblyVersion);

        /// <summary>
        /// Public so WakeupApiImpl can read its action descriptions and configuration. It is
        /// assigned only after the groups manager is built, so it is still null at that point.
        /// </summary>
        public CoreLoadin coreLoadin;

        #endregion

        #region ICoreServer Members

        /// <summary>
        /// Only groupsManager is checked for null. When it is null, a new manager is built that
        /// formats columns through GetColumnDisplayString. A null emailManager is stored as is and
        /// returned by EmailManager.
        /// </summary>
        public ServerStandin(DataStoreAccessHelper dataStoreAccessHelper, WorkstationGroupsManagerServer groupsManager, IEmailManager emailManager, ITaskProcessor taskProcessor)
        {

            m_taskProcessor = taskProcessor;
            m_dataStore = dataStoreAccessHelper;
            // Status reads are served by one provider that combines a persisted source with a
            // computed source over the complete server data store's computed storage.
            PersistedStatusProvider persister = new PersistedStatusProvider();
            ComputedStatusProvider computer = new ComputedStatusProvider(Obvilix.Core.Server.DataStoreAccessServerComplete.ComputedStorage);
            m_WorkstationStatusProvider = new WorkstationStatusProvider(persister, computer);


            if (null == groupsManager)
            {
                // Built before coreLoadin is assigned, so a display-string call made during this
                // constructor finds coreLoadin null and yields an empty string.
                m_GroupsManager = new WorkstationGroupsManagerServer(this, new GetDisplayStringDelegate(GetColumnDisplayString));
            }
            else
            {
                m_GroupsManager = groupsManager;
            }
            m_emailManager = emailManager;
            LoadinManager = new LoadinManagerServer(this);
            coreLoadin = new CoreLoadin(ConsoleResourceMgr.CurrCulture, false);

            // Set CoreLoadin computed items
            IEnumerable<StatusItemInfo> itemInfos = coreLoadin.StatusInfo.Where(item => ((item.Options & StatusItemOptions.Computed) == StatusItemOptions.Computed));
            // Each core loadin status item flagged Computed is added to the provider's
            // ComputedItems collection before the loadin is initialized.
            foreach (StatusItemInfo info in itemInfos)
            {
                m_WorkstationStatusProvider.ComputedItems.Add(info.StatusItemId);
            }

            // The configuration is assigned first, then Initialize is called with this object as
            // the core server.
            coreLoadin.ServerConfiguration = CoreConfigServer.RetrieveCoreLoadinConfiguration();
            coreLoadin.Initialize(this);

            string filePath = ServerConstants.ServerConfigPath + "UserGroups.bin";
            // Watches only the file UserGroups.bin in the server configuration directory.
            FileSystemWatcher userGroupsFileWatcher = new FileSystemWatcher(ServerConstants.ServerConfigPath, "UserGroups.bin");
            userGroupsFileWatcher.EnableRaisingEvents = true;
            userGroupsFileWatcher.Changed += new FileSystemEventHandler(userGroupsFileWatcher_Changed);
            m_userGroupsFileWatcher = userGroupsFileWatcher;
        }

        /// <summary>
        /// ReloadGroups runs before GroupsManagerUpdatedEvent is raised, so handlers see the
        /// reloaded groups. The handler runs on the watcher's thread, and a single save can raise
        /// several Changed events, each repeating the reload and the event.
        /// </summary>
        void userGroupsFileWatcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Changed)
            {
                if (m_GroupsManager != null)
                {
                    m_GroupsManager.ReloadGroups();
                    if( GroupsManagerUpdatedEvent != null)
                        GroupsManagerUpdatedEvent(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Formats one status column for the groups manager. Example: an id missing from the
        /// workstation status gives an empty string. An item without the
        /// RequiresDisplayStringLookup flag whose value is DBNull gives that item's
        /// NoValueDisplayString. A plain value such as 42 gives "42".
        /// </summary>
        private string GetColumnDisplayString(StatusItemId statusItemId, WorkstationStatus workstationStatus)
        {
            StatusItemInfo itemInfo = null;
            string displayString = string.Empty;
            StatusItem statusItem = workstationStatus[statusItemId];
            if (statusItem == null)
            {
                return displayString;
            }

            Loadin loadin = coreLoadin;
            if (loadin != null)
            {
                // Linear search for the first StatusInfo entry with the requested id; itemInfo
                // stays null if the id is not one of the core loadin's items.
                foreach (StatusItemInfo info in loadin.StatusInfo)
                {
                    if (info.StatusItemId.Equals(statusItemId))
                    {
                        itemInfo = info;
                        break;
                    }
                }

                if (itemInfo != null && (itemInfo.Options & StatusItemOptions.RequiresDisplayStringLookup) == StatusItemOptions.RequiresDisplayStringLookup)
                {
                    try
                    {
                        // Only a NullReferenceException from the loadin's lookup is turned into an
                        // empty string; any other exception propagates to the caller.
                        displayString = loadin.GetStatusItemDisplayString(itemInfo, workstationStatus);
                    }
                    catch (NullReferenceException)
                    {
                        displayString = string.Empty;
                    }
                }
                else if (statusItem.Value == null || statusItem.Value is DBNull)
                {
                    // itemInfo can be null here, so an unknown item with no value falls back to an
                    // empty string.
                    displayString = itemInfo != null ? itemInfo.NoValueDisplayString : string.Empty;
                }
                else
                {
                    displayString = statusItem.Value.ToString();
                }
            }
            return displayString;
        }

        /// <summary>
        /// The concrete manager that WakeupApiImpl copies into Parameters; the setter replaces it,
        /// and the file-watcher handler reloads whichever instance is current.
        /// </summary>
        public WorkstationGroupsManagerServer GroupManager
        {
            get { return m_GroupsManager; }
            set { m_GroupsManager = value; }
        }

        public IWorkstationGroupsManager GroupsManager
        {
            get { return null; }
        }

        public IEmailManager EmailManager
        {
            get { return m_emailManager; }
        }

        public IAlertsManager AlertsManager
        {
            get { throw new NotImplementedException("AlertsManager not implemented"); }
        }

        public IFileManager FileManager
        {
            get { throw new NotImplementedException("FileManager is not implemented for the server standin"); }
        }

        public VersionNumber ObvilixCoreVersion
        {
            get { return ConsoleVersion; }
        }

        public Capability[] ObvilixCoreCapabilities
        {
            get { return null; }
        }

        public string RDBConnectionString
        {
            get { return Obvilix.Server.Common.ServerConfig.Instance.DataStore.RDBConnectionString; }
        }

        public IEventFilterSubscriptionManager EventNotificationManager
        {
            get { throw new NotImplementedException("EventNotificationManager not implemented"); }
        }

        public IEventFilterFactory EventFilterManager
        {
            get { throw new NotImplementedException("EventFilterManager not implemented"); }
        }

        public ITaskProcessor TaskProcessor
        {
            get { return m_taskProcessor; }
        }

        public IWorkstationStatusProvider WorkstationStatus
        {
            get { return m_WorkstationStatusProvider; }
        }

        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus
        {
            get { return m_WorkstationStatusProvider; }
        }

        /// <summary>
        /// Both overloads return the single helper passed to the constructor; no new instance is
        /// created and withNotification has no effect.
        /// </summary>
        public DataStoreAccessHelper CreateDataStoreAccessHelper()
        {
            return m_dataStore;
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification)
        {
            return m_dataStore;
        }

 

        public string GetLoadinConfigDir(ProductId id)
        {
            throw new NotImplementedException("3");
        }

        public string GetLoadinTempDir(ProductId id)
        {
            throw new NotImplementedException("4");
        }

        #endregion

        #region ICoreBase Members

        private LoadinManagerServer LoadinManager { get; set; } // Not used, just to pass parameter

        /// <summary>
        /// Raised by the file-watcher handler after each groups reload, on the watcher's thread.
        /// </summary>
        public event EventHandler GroupsManagerUpdatedEvent;

        /// <summary>
        /// Only the core loadin's product id is reported as present; every other id gives false.
        /// </summary>
        public bool HasLoadin(ProductId id)
        {
            return ObvilixCoreConstants.CoreLoadinProductId.Equals(id);
        }
        /// <summary>
        /// Configuration storage is inert: loading yields null and saving yields false, whatever
        /// the argument.
        /// </summary>
        public LoadinConfiguration LoadConfiguration(ProductId product)
        {
            return null;
        }

        public bool SaveConfiguration(LoadinConfiguration configuration)
        {
            return false;
        }

        #endregion

        #region ILockable Members

        /// <summary>
        /// Locking is inert as well: saving with a key, unlocking and lock checks all yield false,
        /// and Lock yields null.
        /// </summary>
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            return false;
        }

        public bool IsLocked(LoadinConfiguration configuration)
        {
            return false;
        }

        public bool Unlock(LockId key, LoadinConfiguration configuration)
        {
            return false;
        }

        public LockId Lock(LoadinConfiguration configuration)
        {
            return null;
        }

        #endregion
    }

}
