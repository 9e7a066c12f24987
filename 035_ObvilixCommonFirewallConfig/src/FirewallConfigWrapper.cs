/*
 * Exposes native firewall functions from one DLL to managed code, in two variants each, suffixed
 * Console and Wks. Each wrapper hands its argument straight to the native export and returns the
 * native uint result unchanged. No state is shared, and calls may come in any order.
 */
using System.Runtime.InteropServices;
using System.IO;

namespace Obvilix.Common.FirewallConfig
{
    public class FirewallConfigWrapper
    {
        #region Firewall Open Close For Both Server and Workstation
        /// <summary>
        /// The entry point is found by the method name, since no EntryPoint is set. Every call
        /// loads the DLL at dllLocation the first time it is used.
        /// </summary>
        [DllImport(dllLocation)]
        public static extern uint RestoreFirewall_Console();
        [DllImport(dllLocation)]
        public static extern uint OpenFirewall_Console();
        [DllImport(dllLocation)]
        public static extern uint RestoreFirewall_Wks();
        [DllImport(dllLocation)]
        public static extern uint OpenFirewall_Wks();
        #endregion

        #region Firewall Port Open Close For Both Server and Workstation
        /// <summary>
        /// Port numbers pass as a 32-bit int with no range check on this side.
        /// </summary>
        [DllImport(dllLocation)]
        public static extern uint CloseFirewallPort_Console(int portNumToClose);
        [DllImport(dllLocation)]
        public static extern uint OpenFirewallPort_Console(int portNumToOpen);
        [DllImport(dllLocation)]
        public static extern uint CloseFirewallPort_Wks(int portNumToClose);
        [DllImport(dllLocation)]
        public static extern uint OpenFirewallPort_Wks(int portNumToOpen);
        [DllImport(dllLocation)]
        public static extern uint CloseFirewallPort_ConsoleWCF(int portNumToClose);
        [DllImport(dllLocation)]
        public static extern uint OpenFirewallPort_ConsoleWCF(int portNumToOpen);
        #endregion
        #region Firewall Application Open Close For Both Server and Workstation
        /// <summary>
        /// CharSet.Auto marshals applicationPath as UTF-16 on Windows NT-based systems.
        /// </summary>
        [DllImport(dllLocation, CharSet = CharSet.Auto)]
        public static extern uint CloseFirewallApp_Console(string applicationPath);
        [DllImport(dllLocation, CharSet = CharSet.Auto)]
        public static extern uint OpenFirewallApp_Console(string applicationPath);
        [DllImport(dllLocation, CharSet = CharSet.Auto)]
        public static extern uint CloseFirewallApp_Wks(string applicationPath);
        [DllImport(dllLocation, CharSet = CharSet.Auto)]
        public static extern uint OpenFirewallApp_Wks(string applicationPath);
        #endregion
        /// <summary>
        /// Path.GetFullPath resolves ".\\" against the process working directory, so the result
        /// changes whenever that directory changes and keeps the trailing separator.
        /// </summary>
        public static string GetCurrentDir()
        {
            string sExecutablePath = Path.GetFullPath(".\\");
            return sExecutablePath;
        }
        /// <summary>
        /// The path is relative, and it serves as the DLL location for every import above.
        /// </summary>
        const string dllLocation = ".\\FirewallConfigDll.dll";
    }
}
