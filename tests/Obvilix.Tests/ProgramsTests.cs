using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Ionic.Zip;
using Obvilix.Common.Services;
using Obvilix.Console.EventReceiver;
using Obvilix.Console.SDK.LdapGroups;
using Obvilix.Server.DBMaintenance;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>The console programs' own jobs, run without a database or an installed product.</summary>
    public class ProgramsTests
    {
        [Fact]
        public void DBUpgradeConsoleBuildsTheConnectionStringFromHostAndInstance()
        {
            var built = new SqlConnectionStringBuilder(DBUpgConsStaticHelper.GetConnectionString("srv01", "SQLEXPRESS"));

            Assert.Equal(@"srv01\SQLEXPRESS", built.DataSource);
            Assert.Equal("ObvilixCore", built.InitialCatalog);
            Assert.True(built.IntegratedSecurity);
            Assert.Equal(20, built.ConnectTimeout);
        }

        [Fact]
        public void DBUpgradeConsoleCheckThatCannotRunIsNotReportedAsNotNeeded()
        {
            // A connection string with an unknown keyword: the check throws before reaching a server.
            var start = new ProcessStartInfo("mono", "\"" + TestPaths.Beside("DBUpgradeConsole.exe") + "\" Check \"Server=localhost;Bogus=1\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (var tool = Process.Start(start))
            {
                bool exited = tool.WaitForExit(60000);
                if (!exited)
                    tool.Kill();
                Assert.True(exited);
                Assert.Contains("Error: Cannot check", tool.StandardError.ReadToEnd());
                Assert.Equal(255, tool.ExitCode);
            }
        }

        [Fact]
        public void DorvoMexImportRejectsZipsWhoseExportInfoIsMissingOrDoesNotMatch()
        {
            Type program = Type.GetType("DorvoMex.Program, DorvoMex", true);
            program.GetProperty("IsCoreConsole3Installed").SetValue(null, true);
            string dir = Path.Combine(Path.GetTempPath(), "DorvoMexTest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string noInfo = Path.Combine(dir, "noinfo.zip");
                using (var zip = new ZipFile(noInfo))
                {
                    zip.AddEntry("report.zFcc", "x");
                    zip.Save();
                }
                Assert.Equal("\n\nFailed to import from zip file. Error: ExportInfo file not found.", Import(noInfo));

                // ExportInfo.bin lists a report the archive does not hold.
                object info = Activator.CreateInstance(Type.GetType("DorvoMex.ExportInfo3, DorvoMex", true), true);
                info.GetType().GetProperty("Version").SetValue(info, "3.0.0.0");
                info.GetType().GetProperty("FilesList").SetValue(info, new ReadOnlyCollection<string>(new List<string> { "ExportInfo.bin", "report.zFcc" }));
                var stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, info);
                string mismatch = Path.Combine(dir, "mismatch.zip");
                using (var zip = new ZipFile(mismatch))
                {
                    zip.AddEntry("ExportInfo.bin", stream.ToArray());
                    zip.Save();
                }
                Assert.Equal("\n\nFailed to import from zip file. Error: Current zip file doesn't have all files listed in Export Info.", Import(mismatch));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static string Import(string zipPath)
        {
            object cmdLine = Activator.CreateInstance(Type.GetType("DorvoMex.ParseCmdLine, DorvoMex", true), new object[] { new[] { "/i", zipPath } });
            return (string)cmdLine.GetType().GetField("m_sError").GetValue(cmdLine);
        }

        [Fact]
        public void UpdateManagerDeletesInstalledInstallersAndMovesFailedOnesAside()
        {
            string dir = Path.Combine(Path.GetTempPath(), "UpdateManagerTest-" + Guid.NewGuid().ToString("N"));
            string errorDir = Path.Combine(dir, "error");
            Directory.CreateDirectory(errorDir);
            try
            {
                string succeeding = Installer(dir, "a-setup.exe", 0);
                string failing = Installer(dir, "b-setup.exe", 1);
                var server = (IUpdateManagerContract)Activator.CreateInstance(
                    Type.GetType("Obvilix.Server.UpdateManager.UpdateManagerServer, UpdateManager", true),
                    new object[] { new[] { succeeding, failing }, errorDir });

                List<UpdateManagerProduct> products = server.GetProducts();
                Assert.Equal(2, products.Count);
                Assert.Equal(InstallationStatus.Installed, InstallAndWait(server, products.Find(p => p.Filepath == succeeding)));
                Assert.Equal(InstallationStatus.Failed, InstallAndWait(server, products.Find(p => p.Filepath == failing)));

                Assert.False(File.Exists(succeeding));
                Assert.False(File.Exists(failing));
                Assert.True(File.Exists(Path.Combine(errorDir, "b-setup.exe")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UpdateManagerCompletesOnceAFailedInstallerIsReportedThoughItCannotBeMovedAside()
        {
            string dir = Path.Combine(Path.GetTempPath(), "UpdateManagerTest-" + Guid.NewGuid().ToString("N"));
            string errorDir = Path.Combine(dir, "error");
            Directory.CreateDirectory(errorDir);
            try
            {
                string failing = Installer(dir, "c-setup.exe", 1);
                File.WriteAllText(Path.Combine(errorDir, "c-setup.exe"), "an earlier failed installer");
                object server = Activator.CreateInstance(
                    Type.GetType("Obvilix.Server.UpdateManager.UpdateManagerServer, UpdateManager", true),
                    new object[] { new[] { failing }, errorDir });

                Assert.Equal(InstallationStatus.Failed, InstallAndWait((IUpdateManagerContract)server, ((IUpdateManagerContract)server).GetProducts()[0]));
                Assert.True(File.Exists(failing));
                Assert.True((bool)server.GetType().GetProperty("InstallComplete").GetValue(server, null));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static string Installer(string dir, string name, int exitCode)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "#!/bin/sh\nexit " + exitCode + "\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        private static InstallationStatus InstallAndWait(IUpdateManagerContract server, UpdateManagerProduct product)
        {
            server.InstallProduct(product);
            InstallationStatus status = server.GetInstallStatus(product);
            for (int i = 0; i < 300 && status == InstallationStatus.NowInstalling; i++)
            {
                Thread.Sleep(100);
                status = server.GetInstallStatus(product);
            }
            return status;
        }

        [Fact]
        public void EventReceiverServiceHandsReportsToItsStrategyAndRefusesWhatTheStrategyCannotTake()
        {
            var taking = new FakeStrategy();
            Assert.True(new EventReceiverImpl(new EventReceiver(), taking).ReportLogEvents("<ProductEventInfo/>"));
            Assert.Equal("<ProductEventInfo/>", taking.LogEvents);

            var failing = new FakeStrategy { Fails = true };
            Assert.False(new EventReceiverImpl(new EventReceiver(), failing).ReportStatus("<ProductStatusInfo/>"));
        }

        private class FakeStrategy : IEventReceiverContract
        {
            public bool Fails;
            public string LogEvents;

            public bool ReportLogEvents(string eventInfoXml)
            {
                LogEvents = eventInfoXml;
                return true;
            }

            public bool ReportStatus(string statusInfoXml)
            {
                if (Fails)
                    throw new InvalidOperationException("database down");
                return true;
            }
        }

        [Fact]
        public void EventReceiverConsoleHostAnswersSoapReportsOnItsPort()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var start = new ProcessStartInfo("mono", "\"" + TestPaths.Beside("Obvilix.Console.EventReceiverWebServiceConsoleHost.exe") + "\" /port= " + port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var host = Process.Start(start))
            {
                try
                {
                    string answer = null;
                    for (int i = 0; i < 50 && answer == null; i++)
                    {
                        try
                        {
                            var client = new WebClient();
                            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                            client.Headers["SOAPAction"] = "\"Obvilix.Services.EventReceiver/Contract/ReportStatus\"";
                            answer = client.UploadString("http://localhost:" + port + "/ObvilixService/EventReceiver",
                                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><ReportStatus xmlns=\"Obvilix.Services.EventReceiver\">"
                                + "<statusInfoXml>not a status report</statusInfoXml></ReportStatus></s:Body></s:Envelope>");
                        }
                        catch (WebException)
                        {
                            Thread.Sleep(200);
                        }
                    }
                    Assert.Contains("<ReportStatusResult>false</ReportStatusResult>", answer);
                }
                finally
                {
                    host.StandardInput.WriteLine();
                    if (!host.WaitForExit(20000))
                        host.Kill();
                }
            }
        }
    }
}
