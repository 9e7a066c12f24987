/*
 * Numbers the events reported about protection, logging, stealth, input, license and uninstall
 * state, each tied by a DescriptionAttribute to a string tag. EMode and EModeStates pair a setting
 * with the state it is in. Each topic has its own block of hundreds, and a member without a value
 * takes the previous value plus one. For example, ProtectionDisabled is 1101 and TEModeEnabled is
 * 1103, so inserting a member inside a block shifts every later implicit value there.
 */
using System;
using System.ComponentModel;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public enum EAntiExecutableEvent
    {
        [Description("tag_ahi_ProtectionEnabled")]
        ProtectionEnabled = 1100,

        [Description("tag_ahi_ProtectionDisabled")]
        ProtectionDisabled,

        [Description("tag_ahi_MaintenanceEnabled")]
        MaintenanceEnabled,

        [Description("tag_ahi_TEModeEnabled")]
        TEModeEnabled,

        [Description("tag_ahi_LoggingEnabled")]
        LoggingEnabled = 1200,

        [Description("tag_ahi_LoggingDisabled")]
        LoggingDisabled,

        [Description("tag_ahi_StealthModeEnabled")]
        StealthModeEnabled = 1300,

        [Description("tag_ahi_StealthModeDisabled")]
        StealthModeDisabled,

        [Description("tag_ahi_KeyboardMouseEnabled")]
        KeyboardMouseEnabled = 1400,

        [Description("tag_ahi_KeyboardMouseDisabled")]
        KeyboardMouseDisabled,

        [Description("tag_ahi_License_Invalid")]
        License_Invalid = 1500,

        [Description("tag_ahi_License_Expired")]
        License_Expired,

        [Description("tag_ahi_License_Eval")]
        License_Eval,

        [Description("tag_ahi_License_Full")]
        License_Full,

        [Description("tag_ahi_License_Subscription")]
        License_Subscription,

        [Description("tag_ahi_License_SubscriptionEval")]
        License_SubscriptionEval,

        [Description("tag_ahi_License_NotForResale")]
        License_NotForResale,

        [Description("tag_ahi_License_SubscriptionNotForResale")]
        License_SubscriptionNotForResale,

        [Description("tag_ahi_Uninstalled")]     
        Uninstalled = 1600,

        /// <summary>
        /// These four codes are set explicitly far below the 1100-based blocks, so they do not
        /// follow the block numbering.
        /// </summary>
        [Description("tag_ahi_ConfigChange_Succeeded")]
        ConfigChange_Succeeded = 106,
        
        [Description("tag_ahi_WLOrReScan_Succeeded")]
        WLOrReScan_Succeeded = 107,
        [Description("tag_ahi_BlackListChange")]
        BlackListChange_Succeeded = 137,
        [Description("tag_ahi_ReScan_Failed")]
        ReScan_Failed = 147,
        /// <summary>
        /// The explicit 1508 follows License_SubscriptionNotForResale (1507), so a license member
        /// added before this line would also get 1508 and duplicate it.
        /// </summary>
        [Description("tag_ahi_Maintenance_Mode_Found_Files")]        
        Maintenance_Mode_Found_Files = 1508,
        
        [Description("tag_ahi_Files_Added_To_LocalControlList")]        
        Files_Added_To_LocalControlList = 1509,
        [Description("tag_ahi_EmptyString")]
        EmptyString = 1700,

        [Description("tag_ahi_RestartRequired")]
        RestartRequired = 1800       
    }

    enum EMode
    {
        eAlerts = 1000,
        /// <summary>
        /// Implicit values run from 1001 for eKeyboardMouse to 1004 for eStealthMode.
        /// </summary>
        eKeyboardMouse,
        eLogging,
        eProtection,
        eStealthMode
    };

    enum EModeStates
    {
        eDisable = 2000,
        eEnable = 2001,
        /// <summary>
        /// 2002 is skipped, and eInvalid sits apart at -100.
        /// </summary>
        eMaintenance = 2003,
        eTEMode = 2004,
        eInvalid = -100
    };
}
