/*
 * Holds the state of a loadin that plugs into a host console: the status items tracked per
 * machine, registered actions and icons, policy and configuration objects, privileges, groups and
 * alert models. The constructor sets up tracing and the resource manager, runs loadin
 * initialization and task upgrade, then installs product-tagged console and server configuration
 * objects that the typed properties later cast back. AddStatusItems first creates one identifier
 * per state value, then pairs each identifier with display options, caption, type and length in a
 * freshly built list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.GenericControls;
using Obvilix.Console.Mmc;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.MMC.AntiExecutable.Resources;
using System.Globalization;
using Obvilix.Console.MMC.AntiExecutable.SharedLoadinForm;
using System.ComponentModel;
using System.Threading;
using System.Text;
using System.Xml.Serialization;
using System.Reflection;
using System.Management;
using System.Data;
using System.Security.Permissions;
using System.Security.Principal;
using System.ServiceModel.Channels;
using System.Net.NetworkInformation;
using System.Data.SqlClient;


namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AntiExecutableLoadin : Loadin, IActionHandler
    {
        private List<ActionInfo> m_antiExecutableActions;
        private List<IconInfo> m_antiExecutableProductIcons;
        private List<IconInfo> m_antiExecutableActionIcons;
        private ProductInfo m_antiExecutableLoadinInfo;
        /// <summary>
        /// These two flags start as true, unlike the other boolean fields here, which keep the
        /// default false.
        /// </summary>
        private bool m_bShowTEMWarningDlg = true;
        private bool m_bShowTEMToDoDlg = true;
        private List<StatusItemInfo> m_antiExecutableStateVariables;
        private HelpContexts m_helpContexts;
        private string m_helpFilepath;
        /// <summary>
        /// Starts as an empty string rather than null, so string members can be called on it before
        /// any policy name is stored.
        /// </summary>
        private string m_currSelectedPolicyName = "";
        private StatusItemId m_sidAeLicense;
        private StatusItemId m_sidAeLogging;
        private StatusItemId m_sidAeMouseKeyboard;
        private StatusItemId m_sidAeStealth;
        private StatusItemId m_sidAeProtection;
        private StatusItemId m_sidVersion;
        private StatusItemId m_sidDeepFreezeStatus;
        private StatusItemId m_sidDFCompatibility;
        private StatusItemId m_sidFAVCompatibility;
        private StatusItemId m_sidLicenseKey;
        private StatusItemId m_sidAeStatusFlags;
        private StatusItemId m_sidAeLastEvent;
        private StatusItemId m_sidAePolicyId;
        private StatusItemId m_sidAePolicyTimeStamp;

        private Tracing m_tracer;
        private INetworkCommunication m_WmiHelper;

        // Configuration (settings) related
        private AEConfigUI m_AEConfigDlg;
        private AELoadinSettings m_AELoadinSettings;
        /// <summary>
        /// Created at declaration, so it exists before the constructor body runs; it uses the
        /// default case-sensitive string comparer, so "Lab" and "lab" would be two separate policy
        /// entries.
        /// </summary>
        private Dictionary<string, PolicySettings> _PolicyNameToSettings = new Dictionary<string, PolicySettings>();

        /// <summary>
        /// The explicit cast throws InvalidCastException if the base ConsoleConfiguration holds
        /// another type, and yields null if it is null; the constructor assigns an
        /// AEConsoleConfiguration.
        /// </summary>
        private AEConsoleConfiguration m_aeConsoleConfiguration
        {
            get { return (AEConsoleConfiguration)ConsoleConfiguration; }
        }

        /// <summary>
        /// Same pattern as above for ServerConfiguration, which the constructor sets to an
        /// AEServerConfiguration.
        /// </summary>
        private AEServerConfiguration m_aeServerConfiguration
        {
            get { return (AEServerConfiguration)ServerConfiguration; }
        }

        #region Action Approvals

        ActionInfo m_AEReportActionInfo;
        ActionInfo m_exportAEReportAction;
        ActionInfo m_ManageCentralList;
        ActionInfo m_NewPolicyAction;
        ActionInfo m_policyControlCenterAction;
        ActionInfo m_policyViewControlCenterAction;
        ActionInfo m_CopyPolicyAction;
        ActionInfo m_RenamePolicyAction;
        ActionInfo m_DeletePolicyAction;
        ActionInfo m_ImportPolicyAction;
        ActionInfo m_ImportPolicyActionForPowerUser;
        ActionInfo m_ExportPolicyAction;

        #endregion

        #region AntiExecutable Wks Filters Data

        /// <summary>
        /// Keyed by FilterMatchReason, so it holds at most one string per reason.
        /// </summary>
        private Dictionary<FilterMatchReason, String> m_filterMatchIcons;

        #endregion

        private bool m_platformImplementsLockKbmImmediate = false;
        private AEDBHandler m_AEDBHandler = null;
        /// <summary>
        /// Fully qualified because both System.Threading and System.Windows.Forms are imported and
        /// each declares a Timer type.
        /// </summary>
        private System.Threading.Timer m_syncWksSettingsProcTimer;
        /// <summary>
        /// Constructor for the AE Loadin
        /// </summary>
        public AntiExecutableLoadin(CultureInfo localeToUse, bool bAllowUI)
            : base(localeToUse, bAllowUI)
        {
            // Add tracing 
            m_tracer = new Tracing("AntiExecutableLoadin", "AntiExecutableLoadin");

            // Points the resource manager at this assembly's resource set; AddStatusItems reads
            // its column captions through AEResourceManager, so those lookups depend on this call
            // having run.
            AEResourceManager.Initialize("Obvilix.Console.MMC.AntiExecutable.AEResources", GetType().Assembly);


            m_WmiHelper = null;

            InitializeLoadin();
            UpgradeTasksData();

            // Each configuration is stamped with the product id before being assigned to the base,
            // and the typed properties above cast back to exactly these types.
            AEConsoleConfiguration consoleConfig = new AEConsoleConfiguration();
            consoleConfig.Product = AELoadinConstants.AEProductId;
            ConsoleConfiguration = consoleConfig;

            AEServerConfiguration serverConfig = new AEServerConfiguration();
            serverConfig.Product = AELoadinConstants.AEProductId;
            ServerConfiguration = serverConfig;

            // Runs only after both configurations are in place, as the last setup step before the
            // connection fields are reset.
            MigrationHelper migHelper = new MigrationHelper(ProductInfo);
            migHelper.RestoreFCC24Tasks();
            // Both connection fields end construction as empty strings rather than null.
            _ConnectedUserName = "";
            _ConnectedServerId = "";
        }

        private List<Privilege> m_definedAEPrivileges;
        private List<PrivilegeGroup> m_defaultPrivilegeGroups;
        private ReassignPolicyDlg m_ReassignPolicyDlg;
        private Privilege m_privCanViewProperties;
        private Privilege m_privCanEditProperties;

        private GroupInfo m_grpInfoWks;
        private GroupInfo m_InstalledgroupInfo;

        private List<GroupInfo> m_groupInfo;

        /// <summary>
        /// The setter replaces the list reference itself; callers holding the old list keep it
        /// unchanged.
        /// </summary>
        private List<GroupInfo> Groups
        {
            get { return m_groupInfo; }
            set { m_groupInfo = value; }
        }

        ServiceHost RDBServiceHost;
        PolicyManager _PolicyManager;
        private EventFilter _EventFiler;
        private object _EtlLock;
        private GroupId _UnInitializedWorkstationsGroupId;
        private bool _EmptyCCLNotificationShown;
        private string _ConnectedUserName;
        private string _ConnectedServerId;
        private bool _MigrationInProgress;

        /// <summary>
        /// The identifiers must be assigned before the list is built, because each StatusItemInfo
        /// is constructed from the current field value; building the list first would pass
        /// unassigned identifiers.
        /// </summary>
        private void AddStatusItems()
        {
            // And define our own product-specific Status Item Ids
            m_sidAeStealth =
               new StatusItemId(AELoadinConstants.AEProductId, "StealthMode");
            m_sidAeProtection =
               new StatusItemId(AELoadinConstants.AEProductId, "Protection");
            m_sidAeLogging =
               new StatusItemId(AELoadinConstants.AEProductId, "Logging");
            m_sidAeLicense =
               new StatusItemId(AELoadinConstants.AEProductId, "License");
            m_sidAeMouseKeyboard =
               new StatusItemId(AELoadinConstants.AEProductId, "KeyboardMouse");
            m_sidVersion =
               new StatusItemId(AELoadinConstants.AEProductId, "Version");
            m_sidDeepFreezeStatus =
                new StatusItemId(AELoadinConstants.AEProductId, "DeepFreezeState");
            m_sidDFCompatibility =
               new StatusItemId(AELoadinConstants.AEProductId, "DFCompatibility");
            m_sidLicenseKey =
              new StatusItemId(AELoadinConstants.AEProductId, "LicenseKey");
            m_sidFAVCompatibility =
                new StatusItemId(AELoadinConstants.AEProductId, "FaveInstalled");
            m_sidAeLastEvent =
                new StatusItemId(AELoadinConstants.AEProductId, "LastEvent");
            m_sidAeStatusFlags =
                new StatusItemId(AELoadinConstants.AEProductId, "StatusFlags");
            m_sidAePolicyId =
                new StatusItemId(AELoadinConstants.AEProductId, "PolicyId");
            m_sidAePolicyTimeStamp =
                new StatusItemId(AELoadinConstants.AEProductId, "PolicyTimeStamp");

            // The list is replaced on every call, so a second call yields the same fourteen
            // entries again, not duplicates appended to the old ones.
            m_antiExecutableStateVariables = new List<StatusItemInfo>();

            // The first six entries, plus PolicyId further down, combine icon view, storage and a
            // list column, and take their captions from resources; Version is added third here
            // although its identifier was created sixth.
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidAeStealth, (StatusItemOptions.ShowInIconView | StatusItemOptions.Storable | StatusItemOptions.ShowInListColumn), AEResourceManager.GetString("tag_wlv_ColumnStealth"), "", "", StatusItemType.Enum, 0));
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidAeProtection, (StatusItemOptions.ShowInIconView | StatusItemOptions.Storable | StatusItemOptions.ShowInListColumn), AEResourceManager.GetString("tag_wlv_ColumnProtection"), "", "", StatusItemType.Enum, 0));
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidVersion, (StatusItemOptions.ShowInIconView | StatusItemOptions.Storable | StatusItemOptions.ShowInListColumn), AEResourceManager.GetString("tag_wlv_ColumnVersion"), "", "", StatusItemType.String, AELoadinConstants.iMaxVersionStringLength));
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidAeLogging, (StatusItemOptions.ShowInIconView | StatusItemOptions.Storable | StatusItemOptions.ShowInListColumn), AEResourceManager.GetString("tag_wlv_ColumnLogging"), "", "", StatusItemType.Enum, 0));
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidAeLicense, (StatusItemOptions.ShowInIconView | StatusItemOptions.Storable | StatusItemOptions.ShowInListColumn), AEResourceManager.GetString("tag_wlv_ColumnLicenseType"), "", "", StatusItemType.Enum, 0));
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidAeMouseKeyboard, (StatusItemOptions.ShowInIconView | StatusItemOptions.Storable | StatusItemOptions.ShowInListColumn), AEResourceManager.GetString("tag_wlv_ColumnMouseKeyboard"), "", "", StatusItemType.Enum, 0));
            // Entries without a display flag are storable only; most pass an empty caption, while
            // LicenseKey passes a literal caption instead of a resource string.
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidDeepFreezeStatus, StatusItemOptions.Storable, "", "", "", StatusItemType.Enum, 0));
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidDFCompatibility, StatusItemOptions.Storable, "", "", "", StatusItemType.Enum, 0));
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidLicenseKey, StatusItemOptions.Storable, "LicenseKey", "", "", StatusItemType.String, AELoadinConstants.iMaxLicStringLength));
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidFAVCompatibility, StatusItemOptions.Storable, "", "", "", StatusItemType.Enum, 0));
            // LastEvent is the only entry without Storable; its sole option is appearing in search
            // results.
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidAeLastEvent, (StatusItemOptions.ShowInSearchResults), "", "", "", StatusItemType.Enum, AELoadinConstants.enabledMaxStringLen));
            // Enum entries mostly pass 0 as the last argument, but LastEvent, StatusFlags and
            // PolicyId pass enabledMaxStringLen, while string entries pass their own maximum
            // lengths.
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidAeStatusFlags, (StatusItemOptions.Storable), "", "", "", StatusItemType.Enum, AELoadinConstants.enabledMaxStringLen));
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidAePolicyId, (StatusItemOptions.ShowInIconView | StatusItemOptions.Storable | StatusItemOptions.ShowInListColumn), AEResourceManager.GetString("tag_wlv_ColumnPolicy"), "", "", StatusItemType.Enum, AELoadinConstants.enabledMaxStringLen));
            // PolicyTimeStamp reuses the policy column caption and the longer
            // enabledMaxStringLen50 limit, though it carries no display flag.
            m_antiExecutableStateVariables.Add(new StatusItemInfo(m_sidAePolicyTimeStamp, (StatusItemOptions.Storable), AEResourceManager.GetString("tag_wlv_ColumnPolicy"), "", "", StatusItemType.String, AELoadinConstants.enabledMaxStringLen50));
        }

        #region AE Load in Server-side Alert Model Data

        /// <summary>
        /// Keyed by AlertModelId, so each identifier maps to one alert model.
        /// </summary>
        Dictionary<AlertModelId, AlertModel> m_AntiExecutableAlertModels;
        AlertModel m_LicenseAlertModel;

        #endregion

        private AlertModelManager m_AlertModelManager;
        /// <summary>
        /// Starts as null until a service instance is assigned.
        /// </summary>
        private RDBService _RDBService = null;

    }
}
