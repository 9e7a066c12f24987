/*
 * Holds the core server's configuration as a tree of serializable settings sections, plus a few
 * decisions derived from those settings. CoreConfiguration's constructor gives each nested section
 * a fresh object. The section classes below mostly carry plain properties, either with no
 * constructor or with a few defaults. AllowOnCoreServer checks an action's attribute flags against
 * AllowedServerActions, UseDotNetAgent and IsDotNetAgent compare versions against
 * DotNetAgentVersion, and GetAgentInstallerFilePath builds a held installer path. The last two
 * classes report package manager and process exit codes for a web console install.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.IO;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Numeric, bool and TimeSpan settings the constructor does not touch start at 0, false or
    /// TimeSpan.Zero, and the string settings and IpAddresses start as null; ServerVersion and
    /// DotNetAgentVersion are not set here.
    /// </summary>
    [Serializable]
    public class CoreConfiguration : ServerLoadinConfiguration
    {
        public int TaskHistoryExpiryDays { get; set; }
        public int LogEventsHistoryExpiryDays { get; set; }
        public EAddressMode AddressingMode { get; set; }
        /// <summary>
        /// Bit flags read by AllowOnCoreServer; the constructor starts them at None, which
        /// disallows every action until an allow flag is set.
        /// </summary>
        public ServerActionsFlags AllowedServerActions { get; set; }
        public string HostName { get; set; }
        public string[] IpAddresses { get; set; }
        public VersionNumber OSVersion { get; set; }
        
        public int WorkstationPort { get; set; }
        public int EventReceiverPort { get; set; }
        public SqlConfiguration DataStore { get; set; }

        public WebConsoleConfiguration WebConsole { get; set; }

        public CertificateConfiguration Certificate { get; set; }

        public AlertsConfiguration Alerts { get; set; }
        public SmtpServerConfiguration SmtpServer { get; set; }

        public CoreEtlConfiguration CoreEtl { get; set; }

        public CoreStatusColumnConfiguration StatusColumnConfiguration { get; set; }

        public string ServerVersion { get; set; }

        //Dotnet agent configurations
        public VersionNumber DotNetAgentVersion { get; set; }
        public string ServerProductName { get; set; }

        public bool WakeupActionWaitsForPing { get; set; }

        public TimeSpan MaxWaitTimeForWorkstationWakeup { get; set; }

        public int MaxSimultWakeupTaskThreads { get; set; }

        
        //User specified Workstation Notification Messages
        public WorkstationNotificationsConfiguration WorkstationNotifications { get; set; }

        public UpdateWindowsConfiguration UpdateWindowsConfig { get; set; }

        public CoreAlertsConfiguration CoreAlertsConfig { get; set; }

        public CoreConfiguration()
            : base()
        {
            // Product is a base-class member, set here to the core loadin's id; each of the ten
            // nested sections below gets a new default object, so a freshly built instance has
            // none of them null.
            Product = ObvilixCoreConstants.CoreLoadinProductId;
            Alerts = new AlertsConfiguration();
            WebConsole = new WebConsoleConfiguration();
            DataStore = new SqlConfiguration();
            Certificate = new CertificateConfiguration();
            OSVersion = new VersionNumber(0, 0, 0, 0, 0);
            CoreEtl = new CoreEtlConfiguration();
            StatusColumnConfiguration = new CoreStatusColumnConfiguration();
            AllowedServerActions = ServerActionsFlags.None;
            AddressingMode = EAddressMode.ConnectByIp;
            WorkstationNotifications = new WorkstationNotificationsConfiguration();
            UpdateWindowsConfig = new UpdateWindowsConfiguration();
            SmtpServer = new SmtpServerConfiguration();
            CoreAlertsConfig = new CoreAlertsConfiguration();
        }

        /// <summary>
        /// Matches the action's install, uninstall and reboot attributes against the allow flags,
        /// tracing all seven booleans before deciding. An action passes only if the flags are not
        /// exactly None or DisplayWarning and every kind it carries has its allow flag; an action
        /// carrying none of the three kinds passes whenever disallowAll is false.
        /// </summary>
        public bool AllowOnCoreServer(ActionInfo action, Obvilix.Console.Common.Tracing tracer)
        {
            bool isInstall = (action.Attributes & ActionAttributes.IsAgentInstallAction) == ActionAttributes.IsAgentInstallAction;
            bool isUninstall = (action.Attributes & ActionAttributes.IsAgentUninstallAction) == ActionAttributes.IsAgentUninstallAction;
            // A reboot attribute counts only on actions that are neither install nor uninstall, so
            // an install action that also reboots needs AllowInstall but not AllowReboot.
            bool isReboot = (action.Attributes & ActionAttributes.IsReboot) == ActionAttributes.IsReboot
                && !isInstall && !isUninstall;

            bool allowInstall = (AllowedServerActions & ServerActionsFlags.AllowInstall) == ServerActionsFlags.AllowInstall;
            bool allowUninstall = (AllowedServerActions & ServerActionsFlags.AllowUninstall) == ServerActionsFlags.AllowUninstall;
            bool allowReboot = (AllowedServerActions & ServerActionsFlags.AllowReboot) == ServerActionsFlags.AllowReboot;
            // Compares the whole value, so this is true only for exactly None or exactly
            // DisplayWarning; any other combination falls through to the per-kind checks below.
            bool disallowAll = AllowedServerActions == ServerActionsFlags.None || AllowedServerActions == ServerActionsFlags.DisplayWarning;
            String strLogMessage = String.Format("IsActionAllowed on FCS: isInstall:{0}-allowInstall:{1}, isUninstall:{2}-allowUninstall:{3}, isReboot:{4}-allowReboot:{5}, disallowAll:{6}", isInstall, allowInstall, isUninstall, allowUninstall, isReboot, allowReboot, disallowAll);
            tracer.Trace(strLogMessage);

            // Each later step can only clear isAllowed. Example: with AllowedServerActions set to
            // AllowUninstall and an uninstall action, disallowAll is false, isReboot and isInstall
            // are false, and isUninstall meets allowUninstall, so the result is true; the same
            // flags with an install action give false.
            bool isAllowed = !disallowAll;
            isAllowed &= !isReboot || allowReboot;
            isAllowed &= !isInstall || allowInstall;
            isAllowed &= !isUninstall || allowUninstall;
            return isAllowed;
        }
        /// <summary>
        /// Parses ServerVersion into a VersionNumber for IsDotNetAgent, so both ServerVersion and
        /// DotNetAgentVersion must be set before calling.
        /// </summary>
        public bool UseDotNetAgent()
        {
            VersionNumber serverVersion = new VersionNumber(ServerVersion);
            return this.IsDotNetAgent(serverVersion);
        }

        public bool IsDotNetAgent(VersionNumber version)
        {
            // Example: with DotNetAgentVersion 2.0, a version of 2.0 or above yields true and 1.9
            // yields false.
            VersionNumber minVersion = new VersionNumber(this.DotNetAgentVersion);
            // return true if : MinVer <= ver (ie. ver is NOT less than min ver)
            return !VersionNumber.GreaterThan(minVersion, version, false);
        }
        private const String HoldFileExtension = ".hold";

        public FileInfo GetAgentInstallerFilePath(String root, String installerName)
        {
            // Plain concatenation with no separator handling, so root must end with a directory
            // separator: root D:\pkg\ and installerName agent.msi give D:\pkg\agent.msi.hold. The
            // FileInfo is only a path object, and the file need not exist.
            String file = root + installerName + HoldFileExtension;
            return new FileInfo(file);
        }

    }

    /// <summary>
    /// The constructor defaults the two thresholds to five and three minutes; nothing here relates
    /// one to the other.
    /// </summary>
    [Serializable]
    public class CoreStatusColumnConfiguration : XmlSerializerBase
    {
        public TimeSpan LastReportedTimeThreshold { get; set; }
        public TimeSpan RefreshStatusThreshold { get; set; }

        public CoreStatusColumnConfiguration()
        {
            LastReportedTimeThreshold = TimeSpan.FromMinutes(5);
            RefreshStatusThreshold = TimeSpan.FromMinutes(3);
        }
    }

    /// <summary>
    /// Name and thumbprint start as empty strings rather than null, so string calls on a fresh
    /// instance do not throw.
    /// </summary>
    [Serializable]
    public class CertificateConfiguration : XmlSerializerBase
    {
        public String Name { get; set; }
        public String Thumbprint { get; set; }

        public CertificateConfiguration()
        {
            Name = String.Empty;
            Thumbprint = String.Empty;
        }
    }

    /// <summary>
    /// Has no constructor, so every flag starts false, PageSize and PortNumber start at 0, and the
    /// strings start as null.
    /// </summary>
    [Serializable]
    public class WebConsoleConfiguration : XmlSerializerBase
    {
        public bool Created { get; set; }
        public bool Enable { get; set; }
        public bool Mapped { get; set; }
        public string SiteName { get; set; }
        public string URL { get; set; }
        public int PageSize { get; set; }
        public int PortNumber { get; set; }
        public bool MustLogin { get; set; }
        public bool IncludeWorkstationsInURL { get; set; }
        public bool ShowAllManagedWorkstations { get; set; }
        public bool WakeupApiEnabled { get; set; }
        public string WakeupApiURL { get; set; }
        public bool WakeupApiMapped { get; set; }
        public bool AspNetEnabled { get; set; }
    }

    [Serializable]
    public class AlertsConfiguration : XmlSerializerBase
    {
        public int AlertsRDBExpiryDays { get; set; }        
        public bool AlertsEnabled { get; set; }
        public int AlertsODBExpiryDays { get; set; }
        
        [Obsolete("This property is obsolete, and should not be used.  It will not be saved in the config file, and the value will always default to \"true\".", false)]
        public bool EnableAlertsUserInterface { get; set; }
        public bool EnableAlertEmailNotification { get; set; }
        public TimeSpan AlertsEmailThrottleMS { get; set; }
    }

    [Serializable]
    public class SmtpServerConfiguration : XmlSerializerBase
    {
        public string SmtpServerName { get; set; }
        public int SmtpPort { get; set; }
        public bool UseSSL { get; set; }
        public string SmtpUser { get; set; }
        public string SmtpPassword { get; set; }
    }

    [Serializable]
    public class CoreEtlConfiguration : XmlSerializerBase
    {
        public int WorkstationEtlMinimumFrequencyMs { get; set; }
    }

    [Serializable]
    public class WorkstationNotificationsConfiguration : XmlSerializerBase
    {
        public bool SaveCustomMessage { get; set; }
        public string CustomMessage { get; set; }
    }

    /// <summary>
    /// Both parallel thread bounds start at 0, and this class does not compare them.
    /// </summary>
    [Serializable]
    public class UpdateWindowsConfiguration : XmlSerializerBase
    {
        public bool PreRebootRequired { get; set; }
        public bool PostRebootRequired { get; set; }
        public bool UseWsusServer { get; set; }
        public string WsusServerAddress { get; set; }
        public string WsusTargetGroup { get; set; }
        public int MinParallelThreads { get; set; }
        public int MaxParallelThreads { get; set; }
        public TimeSpan TaskTimeOut { get; set; }
   }

    /// <summary>
    /// Only AlertLastFireTime gets a constructor default, a new empty dictionary; the DateTime
    /// fields start at DateTime.MinValue and the percentages at 0.
    /// </summary>
    [Serializable]
    public class CoreAlertsConfiguration : XmlSerializerBase
    {
        public TimeSpan SqlExpressNearCapacityDetectFrequency { get; set; }

        public TimeSpan SqlExpressNearCapacityAlertScheduleTime { get; set; }
        public TimeSpan LowDiskSpaceAlertScheduleTime { get; set; }
        public TimeSpan EmailFailureAlertSceduleTime { get; set; }
        public int AllowedMaxDiskUsagePercent { get; set; }
        public int AllowedMaxCapacityOfExpressDatabaseInPercent { get; set; }

        public Dictionary<string, string> AlertLastFireTime { get; set; }

        public DateTime FailedEmailAlertLastFireTime { get; set; }
        public DateTime SqlExpressNearCapacityAlertLastFireTime { get; set; }

        public CoreAlertsConfiguration()
        {
            this.AlertLastFireTime = new Dictionary<string, string>();
        }
    }

    [Serializable]
    public class MgrResultCodes
    {
        public EPackageManagerErrorCodes MgrErrCode { get; set; }
        public Int32 ExeErrCode { get; set; }

        public MgrResultCodes()
        { }
    }

    /// <summary>
    /// Cannot change after construction, because every property has a private setter and the only
    /// constructor takes all three values.
    /// </summary>
    [Serializable]
    public class WebConsoleInstallResult
    {
        public WebConsoleInstallResult(EModuleType moduleType, Int32 exeErrCode, EPackageManagerErrorCodes mgrError)
        {
            this.Module = moduleType;
            this.ExeProcessError = exeErrCode;
            this.ManagerError = mgrError;
        }

        /// <summary>
        /// True only when the exit code is 0 and the manager reports OK; exit code 0 with any other
        /// manager code gives false, as does a nonzero exit code with OK.
        /// </summary>
        public bool Succeeded { get { return this.ExeProcessError == 0 && this.ManagerError == EPackageManagerErrorCodes.OK; } }
        public EModuleType Module { get; private set; }
        public EPackageManagerErrorCodes ManagerError { get; private set; }
        public Int32 ExeProcessError { get; private set; }
    }

}
