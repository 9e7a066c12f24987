using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Puts an agent's first-install configuration into a copy of the agent installer. The console
    /// makes it from the agent settings and the server's core configuration
    /// (CoreConfigProxyClient.CreateWorkstationInstaller); the server applies it to the copy it
    /// hands out, writing the configuration XML (AgentConfig.ToXml with the first-install
    /// attribute) into the package's Property table as ConfigPropertyName.
    /// </summary>
    [DataContract]
    public class WindowsInstallerTransformation : InstallerTransformation
    {
        /// <summary>
        /// The installer property that carries the agent configuration XML.
        /// </summary>
        public const string ConfigPropertyName = "EWICONFIGXML";

        [DataMember]
        public string ConfigXml { get; private set; }

        /// <summary>
        /// Settings the console left unset are taken from the core configuration: the core
        /// product id, the server address (its host name when it connects by name, else its first
        /// IP address) and the server certificate's name and thumbprint.
        /// </summary>
        public static WindowsInstallerTransformation Create(AgentConfig config, CoreConfiguration core)
        {
            if (config.ProductId == null)
                config.ProductId = ObvilixCoreConstants.CoreLoadinProductId;
            if (config.ServerMachineName == null)
            {
                bool byName = core.AddressingMode == EAddressMode.ConnectByName
                    || core.IpAddresses == null || core.IpAddresses.Length == 0;
                config.ServerMachineName = byName ? core.HostName : core.IpAddresses[0];
            }
            if (config.ServerCertificateName == null && core.Certificate != null)
                config.ServerCertificateName = core.Certificate.Name;
            if (config.ServerCertificateThumbprint == null && core.Certificate != null)
                config.ServerCertificateThumbprint = core.Certificate.Thumbprint;

            WindowsInstallerTransformation result = new WindowsInstallerTransformation();
            result.ConfigXml = config.ToXml(true);
            return result;
        }

        /// <summary>
        /// Sets the property in the package and commits; any installer error throws.
        /// </summary>
        public override void Transform(FileInfo file)
        {
            IntPtr database = IntPtr.Zero, view = IntPtr.Zero, record = IntPtr.Zero;
            try
            {
                Check(MsiOpenDatabase(file.FullName, MSIDBOPEN_TRANSACT, out database));
                Check(MsiDatabaseOpenView(database, "SELECT `Property`, `Value` FROM `Property`", out view));
                Check(MsiViewExecute(view, IntPtr.Zero));
                record = MsiCreateRecord(2);
                Check(MsiRecordSetString(record, 1, ConfigPropertyName));
                Check(MsiRecordSetString(record, 2, ConfigXml));
                // Assign updates the row when the property exists and inserts it otherwise.
                Check(MsiViewModify(view, MSIMODIFY_ASSIGN, record));
                Check(MsiViewClose(view));
                Check(MsiDatabaseCommit(database));
            }
            finally
            {
                if (record != IntPtr.Zero) MsiCloseHandle(record);
                if (view != IntPtr.Zero) MsiCloseHandle(view);
                if (database != IntPtr.Zero) MsiCloseHandle(database);
            }
        }

        private static void Check(uint error)
        {
            if (error != 0)
                throw new InvalidOperationException(string.Format("Windows Installer error {0} while transforming the agent installer", error));
        }

        private static readonly IntPtr MSIDBOPEN_TRANSACT = new IntPtr(1);
        private const int MSIMODIFY_ASSIGN = 3;

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiOpenDatabase(string szDatabasePath, IntPtr szPersist, out IntPtr phDatabase);
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);
        [DllImport("msi.dll")]
        private static extern uint MsiViewExecute(IntPtr hView, IntPtr hRecord);
        [DllImport("msi.dll")]
        private static extern IntPtr MsiCreateRecord(uint cParams);
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordSetString(IntPtr hRecord, uint iField, string szValue);
        [DllImport("msi.dll")]
        private static extern uint MsiViewModify(IntPtr hView, int eModifyMode, IntPtr hRecord);
        [DllImport("msi.dll")]
        private static extern uint MsiViewClose(IntPtr hView);
        [DllImport("msi.dll")]
        private static extern uint MsiDatabaseCommit(IntPtr hDatabase);
        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr hAny);
    }
}
