/*
 * Holds the server-side settings of the anti-executable loadin as a serializable object: task
 * counters, license keys, a web server URL, timing periods and timeouts, in-use policy names, ETL
 * state, alert settings and a parallelism cap. The parameterless constructor sets a default for
 * every field except the product version, which stays null. The copy constructor clones an
 * instance by reflecting over the fields of each class in its hierarchy. The properties are plain
 * get/set wrappers with no validation, so any value, including null or negative ones, is stored as
 * given.
 */
using System;
using Obvilix.Console.SDK;
using System.Collections.Generic;
using Obvilix.Console.MMC.JitbitReports;
using System.Reflection;

namespace Obvilix.Console.MMC.AntiExecutable
{
	[Serializable]
 	public class AEServerConfiguration : ServerLoadinConfiguration
	{
		private int m_TaskEnqueueCount;
		private int m_OkToProcessCount;
        private bool m_bIsCheckBoxChecked;
		private string m_strAEEnterpriseLicenseKey;
		private string m_strAEServerLicenseKey;

		private string m_IdentiFileWebServerURL;

		private TimeSpan m_SyncWksSettingsPeriod;

 		private int m_NotInstallIFoldScan;
		private string m_strAELoadinVersion;

		private TimeSpan m_GeneralTaskTimeOut;
		private TimeSpan m_InstallOrUpgradeTaskTimeOut;
		private TimeSpan m_ConfigureAEOrUninstallTimeOut;

		/// <summary>
		/// Keyed by policy name; a new instance starts with an empty dictionary using the default
		/// case-sensitive string comparer.
		/// </summary>
		private Dictionary<string,string> m_InUsePolicyNames;

        private string _ProductVersion;
        private bool _ETLInProgress;
        private DateTime _LastSucceedETLEventTime;

        private AlertModelConfig _AlertsConfiguration;

        private int m_ReassignPolicyMaxParallelThreads;

		/// <summary>
		/// Defaults: both counters are 0, the check box flag is true, and the license keys, URL and
		/// loadin version are empty strings rather than null. The workstation settings sync period
		/// is 6 hours, and the task timeouts are 10 minutes general, 60 for install or upgrade and
		/// 30 for configure or uninstall.
		/// </summary>
		public AEServerConfiguration()
		{
			// Assigns the anti-executable product id to the inherited Product property.
			Product = AELoadinConstants.AEProductId;
			
			TaskEnqueueCount = 0;
			OkToProcessCount = 0;
            IsCheckBoxChecked = true;
            m_strAEEnterpriseLicenseKey = "";
			m_strAEServerLicenseKey     = "";

			m_IdentiFileWebServerURL = "";
			
			m_SyncWksSettingsPeriod = new TimeSpan(6,0,0);

			m_NotInstallIFoldScan = 12;
			
			m_strAELoadinVersion = "";

			m_GeneralTaskTimeOut = new TimeSpan(0,10,0);
			m_InstallOrUpgradeTaskTimeOut = new TimeSpan(0,60,0);
			m_ConfigureAEOrUninstallTimeOut = new TimeSpan(0,30,0);

			m_InUsePolicyNames = new Dictionary<string,string>();

            _ETLInProgress = false;
            // ETL starts as not running, and the last successful ETL time starts at a fixed past
            // constant.
            _LastSucceedETLEventTime = new DateTime(1971,1,1);
            _AlertsConfiguration = new AlertModelConfig();

            // Policy reassignment is capped at 50 parallel threads until the property is set.
            m_ReassignPolicyMaxParallelThreads = 50;

		}

        /// <summary>
        /// Walks from the runtime type of src up through every base type, because GetFields does
        /// not return private fields declared on base classes, so each level has to be asked for
        /// its own. A null src throws at GetType.
        /// </summary>
        public AEServerConfiguration(AEServerConfiguration src)
        {
            for (Type type = src.GetType(); type != null; type = type.BaseType)
            {
                CopyDataForType(type, src, this);
            }
        }

        /// <summary>
        /// FieldInfo.SetValue copies each value as is, so value-type fields are duplicated while
        /// reference fields, such as the policy-name dictionary and the alert config, end up shared
        /// by both instances.
        /// </summary>
        static void CopyDataForType(Type type, AEServerConfiguration source, AEServerConfiguration destination)
        {
            FieldInfo[] fields = type.GetFields(BindingFlags.NonPublic
                                               | BindingFlags.Public
                                               | BindingFlags.Instance);

            foreach (FieldInfo field in fields)
            {
                field.SetValue(destination, field.GetValue(source));
            }
        }

        public bool IsCheckBoxChecked
        {
            get
            {
                return m_bIsCheckBoxChecked;
            }
            set
            {
                m_bIsCheckBoxChecked = value;
            }
        }


		public string AEEnterpriseLicenseKey
		{
			get
			{
				return m_strAEEnterpriseLicenseKey;
			}
			set
			{
				m_strAEEnterpriseLicenseKey = value;
			}
		}

		public string AEServerLicenseKey
		{
			get
			{
				return m_strAEServerLicenseKey;
			}
			set
			{
				m_strAEServerLicenseKey = value;
			}
		}

		public string IdentiFileWebServerURL
		{
			get
			{
				return m_IdentiFileWebServerURL;
			}
			set
			{
				m_IdentiFileWebServerURL = value;
			}
		}

		public int TaskEnqueueCount
		{
			get
			{
				return m_TaskEnqueueCount;
			}
			set
			{
				m_TaskEnqueueCount = value;
			}
		}

		public int OkToProcessCount
		{
			get
			{
				return m_OkToProcessCount;
			}
			set
			{
				m_OkToProcessCount = value;
			}
		}

		public TimeSpan SyncWksSettingsPeriod
		{
			get
			{
				return m_SyncWksSettingsPeriod;
			}
			set
			{
				m_SyncWksSettingsPeriod = value;
			}
		}

		public int NotInstallIFoldScan
		{
			get
			{
				return m_NotInstallIFoldScan;
			}
			set
			{
				m_NotInstallIFoldScan = value;
			}
		}

		public string AELoadinVersion
		{
			get
			{
				return m_strAELoadinVersion;
			}
			set
			{
				m_strAELoadinVersion = value;
			}
		}

		public TimeSpan GeneralTaskTimeOut
		{
			get
			{
				return m_GeneralTaskTimeOut;
			}
			set
			{
				m_GeneralTaskTimeOut = value;
			}
		}

		public TimeSpan InstallOrUpgradeTaskTimeOut
		{
			get
			{
				return m_InstallOrUpgradeTaskTimeOut;
			}
			set
			{
				m_InstallOrUpgradeTaskTimeOut = value;
			}
		}

		public TimeSpan ConfigureAEOrUninstallTimeOut
		{
			get
			{
				return m_ConfigureAEOrUninstallTimeOut;
			}
			set
			{
				m_ConfigureAEOrUninstallTimeOut = value;
			}
		}

		/// <summary>
		/// The setter replaces the whole dictionary, so code holding the old reference no longer
		/// sees changes made through this property.
		/// </summary>
		public Dictionary<string,string> InUsePolicyNames
		{
			get
			{
				return m_InUsePolicyNames;
			}
			set
			{
				m_InUsePolicyNames = value;
			}
		}

		public string ProductVersion
		{
			get
			{
				return _ProductVersion;
			}
			set
			{
				_ProductVersion = value;
			}
		}

        public bool ETLInProgress
        {
            get
            {
                return _ETLInProgress;
            }
            set
            {
                _ETLInProgress = value;
            }
        }

        public DateTime LastSucceedETLEventTime
        {
            get
            {
                return _LastSucceedETLEventTime;
            }
            set
            {
                _LastSucceedETLEventTime = value;
            }
        }

        public AlertModelConfig AlertsConfiguration
        {
            get
            {
                return _AlertsConfiguration;
            }
            set
            {
                _AlertsConfiguration = value;
            }
        }
        public int ReassignPolicyMaxParallelThreads
        {
            get
            {
                return m_ReassignPolicyMaxParallelThreads;
            }
            set
            {
                m_ReassignPolicyMaxParallelThreads = value;
            }
        }

        
    }
}
