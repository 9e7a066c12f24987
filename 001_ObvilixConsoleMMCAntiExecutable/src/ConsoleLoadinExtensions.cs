/*
 * Gives a SqlDataReader a typed column read that turns database NULL into the type's default
 * value, and defines a family of serializable parameter objects for anti-executable task actions.
 * Each parameter class derives from TaskActionParams and passes an action id to the base, either a
 * fixed one or one the caller chooses. Clone is always a copy constructor that hands the source to
 * the base and then copies the class's own fields one by one, so a field added later must also be
 * copied there or clones will lose it. Reference fields such as the configuration object, the
 * connection info and strings are assigned rather than duplicated, so an original and its clone
 * share those objects.
 */
using System;
using System.Data.SqlClient;
using System.ServiceModel;

using Configurations = Obvilix.Console.MMC.AntiExecutable.AEPolicyConstants;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.LoadinServiceExtensions;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public static class SqlDataReaderExtensionMethods
    {
        /// <summary>
        /// Reads the column by name and unboxes it to T. A NULL cell gives default(T): null for
        /// reference types, 0 for int, false for bool. Otherwise the cast must match the stored
        /// type exactly; an int column read as long throws InvalidCastException, while reading it
        /// as int? works. A column name the reader does not have throws from the indexer before any
        /// of this runs.
        /// </summary>
        public static T ColumnValue<T>(this SqlDataReader reader, string columnName)
        {
            object value = reader[columnName];

            // NULL has to be caught here because casting DBNull to a value type T would throw.
            if(value is DBNull)
            {
                return default(T);
            }

            return (T)value;
        }
    } //end of SqlDataReaderExtensionMethods class



    #region Action Params Classes

    /// <summary>
    /// Carries an AEConfiguration for the fixed SetAEConfig action, together with its own task
    /// timeout.
    /// </summary>
    [Serializable]
    class SetAEConfigActionParams : TaskActionParams
    {
        /// <summary>
        /// A public field that starts as an empty AEConfiguration. The copy constructor shares this
        /// same instance, so changing the configuration through a clone also changes it in the
        /// original.
        /// </summary>
        public AEConfiguration m_AEConfiguration;

        /// <summary>
        /// Each constructor creates a new tracer under this class's name; it is never copied from a
        /// source object.
        /// </summary>
        Obvilix.Console.Common.Tracing m_tracer;
        public SetAEConfigActionParams(double i_taskTimeOutPeriod)
            : base(AELoadinConstants.SetAEConfigActionId)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "SetAEConfigActionParams");
            m_AEConfiguration = new AEConfiguration();
            // The timeout is kept in this class's own field, separate from anything held by the
            // base.
            m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        }

        public SetAEConfigActionParams(SetAEConfigActionParams src)
            : base(src)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "SetAEConfigActionParams");
            m_AEConfiguration = src.m_AEConfiguration;
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }

        /// <summary>
        /// Returns a new object built by the copy constructor, with the base state and the
        /// configuration reference copied.
        /// </summary>
        public override TaskActionParams Clone()
        {
            return new SetAEConfigActionParams(this);
        }

        double m_TaskTimeOutPeriod;
        public double TaskTimeOutPeriod
        {
            get { return m_TaskTimeOutPeriod; }
            set { m_TaskTimeOutPeriod = value; }
        }
    }

    /// <summary>
    /// Holds no payload beyond the fixed GetAEConfig action id, so a clone differs from its source
    /// only in having a new tracer.
    /// </summary>
    [Serializable]
    class GetAEConfigActionParams : TaskActionParams
    {
        Obvilix.Console.Common.Tracing m_tracer;
        public GetAEConfigActionParams()
            : base(AELoadinConstants.GetAEConfigActionId)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "GetAEConfigActionParams");
        }

        public GetAEConfigActionParams(GetAEConfigActionParams src)
            : base(src)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "GetAEConfigActionParams");
        }

        public override TaskActionParams Clone()
        {
            return new GetAEConfigActionParams(this);
        }
    }

    /// <summary>
    /// Unlike the Get and Set classes, this one takes its action id from the caller; the class
    /// itself only adds a tracer.
    /// </summary>
    [Serializable]
    class NewWhiteListActionParams : TaskActionParams
    {
        Obvilix.Console.Common.Tracing m_tracer;
        public NewWhiteListActionParams(NewWhiteListActionParams src)
            : base(src)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "NewWhiteListActionParams");
        }

        /// <summary>
        /// Whatever ActionId is passed goes straight to the base, with no check here that it is a
        /// white-list action.
        /// </summary>
        public NewWhiteListActionParams(ActionId action)
            : base(action)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "NewWhiteListActionParams");
        }

        public override TaskActionParams Clone()
        {
            return new NewWhiteListActionParams(this);
        }
    }

    /// <summary>
    /// Has the same shape as the new-white-list class: an action id chosen by the caller, no
    /// payload, and a tracer made per instance.
    /// </summary>
    [Serializable]
    class OpenWhiteListActionParams : TaskActionParams
    {
        Obvilix.Console.Common.Tracing m_tracer;
        public OpenWhiteListActionParams(OpenWhiteListActionParams src)
            : base(src)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "OpenWhiteListActionParams");
        }

        public OpenWhiteListActionParams(ActionId action)
            : base(action)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "OpenWhiteListActionParams");
        }

        public override TaskActionParams Clone()
        {
            return new OpenWhiteListActionParams(this);
        }
    }


    /// <summary>
    /// Has the same shape as the white-list classes; the caller supplies the action id.
    /// </summary>
    [Serializable]
    class NewBlackListActionParams : TaskActionParams
    {
        Obvilix.Console.Common.Tracing m_tracer;
        public NewBlackListActionParams(NewBlackListActionParams src)
            : base(src)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "NewBlackListActionParams");
        }

        public NewBlackListActionParams(ActionId action)
            : base(action)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "NewBlackListActionParams");
        }

        public override TaskActionParams Clone()
        {
            return new NewBlackListActionParams(this);
        }
    }


    /// <summary>
    /// Has the same shape again: the caller supplies the action id, there is no payload, and the
    /// tracer is recreated in each constructor.
    /// </summary>
    [Serializable]
    class OpenBlackListActionParams : TaskActionParams
    {
        Obvilix.Console.Common.Tracing m_tracer;
        public OpenBlackListActionParams(OpenBlackListActionParams src)
            : base(src)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "OpenBlackListActionParams");
        }

        public OpenBlackListActionParams(ActionId action)
            : base(action)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "OpenBlackListActionParams");
        }

        public override TaskActionParams Clone()
        {
            return new OpenBlackListActionParams(this);
        }
    }

    /// <summary>
    /// One class serves both turning on and turning off the keyboard and mouse; the ActionId passed
    /// to the constructor decides which. Apart from the base state, only the timeout is carried,
    /// and there is no tracer.
    /// </summary>
    [Serializable]
    class EnableKeyboardMouseActionParams : TaskActionParams
    {
        public EnableKeyboardMouseActionParams(EnableKeyboardMouseActionParams src)
            : base(src)
        {
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }

        /// <summary>
        /// The enableOrDisable id goes to the base unchecked, and the timeout goes into this
        /// class's field.
        /// </summary>
        public EnableKeyboardMouseActionParams(ActionId enableOrDisable, double i_taskTimeOutPeriod)
            : base(enableOrDisable)
        {
            m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        }

        public override TaskActionParams Clone()
        {
            return new EnableKeyboardMouseActionParams(this);
        }


        double m_TaskTimeOutPeriod;
        public double TaskTimeOutPeriod
        {
            get { return m_TaskTimeOutPeriod; }
            set { m_TaskTimeOutPeriod = value; }
        }
    }

    /// <summary>
    /// Follows the enable/disable pattern: the ActionId picks the direction, and the class carries
    /// only a timeout.
    /// </summary>
    [Serializable]
    class EnableStealthModeActionParams : TaskActionParams
    {
        public EnableStealthModeActionParams(EnableStealthModeActionParams src)
            : base(src)
        {
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }

        public EnableStealthModeActionParams(ActionId enableOrDisable, double i_taskTimeOutPeriod)
            : base(enableOrDisable)
        {
            m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        }

        public override TaskActionParams Clone()
        {
            return new EnableStealthModeActionParams(this);
        }

        double m_TaskTimeOutPeriod;
        public double TaskTimeOutPeriod
        {
            get { return m_TaskTimeOutPeriod; }
            set { m_TaskTimeOutPeriod = value; }
        }
    }

    /// <summary>
    /// Follows the same enable/disable pattern for protection, with the ActionId choosing the
    /// direction and a timeout field.
    /// </summary>
    [Serializable]
    class EnableProtectionActionParams : TaskActionParams
    {
        public EnableProtectionActionParams(EnableProtectionActionParams src)
            : base(src)
        {
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }

        public EnableProtectionActionParams(ActionId enableOrDisable, double i_taskTimeOutPeriod)
            : base(enableOrDisable)
        {
            m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        }

        public override TaskActionParams Clone()
        {
            return new EnableProtectionActionParams(this);
        }

        double m_TaskTimeOutPeriod;
        public double TaskTimeOutPeriod
        {
            get { return m_TaskTimeOutPeriod; }
            set { m_TaskTimeOutPeriod = value; }
        }
    }

    /// <summary>
    /// Parameters for the fixed SetMaintenance action. Apart from the timeout, every setting is an
    /// auto-property that callers fill in after construction.
    /// </summary>
    [Serializable]
    class SetMaintenanceActionParams : TaskActionParams
    {
        Obvilix.Console.Common.Tracing m_tracer;
        public SetMaintenanceActionParams(SetMaintenanceActionParams src)
            : base(src)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "EnableMaintenanceActionParams");

            // Every property is copied here by hand; any property added to the class must also be
            // added to this list or Clone will drop it.
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
            DurationInMin = src.DurationInMin;
            KbdMouseLock = src.KbdMouseLock;
            AddToCEcl = src.AddToCEcl;
            IncludeDLL = src.IncludeDLL;
            PolicyAEAction = src.PolicyAEAction;
            // PolicyIds and Comment are strings, so the clone refers to the same string objects as
            // the source.
            PolicyIds = src.PolicyIds;
            Comment = src.Comment;
        }


        /// <summary>
        /// Sets only the timeout. DurationInMin, the int settings and the strings stay at 0 or null
        /// until a caller assigns them.
        /// </summary>
        public SetMaintenanceActionParams(double i_TaskTimeOutPeriod)
            : base(AELoadinConstants.SetMaintenanceActionId)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "EnableMaintenanceActionParams");
            m_TaskTimeOutPeriod = i_TaskTimeOutPeriod;
        }

        public override TaskActionParams Clone()
        {
            return new SetMaintenanceActionParams(this);
        }

        double m_TaskTimeOutPeriod;
        public double TaskTimeOutPeriod
        {
            get { return m_TaskTimeOutPeriod; }
            set { m_TaskTimeOutPeriod = value; }
        }

        /// <summary>
        /// These settings are plain ints rather than bools or enums; this class does not limit
        /// their range.
        /// </summary>
        public int DurationInMin { get; set; }
        public int KbdMouseLock { get; set; }
        public int AddToCEcl { get; set; }
        public int IncludeDLL { get; set; }
        public int PolicyAEAction { get; set; }
        public string PolicyIds { get; set; }

        public string Comment { get; set; }
    }

    /// <summary>
    /// Follows the enable/disable pattern for alerts: the ActionId chooses the direction, and the
    /// class carries a timeout.
    /// </summary>
    [Serializable]
    class EnableAlertsActionParams : TaskActionParams
    {
        public EnableAlertsActionParams(EnableAlertsActionParams src)
            : base(src)
        {
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;

        }

        public EnableAlertsActionParams(ActionId enableOrDisable, double i_taskTimeOutPeriod)
            : base(enableOrDisable)
        {
            m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        }

        public override TaskActionParams Clone()
        {
            return new EnableAlertsActionParams(this);
        }

        double m_TaskTimeOutPeriod;
        public double TaskTimeOutPeriod
        {
            get { return m_TaskTimeOutPeriod; }
            set { m_TaskTimeOutPeriod = value; }
        }
    }

    /// <summary>
    /// Follows the enable/disable pattern for logging, with a timeout as the only extra data.
    /// </summary>
    [Serializable]
    class EnableLoggingActionParams : TaskActionParams
    {
        public EnableLoggingActionParams(EnableLoggingActionParams src)
            : base(src)
        {
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }

        public EnableLoggingActionParams(ActionId enableOrDisable, double i_taskTimeOutPeriod)
            : base(enableOrDisable)
        {
            m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        }

        public override TaskActionParams Clone()
        {
            return new EnableLoggingActionParams(this);
        }

        double m_TaskTimeOutPeriod;
        public double TaskTimeOutPeriod
        {
            get { return m_TaskTimeOutPeriod; }
            set { m_TaskTimeOutPeriod = value; }
        }
    }

    /// <summary>
    /// Describes an uninstall by either an MSI product code or a product name. The mode is fixed by
    /// the public constructor that is called, and the mode, code and name are exposed only through
    /// read-only properties.
    /// </summary>
    [Serializable]
    class UninstallAEActionParams : TaskActionParams
    {
        Guid m_msiProductCodeForAgent;
        string m_msiProductName;
        EAEUninstallMethod m_uninstallMethod;
        double m_TaskTimeOutPeriod;

        /// <summary>
        /// A private parameterless constructor; code outside the class cannot call it. It leaves
        /// the mode at its default enum value, the code as an empty Guid, the name null and the
        /// timeout 0.
        /// </summary>
        UninstallAEActionParams()
            : base(AELoadinConstants.UninstallAntiExecutableActionId)
        {
        }

        public UninstallAEActionParams(UninstallAEActionParams src)
            : base(src)
        {
            // All four fields are copied, so a clone keeps the same mode and target as its source.
            m_uninstallMethod = src.m_uninstallMethod;
            m_msiProductCodeForAgent = src.m_msiProductCodeForAgent;
            m_msiProductName = src.m_msiProductName;
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }

        public UninstallAEActionParams(Guid msiProductCode, double i_TaskTimeOutPeriod)
            : base(AELoadinConstants.UninstallAntiExecutableActionId)
        {
            // Product-code mode: the name is set to null, so only the Guid identifies the product.
            m_uninstallMethod = EAEUninstallMethod.byProductCode;
            m_msiProductCodeForAgent = msiProductCode;
            m_msiProductName = null;
            m_TaskTimeOutPeriod = i_TaskTimeOutPeriod;
        }

        public UninstallAEActionParams(string msiProductName, double i_TaskTimeOutPeriod)
            : base(AELoadinConstants.UninstallAntiExecutableActionId)
        {
            // Name mode: the product code is set to an empty Guid and the name carries the target.
            // A null or empty name is accepted without a check.
            m_uninstallMethod = EAEUninstallMethod.byName;
            m_msiProductCodeForAgent = new Guid();
            m_msiProductName = msiProductName;
            m_TaskTimeOutPeriod = i_TaskTimeOutPeriod;
        }

        public override TaskActionParams Clone()
        {
            return new UninstallAEActionParams(this);
        }

        /// <summary>
        /// The property has the same name as its enum type, so inside this class the name
        /// EAEUninstallMethod can refer to either one.
        /// </summary>
        public EAEUninstallMethod EAEUninstallMethod
        {
            get { return m_uninstallMethod; }
        }

        public Guid MsiProductCodeForAgent
        {
            get { return m_msiProductCodeForAgent; }
        }

        public string MsiProductName
        {
            get { return m_msiProductName; }
        }

        public double TaskTimeOutPeriod
        {
            get { return m_TaskTimeOutPeriod; }
            set { m_TaskTimeOutPeriod = value; }
        }

    }

    /// <summary>
    /// Bundles everything an upgrade task passes on: connection info, the two passwords, scan and
    /// compatibility options, license keys, a reboot-deferral flag and the timeout. Some options
    /// can only be set through the constructor, while others also have setters.
    /// </summary>
    [Serializable]
    class UpgradeAEActionParams : TaskActionParams
    {
        /// <summary>
        /// The passwords and license keys are plain strings; the copy constructor and the property
        /// setters pass the same string objects along.
        /// </summary>
        string m_AEAdminPassword;
        string m_AETrustedPassword;
        bool m_bWLScanEnabled;
        bool m_bScanDLLEnabled;
        int m_iFileAttribute;
        bool m_bFavCompatibility;
        int m_iNotInstallIFoldScan;
        bool m_bNotInstallIFoldScanEnable;

        /// <summary>
        /// The connection info is copied by reference, so a clone and its source share one
        /// WksConnectionInfo object.
        /// </summary>
        WksConnectionInfo m_objConnInfo;
        double m_TaskTimeOutPeriod;
        string m_EnterpriseLicenseKey;
        string m_ServerLicenseKey;
        bool m_bDeferReboot;

        /// <summary>
        /// A private parameterless constructor that leaves every field at its default: null strings
        /// and connection info, false flags, and zero ints and timeout.
        /// </summary>
        UpgradeAEActionParams()
            : base(AELoadinConstants.UpgradeAntiExecutableActionId)
        {
        }

        /// <summary>
        /// The thirteen fields are copied one by one; a field added to the class but left out of
        /// this list would be reset to its default in every clone.
        /// </summary>
        public UpgradeAEActionParams(UpgradeAEActionParams src)
            : base(src)
        {
            m_AEAdminPassword = src.m_AEAdminPassword;
            m_AETrustedPassword = src.m_AETrustedPassword;
            m_bWLScanEnabled = src.m_bWLScanEnabled;
            m_objConnInfo = src.m_objConnInfo;
            m_iFileAttribute = src.m_iFileAttribute;
            m_bScanDLLEnabled = src.m_bScanDLLEnabled;
            m_bFavCompatibility = src.m_bFavCompatibility;
            m_iNotInstallIFoldScan = src.m_iNotInstallIFoldScan;
            m_bNotInstallIFoldScanEnable = src.m_bNotInstallIFoldScanEnable;
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
            m_EnterpriseLicenseKey = src.m_EnterpriseLicenseKey;
            m_ServerLicenseKey = src.m_ServerLicenseKey;
            m_bDeferReboot = src.m_bDeferReboot;
        }

        /// <summary>
        /// The parameters are assigned strictly by position. Several neighbours share a type, such
        /// as the two passwords, i_bScanDLLEnabled and i_bFavCompatibility, and the two license
        /// keys. Swapping any such pair still compiles but silently exchanges the values.
        /// </summary>
        public UpgradeAEActionParams(WksConnectionInfo i_objConnInfo, string i_strAEAdminPassword, string i_strAETrustedPassword, bool i_bWLScanEnabled, int i_iFileAttribute, bool i_bScanDLLEnabled, bool i_bFavCompatibility, int i_iNotInstallIFoldScan, bool i_bNotInstallIFoldScanEnable, double i_TaskTimeOutPeriod, string i_EnterpriseLicenseKey, string i_ServerLicenseKey, bool bDeferReboot)
            : base(AELoadinConstants.UpgradeAntiExecutableActionId)
        {
            m_AEAdminPassword = i_strAEAdminPassword;
            m_AETrustedPassword = i_strAETrustedPassword;
            m_bWLScanEnabled = i_bWLScanEnabled;
            m_objConnInfo = i_objConnInfo;
            m_iFileAttribute = i_iFileAttribute;
            m_bScanDLLEnabled = i_bScanDLLEnabled;
            m_bFavCompatibility = i_bFavCompatibility;
            m_iNotInstallIFoldScan = i_iNotInstallIFoldScan;
            m_bNotInstallIFoldScanEnable = i_bNotInstallIFoldScanEnable;
            m_TaskTimeOutPeriod = i_TaskTimeOutPeriod;
            m_EnterpriseLicenseKey = i_EnterpriseLicenseKey;
            m_ServerLicenseKey = i_ServerLicenseKey;
            m_bDeferReboot = bDeferReboot;
        }

        public override TaskActionParams Clone()
        {
            return new UpgradeAEActionParams(this);
        }

        public WksConnectionInfo WksConnectionInfo
        {
            get { return m_objConnInfo; }
            set { m_objConnInfo = value; }
        }

        public string AEAdminPassword
        {
            get { return m_AEAdminPassword; }
            set { m_AEAdminPassword = value; }
        }

        public string AETrustedPassword
        {
            get { return m_AETrustedPassword; }
            set { m_AETrustedPassword = value; }
        }

        /// <summary>
        /// WLScanEnabled, FileAttributeToAdd, ScanDLLEnabled and FavCompatibilityEnabled have no
        /// setters, so they can only be set through the constructor or copied by Clone.
        /// </summary>
        public bool WLScanEnabled
        {
            get { return m_bWLScanEnabled; }
        }

        /// <summary>
        /// The property name differs from the field and parameter names, i_iFileAttribute and
        /// m_iFileAttribute, but it returns the same value.
        /// </summary>
        public int FileAttributeToAdd
        {
            get { return m_iFileAttribute; }
        }

        public bool ScanDLLEnabled
        {
            get { return m_bScanDLLEnabled; }
        }

        public bool FavCompatibilityEnabled
        {
            get { return m_bFavCompatibility; }
        }

        /// <summary>
        /// NotInstallIFoldScan and its enable flag can be changed after construction, unlike the
        /// scan options above.
        /// </summary>
        public int NotInstallIFoldScan
        {
            get { return m_iNotInstallIFoldScan; }
            set { m_iNotInstallIFoldScan = value; }
        }

        public bool NotInstallIFoldScanEnable
        {
            get { return m_bNotInstallIFoldScanEnable; }
            set { m_bNotInstallIFoldScanEnable = value; }
        }

        public double TaskTimeOutPeriod
        {
            get { return m_TaskTimeOutPeriod; }
            set { m_TaskTimeOutPeriod = value; }
        }

        public string EnterpriseLicenseKey
        {
            get { return m_EnterpriseLicenseKey; }
            set { m_EnterpriseLicenseKey = value; }
        }

        public string ServerLicenseKey
        {
            get { return m_ServerLicenseKey; }
            set { m_ServerLicenseKey = value; }
        }

        /// <summary>
        /// This getter and setter read and write the value passed as the constructor's last
        /// parameter, bDeferReboot.
        /// </summary>
        public bool DeferReboot
        {
            get { return m_bDeferReboot; }
            set { m_bDeferReboot = value; }
        }
    }
    #endregion

}
