/*
 * Runs one update pass. It lists the .exe and .msi files in the source directory while holding a
 * named mutex, and returns if there are none. Otherwise it wraps the sorted list in an
 * UpdateManagerServer, hosts it as a WCF service and polls the server's InstallComplete flag once
 * a second. The server's OnInstallLaunched event stops two Windows services before an installer
 * starts. After the loop ends, the services are started again in reverse order and the host is
 * closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.LdapGroups;
using Obvilix.Server.Core;

namespace Obvilix.Server.UpdateManager {
  class UpdateManager {
    private static Tracing m_tracer = new Tracing("CoreServer", "UpdateManager");

    private string SourceDirectory { get; set; }
    private string ErrorDirectory { get; set; }

    private static TimeSpan InstallCompletePollTime { get { return TimeSpan.FromSeconds(1); } }

    public UpdateManager(string sourceDirectory, string errorDirectory) {
      SourceDirectory = sourceDirectory;
      ErrorDirectory = errorDirectory;
    }

    public void Execute() {
      m_tracer.Trace("Execute called with src = \"" + SourceDirectory + "\", error = \"" + ErrorDirectory + "\"");
      List<string> installers = GetLoadinInstallers();
      m_tracer.Trace(string.Format("Found {0} files to install", installers.Count));
      if (installers.Any()) {
        m_tracer.Trace("Found installers, launching WCF service");
        UpdateManagerServer server = new UpdateManagerServer(installers, ErrorDirectory);
        RunWcfService(server);
      } else {
        m_tracer.Trace("No files to install so I'm going to shutdown");
      }
    }

    private void RunWcfService(UpdateManagerServer service) {
      var serviceFactory = new WcfServiceFactory();

      // The same server object answers every WCF call, so the statuses written by installer exit
      // handlers are the ones this loop later reads.
      var host = serviceFactory.MakeServiceHost<IUpdateManagerContract>(
          "UpdateManager.svc",
          (IUpdateManagerContract)service);

      host.Open();
      // The server raises this synchronously before each installer process starts; on later
      // launches the services are already stopped or stopping, and StopCoreService then only logs.
      service.OnInstallLaunched += () => {
        StopCoreService("CaldeTix");
        StopCoreService("Obvilix Core 3 Event Receiver");
      };

      // There is no timeout: the loop ends only when every product's installer file is gone or has
      // had its cleanup attempted.
      while (!service.InstallComplete) {
        Thread.Sleep(InstallCompletePollTime);
      }
      // Services come back in the reverse of the stop order, so the event receiver runs again
      // before CaldeTix.
      StartCoreService("Obvilix Core 3 Event Receiver");
      StartCoreService("CaldeTix");

      host.Close();
    }


    /// <summary>
    /// Scans the source directory for installers while holding the update manager mutex;
    /// returns the sorted list of installer file paths.
    /// </summary>
    private List<string> GetLoadinInstallers() {
      List<string> installers = new List<string>();
      // Because the mutex is named, other processes that open the same name share the lock; false
      // means it is not owned on creation, and WaitMutex acquires it.
      using (Mutex mtx = new Mutex(false, "Obvilix.Server.Common.UpdateManagerMutex")) {
        try {
          if (Program.WaitMutex(mtx) != Program.ReturnCodes.OK) {
            m_tracer.Error("Could not get update manager mutex.");
          }

          // Results come pattern by pattern, all .exe files first and then all .msi files, so the
          // sort merges them into one list ordered by full path.
          installers = GetFiles(SourceDirectory, "*.exe,*.msi");
          installers.Sort();
        } catch (Exception e) {
          // If the directory is missing or unreadable, the list stays empty, and Execute then
          // shuts down without hosting the service.
          m_tracer.Trace("Exception reading files in auto install directory.", e);
        } finally {
          Program.ReleaseMutex(mtx);
        }
      }

      return installers;
    }

    /// <summary>
    /// Searches path for files that pass searchPatterns
    /// </summary>
    /// <param name="searchPatterns">Comma separated list of file search patterns</param>
    private List<string> GetFiles(string path, string searchPatterns) {
      // Example: "*.exe,*.msi" gives the patterns "*.exe" and "*.msi"; empty pieces such as those
      // in "*.exe,," are dropped, and surrounding spaces are trimmed below.
      string[] patterns = searchPatterns.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

      // GetFiles is called without a search option, so only the top directory is searched and
      // subdirectories are ignored.
      IEnumerable<string> files =
          from pattern in patterns
          from file in Directory.GetFiles(path, pattern.Trim())
          select file;

      return files.ToList();
    }

    private void StopCoreService(string serviceName) {
      try {
        var service = new System.ServiceProcess.ServiceController(serviceName);
        m_tracer.Trace(string.Format("{0} service status is currently: {1}", serviceName, service.Status));
        // Stop is issued only when the service is neither stopped nor stopping; WaitForStatus then
        // blocks with no timeout until the service reports Stopped.
        if (!(service.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped)) &&
            !(service.Status.Equals(System.ServiceProcess.ServiceControllerStatus.StopPending))) {
          m_tracer.Trace(string.Format("Stopping service {0}...", serviceName));
          service.Stop();
          service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped);
          m_tracer.Trace(string.Format("{0} service really stopped...", serviceName));
        }
        service.Refresh();
        m_tracer.Trace(string.Format("{0} service status is now set to: {1}", serviceName, service.Status));
      } catch (Exception e) {
        m_tracer.Error(string.Format("Obvilix Core Update Manager encountered an exception while stopping {0}.", serviceName), e);
      }
    }

    private void StartCoreService(string serviceName) {
      try {
        var service = new System.ServiceProcess.ServiceController(serviceName);
        m_tracer.Trace(string.Format("{0} service status is currently: {1}", serviceName, service.Status));
        // Only a stopped or stopping service is started; one that is already running or starting
        // is left alone and only logged.
        if (service.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped) ||
            service.Status.Equals(System.ServiceProcess.ServiceControllerStatus.StopPending)) {
          m_tracer.Trace(string.Format("Starting {0} service...", serviceName));
          service.Start();
          // Waits while the service is starting, so a service that fails to start does not hold
          // the update manager for good.
          service.Refresh();
          while (service.Status == System.ServiceProcess.ServiceControllerStatus.StartPending) {
            System.Threading.Thread.Sleep(250);
            service.Refresh();
          }
          m_tracer.Trace(string.Format("{0} service is started.", serviceName));
        }
        service.Refresh();
        m_tracer.Trace(string.Format("{0} service status is now set to: {1}", serviceName, service.Status));
      } catch (Exception e) {
        m_tracer.Error(string.Format("Obvilix Core Update Manager encountered an exception while starting {0}", serviceName), e);
      }
    }
  }
}
