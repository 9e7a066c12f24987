/*
 * Runs the server as a Windows service that hosts a CoreServiceHost at the configured host and
 * port. Start subscribes to config reloads and DataStore changes. Stop and shutdown shut the host
 * down and detach those handlers. The two handlers share ServerOnline and the last seen database
 * host and instance names. A host or instance change while online restarts the whole service
 * through net stop and net start.
 */
using System;
using System.ServiceProcess;
using Obvilix.Console.Common;
using Obvilix.Server.Common;
using Obvilix.Server.Core;

namespace Obvilix.Server
{
	
	public class CaldeTix : ServiceBase
	{
        // Properties
		private Tracing Tracer
		{
			get;
			set;
		}

        private String DatabaseHostName { get; set; }

        private String DatabaseInstanceName { get; set; }

        /// <summary>
        /// True only when the core host exists and reports online; both config handlers refresh it,
        /// and it decides whether a DataStore change may restart the service.
        /// </summary>
        private bool ServerOnline { get; set; }

		public CaldeTix()
		{
			InitializeComponent();
            Tracer = new Tracing("CoreServer", "CaldeTix");

            // Assigned after InitializeComponent so this name replaces the one it sets.
            this.ServiceName = "CaldeTix";
            DatabaseHostName = string.Empty;
            DatabaseInstanceName = string.Empty;
            this.CanStop = true;
            this.CanShutdown = true;
            this.CanPauseAndContinue = false;
		}

		protected override void OnStart(string[] args)
		{
            try
            {
                base.OnStart(args);
                string hostName = ServerConfig.Instance.HostName;
                int serverPort = ServerConfig.Instance.ServicePortNumber;
                // For example, host "srv" and port 8080 give "srv:8080", which is used for the
                // host and the startup log line.
                string uri = hostName + ":" + serverPort;

				// Handlers are attached before the host is built, so StopService, which detaches
				// them, must run even when startup fails.
				ServerConfig.OnReload += new ServerConfigReloadHanlder(HandleServerConfigReload);
				ServerConfig.Subscribe(EWatchableServerProperties.DataStore, HandleSqlConfigChange);

                m_CoreService = new CoreServiceHost(uri, this.ServiceName);

                Tracer.TraceLogInfo("Started CaldeTix at " + uri, true);
            }
            catch (Exception e)
            {
                Tracer.Error("Unhandled exception while starting CaldeTix", e);
                // Clearing the host makes StopService, reached through Stop and OnStop, skip host
                // shutdown but still unsubscribe.
                m_CoreService = null;
                Stop();
            }
		}

		protected override void OnStop()
		{
			base.OnStop();
			StopService();
		}

		protected override void OnShutdown()
		{
			base.OnShutdown();
            Stop();
			StopService();
		}

		private void HandleSqlConfigChange(object sender, PropertyChangedEventArgs args)
		{
			if(ServerOnline)
			{
				Tracer.Trace("CoreServer is online");
				//Restart only if name is changed
				var store = ServerConfig.Instance.DataStore;
				// Restarts only when the host or instance name differs from the values recorded at
				// the end of the last call; other DataStore edits just refresh those values.
				if (!DatabaseHostName.Equals(store.HostName) || !DatabaseInstanceName.Equals(store.InstanceName))
				{
                    Tracer.TraceLogInfo("Restarting CaldeTix due to DataStore configuration changes.", true);
                    var process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = "cmd";
                    // The single & makes cmd run net start after net stop whatever the stop's
                    // result, in a process separate from this service.
                    process.StartInfo.Arguments = string.Format("/c net stop \"{0}\" & net start \"{0}\"", ServiceName);
                    process.Start();
				}
			}
            else
            {
                Tracer.Trace("CoreServer is not online");
            }

	        // Recorded after the check, so while offline a change only updates the stored names
	        // and online state for the next notification.
	        ServerOnline = m_CoreService != null && m_CoreService.Status.IsOnline;
            DatabaseHostName = ServerConfig.Instance.DataStore.HostName;
            DatabaseInstanceName = ServerConfig.Instance.DataStore.InstanceName;
		}

        private void HandleServerConfigReload()
        {
            ServerOnline = m_CoreService != null && m_CoreService.Status.IsOnline;
        }

        private void StopService()
        {
            try
            {
                if (m_CoreService != null)
                {
                    m_CoreService.ShutdownCoreServiceHost();
                    Tracer.TraceLogInfo("Stopped CaldeTix", true);
                }
            }
            catch (Exception e)
            {
                Tracer.Error("Unhandled exception while stopping CaldeTix", e);
            }
            finally
            {
                // In finally so both handlers are removed even if host shutdown throws.
                ServerConfig.Unsubscribe(EWatchableServerProperties.DataStore, HandleSqlConfigChange);
                ServerConfig.OnReload -= HandleServerConfigReload;
                m_CoreService = null;
            }
        }

	    protected override void Dispose(bool disposing)
		{
			// Only the managed container is released, and only on an explicit dispose.
			if(disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ServiceName = "Service1";
		}

		#region Private Members
        private CoreServiceHost m_CoreService;
		private System.ComponentModel.IContainer components = null;
		#endregion
	}
}
