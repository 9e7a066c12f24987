using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Server;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The Core Server service started as the service manager starts it, with no database here.
    /// </summary>
    [Collection("ServerConfig")]
    public class ServerStartTests
    {
        private const int TestPort = 17753;

        /// <summary>The console's client, as a remote console makes it (no named pipe).</summary>
        private class RemoteClient : CoreServiceClient
        {
            public RemoteClient(string address) : base(null, address) { }
        }

        private static void Call(ServiceBase service, string name, params object[] args)
        {
            typeof(ServiceBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        [Fact]
        public void CaldeTixServesItsStatusOfflineWithoutDatabaseAndStopsServingAtStop()
        {
            ServerConfig config = ServerConfig.Instance;
            string machineId = config.MachineId;
            int port = config.ServicePortNumber;
            // The default id would be replaced from WMI, which Mono lacks: the run here sets one.
            if (machineId == ServerConstants.DefaultServerGuid)
                config.MachineId = Guid.NewGuid().ToString();
            config.ServicePortNumber = TestPort;
            var service = new CaldeTix();
            var client = new RemoteClient(config.HostName + ":" + TestPort);
            try
            {
                Call(service, "OnStart", new object[] { new string[0] });

                // The start thread finds the database unreachable and leaves the core offline.
                CoreStatus status = new CoreStatusProxyClient(client).Retrieve();
                var wait = Stopwatch.StartNew();
                while (status.SqlServerStatus != ESqlServerStatus.RunningWithoutPermissions && wait.Elapsed < TimeSpan.FromSeconds(60))
                {
                    Thread.Sleep(500);
                    status = new CoreStatusProxyClient(client).Retrieve();
                }
                Assert.Equal(ESqlServerStatus.RunningWithoutPermissions, status.SqlServerStatus);
                Assert.False(status.IsOnline);
                Assert.Equal(new ServerId(config.MachineId), status.ServerId);
                Assert.Equal(TestPort, status.ServicePortNo);
                Assert.Contains(status.Loadins, l => l.IsCoreLoadin);
                // The AE loadin allows consoles up to 2.0 (its ProductInfo's maximum, named expiry),
                // so the 3.0 core leaves it out.
                Assert.DoesNotContain(status.Loadins, l => !l.IsCoreLoadin);

                Call(service, "OnStop");
                Assert.ThrowsAny<Exception>(() => new CoreStatusProxyClient(client).Retrieve());
            }
            finally
            {
                client.Dispose();
                config.MachineId = machineId;
                config.ServicePortNumber = port;
                ServerConfig.Save();
            }
        }
    }
}
