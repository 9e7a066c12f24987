/*
 * Shared constants: shutdown and privilege values, agent defaults, file names, and the feature
 * names that serve both as IWorkstationConfigurationService keys and as Feature ids in
 * CoreAgentConfig's XML. The data directory paths are built on every access from the machine-wide
 * application data folder, so they follow the platform.
 */
using System;
using System.IO;

namespace Obvilix.Core
{
    public class CoreWorkstationConstants
    {
        // Core Constants
        public const int SE_PRIVILEGE_ENABLED = 2;
        public const int TOKEN_QUERY = 8;
        public const int TOKEN_ADJUST_PRIVILEGES = 32;
        public const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        /// <summary>
        /// EWX_ values are single-bit flags that can be combined, for example EWX_REBOOT |
        /// EWX_FORCE = 6. The SHUTDOWN to LOGOFF codes below are instead plain sequential values 0
        /// to 3.
        /// </summary>
        public const int EWX_LOGOFF = 0;
        public const int EWX_SHUTDOWN = 0x0001;
        public const int EWX_REBOOT = 0x0002;
        public const int EWX_FORCE = 0x0004;
        public const int EWX_POWEROFF = 0x0008;
        public const int EWX_FORCEIFHUNG = (int)0x00000010;

        public const int SHUTDOWN = 0;
        public const int REBOOT = 1;
        public const int POWEROFF = 2;
        public const int LOGOFF = 3;

        // Core Agent Constants
        public static int DefaultWolResends = 1;
        public static int[] DefaultWolPorts = new int[] { 0xFFFF, 0x50, 0x19, 0x15, 0x7, 40000 };
        public static int[] DefaultWolIPs = new int[] { 31, 63, 127, 255 };

        public static int SendCoreAgentStartupEventFrequency = 5000;
        /// <summary>
        /// These match the Name values of the Reporting and CoreAgentWcfService service contracts.
        /// </summary>
        public static string ReportingServiceName = "Reporting";
        public static string CoreAgentServiceName = "CoreAgentWcfService";
        public const string StorageSpaceName = "FCC";
        public const int StorageSpaceSize = 10;

        public const string ConfigFileName = "EwiConfig.xml";
        public const string FileManagerIndexFile = "fileManagerIndex.bin";
        public const string CertificateFileName = "server.cer";

        public static string ApplicationData
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
        }

        /// <summary>
        /// Begins with a separator because it is appended directly to ApplicationData.
        /// </summary>
        private static readonly string ObvilixDir = Path.DirectorySeparatorChar + "Obvilix" +
                                                     Path.DirectorySeparatorChar;

        private static readonly string CoreDataDir = ObvilixDir + "Obvilix Core" + Path.DirectorySeparatorChar;
        /// <summary>
        /// For example, with a common application data folder of C:\ProgramData this gives
        /// C:\ProgramData\Obvilix\Obvilix Core\, trailing separator included.
        /// </summary>
        public static string CoreDataPath
        {
            get
            {
                return ApplicationData + CoreDataDir;
            }
        }
        public static string FakeStorageSpaceDir
        {
            get
            {
                return ApplicationData + CoreDataDir + "StorageSpace" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Passed to GetConfiguration and written as Feature ids. CoreAgentFeature and
        /// ReceiverFeature do not share their constant's name.
        /// </summary>
        public const string EventReportingFeature = "EventReporting";
        public const string CoreAgentFeature = "MiscConfig";
        public const string ReceiverFeature = "SoapEventReporting";
        public const string EncryptionFeature = "Encryption";
        public const string WSUSFeature = "WSUSConfiguration";
        public const int WolRelayFlag = 0x08000000;
        public const int RebootRequired = 2048;
    }
}
