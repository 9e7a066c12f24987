using System;
using System.IO;

using Microsoft.Win32;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Console settings that an administrator may change in the registry
    /// (HKCU\ConsoleConstants.consoleConfigRegKeyPath\ConsoleConfig); a value not there takes its
    /// default from ConsoleConstants. Call Initialize before reading them.
    /// </summary>
    public static class ConsoleConfig
    {
        private const int DefaultWorkstationCachingInitialBuildChunkSize = 500;

        private static Tracing m_tracer = new Tracing("CoreConsole", "ConsoleConfig");
        private static bool m_bInitDone = false;

        public static bool InitializeDone
        {
            get { return m_bInitDone; }
        }

        /// <summary>
        /// The console's data folder, with a trailing separator.
        /// </summary>
        public static string ConsoleDataDir { get; private set; }

        /// <summary>
        /// Where reports are kept, with a trailing separator.
        /// </summary>
        public static string ReportsDir { get; private set; }

        /// <summary>
        /// Identifies this console's machine; made once and kept in the registry.
        /// </summary>
        public static WorkstationId ConsoleGuid { get; private set; }

        public static int MinimumTimeBetweenDatabaseNotificationsMS { get; private set; }

        public static int DelayBetweenSynchronizeNotification { get; private set; }

        public static int WorkstationCachingInitialBuildChunkSize { get; private set; }

        private static int MinNumLoadinsForAutoProductSubmenus { get; set; }

        /// <summary>
        /// The Core Servers the console connects to, each "host:port"; by default the one on this
        /// machine, under the host name its services are hosted at.
        /// </summary>
        public static string[] CoreServers { get; private set; }

        /// <summary>
        /// The user name and password the console gives each Core Server.
        /// </summary>
        public static string UserName { get; private set; }

        public static string Password { get; private set; }

        /// <summary>
        /// Products with at least the configured number of loadins get their own submenu.
        /// </summary>
        public static bool UseLoadinProductSubmenus(int loadinCount)
        {
            return loadinCount >= MinNumLoadinsForAutoProductSubmenus;
        }

        public static void Initialize()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string dataDir = (appData + ConsoleConstants.applicationDataDir).Replace('\\', Path.DirectorySeparatorChar);

            using (RegistryKey key = OpenConfigKey())
            {
                ConsoleDataDir = ReadString(key, "ConsoleDataDir", dataDir);
                ReportsDir = ReadString(key, "ReportsDir", ConsoleDataDir + "Reports" + Path.DirectorySeparatorChar);
                MinimumTimeBetweenDatabaseNotificationsMS = ReadInt(key, "MinimumTimeBetweenDatabaseNotificationsMS", ConsoleConstants.DefaultMinimumTimeBetweenDBNotificationsMS);
                DelayBetweenSynchronizeNotification = ReadInt(key, "DelayBetweenSynchronizeNotification", ConsoleConstants.DefaultResynchronizeDelay);
                WorkstationCachingInitialBuildChunkSize = ReadInt(key, "WorkstationCachingInitialBuildChunkSize", DefaultWorkstationCachingInitialBuildChunkSize);
                MinNumLoadinsForAutoProductSubmenus = ReadInt(key, "MinNumLoadinsForAutoProductSubmenus", ConsoleConstants.defaultMinNumLoadinsForAutoProductSubmenus);
                CoreServers = ReadString(key, "CoreServers", System.Net.Dns.GetHostName() + ":7753").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                UserName = ReadString(key, "UserName", Environment.UserName);
                Password = ReadString(key, "Password", string.Empty);

                string guid = ReadString(key, "ConsoleGuid", null);
                if (guid == null)
                {
                    ConsoleGuid = new WorkstationId();
                    if (key != null)
                        key.SetValue("ConsoleGuid", ConsoleGuid.ToString());
                }
                else
                {
                    ConsoleGuid = new WorkstationId(guid);
                }
            }

            m_tracer.Trace("ConsoleConfig: data dir {0}, reports dir {1}, console {2}", ConsoleDataDir, ReportsDir, ConsoleGuid);
            m_bInitDone = true;
        }

        private static RegistryKey OpenConfigKey()
        {
            try
            {
                return Registry.CurrentUser.CreateSubKey(ConsoleConstants.consoleConfigRegKeyPath + "\\" + ConsoleConstants.consoleConfigRegKeyName);
            }
            catch (Exception ex)
            {
                // Without the registry every setting keeps its default.
                m_tracer.Warning(ex, "Cannot open the console configuration key");
                return null;
            }
        }

        private static string ReadString(RegistryKey key, string name, string defaultValue)
        {
            string value = key == null ? null : key.GetValue(name) as string;
            return String.IsNullOrEmpty(value) ? defaultValue : value;
        }

        private static int ReadInt(RegistryKey key, string name, int defaultValue)
        {
            object value = key == null ? null : key.GetValue(name);
            int result;
            if (value is int)
                return (int)value;
            if (value != null && Int32.TryParse(value.ToString(), out result))
                return result;
            return defaultValue;
        }
    }
}
