/*
 * Connects the management console to a core server, either locally over a named pipe or remotely
 * by host and port, and exposes the server's service proxies to the rest of the console. Connect
 * first checks the server's status and version and copies its WCF limits into the inherited
 * factory settings. For a remote server, or a local one that is not yet configured, it then builds
 * the request/reply clients, the duplex proxies and the loadins, in that order, and reports
 * progress on the CoreServiceConnectStatus it is given. Disconnect tears these down in roughly
 * reverse order, while the status and update-manager proxies live until Dispose. Privilege checks,
 * configuration locking and saving, and the console UI calls (dialogs, reports, scope nodes,
 * thread marshalling) are routed either to the server proxies or to the hosting console object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Windows.Forms;
using Obvilix.Common.Groups;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using System.ServiceModel.Description;
using Obvilix.Common;
using System.ComponentModel;
using Obvilix.Common.Security.Control;
using System.ServiceModel.Configuration;

namespace Obvilix.Console.MMC
{
    public class CoreServiceClient : WcfNamedPipeObjectFactory, ICoreConsole
    {
        /// <summary>
        /// Hosting console object: UI, report, scope-node, console-side configuration and invoke
        /// calls are forwarded to it.
        /// </summary>
        private IMultiClientHost m_Console;
        /// <summary>
        /// Set by FinishInitialization once loadins and the workstation cache are ready; null
        /// before that.
        /// </summary>
        private WorkstationManager m_WorkstationManager;
        private PersistedStatusProvider m_StatusProvider;
        /// <summary>
        /// The m_ proxy fields from here to m_AlertsManagerProxy are filled by CreateDuplexClients
        /// and disposed by Disconnect, so they are null until a full Connect has run.
        /// </summary>
        private TaskProcessor m_TaskProcessorClient;
        private DataStoreAccessClient m_DataStoreClient;
        private DatabaseManager m_DatabaseManager;
        private MembershipManagerProxy m_MembershipManagerProxy;
        private RoleManagerProxy m_RoleManagerProxy;
        private LdapGroupsProxy m_LdapGroupsProxy;
        private UpdateManagerProxyClient m_UpdateManagerProxyClient;
        private NetNeighbourhoodProxy m_NetNeighbourhoodProxy;
        private AlertsManagerProxy m_AlertsManagerProxy;

        #region Constructors

        /// <summary>
        /// Local connection: the base factory targets "localhost" with the named-pipe binding
        /// turned on. The status proxy is built here so the server's status can be read before
        /// Connect.
        /// </summary>
        protected CoreServiceClient(IMultiClientHost console)
            : base("localhost")
        {
            EnableNamedPipeBinding = true;
            Tracer = new Tracing("CoreConsole", "ServiceClient");
            m_Console = console;
            Connected = false;
            DisableFaults = false;

            StatusProxy = new CoreStatusProxyClient(this);
        }

        /// <summary>
        /// Remote connection: remoteHost is passed to the base factory as is, the named-pipe
        /// binding is off, and a status proxy is built right away for that host.
        /// </summary>
        protected CoreServiceClient(IMultiClientHost console, string remoteHost) : base(remoteHost)
        {
            EnableNamedPipeBinding = false;
            Tracer = new Tracing("CoreConsole", "ServiceClient");
            m_Console = console;
            Connected = false;
            DisableFaults = false;

            StatusProxy = new CoreStatusProxyClient(this);
        }

        /// <summary>
        /// Joins address and port with a colon, so ("srv", 8080) becomes the remote host
        /// "srv:8080".
        /// </summary>
        protected CoreServiceClient(IMultiClientHost console, string address, int port)
            : this(console, address + ":" + port)
        {
        }

        /// <summary>
        /// Finalizer path: Dispose(false) takes no branch, so nothing is released from the
        /// finalizer thread.
        /// </summary>
        ~CoreServiceClient()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the OnDispose hook first, then disposes the status and update-manager proxies,
        /// which Disconnect leaves alone, and finally disconnects if a session is still open.
        /// </summary>
        private void Dispose(bool isDispose)
        {
            if (isDispose)
            {
                OnDispose();

                SafeDispose(StatusProxy);
                StatusProxy = null;

                SafeDispose(m_UpdateManagerProxyClient);
                m_UpdateManagerProxyClient = null;

                if (Connected)
                    Disconnect();
            }
        }

        #endregion Constructors

        /// <summary>
        /// Hook for derived classes, called at the start of Dispose(true) while every proxy still
        /// exists.
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        #region access to server proxies

        /// <summary>
        /// When true, the next GenerateFaultedEvent call raises no event; that call always resets
        /// it to false.
        /// </summary>
        private bool DisableFaults { get; set; }
        /// <summary>
        /// Exposes the inherited receive timeout, which ConfigureWcfServices sets from the value
        /// the server reports.
        /// </summary>
        internal TimeSpan ServerReceiveTimeout { get { return ReceiveTimeout; } }
        /// <summary>
        /// Service user name read from the membership proxy, set only for remote connections; it
        /// decides which membership events apply to this console.
        /// </summary>
        private string CurrentUser { get; set; }

        private EventServiceClient EventService { get; set; }

        /// <summary>
        /// Returns the event service client, which is null until CreateRequestReplyClients has run
        /// and after Disconnect has disposed it.
        /// </summary>
        public override IEventClient ServiceEvents
        {
            get { return EventService; }
        }

        private CoreStatusProxyClient StatusProxy { get; set; }
        private WcfClient<IFileManagerContract> FileManagerClient { get; set; }

        /// <summary>
        /// Like the other guarded accessors below, this only writes a trace when not connected and
        /// still returns the field, which may be null.
        /// </summary>
        private IWorkstationStatusProvider StatusProvider
        {
            get
            {
                if (Connected == false)
                    Tracer.Trace("Should not access StatusProvider, not connected.");
                return m_StatusProvider;
            }
        }

        private TaskProcessor TaskProcessorClient
        {
            get
            {
                if (Connected == false)
                    Tracer.Trace("Should not access task processor, not connected.");
                return m_TaskProcessorClient;
            }
        }

        private AlertsManagerProxy AlertsManagerProxy
        {
            get
            {
                if (Connected == false)
                    Tracer.Trace("Should not access alerts manager, not connected.");
                return m_AlertsManagerProxy;
            }
        }

        protected Tracing Tracer { get; set; }

        #endregion

        #region operation

        internal CoreServiceConnectStatus ConnectStatus { get; private set; }

        internal DataStoreAccessClient DataStoreClient
        {
            get
            {
                if (Connected == false)
                    Tracer.Trace("Should not access data store client, not connected.");
                return m_DataStoreClient;
            }
        }

        public WorkstationManager WorkstationManager
        {
            get
            {
                if (Connected == false)
                    Tracer.Trace("Shouldn't create wks management when not connected");
                return m_WorkstationManager;
            }
        }

        /// <summary>
        /// Created in CreateRequestReplyClients; it stays null for a local server that is already
        /// configured, because Connect skips client creation there.
        /// </summary>
        public LoadinManager LoadinManager { get; private set; }

        /// <summary>
        /// Reads through LoadinManager, so reading this before LoadinManager exists throws a
        /// NullReferenceException.
        /// </summary>
        public List<Loadin> Loadins { get { return LoadinManager.Loadins; } }

        /// <summary>
        /// Comes from the status proxy built in the constructor or in SetAddress, so it is readable
        /// even before Connect.
        /// </summary>
        public CoreStatus ServerStatus { get { return StatusProxy.Status; } }

        public GroupsManager GroupsManagerReal { get; set; }

        public DatabaseManager DatabaseManager
        {
            get
            {
                if (Connected == false)
                    Tracer.Trace("Should not access database manager, not connected.");
                return m_DatabaseManager;
            }
        }

        public CoreConfigProxyClient Configuration { get; private set; }

        public MembershipManagerProxy MembershipManagerProxy
        {
            get
            {
                if (Connected == false)
                    Tracer.Trace("Should not access membership manager proxy, not connected.");
                return m_MembershipManagerProxy;
            }
        }

        public RoleManagerProxy RoleManagerProxy
        {
            get
            {
                if (Connected == false)
                    Tracer.Trace("Should not access role manager proxy, not connected.");

                return m_RoleManagerProxy;
            }
        }

        public LdapGroupsProxy LdapGroupsProxy
        {
            get
            {
                if (Connected == false)
                    Tracer.Trace("Should not access ldap groups proxy, not connected.");

                return m_LdapGroupsProxy;
            }
        }

        public UpdateManagerProxyClient UpdateManager
        {
            get
            {
                return m_UpdateManagerProxyClient;
            }
        }

        public NetNeighbourhoodProxy NetNeighbourhoodProxy
        {
            get
            {
                if (Connected == false)
                    Tracer.Trace("Should not access net neighbourhood proxy, not connected.");

                return m_NetNeighbourhoodProxy;
            }
        }

        /// <summary>
        /// Builds a new dictionary on each read by merging every loadin's default privilege groups
        /// by Identifier. Dictionary.Add throws ArgumentException if two loadins declare the same
        /// identifier.
        /// </summary>
        public Dictionary<string, PrivilegeGroup> AllDefaultPrivilegeGroups
        {
            get
            {
                Dictionary<string, PrivilegeGroup> allDefaultGroups = new Dictionary<string, PrivilegeGroup>();
                foreach (Loadin loadin in Loadins)
                {
                    foreach (PrivilegeGroup pg in loadin.DefaultPrivilegeGroups)
                    {
                        allDefaultGroups.Add(pg.Identifier, pg);
                    }
                }

                return allDefaultGroups;
            }
        }

        /// <summary>
        /// Sets Connected to true before doing any work, so the catch block can reset it when any
        /// step throws. The status object gets work units added and completed as each phase runs.
        /// </summary>
        public virtual void Connect(CoreServiceConnectStatus status)
        {
            try
            {
                Tracer.Assert(Connected == false, "Can't connect twice");
                Connected = true;
                ConnectStatus = status;

                // One unit covers the connection test. TestServerConnection throws on any failed
                // check, which aborts Connect.
                status.AddWork(1);
                status.Message = ConsoleResourceMgr.GetString("tag_coreServiceClient_statusTestingConnection");
                TestServerConnection();
                status.CompleteWork(1);

                // Created after the test passes, so this proxy exists even on the local-configured
                // path that skips every other client.
                m_UpdateManagerProxyClient = new UpdateManagerProxyClient(this);                

                status.Message = ConsoleResourceMgr.GetString("tag_coreServiceClient_statusCreatingObjects");

                // For a named pipe, asks the server whether it is configured. A remote connection
                // always takes the full path below, and a local one only when the server is not
                // configured.
                bool isServerConfigured = false;
                if (EnableNamedPipeBinding)
                    isServerConfigured = IsCoreServerConfigured();

                if (!EnableNamedPipeBinding || !isServerConfigured)
                {
                    // The order matters: the event service and loadin files come first, then the
                    // proxies, then FinishInitialization, which needs Configuration and
                    // m_TaskProcessorClient.
                    CreateRequestReplyClients(status);
                    CreateDuplexClients(status);
                    FinishInitialization(status);
                }

                if (!EnableNamedPipeBinding)
                {
                    // Only remote sessions record the user; named-pipe sessions leave CurrentUser
                    // null, so membership events are ignored for them.
                    CurrentUser = m_MembershipManagerProxy.GetLoggedInServiceUserName();
                }

                // A cancelled connect is undone only at this point, after every phase has run, by
                // a full Disconnect.
                if (status.Cancelled)
                {
                    Disconnect();
                    CurrentUser = null;
                }
            }
            catch (Exception)
            {
                Connected = false;
                throw;
            }
        }

        /// <summary>
        /// Reads ServerStatus from the status proxy; used by Connect and Disconnect to choose
        /// between the full and the reduced named-pipe path.
        /// </summary>
        public bool IsCoreServerConfigured()
        {
            CoreStatus status = ServerStatus;
            Tracer.Trace("In CoreServiceClient::IsCoreServerConfigured(), coreStatus.IsServerConfigured = " + status.IsServerConfigured);
            return status.IsServerConfigured;
        }

        /// <summary>
        /// Connected is cleared before teardown starts, so the guarded accessors trace from here
        /// on. Loadins are shut down first, within ConsoleConstants.MaxLoadinShutdownDelay, while
        /// the proxies they may use still exist.
        /// </summary>
        public virtual void Disconnect()
        {
            Tracer.Assert(Connected == true, "Can't disconnect, not connected");
            if (Connected)
            {
                Connected = false;

                if (LoadinManager != null)
                {
                    LoadinManager.Shutdown(Obvilix.Console.Common.ConsoleConstants.MaxLoadinShutdownDelay);
                }

                // Uses the same test as Connect so the event handlers are removed only on the path
                // that added them; on the other path Configuration was never created.
                bool isServerConfigured = false;
                if (EnableNamedPipeBinding)
                    isServerConfigured = IsCoreServerConfigured();

                if (!EnableNamedPipeBinding || !isServerConfigured)
                {
                    Configuration.OnLoadinConfigurationChanged -= OnConfigurationChanged;
                    m_Console.OnConfigurationChanged -= HandleLoadinConfigurationChanges;
                }

                // SafeDispose skips proxies that were never created, so a partial connect can
                // still be torn down here.
                SafeDispose(m_TaskProcessorClient);
                SafeDispose(m_DataStoreClient);
                SafeDispose(m_DatabaseManager);
                SafeDispose(m_MembershipManagerProxy);
                SafeDispose(m_RoleManagerProxy);
                SafeDispose(m_LdapGroupsProxy);
                SafeDispose(m_NetNeighbourhoodProxy);
                SafeDispose(Configuration);
                SafeDispose(GroupsManagerReal);
                SafeDispose(m_AlertsManagerProxy);

                SafeDispose(FileManagerClient);

                // The event service is disposed last, as the last thing before the closed event is
                // raised, after every proxy that may depend on it.
                SafeDispose(EventService);

                GenerateClosedEvent();
            }
        }

        /// <summary>
        /// Forwards the credentials to the inherited Credentials object, which the clients built
        /// afterwards use.
        /// </summary>
        public void SetCredentials(string userName, string password, string certificateName)
        {
            Credentials.SetCredentials(userName, password, certificateName);
        }

        /// <summary>
        /// Only allowed on a disconnected remote client. Host and port are joined as "host:port",
        /// and the status and update-manager proxies are rebuilt because they were created for the
        /// old address.
        /// </summary>
        public void SetAddress(string host, int port)
        {
            Tracer.Assert(!Connected, "Can't set address when already connected");
            Tracer.Assert(!EnableNamedPipeBinding, "Can't set address for named pipe connection");
            if (!Connected && !EnableNamedPipeBinding)
            {
                RemoteHost = host + ":" + port;
                SafeDispose(StatusProxy);
                StatusProxy = new CoreStatusProxyClient(this);
                if (m_UpdateManagerProxyClient!=null)
                    m_UpdateManagerProxyClient.Dispose();
                m_UpdateManagerProxyClient = new UpdateManagerProxyClient(this);
            }
        }

        /// <summary>
        /// Returns true when the server reports itself online, and false when it is offline or any
        /// call throws; on an exception errorMessage stays empty. On a named pipe without
        /// bForceValidation, a successful status read is enough.
        /// </summary>
        public bool TestConnection(out string errorMessage, bool bForceValidation = false)
        {
            errorMessage = string.Empty;
            try
            {
                CoreStatus status = StatusProxy.Retrieve();

                if (EnableNamedPipeBinding && bForceValidation == false)
                {
                    return true;
                }

                // Packs minor and hotfix into one number: Minor 3, Hotfix 1 gives 31, which
                // passes; Minor 2, Hotfix 9 gives 29, which skips the configuration check.
                int installedVersion = 10*status.Version.Minor + status.Version.Hotfix;
                // Do not check the server availability for old installations
                bool reportsConfiguration = status.Version.Major >= 3 && installedVersion >= 31;
                if (reportsConfiguration)
                {
                    // An unconfigured server or one with SQL Server stopped sets a message but
                    // still returns IsOnline, so a true result can come with a non-empty
                    // errorMessage.
                    if (!status.IsServerConfigured || !status.IsSqlServerRunning)
                    {
                        ServerNotConfiguredException ex = new ServerNotConfiguredException(RemoteHost, status, "tag_cs_ServerNotAccessible");
                        errorMessage = (ex).Message;
                        return status.IsOnline;
                    }
                }

                if (!status.IsOnline)
                {
                    ServerNotInitializedException ex = new ServerNotInitializedException(RemoteHost, status);
                    errorMessage = ex.Message;
                }

                return status.IsOnline;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the full TestServerConnection, including the LoadinManager.svc call, and turns any
        /// exception from it into false.
        /// </summary>
        public bool TestConnectionCredentials()
        {
            try
            {
                TestServerConnection();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up the privilege by name in the core loadin. No match gives false, and
        /// SingleOrDefault throws InvalidOperationException if two privileges share the name.
        /// </summary>
        public bool DoesCurrentUserHaveCorePrivilege(string corePrivilegeName)
        {
            bool retVal = false;
            string userName;

            userName = MembershipManagerProxy.GetLoggedInServiceUserName();

            Privilege corePrivilege = LoadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault(i => i.Name == corePrivilegeName);
            if (corePrivilege != null)
            {
                retVal = DoesUserHavePrivilege(userName, corePrivilege);
            }

            return retVal;
        }

        /// <summary>
        /// A user has the privilege if any of their roles names a default privilege group that
        /// holds any one of the requested privileges. For example, roles ["A","B"] with group "B"
        /// holding P2 and a request of {P1,P2} gives true. Roles that match no default group are
        /// skipped.
        /// </summary>
        public bool DoesUserHavePrivilege(string userName, IEnumerable<Privilege> privilegesToCheck)
        {
            bool hasPrivilege = false;

            // A null user name means the identity of the current thread's principal.
            if (null == userName)
                userName = System.Threading.Thread.CurrentPrincipal.Identity.Name;

            Tracer.Assert(null != RoleManagerProxy, "DoesUserHavePrivilege 1");
            if (null == RoleManagerProxy)
                throw new ConsoleException("RoleManagerProxy is null");

            // Rebuilt from the loadins on each call, so a duplicate group identifier throws here.
            Dictionary<string, PrivilegeGroup> privGroups = AllDefaultPrivilegeGroups;
            Tracer.Assert((privGroups != null) && (privGroups.Count > 0), "DoesUserHavePrivilege 2");

            // Get user's roles...
            string[] roles = RoleManagerProxy.GetRolesForUser(userName);
            Tracer.Assert(null != roles, "DoesUserHavePrivilege 3");
            if (null != roles)
            {
                foreach (string r in roles)
                {
                    if (privGroups.ContainsKey(r))
                    {
                        // Check the role's privilege against what is being asked of the user
                        foreach (Privilege p in privilegesToCheck)
                        {
                            if (privGroups[r].Privileges.Contains(p))
                            {
                                hasPrivilege = true;
                                break;
                            }
                        }
                    }

                    if (hasPrivilege)
                        break;
                }
            }

            return hasPrivilege;
        }

        public bool DoesUserHavePrivilege(string userName, params Privilege[] privilegesToCheck)
        {
            // Cast the array to an IEnumerable interface for easy LINQing
            IEnumerable<Privilege> privileges = privilegesToCheck as IEnumerable<Privilege>;

            return DoesUserHavePrivilege(userName, privileges);
        }

        /// <summary>
        /// Revalidates the workstation cache through the data store client, reporting on the given
        /// status object.
        /// </summary>
        public void RefreshWorkstationData(CoreServiceConnectStatus status)
        {
            DataStoreClient.ValidateWorkstationCache(status);
        }

        /// <summary>
        /// Returns a data store without change notification.
        /// </summary>
        public virtual DataStoreAccess CreateDataStore()
        {
            if (Connected == false)
                Tracer.Trace("Shouldn't create a DataStoreAccessor when not connected");

            return CreateDataStore(false);
        }

        /// <summary>
        /// Each call creates a separate DataStoreAccess, and all of them share m_DataStoreClient,
        /// so this needs CreateDuplexClients to have run first.
        /// </summary>
        public virtual DataStoreAccess CreateDataStore(bool enableNotification)
        {
            if (Connected == false)
                Tracer.Trace("Shouldn't create a DataStoreAccessor when not connected");

            DataStoreAccess dataStore = new DataStoreAccess(enableNotification, m_DataStoreClient);

            return dataStore;
        }

        /// <summary>
        /// The filtered store wraps a new notifying data store and this client.
        /// </summary>
        public virtual FilteredDataStoreAccess CreateFilteredDataStore()
        {
            if (Connected == false)
                Tracer.Trace("Shouldn't create a filtered DataStoreAccessor when not connected");

            return new FilteredDataStoreAccess(this, true, CreateDataStore(true));
        }

        #endregion

        #region connecting
        /// <summary>
        /// Adds three work units and completes one per step. LoadinManager.PrepareLoadins receives
        /// the named-pipe flag, so loadin preparation can differ between local and remote sessions.
        /// </summary>
        protected virtual void CreateRequestReplyClients(CoreServiceConnectStatus status)
        {
            status.AddWork(3);

            // note: it important that the event service be created first, because it is used to configure the other
            // services
            Tracer.Trace("Initializing event service");
            EventService = new EventServiceClient(this);
            EventService.Initialize();
            status.CompleteWork(1);

            // anything can throw faults due to authorization
            Tracer.Trace("Iniailizing file manager");
            FileManagerClient = new WcfClient<IFileManagerContract>(this, "FileManager.svc");
            status.CompleteWork(1);

            // prepare Loadin.xml files
            Tracer.Trace("About to Prepare Loadin Xml Files");
            LoadinManager = new LoadinManager(this);
            LoadinManager.PrepareLoadins(EnableNamedPipeBinding);
            status.CompleteWork(1);
        }

        /// <summary>
        /// Runs Disconnect on a new thread, so the membership event handler that calls this returns
        /// without waiting while the proxies, including the one raising the event, are disposed.
        /// </summary>
        private void DisconnectInSeperateThread()
        {
            var t = new Thread(DisconnectThreadProc);
            t.Start();

        }

        private void DisconnectThreadProc()
        {
            Disconnect();
        }

        private void ReconnectThreadProc()
        {
            Disconnect();
        }

        /// <summary>
        /// The Create...Proxy factory methods below are virtual so derived clients can supply their
        /// own proxy objects; each one receives this client as its factory.
        /// </summary>
        protected virtual CoreConfigProxyClient CreateConfigurationProxy()
        {
            return new CoreConfigProxyClient(this);
        }

        protected virtual TaskProcessor CreateTaskProcessorProxy()
        {
            return new TaskProcessor(this, this);
        }

        protected virtual DatabaseManager CreateDatabaseManagerProxy()
        {
            return new DatabaseManager(this);
        }

        /// <summary>
        /// The groups manager gets GetColumnDisplayString as its delegate for turning status items
        /// into column text.
        /// </summary>
        protected virtual GroupsManager CreateGroupsManagerProxy()
        {
            return new GroupsManager(this, new GetDisplayStringDelegate(GetColumnDisplayString));
        }

        protected virtual AlertsManagerProxy CreateAlertsManagerProxy()
        {
            return new AlertsManagerProxy(this);
        }

        protected virtual DataStoreAccessClient CreateDataStoreClient()
        {
            return new DataStoreAccessClient(this);
        }

        protected virtual LdapGroupsProxy CreateLdapGroupsProxy()
        {
            return new LdapGroupsProxy(this);
        }

        protected virtual NetNeighbourhoodProxy CreateNetNeighbourhoodProxy()
        {
            return new NetNeighbourhoodProxy(this);
        }

        /// <summary>
        /// Subscribes to membership updates so that deleting or resyncing the current user can drop
        /// the connection.
        /// </summary>
        protected virtual MembershipManagerProxy CreateMembershipManagerProxy()
        {
            MembershipManagerProxy proxy = new MembershipManagerProxy(this);
            proxy.OnMembershipManagerUpdated += MembershipManagerProxy_OnMembershipManagerUpdated;

            return proxy;
        }

        protected virtual RoleManagerProxy CreateRoleManagerProxy()
        {
            RoleManagerProxy proxy = new RoleManagerProxy(this);
            return proxy;
        }

        /// <summary>
        /// Adds ten work units and completes exactly ten, one per proxy.
        /// </summary>
        protected virtual void CreateDuplexClients(CoreServiceConnectStatus status)
        {
            status.AddWork(10);

            m_MembershipManagerProxy = CreateMembershipManagerProxy();
            status.CompleteWork(1);

            m_RoleManagerProxy = CreateRoleManagerProxy();
            status.CompleteWork(1);

            Configuration = CreateConfigurationProxy();
            status.CompleteWork(1);

            Tracer.Trace("Creating task processor");
            m_TaskProcessorClient = CreateTaskProcessorProxy();
            status.CompleteWork(1);

            m_DatabaseManager = CreateDatabaseManagerProxy();
            status.CompleteWork(1);

            Tracer.Trace("Creating data store access");
            // Must exist before the status provider below, because CreateDataStoreAccessHelper
            // goes through CreateDataStore, which wraps m_DataStoreClient.
            m_DataStoreClient = CreateDataStoreClient();

            // The status provider is given two data store helpers, one without notification and
            // one with it.
            m_StatusProvider = new PersistedStatusProvider(CreateDataStoreAccessHelper(), CreateDataStoreAccessHelper(true));

            status.CompleteWork(1);

            GroupsManagerReal = CreateGroupsManagerProxy();
            status.CompleteWork(1);

            Tracer.Trace("Creating alerts manager proxy");
            m_AlertsManagerProxy = CreateAlertsManagerProxy();
            status.CompleteWork(1);

            m_NetNeighbourhoodProxy = CreateNetNeighbourhoodProxy();
            status.CompleteWork(1);

            m_LdapGroupsProxy = CreateLdapGroupsProxy();
            status.CompleteWork(1);
        }

        /// <summary>
        /// Loadins are created before Configuration.InitializeLoadins and before the task processor
        /// reads CoreLoadin.HelpContexts, so this order must be kept.
        /// </summary>
        protected virtual void FinishInitialization(CoreServiceConnectStatus status)
        {
            status.AddWork(2);

            Tracer.Trace("About to Initialize Loadins");
            CreateLoadins();
            Configuration.InitializeLoadins();
            m_TaskProcessorClient.SetHelpContexts(LoadinManager.CoreLoadin.HelpContexts);
            status.CompleteWork(1);

            // The status object is passed on here, so cache validation can report its own progress
            // between the two units of this method.
            m_DataStoreClient.ValidateWorkstationCache(status);

            m_WorkstationManager = new WorkstationManager(this);

            InitializeLoadins();
            // Both subscriptions are removed in Disconnect under the same named-pipe condition
            // that led here.
            Configuration.OnLoadinConfigurationChanged += OnConfigurationChanged;
            m_Console.OnConfigurationChanged += HandleLoadinConfigurationChanges;

            status.CompleteWork(1);
        }

        protected virtual void CreateLoadins()
        {
            // Creates loadins for the console's current culture and its own assembly version.
            LoadinManager.CreateLoadins(ConsoleResourceMgr.CurrCulture, new VersionNumber(ConsoleConstants.AssemblyVersion), true, true);
        }

        protected virtual void InitializeLoadins()
        {
            LoadinManager.InitializeLoadins(this);
        }
        #endregion

        #region ISynchronizeInvoke Members

        /// <summary>
        /// The ISynchronizeInvoke members forward to the hosting console, so callers can marshal
        /// work onto the console's thread.
        /// </summary>
        public bool InvokeRequired
        {
            get { return m_Console.InvokeRequired; }
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return m_Console.BeginInvoke(method, args);
        }

        public object EndInvoke(IAsyncResult result)
        {
            return m_Console.EndInvoke(result);
        }

        public object Invoke(Delegate method, object[] args)
        {
            return m_Console.Invoke(method, args);
        }

        #endregion

        #region ICoreConsole Members

        public VersionNumber ObvilixCoreVersion
        {
            get { return m_Console.ObvilixCoreVersion; }
        }

        public Capability[] ObvilixCoreCapabilities
        {
            get { return m_Console.ObvilixCoreCapabilities; }
        }

        public IReportManager ReportManager
        {
            get { return m_Console.ReportManager; }
        }

        /// <summary>
        /// Each read wraps the shared FileManagerClient in a new FileManager object.
        /// </summary>
        public IFileManager FileManager
        {
            get
            {
                return new FileManager(FileManagerClient);
            }
        }

        /// <summary>
        /// Both task-processor properties return the same guarded field, one typed as the interface
        /// and one as the concrete class.
        /// </summary>
        public ITaskProcessor TaskProcessor
        {
            get
            {
                return TaskProcessorClient;
            }
        }

        public TaskProcessor TaskProcessorHelper
        {
            get
            {
                return TaskProcessorClient;
            }
        }

        public IEmailManager EmailManager
        {
            get
            {
                throw new NotImplementedException("You cannot (currently) access the server's email manager from the console");
            }
        }

        public bool ConnectedToServer
        {
            // Always returns true, whatever the value of Connected.
            get { return true; }
        }

        /// <summary>
        /// Returns the remote host string, which is "localhost" for the named-pipe constructor and
        /// "host:port" after SetAddress.
        /// </summary>
        public virtual string CoreServerNodeName
        {
            get
            {
                return RemoteHost;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the status proxy or its status is missing.
        /// </summary>
        public ServerId ServerId
        {
            get
            {
                ServerId id = null;
                Tracer.Assert(null != StatusProxy, "");
                Tracer.Assert(null != StatusProxy.Status, "");
                if ((StatusProxy != null) && (StatusProxy.Status != null))
                {
                    id = StatusProxy.Status.ServerId;
                }

                return id;
            }
        }

        public ConsoleLoadinConfiguration GetConsoleLoadinConfiguration(ProductId product)
        {
            return m_Console.GetConsoleLoadinConfiguration(product);
        }

        /// <summary>
        /// Loads the server-side configuration for the product through the Configuration proxy,
        /// which exists only after a full Connect.
        /// </summary>
        public ServerLoadinConfiguration GetServerLoadinConfiguration(ProductId product)
        {
            Tracer.Assert(null != Configuration, "GetServerLoadinConfiguration: null != Configuration");
            return Configuration.LoadServerConfiguration(product);
        }

        /// <summary>
        /// The certificate methods pass straight through to the Configuration proxy.
        /// </summary>
        public FileId CreateServerCertificate(string password)
        {
            return Configuration.CreateServerCertificate(password);
        }

        public Stream DownloadServerCertificate(FileId exportCertificateFile)
        {
            return Configuration.DownloadServerCertificate(exportCertificateFile);
        }

        public bool RemoveServerCertificate(FileId exportCertificateFile)
        {
            return Configuration.RemoveServerCertificate(exportCertificateFile);
        }

        public int GetNumberOfConnectedConsoles()
        {
            return Configuration.GetNumberOfConnectedConsoles();
        }

        public IWorkstationGroupsManager GroupsManager
        {
            get { return GroupsManagerReal; }
        }

        public IAlertsManager AlertsManager
        {
            get { return AlertsManagerProxy; }
        }

        public IWorkstationStatusProvider WorkstationStatus
        {
            get
            {
                return StatusProvider;
            }
        }

        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus
        {
            get
            {
                throw new NotImplementedException("Not here yet...");
            }
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper()
        {
            return CreateDataStore();
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification)
        {
            return CreateDataStore(withNotification);
        }

        public string GetLoadinConfigDir(ProductId id)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetLoadinTempDir(ProductId id)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool HasLoadin(ProductId id)
        {
            return LoadinManager.HasLoadin(id);
        }

        public ReportId BeginNewReport(string reportName, ReportInfo reportInfo, string initialViewTitle, string initialViewMessage)
        {
            return m_Console.BeginNewReport(reportName, reportInfo, initialViewTitle, initialViewMessage);
        }

        public void UpdateReportStatus(ReportId id, int percentDone)
        {
            m_Console.UpdateReportStatus(id, percentDone);
        }

        public void FinalizeReport(ReportId id)
        {
            m_Console.FinalizeReport(id);
        }

        public void ReportCancelledSubscribe(ReportId reportId, ReportCancelledHandler handler)
        {
            m_Console.ReportCancelledSubscribe(reportId, handler);
        }

        public void ReportCancelledUnsubscribe(ReportId reportId, ReportCancelledHandler handler)
        {
            m_Console.ReportCancelledUnsubscribe(reportId, handler);
        }

        public DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return m_Console.ShowMessageBox(dlgMessage, dlgTitle, buttons, icon);
        }

        public DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return m_Console.ShowMessageBox(dlgMessage, dlgTitle, buttons, icon, defaultButton);
        }

        public DialogResult ShowCommonDialog(CommonDialog commonDlg)
        {
            return m_Console.ShowCommonDialog(commonDlg);
        }

        public DialogResult ShowDialog(CoreForm dlgForm)
        {
            return m_Console.ShowDialog(dlgForm);
        }

        public void ShowHelp(string chmUri)
        {
            m_Console.ShowHelp(chmUri);
        }

        public IConsoleScopeNode GetConsoleScopeNode(ConsoleNode nodeType)
        {
            IConsoleScopeNode scopeNode = null;
            Tracer.Assert(null != m_Console, "GetConsoleScopeNode");
            if (m_Console != null)
            {
                scopeNode = m_Console.GetConsoleScopeNode(nodeType);
            }

            return scopeNode;
        }

        public void SelectScopeNode(ScopeNodeId nodeId)
        {
            Tracer.Assert(null != m_Console, "SelectScopeNode");

            if (m_Console != null)
            {
                m_Console.SelectScopeNode(nodeId);
            }
        }

        public void SelectScopeNode(IConsoleScopeNode scopeNode)
        {
            Tracer.Assert(null != m_Console, "SelectScopeNode");
            if (m_Console != null)
            {
                m_Console.SelectScopeNode(scopeNode);
            }
        }

        public IEnumerable<ReportInfo> CurrentReports
        {
            get { return m_Console.CurrentReports; }
        }

        /// <summary>
        /// Server configurations are locked, saved and unlocked through the Configuration proxy by
        /// product, and console configurations through the hosting console. Any other type is
        /// logged and gives false, and a null configuration reaches GetType in the error branch and
        /// throws.
        /// </summary>
        public bool SaveConfiguration(LoadinConfiguration configuration)
        {
            bool retVal;

            if (configuration is ServerLoadinConfiguration)
            {
                ServerLoadinConfiguration loadinConfiguration = configuration as ServerLoadinConfiguration;
                LockId key = null;

                try
                {
                    // Key starts null, so if Lock throws, the finally block still calls Unlock,
                    // with a null key.
                    key = Configuration.Lock(loadinConfiguration.Product);
                    retVal = Configuration.SaveConfiguration(key, loadinConfiguration);
                }
                finally
                {
                    Configuration.Unlock(key, loadinConfiguration.Product);
                }
            }
            else if (configuration is ConsoleLoadinConfiguration)
            {
                ConsoleLoadinConfiguration loadinConfiguration = configuration as ConsoleLoadinConfiguration;
                // Here the lock is taken outside the try, so Unlock runs only when Lock returned.
                LockId key = m_Console.Lock(configuration);
                try
                {
                    retVal = m_Console.SaveConfiguration(key, configuration);
                }
                finally
                {
                    m_Console.Unlock(key, loadinConfiguration);
                }
            }
            else
            {
                Tracer.Error(string.Format("SaveConfiguration: Invalid configuration type {0}", configuration.GetType().Name));
                return false;
            }

            return retVal;
        }

        /// <summary>
        /// For a caller that already holds the lock key; dispatches on type the same way as the
        /// overload above.
        /// </summary>
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return Configuration.SaveConfiguration(key, (ServerLoadinConfiguration)configuration);
            }
            else if (configuration is ConsoleLoadinConfiguration)
            {
                return m_Console.SaveConfiguration(key, configuration);
            }

            Tracer.Error(string.Format("SaveConfiguration: Invalid configuration type {0}", configuration.GetType().Name));
            return false;
        }

        /// <summary>
        /// Server locks are keyed by Product, while console locks are taken on the configuration
        /// object itself. An unknown type logs an error and returns a null key.
        /// </summary>
        public LockId Lock(LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return Configuration.Lock(configuration.Product);
            }
            else if (configuration is ConsoleLoadinConfiguration)
            {
                return m_Console.Lock(configuration);
            }

            Tracer.Error(string.Format("Lock: Invalid configuration type {0}", configuration.GetType().Name));
            return null;
        }

        public bool IsLocked(LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return Configuration.IsLocked(configuration.Product);
            }
            else if (configuration is ConsoleLoadinConfiguration)
            {
                return m_Console.IsLocked(configuration);
            }

            Tracer.Error(string.Format("IsLocked: Invalid configuration type {0}", configuration.GetType().Name));
            return false;
        }

        public bool Unlock(LockId key, LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return Configuration.Unlock(key, configuration.Product);
            }
            else if (configuration is ConsoleLoadinConfiguration)
            {
                return m_Console.Unlock(key, configuration);
            }

            Tracer.Error(string.Format("Unlock: Invalid configuration type {0}", configuration.GetType().Name));
            return false;
        }

        #endregion

        #region Faults to events

        /// <summary>
        /// Faults with reason eNone are dropped. When DisableFaults is set, one fault is swallowed
        /// and only logged. The flag is cleared on every call, so suppression lasts for just one
        /// event.
        /// </summary>
        protected internal override void GenerateFaultedEvent(EConnectionError reason, Exception ex)
        {
            if (!DisableFaults)
            {
                if (reason != EConnectionError.eNone)
                {
                    Tracer.Trace("Lost connection due to: " + ex.Message + " at: " + ex.StackTrace);
                    base.GenerateFaultedEvent(reason, ex);
                }
            }
            else
            {
                Tracer.Error("Disable faults is true");
            }
            DisableFaults = false;
        }

        #endregion

        /// <summary>
        /// The new proxy is assigned before the old one is disposed, so m_DatabaseManager never
        /// refers to a disposed object. The workstation cache is then revalidated with a fresh
        /// status object that no caller watches.
        /// </summary>
        protected internal virtual void ResetDatabaseManager()
        {
            DatabaseManager oldDatabaseManager = m_DatabaseManager;
            m_DatabaseManager = CreateDatabaseManagerProxy();
            SafeDispose(oldDatabaseManager);

            RefreshWorkstationData(new CoreServiceConnectStatus());
        }

        /// <summary>
        /// Handler for the console's configuration events: copies the new console configuration
        /// onto the matching loadin, and ignores products with no loadin.
        /// </summary>
        protected void HandleLoadinConfigurationChanges(object sender, ConfigurationChangedEventArgs args)
        {
            Loadin loadin = LoadinManager.FindLoadin(args.Product);
            if (loadin != null)
            {
                loadin.ConsoleConfiguration = m_Console.GetConsoleLoadinConfiguration(args.Product);
            }
        }

        /// <summary>
        /// Compares with the stored user name, ignoring case under the current culture; with
        /// CurrentUser null, as on named-pipe sessions, every event is ignored.
        /// </summary>
        protected void MembershipManagerProxy_OnMembershipManagerUpdated(object caller, MembershipManagerEventArgs args)
        {
            bool currentUser = CurrentUser != null && CurrentUser.Equals(args.User, StringComparison.CurrentCultureIgnoreCase);

            if (currentUser == false)
                return;

            switch (args.EventType)
            {
                case EMembershipEventType.eBlacklistedByAdmin:
                    break;
                // Deletion of the user and a required authentication resync both drop the
                // connection; the other event types listed here need no action.
                case EMembershipEventType.eDeletedByAdmin:
                    DisconnectInSeperateThread();
                    break;
                case EMembershipEventType.ePasswordChangedByAdmin:
                    break;
                case EMembershipEventType.ePasswordExpired:
                    break;
                case EMembershipEventType.eAuthenticationResyncRequired:
                    DisconnectInSeperateThread();
                    break;
                default:
                    return;
            }
        }
        #region export certificate

        /// <summary>
        /// Reloads the server configuration for the product and tells each server property page of
        /// the loadin. A null result keeps the old configuration and notifies no pages.
        /// </summary>
        void OnConfigurationChanged(ProductId product)
        {
            Loadin loadin = LoadinManager.FindLoadin(product);
            if (loadin == null)
            {
                Tracer.Error("Cannot find loadin to update configuration: " + product);
                return;
            }

            ServerLoadinConfiguration config = Configuration.LoadServerConfiguration(product);
            if (config != null)
            {
                loadin.ServerConfiguration = config;
                foreach (CoreServerPropertyPage page in loadin.ServerPropertyPages)
                {
                    page.OnConfigChanged();
                }
            }
        }

        #endregion //export certificate

        #region private helpers

        /// <summary>
        /// Sets Connected to true for the duration of the test and restores the old value in
        /// finally, whether the checks pass or throw. Each failed check throws its own exception
        /// type, which Connect passes on to its caller.
        /// </summary>
        private void TestServerConnection()
        {
            bool bRestoreConnected = Connected;
            Connected = true;

            try
            {
                CoreStatus status = StatusProxy.Retrieve();

                // Version and availability checks run only for remote servers; a named pipe goes
                // straight to configuring WCF and making the probe call.
                if (!EnableNamedPipeBinding)
                {
                    int installedVersion = 10 * status.Version.Minor + status.Version.Hotfix;
                    // Do not check the server availability for old installations
                    bool reportsConfiguration = status.Version.Major >= 3 && installedVersion >= 31;
                    if (reportsConfiguration)
                    {
                        if (!status.IsServerConfigured || !status.IsSqlServerRunning)
                        {
                            ServerNotConfiguredException ex = new ServerNotConfiguredException(RemoteHost, status, "tag_sncex_ServerCannotAcceptRemoteConnections");
                            throw ex;
                        }
                    }

                    if (!status.IsOnline)
                    {
                        ServerNotInitializedException ex = new ServerNotInitializedException(RemoteHost, status);
                        throw ex;
                    }

                    // Only check the server availability if the version is 3 or higher
                    bool isCurrentServerVersion = status.Version.Major >= 3 && installedVersion > 10;
                    if (isCurrentServerVersion)
                    {
                        if (!status.IsServerAvailable)
                        {
                            throw new ServerNotAvailableException();
                        }
                    }

                    // Both directions are checked: the console must meet the server's minimum
                    // console version, and the server must meet the console's minimum server
                    // version.
                    VersionNumber currentVersion = new VersionNumber(ConsoleConstants.AssemblyVersion);
                    if (currentVersion < status.MinimumConsoleVersion)
                        throw new ServerVersionMismatchException(status.MinimumConsoleVersion, currentVersion);

                    currentVersion = ConsoleConstants.MinimumServerVersion;
                    if (status.Version < currentVersion)
                        throw new ServerVersionMismatchException(status.Version, currentVersion);
                }

                // Copies the server's limits into the inherited settings before the probe call and
                // before Connect builds any other client.
                ConfigureWcfServices(status);

                // The probe lists installed loadins, and Throws<Exception> lets any failure, such
                // as rejected credentials, escape to the caller.
                using (WcfClient<ILoadinManagerContract> client = new WcfClient<ILoadinManagerContract>(this, "LoadinManager.svc"))
                {
                    client
                        .RemoteCall(x => x.GetInstalledLoadins())
                        .Throws<Exception>()
                        .Execute();
                }
            }
            finally
            {
                Connected = bRestoreConnected;
            }
        }

        /// <summary>
        /// Copies the server-reported WCF settings (fault detail, buffer and message sizes,
        /// object-graph limit, timeouts and XML reader quotas) onto the inherited factory
        /// properties.
        /// </summary>
        private void ConfigureWcfServices(CoreStatus status)
        {
            IncludeExceptionDetailsInFaults = status.IncludeExceptionDetailsInFaults;
            MaxBufferSize = status.MaxBufferSize;
            MaxBufferPoolSize = status.MaxBufferPoolSize;
            MaxReceivedMessageSize = status.MaxReceivedMessageSize;
            MaxItemsInObjectGraph = status.MaxItemsInObjectGraph;
            SendTimeout = status.SendTimeout;
            ReceiveTimeout = status.ReceiveTimeout;
            ReaderQuotas.MaxArrayLength = status.XmlQuotas.MaxArrayLength;
            ReaderQuotas.MaxBytesPerRead = status.XmlQuotas.MaxBytesPerRead;
            ReaderQuotas.MaxDepth = status.XmlQuotas.MaxDepth;
            ReaderQuotas.MaxNameTableCharCount = status.XmlQuotas.MaxNameTableCharCount;
            ReaderQuotas.MaxStringContentLength = status.XmlQuotas.MaxStringContentLength;
        }

        /// <summary>
        /// Does nothing when given null, so teardown can run over proxies that were never created.
        /// </summary>
        private void SafeDispose(IDisposable disposable)
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Finds the status item and the matching StatusItemInfo in the owning loadin by a linear
        /// search. An unknown loadin gives an empty string and a trace. A plain value is shown with
        /// ToString, so 42 becomes "42", and null or DBNull shows the item's NoValueDisplayString.
        /// </summary>
        private string GetColumnDisplayString(StatusItemId siId, WorkstationStatus workstationStatus)
        {
            StatusItemInfo statusInfo = null;
            string strValue = string.Empty;

            // get the raw value
            StatusItem item = workstationStatus[siId];
            if (item == null)
            {
                // Not implemented in previous server version or not in database.
                return strValue;
            }

            Loadin loadin = LoadinManager.FindLoadin(siId.ProductId);
            if (loadin != null)
            {
                // find the statusInfo
                foreach (StatusItemInfo itemInfo in loadin.StatusInfo)
                {
                    if (itemInfo.StatusItemId.Equals(siId))
                    {
                        statusInfo = itemInfo;
                        break;
                    }
                }
                Tracer.Assert(null != statusInfo);

                // Only items flagged RequiresDisplayStringLookup are formatted by their plug-in. A
                // NullReferenceException from that call is logged and gives an empty string.
                if ((statusInfo != null) && (statusInfo.Options & StatusItemOptions.RequiresDisplayStringLookup) == StatusItemOptions.RequiresDisplayStringLookup)
                {
                    try
                    {
                        strValue = loadin.GetStatusItemDisplayString(statusInfo, workstationStatus);
                    }
                    catch (NullReferenceException ex)
                    {
                        Tracer.Error("Got NullReferenceException calling handlerLoadin.GetStatusItemDisplayString()", ex);
                        strValue = string.Empty;
                    }
                }
                else
                {
                    // Null (meaning Status not implemented in previous server version or not in database)
                    if (item.Value == null || item.Value is System.DBNull)
                    {
                        strValue = statusInfo.NoValueDisplayString;
                    }
                    else
                    {
                        strValue = item.Value.ToString();
                    }
                }
            }
            else
            {
                Tracer.Trace("Cannot find loadin with product id: " + siId.ProductId);
            }

            return strValue;
        }
        #endregion

    } //class CoreServiceClient
} //namespace Obvilix.Console.MMC 
