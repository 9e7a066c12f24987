/*
 * Installs the IIS web server and Windows Process Activation Service features by running the
 * Windows package manager tool, PkgMgr.exe, with a feature list chosen by OS version. ConfigureIIS
 * first resolves and checks the tool path through PkgMgrPath, which builds it with PkgMgrFullPath.
 * It then picks Packages or PackagesWindows8Onwards with the version checks and joins the names
 * into one /iu: argument with GetParam. It starts the tool elevated, waits a bounded time, and
 * turns the exit code, a timeout or any exception into a MgrResultCodes value instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime;
using System.Security.Permissions;
using System.Text;
using Obvilix.Console.Common;

namespace Obvilix.Server.WebConsole
{
    /// <summary>
    /// Manager for the Internet Information Server.
    /// </summary>
    public class IISManager
    {
        private const string MissingExecutable = "The command line executable could not be found.";
        /// <summary>
        /// Used only by the Win32Exception and general Exception handlers in ConfigureIIS, to log
        /// the caught exception.
        /// </summary>
        private Tracing m_Tracer;
        public IISManager()
        {
            m_Tracer = new Tracing("ConsoleSnapin", "IISManager");
        }
        /// <summary>
        /// The existence check runs before the permission demand, so a missing tool throws
        /// FileNotFoundException (reported as ExeNotFound) even when access would also be denied; a
        /// failed Demand throws SecurityException (reported as AccessDenied).
        /// </summary>
        private string PkgMgrPath
        {
            get
            {
                string exePath = PkgMgrFullPath;

                FileIOPermission f = new FileIOPermission(FileIOPermissionAccess.AllAccess, exePath);
                if (!System.IO.File.Exists(exePath))
                {
                    throw new System.IO.FileNotFoundException();
                }
                f.Demand();
                return exePath;
            }
        }

        private string PkgMgrFullPath
        {
            get
            {
                // On a 64-bit OS, Sysnative lets a 32-bit process reach the real 64-bit System32
                // instead of being redirected by WOW64 to SysWOW64; a 32-bit OS has no
                // redirection, so the plain system folder is used.
                if (ConsoleConstants.Is64BitOS)
                {
                    return Environment.ExpandEnvironmentVariables("%systemroot%\\Sysnative") + "\\PkgMgr.exe";
                }
                else
                {
                    return
                       Environment.GetFolderPath(Environment.SpecialFolder.System) +
                       "\\PkgMgr.exe";
                }
            }
        }

        /// <summary>
        /// Features passed to the tool on systems older than Windows 8, for example version 6.1.
        /// </summary>
        public static string[] Packages
        {
            get
            {
                string[] modules = {
                                               "IIS-WebServerRole",
                                               "IIS-WebServer",
                                               "IIS-CommonHttpFeatures",
                                               "IIS-StaticContent",
                                               "IIS-DefaultDocument",
                                               "IIS-DirectoryBrowsing",
                                               "IIS-HttpErrors",
                                               "IIS-ApplicationDevelopment",
                                               "IIS-ASPNET",
                                               "IIS-NetFxExtensibility",
                                               "IIS-ISAPIExtensions",
                                               "IIS-ISAPIFilter",
                                               "IIS-HealthAndDiagnostics",
                                               "IIS-HttpLogging",
                                               "IIS-LoggingLibraries",
                                               "IIS-RequestMonitor",
                                               "IIS-Security",
                                               "IIS-RequestFiltering",
                                               "IIS-HttpCompressionStatic",
                                               "IIS-WebServerManagementTools",
                                               "IIS-ManagementConsole",
                                               "WAS-WindowsActivationService",
                                               "WAS-ProcessModel",
                                               "WAS-NetFxEnvironment",
                                               "WAS-ConfigurationAPI"
                                           };
                return modules;
            }
        }

        /// <summary>
        /// Same features plus NetFx4Extended-ASPNET45, with IIS-ASPNET moved after the
        /// extensibility entries, giving 26 names instead of 25.
        /// </summary>
        public static string[] PackagesWindows8Onwards
        {
            get
            {
                string[] modules = {
                                               "IIS-WebServerRole",
                                               "IIS-WebServer",
                                               "IIS-CommonHttpFeatures",
                                               "IIS-StaticContent",
                                               "IIS-DefaultDocument",
                                               "IIS-DirectoryBrowsing",
                                               "IIS-HttpErrors",
                                               "IIS-ApplicationDevelopment",
                                               "IIS-NetFxExtensibility",
                                               "NetFx4Extended-ASPNET45",
                                               "IIS-ASPNET",
                                               "IIS-ISAPIExtensions",
                                               "IIS-ISAPIFilter",
                                               "IIS-HealthAndDiagnostics",
                                               "IIS-HttpLogging",
                                               "IIS-LoggingLibraries",
                                               "IIS-RequestMonitor",
                                               "IIS-Security",
                                               "IIS-RequestFiltering",
                                               "IIS-HttpCompressionStatic",
                                               "IIS-WebServerManagementTools",
                                               "IIS-ManagementConsole",
                                               "WAS-WindowsActivationService",
                                               "WAS-ProcessModel",
                                               "WAS-NetFxEnvironment",
                                               "WAS-ConfigurationAPI"
                                           };
                return modules;
            }
        }

        /// <summary>
        /// Minor &gt;= 0 always holds, so only Major decides: 10.0 gives true, 6.3 gives false.
        /// </summary>
        private bool IsOsWindows10Onwards()
        {
            if (Environment.OSVersion.Version.Major >= 10
                && Environment.OSVersion.Version.Minor >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 6.2 and 6.3 give true and 6.1 gives false, but 10.0 also gives false because its minor 0
        /// is below 2; ConfigureIIS therefore tests Windows 10 first.
        /// </summary>
        private bool IsOsWindows8Onwards()
        {
            if (Environment.OSVersion.Version.Major >= 6
                && Environment.OSVersion.Version.Minor >= 2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// LinkDemand requires the immediate caller to have full trust, checked when the call is
        /// linked rather than on each call.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public Obvilix.Common.Services.MgrResultCodes ConfigureIIS()
        {
            // Declared outside the try so the catch and finally blocks can kill or close a process
            // that was already started.
            Process process = null;

            // Starts as success with exit code 0; each failure path below sets ExeErrCode to -1
            // and a specific manager code.
            Obvilix.Common.Services.MgrResultCodes resultCodes = new Obvilix.Common.Services.MgrResultCodes();
            resultCodes.ExeErrCode = 0;
            resultCodes.MgrErrCode = Obvilix.Common.Services.EPackageManagerErrorCodes.Success;
            try
            {
                // Can throw FileNotFoundException or SecurityException before any process exists,
                // so those handlers never see a started process.
                string exePath = PkgMgrPath;

                string arguments = string.Empty;
                // Windows 10 and Windows 8 onwards both get the newer list; the separate branch
                // exists only because IsOsWindows8Onwards returns false for 10.0.
                if (IsOsWindows10Onwards())
                {
                    arguments = GetParam(PackagesWindows8Onwards);
                }
                else if (IsOsWindows8Onwards())
                {
                    arguments = GetParam(PackagesWindows8Onwards);
                }
                else
                {
                    arguments = GetParam(Packages);
                }

                // The tool runs with no visible window. UseShellExecute true starts the file
                // through the shell, so the runas verb can request elevation.
                ProcessStartInfo info = new ProcessStartInfo(exePath, arguments);
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.UseShellExecute = true;
                info.Verb = "runas";
                // If the user declines the elevation prompt, Process.Start throws Win32Exception,
                // handled below as OtherErrors.
                process = Process.Start(info);
                // Waits at most 1,200,000 ms, which is 20 minutes.
                process.WaitForExit(1200000);
                if (!process.HasExited)
                {
                    process.Kill();
                    // Setting process to null means the finally block does not call Close on it.
                    process = null;
                    resultCodes.ExeErrCode = -1;
                    resultCodes.MgrErrCode = Obvilix.Common.Services.EPackageManagerErrorCodes.ProcessTimedOut;
                }
                else
                {
                    // The tool's own exit code is passed through while the manager code stays
                    // Success, so a nonzero ExeErrCode is the only sign that the tool itself
                    // failed.
                    resultCodes.ExeErrCode = process.ExitCode;
                    resultCodes.MgrErrCode = Obvilix.Common.Services.EPackageManagerErrorCodes.Success;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                resultCodes.ExeErrCode = -1;
                resultCodes.MgrErrCode = Obvilix.Common.Services.EPackageManagerErrorCodes.ExeNotFound;
            }
            catch (System.Security.SecurityException)
            {
                resultCodes.ExeErrCode = -1;
                resultCodes.MgrErrCode = Obvilix.Common.Services.EPackageManagerErrorCodes.AccessDenied;
            }
            catch (Win32Exception ex)
            {
                // Kills the tool if the failure happened after it was started, then logs the
                // exception.
                if (process != null)
                {
                    process.Kill();
                }
                resultCodes.ExeErrCode = -1;
                resultCodes.MgrErrCode = Obvilix.Common.Services.EPackageManagerErrorCodes.OtherErrors;
                m_Tracer.Error("Win32Exception", ex);
            }
            catch (Exception ex)
            {
                if (process != null)
                {
                    process.Kill();
                }
                resultCodes.ExeErrCode = -1;
                resultCodes.MgrErrCode = Obvilix.Common.Services.EPackageManagerErrorCodes.OtherErrors;
                m_Tracer.Error("Exception", ex);
            }
            finally
            {
                // Close releases the Process handle only; it does not stop a process that is still
                // running.
                if (process != null)
                {
                    process.Close();
                    process = null;
                }
            }

            return resultCodes;
        }

        /// <summary>
        /// Builds "/iu:" followed by each name and a semicolon, then drops the last character:
        /// {"A","B"} gives "/iu:A;B;" and then "/iu:A;B". Length is never 0 because of the prefix,
        /// so an empty array drops the colon and yields "/iu".
        /// </summary>
        private string GetParam(string[] modules)
        {
            // 128 is only a starting capacity; the builder grows as needed for the longer feature
            // lists.
            StringBuilder str = new StringBuilder("/iu:", 128);
            foreach (string module in modules)
            {
                str.AppendFormat("{0};", module);
            }

            if (str.Length > 0)
            {
                str.Remove(str.Length - 1, 1);
            }

            return str.ToString();
        }

    }
}
