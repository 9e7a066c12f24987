using System;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Tells whether a workstation's status is that of the core server itself.
    /// </summary>
    public static class CoreServerStatusExtensions
    {
        private static readonly StatusItemId MachineName = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, ConsoleConstants.coreStatusItemName_MachineName);
        private static readonly StatusItemId IpAddresses = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, ConsoleConstants.coreStatusItemName_IpAddresses);

        /// <summary>
        /// True when the workstation's machine name is the server's host name (or its first DNS
        /// label), or one of its comma-separated addresses (discovery may prefix one with "/re=")
        /// is one of the server's addresses. Names compare without case.
        /// </summary>
        public static bool IsCoreServer(this WorkstationStatus status, CoreConfiguration core)
        {
            string name = status.SafeGetValue(MachineName, string.Empty).Trim();
            if (name.Length > 0 && !String.IsNullOrEmpty(core.HostName))
            {
                string host = core.HostName.Trim();
                if (name.Equals(host, StringComparison.OrdinalIgnoreCase) ||
                    name.Equals(host.Split('.')[0], StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            string addresses = status.SafeGetValue(IpAddresses, string.Empty);
            if (core.IpAddresses == null)
            {
                return false;
            }
            foreach (string entry in addresses.Split(','))
            {
                string address = entry.Substring(entry.LastIndexOf('=') + 1).Trim();
                if (address.Length > 0 && Array.IndexOf(core.IpAddresses, address) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
