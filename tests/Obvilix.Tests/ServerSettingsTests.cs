using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.MMC.AntiExecutable;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Core.Common;
using Obvilix.Core.Server;
using Obvilix.Server.Common;
using Obvilix.Server.Core;
using Obvilix.Server.DBMaintenance;
using Xunit;
using SDK = Obvilix.Console.SDK;

namespace Obvilix.Tests
{
    /// <summary>
    /// The server's settings, its version and the data store's removal notice, as the Core Server
    /// joins them.
    /// </summary>
    [Collection("ServerConfig")]
    public class ServerSettingsTests
    {
        [Fact]
        public void ASaveIsReadBackOnceKeepsTheRuntimeStateAndReachesEverySubscriber()
        {
            ServerConfig config = ServerConfig.Instance;
            int port = config.SmtpServer.SmtpPort;
            config.DataStore.EnterpriseDatabaseStatus = EDatabaseStatus.NotCreated;
            config.WebConsole.WebWolConsole.Created = true;

            int reloads = 0, told = 0;
            ServerConfigReloadHanlder failingReload = () => { throw new InvalidOperationException("database unreachable"); };
            ServerConfigReloadHanlder onReload = () => reloads++;
            PropertyValueChangedHandler failing = (sender, args) => { throw new InvalidOperationException("subscriber fault"); };
            PropertyValueChangedHandler onSmtp = (sender, args) => told++;
            ServerConfig.OnReload += failingReload;
            ServerConfig.OnReload += onReload;
            ServerConfig.Subscribe(EWatchableServerProperties.SmtpServerConfig, failing);
            ServerConfig.Subscribe(EWatchableServerProperties.SmtpServerConfig, onSmtp);
            try
            {
                ServerConfig.Instance.SmtpServer.SmtpPort = port + 1;
                ServerConfig.Save();
                // The file watcher's reload comes half a second after the write.
                Thread.Sleep(2000);

                Assert.Equal(1, reloads);
                Assert.Equal(1, told);
                Assert.Equal(port + 1, ServerConfig.Instance.SmtpServer.SmtpPort);
                Assert.Equal(EDatabaseStatus.NotCreated, ServerConfig.Instance.DataStore.EnterpriseDatabaseStatus);
                Assert.True(ServerConfig.Instance.WebConsole.WebWolConsole.Created);
            }
            finally
            {
                ServerConfig.OnReload -= failingReload;
                ServerConfig.OnReload -= onReload;
                ServerConfig.Unsubscribe(EWatchableServerProperties.SmtpServerConfig, failing);
                ServerConfig.Unsubscribe(EWatchableServerProperties.SmtpServerConfig, onSmtp);
                ServerConfig.Instance.SmtpServer.SmtpPort = port;
                ServerConfig.Save();
            }
        }

        [Fact]
        public void TheVersionChecksCompareVersionThree()
        {
            Assert.Equal("3.0.0.0", ConsoleConstants.AssemblyVersion);
            Assert.Equal("3.0.0.0", ServerConfig.Instance.Version);
            // The database upgrade compares the schema's version, which the create script
            // writes, with this one: a new database is current.
            string create = File.ReadAllText(Path.Combine(TestPaths.Root, "006_DBMaintenance", "Scripts", "Database", "Create", "OperationalDatabase", "ObvilixCore.sql"));
            Assert.Contains("VALUES (N'" + new DBUpgrade("Data Source=none").FarCoreVersion + "')", create);
        }

        [Fact]
        public void ADatabaseOfAnOlderMinorVersionNeedsTheUpgradeAlsoPastMinorNine()
        {
            // The versions stand in the fields the database and the assembly would fill.
            var upgrade = new DBUpgrade("Data Source=none");
            FieldInfo dbVersion = typeof(DBUpgradeBase).GetField("m_dbVersion", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo appVersion = typeof(DBUpgradeBase).GetField("m_FarCoreVersion", BindingFlags.NonPublic | BindingFlags.Instance);
            appVersion.SetValue(upgrade, "3.10");

            dbVersion.SetValue(upgrade, "3.9");
            Assert.True(upgrade.IsDBUpgradeNeeded());
            dbVersion.SetValue(upgrade, "3.10");
            Assert.False(upgrade.IsDBUpgradeNeeded());
        }

        [Fact]
        public void ANewAlertIsMailedToItsDestinationsOncePerThrottlePeriod()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var mails = new List<string>();
            var smtp = new Thread(() => ServeSmtp(listener, mails)) { IsBackground = true };
            smtp.Start();

            ServerConfig config = ServerConfig.Instance;
            var before = new ServerConfig();
            before.DeepCopyFrom(config);
            try
            {
                config.SmtpServer.SmtpServerName = "127.0.0.1";
                config.SmtpServer.SmtpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                config.SmtpServer.SmtpUser = "core@example.org";
                config.Alerts.EnableAlertsEmailNotification = true;
                config.Alerts.AlertsEmailThrottleMS = TimeSpan.FromMinutes(1);

                // The Core Server configures its e-mail manager from the settings.
                var host = (CoreServiceHost)FormatterServices.GetUninitializedObject(typeof(CoreServiceHost));
                typeof(CoreServiceHost).GetProperty("EmailManagerServer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(host, new EmailManager());
                typeof(CoreServiceHost).GetMethod("ConfigureEmailManager", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host, null);
                Assert.Equal(SDK.EEmailClientStatus.setupAndReadyToGo, host.EmailManager.GetEmailClientStatus());

                var behaviour = new SDK.AlertBehaviour();
                behaviour.AddAction(SDK.AlertBehaviour.EActionType.SendEmail, "admin@example.org");
                var model = new SDK.AlertModel(new ProductId(Guid.NewGuid()), 7, new SDK.User("admin"), SDK.AlertModel.ESeverity.High,
                                               "Disk almost full", "The disk is almost full.", behaviour);
                var info = new SDK.AlertInfo(model.AlertModelId, new List<WorkstationId>(), "C: has 1% free");
                var alerts = new AlertsManagerServer(new Obvilix.Core.Server.Alerts.AlertsManager(null), host);

                alerts.SendAlertEmail(model, new SDK.Alert(new SDK.AlertId(1), info, DateTime.Now));
                alerts.SendAlertEmail(model, new SDK.Alert(new SDK.AlertId(2), info, DateTime.Now));
                Thread.Sleep(500);

                Assert.Single(mails);
                Assert.Contains("RCPT TO:<admin@example.org>", mails[0]);
                Assert.Contains("Subject: Disk almost full", mails[0]);
                // The UTF-8 body travels base64-encoded after the headers.
                string body = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(mails[0].Trim().Split('\n').Last()));
                Assert.Contains("C: has 1% free", body);
            }
            finally
            {
                listener.Stop();
                config.DeepCopyFrom(before);
            }
        }

        [Fact]
        public void AWorkstationRemovedThroughAnotherStoreReachesTheDeleteHandler()
        {
            var published = new List<PublishedEventArgs>();
            var removed = new List<WorkstationId> { new WorkstationId(Guid.NewGuid()) };
            // The event service's store and the per-call store that removes are two stores.
            using (var service = new DatabaseEventService(ConsoleDataStoreAccess.CreateServerDataStoreAccess(false),
                                                          new WorkstationStatusProvider(new ComputedStatusProvider(), new ComputedStatusProvider())))
            {
                service.OnEvent += (sender, args) => published.Add(args);
                service.Subscribe();
                using (var perCall = new RemovingStore())
                    perCall.Removed(removed);
            }

            PublishedEventArgs delete = Assert.Single(published);
            Assert.Equal("DataStoreAccess/" + EnterpiseNotification.WorkstationStructureChanged, delete.Name);
            Assert.Equal(removed.Select(w => w.guid), delete.Details.GetList<Guid>("workstations"));
        }

        [Fact]
        public void AStoredLoadinConfigurationComesBackForALoadinKnownOnlyAfterTheRestart()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            if (!ConsoleResourceMgr.InitializeDone)
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            var loadin = new AntiExecutableLoadin(ConsoleResourceMgr.CurrCulture, false);
            var info = new LoadinInfo();
            typeof(LoadinDescription).GetProperty("ProductId").SetValue(info, ConsoleConstants.AEE_ProductId);
            typeof(LoadinDescription).GetProperty("DisplayName").SetValue(info, "Anti Executable");
            var stored = new AEConsoleConfiguration();
            stored.ServerNameToUserNames["server"] = new List<string> { "domain", "user" };
            try
            {
                var loadins = new LoadinManagerBase((SDK.ICoreServer)null);
                loadins.LoadinInfo.Add(info);
                using (var repository = new LoadinConfigurationRepository<SDK.ConsoleLoadinConfiguration>(dir, loadins))
                    Assert.True(repository.Commit(ConsoleConstants.AEE_ProductId, stored));

                // As the console's repository at its next start, before the server's loadins join it.
                var late = new LoadinManagerBase((SDK.ICoreServer)null);
                using (var repository = new LoadinConfigurationRepository<SDK.ConsoleLoadinConfiguration>(dir, late))
                {
                    late.LoadinInfo.Add(info);
                    late.Loadins.Add(loadin);
                    var restored = Assert.IsType<AEConsoleConfiguration>(repository.Retrieve(ConsoleConstants.AEE_ProductId));
                    Assert.Equal(new[] { "domain", "user" }, restored.ServerNameToUserNames["server"]);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Reports a removal the way RemoveWorkstation does once the database has deleted the rows
        /// (SQL Server is absent here).
        /// </summary>
        private class RemovingStore : ConsoleDataStoreAccess
        {
            public RemovingStore() : base(false) { }

            public void Removed(List<WorkstationId> workstations)
            {
                NotifySubscribers(this, new ChangeEventArgs(EnterpiseNotification.StatusDelete, workstations));
            }
        }

        /// <summary>
        /// Answers one SMTP session at a time and keeps each message's envelope and text.
        /// </summary>
        private static void ServeSmtp(TcpListener listener, List<string> mails)
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 localhost test SMTP");
                        var mail = new System.Text.StringBuilder();
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                            {
                                writer.WriteLine("354 go on");
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    mail.AppendLine(line);
                                lock (mails)
                                    mails.Add(mail.ToString());
                                writer.WriteLine("250 queued");
                            }
                            else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                            {
                                writer.WriteLine("221 bye");
                                break;
                            }
                            else
                            {
                                mail.AppendLine(line);
                                writer.WriteLine("250 ok");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }
    }
}
