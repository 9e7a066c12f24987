/*
 * Gathers the server's fixed settings in one static class: file and database names, default ports,
 * SQL timeouts, alert and install intervals, and the folders the server uses under the
 * machine-wide application data folder. The const members are compiled into any code that reads
 * them, while the static fields and properties further down are read at run time. The path
 * properties rebuild their strings on each call from Environment.GetFolderPath, so they need no
 * initialisation order and hold no state. Several properties build on each other: ServerConfigPath
 * underlies BackupDataFolder and FileManagerPersistentStore, and the version properties all read
 * the assembly that contains this class.
 */
using System;
using System.Reflection;
using Obvilix.Console.SDK;
using Microsoft.Win32;
using System.ServiceProcess;
using System.IO;
using System.Security.AccessControl;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Database;

namespace Obvilix.Server.Common
{
	public static class ServerConstants
	{
		#region CoreServer 2 Constants

		/// <summary>
		/// Both strings start and end with a backslash because ProductDataPath and ServerConfigPath
		/// append them straight to the common application data folder, and BackupDataFolder appends
		/// "Backup\" straight after that; dropping either backslash would run folder names
		/// together.
		/// </summary>
		public const string ProductDataDir = "\\Obvilix\\Obvilix Core 3\\Data\\";
		public const string ApplicationDataDir = "\\Obvilix\\Obvilix Core 3\\Server\\";

		#region Main config files

		public const string ServerConfigFilename = "ServerConfig.xml";
		public const string BackupServerConfigFilename = "BackupServerConfig.xml";
		public const string UserGroupsFileName = "UserGroups.bin";
		public const string ConfigActionBehaviourFileName = "ActionBehaviour.bin";
		public const string LoadinConfigurationFile = "loadinConfig.bin";

        public const string UpgradeDirName         = "Upgrade";
        public const string AutoInstallDirName     = "AutoInstall";
        public const string AutoInstallErrorDirName= "AutoInstallError";
        public const string UpdateManagerMutexName = "Obvilix.Server.Common.UpdateManagerMutex";
        public const string neighbourhoodGroupsFileName = "NeighbourhoodGroups.bin";
        public const string ldapGroupsFileName = "LDAPGroups.bin";

		#endregion

		#region Server Service (Core service) configuration parameters (not encrypted)

		/// <summary>
		/// Three neighbouring ports, 7751 to 7753; a change to one should be checked against the
		/// other two so they stay distinct.
		/// </summary>
		public const Int32 DefaultServicePortNumber = 7753;
		public const Int32 DefaultEventReceiverSvcPort = 7752;
		public const Int32 DefaultSoapOutgoingPort = 7751;

		#region Service recovery config

		/// <summary>
		/// DefaultWcfSecureBindingMaxClockSkew also reads this value as the minutes field of a
		/// TimeSpan, so changing it changes that skew as well: 10 gives a 10-minute skew.
		/// </summary>
		public const Int32 ServiceRecoveryRestarts = 10;  // in minutes

		#endregion

		#endregion

		#region Server Service (Core service) configuration parameters (encrypted)

		public const string DefaultDataStoreSqlServerHostName = "";
		public const string DefaultDataStoreSqlServerInstanceName = "";
        public const bool DefaultDataStoreUseSqlAuthentication = false; // use Windows authentication by default.
        public const string DefaultDataStoreSqlServerLoginUserId = "";
        public const string DefaultDataStoreSqlServerLoginPassword = "";

		/// <summary>
		/// 360 seconds is six minutes for ordinary SQL commands, far shorter than the log events
		/// cache timeout below.
		/// </summary>
		public const Int32 DefaultSqlCommandTimeoutSeconds = 360;
        /// <summary>
        /// DB Timeout when fetching cached log events from the DB for log events addition or update operation.
        /// 
        /// Default value is 5400 seconds or 90 minutes because cached events should spool over a longer time, typically over 2 hours.
        /// </summary>
		public const int DefaultSqlCmdTimeoutWhenPopulatingLogEventsCache = 5400; // 1.5 hour

        public const bool DefaultUpgradeLogEventsTableToAllowNullsForXmlGuid = false;

        public const string DefaultDataStoreSqlServerMasterKeyPw = "<MASTER_KEY_PASSWORD>";

		#endregion

		#region DB names

		public const string SecurityDatabaseName = "FCCMembership";
		public const string CoreDatabaseName = "ObvilixCore";
		public const string ReportingDatabaseName = "ObvilixCoreReporting";
        public const string Fcc24DatabaseName = "ObvilixEnterpriseDatabase";

        /// <summary>
        /// 102400 KB is 100 MB.
        /// </summary>
        public const double CoreDatabaseDataFileGrowthKb = 102400;

		#endregion

		#region Advanced Network Enumeration settings

		public const string TriggerScheduledTaskEventName = @"Global\F8F637AA-DE7A-4e74-BB15-78C766493FF0";
		public const string ScheduledTasksFilename = @"ScheduleTaskIds.txt";

		#endregion

		#endregion

		#region Web Config Settings


		#region Web Site Settings
		public const string WebSiteName = "ObvilixWebSiteV30";
        public const string WolPath = @"\ObvilixCoreWebConsole\Wol";

        public const string AppPool = "ObvilixCoreWebConsole";
		public const string WakeupApiServiceAppPool = "ObvilixWakeupApiService";

		public const string FarWebConsoleAlias = "ObvilixCoreWebConsole";
		public const string FarWakeupApiServiceAlias = "WakeupApi";
        public const string FarWebWOLServiceName = "WakeupApi";
        public const string WakeupApiPath = @"\WakeupApi";
        public const string WolAlias = "Wol";

		public const string BindingProtocol = "http";
		public const string BindingIPAdr = "*";
        public const string AnonWebUserName = "Obvilix Web WOL";

        public const string NetworkDiscoveryUserName = "ObvilixCoreNetEnum";

		#endregion

        #region Alert Settings

        public const Int32 DefaultRDBExpiryDays = 90;
        public const Boolean DefaultAlertsEnabled = true;
        public const Boolean DefaultEnableAlertsUserInterface = true;
        public const Int32 DefaultODBExpiryDays = 7;
        public const Boolean DefaultEnableEmailNotification = false;
        /// <summary>
        /// 60000 ms is one minute.
        /// </summary>
        public const Int32 DefaultWorkstationEtlMinimumFrequencyMs = 60000;
        public const Int32 DefaultMaxChunkSizeForBulkETL = 250;
        /// <summary>
        /// Lower bound for the notification polling interval; the default of 120 seconds below is
        /// two minutes.
        /// </summary>
        public const Int32 MinNotificationPollingIntervalSeconds = 1;
        public const Int32 DefaultNotificationPollingIntervalSeconds = 120;

        public const Int32 DefaultAllowedMaxDiskUsagePercent = 90;
        public const Int32 DefaultAllowedMaxCapacityOfExpressDatabaseInPercent = 90;

        #endregion

        public const bool DefaultUseNetExeAsBackupToWNetOpenEnum = false;

		/// <summary>
		/// The version comes from the assembly that holds ServerConstants, not from the caller's
		/// assembly, and is given in its full dotted form, for example 3.1.0.0.
		/// </summary>
		public static string AssemblyVersion
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		public static VersionNumber AssemblyVersionNumber
		{
			get { return new VersionNumber(Assembly.GetExecutingAssembly().GetName().Version); }
		}

		/// <summary>
		/// Gets the product name of the executing assembly.
		/// </summary>
		/// <returns>Product name</returns>
		public static string AssemblyProduct
		{
			get
			{
				// The inherit flag is false; with no AssemblyProductAttribute the property returns
				// an empty string instead of failing, and otherwise it returns the Product text of
				// the first attribute.
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);

				if (attributes.Length == 0) return "";

				return ((AssemblyProductAttribute)attributes[0]).Product;
			}
		}

		/// <summary>
		/// Returns the same version as AssemblyVersionNumber, as a new VersionNumber on each call,
		/// so the lowest console version this server names is its own version.
		/// </summary>
		public static VersionNumber MinimumConsoleVersion
		{
			get
			{
				Assembly assm = Assembly.GetExecutingAssembly();
				VersionNumber versionNumber = new VersionNumber(assm.GetName().Version);
				return versionNumber;
			}
		}

        public static TimeSpan DefaultWcfSecureBindingMaxClockSkew
		{
            get { return new TimeSpan(0, ServiceRecoveryRestarts, 0); }
		}

		/// <summary>
		/// Path.GetDirectoryName drops the trailing separator, so one is added back to let callers
		/// append a file name directly: C:\App\Server.dll yields C:\App and then C:\App\. A result
		/// already ending in \ or /, as a drive root does, is left as is.
		/// </summary>
		public static string GetExecutionDir()
		{
			string executionDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			char last = executionDir[executionDir.Length - 1];
			if (last != '\\' && last != '/') executionDir += '\\';
			return executionDir;
		}

		public static string ScheduledTasksFilepath
		{
			get
			{
                // Spells out the folder from ApplicationDataDir and the name from
                // ScheduledTasksFilename as literals, so a change to either constant must be
                // repeated here.
                String parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                String file = parentFolder + @"\Obvilix\Obvilix Core 3\Server\ScheduleTaskIds.txt";
				return file;
			}
		}

		public static string WebSitePhysicalPath
		{
			get
			{
                // The folder names here and in the next three properties repeat WebSiteName,
                // FarWebConsoleAlias, FarWebWOLServiceName and WolAlias as literals; the console
                // and WakeupApi folders sit inside the web site folder, and Wol inside the console
                // folder.
                String parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                String folder = parentFolder + @"\Obvilix\Obvilix Core 3\Server\ObvilixWebSiteV30";
				return folder;
			}
		}

		public static string FarWebConsoleDirectoryPhysicalPath
		{
			get
			{
                String parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                String folder = parentFolder + @"\Obvilix\Obvilix Core 3\Server\ObvilixWebSiteV30\ObvilixCoreWebConsole";
				return folder;
			}
		}

		public static string FarWebWOLServiceDirectoryPhysicalPath
		{
			get
			{
                String parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                String folder = parentFolder + @"\Obvilix\Obvilix Core 3\Server\ObvilixWebSiteV30\WakeupApi";
				return folder;
			}
		}

        public static string WolDirectoryPhysicalPath
        {
            get
            {
                String parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                String folder = parentFolder + @"\Obvilix\Obvilix Core 3\Server\ObvilixWebSiteV30\ObvilixCoreWebConsole\Wol";
                return folder;
            }
        }
        
        public static string LoadinConfigurationPath
		{
			get
			{
                String parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Unlike the web folder paths above, this one ends in a backslash, ready for a
                // file name to be appended.
                String folder = parentFolder + @"\Obvilix\Obvilix Core 3\Server\loadins\";
				return folder;
			}
		}

		public static string FileManagerPersistentStore
		{
			get
			{
				// Built on ServerConfigPath, so it moves with ApplicationDataDir.
				return ServerConfigPath + Path.DirectorySeparatorChar + "fileManager.bin";
			}
		}

		#region Folder Path Methods

		public static string ProductDataPath
		{
			get
			{
                // With a common application data folder of C:\ProgramData this gives
                // C:\ProgramData\Obvilix\Obvilix Core 3\Data\.
                String parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                String folder = parentFolder + ServerConstants.ProductDataDir;
				return folder;
			}
		}

		public static string BackupDataFolder
		{
			get
			{
				// Relies on the trailing backslash of ServerConfigPath; the result ends in Backup\
				// and so is also ready for file names.
				string BackupFolder = ServerConfigPath + "Backup\\";
				return BackupFolder;
			}
		}

        public static string ServerConfigPath
        {
            get
            {
                String parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                String folder = parentFolder + ServerConstants.ApplicationDataDir;
                return folder;
            }
        }

		public static string StoredProceduresFilepath
		{
			get
			{
				// The file name is appended with no separator, so this path relies on
				// ConsoleConstants.SnapinDllExecutionDir returning a folder that already ends in
				// one.
				return ConsoleConstants.SnapinDllExecutionDir() + "StoredProcedures.dll";
			}
		}
		#endregion
		#endregion
		#region Miscellaneous Constants

		/// <summary>
		/// Denotes all zeroes and, is the value of an empty guid.
		/// </summary>
		public static string DefaultServerGuid = "00000000-0000-0000-0000-000000000000";

		#endregion

		#region Scheduled tasks related constants

		// guid stored in GUID format
		public static string ScheduledTaskStringGuid = "TaskGuid: ";
		public static string ScheduledTaskStringTimeTicksUtc = " Ticks(UTC): ";

		public static string ScheduledTaskGuidToken = @"/guid";
		public static string MisfiredTaskGuidToken = @"/misfiredguid";
		public static string ExpectedFireTimeToken = @"/ExpectedFireTime:";

		/// <summary>
		/// Thirty seconds, from the (hours, minutes, seconds) constructor.
		/// </summary>
		public static TimeSpan DefaultScheduledTaskActivationTimeWindow = new TimeSpan(0, 0, 30);

		#endregion

        #region Alerts Email Throttling Time
        /// <summary>
        /// Default duration to wait between sending alert emails.
        /// </summary>
        public static TimeSpan DefaultAlertsEmailThrottleMS = new TimeSpan(0, 1, 0); // 1 minute.
        #endregion

        #region AutoInstall Config time intervals

		/// <summary>
		/// These TimeSpans use the (hours, minutes, seconds) constructor; each operation pairs a
		/// timeout with a 20-second polling interval, so a 15-minute timeout spans 45 polling
		/// intervals.
		/// </summary>
		public static TimeSpan DefaultInstallTimeout = new TimeSpan(0, 15, 0); // 15 min = 0 hours, 15 minutes
		public static TimeSpan DefaultInstallPolling = new TimeSpan(0, 0, 20); // 20 seconds

		public static TimeSpan DefaultUpgradeTimeout = new TimeSpan(0, 15, 0); // 15 min = 0 hours, 15 minutes
		public static TimeSpan DefaultUpgradePolling = new TimeSpan(0, 0, 20); // 20 seconds

		/// <summary>
		/// 5 minutes spans 15 intervals of 20 seconds; the uninstall failure timeout below is
		/// shorter, 1 minute, or 3 intervals.
		/// </summary>
		public static TimeSpan DefaultUninstallTimeout = new TimeSpan(0, 5, 0); // 5 min = 0 hours, 5 minutes
		public static TimeSpan DefaultUninstallPolling = new TimeSpan(0, 0, 20); // 20 seconds
        public static TimeSpan DefaultUninstallFailureTimeout = new TimeSpan(0, 1, 0); // 1 min = 0 hours, 1 minute

		public static TimeSpan DefaultTakeOverTimeout = new TimeSpan(0, 5, 0); // 5 min = 0 hours, 5 minutes
		public static TimeSpan DefaultTakeOverPolling = new TimeSpan(0, 0, 20); // 20 seconds

		public static TimeSpan DefaultChangeServerTimeout = new TimeSpan(0, 5, 0); // 5 min = 0 hours, 5 minutes
		public static TimeSpan DefaultChangeServerPolling = new TimeSpan(0, 0, 20); // 20 seconds

		public static int DefaultRemoteLaunchMaxParallelThreads = 50;

		#endregion

		#region Last Connected Time check Window

		/// <summary>
		/// TimeSpan.FromMinutes gives 3 and 5 minutes; the auto-refresh threshold is the shorter of
		/// the two.
		/// </summary>
		public static TimeSpan DefaultThresholdForAutoRefreshWksStatus = TimeSpan.FromMinutes(3);
		public static TimeSpan DefaultThresholdForRefreshWksStatusBasedOnLastEventOrStatusUpdate = TimeSpan.FromMinutes(5);

		#endregion 

        #region SQL Express Near Capacity Detection Frequency

        /// <summary>
        /// The four-argument constructor is (days, hours, minutes, seconds), so the leading zero
        /// here is days, while the leading 1 in the intervals below is one whole day.
        /// </summary>
        public static TimeSpan DefaultSqlExpressNearCapacityDetectFrequency = new TimeSpan(0, 6, 0, 0); // 6 hours

        #endregion

        public static TimeSpan DefaultSqlExpressNearCapacityAlertPollingInterval = new TimeSpan(1, 0, 0, 0); // 24 hours

        public static TimeSpan DefaultLowDiskSpaceAlertPollingInterval = new TimeSpan(1, 0, 0, 0); // 24 hours
        
        public static TimeSpan DefaultEmailFailureAlertSceduleTime = new TimeSpan(1, 0, 0, 0); // 24 hours

    }
}
