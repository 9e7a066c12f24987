using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// ActionAttributes enumerates each a combination of individual Attributes.
    /// </summary>
    [Flags]
    public enum ActionAttributes
    {
        /// <summary>
        /// Bit 0x0001 has no member; the flags start at 0x0002.
        /// </summary>
        None = 0,
        Visible = 0x0002,  // action is visible in a node's action view or the console-at-top menu
        SingleWorkstationAction = 0x0004,  // action appears in the action view when exactly one workstation is selected 
        MultiWorkstationAction = 0x0008,  // action appears in the action view when multiple workstations are selected 
        CanRunImmediate = 0x0010, // action can be run (either right away or scheduled for later)
        CanBeScheduled = 0x0020, // action can be configured for later (i.e. schedule) execution
        /// <summary>
        /// Out of numeric order. After PerformReboot and this value, the next free bit is 0x40000.
        /// </summary>
        CanBeScheduledSingleTimeOnly = 0x20000, // action can only be scheduled once (UI can hide recurring schedule option)
        RequiresConfiguration = 0x0040, // action can only be run if it is constructed with non-null action paramaters (this may replace CanRunImmediate)
        ManagedWorkstationAction = 0x0080,       // Action applies to Managed Workstations
        UnmanagedWorkstationAction = 0x0100,     // Action applies to Unmanaged Workstations
        DoubleWorkstationAction = 0x0200,    // action appears in the action view when exactly one or two workstations are selected
        SeparatorAbove = 0x0400, // UI adds Separator above menu item - cannot use on TaskView/TaskPad for Windows XP as it produces incorrect rendering
        SeparatorBelow = 0x0800, // UI adds Separator below menu item - cannot use on TaskView/TaskPad for Windows XP as it produces incorrect rendering
        InstallApplication = 0x1000, // action add reference count to the Install application feature
        /// <summary>
        /// 0x3000 includes the InstallApplication bit 0x1000, so HasFlag(InstallApplication) is
        /// also true for trusted installs; test InstallTrustedApplication first. Bit 0x2000 is
        /// taken by this value and cannot serve a new flag.
        /// </summary>
        InstallTrustedApplication = 0x3000/* InstallApplication */, // action adds reference count to the Trusted Application feature
        UninstallApplication = 0x4000, // action subtracts reference count from the Install application feature
        DoesNotRequireLatestAgent = 0x8000, // action can run in old agents
        PerformReboot = 0x10000, // action may reboot the target workstation. will display dialog to warn user. will allow reboot to be cancelled.

        // The names the loadins, the task processor and the server configuration use for the attributes above.
        SingleSelect = SingleWorkstationAction,
        DirectExecution = CanRunImmediate,
        DisplayInToolbar = Visible,
        Interactive = RequiresConfiguration, // the user supplies the action's parameters through the action's own UI
        Install = InstallApplication,
        IsAgentInstallAction = InstallApplication,
        Uninstall = UninstallApplication,
        IsAgentUninstallAction = UninstallApplication,
        IsReboot = PerformReboot,

        // The attributes below take the free bits 0x40000 up to the sign bit, then 0x0001. No bit is left free after them.
        CanValidate = 0x40000, // the task processor validates the file that a remote launch runs
        ThawWorkstation = 0x80000, // action thaws a frozen workstation
        DisableProtection = 0x100000, // set by the task processor on actions of loadins too old to disable protection themselves
        DisplayConfirmationBeforeActing = 0x200000, // UI asks for confirmation instead of showing the schedule dialog
        LifetimeOneSec = 0x400000, // agent push/uninstall that reboots: runs at once with a one second lifetime
        DataRetrieval = 0x800000, // action only reads data; loadins always let it through
        RequireAEInstalled = 0x1000000, // checked against the product's install state before the action runs
        RequireAEUnInstalled = 0x2000000, // checked against the product's install state before the action runs
        RequiresPassword = 0x4000000, // action asks for the product's password
        DependsOnVersion = 0x8000000, // action is offered according to the product version on the workstation
        ServiceDitributed = 0x10000000, // action is sent out by the service to the workstations
        PolicyTemplateTool = 0x20000000, // action works on policy templates rather than on workstations
        Optional = 0x40000000, // action is offered but not required
        Background = unchecked((int)0x80000000), // action runs in the background; the sign bit, so combinations with it are negative
        AvailabilityTriggered = 0x0001, // action runs when the workstation becomes available
    }

    /// <summary>
    /// Not marked [Flags], so each value is a single choice. None (5) is distinct from Invalid (0),
    /// and Any (6) allows every region.
    /// </summary>
    public enum ActionMenu
    {
        Invalid = 0,
        Basic = 1, // Appropriate for Typical actions that appear in the Top-level context menu, scope-view context menu, and action view, and also corresponding entries in the Action region menu.
        Report = 2,  // Appropriate for Report actions that appear in Report scope-view context menu, Report-view context menu and also corresponding entries in the Action region menu.
        Configuration = 3, // Appropriate for Configuration actions that appear in Configuration scope-view context menu, Configuration-view context menu and also corresponding entries in the Action region menu.
        AdvancedConfiguration = 4, // Appropriate for Configuration actions that appear in Configuration scope-view context menu, Configuration-view context menu and also corresponding entries in the Action region menu.
        None = 5, // menu should not be used
        Any = 6,  // Action can appear in any region.

        // The names the loadins use for the menus above.
        ContextMenu = Basic,
        SelectedView = Report,
        IdleView = None,
        ActionsPane = 7, // Actions pane of the selected node
        NowOnly = 8 // Action runs at once and cannot be scheduled
    }

    /// <summary>
    /// ActionMenuRegion is used to indicate in what region of the console an action can be applied.
    /// </summary>
    public enum ActionMenuRegion
    {
        Any = 0, // custom action that appears in all regions
        Top = 1, // the 'Action' menu that appears at the top of the Console UI
        Middle = 2, // middle section of the 'Action' menu that appears at the top of the Console UI
        Bottom = 3 // bottom section of the 'Action' menu that appears at the top of the Console UI
    }

    public enum ActionLogEntryType
    {
        Started = 0,
        Progressed = 1,
        Completed = 2,
        Aborted = 3,
        Rejected = 4
    }

    public enum ConsoleNode
    {
        Invalid = 0,
        DefaultNode = 1,
        ConsoleRootScopeNode = 2,
        WorkstationsScopeNode = 3,
        UserGroupsScopeNode = 4,
        SelectedWorkstationResultNode = 5,
        SelectedWorkstationsResultNodes = 6,
        TasksScopeNode = 7,
        ScheduledScopeNode = 8,
        ActiveScopeNode = 9,
        HistoryScopeNode = 10,
        HistorySortScopeNode = 11,
        ProductTaskScopeNode = 12,
        ProductTaskDetailsScopeNode = 13,
        ProductTaskResultNode = 14,
        ReportsScopeNode = 15,
        ProductReportScopeNode = 16,
        NetNeighbourhoodScopeNode = 17,
        LdapConnectionsScopeNode = 18,
        ManagedWorkstationsScopeNode = 19,
        DiscoveredWorkstationsScopeNode = 20,
        EditScheduledTask = 21,
        CoreServerNode = 22,
        ProductSpecificScopeNode = 23,
        CertificateLearnMore = 24,
        CoreSetup = 25,
        ManageUsersAndRoles = 26,
        AlertsScopeNode = 27,
        AlertsByAgeScopeNode = 28,
        AlertsByProductScopeNode = 29,
        AlertsByStatusScopeNode = 30,
        AlertsBySeverityScopeNode = 31,
        SelectedAlertResultNode = 32,
        SelectedAlertsResultNodes = 33,
        RemoteLaunchLearnMore = 34,
        UpdateWindowsLearnMore = 35,

        // The names the loadins use for the nodes above.
        Computer = SelectedWorkstationResultNode,
        Workstation = SelectedWorkstationsResultNodes,
        ManageWorkstations = ManagedWorkstationsScopeNode,
        Reports = ReportsScopeNode,
        ManagementConsole_Reporting = ReportsScopeNode,
        Report = ProductReportScopeNode,
        Tag = 36,
        AddWorkstations = 37, // help topic: adding workstations to a task
        TaskSchedulerWindow = 38, // help topic: the task scheduler window
    }

    /// <summary>
    /// Constants used to indicate the days of the week.
    /// Normally used to construct a RepeatTrigger.
    /// May be used to express Sun though Sat;  also Mon-Fri, and AllDays.
    /// Be sure to embrace these using (DaysOfTheWeek)(int) when neccesary.
    /// </summary>
    [Flags]
    public enum DaysOfTheWeek : short
    {
        /// <summary>
        /// Each day is its own bit. Monday through Friday is 2+4+8+16+32 = 62, and AllDays is 127.
        /// </summary>
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        AllDays = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday
    }

    [Flags]
    public enum EDisplayOptions
    {
        none = 0x0000,
        doNotShowInScheduled = 0x0001,
        doNotShowInActive = 0x0002,
        doNotShowInHistory = 0x0004,

        // The names the task processor and the loadins use for the options above.
        HideFromActive = doNotShowInActive,
        HideTaskPassedIcon = doNotShowInScheduled,
        HideTaskInProgressIcon = doNotShowInActive,
        HideTaskCompletedIcon = doNotShowInHistory,
        HideFromProcessingListsBecauseNoActiveWorkstations = 0x0008,
        ShowOnlyExecutingStatus = 0x0010,
        ShowOnlyCompletedStatus = 0x0020,
        WorkstationsPercentComplete = 0x0040, // progress is shown as a percentage of the workstations
        Loadin = 0x0080, // task was created by a loadin
        HideTaskProperties = 0x0100 // no schedule dialog when the task is queued
    }

    public enum EEmailClientStatus
    {
        invalid = 0,
        setupAndReadyToGo = 1,
        notInstalled = 2,
        uninstalled = 3
    }

    [Flags]
    public enum EEmailMessageStatus
    {
        /// <summary>
        /// No member has the value zero, so a message in none of these states has no named value.
        /// </summary>
        Unread = 0x01,
        ReceiptRequested = 0x02,
        Sent = 0x04
    }

    public enum EObvilixDataLocation
    {
        ObvilixTemporary = 0,
        ObvilixPermanent = 1,
        eCommonAppData = 2,
        WksInstallationFolder = 3
    }

    public enum EFileManagerLocation
    {
        ObvilixTemp = 0,
        ObvilixPermanent = 1,
        Temp = ObvilixTemp,
        TempFolder = ObvilixTemp
    }

    enum EPromptTime
    {
        BeforeCreateAndConfigure = 0,
        DuringEnqueueTask = 1
    }

    public enum ERecipientType
    {
        Addressee = 0,
        Cc = 1,
        Bcc = 2,
        Originator = 3
    }

    public enum EReleaseType
    {
        Invalid = 0,
        Shipping = 1,
        Trial = 2,
        Beta = 3,
        Public = Shipping
    }

    public enum EReportState
    {
        CheckedOut = 0,
        CheckedIn = 1,
        NOT_CHECKED_IN = CheckedOut,
        CHECKED_IN = CheckedIn
    }

    [Flags]
    public enum ETaskEventType
    {
        invalid = 0x0000,
        newTask = 0x0001,
        statusChange = 0x0002,
        tenseChange = 0x0004,
        taskStarted = 0x0008,
        taskInProgress = 0x0010,
        taskFinished = 0x0020,
        taskDeleted = 0x0040,
        taskCancelled = 0x0080,
        taskRenamed = 0x0100,
        taskExpired = 0x0200,
        taskScheduleChanged = 0x0400,
        taskWorkstationListChanged = 0x0800,
        completedAvailableWorkstations = 0x1000,
        allOnlineWorkstationsCompleted = 0x2000,
        noAvailableWorkstations = 0x4000,
        eRemovedFromActive = 0x8000, // task leaves the active list; the last bit inside all
        /// <summary>
        /// all is 0xFFFF, covering bits 0-15, and the named events use bits 0-14. A flag added
        /// above 0x8000 would fall outside all.
        /// </summary>
        all = 0xFFFF,

        // The names the task processor, its subscribers and the console use for the events above.
        NONE = invalid,
        All = all,
        Created = newTask,
        EAssigningTask = newTask,
        StateChanged = statusChange,
        StatusChangeToNonTerminal = statusChange,
        TenseChanged = tenseChange,
        eActive = tenseChange,
        eStarted = taskStarted,
        eUpdate = taskInProgress,
        Task_Progress_Changed = taskInProgress,
        eFinished = taskFinished,
        TaskFinished = taskFinished,
        TaskCompleted = taskFinished,
        ActionResult = taskFinished,
        eDeleted = taskDeleted,
        Deleted = taskDeleted,
        EDeletingTask = taskDeleted,
        eTaskCancelled = taskCancelled,
        eModified = taskRenamed,
        eActiveTimeEnded = taskExpired,
        ModifiedSettings = taskScheduleChanged,
        Statistics = taskWorkstationListChanged,
        EUnassigningTask = taskWorkstationListChanged,
        eAvailableWorkstations = completedAvailableWorkstations,
        TaskCurrExpiryTimeUpdate = completedAvailableWorkstations,
        WakeupFailed = completedAvailableWorkstations,
        eCompletedOnlineWorkstations = allOnlineWorkstationsCompleted,
        eNoAvailableWorkstations = noAvailableWorkstations,
        TaskCancelRequested = noAvailableWorkstations,
        WorkstationAssignedActionPersistedFailed = noAvailableWorkstations,
        All_Task_Terminated_States = taskFinished | taskCancelled | taskDeleted | taskExpired | completedAvailableWorkstations | noAvailableWorkstations,

        // Events with no name above, from 0x10000 on (outside all).
        eQueued = 0x10000,
        eRecurrentTaskFired = 0x20000,
        WorkstationCompleted = 0x40000,
        WorkstationRanOffline = 0x80000,
        ExistInCache = 0x100000,
        Modified = 0x200000
    }

    /// <summary>
    /// Returns the status of a remote task execution
    /// </summary>
    [Serializable]
    public enum ETaskProcessStatus
    {
        /// <summary>
        /// Each status carries a Description tag string; a new status needs its own.
        /// </summary>
        [System.ComponentModel.Description("tag_tps_invalid")]
        invalid = 0,
        [System.ComponentModel.Description("tag_tps_queued")]
        queued = 1,
        [System.ComponentModel.Description("tag_tps_processing")]
        processing = 2,
        [System.ComponentModel.Description("tag_tps_waitingForOffline")]
        waitingForOfflineWorkstations = 3,
        [System.ComponentModel.Description("tag_tps_waitingForAvailbleWorkstations")]
        waitingForWorkstationsToBecomeAvailable = 4,

        // The names the task processor uses for the statuses above.
        [System.ComponentModel.Description("tag_tps_invalid")]
        None = invalid,
        [System.ComponentModel.Description("tag_tps_queued")]
        Pending = queued,
        [System.ComponentModel.Description("tag_tps_processing")]
        InProgress = processing,
        [System.ComponentModel.Description("tag_tps_waitingForOffline")]
        OKToReboot = waitingForOfflineWorkstations,
        [System.ComponentModel.Description("tag_tps_waitingForAvailbleWorkstations")]
        Completed = waitingForWorkstationsToBecomeAvailable
    }

    [Serializable]
    enum ETaskScheduleType
    {
        invalid = 0,
        notScheduled = 1,
        oneTime = 2,
        recurrent = 3
    }

    /// <summary>
    /// Returns the Task Tense. Tense is basically the qualitative state of the task. Past, present, future.
    /// </summary>
    [Serializable]
    public enum ETaskTense
    {
        invalid = 0,
        past = 1,
        present = 2,
        future = 3,

        // The names the task processor, the loadins and the console use for the tenses above.
        Completed = past,
        Handled = past,
        PastConclusive = past,
        eInactive = past,
        InProgress = present,
        Running = present,
        eActive = present,
        Present = present,
        Now = present,
        RunNow = present,
        Scheduled = future,
        Future = future,
        Planned = future,
        Saved = future,
        METricDeploy = 4 // task deployed from a loadin's submenu
    }

    /// <summary>
    /// Each state carries a Description tag string. TaskWorkstations.GetSummary counts pending
    /// through cannotRun, so invalid adds only to the total.
    /// </summary>
    public enum EWksState
    {
        [System.ComponentModel.Description("tag_ts_invalid")]
        invalid = 0,
        [System.ComponentModel.Description("tag_ts_pending")]
        pending = 1,
        [System.ComponentModel.Description("tag_ts_active")]
        active = 2,
        [System.ComponentModel.Description("tag_ts_succeeded")]
        succeeded = 3,
        [System.ComponentModel.Description("tag_ts_failed")]
        failed = 4,
        [System.ComponentModel.Description("tag_ts_cannotRun")]
        cannotRun = 5,

        // The names the task processor uses for the states above.
        [System.ComponentModel.Description("tag_ts_pending")]
        Pending = pending,
        [System.ComponentModel.Description("tag_ts_pending")]
        ePending = pending,
        [System.ComponentModel.Description("tag_ts_active")]
        In_Progress = active,
        [System.ComponentModel.Description("tag_ts_active")]
        eRunning = active,
        [System.ComponentModel.Description("tag_ts_succeeded")]
        Successful = succeeded,
        [System.ComponentModel.Description("tag_ts_succeeded")]
        eFinished = succeeded,
        [System.ComponentModel.Description("tag_ts_failed")]
        Failed = failed,
        [System.ComponentModel.Description("tag_ts_failed")]
        eFailed = failed,
    }

    /// <summary>
    /// The low values 0-5 form one number held in bits 0-2, not separate flags. LicenseFull (3)
    /// also passes HasFlag(ListenceRequiredButNotConfigured) and HasFlag(LicenseEvaluation), and
    /// LicenseNotRequired is 0, so mask with 7 and compare.
    /// </summary>
    [Flags]
    public enum ObvilixStatusFlags
    {
        /* Bit 0 - not yet defined. Can be used for additional license status info later on */
        LicenseNotRequired                      = 0<<0, // Example usage is progression_lite where there is no connection to ActivCensus.
        ListenceRequiredButNotConfigured        = 1<<0, // for progression_ultimate, indicates there is no valid progression configuration 
        LicenseEvaluation                       = 2<<0,  // indicates valid trial configuration instead of a production configuration
        LicenseFull                             = 3<<0,  // indicates valid production configuration
        OnlineReseller                          = 4<<0, // Recognized OLR customer
        NotForResale                            = 5<<0, // Not for resale, distribution or sampling
        /// <summary>
        /// Bit 3 is unused. Expiry is its own bit, so it can be set alongside any license value.
        /// </summary>
        LicenseExpired                          = 1<<4,  // indicates there is no license or the license has expired

        /*  Bit 5 -  Indicates if the agent is a debug build or release. (0 if release, 1 if debug). */
        DebugBuild                              = 1<<5,

        /* Bits 6 - Product installation state */
        ProductInstalled                        = 1<<6,

        /* Bit 7 - Product enabled state. */
        ProductEnabled                          = 1<<7,

        /* Bits 8-15 - Technical Mode flags */
        StealthModeEnabled                      = 1<<8,         // signifies the installation is silent, so any user interface functionality is deliberately suppressed.
        LearningAuditMode                       = 1<<9,         // Reserved for Activ Restore, but may be useful for other products
        MaintenanceMode                         = 1<<10,
        ReservedProductMode1                    = 1<<11,
        ReservedProductMode2                    = 1<<12,
        ReservedProductMode3                    = 1<<13,
        ReservedProductMode4                    = 1<<14,
        ReservedProductMode5                    = 1<<15,

        /* Bits (16-20) - Maintenance Mode Operations */

        SupportCentralizedMaintenance           = 1<<16, // Reserved if 0, this feature is not enabled or configured. Console will not send you task commands. If 1, yes
        ReservedMaintenanceMode1                = 1<<17,
        ReservedMaintenanceMode2                = 1<<18,
        ReservedMaintenanceMode3                = 1<<19,
        ReservedMaintenanceMode4                = 1<<20,
        ReservedMaintenanceMode5                = 1<<21,
        Reserved1                               = 1<<22,
        Reserved2                               = 1<<23,
        /* Bits 24-25 Optimization and Performance Reporting */
        Reserved3                               = 1<<24,
        Reserved4                               = 1<<25,

        /* Bits 26-31: Reserved for other application specific information */
        Reserved5                               = 1<<26,
        ReservedProductStatus1                  = 1<<27,
        ReservedProductStatus2                  = 1<<28,
        ReservedProductStatus3                  = 1<<29,
        ReservedProductStatus4                  = 1<<30,
        /// <summary>
        /// 1&lt;&lt;31 is the sign bit. This member equals int.MinValue, -2147483648, and any
        /// combination that includes it is negative.
        /// </summary>
        ReservedProductStatus5                  = 1<<31
    }
}
