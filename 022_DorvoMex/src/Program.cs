/*
 * Detects which product generations are installed, using registry keys and Windows services. It
 * then refuses to run while the console snap-in window or any of three named processes is running.
 * Only after that does it construct ParseCmdLine with the arguments, and in every case it prints
 * the resulting message and waits for a key. ParseCmdLine reads the static flags to decide which
 * actions are allowed, so detection must finish before parsing.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;


namespace DorvoMex
{
    class Program
    {
        #region Check For Different Obvilix Products
        /// <summary>
        /// Set from the 3.x console registry key and read by ParseCmdLine.
        /// </summary>
        static public bool IsCoreConsole3Installed
        {
            get;
            set;
        }

        /// <summary>
        /// Private flag whose only role is to gate whether 2.x event receiver services count in
        /// CheckObvilixProducts.
        /// </summary>
        static bool IsCoreConsole2XInstalled
        {
            get;
            set;
        }

        /// <summary>
        /// True only when the 2.x console key and a 2.x event receiver service are both found.
        /// </summary>
        static public bool IsFCC2xInstalled
        {
            get;
            set;
        }

        /// <summary>
        /// True only when the 3.x event receiver service and one of the core service names are both
        /// present.
        /// </summary>
        static public bool IsCoreServer3Installed
        {
            get;
            set;
        }

        /// <summary>
        /// Checks the process, not the OS: an 8-byte pointer means a 64-bit process, so a 32-bit
        /// build running on 64-bit Windows returns false.
        /// </summary>
        static public bool Is64BitWindows()
        {
            return IntPtr.Size * 8 == 64;
        }

        /// <summary>
        /// A console counts as installed only when the parent of the LoadinXmlPath folder contains
        /// "Obvilix Core Console.msc".
        /// </summary>
        static bool IsFCCSnapInExists(RegistryKey key)
        {
            if (key == null)
            {
                return false;
            }

            bool readable = false;
            String path = null;
            String folder = null;
            // Example: a LoadinXmlPath of C:\App\Console\Xml gives the parent C:\App\Console,
            // where the .msc file must exist. A missing value or a nonexistent folder gives false.
            path = key.GetValue("LoadinXmlPath") as String;
            if (!String.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                DirectoryInfo info = new DirectoryInfo(path);
                folder = info.Parent.FullName;
            }

            //Get the msc file name
            String mscFile = null;
            if (!String.IsNullOrEmpty(folder))
            {
                mscFile = Path.Combine(folder, "Obvilix Core Console.msc");
            }

            //Check if the file exists
            if (!String.IsNullOrEmpty(mscFile))
            {
                readable = File.Exists(mscFile);
            }
            return readable;
        }

        /// <summary>
        /// Verifies if Obvilix Core Console 2.X or 3 is installed
        /// </summary>
        /// <returns></returns>
        static public bool ValidateCoreConsoleInstallation()
        {
            string oldRegistryPath = String.Empty;
            string registryPath = String.Empty;
            // A 64-bit process reads these keys through the Wow6432Node path, while a 32-bit
            // process uses the plain path.
            if (Is64BitWindows())
            {
               oldRegistryPath = @"Software\Wow6432Node\Obvilix\Obvilix Core Console";
               registryPath = @"Software\Wow6432Node\Obvilix\Obvilix Core 3 Console";
           }
           else
           {
               oldRegistryPath = @"Software\Obvilix\Obvilix Core Console";
               registryPath = @"Software\Obvilix\Obvilix Core 3 Console";
           }
            // OpenSubKey returns null for a missing key, and IsFCCSnapInExists treats null as not
            // installed.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(oldRegistryPath);
            IsCoreConsole2XInstalled = IsFCCSnapInExists(key);
            key = Registry.LocalMachine.OpenSubKey(registryPath);
            IsCoreConsole3Installed = IsFCCSnapInExists(key);
            return (IsCoreConsole3Installed || IsCoreConsole2XInstalled);
        }

        /// <summary>
        /// Verifies if Obvilix Core Console or Obvilix Core 2.X is/are installed
        /// </summary>
        /// <returns></returns>
        static bool CheckObvilixProducts()
        {
            // Console flags are set first because the 2.x service check below depends on
            // IsCoreConsole2XInstalled.
            ValidateCoreConsoleInstallation();
            bool isEvtReceiver3Installed = false;
            bool isCoreServer3Installed = false;
            {
                ServiceController[] services = ServiceController.GetServices();
                // Each service is tested once, and continue skips the remaining name checks after
                // a match.
                for (int i = 0; i < services.Length; i++)
                {
                    if (IsCoreConsole2XInstalled)
                    {
                        if (services[i].ServiceName.Equals("ObvilixEventReceiver") ||
                            services[i].ServiceName.Equals("ObvilixCoreEventReceiver"))
                        {
                            IsFCC2xInstalled = true;
                            continue;
                        }
                    }

                    {
                        if (services[i].ServiceName.Equals("Obvilix Core 3 Event Receiver"))
                        {
                            isEvtReceiver3Installed = true;
                           continue;
                        }
                        if (services[i].ServiceName.Equals("CaldeTix") ||
                            services[i].ServiceName.Equals("Obvilix Core Service"))
                        {
                            isCoreServer3Installed = true;
                        }
                    }
                }

                // A core service without the 3.x event receiver does not count as a 3.x server
                // install.
                IsCoreServer3Installed = isEvtReceiver3Installed ? isCoreServer3Installed : false;
            }

            return (IsCoreConsole3Installed || IsFCC2xInstalled || IsCoreServer3Installed);
        }

        #endregion
        #region Main
        static void Main(string[] args)
        {
            string message = "\n\nError: Cannot use Core Migration Tool on this machine as there is no Obvilix Core product installed.\n";
            // These flags are reset before detection because CheckObvilixProducts only ever sets
            // them to true.
            IsCoreConsole3Installed = false;
            IsFCC2xInstalled = false;
            IsCoreServer3Installed = false;
            // Nothing else runs unless at least one generation was detected.
            if (CheckObvilixProducts())
            {
                message = "\n\nError: Please close all of the follow applications or services try again:\n";
                bool found = false;

                // Look for Obvilix Console Process
                Process[] mmcProcess = Process.GetProcessesByName("mmc");
                // An mmc process counts only if its main window title contains the product name.
                // One match is enough, so the loop stops there.
                foreach (Process proc in mmcProcess)
                {
                    if (proc.MainWindowTitle.Contains("Obvilix"))
                    {
                        found = true;
                        message += "\n   Obvilix Console (MMC Snapin)";
                        break;
                    }
                }
                // Look for Obvilix Core 2.X Event Receiver
                mmcProcess = Process.GetProcessesByName("ObvilixEventReceiver");
                // Each named process that is found adds a line, and all checks run before
                // deciding.
                if (mmcProcess != null && mmcProcess.Length > 0)
                {
                    found = true;
                    message += "\n   ObvilixEventReceiver (Service)";
                }
                mmcProcess = Process.GetProcessesByName("ObvilixEventReceiver3");
                if (mmcProcess != null && mmcProcess.Length > 0)
                {
                    found = true;
                    message += "\n   Obvilix Core 3 Event Receiver (Service)";
                }
                mmcProcess = Process.GetProcessesByName("CaldeTix");
                if (mmcProcess != null && mmcProcess.Length > 0)
                {
                    found = true;
                    message += "\n   Obvilix Core Service (Service)";
                }

                //Read and parse the cmd Line.
                if (!found)
                {
                    // The command runs only when nothing on the list is running. Otherwise the
                    // message names what to close.
                    ParseCmdLine cmdLine = new ParseCmdLine(args);
                    message = cmdLine.m_sError;
                }
            }
            // ReadKey keeps the console open until a key is pressed, after success and failure
            // alike.
            Console.Write(message + "\n\nPlease press any key to continue");
            Console.ReadKey(true);
        }
        #endregion
    }
}
