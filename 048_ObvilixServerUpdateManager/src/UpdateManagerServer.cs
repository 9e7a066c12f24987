/*
 * Exposes the update workflow as a WCF service with a single instance that accepts concurrent
 * calls. The constructor turns each existing installer file into a product marked Pending. A
 * client lists the products, asks for each one to be installed and polls its status. Installing a
 * product raises OnInstallLaunched, marks it NowInstalling and starts the installer silently, and
 * the process exit handler records Installed or Failed from the exit code. Reading a finished
 * status deletes a successful installer or moves a failed one to the error directory;
 * InstallComplete, which the host polls, turns true once every product's file is gone or its
 * cleanup was attempted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;

using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.LdapGroups;

namespace Obvilix.Server.UpdateManager {

  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                   ConcurrencyMode = ConcurrencyMode.Multiple)]
  class UpdateManagerServer : IUpdateManagerContract {
    private Tracing Tracer { get; set; }
    private Dictionary<UpdateManagerProduct, InstallationStatus> ProductInstalls { get; set; }
    private string ErrorPath { get; set; }
    /// <summary>
    /// Guards the writes to ProductInstalls and to cleanupTried, which installer exit handlers and
    /// concurrent WCF calls make from different threads.
    /// </summary>
    private readonly object installsLock = new object();
    /// <summary>
    /// Holds each product whose Installed or Failed status was read through GetInstallStatus,
    /// whether or not its file could then be deleted or moved.
    /// </summary>
    private readonly HashSet<UpdateManagerProduct> cleanupTried = new HashSet<UpdateManagerProduct>();

    /// <summary>
    /// Example: with products A and B, where A is in cleanupTried and B's file still exists, this
    /// returns false; once B's file is removed or B is added, it returns true. With no products it
    /// is true at once.
    /// </summary>
    public bool InstallComplete {
      get {
        lock (installsLock) {
          foreach (UpdateManagerProduct p in ProductInstalls.Keys) {
            // A product whose installer ended and whose status was reported counts as done even
            // if its file could not be cleaned up.
            if (cleanupTried.Contains(p)) {
              continue;
            }
            if (File.Exists(p.Filepath)) {
              return false;
            }
          }
        }

        return true;
      }
    }

    public event System.Action OnInstallLaunched;

    public UpdateManagerServer(IEnumerable<string> filesToInstall, string errorPath) {
      ErrorPath = errorPath;
      Tracer = new Tracing("CoreServer", "UpdateManagerServer");
      ProductInstalls = new Dictionary<UpdateManagerProduct,InstallationStatus>();

      IEnumerable<UpdateManagerProduct> remainingProducts =
        from filepath in filesToInstall
        select new { filepath, product = BuildProduct(filepath) } into build   // LINQ notation for `let`
        where build.product != null
        select build.product;

      foreach (UpdateManagerProduct product in remainingProducts) {
        ProductInstalls[product] = InstallationStatus.Pending;
      }
    }

    public List<UpdateManagerProduct> GetProducts() {
      IEnumerable<UpdateManagerProduct> result =
          from product in ProductInstalls
          select product.Key;

      return result.ToList();
    }

    public void InstallProduct(UpdateManagerProduct product) {
      InstallationStatus status = GetInstallStatus(product);
      // Only a product that is currently installing is refused; a Pending, Installed or Failed
      // product is launched again. Because GetInstallStatus runs cleanup first, a relaunched
      // Installed product whose file was deleted gets marked Failed by LaunchInstall.
      if (status == InstallationStatus.NowInstalling) {
        var msg = string.Format("{0} is already installing", product.Name);
        throw new InvalidOperationException(msg);
      }

      LaunchInstall(product);
    }

    public InstallationStatus GetInstallStatus(UpdateManagerProduct product) {
      InstallationStatus status;
      if (!ProductInstalls.TryGetValue(product, out status)) {
        var msg = string.Format("Product does not exist ({0})", product.Name);
        throw new ArgumentException(msg);
      }
      // Cleanup runs on every status read, so a finished product's file is deleted or moved when a
      // client first polls it, not when the installer exits.
      TryCleanupFile(product, status);

      return status;
    }

    private UpdateManagerProduct BuildProduct(string filepath) {
      FileInfo fileInfo = new FileInfo(filepath);
      if (!fileInfo.Exists) {
        Tracer.Trace("Cannot create installer from non-existent file: " + filepath);
        return null;
      }

      FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(filepath);

      // Example: a file with no product name in its version resource is named by its full path,
      // and a missing file version becomes the empty string.
      return new UpdateManagerProduct {
        Name = fvi.ProductName ?? filepath,
        Version = fvi.FileVersion ?? string.Empty,
        Filepath = filepath,
      };
    }

    /// <summary>
    /// Launches the installer of the product with silent arguments chosen by its file extension.
    /// Files other than .msi and .exe are skipped.
    /// </summary>
    private void LaunchInstall(UpdateManagerProduct product) {
      // The file may be gone since the constructor ran, for instance after an earlier cleanup; the
      // product is then marked Failed and nothing is started.
      if (!File.Exists(product.Filepath)) {
        lock (installsLock) {
          ProductInstalls[product] = InstallationStatus.Failed;
        }
        Tracer.Trace(string.Format("File does not exist for product {0}, strange.", product.Name));
        return;
      }

      string ext = Path.GetExtension(product.Filepath);

      // The extension test ignores case, so Setup.MSI takes this branch; /qn runs Windows
      // Installer with no UI, and REBOOT=ReallySuppress keeps it from restarting the machine.
      if (ext.Equals(".msi", StringComparison.OrdinalIgnoreCase)) {
        RunFile(product, "/qn REBOOT=ReallySuppress");
      } else if (ext.Equals(".exe", StringComparison.OrdinalIgnoreCase)) {
        // The .exe form carries the same Windows Installer options, wrapped inside a /v argument.
        RunFile(product, "/s /v\"/qn REBOOT=ReallySuppress\"");
      } else {
        // The status is left as it was, so a product with any other extension keeps its current
        // status.
        Tracer.Trace("Skipping: " + product.Filepath + "; wrong file extension");
        return;
      }
    }

    private void RunFile(UpdateManagerProduct product, string arguments) {
      string filepath = product.Filepath;
      Tracer.Trace("Spawning: " + filepath + " " + arguments);

      try {
        Process childProcess = new Process();
        childProcess.StartInfo.FileName = filepath;
        childProcess.StartInfo.Arguments = arguments;
        childProcess.StartInfo.CreateNoWindow = true;
        // The exit handler is attached and events are enabled before Start, so an installer that
        // ends quickly still has its result recorded.
        childProcess.EnableRaisingEvents = true;
        childProcess.Exited += (sender, args) => {
          Tracer.Trace(string.Format("Child process ({0}) completed.", product.Name));
          InstallationStatus result = TransformChildExitCode(childProcess);
          lock (installsLock) {
            ProductInstalls[product] = result;
          }
        };

        // The delegate is copied before the null check, so a subscriber removed between the check
        // and the call cannot cause a null call. The handlers run on this thread, so the host's
        // services are stopped before the installer starts.
        var installStartedHandle = OnInstallLaunched;
        if (installStartedHandle != null) {
          Tracer.Trace("Notifying of OnInstallLaunched");
          installStartedHandle();
        }
        // Set before Start so that the exit handler's Installed or Failed, from a fast exit,
        // cannot be overwritten by NowInstalling.
        lock (installsLock) {
          ProductInstalls[product] = InstallationStatus.NowInstalling;
        }
        childProcess.Start();
      } catch (Exception e) {
        // If Start fails, the product is marked Failed, so the next status read moves its file to
        // the error directory.
        Tracer.Error("Exception while spawning process.", e);
        lock (installsLock) {
          ProductInstalls[product] = InstallationStatus.Failed;
        }
      }
    }

    private InstallationStatus TransformChildExitCode(Process process) {
      // Example: exit code 3010 logs a warning and returns Installed; 1618, like any code not
      // listed, returns Failed.
      switch (process.ExitCode) {
      case 0:
        Tracer.Trace("Installation completed sucessfully with ExitCode: " + process.ExitCode);
        return InstallationStatus.Installed;
      case 1641:  // ERROR_SUCCESS_REBOOT_INITIATED
      case 3010:  // ERROR_SUCCESS_REBOOT_REQUIRED
      case 3011:  // ERROR_SUCCESS_RESTART_REQUIRED
        Tracer.Warning("Installation completed sucessfully with ExitCode: " + process.ExitCode);
        return InstallationStatus.Installed;
      case 1618:  // ERROR_INSTALL_ALREADY_RUNNING
      default:
        Tracer.Error("Installation failed with ExitCode: " + process.ExitCode);
        return InstallationStatus.Failed;
      }
    }

    private void TryCleanupFile(UpdateManagerProduct product, InstallationStatus result) {
      try {
        // Pending and NowInstalling fall through both branches and leave the file untouched.
        if (result == InstallationStatus.Installed) {
          File.Delete(product.Filepath);
        } else if (result == InstallationStatus.Failed) {
          FileInfo fi = new FileInfo(product.Filepath);
          // Example: src\App.msi with ErrorPath err is moved to err\App.msi; if a file already
          // exists there, the move throws and the error is logged below.
          string errorPath = Path.Combine(ErrorPath, fi.Name);
          File.Move(product.Filepath, errorPath);
        }
      } catch (Exception e) {
        string msg = string.Format("Could not clean up installer for {0}, please remove the file {1} manually",
                                   product.Name, product.Filepath);
        Tracer.Error(msg, e);
      }
      // The product is recorded even when the delete or move threw, so InstallComplete stops
      // waiting on a file that cannot be removed.
      if (result == InstallationStatus.Installed || result == InstallationStatus.Failed) {
        lock (installsLock) {
          cleanupTried.Add(product);
        }
      }
    }
  }
}
