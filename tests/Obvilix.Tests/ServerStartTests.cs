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
        private static void Call(ServiceBase service, string name, params object[] args)
        {
            typeof(ServiceBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        [Fact]
        public void CaldeTixServesItsStatusOfflineWithoutDatabaseAndStopsServingAtStop()
        {
            string machineId = ServerConfig.Instance.MachineId;
            int port = ServerConfig.Instance.ServicePortNumber;
            // The default id would be replaced from WMI, which Mono lacks: the run here sets one
            // in the settings file.
            if (machineId == ServerConstants.DefaultServerGuid)
                ServerConfig.Instance.MachineId = Guid.NewGuid().ToString();
            ServerConfig.Instance.ServicePortNumber = TestPort;
            ServerConfig.Save();
            var service = new CaldeTix();
            var client = new ConsoleServiceClient(null, ServerConfig.Instance.HostName + ":" + TestPort);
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
                Assert.Equal(new ServerId(ServerConfig.Instance.MachineId), status.ServerId);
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
                ServerConfig.Instance.MachineId = machineId;
                ServerConfig.Instance.ServicePortNumber = port;
                ServerConfig.Save();
            }
        }
    }
}
