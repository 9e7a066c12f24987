/*
 * Registers the event receiver as an automatically starting Windows service that runs under
 * LocalSystem. After the install commits, it starts the service and polls until the service leaves
 * the start-pending state. The service name matches the one EventReceiverWcfHost sets.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Obvilix.Console.EventReceiver
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        private ServiceController serviceController1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// serviceController1 is not added to Installers. It is used only in OnCommitted to start
        /// the installed service.
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            serviceInstaller1 = new ServiceInstaller();
            serviceController1 = new ServiceController();

            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;

            serviceInstaller1.Description = "Receives Obvilix Core Console 3 events from managed workstations";
            serviceInstaller1.ServiceName = "Obvilix Core 3 Event Receiver";
            serviceInstaller1.StartType = ServiceStartMode.Automatic;
            serviceController1.ServiceName = "Obvilix Core 3 Event Receiver";

            Installers.AddRange(new Installer[] { serviceProcessInstaller1, serviceInstaller1 });
        }

        /// <summary>
        /// Polls every 250 ms with no upper time limit. An InvalidOperationException from Start or
        /// Refresh, such as when the service cannot be started, is swallowed so the installation
        /// still completes.
        /// </summary>
        protected override void OnCommitted(IDictionary savedState)
        {
            try
            {
                serviceController1.Start();
                // Waits while the service is starting, so the installer returns once the service
                // is Running or has left the start-pending state.
                serviceController1.Refresh();
                while (serviceController1.Status == ServiceControllerStatus.StartPending)
                {
                    System.Threading.Thread.Sleep(250);
                    serviceController1.Refresh();
                }
            }
            catch (InvalidOperationException)
            {
                // The exception is not rethrown, to avoid terminating the installer program;
                // the user will need to start the service manually
            }
            base.OnCommitted(savedState);
        }
    }
}
