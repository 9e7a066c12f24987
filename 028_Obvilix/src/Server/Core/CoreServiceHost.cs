/*
 * Runs the core server. Network availability drives a two-phase start: InitializeCoreService
 * builds the WCF hosts, loadins and server components on the event's thread. A separate finishing
 * thread then validates the database, runs UpdateManager and starts the core through
 * StartCoreService. FinishInitializationThread keeps a second finishing thread from starting, and
 * the Sync lock is held around both start paths, the configuration-restart stop and the named-pipe
 * switch. An unreachable database leads to a one-shot timer that retries the finishing thread
 * every 5000 ms. After the start, configuration subscriptions restart or resync parts of the host,
 * and losing the network tears everything down through ShutdownCoreServiceHost.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Obvilix.Common.FirewallConfig;
using Obvilix.Common.Groups;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.Utils;
using Obvilix.Core.Common;
using Obvilix.Core.Server;
using Obvilix.Core.Server.Alerts;
using Obvilix.Core.Server.EventNotification;
using Obvilix.Server.Common;
using Obvilix.Server.DiscoveryGroupsManager;
using Obvilix.Server.Scheduler;
using Obvilix.Server.TaskProcessor;
using Obvilix.Server.WebConsole;
using Obvilix.WakeupApiManager;
using Microsoft.Win32;

namespace Obvilix.Server.Core
{
    /// <summary>
    /// Exposes the server components through ICoreServer. Most accessors return null until
    /// InitializeWcfServices has built the components, and the workstation status providers stay
    /// null until StartCoreService runs.
    /// </summary>
    public class CoreServiceHost : ICoreServer, ICoreBase
    {
        // hard coded strings in this class

        private const string m_databaseNotReachableExceptionMessage = "Database is not reachable.";

        /// <summary>
        /// Delay before each database reachability retry. The timer is always re-armed with
        /// Timeout.Infinite as its period, so it fires once per Change call and must be re-armed
        /// each time.
        /// </summary>
        private const uint DatabaseConnectivityTimerPeriodMs = 5000;
        #region object data

        private Tracing m_tracer;
        /// <summary>
        /// Created in InitializeCoreService, started at the end of StartCoreService, and stopped by
        /// both StopCoreService and ShutdownCoreServiceHost.
        /// </summary>
        private MaintenanceThread m_maintenanceThread;
        /// <summary>
        /// Starts true and is cleared only when FinishServiceInitializationThread begins.
        /// ShutdownCoreServiceHost tears down only while it is false and sets it back at once, so a
        /// repeated shutdown does nothing.
        /// </summary>
        private bool m_bCoreServiceIsShutdown;
        /// <summary>
        /// Built with only a callback, so it stays idle until OnDatabaseConnectivityFault or the
        /// timer callback itself arms it with Change.
        /// </summary>
        private Timer m_databaseConnectivityTimer;
        private readonly string m_ServiceName;
        /// <summary>
        /// Monitor locks are reentrant, so FinishInitializationWithUpdateManager can call
        /// OnNamedPipeConfigChanged, which takes the same lock, while already holding it.
        /// </summary>
        private object m_SyncObject = new object();
        private Object Sync
        {
            get { return m_SyncObject; }
        }
        /// <summary>
        /// Non-null while a finishing thread has been created and not yet finished. The network
        /// handler and the database timer create a new one only when this is null, and
        /// FinishServiceInitializationThread clears it in its finally block.
        /// </summary>
        private Thread FinishInitializationThread { get; set; }


        /// <summary>
        /// Passed only to the TCP WcfServiceHost; the named-pipe host is built without an address.
        /// </summary>
        private string HostingAddress { get; set; }
        /// <summary>
        /// Derived from the status that CoreStatusServer reports. StartCoreService sets Online as
        /// its last but one step, and StopCoreService clears it first.
        /// </summary>
        private bool ServiceStarted { get { return Status.IsOnline; } }
        /// <summary>
        /// Both hosts get the same service-list factory. TCP services start and stop with the core
        /// in StartCoreService and StopCoreService, while named-pipe services follow only the
        /// EnabledNamedPipeConnections setting.
        /// </summary>
        private WcfServiceHost TcpServices { get; set; }
        private WcfServiceHost NamedPipeServices { get; set; }
        /// <summary>
        /// Null whenever the status endpoint is not open; StopCoreStatusService and the failure
        /// path of OnCoreStatusServiceConfigChanged both reset it to null.
        /// </summary>
        private ServiceHost CoreStatusService { get; set; }

        // LOADINS
        private CoreConfigServer CoreConfiguration { get; set; }
        /// <summary>
        /// Before InitializeWcfServices creates CoreStatusServer this falls back to a freshly
        /// constructed CoreStatus, so early callers such as ServiceStarted do not dereference a
        /// null server.
        /// </summary>
        public CoreStatus Status
        {
            get
            {
                if (CoreStatusServer != null)
                {
                    CoreStatus status = CoreStatusServer.Retrieve();
                    return status;
                }
                return new CoreStatus();
            }
        }
        private FileManagerServer FileManagerServer { get; set; }
        private TaskProcessorServer TaskProcessorServer { get; set; }
        private LoadinManagerServer LoadinManager { get; set; }
        private CoreStatusServer CoreStatusServer { get; set; }
        private WorkstationGroupsManagerServer GroupsManagerServer { get; set; }
        private EmailManager EmailManagerServer { get; set; }
        private AlertsManagerServer AlertsManagerServer { get; set; }

        private SchedulerService SchedulerService { get; set; }
        private LdapGroupsServer LdapGroupsManager { get; set; }
        /// <summary>
        /// Long-poll event server created in InitializeWcfServices with the configured receive
        /// timeout; TCP host events are forwarded to it through HandleServiceEvent.
        /// </summary>
        private LongPollEventServer EventService { get; set; }
        private EventFilterManager EventFilterManagerServer { get; set; }
        private EventFilterSubscriptionManager EventNotificationManagerServer { get; set; }
        /// <summary>
        /// Any exception from the WolSiteManager check counts as false, so a host where that check
        /// fails ends up with both web WOL flags disabled instead of a failing handler.
        /// </summary>
        private bool CanEnableWebWol
        {
            get
            {
                try
                {
                    bool exists = WolSiteManager.IISAssemblyIsLoaded();
                    return exists;
                }
                catch (Exception)
                {
                    return false;
                }

            }
        }

        public string ServiceName
        {
            get { return m_ServiceName; }
        }
        #endregion

        /// <summary>
        /// Order matters: the tracer must exist before SetUpMachineId and the network probe, and
        /// HostingAddress must be set before the probe because the probe can run
        /// InitializeCoreService synchronously, which passes that address to the TCP host.
        /// </summary>
        public CoreServiceHost(string hostingAddress, string serviceName)
        {
            m_tracer = new Tracing("CoreServer", "CoreServiceHost");
            SetUpMachineId();
            HostingAddress = hostingAddress;
            // Kept true until the finishing thread starts, so a network-loss event before then
            // skips tearing down components that may not yet exist.
            m_bCoreServiceIsShutdown = true;
            // Every later network up or down transition runs the same handler, which either builds
            // and starts the host or shuts it down.
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChange;
            // Probe the current network status right away
            OnNetworkAvailabilityChange(null, null);
            m_ServiceName = serviceName;
            // The timer is created idle; only the database-fault path arms it.
            m_databaseConnectivityTimer = new Timer(OnDatabaseConnectivityTimer);
        }

        /// <summary>
        /// Tears down in dependency order: configuration subscriptions first so no handler restarts
        /// anything midway, then the status flag and endpoints so clients see the host go offline,
        /// then the loadins and server components. Any exception is traced and rethrown, and
        /// CloseFirewallPort runs only when the teardown completes without one.
        /// </summary>
        public void ShutdownCoreServiceHost()
        {
            if (!m_bCoreServiceIsShutdown)
            {
                // Set before any teardown step, so a nested or repeated call returns at once.
                m_bCoreServiceIsShutdown = true;
                try
                {
                    UnsubscribeFromServerConfigChanges();
                    CoreStatusServer.Online = false;
                    StopCoreStatusService();
                    TcpServices.Shutdown();
                    NamedPipeServices.Shutdown();
                    m_tracer.TraceLogInfo("Stopped Obvilix Core Service due to service shutdown.", true);
                    LoadinManager.Shutdown(ConsoleConstants.MaxLoadinShutdownDelay);
                    AlertsManagerServer.Shutdown();
                    CoreConfiguration.Shutdown();
                    SchedulerService.Shutdown();
                    TaskProcessorServer.Shutdown();
                    GroupsManagerServer.Shutdown();
                    FileManagerServer.Shutdown();
                    LdapGroupsManager.Shutdown();
                    // EventService is disposed unconditionally, while the filter and notification
                    // managers are checked for null because only StartCoreService creates them and
                    // it may never have run.
                    EventService.Dispose();
                    if (EventFilterManagerServer != null)
                    {
                        EventFilterManagerServer.Dispose();
                    }
                    if (EventNotificationManagerServer != null)
                    {
                        EventNotificationManagerServer.Stop();
                        EventNotificationManagerServer.Dispose();
                    }

                    m_maintenanceThread.Stop();
                }
                catch (Exception ex)
                {
                    m_tracer.Error("Unhandled exception while shutting down core service host", ex);
                    throw;
                }

                // Closes the port currently in the settings; earlier port changes were already
                // moved on the firewall by OnServicePortChanged.
                CloseFirewallPort(ServerConfig.Instance.ServicePortNumber);
            }
        }


        #region ICoreServer Members

        public VersionNumber ObvilixCoreVersion
        {
            get
            {
                return ServerConstants.AssemblyVersionNumber;
            }
        }

        public Capability[] ObvilixCoreCapabilities
        {
            get
            {
                return ObvilixCoreConstants.g_CoreCapabilities;
            }
        }

        public ITaskProcessor TaskProcessor
        {
            get { return TaskProcessorServer; }
        }
        
        public IFileManager FileManager
        {
            get { return FileManagerServer; }
        }
        
        public Obvilix.Console.SDK.Groups.IWorkstationGroupsManager GroupsManager
        {
            get { return GroupsManagerServer; }
        }
       
        public Obvilix.Console.SDK.IEmailManager EmailManager
        {
            get { return EmailManagerServer; }
        }
        
        /// <summary>
        /// Set in InitializeWcfServices to the same AlertsManager object that AlertsManagerServer
        /// wraps.
        /// </summary>
        public IAlertsManager AlertsManager
        {
            get;
            private set;
        }
        
        public LoadinManagerBase Loadins
        {
            get { return LoadinManager; }
        }

        #region Event Management Methods

        /// <summary>
        /// Null until StartCoreService creates the subscription manager; each start replaces it
        /// with a new one.
        /// </summary>
        public IEventFilterSubscriptionManager EventNotificationManager
        {
            get { return EventNotificationManagerServer; }
        }

        /// <summary>
        /// Null until StartCoreService creates the filter manager; each start replaces it with a
        /// new one.
        /// </summary>
        public IEventFilterFactory EventFilterManager
        {
            get { return EventFilterManagerServer; }
        }
        #endregion

        #region DataStoreAccess methods

        /// <summary>
        /// Read from the live ServerConfig instance on each access, so it reflects configuration
        /// reloads.
        /// </summary>
        public string RDBConnectionString
        {
            get { return ServerConfig.Instance.DataStore.RDBConnectionString; }
        }

        #region CreateDataStoreAccessHelper
        /// <summary>
        /// Defaults to an access helper without change notification.
        /// </summary>
        public Obvilix.Console.SDK.Datastore.DataStoreAccessHelper CreateDataStoreAccessHelper()
        {
            Obvilix.Console.SDK.Datastore.DataStoreAccessHelper accessHelper = CreateDataStoreAccessHelper(false);
            return accessHelper;
        }

        public Obvilix.Console.SDK.Datastore.DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification)
        {
            DataStoreAccessBase accessHelper = ConsoleDataStoreAccess.CreateServerDataStoreAccess(withNotification);
            return accessHelper;
        }
        #endregion


        #endregion


        #region Workstation Status Provider

        private WorkstationStatusProvider m_WorkstationStatusProvider;
        private PersistedStatusProvider m_PersistedStatusProvider;

        /// <summary>
        /// Both status properties return the same WorkstationStatusProvider object, which is null
        /// until StartCoreService builds it and is replaced on each start.
        /// </summary>
        public IWorkstationStatusProvider WorkstationStatus
        {
            get { return m_WorkstationStatusProvider; }
        }

        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus
        {
            get
            {
                return m_WorkstationStatusProvider;
            }
        }

        #endregion

        #region Loadin Interface Methods
        /// <summary>
        /// Requires InitializeWcfServices to have created LoadinManager.
        /// </summary>
        public bool HasLoadin(ProductId id)
        {
            return LoadinManager.HasLoadin(id);
        }

        // Not offered by the core, as in the console's CoreServiceClient.
        public string GetLoadinConfigDir(ProductId id)
        {
            throw new NotImplementedException();
        }

        public string GetLoadinTempDir(ProductId id)
        {
            throw new NotImplementedException();
        }

#endregion


        #region Loadinconfig management methods

        /// <summary>
        /// Only ServerLoadinConfiguration instances are accepted; any other type is traced and
        /// gives false. The product is locked, saved through the key overload and unlocked in
        /// finally, so the lock is released after success, failure or an exception. If Lock itself
        /// throws, Unlock receives the still-null key.
        /// </summary>
        public bool SaveConfiguration(LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                LockId key = null;
                try
                {
                    key = CoreConfiguration.Lock(configuration.Product);
                    return SaveConfiguration(key, configuration);
                }
                finally
                {
                    Unlock(key, configuration);
                }
            }
            m_tracer.Error(string.Format(
                                 "SaveConfiguration: Invalid configuration type: expected {0}, actually received {1}",
                                 typeof(ServerLoadinConfiguration).Name, configuration.GetType().Name));
            return false;
        }

        /// <summary>
        /// The caller must already hold key from Lock for this product; the result is whatever
        /// CoreConfiguration.SetConfiguration returns.
        /// </summary>
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return CoreConfiguration.SetConfiguration(key, (ServerLoadinConfiguration)(configuration));
            }
            m_tracer.Error(string.Format(
                                 "Lock: Invalid configuration type: expected {0}, actually received {1}",
                                 typeof(ServerLoadinConfiguration).Name, configuration.GetType().Name));
            return false;
        }

        /// <summary>
        /// Returns null for a configuration of the wrong type, so callers must check the key before
        /// passing it to SaveConfiguration or Unlock.
        /// </summary>
        public LockId Lock(LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                LockId key = CoreConfiguration.Lock(configuration.Product);
                return key;
            }
            m_tracer.Error(string.Format(
                                 "Lock: Invalid configuration type: expected {0}, actually received {1}",
                                 typeof(ServerLoadinConfiguration).Name, configuration.GetType().Name));
            return null;
        }
        /// <summary>
        /// Answers from CoreConfiguration's lock state for the product; a wrong configuration type
        /// is traced and reported as not locked.
        /// </summary>
        public bool IsLocked(LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return CoreConfiguration.IsLocked(configuration.Product);
            }
            m_tracer.Error(string.Format(
                                 "IsLocked: Invalid configuration type: expected {0}, actually received {1}",
                                 typeof(ServerLoadinConfiguration).Name, configuration.GetType().Name));
            return false;
        }

        /// <summary>
        /// Releases the product lock held under key; a wrong configuration type is traced and gives
        /// false without touching any lock.
        /// </summary>
        public bool Unlock(LockId key, LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return CoreConfiguration.Unlock(key, configuration.Product);
            }
            m_tracer.Error(string.Format(
                                 "Unlock: Invalid configuration type: expected {0}, actually received {1}",
                                 typeof(ServerLoadinConfiguration).Name, configuration.GetType().Name));
            return false;
        }

        #endregion

        #endregion





        #region PRIVATE METHODS



        /// <summary>
        /// Rebuilds the static list of computed item ids, then for each loadin either creates its
        /// product status table or checks the existing one against its persisted items, and finally
        /// records the set of loaded product ids. DataStoreException and SqlException are traced
        /// and turn into false, which stops InitializeDatabase; any other exception propagates.
        /// </summary>
        private bool CreateProductStatusTablesInDb()
        {
            try
            {
                // The list is static and this runs on every StartCoreService, so it is emptied
                // first; without that, ids from earlier starts would pile up as duplicates.
                DataStoreAccessServerComplete.ComputedItems.Clear();


                var filter = new StatusItemFilter();

                using (ConsoleDataStoreAccess accessHelper = ConsoleDataStoreAccess.CreateSpecialDataStore())
                {
                    var loadedProducts = new List<string>();
                    foreach (Loadin loadin in LoadinManager.Loadins)
                    {
                        // Every loadin's id is recorded whether or not its table already existed,
                        // so SetLoadedProducts receives the full set.
                        loadedProducts.Add(loadin.ProductInfo.ProductId.ToString());

                        // Only the persisted items are passed to the table calls; the computed
                        // item ids are collected in both branches so StartCoreService can hand
                        // them to the workstation status provider.
                        if (!accessHelper.IsProductTableCreated(loadin.ProductInfo.ProductId))
                        {
                            IEnumerable<StatusItemInfo> persistedStatusItems = filter.GetPersistedItems(loadin.StatusInfo);
                            IEnumerable<StatusItemInfo> computedItems = filter.GetComputedItems(loadin.StatusInfo);

                            DataStoreAccessServerComplete.ComputedItems.AddRange(computedItems.Select(i => i.StatusItemId));

                            accessHelper.CreateProductStatusTable(loadin.ProductInfo, persistedStatusItems.ToList());
                        }
                        else
                        {
                            IEnumerable<StatusItemInfo> persistedStatusItems = filter.GetPersistedItems(loadin.StatusInfo);
                            IEnumerable<StatusItemInfo> computedItems = filter.GetComputedItems(loadin.StatusInfo);

                            DataStoreAccessServerComplete.ComputedItems.AddRange(computedItems.Select(i => i.StatusItemId));
                            accessHelper.CheckProductLoadin(loadin.ProductInfo, persistedStatusItems.ToList());
                        }
                    }
                    accessHelper.SetLoadedProducts(loadedProducts);
                }
            }
            catch (DataStoreException ex)
            {
                HandleCoreServiceHostInitializationFailed(ConsoleResourceMgr.GetString(
                                                              "tag_cs_FailedToCreateorUpdateTableDefinition"), ex);
                return false;
            }
            catch (SqlException ex)
            {
                m_tracer.Error(ex);
                HandleCoreServiceHostInitializationFailed(ConsoleResourceMgr.GetString(
                                                              "tag_cs_FailedToCreateorUpdateTableDefinition"), ex);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Fills the mapping data in the data store from the current loadins. Only
        /// DataStoreException is caught and turned into false; other exceptions reach the caller.
        /// </summary>
        private bool InitializaMap()
        {
            try
            {
                using (ConsoleDataStoreAccess accessHelper = ConsoleDataStoreAccess.CreateSpecialDataStore())
                {
                    accessHelper.InitializeMap(LoadinManager.Loadins);
                    return true;
                }
            }
            catch (DataStoreException ex)
            {
                m_tracer.Error(ex);
                HandleCoreServiceHostInitializationFailed(ConsoleResourceMgr.GetString(
                                                              "tag_cs_FailedToPopulateMappingTable"), ex);
                return false;
            }
        }

        /// <summary>
        /// Resets the cache through a provider built on DataStore.ConnectionString; a
        /// DataStoreException is traced and gives false.
        /// </summary>
        private bool ResetODBCache()
        {
            try
            {
                var odbCache = new ODBCacheProvider(ServerConfig.Instance.DataStore.ConnectionString);
                odbCache.ResetCache();
            }
            catch (DataStoreException ex)
            {
                m_tracer.Error(ex);
                HandleCoreServiceHostInitializationFailed(ConsoleResourceMgr.GetString("tag_cs_FailedToResetODBCache"), ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the three database steps in order and stops at the first failure. Each step has
        /// already traced its own failure, so false only tells StartCoreService to return before it
        /// builds status providers or starts TCP services.
        /// </summary>
        private bool InitializeDatabase()
        {
            m_tracer.Trace("In InitializeDatabase(), about to call CreateProductStatusTablesInDb()");
            if (!CreateProductStatusTablesInDb())
            {
                return false;
            }
            m_tracer.Trace("In InitializeDatabase(), about to call InitializaMap()");
            if (!InitializaMap())
            {
                return false;
            }
            if (!ResetODBCache())
            {
                return false;
            }
            return true;
        }

        private void HandleCoreServiceHostInitializationFailed(string errorMessage)
        {
            m_tracer.Warning(String.Format("Core service could not be started. Error message: '{0}'.", errorMessage));
        }

        /// <summary>
        /// Only traces a warning with the exception; the caller's false return value is what halts
        /// the startup.
        /// </summary>
        private void HandleCoreServiceHostInitializationFailed(string errorMessage, Exception ex)
        {
            m_tracer.Warning("Core service could not be started.", ex);
        }

        /// <summary>
        /// Runs on every configuration reload: refreshes the WOL-site-created flag when the check
        /// allows it, re-reads the database statuses, and assigns a machine id if the reloaded one
        /// is the default. ValidateSqlConfig throws ConsoleException when a configured database
        /// cannot be reached, and then SetUpMachineId is skipped.
        /// </summary>
        private void OnServerConfigReload()
        {
            if (CanEnableWebWol)
            {
                ServerConfig.Instance.WebConsole.WebWolConsole.Created = WolSiteManager.IsWolWebSiteCreated(
                    ServerConfig.Instance.WebConsole.SiteName);
            }
            ValidateSqlConfig();
            SetUpMachineId();
        }
        /// <summary>
        /// Acts only while MachineId equals the default GUID, so once a generated id has been saved
        /// it does nothing. Both passwords are captured before MachineId changes and assigned back
        /// afterwards, and Save then persists all three values.
        /// </summary>
        private void SetUpMachineId()
        {
            if (ServerConfig.Instance.MachineId == ServerConstants.DefaultServerGuid)
            {
                ServerGuidGenerator guidGenerator = new ServerGuidGenerator();
                string serverId = guidGenerator.GetMachineId();
                if (serverId == null)
                {
                    // Because the constructor calls this, a null id stops construction of the
                    // host.
                    throw new NullReferenceException("ServerId cannot be null");
                }
                string dbPass = ServerConfig.Instance.DataStore.Password;
                string dbMasterKeyPass = ServerConfig.Instance.DataStore.MasterKeyPassword;
                ServerConfig.Instance.MachineId = serverId;
                ServerConfig.Instance.DataStore.Password = dbPass;
                ServerConfig.Instance.DataStore.MasterKeyPassword = dbMasterKeyPass;
                ServerConfig.Save();
            }
        }
        /// <summary>
        /// Called only at the end of a finishing run in which no exception escaped, so setting
        /// changes made during startup don't reach these handlers.
        /// UnsubscribeFromServerConfigChanges removes exactly the same seven registrations.
        /// </summary>
        private void SubscribeToServerConfigChanges()
        {
            ServerConfig.OnReload += OnServerConfigReload;
            ServerConfig.Subscribe(EWatchableServerProperties.EnableNamedPipeCommunication, OnNamedPipeConfigChanged);
            ServerConfig.Subscribe(
                EWatchableServerProperties.EnableCoreStatusServiceProperty, OnCoreStatusServiceConfigChanged);
            ServerConfig.Subscribe(EWatchableServerProperties.EnableWebWolProperty, OnWebWolConfigChanged);
            ServerConfig.Subscribe(EWatchableServerProperties.ServiceConfigProperty, OnServicePortChanged);
            ServerConfig.Subscribe(EWatchableServerProperties.ConfiguredProperty, OnServiceConfigurationChange);
            ServerConfig.Subscribe(EWatchableServerProperties.SmtpServerConfig, OnSmtpServerConfigChanged);
        }

        private void UnsubscribeFromServerConfigChanges()
        {
            ServerConfig.OnReload -= OnServerConfigReload;
            ServerConfig.Unsubscribe(EWatchableServerProperties.EnableNamedPipeCommunication, OnNamedPipeConfigChanged);
            ServerConfig.Unsubscribe(
                EWatchableServerProperties.EnableCoreStatusServiceProperty, OnCoreStatusServiceConfigChanged);
            ServerConfig.Unsubscribe(
                EWatchableServerProperties.ConfiguredProperty, OnServiceConfigurationChange);
            ServerConfig.Unsubscribe(EWatchableServerProperties.EnableWebWolProperty, OnWebWolConfigChanged);
            ServerConfig.Unsubscribe(EWatchableServerProperties.ServiceConfigProperty,OnServicePortChanged);
            ServerConfig.Unsubscribe(EWatchableServerProperties.SmtpServerConfig, OnSmtpServerConfigChanged);
        }

        /// <summary>
        /// Rebuilds the SMTP client from the current settings on every SMTP setting change.
        /// </summary>
        private void OnSmtpServerConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            ConfigureEmailManager();
        }

        /// <summary>
        /// Points the e-mail manager at the SMTP server of the settings; the SMTP user, an e-mail
        /// address, is the sender. Without a server name the manager stays as it is.
        /// </summary>
        private void ConfigureEmailManager()
        {
            SmtpServerConfig smtp = ServerConfig.Instance.SmtpServer;
            if (EmailManagerServer == null || string.IsNullOrEmpty(smtp.SmtpServerName))
                return;
            EmailManagerServer.ConfigureSmtpServerInfo(new System.Net.Mail.SmtpClient(smtp.SmtpServerName, smtp.SmtpPort)
            {
                EnableSsl = smtp.UseSSL,
                Credentials = new System.Net.NetworkCredential(smtp.SmtpUser, smtp.SmtpPassword)
            });
        }

        /// <summary>
        /// Both property values are cast to int, so they must be boxed ints. The old port is closed
        /// before the new one is opened; if both are the same port it is closed and then reopened.
        /// </summary>
        private void OnServicePortChanged(object sender, PropertyChangedEventArgs args)
        {
            m_tracer.Trace(String.Format("Service port number changed, adjusting firewall.  Old: {0}, new: {1}",
                                         args.OldValue, args.NewValue));
            CloseFirewallPort((int)(args.OldValue));
            OpenFirewallPort((int)(args.NewValue));
        }

        /// <summary>
        /// Tries up to 20 times to get the W3SVC service to Running: it starts the service only
        /// when it is Stopped, then waits up to three seconds. Success is taken only from the
        /// status read at the start of an attempt, so a service that reaches Running during the
        /// wait is seen on the next pass. Exceptions are traced and the loop goes on; after 20
        /// attempts, about a minute at worst, it returns without error.
        /// </summary>
        private void EnsureDependentServicesRunning()
        {
            bool operationSucceeded = false;
            int retryCount = 1;
            const int maxRetryCount = 20;
            TimeSpan timeout = new TimeSpan(0, 0, 3);
            do
            {
                try
                {
                    var iisServProcess = new ServiceController("W3SVC");
                    operationSucceeded = (iisServProcess.Status == ServiceControllerStatus.Running);
                    if (!operationSucceeded)
                    {
                        if (iisServProcess.Status == ServiceControllerStatus.Stopped)
                        {
                            iisServProcess.Start();
                        }
                        iisServProcess.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    }
                }
                catch (Exception ex)
                {
                    m_tracer.Trace("Got exception in CoreServiceHost.EnsureDependentServicesRunning(). attempt: "+ retryCount, ex);
                }
                retryCount++;
            }
            while (((!operationSucceeded) && (retryCount <= maxRetryCount)));
        }

        /// <summary>
        /// Syncs the WOL web site and the wakeup API with the settings and writes back what
        /// actually happened. Created is refreshed from the site; both Enabled flags are cleared
        /// when the check fails or the site did not start; ShowAllManagedWorkstations is inverted
        /// when its tag cannot be written. ServerConfig.Save runs whenever no exception escapes,
        /// including when the site is not created.
        /// </summary>
        private void OnWebWolConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            var wwci = ServerConfig.Instance.WebConsole.WebWolConsole;
            var wapi = ServerConfig.Instance.WebConsole.WakeupAPI;
            if (CanEnableWebWol)
            {
                wwci.Created = WolSiteManager.IsWolWebSiteCreated(wwci.SiteName);
                if (wwci.Created)
                {
                    EnsureDependentServicesRunning();
                    WolSiteManager.StartWebSite("ObvilixWebSiteV30");
                    //enables/disables the target workstation WOL web site
                    WolSiteManager wolSiteManager = new WolSiteManager(wwci.PortNumber);
                    // The port is set on the manager explicitly before the service is enabled or
                    // disabled.
                    wolSiteManager.SetPortNumber(wwci.PortNumber);
                    wolSiteManager.EnableWolService(wwci.Enabled);

                    //enables/disables the target workstation Wakeup API web site
                    WakeupApiServiceManager apiServiceManager = new WakeupApiServiceManager(wwci.PortNumber);
                    apiServiceManager.EnableWakeupApiService(wapi.Enabled);

                    //need to check whether the wol web site is started or not.
                    //if it fails to start, need to disable both webwol and wakeuapi enabled flags.
                    bool isAnyOfTheWolWebStarted = WolSiteManager.IsSiteStarted(wwci.SiteName);
                    if (!isAnyOfTheWolWebStarted)
                    {
                        wwci.Enabled = false;
                        wapi.Enabled = false;
                    }

                    //if the WOL web site is enabled, set the ShowAllManagedWorkstations tag; revert the flag if that fails.
                    if (wwci.Enabled)
                    {
                        bool isTagSet = WolSiteManager.SetFaronicTags(EWebAppFlags.ShowAllManagedWorkstations, wwci.ShowAllManagedWorkstations.ToString());
                        if (!isTagSet)
                        {
                            wwci.ShowAllManagedWorkstations = !wwci.ShowAllManagedWorkstations;
                        }
                    }
                }
            }
            else
            {
                wwci.Enabled = false;
                wapi.Enabled = false;
            }
            ServerConfig.Save();
        }


        /// <summary>
        /// Compares the running state with the setting and starts or stops only on a mismatch.
        /// Callers pass null arguments to use it as a plain resync, which does nothing when state
        /// and setting already agree.
        /// </summary>
        private void OnNamedPipeConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            lock (Sync)
            {
                if (!NamedPipeServices.Started && ServerConfig.Instance.EnabledNamedPipeConnections)
                {
                    m_tracer.Trace("Starting NetNamedPipe services");
                    // Just Add Services
                    NamedPipeServices.StartServices();
                }
                else if (NamedPipeServices.Started && !ServerConfig.Instance.EnabledNamedPipeConnections)
                {
                    m_tracer.Trace("Stopping NetNamedPipe services");
                    NamedPipeServices.StopServices();
                }
            }
        }

        /// <summary>
        /// Always closes any open status endpoint first, then reopens it only when the setting is
        /// on, as one unsecured TCP service host with an added named-pipe binding. An open failure
        /// is traced and leaves CoreStatusService null, so the next configuration change tries
        /// again from scratch.
        /// </summary>
        private void OnCoreStatusServiceConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            StopCoreStatusService();
            if (ServerConfig.Instance.EnableCoreStatusService && CoreStatusService == null)
            {
                try
                {
                    const string serviceName = "CoreStatus.svc";
                    CoreStatusService = TcpServices.MakeUnsecureServiceHost(serviceName, CoreStatusServer);
                    NamedPipeServices.AddNamedPipeBinding<CoreStatusServer>(CoreStatusService, serviceName);
                    CoreStatusService.Open();
                    m_tracer.Trace("Started core status service");
                }
                catch (Exception ex)
                {
                    m_tracer.Error("Error starting core status service", ex);
                    CoreStatusService = null;
                }
            }
        }

        /// <summary>
        /// Under the lock a running core is stopped, its loadins are recreated and
        /// CoreConfiguration is reinitialized with them. After the lock is released, SQL statuses
        /// are re-read and FinishInitializationWithoutUpdateManager restarts the core if the server
        /// is configured. A ConsoleException from ValidateSqlConfig escapes this handler, and then
        /// no restart is attempted.
        /// </summary>
        private void OnServiceConfigurationChange(object sender, PropertyChangedEventArgs args)
        {
            this.m_tracer.Trace("CoreServiceHost.OnServiceConfigurationChange: WAITING FOR SYNCLOCK");
            lock (this.Sync)
            {
                m_tracer.Trace("CoreServiceHost.OnServiceConfigurationChange: --> GOT SYNCLOCK");

                if (this.ServiceStarted)
                {
                    m_tracer.Trace("CoreServiceHost.OnServiceConfigurationChange: --> stopping core service");
                    this.StopCoreService();
                    var coreVersion =
                        new VersionNumber(ConsoleConstants.AssemblyVersion);
                    // StopCoreService has just shut the loadins down, so a new set is created here
                    // for the following StartCoreService to initialize.
                    this.LoadinManager.CreateLoadins(ConsoleResourceMgr.CurrCulture, coreVersion, false, false);
                    this.CoreConfiguration.Initialize(this.LoadinManager);

                    this.m_tracer.TraceLogInfo("Stopped services due to configuration change.", true);
                }

                this.m_tracer.Trace("CoreServiceHost.OnServiceConfigurationChange: --> RELEASING SYNCLOCK");
            }

            this.ValidateSqlConfig();
            this.FinishInitializationWithoutUpdateManager();
        }

        /// <summary>
        /// Writes database statuses into ServerConfig. All four values start as ElementNotFound and
        /// stay so when the data store is not configured. When configured and unreachable it throws
        /// a ConsoleException with the message that FinishServiceInitializationThread compares to
        /// choose the retry path, and no status is written. The core database version is queried
        /// only when the core database is Available.
        /// </summary>
        private void ValidateSqlConfig()
        {

            var databaseReachable = EDatabaseStatus.ElementNotFound;
            var membershipReachable = EDatabaseStatus.ElementNotFound;
            var databaseVersion = EDatabaseVersion.ElementNotFound;
            var reportingDatabaseVersion = EDatabaseStatus.ElementNotFound;

            // To avoid "Password without username" error.
            if (ServerConfig.Instance.DataStore.Configured)
            {
                // IsDatabaseReachable also stores ServerStatus, so that value is updated even when
                // this throws.
                if (!IsDatabaseReachable())
                {
                    throw new ConsoleException(m_databaseNotReachableExceptionMessage);
                }
                var dbManager = new DatabaseManager();
                databaseReachable = dbManager.GetDatabaseStatus("ObvilixCore");
                membershipReachable = dbManager.GetDatabaseStatus("FCCMembership");
                if (databaseReachable == EDatabaseStatus.Available)
                {
                    databaseVersion = dbManager.GetCoreDatabaseVersion();
                }
                reportingDatabaseVersion = dbManager.GetDatabaseStatus("ObvilixCoreReporting");
            }

            ServerConfig.Instance.DataStore.EnterpriseDatabaseStatus = databaseReachable;

            ServerConfig.Instance.DataStore.MembershipDatabaseStatus = membershipReachable;
            ServerConfig.Instance.DataStore.ReportingDatabaseStatus = reportingDatabaseVersion;

            ServerConfig.Instance.DataStore.CoreDatabaseVersion = databaseVersion;
        }

        /// <summary>
        /// Traces the port and asks FirewallConfigWrapper to open it; nothing is returned to the
        /// caller.
        /// </summary>
        private void OpenFirewallPort(int port)
        {
            m_tracer.Trace("Opening firewall port number: " + port);

            FirewallConfigWrapper.GetCurrentDir();
            FirewallConfigWrapper.OpenFirewallPort_ConsoleWCF(port);

        }

        private void CloseFirewallPort(int port)
        {
            m_tracer.Trace("Closing firewall port number: " + port);
            FirewallConfigWrapper.CloseFirewallPort_ConsoleWCF(port);
        }

        /// <summary>
        /// Closes the endpoint gracefully and falls back to Abort if Close throws; the finally
        /// block nulls the field in both cases, so a later open starts from a new host.
        /// </summary>
        private void StopCoreStatusService()
        {
            if (CoreStatusService != null)
            {
                try
                {
                    CoreStatusService.Close();
                    m_tracer.Trace("Stopped core status service");
                }
                catch (Exception ex)
                {
                    m_tracer.Error("Unhandled exception while shutting down core status service", ex);
                    CoreStatusService.Abort();
                }
                finally
                {
                    CoreStatusService = null;
                }
            }
        }
        /// <summary>
        /// Display-string callback handed to WorkstationGroupsManagerServer. It returns empty when
        /// the workstation has no item for the id. A not-persisted item is formatted by its owning
        /// loadin; otherwise a null or DBNull value gives the item's NoValueDisplayString and any
        /// other value its ToString, so a stored 42 becomes "42". When no loadin owns the product
        /// id the result is empty.
        /// </summary>
        private string GetColumnDisplayString(StatusItemId siId, WorkstationStatus workstationStatus)
        {
            StatusItemInfo statusItemInfo = null;
            string displayString = string.Empty;

            StatusItem statusItem = workstationStatus[siId];
            if (statusItem == null)
            {
                return displayString;
            }

            var loadin = LoadinManager.FindLoadin(siId.ProductId);
            if (loadin != null)
            {
                foreach (var i in loadin.StatusInfo)
                {
                    if (i.StatusItemId.Equals(siId))
                    {
                        statusItemInfo = i;
                        break;
                    }
                }

                m_tracer.Assert(
                    null != statusItemInfo, "GetColumnDisplayString 1");


                if (null != statusItemInfo &&(statusItemInfo.Options & StatusItemOptions.NotPersisted)
                    == StatusItemOptions.NotPersisted)
                {
                    // Only a NullReferenceException from the loadin is caught; it is traced and
                    // yields an empty string.
                    try
                    {
                        displayString = loadin.GetStatusItemDisplayString(statusItemInfo, workstationStatus);
                    }
                    catch (NullReferenceException ce)
                    {
                        m_tracer.Error("Got NullReferenceException calling handlerLoadin.GetStatusItemDisplayString()", ce);
                        displayString = string.Empty;
                    }
                }
                else if (statusItem.Value == null || statusItem.Value is DBNull)
                {
                    displayString = statusItemInfo.NoValueDisplayString;
                }
                else
                {
                    displayString = statusItem.Value.ToString();
                }
            }
            else
            {
                // log at most once a day so the log does not fill up the hard disk
                var logTime = new LogUtility();
                // The last log time is kept under a fixed key, and only the dates are compared: a
                // miss at 23:59 and another at 00:01 are both logged, while a second miss at 10:00
                // on the same day is not.
                var lastLogTime = logTime.GetLastLogTime("CoreServiceHost_CannotFindLoadin");
                var currDate = DateTime.Now.Date;
                if (!currDate.Equals(lastLogTime.Date))
                {
                    logTime.SetLastLogTime("CoreServiceHost_CannotFindLoadin");

                    var sCannotFindLoadin = $"Cannot find loadin with product id: {siId.ProductId}";
                    m_tracer.Warning(sCannotFindLoadin);

                }


            }

            return displayString;
        }

        /// <summary>
        /// Holds the lock for the whole update run: it launches or attaches to UpdateManager,
        /// resyncs the named-pipe services, blocks until that process exits, then starts the core
        /// if the server is configured and not yet online. Any other caller of the lock, including
        /// the configuration-change handlers, waits for the update to finish.
        /// </summary>
        private void FinishInitializationWithUpdateManager()
        {
            m_tracer.Trace("CoreServiceHost.FinishInitializationWithUpdateManager: WAITING FOR SYNCLOCK");
            Process updateManagerProcess;
            lock (this.Sync)
            {
                m_tracer.Trace("CoreServiceHost.FinishInitializationWithUpdateManager: --> GOT SYNCLOCK");

                
                updateManagerProcess = LaunchUpdateManager();
                OnNamedPipeConfigChanged(null, null);
                // WaitForExit has no upper bound, so the start waits for as long as UpdateManager
                // runs.
                WaitForExit(updateManagerProcess);

                if (ServerConfig.Instance.Configured && !ServiceStarted)
                {
                    m_tracer.Trace("CoreServiceHost.FinishInitializationWithUpdateManager: --> starting core service");
                    this.StartCoreService();
                }
                m_tracer.Trace("CoreServiceHost.FinishInitializationWithUpdateManager: --> RELEASING SYNCLOCK");

            }
        }

        /// <summary>
        /// Same start check as the update-manager variant without the process. The named-pipe
        /// resync runs before the lock is taken here, but that handler takes the same lock itself.
        /// </summary>
        private void FinishInitializationWithoutUpdateManager()
        {
            OnNamedPipeConfigChanged(null, null);
            this.m_tracer.Trace("CoreServiceHost.FinishInitializationWithoutUpdateManager: WAITING FOR SYNCLOCK");
            lock (this.Sync)
            {
                m_tracer.Trace("CoreServiceHost.FinishInitializationWithoutUpdateManager: --> GOT SYNCLOCK");


                if (ServerConfig.Instance.Configured && !ServiceStarted)
                {
                    m_tracer.Trace("CoreServiceHost.FinishInitializationWithoutUpdateManager: --> starting core service");
                    this.StartCoreService();
                }

                m_tracer.Trace("CoreServiceHost.FinishInitializationWithoutUpdateManager: --> RELEASING SYNCLOCK");
            }
        }



        /// <summary>
        /// Result of NetworkInterface.GetIsNetworkAvailable, which reports whether any network
        /// connection is available.
        /// </summary>
        private bool NetworkConnectionReady()
        {
            m_tracer.Trace("NetworkConnectionReady: GetIsNetworkAvailable = " + NetworkInterface.GetIsNetworkAvailable());
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Called when initialization failed only because the database was unreachable. It stops
        /// what was started and arms the retry timer. StopCoreService can throw when the core was
        /// never fully built; the exception is traced, and the timer is armed in that case too.
        /// </summary>
        private void OnDatabaseConnectivityFault(object sender, EventArgs args)
        {
            m_tracer.Warning("The Obvilix Core Service initialization has detected that the database server is not reachable.  The initialization will be retried in "+ DatabaseConnectivityTimerPeriodMs +"ms.");

            try
            { 
                this.StopCoreService();
                this.m_databaseConnectivityTimer.Change(DatabaseConnectivityTimerPeriodMs, Timeout.Infinite);                
            }
            catch (Exception ex)
            {
                m_tracer.Error("Unhandled exception while shutting down core service host", ex);
                this.m_databaseConnectivityTimer.Change(DatabaseConnectivityTimerPeriodMs, Timeout.Infinite);
            }
        }

/// <summary>
/// Runs on a thread-pool thread each time the one-shot timer fires. When the database answers and
/// no finishing thread exists, it disarms the timer and starts a new
/// FinishServiceInitializationThread, which reuses the components InitializeCoreService already
/// built. If the database answers while a finishing thread exists, the timer is left unarmed. If
/// the database is still down, it re-arms for another 5000 ms.
/// </summary>
void OnDatabaseConnectivityTimer(object state)
{
    if (this.IsDatabaseReachable())
    {
        m_tracer.Trace("Database has become available.");

        if (null == this.FinishInitializationThread)
        {
            this.m_databaseConnectivityTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.FinishInitializationThread = new Thread(this.FinishServiceInitializationThread);
            this.FinishInitializationThread.Start();
        }
    }
    else
    {
        m_tracer.Trace("The database server required by the Obvilix Core Server is still not reachable.  Next attempt in "+ DatabaseConnectivityTimerPeriodMs +"ms." );
        this.m_databaseConnectivityTimer.Change(DatabaseConnectivityTimerPeriodMs, Timeout.Infinite);
    }

}
        /// <summary>
        /// Stores ServerStatus as a side effect: NotConfigured when the data store is not
        /// configured, RunningWithPermissions when the test connection returns Ok, and
        /// RunningWithoutPermissions otherwise. Only the Ok case returns true, so an unconfigured
        /// data store also counts as unreachable.
        /// </summary>
        private bool IsDatabaseReachable()
        {
            var databaseReachable = ESqlServerStatus.NotConfigured;
            // To avoid "Password without username" error.
            if (ServerConfig.Instance.DataStore.Configured)
            {
                var dbManager = new DatabaseManager();
                var dbManagerServer = new DatabaseManagerServer();
                TestConnectionResult connectionStatus = dbManagerServer.TestConnection(
                    dbManager.HostName, dbManager.InstanceName, dbManager.AuthInfo);
                if (connectionStatus != TestConnectionResult.Ok)
                {
                    databaseReachable = ESqlServerStatus.RunningWithoutPermissions;
                }
                else
                {
                    databaseReachable = ESqlServerStatus.RunningWithPermissions;
                }
            }

            ServerConfig.Instance.DataStore.ServerStatus = databaseReachable;
            return databaseReachable== ESqlServerStatus.RunningWithPermissions;
        }

        /// <summary>
        /// On network up, when no finishing thread exists and the core is not online, it creates
        /// the thread object first so the guard is set, runs InitializeCoreService synchronously on
        /// the calling thread and starts the thread only if that succeeds; a failure clears the
        /// guard so a later event can retry. On network down it clears the guard and shuts the host
        /// down, tracing shutdown errors instead of rethrowing them from an event handler.
        /// </summary>
        private void OnNetworkAvailabilityChange(object sender, NetworkAvailabilityEventArgs args)
        {
            m_tracer.Trace("OnNetworkAvailabilityChange called.");
            if (NetworkConnectionReady())
            {
                m_tracer.Trace("Network has become available.");

                if (null == FinishInitializationThread && !ServiceStarted)
                {
                    FinishInitializationThread = new Thread(FinishServiceInitializationThread);
                    try
                    {
                        InitializeCoreService();
                    }
                    catch (Exception ex)
                    {
                        m_tracer.Error("Unhandled exception while initializing core service host", ex);
                        FinishInitializationThread = null;
                        return;
                    }
                    FinishInitializationThread.Start();
                }
            }
            else
            {
                try
                {
                    m_tracer.Error("Shutting down Obvilix Core Service because network is no longer available.");
                    FinishInitializationThread = null;
                    ShutdownCoreServiceHost();
                }
                catch (Exception ex)
                {
                    m_tracer.Error("Unhandled exception while shutting down core service host", ex);
                }
            }
        }

        /// <summary>
        /// Body of the finishing thread. It clears the shutdown flag first, so from here on
        /// ShutdownCoreServiceHost runs the full teardown, then validates SQL, saves the
        /// configuration, runs the update-manager start and subscribes to configuration changes
        /// only if no exception escaped. A ConsoleException with the unreachable-database message
        /// arms the retry timer, and any other ConsoleException stops the service by name. Other
        /// exception types are not caught, and the finally block clears the guard in every case.
        /// </summary>
        private void FinishServiceInitializationThread()
        {
            try
            {
                m_bCoreServiceIsShutdown = false;
                ValidateSqlConfig();
                ServerConfig.Save();
                FinishInitializationWithUpdateManager();
                SubscribeToServerConfigChanges();
            }
            catch (ConsoleException conException)
            {
                m_tracer.Trace("In CoreServiceHost.Initialize: the service initialization failed with ConsoleException", conException);

                if (conException.Message.Equals(m_databaseNotReachableExceptionMessage))
                {
                    OnDatabaseConnectivityFault(this, null);
                }
                else
                {
                    ShutdownServiceByName();
                }
            }
            finally
            {
                FinishInitializationThread = null;
            }
        }


        /// <summary>
        /// Scans all installed services for an exact, case-sensitive match on ServiceName and asks
        /// the first match that is not Stopped to stop. ServiceController.Stop only sends the
        /// request; it does not wait for the service to reach Stopped.
        /// </summary>
        private void ShutdownServiceByName()
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController sc in services)
            {
                m_tracer.Trace("Looking for a service: " + ServiceName);
                if (sc.ServiceName == ServiceName)
                {
                    m_tracer.Trace("The Obvilix service has been found.");
                    if (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        m_tracer.Trace("The Obvilix service is about to be stopped.");
                        sc.Stop();
                        break;
                    }
                }
            }         
        }

        /// <summary>
        /// Builds everything a start needs on the calling thread: the static resource and console
        /// settings once per process, the forceguest registry value, every component through
        /// InitializeWcfServices, the maintenance thread, the firewall port and the local
        /// network-enumeration account. Only the registry step and the account step catch their own
        /// errors; a failure in InitializeWcfServices propagates to OnNetworkAvailabilityChange.
        /// </summary>
        private void InitializeCoreService()
        {
            m_tracer.Trace("in InitializeCoreService()");
            m_tracer.Trace("initializing resource mgr and ConsoleConfig");
            // intialize static variables here
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize(
                    "Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            if (!ConsoleConfig.InitializeDone)
            {
                ConsoleConfig.Initialize();
            }

            // make sure force guest is not set
            try
            {
                // The key is opened writable; a missing key is skipped, and a denied write is only
                // traced as a warning.
                var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa", true);
                if (key != null)
                {
                    key.SetValue("forceguest", 0);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Warning("Failed to clear forceguest bit: " + ex.Message);
            }

            InitializeWcfServices();

            // Created here but started only at the end of StartCoreService.
            m_maintenanceThread = new MaintenanceThread(m_tracer, this);

            // Opened before any service starts; ShutdownCoreServiceHost closes the port read from
            // the settings at that time.
            OpenFirewallPort(ServerConfig.Instance.ServicePortNumber);

            try
            {
                // The account is created only when it does not already exist, with a password
                // computed by UserAccountMgr from ServerId; failures of the check or the creation
                // are traced and do not stop initialization.
                if (
                    !UserAccountMgr.AccountExists("ObvilixCoreNetEnum"))
                {
                    RetErrorCode result = UserAccountMgr.CreateNewUserAccount(
                        new UserCredentials
                        {
                            domain = Environment.MachineName,
                            userName = "ObvilixCoreNetEnum",
                            password = UserAccountMgr.ComputeStrongPasswordFromUniqueString(ServerConfig.Instance.ServerId.ToString()),
                            accountDescription = "Obvilix Core Network Discovery User",
                            pwNeverExpires = true
                        }, WellKnownSidType.BuiltinUsersSid);
                    m_tracer.Assert(result == RetErrorCode.OK, "result == RetErrorCode.OK");
                    {
                        bool addPermissionPertainingToLogon_WasSuccessful =
                            UserAccountMgr.AddUserPermissionsPertainingToLogon("ObvilixCoreNetEnum");
                        m_tracer.Assert(addPermissionPertainingToLogon_WasSuccessful,
                                        "addPermissionPertainingToLogon_WasSuccessful == true ");
                    }
                }
            }
            catch (Exception exception)
            {
                m_tracer.Error("Failed checking for or creating the network browsing account", exception);
            }


        }
        
        /// <summary>
        /// Given to CoreStatusServer as a callback because the status server is built before
        /// LoadinManager; until LoadinManager exists it returns an empty list.
        /// </summary>
        private IEnumerable<LoadinInfo> GetLoadinInfo()
        {
            if (this.LoadinManager != null)
            {
                return this.LoadinManager.LoadinInfo;
            }
            else
            {
                return new List<LoadinInfo>();
            }
        }

        /// <summary>
        /// Creation order follows dependencies: the status server and its endpoint come before the
        /// loadins, and the configuration, task, group, email, alert and LDAP components are built
        /// after the loadins they receive. The event service is hooked to the TCP host's events. It
        /// ends by making sure the WOL and wakeup files exist and syncing the WOL site with the
        /// settings.
        /// </summary>
        private void InitializeWcfServices()
        {
            m_tracer.Trace("Initializing WCF Services at : " + HostingAddress);

            TcpServices = new WcfServiceHost(HostingAddress, this, m_tracer, PopulateWcfServicesList);
            NamedPipeServices = new WcfServiceHost(this, m_tracer, PopulateWcfServicesList);

            // Should be started before LoadinManager
            m_tracer.Trace("Initializing CoreStatusServer");
            // The status endpoint opened on the next line serves this object.
            CoreStatusServer = new CoreStatusServer(GetLoadinInfo);
            OnCoreStatusServiceConfigChanged(null, null);

            // Need to have a Task Owner when upgrading from FCC 2.4 to 3.2
            GetUpgradeTaskOwner();

            m_tracer.Trace("Creating LoadinManager");
            LoadinManager = new LoadinManagerServer(this);
            m_tracer.Trace("About to create loadin objects");
            var coreVersion = new VersionNumber(ConsoleConstants.AssemblyVersion);
            // First creation of the loadins, before the upgrade folder is cleaned by
            // RestoreFCC24Tasks.
            LoadinManager.CreateLoadins(ConsoleResourceMgr.CurrCulture, coreVersion, false, true);
            RestoreFCC24Tasks();

            m_tracer.Trace("Initializing event service");
            EventService = new LongPollEventServer(ServerConfig.Instance.ServiceConfig.ReceiveTimeout);
            // Each event the TCP host raises is republished by name and details on the long-poll
            // server.
            TcpServices.OnServiceEvent += HandleServiceEvent;

            m_tracer.Trace("Initializing FileManager");
            FileManagerServer = new FileManagerServer();

            // Configuration
            m_tracer.Trace("Initializing Configuration manager");
            // CoreConfiguration takes FileManagerServer, so that server is created first, and is
            // then initialized with the loadins just created.
            CoreConfiguration = new CoreConfigServer(FileManagerServer, LoadinManager);
            CoreConfiguration.Initialize(LoadinManager);


            m_tracer.Trace("Initializing SchedulerService");
            // SchedulerService
            SchedulerService = new SchedulerService();

            // Task Processor
            m_tracer.Trace("Initializing TaskProcessor");
            TaskProcessorServer = new TaskProcessorServer(this, LoadinManager);
            // Scheduler fires are delivered straight to TaskProcessorServer.FireScheduledEvent.
            SchedulerService.OnFireEvent += TaskProcessorServer.FireScheduledEvent;
            

            // Process Workstation Group Changes
            m_tracer.Trace("Initializing GroupsManager");
            // GetColumnDisplayString is passed as the display-string callback, and the groups
            // manager is initialized with the current loadins.
            GroupsManagerServer = new WorkstationGroupsManagerServer(this, GetColumnDisplayString);
            GroupsManagerServer.Initialize(LoadinManager.Loadins);

            m_tracer.Trace("Initializing EmailManager");
            EmailManagerServer = new EmailManager();
            // Applies the current SMTP settings now; later changes arrive through
            // OnSmtpServerConfigChanged.
            ConfigureEmailManager();

            m_tracer.Trace("Initializing AlertsManager");
            var alertsManager = new AlertsManager(LoadinManager);
            AlertsManager = alertsManager;
            AlertsManagerServer = new AlertsManagerServer(alertsManager, this);

            m_tracer.Trace("Initializing LdapGroupsServer");
            this.LdapGroupsManager = new LdapGroupsServer();
            // LDAP groups are loaded before either WCF host starts the service that exposes
            // LdapGroupsManager.
            this.LdapGroupsManager.LoadLdapGroups();

            ServerConfig.EnsureWebWolFilesExists();
            ServerConfig.EnsureWakeupServiceFilesExists();
            // Uses the same handler as later WOL setting changes, so the settings are synced with
            // the site and saved during initialization too.
            OnWebWolConfigChanged(null, null);
        }


        private void HandleServiceEvent(object sender, PublishedEventArgs args)
        {
            this.EventService.Publish(args.Name, args.Details);
        }

        /// <summary>
        /// Cleans the upgrade folder under CommonApplicationData. With no .dat files it deletes
        /// TaskSchedules.bin and TasksOwner.txt, and if the folder is then empty it is deleted
        /// recursively; for example, a folder holding only TasksOwner.txt is removed entirely.
        /// Otherwise it resolves the task owner, which may rewrite TasksOwner.txt, and checks for
        /// the core loadin's .dat file.
        /// </summary>
        private void RestoreFCC24Tasks()
        {
            string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string defaultFolderPath = systemFolder + "\\Obvilix\\Obvilix Core 3\\Server\\Upgrade";

            if (!Directory.Exists(defaultFolderPath))
            {
                return;
            }

            string taskOwnerFilePath = Path.Combine(defaultFolderPath, "TasksOwner.txt");

            var datFiles = Directory.GetFiles(defaultFolderPath, "*.dat");
            if (datFiles != null && datFiles.Length == 0)
            {
                string taskSchedulesBinPath = Path.Combine(defaultFolderPath, "TaskSchedules.bin");
                if (File.Exists(taskSchedulesBinPath))
                {
                    File.Delete(taskSchedulesBinPath);
                }
                if (File.Exists(taskOwnerFilePath))
                    File.Delete(taskOwnerFilePath);
            }

            // The variable is reused to list every file, not only .dat files, so the folder is
            // deleted only when it holds no files at all.
            datFiles = Directory.GetFiles(defaultFolderPath);
            if (datFiles == null || datFiles.Length == 0)
            {
                Directory.Delete(defaultFolderPath, true);
                return;
            }

            string currentTaskOwner = GetUpgradeTaskOwner();

            string loadinDatfileName = ObvilixCoreConstants.CoreLoadinProductId.ToString() + ".dat";
            string loadinDatPath = Path.Combine(defaultFolderPath, loadinDatfileName);
            if (!File.Exists(loadinDatPath))
            {
                return;
            }

            var taskOwner = new User(currentTaskOwner);
        }
        


        /// <summary>
        /// Returns empty when the upgrade folder is absent. Otherwise it uses the first line of
        /// TasksOwner.txt when that names an existing membership user; an empty or missing file or
        /// an unknown user is replaced by GetDefaultTaskOwner's choice, which is written back
        /// unless it is empty. InitializeWcfServices calls this only for that file side effect.
        /// </summary>
        private string GetUpgradeTaskOwner()
        {
            string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string defaultFolderPath = systemFolder + "\\Obvilix\\Obvilix Core 3\\Server\\Upgrade";
                string taskOwnerFilePath = Path.Combine(defaultFolderPath, "TasksOwner.txt");

            string sUsername = string.Empty;
            if (!Directory.Exists(defaultFolderPath))
            {
                return sUsername;
            }
            if (File.Exists(taskOwnerFilePath))
            {
                using (TextReader tr = new StreamReader(taskOwnerFilePath))
                {
                    sUsername = tr.ReadLine();

                }
                var membershipManager = new MembershipManager();
                if (string.IsNullOrEmpty(sUsername) || !membershipManager.UserExists(sUsername))
                {
                    sUsername = GetDefaultTaskOwner();
                    CreateTaskOwnerFile(sUsername, taskOwnerFilePath);
                }
            }
            else
            {
                sUsername = GetDefaultTaskOwner();
                CreateTaskOwnerFile(sUsername, taskOwnerFilePath);
            }

            return sUsername;
        }

        /// <summary>
        /// File.Create truncates an existing file, so afterwards the owner file holds only the one
        /// new line; an empty name leaves the file untouched.
        /// </summary>
        private void CreateTaskOwnerFile(string sUsername, string taskOwnerFilePath)
        {
            if (!string.IsNullOrEmpty(sUsername))
            {
                using (
                    TextWriter tw = new StreamWriter(File.Create(taskOwnerFilePath))
                    )
                {
                    tw.WriteLine(sUsername);

                }
            }
        }

        /// <summary>
        /// Picks the first user, in GetAllUsers order, who has the administrator role string
        /// checked below; if none has it, the first user; with no users, or a null list, empty.
        /// Example: users a, b and c with only b in that role gives b.
        /// </summary>
        private string GetDefaultTaskOwner()
        {
            string sUsername = string.Empty;
            var memberShipManager = new MembershipManager();
            string[] users = memberShipManager.GetAllUsers();
            if (users != null && users.Length > 0)
            {
                foreach (var user in users)
                {

                    var roleManager = new RoleManager();
                    if (roleManager.IsUserInRole(user, "{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator"))
                    {
                        sUsername = user;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(sUsername))
                    sUsername = users[0];
            }
            return sUsername;
        }

        /// <summary>
        /// For each non-core loadin whose default privilege groups all have no members, copies the
        /// members of the administrator role string below into that loadin's first group whose
        /// identifier contains "Administrator". A loadin where any group already has a member is
        /// left alone: groups X with no users and Y with two users are skipped. If no identifier
        /// contains that text, First throws and StartCoreService traces the exception, which also
        /// skips any remaining loadins.
        /// </summary>
        private void AddAdminsForAllProducts()
        {
            IEnumerable<Loadin> loadins = LoadinManager.Loadins.Where(
                loadin => loadin.ProductInfo.ProductId != ObvilixCoreConstants.CoreLoadinProductId);

            var rm = new RoleManager();

            bool hasAdminRole = false;
            foreach (Loadin loadin in loadins)
            {
                IList<PrivilegeGroup> privilegeGroups = loadin.DefaultPrivilegeGroups;
                hasAdminRole = privilegeGroups.Select(privGroup => rm.GetUsersInRole(privGroup.Identifier).Length == 0).Where(r => !r).Count() > 0;
                if (!hasAdminRole)
                {
                    PrivilegeGroup adminPrivGroup = loadin.DefaultPrivilegeGroups.First(privGroup => privGroup.Identifier.Contains("Administrator"));
                    if (adminPrivGroup != null)
                    {
                        string[] adminUsers = rm.GetUsersInRole("{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator");
                        rm.AddUsersToRole(adminUsers, adminPrivGroup.Identifier);
                    }
                }
                
            }
        }

        /// <summary>
        /// Collects the distinct default privilege group ids of every non-core loadin and creates
        /// each one that GetAllRoles does not already return, so the groups exist as roles before
        /// AddAdminsForAllProducts reads their members. Example: loadins giving A, B and B, C with
        /// only A stored create B and C.
        /// </summary>
        private void CheckPrivilegeGroupsInDB()
        {
            IEnumerable<IList<PrivilegeGroup>> privilegeGroups = LoadinManager.Loadins.Where(loadin => loadin.ProductInfo.ProductId != ObvilixCoreConstants.CoreLoadinProductId).Select(
                loadin => loadin.DefaultPrivilegeGroups);

            var listPrivGrps = new List<string>();

            if (privilegeGroups != null)
            {
                foreach (List<PrivilegeGroup> prigGroups in privilegeGroups)
                {
                    foreach (PrivilegeGroup pg in prigGroups)
                    {
                        if (listPrivGrps.Exists(i => i == pg.Identifier))
                        {
                            continue;
                        }
                        listPrivGrps.Add(pg.Identifier);
                    }
                }
            }

            var roleManager = new RoleManager();
            var privGrpsInDb = roleManager.GetAllRoles();

            IEnumerable<string> finalList = listPrivGrps.Except(privGrpsInDb);
            foreach (var privGrp in finalList)
            {
                roleManager.CreateRole(privGrp);
            }
        }
       
        #region Start/Stop/Pause Services and Accept/Reject connections
        /// <summary>
        /// Startup sequence, run with the lock held by its callers. Each step sets
        /// CurrentTaskStatus first, so the status endpoint shows where startup stopped. A database
        /// failure returns before any provider or endpoint is built and leaves Online false. A TCP
        /// start failure is only recorded in the status, and startup continues. Online is set after
        /// tasks resume, and the maintenance thread starts last.
        /// </summary>
        private void StartCoreService()
        {
            this.CoreStatusServer.CurrentTaskStatus = ECurrentTaskStatus.InitializingDataStore;
            // create to Product table
            if (!InitializeDatabase())
            {
                return;
            }

            // The persisted provider is kept in a field so StopCoreService can dispose it. The
            // computed provider reads the static ComputedStorage, whose event handlers are cleared
            // first so handlers from a previous start are removed before new ones are attached.
            PersistedStatusProvider persistedStore = m_PersistedStatusProvider = new PersistedStatusProvider();

            DataStoreAccessServerComplete.ComputedStorage.ClearEventHandlers();
            IPartialWorkstationStatusProvider computedStore = new ComputedStatusProvider(DataStoreAccessServerComplete.ComputedStorage);

            m_WorkstationStatusProvider = new WorkstationStatusProvider(persistedStore, computedStore);
            m_WorkstationStatusProvider.ComputedStoreChangedEvent.SetDelay(
                TimeSpan.FromMilliseconds(ConsoleConfig.MinimumTimeBetweenDatabaseNotificationsMS));

            // Copies the ids gathered by CreateProductStatusTablesInDb in this same start.
            foreach (StatusItemId s in DataStoreAccessServerComplete.ComputedItems)
            {
                m_WorkstationStatusProvider.ComputedItems.Add(s);
            }


            this.CoreStatusServer.CurrentTaskStatus = ECurrentTaskStatus.InitializingTcpServices;
            this.TcpServices.StartServices();
            if (!this.TcpServices.Started)
            {
                this.CoreStatusServer.CurrentTaskStatus = ECurrentTaskStatus.InitializingTcpServicesFailed;
            }

            m_tracer.TraceLogInfo("Started Obvilix Core Service.", true);

            // Roles are created before admins are copied into them; failures of the copy are
            // traced, while a role-creation failure propagates out of the start.
            CheckPrivilegeGroupsInDB();
            try
            {
                AddAdminsForAllProducts();
            }
            catch (Exception ex)
            {
                m_tracer.Error("Error while adding admins for products", ex);
            }
            // Event Filters
            EventFilterManagerServer = new EventFilterManager(ServerConfig.Instance.DataStore.ConnectionString);

            // Event Notifications
            EventNotificationManagerServer = new EventFilterSubscriptionManager(ServerConfig.Instance.DataStore.ConnectionString);

            // StopCoreService stops and disposes the managers created in this start; the next
            // start replaces them with new ones.
            this.CoreStatusServer.CurrentTaskStatus = ECurrentTaskStatus.InitializingEventNotificationManager;
            this.EventNotificationManagerServer.Start();
            this.CoreStatusServer.CurrentTaskStatus = ECurrentTaskStatus.InitializingGroupsManager;
            this.GroupsManagerServer.StartContentManager();
            this.CoreStatusServer.CurrentTaskStatus = ECurrentTaskStatus.InitializingLoadins;
            LoadinManager.InitializeLoadins(this);

            // Runs after InitializeLoadins, with the loadin list as it stands once the loadins are
            // initialized.
            TaskProcessorServer.ProductActionBehaviours.SynchronizeActionsAddedDuringLoadinsInitialization(LoadinManager.Loadins);

            this.CoreStatusServer.CurrentTaskStatus = ECurrentTaskStatus.InitializingAlertsManager;
            AlertsManagerServer.Initialize();
            this.CoreStatusServer.CurrentTaskStatus = ECurrentTaskStatus.RestoringRecurringTasks;
            // Tasks resume only after loadins and alerts are initialized, just before the core is
            // marked online.
            TaskProcessorServer.StartProcessingTasks();

            this.CoreStatusServer.Online = true;
            this.CoreStatusServer.CurrentTaskStatus = ECurrentTaskStatus.Started;
            m_maintenanceThread.Start();
        }

        /// <summary>
        /// Mirrors StartCoreService in roughly reverse order but leaves the components, the
        /// named-pipe services and the status endpoint in place. The persisted provider is disposed
        /// and its field cleared; the filter and notification managers are disposed but keep their
        /// references until the next start replaces them.
        /// </summary>
        private void StopCoreService()
        {
            // It must go down before TCP services, otherwise TcpServices.Shutdown won't stop any outstanding long-poll events.
            m_tracer.Trace("StopCoreService: CoreStatusServer.Online = false");
            this.CoreStatusServer.Online = false;

            this.TcpServices.StopServices();

            // Loadins are shut down here; OnServiceConfigurationChange recreates them before the
            // next start.
            LoadinManager.Shutdown(ConsoleConstants.MaxLoadinShutdownDelay);
            this.AlertsManagerServer.Shutdown();
            this.GroupsManagerServer.StopContentManager();

            this.TaskProcessorServer.StopProcessingTasks();
            if (EventFilterManagerServer != null)
            {
                EventFilterManagerServer.Dispose();
            }
            if (EventNotificationManagerServer != null)
            {
                EventNotificationManagerServer.Stop();
                EventNotificationManagerServer.Dispose();
            }
            if (m_PersistedStatusProvider != null)
            {
                m_PersistedStatusProvider.Dispose();
                m_PersistedStatusProvider = null;
            }
            m_maintenanceThread.Stop();
        }

        #endregion

        /// <summary>
        /// Service-list callback given to both WCF hosts, naming each hosted endpoint by its .svc
        /// name. Entries that pass an instance serve the component stored in that property when
        /// this runs; the others pass only a type.
        /// </summary>
        private IEnumerable<ServiceHost> PopulateWcfServicesList(WcfObjectFactory factory)
        {
            return new List<ServiceHost>
            {
                factory.MakeServiceHost<DatabaseManagerServer>("DatabaseManager.svc"),
                factory.MakeServiceHost<MembershipManager>("MembershipManager.svc"),
                factory.MakeServiceHost<RoleManager>("RoleManager.svc"),
                factory.MakeServiceHost<LdapGroupsServer>("LdapGroupsManager.svc", LdapGroupsManager),

                factory.MakeServiceHost<NetNeighbourhoodManager>("NetNeighbourhoodManager.svc"),
                factory.MakeServiceHost<DataStoreAccessServerComplete>("DataStoreAccess.svc"),
                factory.MakeServiceHost<TaskProcessorServer>("TaskProcessor.svc", TaskProcessorServer),
                factory.MakeServiceHost<SchedulerService>("Scheduler.svc", SchedulerService),
                factory.MakeServiceHost<WorkstationGroupsManagerServer>("GroupsManager.svc", GroupsManagerServer),
                factory.MakeServiceHost<CoreConfigServer>("CoreConfig.svc", CoreConfiguration),
                factory.MakeServiceHost<AlertsManagerServer>("AlertsManager.svc", AlertsManagerServer),
                factory.MakeServiceHost<LoadinManagerServer>("LoadinManager.svc", LoadinManager),
                factory.MakeServiceHost<FileManagerServer>("FileManager.svc", FileManagerServer),
                factory.MakeServiceHost<LongPollEventServer>("EventService.svc", EventService)
            };
        }


        private bool CreateServerAutoInstallDirIfMissing()
        {            
            return CreateDirIfMissing(ServerConfig.Instance.AutoInstall.AutoInstallDirectoryPath);
        }

        private bool CreateServerAutoInstallErrorDirIfMissing()
        {
            return CreateDirIfMissing(
                ServerConfig.Instance.AutoInstall.AutoInstallErrorDirectoryPath);

        }

        /// <summary>
        /// Returns true when the directory exists or was created and then reports Exists. Any
        /// exception, such as an invalid or inaccessible path, is traced and gives false; the
        /// callers in LaunchUpdateManager do not check the result.
        /// </summary>
        private bool CreateDirIfMissing(string dirToCreate)
        {
            bool returnVal = false;
            try
            {
                if (Directory.Exists(dirToCreate))
                {
                    m_tracer.Trace("Directory exists: " + dirToCreate);

                    returnVal= true ;

                }
                else
                {
                    m_tracer.Trace("Creating directory: " + dirToCreate);

                    var directoryInfo = Directory.CreateDirectory(dirToCreate);
                    if (directoryInfo.Exists)
                    {

                        returnVal= true;
                    }
                    else
                    {
                        m_tracer.Error("No exception occurred while creating directory, however the directory does not exist: " + dirToCreate);
                    }
                }
            }
            catch (Exception exception)
            {
                m_tracer.Error("Exception while creating directory: " + dirToCreate, exception);
            }
            return returnVal;
        }

        /// <summary>
        /// Makes sure both auto-install folders exist, then reuses an already running UpdateManager
        /// process instead of starting another. Otherwise it starts UpdateManager.exe in the
        /// execution directory, passing the two folder paths each wrapped in quotes, so paths X and
        /// Y become the arguments "X" "Y". WaitForExit then blocks on the returned process.
        /// </summary>
        private Process LaunchUpdateManager()
        {
            // we will write to these folders so make sure they exist            
            CreateServerAutoInstallDirIfMissing();
            CreateServerAutoInstallErrorDirIfMissing();

            //check if UpdateManager.exe is already running            
            var processes = Process.GetProcessesByName("UpdateManager");
            if (processes.Any())
            {
                m_tracer.Trace("UpdateManager.exe is already running, will not run a second instance");
                // Only traces when two or more UpdateManager processes are found; the first one in
                // the list is returned either way.
                m_tracer.Assert(processes.Count() < 2, "There should be at most one UpdateManager process running at one time.");
                return processes[0];
            }

            //setup process start info            
            var processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = "UpdateManager.exe";
            processStartInfo.Arguments =
                string.Format(@"""{0}"" ""{1}""", 
                ServerConfig.Instance.AutoInstall.AutoInstallDirectoryPath,
                ServerConfig.Instance.AutoInstall.AutoInstallErrorDirectoryPath);
            processStartInfo.WorkingDirectory = ServerConstants.GetExecutionDir();
            processStartInfo.CreateNoWindow = true;

            //start the process
            var process = new Process();
            process.StartInfo = processStartInfo;
            process.Start();
            return process;
        }

        /// <summary>
        /// Blocks without limit until the process exits. The name and exit code are read inside try
        /// blocks because they can throw, for example after the process has exited or when it was
        /// not started by this Process object; placeholders are traced then.
        /// </summary>
        private void WaitForExit(Process process)
        {
            if (process == null)
            {
                m_tracer.Trace("WaitForExit: process was null, do nothing");
                return;
            }

            string processName = string.Empty;
            try
            {
                processName = process.ProcessName;
            }
            catch (Exception)
            {
                processName = @"{name not available}";
            }

            m_tracer.Trace("Will wait for process \"" + processName + "\" to exit");
            // Each 5000 ms timeout only loops again, so this returns only once the process has
            // exited.
            while (!process.WaitForExit(5000))
            {
            }
            string processExitCode = string.Empty;
            try
            {
                processExitCode = process.ExitCode.ToString();
            }
            catch (Exception)
            {
                processExitCode = @"{exit code not available}";
            }
            
            m_tracer.Trace("Process \"" + processName + "\" has exited with exit code: " + processExitCode);
        }

        #endregion
    }

}
