/*
 * Numeric codes for the events the agent reports, grouped by hundreds: 1200s for power and session
 * changes, 1300s for the service lifecycle, and 1400s for console switching and credential
 * changes. Each Description carries a text tag key rather than display text, and the Serializable
 * attribute lets the values cross serialization boundaries. The Unknown, bound and LDAP members
 * fall outside those groups.
 */
using System;
using System.ComponentModel;

namespace Obvilix.Core
{
    [Serializable]
    public enum ECoreAgentEvent
    {
        [Description("tag_cl_EwiEvent_Unknown")]
        EwiEvent_Unknown = 0,

        /// <summary>
        /// Lower bound of the reported range. It sits below the first real code, 1200, and has no
        /// Description.
        /// </summary>
        EwiEvent_LowerBound = 1000,

        // Workstation Reboot/Shutdown/Sleep etc. events
        [Description("tag_cl_EwiEvent_AboutToStandbyOrHibernate")]
        EwiEvent_AboutToStandbyOrHibernate = 1200,
        [Description("tag_cl_EwiEvent_Wokeup")]
        EwiEvent_Wokeup = 1201,
        [Description("tag_cl_EwiEvent_AboutToStandby")]
        EwiEvent_AboutToStandby = 1202,
        [Description("tag_cl_EwiEvent_FailedToStandby")]
        EwiEvent_FailedToStandby = 1203,
        [Description("tag_cl_EwiEvent_AboutToHibernate")]
        EwiEvent_AboutToHibernate = 1204,
        [Description("tag_cl_EwiEvent_FailedToHibernate")]
        EwiEvent_FailedToHibernate = 1205,
        [Description("tag_cl_EwiEvent_AboutToShutdown")]
        EwiEvent_AboutToShutdown = 1206,
        [Description("tag_cl_EwiEvent_FailedToShutdown")]
        EwiEvent_FailedToShutdown = 1207,
        [Description("tag_cl_EwiEvent_AboutToLogoffUser")]
        EwiEvent_AboutToLogoffUser = 1208,
        [Description("tag_cl_EwiEvent_ResumeFromStandby")]
        EwiEvent_ResumeFromStandby = 1209,
        [Description("tag_cl_EwiEvent_ResumeFromHibernate")]
        EwiEvent_ResumeFromHibernate = 1210,
        [Description("tag_cl_EwiEvent_ResumeFromStandbyOrHibernate")]
        EwiEvent_ResumeFromStandbyOrHibernate = 1211,
        /// <summary>
        /// Uses the same tag as EwiEvent_AboutToShutdown, so both codes resolve to the same text
        /// key.
        /// </summary>
        [Description("tag_cl_EwiEvent_AboutToShutdown")]
        EwiEvent_SystemShutdown = 1212,

        // Service start/stop/install events
        [Description("tag_cl_EwiEvent_ServiceStarted")]
        EwiEvent_ServiceStarted = 1300,
        [Description("tag_cl_EwiEvent_ServiceStopped")]
        EwiEvent_ServiceStopped = 1301,
        [Description("tag_cl_EwiEvent_Uninstall")]
        EwiEvent_Uninstall = 1302,
        [Description("tag_cl_EwiEvent_UninstallFailed")]
        EwiEvent_UninstallFailed = 1303,
        [Description("tag_cl_EwiEvent_Upgrade")]
        EwiEvent_Upgrade = 1304,
        [Description("tag_cl_EwiEvent_UpgradeFailed")]
        EwiEvent_UpgradeFailed = 1305,


        // Switch server related events
        [Description("tag_cl_EwiEvent_LeftForNewConsole")]
        EwiEvent_LeftForNewConsole = 1400,
        [Description("tag_cl_EwiEvent_FailedToSwitchToNewConsole")]
        EwiEvent_FailedToSwitchToNewConsole = 1401,
        [Description("tag_cl_EwiEvent_JoiningFromOtherConsole")]
        EwiEvent_JoiningFromOtherConsole = 1402,
        [Description("tag_cl_EwiEvent_JoinedFromOtherConsole")]
        EwiEvent_JoinedFromOtherConsole = 1403,
        [Description("tag_cl_EwiEvent_JoinFromOtherConsoleAborted")]
        EwiEvent_JoinFromOtherConsoleAborted = 1404,

        // Credential Update Events
        [Description("tag_cl_EwiEvent_ChangedCredentials")]
        EwiEvent_ChangedCredentials = 1405,
        [Description("tag_cl_EwiEvent_ChangeCredentialsFailed")]
        EwiEvent_ChangeCredentialsFailed = 1406,

        /// <summary>
        /// Upper bound, one above the highest reported code, 1406. Like the lower bound it has no
        /// Description.
        /// </summary>
        EwiEvent_UpperBound = 1407,

        /// <summary>
        /// The last event that 026's WksManagement selects for its NewLDAP state. No agent reports
        /// it, so it stands outside the agent's bounds above.
        /// </summary>
        EVENT_LDAP_WACTIVATE = 1500,
    }
}
