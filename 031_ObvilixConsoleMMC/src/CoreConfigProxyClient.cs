/*
 * Client-side proxy for the core configuration service: it caches each product's server
 * configuration, exposes core settings as properties, and wraps remote calls for IIS and web
 * console setup, installers, certificates and locks. Reads go through RetrieveServerSettings,
 * which fetches from the server only on a cache miss. Property setters read the whole core
 * configuration, change one section and hand it to SaveSettings, which takes a lock, writes and
 * unlocks in Finally. A published "CoreConfig/Config" event evicts the cached entry, refetches it
 * and pushes it to the matching loadin through SynchronizedInvoke, while a "CoreConfig/WebConsole"
 * event stops the keep-alive timer and raises the install-result event. A timer logs in repeatedly
 * at 90% of the server receive timeout, and disposal logs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Common.Tasks;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Console.MMC
{

    public class CoreConfigProxyClient : WcfDuplexClient<ICoreConfigContract>, IRemoteLock
    {
  
        #region Properties

        /// <summary>
        /// Set to true once an IIS, web console or wakeup service request has been sent to the
        /// server.
        /// </summary>
        private bool WaitingForWebWolResult { get; set; }

        /// <summary>
        /// Started by ConfigureIIS, InitializeWebWolConsole and InitializeWakeupService. ClearTimer
        /// disposes it when the result event arrives, when no result handler is subscribed, when a
        /// keep-alive call fails, or on disposal.
        /// </summary>
        private Timer KeepAliveForWebWolResult { get; set; }

        private Int32 TaskHistoryExpiryDays { get; set; }

        /// <summary>
        /// Periodic login refresh. Disposing sets it to null, so a second Disposing call skips the
        /// logout.
        /// </summary>
        private Timer RefreshLoginTimer { get; set; }

        /// <summary>
        /// Tracks lock ids obtained through Lock. Unlock removes them with RemoveMonitor.
        /// </summary>
        private RemoteLockClient LockClient { get; set; }

        /// <summary>
        /// Local cache storing server configuration settings (keyed by product id)
        /// </summary>
        private Dictionary<ProductId, ServerLoadinConfiguration> ServerConfigurationCache { get; set; }

        protected CoreServiceClient CoreClient { get; set; }

        /// <summary>
        /// Certificate used by the server
        /// </summary>
        public CertificateConfiguration Certificate
        {
            get
            {
                // Every getter goes through Core, so only the first read of the core settings
                // costs a remote call. Later reads are served from the cache.
                return Core.Certificate;
            }

            set
            {
                // Core is read once, so the mutation lands on the same object that is then saved
                // as the whole CoreConfiguration, even when nothing is cached.
                CoreConfiguration core = Core;
                core.Certificate = value;
                // When Core came from the cache, the mutation above has already changed the cached
                // object in place. SaveSettings itself never touches the cache.
                SaveSettings(core);
            }
        }

        /// <summary>
        /// Core database configuration
        /// </summary>
        public SqlConfiguration DataStoreConfig
        {
            get
            {
                return Core.DataStore;
            }

            set
            {
                CoreConfiguration core = Core;
                core.DataStore = value;
                SaveSettings(core);
            }
        }

        /// <summary>
        /// IIS and IIS express bindings details
        /// </summary>
        public WebConsoleConfiguration WebConsole
        {
            get
            {
                return Core.WebConsole;
            }

            set
            {
                CoreConfiguration core = Core;
                core.WebConsole = value;
                SaveSettings(core);
            }
        }

        /// <summary>
        /// Alert configuration settings
        /// </summary>
        public AlertsConfiguration Alerts
        {
            get
            {
                return Core.Alerts;
            }

            set
            {
                CoreConfiguration core = Core;
                core.Alerts = value;
                SaveSettings(core);
            }

        }

        /// <summary>
        /// SMTP Server configuration for notifications
        /// </summary>
        public SmtpServerConfiguration SmtpServer
        {
            get
            {
                return Core.SmtpServer;
            }
            set
            {

                CoreConfiguration core = Core;
                core.SmtpServer = value;
                SaveSettings(core);
            }
        }

        /// <summary>
        /// ETL configuration settings
        /// </summary>
        public CoreEtlConfiguration CoreEtl
        {
            get
            {
                return Core.CoreEtl;
            }

            set
            {
                CoreConfiguration core = Core;
                core.CoreEtl = value;
                SaveSettings(core);
            }
        }

        /// <summary>
        /// Core server settings
        /// </summary>
        public CoreConfiguration Core
        {
            get
            {
                // A null result from the server yields a fresh CoreConfiguration that is not
                // cached, so the next read asks the server again. The cast throws if the cached
                // entry for the core product is not a CoreConfiguration.
                return (CoreConfiguration)RetrieveServerSettings(ObvilixCoreConstants.CoreLoadinProductId) ?? new CoreConfiguration();
            }

            set
            {
                // Writes to the server without replacing the cache entry. The cache is refreshed
                // only when HandleConfigurationChangeEvent evicts it.
                SaveSettings(value);
            }
        }

        #region Core Alert Configuration

        /// <summary>
        /// Alert configuration settings for Core Alerts
        /// </summary>
        public CoreAlertsConfiguration CoreAlertsConfig
        {
            get
            {
                return Core.CoreAlertsConfig;
            }

            set
            {
                CoreConfiguration core = Core;
                core.CoreAlertsConfig = value;
                SaveSettings(core);
            }
        }

        #endregion

        #endregion //Properties

        #region Events

        public event LoadinConfigurationChangedHandler OnLoadinConfigurationChanged;

        public event WebWolInitializationResultHandler OnWebWolInitializationResult;

        /// <summary>
        /// Runs through SynchronizedInvoke from HandleConfigurationChangeEvent. Subscribers are
        /// notified even if the assignment failed, because AssignConfiguration swallows the
        /// exception.
        /// </summary>
        protected virtual void UpdateConfiguration(ProductId product, Obvilix.Console.SDK.Loadin loadin, ServerLoadinConfiguration configuration)
        {

            AssignConfiguration(loadin, configuration);

            // Notify subscribers that the product changed
            if (OnLoadinConfigurationChanged != null)
                OnLoadinConfigurationChanged(product);

        }

        /// <summary>
        /// Logs and swallows any exception thrown while the loadin accepts the configuration. This
        /// keeps the InitializeLoadins loop and the change notification going when one loadin
        /// fails.
        /// </summary>
        private void AssignConfiguration(Obvilix.Console.SDK.Loadin loadin, ServerLoadinConfiguration configuration)
        {

            try
            {
                loadin.ServerConfiguration = configuration;
            }
            catch (Exception error)
            {
                Tracer.Error(String.Format("Failed to assign configuration for loadin {0}", loadin.ProductInfo.DisplayName), error);
            }

        }


        /// <summary>
        /// Handle a signal to refresh any configuration
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        private void HandleConfigurationChangeEvent(object sender, PublishedEventArgs args)
        {
            Tracer.Trace(String.Format("Handling configuration changed event for product {0}", args.Details.Get<Guid>("product")));
            ProductId product = new ProductId(args.Details.Get<Guid>("product"));
            // The entry is evicted before the fetch so RetrieveServerSettings goes to the server
            // instead of returning the stale copy. If the server returns null, the product stays
            // uncached and the loadin keeps its old configuration.
            ServerConfigurationCache.Remove(product);

            ServerLoadinConfiguration newConfig = RetrieveServerSettings(product);

            Loadin loadin = CoreClient.LoadinManager.FindLoadin(product);

            // Got a valid configuration and loadin
            if (newConfig != null && loadin != null)
            {
                // Update on the main thread
                SynchronizedInvoke(() => UpdateConfiguration(product, loadin, newConfig));
            }
            
        }

        /// <summary>
        /// Handle the result of a web console installation
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        private void HandleWebConsoleResultEvent(object sender, PublishedEventArgs args)
        {
            Tracer.Trace("Handling web console install result event");
            int exeProcessError = args.Details.Get<Int32>("ExeProcessError");
            Obvilix.Common.Services.EPackageManagerErrorCodes managerError = args.Details.Get<EPackageManagerErrorCodes>("ManagerError");
            Obvilix.Common.Services.EModuleType module = args.Details.Get<EModuleType>("Module");

            WebConsoleInstallResult result = new WebConsoleInstallResult(module, exeProcessError, managerError);

            // The result has arrived, so the one-minute keep-alive is no longer needed.
            ClearTimer();

            // Copying the handler to a local keeps it from being nulled between the check and the
            // deferred invoke if the last subscriber leaves.
            WebWolInitializationResultHandler callback = OnWebWolInitializationResult;
            if (callback != null)
                SynchronizedInvoke(() => callback(result));
        }

        #endregion // Events

        #region Constructor/Destructor

        protected internal CoreConfigProxyClient(CoreServiceClient coreClient)
            : base(coreClient, "CoreConfig.svc")
        {
            this.CoreClient = coreClient;
            ServerConfigurationCache = new Dictionary<ProductId, ServerLoadinConfiguration>();

            LockClient = new RemoteLockClient(ConsoleConstants.LockKeepAliveInterval, this);

            WaitingForWebWolResult = false;
            KeepAliveForWebWolResult = null;

            // Example: a 60-second receive timeout gives a 54-second period, so each login lands
            // before the server would time the session out. The zero due time makes the first
            // login run at once on a timer thread.
            TimeSpan timer = TimeSpan.FromMilliseconds(CoreClient.ServerReceiveTimeout.TotalMilliseconds * 0.9);
            RefreshLoginTimer = new Timer(RefreshUserTimer, null, TimeSpan.Zero, timer);

            // Subscribe to events we're interested in
            coreClient.ServiceEvents.Subscribe("CoreConfig/Config", HandleConfigurationChangeEvent);
            // Subscriptions come last, so a handler that runs right away finds the cache and
            // timers already set up.
            coreClient.ServiceEvents.Subscribe("CoreConfig/WebConsole", HandleWebConsoleResultEvent);

        }
        #endregion // Constructor/Destructor


        /// <summary>
        /// Fetches and caches each loadin's configuration. When the server has none, it only stamps
        /// the product id onto the loadin's existing ServerConfiguration, which must therefore
        /// already exist.
        /// </summary>
        public void InitializeLoadins()
        {
            foreach (Loadin loadin in CoreClient.LoadinManager.Loadins)
            {
                ServerLoadinConfiguration data = LoadServerConfiguration(loadin.ProductInfo.ProductId);
                if (data != null)
                    AssignConfiguration(loadin, data);
                else
                    loadin.ServerConfiguration.Product = loadin.ProductInfo.ProductId;
            }

        }

        public List<string> GetIISPackagesRequiredForWebConsole()
        {
            // On error an empty list comes back, the same as when no packages are required.
            return RemoteCall(service => service.GetIISPackagesRequiredForWebConsole())
                    .OnError(() => new List<string>())
                    .Execute();
        }

        public void ConfigureIIS()
        {
            RemoteCall(service => {
                service.ConfigureIIS();
                WaitingForWebWolResult = true;
                // The timer is created only after the service call returns, so a request that
                // throws starts no keep-alive. Change sets both the first tick and the period to
                // one minute.
                KeepAliveForWebWolResult = new Timer(OnKeepAliveTimer);
                KeepAliveForWebWolResult.Change(new TimeSpan(0, 1, 0), new TimeSpan(0, 1, 0));
            }).Execute();
        }

        public void InitializeWebWolConsole(WebConsoleConfiguration configuration)
        {
            RemoteCall(service => {
                service.InitializeWolWebConsole(configuration);
                WaitingForWebWolResult = true;
                KeepAliveForWebWolResult = new Timer(OnKeepAliveTimer);
                KeepAliveForWebWolResult.Change(new TimeSpan(0, 1, 0), new TimeSpan(0, 1, 0));
            }).Execute();
        }

        public void InitializeWakeupService(WebConsoleConfiguration configuration)
        {
            RemoteCall(service => {
                service.InitializeWakeupService(configuration);
                WaitingForWebWolResult = true;
                KeepAliveForWebWolResult = new Timer(OnKeepAliveTimer);
                KeepAliveForWebWolResult.Change(new TimeSpan(0, 1, 0), new TimeSpan(0, 1, 0));
            }).Execute();
        }

        public bool IsPortAvailable(int portNumber)
        {
            return RemoteCall(service => service.IsPortAvailable(portNumber))
                .OnError(() => false)
                .Execute();
        }

        public bool IsIISInstalled()
        {
            return RemoteCall(service => service.IsIISInstalled())
                .OnError(() => false)
                .Execute();
        }

        public FileId CreateWorkstationInstaller(AgentConfig config)
        {
            return RemoteCall(service => {
                // The transform is built from the current core settings, cached or freshly
                // fetched, inside the remote call.
                WindowsInstallerTransformation transform = WindowsInstallerTransformation.Create(config, Core);
                return service.CreateWorkstationInstaller(transform);
            }).Execute();
        }

        public Stream DownloadWorkstationInstaller(FileId installerFile)
        {
            // Goes through the shared file manager rather than this service's contract.
            return CoreClient.FileManager.DownloadFile(installerFile);
        }

        public bool RemoveWorkstationInstaller(FileId installerFile)
        {
            return CoreClient.FileManager.RemoveFile(installerFile);
        }

        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            // Checking the type instead of casting lets a wrong type be logged and return false.
            if (configuration is ServerLoadinConfiguration)
            {
                return
                    RemoteCall(service => service.SetConfiguration(key, (ServerLoadinConfiguration)configuration))
                        .OnError(() => false)
                        .Execute();
            }
            else
            {
                Tracer.Error(String.Format("SaveConfiguration: invalid configuration type {0}, expecting {1}", configuration.GetType().Name, typeof(ServerLoadinConfiguration).Name));
                return false;
            }

        }

        #region IRemoteLock Implementation

        public LockId Lock(ProductId product)
        {
            return RemoteCall(service =>
                {
                    LockId id = service.Lock(product);
                    // The id is handed to LockClient only after the server has granted it.
                    LockClient.MonitorKey(id);
                    return id;
                }
            ).Execute();
        }

        public bool IsLocked(ProductId product)
        {
            return RemoteCall(service => service.IsLocked(product))
                    .OnError(() => false)
                    .Execute();
        }

        public bool Unlock(LockId key, ProductId product)
        {
            return RemoteCall(service =>
            {
                // The monitor is removed before the server is asked to unlock, so the client stops
                // tracking the key even if that call fails.
                LockClient.RemoveMonitor(key);
                return service.Unlock(key, product);
            }
               ).OnError(() => false)
                .Execute();
        }

        public bool RefreshLock(LockId key)
        {
            // The server's answer is discarded, and true is returned whenever Execute completes.
            RemoteCall(service => service.RefreshLock(key)).Execute();
            return true;
        }

        #endregion // IRemoteLock Implementation


        #region Server Configuration

        /// <summary>
        /// Backup server configuration when the setup configuration is completed successfully
        /// </summary>
        public bool BackupServerConfig()
        {
            return RemoteCall(service =>
            {
                bool backupStatus = service.BackupServerConfig();
                return backupStatus;
            })
            .OnError(() => false)
            .Execute();
        }

        #endregion

        #region IMMCConfigurationInstallation

        public ServerLoadinConfiguration LoadServerConfiguration(ProductId product)
        {
            return RetrieveServerSettings(product);
        }

        #endregion

        #region IMMCConfigurationServer

        public FileId CreateServerCertificate(string password)
        {
            return RemoteCall(service => service.CreateServerCertificate(password))
                   .Execute();
        }

        public Stream DownloadServerCertificate(FileId exportCertificateFile)
        {
            return CoreClient.FileManager.DownloadFile(exportCertificateFile);
        }

        public bool RemoveServerCertificate(FileId exportCertificateFile)
        {
            return RemoteCall(service => service.RemoveServerCertificate(exportCertificateFile))
                   .OnError(() => false)
                   .Execute();
        }

        #endregion

        #region IMMCConfigurationWebWol

        public int GetNumberOfConnectedConsoles()
        {
            // Counts the users the server reports as logged in, or 0 on error.
            return RemoteCall(service => service.GetLoggedInUsers().Count())
                .OnError(() => 0)
                .Execute();
        }
        #endregion

        #region Timer management

        /// <summary>
        /// Unlike Disposing, this makes no remote Logout call and leaves RefreshLoginTimer running.
        /// </summary>
        protected override void GCDisposing()
        {
            ClearTimer();
            base.GCDisposing();
        }

        protected override void Disposing()
        {
            
            ClearTimer();
            
            // Logout is sent before the login timer is disposed.
            if (RefreshLoginTimer != null)
            {
                RemoteCall(service =>
                {
                    service.Logout();
                }).Execute();

                RefreshLoginTimer.Dispose();
                RefreshLoginTimer = null;
            }
            
            base.Disposing();

        }

        protected void ClearTimer()
        {
            
            if(KeepAliveForWebWolResult != null)
            {
                KeepAliveForWebWolResult.Dispose();
                KeepAliveForWebWolResult = null;
            }
        }


        protected void OnKeepAliveTimer(object timer)
        {
            // With no subscriber to receive the result, the keep-alive stops itself.
            if (OnWebWolInitializationResult == null)
            {
                ClearTimer();
                return;
            }

            // A failing KeepAlive stops the timer. Returning false supplies the bool that OnError
            // needs.
            RemoteCall(service => service.KeepAlive()).OnError(() => { ClearTimer(); return false; }).Execute();
        }
        #endregion

        /// <summary>
        /// Cache-first lookup, where null results are never stored so the next call retries.
        /// Example: the first Core read for CoreLoadinProductId fetches and stores the
        /// configuration, and a second read returns the same object with no remote call.
        /// </summary>
        protected ServerLoadinConfiguration RetrieveServerSettings(ProductId product)
        {

            ServerLoadinConfiguration cachedSettings;
            if (ServerConfigurationCache.TryGetValue(product, out cachedSettings) == false)
            {
                cachedSettings = RetrieveFromServer(product);
                if (cachedSettings != null)
                {
                    ServerConfigurationCache[product] = cachedSettings;
                }

            }
            return cachedSettings;
        }

        protected virtual ServerLoadinConfiguration RetrieveFromServer(ProductId product)
        {

            return RemoteCall(service =>
            {
                ServerLoadinConfiguration settings = service.GetConfiguration(product);
                if (settings != null)
                {
                    // Stamps the product id because SaveSettings uses data.Product to lock and
                    // unlock.
                    settings.Product = product;
                }

                return settings;
            }).Execute();

        }

        protected bool SaveSettings(ServerLoadinConfiguration data)
        {
            // The key is declared outside the lambda so Finally can reach it. Finally runs Unlock
            // even when Lock or SetConfiguration fails, and if Lock itself fails, key is still
            // null when Unlock runs.
            LockId key = null;

            return RemoteCall(service => 
                { 
                    // This lock is taken straight from the service rather than through Lock, so
                    // LockClient never monitors it. Unlock still calls RemoveMonitor on it.
                    key = service.Lock(data.Product);
                    return service.SetConfiguration(key, data);
                })
                .OnError(() => false)
                .Finally(() => Unlock(key, data.Product))
                .Execute();
        }


        #region RefreshLoginTimer

        private void RefreshUserTimer(object state)
        {

            try
            {
                // Exceptions are logged here because an unhandled exception on a timer thread
                // would terminate the process.
                RemoteCall(service => service.Login()).Execute();
            }
            catch (Exception error)
            {
                Tracer.Error("Unhandled exception during user refresh timer", error);
            }

        }

        #endregion //RefreshLoginTimer
    }


}
