/*
 * Runs the event receiver WCF host as a Windows service, opening its configured firewall port
 * before the service starts and closing that port after the service stops. Both firewall helpers
 * read the same port from the shared ServerConfig instance and only trace the outcome, so a failed
 * open or close never stops startup or shutdown.
 */
#region

using System;
using System.ServiceProcess;
using Obvilix.Common.FirewallConfig;
using Obvilix.Console.Common;
using Obvilix.Server.Common;

#endregion

namespace Obvilix.Console.EventReceiver
{
    internal static class Program
    {
        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            var eventReceiverWcfHost = new EventReceiverWcfHost();

            // The controller is built from the host's own service name, so the recovery setting
            // applies to this same service.
            var service = new ServiceController(eventReceiverWcfHost.ServiceName);
            service.SetCoreRecovery(10);

            OpenFirewall();
            // ServiceBase.Run blocks until the service stops, so CloseFirewall runs only after
            // shutdown.
            ServiceBase.Run(eventReceiverWcfHost);
            CloseFirewall();
        }

        private static void OpenFirewall()
        {
            Tracing tracing = new Tracing("CoreConsole", "EventReceiverWcfHost");
            int eventReceiverPort = ServerConfig.Instance.SoapComm.EventReceiverPort;
            tracing.Trace(string.Format("In EventReceiver.Program.OpenFirewall(): Opening firewall port for Core Event Receiver (Port {0})", eventReceiverPort));

            uint retVal = FirewallConfigWrapper.OpenFirewallPort_Console(eventReceiverPort);

            // A nonzero result from the wrapper counts as failure and is only traced; nothing is
            // thrown.
            if (retVal != 0)
            {
                tracing.Trace(string.Format("In EventReceiver.Program.OpenFirewall(): Failed to open firewall port {0} .", eventReceiverPort));
            }
            else
            {
                tracing.Trace(string.Format("In EventReceiver.Program.OpenFirewall(): Firewall port {0} has been successfully opened. ", eventReceiverPort));
            }
        }

        private static void CloseFirewall()
        {
            Tracing tracing = new Tracing("CoreConsole", "EventReceiverWcfHost");
            int eventReceiverPort = ServerConfig.Instance.SoapComm.EventReceiverPort;
            tracing.Trace(string.Format("In EventReceiver.Program.CloseFirewall(): Closing firewall port for Core Event Receiver (Port {0})", eventReceiverPort));

            uint retVal = FirewallConfigWrapper.CloseFirewallPort_Console(eventReceiverPort);

            // As when opening, a nonzero result is only traced.
            if (retVal != 0)
            {
                tracing.Trace(string.Format("In EventReceiver.Program.CloseFirewall(): Failed to close firewall port {0} .", eventReceiverPort));
            }
            else
            {
                tracing.Trace(string.Format("In EventReceiver.Program.CloseFirewall(): Firewall port {0} has been successfully close. ", eventReceiverPort));
            }
        }
    }
}
