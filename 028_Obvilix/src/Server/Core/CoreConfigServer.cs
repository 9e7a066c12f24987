/*
 * Exposes one shared service object that reads and writes server configuration, tracks connected
 * console users, and publishes change events to subscribers through OnEvent. Core settings are
 * built fresh from ServerConfig.Instance by RetrieveCoreLoadinConfiguration and written back field
 * by field by CommitCoreLoadinData. Every other loadin's settings go through the Configurations
 * repository and the LoadinManager, both set only by Initialize, so Initialize must run before
 * non-core products can be read or saved. Remote editors take a key from Lock and must hold it
 * when calling SetConfiguration(LockId, ...). Login, Logout, the timer-driven RefreshUsers and
 * Shutdown share UserLoginTime under m_UsersLock, while web console setup runs on pool threads and
 * reports back through OnEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Obvilix.Common.CertificateManager;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Exceptions;
using Obvilix.Console.SDK;
using Obvilix.Core.FileManager;
using Obvilix.Core.Server.AlertsManager;
using Obvilix.Server.Common;
using Obvilix.Server.WebConsole;
using Obvilix.WakeupApiManager;

namespace Obvilix.Server.Core {
	/// <summary>
	/// A single instance serves every client, and calls may run at the same time with no
	/// synchronization context, so any member state touched by several calls needs its own locking,
	/// as the user table has.
	/// </summary>
	[ServiceBehavior (InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class CoreConfigServer : ICoreConfigContract, ILockableContract<ProductId>, IRemoteLock, IEventPublisher {
        #region Variables

        /// <summary>
        /// Guards UserLoginTime and the ConnectedUsers list rebuilt from it. Login, Logout,
        /// RefreshUsers and Shutdown all take this lock before touching either one.
        /// </summary>
        private object m_UsersLock;

        #endregion

        #region properties

        private static Tracing Tracer { get; set; }

	    /// <summary>
	    /// Maps a caller's identity name to the time of its most recent Login. Each repeated Login
	    /// moves the stamp forward, and RefreshUsers drops entries older than the receive timeout.
	    /// </summary>
	    private Dictionary<string, DateTime> UserLoginTime { get; set; }

	    /// <summary>
	    /// Drives RefreshUsers from a pool thread. Shutdown disposes it and sets it to null, so a
	    /// second Shutdown skips the user cleanup.
	    /// </summary>
	    private Timer UserMonitorTimer { get; set; }

	    private FileManagerServer FileManager { get; set; }

	    /// <summary>
	    /// Stays null until Initialize runs. GetConfiguration and the private SetConfiguration
	    /// dereference it for every non-core product.
	    /// </summary>
	    private LoadinManagerBase LoadinManager { get; set; }

	    /// <summary>
	    /// Stores configurations for loadins other than the core one. Initialize creates it and
	    /// Shutdown commits and disposes it, and its change event is routed back into
	    /// SetConfiguration.
	    /// </summary>
	    private LoadinConfigurationRepository<ServerLoadinConfiguration> Configurations { get; set; }

        /// <summary>
        /// Per-product edit locks handed to remote callers, built with the groups manager's
        /// LockKeepAlivePeriod. Lock, IsLocked, RefreshLock and Unlock pass straight through to it,
        /// and SetConfiguration(LockId, ...) checks it before saving.
        /// </summary>
        private RemoteLockManager<ProductId> ConfigurationLocks { get; set; }

		static CoreConfigServer () {
			Tracer = new Tracing ("CoreServer", "CoreConfigServer");
		}

		#endregion

		#region Constructor
		internal CoreConfigServer (FileManagerServer fileManager, LoadinManagerBase loadinManager) {
            FileManager = fileManager;
            m_UsersLock = new object();
            UserLoginTime = new Dictionary<string, DateTime>();
            // Due time zero runs RefreshUsers at once, then once every ReceiveTimeout. With a 10
            // minute timeout and ticks at 12:00, 12:10 and 12:20, a user whose last Login was at
            // 12:00:01 survives the 12:10 check (cutoff 12:00) and is removed at 12:20, so idle
            // users leave between one and two periods after their last Login.
            UserMonitorTimer = new Timer(RefreshUsers, null, TimeSpan.Zero, ServerConfig.Instance.ServiceConfig.ReceiveTimeout);
            ConfigurationLocks = new RemoteLockManager<ProductId>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
		}
        #endregion

		//Do all the cleanup when the service closes
		public void Shutdown() {
		    // The null check lets Shutdown run even if Initialize never did. The handler is
		    // detached first, so no repository notification reaches SetConfiguration while pending
		    // data is committed and the repository disposed.
		    if (Configurations != null) {
		        Configurations.OnConfigurationChanged -= OnLoadinConfigurationChanged;

                Configurations.Commit();
                Configurations.Dispose();
            }

		    if (UserMonitorTimer != null) {
                // The table is cleared under the lock because a RefreshUsers tick may still be
                // running on the timer thread.
                lock(m_UsersLock)
		            UserLoginTime.Clear();

                UserMonitorTimer.Dispose();
                UserMonitorTimer = null;
            }

		    // Drops the core property subscription that Initialize added, so
		    // OnCoreConfigurationChanged stops publishing events.
		    ServerConfig.Unsubscribe(EWatchableServerProperties.CoreConfigurationProperty, OnCoreConfigurationChanged);
		}

		/// <summary>
		/// Builds a new CoreConfiguration on each call by copying values out of
		/// ServerConfig.Instance, mostly into new nested objects filled field by field. Most values
		/// pass straight through, with a few unit changes and one live IIS check.
		/// CommitCoreLoadinData performs the reverse mapping, so a field added here usually needs a
		/// matching line there.
		/// </summary>
		public static CoreConfiguration RetrieveCoreLoadinConfiguration() {

			CoreConfiguration result = new CoreConfiguration ();
			result.Product = ObvilixCoreConstants.CoreLoadinProductId;
			// Only local IPv4 addresses are reported; see DiscoverIPAddresses.
			result.IpAddresses = DiscoverIPAddresses ();
			result.HostName = ServerConfig.Instance.HostName;
			result.OSVersion = new VersionNumber (Environment.OSVersion.Version);

			SqlConfig sqlConfig = ServerConfig.Instance.DataStore;
			SqlConfiguration datastore = new SqlConfiguration ();
			datastore.HostName = sqlConfig.HostName;
			datastore.InstanceName = sqlConfig.InstanceName;
			datastore.UserId = sqlConfig.UserId;
			datastore.Password = sqlConfig.Password;
			datastore.UseSqlAuthentication = sqlConfig.UseSqlAuthentication;
			datastore.ServerName = sqlConfig.ServerName;
			datastore.Configured = sqlConfig.Configured;
			result.DataStore = datastore;

			result.WakeupActionWaitsForPing = ServerConfig.Instance.TaskProcessor.WakeupActionWaitsForPing;
			result.MaxSimultWakeupTaskThreads = ServerConfig.Instance.TaskProcessor.MaxSimultWakeupTaskThreads;
			// The stored value is whole seconds. For example, 90 becomes 00:01:30, and
			// CommitCoreLoadinData turns it back into 90 through TotalSeconds.
			result.MaxWaitTimeForWorkstationWakeup = new TimeSpan (0, 0, ServerConfig.Instance.TaskProcessor.MaxWaitTimeForWorkstationWakeupS);
			// Only the Days part of the expiry is exposed. A stored 30.12:00:00 reads as 30, and
			// committing it back writes exactly 30 days, dropping the half day.
			result.TaskHistoryExpiryDays = ServerConfig.Instance.TaskProcessor.TaskHistoryExpiry.Days;
            result.LogEventsHistoryExpiryDays = ServerConfig.Instance.LogEventsExpiry.Days;
			result.AddressingMode = ServerConfig.Instance.AddressMode;
			result.EventReceiverPort = ServerConfig.Instance.SoapComm.EventReceiverPort;
			result.WorkstationPort = ServerConfig.Instance.SoapComm.WorkstationPort;
		    result.ServerVersion = ServerConfig.Instance.Version;
            result.ServerProductName = ServerConfig.Instance.ProductName;

            result.Certificate = new CertificateConfiguration {
			    Name = ServerConfig.Instance.DefaultCertificate.CertificateName,
			    Thumbprint = ServerConfig.Instance.DefaultCertificate.CertificateThumbprint
			};

		    WebConsoleConfig webConfiguration = ServerConfig.Instance.WebConsole;
            result.WebConsole = new WebConsoleConfiguration {
		        Enable = webConfiguration.WebWolConsole.Enabled,
                IncludeWorkstationsInURL = webConfiguration.WebWolConsole.IncludeWorkstationsInURL,
                MustLogin = webConfiguration.WebWolConsole.MustLogin,
                PageSize = webConfiguration.WebWolConsole.PageSize,
                PortNumber  = webConfiguration.WebWolConsole.PortNumber,
                ShowAllManagedWorkstations = webConfiguration.WebWolConsole.ShowAllManagedWorkstations,
                SiteName = webConfiguration.WebWolConsole.SiteName,
                URL = webConfiguration.WebWolConsole.URL,
                Mapped = webConfiguration.WebWolConsole.Mapped,
		    };
		    
            // Validate Web Console Site is really existing even if it is Created
		    if (webConfiguration.WebWolConsole.Mapped) {
                //i.e. registry has the flag enabled. Now make sure the site is really created and available. 
		        try {
		            // When the stored Mapped flag is on, the site's real existence decides
		            // Created. Any error raised during the check is traced and reported as not
		            // created rather than failing the whole read.
		            result.WebConsole.Created = WolSiteManager.IsWolWebSiteCreated(ServerConfig.Instance.WebConsole.SiteName);
		        }
                catch (Exception ex) {
                    Tracer.Trace("Got exception in CoreConfigServer.RetrieveCoreLoadinConfiguration()", ex);
		            result.WebConsole.Created = false;
		        }
		    } else {
                //i.e. registry has not the flag enabled. So trust the flag.
		        result.WebConsole.Created = webConfiguration.WebWolConsole.Created;
            }

            // The Wakeup API and ASP.NET flags are carried on the web console object, although
            // they come from other sections of the web console config.
            result.WebConsole.WakeupApiEnabled = webConfiguration.WakeupAPI.Enabled;
		    result.WebConsole.WakeupApiMapped = webConfiguration.WakeupAPI.Mapped;
            result.WebConsole.WakeupApiURL = webConfiguration.WakeupApiURL;
            result.WebConsole.AspNetEnabled = webConfiguration.IIS.AspNetEnabled;

		    result.DotNetAgentVersion = ServerConfig.Instance.WorkstationCommunication.DotNetAgentVersion;
			result.AllowedServerActions = ServerConfig.Instance.TaskProcessor.AllowedServerActions;

		    AlertsConfig alertConfig = ServerConfig.Instance.Alerts;
		    result.Alerts = new AlertsConfiguration {
		        AlertsRDBExpiryDays = alertConfig.AlertsRDBExpiryDays,
		        AlertsEnabled = alertConfig.AlertsEnabled,
		        AlertsODBExpiryDays = alertConfig.AlertsODBExpiryDays,
		        EnableAlertsUserInterface = alertConfig.EnableAlertsUserInterface,
		        EnableAlertEmailNotification = alertConfig.EnableAlertsEmailNotification,
		        AlertsEmailThrottleMS = alertConfig.AlertsEmailThrottleMS
		    };
            CoreEtlConfig sqlEtlConfig = ServerConfig.Instance.CoreEtl;
		    result.CoreEtl = new CoreEtlConfiguration {
                WorkstationEtlMinimumFrequencyMs = sqlEtlConfig.WorkstationEtlMinimumFrequencyMs
		    };

		    result.StatusColumnConfiguration = ServerConfig.Instance.WorkstationOnlineStatusConfig;

		    WorkstationNotificationsConfig workstationNotificationConfig = ServerConfig.Instance.WorkstationNotifications;
		    result.WorkstationNotifications = new WorkstationNotificationsConfiguration {
		        SaveCustomMessage = workstationNotificationConfig.SaveCustomMessage,
		        CustomMessage = workstationNotificationConfig.CustomMessage
		    };

		    UpdateWindowsConfig updateWindowsConfig = ServerConfig.Instance.UpdateWindows;
		    result.UpdateWindowsConfig = new UpdateWindowsConfiguration {
		        PreRebootRequired = updateWindowsConfig.PreRebootRequired,
		        PostRebootRequired = updateWindowsConfig.PostRebootRequired,
		        UseWsusServer = updateWindowsConfig.UseWsusServer,
		        WsusServerAddress = updateWindowsConfig.WsusServerAddress,
		        WsusTargetGroup = updateWindowsConfig.WsusTargetGroup,
		        MinParallelThreads = updateWindowsConfig.MinParallelThreads,
		        MaxParallelThreads = updateWindowsConfig.MaxParallelThreads,
		        TaskTimeOut = updateWindowsConfig.TaskTimeOut
		    };

            SmtpServerConfig smtpServerConfig = ServerConfig.Instance.SmtpServer;
		    result.SmtpServer = new SmtpServerConfiguration {
		        SmtpServerName = smtpServerConfig.SmtpServerName,
		        SmtpPort = smtpServerConfig.SmtpPort,
		        UseSSL = smtpServerConfig.UseSSL,
		        SmtpUser = smtpServerConfig.SmtpUser,
		        SmtpPassword = smtpServerConfig.SmtpPassword
		    };

            CoreAlertsConfig coreAlertsConfig = ServerConfig.Instance.CoreAlerts;
            result.CoreAlertsConfig = new CoreAlertsConfiguration {
                SqlExpressNearCapacityDetectFrequency = coreAlertsConfig.SqlExpressNearCapacityDetectFrequency,
                SqlExpressNearCapacityAlertScheduleTime = coreAlertsConfig.SqlExpressNearCapacityAlertScheduleTime,
                LowDiskSpaceAlertScheduleTime = coreAlertsConfig.LowDiskSpaceAlertScheduleTime,
                EmailFailureAlertSceduleTime = coreAlertsConfig.EmailFailureAlertSceduleTime,
                AllowedMaxDiskUsagePercent = coreAlertsConfig.AllowedMaxDiskUsagePercent,
                AlertLastFireTime = coreAlertsConfig.AlertLastFireTime,
                FailedEmailAlertLastFireTime = coreAlertsConfig.FailedEmailAlertLastFireTime,
                AllowedMaxCapacityOfExpressDatabaseInPercent = coreAlertsConfig.AllowedMaxCapacityOfExpressDatabaseInPercent,
                SqlExpressNearCapacityAlertLastFireTime = coreAlertsConfig.SqlExpressNearCapacityAlertLastFireTime
            };

            return result; 
		}
 
        #region ICoreConfigContract Members

        /// <summary>
        /// Returns null for a null product, for a product the loadin manager does not know, or when
        /// neither stored nor backup data exists. Otherwise it returns the core snapshot or the
        /// stored loadin configuration stamped with the requested product.
        /// </summary>
        public ServerLoadinConfiguration GetConfiguration(ProductId product) {
            if (product == null) {
                Tracer.Error("Product should not be null");
                return null;
            }

            ServerLoadinConfiguration result = null;
            // The core product never touches the repository. Its data is rebuilt from
            // ServerConfig, then checked against the agent version built into the server.
            if(ObvilixCoreConstants.CoreLoadinProductId.Equals(product)) {
                result = RetrieveCoreLoadinConfiguration();
                var coreConfig = result as CoreConfiguration;
                if(coreConfig != null) {
                    result = EnsureCoreLoadinConfigUpgraded(coreConfig);
                }
            } else {
                // Needs Initialize to have set LoadinManager, which stays null until then.
                LoadinInfo info = LoadinManager.FindLoadinInfo(product);
                if (info == null) {
                    Tracer.Error("Invalid product during get configuration: " + product);
                    return null;
                }

                ServerLoadinConfiguration loadinConfig = Configurations.Retrieve(product);

                if (loadinConfig != null) {
                    // The product id is written onto the stored object so callers always see the
                    // id they asked for.
                    loadinConfig.Product = product;
                    result = loadinConfig;
                } else {
					// A configuration restored from backup goes through SetConfiguration. That
					// commits it to the repository, assigns it to the loadin and publishes a
					// CoreConfig/Config event, all within this read.
					result = Configurations.RestoreConfigFromBackupFileIfPossible(product);
					if (result != null)
						SetConfiguration(product, result);

                    if (result == null) {
                        // There is no configuration, but we might be in upgrade...
                        // Clear any error files as we are sure this is not the case.
                        Configurations.RemoveProductConfigFile(product, true);
                    }
                }
            }

            if (result != null) {
                var casted = result as ServerLoadinConfiguration;
                if (casted == null) {
                    Tracer.Error (string.Format ("Wrong type for configuration object: expecting {0}, actually received {1}",
						typeof (ServerLoadinConfiguration).Name,
						result.GetType ().Name));

                    result = null;
                } else {
                    result = casted;
                }
            }

            return result;
        }

        /// <summary>
        /// If the server has been upgraded since the last time the core configuration
        /// file has been updated, then we need to update any of the properties to
        /// reflect our new configuration values.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private CoreConfiguration EnsureCoreLoadinConfigUpgraded(CoreConfiguration config) {
            // Returns the input unchanged when the versions match. Otherwise it saves the built-in
            // agent version and returns a freshly read snapshot.
            CoreConfiguration result = config;
            WorkstationCommunication workstationComms = new WorkstationCommunication();

            Tracer.Trace ("Checking to see if config's DotNetAgentVersion (" + config.DotNetAgentVersion + ") needs to be updated. ");
            Tracer.Trace( "Currently, ServerCommon.dll binary's WorkstationCommunication.DotNetAgentVersion = "  + workstationComms.DotNetAgentVersion);
            // Any difference triggers the rewrite, whether the stored version is older or newer
            // than the built-in one.
            if(config.DotNetAgentVersion != workstationComms.DotNetAgentVersion) {
                Tracer.Trace ("Configuration file's WorkstationCommunication.DotNetAgentVersion is lower than ServerCommon.dll's WorkstsationCommunication.DotNetAgentVersion. Update needed. ");
                Tracer.Trace ("Unsubscribing to config file change notifications while we update the config file. ");

                // While unsubscribed, OnCoreConfigurationChanged does not fire for this write, so
                // no extra CoreConfig/Config event goes out for the upgrade.
                ServerConfig.Unsubscribe(EWatchableServerProperties.CoreConfigurationProperty, OnCoreConfigurationChanged);
                
                Tracer.Trace ("Updating the config file. ");
                config.DotNetAgentVersion = workstationComms.DotNetAgentVersion;
                // Writes every core field back into ServerConfig and saves it, not just the agent
                // version.
                CommitCoreLoadinData(config);

                Tracer.Trace ("reloading the config in memory just in case anything is different. ");
                // Re-reading makes the returned object match what was actually saved, including
                // values such as server name and the Created check that the commit does not copy
                // directly.
                result = RetrieveCoreLoadinConfiguration();

                Tracer.Trace ("Restoring subscription to config file to listen for changes");
                //NOTE: we don't have to restore the config file change notification subscription as
                //      the subscription is enabled in Initialize()
            }

            return result;
        }

	    /// <summary>
	    /// Copies ServerConfig.xml over BackupServerConfig.xml and returns whether a copy
	    /// succeeded. The copy is tried at most 10 times with a 200 ms sleep after each failure, so
	    /// ten failures cost about 2 seconds of sleeping before false is returned.
	    /// </summary>
	    public bool BackupServerConfig () {
	        string path = ServerConstants.ServerConfigPath + "ServerConfig.xml";
	        string backupPath = ServerConstants.ServerConfigPath + "BackupServerConfig.xml";

		    bool backupSuccessful = false;
		    int backupWaitTimeMs = 200;
		    int backupTryTotalAttempts = 10;
		    int backupAttemptCount = 0;

		    do {
		        try {
		            backupAttemptCount++;
		            // The true argument overwrites any earlier backup, so only the latest
		            // successful copy is kept.
		            System.IO.File.Copy (path, backupPath, true);
		            backupSuccessful = true;
		        } catch (Exception ex) {
		            backupSuccessful = false;
		            Tracer.Error ("Cannot create a backup file. ", ex);
		            Thread.Sleep (backupWaitTimeMs);
		        }
		    } while (!backupSuccessful && backupAttemptCount < backupTryTotalAttempts);

		    return backupSuccessful;
		}

		public void ConfigureIIS () {
		    // Returns at once. The outcome reaches clients only as a CoreConfig/WebConsole event
		    // published from the pool thread.
		    ThreadPool.QueueUserWorkItem(state => {
		        try {
		            IISManager manager = new IISManager ();
		            MgrResultCodes result = manager.ConfigureIIS ();
                    // register as config change event to notify clients; clients will re-read config.
		            if (result.MgrErrCode == EPackageManagerErrorCodes.OK) {
		                // The flag follows the manager's result and is saved before the event, so
		                // clients that re-read configuration on the event see the new value.
		                ServerConfig.Instance.WebConsole.IIS.AspNetEnabled = true;
		            } else {
		                ServerConfig.Instance.WebConsole.IIS.AspNetEnabled = false;
		            }
		            ServerConfig.Save();
		            WebConsoleInstallResult installResult = new WebConsoleInstallResult (EModuleType.IIS, result.ExeErrCode, result.MgrErrCode);
		            NotifySubscribers (installResult);
		        } catch (Exception ex) {
		            Tracer.Error ("Error during IIS initialization thread, aborting initialization", ex);
		            // Any exception is reported with module None and UnknownError, so subscribers
		            // always get an event rather than waiting forever.
		            NotifySubscribers (new WebConsoleInstallResult (EModuleType.None, -1234, EPackageManagerErrorCodes.UnknownError));
		        }
		    });
		}

		/// <summary>
		/// Same asynchronous pattern as ConfigureIIS. Success sets Mapped, Enabled and Created
		/// together, failure clears all three, and the flags are saved before subscribers are told.
		/// </summary>
		public void InitializeWolWebConsole (WebConsoleConfiguration configuration) {
		    ThreadPool.QueueUserWorkItem(state => {
		        try {
		            WolSiteManager manager = new WolSiteManager (configuration.PortNumber);

		            MgrResultCodes result = manager.ConfigureWebSite ();
                    // register as config change event to notify clients; clients will re-read config.
		            if (result.MgrErrCode == EPackageManagerErrorCodes.OK) {
		                ServerConfig.Instance.WebConsole.WebWolConsole.Mapped = true;
		                ServerConfig.Instance.WebConsole.WebWolConsole.Enabled = true;
		                ServerConfig.Instance.WebConsole.WebWolConsole.Created = true;
		            } else {
		                ServerConfig.Instance.WebConsole.WebWolConsole.Mapped = false;
		                ServerConfig.Instance.WebConsole.WebWolConsole.Enabled = false;
		                ServerConfig.Instance.WebConsole.WebWolConsole.Created = false;
		            }

		            ServerConfig.Save ();

		            WebConsoleInstallResult installResult = new WebConsoleInstallResult (EModuleType.WolWebConsole, result.ExeErrCode, result.MgrErrCode);
		            NotifySubscribers (installResult);
		        } catch (Exception ex) {
		            Tracer.Error ("Error during IIS initialization thread, aborting initialization", ex);
		            NotifySubscribers (new WebConsoleInstallResult (EModuleType.None, -1234, EPackageManagerErrorCodes.UnknownError));
		        }
		    });
		}

		/// <summary>
		/// Same pattern again for the Wakeup API service. Only Mapped and Enabled are set, and the
		/// event carries the WolWebConsole module code.
		/// </summary>
		public void InitializeWakeupService (WebConsoleConfiguration configuration) {
		    ThreadPool.QueueUserWorkItem(state => {
		        try {
		            WakeupApiServiceManager manager = new WakeupApiServiceManager (configuration.PortNumber);

		            MgrResultCodes result = manager.ConfigureWebService ();
                    // register as config change event to notify clients; clients will re-read config.
		            if (result.MgrErrCode == EPackageManagerErrorCodes.OK) {
		                ServerConfig.Instance.WebConsole.WakeupAPI.Mapped = true;
		                ServerConfig.Instance.WebConsole.WakeupAPI.Enabled = true;
		            } else {
		                ServerConfig.Instance.WebConsole.WakeupAPI.Mapped = false;
		                ServerConfig.Instance.WebConsole.WakeupAPI.Enabled = false;
		            }

		            ServerConfig.Save ();

					WebConsoleInstallResult installResult = new WebConsoleInstallResult (EModuleType.WolWebConsole, result.ExeErrCode, result.MgrErrCode);
		            NotifySubscribers (installResult);
		        } catch (Exception ex) {
		            Tracer.Error ("Error during IIS initialization thread, aborting initialization", ex);
		            NotifySubscribers (new WebConsoleInstallResult (EModuleType.None, -1234, EPackageManagerErrorCodes.UnknownError));
		        }
		    });
		}

		public List<string> GetIISPackagesRequiredForWebConsole () {
			// Returns a new list so callers can add or remove items without changing
			// IISManager.Packages.
			return new List<string> (IISManager.Packages);
		}

		public bool IsPortAvailable (int portNumber) {
		    // Any error from the port check is reported as the port not being available.
		    try {
		        return WolSiteManager.IsPortAvailable (portNumber);
		    } catch (Exception) {
		        return false;
		    }
		}
		/// <summary>
		/// Always true. A caller learns only that the service answered.
		/// </summary>
		public bool KeepAlive () {
			return true;
		}

	    /// <summary>
	    /// Creates a Server Certificate
	    /// </summary>
	    /// <param name="password"></param>
	    /// <returns></returns>
	    public FileId CreateServerCertificate (string password) {
	        // Exports the default certificate into a private temporary folder, copies the file
	        // into the file manager's Temp area and deletes the export. The returned FileId is the
	        // only handle to the copy, and RemoveServerCertificate frees it.
	        string exportCertificateDest;
	        ExportServerCertificate(out exportCertificateDest, password);

	        var result = System.IO.File.Open(exportCertificateDest, System.IO.FileMode.Open);
	        FileId fileId = FileManager.AddFile(result);
            FileManager.Move(fileId, EFileManagerLocation.Temp);
	        // The stream is closed before the delete because an open handle on the export file
	        // would make the delete fail.
	        result.Close();

            System.IO.File.Delete(exportCertificateDest);

	        return fileId;
        }

	    /// <summary>
	    /// Removes the Server Certificate
	    /// </summary>
	    /// <param name="exportCertificateFile"></param>
	    /// <returns></returns>
	    public bool RemoveServerCertificate (FileId exportCertificateFile) {
	        FileManager.GetFileDirectoryPath(exportCertificateFile);
	        // The result is whatever the file manager's RemoveFile reports for this id.
	        bool isFileRemoved = FileManager.RemoveFile(exportCertificateFile, true);
	        return isFileRemoved;
	    }

	    /// <summary>
	    /// Exports Server Certificate to Common Application Data
	    /// </summary>
	    /// <param name="exportCertificateDest"></param>
	    /// <param name="password"></param>
	    /// <returns></returns>
	    private bool ExportServerCertificate(out string exportCertificateDest, string password) {
	        // The export goes under the machine-wide application data folder, in a temp subfolder
	        // created on demand.
	        string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core 3\Server\";
	        string certificateDirPath = baseDir + "temp";
	        string fileName = string.Empty;

            if (!System.IO.Directory.Exists(certificateDirPath)) {
	            System.IO.Directory.CreateDirectory(certificateDirPath);
	        }

	        Guid guid = Guid.NewGuid();

            // Each call gets its own GUID-named folder, so exports running at the same time never
            // write the same .pfx path.
            string certificateCreationPath = System.IO.Path.Combine(certificateDirPath, "ExportCertificate_" + guid);
	        if (!System.IO.Directory.Exists(certificateCreationPath)) {
	            System.IO.Directory.CreateDirectory(certificateCreationPath);
	        }

	        fileName = "ObvilixCore.pfx";
	        exportCertificateDest = System.IO.Path.Combine(certificateCreationPath, fileName);    

	        var manager = new CertificateManager(ServerConfig.Instance.DefaultCertificate.CertificateName, ServerConfig.Instance.DefaultCertificate.CertificateThumbprint);

	        if (manager != null) {
	            try {
	                // The certificate comes from the configured name and thumbprint and is written
	                // as PFX, protected by the caller's password. An export or write error is
	                // traced and yields false.
	                var certBytes = manager.Certificate.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx, password);
	                System.IO.File.WriteAllBytes(exportCertificateDest, certBytes);
	            } catch (Exception e) {
	                Tracer.Error("Cannot create the certificate file.", e);
	                return false;
	            }
	        }
	        return true;
	    }

        /// <summary>
        /// Copies the agent installer into the file manager, then applies the transformation to
        /// that stored copy, so the installer in the execution folder is left unchanged. It returns
        /// null on any failure and removes the copy if one was added.
        /// </summary>
        public FileId CreateWorkstationInstaller(InstallerTransformation transformation) {
            FileId result = null; 
            string filePath = string.Empty;

            try {
                string execDir = ServerConstants.GetExecutionDir ();

                CoreConfiguration core = RetrieveCoreLoadinConfiguration();
                // The installer path is resolved from the current core configuration and the
                // execution directory.
                System.IO.FileInfo agentInstaller = core.GetAgentInstallerFilePath(execDir, "Obvilix Core Agent");

                using(var stream = agentInstaller.OpenRead()) {
                    result = FileManager.AddFile(stream);
                    filePath = FileManager.GetFilePath(result);
                }

                var file = new System.IO.FileInfo(filePath);
                transformation.Transform(file);
                
            } catch (Exception ex) {
                Tracer.Warning ("Failed to set MSI Properties for new workstation installer.", ex);
                try {
                    // If the failure came before AddFile, result is still null. Any error from
                    // this cleanup is swallowed after a warning, so the method still returns null.
                    FileManager.RemoveFile(result);
                } catch {
                    Tracer.Warning( "Failed to delete file: " + filePath);
                }
                return null;
            }

            Tracer.Trace( "Workstation Installer \"" + filePath + "\" created. ");
            return result;
        }

        /// <summary>
        /// Saves only when the key holds the lock for the configuration's own product. Otherwise it
        /// logs and returns false without touching any stored data.
        /// </summary>
        public bool SetConfiguration(LockId key, ServerLoadinConfiguration configuration) {
            if(ConfigurationLocks.IsLocked(key, configuration.Product)) {
                return SetConfiguration(configuration.Product, configuration);
            }

            Tracer.Error(string.Format ("Invalid key {0} for configuration", key));
            return false;
        }

        public LockId Lock(ProductId product) {
            return ConfigurationLocks.Lock(product);
        }

        public bool IsLocked(ProductId product) {
            // Reports true if any lock is held under the product, not only one held by a
            // particular key.
            return ConfigurationLocks.IsAnyPartLocked(product);
        }

        /// <summary>
        /// Always returns true, whatever the lock manager does with the key.
        /// </summary>
        public bool RefreshLock(LockId key) {
            ConfigurationLocks.RefreshLock(key);
            return true;
        }

        public bool Unlock(LockId key, ProductId product) {
            return ConfigurationLocks.Unlock(key, product);
        }

        public bool IsIISInstalled()
        {
            return WolSiteManager.IISAssemblyIsLoaded();
        }
        #endregion

        #region IUserHandling Members

        /// <summary>
        /// Acts only inside a service call that carries a remote endpoint. Each call restamps the
        /// caller's time, so repeated Login calls keep a user alive against RefreshUsers, but only
        /// a user's first appearance is written to the info log.
        /// </summary>
        public void Login() {
            RemoteEndpointMessageProperty endpoint = GetRemoteEndpointMessageProperty();
            if (endpoint != null) {
                string user = OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name;
                bool hadPreviouslyLoggedIn;
                lock (m_UsersLock) {
                    hadPreviouslyLoggedIn = UserLoginTime.ContainsKey(user);
                    // The indexer adds or overwrites, so duplicate logins never throw.
                    UserLoginTime[user] = DateTime.Now;

                    //Save logged in users for server Health Status check.
                    ServerConfig.Instance.ConnectedUsers = UserLoginTime.Keys.ToList();
                }

                if (!hadPreviouslyLoggedIn) {
                    string infoMessage = string.Format("Core Console user {0} connected from IP {1}", user, endpoint.Address);
                    Tracer.TraceLogInfo(infoMessage, true);
                }
            }
        }

        public List<string> GetLoggedInUsers() {
            // Copies the ConnectedUsers snapshot that Login and Logout store.
            return ServerConfig.Instance.ConnectedUsers.ToList();
        }

        public void Logout() {
            RemoteEndpointMessageProperty endpoint = GetRemoteEndpointMessageProperty();
            if (endpoint != null) {
                string user = OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name;
                bool hadPreviouslyLoggedIn;
                lock (m_UsersLock) {
                    // Remove returns false for a user not in the table, so a disconnect is logged
                    // only for users recorded by Login.
                    hadPreviouslyLoggedIn = UserLoginTime.Remove(user);

                    //Save logged in users for server Health Status check.
                    ServerConfig.Instance.ConnectedUsers = UserLoginTime.Keys.ToList();
                }

                if (hadPreviouslyLoggedIn) {
                    string infoMessage = string.Format("Core Console user {0} disconnected from IP {1}", user, endpoint.Address);
                    Tracer.TraceLogInfo(infoMessage, true);
                }
            }
        }

        #endregion 

        #region IEventPublisher Members

        /// <summary>
        /// Raised with topic CoreConfig/Config carrying a product Guid, or CoreConfig/WebConsole
        /// carrying setup result codes.
        /// </summary>
        public event Action<object, PublishedEventArgs> OnEvent;

        #endregion

        #region methods

        /// <summary>
        /// Sets the loadin manager and repository, loads or restores a configuration for each
        /// loadin, and only then subscribes to repository and core changes. Shutdown reverses the
        /// subscriptions.
        /// </summary>
        public void Initialize(LoadinManagerBase loadinManager) {
            LoadinManager = loadinManager;
            Configurations = new LoadinConfigurationRepository<ServerLoadinConfiguration>(ServerConstants.LoadinConfigurationPath, loadinManager);

            foreach(Loadin loadin in loadinManager.Loadins) {
                // This may restore from backup and publish events through SetConfiguration while
                // the loop is still running.
                ServerLoadinConfiguration configuration = GetConfiguration(loadin.ProductInfo.ProductId);
                if(configuration != null) {
                    AssignConfiguration(loadin, configuration);
                } else if (loadin.ServerConfiguration == null){
                    Tracer.Trace( "Loadin has no configuration: " + loadin.ProductInfo.DisplayName + " (id: " + loadin.ProductInfo.ProductId + ")");
                } else {
                    // With no stored configuration but a built-in one on the loadin, only the
                    // product id is stamped, so later lookups match.
                    loadin.ServerConfiguration.Product = loadin.ProductInfo.ProductId;
                }
            }

            // Subscribing after the loop keeps repository notifications raised during the initial
            // load from being routed back into SetConfiguration.
            Configurations.OnConfigurationChanged += OnLoadinConfigurationChanged;

            ServerConfig.Subscribe(EWatchableServerProperties.CoreConfigurationProperty, OnCoreConfigurationChanged);
        }

        /// <summary>
        /// Runs on the timer thread and removes users whose last Login is older than the receive
        /// timeout. If anything throws, the whole table is cleared, so every user stays off it
        /// until their next Login.
        /// </summary>
        private void RefreshUsers(object state) {
            try {
                TimeSpan timeOut = ServerConfig.Instance.ServiceConfig.ReceiveTimeout;
                // With a 10 minute timeout at 12:00 the cutoff is 11:50, and any user whose last
                // Login stamp is before 11:50 is removed.
                DateTime cutoff = DateTime.Now - timeOut;
                List<KeyValuePair<string, DateTime>> timedOutUsers;

                lock (m_UsersLock) {
                    // The matches are copied to a list first because removing dictionary entries
                    // while enumerating the same dictionary would throw.
                    timedOutUsers = (from user in UserLoginTime
                                     where cutoff > user.Value
                                     select user).ToList();
                    foreach (var kvp in timedOutUsers) {
                        Tracer.TraceLogInfo(string.Format("Removing user {0} who has not reported since {1}", kvp.Key, kvp.Value), true);
                        UserLoginTime.Remove(kvp.Key);
                    }
                }
            } catch (Exception ex) {
                Tracer.Error("Unhandled exception while checking logged in users, clearing user list", ex);
                lock (m_UsersLock)
                    UserLoginTime.Clear();
            }
        }

        /// <summary>
        /// Returns null outside a service operation or when the message has no remote endpoint
        /// property. Login and Logout then do nothing.
        /// </summary>
        private RemoteEndpointMessageProperty GetRemoteEndpointMessageProperty() {
            object result;
            if (OperationContext.Current != null &&
                OperationContext.Current.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out result)) {
                return (RemoteEndpointMessageProperty) result;
            }
            return null;
        }

	    /// <summary>
	    /// Returns the local host's IPv4 addresses as strings and skips every other address family.
	    /// The result is an empty array when there are none.
	    /// </summary>
	    private static string[] DiscoverIPAddresses() {
	        string[] result = null;

	        List<string> ipAddresses = new List<string>();

	        // Get a list of all known IP addresses
	        System.Net.IPAddress [] IPs = System.Net.Dns.GetHostAddresses ("");
	        for (int i = 0; i < IPs.Length; i++) {
	            if (IPs [i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
	                ipAddresses.Add (IPs [i].ToString ());
	            }
	        }

	        result = ipAddresses.ToArray ();
	        return result;
	    }

	    /// <summary>
	    /// The core product is saved into ServerConfig and the core loadin gets a fresh snapshot.
	    /// Any other product must be known to the loadin manager and goes through the repository.
	    /// Subscribers are notified only after a successful save.
	    /// </summary>
	    private bool SetConfiguration(ProductId product, ServerLoadinConfiguration configuration) {
	        if (product == null) {
	            Tracer.Error("Product should not be null");
	            return false;
	        }

	        // Overwrites the Product on the caller's object, so the saved data always carries the
	        // key it was saved under.
	        configuration.Product = product;
	        if(ObvilixCoreConstants.CoreLoadinProductId.Equals(product)) {
	            bool saveResult = CommitCoreLoadinData(configuration);
	            if(saveResult) {
	                // The core loadin receives a re-read snapshot rather than the caller's object,
	                // so it reflects what ServerConfig actually holds.
	                LoadinManager.CoreLoadin.ServerConfiguration = RetrieveCoreLoadinConfiguration();
	                //Addind the notification to let all the subscribers know we have a new configuration that needs to be picked up
	                NotifySubscribers(product);
	            }
	            return saveResult;
	        }

	        Loadin existing = LoadinManager.FindLoadin(product);
	        if (existing == null) {
	            Tracer.Error("Invalid product during save configuration: " + product);
	            return false;
	        }

	        // The order is commit, assign, then notify, so subscribers reacting to the event read
	        // data that is already stored.
	        Configurations.Commit(product, configuration);
	        AssignConfiguration(existing, configuration);
	        NotifySubscribers(product);
	        return true;
	    }

	    /// <summary>
	    /// Errors from the loadin's setter are logged and swallowed, so one failing loadin does not
	    /// stop Initialize's loop or a save that has already been committed.
	    /// </summary>
	    private void AssignConfiguration(Loadin loadin, ServerLoadinConfiguration configuration) {
	        try {
	            loadin.ServerConfiguration = configuration;
	        } catch (Exception ex) {
	            Tracer.Error(string.Format("Failed to assign configuration for loadin {0}", loadin.ProductInfo.DisplayName), ex);
	        }
	    }

	    private void OnLoadinConfigurationChanged(ProductId product, ServerLoadinConfiguration configuration) {
	        // A change reported by the repository is handled like a save: committed again,
	        // assigned to the loadin and published.
	        SetConfiguration(product, configuration);
	    }

	    private void OnCoreConfigurationChanged(object sender, PropertyChangedEventArgs args) {
	        // Core changes only trigger a CoreConfig/Config event. Clients then fetch the data
	        // again through GetConfiguration.
	        NotifySubscribers(ObvilixCoreConstants.CoreLoadinProductId);
	    }

	    private void NotifySubscribers(ProductId product) {
	        // Copying the delegate first means a handler removed between the null check and the
	        // call cannot cause a null invoke.
	        Action<object, PublishedEventArgs> handler = OnEvent;
	        if (handler != null) {
	            Tracer.Trace("Notifying subscribers that product " + product + " configuration changed");
	            ServerEventInfo info = new ServerEventInfo ();
	            info ["product"] = product.Guid;
				PublishedEventArgs args = new PublishedEventArgs("CoreConfig/Config", info);
	            handler(this, args);
	        }
	    }

		private void NotifySubscribers (WebConsoleInstallResult result) {
			Action<object, PublishedEventArgs> handler = OnEvent;
			if (handler != null) {
				Tracer.Trace ("Notifying subscribers that web console is being initialized");
				ServerEventInfo info = new ServerEventInfo ();
				info ["ExeProcessError"] = result.ExeProcessError;
				// Enum codes are sent as ints so the event info holds plain numbers.
				info ["ManagerError"] = ((int) result.ManagerError);
				info ["Module"] = ((int) result.Module);
				PublishedEventArgs args = new PublishedEventArgs ("CoreConfig/WebConsole", info);
				handler (this, args);
			}
		}

	    /// <summary>
	    /// Accepts only a CoreConfiguration and copies its sections into ServerConfig.Instance,
	    /// then saves once. Any other type is logged and rejected with false and nothing changes.
	    /// Fields skipped here keep their stored values, so RetrieveCoreLoadinConfiguration and
	    /// this method must change together.
	    /// </summary>
	    private bool CommitCoreLoadinData(LoadinConfiguration configData) {
            #region Commit data

	        if (configData is CoreConfiguration) {
	            CoreConfiguration coreConfiguration = (CoreConfiguration)configData;

	            // A new data store object replaces the old one; the server name and configured
	            // flag read in RetrieveCoreLoadinConfiguration follow from the host and instance.
	            SqlConfig datastore = new SqlConfig {
	                HostName = coreConfiguration.DataStore.HostName,
	                InstanceName = coreConfiguration.DataStore.InstanceName,
	                UserId = coreConfiguration.DataStore.UserId,
	                Password = coreConfiguration.DataStore.Password,
	                UseSqlAuthentication = coreConfiguration.DataStore.UseSqlAuthentication
	            };
	            ServerConfig.Instance.DataStore = datastore;

	            // Whole days only, matching the Days value that RetrieveCoreLoadinConfiguration
	            // reads back.
	            ServerConfig.Instance.TaskProcessor.TaskHistoryExpiry = new TimeSpan (coreConfiguration.TaskHistoryExpiryDays, 0, 0, 0);
                ServerConfig.Instance.LogEventsExpiry = new TimeSpan (coreConfiguration.LogEventsHistoryExpiryDays, 0, 0, 0);
				ServerConfig.Instance.AddressMode = coreConfiguration.AddressingMode;
				ServerConfig.Instance.TaskProcessor.WakeupActionWaitsForPing = coreConfiguration.WakeupActionWaitsForPing;
				ServerConfig.Instance.TaskProcessor.MaxSimultWakeupTaskThreads = coreConfiguration.MaxSimultWakeupTaskThreads;
				// TotalSeconds is truncated by the int cast, so 90.7 seconds is stored as 90.
				ServerConfig.Instance.TaskProcessor.MaxWaitTimeForWorkstationWakeupS = (int) coreConfiguration.MaxWaitTimeForWorkstationWakeup.TotalSeconds;

	            ServerConfig.Instance.SoapComm.EventReceiverPort = coreConfiguration.EventReceiverPort;
	            ServerConfig.Instance.SoapComm.WorkstationPort = coreConfiguration.WorkstationPort;


	            ServerConfig.Instance.DefaultCertificate.CertificateName = coreConfiguration.Certificate.Name;
	            ServerConfig.Instance.DefaultCertificate.CertificateThumbprint = coreConfiguration.Certificate.Thumbprint;

	            // The web console section is updated in place, so fields not copied here, such
	            // as site name, URL and the created flag, keep their current values.
	            WebConsoleConfig webConfiguration = ServerConfig.Instance.WebConsole;
                webConfiguration.WebWolConsole.Enabled = coreConfiguration.WebConsole.Enable;
                webConfiguration.WebWolConsole.IncludeWorkstationsInURL = coreConfiguration.WebConsole.IncludeWorkstationsInURL;
                webConfiguration.WebWolConsole.MustLogin = coreConfiguration.WebConsole.MustLogin;
                webConfiguration.WebWolConsole.PageSize = coreConfiguration.WebConsole.PageSize;
                webConfiguration.WebWolConsole.PortNumber = coreConfiguration.WebConsole.PortNumber;
                webConfiguration.WebWolConsole.ShowAllManagedWorkstations = coreConfiguration.WebConsole.ShowAllManagedWorkstations;
                webConfiguration.WebWolConsole.Mapped = coreConfiguration.WebConsole.Mapped;

                webConfiguration.WakeupAPI.Enabled = coreConfiguration.WebConsole.WakeupApiEnabled;
                webConfiguration.WakeupAPI.Mapped = coreConfiguration.WebConsole.WakeupApiMapped;

                webConfiguration.IIS.AspNetEnabled = coreConfiguration.WebConsole.AspNetEnabled;

	            // Assigning the same section back makes the web console write go through the
	            // property setter as well as the in-place field changes.
	            ServerConfig.Instance.WebConsole = webConfiguration;

	            ServerConfig.Instance.WorkstationCommunication.DotNetAgentVersion = coreConfiguration.DotNetAgentVersion;

                ServerConfig.Instance.TaskProcessor.AllowedServerActions = coreConfiguration.AllowedServerActions;

                AlertsConfig alertConfig = ServerConfig.Instance.Alerts;
                alertConfig.AlertsRDBExpiryDays = coreConfiguration.Alerts.AlertsRDBExpiryDays;
                alertConfig.AlertsEnabled = coreConfiguration.Alerts.AlertsEnabled;
                alertConfig.AlertsODBExpiryDays = coreConfiguration.Alerts.AlertsODBExpiryDays;
                alertConfig.EnableAlertsUserInterface = coreConfiguration.Alerts.EnableAlertsUserInterface;
                alertConfig.EnableAlertsEmailNotification = coreConfiguration.Alerts.EnableAlertEmailNotification;
                alertConfig.AlertsEmailThrottleMS = coreConfiguration.Alerts.AlertsEmailThrottleMS;

                ServerConfig.Instance.WorkstationOnlineStatusConfig = coreConfiguration.StatusColumnConfiguration;

                WorkstationNotificationsConfig workstationNotificationConfig = ServerConfig.Instance.WorkstationNotifications;
                workstationNotificationConfig.SaveCustomMessage = coreConfiguration.WorkstationNotifications.SaveCustomMessage;
                workstationNotificationConfig.CustomMessage = coreConfiguration.WorkstationNotifications.CustomMessage;

	            UpdateWindowsConfig updateWindowsConfig = ServerConfig.Instance.UpdateWindows;
		        updateWindowsConfig.PreRebootRequired = coreConfiguration.UpdateWindowsConfig.PreRebootRequired;
		        updateWindowsConfig.PostRebootRequired = coreConfiguration.UpdateWindowsConfig.PostRebootRequired;
		        updateWindowsConfig.UseWsusServer = coreConfiguration.UpdateWindowsConfig.UseWsusServer;
		        updateWindowsConfig.WsusServerAddress = coreConfiguration.UpdateWindowsConfig.WsusServerAddress;
		        updateWindowsConfig.WsusTargetGroup = coreConfiguration.UpdateWindowsConfig.WsusTargetGroup;
		        updateWindowsConfig.MinParallelThreads = coreConfiguration.UpdateWindowsConfig.MinParallelThreads;
		        updateWindowsConfig.MaxParallelThreads = coreConfiguration.UpdateWindowsConfig.MaxParallelThreads;
                updateWindowsConfig.TaskTimeOut = coreConfiguration.UpdateWindowsConfig.TaskTimeOut;

                SmtpServerConfig smtpServerConfig = ServerConfig.Instance.SmtpServer;
                smtpServerConfig.SmtpServerName = coreConfiguration.SmtpServer.SmtpServerName;
		        smtpServerConfig.SmtpPort = coreConfiguration.SmtpServer.SmtpPort;
		        smtpServerConfig.UseSSL = coreConfiguration.SmtpServer.UseSSL;
		        smtpServerConfig.SmtpUser = coreConfiguration.SmtpServer.SmtpUser;
		        smtpServerConfig.SmtpPassword = coreConfiguration.SmtpServer.SmtpPassword;

                CoreAlertsConfig coreAlertsConfig = ServerConfig.Instance.CoreAlerts;
                coreAlertsConfig.SqlExpressNearCapacityDetectFrequency = coreConfiguration.CoreAlertsConfig.SqlExpressNearCapacityDetectFrequency;
                coreAlertsConfig.SqlExpressNearCapacityAlertScheduleTime = coreConfiguration.CoreAlertsConfig.SqlExpressNearCapacityAlertScheduleTime;
                coreAlertsConfig.LowDiskSpaceAlertScheduleTime = coreConfiguration.CoreAlertsConfig.LowDiskSpaceAlertScheduleTime;
                coreAlertsConfig.EmailFailureAlertSceduleTime = coreConfiguration.CoreAlertsConfig.EmailFailureAlertSceduleTime;
                coreAlertsConfig.AllowedMaxDiskUsagePercent = coreConfiguration.CoreAlertsConfig.AllowedMaxDiskUsagePercent;
                coreAlertsConfig.AlertLastFireTime = coreConfiguration.CoreAlertsConfig.AlertLastFireTime;
                coreAlertsConfig.FailedEmailAlertLastFireTime = coreConfiguration.CoreAlertsConfig.FailedEmailAlertLastFireTime;
                coreAlertsConfig.AllowedMaxCapacityOfExpressDatabaseInPercent = coreConfiguration.CoreAlertsConfig.AllowedMaxCapacityOfExpressDatabaseInPercent;
                coreAlertsConfig.SqlExpressNearCapacityAlertLastFireTime = coreConfiguration.CoreAlertsConfig.SqlExpressNearCapacityAlertLastFireTime;

	            // A single save after every section is updated, so the file is not written with
	            // only part of the changes.
	            ServerConfig.Save();

	            return true;
	        }

	        Tracer.Error(string.Format("Invalid attempt to commit data to core config, expecting type: {0}, received type: {1}",
				typeof (CoreConfiguration).Name, 
				configData.GetType ().Name));

	        return false;

            #endregion
	    }

        #endregion
    }
}
